/*
 * Data classes passed between the CRM app server and WeChat for menu clicks, custom menu
 * definitions and menu reply messages. The classes hold no logic. Every constructor sets its
 * string members to empty strings so callers can read them without null checks. The exceptions are
 * sub_button and Articles, which start as null and must be created before items are added.
 * Menu_Out and WeChat_ResponseType_NewsItem use public fields and are marked [Serializable], while
 * the other classes use auto-properties.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using EVVONEX.Pub;
using BravaLia.Pub;

namespace BravaLia.Crm.AppServer
{
    #region 微信车友回复
    /// <summary>
    /// Built from a WeChat menu event. sInerCode carries the clicked menu's key, which can be
    /// matched against WeChatMenuDefine.sInerCode.
    /// </summary>
    public class WeChatMenuLog//微信车友回复
    {
        public string sName { get; set; }//车牌

        public string sInerCode { get; set; }//key值

        public string sOpenId { get; set; }//微信id

        public int iPublicId { get; set; }//公众号

        public WeChatMenuLog()
        {
            sName = string.Empty;
            sInerCode = string.Empty;
            sOpenId = string.Empty;
            iPublicId = 0;
        }
    }
    #endregion

    #region 自定义菜单
    /// <summary>
    /// One top-level menu button. sType chooses between key and uri, so only one of sKey or sUrl is
    /// meaningful for a given button.
    /// </summary>
    public class WeChat_MenuContentList//自定义菜单
    {
        public string sName { get; set; }//菜单标题

        public string sType { get; set; }//type二选一:key uri

        public string sKey { get; set; }//Key值

        public string sUrl { get; set; }//权限链接

        /// <summary>
        /// Starts as null rather than an empty list, so a button with no sub-menu has no list;
        /// create the list before adding children.
        /// </summary>
        public List<WeChat_MenuContentListItem> sub_button { get; set; }//子菜单

        public WeChat_MenuContentList()
        {
            sName = string.Empty;
            sType = string.Empty;
            sKey = string.Empty;
            sUrl = string.Empty;
            sub_button = null;
        }
    }

    public class WeChat_MenuContentListItem //自定义菜单
    {
        public string sType { get; set; }//菜单类型

        public string sName { get; set; }//菜单标题

        public string sKey { get; set; }//Key值

        public string sUrl { get; set; }//权限链接

        public WeChat_MenuContentListItem()
        {
            sType = string.Empty;
            sName = string.Empty;
            sKey = string.Empty;
            sUrl = string.Empty;
        }
    }

    /// <summary>
    /// Wraps a list of menu definitions. The constructor always creates EventKey, so it is never
    /// null on a fresh instance.
    /// </summary>
    public class WeChatMenuDefineLsit
    {
        public List<WeChatMenuDefine> EventKey { get; set; }
        public WeChatMenuDefineLsit()
        {
            EventKey = new List<WeChatMenuDefine>();
        }
    }

    public class WeChatMenuDefine//自定义菜单
    {
        public string sDm { get; set; }//编号

        public string sName { get; set; }//名称

        /// <summary>
        /// Holds 0 until it is assigned.
        /// </summary>
        public int iType { get; set; }//自定义菜单类型

        public string sInerCode { get; set; }//自定义菜单关键Key

        public string sAskId { get; set; }//提问类型

        public string sUrl { get; set; }//访问路径

        public string sXmlString { get; set; }//关联单据

        public WeChatMenuDefine()
        {
            sDm = string.Empty;
            sName = string.Empty;
            iType = 0;
            sInerCode = string.Empty;
            sAskId = string.Empty;
            sUrl = string.Empty;
            sXmlString = string.Empty;
        }
    }

    public class WeChatGetMenuItemXml//获取自定义菜单单据
    {
        public string sNbdm { get; set; }//内部编码

        public WeChatGetMenuItemXml()
        {
            sNbdm = string.Empty;
        }
    }

    /// <summary>
    /// Request for menu data. iPublicId is not set in the constructor and relies on the default int
    /// value of 0.
    /// </summary>
    public class WeChatGetMenuFunc//获取自定义菜单
    {
        public string sTime { get; set; }

        public string sSign { get; set; }

        public string sType { get; set; }

        public int iPublicId { get; set; }//公众号

        public WeChatGetMenuFunc()
        {
            sTime = string.Empty;
            sSign = string.Empty;
            sType = string.Empty;
        }
    }

    /// <summary>
    /// Reply content for a menu event. Which members are used depends on sWeChat_MsgType: plain
    /// text uses sText, music uses the sWeChat_/sMusic_ fields, and news uses Articles.
    /// </summary>
    [Serializable]
    public class Menu_Out
    {
        public string sDm = string.Empty;//编码
        public string sWeChat_MsgType = string.Empty;//信息格式
        public string sText = string.Empty;//文本内容
        public string sWeChat_Musicid = string.Empty;//音乐id
        public string sWeChat_Title = string.Empty;//音乐标题
        public string sWeChat_Description = string.Empty;//音乐描述
        public string sMusic_url = string.Empty;//音乐链接
        public int iGzjlbh = 0;//工作记录编号
        /// <summary>
        /// Null by default; a news reply must assign a list before adding items.
        /// </summary>
        public List<WeChat_ResponseType_NewsItem> Articles = null;

        public Menu_Out()
        {

        }
    }

    /// <summary>
    /// One article entry in a news reply; a list of these is placed in Menu_Out.Articles.
    /// </summary>
    [Serializable]
    public class WeChat_ResponseType_NewsItem
    {
        public string sTitle = string.Empty;//标题
        public string sDescription = string.Empty;//描述
        public string sPicUrl = string.Empty;//图片
        public string sUrl = string.Empty;//网站链接
        public WeChat_ResponseType_NewsItem()
        {

        }
    }
    #endregion
}
