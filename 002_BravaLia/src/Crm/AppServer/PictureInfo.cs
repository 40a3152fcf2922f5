namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 小票图片模型
    /// </summary>
    public class PictureInfo
    {
        /// <summary>
        /// 小票项目集合
        /// </summary>
        public string[] data { get; set; }

        /// <summary>
        /// 网络图片存储地址
        /// </summary>
        public string imgurl { get; set; }

        /// <summary>
        /// 会员Id
        /// </summary>
        public string vipid { get; set; }
    }
}
