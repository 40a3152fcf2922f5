/*
 * Holds one article a member follows, as sent back to the app. The constructor fills every field
 * with zero or an empty string, so no string property of a new instance is null.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 会员关注的文章的类
    /// OAuth2/Services/GetFocusArticle
    /// </summary>
    public class AppArticle
    {
        public int articleId { get; set; } //文章ID
        public string articleName { get; set; } //文章名
        public string categoryName { get; set; } //文章分类
        public string imageUrl { get; set; } //图片地址
        public int focusNumber { get; set; } //关注的次数
        /// <summary>
        /// Starts at 0, the not-followed value, until the server sets it.
        /// </summary>
        public int status { get; set; } //状态，0未关注 ，1 已关注

        public AppArticle()
        {
            this.articleId = 0;
            this.articleName = String.Empty;
            this.categoryName = String.Empty;
            this.imageUrl = String.Empty;
            this.focusNumber = 0;
            this.status = 0;
        }
    }
}
