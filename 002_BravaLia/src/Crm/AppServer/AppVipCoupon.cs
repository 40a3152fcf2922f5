/*
 * One member coupon for display, with its balance, usage range, usage notes, validity text and a
 * useMode flag. balance is a string that starts at "0.00", and useMode starts at 0.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Services/GetVipCoupon
    /// </summary>
    public class AppVipCoupon
    {
        public string couponName { get; set; } //优惠券名称
        public string balance { get; set; } //余额
        public string useRange { get; set; } //使用范围
        public string useDetail { get; set; } //使用说明
        public string validDate { get; set; } //有效期
        public int useMode { get; set; } //优惠券缴费方式   1代表限次优惠券 0代表 次数优惠券

        public AppVipCoupon()
        {
            this.couponName = String.Empty;
            this.balance = "0.00";
            this.useRange = String.Empty;
            this.useDetail = String.Empty;
            this.validDate = String.Empty;
            this.useMode = 0;
        }
    }


}
