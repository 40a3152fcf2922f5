/*
 * Request body for changing a member's profile: the token identifies the member and the other
 * strings carry the new values.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Services/MemberModify
    /// </summary>
    public class AppMemberInfo
    {
        public string token { get; set; } //令牌
        public string nickname { get; set; } //昵称
        /// <summary>
        /// Sex travels as a string here, while AppVipCardInfo holds it as an int. Values passing
        /// between the two need converting.
        /// </summary>
        public string sex { get; set; } //性別
        public string vipName { get; set; } //真实姓名
        public string birthDay { get; set; } //生日
        public string address { get; set; } //地址
        public string email { get; set; } //电子邮件
        public string userPhoto { get; set; } //用户头像地址

        public AppMemberInfo()
        {
            this.token = String.Empty;
            this.nickname = String.Empty;
            this.sex = String.Empty;
            this.vipName = String.Empty;
            this.birthDay = String.Empty;
            this.address = String.Empty;
            this.email = String.Empty;
            this.userPhoto = String.Empty;
        }
    }
}
