/*
 * ASP.NET application-level event handlers: at startup it logs a begin entry, initialises platform
 * data, logs an end entry with the elapsed milliseconds, then registers the log queue. Shutdown
 * writes one log entry, and the error and session handlers do nothing.
 */
using System;
using System.Web;
using System.Diagnostics;
using BravaLia.Crm.AppServer;

namespace CrmAppServerWeb
{
    /// <summary>
    /// 应用程序对象，处理应用程序级别的事件
    /// </summary>
    public class Global : System.Web.HttpApplication
    {
        //应用程序（模块）启动
        void Application_Start(object sender, EventArgs e)
        {
            // 在应用程序启动时调用的代码
            Stopwatch ckWatch = new Stopwatch();
            // The timer covers only data initialisation, so queue registration is excluded from
            // the logged time.
            ckWatch.Start();

            Log_BllProc.Info("应用程序启动", "Application_Start", "BravaLia.Crm.Server Start-begin");

            //初始化系统数据
            CrmAppServerPlatform.InitiateData();

            ckWatch.Stop();
            Log_BllProc.Info("应用程序启动", "Application_Start", "BravaLia.Crm.Server Start-end", "Exctime=" + ckWatch.ElapsedMilliseconds.ToString() + "ms");
            ckWatch = null;
            // Any exception thrown while registering the log queue is swallowed, so startup
            // completes even when registration fails.
            try
            {
                BFLogFactory.LogQueue.Instance().Register();
            }
            catch
            {

            }
        }

        //应用程序（模块）结束
        void Application_End(object sender, EventArgs e)
        {
            // This log entry is the only shutdown work.
            Log_BllProc.Info("应用程序关闭", "Application_End", "BravaLia.Crm.Server Stop");
            // 在应用程序关闭时调用的代码

        }

        //应用程序异常
        void Application_Error(object sender, EventArgs e)
        {
            // 在出现未处理的错误时运行的代码

        }

        //会话启动
        void Session_Start(object sender, EventArgs e)
        {
            // 在新会话启动时运行的代码

        }

        //会话结束
        void Session_End(object sender, EventArgs e)
        {
            // 在会话结束时运行的代码。 
            // 注意: 只有在 Web.config 文件中的 sessionstate 模式设置为
            // InProc 时，才会引发 Session_End 事件。如果会话模式设置为 StateServer
            // 或 SQLServer，则不会引发该事件。
        }
    }
}
