namespace CRMAppServerProc.src.Crm.Server
{
    /// <summary>
    /// 获取会员规则信息
    /// </summary>
    public class WeChatGetMemberRuleInfo
    {
        /// <summary>
        /// Member type used to select which rule set is returned; the paired type field narrows it
        /// further.
        /// </summary>
        public int vipType { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public int type { get; set; }
    }
}
