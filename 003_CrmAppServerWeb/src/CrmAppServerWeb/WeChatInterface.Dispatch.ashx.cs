/*
 * Maps an application code string to the one handler method that serves it, passing the raw
 * request JSON through and returning the handler's JSON reply through an out parameter. DoResponse
 * is a single switch over appCode. Every case calls exactly one handler with the same two
 * arguments and then breaks, so at most one handler runs per call. A code that matches no case
 * leaves the reply as an empty string, and the caller receives that unchanged. Nothing in this
 * method reads or keeps state between calls.
 */
using System.Dynamic;
using System.Web.Configuration;
using System.Collections.Concurrent;
using System.Web;

using Newtonsoft.Json;
using BFLogFactory;


namespace CrmAppServerWeb
{
    public partial class WeChatInterface : IHttpHandler
    {
        /// <summary>
        /// The caller supplies appCode and the request body as a string, and the reply comes back
        /// only through respJsonStr. Being private, it can be called only from other members of
        /// WeChatInterface. There is no try/catch here, so an exception from a handler goes
        /// straight to whoever called DoResponse, and that caller gets no respJsonStr value from
        /// this call.
        /// </summary>
        private void DoResponse(string appCode, string reqJsonStr, out string respJsonStr)
        {
            // C# requires an out parameter to be assigned on every path before return. This
            // assignment covers the path where appCode matches no case, because the switch has no
            // default branch. For example, a null appCode, or one equal to none of the case
            // constants, returns respJsonStr == string.Empty. A matched handler receives
            // respJsonStr as its own out argument and must assign it again, so this empty value
            // never survives a matched case.
            respJsonStr = string.Empty;



            // A switch on a string compares with exact, ordinal, case-sensitive equality, so a
            // code that differs only in letter case or surrounding spaces selects no handler.
            // Every label must be a distinct compile-time string constant, and two labels with the
            // same value would not compile. The order of the cases has no effect on which case
            // runs, so cases can be moved between groups without changing behaviour.
            switch (appCode)
            {
                //公众号 注册----------------------------

                //生成code
                case WeChatRegister:
                    // Each case follows one pattern: pass reqJsonStr through untouched, let the
                    // handler assign respJsonStr, then break. Nothing here inspects or validates
                    // the JSON, so the fields a code expects are not checked at this level.
                    WeChatServerRegister(reqJsonStr, out respJsonStr);
                    break;

                //公众号 模版消息----------------------------

                case WeChatGetMessageInfo:
                    // The info and list codes are separate constants with separate handlers. A
                    // client must send the code for the reply it wants, because neither case falls
                    // through to the other.
                    WeChatServerGetMessageInfo(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetMessageList:
                    WeChatServerGetMessageList(reqJsonStr, out respJsonStr);
                    break;


                //公众号 个人信息----------------------------

                //更新email
                case WeChatUpdateVipEmail:
                    // The handler name begins WeChatSever rather than WeChatServer. A text search
                    // for the WeChatServer prefix will not find it, so use the name exactly as
                    // written when tracing this code.
                    WeChatSeverUpdateVipEmail(reqJsonStr, out respJsonStr);
                    break;

                //更新证件信息
                case WeChatUpdateVipIDInfo:
                    // The update and the read of identity information are two separate codes.
                    // Calling one does not run the other's handler, so a client that needs the
                    // stored data after an update must send a second request.
                    WeChatServerUpdateVipIDInfo(reqJsonStr, out respJsonStr);
                    break;

                //获取证件信息
                case WeChatGetIdCardInfo:
                    WeChatServerGetIdCardInfo(reqJsonStr, out respJsonStr);
                    break;

                // The grouping comments above the cases do not affect dispatch. These three codes
                // are matched exactly like the labelled ones, and moving them under another
                // heading changes nothing.
                case WeChatCardType:
                    WeChatServerCardType(reqJsonStr, out respJsonStr);
                    break;
                // The constant and the handler keep a lowercase c after WeChat. C# identifiers are
                // case-sensitive, so any new reference must use this spelling.
                case WeChatcheckGuest:
                    WeChatServercheckGuest(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitGuestSign:
                    WeChatServerSubmitGuestSign(reqJsonStr, out respJsonStr);
                    break;

                //公众号 创建客户关系----------------------------------------------------

                //创建客户关系
                case WeChatAddCustomer:
                    // Creating a customer relationship and the staff-side search further down are
                    // independent codes. DoResponse does not require one to run before the other,
                    // so any order a client relies on is not enforced at this level.
                    WeChatServerAddCustomer(reqJsonStr, out respJsonStr);
                    break;

                //导购查询客户关系
                case WeChatWorkerSeachCustomer:
                    // The name keeps the spelling Seach in both the constant and the handler, so
                    // references to either must match it.
                    WeChatServerWorkerSeachCustomer(reqJsonStr, out respJsonStr);
                    break;

                //公众号----------现金消费支付


                case WeChatGetCashCardRuleInfo:
                    // The cash-card codes from here to the next heading each reach their own
                    // handler. Because DoResponse keeps nothing between requests, a flow such as
                    // reading the rules before submitting a recharge is not checked here; each
                    // request is dispatched on its code alone.
                    WeChatServerGetCashCardRuleInfo(reqJsonStr, out respJsonStr);
                    break;

                // The recharge and recharge-record submissions are different codes. A client that
                // sends one has not triggered the other's handler, so both requests must be sent
                // if both handlers are to run.
                case WeChatSubmitReCharge:
                    WeChatServerSubmitReCharge(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitReChargeRecord:
                    WeChatServerSubmitReChargeRecord(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetCashCard:
                    WeChatServerGetCashCard(reqJsonStr, out respJsonStr);
                    break;
                // The open-code-card code is separate from the WeChatOpenCard and
                // WeChatOpenCardAPP codes further down. Each has its own handler, so a change made
                // to one of them does not reach the others.
                case WeChatOpenCodeCard:
                    WeChatServerOpenCodeCard(reqJsonStr, out respJsonStr);
                    break;
                // The constant and the handler share the spelling PretranScashCardPayent. Keep it
                // exact in any new reference, or the switch will not compile against the existing
                // member.
                case WeChatPretranScashCardPayent:
                    WeChatServerPretranScashCardPayent(reqJsonStr, out respJsonStr);
                    break;



                //公众号----------------停车消费支付
                case WeChatSubmitParkPay:
                    // Parking payments are also dispatched by the WeChatSubmitParkingPayment
                    // family further down. Those are different codes with different handlers, so
                    // the code a client sends decides which parking handler runs.
                    WeChatServerSubmitParkPay(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetParkDiscountRuleNew:
                    WeChatServerGetParkDiscountRuleNew(reqJsonStr, out respJsonStr);
                    break;

                //公众号-------------------------------购买礼品卡跳转微信里的微礼卡
                case WeChatGetBuyCouponRuleList: //囤卡规则
                    // The three rule-list codes (plain, New and ALL) stay separate, each with its
                    // own handler. If one case were removed, a client still sending that code
                    // would fall through to the empty-string reply.
                    WeChatServerGetBuyCouponRuleList(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetBuyCouponRuleListNew: //囤卡规则
                    WeChatServerGetBuyCouponRuleListNew(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetBuyCouponRuleListALL: //囤卡规则
                    WeChatServerGetBuyCouponRuleListALL(reqJsonStr, out respJsonStr);
                    break;

                // The constant is WeChatBuyCodeCouponUnifiedorder but the handler carries an extra
                // Submit, WeChatServerSubmitBuyCodeCouponUnifiedorder. Search by the handler name
                // when tracing this code.
                case WeChatBuyCodeCouponUnifiedorder:   //囤卡
                    WeChatServerSubmitBuyCodeCouponUnifiedorder(reqJsonStr, out respJsonStr);
                    break;

                // Reading a package's details and paying for that package are two codes.
                // DoResponse does not link them, so any identifier that connects the two requests
                // has to travel inside reqJsonStr.
                case WeChatGetBuyCouponPackageDetail: //囤卡组合 对应的囤卡详情
                    WeChatServerGetBuyCouponPackageDetail(reqJsonStr, out respJsonStr);
                    break;

                case WeChatSubmitBuyCodeCouponPackageUnifiedorder:   //付款购买囤卡组合
                    WeChatServerSubmitBuyCodeCouponPackageUnifiedorder(reqJsonStr, out respJsonStr);
                    break;

                // This code also follows the Submit naming of the handler, and its constant
                // already contains Submit, so the two names differ only by the WeChatServer
                // prefix.
                case WeChatSubmitHYKChargeUnifiedorder: //付款购买充值卡
                    WeChatServerSubmitHYKChargeUnifiedorder(reqJsonStr, out respJsonStr);
                    break;


                // The New details code coexists with the older WeChatGetBuyCouponDetailsOfRule
                // case below. Both stay routable, so clients sending either code keep reaching
                // their own handler.
                case WeChatGetBuyCouponDetailsOfRuleNew:    //新的囤卡详情
                    WeChatServerGetBuyCouponDetailsOfRuleNew(reqJsonStr, out respJsonStr);
                    break;


                //公众号----------------------------礼品卡原接口（保留）----------------------

                case WeChatGetBuyCouponDetailsOfRule:    //囤卡详情
                    // The retained cases below reach handlers whose names add Submit or change
                    // wording, such as WeChatCheckOrder reaching WeChatServerCheckPayOrder. Match
                    // each case to its handler by reading the call, not by guessing from the
                    // constant.
                    WeChatServerGetBuyCouponDetailsOfRule(reqJsonStr, out respJsonStr);
                    break;

                // The constant omits Submit, but the handler is
                // WeChatServerSubmitBuyCouponUnifiedorder. The refund and records cases that
                // follow use the same renaming.
                case WeChatBuyCouponUnifiedorder:   //下单--囤卡--微信统一下单
                    WeChatServerSubmitBuyCouponUnifiedorder(reqJsonStr, out respJsonStr);
                    break;

                case WeChatBuyCouponRefundOrder://退款申请
                    WeChatServerSubmitBuyCouponRefundOrder(reqJsonStr, out respJsonStr);
                    break;

                case WeChatBuyCouponOrderRecords:    //购买记录
                    WeChatServerSubmitBuyCouponOrderRecords(reqJsonStr, out respJsonStr);
                    break;

                case WeChatCheckOrder://订单查询
                    WeChatServerCheckPayOrder(reqJsonStr, out respJsonStr);
                    break;


                //公众号----------------------------

                //根据积分兑换规则ID 查询积分兑换规则详细
                case WeChatCentPayRule:
                    // WeChatCentPayRule and WeChatCentPayRuleLs are separate codes. Only the code
                    // with the Ls suffix reaches WeChatServerCentPayRuleLs.
                    WeChatServerCentPayRule(reqJsonStr, out respJsonStr);
                    break;
                case WeChatCentPayRuleLs:
                    WeChatServerCentPayRuleLs(reqJsonStr, out respJsonStr);
                    break;


                case WeChatGetGamePrizeRecords:
                    // The constant ends in Records while the handler ends in Record. Both names
                    // must be used exactly as they stand.
                    WeChatServerGetGamePrizeRecord(reqJsonStr, out respJsonStr);
                    break;

                // The constant WeChatPayNo reaches WeChatServerGetPayNo, which has an added Get.
                case WeChatPayNo:
                    WeChatServerGetPayNo(reqJsonStr, out respJsonStr);
                    break;


                //绑定逻辑 *************************************************************
                //获取卡座信息
                case WeChatGetCardListByUserInfo:
                    // The binding cases up to WeChatChangeCardBySamePhone are dispatched
                    // independently. Listing, binding, unbinding and changing a card are four
                    // requests, and no order between them is checked here.
                    WeChatServerGetCardListByUserInfo(reqJsonStr, out respJsonStr);
                    break;

                case WeChatBindCard:
                    WeChatServerBindCard(reqJsonStr, out respJsonStr);
                    break;

                case WeChatUnBindCard:
                    WeChatServerUnBindCard(reqJsonStr, out respJsonStr);
                    break;

                case WeChatChangeCardBySamePhone:
                    WeChatServerChangeCardBySamePhone(reqJsonStr, out respJsonStr);
                    break;

                //晒图片钱包兑换积分接口
                case WeChatPictureJifen:
                    // The picture-to-points code here is separate from the picture point-change
                    // codes near WeChatGetPath. Each reaches a different handler.
                    WeChatServerPictureJifen(reqJsonStr, out respJsonStr);
                    break;

                case WeChatZSGJItem:
                    WeChatServerGetZSGJItem(reqJsonStr, out respJsonStr);
                    break;

                // Opening a card, opening and binding in one step, and the APP variants of binding
                // and opening are five distinct codes. The APP cases have their own handlers, so a
                // client sending the plain code never reaches the APP handler, and the reverse
                // also holds.
                case WeChatOpenCard:
                    WeChatServerOpenCard(reqJsonStr, out respJsonStr);
                    break;
                case WeChatOpenAndBindCard:
                    WeChatServerOpenAndBindCard(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetMyRecoRecords:
                    WeChatServerGetMyRecoRecords(reqJsonStr, out respJsonStr);
                    break;
                case WeChatBindCardAPP:
                    WeChatServerBindCardAPP(reqJsonStr, out respJsonStr);
                    break;
                case WeChatOpenCardAPP:
                    WeChatServerOpenCardAPP(reqJsonStr, out respJsonStr);
                    break;

                // The three verification-code sends differ only by their suffix, and DoResponse
                // treats them as unrelated codes. In the handler names, Verifycode is written with
                // a lowercase c, unlike the constants.
                case WeChatSendVerifyCode:
                    WeChatServerSendVerifycode(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSendVerifyCodeAL:
                    WeChatServerSendVerifycodeAL(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSendVerifyCodeZM:
                    WeChatServerSendVerifycodeZM(reqJsonStr, out respJsonStr);
                    break;
                //获取会员类型信息
                case WeChatGetVipGroupInfo:
                    // The constant WeChatGetVipGroupInfo reaches WeChatServerGetVipCardGroupInfo,
                    // which adds the word Card.
                    WeChatServerGetVipCardGroupInfo(reqJsonStr, out respJsonStr);
                    break;
                //获取导航
                case WeChatGetNavigation:
                    WeChatServerGetNavigation(reqJsonStr, out respJsonStr);
                    break;
                //获取导航详情
                case WeChatGetNavDetail:
                    WeChatServerGetNavDetail(reqJsonStr, out respJsonStr);
                    break;
                //获取树根
                case WeChatGetWebFrameNode:
                    // Each MC-suffixed code has a handler with the same suffix. A request with the
                    // plain code always reaches the plain handler, so supporting a new MC client
                    // means adding both a constant and a case.
                    WeChatServerGetWebFrameNode(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetWebFrameNodeMC:
                    WeChatServerGetWebFrameNodeMC(reqJsonStr, out respJsonStr);
                    break;
                //获取节点下的商户或子节点
                case WeChatGetWebFrameNodeChilds:
                    WeChatServerGetWebFrameNodeChilds(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetWebFrameNodeChildsMC:
                    WeChatServerGetWebFrameNodeChildsMC(reqJsonStr, out respJsonStr);
                    break;

                //获取会员卡信息
                case WeChatGetVipCard:
                    // WeChatGetVipCard and WeChatCheckVipCard reach handlers that add the suffix
                    // Info. Getting and checking remain two separate requests.
                    WeChatServerGetVipCardInfo(reqJsonStr, out respJsonStr);
                    break;
                case WeChatCheckVipCard:
                    WeChatServerCheckVipCardInfo(reqJsonStr, out respJsonStr);
                    break;
                //获取手机卡的二维码信息
                case WeChatGetQrCode:
                    WeChatServerGetQrCode(reqJsonStr, out respJsonStr);
                    break;
                //获取积分账户信息
                case WeChatGetVipAccout:
                    // Both the constant and the handler keep the spelling Accout. The second case
                    // adds a lowercase app suffix, and it must be matched exactly because
                    // identifiers are case-sensitive.
                    WeChatServerGetVipAccout(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetVipAccoutapp:
                    WeChatServerGetVipAccoutapp(reqJsonStr, out respJsonStr);
                    break;


                // The member-information cases below run without any ordering between them. For
                // example, an update through WeChatUpdateMemberInfo does not itself run
                // WeChatServerGetMemberInfo, so the client reads the data again with a separate
                // request if it needs it.
                case WeChatGetMemberInfo:
                    WeChatServerGetMemberInfo(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetVipCardBenefits:
                    WeChatServerGetVipCardBenefits(reqJsonStr, out respJsonStr);
                    break;
                case WeChatUpdateMemberInfo:
                    WeChatServerUpdateMemberInfo(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetVipSaleBill:
                    WeChatServerGetVipSaleBill(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetVipSaleBillAPP:
                    WeChatServerGetVipSaleBillAPP(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetVipCentChange:
                    WeChatServerGetVipCentChange(reqJsonStr, out respJsonStr);
                    break;
                // Getting and submitting complaints are two codes. The complaint record and
                // complaint return cases further down are further independent codes with their own
                // handlers.
                case WeChatGetComplaints:
                    WeChatServerGetComplaints(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitComplaints:
                    WeChatServerSubmitComplaints(reqJsonStr, out respJsonStr);
                    break;
                //会员签到
                case WeChatGetVipSignInfo:
                    WeChatServerGetVipSignInfo(reqJsonStr, out respJsonStr);
                    break;
                // The constant ends in App while the handler ends in APP. Both spellings must be
                // kept exactly.
                case WeChatGetVipSignInfoApp:
                    WeChatServerGetVipSignInfoAPP(reqJsonStr, out respJsonStr);
                    break;
                // The plain and MC sign-in submissions are separate cases. A client sending the
                // plain code never reaches the MC handler.
                case WeChatSubmitVipSign:
                    WeChatServerSubmitVipSign(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitVipSignMC:
                    WeChatServerSubmitVipSignMC(reqJsonStr, out respJsonStr);
                    break;
                //获取可兑换礼品
                case WeChatGetCanExchangeGiftList:
                    WeChatServerGetCanExchangeGiftList(reqJsonStr, out respJsonStr);
                    break;
                //获取调研信息
                case WeChatGetMySurvey:
                    WeChatServerGetMySurvey(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitMySurvey:
                    WeChatServerSubmitMySurvey(reqJsonStr, out respJsonStr);
                    break;
                //获取游戏信息
                case WeChatGetGameRecord:
                    WeChatServerGetGameRecord(reqJsonStr, out respJsonStr);
                    break;
                //获取优惠信息
                case WeChatGetNewPromotion:
                    WeChatServerGetNewPromotion(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetNewPromotionDetail:
                    WeChatServerGetNewPromotionDetail(reqJsonStr, out respJsonStr);
                    break;
                //获取预约信息
                case WeChatGetReservationList:
                    WeChatServerGetReservationList(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetReservationListMC:
                    WeChatServerGetReservationListMC(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetReservationDetail:
                    WeChatServerGetReservationDetail(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetReservationDetailMC:
                    WeChatServerGetReservationDetailMC(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetReservationStatus:
                    WeChatServerGetReservationStatus(reqJsonStr, out respJsonStr);
                    break;
                // The constant repeats Get (WeChatGetGetMyReservations), but the handler is
                // WeChatServerGetMyReservations. Search by the handler name when tracing it.
                case WeChatGetGetMyReservations:
                    WeChatServerGetMyReservations(reqJsonStr, out respJsonStr);
                    break;
                // Subscribing and listing subscriptions are two codes. Neither case triggers the
                // other's handler.
                case WeChatSubscribeReservation:
                    WeChatServerSubscribeReservation(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetSubscribeReservations:
                    WeChatServerGetSubscribeReservations(reqJsonStr, out respJsonStr);
                    break;
                //获取加盟公司信息
                case WeChatGetAllianceCompany:
                    WeChatServerGetAllianceCompany(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetAllianceCompanyDetail:
                    WeChatServerGetAllianceCompanyDetail(reqJsonStr, out respJsonStr);
                    break;
                //门店信息
                case WeChatGetStoreInfo:
                    // The store-information cases split into plain, MC, APP, Default and Detail
                    // codes, each with its own handler. The code a client sends decides which one
                    // answers.
                    WeChatServerGetStoreInfo(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetStoreInfoMC:
                    WeChatServerGetStoreInfoMC(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetStoreInfoAPP:
                    WeChatServerGetStoreInfoAPP(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetStoreInfoDefault:
                    WeChatServerGetStoreInfoDefault(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetStoreInfoDetail:
                    WeChatServerGetStoreInfoDetail(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetCityList:
                    WeChatServerGetCityList(reqJsonStr, out respJsonStr);
                    break;
                //修改门店门店信息
                case WeChatSubmitChangeStore:
                    WeChatServerSubmitChangeStore(reqJsonStr, out respJsonStr);
                    break;
                // The store-change submission has both a plain code and an App code, and the App
                // handler keeps the same App spelling.
                case WeChatSubmitChangeStoreApp:
                    WeChatServerSubmitChangeStoreApp(reqJsonStr, out respJsonStr);
                    break;
                //优惠券
                case WeChatGetCouponBill:
                    WeChatServerGetCouponBill(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetCouponBillAPP:
                    WeChatServerGetCouponBillAPP(reqJsonStr, out respJsonStr);
                    break;
                // Receiving a coupon is a separate code from the coupon bill queries above it.
                // DoResponse passes the same request string to whichever case matches, so both
                // need their own fields in the JSON.
                case WeChatReceiveCoupon:
                    WeChatServerReceiveCoupon(reqJsonStr, out respJsonStr);
                    break;
                //试试手气
                case WeChatGetTryMyLuckRule:
                    WeChatServerGetTryMyLuckRule(reqJsonStr, out respJsonStr);
                    break;
                // Reading the lucky-draw rule and submitting a draw are two independent requests.
                // No order between them is enforced here.
                case WeChatSubmitTryMyLuck:
                    WeChatServerSubmitTryMyLuck(reqJsonStr, out respJsonStr);
                    break;
                //兑礼
                case WeChatGetGiftByCentRule:
                    WeChatServerGetGiftByCentRule(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetGiftByCentDetail:
                    WeChatServerGetGiftByCentDetail(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitGiftByCent:
                    WeChatServerSubmitGiftByCent(reqJsonStr, out respJsonStr);
                    break;
                // The MC variants of the points-for-gift rule, detail and submit cases each reach
                // MC handlers. WeChatSubmitGiftChangeByCent is a further separate code, distinct
                // from WeChatSubmitGiftByCent.
                case WeChatGetGiftByCentRuleMC:
                    WeChatServerGetGiftByCentRuleMC(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetGiftByCentDetailMC:
                    WeChatServerGetGiftByCentDetailMC(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitGiftByCentMC:
                    WeChatServerSubmitGiftByCentMC(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitGiftChangeByCent:
                    WeChatServerSubmitGiftChangeByCent(reqJsonStr, out respJsonStr);
                    break;
                //品牌秀及品类
                case WeChatGetBrandShow:
                    WeChatServerGetBrandShow(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetBrandDetail:
                    WeChatServerGetBrandDetail(reqJsonStr, out respJsonStr);
                    break;
                // Submitting a brand attention and reading attentions back are two different
                // codes. WeChatSubmitGiftLove and WeChatGetGiftLove form another such pair.
                case WeChatSubmitBrandAttention:
                    WeChatServerSubmitBrandAttention(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetCategoryBrand:
                    WeChatServerGetCategoryBrand(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetLittleCategory:
                    WeChatServerGetLittleCategory(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetCategoryList:
                    WeChatServerGetCategoryList(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetBrandListLetter:
                    WeChatServerGetBrandListLetter(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetCategoryBrandDetail:
                    WeChatServerGetCategoryBrandDetail(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetBrandProductDetail:
                    WeChatServerGetBrandProductDetail(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetProductDetail:
                    WeChatServerGetProductDetail(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetStoreFloorList:
                    WeChatServerGetStoreFloorList(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitGiftLove:
                    WeChatServerSubmitGiftLove(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetBrandAttention:
                    WeChatServerGetBrandAttention(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetGiftLove:
                    WeChatServerGetGiftLove(reqJsonStr, out respJsonStr);
                    break;
                //积分
                case WeChatGetCouponByCentRule:
                    WeChatServerGetCouponByCentRule(reqJsonStr, out respJsonStr);
                    break;
                // Submitting a points-for-coupon exchange and reading the exchange records are two
                // separate codes. The records come back only through their own request.
                case WeChatSubmitCouponByCent:
                    WeChatServerSubmitCouponByCent(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetCentExchangeRecord:
                    WeChatServerGetCentExchangeRecord(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetGiftExchangeRecord:
                    WeChatServerGetGiftExchangeRecord(reqJsonStr, out respJsonStr);
                    break;
                //投诉 
                case WeChatGetComplaintRecord:
                    WeChatServerGetComplaintRecord(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitComplaintReturn:
                    WeChatServerSubmitComplaintReturn(reqJsonStr, out respJsonStr);
                    break;
                //礼品兑换
                case WeChatSubmitNormalExchangeGift:
                    WeChatServerSubmitNormalExchangeGift(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetGiftInfoDetail:
                    WeChatServerGetGiftInfoDetail(reqJsonStr, out respJsonStr);
                    break;
                // This parking payment code sits under the gift-exchange heading. Headings have no
                // effect, and the case behaves like any other.
                case WeChatSubmitParkingPayment:
                    WeChatServerSubmitParkingPayment(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetNormalExchangeGiftDetail:
                    WeChatServerGetNormalExchangeGiftDetail(reqJsonStr, out respJsonStr);
                    break;
                case WeChatCheckIsGetCard:
                    WeChatServerCheckIsGetCard(reqJsonStr, out respJsonStr);
                    break;
                // The constant WeChatExchangeGiftDetail reaches WeChatServerGetExchangeGiftDetail,
                // which adds Get.
                case WeChatExchangeGiftDetail:
                    WeChatServerGetExchangeGiftDetail(reqJsonStr, out respJsonStr);
                    break;
                //优惠码
                case WeChatGetOfferCodeCouponRule:
                    WeChatServerGetOfferCodeCouponRule(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetOfferCodeCouponRuleAPP:
                    WeChatServerGetOfferCodeCouponRuleAPP(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetCodeCouponDetail:
                    WeChatServerGetCodeCouponDetail(reqJsonStr, out respJsonStr);
                    break;
                case WeChatReceiveCodeCoupon:
                    WeChatServerReceiveCodeCoupon(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetCodeCouponAccount:
                    WeChatServerGetCodeCouponAccount(reqJsonStr, out respJsonStr);
                    break;
                // The payment-records and failed-records queries for parking are separate codes
                // with separate handlers.
                case WeChatGetParkingPaymentRecords:
                    WeChatServerGetParkingPaymentRecords(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetParkingPaymentFailRecords:
                    WeChatServerGetParkingPaymentFailRecords(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetBoundCard:
                    WeChatServerGetBoundCard(reqJsonStr, out respJsonStr);
                    break;
                //红包
                case WeChatGetCouponList:

                    // The blank line inside this case has no effect. The call and break behave as
                    // in every other case.
                    WeChatServerGetCouponList(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetMemberCouponList:

                    // The constant WeChatGetMemberCouponList reaches WeChatServerMemberCouponList,
                    // which has no Get.
                    WeChatServerMemberCouponList(reqJsonStr, out respJsonStr);
                    break;
                //取网站服务器路径
                case WeChatGetPath:
                    WeChatServerGetPath(reqJsonStr, out respJsonStr);
                    break;
                case WeChatDeletePicturePointChange:
                    WeChatServerDeletePicturePointChange(reqJsonStr, out respJsonStr);
                    break;
                // The constant and handler order their words differently:
                // GetPicturebaiduPointChange becomes GetbaiduPicturePointChange.
                case WeChatGetPicturebaiduPointChange:
                    WeChatServerGetbaiduPicturePointChange(reqJsonStr, out respJsonStr);
                    break;
                // The constant ends in 2, but the handler name has no numeric suffix.
                case WeChatGetPicturePointChange2:
                    WeChatServerGetPicturePointChange(reqJsonStr, out respJsonStr);
                    break;
                case WeChatCalcRSaleBillCent:
                    // Unlike the other handlers, this one has no WeChatServer prefix. It still
                    // receives the same two arguments and assigns respJsonStr the same way.
                    VipCalcRSaleBillCent(reqJsonStr, out respJsonStr);

                    break;
                //客户经理晒图确认
                case WeChatVipConfirmPicturePointDZYZ:
                    WeChatServerVipConfirmPicturePointDZYZ(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetVipSaleDetail:
                    WeChatServerGetVipSaleDetail(reqJsonStr, out respJsonStr);
                    break;
                //首绑会员卡
                case WeChatSubmitFirstBoundCard:
                    // First-time card binding is its own code. The other binding codes earlier in
                    // the switch do not route here.
                    WeChatServerSubmitFirstBoundCard(reqJsonStr, out respJsonStr);
                    break;
                //会员权益
                case WeChatGetBenefitsVipType:
                    WeChatServerGetBenefitsVipType(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetBenefitsListByType:
                    WeChatServerGetBenefitsListByType(reqJsonStr, out respJsonStr);
                    break;
                //抽奖
                case WeChatGetLotteryRecords://获取VIP抽奖记录
                    WeChatServerGetLotteryRecords(reqJsonStr, out respJsonStr);
                    break;

                //首绑会员卡背景图
                case WeChatGetRegisterBindBackGround:
                    WeChatServerGetRegisterBindBackGround(reqJsonStr, out respJsonStr);
                    break;
                //微信端members字段可定义列表
                case WeChatGetMemberInfoItemDefine:
                    WeChatServerGetMemberInfoItemDefine(reqJsonStr, out respJsonStr);
                    break;
                // Reading unredeemed coupon records and submitting a coupon are two codes, and
                // each reaches its own handler.
                case WeChatGetUnValidCouponRecords:
                    WeChatServerGetUnValidCouponRecords(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitUnValidCoupon:
                    WeChatServerSubmitUnValidCoupon(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetReceiveCouponDetail:
                    WeChatServerGetReceiveCouponDetail(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetVipOrFansInfo:
                    WeChatServerGetVipOrFansInfo(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetChildComponyCode:
                    WeChatServerGetChildComponyCode(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitBuyCodeCoupon:
                    WeChatServerSubmitBuyCodeCoupon(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetSignShowList:
                    WeChatServerGetSignShowList(reqJsonStr, out respJsonStr);
                    break;
                //消费密码
                case WeChatGetIsSetCentPayPsw:
                    // The payment-password cases below are all independent codes. Checking whether
                    // a password is set, verifying it, sending a verification code, setting it and
                    // updating it are each separate requests, and no order between them is
                    // enforced here.
                    WeChatServerGetIsSetCentPayPsw(reqJsonStr, out respJsonStr);
                    break;

                case WeChatSubmitCentPayPswVerify:
                    WeChatServerSubmitCentPayPswVerify(reqJsonStr, out respJsonStr);
                    break;

                case WeChatSubmitCentPaySendVerifyCode:
                    WeChatServerSubmitCentPaySendVerifyCode(reqJsonStr, out respJsonStr);
                    break;


                // The two gift-card verification codes differ by the Pass suffix. Each reaches a
                // handler with the same name.
                case WeChatSubmitGiftCardSendVerifyCode:
                    WeChatServerSubmitGiftCardSendVerifyCode(reqJsonStr, out respJsonStr);
                    break;

                case WeChatSubmitGiftCardSendVerifyCodePass:
                    WeChatServerSubmitGiftCardSendVerifyCodePass(reqJsonStr, out respJsonStr);
                    break;

                case WeChatSubmitSetCentPayPsw:
                    WeChatServerSubmitSetCentPayPsw(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitUpdateCentPayPsw:
                    WeChatServerSubmitUpdateCentPayPsw(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetCouponByCentVerifyCode:
                    WeChatServerGetCouponByCentVerifyCode(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetNavSwapImg:
                    WeChatServerGetNavSwapImg(reqJsonStr, out respJsonStr);
                    break;
                //消费密码
                case WeChatGetCentPayPswValid:
                    // This second payment-password case is matched exactly like the earlier ones.
                    // Its position under a repeated heading has no effect on dispatch.
                    WeChatServerGetCentPayPswValid(reqJsonStr, out respJsonStr);
                    break;
                // The car-number cases (get, submit, update, delete) and the car note are separate
                // codes. For example, a delete and then a get arrive as two requests and reach two
                // handlers.
                case WeChatGetMyCarNumber:
                    WeChatServerGetMyCarNumber(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetCarNote:
                    WeChatServerGetCarNote(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitMyCarNumber:
                    WeChatServerSubmitMyCarNumber(reqJsonStr, out respJsonStr);
                    break;
                case WeChatUpdateMyCarNumber:
                    WeChatServerUpdateMyCarNumber(reqJsonStr, out respJsonStr);
                    break;
                // Both the constant and the handler keep the spelling Succcess with three c's, so
                // any new reference must match it.
                case WeChatSubmitParkingPaymentSucccess:
                    WeChatServerSubmitParkingPaymentSucccess(reqJsonStr, out respJsonStr);
                    break;
                case WeChatfindJifenMoney:
                    WeChatServerfindJifenMoney(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitParkingPaymentJifen:
                    WeChatServerSubmitParkingPaymentJifen(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitParkingPaymentJifenFail:
                    WeChatServerSubmitParkingPaymentJifenFail(reqJsonStr, out respJsonStr);
                    break;
                // WeChatSubmitParkingPaymentFail and WeChatSubmitParkingPaymentFailed further down
                // are distinct constants with distinct handlers. Sending one code never reaches
                // the other handler.
                case WeChatSubmitParkingPaymentFail:
                    WeChatServerSubmitParkingPaymentFail(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetVipPayRecord:
                    WeChatServerGetVipPayRecord(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitParkingPaymentFailed:
                    WeChatServerSubmitParkingPaymentFailed(reqJsonStr, out respJsonStr);
                    break;
                case WeChatDeleteMyCarNumber:
                    WeChatServerDeleteMyCarNumber(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetPayHYNumber:
                    WeChatServerGetPayHYNumber(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitPayHYNumber:
                    WeChatServerSubmitPayHYNumber(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetActivityByStore:
                    WeChatServerGetActivityByStore(reqJsonStr, out respJsonStr);
                    break;
                // Checking VIP information through WeChatGetIsVipInfo and through
                // WeChatCheckWeChatVipInfo or its MC variant are three separate codes with their
                // own handlers.
                case WeChatGetIsVipInfo:
                    WeChatServerGetIsVipInfo(reqJsonStr, out respJsonStr);
                    break;
                case WeChatCheckWeChatVipInfo:
                    WeChatServerCheckWeChatVipInfo(reqJsonStr, out respJsonStr);
                    break;
                case WeChatCheckWeChatVipInfoMC:
                    WeChatServerCheckWeChatVipInfoMC(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetShareInformation:
                    WeChatServerGetShareInformation(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetSaleGameImg:
                    WeChatServerGetSaleGameImg(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetCenChangeBrief:
                    WeChatServerGetCenChangeBrief(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetFansInfo:
                    WeChatServerGetFansInfo(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetCodeCouponQrCode:
                    WeChatServerGetCodeCouponQrCode(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetCodeCouponGiftQrCode:
                    WeChatServerGetCodeCouponGiftQrCode(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetImgList:
                    WeChatServerGetImgList(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetGiftCardAccount:
                    WeChatServerGetGiftCardAccount(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetGiftCardRule:
                    WeChatServerGetGiftCardRule(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetGiftCardImg:
                    // The constant WeChatGetGiftCardImg reaches WeChatServerGetCardImgList, which
                    // drops Gift and adds List.
                    WeChatServerGetCardImgList(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitGiftCard:
                    // WeChatSubmitGiftCard reaches WeChatServerSubmitBuyGiftCard, and the next
                    // case, WeChatSubmitBuyGiftCardPay, reaches
                    // WeChatServerSubmitBuyGiftCardSucccess. Match them by the calls, not by the
                    // constants.
                    WeChatServerSubmitBuyGiftCard(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitBuyGiftCardPay:
                    WeChatServerSubmitBuyGiftCardSucccess(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitTransferGiftCard:
                    WeChatServerSubmitTransferGiftCard(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitTransferGiftCardMC:
                    WeChatServerSubmitTransferGiftCardMC(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitChangeTransferGiftCard:
                    WeChatServerSubmitChangeTransferGiftCard(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetGiftCardSaleBill:
                    // This handler name has a lowercase get after WeChatServer, and so does
                    // WeChatServergetGiftCardTradeBill below.
                    WeChatServergetGiftCardSaleBill(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetGiftCardTransferBill:
                    WeChatServerGetGiftCardTransferBill(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetGiftCardTransferBillDetail:
                    WeChatServerGetGiftCardTransferBillDetail(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetGiftCardNogetBillDetail:
                    WeChatServerGetGiftCardNogetBillDetail(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetGiftCardNogetBillDetailMC:
                    WeChatServerGetGiftCardNogetBillDetailMC(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitPhoneForWeChat:
                    WeChatServerSubmitPhoneForWeChat(reqJsonStr, out respJsonStr);
                    break;
                case WeChatPayGiftCardQr:
                    // The constant WeChatPayGiftCardQr reaches WeChatServerCentPayPswVerify, a
                    // handler whose name does not echo the constant. This differs from
                    // WeChatSubmitCentPayPswVerify, which reaches
                    // WeChatServerSubmitCentPayPswVerify.
                    WeChatServerCentPayPswVerify(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitBuyGiftCardFail:
                    WeChatServerSubmitBuyGiftCardFail(reqJsonStr, out respJsonStr);
                    break;


                case WeChatGetBuyGiftCardRecords: //获取购券记录
                    WeChatServerGetBuyGiftCardRecords(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetActivityGiftCardRule: //获取购买规则
                    WeChatServerGetActivityGiftCardRule(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitActivityGiftCard: //提交购买规则
                    WeChatServerSubmitBuyActivityGiftCard(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetGiftCardTradeBill: //交易记录
                    WeChatServergetGiftCardTradeBill(reqJsonStr, out respJsonStr);
                    break;
                // Requesting a refund here is a separate code from the earlier
                // WeChatBuyCouponRefundOrder case. The two reach different handlers.
                case WeChatReFundGiftCardQr://提交申请退款
                    WeChatServerReFundGiftCardQr(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetGiftCardNote://获取微信购卡购买须知
                    WeChatServerGetGiftCardNote(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetMyAccount://获取我的账户
                    WeChatServerGetMyAccount(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetVipSaleBillDetail://获取消费账单明细
                    WeChatServerGetVipSaleBillDetail(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitWeChatBindCode:
                    WeChatServerSubmitWeChatBindCode(reqJsonStr, out respJsonStr);
                    break;
                // The sale-game cases from here through WeChatSubmitPrizeOwner are independent
                // codes. Reading rules, submitting numbers and reading prizes each arrive as their
                // own request, and none is checked against another here.
                case WeChatgetSaleGameSaleDetailbyRPT:
                    WeChatServerGetSaleGameSaleDetailbyRPT(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetCJNObyRPT:
                    WeChatServerGetCJNObyRPT(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitFormID:
                    WeChatServerSubmitFormID(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetExchangeGiftList:
                    WeChatServerGetExchangeGiftList(reqJsonStr, out respJsonStr);
                    break;
                // The constant WeChatGetCouponCenter reaches WeChatServerGetCouponBillCenter,
                // which adds Bill.
                case WeChatGetCouponCenter:
                    WeChatServerGetCouponBillCenter(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetSellGameBillRule:
                    WeChatServerGetSellGameBillRule(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetSellGameBillRuleById:
                    WeChatServerGetSellGameBillRuleById(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetSellGameBillInfo:
                    WeChatServerGetSellGameBillInfo(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitSellGameNum:
                    WeChatServerSubmitSellGameNum(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetSaleGameValidCounts:
                    WeChatServerGetSaleGameValidCounts(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitMySaleGame:
                    WeChatServerSubmitMySaleGame(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetSaleGameHonorList:
                    WeChatServerGetSaleGameHonorList(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetSaleGameSaleDetail:
                    WeChatServerGetSaleGameSaleDetail(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetMySaleGamePrizeList:
                    WeChatServerGetMySaleGamePrizeList(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetSaleGamePrizeShowList:
                    WeChatServerGetSaleGamePrizeShowList(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetMySaleGamePrizeDetail:
                    WeChatServerGetMySaleGamePrizeDetail(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetGameRecordList:
                    WeChatServerGetGameRecordList(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetSaleGameStores:
                    WeChatServerGetSaleGameStores(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitPrizeOwner:
                    WeChatServerSubmitPrizeOwner(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetCouponByQuotaCentRule:
                    WeChatServerGetCouponByQuotaCentRule(reqJsonStr, out respJsonStr);
                    break;
                // The quota-points rule has a plain code and an MC code. The detail and submit
                // cases that follow have no MC variant in this switch.
                case WeChatGetCouponByQuotaCentRuleMC:
                    WeChatServerGetCouponByQuotaCentRuleMC(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetCouponByQuotaCentDetail:
                    WeChatServerGetCouponByQuotaCentDetail(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitCouponByQuotaCent:
                    WeChatServerSubmitCouponByQuotaCent(reqJsonStr, out respJsonStr);
                    break;
                case WeChatVipConfirmJifen://客户经理积分兑礼确认
                    WeChatServerVipConfirmJifen(reqJsonStr, out respJsonStr);
                    break;
                // These codes reach handler names that repeat WeChat after WeChatServer, as in
                // WeChatServerWeChatSubmitNewCodeRecord. WeChatGetNewCodeFriend instead reaches
                // WeChatServerNewCodeFriend, which has no Get.
                case WeChatSubmitNewCodeRecord:   //新的提交沉默客户召回活动记录
                    WeChatServerWeChatSubmitNewCodeRecord(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetNewCodeRuleList:    //获取新的面对面规则列表
                    WeChatServerWeChatGetNewCodeRuleList(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetNewCodeGiftNumber:    //获取领取沉默客户召回活动赠送数量
                    WeChatServerGetNewCodeGiftNumber(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetNewCodeFriend:    //获取面对面码确认对象openid
                    WeChatServerNewCodeFriend(reqJsonStr, out respJsonStr);
                    break;
                case WeChatSubmitCouponNewCode:    //提交面对面码赠送
                    WeChatServerWeChatSubmitCouponNewCode(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetVipMSED:    //获取VIP MSED
                    WeChatServerGetVipMSED(reqJsonStr, out respJsonStr);
                    break;
                // The ForBplateForm cases are dispatched in the same way as every other case. The
                // JSON arrives in reqJsonStr and the reply leaves in respJsonStr, with no separate
                // entry point for these codes.
                case WeChatGetOrderListForBplateForm:    //获取VIP待办订单列表,给Bplateform调用
                    WeChatServerGetOrderListForBplateForm(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetOrderInfoForBplateForm:    //获取VIP待办订单详情,给Bplateform调用
                    WeChatServerGetOrderInfoForBplateForm(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetFlyInfoForBplateForm:    //获取航班信息,给Bplateform调用
                    WeChatServerGetFlyInfoForBplateForm(reqJsonStr, out respJsonStr);
                    break;
                case WeChatUpdateFlyInfoForBplateForm:    //确认航班日期信息,给Bplateform调用
                    WeChatServerUpdateFlyInfoForBplateForm(reqJsonStr, out respJsonStr);
                    break;
                case WeChatGetFlyHistoryInfoForBplateForm:    //查询航班确认历史记录,给Bplateform调用
                    WeChatServerGetFlyHistoryInfoForBplateForm(reqJsonStr, out respJsonStr);
                    break;
                // This is the last case. After its break, or after a code that matched nothing,
                // control leaves the switch and the method returns with whatever respJsonStr then
                // holds.
                case WeChatGetBuyCouponPackageRuleList:      //获取新的囤卡规则
                    WeChatServerGetBuyCouponPackageRuleList(reqJsonStr, out respJsonStr);
                    break;

            }
        }
    }
}
