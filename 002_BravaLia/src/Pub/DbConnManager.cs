/*
 * Turns a connection name from the configuration file into a new, unopened DbConnection.
 * GetDbConnSettings reads the named entry once, resolves its provider factory and replaces the
 * encrypted password with plain text. It then caches the result under the name for the life of the
 * process. GetDbConnection and TestDbConnect both go through that cache, so configuration changes
 * take effect only after a restart. A lock on the cache serialises lookups; a missing name throws
 * and is not cached, so it is looked up again on every call.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Text;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 按名称（CRMDB、CRMDB_0、CRMDB_&lt;m_authId&gt;）从配置文件 connectionStrings 取连接串和 providerName，
    /// 连接串中的密码（Password= / Pwd=）为密文，用 EVVONEX.Pub.PasswordEncryptUtils 解密；结果按名称缓存。
    /// </summary>
    public static class DbConnManager
    {
        private class DbConnSettings
        {
            public string ProviderName;
            public DbProviderFactory ProviderFactory;
            public string ConnStr;
        }

        /// <summary>
        /// Keyed by connection name with case-sensitive comparison; guarded by locking on the
        /// dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, DbConnSettings> settingsList = new Dictionary<string, DbConnSettings>();

        private static DbConnSettings GetDbConnSettings(string connName)
        {
            lock (settingsList)
            {
                DbConnSettings settings;
                if (settingsList.TryGetValue(connName, out settings)) return settings;
                ConnectionStringSettings connSettings = ConfigurationManager.ConnectionStrings[connName];
                if (connSettings == null) throw new Exception("在配置文件中没找到名称为 " + connName + " 的数据库连接串配置");
                settings = new DbConnSettings();
                settings.ProviderName = connSettings.ProviderName;
                // Throws if the provider name is not registered; nothing is cached in that case.
                settings.ProviderFactory = DbProviderFactories.GetFactory(connSettings.ProviderName);
                settings.ConnStr = DecryptPasswordInDbConnStr(connSettings.ConnectionString);
                settingsList.Add(connName, settings);
                return settings;
            }
        }

        /// <summary>
        /// 把连接串中 Password=/Pwd= 的值（可带单引号）替换为解密后的明文。
        /// </summary>
        private static string DecryptPasswordInDbConnStr(string connStr)
        {
            string upperConnStr = connStr.ToUpper();
            // The upper-case copy makes the keyword match case-insensitive, and its indexes are
            // applied to the original string. Only the first match counts, and Pwd= is searched
            // for only when Password= is absent.
            int pwdStart = upperConnStr.IndexOf("PASSWORD=");
            if (pwdStart >= 0) pwdStart += 9;
            else
            {
                pwdStart = upperConnStr.IndexOf("PWD=");
                if (pwdStart >= 0) pwdStart += 4;
            }
            if (pwdStart < 0) return connStr;
            // Example: in Server=x;Password='abc';Db=y the keyword ends at index 18, and the quote
            // moves the start to 19. The semicolon at 23 and the closing quote at 22 give the
            // range 19..21, so only abc is decrypted and the quotes stay in place.
            if (pwdStart < connStr.Length && connStr[pwdStart] == '\'') pwdStart++;
            int pwdEnd = connStr.IndexOf(";", pwdStart);
            // A password that is the last item, with no trailing semicolon, runs to the end of the
            // string.
            if (pwdEnd < 0) pwdEnd = connStr.Length;
            if (pwdEnd > pwdStart && connStr[pwdEnd - 1] == '\'') pwdEnd--;
            string password = EVVONEX.Pub.PasswordEncryptUtils.PasswordDecrypt(connStr.Substring(pwdStart, pwdEnd - pwdStart));
            return connStr.Substring(0, pwdStart) + password + connStr.Substring(pwdEnd);
        }

        /// <summary>
        /// 新建（未打开的）数据库连接。
        /// </summary>
        public static DbConnection GetDbConnection(string connName)
        {
            DbConnSettings settings = GetDbConnSettings(connName);
            // The caller owns the returned connection and must open and dispose it.
            DbConnection conn = settings.ProviderFactory.CreateConnection();
            conn.ConnectionString = settings.ConnStr;
            return conn;
        }

        /// <summary>
        /// 测试数据库连接；msg 为 HTML 片段（提供程序、去掉密码的连接串、成功或失败原因）。
        /// </summary>
        public static bool TestDbConnect(string connName, out string msg)
        {
            bool result = false;
            StringBuilder sb = new StringBuilder();
            try
            {
                DbConnSettings settings = GetDbConnSettings(connName);
                sb.Append("<br> DB ProviderName=\"").Append(settings.ProviderName).Append("\"");
                DbConnection conn = settings.ProviderFactory.CreateConnection();
                conn.ConnectionString = settings.ConnStr;

                //把连接字符串中的 Password 去掉
                string connStr = settings.ConnStr;
                string upperConnStr = connStr.ToUpper();
                // The bare-keyword fallbacks also catch forms such as Password = x, with spaces
                // around the sign. The removal runs from the keyword through the next semicolon,
                // so Server=x;Pwd=abc;Db=y becomes Server=x;Db=y; with no semicolon after it, the
                // rest of the string is removed.
                int i = upperConnStr.IndexOf("PASSWORD=");
                if (i < 0) i = upperConnStr.IndexOf("PWD=");
                if (i < 0) i = upperConnStr.IndexOf("PASSWORD");
                if (i < 0) i = upperConnStr.IndexOf("PWD");
                if (i >= 0)
                {
                    int j = connStr.IndexOf(";", i);
                    connStr = j >= 0 ? connStr.Remove(i, j - i + 1) : connStr.Remove(i);
                }
                sb.Append("<br> DB ConnectionString=\"").Append(connStr).Append("\"");

                // The connection is opened and closed only to prove it works. Any exception,
                // including a missing configuration entry, goes to the failure branch with the
                // full exception text.
                conn.Open();
                conn.Close();
                sb.Append("<br>");
                sb.Append("<br> 连接到数据库成功");
                result = true;
            }
            catch (Exception exp)
            {
                sb.Append("<br>");
                sb.Append("<br> 连接到数据库失败: ");
                sb.Append("<br> ").Append(exp.ToString());
            }
            msg = sb.ToString();
            return result;
        }
    }
}
