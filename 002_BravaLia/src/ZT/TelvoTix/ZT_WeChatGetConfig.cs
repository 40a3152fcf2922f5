using System;

namespace BravaLia.ZT.TelvoTix
{
	/// <summary>
	/// 属性作用:中台服务微信运营配置查询入参
	/// </summary>
	public class ZT_WeChatGetConfig_P
	{
		/// <summary>
		/// 公司编码
		/// </summary>
		public int sysid { get; set; }
		/// <summary>
		/// 公司编码
		/// </summary>
		public string companyCode { get; set; }
		/// <summary>
		/// 缓存前缀
		/// </summary>
		public string prefix { get; set; }
		/// <summary>
		/// 缓存类型
		/// </summary>
		public string key { get; set; }
	}
	/// <summary>
	/// 属性作用:中台服务微信运营配置查询出参
	/// </summary>
	[Serializable]
	public class ZT_WeChatGetConfig_R
	{
		/// <summary>
		/// 公司编码
		/// </summary>
		public int sysid { get; set; }
		/// <summary>
		/// 公司编码
		/// </summary>
		public string companyCode { get; set; }
		/// <summary>
		/// 缓存类型
		/// </summary>
		public string key { get; set; }
		/// <summary>
		/// 缓存值
		/// </summary>
		public string value { get; set; }
	}

	/// <summary>
	/// 返回航班信息出参：
	/// </summary>
	[Serializable]
	public class ZT_WeChatGetFlyHistoryInfo_R
	{
		/// <summary>
		/// 订单编号
		/// </summary>
		public string orderNo { get; set; }
		/// <summary>
		/// 取货单号
		/// </summary>
		public string pickupNo { get; set; }
		/// <summary>
		/// 新航班号
		/// </summary>
		public string newFlightNo { get; set; }
		/// <summary>
		/// 新航班时间
		/// </summary>
		public string newFlightDate { get; set; }
		/// <summary>
		///离店方式
		/// </summary>
		public string newLeaveType { get; set; }
		/// <summary>
		///离店方式名称
		/// </summary>
		public string newLeaveTypeName { get; set; }
	}


	/// <summary>
	/// 中台服务V3微信司机端根据航班+日期查询接口出参
	///</summary>
	public class ZT_B2CupdateFlyinfo_R
	{
		/// <summary>
		/// This type is the reply to the flight update. Its name differs from the request type
		/// ZT_B2CupdateFlyInfo_P only in the case of "info", and C# treats the two as distinct
		/// names.
		/// </summary>
		public string flightNo;
		/// <summary>
		/// The date stays a string and nothing here parses it, so its format is whatever the
		/// service sends.
		/// </summary>
		public string flightDate;
	}
}
