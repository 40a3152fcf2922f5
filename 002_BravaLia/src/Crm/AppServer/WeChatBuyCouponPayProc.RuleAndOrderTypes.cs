using System;
using System.Data.Common;
using System.Web;
using EVVONEX.Pub;
using BravaLia.Pub;
using Newtonsoft.Json;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 优惠券购买
    /// </summary>
    public partial class WeChatBuyCouponPayProc
    {
        /// <summary>
        /// Request and response shape for buying one coupon; lx picks whether a coupon code or a
        /// coupon template is bought.
        /// </summary>
        public partial class WeChatPayBuyCouponRule
        {
            public string code { get; set; }//(string) - 优惠券码 
            public int billId { get; set; }//(int) - 优惠券单据编号 
            public int couponId { get; set; }//(int) - 优惠券号 
            public int lx { get; set; }//(int) - 类型1购券码2购模板
            public int payMoney { get; set; }//(int) - 优惠券积分 
            public double couponMoney { get; set; }//(double) - 优惠券价格
            /// <summary>
            /// Stays DateTime.MinValue when the constructor defaults are not overwritten, so
            /// callers cannot treat it as a real expiry date.
            /// </summary>
            public DateTime validDate { get; set; }//(datetime) - 优惠券到期日 
            public string couponName { get; set; }//(string) - 优惠券名称 
            public string showName { get; set; }//(string) - 优惠券显示名称 
            public string couponImg { get; set; }//(string) - 优惠券图片 
            public string couponBrief { get; set; }//(string) - 优惠券简介 
            public int cardType { get; set; }//(int) - 是否储值卡1是2否
            public int canRecieve { get; set; }//(int) - 是否允许领取 
            public int limitNumber { get; set; }//(int) - 限制次数 
            public string limitContent { get; set; }//(string) - 限制内容 
            public int limitNumber_Day { get; set; }//(int) - 限制每天次数 
            public string limitContent_Day { get; set; }//(string) - 限制每天内容 
            public int limitNumberVip { get; set; }//(int) - VIP限制次数 
            public string limitContentVip { get; set; }//(string) - VIP限制内容 
            public int limitNumber_VipType { get; set; }//(int) - 适用卡种次数限制
            public string limitContent_VipType { get; set; }//(string) - 适用卡种次数限制内容
            public int BMQFFGZID { get; set; }//(int) - 优惠券规则编号 
            public string brief { get; set; }//(string) - 券规则简介 
            public string ruleDetail { get; set; }//(string) - 券规则详情
            public DateTime beginDate { get; set; }//(datetime) - 有效期开始
            public DateTime endDate { get; set; }//(datetime) - 有效期截至
            /// <summary>
            /// Day offset counted from the day the coupon is received; 0 means it expires on the
            /// day it is received.
            /// </summary>
            public int endTime { get; set; }//(int) - 过期时间(0:领取当天1:第二天2:第三天7:领取七天后15:领取15天后30:领取30天，后包括当天)
            public int quantity { get; set; }//(int) - 购买数量
            public int storeId { get; set; }//(int) - 商户编号
            public int payType { get; set; }//(int) - 支付方式
            public double jf { get; set; }//(double) - 积分
            public string shareTitle { get; set; }//(string) - 分享标题
            public string shareImg { get; set; }//(string) - 分享图片
            public string shareBrief { get; set; }//(string) - 分享简介
            public string shareUrl { get; set; }//(string) - 分享链接

            /// <summary>
            /// couponId starts at -1 rather than 0, so an unset coupon number can be told apart
            /// from a real id of 0.
            /// </summary>
            public WeChatPayBuyCouponRule()
            {
                code = string.Empty;//(string) - 优惠券码 
                couponId = -1;//(int) - 优惠券号 
                billId = 0;//(int) - 优惠券单据编号 
                payMoney = 0;//(int) - 优惠券积分 
                couponBrief = string.Empty;//(string) - 优惠券简介 
                couponMoney = 0;//(double) - 优惠券价格
                validDate = DateTime.MinValue;//(datetime) - 优惠券到期日 
                couponName = string.Empty;//(string) - 优惠券名称 
                limitNumber = 0;//(int) - 限制次数 
                limitContent = string.Empty;//(string) - 限制内容 
                shareTitle = string.Empty;//(string) - 分享标题
                shareImg = string.Empty;//(string) - 分享图片
                shareBrief = string.Empty;//(string) - 分享简介
                shareUrl = string.Empty;//(string) - 分享链接
                limitNumber_Day = 0;//(int) - 限制每天次数 
                limitContent_Day = string.Empty;//(string) - 限制每天内容 
                // The default of 0 sits outside the 1/2 pair listed on the cardType property, so
                // readers must not treat 0 as "no".
                cardType = 0;//(int) - 是否储值卡1是0否
                canRecieve = 0;//(int) - 是否允许领取 
                couponImg = string.Empty;//(string) - 优惠券图片 
                limitNumberVip = 0;//(int) - VIP限制次数 
                limitContentVip = string.Empty;//(string) - VIP限制内容 
                brief = string.Empty;//(string) - 券规则简介 
                ruleDetail = string.Empty;//(string) - 券规则详情
                showName = string.Empty;//(string) - 优惠券显示名称 
                endTime = 0;//(int) - 过期时间(0:领取当天1:第二天2:第三天7:领取七天后15:领取15天后30:领取30天，后包括当天)
                endDate = DateTime.MinValue;//(datetime) - 有效期截至
                limitNumber_VipType = 0;//(int) - 适用卡种次数限制
                limitContent_VipType = string.Empty;//(string) - 适用卡种次数限制内容
                beginDate = DateTime.MinValue;//(datetime) - 有效期开始
                BMQFFGZID = 0;//(int) - 优惠券规则编号 
                quantity = 0;//(int) - 购买数量
                storeId = 0;//(int) - 商户编号
                lx = 0; // (int) - 类型1购券码2购模板
                payType = 0;// (int) - 支付方式
                jf = 0;// (double) - 积分
            }
        }

        /// <summary>
        /// Shape of a coupon package purchase. The per-order, per-day, VIP and card-type limits sit
        /// side by side and are counted separately.
        /// </summary>
        public class WeChatPayBuyCouponPackageRule
        {
            public string code { get; set; }//(string) - 卡券码 
            public int couponId { get; set; }//(int) - 打包卡券号 
            public int billId { get; set; }//(int) - 打包卡券单据编号 
            public string couponBrief { get; set; }//(string) - 打包卡券编号 
            public int payMoney { get; set; }//(int) - 打包卡券积分 
            public double couponMoney { get; set; }//(double) - 打包卡券价格
            public DateTime validDate { get; set; }//(datetime) - 打包卡券到期日 
            public string couponName { get; set; }//(string) - 打包卡券名称 
            public int limitNumber { get; set; }//(int) - 订单限制次数 
            public string limitContent { get; set; }//(string) - 订单限制内容 
            /// <summary>
            /// Counter of uses already taken today. It is kept next to limitNumber_Day so the
            /// remaining count can be shown.
            /// </summary>
            public int limitRest_Day { get; set; }//(int) - 已领取每天次数 
            public int limitNumber_Day { get; set; }//(int) - 限制每天次数 
            public string limitContent_Day { get; set; }//(string) - 限制每天内容 
            public int cardType { get; set; }//(int) - 是否储值卡1是0否
            public int canRecieve { get; set; }//(int) - 是否允许领取 
            public string couponImg { get; set; }//(string) - 打包卡券图片 
            public int limitNumberVip { get; set; }//(int) - VIP订单限制次数 
            public string limitContentVip { get; set; }//(string) - VIP订单限制内容 
            public string brief { get; set; }//(string) - 打包卡券规则简介 
            public string ruleDetail { get; set; }//(string) - 打包卡券规则详情
            public string showName { get; set; }//(string) - 打包卡券显示名称 
            public int endTime { get; set; }//(int) - 过期时间(0:领取当天1:第二天2:第三天7:领取七天后15:领取15天后30:领取30天，后包括当天)
            public DateTime beginDate { get; set; }//(datetime) - 开始日期
            public DateTime endDate { get; set; }//(datetime) - 到期日
            public int limitNumber_VipType { get; set; }//(int) - 适用卡种订单限制次数
            public string limitContent_VipType { get; set; }//(string) - 适用卡种次数订单限制内容
            public int type { get; set; }//(int) - 打包卡券类型
            public int storeId { get; set; }//(int) - 商户编号
            /// <summary>
            /// This is a string, unlike the other int limit fields, so it is passed through as
            /// text.
            /// </summary>
            public string limitNumber_ZSTS { get; set; }//(string) - 当次赠送优惠券数量
            public int limitNumber_ZS { get; set; }//(int) - 优惠券当天赠送次数

            /// <summary>
            /// Not every property gets a default here: storeId, limitRest_Day and both gift limits
            /// keep the language defaults, which leaves limitNumber_ZSTS null.
            /// </summary>
            public WeChatPayBuyCouponPackageRule()
            {
                code = string.Empty;//(string) - 卡券码 
                couponId = -1;//(int) - 打包卡券号 
                billId = 0;//(int) - 打包卡券单据编号 
                payMoney = 0;//(int) - 打包卡券积分 
                couponBrief = string.Empty;//(string) - 打包卡券编号 
                couponMoney = 0;//(double) - 打包卡券价格
                validDate = DateTime.MinValue;//(datetime) - 打包卡券到期日 
                couponName = string.Empty;//(string) - 打包卡券名称 
                limitNumber = 0;//(int) - 限制次数 
                limitContent = string.Empty;//(string) - 限制内容 
                limitNumber_Day = 0;//(int) - 限制每天次数 
                limitContent_Day = string.Empty;//(string) - 限制每天内容 
                cardType = 0;//(int) - 是否储值卡1是0否
                canRecieve = 0;//(int) - 是否允许领取 
                couponImg = string.Empty;//(string) - 打包卡券图片 
                limitNumberVip = 0;//(int) - VIP限制次数 
                limitContentVip = string.Empty;//(string) - VIP限制内容 
                brief = string.Empty;//(string) - 打包卡券规则简介 
                ruleDetail = string.Empty;//(string) - 打包卡券规则详情
                showName = string.Empty;//(string) - 打包卡券显示名称 
                endTime = 0;//(int) - 过期时间(0:领取当天1:第二天2:第三天7:领取七天后15:领取15天后30:领取30天，后包括当天)
                endDate = DateTime.MinValue;//(datetime) - 到期日
                limitNumber_VipType = 0;//(int) - 适用卡种次数限制
                limitContent_VipType = string.Empty;//(string) - 适用卡种次数限制内容
                type = 0;//(int) - 打包卡券类型
            }
        }

        /// <summary>
        /// Returned after an order is placed. jsApi carries the values the payment page needs to
        /// start payment.
        /// </summary>
        public class UnifiedOrderSucccess
        {
            public String prepayId = String.Empty;
            public String code = String.Empty;
            /// <summary>
            /// Created eagerly, so serialising this object always emits a jsApi object even when it
            /// is empty.
            /// </summary>
            public PayJsApiParameters jsApi = new PayJsApiParameters();  //订单端回传给支付端参数，提交订单回传
            public string buyNote = String.Empty;
            public int jlbh = 0;
            public int rzstoreId = 0;
        }

        /// <summary>
        /// Parameters handed to the browser-side payment call. Names and spelling must match what
        /// that call expects, so they must not be renamed.
        /// </summary>
        public class PayJsApiParameters
        {
            //公众帐号id    
            public String appId = String.Empty;
            //时间戳    
            public String timeStamp = String.Empty;
            //随机字符串    
            public String nonceStr = String.Empty;
            //订单详情扩展字符串    
            public String package = String.Empty;
            //签名方式    
            public String signType = String.Empty;
            //签名   
            public String paySign = String.Empty;

        }

        /// <summary>
        /// totalMoney is an int amount; payType 1 is the only value documented here.
        /// </summary>
        public class NoPaymentOrder
        {
            public string code = string.Empty; //订单号
            public string openId = string.Empty; //用户ID
            public int totalMoney = 0; //支付金额
            public int payType = 0; //支付方式--1.微信
            public int buyStatus = 0;
        }

        /// <summary>
        /// Fields of the payment query response. Names keep the underscore wire format so
        /// deserialisation can bind them directly.
        /// </summary>
        public class CheckOrder
        {
            public string return_code = string.Empty;
            public string result_code = string.Empty;

            public string appid = string.Empty;
            public string mch_id = string.Empty;

            public string openid = string.Empty;
            public string trade_type = string.Empty;
            public string sign = string.Empty;
            /// <summary>
            /// Integer amounts in the payment provider's smallest currency unit.
            /// </summary>
            public int total_fee = 0;
            public string nonce_str = string.Empty;
            public string trade_state = string.Empty;

            public int cash_fee = 0;
            public int refund_fee = 0;

            public string err_code_des = string.Empty;  //错误描述
        }
    }    
}
