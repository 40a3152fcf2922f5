/*
 * Static helpers used by the managers. They build the sorted key=value string hashed for JS-SDK
 * signatures, make second-based timestamps and random nonce strings, and parse JSON with
 * case-insensitive field lookup. They also extract query-string values and produce SHA1 and MD5
 * hex digests. The signature path runs FormatBizQueryParaMap and then SHA1. GetJObjectValue lets
 * callers read reply fields with an empty-string default instead of null checks.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.Configuration;
using System.IO;
using System.Security;
namespace WeiXinApi
{
    public class WxBaseUtils
    {
        /// <summary>
        /// 格式化参数，签名过程需要使用
        /// </summary>
        /// <param name="paraMap">参数map</param>
        /// <param name="urlencode">是否转换成URL编码<see cref="System.Web.HttpUtility.UrlEncode(string, System.Text.Encoding)"/></param>
        /// <param name="rMsg">返回错误信息</param>
        /// <returns>参数列表</returns>
        public static string FormatBizQueryParaMap(Dictionary<string, string> paraMap, bool urlencode, out string rMsg)
        {
            string buff = "";
            rMsg = "";
            try
            {
                // Pairs are ordered by key with the default string comparer before joining, so
                // {url: U, noncestr: N} becomes "noncestr=N&url=U".
                foreach (KeyValuePair<string, string> pair in paraMap.OrderBy(pair => pair.Key))
                {
                    // Pairs with an empty or null key or value are left out entirely rather than
                    // written as "key=".
                    if (pair.Key != "" && pair.Value != "" && pair.Key != null && pair.Value != null)
                    {
                        string k = pair.Key;
                        string v = pair.Value;
                        if (urlencode)
                        {
                            // Only values are encoded; keys are written as given.
                            v = System.Web.HttpUtility.UrlEncode(v);
                        }
                        buff += k + "=" + v + "&";
                    }
                }
                // Removes the & added after the last pair. An empty or fully filtered map returns
                // an empty string.
                if (buff.Length != 0) buff = buff.Substring(0, buff.Length - 1);
            }
            catch (Exception ex)
            {
                // On any exception, such as a null map, the result is empty and rMsg carries the
                // message. Callers must therefore check rMsg, not the string.
                buff = "";
                rMsg = "微信键值排序异常：" + ex.Message;
            }
            return buff;
        }

        /// <summary>
        /// 取得时间戳
        /// </summary>
        /// <param name="dateTime">时间</param>
        /// <returns>返回字符串</returns>
        public static string GetTimeSpanStr(DateTime dateTime)
        {
            DateTime GreenTime = DateTime.Parse("1970-01-01 00:00:00");
            // Seconds between dateTime and the parsed epoch, truncated toward zero by the cast, so
            // 10.7 seconds yields "10".
            int span = (int)((dateTime - GreenTime).TotalSeconds);
            return span.ToString();
        }

        /// <summary>
        /// 创建噪音字符串，此处搜集常用随机数
        /// </summary>
        /// <param name="length">随机数长度</param>
        /// <returns></returns>
        public static string CreateNonceStr(int length)
        {
            string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            string str = "";
            // Each character draws four fresh bytes from a cryptographic generator and maps the
            // resulting number onto the character set. A length of 0 returns an empty string.
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                for (int i = 0; i < length; i++)
                {
                    rng.GetBytes(buffer);
                    uint value = BitConverter.ToUInt32(buffer, 0);
                    str += chars[(int)(value % (uint)(chars.Length - 1))];
                }
            }
            return str;
        }

        /// <summary>
        /// 将返回的json数据转换为JArray
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public static JArray ConvertToJArray(string jsonString)
        {
            JArray json = null;
            // Null or empty input gives null instead of throwing; text that is not a JSON array
            // throws.
            if (!string.IsNullOrEmpty(jsonString))
            {
                json = JsonConvert.DeserializeObject<JArray>(jsonString);
            }
            return json;
        }

        /// <summary>
        /// Same contract as ConvertToJArray for a JSON object: null for null or empty text.
        /// </summary>
        public static JObject ConvertToJObject(string jsonString)
        {
            JObject json = null;
            if (!string.IsNullOrEmpty(jsonString))
            {
                json = JsonConvert.DeserializeObject<JObject>(jsonString);
            }
            return json;
        }
        /// <summary>
        /// 获取json的key值
        /// </summary>
        /// <param name="jObject"></param>
        /// <returns> </returns>
        public static string GetJObjectValue(JObject jObject, string name)
        {
            if (jObject == null)
            {
                return string.Empty;
            }
            JToken token = null;
            // Matching ignores case, so "ErrCode" finds errcode. A string token's ToString is its
            // raw text, while an object or array yields JSON text that callers can deserialize
            // again.
            jObject.TryGetValue(name, StringComparison.CurrentCultureIgnoreCase, out token);
            if (token != null)
            return token.ToString();

            // A missing key and a null jObject both give an empty string, so callers test with
            // IsNullOrEmpty.
            return string.Empty;
        }

        /// <summary>
        /// 取url中的函数指定参数
        /// </summary>
        /// <param name="url"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string getQueryString(string url, string key)
        {
            string _value = "";
            // key is matched case-insensitively against the part after the first ?. For example,
            // "p?x=1&y=2#f" with key "y" matches "2#f", which is cut to "2" at the fragment.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("(^|&)" + key + "=([^&]*)(&|$)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            string[] temp_split = url.Split('?');
            // A URL without ? returns an empty string.
            if (temp_split.Length < 2)
            {
                return _value;
            }
            System.Text.RegularExpressions.Match m = reg.Match(temp_split[1]);
            if (m != null && m.Success)
            {
                string v = m.Groups[2].Value;
                _value = v.IndexOf('#') < 0 ? v : v.Split('#')[0];
            }
            return _value;
        }


        /// <summary>
        /// SHA1单向加密
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string SHA1(string source)
        {
            // Returns the digest as uppercase hex, which the JS-SDK config methods lowercase.
            return FormsAuthentication.HashPasswordForStoringInConfigFile(source, "SHA1");
        }

        /// <summary>
        /// MD5加密
        /// </summary>
        /// <param name="inputstr"></param>
        /// <param name="_input_charset"></param>
        /// <returns></returns>
        public static string GetMD5(string inputstr, string _input_charset)
        {
            var md5 = new MD5CryptoServiceProvider();
            // Text is encoded with the named charset, so an unknown name throws. BitConverter
            // gives "AB-01"-style output, and removing the dashes leaves uppercase hex such as
            // "AB01".
            return BitConverter.ToString(md5.ComputeHash(Encoding.GetEncoding(_input_charset).GetBytes(inputstr))).Replace("-", "");
        }
    }
}
