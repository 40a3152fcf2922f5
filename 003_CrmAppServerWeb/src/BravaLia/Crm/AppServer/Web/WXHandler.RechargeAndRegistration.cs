/*
 * Handles WeChat front-end requests for new-code records, stored-value card recharge and lookup,
 * member card opening, guest sign-in, registration, member profile updates and messages. Each
 * handler takes the raw request JSON and parses it into an AppHtml5Interface envelope. Where a
 * typed payload is needed, it turns the envelope's data member back into text and parses that a
 * second time. Checks run in a fixed order, and each runs only while msg is still empty, so the
 * first failure decides the reply, which SpellFailJson builds with code 2. On success the handler
 * passes the envelope and payload to a static processing class, which fills a CrmAppInterface
 * through an out argument that is then serialized as one-line JSON; no state is kept between
 * calls.
 */
using System;
using System.Security.Cryptography;
using System.Web;
using System.Web.SessionState;
using Newtonsoft.Json;
using CRMAppServerProc.src.Crm.Server;

namespace BravaLia.Crm.AppServer.Web
{
    /// <summary>
    /// WXHandler 的摘要说明
    /// </summary>
    public partial class WXHandler : IHttpHandler
    {
        /// <summary>
        /// 微信开会员卡
        /// </summary>
        private const string WeChatOpenCodeCard = "WeChat.openCodeCard";

