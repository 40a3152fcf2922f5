/*
 * Exercises WXHandler services whose answers depend on the CRM service, the car park service or
 * rules in the database, and each test calls them through PostWx. Tests seed their own rows under
 * fixed ids, deleting before inserting so a rerun starts from the same state. Where a member must
 * exist on the CRM side, they register one through Crm first. Assertions read the reply and, where
 * the service should have written something, check the database or the CRM service as well.
 * PointBill is the shared setup of the two point-exchange tests.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static WebTests;

// WXHandler.ashx jobs that cross parts, through HTTP after ./start.sh: a member card lookup at the CRM
// platform (ICrmBLL -> ICrmLib.TelvotixBLL -> CrmStandIn), a coupon claim issued there
// (WeChat.receiveCoupon) and a parking fee query (ParkLib's ParkFactory -> KETUO -> ParkStandIn).
// Settings come from App_Data/settings.sql (BFSYS_APPS, app 610).
public class WXHandlerJobTests
{
    // The page's request of one WeChat user (unionid = openid + "u").
    static string Body(object data, string openid) => Envelope(data, openid: openid, unionid: openid + "u");

    [Fact]
    public void VipCard_IsReadFromCrmPlatform()
    {
        // A random mobile avoids clashing with members that earlier runs registered.
        string mobile = "13991" + new Random().Next(100000, 999999);
        JToken m = Crm("VIP.REGISTER3", new { mobile, vipName = "卡查询会员", unionid = "oWx991001u" })["data"];
        // Maps unionid oWx991001u to the new vipId, so the handler resolves the page user to this
        // member.
        Sql("delete from WX_HYKHYXX where UNIONID='oWx991001u'; insert into WX_HYKHYXX(UNIONID,HYID) values('oWx991001u'," + (int)m["vipId"] + ")");

        // The reply must mirror what VIP.REGISTER3 returned (id, code, name and mobile), plus the
        // card type name and a QR code that starts with the member code.
        JObject r = PostWx("WeChat.getVipCard", Body(new { }, "oWx991001"));
        Assert.Equal(0, (int)r["apiStatus"]);
        JToken d = r["data"];
        Assert.Equal((int)m["vipId"], (int)d["HYID"]);
        Assert.Equal((string)m["vipCode"], (string)d["vipNo"]);
        Assert.Equal("卡查询会员", (string)d["vipName"]);
        Assert.Equal(mobile, (string)d["mobile"]);
        Assert.Equal("普通卡", (string)d["vipTypeName"]);
        Assert.StartsWith((string)m["vipCode"], (string)d["qrCode"]); // VIP.GEVIPQRCODE
    }

    [Fact]
    public void CouponWithoutCaps_IsIssuedToMember()
    {
        string mobile = "13991" + new Random().Next(100000, 999999);
        int vipId = (int)Crm("VIP.REGISTER3", new { mobile, vipName = "领券会员", unionid = "oWx991003u" })["data"]["vipId"];
        // Rebuilds coupon rule 991003 from scratch. It seeds a store, a coupon definition, a
        // publication valid from yesterday to tomorrow for public id 1, rule group 1, the limits
        // row, and an item worth 15 for card type 1. Old claim records of the rule are cleared, so
        // the count below starts at 0.
        Sql("delete from WX_HYKHYXX where UNIONID='oWx991003u'; insert into WX_HYKHYXX(UNIONID,HYID) values('oWx991003u'," + vipId + ");" +
            "delete from MOBILE_YHQDYD where JLBH=991003; delete from MOBILE_YHQGZ where GZID=991003; delete from MOBILE_YHQGZTEM where GZID=991003;" +
            "delete from MOBILE_YHQGZITEM_YHQ where GZID=991003; delete from MOBILE_YHQGZ_GROUP where GZID=991003; delete from YHQDEF where YHQID=991003;" +
            "delete from WX_MDDY where MDID=991003; delete from MOBILE_YHQSQJL where GZID=991003;" +
            "insert into WX_MDDY(MDID,MDDM,MDMC) values(991003,'M991003','领券店'); insert into YHQDEF(YHQID,YHQMC) values(991003,'领券测试券');" +
            "insert into MOBILE_YHQDYD(JLBH,GZID,MDID,PUBLICID,STATUS,KSRQ,JSRQ) values(991003,991003,991003,1,2,now()-interval 1 day,now()+interval 1 day);" +
            "insert into MOBILE_YHQGZ(GZID,GZMC) values(991003,'不限量领券'); insert into MOBILE_YHQGZ_GROUP(GZID,GRPID) values(991003,1);" +
            // No caps: 0 for the total, per-member, daily and per-member daily counts.
            "insert into MOBILE_YHQGZTEM(GZID,MDID,YHQID,SYJSRQ,XZCS,XZTS,XZCS_HY,XZTS_HY,XZCS_DAY,XZTS_DAY,XZCS_DAYHY,XZTS_DAYHY,ENDTIME)" +
            " values(991003,991003,991003,'2099-12-31',0,'已领完',0,'您已领过',0,'今日已领完',0,'您今日已领过',now()+interval 1 day);" +
            "insert into MOBILE_YHQGZITEM_YHQ(GZID,MDID,YHQID,HYKTYPE,JE) values(991003,991003,991003,1,15)");

        // All four ids point at the rows just seeded.
        JObject r = PostWx("WeChat.receiveCoupon", Body(new { ruleId = 991003, billId = 991003, couponId = 991003, storeId = 991003 }, "oWx991003"));
        Assert.Equal(0, (int)r["apiStatus"]);
        // Exactly one claim record must exist for this member, so the claim was logged once.
        Assert.Equal("1", Scalar("select count(*) from MOBILE_YHQSQJL where GZID=991003 and HYID=" + vipId));
        // Single throws unless the member holds exactly one coupon, so this also checks that
        // nothing else was issued. Its type must be YHQID 991003 and its balance the JE of 15.
        JToken coupon = Crm("VIP.GETCOUPON2", new { condType = 1, condValue = vipId.ToString() })["data"]["vipCardCoupons"].Single();
        Assert.Equal(991003, (int)coupon["couponType"]);
        Assert.Equal(15.0, (double)coupon["balance"]);
    }

    [Fact]
    public void ParkingFee_IsQueriedAtCarPark()
    {
        // With no member link for this unionid, the fee query runs for a user with no linked
        // member.
        Sql("delete from WX_HYKHYXX where UNIONID='oWx991002u'");
        // The car entered 130 minutes ago: 3 hours begun at 5 yuan.
        Http.GetStringAsync("http://127.0.0.1:8221/enter?plate=" + Uri.EscapeDataString("粤B99101") +
            "&time=" + Uri.EscapeDataString(DateTime.Now.AddMinutes(-130).ToString("yyyy-MM-dd HH:mm:ss"))).Wait();

        JObject r = PostWx("WeChat.getParkDiscountRuleNew", Body(new { storeId = 1, carNo = "粤B99101" }, "oWx991002"));
        Assert.Equal(0, (int)r["apiStatus"]);
        JToken d = r["data"];
        Assert.Equal("粤B99101", (string)d["carNo"]);
        // 130 minutes begins a third hour, so both the charge and the total are 3 × 5 = 15 yuan.
        Assert.Equal(15.0, (double)d["chargeMoney"]);
        Assert.Equal(15.0, (double)d["totalFee"]);
        Assert.Equal(130, (int)d["parkTimeLong"]); // minutes
        Assert.True((bool)d["needPay"]);
    }

    [Fact]
    public void ParkingFee_RefusesStoreWithoutCarPark()
    {
        // Store 991999 has no car park row, so the handler must refuse with apiStatus 1 and a
        // message that names the store id.
        JObject r = PostWx("WeChat.getParkDiscountRuleNew", Body(new { storeId = 991999, carNo = "粤B99101" }, "oWx991002"));
        Assert.Equal(1, (int)r["apiStatus"]);
        Assert.Equal("门店991999停车场信息未定义！", (string)r["info"]);
    }

    [Fact]
    public void SaleBills_TwentyBillsAllGetTheirArticles()
    {
        JToken m = Crm("VIP.REGISTER3", new { mobile = "13992" + new Random().Next(100000, 999999), vipName = "消费会员", unionid = "oWx991003u" })["data"];
        int vipId = (int)m["vipId"];
        // Seeds a store, an article and its brand, all referenced by every bill below.
        string sql = "delete from WX_HYKHYXX where UNIONID='oWx991003u'; insert into WX_HYKHYXX(UNIONID,HYID) values('oWx991003u'," + vipId + ");" +
            "delete from HYK_XFJL where XFJLID between 991301 and 991320; delete from HYK_XFJL_SP where XFJLID between 991301 and 991320;" +
            "delete from MDDY where MDID=991301; insert into MDDY(MDID,MDMC) values(991301,'消费店');" +
            "delete from SHSPXX where SHSPID=991301; insert into SHSPXX(SHSPID,SPMC,SHSBID) values(991301,'测试商品',991301);" +
            "delete from SHSPSB where SHSBID=991301; insert into SHSPSB(SHSBID,SBMC) values(991301,'测试商标');";
        // Bill i gets XFJLID 991300 + i, JLBH i and minute 10 + i: i = 1 gives 10:11 and i = 20
        // gives 10:30. All twenty fall on one day inside the queried range, each with one article
        // line.
        for (int i = 1; i <= 20; i++)
            sql += "insert into HYK_XFJL(XFJLID,JLBH,HYID,MDID,SKTNO,XFSJ,JE,JF,STATUS) values(" + (991300 + i) + "," + i + "," + vipId + ",991301,'01','2020-01-10 10:" + (10 + i) + ":00',10,1,1);" +
                "insert into HYK_XFJL_SP(XFJLID,INX,SHSPID,XSSL,XSJE,JF) values(" + (991300 + i) + ",1,991301,1,10,1);";
        Sql(sql);

        JObject r = PostWx("WeChat.getVipSaleBillAPP", Body(new { beginDate = "2020-01-01", endDate = "2020-02-01" }, "oWx991003"));
        Assert.Equal(0, (int)r["apiStatus"]);
        // All twenty bills must come back, and each must carry its article, so no bill is returned
        // without its line.
        Assert.Equal(20, ((JArray)r["data"]).Count);
        foreach (JToken bill in r["data"])
            Assert.Equal("测试商品", (string)bill["articleItems"][0]["articleName"]);
    }

    [Fact]
    public void OpenCard_WithoutDataIsRefused()
    {
        // A null argument makes Envelope serialize data as JSON null, which the handler must
        // refuse.
        JObject r = PostWx("WeChat.openCardAPP", Body(null, "oWx991003"));
        Assert.Equal(1, (int)r["apiStatus"]);
        Assert.Equal("非法请求：缺少必要参数data", (string)r["info"]);
    }

    // A coupon of a gift package: the member's own code gets its QR code, a code the member holds no coupon under gets none.
    [Fact]
    public void GiftPackageCouponQrCode_OnlyForTheMembersOwnCoupon()
    {
        // Links the unionid straight to HYID 991004 without a CRM registration, and gives that
        // member the single code LB991004 of coupon definition 991004.
        Sql("delete from WX_HYKHYXX where UNIONID='oWx991004u'; insert into WX_HYKHYXX(UNIONID,HYID) values('oWx991004u',991004);" +
            "delete from BMQDEF where BMQID=991004; insert into BMQDEF(BMQID,BMQMC,PIC) values(991004,'礼包测试券','lb991004.png');" +
            "delete from YHQCODE where BMQID=991004; insert into YHQCODE(YHQCODE,BMQID,HYID,STATUS,LBID) values('LB991004',991004,991004,1,991004)");

        JObject own = PostWx("WeChat.getCodeCouponGiftQrCode", Body(new { code = "LB991004" }, "oWx991004"));
        Assert.Equal(0, (int)own["apiStatus"]);
        Assert.Equal("礼包测试券", (string)own["data"]["codeCouponName"]);
        Assert.StartsWith("88888888", (string)own["data"]["qrCode"]);

        // LB991009 is never inserted, so the member holds nothing under it. Status and message are
        // joined in one string, so a mismatch shows both.
        JObject none = PostWx("WeChat.getCodeCouponGiftQrCode", Body(new { code = "LB991009" }, "oWx991004"));
        Assert.Equal("1:当前会员无此券号信息", (int)none["apiStatus"] + ":" + (string)none["info"]);
        // data must not be an object, which still allows it to be missing, null or some other
        // token.
        Assert.False(none["data"] is JObject);
    }

    // The coupon-purchase services of WXHandler answer a signed request only, with or without data.
    [Theory]
    [InlineData("WeChat.getBuyCouponOrderRecords")]
    [InlineData("WeChat.getPayNo")]
    [InlineData("WeChat.checkOrder")]
    public void BuyCouponServices_AnswerSignedRequestsOnly(string service)
    {
        // checkOrder is sent an order code and the other two are sent null data, which covers
        // requests with and without data.
        object data = service == "WeChat.checkOrder" ? new { code = "wx991005" } : null;
        JObject wrong = PostWx(service, Envelope(data, Md5("wrong")));
        Assert.Equal("1:签名失败", (int)wrong["apiStatus"] + ":" + (string)wrong["info"]);
        // With the correct sign the call may still fail for other reasons, so only the signature
        // message is ruled out.
        JObject signed = PostWx(service, Envelope(data));
        Assert.NotEqual("签名失败", (string)signed["info"]);
    }

    // A member of card type 1 and a point-exchange bill `id` of the publicid-1 account, running today.
    static void PointBill(string oid, string sql)
    {
        // Registers a member with a random mobile, links oid + "u" to it, and adds card type 1 to
        // HYKDEF only if it is absent, so reruns keep one row. The caller's SQL then seeds the
        // rule.
        int vipId = (int)Crm("VIP.REGISTER3", new { mobile = "13991" + new Random().Next(100000, 999999), vipName = "兑换会员", unionid = oid + "u" })["data"]["vipId"];
        Sql("delete from WX_HYKHYXX where UNIONID='" + oid + "u'; insert into WX_HYKHYXX(UNIONID,HYID) values('" + oid + "u'," + vipId + ");" +
            "insert into HYKDEF(HYKTYPE,HYKNAME) select 1,'普通卡' from dual where not exists(select 1 from HYKDEF where HYKTYPE=1);" + sql);
    }

    // A gift the point-exchange rule does not hold is answered as no rule, in both gift detail services.
    [Fact]
    public void GiftByCentDetail_GiftNotInRuleIsNoRule()
    {
        // Rule 991011 holds only gift 991012, for card type 1 at 10 points, while the request asks
        // for gift 991013.
        PointBill("oWx991011", "delete from WX_JFFLLPDYD where JLBH=991011; delete from WX_JFFLLPGZ_LP_HYK where GZID=991011;" +
            "insert into WX_JFFLLPDYD(JLBH,GZID,STATUS,PUBLICID,KSRQ,JSRQ,MDID,JLBH_NEW) values(991011,991011,2,1,now()-interval 1 day,now()+interval 1 day,1,0);" +
            "insert into WX_JFFLLPGZ_LP_HYK(GZID,LPID,HYKTYPE,LPJF) values(991011,991012,1,10)");
        // Both detail services must reject the missing gift in the same way.
        foreach (string service in new[] { "WeChat.getGiftByCentDetail", "WeChat.getGiftByCentDetailMC" })
        {
            JObject r = PostWx(service, Body(new { billId = 991011, giftId = 991013, storeid = -1 }, "oWx991011"));
            Assert.Equal("1:没有可兑换规则!", (int)r["apiStatus"] + ":" + (string)r["info"]);
        }
    }

    // A coupon the points-for-coupon rule does not hold is answered as no rule.
    [Fact]
    public void CouponByQuotaCentDetail_CouponNotInRuleIsNoRule()
    {
        // Rule 991021 lists only coupon 991022 for card type 1, while the request asks for coupon
        // 991023.
        PointBill("oWx991021", "delete from WX_JFHQGZDY where JLBH=991021; delete from WX_JFHQGZDYITEM_KLX where JLBH=991021; delete from WX_MDDY where MDID=991021;" +
            "insert into WX_MDDY(MDID,MDMC,MDMC_SHOW) values(991021,'兑券店','兑券店');" +
            "insert into WX_JFHQGZDY(JLBH,GZMC,STATUS,PUBLICID,KSRQ,JSRQ,MDID) values(991021,'积分兑券',2,1,now()-interval 1 day,now()+interval 1 day,991021);" +
            "insert into WX_JFHQGZDYITEM_KLX(JLBH,HYKTYPE,TYPE,QID,JF) values(991021,1,1,991022,10)");
        JObject r = PostWx("WeChat.getCouponByQuotaCentDetail", Body(new { billId = 991021, couponId = 991023, couponType = 1 }, "oWx991021"));
        Assert.Equal("1:没有可兑换规则!", (int)r["apiStatus"] + ":" + (string)r["info"]);
    }
}
