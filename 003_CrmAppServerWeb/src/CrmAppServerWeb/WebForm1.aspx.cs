/*
 * Each public method drives one back-end operation by hand: it fills in fixed request values,
 * calls one static method on a processing class, and takes the result from an out parameter. Most
 * methods follow one shape: an AppHtml5Interface carries the caller identity (publicid, openid,
 * unionid), a condition object carries the request, the call returns a CrmAppInterface through
 * out, and some methods then turn that result into JSON text with JsonConvert. A second group
 * calls TELVOTIXProc, which returns a bool plus out result, code or message values and uses no
 * identity object. One refund method goes through CrmInterfaceProc with CrmInterface and
 * CrmHtml5Interface instead. The methods do not call one another, touch no field of the page and
 * need no particular order.
 */
using BravaLia.Crm.AppServer;
using BravaLia.Crm.TelvoTix;
using CRMAppServerProc.src.Crm.Server;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CrmInterfaceProc = BravaLia.Crm.AppServer.CrmInterfaceProc;

namespace CrmAppServerWeb
{
    public partial class WebForm1 : System.Web.UI.Page
    {
        /// <summary>
        /// The body is empty, so loading the page runs none of the methods below by itself.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            

        }
        /// <summary>
        /// Submits a package purchase order for bill 7, store 1, coupon 4, one unit, totalMoney 100
        /// and couponMoney 10, then turns the result into JSON. How those amounts combine into a
        /// charge is decided inside WeChatBuyCouponPayProc.
        /// </summary>
        public void WeChatSubmitBuyCouponPackageUnifiedorder()
        {

            // The callee gets _out as an out argument, so by C# rules it cannot read this instance
            // and must assign its own before returning. The object made here is replaced by
            // whatever the proc assigns, and the same holds in every other method that uses this
            // pattern.
            CrmAppInterface _out = new CrmAppInterface();
            // The identity that most procs in this class receive: publicid picks the account, and
            // openid and unionid name the user. Here both ids are the same text.
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_01";
            AppInterface_P.unionid = "test_user_01";

            // couponId 4 and billId 7 are the same pair that WeChatGetBuyCouponPackageRuleDetail
            // asks about below, so the two methods look at one rule from both sides.
            WeChatPayUnifiedOrderCondition data = new WeChatPayUnifiedOrderCondition
            {
                billId = 7,
                storeId = 1,
                couponId = 4,
                quantity = 1,
                totalMoney = 100,
                couponMoney = 10,
            };

            // Arguments go out result first, then the condition, then the identity; most procs in
            // this class use that order, though a few take the identity before the condition.
            WeChatBuyCouponPayProc.WeChatSubmitBuyCouponPackageUnifiedorder(out _out, data, AppInterface_P);
            // Newtonsoft.Json renders the out object's public members as JSON text. The string is
            // only held in a local and is not returned.
            string jsonbuycoupon = JsonConvert.SerializeObject(_out);
        }
        /// <summary>
        /// The rule list takes no condition object, so the identity is the only input that can
        /// shape what comes back.
        /// </summary>
        public void WeChatGetBuyCouponPackageRuleList()
        {

            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_02";
            AppInterface_P.unionid = "test_user_02";


            // Only the out result and the identity are passed.
            WeChatBuyCouponPayProc.WeChatGetBuyCouponPackageRuleList(out _out, AppInterface_P);
            string jsonbuycoupon = JsonConvert.SerializeObject(_out);
        }
        /// <summary>
        /// Reads the detail of the rule that the first method orders against: bill 7 and coupon 4,
        /// with storeId 0 instead of 1.
        /// </summary>
        public void WeChatGetBuyCouponPackageRuleDetail()
        {

            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_01";
            AppInterface_P.unionid = "test_user_01";

            var data = new WeChatGetBuyRuleDetailCondition
            {
                billId = 7, 
                storeId = 0,
                couponId=4
            };

            // The condition comes before the identity, as in the order submission above.
            WeChatBuyCouponPayProc.WeChatGetBuyCouponPackageRuleDetail(out _out,data, AppInterface_P);
            string jsonbuycoupon = JsonConvert.SerializeObject(_out);
        }
        //有消息经过负载均衡入
        public void WeChatSubmitKeyWordLoadBalanceTest()
        {
            // The keyword path carries identity inside the data object (iPublicId, sOpenId) rather
            // than in an AppHtml5Interface, and sets no unionid.
            CrmAppInterface _out = new CrmAppInterface();

            // sContent is the message text passed on for keyword handling.
            WeChatKeyWordData _in = new WeChatKeyWordData();
            _in.iPublicId = 1;
            _in.sOpenId = "test_user_03";
            _in.sContent = "今天天气";

            //负载均衡
            WeChatKeyWordProc.WeChatSubmitKeyWordLoadBalance(out _out, _in);

            // The proc's result is turned into JSON text held in a local.
            string jsonStr = JsonConvert.SerializeObject(_out);

        }
        //取消关注有消息经过负载均衡入，取消关注站点入库做流失粉丝
        public void WeChatSubmitSubscribeLoadBalance()
        {
            // A subscribe event carries only the public account id and the openid;
            // WeChatSubcribeData is spelled as the type is declared.
            CrmAppInterface _out = new CrmAppInterface();


            WeChatSubcribeData _in = new WeChatSubcribeData();
            _in.iPublicId = 1;
            _in.sOpenId = "test_user_03";
            // WeChatKeyWordProc handles both keyword messages and this subscribe event; each call
            // takes the out result then the data object, with no separate identity.
            WeChatKeyWordProc.WeChatSubmitSubscribeLoadBalance(out _out, _in);
            string jsonStr = JsonConvert.SerializeObject(_out);
        }

        /// <summary>
        /// Builds answer data for one public account: the proc receives only the integer publicid.
        /// </summary>
        public void WeChatMakeAnswerInfoDataTest()
        {
            // Receives the generated answer result through the out parameter.
            CrmAppInterface _out = new CrmAppInterface();

            // Of this object only publicid reaches the call below; openid and unionid stay here.
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_04";
                                                                     //通过定时任务结合询问逻辑处理，自动出答案

            WeChatAskAnswerProc.WeChatMakeAnswerInfoData(out _out, AppInterface_P.publicid);
            //序列化
            string json = JsonConvert.SerializeObject(_out);
        }

        //订单列表
        public void WeChatGetOrderListForBplateFormTest()
        {
            // Asks for a page of orders and turns both the request and the result into JSON.
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_04";

            // The paging request object; pageNo and pageSize are its only fields set here.
            WeChatGetOrderListForBplateForm_P param = new WeChatGetOrderListForBplateForm_P();
            //业务层传的这个参数都会倒向参数，不然不会这么写
            param.pageNo = 1;
            // With pageNo 1 and pageSize 20 the request covers one page of at most 20 rows.
            param.pageSize = 20;

            // Condition before identity, as in most calls here.
            WeChatVipSaleBillProc.WeChatGetOrderListForBplateForm(out _out, param, AppInterface_P);
            //序列化
            string jsonparam = JsonConvert.SerializeObject(param);
            // The request is serialized after the call, so jsonparam shows the parameter object as
            // it stands once the proc has returned.
            string json = JsonConvert.SerializeObject(_out);
        }
        //订单详情
        public void WeChatGetOrderInfoForBplateFormTest()
        {
            // Looks up one order by its number and turns the request and result into JSON.
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_04";

            // orderNo is text, so any leading zeros in an order number would be kept.
            WeChatGetOrderInfoForBplateForm_P param = new WeChatGetOrderInfoForBplateForm_P();
            param.orderNo = "200002029";

            // The order number travels in param and the user in AppInterface_P.
            WeChatVipSaleBillProc.WeChatGetOrderInfoForBplateForm(out _out, param, AppInterface_P);
            //序列化
            string jsonparam = JsonConvert.SerializeObject(param);
            // Serialized after the call, like the order list above.
            string json = JsonConvert.SerializeObject(_out);
        }

