/*
 * Handles the store, reservation, alliance merchant, coupon, lucky draw and gift exchange requests
 * of the WeChat handler, each in a private method that turns a request JSON string into a response
 * JSON string. Every method rejects a null or empty request, parses it into an AppHtml5Interface
 * envelope and, in most cases, parses the envelope's data member again into an operation-specific
 * condition object. Where a condition object is parsed, most methods then verify the envelope's
 * timestamp and sign through CrmPubUtils.CheckSign and check required IDs or counts in a fixed
 * order, stopping at the first problem with SpellFailJson(2, message). Requests that pass go to a
 * static method of WeChatReservationProc, WeChatStoreInfoProc, WeChatAllianceCompanyProc,
 * WeChatReceiveCouponProc, WeChatGameProc or WeChatGiftByCentProc. That method fills a
 * CrmAppInterface, which is serialized with CrmAppServerPlatform.Json_ToShortDateString and
 * stripped of CRLF pairs. The methods keep all their values in locals.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;
using System.Security.Cryptography;
using BFLogFactory;
using Newtonsoft.Json;

namespace BravaLia.Crm.AppServer.Web
{    
    ///WeChat
    public partial class WXHandler : IHttpHandler
    {
        #region 获取门店预约情况

        /// <summary>
        /// Validates a reservation status request and forwards it to
        /// WeChatReservationProc.WeChatGetReservationStatus. Every check after parsing runs only
        /// while errorMsg is still empty, so the first failure's message is the one returned. For
        /// example, a missing data member yields the data message, and both the signature check and
        /// the count check are skipped.
        /// </summary>
        private void WeChatServerGetReservationStatus(string reqJsonStr, out string respJsonStr)
        {
            // respJsonStr is assigned first because C# requires an out parameter to be set on
            // every return path, including the early returns below.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            // A null or empty body fails at once with failure code 2, before any JSON parsing.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            // Json.NET returns null for a body consisting of the literal null and throws on
            // malformed JSON; nothing in this method catches that exception.
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatSubmitReservationNumber conObj = null;
            if (requestApp != null && requestApp.data != null)
            {
                // The data member is turned back into text with ToString and parsed a second time,
                // this time into the typed condition object.
                conObj = JsonConvert.DeserializeObject<WeChatSubmitReservationNumber>(requestApp.data.ToString());
            }
            // conObj is null when the envelope is null, when its data member is absent, or when
            // data parses to null. Because this guard sets errorMsg first, the signature step
            // below never reads timestamp or sign from a null requestApp.
            if (errorMsg.Length == 0 && conObj == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }
            //签名
            if (errorMsg.Length == 0)
            {
                // CheckSign receives the parsed condition object together with the envelope's
                // timestamp and sign. Whatever it writes into errorMsg stays in place when it
                // returns true, and the checks below proceed only if that text is empty.
                bool checkSign = CrmPubUtils.CheckSign(conObj, requestApp.timestamp, requestApp.sign, out errorMsg);
                if (!checkSign)
                {
                    // On a false result, any message CheckSign produced is replaced by the fixed
                    // signature-failure text.
                    errorMsg = "签名失败";
                }
            }
            // The participant count must be at least 1: number 0 or -3 is rejected, while number 1
            // passes to the proc.
            if (errorMsg.Length == 0 && conObj.number <= 0) 
            {
                errorMsg = "非法请求：缺少必要参数 参加人数";
            }

            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            // The proc fills crmAppInterface through its out parameter, replacing the instance
            // created above. Both the typed condition and the raw envelope are handed over.
            WeChatReservationProc.WeChatGetReservationStatus(out crmAppInterface, conObj, requestApp);
            // Replace removes each CRLF pair so the response is a single line; a lone LF character
            // would remain.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }


        #endregion

        #region 我的预约

        /// <summary>
        /// Forwards only the parsed envelope to WeChatReservationProc.WeChatGetMyReservations. No
        /// data object is parsed and no CheckSign call is made here, so requestApp reaches the proc
        /// exactly as Json.NET produced it, including null for a body of null.
        /// </summary>
        private void WeChatServerGetMyReservations(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            WeChatReservationProc.WeChatGetMyReservations(out crmAppInterface, requestApp);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }


        #endregion

        #region 预约

        /// <summary>
        /// Validates a subscribe request and forwards it to
        /// WeChatReservationProc.WeChatSubscribeReservation, parsing the data member as a
        /// SubscribeReservationParam.
        /// </summary>
        private void WeChatServerSubscribeReservation(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            SubscribeReservationParam conObj = null;
            if (requestApp != null && requestApp.data != null)
            {
                conObj = JsonConvert.DeserializeObject<SubscribeReservationParam>(requestApp.data.ToString());
            }
            if (errorMsg.Length == 0 && conObj == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }
            //签名
            if (errorMsg.Length == 0)
            {
                // The signature is checked before the id range, so a request with a bad signature
                // and id 0 reports the signature message, not the id message.
                bool checkSign = CrmPubUtils.CheckSign(conObj, requestApp.timestamp, requestApp.sign, out errorMsg);
                if (!checkSign)
                {
                    errorMsg = "签名失败";
                }
            }
            // The reservation id must be positive: id 0 fails with the id message, while id 1
            // reaches the proc.
            if (errorMsg.Length == 0 && conObj.id <= 0)
            {
                errorMsg = "非法请求：缺少必要参数id";
            }

            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            WeChatReservationProc.WeChatSubscribeReservation(out crmAppInterface, conObj, requestApp);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }


        #endregion

        #region 通过预约获取订阅预约

        /// <summary>
        /// Parses only the envelope and passes it to
        /// WeChatReservationProc.WeChatGetSubscribeReservations. Whatever identifies the
        /// reservation must therefore be read by the proc from the envelope itself, since nothing
        /// else is handed over.
        /// </summary>
        private void WeChatServerGetSubscribeReservations(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);



            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            WeChatReservationProc.WeChatGetSubscribeReservations(out crmAppInterface, requestApp);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }


        #endregion

        #region app获取门店

        /// <summary>
        /// Validates a city-based store query from the app and forwards it to
        /// WeChatStoreInfoProc.WeChatGetStoreInfoAPP, using a WeChatGetStoreList condition.
        /// </summary>
        private void WeChatServerGetStoreInfoAPP(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetStoreList conObj = null;
            if (requestApp != null && requestApp.data != null)
            {
                conObj = JsonConvert.DeserializeObject<WeChatGetStoreList>(requestApp.data.ToString());
            }
            if (errorMsg.Length == 0 && conObj == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }
            //签名
            if (errorMsg.Length == 0)
            {
                // An invalid signature stops the request here even when cityId would also be out
                // of range, because the city check needs an empty errorMsg.
                bool checkSign = CrmPubUtils.CheckSign(conObj, requestApp.timestamp, requestApp.sign, out errorMsg);
                if (!checkSign)
                {
                    errorMsg = "签名失败";
                }
            }
            // Only negative city ids are rejected: cityId 0 passes to the proc, while cityId -1
            // fails with the city message.
            if (errorMsg.Length == 0 && conObj.cityId < 0)
            {
                errorMsg = "非法请求：缺少必要参数 城市ID";
            }

            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            WeChatStoreInfoProc.WeChatGetStoreInfoAPP(out crmAppInterface, conObj, requestApp);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }


        #endregion

        #region 微信获取门店


        /// <summary>
        /// Uses the same WeChatGetStoreList parsing and signature flow as the app variant, but has
        /// no cityId check, so any cityId value reaches WeChatStoreInfoProc.WeChatGetStoreInfo.
        /// </summary>
        private void WeChatServerGetStoreInfo(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetStoreList conObj = null;
            if (requestApp != null && requestApp.data != null)
            {
                conObj = JsonConvert.DeserializeObject<WeChatGetStoreList>(requestApp.data.ToString());
            }
            if (errorMsg.Length == 0 && conObj == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }
            //签名
            if (errorMsg.Length == 0)
            {
                bool checkSign = CrmPubUtils.CheckSign(conObj, requestApp.timestamp, requestApp.sign, out errorMsg);
                if (!checkSign)
                {
                    errorMsg = "签名失败";
                }
            }
            // With no field checks in this method, an empty errorMsg after signing is the only
            // condition for reaching the proc.
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            WeChatStoreInfoProc.WeChatGetStoreInfo(out crmAppInterface, conObj, requestApp);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }


        #endregion

        #region 聚点兑换获取门店


        /// <summary>
        /// Parses the same WeChatGetStoreList condition and runs the same checks as
        /// WeChatServerGetStoreInfo, but ends in WeChatStoreInfoProc.WeChatGetStoreInfoMC.
        /// </summary>
        private void WeChatServerGetStoreInfoMC(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetStoreList conObj = null;
            if (requestApp != null && requestApp.data != null)
            {
                conObj = JsonConvert.DeserializeObject<WeChatGetStoreList>(requestApp.data.ToString());
            }
            if (errorMsg.Length == 0 && conObj == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }
            //签名
            if (errorMsg.Length == 0)
            {
                bool checkSign = CrmPubUtils.CheckSign(conObj, requestApp.timestamp, requestApp.sign, out errorMsg);
                if (!checkSign)
                {
                    errorMsg = "签名失败";
                }
            }
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            // Any cityId, negative ones included, reaches the proc, since this path performs no
            // range check on the condition.
            WeChatStoreInfoProc.WeChatGetStoreInfoMC(out crmAppInterface, conObj, requestApp);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }
        #endregion

        #region 微信获取默认门店

        /// <summary>
        /// Validates a default-store query whose WeChatGetStoreListDefault condition carries both
        /// cityId and mdId, and forwards it to WeChatStoreInfoProc.WeChatGetStoreInfoDefault.
        /// </summary>
        private void WeChatServerGetStoreInfoDefault(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetStoreListDefault conObj = null;
            if (requestApp != null && requestApp.data != null)
            {
                conObj = JsonConvert.DeserializeObject<WeChatGetStoreListDefault>(requestApp.data.ToString());
            }
            if (errorMsg.Length == 0 && conObj == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }
            //签名
            if (errorMsg.Length == 0)
            {
                bool checkSign = CrmPubUtils.CheckSign(conObj, requestApp.timestamp, requestApp.sign, out errorMsg);
                if (!checkSign)
                {
                    errorMsg = "签名失败";
                }
            }

            // The city is checked before mdId, so cityId -1 with mdId -1 reports the city message.
            // A value of 0 is accepted for both fields.
            if (errorMsg.Length == 0 && conObj.cityId < 0)
            {
                errorMsg = "非法请求：缺少必要参数 城市ID";
            }
            if (errorMsg.Length == 0 && conObj.mdId < 0)
            {
                errorMsg = "非法请求：缺少必要参数 门店ID";
            }
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            WeChatStoreInfoProc.WeChatGetStoreInfoDefault(out crmAppInterface, conObj, requestApp);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }


        #endregion

        #region 门店详情

        /// <summary>
        /// Validates a store detail request keyed by WeChatConditionOfId.id and forwards it to
        /// WeChatStoreInfoProc.WeChatGetStoreInfoDetail.
        /// </summary>
        private void WeChatServerGetStoreInfoDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatConditionOfId conObj = null;
            if (requestApp != null && requestApp.data != null)
            {
                conObj = JsonConvert.DeserializeObject<WeChatConditionOfId>(requestApp.data.ToString());
            }
            if (errorMsg.Length == 0 && conObj == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }
            //签名
            if (errorMsg.Length == 0)
            {
                bool checkSign = CrmPubUtils.CheckSign(conObj, requestApp.timestamp, requestApp.sign, out errorMsg);
                if (!checkSign)
                {
                    errorMsg = "签名失败";
                }
            }

            // Here id 0 passes and only negative ids fail, whereas the alliance detail method
            // below rejects id 0 as well.
            if (errorMsg.Length == 0 && conObj.id < 0)
            {
                errorMsg = "非法请求：缺少必要参数id";
            }

            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            WeChatStoreInfoProc.WeChatGetStoreInfoDetail(out crmAppInterface, conObj, requestApp);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }


        #endregion

        #region 获取城市

        /// <summary>
        /// Passes only the parsed envelope to WeChatStoreInfoProc.WeChatGetCityList; no data
        /// object, field check or signature step runs first.
        /// </summary>
        private void WeChatServerGetCityList(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            WeChatStoreInfoProc.WeChatGetCityList(out crmAppInterface, requestApp);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }


        #endregion

        #region 选定门店

        /// <summary>
        /// Validates a store selection, parsed as WeChatConditionOfStoreId, and forwards it to
        /// WeChatStoreInfoProc.WeChatSubmitChangeStore.
        /// </summary>
        private void WeChatServerSubmitChangeStore(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatConditionOfStoreId conObj = null;
            if (requestApp != null && requestApp.data != null)
            {
                conObj = JsonConvert.DeserializeObject<WeChatConditionOfStoreId>(requestApp.data.ToString());
            }
            if (errorMsg.Length == 0 && conObj == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }
            //签名
            if (errorMsg.Length == 0)
            {
                bool checkSign = CrmPubUtils.CheckSign(conObj, requestApp.timestamp, requestApp.sign, out errorMsg);
                if (!checkSign)
                {
                    errorMsg = "签名失败";
                }
            }

            // storeId 0 is accepted here and only negative ids fail; the app variant below rejects
            // 0 as well.
            if (errorMsg.Length == 0 && conObj.storeId < 0)
            {
                errorMsg = "非法请求：缺少必要参数门店ID";
            }

            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            WeChatStoreInfoProc.WeChatSubmitChangeStore(out crmAppInterface, conObj, requestApp);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }


        #endregion

        #region 选定门店(APP)

        /// <summary>
        /// App counterpart of the store selection, with the same WeChatConditionOfStoreId parsing,
        /// ending in WeChatStoreInfoProc.WeChatSubmitChangeStoreApp.
        /// </summary>
        private void WeChatServerSubmitChangeStoreApp(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatConditionOfStoreId conObj = null;
            if (requestApp != null && requestApp.data != null)
            {
                conObj = JsonConvert.DeserializeObject<WeChatConditionOfStoreId>(requestApp.data.ToString());
            }
            if (errorMsg.Length == 0 && conObj == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }
            //签名
            if (errorMsg.Length == 0)
            {
                bool checkSign = CrmPubUtils.CheckSign(conObj, requestApp.timestamp, requestApp.sign, out errorMsg);
                if (!checkSign)
                {
                    errorMsg = "签名失败";
                }
            }


            // This check is stricter than the non-app selection: storeId must be at least 1, so
            // storeId 0 fails with the store message.
            if (errorMsg.Length == 0 && conObj.storeId <= 0)
            {
                errorMsg = "非法请求：缺少必要参数门店ID";
            }
            

            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            WeChatStoreInfoProc.WeChatSubmitChangeStoreApp(out crmAppInterface, conObj, requestApp);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }


        #endregion

        #region 获取联盟商家


        /// <summary>
        /// Passes only the envelope to WeChatAllianceCompanyProc.WeChatGetAllianceCompany, with no
        /// data parsing or signature step.
        /// </summary>
        private void WeChatServerGetAllianceCompany(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            WeChatAllianceCompanyProc.WeChatGetAllianceCompany(out crmAppInterface, requestApp);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }


        #endregion

        #region 获取联盟商家详情


        /// <summary>
        /// Validates an alliance merchant detail request keyed by WeChatConditionOfId.id and
        /// forwards it to WeChatAllianceCompanyProc.WeChatGetAllianceCompanyDetail.
        /// </summary>
        private void WeChatServerGetAllianceCompanyDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatConditionOfId conObj = null;
            if (requestApp != null && requestApp.data != null)
            {
                conObj = JsonConvert.DeserializeObject<WeChatConditionOfId>(requestApp.data.ToString());
            }
            if (errorMsg.Length == 0 && conObj == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }
            //签名
            if (errorMsg.Length == 0)
            {
                bool checkSign = CrmPubUtils.CheckSign(conObj, requestApp.timestamp, requestApp.sign, out errorMsg);
                if (!checkSign)
                {
                    errorMsg = "签名失败";
                }
            }

            // id must be positive here: id 0 fails with the id message, unlike the store detail
            // check above, which accepts it.
            if (errorMsg.Length == 0 && conObj.id <= 0)
            {
                errorMsg = "非法请求：缺少必要参数id";
            }

            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            WeChatAllianceCompanyProc.WeChatGetAllianceCompanyDetail(out crmAppInterface, conObj, requestApp);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }

        #endregion

        #region 我的优惠券

        /// <summary>
        /// Parses an optional WeChatRecieveCon condition and passes it with the envelope to
        /// WeChatReceiveCouponProc.WeChatGetCouponBill; no CheckSign call is made on this path.
        /// </summary>
        private void WeChatServerGetCouponBill(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            // conObj stays null when the envelope or its data member is absent. No null check
            // follows, so the proc receives null in that case.
            WeChatRecieveCon conObj = null;
            if (requestApp != null && requestApp.data != null)
            {
                conObj = JsonConvert.DeserializeObject<WeChatRecieveCon>(requestApp.data.ToString());
            }
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            // The argument order here is envelope first, then condition, the reverse of the
            // reservation and store proc calls.
            WeChatReceiveCouponProc.WeChatGetCouponBill(out crmAppInterface, requestApp,conObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }


        #endregion

        #region 优惠券中心

        /// <summary>
        /// Follows the same flow as WeChatServerGetCouponBill but ends in
        /// WeChatReceiveCouponProc.WeChatGetCouponBillCenter. Here too, conObj may still be null
        /// when it reaches the proc.
        /// </summary>
        private void WeChatServerGetCouponBillCenter(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatRecieveCon conObj = null;
            if (requestApp != null && requestApp.data != null)
            {
                conObj = JsonConvert.DeserializeObject<WeChatRecieveCon>(requestApp.data.ToString());
            }
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            WeChatReceiveCouponProc.WeChatGetCouponBillCenter(out crmAppInterface, requestApp, conObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }


        #endregion

        #region 优惠券中心app

        /// <summary>
        /// Unlike the other two coupon list methods, this one treats a missing condition as an
        /// error, because it passes only conObj.storeId on to
        /// WeChatReceiveCouponProc.WeChatGetCouponBillAPP.
        /// </summary>
        private void WeChatServerGetCouponBillAPP(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatRecieveCon conObj = null;
            if (requestApp != null && requestApp.data != null)
            {
                conObj = JsonConvert.DeserializeObject<WeChatRecieveCon>(requestApp.data.ToString());
            }
            // This null check keeps the storeId read in the proc call below from failing when the
            // data member is missing.
            if (errorMsg.Length == 0 && conObj == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            // Only the store id is handed over, not the whole condition, and its value is not
            // range-checked before the call.
            WeChatReceiveCouponProc.WeChatGetCouponBillAPP(out crmAppInterface, requestApp, conObj.storeId);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }


        #endregion

        #region 领取优惠券

        /// <summary>
        /// Validates a coupon claim, parsed as WeChatRecieveCoupon, and forwards it to
        /// WeChatReceiveCouponProc.WeChatReceiveCoupon after the signature and four field checks.
        /// </summary>
        private void WeChatServerReceiveCoupon(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatRecieveCoupon conObj = null;
            if (requestApp != null && requestApp.data != null)
            {
                conObj = JsonConvert.DeserializeObject<WeChatRecieveCoupon>(requestApp.data.ToString());
            }
            if (errorMsg.Length == 0 && conObj == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }
            //签名
            if (errorMsg.Length == 0)
            {
                bool checkSign = CrmPubUtils.CheckSign(conObj, requestApp.timestamp, requestApp.sign, out errorMsg);
                if (!checkSign)
                {
                    errorMsg = "签名失败";
                }
            }

            // Field checks run in the order rule, bill, coupon, store. ruleId and billId must be
            // at least 1; couponId and storeId must be at least 0. For ruleId 5, billId 0 and
            // couponId -1, the reply carries the bill message, because the coupon check is skipped
            // once errorMsg is set.
            if (errorMsg.Length == 0 && conObj.ruleId <= 0)
            {
                errorMsg = "非法请求：缺少必要参数规则ID";
            }
            if (errorMsg.Length == 0 && conObj.billId <= 0)
            {
                errorMsg = "非法请求：缺少必要参数单据ID";
            }
            if (errorMsg.Length == 0 && conObj.couponId < 0)
            {
                errorMsg = "非法请求：缺少必要参数优惠券ID";
            }

            if (errorMsg.Length == 0 && conObj.storeId < 0)
            {
                errorMsg = "非法请求：缺少必要参数门店ID";
            }

            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            WeChatReceiveCouponProc.WeChatReceiveCoupon(out crmAppInterface, conObj, requestApp);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }


        #endregion

        #region 获取幸运抽奖规则

        /// <summary>
        /// Validates a lucky-draw rule lookup, parsed as WeChatSubmitLuckType, and forwards it to
        /// WeChatGameProc.WeChatGetTryMyLuckRule.
        /// </summary>
        private void WeChatServerGetTryMyLuckRule(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatSubmitLuckType conObj = null;
            if (requestApp != null && requestApp.data != null)
            {
                conObj = JsonConvert.DeserializeObject<WeChatSubmitLuckType>(requestApp.data.ToString());
            }
            if (errorMsg.Length == 0 && conObj == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }
            //签名
            if (errorMsg.Length == 0)
            {
                bool checkSign = CrmPubUtils.CheckSign(conObj, requestApp.timestamp, requestApp.sign, out errorMsg);
                if (!checkSign)
                {
                    errorMsg = "签名失败";
                }
            }

            // typeId must be at least 1; typeId 0 fails with the draw-type message.
            if (errorMsg.Length == 0 && conObj.typeId <= 0)
            {
                errorMsg = "非法请求：缺少必要参数 抽奖类型";
            }

            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            WeChatGameProc.WeChatGetTryMyLuckRule(out crmAppInterface, conObj, requestApp);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }


        #endregion

        #region 提交申请抽奖

        /// <summary>
        /// Validates a lucky-draw submission, parsed as WeChatSubmitLuckInfo, and forwards it to
        /// WeChatGameProc.WeChatSubmitTryMyLuck.
        /// </summary>
        private void WeChatServerSubmitTryMyLuck(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatSubmitLuckInfo conObj = null;
            if (requestApp != null && requestApp.data != null)
            {
                conObj = JsonConvert.DeserializeObject<WeChatSubmitLuckInfo>(requestApp.data.ToString());
            }
            if (errorMsg.Length == 0 && conObj == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }
            //签名
            if (errorMsg.Length == 0)
            {
                bool checkSign = CrmPubUtils.CheckSign(conObj, requestApp.timestamp, requestApp.sign, out errorMsg);
                if (!checkSign)
                {
                    errorMsg = "签名失败";
                }
            }
            // typeId is checked before billId, and both need a value of at least 1. A request with
            // typeId 0 and billId 0 therefore reports the draw-type message.
            if (errorMsg.Length == 0 && conObj.typeId <= 0)
            {
                errorMsg = "非法请求：缺少必要参数 抽奖类型";
            }
            if (errorMsg.Length == 0 && conObj.billId <= 0)
            {
                errorMsg = "非法请求：缺少必要参数 抽奖编号";
            }
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            WeChatGameProc.WeChatSubmitTryMyLuck(out crmAppInterface, conObj, requestApp);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }


        #endregion

        #region 获取有奖兑换规则

        /// <summary>
        /// Passes only the envelope to WeChatGiftByCentProc.WeChatGetGiftByCentRule; no condition,
        /// signature or field check precedes the call.
        /// </summary>
        private void WeChatServerGetGiftByCentRule(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            WeChatGiftByCentProc.WeChatGetGiftByCentRule(out crmAppInterface, requestApp);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }


        #endregion

        #region 获取聚点兑换规则

        /// <summary>
        /// Parses a WeChatSeachGift condition, checks the signature and forwards the request to
        /// WeChatGiftByCentProc.WeChatGetGiftByCentRuleMC; no field of the condition is
        /// range-checked here.
        /// </summary>
        private void WeChatServerGetGiftByCentRuleMC(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatSeachGift conObj = null;
            if (requestApp != null && requestApp.data != null)
            {
                conObj = JsonConvert.DeserializeObject<WeChatSeachGift>(requestApp.data.ToString());
            }
            if (errorMsg.Length == 0 && conObj == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }
            //签名
            if (errorMsg.Length == 0)
            {
                bool checkSign = CrmPubUtils.CheckSign(conObj, requestApp.timestamp, requestApp.sign, out errorMsg);
                if (!checkSign)
                {
                    errorMsg = "签名失败";
                }
            }
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            WeChatGiftByCentProc.WeChatGetGiftByCentRuleMC(out crmAppInterface, conObj, requestApp);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }
        #endregion

        #region 兑换礼品

        /// <summary>
        /// Validates a gift exchange, parsed as WeChatGetGiftByCentDetail, and forwards it to
        /// WeChatGiftByCentProc.WeChatGetGiftByCentDetail.
        /// </summary>
        private void WeChatServerGetGiftByCentDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface(); //返回变量
            string errorMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            AppHtml5Interface requestApp = new AppHtml5Interface();
            requestApp = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetGiftByCentDetail conObj = null;
            if (requestApp != null && requestApp.data != null)
            {
                conObj = JsonConvert.DeserializeObject<WeChatGetGiftByCentDetail>(requestApp.data.ToString());
            }
            if (errorMsg.Length == 0 && conObj == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }
            //签名
            if (errorMsg.Length == 0)
            {
                bool checkSign = CrmPubUtils.CheckSign(conObj, requestApp.timestamp, requestApp.sign, out errorMsg);
                if (!checkSign)
                {
                    errorMsg = "签名失败";
                }
            }
            // billId is checked before giftId, and both must be at least 1. A billId of 0 returns
            // the message naming the rule ID, and the giftId check is then skipped.
            if (errorMsg.Length == 0 && conObj.billId <= 0)
            {
                errorMsg = "非法请求：缺少必要参数 规则ID";
            }
            if (errorMsg.Length == 0 && conObj.giftId <= 0)
            {
                errorMsg = "非法请求：缺少必要参数 礼品ID";
            }
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            WeChatGiftByCentProc.WeChatGetGiftByCentDetail(out crmAppInterface, conObj, requestApp);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

        }


        #endregion
    }
}
