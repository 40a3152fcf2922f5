/*
 * Sends HTTP GET and POST requests and returns the response body as UTF-8 text, reporting any
 * failure through the out message instead of throwing. It also stores strings in the ASP.NET cache
 * of the current request and can turn a cached JSON string into a typed object. Callers tell
 * failure by a non-empty rMsg together with an empty result. Outside a web request the cache
 * methods do nothing or return empty, so GetCacheObject then yields null.
 */
using System;
using System.Text;
using System.Web;
using System.Net;
using System.IO;
using System.Web.Caching;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;

namespace WeiXinApi
{
    /// <summary>
    /// 网络请求工具类
    /// </summary>
    public class WxWebUtils
    {


        public string PostRequestData(string requestURL, string PostData, out string rMsg)
        {
            // rMsg starts empty, so an empty value on return means the request succeeded.
            rMsg = "";
            string responseContent = string.Empty;
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(requestURL);
            HttpWebResponse response = null;
            httpWebRequest.Method = "POST";
            try
            {
                // When PostData is null or empty the request is sent with no body, and the 30000
                // ms timeout below is not applied.
                if (!String.IsNullOrEmpty(PostData))
                {
                    // ContentLength must be the UTF-8 byte count, not the character count: "a=中"
                    // is 3 characters but 5 bytes.
                    byte[] bytesToPost = new UTF8Encoding().GetBytes(PostData);
                    httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                    httpWebRequest.ContentLength = bytesToPost.Length;
                    httpWebRequest.Timeout = 30000;
                    using (Stream requestStream = httpWebRequest.GetRequestStream())
                    {
                        requestStream.Write(bytesToPost, 0, bytesToPost.Length);
                    }
                }
                // GetResponse throws a WebException for 4xx and 5xx status codes, so those
                // responses end in the catch and return an empty body.
                response = (HttpWebResponse)httpWebRequest.GetResponse();
                System.Text.Encoding myEncoding = System.Text.Encoding.GetEncoding("UTF-8");
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), myEncoding))
                {
                    responseContent = sr.ReadToEnd();
                }                
            }
            catch (Exception e)
            {
                // Any exception, including DNS, timeout or status errors, is turned into a
                // message, and the body is reset to empty.
                rMsg = "网络请求异常:" + e.Message;
                responseContent = "";
            }
            finally
            {
                // Runs on success and failure alike, closing the response and aborting the request
                // so the connection is released.
                if (response != null)
                    response.Close();
                if (httpWebRequest != null)
                    httpWebRequest.Abort();
            }
            return responseContent;
        }


        public string GetRequestData(string requestURL, out string rMsg)
        {
            rMsg = "";
            string responseContent = "";
            HttpWebResponse httpResp = null;            
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestURL);
            try
            {
                request.Method = "GET";
                httpResp = (HttpWebResponse)request.GetResponse();
                responseContent = String.Empty;
                System.Text.Encoding myEncoding = System.Text.Encoding.GetEncoding("UTF-8");
                using (StreamReader sr = new StreamReader(httpResp.GetResponseStream(), myEncoding))
                {
                    responseContent = sr.ReadToEnd();
                }                
            }
            catch (Exception e)
            {
                // Same error contract as PostRequestData: the message is prefixed and the body is
                // empty.
                rMsg = "网络请求异常:" + e.Message;
                responseContent = "";
            }
            finally
            {
                if (httpResp != null)
                    httpResp.Close();
                if (request != null)
                    request.Abort();
            }
            return responseContent;
        }
        
     
        
        /// <summary>
        /// 写入缓存
        /// </summary>
        /// <param name="cacheKey">缓存的key</param>
        /// <param name="cacheValue">缓存的value</param>
        public void SetCacheString(string cacheKey, string cacheValue)
        {
            // With no current HttpContext the write is silently skipped. The indexer sets no
            // expiration or dependency.
            if (HttpContext.Current == null) return;
            if (HttpContext.Current.Cache == null) return;
            Cache cache = HttpContext.Current.Cache;
            if (cache != null)
                cache[cacheKey] = cacheValue;
        }


        /// <summary>
        /// 获取缓存
        /// </summary>
        /// <param name="cacheKey">缓存的key</param>
        /// <returns></returns>
        public string GetCacheString(string cacheKey)
        {
            // Returns empty both when there is no context and when the key is absent, so callers
            // cannot tell these apart from a stored empty string.
            if (HttpContext.Current == null)
                return string.Empty;
            if (HttpContext.Current.Cache == null) return string.Empty;

            object o = null;
            Cache cache = HttpContext.Current.Cache;
            if (cache != null)
                o = cache.Get(cacheKey);
            if (o != null)
                return o.ToString();
            return string.Empty;
        }

        /// <summary>
        /// 获取缓存对象
        /// </summary>
        /// <param name="cacheKey">缓存key</param>
        /// <typeparam name="T">属性</typeparam>
        /// <returns></returns>
        public T GetCacheObject<T>(string cacheKey) where T : class
        {
            T t = default(T);
            string s = GetCacheString(cacheKey);
            // A missing or empty entry returns null for T. Text that is not valid JSON makes
            // JsonConvert throw.
            if (!String.IsNullOrEmpty(s))
                t = JsonConvert.DeserializeObject <T>(s);
            return t;
        }


    }
}
