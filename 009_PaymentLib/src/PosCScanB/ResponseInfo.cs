using System;

namespace PaymentLib.PosCScanB
{
    /// <summary>
    /// 必须返回相应报文
    /// </summary>
    public class ResponseInfo
    {
        /// <summary>
        /// 请求时返回报文码
        /// </summary>
        public string errCode;
        /// <summary>
        /// 错误信息
        /// </summary>
        public string errMsg;
        /// <summary>
        /// 消息源 用于终端不可篡改的硬件序列号或者其它包含商户号、终端号、日期共同唯一的信息，终端传送给通道系统的标识。将在后面扫支付接口中说明。
        /// </summary>
		public string msgSrc;
        /// <summary>
        /// 商户号
        /// </summary>
		public string mid;
        /// <summary>
        /// 终端号
        /// </summary>
		public string tid;
        /// <summary>
        /// 账单号
        /// </summary>
		public string billNo;
        /// <summary>
        /// 账单日期
        /// </summary>
		public System.DateTime billDate;
        /// <summary>
        /// 机构商户号
        /// </summary>
		public string instMid;
        /// <summary>
        /// 账单总金额
        /// </summary>
		public string totalAmount;
        /// <summary>
        /// 返回时间戳
        /// </summary>
		public System.DateTime responseTimeStamp;
        /// <summary>
        /// 账单二维码
        /// </summary>
		public string billQRCode;
        /// <summary>
        /// 系统间交易的渠道类型
        /// </summary>
        public string systemId;
        /// <summary>
        /// 二维码唯一流水号
        /// </summary>
        public string qrCodeId;
        /// <summary>
        /// 签名
        /// </summary>
		public string sign;
        /// <summary>
        /// 账单交易状态
        /// </summary>
		public string billStatus;
    }
}
