/*
 * Two small data holders: a pair of WeChat identifier strings that both start empty, and one
 * integer flag that starts at zero.
 */
namespace BravaLia.Crm.AppServer
{
    public class WeChatCheckWeChatVipInfo_P
    {
        public string unionid { get; set; }
        public string openid { get; set; }

        public WeChatCheckWeChatVipInfo_P()
        {
            unionid = string.Empty;
            openid = string.Empty;
        }
    }

    public class WeChatCheckParkCoupon
    {
        public int isPark { get; set; }

        public  WeChatCheckParkCoupon()
        {
            isPark = 0;
        }
    }
}
