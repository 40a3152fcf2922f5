/*
 * Groups followed articles and followed brands into one reply. Both lists start as null, not
 * empty, so readers must check each one before use.
 */
using System.Collections.Generic;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 我关注的主题/OAuth2/Services/GetMyFocus
    /// </summary>
    public class AppFocusData
    {
        /// <summary>
        /// 文章集合
        /// </summary>
        public List<AppArticle> articles { get; set; }

        /// <summary>
        /// 品牌集合
        /// </summary>
        public List<AppBrand> brands { get; set; }

        public AppFocusData()
        {
            this.articles = null;
            this.brands = null;
        }
    }
}
