namespace CRMAppServerProc.src.Crm.Server
{
    /// <summary>
    /// 提交礼品兑换，用来填充积分接口的数据
    /// </summary>
    public class SubmitGiftByCent
    {
        /// <summary>
        /// 礼品Id
        /// </summary>
        public int giftId { get; set; }
        /// <summary>
        /// 礼品数量
        /// </summary>
        public int giftNumber { get; set; }
        /// <summary>
        /// 单据ID
        /// </summary>
        public int billId { get; set; }
        /// <summary>
        /// 交易类型：1-兑换；2-送积分记录；3-取消记录
        /// </summary> 
        public int type { get; set; }
        /// <summary>
        /// 使用积分数
        /// </summary> 
        public double payjf { get; set; }
        /// <summary>
        /// 实付金额
        /// </summary> 
        public double payje { get; set; }
        /// <summary>
        /// 配送方式
        /// </summary> 
        public int fhfs { get; set; }
        /// <summary>
        /// 会员收货地址记录标识
        /// </summary> 
        public int addjlbh { get; set; }

        /// <summary>
        /// Sets every numeric field to zero explicitly, which matches the CLR defaults, so a
        /// request that fills nothing sends giftId 0, giftNumber 0 and type 0. Type 0 is none of
        /// the listed trade types 1 to 3, so callers must always set type. addjlbh is not reset
        /// here and also defaults to 0.
        /// </summary>
        public SubmitGiftByCent()
        {
            giftId = 0;
            giftNumber = 0;
            billId = 0;
            type = 0;
            payjf = 0d;
            payje = 0d;
            fhfs = 0;
        }
    }
}
