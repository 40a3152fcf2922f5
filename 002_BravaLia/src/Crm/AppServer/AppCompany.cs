/*
 * Nests stores under companies: AppCompanyInfoList holds AppCompany entries, and each AppCompany
 * holds its AppStoreInfo entries.
 */
using System;
using System.Collections.Generic;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 门店基础实体类
    /// OAuth2/Services/GetCompanyInfoList
    /// </summary>
    public class AppCompany
    {
        public string companyCode { get; set; } //公司编码
        public string companyName { get; set; } //公司名称
        public List<AppStoreInfo> storeInfoList { get; set; }

        public AppCompany()
        {
            this.companyCode = String.Empty;
            this.companyName = String.Empty;
            // Left null rather than an empty list, as is companyInfoList below, so code reading
            // either list must check for null before iterating.
            this.storeInfoList = null;
        }
    }

    /// <summary>
    /// 门店的公司集合
    /// OAuth2/Services/GetCompanyInfoList
    /// </summary>
    public class AppCompanyInfoList
    {
        public List<AppCompany> companyInfoList { get; set; }

        public AppCompanyInfoList()
        {
            this.companyInfoList = null;
        }
    }
}
