/*
 * Plain data classes for a CRM app server, with public properties and constructors that set
 * defaults and no other logic. They cover store detail lists, lucky wheel requests, invitation
 * codes, banquet coupon rules and coupon details, coupon claims, and brand categories. Two
 * three-level nestings appear: AppCodeCouponRuleList holds AppCodeCouponRule objects, which hold
 * AppCodeCouponRuleItem objects, and AppBrandList holds AppBrandCategory objects, which hold brand
 * detail lists. Every constructor sets strings to empty and numbers to zero but leaves every list
 * null, so readers must null-check any list before iterating it.
 */
using System.Collections.Generic;

namespace BravaLia.Crm.AppServer
{
    #region 用作接收字符参数

    /// <summary>
    /// A key/value pair kept in public fields rather than properties; both start as empty strings,
    /// so a new instance never has a null key or value.
    /// </summary>
    public class DataParam
    {
        public string key = string.Empty;
        public string value = string.Empty;
    }

    #endregion

    #region AppStoreInfoDetail

    /// <summary>
    /// APP门店信息详情
    /// </summary>
    public class AppStoreInfoDetail
    {
        /// <summary>
        /// 门店品牌指引列表
        /// </summary>
        public List<AppBrandGuideInfo> brandGuideInfoList { get; set; }

        /// <summary>
        /// 门店服务列表
        /// </summary>
        public List<AppLifeServiceInfo> lifeServiceInfoList { get; set; }

        /// <summary>
        /// Both lists start as null, not empty, so calling Count or foreach on a default instance
        /// throws unless the caller checks for null first.
        /// </summary>
        public AppStoreInfoDetail()
        {
            this.brandGuideInfoList = null;
            this.lifeServiceInfoList = null;
        }
    }

    #endregion AppStoreInfoDetail

    #region 幸运大转盘

    /// <summary>
    /// App抽奖类型
    /// </summary>
    public class AppSubmitLuckType
    {
        /// <summary>
        /// 会员标识
        /// </summary>
        public string token { get; set; }

        public int typeId { get; set; }

        /// <summary>
        /// A new instance has an empty token and typeId 0; nothing here rejects those defaults.
        /// </summary>
        public AppSubmitLuckType()
        {
            this.token = string.Empty;
            this.typeId = 0;
        }
    }

    /// <summary>
    /// APP转盘信息
    /// </summary>
    public class AppSubmitLuckInfo
    {
        /// <summary>
        /// 会员标识
        /// </summary>
        public string token { get; set; }

        public int typeId { get; set; }

        public int billId { get; set; }

        /// <summary>
        /// Carries the same token and typeId as AppSubmitLuckType plus a billId, and all three
        /// start empty or zero.
        /// </summary>
        public AppSubmitLuckInfo()
        {
            this.token = string.Empty;
            this.typeId = 0;
            this.billId = 0;
        }
    }

    #endregion 幸运大转盘

    #region 邀请码（存储邀请人信息）

    /// <summary>
    /// APP邀请码
    /// </summary>
    public class AppInvitationCodeInfo
    {
        /// <summary>
        /// 邀请码
        /// </summary>
        public string code { get; set; }

        /// <summary>
        /// 邀请人姓名
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 简介
        /// </summary>
        public string strBrief { get; set; }

        /// <summary>
        /// 图片地址
        /// </summary>
        public string imageUrl { get; set; }

        /// <summary>
        /// 链接
        /// </summary>
        public string url { get; set; }

        /// <summary>
        /// Every string starts empty, so none of the five fields is null on a default instance.
        /// </summary>
        public AppInvitationCodeInfo()
        {
            this.code = string.Empty;
            this.title = string.Empty;
            this.strBrief = string.Empty;
            this.imageUrl = string.Empty;
            this.url = string.Empty;
        }
    }

    #endregion 邀请码（存储邀请人信息）

    #region 宴席引导

    /// <summary>
    /// One entry in the ruleItems list of an AppCodeCouponRule, pairing a coupon type with one of
    /// its rules.
    /// </summary>
    public class AppCodeCouponRuleItem
    {
        /// <summary>
        /// 券ID
        /// </summary>
        public int codeCouponId { get; set; }

        /// <summary>
        /// 券类别名
        /// </summary>
        public string codeCouponName { get; set; }

        public int ruleId { get; set; }

        /// <summary>
        /// 规则名
        /// </summary>
        public string ruleName { get; set; }

        /// <summary>
        /// 面额
        /// </summary>
        public double faceValue { get; set; }

        /// <summary>
        /// 图片地址
        /// </summary>
        public string imageUrl { get; set; }

        /// <summary>
        /// 提示
        /// </summary>
        public string prompt { get; set; }

        /// <summary>
        /// 总数量
        /// </summary>
        public int totalNumber { get; set; }

