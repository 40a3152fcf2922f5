/*
 * Serializable data shapes for a home-page layout: a frame entry that can nest child frames of its
 * own type, forming a tree, and can carry a list of ad slides or of news items. No constructor
 * sets defaults, so every string and list stays null until a caller assigns it. Nothing in the
 * code ties a list to a noteType value.
 */
using System;
using System.Collections.Generic;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Marking this class serializable only works for runtime serialization if every type it holds
    /// is serializable too, which is why both element classes below carry the same attribute.
    /// </summary>
    [Serializable]
    public class WebFrameInfo
    {
        /// <summary>
        /// 编码
        /// </summary>
        public String code { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public String name { get; set; }
        /// <summary>
        /// 英文名
        /// </summary>
        public String ename { get; set; }
        /// <summary>
        /// 4平台首页，0微首页 6广告
        /// </summary>
        public int noteType { get; set; }
        /// <summary>
        /// 链接
        /// </summary>
        public String url { get; set; }
        /// <summary>
        /// 广告幻灯片数量
        /// </summary>
        public int rowCounts { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public int status { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int inx { get; set; }
        /// <summary>
        /// 广告数据（幻灯图），当noteType为6时，该字段有效
        /// </summary>
        public List<WebFrame_AdInfo> adList { get; set; }
        /// <summary>
        /// 资讯模块数据（新闻，活动）当noteType为5，7（微首页要显示），该字段有效
        /// </summary>
        public List<WebFrame_ZxInfo> infoList { get; set; }
        /// <summary>
        /// 首页菜单导航，当noteType为0或4时，该字段有效
        /// </summary>
        public List<WebFrameInfo> childNodes { get; set; }
    }

    /// <summary>
    /// One slide in an ad list, with its image size kept as separate integer height and width.
    /// </summary>
    [Serializable]
    public class WebFrame_AdInfo
    {
        public int id { get; set; }
        public String name { get; set; }
        public String title { get; set; }
        public String url { get; set; }
        public String imgurl { get; set; }
        public String color { get; set; }
        public int imgHeight { get; set; }
        public int imgWidth { get; set; }
        public String content { get; set; }
        /// <summary>
        /// kssj and jssj are plain strings, so no date parsing or range check happens here.
        /// </summary>
        public String kssj { get; set; }
        public String jssj { get; set; }
    }

    [Serializable]
    public class WebFrame_ZxInfo
    {
        public int id { get; set; }
        public String title { get; set; }
        public String content { get; set; }
        /// <summary>
        /// Begin and end times are strings, not DateTime, so the filling code decides their format.
        /// </summary>
        public String beginTime { get; set; }
        public String endTime { get; set; }
    }
}
