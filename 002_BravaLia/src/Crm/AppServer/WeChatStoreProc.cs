/*
 * Declares request and reply shapes for store, city, floor-navigation and child-company lookups,
 * with constructors as the only code, each setting defaults. Reply types nest lists of item types:
 * WeChatStoreList holds WeChatStoreLists, WeChatCity holds WeChatCitys, and GetStoreFloorList
 * holds FloorBrandItem and FloorImages. Those are marked [Serializable], while WeChatGetStoreList,
 * WeChatGetStoreListDefault, WeChatGetChildComponyCon and WeChatChildCompony are not. List
 * properties start null, strings start empty and numbers start 0, except cityId in the two
 * store-list conditions, which starts at -1.
 */
using System;

using System.Collections.Generic;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// cityId starts at -1 while the cityId of each returned WeChatStoreLists starts at 0, so code
    /// testing for an unset city in this condition has to compare with -1, not 0.
    /// </summary>
    public class WeChatGetStoreList
    {
        public int cityId { get; set; } //城市码
        public double longitude { get; set; } //经度
        public double latitude { get; set; } //纬度

        public WeChatGetStoreList()
        {
            cityId = -1;
            longitude = 0;
            latitude = 0;
        }
    }

    /// <summary>
    /// Takes a store id instead of coordinates; cityId again starts at -1, while mdId starts at 0.
    /// </summary>
    public class WeChatGetStoreListDefault
    {
        public int cityId { get; set; } //城市码
        public int mdId { get; set; } //门店id
        public WeChatGetStoreListDefault()
        {
            cityId = -1;
            mdId = 0;
        }
    }

    [Serializable]
    public class WeChatStoreList
    {
        /// <summary>
        /// Null until assigned: code that adds stores must create the list first, and a reply built
        /// without assigning it carries null rather than an empty list.
        /// </summary>
        public List<WeChatStoreLists> StoreList { get; set; }
        public WeChatStoreList()
        {
            this.StoreList = null;
        }
    }

    [Serializable]
    public class WeChatStoreLists
    {
        public string icon { get; set; }   // 图片
        public string storeName { get; set; }  // 门店短名称
        public string addr { get; set; }  // 地址
        public string telephone { get; set; }  // 电话
        public string time { get; set; }  // 营业时间
        public int storeId { get; set; }  // 门店id
        public double longitude { get; set; } // 经度
        public double latitude { get; set; } // 纬度
        public string title { get; set; } // 门店全称
        public int cityId { get; set; } //城市码
        public string cityName { get; set; } //城市名称
        public int defaultFlag { get; set; } //默认门店

        // 自定义
        public string storeShowName { get; set; }  //展示门店名称
        /// <summary>
        /// Starts at 0, the same value a store at the query point would hold, so 0 alone does not
        /// show whether a distance was filled in.
        /// </summary>
        public double range { get; set; }  //距离

        public WeChatStoreLists()
        {
            this.icon = string.Empty;
            this.storeName = string.Empty;
            this.addr = string.Empty;
            this.telephone = string.Empty;
            this.time = string.Empty;
            this.storeId = 0;
            this.longitude = 0;
            this.latitude = 0;
            this.title = string.Empty;
            this.cityId = 0;
            this.cityName = string.Empty;
            this.defaultFlag = 0;
            this.storeShowName = string.Empty;
            this.range = 0;
        }
    }

    [Serializable]
    public class WeChatStoreDetail
    {
        public string image { get; set; } // 阿里图片ID
        public string storeName { get; set; }//门店短名称
        public string openTime { get; set; }// 营业时间
        public double longitude { get; set; }// 经度
        public double latitude { get; set; }// 纬度
        public string title { get; set; }// 门店全称
        public string content { get; set; }// 门店简介
        public string addr { get; set; }// 地址
        public string telephone { get; set; }// 电话
        public string brief { get; set; }// 区域简介
        public string ways { get; set; }// 乘车路线
        public string storeShowName { get; set; }//展示门店名称

        public WeChatStoreDetail()
        {
            this.image = string.Empty;
            this.storeName = string.Empty;
            this.openTime = string.Empty;
            this.longitude = 0;
            this.latitude = 0;
            this.title = string.Empty;
            this.content = string.Empty;
            this.addr = string.Empty;
            this.telephone = string.Empty;
            this.brief = string.Empty;
            this.ways = string.Empty;
            this.storeShowName = string.Empty;
        }
    }

    [Serializable]
    public class WeChatCity
    {
        /// <summary>
        /// Null until assigned, like StoreList, so an empty city reply carries null unless a list
        /// is created.
        /// </summary>
        public List<WeChatCitys> CityList { get; set; }
        public WeChatCity()
        {
            this.CityList = null;
        }
    }

    [Serializable]
    public class WeChatCitys
    {
        public int cityId { get; set; }
        public string cityName { get; set; }
        public WeChatCitys()
        {
            this.cityId = 0;
            this.cityName = string.Empty;
        }
    }

    //--------------------------------------分区导航-----------------------------------------------

    [Serializable]
    public class GetStoreFloorList
    {
        public int storeId { get; set; } //门店id 
        public int floorId { get; set; } //楼层id
        public string name { get; set; } //楼层名称 
        public string describe { get; set; } //楼层简介
        public string img { get; set; } //楼层缩略图

        /// <summary>
        /// Both lists start null, so a floor built without brands or images carries null rather
        /// than empty lists.
        /// </summary>
        public List<FloorBrandItem> FloorBrandItem { get; set; }
        public List<FloorImages> FloorImageItem { get; set; }

        public GetStoreFloorList()
        {
            this.storeId = 0;
            this.floorId = 0;
            this.name = string.Empty;
            this.describe = string.Empty;
            this.img = string.Empty;
            this.FloorBrandItem = null;
            this.FloorImageItem = null;
        }
    }

    [Serializable]
    public class FloorBrandItem
    {
        /// <summary>
        /// Unlike the other types here, these members are public fields rather than properties, so
        /// code that reflects over properties only will not see them; the constructor repeats the
        /// initializer values.
        /// </summary>
        public int storeId = 0; //当前门店
        public int brandId = 0; //品牌id 
        public string brandName = string.Empty; //品牌名称 
        public string logo = string.Empty; //品牌logo 
        public string companyCode = string.Empty; //公司码 
        public string floorName = string.Empty; //楼层名
        public string floorImg = string.Empty; //品牌楼层缩略图

        public FloorBrandItem()
        {
            this.storeId = 0;
            this.brandId = 0;
            this.brandName = string.Empty;
            this.logo = string.Empty;
            this.companyCode = string.Empty;
            this.floorName = string.Empty;
            this.floorImg = string.Empty;
        }
    }

    [Serializable]
    public class FloorImages
    {
        public int storeId { get; set; }   // 检索条件门店id 
        public int floorId { get; set; }//楼层id
        public int imgId { get; set; }  //图片id
        public int inx { get; set; }  //次序
        public string image { get; set; }  //图片
        public string url { get; set; }  //URL
        public FloorImages()
        {
            this.storeId = 0;
            this.floorId = 0;
            this.imgId = 0;
            this.image = string.Empty;
            this.inx = 0;
            this.url = string.Empty;
        }
    }

    //-----------------------------------------------分区导航------------------------------------------------
    public class WeChatGetChildComponyCon
    {
        public int storeId { get; set; } //门店id
        public int publicId { get; set; } //公众平台id

        public WeChatGetChildComponyCon()
        {
            this.storeId = 0;
            this.publicId = 0;
        }
    }

    /// <summary>
    /// childCode starts empty, so a reply with no child company carries an empty string rather than
    /// null.
    /// </summary>
    public class WeChatChildCompony
    {
        public string childCode { get; set; }
        public WeChatChildCompony()
        {
            this.childCode = string.Empty;
        }
    }

}
