namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Crm积分返回结果
    /// </summary>
    public class CrmReturnInfo
    {
        /// <summary>
        /// 增加积分
        /// </summary>
        public double GainCent { get; set; }

        /// <summary>
        /// 积分任务唯一标记Id
        /// </summary>
        public int ServerBillId { get; set; }

        /// <summary>
        /// 有效积分
        /// </summary>
        public double ValidCent { get; set; }
    }
}
