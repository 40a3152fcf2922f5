/*
 * Thin wrappers that pass business parameters straight to the matching BFPLATZTManager call and
 * hand back its bool result and out values unchanged. The order, flight and flight-history calls
 * pass an empty token. Only the service-list lookup forwards the caller's token, after wrapping
 * sysId in a request object. Failure detail comes back in rMsg from the manager.
 */
using System.Collections.Generic;

namespace BravaLia.ZT.TelvoTix
{
    /// <summary>
    /// 中台业务调用：为各业务组装参数后交给 BFPLATZTManager 的统一接口。
    /// 中台接口不校验 token（apiBaseRequest 按 AppSecret 签名），所以业务调用传空 token。
    /// </summary>
    public class BFPLATZTProc
    {
        /// <summary>
        /// 从中台配置中心取系统 sysId 下的应用及其参数（TELVOTIX.BFLIB.SERVICE.GETLIST）
        /// </summary>
        public static bool GetCacheServiceList(int sysId, string userName, string token, out List<BFPLATZTManager.ZT_CACHE_appInfo> resultInfo, out string rMsg)
        {
            // The request carries a list of arguments. Here it holds exactly one item, with sysId
            // as its decimal string, so 12 becomes "12".
            BFPLATZTManager.ZT_CACHE_CONFIGInfo_P paramInfo = new BFPLATZTManager.ZT_CACHE_CONFIGInfo_P();
            paramInfo.reqArgs = new List<BFPLATZTManager.ZT_CACHE_CONFIGInfo_Pitem>();
            paramInfo.reqArgs.Add(new BFPLATZTManager.ZT_CACHE_CONFIGInfo_Pitem { sysId = sysId.ToString() });
            // The caller's token is forwarded as given, unlike the other wrappers in this class,
            // which pass string.Empty.
            return BFPLATZTManager.GetServiceList(token, paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 中台订单列表
        /// </summary>
        public static bool GetZtB2cWebOrderList(ZT_B2CWEB_ORDERLIST_QUERY_P paramInfo, out List<ZT_B2CWEB_ORDERLIST_QUERY_R> resultInfo, out string rMsg)
        {
            // Uses an empty token, as the class note says. paramInfo is passed through without
            // checks, so null handling is whatever the manager does.
            return BFPLATZTManager.GetTELVOTIX_ZT_B2CWEB_ORDERLIST_QUERY(string.Empty, paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 中台订单详情
        /// </summary>
        public static bool GetZtB2cWebOrderInfo(ZT_B2CWEB_ORDERINFO_QUERY_P paramInfo, out ZT_B2CWEB_ORDERINFO_QUERY_R resultInfo, out string rMsg)
        {
            return BFPLATZTManager.GetTELVOTIX_ZT_B2CWEB_ORDERINFO_QUERY(string.Empty, paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 托管会员的未提货航班信息
        /// </summary>
        public static bool GetZtB2cFlyInfo(ZT_WeChatGetFlyInfo_P paramInfo, out List<ZT_WeChatGetFlyInfo_R> resultInfo, out string rMsg)
        {
            return BFPLATZTManager.GetTELVOTIX_ZT_B2CWEB_UNDELIVEREDLIST_QUERY(string.Empty, paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 修改未提货的航班信息
        /// </summary>
        public static bool UpdateZtB2cFlyInfo(ZT_B2CupdateFlyInfo_P paramInfo, out ZT_B2CupdateFlyinfo_R resultInfo, out string rMsg)
        {
            return BFPLATZTManager.GetTELVOTIX_ZT_B2CWEB_UNDELIVERED_QUERY(string.Empty, paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 航班修改历史
        /// </summary>
        public static bool GetZtB2cFlyHisInfo(ZT_WeChatGetFlyHistoryInfo_P paramInfo, out List<ZT_WeChatGetFlyHistoryInfo_R> resultInfo, out string rMsg)
        {
            return BFPLATZTManager.GetTELVOTIX_B2C_DUTYFREE_UNDELIVEREDHISTORY_QUERY(string.Empty, paramInfo, out resultInfo, out rMsg);
        }
    }
}
