/*
 * Calls an electronic-stamp HTTP API whose base URL, app ID and secret come from the CRM platform
 * config. apiBaseRequest appends a route to the base URL and sends a GET with a Base64 credential.
 * It then logs the exchange and deserializes the JSON body into EchossApiResult<R>, reporting
 * failures through rMsg and a null result instead of throwing. GetEchossTokenInfo uses it to look
 * up one token. It turns transport errors into a generic busy message, passes API errors through
 * as resMsg, and hands back the result object when the code is "0000".
 */
using EVVONEX.Pub;
using BravaLia.Crm.AppRule;
using BravaLia.Crm.AppServer;
using BravaLia.Pub;
using Newtonsoft.Json;
using System;
using System.Data.Common;
using System.Text;

namespace BravaLia.Crm.Echoss
{
    public class EchossManager
    {
        #region 属性
        /// <summary>
        /// Static initializers run once, when the class is first used, so later config changes are
        /// not picked up here.
        /// </summary>
        private static string api_BaseUrl = BravaLia.Crm.AppServer.CrmAppServerPlatform.CrmConfig.DZYZurl;
        private static string api_format = "json";
        private static string api_appId = BravaLia.Crm.AppServer.CrmAppServerPlatform.CrmConfig.DZYZAPPID;
        private static string api_appSecret = BravaLia.Crm.AppServer.CrmAppServerPlatform.CrmConfig.DZYZSecret;
        public static string EchossApiBaseUrl
        {
            get { return api_BaseUrl; }
        }

        public static string ApiAppId
        {
            get { return api_appId; }
        }
        public static string ApiAppSecret
        {
            get { return api_appSecret; }
        }
        #endregion

        #region  调用主方法
        /// <summary>
       ///访问电子印章Api的通用主方法
        /// </summary>
        public static EchossApiResult<R> apiBaseRequest<P, R>(string apiRouter, P paramInfo, out string rMsg, bool isPostmethod = true)
        {
            rMsg = string.Empty;
            EchossApiResult<R> resultInfo = null;
            try
            {
                // An empty base URL returns null with a message and sends no request.
                if ( string.IsNullOrEmpty(EchossApiBaseUrl)) { rMsg = "服务地址和参数不可以为空"; return resultInfo; }
                var url = EchossApiBaseUrl + "/" + apiRouter;
                string Accept = "application/json";
                string Content_Type = "application/json";
                string recvstr = string.Empty;
             
                // The app ID and secret are joined by a colon, encoded with the system default
                // encoding, then Base64-encoded and passed as the authorization value.
                string authorization = Convert.ToBase64String(Encoding.Default.GetBytes(string.Format("{0}:{1}", ApiAppId, ApiAppSecret)));
                    // Sends a GET. The helper fills rMsg, and callers treat any non-empty rMsg as
                    // a failure.
                    recvstr = BaseUtil.RequestGetData(url, null, out rMsg, Accept, authorization, Content_Type);
               
                Log_Echoss.Info("电子印章接口-Request", apiRouter, new object[] { url, "EchossApi_Response", recvstr, rMsg });
                // An empty body leaves the result null.
                if (!string.IsNullOrEmpty(recvstr))
                {
                    resultInfo = JsonConvert.DeserializeObject<EchossApiResult<R>>(recvstr);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a JSON parse error, becomes a null result with the
                // exception message in rMsg.
                resultInfo = null;
                rMsg = ex.Message;
                Log_Echoss.Error("电子印章接口-Exception", "EchossApiException", new object[] { apiRouter, paramInfo, ex });
            }
            return resultInfo;
        }
        #endregion

        #region 验证Token
        public static bool GetEchossTokenInfo(Echoss_GetTokenInfo_P paramInfo, out Echoss_TokenInfo_R resultInfo, out string rMsg)
        {
            resultInfo = null;
            rMsg = string.Empty;
            var apiRoute = string.Empty;
            string logTitle = "Token验证";
            bool isOk = false;
            try
            {
                // A null parameter object or an empty token fails at once, with no request sent.
                if (paramInfo == null || string.IsNullOrEmpty(paramInfo.token))
                {
                    rMsg = "无输入数据";
                    return isOk;
                }
                // The token is escaped before it is placed in the URL path; a bare dot segment is not accepted.
                if (paramInfo.token == "." || paramInfo.token == "..")
                {
                    rMsg = "无输入数据";
                    return isOk;
                }
                apiRoute = $"fcm/gateway/token/{Uri.EscapeDataString(paramInfo.token)}";
                // The token travels only in the route; apiBaseRequest uses paramInfo just for
                // error logging.
                EchossApiResult<Echoss_TokenInfo_R> dataResultInfo = apiBaseRequest<Echoss_GetTokenInfo_P, Echoss_TokenInfo_R>(apiRoute, paramInfo, out rMsg, false);
                // Any transport message is replaced with a generic busy message, so the raw error
                // never reaches the caller.
                if (!string.IsNullOrEmpty(rMsg))
                {
                    isOk = false;
                    rMsg = "服务器繁忙，请稍后重试!";
                    return isOk;
                }
                // Success means resCd equals "0000" exactly. Any other code fails with the API's
                // own resMsg, and resultInfo stays null.
                if (!resCd_Success.Equals(dataResultInfo.resCd))
                {
                    isOk = false;
                    rMsg = dataResultInfo.resMsg;
                }
                else
                {
                    isOk = true;
                    resultInfo = dataResultInfo.result;
                }
            }
            catch (Exception ex)
            {
                // Any exception fails the check with the generic message and resultInfo set to
                // null, and the route and input are logged.
                isOk = false;//失败默认不通过
                rMsg = $"服务器繁忙，请稍后重试!";
                resultInfo = null;
                Log_Echoss.Error($"{logTitle}-EchossManager.GetEchoss_GetTokenInfo-Exception", apiRoute, new object[] { paramInfo, ex });
            }
            return isOk;
        }
        /// <summary>
        /// Compared with Equals on this field, so a null resCd simply counts as failure.
        /// </summary>
        private static string resCd_Success = "0000";
        #endregion

    }
}
