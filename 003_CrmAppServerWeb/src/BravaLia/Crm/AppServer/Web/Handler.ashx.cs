/*
 * Handles member-facing request types for a partial HTTP handler: binding, unbinding and switching
 * cards, opening cards, sending verification codes, fetching navigation, page frame nodes and
 * member card data. Most handlers follow the same path. The JSON request text is parsed into an
 * AppHtml5Interface envelope, and the envelope's data field is parsed a second time into a
 * parameter type specific to that operation. A chain of checks then runs, each only while the
 * local message variable is still empty. If the message is still empty at the end, a Proc class
 * fills a CrmAppInterface, which is serialized into respJsonStr; otherwise SpellFailJson builds
 * the failure reply. The four member-info handlers at the end skip the payload and signature steps
 * and pass the envelope on with a fixed integer.
 */
using System;
using System.Web;
using System.Web.SessionState;
using Newtonsoft.Json;

namespace BravaLia.Crm.AppServer.Web
{
    public partial class WXHandler : IHttpHandler
    {
        /// <summary>
        /// 会员绑定
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerBindCard(string reqJsonStr, out string respJsonStr)
        {
            // respJsonStr is an out parameter, so it must be definitely assigned on every path;
            // setting it first keeps that true whichever branch returns.
            respJsonStr = string.Empty;
            // This instance is overwritten by the out argument of
            // WeChatBindCardProc.WeChatBindCard before it is ever read.
            CrmAppInterface respInf = new CrmAppInterface();
            // data serves as both the error text and the pass/fail flag. Every later check runs
            // only while it is empty, and a non-empty value at the end sends the failure reply
            // instead of running the business call.
            string data = string.Empty;

            // A null or empty body fails at once, before any JSON parsing is tried.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                data = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, data);
                return;
            }

            AppHtml5Interface html5 = new AppHtml5Interface();
            // DeserializeObject returns null for the JSON literal null and throws on malformed
            // text. Nothing here catches that exception, so it propagates out of this method. The
            // instance created on the previous line is discarded.
            html5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            /****** 参数处理及权限判断 *******/
            WeChatBindCard bindCard = null;
            if (html5 != null && html5.data != null)
            {
                // html5.data is turned back into text and parsed again, so only the members of
                // WeChatBindCard are read from the payload.
                bindCard = (WeChatBindCard)JsonConvert.DeserializeObject<WeChatBindCard>(html5.data.ToString());
            }

            // A null envelope and a missing data field both end here, because bindCard then stays
            // null.
            if (data.Length == 0 && bindCard == null)
            {
                data = "非法请求：缺少必要参数data";
            }

            //verify token
            if (data.Length == 0)
            {
                // This handler does not call CheckSign like the others. It computes the expected
                // signature from bindCard and the envelope and compares it with html5.sign itself.
                // string.Equals is ordinal and case-sensitive, so a signature that differs only in
                // letter case fails.
                var signStr = CrmPubUtils.GetSign(bindCard, html5);
                if (html5.sign == null || !html5.sign.Equals(signStr))
                {
                    data = "数字签名失败";
                }
            }

            //非空验证
            if (data.Length == 0 && (bindCard.mobile == null || bindCard.mobile.Length == 0))
            {
                // The mobile, openid and unionid checks stop at the first missing field. A payload
                // lacking both mobile and openid reports only the mobile message.
                data = "非法请求：缺少必要参数 手机号";
            }

            if (data.Length == 0 && string.IsNullOrEmpty(bindCard.openid))
            {
                data = "非法请求：缺少必要参数 openid";
            }

            if (data.Length == 0 && string.IsNullOrEmpty(bindCard.unionid))
            {
                data = "非法请求：缺少必要参数 unionid";
            }

            if (data.Length == 0)
            {
                // The identifiers from the payload are copied into the envelope so that
                // WeChatBindCard, which receives html5 as well as bindCard, sees them there.
                html5.openid = bindCard.openid;
                html5.unionid = bindCard.unionid;
            }

            // This block tests bindCard rather than data, so it also runs after an earlier
            // failure. If Check_BindCard_In fails, its message replaces the earlier one; if it
            // passes, the earlier message is kept.
            if (bindCard != null)
            {
                BindCard bc = new BindCard();
                string strMsg = string.Empty;
                bc.cardno = bindCard.vipNo;
                // The check object's openid is filled from html5.unionid, so the first rule of
                // Check_BindCard_In actually tests the unionid. After the copy above, that is
                // bindCard.unionid; when an earlier check failed, the copy was skipped and the
                // envelope's own value is used.
                bc.openid = html5.unionid;
                // The phone must match the 11-character pattern in WeChatDecideIsTelePhone. For
                // example, "13800000000" passes and "2380000000" fails.
                bc.phone = bindCard.mobile;
                bool flsg = Check_BindCard_In(out strMsg, bc);
                if (!flsg)
                {
                    // strMsg carries the first rule that failed, so only one reason is ever
                    // reported.
                    data = strMsg;
                }
            }

