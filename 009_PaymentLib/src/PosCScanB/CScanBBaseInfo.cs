using System;

namespace PaymentLib.PosCScanB
{
    /// <summary>
    /// 支付基本信息/三码合一
    /// </summary>
    public class CScanBBaseInfo
    {
        /// <summary>
        /// 签名密钥
        /// </summary>
        private string _appKey;
        /// <summary>
        /// 消息编号 String(32) 商户请求标识，保证唯一性。系统预留通讯43域：消息编号
        /// </summary>
        private string _msgId;
        /// <summary>
        /// 消息源 用于终端不可篡改的硬件序列号或者其它包含商户号、终端号、日期共同唯一的信息，终端传送给通道系统的标识。将在后面扫支付接口中说明。
        /// </summary>
        private string _msgSrc;
        /// <summary>
        /// 接收通知的URL 
        /// </summary>
        private string _notifyUrl;

        /// <summary>
        /// 来源编号，用于生成账单号
        /// </summary>
        private string _msgSrcId;
        /// <summary>
        /// 签名密钥
        /// </summary>
        public string AppKey
        {
            // This key signs every request and verifies every reply and notification, so it must
            // match the gateway's key exactly.
            get { return _appKey; }
            set { _appKey = value; }
        }
        /// <summary>
        /// 消息编号 String(32) 商户请求标识，保证唯一性。系统预留通讯43域：消息编号
        /// </summary>
        public string MsgID
        {
            // CScanBPay does not send this value.
            get { return _msgId; }
            set { _msgId = value; }
        }
        /// <summary>
        /// 消息源 用于终端不可篡改的硬件序列号或者其它包含商户号、终端号、日期共同唯一的信息，终端传送给通道系统的标识。将在后面扫支付接口中说明。
        /// </summary>
        public string MsgSrc
        {
            // Sent as "msgSrc" in every request that CScanBPay builds.
            get { return _msgSrc; }
            set { _msgSrc = value; }
        }
        /// <summary>
        /// 来源编号，用于生成账单号
        /// </summary>
        public string MsgSrcId
        {
            // CScanBUtil.CreateBillNo builds a bill number from this; a refund sends the order's own.
            get { return _msgSrcId; }
            set { _msgSrcId = value; }
        }
        /// <summary>
        /// 接收通知的URL 
        /// </summary>
        public string NotifyUrl
        {
            // The gateway's notifications come to this address; CScanBPay posts no request here.
            get { return _notifyUrl; }
            set { _notifyUrl = value; }
        }
        /// <summary>
        /// 接收通知的页面HTTP
        /// </summary>
        private string _returnUrl;
        /// <summary>
        /// 接收通知的页面HTTP
        /// </summary>
        public string ReturnUrl
        {
            get { return _returnUrl; }
            set { _returnUrl = value; }
        }
        /// <summary>
        /// 请求中金二维码
        /// </summary>
        private string _qrURL;
        /// <summary>
        /// 请求中金二维码
        /// </summary>
        public string QRUrl
        {
            // CScanBPay posts its requests here, all but the query (PayInfoQueryAddr).
            get { return _qrURL; }
            set { _qrURL = value; }
        }

        /// <summary>
        /// 付款信息查询
        /// </summary>
        private string _payInfoQueryAddr;
        /// <summary>
        /// 付款信息查询
        /// </summary>
        public string PayInfoQueryAddr
        {
            get { return _payInfoQueryAddr; }
            set { _payInfoQueryAddr = value; }
        }
    }
}
