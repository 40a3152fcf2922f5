/*
 * Plain data shapes for a CRM app server. They cover VIP identity documents, email updates, in-app
 * messages, flight changes, duty-free allowance, POS request and response envelopes, SMS sending,
 * VIP upgrade tiers and verification codes. None of the classes has behaviour. Several are meant
 * to be used together: Messagelist wraps a list of messageitem, messagedetail repeats
 * messageitem's fields and adds Content, CrmVipGroupInfos holds a list of CrmVipUpgradeRules, and
 * PosParamInfo carries a payload object in Params_json. The only initialised values are bj_now and
 * bj_next, both 0.
 */
using System.Collections.Generic;
using System.Web;
using System.Data.SqlClient;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// wap端个人中心vip信息类
    /// </summary>
    public class crminfo
    {
 
    }
    /// <summary>
    /// Describes one identity document of a VIP. The numeric idcard_type travels together with its
    /// display name idcard_name. Both the validity date and the issue date are plain strings, so
    /// parsing and format are left to whoever fills and reads them.
    /// </summary>
    public class VipIdCardList
    {
        /// <summary>
        ///证件类型
        /// </summary>
        public int idcard_type { get; set; }
        /// <summary>
        /// 证件类型名称
        /// </summary>
        public string idcard_name { get; set; }
        /// <summary>
        /// 证件代码
        /// </summary>
        public string idcardCode { get; set; }
        /// <summary>
        /// 证件有效期
        /// </summary>
        public string validDate { get; set; }
        /// <summary>
        /// 中文姓名
        /// </summary>
        public string vipName { get; set; }
        /// <summary>
        /// 英文姓名
        /// </summary>
        public string eName { get; set; }
        /// <summary>
        /// 证件签发日期
        /// </summary>
        public string begindate { get; set; }
      
        
    }
    /// <summary>
    /// Input for changing a VIP's identity document. Unlike VipIdCardList, it carries only the
    /// numeric type code and no type name, and no Chinese name field.
    /// </summary>
    public class UpdateVipIdInfo
    {
        /// <summary>
        /// 证件类型编码
        /// </summary>
        public int typeId { get; set; }
        /// <summary>
        /// 证件号码
        /// </summary>
        public string cardCode { get; set; }
        /// <summary>
        /// 证件有效期
        /// </summary>
        public string cardValidDate { get; set; }
        /// <summary>
        /// 英文姓名
        /// </summary>
        public string engName { get; set; }
        /// <summary>
        /// 证件签发日期
        /// </summary>
        public string begindate { get; set; }
      
    }
    /// <summary>
    /// Carries only the new email address as a string, with no VIP identifier of its own.
    /// </summary>
    public class UpdateVipEmailInfo
    {
        /// <summary>
        /// email
        /// </summary>
        public string email { get; set; }

    }
    public class Messagelist
    {
        /// <summary>
        /// There is no initialiser, so mesList stays null until it is assigned; readers must handle
        /// null as well as an empty list.
        /// </summary>
        public List<messageitem> mesList { get; set; }
       
    }
    /// <summary>
    /// Lookup key for flight information. It uses public fields rather than properties, unlike most
    /// classes here.
    /// </summary>
    public class WeChatGetFly
    {
        public string idNo;
        public string vipName;
    }
    /// <summary>
    /// Pairs the old and new flight number and time for one document number. All times are strings,
    /// so no date validation happens at this level.
    /// </summary>
    public class WeChatUpdateFlyInfo 
    {
        /// <summary>
        /// 证件号
        /// </summary>
        public string idNo{get;set;}
        /// <summary>
        /// 原航班号
        /// </summary>
        public string oldFlyNo { get; set; }
        /// <summary>
        /// 新航班号
        /// </summary>
        public string newFlyNo{get;set;}
        /// <summary>
        /// 原航班时间
        /// </summary>
        public string oldFlyTime{get;set;}
        /// <summary>
        /// 修改后的航班时间
        /// </summary>
        public string newFlyTime{get;set;}

    }
    /// <summary>
    /// One entry of flight-change history, tied to a document number and a pickup number.
    /// </summary>
    public class WeChatGetFlyHistoryInfo
    {
        /// <summary>
        /// 证件号
        /// </summary>
        public string idNo { get; set; }
        /// <summary>
        /// 新航班号
        /// </summary>
        public string newFlyNo { get; set; }
        /// <summary>
        /// 提货单
        /// </summary>
        public string pickupNo { get; set; }
        /// <summary>
        /// 新航班时间
        /// </summary>
        public string newFlyTime { get; set; }
    }
    //消息列表
    public class messageitem
    {
        /// <summary>
        /// id
        /// </summary>
        public int JLBH { get; set; }
        /// <summary>
        /// 消息标题
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 副标题
        /// </summary>
        public string subTitle { get; set; }
        /// <summary>
        /// 发送时间
        /// </summary>
        public string sendTime { get; set; }
        /// <summary>
        /// 是否阅读--1--已阅读，0--
        /// </summary>
        public int status { get; set; }
    }
        //消息详情
    public class Messageinfo
    {
        /// <summary>
        /// id
        /// </summary>
        public int jlbh { get; set; }
    }
        
    //通用参数
    public class PosParamInfo
    {

        /// <summary>
        /// Request envelope fields. Every field is a string except Params_json.
        /// </summary>
        public string sys_key { get; set; }
        public string timestamp { get; set; }
        public string format { get; set; }
        public string version { get; set; }
        public string sign { get; set; }
        /// <summary>
        /// Declared as object, so any payload class can be assigned, such as PosParamInfo_Json or
        /// PosUpdateVipflyinfo_P.
        /// </summary>
        public object Params_json { get; set; }
        public string requestId { get; set; }
        public string token { get; set; }
       

    }

    /// <summary>
    /// Payload keyed by store code and by ddly and ddlx. It identifies a person by idType and idNo,
    /// plus a pickup name.
    /// </summary>
    public class PosParamInfo_Json
    {
        public string storeCode { get; set; }
        public string ddly { get; set; }
        public string ddlx { get; set; }
        /// <summary>
        /// The document type is an int here, matching GetEDinfo and PosUpdateVipflyinfo_P.
        /// </summary>
        public int idType { get; set; }
        public string idNo { get; set; }
        public string pickupName { get; set; }


    }
    /// <summary>
    /// Same five members as messageitem plus Content. A list entry can therefore be mapped field by
    /// field into a detail, with the body added separately.
    /// </summary>
    public class messagedetail
    {
        /// <summary>
        /// id
        /// </summary>
        public int JLBH { get; set; }
        /// <summary>
        /// 消息标题
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 副标题
        /// </summary>
        public string subTitle { get; set; }
        /// <summary>
        /// 发送时间
        /// </summary>
        public string sendTime { get; set; }
        /// <summary>
        /// 是否阅读--1--已阅读，0--
        /// </summary>
        public int status { get; set; }
        /// <summary>
        /// 消息内容
        /// </summary>
        public string Content { get; set; }
    }
    /// <summary>
    /// Generic response. Code is a string rather than a number, and Data is an object, so callers
    /// must convert it to the shape they expect.
    /// </summary>
    public class PosReturnParam
    {
        public string Code { get; set; }
        public string Msg { get; set; }
        public object Data { get; set; }
    }
    /// <summary>
    /// Used and remaining amounts are stored as double. Sums of binary floating-point values can
    /// differ slightly from decimal amounts; for example, 0.1 + 0.2 does not equal 0.3 exactly.
    /// </summary>
    public class PosParamInfo_R
    {
        /// <summary>
        /// 已用免税额
        /// </summary>
        public double taxedMoney { get; set; }
        /// <summary>
        /// 剩余免税额
        /// </summary>
        public double unUseTaxMoney { get; set; }
    }
    /// <summary>
    /// Identifies a person by document type, document number and name.
    /// </summary>
    public class GetEDinfo
    {
        /// <summary>
        /// 证件类型
        /// </summary>
        public int idType { get; set; }
        /// <summary>
        /// 证件号
        /// </summary>
        public string idNo { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string vName { get; set; }
    }
    /// <summary>
    /// Shares its leading members with PosParamInfo_Json but has passengerName instead of
    /// pickupName. It adds the new flight number and date next to the old ones.
    /// </summary>
    public class PosUpdateVipflyinfo_P
    {
        public string storeCode { get; set; }
        public string ddly { get; set; }
        public string ddlx { get; set; }
        public int idType { get; set; }
        public string idNo { get; set; }
        public string passengerName { get; set; }
        public string flightNo { get; set; }
        public string flightDate { get; set; }
        public string oldFlightNo { get; set; }
        public string oldFlightDate { get; set; }

    }
    /// <summary>
    /// Full flight and passenger record, with every member except idType held as a string.
    /// </summary>
    public class PosParamFlyInfo_R
    {
        public string storeCode { get; set; }
        public string ddly { get; set; }
        public string ddlx { get; set; }
        public string sktno { get; set; }
        public string orderNo { get; set; }
        /// <summary>
        /// jlbh is a string here, while messageitem and Messageinfo hold the same-named record id
        /// as an int.
        /// </summary>
        public string jlbh { get; set; }
        public int idType { get; set; }
        public string idNo { get; set; }
        public string passengerName { get; set; }
        public string nationality { get; set; }
        public string birthday { get; set; }
        public string permitplace { get; set; }
        public string local { get; set; }
        public string leaveDate { get; set; }
        public string pickupName { get; set; }
        public string flightNo { get; set; }
        public string flightDate { get; set; }
        public string deptAirportCode { get; set; }
        public string destAirportCode { get; set; }
        public string deptAirportName { get; set; }//出发机场
        public string destAirportName { get; set; }//到达机场
        public string deptTime { get; set; }

    }
    /// <summary>
    /// Outgoing SMS data. mobile and Mobile are two separate properties that differ only in case,
    /// so setting one leaves the other null.
    /// </summary>
    public class SendShortCode
    {

        public string TemplateParam { get; set; }
        public string TemplateCode { get; set; }
        public string sendName { get; set; }
        public string mobile { get; set; }
        public string Content { get; set; }
        public string SignName { get; set; }
        public string Mobile { get; set; }
        public string message { get; set; }
        //消息类型
        public int messageType {get;set;}
    }
    /// <summary>
    /// Groups a note with the list of upgrade rules. Both are public fields with no initialiser, so
    /// the list is null until assigned.
    /// </summary>
    public class CrmVipGroupInfos
    {
        /// <summary>
        /// 备注
        /// </summary>
        public string note;
        /// <summary>
        /// vip升级规则
        /// </summary>
        public List<CrmVipUpgradeRules> vipTypeList;
    }

    /// <summary>
    /// One VIP tier. Because bj_now and bj_next start at 0, a rule built without setting them reads
    /// as a 0 standard and not as absent. The -1 markers for a missing tier or a top tier must be
    /// assigned explicitly.
    /// </summary>
    public class CrmVipUpgradeRules
    {
        /// <summary>
        /// vip类型名称
        /// </summary>
        public string vipTypeName;
        /// <summary>
        /// vip类型
        /// </summary>
        public int vipType;
        /// <summary>
        /// 标签图片
        /// </summary>
        public string img;
        /// <summary>
        /// 当前标准：0，-1：表示无此类型
        /// </summary>
        public int bj_now=0;
        /// <summary>
        /// 下一个标准：0，-1：表示最高级没有下一级
        /// </summary>
        public int bj_next=0;
    }
    //短信内容
    public class sendinfo
    {
        /// <summary>
        /// 验证码
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        public int minute { get; set; }
    }

}
