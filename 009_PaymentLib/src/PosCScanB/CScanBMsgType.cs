namespace PaymentLib.PosCScanB
{
    /// <summary>
    /// 提交消息类型
    /// </summary>
    public class CScanBMsgType
    {
        /// <summary>
        /// 请求二维码
        /// </summary>
        public const string getQRCode = "bills.getQRCode";
        /// <summary>
        /// 刷新二维码
        /// </summary>
        public const string updateQRCode = "bills.updateQRCode";
        /// <summary>
        /// 关闭二维码
        /// </summary>
        public const string closeQRCode = "bills.closeQRCode";
        /// <summary>
        /// 付款查询
        /// </summary>
        public const string query = "bills.query";
        /// <summary>
        /// 退款接口
        /// </summary>
        public const string refund = "bills.refund";
        /// <summary>
        /// 查询二维码信息
        /// </summary>
        public const string queryQRCodeInfo = "bills.queryQRCodeInfo";
        /// <summary>
        /// 扫码支付确认接口(单流程)
        /// </summary>
        public const string secureCancel = "secureCancel";
        /// <summary>
        /// 扫码支付完成通知接口(单流程)
        /// </summary>
        public const string secureComplete = "secureComplete";
    }
    /// <summary>
    /// 机构商户号
    /// </summary>
    public class CScanBInstMid
    {
        /// <summary>
        /// 卡前置默认渠道类型
        /// </summary>
        public const string InstMind = "QRPAYDEFAULT";
    }
    /// <summary>
    /// 钱包选项
    /// </summary>
    public class CScanBWalletOption
    {
        /// <summary>
        /// 单流程
        /// </summary>
        public const string SINGLE = "SINGLE";
    }
}
