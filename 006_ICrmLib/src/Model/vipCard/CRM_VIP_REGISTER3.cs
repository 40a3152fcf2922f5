namespace ICrmLib.Model.vipCard
{
    /// <summary>
    /// 会员注册或绑定推荐人
    /// </summary>
    public class CRM_VIP_REGISTER3_P
    {
        /// <summary>
        /// 会员卡电话(手机号,必填)
        /// </summary>
        public string mobile;
        /// <summary>
        /// 会员姓名(必填)
        /// </summary>
        public string vipName;
        /// <summary>
        /// 会员生日(可以为空，格式－日期时间类型)
        /// </summary>
        public string birthday;
        /// <summary>
        /// 性别(0、未知；1、男；2、女;3、中性)
        /// </summary>
        public int gender;
        /// <summary>
        /// 地址(可以为空)
        /// </summary>
        public string address;
        /// <summary>
        /// 证件号码(可以为空)
        /// </summary>
        public string idcard_code;
        /// <summary>
        /// 邮箱(可以为空)
        /// </summary>
        public string e_mail;
        /// <summary>
        /// 注册店铺datasource
        /// </summary>
        public string openid;
        /// <summary>
        /// 门店编码（可以为空）
        /// </summary>
        public string storecode;
        /// <summary>
        /// 注册来源（int型，可以为空。-1或其他。）
        /// </summary>
        public int vipfromId;
        /// <summary>
        /// 推荐人id(可以为空)
        /// </summary>
        public int tjrid;
        /// <summary>
        /// 推荐人电话(通过手机号查询推荐人，可以为空)
        /// </summary>
        public string tjrmobile;
        /// <summary>
        /// unionid（二选一必填）
        /// </summary>
        public string unionid;
        /// <summary>
        /// 车牌号(必填)
        /// </summary>
        public string plateNo;
        /// <summary>
        /// 公众ID（必填）
        /// </summary>
        public int publicId;
    }
    /// <summary>
    /// Same first four fields as the bind response, plus gift values and a token. Keys missing from
    /// the reply leave numbers at 0 and strings null, so test vipId and token before use.
    /// givingCoupon is a double even though it counts coupons.
    /// </summary>
    public class CRM_VIP_REGISTER3_R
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
        /// <summary>
        /// 礼物赠送的经验值
        /// </summary>
        public double givingCent;
        /// <summary>
        /// 礼物赠送的优惠券
        /// </summary>
        public double givingCoupon;
        /// <summary>
        /// 登录凭证【登录就可以生成】
        /// </summary>
        public string token;
    }
}
