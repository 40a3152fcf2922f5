using System;
using System.Collections.Generic;


namespace ParkLib
{
    /// <summary>
    /// 停车库/退房/查询账单参数
    /// </summary>
    public class ReqBillInfo
    {
        /// <summary>
        /// 查询接口URL
        /// </summary>
        public string url;
        /// <summary>
        /// YUNTUO.GetBillInfo reads only url, ParkCode, PlateNo, PlateType, ReduceTime, ReduceMoney
        /// and LockTime from this class, and sends them as query values. The other members are not
        /// read there.
        /// </summary>
        public string ParkCode;
        public string ExportCode;
        /// <summary>
        /// 临停0固定1储值卡2长期304月卡,16半年卡,365年卡 
        /// </summary>
        public int OwnerId;
        /// <summary>
        /// 车牌
        /// </summary>
        public string PlateNo;
        /// <summary>
        /// 1大型车,2小型车
        /// </summary>
        public string PlateType;
        /// <summary>
        /// 停车减免分钟
        /// </summary>
        public int ReduceTime;
        /// <summary>
        /// 停车减免金额
        /// </summary>
        public double ReduceMoney;
        /// <summary>
        /// Sent by YUNTUO through int.ToString(), so the default 0 goes out as "0" rather than
        /// being left out.
        /// </summary>
        public int LockTime;
        public string MachNo;
        public string Memo;
        public DateTime StartTime;
        public DateTime EndTime;
        public int PageSize;
        public int CurPage;
        public string cardId;
        public string cardSnId;
        /// <summary>
        /// Same defaults as BSG1.PayNoteReq. ReqQueryCharge starts with a different BusinessCode
        /// value.
        /// </summary>
        public string BusinessCode = "DeductionAndPayTemp_001";
        public string SignType = "SHA1";
        public string isLike;
        public string AccessCode;
        /// <summary>
        /// Zero by default, so an unset value still serializes as 0.
        /// </summary>
        public int FreeMinutes = 0;
        public int FreeAmount = 0;
        public string Sign;
        public string CompanyID;
        public string ParkingID;
        public string OrderID;
        public int PayWay;
        public int Amount;
        public int DeductionAmount;
        public string OnLineOrderID;
        public string PayTime;
        public string WatchhouseCode;
        public string CardNo;
    }


