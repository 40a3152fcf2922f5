/*
 * Sets up a coupon purchase rule and a CRM member in the database, then follows one purchase
 * through the rule list, the order placed at WeChat Pay, a signed payment notification and the
 * coupon the CRM then holds. PayXml builds the signed XML for both the order query and the
 * notification, and CouponRefundJobTests reuses it. The second test needs no payment: it checks
 * how a money cap counts a coupon bought by code.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static WebTests;

// Buying a coupon with WeChat Pay through HTTP after ./start.sh: the page lists the purchasable coupons
// (WeChat.getBuyCouponRuleList), places the order (WeChat.submitBuyCouponUnifiedorder -> PaymentLib ->
// PayWxStandIn at api.mch.weixin.qq.com), WeChat Pay's result notification arrives at WeChatPay.ashx
// (CLLX 1), and the program issues the coupon at the CRM platform (VIP.UPDATECOUPON -> CrmStandIn).
public class CouponPurchaseJobTests
{
    /// <summary>
    /// The buying member's openid; its unionid, Oid + "u", is the value linked in WX_HYKHYXX.
    /// </summary>
    const string Oid = "oWx995001";

    static string Body(object data) => Envelope(data, openid: Oid, unionid: Oid + "u");

    // A WeChat Pay XML message, signed with the merchant key.
    internal static string PayXml(params string[] kv)
    {
        // Pairs up kv as key, value. An odd count drops the last element, and a repeated key makes
        // ToDictionary throw.
        var f = Enumerable.Range(0, kv.Length / 2).ToDictionary(i => kv[2 * i], i => kv[2 * i + 1]);
        // The sign input is every key in ordinal order as key=value joined by &, then "&key=" and
        // PayKey, passed to Md5, as in WeChat Pay's MD5 signing.
        string sign = Md5(string.Join("&", f.Keys.OrderBy(k => k, StringComparer.Ordinal).Select(k => k + "=" + f[k])) + "&key=" + PayKey);
        // Fields keep the order they were given in, values go in unescaped, and sign comes last.
        return "<xml>" + string.Concat(f.Select(p => "<" + p.Key + ">" + p.Value + "</" + p.Key + ">")) + "<sign>" + sign + "</sign></xml>";
    }

    [Fact]
    public void CouponBoughtWithWeChatPay_IsIssuedToMember()
    {
        int vipId = (int)Crm("VIP.REGISTER3", new { mobile = "13995" + new Random().Next(100000, 999999), vipName = "买券会员", unionid = Oid + "u" })["data"]["vipId"];
        Sql("delete from WX_HYKHYXX where UNIONID='oWx995001u'; insert into WX_HYKHYXX(UNIONID,HYID) values('oWx995001u'," + vipId + ");" +
            "delete from WX_BUGCOUPONDYD where JLBH=995001; delete from WX_BUGCOUPONDYDITEM where JLBH=995001; delete from WX_BUGCOUPONDYDITEM_HYKTYPE where JLBH=995001;" +
            "delete from WX_BUGCOUPONDYD_MD where JLBH=995001; delete from YHQDEF where YHQID=995001; delete from WX_BUGCOUPON_LIMIT_HY where JLBH=995001;" +
            "insert into YHQDEF(YHQID,YHQMC) values(995001,'买券测试券');" +
            "insert into WX_BUGCOUPONDYD(JLBH,STATUS,PUBLICID,KSSJ,JSSJ,MDID,RZMDID) values(995001,2,1,now()-interval 1 day,now()+interval 1 day,1,1);" +
            "insert into WX_BUGCOUPONDYD_MD(JLBH,MDID) values(995001,1);" +
            "insert into WX_BUGCOUPONDYDITEM(JLBH,YHQID,PAYMONEY,YHQJE,JSRQ,JSMC,LIMIT1,LIMIT_HY,LIMIT_DAY,ENDTIME) values(995001,995001,990,20,'2099-12-31','20元券',0,2,0,now()-interval 1 hour);" +
            "insert into WX_BUGCOUPONDYDITEM_HYKTYPE(JLBH,YHQID,HYKTYPE,LIMIT_HYKTYPE) values(995001,995001,1,0)");

        // Single throws unless exactly one listed rule has billId 995001.
        JToken rule = PostWx("WeChat.getBuyCouponRuleList", Body(new { storeId = 1 }))["data"].Single(t => (int)t["billId"] == 995001);
        Assert.Equal("买券测试券", (string)rule["couponName"]);
        Assert.Equal(990, (int)rule["payMoney"]);
        Assert.Equal(1, (int)rule["canRecieve"]);

        JObject r = PostWx("WeChat.submitBuyCouponUnifiedorder", Body(new { billId = 995001, storeId = 1, couponId = 995001, quantity = 1, totalMoney = 990, couponMoney = 20 }));
        Assert.Equal(0, (int)r["apiStatus"]);
        string code = (string)r["data"]["code"];
        Assert.StartsWith("prepay_id=wx", (string)r["data"]["jsApi"]["package"]);
        // buyNote shows the 990 fen as 9.9 yuan, next to the coupon's 20.
        Assert.Equal("您花费9.9元购买20元券，点击确认进行支付。", (string)r["data"]["buyNote"]);
        // The order stands at WeChat Pay (the stand-in), unpaid.
        string q = Http.PostAsync("http://127.0.0.1:8241/pay/orderquery", new StringContent(PayXml("appid", AppId, "mch_id", "1900000109", "nonce_str", "n995001", "out_trade_no", code))).Result.Content.ReadAsStringAsync().Result;
        Assert.Contains("NOTPAY", q);
        // NOTPAY before any notification. The CDATA wrappers are stripped so the fee can be
        // matched as plain XML.
        Assert.Contains("<total_fee>990</total_fee>", q.Replace("<![CDATA[", "").Replace("]]>", ""));

        // The time of day down to milliseconds makes the transaction id differ between runs.
        string tid = "4200995001" + DateTime.Now.ToString("HHmmssfff");
        // Every field is signed; total_fee and cash_fee repeat the 990 fen, and out_trade_no ties
        // the notice to the order.
        string notice = PayXml("appid", AppId, "attach", "1", "bank_type", "CFT", "cash_fee", "990", "fee_type", "CNY", "is_subscribe", "Y", "mch_id", "1900000109",
            "nonce_str", "n995002", "openid", Oid, "out_trade_no", code, "result_code", "SUCCESS", "return_code", "SUCCESS",
            "time_end", DateTime.Now.ToString("yyyyMMddHHmmss"), "total_fee", "990", "trade_type", "JSAPI", "transaction_id", tid);
        string answer = Http.PostAsync(Base + "WeChatPay.ashx?m_authId=0", new StringContent(notice, Encoding.UTF8, "text/xml")).Result.Content.ReadAsStringAsync().Result;
        // The handler acknowledges with SUCCESS inside CDATA.
        Assert.Contains("<return_code><![CDATA[SUCCESS]]></return_code>", answer);

        // One payment row: STATUS 1, CLLX 1, 990 with two decimals, and the transaction id from
        // the notice.
        Assert.Equal("1|1|990.00|" + tid, Scalar("select concat_ws('|',STATUS,CLLX,JE,TRANSACTIONID) from WX_PAYJL where CODE='" + code + "'"));
        JToken coupon = Crm("VIP.GETCOUPON2", new { condType = 1, condValue = vipId.ToString() })["data"]["vipCardCoupons"].Single();
        Assert.Equal(995001, (int)coupon["couponType"]);
        Assert.Equal(20.0, (double)coupon["balance"]);
        // The balance 20 and the end date come from YHQJE and JSRQ of the rule item.
        Assert.Equal("2099-12-31", (string)coupon["couponEndTime"]);
    }

    // WeChat.submitBuyCodeCoupon: the bill's money cap (LIMITMONEY in fen) counts the yuan fraction of the order's
    // total money (fen): 9 yuan used, 1.50 more passes a cap of 10 yuan.
    [Fact]
    public void BuyCodeCoupon_MoneyCapCountsTheFraction()
    {
        int vipId = (int)Crm("VIP.REGISTER3", new { mobile = "13995" + new Random().Next(100000, 999999), vipName = "限额会员", unionid = "oWx995011u" })["data"]["vipId"];
        // LIMITMONEY 1000 fen is a 10 yuan cap, and SENDMONEY already records 9 spent.
        Sql("delete from WX_HYKHYXX where UNIONID='oWx995011u'; insert into WX_HYKHYXX(UNIONID,HYID) values('oWx995011u'," + vipId + ");" +
            "delete from BUYCOUPONGZ_COUPON where JLBH=995011; delete from BUYCOUPONGZ_LIMIT where JLBH=995011;" +
            "insert into BUYCOUPONGZ_COUPON(JLBH,HYKTYPE,YHQID,MDID,JE,DHJE,JSMC,JSRQ,LIMITMONEY,LIMITCONTENT) values(995011,1,995011,1,20,9.9,'20元券','2099-12-31',1000,'已达限额');" +
            "insert into BUYCOUPONGZ_LIMIT(JLBH,HYKTYPE,MDID,YHQID,SENDMONEY,DJJE) values(995011,1,1,995011,9,0)");
        // totalMoney 150 fen is 1.50 yuan, and 9 + 1.50 = 10.50 goes over 10. Cut to whole yuan it
        // would be 9 + 1 = 10, exactly at the cap.
        JObject r = PostWx("WeChat.submitBuyCodeCoupon", Envelope(new { rePay = 0, billId = 995011, storeId = 1, couponId = 995011, code = "C995011", totalMoney = 150,
            timeStart = "20300101000000", timeEnd = "20300101001000" }, openid: "oWx995011", unionid: "oWx995011u"));
        // Refused with apiStatus 1 and the LIMITCONTENT text.
        Assert.Equal("1:已达限额", (int)r["apiStatus"] + ":" + (string)r["info"]);
    }
}
