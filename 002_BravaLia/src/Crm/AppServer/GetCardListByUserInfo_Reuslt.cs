/*
 * Holds one membership card found by a phone lookup, with every field initialised to a non-null
 * default.
 */
namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 按手机号查询到的一张会员卡；icon 为卡类型图片（HYKDEF.IMG）
    /// </summary>
    public class GetCardListByUserInfo_Reuslt
    {
        public int cardId = 0;
        public string cardCode = string.Empty;
        public int cardType = 0;
        public string cardTypeName = string.Empty;
        public double curpoint = 0;
        public double balance = 0;
        public string icon = string.Empty;
    }
}
