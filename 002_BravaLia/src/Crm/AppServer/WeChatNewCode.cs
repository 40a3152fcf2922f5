namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 提交拉新码请求：newCode 为 DES 加密的拉新会员id
    /// </summary>
    public class WeChatNewCode
    {
        public string newCode { get; set; }
    }
}
