namespace ICrmLib.Model.vipCard
{
    /// <summary>
    /// 创建或绑定会员卡
    /// </summary>
    public class CRM_VIP_BINGDCARD2_P
    {
        /// <summary>
        /// 会员卡电话(必填)
        /// </summary>
        public string mobile;
        /// <summary>
        /// 会员卡号(必填)
        /// </summary>
        public string vipCode;
        /// <summary>
        /// unionId（必填）
        /// </summary>
        public string unionId;
        /// <summary>
        /// 车牌号(必填)
        /// </summary>
        public string plateNo;
        /// <summary>
        /// 身份证号码（必填）
        /// </summary>
        public string idCardCode;
        /// <summary>
        /// 会员姓名（必填）
        /// </summary>
        public string vipName;
        /// <summary>
        /// 公众ID（必填）
        /// </summary>
        public int publicId;
    }
    /// <summary>
    /// Numbers default to 0 and strings to null when the reply omits a key, so a vipId of 0 means
    /// none came back.
    /// </summary>
    public class CRM_VIP_BINGDCARD2_R
    {
        /// <summary>
        /// 会员卡内部编码(Int型)
        /// </summary>
        public int vipId;
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string vipCode;
        /// <summary>
        /// 会员卡类型id
        /// </summary>
        public int vipCardTypeId;
        /// <summary>
        /// 会员卡类型名称
        /// </summary>
        public string vipCardTypeName;
    }
}