        /// <summary>
        /// 已领数量
        /// </summary>
        public int usedNumber { get; set; }

        public int status { get; set; }

        /// <summary>
        /// The class doesn't enforce usedNumber ≤ totalNumber; the remaining count is derived from
        /// both, for example 100 total and 30 used leave 70.
        /// </summary>
        public AppCodeCouponRuleItem()
        {
            this.codeCouponId = 0;
            this.codeCouponName = string.Empty;
            this.ruleId = 0;
            this.ruleName = string.Empty;
            // faceValue is a double, so the integer literal 0 is converted to 0.0.
            this.faceValue = 0;
            this.imageUrl = string.Empty;
            this.prompt = string.Empty;
            this.totalNumber = 0;
            this.usedNumber = 0;
            this.status = 0;
        }
    }

    /// <summary>
    /// The middle level of the coupon nesting: it ties a billId and promId to the rule items under
    /// them.
    /// </summary>
    public class AppCodeCouponRule
    {
        /// <summary>
        /// 宴席漏斗ID
        /// </summary>
        public int billId { get; set; }

        public int promId { get; set; }

        /// <summary>
        /// 促销名称
        /// </summary>
        public string promName { get; set; }

        /// <summary>
        /// 规则列表
        /// </summary>
        public List<AppCodeCouponRuleItem> ruleItems { get; set; }

        public AppCodeCouponRule()
        {
            this.billId = 0;
            this.promId = 0;
            this.promName = string.Empty;
            // ruleItems stays null until assigned, so a rule with no items and an unfilled rule
            // look the same unless an empty list is set.
            this.ruleItems = null;
        }
    }

    /// <summary>
    /// The outermost wrapper around the coupon rules; its single list also starts null.
    /// </summary>
    public class AppCodeCouponRuleList
    {
        /// <summary>
        /// 宴席转化漏斗入口券列表
        /// </summary>
        public List<AppCodeCouponRule> offerCodeCouponList { get; set; }

        public AppCodeCouponRuleList()
        {
            this.offerCodeCouponList = null;
        }
    }

    /// <summary>
    /// Holds the same identifier fields as AppCodeCouponRuleItem (codeCouponId, ruleId) plus promId
    /// from the parent rule; remainTime is a string, so it must be parsed before any time
    /// arithmetic.
    /// </summary>
    public class AppCodeCouponDetail
    {
        public int codeCouponId { get; set; }

        public string codeCouponName { get; set; }

        public string imageUrl { get; set; }

        public string remainTime { get; set; }

        public int usedNumber { get; set; }

        public string useRange { get; set; }

        public string useDetail { get; set; }

        public string couponNotes { get; set; }

        public int promId { get; set; }

        public int ruleId { get; set; }

        public AppCodeCouponDetail()
        {
            this.codeCouponId = 0;
            this.codeCouponName = string.Empty;
            this.imageUrl = string.Empty;
            this.remainTime = string.Empty;
            this.usedNumber = 0;
            this.useRange = string.Empty;
            this.useDetail = string.Empty;
            this.couponNotes = string.Empty;
            this.promId = 0;
            this.ruleId = 0;
        }
    }

    #endregion 宴席引导

    #region 通过宴席自动领取握手券

    public class AppReceiveCodeCoupon
    {
        public string token { get; set; }

        public int billId { get; set; }

        public int codeCouponId { get; set; }

        /// <summary>
        /// 券的面值
        /// </summary>
        public double faceValue { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int quantity { get; set; }

        /// <summary>
        /// All five claim fields start empty or zero, so a faceValue of 0.0 or a quantity of 0
        /// stays in place when a caller sets neither.
        /// </summary>
        public AppReceiveCodeCoupon()
        {
            this.token = string.Empty;
            this.billId = 0;
            this.codeCouponId = 0;
            this.faceValue = 0;
            this.quantity = 0;
        }
    }

    #endregion 通过宴席自动领取握手券

    #region 品牌指引

    //品牌类别
    public class AppBrandCategory
    {
        public string categoryCode { get; set; } //类别编码

        public string categoryName { get; set; } //类别名称

        public List<AppBrandDetail> brandDetailList { get; set; }    //单个品牌信息

        /// <summary>
        /// Code and name start empty; brandDetailList starts null, as in the other container
        /// classes.
        /// </summary>
        public AppBrandCategory()
        {
            this.categoryCode = string.Empty;
            this.categoryName = string.Empty;
            this.brandDetailList = null;
        }
    }

    //品牌指引
    public class AppBrandList
    {
        public List<AppBrandCategory> brandList { get; set; }    //品牌列表

        /// <summary>
        /// brandList starts null, so a default AppBrandList has no category list, not an empty one.
        /// </summary>
        public AppBrandList()
        {
            this.brandList = null;
        }
    }
    #endregion
}
