// Stands in for the 杰腾达 SMS HTTP gateway (URL-encoded form POST uid, password = upper MD5 of the key, mobile,
// content = Base64 of the UTF-8 text, encode, encodeType, extNumber, cid, schtime); answers the
// submit id, or a negative code (-2 empty parameter, -3 account refused, -6 too long). Used by
// NoteLib's JTDSMSSEND.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace StandIns
{
    public class SmsJtdStandIn : StandInServer
    {
        /// <summary>uid -> key; while empty, any account is taken.</summary>
        public readonly Dictionary<string, string> Accounts = new Dictionary<string, string>();
        /// <summary>One entry per number sent to: id, uid, mobile, content (decoded), extNumber, cid, schtime.</summary>
        public readonly List<Dictionary<string, string>> Received = new List<Dictionary<string, string>>();
        private long _seq = 100000;

        protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
        {
            contentType = "text/plain; charset=utf-8";
            // The body is an application/x-www-form-urlencoded form: the pairs are URL decoded, '+' giving a space.
            var f = body.Split('&').Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
            string Arg(string k) { string v; return f.TryGetValue(k, out v) ? v : ""; }
            if (Arg("uid") == "" || Arg("password") == "" || Arg("mobile") == "" || Arg("content") == "") return "-2";
            string key;
            if (Accounts.Count > 0 && (!Accounts.TryGetValue(Arg("uid"), out key) || SmsMasStandIn.Md5(key).ToUpper() != Arg("password"))) return "-3";
            string text;
            try { text = Encoding.UTF8.GetString(Convert.FromBase64String(Arg("content"))); }
            catch (FormatException) { return "-5"; }
            if (text.Length > 500) return "-6";
            lock (Received)
            {
                string id = (++_seq).ToString();
                foreach (var mobile in Arg("mobile").Split(','))
                    Received.Add(new Dictionary<string, string> {
                        { "id", id }, { "uid", Arg("uid") }, { "mobile", mobile }, { "content", text },
                        { "extNumber", Arg("extNumber") }, { "cid", Arg("cid") }, { "schtime", Arg("schtime") } });
                return id;
            }
        }
    }
}
