namespace ICrmLib.Model.vipCard
{
    /// <summary>
    /// 取消绑定会员
    /// </summary>
    public class CRM_VIP_CANCLEBIND_P
    {
        /// <summary>
        /// 会员卡电话(二选一必填)
        /// </summary>
        public string mobile;
        /// <summary>
        /// 会员卡号(二选一必填)
        /// </summary>
        public string vipCode;
        /// <summary>
        /// unionId
        /// </summary>
        public string unionId;
    }
}
