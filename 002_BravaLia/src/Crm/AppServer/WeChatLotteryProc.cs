/*
 * Answers lottery-win queries from a WeChat H5 client against the CRMDB connection. Each public
 * method fills an out CrmAppInterface with a timestamp. On any failure it sets apiStatus to 1 with
 * a fixed Chinese message, and otherwise it puts the result rows in data. The methods share one
 * pattern: open the connection, build SQL in a StringBuilder, mark bind points with
 * DbUtils.SpellSqlParameter and supply their values with AddInputParameterAndValue. A single
 * command is reused, so Parameters.Clear() must run between statements, and the connection is
 * closed in finally. SQL text is logged before each execution, and errors are logged together with
 * the H5 unionid.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data.Common;
using EVVONEX.Pub;
using BravaLia.Pub;
using System.Web;
using LitJson;

namespace BravaLia.Crm.AppServer
{
    public class WeChatLotteryProc
    {
        #region 查询中奖记录信息
        /// <summary>
        /// Collects winning lottery numbers (CJZT 1 or 2) for a member, store, number range and
        /// activity, and returns them as a list of WeChatLotteryReturn. It first resolves the card
        /// number to a member id if needed and validates the number range. It then gathers matching
        /// consumption-record ids in groups and runs one detail query per group.
        /// </summary>
        public static void WeChatGetLotteryRecords(out CrmAppInterface AppInterfaceData, WeChatGetLotteryCon submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string sErrMsg = string.Empty, sLogErrMsg = string.Empty;
            // The result object is created before the connection is opened, so every early return
            // still hands back an object with a timestamp.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            List<WeChatLotteryReturn> GetReturn = new List<WeChatLotteryReturn>();
            DbConnection Conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand Cmd = Conn.CreateCommand();
            DbDataReader DReader = null;
            StringBuilder sSql = new StringBuilder();
            try
            {
                // A failure here returns before the second try block, so the finally that closes
                // the connection never runs on this path.
                Conn.Open();
            }
            catch (Exception e)
            {
                sErrMsg = "微信服务处理出错";
                // Database-layer exceptions are logged by message only; any other exception also
                // logs the command text, which is still empty if Open failed.
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrMsg;
                    sLogErrMsg = sErrMsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrMsg;
                    sLogErrMsg = sErrMsg + " " + e.Message + " " + Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetLotteryRecords:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sLogErrMsg + "\r\n");
                return;
            }

            try
            {
                // Taken from the database server rather than the application host. Its date is
                // later bound as RQ to filter on LJJZRQ.
                DateTime dDbTime = DbUtils.GetDbServerTime(Cmd);
                int iVipId = submitData.vipId;
                string sVipNo = submitData.vipNo;
                int iStoreId = 0;
                int iActId = submitData.actId;
                string sBeginNo = string.Empty;
                string sEndNo = string.Empty;

                // A storeId of 0 or below leaves iStoreId at 0, which turns off every store filter
                // further down.
                if (submitData.storeId > 0) { iStoreId = submitData.storeId; }
                if (submitData.beginNo != null && submitData.beginNo.Length > 0)
                {
                    sBeginNo = submitData.beginNo;
                }
                if (submitData.endNo != null && submitData.endNo.Length > 0)
                {
                    sEndNo = submitData.endNo;
                }

                // A vipId of -1 together with a non-empty vipNo means the member id must be looked
                // up from the card number. Any other vipId is used as given, and if it is not
                // positive, no HYID condition is added at all.
                if (iVipId == -1 && sVipNo.Length > 0)
                {
                    sSql.Length = 0;
                    sSql.Append(" select HYID from HYK_HYXX where HYK_NO=");
                    DbUtils.SpellSqlParameter(Conn, sSql, "", "VipNo", "");
                    DbUtils.AddInputParameterAndValue(Cmd, "VipNo", sVipNo);
                    Cmd.CommandText = sSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + Cmd.CommandText + "\r\n");
                    DReader = Cmd.ExecuteReader();
                    // Only the first matching row is used. If no row matches, the method returns
                    // an error and no data.
                    if (DReader.Read())
                    {
                        iVipId = DbUtils.GetInt(DReader, 0);
                    }
                    else
                    {
                        sErrMsg = "该会员卡号不存在！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sErrMsg;
                        return;
                    }
                    DReader.Close();
                    // The command is reused for the next statement, so the VipNo binding must be
                    // removed here.
                    Cmd.Parameters.Clear();
                }

                // The range check runs only when both ends are given. A single bound skips
                // validation but still filters the later queries.
                if (sBeginNo != "" && sEndNo != "")
                {
                    sSql.Length = 0;
                    sSql.Append(" select CJID from CJ_HMXX where 1=1");
                    if (sBeginNo != "")
                    {
                        sSql.Append(" and CJHM>=");
                        DbUtils.SpellSqlParameter(Conn, sSql, "", "BeginNo", "");
                        DbUtils.AddInputParameterAndValue(Cmd, "BeginNo", sBeginNo);
                    }
                    if (sEndNo != "")
                    {
                        sSql.Append(" and CJHM<=");
                        DbUtils.SpellSqlParameter(Conn, sSql, "", "EndNo", "");
                        DbUtils.AddInputParameterAndValue(Cmd, "EndNo", sEndNo);
                    }
                    Cmd.CommandText = sSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + Cmd.CommandText + "\r\n");
                    DReader = Cmd.ExecuteReader();
                    // The range must contain at least one lottery number; otherwise the method
                    // returns an error and no data.
                    if (!(DReader.Read()))
                    {
                        sErrMsg = "您输入的奖号不存在！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sErrMsg;
                        return;
                    }
                    // Only the first row's CJID is compared with actId. For example, with actId 7,
                    // a range whose first row has CJID 9 is rejected even if later rows belong to
                    // 7.
                    int aCJID = DbUtils.GetInt(DReader, 0);
                    if (aCJID != iActId)
                    {
                        sErrMsg = "您输入的奖号与所选活动主题不符，请检查！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sErrMsg;
                        return;
                    }
                    DReader.Close();
                    Cmd.Parameters.Clear();
                }

                // The matching XFJLID values are joined into comma-separated strings, one string
                // per group, so each detail query's IN list stays bounded.
                List<string> sXfjlId = new List<string>();
                string sId = string.Empty;
                int iFzs = 0;
                sSql.Length = 0;
                sSql.Append(" select XFJLID from HYK_XFJL L");
                sSql.Append(" where 1=1 ");
                // The member id is an int and is written into the SQL text directly. The range
                // values, by contrast, are bound as parameters.
                if (iVipId > 0) sSql.Append(" and HYID=").Append(iVipId);
                // A record qualifies only if it has at least one lottery number in state 1 or 2
                // that also meets the store and range limits.
                sSql.Append(" and exists(select 1 from CJ_HMXX where XFJLID=L.XFJLID and CJZT in(1,2)");
                if (iStoreId > 0)
                {
                    sSql.Append(" and MDID=").Append(iStoreId);
                }
                if (sBeginNo != "")
                {
                    sSql.Append(" and CJHM>=");
                    DbUtils.SpellSqlParameter(Conn, sSql, "", "BeginNo1", "");
                    DbUtils.AddInputParameterAndValue(Cmd, "BeginNo1", sBeginNo);
                }
                if (sEndNo != "")
                {
                    sSql.Append(" and CJHM<=");
                    DbUtils.SpellSqlParameter(Conn, sSql, "", "EndNo1", "");
                    DbUtils.AddInputParameterAndValue(Cmd, "EndNo1", sEndNo);
                }
                sSql.Append(")");
                // The same filter is applied to both HYK_XFJL and HYXFJL, and UNION merges the two
                // id sets without duplicates. Each half needs its own parameter names (suffix 1
                // and 2) because both are bound on the same command.
                sSql.Append(" union");
                sSql.Append(" select XFJLID from HYXFJL L");
                sSql.Append(" where 1=1 ");
                if (iVipId > 0) sSql.Append(" and HYID=").Append(iVipId);
                sSql.Append(" and exists(select 1 from CJ_HMXX where XFJLID=L.XFJLID and CJZT in(1,2)");
                if (iStoreId > 0)
                {
                    sSql.Append(" and MDID=").Append(iStoreId);
                }
                if (sBeginNo != "")
                {
                    sSql.Append(" and CJHM>=");
                    DbUtils.SpellSqlParameter(Conn, sSql, "", "BeginNo2", "");
                    DbUtils.AddInputParameterAndValue(Cmd, "BeginNo2", sBeginNo);
                }
                if (sEndNo != "")
                {
                    sSql.Append(" and CJHM<=");
                    DbUtils.SpellSqlParameter(Conn, sSql, "", "EndNo2", "");
                    DbUtils.AddInputParameterAndValue(Cmd, "EndNo2", sEndNo);
                }
                sSql.Append(")");
                Cmd.CommandText = sSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + Cmd.CommandText + "\r\n");
                DReader = Cmd.ExecuteReader();
                while (DReader.Read())
                {
                    if (sId.Length == 0)
                    {
                        sId = DbUtils.GetInt(DReader, 0).ToString();
                    }
                    else
                    {
                        sId = sId + "," + DbUtils.GetInt(DReader, 0).ToString();
                    }
                    // Grouping trace: the counter is checked before it is incremented, so the
                    // first flush happens on the 21st row with 21 ids. After that, each group
                    // holds 20 ids, for example rows 22 to 41.
                    if (iFzs == 20)
                    {
                        sXfjlId.Add(sId);
                        iFzs = 0;
                        sId = string.Empty;
                    }
                    iFzs += 1;
                }
                DReader.Close();
                Cmd.Parameters.Clear();
                // Stores the last partial group. When there are no rows, sXfjlId stays empty, the
                // loop below does not run, and data ends up as an empty list.
                if (iFzs > 0 && sId.Length > 0)
                {
                    sXfjlId.Add(sId);
                }
                //分批执行
                for (int i = 0; i < sXfjlId.Count; i++)
                {
                    // One detail query runs per id group, and the rows from every group are
                    // appended to the same GetReturn list.
                    sSql.Length = 0;
                    // LPID is replaced with -1 when the left join finds no gift. The
                    // null-replacing function name depends on the database type.
                    sSql.Append(" select A.ZJDJ,B.DJMC,A.CJID,C.NAME,A.CJHM,A.CJZT,A.ZJSJ,A.LJSJ,A.MDID,Y.MDMC," + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(Conn)) + "(M.LPID,-1) LPID,X.LPMC");
                    // Comma joins are mixed with an ANSI LEFT JOIN. The join condition binds only
                    // to CJXXDEFITEM M, which keeps rows that have no gift entry.
                    sSql.Append(" from CJ_HMXX A,CJDJDEF B,CJXXDEF C,MDDY Y,CJXXDEFITEM M left join HYK_JFFHLPXX X on M.LPID=X.LPID");
                    sSql.Append(" where A.ZJDJ=B.DJID and A.CJID=C.CJID and A.MDID=Y.MDID and C.CJID=M.CJID");
                    // Matches the item row for the day of the win by truncating ZJSJ to a date:
                    // date() on MySQL and trunc() on other databases.
                    sSql.Append(" and A.ZJDJ=M.DJID and M.RQ=" + (DbUtils.GetDbSystemName(Conn) == "MYSQL" ? "date" : "trunc") + "(A.ZJSJ) and A.CJZT in(1,2)");
                    // Keeps item rows with no LJJZRQ, or with an LJJZRQ on or after the server
                    // date bound as RQ.
                    sSql.Append(" and (M.LJJZRQ is null or M.LJJZRQ>=");
                    DbUtils.SpellSqlParameter(Conn, sSql, "", "RQ", "");
                    // The group string contains only integers produced by GetInt and is inserted
                    // as the IN list.
                    sSql.Append(") and A.XFJLID in (").Append(sXfjlId[i]).Append(")");
                    if (iStoreId > 0)
                    {
                        sSql.Append(" and A.MDID=").Append(iStoreId);
                    }
                    if (sBeginNo != "")
                    {
                        sSql.Append(" and A.CJHM>=");
                        DbUtils.SpellSqlParameter(Conn, sSql, "", "BeginNo", "");
                    }
                    if (sEndNo != "")
                    {
                        sSql.Append(" and A.CJHM<=");
                        DbUtils.SpellSqlParameter(Conn, sSql, "", "EndNo", "");
                    }
                    // An actId of 0 means no activity filter on this query.
                    if (iActId != 0)
                    {
                        sSql.Append(" and C.CJID=").Append(iActId);
                    }
                    // The ordering applies within each group only; the combined list is not
                    // re-sorted across groups.
                    sSql.Append(" order by A.ZJSJ desc");
                    Cmd.CommandText = sSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + Cmd.CommandText + "\r\n");
                    // Parameters are added in the same order in which their placeholders were
                    // appended: RQ, then BeginNo, then EndNo. Parameters were cleared after the
                    // previous group, so they are bound again for each group.
                    DbUtils.AddDatetimeInputParameterAndValue(Cmd, "RQ", dDbTime.Date);
                    if (sBeginNo != "") DbUtils.AddInputParameterAndValue(Cmd, "BeginNo", sBeginNo);
                    if (sEndNo != "") DbUtils.AddInputParameterAndValue(Cmd, "EndNo", sEndNo);
                    DReader = Cmd.ExecuteReader();
                    while (DReader.Read())
                    {
                        WeChatLotteryReturn reItem = new WeChatLotteryReturn();
                        // The item is added to the list first and filled afterwards; because it is
                        // a reference, the filled values still appear in the list.
                        GetReturn.Add(reItem);

                        reItem.prizeId = DbUtils.GetInt(DReader, 0);
                        // String columns are read through the configured database-charset flag
                        // with a 200-character limit.
                        reItem.prizeName = DbUtils.GetString(DReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        reItem.lotteryId = DbUtils.GetInt(DReader, 2);
                        reItem.lotteryName = DbUtils.GetString(DReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        reItem.lotteryNo = DbUtils.GetString(DReader, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        reItem.lotteryStatus = DbUtils.GetInt(DReader, 5);
                        reItem.lotteryDate = FormatUtils.DatetimeToString(DbUtils.GetDateTime(DReader, 6));
                        reItem.recieveDate = FormatUtils.DatetimeToString(DbUtils.GetDateTime(DReader, 7));
                        reItem.storeId = DbUtils.GetInt(DReader, 8);
                        reItem.storeName = DbUtils.GetString(DReader, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);


                        // Holds -1 when the activity item has no linked gift, because of the null
                        // replacement in the SELECT.
                        reItem.giftId = DbUtils.GetInt(DReader, 10);
                        reItem.giftName = DbUtils.GetString(DReader, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    }
                    DReader.Close();
                    Cmd.Parameters.Clear();
                }
            }
            catch (Exception e)
            {
                sErrMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrMsg;
                    sLogErrMsg = sErrMsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrMsg;
                    sLogErrMsg = sErrMsg + " " + e.Message + " " + Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetLotteryRecords:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sLogErrMsg + "\r\n");
                return;
            }
            finally
            {
                // Closes the connection after success, after the early returns and after the
                // catch.
                Conn.Close();
            }
            if (sErrMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sErrMsg;
            }
            // Assigned even when no rows matched, so a successful call returns an empty list
            // rather than null.
            AppInterfaceData.data = GetReturn;
        }
        #endregion

        #region 获取门店下可参与活动
        /// <summary>
        /// Lists the lottery activities whose store list includes the given store, as actId and
        /// actName pairs in CJID order.
        /// </summary>
        public static void WeChatGetActivityByStore(out CrmAppInterface AppInterfaceData, WeChatGetActByStoreCon submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string sErrMsg = string.Empty, sLogErrMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatActsByStore GetReturn = new WeChatActsByStore();

            DbConnection Conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand Cmd = Conn.CreateCommand();
            DbDataReader DReader = null;
            StringBuilder sSql = new StringBuilder();
            try
            {
                Conn.Open();
            }
            catch (Exception e)
            {
                sErrMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrMsg;
                    sLogErrMsg = sErrMsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrMsg;
                    sLogErrMsg = sErrMsg + " " + e.Message + " " + Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetActivityByStore:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sLogErrMsg + "\r\n");
                return;
            }
            try
            {
                int iStoreId = submitData.storeId;
                DateTime dDbTime = DbUtils.GetDbServerTime(Cmd);
                // GetReturn was just created, so this ensures actList exists before rows are
                // added.
                if (GetReturn.actList == null) GetReturn.actList = new List<ActsByStore>();
                // Example with a server time of 15 March: dBeforeTime is 15 February at 00:00 and
                // dNextTime is 16 March at 00:00.
                int iMonth = 1;
                DateTime dBeforeTime = dDbTime.AddMonths(-iMonth).Date;
                DateTime dNextTime = dDbTime.Date.AddDays(1);
                sSql.Length = 0;
                sSql.Append(" select CJID,NAME");
                sSql.Append(" from CJXXDEF");
                // Only activities with DJR set are returned. KSRQ must be no earlier than one
                // month ago, and JSRQ must be no earlier than tomorrow.
                sSql.Append(" where DJR is not null");
                sSql.Append(" and KSRQ>=");
                DbUtils.SpellSqlParameter(Conn, sSql, "", "RQ2", "");
                sSql.Append(" and JSRQ>=");
                DbUtils.SpellSqlParameter(Conn, sSql, "", "RQ1", "");
                // MDXX is a semicolon-separated store list. Wrapping both the list and the id in
                // semicolons forces a whole-item match. For example, store 5 matches ";3;5;15;"
                // but not ";15;".
                if (DbUtils.GetDbSystemName(Conn) == "MYSQL")
                    sSql.Append(" and instr(concat(';',MDXX,';'),'").Append(";" + iStoreId + ";").Append("')>0");
                else
                    sSql.Append(" and instr(';'||MDXX||';','").Append(";" + iStoreId + ";").Append("',1)>0");
                sSql.Append(" order by CJID");
                Cmd.CommandText = sSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + Cmd.CommandText + "\r\n");
                // RQ2 and RQ1 are bound in the order their placeholders appear in the SQL.
                DbUtils.AddDatetimeInputParameterAndValue(Cmd, "RQ2", dBeforeTime.Date);
                DbUtils.AddDatetimeInputParameterAndValue(Cmd, "RQ1", dNextTime.Date);
                DReader = Cmd.ExecuteReader();
                while (DReader.Read())
                {
                    ActsByStore reItem = new ActsByStore();
                    GetReturn.actList.Add(reItem);
                    reItem.actId = DbUtils.GetInt(DReader, 0);
                    reItem.actName = DbUtils.GetString(DReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                }
                DReader.Close();
                Cmd.Parameters.Clear();
            }
            catch (Exception e)
            {
                sErrMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrMsg;
                    sLogErrMsg = sErrMsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrMsg;
                    sLogErrMsg = sErrMsg + " " + e.Message + " " + Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetActivityByStore:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sLogErrMsg + "\r\n");
                return;
            }
            finally
            {
                Conn.Close();
            }
            if (sErrMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sErrMsg;
            }
            AppInterfaceData.data = GetReturn;
        }
        #endregion

        #region 根据RPT查询中奖记录信息
        /// <summary>
        /// Decrypts the rpt token to get one consumption-record id and returns the winning lottery
        /// rows tied to that record, using the same columns and mapping as WeChatGetLotteryRecords.
        /// </summary>
        public static void WeChatCJNObyRPT(out CrmAppInterface AppInterfaceData, WeChatGetCJNObyRPT submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string sErrMsg = string.Empty, sLogErrMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            List<WeChatLotteryReturn> GetReturn = new List<WeChatLotteryReturn>();

            DbConnection Conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand Cmd = Conn.CreateCommand();
            DbDataReader DReader = null;
            StringBuilder sSql = new StringBuilder();
            try
            {
                Conn.Open();
            }
            catch (Exception e)
            {
                sErrMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrMsg;
                    sLogErrMsg = sErrMsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrMsg;
                    sLogErrMsg = sErrMsg + " " + e.Message + " " + Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatCJNObyRPT:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sLogErrMsg + "\r\n");
                return;
            }

            try
            {
                string sRPT = submitData.rpt;
                // DES-decrypts the token with a fixed key.
                string sDesPT = CrmEnCryptUtils.DESDecrypt(sRPT, "KEY_HERE");
                // The record id is the text before the first '&'. For example, "1234&..." gives
                // 1234. If there is no '&', IndexOf returns -1 and Substring throws, so the catch
                // returns the generic error.
                int iIndex = sDesPT.IndexOf("&");
                int iXFJLID = Convert.ToInt32(sDesPT.Substring(0, iIndex));
                DateTime dDbTime = DbUtils.GetDbServerTime(Cmd);
                // Clears any parameters left from the server-time call so that only RQ is bound
                // below.
                Cmd.Parameters.Clear();
                sSql.Length = 0;
                // Both branches build the same SELECT. MySQL uses an ANSI LEFT JOIN with date(),
                // while other databases use Oracle-style (+) outer-join syntax with trunc().
                if (DbUtils.GetDbSystemName(Conn) == "MYSQL")
                {
                    sSql.Append(" select A.ZJDJ,B.DJMC,A.CJID,C.NAME,A.CJHM,A.CJZT,A.ZJSJ,A.LJSJ,A.MDID,Y.MDMC," + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(Conn)) + "(M.LPID,-1) LPID,X.LPMC");
                    sSql.Append(" from CJ_HMXX A,CJDJDEF B,CJXXDEF C,MDDY Y,CJXXDEFITEM M LEFT JOIN HYK_JFFHLPXX X ON M.LPID=X.LPID");
                    sSql.Append(" where A.ZJDJ=B.DJID and A.CJID=C.CJID and A.MDID=Y.MDID and C.CJID=M.CJID");
                    sSql.Append(" and A.ZJDJ=M.DJID and M.RQ=date(A.ZJSJ)  and A.CJZT in(1,2)");
                }
                else
                {
                    sSql.Append(" select A.ZJDJ,B.DJMC,A.CJID,C.NAME,A.CJHM,A.CJZT,A.ZJSJ,A.LJSJ,A.MDID,Y.MDMC," + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(Conn)) + "(M.LPID,-1) LPID,X.LPMC");
                    sSql.Append(" from CJ_HMXX A,CJDJDEF B,CJXXDEF C,MDDY Y,CJXXDEFITEM M,HYK_JFFHLPXX X");
                    sSql.Append(" where A.ZJDJ=B.DJID and A.CJID=C.CJID and A.MDID=Y.MDID and C.CJID=M.CJID");
                    sSql.Append(" and A.ZJDJ=M.DJID and M.RQ=trunc(A.ZJSJ) and M.LPID=X.LPID(+) and A.CJZT in(1,2)");

                }
                sSql.Append(" and (M.LJJZRQ is null or M.LJJZRQ>=");
                DbUtils.SpellSqlParameter(Conn, sSql, "", "RQ", "");
                // The decrypted id is an int and is written into the SQL text directly.
                sSql.Append(") and A.XFJLID =").Append(iXFJLID);
                sSql.Append(" order by A.ZJSJ desc");
                Cmd.CommandText = sSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + Cmd.CommandText + "\r\n");
                // Bound after CommandText is set; RQ is the only placeholder in this statement.
                DbUtils.AddDatetimeInputParameterAndValue(Cmd, "RQ", dDbTime.Date);
                DReader = Cmd.ExecuteReader();
                while (DReader.Read())
                {
                    WeChatLotteryReturn reItem = new WeChatLotteryReturn();
                    GetReturn.Add(reItem);

                    reItem.prizeId = DbUtils.GetInt(DReader, 0);
                    reItem.prizeName = DbUtils.GetString(DReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    reItem.lotteryId = DbUtils.GetInt(DReader, 2);
                    reItem.lotteryName = DbUtils.GetString(DReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    reItem.lotteryNo = DbUtils.GetString(DReader, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    reItem.lotteryStatus = DbUtils.GetInt(DReader, 5);
                    reItem.lotteryDate = FormatUtils.DatetimeToString(DbUtils.GetDateTime(DReader, 6));
                    reItem.recieveDate = FormatUtils.DatetimeToString(DbUtils.GetDateTime(DReader, 7));
                    reItem.storeId = DbUtils.GetInt(DReader, 8);
                    reItem.storeName = DbUtils.GetString(DReader, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);

                    reItem.giftId = DbUtils.GetInt(DReader, 10);
                    reItem.giftName = DbUtils.GetString(DReader, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                }
                DReader.Close();
                Cmd.Parameters.Clear();
            }
            catch (Exception e)
            {
                sErrMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrMsg;
                    sLogErrMsg = sErrMsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrMsg;
                    sLogErrMsg = sErrMsg + " " + e.Message + " " + Cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatCJNObyRPT:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sLogErrMsg + "\r\n");
                return;
            }
            finally
            {
                Conn.Close();
            }
            if (sErrMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sErrMsg;
            }
            // An empty list is returned when the record has no winning rows in state 1 or 2.
            AppInterfaceData.data = GetReturn;
        }
        #endregion
    }
}
