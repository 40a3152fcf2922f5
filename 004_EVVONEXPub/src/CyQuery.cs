/*
 * Wraps a DbCommand and one forward-only DbDataReader into a cursor. Callers fill SQL line by
 * line, add parameters through ParamByName, call Open to execute and move to the first row, then
 * walk the rows with Eof, FieldByName and Next. The parameter symbol is fixed at construction from
 * the connection's system name. SqlText rewrites placeholders only when that symbol differs from
 * the common one. Open closes any earlier reader first, so one query object can be reopened with
 * new SQL or parameter values.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace EVVONEX.Pub
{
    /// <summary>
    /// 查询对象：SQL 文本按行组成，参数以 :NAME 写在 SQL 中，按数据库换成其参数标识符。
    /// </summary>
    public class CyQuery
    {
        public DbConnection Connection { get; }
        public DbCommand Command { get; }
        public char ParamSynbol { get; }
        public List<string> SQL { get; } = new List<string>();
        public CyParams Params { get; }
        private DbDataReader reader;
        private bool eof = true;

        public CyQuery(DbConnection connection)
        {
            Connection = connection;
            Command = connection.CreateCommand();
            ParamSynbol = CyDbSystem.GetDbSystemName(connection) == "ORACLE" ? CyParam.CommonParamSymbol : CyParam.SybaseParamSymbol;
            Params = new CyParams(this);
        }

        /// <summary>执行用的 SQL 文本：:NAME 换成本库的参数标识符。</summary>
        public string SqlText
        {
            get
            {
                string text = string.Join(Environment.NewLine, SQL);
                // The lookbehind skips a colon that follows another colon or a word character, so
                // "::" casts and times such as 12:30 stay as written; :ID becomes the symbol
                // followed by ID.
                return ParamSynbol == CyParam.CommonParamSymbol ? text : Regex.Replace(text, @"(?<![:\w]):(\w+)", ParamSynbol + "$1");
            }
        }

        public CyParam ParamByName(string name)
        {
            // Names match case-insensitively, so :id and :ID share one parameter; a missing one is
            // created and added.
            CyParam param = Params.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            if (param == null)
            {
                param = new CyParam(this);
                param.CreateDbParameter(name);
                Params.Add(param);
            }
            return param;
        }

        public void Open()
        {
            Close();
            Command.CommandText = SqlText;
            reader = Command.ExecuteReader();
            // eof is true right after Open when the result has no rows.
            eof = !reader.Read();
        }

        /// <summary>
        /// The same as Eof, so it tests for an empty result only when checked right after Open.
        /// </summary>
        public bool IsEmpty => Eof;

        public bool Eof => reader == null || eof;

        public void Next()
        {
            if (!Eof) eof = !reader.Read();
        }

        /// <summary>
        /// Reads from the current row; the wrapper turns DBNull into null.
        /// </summary>
        public CyField FieldByName(string name) => new CyField(reader[name]);

        public void Close()
        {
            if (reader != null) reader.Dispose();
            reader = null;
            eof = true;
        }
    }

    public class CyParams : List<CyParam>
    {
        private readonly CyQuery query;

        public CyParams(CyQuery query)
        {
            this.query = query;
        }

        /// <summary>
        /// The new modifier hides List.Clear instead of overriding it, so the command's parameters
        /// are cleared only when Clear is called through a CyParams reference.
        /// </summary>
        public new void Clear()
        {
            base.Clear();
            query.Command.Parameters.Clear();
        }
    }

    /// <summary>当前行的一个字段值。</summary>
    public class CyField
    {
        private readonly object value;

        public CyField(object value)
        {
            this.value = value == DBNull.Value ? null : value;
        }

        public string AsString => value == null ? string.Empty : value.ToString();
        public int AsInteger => value == null ? 0 : Convert.ToInt32(value);
        public double AsFloat => value == null ? 0 : Convert.ToDouble(value);
        public DateTime AsDateTime => value == null ? DateTime.MinValue : Convert.ToDateTime(value);

        /// <summary>GBK（代码页936）存放的中文文本，最长 length 个字符。</summary>
        public string GetChineseString(int length)
        {
            // A byte[] value is decoded as GBK; any other value goes through AsString. The cut
            // counts characters, not bytes.
            string text = value is byte[] bytes ? System.Text.Encoding.GetEncoding(936).GetString(bytes) : AsString;
            return text.Length > length ? text.Substring(0, length) : text;
        }
    }
}
