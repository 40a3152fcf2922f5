/*
 * Request and reply shapes for one parking platform's HTTP interface: token replies, a fee query
 * by plate, coupon or free-time issuing, payment notices, order lookup and a status-only reply.
 * Request types derive from the memberless HKWSParkBase, so they share a base type without sharing
 * fields, while HKWSParkInfoRes inherits string code and msg from HKWSParkResBase. Most
 * constructors start strings as string.Empty and numbers at 0, so a fresh request written out has
 * empty strings rather than nulls for fields left unset. Times in the query data and coupon
 * request are ints, while payment times stay strings.
 */
namespace ParkLib.hkws
{
    /// <summary>
    /// 杭州万事停车接口基础类
    /// </summary>
    public class HKWSParkBase
    {

    }
    /// <summary>
    /// 杭州万事停车基础返回类
    /// </summary>
    public class HKWSParkResBase
    {
        public string code { get; set; }
        public string msg { get; set; }
        /// <summary>
        /// Both fields start empty, so a reply that leaves code or msg unset reads as an empty
        /// string rather than null.
        /// </summary>
        public HKWSParkResBase()
        {
            code = string.Empty;
            msg = string.Empty;
        }
    }
    /// <summary>
    /// 杭州万事停车Token返回类
    /// </summary>
    public class HKWSParkResToken
    {
        /// <summary>
        /// The snake_case property names (access_token, expires_in, error_description) match such
        /// JSON keys by exact name, with no mapping attributes needed.
        /// </summary>
        public string access_token { get; set; }
        public string token_type { get; set; }
        /// <summary>
        /// This is 0 until a reply sets it.
        /// </summary>
        public int expires_in { get; set; }
        public string error { get; set; }
        public string error_description{get; set; }
        public HKWSParkResToken()
        {
            access_token = string.Empty;
            token_type = string.Empty;
            expires_in = 0;
            error = string.Empty;
            error_description = string.Empty;
        }

    }

    #region "停车查询接口"
    /// <summary>
    /// 杭州万事停车查询接口请求类型
    /// </summary>
    public class HKWSParkInfoReq : HKWSParkBase
    {
        public string plateNo { get; set; }
        /// <summary>
        /// plateColor is an int defaulting to 0, while useCoupon is a string defaulting to empty.
        /// </summary>
        public int plateColor { get; set; }
        public string useCoupon { get; set; }
        public HKWSParkInfoReq()
        {
            plateNo = string.Empty;
            plateColor = 0;
            useCoupon = string.Empty;
        }
    }
    #endregion

