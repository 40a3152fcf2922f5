/*
 * Handles member-center, complaint, survey, sign-in, game, promotion and reservation requests.
 * Each handler takes a raw JSON request string, validates it, hands the parsed request to a
 * processing class, and returns the reply through an out string. Every handler first deserializes
 * the outer AppHtml5Interface envelope. Most handlers that read the envelope's data member then
 * re-parse it into a request type, reject a null result, verify the signature with
 * CrmPubUtils.CheckSign, and test required fields. A single errorMsg string gates each later step,
 * so the first failure stops the rest and is returned through SpellFailJson. On success the Proc
 * class fills a CrmAppInterface, which Json_ToShortDateString serializes with CRLF pairs removed.
 */
using Newtonsoft.Json;
using System;
using System.Web;

namespace BravaLia.Crm.AppServer.Web
{
    public partial class WXHandler : IHttpHandler
    {
        /// <summary>
        /// 获取会员详情(APP版)
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipAccoutapp(string reqJsonStr, out string respJsonStr)
        {
            // respJsonStr is an out parameter, so it gets a value before any branch; every return
            // path below then overwrites it with either failure JSON or the serialized reply.
            respJsonStr = string.Empty;
            //获取应答json
            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;
            // Null and zero-length input are rejected before any parsing. Whitespace-only text
            // passes this test and goes on to the deserializer.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                // Failure replies carry code 2 and the message text. Returning here means no Proc
                // class is reached for an empty request.
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            // Newtonsoft throws on malformed JSON. Nothing in this file catches that exception, so
            // it leaves the handler instead of becoming a code-2 reply.
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            // This handler differs from WeChatServerGetMemberInfo only in the last argument: it
            // passes 5 where that one passes 3. No data payload is parsed and no signature is
            // checked here; the envelope is handed over as parsed.
            WeChatVipInfoProc.WeChatGetVipCardInfo(out crmRespData, reqObject, 5);
            // Json_ToShortDateString builds the reply text, and Replace removes each CRLF pair so
            // the JSON goes back on one line. A lone LF, without the CR before it, would stay in
            // the text.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取会员详情
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetMemberInfo(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            // A null or empty request gets the code-2 missing-parameter reply and skips
            // deserialization entirely.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            // This uses the same Proc call as the app variant above but with 3 as the final
            // argument. Whatever the lookup needs is read from the envelope inside
            // WeChatGetVipCardInfo, not validated here.
            WeChatVipInfoProc.WeChatGetVipCardInfo(out crmRespData, reqObject, 3);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取会员权益
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipCardBenefits(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            // As in the member-detail handlers, only the envelope is parsed. The data member,
            // timestamp and sign are left for the Proc class to use.
            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            // Benefits come from WeChatVipCardBenefitsProc rather than WeChatVipInfoProc. The
            // envelope is the only argument.
            WeChatVipCardBenefitsProc.WeChatGetVipCardBenefits(out crmRespData, reqObject);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }

        /// <summary>
        /// 修改会员信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerUpdateMemberInfo(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            // The envelope is expected to carry timestamp, sign and a data member. A JSON body of
            // literal null gives a null reqObject, which the next check handles without
            // dereferencing it.
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatUpdateMemberInfo reqData = null;
            // Both the envelope and its data must exist. Otherwise reqData stays null and the
            // check below records the missing-data error. That error also keeps CheckSign from
            // reading reqObject.timestamp on a null envelope.
            if (reqObject != null && reqObject.data != null)
            {
                // data is turned back into JSON text with ToString and parsed a second time, this
                // time into the concrete request type for this call.
                reqData = JsonConvert.DeserializeObject<WeChatUpdateMemberInfo>(reqObject.data.ToString());
            }

            // Each check runs only while errorMsg is still empty, so the first failure found is
            // the one reported. Example: a request with no data sets this message, and the
            // signature block below is skipped.
            if (errorMsg.Length == 0 && reqData == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }

            if (errorMsg.Length == 0)
            {
                //签名验证
                bool b = CrmPubUtils.CheckSign(reqData, reqObject.timestamp, reqObject.sign, out errorMsg);
                if (!b)
                {
                    // When CheckSign returns false, its own out text is replaced by a fixed
                    // signature-failure message. That fixed message is what the client receives.
                    errorMsg = "签名失败";
                }
            }
            // This is the single exit for every validation failure above. Reaching the Proc call
            // requires a present data payload and a passing signature.
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            // Both the parsed update fields and the whole envelope go to the Proc. No member field
            // of WeChatUpdateMemberInfo is checked in this handler beyond its presence.
            WeChatVipInfoProc.WeChatUpdateMemberInfo(out crmRespData, reqData, reqObject);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取消费记录
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipSaleBill(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            // WeChatConditionOfYearMonth carries the yearmonth filter that is required further
            // down.
            WeChatConditionOfYearMonth reqData = null;
            if (reqObject != null && reqObject.data != null)
            {
                reqData = JsonConvert.DeserializeObject<WeChatConditionOfYearMonth>(reqObject.data.ToString());
            }

            if (errorMsg.Length == 0 && reqData == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }

            if (errorMsg.Length == 0)
            {
                //签名验证
                bool b = CrmPubUtils.CheckSign(reqData, reqObject.timestamp, reqObject.sign, out errorMsg);
                if (!b)
                {
                    errorMsg = "签名失败";
                }
            }
            // The month test reads reqData.yearmonth, which is safe because errorMsg being empty
            // means the null-data check passed. A null or empty yearmonth is rejected, but any
            // other text goes through unchanged.
            if (errorMsg.Length == 0 && (reqData.yearmonth == null || reqData.yearmonth.Length == 0))
            {
                errorMsg = "非法请求：缺少必要参数 月份";
            }
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            // The Proc receives the condition and the envelope. The month string is passed as
            // sent, with no format check in this handler.
            WeChatVipSaleBillProc.WeChatGetVipSaleBill(out crmRespData, reqData, reqObject);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }


        /// <summary>
        /// 获取消费记录APP
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipSaleBillAPP(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            // The APP variant parses a date condition instead of a year-month one.
            WeChatConditionOfDate reqData = null;
            if (reqObject != null && reqObject.data != null)
            {
                reqData = JsonConvert.DeserializeObject<WeChatConditionOfDate>(reqObject.data.ToString());
            }

            if (errorMsg.Length == 0 && reqData == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }

            if (errorMsg.Length == 0)
            {
                //签名验证
                bool b = CrmPubUtils.CheckSign(reqData, reqObject.timestamp, reqObject.sign, out errorMsg);
                if (!b)
                {
                    errorMsg = "签名失败";
                }
            }
            // Only the presence of data and a valid signature are required here. The date fields
            // are not range-checked before the Proc call.
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            // The call goes to the APP method on the same WeChatVipSaleBillProc class used by the
            // month-based handler.
            WeChatVipSaleBillProc.WeChatGetVipSaleBillAPP(out crmRespData, reqData, reqObject);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取积分兑换记录
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipCentChange(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetVipCrmCentChangeList_P reqData = null;
            if (reqObject != null && reqObject.data != null)
            {
                // The request type is used only after it parses to a non-null object. Its
                // individual fields are not inspected in this handler.
                reqData = JsonConvert.DeserializeObject<WeChatGetVipCrmCentChangeList_P>(reqObject.data.ToString());
            }

            if (errorMsg.Length == 0 && reqData == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }

            if (errorMsg.Length == 0)
            {
                //签名验证
                bool b = CrmPubUtils.CheckSign(reqData, reqObject.timestamp, reqObject.sign, out errorMsg);
                if (!b)
                {
                    errorMsg = "签名失败";
                }
            }
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            // Points-change records are fetched with the parsed parameters and the envelope, after
            // the signature has passed.
            WeChatVipCentChangeProc.WeChatGetVipCrmCentChangeList(out crmRespData, reqData, reqObject);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取会员升级信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipUpGradeInfo(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (errorMsg.Length > 0)
            {
                // This second failure path passes CprmRedPubNameCollection.TypeData as the code,
                // where the other handlers pass the literal 2. The empty-input branch above still
                // uses 2.
                respJsonStr = SpellFailJson(CprmRedPubNameCollection.TypeData, errorMsg);
                return;
            }
            // The upgrade lookup receives only the envelope; no data payload or signature is
            // checked before it.
            WeChatVipInfoProc.WeChatGetVipUpGradeInfo(out crmRespData, reqObject);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }



        /// <summary>
        /// 获取投诉列表
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetComplaints(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            // Listing complaints needs only the envelope. Nothing is parsed from data and no
            // signature check runs.
            WeChatComplaintsProc.WeChatGetComplaints(out crmRespData, reqObject);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }

        /// <summary>
        /// 提交我的投诉
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitComplaints(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSubmitComplaint reqData = null;
            if (reqObject != null && reqObject.data != null)
            {
                // The submission payload is parsed from data and must be non-null before the
                // signature and field checks can run.
                reqData = JsonConvert.DeserializeObject<WeChatSubmitComplaint>(reqObject.data.ToString());
            }

            if (errorMsg.Length == 0 && reqData == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }

            if (errorMsg.Length == 0)
            {
                //签名验证
                bool b = CrmPubUtils.CheckSign(reqData, reqObject.timestamp, reqObject.sign, out errorMsg);
                if (!b)
                {
                    errorMsg = "签名失败";
                }
            }
            // typeId must be positive, so both 0 and negative values fail with the typeId message.
            // This and the content check read reqData only while errorMsg is empty, which rules
            // out the null case.
            if (errorMsg.Length == 0 && reqData.typeId <= 0)
            {
                errorMsg = "非法请求：缺少必要参数typeId";
            }
            // content fails when null or zero-length. Whitespace-only content passes and is
            // submitted.
            if (errorMsg.Length == 0 && (reqData.content == null || reqData.content.Length == 0))
            {
                errorMsg = "非法请求：缺少必要参数content";
            }
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            // This is reached only after data, signature, typeId and content have all passed.
            WeChatComplaintsProc.WeChatSubmitComplaints(out crmRespData, reqData, reqObject);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }




        /// <summary>
        /// 获取会员签到信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipSignInfo(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            // Sign-in information comes from the envelope alone. The APP handler below follows the
            // same steps and differs only in calling WeChatGetVipSignInfoAPP.
            WeChatVipSignInfoProc.WeChatGetVipSignInfo(out crmRespData, reqObject);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取会员签到信息(APP版)
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipSignInfoAPP(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            // This is the APP counterpart of the call in WeChatServerGetVipSignInfo; the envelope
            // is passed unchanged.
            WeChatVipSignInfoProc.WeChatGetVipSignInfoAPP(out crmRespData, reqObject);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }



        /// <summary>
        /// 提交会员签到
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitVipSign(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            // The sign-in submission runs with no data or signature check in this handler. The MC
            // handler below differs only in calling WeChatSubmitVipSignMC.
            WeChatVipSignInfoProc.WeChatSubmitVipSign(out crmRespData, reqObject);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }

        /// <summary>
        /// 提交会员签到
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitVipSignMC(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            // This is the MC variant of the submission, on the same WeChatVipSignInfoProc class.
            WeChatVipSignInfoProc.WeChatSubmitVipSignMC(out crmRespData, reqObject);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取会员可用礼券列表
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetCanExchangeGiftList(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            // The usable-coupon list comes from WeChatCanExchangeGiftProc using only the envelope.
            WeChatCanExchangeGiftProc.WeChatGetCanExchangeGiftList(out crmRespData, reqObject);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }



        /// <summary>
        /// 获取会员可以兑换礼券列表
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetExchangeGiftList(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            // storedlist is parsed from data when it is present. Unlike most data-reading
            // handlers, there is no null test and no signature check, so reqData can reach the
            // Proc as null.
            storedlist reqData = null;
            if (reqObject != null && reqObject.data != null)
            {
                reqData = JsonConvert.DeserializeObject<storedlist>(reqObject.data.ToString());
            }


            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            // The argument order here is envelope first, then reqData, which is the reverse of
            // handlers that pass the parsed request before the envelope.
            WeChatCanExchangeGiftProc.WeChatGetExchangeGiftList(out crmRespData, reqObject, reqData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }

        /// <summary>
        /// This handler parses the envelope after the empty-input guard and passes it straight to
        /// WeChatMySurveyProc.WeChatGetMySurvey. It checks no data payload and no signature.
        /// </summary>
        private void WeChatServerGetMySurvey(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            WeChatMySurveyProc.WeChatGetMySurvey(out crmRespData, reqObject);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }

        /// <summary>
        /// This handler submits through WeChatMySurveyProc. data must parse to
        /// WeChatSubmitSurveyInfo, pass the signature check, and carry a positive billId and a
        /// non-null items member before WeChatSubmitMySurvey runs.
        /// </summary>
        private void WeChatServerSubmitMySurvey(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSubmitSurveyInfo reqData = null;
            if (reqObject != null && reqObject.data != null)
            {
                // The survey payload is parsed from data; a missing envelope or data leaves
                // reqData null, which the next check turns into an error.
                reqData = JsonConvert.DeserializeObject<WeChatSubmitSurveyInfo>(reqObject.data.ToString());
            }

            if (errorMsg.Length == 0 && reqData == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }

            if (errorMsg.Length == 0)
            {
                //签名验证
                bool b = CrmPubUtils.CheckSign(reqData, reqObject.timestamp, reqObject.sign, out errorMsg);
                if (!b)
                {
                    errorMsg = "签名失败";
                }
            }
            // A billId of 0 or below is rejected. For example, billId 0 stops here with the billId
            // message even when items is filled in.
            if (errorMsg.Length == 0 && reqData.billId <= 0)
            {
                errorMsg = "非法请求：缺少必要参数billId";
            }
            // items is only tested for null. An empty items value passes and is forwarded to the
            // Proc.
            if (errorMsg.Length == 0 && reqData.items == null)
            {
                errorMsg = "非法请求：缺少必要参数items";
            }
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            // The parsed submission and the envelope go to the Proc only after all four checks
            // have passed.
            WeChatMySurveyProc.WeChatSubmitMySurvey(out crmRespData, reqData, reqObject);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }




        /// <summary>
        /// 获取会员中奖记录
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetGameRecord(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            // Game records come from WeChatGameProc with the envelope as the only input.
            WeChatGameProc.WeChatGetGameRecod(out crmRespData, reqObject);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取会员中奖记录(公益活动版)
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetGamePrizeRecord(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;


            // This handler has no empty-input guard. The raw request string goes straight to
            // DeserializeObject, unlike the other handlers in this file.
            WeChatGetGamePrizeRecord reqData = null;
            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // The data member is re-parsed into the prize-record request only when both the
            // envelope and data are present.
            if (reqObject != null && reqObject.data != null)
            {
                reqData = JsonConvert.DeserializeObject<WeChatGetGamePrizeRecord>(reqObject.data.ToString());
            }

            // Missing data is the only validation in this handler. No signature check follows, so
            // any parsed request goes straight to the Proc.
            if (errorMsg.Length == 0 && reqData == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }

            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            // The envelope comes first and the parsed prize-record request second.
            WeChatGameProc.WeChatGetGamePrizeRecord(out crmRespData, reqObject, reqData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取最新促销列表
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetNewPromotion(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }
            // The promotion list needs only the envelope; nothing is validated beyond the
            // empty-input guard.
            WeChatNewPromotionProc.WeChatGetNewPromotion(out crmRespData, reqObject);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取最新促销详情
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetNewPromotionDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatConditionOfId reqData = null;
            if (reqObject != null && reqObject.data != null)
            {
                // WeChatConditionOfId carries the single id that the detail lookup needs.
                reqData = JsonConvert.DeserializeObject<WeChatConditionOfId>(reqObject.data.ToString());
            }

            if (errorMsg.Length == 0 && reqData == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }

            if (errorMsg.Length == 0)
            {
                //签名验证
                bool b = CrmPubUtils.CheckSign(reqData, reqObject.timestamp, reqObject.sign, out errorMsg);
                if (!b)
                {
                    errorMsg = "签名失败";
                }
            }

            // A detail lookup needs a positive id. For example, both id 0 and id -1 fail here with
            // the id message.
            if (errorMsg.Length == 0 && reqData.id <= 0)
            {
                errorMsg = "非法请求：缺少必要参数id";
            }

            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            // The Proc receives the validated id condition and the envelope.
            WeChatNewPromotionProc.WeChatGetNewPromotionDetail(out crmRespData, reqData, reqObject);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取门店预约服务信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetReservationList(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatConditionOfId2 reqData = null;
            if (reqObject != null && reqObject.data != null)
            {
                // The list handlers parse WeChatConditionOfId2; the detail handlers further down
                // use WeChatConditionOfId.
                reqData = JsonConvert.DeserializeObject<WeChatConditionOfId2>(reqObject.data.ToString());
            }

            if (errorMsg.Length == 0 && reqData == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }

            if (errorMsg.Length == 0)
            {
                //签名验证
                bool b = CrmPubUtils.CheckSign(reqData, reqObject.timestamp, reqObject.sign, out errorMsg);
                if (!b)
                {
                    errorMsg = "签名失败";
                }
            }
            // Only negative ids are rejected here, so id 0 passes. The detail handlers reject 0
            // because they use <= 0. For example, id 0 reaches WeChatGetReservationList, while id
            // -1 fails with the category-id message.
            if (errorMsg.Length == 0 && reqData.id < 0)
            {
                errorMsg = "非法请求：缺少必要参数分类id";
            }
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            // This runs only after data, signature and the non-negative id check have passed.
            WeChatReservationProc.WeChatGetReservationList(out crmRespData, reqData, reqObject);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }





        /// <summary>
        /// 获取门店预约服务信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetReservationListMC(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatConditionOfId2 reqData = null;
            if (reqObject != null && reqObject.data != null)
            {
                // This parses the same condition type as the non-MC list handler, so both accept
                // the same payload shape.
                reqData = JsonConvert.DeserializeObject<WeChatConditionOfId2>(reqObject.data.ToString());
            }

            if (errorMsg.Length == 0 && reqData == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }

            if (errorMsg.Length == 0)
            {
                //签名验证
                bool b = CrmPubUtils.CheckSign(reqData, reqObject.timestamp, reqObject.sign, out errorMsg);
                if (!b)
                {
                    errorMsg = "签名失败";
                }
            }
            // The bound is the same as in the non-MC list handler: negative ids fail and 0 is
            // allowed.
            if (errorMsg.Length == 0 && reqData.id < 0)
            {
                errorMsg = "非法请求：缺少必要参数分类id";
            }
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            // This differs from WeChatServerGetReservationList only in the Proc method it calls.
            WeChatReservationProc.WeChatGetReservationListMC(out crmRespData, reqData, reqObject);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取门店预约服务详情
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetReservationDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatConditionOfId reqData = null;
            if (reqObject != null && reqObject.data != null)
            {
                // The detail handlers share WeChatConditionOfId with the promotion-detail handler
                // rather than using the list handlers' type.
                reqData = JsonConvert.DeserializeObject<WeChatConditionOfId>(reqObject.data.ToString());
            }

            if (errorMsg.Length == 0 && reqData == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }

            if (errorMsg.Length == 0)
            {
                //签名验证
                bool b = CrmPubUtils.CheckSign(reqData, reqObject.timestamp, reqObject.sign, out errorMsg);
                if (!b)
                {
                    errorMsg = "签名失败";
                }
            }
            // This check runs only after data has parsed and the signature has passed, so reqData
            // is non-null here. An id of 0 or below fails.
            if (errorMsg.Length == 0 && reqData.id <= 0)
            {
                errorMsg = "非法请求：缺少必要参数id";
            }
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            // The Proc gets a positive id and the envelope.
            WeChatReservationProc.WeChatGetReservationDetail(out crmRespData, reqData, reqObject);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取门店预约服务详情
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetReservationDetailMC(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface crmRespData = new CrmAppInterface();
            string errorMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            AppHtml5Interface reqObject = new AppHtml5Interface();
            reqObject = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatConditionOfId reqData = null;
            if (reqObject != null && reqObject.data != null)
            {
                // The parsing and the null-data rule are the same as in
                // WeChatServerGetReservationDetail.
                reqData = JsonConvert.DeserializeObject<WeChatConditionOfId>(reqObject.data.ToString());
            }

            if (errorMsg.Length == 0 && reqData == null)
            {
                errorMsg = "非法请求：缺少必要参数data";
            }

            if (errorMsg.Length == 0)
            {
                //签名验证
                bool b = CrmPubUtils.CheckSign(reqData, reqObject.timestamp, reqObject.sign, out errorMsg);
                if (!b)
                {
                    errorMsg = "签名失败";
                }
            }
            // Like the non-MC detail handler, this rejects 0 as well as negative ids, unlike the
            // MC list handler.
            if (errorMsg.Length == 0 && reqData.id <= 0)
            {
                errorMsg = "非法请求：缺少必要参数id";
            }
            if (errorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errorMsg);
                return;
            }

            // This is the MC variant of the detail lookup; the validation before it matches
            // WeChatServerGetReservationDetail step for step.
            WeChatReservationProc.WeChatGetReservationDetailMC(out crmRespData, reqData, reqObject);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmRespData).Replace("\r\n", "");
        }
    }
}
