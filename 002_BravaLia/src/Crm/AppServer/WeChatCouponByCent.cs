using System;
using System.Collections.Generic;



namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 微信端积分兑券规则
    /// </summary>
    public class WeChatComponyCouponByCentRule
    {
        /// <summary>
        /// 公司积分兑换规则
        /// </summary>
        public List<WeChatCouponByCentRule> componyRules { get; set; }

        public WeChatComponyCouponByCentRule()
        {
            // A null list, not an empty one, means no rules were set.
            componyRules = null;
        }
    }

    /// <summary>
    /// One points-for-coupon rule. Either the item ranges or the fixed itemRegular pairs describe
    /// how many points buy how much coupon value.
    /// </summary>
    public class WeChatCouponByCentRule
    {
        /// <summary>
        /// 主键1
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 主键2
        /// </summary>
        public int id2 { get; set; }

        /// <summary>
        /// 规则编号
        /// </summary>
        public int billId { get; set; }

        /// <summary>
        /// 确定方式：0-自动，1-自选
        /// </summary>
        public int fixMethod { get; set; }

        /// <summary>
        /// 是否包含尾数：0-不包含，1-只兑换的卡券进位，2-都进位
        /// </summary>
        public int isIncludeRestCent { get; set; }

        /// <summary>
        /// 兑换会员类型：0-所有类型，正整数-具体类型
        /// </summary>
        public int vipType { get; set; }

        /// <summary>
        /// 卡券类型id
        /// </summary>
        public int couponWay { get; set; }

        /// <summary>
        /// 卡券ID
        /// </summary>
        public int couponId { get; set; }

        /// <summary>
        /// 有效期
        /// </summary>
        public int couponDays { get; set; }

        /// <summary>
        /// 卡券截止时间
        /// </summary>
        public DateTime couponVaildDate { get; set; }

        /// <summary>
        /// 卡券名称
        /// </summary>
        public string couponName { get; set; }

        /// <summary>
        /// 积分确定方式
        /// </summary>
        public int centFixmethod { get; set; }

        /// <summary>
        /// 合作商编码
        /// </summary>
        public string componyCode { get; set; }

        /// <summary>
        /// 合作商名称
        /// </summary>
        public string componyName { get; set; }

        /// <summary>
        /// 积分数量
        /// </summary>
        public double point { get; set; }

        /// <summary>
        /// 使用规则货币类型 0 非货币  1 货币
        /// </summary>
        public int calcType { get; set; }

        /// <summary>
        /// 以货币兑换，基础积分，
        /// </summary>
        public double baseCent { get; set; }

        /// <summary>
        /// 以货币兑换，汇率
        /// </summary>
        public double exchangeRate { get; set; }


        /// <summary>
        /// 积分兑换卡券可用门店范围，0--全部门店，1--当前门店，2 门店类型
        /// </summary>
        public int centRangeType { get; set; }

        /// <summary>
        /// 可用门店简介
        /// </summary>
        public string ruleBrief { get; set; }

        /// <summary>
        /// 积分规则范围
        /// </summary>
        public List<WeChatCouponByCentRuleItem> item { get; set; }

        /// <summary>
        /// 定额规则
        /// </summary>
        public List<WeChatCouponByCentRuleItemRegular> itemRegular { get; set; }

        /// <summary>
        /// Defaults are automatic selection, no rounding of leftover points and all member types.
        /// couponVaildDate is MinValue until a rule supplies one.
        /// </summary>
        public WeChatCouponByCentRule()
        {
            id = 0;
            id2 = 0;
            billId = 0;
            fixMethod = (int)CouponByCentRuleFixMethod.自动;
            isIncludeRestCent = (int)CouponByCentRuleIncludeRestCent.不包含;
            vipType = 0;
            couponWay = 0;
            couponId = 0;
            couponDays = 0;
            couponVaildDate = DateTime.MinValue;
            couponName = String.Empty;
            centFixmethod = 0;
            componyCode = String.Empty;
            componyName = String.Empty;
            point = 0;
            item = null;
            calcType = 0;
            baseCent = 0;
            exchangeRate = 0;
            itemRegular = null;
            centRangeType = 0;
            ruleBrief = String.Empty;
        }
    }

    /// <summary>
    /// One points range of a rule. centMin and centMax bound the points the exchangeRate applies
    /// to.
    /// </summary>
    public class WeChatCouponByCentRuleItem
    {
        /// <summary>
        /// 序号
        /// </summary>
        public int inx { get; set; }

        /// <summary>
        /// 积分范围下限
        /// </summary>
        public double centMin { get; set; }

        /// <summary>
        /// 积分范围上限
        /// </summary>
        public double centMax { get; set; }

        /// <summary>
        /// 兑换比率
        /// </summary>
        public double exchangeRate { get; set; }

        public WeChatCouponByCentRuleItem()
        {
            inx = 0;
            centMin = 0;
            centMax = 0;
            exchangeRate = 0;
        }
    }

    /// <summary>
    /// A fixed pair: exchangeCent points buy a coupon of face value exchangeMoney.
    /// </summary>
    public class WeChatCouponByCentRuleItemRegular
    {
        /// <summary>
        /// 序号
        /// </summary>
        public int inx { get; set; }

        /// <summary>
        /// 兑换积分
        /// </summary>
        public double exchangeCent { get; set; }

        /// <summary>
        /// 可兑卡券面值
        /// </summary>
        public double exchangeMoney { get; set; }

        public WeChatCouponByCentRuleItemRegular()
        {
            inx = 0;
            exchangeMoney = 0;
            exchangeCent = 0;
        }
    }




    /// <summary>
    /// 微信端提交兑券的方式
    /// </summary>
    public class WeChatSubmitCouponByCentCon
    {
        /// <summary>
        /// 提交的数据列表
        /// </summary>
        public List<WeChatSubmitCouponByCent> itemSub { get; set; }

        /// <summary>
        /// 是否确认使用 0-否，1-是
        /// </summary>
        public int isSure { get; set; }

        /// <summary>
        /// 门店编号
        /// </summary>
        public int storeId { get; set; }

        /// <summary>
        /// isSure defaults to 1, so a request that omits it is treated as confirmed.
        /// </summary>
        public WeChatSubmitCouponByCentCon()
        {
            itemSub = null;
            isSure = 1;
            storeId = 0;
        }
    }

    /// <summary>
    /// One requested exchange: the rule number and the points spent on it.
    /// </summary>
    public class WeChatSubmitCouponByCent
    {
        /// <summary>
        /// 规则编号
        /// </summary>
        public int billId { get; set; }

        /// <summary>
        /// 积分数量
        /// </summary>
        public double point { get; set; }

        public WeChatSubmitCouponByCent()
        {
            point = 0;
            billId = 0;
        }
    }




    /// <summary>
    /// 返回卡券列表
    /// </summary>
    public class WeChatCouponByCentList
    {
        /// <summary>
        /// 方案列表
        /// </summary>
        public List<WeChatCouponByCent> listCent { get; set; }

        public WeChatCouponByCentList()
        {
            listCent = null;
        }
    }

    /// <summary>
    /// One exchange option shown to the member, built from a rule.
    /// </summary>
    public class WeChatCouponByCent
    {
        /// <summary>
        /// 规则编号
        /// </summary>
        public int billId { get; set; }

        /// <summary>
        /// 卡券ID
        /// </summary>
        public int couponId { get; set; }

        /// <summary>
        /// 卡券截止时间
        /// </summary>
        public DateTime couponValidDate { get; set; }

        /// <summary>
        /// 卡券面值
        /// </summary>
        public double couponMoney { get; set; }

        /// <summary>
        /// 兑换所需积分
        /// </summary>
        public double exchangePoint { get; set; }

        /// <summary>
        /// 卡券名称
        /// </summary>
        public string couponName { get; set; }

        /// <summary>
        /// 积分确定方式
        /// </summary>
        public int iCentFixMethod { get; set; }

        /// <summary>
        /// 合作商编码
        /// </summary>
        public string componyCode { get; set; }

        /// <summary>
        /// 兑换会员类型：0-所有类型，正整数-具体类型
        /// </summary>
        public int iWeChatType { get; set; }


        /// <summary>
        /// 积分兑换卡券可用门店范围，0--全部门店，1--当前门店，2 门店类型
        /// </summary>
        public int iCentRangeType { get; set; }

        /// <summary>
        /// 具体积分类型
        /// </summary>
        public int jflxid { get; set; }

        public WeChatCouponByCent()
        {
            billId = 0;
            couponId = 0;
            // The validity date defaults to MaxValue here, unlike MinValue on the rule, so an
            // unset date reads as never expiring.
            couponValidDate = DateTime.MaxValue;
            couponMoney = 0;
            exchangePoint = 0;
            couponName = String.Empty;
            iCentFixMethod = (int)CouponByCentRuleFixMethod.自动;
            componyCode = String.Empty;
            iWeChatType = 0;
            iCentRangeType = 0;
        }
    }


    /// <summary>
    /// Returned after a points exchange that needs a verification code.
    /// </summary>
    public class WeChatCouponByCentVerifyCodeBack
    {
        public string verifyCode { get; set; }

        public int life { get; set; }
        public WeChatCouponByCentVerifyCodeBack()
        {
            life = 0;
            verifyCode = String.Empty;
        }
    }








    /// <summary>
    /// 微信端积分换券介绍
    /// </summary>
    public class WeChatCentChangeBrief
    {
        /// <summary>
        /// 积分兑换卡券简介
        /// </summary>
        public string brief { get; set; }

        /// <summary>
        /// Brief text describing the points exchange, shown to the member. It defaults to empty.
        /// </summary>
        public WeChatCentChangeBrief()
        {
            brief = String.Empty;
        }
    }
}
