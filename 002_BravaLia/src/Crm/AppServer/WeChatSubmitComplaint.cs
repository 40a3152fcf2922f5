namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 各业务接口的数据结构接口
    /// </summary>
    public class WeChatSubmitComplaint
    {
        public int typeId { get; set; } //投诉分类ID
        public int storeId { get; set; } //店铺ID
        public string name { get; set; } //会员姓名
        public string content { get; set; } //投诉内容
        public string mobile { get; set; } //联系方式
        public string octime { get; set; }
        public string[] imglist { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatSubmitComplaint()
        {
            typeId = 0; //投诉分类ID
            storeId = 0; //店铺ID
            content = string.Empty; //投诉内容
            name = string.Empty; //会员姓名
            mobile = string.Empty; //联系方式
            octime = string.Empty;
            // imglist starts null, unlike the strings, so check it before reading image entries.
            imglist = null;
        }
    }
}
