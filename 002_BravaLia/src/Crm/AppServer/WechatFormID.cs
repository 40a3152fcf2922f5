/*
 * Holds one formid string, set to empty rather than null at construction.
 */
namespace BravaLia.Crm.AppServer
{
    public class WechatFormID
    {
        public string formid { get; set; }

        public WechatFormID()
        {
            formid = string.Empty;
        }
    }
}
