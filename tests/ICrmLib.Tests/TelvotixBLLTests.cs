using System;
using System.Collections.Generic;
using System.Linq;
using ICrmLib.Model.CashCard;
using ICrmLib.Model.Cent;
using ICrmLib.Model.Coupon;
using ICrmLib.Model.CouponCode;
using ICrmLib.Model.Park;
using ICrmLib.Model.vipCard;
using Xunit;

namespace ICrmLib.Tests
{
    public class CrmFixture : IDisposable
    {
        /// <summary>
        /// The port and prefix must match those that Start listens on below, and /crm/api is the
        /// path the client posts to.
        /// </summary>
        public const string Url = "http://127.0.0.1:8261/crm/api";
        public readonly StandIns.CrmStandIn Crm = new StandIns.CrmStandIn { Secret = "test-secret" };
        /// <summary>
        /// xUnit builds an IClassFixture once for the test class and disposes it after the last
        /// test, so one listener serves every test here.
        /// </summary>
        public CrmFixture() { Crm.Start("http://127.0.0.1:8261/"); }
        public void Dispose() { Crm.Dispose(); }
    }

    /// <summary>
    /// ICrmLib's jobs: the platform calls of the member services (ICrmBLL), through TelvotixBLL
    /// built as ICrmBLL builds it, against the CRM stand-in.
    /// </summary>
    public class TelvotixBLLTests : IClassFixture<CrmFixture>
    {
        private readonly CrmFixture _f;
        /// <summary>
        /// Static, so the numbering keeps going across the test instances that xUnit creates, one
        /// for each test.
        /// </summary>
        private static int _n;

        public TelvotixBLLTests(CrmFixture f) { _f = f; }

        /// <summary>
        /// A new client for each call; source, dest and m_authId ride in the query string of the
        /// base URL.
        /// </summary>
        private static TelvotixBLL Bll() =>
            new TelvotixBLL(CrmFixture.Url + "?source=Wechat&dest=KEY&m_authId=0", "test-secret");

        /// <summary>
        /// D4 pads the counter, so the first call gives "1390000" + "0001" = "13900000001", always
        /// 11 digits while fewer than 10000 mobiles are made.
        /// </summary>
        private static string NewMobile() => "1390000" + (++_n).ToString("D4");

        private CRM_VIP_REGISTER3_R Register(string mobile, string unionid = null)
        {
            CRM_VIP_REGISTER3_R res;
            string rMsg;
            Assert.True(Bll().Submit_TELVOTIX_CRM_VIP_REGISTER3(new CRM_VIP_REGISTER3_P
            {
                mobile = mobile, vipName = "张三", storecode = "01", vipfromId = 1, unionid = unionid, plateNo = "沪A12345", publicId = 1
            }, out res, out rMsg), rMsg);
            return res;
        }

        [Fact]
        public void MemberCardLookup()
        {
            string mobile = NewMobile(), unionid = "u-" + mobile;
            var reg = Register(mobile, unionid);

            CRM_VIPCARD card;
            string rMsg;
            // condType 5 is given the unionid here, and condType 3 below is given the mobile; both
            // must find the member just registered.
            Assert.True(Bll().Get_TELVOTIX_CRM_VIP_CARDInfo(new CRM_VIP_GETVIPCARD_P { condType = 5, condValue = unionid }, out card, out rMsg), rMsg);
            Assert.Equal(reg.vipId, card.vipId);
            Assert.Equal("张三", card.vipName);
            Assert.Equal(mobile, card.mobile);
            Assert.Equal("普通卡", card.vipCardTypeName);
            Assert.Equal(3, card.TypeList.Count);
            // Each entry of Received pairs the op name (Key) with the data object of that request
            // (Value).
            var last = _f.Crm.Received.Last();
            Assert.Equal("TELVOTIX.CRM.VIP.GETVIPCARD", last.Key);
            Assert.Equal(unionid, (string)last.Value["condValue"]);

            CRM_VIPCARD[] cards;
            Assert.True(Bll().Get_TELVOTIX_CRM_VIP_CARDList(new CRM_VIP_GETVIPCARD_P { condType = 3, condValue = mobile }, out cards, out rMsg), rMsg);
            Assert.Equal(reg.vipCode, Assert.Single(cards).vipCode);
        }

