using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static WebTests;

// The partner-platform jobs of WeChatInterface.ashx through HTTP after ./start.sh: a member's online orders
// and duty-free pick-up flights at the TELVOTIX partner platform (BFPLATZTManager -> ZtStandIn).
public class PartnerJobTests
{
    /// <summary>
    /// One unionid serves every request, so the platform's userId (the vipId) leads back to this
    /// member.
    /// </summary>
    const string Union = "uZt999001";

    static string Body(object data) => Envelope(data, openid: "oZt999001", unionid: Union);

    [Fact]
    public void PartnerOrdersAndFlights_ListShowAndUpdateShownInHistory()
    {
        string n = new Random().Next(100000, 999999).ToString(), idNo = "460001199001" + n, orderNo = "ZT999001" + n;
        int vipId = (int)Crm("VIP.REGISTER3", new { mobile = "13999" + n, vipName = "中台会员", unionid = Union })["data"]["vipId"];
        Sql("delete from WX_HYKHYXX where UNIONID='" + Union + "'; insert into WX_HYKHYXX(UNIONID,HYID) values('" + Union + "'," + vipId + ")");
        // The platform's own orders and flights, put in at the stand-in.
        foreach (var put in new[] { new { path = "order", o = (object)new { userId = vipId.ToString(), orderNo, storeId = "S1", orderStatus = 1, orderType = 0, payStatus = 1, orderAmount = 1280.5 } },
                                    new { path = "flight", o = (object)new { idNo, flightNo = "HU7001", flightDate = "2030-01-01", pickupNo = "P" + n, orderNo } } })
            Http.PostAsync("http://127.0.0.1:8293/" + put.path, new StringContent(JsonConvert.SerializeObject(put.o), Encoding.UTF8)).Wait();

        Assert.Equal(orderNo, (string)PostIf("WeChat.getOrderListForBplateForm", Body(new { pageNo = 1, pageSize = 10 }))["data"].Single()["orderNo"]);
        Assert.Equal(1280.5, (double)PostIf("WeChat.getOrderInfoForBplateForm", Body(new { orderNo, store = "S1" }))["data"]["orderAmount"]);
        Assert.Equal("HU7001", (string)PostIf("WeChat.GetFlyInfoForBplateForm", Body(new { idNo }))["data"].Single()["flightNo"]);
        // The history answers 1 before any change and 2 after one.
        Assert.Equal(1, (int)PostIf("WeChat.GetFlyHistoryInfoForBplateForm", Body(new { idNo }))["data"]);   // 1: no change yet

        JObject u = PostIf("WeChat.UpdateFlyInfoForBplateForm", Body(new { idNo, oldFlyNo = "HU7001", oldFlyTime = "2030-01-01", newFlyNo = "HU7005", newFlyTime = "2030-01-02" }));
        Assert.Equal("HU7005 2030-01-02", u["data"]["flightNo"] + " " + u["data"]["flightDate"]);
        // Here the new flight date is passed as yyyyMMdd, without dashes.
        Assert.Equal(2, (int)PostIf("WeChat.GetFlyHistoryInfoForBplateForm", Body(new { idNo, newFlyNo = "HU7005", newFlyTime = "20300102" }))["data"]);
        // The flight list now shows the updated flight in place of the old one.
        Assert.Equal("HU7005", (string)PostIf("WeChat.GetFlyInfoForBplateForm", Body(new { idNo }))["data"].Single()["flightNo"]);
    }
}
