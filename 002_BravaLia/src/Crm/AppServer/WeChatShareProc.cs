/*
 * Builds the title, description, image and link of a WeChat share card by picking one table from
 * the requested share code and reading the first matching row into a WeChatShareInfo.
 * WeChatShareCon carries the ids each code needs. WeChatGetShareInformation opens the CRMDB
 * connection, resolves the member through PromProc.FindVipBaseInformation on the same command,
 * runs at most one share query and puts the result in AppInterfaceData.data. An open failure, a
 * rejected member lookup or a query exception returns without setting data. The connection is
 * closed in finally on every path.
 */
using System;
using System.Text;

using System.Data;
using System.Security.Cryptography;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Each share code reads only some of these ids: 3 uses billId, giftGroupFlag and, for flag 2,
    /// giftGroupId; 4 uses ruleId, storeId and couponId; 5 and 6 use billId and couponId; 7 and 8
    /// use none and take the public account id from the HTML5 request instead. Ids a code does not
    /// use stay 0 and never reach the SQL text.
    /// </summary>
    public class WeChatShareCon
    {
        public int shareId { get; set; }        //请求类型
        public int billId { get; set; }         //大礼包/福袋单据码
        public int giftGroupFlag { get; set; }  //1福袋单据 2大礼包礼包
        public int giftGroupId { get; set; }    //大礼包的礼包码
        public int couponId { get; set; }       //优惠券码
        public int ruleId { get; set; }         //优惠券规则码
        public int storeId { get; set; }        //门店
        public WeChatShareCon()
        {
            shareId = 0;
            billId = 0;
            giftGroupFlag = 0;
            giftGroupId = 0;
            couponId = 0;
            ruleId = 0;
            storeId = 0;
        }
    }

    /// <summary>
    /// Becomes AppInterfaceData.data. Every field starts as an empty string, so when no row
    /// matches, or the share code has no branch, the caller gets four empty strings rather than
    /// nulls.
    /// </summary>
    public class WeChatShareInfo
    {
        public string title { get; set; }       //标题
        public string describe { get; set; }    //简介
        public string img { get; set; }         //图片
        public string url { get; set; }         //连接
        public WeChatShareInfo()
        {
            title = string.Empty;
            describe = string.Empty;
            img = string.Empty;
            url = string.Empty;
        }
    }

    public class WeChatShareProc
    {
        /// <summary>
        /// Error replies use apiStatus 1 after a caught exception, or the status
        /// FindVipBaseInformation set after a rejected lookup; only a run with no error reaches the
        /// assignment of data at the end.
        /// </summary>
        public static void WeChatGetShareInformation(out CrmAppInterface AppInterfaceData, WeChatShareCon condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string sExcepMes = string.Empty;
            string msg = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            // The reply is stamped before any database work, but FindVipBaseInformation below
            // replaces this object through its own out parameter, so from that call on the caller
            // receives the object it built.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            WeChatShareInfo pWeChatShareInfo = new WeChatShareInfo();

            // The same command is handed to FindVipBaseInformation and then reused for the share
            // query, so both run on this one connection.
            System.Data.Common.DbConnection pDbConn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand pDbCmd = pDbConn.CreateCommand();
            System.Data.Common.DbDataReader pReader = null;

            StringBuilder pSBuider = new StringBuilder();

            try
            {
                // Opening gets its own try so a connection failure is reported with the same
                // message and log format as a query failure, before any member lookup runs.
                try
                {
                    pDbConn.Open();
                }
                catch (Exception ex)
                {
                    sExcepMes = "微信服务处理出错";
                    // Database-layer exceptions are logged with their message only; other
                    // exceptions also log pDbCmd.CommandText, which is still empty here because no
                    // query has been set yet.
                    if (ex is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sExcepMes;
                        msg = sExcepMes + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sExcepMes;
                        msg = sExcepMes + " " + ex.Message + " " + pDbCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetShareInformation:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                    // Returning inside the outer try still runs the finally block, so Close is
                    // called even on the connection that failed to open.
                    return;
                }

                try
                {
                    int iShareId = condition.shareId;  //分享码：3大礼包  4优惠券规则  5优惠券  6卡券包

                    int iVipId = 0;
                    int iVipType = 0;
                    WeChatMemberCardInfo vipCardInfo = null;

                    // The member is resolved before any share lookup, so a request the lookup
                    // rejects ends here with the lookup's status and no data, even for share codes
                    // whose queries never use the member.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out vipCardInfo, AppHtml5InterfaceData, pDbCmd);
                    if (AppInterfaceData.apiStatus > 0)
                    {
                        return;
                    }

                    iVipId = vipCardInfo.vipId;
                    iVipType = vipCardInfo.vipType;

                    // Code 3 is the only one with a sub-choice: giftGroupFlag 1 reads the whole
                    // bill, 2 reads one gift group in it, and any other flag runs no query and
                    // returns empty share info.
                    if (iShareId == 3) //大礼包
                    {
                        if (condition.giftGroupFlag == 1) //福袋单据
                        {
                            pSBuider.Length = 0;
                            pSBuider.Append(" select TITLE,BMQFFDYD.DESCRIBE,IMG,URL");
                            pSBuider.Append(" from BMQFFDYD");
                            // For billId 15 the command text becomes " select
                            // TITLE,BMQFFDYD.DESCRIBE,IMG,URL from BMQFFDYD where JLBH=15".
                            pSBuider.Append(" where JLBH=").Append(condition.billId);
                            pDbCmd.CommandText = pSBuider.ToString();
                            // Each query is written to the SQL log before it runs, so the text of
                            // a query that throws is already in the log.
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + pDbCmd.CommandText + "\r\n");
                            pReader = pDbCmd.ExecuteReader();
                            // Only the first row is read: further matches are ignored, and with no
                            // match the empty defaults remain.
                            if (pReader.Read())
                            {
                                // Columns are read by position 0 to 3 in SELECT order, so
                                // reordering the select list changes which field receives which
                                // value.
                                pWeChatShareInfo.title = BravaLia.Pub.DbUtils.GetString(pReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                pWeChatShareInfo.describe = BravaLia.Pub.DbUtils.GetString(pReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                pWeChatShareInfo.img = BravaLia.Pub.DbUtils.GetString(pReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                pWeChatShareInfo.url = BravaLia.Pub.DbUtils.GetString(pReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            }
                            // Each branch closes its reader and clears parameters, leaving the
                            // shared command as it found it.
                            pReader.Close();
                            pDbCmd.Parameters.Clear();
                        }
                        else if (condition.giftGroupFlag == 2) //大礼包礼包
                        {
                            pSBuider.Length = 0;
                            // This table supplies the image from IMG2 rather than IMG, but it
                            // still lands in img.
                            pSBuider.Append(" select TITLE,BMQFFDYD_LB.DESCRIBE,IMG2,URL");
                            pSBuider.Append(" from BMQFFDYD_LB");
                            pSBuider.Append(" where JLBH=").Append(condition.billId);
                            // With billId 15 and giftGroupId 2 the filter reads " where JLBH=15
                            // and LBID=2", so a gift group is matched only within its own bill.
                            pSBuider.Append(" and LBID=").Append(condition.giftGroupId);
                            pDbCmd.CommandText = pSBuider.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + pDbCmd.CommandText + "\r\n");
                            pReader = pDbCmd.ExecuteReader();
                            if (pReader.Read())
                            {
                                pWeChatShareInfo.title = BravaLia.Pub.DbUtils.GetString(pReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                pWeChatShareInfo.describe = BravaLia.Pub.DbUtils.GetString(pReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                pWeChatShareInfo.img = BravaLia.Pub.DbUtils.GetString(pReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                pWeChatShareInfo.url = BravaLia.Pub.DbUtils.GetString(pReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            }
                            pReader.Close();
                            pDbCmd.Parameters.Clear();
                        }
                    }
                    // The remaining codes are separate ifs, not else-ifs, but shareId holds one
                    // value so at most one runs; a code outside 3 to 8 runs no query and returns
                    // empty share info with the lookup's status.
                    if (iShareId == 4) //优惠券规则
                    {
                        pSBuider.Length = 0;
                        pSBuider.Append(" select TITLE,MOBILE_YHQGZTEM.DESCRIBE,IMG,URL");
                        pSBuider.Append(" from MOBILE_YHQGZTEM");
                        // For ruleId 7, storeId 1 and couponId 3 the filter is " where GZID=7 and
                        // MDID=1 and YHQID=3"; all three must match one row or the share info
                        // stays empty.
                        pSBuider.Append(" where GZID=").Append(condition.ruleId);
                        pSBuider.Append(" and MDID=").Append(condition.storeId);
                        pSBuider.Append(" and YHQID=").Append(condition.couponId);
                        pDbCmd.CommandText = pSBuider.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + pDbCmd.CommandText + "\r\n");
                        pReader = pDbCmd.ExecuteReader();
                        if (pReader.Read())
                        {
                            pWeChatShareInfo.title = BravaLia.Pub.DbUtils.GetString(pReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            pWeChatShareInfo.describe = BravaLia.Pub.DbUtils.GetString(pReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            pWeChatShareInfo.img = BravaLia.Pub.DbUtils.GetString(pReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            pWeChatShareInfo.url = BravaLia.Pub.DbUtils.GetString(pReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        }
                        pReader.Close();
                        pDbCmd.Parameters.Clear();
                    }
                    if (iShareId == 5) //优惠券
                    {
                        pSBuider.Length = 0;
                        pSBuider.Append(" select TITLE,WX_BUGCOUPONDYDITEM.DESCRIBE,IMG,URL");
                        pSBuider.Append(" from WX_BUGCOUPONDYDITEM");
                        // Codes 5 and 6 both filter on billId plus couponId, but against different
                        // tables, with couponId compared to YHQID here and to BMQID for code 6.
                        pSBuider.Append(" where JLBH=").Append(condition.billId);
                        pSBuider.Append(" and YHQID=").Append(condition.couponId);
                        pDbCmd.CommandText = pSBuider.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + pDbCmd.CommandText + "\r\n");
                        pReader = pDbCmd.ExecuteReader();
                        if (pReader.Read())
                        {
                            pWeChatShareInfo.title = BravaLia.Pub.DbUtils.GetString(pReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            pWeChatShareInfo.describe = BravaLia.Pub.DbUtils.GetString(pReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            pWeChatShareInfo.img = BravaLia.Pub.DbUtils.GetString(pReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            pWeChatShareInfo.url = BravaLia.Pub.DbUtils.GetString(pReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        }
                        pReader.Close();
                        pDbCmd.Parameters.Clear();
                    }
                    if (iShareId == 6) //卡券包
                    {
                        pSBuider.Length = 0;
                        pSBuider.Append(" select TITLE,BMQYCZZDYD_BMQ.DESCRIBE,IMG,URL");
                        pSBuider.Append(" from BMQYCZZDYD_BMQ");
                        pSBuider.Append(" where JLBH=").Append(condition.billId);
                        pSBuider.Append(" and BMQID=").Append(condition.couponId);
                        pDbCmd.CommandText = pSBuider.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + pDbCmd.CommandText + "\r\n");
                        pReader = pDbCmd.ExecuteReader();
                        if (pReader.Read())
                        {
                            pWeChatShareInfo.title = BravaLia.Pub.DbUtils.GetString(pReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            pWeChatShareInfo.describe = BravaLia.Pub.DbUtils.GetString(pReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            pWeChatShareInfo.img = BravaLia.Pub.DbUtils.GetString(pReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            pWeChatShareInfo.url = BravaLia.Pub.DbUtils.GetString(pReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        }
                        pReader.Close();
                        pDbCmd.Parameters.Clear();
                    }
                    // Codes 7 and 8 ignore condition and select by the HTML5 request's publicid;
                    // they differ only in LX, 1 here and 0 for code 8, and both require
                    // BJ_SHARE=0.
                    if (iShareId == 7) //会员中心信息
                    {
                        pSBuider.Length = 0;
                        pSBuider.Append(" select TITLE,WX_SHARE.DESCRIBE,IMG,URL");
                        pSBuider.Append(" from WX_SHARE");
                        pSBuider.Append(" where PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                        pSBuider.Append(" and LX = 1 and BJ_SHARE=0 ");
                        pDbCmd.CommandText = pSBuider.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + pDbCmd.CommandText + "\r\n");
                        pReader = pDbCmd.ExecuteReader();
                        if (pReader.Read())
                        {
                            pWeChatShareInfo.title = BravaLia.Pub.DbUtils.GetString(pReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            pWeChatShareInfo.describe = BravaLia.Pub.DbUtils.GetString(pReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            pWeChatShareInfo.img = BravaLia.Pub.DbUtils.GetString(pReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            pWeChatShareInfo.url = BravaLia.Pub.DbUtils.GetString(pReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        }
                        pReader.Close();
                        pDbCmd.Parameters.Clear();
                    }
                    if (iShareId == 8) //首页信息
                    {
                        pSBuider.Length = 0;
                        pSBuider.Append(" select TITLE,WX_SHARE.DESCRIBE,IMG,URL");
                        pSBuider.Append(" from WX_SHARE");
                        pSBuider.Append(" where PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                        pSBuider.Append(" and LX = 0 and BJ_SHARE=0");
                        pDbCmd.CommandText = pSBuider.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + pDbCmd.CommandText + "\r\n");
                        pReader = pDbCmd.ExecuteReader();
                        if (pReader.Read())
                        {
                            pWeChatShareInfo.title = BravaLia.Pub.DbUtils.GetString(pReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            pWeChatShareInfo.describe = BravaLia.Pub.DbUtils.GetString(pReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            pWeChatShareInfo.img = BravaLia.Pub.DbUtils.GetString(pReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            pWeChatShareInfo.url = BravaLia.Pub.DbUtils.GetString(pReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        }
                        pReader.Close();
                        pDbCmd.Parameters.Clear();
                    }
                }
                catch (Exception ex)
                {
                    sExcepMes = "微信服务处理出错";
                    // Same reporting as the open failure, but CommandText now holds the last query
                    // set, so a non-database exception logs the SQL that was running.
                    if (ex is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sExcepMes;
                        msg = sExcepMes + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sExcepMes;
                        msg = sExcepMes + " " + ex.Message + " " + pDbCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetShareInformation:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                    return;
                }
            }
            finally
            {
                // Runs after every return above, so the connection is closed on success, on both
                // error paths and after a rejected member lookup.
                pDbConn.Close();
            }

            if (sExcepMes.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sExcepMes;
            }

            // Reached only when no exception occurred and the lookup succeeded; data is set even
            // when no query ran or no row matched, and then holds empty strings.
            AppInterfaceData.data = pWeChatShareInfo;
        }
    }

}
