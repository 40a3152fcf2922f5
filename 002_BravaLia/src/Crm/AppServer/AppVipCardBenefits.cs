/*
 * Describes the benefits of a VIP card type: the type's ID, name and picture, plus a list of
 * BenefitsDetail entries, each a title with its detail text.
 */
using System;
using System.Collections.Generic;

namespace BravaLia.Crm.AppServer
{
    public class BenefitsDetail
    {
        public String title { get; set; } //标题
        public String detail { get; set; } //详细内容 换行使用：<br/>分隔

        public BenefitsDetail()
        {
            this.title = String.Empty;
            this.detail = String.Empty;
        }
    }

    /// <summary>
    /// OAuth2/Services/GetVipCardBenefits
    /// </summary>
    public class AppVipCardBenefits
    {
        public int typeId { get; set; } //类型id
        public String name { get; set; } //名称,VIP卡名称
        public String imageUrl { get; set; } //图片地址，静态地址
        public List<BenefitsDetail> items { get; set; }

        public AppVipCardBenefits()
        {
            this.typeId = 0;
            this.name = String.Empty;
            this.imageUrl = String.Empty;
            // items starts null, so a card type with no benefits set has no list at all. Check it
            // before iterating.
            this.items = null;
        }
    }
}
