/*
 * Two plain data holders: a service id and result code, plus a nested object holding an order
 * number.
 */
namespace ParkLib.ketuo
{
    /// <summary>
    /// 科拓配置反查实体类
    /// </summary>
    public class KETUOQueryOrder
    {
        public string serviceId = string.Empty;
        public int resultCode = 0;
        /// <summary>
        /// Initialized eagerly, so reading attributes.orderNo on a new instance needs no null
        /// check.
        /// </summary>
        public KETUOAttributes attributes = new KETUOAttributes();
    }

    public class KETUOAttributes
    {
        public string orderNo = string.Empty;/*停车缴费订单号**/
    }
}
