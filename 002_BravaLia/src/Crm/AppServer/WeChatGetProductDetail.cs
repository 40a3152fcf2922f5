/*
 * Holds one product ID in a settable property.
 */
namespace BravaLia.Crm.AppServer
{
    public class WeChatGetProductDetail
    {
        /// <summary>
        /// 产品ID
        /// </summary>
        public int productId { get; set; }

        /// <summary>
        /// 初始化实例
        /// </summary>
        public WeChatGetProductDetail()
        {
            // Zero matches the int default, so this only makes the start value explicit.
            productId = 0;
        }
    }
}
