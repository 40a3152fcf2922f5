/*
 * Receives raw JSON request strings for WeChat card, customer sign-up, message, order, flight and
 * coupon-package requests, turns each into typed parameters, and hands them to processing classes
 * such as WeChatOpenCardProc, WeChatSYSignProc, WeChatZMProc, WeChatVipSaleBillProc and
 * WeChatBuyCouponPayProc. Every handler takes the same path: a null or empty body is answered at
 * once through SpellFailJson with code 2, the body is parsed into the AppHtml5Interface envelope,
 * and its data member may be parsed again into a request-specific type. Checks then run in order,
 * and each runs only while no earlier one has set an error message. The surviving request goes to
 * the processing call, whose out CrmAppInterface is serialized into a single-line response. Some
 * handlers also verify a signature with CrmPubUtils.CheckSign, using the envelope's timestamp and
 * sign, before checking required fields; results leave each handler only through the out
 * respJsonStr.
 */
using BravaLia.Crm.AppServer;
using CRMAppServerProc.src.Crm.Server;
using Newtonsoft.Json;
using System;
using System.Web;

namespace CrmAppServerWeb
{
    /// <summary>
    /// WeChatInterface 的摘要说明
    /// </summary>
    public partial class WeChatInterface : IHttpHandler
    {
        #region 错误码已用（3001 - 3100）
        /// <summary>
        /// 是否已领取会员卡
        /// </summary>
        private const string WeChatCheckIsGetCard = "WeChat.CheckIsGetCard";
        /// <summary>
        /// 获取购券卡
        /// </summary>
        private const string WeChatGetBuyCouponPackageRuleList = "WeChat.GetBuyCouponPackageRuleList";
        /// <summary>
        ///  消费者确认是否存在
        /// </summary>
        public const string WeChatcheckGuest = "WeChat.checkGuest";
        /// <summary>
        /// 提交消费者信息
        /// </summary>
        public const string WeChatSubmitGuestSign = "WeChat.SubmitGuestSign";
        /// <summary>
        /// 建立消费者
        /// </summary>
        public const string WeChatAddCustomer = "WeChat.AddCustomer";
        /// <summary>
        /// 注册会员卡
        /// </summary>
        public const string WeChatRegister = "WeChat.RegisterServer";
        /// <summary>
        /// 获取消息列表
        /// </summary>
        public const string WeChatGetMessageList = "WeChat.GeMessageList";
        /// <summary>
        /// 获取消息详情
        /// </summary>
        public const string WeChatGetMessageInfo = "WeChat.GetMessageInfo";
        /// <summary>
        /// 获取会员权益
        /// </summary>
        public const string WeChatGetVipGroupInfo = "WeChat.GetVipCaradGroupInfo";
        #endregion


