using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static WebTests;

// The member job of WXHandler.ashx through HTTP after ./start.sh: a WeChat user asks for a verify code
// (SMS through NoteLib's MWPT gateway, SmsMwptStandIn) and opens a card with it: the member is registered
// at the CRM platform (ICrmBLL -> ICrmLib.TelvotixBLL -> CrmStandIn) and bound in the program's tables.
public class MemberJobTests
{
    [Fact]
    public void OpenCard_WithVerifyCode_RegistersAtCrmAndBindsWeChatUser()
    {
        // The platform keeps its members while it runs: a new mobile and WeChat user each run.
        string n = new Random().Next(100000, 999999).ToString(), mobile = "13994" + n, openid = "oMem994" + n, unionid = openid + "u";
        Sql("delete from WX_HYKHYXX where UNIONID like 'oMem994%'; delete from WX_SENDVERIGYCODE where UNIONID like 'oMem994%';" +
            "delete from WX_MDDY where MDID=994001; insert into WX_MDDY(MDID,MDDM,MDMC) values(994001,'M994001','开卡店')");

        JObject s = PostWx("WeChat.SendVerifyCodeRegisterOrBind", Envelope(new { mobile, openid, unionid, sendType = 0 }, openid: openid, unionid: unionid));
        Assert.Equal(0, (int)s["apiStatus"]);
        string code = Scalar("select YZM from WX_SENDVERIGYCODE where SJHM='" + mobile + "' and UNIONID='" + unionid + "'");
        Assert.Equal(6, code.Length);

        JObject r = PostWx("WeChat.openCard", Envelope(new { mobile, openid, unionid, vipName = "开卡会员", verifyCode = code, storeId = 994001, gender = 1, birthDay = "1990-01-02" }, openid: openid, unionid: unionid));
        Assert.Equal(0, (int)r["apiStatus"]);
        Assert.Equal("微信开卡成功！", (string)r["data"]);

        JToken m = Crm("VIP.GETVIPCARD", new { condType = 3, condValue = mobile })["data"];
        Assert.Equal("开卡会员", (string)m["vipName"]);
        Assert.Equal(unionid, (string)m["unionid"]);
        Assert.Equal("M994001", (string)m["storecode"]);
        Assert.Equal("1990-01-02", (string)m["birthday"]);
        Assert.Equal(m["vipId"] + " " + m["vipCode"] + " 994001",
            Scalar("select concat(W.HYID,' ',H.HYK_NO,' ',H.MDID) from WX_HYKHYXX W join HYK_HYXX H on H.HYID=W.HYID where W.UNIONID='" + unionid + "'"));
    }

    // A code card (WeChat.openCodeCard) whose activation went through at the activation service (CardActivateStandIn)
    // but whose own write fails (here a trigger refuses the WX_CARDLQJL row): the activation is taken back, so the
    // code is free again for the member it is next given to.
    [Fact]
    public void OpenCodeCard_WriteFailure_TakesBackTheActivation()
    {
        string n = new Random().Next(100000, 999999).ToString(), openid = "oCode995" + n, unionid = openid + "u", code = "995" + n;
        Sql("delete from WX_HYKHYXX where UNIONID like 'oCode995%'; delete from HYK_HYXX where HYID=995001;" +
            "insert into WX_HYKHYXX(UNIONID,HYID) values('" + unionid + "',995001); insert into HYK_HYXX(HYID,HYK_NO) values(995001,'C995001');" +
            "drop trigger if exists T_CARDLQJL_995; create trigger T_CARDLQJL_995 before insert on WX_CARDLQJL for each row" +
            " if new.CODE='" + code + "' then signal sqlstate '45000' set message_text='写入失败'; end if");
        JObject r;
        try
        {
            r = PostWx("WeChat.openCodeCard", Envelope(new { openid, card_id = "pStandInMemberCard0000000001", code }, openid: openid, unionid: unionid));
        }
        finally
        {
            Sql("drop trigger if exists T_CARDLQJL_995");
        }
        Assert.Equal("1 微信处理出错", r["apiStatus"] + " " + r["info"]);
        Assert.Equal("", Scalar("select ifnull(BINDCODE,'') from WX_HYKHYXX where UNIONID='" + unionid + "'"));
        string body = "{\"data\":{\"membership_number\":\"C995002\",\"vipID\":995002,\"card_id\":\"pStandInMemberCard0000000001\",\"code\":\"" + code + "\"}}";
        JObject again = JObject.Parse(Http.PostAsync("http://127.0.0.1:8294/?func=ActivateCard", new StringContent(body, Encoding.UTF8)).Result.Content.ReadAsStringAsync().Result);
        Assert.Equal("ok", (string)again["result"]);
    }

