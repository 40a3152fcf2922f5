namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 同手机号的会员卡切换结果：retflag 0 为换卡成功，note 为说明
    /// </summary>
    public class WeChatChangeCardBySamePhone_Result
    {
        public int retflag = 0;
        public string note = string.Empty;
    }
}
