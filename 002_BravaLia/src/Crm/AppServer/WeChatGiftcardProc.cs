using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Web;
using EVVONEX.Pub;
using BravaLia.Pub;
using Newtonsoft.Json;

namespace BravaLia.Crm.AppServer
{
    public class WeChatGetGiftCard
    {
        /// <summary>
        /// The property name keeps this spelling because the client sends it under this key.
        /// </summary>
        public int vaildType { get; set; }//(int) - 年卡状态0全部1有效2无效
        public int sortField { get; set; }//(int) - 商户com排序字段（0-默认1-距离）
        public int sortType { get; set; }//(int) - 排序类型（0-升序 1-降序）
        /// <summary>
        /// 1 is an ordinary gift card and 2 is a stored-value card. The constructor leaves it at 0,
        /// which is neither.
        /// </summary>
        public int iscz { get; set; }//（int） - 是否是储值标识（1.普通礼金卡2.储值卡）

        public WeChatGetGiftCard()
        {
            vaildType = 0;//(int) - 年卡状态0全部1有效2无效
            sortField = 0;//(int) - 商户排序字段（0-默认1-优惠券）
            sortType = 0;//(int) - 排序类型（0-升序 1-降序）
        }
    }
    
    public class WeChatGetgiftRule
    {
        public int kindId { get; set; }//(int) - 券种编号
        public int billId { get; set; }//(integer) - 券种编号
        public int faceId { get; set; }//(integer) - 卡券对应的面值
    }

    public class GiftCardRecordList
    {
        public List<WeChatGetRecordGift> giftcardinfo { get; set; }
    }

    public class WeChatGetRecordGift
    {
        public int jlbh { get; set; }//(integer) - 记录编号
        public int status { get; set; }//(integer) - 使用限制
        public int count { get; set; }//(integer) - 礼金卡张数
        public string czsj { get; set; }//(string) - 充值时间
        public List<giftCard> cardRecord { get; set; }

    }

    public class giftCard
    {
        public int cardid { get; set; }//(integer) - 礼金卡编号
        public double czje { get; set; }//(double) - 充值金额
        public string cardcode { get; set; }//(string) - 卡券码
    }
    
    /// <summary>
    /// 礼金卡去支付
    /// </summary>
    public class WeChatPayGiftCardCondition
    {
        public int billId { get; set; }//(int) - 单据编号
        public string code { get; set; }//(string) - 卡券码
        /// <summary>
        /// A float amount in cents. Large values lose integer precision beyond about 16.7 million
        /// cents.
        /// </summary>
        public float totalMoney { get; set; }//(float) - 交易金额（单位分）
        public string timeStart { get; set; }//(string) - 交易开始时间
        public string timeEnd { get; set; }//(string) - 交易结束时间
        public string reFound { get; set; }//(string) - 异常处理方案 REFUND：撤单 CONTINUE：继续扣款
        public double cardTotalMoney { get; set; }//(double) - 礼金卡总金额
        public double faceAmount { get; set; }//(double) - 卡面金额
        public int quantity { get; set; }//(int) - 购买张数
        public int payAmount { get; set; }//(int) - 支付金额
        public int cardImgId { get; set; }//(int) - 卡图ID
        public int kindId { get; set; }//(int) - 券种编号
        /// <summary>
        /// The property comment and the constructor comment describe different meanings for
        /// cardType; the value carries no meaning in this file.
        /// </summary>
        public int cardType { get; set; }// (int) - 类型：1购券码2购模板
        public int faceId { get; set; }//int (id)-卡券对应的面值
        public double giveMoney { get; set; }//(double) - 赠送数额
        public int rePay { get; set; }//(int) - 还需支付0不需要支付1需要支付
        public string myName { get; set; }//(string) - 接收人姓名
        public string myPhone { get; set; }//(string) - 接收人电话
        public string myId { get; set; }//(string) - 接收人身份证
        