        //3、图片识别录积分(测试报名：可正式用)
        public void WeChatPictureJifenTest()
        {
            // Submits a points claim backed by receipt images for one member.
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_05";
            AppInterface_P.unionid = "test_user_06";

            // hyid names the member and saleAmount the amount, here 1000.
            WeChatPictureJifen_P param = new WeChatPictureJifen_P();
            param.hyid =100026706;
            param.saleAmount = 1000;
            // Three image URLs go in one array; the proc receives the whole array with the member
            // id and amount.
            param.imglist = new string[] {
                                         "https://app.example/wximg/SelfCent/131593682049Jifen.jpg"
                                        ,"https://app.example/wximg/SelfCent/1000267061593590880Jifen.jpg"
                                        ,"https://app.example/wximg/SelfCent/131593678212Jifen.jpg" };
            //业务层传的这个参数都会倒向参数，不然不会这么写

            WeChatVipCalcRSaleBillCent.WeChatPictureJifen(out _out, param, AppInterface_P);
            //序列化
            string jsonparam = JsonConvert.SerializeObject(param);
            // Request and result both become JSON text after the call.
            string json = JsonConvert.SerializeObject(_out);
        }
        /// <summary>
        /// Reads point changes from image claims for one month.
        /// </summary>
        public void WeChatGetPicturePointChangeTest()
        {
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_05";
            AppInterface_P.unionid = "test_user_06";

            // yearmonth is a six-digit year-and-month string, the same form
            // WeChatGetVipSaleBillTest uses below.
            WeChatConditionOfYearMonthCent param = new WeChatConditionOfYearMonthCent();
            // The month is passed as text, not as a DateTime, so its format is checked, if at all,
            // inside the proc.
            param.yearmonth = "202008";
            //业务层传的这个参数都会倒向参数，不然不会这么写

            WeChatVipCalcRSaleBillCent.WeChatGetPicturePointChange(out _out, param, AppInterface_P);
            //序列化
            string jsonparam = JsonConvert.SerializeObject(param);
            string json = JsonConvert.SerializeObject(_out);
        }
        //10:确认积分(定制验证)(测试通过：可正式用)
        public void WeChatVipConfirmJifen_DZYZTest()
        {
            // Confirms points on bill 164 using a token-based check.
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_05";
            AppInterface_P.unionid = "test_user_06";

            // billid 164 and clientType 1 go with a GUID-format yzToken; all three travel together
            // in one parameter object.
            WeChatConfirmJifenDzyz_P param = new WeChatConfirmJifenDzyz_P();
            param.billid = 164;
            param.clientType = 1;
            param.yzToken = "7f9ecdfb-e0d3-4c73-a097-24ceb4144c28";
            //业务层传的这个参数都会倒向参数，不然不会这么写

            WeChatVipCalcRSaleBillCent.WeChatVipConfirmJifen_DZYZ(out _out, param, AppInterface_P);
            //序列化
            string jsonparam = JsonConvert.SerializeObject(param);
            string json = JsonConvert.SerializeObject(_out);
        }

        //品牌提取
        public void WeChatGetCategoryBrandTest()
        {
            // Reads category brands; no condition object is built, so the identity is the only
            // input.
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_07";
            AppInterface_P.unionid = "test_user_08";

            // Only the out result and the identity are passed.
            WeChatCategoryProc.WeChatGetCategoryBrand(out _out, AppInterface_P);
            //序列化
            string json = JsonConvert.SerializeObject(_out);
        }

        //申请退款
        public void CrmSubmitBuyCouponOrderRefundTest()
        {
            // This refund goes through the CRM interface types from BravaLia.Crm.AppServer, not
            // the WeChat AppHtml5Interface used elsewhere. The caller object is left at its
            // defaults.
            BravaLia.Crm.AppServer.CrmInterface _out = new BravaLia.Crm.AppServer.CrmInterface();

            // Built with no properties set, so the refund call receives a default caller object.
            var pCrmHtml5Interface = new CrmHtml5Interface();

            // The refund condition is a nested type of CrmInterfaceProc; totalMoney 10 with
            // refundType 1 and refundMode 0 describe the refund together with the order code and
            // card number.
            var data = new BravaLia.Crm.AppServer.CrmInterfaceProc.CrmPayRefundcondition
            {
                code = "320517201112162905429268",//测试用，真实的订单号传真实的订单号
                totalMoney = 10,
                cardNo = "90000003",// 测试用，真实卡号传会员卡号
                refundType = 1,
                refundMode = 0,
            };
            // CrmInterfaceProc here resolves through the using alias at the top of the file to
            // BravaLia.Crm.AppServer.CrmInterfaceProc, the same class that declares the condition
            // type above.
            CrmInterfaceProc.CrmSubmitBuyCouponPackageOrderRefund(out _out, data, pCrmHtml5Interface);
            // The out CrmInterface result becomes JSON text in a local.
            string jsonparam = JsonConvert.SerializeObject(_out);
        }
        //充值项目
        public void WeChatGetVipRechargeItemtest()
        {


            // Reads recharge items for vipId 29.
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_09";
            AppInterface_P.unionid = "test_user_09";

            // vipId is the only field set on the request.
            WeChatGetCZKRechargeItem _in = new WeChatGetCZKRechargeItem();
            _in.vipId = 29;

            // The full namespace pins this call to the class in CRMAppServerProc.src.Crm.Server,
            // so it does not depend on which imported namespace might also declare a
            // WeChatRechargeCardProc.
            CRMAppServerProc.src.Crm.Server.WeChatRechargeCardProc.WeChatGetVipRechargeItem(out _out, _in, AppInterface_P);

            string json = JsonConvert.SerializeObject(_out);

        }
        //生活缴费退款申请测试
        public void WeChatSubmitBuyCouponOrderRefundTest()
        {
            // The WeChat-side refund: unlike CrmSubmitBuyCouponOrderRefundTest it uses an
            // AppHtml5Interface identity, held in a variable whose name echoes the CRM type.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface pCrmHtml5Interface = new AppHtml5Interface();
            pCrmHtml5Interface.publicid = 1;
            pCrmHtml5Interface.openid = "test_user_03";
            pCrmHtml5Interface.unionid = "test_user_03";
            // Only code is set on the return condition; the type is written with its full
            // namespace.
            BravaLia.Crm.AppServer.WeChatPayReturncondition data = new BravaLia.Crm.AppServer.WeChatPayReturncondition();
            data.code = "100026517200421181134971335";
            // Condition before identity, the usual order for WeChatBuyCouponPayProc.
            WeChatBuyCouponPayProc.WeChatSubmitBuyCouponOrderRefund(out _out, data, pCrmHtml5Interface);
            string jsonparam = JsonConvert.SerializeObject(_out);
        }

