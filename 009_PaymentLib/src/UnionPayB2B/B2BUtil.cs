using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace PaymentLib.UnionPayB2B
{
    /// <summary>
    /// 银联全渠道报文公用方法：RSA 签名（签名证书 PFX）与验签（验签证书目录）、报文拼串与解析、后台 POST。
    /// 签名：除 signature 外的字段按名排序拼成 k=v&amp;...，取其 SHA-256 十六进制串，用 SHA256withRSA 签名后 Base64；
    /// certId 为签名证书序列号（十进制）。
    /// </summary>
    public class B2BUtil
    {
        /// <summary>
        /// 签名，结果写入 certId 和 signature
        /// </summary>
        public static void Sign(Dictionary<string, string> data, string certPath, string certPwd, Encoding encoding)
        {
            X509Certificate cert;
            AsymmetricKeyParameter key = LoadPfx(certPath, certPwd, out cert);
            // An old signature must not enter the signed string. certId is set before signing so
            // that it is signed too.
            data.Remove("signature");
            data["certId"] = cert.SerialNumber.ToString();
            ISigner signer = SignerUtilities.GetSigner("SHA256WithRSA");
            signer.Init(true, key);
            // The RSA input is the text of the lowercase hex SHA-256 of the sorted, unencoded
            // string, and SHA256WithRSA hashes that again. Validate must build it the same way.
            byte[] digest = encoding.GetBytes(Sha256Hex(CreateLinkString(data, true, false, encoding), encoding));
            signer.BlockUpdate(digest, 0, digest.Length);
            data["signature"] = Convert.ToBase64String(signer.GenerateSignature());
        }

        /// <summary>
        /// 验签：在验签证书目录中按 certId 找证书（给了中级证书时须由它签发），再验 signature
        /// </summary>
        public static bool Validate(Dictionary<string, string> data, string validateCertDir, string rootCert, string middleCert, Encoding encoding)
        {
            try
            {
                if (!data.ContainsKey("signature") || !data.ContainsKey("certId")) return false;
                X509Certificate cert = null;
                // Only *.cer files are read, and the first whose decimal serial equals certId is
                // used.
                foreach (string f in Directory.GetFiles(validateCertDir, "*.cer"))
                {
                    X509Certificate c = ReadCert(f);
                    if (c.SerialNumber.ToString() == data["certId"]) { cert = c; break; }
                }
                if (cert == null) return false;
                // This check runs only when the file is set and exists. Verify throws on a wrong
                // issuer, and the catch turns that into false.
                if (!string.IsNullOrEmpty(middleCert) && File.Exists(middleCert))
                    cert.Verify(ReadCert(middleCert).GetPublicKey());
                var rest = new Dictionary<string, string>(data);
                rest.Remove("signature");
                ISigner signer = SignerUtilities.GetSigner("SHA256WithRSA");
                signer.Init(false, cert.GetPublicKey());
                byte[] digest = encoding.GetBytes(Sha256Hex(CreateLinkString(rest, true, false, encoding), encoding));
                signer.BlockUpdate(digest, 0, digest.Length);
                return signer.VerifySignature(Convert.FromBase64String(data["signature"]));
            }
            catch (Exception)
            {
                // Any failure, such as bad Base64, an unreadable file or a missing folder, reads
                // as not valid.
                return false;
            }
        }

        /// <summary>
        /// 后台 POST（表单编码），应答解析为字典；通讯失败时返回空字典
        /// </summary>
        public static Dictionary<string, string> Post(Dictionary<string, string> data, string url, Encoding encoding)
        {
            string body = CreateLinkString(data, false, true, encoding);
            try
            {
                string res = PaymentLib.Wx.CommonUtil.Post(url, body, "application/x-www-form-urlencoded; charset=" + encoding.WebName);
                // The answer is split first and URL-decoded after, so an encoded & inside a value
                // does not split it.
                return parseQString(res, encoding).ToDictionary(p => p.Key, p => HttpUtility.UrlDecode(p.Value, encoding));
            }
            catch (Exception)
            {
                // Any failure, timeout included, gives an empty dictionary, the same as an empty
                // answer.
                return new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// 拼成 k=v&amp;k=v，sort 时按名排序，encode 时值做 URL 编码
        /// </summary>
        public static string CreateLinkString(Dictionary<string, string> data, bool sort, bool encode, Encoding encoding)
        {
            IEnumerable<KeyValuePair<string, string>> items = data;
            if (sort) items = items.OrderBy(p => p.Key, StringComparer.Ordinal);
            // A null value gives "k=" whether or not values are encoded.
            return string.Join("&", items.Select(p => p.Key + "=" + (encode ? HttpUtility.UrlEncode(p.Value ?? "", encoding) : p.Value)));
        }

        /// <summary>
        /// 解析 k=v&amp;k=v（值中花括号内的 &amp; 不作分隔），值不解码
        /// </summary>
        public static Dictionary<string, string> parseQString(string str, Encoding encoding)
        {
            var res = new Dictionary<string, string>();
            int depth = 0, start = 0;
            // The loop runs one step past the end to flush the last pair, and braces and brackets
            // share one depth count. A part with no name before "=" is dropped, and a repeated
            // name keeps the last value. For example, "a=1&b={x=1&y=2}&c" gives a="1" and
            // b="{x=1&y=2}".
            for (int i = 0; i <= str.Length; i++)
            {
                if (i < str.Length)
                {
                    char c = str[i];
                    if (c == '{' || c == '[') depth++;
                    else if (c == '}' || c == ']') depth--;
                    if (c != '&' || depth > 0) continue;
                }
                string part = str.Substring(start, i - start);
                start = i + 1;
                int eq = part.IndexOf('=');
                if (eq > 0) res[part.Substring(0, eq)] = part.Substring(eq + 1);
            }
            return res;
        }

        /// <summary>
        /// 取签名证书（PFX）的私钥
        /// </summary>
        public static AsymmetricKeyParameter GetSignKeyFromPfx(string certPath, string certPwd)
        {
            X509Certificate cert;
            return LoadPfx(certPath, certPwd, out cert);
        }

        private static AsymmetricKeyParameter LoadPfx(string certPath, string certPwd, out X509Certificate cert)
        {
            using (var fs = File.OpenRead(certPath))
            {
                var store = new Pkcs12Store(fs, (certPwd ?? "").ToCharArray());
                // The first entry that holds a private key is used, and its certificate supplies
                // certId.
                foreach (string alias in store.Aliases)
                {
                    if (!store.IsKeyEntry(alias)) continue;
                    cert = store.GetCertificate(alias).Certificate;
                    return store.GetKey(alias).Key;
                }
            }
            throw new InvalidOperationException("签名证书中没有私钥:" + certPath);
        }

        private static X509Certificate ReadCert(string path)
        {
            using (var fs = File.OpenRead(path))
                return new X509CertificateParser().ReadCertificate(fs);
        }

        private static string Sha256Hex(string str, Encoding encoding)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(encoding.GetBytes(str)).Select(b => b.ToString("x2")));
        }
    }
}