        /// <summary>
        /// 是否已领取会员卡
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerCheckIsGetCard(string reqJsonStr, out string respJsonStr)
        {
            // respJsonStr is an out parameter, so it is assigned first; each of the three return
            // paths below overwrites it, either with failure JSON or with the serialized
            // processing result.
            respJsonStr = String.Empty;//下行数据json串
            CrmAppInterface respParam = new CrmAppInterface();
            string sErrorMsg = string.Empty;
            // A null or empty body gets a failure at once, so nothing is parsed or processed for
            // it; code 2 is the failure code that every validation path in this file passes to
            // SpellFailJson.
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                sErrorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, sErrorMsg);//错误信息拼串
                return;
            }
            AppHtml5Interface reqParam = new AppHtml5Interface();
            // The whole body is parsed as the envelope and passed on unchanged; this handler reads
            // no data member and checks no signature. Malformed JSON makes JsonConvert throw, and
            // nothing here catches it, so the exception reaches the caller.
            reqParam = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            // Any check added between parsing and the processing call should set sErrorMsg so that
            // this branch returns its failure before the call is made.
            if (sErrorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, sErrorMsg);
                return;
            }
            // The processing class fills respParam through its out argument, replacing the
            // placeholder instance created above.
            WeChatOpenCardProc.WeChatCheckIsGetCard(out respParam, reqParam);
            // Json_ToShortDateString turns the result object into JSON, and each CRLF pair is
            // removed so the response is one line; a bare \n would remain.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respParam).Replace("\r\n", "");

        }

        /// <summary>
        ///  消费者确认是否存在
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServercheckGuest(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = String.Empty;//下行数据json串
            CrmAppInterface respParam = new CrmAppInterface();
            // reqParam starts as an empty SeachCustomerParam, so a missing envelope or a missing
            // data member leaves this default object in place rather than null.
            SeachCustomerParam reqParam = new SeachCustomerParam();
            string sErrorMsg = string.Empty;
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                sErrorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, sErrorMsg);//错误信息拼串
                return;
            }
            AppHtml5Interface app = new AppHtml5Interface();
            // data is read back through its ToString() text and deserialized a second time into
            // the request-specific type; the envelope itself is still kept for the processing
            // call.
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (app != null && app.data != null)
                reqParam = JsonConvert.DeserializeObject<SeachCustomerParam>(app.data.ToString());

            // Because reqParam starts non-null, this check only fails when data is present but its
            // text deserializes to null; an absent data member reaches the processing call with
            // the empty default object.
            if (sErrorMsg.Length == 0 && reqParam == null)
            {
                sErrorMsg = "非法请求：缺少必要参数data";
            }

            if (sErrorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, sErrorMsg);
                return;
            }
            // WeChatSYSignProc receives both the parsed data and the envelope, so envelope fields
            // outside data stay available to it.
            WeChatSYSignProc.WeChatcheckGuest(out respParam, reqParam, app);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respParam).Replace("\r\n", "");
        }

        /// <summary>
        /// 提交消费者信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitGuestSign(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = String.Empty;//下行数据json串
            CrmAppInterface respParam = new CrmAppInterface();
            // Same default-object pattern as the customer check: the empty SignInfo is replaced
            // only when both the envelope and its data member are present.
            SignInfo reqParam = new SignInfo();
            string sErrorMsg = string.Empty;
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                sErrorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, sErrorMsg);//错误信息拼串
                return;
            }
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (app != null && app.data != null)
                reqParam = JsonConvert.DeserializeObject<SignInfo>(app.data.ToString());
            // This check only trips when the data text deserializes to null, because reqParam was
            // created non-null above.
            if (sErrorMsg.Length == 0 && reqParam == null)
            {
                sErrorMsg = "非法请求：缺少必要参数data";
            }
            if (sErrorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, sErrorMsg);
                return;
            }
            // The sign information and the envelope go to WeChatSubmitGuestSign, whose out value
            // becomes the response.
            WeChatSYSignProc.WeChatSubmitGuestSign(out respParam, reqParam, app);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respParam).Replace("\r\n", "");
        }

        /// <summary>
        /// 建立消费者
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerAddCustomer(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = String.Empty;//下行数据json串
            CrmAppInterface respParam = new CrmAppInterface();
            // The empty AddCustomerInfo stays in place when the envelope or its data member is
            // missing, so the processing call then gets a default object rather than a failure.
            AddCustomerInfo reqParam = new AddCustomerInfo();
            string sErrorMsg = string.Empty;
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                sErrorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, sErrorMsg);//错误信息拼串
                return;
            }
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (app != null && app.data != null)
                reqParam = JsonConvert.DeserializeObject<AddCustomerInfo>(app.data.ToString());

            // Only a data member whose text deserializes to null fails here; the later branch then
            // returns the data-missing message.
            if (sErrorMsg.Length == 0 && reqParam == null)
            {
                sErrorMsg = "非法请求：缺少必要参数data";
            }

            if (sErrorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, sErrorMsg);
                return;
            }
            // Customer creation is handed to WeChatSYSignProc along with the envelope; this
            // handler validates none of the customer fields itself.
            WeChatSYSignProc.WeChatAddCustomer(out respParam, reqParam, app);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respParam).Replace("\r\n", "");
        }

        /// <summary>
        /// 装备大项 : 人搜
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerWorkerSeachCustomer(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = String.Empty;//下行数据json串
            CrmAppInterface respParam = new CrmAppInterface();
            // The search parameters default to an empty WorkSeachCustInfo, following the same
            // missing-data behaviour as the other sign-up handlers.
            WorkSeachCustInfo reqParam = new WorkSeachCustInfo();
            string sErrorMsg = string.Empty;
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                sErrorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, sErrorMsg);//错误信息拼串
                return;
            }
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (app != null && app.data != null)
                reqParam = JsonConvert.DeserializeObject<WorkSeachCustInfo>(app.data.ToString());

            // As in the handlers above, this only fails when data is present but deserializes to
            // null.
            if (sErrorMsg.Length == 0 && reqParam == null)
            {
                sErrorMsg = "非法请求：缺少必要参数data";
            }
            if (sErrorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, sErrorMsg);
                return;
            }

            // The search goes to WeChatSearchcheckGuestItem rather than to the guest-check routine
            // used by WeChatServercheckGuest, although both live on WeChatSYSignProc.
            WeChatSYSignProc.WeChatSearchcheckGuestItem(out respParam, reqParam, app);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respParam).Replace("\r\n", "");
        }

        /// <summary>
        /// 注册会员卡
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerRegister(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = String.Empty;//下行数据json串
            CrmAppInterface respParam = new CrmAppInterface();
            // The registration parameters start as an empty WeChatOpenCardZCF, so registration
            // without a data member still reaches the processing call with default values.
            WeChatOpenCardZCF reqParam = new WeChatOpenCardZCF();
            string sErrorMsg = string.Empty;
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                sErrorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, sErrorMsg);//错误信息拼串
                return;
            }
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (app != null && app.data != null)
                reqParam = JsonConvert.DeserializeObject<WeChatOpenCardZCF>(app.data.ToString());

            // Only a data text that deserializes to null is refused; no individual registration
            // field is checked here.
            if (sErrorMsg.Length == 0 && reqParam == null)
            {
                sErrorMsg = "非法请求：缺少必要参数data";
            }

            if (sErrorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, sErrorMsg);
                return;
            }
            // WeChatZMProc.WeChatRegister receives the parsed form and the envelope and produces
            // the response object through its out argument.
            WeChatZMProc.WeChatRegister(out respParam, reqParam, app);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respParam).Replace("\r\n", "");

        }

        /// <summary>
        /// 获取查看会员卡背景
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerCardType(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = String.Empty;//下行数据json串
            CrmAppInterface respParam = new CrmAppInterface();
            string sErrorMsg = string.Empty;
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                sErrorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, sErrorMsg);//错误信息拼串
                return;
            }
            AppHtml5Interface reqParam = new AppHtml5Interface();
            // Like the card-claim check, only the envelope is parsed, and it is passed whole to
            // WeChatGetCardItem; no data type or signature is involved.
            reqParam = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (sErrorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, sErrorMsg);
                return;
            }
            // The processing call gets the envelope alone, so whatever it needs must come from
            // envelope fields.
            WeChatZMProc.WeChatGetCardItem(out respParam, reqParam);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respParam).Replace("\r\n", "");
        }

        /// <summary>
        /// 注册时，再拿一次身份证信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetIdCardInfo(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = String.Empty;//下行数据json串
            CrmAppInterface respParam = new CrmAppInterface();
            string sErrorMsg = string.Empty;
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                sErrorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, sErrorMsg);//错误信息拼串
                return;
            }
            // reqParam starts as an empty WeChatGetIdInfo and is replaced only when both the
            // envelope and its data member are present.
            WeChatGetIdInfo reqParam = new WeChatGetIdInfo();
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // This handler has no data check: a missing envelope or data member passes the empty
            // default object on, while a data text that deserializes to null passes null to
            // GetIdCardInfo.
            if (app != null && app.data != null)
                reqParam = JsonConvert.DeserializeObject<WeChatGetIdInfo>(app.data.ToString());

            if (sErrorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, sErrorMsg);
                return;
            }
            // Both the ID request and the envelope are handed to WeChatZMProc.GetIdCardInfo.
            WeChatZMProc.GetIdCardInfo(out respParam, reqParam, app);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respParam).Replace("\r\n", "");
        }

        /// <summary>
        /// 修改会员身份证信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerUpdateVipIDInfo(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = String.Empty;//下行数据json串
            CrmAppInterface respParam = new CrmAppInterface();
            string sErrorMsg = string.Empty;
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                sErrorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, sErrorMsg);//错误信息拼串
                return;
            }
            // The update parameters default to an empty UpdateVipIdInfo, which is what the
            // processing call receives when data is missing.
            UpdateVipIdInfo reqParam = new UpdateVipIdInfo();
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // No null check follows, so a data text that deserializes to null reaches
            // UpdateVipIdinfo as null.
            if (app != null && app.data != null)
                reqParam = JsonConvert.DeserializeObject<UpdateVipIdInfo>(app.data.ToString());

            if (sErrorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, sErrorMsg);
                return;
            }
            // Field validation for the ID update is not done in this handler; the processing call
            // gets the parsed data as it stands.
            WeChatZMProc.UpdateVipIdinfo(out respParam, reqParam, app);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respParam).Replace("\r\n", "");
        }

        /// <summary>
        /// 修改会员邮箱
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatSeverUpdateVipEmail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = String.Empty;//下行数据json串
            CrmAppInterface respParam = new CrmAppInterface();
            string sErrorMsg = string.Empty;
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                sErrorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, sErrorMsg);//错误信息拼串
                return;
            }
            // Same pattern as the ID update: an empty UpdateVipEmailInfo stands in until data is
            // parsed.
            UpdateVipEmailInfo reqParam = new UpdateVipEmailInfo();
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // With no data check afterwards, the email update goes ahead with the default object
            // when data is absent.
            if (app != null && app.data != null)
                reqParam = JsonConvert.DeserializeObject<UpdateVipEmailInfo>(app.data.ToString());

            if (sErrorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, sErrorMsg);
                return;
            }
            // The parsed email update and the envelope go to WeChatZMProc.UpdateVipEmail.
            WeChatZMProc.UpdateVipEmail(out respParam, reqParam, app);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respParam).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取消息列表
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetMessageList(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = String.Empty;//下行数据json串
            CrmAppInterface respParam = new CrmAppInterface();
            string sErrorMsg = string.Empty;
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                sErrorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, sErrorMsg);//错误信息拼串
                return;
            }
            AppHtml5Interface reqParam = new AppHtml5Interface();
            // The message list needs no request-specific type; the envelope alone is parsed and
            // forwarded.
            reqParam = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (sErrorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, sErrorMsg);
                return;
            }
            // WeChatGetMessageList gets only the envelope, matching the card-type and card-claim
            // handlers.
            WeChatZMProc.WeChatGetMessageList(out respParam, reqParam);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respParam).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取消息详情
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetMessageInfo(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = String.Empty;//下行数据json串
            CrmAppInterface respParam = new CrmAppInterface();
            string sErrorMsg = string.Empty;
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                sErrorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, sErrorMsg);//错误信息拼串
                return;
            }
            // reqParam starts as an empty Messageinfo, so a request without data still reaches the
            // detail lookup.
            Messageinfo reqParam = new Messageinfo();
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // No data check follows, so a null result from this second deserialization reaches the
            // processing call unchanged.
            if (app != null && app.data != null)
                reqParam = JsonConvert.DeserializeObject<Messageinfo>(app.data.ToString());

            if (sErrorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, sErrorMsg);
                return;
            }
            // Message detail lookup is delegated with both the parsed data and the envelope.
            WeChatZMProc.WeChatGetMessageInfo(out respParam, reqParam, app);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respParam).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取会员权益
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipMSED(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = String.Empty;//下行数据json串
            CrmAppInterface respParam = new CrmAppInterface();
            string sErrorMsg = string.Empty;
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                sErrorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, sErrorMsg);//错误信息拼串
                return;
            }
            // The request type defaults to an empty GetEDinfo, following the unchecked-data
            // pattern of the message-detail handler.
            GetEDinfo reqParam = new GetEDinfo();
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // No null check follows; the processing call gets either this parsed object or the
            // default one.
            if (app != null && app.data != null)
                reqParam = JsonConvert.DeserializeObject<GetEDinfo>(app.data.ToString());

            if (sErrorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, sErrorMsg);
                return;
            }
            // WeChatZMProc.WeChatGetVipEd builds the response from the parsed data and the
            // envelope.
            WeChatZMProc.WeChatGetVipEd(out respParam, reqParam, app);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respParam).Replace("\r\n", "");

        }

        /// <summary>
        /// 获取订单列表
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetOrderListForBplateForm(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = String.Empty;//下行数据json串
            CrmAppInterface respParam = new CrmAppInterface();
            string sErrorMsg = string.Empty;
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                sErrorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, sErrorMsg);//错误信息拼串
                return;
            }
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            // Unlike the sign-up handlers, reqParam starts as null here, so a missing envelope or
            // data member fails the check below with the data-missing message.
            WeChatGetOrderListForBplateForm_P reqParam = null;
            if (app != null && app.data != null)
                reqParam = JsonConvert.DeserializeObject<WeChatGetOrderListForBplateForm_P>(app.data.ToString());
            // This check also guards the steps after it: app.timestamp, app.sign and
            // reqParam.pageNo are read only once sErrorMsg is empty, which requires both app and
            // reqParam to be non-null.
            if (sErrorMsg.Length == 0 && reqParam == null)
            {
                sErrorMsg = "非法请求：缺少必要参数data";
            }

            //验签
            if (sErrorMsg.Length == 0)
            {
                // CheckSign checks the parsed data against the envelope's timestamp and sign and
                // writes its own text into sErrorMsg; a false result replaces that text with the
                // signature-failure message. A true result keeps whatever CheckSign wrote, and
                // since each later step needs sErrorMsg empty, any text left there still ends in a
                // failure.
                bool bRet = CrmPubUtils.CheckSign(reqParam, app.timestamp, app.sign, out sErrorMsg);
                if (!bRet)
                {
                    sErrorMsg = "签名失败";
                }
            }


            // Only negative page numbers are refused, so 0 is accepted; for example pageNo 0 with
            // pageSize 20 passes both paging checks.
            if (sErrorMsg.Length == 0 && reqParam.pageNo < 0)
            {
                sErrorMsg = "非法请求：缺少必要参数 页码";
            }
            // pageSize must be strictly positive: a pageSize of 0 or -5 fails with the page-size
            // message even when pageNo is valid.
            if (sErrorMsg.Length == 0 && !(reqParam.pageSize > 0))
            {
                sErrorMsg = "非法请求：缺少必要参数 分页数量";
            }
            // The first failure wins because each check runs only while sErrorMsg is empty; a
            // request without data never reaches the signature or paging checks.
            if (sErrorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, sErrorMsg);
                return;
            }
            // Only a signed request with valid paging reaches WeChatVipSaleBillProc, together with
            // its envelope.
            WeChatVipSaleBillProc.WeChatGetOrderListForBplateForm(out respParam, reqParam, app);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respParam).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取订单详情
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetOrderInfoForBplateForm(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = String.Empty;//下行数据json串
            CrmAppInterface respParam = new CrmAppInterface();
            string sErrorMsg = string.Empty;
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                sErrorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, sErrorMsg);//错误信息拼串
                return;
            }
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            // A null start means a missing envelope or data member fails the next check instead of
            // reaching the signature step.
            WeChatGetOrderInfoForBplateForm_P reqParam = null;
            if (app != null && app.data != null)
                reqParam = JsonConvert.DeserializeObject<WeChatGetOrderInfoForBplateForm_P>(app.data.ToString());
            if (sErrorMsg.Length == 0 && reqParam == null)
            {
                sErrorMsg = "非法请求：缺少必要参数data";
            }
            //验签
            if (sErrorMsg.Length == 0)
            {
                // The signature covers the parsed order-detail parameters and uses the envelope's
                // timestamp and sign; a false result is reported with the fixed signature-failure
                // text.
                bool bRet = CrmPubUtils.CheckSign(reqParam, app.timestamp, app.sign, out sErrorMsg);
                if (!bRet)
                {
                    sErrorMsg = "签名失败";
                }
            }
            // orderNo is checked after the signature, so an unsigned request without an order
            // number reports the signature failure rather than the missing number.
            if (sErrorMsg.Length == 0 && string.IsNullOrEmpty(reqParam.orderNo))
            {
                sErrorMsg = "非法请求：缺少必要参数 单号";
            }
            if (sErrorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, sErrorMsg);
                return;
            }
            // The order-detail lookup is reached only after data, signature and order-number
            // checks all pass.
            WeChatVipSaleBillProc.WeChatGetOrderInfoForBplateForm(out respParam, reqParam, app);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respParam).Replace("\r\n", "");
        }

        #region 消费者

        /// <summary>
        /// 获取会员权益信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipCardGroupInfo(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = String.Empty;//下行数据json串
            CrmAppInterface respParam = new CrmAppInterface();
            string sErrorMsg = string.Empty;
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                sErrorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, sErrorMsg);//错误信息拼串
                return;
            }
            AppHtml5Interface reqParam = new AppHtml5Interface();
            // Member benefit information is fetched from the envelope alone, with no data type and
            // no signature check.
            reqParam = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (sErrorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, sErrorMsg);
                return;
            }
            // WeChatGetVipGroupInfo gets the envelope, and its out result becomes the response.
            WeChatZMProc.WeChatGetVipGroupInfo(out respParam, reqParam);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respParam).Replace("\r\n", "");
        }

        #endregion

        #region 3201_获取会员飞行信息
        /// <summary>
        /// 3201_获取会员飞行信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetFlyInfoForBplateForm(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = String.Empty;//下行数据json串
            CrmAppInterface respParam = new CrmAppInterface();
            string sErrorMsg = string.Empty;
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                sErrorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, sErrorMsg);//错误信息拼串
                return;
            }
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // reqParam stays null when the envelope or data member is missing, which the next
            // check turns into the data-missing failure.
            WeChatGetFly reqParam = null;
            if (app != null && app.data != null)
                reqParam = JsonConvert.DeserializeObject<WeChatGetFly>(app.data.ToString());
            if (sErrorMsg.Length == 0 && reqParam == null)
            {
                sErrorMsg = "非法请求：缺少必要参数data";
            }
            //验签
            if (sErrorMsg.Length == 0)
            {
                // Signature verification runs on the parsed flight query before any field is
                // inspected, and only when the data check has passed.
                bool bRet = CrmPubUtils.CheckSign(reqParam, app.timestamp, app.sign, out sErrorMsg);
                if (!bRet)
                {
                    sErrorMsg = "签名失败";
                }
            }
            // A null or empty idNo fails; a value made only of spaces passes IsNullOrEmpty and
            // goes on to the processing call.
            if (sErrorMsg.Length == 0 && string.IsNullOrEmpty(reqParam.idNo))
            {
                sErrorMsg = "非法请求：缺少必要参数 身份证号";
            }
            if (sErrorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, sErrorMsg);
                return;
            }
            // The flight lookup receives the verified parameters and the envelope.
            WeChatZMProc.WeChatGetFlyInfoForBplateForm(out respParam, reqParam, app);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respParam).Replace("\r\n", "");
        }
        #endregion

        #region 3401_修改会员飞行信息
        /// <summary>
        /// 3401_修改会员飞行信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerUpdateFlyInfoForBplateForm(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = String.Empty;//下行数据json串
            CrmAppInterface respParam = new CrmAppInterface();
            string sErrorMsg = string.Empty;
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                sErrorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, sErrorMsg);//错误信息拼串
                return;
            }
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // The flight update follows the signed-handler pattern: reqParam starts null and is
            // set only from a present data member.
            WeChatUpdateFlyInfo reqParam = null;
            if (app != null && app.data != null)
                reqParam = JsonConvert.DeserializeObject<WeChatUpdateFlyInfo>(app.data.ToString());
            if (sErrorMsg.Length == 0 && reqParam == null)
            {
                sErrorMsg = "非法请求：缺少必要参数data";
            }
            //验签
            if (sErrorMsg.Length == 0)
            {
                // As with the flight lookup, a false signature result replaces CheckSign's message
                // with the fixed failure text.
                bool bRet = CrmPubUtils.CheckSign(reqParam, app.timestamp, app.sign, out sErrorMsg);
                if (!bRet)
                {
                    sErrorMsg = "签名失败";
                }
            }
            // idNo is the only field this handler requires; other update fields reach
            // WeChatUpdateFlyInfoForBplateForm unchecked.
            if (sErrorMsg.Length == 0 && string.IsNullOrEmpty(reqParam.idNo))
            {
                sErrorMsg = "非法请求：缺少必要参数 身份证号";
            }
            if (sErrorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, sErrorMsg);
                return;
            }
            // The processing call performs the update and reports the outcome through respParam.
            WeChatZMProc.WeChatUpdateFlyInfoForBplateForm(out respParam, reqParam, app);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respParam).Replace("\r\n", "");
        }
        #endregion

        #region 3301_获取会员飞行历史信息
        /// <summary>
        /// 3301_获取会员飞行历史信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetFlyHistoryInfoForBplateForm(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = String.Empty;//下行数据json串
            CrmAppInterface respParam = new CrmAppInterface();
            string sErrorMsg = string.Empty;
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                sErrorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, sErrorMsg);//错误信息拼串
                return;
            }
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // A missing data member leaves reqParam null, which the following check reports.
            WeChatGetFlyHistoryInfo reqParam = null;
            if (app != null && app.data != null)
                reqParam = JsonConvert.DeserializeObject<WeChatGetFlyHistoryInfo>(app.data.ToString());
            if (sErrorMsg.Length == 0 && reqParam == null)
            {
                sErrorMsg = "非法请求：缺少必要参数data";
            }
            //验签
            if (sErrorMsg.Length == 0)
            {
                // The history request must pass the same signature check as the other flight
                // handlers.
                bool bRet = CrmPubUtils.CheckSign(reqParam, app.timestamp, app.sign, out sErrorMsg);
                if (!bRet)
                {
                    sErrorMsg = "签名失败";
                }
            }
            // The ID number is the one required field; an empty string fails just as null does.
            if (sErrorMsg.Length == 0 && string.IsNullOrEmpty(reqParam.idNo))
            {
                sErrorMsg = "非法请求：缺少必要参数 身份证号";
            }
            if (sErrorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, sErrorMsg);
                return;
            }
            // The history lookup receives the verified parameters and the envelope.
            WeChatZMProc.WeChatGetFlyHistoryInfoForBplateForm(out respParam, reqParam, app);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respParam).Replace("\r\n", "");
        }
        #endregion



        #region 3001_获取购券卡
        /// <summary>
        /// 3001_获取购券卡
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetBuyCouponPackageRuleList(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = String.Empty;//下行数据json串
            CrmAppInterface respParam = new CrmAppInterface();
            string sErrorMsg = string.Empty;
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                sErrorMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, sErrorMsg);//错误信息拼串
                return;
            }
            // There is no request-specific type here: reqParam stays an empty string and is what
            // CheckSign receives as the signed content, so the check uses only the envelope's
            // timestamp and sign.
            string reqParam = string.Empty;
            AppHtml5Interface app = new AppHtml5Interface();
            // The envelope's data member is never read in this handler.
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            //验签
            if (sErrorMsg.Length == 0)
            {
                // sErrorMsg is still empty at this point, so the signature check runs on every
                // request that got past the empty-body test.
                bool bRet = CrmPubUtils.CheckSign(reqParam, app.timestamp, app.sign, out sErrorMsg);
                if (!bRet)
                {
                    sErrorMsg = "签名失败";
                }
            }
            if (sErrorMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, sErrorMsg);
                return;
            }
            // Only the envelope goes to WeChatBuyCouponPayProc; reqParam serves solely as the
            // signature input.
            WeChatBuyCouponPayProc.WeChatGetBuyCouponPackageRuleList(out respParam, app);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respParam).Replace("\r\n", "");
            }
        #endregion
    }
}
