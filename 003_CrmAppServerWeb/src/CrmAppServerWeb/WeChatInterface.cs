/*
 * Private request handlers of the WeChatInterface HTTP handler for pay numbers, member cards,
 * verification codes, navigation and web frames. Each handler takes the raw request string and
 * deserializes it into an AppHtml5Interface envelope. It then parses the envelope's data member
 * again into a typed body and checks the signature and the required fields. On any failure it
 * returns a SpellFailJson reply with code 2; otherwise it passes the body and envelope to a static
 * processor and serializes the CrmAppInterface that processor returns. The public static helpers
 * hold the parameter and phone/ID format rules that the bind and open-card handlers call.
 */
using Newtonsoft.Json;
using System;
using System.Web;
using System.Web.UI;
using BravaLia.Crm.AppServer;
using System.Web.SessionState;
using System.Data.Common;

namespace CrmAppServerWeb
{
    public partial class WeChatInterface : IHttpHandler  
    {
        /// <summary>
        /// 微信获取支付流水号
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetPayNo(string reqJsonStr, out string respJsonStr)
        {
            // respJsonStr is an out parameter, so it must be assigned before any return; every
            // path below overwrites it with either a failure reply or the processor's serialized
            // result.
            respJsonStr = string.Empty;

            // This instance only gives the local a starting value; the processor's out argument
            // replaces it before it is serialized.
            BravaLia.Crm.AppServer.CrmAppInterface appInterfaceRet = new CrmAppInterface();

            string errInfoMsg = string.Empty;
            // A null or empty request is answered at once, before any parsing. JsonConvert would
            // have no text to read, and there is no envelope yet for the later checks to use.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errInfoMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }

            AppHtml5Interface ComObj = new AppHtml5Interface();
            // The freshly constructed envelope above is discarded here. A JSON literal null yields
            // a null envelope, which the next check turns into a missing-parameter message. Text
            // that is not valid JSON makes Newtonsoft throw, and this method does not catch that
            // exception.
            ComObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            BindCard if1_in = new BindCard();
            string msg = string.Empty;

            if (ComObj == null)
            {
                errInfoMsg = "非法请求：缺少必要参数";
            }

            // Unlike the other handlers, this one parses no typed body. The signature is verified
            // against the envelope's raw data member as it was deserialized.
            if (errInfoMsg.Length == 0)
            {
                // CheckSign writes its own message through the out argument. On false, that
                // message is replaced by the fixed text. On true, the request goes on only if
                // CheckSign left errInfoMsg empty, because any text left there is still treated as
                // a failure below.
                bool ret = CrmPubUtils.CheckSign(ComObj.data, ComObj.timestamp, ComObj.sign, out errInfoMsg);
                if (ret == false)
                {
                    errInfoMsg = "签名失败";
                }
            }
            
            // Every rejection in this file is built with code 2, whichever check produced the
            // message.
            if (errInfoMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }
            
            // The processor receives the whole envelope and fills appInterfaceRet through its out
            // parameter.
            WeChatBuyCouponProc.WeChatGetPayNo(out appInterfaceRet, ComObj);
            // Json_ToShortDateString turns the result object into text, and every "\r\n" pair is
            // removed so the reply has no Windows line breaks. A lone "\n" is left as it is.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterfaceRet).Replace("\r\n", "");
        }

        /// <summary>
        /// 根据openid及手机号获取会员卡
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetCardListByUserInfo(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            BravaLia.Crm.AppServer.CrmAppInterface appInterfaceRet = new CrmAppInterface();

            string errInfoMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errInfoMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }

           AppHtml5Interface ComObj = new AppHtml5Interface();
            ComObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            BravaLia.Crm.AppServer.GetCardListByUserInfo_Param dataBody = null;

            // The data member is turned back into text with ToString and parsed a second time into
            // the typed parameter class. A missing data member, or a null envelope, leaves
            // dataBody null.
            if (ComObj != null && ComObj.data != null)
            {
                dataBody = JsonConvert.DeserializeObject<BravaLia.Crm.AppServer.GetCardListByUserInfo_Param>(ComObj.data.ToString());
            }

            // Every later check is guarded by errInfoMsg.Length == 0, so the first failure wins.
            // Checks that dereference dataBody never run once it is null. Example: with data
            // absent, the signature and mobile checks are skipped and the reply carries only the
            // "data" message.
            if (errInfoMsg.Length == 0 && (dataBody == null))
            {
                errInfoMsg = "非法请求：缺少必要参数data";
            }          

