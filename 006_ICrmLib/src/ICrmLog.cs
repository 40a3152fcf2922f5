/*
 * Writes library log entries through one shared LogWriter bound to the "ICrm" folder. Both methods
 * build a message prefix from the fixed module name, the caller's title and the function name.
 * They then pass the remaining arguments unchanged to the writer at the matching level.
 */
using System.Linq;
using System.Text;

using BFLogFactory;
namespace ICrmLib
{
    /// <summary>
    /// 日志类
    /// </summary>
    class ICrmLog
    {
        /// <summary>
        /// 日志文件夹
        /// </summary>
        private static string logfileDir = "ICrm";

        /// <summary>
        /// 模块名称
        /// </summary>
        private static string modeName = "微信Crm业务";

        /// <summary>
        /// Crm业务日志
        /// </summary>
        private static LogWriter _crmLog = new LogWriter(logfileDir);

        /// <summary>
        /// Info日志信息
        /// </summary>
        /// <param name="title"></param>
        /// <param name="functionName"></param>
        /// <param name="obj"></param>
        public static void Info(string title, string functionName,  params object[] obj)
        {
            // Parts are joined with "--", so title "Crm调用" and function "GetVip" give the message
            // "微信Crm业务--Crm调用--GetVip".
            StringBuilder logsb = new StringBuilder();
            logsb.Append(modeName).Append("--");
            logsb.Append(title).Append("--");
            logsb.Append(functionName);
            _crmLog.Info(logsb.ToString(), obj);
            logsb.Clear();
            logsb = null;
        }

        /// <summary>
        /// Error日志信息
        /// </summary>
        /// <param name="title"></param>
        /// <param name="functionName"></param>
        /// <param name="obj"></param>
        public static void Error(string title, string functionName, params object[] obj)
        {
            StringBuilder logsb = new StringBuilder();
            logsb.Append(modeName).Append("--");
            logsb.Append(title).Append("--");
            logsb.Append(functionName);
            // Same prefix layout as Info, sent at Error level with obj forwarded as-is.
            _crmLog.Error(logsb.ToString(), obj);
            logsb.Clear();
            logsb = null;
        }

        
    }
}
