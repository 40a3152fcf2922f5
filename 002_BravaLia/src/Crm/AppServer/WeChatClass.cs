/*
 * Plain request and response carriers for the WeChat payment, coupon, buy-rule and member-pay
 * calls, with no methods beyond constructors. Each constructor only assigns starting values, so
 * most text fields begin as empty strings rather than null and a caller fills in only what a given
 * call needs. Store ids default to -1 in the detail, unified-order and member-order conditions but
 * to 0 in WeChatGetBuyRuleCondition, so no single unset value holds across all classes.
 */
namespace BravaLia.Crm.AppServer
{
    using System;
    using System.Collections.Generic;

    //获取购买规则列表请求参数
    public class WeChatGetBuyRuleCondition
    {
        public int storeId { get; set; }
        public int sortField { get; set; }
        public int sortType { get; set; }
        public int bj { get; set; }

        /// <summary>
        /// All four values are set to 0, which an int already holds, so this constructor only makes
        /// the starting state explicit.
        /// </summary>
        public WeChatGetBuyRuleCondition()
        {
            storeId = 0;
            sortField = 0;
            sortType = 0;
            bj = 0;
        }
    }

    //优惠券列表
    public class qbqlist
    {
        /// <summary>
        /// qbqlist has no constructor or initializers, so an unset qid or qlx is 0, je is 0.0, and
        /// ksrq and jsrq are DateTime.MinValue.
        /// </summary>
        public int qid;
        public int qlx;
        public double je;
        public DateTime ksrq;
        public DateTime jsrq;
    }

    //会员支付请求返回值
    public class MEMBERPAYINFORETURN
    {
        /// <summary>
        /// 会员权益升级后类型（0-未升级 1-以前）
        /// </summary>
        public int newVipType = 0;

        /// <summary>
        /// 会员id
        /// </summary>
        public int vipId;

        /// <summary>
        /// 会员权益升级后类型名称
        /// </summary>
        public string newVipTypeName = null;

        /// <summary>
        /// 会员权益日期
        /// </summary>
        public string validDate = null;

        /// <summary>
        /// 赠送明细
        /// </summary>
        public List<giftListItem> giftItem = null;
    }

    /// <summary>
    /// 赠送明细
    /// </summary>
    public class giftListItem
    {
        /// <summary>
        /// 赠送id
        /// </summary>
        public int giftId = 0;

        /// <summary>
        /// 赠送名称
        /// </summary>
        public string giftName = null;

        /// <summary>
        /// 余额
        /// </summary>
        public double balance = 0.0;

        /// <summary>
        /// 明细金额
        /// </summary>
        public double amount = 0.0;

        /// <summary>
        /// 优惠券号
        /// </summary>
        public string couponCode = null;
    }


    //获取购买规则详情列表请求参数
    public class WeChatGetBuyRuleDetailCondition
    {
        public int storeId { get; set; }
        public int couponId { get; set; }
        public int billId { get; set; }
        /// <summary>
        /// storeId starts at -1 here, not 0 as in WeChatGetBuyRuleCondition, so an unset store id
        /// arrives as -1.
        /// </summary>
        public WeChatGetBuyRuleDetailCondition()
        {
            storeId = -1;
            couponId = 0;
            billId = 0;
        }
    }

    public class TransCouponCodePaymentReq
    {
        /// <summary>
        /// 会员ID
        /// </summary>
        public int vipId { get; set; }
        /// <summary>
        /// 优惠券列表
        /// </summary>
        public List<CodeCouponList> codeCouponList { get; set; }

        /// <summary>
        /// 线上订单号
        /// </summary>
        public string onlineOrderNumber { get; set; }

        /// <summary>
        /// The list is created empty, so codeCouponList is not null unless a caller assigns null;
        /// vipId starts at -1 and onlineOrderNumber as an empty string.
        /// </summary>
        public TransCouponCodePaymentReq()
        {
            vipId = -1;
            codeCouponList = new List<CodeCouponList>();
            onlineOrderNumber = string.Empty;
        }
    }

    public class UpdateVipCouponReq
    {

        ///会员ID，必填
        public int vipId { get; set; }
        /// 优惠券类型，必填
        public int couponType { get; set; }
        /// 优惠劵ID，必填
        public int promotionId { get; set; }
        /// 优惠券面值，必填
        public double couponMoney { get; set; }
        /// 优惠券开始日期，yyyyMMdd
        public string couponBeginTime { get; set; }
        /// 优惠券结束日期，yyyyMMdd
        public string couponEndTime { get; set; }
        public string storeCode { get; set; }
        public string cashier { get; set; }
        /// 管理说明
        public string brief { get; set; }
        //订单号
        public string orderno { get; set; }
        /// <summary>
        /// procType is not assigned by the constructor below, so it stays 0 unless a caller sets
        /// it.
        /// </summary>
        public int procType { get; set; }

        /// <summary>
        /// orderno is not assigned here, so unlike the other text properties it starts as null
        /// rather than an empty string; couponMoney starts at 0.00.
        /// </summary>
        public UpdateVipCouponReq()
        {
            vipId = 0;
            couponType = 0;
            promotionId = 0;
            couponMoney = 0.00;
            couponBeginTime = string.Empty;
            couponEndTime = string.Empty;
            storeCode = string.Empty;
            cashier = string.Empty;
            brief = string.Empty;
        }

    }

