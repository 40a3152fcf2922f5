namespace CRMAppServerProc.src.Crm.Server
{
    /// <summary>
    /// 获取订单详情
    /// </summary>
    public class WeChatGetOrderInfo
    {

        /// <summary>
        /// 订单Id
        /// </summary>
        public int orderId { get; set; }


    }
}
