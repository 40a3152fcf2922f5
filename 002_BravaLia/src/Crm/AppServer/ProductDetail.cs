using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Serializable lets a product detail be copied through binary serialization; every field here
    /// is a plain string or int, so no member blocks it.
    /// </summary>
    [Serializable]
    public class ProductDetail
    {
        /// <summary>
        /// 所属公司的代码
        /// </summary>
        public String companyCode { get; set; }

        /// <summary>
        /// 品牌代码
        /// </summary>
        public String brandCode { get; set; }

        /// <summary>
        /// 产品名称
        /// </summary>
        public String productName { get; set; }

        /// <summary>
        /// 产品图片
        /// </summary>
        public String picture { get; set; }

        /// <summary>
        /// 产品简介
        /// </summary>
        public String content { get; set; }

        /// <summary>
        /// 产品图标
        /// </summary>
        public String logo { get; set; }

        /// <summary>
        /// 专柜地址
        /// </summary>
        public String address { get; set; }

        /// <summary>
        /// 专柜电话
        /// </summary>
        public String phone { get; set; }

        /// <summary>
        /// 标准售价
        /// </summary>
        public string money { get; set; }

        /// <summary>
        /// ip地址
        /// </summary>
        public String ip { get; set; }

        /// <summary>
        /// 喜爱数
        /// </summary>
        public int loveCount { get; set; }

        /// <summary>
        /// 专柜名称
        /// </summary>
        public String storeName { get; set; }

        /// <summary>
        /// 产品ID
        /// </summary>
        public int productId { get; set; }

        /// <summary>
        /// 收藏数
        /// </summary>
        public int collectionCount { get; set; }

        /// <summary>
        /// 是否收藏状态
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 品牌ID
        /// </summary>
        public int brandId { get; set; }

        /// <summary>
        /// 品牌名
        /// </summary>
        public string brandName { get; set; }

        /// <summary>
        /// 产品简介
        /// </summary>
        public string productBrief { get; set; }

        /// <summary>
        /// 是否我喜欢
        /// </summary>
        public int isLove { get; set; }

        /// <summary>
        /// 産品編碼
        /// </summary>
        public string productCode { get; set; }

        /// <summary>
        /// 産品簡稱
        /// </summary>
        public string productShortName { get; set; }

        /// <summary>
        /// 初始化类的实例
        /// </summary>
        public ProductDetail()
        {
            companyCode = string.Empty;
            brandCode = string.Empty;
            productName = string.Empty;
            picture = string.Empty;
            content = string.Empty;
            logo = string.Empty;
            address = string.Empty;
            phone = string.Empty;
            // The price is kept as a string, so any arithmetic on it needs parsing first, and an
            // empty value means no price was set.
            money = string.Empty;
            ip = string.Empty;
            loveCount = 0;
            storeName = string.Empty;
            productId = 0;
            collectionCount = 0;
            // status starts at -1, distinct from any set favourite state, while isLove below
            // starts at 0 and so cannot show "unset".
            status = -1;
            brandId = 0;
            brandName = string.Empty;
            productBrief = string.Empty;
            isLove = 0;
            productCode = string.Empty;
            productShortName = string.Empty;
        }
    }
}
