/*
 * RSA helpers built on BouncyCastle. Data is encrypted with the public key of a certificate file
 * that is loaded once into a static cache, and decrypted with the private key from the signing
 * PFX. They also build and parse the customerInfo field: a Base64 string of a brace-wrapped field
 * list whose phone, CVN2 and expiry values are moved into an RSA-encrypted encryptedInfo entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using System.IO;

namespace PaymentLib.WTZPay
{
    /// <summary>
    /// Holder for the parsed encryption certificate, its public key and its serial number as
    /// certId.
    /// </summary>
    public class Cert
    {
        public Org.BouncyCastle.Crypto.AsymmetricKeyParameter key;
        public Org.BouncyCastle.X509.X509Certificate cert;
        public string certId;

    }
    public class WTZUtil
    {
        /// <summary>
        /// Static, so one certificate is shared by every caller in the process; it is loaded by the
        /// first call that needs it and never reloaded.
        /// </summary>
        static Cert encryptCert = null;
        public static string GetEncryptCertId(string encryptCertPath)
        {
            return EncryptCertId(encryptCertPath);
        }

        public static string EncryptCertId(string encryptCertPath)
        {
            // The path is read only when nothing is cached yet; later calls get the first
            // certificate whatever path they pass.
            if (encryptCert == null) initEncryptCert(encryptCertPath);
            return encryptCert.certId;
        }
        /// <summary>
        /// 加密字符串 RSA加密
        /// </summary>
        public static string EncryptData(string data, string encryptCertPath, Encoding encoding)
        {
            return EncryptDatas(data, encryptCertPath, encoding);
        }
        /// <summary>
        /// 加密字符串 
        /// </summary>
        public static string EncryptDatas(string dataString, string encryptCertPath, Encoding encoding)
        {
            // The ciphertext is one RSA block, so a 2048-bit key gives 256 bytes, which Base64
            // turns into 344 characters; with PKCS#1 v1.5 padding such a key takes at most 245
            // input bytes, and longer input throws.
            byte[] encData = encryptedData(encoding.GetBytes(dataString), encryptCertPath);
            return Convert.ToBase64String(encData);
        }
        /// <summary>
        /// 使用证书的公钥加密
        /// </summary>
        private static byte[] encryptedData(byte[] encData, string encryptCertPath)
        {
            try
            {
                var cipher = CipherUtilities.GetCipher("RSA/NONE/PKCS1Padding");
                // The random source feeds the PKCS#1 padding, so the same input encrypts to
                // different ciphertext on each call.
                cipher.Init(true, new ParametersWithRandom(GetEncryptKey(encryptCertPath), new SecureRandom()));
                return cipher.DoFinal(encData);
            }
            catch (Exception)
            {
                throw;
            }

        }

        //获取加密秘钥
        public static AsymmetricKeyParameter GetEncryptKey(string encryptCertPath)
        {
            if (encryptCert == null) initEncryptCert(encryptCertPath);
            return encryptCert.key;
        }
        //获取加密证书内容
        private static void initEncryptCert(string encryptCertPath)
        {
            FileStream fs = null;
            try
            {
                fs = new FileStream(encryptCertPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                X509Certificate aCert = new X509CertificateParser().ReadCertificate(fs);
                encryptCert = new Cert();
                encryptCert.cert = aCert;
                // certId is the certificate serial number written as a decimal string.
                encryptCert.certId = aCert.SerialNumber.ToString();
                encryptCert.key = aCert.GetPublicKey();
            }
            finally
            {
                // The file is closed in finally even when parsing throws, in which case
                // encryptCert stays null and the next call tries again.
                if (fs != null) fs.Close();
            }
        }
        /// <summary>
        /// 构造客户化信息域的原始字符串，并加密
        /// </summary>
        public static string GetCustomerInfoWithEncrypt(Dictionary<string, string> customerInfo, string encryptCertPath, Encoding encoding)
        {
            //客户化信息域，原始字母串
            if (customerInfo == null || customerInfo.Count == 0)
            {
                // A null or empty map gives an empty string, not a Base64 value.
                return "";
            }

            Dictionary<string, string> customerInfoMap = new Dictionary<string, string>();

            foreach (var entry in customerInfo)
            {
                // Only phoneNo, cvn2 and expired are encrypted; every other key stays readable in
                // the outer map.
                if ("phoneNo" == entry.Key || "cvn2" == entry.Key || "expired" == entry.Key)
                {
                    customerInfoMap[entry.Key] = entry.Value;
                }
            }
            // These removals and the encryptedInfo key added below change the caller's dictionary,
            // so the map passed in should not be reused.
            customerInfo.Remove("phoneNo");
            customerInfo.Remove("cvn2");
            customerInfo.Remove("expired");

            if (customerInfoMap.Count != 0)
            {
                string encryptedInfo = PaymentLib.UnionPayB2B.B2BUtil.CreateLinkString(customerInfoMap, false, false, encoding);
                encryptedInfo = EncryptData(encryptedInfo, encryptCertPath, encoding);
                customerInfo["encryptedInfo"] = encryptedInfo;
            }

            // For input {phoneNo, smsCode} the outer map becomes {smsCode, encryptedInfo}; its
            // link string is wrapped in braces and then Base64-encoded.
            string customerInfoStr = "{" + PaymentLib.UnionPayB2B.B2BUtil.CreateLinkString(customerInfo, false, false, encoding) + "}";
            return Convert.ToBase64String(encoding.GetBytes(customerInfoStr));
        }
        /// <summary>
        /// 解析返回报文中的客户信息域
        /// </summary>
        public static Dictionary<string, string> ParseCustomerInfo(string customerInfoStr, string certPath, string certPwd, Encoding encoding)
        {
            if (customerInfoStr == null || customerInfoStr.Trim().Equals(""))
            {
                return new Dictionary<string, string>();
            }
            String _customerInfoStr = null;
            try
            {
                _customerInfoStr = encoding.GetString(Convert.FromBase64String(customerInfoStr));
            }
            catch (Exception)
            {
                // Input that is not valid Base64 gives an empty dictionary instead of an
                // exception.
                return new Dictionary<string, string>();
            }

            // Drops the first and last characters, the braces that GetCustomerInfoWithEncrypt
            // adds, so "{x}" becomes "x"; a decoded string of one character makes Substring throw.
            _customerInfoStr = _customerInfoStr.Substring(1, _customerInfoStr.Length - 2);

            Dictionary<string, string> customerInfo = PaymentLib.UnionPayB2B.B2BUtil.parseQString(_customerInfoStr, encoding);
            if (customerInfo.Keys.Contains("encryptedInfo"))
            {
                string encStr = customerInfo["encryptedInfo"];
                customerInfo.Remove("encryptedInfo");
                encStr = DecryptData(encStr, encoding, certPath, certPwd);
                Dictionary<string, string> encryptdMap = PaymentLib.UnionPayB2B.B2BUtil.parseQString(encStr, encoding);
                foreach (var vKey in encryptdMap)
                {
                    // Decrypted keys are merged into the outer map and overwrite any plain key
                    // with the same name.
                    customerInfo[vKey.Key] = vKey.Value;
                }
            }
            return customerInfo;
        }

        public static string DecryptData(string dataString, Encoding encoding, string certPath, string certPwd)
        {
            byte[] encData = Convert.FromBase64String(dataString);
            // Decryption uses the private key of the signing PFX, not the encryption certificate
            // loaded by initEncryptCert.
            encData = decryptData(encData, PaymentLib.UnionPayB2B.B2BUtil.GetSignKeyFromPfx(certPath, certPwd));
            return encoding.GetString(encData);
        }

        /// <summary>
        /// 使用默认配置RSA解密
        /// </summary>
        private static byte[] decryptData(byte[] data, AsymmetricKeyParameter key)
        {
            try
            {

                var cipher = CipherUtilities.GetCipher("RSA/NONE/PKCS1Padding");
                cipher.Init(false, key);
                return cipher.DoFinal(data);
            }
            catch (Exception)
            {
                // As with encryption, a failure is passed on to the caller.
                throw;
            }
        }
    }
}
