/*
 * Request that follows or unfollows an article or a brand: focusType says which kind id refers to,
 * and action picks add or delete.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 我关注主题的提交
    /// Services/MyFocus
    /// </summary>
    public class AppSubmitFocusData
    {
        public string token { get; set; }  //令牌  
        public int id { get; set; } //文章ID或者品牌ID
        public int focusType { get; set; } //关注的类型，0代表文章,1代表品牌
        public string action { get; set; } //操作类型，add：代表关注或者增加   Del:代表取消关注或者说删除操作

        public AppSubmitFocusData()
        {
            this.token = String.Empty;
            this.id = 0;
            this.focusType = 0;
            // action starts empty, which matches neither operation.
            this.action = String.Empty;
        }
    }
}
