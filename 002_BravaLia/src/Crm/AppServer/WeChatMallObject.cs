/*
 * Data carriers for WeChat-side member operations: account-change parameters, member card details,
 * a card-binding request, open-card rule bills with their item lines, a points holder named MDJF,
 * coupon data and small single-id query objects. None has logic beyond defaults set by
 * constructors or field initializers, which use empty strings, zeros and DateTime.MinValue, with
 * lists left null. WeiXinOpenCardRuleBill links its WeiXinOpenCardRuleBillItem lines through item,
 * and WeChatMemberCardInfo carries four lists of types shown elsewhere.
 */
using System;
using System.Collections.Generic;


namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 会员信息变化主键
    /// </summary>
    public class WeChatBillPrimaryKey
    {
        /// <summary>
        /// Four sequence ids, each starting at 0 in the constructor.
        /// </summary>
        public int seqCouponId { get; set; }
        public int seqPointId { get; set; }
        public int seqPointDetailId { get; set; }
        public int seqDepositRecordId { get; set; }
        public WeChatBillPrimaryKey()
        {
            seqCouponId = 0;
            seqPointId = 0;
            seqPointDetailId = 0;
            seqDepositRecordId = 0;
        }
    }
    /// <summary>
    /// 微信余额更改
    /// </summary>
    public class WeChatChangeAccoutParameters
    {
        public string note { get; set; }
        public int WeChatType { get; set; }
        public int vipId { get; set; }
        /// <summary>
        /// The constructor does not assign unionid or storeCode, so those two strings start null
        /// while the other strings start empty.
        /// </summary>
        public string unionid { get; set; }
        public int vipType { get; set; }
        public int billId { get; set; }
        public int storeId { get; set; }
        public string storeCode { get; set; }
        /// <summary>
        /// serverTime starts at DateTime.MinValue, which stands for a time not yet filled.
        /// </summary>
        public DateTime serverTime { get; set; }
        public int seq { get; set; }
        public int pointType { get; set; }
        public string cardCode { get; set; }
        public int crmType { get; set; }
        public int seqJLBH { get; set; }
        public int seqJYBH { get; set; }
        public int isNeedDepositRecord { get; set; }
        public int seqDepositId { get; set; }
        public string code { get; set; }
        public int pointChangeType { get; set; }
        /// <summary>
        /// The three doubles start at 0; this class does not define what they hold.
        /// </summary>
        public double mdjf1 { get; set; }
        public double mdjf191 { get; set; }
        public double mdjf211 { get; set; }
        public WeChatChangeAccoutParameters()
        {
            note = string.Empty;
            WeChatType = 0;
            vipId = 0;
            vipType = 0;
            billId = 0;
            storeId = 0;
            serverTime = DateTime.MinValue;
            seq = 0;
            pointType = 0;
            cardCode = string.Empty;
            crmType = 0;
            seqJLBH = 0;
            seqJYBH = 0;
            isNeedDepositRecord = 0;
            seqDepositId = 0;
            code = string.Empty;
            pointChangeType = 0;
            mdjf1 = 0;
            mdjf191 = 0;
            mdjf211 = 0;
        }
    }

    /// <summary>
    /// 微信会员信息
    /// </summary>
    public class WeChatMemberCardInfo
    {
        /// <summary>
        /// These four lists are public fields with no initializer, so they start null and are
        /// absent from property-only reflection.
        /// </summary>
        public List<TypeList> VipCardTypeList;//会员卡种类型列表
        public List<idCardLists> idCardList;//身份证类型
        public List<MessageTypeInfos> MessageTypeInfos;
        public List<PointsTypeList> PointsTypeInfoList;
        public string name { get; set; }
        public int vipId { get; set; }
        public int vipType { get; set; }
        public string mobile { get; set; }
        public int storeId { get; set; }
        public DateTime validTime { get; set; }
        public int status { get; set; }
        public string cardCode { get; set; }
        public string trackContent { get; set; }
        public string qrCode { get; set; }
        public DateTime foundTime { get; set; }
        public DateTime bookTime { get; set; }
        public int distributionCompany { get; set; }
        public string vipTypeName { get; set; }
        public double validCent { get; set; }
        public double invalidCent { get; set; }
        /// <summary>
        /// invalidCentData and vipbirthday are not set by the constructor and start null;
        /// invalidCent, balance and couponNum fall back to 0.
        /// </summary>
        public string invalidCentData { get; set; }
        public double balance { get; set; }
        public int couponNum { get; set; }
        public string vipbirthday { get; set; }
        /// <summary>
        /// These fields use initializers, which run before the constructor body, so both styles of
        /// default apply on every new instance.
        /// </summary>
        public double needpoint = 0.0;
        public int nextvipType = 0;
        public string nextvipTypeName = string.Empty;
        public int upgradeMode = 0;
        public int isPremium = 0;
        public double cardCost = 0.0;
        public string payDate = string.Empty;
        public string payValidDate = string.Empty;
        public string storecode = string.Empty;
        public double curPeriodMoney = 0.00;
        public WeChatMemberCardInfo()
        {
            name = string.Empty;
            vipId = 0;
            vipType = 0;
            mobile = string.Empty;
            storeId = 0;
            validTime = DateTime.MinValue;
            status = 0;
            cardCode = string.Empty;
            trackContent = string.Empty;
            qrCode = string.Empty;
            foundTime = DateTime.MinValue;
            bookTime = DateTime.MinValue;
            distributionCompany = 0;
            vipTypeName = string.Empty;
            validCent = 0.00;
            storecode = string.Empty;
            curPeriodMoney = 0.00;
        }
    }
    /// <summary>
    /// 绑卡请求
    /// </summary>
    public class BindCard
    {
        /// <summary>
        /// Four request strings starting empty, with no constructor.
        /// </summary>
        public string openid = string.Empty;
        public string idno = string.Empty;
        public string phone = string.Empty;
        public string cardno = string.Empty;
    }

    /// <summary>
    /// 微信开卡的主体信息
    /// </summary>
    public class WeiXinOpenCardRuleBill
    {
        public int billId = 0;
        public string m_authId = string.Empty;
        public DateTime beginTime = DateTime.MinValue;
        public DateTime endTime = DateTime.MinValue;
        public string billNote = string.Empty;
        public int limitNumber = 0;
        /// <summary>
        /// Starts at DateTime.MaxValue, the opposite of the MinValue used for beginTime and
        /// endTime, so an unset prize date compares later than any real date.
        /// </summary>
        public DateTime prizeValidDate = DateTime.MaxValue;
        /// <summary>
        /// The item lines start null; each line's billId is a separate field that nothing here ties
        /// to the owning bill's billId.
        /// </summary>
        public List<WeiXinOpenCardRuleBillItem> item = null;
    }

    /// <summary>
    /// 微信开卡的明细信息
    /// </summary>
    public class WeiXinOpenCardRuleBillItem
    {
        public int billId = 0;
        public int promId = 0;
        public int vipType = 0;
        public int giftGroupId = 0;
        public int giftType = 0;
        public int giftId = 0;
        /// <summary>
        /// Both coupon dates start at DateTime.MinValue and couponMoney at 0.0.
        /// </summary>
        public DateTime couponValidDate = DateTime.MinValue;
        public DateTime couponBeginDate = DateTime.MinValue;
        public double couponMoney = 0.0;
        public int isNeedDepositRecord = 0;
        public int codeCouponId = 0;
        public int bmqId = 0;
        public int bmqffgzId = 0;
        public string ms = string.Empty;
        public int pointType = 0;
        public int giftQuantity = 0;
        public int jflxid = 0;
    }
    /// <summary>
    /// 积分信息
    /// </summary>
    public class MDJF
    {
        /// <summary>
        /// One int and five doubles, all starting at 0 through field initializers; the class has no
        /// constructor.
        /// </summary>
        public int iMDID = 0;
        public double fWCLJF = 0;
        public double fBQJF = 0;
        public double fBNLJJF = 0;
        public double fLJJF = 0;
        public double fFTJF = 0;
    }

    /// <summary>
    /// 微信id的条件
    /// </summary>
    public class WeChatConditionOfId
    {
        public int id { get; set; }
        public WeChatConditionOfId()
        {
            id = 0;
        }
    }

    public class WeChatGetGamePrizeRecord
    {
        /// <summary>
        /// A single billid, spelled in lower case as written, starting at 0.
        /// </summary>
        public int billid { get; set; }
        public WeChatGetGamePrizeRecord()
        {
            billid = 0;
        }
    }

    /// <summary>
    /// 微信门店ID的条件
    /// </summary>
    public class WeChatConditionOfStoreId
    {
        public int storeId { get; set; }
        public WeChatConditionOfStoreId()
        {
            storeId = 0;
        }
    }

    /// <summary>
    /// 电子券数据
    /// </summary>
    public class CouponNews
    {
        public int billId { get; set; }
        public int CouponId { get; set; }
        public DateTime CouponValidDate { get; set; }
        public double CouponMoney { get; set; }
        public double ExchangePoint { get; set; }
        public string CouponName { get; set; }
        public int iJFCLFS { get; set; }
        public int storeId { get; set; }
        public int iWXtype { get; set; }
        public CouponNews ()
        {
            billId = 0;
            CouponId = 0;
            // CouponValidDate starts at DateTime.MinValue, and both money fields start at 0
            // through int literals converted to double.
            CouponValidDate = DateTime.MinValue;
            CouponMoney = 0;
            ExchangePoint = 0;
    CouponName = string.Empty;
    iJFCLFS = 0;
    storeId = 0;
    iWXtype = 0;
}
}
}
