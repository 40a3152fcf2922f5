/*
 * Declares data-holder classes for a parking-fee flow. A submission type carries two coupon item
 * lists. A reduction-quote type carries coupon, point-rule and free-time lists. There are park
 * record header and line types, and request/response envelopes that pair a method, timestamp,
 * signature and version with an argument object. No class computes anything: each has only a
 * parameterless constructor or field initializers that set defaults. Most strings start empty,
 * most numbers zero, lists usually null, and several DateTime members take the local time at
 * construction, so an unset value cannot be told apart from one set to the same default.
 */
using System;
using System.Collections.Generic;
using BravaLia.Crm.AppServer;

namespace CRMAppServerProc.src.Crm.Server
{ 
    /// <summary>
    /// 微信端请求停车中心的实体
    /// </summary>
    public class WeChatSubmitPark
    {
        /// <summary>
        /// 门店ID
        /// </summary>
        public int storeId { get; set; }
        /// <summary>
        /// 车牌号
        /// </summary>
        public string carNo { get; set; }
        /// <summary>
        /// 优惠券抵扣的金额
        /// </summary>
        public double saleMoney { get; set; }
        /// <summary>
        /// 会员ID
        /// </summary>
        public int vipid { get; set; }

        /// <summary>
        /// Whole-number time value; GetVipParkingReduceOut has a member of the same name typed as
        /// string, so copying between the two needs formatting or parsing rather than a plain
        /// assignment.
        /// </summary>
        public int parkTime { get; set; }


