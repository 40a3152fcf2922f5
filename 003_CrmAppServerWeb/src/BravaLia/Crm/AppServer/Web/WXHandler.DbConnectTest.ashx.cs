/*
 * Opens and closes a named database connection to test it, and builds an HTML report of the
 * provider, the connection string with its password entry cut out, and the result or the caught
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Web;
using System.Web.UI;
using Newtonsoft.Json;


namespace BravaLia.Crm.AppServer.Web
{
    public partial class WXHandler : IHttpHandler
    {
        static bool TestDbConnect(string connName, out string msg) // 测试数据库连接
        {
            bool bRet = false;
            System.Text.StringBuilder strB = new System.Text.StringBuilder();

            try
            {
                WeChatDbConnSettings dbCfgSettings = GetDbConnSettings(connName);
                strB.Append("<br> DB ProviderName=\"").Append(dbCfgSettings.ProviderName).Append("\"");

                DbConnection conn = dbCfgSettings.ProviderFactory.CreateConnection();
                conn.ConnectionString = dbCfgSettings.ConnStr;

                string s2 = dbCfgSettings.ConnStr.ToUpper();
                int i2;
                // The search uses an upper-cased copy so any casing matches, and tries the keyed
                // forms before the bare words.
                i2 = s2.IndexOf("PASSWORD=");
                if (i2 < 0) i2 = s2.IndexOf("PWD=");
                if (i2 < 0) i2 = s2.IndexOf("PASSWORD");
                if (i2 < 0) i2 = s2.IndexOf("PWD");
                s2 = dbCfgSettings.ConnStr;
                if (i2 >= 0)
                {
                    // Cuts from the key through its semicolon, so "Server=a;Pwd=x;Db=b" becomes
                    // "Server=a;Db=b"; only the first match is removed.
                    int j2 = s2.IndexOf(";", i2);
                    if (j2 >= 0) s2 = s2.Remove(i2, j2 - i2 + 1);
                    else s2 = s2.Remove(i2);
                }
                strB.Append("<br> DB ConnectionString=\"").Append(s2).Append("\"");

                conn.Open();
                conn.Close();

                strB.Append("<br>");
                strB.Append("<br> 连接到数据库成功");

                bRet = true;
            }
            catch(Exception err2)
            {
                // Any failure, even while loading the settings, lands here; msg is still set and
                // false is returned.
                strB.Append("<br>");
                strB.Append("<br> 连接到数据库失败: ");
                strB.Append("<br> ").Append(err2.ToString());
            }

            msg = strB.ToString();
            return bRet;
        }

        public bool IsReusable
        {
            get
            {
                // False means ASP.NET does not reuse this handler instance across requests.
                return false;
            }
        }
    }
}
