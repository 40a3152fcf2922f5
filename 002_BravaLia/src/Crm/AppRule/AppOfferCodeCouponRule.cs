/*
 * Holds one promotion's offer-code coupon rule, with two kinds of entry: standard coupons in items
 * and gift-package coupons in LBitems. FindRulItem and FindRulLBItem let callers look an entry up
 * in either list. All three classes are plain carriers of public fields. Each find method scans
 * its list from the front and returns the first match or null, and it treats a list that was never
 * assigned as empty.
 */
using EVVONEX.Pub;
using BravaLia.Crm.AppServer;
using BravaLia.Pub;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;

namespace BravaLia.Crm.AppRule
{
    /// <summary>
    /// 机打优惠码优惠券规则
    /// </summary>
    public class AppOfferCodeCouponRule
    {
        public string m_authId = "0";
        public int billId = 0;
        public int promId = 0;
        public string promName = string.Empty;
        public int codeCouponId = 0;
        public string codeCouponName = string.Empty;

        public DateTime beginDate = DateTime.MinValue;
        public DateTime endDate = DateTime.MinValue;
        public int couponTypeId = -1;//-1:其他优惠卷;0:代金券;1:折扣优惠券;2:天天特惠;3团体优惠券

        public DateTime useBeginDate = DateTime.MinValue;
        public DateTime useEndDate = DateTime.MinValue;
        public int useDays = 0;
        
        public int LB_BJ = 0;
        public string logo = string.Empty;
        public int isNeedBuy= 0;//购买优惠券标记

        public int storeId = 0;

        public int bj_jezh = 0;

        /// <summary>
        /// Starts null and stays null until a caller assigns a list; FindRulItem treats null the
        /// same as an empty list.
        /// </summary>
        public List<AppOfferCodeCouponRuleItem> items = null;
        /// <summary>
        /// Starts null as well; FindRulLBItem treats null the same as an empty list.
        /// </summary>
        public List<AppOfferCodeCouponRuleLBItem> LBitems = null;

        public AppOfferCodeCouponRule()
        {
        }  

        /// <summary>
        /// 按券ID和面值查找标准券规则项
        /// </summary>
        public AppOfferCodeCouponRuleItem FindRulItem(int id, double faceValue)
        {
            if (items != null)
            {
                foreach (AppOfferCodeCouponRuleItem item in items)
                {
                    // Face values are doubles, so they go through the shared comparison helper
                    // instead of ==. Both the coupon ID and the value must match, so one coupon ID
                    // listed at two face values is found as two separate entries.
                    if (item.codeCouponId == id && MathUtils.DoubleAEuqalToDoubleB(faceValue, item.faceValue))
                    {
                        // Returns the first match only; a later entry with the same ID and face
                        // value is never reached.
                        return item;
                    }
                }
            }
            // Null covers both an unassigned list and a list with no matching entry.
            return null;
        }

        /// <summary>
        /// 按礼包ID查找礼包券规则项
        /// </summary>
        public AppOfferCodeCouponRuleLBItem FindRulLBItem(int id)
        {
            if (LBitems != null)
            {
                foreach (AppOfferCodeCouponRuleLBItem item in LBitems)
                {
                    // Gift-package entries are keyed by giftPackageId alone; codeCouponId and
                    // faceValue play no part in this lookup.
                    if (item.giftPackageId == id)
                    {
                        return item;
                    }
                }
            }
            // Null covers both an unassigned list and a list with no entry for that gift package.
            return null;
        }
        
    }
    /// <summary>
    /// 机打优惠码优惠券规则项目标准券
    /// </summary>
    public class AppOfferCodeCouponRuleItem//优惠券
    {
        /// <summary>
        /// Every field is public and preset to zero, string.Empty or DateTime.MinValue, so an entry
        /// that was never filled reads as those values rather than null.
        /// </summary>
        public int codeCouponId = 0;
        public string codeCouponName = string.Empty;
        public string anotherCodeCouponName = string.Empty;
        public double faceValue = 0;

        public string imageUrl = string.Empty;
        public string logoUrl = string.Empty;
        public string prompt = string.Empty;
        public int ruleId = 0;
        public string ruleName = string.Empty;

        public int limitNumber = 0;
        public int limitNumberOfEveryDay = 0;
        public int limitNumberOfSingleMember = 0;
        public int limitNumberOfSingleMemberEveryDay = 0;
        public string promptOfAllLimit = string.Empty;
        public string promptOfEveryDayLimit = string.Empty;
        public string promptOfSingleMemberLimit = string.Empty;
        public string promptOfSingleMemberEveryDayLimit = string.Empty;
        
        public string useRange = string.Empty;
        public string useDetail = string.Empty;
        public string couponNotes = string.Empty;

        public int totalMoney = 0;
        public int giftPackageFlag = 0;

        public int brandId = 0;

        public DateTime endDate = DateTime.MinValue;
        public int endTime = 0;

        public string promBrief = string.Empty;

        public int bj_jezh = 0;

        public AppOfferCodeCouponRuleItem()
        {
        }
    }

    /// <summary>
    /// Mirrors AppOfferCodeCouponRuleItem but adds giftPackageId, the key FindRulLBItem searches
    /// on, and has no brandId, promBrief or bj_jezh.
    /// </summary>
    public class AppOfferCodeCouponRuleLBItem//礼包券
    {
        public int codeCouponId = 0;
        public string codeCouponName = string.Empty;
        public string anotherCodeCouponName = string.Empty;
        public double faceValue = 0;
        public int giftPackageId = 0;

        public string imageUrl = string.Empty;
        public string logoUrl = string.Empty;
        public string prompt = string.Empty;
        public int ruleId = 0;
        public string ruleName = string.Empty;

        public int limitNumber = 0;//对应MaxNumberEveryPerson;
        public int limitNumberOfEveryDay = 0;
        public int limitNumberOfSingleMember = 0;
        public int limitNumberOfSingleMemberEveryDay = 0;
        public string promptOfAllLimit = string.Empty;
        public string promptOfEveryDayLimit = string.Empty;
        public string promptOfSingleMemberLimit = string.Empty;
        public string promptOfSingleMemberEveryDayLimit = string.Empty;

        public string useRange = string.Empty;
        public string useDetail = string.Empty;
        public string couponNotes = string.Empty;

        public int totalMoney = 0;
        public int giftPackageFlag = 0;

        public DateTime endDate = DateTime.MinValue;
        public int endTime = 0;

        public AppOfferCodeCouponRuleLBItem()
        {
        }
    }
}
