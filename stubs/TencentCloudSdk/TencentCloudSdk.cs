// Stands in for the Tencent Cloud SDK (TencentCloudSDK: Common, Common.Profile, Sms.V20190711; not
// served by any registry): only the members NoteLib calls. SendSmsSync posts the request as JSON to
// HttpProfile.Endpoint (https:// unless the endpoint holds a scheme) with the TC3-HMAC-SHA256
// Authorization header, and reads the {"Response":{...}} answer.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TencentCloud.Common;
using TencentCloud.Common.Profile;
using TencentCloud.Sms.V20190711.Models;

namespace TencentCloud.Common
{
    /// <summary>
    /// Sends the SMS calls of SmsClient over HTTP. AbstractClient takes the service name from the
    /// first label of the endpoint, and InternalRequest turns the request model into JSON and signs
    /// it with TC3-HMAC-SHA256 through a key chain of date, service and "tc3_request". It posts the
    /// JSON to HttpProfile.Endpoint with the X-TC headers and maps the "Response" object to the
    /// response type, raising TencentCloudSDKException on transport errors, a missing Response or
    /// an Error answer.
    /// </summary>
    public class Credential
    {
        public string SecretId { get; set; }
        public string SecretKey { get; set; }
    }

    public class TencentCloudSDKException : Exception
    {
        public TencentCloudSDKException(string message) : base(message) { }
    }

    public abstract class AbstractModel { }

    public abstract class AbstractClient
    {
        private readonly Credential _credential;
        private readonly string _region;
        private readonly ClientProfile _profile;
        private readonly string _service, _version;

        protected AbstractClient(string endpoint, string version, Credential credential, string region, ClientProfile profile)
        {
            _credential = credential;
            _region = region;
            _profile = profile ?? new ClientProfile();
            _service = endpoint.Split('.')[0];
            _version = version;
            if (string.IsNullOrEmpty(_profile.HttpProfile.Endpoint)) _profile.HttpProfile.Endpoint = endpoint;
        }

        /// <summary>Posts the request as JSON and returns the "Response" object of the answer.</summary>
        protected T InternalRequest<T>(AbstractModel request, string action)
        {
            var hp = _profile.HttpProfile;
            string endpoint = hp.Endpoint.Contains("://") ? hp.Endpoint : "https://" + hp.Endpoint;
            var uri = new Uri(endpoint.EndsWith("/") ? endpoint : endpoint + "/");
            string payload = JsonConvert.SerializeObject(request, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            long timestamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            const string contentType = "application/json; charset=utf-8";

            var http = (HttpWebRequest)WebRequest.Create(uri);
            http.Method = "POST";
            http.ContentType = contentType;
            http.Timeout = hp.Timeout * 1000;
            if (!string.IsNullOrEmpty(hp.WebProxy)) http.Proxy = new WebProxy(hp.WebProxy);
            http.Headers["X-TC-Action"] = action;
            http.Headers["X-TC-Version"] = _version;
            http.Headers["X-TC-Timestamp"] = timestamp.ToString();
            if (!string.IsNullOrEmpty(_region)) http.Headers["X-TC-Region"] = _region;
            http.Headers["Authorization"] = Tc3Authorization(_credential, _service, uri.Authority, contentType, payload, timestamp);
            byte[] body = Encoding.UTF8.GetBytes(payload);
            http.ContentLength = body.Length;

            string answer;
            try
            {
                using (var s = http.GetRequestStream()) s.Write(body, 0, body.Length);
                using (var resp = (HttpWebResponse)http.GetResponse())
                using (var reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                    answer = reader.ReadToEnd();
            }
            catch (WebException ex)
            {
                throw new TencentCloudSDKException(ex.Message);
            }
            var response = JObject.Parse(answer)["Response"] as JObject;
            if (response == null) throw new TencentCloudSDKException("no Response in answer: " + answer);
            if (response["Error"] != null)
                throw new TencentCloudSDKException("code:" + response["Error"]["Code"] + " message:" + response["Error"]["Message"]);
            return response.ToObject<T>();
        }

        /// <summary>TC3-HMAC-SHA256 over the POST canonical request with content-type and host signed.</summary>
        internal static string Tc3Authorization(Credential c, string service, string host, string contentType, string payload, long timestamp)
        {
            string date = new DateTime(1970, 1, 1).AddSeconds(timestamp).ToString("yyyy-MM-dd");
            string canonical = "POST\n/\n\ncontent-type:" + contentType + "\nhost:" + host + "\n\ncontent-type;host\n" + Sha256Hex(payload);
            string scope = date + "/" + service + "/tc3_request";
            string toSign = "TC3-HMAC-SHA256\n" + timestamp + "\n" + scope + "\n" + Sha256Hex(canonical);
            byte[] k = Hmac(Encoding.UTF8.GetBytes("TC3" + c.SecretKey), date);
            k = Hmac(k, service);
            k = Hmac(k, "tc3_request");
            string signature = BitConverter.ToString(Hmac(k, toSign)).Replace("-", "").ToLower();
            return "TC3-HMAC-SHA256 Credential=" + c.SecretId + "/" + scope + ", SignedHeaders=content-type;host, Signature=" + signature;
        }

        private static byte[] Hmac(byte[] key, string msg)
        {
            using (var h = new HMACSHA256(key)) return h.ComputeHash(Encoding.UTF8.GetBytes(msg));
        }

        private static string Sha256Hex(string s)
        {
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(s))).Replace("-", "").ToLower();
        }
    }
}

namespace TencentCloud.Common.Profile
{
    public class HttpProfile
    {
        public string ReqMethod { get; set; } = "POST";
        public string Endpoint { get; set; }
        /// <summary>Seconds.</summary>
        public int Timeout { get; set; } = 60;
        public string WebProxy { get; set; }
    }

    public class ClientProfile
    {
        public const string SIGN_TC3SHA256 = "TC3-HMAC-SHA256";
        /// <summary>
        /// Nothing in this stub reads SignMethod or ReqMethod: it always posts and always signs
        /// with TC3-HMAC-SHA256, whereas the SDK uses both settings to pick the request method and
        /// the signing method.
        /// </summary>
        public string SignMethod { get; set; } = SIGN_TC3SHA256;
        public HttpProfile HttpProfile { get; set; } = new HttpProfile();
    }
}

namespace TencentCloud.Sms.V20190711.Models
{
    public class SendSmsRequest : AbstractModel
    {
        public string[] PhoneNumberSet { get; set; }
        public string TemplateID { get; set; }
        public string SmsSdkAppid { get; set; }
        public string Sign { get; set; }
        public string[] TemplateParamSet { get; set; }
        public string ExtendCode { get; set; }
        public string SessionContext { get; set; }
        public string SenderId { get; set; }
    }

    public class SendStatus
    {
        public string SerialNo { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }
    }

    public class SendSmsResponse : AbstractModel
    {
        public SendStatus[] SendStatusSet { get; set; }
        public string RequestId { get; set; }
    }
}

namespace TencentCloud.Sms.V20190711
{
    public class SmsClient : AbstractClient
    {
        public SmsClient(Credential credential, string region, ClientProfile profile)
            : base("sms.tencentcloudapi.com", "2019-07-11", credential, region, profile) { }

        public SendSmsResponse SendSmsSync(SendSmsRequest req)
        {
            return InternalRequest<SendSmsResponse>(req, "SendSms");
        }
    }
}
