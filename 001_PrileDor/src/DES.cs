/*
 * Provides two separate string ciphers. DesEncrypt and DesDecrypt use DES in ECB mode with zero
 * padding, a key taken from the given key's first eight characters, and uppercase hex for the
 * ciphertext. On an error, both print it to the console and return an empty string. The two
 * Decrypt overloads undo a byte-wise rolling-key scheme on hex input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PrileDor
{
    public class DES
    {
        /// <summary>
        /// DES加密
        /// </summary>
        /// <param name="strEncryptString"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string DesEncrypt(string strEncryptString, string key)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                // Longer keys are cut to 8 characters and shorter ones are padded with '0', so
                // "abc" becomes "abc00000". Non-ASCII characters can make the UTF-8 key longer
                // than 8 bytes, and DES then rejects it.
                string tKey = key.Length > 8 ? key.Substring(0, 8) : key.PadRight(8, '0');
                byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(tKey);
                // ECB mode does not use the IV, so reusing the key bytes has no effect.
                byte[] keyIV = keyBytes;
                byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(strEncryptString);
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                des.Mode = CipherMode.ECB;
                // Zero padding extends the input to a multiple of 8 bytes, so 5 bytes encrypt to 8
                // bytes, which is 16 hex characters.
                des.Padding = PaddingMode.Zeros;
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(keyBytes, keyIV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                foreach (byte b in ms.ToArray())
                {
                    sb.AppendFormat("{0:X2}", b);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return sb.ToString();
        }

        /// <summary>
        /// DES解密
        /// </summary>
        /// <param name="strDecryptString"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string DesDecrypt(string strDecryptString, string key)
        {
            string strDecrypt = "";
            try
            {
                string tKey = key.Length > 8 ? key.Substring(0, 8) : key.PadRight(8, '0');
                byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(tKey);
                byte[] keyIV = keyBytes;
                // Each hex pair becomes one byte; an odd trailing character is ignored.
                byte[] inputByteArray = new byte[strDecryptString.Length / 2];
                for (int x = 0; x < strDecryptString.Length / 2; x++)
                {
                    int i = (Convert.ToInt32(strDecryptString.Substring(x * 2, 2), 16));
                    inputByteArray[x] = (byte)i;
                }
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.Zeros;
                MemoryStream ms = new MemoryStream();

                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(keyBytes, keyIV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                // TrimEnd removes the zero padding, along with any NUL characters that ended the
                // plain text.
                strDecrypt = System.Text.Encoding.UTF8.GetString(ms.ToArray()).TrimEnd('\0');
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return strDecrypt;
        }

        public static string Decrypt(string src)
        {
            List<byte> lstByte = new List<byte> { };
            for (int i = 0; i < src.Length; i += 2)
            {
                // Pairs are read without a length check, so an odd-length string throws here; this
                // overload has no catch.
                string btmp = src[i].ToString() + src[i + 1].ToString();
                lstByte.Add(Convert.ToByte(btmp, 16));
            }
            return Decrypt(lstByte.ToArray());
        }


        public static string Decrypt(byte[] InputBt)
        {
            uint C1 = 0x303B;
            uint C2 = 0x53DD;
            uint key = 0x677D;
            string sText = "";
            byte[] outBt = new byte[InputBt.Length];
            try
            {
                for (int i = 0; i < InputBt.Length; i++)
                {
                    // Each output byte is the input byte XORed with bits 8 to 15 of the key. The
                    // key then advances from the ciphertext byte, so every byte depends on all
                    // earlier ones, and the uint arithmetic wraps silently.
                    outBt[i] = (byte)((byte)(InputBt[i] ^ (key >> 8)));
                    key = ((InputBt[i] + key) * C2 + C1);
                }
                sText = "";
                // Decodes with the process's default encoding and trims trailing whitespace.
                sText = System.Text.Encoding.Default.GetString(outBt);
                sText = sText.TrimEnd();
                return sText;
            }
            catch
            {
                return sText;
            }
        }
    }
}
