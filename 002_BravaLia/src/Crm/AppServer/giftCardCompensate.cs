namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// One pending gift card purchase joined with its payment and member data.
    /// WeChatGiftCardCompensate fills one instance per select row.
    /// </summary>
    public class giftCardCompensate
    {
        /// <summary>
        /// 二维码
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 付款时间
        /// </summary>
        public int minute { get; set; }
        /// <summary>
        /// 下单单号
        /// </summary>
        public int billId { get; set; }
        /// <summary>
        /// 明细号
        /// </summary>
        public int seq { get; set; }
        /// <summary>
        /// 面值
        /// </summary>
        public double cardMoney { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public int cardQuantity { get; set; }
        /// <summary>
        ///卡片样式
        /// </summary>
        public int cardImgId { get; set; }
        /// <summary>
        /// 礼品卡种类
        /// </summary>
        public int giftGroupId { get; set; }
        /// <summary>
        /// 礼品卡类型
        /// </summary>
        public int cardType { get; set; }
        /// <summary>
        /// 礼品卡总金额
        /// </summary>
        public double amount { get; set; }
        /// <summary>
        /// 实际支付金额
        /// </summary>
        public double payAmount { get; set; }
        /// <summary>
        /// 会员UNION_ID
        /// </summary>
        public string unionId { get; set; }
        /// <summary>
        /// 商家
        /// </summary>
        public int publicId { get; set; }
        /// <summary>
        /// openId
        /// </summary>
        public string openId { get; set; }
        /// <summary>
        /// 赠送金额
        /// </summary>
        public double getGiveMoney { get; set; }
        /// <summary>
        /// Holds a.MZID from the purchase row.
        /// </summary>
        public int faceId { get; set; }
        /// <summary>
        /// 卡面
        /// </summary>
        public string cardimg { get; set; }
        /// <summary>
        /// 卡种类
        /// </summary>
        public int kindId { get; set; }
        /// <summary>
        /// 会员类型
        /// </summary>
        public int vipType { get; set; }
        /// <summary>
        /// 会员卡hyid
        /// </summary>
        public int vipId { get; set; }
        /// <summary>
        /// 粉丝编号
        /// </summary>
        public string fansCode { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string vipNumber { get; set; }
        //卡种名称
        public string mc { get; set; }
        /// <summary>
        /// Encrypted mobile number, decrypted only for the SMS. When empty, no SMS is sent.
        /// </summary>
        public string sjhm { get; set; }
    }
}