            if (errInfoMsg.Length == 0)
            {
                // Here the typed body, not the raw data member, is what the signature is checked
                // against, together with the envelope's timestamp and sign.
                bool ret = CrmPubUtils.CheckSign(dataBody, ComObj.timestamp, ComObj.sign, out errInfoMsg);
                if (ret == false)
                {
                    errInfoMsg = "签名失败";
                }
            }

            // Only emptiness of mobile is tested in this handler; its format is not checked.
            if (errInfoMsg.Length == 0 && (dataBody.mobile == null || dataBody.mobile.Length == 0))
            {
                errInfoMsg = "非法请求：缺少必要参数 手机号";
            }

            if (errInfoMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }
            
            // Both the typed body and the envelope go to the processor, which fills
            // appInterfaceRet.
            WeChatBindCardProc.WeChatGetCardListByUserInfo(out appInterfaceRet, dataBody, ComObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterfaceRet).Replace("\r\n", "");

        }

        /// <summary>
        /// 绑定会员卡
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerBindCard(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            BravaLia.Crm.AppServer.CrmAppInterface appInterfaceRet = new CrmAppInterface();

            string errInfoMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errInfoMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }

           AppHtml5Interface ComObj = new AppHtml5Interface();
            ComObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            BravaLia.Crm.AppServer.WeChatBindCard dataBody = null;

            if (ComObj != null && ComObj.data != null)
            {
                // Same two-step parse as the other handlers: the envelope first, then its data
                // member into the bind-card body.
                dataBody = JsonConvert.DeserializeObject<BravaLia.Crm.AppServer.WeChatBindCard>(ComObj.data.ToString());
            }

            if (errInfoMsg.Length == 0 && (dataBody == null))
            {
                errInfoMsg = "非法请求：缺少必要参数data";
            }

            if (errInfoMsg.Length == 0)
            {
                // Unlike the others, this handler computes the expected signature itself with
                // GetSign over the body and the whole envelope, then compares strings instead of
                // calling CheckSign.
                string strSign = CrmPubUtils.GetSign(dataBody,ComObj);

                // A missing sign fails outright. Equals is an ordinal, case-sensitive comparison,
                // so a value that differs only in letter case is rejected.
                if (ComObj.sign == null || ComObj.sign.Equals(strSign) == false)
                {
                    errInfoMsg = "数字签名失败";
                }

            }

            if (errInfoMsg.Length == 0 && (dataBody.mobile == null || dataBody.mobile.Length == 0))
            {
                errInfoMsg = "非法请求：缺少必要参数 手机号";
            }

            // string.IsNullOrEmpty gives the same result as the explicit null-or-zero-length test
            // used for mobile just above.
            if (errInfoMsg.Length == 0 && string.IsNullOrEmpty(dataBody.openid))
            {
                errInfoMsg = "非法请求：缺少必要参数 openid";
            }

            if (errInfoMsg.Length == 0 && string.IsNullOrEmpty(dataBody.unionid))
            {
                errInfoMsg = "非法请求：缺少必要参数 unionid";
            }

            //给外层的openid和unionid赋值，方便统一处理
            if (errInfoMsg.Length == 0)
            {
                // The processor receives ComObj as well as dataBody, so these assignments make the
                // body's identifiers visible through the envelope. They overwrite whatever openid
                // and unionid the envelope itself carried.
                ComObj.openid = dataBody.openid;
                ComObj.unionid = dataBody.unionid;
            }

            //校验绑卡入参
            BindCard if1_in = new BindCard();
            string msg = string.Empty;

            // This block runs whenever a body was parsed, even after an earlier failure, and a
            // failing Check_BindCard_In replaces the earlier message with its own. Example: a
            // request with a failed signature, an envelope carrying a unionid and a ten-digit
            // mobile gets "手机号不符合规则" rather than the signature message.
            if (dataBody != null)
            {
                // vipNo is copied into cardno, but Check_BindCard_In never examines cardno, so an
                // empty card number is not caught here.
                if1_in.cardno = dataBody.vipNo;
                // The openid slot of BindCard is filled from ComObj.unionid, so Check_BindCard_In
                // tests that unionid is present. If an earlier check failed, the assignment above was skipped
                // and this value comes straight from the request envelope.
                if1_in.openid = ComObj.unionid;
                if1_in.phone = dataBody.mobile;
                bool flag = Check_BindCard_In(out msg, if1_in);

                if (flag == false)
                {
                    errInfoMsg = msg;
                }
            }

