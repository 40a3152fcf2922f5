// Stands in for the Aliyun SMS OpenAPI (dysmsapi, RPC style): SendSms, SendBatchSms and
// QuerySendDetails, checked against the HMAC-SHA1 signature of the query. Used by NoteLib's ALY.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class SmsAliyunStandIn : StandInServer
    {
        /// <summary>AccessKeyId -> AccessKeySecret; while empty, any key is taken and the signature is not checked.</summary>
        public readonly Dictionary<string, string> Accounts = new Dictionary<string, string>();
        /// <summary>One entry per number sent to: BizId, PhoneNum, SignName, TemplateCode, TemplateParam, SendDate.</summary>
        public readonly List<Dictionary<string, string>> Received = new List<Dictionary<string, string>>();
        private int _seq;

        protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
        {
            var q = request.QueryString.AllKeys.Where(k => k != null).ToDictionary(k => k, k => request.QueryString[k]);
            string requestId = Guid.NewGuid().ToString().ToUpper();
            string Arg(string k) { string v; return q.TryGetValue(k, out v) ? v : null; }
            if (Accounts.Count > 0)
            {
                string secret;
                if (Arg("AccessKeyId") == null || !Accounts.TryGetValue(Arg("AccessKeyId"), out secret))
                { status = 404; return Error("InvalidAccessKeyId.NotFound", "Specified access key is not found.", requestId); }
                // Timestamp and SignatureNonce are only part of the signed text and are never
                // checked. Aliyun also rejects an expired Timestamp and a SignatureNonce that has
                // been used before.
                if (Sign(request.HttpMethod, q, secret) != Arg("Signature"))
                { status = 400; return Error("SignatureDoesNotMatch", "Specified signature is not matched with our calculation.", requestId); }
            }
            lock (Received)
            {
                switch (Arg("Action"))
                {
                    case "SendSms":
                    case "SendBatchSms":
                        bool batch = Arg("Action") == "SendBatchSms";
                        string phones = Arg(batch ? "PhoneNumberJson" : "PhoneNumbers");
                        if (string.IsNullOrEmpty(phones))
                        { status = 400; return Error("MissingPhoneNumbers", "PhoneNumbers is mandatory for this action.", requestId); }
                        // Both actions accept either a JSON array or a comma-separated list.
                        // Aliyun takes a comma-separated PhoneNumbers for SendSms and a JSON array
                        // PhoneNumberJson for SendBatchSms.
                        string[] list = phones.TrimStart().StartsWith("[") ? JArray.Parse(phones).Select(t => (string)t).ToArray() : phones.Split(',');
                        string bizId = (++_seq).ToString("D6") + "^0";
                        foreach (var phone in list)
                            Received.Add(new Dictionary<string, string> {
                                { "BizId", bizId }, { "PhoneNum", phone }, { "SignName", Arg(batch ? "SignNameJson" : "SignName") },
                                { "TemplateCode", Arg("TemplateCode") }, { "TemplateParam", Arg(batch ? "TemplateParamJson" : "TemplateParam") },
                                { "SendDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") } });
                        return JsonConvert.SerializeObject(new { Code = "OK", Message = "OK", BizId = bizId, RequestId = requestId });
                    case "QuerySendDetails":
                        string day = Arg("SendDate");
                        var found = Received.Where(r => r["PhoneNum"] == Arg("PhoneNumber")
                            && r["SendDate"].Replace("-", "").StartsWith(day ?? "")
                            && (Arg("BizId") == null || r["BizId"] == Arg("BizId"))).ToList();
                        int size = int.Parse(Arg("PageSize") ?? "10"), page = int.Parse(Arg("CurrentPage") ?? "1");
                        var details = found.Skip((page - 1) * size).Take(size).Select(r => new {
                            SendDate = r["SendDate"], SendStatus = 3, ReceiveDate = r["SendDate"], ErrCode = "DELIVERED",
                            TemplateCode = r["TemplateCode"], Content = "【" + r["SignName"] + "】" + r["TemplateParam"], PhoneNum = r["PhoneNum"] });
                        return JsonConvert.SerializeObject(new { Code = "OK", Message = "OK", RequestId = requestId, TotalCount = found.Count,
                            SmsSendDetailDTOs = new { SmsSendDetailDTO = details } });
                    default:
                        status = 404;
                        return Error("InvalidAction.NotFound", "Specified api is not found.", requestId);
                }
            }
        }

        private static string Error(string code, string message, string requestId)
        {
            return JsonConvert.SerializeObject(new { Code = code, Message = message, RequestId = requestId });
        }

        private static string Sign(string method, Dictionary<string, string> q, string secret)
        {
            string canonical = string.Join("&", q.Where(kv => kv.Key != "Signature").OrderBy(kv => kv.Key, StringComparer.Ordinal)
                .Select(kv => Encode(kv.Key) + "=" + Encode(kv.Value)));
            using (var h = new HMACSHA1(Encoding.UTF8.GetBytes(secret + "&")))
                return Convert.ToBase64String(h.ComputeHash(Encoding.UTF8.GetBytes(method + "&%2F&" + Encode(canonical))));
        }

        private static string Encode(string v)
        {
            return Uri.EscapeDataString(v ?? "").Replace("!", "%21").Replace("'", "%27").Replace("(", "%28").Replace(")", "%29").Replace("*", "%2A");
        }
    }
}
