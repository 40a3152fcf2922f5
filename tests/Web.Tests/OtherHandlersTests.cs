/*
 * Drives several HTTP handlers of the running web application end to end. Each test seeds or
 * clears rows with Sql, calls a handler through Get, Post or the raw-body PostRaw, then checks the
 * reply and reads the database back with Scalar. Rows use fixed keys such as 993001 and T993001,
 * and each test deletes them before inserting again, so a rerun starts from the same state. Notify
 * builds a signed payment notification that two tests share; the only difference between them is
 * the key used for the sign.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static WebTests;

// WeChatInteractiveHandler.ashx, CrmHandler.ashx, WeChatPay.ashx and WebForm1.aspx through HTTP, after ./start.sh.
public class OtherHandlersTests
{
    /// <summary>
    /// Sends the body unchanged with a JSON content type and returns the reply as raw text rather
    /// than a JObject, because the payment endpoint answers XML or plain text; it blocks on .Result
    /// for both the send and the read.
    /// </summary>
    static string PostRaw(string path, string body) =>
        Http.PostAsync(Base + path, new StringContent(body, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;

    /// <summary>
    /// Each row names a page, a text its reply must contain, and whether the reply must also report
    /// a successful database connection; only the interactive handler is checked for that.
    /// </summary>
    [Theory]
    [InlineData("WeChatInteractiveHandler.ashx", "WeChatInteractiveHandler 已可响应请求", true)]
    [InlineData("CrmHandler.ashx", "CrmHandler 已可响应请求", false)]
    [InlineData("WebForm1.aspx", "<title>", false)]
    public void HealthCheck_Answers(string path, string line, bool db)
    {
        string page = Get(path);
        Assert.Contains(line, page);
        if (db) Assert.Contains("连接到数据库成功", page);
    }

    [Fact]
    public void Interactive_KeywordReply_AnswersAndLogs()
    {
        // Clears and then seeds one keyword rule: ask 993001 with keyword 营业时间 for public account
        // 993001, a text-type answer rule and its answer. It also empties the word log, so the
        // final read finds only this call's row.
        Sql("delete from WX_ASKRESPONDDATA where ASKID=993001; delete from WX_ANSWER where ASKID=993001;" +
            "delete from WX_ANSWERGZDEF where JLBH=993001; delete from WX_WORD_ZLOG where ASKID=993001;" +
            "insert into WX_ASKRESPONDDATA(ASKID,ASK,TYPE,STATUS,PUBLICID) values(993001,'营业时间',1,1,993001);" +
            "insert into WX_ANSWERGZDEF(JLBH,TYPE) values(993001,'text');" +
            "insert into WX_ANSWER(GZJLBH,ASKID,ANSWER) values(993001,993001,'每天10点到22点')");
        // The content 请问营业时间 only contains the keyword rather than equalling it, yet the test
        // expects a match. The reply must carry the ask id, the message type and an XML message
        // with the answer inside a CDATA Content element.
        JObject r = Post("WeChatInteractiveHandler.ashx?service=WeChat.submitKeyWordLoadBalance&m_authId=0",
            "{\"sOpenId\":\"oKw993\",\"iPublicId\":993001,\"sContent\":\"请问营业时间\"}");
        Assert.Equal(0, (int)r["apiStatus"]);
        Assert.Equal(993001, (int)r["data"]["iAskid"]);
        Assert.Equal("text", (string)r["data"]["sMsgType"]);
        Assert.Contains("<Content><![CDATA[每天10点到22点]]></Content>", (string)r["data"]["sXmlString"]);
        // The handler must also log the question; openid and message are concatenated so that one
        // Scalar read checks both columns.
        Assert.Equal("oKw993 请问营业时间", Scalar("select concat(OPENID,' ',MSG) from WX_WORD_ZLOG where ASKID=993001"));
    }

    [Fact]
    public void Crm_CouponOrderRefund_RefusesOtherMembersCard()
    {
        // Seeds order T993002 with STATUS 1 for member 993001 with its coupon line, and two
        // members whose cards are C993001 and C993002.
        Sql("delete from WX_PAYJL where CODE='T993002'; delete from WX_PAYJL_YHQ where CODE='T993002'; delete from HYK_HYXX where HYID in (993001,993002);" +
            "insert into WX_PAYJL(CODE,OPENID,CLLX,JE,STATUS,PUBLICID,HYID,GZJLBH,HYKTYPE) values('T993002','oCrm993',1,100,1,1,993001,993001,1);" +
            "insert into WX_PAYJL_YHQ(CODE,YHQID,SL,BILLMDID,SETMONEY,YHQJSRQ) values('T993002',993001,1,1,1,'2030-12-31');" +
            "insert into HYK_HYXX(HYID,HYK_NO) values(993001,'C993001'),(993002,'C993002')");
        // Asks for a refund using card C993002, which belongs to member 993002 rather than the
        // buyer 993001.
        JObject r = Post("CrmHandler.ashx?service=Crm.submitCouponOrderRefund&m_authId=0",
            "{\"data\":{\"code\":\"T993002\",\"totalMoney\":100,\"cardNo\":\"C993002\"}}");
        // The refusal comes back as apiStatus 1 with the card-mismatch message, and STATUS still
        // being 1 shows the order row was not changed.
        Assert.Equal(1, (int)r["apiStatus"]);
        Assert.Equal("此卡不是下单的会员卡！", (string)r["info"]);
        Assert.Equal("1", Scalar("select STATUS from WX_PAYJL where CODE='T993002'"));
    }

    // A WeChat Pay result notification: sign = MD5(sorted key=value&...&key=KEY), upper hex.
    static string Notify(bool rightSign)
    {
        // Resets order T993001 to unpaid (STATUS 0, amount 1.00) with a pending WX_PAYJL_TM row
        // and no WX_PAY_CLJL record, so both payment tests start from the same order.
        Sql("delete from WX_PAYJL where CODE='T993001'; delete from WX_PAYJL_TM where CODE='T993001'; delete from WX_PAY_CLJL where CODE='T993001';" +
            "insert into WX_PAYJL(CODE,OPENID,UNIONID,CLLX,JE,STATUS,PUBLICID,HYID) values('T993001','oPay993','uPay993',0,1.00,0,1,993001);" +
            "insert into WX_PAYJL_TM(CODE,OPENID,UNIONID,CLLX,JE,PUBLICID,HYID) values('T993001','oPay993','uPay993',0,100,1,993001)");
        // The notification fields, all as strings; total_fee 100 equals the order's 1.00 because
        // WeChat Pay counts in fen, and out_trade_no ties the notification to T993001.
        var f = new JObject
        {
            ["appid"] = AppId, ["mch_id"] = "1900000109", ["nonce_str"] = "n993", ["return_code"] = "SUCCESS", ["result_code"] = "SUCCESS",
            ["openid"] = "oPay993", ["trade_type"] = "JSAPI", ["bank_type"] = "CMC", ["total_fee"] = "100", ["cash_fee"] = "100", ["fee_type"] = "CNY",
            ["transaction_id"] = "4200993001", ["out_trade_no"] = "T993001", ["time_end"] = "20261214120000", ["attach"] = "1", ["is_subscribe"] = "N"
        };
        // Joins name=value pairs in ordinal name order, appends &key= and either the merchant key
        // or wrong, then hashes the result. Sorting gives appid=…&attach=1&bank_type=CMC&…, and
        // because sign is added only afterwards it is not part of the signed text.
        string sign = Md5(string.Join("&", f.Properties().OrderBy(p => p.Name, System.StringComparer.Ordinal).Select(p => p.Name + "=" + p.Value)) + "&key=" + (rightSign ? PayKey : "wrong"));
        f["sign"] = sign;
        // Wraps every field, sign included, as <name><![CDATA[value]]></name> inside one <xml>
        // element.
        return PostRaw("WeChatPay.ashx?m_authId=0", "<xml>" + string.Concat(f.Properties().Select(p => "<" + p.Name + "><![CDATA[" + p.Value + "]]></" + p.Name + ">")) + "</xml>");
    }

    [Fact]
    public void WeChatPay_Notification_MarksOrderPaid()
    {
        // A valid sign gets the success acknowledgement. The order must then hold STATUS 1 and the
        // notification's transaction id and time_end, the WX_PAYJL_TM row must be gone, and
        // WX_PAY_CLJL must copy the openid and the 1.00 amount.
        Assert.Equal("<xml><return_code><![CDATA[SUCCESS]]></return_code><return_msg><![CDATA[OK]]></return_msg></xml>", Notify(true));
        Assert.Equal("1 4200993001 20261214120000", Scalar("select concat(STATUS,' ',TRANSACTIONID,' ',WXPAYTIME) from WX_PAYJL where CODE='T993001'"));
        Assert.Equal("0", Scalar("select count(*) from WX_PAYJL_TM where CODE='T993001'"));
        Assert.Equal("oPay993 1.00", Scalar("select concat(OPENID,' ',JE) from WX_PAY_CLJL where CODE='T993001'"));
    }

    [Fact]
    public void WeChatPay_Notification_RefusesWrongSign()
    {
        // A wrong key gets the plain-text refusal instead of XML, and the order stays at STATUS 0.
        Assert.Equal("微信支付签名验证错误！", Notify(false));
        Assert.Equal("0", Scalar("select STATUS from WX_PAYJL where CODE='T993001'"));
    }
}
