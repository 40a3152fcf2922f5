/*
 * Writes SQL-related log entries into the "DataSQL" directory. Each method joins the fixed module
 * name "SQL", the title and the function name with "--" into a prefix. It then forwards that
 * prefix, with the caller's values unchanged, to one shared writer, as Info or as Error.
 */
using BFLogFactory;
using System;
using System.Linq;
using System.Text;

namespace BravaLia.Crm.AppServer
{
    public class Log_DataSQL
    {
        /// <summary>
        /// 定义公用日志
        /// </summary>
        private static string logfileDir = "DataSQL";
        private static string modeName = "SQL";
        /// <summary>
        /// Despite its name, this writer serves the DataSQL directory. It is created from
        /// logfileDir, so that field must stay declared above it.
        /// </summary>
        static BFLogFactory.LogWriter _paymentLog = new BFLogFactory.LogWriter(logfileDir);

        /// <summary>
        /// 正常值的日志记录
        /// </summary>
        /// <param name="title">日志标题名称</param>
        /// <param name="functionName">日志函数名称</param>
        /// <param name="obj">日志记录内容,可以传入多个值</param>
        public static void Info(string title, string functionName, params Object[] obj)
        {
            // StringBuilder.Append appends nothing for a null string, so a null title gives
            // "SQL----Query" for the function name "Query".
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(modeName).Append("--");
            sb.Append(title).Append("--");
            sb.Append(functionName);
            _paymentLog.Info(sb.ToString(), obj);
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
            _paymentLog.Error(sb.ToString(), obj);
            sb.Clear(); 
            sb = null; 
        }
    }
}
