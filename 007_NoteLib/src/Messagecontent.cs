namespace NoteLib
{
    /// <summary>
    /// Message body fields; type "0" selects SMS and "1" selects voice.
    /// </summary>
    public class Messagecontent
    {
        /// <summary>
        /// 调用接口类型 0表示调用短信接口 1表示调用语音接口
        /// </summary>
        public string type;
        /// <summary>
        /// 发送的短信内容
        /// </summary>
        public string content;
        /// <summary>
        /// infobip专用参数，值为渠道提供的国际手机短信模板id号
        /// </summary>
        public string TemplateParam;
    }
}
