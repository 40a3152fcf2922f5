using System;

namespace WeiXinApi
{
    /// <summary>
    /// JSAPI Ticket 服务器端调用 获取JSAPI Ticket 返回的数据
    /// </summary>
    public class Jsapi_ticketInfo
    {
        /// <summary>
        /// ticket 
        /// </summary>
        public string ticket;

        /// <summary>
        /// 过期时间 ,例如7200秒 
        /// </summary>
        public string expires_in;

        /// <summary>
        /// 过期 时间点 
        /// </summary>
        public DateTime expires_at;

        /// <summary>
        /// 错误码
        /// </summary>
        public string errcode;
        
        /// <summary>
        /// 错误信息
        /// </summary>
        public string errmsg;


    }


}
