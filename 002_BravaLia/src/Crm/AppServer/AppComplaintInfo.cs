/*
 * Holds complaint type and store lists plus a mobile string; the constructor leaves both lists
 * null, so readers must check them before iterating.
 */
namespace BravaLia.Crm.AppServer
{
	using System.Collections.Generic;

	/// <summary>
	/// 各业务接口的数据结构接口
	/// </summary>
	public class AppComplaintInfo
	{
		public List<AppComplaintType> typeInfos { get; set; }

		public List<AppComplaintStore> storeInfos { get; set; }
		public string mobile = string.Empty;

		/// <summary>
		/// 构造函数
		/// </summary>
		public AppComplaintInfo()
		{
			typeInfos = null;
			storeInfos = null;
			mobile = string.Empty;
		}
	}
}
