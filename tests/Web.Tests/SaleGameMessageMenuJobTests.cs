/*
 * The sales-game tests seed their slips, rules and prize rows and post WeChat jobs through PostWx.
 * The message and menu tests post straight to WeChatInteractiveHandler.ashx with a raw JSON body
 * that names the account by number. Rpt builds the encrypted slip link that the sales-game rule
 * job takes. The assertions check which rows each job picks and in what order: today's slip only,
 * the older message first, the account's one menu item and keyword, and each prize's expiry flag.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static WebTests;

// Through HTTP after ./start.sh: a same-day sales-game rule, a sales game's honor list, the pending template
// messages and the menu of one account.
public class SaleGameMessageMenuJobTests
{
    // The slip link of a sales game: "XFJLID&" encrypted as the program's own DES helper does.
    static string Rpt(int slipId) => PrileDor.DES.DesEncrypt(slipId + "&", "YOUR_KEY");

    [Fact]
    public void SellGameRule_SameDay_ListsTodaysSlips()
    {
        int vipId = (int)Crm("VIP.REGISTER3", new { mobile = "13920" + new Random().Next(100000, 999999), vipName = "游戏会员", unionid = "oI20d401u" })["data"]["vipId"];
        // Two slips of 88 and 66 for the same member at store 920401, one now and one yesterday,
        // each with a goods row of category "01". Rule 920401, of XFLX 1, is active at that store
        // under PUBLICID 1 from five days back to five days on.
        Sql("delete from WX_HYKHYXX where UNIONID='oI20d401u'; insert into WX_HYKHYXX(UNIONID,HYID) values('oI20d401u'," + vipId + ");" +
            "delete from HYK_XFJL where XFJLID in (920401,920402); delete from HYK_XFJL_SP where XFJLID in (920401,920402);" +
            "delete from SHSPXX where SHSPID=920401; delete from SHSPFL where SHSPFLID=920401; delete from MDDY where MDID=920401;" +
            "delete from WX_XFLPFFDYD where JLBH=920401; delete from WX_XFLPFFDYDITEM_MD where JLBH=920401;" +
            "delete from WX_XFLPFFGZ where GZID=920401; delete from WX_XFLPFFGZ_XF where GZID=920401;" +
            "insert into MDDY(MDID,MDMC) values(920401,'游戏店');" +
            "insert into HYK_XFJL(HYID,XFJLID,MDID,SKTNO,JLBH,XFSJ,JE,STATUS) values" +
            "(" + vipId + ",920401,920401,'01',1,now(),88,1),(" + vipId + ",920402,920401,'01',2,now()-interval 1 day,66,1);" +
            "insert into HYK_XFJL_SP(SHSPID,XFJLID) values(920401,920401),(920401,920402);" +
            "insert into SHSPXX(SHSPID,SHSPFLID) values(920401,920401); insert into SHSPFL(SHSPFLID,SPFLDM,SHDM) values(920401,'01','S1');" +
            "insert into WX_XFLPFFGZ(GZID,GZMC,XFLX) values(920401,'当日消费抽奖',1); insert into WX_XFLPFFGZ_XF(GZID,XH,JE,CJCS) values(920401,1,50,1);" +
            "insert into WX_XFLPFFDYD(GZID,JLBH,KSRQ,JSRQ,STATUS,MDID,PUBLICID) values(920401,920401,curdate()-interval 5 day,curdate()+interval 5 day,2,920401,1);" +
            "insert into WX_XFLPFFDYDITEM_MD(JLBH,MDID) values(920401,920401)");

        JObject r = PostWx("WeChat.getSellGameBillRuleById", Envelope(new { rpt = Rpt(920401) }, openid: "oI20d401", unionid: "oI20d401u"));
        Assert.Equal(0, (int)r["apiStatus"]);
        // Only today's slip 920401 is expected, even though yesterday's 920402 belongs to the same
        // member and store.
        JToken slip = Assert.Single(r["data"]["saleItem"]);
        Assert.Equal(920401, (int)slip["serverBillId"]);
    }

    [Fact]
    public void SendTemplateMessageList_OldestFirst()
    {
        // 920402 is the older row by DJSJ but is inserted second, so insertion order alone would
        // not put it first.
        Sql("delete from WX_SENDTEMPLATELMSG where PUBLICID=920402;" +
            "insert into WX_SENDTEMPLATELMSG(JLBH,STATUS,OPENID,DJSJ,PUBLICID) values" +
            "(920403,0,'oI20d402',now()-interval 1 hour,920402),(920402,0,'oI20d402',now()-interval 3 hour,920402)");

        // The publicid in the body selects the account, and all the test's rows carry PUBLICID
        // 920402.
        JObject r = Post("WeChatInteractiveHandler.ashx?service=WeChat.getSendTemplateMessageList&m_authId=0", "{\"publicid\":920402}");
        Assert.Equal(0, (int)r["apiStatus"]);
        Assert.Equal(new[] { 920402, 920403 }, r["data"].Select(m => (int)m["billId"]));
    }

    [Fact]
    public void MenuFuncList_GetMenuDefine_AnswersTheAccountsMenu()
    {
        Sql("delete from WX_MENU where PUBLICID=920403;" +
            "insert into WX_MENU(DM,NBDM,NAME,TYPE,URL,ASKID,PUBLICID) values('01','M01','会员中心',2,'https://mall.example/vip',0,920403)");

        // sType picks which list getMenuFuncList answers. getMenuDefine returns the menu items
        // under EventKey, with sName and sInerCode taken from NAME and NBDM.
        JObject r = Post("WeChatInteractiveHandler.ashx?service=WeChat.getMenuFuncList&m_authId=0", "{\"sType\":\"getMenuDefine\",\"iPublicId\":920403}");
        Assert.Equal(0, (int)r["apiStatus"]);
        JToken item = Assert.Single(r["data"]["EventKey"]);
        Assert.Equal("会员中心", (string)item["sName"]);
        Assert.Equal("M01", (string)item["sInerCode"]);
    }

    [Fact]
    public void MenuFuncList_GetAnswerList_AnswersTheAccountsKeywords()
    {
        Sql("delete from WX_ASKRESPONDDATA where ASKID=927006; delete from WX_ANSWER where ASKID=927006; delete from WX_ANSWERGZDEF where JLBH=927006;" +
            "insert into WX_ASKRESPONDDATA(ASKID,ASK,TYPE,STATUS,PUBLICID) values(927006,'停车',1,1,927006);" +
            "insert into WX_ANSWERGZDEF(JLBH,TYPE) values(927006,'text');" +
            "insert into WX_ANSWER(GZJLBH,ASKID,ANSWER) values(927006,927006,'首小时免费')");

        // getAnswerList returns the account's keywords under keyWord, with iAskid and sAsk taken
        // from ASKID and ASK of WX_ASKRESPONDDATA.
        JObject r = Post("WeChatInteractiveHandler.ashx?service=WeChat.getMenuFuncList&m_authId=0", "{\"sType\":\"getAnswerList\",\"iPublicId\":927006}");
        Assert.Equal(0, (int)r["apiStatus"]);
        JToken item = Assert.Single(r["data"]["keyWord"]);
        Assert.Equal(927006, (int)item["iAskid"]);
        Assert.Equal("停车", (string)item["sAsk"]);
    }

    // A winner whose stored phone is shorter than a mobile number is listed with it.
    [Fact]
    public void HonorList_WinnerWithShortPhone_IsListed()
    {
        // The winner's SJHM has 7 digits and is reached from the member through GKID in HYK_GKDA.
        Sql("delete from WX_XFLPFFJL where JLBH=929205; delete from MOBILE_LPZDEF_YHQ where LBID=929205; delete from HYK_HYXX where HYID=929205; delete from HYK_GKDA where GKID=929205;" +
            "insert into WX_XFLPFFJL(JLBH,HYID,LBID,DJSJ,UNIONID) values(929205,929205,929205,now(),'oHon929205u');" +
            "insert into MOBILE_LPZDEF_YHQ(LBID,LBMC) values(929205,'一等奖'); insert into HYK_GKDA(GKID,SJHM) values(929205,'6543210');" +
            "insert into HYK_HYXX(HYID,HYK_NO,HY_NAME,GKID) values(929205,'C929205','张三',929205)");

        JObject r = PostWx("WeChat.getSaleGameHonorList", Envelope(new { billId = 929205, count = 0 }));
        Assert.Equal(0, (int)r["apiStatus"]);
        // The mobile is expected back exactly as stored, with no digit cut or replaced.
        Assert.Equal("6543210", (string)Assert.Single(r["data"]["honorList"])["mobile"]);
    }

    // An unclaimed prize won two days ago is expired only once its claim date (LJYXQ) has passed.
    [Fact]
    public void MySaleGamePrizeList_UnclaimedPrize_ExpiresByItsClaimDate()
    {
        // Both prizes were won two days ago and are unclaimed (STATUS 0). 929302 can be claimed
        // until five days on, and 929301 only until yesterday.
        Sql("delete from WX_XFLPFFJL where UNIONID='oPrz929301u'; delete from MOBILE_JCDEF where JC='929301'; delete from MOBILE_LPZDEF_YHQ where LBID=929301; delete from MDDY where MDID=929301;" +
            "insert into MOBILE_JCDEF(JC,MC) values('929301','一等奖'); insert into MOBILE_LPZDEF_YHQ(LBID,LBMC) values(929301,'礼品'); insert into MDDY(MDID,MDMC) values(929301,'游戏店');" +
            "insert into WX_XFLPFFJL(JYBH,JLBH,JC,LBID,MDID,STATUS,UNIONID,DJSJ,LJYXQ) values" +
            "(929302,929301,929301,929301,929301,0,'oPrz929301u',now()-interval 2 day,curdate()+interval 5 day)," +
            "(929301,929301,929301,929301,929301,0,'oPrz929301u',now()-interval 2 day,curdate()-interval 1 day)");

        JObject r = PostWx("WeChat.getMySaleGamePrizeList", Envelope(new { }, openid: "oPrz929301", unionid: "oPrz929301u"));
        Assert.Equal(0, (int)r["apiStatus"]);
        // seqId carries each row's JYBH. expireBj is expected to be 0 for the still claimable
        // 929302 and 1 for 929301, listed in that order.
        Assert.Equal(new[] { "929302:0", "929301:1" }, r["data"]["unprizeList"].Select(p => p["seqId"] + ":" + p["expireBj"]));
    }
}
