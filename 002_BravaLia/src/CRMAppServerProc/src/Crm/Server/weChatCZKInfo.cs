using System;
using System.Collections.Generic;

namespace CRMAppServerProc.src.Crm.Server
{
    /// <summary>
    /// 会员充值信息
    /// </summary>
    public class WeChatRechargeInfo
    {
        /// <summary>
        /// 会员id
        /// </summary>
        public int VipId { get; set; }
        /// <summary>
        /// 充值金额
        /// </summary>
        public double RechargeMoney { get; set; }
        /// <summary>
        /// 实付金额
        /// </summary>
        public double PayMoney { get; set; }
        /// <summary>
        /// 单据id
        /// </summary>
        public int billid { get; set; }
        /// <summary>
        /// 礼品id
        /// </summary>
        public int giftid { get; set; }
        /// <summary>
        /// 优惠规则id
        /// </summary>
        public int ruleid { get; set; }
        /// <summary>
        /// 优惠规则明细id
        /// </summary>
        public int inx { get; set; }
    }

    /// <summary>
    /// 员工信息
    /// </summary>
    public class WeChatPeopleinfo
    {
        /// <summary>
        /// 员工id
        /// </summary>
        public int WorkerId { get; set; }
        /// <summary>
        /// 员工姓名
        /// </summary>
        public string WorkerName { get; set; }
        /// <summary>
        /// 英文姓名
        /// </summary>
        public string WorkerEngName { get; set; }
        /// <summary>
        /// 员工照片
        /// </summary>
        public string WorkerUrl { get; set; }
        /// <summary>
        /// 员工电话
        /// </summary>
        public string WorkerPhone { get; set; }
        /// <summary>
        /// 业绩码
        /// </summary>
        public string WorkerQRcodeUrl { get; set; }
    }
    /// <summary>
    /// 储值卡支付
    /// </summary>
    public class WeChatCZKPayInfo
    {
        /// <summary>
        /// 会员id
        /// </summary>
        public int vipid { get; set; }
        /// <summary>
        /// 支付金额
        /// </summary>
        public double paymoney { get; set; }
        /// <summary>
        /// 员工代码
        /// </summary>
        public string cashierCode { get; set; }
        /// <summary>
        /// 门店单据 主键
        /// </summary>
        public int billId { get; set; }
        /// <summary>
        /// 账务日期
        /// </summary>
        public string accountDate { get; set; }
        /// <summary>
        /// 门店代码
        /// </summary>
        public string storeCode { get; set; }
        /// <summary>
        /// posid
        /// </summary>
        public string posid { get; set; }
        /// <summary>
        /// 付井订单号
        /// </summary>
        public string orderNo { get; set; }
    }
    /// <summary>
    /// 储值卡支付扣款返回
    /// </summary>
    public class CrmPayReturn
    {
        /// <summary>
        /// 余额
        /// </summary>
        public double balance { get; set; }
        /// <summary>
        /// 储值卡流水id
        /// </summary>
        public int crmBillId { get; set; }
    }
    /// <summary>
    /// 获取储值卡列表信息
    /// </summary>
    public class WeChatCashCardInfo
    {
        /// <summary>
        /// 搜索类型 1 储值卡号  2 手机号码
        /// </summary>
        public int condType { get; set; }
        /// <summary>
        /// 搜索条件
        /// </summary>
        public string condValue { get; set; }
        /// <summary>
        /// 门店code
        /// </summary>
        public string storeCode { get; set; }
    }
    /// <summary>
    /// 获取储值卡列表信息
    /// </summary>
    public class WeChatGetCashCard
    {
        /// <summary>
        /// 搜索类型 1 储值卡号  2 手机号码
        /// </summary>
        public int condType { get; set; }
        /// <summary>
        /// 搜索条件
        /// </summary>
        public string condValue { get; set; }
        /// <summary>
        /// 门店id
        /// </summary>
        public int storeId { get; set; }
    }
    /// <summary>
    /// 会员充值记录查询条件
    /// </summary>
    public class WeChatGetCZKRechargeItem
    {
        /// <summary>
        /// 会员id
        /// </summary>
        public int vipId { get; set; }
        /// <summary>
        /// 年份
        /// </summary>
        public string year { get; set; }
    }
    /// <summary>
    /// 微信查询储值卡对应的明细
    /// </summary>
    public class WeChatCZKRecord
    {
        /// <summary>
        /// 余额
        /// </summary>
        public double balance { get; set; }
        /// <summary>
        /// 充值/消费 明细
        /// </summary>
        public List<CZKItem> PayRecord { get; set; }
    }
    /// <summary>
    /// 证件信息
    /// </summary>
    public class VipIdCardList
    {
        /// <summary>
        /// 证件类型
        /// </summary>
        public int idcard_type { get; set; }
        /// <summary>
        /// 证件类型name
        /// </summary>
        public string idcard_name { get; set; }
        /// <summary>
        /// 证件号码
        /// </summary>
        public string idcardCode { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        public string validDate { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vipName { get; set; }

        /// <summary>
        /// 会员英文名
        /// </summary>
        public string eName { get; set; }
    }
    /// <summary>
    /// 充值记录信息
    /// </summary>
    public class CZKItem
    {
        /// <summary>
        /// 操作日期
        /// </summary>
        public string procdate { get; set; }
        /// <summary>
        /// 操作类别 0 充值 1 扣款
        /// </summary>
        public string proctype { get; set; }
        /// <summary>
        /// 门店code
        /// </summary>
        public string storeCode { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string storeName { get; set; }
        /// <summary>
        /// posid
        /// </summary>
        public string posId { get; set; }
        /// <summary>
        /// 单据id
        /// </summary>
        public string billId { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string brief { get; set; }
        /// <summary>
        /// 借金额
        /// </summary>
        public string debitMoney { get; set; }
        /// <summary>
        /// 贷金额
        /// </summary>
        public string creditMoney { get; set; }
        /// <summary>
        /// 余额
        /// </summary>
        public double balance { get; set; }
    }

    /// <summary>
    /// Stored-value card as returned by a card search. Balance and OpeningBalance are doubles, so
    /// apply the same rounding care as for payments when comparing them. ValidDate is kept as a
    /// string, so no date format is enforced by this type.
    /// </summary>
    public class CrmCashCardInfo
    {
        /// <summary>
        /// 储值卡id
        /// </summary>
        public int CardId { get; set; }
        /// <summary>
        /// 储值卡号
        /// </summary>
        public string CardCode { get; set; }
        /// <summary>
        /// 储值卡类型
        /// </summary>
        public int CardTypeId { get; set; }
        /// <summary>
        /// 储值卡名称
        /// </summary>
        public string CardTypeName { get; set; }
        /// <summary>
        /// 初始化金额
        /// </summary>
        public double OpeningBalance { get; set; }
        /// <summary>
        /// 余额
        /// </summary>
        public double Balance { get; set; }
        /// <summary>
        /// 储值卡是否启用
        /// </summary>
        public int status { get; set; }
        /// <summary>
        /// 储值卡有效期
        /// </summary>
        public string validDate { get; set; }
    }

    /// <summary>
    /// 会员卡在线购买信息
    /// </summary>
    public class VipOnlinePay
    {
        /// <summary>
        /// 购买月数
        /// </summary>
        public int months { get; set; }
    }

    /// <summary>
    /// Wraps the online membership payment and refund records so they travel as one object in a
    /// single response.
    /// </summary>
    public class VipPayItem
    {
        /// <summary>
        /// The list is not created by this class, so it stays null until a caller assigns it.
        /// Readers should handle both null and an empty list when a member has no online payments.
        /// </summary>
        public List<OnlinePayRecord> payList { get; set; }
    }

    /// <summary>
    /// One online membership purchase, with its refund fields filled only when a refund applies.
    /// Status and cllx are plain ints with no checked range here, so any value the source sends is
    /// kept as is.
    /// </summary>
    public class OnlinePayRecord
    {
        public string code { get; set; }
        /// <summary>
        /// PayTime is also a non-nullable DateTime; if the source leaves it unset it reads as
        /// DateTime.MinValue, not null, so callers cannot detect a missing time by a null check.
        /// </summary>
        public DateTime payTime { get; set; }
        /// <summary>
        /// PayMoney is a double, so sums of several payments can pick up binary rounding errors
        /// (for example 0.1 + 0.2 gives 0.30000000000000004); round to two places before comparing
        /// or displaying totals.
        /// </summary>
        public double  payMoney { get; set; }
        public int status { get; set; }
        public int cllx { get; set; }
        public string payBrief { get; set; }
        public string bz { get; set; }
        /// <summary>
        /// Holds the refund's own code and stays null when the record has no refund.
        /// </summary>
        public string refundCode { get; set; }
        /// <summary>
        /// RefundTime is a non-nullable DateTime, so a record with no refund still carries a value,
        /// DateTime.MinValue by default. Treat that value as "no refund" rather than as a real
        /// time, and test refundCode or status before reading it.
        /// </summary>
        public DateTime refundTime { get; set; }
    }
}
