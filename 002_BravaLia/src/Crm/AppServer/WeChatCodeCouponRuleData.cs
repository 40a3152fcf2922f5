using System;
using System.Collections.Generic;
namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 微信报价密码券规则列表类
    /// </summary>
    public class WeChatCodeCouponRuleList
    {
        public List<WeChatCodeCouponRule> offerCodeCouponList
        {
            get;
            set;
        }

        /// <summary>
        /// 初始化信息
        /// </summary>
         public WeChatCodeCouponRuleList()
	    {
            // The list starts as null, not empty. Consumers must check it for null before
            // enumerating.
            offerCodeCouponList = null;
	    }
    }

    /// <summary>
    /// 微信报价密码券规则类
    /// </summary>
    public class WeChatCodeCouponRule
    {
        /// <summary>
        /// 消费流水号
        /// </summary>
        public int billId
        {
            get;
            set;
        }

        /// <summary>
        /// 促销主题
        /// </summary>
        public int promId
        {
            get;
            set;
        }

        /// <summary>
        /// 门店编码
        /// </summary>
        public int storeId
        {
            get;
            set;
        }

        /// <summary>
        /// 促销主题名称
        /// </summary>
        public string promName
        {
            get;
            set;
        }

        /// <summary>
        /// 礼券包标识,1 是， 0 否
        /// </summary>
        public  int giftPackageFlag
        {
            get;
            set;
        }

        /// <summary>
        /// 1允许代销-不要求消费礼品券，0不允许代销-要求消费礼品券
        /// </summary>
        public int isNeedBuy
        {
            get;
            set;
        }

        /// <summary>
        /// 券规则集合
        /// </summary>
        public List<WeChatCodeCouponRuleItem> ruleItems
        {
            get;
            set;
        }

        /// <summary>
        /// 礼包规则集合
        /// </summary>
        public List<WeChatCodeCouponRuleLBItem> LBItems
        {
            get;
            set;
        }

       /// <summary>
        /// 初始化信息
        /// </summary>
        public WeChatCodeCouponRule()
	    {
            billId = 0;
            promId = 0;
            promName = string.Empty;
            // Both item lists start as null. The rule has no items until they are assigned.
            ruleItems = null;
            LBItems = null;
            giftPackageFlag = 0;
            isNeedBuy = 0;
            storeId = 0;
	    }
}

    /// <summary>
    /// 微信报价密码券规则类
    /// </summary>
    public class WeChatCodeCouponRuleItem
    {
        /// <summary>
        /// 消费流水号
        /// </summary>
        public int billId
        {
            get;
            set;
        }

        /// <summary>
        /// 报价密码编码
        /// </summary>
        public int codeCouponId
        {
            get;
            set;
        }

        /// <summary>
        /// 报价密码名称
        /// </summary>
        public string codeCouponName
        {
            get;
            set;
        }

        /// <summary>
        /// 报价密码券规则编码
        /// </summary>
        public int ruleId
        {
            get;
            set;
        }

        /// <summary>
        /// 报价密码券规则名称
        /// </summary>
        public string ruleName
        {
            get;
            set;
        }

        /// <summary>
        /// 面额
        /// </summary>
        public double faceValue
        {
            get;
            set;
        }
        
        /// <summary>
        /// 图片地址
        /// </summary>
        public string imageUrl
        {
            get;
            set;
        }

        /// <summary>
        /// 提示信息
        /// </summary>
        public string prompt
        {
            get;
            set;
        }

        /// <summary>
        ///发券总数量
        /// </summary>
        public int totalNumber
        {
            get;
            set;
        }

        /// <summary>
        ///领取数量
        /// </summary>
        public int usedNumber
        {
            get;
            set;
        }

        /// <summary>
        /// 发券总面值
        /// </summary>
        public int totalValue
        {
            get;
            set;
        }

        /// <summary>
        /// 券有效期
        /// </summary>
        public DateTime validDate
        {
            get;
            set;
        }

        /// <summary>
        /// 0非积极状态，1积极状态
        /// </summary>
        public int status
        {
            get;
            set;
        }

        /// <summary>
        /// 礼券包标识（无用参数），是否为其他优惠券的ID（以为做了兼容问题）
        /// </summary>
        public int giftPackageFlag
        {
            get;
            set;
        }

        /// <summary>
        /// 简介（新增字段）
        /// </summary>
        public string brief
        {
            get;
            set;
        }

        /// <summary>
        /// 商圈编码
        /// </summary>
        public  int brandId
        {
            get;
            set;
        }

        /// <summary>
        /// 券截止日期
        /// </summary>
        public DateTime endDate
        {
            get;
            set;
        }

        /// <summary>
        /// 截止时间（多少小时后过期）
        /// </summary>
        public int endTime
        {
            get;
            set;
        }

        /// <summary>
        /// 是否能领取(1 未有领取过，还是不让领取， 0 已领取过，可以领了)
        /// </summary>
        public int canReceive
        {
            get;
            set;
        }

        /// <summary>
        /// 总领取数 
        /// </summary>
        public  int limitNumber
        {
            get;
            set;
        }

        /// <summary>
        /// 每天领取数
        /// </summary>
        public int limitNumberOfEveryDay
        {
            get;
            set;
        }

        /// <summary>
        /// 没有账户限制领取数
        /// </summary>
        public int limitNumberOfSingleMember
        {
            get;
            set;
        }

        /// <summary>
        /// 账户每天限制领取数
        /// </summary>
        public  int  limitNumberOfSingleMemberEveryDay
        {
            get;
            set;
        }

        /// <summary>
        /// 所有会员总领次数超限制提示
        /// </summary>
        public string promptOfAllLimit
        {
            get;
            set;
        }

        /// <summary>
        /// 今日会领取次数超限制提示
        /// </summary>
        public string promptOfEveryDayLimit
        {
            get;
            set;
        }

        /// <summary>
        /// 该会员总领次数超限制提示
        /// </summary>
        public string promptOfSingleMemberLimit
        {
            get;
            set;
        }

        /// <summary>
        /// 该会员领取超次数超限制提示
        /// </summary>
        public string promptOfSingleMemberEveryDayLimit
        {
            get;
            set;
        }

        /// <summary>
        /// 使用范围
        /// </summary>
        public string useRange
        {
            get;
            set;
        }

        /// <summary>
        /// 使用说明
        /// </summary>
        public string useDetail
        {
            get;
            set;
        }

        /// <summary>
        /// 注意事项
        /// </summary>
        public string couponNotes
        {
            get;
            set;
        }

        /// <summary>
        /// 备注
        /// </summary>
        public string Note
        {
            get;
            set;
        }

        /// <summary>
        /// 金额占比
        /// </summary>
        public double percent
        {
            get;
            set;
        }

        /// <summary>
        /// 初始化信息
        /// </summary>
         public WeChatCodeCouponRuleItem()
	    {
            billId = 0;
            codeCouponId = 0;
            codeCouponName = string.Empty;
            ruleId = 0;
            ruleName = string.Empty;
            faceValue = 0;
            imageUrl = string.Empty;
            prompt = string.Empty;
            totalNumber = 0;
            usedNumber = 0;
            status = 0;
            totalValue = 0;
            // Dates use DateTime.MinValue as the "not set" marker, because DateTime cannot be
            // null.
            validDate = DateTime.MinValue;
            giftPackageFlag = 0;
            brief = string.Empty;
            brandId = 0;
            endDate = DateTime.MinValue;
            endTime = 0;
            canReceive = 0;
            limitNumber = 0;
            limitNumberOfEveryDay =0;
            limitNumberOfSingleMember = 0;
            limitNumberOfSingleMemberEveryDay = 0;
            promptOfAllLimit = string.Empty;
            promptOfEveryDayLimit = string.Empty;
            promptOfSingleMemberLimit = string.Empty;
            promptOfSingleMemberEveryDayLimit = string.Empty;
            useRange = string.Empty;
            useDetail = string.Empty;
            couponNotes = string.Empty;
            Note = string.Empty;
            percent = 0;
	    }
    }

    /// <summary>
    /// 微信报价密码券规则类
    /// </summary>
    public class WeChatCodeCouponRuleLBItem
    {
        /// <summary>
        /// 消费流水号
        /// </summary>
        public int billId
        {
            get;
            set;
        }

        /// <summary>
        /// 报价密码编码
        /// </summary>
        public int codeCouponId
        {
            get;
            set;
        }

        /// <summary>
        /// 报价密码名称
        /// </summary>
        public string codeCouponName
        {
            get;
            set;
        }

        /// <summary>
        /// 报价密码券规则编码
        /// </summary>
        public int ruleId
        {
            get;
            set;
        }

        /// <summary>
        /// 报价密码券规则名称
        /// </summary>
        public string ruleName
        {
            get;
            set;
        }

        /// <summary>
        /// 礼包报价密码编码
        /// </summary>
        public int giftPackageId
        {
            get;
            set;
        }

        /// <summary>
        /// 图片地址
        /// </summary>
        public string imageUrl
        {
            get;
            set;
        }

        /// <summary>
        /// 提示信息
        /// </summary>
        public string prompt
        {
            get;
            set;
        }

        /// <summary>
        /// 面额
        /// </summary>
        public double faceValue
        {
            get;
            set;
        }


        /// <summary>
        ///发券总数量
        /// </summary>
        public int totalNumber
        {
            get;
            set;
        }

        /// <summary>
        ///领取数量
        /// </summary>
        public int usedNumber
        {
            get;
            set;
        }

        /// <summary>
        /// 发券总面值
        /// </summary>
        public int totalValue
        {
            get;
            set;
        }

        /// <summary>
        /// 券有效期
        /// </summary>
        public DateTime validDate
        {
            get;
            set;
        }

        /// <summary>
        /// 0非积极状态，1积极状态
        /// </summary>
        public int status
        {
            get;
            set;
        }

        /// <summary>
        /// 礼券包标识（无用参数），是否为其他优惠券的ID（以为做了兼容问题）
        /// </summary>
        public int giftPackageFlag
        {
            get;
            set;
        }

        /// <summary>
        /// 简介（新增字段）
        /// </summary>
        public string brief
        {
            get;
            set;
        }

        /// <summary>
        /// 券截止日期
        /// </summary>
        public DateTime endDate
        {
            get;
            set;
        }

        /// <summary>
        /// 截止时间（多少小时后过期）
        /// </summary>
        public int endTime
        {
            get;
            set;
        }

        /// <summary>
        /// 是否能领取(1 未有领取过，还是不让领取， 0 已领取过，可以领了)
        /// </summary>
        public int canReceive
        {
            get;
            set;
        }

        /// <summary>
        /// 总领取数 
        /// </summary>
        public  int limitNumber
        {
            get;
            set;
        }

        /// <summary>
        /// 每天领取数
        /// </summary>
        public int limitNumberOfEveryDay
        {
            get;
            set;
        }

        /// <summary>
        /// 没有账户限制领取数
        /// </summary>
        public int limitNumberOfSingleMember
        {
            get;
            set;
        }

        /// <summary>
        /// 账户每天限制领取数
        /// </summary>
        public int limitNumberOfSingleMemberEveryDay
        {
            get;
            set;
        }

        /// <summary>
        /// 所有会员总领次数超限制提示
        /// </summary>
        public string promptOfAllLimit
        {
            get;
            set;
        }

        /// <summary>
        /// 今日会领取次数超限制提示
        /// </summary>
        public string promptOfEveryDayLimit
        {
            get;
            set;
        }

        /// <summary>
        /// 该会员总领次数超限制提示
        /// </summary>
        public string promptOfSingleMemberLimit
        {
            get;
            set;
        }

        /// <summary>
        /// 该会员领取超次数超限制提示
        /// </summary>
        public string promptOfSingleMemberEveryDayLimit
        {
            get;
            set;
        }

        /// <summary>
        /// 使用范围
        /// </summary>
        public string useRange
        {
            get;
            set;
        }

        /// <summary>
        /// 使用说明
        /// </summary>
        public string useDetail
        {
            get;
            set;
        }

        /// <summary>
        /// 注意事项
        /// </summary>
        public string couponNotes
        {
            get;
            set;
        }

        /// <summary>
        /// 备注
        /// </summary>
        public string Note
        {
            get;
            set;
        }

        /// <summary>
        /// 金额占比
        /// </summary>
        public double percent
        {
            get;
            set;
        }

        /// <summary>
        /// 初始化信息
        /// </summary>
         public WeChatCodeCouponRuleLBItem()
	    {
            billId = 0;
            codeCouponId = 0;
            codeCouponName = string.Empty;
            ruleId = 0;
            ruleName = string.Empty;
            giftPackageId = 0;
            imageUrl = string.Empty;
            prompt = string.Empty;
            faceValue = 0;
            totalNumber = 0;
            usedNumber = 0;
            totalValue = 0;
            // As in the rule item, DateTime.MinValue marks an unset date.
            validDate = DateTime.MinValue;
            status = 0;
            giftPackageFlag = 0;
            brief = string.Empty;
            endDate = DateTime.MinValue;
            endTime = 0;
            canReceive = 0;
            limitNumber = 0;
            limitNumberOfEveryDay =0;
            limitNumberOfSingleMember = 0;
            limitNumberOfSingleMemberEveryDay = 0;
            promptOfAllLimit = string.Empty;
            promptOfEveryDayLimit = string.Empty;
            promptOfSingleMemberLimit = string.Empty;
            promptOfSingleMemberEveryDayLimit = string.Empty;
            useRange = string.Empty;
            useDetail = string.Empty;
            couponNotes = string.Empty;
            Note = string.Empty;
            percent = 0;
	    }
    }

    /// <summary>
    /// 生成券码的条件类
    /// </summary>
    public class WeChatConditionOfFaceValue
    {
        /// <summary>
        /// 未审核序号
        /// </summary>
        public int id
        {
            get;
            set;
        }

        /// <summary>
        /// 消费流水号
        /// </summary>
        public int billId
        {
            get;
            set;
        }

        /// <summary>
        /// 面值单价
        /// </summary>
        public double faceValue
        {
            get;
            set;
        }

        /// <summary>
        /// 礼券包标识（礼券包使用）
        /// </summary>
        public int giftPackageFlag
        {
            get;
            set;
        }

        /// <summary>
        /// 初始化信息
        /// </summary>
         public WeChatConditionOfFaceValue()
	    {
            id = 0;    
            billId = 0;
            faceValue = 0;
            giftPackageFlag = 0;
	    }
    }

    /// <summary>
    /// 券码-规则
    /// </summary>
    public class WeChatConditionOfRule
    {
        /// <summary>
        /// 商圈编码
        /// </summary>
        public int brandId
        {
            get;
            set;
        }

        /// <summary>
        /// 初始化信息
        /// </summary>
        public WeChatConditionOfRule()
	    {
           // A brandId of -1 means no business-district condition has been given. This keeps it
           // apart from 0, which a real district id could use.
           brandId = -1;
	    }
    }

    /// <summary>
    /// 券码-规则-APP
    /// </summary>
    public class WeChatConditionOfRuleAPP
    {
        /// <summary>
        /// 商圈编码
        /// </summary>
        public int brandId
        {
            get;
            set;
        }

        /// <summary>
        /// 门店
        /// </summary>
        public int storeId
        {
            get;
            set;
        }

        /// <summary>
        /// 初始化信息
        /// </summary>
        public WeChatConditionOfRuleAPP()
        {
            // brandId defaults to -1 as in WeChatConditionOfRule. storeId defaults to 0, meaning
            // no store has been chosen.
            brandId = -1;
            storeId = 0;
        }
    }

    /// <summary>
    /// 微信报价密码券规则详情类
    /// </summary>
    public class WeChatCodeCouponDetail
    {

        /// <summary>
        /// 报价密码券编码
        /// </summary>
        public int codeCouponId
        {
            get;
            set;
        }

        /// <summary>
        /// 报价密码券名称
        /// </summary>
        public string codeCouponName
        {
            get;
            set;
        }

        /// <summary>
        /// 图片地址
        /// </summary>
        public string imageUrl
        {
            get;
            set;
        }

        /// <summary>
        /// 剩余时间
        /// </summary>
        public string remainTime
        {
            get;
            set;
        }

        /// <summary>
        /// 领取总数
        /// </summary>
        public int usedNumber
        {
            get;
            set;
        }

        /// <summary>
        /// 使用范围
        /// </summary>
        public string useRange
        {
            get;
            set;
        }

        /// <summary>
        /// 使用说明
        /// </summary>
        public string useDetail
        {
            get;
            set;
        }

        /// <summary>
        /// 注意事项
        /// </summary>
        public string couponNotes
        {
            get;
            set;
        }

        /// <summary>
        /// 促销主题编码
        /// </summary>
        public int promId
        {
            get;
            set;
        }

        /// <summary>
        /// 规则编码
        /// </summary>
        public int ruleId
        {
            get;
            set;
        }

        /// <summary>
        ///礼券是否是礼券包，或者为其他优惠券的ID（以为做了兼容问题）
        /// 0 否（自有报价密码券产生）， 1 报价密码券包， 大于1是其他优惠订单的ID（海外券产生）
        /// </summary>
        public int giftPackageFlag
        {
            get;
            set;
        }

        /// <summary>
        /// 简介（新增字段）
        /// </summary>
        public string brief
        {
            get;
            set;
        }

        /// <summary>
        /// 商圈的logo（品牌折扣券的logo图片）
        /// </summary>
        public string logo
        {
            get;
            set;
        }

        /// <summary>
        /// 商圈的简介（品牌折扣券的简介）
        /// </summary>
        public string  promBrief
        {
            get;
            set;
        }

        /// <summary>
        /// 初始化信息
        /// </summary>
        public WeChatCodeCouponDetail()
        {
            codeCouponId = 0;
            codeCouponName = string.Empty;
            imageUrl = string.Empty;
            remainTime = string.Empty;
            usedNumber = 0;
            useRange = string.Empty;
            useDetail = string.Empty;
            couponNotes = string.Empty;
            promId = 0;
            ruleId = 0;
            giftPackageFlag = 0;
            brief = string.Empty;
            logo = string.Empty;
            promBrief = string.Empty;
        }
    }


    /// <summary>
    /// 报价密码券购券信息
    /// </summary>
    public class WeChatSubmitCodeCouponData
    {
        /// <summary>
        /// 消费流水号
        /// </summary>
        public int billId
        {
            get;
            set;
        }

        /// <summary>
        /// 报价密码券编码
        /// </summary>
        public int codeCouponId
        {
            get;
            set;
        }

        /// <summary>
        /// 面额
        /// </summary>
        public double faceValue
        {
            get;
            set;
        }

        /// <summary>
        /// 数量
        /// </summary>
        public  int  quantity
        {
            get;
            set;
        }

        /// <summary>
        /// 礼券包标识（无用参数），是否为其他优惠券的ID（以为做了兼容问题）
        /// </summary>
        public int giftPackageFlag
        {
            get;
            set;
        }

        /// <summary>
        /// 初始化信息
        /// </summary>
        public WeChatSubmitCodeCouponData()
        {
            billId = 0;
            codeCouponId = 0;
            faceValue = 0;
            quantity = 0;
            giftPackageFlag = 0;
        }
    }

    /// <summary>
    /// 代销券领取返回信息
    /// </summary>
    public class WeChatReceiveCodeCouponInfo
    {

        /// <summary>
        /// 销售单号
        /// </summary>
        public int billId = 0;

        /// <summary>
        /// 促销主题编码
        /// </summary>
        public int promId = 0;

        /// <summary>
        /// 促销主题名称
        /// </summary>
        public string promName = string.Empty;

        /// <summary>
        /// 报价密码券编码
        /// </summary>
        public int codeCouponId = 0;

        /// <summary>
        /// 报价密码券名称
        /// </summary>
        public string codeCouponName = string.Empty;

        /// <summary>
        /// 促销开始日期
        /// </summary>
        public DateTime beginDate = DateTime.MinValue;

        /// <summary>
        /// 促销结束日期
        /// </summary>
        public DateTime endDate = DateTime.MinValue;
        /// <summary>
        /// 券类型
        /// </summary>
        public int couponTypeId = -1;

        /// <summary>
		/// 使用期始-【点数】型代金券，有效期在兑换之日起有效的天数，
		/// 【日期】型，表示可使用时间范围的规则开始日期，计算方式为领用日期+延迟使用天数
		/// </summary>
		public DateTime useBeginDate = DateTime.MinValue;

        /// <summary>
        /// 使用期止-【点数】型代金券，有效期在兑换之日起有效的天数，
        /// 【日期】型，表示可使用时间范围的规则结束日期，计算方式为领用日期+延迟使用天数
        /// </summary>
        public DateTime useEndDate = DateTime.MinValue;

        /// <summary>
        /// 使用时限-【点数】型代金券，有效期在兑换之日起有效的天数，
        /// 【日期】型，表示可使用时间范围的规则结束日期，计算方式为领用日期+延迟使用天数
        /// </summary>
        public int useDays = 0;

        /// <summary>
        /// 另一个报价密码券名称（自有报价密码券为自身报价密码券名称）
        /// </summary>
        public string anotherCodeCouponName = string.Empty;

        /// <summary>
        /// 面额
        /// </summary>
        public double faceValue = 0;

        /// <summary>
        /// 规则编码
        /// </summary>
        public int ruleId = 0;

        /// <summary>
        /// 规则名称
        /// </summary>
        public string ruleName = string.Empty;

        /// <summary>
        /// 总领取数 
        /// </summary>
        public int limitNumber = 0;

        /// <summary>
        /// 每天领取数
        /// </summary>
        public int limitNumberOfEveryDay = 0;

        /// <summary>
        /// 没有账户限制领取数
        /// </summary>
        public int limitNumberOfSingleMember = 0;

        /// <summary>
        /// 账户每天限制领取数
        /// </summary>
        public int limitNumberOfSingleMemberEveryDay = 0;

        /// <summary>
        /// 所有会员总领次数超限制提示
        /// </summary>
        public string promptOfAllLimit = string.Empty;

        /// <summary>
        /// 今日会领取次数超限制提示
        /// </summary>
        public string promptOfEveryDayLimit = string.Empty;

        /// <summary>
        /// 该会员总领次数超限制提示
        /// </summary>
        public string promptOfSingleMemberLimit = string.Empty;

        /// <summary>
        /// 该会员领取超次数超限制提示
        /// </summary>
        public string promptOfSingleMemberEveryDayLimit = string.Empty;

        /// <summary>
        /// 金额
        /// </summary>
        public double money = 0;

        /// <summary>
        /// 礼券包标识（无用参数），是否为其他优惠券的ID（以为做了兼容问题）
        /// </summary>
        public int giftPackageFlag = 0;

        /// <summary>
        /// (报价密码)是否能展示，1 折扣券  其他 报价密码券类型（1折扣券，2抵用券）
        /// </summary>
        public int bj_jezh = 0;

        /// <summary>
        /// 报价密码信息
        /// </summary>
        public List<ReceiveCodeCoupons> CodeCoupons = null;
    }

    /// <summary>
    /// 报价密码券信息
    /// </summary>
    public class ReceiveCodeCoupons
    {
        /// <summary>
        /// 报价密码编码
        /// </summary>
        public int codeCouponId = 0;

        /// <summary>
        /// 名称
        /// </summary>
        public string codeCouponName = string.Empty;

        /// <summary>
        /// 面额
        /// </summary>
        public double faceValue = 0;

        /// <summary>
        /// 券类型
        /// </summary>
        public int couponTypeId = -1;

        /// <summary>
		/// 使用期始-【点数】型代金券，有效期在兑换之日起有效的天数，
		/// 【日期】型，表示可使用时间范围的规则开始日期，计算方式为领用日期+延迟使用天数
		/// </summary>
		public DateTime useBeginDate = DateTime.MinValue;

        /// <summary>
        /// 使用期止-【点数】型代金券，有效期在兑换之日起有效的天数，
        /// 【日期】型，表示可使用时间范围的规则结束日期，计算方式为领用日期+延迟使用天数
        /// </summary>
        public DateTime useEndDate = DateTime.MinValue;

        /// <summary>
        /// 使用时限-【点数】型代金券，有效期在兑换之日起有效的天数，
        /// 【日期】型，表示可使用时间范围的规则结束日期，计算方式为领用日期+延迟使用天数
        /// </summary>
        public int useDays = 0;

        /// <summary>
        /// (报价密码)是否能展示，1 折扣券  其他 报价密码券类型（1折扣券，2抵用券）
        /// </summary>
        public int bj_jezh = 0;

        /// <summary>
        /// 单个报价密码券方面折扣规则
        /// </summary>
        public int bmqffgzid = 0;
    }

    /// <summary>
    /// 报价密码券列表信息
    /// </summary>
    public class WeChatCodeCouponList
    {
        /// <summary>
        /// Unlike the account and rule list types, this list is created empty, so callers can add
        /// to it at once without a null check.
        /// </summary>
        public List<WeChatCodeCoupon> itemCodeCoupons = new List<WeChatCodeCoupon>();
    }
    
    /// <summary>
    /// 微信报价密码券类
    /// </summary>
    public class WeChatCodeCoupon
    {         
        /// <summary>
        /// 券类型编码
        /// </summary>
        public int CouponType = -1;

        /// <summary>
        /// 券类型名称
        /// </summary>
        public string CouponTypeName = string.Empty;

        /// <summary>
		/// 使用期始-【点数】型代金券，有效期在兑换之日起有效的天数，
		/// 【日期】型，表示可使用时间范围的规则开始日期，计算方式为领用日期+延迟使用天数
		/// </summary>
		public DateTime useBeginDate = DateTime.MinValue;

        /// <summary>
        /// 使用期止-【点数】型代金券，有效期在兑换之日起有效的天数，
        /// 【日期】型，表示可使用时间范围的规则结束日期，计算方式为领用日期+延迟使用天数
        /// </summary>
        public DateTime useEndDate = DateTime.MinValue;

        /// <summary>
        /// 余额（默认值=面额）
        /// </summary>
        public double Balance = 0;

        /// <summary>
        /// 生成的报价密码长度
        /// </summary>
        public int CodeLength = 0;

        /// <summary>
        /// 券码的前缀
        /// </summary>
        public string CodePrefix = string.Empty;

        /// <summary>
        /// 券码的后缀
        /// </summary>
        public string CodeSuffix = string.Empty;

        /// <summary>
        /// 报价密码券编码
        /// </summary>
        public int codeCouponId = 0;

        /// <summary>
        /// (报价密码)是否能展示，1 折扣券  其他 报价密码券类型（1折扣券，2抵用券）
        /// </summary>
        public int bj_jezh = 0;

        /// <summary>
        /// 报价密码多面额折扣规则
        /// </summary>
        public int bmqffgzid = 0;

        /// <summary>
        /// 券码集合
        /// </summary>
        public List<string> codes = new List<string>();
    }

    /// <summary>
    /// 微信报价密码券列表类
    /// </summary>
    public class WeChatCodeCouponAccount
    {          
        /// <summary>
        /// 报价密码编码
        /// </summary>
		public int codeCouponId 
		{
			get;
			set;
		}

        /// <summary>
        /// 报价密码名称
        /// </summary>
        public string codeCouponName
		{
			get;
			set;
		}

        /// <summary>
        /// 面额
        /// </summary>
        public double faceValue
		{
			get;
			set;
		}

        /// <summary>
        /// 使用说明
        /// </summary>
		public string useDetail
		{
			get;
			set;
		}

        /// <summary>
        /// 使用期始
        /// </summary>
		public string useBeginDate
		{
			get;
			set;
		}

        /// <summary>
        /// 使用期止
        /// </summary>
		public string useEndDate
		{
			get;
			set;
		}

        /// <summary>
        /// 报价密码码
        /// </summary>
		public string code
		{
			get;
			set;
		}

        /// <summary>
        /// 图片地址
        /// </summary>
		public string img
		{
			get;
			set;
		}

        /// <summary>
        /// 报价密码券状态，0未使用，1已使用，2已过期，3已退券
        /// </summary>
		public int isUsed
		{
			get;
			set;
		}

        /// <summary>
        /// 使用范围
        /// </summary>
		public string useRange
		{
			get;
			set;
		}

        /// <summary>
        /// 二维码（不再获取，直接前台生成）
        /// </summary>
		public string qrCode
		{
			get;
			set;
		}

        /// <summary>
        /// 是否显示券码标记（0 不显示，1 显示）
        /// </summary>
		public int isShowNumber
		{
			get;
			set;
		}

        /// <summary>
        /// 仅显示起讫日期
        /// </summary>
		public List<string> note
		{
			get;
			set;
		}

        /// <summary>
        /// (报价密码)是否能展示，1 折扣券  其他 报价密码券类型（1折扣券，2抵用券）
        /// </summary>
		public int BJ_JEZH
		{
			get;
			set;
		}

        /// <summary>
        /// 余额
        /// </summary>
		public double ye
		{
			get;
			set;
		}

        /// <summary>
        /// 过期时间
        /// </summary>
        public DateTime validDate
        {
            get;
            set;
        }

        /// <summary>
        /// 初始化信息
        /// </summary>
         public WeChatCodeCouponAccount()
	    {
            codeCouponId = 0;
            codeCouponName = string.Empty;
            faceValue = 0;
            useDetail = string.Empty;
            useBeginDate = string.Empty;
            useEndDate = string.Empty;
            code = string.Empty;
            // Accounts start with a default logo path, relative to the page, so an account with no
            // picture of its own still shows an image.
            img = "../image/logo/logo_06.png";
            isUsed = 0;
            useRange = string.Empty;
            qrCode = string.Empty;
            isShowNumber = 0;
            // note starts as null, not as an empty list. Callers must check it before adding
            // dates.
            note = null;
            BJ_JEZH = 0;
            ye = 0;
            // DateTime.MinValue stands for no expiry date having been set.
            validDate = DateTime.MinValue;
	    }
      }


    /// <summary>
    /// 微信报价密码券列表类
    /// </summary>
    public class WeChatCodeCouponAccountList
    {
        public List<WeChatCodeCouponAccount> accountList
        {
            get;
            set;
        }

        public List<WeChatCodeCouponAccount> accountListUnValid
        {
            get;
            set;
        }

        /// <summary>
        /// 初始化信息
        /// </summary>
        public WeChatCodeCouponAccountList()
	    {
            // Both lists start as null, not empty, so a serialized response can tell a list that
            // was never filled from an empty one.
            accountList = null;
            accountListUnValid = null;
	    }
      }

    /// <summary>
    /// 报价密码券列信息
    /// </summary>
    public class WeChatGetCodeCouponQrCodeCon
    {
        public string code
        {
            get;
            set;
        }

        /// <summary>
        /// 初始化信息
        /// </summary>
        public WeChatGetCodeCouponQrCodeCon()
	    {
            code = string.Empty;
	    }
    }

    /// <summary>
    /// 报价密码信息
    /// </summary>
    public class WeChatGetCodeCouponQrCode
    {
        public string qrCode
        {
            get;
            set;
        }

        /// <summary>
        /// 初始化信息
        /// </summary>
        public WeChatGetCodeCouponQrCode()
        {
            qrCode = string.Empty;
        }
    }
 
    
}
