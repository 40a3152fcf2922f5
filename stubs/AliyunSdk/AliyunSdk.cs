// Stands in for the Aliyun OpenAPI core SDK (aliyun-net-sdk-core, not served by any registry):
// only the members NoteLib calls. A CommonRequest goes out as an RPC call signed with
// HMAC-SHA1 (SignatureVersion 1.0) to http://<Domain>/ (or to Domain as given when it holds a scheme).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Aliyun.Acs.Core.Exceptions;
using Aliyun.Acs.Core.Http;
using Aliyun.Acs.Core.Profile;
using Newtonsoft.Json.Linq;

namespace Aliyun.Acs.Core.Http
{
    /// <summary>
    /// This stub has only GET and POST, while the SDK's MethodType also has PUT, DELETE, HEAD and
    /// OPTIONS.
    /// </summary>
    public enum MethodType { GET, POST }
}

namespace Aliyun.Acs.Core.Exceptions
{
    /// <summary>
    /// Here the code and text go only into Message, while the SDK's exception exposes ErrorCode and
    /// ErrorMessage as properties.
    /// </summary>
    public class ClientException : Exception
    {
        public ClientException(string errorCode, string errorMessage) : base(errorCode + " : " + errorMessage) { }
    }

    public class ServerException : ClientException
    {
        public ServerException(string errorCode, string errorMessage) : base(errorCode, errorMessage) { }
    }
}

namespace Aliyun.Acs.Core.Profile
{
    public interface IClientProfile
    {
        string GetRegionId();
        string AccessKeyId { get; }
        string AccessKeySecret { get; }
    }

    public class DefaultProfile : IClientProfile
    {
        private readonly string _regionId;
        private DefaultProfile(string regionId, string accessKeyId, string secret)
        {
            _regionId = regionId;
            AccessKeyId = accessKeyId;
            AccessKeySecret = secret;
        }
        public string AccessKeyId { get; private set; }
        public string AccessKeySecret { get; private set; }
        public string GetRegionId() { return _regionId; }

        public static DefaultProfile GetProfile(string regionId, string accessKeyId, string secret)
        {
            return new DefaultProfile(regionId, accessKeyId, secret);
        }
    }
}

namespace Aliyun.Acs.Core
{
    public class CommonRequest
    {
        internal readonly Dictionary<string, string> QueryParameters = new Dictionary<string, string>();
        public MethodType Method { get; set; } = MethodType.GET;
        public string Domain { get; set; }
        public string Version { get; set; }
        public string Action { get; set; }

        public void AddQueryParameters(string name, string value)
        {
            QueryParameters[name] = value;
        }
    }

    public class CommonResponse
    {
        /// <summary>
        /// Only Data is kept here, while the SDK's CommonResponse also carries HttpStatus and the
        /// raw HttpResponse.
        /// </summary>
        public string Data { get; set; }
    }

    public class DefaultAcsClient
    {
        private readonly IClientProfile _profile;
        public DefaultAcsClient(IClientProfile profile) { _profile = profile; }

        public CommonResponse GetCommonResponse(CommonRequest request)
        {
            var p = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (var kv in request.QueryParameters)
                if (kv.Value != null) p[kv.Key] = kv.Value;
            p["Action"] = request.Action;
            p["Version"] = request.Version;
            p["RegionId"] = _profile.GetRegionId();
            p["AccessKeyId"] = _profile.AccessKeyId;
            p["Format"] = "JSON";
            p["SignatureMethod"] = "HMAC-SHA1";
            p["SignatureVersion"] = "1.0";
            p["SignatureNonce"] = Guid.NewGuid().ToString();
            p["Timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
            string method = request.Method.ToString();
            p["Signature"] = Sign(method, p, _profile.AccessKeySecret);
            string query = string.Join("&", p.Select(kv => PercentEncode(kv.Key) + "=" + PercentEncode(kv.Value)));
            string domain = request.Domain ?? "";
            string baseUrl = domain.Contains("://") ? domain : "http://" + domain;
            if (!baseUrl.EndsWith("/")) baseUrl += "/";

            HttpWebRequest http;
            int status;
            string data;
            try
            {
                http = (HttpWebRequest)WebRequest.Create(baseUrl + "?" + query);
                http.Method = method;
                if (request.Method == MethodType.POST)
                {
                    http.ContentType = "application/x-www-form-urlencoded";
                    http.ContentLength = 0;
                }
                HttpWebResponse resp;
                try { resp = (HttpWebResponse)http.GetResponse(); }
                catch (WebException ex) when (ex.Response != null) { resp = (HttpWebResponse)ex.Response; }
                using (resp)
                using (var reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                {
                    status = (int)resp.StatusCode;
                    data = reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                throw new ClientException("SDK.ServerUnreachable", "Server unreachable: " + ex.Message);
            }
            if (status >= 200 && status < 300)
                return new CommonResponse { Data = data };

            string code = "SDK.UnknownServerError", message = data;
            try
            {
                var j = JObject.Parse(data);
                code = (string)j["Code"] ?? code;
                message = (string)j["Message"] ?? message;
            }
            catch (Exception) { }
            if (status >= 500) throw new ServerException(code, message);
            throw new ClientException(code, message);
        }

        /// <summary>RPC signature: Base64(HMAC-SHA1(secret + "&amp;", METHOD&amp;%2F&amp;encode(canonical query))).</summary>
        internal static string Sign(string method, IDictionary<string, string> p, string secret)
        {
            string canonical = string.Join("&", p.Where(kv => kv.Key != "Signature").OrderBy(kv => kv.Key, StringComparer.Ordinal)
                .Select(kv => PercentEncode(kv.Key) + "=" + PercentEncode(kv.Value)));
            string toSign = method + "&" + PercentEncode("/") + "&" + PercentEncode(canonical);
            using (var h = new HMACSHA1(Encoding.UTF8.GetBytes(secret + "&")))
                return Convert.ToBase64String(h.ComputeHash(Encoding.UTF8.GetBytes(toSign)));
        }

        internal static string PercentEncode(string value)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value ?? ""))
            {
                char c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~')
                    sb.Append(c);
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
