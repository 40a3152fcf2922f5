/*
 * Plain data classes describing brand and category data, with no behaviour beyond default
 * constructors that set each string to empty, each number to zero and each list to null. They nest
 * into two shapes. WeChatCategoryBrand holds WeChatCategoryBrandItem entries and
 * WeChatLittleCategory entries, and each of those holds ProductDetail entries. BrandProcLetter
 * holds BrandProcListLetter groups, each keyed by a Letter string and holding BrandDetailList2
 * records.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Wraps a single categoryId, which stays 0 when no value is assigned.
    /// </summary>
    public class WeChatGetLittleCategory
    {
        public int categoryId { get; set; }
        public WeChatGetLittleCategory()
        {
            categoryId = 0;
        }
    }
    public class BrandProcList
    {
        /// <summary>
        /// The constructor allocates no list, so BrandList is null until assigned and callers must
        /// check it before iterating.
        /// </summary>
        public List<BrandDetailList2> BrandList = null;
         public BrandProcList()
        {
        }
    }

    public class BrandProcLetter
    {
        /// <summary>
        /// Like BrandList above, BrandListLetter starts null rather than as an empty list.
        /// </summary>
        public List<BrandProcListLetter> BrandListLetter = null;
        public BrandProcLetter()
        {
        }
    }
    /// <summary>
    /// One group of the letter-keyed shape; nothing here keeps Letter, SL and BrandList consistent
    /// with each other, so whoever fills the group must do so.
    /// </summary>
    public class BrandProcListLetter
    {
        public string Letter = string.Empty;
        public int SL = 0;
        public List<BrandDetailList2> BrandList = null;
        public BrandProcListLetter()
        {
        }
    }
    /// <summary>
    /// Uses public fields instead of properties. Strings start empty and numbers start at 0, so an
    /// unfilled record carries empty strings rather than nulls.
    /// </summary>
    public class BrandDetailList2
    {
        public int Sbid = 0;
        public int Flid = 0;
        public string Sbmc = string.Empty;
        public string Img = string.Empty;
        public string Logo = string.Empty;
        public string Content = string.Empty;
        public string Dz = string.Empty;
        public string Phone = string.Empty;
        public string Ip = string.Empty;
        public int Inx = 0;
        public int Bj_tj = 0; //是否热门推荐
        public int BJ_SHOW = 0;//是否显示
        public string YWM = string.Empty;
        public int isLove = 0;
    }
    /// <summary>
    /// Both lists start null, so an instance with no brands or subcategories holds nulls rather
    /// than empty lists.
    /// </summary>
    [Serializable]
    public class WeChatCategoryBrand
    {
        public int categoryId { get; set; }
        public string categoryName { get; set; }
        public string storeName { get; set; }
        public int storeId { get; set; }
        public string image { get; set; }
        public List<WeChatCategoryBrandItem> item { get; set; }
        public List<WeChatLittleCategory> itemCategory { get; set; }
        public WeChatCategoryBrand()
        {
            categoryId = 0;
            categoryName = string.Empty;
            storeName = string.Empty;
            storeId = 0;
            image = string.Empty;
            item = null;
            itemCategory = null;
        }
    }
    [Serializable]
    public class WeChatCategoryBrandItem
    {
        public string companyCode { get; set; }
        public int brandId { get; set; }
        public string brandName { get; set; }
        public string picture { get; set; }
        public string content { get; set; }
        public string logo { get; set; }
        public string address { get; set; }
        public string phone { get; set; }
        public string ip { get; set; }
        public int status { get; set; }
        public int categoryId { get; set; }
        public string categoryName { get; set; }
        public int collectionCount { get; set; }
        public string brandBrief { get; set; }

        public WeChatCategoryBrandItem()
        {
            companyCode = string.Empty;
            brandId = 0;
            brandName = string.Empty;
            picture = string.Empty;
            content = string.Empty;
            logo = string.Empty;
            address = string.Empty;
            phone = string.Empty;
            ip = string.Empty;
            // Unlike the other numbers, status starts at -1 instead of 0, so an item whose status
            // was never set differs from one explicitly set to 0.
            status = -1;
            categoryId = 0;
            categoryName = string.Empty;
            collectionCount = 0;
            brandBrief = string.Empty;
        }
    }
    [Serializable]
    public class WeChatLittleCategory
    {
        public int littltCategoryId { get; set; }
        public int categoryId { get; set; }
        public string littltCategoryName { get; set; }
        public string image { get; set; }
        /// <summary>
        /// Holds ProductDetail entries and stays null until assigned.
        /// </summary>
        public List<ProductDetail> item { get; set; }
        public WeChatLittleCategory()
        {
            littltCategoryId = 0;
            categoryId = 0;
            littltCategoryName = string.Empty;
            image = string.Empty;
            item = null;
        }
    }
}
