/*
 * Builds a WeChat Pay JSAPI payment. GetUnifiedOrderResult fills in the order fields, calls
 * WxPayApi.UnifiedOrder and keeps the reply in unifiedOrderResult. GetJsApiParameters then turns
 * that reply's appid and prepay_id into the signed JSON the page uses to start payment. The two
 * must therefore be called in that order on the same instance.
 */
using System;
using System.Web;
using BravaLia.Crm.AppServer;

namespace BravaLia.Crm.WeChatPay
{
    /// <summary>
    /// 公众号/小程序 JSAPI 支付：统一下单，再生成 H5 调起支付的参数
    /// </summary>
    public class JsApiPay
    {
        public string openid = string.Empty; //用户openid
        public int total_fee = 0; //总金额，单位：分
        public string payBody = string.Empty; //商品描述
        public WxPayData unifiedOrderResult; //统一下单的应答

        /// <summary>
        /// 统一下单：code 为生成的商户订单号，time_start/time_expire 为订单起止时间（30分钟）；
        /// attach 带 notifyType（支付结果通知 WeChatPay.ashx 以它找支付配置）
        /// </summary>
        public WxPayData GetUnifiedOrderResult(out string code, out string time_start, out string time_expire, WxPayConfig.WXZFConfig config, int vipId, int notifyType)
        {
            DateTime now = DateTime.Now;
            // The merchant order number is generated from the member id and handed back through
            // code for the caller to record.
            code = WxPayApi.GenerateOutTradeNo(vipId);
            time_start = now.ToString("yyyyMMddHHmmss");
            // Both times use the local clock; an order started at 10:00 expires at 10:30.
            time_expire = now.AddMinutes(30).ToString("yyyyMMddHHmmss");

            WxPayData data = new WxPayData();
            data.SetValue("body", payBody);
            // attach carries notifyType so that the payment notification can pick the matching
            // configuration.
            data.SetValue("attach", notifyType.ToString());
            data.SetValue("out_trade_no", code);
            data.SetValue("total_fee", total_fee);
            data.SetValue("time_start", time_start);
            data.SetValue("time_expire", time_expire);
            data.SetValue("trade_type", "JSAPI");
            data.SetValue("openid", openid);
            data.SetValue("notify_url", config.WechatPayUrl + "/WeChatPay.ashx?m_authId=" + BaseUtil.getMAuthid());
            // limit_pay is sent only when a restriction is configured, and spbill_create_ip only
            // when a request context exists.
            if (!string.IsNullOrEmpty(config.WechatPayLimitPay))
                data.SetValue("limit_pay", config.WechatPayLimitPay);
            if (HttpContext.Current != null)
                data.SetValue("spbill_create_ip", HttpContext.Current.Request.UserHostAddress);
            unifiedOrderResult = WxPayApi.UnifiedOrder(data, config, 6);
            return unifiedOrderResult;
        }

        /// <summary>
        /// H5 调起支付的参数（JSON：appId, timeStamp, nonceStr, package, signType, paySign）
        /// </summary>
        public string GetJsApiParameters(WxPayConfig.WXZFConfig config)
        {
            WxPayData jsApiParam = new WxPayData();
            jsApiParam.SetValue("appId", unifiedOrderResult.GetValue("appid"));
            jsApiParam.SetValue("timeStamp", WxPayApi.GenerateTimeStamp());
            jsApiParam.SetValue("nonceStr", WxPayApi.GenerateNonceStr());
            jsApiParam.SetValue("package", "prepay_id=" + unifiedOrderResult.GetValue("prepay_id"));
            jsApiParam.SetValue("signType", "MD5");
            // paySign is computed last, from the fields set above and the merchant KEY.
            jsApiParam.SetValue("paySign", jsApiParam.MakeSign(config.KEY));
            return jsApiParam.ToJson();
        }
    }
}
