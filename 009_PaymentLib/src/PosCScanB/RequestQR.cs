using System;

namespace PaymentLib.PosCScanB
{
    /// <summary>
    /// 请求中金二维码信息
    /// </summary>
    public class RequestQR
    {
        /// <summary>
        /// 请求时间戳 String(35) 格式为yyyy-MM-dd HH:mm:ss，为系统当前时间（时区：北京时间GMT+8）。
        /// </summary>
        private DateTime _requestTimeStamp;
        /// <summary>
        /// 商户号 String(15) 商户申请时提供,长度固定15位,不足左补0
        /// </summary>
        private string _mid;
        /// <summary>
        /// 终端号 String(8) 长度固定8位，不足左补0（8个0） 已签约的终端填写自己签约是提供的号码，未签约的终端填写CRC32校验码
        /// </summary>
        private string _tid;

        /// <summary>
        /// 机构商户号
        /// </summary>
        private string _instMid;
        /// <summary>
        /// 请求参数签名值 String(32) 见“5.签名算法”。
        /// </summary>
        private string _sign;
        /// <summary>
        /// 请求系统号 String(32) 格式：yyMMdd+16位流水，流水可以为任意数字，只需保证格式正确，全局唯一性。
        /// </summary>
        private string _systemId;
        /// <summary>
        /// 二维码唯一流水号 String(50) 格式：yyMMdd+16位流水，流水可以为任意数字，只需保证格式正确，全局唯一性；
        /// </summary>
        private string _qrCodeId;
        /// <summary>
        /// 账单号 String(16) 商户订单号，商户系统中对于账单请求的唯一标识，由商户生成，长度16位，不足左补0，只允许数字。商户需要保证账单号的唯一性
        /// </summary>
        private string _billNo;
        /// <summary>
        /// 账单日期 String(10) 格式yyyy-MM-dd
        /// </summary>
        private DateTime _billDate;

