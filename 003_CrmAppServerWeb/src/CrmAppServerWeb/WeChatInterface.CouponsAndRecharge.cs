/*
 * Handles the coupon, gift-card, new-customer code, stored-value card and recharge requests of the
 * WeChat interface, turning a JSON request string into a JSON response string. Most handlers run
 * the same pipeline: reject an empty body, deserialize the AppHtml5Interface envelope, parse its
 * data member into a parameter type for that operation, verify a signature and the required
 * fields, then pass the envelope and parameter to a static processing class. Errors go into a
 * local err string, and each check runs only while err is still empty, so the first failure's
 * message is the one returned through SpellFailJson. On success the processing class fills a
 * CrmAppInterface through an out parameter, which is serialized by Json_ToShortDateString with
 * CRLF pairs removed. Handlers share no state; every value lives in locals of a single call.
 */
using System;
using System.Web;
using System.Web.SessionState;

using BravaLia.Crm.AppServer;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.SqlServer.Server;
using CRMAppServerProc.src.Crm.Server;
using Newtonsoft.Json.Bson;

namespace CrmAppServerWeb
{
    public partial class WeChatInterface : IHttpHandler
    {
        #region WeChat
        //获取充值卡说明
        private void WeChatServerGetGiftCardNote(string reqJsonStr, out string respJsonStr)
        {
            // respJsonStr is set before any branch so the out parameter is definitely assigned, as
            // C# requires, whichever path returns.
            respJsonStr = string.Empty;
            // This instance is a placeholder; on success the processing call replaces it through
            // its out parameter, and on failure it is never serialized.
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            // err is the only error channel: each later check first tests err.Length == 0, so once
            // a message is stored the remaining checks are skipped and that first message reaches
            // the response.
            string err = string.Empty;
            // A null or zero-length body is rejected before any JSON parsing, so DeserializeObject
            // never receives an empty string here; a body of only whitespace is not caught by this
            // test.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                err = "非法请求：缺少必要参数";
                // Failure responses are built by SpellFailJson, and every failure branch in this
                // file passes code 2 with the err text.
                respJsonStr = this.SpellFailJson(2, err);
            }
            else
            {
                AppHtml5Interface appInter = new AppHtml5Interface();
                // The deserialized envelope replaces the freshly constructed one; a body that is
                // the JSON literal null makes appInter null, which the guard below handles when it
                // reads data.
                appInter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                BravaLia.Crm.AppServer.WeChatGetGiftCardRule param = null;
                // param stays null when the envelope or its data member is missing, and that null
                // is what the next check reports as the missing-data error.
                if (appInter != null && appInter.data != null)
                {
                    // data is turned back into text with ToString and parsed again into this
                    // operation's own parameter type, so field names inside data must match that
                    // type for values to bind.
                    param = JsonConvert.DeserializeObject<BravaLia.Crm.AppServer.WeChatGetGiftCardRule>(appInter.data.ToString());
                }
                // Nothing has written err by this point, so this test reduces to param == null.
                if ((err.Length == 0) && (param == null))
                {
                    err = "非法请求：缺少必要参数data";
                }
                // The signature is verified before any field value, so a request with a bad
                // signature and missing fields reports the signature failure.
                if (err.Length == 0)
                {
                    // CheckSign writes its own message into err through the out argument, so err
                    // is overwritten here; on a false result it is replaced with the fixed
                    // signature-failure text, and on a true result whatever CheckSign left in err
                    // decides whether the later checks run.
                    bool jRet = CrmPubUtils.CheckSign(param, appInter.timestamp, appInter.sign, out err);
                    if (jRet == false)
                    {
                        err = "签名失败";
                    }
                }
                // A homeType of 0 or higher passes; only negative values, for example -1, are
                // rejected with the account-type message.
                if ((err.Length == 0) && (param.homeType <= -1))
                {
                    err = "非法请求：缺少必要参数账户类型vaildType";
                }
                if (err.Length > 0)
                {
                    respJsonStr = this.SpellFailJson(2, err);
                }
                else
                {
                    // The processing call gets the raw envelope together with the parsed parameter
                    // and returns its result by out, replacing the placeholder created at the top.
                    WeChatBuyGiftCardProc.WeChatGetGiftCardNote(out crmAppInterface, appInter, param);
                    // Json_ToShortDateString serializes the result, and removing every CRLF pair
                    // keeps the response on one line; a lone LF would remain.
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
                }
            }
        }
        //团购券
        /// <summary>
        /// WeChatServerGetCouponByQuotaCentRule
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetCouponByQuotaCentRule(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string err = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                err = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, err);
            }
            else
            {
                AppHtml5Interface appInter = new AppHtml5Interface();
                appInter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                GetCouponByCentRuleList_Param param = null;
                if (appInter != null && appInter.data != null)
                {
                    // This handler and the MC variant below both parse data into
                    // GetCouponByCentRuleList_Param and run identical checks; they differ only in
                    // the processing method called.
                    param = JsonConvert.DeserializeObject<GetCouponByCentRuleList_Param>(appInter.data.ToString());
                }
                if ((err.Length == 0) && (param == null))
                {
                    err = "非法请求：缺少必要参数data";
                }
                if (err.Length == 0)
                {
                    // The signature is the only content check here; no field of param is inspected
                    // before the rule query runs.
                    bool jRet = CrmPubUtils.CheckSign(param, appInter.timestamp, appInter.sign, out err);
                    if (jRet == false)
                    {
                        err = "签名失败";
                    }
                }
                if (err.Length > 0)
                {
                    respJsonStr = this.SpellFailJson(2, err);
                }
                else
                {
                    // Arguments are passed as result, param, envelope, whereas the gift-card note
                    // call passes the envelope before the parameter.
                    WeChatCouponByQuotaCentProc.WeChatGetCouponByQuotaCentRule(out crmAppInterface, param, appInter);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
                }
            }
        }
        //团购券
        /// <summary>
        /// WeChatServerGetCouponByQuotaCentRuleMC
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetCouponByQuotaCentRuleMC(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string err = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                err = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, err);
            }
            else
            {
                AppHtml5Interface appInter = new AppHtml5Interface();
                appInter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                GetCouponByCentRuleList_Param param = null;
                if (appInter != null && appInter.data != null)
                {
                    param = JsonConvert.DeserializeObject<GetCouponByCentRuleList_Param>(appInter.data.ToString());
                }
                if ((err.Length == 0) && (param == null))
                {
                    err = "非法请求：缺少必要参数data";
                }
                if (err.Length == 0)
                {
                    // Same signature scheme as the non-MC rule handler: CheckSign over param,
                    // timestamp and sign, with the fixed message on a false result.
                    bool jRet = CrmPubUtils.CheckSign(param, appInter.timestamp, appInter.sign, out err);
                    if (jRet == false)
                    {
                        err = "签名失败";
                    }
                }
                if (err.Length > 0)
                {
                    respJsonStr = this.SpellFailJson(2, err);
                }
                else
                {
                    // Only this call distinguishes the handler from
                    // WeChatServerGetCouponByQuotaCentRule, routing the request to the MC rule
                    // query.
                    WeChatCouponByQuotaCentProc.WeChatGetCouponByQuotaCentRuleMC(out crmAppInterface, param, appInter);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
                }
            }
        }
        //获取购买优惠券详细
        /// <summary>
        /// WeChatServerGetCouponByQuotaCentDetail
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetCouponByQuotaCentDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string err = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                err = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, err);
            }
            else
            {
                AppHtml5Interface appInter = new AppHtml5Interface();
                appInter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatGetCouponByQuotaCentDetail_Param param = null;
                if (appInter != null && appInter.data != null)
                {
                    // The detail lookup needs three identifiers from data, all validated below
                    // after the signature.
                    param = JsonConvert.DeserializeObject<WeChatGetCouponByQuotaCentDetail_Param>(appInter.data.ToString());
                }
                if ((err.Length == 0) && (param == null))
                {
                    err = "非法请求：缺少必要参数data";
                }
                if (err.Length == 0)
                {
                    bool jRet = CrmPubUtils.CheckSign(param, appInter.timestamp, appInter.sign, out err);
                    if (jRet == false)
                    {
                        err = "签名失败";
                    }
                }
                // billId, couponId and couponType are checked in that order, each required to be
                // at least 1; for example billId 5 with couponId 0 returns the coupon-identifier
                // message and couponType is never examined.
                if ((err.Length == 0) && (param.billId <= 0))
                {
                    err = "非法请求：缺少必要参数 规则ID";
                }
                // A negative couponId is rejected as well as 0, because the test is <= 0.
                if ((err.Length == 0) && (param.couponId <= 0))
                {
                    err = "非法请求：缺少必要参数 优惠券标识";
                }
                if ((err.Length == 0) && (param.couponType <= 0))
                {
                    err = "非法请求：缺少必要参数 优惠券类型";
                }
                if (err.Length > 0)
                {
                    respJsonStr = this.SpellFailJson(2, err);
                }
                else
                {
                    // Reached only when the signature and all three identifiers passed.
                    WeChatCouponByQuotaCentProc.WeChatGetCouponByQuotaCentDetail(out crmAppInterface, param, appInter);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
                }
            }
        }
        //购买优惠券
        /// <summary>
        /// WeChatServerSubmitCouponByQuotaCent
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitCouponByQuotaCent(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string err = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                err = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, err);
            }
            else
            {
                AppHtml5Interface appInter = new AppHtml5Interface();
                appInter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatSubmitCouponByQuotaCent_Param param = null;
                if (appInter != null && appInter.data != null)
                {
                    // The purchase parameter carries the same three identifiers as the detail
                    // lookup plus a quantity and a payment type.
                    param = JsonConvert.DeserializeObject<WeChatSubmitCouponByQuotaCent_Param>(appInter.data.ToString());
                }
                if ((err.Length == 0) && (param == null))
                {
                    err = "非法请求：缺少必要参数data";
                }
                if (err.Length == 0)
                {
                    bool jRet = CrmPubUtils.CheckSign(param, appInter.timestamp, appInter.sign, out err);
                    if (jRet == false)
                    {
                        err = "签名失败";
                    }
                }
                // The identifier checks repeat the detail handler's, then couponNumber and payType
                // follow, every one rejected at zero or below.
                if ((err.Length == 0) && (param.billId <= 0))
                {
                    err = "非法请求：缺少必要参数 规则ID";
                }
                if ((err.Length == 0) && (param.couponId <= 0))
                {
                    err = "非法请求：缺少必要参数 优惠券标识";
                }
                if ((err.Length == 0) && (param.couponType <= 0))
                {
                    err = "非法请求：缺少必要参数 优惠券类型";
                }
                // couponNumber is the requested quantity; 0 or a negative count stops the purchase
                // before the processing class runs.
                if ((err.Length == 0) && (param.couponNumber <= 0))
                {
                    err = "非法请求：缺少必要参数 兑换数量";
                }
                // payType only has to be positive here; which positive values are accepted is left
                // to the processing class.
                if ((err.Length == 0) && (param.payType <= 0))
                {
                    err = "非法请求：缺少必要参数 支付方式不正确";
                }
                if (err.Length > 0)
                {
                    respJsonStr = this.SpellFailJson(2, err);
                }
                else
                {
                    // The purchase is submitted only after all five numeric checks pass in order.
                    WeChatCouponByQuotaCentProc.WeChatSubmitCouponByQuotaCent(out crmAppInterface, param, appInter);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
                }
            }
        }
        //领取新客优惠券写记录
        /// <summary>
        ///领取新客优惠券写记录 WeChatServerWeChatSubmitNewCodeRecord
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerWeChatSubmitNewCodeRecord(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string err = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                err = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, err);
            }
            else
            {
                AppHtml5Interface appInter = new AppHtml5Interface();
                appInter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatNewCode param = null;
                if (appInter != null && appInter.data != null)
                {
                    // The new-customer record parses data into WeChatNewCode.
                    param = JsonConvert.DeserializeObject<WeChatNewCode>(appInter.data.ToString());
                }
                if ((err.Length == 0) && (param == null))
                {
                    err = "非法请求：缺少必要参数data";
                }
                if (err.Length == 0)
                {
                    // This handler verifies by recomputing: GetSign builds the expected signature
                    // from param and the envelope, and the result must equal appInter.sign, unlike
                    // the CheckSign handlers above.
                    string sing1 = CrmPubUtils.GetSign(param, appInter);
                    // A null sign is tested first so Equals is never called on null; string.Equals
                    // compares ordinally, so a signature differing only in letter case fails.
                    if (appInter.sign == null || !appInter.sign.Equals(sing1))
                    {
                        err = "数字签名失败";
                    }
                }
                // newCode must be non-null and non-empty; a string presence test rather than the
                // numeric range tests used elsewhere.
                if ((err.Length == 0) && (param.newCode == null || param.newCode.Length == 0))
                {
                    err = "非法请求：缺少必要参数 推荐码";
                }
                if (err.Length > 0)
                {
                    respJsonStr = this.SpellFailJson(2, err);
                }
                else
                {
                    // The record is written through WeChatBindCardProc rather than the
                    // WeChatNewCodeProc class used by the neighbouring new-code handlers.
                    WeChatBindCardProc.WeChatSubmitNewCodeRecord(out crmAppInterface, param, appInter);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
                }
            }
        }
        //获取新客优惠券规则
        /// <summary>
        /// 获取新客优惠券规则 WeChatServerWeChatGetNewCodeRuleList
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerWeChatGetNewCodeRuleList(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string err = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                err = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, err);
            }
            else
            {
                AppHtml5Interface appInter = new AppHtml5Interface();
                // No parameter type is parsed and no signature is checked here; the envelope is
                // the only input handed on.
                appInter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                if (err.Length > 0)
                {
                    respJsonStr = this.SpellFailJson(2, err);
                }
                else
                {
                    // The processing class receives only the envelope; which of its members matter
                    // is decided there.
                    CRMAppServerProc.src.Crm.Server.WeChatNewCodeProc.WeChatGetNewCodeRuleList(out crmAppInterface, appInter);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
                }
            }
        }
        //获取新客领取别人分享的券的记录条数和
        /// <summary>
        /// 获取新客领取别人分享的券的记录条数和 WeChatServerGetNewCodeGiftNumber我领取别人的券
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetNewCodeGiftNumber(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string err = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                err = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, err);
            }
            else
            {
                AppHtml5Interface appInter = new AppHtml5Interface();
                // Same envelope-only flow as the rule list handler: no data parsing and no
                // signature check.
                appInter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                if (err.Length > 0)
                {
                    respJsonStr = this.SpellFailJson(2, err);
                }
                else
                {
                    // Routed to the gift-number count in WeChatNewCodeProc with the envelope
                    // alone.
                    CRMAppServerProc.src.Crm.Server.WeChatNewCodeProc.WeChatGetNewCodeGiftNumber(out crmAppInterface, appInter);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
                }
            }
        }
        //我写的领取优惠券记录
        /// <summary>
        ///WeChatServerNewCodeFriend/我领取别人的券
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerNewCodeFriend(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string err = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                err = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, err);
            }
            else
            {
                AppHtml5Interface appInter = new AppHtml5Interface();
                // Again only the envelope is parsed; nothing between the length test and the call
                // below writes err.
                appInter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                if (err.Length > 0)
                {
                    respJsonStr = this.SpellFailJson(2, err);
                }
                else
                {
                    // Routed to WeChatNewCodeFriend in WeChatNewCodeProc with the envelope as its
                    // only input.
                    CRMAppServerProc.src.Crm.Server.WeChatNewCodeProc.WeChatNewCodeFriend(out crmAppInterface, appInter);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
                }
            }
        }
        //新客限量优惠券领取 WeChatSubmitCouponNewCode
        /// <summary>
        ///WeChatServerWeChatSubmitCouponNewCode 新客源
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerWeChatSubmitCouponNewCode(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string err = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                err = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, err);
            }
            else
            {
                AppHtml5Interface appInter = new AppHtml5Interface();
                appInter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                // The parameter type is written with its full namespace,
                // CRMAppServerProc.src.Crm.Server.
                CRMAppServerProc.src.Crm.Server.submitCouponNewCode param = null;
                if (appInter != null && appInter.data != null)
                {
                    param = JsonConvert.DeserializeObject<CRMAppServerProc.src.Crm.Server.submitCouponNewCode>(appInter.data.ToString());
                }
                // Null data or a data value that deserializes to null both land here with the
                // missing-data message.
                if ((err.Length == 0) && (param == null))
                {
                    err = "非法请求：缺少必要参数data";
                }
                if (err.Length == 0)
                {
                    // Verified with the same recompute-and-compare scheme as the new-code record
                    // handler, not CheckSign.
                    string sing1 = CrmPubUtils.GetSign(param, appInter);
                    if (appInter.sign == null || !appInter.sign.Equals(sing1))
                    {
                        err = "数字签名失败";
                    }
                }
                // billId and inx are rejected only when exactly 0; a negative value passes both
                // checks and goes on to the processing class.
                if ((err.Length == 0) && param.billId == 0 )
                {
                    err = "非法请求：缺少必要参数 billId";
                }
                if ((err.Length == 0) && param.inx == 0)
                {
                    err = "非法请求：缺少必要参数 inx";
                }
                if (err.Length > 0)
                {
                    respJsonStr = this.SpellFailJson(2, err);
                }
                else
                {
                    // The claim is submitted with the validated param and the envelope.
                    CRMAppServerProc.src.Crm.Server.WeChatNewCodeProc.WeChatSubmitCouponNewCode(out crmAppInterface, param, appInter);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
                }
            }
        }
        ///<summary>
        ///会员卡充值
        ///</summary>
        private void WeChatServerSubmitReCharge(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string err = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                err = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, err);
            }
            else
            {
                AppHtml5Interface appInter = new AppHtml5Interface();
                appInter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                CRMAppServerProc.src.Crm.Server.WeChatRechargeInfo param = null;
                if (appInter != null && appInter.data != null)
                {
                    // The recharge parameter comes from the CRMAppServerProc namespace.
                    param = JsonConvert.DeserializeObject<CRMAppServerProc.src.Crm.Server.WeChatRechargeInfo>(appInter.data.ToString());
                }
                if ((err.Length == 0) && (param == null))
                {
                    err = "非法请求：缺少必要参数data";
                }
                if ((err.Length == 0) && (param == null))
                {
                    err = "非法请求：缺少必要参数data";
                }
                if (err.Length == 0)
                {
                    // Signature verification for the recharge uses CheckSign over param, timestamp
                    // and sign.
                    bool jRet = CrmPubUtils.CheckSign(param, appInter.timestamp, appInter.sign, out err);
                    if (jRet == false)
                    {
                        err = "签名失败";
                    }
                }
                // RechargeMoney is checked before VipId, so a request missing both reports the
                // amount; only an exact zero is rejected, so any non-zero amount passes this test.
                if ((err.Length == 0) && param.RechargeMoney == 0)
                {
                    err = "非法请求：缺少必要参数 RechargeMoney";
                }
                // VipId must be non-zero; it is examined only when the amount check passed.
                if ((err.Length == 0) && param.VipId == 0)
                {
                    err = "非法请求：缺少必要参数 VipId";
                }
                if (err.Length > 0)
                {
                    respJsonStr = this.SpellFailJson(2, err);
                }
                else
                {
                    // The recharge goes to WeChatRechargeCardProc.WeChatSubmitReCharge only after
                    // the amount and member id pass.
                    CRMAppServerProc.src.Crm.Server.WeChatRechargeCardProc.WeChatSubmitReCharge(out crmAppInterface, param, appInter);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
                }
            }
        }
        ///<summary>
        ///储值卡获取规则
        ///</summary>
        private void WeChatServerGetCashCardRuleInfo(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string err = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                err = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, err);
            }
            else
            {
                AppHtml5Interface appInter = new AppHtml5Interface();
                // Only the envelope is parsed; no data parameter and no signature are checked
                // before the rule lookup.
                appInter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                if (err.Length > 0)
                {
                    respJsonStr = this.SpellFailJson(2, err);
                }
                else
                {
                    // The stored-value card rules are read from the envelope alone.
                    CRMAppServerProc.src.Crm.Server.WeChatRechargeCardProc.WeChatGetCashCardRuleInfo(out crmAppInterface, appInter);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
                }
            }
        }
        //获取充值卡充值项
        private void WeChatServerGetZSGJItem(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string err = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                err = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, err);
            }
            else
            {
                // param is an empty string rather than a parsed object, so the signature below
                // covers that string, the timestamp and the sign, and the request's data member is
                // never read.
                string param = string.Empty;
                AppHtml5Interface appInter = new AppHtml5Interface();
                appInter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                if (err.Length == 0)
                {
                    // Unlike the other envelope-only handlers, this one still requires a signature
                    // through CheckSign.
                    bool jRet = CrmPubUtils.CheckSign(param, appInter.timestamp, appInter.sign, out err);
                    if (jRet == false)
                    {
                        err = "签名失败";
                    }
                }
                if (err.Length > 0)
                {
                    respJsonStr = this.SpellFailJson(2, err);
                }
                else
                {
                    // Only the envelope goes to WeChatGetZSGJInfo.
                    CRMAppServerProc.src.Crm.Server.WeChatRechargeCardProc.WeChatGetZSGJInfo(out crmAppInterface, appInter);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
                }
            }
        }
        //会员卡充值记录
        private void WeChatServerSubmitReChargeRecord(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string err = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                err = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, err);
            }
            else
            {
                AppHtml5Interface appInter = new AppHtml5Interface();
                appInter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                CRMAppServerProc.src.Crm.Server.WeChatGetCZKRechargeItem param = null;
                if (appInter != null && appInter.data != null)
                {
                    // data is parsed into WeChatGetCZKRechargeItem.
                    param = JsonConvert.DeserializeObject<CRMAppServerProc.src.Crm.Server.WeChatGetCZKRechargeItem>(appInter.data.ToString());
                }
                if ((err.Length == 0) && (param == null))
                {
                    err = "非法请求：缺少必要参数data";
                }
                if ((err.Length == 0) && (param == null))
                {
                    err = "非法请求：缺少必要参数data";
                }
                if (err.Length == 0)
                {
                    // CheckSign runs once param is known to be non-null.
                    bool jRet = CrmPubUtils.CheckSign(param, appInter.timestamp, appInter.sign, out err);
                    if (jRet == false)
                    {
                        err = "签名失败";
                    }
                }
                // The field here is lowercase vipId, unlike VipId on the recharge parameter; only
                // 0 is rejected.
                if ((err.Length == 0) && param.vipId == 0)
                {
                    err = "非法请求：缺少必要参数 VipId";
                }
                if (err.Length > 0)
                {
                    respJsonStr = this.SpellFailJson(2, err);
                }
                else
                {
                    // The data is fetched by WeChatGetVipRechargeItem with param and the envelope.
                    CRMAppServerProc.src.Crm.Server.WeChatRechargeCardProc.WeChatGetVipRechargeItem(out crmAppInterface, param, appInter);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
                }
            }
        }
        //获取储值卡详情（包含储值项、充值项
        private void WeChatServerGetCashCard(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string err = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                err = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, err);
            }
            else
            {
                AppHtml5Interface appInter = new AppHtml5Interface();
                appInter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                CRMAppServerProc.src.Crm.Server.WeChatGetCashCard param = null;
                if (appInter != null && appInter.data != null)
                {
                    // data is parsed into WeChatGetCashCard, the same type the pre-payment handler
                    // below uses.
                    param = JsonConvert.DeserializeObject<CRMAppServerProc.src.Crm.Server.WeChatGetCashCard>(appInter.data.ToString());
                }
                if ((err.Length == 0) && (param == null))
                {
                    err = "非法请求：缺少必要参数data";
                }
                if ((err.Length == 0) && (param == null))
                {
                    err = "非法请求：缺少必要参数data";
                }
                if (err.Length == 0)
                {
                    bool jRet = CrmPubUtils.CheckSign(param, appInter.timestamp, appInter.sign, out err);
                    if (jRet == false)
                    {
                        err = "签名失败";
                    }
                }
                // condType must be non-zero and condValue non-null and non-empty, checked in that
                // order, so condType 0 reports condType even when condValue is also missing.
                if ((err.Length == 0) && param.condType == 0)
                {
                    err = "非法请求：缺少必要参数 condType";
                }
                // string.IsNullOrEmpty accepts a whitespace-only condValue as present.
                if ((err.Length == 0) && string.IsNullOrEmpty(param.condValue))
                {
                    err = "非法请求：缺少必要参数 condValue";
                }
                if (err.Length > 0)
                {
                    respJsonStr = this.SpellFailJson(2, err);
                }
                else
                {
                    // Card details are read by WeChatGetCZKInfo from the validated condition and
                    // the envelope.
                    CRMAppServerProc.src.Crm.Server.WeChatRechargeCardProc.WeChatGetCZKInfo(out crmAppInterface, param, appInter);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
                }
            }
        }
        //预支付储值卡
        private void WeChatServerPretranScashCardPayent(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string err = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                err = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, err);
            }
            else
            {
                AppHtml5Interface appInter = new AppHtml5Interface();
                appInter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                CRMAppServerProc.src.Crm.Server.WeChatGetCashCard param = null;
                if (appInter != null && appInter.data != null)
                {
                    // Parses the same WeChatGetCashCard parameter as the card-details handler and
                    // applies the same signature and condition checks.
                    param = JsonConvert.DeserializeObject<CRMAppServerProc.src.Crm.Server.WeChatGetCashCard>(appInter.data.ToString());
                }
                if ((err.Length == 0) && (param == null))
                {
                    err = "非法请求：缺少必要参数data";
                }
                if ((err.Length == 0) && (param == null))
                {
                    err = "非法请求：缺少必要参数data";
                }
                if (err.Length == 0)
                {
                    bool jRet = CrmPubUtils.CheckSign(param, appInter.timestamp, appInter.sign, out err);
                    if (jRet == false)
                    {
                        err = "签名失败";
                    }
                }
                // As in the card-details handler, condType 0 is rejected before condValue is
                // looked at.
                if ((err.Length == 0) && param.condType == 0)
                {
                    err = "非法请求：缺少必要参数 condType";
                }
                if ((err.Length == 0) && string.IsNullOrEmpty(param.condValue))
                {
                    err = "非法请求：缺少必要参数 condValue";
                }
                if (err.Length > 0)
                {
                    respJsonStr = this.SpellFailJson(2, err);
                }
                else
                {
                    // The call is WeChatGetCZKInfo, the same one the card-details handler makes,
                    // so the response has the same shape.
                    CRMAppServerProc.src.Crm.Server.WeChatRechargeCardProc.WeChatGetCZKInfo(out crmAppInterface, param, appInter);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
                }
            }
        }
        //开会员卡参数：code，card_id，openid
        private void WeChatServerOpenCodeCard(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string err = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                err = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, err);
            }
            else
            {
                AppHtml5Interface appInter = new AppHtml5Interface();
                appInter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                BravaLia.Crm.AppServer.WeChatOpenCodeCard param = null;
                if (appInter != null && appInter.data != null )
                {
                    // data is parsed into WeChatOpenCodeCard from the BravaLia.Crm.AppServer
                    // namespace.
                    param = JsonConvert.DeserializeObject<BravaLia.Crm.AppServer.WeChatOpenCodeCard>(appInter.data.ToString());
                }
                if ((err.Length == 0) && (param == null))
                {
                    err = "非法请求：缺少必要参数data";
                }
                // No signature is checked in this handler; after data is parsed, code, card_id and
                // openid are each required to be non-null and non-empty, in that order.
                if ((err.Length == 0) && ((param.code == null) || (param.code.Length == 0)))
                {
                    err = "非法请求：缺少必要参数 会员姓名 code";
                }
                if ((err.Length == 0) && ((param.card_id == null) || (param.card_id.Length == 0)))
                {
                    err = "非法请求：缺少必要参数 会员姓名 card_id";
                }
                // openid is the last required field; a request with all three present goes on to
                // the processing class.
                if ((err.Length == 0) && ((param.openid == null) || (param.openid.Length == 0)))
                {
                    err = "非法请求：缺少必要参数 openid";
                }
                if (err.Length > 0)
                {
                    respJsonStr = this.SpellFailJson(2, err);
                }
                else
                {
                    // Card opening goes through WeChatOpenCardProc with the validated param and
                    // the envelope.
                    WeChatOpenCardProc.WeChatOpenCodeCard(out crmAppInterface, param, appInter);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
                }
            }
        }
        #endregion
    }
}