        /// <summary>
        /// order and orderNo are separate string members; the constructor sets order to empty but
        /// never assigns orderNo, so orderNo starts null.
        /// </summary>
        public string order { get; set; }
        /// <summary>
        /// 应付的停车费 + 其它应付的费用
        /// </summary>
        public double parkPayMoney { get; set; }
        /// <summary>
        /// 减免金额 = totalFee（总费用） - fkje（抵扣的金额） 
        /// </summary>
        public double jmje { get; set; }
        /// <summary>
        /// 停车单价
        /// </summary>
        public double parkPrice { get; set; }
        /// <summary>
        /// 停车开始时间
        /// </summary>
        public DateTime startTime { get; set; }
        /// <summary>
        ///积分数量
        /// </summary>
        public double point { get; set; }
        /// <summary>
        ///积分抵扣的金额
        /// </summary>
        public double pointje { get; set; }
        /// <summary>
        ///止步时间
        /// </summary>
        public int RemainTime { get; set; }
        /// <summary>
        ///停车场优惠券的金额
        /// </summary>
        public double yhqje { get; set; }
        /// <summary>
        ///本门强优惠券的金额
        /// </summary>
        public double bmqje { get; set; }
        /// <summary>
        ///编码券集合
        /// </summary>
        public List<WeChatSubmitParkitem> coupons { get; set; }
        /// <summary>
        ///互相优惠券集合
        /// </summary>
        public List<WeChatHXYHQparkitem> yhqcoupons { get; set; }
        /// <summary>
        ///交易类型  1：无赠送 2：有赠送
        /// </summary>
        public int type { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime inTime { get; set; }
        /// <summary>
        /// 总时间
        /// </summary>
        public int parkTimeLong { get; set; }
        /// <summary>
        /// 计时时间
        /// </summary>
        public int parkTime_Hour { get; set; }
        /// <summary>
        /// 微信端支付的金额
        /// </summary>
        public double fkje { get; set; }
        /// <summary>
        /// app传过来的token 留着提交的时候 判断是唯一性
        /// </summary>
        public string token { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string orderNo { get; set; }
        /// <summary>
        /// 积分抵扣车场时间
        /// </summary>
        public int pointParkTime { get; set; }
        /// <summary>
        ///满减活动抵扣停车时间
        /// 近线平台调用此参数 这个为满减抵扣类型
        /// </summary>
        public int shoppingParkTime { get; set; }
        /// <summary>
        ///免费时长
        /// </summary>
        public int freeParkTime { get; set; }

        /// <summary>
        /// Members not assigned here (vipid, RemainTime, yhqje, bmqje, inTime, parkTimeLong,
        /// parkTime_Hour, token, orderNo and the three later time fields) keep the language
        /// defaults of 0, null or DateTime.MinValue.
        /// </summary>
        public WeChatSubmitPark()
        {
            // carNo starts empty, whereas token is never assigned and stays null, so string checks
            // on token must allow for null.
            carNo = string.Empty;
            saleMoney = 0;
            // Both coupon lists start as null rather than empty, so any loop over coupons or
            // yhqcoupons needs a null check or an assignment first.
            coupons = null;
            yhqcoupons = null;
            parkTime = 0;
            order = string.Empty;
            parkPayMoney = 0;
            jmje = 0;
            // Captures the local clock when the object is built, not when parking began; an object
            // built at 10:15 whose startTime is never set reports 10:15 even for a car that
            // entered at 8:00.
            startTime = DateTime.Now;
            point = 0;
            pointje = 0;
            type = 0;
            fkje = 0;
            parkPrice = 0;
            // storeId is the only numeric member given a non-zero default, so an unset store reads
            // as 1, whereas GetVipParkingReduceOut defaults its storeId to 0.
            storeId = 1;
        }
    }

    /// <summary>
    /// Element type of WeChatSubmitPark.coupons, pairing a code string with an amount; the
    /// constructor makes code non-null and the amount zero.
    /// </summary>
    public class WeChatSubmitParkitem
    {
        public string code { get; set; }
        public double bmqje { get; set; }
        public WeChatSubmitParkitem()
        {
            code = string.Empty;
            bmqje = 0;
        }
    }
    /// <summary>
    /// Element type of WeChatSubmitPark.yhqcoupons; it mixes auto-properties with two public
    /// fields, so reflection that reads only properties would not see promotionId or couponMoney.
    /// </summary>
    public class WeChatHXYHQparkitem
    {
        public int couponType { get; set; }
        public string couponTypeName { get; set; }
        public DateTime couponEndTime { get; set; }
        public int promotionId;
        public double couponMoney;
        public WeChatHXYHQparkitem()
        {
            couponType = 0;
            promotionId = 0;
            couponTypeName = string.Empty;
            // couponEndTime defaults to the construction time, so an entry left unset looks as if
            // it ends at the moment it was created.
            couponEndTime = DateTime.Now;
            couponMoney = 0.0;
        }
    }
    /// <summary>
    /// Holds a list of WeChatSubmityhqcodecljlitem rows as a public field; the list starts null, so
    /// code adding rows must create it first.
    /// </summary>
    public class WeChatSubmityhqcodecljl
    {
        public List<WeChatSubmityhqcodecljlitem> yhqjlitem;
        public WeChatSubmityhqcodecljl()
        {
            yhqjlitem=null;
        }
    }

    /// <summary>
    /// Built entirely by field initializers: the flag starts false, strings empty, ParkJLBH zero,
    /// and jsApi starts as a fresh PayJsApiParameters instance, so callers can set its members
    /// without creating it.
    /// </summary>
    public class UnifiedOrderSucccess
    {
        public bool IsWechatPay=false;
        public string prepayId = string.Empty;
        public string code = string.Empty;
        public PayJsApiParameters jsApi= new PayJsApiParameters();
        public string buyNote = string.Empty;
        public int ParkJLBH = 0;
    }
    /// <summary>
    /// Row type collected by WeChatSubmityhqcodecljl. Its amounts use decimal, unlike the double
    /// amounts elsewhere here. Converting double to decimal is explicit and throws
    /// OverflowException for NaN, infinity or out-of-range values. Converting decimal to double can
    /// lose precision.
    /// </summary>
    public class WeChatSubmityhqcodecljlitem
    {
        /// <summary>
        /// 交易编号
        /// </summary>
        public int jybh { get; set; }
        /// <summary>
        /// 互相优惠券的 ID
        /// </summary>
        public string yhqcode { get; set; }
        /// <summary>
        /// 记录编号
        /// </summary>
        public int jlbh { get; set; }
        /// <summary>
        /// 本门强优惠券ID
        /// </summary>
        public int bmqid { get; set; }

        public int mdid { get; set; }
        /// <summary>
        /// 优惠券名称
        /// </summary>
        public string yhqmz { get; set; }
        /// <summary>
        /// 将要到期日期
        /// </summary>
        public DateTime jzrq { get; set; }
        /// <summary>
        /// 冲累时间
        /// </summary>
        public DateTime clsj { get; set; }
        /// <summary>
        /// 类型：1：预冲 5：没有传过来，本来就清空了
        /// </summary>
        public int cllx { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string zy { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal jfje { get; set; }
        /// <summary>
        /// 停车抵扣金额
        /// </summary>
        public decimal dfje { get; set; }
        /// <summary>
        /// 优惠券停车后余额
        /// </summary>
        public decimal ye { get; set; }
        /// <summary>
        /// 备用 0本次不能全部冲抵，1 本次可以全部冲抵金额扣除
        /// </summary>
        public int bj_jezh { get; set; }


        /// <summary>
        /// Sets every member, including both DateTime members, to the local construction time; cllx
        /// starts at 0, which is outside the 1 and 5 listed in its summary.
        /// </summary>
        public WeChatSubmityhqcodecljlitem()
        {
            jybh = 0;
            yhqcode = string.Empty;
            jlbh = 0;
            bmqid = 0;
            mdid = 0;
            yhqmz = string.Empty;
            jzrq = DateTime.Now;
            clsj = DateTime.Now;
            cllx = 0;
            zy = string.Empty;
            jfje = 0;
            dfje = 0;
            ye = 0;
            bj_jezh = 0;
        }
    }

    /// <summary>
    /// Holds a computed parking quote: entry, exit and duration as text, fee totals, and coupon,
    /// point and time-based offers with their rule lists. Several amounts come in similarly named
    /// pairs (couponMoney and saleMoney, xfdkje and xfdkje1). Nothing here links them, so each must
    /// be written separately.
    /// </summary>
    public class GetVipParkingReduceOut
    {
        /// <summary>
        /// 服务费
        /// </summary>
        public double serviceFee { get; set; }
        /// <summary>
        /// 入场时间
        /// </summary>
        public string inTime { get; set; }
        /// <summary>
        /// 出场时间
        /// </summary>
        public string outTime { get; set; }
        /// <summary>
        /// 停车时长
        /// </summary>
        public string parkTime { get; set; }
        /// <summary>
        /// 停车时间3天时间 t_time2
        /// </summary>
        public int parkTimeLong { get; set; }
        /// <summary>
        /// 计费时长差值
        /// </summary>
        public int parkTime_Hour { get; set; }
        /// <summary>
        /// 计费收费
        /// </summary>
        public double chargeMoney { get; set; }
        /// <summary>
        /// 优惠后时间
        /// </summary>
        public string endTime { get; set; }
        /// <summary>
        /// 优惠单中的服务时长
        /// </summary>
        public int serviceTime { get; set; }
        /// <summary>
        /// 车牌号
        /// </summary>
        public string carNo { get; set; }
        /// <summary>
        /// totalFee
        /// </summary>
        public double totalFee { get; set; }
        /// <summary>
        /// 普通单订单号
        /// </summary>
        public string orderNo { get; set; }
        /// <summary>
        /// 优惠时长
        /// </summary>
        public int ReduceTime { get; set; }
        /// <summary>
        /// 优惠券优惠的金额
        /// </summary>
        public double saleMoney { get; set; }
        /// <summary>
        /// needPay
        /// </summary>
        public bool needPay { get; set; }
        /// <summary>
        /// 优惠券优惠的金额+会员积分优惠的金额
        /// </summary>
        public double jmje { get; set; }
        /// <summary>
        /// 是否已经支付
        /// </summary>
        public int isOtherPay { get; set; }
        /// <summary>
        /// 满减促销 是否满足
        /// </summary>
        public int IsReduceTime { get; set; }

        /// <summary>
        /// Holds ReduceDetail1 items and is set to null by the constructor; reduceDetails further
        /// down is a separate list of ReduceDetail items, so the two names are not interchangeable.
        /// </summary>
        public List<ReduceDetail1> reduceDetail { get; set; }

        /// <summary>
        /// 优惠券
        /// </summary>
        public double couponMoney { get; set; }

        /// <summary>
        /// couponId and couponBillId are reset to 0 by the constructor, so a quote where nothing
        /// assigns them reports 0 for both.
        /// </summary>
        public int couponId { get; set; }


        public int couponBillId { get; set; }
        /// <summary>
        /// 积分 元 如果满足有一个说明支持
        /// </summary>
        public double pointMoney { get; set; }
        /// <summary>
        /// 积分 如果满足有一个说明支持
        /// </summary>
        public int pointBillId { get; set; }
        /// <summary>
        /// 可使用的积分数量
        /// </summary>
        public double point { get; set; }
        /// <summary>
        /// 最大可使用
        /// </summary>
        public double maxPoint { get; set; }
        /// <summary>
        /// 最小可使用
        /// </summary>
        public double minPoint { get; set; }
        /// <summary>
        /// 兑换比例
        /// </summary>
        public double rulePoint { get; set; }
        /// <summary>
        /// 兑换金额
        /// </summary>
        public double ruleMoney { get; set; }



        /// <summary>
        /// 没有用特卡不能使用券可兑换主键
        /// </summary>
        public int jmId { get; set; }
        /// <summary>
        /// vipId and vipType default to 0, so a quote with no member data written shows 0 for both.
        /// </summary>
        public int vipId { get; set; }

        public int vipType { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public int storeId { get; set; }
        /// <summary>
        /// 会员卡名称
        /// </summary>
        public string hykname { get; set; }
        /// <summary>
        /// 配置中会员卡的泊车时长
        /// </summary>
        public double viptype_free { get; set; }
        /// <summary>
        /// 本次消费的服务时长
        /// </summary>
        public double sale_free { get; set; }

        /// <summary>
        /// 出场时长 计算赠送的
        /// </summary>
        public double totalsale { get; set; }
        /// <summary>
        /// 积分兑换时长
        /// </summary>
        public double sjdhjf { get; set; }
        /// <summary>
        /// 积分兑换金额
        /// </summary>
        public double sjdhje { get; set; }
        /// <summary>
        /// 几折停车场
        /// </summary>
        public double discount { get; set; }
        /// <summary>
        /// 已经兑换成功的积分ID
        /// </summary>
        public int pointId { get; set; }
        /// <summary>
        /// 减免兑换的时长 开始时间
        /// </summary>
        public int type_kssj { get; set; }
        /// <summary>
        /// 减免兑换的时长 结束时间
        /// </summary>
        public int type_jssj { get; set; }
        /// <summary>
        /// 通过满减兑换的时长
        /// </summary>
        public double dhjf { get; set; }
        /// <summary>
        /// 满减兑换的金额
        /// </summary>
        public double dhje { get; set; }
        /// <summary>
        /// 使用满减之后，已经全免了，1：已经全免了  0：还需付费
        /// </summary>
        public int ifAllFree { get; set; }
        /// <summary>
        /// 满减金额（从满减时长中抵扣金额=转换后满减金额）
        /// </summary>
        public double xfdkje { get; set; }
        /// <summary>
        /// 会员等级的优惠比例
        /// </summary>
        public string yhtishi { get; set; }
        /// <summary>
        /// 满足的停车优惠券ID
        /// </summary>
        public int recodeId { get; set; }
        /// <summary>
        /// 满足的满减促销金额
        /// </summary>
        public double xfje { get; set; }
        /// <summary>
        /// 优惠券抵扣的金额（转换后抵扣金额）
        /// </summary>
        public double dkje { get; set; }
        /// <summary>
        /// 抵扣后的满减金额（满足满减后，车场减免的金额）
        /// </summary>
        public double zxfje { get; set; }
        /// <summary>
        /// 会员可免费泊车时长
        /// </summary>
        public int daysx { get; set; }
        /// <summary>
        /// -使用叠加计算方式
        /// </summary>
        public double xfdkje1 { get; set; }
        public int xfdkid1 { get; set; }
        /// <summary>
        /// token is not assigned by the constructor, so it starts null while most other strings in
        /// this class start empty.
        /// </summary>
        public string token { get; set; }
        public List<WeChatParkCodeCouponList> coupons { get; set; }
        public List<WeChatParkYHQCouponList> yhqcoupons { get; set; }
        /// <summary>
        /// PointExchangeRule, reduceDetails and shoppingParkTimes are never assigned and start
        /// null, like coupons and yhqcoupons, which the constructor sets to null explicitly; each
        /// list needs a null check before use.
        /// </summary>
        public List<PointRule> PointExchangeRule { get; set; }
        public List<ReduceDetail> reduceDetails { get; set; }
        public List<shoppingParkTimeInfo> shoppingParkTimes { get; set; }
        public string orderTime { get; set; }

        /// <summary>
        /// rulePoint, parkTimeLong, chargeMoney and saleMoney are not listed here and keep the
        /// language default of 0, the same value the listed numbers receive.
        /// </summary>
        public GetVipParkingReduceOut()
        {
            serviceFee = 0;
            parkTime_Hour = 0;
            inTime = string.Empty;
            outTime = string.Empty;
            parkTime = string.Empty;
            endTime = string.Empty;
            serviceTime = 0;
            carNo = string.Empty;
            orderNo = string.Empty;
            ReduceTime = 0;
            totalFee = 0;
            jmje = 0;
            isOtherPay = 0;
            // IsReduceTime is the one flag started at 1 instead of 0, so it reads 1 unless the
            // code filling the quote writes something else.
            IsReduceTime = 1;
            reduceDetail = null;

            couponMoney = 0;
            couponBillId = 0;
            couponId = 0;
            pointMoney = 0;
            pointBillId = 0;
            point = 0;
            maxPoint = 0;
            minPoint = 0;
            ruleMoney = 0;
            needPay = false;
            jmId = 0;
            vipId = 0;
            vipType = 0;
            storeId = 0;
            hykname = string.Empty;
            viptype_free = 0;
            sale_free = 0;
            totalsale = 0;
            sjdhjf = 0;
            sjdhje = 0;
            discount = 0;
            pointId = 0;
            type_kssj = 0;
            type_jssj = 0;
            dhjf = 0;
            dhje = 0;
            ifAllFree = 0;
            xfdkje = 0;
            yhtishi = string.Empty;
            recodeId = 0;
            xfje = 0;
            dkje = 0;
            zxfje = 0;
            daysx = 0;
            xfdkje1 = 0;
            xfdkid1 = 0;

            coupons = null;
            yhqcoupons = null;
            orderTime = string.Empty;
        }
    }
    /// <summary>
    /// 停车优惠券
    /// </summary>
    public class WeChatParkCodeCouponList
    {
        public int billId { get; set; }
        public int ruleId { get; set; }
        public double exchangeCent { get; set; }
        public string fixTime { get; set; }
        public int type { get; set; }
        public int codeCouponId { get; set; }
        public string codeCouponName { get; set; }
        public double balance { get; set; }
        public DateTime endDate { get; set; }
        public int status { get; set; }
        public string note { get; set; }
        /// <summary>
        /// choose starts false in the constructor, so a freshly built entry is unselected until it
        /// is set.
        /// </summary>
        public bool choose { get; set; }
        /// <summary>
        /// 面值 建议值 和balance保持一致
        /// </summary>
        public double lpdj { get; set; }
        /// <summary>
        /// 优惠券的code
        /// </summary>
        public string code { get; set; }

        public WeChatParkCodeCouponList()
        {
            billId = 0;
            ruleId = 0;
            exchangeCent = 0;
            fixTime = string.Empty;
            type = 0;
            codeCouponId = 0;
            codeCouponName = string.Empty;
            balance = 0;
            // Unlike the classes that default dates to the current time, endDate starts at
            // DateTime.MinValue, so a comparison endDate < DateTime.Now is true for an entry whose
            // date was never set.
            endDate = DateTime.MinValue;
            status = 0;
            note = string.Empty;
            choose = false;
            lpdj = 0;
            code = string.Empty;
        }
    }
    /// <summary>
    /// 停车优惠券
    /// </summary>
    public class WeChatParkYHQCouponList
    {
        /// <summary>
        /// Has no constructor, so couponTypeName and endDate start null and the numbers 0; endDate
        /// is a string here, unlike the DateTime endDate of WeChatParkCodeCouponList.
        /// </summary>
        public int vipId { get; set; }
        public int couponType { get; set; }
        public string couponTypeName { get; set; }
        public string endDate { get; set; }
        public double balance { get; set; }
        public int isexpired { get; set; }
    }





    /// <summary>
    /// 积分规则
    /// </summary>
    public class PointRule
    {
        public int vipType { get; set; }
        /// <summary>
        /// 积分
        /// </summary>
        public double ExchangeCent { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public double ExchangeMoney { get; set; }
        /// <summary>
        /// 最小积分
        /// </summary>
        public double minpoint { get; set; }
        /// <summary>
        /// 积分ID
        /// </summary>
        public int pointTypeId { get; set; }
        /// <summary>
        /// 积分名称
        /// </summary>
        public string pointTypeName { get; set; }
        /// <summary>
        ///单小时抵扣积分
        /// </summary>
        public double pointOfHour { get; set; }
        /// <summary>
        /// 可抵扣停车时长
        /// </summary>
        public double pointParkTime { get; set; }
        /// <summary>
        /// 可抵扣停车时长
        /// </summary>
        public double canDeduParkTime { get; set; }
        /// <summary>
        /// 每次限制抵扣时长
        /// </summary>
        public double limitDeduParkTime { get; set; }
        /// <summary>
        /// 停车单价
        /// </summary>
        public double parkPrice { get; set; }
        /// <summary>
        /// Zeroes every rule value; dividing by ExchangeCent, pointOfHour or parkPrice on a rule
        /// left unfilled gives infinity or NaN, since double division by zero does not throw.
        /// </summary>
        public PointRule()
        {
            vipType = 0;
            ExchangeCent = 0;
            ExchangeMoney = 0;
            minpoint = 0;
            pointTypeId = 0;
            pointTypeName = string.Empty;
            pointOfHour = 0;
            pointParkTime = 0;
            canDeduParkTime = 0;
            limitDeduParkTime = 0;
            parkPrice = 0;
        }
    }
    /// <summary>
    /// 赠送规则值
    /// </summary>
    public class ReduceDetail
    {
        /// <summary>
        /// 会员类型
        /// </summary>
        public int vipType { get; set; }
        /// <summary>
        /// 特价
        /// </summary>
        public int type { get; set; }
        /// <summary>
        /// 对于会员1免费只支持0
        /// </summary>
        public double freeTime { get; set; }
        /// <summary>
        /// 优惠信息
        /// </summary>
        public string description { get; set; }
        /// <summary>
        /// 赠送小时
        /// </summary>
        public double freeHours { get; set; }
        /// <summary>
        /// 免费时长
        /// </summary>
        public double freeParkTime { get; set; }
        /// <summary>
        /// Zeroes freeTime, freeHours and freeParkTime, so an unfilled rule carries no time in any
        /// of the three.
        /// </summary>
        public ReduceDetail()
        {
            vipType = 0;
            type = 0;
            freeTime = 0;
            description = string.Empty;
            freeHours = 0;
            freeParkTime = 0;
        }
    }
    /// <summary>
    ///  赠送规则值
    /// </summary>
    public class ReduceDetail1
    {
        public int ruleId { get; set; }
        public int vipType { get; set; }
        public int type { get; set; }
        /// <summary>
        /// freeTime is an int here but a double in ReduceDetail, so copying from ReduceDetail needs
        /// an explicit cast that truncates toward zero, e.g. 1.5 becomes 1.
        /// </summary>
        public int freeTime { get; set; }
        public string description { get; set; }
        public ReduceDetail1()
        {
            ruleId = 0;
            vipType = 0;
            type = 0;
            freeTime = 0;
            description = string.Empty;
        }
    }

    public class WeChatJFDHSC
    {
        public int GZID { get; set; }
        public int DHLX { get; set; }
        public int DHJF { get; set; }
        public int DHJE { get; set; }
        public int DHSJ { get; set; }
        public int JFDHSX { get; set; }
        public int JMSJ { get; set; }

        /// <summary>
        /// Assigns 0 to each integer member, which equals the language default for int.
        /// </summary>
        public WeChatJFDHSC()
        {
            GZID = 0;
            DHLX = 0;
            DHJF = 0;
            DHJE = 0;
            DHSJ = 0;
            JFDHSX = 0;
            JMSJ = 0;
        }

    }
    /// <summary>
    /// 停车记录主表
    /// </summary>
    public class WeChatParkJL
    {
        /// <summary>
        /// The field shares its name with its element type, which C# allows; the constructor's
        /// this. prefix makes the member reference explicit, and the list starts null.
        /// </summary>
        public List<WeChatParkJLitem> WeChatParkJLitem;
        public int jybh { get; set; }
        public int mdid { get; set; }
        public DateTime djsj { get; set; }
        public DateTime rcsj { get; set; }
        public int tcsc { get; set; }
        public string cph { get; set; }
        public double tcje { get; set; }
        public double zfje { get; set; }
        public int hyid { get; set; }
        public int hyktype { get; set; }
        public string hykno { get; set; }
        public string unionid { get; set; }
        public string openid { get; set; }
        public int status { get; set; }
        public int publicid { get; set; }
        public int paystatus { get; set; }
        public int bmqstatus { get; set; }
        public int yhqstatus { get; set; }
        public int pointstatus { get; set; }
        public double parkPrice { get; set; }
        public double point { get; set; }
        /// <summary>
        /// Park表的Dchz字段
        /// </summary>
        public string storeCode { get; set; }

        public int DHJF { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string orderNo { get; set; }
        public WeChatParkJL()
        {
            jybh = 0;
            mdid = 0;
            // djsj and rcsj both default to the local construction time, so a record saved without
            // setting them carries two near-identical timestamps.
            djsj = DateTime.Now;
            rcsj = DateTime.Now;
            tcsc = 0;
            cph = string.Empty;
            tcje = 0;
            zfje = 0;
            hyid = 0;
            hyktype = 0;
            hykno = string.Empty;
            unionid = string.Empty;
            openid = string.Empty;
            status = 0;
            publicid = 0;
            this.WeChatParkJLitem = null;
            paystatus = 0;
            bmqstatus = 0;
            yhqstatus = 0;
            pointstatus = 0;
            parkPrice = 0;
            point = 0;
            storeCode = string.Empty;
            DHJF = 0;
            orderNo = string.Empty;
        }
    }
    /// <summary>
    /// 停车记录从表
    /// </summary>
    public class WeChatParkJLitem
    {
        /// <summary>
        /// jybh also appears on WeChatParkJL; nothing here ties a line to its header beyond the
        /// value the caller writes into both.
        /// </summary>
        public int jybh { get; set; }
        public int zflx { get; set; }
        public double fkje { get; set; }
        public double jf { get; set; }
        public string dkbz { get; set; }
        public int dksc { get; set; }
        public string couponEndTime { get; set; }
        public int inx { get; set; }
        public WeChatParkJLitem()
        {
            jybh = 0;
            zflx = 0;
            fkje = 0;
            jf = 0;
            dkbz = string.Empty;
            couponEndTime = string.Empty;
            inx = 0;
            dksc = 0;
        }
    }

    /// <summary>
    /// Amounts and times are ints; a double amount from WeChatSubmitPark needs an explicit cast,
    /// which truncates toward zero, e.g. 12.7 becomes 12.
    /// </summary>
    public class submitParkFreeReq
    {
        public string orderNo { get; set; }
        public int freeMoney { get; set; }
        public int freeTime { get; set; }
        /// <summary>
        /// freeDetail starts null; ParkSubmitSuccess reuses the same item type for its own
        /// freeDetail list.
        /// </summary>
        public List<submitParkFreeReqItem> freeDetail { get; set; }

        public submitParkFreeReq()
        {
            orderNo = string.Empty;
            freeMoney = 0;
            freeTime = 0;
            freeDetail = null;
        }
    }
    public class submitParkFreeReqItem
    {
        public string code { get; set; }
        public int type { get; set; }
        public int money { get; set; }
        public int time { get; set; }

        public submitParkFreeReqItem()
        {
            code = string.Empty;
            money = 0;
            type = 0;
            time = 0;
        }
    }

    /// <summary>
    /// 推送支付返回给W2
    /// </summary>
    public class submitParkFreeResponse
    {
        /// <summary>
        /// payable is an int and starts at 0, with orderNo empty.
        /// </summary>
        public int payable { get; set; }
        public string orderNo { get; set; }
        public submitParkFreeResponse()
        {
            orderNo = string.Empty;
            payable = 0;
        }
    }


    /// <summary>
    /// 停车新交互
    /// </summary>
    public class ParkOut
    {
        public int resCode { get; set; }
        public string resMsg { get; set; }
        /// <summary>
        /// data is typed as object, so readers must cast or convert it to the concrete type that
        /// was stored.
        /// </summary>
        public Object data { get; set; }
        public ParkOut()
        {
            // resCode starts at -1, not 0, so a ParkOut returned before anything sets it differs
            // from QueryParkFeeout and CrmParkInterfaceResponse, whose codes start at 0.
            resCode = -1;
            resMsg = string.Empty;
            data = null;
        }
    }


    public class  QueryParkFeeout
    {
        public int resCode=0;
        public string resMsg = string.Empty;
        /// <summary>
        /// data is created as an empty list by its initializer, unlike most list members here, so
        /// it can be enumerated or appended to without a null check.
        /// </summary>
        public List<QueryParkFeeoutItem> data = new List<QueryParkFeeoutItem>();
    }


    /// <summary>
    /// Field-initialized row: text members start empty, and elapsedTime, payable and delayTime
    /// start at 0.
    /// </summary>
    public class QueryParkFeeoutItem
    {
        public string orderNo = string.Empty;
        public string entryTime = string.Empty;
        public string payTime = string.Empty;
        public int elapsedTime = 0;
        public string imgName = string.Empty;
        public int payable = 0;
        public int delayTime = 0;
    }

    public class CrmParkInterfaceRequset
    {
        public String method { get; set; }
        /// <summary>
        /// ts is 64-bit, so values beyond int's 2,147,483,647 limit fit; the constructor leaves it
        /// 0 and sig empty, so both must be set before sending.
        /// </summary>
        public Int64 ts { get; set; }
        public String sig { get; set; }
        public int ver { get; set; }
        /// <summary>
        /// args is object, so any request body, such as CrmParkFreeQueryrequest, can be placed in
        /// it without a dedicated envelope type.
        /// </summary>
        public Object args { get; set; }
        public CrmParkInterfaceRequset()
        {
            method = string.Empty;
            ts = 0;
            sig = string.Empty;
            ver = 0;
            args = null;
        }
    }
    public class CrmParkInterfaceResponse
    {
        public int errCode { get; set; }
        public string errMessage { get; set; }
        /// <summary>
        /// result is object and starts null, so a reader must check it and cast it to the expected
        /// type.
        /// </summary>
        public Object result { get; set; }

        public CrmParkInterfaceResponse()
        {
            errMessage = string.Empty;
            errCode = 0;
            result = null;
        }
    }
    /// <summary>
    /// 查询免费时长接口  request
    /// </summary>
    public class CrmParkFreeQueryrequest
    {
        public int vipid { get; set; }
        public int storeid { get; set; }
        /// <summary>
        /// begintime and endtime are strings, not DateTime, so their format is whatever the caller
        /// writes; both start empty.
        /// </summary>
        public string begintime { get; set; }
        public string endtime { get; set; }
        public CrmParkFreeQueryrequest()
        {
            vipid = 0;
            storeid = 0;
            begintime = string.Empty;
            endtime = string.Empty;
        }
    }
    /// <summary>
    ///  查询免费时长接口response
    /// </summary>
    public class CrmParkFreeQueryresponse
    {
        /// <summary>
        /// Every member is a string, including viptype_free and sale_free, which
        /// GetVipParkingReduceOut stores as double. Moving values across needs parsing, and
        /// double.Parse uses the current culture's decimal separator.
        /// </summary>
        public string vipid { get; set; }
        public string viptype { get; set; }
        public string vipname { get; set; }
        public string viptype_free { get; set; }
        public string sale_free { get; set; }
        public CrmParkFreeQueryresponse()
        {
            vipid = string.Empty;
            viptype = string.Empty;
            vipname = string.Empty;
            viptype_free = string.Empty;
            sale_free = string.Empty;
        }
    }



    /// <summary>
    /// 外部传送过来的减免样式
    /// </summary>
    public class WeChatSubmitParkMsgIn
    {
        /// <summary>
        /// Times arrive as strings, parkTime as double and parkPayMoney as int, while
        /// WeChatSubmitPark uses DateTime, int and double for its matching members, so mapping
        /// between them needs conversion.
        /// </summary>
        public int type { get; set; }
        public string order { get; set; }
        public string startTime { get; set; }
        public string endTime { get; set; }
        public double parkTime { get; set; }
        public string carNo { get; set; }
        public int parkPayMoney { get; set; }
        public int couponId { get; set; }
        public int pointBillId { get; set; }
        /// <summary>
        /// reduceDetail here is a List&lt;ReduceDetail&gt;, not the ReduceDetail1 list held by
        /// GetVipParkingReduceOut.reduceDetail.
        /// </summary>
        public List<ReduceDetail> reduceDetail { get; set; }
        public WeChatSubmitParkMsgIn()
        {
            carNo = string.Empty;
            startTime = string.Empty;
            parkTime = 0;
            type = 0;
            order = string.Empty;
            parkPayMoney = 0;
            couponId = 0;
            pointBillId = 0;
            endTime = string.Empty;
            reduceDetail = null;
        }
    }
    /// <summary>
    /// Every member, including the ids and hour value, is a string that starts empty, so numeric
    /// inputs must be formatted first, e.g. an int 12 becomes "12".
    /// </summary>
    public class CrmParkFreeSubmitRequest
    {
        public string vipid { get; set; }
        public string platenumber { get; set; }
        public string viptype_free { get; set; }
        public string sale_free { get; set; }
        public string parking_hour { get; set; }
        public string storeid { get; set; }
        public string billid { get; set; }
        public CrmParkFreeSubmitRequest()
        {
            billid = string.Empty;
            storeid = string.Empty;
            parking_hour = string.Empty;
            sale_free = string.Empty;
            viptype_free = string.Empty;
            platenumber = string.Empty;
            vipid = string.Empty;
        }
    }

    public class CrmParkSubmitResponse
    {
        public string msg { get; set; }
        public CrmParkSubmitResponse()
        {
            msg = string.Empty;
        }
    }

    /// <summary>
    /// 新近线提交成功返回的交互信息
    /// </summary>
    public class ParkSubmitSuccess
    {
        /// <summary>
        /// Shares orderNo, freeMoney, freeTime and freeDetail with submitParkFreeReq and adds
        /// amount, discount and payment values, all as ints; freeDetail starts null.
        /// </summary>
        public string orderNo { get; set; }
        public int amount { get; set; }
        public int discount { get; set; }
        public int payType { get; set; }
        public int payMethod { get; set; }
        public int freeMoney { get; set; }
        public int freeTime { get; set; }
        public List<submitParkFreeReqItem> freeDetail { get; set; }
        public ParkSubmitSuccess()
        {
            orderNo = string.Empty;
            amount = 0;
            discount = 0;
            payType = 0;
            payMethod = 0;
            freeMoney = 0;
            freeTime = 0;
            freeDetail = null;
        }
    }
    /// <summary>
    /// 其他写入值提交返回得值
    /// </summary>
    public class ParkOtherPay
    {
        public string appid { get; set; }
        public string path { get; set; }
        public string url { get; set; }
        public string note { get; set; }
        /// <summary>
        /// param is object and starts null; payAmount is a double, unlike the int amounts in
        /// ParkSubmitSuccess, so copying between them needs an explicit cast.
        /// </summary>
        public Object param { get; set; }
        public double payAmount { get; set; }

        public ParkOtherPay()
        {
            appid =string.Empty;
            path = string.Empty;
            url = string.Empty;
            note = string.Empty;
            payAmount = 0;
            param = null;
        }
    }
}
