/*
 * Plain data holders for coupon bills, their per-store rule items and per-VIP-type money details,
 * plus small id-only shapes keyed by bill, rule, coupon and store. A WeChatCouponBill owns a list
 * of WeChatCouponBillItems, and each item may own a list of WeChatCouponBillItemDetail entries.
 * The two list wrappers hold lists of bills. Constructors set mostly zero, empty-string or null
 * defaults and leave every list null, so callers must create a list before adding to it. The only
 * logic is the bill's finditem lookup by store and coupon id.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Wraps a single list of bills. CouponList starts null rather than empty, so consumers must
    /// null-check before iterating or counting.
    /// </summary>
    public class WeChatCouponBillList
    {
        public List<WeChatCouponBill> CouponList { get; set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatCouponBillList()
        {
            this.CouponList = null;
        }
    }
    /// <summary>
    /// Holds two independent lists, one of bills and one of WeChatCodeCouponRule entries. Both stay
    /// null until assigned, and either may be set without the other.
    /// </summary>
    public class WeChatCouponCenterList
    {
        public List<WeChatCouponBill> CouponList { get; set; }
        public List<WeChatCodeCouponRule> offerCodeCouponList { get; set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatCouponCenterList()
        {
            this.CouponList = null;
            this.offerCodeCouponList = null;
        }
    }
    /// <summary>
    /// One coupon bill: its rule and bill ids, a text description, the rule items that break it
    /// down by store and coupon, and a list of VIP group ids.
    /// </summary>
    public class WeChatCouponBill
    {
        /// <summary>
        /// 优惠规则
        /// </summary>
        public int ruleId { get; set; }
        /// <summary>
        /// 优惠单号
        /// </summary>
        public int billId { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string content { get; set; }
        /// <summary>
        /// 优惠规则明细
        /// </summary>
        public List<WeChatCouponBillItems> ruleItems { get; set; }

        /// <summary>
        /// Stored as text, not as a number like the other ids.
        /// </summary>
        public string m_authId { get; set; }
        /// <summary> 
        /// VIP组
        /// </summary>
        public List<int> vipGroupItems { get; set; }
        /// <summary>
        /// Scans ruleItems in order and returns the first item whose storeId and couponId both
        /// match. A later item with the same pair is never returned. For example, with items (store
        /// 1, coupon 5) and (store 2, coupon 5), finditem(2, 5) returns the second item and
        /// finditem(3, 5) returns null. The result is also null when ruleItems is null or empty, so
        /// callers must null-check it.
        /// </summary>
        public WeChatCouponBillItems finditem(int storeId, int couponId)
        {
            // A bill from the default constructor has ruleItems set to null, and this guard makes
            // it yield null instead of throwing.
            if (ruleItems != null)
            {
                foreach (WeChatCouponBillItems item in ruleItems)
                {
                    if (item.storeId == storeId && item.couponId == couponId)
                    {
                        return item;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatCouponBill()
        {
            this.ruleId = 0;
            this.billId = 0;
            this.content = string.Empty;
            this.ruleItems = null;
            // Defaults to the text "0", unlike content, which defaults to an empty string.
            m_authId = "0";
            vipGroupItems = null;
        }
    }
    /// <summary>
    /// Holds a single billId and storeId pair, both 0 by default, rather than any list.
    /// </summary>
    public class WeChatCouponCenterBillList
    {
        /// <summary>
        /// 优惠单号
        /// </summary>
        public int billId { get; set; }
        /// <summary>
        /// 门店
        /// </summary>
        public int storeId { get; set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatCouponCenterBillList()
        {
            this.billId = 0;
            this.storeId = 0;
        }
    }
    /// <summary>
    /// One rule line for a store and coupon. It carries the face amount, the receive state, four
    /// separate count limits each with its own note text, the received count, and an optional
    /// breakdown in item of money by VIP type.
    /// </summary>
    public class WeChatCouponBillItems
    {
        /// <summary>
        /// 优惠规则单号
        /// </summary>
        public int ruleId { get; set; }
        public int billId { get; set; }
        /// <summary>
        /// 门店
        /// </summary>
        public int storeId { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string storeName { get; set; }
        /// <summary>
        /// 客户群
        /// </summary>
        public int vipType { get; set; }
        /// <summary>
        /// 优惠券
        /// </summary>
        public int couponId { get; set; }

        /// <summary>
        /// 面值
        /// </summary>
        public double amount { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        public DateTime validDate { get; set; }
        /// <summary>
        /// 优惠券名称
        /// </summary>
        public string couponName { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string content { get; set; }
        /// <summary>
        /// 是否可领取
        /// </summary>
        public int canReceive { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string prompt { get; set; }
        /// <summary>
        /// 领取总数限制
        /// </summary>
        public int limitNumber { get; set; }
        /// <summary>
        /// 领取总数限制说明
        /// </summary>
        public string limitNote { get; set; }
        /// <summary>
        /// 每日领取数限制
        /// </summary>
        public int dayOfLimitNumber { get; set; }
        /// <summary>
        /// 每日领取数限制说明
        /// </summary>
        public string dayOfLimitNote { get; set; }
        /// <summary>
        /// 单个会员领取数限制
        /// </summary>
        public int limitNumberOfSingleMember { get; set; }
        /// <summary>
        /// 单个会员领取数限制说明
        /// </summary>
        public string limitNoteOfSingleMember { get; set; }
        /// <summary>
        /// 单个会员每日领取数限制
        /// </summary>
        public int dayOfLimitNumberOfSingleMember { get; set; }
        /// <summary>
        /// 单个会员每日领取数限制说明
        /// </summary>
        public string dayOfLimitNoteOfSingleMember { get; set; }
        /// <summary>
        /// 优惠金额明细
        /// </summary>
        public List<WeChatCouponBillItemDetail> item { get; set; }
        /// <summary>
        /// 已领取数
        /// </summary>
        public int receiveCount { get; set; }
        /// <summary>
        /// 优惠券图片
        /// </summary>
        public string couponImg { get; set; }
        //结束时间
        public DateTime endDate { get; set; }
        /// <summary>
        /// An int kept apart from the DateTime endDate. The constructor sets it to 0 while endDate
        /// starts at DateTime.MinValue.
        /// </summary>
        public int endTime { get; set; }
        //优惠券的额外名称
        public string showName { get; set; }

        /// <summary>
        /// A double that defaults to 0 like amount. Nothing in this class relates it to amount.
        /// </summary>
        public double percent { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatCouponBillItems()
        {
            this.ruleId = 0;
            this.billId = 0;
            this.storeId = 0;
            this.storeName = string.Empty;
            this.vipType = 0;
            this.couponId = 0;
            this.amount = 0;
            // validDate starts at DateTime.MaxValue and endDate starts at DateTime.MinValue. An
            // unset validDate therefore compares later than any real date, and an unset endDate
            // compares earlier than any real date.
            this.validDate = DateTime.MaxValue;
            this.couponName = string.Empty;
            this.content = string.Empty;
            this.canReceive = 0;
            this.prompt = string.Empty;
            this.limitNumber = 0;
            this.limitNote = string.Empty;
            this.dayOfLimitNumber = 0;
            this.dayOfLimitNote = string.Empty;
            this.limitNumberOfSingleMember = 0;
            this.limitNoteOfSingleMember = string.Empty;
            this.dayOfLimitNumberOfSingleMember = 0;
            this.dayOfLimitNoteOfSingleMember = string.Empty;
            // The detail list stays null, not empty, until a caller assigns one. Code that reads
            // item must handle null.
            this.item = null;
            this.receiveCount = 0;
            this.couponImg = string.Empty;
            this.endDate = DateTime.MinValue;
            this.endTime = 0;
            this.showName = string.Empty;
            this.percent = 0;
        }
    }
    /// <summary>
    /// Pairs a vipType with a couponMoney amount, both 0 by default. A WeChatCouponBillItems holds
    /// a list of these in its item property.
    /// </summary>
    public class WeChatCouponBillItemDetail
    {
        /// <summary>
        /// Vip类型
        /// </summary>
        public int vipType { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public double couponMoney { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatCouponBillItemDetail()
        {
            this.vipType = 0;
            this.couponMoney = 0;
        }
    }
    /// <summary>
    /// Names one coupon through four ids, rule, bill, coupon and store, all 0 by default. finditem
    /// on a bill matches only the store and coupon pair of these.
    /// </summary>
    public class WeChatRecieveCoupon
    {
        /// <summary>
        /// 优惠规则单号
        /// </summary>
        public int ruleId { get; set; }
        /// <summary>
        /// 优惠单号
        /// </summary>
        public int billId { get; set; }
        /// <summary>
        /// 优惠券编号
        /// </summary>
        public int couponId { get; set; }
        /// <summary>
        /// 门店编号
        /// </summary>
        public int storeId { get; set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatRecieveCoupon()
        {
            this.ruleId = 0;
            this.billId = 0;
            this.couponId = 0;
            this.storeId = 0;
        }
    }
    /// <summary>
    /// Carries only a storeId, defaulting to 0.
    /// </summary>
    public class WeChatRecieveCon
    {
        public int storeId { get; set; }
        public WeChatRecieveCon()
        {
            this.storeId = 0;
        }
    }
    /// <summary>
    /// 微信优惠券详情
    /// </summary>
    public class WeChatCouponDetailCon
    {
        /// <summary>
        /// 优惠编码
        /// </summary>
        public int billId { get; set; }
        /// <summary>
        /// 优惠券编码
        /// </summary>
        public int couponId { get; set; }
        /// <summary>
        /// 优惠规则编码
        /// </summary>
        public int ruleId { get; set; }
        /// <summary>
        /// 门店编码
        /// </summary>
        public int storeId { get; set; }
        /// <summary>
        /// Sets the same four ids as WeChatRecieveCoupon to 0. A zero id is the default here and is
        /// not rejected by this class.
        /// </summary>
        public WeChatCouponDetailCon()
        {
            this.billId = 0;
            this.couponId = 0;
            this.ruleId = 0;
            this.storeId = 0;
        }
    }
    /// <summary>
    /// 微信优惠券详情
    /// </summary>
    public class WeChatCouponDetail
    {
        /// <summary>
        /// 优惠券编号
        /// </summary>
        public int couponId { get; set; }
        /// <summary>
        /// 优惠券名称
        /// </summary>
        public string couponName { get; set; }
        /// <summary>
        /// 优惠券图片
        /// </summary>
        public string image { get; set; }
        /// <summary>
        /// 截止日期
        /// </summary>
        public string lastDate { get; set; }
        /// <summary>
        /// 已领取数
        /// </summary>
        public int recievedCount { get; set; }
        /// <summary>
        /// 拥有商家
        /// </summary>
        public string validMerchant { get; set; }
        /// <summary>
        /// 优惠描述
        /// </summary>
        public string discountDetail { get; set; }
        /// <summary>
        /// 优惠须知
        /// </summary>
        public string couponNote { get; set; }
        /// <summary>
        /// 优惠额外名称
        /// </summary>
        public string showName { get; set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatCouponDetail()
        {
            this.couponId = 0;
            this.couponName = string.Empty;
            this.image = string.Empty;
            // lastDate is a string here, unlike the DateTime fields on WeChatCouponBillItems, and
            // defaults to an empty string rather than to a date value.
            this.lastDate = string.Empty;
            this.recievedCount = 0;
            this.validMerchant = string.Empty;
            this.discountDetail = string.Empty;
            this.couponNote = string.Empty;
            // showName defaults to empty, matching the default on WeChatCouponBillItems.
            this.showName = string.Empty;
        }
    }
}
