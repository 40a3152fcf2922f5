/*
 * Writes electronic-stamp log entries into the "Ehoss" directory. Both methods prefix each entry
 * with the module name, the caller's title and the function name, joined by "--". They pass that
 * prefix and the extra values to one static LogWriter, which is named here by its full namespace.
 */
using System;
using System.Linq;
using System.Text;

namespace BravaLia.Crm.AppServer
{
    public class Log_Echoss
    {
        /// <summary>
        /// 定义公用日志
        /// </summary>
        private static string logfileDir = "Ehoss";
        private static string modeName = "电子印章";
        /// <summary>
        /// Built from logfileDir during static initialization, which follows declaration order, so
        /// the directory field must come first.
        /// </summary>
        static BFLogFactory.LogWriter _EchossLog = new BFLogFactory.LogWriter(logfileDir);

        /// <summary>
        /// 正常值的日志记录
        /// </summary>
        /// <param name="title">日志标题名称</param>
        /// <param name="functionName">日志函数名称</param>
        /// <param name="obj">日志记录内容,可以传入多个值</param>
        public static void Info(string title, string functionName, params Object[] obj)
        {
            // For the title "Stamp" and the function name "Verify", the prefix is
            // "电子印章--Stamp--Verify".
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(modeName).Append("--");
            sb.Append(title).Append("--");
            sb.Append(functionName);
            _EchossLog.Info(sb.ToString(), obj);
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
            _EchossLog.Error(sb.ToString(), obj);
            sb.Clear(); 
            sb = null; 
        }
    }

}
