/*
 * Writes business-processing log entries into the "BllProc" log directory. Both static methods
 * build a prefix from the fixed module name, the caller's title and the function name, joined by
 * "--". They then pass that prefix and the caller's values, unchanged, to one shared LogWriter.
 */
using BFLogFactory;
using System;
using System.Linq;
using System.Text;

namespace BravaLia.Crm.AppServer
{
    public class Log_BllProc
    {
        /// <summary>
        /// 定义公用日志
        /// </summary>
        private static string logfileDir = "BllProc";
        private static string modeName = "业务处理";
        /// <summary>
        /// Static initializers run in textual order, so logfileDir must stay above this line. If
        /// moved below it, the writer would be built with null.
        /// </summary>
        static BFLogFactory.LogWriter _bllProcLog = new BFLogFactory.LogWriter(logfileDir);

        /// <summary>
        /// 正常值的日志记录
        /// </summary>
        /// <param name="title">日志标题名称</param>
        /// <param name="functionName">日志函数名称</param>
        /// <param name="obj">日志记录内容,可以传入多个值</param>
        public static bool Info(string title, string functionName, params Object[] obj)
        {
            // For the title "Login" and the function name "Check", the prefix built here is
            // "业务处理--Login--Check".
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(modeName).Append("--");
            sb.Append(title).Append("--");
            sb.Append(functionName);
            _bllProcLog.Info(sb.ToString(), obj);
            sb.Clear(); 
            sb = null; 
            // Always returns true, whatever the writer did.
            return true;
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
            _bllProcLog.Error(sb.ToString(), obj);
            sb.Clear(); 
            sb = null; 
        }
    }
}
