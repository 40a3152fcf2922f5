namespace ParkLib.ketuo
{
    /// <summary>
    /// 合创停车接口基础类-请求基础类
    /// </summary>
    public class KETUOParkBase
    {
        public string appId { get; set; }
        public string key { get; set; }
        public int parkId { get; set; }
        public string serviceCode { get; set; }
        public string ts { get; set; }
        public string reqId { get; set; }
        /// <summary>
        /// 合创停车接口基础类
        /// </summary>
        public KETUOParkBase()
        {
            // Strings start empty, so an unset member serializes as "" instead of null; parkId
            // starts at 0.
            appId = string.Empty;
            key = string.Empty;
            parkId = 0;
            serviceCode = string.Empty;
            ts = string.Empty;
            reqId = string.Empty;
        }
    }
    /// <summary>
    /// 合创停车接口基础类-返回基础类
    /// </summary>
    public class KETUOParkResBase
    {
        /// <summary>
        /// A reply without resCode leaves 0, which looks the same as an explicit 0.
        /// </summary>
        public int resCode { get; set; }
        public string resMsg { get; set; }
        /// <summary>
        /// 合创停车接口返回基础类
        /// </summary>
        public KETUOParkResBase()
        {
            resCode = 0;
            resMsg = string.Empty;
        }
    }

    #region "停车查询接口"
    /// <summary>
    /// 合创停车查询接口请求类型
    /// </summary>
    public class KETUOParkInfoReq : KETUOParkBase
    {
        public string plateNo { get; set; }
        public int freeTime { get; set; }
        public int freeMoney { get; set; }
        public KETUOParkInfoReq()
        {
            // Same empty-string and zero defaults as the base class.
            plateNo = string.Empty;
            freeTime = 0;
            freeMoney = 0;
        }
    }
    /// <summary>
    /// 合创停车查询接口返回类型
    /// </summary>
    public class KETUOParkInfoRes : KETUOParkResBase
    { 
    /// <summary>
    /// Must arrive as a JSON string. Json.NET cannot bind an object or array to a string member, so
    /// a nested object fails deserialization. Turning this text into KETUOParkInfoData takes a
    /// second parse.
    /// </summary>
    public string data;

    }
    /// <summary>
    /// 合创停车查询返回数据信息
    /// </summary>
    public class KETUOParkInfoData
    {
        /// <summary>
        /// 停车场id
        /// </summary>
        public string parkId;
        /// <summary>
        /// 停车场名称
        /// </summary>
        public string parkName;
        /// <summary>
        /// 订单编号
        /// </summary>
        public string orderNo;
        /// <summary>
        /// 车牌号
        /// </summary>
        public string plateNo;
        /// <summary>
        /// 车辆入场时间
        /// </summary>
        public string entryTime;
        /// <summary>
        /// 已停时间
        /// </summary>
        public int elapsedTime;
        /// <summary>
        /// 支付时间
        /// </summary>
        public string payTime;
        /// <summary>
        /// 停车金费用
        /// </summary>
        public double totalAmount;
        /// <summary>
        /// 抵扣金额
        /// </summary>
        public double deductionAmount;
        /// <summary>
        /// 已支付金额
        /// </summary>
        public double paidAmount;
        /// <summary>
        /// 支付金额
        /// </summary>
        public double payable;
        /// <summary>
        /// 延期时间
        /// </summary>
        public int delayTime;
        /// <summary>
        /// 路口通行ID
        /// </summary>
        public string trafficId;
    }
    #endregion

    #region "支付通知接口"
    /// <summary>
    /// 合创停车支付通知接口请求类型
    /// </summary>
    public class PayNoteReqBody : KETUOParkBase
    {
        /// <summary>
        /// Inherits KETUOParkBase, so serializing it also writes appId, key, parkId, serviceCode,
        /// ts and reqId. Classes of the same name exist in ParkLib.hkws and ParkLib.BSG1, so a file
        /// importing two of these namespaces must qualify the name.
        /// </summary>
        public string OrderID;

        /// <summary>
        /// Amounts are int, unlike the double amounts of KETUOParkInfoData. A cast truncates, e.g.
        /// 9.99 becomes 9.
        /// </summary>
        public int PayWay;
        public int Amount;
        public int DeductionAmount;
        public string OnLineOrderID;
        public string Url;
        public string PayTime;
        public string apiurl;
        public string token;
        public string signKey;

    }
    /// <summary>
    /// 停车库查询是否黑名单接口返回下行数据结构
    /// </summary>
    public class PunitInfoData
    {

        /// <summary>
        /// Same shape as ParkLib.hkws.PunitInfoData but a separate type; one cannot be assigned to
        /// the other.
        /// </summary>
        public int status;

    }

    /// <summary>
    /// 合创停车支付通知接口请求类型
    /// </summary>
    public class KETUOPayNoteReq : KETUOParkBase
    {
        /// <summary>
        /// 支付金额
        /// </summary>
        public int payableAmount { get; set; }
        /// <summary>
        /// 支付时间
        /// </summary>
        public string payTime { get; set; }
        /// <summary>
        /// 免费小时数
        /// </summary>
        public int freeTime { get; set; }
        /// <summary>
        /// 免费金额
        /// </summary>
        public int freeMoney { get; set; }
        /// <summary>
        /// 订单编号
        /// </summary>
        public string orderNo { get; set; }
        /// <summary>
        /// 总优惠金额
        /// </summary>
        public int amount { get; set; }
        /// <summary>
        /// 支付类型
        /// </summary>
        public int payType { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public int payMethod { get; set; }
        /// <summary>
        /// 优惠详情
        /// </summary>
        public string freeDetail { get; set; }
    }
    /// <summary>
    /// 合创停车支付通知接口返回类型
    /// </summary>
    public class KETUOPayNoteRes
    {
        /// <summary>
        /// Uses Status and Message, not resCode and resMsg, and does not derive from
        /// KETUOParkResBase. Json.NET falls back to a case-insensitive match, so "status" in a
        /// reply still binds.
        /// </summary>
        public int Status;

        public string Message;
    }
    #region "订单查询接口"
    /// <summary>
    /// 合创停车订单查询接口请求类型
    /// </summary>
    public class KETUOFindParkInfoReq : KETUOParkBase
    {
        /// <summary>
        /// 订单编号
        /// </summary>
        public string orderNo { get; set; }
    }
    #endregion
    /// <summary>
    /// 停车减免支付方式流水NORMAL,FREE,COUPON,CHARGE,GUIDE
    /// </summary>
    public class KETUOPayNotefreeDetail
    {
        /// <summary>
        /// 金额
        /// </summary>
        public int money;
        /// <summary>
        /// 分钟
        /// </summary>
        public int time;
        /// <summary>
        /// 编码
        /// </summary>
        public string code;
        /// <summary>
        /// 类型NORMAL,FREE,COUPON,CHARGE,GUIDE
        /// </summary>
        public int type;
        /// <summary>
        /// Same shape as PayNotefreeDetail in ParkLib.
        /// </summary>
        public string freeName;

    }
    #endregion
}
