namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 同手机号的会员卡切换请求（WeChat.changeCardBySamePhone 的 data）
    /// </summary>
    public class WeChatChangeCardBySamePhone_Param
    {
        public int newVipId { get; set; } //切换到的会员id
    }
}