            if (data.Length > 0)
            {
                respJsonStr = SpellFailJson(2, data);
            }
            else
            {
                //执行绑卡业务
                WeChatBindCardProc.WeChatBindCard(out respInf, bindCard, html5);
                // Json_ToShortDateString serializes the response object, and every CRLF pair is
                // then stripped from the resulting text.
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInf).Replace("\r\n", "");
            }
        }

        /// <summary>
        /// 会员解绑
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerUnBindCard(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInf = new CrmAppInterface();
            string data = string.Empty;

            // The same empty-body guard as binding; it returns before data is ever tested.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                data = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, data);
                return;
            }

            AppHtml5Interface html5 = new AppHtml5Interface();
            html5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            /****** 参数处理及权限判断 *******/
            WeChatServerUnBindCard_Param unbindCard = null;
            if (html5 != null && html5.data != null)
            {
                // The unbind payload needs no mobile, openid or unionid. Apart from the signature,
                // its only rule is the processing type below.
                unbindCard = (WeChatServerUnBindCard_Param)JsonConvert.DeserializeObject<WeChatServerUnBindCard_Param>(html5.data.ToString());
            }

            if (data.Length == 0 && unbindCard == null)
            {
                data = "非法请求：缺少必要参数data";
            }

            //verify token
            if (data.Length == 0)
            {
                // CheckSign takes the payload, the envelope timestamp and sign, and writes its own
                // message straight into data. On false, that message is replaced by the generic
                // text below. On true, the request continues only if CheckSign left data empty,
                // because every later step tests data.Length.
                bool flag = CrmPubUtils.CheckSign(unbindCard, html5.timestamp, html5.sign, out data);
                if (!flag)
                {
                    data = "签名失败";
                }
            }

            // Written as !(procType > 0), so zero and every negative value are rejected. For
            // example, 0 fails and 1 reaches WeChatUnBindCard.
            if (data.Length == 0 && !(unbindCard.procType > 0))
            {
                data = "非法请求：处理类型不正确";
            }

            if (data.Length > 0)
            {
                // Any message collected above, from the missing payload, the signature or the
                // processing type, is returned through the same failure builder.
                respJsonStr = SpellFailJson(2, data);
            }
            else
            {
                //执行解绑业务
                WeChatBindCardProc.WeChatUnBindCard(out respInf, unbindCard, html5);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInf).Replace("\r\n", "");
            }
        }

        /// <summary>
        /// 会员换号
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerChangeCardBySamePhone(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInf = new CrmAppInterface();
            string data = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                data = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, data);
                return;
            }

            AppHtml5Interface html5 = new AppHtml5Interface();
            html5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            /****** 参数处理及权限判断 *******/
            WeChatChangeCardBySamePhone_Param changeCard = null;
            if (html5 != null && html5.data != null)
            {
                // This handler validates only the signature and the target card id; it has no
                // mobile or identifier checks.
                changeCard = (WeChatChangeCardBySamePhone_Param)JsonConvert.DeserializeObject<WeChatChangeCardBySamePhone_Param>(html5.data.ToString());
            }

            if (data.Length == 0 && changeCard == null)
            {
                data = "非法请求：缺少必要参数data";
            }

            //verify token
            if (data.Length == 0)
            {
                // The out argument again writes into data, so a passing CheckSign must leave it
                // empty for the switch to proceed.
                bool flag = CrmPubUtils.CheckSign(changeCard, html5.timestamp, html5.sign, out data);
                if (!flag)
                {
                    data = "签名失败";
                }
            }

            // newVipId must be strictly positive: 0 and negative ids are refused, while 1 or more
            // goes on to WeChatChangeCardBySamePhone.
            if (data.Length == 0 && !(changeCard.newVipId > 0))
            {
                data = "非法请求：缺少目标会员卡";
            }

            if (data.Length > 0)
            {
                respJsonStr = SpellFailJson(2, data);
            }
            else
            {
                //执行换号业务
                WeChatBindCardProc.WeChatChangeCardBySamePhone(out respInf, changeCard, html5);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInf).Replace("\r\n", "");
            }
        }







        /// <summary>
        /// 校验入参是否符合规则
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="if1_in"></param>
        /// <returns></returns>
        public static bool Check_BindCard_In(out string msg, BindCard if1_in)
        {
            // msg stays empty on success and holds the text of the first failing rule on failure.
            // The callers copy it into their reply message.
            msg = string.Empty;//输出参数 错误消息    

            // if1_in itself is not null-checked; both callers here pass a freshly built BindCard.
            // Because WeChatDecideIsNull uses IsNullOrEmpty, a whitespace-only identifier counts
            // as present.
            if (!WeChatDecideIsNull(if1_in.openid))
            {
                //通过验证
            }
            else
            {
                msg = "微信号不能为空！";
                return false;
            }

            // The rule order decides the message. A missing identifier wins over a bad phone; an
            // empty phone gives the "cannot be empty" text; a non-empty phone that fails the
            // pattern gives the "does not match" text.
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

            // This line is reached only when the identifier is present and the phone matches the
            // pattern.
            return true; //通过全部验证
        }

        /// <summary>
        /// 验证输入是否为空
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static bool WeChatDecideIsNull(String input)
        {
            // Returns true only for null or "". So "  " counts as supplied, and every rule built
            // on this helper accepts blank-but-nonempty input.
            return string.IsNullOrEmpty(input);
        }

        /// <summary>
        /// 是否为身份证
        /// </summary>
        /// <param name="strInput"></param>
        /// <returns></returns>
        public static bool WeChatDecideIsIDCard(String strInput)
        {
            // Trim throws NullReferenceException on a null argument, so callers must pass a
            // non-null string. Leading and trailing spaces are ignored.
            string str = strInput.Trim();
            // Length 15 selects the shorter pattern. Every other length falls to the 18-character
            // pattern, which is anchored at both ends, so a 16- or 17-character string fails.
            if (str.Length == 15)
            {
                // The 15-character layout is a non-zero digit plus seven digits (8), a month 00–12
                // (2), a two-digit day (2), two digits (2), and a final digit or x/X (1), which
                // sums to 15.
                System.Text.RegularExpressions.Regex objReg =
                    new System.Text.RegularExpressions.Regex("^[1-9]\\d{7}((0\\d)|(1[0-2]))(([0|1|2]\\d)|3[0-1])\\d{2}[xX\\d]$");

                System.Text.RegularExpressions.Match objMatch = objReg.Match(str);
                return objMatch.Success;
            }
            else
            {
                // The 18-character layout is six digits starting non-zero (6), a four-digit year
                // starting non-zero (4), a month (2), a day (2), three digits (3), and a final
                // digit or x/X (1), which sums to 18.
                System.Text.RegularExpressions.Regex objReg =
                    new System.Text.RegularExpressions.Regex("^[1-9]\\d{5}[1-9]\\d{3}((0\\d)|(1[0-2]))(([0|1|2]\\d)|3[0-1])\\d{3}[xX\\d]$");

                System.Text.RegularExpressions.Match objMatch = objReg.Match(str);
                return objMatch.Success;
            }
        }

        /// <summary>
        /// 是否为手机号
        /// </summary>
        /// <param name="strInput"></param>
        /// <returns></returns>
        public static bool WeChatDecideIsTelePhone(String strInput)
        {
            // Trimming first means " 13800000000 " is accepted. As above, a null argument throws.
            string str = strInput.Trim();
            // The pattern needs a leading 1 followed by exactly ten digits, eleven characters in
            // all. For example, "1380000000" (ten characters) and "+8613800000000" both fail.
            System.Text.RegularExpressions.Regex objReg =
                new System.Text.RegularExpressions.Regex("^1\\d{10}$");

            System.Text.RegularExpressions.Match objMatch = objReg.Match(str);
            return objMatch.Success;
        }



        #region 微会员开卡
        /// <summary>
        /// 开卡(发卡)
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerOpenCard(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInf = new CrmAppInterface();
            string data = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                data = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, data);
                return;
            }

            AppHtml5Interface html5 = new AppHtml5Interface();
            html5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            /****** 参数处理及权限判断 *******/
            WeChatOpenCard openCard = null;
            if (html5 != null && html5.data != null)
            {
                // Opening a card reads WeChatOpenCard, and the open-and-bind handler below reads
                // the same type.
                openCard = (WeChatOpenCard)JsonConvert.DeserializeObject<WeChatOpenCard>(html5.data.ToString());
            }

            if (data.Length == 0 && openCard == null)
            {
                data = "非法请求：缺少必要参数data";
            }

            //verify token
            if (data.Length == 0)
            {
                // CheckSign's out message lands directly in data, so a success that leaves text
                // there still blocks the card opening.
                bool flag = CrmPubUtils.CheckSign(openCard, html5.timestamp, html5.sign, out data);
                if (!flag)
                {
                    data = "签名失败";
                }
            }

            //非空验证
            if (data.Length == 0 && (openCard.mobile == null || openCard.mobile.Length == 0))
            {
                data = "非法请求：缺少必要参数 手机号";
            }

            // Only openid gets its own presence check here. The unionid is tested later, through
            // Check_OpenCard_In.
            if (data.Length == 0 && string.IsNullOrEmpty(openCard.openid))
            {
                data = "非法请求：缺少必要参数 openid";
            }

            // This handler, unlike binding, runs the rule check only while data is empty, so an
            // earlier message is never overwritten.
            if (data.Length == 0)
            {
                // Both ids are copied into the envelope before the check, so the rule below and
                // WeChatOpenCard read the same unionid.
                html5.openid = openCard.openid;
                html5.unionid = openCard.unionid;

                OpenCard oc = new OpenCard();
                string strMsg = string.Empty;
                oc.name = openCard.vipName;
                // oc.unionid is openCard.unionid after the copy above. A payload without a unionid
                // therefore fails here with the identifier message rather than the
                // missing-parameter text.
                oc.unionid = html5.unionid;
                oc.phone = openCard.mobile;
                // Check_OpenCard_In tests only the unionid and phone; the name copied into oc is
                // not one of its rules.
                bool flsg = Check_OpenCard_In(out strMsg, oc);
                if (!flsg)
                {
                    data = strMsg;
                }
            }

            if (data.Length > 0)
            {
                respJsonStr = SpellFailJson(2, data);
            }
            else
            {
                //执行开卡业务
                WeChatOpenCardProc.WeChatOpenCard(out respInf, openCard, html5);
                // respInf now holds whatever WeChatOpenCard returned through its out parameter.
                // Its serialized text becomes the reply.
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInf).Replace("\r\n", "");
            }
        }


        /// <summary>
        /// 开卡及绑定
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerOpenAndBindCard(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInf = new CrmAppInterface();
            string data = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                data = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, data);
                return;
            }

            AppHtml5Interface html5 = new AppHtml5Interface();
            html5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            /****** 参数处理及权限判断 *******/
            WeChatOpenCard openCard = null;
            if (html5 != null && html5.data != null)
            {
                // The validation is identical to WeChatServerOpenCard, including the unionid rule
                // through Check_OpenCard_In. Only the final call differs: it goes to
                // WeChatOpenAndBindCard.
                openCard = (WeChatOpenCard)JsonConvert.DeserializeObject<WeChatOpenCard>(html5.data.ToString());
            }

            if (data.Length == 0 && openCard == null)
            {
                data = "非法请求：缺少必要参数data";
            }

            //verify token
            if (data.Length == 0)
            {
                // As in the other CheckSign callers, the out message is written into data, and
                // false replaces it with the generic signature text.
                bool flag = CrmPubUtils.CheckSign(openCard, html5.timestamp, html5.sign, out data);
                if (!flag)
                {
                    data = "签名失败";
                }
            }

            //非空验证
            if (data.Length == 0 && (openCard.mobile == null || openCard.mobile.Length == 0))
            {
                data = "非法请求：缺少必要参数 手机号";
            }

            // Again only openid has a direct check; a missing unionid is caught by
            // Check_OpenCard_In below.
            if (data.Length == 0 && string.IsNullOrEmpty(openCard.openid))
            {
                data = "非法请求：缺少必要参数 openid";
            }


            if (data.Length == 0)
            {
                html5.openid = openCard.openid;
                html5.unionid = openCard.unionid;

                OpenCard oc = new OpenCard();
                string strMsg = string.Empty;
                oc.name = openCard.vipName;
                oc.unionid = html5.unionid;
                oc.phone = openCard.mobile;
                bool flsg = Check_OpenCard_In(out strMsg, oc);
                if (!flsg)
                {
                    data = strMsg;
                }
            }

            if (data.Length > 0)
            {
                respJsonStr = SpellFailJson(2, data);
            }
            else
            {
                //执行开卡并绑卡业务
                WeChatOpenCardProc.WeChatOpenAndBindCard(out respInf, openCard, html5);
                // Serialized the same way as the open-card reply, with CRLF pairs removed.
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInf).Replace("\r\n", "");
            }
        }

        /// <summary>
        /// 校验入参是否符合规则
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="if1_in"></param>
        /// <returns></returns>
        public static bool Check_OpenCard_In(out string msg, OpenCard if1_in)
        {
            // The contract is the same as Check_BindCard_In: empty msg and true on success, the
            // first failing rule's text and false otherwise.
            msg = string.Empty;//输出参数 错误消息    

            // This tests unionid, where Check_BindCard_In tests its openid field. Both report the
            // same identifier message.
            if (!WeChatDecideIsNull(if1_in.unionid))
            {
                //通过验证
            }
            else
            {
                msg = "微信号不能为空！";
                return false;
            }

            // An empty phone and a phone that fails the 11-character pattern get different
            // messages, as in the binding rules.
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


            return true; //通过全部验证
        }

        /// <summary>
        /// 发送动态验证码
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSendVerifycode(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInf = new CrmAppInterface();
            string data = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                data = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, data);
                return;
            }

            AppHtml5Interface html5 = new AppHtml5Interface();
            html5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            /****** 参数处理及权限判断 *******/
            WeChatSendVerifyCode sendVerifycode = null;
            if (html5 != null && html5.data != null)
            {
                // The three verification-code handlers share the payload type WeChatSendVerifyCode
                // and run identical checks.
                sendVerifycode = (WeChatSendVerifyCode)JsonConvert.DeserializeObject<WeChatSendVerifyCode>(html5.data.ToString());
            }

            if (data.Length == 0 && sendVerifycode == null)
            {
                data = "非法请求：缺少必要参数data";
            }

            //verify token
            if (data.Length == 0)
            {
                // The signature covers the payload object together with the envelope timestamp, as
                // CheckSign is called with both.
                bool flag = CrmPubUtils.CheckSign(sendVerifycode, html5.timestamp, html5.sign, out data);
                if (!flag)
                {
                    data = "签名失败";
                }
            }

            //非空验证
            if (data.Length == 0 && (sendVerifycode.mobile == null || sendVerifycode.mobile.Length == 0))
            {
                data = "非法请求：缺少必要参数 手机号";
            }

            if (data.Length == 0 && (sendVerifycode.openid == null || sendVerifycode.openid.Length == 0))
            {
                data = "非法请求：缺少必要参数 openid";
            }

            if (data.Length == 0 && (sendVerifycode.unionid == null || sendVerifycode.unionid.Length == 0))
            {
                data = "非法请求：缺少必要参数 unionid";
            }

            // Only a negative sendType is rejected. 0 passes, as does any positive value.
            if (data.Length == 0 && (sendVerifycode.sendType < 0))
            {
                data = "非法请求：缺少必要参数 发送类型";
            }

            string strMsg = string.Empty;
            // This block tests sendVerifycode rather than data, so it runs even after an earlier
            // failure and can replace that message. For example, a bad signature together with
            // mobile "123" is reported as "手机号不符合规则".
            if (sendVerifycode != null)
            {
                // An empty mobile was already caught above, but this branch then replaces that
                // text. So an empty mobile always ends with "手机号不能为空".
                if (!WeChatDecideIsNull(sendVerifycode.mobile))
                {
                    if (!WeChatDecideIsTelePhone(sendVerifycode.mobile))
                    {
                        data = "手机号不符合规则";
                    }
                }
                else
                {
                    data = "手机号不能为空";
                }
            }

            if (data.Length > 0)
            {
                respJsonStr = SpellFailJson(2, data);
            }
            else
            {
                //执行发送验证码业务
                WeChatOpenCardProc.WeChatSendVerifycode(out respInf, sendVerifycode, html5);
                // respInf comes from WeChatOpenCardProc.WeChatSendVerifycode, and its serialized
                // text is the reply.
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInf).Replace("\r\n", "");
            }
        }


        /// <summary>
        /// 发送动态验证码(AL专用)
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSendVerifycodeAL(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInf = new CrmAppInterface();
            string data = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                data = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, data);
                return;
            }

            AppHtml5Interface html5 = new AppHtml5Interface();
            html5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            /****** 参数处理及权限判断 *******/
            WeChatSendVerifyCode sendVerifycode = null;
            if (html5 != null && html5.data != null)
            {
                // This handler uses the same payload and checks as WeChatServerSendVerifycode;
                // only the procedure called at the end differs.
                sendVerifycode = (WeChatSendVerifyCode)JsonConvert.DeserializeObject<WeChatSendVerifyCode>(html5.data.ToString());
            }

            if (data.Length == 0 && sendVerifycode == null)
            {
                data = "非法请求：缺少必要参数data";
            }

            //verify token
            if (data.Length == 0)
            {
                bool flag = CrmPubUtils.CheckSign(sendVerifycode, html5.timestamp, html5.sign, out data);
                if (!flag)
                {
                    data = "签名失败";
                }
            }

            //非空验证
            if (data.Length == 0 && (sendVerifycode.mobile == null || sendVerifycode.mobile.Length == 0))
            {
                data = "非法请求：缺少必要参数 手机号";
            }

            if (data.Length == 0 && (sendVerifycode.openid == null || sendVerifycode.openid.Length == 0))
            {
                data = "非法请求：缺少必要参数 openid";
            }

            if (data.Length == 0 && (sendVerifycode.unionid == null || sendVerifycode.unionid.Length == 0))
            {
                data = "非法请求：缺少必要参数 unionid";
            }

            // Zero is accepted here as well; only negative send types fail.
            if (data.Length == 0 && (sendVerifycode.sendType < 0))
            {
                data = "非法请求：缺少必要参数 发送类型";
            }

            string strMsg = string.Empty;
            // As in the general handler, this mobile re-check runs whenever the payload was
            // parsed, and can overwrite an earlier message.
            if (sendVerifycode != null)
            {
                if (!WeChatDecideIsNull(sendVerifycode.mobile))
                {
                    if (!WeChatDecideIsTelePhone(sendVerifycode.mobile))
                    {
                        data = "手机号不符合规则";
                    }
                }
                else
                {
                    data = "手机号不能为空";
                }
            }

            if (data.Length > 0)
            {
                respJsonStr = SpellFailJson(2, data);
            }
            else
            {
                //执行发送验证码业务
                WeChatOpenCardProc.WeChatSendVerifycodeAL(out respInf, sendVerifycode, html5);
                // The reply is built from what WeChatOpenCardProc.WeChatSendVerifycodeAL returned.
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInf).Replace("\r\n", "");
            }
        }

        /// <summary>
        /// 发送动态验证码(ZM专用)
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSendVerifycodeZM(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInf = new CrmAppInterface();
            string data = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                data = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, data);
                return;
            }

            AppHtml5Interface html5 = new AppHtml5Interface();
            html5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            /****** 参数处理及权限判断 *******/
            WeChatSendVerifyCode sendVerifycode = null;
            if (html5 != null && html5.data != null)
            {
                // The checks are the same again, but the final call goes to a different class,
                // WeChatZMProc, not WeChatOpenCardProc.
                sendVerifycode = (WeChatSendVerifyCode)JsonConvert.DeserializeObject<WeChatSendVerifyCode>(html5.data.ToString());
            }

            if (data.Length == 0 && sendVerifycode == null)
            {
                data = "非法请求：缺少必要参数data";
            }

            //verify token
            if (data.Length == 0)
            {
                bool flag = CrmPubUtils.CheckSign(sendVerifycode, html5.timestamp, html5.sign, out data);
                if (!flag)
                {
                    data = "签名失败";
                }
            }

            //非空验证
            if (data.Length == 0 && (sendVerifycode.mobile == null || sendVerifycode.mobile.Length == 0))
            {
                data = "非法请求：缺少必要参数 手机号";
            }

            if (data.Length == 0 && (sendVerifycode.openid == null || sendVerifycode.openid.Length == 0))
            {
                data = "非法请求：缺少必要参数 openid";
            }

            if (data.Length == 0 && (sendVerifycode.unionid == null || sendVerifycode.unionid.Length == 0))
            {
                data = "非法请求：缺少必要参数 unionid";
            }

            // A negative sendType fails; 0 and positive values go on to the pattern check and then
            // to WeChatSendVerifycodeZM.
            if (data.Length == 0 && (sendVerifycode.sendType < 0))
            {
                data = "非法请求：缺少必要参数 发送类型";
            }

            string strMsg = string.Empty;
            // The mobile pattern runs last and independently of data, so its message takes
            // precedence whenever the mobile is bad.
            if (sendVerifycode != null)
            {
                if (!WeChatDecideIsNull(sendVerifycode.mobile))
                {
                    if (!WeChatDecideIsTelePhone(sendVerifycode.mobile))
                    {
                        data = "手机号不符合规则";
                    }
                }
                else
                {
                    data = "手机号不能为空";
                }
            }

            if (data.Length > 0)
            {
                respJsonStr = SpellFailJson(2, data);
            }
            else
            {
                //执行发送验证码业务
                WeChatZMProc.WeChatSendVerifycodeZM(out respInf, sendVerifycode, html5);
                // respInf is the out value of WeChatZMProc.WeChatSendVerifycodeZM.
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInf).Replace("\r\n", "");
            }
        }
        #endregion

        #region 导航
        /// <summary>
        /// 导航菜单
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetNavigation(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInf = new CrmAppInterface();
            string data = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                data = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, data);
                return;
            }

            AppHtml5Interface html5 = new AppHtml5Interface();
            html5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            /****** 参数处理及权限判断 *******/
            WeChatGetNavagation navagation = null;
            if (html5 != null && html5.data != null)
            {
                // The payload type name WeChatGetNavagation is used as spelled. Its only checked
                // field is homeType.
                navagation = (WeChatGetNavagation)JsonConvert.DeserializeObject<WeChatGetNavagation>(html5.data.ToString());
            }

            if (data.Length == 0 && navagation == null)
            {
                data = "非法请求：缺少必要参数data";
            }

            //verify token
            if (data.Length == 0)
            {
                bool flag = CrmPubUtils.CheckSign(navagation, html5.timestamp, html5.sign, out data);
                if (!flag)
                {
                    data = "签名失败";
                }
            }

            // Only a negative homeType is rejected. 0 is a valid value and reaches
            // WeChatGetNavigation.
            if (data.Length == 0 && (navagation.homeType < 0))
            {
                data = "非法请求：缺少必要参数 首页类型";
            }

            string strMsg = string.Empty;

            if (data.Length > 0)
            {
                respJsonStr = SpellFailJson(2, data);
            }
            else
            {
                //执行获取导航业务
                WeChatNavagationProc.WeChatGetNavigation(out respInf, navagation, html5);
                // The navigation result is serialized like every other reply here, with CRLF pairs
                // stripped.
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInf).Replace("\r\n", "");
            }
        }

        /// <summary>
        /// 导航详情
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetNavDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInf = new CrmAppInterface();
            string data = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                data = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, data);
                return;
            }

            AppHtml5Interface html5 = new AppHtml5Interface();
            html5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            /****** 参数处理及权限判断 *******/
            WeChatGetNavDetail navDetail = null;
            if (html5 != null && html5.data != null)
            {
                // The detail request has its own payload type, WeChatGetNavDetail, but the same
                // homeType rule as the menu request.
                navDetail = (WeChatGetNavDetail)JsonConvert.DeserializeObject<WeChatGetNavDetail>(html5.data.ToString());
            }

            if (data.Length == 0 && navDetail == null)
            {
                data = "非法请求：缺少必要参数data";
            }

            //verify token
            if (data.Length == 0)
            {
                bool flag = CrmPubUtils.CheckSign(navDetail, html5.timestamp, html5.sign, out data);
                if (!flag)
                {
                    data = "签名失败";
                }
            }

            // A negative homeType fails and 0 passes; no other payload field is validated before
            // WeChatGetNavDetail is called.
            if (data.Length == 0 && (navDetail.homeType < 0))
            {
                data = "非法请求：缺少必要参数 首页类型";
            }

            string strMsg = string.Empty;

            if (data.Length > 0)
            {
                respJsonStr = SpellFailJson(2, data);
            }
            else
            {
                //执行获取导航详情业务
                WeChatNavagationProc.WeChatGetNavDetail(out respInf, navDetail, html5);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInf).Replace("\r\n", "");
            }
        }
        #endregion

        #region 获取界面结点信息
        /// <summary>
        /// 获取对应inf编号的内容（根据单据编号查询接口类型信息）
        /// </summary>
        /// <param name="reqJsonStr">传入参数</param>
        /// <param name="respJsonStr">返回参数</param>
        private void WeChatServerGetWebFrameNode(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInf = new CrmAppInterface();
            string data = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                data = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, data);
                return;
            }

            AppHtml5Interface html5 = new AppHtml5Interface();
            html5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            /****** 参数处理及权限判断 *******/
            WeChatGetWebFrame_P frame_P_ = null;
            if (html5 != null && html5.data != null)
            {
                // All four frame handlers parse WeChatGetWebFrame_P and apply the same checks;
                // they differ only in which WeChatWebFrameProc method runs.
                frame_P_ = (WeChatGetWebFrame_P)JsonConvert.DeserializeObject<WeChatGetWebFrame_P>(html5.data.ToString());
            }

            if (data.Length == 0 && frame_P_ == null)
            {
                data = "非法请求：缺少必要参数data";
            }

            //verify token
            if (data.Length == 0)
            {
                bool flag = CrmPubUtils.CheckSign(frame_P_, html5.timestamp, html5.sign, out data);
                if (!flag)
                {
                    data = "签名失败";
                }
            }

            // code must be non-null and non-empty. A whitespace-only code passes, because
            // IsNullOrEmpty does not trim.
            if (data.Length == 0 && (string.IsNullOrEmpty(frame_P_.code)))
            {
                data = "非法请求：缺少必要参数 首页类型";
            }

            string strMsg = string.Empty;

            if (data.Length > 0)
            {
                respJsonStr = SpellFailJson(2, data);
            }
            else
            {
                //执行主表单身表查询
                WeChatWebFrameProc.WeChatGetWebFrameNodeInfo(out respInf, frame_P_, html5);
                // The reply holds the result of WeChatGetWebFrameNodeInfo.
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInf).Replace("\r\n", "");
            }
        }

        /// <summary>
        /// 获取对应inf编号的内容（根据单据编号查询接口类型信息）
        /// </summary>
        /// <param name="reqJsonStr">传入参数</param>
        /// <param name="respJsonStr">返回参数</param>
        private void WeChatServerGetWebFrameNodeMC(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInf = new CrmAppInterface();
            string data = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                data = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, data);
                return;
            }

            AppHtml5Interface html5 = new AppHtml5Interface();
            html5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            /****** 参数处理及权限判断 *******/
            WeChatGetWebFrame_P frame_P_ = null;
            if (html5 != null && html5.data != null)
            {
                frame_P_ = (WeChatGetWebFrame_P)JsonConvert.DeserializeObject<WeChatGetWebFrame_P>(html5.data.ToString());
            }

            if (data.Length == 0 && frame_P_ == null)
            {
                data = "非法请求：缺少必要参数data";
            }

            //verify token
            if (data.Length == 0)
            {
                bool flag = CrmPubUtils.CheckSign(frame_P_, html5.timestamp, html5.sign, out data);
                if (!flag)
                {
                    data = "签名失败";
                }
            }

            // Same rule as the other frame handlers: any non-empty code is accepted.
            if (data.Length == 0 && (string.IsNullOrEmpty(frame_P_.code)))
            {
                data = "非法请求：缺少必要参数 首页类型";
            }

            string strMsg = string.Empty;

            if (data.Length > 0)
            {
                respJsonStr = SpellFailJson(2, data);
            }
            else
            {
                //执行主表单身表查询
                WeChatWebFrameProc.WeChatGetWebFrameNodeInfoMC(out respInf, frame_P_, html5);
                // The reply holds the result of WeChatGetWebFrameNodeInfoMC.
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInf).Replace("\r\n", "");
            }
        }


        /// <summary>
        /// 获取对应inf编号的内容（根据单据编号查询接口类型信息）
        /// </summary>
        /// <param name="reqJsonStr">传入参数</param>
        /// <param name="respJsonStr">返回参数</param>
        private void WeChatServerGetWebFrameNodeChilds(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInf = new CrmAppInterface();
            string data = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                data = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, data);
                return;
            }

            AppHtml5Interface html5 = new AppHtml5Interface();
            html5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            /****** 参数处理及权限判断 *******/
            WeChatGetWebFrame_P frame_P_ = null;
            if (html5 != null && html5.data != null)
            {
                frame_P_ = (WeChatGetWebFrame_P)JsonConvert.DeserializeObject<WeChatGetWebFrame_P>(html5.data.ToString());
            }

            if (data.Length == 0 && frame_P_ == null)
            {
                data = "非法请求：缺少必要参数data";
            }

            //verify token
            if (data.Length == 0)
            {
                bool flag = CrmPubUtils.CheckSign(frame_P_, html5.timestamp, html5.sign, out data);
                if (!flag)
                {
                    data = "签名失败";
                }
            }

            // Same code rule; the request then goes to WeChatGetWebFrameChilds.
            if (data.Length == 0 && (string.IsNullOrEmpty(frame_P_.code)))
            {
                data = "非法请求：缺少必要参数 首页类型";
            }

            string strMsg = string.Empty;

            if (data.Length > 0)
            {
                respJsonStr = SpellFailJson(2, data);
            }
            else
            {
                //执行主表单身表查询
                WeChatWebFrameProc.WeChatGetWebFrameChilds(out respInf, frame_P_, html5);
                // Serialized with CRLF pairs removed, like the other frame replies.
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInf).Replace("\r\n", "");
            }
        }


        /// <summary>
        /// 获取对应inf编号的内容（根据单据编号查询接口类型信息）
        /// </summary>
        /// <param name="reqJsonStr">传入参数</param>
        /// <param name="respJsonStr">返回参数</param>
        private void WeChatServerGetWebFrameNodeChildsMC(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInf = new CrmAppInterface();
            string data = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                data = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, data);
                return;
            }

            AppHtml5Interface html5 = new AppHtml5Interface();
            html5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            /****** 参数处理及权限判断 *******/
            WeChatGetWebFrame_P frame_P_ = null;
            if (html5 != null && html5.data != null)
            {
                frame_P_ = (WeChatGetWebFrame_P)JsonConvert.DeserializeObject<WeChatGetWebFrame_P>(html5.data.ToString());
            }

            if (data.Length == 0 && frame_P_ == null)
            {
                data = "非法请求：缺少必要参数data";
            }

            //verify token
            if (data.Length == 0)
            {
                bool flag = CrmPubUtils.CheckSign(frame_P_, html5.timestamp, html5.sign, out data);
                if (!flag)
                {
                    data = "签名失败";
                }
            }

            // Same code rule; the request then goes to WeChatGetWebFrameChildsMC.
            if (data.Length == 0 && (string.IsNullOrEmpty(frame_P_.code)))
            {
                data = "非法请求：缺少必要参数 首页类型";
            }

            string strMsg = string.Empty;

            if (data.Length > 0)
            {
                respJsonStr = SpellFailJson(2, data);
            }
            else
            {
                //执行主表单身表查询
                WeChatWebFrameProc.WeChatGetWebFrameChildsMC(out respInf, frame_P_, html5);
                // The reply holds the result of WeChatGetWebFrameChildsMC.
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInf).Replace("\r\n", "");
            }
        }
        #endregion
        #region 微会员
        #region 查询验证
        /// <summary>
        /// 会员信息查询
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerCheckVipCardInfo(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInf = new CrmAppInterface();
            string data = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                data = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, data);
                return;
            }

            AppHtml5Interface html5 = new AppHtml5Interface();
            // Only the envelope is parsed here; no data payload is extracted and no signature is
            // checked in this handler. If the body is the JSON literal null, html5 is null when it
            // is passed on.
            html5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (data.Length > 0)
            {
                respJsonStr = SpellFailJson(2, data);
            }
            else
            {
                // The four member-info handlers differ only in the integer given as the third
                // argument: 7 here, 1 for info retrieval, 0 for the dynamic code and 2 for the
                // account.
                WeChatVipInfoProc.WeChatGetVipCardInfo(out respInf, html5, 7);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInf).Replace("\r\n", "");
            }
        }

        /// <summary>
        /// 会员信息获取
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipCardInfo(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInf = new CrmAppInterface();
            string data = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                data = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, data);
                return;
            }

            AppHtml5Interface html5 = new AppHtml5Interface();
            html5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (data.Length > 0)
            {
                respJsonStr = SpellFailJson(2, data);
            }
            else
            {
                // The same call as the query handler, with 1 as the third argument.
                WeChatVipInfoProc.WeChatGetVipCardInfo(out respInf, html5, 1);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInf).Replace("\r\n", "");
            }
        }

        /// <summary>
        /// 会员动态码
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetQrCode(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInf = new CrmAppInterface();
            string data = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                data = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, data);
                return;
            }

            AppHtml5Interface html5 = new AppHtml5Interface();
            html5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (data.Length > 0)
            {
                respJsonStr = SpellFailJson(2, data);
            }
            else
            {
                // The same call with 0 as the third argument; the envelope is passed on unchecked.
                WeChatVipInfoProc.WeChatGetVipCardInfo(out respInf, html5, 0);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInf).Replace("\r\n", "");
            }
        }

        /// <summary>
        /// 会员账户
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipAccout(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInf = new CrmAppInterface();
            string data = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                data = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, data);
                return;
            }

            AppHtml5Interface html5 = new AppHtml5Interface();
            html5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (data.Length > 0)
            {
                respJsonStr = SpellFailJson(2, data);
            }
            else
            {
                // The same call with 2 as the third argument, and the reply is serialized the same
                // way as the other three.
                WeChatVipInfoProc.WeChatGetVipCardInfo(out respInf, html5, 2);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInf).Replace("\r\n", "");
            }
        }
        #endregion
        #endregion
    }
}
