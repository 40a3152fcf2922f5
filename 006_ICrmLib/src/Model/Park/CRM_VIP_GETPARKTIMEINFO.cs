using System.Collections.Generic;

namespace ICrmLib.Model.Park
{
    /// <summary>
    /// 会员列表接口请求参数
    /// </summary>
    public class CRM_VIP_GETPARKTIMEINFO_P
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
        /// 条件值(必选)
        /// 手机号，卡号，vipId,
        /// unionid，车牌，身份证，邮箱
        /// 数字值必须用引号引起来
        /// </summary>
        public string condValue;

        /// <summary>
        /// 公众ID
        /// </summary>
        public int publicId;

        /// <summary>
        /// 门店编码
        /// </summary>
        public string storeCode;
    }
    /// <summary>
    /// 用户停车券信息
    /// </summary>
    public class CRM_VIP_GETPARKTIMEINFO_R
    {
        /// <summary>
        /// 会员Id
        /// </summary>
        public int vipId;
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string vipCode;
        /// <summary>
        /// 会员卡类型
        /// </summary>
        public int vipCardType;
        /// <summary>
        /// 会员卡类型名称
        /// </summary>
        public string vipCardTypeName;
        /// <summary>
        /// 会员名称
        /// </summary>
        public string vipName;
        /// <summary>
        /// 保有价值
        /// </summary>
        public double parkPrice;
        /// <summary>
        /// 停车时长范围信息
        /// </summary>
        public GET_VIP_freeParkTimeInfo freeParkTimeInfo;

        /// <summary>
        /// 满X送相应停车时长的停车时长范围信息
        /// </summary>
        public GET_VIP_shoppingParkTimeInfo shoppingParkTimeInfo;
        /// <summary>
        /// 积分兑换停车时长范围数据
        /// </summary>
        public GET_VIP_pointParkTimeInfo pointParkTimeInfo;

        /// <summary>
        /// 可用券码信息
        /// </summary>
        public List<GET_VIP_codeCouponList> codeCouponList;
    }
}
