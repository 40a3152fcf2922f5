/*
 * Builds the list of coupon-purchase rules a WeChat member can buy from now, and returns it in a
 * CrmAppInterface whose data is a list of WeChatPayBuyCouponRule. Both methods take the same path:
 * they open the CRMDB connection, resolve the member's card through
 * PromProc.FindVipBaseInformation and read the database server time. They then collect the numbers
 * of the active rule bills for the public account, load the coupon items of those bills for the
 * member's card type, and mark each item with checkBuyCouponLimit. The first method loads all
 * bills in one query with a caller-chosen sort, which includes a sales-count ranking; the second
 * queries bill by bill with a fixed sort. A finally block closes the connection on every exit
 * path.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using EVVONEX.Pub;
using BravaLia.Pub;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using static BravaLia.Crm.AppServer.CrmAppServerPlatform;
using NoteLib;
/// <summary>
/// 12 购券支付(购买优惠券)
/// </summary>
namespace BravaLia.Crm.AppServer
{
    public partial class WeChatBuyCouponPayProc
    {
        /// <summary>
        /// 2.4获取购券支付规则列表
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetBuyCouponRuleList(out CrmAppInterface AppInterfaceData, WeChatGetBuyRuleCondition condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // errDesc also acts as the failure flag. If it is non-empty at the end, the reply gets
            // apiStatus 1 with that text as info, while data still receives the list, which may be
            // empty.
            string errDesc = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string logStr = string.Empty;
            List<WeChatPayBuyCouponRule> listItem = new List<WeChatPayBuyCouponRule>();
            // One connection and one command serve every query below, so each reader must be
            // closed and the parameters cleared before the command text is replaced.
            DbConnection crmDbConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbCmd = crmDbConn.CreateCommand();
            DbDataReader dbReader = null;
            StringBuilder sbCmd = new StringBuilder();

            try
            {
                try
                {
                    crmDbConn.Open();
                }
                catch (Exception ex)
                {
                    errDesc = "微信服务处理出错";
                    // A MyDbException is logged with its message only; for any other exception the
                    // command text is appended as well.
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errDesc;
                        logStr = errDesc + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errDesc;
                        logStr = errDesc + " " + ex.Message + " " + dbCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetBuyCouponRuleList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logStr + "\r\n");
                    // Returning here still runs the finally block, so the connection is closed;
                    // data is left unset on this path.
                    return;
                }

                try
                {
                    int CardType = 0;
                    int vipId = 0;
                    string cardCode = string.Empty;
                    WeChatMemberCardInfo wxCard = null;
                    // FindVipBaseInformation assigns AppInterfaceData through its out parameter,
                    // so the object created above is replaced by the one it sets. A positive
                    // apiStatus ends the request with the status and info the callee chose, and
                    // wxCard is read only after that check.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out wxCard, AppHtml5InterfaceData, dbCmd);
                    if (AppInterfaceData.apiStatus > 0) return;
                    vipId = wxCard.vipId;
                    cardCode = wxCard.cardCode;
                    CardType = wxCard.vipType;

                    int publicid = AppHtml5InterfaceData.publicid;
                    string unionid = AppHtml5InterfaceData.unionid;

                    int storeId = condition.storeId;
                    string openid = AppHtml5InterfaceData.openid;

                    List<int> btdhlist = new List<int>();
                    // The database server clock, not the local clock, defines "now". It bounds the
                    // active-rule window in the first query and is the base for each item's
                    // remaining time.
                    DateTime currentTime = DbUtils.GetDbServerTime(dbCmd);

                    // The same StringBuilder holds the text of every query, so it is emptied
                    // before each one is built.
                    sbCmd.Length = 0;
                    sbCmd.Append(" select JLBH from WX_BUGCOUPONDYD");
                    sbCmd.Append(" where STATUS=2");
                    // PUBLICID comes from the request's interface data, so only bills of that
                    // public account are considered.
                    sbCmd.Append(" and PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                    sbCmd.Append(" and KSSJ<= ");
                    // The same named placeholder RQ is written at both bounds, so the one datetime
                    // value bound below serves both KSSJ <= RQ and JSSJ >= RQ. Only bills with
                    // STATUS 2 whose window contains the server time are selected.
                    DbUtils.SpellSqlParameter(crmDbConn, sbCmd, "", "RQ", "");
                    sbCmd.Append(" and JSSJ>= ");
                    DbUtils.SpellSqlParameter(crmDbConn, sbCmd, "", "RQ", "");
                    dbCmd.CommandText = sbCmd.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    // The parameter is added after the command text is set and before
                    // ExecuteReader runs.
                    DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "RQ", currentTime);
                    dbReader = dbCmd.ExecuteReader();
                    while (dbReader.Read())
                    {
                        btdhlist.Add(DbUtils.GetInt(dbReader, 0));
                    }
                    dbReader.Close();
                    // Clearing removes RQ, so it is not sent with the later queries, which carry
                    // no parameters.
                    dbCmd.Parameters.Clear();

                    // With no active bills the item query is skipped and a fixed notice is set
                    // instead, which gives apiStatus 1 with an empty data list.
                    if (btdhlist.Count > 0)
                    {
                        string sortFieldStr = string.Empty;
                        // sortField 1 orders by end date (JSRQ), 2 by coupon amount (YHQJE) and 3
                        // by the sales count SL; 0 leaves the order clause out. For 3 the string
                        // "hot" set here is not used, because the order clause below is built from
                        // SL directly.
                        switch (condition.sortField)
                        {
                            case 1:
                                sortFieldStr = "JSRQ";
                                break;
                            case 2:
                                sortFieldStr = "YHQJE";
                                break;
                            case 3:
                                sortFieldStr = "hot";
                                break;
                        }
                        string sortTypeStr = string.Empty;
                        // sortType 0 gives asc and 1 gives desc; with any other value no direction
                        // is written, so the database's default ascending order applies.
                        switch (condition.sortType)
                        {
                            case 0:
                                sortTypeStr = "asc";
                                break;
                            case 1:
                                sortTypeStr = "desc";
                                break;
                        }

                        // The bill numbers are integers, so they are joined straight into an IN
                        // list: bills 5 and 8 give "5,8" and the clause A.JLBH in (5,8).
                        string listStr = string.Join(",", btdhlist);
                        sbCmd.Length = 0;

                        sbCmd.Append("  select PAYMONEY,YHQID,YHQJE,JSRQ,YHQMC,LIMIT1,LIMITCONTENT,JSMC,IMG,LIMIT_HY,LIMITCONTENT_HY,HDJS,GZSM,SHOWNAME");
                        sbCmd.Append(" ,LIMIT_HYKTYPE,LIMITCONTENT_HYKTYPE,LIMIT_DAY,LIMITCONTENT_DAY,ENDTIME,JLBH");
                        // JLBH is column index 19 and is read as billId; SL, added only for
                        // sortField 3, sits at index 20 and is used only for ordering.
                        if (condition.sortField == 3) sbCmd.Append(" ,SL");
                        sbCmd.Append(" from (");
                        sbCmd.Append(" select  A.JLBH,A.PAYMONEY,A.YHQID,A.YHQJE,A.JSRQ,C.YHQMC,A.LIMIT1,A.LIMITCONTENT,A.JSMC,A.IMG,A.LIMIT_HY,A.LIMITCONTENT_HY,A.HDJS,A.GZSM,A.SHOWNAME");
                        sbCmd.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY,A.ENDTIME ");
                        // The null-handling function name is chosen for the connected database, so
                        // an item with no count row gets SL 0 instead of null.
                        if (condition.sortField == 3) sbCmd.Append(" ," + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(crmDbConn)) + "(D.SL,0) SL");
                        sbCmd.Append(" from WX_BUGCOUPONDYDITEM A,WX_BUGCOUPONDYDITEM_HYKTYPE B,YHQDEF C ");
                        // A storeId of 0 or more joins the bill-to-store table, so only bills
                        // linked to that store (MDID) are returned; a negative storeId applies no
                        // store filter.
                        if (!(storeId < 0)) sbCmd.Append(" ,WX_BUGCOUPONDYD_MD E");
                        // Subquery D counts purchase coupon records for the listed bills and the
                        // member's card type, grouped per bill and coupon. It exposes a text key
                        // of bill and coupon joined by an underscore, so bill 5 with coupon 12
                        // gives "5_12", with its count as SL. Each branch builds that key with its
                        // database's concatenation syntax.
                        if (condition.sortField == 3)
                        {
                            if (DbUtils.GetDbSystemName(crmDbConn) == "ORACLE")
                            {
                                sbCmd.Append(" ,(select W.GZJLBH||'_'||A.YHQID  GROUPKEY,count(1) SL from WX_PAYJL_YHQ A,WX_PAYJL W where A.CODE=W.CODE and W.GZJLBH in (").Append(listStr).Append(")");
                                sbCmd.Append(" and W.HYKTYPE=").Append(CardType);
                                sbCmd.Append(" group by W.GZJLBH,A.YHQID) D");
                            }
                            else if (DbUtils.GetDbSystemName(crmDbConn) == "SYSBASE")
                            {
                                sbCmd.Append(" ,(select W.GZJLBH+'_'+A.YHQID GROUPKEY,count(1) SL from WX_PAYJL_YHQ A,WX_PAYJL W where A.CODE=W.CODE and W.GZJLBH in (").Append(listStr).Append(")");
                                sbCmd.Append(" and W.HYKTYPE=").Append(CardType);
                                sbCmd.Append(" group by W.GZJLBH,A.YHQID) D");
                            }
                            else
                            {
                                sbCmd.Append(" ,(select CONCAT(W.GZJLBH,'_',A.YHQID)  GROUPKEY,count(1) SL from WX_PAYJL_YHQ A,WX_PAYJL W where A.CODE=W.CODE and W.GZJLBH in (").Append(listStr).Append(")");
                                sbCmd.Append(" and W.HYKTYPE=").Append(CardType);
                                sbCmd.Append(" group by W.GZJLBH,A.YHQID) D");
                            }
                        }
                        // An item is returned only if it belongs to an active bill, has a row in B
                        // for the member's card type and has a coupon definition in YHQDEF.
                        sbCmd.Append(" where  A.JLBH in (").Append(listStr).Append(")");
                        sbCmd.Append(" and B.HYKTYPE=").Append(CardType);
                        sbCmd.Append(" and A.JLBH=B.JLBH and A.YHQID=B.YHQID and B.YHQID=C.YHQID");
                        if (!(storeId < 0)) sbCmd.Append(" and A.JLBH=E.JLBH and E.MDID=").Append(storeId);
                        if (condition.sortField == 3)
                        {
                            // The same text key is built on the item side to match D. Oracle's (+)
                            // and Sybase's *= make this an outer join, so items with no purchase
                            // records keep their row.
                            if (DbUtils.GetDbSystemName(crmDbConn) == "ORACLE") sbCmd.Append(" and (A.JLBH||'_'||A.YHQID)=D.GROUPKEY(+)");
                            else if (DbUtils.GetDbSystemName(crmDbConn) == "SYSBASE")
                            {
                                sbCmd.Append(" and (A.JLBH+'_'+A.YHQID)*=D.GROUPKEY");
                            }
                            else
                            {
                                // Here the match is a plain equality join, so an item appears only
                                // if D has a count row with its key.
                                sbCmd.Append(" and CONCAT(A.JLBH,'_',A.YHQID)=D.GROUPKEY");
                            }

                        }
                        sbCmd.Append(" ) T");
                        // For sortField 3 the rows are ordered by SL in the chosen direction, and
                        // for 1 or 2 by the mapped column. With sortField 0 the rows come back in
                        // whatever order the database returns.
                        if (condition.sortField == 3) sbCmd.Append(" order by SL").Append(" ").Append(sortTypeStr);
                        else if (condition.sortField != 0) sbCmd.Append(" order by ").Append(sortFieldStr).Append(" ").Append(sortTypeStr);

                        dbCmd.CommandText = sbCmd.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                        dbReader = dbCmd.ExecuteReader();

                        while (dbReader.Read())
                        {
                            WeChatPayBuyCouponRule item = new WeChatPayBuyCouponRule();
                            item.cardType = CardType;
                            // Column positions follow the outer select list; PAYMONEY is read as
                            // an int while YHQJE is read as a double.
                            item.billId = DbUtils.GetInt(dbReader, 19);
                            item.payMoney = DbUtils.GetInt(dbReader, 0);
                            item.couponId = DbUtils.GetInt(dbReader, 1);
                            item.couponMoney = DbUtils.GetDouble(dbReader, 2);
                            item.validDate = DbUtils.GetDateTime(dbReader, 3);
                            // Each GetString call passes the character-set flag from Config and a
                            // length limit of 100, 200 or 10000, depending on the column.
                            item.couponName = DbUtils.GetString(dbReader, 4, Config.DbCharSetIsNotChinese, 100);
                            item.limitNumber = DbUtils.GetInt(dbReader, 5);
                            item.limitContent = DbUtils.GetString(dbReader, 6, Config.DbCharSetIsNotChinese, 200);
                            item.couponBrief = DbUtils.GetString(dbReader, 7, Config.DbCharSetIsNotChinese, 200);
                            // The stored image value goes through ImageMakeBuildWildeUrl before it
                            // reaches the client.
                            item.couponImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dbReader, 8, Config.DbCharSetIsNotChinese, 200));
                            item.limitNumberVip = DbUtils.GetInt(dbReader, 9);
                            item.limitContentVip = DbUtils.GetString(dbReader, 10, Config.DbCharSetIsNotChinese, 10000);
                            item.brief = DbUtils.GetString(dbReader, 11, Config.DbCharSetIsNotChinese, 10000);
                            item.ruleDetail = DbUtils.GetString(dbReader, 12, Config.DbCharSetIsNotChinese, 10000);
                            item.showName = DbUtils.GetString(dbReader, 13, Config.DbCharSetIsNotChinese, 100);
                            item.limitNumber_VipType = DbUtils.GetInt(dbReader, 14);
                            item.limitContent_VipType = DbUtils.GetString(dbReader, 15, Config.DbCharSetIsNotChinese, 10000);
                            item.limitNumber_Day = DbUtils.GetInt(dbReader, 16);
                            item.limitContent_Day = DbUtils.GetString(dbReader, 17, Config.DbCharSetIsNotChinese, 10000);
                            item.endDate = DbUtils.GetDateTime(dbReader, 18);
                            // endTime is the difference between the ConvertDateTimeInt values for
                            // ENDTIME and for the server time read earlier; values of 1000 and 400
                            // give 600.
                            item.endTime = CrmPubUtils.ConvertDateTimeInt(item.endDate) - CrmPubUtils.ConvertDateTimeInt(currentTime);
                            listItem.Add(item);
                        }

                        dbReader.Close();
                        dbCmd.Parameters.Clear();

                        bool bLimit = false;
                        string errMsg = string.Empty;
                        // The limit checks run only after the reader is closed, because
                        // checkBuyCouponLimit is handed the same command object.
                        for (int i = 0; i < listItem.Count; i++)
                        {
                            // Each item is checked with CurrentMethod.getrules, the shared server
                            // time and the openid. Its errMsg is discarded and only the boolean is
                            // kept: true gives canRecieve 1 and false gives 0.
                            bLimit = checkBuyCouponLimit(out errMsg, dbCmd, CurrentMethod.getrules, currentTime, listItem[i], openid, false);
                            if (bLimit)
                            {
                                listItem[i].canRecieve = 1;
                            }
                            else
                            {
                                listItem[i].canRecieve = 0;
                            }
                        }
                    }
                    else
                    {
                        // This notice is not an exception. It reaches the end-of-method check,
                        // which sets apiStatus 1 while data still gets the empty list.
                        errDesc = "暂时还没有活动哦！";
                    }
                }
                catch (Exception ex)
                {
                    errDesc = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errDesc;
                        logStr = errDesc + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errDesc;
                        // For errors other than MyDbException the last command text set on the
                        // shared command is logged with the message.
                        logStr = errDesc + " " + ex.Message + " " + dbCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetBuyCouponRuleList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logStr + "\r\n");
                    // As above, data is left unset and the finally block closes the connection.
                    return;
                }
            }
            finally
            {
                // This runs on every exit, including the early returns after a failed open, after
                // FindVipBaseInformation and from the catch blocks.
                crmDbConn.Close();
            }

            // Reached only when no exception occurred and the member check passed; errDesc is then
            // non-empty only in the no-active-bills case.
            if (errDesc.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errDesc;
            }
            // data is assigned on this path alone, so callers get a list, possibly empty, only
            // when no early return happened.
            AppInterfaceData.data = listItem;
        }

        /// <summary>
        /// 2.4获取购券支付规则列表 正式
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetBuyCouponRuleListNewYHQ(out CrmAppInterface AppInterfaceData, WeChatGetBuyRuleCondition condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // This method keeps the same contract as the one above, but it reads the items with
            // one query per active bill, always sorted by end date descending. condition.sortField
            // and condition.sortType are not read here.
            string errDesc = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string logStr = string.Empty;
            List<WeChatPayBuyCouponRule> listItem = new List<WeChatPayBuyCouponRule>();
            DbConnection crmDbConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbCmd = crmDbConn.CreateCommand();
            DbDataReader dbReader = null;
            StringBuilder sbCmd = new StringBuilder();

            try
            {
                try
                {
                    crmDbConn.Open();
                }
                catch (Exception ex)
                {
                    errDesc = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errDesc;
                        logStr = errDesc + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errDesc;
                        logStr = errDesc + " " + ex.Message + " " + dbCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetBuyCouponRuleList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logStr + "\r\n");
                    return;
                }

                try
                {
                    int CardType = 0;
                    int vipId = 0;
                    string cardCode = string.Empty;
                    WeChatMemberCardInfo wxCard = null;
                    // As above, the out call replaces AppInterfaceData, and a positive apiStatus
                    // ends the request with the callee's status and info.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out wxCard, AppHtml5InterfaceData, dbCmd);
                    if (AppInterfaceData.apiStatus > 0) return;
                    vipId = wxCard.vipId;
                    cardCode = wxCard.cardCode;
                    CardType = wxCard.vipType;

                    int publicid = AppHtml5InterfaceData.publicid;
                    string unionid = AppHtml5InterfaceData.unionid;

                    int storeId = condition.storeId;
                    string openid = AppHtml5InterfaceData.openid;

                    List<int> btdhlist = new List<int>();
                    DateTime currentTime = DbUtils.GetDbServerTime(dbCmd);

                    sbCmd.Length = 0;
                    sbCmd.Append(" select JLBH from WX_BUGCOUPONDYD");
                    sbCmd.Append(" where STATUS=2");
                    sbCmd.Append(" and PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                    sbCmd.Append(" and KSSJ<= ");
                    DbUtils.SpellSqlParameter(crmDbConn, sbCmd, "", "RQ", "");
                    sbCmd.Append(" and JSSJ>= ");
                    DbUtils.SpellSqlParameter(crmDbConn, sbCmd, "", "RQ", "");
                    dbCmd.CommandText = sbCmd.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "RQ", currentTime);
                    dbReader = dbCmd.ExecuteReader();
                    while (dbReader.Read())
                    {
                        btdhlist.Add(DbUtils.GetInt(dbReader, 0));
                    }
                    dbReader.Close();
                    dbCmd.Parameters.Clear();

                    // With no active bills, the result is the same notice and empty list as above.
                    if (btdhlist.Count > 0)
                    {
                        string sortFieldStr = "JSRQ";
                        string sortTypeStr = "desc";

                        // Items are appended bill by bill in the order the first query returned
                        // the bill numbers. That query has no ORDER BY, so the JSRQ descending
                        // sort applies only within each bill.
                        for (int i = 0; i < btdhlist.Count; i++)
                        {
                            sbCmd.Length = 0;
                            sbCmd.Append("  select PAYMONEY,YHQID,YHQJE,JSRQ,YHQMC,LIMIT1,LIMITCONTENT,JSMC,IMG,LIMIT_HY,LIMITCONTENT_HY,HDJS,GZSM,SHOWNAME");
                            sbCmd.Append(" ,LIMIT_HYKTYPE,LIMITCONTENT_HYKTYPE,LIMIT_DAY,LIMITCONTENT_DAY,ENDTIME");
                            sbCmd.Append(" from (");
                            sbCmd.Append(" select A.PAYMONEY,A.YHQID,A.YHQJE,A.JSRQ,C.YHQMC,A.LIMIT1,A.LIMITCONTENT,A.JSMC,A.IMG,A.LIMIT_HY,A.LIMITCONTENT_HY,A.HDJS,A.GZSM,A.SHOWNAME");
                            sbCmd.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY,A.ENDTIME ");
                            sbCmd.Append(" from WX_BUGCOUPONDYDITEM A,WX_BUGCOUPONDYDITEM_HYKTYPE B,YHQDEF C ");
                            if (!(storeId < 0)) sbCmd.Append(" ,WX_BUGCOUPONDYD_MD E");
                            // With one bill per query the outer select omits JLBH, and billId is
                            // taken from the loop's bill number instead.
                            sbCmd.Append(" where  A.JLBH=").Append(btdhlist[i]);
                            sbCmd.Append(" and B.HYKTYPE=").Append(CardType);
                            sbCmd.Append(" and A.JLBH=B.JLBH and A.YHQID=B.YHQID and B.YHQID=C.YHQID");
                            // storeId filters as above: a value of 0 or more restricts the result
                            // to bills linked to that store.
                            if (!(storeId < 0)) sbCmd.Append(" and A.JLBH=E.JLBH and E.MDID=").Append(storeId);
                            sbCmd.Append(" ) T");
                            sbCmd.Append(" order by ").Append(sortFieldStr).Append(" ").Append(sortTypeStr);
                            dbCmd.CommandText = sbCmd.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                            dbReader = dbCmd.ExecuteReader();

                            while (dbReader.Read())
                            {
                                WeChatPayBuyCouponRule item = new WeChatPayBuyCouponRule();
                                item.cardType = CardType;
                                item.billId = btdhlist[i];
                                item.payMoney = DbUtils.GetInt(dbReader, 0);
                                item.couponId = DbUtils.GetInt(dbReader, 1);
                                item.couponMoney = DbUtils.GetDouble(dbReader, 2);
                                item.validDate = DbUtils.GetDateTime(dbReader, 3);
                                item.couponName = DbUtils.GetString(dbReader, 4, Config.DbCharSetIsNotChinese, 100);
                                item.limitNumber = DbUtils.GetInt(dbReader, 5);
                                item.limitContent = DbUtils.GetString(dbReader, 6, Config.DbCharSetIsNotChinese, 200);
                                item.couponBrief = DbUtils.GetString(dbReader, 7, Config.DbCharSetIsNotChinese, 200);
                                item.couponImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dbReader, 8, Config.DbCharSetIsNotChinese, 200));
                                item.limitNumberVip = DbUtils.GetInt(dbReader, 9);
                                item.limitContentVip = DbUtils.GetString(dbReader, 10, Config.DbCharSetIsNotChinese, 10000);
                                item.brief = DbUtils.GetString(dbReader, 11, Config.DbCharSetIsNotChinese, 10000);
                                item.ruleDetail = DbUtils.GetString(dbReader, 12, Config.DbCharSetIsNotChinese, 10000);
                                item.showName = DbUtils.GetString(dbReader, 13, Config.DbCharSetIsNotChinese, 100);
                                item.limitNumber_VipType = DbUtils.GetInt(dbReader, 14);
                                item.limitContent_VipType = DbUtils.GetString(dbReader, 15, Config.DbCharSetIsNotChinese, 10000);
                                item.limitNumber_Day = DbUtils.GetInt(dbReader, 16);
                                item.limitContent_Day = DbUtils.GetString(dbReader, 17, Config.DbCharSetIsNotChinese, 10000);
                                item.endDate = DbUtils.GetDateTime(dbReader, 18);
                                item.endTime = CrmPubUtils.ConvertDateTimeInt(item.endDate) - CrmPubUtils.ConvertDateTimeInt(currentTime);
                                listItem.Add(item);
                            }

                            dbReader.Close();
                            dbCmd.Parameters.Clear();
                        }

                        // This is the same limit check as above, run after all readers are closed
                        // because the command is shared.
                        bool bLimit = false;
                        string errMsg = string.Empty;
                        for (int i = 0; i < listItem.Count; i++)
                        {
                            bLimit = checkBuyCouponLimit(out errMsg, dbCmd, CurrentMethod.getrules, currentTime, listItem[i], openid, false);
                            if (bLimit)
                            {
                                listItem[i].canRecieve = 1;
                            }
                            else
                            {
                                listItem[i].canRecieve = 0;
                            }
                        }
                    }
                    else
                    {
                        errDesc = "暂时还没有活动哦！";
                    }
                }
                catch (Exception ex)
                {
                    errDesc = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errDesc;
                        logStr = errDesc + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errDesc;
                        logStr = errDesc + " " + ex.Message + " " + dbCmd.CommandText;
                    }
                    // The log label reads WeChatGetBuyCouponRuleList here too, so entries from
                    // both methods carry the same label.
                    CrmPubUtils.WriteErrorLog("WeChatGetBuyCouponRuleList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logStr + "\r\n");
                    return;
                }
            }
            finally
            {
                crmDbConn.Close();
            }

            if (errDesc.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errDesc;
            }
            // As above, data is set only when no early return occurred.
            AppInterfaceData.data = listItem;
        }
    }
}
