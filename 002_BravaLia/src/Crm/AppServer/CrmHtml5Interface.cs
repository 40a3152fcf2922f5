namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// CRM 后台（CrmHandler）请求信封：字段同 AppHtml5Interface。
    /// </summary>
    public class CrmHtml5Interface : AppHtml5Interface
    {
        /// <summary>
        /// 微信支付订单类型（WX_PAYJL.CLLX）
        /// </summary>
        public enum WeChatInterfaceType
        {
            InterfaceType_BuyCouponSubmit_YHQ_Type = 1,     //钱买优惠券
            InterfaceType_BuyCodeCouponSubmit_Type = 5,     //钱买编码券
            InterfaceType_BuyCouponPackageSubmit_Type = 7   //钱买券包
        }
    }
}