        //投诉记录查询测试
        public void WeChatGetComplaintRecordTest()
        {
            // Queries complaint records for the identity below.
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface pCrmHtml5Interface = new AppHtml5Interface();
            pCrmHtml5Interface.publicid = 1;
            pCrmHtml5Interface.openid = "test_user_10";
            pCrmHtml5Interface.unionid = "test_user_10";

            // The condition argument is null here, so whatever the proc does with a missing
            // condition is what runs.
            WeChatGetComplaintRecord_P _in = null;

            // The null condition goes in the second position, the identity third.
            WeChatComplaintsProc.WeChatGetComplaintRecord(out _out, _in, pCrmHtml5Interface);

            string jsonparam = JsonConvert.SerializeObject(_out);
        }
        //投诉回访测试
        public void WeChatSubmitComplaintReturnTest()
        {
            // Records a follow-up on complaint bill 12.
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface pCrmHtml5Interface = new AppHtml5Interface();
            pCrmHtml5Interface.publicid = 1;
            pCrmHtml5Interface.openid = "test_user_11";
            pCrmHtml5Interface.unionid = "test_user_11";

            // returnFlag 1 goes with the feedback text; billId ties the follow-up to one
            // complaint.
            WeChatComplaintReturn _in = new WeChatComplaintReturn();
            _in.billId = 12;
            _in.returnFlag = 1;
            _in.feedBack = "处理结果，很满意！";

            // Condition before identity.
            WeChatComplaintsProc.WeChatSubmitComplaintReturn(out _out, _in, pCrmHtml5Interface);

            string jsonparam = JsonConvert.SerializeObject(_out);
        }

        /// <summary>
        /// 读取指定的代金券规则-限额购买
        /// </summary>
        /// <returns></returns>
        public void WeChatGetCouponByQuotaCentRuleTest()
        {
            // Uses publicid 9001, the account that the MC-suffixed calls in this class are run
            // against.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 9001;
            AppInterface_P.openid = "test_user_12";
            AppInterface_P.unionid = "test_user_12";

            // storeId, sortField and sortType are all 0, so the filter and sort are whatever the
            // proc treats 0 as.
            var param = new GetCouponByCentRuleList_Param
            {
                storeId = 0,
                sortField = 0,
                sortType = 0,

            };

            // Calls the MC variant of the rule query.
            WeChatCouponByQuotaCentProc.WeChatGetCouponByQuotaCentRuleMC(out _out, param, AppInterface_P);
            string jsonparam = JsonConvert.SerializeObject(_out);
        }

        /// <summary>
        /// 指定套票使用记录-限额购买
        /// </summary>
        public void WeChatGetCouponByQuotaCentDetailTest()
        {
            // Reads one quota coupon's usage for billId 4, couponId 9, couponType 1.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_04";

            // The three ids together pick one coupon line inside one bill.
            var param = new WeChatGetCouponByQuotaCentDetail_Param
            {
                billId=4,  
                couponId=9, 
                couponType=1

            };

            // Condition before identity.
            WeChatCouponByQuotaCentProc.WeChatGetCouponByQuotaCentDetail(out _out, param, AppInterface_P);
            string jsonparam = JsonConvert.SerializeObject(_out);
        }

        /// <summary>
        /// 领取代金券-限额购买-卡号 订阅消息
        /// </summary>
        public void WeChatSubmitCouponByQuotaCentTest()
        {
            // Claims a quota coupon: one coupon of type 5 from bill 8, paid with payType 2,
            // payCent 13 and payMoney 0.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 9001;
            AppInterface_P.openid = "test_user_13";
            AppInterface_P.unionid = "test_user_04";

            // payCent and payMoney are separate fields, so a claim can carry points only, money
            // only, or both; here it is 13 and 0.
            var param = new WeChatSubmitCouponByQuotaCent_Param
            {
                billId = 8,
                couponId = 4,
                couponType = 5,
                couponNumber = 1,
                payType = 2,
                payCent = 13,
                payMoney = 0
            };

            // Condition before identity.
            WeChatCouponByQuotaCentProc.WeChatSubmitCouponByQuotaCent(out _out, param, AppInterface_P);
            string jsonparam = JsonConvert.SerializeObject(_out);
        }

        /// <summary>
        /// 售卡抽奖查询
        /// </summary>
        public void WeChatGetSellGameRuleTest()
        {
            // Reads the card-sale draw rules for store 2.
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_04";


            // hasSell 1 is passed with storeId 2 as the filter.
            var data = new WeChatSellGameStore
            {
                storeId = 2, 
                hasSell = 1
            };

            // This proc takes the identity before the condition, unlike most calls here.
            WeChatSellGameProc.WeChatGetSellGameRule(out _out, AppInterface_P, data);
            string jsonparam = JsonConvert.SerializeObject(_out);
        }

        /// <summary>
        /// 确认售卡抽奖领取规则
        /// </summary>
        public void WeChatSubmitSellGameTest()
        {
            // Submits draw entries for rule 40 on bill 10.
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_04";


            // saleItem is created in the initializer so the Add calls below have a list to append
            // to; without it they would throw NullReferenceException.
            var data = new WeChatSetSaleGameNumSub
            {
                billId = 10,
                ruleId = 40,
                ruleType = 2,//ruleType 规则类型 2 总数量 1总金额

                saleItem = new List<WeChatSetSaleGameSaleList>()
            };

            // Each entry names one sale by serverBillId; both have totalCount 0.
            data.saleItem.Add(new WeChatSetSaleGameSaleList
            {
                serverBillId = 100514536,
                totalCount = 0
            });
            // A second sale, with a different serverBillId, goes into the same list.
            data.saleItem.Add(new WeChatSetSaleGameSaleList
            {
                serverBillId = 100514535,
                totalCount = 0

            });

            // Condition before identity; the whole list is sent in one call.
            WeChatSellGameProc.WeChatSubmitSellGame(out _out, data, AppInterface_P);
            string jsonparam = JsonConvert.SerializeObject(_out);

        }

        /// <summary>
        /// 提交售卡抽奖
        /// </summary>
        public void WeChatSubmitMySaleGameTest()
        {
            // Submits the caller's own draw for bill 7 at store 2.
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_04";


            var data = new WeChatSubmitSaleGameInfo
            {
                billId = 7,
                storeId = 2
            };

            // Condition before identity.
            WeChatSellGameProc.WeChatSubmitMySaleGame(out _out, data, AppInterface_P);
            string jsonparam = JsonConvert.SerializeObject(_out);

        }

        /// <summary>
        /// 读取分享链接领取记录
        /// </summary>
        public void WeChatGetMemGameRecodTest()
        {
            // Reads claim records of a shared link with id 7.
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_04";

            // WeChatConditionOfId carries a single id; the same type selects an alliance company
            // and a reservation below.
            var data = new WeChatConditionOfId
            {
                id=7,
            };

            // Identity before condition for this WeChatGameProc call.
            WeChatGameProc.WeChatGetMemGameRecod(out _out, AppInterface_P, data);
            string jsonparam = JsonConvert.SerializeObject(_out);
        }

