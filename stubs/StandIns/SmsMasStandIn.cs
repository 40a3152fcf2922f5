// Stands in for the China Mobile cloud MAS SMS HTTP interface (body = Base64 of a JSON document):
// normal send {ecName, apId, secretKey, mobiles, content, sign, addSerial, mAC} and template send
// {..., templateId, params} with mAC = MD5 of the fields in the interface's order; answers
// {rspcod, msgGroup, success}. Used by NoteLib's YMAS (normal) and YUNMAS (template).
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class SmsMasStandIn : StandInServer
    {
        /// <summary>ecName + "/" + apId -> secretKey; while empty, any account is taken.</summary>
        public readonly Dictionary<string, string> Accounts = new Dictionary<string, string>();
        /// <summary>One entry per accepted send: msgGroup, ecName, apId, mobiles, content or templateId + params, sign, addSerial.</summary>
        public readonly List<Dictionary<string, string>> Received = new List<Dictionary<string, string>>();
        private int _seq;

        protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
        {
            var req = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(body.Trim())));
            string S(string k) { return req[k] == null ? "" : req[k].Type == JTokenType.String ? (string)req[k] : req[k].ToString(Formatting.None); }
            bool template = req["templateId"] != null;
            string mac = template
                ? S("ecName") + S("apId") + S("secretKey") + S("templateId") + S("mobiles") + S("params") + S("sign") + S("addSerial")
                : S("ecName") + S("apId") + S("secretKey") + S("mobiles") + S("content") + S("sign") + S("addSerial");
            string secret, rspcod = "success";
            if (Accounts.Count > 0 && (!Accounts.TryGetValue(S("ecName") + "/" + S("apId"), out secret) || secret != S("secretKey"))) rspcod = "InvalidUsrOrPwd";
            else if (Md5(mac) != S("mAC").ToLower()) rspcod = "IllegalMac";
            else if (S("sign") == "") rspcod = "IllegalSignId";
            else if (S("mobiles") == "" || (!template && S("content") == "")) rspcod = "InvalidMessage";
            if (rspcod != "success")
                return JsonConvert.SerializeObject(new { rspcod, msgGroup = "", success = false });
            lock (Received)
            {
                string msgGroup = DateTime.Now.ToString("MMddHHmmss") + (++_seq).ToString("D6");
                Received.Add(new Dictionary<string, string> {
                    { "msgGroup", msgGroup }, { "ecName", S("ecName") }, { "apId", S("apId") }, { "mobiles", S("mobiles") },
                    { "content", S("content") }, { "templateId", S("templateId") }, { "params", S("params") }, { "sign", S("sign") }, { "addSerial", S("addSerial") } });
                return JsonConvert.SerializeObject(new { rspcod, msgGroup, success = true });
            }
        }

        /// <summary>Lower-case hex MD5 of the UTF-8 text; the other SMS stand-ins use it too.</summary>
        internal static string Md5(string s)
        {
            using (var md5 = MD5.Create()) return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(s))).Replace("-", "").ToLower();
        }
    }
}
