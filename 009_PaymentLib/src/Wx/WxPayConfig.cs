/*
 * Holds four payment settings as static properties, so one value per process is shared by every
 * caller. Each starts as an empty string until set, and the class has no access modifier, which
 * makes it internal to its assembly.
 */
namespace PaymentLib.Wx
{
    class WxPayConfig
    {
         private static string appId = "";

        public static string Mch_id
        {
            get { return WxPayConfig.mch_id; }
            set { WxPayConfig.mch_id = value; }
        }

        public static string Appid
        {
            get { return WxPayConfig.appId; }
            set { WxPayConfig.appId = value; }
        }

        public static string Appkey
        {
            get { return WxPayConfig.appKey; }
            set { WxPayConfig.appKey = value; }
        }

        public static string Pay_url
        {
            get { return WxPayConfig.pay_url; }
            set { WxPayConfig.pay_url = value; }
        }

        private static string mch_id = "";//商户号
        private static string appKey = "";
        private static string pay_url = "";

    }
}