        /// <summary>
        /// 查询购买规则页面数据
        /// </summary>
        public void WeChatGetBuyCouponRuleListALLTest()
        {
            // Reads the full purchase rule list for store 2, sorted by sortField 3 with sortType 0
            // and bj 0.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_04";

            var data = new WeChatGetBuyRuleCondition
            {
                storeId = 2,
                sortField = 3,
                sortType = 0,
                bj = 0
            };

            // Condition before identity.
            WeChatBuyCouponPayProc.WeChatGetBuyCouponRuleListALL(out _out, data, AppInterface_P);
            string jsonparam = JsonConvert.SerializeObject(_out);
        }
        /// <summary>
        /// 商业联盟详情
        /// </summary>
        public void WeChatGetAllianceCompanyDetailTest()
        {
            // Reads one alliance company by id 1.
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_04";


            var data = new WeChatConditionOfId
            {
                id = 1
            };

            // Condition before identity.
            WeChatAllianceCompanyProc.WeChatGetAllianceCompanyDetail(out _out, data, AppInterface_P);
            string jsonparam = JsonConvert.SerializeObject(_out);
        }

        /// <summary>
        /// 优惠券统一下单接口（微信支付）
        /// </summary>
        public void WeChatSubmitBuyCouponUnifiedorderTest()
        {

            // Places a coupon order, as opposed to the package order of the first method: the same
            // WeChatPayUnifiedOrderCondition type goes to a different proc method.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_04";

            // Here totalMoney 100 is paired with couponMoney 50 for coupon 15 at store 28.
            WeChatPayUnifiedOrderCondition data = new WeChatPayUnifiedOrderCondition
            {
                couponId = 15,   //卡券设计的ID
                storeId = 28,    //店铺id
                billId = 2, //发卡单ID
                quantity = 1,    //购买数量,最低1张
                totalMoney = 100,  //支付的总金额
				couponMoney = 50 //优惠金额
			};

            // WeChatSubmitBuyCouponUnifiedorder, not the Package variant used at the top.
            WeChatBuyCouponPayProc.WeChatSubmitBuyCouponUnifiedorder(out _out, data, AppInterface_P);
            string jsonparam = JsonConvert.SerializeObject(_out);
        }

        /// <summary>
        /// 提码代金券统一下单接口（微信支付）
        /// </summary>
        public void WeChatSubmitBuyCodeCouponUnifiedorderTest()
        {

            // Places an order for a code coupon; the amounts are all 1.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_04";

            // Same condition type again, with couponId 3 and one unit.
            WeChatPayUnifiedOrderCondition data = new WeChatPayUnifiedOrderCondition
            {
                couponId = 3,   //卡券设计的ID
                storeId = 28,    //店铺id
				billId = 2, //发卡单ID
                quantity = 1,    //购买数量,最低1张
				totalMoney = 1,  //支付的总金额
				couponMoney = 1 //优惠金额
			};

            // Routed to the code-coupon order method.
            WeChatBuyCouponPayProc.WeChatSubmitBuyCodeCouponUnifiedorder(out _out, data, AppInterface_P);
            string jsonparam = JsonConvert.SerializeObject(_out);
        }

        /// <summary>
        /// 查询购买卡券规则详细
        /// </summary>
        public void WeChatGetBuyCouponRuleDetailNewTest()
        {

            // Reads the newer rule detail for a code coupon: coupon 100000014, store 4, bill 3.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_04";

            var data = new WeChatGetBuyRuleDetailCondition
            {
				//提码的券
                couponId = 100000014,
                storeId = 4,
                billId=3
			};

            // Condition before identity.
            WeChatBuyCouponPayProc.WeChatGetBuyCouponRuleDetailNew(out _out, data, AppInterface_P);
            string jsonparam = JsonConvert.SerializeObject(_out);
        }

        public void WeChatGetNavSwapImgTest()
        {
            // Reads the images of one navigation entry, id 100000001, at store 28.
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_04";

            var data = new WeChatNavSwapCon
            {
                id = 100000001,  //入口ID
                storeId = 28,    //店铺ID
			};

            // Condition before identity.
            WeChatNavagationProc.WeChatGetNavSwapImg(out _out, data, AppInterface_P);
            string jsonparam = JsonConvert.SerializeObject(_out);
        }

        /// <summary>
        /// 获取网页框架列菜单
        /// </summary>
        public void WeChatGetWebFrameChildsTest()
        {
            // Reads child menus under menu code "0101".
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_07";
            AppInterface_P.unionid = "test_user_08";

            WeChatGetWebFrame_P param = new WeChatGetWebFrame_P();
            // code is text, so its leading zero is kept.
            param.code = "0101"; //菜单代码传值

            // Condition before identity.
            WeChatWebFrameProc.WeChatGetWebFrameChilds(out _out, param, AppInterface_P);
            //序列化
            string json = JsonConvert.SerializeObject(_out);
        }

        //新会员信息及会员卡信息查询
       public void WeChatCheckWeChatVipInfoMCTest()
        {

            // Checks member and card info with publicid 9001; from here on most methods stop at
            // the call and serialize nothing.
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 9001;
            AppInterface_P.unionid = "test_user_14";
            AppInterface_P.openid = "test_user_14";

            // The request repeats the same unionid and openid that the identity object carries.
            WeChatCheckWeChatVipInfo_P data = new WeChatCheckWeChatVipInfo_P
            {
                unionid = "test_user_14"
                    ,
                openid = "test_user_14"
                    
            };

            // Calls the MC variant.
            WeChatVipInfoProc.WeChatCheckWeChatVipInfoMC(out _out, data, AppInterface_P);

         }
        //内购
        public void WeChatSubmitBuyGiftCardTest()
        {
            // Buys one gift card on bill 19.
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 9001;
            AppInterface_P.unionid = "test_user_04";
            AppInterface_P.openid = "test_user_15";

            // payAmount is in fen and faceAmount in yuan per the inline notes: face 11 yuan times
            // 100 gives the 1100 fen paid, and cardTotalMoney is also 11.
            WeChatPayGiftCardCondition data = new WeChatPayGiftCardCondition
            {
                billId = 19,
                cardTotalMoney = 11,
                payAmount=1100,//分
                faceAmount = 11,//元
                cardImgId = 1,
                cardType = 1,
                faceId = 1,
                quantity = 1,
                giveMoney = 0,
                myName = "测试",
                myPhone = "13800000001",
                myId = "110101200001010000",

            };

            // Condition before identity.
            WeChatBuyGiftCardProc.WeChatSubmitBuyGiftCard(out _out, data, AppInterface_P);


        }

