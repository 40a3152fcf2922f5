/*
 * Writes rows straight into the database with Sql, then drives the running web service over HTTP
 * and checks its answers, its database rows and the member's CRM coupons. The package tests call
 * the helpers in order: Package writes one coupon package rule with its items and limits under a
 * single id, Member registers a CRM member and links it to an openid and a card number, and Order
 * places one package order for that openid. Payment then goes through GiftCardJobTests.Paid. Each
 * test uses its own ids and openids and deletes their old rows first, so reruns start from the
 * same rows.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static WebTests;

// Through HTTP after ./start.sh: card numbers of WeChat.openCardAPP, the day limits of a coupon
// package (WeChat.submitBuyCodeCouponPackageUnifiedorder) and the refund of a package whose coupons end on
// different dates (Crm.submitCouponPackageOrderRefund).
public class CardNumberAndPackageJobTests
{
    [Fact]
    public void OpenCardApp_GivesEachCardItsOwnNumber()
    {
        // Six random digits shared by both cards make mobile, openid and ID number differ from run
        // to run; k keeps the two cards apart.
        string n = new Random().Next(100000, 999999).ToString();
        // Card type 992101 is tied to store 992101, the storeId that the open requests send.
        Sql("delete from HYKDEF where HYKTYPE=992101; insert into HYKDEF(HYKTYPE,HYKNAME,YXQCD,BJ_CDNRJM) values(992101,'开卡测试卡',0,0);" +
            "delete from WX_OPENCARDKLXDY where MDID=992101; insert into WX_OPENCARDKLXDY(MDID,HYKTYPE) values(992101,992101)");
        Func<string, string> open = k =>
        {
            string openid = "oApp20" + k + n;
            // The ID number is 14 fixed digits, then k, then the first 3 digits of n, 18
            // characters in all. The mobile is 1392, k and n, 11 digits.
            JObject r = PostWx("WeChat.openCardAPP", Envelope(new { vipName = "开卡" + k, mobile = "1392" + k + n, IDNumber = "11010119900102" + k + n.Substring(0, 3), verifyCode = "123456", storeId = 992101, sex = "1" },
                openid: openid, unionid: openid + "u"));
            Assert.Equal(0, (int)r["apiStatus"]);
            return (string)r["data"]["hykno"];
        };
        string a = open("1"), b = open("2");
        Assert.NotEqual(a, b);
        // Exactly one card row holds the second number.
        Assert.Equal("1", Scalar("select count(*) from HYK_HYXX where HYK_NO='" + b + "'"));
    }

    // Package rule `id` (package `id`) at 9.90 for card type 1: its coupons in `items`, its limits in `limits`.
    static void Package(int id, string items, string limits)
    {
        // Clears the id from all nine tables, then writes a rule open from yesterday to tomorrow,
        // one item of TYPE 5 whose QID is the id, a price of 990 for card type 1, and the package
        // name; items supplies the coupon rows. limits fills the eight columns from XZCS_HY_T to
        // XZTS in order, so each of the first three counts lines up with the text three places
        // after it.
        Sql("delete from WX_QMQBGZDY where JLBH=" + id + "; delete from WX_QMQBGZDYITEM where JLBH=" + id + "; delete from WX_QMQBGZDYITEM_KLX where JLBH=" + id + ";" +
            "delete from QBDY where QBID=" + id + "; delete from QBDY_ITEM where QBID=" + id + ";" +
            "delete from WX_BUGCOUPONPACKAGE_LIMIT where JLBH=" + id + "; delete from WX_BUGCOUPONPACKAGE_LIMIT_RQ where JLBH=" + id + ";" +
            "delete from WX_BUGCOUPONPACKAGE_LIMIT_DAY where JLBH=" + id + "; delete from WX_BUGCOUPONPACKAGE_LIMIT_HY where JLBH=" + id + ";" +
            "insert into WX_QMQBGZDY(JLBH,STATUS,PUBLICID,KSRQ,JSRQ,MDID,GZMC) values(" + id + ",2,1,now()-interval 1 day,now()+interval 1 day,1,'券包');" +
            "insert into WX_QMQBGZDYITEM(JLBH,TYPE,QID,XZCS_HY_T,XZCS_HY,XZCS_R,XZTS_HY_T,XZTS_HY,XZTS_R,XZCS,XZTS) values(" + id + ",5," + id + "," + limits + ");" +
            "insert into WX_QMQBGZDYITEM_KLX(JLBH,TYPE,QID,HYKTYPE,PAYMONEY) values(" + id + ",5," + id + ",1,990);" +
            "insert into QBDY(QBID,QBMC) values(" + id + ",'测试券包');" + items);
    }

    static int Member(string oid, string card)
    {
        // A random 11-digit mobile (1399 and seven digits) lets repeated runs register new
        // members.
        int vipId = (int)Crm("VIP.REGISTER3", new { mobile = "1399" + new Random().Next(1000000, 9999999), vipName = "券包会员", unionid = oid + "u" })["data"]["vipId"];
        // Links the unionid to the new member and gives it the card number, removing old rows for
        // both first.
        Sql("delete from WX_HYKHYXX where UNIONID='" + oid + "u'; insert into WX_HYKHYXX(UNIONID,HYID) values('" + oid + "u'," + vipId + ");" +
            "delete from HYK_HYXX where HYK_NO='" + card + "'; insert into HYK_HYXX(HYID,HYK_NO) values(" + vipId + ",'" + card + "')");
        return vipId;
    }

    /// <summary>
    /// billId and couponId are both the package id, and totalMoney 990 matches the package price.
    /// Each test passes couponMoney as the sum of its items.
    /// </summary>
    static JObject Order(int id, string oid, double couponMoney) =>
        PostWx("WeChat.submitBuyCodeCouponPackageUnifiedorder", Envelope(new { billId = id, storeId = 1, couponId = id, quantity = 1, totalMoney = 990, couponMoney }, openid: oid, unionid: oid + "u"));

    [Fact]
    public void PackageDayLimit_CountsAllMembersAgainstTheDailyTotal()
    {
        // One 20 coupon; at most 2 per member per day and 100 per day in all.
        Package(992001, "insert into QBDY_ITEM(QBID,QID,QLX,JE,KSRQ,JSRQ) values(992001,992001,1,20,now(),'2099-12-31');",
            "2,0,100,'每人每日限购2个','','每日限购100个',0,''");
        // Two members each buy and pay for one package, using 2 of the 100 for the day.
        foreach (string oid in new[] { "oPk992001", "oPk992002" })
        {
            Member(oid, "C" + oid);
            JObject r = Order(992001, oid, 20);
            Assert.Equal(0, (int)r["apiStatus"]);
            GiftCardJobTests.Paid((string)r["data"]["code"], oid, "990");
        }
        Member("oPk992003", "CoPk992003");
        JObject third = Order(992001, "oPk992003", 20);
        // The third member's order passes with apiStatus 0 and an empty info, because 2 sold stays
        // below the 100 cap.
        Assert.Equal("0:", (int)third["apiStatus"] + ":" + (string)third["info"]);
    }

    [Fact]
    public void PackageMemberDayLimit_RefusesWithItsOwnText()
    {
        // A limit of one per member per day; the text beside it is what the second order must
        // return.
        Package(992004, "insert into QBDY_ITEM(QBID,QID,QLX,JE,KSRQ,JSRQ) values(992004,992004,1,20,now(),'2099-12-31');",
            "1,0,100,'每人每日限购1个','','每日限购100个',0,''");
        Member("oPk992004", "CoPk992004");
        GiftCardJobTests.Paid((string)Order(992004, "oPk992004", 20)["data"]["code"], "oPk992004", "990");
        // The same member's second order is refused with the text configured for that limit.
        Assert.Equal("每人每日限购1个", (string)Order(992004, "oPk992004", 20)["info"]);
    }

    [Fact]
    public void PackageRefund_TakesBackCouponsOfEachEndDate()
    {
        // Two coupons, 20 ending 2099-12-30 and 30 ending 2099-12-31, so couponMoney is 50.
        Package(992011, "insert into QBDY_ITEM(QBID,QID,QLX,JE,KSRQ,JSRQ) values(992011,992012,1,20,now(),'2099-12-30'),(992011,992013,1,30,now(),'2099-12-31');",
            "0,0,0,'','','',0,''");
        const string oid = "oPk992011";
        int vipId = Member(oid, "CoPk992011");
        JObject r = Order(992011, oid, 50);
        Assert.Equal(0, (int)r["apiStatus"]);
        string code = (string)r["data"]["code"];
        GiftCardJobTests.Paid(code, oid, "990");
        // Lists each coupon as type, end date and balance, joined by commas.
        Func<string> coupons = () => string.Join(",", Crm("VIP.GETCOUPON2", new { condType = 1, condValue = vipId.ToString() })["data"]["vipCardCoupons"]
            .Select(c => c["couponType"] + ":" + c["couponEndTime"] + ":" + (double)c["balance"]));
        Assert.Equal("992012:2099-12-30:20,992013:2099-12-31:30", coupons());

        JObject back = Post("CrmHandler.ashx?service=Crm.submitCouponPackageOrderRefund&m_authId=0",
            "{\"data\":{\"code\":\"" + code + "\",\"totalMoney\":990,\"cardNo\":\"CoPk992011\"}}");
        Assert.Equal(0, (int)back["apiStatus"]);
        // Both balances drop to 0 and the payment row moves to STATUS 2.
        Assert.Equal("992012:2099-12-30:0,992013:2099-12-31:0", coupons());
        Assert.Equal("2", Scalar("select STATUS from WX_PAYJL where CODE='" + code + "'"));
    }

    // The platform refuses the package's first coupon (it would take the member's balance of that coupon below zero):
    // the payment stops there and is not recorded, though the next coupon could be issued.
    [Fact]
    public void PackagePaid_FirstCouponRefused_IsNotRecordedAsSuccess()
    {
        // The first item is -20 and the second 30, so couponMoney is 10.
        Package(992041, "insert into QBDY_ITEM(QBID,QID,QLX,JE,KSRQ,JSRQ) values(992041,992042,1,-20,now(),'2099-12-30'),(992041,992043,1,30,now(),'2099-12-31');",
            "0,0,0,'','','',0,''");
        const string oid = "oPk992041";
        int vipId = Member(oid, "CoPk992041");
        JObject r = Order(992041, oid, 10);
        Assert.Equal(0, (int)r["apiStatus"]);
        string code = (string)r["data"]["code"];
        GiftCardJobTests.Paid(code, oid, "990");
        // STATUS stays 0 after the payment.
        Assert.Equal("0", Scalar("select STATUS from WX_PAYJL where CODE='" + code + "'"));
        // The second coupon is not issued either.
        Assert.DoesNotContain(Crm("VIP.GETCOUPON2", new { condType = 1, condValue = vipId.ToString() })["data"]["vipCardCoupons"], c => (int)c["couponType"] == 992043);
    }

    // A package whose first coupon the member has partly spent cannot be taken back whole: the refund stops there,
    // even when the member's other coupons cover the package's total and the next coupon could be taken back.
    [Fact]
    public void PackageRefund_StopsAtACouponThatCannotBeTakenBack()
    {
        Package(992031, "insert into QBDY_ITEM(QBID,QID,QLX,JE,KSRQ,JSRQ) values(992031,992032,1,20,now(),'2099-12-30'),(992031,992033,1,30,now(),'2099-12-31');",
            "0,0,0,'','','',0,''");
        const string oid = "oPk992031";
        int vipId = Member(oid, "CoPk992031");
        JObject r = Order(992031, oid, 50);
        Assert.Equal(0, (int)r["apiStatus"]);
        string code = (string)r["data"]["code"];
        GiftCardJobTests.Paid(code, oid, "990");
        // Spends 5 of the first coupon, leaving 15 of its 20.
        Crm("VIP.UPDATECOUPON", new { vipId, couponType = 992032, couponEndTime = "2099-12-30", couponMoney = -5 });
        // Adds a 10 coupon outside the package: 15 + 30 + 10 = 55 now covers the package's 50.
        Crm("VIP.UPDATECOUPON", new { vipId, couponType = 992034, couponEndTime = "2099-12-29", couponMoney = 10 });
        Func<string> coupons = () => string.Join(",", Crm("VIP.GETCOUPON2", new { condType = 1, condValue = vipId.ToString() })["data"]["vipCardCoupons"]
            .Select(c => c["couponType"] + ":" + (double)c["balance"]));

        JObject back = Post("CrmHandler.ashx?service=Crm.submitCouponPackageOrderRefund&m_authId=0",
            "{\"data\":{\"code\":\"" + code + "\",\"totalMoney\":990,\"cardNo\":\"CoPk992031\"}}");
        // apiStatus 1, every balance as before and STATUS still 1, so the 30 coupon is not taken
        // back either.
        Assert.Equal(1, (int)back["apiStatus"]);
        Assert.Equal("992032:15,992033:30,992034:10", coupons());
        Assert.Equal("1", Scalar("select STATUS from WX_PAYJL where CODE='" + code + "'"));
    }
}
