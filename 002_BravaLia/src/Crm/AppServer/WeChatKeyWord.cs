/*
 * Declares two plain data holders for keyword replies. WeChatKeyWordData carries a record's text
 * fields and a numeric iPublicId, with every string starting empty rather than null.
 * WeChat_AskItem_Resp, marked Serializable, pairs a keyword id and its text with a reply type,
 * using public fields with inline defaults.
 */
using System;
using System.Data.Common;
using EVVONEX.Pub;
using BravaLia.Pub;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 获取关键词响应数据库记录
    /// </summary>
    public class WeChatKeyWordData
    {
        public string sAsk { get; set; }

        public string sAskId { get; set; }

        public string sContent { get; set; }

        public string sOpenId { get; set; }

        public int iPublicId { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatKeyWordData() {
            sAsk = string.Empty;
            sAskId = string.Empty;
            sContent = string.Empty;
            sOpenId = string.Empty;
            iPublicId = 0;
        }
    }
    /// <summary>
    /// Serializable lets .NET serializers that check this attribute handle the public fields
    /// directly.
    /// </summary>
    [Serializable]
    public class WeChat_AskItem_Resp
    {

        /// <summary>
        /// 关键字id
        /// </summary>
        public int iAskid = 0;

        /// <summary>
        /// 关键字
        /// </summary>
        public string sAsk = string.Empty;

        /// <summary>
        /// 响应类型 0：普通响应 多个类型时 随机响应；1：专属响应 类型为webchat
        /// </summary>
        public int iType = 0;

    }
}
