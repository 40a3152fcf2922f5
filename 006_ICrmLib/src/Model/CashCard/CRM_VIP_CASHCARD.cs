/*
 * Plain data classes sent to, or read back from, the stored-value, paid-membership, coupon-payment
 * and gift-card recharge calls of TelvotixBLL. They have public fields only and no logic, so unset
 * numbers are 0 and unset strings and lists are null; MemberPayRuleInfoList is the one exception
 * and starts empty. The _P and _R suffixes do not always match the role:
 * PrepareTransVipCardRechargingReq_R is sent, and PrepareTransCashCardRechargingResp_P is read
 * back. MemberPayRuleResponse and CRM_VIP_CentExchange_R declare no fields.
 */
using System.Collections.Generic;

namespace ICrmLib.Model.CashCard
{
    /// <summary>
    /// 储值账户支付：入参
    /// </summary>
    public class CRM_VIP_CZKRechargeInfo_P
    {
        public int vipId;
        /// <summary>
        /// A double amount that TelvotixBLL passes on exactly as the caller set it.
        /// </summary>
        public double cashMoney;
        public string cashierCode;
        public int billId;
        public string accountDate;
        public string storeCode;
        public string posId;
        public string orderNo;
    }

    /// <summary>
    /// 储值账户支付：出参
    /// </summary>
    public class CRM_VIP_CZKRETURNINFO_R
    {
        public double balance;
        public int serverBillid;
    }

    /// <summary>
    /// 储值卡查询：入参
    /// </summary>
    public class CRM_VIP_CZKINFO_P
    {
        /// <summary>
        /// condType and condValue are sent together as one search condition, alongside storeCode.
        /// </summary>
        public int condType;
        public string condValue;
        public string storeCode;
    }

    /// <summary>
    /// 储值卡查询：出参
    /// </summary>
    public class CRM_VIP_CARDINFO_R
    {
        public int CardId;
        public string CardCode;
        public int CardTypeId;
        public string CardTypeName;
        public double OpeningBalance;
        public int status;
        public string validDate;
    }

    /// <summary>
    /// 储值账户记录：入参
    /// </summary>
    public class CRM_VIP_GETVIPPAYRECORD_P
    {
        public int vipId;
        public string year;
    }

    /// <summary>
    /// 储值账户记录：出参
    /// </summary>
    public class CRM_VIP_PAYRECORD_R
    {
        /// <summary>
        /// Null until filled, so check it before iterating.
        /// </summary>
        public List<CRM_VIP_CashProcItem> CashProcItems;
    }

    /// <summary>
    /// 储值账户记录明细
    /// </summary>
    public class CRM_VIP_CashProcItem
    {
        public string procdate;
        public string proctype;
        public string storeCode;
        public string storeName;
        public string posId;
        public string billId;
        public string brief;
        public string debitMoney;   //借方(支出)
        public string creditMoney;  //贷方(存入)
        /// <summary>
        /// balance is numeric, but debitMoney and creditMoney are strings and must be parsed before
        /// any arithmetic.
        /// </summary>
        public double balance;
    }

    /// <summary>
    /// 会员续费充值：入参
    /// </summary>
    public class CRM_VIPCHARGE_P
    {
        public double payMoney;
        public int vipId;
        public int storeId;
    }

    /// <summary>
    /// 付费会员规则：入参
    /// </summary>
    public class CRM_VIP_MEMBERPAY_P
    {
        public int VipType;
    }

    /// <summary>
    /// 付费会员规则：出参
    /// </summary>
    public class CRM_VIP_MEMBERPAYRETURN_R
    {
        /// <summary>
        /// Starts as an empty list, so a freshly built object never holds a null list. After a
        /// failed call, TelvotixBLL returns null for the whole object instead.
        /// </summary>
        public List<MemberPayRuleInfo> MemberPayRuleInfoList = new List<MemberPayRuleInfo>();
    }

    /// <summary>
    /// 付费会员规则
    /// </summary>
    public class MemberPayRuleInfo
    {
        public int vipType;
    }

    /// <summary>
    /// 付费会员购买：入参
    /// </summary>
    public class CRM_VIP_MEMBERPAYINFO_P
    {
        public int payType;
        public int vipId;
    }

    /// <summary>
    /// 付费会员购买：出参
    /// </summary>
    public class MemberPayRuleResponse
    {
    }

    /// <summary>
    /// 积分抵现规则：入参
    /// </summary>
    public class CRM_VIP_CentExchage_P
    {
        public string storeCode;
        public int vipType;
    }

    /// <summary>
    /// 积分抵现规则：出参(原样返回给前端)
    /// </summary>
    public class CRM_VIP_CentExchange_R
    {
    }

    /// <summary>
    /// 会员消费电子券收款：入参
    /// </summary>
    public class TransCouponCodePaymentReq_P
    {
        public int vipId;
        public string onlineOrderNumber;
        /// <summary>
        /// Null unless set; each entry carries one couponCode.
        /// </summary>
        public List<CodeCouponListInfo> codeCouponList;
    }

    /// <summary>
    /// 电子券
    /// </summary>
    public class CodeCouponListInfo
    {
        public string couponCode;
    }

    /// <summary>
    /// 会员电子券账户变动：入参
    /// </summary>
    public class CRM_UpdateVipCouponReq_P
    {
        public int vipId;
        public int promotionId;
        public int couponType;
        public double couponMoney;
        public string couponBeginTime;
        public string couponEndTime;
        public string storeCode;
        public string cashier;
        public string brief;
        public string orderno;
        public int procType;
    }

    /// <summary>
    /// 礼品卡充值会员账户预操作：入参
    /// </summary>
    public class PrepareTransVipCardRechargingReq_R
    {
        public string storeCode;
        public string posId;
        public int billId;
        public string cashier;
        public string accountDate;
        public int vipId;
        /// <summary>
        /// A list of card strings, null unless set. transMoney is sent again later in
        /// TransVipCardRechargingReq_R.
        /// </summary>
        public List<string> stockCards;
        public double transMoney;
    }

    /// <summary>
    /// 礼品卡充值会员账户预操作：出参
    /// </summary>
    public class PrepareTransCashCardRechargingResp_P
    {
        /// <summary>
        /// transId is the same field that the confirm and cancel calls send in
        /// TransVipCardRechargingReq_R, which links those calls to this prepare step.
        /// </summary>
        public int transId;
    }

    /// <summary>
    /// 礼品卡充值会员账户确认/取消：入参
    /// </summary>
    public class TransVipCardRechargingReq_R
    {
        public int transId;
        public double transMoney;
    }
}
