/*
 * Forwards error messages to Log_Error.Error under one fixed category label, passing the message
 * and the extra argument array through unchanged.
 */
using BravaLia.Crm.AppServer;

namespace BravaLia.Log.TelvoTix
{
    public class PlatLog
    {
        /// <summary>
        /// 记录错误日志
        /// </summary>
        /// <param name="logStr"></param>
        /// <param name="paramObjectS"></param>
        public static void Error(string logStr, params object[] paramObjectS)
        {
            Log_Error.Error("平台服务异常", logStr, paramObjectS);
        }
    }
}
