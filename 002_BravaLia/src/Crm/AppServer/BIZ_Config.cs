using System;
using NoteLib;
using System.Net.Mail;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// RSAKey类 2016-07-26 3.0156.0001 Add
    /// </summary>
    public class RSAKey
    {
        /// <summary>
        /// Both keys stay null until set, since the properties have no initializer.
        /// </summary>
        public string PrivateKey { get; set; }   //私钥
        public string PublicKey { get; set; } //公钥
    }


    /// <summary>
    /// CRM配置类 2016-07-26 3.0156.0001 Add
    /// </summary>
    public class CrmConfig
    {
        /// <summary>
        /// These are public fields, not properties, and each initializer is the value in effect
        /// until a setting replaces it.
        /// </summary>
        public bool ShowErrorDetail = false;  //2016-07-26 3.0156.0001 Add
        public bool LoadBalance = false;  //是否负载均衡（不支持部分客户的自定义卡号格式等等） //2016-07-26 3.0156.0001 Add
        public bool DbCharSetIsNotChinese = false;  //数据库编码是否是非Windows编码GB2312，true-是非中文编码，但必须兼容GB2312编码（文本取出入库，兼容字符串比较且无需手工转码）。false-Windows简体中文GB2312.   2016-07-28 3.0156.0011 Add
        public bool DesEncryptVipCardTrackSecondly = true;  //2016-07-28 3.0156.0012 Add
        public int NoRecordsAffectedAfterExecSql = 0;  //执行一条Sql语句执行成功后受影响记录行数 config_value:0   2016-07-26 3.0156.0001 Add
        /// <summary>
        /// Because 0 stands for all card types, a real card type id has to be nonzero.
        /// </summary>
        public int CardTypeId = 0;  //默认卡种 0全部  //2016-07-26 3.0156.0001 Add
        public string ProjectCode = "10099"; //项目编号 2016-07-26 3.0156.0001 Add
        public string location = string.Empty; //所在地 2016-07-26 3.0156.0001 Add
        public int userid = 0; //默认用户编号(通用) 2016-07-26 3.0156.0001 Add
        public string username = string.Empty; //默认用户名 2016-07-26 3.0156.0001 Add
        public int storeId = 0; //默认门店ID 2016-07-26 3.0156.0001 Add
        public string customPhone = string.Empty; //默认客服电话 2016-07-26 3.0156.0001 Add
        public string notVaildType = string.Empty; //券未验证允许券模式 2016-07-26 3.0156.0001 Add
        public int projectVersion = 0; //项目所使用版本 0标准 1无虚拟会员卡 2、3定制版本 2016-07-26 3.0156.0001 Add
        public bool IsBFCRM10 = true; //是否使用默认CRM1.0系统
        public bool IsPhoneJM = false; //手机号码加密传输
        public int WxCacheType = 0; //微信自带缓存类型（0-自己的数据库缓存；1-.Net缓存静态变量缓存；2-Platform微信Api本地缓存优化功能）
        public bool IsWxCacheDisable = false; //是否禁用微信自带缓存
        /// <summary>
        /// A value of 120 minutes equals two hours.
        /// </summary>
        public int WxCacheTimeMin = 120; //微信自带缓存已缓存时间（单位分钟）
        public bool IsUseTelvotixConfigCenter = true; //是否使用Platform配置中心，无需配置文件配置CRM连接信息
        /// <summary>
        /// The default is the text "0", not an empty string, so an empty check does not treat it as
        /// unset. cardtk_kmid below works the same way.
        /// </summary>
        public string fxdw = "0"; //发行单位 2016-07-28 3.0156.0012 Add
        public string appId = string.Empty; //微信AppId，使用AppServer途径获取  //2016-07-28 3.0156.0012 Add
        public string addSerial = string.Empty; //方正SMS短信追加员工ID码 2016-07-28 3.0156.0012 Add
        public string cardtk_kmid = "0"; //会员卡点数科目编号 2016-07-28 3.0156.0012 Add
        public int VerifyTime = 0; //防重下单时间间隔 //2016-07-28 3.0156.0012 Add
        public int NoPrizeLevelId = -1; //未中奖编号 //2016-07-28 3.0156.0012 Add
        public string msg_templateCode = string.Empty; //短信标准模板标识码（XXOO_NORMAL） //2016-07-28 3.0156.0012 Add
        public string msg_templateCode_CardZZ = string.Empty; //短信会员卡赠增送模板标识码 //2016-07-28 3.0156.0012 Add
        public int cardShowDay = 0; //会员卡有效期下浮天数(单位天,默认0不下浮) 2016-07-28 3.0156.0012 Add
        public bool IsCouponVaildTime = true;//优惠券有效时间截取判断 //2016-09-02 3.016.0002 Add

        //2016-07-22 Crm远程接口配置
        //及领取优惠券key和密钥
        public string Crmurl = string.Empty;
        public string CrmKey = string.Empty;
        public string CrmSecret = string.Empty;


        //2016-07-26 3.0156.0001 Add  Api访问控制
        //及验证Api接口Key和密钥
        public string DZYZurl = string.Empty;
        public string DZYZKey = string.Empty;
        public string DZYZSecret = string.Empty;
        public string DZYZAPPID = string.Empty; //2016-07-28 3.0156.0012  微信AppID
    }
    /// <summary>
    /// ERP接口配置
    /// </summary>
    public class ErpConfig
    {
        public string Erpurl = string.Empty;
        public string ErpKey = string.Empty;
        public string ErpSecret = string.Empty;
    }




    /// <summary>
    /// 微信支付类
    /// </summary>
    public class WXZFConfig
    {
        public int publicid = 0; //微信公众平台id
        public int storeId = 0; //门店
        public string appId = string.Empty; //微信公众号 appid
        public string MCHID = string.Empty; //商户的微信账号
        public string KEY = string.Empty; //密钥
        public string SSLCERT_PATH = string.Empty; //微信支付证书路径
        public string SSLCERT_PASSWORD = string.Empty; //p12文件
        public string WechatPayUrl = string.Empty; //应用域名 ---地址
        public string WechatLimitPay = string.Empty; //禁止信用卡支付

        public string Sub_Appid = string.Empty; //appid
        public string sub_mch_id = string.Empty;//商户的微信账号

        /// <summary>
        /// The payment kind is stored as text, so it is compared against "0" or "1", not against
        /// numbers.
        /// </summary>
        public string BankType = string.Empty; //支付类型 0微信支付 1支付宝支付
    }


    /// <summary>
    /// 停车类
    /// </summary>
    public class ParkConfig
    {
        public int publicid = 0; //公众平台id
        public int storeId = 0; //门店

        public string interfaceParkUrl = string.Empty; //停车服务域名 没用
        //2016-07-28 3.0156.0012
        public string ParkingUrl = string.Empty; //停车地址
        public string ParkingKey = string.Empty; //key
        public string ParkingUser = string.Empty; //用户
        public string ParkingPsw = string.Empty; //密码
        public string ParkingHost = string.Empty; //主机
        public string ParkingVer = string.Empty; //版本
        public string ParkingcommKey = string.Empty; //通讯密钥
        /// <summary>
        /// The car-park type codes are also held as text and compared as "0", "1" or "2".
        /// </summary>
        public string ParkingType = string.Empty; //停车场类型 0停车场 1天安 2汉邦
        public string ParkParkCode = string.Empty; //停车场编号
        public string ParkbusinesserCode = string.Empty; // 商户编号
        public string ParkSignKey = string.Empty; //签名key
        public string ParkLoginUrl = string.Empty; //停车登录获取token的地址
        /// <summary>
        /// Unlike ParkingType, this flag is an int, so 0 and 1 are compared as numbers here.
        /// </summary>
        public int ParkIsOtherPay = 0; //是否支付支付方式pc还是APP，0为pc支付，1为app支付
        public string ParkOtherPayAppid = string.Empty; //支付方式，为APPid
        public string ParkOtherPayPath = string.Empty; //支付跳转页，用于app
        public int ParkPlateType = 0; //停车场识别牌方式 0平台识别 1第三方识别
    }
    /// <summary>
    /// Unlike the other settings classes, these fields have no initializer, so each one stays null
    /// until it is assigned. String checks on them must allow for null as well as empty.
    /// </summary>
    public class NoteConfig
    {
        public string appUrl;
        public string appKey;
        public string appSecret;
        public string SignName;
        public string NoteType; //1:normal;2:verfy;3:smsVoice
        public string SignatureMethod;
        public string SignatureVersion;
        public string Format;
        public string Version;
        public string RegionId;
        public string sendmsg_type;
        public string AccessKeyId;
        public string Action;
    }
    /// <summary>
    /// 图片地址类
    /// </summary>
    public class ImageConfig
    {
        public string TelvotixImageUrl = string.Empty; //Platform的图片服务器服务域名
        public string TelvotixImageScrect = string.Empty; //Platform的图片服务器服务域名通讯密钥
        public string BaseUrl_Wide = string.Empty; //本地互联网多个站点重复文件访问域名
        public string BaseDir_Wide = string.Empty; //本地互联网多个站点重复文件存储目录
        public string BaseUrl_Local = string.Empty; //本地Intranet访问域名
        public string BaseDir_Local = string.Empty; //本地文件存储目录
        public string BaseUrl_Link = string.Empty; //本地访问域名（100次跳转）
    }

    /// <summary>
    /// 百度离线地图参数
    /// </summary>
    public class BDConfig
    {
        /// <summary>
        /// These four fields also start as null rather than empty, so an unset value reads as null.
        /// </summary>
        public string APPURL;
        public string appID;
        public string appKey;
        public string appSecret;
    }
    /// <summary>
    /// 测试数据库配置类
    /// </summary>
    public class DbConfig
    {

    }
    /// <summary>
    /// 会员卡积分调整等操作请求数据（AppServerPro->COM服务器）
    /// </summary>
    public class BaseClass
    {
        /// <summary>
        /// This is a 32-bit int, so any code above 2,147,483,647 cannot be held here.
        /// </summary>
        public int jlbh = 0; //会员卡IC卡内码或储值卡内码，临时申请的会员卡卡号
        /// <summary>
        /// The sign carries the direction. For example, +50 is an adjustment of 50 points and -50 a
        /// consumption of 50.
        /// </summary>
        public int curVal = 0; //申请的积分方向(正：积分调整，负：积分消费)
    }
    public class CrmServerPubData
    {
        /// <summary>
        /// Eight bytes is the key length DES takes, so a replacement key must keep that length.
        /// </summary>
        public byte[] DesKey = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
    }
}
