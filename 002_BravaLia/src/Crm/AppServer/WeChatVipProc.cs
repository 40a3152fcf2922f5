/*
 * Declares plain data types for the WeChat member service: member info with its card, coupon and
 * upgrade fields, coupon entries in three shapes, point-gift results, member-update requests, a
 * settings holder with application id and key fields, and a holder for host, directory and
 * identity values. The types carry no logic. Constructors only set defaults, mostly empty strings,
 * zero, null or DateTime.MinValue, so a field that is never filled has a known value. Lists are
 * left null by the constructors, so a caller must create one before adding to it.
 */
using System;
using System.Web;
using System.Data.Common;
using System.Collections.Generic;

using Newtonsoft.Json;

using BravaLia.Pub;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// One entry of WeChatUpdateMemberInfo.updateList; the class has no constructor, so value
    /// starts null and the numbers start at 0.
    /// </summary>
    public class UpdateMember
    {
        /// <summary>
        /// 类型： 值
        /// 如果值是0 则windows服务器 成功后  对应的url为空 编码为 success
        /// </summary>
        public int lxid { get; set; }
        /// <summary>
        /// 更新后的信息值
        /// </summary>
        public string value { get; set; }
        /// <summary>
        /// 增送积分
        /// </summary>
        public double zsjf { get; set; }
        /// <summary>
        /// 增送积分可修改次数
        /// </summary>
        public int xgcs { get; set; }
    }
     
     /// <summary>
    /// 百度图片识别
    /// </summary>
    public class WeChatBaiDuOcr
    {
        /// <summary>
        /// APPURL has no summary but is set to empty with the other three settings; the constructor
        /// repeats the field initialisers, so an instance holds no settings until the caller
        /// assigns them.
        /// </summary>
        public string APPURL = string.Empty;
        /// <summary>
        /// 应用ID
        /// </summary>
        public string APP_ID = string.Empty;
        /// <summary>
        /// 应用的API Key
        /// </summary>
        public string API_KEY = string.Empty;
        /// <summary>
        /// 应用的Secret Key
        /// </summary>
        public string SECRET_KEY = string.Empty;


        public WeChatBaiDuOcr()
        {
            APPURL = string.Empty;
            APP_ID = string.Empty;
            API_KEY = string.Empty;
            SECRET_KEY = string.Empty;
        }
    }

    /// <summary>
    /// Has no constructor, so jlbh starts at 0 and gzjs and SupplyCentList start null.
    /// </summary>
    public class WeChatGetVipsendCent
    {
        /// <summary>
        /// 记录号
        /// </summary>
        public int jlbh { get; set; }
        /// <summary>
        /// The list holds one WeChatSupplyCent per gift line and is null until a caller assigns it.
        /// </summary>
        public System.Collections.Generic.List<WeChatSupplyCent> SupplyCentList { get; set; }
        /// <summary>
        /// 增送积分规则说明
        /// </summary>
        public string gzjs { get; set; }
    }

    /// <summary>
    /// Element type of WeChatGetVipsendCent.SupplyCentList; with no constructor its members keep
    /// the language defaults of 0.
    /// </summary>
    public class WeChatSupplyCent
    {
        /// <summary>
        /// 积分-》积分任务id    优惠券-》优惠券规则
        /// </summary>
        public int TypeId { get; set; }
        /// <summary>
        /// 增加的积分数量
        /// </summary>
        public double SupplyCent { get; set; }

        /// <summary>
        /// 更新次数
        /// </summary>
        public int UpdateNum { get; set; }
    }


   
    
    /// <summary>
    /// Groups host, directory, password and WeChat identity values in one object; the constructor
    /// sets every string to empty and both ints to 0.
    /// </summary>
    public class WeChatGetPath
    {
        public string sIP_PUB { get; set; }

        public string sPSWD { get; set; }
        public string sDIR { get; set; }
        public string sIP_NET { get; set; }
        public string OPENID { get; set; }
        public string UNIONID { get; set; }

        public int PUBLICID { get; set; }

        public int HYID { get; set; }
        public WeChatGetPath()
        {
            sIP_PUB = string.Empty;
            sPSWD = string.Empty;
            sDIR = string.Empty;
            sIP_NET = string.Empty;
            OPENID = string.Empty;
            UNIONID = string.Empty;
            PUBLICID = 0;
            HYID = 0;
        }
    }

    /// <summary>
    /// 获取会员信息内容
    /// </summary>
    public class WeChatGetVipInfo
    {
        /// <summary>
        /// VipCardTypeLists, IdCardList and PointsTypeInfoList are public fields rather than
        /// properties, and the constructor leaves them null.
        /// </summary>
        public System.Collections.Generic.List<TypeList> VipCardTypeLists;

        public System.Collections.Generic.List<idCardLists> IdCardList;

        public System.Collections.Generic.List<PointsTypeList> PointsTypeInfoList;

        /// <summary>
        /// 会员卡卡号
        /// </summary>
        public string vipNo { get; set; }
        /// <summary>
        /// 会员卡ID号
        /// </summary>
        public int HYID { get; set; }
        /// <summary>
        /// 会员积分
        /// </summary>
        public double point { get; set; }
        /// <summary>
        /// 二维码
        /// </summary>
        public string icon { get; set; }
        /// <summary>
        /// 会员卡类型 
        /// </summary>
        public int vipType { get; set; }

        public string vipName { get; set; }


        public string vipTypeName { get; set; }

        public int bj_ffk { get; set; }
        /// <summary>
        /// 会员卡类型图片
        /// </summary>
        public string vipTypeImg { get; set; }
        /// <summary>
        /// 会员卡余额
        /// </summary>
        public double balance { get; set; }
        /// <summary>
        /// 会员卡条码
        /// </summary>
        public string qrCode { get; set; }
        /// <summary>
        /// 性别
        /// </summary>
       
        public int sex { get; set; }

        public string mobile { get; set; }

        /// <summary>
        /// 身份证 一代身份证传 15位 二代身份证传 18位
        /// </summary>
        public string IDNumber { set; get; }

        public string addr { get; set; }

        public string postCode { get; set; }
        /// <summary>
        /// 会员卡有效期
        /// </summary>
        public DateTime validDate { get; set; }

        public string email { get; set; }
        /// <summary>
        /// 建卡时间
        /// </summary>
        public DateTime foundTime { get; set; }
        /// <summary>
        /// 发卡时间
        /// </summary>
        public DateTime bookTime { get; set; }

        public int distributionCompany { get; set; }

        public string companyName { get; set; }

        public int storeId { get; set; }
        public string storeName { set; get; }


        /// <summary>
        /// Each entry pairs a point value with its rule text, as WeChatPointGXSHList shows; the
        /// constructor sets the list to null.
        /// </summary>
        public System.Collections.Generic.List<WeChatPointGXSHList> PointGXSH { get; set; }
        /// <summary>
        /// 累计积分
        /// </summary>
        public double totalPoint { get; set; }
        /// <summary>
        /// 累计消费额
        /// </summary>
        public double totalMoney { get; set; }
        /// <summary>
        /// 本期积分
        /// </summary>
        public double curPeriodPoint { get; set; }
        /// <summary>
        /// 本期消费额
        /// </summary>
        public double curPeriodMoney { get; set; }


        /// <summary>
        /// 是否可以修改会员生日信息
        /// </summary>
        /// <remarks>
        /// 1 表示可以修改生日信息
        /// 0 表示不可以修改生日信息
        /// -1 表示默认值 不处理。
        /// </remarks>
        public int isCanChangeBirthday { get; set; }

        /// <summary>
        /// 生日 --微商城
        /// </summary>
        public DateTime birthday { get; set; }

        /// <summary>
        /// 结婚纪念日--微商城
        /// </summary>
        public DateTime wedday { get; set; }

        /// <summary>
        /// 小孩生日--微商城
        /// </summary>
        public DateTime childday { get; set; }

        /// <summary>
        /// 长辈生日--微商城
        /// </summary>
        public DateTime parentday { get; set; }

        /// <summary>
        /// 车牌号码
        /// </summary>
        public string carNumber { get; set; }

        /// <summary>
        /// 学历ID (学历不能为空)
        /// </summary>
        public int educationId { get; set; }

        /// <summary>
        /// 收入ID (收入不能为空)
        /// </summary>
        public int incomeId { get; set; }

        /// <summary>
        /// 所属区域
        /// </summary>
        public int regionId { get; set; }

        /// <summary>
        /// 省份
        /// </summary>
        public int provinceId { get; set; }
        public int cityId { get; set; }

        public System.Collections.Generic.List<infoMethods> methodList { get; set; }

        public System.Collections.Generic.List<infos> infoList { get; set; }

        public int isVip { get; set; }

        public String fansCode { get; set; }

        public int couponNum { get; set; }

        public int cardNum { get; set; }

        /// <summary>
        /// coupons, couponsUnValid and codecoupons are the older coupon shapes; couponList,
        /// couponListUnValid and couponListUsed below use WeChatCouponListNew.
        /// </summary>
        public List<WeChatCouponList> coupons { get; set; }

        public List<WeChatCouponListUnValid> couponsUnValid { get; set; }

        public List<WeChatCodeCouponAccount> codecoupons { get; set; }

        public double maxJF { get; set; }

        //微信优惠券
        public System.Collections.Generic.List<WeChatCouponListNew> couponList { get; set; }
        public System.Collections.Generic.List<WeChatCouponListNew> couponListUnValid { get; set; }
        public System.Collections.Generic.List<WeChatCouponListNew> couponListUsed { get; set; }

        /// <summary>
        /// The constructor does not set MessageTypeInfo, inxvalidCent or invalidCentData, so they
        /// keep the language defaults of null and 0.
        /// </summary>
        public System.Collections.Generic.List<MessageTypeInfos> MessageTypeInfo { get; set; }

        public double inxvalidCent {get;set; }
        public string invalidCentData { get; set; }
        /// <summary>
        /// 升级所需积分 (未达到最高级别)
        /// </summary>
        public double needpoint=0;

        /// <summary>
        /// 升级的名称ID (未达到最高级别)
        /// </summary>
        public int nextvipType = 0;

        /// <summary>
        /// 升级的名称 (未达到最高级别)
        /// </summary>
        public string nextvipTypeName = string.Empty;

        /// <summary>
        /// 升级的方式,1为方式,2为付费方式,3为通知方式 
        /// 保级的方式,11为方式,12为付费方式,13为通知方式
        /// </summary>
        public int upgradeMode=0;

        /// <summary>
        /// 升级所需金额 (未达到最高级别)
        /// </summary>
        public double upgradeMoney=0;

        /// <summary>
        /// 降级所需金额 (未达到最低级别)
        /// </summary>
        public double relegationMoney = 0;

        /// <summary>
        /// 是否有顾问管理 (1代表有顾问管理,2代表没有顾问管理)
        /// </summary>
        public int isPremium=0;


        /// <summary>
        /// 会员卡工本费
        /// </summary>
        public double cardCost=0;

        /// <summary>
        /// 升级时间
        /// </summary>
        public string payDate=string.Empty;

        /// <summary>
        /// 保级有效期至
        /// </summary>
        public string payValidDate=string.Empty;

        /// <summary>
        /// 有效天数
        /// </summary>
        public int validDay=0;

        /// <summary>
        /// Sets strings to empty, numbers to 0, dates to DateTime.MinValue and lists to null, so
        /// DateTime.MinValue is the value any date keeps when it is never loaded.
        /// </summary>
        public WeChatGetVipInfo()
        {
            vipNo = string.Empty;
            HYID = 0;
            point = 0;
            icon = string.Empty;
            vipType = 0;
            vipName = string.Empty;
            vipTypeName = string.Empty;
            vipTypeImg = string.Empty;
            balance = 0;
            qrCode = string.Empty;
            sex = 0;
            mobile = string.Empty;
            IDNumber = string.Empty;
            addr = string.Empty;
            postCode = string.Empty;
            PointGXSH = null;
            coupons = null;
            validDate = DateTime.MinValue;
            email = string.Empty;
            foundTime = DateTime.MinValue;
            bookTime = DateTime.MinValue;
            distributionCompany = 0;
            companyName = string.Empty;
            storeName = string.Empty;
            storeId = 0;
            totalPoint = 0;
            totalMoney = 0;
            curPeriodPoint = 0;
            curPeriodMoney = 0;
            coupons = null;
            couponsUnValid = null;
            codecoupons = null;
            birthday = DateTime.MinValue;
            wedday = DateTime.MinValue;
            childday = DateTime.MinValue;
            parentday = DateTime.MinValue;
            carNumber = string.Empty;
            educationId = 0;
            incomeId = 0;
            regionId = 0;
            provinceId = 0;
            cityId = 0;
            methodList = null;
            infoList = null;
            isVip = 0;
            fansCode = string.Empty;
            couponNum = 0;
            cardNum = 0;
            maxJF = 0;
            couponList = null;
            couponListUnValid = null;
            couponListUsed = null;
            // The constructor sets 1 here, so unless a caller changes it the member is reported as
            // allowed to change the birthday; -1 from the remarks only appears if a caller assigns
            // it.
            isCanChangeBirthday = 1;
        }
    }
    /// <summary>
    /// A card type entry with public fields and no constructor; vipType, vipTypeName and vipTypeImg
    /// share names with the members of WeChatGetVipInfo, and currentType is an int, not a bool.
    /// </summary>
    public class TypeLists
    {
        public int vipType;
        public string vipTypeName;
        public string vipTypeImg;
        public int currentType;
    }
    /// <summary>
    /// Public fields only; with no constructor the three members start as 0 and null.
    /// </summary>
    public class idCardLists2
    {
        public int idcard_type;
        public string idcard_name;
        public string idcardCode;
    }
    /// <summary>
    /// Element type of WeChatGetVipInfo.MessageTypeInfo; isSelected is an int, not a bool.
    /// </summary>
    public class MessageTypeInfos
    {
        public int typeId;
        public string typeName;
        public int isSelected;
    }

    /// <summary>
    /// Element type of WeChatGetVipInfo.methodList; the constructor sets methodId to 0, the value
    /// an int has anyway.
    /// </summary>
    public class infoMethods
    {
        public int methodId { get; set; }

        public infoMethods()
        {
            methodId = 0;
        }
    }
    /// <summary>
    /// Element type of WeChatGetVipInfo.infoList, with the same single-id shape as infoMethods.
    /// </summary>
    public class infos
    {
        public int infoId { get; set; }

        public infos()
        {
            infoId = 0;
        }
    }

    /// <summary>
    /// Element type of WeChatGetVipInfo.PointGXSH; the constructor gives gxshname an empty string
    /// rather than null.
    /// </summary>
    public class WeChatPointGXSHList
    {
        /// <summary>
        /// 积分
        /// </summary>
        public double point { get; set; }
        /// <summary>
        /// 公式说明
        /// </summary>
        public string gxshname { get; set; }

        public WeChatPointGXSHList()
        {
            gxshname = string.Empty;
            point = 0;
        }
    }

    /// <summary>
    /// Element type of WeChatGetVipInfo.coupons; bj_cxyhq tells a coupon from a stored-value
    /// account in the same list.
    /// </summary>
    public class WeChatCouponList
    {
        /// <summary>
        /// 优惠券ID
        /// </summary>
        public int couponId { get; set; }
        /// <summary>
        /// 优惠券名称
        /// </summary>
        public string couponName { get; set; }
        /// <summary>
        /// 使用范围
        /// </summary>
        public string payScope { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public double amount { get; set; }

        /// <summary>
        /// 有效天数 返回的是日期
        /// </summary>
        public DateTime validDate { get; set; }

        /// <summary>
        /// 展示图片
        /// </summary>
        public string couponImg { get; set; }

        /// <summary>
        /// 储值帐户展示图片
        /// </summary>
        public string showName { get; set; }

        /// <summary>
        /// 说明
        /// </summary>
        public string brief { get; set; }

        /// <summary>
        /// 优惠券 1 和储值帐户 2 区分
        /// </summary>
        public int bj_cxyhq { get; set; }
        /// <summary>
        /// 使用说明
        /// </summary>
        public List<string> note { get; set; }

        


        /// <summary>
        /// note is set to null, so a caller must create the list before adding usage lines.
        /// </summary>
        public WeChatCouponList()
        {
            couponId = 0;
            couponName = string.Empty;
            payScope = string.Empty;
            amount = 0;
            validDate = DateTime.MinValue;
            couponImg = string.Empty;
            showName = string.Empty;
            brief = string.Empty;
            note = null;
            bj_cxyhq = 0;
        }
    }
    /// <summary>
    /// Element type of WeChatGetVipInfo.couponsUnValid; it has the same first eight members as
    /// WeChatCouponList but no bj_cxyhq or note.
    /// </summary>
    public class WeChatCouponListUnValid
    {
        /// <summary>
        /// 优惠券ID
        /// </summary>
        public int couponId { get; set; }
        /// <summary>
        /// 优惠券名称
        /// </summary>
        public string couponName { get; set; }
        /// <summary>
        /// 使用范围
        /// </summary>
        public string payScope { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public double amount { get; set; }

        /// <summary>
        /// 有效天数 返回的是日期
        /// </summary>
        public DateTime validDate { get; set; }

        /// <summary>
        /// 展示图片
        /// </summary>
        public string couponImg { get; set; }

        /// <summary>
        /// 储值帐户展示图片
        /// </summary>
        public string showName { get; set; }

        /// <summary>
        /// 说明
        /// </summary>
        public string brief { get; set; }

        public WeChatCouponListUnValid()
        {
            couponId = 0;
            couponName = string.Empty;
            payScope = string.Empty;
            amount = 0;
            validDate = DateTime.MinValue;
            couponImg = string.Empty;
            showName = string.Empty;
            brief = string.Empty;
        }
    }

    /// <summary>
    /// Element type of couponList, couponListUnValid and couponListUsed; unlike the older coupon
    /// types it carries a begin date and an end date, a code and several int flags.
    /// </summary>
    public class WeChatCouponListNew
    {
        /// <summary>
        /// 优惠券ID
        /// </summary>
        public int couponId { get; set; }

        /// <summary>
        /// 优惠券名称
        /// </summary>
        public string couponName { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public double amount { get; set; }

        /// <summary>
        /// 失效日期
        /// </summary>
        public DateTime useEndDate { get; set; }

        /// <summary>
        /// 展示图片
        /// </summary>
        public string couponImg { get; set; }

        /// <summary>
        /// 说明
        /// </summary>
        public string brief { get; set; }

        /// <summary>
        /// 储值帐户展示图片
        /// </summary>
        public string showName { get; set; }

        /// <summary>
        /// 使用范围
        /// </summary>
        public string payScope { get; set; }

        /// <summary>
        /// 优惠券代码
        /// </summary>
        public string code { get; set; }

        /// <summary>
        /// BJ_JEZH, ye, isUsed, isShowNumber, iscodecoupon and canUse are set to 0 by the
        /// constructor; SYSM is not set there, so it starts null.
        /// </summary>
        public int BJ_JEZH{get;set;}

        public double ye { get; set; }

        public DateTime useBeginDate { get; set; }

        public int isUsed { get; set; }

        public int isShowNumber { get; set; }

        public int iscodecoupon { get; set; }

        public int canUse { get; set; }

        public string SYSM { get; set; }

        //微商城优惠券详情
        public string coupondetail { get; set; }

        /// <summary>
        /// Both dates start at DateTime.MinValue; coupondetail gets an empty string, unlike SYSM.
        /// </summary>
        public WeChatCouponListNew()
        {
            couponId = 0;
            couponName = string.Empty;
            amount = 0;
            useEndDate = DateTime.MinValue;
            couponImg = string.Empty;
            brief = string.Empty;
            payScope = string.Empty;
            showName = string.Empty;
            code = string.Empty;
            BJ_JEZH = 0;
            ye = 0;
            useBeginDate = DateTime.MinValue;
            isUsed = 0;
            iscodecoupon = 0;
            isShowNumber = 0;
            canUse = 0;
            //微商城
            coupondetail = string.Empty;
        }
    }
    /// <summary>
    /// 修改会员信息
    /// </summary>
    public class WeChatUpdateMemberInfo
    {
        /// <summary>
        /// 记录号
        /// </summary>
        public int jlbh { get; set; }

        /// <summary>
        /// The constructor does not set updateList, jlbh, mobile or xxfs, so they keep the language
        /// defaults of null and 0.
        /// </summary>
        public System.Collections.Generic.List<UpdateMember> updateList { get; set; }

        /// <summary>
        /// 身份证
        /// </summary>
        public string idNumber { get; set; }

        /// <summary>
        /// 性别
        /// </summary>
        public int gender { get; set; } 

        /// <summary>
        /// 生日 格式 1993-11-18 一并补充时间 方便微信小程序。
        /// </summary>
        public string ownBirthday { get; set; }

        /// <summary>
        /// 结婚纪念日  格式 1993-11-18 一并补充时间 方便微信小程序。
        /// </summary>
        public string wedday { get; set; }

        /// <summary>
        /// 小孩生日 格式 1993-11-18 一并补充时间 方便微信小程序。
        /// </summary>
        public string childday { get; set; }

        /// <summary>
        /// 车牌号码
        /// </summary>
        public string carNumber { get; set; }

        /// <summary>
        /// 所属区域
        /// </summary>
        public int regionId { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public string addr { get; set; }

        /// <summary>
        /// 邮箱
        /// </summary>
        public string email { get; set; }

        /// <summary>
        /// 学历
        /// </summary>
        public int educateId { get; set; }

        /// <summary>
        /// 收入
        /// </summary>
        public int incomeId { get; set; }

        /// <summary>
        /// 邮寄信息
        /// </summary>
        public string xxfs { get; set; }

        /// <summary>
        /// 手机号码
        /// </summary>
        public string mobile { get; set; }

        /// <summary>
        /// 方式
        /// </summary>
        public System.Collections.Generic.List<getInfoMethod> methods { get; set; }

        /// <summary>
        /// 希望信息
        /// </summary>
        public System.Collections.Generic.List<wantInfo> infos { get; set; }

        /// <summary>
        /// 会员名 此字段是为了微商城 特殊加上去的
        /// </summary>
        public string vipName { get; set; }

        /// <summary>
        /// gender starts at -1 rather than 0, so a gender that was never supplied differs from a
        /// supplied 0; the date strings start empty rather than null.
        /// </summary>
        public WeChatUpdateMemberInfo()
        {
            idNumber = string.Empty;
            gender = -1;
            ownBirthday = string.Empty;
            wedday = string.Empty;
            childday = string.Empty;
            carNumber = string.Empty;
            regionId = 0;
            addr = string.Empty;
            email = string.Empty;
            educateId = 0;
            incomeId = 0;
            methods = null;
            infos = null;
            vipName = string.Empty;
        }
    }

    /// <summary>
    /// Carries a single typeId and has no constructor, so the id starts at 0.
    /// </summary>
    public class WeChatGetIdInfo
    {
        public int typeId { get; set; }
    }
}
