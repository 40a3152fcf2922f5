/*
 * Handles the shop-side JSON requests of the WeChat interface: store and city lookups, store
 * changes, alliance company listings, coupon listing and claiming, a lucky-draw game, and
 * points-for-gift redemption. Each handler takes the raw request body, rejects a null or empty
 * body, and parses it into an AppHtml5Interface envelope. Most handlers then parse the envelope's
 * data a second time into a typed condition object. Signed handlers check the signature over that
 * object against the envelope's timestamp and sign before range-checking its fields, and the first
 * failure becomes a SpellFailJson reply with code 2. Otherwise a static Proc class fills a
 * CrmAppInterface, which is serialized with its CRLF pairs stripped to form the response.
 */
using BravaLia.Crm.AppServer;
using System;
using System.Web;

namespace CrmAppServerWeb
{
    public partial class WeChatInterface : IHttpHandler
    {
        #region 微信请求名 
        //----------------------------微信小店的请求名   BEGIN	

        //客户获取店铺
        private const string WeChatGetAllianceCompany = "WeChat.getAllianceCompany";
        /// <summary>
        /// Request names are plain strings made of WeChat. plus an action. The MC suffix marks the
        /// multi-exchange gift requests, and the APP or App suffix marks the app requests, each
        /// with a like-named handler below.
        /// </summary>
        private const string WeChatGetAllianceCompanyDetail = "WeChat.getAllianceCompanyDetail";

        private const string WeChatGetCityList = "WeChat.getCityList";
        private const string WeChatSubmitChangeStore = "WeChat.submitChangeStore";
        /// <summary>
        /// The store change names use the mixed-case App suffix, while the coupon name below uses
        /// upper-case APP, so the two suffixes are different strings.
        /// </summary>
        private const string WeChatSubmitChangeStoreApp = "WeChat.submitChangeStoreApp";
        //优惠券
        private const string WeChatGetCouponBill = "WeChat.getCouponBill";
        /// <summary>
        /// Differs from WeChat.getCouponBill only in its APP suffix; its handler needs data to be
        /// present, while the plain coupon list handler accepts a request without data.
        /// </summary>
        private const string WeChatGetCouponBillAPP = "WeChat.getCouponBillAPP";
        private const string WeChatReceiveCoupon = "WeChat.receiveCoupon";
        //自助游戏抽奖
        private const string WeChatGetTryMyLuckRule = "WeChat.getTryMyLuckRule";
        /// <summary>
        /// The rule read and the draw submit share a type ID in their data, and the submit also
        /// carries a bill ID.
        /// </summary>
        private const string WeChatSubmitTryMyLuck = "WeChat.submitTryMyLuck";

        //积分兑礼小程序
        private const string WeChatGetGiftByCentRule = "WeChat.getGiftByCentRule";
        private const string WeChatGetGiftByCentDetail = "WeChat.getGiftByCentDetail";
        /// <summary>
        /// Detail and submit both check billId and giftId, and the submit also checks giftNumber.
        /// </summary>
        private const string WeChatSubmitGiftByCent = "WeChat.submitGiftByCent";

        //积分兑礼多次兑换小程序
        private const string WeChatGetGiftByCentRuleMC = "WeChat.getGiftByCentRuleMC";
        private const string WeChatGetGiftByCentDetailMC = "WeChat.getGiftByCentDetailMC";
        /// <summary>
        /// The MC submit has the same checks as WeChat.submitGiftByCent plus a store ID of 0 or
        /// more.
        /// </summary>
        private const string WeChatSubmitGiftByCentMC = "WeChat.submitGiftByCentMC";

        ////-----------------------------微信小店的请求名 END，

        #endregion

        #region 接口逻辑代码

        private void WeChatServerGetCityList(string reqJsonStr, out string respJsonStr)
        {
            // Returns the city list from the envelope alone: no typed data object is parsed, and
            // the envelope goes straight to WeChatStoreInfoProc.WeChatGetCityList.
            respJsonStr = string.Empty;
            // Each Proc method takes this variable as an out argument, so this initial instance is
            // always overwritten before it is serialized.
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string errmsg = string.Empty;


            // A null or zero-length body fails at once. Whitespace-only text passes this test and
            // goes on to the JSON parser.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errmsg = "非法请求：缺少必要参数";
                // Code 2 is the only failure code used in this file, so only the message text
                // tells the failures apart.
                respJsonStr = SpellFailJson(2, errmsg);
                return;
            }

