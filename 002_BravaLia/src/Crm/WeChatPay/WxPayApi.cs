/*
 * Sends WeChat Pay merchant requests. Each public call passes a caller-filled WxPayData to Post,
 * which adds appid, mch_id and a fresh nonce_str, then adds the sign last so it covers those three
 * fields. Post serialises the data to XML and posts it, using the merchant certificate only for
 * refunds. The response is logged together with the request and read into a new WxPayData, and its
 * signature is checked only when return_code is SUCCESS. The input object is changed in place, so
 * a reused object holds the previous nonce_str and sign until Post overwrites them.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using PaymentLib.Wx;

namespace BravaLia.Crm.WeChatPay
{
    /// <summary>
    /// 微信支付接口：统一下单、订单查询、申请退款。补上 appid、mch_id、nonce_str 和签名后
    /// POST 到 api.mch.weixin.qq.com，返回应答的全部字段；应答签名不对时抛出异常。
    /// </summary>
    public class WxPayApi
    {
        public const string UnifiedOrderUrl = "https://api.mch.weixin.qq.com/pay/unifiedorder";
        public const string OrderQueryUrl = "https://api.mch.weixin.qq.com/pay/orderquery";
        public const string RefundUrl = "https://api.mch.weixin.qq.com/secapi/pay/refund";

        /// <summary>
        /// Shared by all threads; GenerateOutTradeNo locks on it because Random instances are not
        /// thread-safe.
        /// </summary>
        private static readonly Random ran = new Random();

        /// <summary>
        /// 统一下单（body、out_trade_no、total_fee、trade_type、notify_url ... 由调用方设置）
        /// </summary>
        public static WxPayData UnifiedOrder(WxPayData inputObj, WxPayConfig.WXZFConfig config, int timeOut = 6)
        {
            return Post(UnifiedOrderUrl, inputObj, config, timeOut, false);
        }

        /// <summary>
        /// 查询订单（out_trade_no 或 transaction_id）
        /// </summary>
        public static WxPayData OrderQuery(WxPayData inputObj, WxPayConfig.WXZFConfig config, int timeOut = 6)
        {
            return Post(OrderQueryUrl, inputObj, config, timeOut, false);
        }

        /// <summary>
        /// 申请退款（out_trade_no、out_refund_no、total_fee、refund_fee、op_user_id），带商户证书
        /// </summary>
        public static WxPayData Refund(WxPayData inputObj, WxPayConfig.WXZFConfig config, int timeOut = 6)
        {
            return Post(RefundUrl, inputObj, config, timeOut, true);
        }

        /// <summary>
        /// 商户订单号：编号 + 时间 + 3位随机数，如 12320240101120000123
        /// </summary>
        public static string GenerateOutTradeNo(int id)
        {
            // Next(100, 1000) yields 100..999, so the suffix always has three digits. With id 7
            // the result is "7", then 14 digits of local time, then 3 digits: 18 characters. Two
            // calls with the same id in the same second differ only by that suffix.
            lock (ran)
                return string.Format("{0}{1}{2}", id, DateTime.Now.ToString("yyyyMMddHHmmss"), ran.Next(100, 1000));
        }

        public static string GenerateTimeStamp()
        {
            // Whole seconds since the Unix epoch in UTC; Convert.ToInt64 rounds the fractional
            // seconds to the nearest value rather than truncating them.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
        }

        public static string GenerateNonceStr()
        {
            return CommonUtil.CreateNoncestr(32);
        }

        private static WxPayData Post(string url, WxPayData inputObj, WxPayConfig.WXZFConfig config, int timeOut, bool useCert)
        {
            inputObj.SetValue("appid", config.appId);
            inputObj.SetValue("mch_id", config.MCHID);
            inputObj.SetValue("nonce_str", GenerateNonceStr());
            inputObj.SetValue("sign", inputObj.MakeSign(config.KEY));
            string xml = inputObj.ToXml();
            // The certificate path is relative to the application's base directory. An empty
            // setting leaves certFile empty, so File.Exists is false and the plain post is used.
            string certFile = string.IsNullOrEmpty(config.SSLCERT_PATH) ? "" : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, config.SSLCERT_PATH);
            // When useCert is set but the file does not exist, the request goes through
            // CommonUtil.Post without a client certificate.
            string response = useCert && File.Exists(certFile)
                ? PostWithCert(url, xml, timeOut, new X509Certificate2(certFile, config.SSLCERT_PASSWORD))
                : CommonUtil.Post(url, xml, "text/xml; charset=utf-8");
            BravaLia.Crm.AppServer.Log_Payment.Info("微信支付接口", url, xml, response);
            WxPayData result = new WxPayData();
            result.FromXml(response);
            // An error response (return_code other than SUCCESS) is returned without a signature
            // check, so callers tell success apart by return_code.
            if (Convert.ToString(result.GetValue("return_code")) == "SUCCESS" && !result.CheckSign(config.KEY))
                throw new Exception("WxPayData签名验证错误");
            return result;
        }

        private static string PostWithCert(string url, string xml, int timeOut, X509Certificate2 cert)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            req.ContentType = "text/xml; charset=utf-8";
            // Timeout is in milliseconds, so the default of 6 gives 6000 ms.
            req.Timeout = timeOut * 1000;
            req.ClientCertificates.Add(cert);
            byte[] bytes = Encoding.UTF8.GetBytes(xml);
            using (var s = req.GetRequestStream())
                s.Write(bytes, 0, bytes.Length);
            using (var resp = (HttpWebResponse)req.GetResponse())
            using (var reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
