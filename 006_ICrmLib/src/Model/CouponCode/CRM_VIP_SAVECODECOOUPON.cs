/*
 * Data shapes for issuing code coupons and for fetching a coupon's QR code. One request carries a
 * list of coupon kinds, each with its offerQuantity, and the reply is read as a list of
 * CRM_VIP_SAVECODECOOUPON, one entry per coupon. The lists are null until set.
 */
using System.Collections.Generic;

namespace ICrmLib.Model.CouponCode
{
    /// <summary>
    /// 发放编码券：入参
    /// </summary>
    public class CRM_VIP_SAVECODECOOUPON_P
    {
        public int vipid;
        public string orderno;
        public string storecode;
        public List<CRM_VIP_SAVECODECOOUPONItem_P> codecouponlist;
    }

    /// <summary>
    /// 发放编码券明细
    /// </summary>
    public class CRM_VIP_SAVECODECOOUPONItem_P
    {
        public int codeCouponId;
        public string useBeginDate;
        public string useEndDate;
        public double balance;
        public int offerQuantity;   //发放张数
        public int promId;
        public int ffdh;            //微信记录编号
    }

    /// <summary>
    /// 发放编码券：出参(每张券一条)
    /// </summary>
    public class CRM_VIP_SAVECODECOOUPON
    {
        public string code;
        public int codeCouponId;
        public string codeCouponName;
        public double balance;
        public string useBeginDate;
        public string useEndDate;
    }

    /// <summary>
    /// 编码券二维码：入参
    /// </summary>
    public class CRM_VIP_GETCOUPONCODEQRCODE_P
    {
        /// <summary>
        /// Both the numeric id and the code are sent, and TelvotixBLL reads the reply as a plain
        /// string.
        /// </summary>
        public int BmqId;
        public string BmqCode;
    }
}
