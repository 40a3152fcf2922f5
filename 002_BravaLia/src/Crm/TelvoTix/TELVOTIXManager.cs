/*
 * Calls a remote card platform API for cash and gift card operations and turns its replies into
 * bool results with out values. TelvotixApiBaseUrl and ApiAppSecret read the platform URL and
 * secret from CrmAppServerPlatform config on first use and cache them in static fields. The URL
 * getter also appends the auth id from BaseUtil for the current flow, so BaseUtil.setMAuthId must
 * run in the same async flow before a request. apiBaseRequest wraps the caller's parameters with a
 * timestamp and format, serializes them to JSON, signs that exact string, sends it through
 * BaseUtil and deserializes the reply. Each public method checks its input, names the platform
 * operation, treats a transport message as a generic busy error and treats RetCode "0" as success.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using BravaLia.Crm.AppServer;

using Newtonsoft.Json;

namespace BravaLia.Crm.TelvoTix
{
    public class TELVOTIXManager
    {
        //卡平台Api接口
        private static string api_BaseUrl = string.Empty;
        //post请求时 可使用此
        private static string api_format = "json";
        //挡平台API签名密钥
        private static string api_appSecret = string.Empty;
        // 卡平台Api接口分发地址
        public static string TelvotixApiBaseUrl
        {
            get
            {
                // Caches the first non-null Crmurl. While Crmurl is null, the config is read again
                // on every access; once the value is cached, later changes to Crmurl are not seen
                // by this class.
                if (string.IsNullOrEmpty(api_BaseUrl))
                {
                    if (CrmAppServerPlatform.Configsever_mzk.Crmurl != null)
                    {
                        api_BaseUrl = CrmAppServerPlatform.Configsever_mzk.Crmurl;
                    }
                }
                // The auth id is read fresh on every access, so only the base part is cached; two
                // async flows with different ids get different URLs from this property.
                string mAuthid = BaseUtil.getMAuthid();
                // Values are concatenated without URL encoding: with base B, CrmKey K and no auth
                // id set, the result is "B?source=Wechat&dest=K&m_authId=0". dest comes from
                // Configsever, while the base comes from Configsever_mzk.
                return api_BaseUrl + "?source=Wechat&dest=" + CrmAppServerPlatform.Configsever.CrmKey + "&m_authId=" + mAuthid;
            }
        }
        //挡平台API签名密钥
        public static string ApiAppSecret
        {
            get
            {
                // Same lazy caching as the URL: the first non-null CrmSecret is kept. Until then
                // the property returns an empty string, for which MakeSign produces an empty
                // signature.
                if (string.IsNullOrEmpty(api_appSecret))
                {
                    if (CrmAppServerPlatform.Configsever_mzk.CrmSecret != null)
                    {
                        api_appSecret = CrmAppServerPlatform.Configsever_mzk.CrmSecret;
                    }
                }
                return api_appSecret;
            }
        }
        //获取挡平台调用接口基本类
        /// <summary>
        /// CRM接口基础传递参数转为JSON字符串，签名后请求挡平台接口
        /// </summary>
        /// <returns></returns>
        public static TelvotixApiResult<R> apiBaseRequest<P, R>(string functionName, P paramInfo, out string rMsg, bool isPostmethod = true)
        {
            // Returns null with rMsg set when the parameter check fails, when BaseUtil reports a
            // transport error, or when serializing or deserializing throws. A null result with an
            // empty rMsg also occurs when the platform answers with an empty body.
            rMsg = string.Empty;
            TelvotixApiResult<R> resultInfo = null;
            try
            {
                string result = string.Empty;
                string rMsgStr = string.Empty;
                //参数检查
                if (string.IsNullOrEmpty(TelvotixApiBaseUrl) || paramInfo == null)
                {
                    // A null paramInfo stops here with this local text; the public methods below
                    // replace any non-empty rMsg with their own busy message.
                    rMsg = "服务地址和参数不可以为空";
                    return resultInfo;
                }
                //服务器当前时间
                string param_Timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                //format默认为json
                //序列化接口
                TelvotixApiParam<P> apiParamInfo = new TelvotixApiParam<P>() { timestamp = param_Timestamp, format = api_format, data = paramInfo };
                //对参数信息序列化，便于签名
                string paramJsonStr = JsonConvert.SerializeObject(apiParamInfo);
                //签名
                string param_Verifycode = BaseUtil.MakeSign(paramJsonStr, ApiAppSecret).ToUpper();
                // The base URL already carries "?source=…", so op and verifycode are joined with
                // "&". A result looks like
                // base?source=Wechat&dest=K&m_authId=0&op=TELVOTIX.CRM.VIP.GETCASHCARD2&verifycode=3FA0….
                string SIGNING_URL = TelvotixApiBaseUrl + (TelvotixApiBaseUrl.IndexOf("?") > 0 ? "&" : "?") + "op=" + functionName + "&verifycode=" + param_Verifycode;

                string contenttyep = "application/json";
               
                string result_string = String.Empty;
                // Logs the signed URL and the request body before sending, under the
                // CrmApi_Request key.
                Log_Interface.Info("CrmApi_Request", functionName, SIGNING_URL, paramJsonStr);
                if (isPostmethod)
                {
                    // POST sends the JSON as the body with application/json; rMsg receives
                    // BaseUtil's exception message, if any.
                    result_string = BaseUtil.RequestPostData(SIGNING_URL, paramJsonStr, out rMsg, contenttyep);
                }
                else
                {
                    // With isPostmethod false, the same JSON string is passed to RequestGetData as
                    // its URL parameter text.
                    result_string = BaseUtil.RequestGetData(SIGNING_URL, paramJsonStr, out rMsg, "application/x-www-form-urlencoded");
                }
                // The reply, or the transport message, is logged together with the verifycode so
                // that a request and its response can be matched in the logs.
                Log_Interface.Info("CrmApi_Respone", functionName, param_Verifycode, result_string,rMsg);
                if (!string.IsNullOrEmpty(result_string))
                {
                    // Malformed JSON makes DeserializeObject throw, and the catch below turns that
                    // into a null result with the exception message.
                    resultInfo = JsonConvert.DeserializeObject<TelvotixApiResult<R>>(result_string);
                }
            }
            catch (Exception ex)
            {
                resultInfo = null;
                rMsg = ex.Message;
                // The log key carries the operation name, e.g.
                // "CrmApiException_TELVOTIX.CRM.VIP.GETCASHCARD2".
                Log.TelvoTix.PlatLog.Error("CrmApiException_"+ functionName, paramInfo, ex);
            }
            return resultInfo;
        }

        /// <summary>
        /// 获取充值卡信息
        /// </summary>
        /// <param name="paramInfo">查询条件</param>
        /// <param name="cardInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public static bool GetTELVOTIX_CRM_VIP_GETCASHCARD2(CRM_VIP_GETCASHCARD2_P paramInfo, out CRM_VIP_CASHCARDInfo cardInfo, out string rMsg)
        {
            // Every public method below follows one shape: reset the outs, run local checks with
            // specific messages, make one apiBaseRequest call, then split on rMsg and RetCode.
            // This one returns true only when the platform answered with RetCode "0", and only
            // then is cardInfo set.
            cardInfo = null;
            rMsg = string.Empty;
            bool getResultInfo = false;
            try
            {
                // condValue must be non-empty; no other field is checked here.
                if (paramInfo == null || string.IsNullOrEmpty(paramInfo.condValue))
                {
                    rMsg = "无查询条件";
                    return getResultInfo;
                }
                string functionName = "TELVOTIX.CRM.VIP.GETCASHCARD2";
                TelvotixApiResult<CRM_VIP_CASHCARDInfo> apiResult
                = apiBaseRequest<CRM_VIP_GETCASHCARD2_P, CRM_VIP_CASHCARDInfo>(functionName, paramInfo, out rMsg);
                // Any non-empty rMsg from apiBaseRequest, whether from its own check, the network
                // or JSON parsing, is replaced by a generic busy message; the original text
                // remains only in the logs.
                if (!string.IsNullOrEmpty(rMsg))
                {
                    getResultInfo = false;
                    rMsg = "服务器繁忙，请稍后重试!";
                    return getResultInfo;
                }
                // RetCode is compared as a string, so only exactly "0" counts as success. "00",
                // null or any other code returns false and passes the platform's RetMsg to the
                // caller.
                if (apiResult.RetCode != "0")
                {
                    getResultInfo = false;
                    rMsg = apiResult.RetMsg;
                }
                else
                {
                    getResultInfo = true;
                    cardInfo = apiResult.data;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the input and reported with the same busy text, so
                // the caller cannot tell it apart from a transport failure.
                getResultInfo = false;
                rMsg = "服务器繁忙，请稍后重试!";
                cardInfo = null;
                Log.TelvoTix.PlatLog.Error("TELVOTIXManager.GetTELVOTIX_CRM_VIP_GETCASHCARD2-Exception", paramInfo, ex);
            }
            return getResultInfo;
        }

        /// <summary>
        /// 发卡预操作
        /// </summary>
        /// <param name="paramInfo">发卡参数</param>
        /// <param name="resultInfo">返回发卡预操作结果</param>
        /// <param name="rMsg">提示信息</param>
        /// <returns></returns>
        public static bool SubTELVOTIX_CRM_VIP_PREPAREBUILDGIFTCASHCARD(CRM_VIP_PREPAREBUILDGIFTCASHCARD_P paramInfo, out CRM_VIP_PREPAREBUILDGIFTCASHCARD_R resultInfo, out string rMsg)
        {
            resultInfo = null;
            rMsg = string.Empty;
            bool getResultInfo = false;
            try
            {
                if (paramInfo == null)
                {
                    rMsg = "无输入数据";
                    return getResultInfo;
                }
                if (string.IsNullOrEmpty(paramInfo.orderBillId))
                {
                    rMsg = "无流水号";
                    return getResultInfo;
                }
                // A billMoney of zero passes; only negative totals are rejected.
                if (paramInfo.billMoney < 0)
                {
                    rMsg = "总金额格式不正确";
                    return getResultInfo;
                }
                // At least one sale item is required; the items themselves are not inspected.
                if (paramInfo.cashCardSellItems == null || paramInfo.cashCardSellItems.Count == 0)
                {
                    rMsg = "开卡列表无数据";
                    return getResultInfo;
                }
                string functionName = "TELVOTIX.CRM.VIP.PREPAREBUILDGIFTCASHCARD";
                TelvotixApiResult<CRM_VIP_PREPAREBUILDGIFTCASHCARD_R> apiResult
                = apiBaseRequest<CRM_VIP_PREPAREBUILDGIFTCASHCARD_P, CRM_VIP_PREPAREBUILDGIFTCASHCARD_R>(functionName, paramInfo, out rMsg);
                if (!string.IsNullOrEmpty(rMsg))
                {
                    getResultInfo = false;
                    rMsg = "服务器繁忙，请稍后重试!";
                    return getResultInfo;
                }
                if (apiResult.RetCode != "0")
                {
                    getResultInfo = false;
                    rMsg = apiResult.RetMsg;
                }
                else
                {
                    getResultInfo = true;
                    // This result carries the transId that TELVOTIXProc.BuildGiftCashCardsell
                    // passes on to the confirm step.
                    resultInfo = apiResult.data;
                }
            }
            catch (Exception ex)
            {
                getResultInfo = false;
                rMsg = "服务器繁忙，请稍后重试!";
                resultInfo = null;
                Log.TelvoTix.PlatLog.Error("TELVOTIXManager.GetTELVOTIX_CRM_VIP_PREPAREBUILDGIFTCASHCARD-Exception", paramInfo, ex);
            }
            return getResultInfo;
        }

        /// <summary>
        /// 发卡确认
        /// </summary>
        /// <param name="paramInfo">选中卡实体，发卡操作后生成的卡实体</param>
        /// <param name="resultInfo">返回列表生成二维码用于支付</param>
        /// <param name="rMsg">提示信息</param>
        /// <returns></returns>
        public static bool SubTELVOTIX_CRM_VIP_CONFIRMBUILDGIFTCASHCARD(CRM_VIP_CONFIRMBUILDGIFTCASHCARD_P paramInfo, out CRM_VIP_CONFIRMBUILDGIFTCASHCARD_R resultInfo, out string rMsg)
        {
            resultInfo = null;
            rMsg = string.Empty;
            bool getResultInfo = false;
            try
            {
                if (paramInfo == null)
                {
                    rMsg = "无输入数据";
                    return getResultInfo;
                }
                // transId must be positive, as the prepare step supplies it; a transMoney of zero
                // is allowed.
                if (paramInfo.transId <= 0)
                {
                    rMsg = "无交易ID";
                    return getResultInfo;
                }
                if (paramInfo.transMoney < 0)
                {
                    rMsg = "交易金额错误";
                    return getResultInfo;
                }
                string functionName = "TELVOTIX.CRM.VIP.CONFIRMBUILDGIFTCASHCARD";
                TelvotixApiResult<CRM_VIP_CONFIRMBUILDGIFTCASHCARD_R> apiResult
                = apiBaseRequest<CRM_VIP_CONFIRMBUILDGIFTCASHCARD_P, CRM_VIP_CONFIRMBUILDGIFTCASHCARD_R>(functionName, paramInfo, out rMsg);
                if (!string.IsNullOrEmpty(rMsg))
                {
                    getResultInfo = false;
                    rMsg = "服务器繁忙，请稍后重试!";
                    return getResultInfo;
                }
                if (apiResult.RetCode != "0")
                {
                    getResultInfo = false;
                    rMsg = apiResult.RetMsg;
                }
                else
                {
                    getResultInfo = true;
                    resultInfo = apiResult.data;
                }
            }
            catch (Exception ex)
            {
                getResultInfo = false;
                rMsg = "服务器繁忙，请稍后重试!";
                resultInfo = null;
                Log.TelvoTix.PlatLog.Error("TELVOTIXManager.GetTELVOTIX_CRM_VIP_CONFIRMBUILDGIFTCASHCARD-Exception", paramInfo, ex);
            }
            return getResultInfo;
        }

        /// <summary>
        /// 礼品卡转赠
        /// </summary>
        /// <param name="paramInfo">选中卡实体</param>
        /// <param name="resultInfo">返回ISAP26请求成功流水记录</param>
        /// <param name="rMsg">提示信息</param>
        /// <returns></returns>
        public static bool SubTELVOTIX_CRM_VIP_CASHCARDTRANSFER(CRM_VIP_CASHCARDTRANSFER_P paramInfo, out string resultInfo, out string rMsg)
        {
            resultInfo = null;
            rMsg = string.Empty;
            bool getResultInfo = false;
            try
            {
                if (paramInfo == null)
                {
                    rMsg = "无输入数据";
                    return getResultInfo;
                }
                // vipId, Type, balance, billId and transId must all be positive, while storeId may
                // be zero; only a negative store id is rejected.
                if (paramInfo.vipId <= 0)
                {
                    rMsg = "无卡id";
                    return getResultInfo;
                }
                if (paramInfo.Type <= 0)
                {
                    rMsg = "无卡操作类型";
                    return getResultInfo;
                }
                if (paramInfo.balance <= 0)
                {
                    rMsg = "卡余额错误";
                    return getResultInfo;
                }
                if (paramInfo.billId <= 0)
                {
                    rMsg = "无转增记录编号";
                    return getResultInfo;
                }
                if (paramInfo.storeId < 0)
                {
                    rMsg = "无门店ID";
                    return getResultInfo;
                }
                if (paramInfo.transId <= 0)
                {
                    rMsg = "无流水号";
                    return getResultInfo;
                }
                string functionName = "TELVOTIX.CRM.VIP.CASHCARDTRANSFER";
                // The platform's data for this operation is a plain string, which becomes
                // resultInfo on success.
                TelvotixApiResult<string> apiResult
                = apiBaseRequest<CRM_VIP_CASHCARDTRANSFER_P, string>(functionName, paramInfo, out rMsg);
                if (!string.IsNullOrEmpty(rMsg))
                {
                    getResultInfo = false;
                    rMsg = "服务器繁忙，请稍后重试!";
                    return getResultInfo;
                }
                if (apiResult.RetCode != "0")
                {
                    getResultInfo = false;
                    rMsg = apiResult.RetMsg;
                }
                else
                {
                    getResultInfo = true;
                    resultInfo = apiResult.data;
                }
            }
            catch (Exception ex)
            {
                getResultInfo = false;
                rMsg = "服务器繁忙，请稍后重试!";
                resultInfo = null;
                Log.TelvoTix.PlatLog.Error("TELVOTIXManager.GetTELVOTIX_CRM_VIP_CASHCARDTRANSFER-Exception", paramInfo, ex);
            }
            return getResultInfo;
        }

        /// <summary>
        /// 查询卡信息列表
        /// </summary>
        /// <param name="paramInfo">卡ID列表集合</param>
        /// <param name="resultInfo">返回卡信息列表实体集合</param>
        /// <param name="rMsg">提示信息</param>
        /// <returns></returns>
        public static bool GetTELVOTIX_CRM_VIP_GETCASHCARDLIST(CRM_VIP_GETCASHCARDLIST_P paramInfo, out List<CRM_VIP_CASHCARDInfo> resultInfo, out string rMsg)
        {
            resultInfo = null;
            rMsg = string.Empty;
            bool getResultInfo = false;
            try
            {
                // Needs at least one entry in vipIdList; the ids inside the entries are not
                // checked.
                if (paramInfo == null || paramInfo.vipIdList == null || paramInfo.vipIdList.Count == 0)
                {
                    rMsg = "无输入数据";
                    return getResultInfo;
                }
                string functionName = "TELVOTIX.CRM.VIP.GETCASHCARDLIST";
                TelvotixApiResult<CRM_VIP_GETCASHCARDLIST_R> apiResult
                = apiBaseRequest<CRM_VIP_GETCASHCARDLIST_P, CRM_VIP_GETCASHCARDLIST_R>(functionName, paramInfo, out rMsg);
                if (!string.IsNullOrEmpty(rMsg))
                {
                    getResultInfo = false;
                    rMsg = "服务器繁忙，请稍后重试!";
                    return getResultInfo;
                }
                if (apiResult.RetCode != "0")
                {
                    getResultInfo = false;
                    rMsg = apiResult.RetMsg;
                }
                else
                {
                    getResultInfo = true;
                    // Unlike the other methods, this one takes the list from the cardList property
                    // inside data rather than data itself.
                    resultInfo = apiResult.data.cardList;
                }
            }
            catch (Exception ex)
            {
                getResultInfo = false;
                rMsg = "服务器繁忙，请稍后重试!";
                resultInfo = null;
                Log.TelvoTix.PlatLog.Error("TELVOTIXManager.GetTELVOTIX_CRM_VIP_GETCASHCARDLIST-Exception", paramInfo, ex);
            }
            return getResultInfo;
        }

        /// <summary>
        /// 获取礼品卡支付二维码
        /// </summary>
        /// <param name="paramInfo">卡ID信息</param>
        /// <param name="resultInfo">返回支付二维码信息</param>
        /// <param name="rMsg">提示信息</param>
        /// <returns></returns>
        public static bool SubTELVOTIX_CRM_GETCASHCARDPAYQRCODE(CRM_VIP_GETCASHCARDPAYQRCODE_P paramInfo, out CRM_VIP_GETCASHCARDPAYQRCODE_R resultInfo, out string rMsg)
        {
            resultInfo = null;
            rMsg = string.Empty;
            bool getResultInfo = false;
            try
            {
                if (paramInfo == null)
                {
                    rMsg = "无输入数据";
                    return getResultInfo;
                }
                // Only the card id is checked here, and it must be positive; other fields go to
                // the platform unchecked.
                if (paramInfo.vipID <= 0)
                {
                    rMsg = "无卡ID";
                    return getResultInfo;
                }
                string functionName = "TELVOTIX.CRM.VIP.GETCASHCARDPAYQRCODE";
                TelvotixApiResult<CRM_VIP_GETCASHCARDPAYQRCODE_R> apiResult
                = apiBaseRequest<CRM_VIP_GETCASHCARDPAYQRCODE_P, CRM_VIP_GETCASHCARDPAYQRCODE_R>(functionName, paramInfo, out rMsg);
                if (!string.IsNullOrEmpty(rMsg))
                {
                    getResultInfo = false;
                    rMsg = "服务器繁忙，请稍后重试!";
                    return getResultInfo;
                }
                if (apiResult.RetCode != "0")
                {
                    getResultInfo = false;
                    rMsg = apiResult.RetMsg;
                }
                else
                {
                    getResultInfo = true;
                    resultInfo = apiResult.data;
                }
            }
            catch (Exception ex)
            {
                getResultInfo = false;
                rMsg = "服务器繁忙，请稍后重试!";
                resultInfo = null;
                Log.TelvoTix.PlatLog.Error("TELVOTIXManager.GetTELVOTIX_CRM_GETCASHCARDPAYQRCODE-Exception", paramInfo, ex);
            }
            return getResultInfo;
        }


        /// <summary>
        /// 获取礼品卡退款二维码
        /// </summary>
        /// <param name="paramInfo">获取退款二维码参数</param>
        /// <param name="resultInfo">返回退款二维码信息</param>
        /// <param name="rMsg">提示信息</param>
        /// <returns></returns>
        public static bool SubTELVOTIX_CRM_GETCASHCARDREFUNDQRCODE(CRM_VIP_GETCASHCARDREFUNDQRCODE_P paramInfo, out CRM_VIP_GETCASHCARDREFUNDQRCODE_R resultInfo, out string rMsg)
        {
            resultInfo = null;
            rMsg = string.Empty;
            bool getResultInfo = false;
            try
            {
                if (paramInfo == null)
                {
                    rMsg = "无输入数据";
                    return getResultInfo;
                }
                // Same check as the pay QR code request: a positive vipID and nothing else.
                if (paramInfo.vipID <= 0)
                {
                    rMsg = "无卡ID";
                    return getResultInfo;
                }
                string functionName = "TELVOTIX.CRM.VIP.GETCASHCARDREFUNDQRCODE";
                TelvotixApiResult<CRM_VIP_GETCASHCARDREFUNDQRCODE_R> apiResult
                = apiBaseRequest<CRM_VIP_GETCASHCARDREFUNDQRCODE_P, CRM_VIP_GETCASHCARDREFUNDQRCODE_R>(functionName, paramInfo, out rMsg);
                if (!string.IsNullOrEmpty(rMsg))
                {
                    getResultInfo = false;
                    rMsg = "服务器繁忙，请稍后重试!";
                    return getResultInfo;
                }
                if (apiResult.RetCode != "0")
                {
                    getResultInfo = false;
                    rMsg = apiResult.RetMsg;
                }
                else
                {
                    getResultInfo = true;
                    resultInfo = apiResult.data;
                }
            }
            catch (Exception ex)
            {
                getResultInfo = false;
                rMsg = "服务器繁忙，请稍后重试!";
                resultInfo = null;
                Log.TelvoTix.PlatLog.Error("TELVOTIXManager.GetTELVOTIX_CRM_GETCASHCARDREFUNDQRCODE-Exception", paramInfo, ex);
            }
            return getResultInfo;
        }

        /// <summary>
        /// 卡充值记录
        /// </summary>
        /// <param name="paramInfo">参数实体</param>
        /// <param name="resultInfo">交易记录列表实体</param>
        /// <param name="rMsg">提示信息</param>
        /// <returns></returns>
        public static bool GetTELVOTIX_CRM_VIP_GETCASHCARDBILLLIST(CRM_VIP_GETCARDSELLRECORD_P paramInfo, out List<CRM_VIP_GETCARDSELLInfo> resultInfo, out string rMsg)
        {
            resultInfo = null;
            rMsg = string.Empty;
            bool getResultInfo = false;
            try
            {
                // Same input rule as GETCASHCARDLIST; the date range fields are not validated
                // here.
                if (paramInfo == null || paramInfo.vipIdList == null || paramInfo.vipIdList.Count == 0)
                {
                    rMsg = "无输入数据";
                    return getResultInfo;
                }
                string functionName = "TELVOTIX.CRM.VIP.GETCASHCARDBILLLIST";
                TelvotixApiResult<List<CRM_VIP_GETCARDSELLInfo>> apiResult
                = apiBaseRequest<CRM_VIP_GETCARDSELLRECORD_P, List<CRM_VIP_GETCARDSELLInfo>>(functionName, paramInfo, out rMsg);
                if (!string.IsNullOrEmpty(rMsg))
                {
                    getResultInfo = false;
                    rMsg = "服务器繁忙，请稍后重试!";
                    return getResultInfo;
                }
                if (apiResult.RetCode != "0")
                {
                    getResultInfo = false;
                    rMsg = apiResult.RetMsg;
                }
                else
                {
                    getResultInfo = true;
                    // Here data is already the record list, so it is returned as is.
                    resultInfo = apiResult.data;
                }
            }
            catch (Exception ex)
            {
                getResultInfo = false;
                rMsg = "服务器繁忙，请稍后重试!";
                resultInfo = null;
                Log.TelvoTix.PlatLog.Error("TELVOTIXManager.GetTELVOTIX_CRM_VIP_GETCASHCARDBILLLIST-Exception", paramInfo, ex);
            }
            return getResultInfo;
        }
    }
}
