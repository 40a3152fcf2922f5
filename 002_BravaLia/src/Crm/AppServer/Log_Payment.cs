/*
 * Writes payment log entries into the "Payment" directory. Info and Error build the same
 * "module--title--function" prefix in a fresh StringBuilder per call, then pass it and the
 * caller's values to one static LogWriter. The two methods differ only in the writer method they
 * call.
 */
using BFLogFactory;
using System;
using System.Linq;
using System.Text;

namespace BravaLia.Crm.AppServer
{
    public class Log_Payment
    {
        /// <summary>
        /// 定义公用日志
        /// </summary>
        private static string logfileDir = "Payment";
        private static string modeName = "支付";
        /// <summary>
        /// Static fields initialize in declaration order, so logfileDir must stay declared before
        /// this writer or the writer gets null.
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
            // For the title "Order" and the function name "Notify", the prefix is
            // "支付--Order--Notify". A null title would give "支付----Notify".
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
