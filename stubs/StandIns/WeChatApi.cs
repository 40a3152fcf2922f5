// Stands in for the WeChat official-account and mini-program API at https://api.weixin.qq.com
// (cgi-bin/token, ticket/getticket, user/get, user/info/batchget, template/*, message/template/send,
// sns/oauth2/access_token and refresh_token, sns/jscode2session), as called by 005_WeiXinApi.
// It issues tokens only for the app id and secret it is configured with (WECHAT_APPID and
// WECHAT_APPSECRET, or the constructor), refuses others with WeChat's error codes, and answers
// user and template calls from what it holds: followers and library templates added through
// AddFollower/AddLibraryTemplate, codes handed out by IssueCode (the user's consent in the WeChat
// client, or wx.login in a mini-program), and what it is sent. Behind https through stubs/hosts/up.sh.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class WeChatApiStandIn : StandInServer
    {
        public string AppId { get; private set; }
        public string AppSecret { get; private set; }

        private readonly object _lock = new object();
        /// <summary>Access tokens issued by cgi-bin/token.</summary>
        public readonly HashSet<string> Tokens = new HashSet<string>();
        private readonly Dictionary<string, string> _followers = new Dictionary<string, string>();   // openid -> nickname
        private readonly Dictionary<string, string[]> _codes = new Dictionary<string, string[]>();   // code -> openid, scope
        private readonly Dictionary<string, string[]> _refresh = new Dictionary<string, string[]>(); // refresh_token -> openid, scope
        private readonly Dictionary<string, JObject> _library = new Dictionary<string, JObject>();    // template_id_short -> title, content
        private readonly List<JObject> _templates = new List<JObject>();
        private string[] _industry;
        private int _msgid;

        /// <summary>Messages received by message/template/send, in order.</summary>
        public readonly List<JObject> SentMessages = new List<JObject>();

        // Industry codes of the template-message documentation (code -> first class, second class).
        private static readonly string[][] Industries =
        {
            new[] { "IT科技", "互联网|电子商务" }, new[] { "IT科技", "IT软件与服务" }, new[] { "IT科技", "IT硬件与设备" },
            new[] { "IT科技", "电子技术" }, new[] { "IT科技", "通信与运营商" }, new[] { "IT科技", "网络游戏" },
            new[] { "金融业", "银行" }, new[] { "金融业", "基金|理财|信托" }, new[] { "金融业", "保险" },
            new[] { "餐饮", "餐饮" }, new[] { "酒店旅游", "酒店" }, new[] { "酒店旅游", "旅游" },
            new[] { "运输与仓储", "快递" }, new[] { "运输与仓储", "物流" }, new[] { "运输与仓储", "仓储" },
        };

        public WeChatApiStandIn()
            : this(Environment.GetEnvironmentVariable("WECHAT_APPID") ?? "wx00standin000001",
                   Environment.GetEnvironmentVariable("WECHAT_APPSECRET") ?? "standin0secret0000000000000000000")
        {
        }

        public WeChatApiStandIn(string appId, string appSecret)
        {
            AppId = appId;
            AppSecret = appSecret;
        }

        /// <summary>A user who follows the account.</summary>
        public void AddFollower(string openid, string nickname)
        {
            lock (_lock) _followers[openid] = nickname;
        }

        /// <summary>A template of the public template library, for template/api_add_template.</summary>
        public void AddLibraryTemplate(string templateIdShort, string title, string content)
        {
            lock (_lock) _library[templateIdShort] = new JObject { ["title"] = title, ["content"] = content };
        }

        /// <summary>A one-time code, as the WeChat client hands it to the page (OAuth) or wx.login.</summary>
        public string IssueCode(string openid, string scope = "snsapi_base")
        {
            var code = NewId(32);
            lock (_lock) _codes[code] = new[] { openid, scope };
            return code;
        }

        private static string NewId(int length)
        {
            var s = "";
            while (s.Length < length) s += Guid.NewGuid().ToString("N");
            return s.Substring(0, length);
        }

        private static string Error(int code, string msg)
        {
            return new JObject { ["errcode"] = code, ["errmsg"] = msg }.ToString(Formatting.None);
        }

        private static readonly string Ok = Error(0, "ok");

        protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
        {
            var q = request.QueryString;
            lock (_lock)
            {
                switch (request.Url.AbsolutePath)
                {
                    case "/cgi-bin/token":
                        if (q["grant_type"] != "client_credential") return Error(40002, "invalid grant_type");
                        if (q["appid"] != AppId) return Error(40013, "invalid appid");
                        if (q["secret"] != AppSecret) return Error(40125, "invalid appsecret");
                        var token = NewId(64);
                        Tokens.Add(token);
                        return new JObject { ["access_token"] = token, ["expires_in"] = 7200 }.ToString(Formatting.None);
                    case "/sns/oauth2/access_token":
                    case "/sns/jscode2session":
                        return Login(q, request.Url.AbsolutePath == "/sns/jscode2session");
                    case "/sns/oauth2/refresh_token":
                        string[] user;
                        if (q["appid"] != AppId) return Error(40013, "invalid appid");
                        if (q["grant_type"] != "refresh_token") return Error(40002, "invalid grant_type");
                        if (q["refresh_token"] == null || !_refresh.TryGetValue(q["refresh_token"], out user)) return Error(40030, "invalid refresh_token");
                        return UserToken(q["refresh_token"], user);
                }
                if (q["access_token"] == null || !Tokens.Contains(q["access_token"]))
                    return Error(40001, "invalid credential, access_token is invalid or not latest");
                JObject json = null;
                if (request.HttpMethod == "POST")
                {
                    try { json = JObject.Parse(body); }
                    catch (JsonException) { return Error(47001, "data format error"); }
                }
                switch (request.Url.AbsolutePath)
                {
                    case "/cgi-bin/ticket/getticket":
                        // Only type jsapi is accepted here; WeChat also issues wx_card tickets
                        // through this call.
                        if (q["type"] != "jsapi") return Error(40097, "invalid args");
                        return new JObject { ["errcode"] = 0, ["errmsg"] = "ok", ["ticket"] = NewId(86), ["expires_in"] = 7200 }.ToString(Formatting.None);
                    case "/cgi-bin/user/get":
                        var all = _followers.Keys.OrderBy(k => k, StringComparer.Ordinal).ToList();
                        var next = q["next_openid"];
                        var page = all.Where(o => string.IsNullOrEmpty(next) || string.CompareOrdinal(o, next) > 0).Take(10000).ToList();
                        var list = new JObject { ["total"] = all.Count, ["count"] = page.Count };
                        if (page.Count > 0) list["data"] = new JObject { ["openid"] = new JArray(page) };
                        list["next_openid"] = page.Count > 0 ? page.Last() : "";
                        return list.ToString(Formatting.None);
                    case "/cgi-bin/user/info/batchget":
                        var infos = new JArray();
                        foreach (var u in (JArray)json["user_list"] ?? new JArray())
                        {
                            var openid = (string)u["openid"];
                            string nickname;
                            if (!_followers.TryGetValue(openid ?? "", out nickname))
                            {
                                infos.Add(new JObject { ["subscribe"] = 0, ["openid"] = openid });
                                continue;
                            }
                            infos.Add(new JObject { ["subscribe"] = 1, ["openid"] = openid, ["nickname"] = nickname, ["language"] = (string)u["lang"] ?? "zh_CN" });
                        }
                        return new JObject { ["user_info_list"] = infos }.ToString(Formatting.None);
                    case "/cgi-bin/template/api_set_industry":
                        int id1, id2;
                        if (!int.TryParse((string)json["industry_id1"], out id1) || !int.TryParse((string)json["industry_id2"], out id2)
                            || id1 < 1 || id2 < 1 || id1 > Industries.Length || id2 > Industries.Length)
                            return Error(40102, "invalid industry id");
                        _industry = new[] { (string)json["industry_id1"], (string)json["industry_id2"] };
                        return Ok;
                    case "/cgi-bin/template/get_industry":
                        if (_industry == null) return Error(46001, "industry not set");
                        return new JObject { ["primary_industry"] = IndustryJson(_industry[0]), ["secondary_industry"] = IndustryJson(_industry[1]) }.ToString(Formatting.None);
                    case "/cgi-bin/template/api_add_template":
                        JObject lib;
                        if (!_library.TryGetValue((string)json["template_id_short"] ?? "", out lib)) return Error(40037, "invalid template_id");
                        if (_industry == null) return Error(46001, "industry not set");
                        var t = new JObject
                        {
                            ["template_id"] = NewId(43),
                            ["title"] = lib["title"],
                            ["primary_industry"] = Industries[int.Parse(_industry[0]) - 1][0],
                            ["deputy_industry"] = Industries[int.Parse(_industry[0]) - 1][1],
                            ["content"] = lib["content"]
                        };
                        _templates.Add(t);
                        return new JObject { ["errcode"] = 0, ["errmsg"] = "ok", ["template_id"] = t["template_id"] }.ToString(Formatting.None);
                    case "/cgi-bin/template/get_all_private_template":
                        return new JObject { ["template_list"] = new JArray(_templates) }.ToString(Formatting.None);
                    case "/cgi-bin/message/template/send":
                        if (!_templates.Any(x => (string)x["template_id"] == (string)json["template_id"])) return Error(40037, "invalid template_id");
                        if (!_followers.ContainsKey((string)json["touser"] ?? "")) return Error(43004, "require subscribe");
                        SentMessages.Add(json);
                        return new JObject { ["errcode"] = 0, ["errmsg"] = "ok", ["msgid"] = ++_msgid }.ToString(Formatting.None);
                }
            }
            status = 404;
            return Error(-1, "no such api");
        }

        private static JObject IndustryJson(string id)
        {
            var i = Industries[int.Parse(id) - 1];
            return new JObject { ["first_class"] = i[0], ["second_class"] = i[1] };
        }

        // Exchanges a code from IssueCode: OAuth gives a page access token, jscode2session a session key.
        private string Login(System.Collections.Specialized.NameValueCollection q, bool miniProgram)
        {
            string[] user;
            if (q["grant_type"] != "authorization_code") return Error(40002, "invalid grant_type");
            if (q["appid"] != AppId) return Error(40013, "invalid appid");
            if (q["secret"] != AppSecret) return Error(40125, "invalid appsecret");
            var code = q[miniProgram ? "js_code" : "code"];
            // Codes never expire here, unlike WeChat, where an unused code lapses after five
            // minutes; as in WeChat, each code works only once, since it is removed on use.
            if (code == null || !_codes.TryGetValue(code, out user)) return Error(40029, "invalid code");
            _codes.Remove(code);
            if (miniProgram)
                return new JObject { ["openid"] = user[0], ["session_key"] = Convert.ToBase64String(Guid.NewGuid().ToByteArray()) }.ToString(Formatting.None);
            var refresh = NewId(64);
            _refresh[refresh] = user;
            return UserToken(refresh, user);
        }

        private static string UserToken(string refresh, string[] user)
        {
            return new JObject
            {
                ["access_token"] = NewId(64), ["expires_in"] = 7200, ["refresh_token"] = refresh,
                ["openid"] = user[0], ["scope"] = user[1]
            }.ToString(Formatting.None);
        }
    }
}
