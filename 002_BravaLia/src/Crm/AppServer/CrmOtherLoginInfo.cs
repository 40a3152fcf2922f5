using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 其他平台的登录接口/Services/CrmOtherLoginInfo
    /// </summary>
    public class CrmOtherLoginInfo
    {
        public String userID = String.Empty; //必须  自客户公司提供的用户唯一识别标识.例如QQ号.等.  [a-zA-Z0-9]
        public String username = String.Empty; //必须  用户的昵称
        public String userPhoto = String.Empty; //非必须  用户的头像地址
        /// <summary>
        /// None of the listed codes is 0, so the default value matches no platform. Code 3 is also
        /// absent.
        /// </summary>
        public Int32 type = 0; //十分必须   1为支付宝 2为QQ　4，腾讯微博　5，新浪微博　６卓讯用户　7移动　8联通　9电信
        public String token = String.Empty; //令牌   七天内有效
        public String gender = String.Empty; //性别1 或者 0
    }
}
