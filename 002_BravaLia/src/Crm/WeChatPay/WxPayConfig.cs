namespace BravaLia.Crm.WeChatPay
{
    /// <summary>
    /// 微信支付调用参数（由调用方从 CrmAppServerPlatform.WXZFConfigs 填入）
    /// </summary>
    public class WxPayConfig
    {
        /// <summary>
        /// 商户设置（BravaLia.Crm.AppServer.WXZFConfig 的字段）加下单用的 limit_pay
        /// </summary>
        public class WXZFConfig : BravaLia.Crm.AppServer.WXZFConfig
        {
            public string WechatPayLimitPay = string.Empty; //limit_pay，如 no_credit 禁止信用卡支付
        }
    }
}
