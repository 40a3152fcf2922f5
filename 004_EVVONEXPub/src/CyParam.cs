/*
 * Wraps one DbParameter that belongs to a CyQuery's command, and keeps its own copies of the name,
 * direction, type, size and value. Setters and the SetParamValue overloads always update those
 * fields, but they reach the database parameter only after a CreateDbParameter overload has
 * created and added it. The typed As* getters read the underlying parameter, so before creation
 * they return defaults. The typed setters choose a DbType and size and then go through
 * SetParamValue. Parameter naming follows the query's ParamSynbol.
 */
#region Using Directives
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
#endregion

namespace EVVONEX.Pub
{
    /// <summary>
    /// Represents a SQL statement or stored procedure parameter.
    /// 这个类用于操作SQL查询或存储过程参数的一个类。
    /// </summary>
    public class CyParam
    {
        public const char SybaseParamSymbol = '@';		// Sybase、Microsoft SQL Server数据库参数标识符
        public const char OdbcOleParamSymbol = '?';		// ODBC、OLE数据库参数标识符	
        public const char CommonParamSymbol = ':';      // 其它常用数据库参数标识符
        /// <summary>
        /// Owning query; CreateDbParameter and the AsString and AsChineseString setters dereference
        /// it, so it must be non-null before they run.
        /// </summary>
        public CyQuery query = null;                    // 参数所属查询对象
        private DbParameter param = null;				// 数据库参数对象	
        private ParameterDirection direction = System.Data.ParameterDirection.Input;	// 参数方向（传入）
        /// <summary>
        /// Position returned by Parameters.Add; it stays 0 until a parameter is created.
        /// </summary>
        private int index = 0;                          // 参数在参数列表中的位置
        private string name = String.Empty;             // 参数名
        private DbType dataType = DbType.String;        // 参数数据类型
        private int size = 0;                           // 参数大小（字节数）
        private object paramValue = null;               // 参数值

        public CyParam(CyQuery query)
        {
            this.query = query;
        }

        /// <summary>
        /// Builds the parameter from the size, type and value already held in the fields, so values
        /// set earlier through DataType, Size or Value carry over. Direction is always Input here,
        /// whatever the direction field holds.
        /// </summary>
        public DbParameter CreateDbParameter(string name)
        {
            this.name = name;
            param = query.Command.CreateParameter();
            // With ':' the bare name is used; with '@' the symbol is prefixed, so "id" becomes
            // "@id"; any other symbol, such as '?', also uses the bare name.
            if (query.ParamSynbol.Equals(':'))
                param.ParameterName = name; 
            else if (query.ParamSynbol.Equals('@'))
                param.ParameterName = query.ParamSynbol.ToString() + name;
            else
                param.ParameterName = name;
            param.Direction = ParameterDirection.Input;
            param.Size = size;
            param.DbType = dataType;
            param.Value = paramValue;
            // Each call adds another parameter to the command, and this object then tracks only
            // the most recent one.
            index = query.Command.Parameters.Add(param);
            return param;
        }

        /// <summary>
        /// Stores all five arguments first, so later getters and the shorter SetParamValue
        /// overloads reuse them.
        /// </summary>
        public DbParameter CreateDbParameter(string name, ParameterDirection direction, DbType dataType, int dataSize, object paramValue)
        {
            this.name = name;
            this.direction = direction;
            this.dataType = dataType;
            this.size = dataSize;
            this.paramValue = paramValue;
            param = query.Command.CreateParameter();
            // For symbols other than ':' or '@', this overload leaves ParameterName as
            // CreateParameter produced it.
            if (query.ParamSynbol.Equals(':'))
                param.ParameterName = name;
            else if (query.ParamSynbol.Equals('@')) 
                param.ParameterName = query.ParamSynbol.ToString() + name;
            param.Direction = direction;
            param.Size = dataSize;
            param.DbType = dataType;
            param.Value = paramValue;
            index = query.Command.Parameters.Add(param);
            return param;
        }

        /// <summary>
        /// 返回参数的数据流向（只读）。
        /// </summary>
        /// <value>参数方向：Input | Output | InputOutput | ReturnValue。</value>
        public ParameterDirection Direction
        {
            get { return direction; }
        }

        /// <summary>
        /// 参数在数据库参数对象集合中的索引值（只读）。
        /// </summary>
        public int Index
        {
            get { return index; }
        }

        /// <summary>
        /// 返回或设置参数名。
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// 返回或设置数据库参数的数据类型。
        /// </summary>
        public DbType DataType
        {
            get { return dataType; }
            // Before the parameter exists, the new type is kept only in the field, and the first
            // CreateDbParameter overload picks it up.
            set 
            {
                dataType = value;
                if (param != null) param.DbType = dataType;
            }
        }

        /// <summary>
        /// 返回或设置数据库参数的大小（字节数）。
        /// </summary>
        public int Size
        {
            get { return size; }
            set 
            { 
                size = value;
                if (param != null) param.Size = size;
            }
        }

        public object Value
        {
            get { return paramValue; }
            set { SetParamValue(value); }
        }

