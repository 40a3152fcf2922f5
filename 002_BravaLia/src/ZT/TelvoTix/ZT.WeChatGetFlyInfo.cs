namespace BravaLia.ZT.TelvoTix
{
	using System;


	/// <summary>
	/// 属性作用 中台服务微信获取航班列表信息入参
	/// </summary>
	public class ZT_WeChatGetFlyInfo_P
	{
		/// <summary>
		/// 身份证号
		/// </summary>
		public string idNo;
		/// <summary>
		/// 姓名
		/// </summary>
		public string passengerName;
		/// <summary>
		/// 乘客状态
		/// 网上值机：getBoardingPass
		/// 微信值机：getB2cWxBoardingPass
		/// </summary>
		public string passengerStatus;
	}

	/// <summary>
	/// 属性作用 中台服务微信获取航班列表信息出参
	/// </summary>
	[Serializable]
	public class ZT_WeChatGetFlyInfo_R
	{
		/// <summary>
		/// 航班班次
		/// </summary>
		public string flightNo { get; set; }
		/// <summary>
		/// 航班日期
		/// </summary>
		public string flightDate { get; set; }
		/// <summary>
		/// 出行类型
		/// </summary>
		public string leaveType { get; set; }
		/// <summary>
		/// 出行类型名称
		/// </summary>
		public string leaveTypeName { get; set; }
		/// <summary>
		/// 口岸
		/// </summary>
		public string portCustoms { get; set; }
		/// <summary>
		/// 口岸名称
		/// </summary>
		public string portCustomsName { get; set; }
		/// <summary>
		/// 离境城市
		/// </summary>
		public string departureCustoms { get; set; }
		/// <summary>
		/// 离境城市名称
		/// </summary>
		public string departureCustomsName { get; set; }
		/// <summary>
		/// 取货单号
		/// </summary>
		public string pickupNo { get; set; }
	}

	/// <summary>
	/// 属性作用 司机小程序修改航班信息入参
	/// </summary>
	public class ZT_B2CupdateFlyInfo_P
	{
		/// <summary>
		/// 身份证号
		/// </summary>
		public string idNo;
		/// <summary>
		/// 航班号
		/// </summary>
		public string flightNo;
		/// <summary>
		/// 修改后的航班号
		/// </summary>
		public string newFlightNo;
		/// <summary>
		/// 修改后的航班日期
		/// </summary>
		public string newFlightDate;
		/// <summary>
		/// 航班日期
		/// </summary>
		public string flightDate;
		/// <summary>
		/// 渠道
		/// </summary>
		public string apiSource;
	}
}
