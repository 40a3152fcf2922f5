namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Carries only a public platform id, which defaults to 0.
    /// </summary>
    public class WeChatSendMessageCon
    {
        /// <summary>
        /// 公众平台Id
        /// </summary>
        public int publicId { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatSendMessageCon()
        {
            this.publicId = 0;
        }
    }
    /// <summary>
    /// 发送的Model
    /// </summary>
    public class WeChatSendMessageUrl
    {
        /// <summary>
        /// 链接地址
        /// </summary>
        public string url { get; set; }

        /// <summary>
        /// 小程序加载的AppId
        /// </summary>
        public string MINIAPPID { get; set; }

        /// <summary>
        /// 小程序的页面存放路径
        /// </summary>
        public string MINIPAGEPATH { get; set; }

        /// <summary>
        /// 小程序的首页
        /// </summary>
        public string MINIPROGRAM { get; set; }

        /// <summary>
        /// 微信发送模板Id
        /// </summary>
        public string TEMPLATE_ID { get; set; }

        /// <summary>
        /// 订单Id
        /// </summary>
        public int  ORDERID { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatSendMessageUrl()
        {
            // Every string starts empty and ORDERID starts at 0, so a new instance never holds a
            // null string.
            this.url = string.Empty;
            this.MINIAPPID = string.Empty;
            this.MINIPAGEPATH = string.Empty;
            this.MINIPROGRAM = string.Empty;
            this.TEMPLATE_ID = string.Empty;
            this.ORDERID = 0;
        }
    }

    /// <summary>
    /// 发送基础数据模型
    /// </summary>
    public class postdata
    {
        /// <summary>
        /// 公众平台ID
        /// </summary>
        public int publicid = 0;
    }
}
