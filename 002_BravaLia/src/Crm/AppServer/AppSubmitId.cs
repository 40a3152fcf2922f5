/*
 * Request naming one bill by numeric id, plus an action string for it, sent with a token. Defaults
 * are empty strings and 0.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// OAuth2/Services/PostAskForVipBill
    /// </summary>
    public class AppSubmitId
    {
        public string token { get; set; }  //令牌  
        public int id { get; set; } //小票ID
        public string action { get; set; } //请求的操作

        public AppSubmitId()
        {
            this.token = String.Empty;
            this.id = 0;
            this.action = String.Empty;
        }
    }
}
