/*
 * Serves JSON over HTTP for two coupon refund operations and picks the operation from the
 * "service" query value. ProcessRequest reads the POST body as UTF-8 and passes it to DoResponse.
 * DoResponse routes it to one of two validators, which parse an outer envelope and then its inner
 * data object before calling the refund processing. Failures are turned into a failure JSON by
 * SpellFailJson. The work runs in four guarded stages (read, process, write, log), and an
 * exception in one stage goes to ParseException. The genMsg it fills is the shared flag: once
 * non-empty, processing is skipped and a failure body is sent instead.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Web;
namespace BravaLia.Crm.AppServer.Web
{
    public class CrmHandler : IHttpHandler
    {
        /// <summary>
        /// The two service names DoResponse accepts. The "service" query value must match one of
        /// them exactly, including case, or the response body is empty.
        /// </summary>
        private const string CrmSubmitCouponOrderRefund = "Crm.submitCouponOrderRefund";
        private const string CrmSubmitCouponPackageOrderRefund = "Crm.submitCouponPackageOrderRefund";

        public void ProcessRequest(HttpContext context)
        {
            string timeBeginStr = string.Empty;
            // Start time for both durations in the access log. timeEnd marks the end of the read
            // stage and timeEnd2 the point after the response was written.
            DateTime timeBegin = DateTime.Now;
            string reqJsonStr = string.Empty;
            string respJsonStr = string.Empty;
            string urlStr = string.Empty;
            string service = string.Empty;
            string genMsg = string.Empty;
            string errInfo = string.Empty;
            // errInfo and isSysErr are filled only by ParseException. A non-empty errInfo is what
            // triggers the separate error log at the end.
            bool isSysErr = false;

            try
            {
                context.Response.ContentType = "text/json; charset=utf-8";

                // Any method other than POST or GET returns at once with no body and no log entry.
                // The method is uppercased first, so lowercase names also pass.
                if (!context.Request.HttpMethod.ToUpper().Equals("POST") && !context.Request.HttpMethod.ToUpper().Equals("GET"))
                {
                    return;
                }
                urlStr = context.Request.Url.ToString();
                service = context.Request.QueryString["service"];

                string m_authId = context.Request.QueryString["m_authId"];
                // The auth id is set before the GET check, so it is applied even for probe
                // requests.
                BaseUtil.setMAuthId(m_authId);
                // GET is a liveness probe: it writes a fixed text and returns from inside the try,
                // so none of the later stages, logging included, run.
                if (context.Request.HttpMethod.ToUpper().Equals("GET"))
                {
                    context.Response.Write("<br> CrmHandler 已可响应请求");
                    context.Response.Write("<br>");
                    return;
                }

                // Only services starting with "Crm" have their body read. For any other name
                // reqJsonStr stays empty, and because both accepted names start with "Crm",
                // DoResponse finds no match. A null service, or one shorter than three characters,
                // throws here, and the catch passes the exception to ParseException.
                if (service.Substring(0, 3).Equals("Crm"))
                {
                    Stream strm = context.Request.InputStream;
                    int intLen = context.Request.ContentLength;
                    byte[] reqBytes = new byte[intLen];
                    int intTotalBytesRead = 0;
                    // Stream.Read may return fewer bytes than asked. The loop keeps filling the
                    // remaining slice until ContentLength bytes have arrived or a read returns 0.
                    // Example: Content-Length 100 delivered as 60 then 40 takes two passes.
                    while (intTotalBytesRead < intLen)
                    {
                        int intBytesRead = strm.Read(reqBytes, intTotalBytesRead, intLen - intTotalBytesRead);
                        if (intBytesRead <= 0)
                            break;
                        intTotalBytesRead += intBytesRead;
                    }
                    reqJsonStr = Encoding.UTF8.GetString(reqBytes, 0, intLen);
                }
            }
            catch (Exception ex)
            {
                // A non-empty genMsg from the read stage makes the next stage skip DoResponse.
                CrmAppServerPlatform.ParseException(out genMsg, out errInfo, out isSysErr, ex);
            }

            // Taken before DoResponse, so the first logged duration covers only the read stage.
            DateTime timeEnd = DateTime.Now;
            try
            {
                if (genMsg.Length == 0)
                    DoResponse(service, reqJsonStr, out respJsonStr);
            }
            catch (Exception ex)
            {
                // Exceptions from the validators, such as malformed JSON or a failed refund call,
                // land here and become the failure message written below.
                CrmAppServerPlatform.ParseException(out genMsg, out errInfo, out isSysErr, ex);
            }

            try
            {
                // Any stage message replaces whatever DoResponse produced with a failure JSON of
                // type 2, which sets apiStatus.
                if (genMsg.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, genMsg);
                }

                // An unmatched service leaves respJsonStr empty, so a zero-length body is written.
                byte[] respBytes = Encoding.UTF8.GetBytes(respJsonStr.ToString());
                Stream respStrm = context.Response.OutputStream;
                respStrm.Write(respBytes, 0, respBytes.Length);
                respStrm.Flush();
            }
            catch (Exception ex)
            {
                // A write failure is still recorded in errInfo and reaches the error log below,
                // but nothing more is sent to the client.
                CrmAppServerPlatform.ParseException(out genMsg, out errInfo, out isSysErr, ex);
            }

            DateTime timeEnd2 = DateTime.Now;
            try
            {
                //记录日志
                StringBuilder sb = new StringBuilder();
                sb.Append("\r\n begin ").Append(service).Append(",").Append(timeBegin.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(", ").Append(context.Request.UserHostAddress);
                sb.Append("\r\n url:").Append(urlStr);
                sb.Append("\r\n req:\r\n ").Append(reqJsonStr);
                sb.Append("\r\n resp:\r\n ").Append(respJsonStr);
                sb.Append("\r\n end ").Append(timeEnd2.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                // Two elapsed figures in whole milliseconds: the read stage, then the total.
                // Example: a start at 10:00:00.000, read done at .012 and written at .047 gives ",
                // 12, 47 ms".
                sb.Append(", ").Append(timeEnd.Subtract(timeBegin).TotalMilliseconds.ToString("f0"));
                sb.Append(", ").Append(timeEnd2.Subtract(timeBegin).TotalMilliseconds.ToString("f0")).Append(" ms");
                sb.Append("\r\n");
                Log_Interface.Info("CrmHandler", "ProcessRequest", sb.ToString());

                // The error log is written only when some ParseException call filled errInfo. It
                // repeats the request and timings and adds the error detail.
                if (errInfo.Length > 0)
                {
                    // Setting Length to 0 reuses the builder, so the error entry does not carry
                    // the access-log text.
                    sb.Length = 0;
                    sb.Append("\r\n request ").Append(service).Append(",").Append(timeBegin.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(", ").Append(context.Request.UserHostAddress);
                    sb.Append("\r\n").Append(reqJsonStr);
                    sb.Append("\r\n error ").Append(timeEnd2.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    sb.Append(", ").Append(timeEnd.Subtract(timeBegin).TotalMilliseconds.ToString("f0"));
                    sb.Append(", ").Append(timeEnd2.Subtract(timeBegin).TotalMilliseconds.ToString("f0")).Append(" ms");
                    sb.Append("\r\n").Append(errInfo);
                    CrmAppServerPlatform.WriteErrorLog(sb.ToString());
                }

            }
            catch (Exception) { }
        }

        /// <summary>
        /// Maps the service name to its validator. Unknown names fall through with respJsonStr left
        /// empty rather than a failure JSON.
        /// </summary>
        private void DoResponse(string appCode, string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            switch (appCode)
            {
                case CrmSubmitCouponOrderRefund:
                    CrmServerSubmitCouponOrderRefund(reqJsonStr, out respJsonStr);
                    break;
                case CrmSubmitCouponPackageOrderRefund:
                    CrmServerSubmitCouponPackageOrderRefund(reqJsonStr, out respJsonStr);
                    break;
            }
        }

        /// <summary>
        /// failType 1 sets sysStatus and any other value sets apiStatus. Every caller in this
        /// handler passes 2. CRLF pairs are removed so the JSON goes out on one line.
        /// </summary>
        private string SpellFailJson(int failType, string msg)
        {
            CrmAppInterface interfaceInfo = new CrmAppInterface();
            interfaceInfo.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            if (failType == 1)
                interfaceInfo.sysStatus = 1;
            else
                interfaceInfo.apiStatus = 1;
            interfaceInfo.info = msg;
            return CrmAppServerPlatform.Json_ToShortDateString(interfaceInfo).Replace("\r\n", "");
        }

        /// <summary>
        /// CouponOrderRefund
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void CrmServerSubmitCouponOrderRefund(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmInterface interfaceInfo = new CrmInterface();
            string msg = string.Empty;
            // An empty body, for example a POST with Content-Length 0, gets the generic
            // missing-parameter failure.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
            }
            else
            {
                CrmHtml5Interface m_re = new CrmHtml5Interface();
                // Parsing happens in two steps. The outer envelope is parsed first, then its data
                // member is turned back into text with ToString and parsed as the refund
                // condition.
                m_re = JsonConvert.DeserializeObject<CrmHtml5Interface>(reqJsonStr);
                CrmInterfaceProc.CrmPayRefundcondition _re = null;
                if (m_re != null && m_re.data != null) _re = JsonConvert.DeserializeObject<CrmInterfaceProc.CrmPayRefundcondition>(m_re.data.ToString());

                // Each check runs only while msg is still empty, so the first failure wins. This
                // also keeps the later checks from reading fields of a null _re.
                if (string.IsNullOrEmpty(msg) && _re == null)
                {
                    msg = "非法请求：缺少必要参数data";
                }
                if (string.IsNullOrEmpty(msg) && string.IsNullOrEmpty(_re.cardNo))
                {
                    msg = "非法请求：缺少必要参数会员卡号";
                }
                if (msg.Length == 0 && string.IsNullOrEmpty(_re.code))
                {
                    msg = "非法请求：缺少必要参数 支付单号";
                }
                // Only negative amounts are rejected, so a totalMoney of 0 passes.
                if (string.IsNullOrEmpty(msg) && _re.totalMoney < 0)
                {
                    msg = "非法请求：缺少必要参数订单金额（分）";
                }
                if (msg.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, msg);
                }
                else
                {
                    // interfaceInfo is replaced by the out result. Both the parsed condition and
                    // the whole envelope are passed to the processing call.
                    CrmInterfaceProc.CrmSubmitBuyCouponOrderRefund(out interfaceInfo, _re, m_re);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(interfaceInfo).Replace("\r\n", "");
                }
            }
        }

        /// <summary>
        /// CouponPackageOrderRefund
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void CrmServerSubmitCouponPackageOrderRefund(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmInterface interfaceInfo = new CrmInterface();
            string msg = string.Empty;
            // Same validation as the coupon order refund. Only the final processing call differs.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
            }
            else
            {
                CrmHtml5Interface m_re = new CrmHtml5Interface();
                m_re = JsonConvert.DeserializeObject<CrmHtml5Interface>(reqJsonStr);
                CrmInterfaceProc.CrmPayRefundcondition _re = null;
                if (m_re != null && m_re.data != null) _re = JsonConvert.DeserializeObject<CrmInterfaceProc.CrmPayRefundcondition>(m_re.data.ToString());

                if (string.IsNullOrEmpty(msg) && _re == null)
                {
                    msg = "非法请求：缺少必要参数data";
                }
                if (string.IsNullOrEmpty(msg) && string.IsNullOrEmpty(_re.cardNo))
                {
                    msg = "非法请求：缺少必要参数会员卡号";
                }
                if (msg.Length == 0 && string.IsNullOrEmpty(_re.code))
                {
                    msg = "非法请求：缺少必要参数 支付单号";
                }
                if (string.IsNullOrEmpty(msg) && _re.totalMoney < 0)
                {
                    msg = "非法请求：缺少必要参数订单金额（分）";
                }
                if (msg.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, msg);
                }
                else
                {
                    CrmInterfaceProc.CrmSubmitBuyCouponPackageOrderRefund(out interfaceInfo, _re, m_re);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(interfaceInfo).Replace("\r\n", "");
                }
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler for each request.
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
