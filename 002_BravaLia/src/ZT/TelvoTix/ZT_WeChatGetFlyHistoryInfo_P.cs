namespace BravaLia.ZT.TelvoTix
{
    /// <summary>
    /// 小程序-根据身份证ID 查询出对应的有效的航班取货信息入参
    /// </summary>
    public class ZT_WeChatGetFlyHistoryInfo_P
    {
        /// <summary>
        /// 身份证件号（必填）
        /// </summary>
        public string idNo{ get; set; }
        /// <summary>
        /// 航班号（选填）
        /// </summary>
        public string newFlightNo { get; set; }
        /// <summary>
        /// 取货单号（选填）
        /// </summary>
        public string pickupNo { get; set; }
        /// <summary>
        /// 有效离店日期（选填）yyyyMMdd
        /// </summary>
        public string  newLeaveDate { get; set; }

    }
}
