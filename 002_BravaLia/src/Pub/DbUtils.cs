/*
 * Small helpers that let the same SQL code run on MYSQL, SYBASE and ORACLE. The system name from
 * CyDbSystem chooses the placeholder prefix, the parameter name form and the string parameter
 * type, and the readers map database nulls to fixed defaults. For databases whose character set is
 * not Chinese, the GBK overloads of GetString and AddStrInputParameterAndValue work as a pair.
 * Text is written as its GBK bytes carried as latin1 characters and read back by reversing that
 * step, so both sides must pass the same flag for a column.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using EVVONEX.Pub;

namespace BravaLia.Pub
{
    /// <summary>
    /// 数据库访问辅助：读取字段值、拼写参数占位符、添加参数、取服务器时间。
    /// 参数占位符：MYSQL / SYBASE 为 @名称，ORACLE 为 :名称。
    /// </summary>
    public static class DbUtils
    {
        // 库字符集不是中文时，中文按 GBK 字节存放在单字节（latin1）字符列中。
        private static readonly Encoding GbkEncoding = Encoding.GetEncoding(936);
        /// <summary>
        /// Code page 28591 maps each byte 0..255 to the character with the same code and back, so
        /// raw bytes pass through string columns unchanged.
        /// </summary>
        private static readonly Encoding Latin1Encoding = Encoding.GetEncoding(28591);

        public static string GetDbSystemName(IDbConnection conn)
        {
            return CyDbSystem.GetDbSystemName(conn);
        }

        public static string GetIsNullFuncName(string dbSystemName)
        {
            return CyDbSystem.GetIsNullFuncName(dbSystemName);
        }

        public static string GetDbServerTimeFuncSql(DbCommand cmd)
        {
            return CyDbSystem.GetDbServerTimeFuncSql(cmd.Connection);
        }

        /// <summary>
        /// 取数据库服务器时间（用同一连接、同一事务的新命令执行，不改动 cmd 的语句和参数）。
        /// </summary>
        public static DateTime GetDbServerTime(DbCommand cmd)
        {
            using (DbCommand timeCmd = cmd.Connection.CreateCommand())
            {
                // Sharing cmd's transaction keeps the time query inside the caller's transaction;
                // cmd's text and parameters are not touched.
                timeCmd.Transaction = cmd.Transaction;
                timeCmd.CommandText = CyDbSystem.GetDbServerTimeSelectSql(cmd.Connection);
                return Convert.ToDateTime(timeCmd.ExecuteScalar());
            }
        }

        #region 读取字段值（空值返回 0 / "" / DateTime.MinValue）
        public static int GetInt(IDataRecord reader, int index)
        {
            if (reader.IsDBNull(index)) return 0;
            // Convert throws when a non-null value cannot be converted, e.g. a text column holding
            // letters.
            return Convert.ToInt32(reader.GetValue(index));
        }

        public static double GetDouble(IDataRecord reader, int index)
        {
            if (reader.IsDBNull(index)) return 0;
            return Convert.ToDouble(reader.GetValue(index));
        }

        public static DateTime GetDateTime(IDataRecord reader, int index)
        {
            if (reader.IsDBNull(index)) return DateTime.MinValue;
            return Convert.ToDateTime(reader.GetValue(index));
        }

        public static string GetString(IDataRecord reader, int index)
        {
            if (reader.IsDBNull(index)) return string.Empty;
            return Convert.ToString(reader.GetValue(index));
        }

        /// <summary>
        /// dbCharSetIsNotChinese 时把字段的字节（二进制字段最多读 length 字节）按 GBK 解码。
        /// </summary>
        public static string GetString(IDataRecord reader, int index, bool dbCharSetIsNotChinese, int length)
        {
            if (!dbCharSetIsNotChinese) return GetString(reader, index);
            if (reader.IsDBNull(index)) return string.Empty;
            object value = reader.GetValue(index);
            byte[] bytes = value as byte[];
            // A string value is turned back into bytes through latin1, so the two GBK bytes of
            // each Chinese character, stored as two single-byte characters, decode to one
            // character again. The length limit applies only to byte[] values.
            if (bytes == null)
                bytes = Latin1Encoding.GetBytes(Convert.ToString(value));
            else if (bytes.Length > length)
                Array.Resize(ref bytes, length);
            return GbkEncoding.GetString(bytes);
        }
        #endregion

        #region 拼写参数占位符
        public static string SpellSqlParameter(IDbConnection conn, string paramName)
        {
            // Example: paramName SEQNAME gives :SEQNAME on ORACLE and @SEQNAME on MYSQL and
            // SYBASE.
            return (GetDbSystemName(conn) == "ORACLE" ? ":" : "@") + paramName;
        }

        /// <summary>
        /// 追加 prefix 和参数 paramName 的占位符。
        /// </summary>
        public static void SpellSqlParameter(IDbConnection conn, StringBuilder sql, string prefix, string paramName)
        {
            sql.Append(prefix).Append(SpellSqlParameter(conn, paramName));
        }

        /// <summary>
        /// 追加 prefix + 列名 + 运算符 + 同名参数的占位符；运算符为空时只追加 prefix 和占位符。
        /// </summary>
        public static void SpellSqlParameter(IDbConnection conn, StringBuilder sql, string prefix, string columnName, string op)
        {
            // Example: prefix " and ", column VIP_ID and op "=" give " and VIP_ID=@VIP_ID" outside
            // ORACLE; the parameter is named after the column.
            SpellSqlParameter(conn, sql, prefix, columnName, op, columnName);
        }

        public static void SpellSqlParameter(IDbConnection conn, StringBuilder sql, string prefix, string columnName, string op, string paramName)
        {
            sql.Append(prefix);
            if (!string.IsNullOrEmpty(op)) sql.Append(columnName).Append(op);
            sql.Append(SpellSqlParameter(conn, paramName));
        }
        #endregion

        #region 添加输入参数
        private static DbParameter AddParameter(DbCommand cmd, string paramName, object value)
        {
            DbParameter param = cmd.CreateParameter();
            // The name gets @ except on ORACLE, where the bare name is used; it has to match the
            // placeholder built by SpellSqlParameter. A null value is sent as DBNull.
            param.ParameterName = GetDbSystemName(cmd.Connection) == "ORACLE" ? paramName : "@" + paramName;
            param.Direction = ParameterDirection.Input;
            param.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(param);
            return param;
        }

        private static DbParameter AddParameter(DbCommand cmd, string paramName, DbType dbType, object value)
        {
            DbParameter param = AddParameter(cmd, paramName, value);
            // DbType is set after Value, so the explicit type replaces any type the provider
            // inferred from the value.
            param.DbType = dbType;
            return param;
        }

        public static void AddInputParameterAndValue(DbCommand cmd, string paramName, object value)
        {
            AddParameter(cmd, paramName, value);
        }

        public static void AddStrInputParameterAndValue(DbCommand cmd, int size, string paramName, string value)
        {
            // ORACLE strings go as AnsiString and strings on other systems as String; Size caps
            // the parameter length.
            DbType dbType = GetDbSystemName(cmd.Connection) == "ORACLE" ? DbType.AnsiString : DbType.String;
            AddParameter(cmd, paramName, dbType, value).Size = size;
        }

        /// <summary>
        /// dbCharSetIsNotChinese 时把值按 GBK 编码后的字节作为单字节字符传入（与 GetString 对应）。
        /// </summary>
        public static void AddStrInputParameterAndValue(DbCommand cmd, int size, string paramName, string value, bool dbCharSetIsNotChinese)
        {
            if (dbCharSetIsNotChinese && value != null)
                value = Latin1Encoding.GetString(GbkEncoding.GetBytes(value));
            AddStrInputParameterAndValue(cmd, size, paramName, value);
        }

        public static void AddIntInputParameterAndValue(DbCommand cmd, string paramName, int value)
        {
            AddParameter(cmd, paramName, DbType.Int32, value);
        }

        public static void AddIntInputParameterAndValue(DbCommand cmd, string paramName, string value)
        {
            // int.Parse throws on null, empty or non-numeric text before any parameter is added.
            AddParameter(cmd, paramName, DbType.Int32, int.Parse(value));
        }

        public static void AddDatetimeInputParameterAndValue(DbCommand cmd, string paramName, object value)
        {
            AddParameter(cmd, paramName, DbType.DateTime, value);
        }

        public static void AddBytesInputParameterAndValue(DbCommand cmd, string paramName, byte[] value)
        {
            AddParameter(cmd, paramName, DbType.Binary, value);
        }
        #endregion
    }
}
