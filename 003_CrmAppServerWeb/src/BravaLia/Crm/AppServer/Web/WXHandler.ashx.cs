/*
 * An HTTP handler that takes a service name and an auth id from the query string, reads the
 * request body, passes both to DoResponse, writes the result back as UTF-8 text, and logs the
 * exchange with its duration. ProcessRequest runs four guarded stages: read, respond, write, log.
 * CrmAppServerPlatform.ParseException turns an exception in any of the first three into error text
 * that the later stages check, so a failed read skips DoResponse and sends a SpellFailJson reply
 * instead. GET requests only report database connectivity, and other methods get an empty reply.
 * GetDbConnSettings keeps a locked cache, keyed by name, of provider factories and connection
 * strings whose password part goes through DecryptPasswordInDbConnStr.
 */
using System;
using System.Text;
using System.Web;
using System.Data;
using System.Configuration;
using System.Data.Common;
using System.Data.OleDb;
using Newtonsoft.Json;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace BravaLia.Crm.AppServer.Web
{
    public partial class WXHandler : IHttpHandler
    {
        #region 1.全部的服务名定义

        /// <summary>
        /// Service names a request may give in the service query parameter. Every value here and in
        /// the declarations after the region begins with "WeChat.", so a POST naming any of them
        /// passes the prefix test in ProcessRequest and has its body read.
        /// </summary>
        const string WeChatGetCardListByUserInfo = "WeChat.GetCardListByUserInfo";
        const string WeChatOpenCard = "WeChat.openCard";
        const string WeChatOpenAndBindCard = "WeChat.openAndBindCard";
        const string WeChatBindCard = "WeChat.bindCard";
        const string WeChatUnBindCard = "WeChat.unbindCard";
        const string WeChatBindCardAPP = "WeChat.bindCardAPP";
        const string WeChatOpenCardAPP = "WeChat.openCardAPP";
        const string WeChatBindCodeCard = "WeChat.bindCodeCard";
        const string WeChatChangeCardBySamePhone = "WeChat.changeCardBySamePhone";
        const string WeChatCheckIsGetCard = "WeChat.CheckIsGetCard";

        const string WeChatGetMyRecoRecords = "WeChat.getMyRecoRecords";
        const string WeChatPictureJifen = "WeChat.PictureJifen";
        const string WeChatVipConfirmJifen = "WeChat.VipConfirmJifen";
        const string WeChatGetPath = "WeChat.getPath";
        const string WeChatCalcRSaleBillCent = "WeChat.calcRSaleBillCent";

        const string WeChatGetPicturebaiduPointChange = "WeChat.getPicturePointChange2";
        const string WeChatGetPicturePointChange2 = "WeChat.getPicturePointChange";
        const string WeChatDeletePicturePointChange = "WeChat.deletePicturePointChange";
        const string WeChatVipConfirmPicturePointDZYZ = "WeChat.confirmPicturePointDzyz";
        const string WeChatSendVerifyCode = "WeChat.SendVerifyCodeRegisterOrBind";
        const string WeChatSendVerifyCodeAL = "WeChat.SendVerifyCode";
        const string WeChatGetNavigation = "WeChat.getNavigation";
        const string WeChatGetNavDetail = "WeChat.getNavDetail";
        const string WeChatGetWebFrameNode = "WeChat.getWebFrameNode";
        const string WeChatGetWebFrameNodeMC = "WeChat.getWebFrameNodeMC";
        const string WeChatGetWebFrameNodeChilds = "WeChat.getWebFrameNodeChilds";
        const string WeChatGetWebFrameNodeChildsMC = "WeChat.getWebFrameNodeChildsMC";
        const string WeChatGetVipCard = "WeChat.getVipCard";
        const string WeChatCheckVipCard = "WeChat.checkVipCard";
        const string WeChatGetQrCode = "WeChat.getQrCode";
        const string WeChatGetVipAccout = "WeChat.getVipAccout";
        const string WeChatGetVipAccoutapp = "WeChat.getVipAccoutAPP";
        const string WeChatGetMemberInfo = "WeChat.getMemberInfo";
        const string WeChatGetVipCardBenefits = "WeChat.getVipCardBenefits";
        const string WeChatUpdateMemberInfo = "WeChat.updateMemberInfo";
        const string WeChatGetVipSaleBill = "WeChat.getVipSaleBill";
        const string WeChatGetVipSaleBillAPP = "WeChat.getVipSaleBillAPP";
        const string WeChatGetVipCentChange = "WeChat.getVipCentChange";
        const string WeChatGetVipUpGradeInfo = "WeChat.GetVipUpGradeInfo";
        const string WeChatGetComplaints = "WeChat.getComplaints";
        const string WeChatSubmitComplaints = "WeChat.submitComplaints";
        const string WeChatGetComplaintRecord = "WeChat.getComplaintRecord";
        const string WeChatSubmitComplaintReturn = "WeChat.submitComplaintReturn";
        const string WeChatGetVipSignInfo = "WeChat.getVipSignInfo";
        const string WeChatSubmitVipSign = "WeChat.submitVipSign";
        const string WeChatSubmitVipSignMC = "WeChat.submitVipSignMC";
        const string WeChatGetCanExchangeGiftList = "WeChat.getCanExchangeGiftList";
        const string WeChatSubmitNormalExchangeGift = "WeChat.submitNormalExchangeGift";
        const string WeChatGetMySurvey = "WeChat.getMySurvey";
        const string WeChatSubmitMySurvey = "WeChat.submitMySurvey";
        const string WeChatGetGameRecord = "WeChat.getGameRecord";
        const string WeChatGetNewPromotion = "WeChat.getNewPromotion";
        const string WeChatGetNewPromotionDetail = "WeChat.getNewPromotionDetail";
        const string WeChatGetReservationList = "WeChat.getReservationList";
        const string WeChatGetReservationListMC = "WeChat.getReservationListMC";
        const string WeChatGetReservationDetail = "WeChat.getReservationDetail";
        const string WeChatGetReservationDetailMC = "WeChat.getReservationDetailMC";
        const string WeChatGetReservationStatus = "WeChat.getReservationStatus";
        const string WeChatGetGetMyReservations = "WeChat.getMyReservations";
        const string WeChatSubscribeReservation = "WeChat.subscribeReservation";
        const string WeChatGetSubscribeReservations = "WeChat.getSubscribeReservations";
        const string WeChatGetAllianceCompany = "WeChat.getAllianceCompany";
        const string WeChatGetAllianceCompanyDetail = "WeChat.getAllianceCompanyDetail";
        const string WeChatGetStoreInfo = "WeChat.getStoreInfo";
        const string WeChatGetStoreInfoMC = "WeChat.getStoreInfoMC";
        const string WeChatGetStoreInfoAPP = "WeChat.getStoreInfoAPP";
        const string WeChatGetStoreInfoDefault = "WeChat.getStoreInfoDefault";
        const string WeChatGetStoreInfoDetail = "WeChat.getStoreInfoDetail";


        const string WeChatGetCityList = "WeChat.getCityList";
        const string WeChatSubmitChangeStore = "WeChat.submitChangeStore";
        const string WeChatSubmitChangeStoreApp = "WeChat.submitChangeStoreApp";
        const string WeChatGetCouponBill = "WeChat.getCouponBill";
        const string WeChatGetCouponBillAPP = "WeChat.getCouponBillAPP";
        const string WeChatReceiveCoupon = "WeChat.receiveCoupon";
        const string WeChatGetTryMyLuckRule = "WeChat.getTryMyLuckRule";
        const string WeChatSubmitTryMyLuck = "WeChat.submitTryMyLuck";
        const string WeChatGetGiftByCentRule = "WeChat.getGiftByCentRule";
        const string WeChatGetGiftByCentDetail = "WeChat.getGiftByCentDetail";
        const string WeChatGetGiftByCentRuleMC = "WeChat.getGiftByCentRuleMC";
        const string WeChatGetGamePrizeRecords = "WeChat.GetGamePrizeRecords";


        const string WeChatGetGiftInfoDetail = "WeChat.getGiftInfoDetail";
        const string WeChatSubmitParkingPayment = "WeChat.submitParkingPayment";

        const string WeChatGetNormalExchangeGiftDetail = "WeChat.getNormalExchangeGiftDetail";
        const string WeChatGetOfferCodeCouponRule = "WeChat.getOfferCodeCouponRule";
        const string WeChatGetOfferCodeCouponRuleAPP = "WeChat.getOfferCodeCouponRuleAPP";
        const string WeChatGetCodeCouponDetail = "WeChat.getCodeCouponDetail";
        const string WeChatReceiveCodeCoupon = "WeChat.receiveCodeCoupon";
        const string WeChatGetCodeCouponAccount = "WeChat.getCodeCouponAccount";
        const string WeChatGetParkingPaymentRecords = "WeChat.getParkingPaymentRecords";
        const string WeChatGetParkingPaymentFailRecords = "WeChat.getParkingPaymentFailRecords";
        const string WeChatGetBoundCard = "WeChat.getBoundCard";
        const string WeChatGetCouponList = "WeChat.getCouponList";

        const string WeChatGetVipSaleDetail = "WeChat.getVipSaleDetail";
        const string WeChatSubmitFirstBoundCard = "WeChat.submitFirstBoundCard";
        const string WeChatGetBenefitsVipType = "WeChat.getBenefitsVipType";
        const string WeChatGetBenefitsListByType = "WeChat.getBenefitsListByType";
        const string WeChatGetLotteryRecords = "WeChat.getLotteryRecords";
        const string WeChatGetRegisterBindBackGround = "WeChat.getRegisterBindBackGround";
        const string WeChatGetMemberInfoItemDefine = "WeChat.getMemberInfoItemDefine";
        const string WeChatGetUnValidCouponRecords = "WeChat.getUnValidCouponRecords";
        const string WeChatSubmitUnValidCoupon = "WeChat.submitUnValidCoupon";
        const string WeChatGetReceiveCouponDetail = "WeChat.getReceiveCouponDetail";
        const string WeChatGetGiftByCentRuleUltra = "WeChat.getGiftByCentRuleUltra";

        const string WeChatGetVipOrFansInfo = "WeChat.getVipOrFansInfo";
        const string WeChatGetVipPayRecord = "WeChat.GetVipPayRecord";

        const string WeChatSubmitBuyCodeCoupon = "WeChat.submitBuyCodeCoupon";
        const string WeChatGetSignShowList = "WeChat.getSignShowList";

        const string WeChatGetIsSetCentPayPsw = "WeChat.getIsSetCentPayPsw";
        const string WeChatSubmitCentPayPswVerify = "WeChat.submitCentPayPswVerify";
        const string WeChatSubmitCentPaySendVerifyCode = "WeChat.submitCentPaySendVerifyCode";
        const string WeChatSubmitSetCentPayPsw = "WeChat.submitSetCentPayPsw";
        const string WeChatSubmitUpdateCentPayPsw= "WeChat.submitUpdateCentPayPsw";

        const string WeChatGetCouponByCentVerifyCode= "WeChat.getCouponByCentVerifyCode";
        const string WeChatGetNavSwapImg= "WeChat.getNavSwapImg";
        const string WeChatGetCentPayPswValid= "WeChat.getCentPayPswValid";

        const string WeChatSubmitParkingPaymentSucccess="WeChat.submitParkingPaymentSucccess";
        const string WeChatfindJifenMoney = "WeChat.findJifenMoney";
        const string WeChatSubmitParkingPaymentJifen="WeChat.submitParkingPaymentJifen";
        const string WeChatSubmitParkingPaymentJifenFail="WeChat.submitParkingPaymentJifenFail";
        const string WeChatSubmitParkingPaymentFail = "WeChat.submitParkingPaymentFail";
        const string WeChatSubmitParkingPaymentFailed = "WeChat.submitParkingPaymentFailed";
        const string WeChatSubmitPayHYNumber = "WeChat.submitPayHYNumber";
        const string WeChatGetActivityByStore = "WeChat.getActivityByStore";

        const string WeChatGetIsVipInfo = "WeChat.getIsVipInfo";
        const string WeChatCheckWeChatVipInfo = "WeChat.CheckWeChatVipInfo";
        const string WeChatCheckWeChatVipInfoMC = "WeChat.CheckWeChatVipInfoMC";
        const string WeChatGetShareInformation = "WeChat.getShareInformation";

        const string WeChatGetSaleGameImg = "WeChat.getSaleGameImg";
        const string WeChatGetCenChangeBrief = "WeChat.getCenChangeBrief";
        const string WeChatGetFansInfo = "WeChat.getFansInfo";
        const string WeChatGetCodeCouponQrCode = "WeChat.getCodeCouponQrCode";

        const string WeChatGetSellGameBillRule = "WeChat.getSellGameBillRule";
        const string WeChatGetSellGameBillRuleById = "WeChat.getSellGameBillRuleById";
        const string WeChatGetSellGameBillInfo = "WeChat.getSellGameBillInfo";
        const string WeChatSubmitSellGameNum = "WeChat.setSellGameNum";
        const string WeChatGetSaleGameValidCounts = "WeChat.getSaleGameValidCounts";
        const string WeChatSubmitMySaleGame = "WeChat.submitMySaleGame";
        const string WeChatGetSaleGameHonorList = "WeChat.getSaleGameHonorList";
        const string WeChatGetChildComponyCode = "WeChat.getChildComponyCode";
        const string WeChatGetSaleGameSaleDetail = "WeChat.getSaleGameSaleDetail";


        const string WeChatGetMySaleGamePrizeList = "WeChat.getMySaleGamePrizeList";
        const string WeChatGetSaleGamePrizeShowList = "WeChat.getSaleGamePrizeShowList";
        const string WeChatGetMySaleGamePrizeDetail = "WeChat.getMySaleGamePrizeDetail";
        const string WeChatGetGameRecordList = "WeChat.getGameRecordList";

        const string WeChatGetSaleGameStores = "WeChat.getSaleGameStores";
        const string WeChatSubmitPrizeOwner = "WeChat.submitPrizeOwner";
        const string WeChatSubmitGiftCardSendVerifyCode = "WeChat.submitGiftCardSendVerifyCode";
        const string WeChatSubmitGiftCardSendVerifyCodePass = "WeChat.submitGiftCardSendVerifyCodePass";
        const string WeChatGetImgList = "WeChat.getImgList";
        const string WeChatGetGiftCardAccount = "WeChat.getGiftCardAccount";

        const string WeChatGetGiftCardRule = "WeChat.getGiftCardRule";
        const string WeChatGetGiftCardImg = "WeChat.getGiftCardImg";
        const string WeChatSubmitGiftCard = "WeChat.submitGiftCard";
        const string WeChatSubmitBuyGiftCardPay = "WeChat.submitBuyGiftCardPay";
        const string WeChatSubmitTransferGiftCard = "WeChat.submitTransferGiftCard";
        const string WeChatSubmitTransferGiftCardMC = "WeChat.submitTransferGiftCardMC";
        const string WeChatSubmitChangeTransferGiftCard = "WeChat.submitChangeTransferGiftCard";
        const string WeChatGetGiftCardSaleBill = "WeChat.getGiftCardSaleBill";
        const string WeChatGetGiftCardTransferBill = "WeChat.getGiftCardTransferBill";
        const string WeChatGetGiftCardTransferBillDetail = "WeChat.getGiftCardTransferBillDetail";
        const string WeChatGetGiftCardNogetBillDetail = "WeChat.getGiftCardNogetBillDetail";
        const string WeChatGetGiftCardNogetBillDetailMC = "WeChat.getGiftCardNogetBillDetailMC";
        const string WeChatSubmitPhoneForWeChat = "WeChat.submitPhoneForWeChat";

        const string WeChatPayGiftCardQr = "WeChat.CentPayGiftCardQr";
        const string WeChatGetBuyGiftCardRecords = "WeChat.getBuyGiftCardRecords";
        const string WeChatGetActivityGiftCardRule = "WeChat.getActivityGiftCardRule";
        const string WeChatSubmitActivityGiftCard = "WeChat.submitActivityGiftCard";
        const string WeChatSubmitBuyGiftCardFail = "WeChat.submitBuyGiftCardFail";

        const string WeChatGetGiftCardTradeBill = "WeChat.getGiftCardTradeBill";

        const string WeChatReFundGiftCardQr = "WeChat.reFundGiftCardQr";
        const string WeChatGetGiftCardNote = "WeChat.getGiftCardNote";
        const string WeChatGetParkCoupon = "WeChat.GetParkCoupon";

        const string WeChatIsOpenFingerPay = "WeChat.IsOpenFingerPay";
        const string WeChatPREPAREGiftCard = "WeChat.PREPAREGiftCard";
        const string WeChatComfirmGiftCard = "WeChat.ComfirmGiftCard";
        const string WeChatChanelGiftCard = "WeChat.ChanelGiftCard";
        const string WeChatGetGiftCardTransRecord = "WeChat.GetGiftCardTransRecord";
        const string AppSubmitCollectGift= "WeChat.html5submitCollectGift";
        const string WeChatGetCarNote = "WeChat.getCarNote";
        const string WeChatDeleteMyCarNumber = "WeChat.deleteMyCarNumber";
        const string WeChatGetMyCarNumber = "WeChat.getMyCarNumber";
        const string WeChatSubmitMyCarNumber = "WeChat.submitMyCarNumber";

        const string WeChatGetPayHYNumber = "WeChat.getPayHYNumber";
        const string WeChatUpdateMyCarNumber = "WeChat.updateMyCarNumber";
        const string WeChatGetParkDiscountRuleNew = "WeChat.getParkDiscountRuleNew";
        const string WeChatSubmitParkPay = "WeChat.submitParkPay";
        const string WeChatGetParkRecord = "WeChat.GetParkRecord";
        const string WeChatgetParkCouponNum = "WeChat.getParkCouponNum";
        const string WeChatPayNo= "WeChat.getPayNo";
        const string WeChatGetBuyCouponRuleList = "WeChat.getBuyCouponRuleList";
        const string WeChatGetBuyCouponDetailsOfRule = "WeChat.getBuyCouponDetailsOfRule";
        const string WeChatBuyCouponUnifiedorder = "WeChat.submitBuyCouponUnifiedorder";
        const string WeChatBuyCouponRefundOrder = "WeChat.submitBuyCouponRefundOrder";
        const string WeChatBuyCouponOrderRecords = "WeChat.getBuyCouponOrderRecords";
        const string WeChatCheckOrder = "WeChat.checkOrder";
        const string WeChatCentPayRule = "WeChat.CentPayRule";
        const string WeChatCentPayRuleLs = "WeChat.CentPayRuleLs";
        const string WeChatGetParkPay = "WeChat.WeChatGetParkPay";
        const string WeChatAppOpenCard = "WeChat.appOpenCard";
        const string WeChatGetMyAccount = "WeChat.getMyAccount";
        const string WeChatGetVipSaleBillDetail = "WeChat.getVipSaleBillDetail";
        const string WeChatSubmitWeChatBindCode = "WeChat.submitWeChatBindCode";
        const string WeChatgetSaleGameSaleDetailbyRPT = "WeChat.getSaleGameSaleDetailbyRPT";
        const string WeChatGetVipSignInfoApp = "WeChat.getVipSignInfoAPP";
        const string WeChatGetCJNObyRPT = "WeChat.getCJNObyRPT";
        const string WeChatSubmitFormID = "WeChat.SubmitFormID";
        const string WeChatGetExchangeGiftList = "WeChat.getExchangeGiftList";
        const string WeChatExchangeGiftDetail = "WeChat.getExchangeGiftDetail";
        const string WeChatSubmitGiftChangeByCent = "WeChat.submitGiftChangeByCent";
        const string WeChatGetCodeCouponGiftQrCode = "WeChat.getCodeCouponGiftQrCode";
        const string WeChatZSGJItem = "WeChat.GetZSGJItem";
        const string WeChatGetCouponCenter = "WeChat.getCouponCenter";
        const string WeChatGetBuyCouponRuleListNew = "WeChat.getBuyCouponRuleListNew";
        const string WeChatGetBuyCouponDetailsOfRuleNew = "WeChat.getBuyCouponDetailsOfRuleNew";
        const string WeChatBuyCodeCouponUnifiedorder = "WeChat.submitBuyCodeCouponUnifiedorder";
        const string WeChatGetBuyCouponRuleListALL = "WeChat.getBuyCouponRuleListALL";
        const string WeChatGetMemberCouponList = "WeChat.getMemberCouponList";
        const string WeChatGetCouponByQuotaCentRule = "WeChat.getCouponByQuotaCentRule";
        const string WeChatGetCouponByQuotaCentRuleMC = "WeChat.getCouponByQuotaCentRuleMC";
        const string WeChatGetCouponByQuotaCentDetail = "WeChat.getCouponByQuotaCentDetail";
        const string WeChatSubmitCouponByQuotaCent = "WeChat.submitCouponByQuotaCent";

        const string WeChatSubmitNewCodeRecord= "WeChat.submitGetNewCodeRecord";
        const string WeChatGetNewCodeRuleList = "WeChat.getNewCodeRuleList";
        const string WeChatGetNewCodeGiftNumber = "WeChat.getNewCodeGiftNumber";
        const string WeChatGetNewCodeFriend = "WeChat.getNewCodeFriend";
        const string WeChatSubmitCouponNewCode = "WeChat.SubmitCouponNewCode";
        const string WeChatGetCashCardRuleInfo = "WeChat.GetCashCardRuleInfo";
        const string WeChatSubmitReCharge = "WeChat.SubmitReCharge";
        const string WeChatSubmitReChargeRecord = "WeChat.SubmitReChargeRecord";
        const string WeChatGetCashCard = "WeChat.GetCashCardInfo";
        const string WeChatPretranScashCardPayent = "WeChat.PretranScashCardPayent";
        const string WeChatConTranScashCardPayment = "WeChat.ConTranScashCardPayment";
        const string WeChatCanTranScashCardPayment = "WeChat.CanTranScashCardPayment";
        const string WeChatGetBuyCouponPackageRuleList = "WeChat.GetBuyCouponPackageRuleList";
        const string WeChatGetBuyCouponPackageDetail = "WeChat.GetBuyCouponPackageDetail";
        const string WeChatSubmitBuyCodeCouponPackageUnifiedorder = "WeChat.submitBuyCodeCouponPackageUnifiedorder";
        const string WeChatSubmitHYKChargeUnifiedorder = "WeChat.submitHYKChargeUnifiedorder";

        /// <summary>
        /// Public constants can be used from outside WXHandler. Those marked private, or with no
        /// modifier, are visible only inside this partial class.
        /// </summary>
        public const string WeChatcheckGuest = "WeChat.checkGuest";
        public const string WeChatSubmitGuestSign = "WeChat.SubmitGuestSign";
        public const string WeChatAddCustomer = "WeChat.AddCustomer";
        public const string WeChatWorkerSeachCustomer = "WeChat.WorkerSeachCustomer";

        public const string WeChatGetBaiDuOcr= "WeChat.GetBaiDuOcr";
        #endregion

        //注册 微信会员 data:{"UserId":"074024","GetReasonCode":"5","OpenId":"123456789234567"} json
        public const string WeChatRegister = "WeChat.RegisterServer";
        //卡类型定义列表  data:{"UserId":"074024","Types":"VipCardType, CardAttribute,CardStatus,IDCardType,IDCardStatus","PageIndex":0,"RecCntPerPage":12} json
        public const string WeChatCardType = "WeChat.CardTypeList";
        //获取客户信息 身份证信息  data:{"VipId":"60485071", "CRMCode":"60485071"} json
        public const string WeChatGetIdCardInfo = "WeChat.GetIdCardInfo";

        //修改客户身份证信息  data:{"VipId":"60485071", "CRMCode":"60485071", "IdCardNumber": "0000XX", "IdCardTypeID":"199", "IdCardValidity":"5", "IdCardStatusID":"197","VipEmail":""} json
        public const string WeChatUpdateVipIDInfo = "WeChat.UpdateVipIDInfo";

        //修改客户邮箱地址  data:{"VipId":"60485071", "CRMCode":"60485071", "VipEmail":""} json
        public const string WeChatUpdateVipEmail = "WeChat.UpdateVipEmail";

        //获取当前卡的消息列表 data:{"VipId":"60485071"} json
        public const string WeChatGetMessageList = "WeChat.GeMessageList";

        // 获取消息详情 data:{"MessageId":1} json
        public const string WeChatGetMessageInfo = "WeChat.GetMessageInfo";

        //修改消息为已阅 data:{"CustomMessageId":"1"} json
        public const string WeChatUpdateIsRead = "WeChat.UpdateIsRead";

        //修改航空类数据  data:{"CRMCode":"026DC527-15FE-4FB9-B563-261965E9EA41", "OperCode": "74604"} json
        public const string WeChatUpdateVipFlyInfo = "WeChat.UpdateVipFlyInfo";

        public const string WeChatGetVipMSED= "WeChat.GetVipMSED";


        //验证码走直贵AL  data:{"MobilePhone":""} json
        public const string WeChatSendVerifyCodeZM = "WeChat.SendVerifyCodeZM";
        //获取会员的卡等级  data:{"CRMCode":"026DC527-15FE-4FB9-B563-261965E9EA41"} json
        public const string WeChatGetVipGroupInfo = "WeChat.GetVipCaradGroupInfo";
        //AL获取当前月的订单列表 data:{"TranYearMonth":"202211","KeyWords":"lycl"} json
        private const string WeChatGetOrderListForBplateForm = "WeChat.getOrderListForBplateForm";
        //AL根据订单号查询订单明细data:{"PurchaseOrderNo":"H0003020231007140655"} json
        private const string WeChatGetOrderInfoForBplateForm = "WeChat.getOrderInfoForBplateForm";
        //AL获取FLY of一卡通 data:{"VipId":"022032143"} json
        private const string WeChatGetFlyInfoForBplateForm = "WeChat.GetFlyInfoForBplateForm";
        //AL更新FLY of一卡通 data:{"VipId":"022032143", "TravWords":"Top55", "FoodWords":"轻广东", "OperationCode":"074024"} json
        private const string WeChatUpdateFlyInfoForBplateForm = "WeChat.UpdateFlyInfoForBplateForm";
        //AL获取旅程历史记录 data:{"VipId":"022032143"} json
        private const string WeChatGetFlyHistoryInfoForBplateForm = "WeChat.GetFlyHistoryInfoForBplateForm";

        //获取充值赠送规则1
        public const string WeChatRechargeVipRule = "WeChat.RechargeVipRule";

        public const string WeChatSubmitChargeVipUnifiedorder = "WeChat.SubmitChargeVipUnifiedorder";
        public const string WeChatGetPoionExchangeRule = "WeChat.GetPoionExchangeRule";
        //收货地址管理

        public const string WeChatAddressMaranger = "WeChat.AddressMaranger";
        //获取收获地址列表
        public const string WeChatAddressList = "WeChat.AddressList";

        //获取 通用领取会员时的赠送红包
        private const string WeChatGetSupplyVipMemberAddCent = "WeChat.GetSupplyVipMemberAddCent";
        private const string WeChatUpdateMemberInfo2 = "WeChat.updateMemberInfo2";

        //获取商家列表
        private const string WeChatGetMerChantList = "WeChat.GetMerChantList";
        //获取门店列表
        private const string WeChatGetStoreList = "WeChat.GetStoreList";

        //获取沃礼2023活动数据
        const string WeChatGetBuyCouponRuleListALLHD = "WeChat.getBuyCouponRuleListALLHD";
        const string WeChatAutoTask = "WeChat.AutoTask";
        const string WeChatSummitUpdateVipType_LJ = "WeChat.SummitUpdateVipType_LJ";

        /// <summary>
        /// Entry point the ASP.NET pipeline calls once per request. The locals declared first carry
        /// state between the separate try blocks: errorMessage decides whether DoResponse runs and
        /// whether the reply is replaced, and errorLog decides whether an error entry is logged. A
        /// return inside the first block ends the whole method, so those requests skip the
        /// reply-writing and logging stages.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            // testMsg collects the text from the two GET diagnostics. It is reused for both, each
            // call refilling it through its out parameter.
            string testMsg = string.Empty;
            // startTime is taken before any work, so the logged duration covers reading,
            // processing and writing the reply.
            DateTime startTime = DateTime.Now;
            string requestData = string.Empty;
            string responseData = string.Empty;
            string service = string.Empty;
            string url = string.Empty;
            // errorMessage and errorLog start empty because later stages test their Length. A
            // non-empty value is the only signal that an earlier stage failed.
            string errorMessage = string.Empty;
            string errorLog = string.Empty;
            bool isKnownError = false;
            // endTime is assigned only after the write stage, just before logging.
            DateTime endTime;
            try
            {
                // The content type is set first, so it also applies to the GET diagnostic text,
                // which is written with HTML line breaks.
                context.Response.ContentType = "text/json; charset=utf-8";
                // The method is compared after ToUpper, so "post" is accepted too. Any other
                // method, such as OPTIONS, returns here with an empty body and no log entry.
                if (!context.Request.HttpMethod.ToUpper().Equals("POST") && !context.Request.HttpMethod.ToUpper().Equals("GET"))
                {
                    return;
                }
                // The full URL is kept only for the log entries below.
                url = context.Request.Url.ToString();
                // m_authId is stored via BaseUtil.setMAuthId before anything else runs. For GET it
                // also forms the connection name "CRMDB_" + authId, so authId "01" tests
                // "CRMDB_01".
                string authId = context.Request.QueryString["m_authId"];
                BaseUtil.setMAuthId(authId);
                // service is null when the query string has no service parameter.
                service = context.Request.QueryString["service"];
                // A GET stops after the diagnostics, so it never reaches DoResponse, the CORS
                // header or the request log.
                if (context.Request.HttpMethod.ToUpper().Equals("GET"))
                {
                    context.Response.Write("<br> WXHandler 已可响应请求");
                    context.Response.Write("<br>");
                    // Each diagnostic reports through testMsg, and only non-empty text is written
                    // to the response.
                    DbConnManager.TestDbConnect("CRMDB_" + authId, out testMsg);
                    if (testMsg.Length > 0) context.Response.Write(testMsg);
                    CrmAppServerPlatform.CheckTablesForRecordsAffectedAfterExecSql(out testMsg, authId);
                    if (testMsg.Length > 0) context.Response.Write(testMsg);
                    return;
                }
                // Only the first six characters are compared, so both "WeChat" and
                // "WeChat.anything" pass. A missing service, or one shorter than six characters,
                // throws here, and the catch turns that into the error reply. Other names leave
                // requestData empty but still reach DoResponse.
                if (service.Substring(0, 6).Equals("WeChat"))
                {
                    Stream inputStream = context.Request.InputStream;
                    // ContentLength sizes the buffer. A zero-length body gives an empty buffer and
                    // an empty requestData.
                    int length = context.Request.ContentLength;
                    byte[] buffer = new byte[length];
                    int bytesRead = 0;
                    // Stream.Read may return fewer bytes than asked for, so the loop keeps reading
                    // at the next offset until length bytes have arrived. A return of 0 means the
                    // stream ended early and stops the loop. For example, length 100 with reads of
                    // 60 and then 40 ends with bytesRead at 100.
                    while (bytesRead < length)
                    {
                        int count = inputStream.Read(buffer, bytesRead, length - bytesRead);
                        if (count <= 0) break;
                        bytesRead += count;
                    }
                    // Only the bytesRead bytes actually filled are decoded, so a short body adds
                    // no trailing zero characters to the text.
                    requestData = Encoding.UTF8.GetString(buffer, 0, bytesRead);
                }
            }
            catch (Exception ex)
            {
                // ParseException fills errorMessage, errorLog and isKnownError from the exception.
                // A non-empty errorMessage makes the next block skip DoResponse.
                CrmAppServerPlatform.ParseException(out errorMessage, out errorLog, out isKnownError, ex);
            }
            try
            {
                // The header allowing any origin is added to every POST that gets this far,
                // including failed ones, so pages on other origins can read the error reply as
                // well.
                context.Response.AppendHeader("Access-Control-Allow-Origin", "*");
                // DoResponse runs only when the read stage left no error, and it hands back the
                // reply text through its out parameter. If it throws, responseData keeps whatever
                // it held before.
                if (errorMessage.Length == 0) DoResponse(service, requestData, out responseData);
            }
            catch (Exception ex)
            {
                // An exception from DoResponse is converted the same way, so the reply becomes a
                // failure reply in the next block.
                CrmAppServerPlatform.ParseException(out errorMessage, out errorLog, out isKnownError, ex);
            }
            try
            {
                // Any error from the earlier stages replaces responseData with the SpellFailJson
                // reply built from errorMessage and the fixed code 2. This covers the case where
                // DoResponse had already filled responseData before failing.
                if (errorMessage.Length > 0)
                {
                    responseData = SpellFailJson(2, errorMessage);
                }
                // The reply is written as raw UTF-8 bytes to OutputStream, which matches the
                // charset declared in the content type set at the start.
                byte[] responseBytes = Encoding.UTF8.GetBytes(responseData.ToString());
                Stream outputStream = context.Response.OutputStream;
                outputStream.Write(responseBytes, 0, responseBytes.Length);
                outputStream.Flush();
            }
            catch (Exception ex)
            {
                // A failure while writing is only recorded. The client keeps whatever was already
                // sent, and the new errorLog causes the error entry below to be written.
                CrmAppServerPlatform.ParseException(out errorMessage, out errorLog, out isKnownError, ex);
            }
            // endTime is taken after the write, so the logged time includes sending the reply.
            endTime = DateTime.Now;
            try
            {
                // Each POST that reaches this point logs one info entry: the start time to the
                // millisecond, "--", then the duration rounded to whole milliseconds. For example,
                // a start at 10:15:30.250 with 87.6 ms elapsed ends "10:15:30.250--88ms". The
                // entry also carries the client address, URL, request text and reply text.
                Log_Interface.Info(service, startTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "--" + endTime.Subtract(startTime).TotalMilliseconds.ToString("f0") + "ms",
                    new object[] { context.Request.UserHostAddress, url, "requestParam ", requestData, "responeResult ", responseData });
                // The error entry is written only when some stage produced errorLog. It repeats
                // the info fields and appends errorLog.
                if (errorLog.Length > 0)
                {
                    Log_Error.Error(service, startTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "--" + endTime.Subtract(startTime).TotalMilliseconds.ToString("f0") + "ms",
                        new object[] { context.Request.UserHostAddress, url, "requestParam ", requestData, "responeResult ", responseData, "errorLog ", errorLog });
                }
            }
            catch (Exception ex)
            {
                // If logging itself throws, one error entry is written with the logging
                // exception's text and without the client address. An exception from this call
                // leaves ProcessRequest unhandled.
                Log_Error.Error(service, startTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "--" + endTime.Subtract(startTime).TotalMilliseconds.ToString("f0") + "ms",
                    new object[] { url, "requestParam ", requestData, "responeResult ", responseData, "Exception ", ex.ToString() });
            }
        }

        /// <summary>
        /// Returns the connection string with the password value replaced by its decrypted form.
        /// The key, any surrounding single quotes and the other keys are copied as they are.
        /// Matching is case-insensitive through an upper-cased copy, "PASSWORD=" is tried before
        /// "PWD=", and a string with neither key comes back unchanged.
        /// </summary>
        private static string DecryptPasswordInDbConnStr(string connStr)
        {
            StringBuilder result = new StringBuilder();
            // Positions found in the upper-cased copy are then used to cut connStr itself, so the
            // returned text keeps its original casing.
            string upperConnStr = connStr.ToUpper();
            int pwdStart = upperConnStr.IndexOf("PASSWORD=");
            if (pwdStart >= 0)
            {
                // 9 and 4 are the lengths of "PASSWORD=" and "PWD=", so pwdStart lands on the
                // first character of the value.
                pwdStart += 9;
            }
            else
            {
                pwdStart = upperConnStr.IndexOf("PWD=");
                if (pwdStart >= 0) pwdStart += 4;
            }
            if (pwdStart >= 0)
            {
                // A leading single quote is stepped over, so it stays in the copied prefix and is
                // not decrypted. The bound check keeps the index read inside the string when the
                // key sits at its very end.
                if (pwdStart < connStr.Length - 1 && connStr[pwdStart] == '\'') pwdStart++;
                // The value ends at the next semicolon after its start. The search begins at
                // pwdStart, so semicolons earlier in the string are ignored.
                int pwdEnd = upperConnStr.IndexOf(";", pwdStart);
                string password = null;
                if (pwdEnd >= 0)
                {
                    // A closing quote just before the semicolon is left out of the value and
                    // copied back with the tail. For "Server=s;Password='abc';Db=d", pwdStart is
                    // 18, then 19 after the quote. The semicolon is at 23, so pwdEnd becomes 22
                    // and the value is "abc". The result is "Server=s;Password='" + decrypted +
                    // "';Db=d".
                    if (pwdEnd > 1 && connStr[pwdEnd - 1] == '\'')
                    {
                        pwdEnd--;
                    }
                    password = connStr.Substring(pwdStart, pwdEnd - pwdStart);
                }
                else
                {
                    // With no semicolon the value runs to the end of the string. A final quote is
                    // excluded as above; otherwise pwdEnd stays -1 and no tail is appended.
                    if (connStr[connStr.Length - 1] == '\'')
                    {
                        pwdEnd = connStr.Length - 1;
                        password = connStr.Substring(pwdStart, pwdEnd - pwdStart);
                    }
                    else
                    {
                        password = connStr.Substring(pwdStart, connStr.Length - pwdStart);
                    }
                }
                // Only the extracted value is decrypted. It is then placed after the prefix up to
                // pwdStart, which holds the key and any opening quote.
                password = EVVONEX.Pub.PasswordEncryptUtils.PasswordDecrypt(password);
                result.Append(connStr.Substring(0, pwdStart)).Append(password);
                // The tail from pwdEnd keeps the closing quote or semicolon and every key that
                // follows.
                if (pwdEnd >= 0) result.Append(connStr.Substring(pwdEnd, connStr.Length - pwdEnd));
            }
            else
            {
                result.Append(connStr);
            }
            return result.ToString();
        }

        /// <summary>
        /// Returns the settings for a connection-string name in the configuration file, building
        /// them on the first request and reusing them afterwards. The lookup and the creation both
        /// happen under a lock on dbConnSettingsList, so concurrent requests for a new name create
        /// it once, and later calls get the same object. The search is linear, with an exact,
        /// case-sensitive Equals on ConnName.
        /// </summary>
        private static WeChatDbConnSettings GetDbConnSettings(string connName)
        {
            lock (dbConnSettingsList)
            {
                foreach (WeChatDbConnSettings settings in dbConnSettingsList)
                {
                    if (settings.ConnName.Equals(connName))
                    {
                        return settings;
                    }
                }
                ConnectionStringSettings connSettings = ConfigurationManager.ConnectionStrings[connName];
                // A name missing from the configuration throws with a message naming it, and
                // nothing is added to the cache.
                if (connSettings == null) throw new Exception("在配置文件中没找到名称为 " + connName + " 的数据库连接串配置");
                WeChatDbConnSettings newSettings = new WeChatDbConnSettings();
                // The entry joins the list before its fields are set. The lock keeps other callers
                // from searching the list until this call returns.
                dbConnSettingsList.Add(newSettings);
                newSettings.ConnName = connName;
                newSettings.ProviderName = connSettings.ProviderName;
                // DbProviderFactories.GetFactory resolves the configured provider name to a
                // factory, and it throws when no provider is registered under that name.
                newSettings.ProviderFactory = DbProviderFactories.GetFactory(connSettings.ProviderName);
                // The connection string is stored with its password already decrypted, so callers
                // of the cached settings use it directly.
                newSettings.ConnStr = DecryptPasswordInDbConnStr(connSettings.ConnectionString);
                return newSettings;
            }
        }
    }
}
