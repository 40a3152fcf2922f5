/*
 * Sends signed JSON calls to the Telvotix gateway and unpacks its reply envelope. SignMd5 builds
 * the uppercase MD5 hex signature that callers put in the URL. ProcessTELVOTIXFun serializes the
 * body unless it is already a string, posts it through RequestPostData and checks RetCode and
 * SubRetCode. It then returns the Data field as text or deserialized into T, or null with the
 * error in rMsg.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace PrileDor
{
    internal class TelvotixUtils
    {
        /// <summary>
        /// 签名处理
        /// </summary>
        /// <param name="encode">encode编码查看：System.Text</param>
        /// <param name="str">code:编码的字符串</param>
        /// <returns></returns>
        public static string SignMd5(Encoding encode, string str)
        {
            string code = str;
            string sign = "";
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            var sJIPBytes = md5.ComputeHash(encode.GetBytes(code));
            for (int i = 0; i < sJIPBytes.Length; i++)
            {
                // Two uppercase hex digits per byte, so the result is always 32 characters.
                sign += sJIPBytes[i].ToString("X2");
            }
            return sign;
        }

        public static T ProcessTELVOTIXFun<T>(string requestUrl, string methodName, object jsonDataObject, out string rMsg) where T : class
        {
            rMsg = string.Empty;
            string jsonOutPut = string.Empty;
            // A string body is sent unchanged so that pre-serialized JSON, such as a body that was
            // signed, is not quoted again; a null body throws on GetType.
            if (jsonDataObject.GetType().FullName == "System.String")
            {
                jsonOutPut = jsonDataObject.ToString();
            }
            else
            {
                jsonOutPut = JsonConvert.SerializeObject(jsonDataObject);
            }
            var result = RequestPostData(requestUrl, jsonOutPut, "application/json");
            //获取请求的值,格式为{"Data":[{"bizMsg":"{\"quit\":true}","mesgUuid":"9998f53811b743768c81f37702b89e29"}],"RetCode":"0","Version":" 1.0","Timestamp":"2020-01-02 17:06:08","RetMsg":null,"SubRetCode":null,"SubRetMsg":null}
            JObject objRc = JObject.Parse(result);
            // A missing RetCode throws here. On a nonzero code, rMsg becomes
            // RetCode;RetMsg;SubRetMsg, with an empty last part when SubRetMsg is absent.
            if (objRc["RetCode"].ToString() != "0")
            {
                //返回RetCode不为0，说明请求有误，返回错误提示信息
                rMsg = objRc["RetCode"].ToString() + ";" + objRc["RetMsg"].ToString() + ";" + (objRc.Property("SubRetMsg") != null ? objRc["SubRetMsg"].ToString() : "");
                return null;
            }
            else
            {
                // SubRetCode is checked only when it is present and not JSON null; any value other
                // than 0 fails with SubRetMsg alone in rMsg.
                if (objRc["SubRetCode"] != null && objRc["SubRetCode"].Type != JTokenType.Null && objRc["SubRetCode"].ToString() != "0")
                {
                    rMsg = objRc.Property("SubRetMsg") != null ? objRc["SubRetMsg"].ToString() : "";
                    return null;
                }
            }
            T t;
            t = null;
            // For a string T, the Data token's text is returned: a JSON string gives its bare
            // value, while an object or array gives its JSON.
            if (typeof(T).FullName == "System.String")
            {
                t = objRc["Data"].ToString() as T;
            }
            else
            {
                t = JsonConvert.DeserializeObject<T>(objRc["Data"].ToString());
            }
            return t;
        }

        private static string RequestPostData(string POSTURL, string PostData, string contentType = "application/json")
        {
            //添加安全协议，解决请求失败错误
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(POSTURL);

            myHttpWebRequest.Method = "POST";
            //关键在这句(原来是UTF16编码))
            System.Text.UTF8Encoding UTF8NoByteOrderMark = new System.Text.UTF8Encoding();
            byte[] PostData1 = UTF8NoByteOrderMark.GetBytes(PostData);

            myHttpWebRequest.ContentType = contentType;
            // The length is the UTF-8 byte count, which differs from the character count for
            // non-ASCII text.
            myHttpWebRequest.ContentLength = PostData1.Length;
            // Timeout is in milliseconds, so 10 seconds.
            myHttpWebRequest.Timeout = 10 * 1000;//10秒钟
            using (Stream newStream = myHttpWebRequest.GetRequestStream())
            {
                //post the data(POST数据)
                newStream.Write(PostData1, 0, PostData1.Length);
            }
            // Non-success HTTP statuses raise WebException here, and nothing in this class catches
            // it.
            HttpWebResponse myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse();
            string strResult = string.Empty;

            Encoding my_Encode = System.Text.Encoding.GetEncoding("UTF-8");
            using (StreamReader MyStreamReader = new StreamReader(myHttpWebResponse.GetResponseStream(), my_Encode))
            {
                strResult = MyStreamReader.ReadToEnd();//接受服务器返回信息
                MyStreamReader.Close();
            }
            return strResult;
        }

    }
}
