/*
 * Holds the mobile number used to look up a member's cards.
 */
namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 按手机号查询会员卡列表请求
    /// </summary>
    public class GetCardListByUserInfo_Param
    {
        public string mobile { get; set; }
    }
}
