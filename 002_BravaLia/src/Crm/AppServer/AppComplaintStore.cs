/*
 * Store choice for complaints, keeping an internal store name apart from the name shown to users.
 * It defaults to ID 0 and empty names.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// OAuth2/Services/GetComplaintStore
    /// </summary>
    public class AppComplaintStore
    {
        public int storeId { get; set; } //门店id
        public string storeName { get; set; } //门店名称
        public string storeShowName { get; set; } //门店展示给用户的名称

        public AppComplaintStore()
        {
            this.storeId = 0;
            this.storeName = String.Empty;
            this.storeShowName = String.Empty;
        }
    }
}
