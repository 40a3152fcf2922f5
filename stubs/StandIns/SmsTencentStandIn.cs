// Stands in for the Tencent Cloud SMS API 2019-07-11 (sms.tencentcloudapi.com, action SendSms),
// checked against the TC3-HMAC-SHA256 Authorization header. Used by NoteLib's TencentCloud.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class SmsTencentStandIn : StandInServer
    {
        /// <summary>SecretId -> SecretKey; while empty, any key is taken and the signature is not checked.</summary>
        public readonly Dictionary<string, string> Accounts = new Dictionary<string, string>();
        /// <summary>One entry per number sent to: SerialNo, PhoneNumber, SmsSdkAppid, Sign, TemplateID, TemplateParamSet.</summary>
        public readonly List<Dictionary<string, string>> Received = new List<Dictionary<string, string>>();
        private int _seq;

        protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
        {
            string requestId = Guid.NewGuid().ToString();
            var m = Regex.Match(request.Headers["Authorization"] ?? "", @"^TC3-HMAC-SHA256 Credential=([^/]*)/([^/]*)/([^/]*)/tc3_request, SignedHeaders=content-type;host, Signature=(\w+)$");
            if (!m.Success) return Error("AuthFailure.SignatureFailure", "The provided credentials could not be validated.", requestId);
            if (Accounts.Count > 0)
            {
                string key;
                if (!Accounts.TryGetValue(m.Groups[1].Value, out key))
                    return Error("AuthFailure.SecretIdNotFound", "The SecretId is not found.", requestId);
                string date = m.Groups[2].Value, service = m.Groups[3].Value;
                string canonical = "POST\n/\n\ncontent-type:" + request.ContentType + "\nhost:" + request.Headers["Host"] + "\n\ncontent-type;host\n" + Sha256Hex(body);
                string toSign = "TC3-HMAC-SHA256\n" + request.Headers["X-TC-Timestamp"] + "\n" + date + "/" + service + "/tc3_request\n" + Sha256Hex(canonical);
                byte[] k = Hmac(Hmac(Hmac(Encoding.UTF8.GetBytes("TC3" + key), date), service), "tc3_request");
                if (BitConverter.ToString(Hmac(k, toSign)).Replace("-", "").ToLower() != m.Groups[4].Value)
                    return Error("AuthFailure.SignatureFailure", "The provided credentials could not be validated.", requestId);
            }
            if (request.Headers["X-TC-Action"] != "SendSms")
                return Error("InvalidAction", "The action is not supported.", requestId);
            var req = JObject.Parse(body);
            if (req["SmsSdkAppid"] == null || req["TemplateID"] == null || !(req["PhoneNumberSet"] is JArray phones) || phones.Count == 0)
                return Error("MissingParameter", "SmsSdkAppid, TemplateID and PhoneNumberSet are required.", requestId);
            var set = new List<object>();
            lock (Received)
            {
                foreach (string phone in phones.Select(p => (string)p))
                {
                    if (!Regex.IsMatch(phone ?? "", @"^\+\d{6,15}$"))
                    {
                        set.Add(new { SerialNo = "", PhoneNumber = phone, Fee = 0, SessionContext = (string)req["SessionContext"], Code = "InvalidParameterValue.IncorrectPhoneNumber", Message = "incorrect phone number" });
                        continue;
                    }
                    string serial = "2019:" + (++_seq);
                    Received.Add(new Dictionary<string, string> {
                        { "SerialNo", serial }, { "PhoneNumber", phone }, { "SmsSdkAppid", (string)req["SmsSdkAppid"] }, { "Sign", (string)req["Sign"] },
                        { "TemplateID", (string)req["TemplateID"] }, { "TemplateParamSet", req["TemplateParamSet"]?.ToString(Formatting.None) } });
                    // Fee is always 1 here, whereas the real service bills a long message as
                    // several.
                    set.Add(new { SerialNo = serial, PhoneNumber = phone, Fee = 1, SessionContext = (string)req["SessionContext"], Code = "Ok", Message = "send success" });
                }
            }
            return JsonConvert.SerializeObject(new { Response = new { SendStatusSet = set, RequestId = requestId } });
        }

        private static string Error(string code, string message, string requestId)
        {
            return JsonConvert.SerializeObject(new { Response = new { Error = new { Code = code, Message = message }, RequestId = requestId } });
        }

        private static byte[] Hmac(byte[] key, string msg)
        {
            using (var h = new HMACSHA256(key)) return h.ComputeHash(Encoding.UTF8.GetBytes(msg));
        }

        private static string Sha256Hex(string s)
        {
            using (var sha = SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(s))).Replace("-", "").ToLower();
        }
    }
}
