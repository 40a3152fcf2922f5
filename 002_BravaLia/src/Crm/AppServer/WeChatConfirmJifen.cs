namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 给小票二维码生成提供的参数
    /// </summary>
    public class WeChatConfirmJifen
    {
        /// <summary>
        /// 会员vipid
        /// </summary>
        public int vipid { get; set; }

        /// <summary>
        /// 积分记录Jlbh
        /// </summary>
        public int jlbh { get; set; }
    }
}
