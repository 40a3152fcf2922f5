namespace BravaLia.Crm.WeChatPay
{
    /// <summary>
    /// 微信支付配置
    /// </summary>
    public class WxPayConfig
    {
        /// <summary>
        /// 一个商户的支付参数，每次调用传入（取自 CrmAppServerPlatform.WXZFConfigs）
        /// </summary>
        public class WXZFConfig
        {
            public int publicid = 0; //微信公众平台id
            public string appId = string.Empty; //微信公众号 appid
            public string MCHID = string.Empty; //商户号
            public string KEY = string.Empty; //密钥
            public string SSLCERT_PATH = string.Empty; //微信支付证书路径（退款用）
            public string SSLCERT_PASSWORD = string.Empty; //证书密码
            public string WechatPayUrl = string.Empty; //应用域名，支付结果通知发到 WechatPayUrl/WeChatPay.ashx
            public string WechatPayLimitPay = string.Empty; //limit_pay，如 no_credit 禁止信用卡支付
        }
    }
}
