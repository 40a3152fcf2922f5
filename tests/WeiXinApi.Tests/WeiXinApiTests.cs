// WeiXinApi against StandIns.WeChatApiStandIn on 127.0.0.1:8271, reached at https://api.weixin.qq.com
// through stubs/hosts/up.sh (hosts file, nginx on 443, a local CA that Mono trusts).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using StandIns;
using Xunit;

namespace WeiXinApi.Tests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets a freshly started _api server
    /// from the constructor, which Dispose stops. Followers, tokens, templates and sent messages
    /// added in one test are therefore never seen by another.
    /// </summary>
    public class WeiXinApiTests : IDisposable
    {
        /// <summary>
        /// The credentials _api is created with; tests pass them to the managers as an app would,
        /// and a different secret is refused.
        /// </summary>
        private const string AppId = "wx0test00000001", Secret = "test0secret";
        private readonly WeChatApiStandIn _api;

        public WeiXinApiTests()
        {
            _api = new WeChatApiStandIn(AppId, Secret);
            // Listens on the fixed port 8271, so the previous instance must have been disposed
            // before the next test's constructor binds it again.
            _api.Start("http://127.0.0.1:8271/");
        }

        public void Dispose() { _api.Dispose(); }

        /// <summary>
        /// Fetches an access token with the valid credentials and fails the calling test with the
        /// manager's message if it is refused; most tests need a token first.
        /// </summary>
        private string Token()
        {
            string token, rMsg;
            Assert.True(new WeiXinCommUserManager().GetWeiXinAccessTokenInfo(AppId, Secret, out token, out rMsg), rMsg);
            return token;
        }

        [Fact]
        public void AccessToken_IsIssuedForTheAppCredentials()
        {
            var token = Token();
            // Besides having the expected length, the token must be one that _api recorded as
            // issued, which shows it came from the server.
            Assert.Equal(64, token.Length);
            Assert.Contains(token, _api.Tokens);
        }

        [Fact]
        public void AccessToken_WrongSecretIsRefused()
        {
            string token, rMsg;
            // With a wrong secret the call returns false, leaves the token empty and carries the
            // server's error code in rMsg, and _api must have issued no token at all.
            Assert.False(new WeiXinCommUserManager().GetWeiXinAccessTokenInfo(AppId, "wrong", out token, out rMsg));
            Assert.Equal("", token);
            Assert.Contains("40125", rMsg);
            Assert.Empty(_api.Tokens);
        }

        [Fact]
        public void JsapiTicket_IsGotWithTheToken()
        {
            string ticket, rMsg;
            Assert.True(new WeiXinCommUserManager().GetWeiXinJsapiTicketInfo(Token(), out ticket, out rMsg), rMsg);
            Assert.Equal(86, ticket.Length);
        }

        [Fact]
        public void UserList_AndBatchInfo()
        {
            // Two followers are added in order; the list must come back in that same order, with
            // next_openid naming the last one returned.
            _api.AddFollower("oA001", "张三");
            _api.AddFollower("oB002", "李四");
            var m = new WeiXinCommUserManager();
            var token = Token();
            UserOpenIdListInfo list;
            string rMsg, result;
            Assert.True(m.GetWeiXinUserOpenIdList(token, "", out list, out rMsg), rMsg);
            Assert.Equal(2, list.total);
            Assert.Equal(new List<string> { "oA001", "oB002" }, list.openIds);
            Assert.Equal("oB002", list.next_openid);

            // Passes back the openids just listed, and the raw JSON reply must keep that order in
            // user_info_list.
            Assert.True(m.GetWeiXinUserInfoList(token, list.openIds, out result, out rMsg), rMsg);
            var users = (JArray)JObject.Parse(result)["user_info_list"];
            Assert.Equal("张三", (string)users[0]["nickname"]);
            Assert.Equal("oB002", (string)users[1]["openid"]);
            Assert.Equal("zh-CN", (string)users[1]["language"]);
        }

        [Fact]
        public void OAuthToken_AndRefresh()
        {
            var m = new WeiXinOAuthUserManager();
            WeiXinOAuthGetUserTokenInfo info, refreshed;
            string rMsg;
            // IssueCode gives a login code for oA001 with scope snsapi_userinfo; exchanging it
            // must yield a token bound to that openid and scope, with expires_in kept as a string.
            Assert.True(m.GetWeiXinOAuthUserTokenInfo(AppId, Secret, _api.IssueCode("oA001", "snsapi_userinfo"), out info, out rMsg), rMsg);
            Assert.Equal("oA001", info.openid);
            Assert.Equal("snsapi_userinfo", info.scope);
            Assert.Equal("7200", info.expires_in);

            // Refreshing with the refresh_token keeps the openid but must return a different
            // access token.
            Assert.True(m.RefreshWeiXinOAuthUserTokenInfo(AppId, info.refresh_token, out refreshed, out rMsg), rMsg);
            Assert.Equal("oA001", refreshed.openid);
            Assert.NotEqual(info.access_token, refreshed.access_token);
        }

        [Fact]
        public void Template_SetIndustry_AddList_Send()
        {
            _api.AddFollower("oA001", "张三");
            // Library template TM00015 has content lines with {{name.DATA}} placeholders; adding
            // it by that short id later gives the account's own template id.
            _api.AddLibraryTemplate("TM00015", "订单支付成功", "{{first.DATA}}\n支付金额：{{orderMoneySum.DATA}}\n{{Remark.DATA}}");
            var m = new WeiXinTemplateManager();
            var token = Token();
            string rMsg, templateId, msgid;
            // Sets industries 1 and 13 and reads them back; the asserted class names come from
            // _api's mapping for those numbers.
            Assert.True(m.SetWeiXinTemplateIndustry(token, "1", "13", out rMsg), rMsg);
            TempalteIndustrys industrys;
            Assert.True(m.GetWeiXinTemplateIndustry(token, out industrys, out rMsg), rMsg);
            Assert.Equal("IT科技", industrys.primary_industry.first_class);
            Assert.Equal("快递", industrys.secondary_industry.second_class);

            // Adds the library template to the account; the returned id must match the first entry
            // of the template list, which carries the library title.
            Assert.True(m.GetWeiXinTemplateId(token, "TM00015", out templateId, out rMsg), rMsg);
            List<TempalteInfo> templates;
            Assert.True(m.GetWeiXinTemplateList(token, out templates, out rMsg), rMsg);
            Assert.Equal(templateId, templates[0].template_id);
            Assert.Equal("订单支付成功", templates[0].title);

            // A message to follower oA001 with one data key, which carries both a value and a
            // color.
            var send = new TempalteSendDataInfo
            {
                touser = "oA001",
                template_id = templateId,
                url = "http://mall.example/order?id=7",
                data = new Dictionary<string, TempalteSendKeyInfo> { { "orderMoneySum", new TempalteSendKeyInfo { value = "30.00元", color = "#173177" } } }
            };
            // The first message _api accepts gets msgid 1, and SentMessages keeps the posted JSON
            // so the test can check what was actually sent.
            Assert.True(m.SendWeiXinTemplate(token, send, out msgid, out rMsg), rMsg);
            Assert.Equal("1", msgid);
            var got = _api.SentMessages[0];
            Assert.Equal("oA001", (string)got["touser"]);
            Assert.Equal("30.00元", (string)got["data"]["orderMoneySum"]["value"]);
        }

        [Fact]
        public void MiniProgram_SessionFromLoginCode()
        {
            WeiXinXcxSessionInfo session;
            string rMsg;
            // A login code issued for oX009 without a scope is exchanged for a session; its
            // session_key must be base64 text that decodes to exactly 16 bytes.
            Assert.True(new WeiXinXcxManager().GetWeiXinXcxSessionInfo(AppId, Secret, _api.IssueCode("oX009"), out session, out rMsg), rMsg);
            Assert.Equal("oX009", session.openid);
            Assert.Equal(16, Convert.FromBase64String(session.session_key).Length);
        }
    }
}
