/*
 * Reply carrying an SMS validity period as a public string field, empty at first.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 获取短信验证时间/OAuth2/Services/MsgValidSeconds
    /// </summary>
    public class AppMessageValidSeconds
    {
        public string seconds = String.Empty;  //为空
    }
}
