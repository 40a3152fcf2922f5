/*
 * Request body for binding a membership card to a WeChat user, identified by card or phone, SMS
 * code and WeChat ids.
 */
namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 绑卡请求（WeChat.bindCard / WeChat.bindCardAPP 的 data）
    /// </summary>
    public class WeChatBindCard
    {
        public string vipNo { get; set; }          //会员卡号，为空时按手机号查卡
        public int vipType { get; set; }           //会员卡类型
        public string mobile { get; set; }         //手机号
        public string verifyCode { get; set; }     //短信验证码
        public int storeId { get; set; }           //门店
        public string refereeMobile { get; set; }  //推荐人手机号
        public string cph { get; set; }            //车牌号
        public string openid { get; set; }
        public string unionid { get; set; }

        /// <summary>
        /// Every string property starts empty rather than null, so code reading an unset field sees
        /// an empty string; vipType and storeId default to 0.
        /// </summary>
        public WeChatBindCard()
        {
            vipNo = string.Empty;
            mobile = string.Empty;
            verifyCode = string.Empty;
            refereeMobile = string.Empty;
            cph = string.Empty;
            openid = string.Empty;
            unionid = string.Empty;
        }
    }
}
