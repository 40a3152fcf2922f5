/*
 * Receives WeChat Pay payment-result notifications as XML posted to an HTTP handler and answers
 * with an XML acknowledgement. ProcessRequest parses the body into WxPayData and copies it into
 * WeChatPaySuccessMassageData to read attach. It then picks the payment configuration whose
 * storeId matches attach and calls WeChatPayApi.GetPayResult with it. Only when that returns true
 * does SendWXPayMassage submit the payment and build a SUCCESS or FAIL reply; otherwise the reply
 * text comes from GetPayResult. The raw input and a timed summary go to the payment log.
 * GetSignature, with formatParameters and GetMD5String, computes an MD5 signature from the
 * notification fields and a configured key.
 */
using System;
using System.Collections;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Configuration;
using Newtonsoft.Json;
using BravaLia.Crm.WeChatPay;

namespace BravaLia.Crm.AppServer.Web
{
    /// <summary>
    /// Fields are named as in the notification, so deserializing WxPayData.ToJson fills them by
    /// name. Fields absent from the notification keep their empty-string defaults.
    /// </summary>
    public class WeChatPaySuccessMassageData
    {
        /// <summary>
        /// 公众账号ID
        /// </summary>
        public string appid = string.Empty;

        /// <summary>
        /// 附加数据
        /// </summary>
        public string attach = string.Empty;

        /// <summary>
        /// 付款银行
        /// </summary>
        public string bank_type = string.Empty;

        /// <summary>
        /// 现金支付金额
        /// </summary>
        public string cash_fee = string.Empty;

        /// <summary>
        /// 货币种类
        /// </summary>
        public string fee_type = string.Empty;

        /// <summary>
        /// 是否关注公众账号
        /// </summary>
        public string is_subscribe = string.Empty;

        /// <summary>
        /// 商户号
        /// </summary>
        public string mch_id = string.Empty;

        /// <summary>
        /// 随机字符串
        /// </summary>
        public string nonce_str = string.Empty;

        /// <summary>
        /// 用户标识
        /// </summary>
        public string openid = string.Empty;

        /// <summary>
        /// 商户订单号
        /// </summary>
        public string out_trade_no = string.Empty;

        /// <summary>
        /// 业务结果
        /// </summary>
        public string result_code = string.Empty;

        /// <summary>
        /// 返回状态码
        /// </summary>
        public string return_code = string.Empty;

        /// <summary>
        /// 签名
        /// </summary>
        public string sign = string.Empty;

        /// <summary>
        /// 支付完成时间
        /// </summary>
        public string time_end = string.Empty;

        /// <summary>
        /// 总金额
        /// </summary>
        public string total_fee = string.Empty;

        /// <summary>
        /// 交易类型
        /// </summary>
        public string trade_type = string.Empty;

        /// <summary>
        /// 微信支付订单号
        /// </summary>
        public string transaction_id = string.Empty;
    }

