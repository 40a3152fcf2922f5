/*
 * Handles WeChat-side requests for VIP card benefits, lottery records, registration screens,
 * coupons, game-coin sales, sign-in lists and the CentPay password, each as a private method that
 * takes request JSON and returns response JSON through an out parameter. Every handler first
 * rejects a null or empty body, then deserializes it into an AppHtml5Interface envelope. Some
 * handlers pass the envelope straight to a Proc class. The others also parse the envelope's data
 * into a typed condition, verify it with CrmPubUtils.CheckSign against the envelope's timestamp
 * and sign, check required fields, and only then call the Proc. Validation uses one message string
 * in which the first failure wins, because every later check is guarded by that string still being
 * empty.
 */
using BravaLia.Crm.AppServer;
using CRMAppServerProc.src.Crm.Server;
using System;
using System.Web;
using System.Security.Cryptography;

namespace CrmAppServerWeb
{
    public partial class WeChatInterface : IHttpHandler
    {
        #region 微信用户查询VIP卡的权益的接口

        /// <summary>
        /// Pass-through handler: only the envelope goes to
        /// WeChatVipCardBenefitsProc.WeChatGetBenefitsVipType, with no data parsing, signature
        /// check or field check in this method, so anything the Proc needs must come from the
        /// envelope itself.
        /// </summary>
        private void WeChatServerGetBenefitsVipType(string reqJsonStr, out string respJsonStr)
        {
            // Gives the out parameter a value up front; each exit then overwrites it with either a
            // failure JSON from SpellFailJson or the serialized result.
            respJsonStr = string.Empty;
            // Placeholder only: the Proc call assigns SearchInterface through its out parameter,
            // replacing this instance.
            CrmAppInterface SearchInterface = new CrmAppInterface();

            string ReqBodyMsg = string.Empty;
            // An absent or zero-length body is answered with failure code 2 and the
            // missing-parameter message before any deserialization is attempted.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            AppHtml5Interface AppRecogData = new AppHtml5Interface();
            // Replaces the instance created on the line above; malformed JSON makes Newtonsoft
            // throw, and nothing in this method catches the exception.
            AppRecogData = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (ReqBodyMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            // The content the Proc puts into SearchInterface, whether success or failure, is what
            // the client receives, since no status is checked here.
            WeChatVipCardBenefitsProc.WeChatGetBenefitsVipType(out SearchInterface, AppRecogData);
            // The serialized result has every CR LF pair removed; a lone line feed is left as is.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(SearchInterface).Replace("\r\n", "");
        }

        #endregion

        #region 微信用户根据卡的类型获取权益的接口

        /// <summary>
        /// Parses data as a WeChatBenefitsListCon, verifies its signature, and requires vipType of
        /// at least -1 before asking WeChatVipCardBenefitsProc for the benefits list of that card
        /// type.
        /// </summary>
        private void WeChatServerGetBenefitsListByType(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface SearchInterface = new CrmAppInterface();

            string ReqBodyMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            AppHtml5Interface AppRecogData = new AppHtml5Interface();
            AppRecogData = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatBenefitsListCon WeChatBenefitsListData = null;
            if (AppRecogData != null && AppRecogData.data != null)
            {
                // The data member is turned back into text with ToString and parsed a second time
                // into the typed condition; when the envelope or its data is null, the condition
                // stays null and the next check reports missing data.
                WeChatBenefitsListData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatBenefitsListCon>(AppRecogData.data.ToString());
            }
            // The ReqBodyMsg.Length == 0 guard on this and on each later check makes the first
            // failing check the one reported.
            if (ReqBodyMsg.Length == 0 && WeChatBenefitsListData == null)
            {
                ReqBodyMsg = "非法请求：缺少必要参数data";
            }
            if (ReqBodyMsg.Length == 0)
            {
                // CheckSign gets the typed condition with the envelope's timestamp and sign, and
                // writes its own message into ReqBodyMsg. On false, that message is replaced by
                // the signature-failure text. On true, whatever it wrote decides whether the later
                // checks run.
                bool Result = CrmPubUtils.CheckSign(WeChatBenefitsListData , AppRecogData.timestamp , AppRecogData.sign , out ReqBodyMsg);
                if (Result == false)
                {
                    ReqBodyMsg = "签名失败";
                }
            }
            // Only values below -1 are rejected: -1 and 0 pass, -2 fails. The field is read only
            // after data parsed, since a null condition has already set the message.
            if (ReqBodyMsg.Length == 0 && WeChatBenefitsListData.vipType < -1)
            {
                ReqBodyMsg = "非法请求：缺少必要参数卡类型";
            }
            // Any message collected above ends the request with failure code 2 and that message.
            if (ReqBodyMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            // Both the typed condition and the envelope go to the Proc, which assigns
            // SearchInterface.
            WeChatVipCardBenefitsProc.WeChatGetBenefitsListByType(out SearchInterface, WeChatBenefitsListData , AppRecogData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(SearchInterface).Replace("\r\n", "");
        }

        #endregion

        #region 微信用户查询抽奖记录的接口

        /// <summary>
        /// 微信用户查询抽奖记录的接口
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetLotteryRecords(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface SearchInterface = new CrmAppInterface();

            string ReqBodyMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            // Follows the signed pattern with WeChatGetLotteryCon: parse data, check the
            // signature, then require vipId of at least -1 before WeChatLotteryProc reads the
            // lottery records.
            AppHtml5Interface AppRecogData = new AppHtml5Interface();
            AppRecogData = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetLotteryCon WeChatLotteryData = null;
            if (AppRecogData != null && AppRecogData.data != null)
            {
                WeChatLotteryData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatGetLotteryCon>(AppRecogData.data.ToString());
            }
            if (ReqBodyMsg.Length == 0 && WeChatLotteryData == null)
            {
                ReqBodyMsg = "非法请求：缺少必要参数data";
            }
            if (ReqBodyMsg.Length == 0)
            {
                bool Result = CrmPubUtils.CheckSign(WeChatLotteryData, AppRecogData.timestamp, AppRecogData.sign, out ReqBodyMsg);
                if (Result == false)
                {
                    ReqBodyMsg = "签名失败";
                }
            }
            // A vipId of -1 or 0 is accepted; only -2 and lower are refused.
            if (ReqBodyMsg.Length == 0 && WeChatLotteryData.vipId < -1)
            {
                ReqBodyMsg = "非法请求：缺少必要参数会员ID";
            }
            if (ReqBodyMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            WeChatLotteryProc.WeChatGetLotteryRecords(out SearchInterface, WeChatLotteryData, AppRecogData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(SearchInterface).Replace("\r\n", "");
        }

        #endregion

        #region 微信用户查询注册绑定界面的背景图

        /// <summary>
        /// Pass-through handler: only the envelope goes to
        /// WeChatOpenCardProc.WeChatGetRegisterBindBackGround, with no data parsing, signature
        /// check or field check here.
        /// </summary>
        private void WeChatServerGetRegisterBindBackGround(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface SearchInterface = new CrmAppInterface();

            string ReqBodyMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            AppHtml5Interface AppRecogData = new AppHtml5Interface();
            AppRecogData = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (ReqBodyMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            WeChatOpenCardProc.WeChatGetRegisterBindBackGround(out SearchInterface, AppRecogData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(SearchInterface).Replace("\r\n", "");
        }

        #endregion

        #region 微信用户查询会员|粉丝注册时需要的信息

        /// <summary>
        /// Same pass-through shape, handing the envelope to
        /// WeChatVipInfoProc.WeChatGetMemberInfoItemDefine; no signature is checked in this method.
        /// </summary>
        private void WeChatServerGetMemberInfoItemDefine(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface SearchInterface = new CrmAppInterface();

            string ReqBodyMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            AppHtml5Interface AppRecogData = new AppHtml5Interface();
            AppRecogData = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (ReqBodyMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            WeChatVipInfoProc.WeChatGetMemberInfoItemDefine(out SearchInterface, AppRecogData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(SearchInterface).Replace("\r\n", "");
        }

        #endregion

        #region 微信用户查询用户表中的未验证的优惠券的信息

        /// <summary>
        /// Pass-through handler for WeChatVipInfoProc.WeChatGetUnValidCouponRecords; the envelope
        /// is the only input the Proc receives.
        /// </summary>
        private void WeChatServerGetUnValidCouponRecords(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface SearchInterface = new CrmAppInterface();

            string ReqBodyMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            AppHtml5Interface AppRecogData = new AppHtml5Interface();
            AppRecogData = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (ReqBodyMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            WeChatVipInfoProc.WeChatGetUnValidCouponRecords(out SearchInterface, AppRecogData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(SearchInterface).Replace("\r\n", "");
        }

        #endregion

        #region 微信用户提交核查优惠券的接口

        /// <summary>
        /// Signed handler with WeChatSubUnValidCouponCon; it requires billId of zero or more before
        /// WeChatVipInfoProc.WeChatSubmitUnValidCoupon runs.
        /// </summary>
        private void WeChatServerSubmitUnValidCoupon(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface SearchInterface = new CrmAppInterface();

            string ReqBodyMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            AppHtml5Interface AppRecogData = new AppHtml5Interface();
            AppRecogData = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatSubUnValidCouponCon WeChatSubUnValidCouponData = null;
            if (AppRecogData != null && AppRecogData.data != null)
            {
                WeChatSubUnValidCouponData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatSubUnValidCouponCon>(AppRecogData.data.ToString());
            }
            if (ReqBodyMsg.Length == 0 && WeChatSubUnValidCouponData == null)
            {
                ReqBodyMsg = "非法请求：缺少必要参数data";
            }
            if (ReqBodyMsg.Length == 0)
            {
                bool Result = CrmPubUtils.CheckSign(WeChatSubUnValidCouponData, AppRecogData.timestamp, AppRecogData.sign, out ReqBodyMsg);
                if (Result == false)
                {
                    ReqBodyMsg = "签名失败";
                }
            }
            // The bound here is billId < 0, so billId 0 is accepted, unlike the coupon-detail and
            // game-sale handlers, which reject 0.
            if (ReqBodyMsg.Length == 0 && WeChatSubUnValidCouponData.billId < 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数记录编号";
            }
            if (ReqBodyMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            WeChatVipInfoProc.WeChatSubmitUnValidCoupon(out SearchInterface, WeChatSubUnValidCouponData, AppRecogData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(SearchInterface).Replace("\r\n", "");
        }

        #endregion

        #region 微信用户获取优惠券详情的接口

        /// <summary>
        /// Signed handler that checks four ids of WeChatCouponDetailCon in a fixed order (billId,
        /// couponId, ruleId, storeId) and reports only the first that fails.
        /// </summary>
        private void WeChatServerGetReceiveCouponDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface SearchInterface = new CrmAppInterface();

            string ReqBodyMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            AppHtml5Interface AppRecogData = new AppHtml5Interface();
            AppRecogData = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatCouponDetailCon WeChatCouponDetailData = null;
            if (AppRecogData != null && AppRecogData.data != null)
            {
                WeChatCouponDetailData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatCouponDetailCon>(AppRecogData.data.ToString());
            }
            if (ReqBodyMsg.Length == 0 && WeChatCouponDetailData == null)
            {
                ReqBodyMsg = "非法请求：缺少必要参数data";
            }
            if (ReqBodyMsg.Length == 0)
            {
                bool Result = CrmPubUtils.CheckSign(WeChatCouponDetailData, AppRecogData.timestamp, AppRecogData.sign, out ReqBodyMsg);
                if (Result == false)
                {
                    ReqBodyMsg = "签名失败";
                }
            }
            // billId and ruleId must be positive, while couponId and storeId may be 0. For billId
            // 5, couponId 0, ruleId 0 and storeId 0, the ruleId check fails, the message names the
            // rule number, and storeId is never examined.
            if (ReqBodyMsg.Length == 0 && WeChatCouponDetailData.billId <= 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数 记录编号";
            }
            if (ReqBodyMsg.Length == 0 && WeChatCouponDetailData.couponId < 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数 优惠券ID";
            }
            if (ReqBodyMsg.Length == 0 && WeChatCouponDetailData.ruleId <= 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数 规则编号";
            }
            if (ReqBodyMsg.Length == 0 && WeChatCouponDetailData.storeId < 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数 门店ID";
            }
            if (ReqBodyMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            WeChatReceiveCouponProc.WeChatGetReceiveCouponDetail(out SearchInterface, WeChatCouponDetailData , AppRecogData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(SearchInterface).Replace("\r\n", "");
        }

        #endregion

        #region 微信用户查询会员信息或粉丝信息的接口

        /// <summary>
        /// Pass-through handler for WeChatVipInfoProc.WeChatGetVipOrFansInfo; no data parsing or
        /// signature check happens in this method.
        /// </summary>
        private void WeChatServerGetVipOrFansInfo(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface SearchInterface = new CrmAppInterface();

            string ReqBodyMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            AppHtml5Interface AppRecogData = new AppHtml5Interface();
            AppRecogData = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (ReqBodyMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            WeChatVipInfoProc.WeChatGetVipOrFansInfo(out SearchInterface, AppRecogData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(SearchInterface).Replace("\r\n", "");
        }

        #endregion

        #region 微信用户获取会员可以转入的下级门店

        /// <summary>
        /// Signed handler with WeChatGetChildComponyCon; storeId and publicId must both be
        /// positive, checked in that order, before WeChatStoreInfoProc.WeChatGetChildComponyCode
        /// runs.
        /// </summary>
        private void WeChatServerGetChildComponyCode(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface SearchInterface = new CrmAppInterface();

            string ReqBodyMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            AppHtml5Interface AppRecogData = new AppHtml5Interface();
            AppRecogData = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetChildComponyCon WeChatGetChildComponyData = null;
            if (AppRecogData != null && AppRecogData.data != null)
            {
                WeChatGetChildComponyData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatGetChildComponyCon>(AppRecogData.data.ToString());
            }
            if (ReqBodyMsg.Length == 0 && WeChatGetChildComponyData == null)
            {
                ReqBodyMsg = "非法请求：缺少必要参数data";
            }
            if (ReqBodyMsg.Length == 0)
            {
                bool Result = CrmPubUtils.CheckSign(WeChatGetChildComponyData, AppRecogData.timestamp, AppRecogData.sign, out ReqBodyMsg);
                if (Result == false)
                {
                    ReqBodyMsg = "签名失败";
                }
            }
            // A storeId of 0 is refused here, even though the coupon-detail handler accepts it.
            if (ReqBodyMsg.Length == 0 && WeChatGetChildComponyData.storeId <= 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数 门店id";
            }
            if (ReqBodyMsg.Length == 0 && WeChatGetChildComponyData.publicId <= 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数 publicId";
            }
            if (ReqBodyMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            WeChatStoreInfoProc.WeChatGetChildComponyCode(out SearchInterface, WeChatGetChildComponyData , AppRecogData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(SearchInterface).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取游戏币的信息
        /// </summary>
        /// <param name="reqJsonStr">请求的json</param>
        /// <param name="respJsonStr">响应的json</param>
        private void WeChatServerGetSaleGameSaleDetailbyRPT(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            // Plays the same role as SearchInterface in the other handlers: the WeChatSellGameProc
            // call replaces it through its out parameter.
            CrmAppInterface RecogData = new CrmAppInterface();

            string ReqBodyMsg = string.Empty;
            // string.IsNullOrEmpty performs the same null-or-empty test that the other handlers
            // write out by hand.
            if (string.IsNullOrEmpty(reqJsonStr))
            {
                ReqBodyMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            AppHtml5Interface AppRecogData = new AppHtml5Interface();
            AppRecogData = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetSaleDetailByRPT WeChatGetSaleDetailByRPTData = null;
            if (AppRecogData != null && AppRecogData.data != null)
            {
                // The condition type here is WeChatGetSaleDetailByRPT; it is parsed, signed and
                // checked the same way as in the other signed handlers.
                WeChatGetSaleDetailByRPTData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatGetSaleDetailByRPT>(AppRecogData.data.ToString());
            }
            if (ReqBodyMsg.Length == 0 && WeChatGetSaleDetailByRPTData == null)
            {
                ReqBodyMsg = "非法请求：缺少必要参数data";
            }
            if (ReqBodyMsg.Length == 0)
            {
                bool Result = CrmPubUtils.CheckSign(WeChatGetSaleDetailByRPTData, AppRecogData.timestamp, AppRecogData.sign, out ReqBodyMsg);
                if (Result == false)
                {
                    ReqBodyMsg = "签名失败";
                }
            }

            // billId must be at least 1. There is no other field check, so a correctly signed
            // request with billId 1 goes straight to WeChatSellGameProc.WeChatGetSaleDetailbyRPT.
            if (ReqBodyMsg.Length == 0 && WeChatGetSaleDetailByRPTData.billId <= 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数 记录编号";
            }
            if (ReqBodyMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            WeChatSellGameProc.WeChatGetSaleDetailbyRPT(out RecogData, WeChatGetSaleDetailByRPTData , AppRecogData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(RecogData).Replace("\r\n", "");
        }

        #endregion

        #region 根据订单编号获取游戏币数据

        private void WeChatServerGetCJNObyRPT(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface SearchInterface = new CrmAppInterface();

            string ReqBodyMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            AppHtml5Interface AppRecogData = new AppHtml5Interface();
            AppRecogData = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetCJNObyRPT WeChatGetCJNObyRPTData = null;
            if (AppRecogData != null && AppRecogData.data != null)
            {
                // Signed handler whose only requirements are that data parses into
                // WeChatGetCJNObyRPT and that CheckSign succeeds; no individual field is checked
                // in this method.
                WeChatGetCJNObyRPTData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatGetCJNObyRPT>(AppRecogData.data.ToString());
            }
            if (ReqBodyMsg.Length == 0 && WeChatGetCJNObyRPTData == null)
            {
                ReqBodyMsg = "非法请求：缺少必要参数data";
            }
            if (ReqBodyMsg.Length == 0)
            {
                bool Result = CrmPubUtils.CheckSign(WeChatGetCJNObyRPTData, AppRecogData.timestamp, AppRecogData.sign, out ReqBodyMsg);
                if (Result == false)
                {
                    ReqBodyMsg = "签名失败";
                }
            }

            // With no field checks, a request that passes CheckSign reaches
            // WeChatLotteryProc.WeChatCJNObyRPT together with its envelope.
            if (ReqBodyMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            WeChatLotteryProc.WeChatCJNObyRPT(out SearchInterface, WeChatGetCJNObyRPTData, AppRecogData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(SearchInterface).Replace("\r\n", "");
        }

        #endregion

        #region 花钱购买口令码优惠券

        /// <summary>
        /// Validates a WeChatPayCondition whose required fields depend on rePay: 0 needs billId,
        /// storeId, code, totalMoney, timeStart and timeEnd; 1 needs code and reFound; 2 needs only
        /// code.
        /// </summary>
        private void WeChatServerSubmitBuyCodeCoupon(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface SearchInterface = new CrmAppInterface();

            string ReqBodyMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            AppHtml5Interface AppRecogData = new AppHtml5Interface();
            AppRecogData = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatPayCondition WeChatPayConditionData = null;
            if (AppRecogData != null && AppRecogData.data != null)
            {
                WeChatPayConditionData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatPayCondition>(AppRecogData.data.ToString());
            }
            if (ReqBodyMsg.Length == 0 && WeChatPayConditionData == null)
            {
                ReqBodyMsg = "非法请求：缺少必要参数data";
            }
            if (ReqBodyMsg.Length == 0)
            {
                bool Result = CrmPubUtils.CheckSign(WeChatPayConditionData, AppRecogData.timestamp, AppRecogData.sign, out ReqBodyMsg);
                if (Result == false)
                {
                    ReqBodyMsg = "签名失败";
                }
            }
            // Negative rePay is rejected outright. Values above 2 match none of the rePay blocks
            // below, get no field checks, and still reach the Proc.
            if (ReqBodyMsg.Length == 0 && WeChatPayConditionData.rePay < 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数 rePay";
            }
            // For rePay 0, the fields are checked in this order and the first gap is reported. For
            // example, billId 3, storeId 2, a present code and totalMoney 0 fails on the amount
            // before the times are examined.
            if (ReqBodyMsg.Length == 0 && WeChatPayConditionData.rePay == 0)
            {
                if (ReqBodyMsg.Length == 0 && WeChatPayConditionData.billId <= 0)
                {
                    ReqBodyMsg = "非法请求：缺少必要参数 规则ID";
                }
                if (ReqBodyMsg.Length == 0 && WeChatPayConditionData.storeId <= 0)
                {
                    ReqBodyMsg = "非法请求：缺少必要参数 门店ID";
                }
                // Null and zero-length strings both count as missing, because Length <= 0 can only
                // be true for length 0.
                if (ReqBodyMsg.Length == 0 && (WeChatPayConditionData.code == null || WeChatPayConditionData.code.Length <= 0))
                {
                    ReqBodyMsg = "非法请求：缺少必要参数 券编码";
                }
                if (ReqBodyMsg.Length == 0 && WeChatPayConditionData.totalMoney <= 0)
                {
                    ReqBodyMsg = "非法请求：缺少必要参数 金额";
                }
                if (ReqBodyMsg.Length == 0 && (WeChatPayConditionData.timeStart == null || WeChatPayConditionData.timeStart.Length <= 0))
                {
                    ReqBodyMsg = "非法请求：缺少必要参数 开始时间";
                }
                if (ReqBodyMsg.Length == 0 && (WeChatPayConditionData.timeEnd == null || WeChatPayConditionData.timeEnd.Length <= 0))
                {
                    ReqBodyMsg = "非法请求：缺少必要参数 结束时间";
                }
            }
            // The rePay blocks exclude each other because rePay holds one value, so at most one
            // set of field rules applies.
            if (ReqBodyMsg.Length == 0 && WeChatPayConditionData.rePay == 1)
            {
                if (ReqBodyMsg.Length == 0 && (WeChatPayConditionData.code == null || WeChatPayConditionData.code.Length <= 0))
                {
                    ReqBodyMsg = "非法请求：缺少必要参数 券编码";
                }
                // reFound is required only when rePay is 1.
                if (ReqBodyMsg.Length == 0 && (WeChatPayConditionData.reFound == null || WeChatPayConditionData.reFound.Length <= 0))
                {
                    ReqBodyMsg = "非法请求：缺少必要参数 reFound";
                }
            }
            if (ReqBodyMsg.Length == 0 && WeChatPayConditionData.rePay == 2)
            {
                if (ReqBodyMsg.Length == 0 && (WeChatPayConditionData.code == null || WeChatPayConditionData.code.Length <= 0))
                {
                    ReqBodyMsg = "非法请求：缺少必要参数 券编码";
                }
            }
            if (ReqBodyMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            // Once every check for the chosen rePay passes, the condition and the envelope go to
            // WeChatBuyCodeCouponProc.WeChatSubmitBuyCodeCoupon.
            WeChatBuyCodeCouponProc.WeChatSubmitBuyCodeCoupon(out SearchInterface, WeChatPayConditionData, AppRecogData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(SearchInterface).Replace("\r\n", "");
        }

        #endregion

        #region 是否有签到送积分的读卡界面信息

        /// <summary>
        /// Pass-through handler whose call target is WeChatSellGameProc.WeChatGetSignList; only the
        /// envelope is forwarded.
        /// </summary>
        private void WeChatServerGetSignShowList(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface SearchInterface = new CrmAppInterface();

            string ReqBodyMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            AppHtml5Interface AppRecogData = new AppHtml5Interface();
            AppRecogData = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (ReqBodyMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            WeChatSellGameProc.WeChatGetSignList(out SearchInterface, AppRecogData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(SearchInterface).Replace("\r\n", "");
        }

        #endregion

        #region 是否已经设置了支付密码

        /// <summary>
        /// Pass-through handler for WeChatGiftByCentProc.WeChatGetIsSetCentPayPsw; the answer about
        /// whether a password exists comes entirely from that Proc's result.
        /// </summary>
        private void WeChatServerGetIsSetCentPayPsw(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface SearchInterface = new CrmAppInterface();

            string ReqBodyMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            AppHtml5Interface AppRecogData = new AppHtml5Interface();
            AppRecogData = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (ReqBodyMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            WeChatGiftByCentProc.WeChatGetIsSetCentPayPsw(out SearchInterface, AppRecogData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(SearchInterface).Replace("\r\n", "");
        }

        #endregion

        #region 确认密码界面修改验证密码记录输入密码次数

        /// <summary>
        /// Signed handler on WeChatSubmitCentPayPswCon that requires a non-empty psw and then calls
        /// WeChatGiftByCentProc.WeChatSubmitCentPayPswVerify. Nothing in this method counts
        /// attempts.
        /// </summary>
        private void WeChatServerSubmitCentPayPswVerify(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface SearchInterface = new CrmAppInterface();

            string ReqBodyMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            AppHtml5Interface AppRecogData = new AppHtml5Interface();
            AppRecogData = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSubmitCentPayPswCon WeChatSubmitCentPayPswData = null;
            if (AppRecogData != null && AppRecogData.data != null)
            {
                WeChatSubmitCentPayPswData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatSubmitCentPayPswCon>(AppRecogData.data.ToString());
            }
            if (ReqBodyMsg.Length == 0 && WeChatSubmitCentPayPswData == null)
            {
                ReqBodyMsg = "非法请求：缺少必要参数data";
            }
            if (ReqBodyMsg.Length == 0)
            {
                bool Result = CrmPubUtils.CheckSign(WeChatSubmitCentPayPswData, AppRecogData.timestamp, AppRecogData.sign, out ReqBodyMsg);
                if (Result == false)
                {
                    ReqBodyMsg = "签名失败";
                }
            }
            // Only presence is checked here; no length, format or content rule for psw is applied
            // in this method.
            if (ReqBodyMsg.Length == 0 && (WeChatSubmitCentPayPswData.psw == null || WeChatSubmitCentPayPswData.psw.Length <= 0))
            {
                ReqBodyMsg = "非法请求：缺少必要参数 密码";
            }


            if (ReqBodyMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            WeChatGiftByCentProc.WeChatSubmitCentPayPswVerify(out SearchInterface, WeChatSubmitCentPayPswData, AppRecogData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(SearchInterface).Replace("\r\n", "");
        }

        #endregion

        #region 确认密码界面确认发送验证码接口

        /// <summary>
        /// The call target is WeChatCouponByCentProc.WeChatGetCouponByCentVerifyCode, and this
        /// method does no signature or field check before it.
        /// </summary>
        private void WeChatServerSubmitCentPaySendVerifyCode(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface SearchInterface = new CrmAppInterface();

            string ReqBodyMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            AppHtml5Interface AppRecogData = new AppHtml5Interface();
            AppRecogData = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (ReqBodyMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            WeChatCouponByCentProc.WeChatGetCouponByCentVerifyCode(out SearchInterface, AppRecogData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(SearchInterface).Replace("\r\n", "");
        }

        #endregion

        #region 设置支付密码

        /// <summary>
        /// Uses the same WeChatSubmitCentPayPswCon and the same checks as the verify handler, but
        /// sends the request to WeChatBuyGiftCardProc.WeChatSubmitSetCentPayPsw instead of
        /// WeChatGiftByCentProc.
        /// </summary>
        private void WeChatServerSubmitSetCentPayPsw(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface SearchInterface = new CrmAppInterface();

            string ReqBodyMsg = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ReqBodyMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            AppHtml5Interface AppRecogData = new AppHtml5Interface();
            AppRecogData = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSubmitCentPayPswCon WeChatSubmitCentPayPswData = null;
            if (AppRecogData != null && AppRecogData.data != null)
            {
                WeChatSubmitCentPayPswData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatSubmitCentPayPswCon>(AppRecogData.data.ToString());
            }
            if (ReqBodyMsg.Length == 0 && WeChatSubmitCentPayPswData == null)
            {
                ReqBodyMsg = "非法请求：缺少必要参数data";
            }
            if (ReqBodyMsg.Length == 0)
            {
                bool Result = CrmPubUtils.CheckSign(WeChatSubmitCentPayPswData, AppRecogData.timestamp, AppRecogData.sign, out ReqBodyMsg);
                if (Result == false)
                {
                    ReqBodyMsg = "签名失败";
                }
            }
            // A null or empty psw stops the request with failure code 2 before the Proc is
            // reached.
            if (ReqBodyMsg.Length == 0 && (WeChatSubmitCentPayPswData.psw == null || WeChatSubmitCentPayPswData.psw.Length <= 0))
            {
                ReqBodyMsg = "非法请求：缺少必要参数 密码";
            }


            if (ReqBodyMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, ReqBodyMsg);
                return;
            }

            // The Proc receives the condition with psw exactly as it was deserialized, because
            // this method applies no transformation to it.
            WeChatBuyGiftCardProc.WeChatSubmitSetCentPayPsw(out SearchInterface, WeChatSubmitCentPayPswData, AppRecogData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(SearchInterface).Replace("\r\n", "");
        }

        #endregion
    }
}