    // Changing to another card of the same mobile (WeChat.changeCardBySamePhone) when the platform refuses to unbind
    // the old card (there it is bound to no WeChat user): nothing is changed, here or at the platform.
    [Fact]
    public void ChangeCardBySamePhone_StopsWhenCrmRefusesTheUnbind()
    {
        string n = new Random().Next(100000, 999999).ToString(), mobile = "13996" + n, openid = "oChg996" + n, unionid = openid + "u";
        int oldId = (int)Crm("VIP.REGISTER3", new { mobile, vipName = "旧卡会员" })["data"]["vipId"];
        int newId = (int)Crm("VIP.REGISTER3", new { mobile = "13997" + n, vipName = "新卡会员" })["data"]["vipId"];
        Crm("VIP.UPDATEVIPINFO", new { vipId = newId, mobile });
        Sql("delete from WX_HYKHYXX where UNIONID like 'oChg996%'; delete from WX_CHOICEHYK where UNIONID like 'oChg996%';" +
            "insert into WX_HYKHYXX(UNIONID,HYID) values('" + unionid + "'," + oldId + ")");

        JObject r = PostWx("WeChat.changeCardBySamePhone", Envelope(new { newVipId = newId }, openid: openid, unionid: unionid));
        Assert.Equal(1, (int)r["apiStatus"]);
        Assert.Equal("会员解绑失败！", (string)r["info"]);
        Assert.Equal(oldId.ToString(), Scalar("select group_concat(HYID) from WX_HYKHYXX where UNIONID='" + unionid + "'"));
        Assert.Equal("", (string)Crm("VIP.GETVIPCARD", new { condType = 1, condValue = newId.ToString() })["data"]["unionid"]);
    }

    // A WeChat user who has bound one card binds another of their cards (WeChat.bindCard): the second card is bound too.
    [Fact]
    public void BindCard_SecondCardOfABoundWeChatUser_IsBound()
    {
        string n = new Random().Next(100000, 999999).ToString(), mobile = "13998" + n, openid = "oBnd998" + n, unionid = openid + "u";
        JToken v = Crm("VIP.REGISTER3", new { mobile, vipName = "第二张卡" })["data"];
        Sql("delete from WX_HYKHYXX where UNIONID like 'oBnd998%'; insert into WX_HYKHYXX(UNIONID,HYID) values('" + unionid + "',998001)");

        JObject r = PostWx("WeChat.bindCard", Envelope(new { vipNo = (string)v["vipCode"], mobile, openid, unionid }, openid: openid, unionid: unionid));
        Assert.Equal("0 微信绑卡成功！", r["apiStatus"] + " " + r["data"]);
        Assert.Equal("1", Scalar("select count(*) from WX_HYKHYXX where UNIONID='" + unionid + "' and HYID=" + v["vipId"]));
    }

    // A referred sign-up (recommandId) while the running referral rule has no reward items (no MOBILE_CARD_LXGZDY rows):
    // the card is opened and chosen all the same, through WeChat.openCard and WeChat.openAndBindCard.
    [Fact]
    public void OpenCard_ReferralRuleWithoutItems_KeepsTheSignUp()
    {
        Sql("delete from MOBLIE_CARD_LXDYD where JLBH=999310; delete from MOBILE_CARD_LXGZDY where JLBH=999310; delete from WX_HYKHYXX where UNIONID like 'oLx931%'; delete from WX_CHOICEHYK where UNIONID like 'oLx931%';" +
            "delete from WX_MDDY where MDID=931001; insert into WX_MDDY(MDID,MDDM,MDMC) values(931001,'M931001','拉新店');" +
            "insert into MOBLIE_CARD_LXDYD(JLBH,STATUS,KSRQ,JSRQ,YHQID,MDID,SYJSRQ,BZ) values(999310,2,now()-interval 1 day,now()+interval 1 day,0,1,'2099-12-31','拉新')");
        try
        {
            foreach (string service in new[] { "WeChat.openCard", "WeChat.openAndBindCard" })
            {
                string n = new Random().Next(100000, 999999).ToString(), mobile = "13931" + n, openid = "oLx931" + n, unionid = openid + "u";
                JObject r = PostWx(service, Envelope(new { mobile, openid, unionid, vipName = "被推荐会员", name = "被推荐会员", storeId = 931001, recommandId = 931000 }, openid: openid, unionid: unionid));
                Assert.Equal(service + " 0", service + " " + r["apiStatus"]);
                Assert.Equal("1", Scalar("select count(*) from WX_CHOICEHYK where UNIONID='" + unionid + "'"));
            }
        }
        finally
        {
            Sql("delete from MOBLIE_CARD_LXDYD where JLBH=999310");
        }
    }
}
