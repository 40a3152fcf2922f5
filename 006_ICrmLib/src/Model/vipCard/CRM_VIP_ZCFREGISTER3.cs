using System.Collections.Generic;

namespace ICrmLib.Model.vipCard
{
    /// <summary>
    /// 会员证件类型查询结果
    /// </summary>
    public class CRM_VIP_ZMCARDTYPE_R
    {
        /// <summary>
        /// 证件类型
        /// </summary>
        public List<cardType> iDTypeInfos = null;

        /// <summary>
        /// Stays null when the reply omits it; check before iterating.
        /// </summary>
        public List<MessageTypeInfos> MessageTypeInfos = null;
    }

    /// <summary>
    /// The initializers give 0 and an empty string for keys the reply leaves out.
    /// </summary>
    public class MessageTypeInfos
    {
        /// <summary>
        /// 信息类型编号
        /// </summary>
        public int typeId = 0;

        public string typeName = string.Empty;

        /// <summary>
        /// An int flag, not a bool, so the reply must send a number here.
        /// </summary>
        public int isSelected = 0;
    }
    /// <summary>
    /// 会员证件类型查询主方法入参
    /// </summary>
    public class CRM_VIP_ZMCARDTYPE_P
    {

    }

    /// <summary>
    /// Unset int fields are sent as 0. For idcard_type, 0 means 身份证 per the list below, so set it
    /// when another type is meant. xxfs is a string holding "1" or "2", and the two dates are
    /// yyyyMMdd strings.
    /// </summary>
    public class CRM_VIP_ZCFREGISTER3_P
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
        /// 是否接收推广信息(⒈接收 2不接收)
        /// </summary>
        public string xxfs;
        /// <summary>
        /// 证件类型(可选，默认传1，目前有8种类型
        /// 0、身份证,1、驾驶证,2、护照,3、零时身份证,4、户口簿,5、士兵证,6、台湾通行证,7、社保卡,8、银行卡）
        /// </summary>
        public int idcard_type;
        /// <summary>
        /// 姓名(证件号ecode）
        /// </summary>
        public string eName;

