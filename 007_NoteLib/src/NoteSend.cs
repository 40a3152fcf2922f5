/*
 * Carries one outgoing message, and each sender reads its own subset. For example, ALY uses url,
 * Action, phone, type, TemplateParam and SmsUpExtendCode, while TDDX uses the OperID through
 * DesMobile properties and content.
 */
using System;

namespace NoteLib
{
    public class NoteSend
    {
        public string url;
        public string type;
        public string phone;
        public string content;
        public string ExtendCode;
        public string MsgID;
        public string Action;
        public string OutId;
        public string SmsUpExtendCode;
        /// <summary>
        /// ROHEYUNXIN and YUNMAS overwrite this field with a wrapped form, so reusing one object
        /// wraps it again.
        /// </summary>
        public string TemplateParam;
        public string cpcode;
        public string sign;



        public string OperID
        { get; set; }

        public string OperPass
        { get; set; }

        public object SendTime { get; set; }

        public object ValidTime { get; set; }

        public string AppendID { get; set; }

        public string DesMobile { get; set; }

        public string uid;
        public string pwd;
        public string mobile;
        public string srcphone;
        public string msg;
        public string out_msgid;
        public string setTime;
    }
}
