/*
 * Holds the paging and filter values for an SMS record query; ALY's Inquire sends each field as a
 * request parameter, with the two longs as decimal text.
 */
using System;

namespace NoteLib
{
    /// <summary>
    /// 短信查询
    /// </summary>
    public class Querymessage
    {
        public string url;

        public long CurrentPage;

        public long PageSize;

        /// <summary>
        /// 接收短信的手机号码。
        /// </summary>
        public string phone;

        /// <summary>
        /// 短信发送日期，支持查询最近30天的记录，格式为yyyyMMdd，例如20181225。
        /// </summary>
        public string SendDate;

        public string Action;

        public string BizId;

    }


}