    public class CodeCouponList
    {
        /// <summary>
        /// 优惠券码
        /// </summary>
        public string couponCode { get; set; }
        /// <summary>
        /// couponCode starts as an empty string, so a CodeCouponList created without a code reads
        /// as empty rather than null.
        /// </summary>
        public CodeCouponList()
        {
            couponCode = string.Empty;
        }
    }

    //微信支付成功确认请求参数
    public class WeChatPaySuccessCondition
    {
        public string code { get; set; }
        public string openid { get; set; }
        public string transactionId { get; set; }
        public string time_end { get; set; }
        public string rzstoreId { get; set; }
        public int total_fee { get; set; }

        /// <summary>
        /// Every string starts empty, but total_fee is left at the int default of 0; time_end is
        /// kept as a string, so no date parsing happens in this class.
        /// </summary>
        public WeChatPaySuccessCondition()
        {
            code = string.Empty;
            openid = string.Empty;
            transactionId = string.Empty;
            time_end = string.Empty;
            rzstoreId = string.Empty;
        }
    }

    //微信统一下单请求参数
    public class WeChatPayUnifiedOrderCondition
    {
        public int billId { get; set; }
        public int storeId { get; set; }
        public int totalMoney { get; set; }
        public int couponId { get; set; }
        public double couponMoney { get; set; }
        public int quantity { get; set; }
        public int couponPackId { get; set; }

        /// <summary>
        /// quantity defaults to 1 and storeId to -1, while couponPackId is not assigned and stays
        /// 0; totalMoney is an int whereas couponMoney is a double.
        /// </summary>
        public WeChatPayUnifiedOrderCondition()
        {
            billId = 0;
            totalMoney = 0;
            storeId = -1;
            couponId = 0;
            couponMoney = 0.0;
            quantity = 1;
        }
    }

    /// <summary>
    /// 微信会员室内下单
    /// </summary>
    public class WeChatPayHYKUnifiedOrderCondition
    {
        /// <summary>
        /// 会员ID
        /// </summary>
        public int vipId { get; set; }
        public int storeId { get; set; }
        public int totalMoney { get; set; }

        /// <summary>
        /// storeId defaults to -1 as in the other unified-order conditions; vipId and totalMoney
        /// start at 0.
        /// </summary>
        public WeChatPayHYKUnifiedOrderCondition()
        {
            vipId = 0;
            totalMoney = 0;
            storeId = -1;
        }
    }

    public class WeChatPayHYKUnifiedOrderCondition2
    {
        /// <summary>
        /// 会员ID
        /// </summary>
        public int vipId { get; set; }
        public int storeId { get; set; }
        /// <summary>
        /// Unlike WeChatPayHYKUnifiedOrderCondition, totalMoney here is a double, so it can hold a
        /// value such as 12.50 where the int version holds only whole numbers.
        /// </summary>
        public double totalMoney { get; set; }
        public int payType { get; set; }
        public int giftId { get; set; }

        /// <summary>
        /// payType and giftId are not assigned, so both start at 0 alongside vipId.
        /// </summary>
        public WeChatPayHYKUnifiedOrderCondition2()
        {
            vipId = 0;
            totalMoney = 0.00;
            storeId = -1;
        }
    }

    public class ConformPay
    {
        public int billId { get; set; }
        public string code { get; set; }
        public int totalMoney { get; set; }
        public string timeStart { get; set; }
        public string timeEnd { get; set; }
        public string reFund { get; set; }
        public string unionId { get; set; }
        public string openId { get; set; }
        /// <summary>
        /// 公众号ID
        /// </summary>
        public int publicId { get; set; }
        public DateTime serverTime { get; set; }
        public int vipId { get; set; }
        public int billType { get; set; }
        /// <summary>
        /// 会员类型
        /// </summary>
        public int vipType { get; set; }
        public string cardCode { get; set; }
        public string prepayId { get; set; }
        public int rePay { get; set; }
        /// <summary>
        /// Every property is set, texts to empty strings, numbers to 0 and serverTime to
        /// DateTime.MinValue, so a fresh ConformPay holds no nulls.
        /// </summary>
        public ConformPay()
        {
            billId = 0;
            code = string.Empty;
            totalMoney = 0;
            timeStart = string.Empty;
            timeEnd = string.Empty;
            reFund = string.Empty;
            unionId = string.Empty;
            openId = string.Empty;
            publicId = 0;
            serverTime = DateTime.MinValue;
            vipId = 0;
            billType = 0;
            vipType = 0;
            cardCode = string.Empty;
            prepayId = string.Empty;
            rePay = 0;
        }
    }

    //线上微信退款
    public class WeChatPayReturncondition
    {
        public string code { get; set; }
        /// <summary>
        /// code starts as an empty string, so it is not null on a newly created object.
        /// </summary>
        public WeChatPayReturncondition()
        {
            code = string.Empty;
        }
    }
}
