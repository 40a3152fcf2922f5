/*
 * Request body holding only the caller's token, empty by default.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// OAuth2/Services/GetVipCard 或  Services/GetMemberInfo
    /// </summary>
    public class ConditionOfToken
    {
        public string token { get; set; } //令牌

        public ConditionOfToken()
        {
            this.token = String.Empty;
        }
    }
}
