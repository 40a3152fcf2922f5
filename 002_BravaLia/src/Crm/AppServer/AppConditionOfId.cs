/*
 * Request body carrying a token and a single numeric ID, with an empty string and 0 as defaults.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// OAuth2/Services/IsComplaintAndVote
    /// </summary>
    public class AppConditionOfId
    {
        public string token { get; set; }  //令牌  
        public int id { get; set; } //ID

        public AppConditionOfId()
        {
            this.token = String.Empty;
            this.id = 0;
        }
    }
}