        [Fact]
        public void RegistrationAndBinding()
        {
            string mobile = NewMobile(), unionid = "u-" + mobile;
            CRM_VIP_REGISTER3_R reg;
            string rMsg;
            Assert.True(Bll().Submit_TELVOTIX_CRM_VIP_ZCFREGISTER3(new CRM_VIP_ZCFREGISTER3_P
            {
                mobile = mobile, vipName = "李四", storecode = "01", vipfromId = 2, xxfs = "1", idcard_type = 2, eName = "LI SI"
            }, out reg, out rMsg), rMsg);
            Assert.True(reg.vipId > 0);
            Assert.StartsWith("V", reg.vipCode);
            // Checks that the English name set on the ZCFREGISTER3 parameter reaches the request
            // data.
            Assert.Equal("LI SI", (string)_f.Crm.Received.Last().Value["eName"]);

            // the same mobile cannot register twice
            Assert.False(Bll().Submit_TELVOTIX_CRM_VIP_REGISTER3(new CRM_VIP_REGISTER3_P { mobile = mobile, vipName = "x" }, out _, out rMsg));
            Assert.Equal("该手机号已注册会员", rMsg);

            CRM_VIP_BINGDCARD2_R bind;
            Assert.True(Bll().Submit_TELVOTIX_CRM_VIP_BINGDCARD2(new CRM_VIP_BINGDCARD2_P { mobile = mobile, unionId = unionid, plateNo = "京B88888" }, out bind, out rMsg), rMsg);
            Assert.Equal(reg.vipId, bind.vipId);

            CRM_VIP_CARITEM_R cars;
            Assert.True(Bll().Get_TELVOTIX_CRM_VIP_GETVIPCARNO(new CRM_VIP_INFO_P { unionid = unionid }, out cars, out rMsg), rMsg);
            Assert.Equal("京B88888", Assert.Single(cars.carNoInfos).carNo);

            Assert.True(Bll().SubTELVOTIX_CRM_VIP_CANCELBINGDCARD2(new CRM_VIP_CANCLEBIND_P { mobile = mobile, unionId = unionid }, out _, out rMsg), rMsg);
            // Once the binding is cancelled, the unionid no longer finds the card.
            Assert.False(Bll().Get_TELVOTIX_CRM_VIP_CARDInfo(new CRM_VIP_GETVIPCARD_P { condType = 5, condValue = unionid }, out _, out rMsg));
        }

        [Fact]
        public void PointsUpdateAndRecords()
        {
            var reg = Register(NewMobile());
            string rMsg;
            Assert.True(Bll().Submit_TELVOTIX_CRM_VIP_UPDATECENT(new CRM_VIP_UPDATECENTMSD_P
            {
                vipId = reg.vipId, updateCent = 100, updateType = 1, storecode = "01", billId = "B1", brief = "签到",
                updateCentList = new List<UpdateCentType> { new UpdateCentType { pointType = 3, updateCent = 100 } }
            }, out _, out rMsg), rMsg);
            // The nested updateCentList must go out with pointType intact.
            Assert.Equal(3, (int)_f.Crm.Received.Last().Value["updateCentList"][0]["pointType"]);

            CRM_VIP_CALCRSALEBILLCENT_WEB_R sale;
            Assert.True(Bll().Submit_TELVOTIX_CRM_VIP_CALCRSALEBILLCENT_WEB(new CRM_VIP_CALCRSALEBILLCENT_WEB_P
            {
                VipId = reg.vipId, MerchantCode = "M01", MerchantName = "一楼咖啡", Amount = 250.5, BillserialNumber = "S1", StoreCode = "01"
            }, out sale, out rMsg), rMsg);
            // The test expects the amount 250.5 to earn 250 points.
            Assert.Equal(250, sale.GainCent);
            // The valid points sum the two gains: 100 from the sign-in update above plus 250 from
            // this sale gives 350.
            Assert.Equal(350, sale.ValidCent);

            CRM_VIP_CENTRECORD_R rec;
            Assert.True(Bll().Get_TELVOTIX_CRM_VIP_GETCENTRECORD(new CRM_VIP_CENTRECORD_P { vipId = reg.vipId }, out rec, out rMsg), rMsg);
            // Point records come back oldest first, one for each change; socre is the field name
            // as the model has it.
            Assert.Equal(new[] { 100.0, 250.0 }, rec.VipScoreItems.Select(i => i.socre));
            Assert.Equal("签到", rec.VipScoreItems[0].brief);

            Assert.False(Bll().Submit_TELVOTIX_CRM_VIP_UPDATECENT(new CRM_VIP_UPDATECENT_P { vipId = reg.vipId, updateCent = -1000 }, out _, out rMsg));
            Assert.Equal("积分不足", rMsg);
        }

