/*
 * Describes a single brand in full for a detail screen: names in two languages, contact data, two
 * pictures, a note, a store name and whether the current member follows it.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// OAuth2/Services/GetBrandDetail
    /// </summary>
    public class AppBrandDetail
    {
        public int brandId { get; set; } //品牌id
        public string chineseName { get; set; } //中文品牌名称
        public string englishName { get; set; } //英文品牌名称
        public string imageUrl { get; set; } //图片地址
        public string address { get; set; } //地址
        public string telephone { get; set; } //电话
        public string website { get; set; } //网址
        public string logoUrl { get; set; } //logo图片地址
        public string brief { get; set; } //备注
        public string storeName { get; set; } //门店名称
        public int status { get; set; } //是否关注状态，0表示未关注，1已关注

        /// <summary>
        /// Every string starts empty and status starts at 0, so an instance that was never filled
        /// in reads as a not-followed brand with blank text rather than nulls.
        /// </summary>
        public AppBrandDetail()
        {
            this.brandId = 0;
            this.chineseName = String.Empty;
            this.englishName = String.Empty;
            this.imageUrl = String.Empty;
            this.address = String.Empty;
            this.telephone = String.Empty;
            this.website = String.Empty;
            this.logoUrl = String.Empty;
            this.brief = String.Empty;
            this.storeName = String.Empty;
            this.status = 0;
        }
    }
}
