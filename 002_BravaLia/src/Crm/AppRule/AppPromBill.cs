/*
 * Plain data classes for promotion bills and prizes, with no logic of their own. AppPromBill
 * describes one bill: its ids, payment type and amount, per-member and per-promotion limits with
 * their notes, a validity window, and lists of gift groups, date items and stores. PrizeValidDate
 * defaults to DateTime.MaxValue, while BeginTime and EndTime default to DateTime.MinValue. AppUser
 * groups the prizes of one WXNumber as AppPrize entries, each holding AppPrizeItem details, plus
 * AppDCPrize entries.
 */
using System;
using System.Collections.Generic;

namespace BravaLia.Crm.AppRule
{
    /// <summary>
    /// One date-controlled entry of a bill, with PromDate stored as an int rather than a DateTime,
    /// alongside its send limit and note.
    /// </summary>
    public class AppPromBillItem
    {
        /// <summary>
        /// 被推广日期
        /// </summary>
        public int PromDate = 0;

        /// <summary>
        /// 限送次数
        /// </summary>
        public int LimitNumber = 0;

        /// <summary>
        /// 备注
        /// </summary>
        public string Note = string.Empty;
    }

    public class AppUser
    {
        public string WXNumber = string.Empty;

        /// <summary>
        /// item and dcitem start null, so code that fills or reads an AppUser must create or
        /// null-check them.
        /// </summary>
        public List<AppPrize> item = null;

        public List<AppDCPrize> dcitem = null;
    }

    /// <summary>
    /// Repeats the GiftId, GiftType, GiftName, CouponValidDate, CouponMoney and Status fields of
    /// AppPrizeItem and adds the promotion name and prize validity date at the same level.
    /// </summary>
    public class AppDCPrize
    {
        public string promName = string.Empty;

        public DateTime prizeValidDate = DateTime.MinValue;

        /// <summary>
        /// 积积分 优惠券 礼包 
        /// </summary>
        public int GiftId = 0;

        public int GiftType = 0;

        public string GiftName = string.Empty;

        public DateTime CouponValidDate = DateTime.MinValue;

        public double CouponMoney = 0;

        /// <summary>
        /// 状态
        /// </summary>
        public int Status = 0;
    }

    public class AppPrize
    {
        /// <summary>
        /// billId and ruleId have no initializer and default to 0 like the other ints.
        /// </summary>
        public int billId;
        public int ruleId;
        public int Inx = 0;

        /// <summary>
        /// 礼包
        /// </summary>
        public int GiftGroupId = 0;

        /// <summary>
        /// 赠送数量
        /// </summary>
        public int GiftGroupNumber = 0;

        /// <summary>
        /// 每天限送数量
        /// </summary>
        public int LimitGiftGroupNumber = 0;

        /// <summary>
        /// 礼包名
        /// </summary>
        public string GiftGroupName = string.Empty;

        /// <summary>
        /// Starts as an empty list, unlike the list fields of AppUser and AppPromBill, which start
        /// null.
        /// </summary>
        public List<AppPrizeItem> items = new List<AppPrizeItem>();

        /// <summary>
        /// 备注
        /// </summary>
        public string Note = string.Empty;

        /// <summary>
        /// 0.积分 1.礼包 
        /// </summary>
        public int Val = 0;

        public int seq = 0;

        public int promId=0;

        public string promName = string.Empty;

        public DateTime prizeValidDate = DateTime.MinValue;

        public int WonNum = 0;

        public int SDpool = 0;

        public int SDID = 0;

        public string limitNumberNote=string.Empty;

        public int prizeJybh = 0;
    }

    public class AppPrizeItem
    {
        /// <summary>
        /// 积积分 优惠券 礼包 
        /// </summary>
        public int GiftId = 0;

        public int GiftType = 0;

        public string GiftName = string.Empty;

        public DateTime CouponValidDate = DateTime.MinValue;

        public double CouponMoney = 0;

        /// <summary>
        /// 状态
        /// </summary>
        public int Status = 0;

        /// <summary>
        /// 奖项数量
        /// </summary>
        public int GiftNumber = 0;

        /// <summary>
        /// 积分类型
        /// </summary>
        public int PointType = 0;

        /// <summary>
        /// 优惠券模板Id
        /// </summary>
        public int codeCouponId = 0;
        
        /// <summary>
        /// 优惠券生效日期
        /// </summary>
        public DateTime CouponBeginDate = DateTime.MinValue;

        public string ms = string.Empty;

        /// <summary>
        /// 营销券模板Id
        /// </summary>
        public int bmqId = 0;

        public int bmqffgzId = 0;
        public int jflxid = 0;
    }

    public class AppPromBill
    {
        public int BillId = 0;
        public int BillType = 0;
        public int RuleId = 0;
        public string RuleName = string.Empty;
        public int PromId = 0;
        public int StoreId = 0;
        /// <summary>
        /// 会员卡主键
        /// </summary>
        public string m_authId = string.Empty;
        /// <summary>
        /// 0:免费，1:积分 2:储值 
        /// </summary>
        public int payCentType = 0;
        /// <summary>
        /// payCentType非0时，扣除积分数或储值金额
        /// </summary>
        public double payCent = 0;
        /// <summary>
        /// payCent的单位
        /// </summary>
        public string payCentTitle = string.Empty;
        /// <summary>
        /// 规则详述
        /// </summary>
        public string ruleDetail = string.Empty;
        /// <summary>
        /// 单人限送数量
        /// </summary>
        public int LimitNumberOfSingleMember = 0;       
        /// <summary>
        /// Each limit on a bill has a companion note string: this one belongs to the single-member
        /// limit, and the per-day and per-promotion limits below follow the same pattern.
        /// </summary>
        public string NoteOfLimitSingleMember = string.Empty;

        /// <summary>
        /// 每人每天限送数量
        /// </summary>
        public int LimitNumberOfSingleMemberEveryDay = 0;
        public string NoteOfLimitSingleMemberEveryDay = string.Empty;
        /// <summary>
        /// Sits beside the per-day limit and its note; it starts at 0, and nothing in these classes
        /// derives it from the limit.
        /// </summary>
        public int surplusNumberOfSingleMemberEveryDay = 0;

        /// <summary>
        /// 单次推广限送数量
        /// </summary>
        public int LimitNumberOfOnePromotion = 0;
        public string NoteOfLimitOnePromotion = string.Empty;

        /// <summary>
        /// 兑奖日期
        /// </summary>
        public DateTime BeginTime = DateTime.MinValue;

        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime EndTime = DateTime.MinValue;

        /// <summary>
        /// 奖品有效期
        /// </summary>
        public DateTime PrizeValidDate = DateTime.MaxValue;


        /// <summary>
        /// 送出的礼包
        /// </summary>
        public List<AppGiftGroup> GiftGroups = null;

        /// <summary>
        /// 用日期控制
        /// </summary>
        public List<AppPromBillItem> Items = null;

        /// <summary>
        /// StoreItem, like GiftGroups and Items, is null until assigned; each entry holds one
        /// storeId.
        /// </summary>
        public List<AppBillStoreItem> StoreItem = null;

        public int jflxid = 0;
    }

    public class AppBillStoreItem
    {
        public int storeId = 0;
    }
}