        /// <summary>
        /// 设置数据库参数的数据类型、大小和值。
        /// </summary>
        public void SetParamValue(DbType dataType, int size, object paramValue)
        {
            this.dataType = dataType;
            this.size = size;
            this.paramValue = paramValue;
            if (param != null)
            {
                param.DbType = dataType;
                param.Size = size;
                param.Value = paramValue;
            }
        }

        /// <summary>
        /// Keeps the stored size and rewrites it to the parameter together with the new type and
        /// value.
        /// </summary>
        public void SetParamValue(DbType dataType, object paramValue)
        {
            this.dataType = dataType;
            this.paramValue = paramValue;
            if (param != null)
            {
                param.DbType = dataType;
                param.Size = size;
                param.Value = paramValue;
            }
        }

        /// <summary>
        /// Also pushes the stored DbType and Size again, so the parameter matches the fields after
        /// the call.
        /// </summary>
        public void SetParamValue(object paramValue)
        {
            this.paramValue = paramValue;
            if (param != null)
            {
                param.DbType = dataType;
                param.Size = size;
                param.Value = paramValue;
            }
        }

        /// <summary>
        /// 将一个数据库参数设置Null值。
        /// </summary>
        public void SetNull()
        {
            // The field becomes null, but the parameter gets DBNull.Value, so the Value getter
            // returns null while the typed getters see DBNull.
            paramValue = null;
            if (param != null) param.Value = DBNull.Value;
        }

        /// <summary>
        /// 返回或设置数据库参数（Integer）。
        /// </summary>
        public int AsInteger
        {
            // Parses the value's text, so a stored string "42" yields 42, and non-numeric text
            // throws FormatException. The setter passes size 0.
            get { if (param == null || param.Value == null || param.Value == DBNull.Value) return 0; else return int.Parse(param.Value.ToString()); }
            set { SetParamValue(DbType.Int32, 0, value); }
        }

        /// <summary>
        /// 返回或设置数据库参数（String）。
        /// </summary>
        public string AsString
        {
            // DBNull.Value.ToString() is an empty string, so a null parameter also reads as
            // String.Empty.
            get { if (param == null || param.Value == null) return String.Empty; else return param.Value.ToString(); }
            set 
            {
                DbType dataType = DbType.String;
                // Oracle connections get AnsiString. The size is the character count, so "abc"
                // gives Size 3.
                if (CyDbSystem.GetDbSystemName(query.Connection) == "ORACLE") dataType = DbType.AnsiString;
                if (value == null)
                    SetParamValue(dataType, 0, null);
                else
                    SetParamValue(dataType, value.Length, value);
            }
        }

        /// <summary>
        /// 返回或设置数据库参数（String）。
        /// </summary>
        public string AsChineseString
        {
            get { if (param == null || param.Value == null) return String.Empty; else return param.Value.ToString(); }
            set
            {
                DbType dataType = DbType.String;
                if (CyDbSystem.GetDbSystemName(query.Connection) == "ORACLE") dataType = DbType.AnsiString;
                if (value == null)
                    SetParamValue(dataType, 0, null);
                else
                {
                    // Re-encodes the text from UTF-16 into code page 936 bytes, which are sent as
                    // Binary with the byte count as size. ASCII characters take one byte and
                    // Chinese characters two, so "a中" gives Size 3. The Oracle type choice above
                    // applies only to the null case.
                    byte[] aecs_Value = System.Text.Encoding.Convert(
                        System.Text.Encoding.Unicode,
                        System.Text.Encoding.GetEncoding(936),
                        System.Text.Encoding.Unicode.GetBytes(value));
                    SetParamValue(DbType.Binary, aecs_Value.Length, aecs_Value);
                }
            }
        }

        /// <summary>
        /// 返回或设置数据库参数（Float）。
        /// </summary>
        public double AsFloat
        {
            // double.Parse uses the current culture, so the decimal separator in the stored text
            // must match it.
            get { if (param == null || param.Value == null || param.Value == DBNull.Value) return 0; else return double.Parse(param.Value.ToString()); }
            set { SetParamValue(DbType.Double, 0, value); }
        }

        /// <summary>
        /// 返回或设置数据库参数（Currency）。
        /// </summary>
        public decimal AsCurrency
        {
            // Same parsing as AsDecimal; only the DbType the setter applies differs.
            get { if (param == null || param.Value == null || param.Value == DBNull.Value) return 0M; else return decimal.Parse(param.Value.ToString()); }
            set { SetParamValue(DbType.Currency, 0, value); }
        }

        /// <summary>
        /// 返回或设置数据库参数（Decimal）。
        /// </summary>
        public decimal AsDecimal
        {
            get { if (param == null || param.Value == null || param.Value == DBNull.Value) return 0M; else return decimal.Parse(param.Value.ToString()); }
            set { SetParamValue(DbType.Decimal, 0, value); }
        }

        /// <summary>
        /// 返回或设置数据库参数（DateTime）。
        /// </summary>
        public DateTime AsDateTime
        {
            // Cast rather than parse: the stored value must be a boxed DateTime or an
            // InvalidCastException follows. Null or DBNull reads as DateTime.MinValue.
            get { if (param == null || param.Value == null || param.Value == DBNull.Value) return DateTime.MinValue; else return (DateTime)param.Value; }
            set { SetParamValue(DbType.DateTime, 0, value); }
        }
    }
}
