/*
 * Sends HTTP requests with HttpWebRequest and returns each response body as a string.
 * GetRequestData issues a GET and turns any exception into the string "-1", while the four POST
 * methods let exceptions reach the caller. Every method chooses the Content-Type from the type
 * argument: "json", "xml", or anything else as form-urlencoded. The POST methods encode the body
 * as UTF-8 and differ only in the JSON charset, in extra JSON headers, and in HTTPS setup that
 * changes process-wide ServicePointManager settings used by all later requests.
 */
using System;
using System.Text;
using System.Web;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace ParkLib
{
    /// <summary>
    /// All members are static and the class has no fields, so calls share no state beyond the
    /// ServicePointManager settings assigned by the HTTPS-aware methods.
    /// </summary>
    public class ParkBaseRequest
    {
        #region get请求
        /// <summary>
        /// Performs a GET on Url and decodes the body as gb2312 when type is "xml" and as UTF-8
        /// otherwise. A failure, including a non-success status that makes GetResponse throw, is
        /// reported as the return value "-1", so callers check for that string instead of catching.
        /// </summary>
        public static string GetRequestData(string Url, string type)
        {
            string sERR = "";
            try
            {
                string strReturn = "";

                System.IO.StreamReader dataStream = null;
                //创建请求
                HttpWebRequest webHttpRequest = (HttpWebRequest)WebRequest.Create(Url);
                // A null Proxy sends the request straight to the host, bypassing any system or
                // configured proxy.
                webHttpRequest.Proxy = null;
                // KeepAlive false asks for the connection to be closed after this one request
                // instead of being kept for reuse.
                webHttpRequest.KeepAlive = false;
                webHttpRequest.Method = "GET";
                // No body is sent on this GET, so type only sets the declared Content-Type and
                // picks the decoding charset below.
                if (type == "json")
                {
                    webHttpRequest.ContentType = "application/json;charset=UTF-8";
                }
                else if (type == "xml")
                {
                    webHttpRequest.ContentType = "text/xml;charset=gb2312";
                }
                else
                {
                    webHttpRequest.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
                }
                //响应
                HttpWebResponse webHttpResponse = (HttpWebResponse)webHttpRequest.GetResponse();
                Stream responseStream = webHttpResponse.GetResponseStream();
                //返回值信
                if (type == "xml")
                {
                    // Assumes the server answers xml requests in gb2312; reading such text as
                    // UTF-8 would garble non-ASCII characters.
                    dataStream = new System.IO.StreamReader(responseStream, Encoding.GetEncoding("gb2312"));
                }
                else
                {
                    dataStream = new System.IO.StreamReader(responseStream, Encoding.GetEncoding("UTF-8"));
                }
                strReturn = dataStream.ReadToEnd();
                // Both objects were used above, so the null checks below always pass here; the
                // steps only release the reader, stream, response and request.
                dataStream.Close();
                responseStream.Close();
                if (webHttpResponse != null)
                {
                    webHttpResponse.Close();
                }
                if (webHttpRequest != null)
                {
                    webHttpRequest.Abort();
                }
                return strReturn; //返回查询结果
            }
            catch (Exception ex)
            {
                sERR = ex.Message;
                // Errors from a malformed Url, the network, the HTTP status or decoding all end up
                // here.
                return "-1";
            }
        }
        #endregion

        #region http post请求
        /// <summary>
        /// post请求
        /// </summary>
        /// <param name="Url">请求地址</param>
        /// <param name="postDataStr">请求参数</param>
        /// <param name="type">请求方式 json、xml 、param</param>
        /// <returns>请求返回信息</returns>
        public static string HttpPost(string Url, string postDataStr, string type)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = "POST";

            if (type == "json")
            {
                request.ContentType = "application/json";
            }
            else if (type == "xml")
            {
                request.ContentType = "text/xml";
            }
            else
            {
                request.ContentType = "application/x-www-form-urlencoded";
            }
            // ContentLength must be the byte count, not the character count: "价格" is 2 characters
            // but 6 UTF-8 bytes, and a mismatch makes the request fail.
            byte[] bs = Encoding.UTF8.GetBytes(postDataStr);
            request.ContentLength = bs.Length;

            // The body has to be written before GetResponse, which sends the request and waits; a
            // non-success status makes GetResponse throw a WebException that this method does not
            // catch.
            request.GetRequestStream().Write(bs, 0, bs.Length);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            // Takes the response's ContentEncoding value as the charset name and falls back to
            // UTF-8 when it is null or empty.
            string encoding = response.ContentEncoding;
            if (encoding == null || encoding.Length < 1)
            {
                encoding = "UTF-8"; //默认编码  
            }
            StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(encoding));

            string retString = reader.ReadToEnd();
            response.Close(); // frees the connection; left open, later calls to the same host wait for it
            return retString;
        }

        /// <summary>
        /// post请求
        /// </summary>
        /// <param name="Url">请求地址</param>
        /// <param name="postDataStr">请求参数</param>
        /// <param name="type">请求方式 json、xml 、param</param>
        /// <returns>请求返回信息</returns>
        public static string HttpPost_UTF8(string Url, string postDataStr, string type)
        {
            // Follows the same steps as HttpPost; the only difference is that the JSON
            // Content-Type names UTF-8, the charset the body bytes are encoded in below.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = "POST";

            if (type == "json")
            {
                request.ContentType = "application/json;charset=UTF-8";
            }
            else if (type == "xml")
            {
                request.ContentType = "text/xml";
            }
            else
            {
                request.ContentType = "application/x-www-form-urlencoded";
            }
            byte[] bs = Encoding.UTF8.GetBytes(postDataStr);
            request.ContentLength = bs.Length;

            request.GetRequestStream().Write(bs, 0, bs.Length);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            string encoding = response.ContentEncoding;
            if (encoding == null || encoding.Length < 1)
            {
                encoding = "UTF-8"; //默认编码  
            }
            StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(encoding));

            string retString = reader.ReadToEnd();
            response.Close(); // frees the connection; left open, later calls to the same host wait for it
            return retString;
        }

        /// <summary>
        /// Accepts a server certificate only when the TLS checks report no policy errors, so a name
        /// mismatch, an untrusted chain or a missing certificate ends the connection.
        /// </summary>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// post请求
        /// </summary>
        /// <param name="Url">请求地址</param>
        /// <param name="postDataStr">请求参数</param>
        /// <param name="type">请求方式 json、xml 、param</param>
        /// <returns>请求返回信息</returns>
        public static string HttpPost_KETUO(string Url, string postDataStr, string type)
        {
            // Follows the same flow as HttpPost_UTF8, with HTTPS setup for https URLs and two
            // extra headers on JSON requests.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                // ServicePointManager settings are static, so these assignments affect every
                // HttpWebRequest created later in the process, not just this one; http URLs skip
                // this block and leave the settings unchanged.
                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                //支持的版本为11  
                request.ProtocolVersion = HttpVersion.Version11;

                // Allows TLS 1.0, 1.1 and 1.2 together, and the handshake uses a version that both
                // client and server support.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }

            request.Method = "POST";
            if (type == "json")
            {
                request.ContentType = "application/json;charset=UTF-8";
                // These headers go out only for json; xml and form requests are sent without them.
                request.Headers.Add("version", "1.0.0");
                request.Headers.Add("accept-language", "zh-CN");
            }
            else if (type == "xml")
            {
                request.ContentType = "text/xml";
            }
            else
            {
                request.ContentType = "application/x-www-form-urlencoded";
            }
            byte[] bs = Encoding.UTF8.GetBytes(postDataStr);
            request.ContentLength = bs.Length;
            request.GetRequestStream().Write(bs, 0, bs.Length);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            string encoding = response.ContentEncoding;
            if (encoding == null || encoding.Length < 1)
            {
                encoding = "UTF-8"; //默认编码  
            }
            StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(encoding));

            string retString = reader.ReadToEnd();
            response.Close(); // frees the connection; left open, later calls to the same host wait for it
            return retString;
        }

		
		/// <summary>
		/// Builds the same request as HttpPost_KETUO, with the same HTTPS setup, Content-Type
		/// choice and JSON headers, and reads the reply the same way.
		/// </summary>
		public static string HttpPost_HTTPS(string Url, string postDataStr, string type)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                //支持的版本为11  
                request.ProtocolVersion = HttpVersion.Version11;

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            request.Method = "POST";

            if (type == "json")
            {
                request.ContentType = "application/json;charset=UTF-8";
                request.Headers.Add("version", "1.0.0");
                request.Headers.Add("accept-language", "zh-CN");
            }
            else if (type == "xml")
            {
                request.ContentType = "text/xml";
            }
            else
            {
                request.ContentType = "application/x-www-form-urlencoded";
            }
            // The byte array is what is sent, so the length set next matches the encoded body
            // rather than postDataStr.Length.
            byte[] bs = Encoding.UTF8.GetBytes(postDataStr);
            request.ContentLength = bs.Length;

            request.GetRequestStream().Write(bs, 0, bs.Length);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            string encoding = response.ContentEncoding;
            if (encoding == null || encoding.Length < 1)
            {
                encoding = "UTF-8"; //默认编码  
            }
            // The reader's charset comes from ContentEncoding, or from the UTF-8 default when the
            // header is empty.
            StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(encoding));

            string retString = reader.ReadToEnd();
            response.Close(); // frees the connection; left open, later calls to the same host wait for it
            return retString;
        }
		
        #endregion

    }
}
