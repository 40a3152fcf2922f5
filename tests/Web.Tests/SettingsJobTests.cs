/*
 * Drives three server jobs over HTTP and checks their effects in the replies, the database and the
 * CRM service. Each test seeds its own rows with Sql or registers a member through Crm, using
 * fixed ids that are deleted and inserted again, so a rerun starts from the same state. It then
 * calls the handler with an envelope built by Body. The sign-in test depends on call order,
 * because the second call must see the record the first call left. The last test copies files into
 * the web project and deletes them in a finally block.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static WebTests;

// Jobs that need the schema, settings and data files of the program, through HTTP after ./start.sh: the daily
// sign-in (MOBILE_SIGN, points at CrmStandIn), a parking fee paid by WeChat Pay (停车服务 -> KETUO at
// ParkStandIn, notification at WeChatPay.ashx) and the access token kept in XMLFile10.xml.
public class SettingsJobTests
{
    /// <summary>
    /// Wraps data in the signed envelope from WebTests.Envelope. The unionid is always the openid
    /// with "u" appended, and that is the value the seeding SQL links to a member in WX_HYKHYXX.
    /// </summary>
    static string Body(object data, string openid) => Envelope(data, openid: openid, unionid: openid + "u");

    [Fact]
    public void VipSign_GivesPointsOncePerDay()
    {
        // A random mobile number keeps repeated runs from clashing on the mobile. The returned
        // vipId becomes the HYID that the handler finds for unionid oSet998001u.
        int vipId = (int)Crm("VIP.REGISTER3", new { mobile = "13998" + new Random().Next(100000, 999999), vipName = "签到会员", unionid = "oSet998001u" })["data"]["vipId"];
        // Links the unionid to the new member, then rebuilds sign-in rule 998001. The rule runs
        // from yesterday to tomorrow and grants 5 points to card type 1, which is the 5 asserted
        // below.
        Sql("delete from WX_HYKHYXX where UNIONID='oSet998001u'; insert into WX_HYKHYXX(UNIONID,HYID) values('oSet998001u'," + vipId + ");" +
            "delete from MOBILE_SIGN_GZ where JLBH=998001; delete from MOBILE_SIGN_GZMX where JLBH=998001;" +
            "insert into MOBILE_SIGN_GZ(JLBH,STATUS,KSRQ,JSRQ,COUNTS) values(998001,2,curdate()-interval 1 day,curdate()+interval 1 day,7);" +
            "insert into MOBILE_SIGN_GZMX(JLBH,HYKTYPE,ZSJF) values(998001,1,5)");

        JObject r = PostWx("WeChat.submitVipSign", Body(new { }, "oSet998001"));
        Assert.Equal(0, (int)r["apiStatus"]);
        Assert.Equal("恭喜您签到成功，获得积分：5", (string)r["data"]["prompt"]);
        // Reads the balance back from the CRM service to show that the 5 points were booked, not
        // only announced in the prompt.
        Assert.Equal(5.0, (double)Crm("VIP.GETVIPCARD", new { condType = 1, condValue = vipId.ToString() })["data"]["validPoint"]);

        // Same member on the same day: the call must be refused with apiStatus 1, and the balance
        // must stay at 5, so no points are granted twice.
        r = PostWx("WeChat.submitVipSign", Body(new { }, "oSet998001"));
        Assert.Equal(1, (int)r["apiStatus"]);
        Assert.StartsWith("亲。每天只能签到一次哦。", (string)r["info"]);
        Assert.Equal(5.0, (double)Crm("VIP.GETVIPCARD", new { condType = 1, condValue = vipId.ToString() })["data"]["validPoint"]);
    }

    [Fact]
    public void ParkingFeePaidWithWeChatPay_ReachesCarPark()
    {
        // The plate is entered at the car park service on port 8221. 130 minutes begins a third
        // hour, so the fee is 3 × 5 = 15 yuan, which matches parkPayMoney here and the 1500 fen in
        // the notification.
        const string plate = "粤B99801";
        // The car entered 130 minutes ago: 3 hours begun at 5 yuan.
        Http.GetStringAsync("http://127.0.0.1:8221/enter?plate=" + Uri.EscapeDataString(plate) +
            "&time=" + Uri.EscapeDataString(DateTime.Now.AddMinutes(-130).ToString("yyyy-MM-dd HH:mm:ss"))).Wait();
        // Removes any member link for this unionid, so the payment runs for a user with no linked
        // member.
        Sql("delete from WX_HYKHYXX where UNIONID='oSet998002u'");

        // The data.code of the reply is the order number, and the pay notification must quote it
        // as out_trade_no.
        JObject r = PostWx("WeChat.submitParkPay", Body(new { storeId = 1, carNo = plate, parkPayMoney = 15, fkje = 15, type = 3, parkPrice = 5, inTime = DateTime.Now.AddMinutes(-130) }, "oSet998002"));
        Assert.Equal(0, (int)r["apiStatus"]);
        string code = (string)r["data"]["code"];
        // Builds the payment notification from name/value pairs. cash_fee and total_fee are in
        // fen, so 1500 is the 15 yuan above. transaction_id gets a time suffix so that each run
        // sends a new one.
        string notice = CouponPurchaseJobTests.PayXml("appid", AppId, "attach", "1", "bank_type", "CFT", "cash_fee", "1500", "fee_type", "CNY", "is_subscribe", "Y",
            "mch_id", "1900000109", "nonce_str", "n998002", "openid", "oSet998002", "out_trade_no", code, "result_code", "SUCCESS", "return_code", "SUCCESS",
            "time_end", DateTime.Now.ToString("yyyyMMddHHmmss"), "total_fee", "1500", "trade_type", "JSAPI", "transaction_id", "4200998002" + DateTime.Now.ToString("HHmmssfff"));
        // Posts the XML to the payment notification endpoint, which must answer with a SUCCESS
        // return_code.
        string answer = Http.PostAsync(Base + "WeChatPay.ashx?m_authId=0", new StringContent(notice, Encoding.UTF8, "text/xml")).Result.Content.ReadAsStringAsync().Result;
        Assert.Contains("<return_code><![CDATA[SUCCESS]]></return_code>", answer);

        // The paid order must appear as a parking record with STATUS 1. It is found through the
        // item of payment type 4 whose DKBZ holds the order code.
        Assert.Equal("1", Scalar("select L.STATUS from WX_PARKJL L join WX_PARKJLITEM I on I.JYBH=L.JYBH where I.ZFLX=4 and I.DKBZ='" + code + "'"));
        // Querying the fee again after payment must give 0, which shows that the payment reached
        // the car park service and not only the database.
        JToken fee = PostWx("WeChat.getParkDiscountRuleNew", Body(new { storeId = 1, carNo = plate }, "oSet998002"))["data"];
        Assert.Equal(0.0, (double)fee["totalFee"]);
    }

    [Fact]
    public void AccessToken_SubmittedIsAnswered()
    {
        // Clock ticks make the token unique per run, so the read-back cannot pass on a value left
        // by an earlier run.
        string token = "tok998" + DateTime.Now.Ticks;
        string submit = "{\"publicId\":\"1\",\"access_token\":\"" + token + "\",\"ticket\":\"tk998\",\"tokenVaildTime\":\"7200\",\"ticket_wxcard\":\"wc998\"}";
        JObject s = Post("WeChatInteractiveHandler.ashx?service=WeChat.submitAccessToken&m_authId=0", submit);
        Assert.Equal(0, (int)s["apiStatus"]);

        // The body of getAccessToken is only the public id "1". All three values written above
        // must come back.
        JToken d = Post("WeChatInteractiveHandler.ashx?service=WeChat.getAccessToken&m_authId=0", "1")["data"];
        Assert.Equal(token, (string)d["access_token"]);
        Assert.Equal("tk998", (string)d["ticket"]);
        Assert.Equal("wc998", (string)d["ticket_wxcard"]);
    }

    // Two accounts whose public id and auth id run together into the same digits (1 and 23, 12 and 3) keep their own token.
    [Fact]
    public void AccessToken_KeptPerAccount()
    {
        // The web project folder, three levels up from the test binaries.
        string web = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../003_CrmAppServerWeb/");
        // One file takes the plain joined name (1 and 23, or 12 and 3, both give 123) and one file
        // takes each separated name. All three are copied from XMLFile10.xml, and any existing
        // file is overwritten.
        string[] files = { "XMLFile123.xml", "XMLFile1_23.xml", "XMLFile12_3.xml" };
        foreach (string f in files)
            File.Copy(web + "XMLFile10.xml", web + f, true);
        try
        {
            // Writes tok1_23 for public id 1 under auth id 23, and tok12_3 for public id 12 under
            // auth id 3, each in its own request.
            foreach (string[] a in new[] { new[] { "1", "23" }, new[] { "12", "3" } })
                Assert.Equal(0, (int)Post("WeChatInteractiveHandler.ashx?service=WeChat.submitAccessToken&m_authId=" + a[1], "{\"publicId\":\"" + a[0] +
                    "\",\"access_token\":\"tok" + a[0] + "_" + a[1] + "\",\"ticket\":\"\",\"tokenVaildTime\":\"7200\",\"ticket_wxcard\":\"\"}")["apiStatus"]);
            // Public id 1 under auth id 23 must read tok1_23. If both accounts shared one file,
            // the later write, tok12_3, would come back instead.
            Assert.Equal("tok1_23", (string)Post("WeChatInteractiveHandler.ashx?service=WeChat.getAccessToken&m_authId=23", "1")["data"]["access_token"]);
        }
        finally
        {
            // Runs even when an assertion failed, so the copies never remain for later runs.
            foreach (string f in files)
                File.Delete(web + f);
        }
    }
}
