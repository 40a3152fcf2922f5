namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Values are explicit and out of declaration order. OpenCardType and VIPWSXXZSJF both equal
    /// 77, so converting 77 back to a name cannot tell them apart, and switch statements may not
    /// list both as separate cases.
    /// </summary>
    public enum Crm_UpdateCent_UpdateType
    {
        /// <summary>
        /// 基础积分
        /// </summary>
        BaseCent=31,
        /// <summary>
        /// 门店活动成长值
        /// </summary>
        ActivityCent=32,
        /// <summary>
        /// 礼品兑换积分
        /// </summary>
        GiftCent=35,
        /// <summary>
        /// 开会员店奖励积分
        /// </summary>
        OpenCardType=77,
        /// <summary>
        /// 创建抵用券
        /// </summary>
        CouponByCent = 71,
        /// <summary>
        /// 积分兑换礼品
        /// </summary>
        ExchangeGiftByCent = 70,
        /// <summary>
        /// 签到
        /// </summary>
        VipSign=72,
        /// <summary>
        /// 购买游戏币
        /// </summary>
        SellGameByCent=74,
        /// <summary>
        /// 游戏获取积分
        /// </summary>
        GetCentByGame=73,
        /// <summary>
        /// 门店签到积分
        /// </summary>
        ReservationCent=76,
        /// <summary>
        /// 用户游戏获取成长值
        /// </summary>
        GameGetCent=75,
        /// <summary>
        /// 储值卡购买获得积分
        /// </summary>
        CZKGMZSLB=63,
        /// <summary>
        /// VIP体验程序生成奖励
        /// </summary>
        VIPWSXXZSJF=77,
        /// <summary>
        /// VIP体验程序填写调研问卷成长值奖励
        /// </summary>
        Survey=78,
    }



}