        //提货礼品卡售卡测试
        public void MakeTKGiftCashCardsellTest()
        {
            // This and the next methods use TELVOTIXProc, which reports through a bool, an int
            // code, a result object and a message instead of CrmAppInterface.
            string msg_ef = string.Empty;
            int code_ef = -1;
            // The same number feeds both the order id text and the CardTypeID of the single sale
            // item.
            int faceVaule = 104;//面值
            // Read once so orderBillId and accountDate come from the same instant; separate reads
            // around midnight could give an id and an account date from different days.
            DateTime time = DateTime.Now;
            double base_Money = 0;
            // One card of the type above is requested.
            int quantity = 1;


              // Starts as null; the call assigns it through out.
              CRM_VIP_CONFIRMBUILDGIFTCASHCARD_R _out= null;
            // orderBillId is the prefix, the face value and a 14-digit stamp, for example face 104
            // gives KTHK_TEST_104_ followed by yyyyMMddHHmmss, so runs in different seconds get
            // different ids and two runs in the same second get the same one.
            CRM_VIP_PREPAREBUILDGIFTCASHCARD_P data = new CRM_VIP_PREPAREBUILDGIFTCASHCARD_P
            {
                storeCode = "YBDL01",
                orderBillId = "KTHK_TEST_" + faceVaule.ToString() + "_" + time.ToString("yyyyMMddHHmmss"),
                cashier = "",
                accountDate = time.ToString("yyyy-MM-dd"),
                billMoney = base_Money,
                discMoney = 0,
                Note = "联调测试,生成提货礼品卡,金额0",
                cashCardSellItems = new List<CRM_VIP_PREPAREBUILDGIFTCASHCARD_P_item>(),

            };

            // billMoney and Amount are both 0 here.
            data.cashCardSellItems.Add(new CRM_VIP_PREPAREBUILDGIFTCASHCARD_P_item
            {
                CardTypeID = faceVaule,
                Amount = base_Money,
                CardCount = quantity

            });
            
            // Returns a bool and fills code_ef, _out and msg_ef.
            bool test = TELVOTIXProc.BuildGiftCashCardsell(data, out code_ef, out _out,out msg_ef);

        }

       //提货礼品卡售卡测试
        public void BuildGiftCashCardsellTest()
        {
            // Same build as above with prefix KK_TEST_, cashier 888888 and 1 instead of 0 for
            // billMoney and Amount.
            string msg_ef = string.Empty;
            int code_ef = -1;
            int faceVaule = 104;//面值
            DateTime time = DateTime.Now;
            // base_Money sets both billMoney and the item Amount, so they stay equal.
            double base_Money = 1;
            int quantity = 1;


            // Assigned by the call through out.
            CRM_VIP_CONFIRMBUILDGIFTCASHCARD_R _out= null;
            // The order id follows the same pattern as above, prefix plus face value plus stamp.
            CRM_VIP_PREPAREBUILDGIFTCASHCARD_P data = new CRM_VIP_PREPAREBUILDGIFTCASHCARD_P
            {
                storeCode = "YBDL01",
                orderBillId = "KK_TEST_" + faceVaule.ToString() + "_" + time.ToString("yyyyMMddHHmmss"),
                cashier = "888888",
                accountDate = time.ToString("yyyy-MM-dd"),
                billMoney = base_Money,
                discMoney = 0,
                Note = "联调测试,生成礼品卡",
                cashCardSellItems = new List<CRM_VIP_PREPAREBUILDGIFTCASHCARD_P_item>(),

            };

            // One item: CardTypeID 104, Amount 1, one card.
            data.cashCardSellItems.Add(new CRM_VIP_PREPAREBUILDGIFTCASHCARD_P_item
            {
                CardTypeID = faceVaule,
                Amount = base_Money,
                CardCount = quantity

            });
            
           // Same call as the previous method with the changed request.
           bool test = TELVOTIXProc.BuildGiftCashCardsell(data, out code_ef, out _out,out msg_ef);

        }






        //转赠礼品卡

        public void TransferCashCardTest()

        {
             // Transfers a gift card between two members; the result comes back as a string plus a
             // message, with no typed object.
             string msg_tf=string.Empty;
            string out_param_string = string.Empty;
            // The inline notes give each field's role; procType 13 is the transfer and 14 the
            // timeout return.
            CRM_VIP_CASHCARDTRANSFER_P _in = new CRM_VIP_CASHCARDTRANSFER_P();
            _in.vipId = 102141044;   //转出会员Id
            _in.Type = 3;            //转做礼品卡
            _in.procType = 13;       //13.会员礼品卡转增,14.会员礼品卡转增确认超时退回
            _in.balance = 0.01;      //转增金额，小于等于原始工本费或者原始余额，不支持部分转出部分转增
            _in.billId = 3;          //试下单据
            _in.Note = "微信礼品卡转增-转增取消";//转出方的说明
            _in.storeId = 1;         //门店Id
            _in.transId = 4;         //收购礼品卡的会员Id

            // Returns a bool and fills out_param_string and msg_tf.
            bool test = TELVOTIXProc.TransferCashCard(_in, out out_param_string, out msg_tf);
        }


      //获取礼品卡列表
        public void GetGiftCashCardListTest()
        {
          // Reads the gift cards of three members in one call.
          string msg_ng = string.Empty;
          List<CRM_VIP_CASHCARDInfo> _out_List_ng = null;
          DateTime time_ng = System.DateTime.Now;
          // The member ids travel as a list of ints.
          List<int> idList = new List<int>();
          idList.Add(102138951); 
          idList.Add(102138954); 
          idList.Add(102141044); 
          // Fills _out_List_ng and msg_ng.
          bool test = TELVOTIXProc.GetGiftCashCardList(idList, out _out_List_ng, out msg_ng);


        }


        //售卡记录
        public void GetGiftCardSellRecordstTest()
        {
         // Reads card-sale records for two members over a date range.
         string msg_gs=string.Empty;
          List<CRM_VIP_GETCARDSELLInfo> _out_List_gs = null;
          DateTime time_gs = System.DateTime.Now;
          List<int> idList = new List<int>();
          idList.Add(102138951);
          idList.Add(102138954);
          string strBegin, strEnd;
          strEnd = string.Empty;
          // The start is one month before now as yyyy-MM-dd; AddMonths keeps the day when it can
          // and clamps it, so day 31 falls to the last day of a shorter month. strEnd is empty
          // text.
          strBegin = System.DateTime.Now.AddMonths(-1).ToString("yyyy-MM-dd");

          // Takes the ids, the start and end strings, and fills the record list and message.
          bool test = TELVOTIXProc.GetGiftCardSellRecords(idList, strBegin, strEnd, out _out_List_gs, out msg_gs);



        }

     //获取充值参数
       public void GetCashCardPayQrCodeTest()
        {

            // Reads the QR code parameters for recharging member 102138951.
            string TestMsg_ = string.Empty;
            
            CRM_VIP_GETCASHCARDPAYQRCODE_R _out = null;
            CRM_VIP_GETCASHCARDPAYQRCODE_P data = new CRM_VIP_GETCASHCARDPAYQRCODE_P
            {
                vipID = 102138951
            };  
            // Fills the typed result _out and the message.
            bool test = TELVOTIXProc.GetCashCardPayQrCode(data, out _out, out TestMsg_);

        }

        //获取消费退款参数
        public void GetCashCardRefundPayQrCodeTest()
        {

             // Same shape as the recharge QR above, for the refund QR of member 102138954.
             string TestMsg_ = string.Empty;

             CRM_VIP_GETCASHCARDREFUNDQRCODE_R _out = null;
            CRM_VIP_GETCASHCARDREFUNDQRCODE_P data = new CRM_VIP_GETCASHCARDREFUNDQRCODE_P
            {
                vipID = 102138954
            };
            // Fills the typed result _out and the message.
            bool test = TELVOTIXProc.GetCashCardRefundPayQrCode(data, out _out, out TestMsg_);

        }

