using System;

namespace PrileDor
{
    /// <summary>
    /// One logged request and response. executeTime is in seconds as a double, e.g. 0.25 for 250
    /// ms. Nothing in this class limits how long the content strings can be.
    /// </summary>
    internal class InterceptorRequestModel
    {
        /// <summary>
        /// 请求ID
        /// </summary>
        public string requestId { get; set; }
        /// <summary>
        /// 请求内容
        /// </summary>
        public string requestContent { get; set; }
        /// <summary>
        /// 响应结果
        /// </summary>
        public string responseContent { get; set; }
        /// <summary>
        /// 请求时间（秒）
        /// </summary>
        public Double executeTime { get; set; }
        /// <summary>
        /// 请求地址
        /// </summary>
        public string urlString { get; set; }
        ///<summary>
        ///响应状态
        ///</summary>
        public int httpstatus { get; set; }
        /// <summary>
        /// 请求时间
        /// </summary>
        public DateTime logTime { get; set; }
        /// <summary>
        /// 请求IP
        /// </summary>
        public string clientIp { get; set; }
        /// <summary>
        /// 请求主机(处理当前请求的主机名)
        /// </summary>
        public string hostName { get; set; }
        /// <summary>
        /// 服务器相关信息
        /// </summary>
        public ServerInfo serverInfo { get; set; }
    }
}
