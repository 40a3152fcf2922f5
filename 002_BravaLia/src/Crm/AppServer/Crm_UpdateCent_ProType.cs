/*
 * Four store scopes, numbered 0, 2, 3 and 4; no member has value 1.
 */
namespace BravaLia.Crm.AppServer
{
    public enum Crm_UpdateCent_ProType
    {
        SingleStore = 0,//单店
        SameMerchantStore = 2,//同意商家门店
        AllStore = 3,//所有门店
        ManageMerchantStore = 4,//管理所有同意商家的门店
    }
}
