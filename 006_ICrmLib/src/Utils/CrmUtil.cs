/*
 * Performs one signed CRM call. It wraps the business parameter in a TelvotixApiParam envelope,
 * serializes it, signs the JSON with the app secret and puts the operation name, signature and a
 * new request id on the query string. BaseUtil sends the request; the elapsed time, URL, request
 * and response are then logged. For PlateForm calls the body is read as an outer envelope whose
 * Data string holds the real result; otherwise it is parsed directly. Failures return null with
 * the reason in rMsg.
 */
using Newtonsoft.Json;
using ICrmLib.Model;
using ICrmLib.Utils;
using System;
using System.Diagnostics;


namespace ICrmLib.Utils
{
    /// <summary>
    /// Set TelvotixApiBaseUrl and ApiAppSecret before calling apiBaseRequest. The URL is checked
    /// for empty; the secret is not.
    /// </summary>
    public class CrmUtil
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
                // Checked before anything is serialized, so a null paramInfo or empty base URL
                // returns null with no network call and no log entry.
                if (string.IsNullOrEmpty(TelvotixApiBaseUrl) || paramInfo == null)
                {
                    rMsg = "服务地址和参数不可以为空";
                    return rtn;
                }
                // Local time in "yyyy-MM-dd HH:mm:ss" form; it lies inside the signed JSON, so the
                // signature changes every second.
                string time_stamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                TelvotixApiParam<P> apiParam = new TelvotixApiParam<P>()
                {
                    timestamp = time_stamp,
                    format = api_format,
                    data = paramInfo
                };
                string postData = JsonConvert.SerializeObject(apiParam);
                // The signature covers the whole serialized envelope, not just data; with an empty
                // ApiAppSecret, MakeSign returns "" and verifycode is sent empty.
                string sign = BaseUtil.MakeSign(postData, ApiAppSecret);
                string reqid = Guid.NewGuid().ToString();
                string reqUrl = TelvotixApiBaseUrl + (TelvotixApiBaseUrl.IndexOf("?") > 0 ? "&" : "?") + "op=" + functionName + "&verifycode=" + sign.ToUpper() + "&requestid=" + reqid;
                string myContentType = "application/json";
                string _resultStr = string.Empty;
                Stopwatch sw = new Stopwatch();
                sw.Start();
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
                // Written for every attempt that reaches this point, including ones where the body
                // is empty and rMsg carries the transport error.
                ICrmLog.Info("Crm调用", ApiName, "ExecTime=" + sw.ElapsedMilliseconds.ToString() + "ms", reqUrl, "Request", postData, "Respone", _resultStr, rMsg);
                sw = null;
                if (!string.IsNullOrEmpty(_resultStr))
                {
                    // For PlateForm, RetCode and then SubRetCode must both be "0". Data is a JSON
                    // string that is parsed a second time into the typed result.
                    if (interfaceType == ICrmLibType.PlateForm)
                    {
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
                        // Other interface types are parsed straight into the typed result, and its
                        // RetCode is not checked here.
                        rtn = JsonConvert.DeserializeObject<TelvotixApiResult<R>>(_resultStr);
                    }
                }
                else
                {
                    rMsg = "Crm接口请求成功，响应无数据";
                }
            }
            catch (Exception ex)
            {
                rtn = null;
                rMsg = ex.Message;
                // Any exception, JSON parse errors included, returns null with the message in rMsg
                // and is logged at Error level together with the parameter object.
                ICrmLog.Error("Crm接口", functionName, paramInfo, ex.ToString());
            }

            return rtn;
        }
    }
}
