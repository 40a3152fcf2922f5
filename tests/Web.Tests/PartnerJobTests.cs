/*
 * Orders and flights are put straight into the partner platform service on port 8293. They are
 * then read and changed through the WeChat jobs posted with PostIf, all under the one unionid held
 * in Union. The flight test runs in a fixed order: list, show, check the history flag, update,
 * then check the flag and the listing again. Each step relies on the state the step before left.
 * The alliance test seeds a merchant, its code coupon, the coupon and an active bill for card type
 * 1 at the member's store, then checks the single coupon offered.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static WebTests;

// The partner jobs of WeChatInterface.ashx through HTTP after ./start.sh: a member's online orders
// and duty-free pick-up flights at the TELVOTIX partner platform (BFPLATZTManager -> ZtStandIn), and an
// alliance merchant's detail with the coupons it offers.
public class PartnerJobTests
{
    const string Union = "uZt999001";

    /// <summary>
    /// Every job of the first test goes out as the same openid and as the unionid linked to the
    /// member's vipId.
    /// </summary>
    static string Body(object data) => Envelope(data, openid: "oZt999001", unionid: Union);

    [Fact]
    public void PartnerOrdersAndFlights_ListShowAndUpdateShownInHistory()
    {
        // One random six-digit n makes the ID number, order number, mobile and pick-up number new
        // on each run. The Single calls below depend on that to find one match.
        string n = new Random().Next(100000, 999999).ToString(), idNo = "460001199001" + n, orderNo = "ZT999001" + n;
        int vipId = (int)Crm("VIP.REGISTER3", new { mobile = "13999" + n, vipName = "中台会员", unionid = Union })["data"]["vipId"];
        Sql("delete from WX_HYKHYXX where UNIONID='" + Union + "'; insert into WX_HYKHYXX(UNIONID,HYID) values('" + Union + "'," + vipId + ")");
        // The platform's own orders and flights, put in at the stand-in.
        foreach (var put in new[] { new { path = "order", o = (object)new { userId = vipId.ToString(), orderNo, storeId = "S1", orderStatus = 1, orderType = 0, payStatus = 1, orderAmount = 1280.5 } },
                                    new { path = "flight", o = (object)new { idNo, flightNo = "HU7001", flightDate = "2030-01-01", pickupNo = "P" + n, orderNo } } })
            Http.PostAsync("http://127.0.0.1:8293/" + put.path, new StringContent(JsonConvert.SerializeObject(put.o), Encoding.UTF8)).Wait();

        // Single requires exactly one order for this member: the one just put in.
        Assert.Equal(orderNo, (string)PostIf("WeChat.getOrderListForBplateForm", Body(new { pageNo = 1, pageSize = 10 }))["data"].Single()["orderNo"]);
        Assert.Equal(1280.5, (double)PostIf("WeChat.getOrderInfoForBplateForm", Body(new { orderNo, store = "S1" }))["data"]["orderAmount"]);
        Assert.Equal("HU7001", (string)PostIf("WeChat.GetFlyInfoForBplateForm", Body(new { idNo }))["data"].Single()["flightNo"]);
        // The history job is expected to answer 1 before any change, and 2 after the update below
        // for the new flight and date.
        Assert.Equal(1, (int)PostIf("WeChat.GetFlyHistoryInfoForBplateForm", Body(new { idNo }))["data"]);   // 1: no change yet

        JObject u = PostIf("WeChat.UpdateFlyInfoForBplateForm", Body(new { idNo, oldFlyNo = "HU7001", oldFlyTime = "2030-01-01", newFlyNo = "HU7005", newFlyTime = "2030-01-02" }));
        Assert.Equal("HU7005 2030-01-02", u["data"]["flightNo"] + " " + u["data"]["flightDate"]);
        // The new date goes here as yyyyMMdd, while the update above took it as yyyy-MM-dd.
        Assert.Equal(2, (int)PostIf("WeChat.GetFlyHistoryInfoForBplateForm", Body(new { idNo, newFlyNo = "HU7005", newFlyTime = "20300102" }))["data"]);
        Assert.Equal("HU7005", (string)PostIf("WeChat.GetFlyInfoForBplateForm", Body(new { idNo }))["data"].Single()["flightNo"]);
    }

    [Fact]
    public void AllianceMerchantDetail_OffersItsCodeCouponsPlainCoupon()
    {
        const string union = "uLm999002";
        int vipId = (int)Crm("VIP.REGISTER3", new { mobile = "13999" + new Random().Next(100000, 999999), vipName = "联盟会员", unionid = union })["data"]["vipId"];
        // Merchant 999002 has code coupon 999002, which stands on coupon 999002; a bill offers that coupon
        // to card type 1 at the member's store 999002.
        Sql("delete from WX_HYKHYXX where UNIONID='" + union + "'; insert into WX_HYKHYXX(UNIONID,HYID) values('" + union + "'," + vipId + ");" +
            "delete from WX_UNION where UNIONID='" + union + "'; insert into WX_UNION(UNIONID,MDID,PUBLICID) values('" + union + "',999002,1);" +
            "delete from MOBILE_LMSHLXDEF where LXID=999002; insert into MOBILE_LMSHLXDEF(LXID,LXMC) values(999002,'餐饮');" +
            "delete from MOBILE_LMSHDY where ID=999002; insert into MOBILE_LMSHDY(ID,MC,LXID) values(999002,'联盟店',999002);" +
            "delete from BMQDEF where BMQID=999002; insert into BMQDEF(BMQID,BMQMC,YHQID,LMSHID) values(999002,'联盟编码券',999002,999002);" +
            "delete from YHQDEF where YHQID=999002; insert into YHQDEF(YHQID,YHQMC) values(999002,'联盟券');" +
            "delete from MOBILE_YHQDYD where JLBH=999002; insert into MOBILE_YHQDYD(GZID,JLBH,MDID,JSRQ,PUBLICID,STATUS,KSRQ) values(999002,999002,999002,curdate()+interval 5 day,1,2,curdate()-interval 1 day);" +
            "delete from MOBILE_YHQGZTEM where GZID=999002; insert into MOBILE_YHQGZTEM(MDID,YHQID,GZID,SYJSRQ,ENDTIME) values(999002,999002,999002,curdate()+interval 30 day,now()-interval 1 hour);" +
            "delete from MOBILE_YHQGZITEM_YHQ where GZID=999002; insert into MOBILE_YHQGZITEM_YHQ(JE,MDID,YHQID,GZID,HYKTYPE) values(20,999002,999002,999002,1)");

        JObject r = PostIf("WeChat.getAllianceCompanyDetail", Envelope(new { id = 999002 }, openid: "oLm999002", unionid: union));
        Assert.Equal(0, (int)r["apiStatus"]);
        JToken coupon = r["data"]["couponList"].Single();
        // Three values are compared as one string: the name from YHQDEF, the bill number 999002
        // and status 1.
        Assert.Equal("联盟券 999002 1", coupon["name"] + " " + coupon["billId"] + " " + coupon["status"]);
    }
}
