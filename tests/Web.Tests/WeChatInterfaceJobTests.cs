using System;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;
using static WebTests;

// WeChatInterface.ashx jobs that cross parts, through HTTP after ./start.sh: a WeChat Pay unified order
// (PayWxStandIn) and an SMS verify code (NoteLib's MWPT gateway, SmsMwptStandIn). Settings: App_Data/settings.sql.
public class WeChatInterfaceJobTests
{
    const string Union = "uWci992001", Open = "oWci992001";

    // The page's request for this test's member.
    static string Body(object data) => Envelope(data, openid: Open, unionid: Union);

    [Fact]
    public void HykCharge_UnifiedOrderAtWeChatPay_AnswersJsApiParameters()
    {
        int vipId = (int)Crm("VIP.REGISTER3", new { mobile = "1389920" + new Random().Next(1000, 9999), vipName = "测试会员", unionid = Union })["data"]["vipId"];
        Sql("delete from WX_HYKHYXX where UNIONID='" + Union + "'; insert into WX_HYKHYXX(UNIONID,HYID) values('" + Union + "'," + vipId + ")");

        JObject r = PostIf("WeChat.submitHYKChargeUnifiedorder", Body(new { totalMoney = 1000 }));
        Assert.Equal(0, (int)r["apiStatus"]);
        string prepayId = (string)r["data"]["prepayId"], code = (string)r["data"]["code"];
        JToken js = r["data"]["jsApi"];
        Assert.StartsWith("wx", prepayId);
        Assert.Equal(AppId, (string)js["appId"]);
        Assert.Equal("prepay_id=" + prepayId, (string)js["package"]);
        Assert.Equal(Md5("appId=" + AppId + "&nonceStr=" + js["nonceStr"] + "&package=prepay_id=" + prepayId + "&signType=MD5&timeStamp=" + js["timeStamp"] + "&key=" + PayKey), (string)js["paySign"]);
        Assert.Equal(vipId + " 1000.00", Scalar("select concat(HYID,' ',SETMONEY) from WX_PAYJL_HYK where CODE='" + code + "'"));

        // The stand-in holds the order, unpaid.
        string xml = Http.PostAsync("http://127.0.0.1:8241/pay/orderquery", new StringContent(CouponPurchaseJobTests.PayXml("appid", AppId, "mch_id", "1900000109", "out_trade_no", code, "nonce_str", "n992"))).Result.Content.ReadAsStringAsync().Result;
        Assert.Contains("<trade_state><![CDATA[NOTPAY]]></trade_state>", xml);
        Assert.Contains("<total_fee><![CDATA[1000]]></total_fee>", xml);
    }

    [Fact]
    public void SendVerifyCode_GoesThroughSmsGatewayAndIsKept()
    {
        // NOTECONFIG of App_Data/settings.sql: MWPT gateway, the SmsMwptStandIn that start.sh starts on 8285.
        // The code is kept only when the gateway accepted the message (else the insert is rolled back).
        const string mobile = "13899200001";
        Sql("delete from WX_SENDVERIGYCODE where SJHM='" + mobile + "'");

        JObject r = PostIf("WeChat.SendVerifyCodeRegisterOrBind", Body(new { mobile, openid = Open, unionid = Union, sendType = 0 }));
        Assert.Equal(0, (int)r["apiStatus"]);
        string code = Scalar("select YZM from WX_SENDVERIGYCODE where SJHM='" + mobile + "' and UNIONID='" + Union + "'");
        Assert.Equal(6, code.Length);
    }

    [Fact]
    public void SellGameRuleById_WithoutSlipIsRefused()
    {
        JObject r = PostIf("WeChat.getSellGameBillRuleById", Body(new { }));
        Assert.Equal(1, (int)r["apiStatus"]);
        Assert.Equal("非法请求：缺少必要参数 消费小票信息", (string)r["info"]);
    }
}
