/*
 * Minimal store record with an ID, a name and an address, used in replies about shared images. It
 * defaults to ID 0 and empty strings.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// APP客户端请求分享图片接口/正式服务器接口/server/OAuth2/Services/EntryPHP  的到分享的图片信息
    /// 共享图片前端界面：conquestapp\bravalia\share\shareNewIndex.html
    /// </summary>
    public class AppStore
    {
        public int storeId { get; set; } //门店代号

        public string storeName { get; set; } //门店名称

        public string address { get; set; } //门店地址

        public AppStore()
        {
            this.storeId = 0;
            this.storeName = String.Empty;
            this.address = String.Empty;
        }
    }
}
