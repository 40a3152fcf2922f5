/*
 * Carries one followed brand for the app's brand list, with a follow count and a 0/1 follow state.
 * The constructor sets each string to empty and each number to zero.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 会员关注的品牌的类
    /// OAuth2/Services/GetFocusBrand
    /// </summary>
    public class AppBrand
    {
        public int brandId { get; set; } //品牌ID
        public string brandName { get; set; } //品牌名称
        public string categoryName { get; set; } //所属分类
        public string imageUrl { get; set; } //图片地址
        public int focusNumber { get; set; } //关注该品牌的数量
        public int status { get; set; } //关注状态，0:表示未关注 ，1:已关注

        public AppBrand()
        {
            this.brandId = 0;
            this.brandName = String.Empty;
            this.categoryName = String.Empty;
            this.imageUrl = String.Empty;
            this.focusNumber = 0;
            this.status = 0;
        }
    }
}
