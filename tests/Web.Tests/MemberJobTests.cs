using System;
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
}
