/*
 * Holds three shapes used by an HTML5 and WeChat parking flow. AppHtml5Interface is a signed
 * request envelope whose data member can carry any payload. GetVipParkingFree2 gathers the member,
 * store, spending and discount figures of one parking-fee calculation. WeChatParkCouponList
 * describes one coupon that can be attached to that calculation through its coupons list. Every
 * constructor sets each member explicitly, numbers to zero and strings to empty, except where a
 * line below says otherwise.
 */
using System;
using System.Collections.Generic;

namespace BravaLia.Crm.AppServer
{
    public class AppHtml5Interface
    {
        public string ver { get; set; }
        public string sign { get; set; }
        /// <summary>
        /// Typed as object, so the payload's shape is decided by whoever fills or reads it. It
        /// starts null.
        /// </summary>
        public object data { get; set; }
        public int timestamp { get; set; }
        public string unionid { get; set; }
        public string openid { get; set; }
        public int publicid { get; set; }
        public string m_authId { get; set; }

        public AppHtml5Interface()
        {
            this.ver = string.Empty;
            this.sign = string.Empty;
            this.data = null;
            this.timestamp = 0;
            this.openid = string.Empty;
            this.unionid = string.Empty;
            this.publicid = 0;
            // Starts as the string "0", not empty as the other strings do, so a check for an empty
            // value will not find a fresh instance lacking this ID.
            this.m_authId = "0";
        }
    }
    /// <summary>
    /// 计算停车场金额口算法集2
    /// </summary>
    public class GetVipParkingFree2
    {
        public int jmId { get; set; } //计名Id 0  
        public int vipId { get; set; } //VIP号  0   
        public int vipType { get; set; } //VIP类型 0   
        public int storeId { get; set; } //商户号  0   
        public string hykname { get; set; } //会员名称 
        public double viptype_free { get; set; }  //8.8   
        public double sale_free { get; set; }    //18.8   
        public double totalsale { get; set; }
        public double sjdhjf { get; set; }
        public double sjdhje { get; set; }
        public double discount { get; set; }
        public int pointId { get; set; }
        public int type_kssj { get; set; }
        public int type_jssj { get; set; }
        public double dhjf { get; set; }
        public double dhje { get; set; }
        public int ifAllFree { get; set; }//是否全免 
        public double xfdkje { get; set; }
        public string yhtishi { get; set; }
        public int recodeId { get; set; }  // 60815740   
        public double xfje { get; set; } //86.88   
        public double dkje { get; set; } //   0   
        public double zxfje { get; set; }   //86.88    
        public int daysx { get; set; } //0   
        public double xfdkje1 { get; set; }
        public int xfdkid1 { get; set; }
        /// <summary>
        /// The constructor leaves this null, and a calculation keeps it null until a caller assigns
        /// a list.
        /// </summary>
        public List<WeChatParkCouponList> coupons { get; set; }//优惠券信息 临时
        /// <summary>
        /// Kept as a string rather than a DateTime, and empty until set.
        /// </summary>
        public string orderTime { get; set; }//支付调用结果后的支付时间

        public GetVipParkingFree2()
        {
            this.jmId = 0;
            this.vipId = 0;
            this.vipType = 0;
            this.storeId = 0;
            this.hykname = string.Empty;
            this.viptype_free = 0.00;
            this.sale_free = 0.00;
            this.totalsale = 0.00;
            this.sjdhjf = 0.00;
            this.sjdhje = 0.00;
            this.discount = 0.00;
            this.pointId = 0;
            this.type_kssj = 0;
            this.type_jssj = 0;
            this.dhjf = 0.00;
            this.dhje = 0.00;
            this.ifAllFree = 0;
            this.xfdkje = 0.00;
            this.yhtishi = string.Empty;
            this.recodeId = 0;
            this.xfje = 0.00;
            this.dkje = 0.00;
            this.zxfje = 0.00;
            this.daysx = 0;
            this.xfdkje1 = 0.00;
            this.xfdkid1 = 0;
            this.coupons = null;
            this.orderTime = string.Empty;
        }
    }
    public class WeChatParkCouponList
    {
        public int billId { get; set; }
        public int ruleId { get; set; }
        public double exchangeCent { get; set; }
        public string fixTime { get; set; }
        public int type { get; set; }
        public int giftId { get; set; }
        public string giftName { get; set; }
        public int giftAmount { get; set; }
        /// <summary>
        /// Defaults to DateTime.MinValue because a DateTime cannot be null. That value marks a date
        /// that was never assigned.
        /// </summary>
        public DateTime prizeValidDate { get; set; }
        public int status { get; set; }
        public string note { get; set; }
        public bool choose { get; set; }
        public double lpdj { get; set; }
        public string code { get; set; }


        public WeChatParkCouponList()
        {
            this.billId = 0;
            this.ruleId = 0;
            this.exchangeCent = 0.00;
            this.fixTime = string.Empty;
            this.type = 0;
            this.giftId = 0;
            this.giftName = string.Empty;
            this.giftAmount = 0;
            this.prizeValidDate = DateTime.MinValue;
            this.status = 0;
            this.note = string.Empty;
            this.choose = false;
            this.lpdj = 0.00;
            this.code = string.Empty;
        }
    }
}
