/*
 * Data holder combining WeChat card fields with membership fields. Its constructor sets every
 * string to empty and both integers to zero, so no property reads as null before assignment.
 */
namespace BravaLia.Crm.AppServer
{
    public class WechatActivateCode
    {
        public string code { get; set; }
        public string card_id { get; set; }
        public string membership_number { get; set; }
        public int hyid { get; set; }
        public int hyktype { get; set; }
        public string cdnr { get; set; }
        public string hykno { get; set; }

        public WechatActivateCode()
        {
            code = string.Empty;
            card_id = string.Empty;
            membership_number = string.Empty;
            hyid = 0;
            hyktype = 0;
            cdnr = string.Empty;
            hykno = string.Empty;
        }
    }
}
