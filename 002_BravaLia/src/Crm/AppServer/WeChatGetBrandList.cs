using System.Collections.Generic;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Wrapper holding the brand list returned to the client; the list is only a container and
    /// carries no paging or count of its own.
    /// </summary>
    public class BrandShowList
    {
        /// <summary>
        /// 品牌列表
        /// </summary>
        public List<BrandDetailList> brandList { get; set; }

        /// <summary>
        /// 初始化实例
        /// </summary>
        public BrandShowList()
        {
            // The list starts null, not empty, so a caller must check for null before iterating
            // when no brands were filled in.
            brandList = null;
        }
    }

    /// <summary>
    /// One brand entry with contact details, display flags and coupon or gift-pack fields; the
    /// constructor gives every string a non-null value.
    /// </summary>
    public class BrandDetailList
    {
        /// <summary>
        /// 品牌ID
        /// </summary>
        public int brandId { get; set; }

        /// <summary>
        /// 分类ID
        /// </summary>
        public int categoryId { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string brandName { get; set; }

        /// <summary>
        /// 图片
        /// </summary>
        public string image { get; set; }

        /// <summary>
        /// LOGO
        /// </summary>
        public string logo { get; set; }

        /// <summary>
        /// 简介
        /// </summary>
        public string content { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public string addr { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public string phone { get; set; }

        /// <summary>
        /// 网址
        /// </summary>
        public string ip { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int inx { get; set; }

        /// <summary>
        /// 参加轮播
        /// </summary>
        public int canCarousel { get; set; }

        /// <summary>
        /// 显示
        /// </summary>
        public int canShow { get; set; }

        /// <summary>
        /// 品牌英文名
        /// </summary>
        public string englishName { get; set; }

        /// <summary>
        /// 是否我的收藏0未收藏,1已收藏
        /// </summary>
        public int isLove { get; set; }

        /// <summary>
        /// 品牌标题
        /// </summary>
        public string title { get; set; }

        // 码券
        // 是否是码券
        public int isCodeCoupons { get; set; }

        // 码券号
        public int codeCouponsId { get; set; }

        // 面值
        public double faceValue { get; set; }

        // 账单购买
        public int billId { get; set; }

        // 礼包标识
        public int giftPackageFlag { get; set; }

        /// <summary>
        /// 初始化实例
        /// </summary>
        public BrandDetailList()
        {
            brandId = 0;
            categoryId = 0;
            brandName = string.Empty;
            image = string.Empty;
            logo = string.Empty;
            content = string.Empty;
            addr = string.Empty;
            phone = string.Empty;
            ip = string.Empty;
            inx = 0;
            canCarousel = 0;
            canShow = 0;
            englishName = string.Empty;
            // isLove starts at -1, outside the documented 0/1 range, so an entry whose favourite
            // state was never set can be told apart from "not favourited".
            isLove = -1;
            title = string.Empty;
            // isCodeCoupons likewise starts at -1, marking the flag as unset rather than false.
            isCodeCoupons = -1;
            codeCouponsId = 0;
            // faceValue is a double, so amounts such as 0.1 are not held exactly; sums of face
            // values may show rounding.
            faceValue = 0;
            billId = 0;
            giftPackageFlag = 0;
        }
    }
}
