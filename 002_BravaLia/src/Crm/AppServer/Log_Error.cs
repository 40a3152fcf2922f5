/*
 * Writes program-error log entries into the "Error" directory. Each method builds a
 * "module--title--function" prefix and forwards it, with the caller's values unchanged, to one
 * shared LogWriter. Info entries also land in this error directory, since both methods use the
 * same writer.
 */
using BFLogFactory;
using System;
using System.Linq;
using System.Text;

namespace BravaLia.Crm.AppServer
{
    public class Log_Error
    {
        /// <summary>
        /// 定义公用日志
        /// </summary>
        private static string logfileDir = "Error";
        private static string modeName = "程序错误异常";
        /// <summary>
        /// Created from logfileDir during static initialization in declaration order; reordering
        /// the two fields would pass null here.
        /// </summary>
        static BFLogFactory.LogWriter _errorLog = new BFLogFactory.LogWriter(logfileDir);

        /// <summary>
        /// 正常值的日志记录
        /// </summary>
        /// <param name="title">日志标题名称</param>
        /// <param name="functionName">日志函数名称</param>
        /// <param name="obj">日志记录内容,可以传入多个值</param>
        public static bool Info(string title, string functionName, params Object[] obj)
        {
            // For the title "Pay" and the function name "Submit", the prefix is
            // "程序错误异常--Pay--Submit".
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(modeName).Append("--");
            sb.Append(title).Append("--");
            sb.Append(functionName);
            _errorLog.Info(sb.ToString(), obj);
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
            _errorLog.Error(sb.ToString(), obj);
            sb.Clear(); 
            sb = null; 
        }
    }
}
