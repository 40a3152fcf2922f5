/*
 * Encrypts or decrypts with single DES in ECB mode, processing each 8-byte block on its own with
 * the same key; both directions share one routine.
 */
using System;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace EVVONEX.Pub
{
    /// <summary>
    /// DES（ECB）加解密，按 8 字节块处理；不足 8 字节的尾部补 0。
    /// BouncyCastle 的 DesEngine 不拒绝弱密钥（.NET/Mono 的 DESCryptoServiceProvider 会拒绝，如全 0 密钥）。
    /// </summary>
    public static class EncryptUtils
    {
        public static byte[] DesEncrypt(byte[] key, byte[] data)
        {
            return Des(true, key, data);
        }

        public static byte[] DesDecrypt(byte[] key, byte[] data)
        {
            return Des(false, key, data);
        }

        private static byte[] Des(bool forEncryption, byte[] key, byte[] data)
        {
            DesEngine engine = new DesEngine();
            engine.Init(forEncryption, new KeyParameter(key));
            // Rounds the length up to whole blocks: 10 bytes become 16, 8 stay 8 and 0 gives an
            // empty result. Decryption returns the padding zeros as well.
            byte[] result = new byte[(data.Length + 7) / 8 * 8];
            Array.Copy(data, result, data.Length);
            for (int i = 0; i < result.Length; i += 8)
                engine.ProcessBlock(result, i, result, i);
            return result;
        }
    }
}
