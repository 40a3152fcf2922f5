namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 模板消息发送封装类
    /// </summary>
    public class GetSendTemplateMessageInfo
    {
        /// <summary>
        /// 发送任务中的主键Id
        /// </summary>
        public int billId { get; set; }

        /// <summary>
        /// -1：无效
        /// 1.销售消息
        /// 2.优惠券消息
        /// 3.状态消息
        /// 4.验证码
        /// 5.储值
        /// 6.积分
        /// 7.账户变动通知(余额、积分)
        /// 8.积分清零通知
        /// </summary>
        public int templateType { get; set; }

        /// <summary>
        /// 发送人
        /// </summary>
        public string openId { get; set; }

        /// <summary>
        /// 模板顶部信息 
        /// </summary>
        public string firstdata { get; set; }

        /// <summary>
        /// 模板底部信息 
        /// </summary>
        public string remarkdata { get; set; }

        /// <summary>
        /// 关键字信息1
        /// </summary>
        public string keydata1 { get; set; }

        /// <summary>
        /// 关键字信息2
        /// </summary>
        public string keydata2 { get; set; }

        /// <summary>
        /// 关键字信息3
        /// </summary>
        public string keydata3 { get; set; }

        /// <summary>
        /// 关键字信息4
        /// </summary>
        public string keydata4 { get; set; }

        /// <summary>
        /// 关键字信息5
        /// </summary>
        public string keydata5 { get; set; }

        /// <summary>
        /// 关键字信息6
        /// </summary>
        public string keydata6 { get; set; }

        /// <summary>
        /// url参数
        /// </summary>
        public string url { get; set; }

        /// <summary>
        /// 模板Id
        /// </summary>
        public string templateId { get; set; }

        /// <summary>
        /// 小程序加载的AppId
        /// </summary>
        public string miniAppId { get; set; }

        /// <summary>
        /// 小程序的页面存放路径
        /// </summary>
        public string miniPagePath { get; set; }

        /// <summary>
        /// 小程序的Key
        /// </summary>
        public string miniProgram { get; set; }

        /// <summary>
        /// 消息推送校验
        /// </summary>
        public string formId { get; set; }
    }
}
