using System;
using System.Collections.Generic;

namespace ICrmLib.Model.Park
{
    /// <summary>
    /// Free hours granted by card level or by the pink diamond benefit, per freeType 1 or 2.
    /// </summary>
    public class GET_VIP_freeParkTimeInfo
    {
		public int freeType;    //免费类型（1 按卡，2 按粉钻享）
		public double freeHours; //免费时长
		public double surplusHours; //剩余时长
    }
    /// <summary>
    /// Spending converts to parking at saleMoneyOfHour per hour, up to limitDeduParkTime; e.g. 300
    /// spent at 100 per hour with a 2 hour cap gives 2 hours.
    /// </summary>
    public class GET_VIP_shoppingParkTimeInfo
    {
		public double currSaleMoney; //周期累计消费金额
		public double saleMoneyOfHour; //消费金额可抵扣1小时金额
		public double limitDeduParkTime; //消费金额可抵扣最大时长
		public double canDeduParkTime; //消费金额可抵扣时长
    }

	/// <summary>
	/// Same scheme as spending: points convert at pointOfHour per hour, capped by
	/// limitDeduParkTime.
	/// </summary>
	public class GET_VIP_pointParkTimeInfo
	{
		public double validPoint; //可用积分
		public double pointOfHour; //积分可扣抵1小时的金额
		public double limitDeduParkTime; //积分可扣抵最大时长
		public double canDeduParkTime; //积分可扣抵时长
	}
	/// <summary>
	/// Here balance is a duration in hours, not money.
	/// </summary>
	public class GET_VIP_codeCouponList
	{
		public int codeCouponId; //兑换券ID
		public string codeCouponName; //兑换券名称
		public string code; //兑换券券码
		public double balance; //可抵扣时长
		public DateTime endDate; //兑换券有效期
	}
	/// <summary>
	/// 会员停车时长赠送记录：入参
	/// </summary>
	public class GET_VIP_PARKTIMEPROC_P
	{
		public int vipId; //会员ID
		public string orderNo; //停车缴费流水号
		public double freeParkTime; //赠送免费的时长
		public double shoppingParkTime; //压车消费赠送的时长
		public double pointParkTime; //赠送通过积分赠送的时长
		public int publicId; //公众号序号
		public string storeCode; //门店编码

	}
	/// <summary>
	/// 会员停车时长赠送记录：出参
	/// </summary>
	public class GET_VIP_PARKTIMEPROC_R
	{
		public int crmBillId; //CRM业务流水号
		public string noteMsg;  //调用返回消息
	}

	//兑换券赠送停车时长接口：入参
	public class GET_GETCODECOUPON_P
	{
		public int codeType; //代码券类型
		public string code; //券码
	}

	/// <summary>
	/// 兑换券赠送停车时长接口：出参
	/// </summary>
	public class GET_GETCODECOUPON_R
	{
		public int codeCouponId; //兑换券ID
		public string codeCouponName; //兑换券名称
		public string code; //兑换券券码
		public double balance; //可抵扣时长
		public double parkPrice; //可用于停车抵扣金额
	}
	/// <summary>
	/// 使用兑换券赠送停车时长记录：入参
	/// </summary>
	public class GET_Park_CODECOUPONWRITEOFF_P
	{
		public string orderNo; //停车缴费流水号
		public int publicId; //公众号序号
		public string storeCode; //门店编码
		public List<Get_Park_codeCouponList> codeCouponList; //兑换券列表
	}
	//兑换券列表
	public class Get_Park_codeCouponList
	{
		public string code; //兑换券券码
		/// <summary>
		/// Amount travels as a string, so callers format and parse it themselves.
		/// </summary>
		public string amount; //核销金额
	}
	/// <summary>
	/// 使用兑换券赠送停车时长记录：出参
	/// </summary>
	public class GET_Park_CODECOUPONWRITEOFF_R
	{
		public int crmBillId; //CRM业务流水号
		public string noteMsg; //调用返回的消息
	}

	/// <summary>
	/// 取消缴费业务退积分接口：入参
	/// </summary>
	public class GET_PARK_CANCELPAYPROC_P
	{
		public string orderNo; //停车缴费流水号
		public int cancelType; //取消业务类型
	}
	/// <summary>
	/// 取消缴费业务退积分接口：出参
	/// </summary>
	public class GET_PARK_CANCELPAYPROC_R
	{
		public string noteMsg; //调用返回的消息
	}
}
