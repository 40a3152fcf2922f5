/*
 * Plain data classes that carry promotion lists and promotion details in the app server's replies.
 * AppNewPromotion holds a list of promotion types, each type holds a list of AppPromotionInfo
 * items, and AppPromotionDetail carries one promotion's text and image together with its titled
 * detail sections. Each constructor sets strings to empty and numbers to 0, but every list starts
 * as null.
 */
using System.Collections.Generic;
using System.Data.Common;
using BravaLia.Pub;
using EVVONEX.Pub;
using Newtonsoft.Json;

namespace BravaLia.Crm.AppServer
{
    //会员特权      
    public class AppPromotionInfo
    {
        public int id { get; set; }                         //活动编号
        public string title { get; set; }                   //活动标题
        public string timeBrief { get; set; }               //活动开始时间
        public string imageUrl { get; set; }                //图片信息
        public int status { get; set; }                     //活动状态 1活动开始 2活动已结束 0还未开始


        public AppPromotionInfo()
        {
            id = 0;
            title = string.Empty;
            timeBrief = string.Empty;
            imageUrl = string.Empty;
            status = 0;
        }
    }
    public class AppNewPromotionType
    {
        public int typeId { get; set; }                         //活动类型
        public string typeName { get; set; }                   //活动类型说明
        public List<AppPromotionInfo> promItems { get; set; }   //活动类型下的活动列表


        public AppNewPromotionType()
        {
            typeId = 0;
            typeName = string.Empty;
            // Left null by the constructor, so the code that fills this type must create the list
            // before adding to it, and readers must allow for null.
            promItems = null;
        }
    }
    public class AppNewPromotion
    {
        public List<AppNewPromotionType> newPromotions { get; set; }   //活动类型集合


        public AppNewPromotion()
        {
            // Null until a caller assigns a list; with no assignment the property holds null
            // rather than an empty list.
            newPromotions = null;
        }
    }

    //会员特权详情
    public class AppPromotionContentDetail
    {
        public string title { get; set; }
        public string detail { get; set; }

        public AppPromotionContentDetail()
        {
            title = string.Empty;
            detail = string.Empty;
        }
    }
    public class AppPromotionDetail
    {
        public string subTile { get; set; }                 //副标题
        public string timeBrief { get; set; }                //活动开始时间
        public string imageUrl { get; set; }                //图片信息
        public int status { get; set; } 
        public List<AppPromotionContentDetail> details { get; set; }           //活动详情内容
        public AppPromotionDetail()
        {
            subTile = string.Empty;
            timeBrief = string.Empty;
            imageUrl = string.Empty;
            status = 0;
            // Null until assigned, like the other lists in this file, so a detail with no sections
            // may hold null instead of an empty list.
            details = null; 
        }
    }
}
