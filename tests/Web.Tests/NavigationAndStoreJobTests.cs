/*
 * Each test seeds rows under fixed record numbers with Sql, posts one WeChat job through PostWx in
 * an Envelope, and checks the JSON answer's apiStatus and data. The navigation test removes its
 * rows in a finally block, so a failed assertion leaves no active promotion behind. The other two
 * tests delete their rows before inserting them, so a rerun starts from the same state. Promotion
 * groups are told apart by typeId, and stores are told apart by the PUBLICID they carry.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static WebTests;

// WXHandler.ashx jobs of the account's pages, through HTTP after ./start.sh: the navigation page,
// the promotion groups and the store list of one account.
public class NavigationAndStoreJobTests
{
    [Fact]
    public void Navigation_PageType0_ShowsOpenCardPromotion()
    {
        // The card type a new card is opened with: WX_PUBLIC.OPEN_HYKTYPE, else the default 0.
        string openType = Scalar("select coalesce((select OPEN_HYKTYPE from WX_PUBLIC where PUBLICID=1),0)");
        // The rule is active (STATUS 2) from yesterday to tomorrow, and its item carries the
        // account's open card type, so the page for homeType 0 is expected to report isProm 1.
        // Deleting first keeps a rerun from meeting an earlier row with the same JLBH.
        Sql("delete from MOBILE_CARD_LPFFGZ where JLBH=927001; delete from MOBILE_CARD_LPFFGZITEM where JLBH=927001;" +
            "insert into MOBILE_CARD_LPFFGZ(JLBH,STATUS,LX,PUBLICID,KSRQ,JSRQ,ZY,XZSL) values(927001,2,1,1,curdate()-interval 1 day,curdate()+interval 1 day,'开卡礼',0);" +
            "insert into MOBILE_CARD_LPFFGZITEM(JLBH,LBID,HYKTYPE) values(927001,927001," + openType + ")");
        try
        {
            JObject r = PostWx("WeChat.getNavigation", Envelope(new { homeType = 0 }, openid: "oNav927001", unionid: "oNav927001u"));
            Assert.Equal(0, (int)r["apiStatus"]);
            Assert.Equal(1, (int)r["data"]["isProm"]);
        }
        finally
        {
            Sql("delete from MOBILE_CARD_LPFFGZ where JLBH=927001; delete from MOBILE_CARD_LPFFGZITEM where JLBH=927001");
        }
    }

    [Fact]
    public void NewPromotion_EndedPromotion_IsInPastGroup()
    {
        // Activity 927002 ended two days ago, and 927003 runs from yesterday to five days on. The
        // first is expected under typeId 2 and the second under typeId 1.
        Sql("delete from MOBILE_NEWACTIVITY where ACTID in (927002,927003);" +
            "insert into MOBILE_NEWACTIVITY(ACTID,ACTNAME,ACTIME,INX,KSRQ,JSRQ,PUBLICID,BJ_TY) values" +
            "(927002,'上月活动','上月',1,curdate()-interval 30 day,curdate()-interval 2 day,1,0)," +
            "(927003,'本月活动','本月',2,curdate()-interval 1 day,curdate()+interval 5 day,1,0)");

        JObject r = PostWx("WeChat.getNewPromotion", Envelope(new { }));
        Assert.Equal(0, (int)r["apiStatus"]);
        JToken groups = r["data"]["newPromotions"];
        JToken past = groups.Single(g => (int)g["typeId"] == 2)["promItems"];
        Assert.Contains(927002, past.Select(p => (int)p["id"]));
        Assert.Contains(927003, groups.Single(g => (int)g["typeId"] == 1)["promItems"].Select(p => (int)p["id"]));
    }

    [Fact]
    public void StoreInfoMC_ListsOnlyTheAccountsStores()
    {
        // Both stores share city 927004, but only store 927004 carries PUBLICID 1, and it is
        // expected to be the only one listed. Store 927005 carries its own number as the account.
        Sql("delete from WX_MDDY where MDID in (927004,927005); delete from CITY where ID=927004;" +
            "insert into CITY(ID,NAME) values(927004,'二七城');" +
            "insert into WX_MDDY(MDID,MDMC,CITYID,BJ_SHOW,PUBLICID) values(927004,'本号店',927004,0,1),(927005,'他号店',927004,0,927005)");

        JObject r = PostWx("WeChat.getStoreInfoMC", Envelope(new { cityId = 927004 }));
        Assert.Equal(0, (int)r["apiStatus"]);
        Assert.Equal(new[] { 927004 }, r["data"]["StoreList"].Select(s => (int)s["storeId"]));
    }
}
