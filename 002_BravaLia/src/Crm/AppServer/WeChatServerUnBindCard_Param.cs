namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 解绑会员卡请求（WeChat.unbindCard 的 data）
    /// </summary>
    public class WeChatServerUnBindCard_Param
    {
        public int procType { get; set; } //处理类型，须大于0
    }
}