        public WeChatPayGiftCardCondition()
        {
            billId = 0;//(int) - 单据编号
            cardTotalMoney = 0;//(double) - 礼金卡总金额
            faceAmount = 0;//(double) - 卡面金额
            quantity = 0;//(int) - 购买张数
            payAmount = 0;//(int) - 支付金额
            cardImgId = 0;//(int) - 卡图ID
            cardType = 0;//(int) - 类型0非自购1自购
            faceId = 0;//(int) - 面值编码
            giveMoney = 0;//(double) - 赠送数额
            myName = string.Empty;//(string) - 接收人姓名
            myPhone = string.Empty;//(string) - 接收人手机号
            myId = string.Empty;//(string) - 身份证信息
            code = string.Empty;//(string) - 卡券码
            totalMoney = 0;//(float) - 交易金额（单位分）
            timeStart = string.Empty;//(string) - 交易开始时间
            timeEnd = string.Empty;//(string) - 交易结束时间
            reFound = string.Empty;//(string) - 异常处理方案 REFUND：撤单 CONTINUE：继续扣款
            
        }
    }

    public class WeChatGetTransferGiftCardCondition
    {
        public int seq { get; set; }//(int) - 赠送记录号
        public string returnMessage { get; set; }//(string) - 返回的信息
        /// <summary>
        /// 1 means all, 2 success, 3 failed and 4 waiting to be claimed. The default 0 is none of
        /// these.
        /// </summary>
        public int type { get; set; }//(int) - 1.全部2.成功3.失败4.待领取
        public WeChatGetTransferGiftCardCondition()
        {
            seq = 0;//(int) - 赠送记录号
            returnMessage = string.Empty;//(string) - 返回的信息
            type = 0;//（int）- 1.全部2.成功3.失败4.待领取
        }
    }

    public class WeChatTransferGiftCardCondition
    {
        public string nickName { get; set; }//(string) - 赠送的昵称
        public string sendMessage { get; set; }//(string) - 赠送人留言
        public string sendName { get; set; }//（string） - 赠送人姓名
        public string sendPhone { get; set; }//（string） - 赠送人手机号
        public int  sendVipid { get; set; }//（int）- 赠送人的vipid
        public List<GiftCardInfo> cardList { get; set; }//(List<GiftCardInfo>) - 赠送卡券列表
        public int cardImgId { get; set; }//(int) - 卡券模板id
        
        public WeChatTransferGiftCardCondition()
        {
            nickName = string.Empty;
            sendMessage = string.Empty;//(string) - 赠送人留言
            sendPhone = string.Empty;//（string） - 赠送人手机号
            // Starts null. Callers must supply cardList before iterating.
            cardList = null;
            cardImgId = 0;//(int) - 卡券模板id
        }
    }

    public class GiftCardInfo
    {
        public int cardId { get; set; }//（int） - 赠送卡券id
        public double cardMoney { get; set; }//(double) - 赠送卡券金额
        public DateTime vaildDate { get; set; }//(datetime) - 卡券到期日 
        public string cardNo { get; set; }//(string) - 赠送卡券编码
        public string cardName { get; set; }//(string) - 卡券名称
        /// <summary>
        /// 0 means not given, 1 passed on, 2 sent as a gift.
        /// </summary>
        public int isGive { get; set; }//(int) - 0不是1转赠2送礼

        public GiftCardInfo() {
            cardId = 0;//（int） - 赠送卡券id
            cardMoney = 0;//(double) - 赠送卡券金额
            vaildDate = DateTime.MinValue;//(datetime) - 卡券到期日 
            cardNo = string.Empty;//(string) - 赠送卡券编码
            isGive = 0;//(int) - 0不是1转赠2送礼
        }
    }

    /// <summary>
    /// Marked Serializable, but GiftCardInfoMC is not, so binary serialisation fails once cardList
    /// holds items.
    /// </summary>
    [Serializable]
    public class WeChatTransferGiftCardConditionMC
    {
        public string nickName { get; set; }//(string) - 赠送的昵称
        public string sendMessage { get; set; }//(string) - 赠送人留言
        public List<GiftCardInfoMC> cardList { get; set; }//(List<GiftCardInfoMC>) - 赠送卡券列表
        public int cardImgId { get; set; }//(int) - 卡券模板id

        public WeChatTransferGiftCardConditionMC()
        {
            nickName = string.Empty;
            cardList = null;
            cardImgId = 0;//(int) - 卡券模板id
        }
    }