        #region 领新码
        /// <summary>
        /// 领新码
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerWeChatSubmitNewCodeRecord(string reqJsonStr, out string respJsonStr)
        {
            // respJsonStr is set first because an out parameter must be assigned on every path,
            // and every later return overwrites it. The resp instance created here is always
            // replaced by the out argument of the processing call, so its initial contents never
            // reach the reply.
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();

            string msg = string.Empty;
            // A null or zero-length request returns at once, before any parsing. A non-empty
            // string that is not valid JSON is not caught in this method, so the exception from
            // DeserializeObject goes to the caller.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatNewCode newCodeInfo = null;
            // The payload exists only when the envelope parsed to an object and its data member is
            // present. The data value's string form is parsed again as WeChatNewCode.
            if (html5Interface != null && html5Interface.data != null)
            {
                newCodeInfo = JsonConvert.DeserializeObject<WeChatNewCode>(html5Interface.data.ToString());
            }
            // This null check must stay ahead of the signature step. html5Interface is non-null
            // whenever newCodeInfo is, because the payload can only come from the envelope's data,
            // so the later dereferences of both are reached only with real objects.
            if (msg.Length == 0 && newCodeInfo == null)
            {
                msg = "非法请求：缺少必要参数data";
            }
            if (msg.Length == 0)
            {
                //验证签名
                string sign = CrmPubUtils.GetSign(newCodeInfo, html5Interface);
                // GetSign computes the expected signature from the payload and envelope. The
                // client's sign must match it by exact, case-sensitive string equality, and a
                // missing sign is rejected the same way as a wrong one.
                if (html5Interface.sign == null || !html5Interface.sign.Equals(sign))
                {
                    msg = "数字签名失败";
                }
            }

            // The new code is examined only after the signature passes, so an unsigned request
            // never gets a field-level message. A null or zero-length newCode is rejected, but a
            // string of spaces passes.
            if (msg.Length == 0 && (newCodeInfo.newCode == null || newCodeInfo.newCode.Length == 0))
            {
                msg = "非法请求：缺少必要参数 推荐码";
            }
            // msg is non-empty exactly when one of the checks above failed, and its text becomes
            // the body of the failure reply.
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // WeChatBindCardProc receives the checked payload together with the envelope, records
            // the code, and assigns resp through the out argument.
            WeChatBindCardProc.WeChatSubmitNewCodeRecord(out resp, newCodeInfo, html5Interface);
            // The platform helper serializes resp, then every \r\n pair is removed so the reply is
            // a single line. A lone \n, if the serializer produced one, is left in place.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }
        #endregion
        /// <summary>
        /// 获取新码礼品类型
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerWeChatGetNewCodeRuleList(string reqJsonStr, out string respJsonStr)
        {
            // This handler has no typed payload and no signature comparison. After the presence
            // check, the parsed envelope goes straight to WeChatNewCodeProc, which decides what
            // the rule list contains.
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();

            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            // If the request text is the literal JSON null, html5Interface ends up null and is
            // still passed on to the processing call.
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            WeChatNewCodeProc.WeChatGetNewCodeRuleList(out resp, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }
        /// <summary>
        /// 获取新码礼品
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetNewCodeGiftNumber(string reqJsonStr, out string respJsonStr)
        {
            // This follows the same envelope-only flow as the rule-list handler: presence check,
            // parse, then delegation with no payload extraction.
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();

            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // Because no payload is extracted, WeChatGetNewCodeGiftNumber reads everything it
            // needs from the envelope's own fields.
            WeChatNewCodeProc.WeChatGetNewCodeGiftNumber(out resp, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }
        /// <summary>
        /// 领新码 -- 新码兑换朋友需求 （进入优惠页面）
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerNewCodeFriend(string reqJsonStr, out string respJsonStr)
        {
            // The parsed envelope is the only input passed on here. Any check on its fields
            // happens inside WeChatNewCodeFriend, since this method validates nothing beyond the
            // request text being present.
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();

            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            WeChatNewCodeProc.WeChatNewCodeFriend(out resp, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }
        /// <summary>
        /// 优惠卷领新码
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerWeChatSubmitCouponNewCode(string reqJsonStr, out string respJsonStr)
        {
            // This uses the same order as the new-code submission handler: presence, payload,
            // GetSign comparison, then required fields. The required fields here are two numeric
            // ids instead of a code string.
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();

            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            submitCouponNewCode newCodeInfo = null;
            if (html5Interface != null && html5Interface.data != null)
            {
                // The data text is parsed a second time, into submitCouponNewCode. If that text
                // deserializes to null, the missing-data message below is produced.
                newCodeInfo = JsonConvert.DeserializeObject<submitCouponNewCode>(html5Interface.data.ToString());
            }
            if (msg.Length == 0 && newCodeInfo == null)
            {
                msg = "非法请求：缺少必要参数data";
            }
            if (msg.Length == 0)
            {
                //验证签名
                string sign = CrmPubUtils.GetSign(newCodeInfo, html5Interface);
                // A mismatched or missing sign stops processing before billId and inx are read.
                // The comparison is exact string equality against the value GetSign computes from
                // the coupon payload and envelope.
                if (html5Interface.sign == null || !html5Interface.sign.Equals(sign))
                {
                    msg = "数字签名失败";
                }
            }

            // A property absent from the JSON keeps its initial value, so it is reported as
            // missing here whenever that value is 0. For example, data {"billId":5} passes this
            // check and then fails on inx, and a genuine value of 0 can never get through.
            if (msg.Length == 0 && newCodeInfo.billId == 0)
            {
                msg = "非法请求：缺少必要参数 billId";
            }
            if (msg.Length == 0 && newCodeInfo.inx == 0)
            {
                msg = "非法请求：缺少必要参数 inx";
            }
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // Only a signed payload with both ids non-zero reaches WeChatSubmitCouponNewCode.
            WeChatNewCodeProc.WeChatSubmitCouponNewCode(out resp, newCodeInfo, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }
        /// <summary>
        /// 提交储值
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitReCharge(string reqJsonStr, out string respJsonStr)
        {
            // A recharge request is processed as a WeChatRechargeInfo payload and checked with
            // CheckSign instead of the GetSign comparison. It must carry a non-zero amount and
            // member id before WeChatRechargeCardProc is called.
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();

            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatRechargeInfo newCodeInfo = null;
            if (html5Interface != null && html5Interface.data != null)
            {
                newCodeInfo = JsonConvert.DeserializeObject<WeChatRechargeInfo>(html5Interface.data.ToString());
            }
            if (msg.Length == 0 && newCodeInfo == null)
            {
                msg = "非法请求：缺少必要参数data";
            }
            if (msg.Length == 0 && newCodeInfo == null)
            {
                msg = "非法请求：缺少必要参数data";
            }
            if (msg.Length == 0)
            {
                // CheckSign receives the payload with the envelope's timestamp and sign, and
                // writes its own text into msg. On false that text is replaced with a fixed
                // message. On true the checks below still require msg to be empty, so success
                // depends on CheckSign leaving it empty.
                bool ret = CrmPubUtils.CheckSign(newCodeInfo, html5Interface.timestamp, html5Interface.sign, out msg);
                if (!ret)
                {
                    msg = "签名失败";
                }
            }

            // Only an amount of exactly 0 is rejected here, and any other value passes to the
            // processing call. The amount is tested before VipId, so a request lacking both gets
            // only the amount message.
            if (msg.Length == 0 && newCodeInfo.RechargeMoney == 0)
            {
                msg = "非法请求：缺少必要参数 RechargeMoney";
            }
            if (msg.Length == 0 && newCodeInfo.VipId == 0)
            {
                msg = "非法请求：缺少必要参数 VipId";
            }
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // The signed payload and the envelope go to WeChatSubmitReCharge together, and resp is
            // filled through the out argument.
            WeChatRechargeCardProc.WeChatSubmitReCharge(out resp, newCodeInfo, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }
        /// <summary>
        /// 储值卡充值规则和赠送规则
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetCashCardRuleInfo(string reqJsonStr, out string respJsonStr)
        {
            // The envelope alone is passed to WeChatGetCashCardRuleInfo. This method checks no
            // payload and no signature, only that the request text is present.
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();

            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            WeChatRechargeCardProc.WeChatGetCashCardRuleInfo(out resp, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }
        /// <summary>
        /// 赠送规则
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetZSGJItem(string reqJsonStr, out string respJsonStr)
        {
            // This handler runs a signature check but extracts no payload. The envelope is parsed,
            // CheckSign is called, and on success the envelope alone goes to WeChatGetZSGJInfo.
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();

            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // ruleInx is the value handed to CheckSign as the signed content, and nothing from the
            // request is written into it before that call.
            string ruleInx = string.Empty;
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (msg.Length == 0)
            {
                // The envelope's timestamp and sign are read here without a null check on
                // html5Interface. On failure, the message CheckSign wrote is replaced by a fixed
                // text.
                bool ret = CrmPubUtils.CheckSign(ruleInx, html5Interface.timestamp, html5Interface.sign, out msg);
                if (!ret)
                {
                    msg = "签名失败";
                }
            }

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // WeChatGetZSGJInfo receives only the envelope, so the rule data in the reply comes
            // entirely from the processing class.
            WeChatRechargeCardProc.WeChatGetZSGJInfo(out resp, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }
        /// <summary>
        /// 会员充值记录
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitReChargeRecord(string reqJsonStr, out string respJsonStr)
        {
            // Recharge items are fetched for one member. The data text is parsed as
            // WeChatGetCZKRechargeItem, CheckSign is applied, a non-zero vipId is required, and
            // then WeChatGetVipRechargeItem is called.
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();

            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetCZKRechargeItem newCodeInfo = null;
            if (html5Interface != null && html5Interface.data != null)
            {
                newCodeInfo = JsonConvert.DeserializeObject<WeChatGetCZKRechargeItem>(html5Interface.data.ToString());
            }
            if (msg.Length == 0 && newCodeInfo == null)
            {
                msg = "非法请求：缺少必要参数data";
            }
            if (msg.Length == 0 && newCodeInfo == null)
            {
                msg = "非法请求：缺少必要参数data";
            }
            if (msg.Length == 0)
            {
                // This follows the same CheckSign contract as the recharge submission: on false
                // the message is replaced, and on true the message CheckSign wrote must still be
                // empty for the request to continue.
                bool ret = CrmPubUtils.CheckSign(newCodeInfo, html5Interface.timestamp, html5Interface.sign, out msg);
                if (!ret)
                {
                    msg = "签名失败";
                }
            }

            // A vipId of 0, including an absent property left at an initial 0, ends the request.
            // This lower-case vipId belongs to WeChatGetCZKRechargeItem and is a different
            // property from VipId on WeChatRechargeInfo.
            if (msg.Length == 0 && newCodeInfo.vipId == 0)
            {
                msg = "非法请求：缺少必要参数 VipId";
            }
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // WeChatGetVipRechargeItem receives the payload and envelope and fills resp with the
            // member's recharge items.
            WeChatRechargeCardProc.WeChatGetVipRechargeItem(out resp, newCodeInfo, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }
        /// <summary>
        /// 查询会员当前储值卡
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetCashCard(string reqJsonStr, out string respJsonStr)
        {
            // A member's stored-value card is looked up from a condition pair. The data text is
            // parsed as WeChatGetCashCard and checked with CheckSign, and the pair must be present
            // before WeChatGetCZKInfo is called.
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();

            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetCashCard Info = null;
            if (html5Interface != null && html5Interface.data != null)
            {
                Info = JsonConvert.DeserializeObject<WeChatGetCashCard>(html5Interface.data.ToString());
            }
            if (msg.Length == 0 && Info == null)
            {
                msg = "非法请求：缺少必要参数data";
            }
            if (msg.Length == 0 && Info == null)
            {
                msg = "非法请求：缺少必要参数data";
            }
            if (msg.Length == 0)
            {
                bool ret = CrmPubUtils.CheckSign(Info, html5Interface.timestamp, html5Interface.sign, out msg);
                if (!ret)
                {
                    msg = "签名失败";
                }
            }

            // condType must be non-zero and condValue non-empty, and condType is tested first. For
            // example, {"condType":1,"condValue":""} fails on condValue, while
            // {"condType":0,"condValue":"x"} fails on condType.
            if (msg.Length == 0 && Info.condType == 0)
            {
                msg = "非法请求：缺少必要参数 condType";
            }
            if (msg.Length == 0 && string.IsNullOrEmpty(Info.condValue))
            {
                msg = "非法请求：缺少必要参数 condValue";
            }
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // WeChatGetCZKInfo receives the condition pair inside Info along with the envelope.
            WeChatRechargeCardProc.WeChatGetCZKInfo(out resp, Info, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }
        /// <summary>
        /// 预付储值卡
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerPretranScashCardPayent(string reqJsonStr, out string respJsonStr)
        {
            // The parsing and checks here are the same as in WeChatServerGetCashCard: the same
            // payload type, CheckSign, and condType and condValue rules. The request also ends in
            // the same WeChatGetCZKInfo call, so both handlers pass identical arguments for
            // identical requests.
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();

            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetCashCard Info = null;
            if (html5Interface != null && html5Interface.data != null)
            {
                Info = JsonConvert.DeserializeObject<WeChatGetCashCard>(html5Interface.data.ToString());
            }
            if (msg.Length == 0 && Info == null)
            {
                msg = "非法请求：缺少必要参数data";
            }
            if (msg.Length == 0 && Info == null)
            {
                msg = "非法请求：缺少必要参数data";
            }
            if (msg.Length == 0)
            {
                bool ret = CrmPubUtils.CheckSign(Info, html5Interface.timestamp, html5Interface.sign, out msg);
                if (!ret)
                {
                    msg = "签名失败";
                }
            }

            // condType is tested before condValue, so a payload missing both reports only
            // condType.
            if (msg.Length == 0 && Info.condType == 0)
            {
                msg = "非法请求：缺少必要参数 condType";
            }
            if (msg.Length == 0 && string.IsNullOrEmpty(Info.condValue))
            {
                msg = "非法请求：缺少必要参数 condValue";
            }
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // Any change to WeChatGetCZKInfo affects this handler and WeChatServerGetCashCard
            // alike.
            WeChatRechargeCardProc.WeChatGetCZKInfo(out resp, Info, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }

        /// <summary>
        /// 微信开会员卡
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerOpenCodeCard(string reqJsonStr, out string respJsonStr)
        {
            // A member card is opened from a WeChatOpenCodeCard payload. The handler checks only
            // that the payload exists and that three strings are non-empty, then calls
            // WeChatOpenCardProc.
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();

            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatOpenCodeCard codeCardInfo = null;
            if (html5Interface != null && html5Interface.data != null)
            {
                codeCardInfo = JsonConvert.DeserializeObject<WeChatOpenCodeCard>(html5Interface.data.ToString());
            }
            if (msg.Length == 0 && codeCardInfo == null)
            {
                msg = "非法请求：缺少必要参数data";
            }
            // The strings are checked in the order code, card_id, openid, and the first null or
            // empty one decides the message. codeCardInfo is non-null here, because the null case
            // has already set msg.
            if (msg.Length == 0 && (codeCardInfo.code == null || codeCardInfo.code.Length == 0))
            {
                msg = "非法请求：缺少必要参数 会员姓名 code";
            }
            if (msg.Length == 0 && (codeCardInfo.card_id == null || codeCardInfo.card_id.Length == 0))
            {
                msg = "非法请求：缺少必要参数 会员姓名 card_id";
            }
            if (msg.Length == 0 && (codeCardInfo.openid == null || codeCardInfo.openid.Length == 0))
            {
                msg = "非法请求：缺少必要参数 openid";
            }
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // WeChatOpenCodeCard is reached only with code, card_id and openid all present.
            WeChatOpenCardProc.WeChatOpenCodeCard(out resp, codeCardInfo, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }
        /// <summary>
        /// 查询会员是否需要开卡
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerCheckIsGetCard(string reqJsonStr, out string respJsonStr)
        {
            // This handler asks whether a card still needs to be opened. Only the envelope is
            // passed on, with no payload and no signature check.
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();

            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            WeChatOpenCardProc.WeChatCheckIsGetCard(out resp, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }
        /// <summary>
        /// 签到 searchguest接口
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServercheckGuest(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();
            // param starts as a new SeachCustomerParam. When the envelope or its data is missing,
            // the handler continues with this blank instance rather than failing. param becomes
            // null only when the data text deserializes to null.
            SeachCustomerParam param = new SeachCustomerParam();
            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (html5Interface != null && html5Interface.data != null)
            {
                param = JsonConvert.DeserializeObject<SeachCustomerParam>(html5Interface.data.ToString());
            }
            // This is the only payload check in the sign-in handlers. It catches the null result
            // of the second parse but not a blank default instance.
            if (msg.Length == 0 && param == null)
            {
                msg = "非法请求：缺少必要参数data";
            }
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // WeChatcheckGuest performs the guest search with whatever fields param carries, which
            // may all be defaults.
            WeChatSYSignProc.WeChatcheckGuest(out resp, param, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }
        /// <summary>
        /// 签到
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitGuestSign(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();
            // The same default-instance rule as in the guest search applies here: missing data
            // yields a blank SignInfo, which is passed on instead of producing an error reply.
            SignInfo param = new SignInfo();
            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (html5Interface != null && html5Interface.data != null)
            {
                param = JsonConvert.DeserializeObject<SignInfo>(html5Interface.data.ToString());
            }
            if (msg.Length == 0 && param == null)
            {
                msg = "非法请求：缺少必要参数data";
            }
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // WeChatSubmitGuestSign receives the SignInfo and the envelope and records the
            // sign-in.
            WeChatSYSignProc.WeChatSubmitGuestSign(out resp, param, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }

        /// <summary>
        /// 签到 添加客户
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerAddCustomer(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();
            // A new AddCustomerInfo stands in until data is parsed. An absent data member
            // therefore adds a customer from a blank instance, while data whose text deserializes
            // to null is rejected below.
            AddCustomerInfo param = new AddCustomerInfo();
            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (html5Interface != null && html5Interface.data != null)
            {
                param = JsonConvert.DeserializeObject<AddCustomerInfo>(html5Interface.data.ToString());
            }
            if (msg.Length == 0 && param == null)
            {
                msg = "非法请求：缺少必要参数data";
            }
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // WeChatAddCustomer receives the customer details and the envelope. Any field-level
            // checks on the new customer happen there, because none are done in this method.
            WeChatSYSignProc.WeChatAddCustomer(out resp, param, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }
        /// <summary>
        /// 线下接待查询接口
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerWorkerSeachCustomer(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();
            // The staff-side customer search uses a WorkSeachCustInfo parameter, defaulted like
            // the other sign-in handlers, and ends in WeChatSearchcheckGuestItem.
            WorkSeachCustInfo param = new WorkSeachCustInfo();
            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (html5Interface != null && html5Interface.data != null)
            {
                param = JsonConvert.DeserializeObject<WorkSeachCustInfo>(html5Interface.data.ToString());
            }
            if (msg.Length == 0 && param == null)
            {
                msg = "非法请求：缺少必要参数data";
            }
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // The search parameter goes to WeChatSearchcheckGuestItem unchanged, with no field
            // checked here.
            WeChatSYSignProc.WeChatSearchcheckGuestItem(out resp, param, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }
        /// <summary>
        /// 注册
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerRegister(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();

            // cardInfo defaults to a new WeChatOpenCardZCF, so registration proceeds with a blank
            // instance when data is absent. It is rejected only when the data text deserializes to
            // null.
            WeChatOpenCardZCF cardInfo = new WeChatOpenCardZCF();
            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (html5Interface != null && html5Interface.data != null)
            {
                cardInfo = JsonConvert.DeserializeObject<WeChatOpenCardZCF>(html5Interface.data.ToString());
            }
            if (msg.Length == 0 && cardInfo == null)
            {
                msg = "非法请求：缺少必要参数data";
            }
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // WeChatRegister receives the registration details and the envelope, and assigns resp
            // through the out argument.
            WeChatZMProc.WeChatRegister(out resp, cardInfo, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }
        /// <summary>
        /// 卡类型
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerCardType(string reqJsonStr, out string respJsonStr)
        {
            // The card-type list is requested with the envelope alone. No payload is parsed and no
            // signature is checked.
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();

            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // WeChatGetCardItem decides which card types are returned, using fields from the
            // envelope.
            WeChatZMProc.WeChatGetCardItem(out resp, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取会员个人信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetIdCardInfo(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();

            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // param defaults to a new WeChatGetIdInfo, and there is no null check after the second
            // parse. An absent data member passes the blank default, while data whose text
            // deserializes to null passes null on to GetIdCardInfo.
            WeChatGetIdInfo param = new WeChatGetIdInfo();
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (html5Interface != null && html5Interface.data != null)
            {
                param = JsonConvert.DeserializeObject<WeChatGetIdInfo>(html5Interface.data.ToString());
            }
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // GetIdCardInfo receives param as it stands after the optional parse.
            WeChatZMProc.GetIdCardInfo(out resp, param, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }

        /// <summary>
        /// 更新会员个人身份证信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerUpdateVipIDInfo(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();

            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // The same pattern applies as in the ID-info read: a blank UpdateVipIdInfo when data
            // is absent, and no null or field check before the update call.
            UpdateVipIdInfo param = new UpdateVipIdInfo();
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (html5Interface != null && html5Interface.data != null)
            {
                param = JsonConvert.DeserializeObject<UpdateVipIdInfo>(html5Interface.data.ToString());
            }
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // UpdateVipIdinfo gets the payload and envelope. Any check on the ID fields happens
            // there, because none are done in this method.
            WeChatZMProc.UpdateVipIdinfo(out resp, param, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }
        /// <summary>
        /// 更新会员个人信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatSeverUpdateVipEmail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();

            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // The email update follows the ID update exactly: a blank UpdateVipEmailInfo by
            // default, an optional parse from data, and no validation before delegation.
            UpdateVipEmailInfo param = new UpdateVipEmailInfo();
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (html5Interface != null && html5Interface.data != null)
            {
                param = JsonConvert.DeserializeObject<UpdateVipEmailInfo>(html5Interface.data.ToString());
            }
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // UpdateVipEmail receives the payload and envelope and fills resp.
            WeChatZMProc.UpdateVipEmail(out resp, param, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }
        /// <summary>
        /// 获取消息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetMessageList(string reqJsonStr, out string respJsonStr)
        {
            // The message list is fetched from the envelope alone. This handler has no payload
            // type and no signature check.
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();

            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // WeChatGetMessageList reads the member context it needs from the envelope.
            WeChatZMProc.WeChatGetMessageList(out resp, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }
        /// <summary>
        /// 消息 -- 专属优惠券
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetMessageInfo(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface resp = new CrmAppInterface();

            string msg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // Messageinfo starts as a blank instance and is replaced only when the envelope
            // carries data. The result of the second parse is passed on without a null check.
            Messageinfo param = new Messageinfo();
            AppHtml5Interface html5Interface = new AppHtml5Interface();
            html5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (html5Interface != null && html5Interface.data != null)
            {
                param = JsonConvert.DeserializeObject<Messageinfo>(html5Interface.data.ToString());
            }
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg);
                return;
            }
            // WeChatGetMessageInfo receives the message parameter and the envelope. The reply is
            // converted to one-line JSON in the same way as every other handler here.
            WeChatZMProc.WeChatGetMessageInfo(out resp, param, html5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(resp).Replace("\r\n", "");
        }
    }
}
