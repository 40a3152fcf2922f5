/*
 * Reply flag in which "Y" means done. It starts empty, which counts as not done.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// OAuth2/Services/FillSurveyBill ，根据此地址可以 填写问卷调查(是否需要填写，以及是否显示微信图片二维码)
    /// </summary>
    public class AppSuccessNote
    {
        public string success { get; set; } //Y代表已经执行，空或者其它为尚未执行

        public AppSuccessNote()
        {
            this.success = String.Empty;
        }
    }
}
