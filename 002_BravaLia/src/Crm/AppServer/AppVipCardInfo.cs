/*
 * Member card and profile data sent back to the app, including the card number, type name, names,
 * a QR code address and contact fields.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Services/GetMemberInfo
    /// </summary>
    public class AppVipCardInfo
    {
        public string vipCode { get; set; } //VIP会员卡号
        public string vipTypeName { get; set; } //卡类型名称
        public string nickname { get; set; } //昵称
        public string vipName { get; set; } //会员名称
        public string QRCode { get; set; } //二维码地址   供app端进行二维码扣点  (非公开)
        public int sex { get; set; } //性别
        public string birthDay { get; set; } //出生日期
        public string address { get; set; } //地址
        public string email { get; set; } //邮箱
        public string userPhoto { get; set; } //头像图片地址
        public AppVipCardInfo()
        {
            this.vipCode = String.Empty;
            this.vipTypeName = String.Empty;
            this.nickname = String.Empty;
            this.vipName = String.Empty;
            this.QRCode = String.Empty;
            // sex is an int here and starts at -1 rather than 0, so a value that was never set
            // differs from a value of 0. AppMemberInfo carries sex as a string instead.
            this.sex = -1;
            this.birthDay = String.Empty;
            this.address = String.Empty;
            this.email = String.Empty;
            this.userPhoto = String.Empty;
        }
    }
}