        public void WeChatGetGiftCardRuleTest()
        {
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 9001;
            AppInterface_P.openid = "test_user_16";
            AppInterface_P.unionid = "test_user_16";
        }
        public void WeChatCheckOrderPayTest()
        {
            // Checks the payment state of one order.
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_01";
            AppInterface_P.unionid = "test_user_01";

            // code names the order; openid is also a field of the condition, separate from the
            // identity object's openid.
            WeChatPaySuccessCondition data = new WeChatPaySuccessCondition
            {
                 code=  "320517201117143435495729",
                   openid=""
            };
            // Condition before identity.
            WeChatBuyCouponPayProc.WeChatCheckOrderPay(out _out, data, AppInterface_P);
        }


        public void WeChatGetGiftCardOrderByTypeTest()
        {
            // Lists gift card orders by type.
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_03";

            // vaildType 0 with sortField 1 and sortType 0; the field name is spelled as the type
            // declares it.
            WeChatGetGiftCard data = new WeChatGetGiftCard
            {
                vaildType = 0,
                sortField = 1,
                sortType = 0,
            };

            // Condition before identity.
            WeChatBuyGiftCardProc.WeChatGetGiftCardOrderByType(out _out, data, AppInterface_P);
        }

        public void WeChatGetGiftByCentDetailTest()
        {
            // Reads the detail of gift 1 on bill 8.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_16";
            AppInterface_P.unionid = "test_user_16";

            WeChatGetGiftByCentDetail data = new WeChatGetGiftByCentDetail
            {
                billId = 8,
                giftId = 1,
            };

            // Condition before identity.
            WeChatGiftByCentProc.WeChatGetGiftByCentDetail(out _out, data, AppInterface_P);
        }


        public void WeChatGetVipOrFansInfoTest()

        {
            // Reads member or follower info from the identity alone.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_16";
            AppInterface_P.unionid = "test_user_16";
            // No condition object is passed.
            WeChatVipInfoProc.WeChatGetVipOrFansInfo(out _out, AppInterface_P);
        }

        public void WeChatGetReservationDetailTest()
        {
            // Reads reservation 17.
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_16";
            AppInterface_P.unionid = "test_user_16";

           

            var data = new WeChatConditionOfId
            {
                id = 17
            };
            // Condition before identity.
            WeChatReservationProc.WeChatGetReservationDetail(out _out, data, AppInterface_P);
        }

        public void WeChatGetReservationListTest()
        {
            // Lists reservations with publicid 9001.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 9001;
            AppInterface_P.openid = "test_user_09";
            AppInterface_P.unionid = "test_user_09";

           

            // WeChatConditionOfId2 adds timeorder to the id; here id 0 and timeorder 1.
            var data = new WeChatConditionOfId2
            {
                id = 0
                ,
                timeorder=1
              ,
               

            };
            // Calls the MC variant.
            WeChatReservationProc.WeChatGetReservationListMC(out _out, data, AppInterface_P);
        }

                //我的卡券详细
                public void WeChatGetCodeCouponDetailTest()
        {
            // Reads the detail of code coupon 5 on bill 34.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_16";
            AppInterface_P.unionid = "test_user_16";

            // billId 34 and id 5 match the billId and codeCouponId of the receive call below, so
            // the two methods cover one coupon.
            WeChatConditionOfFaceValue data = new WeChatConditionOfFaceValue
            {
                billId = 34,
                id = 5,
                faceValue=1,
                giftPackageFlag=1
            };
            // Condition before identity.
            WeChatCodeCouponProc.WeChatGetCodeCouponDetail(out _out, data, AppInterface_P);
        }



        public void WeChatReceiveCodeCouponTest()
        {
            // Receives one code coupon: coupon 5 from bill 34, face value 1, gift package flag 1.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_16";
            AppInterface_P.unionid = "test_user_16";

            WeChatSubmitCodeCouponData data = new WeChatSubmitCodeCouponData
            {
                billId = 34,
                codeCouponId = 5,
                faceValue = 1,
                quantity = 1,
                giftPackageFlag = 1
            };
            // Condition before identity.
            WeChatCodeCouponProc.WeChatReceiveCodeCoupon(out _out, data, AppInterface_P);
        }

        public void WeChatGetNewPromotionTest()
        {
            // Reads new promotions from the identity alone.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_17";
            AppInterface_P.unionid = "test_user_17";

            WeChatNewPromotionProc.WeChatGetNewPromotion(out _out, AppInterface_P);
        }

        public void WeChatGetBrandAttentionTest()
        {
            // Reads the caller's brand follows from the identity alone.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_17";
            AppInterface_P.unionid = "test_user_17";

            WeChatBrandProc.WeChatGetBrandAttention(out _out, AppInterface_P);
        }

        public void WeChatGetGiftByCentRuleTest()
        {
            // Reads points-gift rules with publicid 9001.
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 9001;
            AppInterface_P.openid = "test_user_18";
            AppInterface_P.unionid = "test_user_18";

            
            // storeid 1 and jfsx 2; per the inline note 0 would mean all stores.
            WeChatSeachGift data = new WeChatSeachGift
            {
                storeid = 1, //0 全部 
                jfsx = 2 //积分筛选 带qs的
            };


            // Calls the MC variant.
            WeChatGiftByCentProc.WeChatGetGiftByCentRuleMC(out _out, data, AppInterface_P);
        }
        public void WeChatGetZSGJInfo()
        {
            // Uses out_param instead of _out; the out rule is the same.
            CrmAppInterface out_param = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 9001;
            AppInterface_P.openid = "test_user_18";
            AppInterface_P.unionid = "test_user_18";
           
            // Fully qualified like the recharge item call above, so it binds to the class in
            // CRMAppServerProc.src.Crm.Server.
            CRMAppServerProc.src.Crm.Server.WeChatRechargeCardProc.WeChatGetZSGJInfo(out out_param, AppInterface_P);

        }
        public void WeChatGetCentExchangeRecord()
        {
            // Reads the caller's points exchange records.
            CrmAppInterface out_param = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 9001;
            AppInterface_P.openid = "test_user_18";
            AppInterface_P.unionid = "test_user_18";
            // Called through its full BravaLia.Crm.AppServer name, with no condition object.
            BravaLia.Crm.AppServer.WeChatCentExchangeRecordProc.WeChatGetCentExchangeRecord(out out_param, AppInterface_P);
        }
        public void WeChatSendVerifycodeTest(){
            // Sends a verification code to a mobile number.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();

            string openID = "test_user_19";
            string unionID = "test_user_19";
            // The request carries its own openid and unionid, which differ from the ones set on
            // AppInterface_P below; which pair is used is decided inside the proc.
            WeChatSendVerifyCode data = new WeChatSendVerifyCode
            {
                openid = "test_user_19_union"
                    ,unionid = "test_user_20_open"
                    , mobile = "13800000002"
            ,
                sendType=0
                ,vipNo= string.Empty
            };
            // Set after the request is built; the order does not matter because both objects are
            // only read by the call at the end.
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_19";
            AppInterface_P.unionid = "test_user_20";

            // Condition before identity.
            WeChatOpenCardProc.WeChatSendVerifycode(out _out, data, AppInterface_P);
        }
        public void WeChatOpenCardTest()
        {
            // Opens a new member card with ids built from the clock.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();

            //--【到微信那边直接设定参数即可】
            String openID = "test_openid_" + DateTime.Now.ToString("yyyyMMddHHmmsss");
            // Each DateTime.Now call reads the clock anew, so openID and unionID can carry
            // different stamps if a second boundary falls between them.
            String unionID = "test_unionid_" + DateTime.Now.ToString("yyyyMMddHHmmsss");
            //--【到微信那边直接设定参数即可】

            WeChatOpenCard data = new WeChatOpenCard
            {
                openid = openID,
                unionid = unionID,
                mobile = "1201111"+ DateTime.Now.ToString("mmss"),
                vipName = "测试22_" + DateTime.Now.ToString("mmss"),
                IDNumber = "110101199001010000",
                verifyCode = "0",
                storeId = 0,
                recommandId = 0,
                gender = 1,
                refereeMobile = "13800000004",
                birthDay ="2000-10-28"

            };
            // The identity reuses the same openID and unionID locals, so it always matches the
            // request built above.
            AppInterface_P.publicid = 9001;
            AppInterface_P.openid = openID;
            AppInterface_P.unionid = unionID;

            // The mobile in the request is 1201111 plus minutes and seconds, for example minute 05
            // second 09 gives 12011110509, eleven digits.
            WeChatOpenCardProc.WeChatOpenCard(out _out, data, AppInterface_P);
        }