        /// <summary>
        /// 账单描述 String(64) 商品描述，用于标识交易的详细信息，如超市购物、虚拟充值、加油等，如果填写，根据以下规则处理：
        ///如果为空或全是空格，则取默认值“商户交易”，禁止为空格；
        ///不允许出现乱码。
        /// </summary>
        public string billDesc;
        /// <summary>
        /// 二维码过期时间 String(19) 格式：yyyy-MM-dd HH:mm:ss，时区GMT+8；
        ///缺省过期时间为10 分钟；
        ///商户二维码过期时间最小60 秒，最大60 分钟；如果小于60 秒则按最小限制处理，如果大于60 分钟则按最大限制处理。
        /// </summary>
        public DateTime expireTime;
        /// <summary>
        /// 总金额 String(12) 账单的总金额，账单，单位为分，右对齐，不足左补0。
        /// </summary>
        private string _totalAmount;
        /// <summary>
        /// 请求时间戳 String(35) 格式为yyyy-MM-dd HH:mm:ss，为系统当前时间（时区：北京时间GMT+8）。
        /// </summary>
        public System.DateTime RequestTimeStamp
        {
            // RequsetQR stamps its own DateTime.Now, so this value is not sent.
            get { return _requestTimeStamp; }
            set { _requestTimeStamp = value; }
        }
        /// <summary>
        /// 商户号 String(15) 商户申请时提供,长度固定15位,不足左补0
        /// </summary>
        public string Mid
        {
            // Sent unchanged as "mid". Padding to 15 characters is left to the caller.
            get { return _mid; }
            set { _mid = value; }
        }
        /// <summary>
        /// 终端号 String(8) 长度固定8位，不足左补0（8个0） 已签约的终端填写自己签约是提供的号码，未签约的终端填写CRC32校验码
        /// </summary>
        public string Tid
        {
            // Sent unchanged as "tid". Padding to 8 characters is left to the caller.
            get { return _tid; }
            set { _tid = value; }
        }
        /// <summary>
        /// 机构商户号
        /// </summary>
        public string InstMid
        {
            // CScanBInstMid.InstMind supplies the default value "QRPAYDEFAULT".
            get { return _instMid; }
            set { _instMid = value; }
        }
        /// <summary>
        /// 请求参数签名值 String(32) 见“5.签名算法”。
        /// </summary>
        public string Sign
        {
            // RequsetQR computes the signature itself and does not read this property.
            get { return _sign; }
            set { _sign = value; }
        }
        /// <summary>
        /// 请求系统号 String(32) 格式：yyMMdd+16位流水，流水可以为任意数字，只需保证格式正确，全局唯一性。
        /// </summary>
        public string SystemId
        {
            // RequsetQR does not send this value.
            get { return _systemId; }
            set { _systemId = value; }
        }
        /// <summary>
        /// 二维码唯一流水号 String(50) 格式：yyMMdd+16位流水，流水可以为任意数字，只需保证格式正确，全局唯一性；
        /// </summary>
        public string QrCodeId
        {
            // RequsetQR does not send this value; a code id is only sent when refreshing or
            // closing.
            get { return _qrCodeId; }
            set { _qrCodeId = value; }
        }
        /// <summary>
        /// 账单号 String(16) 商户订单号，商户系统中对于账单请求的唯一标识，由商户生成，长度16位，不足左补0，只允许数字。商户需要保证账单号的唯一性
        /// </summary>
        public string BillNo
        {
            // Sent unchanged. It must be a 16-digit, zero-padded number unique to the merchant.
            get { return _billNo; }
            set { _billNo = value; }
        }
        /// <summary>
        /// 账单日期 String(10) 格式yyyy-MM-dd
        /// </summary>
        public System.DateTime BillDate
        {
            // Only the date part is sent, formatted as yyyy-MM-dd; the time of day is dropped.
            get { return _billDate; }
            set { _billDate = value; }
        }
        /// <summary>
        /// 总金额 String(12) 账单的总金额，账单，单位为分，右对齐，不足左补0。
        /// </summary>
        public string TotalAmount
        {
            // Amount in fen as a string. For example, 12.50 yuan is "1250".
            get { return _totalAmount; }
            set { _totalAmount = value; }
        }
        /// <summary>
        /// 钱包选项 String(30) 1. 默认情况不需要填写，扫码时展示所有钱包信息,2. 可以填写多笔钱包option信息（同一种wallet的option内容不能重复），如果填写为SINGLE单流程模式。从上传的钱包选项中进行选取，返回结果。
        /// </summary>
        private string _walletOption;
        /// <summary>
        /// 钱包选项 String(30) 1. 默认情况不需要填写，扫码时展示所有钱包信息,2. 可以填写多笔钱包option信息（同一种wallet的option内容不能重复），如果填写为SINGLE单流程模式。从上传的钱包选项中进行选取，返回结果。
        /// </summary>
        public string WalletOption
        {
            // CScanBWalletOption.SINGLE supplies "SINGLE" for single-flow mode.
            get { return _walletOption; }
            set { _walletOption = value; }
        }
    }
    /// <summary>
    /// 刷新中金二维码信息
    /// </summary>
    public class ReflashQR
    {
        /// <summary>
        /// 请求时间戳 String(35) 格式为yyyy-MM-dd HH:mm:ss，为系统当前时间（时区：北京时间GMT+8）。
        /// </summary>
        private DateTime _requestTimeStamp;
        /// <summary>
        /// 商户号 String(15) 商户申请时提供,长度固定15位,不足左补0
        /// </summary>
        private string _mid;
        /// <summary>
        /// 终端号 String(8) 长度固定8位，不足左补0（8个0） 已签约的终端填写自己签约是提供的号码，未签约的终端填写CRC32校验码
        /// </summary>
        private string _tid;
        /// <summary>
        /// 机构商户号
        /// </summary>
        private string _instMid;
        /// <summary>
        /// 请求参数签名值 String(32) 见“5.签名算法”。
        /// </summary>
        private string _sign;
        /// <summary>
        /// 请求系统号 String(32) 格式：yyMMdd+16位流水，流水可以为任意数字，只需保证格式正确，全局唯一性。
        /// </summary>
        private string _systemId;
        /// <summary>
        /// 二维码唯一流水号 String(50) 格式：yyMMdd+16位流水，流水可以为任意数字，只需保证格式正确，全局唯一性；
        /// </summary>
        private string _qrCodeId;
        /// <summary>
        /// 账单号 String(16) 商户订单号，商户系统中对于账单请求的唯一标识，由商户生成，长度16位，不足左补0，只允许数字。商户需要保证账单号的唯一性 
        /// </summary>
        private string _billNo;
        /// <summary>
        /// 账单日期 String(10) 格式yyyy-MM-dd
        /// </summary>
        private DateTime _billDate;
        /// <summary>
        /// 总金额 String(12) 账单的总金额，账单，单位为分，右对齐，不足左补0。
        /// </summary>
        private string _totalAmount;
        /// <summary>
        /// 钱包选项 String(30) 1. 默认情况不需要填写，展示所有钱包信息,2. 可以填写多笔钱包option信息（同一种wallet的option内容不能重复），如果填写为SINGLE，那么则只有该option不能被屏蔽。
        /// </summary>
        public string walletOption;
        /// <summary>
        /// 请求时间戳 String(35) 格式为yyyy-MM-dd HH:mm:ss，为系统当前时间（时区：北京时间GMT+8）。
        /// </summary>
        public System.DateTime RequestTimeStamp
        {
            // ReflashQR stamps its own request time, so this value is not sent.
            get { return _requestTimeStamp; }
            set { _requestTimeStamp = value; }
        }
        /// <summary>
        /// 商户号 String(15) 商户申请时提供,长度固定15位,不足左补0
        /// </summary>
        public string Mid
        {
            get { return _mid; }
            set { _mid = value; }
        }
        /// <summary>
        /// 终端号 String(8) 长度固定8位，不足左补0（8个0） 已签约的终端填写自己签约是提供的号码，未签约的终端填写CRC32校验码
        /// </summary>
        public string Tid
        {
            get { return _tid; }
            set { _tid = value; }
        }
        /// <summary>
        /// 机构商户号
        /// </summary>
        public string InstMid
        {
            get { return _instMid; }
            set { _instMid = value; }
        }
        /// <summary>
        /// 请求参数签名值 String(32) 见“5.签名算法”。
        /// </summary>
        public string Sign
        {
            get { return _sign; }
            set { _sign = value; }
        }
        /// <summary>
        /// 请求系统号 String(32) 格式：yyMMdd+16位流水，流水可以为任意数字，只需保证格式正确，全局唯一性。
        /// </summary>
        public string SystemId
        {
            get { return _systemId; }
            set { _systemId = value; }
        }
        /// <summary>
        /// 二维码唯一流水号 String(50) 格式：yyMMdd+16位流水，流水可以为任意数字，只需保证格式正确，全局唯一性；
        /// </summary>
        public string QrCodeId
        {
            // Sent under the key "QrCodeId" and covered by the signature.
            get { return _qrCodeId; }
            set { _qrCodeId = value; }
        }
        /// <summary>
        /// 账单号 String(16) 商户订单号，商户系统中对于账单请求的唯一标识，由商户生成，长度16位，不足左补0，只允许数字。商户需要保证账单号的唯一性 
        /// </summary>
        public string BillNo
        {
            get { return _billNo; }
            set { _billNo = value; }
        }
        /// <summary>
        /// 账单日期 String(10) 格式yyyy-MM-dd
        /// </summary>
        public System.DateTime BillDate
        {
            // Only the date part is sent, as yyyy-MM-dd.
            get { return _billDate; }
            set { _billDate = value; }
        }
        /// <summary>
        /// 总金额 String(12) 账单的总金额，账单，单位为分，右对齐，不足左补0。
        /// </summary>
        public string TotalAmount
        {
            // Amount in fen as a string, passed unchanged.
            get { return _totalAmount; }
            set { _totalAmount = value; }
        }
    }
    /// <summary>
    /// 单流程扫码支付
    /// </summary>
    public class QRPay
    {
        /// <summary>
        /// 请求时间戳 String(35) 格式为yyyy-MM-dd HH:mm:ss，为系统当前时间（时区：北京时间GMT+8）。
        /// </summary>
        private DateTime _requestTimeStamp;
        /// <summary>
        /// 商户号 String(15) 商户申请时提供,长度固定15位,不足左补0
        /// </summary>
        private string _mid;
        /// <summary>
        /// 终端号 String(8) 长度固定8位，不足左补0（8个0） 已签约的终端填写自己签约是提供的号码，未签约的终端填写CRC32校验码
        /// </summary>
        private string _tid;
        /// <summary>
        /// 请求方保留字段
        /// </summary>
        private string _srcReserve;
        /// <summary>
        /// 请求方保留字段
        /// </summary>
        public string SrcReserve
        {
            get { return _srcReserve; }
            set { _srcReserve = value; }
        }
        /// <summary>
        /// 请求参数签名值 String(32) 见“5.签名算法”。
        /// </summary>
        private string _sign;
        /// <summary>
        /// 请求系统号 String(32) 格式：yyMMdd+16位流水，流水可以为任意数字，只需保证格式正确，全局唯一性。
        /// </summary>
        private string _systemId;
        /// <summary>
        /// 二维码唯一流水号 String(50) 格式：yyMMdd+16位流水，流水可以为任意数字，只需保证格式正确，全局唯一性；
        /// </summary>
        private string _qrCodeId;
        /// <summary>
        /// 会员ID 当扫码方式为付款码支付时必填
        /// </summary>
        private string _memberId;
        /// <summary>
        /// 柜台号 商户柜台号。
        /// </summary>
        private string _counterNo;
        /// <summary>
        /// 请求时间戳 String(35) 格式为yyyy-MM-dd HH:mm:ss，为系统当前时间（时区：北京时间GMT+8）。
        /// </summary>
        public System.DateTime RequestTimeStamp
        {
            get { return _requestTimeStamp; }
            set { _requestTimeStamp = value; }
        }
        /// <summary>
        /// 商户号 String(15) 商户申请时提供,长度固定15位,不足左补0
        /// </summary>
        public string Mid
        {
            get { return _mid; }
            set { _mid = value; }
        }
        /// <summary>
        /// 终端号 String(8) 长度固定8位，不足左补0（8个0） 已签约的终端填写自己签约是提供的号码，未签约的终端填写CRC32校验码
        /// </summary>
        public string Tid
        {
            get { return _tid; }
            set { _tid = value; }
        }
        /// <summary>
        /// 会员ID 当扫码方式为付款码支付时必填
        /// </summary>
        public string MemberId
        {
            // Required when the scan mode is payment-code payment.
            get { return _memberId; }
            set { _memberId = value; }
        }
        /// <summary>
        /// 请求参数签名值 String(32) 见“5.签名算法”。
        /// </summary>
        public string Sign
        {
            get { return _sign; }
            set { _sign = value; }
        }
        /// <summary>
        /// 请求系统号 String(32) 格式：yyMMdd+16位流水，流水可以为任意数字，只需保证格式正确，全局唯一性。
        /// </summary>
        public string SystemId
        {
            get { return _systemId; }
            set { _systemId = value; }
        }
        /// <summary>
        /// 二维码唯一流水号 String(50) 格式：yyMMdd+16位流水，流水可以为任意数字，只需保证格式正确，全局唯一性；
        /// </summary>
        public string QrCodeId
        {
            get { return _qrCodeId; }
            set { _qrCodeId = value; }
        }
        /// <summary>
        /// 柜台号 商户柜台号。
        /// </summary>
        public string CounterNo
        {
            get { return _counterNo; }
            set { _counterNo = value; }
        }
    }
    /// <summary>
    /// 查询账单交易状态
    /// </summary>
    public class QRSch
    {
        /// <summary>
        /// 请求时间戳 String(35) 格式为yyyy-MM-dd HH:mm:ss，为系统当前时间（时区：北京时间GMT+8）。
        /// </summary>
        private DateTime _requestTimeStamp;
        /// <summary>
        /// 商户号 String(15) 商户申请时提供,长度固定15位,不足左补0
        /// </summary>
        private string _mid;
        /// <summary>
        /// 终端号 String(8) 长度固定8位，不足左补0（8个0） 已签约的终端填写自己签约是提供的号码，未签约的终端填写CRC32校验码
        /// </summary>
        private string _tid;
        /// <summary>
        /// 机构商户号
        /// </summary>
        private string _instMid;
        /// <summary>
        /// 请求参数签名值 String(32) 见“5.签名算法”。
        /// </summary>
        private string _sign;
        /// <summary>
        /// 账单号 String(16) 商户订单号，商户系统中对于账单请求的唯一标识，由商户生成，长度16位，不足左补0，只允许数字。商户需要保证账单号的唯一性
        /// </summary>
        private string _billNo;
        /// <summary>
        /// 账单日期 String(10) 格式yyyy-MM-dd
        /// </summary>
        private DateTime _billDate;
        /// <summary>
        /// 请求时间戳 String(35) 格式为yyyy-MM-dd HH:mm:ss，为系统当前时间（时区：北京时间GMT+8）。
        /// </summary>
        public System.DateTime RequestTimeStamp
        {
            // SchQR stamps its own request time, so this value is not sent.
            get { return _requestTimeStamp; }
            set { _requestTimeStamp = value; }
        }
        /// <summary>
        /// 商户号 String(15) 商户申请时提供,长度固定15位,不足左补0
        /// </summary>
        public string Mid
        {
            get { return _mid; }
            set { _mid = value; }
        }
        /// <summary>
        /// 终端号 String(8) 长度固定8位，不足左补0（8个0） 已签约的终端填写自己签约是提供的号码，未签约的终端填写CRC32校验码
        /// </summary>
        public string Tid
        {
            get { return _tid; }
            set { _tid = value; }
        }
        /// <summary>
        /// 机构商户号
        /// </summary>
        public string InstMid
        {
            get { return _instMid; }
            set { _instMid = value; }
        }
        /// <summary>
        /// 请求参数签名值 String(32) 见“5.签名算法”。
        /// </summary>
        public string Sign
        {
            get { return _sign; }
            set { _sign = value; }
        }
        /// <summary>
        /// 账单号 String(16) 商户订单号，商户系统中对于账单请求的唯一标识，由商户生成，长度16位，不足左补0，只允许数字。商户需要保证账单号的唯一性 
        /// </summary>
        public string BillNo
        {
            // Together with BillDate, this identifies the bill whose status is queried.
            get { return _billNo; }
            set { _billNo = value; }
        }
        /// <summary>
        /// 账单日期 String(10) 格式yyyy-MM-dd
        /// </summary>
        public System.DateTime BillDate
        {
            // Only the date part is sent, as yyyy-MM-dd.
            get { return _billDate; }
            set { _billDate = value; }
        }
    }
    /// <summary>
    /// 关闭二维码
    /// </summary>
    public class QRClose
    {
        /// <summary>
        /// 请求时间戳 String(35) 格式为yyyy-MM-dd HH:mm:ss，为系统当前时间（时区：北京时间GMT+8）。
        /// </summary>
        private DateTime _requestTimeStamp;
        /// <summary>
        /// 商户号 String(15) 商户申请时提供,长度固定15位,不足左补0
        /// </summary>
        private string _mid;
        /// <summary>
        /// 终端号 String(8) 长度固定8位，不足左补0（8个0） 已签约的终端填写自己签约是提供的号码，未签约的终端填写CRC32校验码
        /// </summary>
        private string _tid;
        /// <summary>
        /// 机构商户号
        /// </summary>
        private string _instMid;
        /// <summary>
        /// 请求时间戳 String(35) 格式为yyyy-MM-dd HH:mm:ss，为系统当前时间（时区：北京时间GMT+8）。
        /// </summary>
        public System.DateTime RequestTimeStamp
        {
            // CloseQR stamps its own request time, and it reads the public qrCodeId field but not
            // sign.
            get { return _requestTimeStamp; }
            set { _requestTimeStamp = value; }
        }
        /// <summary>
        /// 商户号 String(15) 商户申请时提供,长度固定15位,不足左补0
        /// </summary>
        public string Mid
        {
            get { return _mid; }
            set { _mid = value; }
        }
        /// <summary>
        /// 终端号 String(8) 长度固定8位，不足左补0（8个0） 已签约的终端填写自己签约是提供的号码，未签约的终端填写CRC32校验码
        /// </summary>
        public string Tid
        {
            get { return _tid; }
            set { _tid = value; }
        }
        /// <summary>
        /// 机构商户号
        /// </summary>
        public string InstMid
        {
            get { return _instMid; }
            set { _instMid = value; }
        }
        /// <summary>
		/// 二维码唯一流水号 String(50)
		/// </summary>
		public string qrCodeId;
		/// <summary>
        /// 请求参数签名值 String(32) 见“5.签名算法”。
        /// </summary>
        public string sign;
    }
    /// <summary>
    /// 退货
    /// </summary>
    public class QRRefund
    {
        /// <summary>
        /// 请求时间戳 String(35) 格式为yyyy-MM-dd HH:mm:ss，为系统当前时间（时区：北京时间GMT+8）。
        /// </summary>
        private DateTime _requestTimeStamp;
        /// <summary>
        /// 商户号 String(15) 商户申请时提供,长度固定15位,不足左补0
        /// </summary>
        private string _mid;
        /// <summary>
        /// 终端号 String(8) 长度固定8位，不足左补0（8个0） 已签约的终端填写自己签约是提供的号码，未签约的终端填写CRC32校验码
        /// </summary>
        private string _tid;
        /// <summary>
        /// 机构商户号
        /// </summary>
        private string _instMid;
        /// <summary>
        /// 请求参数签名值 String(32) 见“5.签名算法”。
        /// </summary>
        private string _sign;
        /// <summary>
        /// 账单号 String(16) 商户订单号，商户系统中对于账单请求的唯一标识，由商户生成，长度16位，不足左补0，只允许数字。商户需要保证账单号的唯一性 
        /// </summary>
        private string _billNo;
        /// <summary>
        /// 账单日期 String(10) 格式yyyy-MM-dd
        /// </summary>
        private DateTime _billDate;
        /// <summary>
        /// 退款金额
        /// </summary>
        private string _refundAmount;
        /// <summary>
        /// 请求时间戳 String(35) 格式为yyyy-MM-dd HH:mm:ss，为系统当前时间（时区：北京时间GMT+8）。
        /// </summary>
        public System.DateTime RequestTimeStamp
        {
            get { return _requestTimeStamp; }
            set { _requestTimeStamp = value; }
        }
        /// <summary>
        /// 商户号 String(15) 商户申请时提供,长度固定15位,不足左补0
        /// </summary>
        public string Mid
        {
            get { return _mid; }
            set { _mid = value; }
        }
        /// <summary>
        /// 终端号 String(8) 长度固定8位，不足左补0（8个0） 已签约的终端填写自己签约是提供的号码，未签约的终端填写CRC32校验码
        /// </summary>
        public string Tid
        {
            get { return _tid; }
            set { _tid = value; }
        }
        /// <summary>
        /// 机构商户号
        /// </summary>
        public string InstMid
        {
            get { return _instMid; }
            set { _instMid = value; }
        }
        /// <summary>
        /// 请求参数签名值 String(32) 见“5.签名算法”。
        /// </summary>
        public string Sign
        {
            get { return _sign; }
            set { _sign = value; }
        }
        /// <summary>
        /// 账单号 String(16) 商户订单号，商户系统中对于账单请求的唯一标识，由商户生成，长度16位，不足左补0，只允许数字。商户需要保证账单号的唯一性 
        /// </summary>
        public string BillNo
        {
            // QRRefund generates a fresh bill number and does not send this value.
            get { return _billNo; }
            set { _billNo = value; }
        }
        /// <summary>
        /// 账单日期 String(10) 格式yyyy-MM-dd
        /// </summary>
        public System.DateTime BillDate
        {
            // Only the date part is sent, as yyyy-MM-dd.
            get { return _billDate; }
            set { _billDate = value; }
        }
        /// <summary>
        /// 退款金额
        /// </summary>
        public string RefundAmount
        {
            // Passed unchanged as "refundAmount".
            get { return _refundAmount; }
            set { _refundAmount = value; }
        }
    }
}
