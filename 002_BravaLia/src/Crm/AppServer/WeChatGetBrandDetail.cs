/*
 * Holds one brand ID in a settable property.
 */
namespace BravaLia.Crm.AppServer
{
    public class WeChatGetBrandDetail
    {
        /// <summary>
        /// 品牌ID
        /// </summary>
        public int brandId { get; set; }

        /// <summary>
        /// 初始化实例
        /// </summary>
        public WeChatGetBrandDetail()
        {
            // Zero matches the int default, so this only makes the start value explicit.
            brandId = 0;
        }
    }
}