        //匹配微信会员卡
        public void WeChatGetCardListByUserInfoTest()
        {
            // Looks up member cards by mobile number.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_07";
            AppInterface_P.unionid = "test_user_08";
            GetCardListByUserInfo_Param data = new GetCardListByUserInfo_Param
            {
                mobile = "13800000002"
            };

            // Condition before identity.
            WeChatBindCardProc.WeChatGetCardListByUserInfo(out _out, data, AppInterface_P);

            // The platform helper returns a string, and Replace then removes every CRLF pair so
            // the text is one line; a lone LF would stay.
            var aa = BravaLia.Crm.AppServer.CrmAppServerPlatform.Json_ToShortDateString(_out).Replace("\r\n", "");

        }

        //绑定微信会员卡
        public void WeChatBindCardTest()
        {

            // Binds card 8800000062 of vipType 101 with unionid "1".
            CrmAppInterface _out = new CrmAppInterface();

            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_21";
            AppInterface_P.unionid = "1";
            // verifyCode "0" and storeId 0 go with the card number and mobile.
            WeChatBindCard data = new WeChatBindCard
            {
                vipType = 101,
                vipNo = "8800000062",
                mobile = "13800000003",
                verifyCode = "0",
                storeId = 0
            };

            // Condition before identity.
            WeChatBindCardProc.WeChatBindCard(out _out, data, AppInterface_P);


        }

 
        public void WeChatGetVipCardInfoTest()
        {
            // Reads card info with a trailing integer of 1.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 9001;
            AppInterface_P.openid = "test_user_09";
            AppInterface_P.unionid = "test_user_09";
            
            // The third argument is an int; the next method calls the same proc with 6, and what
            // each value selects is decided inside WeChatGetVipCardInfo.
            WeChatVipInfoProc.WeChatGetVipCardInfo(out _out, AppInterface_P, 1);
        }

        public void WeChatGetVipAllCouponTest()
        {
            // Same proc as above with 6 as the last argument.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_03";
            WeChatVipInfoProc.WeChatGetVipCardInfo(out _out, AppInterface_P, 6);
        }
        /// <summary>
        /// Builds both the identity and the request by parsing one JSON message, rather than
        /// setting properties.
        /// </summary>
        public void WeChatServerUpdateMemberInfoTest() {
      
            #region MyRegion

            // The JSON has ver, sign, data, openid, unionid, publicId and timestamp at the top,
            // and data holds the member fields with methods and infos arrays.
            string json = "{\"ver\": \"1.0\", \t\"sign\": \"41531E2248A63D31089A16CD73A3EF69\", \t\"data\": { \"idNumber\": \"110101200701010000\",\"gender\":1,\"ownBirthday\": \"2020-03-10\", \t\t\"wedday\": \"2020-03-10\", \t\t\"childday\": \"2020-03-10\", \t\t\"carNumber\": \"\", \t\t\"regionId\": 0, \t\t\"addr\": \"\", \t\t\"email\": \"\", \t\t\"educateId\": 0, \t\t\"incomeId\": 0, \t\t\"methods\": [{ \t\t\t\"methodId\": 64, \t\t\t\"methodName\": \"短信\" \t\t}, { \t\t\t\"methodId\": 65, \t\t\t\"methodName\": \"电话\" \t\t}, { \t\t\t\"methodId\": 66, \t\t\t\"methodName\": \"电子邮件\" \t\t}], \t\t\"infos\": [{ \t\t\t\"wantId\": 60, \t\t\t\"wantName\": \"品牌打折\" \t\t}, { \t\t\t\"wantId\": 61, \t\t\t\"wantName\": \"会员优惠\" \t\t}, { \t\t\t\"wantId\": 62, \t\t\t\"wantName\": \"新品推广\" \t\t}, { \t\t\t\"wantId\": 63, \t\t\t\"wantName\": \"其他\" \t\t}] \t}, \t\"openid\": \"test_user_03\", \t\"unionid\": \"test_user_04\", \t\"publicId\": 1, \t\"timestamp\": 1583824737 }";
            CrmAppInterface _out = new CrmAppInterface();


            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            // The parsed object replaces the one created above. Json.NET matches names
            // case-insensitively by default, so "publicId" fills publicid.
            AppInterface_P = JsonConvert.DeserializeObject<AppHtml5Interface>(json);


            WeChatUpdateMemberInfo data = new WeChatUpdateMemberInfo();
            // If data is typed as object, Json.NET stores a JObject whose ToString gives JSON
            // text, which is parsed again into WeChatUpdateMemberInfo; the instance created above
            // is discarded.
            data=JsonConvert.DeserializeObject<WeChatUpdateMemberInfo>(AppInterface_P.data.ToString());

            // Condition before identity.
            WeChatVipInfoProc.WeChatUpdateMemberInfo(out _out, data, AppInterface_P);
            #endregion

        }

        //领取代金券-约定金额
        public void WeChatSubmitCouponByCentTest()
        {
            // Claims coupons for points from a list of items.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_22";
            AppInterface_P.unionid = "test_user_23";

            // Each item names a bill and a point count; one item here, bill 5 with point 1.
            List<WeChatSubmitCouponByCent> items = new List<WeChatSubmitCouponByCent>();
            items.Add(new WeChatSubmitCouponByCent
            {
                billId = 5,
                point = 1

            });

            // The list goes in as itemSub, so several bills could be claimed in one call.
            WeChatSubmitCouponByCentCon data = new WeChatSubmitCouponByCentCon
            {
                itemSub = items
            };

            // Condition before identity.
            WeChatCouponByCentProc.WeChatSubmitCouponByCent(out _out, data, AppInterface_P);
        }
        //领取礼品-约定金额
        public void WeChatSubmitGiftByCentTest()

        {
            // Claims one gift, giftId 1 from bill 2 at store 1.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_22";
            AppInterface_P.unionid = "test_user_23";

            WeChatSubmitGiftByCentMC data = new WeChatSubmitGiftByCentMC
            {
                 giftId=1,
                  giftNumber=1,
                   billId=2,
                   storeId=1
            };
            // Calls the MC variant with condition before identity.
            WeChatGiftByCentProc.WeChatSubmitGiftByCentMC(out _out, data, AppInterface_P);
        }
        //获取可使用代金券
        public void WeChatGetCouponBillCenterTest()
        {
            // Reads usable coupons with storeId -1.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_04";

            WeChatRecieveCon data = new WeChatRecieveCon
            {
                storeId = -1
            };
            // Identity before condition for this proc.
            WeChatReceiveCouponProc.WeChatGetCouponBillCenter(out _out, AppInterface_P, data);
        }

