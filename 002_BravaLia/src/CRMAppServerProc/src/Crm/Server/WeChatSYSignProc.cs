/*
 * Serves a guest sign-in flow against the CRMDB database through four static handlers on
 * WeChatSYSignProc: look up one guest by name prefix and phone, mark a guest as signed in,
 * register a new guest already signed in, and let staff search guests by name or phone. Each
 * handler opens its own connection, reuses one DbCommand and one StringBuilder for its statements,
 * clears parameters and SQL text between them, and closes the connection in a finally block. The
 * table is chosen per request from CompanyId: HYK_GBDAFJ for 0 and HYK_GBDA otherwise, so a gbid
 * only identifies a guest together with the same CompanyId. Replies go out through the
 * CrmAppInterface out parameter, with apiStatus 1 and a message on every failure and data set only
 * when a handler runs to its end. Every handler except WeChatAddCustomer refuses to proceed before
 * the moment held in signdate.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Web;
using EVVONEX.Pub;
using BravaLia.Crm.AppServer;
using BravaLia.Pub;

namespace CRMAppServerProc.src.Crm.Server
{
    /// <summary>
    /// Wraps the list returned by WeChatSearchcheckGuestItem, which adds one entry per matching row
    /// and sends a failure reply instead of an empty list.
    /// </summary>
    public class SearchCustomerInfoItem
    {
        public List<SearchCustomerInfo> CustomerInfoItem { get; set; }
    }

    /// <summary>
    /// One guest row sent back to the client; WeChatcheckGuest fills it from a single row and
    /// WeChatSearchcheckGuestItem from each of its matching rows.
    /// </summary>
    public class SearchCustomerInfo
    {
        /// <summary>
        /// Holds gbid, the row key that the status, update and room queries filter on.
        /// </summary>
        public int Cust_Id { get; set; }
        public string Cust_Name { get; set; }
        public string Cust_Phone { get; set; }
        public string Cust_Company { get; set; }
        public string Cust_Idcard { get; set; }
        public string Cust_RoomId { get; set; }
        /// <summary>
        /// Sign-in state. WeChatcheckGuest sets 1 when the stored status is above 0 and otherwise
        /// leaves the default 0, while the search handler copies the raw status value.
        /// </summary>
        public int Cust_Note { get; set; }
        /// <summary>
        /// Copied from the bt column, the same column WeChatSubmitGuestSign overwrites from
        /// SignInfo.BJ_BT.
        /// </summary>
        public int BJ_BT { get; set; }
    }

    /// <summary>
    /// Input for WeChatcheckGuest: CustName is matched as a name prefix, CustPhone exactly, and
    /// CompanyId picks the table.
    /// </summary>
    public class SeachCustomerParam
    {
        public string CustName { get; set; }
        public string CustPhone { get; set; }
        public int CompanyId { get; set; }
    }

    /// <summary>
    /// Input for WeChatSubmitGuestSign: Cust_Id selects the row, BJ_BT is written to bt,
    /// Cust_Idcard to sfzbh, and CompanyId picks the table.
    /// </summary>
    public class SignInfo
    {
        public int BJ_BT { get; set; }
        public int Cust_Id { get; set; }
        public string Cust_Idcard { get; set; }
        public int CompanyId { get; set; }
    }

    /// <summary>
    /// Result of a sign-in or a registration. Cust_Note is 1 when the final status update touched
    /// exactly one row and 2 otherwise, and Cust_RoomId is filled only in the first case.
    /// </summary>
    public class SignReturn
    {
        public int Cust_Id { get; set; }
        public int Cust_Note { get; set; }
        public string Cust_RoomId { get; set; }
        /// <summary>
        /// Other guests in the signer's room, filled by WeChatSubmitGuestSign; WeChatAddCustomer
        /// does not set it.
        /// </summary>
        public List<TZRINFO> Cust_List { get; set; }
    }

    /// <summary>
    /// Room-mate summary built from the SJHM, GSMC and GBNAME columns.
    /// </summary>
    public class TZRINFO
    {
        public string Phone { get; set; }
        public string Name { get; set; }
        public string CompanyName { get; set; }
    }

    /// <summary>
    /// Input for WeChatAddCustomer. When bj_bt is 1 the sfzbh column is included and CustIdcard
    /// stored; for any other value the id card is not written.
    /// </summary>
    public class AddCustomerInfo
    {
        public string CustName { get; set; }
        public string CustPhone { get; set; }
        /// <summary>
        /// Stored as bt, and also decides whether the sfzbh column appears in the insert.
        /// </summary>
        public int bj_bt { get; set; }
        public string sex { get; set; }
        public string CustIdcard { get; set; }
        public string CustRoom { get; set; }
        public int CompanyId { get; set; }
        public string CompanyName { get; set; }
    }

    /// <summary>
    /// Input for WeChatSearchcheckGuestItem: Seach_Type 1 searches gbname by prefix, any other
    /// value compares sjhm exactly with Seach_Value.
    /// </summary>
    public class WorkSeachCustInfo
    {
        public int Seach_Type { get; set; }
        public string Seach_Value { get; set; }
        public int CompanyId { get; set; }
    }

    /// <summary>
    /// Holds the static request handlers; no state is kept between calls apart from signdate, which
    /// the handlers only read.
    /// </summary>
    public class WeChatSYSignProc
    {
        /// <summary>
        /// Earliest moment sign-in is accepted. It is parsed with Convert.ToDateTime on every
        /// check, so the text must stay parseable under the current culture. WeChatcheckGuest and
        /// WeChatSubmitGuestSign compare it with the database server clock,
        /// WeChatSearchcheckGuestItem with this host's clock.
        /// </summary>
        private static string signdate = "2020-09-04 00:00:00";

        /// <summary>
        /// Adds a named string parameter to cmd, turning null into an empty string: a SignInfo with
        /// Cust_Idcard null writes '' into sfzbh, not a database null. The name has to match the
        /// one written into the SQL text by SpellSqlParameter.
        /// </summary>
        private static void AddStringParameter(DbCommand cmd, string name, string value)
        {
            DbParameter parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = System.Data.DbType.String;
            parameter.Value = value ?? string.Empty;
            cmd.Parameters.Add(parameter);
        }

        /// <summary>
        /// Looks up one guest by name prefix and exact phone and reports whether that guest has
        /// signed in. Steps run in this order: open, read server time, find the row, stop if none
        /// is found, stop if before signdate, then read status for the found gbid. Only the first
        /// row the lookup returns is used, so two guests with the same phone and a matching name
        /// prefix yield whichever row the database returns first.
        /// </summary>
        public static void WeChatcheckGuest(out CrmAppInterface AppInterfaceData, SeachCustomerParam submitData, BravaLia.Crm.AppServer.AppHtml5Interface AppHtml5InterfaceData)
        {
            string nAlertStr = String.Empty;
            AppInterfaceData = new CrmAppInterface();
            // The reply timestamp comes from this host's clock, separate from the server time used
            // for the sign-in check.
            AppInterfaceData.timestamp = BravaLia.Crm.AppServer.CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            SearchCustomerInfo searchDut = new SearchCustomerInfo();
            // Each call gets its own connection from DbConnManager under the CRMDB name.
            DbConnection MyConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand MyCmd = MyConn.CreateCommand();
            DbDataReader MyReader = null;
            StringBuilder sql = new StringBuilder();
            string exLog = String.Empty;
            try
            {
                // A failed open returns at once with apiStatus 1, and the outer finally still runs
                // and closes the connection.
                try { MyConn.Open(); }
                catch (Exception ex)
                {
                    nAlertStr = "微信处理出错";
                    // Database exceptions are logged with their message only; any other exception
                    // also logs CommandText, the last SQL assigned to the command, if any.
                    if (ex is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        exLog = nAlertStr + " " +
                                    ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        exLog = nAlertStr + " " +
                                    ex.Message + " " +
                                    MyCmd.CommandText;
                    }
                    // The error log entry carries CompanyId and the host time of the failure.
                    CrmPubUtils.WriteErrorLog("WeChatOpenCard:unionid=" + submitData.CompanyId + ",time=" +
                                              DateTime.Now.ToLongTimeString() + "\r\n" +
                                              exLog + "\r\n");
                    return;
                }
                try
                {
                    int nNote = -1;
                    bool found = false;
                    // Server time is read before the lookup, so the signdate check uses the
                    // database clock rather than this host's.
                    DateTime currentTime= DbUtils.GetDbServerTime(MyCmd);
                    // The same command and builder serve every statement, so parameters and SQL
                    // text are cleared before each one.
                    MyCmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append("select gbid,gsmc,gbname,roomno,bt,sjhm,sfzbh from  ");
                    // CompanyId 0 reads HYK_GBDAFJ, and any other value, such as 7 or -1, reads
                    // HYK_GBDA. The status query repeats this choice, so it hits the same table as
                    // the lookup.
                    if (submitData.CompanyId == 0)
                    {
                        sql.Append("  HYK_GBDAFJ ");
                    }
                    else
                    {
                        sql.Append("  HYK_GBDA ");
                    }
                    // The name condition uses LIKE and the phone condition equality, and the
                    // parameter names written here are the ones bound below.
                    sql.Append(" where gbname like ");
                    DbUtils.SpellSqlParameter(MyConn, sql, "", "gbname", "");
                    DbUtils.SpellSqlParameter(MyConn, sql, " and ", "sjhm", "=");
                    MyCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                                                MyCmd.CommandText + "\r\n");
                    // A trailing % makes the name a prefix match: CustName 'Ab' matches 'Ab' and
                    // 'Abc'. A null CustName concatenates to '%', so only the phone then narrows
                    // the search.
                    AddStringParameter(MyCmd, "gbname", submitData.CustName + "%");
                    AddStringParameter(MyCmd, "sjhm", submitData.CustPhone);
                    MyReader = MyCmd.ExecuteReader();
                    // Only the first row is read. Columns are taken by position, so the select
                    // list order must match these indexes, and column 5 is skipped.
                    if (MyReader.Read())
                    {
                        found = true;
                        searchDut.Cust_Id = DbUtils.GetInt(MyReader, 0);
                        searchDut.Cust_Company = DbUtils.GetString(MyReader, 1);
                        searchDut.Cust_Name = DbUtils.GetString(MyReader, 2);
                        searchDut.Cust_RoomId = DbUtils.GetString(MyReader, 3);
                        searchDut.BJ_BT = DbUtils.GetInt(MyReader, 4);
                        searchDut.Cust_Idcard = DbUtils.GetString(MyReader, 6);
                    }
                    // The reader is closed before the next statement because the same connection
                    // runs it.
                    MyReader.Close();
                    // The not-found reply comes before the time check, so an unknown guest gets it
                    // even before sign-in opens.
                    if (!found)
                    {
                        nAlertStr = "未找到您的信息，请联系工作人员";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        return;
                    }

                    // Before the signdate moment the caller is told sign-in has not started, and
                    // no status is read.
                    if (currentTime < Convert.ToDateTime(signdate))
                    {
                        nAlertStr = "还没有到签到时间，请稍后再来";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        return;
                    }
                    MyCmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" select status from ");
                    if (submitData.CompanyId == 0)
                    {
                        sql.Append("  HYK_GBDAFJ ");
                    }
                    else
                    {
                        sql.Append("  HYK_GBDA ");
                    }
                    // gbid is an int from the earlier read and is appended directly as a number.
                    sql.Append(" where gbid=").Append(searchDut.Cust_Id);
                    MyCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                                                MyCmd.CommandText + "\r\n");
                    MyReader = MyCmd.ExecuteReader();
                    // nNote stays -1 when no row comes back.
                    if (MyReader.Read())
                    {
                        nNote = DbUtils.GetInt(MyReader, 0);
                    }
                    MyReader.Close();
                    // Any positive status counts as signed in: status 1 gives Cust_Note 1, while
                    // status 0, a negative value or no row leaves the default 0.
                    if (nNote > 0)
                    {
                        searchDut.Cust_Note = 1;
                    }

                }
                catch (Exception ex)
                {
                    nAlertStr = "微信处理出错";
                    if (ex is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        exLog = nAlertStr + " " +
                                ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        exLog = nAlertStr + " " +
                                ex.Message + " " +
                                MyCmd.CommandText;
                    }
                    // Query failures are logged like open failures; for non-database exceptions
                    // the logged CommandText is the statement that was running.
                    CrmPubUtils.WriteErrorLog("WeChatOpenCard:unionid=" + submitData.CompanyId + ",time=" +
                                              DateTime.Now.ToLongTimeString() + "\r\n" +
                                              exLog + "\r\n");
                    return;
                }
            }
            finally
            {
                // Runs on every exit path, including the early returns inside the try blocks.
                MyConn.Close();
            }
            // data is set only when no early return happened, so failure replies carry apiStatus 1
            // and info but no guest.
            AppInterfaceData.data = searchDut;
        }




        /// <summary>
        /// Marks a guest as signed in and returns the other guests in the same room. The statements
        /// share one transaction: read status and room, stop if status is already 1, update status,
        /// bt, sfzbh and gxsj, list room-mates, then commit. Any exception rolls back, so the
        /// update and the room-mate read commit together or not at all.
        /// </summary>
        public static void WeChatSubmitGuestSign(out CrmAppInterface AppInterfaceData, SignInfo submitData, BravaLia.Crm.AppServer.AppHtml5Interface AppHtml5InterfaceData)
        {
            string nAlertStr = String.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = BravaLia.Crm.AppServer.CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            SignReturn searchDut = new SignReturn();
            DbConnection MyConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand MyCmd = MyConn.CreateCommand();
            DbDataReader MyReader = null;
            StringBuilder sql = new StringBuilder();
            string exLog = String.Empty;
            try
            {
                // An open failure returns before a transaction exists, and the finally block
                // closes the connection.
                try { MyConn.Open(); }
                catch (Exception ex)
                {
                    nAlertStr = "微信处理出错";
                    if (ex is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        exLog = nAlertStr + " " +
                                    ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        exLog = nAlertStr + " " +
                                    ex.Message + " " +
                                    MyCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatOpenCard:unionid=" + submitData.CompanyId + ",time=" +
                                              DateTime.Now.ToLongTimeString() + "\r\n" +
                                              exLog + "\r\n");
                    return;
                }
                // The command is enlisted before its first use, which is why Transaction is
                // assigned ahead of the server-time read.
                DbTransaction tr = MyConn.BeginTransaction();
                try
                {
                    MyCmd.Transaction = tr;
                    DateTime currentTime= DbUtils.GetDbServerTime(MyCmd);
                    int BJ = -1;

                    // The time check runs before any read or write, so a request before signdate
                    // changes nothing.
                    if (currentTime < Convert.ToDateTime(signdate))
                    {
                        nAlertStr = "还没有到签到时间，请稍后再来";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        return;
                    }
                    // roomid stays empty when no row matches Cust_Id.
                    string roomid = string.Empty;
                    MyCmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" select status,roomno from ");
                    if (submitData.CompanyId == 0)
                    {
                        sql.Append("  HYK_GBDAFJ ");
                    }
                    else
                    {
                        sql.Append("  HYK_GBDA ");
                    }
                    sql.Append(" where gbid=").Append(submitData.Cust_Id);
                    MyCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                                                MyCmd.CommandText + "\r\n");
                    MyReader = MyCmd.ExecuteReader();
                    // BJ stays -1 when no row matches, so a missing guest passes the
                    // already-signed check and reaches the update.
                    if (MyReader.Read())
                    {
                        BJ = DbUtils.GetInt(MyReader, 0);
                        roomid = DbUtils.GetString(MyReader, 1);
                    }
                    MyReader.Close();
                    // Only status exactly 1 blocks a second sign-in; other values, for example 0
                    // or 2, go on to the update.
                    if (BJ == 1)
                    {
                        nAlertStr = "您已经签到了";

                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        return;
                    }

                    MyCmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" update ");
                    if (submitData.CompanyId == 0)
                    {
                        sql.Append("  HYK_GBDAFJ ");
                    }
                    else
                    {
                        sql.Append("  HYK_GBDA ");
                    }

                    // status becomes 1 and bt takes the submitted BJ_BT as a number; sfzbh and
                    // gxsj are bound below, gxsj with the server time read earlier.
                    sql.Append(" set status=1,bt=").Append(submitData.BJ_BT);
                    DbUtils.SpellSqlParameter(MyConn, sql, " ,", "sfzbh", "=");
                    DbUtils.SpellSqlParameter(MyConn, sql, ",", "gxsj", "=");
                    sql.Append(" where gbid=").Append(submitData.Cust_Id);
                    MyCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                                                MyCmd.CommandText + "\r\n");
                    AddStringParameter(MyCmd, "sfzbh", submitData.Cust_Idcard);
                    DbUtils.AddDatetimeInputParameterAndValue(MyCmd, "gxsj", currentTime);

                    // One affected row means the guest is now signed in: Cust_Note 1 and the room
                    // returned. Zero rows, as when Cust_Id matched nothing, give Cust_Note 2 with
                    // no room, and the method still runs the room-mate query.
                    if (MyCmd.ExecuteNonQuery() == 1)
                    {
                        searchDut.Cust_Note = 1;
                        searchDut.Cust_Id = submitData.Cust_Id;
                        searchDut.Cust_RoomId = roomid;
                    }
                    else
                    {
                        searchDut.Cust_Note = 2;
                        searchDut.Cust_Id = submitData.Cust_Id;
                        
                    }
                    // The list is created before the query, so a successful reply carries an empty
                    // list when nobody else shares the room.
                    searchDut.Cust_List=new List<TZRINFO>();
                    MyCmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" select SJHM,GSMC,GBNAME from ");
                    if (submitData.CompanyId == 0)
                    {
                        sql.Append("  HYK_GBDAFJ ");
                    }
                    else
                    {
                        sql.Append("  HYK_GBDA ");
                    }
                    // Room-mates are rows with the same roomno, excluding the signer's own gbid.
                    // When roomid is empty, the query looks for rows whose roomno equals the empty
                    // string.
                    DbUtils.SpellSqlParameter(MyConn, sql, " where ", "ROOMNO", "=");
                    sql.Append(" and GBID NOT IN (").Append(submitData.Cust_Id).Append(")");
                    MyCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                                                MyCmd.CommandText + "\r\n");
                    AddStringParameter(MyCmd, "ROOMNO", roomid);
                    MyReader = MyCmd.ExecuteReader();
                    while (MyReader.Read())
                    {
                        TZRINFO tzrinfo=new TZRINFO();
                        tzrinfo.Phone = DbUtils.GetString(MyReader, 0);
                        tzrinfo.CompanyName = DbUtils.GetString(MyReader, 1);
                        tzrinfo.Name = DbUtils.GetString(MyReader, 2);
                        searchDut.Cust_List.Add(tzrinfo);
                    }
                    MyReader.Close();
                    // Commit comes only after the room-mate read, so the update stays pending
                    // until every statement has succeeded.
                    tr.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback undoes the status update when the failure came after it.
                    tr.Rollback();
                    nAlertStr = "微信处理出错";
                    if (ex is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        exLog = nAlertStr + " " +
                                ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        exLog = nAlertStr + " " +
                                ex.Message + " " +
                                MyCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatOpenCard:unionid=" + submitData.CompanyId + ",time=" +
                                              DateTime.Now.ToLongTimeString() + "\r\n" +
                                              exLog + "\r\n");
                    return;
                }
            }
            finally
            {
                MyConn.Close();
            }
            AppInterfaceData.data = searchDut;
        }


        /// <summary>
        /// Registers a new guest and marks the guest as signed in within one transaction. It takes
        /// a new gbid from SeqGenerator, stops when a row with exactly the same name and phone
        /// exists, inserts the row, then runs a separate update setting status 1 and gxsj. Unlike
        /// the other handlers it does not check signdate.
        /// </summary>
        public static void WeChatAddCustomer(out CrmAppInterface AppInterfaceData, AddCustomerInfo submitData, BravaLia.Crm.AppServer.AppHtml5Interface AppHtml5InterfaceData)
        {
            string nAlertStr = String.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = BravaLia.Crm.AppServer.CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            SignReturn searchDut = new SignReturn();
            DbConnection MyConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand MyCmd = MyConn.CreateCommand();
            DbDataReader MyReader = null;
            StringBuilder sql = new StringBuilder();
            string exLog = String.Empty;
            try
            {
                // A failed open returns with apiStatus 1, and the finally block closes the
                // connection.
                try { MyConn.Open(); }
                catch (Exception ex)
                {
                    nAlertStr = "微信处理出错";
                    if (ex is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        exLog = nAlertStr + " " +
                                    ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        exLog = nAlertStr + " " +
                                    ex.Message + " " +
                                    MyCmd.CommandText;
                    }

                    return;
                }
                DbTransaction tr = MyConn.BeginTransaction();
                try
                {
                    MyCmd.Transaction = tr;
                    // The server time stamps both djsj in the insert and gxsj in the following
                    // update, so the two columns get the same value.
                    DateTime currentTime= DbUtils.GetDbServerTime(MyCmd);
                    int guestid = 0;
                    int BJ = 0;
                    // The id is requested from the sequence of the chosen table before the
                    // duplicate check runs.
                    if (submitData.CompanyId == 0)
                    {
                        guestid = SeqGenerator.GetSeq("CRMDB", "HYK_GBDAFJ", 1);
                    }
                    else
                    {
                        guestid = SeqGenerator.GetSeq("CRMDB", "HYK_GBDA", 1);
                    }
                    MyCmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" select gbid from ");
                    if (submitData.CompanyId == 0)
                    {
                        sql.Append(" HYK_GBDAFJ ");
                    }
                    else
                    {
                        sql.Append(" HYK_GBDA ");
                    }
                    // The duplicate check uses exact equality on both name and phone, unlike the
                    // prefix match in WeChatcheckGuest.
                    DbUtils.SpellSqlParameter(MyConn, sql, " where ", "gbname", "=");
                    DbUtils.SpellSqlParameter(MyConn, sql, " and ", "sjhm", "=");
                    MyCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                                                MyCmd.CommandText + "\r\n");
                    AddStringParameter(MyCmd, "gbname", submitData.CustName);
                    AddStringParameter(MyCmd, "sjhm", submitData.CustPhone);
                    MyReader = MyCmd.ExecuteReader();
                    // BJ here receives the gbid of the first match. Any positive id counts as an
                    // existing guest, and no row leaves it at 0.
                    if (MyReader.Read())
                    {
                        BJ = DbUtils.GetInt(MyReader, 0);
                    }
                    MyReader.Close();
                    if (BJ > 0)
                    {
                        nAlertStr = "已有该贵宾信息。请勿重复添加！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        return;
                    }
                        MyCmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" insert into ");
                    if (submitData.CompanyId == 0)
                    {
                        sql.Append("  HYK_GBDAFJ ");
                    }
                    else
                    {
                        sql.Append("  HYK_GBDA ");
                    }
                    sql.Append("(gbid,gbname,sex,sjhm ");
                    // With bj_bt 1 the column list has 11 entries (gbid, gbname, sex, sjhm, sfzbh,
                    // roomno, djr, bt, status, djsj, gsmc); otherwise sfzbh is left out and there
                    // are 10. The values below follow the same order under the same condition.
                    if (submitData.bj_bt == 1)
                    {
                        sql.Append(" ,sfzbh ");
                    }
                    sql.Append(" ,roomno,djr,bt,status,djsj ,gsmc)");
                    // Values follow column order: guestid as a number, then the bound fields, then
                    // literal 3 for djr, bj_bt for bt and 1 for status, then DJSJ and gsmc.
                    sql.Append(" values(").Append(guestid);
                    DbUtils.SpellSqlParameter(MyConn, sql, ",", "gbname", "");
                    DbUtils.SpellSqlParameter(MyConn, sql, ",", "sex", "");
                    DbUtils.SpellSqlParameter(MyConn, sql, ",", "sjhm", "");
                    if (submitData.bj_bt == 1)
                    {
                        DbUtils.SpellSqlParameter(MyConn, sql, ",", "sfzbh", "");
                    }
                    DbUtils.SpellSqlParameter(MyConn, sql, ",", "roomno", "");
                    sql.Append(",").Append("3");
                    sql.Append(",").Append(submitData.bj_bt);
                    sql.Append(",").Append(1);
                    DbUtils.SpellSqlParameter(MyConn, sql, ",", "DJSJ", "");
                    DbUtils.SpellSqlParameter(MyConn, sql, ",", "gsmc", "");
                    sql.Append(")");
                    MyCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                                                MyCmd.CommandText + "\r\n");
                    // Parameters are added after the SQL text under the names written into it, and
                    // sfzbh only when its column was included.
                    AddStringParameter(MyCmd, "gbname", submitData.CustName);
                    AddStringParameter(MyCmd, "sex", submitData.sex);
                    AddStringParameter(MyCmd, "sjhm", submitData.CustPhone);
                    if (submitData.bj_bt == 1)
                    {
                        AddStringParameter(MyCmd, "sfzbh", submitData.CustIdcard);
                    }
                    AddStringParameter(MyCmd, "roomno", submitData.CustRoom);
                    DbUtils.AddDatetimeInputParameterAndValue(MyCmd, "DJSJ", currentTime);
                    AddStringParameter(MyCmd, "gsmc", submitData.CompanyName);
                    // Exactly one inserted row leads to the follow-up update; any other count
                    // rolls back and reports a submit failure.
                    if (MyCmd.ExecuteNonQuery() == 1)
                    {
                        MyCmd.Parameters.Clear();
                        sql.Length = 0;
                        sql.Append(" update ");
                        if (submitData.CompanyId == 0)
                        {
                            sql.Append("  HYK_GBDAFJ ");
                        }
                        else
                        {
                            sql.Append("  HYK_GBDA ");
                        }

                        // The insert already stored status 1; this update sets it again and
                        // records gxsj.
                        sql.Append(" set status=1");
                        DbUtils.SpellSqlParameter(MyConn, sql, ",", "gxsj", "=");
                        sql.Append(" where gbid=").Append(guestid);
                        MyCmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                                                    MyCmd.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(MyCmd, "gxsj",currentTime);
                        // Cust_Note 1 with the room returned when the update hit the new row,
                        // otherwise Cust_Note 2 with only the id.
                        if (MyCmd.ExecuteNonQuery() == 1)
                        {
                            searchDut.Cust_Note = 1;
                            searchDut.Cust_Id = guestid;
                            searchDut.Cust_RoomId = submitData.CustRoom;
                        }
                        else
                        {
                            searchDut.Cust_Note = 2;
                            searchDut.Cust_Id = guestid;
                        }
                       
                    }
                    else
                    {
                        nAlertStr = "提交失败";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        // Rollback runs here explicitly because this return skips the commit
                        // below.
                        tr.Rollback();
                        return;
                    }
                    tr.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback removes the inserted row when the failure came after the insert.
                    tr.Rollback();
                    nAlertStr = "微信处理出错";
                    if (ex is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        exLog = nAlertStr + " " +
                                ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        exLog = nAlertStr + " " +
                                ex.Message + " " +
                                MyCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatOpenCard:unionid=" + submitData.CompanyId + ",time=" +
                                              DateTime.Now.ToLongTimeString() + "\r\n" +
                                              exLog + "\r\n");
                    return;
                }
            }
            finally
            {
                MyConn.Close();
            }
            AppInterfaceData.data = searchDut;
        }


        /// <summary>
        /// Staff-side search that lists every guest whose name starts with the value, or whose
        /// phone equals it, depending on Seach_Type, with each row's raw status. It only reads, so
        /// no transaction is used.
        /// </summary>
        public static void WeChatSearchcheckGuestItem(out CrmAppInterface AppInterfaceData, WorkSeachCustInfo submitData, BravaLia.Crm.AppServer.AppHtml5Interface AppHtml5InterfaceData)
        {
            string nAlertStr = String.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = BravaLia.Crm.AppServer.CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            // Taken from this host's clock before connecting, so the signdate check here does not
            // use the database server time the other handlers use.
            DateTime currentTime = DateTime.Now;
            SearchCustomerInfoItem searchDut = new SearchCustomerInfoItem();
            DbConnection MyConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand MyCmd = MyConn.CreateCommand();
            DbDataReader MyReader = null;
            StringBuilder sql = new StringBuilder();
            string exLog = String.Empty;
            try
            {
                try { MyConn.Open(); }
                catch (Exception ex)
                {
                    nAlertStr = "微信处理出错";
                    if (ex is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        exLog = nAlertStr + " " +
                                    ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        exLog = nAlertStr + " " +
                                    ex.Message + " " +
                                    MyCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatOpenCard:unionid=" + submitData.CompanyId + ",time=" +
                                              DateTime.Now.ToLongTimeString() + "\r\n" +
                                              exLog + "\r\n");
                    return;
                }
                try
                {

                    // The time check comes after a successful open and before any query.
                    if (currentTime < Convert.ToDateTime(signdate))
                    {
                        nAlertStr = "还没有到签到时间，请稍后再来";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        return;
                    }
                    searchDut.CustomerInfoItem = new List<SearchCustomerInfo>();
                    MyCmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append("select gbid,gsmc,gbname,roomno,bt,sjhm,sfzbh,status from  ");
                    if (submitData.CompanyId == 0)
                    {
                        sql.Append("  HYK_GBDAFJ ");
                    }
                    else
                    {
                        sql.Append("  HYK_GBDA ");
                    }
                    sql.Append(" where");
                    // Seach_Type 1 with Seach_Value 'Ab' matches names starting with 'Ab'; any
                    // other type, such as 0 or 2, compares sjhm with the value exactly. Each
                    // branch adds the parameter whose name it writes into the SQL.
                    if (submitData.Seach_Type == 1)
                    {
                        sql.Append("  gbname like ");
                        DbUtils.SpellSqlParameter(MyConn, sql, "", "searchvalue", "");
                        AddStringParameter(MyCmd, "searchvalue", submitData.Seach_Value + "%");
                    }
                    else
                    {
                        DbUtils.SpellSqlParameter(MyConn, sql, "  ", "sjhm", "=");
                        AddStringParameter(MyCmd, "sjhm", submitData.Seach_Value);
                    }
                    MyCmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                                                MyCmd.CommandText + "\r\n");
                    MyReader = MyCmd.ExecuteReader();
                    // Every matching row is collected, and columns are read by position in the
                    // order of the select list.
                    while (MyReader.Read())
                    {
                        SearchCustomerInfo searchCustomerInfo=new SearchCustomerInfo();
                        searchCustomerInfo.Cust_Id = DbUtils.GetInt(MyReader, 0);
                        searchCustomerInfo.Cust_Company = DbUtils.GetString(MyReader, 1);
                        searchCustomerInfo.Cust_Name = DbUtils.GetString(MyReader, 2);
                        searchCustomerInfo.Cust_RoomId = DbUtils.GetString(MyReader, 3);
                        searchCustomerInfo.BJ_BT = DbUtils.GetInt(MyReader, 4);
                        searchCustomerInfo.Cust_Phone = DbUtils.GetString(MyReader, 5);
                        searchCustomerInfo.Cust_Idcard = DbUtils.GetString(MyReader, 6);
                        // Cust_Note carries the raw status column here, not the 0 or 1 mapping of
                        // WeChatcheckGuest.
                        searchCustomerInfo.Cust_Note= DbUtils.GetInt(MyReader, 7);
                        searchDut.CustomerInfoItem.Add(searchCustomerInfo);
                    }
                    MyReader.Close();
                    // An empty result becomes a failure reply rather than an empty list.
                    if (searchDut.CustomerInfoItem.Count == 0)
                    {
                        nAlertStr = "未找到您的信息，请登记";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    nAlertStr = "微信处理出错";
                    if (ex is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        exLog = nAlertStr + " " +
                                ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = nAlertStr;
                        exLog = nAlertStr + " " +
                                ex.Message + " " +
                                MyCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatOpenCard:unionid=" + submitData.CompanyId + ",time=" +
                                              DateTime.Now.ToLongTimeString() + "\r\n" +
                                              exLog + "\r\n");
                    return;
                }
            }
            finally
            {
                MyConn.Close();
            }
            // Reached only on success, so the reply list always has at least one entry.
            AppInterfaceData.data = searchDut;
        }



    }


}
