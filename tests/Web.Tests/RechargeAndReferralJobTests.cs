/*
 * Every test first makes a member with Member, which registers at the CRM and links the unionid
 * (the openid plus "u") to the returned vipId. The recharge test creates the order and checks,
 * through the WeChat Pay order query on port 8241, that 100 yuan was asked as 10000 fen. It then
 * posts the success notice and reads the card balance from the CRM. The other tests seed a paid
 * card, a referral rule or reservation rows, and check both the answer and the rows written.
 */
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static WebTests;

// A stored-value recharge paid by WeChat Pay
// (WeChat.SubmitReCharge, notification to WeChatPay.ashx, VIP.SAVEMONEYTOACCOUNT at the CRM) and
// the referral code (WeChat.getNewCodeRuleList -> WeChat.submitGetNewCodeRecord), and the reservations
// (WeChat.getReservationListMC, WeChat.getReservationStatus, WeChat.subscribeReservation).
public class RechargeAndReferralJobTests
{
    static string Body(object data, string oid) => Envelope(data, openid: oid, unionid: oid + "u");

    /// <summary>
    /// Registers with a random mobile so that each run gets a new member. It replaces any earlier
    /// link of the same unionid, then returns the new vipId.
    /// </summary>
    static int Member(string oid)
    {
        int vipId = (int)Crm("VIP.REGISTER3", new { mobile = "13992" + new Random().Next(100000, 999999), vipName = "会员" + oid, unionid = oid + "u" })["data"]["vipId"];
        Sql("delete from WX_HYKHYXX where UNIONID='" + oid + "u'; insert into WX_HYKHYXX(UNIONID,HYID) values('" + oid + "u'," + vipId + ")");
        return vipId;
    }

    [Fact]
    public void Recharge_PaidByWeChatPay_IsCreditedAtCrm()
    {
        int vipId = Member("oSlp992001");
        // Item 1 of rule 992001 asks 100 (ZFJE) for a recharge of 110 (CZJE). Bill 992001, active
        // at store 1 from yesterday to tomorrow, points to that rule.
        Sql("delete from WX_CZZHDYD where JLBH=992001; delete from WX_CZZHGZD where GZID=992001; delete from WX_CZZHGZDITEM where GZID=992001; delete from MOBILE_LPZDEF_YHQ where LBID=992001;" +
            "insert into WX_CZZHDYD(JLBH,GZID,KSRQ,JSRQ,STATUS,MDID) values(992001,992001,now()-interval 1 day,now()+interval 1 day,2,1);" +
            "insert into WX_CZZHGZD(GZID,GZMC,XZJE) values(992001,'充值规则',0); insert into MOBILE_LPZDEF_YHQ(LBID,LBMC) values(992001,'充值礼包');" +
            "insert into WX_CZZHGZDITEM(GZID,INX,CZJE,LBID,ZFJE,CZMC,XZSL,XZSL_DAY,XZSL_HY,XZSL_HY_DAY) values(992001,1,110,992001,100,'充100得110',0,0,0,0)");

        // billid, ruleid and inx name the seeded bill, rule and item line. PayMoney 100 is what
        // WeChat Pay collects, and RechargeMoney 110 is what the card is to get.
        JObject r = PostWx("WeChat.SubmitReCharge", Body(new { VipId = vipId, RechargeMoney = 110, PayMoney = 100, billid = 992001, giftid = 0, ruleid = 992001, inx = 1 }, "oSlp992001"));
        Assert.Equal(0, (int)r["apiStatus"]);
        string code = (string)r["data"]["code"];
        string q = Http.PostAsync("http://127.0.0.1:8241/pay/orderquery", new StringContent(CouponPurchaseJobTests.PayXml("appid", AppId, "mch_id", "1900000109", "nonce_str", "n992001", "out_trade_no", code))).Result.Content.ReadAsStringAsync().Result;
        // The CDATA wrappers are stripped, so the amount matches whether or not the query answer
        // wraps it.
        Assert.Contains("<total_fee>10000</total_fee>", q.Replace("<![CDATA[", "").Replace("]]>", ""));

        string notice = CouponPurchaseJobTests.PayXml("appid", AppId, "attach", "1", "bank_type", "CFT", "cash_fee", "10000", "fee_type", "CNY", "mch_id", "1900000109",
            "nonce_str", "n992002", "openid", "oSlp992001", "out_trade_no", code, "result_code", "SUCCESS", "return_code", "SUCCESS",
            "time_end", DateTime.Now.ToString("yyyyMMddHHmmss"), "total_fee", "10000", "trade_type", "JSAPI", "transaction_id", "4200992001" + DateTime.Now.ToString("HHmmssfff"));
        Assert.Contains("SUCCESS", Http.PostAsync(Base + "WeChatPay.ashx?m_authId=0", new StringContent(notice, Encoding.UTF8, "text/xml")).Result.Content.ReadAsStringAsync().Result);
        // An OpeningBalance of 110 shows the card is credited with RechargeMoney, not with the 100
        // paid.
        Assert.Equal(110.0, (double)Crm("VIP.GETCASHCARD", new { condType = 1, condValue = vipId.ToString() })["data"]["OpeningBalance"]);
    }

