/*
 * Writes message-sending log entries into the "SendMessage" directory. Each method joins the fixed
 * module name, the title and the function name with "--" as a prefix. It then forwards that prefix
 * and the caller's values, unchanged, to one shared static LogWriter, as an info or an error
 * entry.
 */
using BFLogFactory;
using System;
using System.Linq;
using System.Text;

namespace BravaLia.Crm.AppServer
{
    public class Log_SendMessage
    {
        /// <summary>
        /// 定义公用日志
        /// </summary>
        private static string logfileDir = "SendMessage";
        private static string modeName = "发送信息";
        /// <summary>
        /// Built from logfileDir when the class initializes; that works only while logfileDir is
        /// declared above, since initializers run in textual order.
        /// </summary>
        static BFLogFactory.LogWriter _sendMsgLog = new BFLogFactory.LogWriter(logfileDir);

        /// <summary>
        /// 正常值的日志记录
        /// </summary>
        /// <param name="title">日志标题名称</param>
        /// <param name="functionName">日志函数名称</param>
        /// <param name="obj">日志记录内容,可以传入多个值</param>
        public static void Info(string title, string functionName, params Object[] obj)
        {
            // For the title "SMS" and the function name "Send", the prefix is "发送信息--SMS--Send".
            // Each call uses its own builder, so parallel calls share no buffer.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(modeName).Append("--");
            sb.Append(title).Append("--");
            sb.Append(functionName);
            _sendMsgLog.Info(sb.ToString(), obj);
            sb.Clear(); 
            sb = null; 
        }

        /// <summary>
        /// 异常值的日志记录
        /// </summary>
        /// <param name="title">日志标题名称</param>
        /// <param name="functionName">日志函数名称</param>
        /// <param name="obj">日志记录内容,可以传入多个值</param>
        public static void Error(string title, string functionName, params Object[] obj)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(modeName).Append("--");
            sb.Append(title).Append("--");
            sb.Append(functionName);
            _sendMsgLog.Error(sb.ToString(), obj);
            sb.Clear(); 
            sb = null; 
        }
    }
}
