/*
 * One row of a brand guide listing, tying a brand to its category and its floor. Each of these is
 * given both as an ID and as display text.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// OAuth2/Services/GetBrandInfoList
    /// </summary>
    public class AppBrandGuideInfo
    {
        public int brandId { get; set; } //品牌ID
        public string brandName { get; set; } //品牌名称
        public string imageUrl { get; set; } //图片地址
        public int categoryId { get; set; } //分类ID
        public string categoryName { get; set; } //分类名称
        public int floorId { get; set; } //楼层ID
        public string floorAddress { get; set; } //楼层地址

        /// <summary>
        /// IDs default to 0 and texts to empty, so an unfilled row has no category or floor.
        /// </summary>
        public AppBrandGuideInfo()
        {
            this.brandId = 0;
            this.brandName = String.Empty;
            this.imageUrl = String.Empty;
            this.categoryId = 0;
            this.categoryName = String.Empty;
            this.floorId = 0;
            this.floorAddress = String.Empty;
        }
    }
}
