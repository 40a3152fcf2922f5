/*
 * Each refund test writes its own purchase rule and member, places a coupon order and gets it
 * marked paid. It then calls WeChat.submitBuyCouponRefundOrder with the order code and checks the
 * payment row and the coupon balance. The first test pays through GiftCardJobTests.Paid; the
 * second skips that and only posts a signed notification to WeChatPay.ashx. The third test reads
 * message rows instead: it writes a template with its fields and checks the text built from them.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static WebTests;

// Refunding a coupon bought with WeChat Pay, through HTTP after ./start.sh: the paid order
// (WeChat.submitBuyCouponUnifiedorder, paid at PayWxStandIn and notified) is refunded by
// WeChat.submitBuyCouponRefundOrder: the coupon is taken back at the CRM platform and the payment refunded.
public class CouponRefundJobTests
{
    /// <summary>
    /// The member's openid; its unionid, Oid + "u", is the one linked in WX_HYKHYXX.
    /// </summary>
    const string Oid = "oRf993051";

    [Fact]
    public void PaidCouponOrder_IsRefunded()
    {
        int vipId = (int)Crm("VIP.REGISTER3", new { mobile = "13993" + new Random().Next(100000, 999999), vipName = "退券会员", unionid = Oid + "u" })["data"]["vipId"];
        // Rule 993051 sells coupon 993051 worth 20 for 990 fen to card type 1 at store 1, is open
        // from yesterday to tomorrow, and has LIMIT_HY 2.
        Sql("delete from WX_HYKHYXX where UNIONID='oRf993051u'; insert into WX_HYKHYXX(UNIONID,HYID) values('oRf993051u'," + vipId + ");" +
            "delete from WX_BUGCOUPONDYD where JLBH=993051; delete from WX_BUGCOUPONDYDITEM where JLBH=993051; delete from WX_BUGCOUPONDYDITEM_HYKTYPE where JLBH=993051;" +
            "delete from WX_BUGCOUPONDYD_MD where JLBH=993051; delete from YHQDEF where YHQID=993051; delete from WX_BUGCOUPON_LIMIT_HY where JLBH=993051;" +
            "insert into YHQDEF(YHQID,YHQMC) values(993051,'退款测试券');" +
            "insert into WX_BUGCOUPONDYD(JLBH,STATUS,PUBLICID,KSSJ,JSSJ,MDID,RZMDID) values(993051,2,1,now()-interval 1 day,now()+interval 1 day,1,1);" +
            "insert into WX_BUGCOUPONDYD_MD(JLBH,MDID) values(993051,1);" +
            "insert into WX_BUGCOUPONDYDITEM(JLBH,YHQID,PAYMONEY,YHQJE,JSRQ,JSMC,LIMIT1,LIMIT_HY,LIMIT_DAY,ENDTIME) values(993051,993051,990,20,'2099-12-31','20元券',0,2,0,now()-interval 1 hour);" +
            "insert into WX_BUGCOUPONDYDITEM_HYKTYPE(JLBH,YHQID,HYKTYPE,LIMIT_HYKTYPE) values(993051,993051,1,0)");
        // Builds the same member's envelope for every call.
        string body(object data) => Envelope(data, openid: Oid, unionid: Oid + "u");
        string code = (string)PostWx("WeChat.submitBuyCouponUnifiedorder", body(new { billId = 993051, storeId = 1, couponId = 993051, quantity = 1, totalMoney = 990, couponMoney = 20 }))["data"]["code"];
        GiftCardJobTests.Paid(code, Oid, "990");
        // Reads the first coupon only; the member is newly registered, so it holds just this one.
        Func<double> balance = () => (double)Crm("VIP.GETCOUPON2", new { condType = 1, condValue = vipId.ToString() })["data"]["vipCardCoupons"][0]["balance"];
        Assert.Equal(20.0, balance());

        JObject r = PostWx("WeChat.submitBuyCouponRefundOrder", body(new { code }));
        // An empty info and apiStatus 0 come first, before the row and the balance are checked.
        Assert.Equal("", (string)r["info"]);
        Assert.Equal(0, (int)r["apiStatus"]);
        Assert.Equal("2", Scalar("select STATUS from WX_PAYJL where CODE='" + code + "'"));
        // STATUS 2 and a zero balance after the refund.
        Assert.Equal(0.0, balance());
    }

    // WeChat Pay refuses the refund (the order was never marked paid there): the order stays paid, not refunded.
    [Fact]
    public void RefusedRefund_LeavesOrderPaid()
    {
        const string oid = "oRf993052";
        int vipId = (int)Crm("VIP.REGISTER3", new { mobile = "13993" + new Random().Next(100000, 999999), vipName = "退券会员", unionid = oid + "u" })["data"]["vipId"];
        Sql("delete from WX_HYKHYXX where UNIONID='oRf993052u'; insert into WX_HYKHYXX(UNIONID,HYID) values('oRf993052u'," + vipId + ");" +
            "delete from WX_BUGCOUPONDYD where JLBH=993052; delete from WX_BUGCOUPONDYDITEM where JLBH=993052; delete from WX_BUGCOUPONDYDITEM_HYKTYPE where JLBH=993052;" +
            "delete from WX_BUGCOUPONDYD_MD where JLBH=993052; delete from YHQDEF where YHQID=993052; delete from WX_BUGCOUPON_LIMIT_HY where JLBH=993052;" +
            "insert into YHQDEF(YHQID,YHQMC) values(993052,'退款测试券');" +
            "insert into WX_BUGCOUPONDYD(JLBH,STATUS,PUBLICID,KSSJ,JSSJ,MDID,RZMDID) values(993052,2,1,now()-interval 1 day,now()+interval 1 day,1,1);" +
            "insert into WX_BUGCOUPONDYD_MD(JLBH,MDID) values(993052,1);" +
            "insert into WX_BUGCOUPONDYDITEM(JLBH,YHQID,PAYMONEY,YHQJE,JSRQ,JSMC,LIMIT1,LIMIT_HY,LIMIT_DAY,ENDTIME) values(993052,993052,990,20,'2099-12-31','20元券',0,2,0,now()-interval 1 hour);" +
            "insert into WX_BUGCOUPONDYDITEM_HYKTYPE(JLBH,YHQID,HYKTYPE,LIMIT_HYKTYPE) values(993052,993052,1,0)");
        string body(object data) => Envelope(data, openid: oid, unionid: oid + "u");
        string code = (string)PostWx("WeChat.submitBuyCouponUnifiedorder", body(new { billId = 993052, storeId = 1, couponId = 993052, quantity = 1, totalMoney = 990, couponMoney = 20 }))["data"]["code"];
        // nonce_str comes from the code and transaction_id from the time, so each run sends new
        // values.
        string notice = CouponPurchaseJobTests.PayXml("appid", AppId, "attach", "1", "bank_type", "CFT", "cash_fee", "990", "fee_type", "CNY", "is_subscribe", "Y",
            "mch_id", "1900000109", "nonce_str", "n" + code, "openid", oid, "out_trade_no", code, "result_code", "SUCCESS", "return_code", "SUCCESS",
            "time_end", DateTime.Now.ToString("yyyyMMddHHmmss"), "total_fee", "990", "trade_type", "JSAPI", "transaction_id", "42" + DateTime.Now.ToString("yyyyMMddHHmmssfff"));
        // The answer is not read; the row check after it shows STATUS 1.
        Http.PostAsync(Base + "WeChatPay.ashx?m_authId=0", new StringContent(notice, Encoding.UTF8, "text/xml")).Wait();
        Assert.Equal("1", Scalar("select STATUS from WX_PAYJL where CODE='" + code + "'"));

        JObject r = PostWx("WeChat.submitBuyCouponRefundOrder", body(new { code }));
        // The refund is refused with apiStatus 1, and STATUS stays unchanged.
        Assert.Equal(1, (int)r["apiStatus"]);
        Assert.Equal("1", Scalar("select STATUS from WX_PAYJL where CODE='" + code + "'"));
    }

    // The coupon messages of the mini-program (WeChatInteractiveHandler WeChat.getCouponRecords, publicid 9000 and up):
    // a template field of value type 1 ("select:COLUMN") takes the column of the message's own WX_SENDYHQMSG row.
    [Fact]
    public void AppCouponMessage_FillsFieldsFromTheMessageRow()
    {
        // Message 993061 belongs to store 7 and openid oMsg993061. Field 993061 has value type 0
        // and a fixed text; fields 993062 and 993063 have type 1 and name OPENID and MDID.
        Sql("delete from WX_SENDYHQMSG where JLBH=993061; delete from WECHAT_ACTIVITY where ID=993061; delete from WECHAT_MESSAGETEMPLATE where ID=993061;" +
            "delete from WECHAT_MESSAGETEMPLATE_DETAIL where ID in (993061,993062,993063); delete from WECHAT_ACTIVITY_DETAIL_C where ACTIVITYID=993061;" +
            "insert into WX_SENDYHQMSG(ACTIVITYID,JLBH,MDID,OPENID,SENDTIME,FORMID,BJ_TX) values(993061,993061,7,'oMsg993061',now()-interval 1 hour,'form993061',0);" +
            "insert into WECHAT_ACTIVITY(ID,MESSAGETEMPLATEID,ACTIVITYURL) values(993061,993061,'pages/coupon');" +
            "insert into WECHAT_MESSAGETEMPLATE(ID,TEMPLATEID) values(993061,'tpl993061');" +
            "insert into WECHAT_MESSAGETEMPLATE_DETAIL(ID,COLVALUETYPE,COLNAMETYPE_T,COLNAMETYPE) values(993061,0,'keyword1','k1'),(993062,1,'keyword2','k2'),(993063,1,'keyword3','k3');" +
            "insert into WECHAT_ACTIVITY_DETAIL_C(ACTIVITYID,MESSAGETEMPLATEDETAILID,COLVALUE) values(993061,993061,'领券成功'),(993061,993062,'select:OPENID'),(993061,993063,'select:MDID')");
        // The body carries only a publicid; the test finds its own message by jlbh below.
        JObject r = Post("WeChatInteractiveHandler.ashx?service=WeChat.getCouponRecords&m_authId=0", "{\"publicid\":9001}");
        Assert.Equal(0, (int)r["apiStatus"]);
        // poststr is a JSON string inside the response, so it is parsed a second time to reach its
        // data.
        JToken data = JObject.Parse((string)r["data"].First(m => (int)m["jlbh"] == 993061)["poststr"])["data"];
        // The fixed text, the row's OPENID and its MDID 7, joined by spaces.
        Assert.Equal("领券成功 oMsg993061 7", data["keyword1"]["value"] + " " + data["keyword2"]["value"] + " " + data["keyword3"]["value"]);
    }
}
