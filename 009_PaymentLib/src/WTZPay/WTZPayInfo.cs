using System;

namespace PaymentLib.WTZPay
{
    /// <summary>
    /// 全渠道（无跳转）支付请求信息
    /// </summary>
    public class WTZPayInfo
    {
        /// <summary>商户订单号</summary>
        public string OrderId { get; set; }
        /// <summary>订单发送时间</summary>
        public DateTime TxnTime { get; set; }
        /// <summary>交易金额（分）</summary>
        public string TxnAmt { get; set; }
        /// <summary>签名方法</summary>
        public string SignMethod { get; set; }
        public string TxnType { get; set; }
        public string TxnSubType { get; set; }
        public string BizType { get; set; }
        /// <summary>接入类型 0商户直连</summary>
        public int AccessType { get; set; }
        public string ChannelType { get; set; }
        /// <summary>卡号</summary>
        public string accNo { get; set; }
        /// <summary>手机号</summary>
        public string phoneNo { get; set; }
        /// <summary>短信验证码</summary>
        public string smsCode { get; set; }
    }

    /// <summary>
    /// 全渠道查询信息
    /// </summary>
    public class WTZSchInfo
    {
        /// <summary>
        /// A query names the order by OrderId and TxnTime, as WTZPayInfo does, and carries no
        /// amount, card or phone fields.
        /// </summary>
        public string OrderId { get; set; }
        public DateTime TxnTime { get; set; }
        public string SignMethod { get; set; }
        public string TxnType { get; set; }
        public string TxnSubType { get; set; }
        public string BizType { get; set; }
        public int AccessType { get; set; }
    }
}
