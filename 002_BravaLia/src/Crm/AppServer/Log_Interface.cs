/*
 * Writes entries for the WeChat service interface into the "Interface" directory. Each method
 * joins the module name, title and function name with "--" and forwards that prefix and the extra
 * values to one static writer. Log_TelvoTix inherits this class, so calls made through that name
 * use these same methods and this same log.
 */
using BFLogFactory;
using System;

namespace BravaLia.Crm.AppServer
{
    public class Log_Interface
    {

        /// <summary>
        /// 定义公用日志
        /// </summary>
        private static string logfileDir = "Interface";
        private static string modeName = "微信服务接口";
        /// <summary>
        /// Relies on logfileDir being initialized first, which holds only while it is declared
        /// above this field.
        /// </summary>
        static BFLogFactory.LogWriter _interfaceLog = new BFLogFactory.LogWriter(logfileDir);

        /// <summary>
        /// 正常值的日志记录
        /// </summary>
        /// <param name="title">日志标题名称</param>
        /// <param name="functionName">日志函数名称</param>
        /// <param name="obj">日志记录内容,可以传入多个值</param>
        public static void Info(string title, string functionName, params Object[] obj)
        {
            // For the title "Menu" and the function name "Pull", the prefix is
            // "微信服务接口--Menu--Pull".
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(modeName).Append("--");
            sb.Append(title).Append("--");
            sb.Append(functionName);
            _interfaceLog.Info(sb.ToString(), obj);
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
            _interfaceLog.Error(sb.ToString(), obj);
            sb.Clear(); 
            sb = null; 
        }
    }
}
