/*
 * Plain data classes grouped by member-card operation: card lookup, registration, binding and
 * unbinding, profile updates, points, coupons, coupon codes, sales history and type lookups. Each
 * class holds only public fields or auto-properties and has no behaviour, so callers fill the
 * values and consumers read them. Strings and lists with no initializer start as null. Numeric
 * fields start at 0 whether or not "= 0" is written, and a few strings start as "" instead. Nested
 * lists tie the classes together; for example, VipCardInfo carries lists of TypeList, idCardLists
 * and PointsTypeList entries.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BravaLia.Crm.AppServer
{
    #region 获取会员卡信息协议
    /// <summary>
    /// condType selects how condValue is read. The meaning of each condType number is not defined
    /// in this class, and condValue stays a plain string.
    /// </summary>
    public class GetVipCardInfo_P
    {
        public int condType = 0;
        public string condValue;
    }

    /// <summary>
    /// Combines a card's core values with profile data and several nested lists. Every list starts
    /// as null, not empty, so a reader must check for null before iterating or counting.
    /// </summary>
    public class VipCardInfo
    {
        /// <summary>
        /// CRM_VIPCARD_R_REGISTERVIPCARD
        /// </summary>
        public int vipId = 0; //会员id
        public string vipCode;    //会员卡号
        public int vipCardType = 0;    //会员卡类型
        public string vipCardTypeName;    //会员卡类型名称
        /// <summary>
        /// Dates here, such as validDate, registerDate and birthday, are strings, so the type
        /// enforces no format; the producer and the consumer must agree on one.
        /// </summary>
        public string validDate;  //会员卡有效日期
        /// <summary>
        /// validPoint and curPeriodMoney are double, so a value like 0.1 is stored only
        /// approximately, and a sum of many such values can drift slightly.
        /// </summary>
        public double validPoint = 0;  //会员卡有效积分
        public double curPeriodMoney = 0;  //当期累计消费金额


        /// <summary>
        /// CRM_VIPCARD_H_QUERYVIPCARD
        /// </summary>
        public string mobile;
        public string vipName;
        public string registerDate;
        public string unionId;
        public string idCardCode;
        public int gender = 0;
        public string birthday;
        public string address;
        public string email;
        public int storeid = 0;
        public string storecode;
        public string status;
        public double invalidcent = 0;
        public string invalidCentDate;
        public double balance = 0;
        public int couponNum = 0;
        public double needpoint = 0;
        public int nextvipType = 0;
        /// <summary>
        /// Starts as an empty string rather than null, unlike most string fields in this class, so
        /// it reads as "" when it was never set.
        /// </summary>
        public string nextvipTypeName = string.Empty;

        //会员卡类型列表
        public List<TypeList> VipCardTypeList = null;

        //证件类型
        public int upgradeMode = 0;     //升级方式 [0：自动升级；1：消费升级；2：次数升级；3：条件升级]
        /// <summary>
        /// Shares its name with the idCardLists class; in expressions inside VipCardInfo the name
        /// means this field.
        /// </summary>
        public List<idCardLists> idCardLists = null;

        public List<VipCard_PointSroreInfo> VipPointList = null;
        public List<VipCard_GroupInfo> VipGroups = null;//会员分组

        public List<MessageTypeInfos> MessageTypeInfos = null;

        public List<PointsTypeList> PointsTypeInfoList = null;

        //是否护照会
        public int isPremium = 0;

        //会员费用
        public double cardCost = 0;
        /// <summary>
        /// payDate and payValidDate start as "", so they are null only if null is assigned
        /// explicitly.
        /// </summary>
        public string payDate = "";
        public string payValidDate = "";
    }

    /// <summary>
    /// Entry of PointsTypeInfoList; each entry pairs a points type id with that type's usable
    /// balance and display name.
    /// </summary>
    public class PointsTypeList
    {
        public int PointsTypeId = 0;//积分类型
        public double ValidCent = 0;//可用积分 
        public string PointsTypeName = ""; //名称

    }


    /// <summary>
    /// Element type of VipPointList.
    /// </summary>
    public class VipCard_PointSroreInfo
    {
        public int mdid;
        public string mdmc;
        public double syjf;
    }

    public class VipCard_GroupInfo
    {
        public int GroupId = 0;
        public string GroupName;
    }

    /// <summary>
    /// Element of VipCardTypeList. currentType 1 marks the card's current level, and any other
    /// value, including the default 0, means not current.
    /// </summary>
    public class TypeList
    {
        public int vipType = 0;
        public string vipTypeName;
        public string vipTypeImg;
        public int currentType = 0;//当前是否当前所属等级 1、当前
    }

    //会员证件类型
    public class idCardLists
    {
        public int idcard_type = 0;
        public string idcard_name;
        public string idcardCode;
    }
    #endregion

    #region 会员卡注册
    /// <summary>
    /// gender, vipfromId, tjrid and publicId default to 0, so an omitted value cannot be told apart
    /// from an explicit 0.
    /// </summary>
    public class RegisterVipCard_P
    {
        //1、手机号
        public string mobile;
        //2、会员姓名
        public string vipName;
        //3、生日
        public string birthday;
        //4、性別
        public int gender = 0;
        //5、地址
        public string address;
        //6、证件号码
        public string idcard_code;
        //7、电子邮箱
        public string e_mail;
        //8、Openid
        public string openid;
        //9、发卡单位代码
        public string storecode;
        //10、会员信息来源：0会员本人  1导购员  2、线下扫码
        public int vipfromId = 0;
        //11、推荐员ID
        public int tjrid = 0;
        //12、推荐员手机
        public string tjrmobile;
        //13、unionid
        public string unionid;
        //14、车牌号
        public string cph;
        //15、市场Id
        public int publicId = 0;
    }

    /// <summary>
    /// givingCent and givingCoupon are both double; token stays null until it is assigned.
    /// </summary>
    public class RegisterVipCard_R
    {
        public int vipId = 0;
        public string vipCode;
        public int vipCardTypeId = 0;
        public string vipCardTypeName;
        public double givingCent = 0;
        public double givingCoupon = 0;
        public string token;
    }
    #endregion

    #region 注册惠会员注册
    /// <summary>
    /// Repeats most of RegisterVipCard_P but drops publicId and adds typeid, xxfs, engName,
    /// idbegintime and idvaliddate. The two classes are independent, so a field added to one does
    /// not appear in the other.
    /// </summary>
    public class RegisterVipCardZCF_P
    {
        public string mobile;        //1、手机号
        public string vipName;      //2、会员姓名
        public string birthday;       //3、生日
        public int gender = 0;       //4、性別
        public string address;    //5、地址
        public string idcard_code;      //6、证件号码
        public string e_mail;   //7、电子邮箱
        public string openid;   //8、Openid
        public string storecode;   //9、发卡单位代码
        public int vipfromId = 0;   //10、会员信息来源：0会员本人  1导购员
        public int tjrid = 0;       //11、推荐员ID
        public string tjrmobile;   //12、推荐员手机
        public string unionid;       //13、unionid
        public string cph;       //14、车牌号
        /// <summary>
        /// The default 0 is not among the listed values 1 to 3, so an unset typeid stays
        /// distinguishable from a chosen registration type.
        /// </summary>
        public int typeid = 0;                //注册会员类别  1、手机注册  2、POS刷卡  3、消费索取赠券

        //2016-10-4新增字段
        //消息类型
        public string xxfs;
        //证件英文名称
        public string engName;
        public string idbegintime;
        public string idvaliddate;
    }
    #endregion

    #region 会员卡绑定
    /// <summary>
    /// All identifying values are nullable strings, and nothing in this class says which of them
    /// must be present.
    /// </summary>
    public class BindVipCard_P
    {
        public string mobile;      //手机号
        public string vipCode;     //会员卡号
        public string unionId;     //微信Id
        public string plateNo;     //车牌号
        public int publicId = 0;       //公众号Id
    }

    public class BindVipCard_R
    {
        public int vipId = 0;
        public string vipCode;
        public int vipCardTypeId = 0;
        public string vipCardTypeName;
    }
    #endregion

    #region 会员卡解绑
    /// <summary>
    /// Carries the same identifiers as BindVipCard_P except plateNo and publicId.
    /// </summary>
    public class UnBindVipCard_P
    {
        public string mobile;      //手机号
        public string vipCode;     //会员卡号
        public string unionId;     //微信Id
    }
    #endregion

    #region 修改会员卡信息
    /// <summary>
    /// Null strings let a consumer tell an omitted field from one set to "", but gender 0 cannot be
    /// told apart from omission.
    /// </summary>
    public class UpdateVipCard_P
    {
        public int vipId = 0;
        public string vipName;
        public string mobile;
        public string birthday;
        public int gender = 0;
        public string address;
        public string idcard_code;
        public string cph;

        //2016-10-4添加消息类型字段
        public string xxfs;
    }
    #endregion

    #region BOSS系统客户端调用获取客户信息
    /// <summary>
    /// Uses auto-properties instead of fields, so tools that read only fields, or only properties,
    /// treat this class differently from its neighbours.
    /// </summary>
    public class CrmParaminfo
    {
        public int vipId { get; set; }
        public int zjlxid { get; set; }
    }
    /// <summary>
    /// idcard_code starts as "", not null, so this item never carries a null code unless one is
    /// assigned.
    /// </summary>
    public class idcarditem
    {
        public int zjlxid = 0;
        public string idcard_code = "";
    }
    #endregion


    #region 积分业务
    /// <summary>
    /// updateType and jflxid are separate int fields, and protype defaults to 0 when it is not set.
    /// </summary>
    public class Crm_UpdateCent_P
    {
        public int vipId;                       //会员ID
        public double updateCent;               //更新积分数
        public int updateType;                  //积分类型
        public string storecode;                //发送优前商家代码
        public string billId;                //单据号
        public string brief;                 //备注信息
        public int protype = 0;
        public int jflxid = 0;                  //积分类型ID
    }

    /// <summary>
    /// The range bounds default to "", so an unset bound is an empty string rather than null.
    /// </summary>
    public class Crm_CentRecord_P
    {
        public int vipId;
        public string time_Begin = "";
        public string time_End = "";
    }

    #region 积分计算接口
    /// <summary>
    /// Amounts here are double, while Crm_CalcrsaleBillCent_P and _R use decimal. Moving values
    /// between the two needs an explicit cast and may round.
    /// </summary>
    public class Crm_CalcrsaleBillCent_Web_P
    {
        public int vipId;
        public string merchantCode;
        public string merchantName;
        public double amount;
        public string billSerialNumber;
        public string storeCode;
        public string accountDate;
    }

    public class Crm_CalcrsaleBillCent_Web_R
    {
        public int serverBillId;
        public double gainCent;
        public double validCent;
    }
    #endregion

    #region//积分计算接口
    /// <summary>
    /// VipId, BillId and the header values are fields, but ArticleList and PaymentList are
    /// auto-properties with no initializer, so both stay null until assigned.
    /// </summary>
    public class Crm_CalcrsaleBillCent_P
    {
        public int VipId;
        public int BillId;
        public string PosId;
        public string SaleTime;
        public string OrderNo;
        public string StoreCode;
        public List<CRM_VIP_XSJLC> ArticleList { get; set; }
        public List<CRM_VIP_XSJLM> PaymentList { get; set; }
    }
    #endregion

    /// <summary>
    /// Element of ArticleList. decimal keeps base-ten money exact; for example, 0.1 plus 0.2 yields
    /// exactly 0.3, which double cannot represent.
    /// </summary>
    public class CRM_VIP_XSJLC
    {
        public int inx;
        public string ArticleCode;
        public decimal Quantity;
        public decimal SaleMoney;
        public decimal DiscMoney;
    }

    /// <summary>
    /// Element of PaymentList; one entry per payment code and amount.
    /// </summary>
    public class CRM_VIP_XSJLM
    {
        public string PayTypeCode;
        public decimal PayMoney;
    }

    public class Crm_CalcrsaleBillCent_R
    {
        /// <summary>
        /// Uses decimal for GainCent and ValidCent, matching the decimal inputs of the request.
        /// </summary>
        public int ServerBillId;
        public decimal GainCent;
        public decimal ValidCent;
    }

    public class Crm_CentRecord
    {
        public string procdate;     //时间
        public string proctype;     //类型
        public double socredoublsocre = 0;   //积分
        public string storeCode;         //门店代码
        public string storeName;         //门店名称
        public string posId;
        public int billId = 0;
        public string brief;
        public int pointTypeId = 0;
        public string pointTypeName;
    }
    #endregion
    #region 获取优惠券列表

    /// <summary>
    /// Same condType and condValue pair as GetVipCardInfo_P, but here condValue starts as ""
    /// instead of null.
    /// </summary>
    public class Crm_GetCoupon_P
    {
        public int condType = 0;
        public string condValue = "";
        public string couponEndTime = "";
        public int isPark = 0;
    }

    /// <summary>
    /// isexpired is an int flag, not a bool, so values other than 0 and 1 fit the type.
    /// </summary>
    public class Crm_CouponInfo
    {
        public int vipId;
        public int couponType;
        public string couponTypeName;
        public string couponEndTime;
        public double balance;
        public int isexpired;
        public string coupondetail;
    }
    #endregion


    #region 更新优惠券信息

    public class Crm_UpdateCoupon_P
    {
        public string orderNo;
        public int vipId;
        public int couponType;
        public int promotionId;
        public double couponMoney;
        public string couponEndTime;
        public string storecode;
        public string cashier;
        public string brief;
    }

    #endregion

    #region 获取优惠码列表
    /// <summary>
    /// ffdh is the only field in this class with an initializer. Since int already defaults to 0,
    /// it behaves the same as the other int fields.
    /// </summary>
    public class Crm_CouponCodeInfo
    {
        public string couponCode;         //优惠劵密码
        public int codeCouponTypeId;        //优惠码ID
        public int couponType;              //优惠码类型
        public string couponTypeName;        //优惠码类型名称
        public double amount;                 //优惠码面额
        public string beginDate;               //生效日期
        public string endDate;                  //失效日期
        public string storeCode;               //发卡单位代码
        public int status;                     //使用状态 
        public int isExpired;                  //过期标识
        public string codecoupondetails;           //具体详细
        public int ffdh=0;                 //发放单号
    }
    #endregion

    #region 保存优惠码

    /// <summary>
    /// couponCodeList starts as null, so an empty save needs an assigned empty list or a null check
    /// by the consumer.
    /// </summary>
    public class Crm_SaveCouponCode_P
    {
        public int vipId;
        public string orderNo;
        public string storeCode;
        public List<Crm_SaveCouponCodeItem_P> couponCodeList;
    }

    public class Crm_SaveCouponCodeItem_P
    {
        public int codeCouponId;
        public string useBeginDate;
        public string useEndDate;
        public double balance;
        public int offerQuantity;
        public int promId;
        /// <summary>
        /// Because int defaults to 0, leaving wxjlbh unset already gives the value 0.
        /// </summary>
        public int wxjlbh;              //微信记录表编号，不使用时可传0
    }

    #endregion
    #region 获取消费历史

    /// <summary>
    /// Every filter defaults to "" or 0 rather than null, so a consumer cannot tell an unset filter
    /// from one set to those values.
    /// </summary>
    public class Crm_GetSale_P
    {
        public int vipId;
        public string time_Begin = "";
        public string time_End = "";
        public string storeCode = "";
        public string posId = "";
        public int billId = 0;
        public int orderId = 0;
    }

    /// <summary>
    /// items and articleList are two separate line lists, and both start as null.
    /// </summary>
    public class Crm_SaleRecordInfo
    {
        public int orderId;
        public int billId;
        public string posId;
        public int storeId;
        public string storeCode;
        public string storeName;
        public string saleTime;
        public double saleNum;
        public double saleMoney;
        public double gainedCent;
        public double discount;
        public List<Crm_SaleRecordItemInfo> items;

        //消费单中的商品列表
        public List<BillArticle> articleList;
    }

    public class BillArticle
    {
        public int inx;
        public double saleMoney;
        public string articleCode;
        public string contractCode;
        public int contractId;
        public double saleNum;
    }

    public class Crm_SaleRecordItemInfo
    {
        public int inx;
        public int billId;
        public string posId;
        public string storeName;
        public string saleTime;
        public string deptName;
        public string brandName;
        public string articleName;
        public double saleNum;
        public double saleMoney;
        public double gainedCent;
        public double discount;
    }
    #endregion

    #region 获取会员相关类别信息
    /// <summary>
    /// Both lists start as null until they are filled.
    /// </summary>
    public class GetTypeInfo
    {
        //卡类型
        public List<CardType> CardTypeItem = null;
        //消息类型
        public List<MsgType> MsgTypeItem = null;
    }

    /// <summary>
    /// CardType and MsgType have the same shape but are distinct types, so an instance of one
    /// cannot be assigned where the other is expected.
    /// </summary>
    public class CardType
    {
        //卡类型Id
        public int typeId = 0;
        //卡类型名称
        public string typeName = string.Empty;
    }
    //消息类型
    public class MsgType
    {
        //消息类型Id
        public int typeId = 0;
        //消息类型名称
        public string typeName = string.Empty;
    }
    #endregion

    #region  修改：会员卡类型
    public class UpdateCardTypeReq_P
    {
        public int vipId = 0;
    }
    /// <summary>
    /// Both strings start as "", so an unfilled response reads as empty text rather than null.
    /// </summary>
    public class UpdateVipCardTypeResp_R
    {
        public string vipCode = string.Empty;        //会员卡号
        public string vipCardTypeName = string.Empty;    //会员卡类型
    }
    #endregion
}
