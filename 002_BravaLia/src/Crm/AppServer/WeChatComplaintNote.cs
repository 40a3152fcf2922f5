namespace BravaLia.Crm.AppServer
{
	/// <summary>
	/// 投诉建议处理  
	/// </summary>
	public class WeChatComplaintNote
	{
		/// <summary>
		/// This is a string, not a bool: success is the text "true", and it starts empty.
		/// </summary>
		public string success {get;set;}                                          //成功 字符串“true”
		public int billId {get;set;}                                              //单据编号

		/// <summary>
		/// 构造函数
		/// </summary>
		public WeChatComplaintNote()
		{
			 success = string.Empty;                                          //成功 字符串“true”
			 billId = 0;                                              //单据编号
		}
	}
}
