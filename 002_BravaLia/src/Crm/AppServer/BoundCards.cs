/*
 * Plain data holder for one bound membership card; fields start at zero or empty until filled.
 */
namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 绑定的一张会员卡；isFirst=1 为当前选用的卡（WX_CHOICEHYK）
    /// </summary>
    public class BoundCards
    {
        public int vipId = 0;
        public string vipNo = string.Empty;
        public int vipType = 0;
        public string vipTypeName = string.Empty;
        public int storeId = 0;
        public int isFirst = 0;
    }
}
