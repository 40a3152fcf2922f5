using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 关键词（WX_ASKRESPONDDATA）及其回复：sXmlString 为生成好的微信回复 XML，
    /// 其中收发人和时间仍是 &lt;zy&gt; 标记，由发送方替换。
    /// </summary>
    [Serializable]
    public class WeChat_AskItem
    {
        /// <summary>
        /// All fields are public plain values with non-null defaults, so a newly created item
        /// serializes without null strings.
        /// </summary>
        public int iAskid = 0;                   //关键字id
        public string sAsk = string.Empty;       //关键字
        public int iType = 0;                    //响应类型 2关注回复 3默认回复
        public string sMsgType = string.Empty;   //回复消息类型 text/image/voice/video/music/news
        public string sXmlString = string.Empty; //回复XML
    }
}
