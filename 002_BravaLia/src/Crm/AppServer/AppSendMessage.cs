/*
 * Request asking the server to send a verification code to a mobile number, by SMS or by phone
 * call as chosen in check. check defaults to 0, which selects SMS.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// APP客户端请求发送短信/OAuth2/Services/SendMessage
    /// </summary>
    public class AppSendMessage
    {
        public string mobile { get; set; } //手机号
        public string verify { get; set; } //验证码
        public string token { get; set; }  //令牌       
        public int check { get; set; }  // 操作方式 0:发送短信 1:电话

        public AppSendMessage()
        {
            this.mobile = String.Empty;
            this.verify = String.Empty;
            this.token = String.Empty;
            this.check = 0;
        }
    }
}
