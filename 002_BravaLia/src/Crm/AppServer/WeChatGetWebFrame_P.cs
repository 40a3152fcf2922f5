using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 查询收银首页配置的传入
    /// </summary>
    public class WeChatGetWebFrame_P
    {
        /// <summary>
        /// 编码
        /// </summary>
        public String code { get; set; }
        /// <summary>
        /// 类型：0微首页 4平台首页，5新闻资讯（上返回5、-5两种情况，-5时代表具体没有配置资讯列表则查询时不需要返回该模块），6广告页 7微首页公告  -1查询所有 
        /// </summary>
        public int noteType { get; set; }
        /// <summary>
        /// 仓库ID
        /// </summary>
        public Int32 storeid { get; set; }

        public WeChatGetWebFrame_P()
        {
            code = string.Empty;
            // Defaults to -1, so an unset query asks for every note type. storeid stays 0.
            noteType = -1;
        }
    }
}
