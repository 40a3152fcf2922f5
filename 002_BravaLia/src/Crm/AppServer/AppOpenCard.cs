/*
 * Request body for opening a membership card from the app. It bundles login data, a card number,
 * profile fields, a photo address and a token.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// APP客户端开卡
    /// </summary>
    public class AppOpenCard
    {
        public string mobile { get; set; }  //手机号
        public string password { get; set; }  //密码
        public string vipCode { get; set; }  //VIP会员卡号
        public string nickname { get; set; }  //昵称
        public string sex { get; set; }  //性别，默认男
        public string birthDay { get; set; }  //生日
        public string token { get; set; }  //令牌  
        public string userPhoto { get; set; }  //用户头像  

        public AppOpenCard()
        {
            this.mobile = String.Empty;
            this.password = String.Empty;
            this.vipCode = String.Empty;
            this.nickname = String.Empty;
            // The constructor sets sex to empty as well and applies no value itself.
            this.sex = String.Empty;
            this.birthDay = String.Empty;
            this.token = String.Empty;
            this.userPhoto = String.Empty;
        }
    }
}
