/*
 * Request body holding a mobile number and a token for a mobile and password check. Both default
 * to empty.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Services/CrmIsUserMobileAndPasssword
    /// </summary>
    public class ConditionOfMoble
    {
        public string mobile { get; set; } //手机号
        public string token { get; set; }  //令牌

        public ConditionOfMoble()
        {
            this.mobile = String.Empty;
            this.token = String.Empty;
        }
    }
}
