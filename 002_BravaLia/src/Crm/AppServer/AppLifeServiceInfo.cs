/*
 * One life-service item for display: its name, phone, picture, detail text and floor location. All
 * are stored as strings and start empty.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// OAuth2/Services/GetLifeInfoList
    /// </summary>
    public class AppLifeServiceInfo
    {
        public string serviceName { get; set; } //服务项的名称
        public string telephone { get; set; } //电话
        public string imageUrl { get; set; } //图片地址
        public string strBrief { get; set; } //备注详细内容
        public string floorAddress { get; set; } //楼层地址

        public AppLifeServiceInfo()
        {
            this.serviceName = String.Empty;
            this.telephone = String.Empty;
            this.imageUrl = String.Empty;
            this.strBrief = String.Empty;
            this.floorAddress = String.Empty;
        }
    }
}