        /// <summary>
        /// 证件起始日期（证件号的起始日期yyyyMMdd）
        /// </summary>
        public string IdBeginDate;
        /// <summary>
        /// 证件有效期（yyyyMMdd）
        /// </summary>
        public string YXQ;
    }

    /// <summary>
    /// Same shape as CRM_VIP_REGISTER3_R but a separate type, so changing one does not change the
    /// other.
    /// </summary>
    public class CRM_VIP_ZCFREGISTER3_R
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

    /// <summary>
    /// validDate and beginDate stay as received strings; nothing here parses or checks them.
    /// </summary>
    public class CRM_VIP_VipIdCardList_R
    {
        /// <summary>
        /// 证件类型
        /// </summary>
        public int idcard_type;
        /// <summary>
        /// 证件名称
        /// </summary>
        public string idcard_name;
        /// <summary>
        /// 证件号码
        /// </summary>
        public string idcardCode;
        /// <summary>
        /// 证件有效期
        /// </summary>
        public string validDate;
        /// <summary>
        ///  姓名
        /// </summary>
        public string vipName;
        /// <summary>
        /// 姓名（证件拼写）
        /// </summary>
        public string eName;
        /// <summary>
        /// 证件起始日期
        /// </summary>
        public string beginDate;
    }

    /// <summary>
    /// Both ints are always sent, 0 when unset.
    /// </summary>
    public class CRM_VIP_GetVipIdInfo_P
    {
        /// <summary>
        /// 会员id(Int型，必填)
        /// </summary>
        public int vipId;
        /// <summary>
        /// 证件类型(Int型，必填)
        /// </summary>
        public int zjlxid;
    }

    /// <summary>
    /// Every field is required. The name key is written exactly as eNAME, while the registration
    /// request writes eName.
    /// </summary>
    public class UpdateVipIdInfo_P
    {
        /// <summary>
        /// 会员id(必须的，int型)
        /// </summary>
        public int vipId;
        /// <summary>
        /// 证件类型(必须的，int型)
        /// </summary>
        public int zjlxid;
        /// <summary>
        /// 证件号码(必须的，字符串)
        /// </summary>
        public string idcard_code;
        /// <summary>
        /// 证件有效期(必须的，yyyyMMdd  (字符串))
        /// </summary>
        public string validDate;
        /// <summary>
        ///  姓名(必须的，字符串)
        /// </summary>
        public string vipName;
        /// <summary>
        /// 姓名（证件拼写，必须的，字符串）
        /// </summary>
        public string eNAME;
        /// <summary>
        /// 证件起始日期(必须的，yyyyMMdd  (字符串)）
        /// </summary>
        public string beginDate;
    }

    /// <summary>
    /// false when the key is absent as well as on failure.
    /// </summary>
    public class UPDATEVIPIDINFO_R
    {
        /// <summary>
        /// 1.操作结果
        /// </summary>
        public bool flag;
    }

    /// <summary>
    /// The email key keeps its underscore: "e_mail".
    /// </summary>
    public class UPDATEVIPEMAIL_P
    {
        /// <summary>
        /// 会员id(Int型，必填)
        /// </summary>
        public int vipId;
        /// <summary>
        /// 会员邮箱(必填)
        /// </summary>
        public string e_mail;
    }

    /// <summary>
    /// false when the key is absent as well as on failure.
    /// </summary>
    public class UPDATEVIPEMAIL_R
    {
        /// <summary>
        /// 1.操作结果
        /// </summary>
        public bool flag;
    }

    /// <summary>
    /// 短信列表 P
    /// </summary>
    public class GETMESSAGELIST_P
    {
        /// <summary>
        /// 会员ID
        /// </summary>
        public int vipId;
    }

    /// <summary>
    /// 短信列表 R
    /// </summary>
    public class MESSAGELIST_R
    {
        /// <summary>
        /// 消息明细列表
        /// </summary>
        public List<messagelist> messages;
    }


    /// <summary>
    /// 推送消息列表
    /// </summary>
    public class messagelist
    {
        /// <summary>
        /// 消息编号
        /// </summary>
        public int JLBH;
        /// <summary>
        /// 消息类型标题
        /// </summary>
        public string Title;
        /// <summary>
        /// 主要内容
        /// </summary>
        public string subTitle;
        /// <summary>
        /// 发送日期
        /// </summary>
        public string sendTime;
        /// <summary>
        /// 消息状态(是否已读0否 1是)
        /// </summary>
        public int status;
    }


    /// <summary>
    /// 短信详情 P
    /// </summary>
    public class MESSAGEINFO_P
    {
        /// <summary>
        /// 消息id
        /// </summary>
        public int JLBH;
    }

    /// <summary>
    /// 短信详情 R
    /// </summary>
    public class MESSAGEINFO_R
    {
        /// <summary>
        /// 消息编号
        /// </summary>
        public int JLBH;
        /// <summary>
        /// 消息类型标题
        /// </summary>
        public string Title;
        /// <summary>
        /// 主要内容
        /// </summary>
        public string subTitle;
        /// <summary>
        /// 发送日期
        /// </summary>
        public string sendTime;
        /// <summary>
        /// 消息状态(是否已读0否 1是)
        /// </summary>
        public int status;
        /// <summary>
        /// 消息内容
        /// </summary>
        public string Content;
    }

    /// <summary>
    /// 发送短信
    /// </summary>
    public class SendShortCode_P
    {
        /// <summary>
        /// 短信模板的参数列表
        /// </summary>
        public string TemplateParam;
        /// <summary>
        /// 短信签名
        /// </summary>
        public string SignName;
        /// <summary>
        /// 短信模板类型
        /// </summary>
        public string TemplateCode;
        /// <summary>
        /// 手机号
        /// </summary>
        public string Mobile;
        /// <summary>
        /// 短信内容
        /// </summary>
        public string Content;
        /// <summary>
        /// 接收人
        /// </summary>
        public string mobile;
        /// <summary>
        /// 需发送数据内容
        /// </summary>
        public string message;
        /// <summary>
        /// 1短信
        /// </summary>
        public int messageType;
    }

    /// <summary>
    /// false when the key is absent as well as on failure.
    /// </summary>
    public class SendShortCode_R
    {
        /// <summary>
        /// 1.操作结果
        /// </summary>
        public bool flag;
    }

    /// <summary>
    /// GetVIPGroupInfo_P
    /// </summary>
    public class GetVIPGroupInfo_P
    {
        /// <summary>
        /// 会员id(必选)
        /// </summary>
        public int vipId;
    }

    /// <summary>
    /// note and both lists are null when the reply leaves them out.
    /// </summary>
    public class CrmVipGroupInfo_R
    {
        public string note;
        public List<CrmVipUpgradeRule> vipTypeList;
        public List<CrmVipGroupInfo> vipGroups;
    }

    public class CrmVipGroupInfo
    {
        public int GroupId;
        public string GroupName;
    }


    public class CrmVipUpgradeInfo_R
    {
        public string note;
        /// <summary>
        /// Null when the reply has no vipTypeList key.
        /// </summary>
        public List<CrmVipUpgradeInfo> vipTypeList;

    }

    /// <summary>
    /// bj_now and bj_next are ints; a fractional value in the reply fails the parse.
    /// </summary>
    public class CrmVipUpgradeRule
    {
        public string vipTypeName;
        public int vipType;
        public string img;
        public int bj_now;
        public int bj_next;
    }


    /// <summary>
    /// vipGroupList goes out as an array of {"GroupId": n}. A null list is sent as null, an empty
    /// list as [].
    /// </summary>
    public class CheckVipGroup_P
    {

        public int vipId;

        public List<VipGroupInfo> vipGroupList;
    }
    public class VipGroupInfo
    {

        public int GroupId;
    }

    /// <summary>
    /// false when the key is absent as well as on a negative answer.
    /// </summary>
    public class checkVipGroups_R
    {
        public bool result;
    }
}
