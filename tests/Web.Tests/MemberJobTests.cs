using System;
using System.Net.Http;
using System.Text;
using MySqlConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static WebTests;

// The member job of WXHandler.ashx through HTTP after ./start.sh: a WeChat user asks for a verify code
// (SMS through NoteLib's MWPT gateway, SmsMwptStandIn) and opens a card with it: the member is registered
// at the CRM platform (ICrmBLL -> ICrmLib.TelvotixBLL -> CrmStandIn) and bound in the program's tables.
public class MemberJobTests
{
    static string Scalar(string sql)
    {
        using (var conn = new MySqlConnection("Server=127.0.0.1;Port=3306;Database=crmdb;User ID=crm;Password=CrmDb2024pw;CharSet=utf8mb4"))
        {
            conn.Open();
            return new MySqlCommand(sql, conn).ExecuteScalar()?.ToString();
        }
    }

    static string Body(object data, string openid, string unionid)
    {
        int ts = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        return JsonConvert.SerializeObject(new { data, timestamp = ts, sign = Md5(Secret + ts), openid, unionid, publicid = 1 });
    }

    // A signed call to the CRM stand-in, as the platform's own clients make it.
    static JObject Crm(string op, object data)
    {
        string body = JsonConvert.SerializeObject(new { format = "json", timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), data });
        string url = "http://127.0.0.1:8261/crm?op=TELVOTIX.CRM." + op + "&verifycode=" + Md5("crmsecret" + body + "crmsecret");
        return JObject.Parse(Http.PostAsync(url, new StringContent(body, Encoding.UTF8)).Result.Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void OpenCard_WithVerifyCode_RegistersAtCrmAndBindsWeChatUser()
    {
        // The platform keeps its members while it runs: a new mobile and WeChat user each run.
        string n = new Random().Next(100000, 999999).ToString(), mobile = "13994" + n, openid = "oMem994" + n, unionid = openid + "u";
        Sql("delete from WX_HYKHYXX where UNIONID like 'oMem994%'; delete from WX_SENDVERIGYCODE where UNIONID like 'oMem994%';" +
            "delete from WX_MDDY where MDID=994001; insert into WX_MDDY(MDID,MDDM,MDMC) values(994001,'M994001','开卡店')");

        JObject s = PostWx("WeChat.SendVerifyCodeRegisterOrBind", Body(new { mobile, openid, unionid, sendType = 0 }, openid, unionid));
        Assert.Equal(0, (int)s["apiStatus"]);
        string code = Scalar("select YZM from WX_SENDVERIGYCODE where SJHM='" + mobile + "' and UNIONID='" + unionid + "'");
        Assert.Equal(6, code.Length);

        JObject r = PostWx("WeChat.openCard", Body(new { mobile, openid, unionid, vipName = "开卡会员", verifyCode = code, storeId = 994001, gender = 1, birthDay = "1990-01-02" }, openid, unionid));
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