            if (errInfoMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }
            
            // The body carries vipNo and mobile to the processor; the envelope now also carries
            // the body's openid and unionid.
            WeChatBindCardProc.WeChatBindCard(out appInterfaceRet, dataBody, ComObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterfaceRet).Replace("\r\n", "");

        }

        /// <summary>
        /// 解绑会员卡
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerUnBindCard(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            BravaLia.Crm.AppServer.CrmAppInterface appInterfaceRet = new CrmAppInterface();
            string errInfoMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errInfoMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }

            AppHtml5Interface ComObj = new AppHtml5Interface();

            ComObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatServerUnBindCard_Param dataBody = null;
            if (ComObj != null && ComObj.data != null)
            {
                // The unbind body is parsed from the data member the same way; a null result turns
                // into the "data" message below.
                dataBody = JsonConvert.DeserializeObject<WeChatServerUnBindCard_Param>(ComObj.data.ToString());
            }

            if (errInfoMsg.Length == 0 && (dataBody == null))
            {
                errInfoMsg = "非法请求：缺少必要参数data";
            }

            if (errInfoMsg.Length == 0)
            {
                bool ret = CrmPubUtils.CheckSign(dataBody, ComObj.timestamp, ComObj.sign, out errInfoMsg);
                if (ret == false)
                {
                    errInfoMsg = "签名失败";
                }
            }

            // procType must be strictly greater than zero; 0 and negative values are rejected. No
            // other body field is checked before the processor runs.
            if (errInfoMsg.Length == 0 && !(dataBody.procType > 0))
            {
                errInfoMsg = "非法请求：处理类型不正确";
            }

            if (errInfoMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }
          
            // Unbinding is handed to the same WeChatBindCardProc class that handles binding. The
            // envelope passes through without its openid or unionid being copied from the body.
            WeChatBindCardProc.WeChatUnBindCard(out appInterfaceRet, dataBody, ComObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterfaceRet).Replace("\r\n", "");

        }

        /// <summary>
        /// 更换会员卡
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerChangeCardBySamePhone(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            BravaLia.Crm.AppServer.CrmAppInterface appInterfaceRet = new CrmAppInterface();
            string errInfoMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errInfoMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }

            AppHtml5Interface ComObj = new AppHtml5Interface();

            ComObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatChangeCardBySamePhone_Param dataBody = null;
            if (ComObj != null && ComObj.data != null)
            {
                dataBody = JsonConvert.DeserializeObject<WeChatChangeCardBySamePhone_Param>(ComObj.data.ToString());
            }

            if (errInfoMsg.Length == 0 && (dataBody == null))
            {
                errInfoMsg = "非法请求：缺少必要参数data";
            }

            if (errInfoMsg.Length == 0)
            {
                bool ret = CrmPubUtils.CheckSign(dataBody, ComObj.timestamp, ComObj.sign, out errInfoMsg);
                if (ret == false)
                {
                    errInfoMsg = "签名失败";
                }
            }

            // newVipId must be strictly positive. A value of 0 or below is treated as a missing
            // target card.
            if (errInfoMsg.Length == 0 && !(dataBody.newVipId > 0))
            {
                errInfoMsg = "非法请求：缺少目标会员卡";
            }

            if (errInfoMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }

            // Only the signature and newVipId are validated before the change-card processor
            // receives the body and envelope.
            WeChatBindCardProc.WeChatChangeCardBySamePhone(out appInterfaceRet, dataBody, ComObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterfaceRet).Replace("\r\n", "");
        }

        /// <summary>
        /// 校验绑定会员卡入参
        /// </summary>
        /// <param name="if1_in"></param>
        /// <returns></returns>
        public static bool Check_BindCard_In(out string msg, BindCard if1_in)
        {
            // The checks run in a fixed order and return at the first failure. An empty openid is
            // therefore reported even when the phone is also bad. A true result always leaves msg
            // empty.
            msg = string.Empty;
            // The empty then-branch means a non-empty openid just falls through to the phone
            // checks.
            if (!WeChatDecideIsNull(if1_in.openid))
            {
            }
            else
            {
                msg = "微信号不能为空！";
                return false;
            }
            if (!WeChatDecideIsNull(if1_in.phone))
            {
                // The phone is tested only after it is known to be non-empty, so
                // WeChatDecideIsTelePhone is never given null from here. Its Trim means "
                // 12345678901" passes, although the caller's copy keeps the leading space.
                if (!WeChatDecideIsTelePhone(if1_in.phone))
                {
                    msg = "手机号不符合规则";
                    return false;
                }
            }
            else
            {
                msg = "手机号不能为空";

                return false;
            }
          
            return true;
        }

        /// <summary>
        /// 判断是否为空
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static bool WeChatDecideIsNull(string input)
        {
            // IsNullOrEmpty does not trim. A whitespace-only string therefore counts as present: "
            // " passes as an openid, but as a phone it is trimmed to empty and then fails the
            // pattern.
            return string.IsNullOrEmpty(input);
        }

        /// <summary>
        /// 是否是有效的身份证号
        /// </summary>
        /// <param name="strInput"></param>
        /// <returns></returns>
        public static bool WeChatDecideIsIDCard(string strInput)
        {
            // Trim on a null argument throws NullReferenceException, so callers must pass a
            // non-null string.
            string inputStr = strInput.Trim();
            // Length after trimming picks the pattern. Exactly 15 characters uses the short form,
            // and any other length goes to the 18-character pattern, which fails unless the length
            // is 18.
            if (inputStr.Length == 15)
            {
                // Short form: a non-zero digit and seven more digits, a two-digit month, a
                // two-digit day, two digits and a final digit or x/X, which is 8+2+2+2+1 = 15
                // characters.
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"^[1-9]\d{7}((0\d)|(1[0-2]))(([0|1|2]\d)|3[0-1])\d{2}[xX\d]$");
                System.Text.RegularExpressions.Match m = r.Match(inputStr);
                return m.Success;
            }
            else
            {
                // Long form: six digits with a non-zero first, a four-digit year with a non-zero
                // first digit, then month, day, three digits and a final digit or x/X, which is
                // 6+4+2+2+3+1 = 18. Only the shape is matched; no check digit is computed.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^[1-9]\d{5}[1-9]\d{3}((0\d)|(1[0-2]))(([0|1|2]\d)|3[0-1])\d{3}[xX\d]$");
                System.Text.RegularExpressions.Match m = regex.Match(inputStr);
                return m.Success;
            }
        }

        /// <summary>
        /// 检测是否符合电话号码
        /// </summary>
        /// <param name="strInput"></param>
        /// <returns></returns>
        public static bool WeChatDecideIsTelePhone(string strInput)
        {
            // Trim on null throws, so callers check emptiness first. Leading and trailing
            // whitespace is ignored for the match.
            string inputStr = strInput.Trim();

            // The pattern requires exactly eleven digits with 1 first. "12345678901" matches,
            // while "1234567890" (ten digits) and "+8612345678901" do not. Without
            // RegexOptions.ECMAScript, \d also matches non-ASCII Unicode digits.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"^1\d{10}$");
            System.Text.RegularExpressions.Match m = r.Match(inputStr);
            return m.Success;
        }

        /// <summary>
        /// 微信用户办卡
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerOpenCard(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            BravaLia.Crm.AppServer.CrmAppInterface appInterfaceRet = new CrmAppInterface();
            string errInfoMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errInfoMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }

            AppHtml5Interface ComObj = new AppHtml5Interface();

            ComObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatOpenCard dataBody = null;
            if (ComObj != null && ComObj.data != null)
            {
                // The open-card body is parsed from the data member. The same WeChatOpenCard type
                // also serves the open-and-bind handler.
                dataBody = JsonConvert.DeserializeObject<WeChatOpenCard>(ComObj.data.ToString());
            }

            if (errInfoMsg.Length == 0 && (dataBody == null))
            {
                errInfoMsg = "非法请求：缺少必要参数data";
            }

            if (errInfoMsg.Length == 0)
            {
                bool ret = CrmPubUtils.CheckSign(dataBody, ComObj.timestamp, ComObj.sign, out errInfoMsg);
                if (ret == false)
                {
                    errInfoMsg = "签名失败";
                }
            }

            if (errInfoMsg.Length == 0 && (dataBody.mobile == null || dataBody.mobile.Length == 0))
            {
                errInfoMsg = "非法请求：缺少必要参数 手机号";
            }

            // Only openid is required at this step. unionid is left to Check_OpenCard_In, which
            // tests it through the envelope after the copy below.
            if (errInfoMsg.Length == 0 && string.IsNullOrEmpty(dataBody.openid))
            {
                errInfoMsg = "非法请求：缺少必要参数 openid";
            }

            if (errInfoMsg.Length == 0)
            {
                // The copy must happen before if0_in is filled, because if0_in.unionid is read
                // from ComObj. A body with an empty unionid therefore fails in Check_OpenCard_In.
                ComObj.openid = dataBody.openid;
                ComObj.unionid = dataBody.unionid;
                //开卡入参校验
                OpenCard if0_in = new OpenCard();
                string msg = string.Empty;
                // vipName is copied in, but Check_OpenCard_In never examines name, so an empty
                // name still passes.
                if0_in.name = dataBody.vipName;
                if0_in.unionid = ComObj.unionid;
                if0_in.phone = dataBody.mobile;
                // Any message from the open-card check becomes the reply. This call runs only when
                // every earlier check passed, so it cannot replace an earlier message.
                bool flag = Check_OpenCard_In(out msg, if0_in);

                if (flag == false)
                {
                    errInfoMsg = msg;
                }
            }

            if (errInfoMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }

            // The processor receives the body and an envelope whose openid and unionid now come
            // from the body.
            WeChatOpenCardProc.WeChatOpenCard(out appInterfaceRet, dataBody, ComObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterfaceRet).Replace("\r\n", "");
        }

        /// <summary>
        /// 办卡并绑卡服务接口
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerOpenAndBindCard(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            BravaLia.Crm.AppServer.CrmAppInterface appInterfaceRet = new CrmAppInterface();
            string errInfoMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errInfoMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }

            AppHtml5Interface ComObj = new AppHtml5Interface();

            ComObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatOpenCard dataBody = null;
            if (ComObj != null && ComObj.data != null)
            {
                // Parsing and validation here match WeChatServerOpenCard step for step. Only the
                // processor method called at the end differs.
                dataBody = JsonConvert.DeserializeObject<WeChatOpenCard>(ComObj.data.ToString());
            }

            if (errInfoMsg.Length == 0 && (dataBody == null))
            {
                errInfoMsg = "非法请求：缺少必要参数data";
            }

            if (errInfoMsg.Length == 0)
            {
                bool ret = CrmPubUtils.CheckSign(dataBody, ComObj.timestamp, ComObj.sign, out errInfoMsg);
                if (ret == false)
                {
                    errInfoMsg = "签名失败";
                }
            }

            if (errInfoMsg.Length == 0 && (dataBody.mobile == null || dataBody.mobile.Length == 0))
            {
                errInfoMsg = "非法请求：缺少必要参数 手机号";
            }

            if (errInfoMsg.Length == 0 && string.IsNullOrEmpty(dataBody.openid))
            {
                errInfoMsg = "非法请求：缺少必要参数 openid";
            }

            if (errInfoMsg.Length == 0)
            {
                ComObj.openid = dataBody.openid;
                ComObj.unionid = dataBody.unionid;
                //开卡入参校验
                OpenCard if0_in = new OpenCard();
                string msg = string.Empty;
                if0_in.name = dataBody.vipName;
                if0_in.unionid = ComObj.unionid;
                if0_in.phone = dataBody.mobile;
                bool flag = Check_OpenCard_In(out msg, if0_in);

                if (flag == false)
                {
                    errInfoMsg = msg;
                }
            }

            if (errInfoMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }

            // WeChatOpenAndBindCard receives the same validated body and envelope that the
            // open-only handler would pass to WeChatOpenCard.
            WeChatOpenCardProc.WeChatOpenAndBindCard(out appInterfaceRet, dataBody, ComObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterfaceRet).Replace("\r\n", "");
        }

        /// <summary>
        /// 校验开卡入参
        /// </summary>
        /// <param name="if1_in"></param>
        /// <returns></returns>
        public static bool Check_OpenCard_In(out string msg, OpenCard if1_in)
        {
            // The order and messages match Check_BindCard_In, but unionid is tested in place of
            // openid. Example: a body with an openid and an empty unionid passes every earlier
            // check in the open-card handlers and stops here with "微信号不能为空！".
            msg = string.Empty;
            if (!WeChatDecideIsNull(if1_in.unionid))
            {
            }
            else
            {
                msg = "微信号不能为空！";
                return false;
            }
            // An empty phone is reported as missing, and a non-empty one must match the
            // eleven-digit pattern after trimming.
            if (!WeChatDecideIsNull(if1_in.phone))
            {
                if (!WeChatDecideIsTelePhone(if1_in.phone))
                {
                    msg = "手机号不符合规则";
                    return false;
                }
            }
            else
            {
                msg = "手机号不能为空";

                return false;
            }

            return true;
        }

        /// <summary>
        /// 发送绑卡验证码
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSendVerifycode(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            BravaLia.Crm.AppServer.CrmAppInterface appInterfaceRet = new CrmAppInterface();
            string errInfoMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errInfoMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }

            AppHtml5Interface ComObj = new AppHtml5Interface();

            ComObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSendVerifyCode dataBody = null;
            if (ComObj != null && ComObj.data != null)
            {
                // The verification-code body is parsed from the data member, and the two sibling
                // handlers below use the same type.
                dataBody = JsonConvert.DeserializeObject<WeChatSendVerifyCode>(ComObj.data.ToString());
            }

            if (errInfoMsg.Length == 0 && (dataBody == null))
            {
                errInfoMsg = "非法请求：缺少必要参数data";
            }

            if (errInfoMsg.Length == 0)
            {
                bool ret = CrmPubUtils.CheckSign(dataBody, ComObj.timestamp, ComObj.sign, out errInfoMsg);
                if (ret == false)
                {
                    errInfoMsg = "签名失败";
                }
            }

            if (errInfoMsg.Length == 0 && (dataBody.mobile == null || dataBody.mobile.Length == 0))
            {
                errInfoMsg = "非法请求：缺少必要参数 手机号";
            }

            if (errInfoMsg.Length == 0 && (dataBody.openid == null || dataBody.openid.Length == 0))
            {
                errInfoMsg = "非法请求：缺少必要参数 openid";
            }

            if (errInfoMsg.Length == 0 && (dataBody.unionid == null || dataBody.unionid.Length == 0))
            {
                errInfoMsg = "非法请求：缺少必要参数 unionid";
            }

            // Only negative sendType values are rejected; 0 and any positive value pass.
            if (errInfoMsg.Length == 0 && dataBody.sendType < 0)
            {
                errInfoMsg = "非法请求：缺少必要参数 发送类型";
            }

           

            string msg = string.Empty;
         
            // This block runs even after an earlier failure and overwrites errInfoMsg when the
            // mobile is empty or badly formed. Example: a failed signature with mobile "123" is
            // answered with "手机号不符合规则" rather than the signature message.
            if (dataBody != null)
            {
                if (!WeChatDecideIsNull(dataBody.mobile))
                {
                    if (!WeChatDecideIsTelePhone(dataBody.mobile))
                    {
                        errInfoMsg = "手机号不符合规则";
                    }
                }
                else
                {
                    errInfoMsg = "手机号不能为空";
                }
            }

            if (errInfoMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }
            
            // Unlike the bind and open-card handlers, this one does not copy openid or unionid
            // from the body onto the envelope before calling the processor.
            WeChatOpenCardProc.WeChatSendVerifycode(out appInterfaceRet, dataBody, ComObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterfaceRet).Replace("\r\n", "");
        }

        /// <summary>
        /// 发送支付宝验证码
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSendVerifycodeAL(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            BravaLia.Crm.AppServer.CrmAppInterface appInterfaceRet = new CrmAppInterface();
            string errInfoMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errInfoMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }

            AppHtml5Interface ComObj = new AppHtml5Interface();

            ComObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSendVerifyCode dataBody = null;
            if (ComObj != null && ComObj.data != null)
            {
                // Parsing and validation repeat WeChatServerSendVerifycode exactly, including the
                // overwrite of any earlier message by the mobile-format check.
                dataBody = JsonConvert.DeserializeObject<WeChatSendVerifyCode>(ComObj.data.ToString());
            }

            if (errInfoMsg.Length == 0 && (dataBody == null))
            {
                errInfoMsg = "非法请求：缺少必要参数data";
            }

            if (errInfoMsg.Length == 0)
            {
                bool ret = CrmPubUtils.CheckSign(dataBody, ComObj.timestamp, ComObj.sign, out errInfoMsg);
                if (ret == false)
                {
                    errInfoMsg = "签名失败";
                }
            }

            if (errInfoMsg.Length == 0 && (dataBody.mobile == null || dataBody.mobile.Length == 0))
            {
                errInfoMsg = "非法请求：缺少必要参数 手机号";
            }

            if (errInfoMsg.Length == 0 && (dataBody.openid == null || dataBody.openid.Length == 0))
            {
                errInfoMsg = "非法请求：缺少必要参数 openid";
            }

            if (errInfoMsg.Length == 0 && (dataBody.unionid == null || dataBody.unionid.Length == 0))
            {
                errInfoMsg = "非法请求：缺少必要参数 unionid";
            }

            if (errInfoMsg.Length == 0 && dataBody.sendType < 0)
            {
                errInfoMsg = "非法请求：缺少必要参数 发送类型";
            }



            string msg = string.Empty;

            if (dataBody != null)
            {
                if (!WeChatDecideIsNull(dataBody.mobile))
                {
                    if (!WeChatDecideIsTelePhone(dataBody.mobile))
                    {
                        errInfoMsg = "手机号不符合规则";
                    }
                }
                else
                {
                    errInfoMsg = "手机号不能为空";
                }
            }

            if (errInfoMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }

            // The same WeChatOpenCardProc.WeChatSendVerifycode call handles this request, with the
            // same body and envelope the WeChat-named handler would pass.
            WeChatOpenCardProc.WeChatSendVerifycode(out appInterfaceRet, dataBody, ComObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterfaceRet).Replace("\r\n", "");
        }

        /// <summary>
        /// 发送支付宝验证码
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSendVerifycodeZM(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            BravaLia.Crm.AppServer.CrmAppInterface appInterfaceRet = new CrmAppInterface();
            string errInfoMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errInfoMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }

            AppHtml5Interface ComObj = new AppHtml5Interface();

            ComObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSendVerifyCode dataBody = null;
            if (ComObj != null && ComObj.data != null)
            {
                // This third variant shares the body type and every validation step with the two
                // handlers above.
                dataBody = JsonConvert.DeserializeObject<WeChatSendVerifyCode>(ComObj.data.ToString());
            }

            if (errInfoMsg.Length == 0 && (dataBody == null))
            {
                errInfoMsg = "非法请求：缺少必要参数data";
            }

            if (errInfoMsg.Length == 0)
            {
                bool ret = CrmPubUtils.CheckSign(dataBody, ComObj.timestamp, ComObj.sign, out errInfoMsg);
                if (ret == false)
                {
                    errInfoMsg = "签名失败";
                }
            }

            if (errInfoMsg.Length == 0 && (dataBody.mobile == null || dataBody.mobile.Length == 0))
            {
                errInfoMsg = "非法请求：缺少必要参数 手机号";
            }

            if (errInfoMsg.Length == 0 && (dataBody.openid == null || dataBody.openid.Length == 0))
            {
                errInfoMsg = "非法请求：缺少必要参数 openid";
            }

            if (errInfoMsg.Length == 0 && (dataBody.unionid == null || dataBody.unionid.Length == 0))
            {
                errInfoMsg = "非法请求：缺少必要参数 unionid";
            }

            if (errInfoMsg.Length == 0 && dataBody.sendType < 0)
            {
                errInfoMsg = "非法请求：缺少必要参数 发送类型";
            }



            string msg = string.Empty;

            if (dataBody != null)
            {
                if (!WeChatDecideIsNull(dataBody.mobile))
                {
                    if (!WeChatDecideIsTelePhone(dataBody.mobile))
                    {
                        errInfoMsg = "手机号不符合规则";
                    }
                }
                else
                {
                    errInfoMsg = "手机号不能为空";
                }
            }

            if (errInfoMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }
            
            // Only the processor differs from the two sibling handlers: WeChatZMProc receives the
            // validated body and envelope.
            WeChatZMProc.WeChatSendVerifycodeZM(out appInterfaceRet, dataBody, ComObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterfaceRet).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取微导航
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetNavigation(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface appInterfaceRet = new CrmAppInterface();
            string errInfoMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errInfoMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }

            AppHtml5Interface ComObj = new AppHtml5Interface();
            ComObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetNavagation dataBody = null;
            if (ComObj != null && ComObj.data != null)
            {
                // The navigation body is parsed from the data member; no identifiers are copied
                // onto the envelope in this handler.
                dataBody = JsonConvert.DeserializeObject<WeChatGetNavagation>(ComObj.data.ToString());
            }

            if (errInfoMsg.Length == 0 && (dataBody == null))
            {
                errInfoMsg = "非法请求：缺少必要参数data";
            }

            if (errInfoMsg.Length == 0)
            {
                bool ret = CrmPubUtils.CheckSign(dataBody, ComObj.timestamp, ComObj.sign, out errInfoMsg);
                if (ret == false)
                {
                    errInfoMsg = "签名失败";
                }
            }

            // Only negative homeType values are rejected, so 0 passes. No other body field is
            // checked before the processor runs.
            if (errInfoMsg.Length == 0 && dataBody.homeType < 0)
            {
                errInfoMsg = "非法请求：缺少必要参数 首页类型";
            }

            string msg = string.Empty;
            if (errInfoMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }

            // The processor fills appInterfaceRet, which is then serialized exactly as in the card
            // handlers.
            WeChatNavagationProc.WeChatGetNavigation(out appInterfaceRet, dataBody, ComObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterfaceRet).Replace("\r\n", "");

        }

        /// <summary>
        /// 获取微导航详情
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetNavDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface appInterfaceRet = new CrmAppInterface();
            string errInfoMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errInfoMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }

            AppHtml5Interface ComObj = new AppHtml5Interface();
            ComObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetNavDetail dataBody = null;
            if (ComObj != null && ComObj.data != null)
            {
                // Validation matches WeChatServerGetNavigation: parse, signature, then a
                // non-negative homeType.
                dataBody = JsonConvert.DeserializeObject<WeChatGetNavDetail>(ComObj.data.ToString());
            }

            if (errInfoMsg.Length == 0 && (dataBody == null))
            {
                errInfoMsg = "非法请求：缺少必要参数data";
            }

            if (errInfoMsg.Length == 0)
            {
                bool ret = CrmPubUtils.CheckSign(dataBody, ComObj.timestamp, ComObj.sign, out errInfoMsg);
                if (ret == false)
                {
                    errInfoMsg = "签名失败";
                }
            }

            if (errInfoMsg.Length == 0 && dataBody.homeType < 0)
            {
                errInfoMsg = "非法请求：缺少必要参数 首页类型";
            }

            string msg = string.Empty;
            if (errInfoMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }

            // Only the processor method differs from the navigation handler.
            WeChatNavagationProc.WeChatGetNavDetail(out appInterfaceRet, dataBody, ComObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterfaceRet).Replace("\r\n", "");

        }

        /// <summary>
        /// 根据编号获取webFrame
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetWebFrameNode(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface appInterfaceRet = new CrmAppInterface();
            string errInfoMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errInfoMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }

            AppHtml5Interface ComObj = new AppHtml5Interface();
            ComObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetWebFrame_P dataBody = null;
            if (ComObj != null && ComObj.data != null)
            {
                // The web-frame body is parsed from the data member in the same two-step way.
                dataBody = JsonConvert.DeserializeObject<WeChatGetWebFrame_P>(ComObj.data.ToString());
            }

            if (errInfoMsg.Length == 0 && (dataBody == null))
            {
                errInfoMsg = "非法请求：缺少必要参数data";
            }

            if (errInfoMsg.Length == 0)
            {
                bool ret = CrmPubUtils.CheckSign(dataBody, ComObj.timestamp, ComObj.sign, out errInfoMsg);
                if (ret == false)
                {
                    errInfoMsg = "签名失败";
                }
            }

            // Only the emptiness of code is tested. A whitespace-only code passes, because
            // IsNullOrEmpty does not trim.
            if (errInfoMsg.Length == 0 && string.IsNullOrEmpty(dataBody.code))
            {
                errInfoMsg = "非法请求：缺少必要参数 首页类型";
            }

            string msg = string.Empty;
            if (errInfoMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errInfoMsg);
                return;
            }

            // The validated body and envelope go to WeChatWebFrameProc, and its result is
            // serialized with "\r\n" pairs removed, as in every handler here.
            WeChatWebFrameProc.WeChatGetWebFrameNodeInfo(out appInterfaceRet, dataBody, ComObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterfaceRet).Replace("\r\n", "");

        }
    }
}
