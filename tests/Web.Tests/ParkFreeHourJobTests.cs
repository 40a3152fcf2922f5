/*
 * Each parking test registers a new member at the CRM with a random mobile and links the member's
 * unionid to the returned vipId in WX_HYKHYXX. It then records a car entry 110 minutes back at the
 * park service on port 8221. The free-hour test reads the discount rule and submits the payment.
 * It then posts a WeChat Pay success notice for the rest and asks the park, with a signed request,
 * what is still payable. The coupon tests pay with electronic coupons and read the balances back
 * from the CRM, and the last test checks the points-to-money rule of one store.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static WebTests;

// A member's free parking hour through HTTP after ./start.sh: valued at the CRM's park price, sent to
// KETUO (ParkStandIn) as free time with the WeChat Pay payment, and taken off the fee at the park.
public class ParkFreeHourJobTests
{
    [Fact]
    public void FreeHourWithOneHourPaid_LeavesNothingPayableAtPark()
    {
        const string plate = "粤B99803", openid = "oPark998003";
        int vipId = (int)Crm("VIP.REGISTER3", new { mobile = "13997" + new Random().Next(100000, 999999), vipName = "停车会员", unionid = openid + "u" })["data"]["vipId"];
        Sql("delete from WX_HYKHYXX where UNIONID='" + openid + "u'; insert into WX_HYKHYXX(UNIONID,HYID) values('" + openid + "u'," + vipId + ")");
        // Of the card's two free hours one is used, so one is left.
        Crm("VIP.PARKTIMEPROC", new { vipId, orderNo = "park998003-" + vipId, freeParkTime = 1, pointParkTime = 0, storeCode = "01" });
        // The car entered 110 minutes ago: 2 hours begun at 5 yuan.
        Http.GetStringAsync("http://127.0.0.1:8221/enter?plate=" + Uri.EscapeDataString(plate) +
            "&time=" + Uri.EscapeDataString(DateTime.Now.AddMinutes(-110).ToString("yyyy-MM-dd HH:mm:ss"))).Wait();

        string body = Envelope(new { storeId = 1, carNo = plate }, openid: openid, unionid: openid + "u");
        JToken rule = PostWx("WeChat.getParkDiscountRuleNew", body)["data"];
        // 110 minutes at 5 yuan per begun hour gives 2 hours, so the fee is 10 yuan. jmje is the
        // one free hour left, valued at 5.
        Assert.Equal(10.0, (double)rule["totalFee"]);
        Assert.Equal(5.0, (double)rule["jmje"]);   // the free hour at the park's hourly price

        // fkje is what WeChat Pay must collect: 10 - 5 = 5 yuan, which becomes 500 fen in the
        // notice below.
        double fkje = (double)rule["totalFee"] - (double)rule["jmje"];
        JObject r = PostWx("WeChat.submitParkPay", Envelope(new { storeId = 1, carNo = plate, parkPayMoney = (double)rule["totalFee"], jmje = (double)rule["jmje"], freeParkTime = 1,
            fkje, type = 3, parkPrice = 5, inTime = DateTime.Now.AddMinutes(-110) }, openid: openid, unionid: openid + "u"));
        Assert.Equal(0, (int)r["apiStatus"]);
        // The int cast truncates, so fkje 5.0 gives "500". code is the order number that the
        // notice must carry as out_trade_no to be matched to this payment.
        string code = (string)r["data"]["code"], cents = ((int)(fkje * 100)).ToString();
        string notice = CouponPurchaseJobTests.PayXml("appid", AppId, "attach", "1", "bank_type", "CFT", "cash_fee", cents, "fee_type", "CNY", "is_subscribe", "Y",
            "mch_id", "1900000109", "nonce_str", "n998003", "openid", openid, "out_trade_no", code, "result_code", "SUCCESS", "return_code", "SUCCESS",
            "time_end", DateTime.Now.ToString("yyyyMMddHHmmss"), "total_fee", cents, "trade_type", "JSAPI", "transaction_id", "4200998003" + DateTime.Now.ToString("HHmmssfff"));
        // The handler is expected to answer a SUCCESS return_code once it takes the notice. Only
        // after that is the park asked what is still payable.
        Assert.Contains("<return_code><![CDATA[SUCCESS]]></return_code>",
            Http.PostAsync(Base + "WeChatPay.ashx?m_authId=0", new StringContent(notice, Encoding.UTF8, "text/xml")).Result.Content.ReadAsStringAsync().Result);

        // The park asked as KETUO's client asks it (the 停车服务 app id and secret of App_Data/settings.sql).
        var q = new JObject { ["parkId"] = 1, ["serviceCode"] = "getParkingPaymentInfo", ["ts"] = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString(),
            ["reqId"] = "req998003", ["plateNo"] = plate, ["freeTime"] = 0, ["freeMoney"] = 0 };
        // The key is the MD5 of every field present at this point, sorted by name in ordinal
        // order, joined as name=value with &, then followed by & and the secret. appId is added
        // afterwards, so it is left out of the signed string.
        q["key"] = Md5(string.Join("&", q.Properties().OrderBy(p => p.Name, StringComparer.Ordinal).Select(p => p.Name + "=" + p.Value)) + "&ketuosecret");
        q["appId"] = "app1";
        JObject park = JObject.Parse(Http.PostAsync("http://127.0.0.1:8221/ketuo/api/wec/GetParkingPaymentInfo", new StringContent(q.ToString(), Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);
        Assert.Equal(0, (int)park["resCode"]);
        // data arrives as a JSON string inside the JSON answer, so it is parsed a second time.
        // payable 0 means the 5 yuan paid plus the 5-yuan free hour cover the 10-yuan fee.
        Assert.Equal(0.0, (double)JObject.Parse((string)park["data"])["payable"]);
    }

    [Fact]
    public void TwoElectronicCoupons_AreBothWrittenOff()
    {
        const string plate = "粤B99804", openid = "oPark998004";
        int vipId = (int)Crm("VIP.REGISTER3", new { mobile = "13997" + new Random().Next(100000, 999999), vipName = "停车会员", unionid = openid + "u" })["data"]["vipId"];
        Sql("delete from WX_HYKHYXX where UNIONID='" + openid + "u'; insert into WX_HYKHYXX(UNIONID,HYID) values('" + openid + "u'," + vipId + ")");
        // Two coupon types of 3 yuan each, ending far in the future, so both are valid when the
        // payment is made.
        foreach (int type in new[] { 99804, 99805 })
            Crm("VIP.UPDATECOUPON", new { vipId, couponType = type, couponMoney = 3, couponEndTime = "2099-12-31", brief = "停车券" });
        // 2 hours begun at 5 yuan: 10 yuan, 6 of them paid with the two 3-yuan coupons.
        Http.GetStringAsync("http://127.0.0.1:8221/enter?plate=" + Uri.EscapeDataString(plate) +
            "&time=" + Uri.EscapeDataString(DateTime.Now.AddMinutes(-110).ToString("yyyy-MM-dd HH:mm:ss"))).Wait();

        var yhqcoupons = new[] { 99804, 99805 }.Select(t => new { couponType = t, couponMoney = 3.0, couponEndTime = "2099-12-31" }).ToArray();
        // parkPayMoney 10 is fkje 4 plus the two coupons' 6. jmje is 0 because no free hour is
        // used.
        JObject r = PostWx("WeChat.submitParkPay", Envelope(new { storeId = 1, carNo = plate, parkPayMoney = 10.0, jmje = 0.0, fkje = 4.0, type = 3, parkPrice = 5,
            inTime = DateTime.Now.AddMinutes(-110), yhqcoupons }, openid: openid, unionid: openid + "u"));
        Assert.Equal(0, (int)r["apiStatus"]);

        // A balance of 0 for each type shows that both coupons were written off, not only the
        // first.
        var left = Crm("VIP.GETCOUPON2", new { condType = 1, condValue = vipId.ToString() })["data"]["vipCardCoupons"];
        Assert.Equal(0.0, (double)left.Single(c => (int)c["couponType"] == 99804)["balance"]);
        Assert.Equal(0.0, (double)left.Single(c => (int)c["couponType"] == 99805)["balance"]);
    }

    [Fact]
    public void ElectronicCouponRefused_GivesBackTheOneWrittenOff()
    {
        const string plate = "粤B99806", openid = "oPark998006";
        int vipId = (int)Crm("VIP.REGISTER3", new { mobile = "13997" + new Random().Next(100000, 999999), vipName = "停车会员", unionid = openid + "u" })["data"]["vipId"];
        Sql("delete from WX_HYKHYXX where UNIONID='" + openid + "u'; insert into WX_HYKHYXX(UNIONID,HYID) values('" + openid + "u'," + vipId + ")");
        // The second coupon was spent elsewhere after the page listed it.
        Crm("VIP.UPDATECOUPON", new { vipId, couponType = 99806, couponMoney = 3, couponEndTime = "2099-12-31", brief = "停车券" });
        // Type 99807 is created with a balance of 0, while the submit below still claims 3 yuan of
        // it, so the submit is expected to be refused.
        Crm("VIP.UPDATECOUPON", new { vipId, couponType = 99807, couponMoney = 0, couponEndTime = "2099-12-31", brief = "停车券" });
        Http.GetStringAsync("http://127.0.0.1:8221/enter?plate=" + Uri.EscapeDataString(plate) +
            "&time=" + Uri.EscapeDataString(DateTime.Now.AddMinutes(-110).ToString("yyyy-MM-dd HH:mm:ss"))).Wait();

        var yhqcoupons = new[] { 99806, 99807 }.Select(t => new { couponType = t, couponMoney = 3.0, couponEndTime = "2099-12-31" }).ToArray();
        JObject r = PostWx("WeChat.submitParkPay", Envelope(new { storeId = 1, carNo = plate, parkPayMoney = 10.0, jmje = 0.0, fkje = 4.0, type = 3, parkPrice = 5,
            inTime = DateTime.Now.AddMinutes(-110), yhqcoupons }, openid: openid, unionid: openid + "u"));
        // apiStatus 1 marks the refused submit. Coupon 99806 must then be back at its full 3-yuan
        // balance.
        Assert.Equal(1, (int)r["apiStatus"]);

        var left = Crm("VIP.GETCOUPON2", new { condType = 1, condValue = vipId.ToString() })["data"]["vipCardCoupons"];
        Assert.Equal(3.0, (double)left.Single(c => (int)c["couponType"] == 99806)["balance"]);
    }

    [Fact]
    public void PointsRuleOfOneStore_AnswersThePointsUsableThere()
    {
        // A parking points rule counted at the member's points of the one store (FWFS 2): 100 points
        // to start, 100 points for 5 yuan; the member has 350 points at store 998101.
        Sql("delete from HYK_JFDHBL where MDID=998101; delete from HYK_MDJF where HYID=998101;" +
            "insert into HYK_JFDHBL(JLBH,KSRQ,JSRQ,FWFS,HYKTYPE,QDJF,DHJF,DHJE,LX,STATUS,MDID) values(998101,now()-interval 1 day,now()+interval 1 day,2,1,100,100,5,1,2,998101);" +
            "insert into HYK_MDJF(HYID,MDID,WCLJF) values(998101,998101,350)");

        // With 350 points, a start of 100 and 100 points per 5 yuan, the test expects 300 points
        // usable for 15 yuan. The 50 points left over do not make another unit. jlbh names the
        // rule that was applied.
        JObject r = PostWx("WeChat.findJifenMoney", Envelope(new { VipType = 1, StoreId = 998101, HYID = 998101 }));
        Assert.Equal(0, (int)r["apiStatus"]);
        Assert.Equal(998101, (int)r["data"]["jlbh"]);
        Assert.Equal(300.0, (double)r["data"]["sjdhjf"]);
        Assert.Equal(15.0, (double)r["data"]["sjdhje"]);

        // Exactly 300 points: the last whole unit counts too.
        Sql("update HYK_MDJF set WCLJF=300 where HYID=998101");
        // At exactly 300 points the result is unchanged, so a balance equal to a whole number of
        // units is not cut down by one.
        r = PostWx("WeChat.findJifenMoney", Envelope(new { VipType = 1, StoreId = 998101, HYID = 998101 }));
        Assert.Equal(300.0, (double)r["data"]["sjdhjf"]);
        Assert.Equal(15.0, (double)r["data"]["sjdhje"]);
    }
}
