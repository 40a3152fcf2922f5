using System;

namespace PaymentLib.PosCScanB
{
    /// <summary>
    /// 反扫返回参数
    /// </summary>
    public class ResultPayReturn
    {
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
        /// 账单号 String(16) 商户订单号，商户系统中对于账单请求的唯一标识，由商户生成，长度16位，不足左补0，只允许数字。商户需要保证账单号的唯一性 
        /// </summary>
        private string _billNo;
        /// <summary>
        /// 账单二维码 String(50) 
        /// </summary>
        private string _billQRCode;
        /// <summary>
        /// 账单日期 String(10) 格式yyyy-MM-dd
        /// </summary>
        private DateTime _billDate;
        /// <summary>
        /// 订单时间戳 String(19) 格式：yyyy-MM-dd HH:mm:ss，时区GMT+8；
        /// </summary>
        private DateTime _createTime;
        /// <summary>
        /// 账单交易状态（PAID(已支付) UNPAID(未支付)）
        /// </summary>
        private string _billStatus;
        /// <summary>
        /// 通知标识号，仅功能调用成功时有效 五取三支付时，推送不满三个账单时，推送消息需要指定具体值，确认是否成功 String(65) 
        /// </summary>
        private string _notifyId;
        /// <summary>
        /// 签名
        /// </summary>
        private string _sign;
        /// <summary>
        /// 付款信息
        /// </summary>
        public BillPayMent billPayment;
        /// <summary>
        /// 商户号 String(15) 商户申请时提供,长度固定15位,不足左补0
        /// </summary>
        public string Mid
        {
            // Same 15-character, zero-padded merchant number that was used in the request.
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
        /// 账单号 String(16) 商户订单号，商户系统中对于账单请求的唯一标识，由商户生成，长度16位，不足左补0，只允许数字。商户需要保证账单号的唯一性 
        /// </summary>
        public string BillNo
        {
            get { return _billNo; }
            set { _billNo = value; }
        }
        /// <summary>
        /// 账单二维码 String(50) 
        /// </summary>
        public string BillQRCode
        {
            get { return _billQRCode; }
            set { _billQRCode = value; }
        }
        /// <summary>
        /// 账单日期 String(10) 格式yyyy-MM-dd
        /// </summary>
        public System.DateTime BillDate
        {
            // The wire format is the string yyyy-MM-dd; here it is held as a DateTime with no time
            // part.
            get { return _billDate; }
            set { _billDate = value; }
        }
        /// <summary>
        /// 订单时间戳 String(19) 格式：yyyy-MM-dd HH:mm:ss，时区GMT+8；
        /// </summary>
        public System.DateTime CreateTime
        {
            // The wire format is yyyy-MM-dd HH:mm:ss in GMT+8, held here without zone information.
            get { return _createTime; }
            set { _createTime = value; }
        }
        /// <summary>
        /// 账单交易状态（PAID(已支付) UNPAID(未支付)）
        /// </summary>
        public string BillStatus
        {
            // The values PAID and UNPAID are the same ones SchQR maps to Success and Fail.
            get { return _billStatus; }
            set { _billStatus = value; }
        }
        /// <summary>
        /// 通知标识号，仅功能调用成功时有效 五取三支付时，推送不满三个账单时，推送消息需要指定具体值，确认是否成功 String(65) 
        /// </summary>
        public string NotifyId
        {
            // Valid only when the call succeeded.
            get { return _notifyId; }
            set { _notifyId = value; }
        }
        /// <summary>
        /// 签名
        /// </summary>
        public string Sign
        {
            get { return _sign; }
            set { _sign = value; }
        }
    }
    /// <summary>
    /// 付款信息
    /// </summary>
    public class BillPayMent
    {
        /// <summary>
        /// 业务种类
        /// </summary>
        private string _billBizType;
        /// <summary>
        /// 发款方承担金额。指付款方在账单总金额外应付的，由收款方应收的金额。为正，表明付款方为此笔交易实际支付的金额大于账单总金额。
        /// </summary>
        private string _invoiceAmount;
        /// <summary>
        /// 账单唯一识别号 String(16)，账单予以编号标示。
        /// </summary>
        private string _merOrderId;
        /// <summary>
        /// 中金返回的唯一编号
        /// </summary>
        private string _paySeqId;
        /// <summary>
        /// 账单总金额
        /// </summary>
        private string _totalAmount;
        /// <summary>
        /// 优惠金额，账单中优惠金额的总金额，单位为分。支付规则中的FAVOR规则，将按比例从商户优惠中扣除，将此属性信息返回到账单。
        /// </summary>
        private string _couponAmount;
        /// <summary>
        /// 用户ID String(32) 系统间交易为交易系统对付款人信息的加密串；为卡前置系统时，为付款方客户一次交易标示，加密处理。
        /// </summary>
        private string _buyerId;
        /// <summary>
        /// 支付详情 用来描述商户优惠活动给商户的优惠信息，描述内容可以包括优惠活动具体优惠的人群（全体用户或者限定用户）或优惠方式等。
        /// </summary>
        private string _payDetail;
        /// <summary>
        /// 付款时间。格式yyyy-MM-dd HH:mm:ss。为系统当前时间，时区GMT＋8，
        /// </summary>
        private DateTime _payTime;
        /// <summary>
        /// 清算日期 String(10) 记账日期。格式为yyyy-MM-dd,以支付系统时间为准。账期说明：卡中心交易，为T日20:00至T+1日19:59;钱包交易，为T日00:00至T日23:59。特殊交易如跨日退货，要参考交易原账期执行。
        /// </summary>
        private DateTime _settleDate;
        /// <summary>
        /// 账单支付状态 String(20) 账单状态。可以为空、支付中(USERPAYING)、支付成功(SUCCESS)、退货(REFUND)、退款中(REFUNDING)、用户取消(USERCANCEL)、已关闭(CLOSED)、失败(FAIL)
        /// </summary>
        private string _status;
        /// <summary>
        /// 目标系统订单号 String(32) 目标系统（例如卡中心）订单号，目前仅限业务消息形式返回，前置不做存储。
        /// </summary>
        private string _targetOrderId;
        /// <summary>
        /// 目标系统码 目标系统（例如钱包、卡）的唯一系统码标示。
        /// </summary>
        private string _targetSys;
        /// <summary>
        /// 业务种类
        /// </summary>
        public string BillBizType
        {
            get { return _billBizType; }
            set { _billBizType = value; }
        }
        /// <summary>
        /// 发款方承担金额。指付款方在账单总金额外应付的，由收款方应收的金额。为正，表明付款方为此笔交易实际支付的金额大于账单总金额。
        /// </summary>
        public string InvoiceAmount
        {
            get { return _invoiceAmount; }
            set { _invoiceAmount = value; }
        }
        /// <summary>
        /// 账单唯一识别号 String(16)，账单予以编号标示。
        /// </summary>
        public string MerOrderId
        {
            // Same name as the notification field merOrderId, which CScanB_GetPost copies into
            // Qid.
            get { return _merOrderId; }
            set { _merOrderId = value; }
        }
        /// <summary>
        /// 中金返回的唯一编号
        /// </summary>
        public string PaySeqId
        {
            get { return _paySeqId; }
            set { _paySeqId = value; }
        }
        /// <summary>
        /// 账单总金额
        /// </summary>
        public string TotalAmount
        {
            // Kept as a string here, whereas CScanB_GetPost converts the notification's
            // totalAmount to Int32.
            get { return _totalAmount; }
            set { _totalAmount = value; }
        }
        /// <summary>
        /// 优惠金额，账单中优惠金额的总金额，单位为分。支付规则中的FAVOR规则，将按比例从商户优惠中扣除，将此属性信息返回到账单。
        /// </summary>
        public string CouponAmount
        {
            get { return _couponAmount; }
            set { _couponAmount = value; }
        }
        /// <summary>
        /// 用户ID String(32) 系统间交易为交易系统对付款人信息的加密串；为卡前置系统时，为付款方客户一次交易标示，加密处理。
        /// </summary>
        public string BuyerId
        {
            get { return _buyerId; }
            set { _buyerId = value; }
        }
        /// <summary>
        /// 支付详情 用来描述商户优惠活动给商户的优惠信息，描述内容可以包括优惠活动具体优惠的人群（全体用户或者限定用户）或优惠方式等。
        /// </summary>
        public string PayDetail
        {
            // CScanB_GetPost copies the notification's payDetail into Msg.
            get { return _payDetail; }
            set { _payDetail = value; }
        }
        /// <summary>
        /// 付款时间。格式yyyy-MM-dd HH:mm:ss。为系统当前时间，时区GMT＋8，
        /// </summary>
        public System.DateTime PayTime
        {
            // CScanB_GetPost parses the notification's payTime into RespTime.
            get { return _payTime; }
            set { _payTime = value; }
        }
        /// <summary>
        /// 清算日期 String(10) 记账日期。格式为yyyy-MM-dd,以支付系统时间为准。账期说明：卡中心交易，为T日20:00至T+1日19:59;钱包交易，为T日00:00至T日23:59。特殊交易如跨日退货，要参考交易原账期执行。
        /// </summary>
        public System.DateTime SettleDate
        {
            // The booking day depends on the channel: card trades run 20:00 on day T to 19:59 on
            // T+1, and wallet trades follow the calendar day.
            get { return _settleDate; }
            set { _settleDate = value; }
        }
        /// <summary>
        /// 账单支付状态 String(20) 账单状态。可以为空、支付中(USERPAYING)、支付成功(SUCCESS)、退货(REFUND)、退款中(REFUNDING)、用户取消(USERCANCEL)、已关闭(CLOSED)、失败(FAIL)
        /// </summary>
        public string Status
        {
            // This status uses its own set of values, separate from PAID and UNPAID in BillStatus.
            get { return _status; }
            set { _status = value; }
        }
        /// <summary>
        /// 目标系统订单号 String(32) 目标系统（例如卡中心）订单号，目前仅限业务消息形式返回，前置不做存储。
        /// </summary>
        public string TargetOrderId
        {
            get { return _targetOrderId; }
            set { _targetOrderId = value; }
        }
        /// <summary>
        /// 目标系统码 目标系统（例如钱包、卡）的唯一系统码标示。
        /// </summary>
        public string TargetSys
        {
            // CScanB_GetPost copies the notification's targetSys into CupReserved2.
            get { return _targetSys; }
            set { _targetSys = value; }
        }
    }
}
