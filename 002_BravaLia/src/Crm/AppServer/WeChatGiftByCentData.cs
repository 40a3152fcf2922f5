/*
 * Plain data classes that carry requests and responses for exchanging member points for gifts.
 * They cover listing a member's points with the gifts under a rule bill, filtering gifts, viewing
 * one gift, submitting an exchange paid by points or by amount, setting and changing the exchange
 * password, sending a verification code, and returning payment parameters once an order is placed.
 * The classes hold no logic. Most constructors reset numbers to 0 and strings to empty, so a fresh
 * instance serializes with defined values rather than nulls. The exceptions are noted on the
 * fields concerned.
 */
using System;
using System.Collections.Generic;

namespace BravaLia.Crm.AppServer
{
    //兑换礼品列表前端返回
    public class WeChatGetGiftByCentRuleMyPoint
    {
        public int billId { get; set; }
        public string vipNo { get; set; }
        public double Point { get; set; }
        public int vipType { get; set; }//会员卡类型
        public string vipName { get; set; }//会员卡名
        public int StoreId { get; set; }//门店
        public string StoreName { get; set; }//门店名
        public string Note { get; set; }//会员账户积分规则
        public string vipTypeName { get; set; }
        /// <summary>
        /// Gifts offered under this rule bill. The constructor sets this to null rather than an
        /// empty list, so callers must check for null before iterating.
        /// </summary>
        public List<WeChatGetGiftByCentRuleGiftItem> item { get; set; }

        /// <summary>
        /// Every string here starts as empty and every number as 0, so a response built without
        /// data still has all fields filled.
        /// </summary>
        public WeChatGetGiftByCentRuleMyPoint()
        {
            billId = 0;
            vipNo = string.Empty;
            Point = 0;
            vipType = 0;
            vipName = string.Empty;
            StoreId = 0;
            StoreName = string.Empty;
            Note = string.Empty;
            vipTypeName = string.Empty;
            item = null;
        }
    }
    //筛选礼品的条件
    public class WeChatSeachGift
    {
        public int storeid { get; set; }//门店
        /// <summary>
        /// Held as an int, while the gift point fields below are double. A comparison between them
        /// widens the int.
        /// </summary>
        public int jfsx { get; set; }//积分上限
        public int yxtj { get; set; }//优先推荐 0-按门店下所有规则均展示所有礼品  1-优先展示当前门店下的规则礼品 2-按顺序展示不同规则的礼品 
    }
    //规则下的礼品列表
    public class WeChatGetGiftByCentRuleGiftItem
    {
        public int giftId { get; set; }
        public string giftShortName { get; set; }
        public string giftFullName { get; set; }
        public double giftPoint { get; set; }
        public string LimitNote { get; set; }
        public string imageUrl { get; set; }
        public string picture { get; set; }
        /// <summary>
        /// The constructor does not assign this, so it stays null on a new instance, unlike the
        /// other string fields of this class.
        /// </summary>
        public string GiftNote { get; set; }
        public bool isok { get; set; }
        public double giftPrice { get; set; }//礼品金额
        /// <summary>
        /// The constructor does not set this, so a new instance reads 0 (none left) rather than -1
        /// (unlimited) until a value is assigned.
        /// </summary>
        public double giftCount { get; set; }//礼品数量 为-1时表示不限
        public int ChangedCount { get; set; }//兑换数量
        public double ExchangeCent { get; set; }
        public int flagNormal { get; set; }
        public double lpjfs { get; set; }//礼品积分数
        public double lpjes { get; set; }//礼品金额数
        public double zffs { get; set; }//支付方式
        /// <summary>
        /// Not reset in the constructor; it still starts at the int default of 0.
        /// </summary>
        public int storeid { get; set; }//门店id
        /// <summary>
        /// Resets most members to 0, false or empty. GiftNote, giftCount and storeid keep their
        /// language defaults (null, 0, 0).
        /// </summary>
        public WeChatGetGiftByCentRuleGiftItem()
        {
            giftId = 0;
            giftShortName = string.Empty;
            giftFullName = string.Empty;
            giftPoint = 0;
            LimitNote = string.Empty;
            imageUrl = string.Empty;
            picture = string.Empty;
            isok = false;
            giftPrice = 0;
            ChangedCount = 0;
            ExchangeCent = 0;
            flagNormal = 0;
            lpjfs = 0;
            lpjes = 0;
            zffs = 0;
        }
    }

    //返回礼品规则单
    public class WeChatGetGiftByCentRuleGiftBill
    {
        public int billId { get; set; }
        public int storeId { get; set; }
        public int fixMethod { get; set; }
        public int RefreshBillId { get; set; }
        /// <summary>
        /// KSRQ and JSRQ are not set in the constructor, so they hold DateTime.MinValue until
        /// assigned.
        /// </summary>
        public DateTime KSRQ { get; set; }
        public DateTime JSRQ { get; set; }
        public WeChatGetGiftByCentRuleGiftBill()
        {
            billId = 0;
            storeId = 0;
            fixMethod = 0;
            RefreshBillId = 0;
        }
    }

    //查看某礼品详情参数
    public class WeChatGetGiftByCentDetail
    {
        public int billId { get; set; }
        public int giftId { get; set; }
        public WeChatGetGiftByCentDetail()
        {
            billId = 0;
            giftId = 0;
        }
    }

    //查看某礼品详情参数-mc版本
    public class WeChatGetGiftByCentDetailMC
    {
        public int billId { get; set; }
        public int giftId { get; set; }
        /// <summary>
        /// Adds the store to the detail lookup. It is not reset in the constructor but defaults to
        /// 0 anyway.
        /// </summary>
        public int storeid { get; set; }
        public WeChatGetGiftByCentDetailMC()
        {
            billId = 0;
            giftId = 0;
        }
    }

