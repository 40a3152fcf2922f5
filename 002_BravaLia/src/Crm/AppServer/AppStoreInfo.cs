/*
 * Full description of one store: contact data, opening hours, a picture, a titled note and the
 * store's coordinates. AppCompany lists these per company.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// OAuth2/Services/GetStoreInfo
    /// </summary>
    public class AppStoreInfo
    {
        public int storeId { get; set; } //门店ID
        public string storeName { get; set; } //门店名称
        public string imageUrl { get; set; } //图片地址
        public string telephone { get; set; } //电话
        public string address { get; set; } //地址
        public string openingHours { get; set; } //营业时间
        /// <summary>
        /// Longitude and latitude are held as strings, so any map calculation must parse them
        /// first. They start empty, not at 0.
        /// </summary>
        public string storeLongitude { get; set; } //门店经度
        public string storeLatitude { get; set; } //门店纬度
        public string title { get; set; } //备注标题
        public string detail { get; set; } //备注详细内容

        public AppStoreInfo()
        {
            this.storeId = 0;
            this.storeName = String.Empty;
            this.imageUrl = String.Empty;
            this.telephone = String.Empty;
            this.address = String.Empty;
            this.openingHours = String.Empty;
            this.storeLongitude = String.Empty;
            this.storeLatitude = String.Empty;
            this.title = String.Empty;
            this.detail = String.Empty;
        }
    }
}
