/*
 * Reply telling the app which numbered state applies and what text to show. A fresh instance has
 * status 0, which lies outside the documented 1–5 range.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// OAuth2/Services/IsComplaintAndVote
    /// </summary>
    public class AppSubmitStatus
    {
        public int status { get; set; }//状态，1代表还没操作 。2代表速判通过，不需要填写投诉。 3代表未结案，需要继续投诉。4代表已经投诉过。 5代表已经投票过。
        public string prompt { get; set; }//显示给用户看的提示

        public AppSubmitStatus()
        {
            this.status = 0;
            this.prompt = String.Empty;
        }
    }
}
