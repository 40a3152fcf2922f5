/*
 * Checks two read services against rows seeded straight into the database. Each test deletes and
 * reinserts rows keyed 996001 or S996, posts an Envelope request for its own member, and compares
 * fields of the JSON data element with the seeded names.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static WebTests;

// Services whose statements run on the program's MySQL path, through HTTP after ./start.sh:
// a member's lucky-draw records and the news list of a web-frame node.
public class SqlJobTests
{
    [Fact]
    public void LotteryRecords_AnswersTheMembersPrizes()
    {
        // Builds every row the lottery answer draws on: consumption record 996001 at store 996001,
        // and a lottery number won at prize level 996001 of lottery 996001 in that store for that
        // record. It adds the names of the level, the lottery and the store, plus an item linking
        // that lottery and level to gift 996001 with its name.
        Sql("delete from HYK_XFJL where HYID=996001; delete from CJ_HMXX where CJID=996001; delete from CJDJDEF where DJID=996001;" +
            "delete from CJXXDEF where CJID=996001; delete from MDDY where MDID=996001; delete from CJXXDEFITEM where CJID=996001;" +
            "delete from HYK_JFFHLPXX where LPID=996001;" +
            "insert into HYK_XFJL(HYID,XFJLID,MDID,XFSJ,STATUS) values(996001,996001,996001,'2024-05-06 10:00:00',1);" +
            "insert into CJ_HMXX(ZJDJ,CJID,CJHM,CJZT,ZJSJ,MDID,XFJLID) values(996001,996001,'CJ996001',1,'2024-05-06 10:20:00',996001,996001);" +
            "insert into CJDJDEF(DJID,DJMC) values(996001,'一等奖'); insert into CJXXDEF(CJID,NAME) values(996001,'春季抽奖');" +
            "insert into MDDY(MDID,MDMC) values(996001,'抽奖店'); insert into HYK_JFFHLPXX(LPID,LPMC) values(996001,'保温杯');" +
            "insert into CJXXDEFITEM(CJID,DJID,RQ,LPID) values(996001,996001,'2024-05-06',996001)");

        JObject r = PostWx("WeChat.getLotteryRecords", Envelope(new { vipId = 996001 }, openid: "oSql996001", unionid: "oSql996001u"));
        Assert.Equal(0, (int)r["apiStatus"]);
        // Assert.Single fails unless exactly one record comes back, so duplicated or missing
        // joined rows show up here; each seeded name must then appear in its own field.
        JToken d = Assert.Single(r["data"]);
        Assert.Equal("一等奖", (string)d["prizeName"]);
        Assert.Equal("春季抽奖", (string)d["lotteryName"]);
        Assert.Equal("CJ996001", (string)d["lotteryNo"]);
        Assert.Equal("抽奖店", (string)d["storeName"]);
        Assert.Equal("保温杯", (string)d["giftName"]);
    }

    [Fact]
    public void WebFrameNode_AnswersItsNewsItems()
    {
        // Node S996 gets two active items whose validity window runs from one day before now to
        // one day after, with INX 1 for 开业 and 2 for 满减.
        Sql("delete from WX_WEBFRAME where CODE='S996'; delete from WX_INFOITEM where WEBFRAMECODE='S996';" +
            "insert into WX_WEBFRAME(CODE,MC,YXBJ,NOTETYPE) values('S996','新闻资讯',1,5);" +
            "insert into WX_INFOITEM(ID,TITLE,STATUS,WEBFRAMECODE,YXRQ_S,YXRQ_E,INX) values" +
            "(996001,'开业',1,'S996',now()-interval 1 day,now()+interval 1 day,1),(996002,'满减',1,'S996',now()-interval 1 day,now()+interval 1 day,2)");

        JObject r = PostIf("WeChat.getWebFrameNode", Envelope(new { code = "S996" }, openid: "oSql996002", unionid: "oSql996002u"));
        Assert.Equal(0, (int)r["apiStatus"]);
        // The expected order is 满减 then 开业, the reverse of both their INX values (2, 1) and their
        // ids.
        Assert.Equal(new[] { "满减", "开业" }, r["data"]["infoList"].Select(i => (string)i["title"]));
    }
}