    public class GiftCardInfoMC
    {
        public int cardId { get; set; }//（int） - 赠送卡券id
        public double cardMoney { get; set; }//(double) - 赠送卡券金额
        public DateTime vaildDate { get; set; }//(datetime) - 卡券到期日 
        public string cardNo { get; set; }//(string) - 赠送卡券编码
        public int isGive { get; set; }//(int) - 0不是1转赠2送礼

        public GiftCardInfoMC()
        {
            cardId = 0;//（int） - 赠送卡券id
            cardMoney = 0;//(double) - 赠送卡券金额
            vaildDate = DateTime.MinValue;//(datetime) - 卡券到期日 
            cardNo = string.Empty;//(string) - 赠送卡券编码
            isGive = 0;//(int) - 0不是1转赠2送礼
        }
    }

    public class WeChatGiftCardSallBillCondition
    {
        public int sortField { get; set; }//(int) - 商户com排序字段（0-默认1-距离）
        public int sortType { get; set; }//(int) - 排序类型（0-升序 1-降序）

        public WeChatGiftCardSallBillCondition()
        {
            sortField = 0;//(int) - 商户排序字段（0-默认1-优惠券）
            sortType = 0;//(int) - 排序类型（0-升序 1-降序）
        }
    }

    public class WeChatGiftCardTransferCondition
    {
        public int type { get; set; }//(int) - 1成功2失败
        public int sortType { get; set; }//(int) - 排序类型（0-升序 1-降序）
        public WeChatGiftCardTransferCondition()
        {
            type = 0;//(int) - 1成功2失败
            sortType = 0;//(int) - 排序类型（0-升序 1-降序）
        }
    }

    public class WeChatBillDetailCondition
    {
        public int billId { get; set; }//(int) - 单据号
        public WeChatBillDetailCondition() {
            billId = 0;//(int) - 单据号
        }
    }

    /// <summary>
    /// The pay password travels with the list of bills it pays for. item starts null.
    /// </summary>
    public class WeChatGiftCardPayPswCon
    {
        public string psw { get; set; }//(string) - 支付密码
        public int zffs { get; set; }//(int)//支付方式
        public List<WeChatBillDetailCondition> item { get; set; }
        public WeChatGiftCardPayPswCon()
        {
            psw = string.Empty;//(string) - 支付密码
            item = null;
        }

    }

    /// <summary>
    /// transId is the online bill header id; sellCardBillId is the offline bill id, which is then
    /// used as billId in the recharge request.
    /// </summary>
    public class PrepareTransCashCardRechargingResp
    {
        public int transId { get; set; }
        public int sellCardBillId { get; set; }
        public PrepareTransCashCardRechargingResp()
        {
            transId = 0;//线上单据头id
            sellCardBillId = 0;//线下单据id
        }
    }

    public class PrepareTransVipCardRechargingReq
    {
        public string storeCode { get; set; }
        public string posId { get; set; }
        /// <summary>
        /// Must be the sellCardBillId returned by the preparation step.
        /// </summary>
        public int billId { get; set; }//线下单据id,从prepareTransRecharging中获得
        public string cashier { get; set; }
        public string accountDate { get; set; }
        public int vipId { get; set; }
        public List<string> stockCards { get; set; }
        public double transMoney { get; set; }
        public PrepareTransVipCardRechargingReq()
        {
            storeCode =string.Empty ;
            posId=string.Empty ;
            billId =0;
            cashier =string.Empty ;
            accountDate = string.Empty;
            // Starts as an empty list, so callers can add card codes without a null check.
            stockCards = new List<string>();
            vipId = 0;
            transMoney = 0;
        }
    }

    public class WeChatPrepareGift
    {
        public double moneySum { get; set; }
        public List<WeChatPrepareGiftInfo> cardcodeitem { get; set; }

    }

    public class WeChatPrepareGiftInfo
    {
        public double je { get; set; }
        public string cardcode { get; set; }
        public int cardId { get; set; }
    }

    public class WeChatSubmitGift
    {
        public int transId { get; set; }
        public double transMoney { get; set; }
    }

    public class TransVipCardRechargingReq
    {
        public int transId { get; set; }
        public double transMoney { get; set; }
        public TransVipCardRechargingReq() {
            transId = 0;
            transMoney = 0;
        }
    }
}