        //获取指定的代金券规则
        public void WeChatGetCouponByCentRuleTest()
        {
            // Reads coupon rules using the identity.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_03";

            WeChatRecieveCon data = new WeChatRecieveCon
            {
                storeId = 28
            };

            // The proc takes only the out result and the identity.
            WeChatCouponByCentProc.WeChatGetCouponByCentRule(out _out, AppInterface_P);
        }

        //代客购电子小票
        public void WeChatGetVipSaleBillTest()
        {
            // Reads the electronic receipts for one month.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_24";
            AppInterface_P.unionid = "test_user_24";


            WeChatConditionOfYearMonth data = new WeChatConditionOfYearMonth
            {
                yearmonth = "202002"
            };

            // Condition before identity.
            WeChatVipSaleBillProc.WeChatGetVipSaleBill(out _out, data, AppInterface_P);
        }

        //储值消费记录
        public void WeChatGetVipCrmCentChangeListTest()
        {
            // Reads stored-value spending records with both date bounds given as empty text.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
             AppInterface_P.unionid = "test_user_03";
            WeChatGetVipCrmCentChangeList_P data = new WeChatGetVipCrmCentChangeList_P {
                dateBegin = string.Empty,
                dateEnd = string.Empty
            };
            // Condition before identity.
            WeChatVipCentChangeProc.WeChatGetVipCrmCentChangeList(out _out, data, AppInterface_P);
        }

        //计衣记录详情
        public void WeChatGetSaleDetailTest()
        {
            // Reads sale details with months 1 and saleBillId 0.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "20200205000008_wxcesvip_openid";
             AppInterface_P.unionid = "20200205000008_wxcesvip_unionid";

            WeChatConditionMonth data = new WeChatConditionMonth
            {
                months = 1,
                saleBillId = 0
            };
            // Condition before identity.
            WeChatVipSaleBillProc.WeChatGetSaleDetail(out _out, data, AppInterface_P);
        }

        //我的卡券二维码
        public void WeChatGetCodeCouponQrCodeTest()
        {
            // Reads the QR code of one coupon.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "20200205000008_wxcesvip_openid";
             AppInterface_P.unionid = "20200205000008_wxcesvip_unionid";

            // code is text, so the leading zeros of 00002687 are kept.
            WeChatGetCodeCouponQrCodeCon data = new WeChatGetCodeCouponQrCodeCon
            {
                code="00002687"
            };
            // Condition before identity.
            WeChatCodeCouponProc.WeChatGetCodeCouponQrCode(out _out, data, AppInterface_P);
        }

        //门店信息
        public void WeChatGetStoreInfoTest()
        {
            // Reads store info for cityId -1.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_03";

            WeChatGetStoreList data = new WeChatGetStoreList
            {
                cityId = -1
            };
            // Condition before identity.
            WeChatStoreInfoProc.WeChatGetStoreInfo(out _out, data, AppInterface_P);
        }

        public void WeChatGetStoreInfoTestMC()
        {
            // Same request as above sent to the MC variant; the inline note reads -1 as all
            // cities.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_18";
            AppInterface_P.unionid = "test_user_18";
            WeChatGetStoreList data = new WeChatGetStoreList
            {
                cityId = -1   //全部城市
            };
            // Calls WeChatGetStoreInfoMC with condition before identity.
            WeChatStoreInfoProc.WeChatGetStoreInfoMC(out _out, data, AppInterface_P);
        }

        //签到
        public void WeChatSubmitVipSignTest()
        {
            // Signs the caller in with publicid 9001.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 9001;
            AppInterface_P.openid = "test_user_25";
            AppInterface_P.unionid = "test_user_09";

            // Only the identity is passed.
            WeChatVipSignInfoProc.WeChatSubmitVipSignMC(out _out, AppInterface_P);
        }

        public void WeChatGetTryMyLuckRuleTest()
        {
            // Reads the lucky draw rule for typeId 3.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_03";

            var data = new WeChatSubmitLuckType
            {
                typeId = 3
            };
            // Condition before identity.
            WeChatGameProc.WeChatGetTryMyLuckRule(out _out, data, AppInterface_P);
        }
      

        public void WeChatSubmitTryMyLuckTest()
        {
            // Plays a lucky draw of typeId 1 on bill 6.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 9001;
            AppInterface_P.openid = "test_user_13";
            AppInterface_P.unionid = "test_user_04";

            var data = new WeChatSubmitLuckInfo
            {
                typeId = 1
                , billId = 6
            };

            // Condition before identity.
            WeChatGameProc.WeChatSubmitTryMyLuck(out _out, data, AppInterface_P);
        }

        public void WeChatGetMyReservationsTest()
        {
            // Lists the caller's own reservations.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_03";

          
            // Only the identity is passed.
            WeChatReservationProc.WeChatGetMyReservations(out _out, AppInterface_P);
        }
        public void WeChatSubmitMyCarNumberTest()
        {
            // Saves a car plate number for the caller.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_26";
            AppInterface_P.unionid = "test_user_27";



            var data = new WeChatUpdateMyCarInfo
            {
                carNumber="京A12311"
            };
            // Condition before identity.
            WeChatMyCarProc.WeChatSubmitMyCarNumber(out _out, data, AppInterface_P);

        }



        public void WeChatGetComplaintsTest()
        {
            // Reads the caller's complaints.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_04";

            // Only the identity is passed.
            WeChatComplaintsProc.WeChatGetComplaints(out _out, AppInterface_P);
            // Same one-line conversion as in the card list method above.
            var aa = BravaLia.Crm.AppServer.CrmAppServerPlatform.Json_ToShortDateString(_out).Replace("\r\n", "");
        }

        public void WeChatSubmitComplaintsTest()
        {
            // Submits a new complaint.
            CrmAppInterface _out = new CrmAppInterface();
            AppHtml5Interface AppInterface_P = new AppHtml5Interface();
            AppInterface_P.publicid = 1;
            AppInterface_P.openid = "test_user_03";
            AppInterface_P.unionid = "test_user_04";

            WeChatSubmitComplaint data = new WeChatSubmitComplaint();
            data.typeId = 1;
            data.storeId = 0;
            data.name = string.Empty;
            data.content = "投诉内容录入测试！";
            data.mobile = "13800000005";
            // HH gives a 24-hour clock, so an afternoon time keeps its hour, for example 15 rather
            // than 03.
            data.octime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Both entries are the same relative path.
            data.imglist = new string[] { "/complaints/3132424242424TSJY13.peng", "/complaints/3132424242424TSJY13.peng" };
            // Serialized before the call, so jsonparam shows the request as sent, unlike the order
            // tests above that serialize after.
            string jsonparam = JsonConvert.SerializeObject(data);
            // Condition before identity.
            WeChatComplaintsProc.WeChatSubmitComplaints(out _out, data, AppInterface_P);
            // The result is turned into one-line text as in the other complaint and card methods.
            var aa = BravaLia.Crm.AppServer.CrmAppServerPlatform.Json_ToShortDateString(_out).Replace("\r\n", "");
        }
    }
}
