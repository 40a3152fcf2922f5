/*
 * Provides the HTTP and hashing helpers that the CRM platform client relies on. An AsyncLocal slot
 * carries an auth id for each async flow, and reading it back gives "0" when it was never set.
 * RequestPostData and RequestGetData each send one synchronous HttpWebRequest and return the
 * response body read as UTF-8. Any exception is reported only through the Msg out parameter, and
 * the method then returns an empty string. MakeSign and GetMD5 produce the lowercase hex MD5 of
 * secret + payload + secret, while MD5Encrypt2 gives the uppercase hex MD5 of UTF-8 text.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Threading;
using BravaLia.Log.TelvoTix;
using System.Net.Security;

namespace BravaLia.Crm.AppServer
{
    public class BaseUtil
    {
        #region 异步增加webapi调用签名校验参数 m_authid
        /// <summary>
        /// The value flows with the async execution context into awaited continuations and started
        /// tasks, but not back to the caller. It must be set in the same flow before
        /// TelvotixApiBaseUrl is read.
        /// </summary>
        private static AsyncLocal<string> asyncLocal = new AsyncLocal<string>();

        /// <summary>
        /// 全局方法：设置m_authId会话变量的值
        /// </summary>
        /// <param name="mAuthId"></param>
        public static void setMAuthId(string mAuthId)
        {
            // Assigning null clears the value for this flow, so getMAuthid falls back to "0"
            // again.
            asyncLocal.Value = mAuthId;
        }
        /// <summary>
        /// 根据m_authId键获取会话变量的值
        /// </summary>
        /// <returns></returns>
        public static string getMAuthid()
        {
            // A flow that never called setMAuthId gets "0", so URLs built from this value always
            // carry an id, e.g. "m_authId=0".
            if (asyncLocal.Value == null) return "0";
            return asyncLocal.Value;
        }

        #endregion 

        #region  获取远端的WEB回应值
        /// <summary>
        /// 提交数据到URL并返回接收内容，支持https访问远程接口
        /// </summary> 
        /// <param name="POSTURL">待提交的URL</param>
        /// <param name="PostData">以QueryString格式提交的数据，如 A=a&B=b&C=c </param>
        /// <param name="headAuthorization">自定义 headAuthorization 参数</param>
        /// <returns>返回URL响应</returns>
        public static string RequestPostData(string POSTURL, string PostData, out string Msg, string contentypestr = "application/x-www-form-urlencoded", string headAuthorization = null)
        {
            // Msg is the only failure signal: it stays empty on success and holds the exception
            // message otherwise. The return value is empty both for a failed call and for a
            // successful call whose body is empty.
            Msg = string.Empty;

            string returnString = String.Empty;
            try
            {

                //Https请求时，无论使用post或get方式都要先添加验证
                if (POSTURL.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    //写入HTTPS安全协议
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                }

                // The validation callback set above is a static ServicePointManager setting, so it
                // applies to every later HTTPS request in the process, not only this one.
                HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(POSTURL);
                if (!string.IsNullOrEmpty(headAuthorization))
                {
                    // The Authorization value is sent verbatim with no scheme prefix added; a null
                    // or empty value means no header at all.
                    myRequest.Headers.Add(HttpRequestHeader.Authorization, headAuthorization);
                }
                myRequest.Method = "POST";
                UTF8Encoding encoding = new UTF8Encoding();
                // A null PostData makes GetBytes throw, and the catch turns that into a Msg.
                byte[] bytesPost = encoding.GetBytes(PostData);
                myRequest.ContentType = contentypestr;
                // ContentLength counts bytes, not characters, and must be set before
                // GetRequestStream: one Chinese character plus two ASCII characters is 3 + 2 = 5
                // bytes.
                myRequest.ContentLength = bytesPost.Length;
                // Timeout is in milliseconds, so 20000 allows 20 seconds; a timeout raises a
                // WebException that ends in the catch.
                myRequest.Timeout = 20000;      // 超时时间设置

                // 提交请求数据
                using (System.IO.Stream outstream = myRequest.GetRequestStream())
                {
                    outstream.Write(bytesPost, 0, bytesPost.Length);
                }
                // GetResponse throws a WebException for non-success HTTP statuses as well as for
                // network errors, so an error response body is never returned; Msg gets the
                // exception message instead.
                HttpWebResponse response = (HttpWebResponse)myRequest.GetResponse();

                Encoding ourEncoding = System.Text.Encoding.GetEncoding("UTF-8");
                //获得响应流 
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), ourEncoding))
                {
                    // The body is decoded as UTF-8 whatever charset the server declares.
                    returnString = sr.ReadToEnd();
                    sr.Close();
                }
                response.Close();


            }
            catch (Exception ex)
            {
                Msg = ex.Message;
                returnString = string.Empty;
            }
            return returnString;

        }


        /// <summary>
        /// 访问RESTful的GET方式
        /// </summary>
        /// <param name="POSTURL">WEBAPI的url</param>
        /// <param name="UrlParamData">url携带的参数</param>
        /// <param name="Msg">信息</param>
        /// <param name="contentypestr">获访问资源Content-Type</param>
        /// <param name="headAuthorization">认证的内容</param>
        /// <param name="accepttypestr">调用端要求的回参的返回的媒体类型</param>
        /// <returns></returns>
        public static string RequestGetData(string POSTURL, string UrlParamData, out string Msg, string contentypestr = "application/x-www-form-urlencoded", string headAuthorization = null, string accepttypestr = null)
        {
            // Same contract as RequestPostData: failure shows only in Msg. No body is sent, and
            // the timeout is 10 seconds instead of 20.
            Msg = string.Empty;
            string returnString = String.Empty;
            try
            {
                if (!string.IsNullOrEmpty(UrlParamData))
                {
                    // Parameters are appended raw, not URL-encoded. If '?' appears after position
                    // 0, the text is added with no separator, so it must start with "&". Otherwise
                    // "?" is inserted, e.g. "a/b" plus "x=1" gives "a/b?x=1".
                    POSTURL += (POSTURL.IndexOf("?") > 0 ? UrlParamData : ("?" + UrlParamData));
                }

                //Https请求时，无论使用post或get方式都要先添加验证
                if (POSTURL.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    //写入HTTPS安全协议
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    // SecurityProtocol and the validation callback are process-wide static
                    // settings, so both also affect later requests made by RequestPostData.
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                }

                HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(POSTURL);
                if (!string.IsNullOrEmpty(headAuthorization))
                {
                    myRequest.Headers.Add(HttpRequestHeader.Authorization, headAuthorization);
                }

                myRequest.Method = "GET";
                UTF8Encoding encoding = new UTF8Encoding();

                // ContentType is set even though no body is sent; Accept is set only when the
                // caller supplies a media type.
                myRequest.ContentType = contentypestr;
                if (!string.IsNullOrEmpty(accepttypestr))
                {
                    //服务器返回数据的媒体类型
                    myRequest.Accept = accepttypestr;
                }

                // 10000 ms, half the POST timeout.
                myRequest.Timeout = 10000;      // 超时时间设置
                HttpWebResponse response = (HttpWebResponse)myRequest.GetResponse();

                Encoding ourEncoding = System.Text.Encoding.GetEncoding("UTF-8");
                //获得响应流 
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), ourEncoding))
                {
                    returnString = sr.ReadToEnd();
                    sr.Close();
                }
                response.Close();


            }
            catch (Exception ex)
            {
                Msg = ex.Message;
                returnString = string.Empty;
            }
            return returnString;

        }



        /// <summary>
        /// 验证服务器证书回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="errors"></param>
        /// <returns></returns>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Returns true only when the TLS handshake reported no policy errors. An untrusted
            // chain or a name mismatch makes the request throw, and the caller receives that
            // exception message in Msg.
            return errors == SslPolicyErrors.None;

        }

        /// <summary>
        /// 签名计算
        /// </summary>
        /// <param name="paramJsonStr"></param>
        /// <param name="appsecret"></param>
        /// <returns></returns>
        public static string MakeSign(string paramJsonStr, string appsecret)
        {
            // Returns "" without hashing when either input is null or empty.
            String apisign = string.Empty;
            if (string.IsNullOrEmpty(paramJsonStr) || string.IsNullOrEmpty(appsecret))
            {
                return apisign;
            }

            StringBuilder sb = new StringBuilder();
            // The secret wraps the payload on both sides: with secret "s" and payload "{}", the
            // hashed text is "s{}s".
            sb.Append(appsecret);
            sb.Append(paramJsonStr);
            sb.Append(appsecret);
            // GetMD5 returns 32 lowercase hex characters; TELVOTIXManager uppercases them before
            // putting them in the URL.
            apisign = GetMD5(sb.ToString(), "UTF-8");//转为16进制形式
            return apisign;
        }

        /// <summary>
        /// 这里使用md5算法
        /// </summary>
        /// <param name="s"></param>
        /// <param name="_input_charset"></param>
        /// <returns></returns>
        public static string GetMD5(string s, string _input_charset)
        {
            // The charset name goes through Encoding.GetEncoding, so an unknown name throws
            // ArgumentException.
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] t = md5.ComputeHash(Encoding.GetEncoding(_input_charset).GetBytes(s));
            StringBuilder sb = new StringBuilder(32);
            for (int i = 0; i < t.Length; i++)
            {
                // "x" gives a single digit for bytes below 16, so PadLeft restores two: byte 10
                // becomes "a" and then "0a". 16 hash bytes give 32 characters.
                sb.Append(t[i].ToString("x").PadLeft(2, '0'));
            }
            return sb.ToString();

        }



        /// <summary>
        /// 微信接口签名和验签---MD5算法等
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static string MD5Encrypt2(string code)
        {
            //code=WX_AppSecret + timestamp  
            byte[] bytValue = System.Text.Encoding.UTF8.GetBytes(code);
            byte[] bytHash;
            System.Security.Cryptography.MD5CryptoServiceProvider objMD5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            bytHash = objMD5.ComputeHash(bytValue);
            objMD5.Clear();
            System.Text.StringBuilder sTemp = new System.Text.StringBuilder();
            foreach (byte b in bytHash)
            {
                // "X2" pads and uppercases in one step, e.g. byte 10 becomes "0A", so the result
                // is 32 uppercase hex characters, unlike GetMD5's lowercase output.
                sTemp.AppendFormat("{0:X2}", b);
            }
            return sTemp.ToString();

        }
        #endregion


    }
}
