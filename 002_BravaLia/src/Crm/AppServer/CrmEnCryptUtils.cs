/*
 * Encodes and decodes CRM values: DES-ECB over hex text for card contents and phone numbers, a
 * Base64 DES-CBC decryptor, MD5 helpers and Unix-second timestamps. The card-content and phone
 * helpers chain down to DesEncryptCardTrack15 and DesDecryptCardTrack15 with the system key.
 * Config.IsPhoneJM switches phone encryption on or off, so writing and reading must see the same
 * setting.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using EVVONEX.Pub;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 加解密与时间戳工具：手机号、卡内容(CDNR)、二维码用的 DES（ECB、补 0、十六进制大写）与 MD5。
    /// DES 的块运算用 EVVONEX.Pub.EncryptUtils，与礼品卡小程序数据（EncryptWebData）同一格式。
    /// </summary>
    public class CrmEnCryptUtils
    {
        /// <summary>
        /// The epoch is marked as UTC so that the subtraction below compares two UTC values.
        /// </summary>
        private static readonly DateTime UnixStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 时间转为 Unix 时间戳（秒，格林威治时间）。无时区的时间按本地时间计。
        /// </summary>
        public static int ConvertDateTimeInt(DateTime time)
        {
            // Local times are converted first, so one day after the epoch in UTC gives 86400. The
            // cast drops fractional seconds.
            return (int)(time.ToUniversalTime() - UnixStart).TotalSeconds;
        }

        /// <summary>
        /// 会员卡磁道/二维码加密：文本按 ASCII 取字节，补 0 到 8 字节整数倍，DES(ECB) 后转十六进制。
        /// </summary>
        public static string DesEncryptCardTrack15(string text, byte[] key)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            return FormatUtils.BytesToHexStr(EncryptUtils.DesEncrypt(key, Encoding.ASCII.GetBytes(text)));
        }

        /// <summary>
        /// DesEncryptCardTrack15 的逆运算，去掉尾部补的 0。
        /// </summary>
        public static string DesDecryptCardTrack15(string hex, byte[] key)
        {
            // Ciphertext must be whole 8-byte DES blocks, that is 16 hex characters each. Any
            // other length, or empty input, yields an empty string instead of an exception.
            if (string.IsNullOrEmpty(hex) || hex.Length % 16 != 0)
                return string.Empty;
            byte[] outBytes = EncryptUtils.DesDecrypt(key, FormatUtils.HexStrToBytes(hex));
            // Trailing zero bytes from the block padding are removed before returning.
            return Encoding.ASCII.GetString(outBytes).TrimEnd('\0');
        }

        /// <summary>
        /// 卡内容（凭证码）加密，密钥为系统 DesKey。
        /// </summary>
        public static string EncCDNR(string cdnr)
        {
            return DesEncryptCardTrack15(cdnr, CrmAppServerPlatform.PubData.DesKey);
        }

        public static string DecCDNR(string cdnr)
        {
            return DesDecryptCardTrack15(cdnr, CrmAppServerPlatform.PubData.DesKey);
        }

        /// <summary>
        /// 手机号入库格式：Config.IsPhoneJM 为真时按卡内容方式加密，否则原样。
        /// </summary>
        public static string EncSJHM(string sjhm, DbCommand cmd)
        {
            // Empty input is returned as is. When IsPhoneJM is off the stored value is plain text,
            // so DecSJHM must run under the same setting.
            if (string.IsNullOrEmpty(sjhm) || !CrmAppServerPlatform.Config.IsPhoneJM)
                return sjhm;
            return EncCDNR(sjhm);
        }

        public static string DecSJHM(string sjhm, DbCommand cmd)
        {
            if (string.IsNullOrEmpty(sjhm) || !CrmAppServerPlatform.Config.IsPhoneJM)
                return sjhm;
            return DecCDNR(sjhm);
        }

        /// <summary>
        /// DES(ECB、补 0) 加密，十六进制大写：即 PrileDor.DES.DesEncrypt。
        /// </summary>
        public static string DESEncrypt(string text, string key)
        {
            return PrileDor.DES.DesEncrypt(text, key);
        }

        public static string DESDecrypt(string hex, string key)
        {
            return PrileDor.DES.DesDecrypt(hex, key);
        }

        /// <summary>
        /// Base64 密文的 DES(CBC) 解密，Key 与 IV 同为密钥前 8 位，补位方式由调用方给出。
        /// </summary>
        public static string Des64Decrypt(string base64, string key, PaddingMode padding)
        {
            if (string.IsNullOrEmpty(base64))
                return string.Empty;
            // The same 8 bytes serve as both key and IV; KeyBytes decides how the key string is
            // cut or padded.
            byte[] k = KeyBytes(key);
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                des.Mode = CipherMode.CBC;
                des.Padding = padding;
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(k, k), CryptoStreamMode.Write))
                    {
                        byte[] input = Convert.FromBase64String(base64);
                        cs.Write(input, 0, input.Length);
                        // Completes the final block so the padding is checked and removed before
                        // the buffer is read. A bad Base64 string or wrong padding throws here or
                        // earlier.
                        cs.FlushFinalBlock();
                    }
                    // Trailing NULs are trimmed for the zero-padding case.
                    return Encoding.UTF8.GetString(ms.ToArray()).TrimEnd('\0');
                }
            }
        }

        /// <summary>
        /// 密码 MD5：UTF-8，十六进制大写（同 BaseUtil.MD5Encrypt2）。
        /// </summary>
        public static string MD5Encrypt(string text)
        {
            // A null input is hashed as the empty string rather than passed on.
            return BaseUtil.MD5Encrypt2(text ?? string.Empty);
        }

        /// <summary>
        /// MD5，按给定字符集，十六进制小写（同 BaseUtil.GetMD5）。
        /// </summary>
        public static string GetMD5(string text, string charset)
        {
            return BaseUtil.GetMD5(text ?? string.Empty, charset);
        }

        private static byte[] KeyBytes(string key)
        {
            key = key ?? string.Empty;
            // Keys longer than 8 characters are cut and shorter ones are padded with '0'. For
            // example, "abcdefghij" gives "abcdefgh" and "abc" gives "abc00000".
            string k = key.Length > 8 ? key.Substring(0, 8) : key.PadRight(8, '0');
            return Encoding.UTF8.GetBytes(k);
        }
    }
}
