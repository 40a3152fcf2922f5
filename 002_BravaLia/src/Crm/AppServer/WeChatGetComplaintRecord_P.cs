namespace BravaLia.Crm.AppServer
{
	/// <summary>
	/// 获取投诉记录类
	/// </summary>
	public class WeChatGetComplaintRecord_P
	{
		public int billId {get;set;}              // 单据编号

		/// <summary>
		/// 构造函数
		/// </summary>
		public WeChatGetComplaintRecord_P()
		{
			// Defaults to 0 until a bill number is set.
			billId = 0;				// 单据编号
		}
	}
}
