/*
 * Routes a request identified by an application-code string to the one handler method that builds
 * its response JSON. DoResponse compares appCode against constant labels with a single string
 * switch and passes reqJsonStr to the matched handler without parsing or checking it. The
 * handler's out value becomes the caller's response. The response starts as string.Empty, so a
 * code that matches no label returns an empty string instead of raising an error. Nothing here
 * reads or keeps state between calls; each call depends only on its two input strings and on the
 * handler it selects.
 */
using System.Web;

namespace BravaLia.Crm.AppServer.Web
{
    /// <summary>
    /// WXHandler 的摘要说明
    /// </summary>
    public partial class WXHandler : IHttpHandler
    {


        #region 具体业务

        /// <summary>
        /// 获取并执行具体业务
        /// </summary>
        /// <param name="appCode"></param>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void DoResponse(string appCode, string reqJsonStr, out string respJsonStr)
        {
            // respJsonStr is an out parameter, so C# requires it to be assigned on every path
            // before the method returns, and this line covers the path where no case matches. For
            // example, if appCode is null, or differs from a label only in letter case, the switch
            // skips every case and the caller gets string.Empty. A null appCode does not throw
            // here, because a string switch with no null label simply finds no match.
            respJsonStr = string.Empty;

            // A switch on a string uses ordinary string equality, which is ordinal and
            // case-sensitive, and every label must be a compile-time constant. Two labels with the
            // same value would not compile, so any given appCode selects at most one case. Every
            // case ends in break and C# forbids fall-through, so a matching code runs exactly one
            // handler. The order of the cases has no effect on which one matches, so a new code
            // can be added anywhere in the list.
            switch (appCode)
            {

                // Each handler receives reqJsonStr exactly as it arrived and gets respJsonStr
                // itself as its out argument, so whatever the handler assigns replaces the empty
                // default and is what DoResponse hands back. No try/catch surrounds these calls,
                // so an exception thrown inside a handler propagates out of this method to its
                // caller. Most handlers are named by inserting Server after the WeChat prefix of
                // their label, but many cases below differ from that pattern. Read the mapping
                // from the case itself, not from the label text.
                case WeChatSubmitChargeVipUnifiedorder: WeChatServerSubmitChargeVipUnifiedorder(reqJsonStr, out respJsonStr); break;
                case WeChatRechargeVipRule: WeChatServerRechargeVipRule(reqJsonStr, out respJsonStr); break;
                // WeChatUpdateMemberInfo2 routes to its own handler, separate from the one that
                // WeChatUpdateMemberInfo calls further down, so changing one handler does not
                // change the other code's behaviour.
                case WeChatUpdateMemberInfo2: WeChatServerUpdateMemberInfo2(reqJsonStr, out respJsonStr); break;
                case WeChatGetSupplyVipMemberAddCent: WeChatServerGetSupplyVipMemberAddCent(reqJsonStr, out respJsonStr); break;
                case WeChatRegister: WeChatServerRegister(reqJsonStr, out respJsonStr); break;
                case WeChatGetMessageInfo: WeChatServerGetMessageInfo(reqJsonStr, out respJsonStr); break;

                case WeChatGetMessageList: WeChatServerGetMessageList(reqJsonStr, out respJsonStr); break;

                // This handler's name begins WeChatSever, not WeChatServer, so a search for the
                // WeChatServer prefix will not list it.
                case WeChatUpdateVipEmail: WeChatSeverUpdateVipEmail(reqJsonStr, out respJsonStr); break;

                case WeChatUpdateVipIDInfo: WeChatServerUpdateVipIDInfo(reqJsonStr, out respJsonStr); break;

                case WeChatGetIdCardInfo: WeChatServerGetIdCardInfo(reqJsonStr, out respJsonStr); break;

                case WeChatCardType: WeChatServerCardType(reqJsonStr, out respJsonStr); break;

                case WeChatcheckGuest: WeChatServercheckGuest(reqJsonStr, out respJsonStr); break;

                case WeChatSubmitGuestSign: WeChatServerSubmitGuestSign(reqJsonStr, out respJsonStr); break;
                case WeChatAddCustomer: WeChatServerAddCustomer(reqJsonStr, out respJsonStr); break;

                case WeChatWorkerSeachCustomer: WeChatServerWorkerSeachCustomer(reqJsonStr, out respJsonStr); break;

                case WeChatGetCashCardRuleInfo: WeChatServerGetCashCardRuleInfo(reqJsonStr, out respJsonStr); break;
                case WeChatSubmitReCharge: WeChatServerSubmitReCharge(reqJsonStr, out respJsonStr); break;
                case WeChatSubmitReChargeRecord: WeChatServerSubmitReChargeRecord(reqJsonStr, out respJsonStr); break;
                case WeChatGetCashCard: WeChatServerGetCashCard(reqJsonStr, out respJsonStr); break;

                case WeChatOpenCodeCard: WeChatServerOpenCodeCard(reqJsonStr, out respJsonStr); break;

                case WeChatPretranScashCardPayent: WeChatServerPretranScashCardPayent(reqJsonStr, out respJsonStr); break;
                case WeChatSubmitParkPay: WeChatServerSubmitParkPay(reqJsonStr, out respJsonStr); break;
                case WeChatGetParkRecord: WeChatServerGetParkRecord(reqJsonStr, out respJsonStr); break;
                case WeChatGetParkPay: WeChatServerGetParkPay(reqJsonStr, out respJsonStr); break;

                // A case spread over several lines dispatches exactly like a one-line case; the
                // layout has no effect on matching.
                case WeChatGetParkDiscountRuleNew:
                    WeChatServerGetParkDiscountRuleNew(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetBuyCouponRuleList: WeChatServerGetBuyCouponRuleList(reqJsonStr, out respJsonStr); break;

                // WeChatGetBuyCouponRuleList, its New form and its ALL form each call a separate
                // handler, so a change to the response of one is not shared with the other two.
                case WeChatGetBuyCouponRuleListNew:
                    WeChatServerGetBuyCouponRuleListNew(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetBuyCouponRuleListALL:
                    WeChatServerGetBuyCouponRuleListALL(reqJsonStr, out respJsonStr);
                    break;

                case WeChatBuyCodeCouponUnifiedorder:
                    // The handler name adds Submit, which the label does not have; search for
                    // WeChatServerSubmitBuyCodeCouponUnifiedorder to find it.
                    WeChatServerSubmitBuyCodeCouponUnifiedorder(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetBuyCouponPackageDetail:
                    WeChatServerGetBuyCouponPackageDetail(reqJsonStr, out respJsonStr);
                    break;

                case WeChatSubmitBuyCodeCouponPackageUnifiedorder:
                    WeChatServerSubmitBuyCodeCouponPackageUnifiedorder(reqJsonStr, out respJsonStr);
                    break;

                case WeChatSubmitHYKChargeUnifiedorder:
                    WeChatServerSubmitHYKChargeUnifiedorder(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetBuyCouponDetailsOfRuleNew:
                    WeChatServerGetBuyCouponDetailsOfRuleNew(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetBuyCouponDetailsOfRule:
                    WeChatServerGetBuyCouponDetailsOfRule(reqJsonStr, out respJsonStr);
                    break;

                case WeChatBuyCouponUnifiedorder:
                    // This case and the next two route to handlers whose names insert Submit after
                    // WeChatServer. That includes the OrderRecords code, whose label has no Submit
                    // in it.
                    WeChatServerSubmitBuyCouponUnifiedorder(reqJsonStr, out respJsonStr);
                    break;
                case WeChatBuyCouponRefundOrder:
                    WeChatServerSubmitBuyCouponRefundOrder(reqJsonStr, out respJsonStr);
                    break;

                case WeChatBuyCouponOrderRecords:
                    WeChatServerSubmitBuyCouponOrderRecords(reqJsonStr, out respJsonStr);
                    break;

                case WeChatCheckOrder:
                    // The label says CheckOrder, but the handler it calls is
                    // WeChatServerCheckPayOrder.
                    WeChatServerCheckPayOrder(reqJsonStr, out respJsonStr);
                    break;
                case WeChatCentPayRule:
                    WeChatServerCentPayRule(reqJsonStr, out respJsonStr);
                    break;

                case WeChatCentPayRuleLs:
                    WeChatServerCentPayRuleLs(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetGamePrizeRecords:
                    // The label ends in Records (plural), but the handler it calls is
                    // WeChatServerGetGamePrizeRecord (singular).
                    WeChatServerGetGamePrizeRecord(reqJsonStr, out respJsonStr);
                    break;

                // WeChatPayNo calls a handler with Get added to its name: WeChatServerGetPayNo.
                case WeChatPayNo: WeChatServerGetPayNo(reqJsonStr, out respJsonStr); break;
                case WeChatGetCardListByUserInfo:
                    WeChatServerGetCardListByUserInfo(reqJsonStr, out respJsonStr);
                    break;

                case WeChatBindCard: WeChatServerBindCard(reqJsonStr, out respJsonStr); break;
                case WeChatUnBindCard: WeChatServerUnBindCard(reqJsonStr, out respJsonStr); break;

                case WeChatChangeCardBySamePhone:
                    WeChatServerChangeCardBySamePhone(reqJsonStr, out respJsonStr);
                    break;

                case WeChatPictureJifen: WeChatServerPictureJifen(reqJsonStr, out respJsonStr); break;

                // WeChatZSGJItem calls WeChatServerGetZSGJItem, which has Get in its name although
                // the label does not.
                case WeChatZSGJItem: WeChatServerGetZSGJItem(reqJsonStr, out respJsonStr); break;

                case WeChatOpenCard: WeChatServerOpenCard(reqJsonStr, out respJsonStr); break;

                // WeChatOpenAndBindCard has a handler of its own and does not call the separate
                // open and bind handlers above, as far as this switch shows.
                case WeChatOpenAndBindCard:
                    WeChatServerOpenAndBindCard(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetMyRecoRecords:
                    WeChatServerGetMyRecoRecords(reqJsonStr, out respJsonStr);
                    break;

                case WeChatBindCardAPP: WeChatServerBindCardAPP(reqJsonStr, out respJsonStr); break;

                case WeChatOpenCardAPP: WeChatServerOpenCardAPP(reqJsonStr, out respJsonStr); break;

                // The labels spell VerifyCode with a capital C, but the three handlers here spell
                // it Verifycode. The AL and ZM codes below each reach a distinct handler.
                case WeChatSendVerifyCode: WeChatServerSendVerifycode(reqJsonStr, out respJsonStr); break;

                case WeChatSendVerifyCodeAL:
                    WeChatServerSendVerifycodeAL(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSendVerifyCodeZM:
                    WeChatServerSendVerifycodeZM(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetVipGroupInfo:
                    // WeChatGetVipGroupInfo calls WeChatServerGetVipCardGroupInfo, which adds Card
                    // to the name.
                    WeChatServerGetVipCardGroupInfo(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetNavigation: WeChatServerGetNavigation(reqJsonStr, out respJsonStr); break;

                case WeChatGetNavDetail: WeChatServerGetNavDetail(reqJsonStr, out respJsonStr); break;

                // The four WebFrameNode codes (plain, MC, Childs and ChildsMC) each call a
                // separate handler, so a change to one leaves the others as they are.
                case WeChatGetWebFrameNode:
                    WeChatServerGetWebFrameNode(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetWebFrameNodeMC:
                    WeChatServerGetWebFrameNodeMC(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetWebFrameNodeChilds:
                    WeChatServerGetWebFrameNodeChilds(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetWebFrameNodeChildsMC:
                    WeChatServerGetWebFrameNodeChildsMC(reqJsonStr, out respJsonStr);
                    break;

                // Both vip-card codes here call handlers whose names end in Info, which their
                // labels do not have: WeChatServerGetVipCardInfo and WeChatServerCheckVipCardInfo.
                case WeChatGetVipCard: WeChatServerGetVipCardInfo(reqJsonStr, out respJsonStr); break;

                case WeChatCheckVipCard:
                    WeChatServerCheckVipCardInfo(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetQrCode: WeChatServerGetQrCode(reqJsonStr, out respJsonStr); break;

                case WeChatGetVipAccout: WeChatServerGetVipAccout(reqJsonStr, out respJsonStr); break;

                // WeChatGetVipAccoutapp is a separate code with its own handler. It shares no case
                // with WeChatGetVipAccout.
                case WeChatGetVipAccoutapp: WeChatServerGetVipAccoutapp(reqJsonStr, out respJsonStr); break;

                case WeChatGetMemberInfo: WeChatServerGetMemberInfo(reqJsonStr, out respJsonStr); break;

                case WeChatGetVipCardBenefits: WeChatServerGetVipCardBenefits(reqJsonStr, out respJsonStr); break;

                case WeChatUpdateMemberInfo:
                    WeChatServerUpdateMemberInfo(reqJsonStr, out respJsonStr);
                    break;

                // The plain and APP forms of the sale-bill code call distinct handlers.
                case WeChatGetVipSaleBill: WeChatServerGetVipSaleBill(reqJsonStr, out respJsonStr); break;

                case WeChatGetVipSaleBillAPP:
                    WeChatServerGetVipSaleBillAPP(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetVipCentChange: WeChatServerGetVipCentChange(reqJsonStr, out respJsonStr); break;

                case WeChatGetVipUpGradeInfo: WeChatServerGetVipUpGradeInfo(reqJsonStr, out respJsonStr); break;

                case WeChatGetComplaints: WeChatServerGetComplaints(reqJsonStr, out respJsonStr); break;

                case WeChatSubmitComplaints: WeChatServerSubmitComplaints(reqJsonStr, out respJsonStr); break;

                case WeChatGetVipSignInfo: WeChatServerGetVipSignInfo(reqJsonStr, out respJsonStr); break;

                // The label ends in App but the handler ends in APP; both spellings refer to this
                // one pairing.
                case WeChatGetVipSignInfoApp:
                    WeChatServerGetVipSignInfoAPP(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitVipSign: WeChatServerSubmitVipSign(reqJsonStr, out respJsonStr); break;

                // The MC form of the sign submission calls its own handler, distinct from
                // WeChatServerSubmitVipSign.
                case WeChatSubmitVipSignMC: WeChatServerSubmitVipSignMC(reqJsonStr, out respJsonStr); break;

                case WeChatGetCanExchangeGiftList: WeChatServerGetCanExchangeGiftList(reqJsonStr, out respJsonStr); break;

                case WeChatGetMySurvey: WeChatServerGetMySurvey(reqJsonStr, out respJsonStr); break;

                case WeChatSubmitMySurvey: WeChatServerSubmitMySurvey(reqJsonStr, out respJsonStr); break;

                case WeChatGetGameRecord: WeChatServerGetGameRecord(reqJsonStr, out respJsonStr); break;

                case WeChatGetNewPromotion: WeChatServerGetNewPromotion(reqJsonStr, out respJsonStr); break;

                case WeChatGetNewPromotionDetail: WeChatServerGetNewPromotionDetail(reqJsonStr, out respJsonStr); break;

                // Each reservation code that has an MC form, here and in the detail pair below,
                // reaches a separate handler for that form.
                case WeChatGetReservationList: WeChatServerGetReservationList(reqJsonStr, out respJsonStr); break;
                case WeChatGetReservationListMC: WeChatServerGetReservationListMC(reqJsonStr, out respJsonStr); break;

                case WeChatGetReservationDetail: WeChatServerGetReservationDetail(reqJsonStr, out respJsonStr); break;

                case WeChatGetReservationDetailMC:
                    WeChatServerGetReservationDetailMC(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetReservationStatus: WeChatServerGetReservationStatus(reqJsonStr, out respJsonStr); break;

                // The label repeats Get (WeChatGetGetMyReservations), but the handler's name has
                // it once: WeChatServerGetMyReservations.
                case WeChatGetGetMyReservations: WeChatServerGetMyReservations(reqJsonStr, out respJsonStr); break;

                case WeChatSubscribeReservation: WeChatServerSubscribeReservation(reqJsonStr, out respJsonStr); break;

                case WeChatGetSubscribeReservations: WeChatServerGetSubscribeReservations(reqJsonStr, out respJsonStr); break;

                case WeChatGetAllianceCompany: WeChatServerGetAllianceCompany(reqJsonStr, out respJsonStr); break;

                case WeChatGetAllianceCompanyDetail: WeChatServerGetAllianceCompanyDetail(reqJsonStr, out respJsonStr); break;

                // The store-info codes with MC, APP and Default suffixes each reach a separate
                // handler from the plain one.
                case WeChatGetStoreInfo: WeChatServerGetStoreInfo(reqJsonStr, out respJsonStr); break;

                case WeChatGetStoreInfoMC: WeChatServerGetStoreInfoMC(reqJsonStr, out respJsonStr); break;

                case WeChatGetStoreInfoAPP: WeChatServerGetStoreInfoAPP(reqJsonStr, out respJsonStr); break;

                case WeChatGetStoreInfoDefault:
                    WeChatServerGetStoreInfoDefault(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetStoreInfoDetail: WeChatServerGetStoreInfoDetail(reqJsonStr, out respJsonStr); break;

                case WeChatGetCityList: WeChatServerGetCityList(reqJsonStr, out respJsonStr); break;

                case WeChatSubmitChangeStore: WeChatServerSubmitChangeStore(reqJsonStr, out respJsonStr); break;

                case WeChatSubmitChangeStoreApp: WeChatServerSubmitChangeStoreApp(reqJsonStr, out respJsonStr); break;

                case WeChatGetCouponBill: WeChatServerGetCouponBill(reqJsonStr, out respJsonStr); break;

                case WeChatGetCouponBillAPP: WeChatServerGetCouponBillAPP(reqJsonStr, out respJsonStr); break;

                case WeChatReceiveCoupon: WeChatServerReceiveCoupon(reqJsonStr, out respJsonStr); break;

                case WeChatGetTryMyLuckRule: WeChatServerGetTryMyLuckRule(reqJsonStr, out respJsonStr); break;

                case WeChatSubmitTryMyLuck: WeChatServerSubmitTryMyLuck(reqJsonStr, out respJsonStr); break;

                case WeChatGetGiftByCentRule: WeChatServerGetGiftByCentRule(reqJsonStr, out respJsonStr); break;
                case WeChatGetGiftByCentDetail: WeChatServerGetGiftByCentDetail(reqJsonStr, out respJsonStr); break;
                case WeChatSubmitGiftByCent: WeChatServerSubmitGiftByCent(reqJsonStr, out respJsonStr); break;

                // The three MC gift-by-cent codes here call their own handlers, not the plain
                // WeChatServerGetGiftByCentRule, Detail and Submit handlers above.
                case WeChatGetGiftByCentRuleMC:
                    WeChatServerGetGiftByCentRuleMC(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetGiftByCentDetailMC:
                    WeChatServerGetGiftByCentDetailMC(reqJsonStr, out respJsonStr);
                    break;

                case WeChatSubmitGiftByCentMC:
                    WeChatServerSubmitGiftByCentMC(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitGiftChangeByCent: WeChatServerSubmitGiftChangeByCent(reqJsonStr, out respJsonStr); break;

                case WeChatGetBrandShow: WeChatServerGetBrandShow(reqJsonStr, out respJsonStr); break;

                case WeChatGetBrandDetail: WeChatServerGetBrandDetail(reqJsonStr, out respJsonStr); break;

                case WeChatSubmitBrandAttention: WeChatServerSubmitBrandAttention(reqJsonStr, out respJsonStr); break;

                case WeChatGetCategoryBrand: WeChatServerGetCategoryBrand(reqJsonStr, out respJsonStr); break;

                case WeChatGetLittleCategory: WeChatServerGetLittleCategory(reqJsonStr, out respJsonStr); break;

                case WeChatGetCategoryList: WeChatServerGetCategoryList(reqJsonStr, out respJsonStr); break;

                case WeChatGetBrandListLetter: WeChatServerGetBrandListLetter(reqJsonStr, out respJsonStr); break;

                case WeChatGetCategoryBrandDetail: WeChatServerGetCategoryBrandDetail(reqJsonStr, out respJsonStr); break;

                case WeChatGetBrandProductDetail: WeChatServerGetBrandProductDetail(reqJsonStr, out respJsonStr); break;

                case WeChatGetProductDetail: WeChatServerGetProductDetail(reqJsonStr, out respJsonStr); break;

                case WeChatGetStoreFloorList: WeChatServerGetStoreFloorList(reqJsonStr, out respJsonStr); break;

                case WeChatSubmitGiftLove: WeChatServerSubmitGiftLove(reqJsonStr, out respJsonStr); break;

                case WeChatGetBrandAttention: WeChatServerGetBrandAttention(reqJsonStr, out respJsonStr); break;

                case WeChatGetGiftLove: WeChatServerGetGiftLove(reqJsonStr, out respJsonStr); break;

                case WeChatGetCouponByCentRule: WeChatServerGetCouponByCentRule(reqJsonStr, out respJsonStr); break;
                case WeChatSubmitCouponByCent: WeChatServerSubmitCouponByCent(reqJsonStr, out respJsonStr); break;

                case WeChatGetCentExchangeRecord: WeChatServerGetCentExchangeRecord(reqJsonStr, out respJsonStr); break;

                case WeChatGetGiftExchangeRecord: WeChatServerGetGiftExchangeRecord(reqJsonStr, out respJsonStr); break;

                case WeChatGetComplaintRecord: WeChatServerGetComplaintRecord(reqJsonStr, out respJsonStr); break;

                case WeChatSubmitComplaintReturn: WeChatServerSubmitComplaintReturn(reqJsonStr, out respJsonStr); break;

                case WeChatSubmitNormalExchangeGift: WeChatServerSubmitNormalExchangeGift(reqJsonStr, out respJsonStr); break;

                case WeChatGetGiftInfoDetail: WeChatServerGetGiftInfoDetail(reqJsonStr, out respJsonStr); break;

                case WeChatSubmitParkingPayment: WeChatServerSubmitParkingPayment(reqJsonStr, out respJsonStr); break;

                case WeChatGetNormalExchangeGiftDetail:
                    WeChatServerGetNormalExchangeGiftDetail(reqJsonStr, out respJsonStr);
                    break;

                case WeChatCheckIsGetCard: WeChatServerCheckIsGetCard(reqJsonStr, out respJsonStr); break;

                // WeChatExchangeGiftDetail calls a handler with Get inserted:
                // WeChatServerGetExchangeGiftDetail.
                case WeChatExchangeGiftDetail: WeChatServerGetExchangeGiftDetail(reqJsonStr, out respJsonStr); break;

                case WeChatGetOfferCodeCouponRule:
                    WeChatServerGetOfferCodeCouponRule(reqJsonStr, out respJsonStr);
                    break;
                // This case puts its call on the label's line and its break on the next. It
                // dispatches the same as the other cases.
                case WeChatGetOfferCodeCouponRuleAPP: WeChatServerGetOfferCodeCouponRuleAPP(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetCodeCouponDetail: WeChatServerGetCodeCouponDetail(reqJsonStr, out respJsonStr); break;

                case WeChatReceiveCodeCoupon: WeChatServerReceiveCodeCoupon(reqJsonStr, out respJsonStr); break;

                case WeChatGetCodeCouponAccount: WeChatServerGetCodeCouponAccount(reqJsonStr, out respJsonStr); break;

                case WeChatGetParkingPaymentRecords:
                    WeChatServerGetParkingPaymentRecords(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetParkingPaymentFailRecords:
                    WeChatServerGetParkingPaymentFailRecords(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetBoundCard: WeChatServerGetBoundCard(reqJsonStr, out respJsonStr); break;

                case WeChatGetCouponList: WeChatServerGetCouponList(reqJsonStr, out respJsonStr); break;

                // WeChatGetMemberCouponList calls WeChatServerMemberCouponList, whose name drops
                // Get.
                case WeChatGetMemberCouponList: WeChatServerMemberCouponList(reqJsonStr, out respJsonStr); break;

                case WeChatGetPath: WeChatServerGetPath(reqJsonStr, out respJsonStr); break;


                // The picture-point codes do not map name for name.
                // WeChatGetPicturebaiduPointChange calls WeChatServerGetbaiduPicturePointChange,
                // with the words in a different order. WeChatGetPicturePointChange2 calls
                // WeChatServerGetPicturePointChange, without the 2.
                case WeChatDeletePicturePointChange:
                    WeChatServerDeletePicturePointChange(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetPicturebaiduPointChange:
                    WeChatServerGetbaiduPicturePointChange(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetPicturePointChange2:
                    WeChatServerGetPicturePointChange(reqJsonStr, out respJsonStr);
                    break;
                case WeChatCalcRSaleBillCent:
                    // This handler does not use the WeChatServer prefix: WeChatCalcRSaleBillCent
                    // calls VipCalcRSaleBillCent. A search for WeChatServer names will miss it.
                    VipCalcRSaleBillCent(reqJsonStr, out respJsonStr);
                    break;

                case WeChatVipConfirmPicturePointDZYZ: WeChatServerVipConfirmPicturePointDZYZ(reqJsonStr, out respJsonStr); break;

                case WeChatGetVipSaleDetail: WeChatServerGetVipSaleDetail(reqJsonStr, out respJsonStr); break;

                case WeChatSubmitFirstBoundCard: WeChatServerSubmitFirstBoundCard(reqJsonStr, out respJsonStr); break;

                case WeChatGetBenefitsVipType: WeChatServerGetBenefitsVipType(reqJsonStr, out respJsonStr); break;

                case WeChatGetBenefitsListByType: WeChatServerGetBenefitsListByType(reqJsonStr, out respJsonStr); break;

                case WeChatGetLotteryRecords: WeChatServerGetLotteryRecords(reqJsonStr, out respJsonStr); break;

                case WeChatGetRegisterBindBackGround: WeChatServerGetRegisterBindBackGround(reqJsonStr, out respJsonStr); break;

                case WeChatGetMemberInfoItemDefine: WeChatServerGetMemberInfoItemDefine(reqJsonStr, out respJsonStr); break;

                case WeChatGetUnValidCouponRecords: WeChatServerGetUnValidCouponRecords(reqJsonStr, out respJsonStr); break;

                case WeChatSubmitUnValidCoupon: WeChatServerSubmitUnValidCoupon(reqJsonStr, out respJsonStr); break;

                case WeChatGetReceiveCouponDetail: WeChatServerGetReceiveCouponDetail(reqJsonStr, out respJsonStr); break;

                case WeChatGetVipOrFansInfo: WeChatServerGetVipOrFansInfo(reqJsonStr, out respJsonStr); break;

                case WeChatGetChildComponyCode: WeChatServerGetChildComponyCode(reqJsonStr, out respJsonStr); break;

                case WeChatSubmitBuyCodeCoupon: WeChatServerSubmitBuyCodeCoupon(reqJsonStr, out respJsonStr); break;

                case WeChatGetSignShowList: WeChatServerGetSignShowList(reqJsonStr, out respJsonStr); break;

                case WeChatGetIsSetCentPayPsw: WeChatServerGetIsSetCentPayPsw(reqJsonStr, out respJsonStr); break;

                // WeChatSubmitCentPayPswVerify calls WeChatServerSubmitCentPayPswVerify. That is a
                // different method from WeChatServerCentPayPswVerify, which the gift-card QR code
                // calls further down.
                case WeChatSubmitCentPayPswVerify: WeChatServerSubmitCentPayPswVerify(reqJsonStr, out respJsonStr); break;

                case WeChatSubmitCentPaySendVerifyCode:
                    WeChatServerSubmitCentPaySendVerifyCode(reqJsonStr, out respJsonStr);
                    break;

                // The two gift-card verify-code codes, with and without Pass, call separate
                // handlers, and both are distinct from the cent-pay verify-code handler just
                // above.
                case WeChatSubmitGiftCardSendVerifyCode:
                    WeChatServerSubmitGiftCardSendVerifyCode(reqJsonStr, out respJsonStr);
                    break;

                case WeChatSubmitGiftCardSendVerifyCodePass:
                    WeChatServerSubmitGiftCardSendVerifyCodePass(reqJsonStr, out respJsonStr);
                    break;

                case WeChatSubmitSetCentPayPsw: WeChatServerSubmitSetCentPayPsw(reqJsonStr, out respJsonStr); break;

                case WeChatSubmitUpdateCentPayPsw: WeChatServerSubmitUpdateCentPayPsw(reqJsonStr, out respJsonStr); break;

                case WeChatGetCouponByCentVerifyCode:
                    WeChatServerGetCouponByCentVerifyCode(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetNavSwapImg: WeChatServerGetNavSwapImg(reqJsonStr, out respJsonStr); break;

                case WeChatGetCentPayPswValid: WeChatServerGetCentPayPswValid(reqJsonStr, out respJsonStr); break;

                case WeChatGetMyCarNumber: WeChatServerGetMyCarNumber(reqJsonStr, out respJsonStr); break;

                case WeChatGetCarNote: WeChatServerGetCarNote(reqJsonStr, out respJsonStr); break;

                case WeChatSubmitMyCarNumber: WeChatServerSubmitMyCarNumber(reqJsonStr, out respJsonStr); break;

                case WeChatUpdateMyCarNumber: WeChatServerUpdateMyCarNumber(reqJsonStr, out respJsonStr); break;

                // The label and handler both spell Succcess with three c's. The parking-payment
                // codes ending in Jifen, JifenFail, Fail and Failed below are all separate labels
                // with separate handlers.
                case WeChatSubmitParkingPaymentSucccess: WeChatServerSubmitParkingPaymentSucccess(reqJsonStr, out respJsonStr); break;

                case WeChatfindJifenMoney: WeChatServerfindJifenMoney(reqJsonStr, out respJsonStr); break;

                case WeChatSubmitParkingPaymentJifen: WeChatServerSubmitParkingPaymentJifen(reqJsonStr, out respJsonStr); break;

                case WeChatSubmitParkingPaymentJifenFail: WeChatServerSubmitParkingPaymentJifenFail(reqJsonStr, out respJsonStr); break;

                case WeChatSubmitParkingPaymentFail: WeChatServerSubmitParkingPaymentFail(reqJsonStr, out respJsonStr); break;

                case WeChatGetVipPayRecord: WeChatServerGetVipPayRecord(reqJsonStr, out respJsonStr); break;

                // The Failed code and the Fail code above are distinct labels routed to distinct
                // handlers. A request must carry the exact one it means.
                case WeChatSubmitParkingPaymentFailed:
                    WeChatServerSubmitParkingPaymentFailed(reqJsonStr, out respJsonStr);
                    break;

                case WeChatDeleteMyCarNumber: WeChatServerDeleteMyCarNumber(reqJsonStr, out respJsonStr); break;

                case WeChatGetPayHYNumber: WeChatServerGetPayHYNumber(reqJsonStr, out respJsonStr); break;

                case WeChatSubmitPayHYNumber: WeChatServerSubmitPayHYNumber(reqJsonStr, out respJsonStr); break;
                case WeChatGetActivityByStore: WeChatServerGetActivityByStore(reqJsonStr, out respJsonStr); break;

                case WeChatGetIsVipInfo: WeChatServerGetIsVipInfo(reqJsonStr, out respJsonStr); break;

                case WeChatCheckWeChatVipInfo: WeChatServerCheckWeChatVipInfo(reqJsonStr, out respJsonStr); break;

                case WeChatCheckWeChatVipInfoMC: WeChatServerCheckWeChatVipInfoMC(reqJsonStr, out respJsonStr); break;

                case WeChatGetShareInformation: WeChatServerGetShareInformation(reqJsonStr, out respJsonStr); break;

                case WeChatGetSaleGameImg: WeChatServerGetSaleGameImg(reqJsonStr, out respJsonStr); break;

                case WeChatGetCenChangeBrief: WeChatServerGetCenChangeBrief(reqJsonStr, out respJsonStr); break;

                case WeChatGetFansInfo: WeChatServerGetFansInfo(reqJsonStr, out respJsonStr); break;
                case WeChatGetCodeCouponQrCode: WeChatServerGetCodeCouponQrCode(reqJsonStr, out respJsonStr); break;
                
                case WeChatGetCodeCouponGiftQrCode: WeChatServerGetCodeCouponGiftQrCode(reqJsonStr, out respJsonStr); break;
               

                case WeChatGetImgList: WeChatServerGetImgList(reqJsonStr, out respJsonStr); break;

                case WeChatGetGiftCardAccount: WeChatServerGetGiftCardAccount(reqJsonStr, out respJsonStr); break;
                case WeChatGetGiftCardRule: WeChatServerGetGiftCardRule(reqJsonStr, out respJsonStr); break;
                // The gift-card image and purchase codes do not map name for name.
                // WeChatGetGiftCardImg calls WeChatServerGetCardImgList, WeChatSubmitGiftCard
                // calls WeChatServerSubmitBuyGiftCard, and WeChatSubmitBuyGiftCardPay calls
                // WeChatServerSubmitBuyGiftCardSucccess.
                case WeChatGetGiftCardImg: WeChatServerGetCardImgList(reqJsonStr, out respJsonStr); break;
                case WeChatSubmitGiftCard: WeChatServerSubmitBuyGiftCard(reqJsonStr, out respJsonStr); break;
                case WeChatSubmitBuyGiftCardPay: WeChatServerSubmitBuyGiftCardSucccess(reqJsonStr, out respJsonStr); break;
                case WeChatSubmitTransferGiftCard: WeChatServerSubmitTransferGiftCard(reqJsonStr, out respJsonStr); break;
                case WeChatSubmitTransferGiftCardMC: WeChatServerSubmitTransferGiftCardMC(reqJsonStr, out respJsonStr); break;
                case WeChatSubmitChangeTransferGiftCard: WeChatServerSubmitChangeTransferGiftCard(reqJsonStr, out respJsonStr); break;
                // The handler name here starts with a lowercase get after WeChatServer, and the
                // one for WeChatGetGiftCardTradeBill below does the same. A case-sensitive search
                // for the usual Get spelling will not find either handler.
                case WeChatGetGiftCardSaleBill: WeChatServergetGiftCardSaleBill(reqJsonStr, out respJsonStr); break;
                case WeChatGetGiftCardTransferBill: WeChatServerGetGiftCardTransferBill(reqJsonStr, out respJsonStr); break;
                case WeChatGetGiftCardTransferBillDetail: WeChatServerGetGiftCardTransferBillDetail(reqJsonStr, out respJsonStr); break;
                case WeChatGetGiftCardNogetBillDetail: WeChatServerGetGiftCardNogetBillDetail(reqJsonStr, out respJsonStr); break;
                // The MC form of the unclaimed gift-card detail code has its own handler, and so
                // does the MC transfer code above.
                case WeChatGetGiftCardNogetBillDetailMC: WeChatServerGetGiftCardNogetBillDetailMC(reqJsonStr, out respJsonStr); break;
                case WeChatSubmitPhoneForWeChat: WeChatServerSubmitPhoneForWeChat(reqJsonStr, out respJsonStr); break;
                // WeChatPayGiftCardQr calls WeChatServerCentPayPswVerify, the handler name
                // containing CentPayPswVerify without Submit. Anyone tracing this code must follow
                // that method, not a gift-card-named one.
                case WeChatPayGiftCardQr: WeChatServerCentPayPswVerify(reqJsonStr, out respJsonStr); break;
                case WeChatSubmitBuyGiftCardFail: WeChatServerSubmitBuyGiftCardFail(reqJsonStr, out respJsonStr); break;
                case WeChatGetBuyGiftCardRecords: WeChatServerGetBuyGiftCardRecords(reqJsonStr, out respJsonStr); break;
                case WeChatGetActivityGiftCardRule: WeChatServerGetActivityGiftCardRule(reqJsonStr, out respJsonStr); break;
                // WeChatSubmitActivityGiftCard calls WeChatServerSubmitBuyActivityGiftCard, which
                // adds Buy to the name.
                case WeChatSubmitActivityGiftCard: WeChatServerSubmitBuyActivityGiftCard(reqJsonStr, out respJsonStr); break;

                case WeChatGetGiftCardTradeBill: WeChatServergetGiftCardTradeBill(reqJsonStr, out respJsonStr); break;
                case WeChatReFundGiftCardQr: WeChatServerReFundGiftCardQr(reqJsonStr, out respJsonStr); break;
                // WeChatIsOpenFingerPay calls WeChatServerGetIsOpenfingerpay, which adds Get and
                // writes fingerpay in lowercase.
                case WeChatIsOpenFingerPay: WeChatServerGetIsOpenfingerpay(reqJsonStr, out respJsonStr); break;
                case WeChatSummitUpdateVipType_LJ: WeChatServerSummitUpdateVipType_LJ(reqJsonStr, out respJsonStr); break;
                case WeChatGetMyAccount: WeChatServerGetMyAccount(reqJsonStr, out respJsonStr); break;
                case WeChatGetVipSaleBillDetail: WeChatServerGetVipSaleBillDetail(reqJsonStr, out respJsonStr); break;
                case WeChatSubmitWeChatBindCode: WeChatServerSubmitWeChatBindCode(reqJsonStr, out respJsonStr); break;
                // The label starts getSaleGame in lowercase, while its handler uses GetSaleGame.
                // Only the label's constant value affects matching; the identifier's spelling does
                // not.
                case WeChatgetSaleGameSaleDetailbyRPT: WeChatServerGetSaleGameSaleDetailbyRPT(reqJsonStr, out respJsonStr); break;
                case WeChatGetCJNObyRPT: WeChatServerGetCJNObyRPT(reqJsonStr, out respJsonStr); break;
                case WeChatSubmitFormID: WeChatServerSubmitFormID(reqJsonStr, out respJsonStr); break;
                case WeChatGetExchangeGiftList:
                    WeChatServerGetExchangeGiftList(reqJsonStr, out respJsonStr);
                    break;
                // WeChatGetCouponCenter calls WeChatServerGetCouponBillCenter, which adds Bill to
                // the name.
                case WeChatGetCouponCenter: WeChatServerGetCouponBillCenter(reqJsonStr, out respJsonStr); break;
                case WeChatGetSellGameBillRule: WeChatServerGetSellGameBillRule(reqJsonStr, out respJsonStr); break;
                case WeChatGetSellGameBillRuleById: WeChatServerGetSellGameBillRuleById(reqJsonStr, out respJsonStr); break;
                case WeChatGetSellGameBillInfo: WeChatServerGetSellGameBillInfo(reqJsonStr, out respJsonStr); break;
                case WeChatSubmitSellGameNum: WeChatServerSubmitSellGameNum(reqJsonStr, out respJsonStr); break;
                case WeChatGetSaleGameValidCounts: WeChatServerGetSaleGameValidCounts(reqJsonStr, out respJsonStr); break;
                case WeChatSubmitMySaleGame: WeChatServerSubmitMySaleGame(reqJsonStr, out respJsonStr); break;
                case WeChatGetSaleGameHonorList: WeChatServerGetSaleGameHonorList(reqJsonStr, out respJsonStr); break;
                case WeChatGetSaleGameSaleDetail: WeChatServerGetSaleGameSaleDetail(reqJsonStr, out respJsonStr); break;
                case WeChatGetMySaleGamePrizeList: WeChatServerGetMySaleGamePrizeList(reqJsonStr, out respJsonStr); break;
                case WeChatGetSaleGamePrizeShowList: WeChatServerGetSaleGamePrizeShowList(reqJsonStr, out respJsonStr); break;
                case WeChatGetMySaleGamePrizeDetail: WeChatServerGetMySaleGamePrizeDetail(reqJsonStr, out respJsonStr); break;
                case WeChatGetGameRecordList: WeChatServerGetGameRecordList(reqJsonStr, out respJsonStr); break;
                case WeChatGetSaleGameStores: WeChatServerGetSaleGameStores(reqJsonStr, out respJsonStr); break;
                case WeChatSubmitPrizeOwner: WeChatServerSubmitPrizeOwner(reqJsonStr, out respJsonStr); break;
                case WeChatGetCouponByQuotaCentRule: WeChatServerGetCouponByQuotaCentRule(reqJsonStr, out respJsonStr); break;

                // The MC quota-cent rule code reaches its own handler, separate from the plain
                // WeChatServerGetCouponByQuotaCentRule above.
                case WeChatGetCouponByQuotaCentRuleMC: WeChatServerGetCouponByQuotaCentRuleMC(reqJsonStr, out respJsonStr); break;
                case WeChatGetCouponByQuotaCentDetail: WeChatServerGetCouponByQuotaCentDetail(reqJsonStr, out respJsonStr); break;
                case WeChatSubmitCouponByQuotaCent: WeChatServerSubmitCouponByQuotaCent(reqJsonStr, out respJsonStr); break;

                case WeChatVipConfirmJifen: WeChatServerVipConfirmJifen(reqJsonStr, out respJsonStr); break;
                // Three of these handler names repeat the prefix as WeChatServerWeChat, and the
                // friend code's handler drops Get (WeChatServerNewCodeFriend). Searching by label
                // text finds none of them directly.
                case WeChatSubmitNewCodeRecord: WeChatServerWeChatSubmitNewCodeRecord(reqJsonStr, out respJsonStr); break;

                case WeChatGetNewCodeRuleList: WeChatServerWeChatGetNewCodeRuleList(reqJsonStr, out respJsonStr); break;
                case WeChatGetNewCodeGiftNumber: WeChatServerGetNewCodeGiftNumber(reqJsonStr, out respJsonStr); break;
                case WeChatGetNewCodeFriend: WeChatServerNewCodeFriend(reqJsonStr, out respJsonStr); break;
                case WeChatSubmitCouponNewCode: WeChatServerWeChatSubmitCouponNewCode(reqJsonStr, out respJsonStr); break;
                case WeChatGetVipMSED: WeChatServerGetVipMSED(reqJsonStr, out respJsonStr); break;

                // The five BplateForm codes each call a handler whose name ends in BplateForm, one
                // per code.
                case WeChatGetOrderListForBplateForm: WeChatServerGetOrderListForBplateForm(reqJsonStr, out respJsonStr); break;
                case WeChatGetOrderInfoForBplateForm: WeChatServerGetOrderInfoForBplateForm(reqJsonStr, out respJsonStr); break;
                case WeChatGetFlyInfoForBplateForm: WeChatServerGetFlyInfoForBplateForm(reqJsonStr, out respJsonStr); break;
                case WeChatUpdateFlyInfoForBplateForm: WeChatServerUpdateFlyInfoForBplateForm(reqJsonStr, out respJsonStr); break;
                case WeChatGetFlyHistoryInfoForBplateForm: WeChatServerGetFlyHistoryInfoForBplateForm(reqJsonStr, out respJsonStr); break;
                case WeChatGetBuyCouponPackageRuleList: WeChatServerGetBuyCouponPackageRuleList(reqJsonStr, out respJsonStr); break;
                // This handler puts Server at the end instead of after WeChat
                // (WeChatGetBaiDuOcrServer), so it falls outside the usual WeChatServer naming.
                case WeChatGetBaiDuOcr: WeChatGetBaiDuOcrServer(reqJsonStr, out respJsonStr); break;
                case WeChatGetGiftCardTransRecord: WeChatServerGetGiftCardTransRecord(reqJsonStr, out respJsonStr); break;
                case WeChatPREPAREGiftCard: WeChatServerPREPAREGiftCard(reqJsonStr, out respJsonStr); break;
                case WeChatComfirmGiftCard: WeChatServerComfirmGiftCard(reqJsonStr, out respJsonStr); break;
                case WeChatChanelGiftCard: WeChatServerChanelGiftCard(reqJsonStr, out respJsonStr); break;
                // This is the last case. An appCode that matches no label reaches the end of the
                // switch with respJsonStr still string.Empty, and that empty string is what the
                // caller receives.
                case WeChatAutoTask: WeChatServerAutoTask(reqJsonStr, out respJsonStr); break;

            }
        }


        #endregion
    }
}