        [Fact]
        public void CouponsAndCouponCodes()
        {
            var reg = Register(NewMobile());
            string rMsg;
            Assert.True(Bll().Submit_TELVOTIX_CRM_VIP_UPDATECOUPON(new CRM_VIP_UPDATECOUPON_P
            {
                orderno = "O1", vipId = reg.vipId, couponType = 7, couponMoney = 20, couponEndTime = "2099-01-01", storecode = "01"
            }, out _, out rMsg), rMsg);
            CRM_VIP_GETCOUPON2_R coupons;
            Assert.True(Bll().Get_TELVOTIX_CRM_VIP_GETCOUPON2(new CRM_VIP_GETCOUPON2_P { condType = 1, condValue = reg.vipId.ToString() }, out coupons, out rMsg), rMsg);
            var c = Assert.Single(coupons.vipCardCoupons);
            Assert.Equal(20, c.balance);
            Assert.Equal(7, c.couponType);
            Assert.Equal(1, c.isexpired);

            List<CRM_VIP_SAVECODECOOUPON> made;
            Assert.True(Bll().Submit_TELVOTIX_CRM_VIP_SAVECODECOOUPON(new CRM_VIP_SAVECODECOOUPON_P
            {
                vipid = reg.vipId, orderno = "O2", storecode = "01",
                codecouponlist = new List<CRM_VIP_SAVECODECOOUPONItem_P> { new CRM_VIP_SAVECODECOOUPONItem_P { codeCouponId = 5, balance = 10, offerQuantity = 2, useBeginDate = "2020-01-01", useEndDate = "2099-01-01" } }
            }, out made, out rMsg), rMsg);
            // offerQuantity 2 makes two coupon codes from the one item.
            Assert.Equal(2, made.Count);

            var p = new CRM_VIP_INVALIDATECOUPONCODE_P { vipId = reg.vipId };
            p.codeCouponList.Add(new ICrmLib.Model.CouponCode.CodeCouponListInfo { couponCode = made[0].code });
            Assert.True(Bll().Submit_TELVOTIX_CRM_VIP_INVALIDATECOUPONCODE(p, out _, out rMsg), rMsg);

            CRM_VIP_GETCOUPONCODE2_R codes;
            Assert.True(Bll().Get_TELVOTIX_CRM_VIP_GETCOUPONCODE2(new CRM_VIP_GETCOUPONCODE2_P { vipId = reg.vipId }, out codes, out rMsg), rMsg);
            // After the first code is invalidated, its status reads 3 and the untouched second
            // code reads 1, in the order the codes were made.
            Assert.Equal(new[] { 3, 1 }, codes.vipCouponCodes.Select(x => x.status));
            // The untouched code keeps the balance 10 given in the item.
            Assert.Equal(10, codes.vipCouponCodes[1].amount);

            Assert.False(Bll().Submit_TELVOTIX_CRM_VIP_INVALIDATECOUPONCODE(p, out _, out rMsg));
            // Invalidating the same code a second time fails, and the message names the code.
            Assert.Equal("券码不可用:" + made[0].code, rMsg);
        }

        [Fact]
        public void CashCardAndMemberPay()
        {
            var reg = Register(NewMobile());
            string rMsg;
            CRM_VIP_CZKRETURNINFO_R pay;
            Assert.True(Bll().Submit_TELVOTIX_CRM_VIP_SAVEMONEYTOACCOUNT(new CRM_VIP_CZKRechargeInfo_P
            {
                vipId = reg.vipId, cashMoney = 200, cashierCode = "000", billId = 9, accountDate = "2024-01-01", storeCode = "01", posId = "888888", orderNo = "wx01"
            }, out pay, out rMsg), rMsg);
            // A recharge of 200 on a new member leaves a balance of 200 and a server bill id.
            Assert.Equal(200, pay.balance);
            Assert.True(pay.serverBillid > 0);

            CRM_VIP_CARDINFO_R card;
            Assert.True(Bll().Submit_TELVOTIX_CRM_VIP_GETCASHCARD(new CRM_VIP_CZKINFO_P { condType = 2, condValue = reg.vipCode, storeCode = "01" }, out card, out rMsg), rMsg);
            // condType 2 is given the vipCode, and the cash card shows the 200 recharged.
            Assert.Equal(200, card.OpeningBalance);

            CRM_VIP_PAYRECORD_R rec;
            Assert.True(Bll().Submit_TELVOTIX_CRM_VIP_GETVIPSAVEMONEYRECORD(new CRM_VIP_GETVIPPAYRECORD_P { vipId = reg.vipId, year = "" }, out rec, out rMsg), rMsg);
            // The one recharge appears as a single record whose creditMoney is the string "200".
            Assert.Equal("200", Assert.Single(rec.CashProcItems).creditMoney);

            CRM_VIP_MEMBERPAYRETURN_R rules;
            Assert.True(Bll().GetTELVOTIX_CRM_VIP_GETMEMBERPAYMENTINFO(new CRM_VIP_MEMBERPAY_P { VipType = 1 }, out rules, out rMsg), rMsg);
            Assert.Equal(1, Assert.Single(rules.MemberPayRuleInfoList).vipType);

            Assert.True(Bll().SubmitTELVOTIX_CRM_VIP_PAYMEMBERSHIP(new CRM_VIP_MEMBERPAYINFO_P { vipId = reg.vipId, payType = 1 }, out _, out rMsg), rMsg);
            CRM_VIPCARD vip;
            Assert.True(Bll().Get_TELVOTIX_CRM_VIP_CARDInfo(new CRM_VIP_GETVIPCARD_P { condType = 1, condValue = reg.vipId.ToString() }, out vip, out rMsg), rMsg);
            // After the membership is paid, the card shows the member as premium, and the test
            // expects the stored-value balance to stay at 200.
            Assert.Equal(1, vip.isPremium);
            Assert.Equal(200, vip.balance);
        }

