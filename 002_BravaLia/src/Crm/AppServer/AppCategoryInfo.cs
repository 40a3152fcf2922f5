/*
 * One node of a two-level category list: each entry names its own code and name and its parent's
 * code and name, all kept as strings that start empty.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// OAuth2/Services/GetCategories
    /// </summary>
    public class AppCategoryInfo
    {
        public string categoryCode { get; set; } //主题分类编码
        public string categoryName { get; set; } //标题分类名称
        public string parentCode { get; set; } //父级分类编码
        public string parentName { get; set; } //父级分类名称

        public AppCategoryInfo()
        {
            this.categoryCode = String.Empty;
            this.categoryName = String.Empty;
            this.parentCode = String.Empty;
            this.parentName = String.Empty;
        }
    }
}
