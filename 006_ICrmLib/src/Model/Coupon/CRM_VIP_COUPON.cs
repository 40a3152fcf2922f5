using System.Collections.Generic;


namespace ICrmLib.Model.Coupon
{
	/// <summary>
	/// 查询会员优惠券2：入参
	/// </summary>
	public class CRM_VIP_GETCOUPON2_P
	{
		/// <summary>
		/// condType selects what condValue holds; couponEndTime and isPark may be left at their
		/// defaults.
		/// </summary>
		public int condType;
		//  优惠卷状态 1-未使用 2-锁定状态 3-已使用 4-已失效 5-全部
		public string condValue = string.Empty;
		public string couponEndTime = string.Empty;  //效截止日期	非必填
		public int isPark = 0; //归属类型		非必填
	}
	/// <summary>
	/// 查询会员优惠券2：出参
	/// </summary>
	public class CRM_VIP_GETCOUPON2_R
	{
		public int vipId;
		public string vipCode; //会员编号
		public List<CRM_VIP_CouponInfo> vipCardCoupons;
	}
	/// <summary>
	/// Expired flag uses 1 for expired and 2 for not expired, not a 0 or 1 boolean.
	/// </summary>
	public class CRM_VIP_CouponInfo
	{	//会员ID
		public int vipId;

        //  优惠券类型ID
        public int couponType;

        //  优惠券类型名称
        public string couponTypeName;

        //  失效日期
        public string couponEndTime;

        //  可用金额
        public double balance;

        //  过期标志 1-未过期（可用），其他-已过期
        public int isexpired;

        public string coupondetail;
	}
	/// <summary>
	/// 领取优惠券：入参
	/// </summary>
	public class CRM_VIP_UPDATECOUPON_P
	{
		//写销售订单号
		public string orderno;
		public int vipId;
		public int couponType;
		public double couponMoney;  //优惠券面额具体
		public string couponEndTime;
		public string storecode;

		public string cashier;
		public string brief;
		/// <summary>
		/// Zero means no promotion is linked.
		/// </summary>
		public int promotionId = 0;

    }
	/// <summary>
	/// 领取优惠券：出参
	/// </summary>
	public class CRM_VIP_UPDATECOUPON_R
	{
    }
}