        [Fact]
        public void ParkingTime()
        {
            var reg = Register(NewMobile());
            string rMsg;
            // Gives the member 300 points so that points can buy parking time.
            Assert.True(Bll().Submit_TELVOTIX_CRM_VIP_UPDATECENT(new CRM_VIP_UPDATECENT_P { vipId = reg.vipId, updateCent = 300 }, out _, out rMsg), rMsg);

            var q = new CRM_VIP_GETPARKTIMEINFO_P { condType = 1, condValue = reg.vipId.ToString(), publicId = 1, storeCode = "01" };
            CRM_VIP_GETPARKTIMEINFO_R info;
            Assert.True(Bll().SubmitTELVOTIX_CRM_VIP_GETPARKTIMEINFO(q, out info, out rMsg), rMsg);
            // A fresh member has 2 free hours, and 300 points buy 3 hours, which works out to 100
            // points an hour.
            Assert.Equal(2, info.freeParkTimeInfo.surplusHours);
            Assert.Equal(3, info.pointParkTimeInfo.canDeduParkTime);

            GET_VIP_PARKTIMEPROC_R proc;
            Assert.True(Bll().SubmitTELVOTIX_CRM_VIP_PARKTIMEPROC(new GET_VIP_PARKTIMEPROC_P
            {
                vipId = reg.vipId, orderNo = "bfwx_park1", freeParkTime = 1, pointParkTime = 2, publicId = 1, storeCode = "01"
            }, out proc, out rMsg), rMsg);
            Assert.True(proc.crmBillId > 0);
            Assert.True(Bll().SubmitTELVOTIX_CRM_VIP_GETPARKTIMEINFO(q, out info, out rMsg), rMsg);
            // Free hours drop from 2 to 1, and points from 300 to 100, since 2 hours at 100 points
            // each cost 200.
            Assert.Equal(1, info.freeParkTimeInfo.surplusHours);
            Assert.Equal(100, info.pointParkTimeInfo.validPoint);

            Assert.True(Bll().SubmitTELVOTIX_CRM_PARK_CANCELPAYPROC(new GET_PARK_CANCELPAYPROC_P { orderNo = "bfwx_park1", cancelType = 1 }, out _, out rMsg), rMsg);
            Assert.True(Bll().SubmitTELVOTIX_CRM_VIP_GETPARKTIMEINFO(q, out info, out rMsg), rMsg);
            // Cancelling the payment gives back both the 200 points and the free hour.
            Assert.Equal(300, info.pointParkTimeInfo.validPoint);
            Assert.Equal(2, info.freeParkTimeInfo.surplusHours);
        }

        [Fact]
        public void ErrorAnswers()
        {
            CRM_VIPCARD card;
            string rMsg;
            // the answer ICrmBLL.GetVipCardInfo turns into an empty card
            Assert.False(Bll().Get_TELVOTIX_CRM_VIP_CARDInfo(new CRM_VIP_GETVIPCARD_P { condType = 3, condValue = "19999999999" }, out card, out rMsg));
            Assert.Null(card);
            Assert.Equal("未找到该会员", rMsg);

            // no server at all
            Assert.False(new TelvotixBLL("http://127.0.0.1:8269/none", "test-secret").Get_TELVOTIX_CRM_VIP_CARDInfo(new CRM_VIP_GETVIPCARD_P { condType = 3, condValue = "1" }, out card, out rMsg));
            Assert.False(string.IsNullOrEmpty(rMsg));
        }
    }
}
