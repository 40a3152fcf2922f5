/*
 * Result of a record query: ALY's Inquire sets Code to "00" on success and fills RequestId,
 * TotalCount and the copied detail list, leaving Message unset.
 */
using System.Collections.Generic;

namespace NoteLib
{
    public class Querymessageout
    {
        public string Code;

        public Smssenddetaildtos SmsSendDetailDTOs { get; set; }

        public string Message;

        public string RequestId;

        public string TotalCount;
    }
    /// <summary>
    /// 详情
    /// </summary>
    public class Smssenddetaildtos
    {
        public List<Smssenddetaildto> SmsSendDetailDTO { get; set; }
    }

    public class Smssenddetaildto
    {
        public string SendDate { get; set; }

        /// <summary>
        /// An int, so the status in the reply JSON must be numeric to deserialize.
        /// </summary>
        public int SendStatus { get; set; }

        public string ReceiveDate { get; set; }

        public string ErrCode { get; set; }

        public string TemplateCode { get; set; }

        public string Content { get; set; }

        public string PhoneNum { get; set; }
    }
}
