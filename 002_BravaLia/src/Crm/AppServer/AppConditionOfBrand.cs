/*
 * Request body pairing the caller's token with the ID of the brand to look up. The token defaults
 * to empty and the ID to 0.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Services/GetBrandDetail
    /// </summary>
    public class AppConditionOfBrand
    {
        public string token { get; set; }  //令牌  
        public int brandId { get; set; } //品牌id

        public AppConditionOfBrand()
        {
            this.token = String.Empty;
            this.brandId = 0;
        }
    }
}