    //兑换礼品参数
    public class WeChatSubmitGiftByCent
    {
        public int giftId { get; set; }
        public int giftNumber { get; set; }
        public int billId { get; set; }
        public int type { get; set; }//兑换方式(0-积分 1-金额)
        /// <summary>
        /// Both payment amounts start at 0. Nothing in this class ties either one to the value of
        /// type.
        /// </summary>
        public double payjf { get; set; }//支付积分数
        public double payje { get; set; }//支付金额数
        public int fhfs { get; set; }//兑换积分方式
        public WeChatSubmitGiftByCent()
        {
            giftId = 0;
            giftNumber = 0;
            billId = 0;
            type = 0;
            payjf = 0;
            payje = 0;
            fhfs = 0;
        }

    }
    //兑换礼品参数--mc版本--添加getdata, brief(msxx)字段 (取货时间 留言)
    public class WeChatSubmitGiftByCentMC
    {
        public int giftId { get; set; }
        public int giftNumber { get; set; }
        public int billId { get; set; }
        public int storeId { get; set; }
        public int type { get; set; }//兑换方式(0-积分 1-金额)
        public double payjf { get; set; }//支付积分数
        public double payje { get; set; }//支付金额数
        public int fhfs { get; set; }//兑换积分方式
        /// <summary>
        /// Kept as a string, not a DateTime, so no parsing or format check happens at this layer.
        /// </summary>
        public string getdate { get; set; }//取货日期
        public string brief { get; set; }//留言信息
        /// <summary>
        /// getdate and brief are not assigned here, so they stay null when the client omits them.
        /// </summary>
        public WeChatSubmitGiftByCentMC()
        {
            giftId = 0;
            giftNumber = 0;
            billId = 0;
            storeId = 0;
            type = 0;
            payjf = 0;
            payje = 0;
            fhfs = 0;
        }
    }

    public class WeChatGetIsSetCentPayPsw
    {
        /// <summary>
        /// Only 0 and 1 are described for this value. The constructor starts it at 0.
        /// </summary>
        public int isSet { get; set; }//0-未设置 1-已设置
        public WeChatGetIsSetCentPayPsw()
        {
            isSet = 0;
        }
    }
    //提交兑换密码
    public class WeChatSubmitCentPayPswCon
    {
        public string psw { get; set; }//密码
        public WeChatSubmitCentPayPswCon()
        {
            psw = string.Empty;
        }
    }
    /// <summary>
    /// 修改设置兑换密码类
    /// </summary>
    public class WeChatSubmitUpdateCentPayPswCon
    {
        /// <summary>
        /// psw and oldpsw both start as empty strings rather than null.
        /// </summary>
        public string psw { get; set; }//新密码
        public string oldpsw { get; set; }//原密码
        public WeChatSubmitUpdateCentPayPswCon()
        {
            psw = string.Empty;
            oldpsw = string.Empty;
        }
    }

    //发送验证码-手机用于接收
    public class WeChatSubmitGiftCradVerifycodeCon
    {
        public string phone { get; set; }
        public WeChatSubmitGiftCradVerifycodeCon()
        {
            phone = string.Empty;
        }
    }

    //发送验证码-后台验证码本身
    public class WeChatCentPaySendVerifyCodeBack
    {
        public string verifyCode { get; set; }
        /// <summary>
        /// A plain count of seconds with no unit conversion. The constructor starts it at 0.
        /// </summary>
        public int life { get; set; }//有效时间 秒  例如300 表示5分钟
        public WeChatCentPaySendVerifyCodeBack()
        {
            life = 0;
            verifyCode = string.Empty;
        }
    }
    /// <summary>
    /// 下单成功
    /// </summary>
    public class UnifiedOrderSucccesss
    {
        /// <summary>
        /// This class and PayJsApiParameters use public fields with initializers instead of
        /// properties, so the defaults apply before any constructor body runs.
        /// </summary>
        public bool IsWechatPay = false;
        public string prepayId = string.Empty;
        public string code = string.Empty;
        /// <summary>
        /// Created eagerly, so jsApi is never null on a fresh instance, even when no payment
        /// parameters are filled.
        /// </summary>
        public PayJsApiParameters jsApi = new PayJsApiParameters();
        public string buyNote = string.Empty;
        public int ParkJLBH = 0;
        /// <summary>
        /// Empty because the field initializers above already give every member its starting value.
        /// </summary>
        public UnifiedOrderSucccesss()
        { }

    }
    /// <summary>
    /// 支付参数
    /// </summary>
    public class PayJsApiParameters
    {
        /// <summary>
        /// appId
        /// </summary>
        public string appId = string.Empty;
        /// <summary>
        /// timeStamp
        /// </summary>
        //时间戳
        public string timeStamp = string.Empty;
        /// <summary>
        /// nonceStr
        /// </summary>
        //随机字符串
        public string nonceStr = string.Empty;
        /// <summary>
        /// package
        /// </summary>
        // 订单详情扩展字符串
        public string package = string.Empty;
        /// <summary>
        /// signType
        /// </summary>
        //签名方式
        public string signType = string.Empty;
        /// <summary>
        /// paySign
        /// </summary>
        //签名
        public string paySign = string.Empty;
    }
    /// <summary>
    /// 库存类
    /// </summary>
    public class kcinfo
    {
       
        /// <summary>
        /// 门店id
        /// </summary>
        public int mdid { get; set; }
        /// <summary>
        /// 物流渠道扣库存数
        /// </summary>
        public int wlqnum { get; set; }
    }

}
