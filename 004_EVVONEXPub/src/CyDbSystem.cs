/*
 * Maps a connection to one of three system names by its type name and derives SQL dialect pieces
 * from that name. Every lookup falls back to the ORACLE form, so any provider not recognised as
 * MYSQL or SYBASE gets Oracle syntax.
 */
using System.Data;

namespace EVVONEX.Pub
{
    /// <summary>
    /// 数据库系统相关：系统名称（MYSQL / SYBASE / ORACLE）及各系统的函数名、取服务器时间的 SQL。
    /// </summary>
    public static class CyDbSystem
    {
        public static string GetDbSystemName(IDbConnection conn)
        {
            // Example: a type name containing MySqlClient gives MYSQL;
            // System.Data.SqlClient.SqlConnection gives SYBASE through SQLCLIENT; any other type
            // gives ORACLE.
            string typeName = conn.GetType().FullName.ToUpper();
            if (typeName.Contains("MYSQL")) return "MYSQL";
            if (typeName.Contains("SYBASE") || typeName.Contains("SQLCLIENT")) return "SYBASE";
            return "ORACLE";
        }

        public static string GetIsNullFuncName(string dbSystemName)
        {
            switch (dbSystemName)
            {
                case "MYSQL": return "ifnull";
                case "SYBASE": return "isnull";
                default: return "nvl";
            }
        }

        public static string GetIsNullFuncName(IDbConnection conn)
        {
            return GetIsNullFuncName(GetDbSystemName(conn));
        }

        public static string GetDataLengthFuncName(IDbConnection conn)
        {
            // Only SYBASE uses datalength; MYSQL and ORACLE both use length.
            return GetDbSystemName(conn) == "SYBASE" ? "datalength" : "length";
        }

        /// <summary>
        /// SQL 表达式：数据库服务器当前时间。
        /// </summary>
        public static string GetDbServerTimeFuncSql(string dbSystemName)
        {
            switch (dbSystemName)
            {
                case "MYSQL": return "now()";
                case "SYBASE": return "getdate()";
                default: return "sysdate";
            }
        }

        public static string GetDbServerTimeFuncSql(IDbConnection conn)
        {
            return GetDbServerTimeFuncSql(GetDbSystemName(conn));
        }

        /// <summary>
        /// 取数据库服务器当前时间的完整查询语句。
        /// </summary>
        public static string GetDbServerTimeSelectSql(IDbConnection conn)
        {
            string dbSystemName = GetDbSystemName(conn);
            string sql = "select " + GetDbServerTimeFuncSql(dbSystemName);
            // Only ORACLE needs a FROM clause, giving select sysdate from dual; MYSQL gives select
            // now().
            if (dbSystemName == "ORACLE") sql += " from dual";
            return sql;
        }
    }
}
