/*
 * Private request handlers in the member-center part of the WeChatInterface HTTP handler: menu
 * nodes, member card data, bills, point exchanges, complaints, sign-in and gift exchange. Each
 * handler takes the raw request JSON and, on normal return, writes one JSON string to respJsonStr.
 * That string is either a failure from SpellFailJson with code 2 and a message, or a
 * CrmAppInterface result from a Proc call, serialized by
 * CrmAppServerPlatform.Json_ToShortDateString with CR LF pairs removed. The body is first parsed
 * into an AppHtml5Interface envelope. Handlers that need typed input then parse its data member,
 * verify the signature with CrmPubUtils.CheckSign and check required fields, in that order,
 * stopping at the first message in lerr; the rest pass the envelope straight to their Proc.
 * Handlers share no state and work only on their locals.
 */
using System;
using System.Web;

using BravaLia.Crm.AppServer;
using Newtonsoft.Json;

namespace CrmAppServerWeb
{
    /// <summary>
    ///微信H5接口入口
    /// </summary>
    public partial class WeChatInterface : IHttpHandler
    {
        #region 微信动态菜单项目



        /// <summary>
        /// 获取根节点下面的第一级子节点列表信息多会员卡 
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetWebFrameNodeMC(string reqJsonStr, out string respJsonStr)
        {
            // Assigning the out parameter first satisfies the compiler on every path; each branch
            // that finishes normally overwrites it with a failure or a result.
            respJsonStr = string.Empty;
            // This instance is only a placeholder: the Proc call below takes respEntity as an out
            // argument and replaces it, so these default contents are never serialized.
            CrmAppInterface respEntity = new CrmAppInterface();
            // lerr holds the first validation message. Each later check runs only while it is
            // still empty, so the earliest failing step decides the text the caller sees.
            string lerr = string.Empty;
            // A null or zero-length body is rejected before parsing, so JsonConvert is never
            // handed null. The failure uses the same code 2 as every other failure in this file.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                lerr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, lerr);
            }
            else
            {
                AppHtml5Interface respAppHtml5 = new AppHtml5Interface();
                // Malformed JSON makes JsonConvert throw, and nothing in this method catches it. A
                // body that is the literal null yields a null envelope, which is handled through
                // entity_P staying null below.
                respAppHtml5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

                WeChatGetWebFrame_P entity_P = null;
                if (respAppHtml5 != null && respAppHtml5.data != null)
                {
                    // data is turned back into text with ToString and parsed a second time into
                    // the typed parameter class. For example, if data holds an object with a code
                    // member, entity_P.code receives that value.
                    entity_P = JsonConvert.DeserializeObject<WeChatGetWebFrame_P>(respAppHtml5.data.ToString());
                }
                // lerr is always still empty at this point, so this acts as a null test on
                // entity_P. It covers a null envelope, a missing data member, and data that parses
                // to null.
                if (lerr.Length == 0 && entity_P == null)
                {
                    lerr = "非法请求：缺少必要参数data";
                }

                if (lerr.Length == 0)
                {
                    // The signature is checked against the parsed parameter object, not the raw
                    // text, together with the envelope's timestamp and sign. CheckSign may also
                    // write its own reason into lerr through the out argument.
                    bool vret = CrmPubUtils.CheckSign(entity_P, respAppHtml5.timestamp, respAppHtml5.sign, out lerr);
                    // When CheckSign returns false, its reason is replaced by the fixed
                    // signature-failure message. When it returns true, whatever it left in lerr
                    // stays, and a non-empty value still fails the request.
                    if (!vret)
                    {
                        lerr = "签名失败";
                    }
                }

                if (lerr.Length == 0)
                {
                    // This check is reached only with a non-null entity_P and a passed signature.
                    // A null or empty code is rejected, while a whitespace-only code passes on to
                    // the Proc.
                    if (string.IsNullOrEmpty(entity_P.code))
                    {
                        lerr = "非法请求：缺少必要参数 首页类型";
                    }
                }
                // All checks funnel into this single test, so any message set above, from the data
                // check, the signature or the code check, produces the same failure shape with
                // code 2.
                if (lerr.Length > 0)   //验证错误
                {
                    respJsonStr = SpellFailJson(2, lerr);
                }
                else
                {
                    // The parsed parameter and the whole envelope both go to the Proc, so the
                    // envelope's other members reach it unchanged. This is the multi-card
                    // node-info variant.
                    WeChatWebFrameProc.WeChatGetWebFrameNodeInfoMC(out respEntity, entity_P, respAppHtml5);
                    // Replace removes only CR LF pairs. A lone line feed in the serialized text
                    // stays, and the JSON itself is not otherwise altered.
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respEntity).Replace("\r\n", "");
                }
            }
        }

        /// <summary>
        /// 获取根节点下面的第一级子节点列表信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetWebFrameNodeChilds(string reqJsonStr, out string respJsonStr)
        {
            // Same contract as the handler above: the out string is always set, and the first
            // validation message wins.
            respJsonStr = string.Empty;
            CrmAppInterface respEntity = new CrmAppInterface();
            string lerr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                lerr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, lerr);
            }
            else
            {
                // Parsing is unguarded, so malformed JSON throws out of this method just as in the
                // node handler.
                AppHtml5Interface respAppHtml5 = new AppHtml5Interface();
                respAppHtml5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

                WeChatGetWebFrame_P entity_P = null;
                if (respAppHtml5 != null && respAppHtml5.data != null)
                {
                    // Like the node handler, data is re-serialized with ToString and parsed into
                    // WeChatGetWebFrame_P, so both handlers accept the same data layout.
                    entity_P = JsonConvert.DeserializeObject<WeChatGetWebFrame_P>(respAppHtml5.data.ToString());
                }
                if (lerr.Length == 0 && entity_P == null)
                {
                    lerr = "非法请求：缺少必要参数data";
                }

                if (lerr.Length == 0)
                {
                    // The signature is computed over the typed object, so any data members that
                    // WeChatGetWebFrame_P does not declare are dropped before CheckSign sees them.
                    bool vret = CrmPubUtils.CheckSign(entity_P, respAppHtml5.timestamp, respAppHtml5.sign, out lerr);
                    if (!vret)
                    {
                        lerr = "签名失败";
                    }
                }

                if (lerr.Length == 0)
                {
                    // The same required code field as the node handler. Empty and null are both
                    // rejected here with one message.
                    if (string.IsNullOrEmpty(entity_P.code))
                    {
                        lerr = "非法请求：缺少必要参数 首页类型";
                    }
                }
                if (lerr.Length > 0)   //验证错误
                {
                    respJsonStr = SpellFailJson(2, lerr);
                }
                else
                {
                    // Differs from the node handler only in the Proc called:
                    // WeChatGetWebFrameChilds builds the child-node result into respEntity.
                    WeChatWebFrameProc.WeChatGetWebFrameChilds(out respEntity, entity_P, respAppHtml5);
                    // Serialized the same way as every successful response in this file, with CR
                    // LF pairs stripped.
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respEntity).Replace("\r\n", "");
                }
            }
        }


        /// <summary>
        /// 获取根节点下面的第一级子节点列表信息 多会员卡
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetWebFrameNodeChildsMC(string reqJsonStr, out string respJsonStr)
        {
            // Validation here is identical to WeChatServerGetWebFrameNodeChilds; only the Proc at
            // the end differs.
            respJsonStr = string.Empty;
            CrmAppInterface respEntity = new CrmAppInterface();
            string lerr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                lerr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, lerr);
            }
            else
            {
                AppHtml5Interface respAppHtml5 = new AppHtml5Interface();
                respAppHtml5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

                WeChatGetWebFrame_P entity_P = null;
                if (respAppHtml5 != null && respAppHtml5.data != null)
                {
                    // The data layout is the same WeChatGetWebFrame_P used by both other menu
                    // handlers.
                    entity_P = JsonConvert.DeserializeObject<WeChatGetWebFrame_P>(respAppHtml5.data.ToString());
                }
                if (lerr.Length == 0 && entity_P == null)
                {
                    lerr = "非法请求：缺少必要参数data";
                }

                if (lerr.Length == 0)
                {
                    // The signature check runs before the code check, so a request with a bad
                    // signature and an empty code reports the signature failure.
                    bool vret = CrmPubUtils.CheckSign(entity_P, respAppHtml5.timestamp, respAppHtml5.sign, out lerr);
                    if (!vret)
                    {
                        lerr = "签名失败";
                    }
                }

                if (lerr.Length == 0)
                {
                    // A null or empty code is refused before the multi-card child lookup runs.
                    if (string.IsNullOrEmpty(entity_P.code))
                    {
                        lerr = "非法请求：缺少必要参数 首页类型";
                    }
                }
                if (lerr.Length > 0)   //验证错误
                {
                    respJsonStr = SpellFailJson(2, lerr);
                }
                else
                {
                    // Multi-card variant of the child-node lookup; it takes the same parameter
                    // object and envelope as the single-card version.
                    WeChatWebFrameProc.WeChatGetWebFrameChildsMC(out respEntity, entity_P, respAppHtml5);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respEntity).Replace("\r\n", "");
                }
            }
        }

        #endregion

        #region 微信会员卡

        /// <summary>
        /// 查询密词信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerCheckVipCardInfo(string reqJsonStr, out string respJsonStr)
        {
            // Output is always assigned before any branch runs, as in the other handlers.
            respJsonStr = string.Empty;
            CrmAppInterface respEntity = new CrmAppInterface();
            string lerr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                lerr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, lerr);
            }
            else
            {
                AppHtml5Interface respAppHtml5 = new AppHtml5Interface();
                // Only the envelope is parsed. No data member is read, no signature is checked and
                // no field is validated in this method; a null envelope from a literal null body
                // is passed on as is.
                respAppHtml5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

                if (lerr.Length > 0)   //验证错误
                {
                    respJsonStr = SpellFailJson(2, lerr);
                }
                else
                {
                    // WeChatGetVipCardInfo serves six handlers in this file, which differ only in
                    // the last integer: 7 here, 1 in GetVipCardInfo, 0 in GetQrCode, 2 in
                    // GetVipAccout, 5 in GetVipAccoutapp and 3 in GetMemberInfo. What each value
                    // selects is decided inside that Proc.
                    WeChatVipInfoProc.WeChatGetVipCardInfo(out respEntity, respAppHtml5, 7);
                    // Whatever the Proc put into respEntity, including its own error status, is
                    // serialized as the response; this method adds no failure of its own after
                    // parsing.
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respEntity).Replace("\r\n", "");
                }
            }
        }


        /// <summary>
        /// 获取注册时，注册需要的内容
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipCardInfo(string reqJsonStr, out string respJsonStr)
        {
            // Same envelope-only flow as the card-info query above.
            respJsonStr = string.Empty;
            CrmAppInterface respEntity = new CrmAppInterface();
            string lerr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                lerr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, lerr);
            }
            else
            {
                AppHtml5Interface respAppHtml5 = new AppHtml5Interface();
                // The parsed envelope is passed to the Proc unchanged, without a signature check
                // here.
                respAppHtml5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

                if (lerr.Length > 0)   //验证错误
                {
                    respJsonStr = SpellFailJson(2, lerr);
                }
                else
                {
                    // The same card-info Proc with selector 1.
                    WeChatVipInfoProc.WeChatGetVipCardInfo(out respEntity, respAppHtml5,1);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respEntity).Replace("\r\n", "");
                }
            }
        }


        /// <summary>
        /// 获取获取会员卡二维码
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetQrCode(string reqJsonStr, out string respJsonStr)
        {
            // Envelope-only handler; a body that fails to parse throws, as in the others.
            respJsonStr = string.Empty;
            CrmAppInterface respEntity = new CrmAppInterface();
            string lerr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                lerr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, lerr);
            }
            else
            {
                AppHtml5Interface respAppHtml5 = new AppHtml5Interface();
                respAppHtml5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

                if (lerr.Length > 0)   //验证错误
                {
                    respJsonStr = SpellFailJson(2, lerr);
                }
                else
                {
                    // The same card-info Proc with selector 0; all six card-info handlers share
                    // the one Proc.
                    WeChatVipInfoProc.WeChatGetVipCardInfo(out respEntity, respAppHtml5,0);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respEntity).Replace("\r\n", "");
                }
            }
        }

        /// <summary>
        /// 获取积分账户
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipAccout(string reqJsonStr, out string respJsonStr)
        {
            // Envelope-only handler that shares the card-info Proc.
            respJsonStr = string.Empty;
            CrmAppInterface respEntity = new CrmAppInterface();
            string lerr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                lerr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, lerr);
            }
            else
            {
                AppHtml5Interface respAppHtml5 = new AppHtml5Interface();
                respAppHtml5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

                if (lerr.Length > 0)   //验证错误
                {
                    respJsonStr = SpellFailJson(2, lerr);
                }
                else
                {
                    // The same card-info Proc with selector 2.
                    WeChatVipInfoProc.WeChatGetVipCardInfo(out respEntity, respAppHtml5,2);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respEntity).Replace("\r\n", "");
                }
            }
        }

        /// <summary>
        /// 获取积分账户--APP调用
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipAccoutapp(string reqJsonStr, out string respJsonStr)
        {
            // Envelope-only handler; it differs from WeChatServerGetVipAccout only in the selector
            // it passes.
            respJsonStr = string.Empty;
            CrmAppInterface respEntity = new CrmAppInterface();
            string lerr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                lerr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, lerr);
            }
            else
            {
                AppHtml5Interface respAppHtml5 = new AppHtml5Interface();
                respAppHtml5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

                if (lerr.Length > 0)   //验证错误
                {
                    respJsonStr = SpellFailJson(2, lerr);
                }
                else
                {
                    // Selector 5 here against 2 in the handler above; the rest of the request path
                    // is identical.
                    WeChatVipInfoProc.WeChatGetVipCardInfo(out respEntity, respAppHtml5, 5);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respEntity).Replace("\r\n", "");
                }
            }
        }


        /// <summary>
        /// 查看会员卡资料信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetMemberInfo(string reqJsonStr, out string respJsonStr)
        {
            // Envelope-only handler that shares the card-info Proc.
            respJsonStr = string.Empty;
            CrmAppInterface respEntity = new CrmAppInterface();
            string lerr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                lerr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, lerr);
            }
            else
            {
                AppHtml5Interface respAppHtml5 = new AppHtml5Interface();
                respAppHtml5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

                if (lerr.Length > 0)   //验证错误
                {
                    respJsonStr = SpellFailJson(2, lerr);
                }
                else
                {
                    // The same card-info Proc with selector 3.
                    WeChatVipInfoProc.WeChatGetVipCardInfo(out respEntity, respAppHtml5, 3);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respEntity).Replace("\r\n", "");
                }
            }
        }


        /// <summary>
        /// 查看会员卡权益
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipCardBenefits(string reqJsonStr, out string respJsonStr)
        {
            // Envelope-only handler, but it calls a separate Proc instead of the shared card-info
            // one.
            respJsonStr = string.Empty;
            CrmAppInterface respEntity = new CrmAppInterface();
            string lerr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                lerr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, lerr);
            }
            else
            {
                AppHtml5Interface respAppHtml5 = new AppHtml5Interface();
                respAppHtml5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

                if (lerr.Length > 0)   //验证错误
                {
                    respJsonStr = SpellFailJson(2, lerr);
                }
                else
                {
                    // The benefits Proc receives only the envelope, so any parameters must be
                    // taken from it there.
                    WeChatVipCardBenefitsProc.WeChatGetVipCardBenefits(out respEntity, respAppHtml5);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respEntity).Replace("\r\n", "");
                }
            }
        }


        /// <summary>
        /// 修改会员信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerUpdateMemberInfo(string reqJsonStr, out string respJsonStr)
        {
            // Same contract as the other handlers: respJsonStr is always set on normal return.
            respJsonStr = string.Empty;
            CrmAppInterface respEntity = new CrmAppInterface();
            string lerr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                lerr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, lerr);
            }
            else
            {
                AppHtml5Interface respAppHtml5 = new AppHtml5Interface();
                respAppHtml5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                // The type is written with its full namespace; it is the same type that the using
                // directive for BravaLia.Crm.AppServer also brings into scope.
                BravaLia.Crm.AppServer.WeChatUpdateMemberInfo entity_P = null;
                if (respAppHtml5 != null && respAppHtml5.data != null)
                {
                    // data is re-serialized and parsed into the update model; members the model
                    // does not declare are dropped.
                    entity_P = JsonConvert.DeserializeObject<BravaLia.Crm.AppServer.WeChatUpdateMemberInfo>(respAppHtml5.data.ToString());
                }
                if (lerr.Length == 0 && entity_P == null)
                {
                    // Reached when the envelope is null, data is missing, or data parses to null.
                    lerr = "非法请求：缺少必要参数data";
                }

                if (lerr.Length == 0)
                {
                    // The update is signed like the read handlers; CheckSign sees the typed update
                    // object with the envelope's timestamp and sign.
                    bool vret = CrmPubUtils.CheckSign(entity_P, respAppHtml5.timestamp, respAppHtml5.sign, out lerr);
                    if (!vret)
                    {
                        lerr = "签名失败";
                    }
                }

                // After the signature no field of the update is checked here, so any values that
                // parsed are passed to the Proc as they are.
                if (lerr.Length > 0)   //验证错误
                {
                    respJsonStr = SpellFailJson(2, lerr);
                }
                else
                {
                    // The parsed update and the envelope go to
                    // WeChatVipInfoProc.WeChatUpdateMemberInfo, whose result is serialized like
                    // every other.
                    WeChatVipInfoProc.WeChatUpdateMemberInfo(out respEntity, entity_P, respAppHtml5);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respEntity).Replace("\r\n", "");
                }
            }
        }

        #endregion

        #region 会员账单


        /// <summary>
        /// 获取会员账单列表信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipSaleBill(string reqJsonStr, out string respJsonStr)
        {
            // Bill-list handler: parse, signature, then a required month field.
            respJsonStr = string.Empty;
            CrmAppInterface respEntity = new CrmAppInterface();
            string lerr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                lerr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, lerr);
            }
            else
            {
                AppHtml5Interface respAppHtml5 = new AppHtml5Interface();
                // Unguarded parse, as in the other handlers.
                respAppHtml5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatConditionOfYearMonth entity_P = null;
                if (respAppHtml5 != null && respAppHtml5.data != null)
                {
                    // Parses data into WeChatConditionOfYearMonth; yearmonth is the member checked
                    // below.
                    entity_P = JsonConvert.DeserializeObject<WeChatConditionOfYearMonth>(respAppHtml5.data.ToString());
                }
                if (lerr.Length == 0 && entity_P == null)
                {
                    lerr = "非法请求：缺少必要参数data";
                }
                if (lerr.Length == 0)
                {
                    // The signature check precedes the month check, so an unsigned request never
                    // reaches field validation.
                    bool vret = CrmPubUtils.CheckSign(entity_P, respAppHtml5.timestamp, respAppHtml5.sign, out lerr);
                    if (!vret)
                    {
                        lerr = "签名失败";
                    }
                }
                if (lerr.Length == 0)
                {
                    // Only null or empty is rejected. The format is not checked here, so any
                    // non-empty text, even a single space, reaches the Proc.
                    if (entity_P.yearmonth == null || entity_P.yearmonth.Length == 0)
                    {
                        lerr = "非法请求：缺少必要参数 月份";
                    }
                }
                if (lerr.Length > 0)   //验证错误
                {
                    respJsonStr = SpellFailJson(2, lerr);
                }
                else
                {
                    // The bill Proc receives the month condition and the envelope.
                    WeChatVipSaleBillProc.WeChatGetVipSaleBill(out respEntity, entity_P, respAppHtml5);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respEntity).Replace("\r\n", "");
                }
            }
        }


        /// <summary>
        /// 获取会员账单列表信息APP
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipSaleBillAPP(string reqJsonStr, out string respJsonStr)
        {
            // APP bill-list handler; it takes a date condition instead of a year-month one.
            respJsonStr = string.Empty;
            CrmAppInterface respEntity = new CrmAppInterface();
            string lerr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                lerr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, lerr);
            }
            else
            {
                AppHtml5Interface respAppHtml5 = new AppHtml5Interface();
                // Unguarded parse; malformed JSON throws out of the method.
                respAppHtml5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatConditionOfDate entity_P = null;
                if (respAppHtml5 != null && respAppHtml5.data != null)
                {
                    // WeChatConditionOfDate is a different parameter type from the one the other
                    // bill handler uses, so the data layouts of the two endpoints differ.
                    entity_P = JsonConvert.DeserializeObject<WeChatConditionOfDate>(respAppHtml5.data.ToString());
                }
                if (lerr.Length == 0 && entity_P == null)
                {
                    lerr = "非法请求：缺少必要参数data";
                }
                if (lerr.Length == 0)
                {
                    // The signature is taken over the date condition object.
                    bool vret = CrmPubUtils.CheckSign(entity_P, respAppHtml5.timestamp, respAppHtml5.sign, out lerr);
                    if (!vret)
                    {
                        lerr = "签名失败";
                    }
                }

                // Unlike the other bill handler, no field of the condition is required after the
                // signature passes.
                if (lerr.Length > 0)   //验证错误
                {
                    respJsonStr = SpellFailJson(2, lerr);
                }
                else
                {
                    // The APP bill Proc receives the parsed condition and the envelope.
                    WeChatVipSaleBillProc.WeChatGetVipSaleBillAPP(out respEntity, entity_P, respAppHtml5);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respEntity).Replace("\r\n", "");
                }
            }
        }
        #endregion


        #region 会员积分


        /// <summary>
        /// 查看会员兑礼兑卷券
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipCentChange(string reqJsonStr, out string respJsonStr)
        {
            // Handler for the list of point changes.
            respJsonStr = string.Empty;
            CrmAppInterface respEntity = new CrmAppInterface();
            string lerr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                lerr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, lerr);
            }
            else
            {
                AppHtml5Interface respAppHtml5 = new AppHtml5Interface();
                // Unguarded parse, as elsewhere.
                respAppHtml5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatGetVipCrmCentChangeList_P entity_P = null;
                if (respAppHtml5 != null && respAppHtml5.data != null)
                {
                    // Parses data into WeChatGetVipCrmCentChangeList_P; no member of it is
                    // validated here beyond its presence.
                    entity_P = JsonConvert.DeserializeObject<WeChatGetVipCrmCentChangeList_P>(respAppHtml5.data.ToString());
                }
                if (lerr.Length == 0 && entity_P == null)
                {
                    lerr = "非法请求：缺少必要参数data";
                }

                if (lerr.Length == 0)
                {
                    // The signature is computed over the typed change-list parameter.
                    bool vret = CrmPubUtils.CheckSign(entity_P, respAppHtml5.timestamp, respAppHtml5.sign, out lerr);
                    if (!vret)
                    {
                        lerr = "签名失败";
                    }
                }

                // Only the data and signature checks can fail this request.
                if (lerr.Length > 0)   //验证错误
                {
                    respJsonStr = SpellFailJson(2, lerr);
                }
                else
                {
                    // The Proc builds the change list from the parameter and the envelope.
                    WeChatVipCentChangeProc.WeChatGetVipCrmCentChangeList(out respEntity, entity_P, respAppHtml5);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respEntity).Replace("\r\n", "");
                }
            }
        }


        #endregion

        #region
        /// <summary>
        /// 获取投诉类型列表
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetComplaints(string reqJsonStr, out string respJsonStr)
        {
            // Envelope-only handler for the list of complaint types.
            respJsonStr = string.Empty;
            CrmAppInterface respEntity = new CrmAppInterface();
            string lerr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                lerr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, lerr);
            }
            else
            {
                AppHtml5Interface respAppHtml5 = new AppHtml5Interface();
                // No data member is read and no signature is checked in this method.
                respAppHtml5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                if (lerr.Length > 0)   //验证错误
                {
                    respJsonStr = SpellFailJson(2, lerr);
                }
                else
                {
                    // The envelope is passed straight to WeChatComplaintsProc.WeChatGetComplaints.
                    WeChatComplaintsProc.WeChatGetComplaints(out respEntity,respAppHtml5);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respEntity).Replace("\r\n", "");
                }
            }
        }


        /// <summary>
        /// 提交投诉
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitComplaints(string reqJsonStr, out string respJsonStr)
        {
            // The complaint is validated in order: data present, signature, typeId, then content.
            respJsonStr = string.Empty;
            CrmAppInterface respEntity = new CrmAppInterface();
            string lerr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                lerr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, lerr);
            }
            else
            {
                AppHtml5Interface respAppHtml5 = new AppHtml5Interface();
                // Unguarded parse, as in the other handlers.
                respAppHtml5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatSubmitComplaint entity_P = null;
                if (respAppHtml5 != null && respAppHtml5.data != null)
                {
                    // Parses data into WeChatSubmitComplaint.
                    entity_P = JsonConvert.DeserializeObject<WeChatSubmitComplaint>(respAppHtml5.data.ToString());
                }
                if (lerr.Length == 0 && entity_P == null)
                {
                    lerr = "非法请求：缺少必要参数data";
                }

                if (lerr.Length == 0)
                {
                    // The signature covers the typed complaint object.
                    bool vret = CrmPubUtils.CheckSign(entity_P, respAppHtml5.timestamp, respAppHtml5.sign, out lerr);
                    if (!vret)
                    {
                        lerr = "签名失败";
                    }
                }
                if (lerr.Length == 0)
                {
                    // Written as a negated comparison, so 0 and negative ids are both rejected.
                    // For example, typeId 0 gives the typeId message, and typeId 3 passes on to
                    // the content check.
                    if (!(entity_P.typeId > 0))
                    {
                        lerr = "非法请求：缺少必要参数typeId";
                    }
                }
                if (lerr.Length == 0)
                {
                    // content must be non-null and non-empty. Whitespace-only text passes; if both
                    // typeId and content are missing, only the typeId message is reported.
                    if (entity_P.content == null || entity_P.content.Length==0)
                    {
                        lerr = "非法请求：缺少必要参数content";
                    }
                }
                if (lerr.Length > 0)   //验证错误
                {
                    respJsonStr = SpellFailJson(2, lerr);
                }
                else
                {
                    // The complaint and the envelope go to the submit Proc.
                    WeChatComplaintsProc.WeChatSubmitComplaints(out respEntity, entity_P, respAppHtml5);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respEntity).Replace("\r\n", "");
                }
            }
        }


        #endregion


        #region 会员签到


        /// <summary>
        /// 会员签到页信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipSignInfo(string reqJsonStr, out string respJsonStr)
        {
            // Envelope-only handler for the sign-in page.
            respJsonStr = string.Empty;
            CrmAppInterface respEntity = new CrmAppInterface();
            string lerr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                lerr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, lerr);
            }
            else
            {
                AppHtml5Interface respAppHtml5 = new AppHtml5Interface();
                // No data member is read and no signature is checked in this method.
                respAppHtml5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

                if (lerr.Length > 0)   //验证错误
                {
                    respJsonStr = SpellFailJson(2, lerr);
                }
                else
                {
                    // The sign-in Proc receives only the envelope.
                    WeChatVipSignInfoProc.WeChatGetVipSignInfo(out respEntity, respAppHtml5);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respEntity).Replace("\r\n", "");
                }
            }
        }

        /// <summary>
        /// 会员签到页信息《APP专用》
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipSignInfoAPP(string reqJsonStr, out string respJsonStr)
        {
            // APP variant of the sign-in page handler; the flow is the same, with a different
            // Proc.
            respJsonStr = string.Empty;
            CrmAppInterface respEntity = new CrmAppInterface();
            string lerr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                lerr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, lerr);
            }
            else
            {
                AppHtml5Interface respAppHtml5 = new AppHtml5Interface();
                respAppHtml5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

                if (lerr.Length > 0)   //验证错误
                {
                    respJsonStr = SpellFailJson(2, lerr);
                }
                else
                {
                    // Calls the APP-specific sign-in page Proc.
                    WeChatVipSignInfoProc.WeChatGetVipSignInfoAPP(out respEntity, respAppHtml5);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respEntity).Replace("\r\n", "");
                }
            }
        }



        /// <summary>
        /// 提交会员签到
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitVipSign(string reqJsonStr, out string respJsonStr)
        {
            // Envelope-only handler that submits a sign-in.
            respJsonStr = string.Empty;
            CrmAppInterface respEntity = new CrmAppInterface();
            string lerr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                lerr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, lerr);
            }
            else
            {
                AppHtml5Interface respAppHtml5 = new AppHtml5Interface();
                // The envelope is passed on without a signature check or field check in this
                // method.
                respAppHtml5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

                if (lerr.Length > 0)   //验证错误
                {
                    respJsonStr = SpellFailJson(2, lerr);
                }
                else
                {
                    // The sign-in Proc receives only the envelope.
                    WeChatVipSignInfoProc.WeChatSubmitVipSign(out respEntity, respAppHtml5);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respEntity).Replace("\r\n", "");
                }
            }
        }


        /// <summary>
        /// 提交会员签到---多会员卡
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitVipSignMC(string reqJsonStr, out string respJsonStr)
        {
            // Multi-card variant of sign-in submission; the flow is the same as above.
            respJsonStr = string.Empty;
            CrmAppInterface respEntity = new CrmAppInterface();
            string lerr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                lerr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, lerr);
            }
            else
            {
                AppHtml5Interface respAppHtml5 = new AppHtml5Interface();
                respAppHtml5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

                if (lerr.Length > 0)   //验证错误
                {
                    respJsonStr = SpellFailJson(2, lerr);
                }
                else
                {
                    // Calls the multi-card sign-in Proc with the envelope.
                    WeChatVipSignInfoProc.WeChatSubmitVipSignMC(out respEntity, respAppHtml5);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respEntity).Replace("\r\n", "");
                }
            }
        }
        #endregion




        #region 会员价值兑换

        /// <summary>
        /// 获取可选兑礼品列表
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetCanExchangeGiftList(string reqJsonStr, out string respJsonStr)
        {
            // Envelope-only handler for the gifts available for exchange.
            respJsonStr = string.Empty;
            CrmAppInterface respEntity = new CrmAppInterface();
            string lerr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                lerr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, lerr);
            }
            else
            {
                AppHtml5Interface respAppHtml5 = new AppHtml5Interface();
                respAppHtml5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

                if (lerr.Length > 0)   //验证错误
                {
                    respJsonStr = SpellFailJson(2, lerr);
                }
                else
                {
                    // The gift-list Proc receives only the envelope.
                    WeChatCanExchangeGiftProc.WeChatGetCanExchangeGiftList(out respEntity, respAppHtml5);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respEntity).Replace("\r\n", "");
                }
            }
        }

        /// <summary>
        /// 计算总兑礼结果
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetExchangeGiftList(string reqJsonStr, out string respJsonStr)
        {
            // The exchange calculation parses data when present but does not require it.
            respJsonStr = string.Empty;
            CrmAppInterface respEntity = new CrmAppInterface();
            string lerr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                lerr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, lerr);
            }
            else
            {
                AppHtml5Interface respAppHtml5 = new AppHtml5Interface();
                respAppHtml5 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                // entity_P stays null when the envelope or its data is missing, and no data check
                // turns that into a failure here.
                storedlist entity_P = null;
                if (respAppHtml5 != null && respAppHtml5.data != null)
                {
                    // Parses data into storedlist, and the result is used without a signature
                    // check.
                    entity_P = JsonConvert.DeserializeObject<storedlist>(respAppHtml5.data.ToString());
                }

                if (lerr.Length > 0)   //验证错误
                {
                    respJsonStr = SpellFailJson(2, lerr);
                }
                else
                {
                    // The envelope comes before the parameter in this call, the reverse of the
                    // other Procs, and entity_P may be null here.
                    WeChatCanExchangeGiftProc.WeChatGetExchangeGiftList(out respEntity, respAppHtml5,entity_P);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respEntity).Replace("\r\n", "");
                }
            }
        }
        #endregion
    }

}
