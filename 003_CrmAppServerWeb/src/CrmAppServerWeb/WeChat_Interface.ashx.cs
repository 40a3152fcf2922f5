/*
 * Serves an HTTP endpoint that takes signed JSON posts for WeChat-facing CRM operations, checks
 * them, hands them to DoResponse and logs each exchange. ProcessRequest runs in four guarded
 * stages: read the request, validate it, write the reply, then log. The first three stages record
 * any exception through ParseException into the shared msg and error strings, so a later stage can
 * still answer with failure JSON. A POST is dispatched only when its body parses with non-empty
 * data, the configured app id and secret exist, the dset query value equals the app id, and the
 * verifycode query value matches the signature computed from the raw body and the secret. A GET
 * only reports handler and database status, and the two static helpers cache connection settings
 * per name, decrypting the password in each configured connection string once.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;
using System.Data.SqlClient;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BravaLia.Crm.AppServer;

namespace CrmAppServerWeb
{
    public partial class WeChatInterface : IHttpHandler
    {
        #region CRM服务器和微信接口操作名称
        /// <summary>
        /// Values a client passes as the op query parameter. Each value starts with the 'WeChat'
        /// prefix that ProcessRequest tests before it reads a body, and DoResponse receives the op
        /// string exactly as it was sent.
        /// </summary>
        private const string WeChatGetCardListByUserInfo = "WeChat.GetCardListByUserInfo";
        private const string WeChatOpenCard = "WeChat.openCard";
        private const string WeChatOpenAndBindCard = "WeChat.openAndBindCard";
        private const string WeChatBindCard = "WeChat.bindCard";
        private const string WeChatUnBindCard = "WeChat.unbindCard";
        private const string WeChatBindCardAPP = "WeChat.bindCardAPP";
        private const string WeChatOpenCardAPP = "WeChat.openCardAPP";
        private const string WeChatOpenCodeCard = "WeChat.openCodeCard";
        private const string WeChatBindCodeCard = "WeChat.bindCodeCard";
        private const string WeChatChangeCardBySamePhone = "WeChat.changeCardBySamePhone";
        private const string WeChatGetMyRecoRecords = "WeChat.getMyRecoRecords";
        private const string WeChatPictureJifen = "WeChat.PictureJifen";//我要积分
        private const string WeChatVipConfirmJifen = "WeChat.VipConfirmJifen";//会员积分认领
        private const string WeChatSendVerifyCode = "WeChat.SendVerifyCodeRegisterOrBind";//bind/register all
        private const string WeChatSendVerifyCodeAL = "WeChat.SendVerifyCode";//bind/register all
        private const string WeChatGetNavigation = "WeChat.getNavigation";
        private const string WeChatGetNavDetail = "WeChat.getNavDetail";
        private const string WeChatGetWebFrameNode = "WeChat.getWebFrameNode";
        private const string WeChatGetWebFrameNodeMC = "WeChat.getWebFrameNodeMC";
        private const string WeChatGetWebFrameNodeChilds = "WeChat.getWebFrameNodeChilds";
        private const string WeChatGetWebFrameNodeChildsMC = "WeChat.getWebFrameNodeChildsMC";
        private const string WeChatGetVipCard = "WeChat.getVipCard";
        private const string WeChatCheckVipCard = "WeChat.checkVipCard";
        private const string WeChatGetQrCode = "WeChat.getQrCode";
        private const string WeChatGetVipAccout = "WeChat.getVipAccout";
        private const string WeChatGetVipAccoutapp = "WeChat.getVipAccoutAPP";
        private const string WeChatGetMemberInfo = "WeChat.getMemberInfo";
        private const string WeChatGetVipCardBenefits = "WeChat.getVipCardBenefits";
        private const string WeChatUpdateMemberInfo = "WeChat.updateMemberInfo";
        private const string WeChatGetVipSaleBill = "WeChat.getVipSaleBill";
        private const string WeChatGetVipSaleBillAPP = "WeChat.getVipSaleBillAPP";
        private const string WeChatGetVipCentChange = "WeChat.getVipCentChange";
        private const string WeChatGetComplaints = "WeChat.getComplaints";
        private const string WeChatSubmitComplaints = "WeChat.submitComplaints";
        private const string WeChatGetComplaintRecord = "WeChat.getComplaintRecord";
        private const string WeChatSubmitComplaintReturn = "WeChat.submitComplaintReturn";
        private const string WeChatGetVipSignInfo = "WeChat.getVipSignInfo";
        private const string WeChatSubmitVipSign = "WeChat.submitVipSign";
        private const string WeChatSubmitVipSignMC = "WeChat.submitVipSignMC";
        private const string WeChatGetCanExchangeGiftList = "WeChat.getCanExchangeGiftList";
        private const string WeChatSubmitNormalExchangeGift = "WeChat.submitNormalExchangeGift";
        private const string WeChatGetMySurvey = "WeChat.getMySurvey";
        private const string WeChatSubmitMySurvey = "WeChat.submitMySurvey";
        private const string WeChatGetGameRecord = "WeChat.getGameRecord";
        private const string WeChatGetNewPromotion = "WeChat.getNewPromotion";
        private const string WeChatGetNewPromotionDetail = "WeChat.getNewPromotionDetail";
        private const string WeChatGetReservationList = "WeChat.getReservationList";
        private const string WeChatGetReservationListMC = "WeChat.getReservationListMC";
        private const string WeChatGetReservationDetail = "WeChat.getReservationDetail";
        private const string WeChatGetReservationDetailMC = "WeChat.getReservationDetailMC";
        private const string WeChatGetReservationStatus = "WeChat.getReservationStatus";
        private const string WeChatGetGetMyReservations = "WeChat.getMyReservations";
        private const string WeChatSubscribeReservation = "WeChat.subscribeReservation";
        private const string WeChatGetSubscribeReservations = "WeChat.getSubscribeReservations";
        private const string WeChatGetStoreInfo = "WeChat.getStoreInfo";
        private const string WeChatGetStoreInfoMC = "WeChat.getStoreInfoMC";
        private const string WeChatGetStoreInfoAPP = "WeChat.getStoreInfoAPP";
        private const string WeChatGetStoreInfoDefault = "WeChat.getStoreInfoDefault";
        private const string WeChatGetStoreInfoDetail = "WeChat.getStoreInfoDetail";
        private const string WeChatGetGamePrizeRecords = "WeChat.GetGamePrizeRecords";
        private const string WeChatGetBrandShow = "WeChat.getBrandShow";
        private const string WeChatGetBrandDetail = "WeChat.getBrandDetail";
        private const string WeChatSubmitBrandAttention = "WeChat.submitBrandAttention";
        private const string WeChatGetCategoryBrand = "WeChat.getCategoryBrand";
        private const string WeChatGetLittleCategory = "WeChat.getLittleCategory";
        private const string WeChatGetCategoryList = "WeChat.getCategoryList";
        private const string WeChatGetBrandListLetter = "WeChat.BrandListLetter";
        private const string WeChatGetCategoryBrandDetail = "WeChat.getCategoryBrandDetail";
        private const string WeChatGetBrandProductDetail = "WeChat.getBrandProductDetail";
        private const string WeChatGetProductDetail = "WeChat.getProductDetail";
        private const string WeChatGetStoreFloorList = "WeChat.getStoreFloorList";
        private const string WeChatSubmitGiftLove = "WeChat.submitGiftLove";
        private const string WeChatGetBrandAttention = "WeChat.getBrandAttention";
        private const string WeChatGetGiftLove = "WeChat.getGiftLove";
        private const string WeChatGetCouponByCentRule = "WeChat.getCouponByCentRule";
        private const string WeChatSubmitCouponByCent = "WeChat.submitCouponByCent";
        private const string WeChatGetCentExchangeRecord = "WeChat.getCentExchangeRecord";
        private const string WeChatGetGiftInfoDetail = "WeChat.getGiftInfoDetail";
        private const string WeChatSubmitParkingPayment = "WeChat.submitParkingPayment";
        private const string WeChatGetNormalExchangeGiftDetail = "WeChat.getNormalExchangeGiftDetail";
        private const string WeChatGetOfferCodeCouponRule = "WeChat.getOfferCodeCouponRule";
        private const string WeChatGetOfferCodeCouponRuleAPP = "WeChat.getOfferCodeCouponRuleAPP";
        private const string WeChatGetCodeCouponDetail = "WeChat.getCodeCouponDetail";
        private const string WeChatReceiveCodeCoupon = "WeChat.receiveCodeCoupon";
        private const string WeChatGetCodeCouponAccount = "WeChat.getCodeCouponAccount";
        private const string WeChatGetParkingPaymentRecords = "WeChat.getParkingPaymentRecords";
        private const string WeChatGetParkingPaymentFailRecords = "WeChat.getParkingPaymentFailRecords";
        private const string WeChatGetBoundCard = "WeChat.getBoundCard";
        private const string WeChatGetCouponList = "WeChat.getCouponList";
        private const string WeChatGetVipSaleDetail = "WeChat.getVipSaleDetail";
        private const string WeChatSubmitFirstBoundCard = "WeChat.submitFirstBoundCard";
        private const string WeChatGetBenefitsVipType = "WeChat.getBenefitsVipType";
        private const string WeChatGetBenefitsListByType = "WeChat.getBenefitsListByType";
        private const string WeChatGetLotteryRecords = "WeChat.getLotteryRecords";
        private const string WeChatGetRegisterBindBackGround = "WeChat.getRegisterBindBackGround";
        private const string WeChatGetMemberInfoItemDefine = "WeChat.getMemberInfoItemDefine";
        private const string WeChatGetUnValidCouponRecords = "WeChat.getUnValidCouponRecords";
        private const string WeChatSubmitUnValidCoupon = "WeChat.submitUnValidCoupon";
        private const string WeChatGetReceiveCouponDetail = "WeChat.getReceiveCouponDetail";
        private const string WeChatGetGiftByCentRuleUltra = "WeChat.getGiftByCentRuleUltra";
        private const string WeChatGetVipOrFansInfo = "WeChat.getVipOrFansInfo";
        private const string WeChatGetVipPayRecord = "WeChat.GetVipPayRecord";
        private const string WeChatSubmitBuyCodeCoupon = "WeChat.submitBuyCodeCoupon";
        private const string WeChatGetSignShowList = "WeChat.getSignShowList";
        private const string WeChatGetIsSetCentPayPsw = "WeChat.getIsSetCentPayPsw";
        private const string WeChatSubmitCentPayPswVerify = "WeChat.submitCentPayPswVerify";
        private const string WeChatSubmitCentPaySendVerifyCode = "WeChat.submitCentPaySendVerifyCode";
        private const string WeChatSubmitSetCentPayPsw = "WeChat.submitSetCentPayPsw";
        private const string WeChatSubmitUpdateCentPayPsw = "WeChat.submitUpdateCentPayPsw";
        private const string WeChatGetCouponByCentVerifyCode = "WeChat.getCouponByCentVerifyCode";
        private const string WeChatGetNavSwapImg = "WeChat.getNavSwapImg";
        private const string WeChatGetCentPayPswValid = "WeChat.getCentPayPswValid";
        private const string WeChatGetCarNote = "WeChat.getCarNote";
        private const string WeChatGetMyCarNumber = "WeChat.getMyCarNumber";
        private const string WeChatSubmitMyCarNumber = "WeChat.submitMyCarNumber";
        private const string WeChatUpdateMyCarNumber = "WeChat.updateMyCarNumber";
        private const string WeChatSubmitParkingPaymentSucccess = "WeChat.submitParkingPaymentSucccess";
        private const string WeChatfindJifenMoney = "WeChat.findJifenMoney";
        private const string WeChatSubmitParkingPaymentJifen = "WeChat.submitParkingPaymentJifen";
        private const string WeChatSubmitParkingPaymentJifenFail = "WeChat.submitParkingPaymentJifenFail";
        private const string WeChatSubmitParkingPaymentFail = "WeChat.submitParkingPaymentFail";
        private const string WeChatSubmitParkingPaymentFailed = "WeChat.submitParkingPaymentFailed";
        private const string WeChatDeleteMyCarNumber = "WeChat.deleteMyCarNumber";
        private const string WeChatGetPayHYNumber = "WeChat.getPayHYNumber";
        private const string WeChatSubmitPayHYNumber = "WeChat.submitPayHYNumber";
        private const string WeChatGetActivityByStore ="WeChat.getActivityByStore";
        private const string WeChatGetIsVipInfo = "WeChat.getIsVipInfo";
        private const string WeChatCheckWeChatVipInfo = "WeChat.CheckWeChatVipInfo";
        private const string WeChatCheckWeChatVipInfoMC = "WeChat.CheckWeChatVipInfoMC";
        private const string WeChatGetShareInformation = "WeChat.getShareInformation";
        private const string WeChatGetSaleGameImg = "WeChat.getSaleGameImg";
        private const string WeChatGetCenChangeBrief = "WeChat.getCenChangeBrief";
        private const string WeChatGetFansInfo = "WeChat.getFansInfo";
        private const string WeChatGetCodeCouponQrCode = "WeChat.getCodeCouponQrCode";//获取兑换券二维码
        private const string WeChatGetSellGameBillRule = "WeChat.getSellGameBillRule";//获取售卖小票抽奖规则
        private const string WeChatGetSellGameBillRuleById = "WeChat.getSellGameBillRuleById";//获取售卖小票抽奖规则
        private const string WeChatGetSellGameBillInfo = "WeChat.getSellGameBillInfo";//获取用于售卖活动的小票详情
        private const string WeChatSubmitSellGameNum = "WeChat.setSellGameNum";
        private const string WeChatGetSaleGameValidCounts = "WeChat.getSaleGameValidCounts";//获取售卖活动中已有获奖人数和发奖数量
        private const string WeChatSubmitMySaleGame = "WeChat.submitMySaleGame";//提交用户领取奖品
        private const string WeChatGetSaleGameHonorList = "WeChat.getSaleGameHonorList"; //获取售卖活动获奖者名单
        private const string WeChatGetChildComponyCode = "WeChat.getChildComponyCode";//获取售卖活动子公司编号   
        private const string WeChatGetSaleGameSaleDetail = "WeChat.getSaleGameSaleDetail";//小票售卖详情
        private const string WeChatGetMySaleGamePrizeList = "WeChat.getMySaleGamePrizeList";//我的售卖活动中奖
        private const string WeChatGetSaleGamePrizeShowList = "WeChat.getSaleGamePrizeShowList";//中奖公示
        private const string WeChatGetMySaleGamePrizeDetail = "WeChat.getMySaleGamePrizeDetail";//我的售卖活动奖金详情
        private const string WeChatGetGameRecordList = "WeChat.getGameRecordList";//获取卖小票活动参与记录
        private const string WeChatGetSaleGameStores = "WeChat.getSaleGameStores";//获取售卖活动描述对应的店
        private const string WeChatSubmitPrizeOwner = "WeChat.submitPrizeOwner";//提交奖品归属者
        private const string WeChatSubmitGiftCardSendVerifyCode = "WeChat.submitGiftCardSendVerifyCode";//发礼品卡
        private const string WeChatSubmitGiftCardSendVerifyCodePass = "WeChat.submitGiftCardSendVerifyCodePass";//设置礼品卡密码
        private const string WeChatGetImgList = "WeChat.getImgList";//获取静态数据块多次数据
        private const string WeChatGetGiftCardAccount = "WeChat.getGiftCardAccount";//获取礼品卡账户信息
        private const string WeChatGetGiftCardRule = "WeChat.getGiftCardRule";//获取礼品卡金额
        private const string WeChatGetGiftCardImg = "WeChat.getGiftCardImg";//获取礼品卡图片
        private const string WeChatSubmitGiftCard = "WeChat.submitGiftCard";//购买礼品卡
        private const string WeChatSubmitBuyGiftCardPay = "WeChat.submitBuyGiftCardPay";//购买礼品卡
        private const string WeChatSubmitTransferGiftCard = "WeChat.submitTransferGiftCard";//转账礼品卡
        private const string WeChatSubmitTransferGiftCardMC = "WeChat.submitTransferGiftCardMC";//转账礼品卡
        private const string WeChatSubmitChangeTransferGiftCard = "WeChat.submitChangeTransferGiftCard";//接受转账礼品卡
        private const string WeChatGetGiftCardSaleBill = "WeChat.getGiftCardSaleBill";//获取赠送记录
        private const string WeChatGetGiftCardTransferBill = "WeChat.getGiftCardTransferBill";//获取转账记录
        private const string WeChatGetGiftCardTransferBillDetail = "WeChat.getGiftCardTransferBillDetail";//获取转账记录详情
        private const string WeChatGetGiftCardNogetBillDetail = "WeChat.getGiftCardNogetBillDetail";//获取转账记录详情
        private const string WeChatGetGiftCardNogetBillDetailMC = "WeChat.getGiftCardNogetBillDetailMC";//获取转账记录详情
        private const string WeChatSubmitPhoneForWeChat = "WeChat.submitPhoneForWeChat";
        private const string WeChatPayGiftCardQr = "WeChat.CentPayGiftCardQr";//微信发起支付
        private const string WeChatGetBuyGiftCardRecords = "WeChat.getBuyGiftCardRecords"; //获取购买礼品卡支付记录
        private const string WeChatGetActivityGiftCardRule = "WeChat.getActivityGiftCardRule";//获取赠送规则
        private const string WeChatSubmitActivityGiftCard = "WeChat.submitActivityGiftCard";//线上线下购买礼品卡
        private const string WeChatSubmitBuyGiftCardFail = "WeChat.submitBuyGiftCardFail";//微信购买礼品卡失败
        private const string WeChatGetGiftCardTradeBill = "WeChat.getGiftCardTradeBill";//获取交易记录
        private const string WeChatReFundGiftCardQr = "WeChat.reFundGiftCardQr";
        private const string WeChatGetGiftCardNote = "WeChat.getGiftCardNote";//礼品卡须知
        private const string WeChatPayNo = "WeChat.getPayNo";//获取git购买所需流水号
        private const string WeChatGetBuyCouponRuleList = "WeChat.getBuyCouponRuleList";//消费满赠规则
        private const string WeChatGetBuyCouponDetailsOfRule = "WeChat.getBuyCouponDetailsOfRule";//获取兑换券可用门店名称和券面号
        private const string WeChatBuyCouponUnifiedorder = "WeChat.submitBuyCouponUnifiedorder";//微信支付购买兑换卷
        private const string WeChatBuyCouponRefundOrder = "WeChat.submitBuyCouponRefundOrder";//退款
        private const string WeChatBuyCouponOrderRecords = "WeChat.getBuyCouponOrderRecords";//获取所有支付记录
        private const string WeChatCheckOrder = "WeChat.checkOrder";//检验是否已支付
        private const string WeChatCentPayRule = "WeChat.CentPayRule";
        private const string WeChatCentPayRuleLs = "WeChat.CentPayRuleLs";//获取支付积分比较分子
        private const string WeChatGetParkDiscountRuleNew = "WeChat.getParkDiscountRuleNew";
        private const string WeChatSubmitParkPay = "WeChat.submitParkPay";
        private const string WeChatAppOpenCard = "WeChat.appOpenCard";
        private const string WeChatGetMyAccount = "WeChat.getMyAccount";
        private const string WeChatGetVipSaleBillDetail = "WeChat.getVipSaleBillDetail";
        private const string WeChatSubmitWeChatBindCode = "WeChat.submitWeChatBindCode";
        private const string WeChatgetSaleGameSaleDetailbyRPT = "WeChat.getSaleGameSaleDetailbyRPT";
        private const string WeChatGetVipSignInfoApp = "WeChat.getVipSignInfoAPP";
        private const string WeChatGetCJNObyRPT = "WeChat.getCJNObyRPT";
        private const string WeChatSubmitFormID = "WeChat.SubmitFormID";
        private const string WeChatGetExchangeGiftList = "WeChat.getExchangeGiftList";
        private const string WeChatExchangeGiftDetail = "WeChat.getExchangeGiftDetail";
        private const string WeChatSubmitGiftChangeByCent = "WeChat.submitGiftChangeByCent";
        private const string WeChatGetCodeCouponGiftQrCode = "WeChat.getCodeCouponGiftQrCode";
        private const string WeChatGetGiftExchangeRecord = "WeChat.getGiftExchangeRecord";
        private const string WeChatZSGJItem = "WeChat.GetZSGJItem";
        private const string WeChatGetCouponCenter = "WeChat.getCouponCenter";

        private const string WeChatGetBuyCouponRuleListNew = "WeChat.getBuyCouponRuleListNew";//消费满赠规则
        private const string WeChatGetBuyCouponDetailsOfRuleNew = "WeChat.getBuyCouponDetailsOfRuleNew";//获取兑换券可用门店名称和券面号
        private const string WeChatBuyCodeCouponUnifiedorder = "WeChat.submitBuyCodeCouponUnifiedorder";//微信支付购买兑换卷

        private const string WeChatGetBuyCouponRuleListALL = "WeChat.getBuyCouponRuleListALL";//消费满赠规则
        private const string WeChatGetMemberCouponList = "WeChat.getMemberCouponList";//获取优惠券记录
        private const string WeChatGetPath = "WeChat.getPath"; //获取文件路径
        private const string WeChatCalcRSaleBillCent = "WeChat.calcRSaleBillCent";//计算小票积分
        private const string WeChatGetPicturebaiduPointChange = "WeChat.getPicturePointChange2"; //baidu接口
        private const string WeChatGetPicturePointChange2 = "WeChat.getPicturePointChange"; //tencent接口
        private const string WeChatDeletePicturePointChange = "WeChat.deletePicturePointChange";//删除记录
        private const string WeChatVipConfirmPicturePointDZYZ = "WeChat.confirmPicturePointDzyz";//图片鉴定认领积分
        private const string WeChatGetCouponByQuotaCentRule = "WeChat.getCouponByQuotaCentRule";//领取券
        private const string WeChatGetCouponByQuotaCentRuleMC = "WeChat.getCouponByQuotaCentRuleMC";//领取券
        private const string WeChatGetCouponByQuotaCentDetail = "WeChat.getCouponByQuotaCentDetail";//获取券详情
        private const string WeChatSubmitCouponByQuotaCent = "WeChat.submitCouponByQuotaCent";//提交兑换券
        private const string WeChatSubmitNewCodeRecord = "WeChat.submitGetNewCodeRecord";
        private const string WeChatGetNewCodeRuleList = "WeChat.getNewCodeRuleList"; //获取领取信息
        private const string WeChatGetNewCodeGiftNumber = "WeChat.getNewCodeGiftNumber"; //查找领取红包数量
        private const string WeChatGetNewCodeFriend = "WeChat.getNewCodeFriend"; //获取朋友来宾会员
        private const string WeChatSubmitCouponNewCode = "WeChat.SubmitCouponNewCode";//领取
        private const string WeChatGetCashCardRuleInfo = "WeChat.GetCashCardRuleInfo";//现金卡充值金额规则
        private const string WeChatSubmitReCharge = "WeChat.SubmitReCharge";//充值
        private const string WeChatSubmitReChargeRecord = "WeChat.SubmitReChargeRecord";//充值记录
        private const string WeChatGetCashCard = "WeChat.GetCashCardInfo"; //现金卡信息
        private const string WeChatPretranScashCardPayent = "WeChat.PretranScashCardPayent";//现金卡预支付交易
        private const string WeChatConTranScashCardPayment = "WeChat.ConTranScashCardPayment";//现金卡确认交易
        private const string WeChatCanTranScashCardPayment = "WeChat.CanTranScashCardPayment";//现金卡取消交易
        private const string WeChatGetBuyCouponPackageDetail = "WeChat.GetBuyCouponPackageDetail";//兑换券大礼包详情
        private const string WeChatSubmitBuyCodeCouponPackageUnifiedorder = "WeChat.submitBuyCodeCouponPackageUnifiedorder";//兑换券购买微信支付
        private const string WeChatSubmitHYKChargeUnifiedorder = "WeChat.submitHYKChargeUnifiedorder";//会员卡充值
        /// <summary>
        /// Unlike the rest of this list, these constants are public, so code outside this class can
        /// use the same names.
        /// </summary>
        public const string WeChatWorkerSeachCustomer = "WeChat.WorkerSeachCustomer";//业务员搜寻客户
        public const string WeChatCardType = "WeChat.CardTypeList";//卡类型
        public const string WeChatGetIdCardInfo = "WeChat.GetIdCardInfo";//身份证信息
        public const string WeChatUpdateVipIDInfo = "WeChat.UpdateVipIDInfo";//更新身份证信息
        public const string WeChatUpdateVipEmail = "WeChat.UpdateVipEmail";//更新邮箱
        public const string WeChatUpdateIsRead = "WeChat.UpdateIsRead";//设为已读
        public const string WeChatGetVipMSED = "WeChat.GetVipMSED";//赠送
        public const string WeChatUpdateVipFlyInfo = "WeChat.UpdateVipFlyInfo";//保存白铂金卡会员航班信息
        public const string WeChatSendVerifyCodeZM = "WeChat.SendVerifyCodeZM";//来宾发送验证码
        private const string WeChatGetOrderListForBplateForm = "WeChat.getOrderListForBplateForm";//订单

        private const string WeChatGetOrderInfoForBplateForm = "WeChat.getOrderInfoForBplateForm";

        private const string WeChatGetFlyInfoForBplateForm = "WeChat.GetFlyInfoForBplateForm";//获取白铂金卡会员航班信息
        private const string WeChatUpdateFlyInfoForBplateForm = "WeChat.UpdateFlyInfoForBplateForm";//保存白铂金卡会员航班信息

        private const string WeChatGetFlyHistoryInfoForBplateForm = "WeChat.GetFlyHistoryInfoForBplateForm";//获取历史航班信息


        #endregion

        /// <summary>
        /// Handles one request from start to finish. msg holds the failure text sent to the client
        /// and error holds detail meant only for the log. Both start empty, and a non-empty msg
        /// after validation turns the reply into failure JSON. Because each stage has its own
        /// catch, a failure while reading still reaches the reply and logging stages. GET and
        /// unsupported methods return early, so they write no JSON and are not logged.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
  
            // These query values are read before any try block, so the logging stage has op,
            // requestid and the URL even if an exception occurs before they are read again inside
            // the first stage.
            string urlRequest = context.Request.Url.ToString();
            string op = context.Request.QueryString["op"];
            string verifycode = context.Request.QueryString["verifycode"];
            string platform = context.Request.QueryString["source"];
            string dset = context.Request.QueryString["dset"];
            string requestId = context.Request.QueryString["requestid"];
            Stream postData = context.Request.InputStream;

            string requestParam = string.Empty;
            string responeResult = string.Empty;
            string msg = string.Empty;
            string error = string.Empty;

            DateTime beginTime = DateTime.Now;
            bool isCommitted = false;
            // The app id and secret are read from appSettings on every request. A null or empty
            // value is reported later as a validation message rather than thrown here.
            string WXAPPID = System.Configuration.ConfigurationManager.AppSettings["WXAPPID"];
            string WXAPPSECRET = System.Configuration.ConfigurationManager.AppSettings["WXAPPSECRET"];
            // The m_authId query value is handed to BaseUtil before any other work. On GET it is
            // also passed to the table check.
            string headerm_authId = context.Request.QueryString["m_authId"];
            BaseUtil.setMAuthId(headerm_authId);
            
            #region 解析Request
            try
            {
                // The reply body is later written as UTF-8 bytes, which matches the charset
                // declared here.
                context.Response.ContentType = "text/json; charset=utf-8";
                //对不支持的请求，直接忽略
                if (!context.Request.HttpMethod.ToUpper().Equals("POST") && !context.Request.HttpMethod.ToUpper().Equals("GET"))
                {
                    // Methods other than POST and GET get an empty reply and skip logging.
                    return;
                }

                // GET acts as a status probe. It writes plain status lines plus whatever text the
                // database connection test and the table check leave in msg, then returns before
                // any JSON handling or logging.
                if (context.Request.HttpMethod.ToUpper().Equals("GET"))
                {
                    context.Response.Write("<br> WXInterface.ashx 已可响应请求");
                    context.Response.Write("<br>");
                    //检测db环境是否正常
                    DbConnManager.TestDbConnect("CRMDB", out msg);
                    // msg is reused for both checks, and a non-empty value after each call is
                    // written out unchanged.
                    if (msg.Length > 0) context.Response.Write(msg);
                    CrmAppServerPlatform.CheckTablesForRecordsAffectedAfterExecSql(out msg, headerm_authId);
                    if (msg.Length > 0) context.Response.Write(msg);
                    return;
                }
                //客户request请求的URL
                urlRequest = context.Request.Url.ToString();

                //获取操作码
                op = context.Request.QueryString["op"];
                verifycode = context.Request.QueryString["verifycode"];
                platform = context.Request.QueryString["source"];
                dset = context.Request.QueryString["dset"];
                requestId = context.Request.QueryString["requestid"];
                postData = context.Request.InputStream;

                // Only ops starting with 'WeChat' have their body read. For other ops requestParam
                // stays empty, which Json.NET deserializes to null, so validation answers with the
                // input-data message. A null op, or one shorter than six characters, makes
                // Substring throw, and the catch below turns that into msg.
                if (op.Substring(0, 6).Equals("WeChat"))
                {
                    //按ContentLength循环读取post数据
                    int byteCount = context.Request.ContentLength;

                    // The buffer is sized from ContentLength and filled in a loop because
                    // Stream.Read may return fewer bytes than requested. For example, with
                    // ContentLength 1000, a first Read of 600 bytes leads to a second Read of up
                    // to 400 bytes at offset 600. A Read returning 0 or less ends the loop early.
                    byte[] byRequestParam = new byte[byteCount];
                    int byReadFetchLen = 0;
                    while (byReadFetchLen < byteCount)
                    {
                        int tempLen = postData.Read(byRequestParam, byReadFetchLen, byteCount - byReadFetchLen);
                        if (tempLen <= 0)
                            break;
                        byReadFetchLen += tempLen;
                    }

                    // The decoded body text is kept exactly as received, because it is both
                    // deserialized and signed in this form. Any re-encoding by the client
                    // therefore changes the signature check.
                    requestParam = System.Text.Encoding.UTF8.GetString(byRequestParam);
                }
            }
            catch (Exception ex)
            {
                // ParseException fills msg, error and isCommitted from the exception. A non-empty
                // msg here skips validation and dispatch and becomes the failure reply.
                CrmAppServerPlatform.ParseException(out msg, out error, out isCommitted, ex);
            }
            #endregion

            #region 数据验证,状态应答
            DateTime biginTime = DateTime.Now;
            try
            {
                // The wildcard Access-Control-Allow-Origin header lets browser pages from any
                // origin read the reply.
                context.Response.AppendHeader("Access-Control-Allow-Origin", "*");
                AppHtml5Interface reqObj = new AppHtml5Interface();
                reqObj = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(requestParam);
                bool isValid = true;
                // Dispatch requires a non-null object whose data member renders as non-empty text.
                // Anything else, including an empty body, sets the input-data message.
                if (reqObj != null && reqObj.data != null && reqObj.data.ToString().Length > 0)
                {

                    // A message left by the reading stage is kept as it is, and no validation or
                    // dispatch runs.
                    if (msg.Length == 0)
                    {
                        //数据验证流程
                        if (isValid && (WXAPPID == null || WXAPPID.Length == 0))
                        {
                             msg = "WX系统未设置appId";
                            isValid = false;
                        }
                        if (isValid && (WXAPPSECRET == null || WXAPPSECRET.Length == 0))
                        {
                             msg = "WX系统未设置appSecret";
                            isValid = false;
                        }
                        // dset must equal the configured app id exactly, with letter case counted.
                        // A missing dset makes Equals return false, so it fails here.
                        if (isValid && !WXAPPID.Equals(dset))
                        {
                             msg = "传入的appId与WX系统不匹配";
                            isValid = false;
                        }
                        if (isValid)
                        {
                            // CrmPubUtils computes the expected signature from the raw body text
                            // and the app secret. The client's verifycode query value must be
                            // present and equal it exactly, or the request is rejected before
                            // dispatch.
                            string verify = CrmPubUtils.GetVerifyCode(requestParam, WXAPPSECRET);
                            if (!(verify != null && verifycode != null) || !verifycode.Equals(verify))
                            {
                                msg = "传入参数签名验证失败";
                                isValid = false;
                            }
                        }

                        //验证通过后，处理数据流程
                        if (isValid)
                        {
                            // DoResponse receives the op string and the raw body as they were sent
                            // and writes the reply JSON into responeResult. Any exception thrown
                            // from it is caught below and handled like other failures.
                            DoResponse(op, requestParam, out responeResult);
                        }
                    }
                }
                else
                {
                    // Reached when deserialization gives null or data is empty. This message
                    // replaces any message left by the reading stage.
                    msg = "输入数据异常";
                    isValid = false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from deserialization, the checks or DoResponse land here and set msg.
                // The next stage then answers with failure JSON instead of responeResult.
                CrmAppServerPlatform.ParseException(out msg, out error, out isCommitted, ex);
            }
            #endregion

            #region 应答数据
            try
            {
                // A non-empty msg replaces responeResult with failure JSON built by SpellFailJson
                // from the code 2 and the message text. Anything DoResponse may have written is
                // discarded.
                if (msg.Length > 0)
                {
                    responeResult = SpellFailJson(2, msg);

                }
                // The reply is written as UTF-8 bytes straight to the output stream and then
                // flushed.
                byte[] byteResponse = System.Text.Encoding.UTF8.GetBytes(responeResult.ToString());
                Stream oStream = context.Response.OutputStream;
                oStream.Write(byteResponse, 0, byteResponse.Length);
                oStream.Flush();
            }
            catch (Exception ex)
            {
                // A failure while writing is only recorded in msg and error, and no second reply
                // is attempted. The logging stage still runs.
                CrmAppServerPlatform.ParseException(out msg, out error, out isCommitted, ex);
            }
            #endregion

            // The end time is taken after the reply is sent, so the logged duration covers
            // reading, validation, dispatch and writing.
            DateTime endTime = DateTime.Now;
            #region 记录到日志
            try
            {
                // Every POST that reaches this point is logged, successes and failures alike. The
                // entry holds the start time to the millisecond and the elapsed time formatted
                // with 'f0', so 12.6 ms is written as 13ms. It also records the client address,
                // URL, request id, body and reply.
                Log_Interface.Info(op, beginTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "--" + endTime.Subtract(beginTime).TotalMilliseconds.ToString("f0") + "ms", context.Request.UserHostAddress, urlRequest,requestId, "requestParam ", requestParam, "responeResult ", responeResult);
                // A second entry goes to the error log only when ParseException left detail in
                // error.
                if (error.Length > 0)
                {
                    Log_Error.Error(op, beginTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "--" + endTime.Subtract(beginTime).TotalMilliseconds.ToString("f0") + "ms", context.Request.UserHostAddress, urlRequest, requestId, "requestParam ", requestParam, "responeResult ", responeResult, "errorLog ", error);

                }
            }
            catch (Exception ex)
            {
                // If logging itself fails, the exception text is written to the error log instead.
                // This entry leaves out the client address.
                Log_Error.Error(op, beginTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "--" + endTime.Subtract(beginTime).TotalMilliseconds.ToString("f0") + "ms", urlRequest, requestId, "requestParam ", requestParam, "responeResult ", responeResult, "Exception ", ex.ToString());

            }
            #endregion
        }

        #region 解密DB连接的用户密码
        /// <summary>
        /// 解密 dbconn 连接串(connStr) 中的密码
        /// </summary>
        /// <param name="connStr"></param>
        /// <returns></returns>
        private static string DecryptPasswordInDbConnStr(string connStr)
        {
            // Returns the connection string with the value of its Password= key, or failing that
            // its Pwd= key, replaced by the decrypted form, with every other character kept in
            // place. The key is searched in an upper-cased copy so it matches in any letter case,
            // and the positions found there are applied to the original string. A string with
            // neither key is returned unchanged, and a null connStr throws on ToUpper.
            StringBuilder sb = new StringBuilder();
            string connStrUpper = connStr.ToUpper();

            int index = connStrUpper.IndexOf("PASSWORD=");

            // index moves past the key, so it points at the first character of the value.
            if (index >= 0)

                index += "PASSWORD=".Length;

            else

            {

                index = connStrUpper.IndexOf("PWD=");

                if (index >= 0)

                    index += "PWD=".Length;

            }
            if (index >= 0)

            {

                // A single quote opening the value is stepped over, so it stays in the prefix and
                // is not passed to decryption. The index < Length - 1 test keeps a quote that is
                // the string's last character from being skipped.
                if (index < connStr.Length - 1 && connStr[index] == '\'')

                    index++;

                // The value ends at the next semicolon after it, if there is one.
                int indexTail = connStrUpper.IndexOf(";", index);

                string passwordSrc = null;

                if (indexTail >= 0)

                {

                    // A closing quote just before that semicolon is also left out of the value.
                    // indexTail then points at the quote, so the quote stays in the suffix.
                    if (indexTail > 1 && connStr[indexTail - 1] == '\'')

                    {

                        indexTail--;

                    }


                    // Worked case: for Data Source=x;PWD=XYZ;Initial Catalog=y the key is found at
                    // 14, so index is 18 and indexTail is 21, giving the three-character value
                    // XYZ. The result is Data Source=x;PWD= followed by the decrypted value and
                    // then ;Initial Catalog=y.
                    passwordSrc = connStr.Substring(index, indexTail - index);

                }

                else

                {


                    // With no semicolon, the value runs to the end of the string, minus a trailing
                    // quote if there is one. In that case indexTail marks the quote so it is kept
                    // in the suffix.
                    if (connStr[connStr.Length - 1] == '\'')

                    {

                        indexTail = connStr.Length - 1;

                        passwordSrc = connStr.Substring(index, indexTail - index);

                    }

                    else

                    {

                        // Here indexTail stays -1, so nothing is appended after the decrypted
                        // value.
                        passwordSrc = connStr.Substring(index, connStr.Length - index);

                    }

                }


                // EVVONEX.Pub.PasswordEncryptUtils does the decryption, and whatever it returns is
                // placed between the prefix and the suffix.
                passwordSrc = EVVONEX.Pub.PasswordEncryptUtils.PasswordDecrypt(passwordSrc);

                // The prefix ends right after the key and any opening quote.
                sb.Append(connStr.Substring(0, index)).Append(passwordSrc);

                if (indexTail >= 0)

                    sb.Append(connStr.Substring(indexTail, connStr.Length - indexTail));

            }
            else

                sb.Append(connStr);

            return sb.ToString();

        }

        /// <summary>
        /// 获取指定连接配置
        /// </summary>
        /// <returns></returns>
        private static WeChatDbConnSettings GetDbConnSettings(string connName)
        {
            // Returns the cached settings for connName, building them from the configuration file
            // on first use: the provider name, the DbProviderFactory for that provider, and the
            // connection string with its password decrypted. The lock on the shared list makes
            // lookup and insertion one step, so concurrent callers asking for the same name share
            // one entry. Names are compared with case-sensitive Equals, and an unknown name throws
            // with a message that names it.
            lock (dbConnSettingsList)
            {


                // This is a linear search, and each later call for the same name returns the same
                // object without reading configuration again.
                foreach (WeChatDbConnSettings item in dbConnSettingsList)
                {
                    if (item.ConnName.Equals(connName))
                    {
                        return item;
                    }
                }

                ConnectionStringSettings cSettings = ConfigurationManager.ConnectionStrings[connName];
                if (cSettings == null)
                    throw new Exception("在配置文件中没找到名称为 " + connName + " 的数据库连接串配置");

                WeChatDbConnSettings dbConnSettings = new WeChatDbConnSettings();

                dbConnSettingsList.Add(dbConnSettings);

                dbConnSettings.ConnName = connName;
                dbConnSettings.ProviderName = cSettings.ProviderName; //System.Data.SqlClient
                // DbProviderFactories.GetFactory resolves the configured provider invariant name,
                // such as System.Data.SqlClient, to its registered factory, which callers can use
                // to create connections for that provider.
                dbConnSettings.ProviderFactory = DbProviderFactories.GetFactory(cSettings.ProviderName); //System.Data.SqlClient.SqlClientFactory 
                // The password is decrypted once per name here, so the cached ConnStr can be used
                // as it is.
                dbConnSettings.ConnStr = DecryptPasswordInDbConnStr(cSettings.ConnectionString);
                return dbConnSettings;
            }
        }
        #endregion
    }
}
