using System;

namespace BravaLia.Crm.Echoss
{
    /// <summary>
    /// 亿通 接口参数类
    /// </summary>
    /// <typeparam name="P"></typeparam>
    [Serializable]
    public class EchossApiParam<P>
    {
        /// <summary>
        /// 调用接口的数据格式，建议使用公共参数JSON格式
        /// </summary>
        public string format;
        public string timestamp;
        /// <summary>
        /// Payload typed by P, for example Echoss_GetTokenInfo_P for the GetTokenInfo call.
        /// </summary>
        public P data;
    }
    /// <summary>
    /// 亿通 接口返回类
    /// </summary>
    /// <typeparam name="R"></typeparam>
    [Serializable]
    public class EchossApiResult<R>
    {
        public string resCd;
        public string resMsg;
        /// <summary>
        /// Payload typed by R, for example Echoss_TokenInfo_R for the GetTokenInfo call.
        /// </summary>
        public R result;
    }
    /// <summary>
    /// 亿通 GetTokenInfo 接口参数类
    /// </summary>
    public class Echoss_GetTokenInfo_P
    {
        public string token;
    }

    /// <summary>
    /// 亿通 GetTokenInfo 接口返回类
    /// </summary>
    public class Echoss_TokenInfo_R
    {
        public string merchant;
        public string stamp;
    }
}
