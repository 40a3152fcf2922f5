/*
 * Passes the encrypted text to PrileDor.DES.Decrypt and returns its result unchanged.
 */
namespace EVVONEX.Pub
{
    /// <summary>
    /// 配置文件（数据库连接串）中的密码解密。密文为十六进制串，算法即 PrileDor.DES.Decrypt。
    /// </summary>
    public static class PasswordEncryptUtils
    {
        public static string PasswordDecrypt(string encrypted)
        {
            return PrileDor.DES.Decrypt(encrypted);
        }
    }
}
