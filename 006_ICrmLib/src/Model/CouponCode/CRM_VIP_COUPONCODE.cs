using System.Collections.Generic;


namespace ICrmLib.Model.CouponCode
{
	/// <summary>
	/// 兑换券失效：入参
	/// </summary>
	public class CRM_VIP_INVALIDATECOUPONCODE_P
	{
		public int vipId;
		public List<CodeCouponListInfo> codeCouponList = new List<CodeCouponListInfo>();
	}
	/// <summary>
	/// 兑换券列表
	/// </summary>
	public class CodeCouponListInfo
	{
		public string couponCode;
    }
	/// <summary>
	/// 兑换券失效：出参
	/// </summary>
	public class CRM_VIP_INVALIDATECOUPONCODE_R
	{
    }

	/// <summary>
	/// 查询会员兑换券2：入参
	/// </summary>
	public class CRM_VIP_GETCOUPONCODE2_P
	{
		public int vipId = 0;  //会员ID		非必填
		public string couponCode = string.Empty; //兑换券码	非必填
		public int isPark = 0; //归属类型		非必填
	}
	/// <summary>
	/// 查询会员兑换券2：出参
	/// </summary>
	public class CRM_VIP_GETCOUPONCODE2_R
	{
		public List<CRM_VIP_CouponCodeInfo> vipCouponCodes;
	}
	/// <summary>
	/// ffdh tells how the voucher was obtained: 0 issued by the brand, 1 earned back.
	/// </summary>
	public class CRM_VIP_CouponCodeInfo
	{

		//兑换券券码
		public string couponCode;
		//兑换券类型ID
		public int codeCouponTypeID;
		//兑换券类型序号
		public int couponType;
		//兑换券名称
		public string couponTypeName;
		//剩余可用金额
		public double amount;
		//有效开始日期
		public string beginDate;
		//有效截止日期
		public string endDate;
		//发放门店
		public string storeCode;

		public int status;
		public int isexpired;
		public string codecoupondetails;
		//兑换券的类型,0 --品牌方发放 1  ---反哺所得
		public int ffdh;
	}
}
