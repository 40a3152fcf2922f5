/*
 * Holds the helpers that the other test classes import with using static: server and signing
 * constants, database access, a signed CRM call, and request builders for the two WeChat handlers.
 * It also runs its own smoke tests against both handlers. Envelope signs a page request, and
 * PostWx or PostIf sends it; PostIf also signs the whole body for WeChatInterface.ashx. The HTTP
 * helpers block on .Result and share one static HttpClient, and each database call opens its own
 * connection.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using MySqlConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

// The web application through HTTP, after ./start.sh (http://127.0.0.1:8080/, database crmdb).
public class WebTests
{
    internal const string Base = "http://127.0.0.1:8080/";
    /// <summary>
    /// These must match the app id and secret the server is configured with, or every signed
    /// request is refused.
    /// </summary>
    internal const string AppId = "wx00standin000001", Secret = "standin0secret0000000000000000000"; // Web.config WXAPPID/WXAPPSECRET
    internal const string PayKey = "standin0paykey000000000000000000"; // the WXZF merchant of App_Data/settings.sql
    internal static readonly HttpClient Http = new HttpClient();

    /// <summary>
    /// Returns the MD5 of the UTF-8 bytes as 32 uppercase hex digits. BitConverter writes the bytes
    /// as pairs such as "AB-CD", and the dashes are stripped.
    /// </summary>
    internal static string Md5(string s)
    {
        using (var md5 = MD5.Create())
            return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(s))).Replace("-", "");
    }

    /// <summary>
    /// Both database helpers connect with this string, to the same crmdb the server reads.
    /// </summary>
    internal const string Db = "Server=127.0.0.1;Port=3306;Database=crmdb;User ID=crm;Password=CrmDb2024pw;CharSet=utf8mb4";

    /// <summary>
    /// Runs the whole string as one command, so callers join several statements with semicolons,
    /// and they run in the given order.
    /// </summary>
    internal static void Sql(string sql)
    {
        using (var conn = new MySqlConnection(Db))
        {
            conn.Open();
            new MySqlCommand(sql, conn).ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Returns the first column of the first row as text. No row gives null and a NULL value gives
    /// an empty string; a count comes back as a string such as "1".
    /// </summary>
    internal static string Scalar(string sql)
    {
        using (var conn = new MySqlConnection(Db))
        {
            conn.Open();
            return new MySqlCommand(sql, conn).ExecuteScalar()?.ToString();
        }
    }

    // A signed call to the CRM stand-in (CrmStandIn, secret crmsecret), as the platform's own clients make it.
    internal static JObject Crm(string op, object data)
    {
        // The body carries format, a local timestamp and data. The exact serialized string is both
        // signed and sent, because the verifycode is MD5 of secret + body + secret.
        string body = JsonConvert.SerializeObject(new { format = "json", timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), data });
        string url = "http://127.0.0.1:8261/crm?op=TELVOTIX.CRM." + op + "&verifycode=" + Md5("crmsecret" + body + "crmsecret");
        // The reply is parsed whatever the HTTP status, and callers index ["data"] directly.
        return JObject.Parse(Http.PostAsync(url, new StringContent(body, Encoding.UTF8)).Result.Content.ReadAsStringAsync().Result);
    }

    internal static string Get(string path) => Http.GetStringAsync(Base + path).Result;

    /// <summary>
    /// Parses the reply as a JSON object whatever the status code, so an error page makes
    /// JObject.Parse throw.
    /// </summary>
    internal static JObject Post(string path, string body) =>
        JObject.Parse(Http.PostAsync(Base + path, new StringContent(body, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);

    // The envelope a WeChat page sends: sign = MD5(WXAPPSECRET + timestamp).
    internal static string Envelope(object data, string sign = null, string openid = "oTestOpenId", string unionid = "oTestUnionId")
    {
        // Unix seconds in UTC. The default sign, MD5(Secret + ts), is bound to this timestamp,
        // while a sign passed in by the caller replaces it; the wrong-sign tests use that.
        // publicid is always 1.
        int ts = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        return JsonConvert.SerializeObject(new { data, timestamp = ts, sign = sign ?? Md5(Secret + ts), openid, unionid, publicid = 1 });
    }

    /// <summary>
    /// Every WXHandler call names its service in the query string and goes under m_authId 0.
    /// </summary>
    internal static JObject PostWx(string service, string body) => Post("WXHandler.ashx?service=" + service + "&m_authId=0", body);

    /// <summary>
    /// Signs the body with MD5(Secret + body + Secret) unless a verifycode is given. dset defaults
    /// to AppId, and the other-app test changes it.
    /// </summary>
    internal static JObject PostIf(string op, string body, string dset = AppId, string verifycode = null) =>
        Post("WeChatInterface.ashx?op=" + op + "&source=test&dset=" + dset + "&verifycode=" + (verifycode ?? Md5(Secret + body + Secret)), body);

    [Theory]
    [InlineData("WXHandler.ashx?m_authId=0", "WXHandler 已可响应请求")]
    [InlineData("WeChatInterface.ashx", "WXInterface.ashx 已可响应请求")]
    public void HealthCheck_AnswersAndReachesDatabase(string path, string line)
    {
        // The handler's page must report its own name, a working database connection and each of
        // the six tables.
        string page = Get(path);
        Assert.Contains(line, page);
        Assert.Contains("连接到数据库成功", page);
        foreach (var table in new[] { "HYK_HYXX", "HYK_JFZH", "HYK_MDJF", "HYK_JEZH", "HYK_YHQZH", "HYK_YEBD" })
            Assert.Contains("表 " + table + " ......OK", page);
    }

    [Fact]
    public void WXHandler_StoreDetail_ReadsStoreAndCity()
    {
        // Seeds store 990101 and its city. The reply must return addr and ways with a label put in
        // front of ADDRESS and BUS, and the other fields as stored.
        Sql("delete from WX_MDDY where MDID=990101; delete from CITY where ID=990101;" +
            "insert into CITY(ID,NAME) values(990101,'测试城');" +
            "insert into WX_MDDY(MDID,MDMC,MDMC_SHOW,ADDRESS,BUS,PHONE,LAT,LEN,TITLE,CONTENT,MDNR,CITYID)" +
            " values(990101,'测试店','测试店展示','中山路1号','5路','021-1234','31.25','121.47','标题','内容','简介',990101)");
        JObject r = PostWx("WeChat.getStoreInfoDetail", Envelope(new { id = 990101 }));
        Assert.Equal(0, (int)r["apiStatus"]);
        JToken d = r["data"];
        Assert.Equal("测试店", (string)d["storeName"]);
        Assert.Equal("测试店展示", (string)d["storeShowName"]);
        Assert.Equal("门店地址：中山路1号", (string)d["addr"]);
        Assert.Equal("门店公交：5路", (string)d["ways"]);
        Assert.Equal("021-1234", (string)d["telephone"]);
        Assert.Equal(31.25, (double)d["latitude"]);
        Assert.Equal("简介", (string)d["brief"]);
        Assert.Equal("内容", (string)d["content"]);
    }

    [Fact]
    public void WXHandler_RefusesRequestWithoutData()
    {
        JObject r = PostWx("WeChat.getStoreInfoDetail", Envelope(null));
        Assert.Equal(1, (int)r["apiStatus"]);
        Assert.Equal("非法请求：缺少必要参数data", (string)r["info"]);
    }

    [Fact]
    public void WXHandler_RefusesWrongSign()
    {
        // The same request as the store test, but signed with a wrong value.
        JObject r = PostWx("WeChat.getStoreInfoDetail", Envelope(new { id = 990101 }, Md5("wrong")));
        Assert.Equal(1, (int)r["apiStatus"]);
        Assert.Equal("签名失败", (string)r["info"]);
    }

    [Fact]
    public void WeChatInterface_BrandDetail_ReadsBrand()
    {
        Sql("delete from WX_SB where SBID=990201;" +
            "insert into WX_SB(SBID,FLID,SBMC,CONTENT,DZ,PHONE,INX,YWM,TITLE) values(990201,7,'测试品牌','品牌介绍','B1-01','021-5678',3,'TestBrand','品牌标题')");
        JObject r = PostIf("WeChat.getBrandDetail", Envelope(new { brandId = 990201 }));
        Assert.Equal(0, (int)r["apiStatus"]);
        JToken d = r["data"];
        Assert.Equal(990201, (int)d["brandId"]);
        Assert.Equal(7, (int)d["categoryId"]);
        Assert.Equal("测试品牌", (string)d["brandName"]);
        Assert.Equal("B1-01", (string)d["addr"]);
        Assert.Equal("TestBrand", (string)d["englishName"]);
        Assert.Equal(3, (int)d["inx"]);
    }

    [Fact]
    public void WeChatInterface_RefusesWrongVerifyCode()
    {
        // The inner envelope is still signed correctly, so only the outer verifycode is wrong.
        JObject r = PostIf("WeChat.getBrandDetail", Envelope(new { brandId = 990201 }), verifycode: Md5("wrong"));
        Assert.Equal(1, (int)r["apiStatus"]);
        Assert.Equal("传入参数签名验证失败", (string)r["info"]);
    }

    [Fact]
    public void WeChatInterface_RefusesOtherAppId()
    {
        // The verifycode is still computed correctly, so only dset differs from the configured app
        // id.
        JObject r = PostIf("WeChat.getBrandDetail", Envelope(new { brandId = 990201 }), dset: "wxOtherApp");
        Assert.Equal(1, (int)r["apiStatus"]);
        Assert.Equal("传入的appId与WX系统不匹配", (string)r["info"]);
    }
}
