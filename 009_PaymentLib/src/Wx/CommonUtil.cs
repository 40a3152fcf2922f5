/*
 * Builds and checks MD5-signed key/value messages and carries them as flat XML over HTTP POST.
 * MakeSign ignores any "sign" entry, so CheckSign can rehash a whole parsed answer and compare the
 * result with its own "sign" value. FromXml returns the ordinal-sorted dictionary that CheckSign
 * takes. A random string from CreateNoncestr can be added to a request before signing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace PaymentLib.Wx
{
    /// <summary>
    /// 微信支付公用方法：随机串、MD5签名、XML报文、HTTP POST
    /// </summary>
    public class CommonUtil
    {
        private const string Chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        private static readonly Random _rand = new Random();

        /// <summary>
        /// 生成随机串
        /// </summary>
        public static string CreateNoncestr(int length)
        {
            var sb = new StringBuilder(length);
            // System.Random is not thread-safe, so the shared instance is locked while drawing;
            // length 0 gives an empty string.
            lock (_rand)
                for (int i = 0; i < length; i++)
                    sb.Append(Chars[_rand.Next(Chars.Length)]);
            return sb.ToString();
        }

        /// <summary>
        /// MD5签名：非空参数按参数名ASCII码排序，拼成 k=v&amp;...&amp;key=密钥，MD5后转大写
        /// </summary>
        public static string MakeSign(IDictionary<string, string> parms, string key)
        {
            // Empty values and "sign" are dropped, and ordinal order puts upper case before lower
            // case. Example: {b=2, a=1, c="", sign=X} with key k hashes "a=1&b=2&key=k" to 32
            // upper-case hex digits.
            var str = string.Join("&", parms.Where(p => p.Key != "sign" && !string.IsNullOrEmpty(p.Value))
                .OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
            str += "&key=" + key;
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(str)).Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// 检查应答的签名
        /// </summary>
        public static bool CheckSign(IDictionary<string, string> parms, string key)
        {
            string sign;
            // A missing sign returns false without hashing, and the comparison is case-sensitive,
            // so a lower-case hex sign never matches.
            return parms.TryGetValue("sign", out sign) && sign == MakeSign(parms, key);
        }

        public static string ToXml(IDictionary<string, string> parms)
        {
            // Values go inside CDATA, so & and < in them need no escaping; element order follows
            // the dictionary's enumeration.
            var sb = new StringBuilder("<xml>");
            foreach (var p in parms)
                sb.Append("<").Append(p.Key).Append("><![CDATA[").Append(p.Value).Append("]]></").Append(p.Key).Append(">");
            return sb.Append("</xml>").ToString();
        }

        public static SortedDictionary<string, string> FromXml(string xml)
        {
            var res = new SortedDictionary<string, string>(StringComparer.Ordinal);
            // With no resolver, the parser fetches no external DTDs or entities.
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);
            // Only direct child elements of the root are read: a nested element contributes its
            // concatenated text, and a repeated name keeps its last value.
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                if (node is XmlElement)
                    res[node.Name] = node.InnerText;
            return res;
        }

        /// <summary>
        /// POST 报文，返回应答正文
        /// </summary>
        public static string Post(string url, string body, string contentType)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            req.ContentType = contentType;
            // 30 000 ms (30 s) applies to obtaining the request stream and the response.
            req.Timeout = 30000;
            var bytes = Encoding.UTF8.GetBytes(body);
            // The length is counted in UTF-8 bytes, not characters, since multi-byte text makes
            // these differ.
            req.ContentLength = bytes.Length;
            using (var s = req.GetRequestStream())
                s.Write(bytes, 0, bytes.Length);
            // A non-success HTTP status makes GetResponse throw WebException, so only success
            // bodies are returned, always decoded as UTF-8.
            using (var resp = (HttpWebResponse)req.GetResponse())
            using (var reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
