// Stands in for the 梦网 (MWPT) SMS HTTP JSON gateway single send: body {userid, pwd, mobile,
// content (URL-encoded GBK), timestamp, ...}, pwd = lower MD5(userid + "00000000" + key + timestamp);
// answers {result, msgid, custid}, result 0 = accepted. Used by NoteLib's MWPTSEND.
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class SmsMwptStandIn : StandInServer
    {
        /// <summary>userid -> key; while empty, any account is taken.</summary>
        public readonly Dictionary<string, string> Accounts = new Dictionary<string, string>();
        /// <summary>One entry per accepted send: msgid, userid, mobile, content (decoded), custid.</summary>
        public readonly List<Dictionary<string, string>> Received = new List<Dictionary<string, string>>();
        private long _seq = 9000000000;

        protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
        {
            var req = JObject.Parse(body);
            string userid = (string)req["userid"], mobile = (string)req["mobile"], content = (string)req["content"], custid = (string)req["custid"];
            int result = 0;
            string key;
            if (string.IsNullOrEmpty(userid) || string.IsNullOrEmpty((string)req["pwd"])) result = -100001;
            else if (Accounts.Count > 0 && (!Accounts.TryGetValue(userid, out key)
                || SmsMasStandIn.Md5(userid + "00000000" + key + (string)req["timestamp"]) != (string)req["pwd"])) result = -100002;
            else if (string.IsNullOrEmpty(mobile) || !Regex.IsMatch(mobile, @"^1\d{10}(,1\d{10})*$")) result = -100014;
            else if (string.IsNullOrEmpty(content)) result = -100011;
            if (result != 0)
                return JsonConvert.SerializeObject(new { result, msgid = 0, custid });
            lock (Received)
            {
                long msgid = ++_seq;
                Received.Add(new Dictionary<string, string> {
                    { "msgid", msgid.ToString() }, { "userid", userid }, { "mobile", mobile },
                    { "content", HttpUtility.UrlDecode(content, Encoding.GetEncoding("GBK")) }, { "custid", custid } });
                return JsonConvert.SerializeObject(new { result, msgid, custid });
            }
        }
    }
}
