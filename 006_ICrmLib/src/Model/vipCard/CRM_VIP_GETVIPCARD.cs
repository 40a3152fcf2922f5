namespace ICrmLib.Model.vipCard
{
    /// <summary>
    /// 获取会员信息
    /// </summary>
    public class CRM_VIP_GETVIPCARD_P
    {
        /// <summary>
        /// 条件类型（必选）
        /// 【1：按手机号
        /// 2：按会员卡号
        /// 3：按会员卡内部码
        /// 4：unionid
        /// 5：按车牌
        /// 6：按身份证号
        /// 7：按邮箱】
        /// </summary>
        public int condType;
        /// <summary>
        /// 条件值(必填)
        /// </summary>
        public string condValue;

    }
    /// <summary>
    /// 会员积分 shopName
    /// </summary>
    public class CRM_VIPCARD_PointSrore
    {
        /// <summary>
        /// Fields are filled by name from the reply; renaming any field stops it from being read.
        /// </summary>
        public int mdid;
        public string mdmc;//shopname 
        /// <summary>
        /// A double, so points may hold fractions.
        /// </summary>
        public double syjf;//scorenum
    }

    /// <summary>
    /// 用户标签 shopName
    /// </summary>
    public class CRM_VIPCARD_Group
    {
        public int GroupId;
        public string GroupName;
    }


    /// <summary>
    /// Int fields read 0 and strings null when their keys are missing.
    /// </summary>
    public class TypeLists
    {
        public int vipType;//gradeinfo.vipType
        public string vipTypeName;//gradeinfo.vipTypeName
        public string vipTypeImg;//gradeinfo.vipTypeImg
        public int currentType;//gradeinfo.currentType
    }

    /// <summary>
    /// idcard_type is an int; a string value in the reply that is not numeric fails the whole
    /// parse.
    /// </summary>
    public class idCardLists
    {
        public int idcard_type;
        public string idcard_name;
        public string idcardCode;
    }

    public class Get_TELVOTIX_CRM_VIP_CARDList_Result
    {
        /// <summary>
        /// Null when the reply has no vipCardInfos key. An empty JSON array gives a zero-length
        /// array.
        /// </summary>
        public CRM_VIPCARD[] vipCardInfos;
    }
}
