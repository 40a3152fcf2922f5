/*
 * Sends HTTP POST and GET requests and returns the response body as a UTF-8 string, reporting
 * failure through an out message instead of throwing. On any caught exception, either request
 * method returns an empty string and puts the exception text in Msg, so an empty result can mean
 * failure or an empty body. For https URLs both methods install a certificate callback on the
 * static ServicePointManager, which applies to the whole process. MakeSign builds the request
 * signature used by CrmUtil and ErpUtil by hashing the JSON, wrapped in the secret, with GetMD5.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ICrmLib.Utils
{
    class BaseUtil
    {
        /// <summary>
        /// 发生POST请求
        /// </summary>
        /// <param name="POSTURL"></param>
        /// <param name="PostData"></param>
        /// <param name="Msg"></param>
        /// <param name="contentypestr"></param>
        /// <returns></returns>
        public string RequestPostData(string POSTURL, string PostData, out string Msg,
            string contentypestr = "application/x-www-form-urlencoded")
        {
            Msg = string.Empty;
            string returnStr = string.Empty;
            try
            {
                // ServicePointManager settings are static, so allowing TLS 1.0 to 1.2 here changes
                // the protocol set for every connection the process opens afterwards.
                if (POSTURL.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(POSTURL);
                request.Method = "POST";
                UTF8Encoding encoding = new UTF8Encoding();
                // ContentLength must be the UTF-8 byte count, not the character count: each
                // Chinese character takes three bytes, so "会员" is 6 bytes.
                byte[] postData = encoding.GetBytes(PostData);
                request.ContentType = contentypestr;
                request.ContentLength = postData.Length;
                // Timeout is in milliseconds: 20 seconds here against 10 seconds in the GET
                // method.
                request.Timeout = 20 * 1000;

                using (Stream myRequestStream = request.GetRequestStream())
                {
                    myRequestStream.Write(postData, 0, postData.Length);
                }

                // GetResponse throws a WebException for non-success status codes as well as for
                // network failures, and both end in the catch with an empty result.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                // The body is decoded as UTF-8 whatever charset the server declares.
                Encoding enc = Encoding.GetEncoding("UTF-8");
                using (StreamReader myStreamReader = new StreamReader(response.GetResponseStream(), enc))
                {
                    returnStr = myStreamReader.ReadToEnd();
                    myStreamReader.Close();
                }
                response.Close();
            }
            catch (Exception ex)
            {
                Msg = ex.Message;
                returnStr = string.Empty;
            }
            return returnStr;
        }

        /// <summary>
        /// 发送GET请求
        /// </summary>
        /// <param name="POSTURL"></param>
        /// <param name="UrlParamData"></param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        public static string RequestGetData(string POSTURL, string UrlParamData, out string Msg)
        {
            Msg = string.Empty;
            string returnStr = string.Empty;
            try
            {
                POSTURL += (POSTURL.IndexOf("?") > 0 ? UrlParamData : "?" + UrlParamData);
                if (POSTURL.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    // Unlike the POST path, the allowed TLS protocol set is left as currently
                    // configured.
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(POSTURL);
                request.Method = "GET";
                UTF8Encoding encoding = new UTF8Encoding();
                request.ContentType = "application/x-www-form-urlencoded";
                request.Timeout = 10000;
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Encoding enc = Encoding.GetEncoding("UTF-8");
                using (StreamReader myStreamReader = new StreamReader(response.GetResponseStream(), enc))
                {
                    returnStr = myStreamReader.ReadToEnd();
                    myStreamReader.Close();
                }
                response.Close();
            }
            catch (Exception ex)
            {
                Msg = ex.Message;
                returnStr = string.Empty;
            }
            return returnStr;
        }

        /// <summary>
        /// Accepts a server certificate only when the platform reported no chain, name or
        /// availability errors.
        /// </summary>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// input:先对json串字符串前后拼接key
        /// </summary>
        /// <param name="paramJsonStr"></param>
        /// <param name="appsecret"></param>
        /// <returns></returns>
        public static string MakeSign(string paramJsonStr, string appsecret)
        {
            string sign = string.Empty;
            // An empty JSON string or an empty secret yields an empty signature rather than an
            // exception.
            if (string.IsNullOrEmpty(paramJsonStr) || string.IsNullOrEmpty(appsecret))
            {
                return sign;
            }
            StringBuilder prestr = new StringBuilder();
            prestr.Append(appsecret);
            prestr.Append(paramJsonStr);
            prestr.Append(appsecret);
            // The hashed text is secret, then JSON, then secret again, so secret "k" with JSON
            // "{}" hashes "k{}k".
            sign = GetMD5(prestr.ToString(), "UTF-8");
            return sign;
        }

        /// <summary>
        /// 计算MD5
        /// </summary>
        /// <param name="s"></param>
        /// <param name="_input_charset"></param>
        /// <returns></returns>
        public static string GetMD5(string s, string _input_charset)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] t = md5.ComputeHash(Encoding.GetEncoding(_input_charset).GetBytes(s));
            StringBuilder sb = new StringBuilder(32);
            for (int i = 0; i < t.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, padded so 0x0A gives "0a", and the
                // 16-byte MD5 therefore yields 32 characters.
                sb.Append(t[i].ToString("x").PadLeft(2, '0'));
            }
            return sb.ToString();
        }


    }
}
