using System.Collections.Generic;

namespace ICrmLib.Model.vipCard
{
    /// <summary>
    /// 修改会员启动信息
    /// </summary>
    public class UPDATEVIPINFO_P
    {
        /// <summary>
        /// 会员id(Int型，必填)
        /// </summary>
        public int vipId;
        /// <summary>
        /// 会员姓名(必填)
        /// </summary>
        public string vipName;
        /// <summary>
        /// 会员手机(必填)
        /// </summary>
        public string mobile;
        /// <summary>
        /// 会员生日(可以为空，格式－日期时间类型)
        /// </summary>
        public string birthday;
        /// <summary>
        /// 性别（0、未知；1、男；2、女（int型）-1、更新时忽略）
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
        /// 车牌号(可以为空)；
        /// </summary>
        public string cph;
        /// <summary>
        /// 消息方式(-1、更新时忽略)
        /// </summary>
        public string xxfs;
    }

    /// <summary>
    /// flag is false both when the server reports failure and when the key is absent, since bool
    /// defaults to false. In the request, gender is an int and is always sent, so pass -1 to leave
    /// it unchanged; 0 sets it to unknown.
    /// </summary>
    public class UPDATEVIPINFO_R
    {
        /// <summary>
        /// 1.操作结果
        /// </summary>
        public bool flag;
    }

    /// <summary>
    /// 查询绑定的车牌号
    /// </summary>
    public class CRM_VIP_CARITEM_R
    {
        /// <summary>
        /// 返回车牌集列表
        /// </summary>
        public List<carNoInfo> carNoInfos = null;
    }

    /// <summary>
    /// 车牌集
    /// </summary>
    public class carNoInfo
    {
        /// <summary>
        /// 车牌
        /// </summary>
        public string carNo;
    }

    /// <summary>
    /// 获取微信会员信息
    /// </summary>
    public class CRM_VIP_INFO_P
    {
        /// <summary>
        /// unionid
        /// </summary>
        public string unionid;
    }

    /// <summary>
    /// 绑定(创建)车牌 paramInfo
    /// </summary>
    public class CRM_VIP_CARCONDITION_P
    {
        /// <summary>
        /// unionid
        /// </summary>
        public string unionid;
        /// <summary>
        /// 车牌号【必填】
        /// </summary>
        public string carNo;
        /// <summary>
        /// （必选【1、绑定；2、停车场登记用劵【必选】）
        /// </summary>
        public int type;
    }
}
