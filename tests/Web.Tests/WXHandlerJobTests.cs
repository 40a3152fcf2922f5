using System;
using Newtonsoft.Json.Linq;
using Xunit;
using static WebTests;

// WXHandler.ashx jobs that cross parts, through HTTP after ./start.sh: a member card lookup at the CRM
// platform (ICrmBLL -> ICrmLib.TelvotixBLL -> CrmStandIn) and a parking fee query (ParkLib's
// ParkFactory -> KETUO -> ParkStandIn). Settings come from App_Data/settings.sql (BFSYS_APPS, app 610).
public class WXHandlerJobTests
{
    // The page's request of one WeChat user (unionid = openid + "u").
    static string Body(object data, string openid) => Envelope(data, openid: openid, unionid: openid + "u");

    [Fact]
    public void VipCard_IsReadFromCrmPlatform()
    {
        string mobile = "13991" + new Random().Next(100000, 999999);
        JToken m = Crm("VIP.REGISTER3", new { mobile, vipName = "卡查询会员", unionid = "oWx991001u" })["data"];
        Sql("delete from WX_HYKHYXX where UNIONID='oWx991001u'; insert into WX_HYKHYXX(UNIONID,HYID) values('oWx991001u'," + (int)m["vipId"] + ")");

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
    public void ParkingFee_IsQueriedAtCarPark()
    {
        Sql("delete from WX_HYKHYXX where UNIONID='oWx991002u'");
        // The car entered 130 minutes ago: 3 hours begun at 5 yuan.
        Http.GetStringAsync("http://127.0.0.1:8221/enter?plate=" + Uri.EscapeDataString("粤B99101") +
            "&time=" + Uri.EscapeDataString(DateTime.Now.AddMinutes(-130).ToString("yyyy-MM-dd HH:mm:ss"))).Wait();

        JObject r = PostWx("WeChat.getParkDiscountRuleNew", Body(new { storeId = 1, carNo = "粤B99101" }, "oWx991002"));
        Assert.Equal(0, (int)r["apiStatus"]);
        JToken d = r["data"];
        Assert.Equal("粤B99101", (string)d["carNo"]);
        Assert.Equal(15.0, (double)d["chargeMoney"]);
        Assert.Equal(15.0, (double)d["totalFee"]);
        Assert.Equal(130, (int)d["parkTimeLong"]); // minutes
        Assert.True((bool)d["needPay"]);
    }

    [Fact]
    public void ParkingFee_RefusesStoreWithoutCarPark()
    {
        JObject r = PostWx("WeChat.getParkDiscountRuleNew", Body(new { storeId = 991999, carNo = "粤B99101" }, "oWx991002"));
        Assert.Equal(1, (int)r["apiStatus"]);
        Assert.Equal("门店991999停车场信息未定义！", (string)r["info"]);
    }
}