    /// <summary>
    /// web用于接收post请求
    /// </summary>
    public class WeChatPay : IHttpHandler
    {
        /// <summary>
        /// 和微信通讯（微信支付结果通知）
        /// </summary>
        /// <param name="context"></param>
        public void ProcessRequest(HttpContext context)
        {
            // GET answers with a fixed text as a reachability check. Methods other than GET and
            // POST return with no body. Both comparisons are case-sensitive.
            if (context.Request.HttpMethod.Equals("GET"))
            {
                context.Response.Write("响应成功！");
                return;
            }
            if (!context.Request.HttpMethod.Equals("POST"))
            {
                return;
            }

            // Bodies shorter than 20 bytes are ignored, with no reply and no log entry.
            if ((context.Request.ContentLength < 20))
                return;

            DateTime timeBegin = DateTime.Now;
            // The whole body is read with StreamReader's default UTF-8 decoding.
            StreamReader sr = new StreamReader(context.Request.InputStream);
            string reqXml = sr.ReadToEnd();
            string m_authId = context.Request.QueryString["m_authId"];
            BaseUtil.setMAuthId(m_authId);
            // The raw XML is logged before parsing, so it is kept even if a later step throws.
            Log_Payment.Info("支付结果通知", "WeChatPay.ashx", reqXml);

            WxPayData _re = new WxPayData();
            _re.FromXml(reqXml);

            // timeNow marks the end of parsing; the first logged duration runs up to here.
            DateTime timeNow = DateTime.Now;
            WeChatPaySuccessMassageData m_re = new WeChatPaySuccessMassageData();
            // The round trip through JSON turns WxPayData into typed fields. Only attach is read
            // from the result here.
            m_re = JsonConvert.DeserializeObject<WeChatPaySuccessMassageData>(_re.ToJson());
            //根据微信传过来的appid和storeid获取WXZFConfig
            WxPayConfig.WXZFConfig wxZFinfo = new WxPayConfig.WXZFConfig();
            // attach carries the store id, and the first config whose storeId text equals it is
            // copied field by field. With no match, wxZFinfo keeps its defaults and is still
            // passed on.
            for (int i = 0; i < CrmAppServerPlatform.WXZFConfigs.Count; i++)
            {
                if (m_re.attach != CrmAppServerPlatform.WXZFConfigs[i].storeId.ToString())
                    continue;
                
                wxZFinfo.appId = CrmAppServerPlatform.WXZFConfigs[i].appId;
                wxZFinfo.KEY = CrmAppServerPlatform.WXZFConfigs[i].KEY;
                wxZFinfo.MCHID = CrmAppServerPlatform.WXZFConfigs[i].MCHID;
                wxZFinfo.SSLCERT_PASSWORD = CrmAppServerPlatform.WXZFConfigs[i].SSLCERT_PASSWORD;
                wxZFinfo.SSLCERT_PATH = CrmAppServerPlatform.WXZFConfigs[i].SSLCERT_PATH;
                wxZFinfo.WechatPayUrl = CrmAppServerPlatform.WXZFConfigs[i].WechatPayUrl;
                wxZFinfo.publicid = CrmAppServerPlatform.WXZFConfigs[i].publicid;
                break;
            }

            //处理自己系统的信息
            String dealResult = string.Empty;
            String reason = string.Empty;
            String queryStatus = context.Request.QueryString["debug"];
            // dealResult is first set by GetPayResult. On a true result SendWXPayMassage
            // overwrites it with its own XML reply; on false the GetPayResult text is sent as is.
            if (WeChatPayApi.GetPayResult(out dealResult, _re, wxZFinfo, ref reason))
                SendWXPayMassage(_re, out dealResult);

            StringBuilder respXml = new StringBuilder();
            respXml.Append(dealResult);
            // The reply is encoded with Encoding.Default, the system code page, not the UTF-8 used
            // when reading.
            byte[] respBytes = System.Text.Encoding.Default.GetBytes(respXml.ToString());
            Stream respStrm = context.Response.OutputStream;
            respStrm.Write(respBytes, 0, respBytes.Length);
            respStrm.Flush();

            //本次调用参数处理记录日志
            DateTime timeEnd = DateTime.Now;
            StringBuilder sb = new StringBuilder();
            sb.Append("\r\n begin ").Append(timeBegin.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(", ").Append(context.Request.UserHostAddress);
            sb.Append("\r\n request:").Append(reqXml);
            sb.Append("\r\n response:").Append(dealResult);
            sb.Append("\r\n end ").Append(timeEnd.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            // Durations are in whole milliseconds: parse time up to timeNow, then the total up to
            // timeEnd. Example: a start at .000, timeNow at .008 and timeEnd at .120 gives ", 8,
            // 120 ms".
            sb.Append(", ").Append(timeNow.Subtract(timeBegin).TotalMilliseconds.ToString("f0"));
            sb.Append(", ").Append(timeEnd.Subtract(timeBegin).TotalMilliseconds.ToString("f0")).Append(" ms");
            sb.Append("\r\n");
            Log_Payment.Info("支付结果通知-处理结果", "WeChatPay.ashx", sb.ToString());
        }

        /// <summary>
        /// Builds a WeChatPaySuccessCondition from five notification fields and submits it. A true
        /// result gives SUCCESS and OK; otherwise FAIL with the returned message inside CDATA, so
        /// markup characters in it are not parsed as XML.
        /// </summary>
        private void SendWXPayMassage(WxPayData result, out string respXml)
        {
            respXml = string.Empty;
            WeChatPaySuccessCondition m_re = new WeChatPaySuccessCondition();
            m_re.code = result.GetValue("out_trade_no").ToString();
            m_re.openid = result.GetValue("openid").ToString();
            m_re.transactionId = result.GetValue("transaction_id").ToString();
            m_re.time_end = result.GetValue("time_end").ToString();
            // total_fee is parsed as an Int32, and a non-numeric value makes Convert.ToInt32 throw
            // a FormatException.
            m_re.total_fee = Convert.ToInt32(result.GetValue("total_fee").ToString());
            string response = string.Empty;
            bool _Bool = WeChatBuyCouponPayProc.WeChatSubmitPay(out response, m_re);

            respXml = "<xml>";
            if (_Bool)
            {
                respXml += "<return_code><![CDATA[SUCCESS]]></return_code>";
                respXml += "<return_msg><![CDATA[OK]]></return_msg>";
            }
            else
            {
                respXml += "<return_code><![CDATA[FAIL]]></return_code>";
                respXml += "<return_msg><![CDATA[" + response + "]]></return_msg>";
            }
            respXml += "</xml>";
        }

        //验证消息签名是否正确
        private static string GetSignature(WeChatPaySuccessMassageData payData)
        {
            // Collects fifteen notification fields (attach and sign are left out) and formats them
            // as sorted key=value pairs. It then appends "&key=" with the KEY app setting and
            // hashes the result with MD5. Any exception yields an empty string.
            try
            {
                Hashtable parameters = new Hashtable();
                parameters.Add("appid", payData.appid);
                parameters.Add("bank_type", payData.bank_type);
                parameters.Add("cash_fee", payData.cash_fee);
                parameters.Add("fee_type", payData.fee_type);
                parameters.Add("is_subscribe", payData.is_subscribe);
                parameters.Add("mch_id", payData.mch_id);
                parameters.Add("nonce_str", payData.nonce_str);
                parameters.Add("openid", payData.openid);
                parameters.Add("out_trade_no", payData.out_trade_no);
                parameters.Add("result_code", payData.result_code);
                parameters.Add("return_code", payData.return_code);
                parameters.Add("time_end", payData.time_end);
                parameters.Add("total_fee", payData.total_fee);
                parameters.Add("trade_type", payData.trade_type);
                parameters.Add("transaction_id", payData.transaction_id);
                string request = formatParameters(parameters, true);
                // Example: formatted "appid=a&mch_id=m" with KEY k becomes
                // "appid=a&mch_id=m&key=k" before hashing. Fields with empty values are still
                // included as "name=".
                request = request + "&key=" + ConfigurationManager.AppSettings["KEY"];
                string sign = GetMD5String(request);
                return sign;
            }
            catch (Exception)
            {
                return string.Empty;
            }

        }

        private static string GetMD5String(string source)
        {
            // Returns the MD5 hash as uppercase hexadecimal text.
            var d5 = FormsAuthentication.HashPasswordForStoringInConfigFile(source, "MD5");
            return d5;
        }

        /// <summary>
        /// Keys are sorted with ArrayList.Sort's default comparison and lowercased on output. Each
        /// pair ends with "&amp;", and the last one is trimmed, so an empty table gives an empty
        /// string. Example: {b=2, a=1} becomes "a=1&amp;b=2".
        /// </summary>
        private static string formatParameters(Hashtable parameters, bool encode)
        {
            StringBuilder buf = new System.Text.StringBuilder();
            ArrayList akeys = new ArrayList(parameters.Keys);
            akeys.Sort();
            foreach (string k in akeys)
            {
                string v = (string)parameters[k];
                buf.Append(k.ToLower() + "=" + v + "&");
            }
            if (buf.Length > 0)
            {
                buf.Remove(buf.Length - 1, 1);
            }
            return buf.ToString();
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each notification.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
