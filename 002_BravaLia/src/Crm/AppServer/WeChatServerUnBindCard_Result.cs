namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 解绑会员卡结果：retflag 0 为解绑成功，note 为说明
    /// </summary>
    public class WeChatServerUnBindCard_Result
    {
        public int retflag = 0;
        public string note = string.Empty;
    }
}
