/*
 * Runs the gift-card paths end to end over HTTP: buying a card with WeChat Pay, reporting the
 * payment, transferring the card to another member, taking or refusing that transfer, and the job
 * that returns transfers nobody took. Each test seeds its own rule, member and transfer rows with
 * fixed record numbers through Sql, drives the program through Wx or PostWx, and then checks both
 * the program's tables (Scalar) and the CRM platform's view of the cards (Crm). Wx and Paid are
 * shared helpers: Wx sends a request as a given WeChat user, and Paid plays the WeChat Pay side of
 * an order.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MySqlConnector;
using Newtonsoft.Json.Linq;
using Xunit;
using static WebTests;

// A gift card bought with WeChat Pay and given to another member, through HTTP after ./start.sh: the order
// (WeChat.submitGiftCard -> PayWxStandIn), WeChat Pay's notification (CLLX 3: the card is built at the CRM
// platform's gift-card service MZK服务 -> CrmStandIn), the buyer's account (WeChat.getGiftCardAccount), the
// transfer (WeChat.submitTransferGiftCard) and the receiver taking it (WeChat.submitChangeTransferGiftCard).
public class GiftCardJobTests
{
    /// <summary>
    /// Openids of the giver and the receiver in the transfer test; each member's unionid is the
    /// openid with "u" appended, the same rule Wx applies.
    /// </summary>
    const string A = "oGc993001", B = "oGc993002";

    /// <summary>
    /// Sends the request as WeChat user oid, with the unionid built as oid + "u", so the caller
    /// must seed WX_HYKHYXX bindings under that same derived unionid.
    /// </summary>
    static JObject Wx(string service, string oid, object data) => PostWx(service, Envelope(data, openid: oid, unionid: oid + "u"));

    // The payer pays the order at WeChat Pay (the stand-in's /markpaid) and WeChat Pay notifies the program.
    internal static string Paid(string code, string oid, string fee)
    {
        // Marks the trade paid at the payment service before the notice is sent. Wait() blocks, so
        // the notice below is only posted after this call has returned.
        Http.PostAsync("http://127.0.0.1:8241/markpaid?out_trade_no=" + code, new StringContent("")).Wait();
        // PayXml takes alternating key and value arguments. nonce_str is made unique per order
        // code, and transaction_id is made unique per call with a millisecond timestamp. fee is
        // given in fen, so "9900" means 99 yuan.
        string notice = CouponPurchaseJobTests.PayXml("appid", AppId, "attach", "1", "bank_type", "CFT", "cash_fee", fee, "fee_type", "CNY",
            "is_subscribe", "Y", "mch_id", "1900000109", "nonce_str", "n" + code, "openid", oid, "out_trade_no", code, "result_code", "SUCCESS",
            "return_code", "SUCCESS", "time_end", DateTime.Now.ToString("yyyyMMddHHmmss"), "total_fee", fee, "trade_type", "JSAPI",
            "transaction_id", "42" + DateTime.Now.ToString("yyyyMMddHHmmssfff"));
        // Returns the raw XML reply to the notice, and callers look in it for a SUCCESS
        // return_code. m_authId=0 is passed through as given.
        return Http.PostAsync(Base + "WeChatPay.ashx?m_authId=0", new StringContent(notice, Encoding.UTF8, "text/xml")).Result.Content.ReadAsStringAsync().Result;
    }

    /// <summary>
    /// Full journey: A buys a card of 100 for 99, pays, and transfers the card to B's mobile. B
    /// takes it, so the card ends in B's account and leaves A's.
    /// </summary>
    [Fact]
    public void GiftCardBoughtWithWeChatPay_IsTransferredAndTaken()
    {
        var rnd = new Random();
        // A random suffix gives fresh mobiles on each run, so VIP.REGISTER3 does not meet a mobile
        // that was registered earlier.
        string ma = "139930" + rnd.Next(10000, 99999), mb = "139931" + rnd.Next(10000, 99999);
        int va = (int)Crm("VIP.REGISTER3", new { mobile = ma, vipName = "送卡人", unionid = A + "u" })["data"]["vipId"];
        int vb = (int)Crm("VIP.REGISTER3", new { mobile = mb, vipName = "收卡人", unionid = B + "u" })["data"]["vipId"];
        // Resets both members' bindings, cards and A's earlier transfers, then binds each unionid
        // to its new vip id. It seeds rule 993001 (STATUS 2, valid from a day ago to a day ahead)
        // with one face value: MZJE 100 sold at SFJE 99. It also recreates store MDID 0 with code
        // M0, which card building needs (see the store-code test).
        Sql($"delete from WX_HYKHYXX where UNIONID in ('{A}u','{B}u'); delete from WX_CARDXX where UNIONID in ('{A}u','{B}u'); delete from CARD_ZZJL where UNIONID_FROM='{A}u';" +
            $"insert into WX_HYKHYXX(UNIONID,HYID) values('{A}u',{va}),('{B}u',{vb});" +
            $"insert into HYK_HYXX(HYID,GKID,STATUS) values({va},{va},0),({vb},{vb},0); insert into HYK_GKDA(GKID,SJHM) values({va},'{ma}'),({vb},'{mb}');" +
            "delete from CARD_GMGZDYD where JLBH=993001; delete from CARD_GMGZDYDITEM where JLBH=993001; delete from WX_BUYGIFTCARD_LIMIT_HY where JLBH=993001;" +
            "delete from HYKDEF where HYKTYPE=993001; delete from WX_MDDY where MDID=0; delete from MDDY where MDID=0;" +
            "insert into CARD_GMGZDYD(JLBH,HYKTYPE,STATUS,PUBLICID,KSRQ,JSRQ) values(993001,993001,2,1,now()-interval 1 day,now()+interval 1 day);" +
            "insert into CARD_GMGZDYDITEM(JLBH,MZID,`LIMIT`,LIMIT_HY,XZMZ,XZJE,ZSJF,MZJE,YHFS,SFJE,LBID,HYKTYPE) values(993001,993001,'0',2,1,1,0,100,0,99,0,993001);" +
            "insert into HYKDEF(HYKTYPE,HYKNAME) values(993001,'礼品卡'); insert into WX_MDDY(MDID,MDDM,MDMC) values(0,'M0','总店'); insert into MDDY(MDID,MDDM,MDMC) values(0,'M0','总店')");

        // payAmount is in fen: 9900 is 99 yuan, which matches the rule's SFJE 99 that shows in the
        // buy note below.
        JObject r = Wx("WeChat.submitGiftCard", A, new { billId = 993001, faceId = 993001, cardType = 993001, faceAmount = 100, cardTotalMoney = 100, quantity = 1, payAmount = 9900, cardImgId = 1 });
        Assert.Equal(0, (int)r["apiStatus"]);
        Assert.Equal("您花费99元购买100元礼品卡，点击确认进行支付。", (string)r["data"]["buyNote"]);
        string code = (string)r["data"]["code"];
        // The notice carries the same 9900 fen as the order.
        Assert.Contains("<return_code><![CDATA[SUCCESS]]></return_code>", Paid(code, A, "9900"));
        // Joins the payment record and the purchase record on the order code. The three statuses
        // come back in one string, and concat_ws puts '|' between them.
        Assert.Equal("1|3|2", Scalar($"select concat_ws('|',p.STATUS,p.CLLX,g.STATUS) from WX_PAYJL p, CARD_GMJL g where g.CODE=p.CODE and p.CODE='{code}'"));

        // vaildType 0 lists the cards A holds. Single() also asserts that exactly one card was
        // built for the order.
        JToken card = Wx("WeChat.getGiftCardAccount", A, new { vaildType = 0 })["data"].Single();
        Assert.Equal(100.0, (double)card["money"]);
        int cardId = (int)card["cardID"];
        // Reads the card's status at the platform, passing the card id as vipID. The test expects
        // 0 while the card is held, -2 while it is in a transfer, and 0 again once it is taken.
        Func<int> status = () => (int)Crm("VIP.GETCASHCARDLIST", new { vipIdList = new[] { new { vipID = cardId } } })["data"]["cardList"].Single()["Status"];
        Assert.Equal(0, status());

        // The transfer names the receiver by mobile (sendPhone = mb). It uses the card id and
        // vaildDate just read from A's account.
        r = Wx("WeChat.submitTransferGiftCard", A, new { nickName = "小甲", sendMessage = "生日快乐", sendName = "小乙", sendPhone = mb,
            cardList = new[] { new { cardId, cardMoney = 100, vaildDate = (string)card["vaildDate"] } } });
        Assert.Equal(0, (int)r["apiStatus"]);
        Assert.Equal(-2, status());
        // vaildType 1 lists transfers waiting for B. From it the test takes the seq used to accept
        // the transfer, and checks that the sender's message arrived.
        JToken got = Wx("WeChat.getGiftCardAccount", B, new { vaildType = 1 })["data"].Single();
        Assert.Equal("生日快乐", (string)got["sendMessage"]);

        // type 1 accepts the transfer identified by seq.
        r = Wx("WeChat.submitChangeTransferGiftCard", B, new { seq = (int)got["seq"], type = 1, returnMessage = "谢谢" });
        Assert.Equal("转增成功！", (string)r["data"]);
        Assert.Equal(0, status());
        Assert.Equal(cardId, (int)Wx("WeChat.getGiftCardAccount", B, new { vaildType = 0 })["data"].Single()["cardID"]);
        // After the transfer is taken, A holds no cards, so the data array is empty rather than
        // missing.
        Assert.Empty(Wx("WeChat.getGiftCardAccount", A, new { vaildType = 0 })["data"]);
    }

    /// <summary>
    /// A sale price with a fractional yuan: SFJE 19.9 for a face value of 20. payAmount 1990 fen
    /// becomes "19.9元" in the note, not "19.90" or "20".
    /// </summary>
    [Fact]
    public void GiftCardPricedInFractionalYuan_IsOrdered()
    {
        const string C = "oGc993003";
        string mc = "139932" + new Random().Next(10000, 99999);
        int vc = (int)Crm("VIP.REGISTER3", new { mobile = mc, vipName = "买卡人", unionid = C + "u" })["data"]["vipId"];
        Sql($"delete from WX_HYKHYXX where UNIONID='{C}u'; insert into WX_HYKHYXX(UNIONID,HYID) values('{C}u',{vc});" +
            $"insert into HYK_HYXX(HYID,GKID,STATUS) values({vc},{vc},0); insert into HYK_GKDA(GKID,SJHM) values({vc},'{mc}');" +
            "delete from CARD_GMGZDYD where JLBH=993002; delete from CARD_GMGZDYDITEM where JLBH=993002;" +
            "insert into CARD_GMGZDYD(JLBH,HYKTYPE,STATUS,PUBLICID,KSRQ,JSRQ) values(993002,993002,2,1,now()-interval 1 day,now()+interval 1 day);" +
            "insert into CARD_GMGZDYDITEM(JLBH,MZID,`LIMIT`,LIMIT_HY,XZMZ,XZJE,ZSJF,MZJE,YHFS,SFJE,LBID,HYKTYPE) values(993002,993002,'0',2,1,1,0,20,0,19.9,0,993002)");

        JObject r = Wx("WeChat.submitGiftCard", C, new { billId = 993002, faceId = 993002, cardType = 993002, faceAmount = 20, cardTotalMoney = 20, quantity = 1, payAmount = 1990, cardImgId = 1 });
        Assert.Equal(0, (int)r["apiStatus"]);
        Assert.Equal("您花费19.9元购买20元礼品卡，点击确认进行支付。", (string)r["data"]["buyNote"]);
    }

    // The order's payment reported to the program (WeChat.submitBuyGiftCardPay) when the configured store (MDID 0)
    // has no store code: no card can be built, and the answer says so.
    [Fact]
    public void GiftCardPaySuccess_WithoutStoreCode_IsReportedAsFailure()
    {
        // The order is placed while store 0 still has its code. The store rows are removed only
        // inside the try block, just before the payment is reported.
        const string D = "oGc993004";
        string md = "139933" + new Random().Next(10000, 99999);
        int vd = (int)Crm("VIP.REGISTER3", new { mobile = md, vipName = "买卡人", unionid = D + "u" })["data"]["vipId"];
        Sql($"delete from WX_HYKHYXX where UNIONID='{D}u'; insert into WX_HYKHYXX(UNIONID,HYID) values('{D}u',{vd});" +
            $"insert into HYK_HYXX(HYID,GKID,STATUS) values({vd},{vd},0); insert into HYK_GKDA(GKID,SJHM) values({vd},'{md}');" +
            "delete from CARD_GMGZDYD where JLBH=993004; delete from CARD_GMGZDYDITEM where JLBH=993004;" +
            "insert into CARD_GMGZDYD(JLBH,HYKTYPE,STATUS,PUBLICID,KSRQ,JSRQ) values(993004,993004,2,1,now()-interval 1 day,now()+interval 1 day);" +
            "insert into CARD_GMGZDYDITEM(JLBH,MZID,`LIMIT`,LIMIT_HY,XZMZ,XZJE,ZSJF,MZJE,YHFS,SFJE,LBID,HYKTYPE) values(993004,993004,'0',2,1,1,0,100,0,99,0,993004)");
        JObject r = Wx("WeChat.submitGiftCard", D, new { billId = 993004, faceId = 993004, cardType = 993004, faceAmount = 100, cardTotalMoney = 100, quantity = 1, payAmount = 9900, cardImgId = 1 });
        Assert.Equal(0, (int)r["apiStatus"]);
        string code = (string)r["data"]["code"];
        try
        {
            // Removes store 0 after ordering, so only the payment report meets the missing store
            // code.
            Sql("delete from WX_MDDY where MDID=0; delete from MDDY where MDID=0");
            r = Wx("WeChat.submitBuyGiftCardPay", D, new { code });
            Assert.Equal(1, (int)r["apiStatus"]);
            Assert.Equal("发卡门店不存在门店代码！", (string)r["info"]);
            // The order stays at STATUS 0, neither paid nor flagged for refund.
            Assert.Equal("0", Scalar($"select STATUS from CARD_GMJL where CODE='{code}'"));
        }
        finally
        {
            // Restores store 0 with code M0 even when an assert fails, because other tests order
            // cards and build them at store M0.
            Sql("delete from WX_MDDY where MDID=0; delete from MDDY where MDID=0;" +
                "insert into WX_MDDY(MDID,MDDM,MDMC) values(0,'M0','总店'); insert into MDDY(MDID,MDDM,MDMC) values(0,'M0','总店')");
        }
    }

    // The order's payment reported (WeChat.submitBuyGiftCardPay) when the card platform refuses the sale (it
    // already built cards for this order code on an earlier attempt whose answer was lost): the answer says so
    // and the paid order is flagged for refund (STATUS 1), as on an exception.
    [Fact]
    public void GiftCardPaySuccess_SaleRefused_FlagsOrderForRefund()
    {
        const string F = "oGc993006";
        string mf = "139934" + new Random().Next(10000, 99999);
        int vf = (int)Crm("VIP.REGISTER3", new { mobile = mf, vipName = "买卡人", unionid = F + "u" })["data"]["vipId"];
        Sql($"delete from WX_HYKHYXX where UNIONID='{F}u'; insert into WX_HYKHYXX(UNIONID,HYID) values('{F}u',{vf});" +
            $"insert into HYK_HYXX(HYID,GKID,STATUS) values({vf},{vf},0); insert into HYK_GKDA(GKID,SJHM) values({vf},'{mf}');" +
            "delete from CARD_GMGZDYD where JLBH=993006; delete from CARD_GMGZDYDITEM where JLBH=993006;" +
            "insert into CARD_GMGZDYD(JLBH,HYKTYPE,STATUS,PUBLICID,KSRQ,JSRQ) values(993006,993006,2,1,now()-interval 1 day,now()+interval 1 day);" +
            "insert into CARD_GMGZDYDITEM(JLBH,MZID,`LIMIT`,LIMIT_HY,XZMZ,XZJE,ZSJF,MZJE,YHFS,SFJE,LBID,HYKTYPE) values(993006,993006,'0',2,1,1,0,100,0,99,0,993006)");
        JObject r = Wx("WeChat.submitGiftCard", F, new { billId = 993006, faceId = 993006, cardType = 993006, faceAmount = 100, cardTotalMoney = 100, quantity = 1, payAmount = 9900, cardImgId = 1 });
        Assert.Equal(0, (int)r["apiStatus"]);
        string code = (string)r["data"]["code"];
        // Builds the cards for this order code directly at the platform, as an earlier attempt
        // would have. discMoney 1 is the face value 100 minus the price 99.
        var items = new[] { new { CardTypeID = 993006, Amount = 100, CardCount = 1 } };
        int transId = (int)Crm("VIP.PREPAREBUILDGIFTCASHCARD", new { storeCode = "M0", orderBillId = code, billMoney = 100, discMoney = 1, cashCardSellItems = items })["data"]["transId"];
        Crm("VIP.CONFIRMBUILDGIFTCASHCARD", new { transId, transMoney = 100, discMoney = 1 });

        // The program now asks the platform to build cards for the same orderBillId, and the
        // platform refuses.
        r = Wx("WeChat.submitBuyGiftCardPay", F, new { code });
        Assert.Equal(1, (int)r["apiStatus"]);
        Assert.Contains("该订单已发卡", (string)r["info"]);
        // STATUS "1" is the refund flag, as opposed to "0" for unpaid or "2" for paid.
        Assert.Equal("1", Scalar($"select STATUS from CARD_GMJL where CODE='{code}'"));
    }

    // Two reports of one order's payment (WeChat.submitBuyGiftCardPay) handled at once, both past the unpaid check (the
    // order's row is held locked until the first waits to mark it paid and the second, refused by the card platform
    // because the first built the cards, waits to flag it for refund): the order stays paid, not flagged for refund.
    [Fact]
    public void GiftCardPaySuccess_TwoReportsAtOnce_OrderStaysPaid()
    {
        const string G = "oGc993077";
        string mg = "139935" + new Random().Next(10000, 99999);
        int vg = (int)Crm("VIP.REGISTER3", new { mobile = mg, vipName = "买卡人", unionid = G + "u" })["data"]["vipId"];
        Sql($"delete from WX_HYKHYXX where UNIONID='{G}u'; insert into WX_HYKHYXX(UNIONID,HYID) values('{G}u',{vg});" +
            $"insert into HYK_HYXX(HYID,GKID,STATUS) values({vg},{vg},0); insert into HYK_GKDA(GKID,SJHM) values({vg},'{mg}');" +
            "delete from CARD_GMGZDYD where JLBH=993077; delete from CARD_GMGZDYDITEM where JLBH=993077;" +
            "insert into CARD_GMGZDYD(JLBH,HYKTYPE,STATUS,PUBLICID,KSRQ,JSRQ) values(993077,993077,2,1,now()-interval 1 day,now()+interval 1 day);" +
            "insert into CARD_GMGZDYDITEM(JLBH,MZID,`LIMIT`,LIMIT_HY,XZMZ,XZJE,ZSJF,MZJE,YHFS,SFJE,LBID,HYKTYPE) values(993077,993077,'0',2,1,1,0,100,0,99,0,993077)");
        JObject r = Wx("WeChat.submitGiftCard", G, new { billId = 993077, faceId = 993077, cardType = 993077, faceAmount = 100, cardTotalMoney = 100, quantity = 1, payAmount = 9900, cardImgId = 1 });
        string code = (string)r["data"]["code"];
        // Polls MySQL's process list until exactly n statements starting with "update CARD_GMJL"
        // are running, and fails after 30000 ms. A request that shows up there is blocked on the
        // locked row.
        Action<int> waiting = n => Assert.True(SpinWait.SpinUntil(() => Scalar("select count(*) from information_schema.PROCESSLIST where INFO like 'update CARD_GMJL%'") == n.ToString(), 30000));

        Task<JObject> first, second;
        using (var conn = new MySqlConnection(Db))
        {
            conn.Open();
            // Holds the order's row with select … for update inside an open transaction. Each
            // request's update of CARD_GMJL then waits until this transaction ends.
            MySqlTransaction hold = conn.BeginTransaction();
            new MySqlCommand($"select STATUS from CARD_GMJL where CODE='{code}' for update", conn, hold).ExecuteScalar();
            first = Task.Run(() => Wx("WeChat.submitBuyGiftCardPay", G, new { code }));
            // The second request starts only after the first is seen blocked, so the first reaches
            // its update first.
            waiting(1);
            second = Task.Run(() => Wx("WeChat.submitBuyGiftCardPay", G, new { code }));
            // Both requests have now passed the unpaid check and are waiting on the lock.
            waiting(2);
            // Committing releases the row, and the two waiting updates run. The using block then
            // closes the connection.
            hold.Commit();
        }
        Assert.Equal("存卡成功", (string)first.Result["data"]);
        Assert.Contains("该订单已发卡", (string)second.Result["info"]);
        // The second request's refund flag does not overwrite the paid status set by the first, so
        // STATUS stays "2".
        Assert.Equal("2", Scalar($"select STATUS from CARD_GMJL where CODE='{code}'"));
    }

    // An activity gift card ordered (WeChat.submitActivityGiftCard, rePay 0) takes one from the rule's total and
    // per-member counts; its refund (rePay 1) gives them back.
    [Fact]
    public void ActivityGiftCardRefund_GivesBackTheCountsItsOrderTook()
    {
        // Rule 993005 allows 5 cards in total (LIMIT '5') and 2 per member (LIMIT_HY 2). Its count
        // rows and earlier orders are deleted first, so both counts start from nothing.
        const string E = "oGc993005";
        Sql("delete from CARD_HDGMGZDYD where JLBH=993005; delete from CARD_KMDEF where KMID=993005;" +
            $"delete from CARD_LIMIT where JLBH=993005; delete from CARD_LIMIT_HY where JLBH=993005; delete from CARD_GMJL where GZBH=993005;" +
            "insert into CARD_KMDEF(KMID,KMMC,IMG) values(993005,'活动卡面','card.png');" +
            "insert into CARD_HDGMGZDYD(JLBH,GZMC,MZJE,YHFS,SFJE,LBID,`LIMIT`,LIMITCONTENT,LIMIT_HY,LIMITCONTENT_HY,HYKTYPE,STATUS,KMID,PUBLICID,KSRQ,JSRQ)" +
            " values(993005,'活动礼品卡',100,0,99,0,'5','已售完',2,'每人限购2张',993005,2,993005,1,now()-interval 1 day,now()+interval 1 day)");
        // A millisecond timestamp makes the order code new on each run. The refund below refers to
        // the order by this same code.
        string code = "AG" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
        // Returns the total count and A-side per-member count joined by '|'. For example, "1|1"
        // after one order means one card taken from the rule and one from this member.
        Func<string> counts = () => Scalar("select concat_ws('|',(select YFFSL from CARD_LIMIT where JLBH=993005)," +
            $"(select YFFSL from CARD_LIMIT_HY where JLBH=993005 and UNIONID='{E}u'))");

        // Amounts are in fen: 10000 face value, 9900 paid. The order window runs from now to five
        // minutes ahead.
        JObject r = Wx("WeChat.submitActivityGiftCard", E, new { rePay = 0, billId = 993005, code, payAmount = 9900, quantity = 1, faceAmount = 10000,
            totalMoney = 9900, cardImgId = 993005, timeStart = DateTime.Now.ToString("yyyyMMddHHmmss"), timeEnd = DateTime.Now.AddMinutes(5).ToString("yyyyMMddHHmmss") });
        Assert.Equal("下单成功", (string)r["data"]);
        Assert.Equal("1|1", counts());

        // rePay 1 refunds the order by its code alone; no rule or amount is sent.
        r = Wx("WeChat.submitActivityGiftCard", E, new { rePay = 1, code, reFound = "REFUND" });
        Assert.Equal("退款成功", (string)r["data"]);
        Assert.Equal("0|0", counts());
    }

    // Gift cards of 100 built at the CRM platform's gift-card service for an order, their ids.
    static int[] PlatformCards(int count)
    {
        var items = new[] { new { CardTypeID = 993007, Amount = 100, CardCount = count } };
        int transId = (int)Crm("VIP.PREPAREBUILDGIFTCASHCARD", new { storeCode = "M0", orderBillId = "PC" + DateTime.Now.ToString("yyyyMMddHHmmssfff"),
            billMoney = 100 * count, discMoney = 0, cashCardSellItems = items })["data"]["transId"];
        return Crm("VIP.CONFIRMBUILDGIFTCASHCARD", new { transId, transMoney = 100 * count, discMoney = 0 })["data"]["CashCards"].Select(c => (int)c["CardId"]).ToArray();
    }

    // A transfer of two cards taken (WeChat.submitChangeTransferGiftCard, type 1) when the platform refuses the second:
    // the first, already taken at the platform, is put back in the transfer there as it is here.
    [Fact]
    public void TransferTaken_SecondCardRefused_PutsFirstBackInTransfer()
    {
        int[] c = PlatformCards(2);
        // Only c[0] is put into transfer 993073 at the platform; c[1] is not. Locally, though,
        // both cards sit in the transfer with STATUS -2.
        Crm("VIP.CASHCARDTRANSFER", new { vipId = c[0], Type = 1, balance = 100, billId = 993073 });
        // Clears the transfer's cards and rows from earlier runs, then seeds open transfer 993073
        // (STATUS 0) holding both cards.
        Sql("delete from WX_MZKXX where CARDID in (select CARDID from CARD_ZZJLITEM where JLBH=993073); delete from CARD_ZZJLITEM where JLBH=993073;" +
            $"delete from CARD_ZZJL where JLBH=993073; insert into WX_MZKXX(CARDID,YE,MDID,STATUS) values({c[0]},100,0,-2),({c[1]},100,0,-2);" +
            $"insert into CARD_ZZJLITEM(JLBH,CARDID) values(993073,{c[0]}),(993073,{c[1]}); insert into CARD_ZZJL(JLBH,STATUS) values(993073,0)");

        JObject r = Wx("WeChat.submitChangeTransferGiftCard", B, new { seq = 993073, type = 1, returnMessage = "谢谢" });
        Assert.Equal(1, (int)r["apiStatus"]);
        // c[0] stays in transfer locally as well as at the platform, instead of being left taken
        // on one side only.
        Assert.Equal("-2", Scalar($"select STATUS from WX_MZKXX where CARDID={c[0]}"));
        Assert.Equal(-2, (int)Crm("VIP.GETCASHCARDLIST", new { vipIdList = new[] { new { vipID = c[0] } } })["data"]["cardList"].Single()["Status"]);
    }

    // The job that gives back the cards of a transfer not taken within a day (WeChat.AutoTask) goes on past a record
    // it cannot close (already cancelled).
    [Fact]
    public void TransferAutoBack_GoesOnPastARecordItCannotClose()
    {
        // Record 993071 is already cancelled (STATUS 3), and its card id 993071 is not a platform
        // card. Record 993072 is open and holds a real card that is in transfer at the platform.
        // Both were sent two days ago, so the job picks up both.
        int card = PlatformCards(1)[0];
        Crm("VIP.CASHCARDTRANSFER", new { vipId = card, Type = 1, balance = 100, billId = 993072 });
        Sql("delete from WX_MZKXX where CARDID in (select CARDID from CARD_ZZJLITEM where JLBH in (993071,993072)); delete from CARD_ZZJLITEM where JLBH in (993071,993072);" +
            "delete from CARD_ZZJL where JLBH in (993071,993072); delete from CARD_ZZJL_LS where JLBH in (993071,993072);" +
            $"insert into WX_MZKXX(CARDID,YE,MDID,STATUS) values(993071,100,0,-2),({card},100,0,-2); insert into CARD_ZZJLITEM(JLBH,CARDID) values(993071,993071),(993072,{card});" +
            "insert into CARD_ZZJL(JLBH,STATUS,SJHM) values(993071,3,'13800138000'),(993072,0,'13800138000');" +
            "insert into CARD_ZZJL_LS(JLBH,ZSSJ) values(993071,now()-interval 2 day),(993072,now()-interval 2 day)");

        // The job call carries no openid or unionid.
        PostWx("WeChat.AutoTask", Envelope(new { }));
        // STATUS 4 shows that the job got past 993071 and gave back 993072.
        Assert.Equal("4", Scalar("select STATUS from CARD_ZZJL where JLBH=993072"));
    }

    // The same job when the platform refuses the second card of a transfer (its balance here is not the platform's): the
    // first, already given back at the platform, is put back in the transfer there as it stays here.
    [Fact]
    public void TransferAutoBack_SecondCardRefused_PutsFirstBackInTransfer()
    {
        int[] c = PlatformCards(2);
        // Both cards are put in transfer at the platform. Locally c[1] has balance 50 against the
        // platform's 100, and the platform refuses that card.
        foreach (int id in c) Crm("VIP.CASHCARDTRANSFER", new { vipId = id, Type = 1, balance = 100, billId = 993078 });
        Sql("delete from WX_MZKXX where CARDID in (select CARDID from CARD_ZZJLITEM where JLBH=993078); delete from CARD_ZZJLITEM where JLBH=993078;" +
            "delete from CARD_ZZJL where JLBH=993078; delete from CARD_ZZJL_LS where JLBH=993078;" +
            $"insert into WX_MZKXX(CARDID,YE,MDID,STATUS) values({c[0]},100,0,-2),({c[1]},50,0,-2); insert into CARD_ZZJLITEM(JLBH,CARDID) values(993078,{c[0]}),(993078,{c[1]});" +
            "insert into CARD_ZZJL(JLBH,STATUS,SJHM) values(993078,0,'13800138000'); insert into CARD_ZZJL_LS(JLBH,ZSSJ) values(993078,now()-interval 2 day)");

        PostWx("WeChat.AutoTask", Envelope(new { }));
        // Removes the two-day-old send time once the job has run, so this still-open record is not
        // left for a later run of the job.
        Sql("delete from CARD_ZZJL_LS where JLBH=993078");
        // The record stays open (0), and c[0] stays in transfer locally (-2), matching its status
        // at the platform checked next.
        Assert.Equal("0|-2", Scalar($"select concat_ws('|',(select STATUS from CARD_ZZJL where JLBH=993078),(select STATUS from WX_MZKXX where CARDID={c[0]}))"));
        Assert.Equal(-2, (int)Crm("VIP.GETCASHCARDLIST", new { vipIdList = new[] { new { vipID = c[0] } } })["data"]["cardList"].Single()["Status"]);
    }
}