    #region "车票补录接口"
    /// <summary>
    /// 杭州万事停车接口基础类
    /// </summary>
    public class HKWSParkFreeSaleReq : HKWSParkBase
    {
        public string parkCodes { get; set; }
        public int generateObj { get; set; }
        public string plateNo { get; set; }
        public string telephone { get; set; }
        public int couponType { get; set; }
        public int deductContent { get; set; }
        /// <summary>
        /// startTime and endTime are ints, so they carry numeric values (0 by default) rather than
        /// formatted date text.
        /// </summary>
        public int startTime { get; set; }
        public int endTime { get; set; }
        public string couponSource { get; set; }
        public int ifSuperposition { get; set; }
        public int isShareFreeTime { get; set; }

        
        /// <summary>
        /// generateObj is the only field given a non-zero default (1). parkCodes is not set here
        /// and stays null, unlike the other strings.
        /// </summary>
        public HKWSParkFreeSaleReq()
        {
            plateNo = string.Empty;
            generateObj = 1;
            telephone = string.Empty;
            couponType = 0;
            deductContent = 0;
            startTime = 0;
            endTime = 0;
            couponType = 0;
            couponSource = string.Empty;
            ifSuperposition = 0;
            isShareFreeTime = 0;


        }
    }
    #endregion
    /// <summary>
    ///杭州万事停车基础返回类
    /// </summary>
    public class HKWSParkInfoRes : HKWSParkResBase
    {        
        /// <summary>
        /// data is kept as a string, so a structured payload such as HKWSParkInfoData has to be
        /// deserialized from it in a separate step.
        /// </summary>
        public string data;

    }
    /// <summary>
    /// 杭州万事停车查询返回数据信息
    /// </summary>
    public class HKWSParkInfoData
    {
        /// <summary>
        /// 停车场code
        /// </summary>
        public string parkCode;
        /// <summary>
        /// 停车场名称
        /// </summary>
        public string parkName;
        /// <summary>
        /// 账单编号
        /// </summary>
        public string billCode;
        /// <summary>
        /// 车牌号
        /// </summary>
        public string plateNo;
        /// <summary>
        /// 进场时间
        /// </summary>
        public int enterTime;
        /// <summary>
        /// 停车时长
        /// </summary>
        public int costTime;
        /// <summary>
        /// 停车时长描述
        /// </summary>
        public string parkPeriodTime;
        /// <summary>
        /// 停车费
        /// </summary>
        public double totalCost;
        /// <summary>
        /// 减免参数
        /// </summary>
        public double deductMoney;
        /// <summary>
        /// 支付金额
        /// </summary>
        public double payMoney;
        /// <summary>
        /// 实缴
        /// </summary>
        public double payable;
        /// <summary>
        /// 延时时间
        /// </summary>
        public int delayTime;
        /// <summary>
        /// 路口ID
        /// </summary>
        public string inUnid;
    }
    #region "支付通知接口"
    /// <summary>
    /// 杭州万事停车支付通知接口请求类型
    /// </summary>
    public class PayNoteReqBody : HKWSParkBase
    {
        /// <summary>
        /// This carries the same order and amount fields as ParkLib.BSG1.PayNoteReqBody, plus
        /// apiurl, token and signKey. The two are distinct types with the same simple name, so
        /// which one a file gets depends on its using directives.
        /// </summary>
        public string OrderID;

        public int PayWay;
        /// <summary>
        /// Amount and DeductionAmount are ints here, unlike the double amounts in
        /// ParkLib.PaymentInfo.
        /// </summary>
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
        /// The reply holds only an integer status; ParkLib.ketuo declares a separate type with the
        /// same name and shape.
        /// </summary>
        public int status;

    }

    /// <summary>
    /// 杭州万事停车支付通知接口请求类型
    /// </summary>
    public class HKWSPayNoteReq : HKWSParkBase
    {
        /// <summary>
        /// 账单编号
        /// </summary>
        public string billNo { get; set; }
        /// <summary>
        /// 调用方账单编号
        /// </summary>
        public string thirdBillNo { get; set; }
        /// <summary>
        /// 支付时间
        /// </summary>
        public string payTime { get; set; }
        /// <summary>
        /// 支付类型
        /// </summary>
        public int payType { get; set; }
        /// <summary>
        /// 支付金额
        /// </summary>
        public int payMoney { get; set; }
        /// <summary>
        /// 第三方支付方式(UnionPay,ALIPAY,WX)
        /// </summary>
        public string thirdUserId { get; set; }
    }
    #region "订单查询接口"
    /// <summary>
    /// 杭州万事停车订单查询接口请求类型
    /// </summary>
    public class HKWSFindParkInfoReq : HKWSParkBase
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
    public class HKWSPayNotefreeDetail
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
        /// Every field, freeName included, matches ParkLib.PayNotefreeDetail by name and type, so
        /// values can be copied across one to one.
        /// </summary>
        public string freeName;

    }
    /// <summary>
    /// 杭州万事停车支付通知接口返回类型
    /// </summary>
    public class HKWSPayNoteRes
    {
        /// <summary>
        /// Status and Message use PascalCase, unlike code and msg in HKWSParkResBase, and this
        /// class does not derive from that base.
        /// </summary>
        public int Status;

        public string Message;
    }
    #endregion
}
