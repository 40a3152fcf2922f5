namespace BravaLia.Crm.AppServer
{
    public partial class CrmAppServerPlatform
    {
        /// <summary>
        /// 微信业务类型（账户变动的 WeChatType、礼包发放记录的 DJLX）。
        /// 积分商城购买礼品同“微信积分兑换礼品”记 7；购买储值卡、赠优惠卷取其它业务未用的数。
        /// </summary>
        public enum WeChatOpType
        {
            微信积分商城购买礼品 = 7,
            购买储值卡 = 16,
            赠优惠卷 = 19
        }
    }
}
