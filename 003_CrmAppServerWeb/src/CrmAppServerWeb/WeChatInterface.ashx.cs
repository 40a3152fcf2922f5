/*
 * Tests whether a named database connection can be opened and reports the outcome as an HTML
 * fragment listing the provider name, the connection string with its password entry removed, and
 * either a success line or the full exception text. Settings come from GetDbConnSettings; the
 * boolean result and the report are returned together.
 */
using System;
using System.Web;
using System.Data.Common;
using System.Text;
using Newtonsoft.Json.Converters;

namespace CrmAppServerWeb
{
    public partial class WeChatInterface : IHttpHandler
    {
        private static bool TestDbConnect(string connName, out string msg)
        {
            bool result = false;
            StringBuilder sb = new StringBuilder();
            try
            {
                WeChatDbConnSettings dbConnSettings = GetDbConnSettings(connName);
                sb.Append("<br> DB ProviderName=\"").Append(dbConnSettings.ProviderName).Append("\"");

                DbConnection conn = dbConnSettings.ProviderFactory.CreateConnection();
                conn.ConnectionString = dbConnSettings.ConnStr;

                // The key is searched in an upper-cased copy so any casing matches, and the
                // position found is then applied to the original string.
                string connStr = dbConnSettings.ConnStr.ToUpper();
                //把连接字符串中的 Password 去掉
                int i = connStr.IndexOf("PASSWORD=");
                if (i < 0) i = connStr.IndexOf("PWD=");
                if (i < 0) i = connStr.IndexOf("PASSWORD");
                if (i < 0) i = connStr.IndexOf("PWD");
                connStr = dbConnSettings.ConnStr;
                if (i >= 0)
                {
                    // This removes the text from the key through its semicolon, so
                    // "Server=a;Pwd=x;Db=b" becomes "Server=a;Db=b"; without a semicolon,
                    // everything from the key to the end is removed.
                    int j = connStr.IndexOf(";", i);
                    if (j >= 0)
                        connStr = connStr.Remove(i, j - i + 1); //包含;
                    else
                        connStr = connStr.Remove(i); //不含;
                }
                sb.Append("<br> DB ConnectionString=\"").Append(connStr).Append("\"");

                // Any failure opening the connection jumps to the catch block, so result stays
                // false.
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

        /// <summary>
        /// Returning false tells ASP.NET not to reuse this handler instance for later requests.
        /// </summary>
        public bool IsReusable {get {return false;}}
    }
}
