/*
 * Serves the WeChat reservation pages of the CRM: it lists bookable activities, shows one activity
 * in detail, books or releases a place, lists the caller's bookings, and follows or unfollows
 * activities. Every public method opens a CRMDB connection and runs all its queries on one reused
 * DbCommand. All but the followed-activities list first resolve the caller through
 * PromProc.FindVipBaseInformation. Activities are read from MOBILE_YDFWDEF, bookings from
 * MOBILE_YDFWJL keyed by JLBH, and follows from WX_YYHD_LOVE keyed by ID and UNIONID. Only the
 * booking and follow methods write, each inside a transaction on the shared connection. Results
 * and failures are both returned through the CrmAppInterface out parameter as apiStatus, info and
 * data, and exceptions from opening and from the main body are caught and logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Common;
using EVVONEX.Pub;
using BravaLia.Pub;
using BravaLia.Crm.Lib;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 微信预约活动接口
    /// </summary>
    public class WeChatReservationProc
    {
        /// <summary>
        /// 预约活动列表
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetReservationList(out CrmAppInterface AppInterfaceData, WeChatConditionOfId2 condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Builds the bookable-activity list in four steps. It resolves the member, reads
            // activities (optionally narrowed to one HDFLID category and ordered by KSRQ), appends
            // the category list used for filtering, and then gives each activity its booked total
            // and the caller's own booking status. prompt holds the user-facing message and
            // PrintString the log text.
            String prompt = String.Empty; String PrintString = String.Empty;
            // The response object is created before anything can fail, so the out parameter is
            // assigned on every path, including the early return when the connection does not
            // open.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            AppReservationList appReservationList = null;
            //获取当前会员信息
            int vipId = 0;


            // One connection and one command serve every query below. The reader variable is
            // reassigned for each query, and each reader is closed before the next ExecuteReader,
            // because the command is reused on the same connection.
            DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand DbCmd = dbConn.CreateCommand();
            DbDataReader rd = null;
            StringBuilder strSql = new StringBuilder();
            try
            {
                // Opening sits in its own try, outside the try whose finally closes the
                // connection, so a failure here returns before any close is attempted.
                dbConn.Open();
            }
            catch (Exception ex)
            {
                prompt = "微信服务处理出错";
                // A MyDbException is logged with its message only. Any other exception also gets
                // DbCmd.CommandText appended, which is the last SQL text assigned to the command.
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + " " + ex.Message + " " + DbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetReservationList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + PrintString + "\r\n");
                return;
            }

            try
            {
                WeChatMemberCardInfo MemberCardInfoData = null;
                // FindVipBaseInformation assigns AppInterfaceData through its out parameter, so
                // the object created above, with its timestamp, is replaced by the one it returns.
                // Any apiStatus above OK is passed back unchanged: the method returns with data
                // unset, and the finally block still closes the connection.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out MemberCardInfoData, AppHtml5InterfaceData, DbCmd);
                if (AppInterfaceData.apiStatus > (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.OK) return;
                // MemberCardInfoData is read only after the status check above, so vipId comes
                // from a lookup that reported OK.
                vipId = MemberCardInfoData.vipId;
                int id = condition.id;
                int timeorder = condition.timeorder;
                // The cut-off is taken from the database server clock rather than DateTime.Now, so
                // the one-year window below follows the server's date.
                DateTime dt = DbUtils.GetDbServerTime(DbCmd);
                appReservationList = new AppReservationList();
                // The list is created only when AppReservationList has not already supplied one,
                // so the Add calls below never hit a null list.
                if (appReservationList.reservationList == null) appReservationList.reservationList = new List<AppReservationInfo>();
                // Setting Length to 0 empties the builder, so the same StringBuilder can be reused
                // for every statement in the method.
                strSql.Length = 0;
                // id 0 applies no category filter and reads MOBILE_YDFWDEF alone, while any other
                // id joins HDFLDEF and keeps only activities with that HDFLID. timeorder 0 sorts
                // by KSRQ ascending and any other value sorts descending. That gives four branches
                // that differ only in these two choices.
                if (id == 0)
                {
                    if (timeorder == 0)
                    {
                        // The column order here fixes the reader indexes used in the loop below,
                        // from ID at 0 to XZRS at 10. Only rows with status 2 are taken.
                        strSql.Append("select ID,IMG,YYTM,ADDRESS,MC,KSRQ,JSRQ,HDKSSJ,HDJSSJ,KJJF,XZRS from MOBILE_YDFWDEF");
                        strSql.Append(" where status=2");
                        // SpellSqlParameter writes the JSRQ condition with a placeholder that the
                        // RQ2 parameter, added after CommandText is set, binds. Parameters are
                        // read only when the command executes, so adding them after the text
                        // works.
                        DbUtils.SpellSqlParameter(dbConn, strSql, " and ", "JSRQ", ">=", "RQ2");
                        strSql.Append(" order by KSRQ asc ");
                        DbCmd.CommandText = strSql.ToString();
                        // The SQL log records CommandText before any value is bound, so it shows
                        // the placeholder and not the RQ2 date.
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                        // RQ2 is the server date moved back one year. An activity whose JSRQ falls
                        // exactly on that date is still listed; one whose JSRQ is a day earlier is
                        // not.
                        DbUtils.AddDatetimeInputParameterAndValue(DbCmd, "RQ2", dt.Date.AddYears(-1));
                    }
                    else
                    {
                        strSql.Append("select ID,IMG,YYTM,ADDRESS,MC,KSRQ,JSRQ,HDKSSJ,HDJSSJ,KJJF,XZRS from MOBILE_YDFWDEF");
                        strSql.Append(" where status=2");
                        DbUtils.SpellSqlParameter(dbConn, strSql, " and ", "JSRQ", ">=", "RQ2");
                        strSql.Append(" order by KSRQ desc ");
                        DbCmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(DbCmd, "RQ2", dt.Date.AddYears(-1));
                    }
                }
                else
                {
                    if (timeorder == 0)
                    {
                        // Because of the join to HDFLDEF, an activity whose HDFLID has no HDFLDEF
                        // row drops out of every category-filtered list, although it still appears
                        // under id 0.
                        strSql.Append("select ID,IMG,YYTM,ADDRESS,MC,KSRQ,JSRQ,HDKSSJ,HDJSSJ ,KJJF,XZRS from MOBILE_YDFWDEF A ,HDFLDEF B   ");
                        strSql.Append(" where A.HDFLID=B.HDFLID and status=2  and A.HDFLID=" + id.ToString());
                        DbUtils.SpellSqlParameter(dbConn, strSql, " and ", "JSRQ", ">=", "RQ2");
                        strSql.Append(" order by KSRQ asc ");
                        DbCmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(DbCmd, "RQ2", dt.Date.AddYears(-1));
                    }
                    else
                    {
                        strSql.Append("select ID,IMG,YYTM,ADDRESS,MC,KSRQ,JSRQ,HDKSSJ,HDJSSJ, KJJF,XZRS from MOBILE_YDFWDEF A ,HDFLDEF B   ");
                        strSql.Append(" where A.HDFLID=B.HDFLID and status=2  and A.HDFLID=" + id.ToString());
                        DbUtils.SpellSqlParameter(dbConn, strSql, " and ", "JSRQ", ">=", "RQ2");
                        strSql.Append(" order by KSRQ desc ");
                        DbCmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(DbCmd, "RQ2", dt.Date.AddYears(-1));
                    }
                }
                // One reader serves whichever of the four statements was built. Each row becomes
                // an AppReservationInfo that is added to the list before its fields are filled, so
                // the list keeps the ORDER BY sequence.
                rd = DbCmd.ExecuteReader();
                while (rd.Read())
                {
                    AppReservationInfo appReservationInfo = new AppReservationInfo();
                    appReservationList.reservationList.Add(appReservationInfo);
                    appReservationInfo.id = DbUtils.GetInt(rd, 0);
                    // IMG goes through CrmPubUtils.ImageMakeBuildWildeUrl to form imageUrl. Text
                    // columns are read with the platform's DbCharSetIsNotChinese flag and a length
                    // argument of 60 or 100.
                    appReservationInfo.imageUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rd, 1));
                    appReservationInfo.timeBrief = DbUtils.GetString(rd, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                    appReservationInfo.address = DbUtils.GetString(rd, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                    appReservationInfo.promName = DbUtils.GetString(rd, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                    appReservationInfo.ksrq = DbUtils.GetDateTime(rd, 5);
                    appReservationInfo.jsrq = DbUtils.GetDateTime(rd, 6);
                    // HDKSSJ and HDJSSJ are sent as text from DateTime.ToString, so their format
                    // follows the server's current culture.
                    appReservationInfo.HDKSSJ = DbUtils.GetDateTime(rd, 7).ToString();
                    appReservationInfo.HDJSSJ = DbUtils.GetDateTime(rd, 8).ToString();
                    appReservationInfo.KJJF = DbUtils.GetInt(rd, 9);
                    appReservationInfo.XZRS = DbUtils.GetInt(rd, 10);
                    appReservationInfo.HYU = 1;     //后台会员等级及下面allHYU
                    // YYKSRQ and YYJSRQ copy the KSRQ and JSRQ values read above; no separate
                    // columns feed them.
                    appReservationInfo.YYKSRQ = appReservationInfo.ksrq;
                    appReservationInfo.YYJSRQ = appReservationInfo.jsrq;
                }
                rd.Close();

                // The category list always starts with an entry whose id is 0, matching the id 0
                // request that applies no category filter. Every HDFLDEF row whose BJ_TY is 0
                // follows it.
                if (appReservationList.reservationKindList == null) appReservationList.reservationKindList = new List<AppReservationKindInfo>();
                AppReservationKindInfo appReservationKindInfo0 = new AppReservationKindInfo();
                appReservationList.reservationKindList.Add(appReservationKindInfo0);
                appReservationKindInfo0.id = 0;
                appReservationKindInfo0.Name = "全部";


                // Parameters are cleared so the RQ2 parameter from the activity query is not
                // attached to the category query, whose text has no placeholder for it.
                DbCmd.Parameters.Clear();
                strSql.Length = 0;
                strSql.Append("select HDFLID,HDFLMC  from HDFLDEF  where  BJ_TY=0");
                DbCmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                rd = DbCmd.ExecuteReader();
                while (rd.Read())
                {
                    AppReservationKindInfo appReservationKindInfo = new AppReservationKindInfo();
                    appReservationList.reservationKindList.Add(appReservationKindInfo);
                    appReservationKindInfo.id = DbUtils.GetInt(rd, 0);
                    appReservationKindInfo.Name = DbUtils.GetString(rd, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                }
                rd.Close();

                DbCmd.Parameters.Clear();

                #region 先获取列表预约总人数
                // Both per-activity lookups run only when at least one activity was found. The
                // guard also keeps reservationList[0] from being read on an empty list and keeps
                // the IN clause from being empty.
                if (appReservationList.reservationList != null && appReservationList.reservationList.Count > 0)
                {
                    strSql.Length = 0;
                    strSql.Append("select ID,sum(CJRS) from MOBILE_YDFWJL ");
                    // The IN list is built from the ids already loaded. The first id is written
                    // directly and each later one after a comma, so ids 5, 8 and 9 give "where ID
                    // in (5,8,9)".
                    strSql.Append(" where ID in (").Append(appReservationList.reservationList[0].id);
                    for (int i = 1; i < appReservationList.reservationList.Count; i++)
                    {
                        strSql.Append(",").Append(appReservationList.reservationList[i].id);
                    }
                    strSql.Append(")");
                    // amount is the sum of CJRS over booking rows with STATUS 1, grouped per
                    // activity. An activity with no such rows returns no group and keeps the
                    // amount it was created with.
                    strSql.Append(" and STATUS = 1 ");
                    strSql.Append(" group by ID ");
                    DbCmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                    rd = DbCmd.ExecuteReader();
                    while (rd.Read())
                    {
                        int infoId = DbUtils.GetInt(rd, 0);
                        // Each result row is matched to the list by a linear search that stops at
                        // the first entry with the same id.
                        for (int i = 0; i < appReservationList.reservationList.Count; i++)
                        {
                            if (infoId == appReservationList.reservationList[i].id)
                            {
                                appReservationList.reservationList[i].amount = DbUtils.GetInt(rd, 1);
                                break;
                            }
                        }
                    }
                    rd.Close();

                    strSql.Length = 0;
                    strSql.Append("select ID,STATUS from MOBILE_YDFWJL ");
                    strSql.Append(" where ID in (").Append(appReservationList.reservationList[0].id);
                    for (int i = 1; i < appReservationList.reservationList.Count; i++)
                    {
                        strSql.Append(",").Append(appReservationList.reservationList[i].id);
                    }
                    strSql.Append(")");
                    // This second query reads only the caller's own booking rows, by HYID equal to
                    // vipId. If the caller has several rows for one activity, each overwrites
                    // status in turn, so the last row returned decides the value.
                    strSql.Append(" and HYID = ").Append(vipId);
                    DbCmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                    rd = DbCmd.ExecuteReader();
                    while (rd.Read())
                    {
                        int infoId = DbUtils.GetInt(rd, 0);
                        for (int i = 0; i < appReservationList.reservationList.Count; i++)
                        {
                            if (infoId == appReservationList.reservationList[i].id)
                            {
                                appReservationList.reservationList[i].status = DbUtils.GetInt(rd, 1);
                                break;
                            }
                        }
                    }
                    rd.Close();
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception in the queries lands here, and the finally block below still
                // closes the connection. data is never set on this path, so the partly filled list
                // is not returned.
                prompt = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + " " + ex.Message + " " + DbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetReservationList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + PrintString + "\r\n");
                return;
            }
            finally
            {
                dbConn.Close();
            }
            if (prompt.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                AppInterfaceData.info = prompt;
            }
            // On the normal path, data carries the list and apiStatus keeps the status set by
            // FindVipBaseInformation.
            AppInterfaceData.data = appReservationList;
        }



        /// <summary>
        /// 预约活动列表
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetReservationListMC(out CrmAppInterface AppInterfaceData, WeChatConditionOfId2 condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Follows the same flow as WeChatGetReservationList with one addition: unless the
            // caller's publicid equals the WxAppLogGourpidEnum.Media value, activities are limited
            // to the caller's PUBLICID. The category list, the booked totals and the caller's own
            // status are read the same way.
            String prompt = String.Empty; String PrintString = String.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            AppReservationList appReservationList = null;
            //获取当前会员信息
            int vipId = 0;


            // Connection handling matches the list method above: one command is reused for every
            // query, and each reader is closed before the next one runs.
            DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand DbCmd = dbConn.CreateCommand();
            DbDataReader rd = null;
            StringBuilder strSql = new StringBuilder();
            try
            {
                dbConn.Open();
            }
            catch (Exception ex)
            {
                prompt = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + " " + ex.Message + " " + DbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetReservationList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + PrintString + "\r\n");
                return;
            }

            try
            {
                WeChatMemberCardInfo MemberCardInfoData = null;
                // As in the other list, the out call replaces AppInterfaceData, and a status above
                // OK returns early with no data.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out MemberCardInfoData, AppHtml5InterfaceData, DbCmd);
                if (AppInterfaceData.apiStatus > (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.OK) return;
                vipId = MemberCardInfoData.vipId;
                int id = condition.id;
                int timeorder = condition.timeorder;
                DateTime dt = DbUtils.GetDbServerTime(DbCmd);
                appReservationList = new AppReservationList();
                if (appReservationList.reservationList == null) appReservationList.reservationList = new List<AppReservationInfo>();
                strSql.Length = 0;
                if (id == 0)
                {
                    if (timeorder == 0)
                    {
                        strSql.Append("select ID,IMG,YYTM,ADDRESS,MC,KSRQ,JSRQ,HDKSSJ,HDJSSJ,KJJF,XZRS from MOBILE_YDFWDEF");
                        strSql.Append(" where status=2");
                        DbUtils.SpellSqlParameter(dbConn, strSql, " and ", "JSRQ", ">=", "RQ2");
                        // In the two unfiltered branches, the PUBLICID value is appended directly
                        // as a number; the category branches bind it as a parameter instead. A
                        // Media publicid skips the filter and sees activities of every PUBLICID.
                        if (AppHtml5InterfaceData.publicid != (int)CrmEnumsLib.WxAppLogGourpidEnum.Media)
                        {
                            strSql.Append(" AND PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                        }
                        strSql.Append(" order by KSRQ asc ");
                        DbCmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                        // Only RQ2 is bound on this path, matching the single placeholder the text
                        // contains.
                        DbUtils.AddDatetimeInputParameterAndValue(DbCmd, "RQ2", dt.Date.AddYears(-1));
                    }
                    else
                    {
                        strSql.Append("select ID,IMG,YYTM,ADDRESS,MC,KSRQ,JSRQ,HDKSSJ,HDJSSJ,KJJF,XZRS from MOBILE_YDFWDEF");
                        strSql.Append(" where status=2");
                        DbUtils.SpellSqlParameter(dbConn, strSql, " and ", "JSRQ", ">=", "RQ2");
                        if (AppHtml5InterfaceData.publicid != (int)CrmEnumsLib.WxAppLogGourpidEnum.Media)
                        {
                            strSql.Append(" AND PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                        }
                        strSql.Append(" order by KSRQ desc ");
                        DbCmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(DbCmd, "RQ2", dt.Date.AddYears(-1));
                    }
                }
                else
                {
                    if (timeorder == 0)
                    {
                        strSql.Append("select ID,IMG,YYTM,ADDRESS,MC,KSRQ,JSRQ,HDKSSJ,HDJSSJ ,KJJF,XZRS from MOBILE_YDFWDEF A ,HDFLDEF B   ");
                        strSql.Append(" where A.HDFLID=B.HDFLID and status=2  and A.HDFLID=" + id.ToString());
                        DbUtils.SpellSqlParameter(dbConn, strSql, " and ", "JSRQ", ">=", "RQ2");
                        if (AppHtml5InterfaceData.publicid != (int)CrmEnumsLib.WxAppLogGourpidEnum.Media)
                        {
                            // Here the PUBLICID condition is written as a placeholder on
                            // A.PUBLICID, qualified with A because HDFLDEF is joined. Its value is
                            // bound once, after both ordering branches, by the test further down.
                            DbUtils.SpellSqlParameter(dbConn, strSql, " AND ", "A.PUBLICID", "=", "PUBLICID");
                        }
                        strSql.Append(" order by KSRQ asc ");
                        DbCmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(DbCmd, "RQ2", dt.Date.AddYears(-1));
                    }
                    else
                    {
                        strSql.Append("select ID,IMG,YYTM,ADDRESS,MC,KSRQ,JSRQ,HDKSSJ,HDJSSJ, KJJF,XZRS from MOBILE_YDFWDEF A ,HDFLDEF B   ");
                        strSql.Append(" where A.HDFLID=B.HDFLID and status=2  and A.HDFLID=" + id.ToString());
                        DbUtils.SpellSqlParameter(dbConn, strSql, " and ", "JSRQ", ">=", "RQ2");
                        if (AppHtml5InterfaceData.publicid != (int)CrmEnumsLib.WxAppLogGourpidEnum.Media)
                        {
                            DbUtils.SpellSqlParameter(dbConn, strSql, " AND ", "A.PUBLICID", "=", "PUBLICID");
                        }
                        strSql.Append(" order by KSRQ desc ");
                        DbCmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(DbCmd, "RQ2", dt.Date.AddYears(-1));
                    }
                    // The Media test is repeated so that the PUBLICID parameter is added exactly
                    // when one of the two category branches wrote its placeholder. Changing one
                    // test without the other would leave a placeholder unbound or attach an extra
                    // parameter.
                    if (AppHtml5InterfaceData.publicid != (int)CrmEnumsLib.WxAppLogGourpidEnum.Media)
                        DbUtils.AddIntInputParameterAndValue(DbCmd, "PUBLICID", AppHtml5InterfaceData.publicid);
                }
                // From here on, row mapping is the same as in the other list, with the same column
                // indexes 0 to 10.
                rd = DbCmd.ExecuteReader();
                while (rd.Read())
                {
                    AppReservationInfo appReservationInfo = new AppReservationInfo();
                    appReservationList.reservationList.Add(appReservationInfo);
                    appReservationInfo.id = DbUtils.GetInt(rd, 0);
                    appReservationInfo.imageUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rd, 1));
                    appReservationInfo.timeBrief = DbUtils.GetString(rd, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                    appReservationInfo.address = DbUtils.GetString(rd, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                    appReservationInfo.promName = DbUtils.GetString(rd, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                    appReservationInfo.ksrq = DbUtils.GetDateTime(rd, 5);
                    appReservationInfo.jsrq = DbUtils.GetDateTime(rd, 6);
                    appReservationInfo.HDKSSJ = DbUtils.GetDateTime(rd, 7).ToString();
                    appReservationInfo.HDJSSJ = DbUtils.GetDateTime(rd, 8).ToString();
                    appReservationInfo.KJJF = DbUtils.GetInt(rd, 9);
                    appReservationInfo.XZRS = DbUtils.GetInt(rd, 10);
                    appReservationInfo.HYU = 1;     //后台会员等级及下面allHYU
                    appReservationInfo.YYKSRQ = appReservationInfo.ksrq;
                    appReservationInfo.YYJSRQ = appReservationInfo.jsrq;
                }
                rd.Close();

                // The category list is not filtered by PUBLICID: every HDFLDEF row with BJ_TY 0 is
                // offered after the id 0 entry.
                if (appReservationList.reservationKindList == null) appReservationList.reservationKindList = new List<AppReservationKindInfo>();
                AppReservationKindInfo appReservationKindInfo0 = new AppReservationKindInfo();
                appReservationList.reservationKindList.Add(appReservationKindInfo0);
                appReservationKindInfo0.id = 0;
                appReservationKindInfo0.Name = "全部";


                // Clearing here drops RQ2 and, on the category path, PUBLICID before the category
                // query runs.
                DbCmd.Parameters.Clear();
                strSql.Length = 0;
                strSql.Append("select HDFLID,HDFLMC  from HDFLDEF  where  BJ_TY=0");
                DbCmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                rd = DbCmd.ExecuteReader();
                while (rd.Read())
                {
                    AppReservationKindInfo appReservationKindInfo = new AppReservationKindInfo();
                    appReservationList.reservationKindList.Add(appReservationKindInfo);
                    appReservationKindInfo.id = DbUtils.GetInt(rd, 0);
                    appReservationKindInfo.Name = DbUtils.GetString(rd, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                }
                rd.Close();

                DbCmd.Parameters.Clear();

                #region 先获取列表预约总人数
                // Totals and the caller's status are read exactly as in the other list. PUBLICID
                // does not enter these queries, because the ids in the list already passed that
                // filter.
                if (appReservationList.reservationList != null && appReservationList.reservationList.Count > 0)
                {
                    strSql.Length = 0;
                    strSql.Append("select ID,sum(CJRS) from MOBILE_YDFWJL ");
                    strSql.Append(" where ID in (").Append(appReservationList.reservationList[0].id);
                    for (int i = 1; i < appReservationList.reservationList.Count; i++)
                    {
                        strSql.Append(",").Append(appReservationList.reservationList[i].id);
                    }
                    strSql.Append(")");
                    strSql.Append(" and STATUS = 1 ");
                    strSql.Append(" group by ID ");
                    DbCmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                    rd = DbCmd.ExecuteReader();
                    while (rd.Read())
                    {
                        int infoId = DbUtils.GetInt(rd, 0);
                        for (int i = 0; i < appReservationList.reservationList.Count; i++)
                        {
                            if (infoId == appReservationList.reservationList[i].id)
                            {
                                appReservationList.reservationList[i].amount = DbUtils.GetInt(rd, 1);
                                break;
                            }
                        }
                    }
                    rd.Close();

                    strSql.Length = 0;
                    strSql.Append("select ID,STATUS from MOBILE_YDFWJL ");
                    strSql.Append(" where ID in (").Append(appReservationList.reservationList[0].id);
                    for (int i = 1; i < appReservationList.reservationList.Count; i++)
                    {
                        strSql.Append(",").Append(appReservationList.reservationList[i].id);
                    }
                    strSql.Append(")");
                    // Only the caller's rows, matched by HYID, set status. Activities the caller
                    // never booked keep the status they were created with.
                    strSql.Append(" and HYID = ").Append(vipId);
                    DbCmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                    rd = DbCmd.ExecuteReader();
                    while (rd.Read())
                    {
                        int infoId = DbUtils.GetInt(rd, 0);
                        for (int i = 0; i < appReservationList.reservationList.Count; i++)
                        {
                            if (infoId == appReservationList.reservationList[i].id)
                            {
                                appReservationList.reservationList[i].status = DbUtils.GetInt(rd, 1);
                                break;
                            }
                        }
                    }
                    rd.Close();
                }
                #endregion
            }
            catch (Exception ex)
            {
                prompt = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + " " + ex.Message + " " + DbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetReservationList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + PrintString + "\r\n");
                return;
            }
            finally
            {
                dbConn.Close();
            }
            if (prompt.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                AppInterfaceData.info = prompt;
            }
            // As in the other list, data is the filled list on the normal path, and apiStatus is
            // whatever the member lookup set.
            AppInterfaceData.data = appReservationList;
        }



        /// <summary>
        /// 预约活动详情
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetReservationDetail(out CrmAppInterface AppInterfaceData, WeChatConditionOfId condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Loads one activity for the detail page. It reads the activity row by condition.id
            // (status 2 only), whether the caller follows it, which card types may book it, the
            // total booked and places left, and the caller's own booking. The member's card type,
            // card type name and validCent are copied into the result before any activity query
            // runs.
            String prompt = String.Empty; String PrintString = String.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            // The detail object is created up front so the member fields can be set on it as soon
            // as the lookup returns.
            AppReservationDetail appReservationDetail = new AppReservationDetail();
            //获取当前会员信息
            int vipId = 0;
            int vipType = 0;


            DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand DbCmd = dbConn.CreateCommand();
            DbDataReader rd = null;
            StringBuilder strSql = new StringBuilder();
            try
            {
                dbConn.Open();
            }
            catch (Exception ex)
            {
                prompt = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + " " + ex.Message + " " + DbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatServerGetReservationDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + PrintString + "\r\n");
                return;
            }

            try
            {
                WeChatMemberCardInfo MemberCardInfoData = null;
                // The early-return rule is the same as in the list methods: a status above OK ends
                // the call with the lookup's own response and no data.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out MemberCardInfoData, AppHtml5InterfaceData, DbCmd);
                if (AppInterfaceData.apiStatus > (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.OK) return;
                vipId = MemberCardInfoData.vipId;
                vipType = MemberCardInfoData.vipType;
                appReservationDetail.viptype = vipType;
                appReservationDetail.vipname = MemberCardInfoData.vipTypeName;
                // point takes validCent from the member lookup, and the KJJF value from the
                // activity row is returned alongside it.
                appReservationDetail.point = MemberCardInfoData.validCent;
                String unionid = AppHtml5InterfaceData.unionid;
                DateTime dt = DbUtils.GetDbServerTime(DbCmd);
                // infoId stays 0 unless the activity query returns a row; the availability check
                // below tests for that 0.
                int infoId = 0;
                #region 01获取活动详情

                DbCmd.Parameters.Clear();
                strSql.Length = 0;
                // The reader indexes used below follow this select: MC at 0, A.ID at 13, HDKSSJ
                // and HDJSSJ at 14 and 15. XZRS goes to limitcount and XZCS_DHY goes to
                // limitpeople.
                strSql.Append("select MC,A.IMG,YYTM,ADDRESS,XXNR,XZRS,XZCS_DHY,KSRQ,JSRQ,PHONE,YYRULE,A.YYNR,A.KJJF,A.ID,A.HDKSSJ,A.HDJSSJ from MOBILE_YDFWDEF A ");
                strSql.Append(" where  A.status=2 and A.ID= " + condition.id.ToString());
                DbCmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                rd = DbCmd.ExecuteReader();
                // Only the first row is read. infoId comes from column 13, so a missing row leaves
                // it at 0.
                if (rd.Read())
                {
                    infoId = DbUtils.GetInt(rd, 13);
                    appReservationDetail.promName = DbUtils.GetString(rd, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                    appReservationDetail.imageUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rd, 1));
                    appReservationDetail.timeBrief = DbUtils.GetString(rd, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                    appReservationDetail.address = DbUtils.GetString(rd, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                    appReservationDetail.promDetail = DbUtils.GetString(rd, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                    appReservationDetail.limitcount = DbUtils.GetInt(rd, 5);
                    appReservationDetail.limitpeople = DbUtils.GetInt(rd, 6);
                    appReservationDetail.ksyyrq = DbUtils.GetDateTime(rd, 7);
                    appReservationDetail.jsyyrq = DbUtils.GetDateTime(rd, 8);
                    appReservationDetail.phone = DbUtils.GetString(rd, 9);
                    appReservationDetail.rule = DbUtils.GetString(rd, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                    appReservationDetail.yynr = DbUtils.GetString(rd, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                    appReservationDetail.KJJF = DbUtils.GetInt(rd, 12);
                    // Syrs is computed here from limitcount and the current amount. It is computed
                    // again below, once amount has been read from the booking sum, and that later
                    // value is the one returned.
                    appReservationDetail.Syrs = appReservationDetail.limitcount - appReservationDetail.amount;
                    appReservationDetail.HDKSSJ = DbUtils.GetDateTime(rd, 14).ToString();
                    appReservationDetail.HDJSSJ = DbUtils.GetDateTime(rd, 15).ToString();
                }
                rd.Close();

                #endregion

                #region 验证活动详情是否可用
                DbCmd.Parameters.Clear();
                // An id that does not exist or is not in status 2 returns no row, so infoId stays
                // 0 and the call fails with the unavailable prompt. No data is set, and the
                // finally block still closes the connection.
                if (infoId <= 0)
                {
                    prompt = "活动单暂不可用！";
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    return;
                }
                #endregion



                #region 是否关注
                int count = 0;
                DbCmd.Parameters.Clear();
                strSql.Length = 0;
                // The follow check counts WX_YYHD_LOVE rows for this activity and the caller's
                // UNIONID with STATUS 1. isLove is 1 for any count above zero and 0 otherwise.
                strSql.Append(" select count(1) from WX_YYHD_LOVE where ID=").Append(infoId);
                DbUtils.SpellSqlParameter(dbConn, strSql, " and ", "UNIONID", "=");
                strSql.Append(" and STATUS=1");
                DbCmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                // UNIONID is bound as a string parameter of size 100 rather than written into the
                // SQL text.
                DbUtils.AddStrInputParameterAndValue(DbCmd, 100, "UNIONID", unionid);
                rd = DbCmd.ExecuteReader();
                if (rd.Read())
                {
                    count = DbUtils.GetInt(rd, 0);
                }
                rd.Close();
                DbCmd.Parameters.Clear();
                appReservationDetail.isLove = count > 0 ? 1 : 0;
                #endregion
                List<string> HYKNAMElist = new List<string>();
                List<int> HYKTYPElist = new List<int>();
                #region 可参与用户类型
                DbCmd.Parameters.Clear();
                strSql.Length = 0;
                // The card types allowed to book come from MOBILE_YDFWDEF_KLX, joined to HYKDEF
                // for their names.
                strSql.Append("  select C.HYKTYPE,C.HYKNAME from MOBILE_YDFWDEF_KLX  B,HYKDEF C  ");
                strSql.Append(" where B.HYKTYPE=C.HYKTYPE and B.ID=").Append(infoId);
                DbCmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                rd = DbCmd.ExecuteReader();
                while (rd.Read())
                {
                    HYKTYPElist.Add(DbUtils.GetInt(rd, 0));
                    HYKNAMElist.Add(DbUtils.GetString(rd, 1));
                }
                if (HYKNAMElist.Count > 0)
                {
                    // yypeople is set only when at least one type was found. The names are joined
                    // with the enumeration comma "、", so the names A and B give "A、B".
                    appReservationDetail.yypeople = String.Join("、", HYKNAMElist);
                }
                rd.Close();

                #endregion


                #region 预约信息
                if (appReservationDetail != null)
                {
                    DbCmd.Parameters.Clear();
                    strSql.Length = 0;
                    // The total booked is the sum of CJRS over rows with STATUS 1. As an aggregate
                    // without GROUP BY, the query returns one row even when there are no bookings.
                    // Syrs becomes limitcount minus that sum, so 50 places with 12 booked gives
                    // 38.
                    strSql.Append("select sum(CJRS) from MOBILE_YDFWJL ");
                    strSql.Append(" where ID = ").Append(condition.id);
                    strSql.Append(" and STATUS = 1");
                    DbCmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                    rd = DbCmd.ExecuteReader();
                    if (rd.Read())
                    {
                        appReservationDetail.amount = DbUtils.GetInt(rd, 0);
                        appReservationDetail.Syrs = appReservationDetail.limitcount - appReservationDetail.amount;
                    }
                    rd.Close();
                    DbCmd.Parameters.Clear();
                    strSql.Length = 0;
                    // The caller's booking is found by HYID equal to vipId, and only the first row
                    // returned is read. It gives status, isJoin from BJ_CJ and joinNumber from
                    // CJRS; without a row, these keep the values the object was created with.
                    strSql.Append("select STATUS,BJ_CJ,CJRS from MOBILE_YDFWJL ");
                    strSql.Append(" where ID = ").Append(condition.id);
                    strSql.Append(" and HYID = ").Append(vipId);
                    DbCmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                    rd = DbCmd.ExecuteReader();
                    if (rd.Read())
                    {
                        appReservationDetail.status = DbUtils.GetInt(rd, 0);
                        appReservationDetail.isJoin = DbUtils.GetInt(rd, 1);
                        appReservationDetail.joinNumber = DbUtils.GetInt(rd, 2);
                    }
                    rd.Close();
                }
                #endregion
            }
            catch (Exception ex)
            {
                prompt = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + " " + ex.Message + " " + DbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatServerGetReservationDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + PrintString + "\r\n");
                return;
            }
            finally
            {
                dbConn.Close();
            }
            if (prompt.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                AppInterfaceData.info = prompt;
            }
            // The detail reaches data only on the normal path. The unavailable-activity return and
            // the exception path both leave data unset.
            AppInterfaceData.data = appReservationDetail;
        }



        /// <summary>
        /// 预约活动详情
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetReservationDetailMC(out CrmAppInterface AppInterfaceData, WeChatConditionOfId condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Works the same as WeChatGetReservationDetail and also fills storelist with the
            // stores linked to the activity. The stores come through MOBILE_YDFWDEF_MD and are
            // named from WX_MDDY. The remaining steps run the same queries in the same order on
            // the reused command.
            String prompt = String.Empty; String PrintString = String.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            AppReservationDetail appReservationDetail = new AppReservationDetail();
            //获取当前会员信息
            int vipId = 0;
            int vipType = 0;


            DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand DbCmd = dbConn.CreateCommand();
            DbDataReader rd = null;
            StringBuilder strSql = new StringBuilder();
            try
            {
                dbConn.Open();
            }
            catch (Exception ex)
            {
                prompt = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + " " + ex.Message + " " + DbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatServerGetReservationDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + PrintString + "\r\n");
                return;
            }

            try
            {
                WeChatMemberCardInfo MemberCardInfoData = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out MemberCardInfoData, AppHtml5InterfaceData, DbCmd);
                // As in the plain detail, a status above OK from the member lookup returns that
                // response with no data.
                if (AppInterfaceData.apiStatus > (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.OK) return;
                vipId = MemberCardInfoData.vipId;
                vipType = MemberCardInfoData.vipType;
                appReservationDetail.viptype = vipType;
                appReservationDetail.vipname = MemberCardInfoData.vipTypeName;
                appReservationDetail.point = MemberCardInfoData.validCent;
                String unionid = AppHtml5InterfaceData.unionid;
                DateTime dt = DbUtils.GetDbServerTime(DbCmd);
                int infoId = 0;
                #region 01获取活动详情

                strSql.Length = 0;
                strSql.Append("select MC,A.IMG,YYTM,ADDRESS,XXNR,XZRS,XZCS_DHY,KSRQ,JSRQ,PHONE,YYRULE,A.YYNR,A.KJJF,A.ID,A.HDKSSJ,A.HDJSSJ from MOBILE_YDFWDEF A ");
                strSql.Append(" where  A.status=2 and A.ID= " + condition.id.ToString());
                DbCmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                rd = DbCmd.ExecuteReader();
                if (rd.Read())
                {
                    // infoId is taken from A.ID at column 13, and the availability check below
                    // reads it the same way as in the plain detail.
                    infoId = DbUtils.GetInt(rd, 13);
                    appReservationDetail.promName = DbUtils.GetString(rd, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                    appReservationDetail.imageUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rd, 1));
                    appReservationDetail.timeBrief = DbUtils.GetString(rd, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                    appReservationDetail.address = DbUtils.GetString(rd, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                    appReservationDetail.promDetail = DbUtils.GetString(rd, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                    appReservationDetail.limitcount = DbUtils.GetInt(rd, 5);
                    appReservationDetail.limitpeople = DbUtils.GetInt(rd, 6);
                    appReservationDetail.ksyyrq = DbUtils.GetDateTime(rd, 7);
                    appReservationDetail.jsyyrq = DbUtils.GetDateTime(rd, 8);
                    appReservationDetail.phone = DbUtils.GetString(rd, 9);
                    appReservationDetail.rule = DbUtils.GetString(rd, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                    appReservationDetail.yynr = DbUtils.GetString(rd, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                    appReservationDetail.KJJF = DbUtils.GetInt(rd, 12);
                    appReservationDetail.Syrs = appReservationDetail.limitcount - appReservationDetail.amount;
                    appReservationDetail.HDKSSJ = DbUtils.GetDateTime(rd, 14).ToString();
                    appReservationDetail.HDJSSJ = DbUtils.GetDateTime(rd, 15).ToString();
                }
                rd.Close();

                #endregion

                #region 验证活动详情是否可用
                DbCmd.Parameters.Clear();
                // A missing activity, or one not in status 2, ends the call here, before the store
                // list or any other lookup runs.
                if (infoId <= 0)
                {
                    prompt = "活动单暂不可用！";
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    return;
                }
                #endregion

                #region schonStore
                // storelist is created before the query, so an activity with no linked stores
                // returns an empty list rather than a null one.
                appReservationDetail.storelist = new List<HDStore>();
                DbCmd.Parameters.Clear();
                strSql.Length = 0;
                // The three-way join links MOBILE_YDFWDEF_MD to WX_MDDY by mdid for the store
                // name, and to MOBILE_YDFWDEF by id. It is keyed by condition.id, which the
                // availability check has just matched to an activity in status 2.
                strSql.Append("select a.mdid,b.mdmc from MOBILE_YDFWDEF_MD a ,WX_MDDY b ,MOBILE_YDFWDEF c where a.mdid=b.mdid and a.id=c.id and c.id=").Append(condition.id);
                DbCmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                rd = DbCmd.ExecuteReader();
                while (rd.Read())
                {
                    HDStore model = new HDStore();
                    // Each linked store becomes an HDStore holding the mdid as storeId and the
                    // mdmc as storeName, in the order the join returns them.
                    model.storeId = DbUtils.GetInt(rd, 0);
                    model.storeName = DbUtils.GetString(rd, 1);

                    appReservationDetail.storelist.Add(model);
                }
                rd.Close();
                #endregion


                #region 是否关注
                int count = 0;

                strSql.Length = 0;
                // The parameters were cleared before the store query, so UNIONID, bound below, is
                // the only parameter this follow query carries.
                strSql.Append(" select count(1) from WX_YYHD_LOVE where ID=").Append(infoId);
                DbUtils.SpellSqlParameter(dbConn, strSql, " and ", "UNIONID", "=");
                strSql.Append(" and STATUS=1");
                DbCmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(DbCmd, 100, "UNIONID", unionid);
                rd = DbCmd.ExecuteReader();
                if (rd.Read())
                {
                    count = DbUtils.GetInt(rd, 0);
                }
                rd.Close();
                DbCmd.Parameters.Clear();
                appReservationDetail.isLove = count > 0 ? 1 : 0;
                #endregion
                List<string> HYKNAMElist = new List<string>();
                List<int> HYKTYPElist = new List<int>();
                #region 可参与用户类型

                strSql.Length = 0;
                // The card type names are collected and joined into yypeople in the same way as in
                // the plain detail.
                strSql.Append("  select C.HYKTYPE,C.HYKNAME from MOBILE_YDFWDEF_KLX  B,HYKDEF C  ");
                strSql.Append(" where B.HYKTYPE=C.HYKTYPE and B.ID=").Append(infoId);
                DbCmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                rd = DbCmd.ExecuteReader();
                while (rd.Read())
                {
                    HYKTYPElist.Add(DbUtils.GetInt(rd, 0));
                    HYKNAMElist.Add(DbUtils.GetString(rd, 1));
                }
                if (HYKNAMElist.Count > 0)
                {
                    appReservationDetail.yypeople = String.Join("、", HYKNAMElist);
                }
                rd.Close();

                DbCmd.Parameters.Clear();
                #endregion

                #region 预约信息
                if (appReservationDetail != null)
                {
                    // Totals and the caller's booking are read as in the plain detail, and Syrs is
                    // recomputed from the summed CJRS.
                    strSql.Length = 0;
                    strSql.Append("select sum(CJRS) from MOBILE_YDFWJL ");
                    strSql.Append(" where ID = ").Append(condition.id);
                    strSql.Append(" and STATUS = 1");
                    DbCmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                    rd = DbCmd.ExecuteReader();
                    if (rd.Read())
                    {
                        appReservationDetail.amount = DbUtils.GetInt(rd, 0);
                        appReservationDetail.Syrs = appReservationDetail.limitcount - appReservationDetail.amount;
                    }
                    rd.Close();

                    strSql.Length = 0;
                    strSql.Append("select STATUS,BJ_CJ,CJRS from MOBILE_YDFWJL ");
                    strSql.Append(" where ID = ").Append(condition.id);
                    strSql.Append(" and HYID = ").Append(vipId);
                    DbCmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                    rd = DbCmd.ExecuteReader();
                    if (rd.Read())
                    {
                        appReservationDetail.status = DbUtils.GetInt(rd, 0);
                        appReservationDetail.isJoin = DbUtils.GetInt(rd, 1);
                        appReservationDetail.joinNumber = DbUtils.GetInt(rd, 2);
                    }
                    rd.Close();
                }
                #endregion
            }
            catch (Exception ex)
            {
                prompt = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + " " + ex.Message + " " + DbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatServerGetReservationDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + PrintString + "\r\n");
                return;
            }
            finally
            {
                dbConn.Close();
            }
            if (prompt.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                AppInterfaceData.info = prompt;
            }
            AppInterfaceData.data = appReservationDetail;
        }

        /// <summary>
        /// 更改预约状态
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="submitData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetReservationStatus(out CrmAppInterface AppInterfaceData, WeChatSubmitReservationNumber submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Books a place in one activity or toggles the caller's existing booking. It checks,
            // in order, that the activity is not marked finished, that the caller's card type is
            // allowed, and that the place limit is not already reached. For a new or reactivated
            // booking it also checks that the requested number is positive and fits. It then
            // inserts a new MOBILE_YDFWJL row or flips the caller's latest row between STATUS 1
            // and 0, charging or returning KJJF through PromProc.SetPromGift inside the same
            // transaction.
            String prompt = String.Empty; String PrintString = String.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            AppSubmitStatus appSubmitStatus = null;
            //获取当前会员信息
            int vipId = 0;
            int vipType = 0;
            // The member fields are filled from the lookup below. unionid, openid and publicid are
            // taken from the request up front; they are written into a new booking row, and
            // unionid is also used to find the caller's existing one.
            string cardCode = string.Empty;
            //获取微信信息
            string unionid = AppHtml5InterfaceData.unionid;
            string openid = AppHtml5InterfaceData.openid;
            int publicid = AppHtml5InterfaceData.publicid;

            DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand DbCmd = dbConn.CreateCommand();
            DbDataReader rd = null;
            StringBuilder strSql = new StringBuilder();
            try
            {
                dbConn.Open();

            }
            catch (Exception ex)
            {
                prompt = "微信服务处理出错";
                AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                AppInterfaceData.info = prompt;
                // Unlike the read-only methods, this method logs through Log_Error. The log holds
                // the request's unionid, the submitted data, the full exception text and the last
                // command text.
                Log_Error.Error("活动预约", "WeChatGetReservationStatus", new object[] { AppHtml5InterfaceData.unionid, submitData, ex.ToString(), DbCmd.CommandText });
                return;
            }

            try
            {
                WeChatMemberCardInfo MemberCardInfoData = null;
                // The out call replaces AppInterfaceData, and a status above OK returns that
                // response with no change made.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out MemberCardInfoData, AppHtml5InterfaceData, DbCmd);
                if (AppInterfaceData.apiStatus > (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.OK) return;
                vipId = MemberCardInfoData.vipId;
                vipType = MemberCardInfoData.vipType;
                // cardCode is kept for the KJJF account change built later in either transaction.
                cardCode = MemberCardInfoData.cardCode;
                int storeId = submitData.storeId;
                appSubmitStatus = new AppSubmitStatus();
                bool blUpdate = false;
                int jlbh = 0;
                // infoId is the activity id from the request. XZRS starts at 0 and stays 0 when
                // the activity row is missing, so the limit check below refuses whenever it runs.
                int infoId = submitData.id;
                int XZRS = 0;
                #region 确认门店
                DbCmd.Parameters.Clear();
                // A storeId of 0 or less in the request is replaced by CrmPubUtils.GetDefaultStore
                // for this publicid and unionid. The result is written to MDID and used to look up
                // the store code.
                if (storeId <= 0)
                {
                    storeId = CrmPubUtils.GetDefaultStore(DbCmd, publicid, unionid, dbConn);
                }
                #endregion
                DbCmd.Parameters.Clear();
                #region 查看是否允许奖
                strSql.Length = 0;
                // TYPE is compared with WxMesssageTypeEnum.Reservation_Finished, and a match
                // refuses any change, whether booking or cancelling. XZRS from the same row is the
                // limit for the first capacity check.
                strSql.Append("select TYPE,XZRS from MOBILE_YDFWDEF ");
                strSql.Append(" where ID = ").Append(infoId);
                DbCmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                rd = DbCmd.ExecuteReader();
                if (rd.Read())
                {
                    if (DbUtils.GetInt(rd, 0) == (int)CrmEnumsLib.WxMesssageTypeEnum.Reservation_Finished)
                    {
                        AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                        AppInterfaceData.info = "本次预约已结束，不可修改！";
                        appSubmitStatus = null;
                        // The reader is closed here because this return skips the rd.Close below;
                        // the finally block then closes the connection.
                        rd.Close();
                        return;
                    }
                    XZRS = DbUtils.GetInt(rd, 1);
                }
                rd.Close();
                #endregion

                DbCmd.Parameters.Clear();
                #region 可参与用户类型
                List<int> HYKTYPElist = new List<int>();
                strSql.Length = 0;
                // The allowed card types are read only for an activity in status 2. An empty list
                // means no restriction, so an activity with no MOBILE_YDFWDEF_KLX rows, or one not
                // in status 2, passes this check for any vipType.
                strSql.Append(" SELECT B.HYKTYPE FROM MOBILE_YDFWDEF A,MOBILE_YDFWDEF_KLX  B WHERE A.STATUS=2 AND A.ID=B.ID AND A.ID=").Append(infoId);
                DbCmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                rd = DbCmd.ExecuteReader();
                while (rd.Read())
                {
                    HYKTYPElist.Add(DbUtils.GetInt(rd, 0));
                }
                rd.Close();

                DbCmd.Parameters.Clear();
                if (HYKTYPElist.Count > 0)
                {
                    // A non-empty list must contain the caller's vipType exactly. With types 3 and
                    // 5 allowed, a vipType of 4 is refused.
                    if (!HYKTYPElist.Contains(vipType))
                    {
                        prompt = "您的卡类型暂时无法进行预约！";
                        AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                        AppInterfaceData.info = prompt;
                        return;
                    }
                }


                #endregion


                #region 当前预约人数
                // currentXZRS is the number of places already taken: the sum of CJRS over STATUS 1
                // rows for this activity, including any active booking of the caller.
                int currentXZRS = 0;
                strSql.Length = 0;
                strSql.Append("select sum(CJRS) from MOBILE_YDFWJL ");
                strSql.Append(" where ID = ").Append(infoId);
                strSql.Append(" and STATUS = 1");
                DbCmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                rd = DbCmd.ExecuteReader();
                if (rd.Read())
                {
                    currentXZRS = DbUtils.GetInt(rd, 0);
                }
                rd.Close();



                strSql.Length = 0;
                // The caller's latest booking for this activity is found by UNIONID, newest JLBH
                // first, and only that row is read. Finding a row sets blUpdate, so the booking is
                // changed in place instead of inserted, and jlbh names the row to update.
                strSql.Append("select STATUS,BJ_CJ,JLBH from MOBILE_YDFWJL ");
                strSql.Append(" where ID = ").Append(infoId);
                DbUtils.SpellSqlParameter(dbConn, strSql, " and ", "UNIONID", "=");
                strSql.Append(" order by JLBH desc ");
                DbCmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(DbCmd, 100, "UNIONID", unionid);
                rd = DbCmd.ExecuteReader();
                if (rd.Read())
                {
                    appSubmitStatus.status = DbUtils.GetInt(rd, 0);
                    // A row whose BJ_CJ is IsOrNotEnumInt.Yes and whose status is Apply would lead
                    // to the cancel path, so the call is refused before any change.
                    if (DbUtils.GetInt(rd, 1) == (int)CrmEnumsLib.IsOrNotEnumInt.Yes)
                    {
                        if (appSubmitStatus.status == (int)CrmEnumsLib.WeChatReservationStatusEnum.Apply)
                        {
                            AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                            AppInterfaceData.info = "已确认接受邀请 ，不能取消预约，若有疑问请联系客服";
                            appSubmitStatus = null;
                            rd.Close();
                            return;
                        }
                    }
                    jlbh = DbUtils.GetInt(rd, 2);
                    blUpdate = true;
                }
                rd.Close();
                DbCmd.Parameters.Clear();
                // This check runs when status is 0. That covers a found row with STATUS 0 and,
                // when no row was read, an AppSubmitStatus that starts at 0. The activity must
                // then have room: with XZRS 20, a current total of 20 is refused and 19 passes.
                if (appSubmitStatus.status == 0)
                {
                    if (!(currentXZRS < XZRS))
                    {
                        prompt = "预约人数已达到限制！";
                        AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                        AppInterfaceData.info = prompt;
                        return;
                    }

                }
                #endregion

                // needKJJF and typeNum stay 0 on the cancel path; both are filled only when a
                // place is being taken.
                int needKJJF = 0; int typeNum = 0;
                // Any status other than Apply means the caller is taking a place, either as a new
                // booking or as a reactivation, so the requested number is checked and costed.
                if (!(appSubmitStatus.status == (int)CrmEnumsLib.WeChatReservationStatusEnum.Apply))
                {
                    // number must be at least 1; zero or a negative count is refused before any
                    // further query.
                    if (submitData.number <= 0)
                    {
                        prompt = "预约人数无效！";
                        AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                        AppInterfaceData.info = prompt;
                        return;
                    }
                    int bl_ty = 0; int curCandy = 0;
                    DbCmd.Parameters.Clear();
                    strSql.Length = 0;
                    // XZRS is read again as bl_ty, the capacity for the fit check, together with
                    // KJJF as typeNum, the amount per person. needKJJF is typeNum times number, so
                    // a KJJF of 10 for 3 people gives 30.
                    strSql.Append(" select XZRS ,KJJF from MOBILE_YDFWDEF where ID=").Append(infoId);
                    DbCmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                    rd = DbCmd.ExecuteReader();
                    if (rd.Read())
                    {
                        bl_ty = DbUtils.GetInt(rd, 0);
                        typeNum = DbUtils.GetInt(rd, 1);
                    }
                    needKJJF = typeNum * submitData.number;
                    rd.Close();
                    DbCmd.Parameters.Clear();
                    strSql.Length = 0;
                    // curCandy repeats the STATUS 1 sum. The request fits only if curCandy plus
                    // number stays within bl_ty: with bl_ty 20 and 17 booked, 3 people pass and 4
                    // are refused.
                    strSql.Append(" select sum(CJRS) from MOBILE_YDFWJL where STATUS=1 and ID=").Append(infoId);
                    DbCmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                    rd = DbCmd.ExecuteReader();
                    if (rd.Read())
                    {
                        curCandy = DbUtils.GetInt(rd, 0);
                    }
                    rd.Close();
                    if (curCandy + submitData.number > bl_ty)
                    {
                        prompt = "预约人数已达上限";
                        AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                        AppInterfaceData.info = prompt;
                        return;
                    }
                }
                #region 不同类型的预约操作
                // The store code and the server time are fetched once and shared by the booking
                // row and the account change, so RQ, DJSJ and serverTime all come from one
                // reading.
                string mdm = CrmPubUtils.GetMDDM(DbCmd, storeId);
                DateTime datetime = DbUtils.GetDbServerTime(DbCmd);
                // No earlier row exists for this unionid and activity, so a new booking row is
                // inserted.
                if (!blUpdate)
                {
                    if (prompt.Length == 0)
                    {
                        String bm = String.Empty;
                        String phone = String.Empty;
                        // memberName and telephone fall back to empty strings when they are null
                        // or empty, so GKXM and LXDH are always bound with a string.
                        if (submitData.memberName != null && submitData.memberName.Length > 0)
                            bm = submitData.memberName;

                        if (submitData.telephone != null && submitData.telephone.Length > 0)
                            phone = submitData.telephone;

                        // The JLBH comes from SeqGenerator before the transaction starts. It also
                        // serves as the billId of the account change, which ties the KJJF movement
                        // to this row.
                        int seq = SeqGenerator.GetSeq("CRMDB", "MOBILE_YDFWJL", 1);
                        // The insert and the KJJF charge share one transaction on this connection.
                        // DbCmd.Transaction is set before the command runs, so both statements
                        // execute inside that transaction.
                        DbTransaction dbTran = dbConn.BeginTransaction();
                        try
                        {
                            DbCmd.Transaction = dbTran;
                            strSql.Length = 0;
                            // Values that are not bound as parameters are written as literals:
                            // seq, infoId, vipId, storeId, STATUS 1, BJ_CJ 0, CJRS as number,
                            // publicid, and KJJF as needKJJF. Each SpellSqlParameter call writes a
                            // placeholder, and the values are added after CommandText in the order
                            // the placeholders appear.
                            strSql.Append("insert into MOBILE_YDFWJL(JLBH,ID,HYID,MDID,RQ,GKXM,LXDH,DJSJ,STATUS,BJ_CJ,CJRS,UNIONID,OPENID,PUBLICID,LXR,SJHM,KJJF)");
                            strSql.Append(" values(").Append(seq);
                            strSql.Append(",").Append(infoId);
                            strSql.Append(",").Append(vipId);
                            strSql.Append(",").Append(storeId);
                            DbUtils.SpellSqlParameter(dbConn, strSql, ",", "RQ", "");
                            DbUtils.SpellSqlParameter(dbConn, strSql, ",", "GKXM", "");
                            DbUtils.SpellSqlParameter(dbConn, strSql, ",", "LXDH", "");
                            DbUtils.SpellSqlParameter(dbConn, strSql, ",", "DJSJ", "");
                            strSql.Append(",1");
                            strSql.Append(",0");
                            strSql.Append(",").Append(submitData.number);
                            DbUtils.SpellSqlParameter(dbConn, strSql, ",", "UNIONID", "");
                            DbUtils.SpellSqlParameter(dbConn, strSql, ",", "OPENID", "");
                            strSql.Append(",").Append(publicid);
                            DbUtils.SpellSqlParameter(dbConn, strSql, ",", "LXR", "");
                            DbUtils.SpellSqlParameter(dbConn, strSql, ",", "SJHM", "");
                            strSql.Append(",").Append(needKJJF);
                            strSql.Append(")");
                            DbCmd.CommandText = strSql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                            // RQ receives only the date part of the server time, while DJSJ keeps
                            // the full time. GKXM and LXDH are bound with size 16, and the WeChat
                            // ids and contact fields with size 100, with null values sent as empty
                            // strings.
                            DbUtils.AddDatetimeInputParameterAndValue(DbCmd, "RQ", datetime.Date);
                            DbUtils.AddStrInputParameterAndValue(DbCmd, 16, "GKXM", bm, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            DbUtils.AddStrInputParameterAndValue(DbCmd, 16, "LXDH", phone);
                            DbUtils.AddDatetimeInputParameterAndValue(DbCmd, "DJSJ", datetime);
                            DbUtils.AddStrInputParameterAndValue(DbCmd, 100, "UNIONID", unionid ?? String.Empty);
                            DbUtils.AddStrInputParameterAndValue(DbCmd, 100, "OPENID", openid ?? String.Empty);
                            DbUtils.AddStrInputParameterAndValue(DbCmd, 100, "LXR", submitData.yyrName ?? String.Empty);
                            DbUtils.AddStrInputParameterAndValue(DbCmd, 100, "SJHM", submitData.yyrPhone ?? String.Empty);
                            DbCmd.ExecuteNonQuery();
                            DbCmd.Parameters.Clear();
                            // status is set to Apply as soon as the insert runs, before the charge
                            // result is known. If the charge fails, the rollback and the non-empty
                            // prompt still make the response a failure.
                            appSubmitStatus.status = (int)CrmEnumsLib.WeChatReservationStatusEnum.Apply;
                            // A charge is made only when needKJJF is positive; an activity with a
                            // KJJF of 0 is booked without touching the account.
                            if (needKJJF > 0)
                            {
                                // The account change is described by WeChatChangeAccoutParameters.
                                // It is tied to the new JLBH, the store, the server time, the
                                // member and the card, with the BespeackActive service type and
                                // the CrmReservationPoint point type.
                                WeChatChangeAccoutParameters changeAccoutParam = new WeChatChangeAccoutParameters();
                                changeAccoutParam.billId = seq; changeAccoutParam.storeId = storeId;
                                changeAccoutParam.serverTime = datetime; changeAccoutParam.vipId = vipId;
                                changeAccoutParam.vipType = vipType;
                                changeAccoutParam.WeChatType = (int)Crm.Lib.CrmEnumsLib.WeChatServiceTypeEnumInt.BespeackActive;
                                changeAccoutParam.note = "微信积分预约活动";
                                changeAccoutParam.pointType = (int)Crm.Lib.CrmEnumsLib.CrmPointType.CrmReservationPoint;
                                changeAccoutParam.cardCode = cardCode;
                                changeAccoutParam.crmType = CrmPubUtils.crmType.JFFLZX_CZ;
                                changeAccoutParam.storeCode = mdm;

                                WeiXinOpenCardRuleBillItem billItem = new WeiXinOpenCardRuleBillItem();
                                // couponMoney is negative for a charge, so 30 needed is passed as
                                // -30. giftType 2 and giftId, the activity id, identify the item.
                                // GetPromPrimaryKey derives the key, and SetPromGift applies the
                                // change on DbCmd, so it runs inside the open transaction and
                                // reports a problem by filling prompt.
                                billItem.couponMoney = -needKJJF; billItem.giftType = 2;
                                billItem.giftId = submitData.id; billItem.vipType = vipType;

                                WeChatBillPrimaryKey billPrimaryKey = new WeChatBillPrimaryKey();
                                PromProc.GetPromPrimaryKey(billItem, out billPrimaryKey);
                                PromProc.SetPromGift(out prompt, DbCmd, billItem, billPrimaryKey, changeAccoutParam);
                            }
                            // An empty prompt commits the row and the charge together. Any other
                            // prompt rolls back both, leaving neither a booking nor a charge, and
                            // the non-empty prompt makes the final response a failure.
                            if (prompt.Length == 0)
                            {
                                appSubmitStatus.prompt = "预约成功";
                                dbTran.Commit();
                            }
                            else
                            {
                                appSubmitStatus.prompt = "预约失败";
                                dbTran.Rollback();
                                Log_BllProc.Error("活动预约失败", "WeChatGetReservationStatus", new object[] { AppHtml5InterfaceData.unionid, submitData });
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception in the insert path rolls back the transaction and ends
                            // with its own failure message; the outer finally still closes the
                            // connection.
                            dbTran.Rollback();
                            prompt = "活动预约失败";
                            AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                            AppInterfaceData.info = prompt;
                            Log_Error.Error("活动预约异常", "WeChatGetReservationStatus", new object[] { AppHtml5InterfaceData.unionid, submitData, ex.ToString(), DbCmd.CommandText });
                            return;
                        }
                    }
                }
                else
                {
                    // An earlier row exists, so it is updated in place and flips between taken and
                    // released.
                    DbTransaction dbTran = dbConn.BeginTransaction();
                    try
                    {
                        bool act;
                        int disNeedKJJF = 0;
                        // disNeedKJJF is the same typeNum times number as needKJJF. typeNum is
                        // never read on the cancel path, so it is 0 there.
                        disNeedKJJF = typeNum * submitData.number;
                        DbCmd.Transaction = dbTran;
                        strSql.Length = 0;
                        // BJ_CJ is reset to 0 in both directions. status 0 reactivates the row
                        // with STATUS 1 and the new CJRS and KJJF. Any other status releases it
                        // with STATUS 0 and CJRS 0 and leaves KJJF as stored.
                        strSql.Append("update MOBILE_YDFWJL set BJ_CJ=0");

                        if (appSubmitStatus.status == 0)
                        {
                            strSql.Append(" ,STATUS = 1 ");
                            strSql.Append(" ,CJRS=").Append(submitData.number);
                            strSql.Append(" ,KJJF=").Append(disNeedKJJF);
                            appSubmitStatus.status = 1;
                            act = true;
                        }
                        else
                        {
                            strSql.Append(" ,STATUS = 0 ");
                            strSql.Append(" ,CJRS=0");
                            appSubmitStatus.status = 0;
                            act = false;
                        }
                        // RQ is set to the server date in both directions, and the update touches
                        // only the row found above by JLBH.
                        DbUtils.SpellSqlParameter(dbConn, strSql, ",", "RQ", "=");
                        strSql.Append(" where JLBH = ").Append(jlbh);
                        DbCmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(DbCmd, "RQ", datetime.Date);
                        DbCmd.ExecuteNonQuery();
                        DbCmd.Parameters.Clear();
                        int needCallPrim = 0;
                        if (!act)//取消预约
                        {
                            // The cancel path reads KJJF back from the row it just updated. That
                            // update left KJJF untouched, so this is the amount stored when the
                            // place was taken; the HYID, UNIONID and JLBH filters keep the read to
                            // the caller's row.
                            strSql.Length = 0;
                            strSql.Append(" select KJJF from MOBILE_YDFWJL where HYID=").Append(vipId);
                            DbUtils.SpellSqlParameter(dbConn, strSql, " and ", "UNIONID", "=");
                            strSql.Append(" and JLBH=").Append(jlbh);
                            DbCmd.CommandText = strSql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(DbCmd, 100, "UNIONID", unionid);
                            rd = DbCmd.ExecuteReader();
                            if (rd.Read())
                            {
                                needCallPrim = DbUtils.GetInt(rd, 0);
                            }
                            rd.Close();
                            DbCmd.Parameters.Clear();
                            // An amount is returned only when the stored value is not zero.
                            // couponMoney carries it with a positive sign where the charge was
                            // negative: a booking charged as -30 is passed back as +30.
                            if (needCallPrim != 0)
                            {
                                WeChatChangeAccoutParameters changeAccoutParam = new WeChatChangeAccoutParameters();
                                changeAccoutParam.billId = jlbh; changeAccoutParam.storeId = storeId;
                                changeAccoutParam.serverTime = datetime; changeAccoutParam.vipId = vipId;
                                changeAccoutParam.vipType = vipType;
                                changeAccoutParam.WeChatType = (int)Crm.Lib.CrmEnumsLib.WeChatServiceTypeEnumInt.BespeackActive;
                                changeAccoutParam.note = "微信积分取消预约活动";
                                changeAccoutParam.pointType = (int)Crm.Lib.CrmEnumsLib.CrmPointType.CrmReservationPoint;
                                changeAccoutParam.cardCode = cardCode;
                                changeAccoutParam.crmType = CrmPubUtils.crmType.JFFLZX_CZ;
                                changeAccoutParam.storeCode = mdm;

                                WeiXinOpenCardRuleBillItem billItem = new WeiXinOpenCardRuleBillItem();
                                billItem.couponMoney = needCallPrim; billItem.giftType = 2;
                                billItem.giftId = submitData.id; billItem.vipType = vipType;

                                WeChatBillPrimaryKey billPrimaryKey = new WeChatBillPrimaryKey();
                                PromProc.GetPromPrimaryKey(billItem, out billPrimaryKey);
                                PromProc.SetPromGift(out prompt, DbCmd, billItem, billPrimaryKey, changeAccoutParam);
                            }
                            appSubmitStatus.prompt = "取消预约";
                        }
                        else
                        {
                            // Reactivation charges disNeedKJJF when it is not zero. The parameters
                            // match a first booking except that billId is the existing JLBH rather
                            // than a new sequence value.
                            if (disNeedKJJF != 0)
                            {
                                WeChatChangeAccoutParameters changeAccoutParam = new WeChatChangeAccoutParameters();
                                changeAccoutParam.billId = jlbh; changeAccoutParam.storeId = storeId;
                                changeAccoutParam.serverTime = datetime; changeAccoutParam.vipId = vipId;
                                changeAccoutParam.vipType = vipType;
                                changeAccoutParam.WeChatType = (int)Crm.Lib.CrmEnumsLib.WeChatServiceTypeEnumInt.BespeackActive;
                                changeAccoutParam.note = "微信积分预约活动";
                                changeAccoutParam.pointType = (int)Crm.Lib.CrmEnumsLib.CrmPointType.CrmReservationPoint;
                                changeAccoutParam.cardCode = cardCode;
                                changeAccoutParam.crmType = CrmPubUtils.crmType.JFFLZX_CZ;
                                changeAccoutParam.storeCode = mdm;

                                WeiXinOpenCardRuleBillItem billItem = new WeiXinOpenCardRuleBillItem();
                                billItem.couponMoney = -disNeedKJJF; billItem.giftType = 2;
                                billItem.giftId = submitData.id; billItem.vipType = vipType;

                                WeChatBillPrimaryKey billPrimaryKey = new WeChatBillPrimaryKey();
                                PromProc.GetPromPrimaryKey(billItem, out billPrimaryKey);
                                PromProc.SetPromGift(out prompt, DbCmd, billItem, billPrimaryKey, changeAccoutParam);
                            }
                            appSubmitStatus.prompt = "预约";
                        }
                        // The commit requires an empty prompt, so a SetPromGift failure in either
                        // direction also rolls back the status flip. The prompt text set above
                        // then gets the success or failure word appended.
                        if (prompt.Length == 0)
                        {
                            dbTran.Commit();
                            appSubmitStatus.prompt += "成功";
                        }
                        else
                        {
                            dbTran.Rollback();
                            appSubmitStatus.prompt += "失败";
                            Log_BllProc.Error(appSubmitStatus.prompt, "WeChatGetReservationStatus", new object[] { AppHtml5InterfaceData.unionid, submitData });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception inside the update transaction rolls it back before the
                        // failure response is set.
                        dbTran.Rollback();
                        prompt = "微信服务处理出错";
                        AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                        AppInterfaceData.info = prompt;
                        Log_Error.Error("活动预约异常", "WeChatGetReservationStatus", new object[] { AppHtml5InterfaceData.unionid, submitData, ex.ToString(), DbCmd.CommandText });
                        return;
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                // The outer catch covers the checks and queries that run before either transaction
                // opens; the inner catches handle failures once a transaction is open.
                prompt = "微信服务处理出错";
                AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                AppInterfaceData.info = prompt;
                Log_Error.Error("活动预约异常", "WeChatGetReservationStatus", new object[] { AppHtml5InterfaceData.unionid, submitData, ex.ToString(), DbCmd.CommandText });
                return;
            }
            finally
            {
                dbConn.Close();
            }
            // A SetPromGift failure arrives here with a non-empty prompt and no exception. The
            // response is marked Faild with that prompt as info, while data still carries
            // appSubmitStatus with its failure text.
            if (prompt.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                AppInterfaceData.info = prompt;
            }
            AppInterfaceData.data = appSubmitStatus;
        }



        /// <summary>
        /// 我的预约
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetMyReservations(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Lists the caller's active bookings, newest DJSJ first. It returns MOBILE_YDFWJL rows
            // with STATUS 1 for activities in status 2, matched by the caller's UNIONID or member
            // id. Nothing is written.
            String prompt = String.Empty; String PrintString = String.Empty;
            AppInterfaceData = new CrmAppInterface();
            // The result list is created before the connection opens but is handed out only on the
            // success path at the end.
            List<WeChatGetMyReservations_R> myReservations = new List<WeChatGetMyReservations_R>();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            //获取微信信息
            string unionid = string.Empty;

            DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand DbCmd = dbConn.CreateCommand();
            DbDataReader rd = null;
            StringBuilder strSql = new StringBuilder();
            try
            {
                dbConn.Open();
            }
            catch (Exception ex)
            {
                prompt = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + " " + ex.Message + " " + DbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetMyReservations:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + PrintString + "\r\n");
                return;
            }

            try
            {
                unionid = AppHtml5InterfaceData.unionid;

                WeChatMemberCardInfo MemberCardInfoData = null;
                // A status above OK from the member lookup returns that response with no list.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out MemberCardInfoData, AppHtml5InterfaceData, DbCmd);
                if (AppInterfaceData.apiStatus > (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.OK) return;
                //获取当前时间
                DateTime dt = DbUtils.GetDbServerTime(DbCmd);

                DbCmd.Parameters.Clear();
                strSql.Length = 0;
                strSql.Append(" SELECT D.ID,D.MC,D.IMG,D.HDKSSJ,D.HDJSSJ,D.ADDRESS,A.CJRS,A.LXR,A.DJSJ ");
                strSql.Append(" FROM  MOBILE_YDFWJL A, MOBILE_YDFWDEF D WHERE D.STATUS=2 AND A.ID=D.ID AND A.STATUS=1 ");
                // The " AND (" prefix opens a parenthesis that the HYID clause closes. The OR
                // therefore joins only the UNIONID and HYID conditions and cannot bypass the
                // status and join filters. A booking made under another WeChat id by the same
                // member still appears.
                DbUtils.SpellSqlParameter(dbConn, strSql, " AND (", "A.UNIONID", "=", "UNIONID");
                strSql.Append(" OR A.HYID=").Append(MemberCardInfoData.vipId).Append(")");
                strSql.Append(" ORDER  BY A.DJSJ DESC ");
                DbCmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(DbCmd, 100, "UNIONID", unionid);
                rd = DbCmd.ExecuteReader();
                while (rd.Read())
                {
                    WeChatGetMyReservations_R reserInfo = new WeChatGetMyReservations_R();
                    reserInfo.id = DbUtils.GetInt(rd, 0);
                    reserInfo.promName = DbUtils.GetString(rd, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                    reserInfo.imageUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rd, 2));
                    // The begin, end and order times are sent as DateTime.ToString text, formatted
                    // in the server's culture.
                    reserInfo.beginTime = DbUtils.GetDateTime(rd, 3).ToString();
                    reserInfo.endTime = DbUtils.GetDateTime(rd, 4).ToString();
                    // address is read here with a length argument of 1000, while the list and
                    // detail methods use 100.
                    reserInfo.address = DbUtils.GetString(rd, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                    reserInfo.jionCount = DbUtils.GetInt(rd, 6);
                    reserInfo.connectPhone = DbUtils.GetString(rd, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                    reserInfo.orderTime = DbUtils.GetDateTime(rd, 8).ToString();

                    myReservations.Add(reserInfo);
                }
                rd.Close();
                DbCmd.Parameters.Clear();
            }
            catch (Exception ex)
            {
                // Both kinds of exception log the full ex.ToString text here; only non-database
                // exceptions also add the command text.
                prompt = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + "\r\n " + ex.ToString();
                }
                else
                {
                    PrintString = prompt + "\r\n " + ex.ToString() + " \r\n" + DbCmd.CommandText;
                }
                AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                AppInterfaceData.info = prompt;
                CrmPubUtils.WriteErrorLog("WeChatGetMyReservations:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + PrintString + "\r\n");
                return;
            }
            finally
            {
                dbConn.Close();
            }
            // prompt is never assigned inside the try, so any path that reaches here sets data to
            // the list. The list is empty when the caller has no active bookings.
            if (prompt.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                AppInterfaceData.info = prompt;
            }
            else
            {
                AppInterfaceData.data = myReservations;
                return;
            }
        }


        /// <summary>
        /// 我关注的预约
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetSubscribeReservations(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Lists the activities the caller follows, newest DJSJ first, each with the number of
            // users following it. The follows are WX_YYHD_LOVE rows with STATUS 1 for the caller's
            // UNIONID. No member lookup is made, so a unionid without a member card still gets its
            // list.
            String prompt = String.Empty; String PrintString = String.Empty;
            AppInterfaceData = new CrmAppInterface();
            List<SubscribeReservationsInfo> list = new List<SubscribeReservationsInfo>();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            //获取微信信息
            string unionid = string.Empty;

            DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand DbCmd = dbConn.CreateCommand();
            DbDataReader rd = null;
            StringBuilder strSql = new StringBuilder();
            try
            {
                dbConn.Open();
            }
            catch (Exception ex)
            {
                prompt = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + " " + ex.Message + " " + DbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetSubscribeReservations:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + PrintString + "\r\n");
                return;
            }

            try
            {
                unionid = AppHtml5InterfaceData.unionid;
                //获取当前时间
                DateTime dt = DbUtils.GetDbServerTime(DbCmd);

                DbCmd.Parameters.Clear();
                strSql.Length = 0;
                // The join does not check the activity's own STATUS, so a followed activity is
                // listed whatever its status.
                strSql.Append(" SELECT D.ID,D.MC,D.IMG,D.XXNR,D.HDKSSJ,D.HDJSSJ,D.ADDRESS,A.DJSJ FROM  WX_YYHD_LOVE A, MOBILE_YDFWDEF D ");
                strSql.Append(" WHERE A.ID=D.ID ");
                strSql.Append(" and A.STATUS=1 ");
                DbUtils.SpellSqlParameter(dbConn, strSql, " AND ", "A.UNIONID", "=", "UNIONID");
                strSql.Append(" ORDER  BY A.DJSJ DESC ");
                DbCmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(DbCmd, 100, "UNIONID", unionid);
                rd = DbCmd.ExecuteReader();
                while (rd.Read())
                {
                    SubscribeReservationsInfo subscribeReservationsInfo = new SubscribeReservationsInfo();
                    subscribeReservationsInfo.id = DbUtils.GetInt(rd, 0);
                    subscribeReservationsInfo.promName = DbUtils.GetString(rd, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                    subscribeReservationsInfo.imageUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rd, 2));
                    subscribeReservationsInfo.promDetail = DbUtils.GetString(rd, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                    subscribeReservationsInfo.beginTime = DbUtils.GetDateTime(rd, 4).ToString();
                    subscribeReservationsInfo.endTime = DbUtils.GetDateTime(rd, 5).ToString();
                    subscribeReservationsInfo.address = DbUtils.GetString(rd, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                    // collectionCount starts at 0 and is replaced by the follower count below
                    // whenever that query returns a row for the id.
                    subscribeReservationsInfo.collectionCount = 0;

                    list.Add(subscribeReservationsInfo);
                }
                rd.Close();
                DbCmd.Parameters.Clear();
                if (list != null && list.Count > 0)
                {
                    int tempId = 0;
                    SubscribeReservationsInfo model = null;
                    strSql.Length = 0;
                    // The IN list is the followed ids joined with commas, so ids 3 and 7 give "IN
                    // (3,7)". The count covers the STATUS 1 rows of every unionid, not just the
                    // caller's.
                    strSql.Append(" SELECT ID,COUNT(1) FROM WX_YYHD_LOVE WHERE STATUS=1 AND ID IN (").Append(String.Join(",", list.Select(o => o.id))).Append(") ");
                    strSql.Append(" GROUP BY ID ");
                    DbCmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                    rd = DbCmd.ExecuteReader();
                    while (rd.Read())
                    {
                        tempId = DbUtils.GetInt(rd, 0);
                        // Every returned ID came from list, so First always finds a match. If an
                        // id appears twice in list, only the earliest entry gets the count.
                        model = list.First(o => o.id == tempId);

                        model.collectionCount = DbUtils.GetInt(rd, 1);
                    }
                    rd.Close();
                    DbCmd.Parameters.Clear();
                }
            }
            catch (Exception ex)
            {
                prompt = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + "\r\n " + ex.ToString();
                }
                else
                {
                    PrintString = prompt + "\r\n " + ex.ToString() + " \r\n" + DbCmd.CommandText;
                }
                AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                AppInterfaceData.info = prompt;
                CrmPubUtils.WriteErrorLog("WeChatGetSubscribeReservations:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + PrintString + "\r\n");
                return;
            }
            finally
            {
                dbConn.Close();
            }
            // prompt is never assigned inside the try, so any path that reaches here returns the
            // list, which is empty when nothing is followed.
            if (prompt.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                AppInterfaceData.info = prompt;
            }
            else
            {
                AppInterfaceData.data = list;
                return;
            }
        }


        /// <summary>
        /// 订阅预约
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatSubscribeReservation(out CrmAppInterface AppInterfaceData, SubscribeReservationParam condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Follows or unfollows one activity for the caller, according to condition.action.
            // "confirm" inserts a WX_YYHD_LOVE row or sets an existing one back to STATUS 1, and
            // "cancel" sets STATUS 0 and records QXSJ. Any other value fails with the
            // invalid-action prompt. On success, data is the short result message held in str.
            String prompt = String.Empty; String PrintString = String.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            //获取会员信息
            int vipId = 0;
            string unionid = string.Empty;
            string str = string.Empty;


            DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand DbCmd = dbConn.CreateCommand();
            DbDataReader rd = null;
            StringBuilder strSql = new StringBuilder();
            try
            {
                dbConn.Open();
            }
            catch (Exception ex)
            {
                prompt = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                    PrintString = prompt + " " + ex.Message + " " + DbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubscribeReservation:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + PrintString + "\r\n");
                return;
            }

            try
            {
                int promid = condition.id;

                WeChatMemberCardInfo MemberCardInfoData = null;
                // The member lookup is needed because a new follow row stores the caller's HYID. A
                // status above OK returns that response with nothing written.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out MemberCardInfoData, AppHtml5InterfaceData, DbCmd);
                if (AppInterfaceData.apiStatus > (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.OK) return;
                vipId = MemberCardInfoData.vipId;
                unionid = AppHtml5InterfaceData.unionid;
                //获取当前时间
                DateTime dt = DbUtils.GetDbServerTime(DbCmd);
                int count = 0; int status = 0;
                // action is compared with C# string equality, which is ordinal and case-sensitive,
                // so "Confirm" or a padded value falls through to the invalid branch.
                if (condition.action == "confirm")
                {
                    DbCmd.Parameters.Clear();
                    strSql.Length = 0;
                    // Looks up the caller's row for this activity by ID and UNIONID. count becomes
                    // 1 when a row exists and status holds its STATUS; only the first row is read.
                    strSql.Append(" select STATUS from WX_YYHD_LOVE where  ID=").Append(promid);
                    DbUtils.SpellSqlParameter(dbConn, strSql, " and ", "UNIONID", "=");
                    DbCmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(DbCmd, 100, "UNIONID", unionid);
                    rd = DbCmd.ExecuteReader();
                    if (rd.Read())
                    {
                        count = 1;
                        status = DbUtils.GetInt(rd, 0);
                    }
                    rd.Close();
                    DbCmd.Parameters.Clear();
                    // An existing row whose status is IsOrNotEnumInt.Yes is already followed, so
                    // the request is refused without writing.
                    if (count > 0)
                    {
                        if (status == (int)CrmEnumsLib.IsOrNotEnumInt.Yes)
                        {
                            prompt = "此活动您已经关注过";
                            AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                            AppInterfaceData.info = prompt;
                            return;
                        }
                    }

                    if (prompt.Length == 0)
                    {
                        // The write runs in a transaction even though it is a single statement,
                        // and that transaction is committed when prompt stays empty.
                        DbTransaction dbTran = dbConn.BeginTransaction();
                        try
                        {
                            DbCmd.Transaction = dbTran;
                            DbCmd.Parameters.Clear();

                            strSql.Length = 0;
                            // With no existing row, a new one is inserted with STATUS 1, DJSJ from
                            // the server time and the caller's HYID.
                            if (count == 0)
                            {
                                strSql.Append("insert into WX_YYHD_LOVE(UNIONID,ID,DJSJ,HYID,STATUS)");
                                strSql.Append("values(");
                                // An empty prefix and an empty operator make SpellSqlParameter
                                // write only the UNIONID placeholder as the first value.
                                DbUtils.SpellSqlParameter(dbConn, strSql, "", "UNIONID", "");
                                strSql.Append(",").Append(promid);
                                DbUtils.SpellSqlParameter(dbConn, strSql, ",", "DJSJ", "");
                                strSql.Append(",").Append(vipId);
                                strSql.Append(",1");
                                strSql.Append(")");
                                DbCmd.CommandText = strSql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                                DbUtils.AddStrInputParameterAndValue(DbCmd, 100, "UNIONID", unionid);
                                DbUtils.AddDatetimeInputParameterAndValue(DbCmd, "DJSJ", dt);
                                DbCmd.ExecuteNonQuery();
                            }
                            else if (count > 0)
                            {
                                // A row with status IsOrNotEnumInt.No is re-enabled with a fresh
                                // DJSJ. A row with any other status gets no statement, yet the
                                // transaction still commits and the success message is returned.
                                if (status == (int)CrmEnumsLib.IsOrNotEnumInt.No)
                                {
                                    strSql.Append("update WX_YYHD_LOVE set STATUS=1,DJSJ=");
                                    DbUtils.SpellSqlParameter(dbConn, strSql, "", "DJSJ", "");
                                    // The update filters on UNIONID and ID, so every row for that
                                    // pair is updated, not only the one read above.
                                    DbUtils.SpellSqlParameter(dbConn, strSql, " where ", "UNIONID", "=");
                                    strSql.Append(" and ID=").Append(promid);
                                    DbCmd.CommandText = strSql.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                                    DbUtils.AddDatetimeInputParameterAndValue(DbCmd, "DJSJ", dt);
                                    DbUtils.AddStrInputParameterAndValue(DbCmd, 100, "UNIONID", unionid);
                                    // DJSJ is added before UNIONID, in the order their
                                    // placeholders appear in the text.
                                    DbCmd.ExecuteNonQuery();
                                }
                            }

                            if (prompt.Length > 0)
                            {
                                str = "活动关注失败";
                                dbTran.Rollback();
                            }
                            else
                            {
                                str = "活动关注成功";
                                dbTran.Commit();
                            }
                        }
                        catch (Exception ex)
                        {
                            dbTran.Rollback();
                            prompt = "微信服务处理出错";
                            if (ex is MyDbException)
                            {
                                AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                                AppInterfaceData.info = prompt;
                                PrintString = prompt + " " + ex.Message;
                            }
                            else
                            {
                                AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                                AppInterfaceData.info = prompt;
                                PrintString = prompt + " " + ex.Message + " " + DbCmd.CommandText;
                            }
                            CrmPubUtils.WriteErrorLog("WeChatSubscribeReservation:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + PrintString + "\r\n");
                            return;
                        }
                    }
                }
                else if (condition.action == "cancel")
                {
                    DbCmd.Parameters.Clear();
                    strSql.Length = 0;
                    strSql.Append(" select STATUS from WX_YYHD_LOVE where ID=").Append(promid);
                    DbUtils.SpellSqlParameter(dbConn, strSql, " and ", "UNIONID", "=");
                    DbCmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(DbCmd, 100, "UNIONID", unionid);
                    rd = DbCmd.ExecuteReader();
                    if (rd.Read())
                    {
                        count = 1;
                        status = DbUtils.GetInt(rd, 0);
                    }
                    rd.Close();
                    DbCmd.Parameters.Clear();
                    // Cancelling needs an existing row. No row gives the not-followed prompt, and
                    // a status of IsOrNotEnumInt.No gives the already-cancelled prompt; neither
                    // case writes anything.
                    if (count == 0)
                    {
                        prompt = "此活动您还未关注";
                        AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                        AppInterfaceData.info = prompt;
                        return;
                    }
                    if (count > 0)
                    {
                        if (status == (int)CrmEnumsLib.IsOrNotEnumInt.No)
                        {
                            prompt = "此活动您已取消关注";
                            AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                            AppInterfaceData.info = prompt;
                            return;
                        }
                    }
                    if (prompt.Length == 0)
                    {
                        DbTransaction dbTran = dbConn.BeginTransaction();
                        try
                        {
                            DbCmd.Transaction = dbTran;
                            DbCmd.Parameters.Clear();
                            strSql.Length = 0;

                            // STATUS 0 marks the follow as cancelled, and QXSJ records the server
                            // time of the cancel. The row is kept, so a later confirm finds it and
                            // re-enables it.
                            strSql.Append("update WX_YYHD_LOVE set STATUS=0,QXSJ=");
                            DbUtils.SpellSqlParameter(dbConn, strSql, "", "QXSJ", "");
                            DbUtils.SpellSqlParameter(dbConn, strSql, " where ", "UNIONID", "=");
                            strSql.Append(" and ID=").Append(promid);
                            DbCmd.CommandText = strSql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbCmd.CommandText + "\r\n");
                            DbUtils.AddDatetimeInputParameterAndValue(DbCmd, "QXSJ", dt);
                            DbUtils.AddStrInputParameterAndValue(DbCmd, 100, "UNIONID", unionid);
                            DbCmd.ExecuteNonQuery();

                            if (prompt.Length > 0)
                            {
                                str = "活动取消关注失败";
                                dbTran.Rollback();
                            }
                            else
                            {
                                str = "活动取消关注成功";
                                dbTran.Commit();
                            }
                        }
                        catch (Exception ex)
                        {
                            dbTran.Rollback();
                            prompt = "微信服务处理出错";
                            if (ex is MyDbException)
                            {
                                AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                                AppInterfaceData.info = prompt;
                                PrintString = prompt + " " + ex.Message;
                            }
                            else
                            {
                                AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                                AppInterfaceData.info = prompt;
                                PrintString = prompt + " " + ex.Message + " " + DbCmd.CommandText;
                            }
                            CrmPubUtils.WriteErrorLog("WeChatSubscribeReservation:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + PrintString + "\r\n");
                            return;
                        }
                    }
                }
                else
                {
                    // Any action other than the two exact strings sets the invalid prompt. Because
                    // prompt is non-empty, the response is marked failed again at the end.
                    prompt = "操作类型无效!";
                    AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                    AppInterfaceData.info = prompt;
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers failures before a transaction opens. It logs the full
                // exception text and adds the command text for non-database exceptions.
                prompt = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    PrintString = prompt + " \r\n" + ex.ToString();
                }
                else
                {
                    PrintString = prompt + " \r\n" + ex.ToString() + " \r\n" + DbCmd.CommandText;
                }
                AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                AppInterfaceData.info = prompt;
                CrmPubUtils.WriteErrorLog("WeChatSubscribeReservation:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + PrintString + "\r\n");
                return;
            }
            finally
            {
                dbConn.Close();
            }
            // str is set only on the commit paths, so a call that ends with an empty prompt always
            // returns one of the two success messages.
            if (prompt.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)Crm.Lib.CrmEnumsLib.AppApiStatusEnum.Faild;
                AppInterfaceData.info = prompt;
            }
            else
            {
                AppInterfaceData.data = str;
                return;
            }
        }
    }
}
