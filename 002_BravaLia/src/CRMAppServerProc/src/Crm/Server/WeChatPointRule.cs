namespace CRMAppServerProc.src.Crm.Server
{
    /// <summary>
    /// 获取会员积分规则信息
    /// </summary>
    public class WeChatPointRule
    {
        /// <summary>
        /// 商家Id
        /// </summary>
        public int storeId { get; set; }
    }
}
