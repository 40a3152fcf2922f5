namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Request carrying only the public platform id; publicid stays 0 until the caller sets it.
    /// </summary>
    public class GetSendTemplateMessageParam
    {
        /// <summary>
        /// 公众平台的PublicId
        /// </summary>
        public int publicid { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public GetSendTemplateMessageParam()
        {
            this.publicid = 0;
        }
    }

    public class UpdateSendTemplateMessageParam
    {
        /// <summary>
        /// 发送任务表的主键Id
        /// </summary>
        public int billId { get; set; }

        /// <summary>
        /// 模板消息发送状态值
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public UpdateSendTemplateMessageParam()
        {
            this.billId = 0;
            // Defaults to -1, not 0, so a caller that never sets status sends -1 rather than a
            // zero status.
            this.status = -1;
        }
    }

    /// <summary>
    /// 获取发送内容参数类
    /// </summary>
    public class getSendPram
    {
        /// <summary>
        /// 公众平台ID
        /// </summary>
        public int publicId = 0;
        /// <summary>
        /// 订单ID
        /// </summary>
        public int orderId=0;
    }
}
