/*
 * Performs the same signed request-and-parse sequence as CrmUtil, with the same envelope, signing
 * and URL rules, but labels its log entries and empty-response message "Erp". The base URL and app
 * secret are per-instance state read on each apiBaseRequest call, so they must be set first. Each
 * call is independent: a new timestamp, signature and request id are built every time.
 */
using Newtonsoft.Json;
using ICrmLib.Model;
using System;
using System.Diagnostics;

namespace ICrmLib.Utils
{
    /// <summary>
    /// Erp接口工具类
    /// </summary>
    public class ErpUtil
    {
        /// <summary>
        /// 通迅格式
        /// </summary>
        private const string api_format = "json";

        private string api_BaseUrl = string.Empty;

        private string api_appSecret = string.Empty;

        /// <summary>
        /// 新百福平台接口基本路径
        /// </summary>
        public string TelvotixApiBaseUrl
        {
            get { return api_BaseUrl; }
            set { api_BaseUrl = value; }
        }

        /// <summary>
        /// 新百福平台应用访问签名串
        /// </summary>
        public string ApiAppSecret
        {
            get { return api_appSecret; }
            set { api_appSecret = value; }
        }

        /// <summary>
        /// 新百福平台接口基类请求方法
        /// </summary>
        /// <typeparam name="P">请求入参业务类型</typeparam>
        /// <typeparam name="R">交易成功后响应业务类型</typeparam>
        /// <param name="interfaceType">接口类型</param>
        /// <param name="ApiName">接口名称</param>
        /// <param name="functionName">请求method方法名</param>
        /// <param name="paramInfo">入参业务实例</param>
        /// <param name="isPostmethod">是否post请求，默认true</param>
        /// <returns></returns>
        public TelvotixApiResult<R> apiBaseRequest<P, R>(ICrmLibType interfaceType, string ApiName, string functionName, P paramInfo, out string rMsg, bool isPostmethod = true)
        {
            rMsg = string.Empty;
            TelvotixApiResult<R> rtn = null;
            try
            {
                // An empty base URL or null parameter ends the call early, with no request and no
                // log entry.
                if (string.IsNullOrEmpty(TelvotixApiBaseUrl) || paramInfo == null)
                {
                    rMsg = "服务地址和参数不可以为空";
                    return rtn;
                }
                string time_stamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                TelvotixApiParam<P> apiParam = new TelvotixApiParam<P>()
                {
                    timestamp = time_stamp,
                    format = api_format,
                    data = paramInfo
                };
                // The envelope fields are format "json", timestamp and data; this exact text is
                // both signed and sent.
                string postData = JsonConvert.SerializeObject(apiParam);
                string sign = BaseUtil.MakeSign(postData, ApiAppSecret);
                string reqid = Guid.NewGuid().ToString();
                // requestid is a new GUID on each call, so two identical calls still produce
                // different URLs.
                string reqUrl = TelvotixApiBaseUrl + (TelvotixApiBaseUrl.IndexOf("?") > 0 ? "&" : "?") + "op=" + functionName + "&verifycode=" + sign.ToUpper() + "&requestid=" + reqid;
                string myContentType = "application/json";
                string _resultStr = string.Empty;
                Stopwatch sw = new Stopwatch();
                sw.Start();
                // On the GET path the JSON is appended to the already-built URL as query text
                // instead of being sent as a body.
                if (isPostmethod)
                {
                    BaseUtil _utils = new BaseUtil();
                    _resultStr = _utils.RequestPostData(reqUrl, postData, out rMsg, myContentType);
                }
                else
                {
                    _resultStr = BaseUtil.RequestGetData(reqUrl, postData, out rMsg);
                }
                sw.Stop();
                // Logged under the title "Erp调用" with the elapsed milliseconds, URL, request JSON,
                // response text and any transport message.
                ICrmLog.Info("Erp调用", ApiName, "ExecTime=" + sw.ElapsedMilliseconds.ToString() + "ms", reqUrl, "Request", postData, "Respone", _resultStr, rMsg);
                sw = null;
                if (!string.IsNullOrEmpty(_resultStr))
                {
                    if (interfaceType == ICrmLibType.PlateForm)
                    {
                        // Data is read as a string first. A RetCode other than "0" returns RetMsg,
                        // then a SubRetCode other than "0" returns SubRetMsg, and only after both
                        // pass is Data parsed into the typed result.
                        TelvotixZtApiResult<string> rstr = JsonConvert.DeserializeObject<TelvotixZtApiResult<string>>(_resultStr);
                        if (rstr.RetCode != "0")
                        {
                            rMsg = rstr.RetMsg;
                            return rtn;
                        }
                        if (rstr.SubRetCode != "0")
                        {
                            rMsg = rstr.SubRetMsg;
                            return rtn;
                        }
                        rtn = JsonConvert.DeserializeObject<TelvotixApiResult<R>>(rstr.Data);
                    }
                    else
                    {
                        rtn = JsonConvert.DeserializeObject<TelvotixApiResult<R>>(_resultStr);
                    }
                }
                else
                {
                    // Reached whenever the response body is empty; rtn stays null.
                    rMsg = "Erp接口请求成功，响应无数据";
                }
            }
            catch (Exception ex)
            {
                rtn = null;
                rMsg = ex.Message;
                // Parse or transport exceptions end here: null is returned, and the parameter
                // object and the full exception are logged.
                ICrmLog.Error("Erp接口", functionName, paramInfo, ex.ToString());
            }
            return rtn;
        }

    }
}
