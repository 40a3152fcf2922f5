namespace BravaLia.Crm.AppServer
{
    // 接口返回状态：apiStatus 0 成功，大于 0 失败。

    public enum ExecStatus
    {
        /// <summary>
        /// These single-member enums all use 1 for failure, matching apiStatus, where 0 is success
        /// and anything above 0 fails.
        /// </summary>
        Error = 1
    }

    public enum ENU_APISTATUS
    {
        ERROR = 1
    }

    public enum ApiResult
    {
        fail = 1
    }

    public enum EnumErrorCode
    {
        EC_LogicError = 1
    }

    public enum eCrmWeChatSubUserResult
    {
        /// <summary>
        /// 0 is success, the same as CrmConstants.SUCCESS.
        /// </summary>
        Success = 0,
        ExecSqlFail = 1
    }

    public class CrmConstants
    {
        public const int SUCCESS = 0;
        public const int ERROR_SYSTEM = 1;
    }

    /// <summary>
    /// 会员绑卡状态（isVip）：0 未绑定；会员卡 STATUS 小于 0（非正常卡）不能绑定。
    /// </summary>
    public enum WeChatBindStatus
    {
        /// <summary>
        /// failed shares 0 with the "not bound" state of isVip.
        /// </summary>
        failed = 0,
        bound = 1
    }

    public enum YseNoFlag
    {
        No = 0
    }

    /// <summary>
    /// 会员信息查询结果（isVip）
    /// </summary>
    public enum MemberCreateEnum
    {
        nonVip = 2
    }

    /// <summary>
    /// 微信支付订单类型（WX_PAYJL.CLLX），与支付成功处理的分派一致。
    /// </summary>
    public enum BuyType
    {
        /// <summary>
        /// These numbers are stored as WX_PAYJL.CLLX. 1 and 5 repeat in
        /// CrmHtml5Interface.WeChatInterfaceType, and CodeType uses 6 and BillType uses 7 in the
        /// same column. A new type that reuses 1-7 would be indistinguishable in existing rows.
        /// </summary>
        GetACoupon = 1,      //购买优惠券
        CrmCard2Wechat = 2,  //停车场支付
        GetACard = 3,        //礼品卡
        JFSC = 4,            //积分商城
        GetBMQ = 5           //购买编码券
    }

    /// <summary>
    /// 单据类型（WX_PAYJL.CLLX）
    /// </summary>
    public enum BillType
    {
        /// <summary>
        /// 7 is also WeChatInterfaceType.InterfaceType_BuyCouponPackageSubmit_Type.
        /// </summary>
        WXPayQianMeiQBJKJF = 7   //钱买券包
    }

    /// <summary>
    /// 微信支付订单状态（WX_PAYJL.STATUS）
    /// </summary>
    public enum WxPayOrderPayStatusChar
    {
        Refund = 2
    }

    public class NoticWeChat
    {
        /// <summary>
        /// 支付通知处理结果（rePay）
        /// </summary>
        public enum RePayStatus
        {
            yePayPayFailed = 0,
            yePayPaySucess = 1,
            yePayRefundSucess = 2,
            yePayRefundFailed = 3,
            yePayBuyRefundSucess = 4
        }
    }

    /// <summary>
    /// 付费方式：会员卡（余额）支付、第三方（微信）支付
    /// </summary>
    public enum eWechatPayType
    {
        VipCardPay = 0,
        ThirdPartPay = 1
    }

    /// <summary>
    /// 礼品类型（GiftType）：券类礼品均不小于 yhq。
    /// </summary>
    public enum EnumGiftType
    {
        yhq = 1,     //优惠券
        point = 2,   //积分
        bmq = 3      //编码券
    }

    /// <summary>
    /// 积分返利方式
    /// </summary>
    public enum em_JFFLFS
    {
        em_jfffs_gwchpjfffl = 0  //购物产生积分返利
    }

    /// <summary>
    /// 积分兑换规则的积分处理方式
    /// </summary>
    public enum CouponByCentRuleFixMethod
    {
        自动 = 0
    }

    public enum CouponByCentRuleIncludeRestCent
    {
        不包含 = 0
    }

    /// <summary>
    /// 积分返利记录类型
    /// </summary>
    public enum JFFLJLLXEnum
    {
        积分 = 0,
        实物 = 1
    }

    /// <summary>
    /// 账户变动的业务类型（WeChatType，赋给 int）
    /// </summary>
    public static class WeChatTypeEnum
    {
        /// <summary>
        /// WeChatTypeEnum, WeChatType and WeChatPointType all feed the same int WeChatType field,
        /// so 10, 17, 18 and 21 must stay distinct across these classes.
        /// </summary>
        public const int 受赠优惠券_付费卡 = 17;
        public const int 会员付费赠积分 = 18;
    }

    /// <summary>
    /// 账户变动的业务类型（WeChatType，赋给 int）
    /// </summary>
    public static class WeChatType
    {
        public const int 购买礼品卡赠礼品 = 21;
    }

    /// <summary>
    /// 外部积分变动单（WeChatType / pointType，赋给 int）
    /// </summary>
    public static class WeChatPointType
    {
        public const int OutWeChatJFBDD = 10;
    }

    public static class WeChatPointDeRuleType
    {
        /// <summary>
        /// This is the same value, 10, as WeChatPointType.OutWeChatJFBDD.
        /// </summary>
        public const int OutWeChatJFBDD = 10;
    }

    /// <summary>
    /// 限购数量的处理：0 下单占用（XDSL），1 支付使用（PAYSL）
    /// </summary>
    public static class WeChatPayCouponQuantityResouseType
    {
        /// <summary>
        /// Occupy counts toward the purchase limit at order time (XDSL), and Used counts at payment
        /// (PAYSL).
        /// </summary>
        public const int Occupy = 0;
        public const int Used = 1;
    }

    /// <summary>
    /// 限购检查的调用场景：查询规则时按购买 1 张检查
    /// </summary>
    public static class CurrentMethod
    {
        public const int getrules = 1;
    }

    public enum CouponDetailType
    {
        Package = 1
    }

    /// <summary>
    /// 短信类型
    /// </summary>
    public enum CrmSmsSendMessageType
    {
        WECHAT = 1
    }

    /// <summary>
    /// 储值码
    /// </summary>
    public enum CodeType
    {
        /// <summary>
        /// 6 sits between BuyType.GetBMQ (5) and BillType (7) in the same CLLX column.
        /// </summary>
        RECHARGE = 6   //储值卡充值（WX_PAYJL.CLLX 6）
    }

    public enum CodeState
    {
        NOTUSED = 0
    }

    /// <summary>
    /// 礼品卡转赠
    /// </summary>
    public class BFCardTransferConstDefine
    {
        public enum AmountTransMainType
        {
            JZ = 1  //金额转账
        }

        /// <summary>
        /// 礼品卡状态（WX_MZKXX.STATUS）：0 正常，-2 转赠中
        /// </summary>
        public enum MKZStatus
        {
            /// <summary>
            /// Per the summary, 0 is normal, so a card being transferred is recognised only by -2.
            /// </summary>
            zzz = -2
        }

        /// <summary>
        /// 转赠记录状态：0 转赠中
        /// </summary>
        public enum ZZStatus
        {
            /// <summary>
            /// 0 (in transfer) has no member here; only the outcomes 1-3 are named.
            /// </summary>
            jshzz = 1,  //接收转赠
            jjzz = 2,   //拒绝转赠
            qxzz = 3    //取消转赠
        }

        public enum TransferCardType
        {
            /// <summary>
            /// This enum starts at 2, and Cancel is 4 here but qxzz is 3 in ZZStatus, so the two
            /// enums cannot be cast into each other.
            /// </summary>
            Recive = 2,
            Refuse = 3,
            Cancel = 4
        }

        public enum TransType
        {
            /// <summary>
            /// This value is shared with TransferCardType.Cancel (4).
            /// </summary>
            Canceltransfer = 4
        }
    }

    public class BFCardConfigConstDefine
    {
        public enum MesssageType
        {
            AllMsg = 0
        }
    }

    /// <summary>
    /// 微首页栏目类型（WX_WEBFRAME.NOTETYPE）：6 通告文（幻灯图 adList），5 行业动态（资讯 infoList）
    /// </summary>
    public class AppWebFrameConst
    {
        public enum noteTypeConst
        {
            /// <summary>
            /// The number decides which list an item goes to: 6 goes to adList slides, 5 goes to
            /// infoList.
            /// </summary>
            noteType_HYDT = 5,
            noteType_TGW = 6
        }
    }
}
