/*
 * Writes server-cache log entries into the "Cache" directory. Info and Error each build a
 * "module--title--function" prefix in their own StringBuilder, so concurrent calls share no
 * buffer. They then hand the prefix and the extra values to a single static LogWriter, differing
 * only in which writer method they call.
 */
using BFLogFactory;
using System;
using System.Linq;
using System.Text;

namespace BravaLia.Crm.AppServer
{
    public class Log_Cache
    {
        /// <summary>
        /// 定义公用日志
        /// </summary>
        private static string logfileDir = "Cache";
        private static string modeName = "服务器缓存";
        /// <summary>
        /// This initializer reads logfileDir, which works only because that field is declared, and
        /// so initialized, earlier in the class.
        /// </summary>
        static BFLogFactory.LogWriter _cachetLog = new BFLogFactory.LogWriter(logfileDir);

        /// <summary>
        /// 正常值的日志记录
        /// </summary>
        /// <param name="title">日志标题名称</param>
        /// <param name="functionName">日志函数名称</param>
        /// <param name="obj">日志记录内容,可以传入多个值</param>
        public static void Info(string title, string functionName, params Object[] obj)
        {
            // For the title "Load" and the function name "GetUser", the prefix is
            // "服务器缓存--Load--GetUser".
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(modeName).Append("--");
            sb.Append(title).Append("--");
            sb.Append(functionName);
            _cachetLog.Info(sb.ToString(), obj);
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
            _cachetLog.Error(sb.ToString(), obj);
            sb.Clear(); 
            sb = null; 
        }
    }
}
