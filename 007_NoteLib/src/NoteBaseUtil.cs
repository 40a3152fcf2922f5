/*
 * Holds stateless static helpers for a messaging library: UTF-8 Base64 encoding, an MD5 hex
 * digest, and HTTP GET and POST over HttpWebRequest. Both HTTP methods take a type string, where
 * "json", "xml" or anything else picks the content type. They differ on failure: GET catches every
 * exception and returns "-1", while POST lets exceptions reach the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace NoteLib
{
    /// <summary>
    /// 有用通用公共接口基础方法集
    /// </summary>
    public class NoteBaseUtil
    {

    
        public static string ToBase64String(string value)
        {
            // Null and empty both give an empty string; otherwise "ab" becomes the bytes 0x61 0x62
            // and then "YWI=".
            if (value == null || value == "")
            {
                return "";
            }
            else
            {
                byte[] b = System.Text.Encoding.UTF8.GetBytes(value);
                return Convert.ToBase64String(b);
            }

        }

        /// <summary>
        /// MD5加密算法
        /// </summary>
        /// <param name="pToEncrypt"></param>
        /// <returns></returns>
        public static string MD5Encrypt(string pToEncrypt)
        {
            // The 16-byte digest becomes 32 lowercase hex characters, two per byte through "x2",
            // so byte 0x0a gives "0a". A null input throws from GetBytes.
            MD5 Md5 = new MD5CryptoServiceProvider();
            byte[] result = Encoding.UTF8.GetBytes(pToEncrypt);
            byte[] output = Md5.ComputeHash(result);
            string md5Pwd = null;
            for (int i = 0; i < output.Length; i++)
            {
                md5Pwd = md5Pwd + output[i].ToString("x2");
            }


            return md5Pwd; ;

        }
        /// <summary>
        /// GET类型
        /// </summary>
        /// <param name="Url"></param>
        /// <returns></returns>
        public static string GetRequestData(string Url, string type)
        {
            string msg = "";
            try
            {
                string res = "";          //接受返回参数
                StreamReader sr = null;   //读取流

                //构造request请求
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);

                request.Proxy = null;               //置空代理防止代理报错
                request.KeepAlive = false;          //禁止一连接等待响应
                request.Method = "GET";
                //判断是否有传模式 1.JSON 2.XML
                if (type == "json")
                {
                    request.ContentType = "application/json;charset=UTF-8";
                }
                else if (type == "xml")
                {
                    request.ContentType = "text/xml;charset=gb2312";
                }
                else
                {
                    request.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
                }

                //读取返回值
                HttpWebResponse myResponse = (HttpWebResponse)request.GetResponse();
                Stream stream = myResponse.GetResponseStream();
                //判断格式 返回的是XML使用
                if (type == "xml")
                {
                    sr = new StreamReader(stream, System.Text.Encoding.GetEncoding("gb2312"));
                }
                else
                {
                    sr = new StreamReader(stream, System.Text.Encoding.GetEncoding("UTF-8"));
                }

                res = sr.ReadToEnd();
                sr.Close();
                stream.Close();
                //资源的释放
                if (myResponse != null) { myResponse.Close(); }
                if (request != null) { request.Abort(); }
                return res;
            }
            catch (Exception ex)
            {
                // GetResponse throws for error status codes, so those also return "-1". A server
                // body of "-1" looks the same to the caller.
                msg = ex.Message;
                return "-1";

            }

        }
        /// <summary>
        /// POST 方法服务
        /// </summary>
        /// <param name="Url">URL</param>
        /// <param name="postDataStr">要传的参数</param>
        /// <param name="type">请求类型xml/json</param>
        /// <returns></returns>
        public static string HttpPost(string Url, string postDataStr, string type)
        {
            // There is no try block here, so network and status errors reach the caller as
            // exceptions.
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

            // The body is always sent as UTF-8, and ContentLength counts bytes rather than
            // characters; "短信" is 2 characters but 6 bytes.
            byte[] payload = System.Text.Encoding.UTF8.GetBytes(postDataStr);
            request.ContentLength = payload.Length;
            Stream writer = request.GetRequestStream();
            writer.Write(payload, 0, payload.Length);
            writer.Close();

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            // When the response has no ContentEncoding value, the body is decoded as UTF-8.
            string encoding = response.ContentEncoding;
            if (encoding == null || encoding.Length < 1)
            {
                encoding = "UTF-8";
            }
            StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(encoding));
            string retString = reader.ReadToEnd();
            reader.Close();
            // The response holds its connection until closed; left open, the third post to one
            // host waits for the two-connection limit and times out.
            response.Close();

            return retString;
        }
    }
}
