namespace BravaLia.Crm.AppServer
{
	/// <summary>
	/// 投诉回访结果 
	/// </summary>
	public class WeChatComplaintReturn
	{
		public int billId {get;set;}                                              //单据编号
		public int returnFlag {get;set;}                                          //回访结果：1 满意 2基本满意 3不满意
		public string feedBack {get;set;}                                          //处理结果

		/// <summary>
		/// 构造函数
		/// </summary>
		public WeChatComplaintReturn()
		{
			 billId = 0;                                              //单据编号
			 // 0 is outside the 1 to 3 range listed above, so a fresh instance carries no visit
			 // result until one is set.
			 returnFlag = 0;                                          //回访结果：1 满意 2基本满意 3不满意
			 feedBack = string.Empty;                                          //处理结果
		}
	}
}