            AppHtml5Interface para = new AppHtml5Interface();
            // Json.NET throws on malformed JSON, so a bad body leaves this method through an
            // exception rather than a fail reply. A body holding the literal null yields a null
            // para, and here that null is passed on as it is.
            para = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
           
            if (errmsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errmsg);
            }
            else
            {
                WeChatStoreInfoProc.WeChatGetCityList(out crmAppInterface, para);

                // Json_ToShortDateString produces the reply text. Replace then removes every CRLF
                // pair, but a lone LF would stay in the output.
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

            }
        }
        /// <summary>
        /// Changes the store. The data must parse to a WeChatConditionOfStoreId, pass the signature
        /// check and carry a storeId of 0 or more before
        /// WeChatStoreInfoProc.WeChatSubmitChangeStore runs with both the condition and the
        /// envelope.
        /// </summary>
        private void WeChatServerSubmitChangeStore(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string errmsg = string.Empty;


            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errmsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errmsg);
                return;
            }

            AppHtml5Interface para = new AppHtml5Interface();
            // The new instance is discarded once DeserializeObject returns, so para holds only
            // what the body parsed to.
            para = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            //具体的参数信息解析
            WeChatConditionOfStoreId pStoreId = null;
            // Testing para first covers a body that parses to null. para.data is turned back into
            // text with ToString and then parsed again into the typed condition.
            if (para != null && para.data !=null)
            {
                pStoreId = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatConditionOfStoreId>(para.data.ToString());
            }

            //验证请求的有效性
            if (errmsg.Length == 0 && pStoreId == null)
            {
                // A missing data object stops here. Every later test requires an empty errmsg, so
                // para.timestamp is never read when para itself is null.
                errmsg = "非法请求：缺少必要参数data";
            }
            if (errmsg.Length == 0)
            {
                // CheckSign receives the parsed object, not the raw data text, along with the
                // envelope's timestamp and sign. On failure, any message it wrote to errmsg is
                // replaced by the fixed 签名失败 text, and the field checks below are skipped.
                bool bOk = CrmPubUtils.CheckSign(pStoreId, para.timestamp, para.sign, out errmsg);
                if (!bOk)
                {
                    errmsg = "签名失败";
                }
            }
            // Only negative values fail here, so storeId 0 passes. For example, storeId -1 with a
            // valid signature returns the store-ID message, while storeId 0 reaches the Proc.
            if (errmsg.Length == 0 && pStoreId.storeId <0)
            {
                errmsg = "非法请求：缺少必要参数门店ID";
            }
            if (errmsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errmsg);
            }
            else
            {

                // The Proc gets the checked condition first and the envelope second, and its out
                // result replaces crmAppInterface.
                WeChatStoreInfoProc.WeChatSubmitChangeStore(out crmAppInterface, pStoreId, para);

                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

            }
        }
        /// <summary>
        /// Follows the same parse, null, signature and store-ID order as
        /// WeChatServerSubmitChangeStore, but dispatches to WeChatSubmitChangeStoreApp with a
        /// stricter store-ID rule.
        /// </summary>
        private void WeChatServerSubmitChangeStoreApp(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string errmsg = string.Empty;


            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errmsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errmsg);
                return;
            }


            AppHtml5Interface para = new AppHtml5Interface();
            para = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            //具体的参数信息解析
            WeChatConditionOfStoreId pStoreId = null;
            if (para != null && para.data != null)
            {
                // If data has no storeId, the parsed object still exists and passes the null test,
                // so only the range test below can catch the value.
                pStoreId = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatConditionOfStoreId>(para.data.ToString());
            }

            //验证请求的有效性
            if (errmsg.Length == 0 && pStoreId == null)
            {
                errmsg = "非法请求：缺少必要参数data";
            }
            if (errmsg.Length == 0)
            {
                bool bOk = CrmPubUtils.CheckSign(pStoreId, para.timestamp, para.sign, out errmsg);
                if (!bOk)
                {
                    errmsg = "签名失败";
                }
            }
            // Because the test is <=, the value 0 is rejected: storeId 0 gets the store-ID message
            // here, although it passes the plain store change.
            if (errmsg.Length == 0 && pStoreId.storeId <= 0)
            {
                errmsg = "非法请求：缺少必要参数门店ID";
            }
            if (errmsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errmsg);
            }
            else
            {

                // Reached only with a signed condition whose storeId is at least 1.
                WeChatStoreInfoProc.WeChatSubmitChangeStoreApp(out crmAppInterface, pStoreId, para);

                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

            }
        }

        /// <summary>
        /// Lists alliance companies. Only the envelope is parsed, and it goes to
        /// WeChatAllianceCompanyProc.WeChatGetAllianceCompany without a typed data object.
        /// </summary>
        private void WeChatServerGetAllianceCompany(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string errmsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errmsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errmsg);
                return;
            }

            AppHtml5Interface para = new AppHtml5Interface();
            para = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (errmsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errmsg);
            }
            else
            {

                WeChatAllianceCompanyProc.WeChatGetAllianceCompany(out crmAppInterface, para);

                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

            }
        }

        /// <summary>
        /// Fetches one alliance company. The data parses to a WeChatConditionOfId whose id must be
        /// at least 1 after the signature check; for example, a signed request with id 0 returns
        /// the missing-id message.
        /// </summary>
        private void WeChatServerGetAllianceCompanyDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string errmsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errmsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errmsg);
                return;
            }

            AppHtml5Interface para = new AppHtml5Interface();
            para = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            //具体的参数信息解析
            WeChatConditionOfId pStoreId = null;
            if (para != null && para.data != null)
            {
                // The variable is named pStoreId but holds a WeChatConditionOfId, and only its id
                // field is range-checked.
                pStoreId = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatConditionOfId>(para.data.ToString());
            }

            //验证请求的有效性
            if (errmsg.Length == 0 && pStoreId == null)
            {
                errmsg = "非法请求：缺少必要参数data";
            }
            if (errmsg.Length == 0)
            {
                bool bOk = CrmPubUtils.CheckSign(pStoreId, para.timestamp, para.sign, out errmsg);
                if (!bOk)
                {
                    errmsg = "签名失败";
                }
            }
            if (errmsg.Length == 0 && pStoreId.id <= 0)
            {
                errmsg = "非法请求：缺少必要参数id";
            }
            if (errmsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errmsg);
            }
            else
            {

                // The Proc receives the condition first and the envelope second.
                WeChatAllianceCompanyProc.WeChatGetAllianceCompanyDetail(out crmAppInterface, pStoreId, para);

                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
            }
        }

        //优惠券领取
        private void WeChatServerGetCouponBill(string reqJsonStr, out string respJsonStr)
        {
            // Lists the coupon bills. The data is parsed into a WeChatRecieveCon and goes straight
            // to WeChatReceiveCouponProc.WeChatGetCouponBill with no null, signature or field test
            // in this method.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string errmsg = string.Empty;


            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errmsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errmsg);
                return;
            }

            AppHtml5Interface para = new AppHtml5Interface();
            para = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            //具体的参数信息解析
            WeChatRecieveCon pStoreId = null;
            if (para != null && para.data != null)
            {
                // pStoreId stays null when para or para.data is null, and it is passed on in that
                // state.
                pStoreId = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatRecieveCon>(para.data.ToString());
            }

            if (errmsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errmsg);
            }
            else
            {

                // The envelope comes before the condition object in this call, the reverse of the
                // order used by the signed handlers.
                WeChatReceiveCouponProc.WeChatGetCouponBill(out crmAppInterface, para ,pStoreId);

                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

            }
        }
        /// <summary>
        /// Parses the request the same way as WeChatServerGetCouponBill but dispatches to
        /// WeChatGetCouponBillCenter. The condition object may be null when data is absent.
        /// </summary>
        private void WeChatServerGetCouponBillCenter(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string errmsg = string.Empty;


            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errmsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errmsg);
                return;
            }

            AppHtml5Interface para = new AppHtml5Interface();
            para = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            //具体的参数信息解析
            WeChatRecieveCon pStoreId = null;
            if (para != null && para.data != null)
            {
                pStoreId = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatRecieveCon>(para.data.ToString());
            }

            if (errmsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errmsg);
            }
            else
            {

                WeChatReceiveCouponProc.WeChatGetCouponBillCenter(out crmAppInterface, para, pStoreId);

                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

            }
        }
        /// <summary>
        /// App coupon listing. Data must be present, but no signature is checked, and only one
        /// field of it is passed on.
        /// </summary>
        private void WeChatServerGetCouponBillAPP(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string errmsg = string.Empty;


            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errmsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errmsg);
                return;
            }

            AppHtml5Interface para = new AppHtml5Interface();
            para = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            //具体的参数信息解析
            WeChatRecieveCon pStoreId = null;
            if (para != null && para.data != null)
            {
                pStoreId = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatRecieveCon>(para.data.ToString());
            }

            // This null test must come before the call below, which reads pStoreId.storeId;
            // without it, a request lacking data would throw there.
            if (errmsg.Length == 0 && pStoreId == null)
            {
                errmsg = "非法请求：缺少必要参数data";
            }
            if (errmsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errmsg);
            }
            else
            {

                // Only the storeId field is passed, with no range test, so any value, including a
                // negative one, reaches WeChatGetCouponBillAPP.
                WeChatReceiveCouponProc.WeChatGetCouponBillAPP(out crmAppInterface, para, pStoreId.storeId);

                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

            }
        }
        /// <summary>
        /// Claims a coupon. After the data and signature tests, four fields are range-checked in
        /// the order ruleId, billId, couponId, storeId, and the first failure sets the message.
        /// </summary>
        private void WeChatServerReceiveCoupon(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string errmsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errmsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errmsg);
                return;
            }

            AppHtml5Interface para = new AppHtml5Interface();
            para = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            //具体的参数信息解析
            WeChatRecieveCoupon pInfo = null;
            if (para != null && para.data != null)
            {
                pInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatRecieveCoupon>(para.data.ToString());
            }

            //验证请求的有效性
            if (errmsg.Length == 0 && pInfo == null)
            {
                errmsg = "非法请求：缺少必要参数data";
            }
            if (errmsg.Length == 0)
            {
                bool bOk = CrmPubUtils.CheckSign(pInfo, para.timestamp, para.sign, out errmsg);
                if (!bOk)
                {
                    errmsg = "签名失败";
                }
            }

            // ruleId and billId must each be at least 1, while couponId and storeId only need to
            // be 0 or more. For example, ruleId 3, billId 7, couponId 0, storeId 0 passes, but
            // billId 0 stops at the bill-ID message.
            if (errmsg.Length == 0 && pInfo.ruleId <= 0)
            {
                errmsg = "非法请求：缺少必要参数规则ID";
            }
            if (errmsg.Length == 0 && pInfo.billId <= 0)
            {
                errmsg = "非法请求：缺少必要参数单据ID";
            }
            // A couponId of 0 is accepted here; only a negative value fails.
            if (errmsg.Length == 0 && pInfo.couponId < 0)
            {
                errmsg = "非法请求：缺少必要参数优惠券ID";
            }
            if (errmsg.Length == 0 && pInfo.storeId < 0)
            {
                errmsg = "非法请求：缺少必要参数门店ID";
            }
            if (errmsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errmsg);
            }
            else
            {

                // Here the condition comes before the envelope, unlike in the coupon list calls.
                WeChatReceiveCouponProc.WeChatReceiveCoupon(out crmAppInterface, pInfo, para);

                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
            }
        }
        //自助游戏抽奖
        private void WeChatServerGetTryMyLuckRule(string reqJsonStr, out string respJsonStr)
        {
            // Reads the lucky-draw rule for one type. The data parses to a WeChatSubmitLuckType,
            // is signature-checked, and must have a typeId of at least 1 before
            // WeChatGameProc.WeChatGetTryMyLuckRule runs.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string errmsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errmsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errmsg);
                return;
            }

            AppHtml5Interface para = new AppHtml5Interface();
            para = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            //具体的参数信息解析
            WeChatSubmitLuckType pInfo = null;
            if (para != null && para.data != null)
            {
                pInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatSubmitLuckType>(para.data.ToString());
            }

            //验证请求的有效性
            if (errmsg.Length == 0 && pInfo == null)
            {
                errmsg = "非法请求：缺少必要参数data";
            }
            if (errmsg.Length == 0)
            {
                bool bOk = CrmPubUtils.CheckSign(pInfo, para.timestamp, para.sign, out errmsg);
                if (!bOk)
                {
                    errmsg = "签名失败";
                }
            }

            // A typeId of 0 or below returns the draw-type message, and WeChatGameProc is not
            // called.
            if (errmsg.Length == 0 && pInfo.typeId <= 0)
            {
                errmsg = "非法请求：缺少必要参数 抽奖类型";
            }
            if (errmsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errmsg);
            }
            else
            {

                WeChatGameProc.WeChatGetTryMyLuckRule(out crmAppInterface, pInfo, para);

                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

            }
        }
        /// <summary>
        /// Submits a draw. The data parses to a WeChatSubmitLuckInfo, and after the signature
        /// check, typeId and then billId must each be at least 1.
        /// </summary>
        private void WeChatServerSubmitTryMyLuck(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string errmsg = string.Empty;


            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errmsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errmsg);
                return;
            }

            AppHtml5Interface para = new AppHtml5Interface();
            para = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            //具体的参数信息解析
            WeChatSubmitLuckInfo pInfo = null;
            if (para != null && para.data != null)
            {
                pInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatSubmitLuckInfo>(para.data.ToString());
            }

            //验证请求的有效性
            if (errmsg.Length == 0 && pInfo == null)
            {
                errmsg = "非法请求：缺少必要参数data";
            }
            if (errmsg.Length == 0)
            {
                bool bOk = CrmPubUtils.CheckSign(pInfo, para.timestamp, para.sign, out errmsg);
                if (!bOk)
                {
                    errmsg = "签名失败";
                }
            }

            if (errmsg.Length == 0 && pInfo.typeId <= 0)
            {
                errmsg = "非法请求：缺少必要参数 抽奖类型";
            }
            // This runs after the typeId test, so a request with both typeId 0 and billId 0
            // reports only the draw-type message.
            if (errmsg.Length == 0 && pInfo.billId <= 0)
            {
                errmsg = "非法请求：缺少必要参数 抽奖编号";
            }
            if (errmsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errmsg);
            }
            else
            {

                // Reached only with a signed condition whose typeId and billId are both positive.
                WeChatGameProc.WeChatSubmitTryMyLuck(out crmAppInterface, pInfo, para);

                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
            }
        }

        //积分兑礼小程序
        private void WeChatServerGetGiftByCentRule(string reqJsonStr, out string respJsonStr)
        {
            // Returns the points-for-gift rule from the envelope alone, passing it to
            // WeChatGiftByCentProc.WeChatGetGiftByCentRule without a typed data object.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string errmsg = string.Empty;


            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errmsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errmsg);
                return;
            }

            AppHtml5Interface para = new AppHtml5Interface();
            para = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (errmsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errmsg);
            }
            else
            {

                WeChatGiftByCentProc.WeChatGetGiftByCentRule(out crmAppInterface, para);

                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

            }
        }
        //积分兑礼小程序-多次兑换
        private void WeChatServerGetGiftByCentRuleMC(string reqJsonStr, out string respJsonStr)
        {
            // Looks up the multi-exchange rule. The data parses to a WeChatSeachGift, must be
            // non-null and signed, and then goes to WeChatGetGiftByCentRuleMC with no field range
            // test.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string errmsg = string.Empty;


            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errmsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errmsg);
                return;
            }

            AppHtml5Interface para = new AppHtml5Interface();
            para = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            //具体的参数信息解析
            WeChatSeachGift pInfo = null;
            if (para != null && para.data != null)
            {
                pInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatSeachGift>(para.data.ToString());
            }

            //验证请求的有效性
            if (errmsg.Length == 0 && pInfo == null)
            {
                errmsg = "非法请求：缺少必要参数data";
            }
            if (errmsg.Length == 0)
            {
                // When the signature fails, errmsg becomes 签名失败 and the reply is a code 2 failure
                // with that text.
                bool bOk = CrmPubUtils.CheckSign(pInfo, para.timestamp, para.sign, out errmsg);
                if (!bOk)
                {
                    errmsg = "签名失败";
                }
            }

            if (errmsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errmsg);
            }
            else
            {

                WeChatGiftByCentProc.WeChatGetGiftByCentRuleMC(out crmAppInterface, pInfo, para);

                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
            }
        }

        /// <summary>
        /// Returns the gift detail. After the data and signature tests, billId and then giftId must
        /// each be at least 1.
        /// </summary>
        private void WeChatServerGetGiftByCentDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string errmsg = string.Empty;


            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errmsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errmsg);
                return;
            }

            AppHtml5Interface para = new AppHtml5Interface();
            para = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            //具体的参数信息解析
            WeChatGetGiftByCentDetail pInfo = null;
            if (para != null && para.data != null)
            {
                pInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatGetGiftByCentDetail>(para.data.ToString());
            }

            //验证请求的有效性
            if (errmsg.Length == 0 && pInfo == null)
            {
                errmsg = "非法请求：缺少必要参数data";
            }
            if (errmsg.Length == 0)
            {
                bool bOk = CrmPubUtils.CheckSign(pInfo, para.timestamp, para.sign, out errmsg);
                if (!bOk)
                {
                    errmsg = "签名失败";
                }
            }


            // The billId test reports the rule-ID message. For example, billId 0 with giftId 5
            // returns that message, and the giftId test is skipped because errmsg is no longer
            // empty.
            if (errmsg.Length == 0 && pInfo.billId <= 0)
            {
                errmsg = "非法请求：缺少必要参数 规则ID";
            }
            if (errmsg.Length == 0 && pInfo.giftId <= 0)
            {
                errmsg = "非法请求：缺少必要参数 礼品ID";
            }

            if (errmsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errmsg);
            }
            else
            {

                // The checked condition and the envelope go to
                // WeChatGiftByCentProc.WeChatGetGiftByCentDetail, which fills the out result.
                WeChatGiftByCentProc.WeChatGetGiftByCentDetail(out crmAppInterface, pInfo, para);

                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

            }
        }
        /// <summary>
        /// Applies the same checks as WeChatServerGetGiftByCentDetail to a
        /// WeChatGetGiftByCentDetailMC object, then dispatches to WeChatGetGiftByCentDetailMC.
        /// </summary>
        private void WeChatServerGetGiftByCentDetailMC(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string errmsg = string.Empty;


            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errmsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errmsg);
                return;
            }

            AppHtml5Interface para = new AppHtml5Interface();
            para = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            //具体的参数信息解析
            WeChatGetGiftByCentDetailMC pInfo = null;
            if (para != null && para.data != null)
            {
                pInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatGetGiftByCentDetailMC>(para.data.ToString());
            }

            //验证请求的有效性
            if (errmsg.Length == 0 && pInfo == null)
            {
                errmsg = "非法请求：缺少必要参数data";
            }
            if (errmsg.Length == 0)
            {
                bool bOk = CrmPubUtils.CheckSign(pInfo, para.timestamp, para.sign, out errmsg);
                if (!bOk)
                {
                    errmsg = "签名失败";
                }
            }


            // As in the single-exchange detail, a non-positive billId reports the rule-ID message.
            if (errmsg.Length == 0 && pInfo.billId <= 0)
            {
                errmsg = "非法请求：缺少必要参数 规则ID";
            }
            if (errmsg.Length == 0 && pInfo.giftId <= 0)
            {
                errmsg = "非法请求：缺少必要参数 礼品ID";
            }

            if (errmsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errmsg);
            }
            else
            {

                WeChatGiftByCentProc.WeChatGetGiftByCentDetailMC(out crmAppInterface, pInfo, para);

                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

            }
        }

        /// <summary>
        /// Redeems points for a gift. After the signature check, billId, giftId and giftNumber must
        /// each be at least 1, tested in that order.
        /// </summary>
        private void WeChatServerSubmitGiftByCent(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string errmsg = string.Empty;


            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errmsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errmsg);
                return;
            }

            AppHtml5Interface para = new AppHtml5Interface();
            para = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            //具体的参数信息解析
            WeChatSubmitGiftByCent pInfo = null;
            if (para != null && para.data != null)
            {
                pInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatSubmitGiftByCent>(para.data.ToString());
            }

            //验证请求的有效性
            if (errmsg.Length == 0 && pInfo == null)
            {
                errmsg = "非法请求：缺少必要参数data";
            }
            if (errmsg.Length == 0)
            {
                bool bOk = CrmPubUtils.CheckSign(pInfo, para.timestamp, para.sign, out errmsg);
                if (!bOk)
                {
                    errmsg = "签名失败";
                }
            }


            if (errmsg.Length == 0 && pInfo.billId <= 0)
            {
                errmsg = "非法请求：缺少必要参数 规则ID";
            }
            if (errmsg.Length == 0 && pInfo.giftId <= 0)
            {
                errmsg = "非法请求：缺少必要参数 礼品ID";
            }
            // giftNumber must be positive. For example, billId 5, giftId 3, giftNumber 0 passes
            // the first two tests and returns the gift-quantity message.
            if (errmsg.Length == 0 && pInfo.giftNumber <= 0)
            {
                errmsg = "非法请求：缺少必要参数 礼品数量";
            }
            if (errmsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errmsg);
            } 
            else
            {

                // Reached only when all three fields are positive and the signature matched.
                WeChatGiftByCentProc.WeChatSubmitGiftByCent(out crmAppInterface, pInfo, para);

                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

            }
        }
        /// <summary>
        /// Handles multi-exchange redemption. It adds a storeId test after the three positive-value
        /// tests used by WeChatServerSubmitGiftByCent.
        /// </summary>
        private void WeChatServerSubmitGiftByCentMC(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();
            string errmsg = string.Empty;


            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errmsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errmsg);
                return;
            }

            AppHtml5Interface para = new AppHtml5Interface();
            para = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            //具体的参数信息解析
            WeChatSubmitGiftByCentMC pInfo = null;
            if (para != null && para.data != null)
            {
                pInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatSubmitGiftByCentMC>(para.data.ToString());
            }

            //验证请求的有效性
            if (errmsg.Length == 0 && pInfo == null)
            {
                errmsg = "非法请求：缺少必要参数data";
            }
            if (errmsg.Length == 0)
            {
                bool bOk = CrmPubUtils.CheckSign(pInfo, para.timestamp, para.sign, out errmsg);
                if (!bOk)
                {
                    errmsg = "签名失败";
                }
            }


            if (errmsg.Length == 0 && pInfo.billId <= 0)
            {
                errmsg = "非法请求：缺少必要参数 规则ID";
            }
            if (errmsg.Length == 0 && pInfo.giftId <= 0)
            {
                errmsg = "非法请求：缺少必要参数 礼品ID";
            }
            if (errmsg.Length == 0 && pInfo.giftNumber <= 0)
            {
                errmsg = "非法请求：缺少必要参数 礼品数量";
            }
            // storeId 0 is accepted here; only negative values fail. For example, billId 5, giftId
            // 3, giftNumber 2, storeId -1 returns the store-ID message, while storeId 0 reaches
            // WeChatSubmitGiftByCentMC.
            if (errmsg.Length == 0 && pInfo.storeId <0)
            {
                errmsg = "非法请求：缺少必要参数 门店ID";
            }
            if (errmsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errmsg);
            }
            else
            {

                // The condition and the envelope go to
                // WeChatGiftByCentProc.WeChatSubmitGiftByCentMC, whose out result becomes the
                // reply after serialization.
                WeChatGiftByCentProc.WeChatSubmitGiftByCentMC(out crmAppInterface, pInfo, para);

                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");

            }
        }


        #endregion

    }
}