    /// <summary>
    /// 停车减免支付方式流水NORMAL,FREE,COUPON,CHARGE,GUIDE
    /// </summary>
    public class PayNotefreeDetail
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
        /// Same member names and types as KETUOPayNotefreeDetail and HKWSPayNotefreeDetail, so a
        /// JSON item for one binds to the others.
        /// </summary>
        public string freeName;

    }


    /// <summary>
    /// 停车库支付信息
    /// </summary>
    public class BillInfo
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool status;
        /// <summary>
        /// Vendor result code, copied through unchanged. YUNTUO counts only 10000 as success, while
        /// ResQueryCharge uses 0.
        /// </summary>
        public int Code;
        public string Message;
        public string WayInfo;
        /// <summary>
        /// Null unless the lookup succeeded; YUNTUO creates it only on code 10000.
        /// </summary>
        public PayInfooutitem Data;
        /// <summary>
        /// Union of the fields the vendors report. Each implementation fills its own subset, and
        /// the rest keep their defaults (null, 0 or DateTime.MinValue).
        /// </summary>
        public class PayInfooutitem
        {
            public string serialno;
            public string ParkCode;
            public string ParkName;
            public int OwnerId;
            public string CarCode;
            public string ParkingCode;
            public DateTime EnterTime;
            /// <summary>
            /// From YUNTUO: ParkingFee is Amount, PaidValue is PaidAmount, DiscountedValue is
            /// Discount, ShouldPayValue is PayAmount, CarCode is PlateNo and ParkingCode is
            /// RecordId.
            /// </summary>
            public double ParkingFee;
            public double PaidValue;
            public double DiscountedValue;
            public double ShouldPayValue;
            /// <summary>
            /// YUNTUO sets this to the reply's TimeSpan times 60, e.g. 2 becomes 120.
            /// </summary>
            public int ParkingTime;
            public int PageCount;
            public int Count;
            public string CarChargeType;
            public string InPicPath;
            public string InLaneName;
            public string InMachNo;
            public DateTime ChargeTime;
            public string OutFlg;
            public DateTime OutPayTime;
            public string OutPayFee;
            public string TicketNo;
            public string ParkSize;
            public string Bak;
            public string CarUser;
            public string CarUserID;
            public string page;
            public string pageSize;
            public string chargeDuration;
            public string cardNo;
            public string cardId;
            /// <summary>
            /// outTime (string) and OutTime (int) differ only in case. Json.NET binds an exact-case
            /// name first, so renaming either changes which JSON key reaches which member.
            /// </summary>
            public string outTime;
            public string OrderID;
            public double TotalAmount;
            public double OutstandingAmount;
            public double DedunctionAmount;
            public double PayAmount;
            public double DiscountAmount;
            public int OutTime;
            public string OrderTime;
            public string IORecordID;
            public string ParkingID;
            public string EntranceDate;
            public string EntranceGateID;
            public string EntranceGateName;
            public DateTime LandSenseDate;
            public DateTime LineDate;
            /// <summary>
            /// Null when the reply carries no list. BillInfoout member names match AJB ParkCarInfo.
            /// </summary>
            public List<BillInfoout> result;
            public class BillInfoout
            {
                public string id;
                public string ltdCode;
                public string parkCode;
                public string parkName;
                public string cardSnId;
                public string cardId;
                public string cardType;
                public string carNo;
                public string doorName;
                public string inTime;
                public string filePath;


            }

        }


    }
    /// <summary>
    /// 停车库支付参数
    /// </summary>
    public class PaymentInfo
    {
        /// <summary>
        /// 停车库支付URL
        /// </summary>
        public string apiurl;
        /// <summary>
        /// 停车库token
        /// </summary>
        public string token;
        /// <summary>
        /// 停车库签名
        /// </summary>
        public string signKey;
        /// <summary>
        /// YUNTUO.BillPay posts to apiurl with ParkCode, PlateNo, PlateType, Amount, ReduceTime,
        /// ReduceMoney, ReduceReason, PayAmount, RecordId, OrderId, PayType and Bak. Null strings
        /// among them go out as empty.
        /// </summary>
        public string ParkCode;
        /// <summary>
        /// 临停0固定1储值卡2长期304月卡,16半年卡,365年卡 
        /// </summary>
        public int OwnerId;
        /// <summary>
        /// 车牌
        /// </summary>
        public string PlateNo;
        /// <summary>
        /// 1大型车,2小型车
        /// </summary>
        public string PlateType;
        /// <summary>
        /// 支付前停车费
        /// </summary>
        public double Amount;
        /// <summary>
        /// 停车减免时间
        /// </summary>
        public int ReduceTime;
        /// <summary>
        /// 停车减免金额
        /// </summary>
        public double ReduceMoney;
        /// <summary>
        /// 停车减免原因
        /// </summary>
        public string ReduceReason;
        /// <summary>
        /// 支付金额
        /// </summary>
        public double PayAmount;
        /// <summary>
        /// Sent back to the car park as given. YUNTUO's lookup returns its record id in
        /// BillInfo.Data.ParkingCode.
        /// </summary>
        public string RecordId;
        public string OrderId;
        /// <summary>
        /// 1微信，2支付宝，3平安,150银行转账
        /// </summary>
        public int PayType;
        public string Bak;
        /// <summary>
        /// 区域
        /// </summary>
        public int DistType;
        /// <summary>
        /// 停车开始时间
        /// </summary>
        public DateTime StartTime;
        /// <summary>
        /// 停车结束时间
        /// </summary>
        public DateTime EndTime;
        /// <summary>
        /// u卡卡内码
        /// </summary>
        public string cardSnId;
        /// <summary>
        /// u卡卡号
        /// </summary>
        public string cardId;

        //重庆优惠开单
        public string discount;
        //重庆优惠买单新增参数
        public string barCode;
        public string operatoru;
        public string channelId;
        public string chargeDuration;
        /// <summary>
        /// PayWay and DeductionAmount are int while Amount and PayAmount are double. Moving a
        /// double into them needs an explicit cast, which truncates, e.g. 12.99 becomes 12.
        /// </summary>
        public int PayWay;
        public int DeductionAmount;
        public string PayTime;
        public string serviceId;
        public string businesserCode;
        public string couponSource;
        public string couponList;
        public int isMember;
        public string memberNo;
        public string memberLevel;

        public string queryUrl;
        public string attach;
        public string MerchantName;
        public int FavorableType;
        public int UseStatus;
        /// <summary>
        /// 1 2 0
        /// </summary>
        public int IsAuto;
        public string CouponDescribe;
        public string CouponName;
        public string Reason;
        /// <summary>
        /// 交易流水
        /// </summary>
        public string DealNo;
        /// <summary>
        /// 卡号
        /// </summary>
        public string CardNo;
        /// <summary>
        /// 缴费机订单号
        /// </summary>
        public string PayCostMachineOrderId;
    }
    /// <summary>
    /// 停车库请求支付返回参数
    /// </summary>
    public class PayfinishInfo
    {
        /// <summary>
        /// YUNTUO fills only Code and Message; every other member keeps its default.
        /// </summary>
        public int Code;
        public string Message;
        /// <summary>
        /// Raw text from the reply, not parsed here.
        /// </summary>
        public string Data;
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool status;
        public string WayInfo;
        public string TicketNo;

        /// <summary>
        /// 停车场自己的订单号
        /// </summary>
        public string orderNo;
        /// <summary>
        /// 服务ID
        /// </summary>
        public string serviceId;
        /// <summary>
        /// 停车场code
        /// </summary>
        public string parkCode;
        /// <summary>
        /// 停车场自己系统的单号
        /// </summary>
        public string objectId;
        /// <summary>
        /// 操作类型 0停车费抵扣
        /// </summary>
        public string operateType;
        /// <summary>
        /// 服务商标识
        /// </summary>
        public string businesserCode;
        /// <summary>
        /// 服务商名称
        /// </summary>
        public string businesserName;
        /// <summary>
        /// 停车场名称
        /// </summary>
        public string parkName;
        /// <summary>
        /// 商品/服务名称
        /// </summary>
        public string goodName;
        /// <summary>
        /// 卡号
        /// </summary>
        public string cardNo;
        /// <summary>
        /// 入场时间
        /// </summary>
        public string startTime;
        /// <summary>
        /// 服务时间
        /// </summary>
        public string serviceTime;
        /// <summary>
        /// 创建时间
        /// </summary>
        public string createTime;
        /// <summary>
        /// 服务结束时间
        /// </summary>
        public string endTime;
        /// <summary>
        /// 服务费用
        /// </summary>
        public double serviceFee;
        /// <summary>
        /// 停车费用
        /// </summary>
        public double deductFee;
        /// <summary>
        /// 优惠金额
        /// </summary>
        public double discountFee;
        /// <summary>
        /// 运输费用
        /// </summary>
        public double transportFee;
        /// <summary>
        /// 其他费用
        /// </summary>
        public double otherFee;
        /// <summary>
        /// 总费用
        /// </summary>
        public double totalFee;
        /// <summary>
        /// 交易状态
        /// </summary>
        public int tradeStatus;
        /// <summary>
        /// 有效期，单位小时
        /// </summary>
        public int validTimeLen;
        /// <summary>
        /// 已使用免费停车时间，单位分钟
        /// </summary>
        public int freeMinute;
        /// <summary>
        /// 可抵扣时间，单位分钟
        /// </summary>
        public int surplusMinute;

        /// <summary>
        /// Separate from Code and Message; YUNTUO leaves these at 0 and null.
        /// </summary>
        public int retCode;
        public string retmsg;
        /// <summary>
        /// 计费模式
        /// </summary>
        public string chargeType;
    }
    /// <summary>
    /// couponType and couponAmount are strings here, but QueryCouponInfo and the DR coupon reply
    /// hold couponType as an int.
    /// </summary>
    public class ReqCouponInfo
    {
        public string apiUrl;
        public string method;
        public string ParkCode;
        public string PlateNo;
        public string id;
        public string entryTime;
        public string couponId;
        public string couponName;
        public string commercialId;
        public string commercialName;
        public string couponType;
        public string couponAmount;
        public string workerName;
        public string remark;
    }
    public class CouponResponse
    {
        public int status;
        public string message;
    }
    public class QueryCouponsParmaInfo
    {
        public string apiUrl;
        public string ParkCode;
        public string PlateNo;
        public string entryTime;
    }
    /// <summary>
    /// couponAmount stays a string; parse it where a number is needed.
    /// </summary>
    public class QueryCouponInfo
    {
        public string id { get; set; }
        public string PlateNo { get; set; }
        public string entryTime { get; set; }
        public string couponId { get; set; }
        public string couponName { get; set; }
        public string commercialId { get; set; }
        public string commercialName { get; set; }
        //0为折扣券,为1为代金券
        public int couponType { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public string couponAmount { get; set; }
        public string workerName { get; set; }
        public string remark { get; set; }
    }
    //自解锁
    public class ReqQueryChargeBody
    {
        /// <summary>
        /// PlateNumber starts as an empty string, not null, so an unset plate serializes as "".
        /// </summary>
        public string Url;
        public string PlateNumber = "";
        public int FreeMinutes = 0;
        public int FreeAmount = 0;
    }
    /// <summary>
    /// Sign defaults to "" and nothing in this class computes it. The request carries whatever
    /// value is set before sending.
    /// </summary>
    public class ReqQueryCharge
    {
        /// <summary>
        /// 接入方登录密钥
        /// </summary>
        public string AccessCode = "YOUR_ACCESS_CODE";
        /// <summary>
        /// 业务流水号
        /// </summary>
        public string BusinessCode = "DeductionAndCalTemp_001";
        /// <summary>
        /// 签名方法
        /// </summary>
        public string SignType = "SHA1";
        /// <summary>
        /// 签名
        /// </summary>
        public string Sign = "";
        /// <summary>
        /// 机构ID
        /// </summary>
        public string CompanyID = "YOUR_COMPANY_ID";
        /// <summary>
        /// 停车场ID
        /// </summary>
        public string ParkingID = "YOUR_PARKING_ID";
        /// <summary>
        /// 车牌号
        /// </summary>
        public string PlateNumber = "";
        /// <summary>
        /// 免费停车时间
        /// </summary>
        public int FreeMinutes = 0;
        /// <summary>
        ///减免金额
        /// </summary>
        public int FreeAmount = 0;
    }
    /// <summary>
    /// Status 0 means success here, unlike the 10000 success code YUNTUO checks.
    /// </summary>
    public class ResQueryCharge
    {
        /// <summary>
        /// 0请求成功 1操作失败 2没有查到停车记录 3余额不足 4该车牌号已绑定 5用户不存在 6数据重复 8签名错误 10参数为空或非法 11参数长度不正确 13该订单已被其他用户抵扣停车费 17绑定车辆已达上限 22用户被冻结 99系统错误
        /// </summary>
        public int Status;
        public string Message;
        /// <summary>
        /// A reference member; it stays null if the reply omits it.
        /// </summary>
        public ResQueryChargeDate Data;
    }
    /// <summary>
    /// TotalAmount is in fen per its comment, e.g. 1250 is 12.50 yuan. All amounts here are int.
    /// </summary>
    public class ResQueryChargeDate
    {
        /// <summary>
        /// 停车记录ID
        /// </summary>
        public string OrderID;
        /// <summary>
        /// 停车费总金额（分）
        /// </summary>
        public int TotalAmount;
        /// <summary>
        /// 停车费未付金额
        /// </summary>
        public int OutstandingAmount;
        /// <summary>
        /// 停车减免金额
        /// </summary>
        public int DedunctionAmount;
        /// <summary>
        /// 停车费应付金额
        /// </summary>
        public int PayAmount;
        /// <summary>
        /// 优惠金额
        /// </summary>
        public int DiscountAmount;
        /// <summary>
        /// 超时多出时间
        /// </summary>
        public int OutTime;
        /// <summary>
        /// 进场时间
        /// </summary>
        public string OrderTime;
        /// <summary>
        /// 进出场流水
        /// </summary>
        public string IORecordID;
        /// <summary>
        /// 在场车车牌号
        /// </summary>
        public string PlateNumber;
        /// <summary>
        /// 停车场ID
        /// </summary>
        public string ParkingID;
        /// <summary>
        /// 停车场名称
        /// </summary>
        public string ParkName;
        /// <summary>
        /// 入场时间
        /// </summary>
        public string EntranceDate;
        /// <summary>
        /// 入口车道ID
        /// </summary>
        public string EntranceGateID;
        /// <summary>
        /// 入口车道名称
        /// </summary>
        public string EntranceGateName;
    }
    /// <summary>
    /// Builds the IPark implementation named by ParkBase.parkType.
    /// </summary>
    public class ParkFactory
    {
        /// <summary>
        /// 通过类名实例化接口
        /// </summary>
        /// <param name="parkBaseInfo"></param>
        public static IPark CreateInstance(ParkBase parkBaseInfo)
        {
            // Type.GetType with a bare name searches only this assembly and mscorlib, and
            // throwOnError makes a missing class throw TypeLoadException. An enum value with no
            // member name prints as digits, e.g. 7 gives "ParkLib.7", which also throws. A null
            // parkBaseInfo throws NullReferenceException here.
            Type baseType = Type.GetType("ParkLib." + parkBaseInfo.parkType.ToString(), true);
            // Needs a public parameterless constructor. If the type does not implement IPark, "as"
            // yields null and the next line throws NullReferenceException.
            IPark IPark = Activator.CreateInstance(baseType) as IPark;
            // Configuration is set before the instance is returned, so callers never receive it
            // unset.
            IPark.SetParkBase(parkBaseInfo);
            return IPark;
        }
    }
}
