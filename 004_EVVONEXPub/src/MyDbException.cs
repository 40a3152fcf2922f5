using System;

namespace EVVONEX.Pub
{
    /// <summary>
    /// 数据库操作异常：连接失败（isConnectError）或执行 SQL 出错（附带 SQL 文本）。
    /// </summary>
    public class MyDbException : Exception
    {
        public bool IsConnectError { get; private set; }
        public string SqlText { get; private set; }

        public MyDbException(string message, bool isConnectError) : base(message)
        {
            IsConnectError = isConnectError;
            SqlText = string.Empty;
        }

        // The SQL text goes into the message, so a log of e.Message shows the failing statement.
        public MyDbException(string message, string sqlText) : base(message + "\r\n SQL=" + sqlText)
        {
            SqlText = sqlText;
        }
    }
}
