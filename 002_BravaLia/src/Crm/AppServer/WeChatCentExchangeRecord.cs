using System;
using EVVONEX.Pub;
using System.Data.Common;
namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 兑换记录
    /// </summary>
    public class WeChatCentExchangeRecord
    {
        /// <summary>
        /// 积分兑换流水日志ID（WX_ExchangeRecords表ID）
        /// </summary>
        public int billId { get; set;}
        /// <summary>
        /// 会员卡号
        /// </summary>
        public int vipId {get;set;}
        /// <summary>
        /// 会员卡类型ID
        /// </summary>
        public int vipType { get; set; }
        /// <summary>
        /// 会员卡类型名称
        /// </summary>
        public string vipTypeName { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public int storeId {get;set;}
        /// <summary>
        /// 兑换积分规则ID
        /// </summary>
        public int ruleId {get;set;}
        /// <summary>
        /// 兑换积分数值
        /// </summary>
        public double exchangeCent {get;set;}
        /// <summary>
        /// 兑换时间
        /// </summary>
        public string fixTime {get;set;}
        /// <summary>
        /// 兑换对象类型
        ///     1：优惠券，使用 CouponID,CouponName,CouponMoney,ValidDate
        ///     2：会员积分，使用 （已停用）
        ///     3：酒店送礼券，使用 GiftID,GiftName,GiftAmount,PrizeValidDate
        ///     4：优先惠送优惠券，使用 CouponID,CouponName,CouponMoney,ValidDate
        /// </summary>
        public int type { get; set; }
        /// <summary>
        /// 优惠券面值
        /// </summary>
        public double couponMoney { get; set; }
        /// <summary>
        /// 优惠券ID
        /// </summary>
        public int couponId { get; set; }
        /// <summary>
        /// 优惠券名称
        /// </summary>
        public string couponName { get; set; }
        /// <summary>
        /// 优惠券有效期
        /// </summary>
        public DateTime validDate { get; set; }
        /// <summary>
        /// 礼品ID
        /// </summary>
        public int giftId { get; set; }
        /// <summary>
        /// 礼品名称
        /// </summary>
        public string giftName { get; set; }
        /// <summary>
        /// 所获礼品数量
        /// </summary>
        public int giftAmount { get; set; }
        /// <summary>
        /// 礼品券有效期
        /// </summary>
        public DateTime prizeValidDate { get; set; }
        /// <summary>
        /// 有效状态
        /// </summary>
        public int status { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string note { get; set; }
        /// <summary>
        /// 关联的优惠券码
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 兑换时间
        /// </summary>
        public DateTime fqrq { get; set; }
        /// <summary>
        /// 实物图
        /// </summary>
        public string barCode { get; set; }

        /// <summary>
        /// 券使用场景
        /// </summary>
        public string img { get; set; }
        /// <summary>
        /// 历史表优惠券类型：1线上 2线下 3积分
        /// </summary>
        public int coupontype { get; set; }

        /// <summary>
        /// Sets every field to a neutral value so unread columns never stay null: 0 for numbers,
        /// empty strings for text, and DateTime.MinValue for dates with no value. barCode and
        /// coupontype are not assigned here and keep the language defaults, null and 0.
        /// </summary>
        public WeChatCentExchangeRecord()
        {
            billId = 0;
            vipId = 0;
            vipType = 0;
            vipTypeName = string.Empty;
            storeId = 0;
            ruleId = 0;
            exchangeCent = 0;
            fixTime = string.Empty;
            // 0 matches none of the documented exchange types 1 to 4, so a record still at 0 has
            // no exchange object set.
            type = 0;
            couponId = 0;
            couponName = string.Empty;
            couponMoney = 0;
            // MinValue stands for "no expiry date read". Check for it before formatting or
            // comparing, since type 3 records use prizeValidDate instead of this field.
            validDate = DateTime.MinValue;
            giftId = 0;
            giftName = string.Empty;
            giftAmount = 0;
            // Only meaningful for type 3 records. For coupon types it stays at MinValue.
            prizeValidDate = DateTime.MinValue;
            status = 0;
            note = string.Empty;
            code = string.Empty;
            img = string.Empty;
            // fqrq and fixTime both describe the exchange time, one as DateTime and one as text;
            // they are set independently.
            fqrq = DateTime.MinValue;
        }
    }
}