    // A paid member card of 99.90 yuan: its payment record holds the amount in fen, as the order sent to WeChat Pay.
    [Fact]
    public void PaidCard_FractionalPrice_PaymentRecordInFen()
    {
        Member("oSlp992011");
        JObject r = PostWx("WeChat.SubmitChargeVipUnifiedorder", Body(new { totalMoney = 99.9, payType = 1, giftId = 0 }, "oSlp992011"));
        Assert.Equal(0, (int)r["apiStatus"]);
        // 99.9 yuan times 100 gives 9990 fen, and the column is expected to read back with two
        // decimals.
        Assert.Equal("9990.00", Scalar("select JE from WX_PAYJL where CODE='" + (string)r["data"]["code"] + "'"));
    }

    [Fact]
    public void ReferralCode_FromRuleList_IsRecordedByNewVisitor()
    {
        int vipId = Member("oSlp992008");
        Sql("delete from MOBLIE_CARD_LXDYD where JLBH=992008; delete from MOBILE_CARD_LXGZDY where JLBH=992008; delete from MOBLE_CARD_LXHYMJL where UNIONID='oSlp992009u';" +
            "insert into MOBLIE_CARD_LXDYD(JLBH,STATUS,KSRQ,JSRQ,YHQID,MDID,SYJSRQ,BZ) values(992008,2,now()-interval 1 day,now()+interval 1 day,0,1,'2099-12-31','拉新');" +
            "insert into MOBILE_CARD_LXGZDY(JLBH,INX,GZRS,YHQJE,XZZS,JXMC,LBID,DHYLXXZRS) values(992008,1,1,10,100,'拉1人',0,0)");

        // The referrer oSlp992008 gets the code, and a different account, oSlp992009, submits it.
        // The record must link that visitor's unionid to the referrer's HYID and to the code,
        // joined with "|".
        string qrCode = (string)PostWx("WeChat.getNewCodeRuleList", Body(new { }, "oSlp992008"))["data"]["qrCode"];
        JObject r = PostWx("WeChat.submitGetNewCodeRecord", Body(new { newCode = qrCode }, "oSlp992009"));
        Assert.Equal(0, (int)r["apiStatus"]);
        Assert.Equal(vipId + "|" + qrCode, Scalar("select concat_ws('|',HYID,LXM) from MOBLE_CARD_LXHYMJL where UNIONID='oSlp992009u'"));
    }

    // The reservations of one category list only the caller's account's activities.
    [Fact]
    public void ReservationListOfCategory_OnlyTheAccountsActivities()
    {
        Member("oRes929201");
        Sql("delete from HDFLDEF where HDFLID=929201; delete from MOBILE_YDFWDEF where ID in (929201,929202);" +
            "insert into HDFLDEF(HDFLID,HDFLMC,BJ_TY) values(929201,'讲座',0);" +
            "insert into MOBILE_YDFWDEF(ID,MC,HDFLID,STATUS,KSRQ,JSRQ,PUBLICID) values" +
            "(929201,'本号讲座',929201,2,now(),now()+interval 9 day,1),(929202,'他号讲座',929201,2,now(),now()+interval 9 day,2)");

        JObject r = PostWx("WeChat.getReservationListMC", Body(new { id = 929201 }, "oRes929201"));
        Assert.Equal(0, (int)r["apiStatus"]);
        // Only activity 929201 of PUBLICID 1 is expected. Activity 929202 is in the same category
        // but under account 2.
        Assert.Equal(929201, (int)Assert.Single(r["data"]["reservationList"])["id"]);
    }

    // Two more persons where another booking already holds two of the three places: refused.
    [Fact]
    public void ReservationStatus_CountsBookedPersonsAgainstTheLimit()
    {
        Member("oRes929203");
        Sql("delete from MOBILE_YDFWDEF where ID=929203; delete from MOBILE_YDFWJL where ID=929203;" +
            "insert into MOBILE_YDFWDEF(ID,MC,STATUS,TYPE,XZRS,KJJF) values(929203,'亲子活动',2,1,3,0);" +
            "insert into MOBILE_YDFWJL(JLBH,ID,HYID,STATUS,BJ_CJ,CJRS,UNIONID) values(929203,929203,1,1,0,2,'oRes929204u')");

        // The limit XZRS is 3, and another unionid already holds CJRS 2, so 2 more would make 4
        // and are refused. The sum staying at 2 shows that no booking was written.
        JObject r = PostWx("WeChat.getReservationStatus", Body(new { id = 929203, number = 2, storeId = 1 }, "oRes929203"));
        Assert.Equal("1 预约人数已达上限", r["apiStatus"] + " " + r["info"]);
        Assert.Equal("2", Scalar("select sum(CJRS) from MOBILE_YDFWJL where ID=929203"));
    }

    // Following an activity records the member with it.
    [Fact]
    public void SubscribeReservation_RecordsTheMember()
    {
        int vipId = Member("oRes929207");
        Sql("delete from WX_YYHD_LOVE where ID=929207");

        // action confirm follows the activity. The row found by ID and the caller's unionid must
        // then carry the member's HYID.
        JObject r = PostWx("WeChat.subscribeReservation", Body(new { id = 929207, action = "confirm" }, "oRes929207"));
        Assert.Equal(0, (int)r["apiStatus"]);
        Assert.Equal(vipId.ToString(), Scalar("select HYID from WX_YYHD_LOVE where ID=929207 and UNIONID='oRes929207u'"));
    }
}
