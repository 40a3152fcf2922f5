// Stand-in for the electronic stamp server behind BravaLia's EchossManager (the 电子印章 row of
// App_Data/settings.sql: APPURL the address, APPSECRET and ADDITIONAL's appId the credential). The
// operation the program calls: GET <url>/fcm/gateway/token/<token> with the header
// Authorization: Base64("appId:secret"), answered {resCd, resMsg, result:{merchant, stamp}}, resCd "0000"
// for a token the stamp server issued and not yet used. A merchant's stamp pressed on a phone is a plain
// POST /press?merchant=..&stamp=.. that answers {"token":..}; each token is good for one check.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace StandIns
{
    public class EStampStandIn : StandInServer
    {
        public string AppId = "dzyzapp", Secret = "dzyzsecret";

        private readonly Dictionary<string, object> _tokens = new Dictionary<string, object>();

        protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
        {
            string path = request.Url.AbsolutePath;
            lock (_tokens)
            {
                if (path == "/press")
                {
                    string token = Guid.NewGuid().ToString("N");
                    _tokens[token] = new { merchant = request.QueryString["merchant"], stamp = request.QueryString["stamp"] };
                    return JsonConvert.SerializeObject(new { token });
                }
                if (!path.StartsWith("/fcm/gateway/token/")) { status = 404; return "unknown path"; }
                if (request.Headers["Authorization"] != Convert.ToBase64String(Encoding.UTF8.GetBytes(AppId + ":" + Secret)))
                    return JsonConvert.SerializeObject(new { resCd = "4010", resMsg = "认证失败" });
                string t = path.Substring("/fcm/gateway/token/".Length);
                if (!_tokens.TryGetValue(t, out var info)) return JsonConvert.SerializeObject(new { resCd = "2001", resMsg = "印章Token无效或已使用" });
                _tokens.Remove(t);
                return JsonConvert.SerializeObject(new { resCd = "0000", resMsg = "成功", result = info });
            }
        }
    }
}
