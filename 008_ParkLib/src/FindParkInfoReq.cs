namespace ParkLib
{
    /// <summary>
    /// Request body for looking up and paying a vehicle's parking fee at a car park. Field names
    /// follow the remote wire format, so renaming them changes what gets serialized.
    /// </summary>
    public class FindParkInfoReq
    {       
        /// <summary>
        /// 车牌号
        /// </summary>
        public string plateNum;
        /// <summary>
        /// 车牌颜色
        /// </summary>
        public string plateNumColor;
        /// <summary>
        /// 车子入场时间
        /// </summary>
        public string otime;
        /// <summary>
        /// 请求url
        /// </summary>
        public string Url;

        /// <summary>
        ///  总金额,subMoney+benefit之和
        /// </summary>
        public double money;

        /// <summary>
        /// 自定义优惠金额 (如分享 关注等)
        /// </summary>
        public double saleMoney;

        /// <summary>
        /// 支付方式，0现金，1余额，2微信(自定义为*10倍)，3支付宝(自定义为*10倍),4翼支付(自定义为*10倍)
        /// </summary>
        public byte payType;

        /// <summary>
        /// 订单号
        /// </summary>
        public string orderNo;

        /// <summary>
        /// 交易单号
        /// </summary>
        public string tradeNo;
        /// <summary>
        /// 实际需要支付金额(支付时传入,不传则按money处理)
        /// </summary>
        public string realMoney;

        /// <summary>
        /// 支付时间,线上支付时需传入 单位：秒
        /// </summary>
        public long payTime;

        /// <summary>
        /// 减免小时
        /// </summary>
        public double reduceCost;

        /// <summary>
        ///优惠方式： 1:按金额优惠 小于当前计费金额
        ///2:按小时数优惠 0：无
        /// </summary>
        public int saleType;

        /// <summary>
        /// 优惠时间(小时数优惠时需要传 整数)
        /// </summary>
        public double saleValue;

        /// <summary>
        /// 预离场时间
        /// </summary>
        public long endDate;
    }
}
