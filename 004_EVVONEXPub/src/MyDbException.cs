/*
 * Carries a database failure. The first constructor flags a connection error and sets Sql to
 * empty. The second stores the failing statement, turns null into an empty string and leaves
 * IsConnError false.
 */
using System;

namespace EVVONEX.Pub
{
    /// <summary>
    /// 数据库操作异常：连接失败（isConnectError）或执行 SQL 出错（附带 SQL 文本）。
    /// </summary>
    public class MyDbException : Exception
    {
        public bool IsConnError { get; private set; }
        public string Sql { get; private set; }

        public MyDbException(string message, bool isConnError) : base(message)
        {
            IsConnError = isConnError;
            Sql = string.Empty;
        }

        public MyDbException(string message, string sql) : base(message)
        {
            Sql = sql ?? string.Empty;
        }
    }
}
