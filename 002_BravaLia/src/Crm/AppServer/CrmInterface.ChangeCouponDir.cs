namespace BravaLia.Crm.AppServer {
    public partial class CrmInterface {
        /// <summary>
        /// 券账户变动方向（作为 WeChatType 记入券账户变动）
        /// </summary>
        public enum ChangeCouponDir {
            ChangeCoupon_Out = 20   //退券
        }
    }
}
