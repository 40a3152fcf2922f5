/*
 * Plain data holders for a CRM member card record and for card-type upgrade requests and replies.
 * They have no methods, only public fields. CRM_VIPCARD carries PointsTypeList entries in its
 * PointsTypeInfoList.
 */
using System.Collections.Generic;

namespace ICrmLib.Model.vipCard
{
    /// <summary>
    /// Member card record. List and string fields without an initializer stay null until assigned,
    /// so check the lists before iterating them.
    /// </summary>
    public class CRM_VIPCARD
    {
        public int vipId;
        public string vipCode;
        public int vipCardType;
        public string vipCardTypeName;

        public string validDate;

        public double validPoint;

        public string mobile;
        public string vipName;

        public string jkrq;
        public string unionid;

        public string idCardCode;

        public int gender;

        public string birthday;
        public string address;
        public string email;

        public int storeid;
        public string storecode;

        public string status;

        public double invalidCent;
        public string invalidCentDate;

        public double balance;
        public int couponNum;

        public List<TypeLists> TypeList;//会员权力列表
        public List<CRM_VIPCARD_PointSrore> VipPointList;//会员专享积分商品
        public List<CRM_VIPCARD_Group> VipGroups;
        public List<idCardLists> idCardLists;//会员礼遇权益码
        public List<MessageTypeInfos> MessageTypeInfos;

        /// <summary>
        /// These upgrade and payment fields start at 0 or an empty string rather than null, so a
        /// record with no upgrade data reads as zero or blank.
        /// </summary>
        public double needpoint = 0;

        public int nextvipType = 0;
        public string nextvipTypeName = string.Empty;

        public int upgradeMode = 0;

        public int isPremium = 0;
        public double cardCost = 0;

        public string payDate = string.Empty;
        public string payValidDate = string.Empty;

        public double validPoint_FreeTax;             // 免税积分
        public double validPoint_Tax;                 // 非免税积分

        public double curPeriodMoney;                 // 本期消费金额

        public List<PointsTypeList> PointsTypeInfoList;      //订单类型积分
    }

    /// <summary>
    /// One points category entry. An unset entry reads as id 0, zero points and an empty name.
    /// </summary>
    public class PointsTypeList
    {
        public int PointsTypeId = 0;            // 卡积分分类标识
        public double ValidCent = 0.00;         // 有效积分
        public string PointsTypeName = string.Empty;            // 分类名称
    }
    /// <summary>
    /// Upgrade request carrying only vipId, which is 0 unless the caller sets it.
    /// </summary>
    public class UpdateCardType_P
    {
        public int vipId = 0;
    }

    public class UpdateVipCardType_R
    {
        public string vipCode = string.Empty;
        public string vipCardTypeName = string.Empty;
    }

    #region 查询可升级的所有卡类型
    /// <summary>
    /// Card type entry whose id defaults to 0 and whose name defaults to an empty string.
    /// </summary>
    public class cardType
    {
        public int typeId = 0;
        public string typeName = string.Empty;
    }
    #endregion

    public class CrmVipUpgradeInfo
    {
        public string vipTypeName;
        public int vipType;
        public int bj_now;
        public int bj_next;
        /// <summary>
        /// Both amounts default to 0, so an unset amount cannot be told apart from a real zero.
        /// </summary>
        public double upgradeMoney = 0;

        public double relegationMoney = 0;
    }
}
