/*
 * Lists, adds and cancels a WeChat user's gift favourites stored in WX_LP_LOVE, keyed by UNIONID
 * and LPID; STATUS is written as 1 when a favourite is confirmed and 0 when it is cancelled.
 * WeChatGetGiftLove joins the user's STATUS=1 rows with HYK_JFFHLPXX. It picks each gift's bill id
 * from either a current WX_JFFLLPDYD record or the row's own DYDJLBH, then counts active
 * favourites per gift across all users. WeChatSubmitGiftLove first checks the member through
 * PromProc.FindVipBaseInformation. It then inserts or updates the row inside a transaction. Both
 * methods report errors as apiStatus 1 with a fixed message, log them, and close the connection in
 * a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using EVVONEX.Pub;
using BravaLia.Pub;
using static BravaLia.Crm.AppServer.CrmAppServerPlatform;
using System.Linq;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 提交礼品收藏
    /// </summary>
    public class WeChatGiftLove
    {
        /// <summary>
        /// LPID of the gift being favourited or cancelled. It is appended as an integer into every
        /// statement.
        /// </summary>
        public int giftId { get; set; }

        /// <summary>
        /// Only "confirm" and "cancel" trigger database work. Any other value, including the
        /// default empty string, passes the member check, runs no statement, and returns success
        /// with an empty string as data.
        /// </summary>
        public string action { get; set; }

        /// <summary>
        /// Written to DYDJLBH on insert and on reactivation. The constructor leaves it at the int
        /// default of 0.
        /// </summary>
        public int billId { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatGiftLove()
        {
            giftId = 0;
            action = string.Empty;
        }
    }
    /// <summary>
    /// 礼品详细信息
    /// </summary>
    public class WeChatGiftDetail
    {
        /// <summary>
        /// One entry of the favourites list built by WeChatGetGiftLove, filled from the joined
        /// columns of WX_LP_LOVE and HYK_JFFHLPXX.
        /// </summary>
        public int giftId { get; set; }

        public string giftName { get; set; }

        public string giftCode { get; set; }

        public double giftMoney { get; set; }

        public double giftCent { get; set; }

        /// <summary>
        /// Holds IMG after it has been passed through CrmPubUtils.ImageMakeBuildWildeUrl, not the
        /// raw column value.
        /// </summary>
        public string image { get; set; }


        public string giftBrief { get; set; }


        /// <summary>
        /// Number of STATUS=1 rows in WX_LP_LOVE for this gift across all UNIONIDs, filled by a
        /// separate grouped query after the list is built.
        /// </summary>
        public int collectionCount { get; set; }

        /// <summary>
        /// Read from DHJF; giftCent comes from LPJF.
        /// </summary>
        public double exchangeCent { get; set; }

        /// <summary>
        /// Read from BJ_NORMAL. The value 1 makes billId take the shared record number instead of
        /// the row's DYDJLBH.
        /// </summary>
        public int giftNormal { get; set; }

        /// <summary>
        /// Either the current WX_JFFLLPDYD JLBH or the favourite's own DYDJLBH, depending on
        /// giftNormal.
        /// </summary>
        public int billId { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatGiftDetail()
        {
            giftId = 0;
            giftName = string.Empty;
            giftCode = string.Empty;
            giftMoney = 0;
            giftCent = 0;
            image = string.Empty;
            giftBrief = string.Empty;
            collectionCount = 0;
            exchangeCent = 0;
            giftNormal = 0;
            billId = 0;
        }
    }
    /// <summary>
    /// Its constructor sets nothing, so wxzy starts as null and billid as 0.
    /// </summary>
    public class WeChatSubGiftlove
    {
        public string wxzy { get; set; }
        public int billid { get; set; }

        public WeChatSubGiftlove()
        {
        }
    }

   

    /// <summary>
    /// 礼品收藏处理过程
    /// </summary>
    public class WeChatGiftLoveProc
    {
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            // Doubles every single quote so the value can sit inside a '...' SQL literal; for
            // example, O'Neil becomes O''Neil. Null is returned as null, and string concatenation
            // then inserts it as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        #region 获取礼品收藏列表 WeChatGetGiftLove
        /// <summary>
        /// 获取礼品收藏列表 WeChatGetGiftLove
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetGiftLove(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            //定义操作结果变量
            string rtninfo = string.Empty;
            string ErrorInfo = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            // Set first so that error replies also carry a timestamp.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);

            // Stays empty when the user has no active favourites, and is then returned as a
            // successful empty list.
            List<WeChatGiftDetail> theData = new List<WeChatGiftDetail>();

            //定义总记录

            int totalCounts = 0;
            string unionid = string.Empty;
            //尝试打开数据库
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbcmd = conn.CreateCommand();
            DbDataReader myreader = null;

            //定义SQL语句拼接变量
            StringBuilder myBuilder = new StringBuilder();
            try
            {
                try
                {

                    // A connection failure is handled separately and returns before any query
                    // runs.
                    conn.Open();
                }
                catch (Exception ex)
                {
                    rtninfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = rtninfo;
                        ErrorInfo = rtninfo + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = rtninfo;
                        ErrorInfo = rtninfo + " " + ex.Message + " " + dbcmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetGiftLove:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + ErrorInfo + "\r\n");
                    return;
                }

                try
                {
                    //获取去条件数据
                    unionid = EscapeSqlString(AppHtml5InterfaceData.unionid);
                    // The date window below is checked against the database server's date, not the
                    // web server's clock.
                    DateTime dbServerTime = DbUtils.GetDbServerTime(dbcmd);
                    int jlbhEdit = 0;
                    myBuilder.Length = 0;
                    // Finds a WX_JFFLLPDYD record with STATUS=2 whose KSRQ to JSRQ range contains
                    // today's date. Only the first row is used, and jlbhEdit stays 0 when there is
                    // none.
                    myBuilder.Append(" select JLBH from WX_JFFLLPDYD where STATUS=2 ");
                    myBuilder.Append(" and KSRQ<=");
                    // Both placeholders use the parameter name RQ, and a single RQ value is added
                    // for them below.
                    DbUtils.SpellSqlParameter(conn, myBuilder, "", "RQ", "");
                    myBuilder.Append(" and JSRQ>=");
                    DbUtils.SpellSqlParameter(conn, myBuilder, "", "RQ", "");
                    dbcmd.CommandText = myBuilder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbcmd.CommandText + "\r\n");
                    // The parameter is added after CommandText is set and logged, and before
                    // ExecuteReader.
                    DbUtils.AddDatetimeInputParameterAndValue(dbcmd, "RQ", dbServerTime.Date);

                    myreader = dbcmd.ExecuteReader();
                    if (myreader.Read())
                    {
                        jlbhEdit = DbUtils.GetInt(myreader, 0);
                    }
                    myreader.Close();
                    // Cleared so the RQ parameter is not carried into the next statement on the
                    // same command.
                    dbcmd.Parameters.Clear();

                    myBuilder.Length = 0;
                    myBuilder.Append(" select B.LPID,B.LPDM,B.LPMC,B.LPDJ,B.LPJF,B.IMG,B.DHJF,B.BJ_NORMAL,A.DYDJLBH");
                    myBuilder.Append(" from WX_LP_LOVE A,HYK_JFFHLPXX B");
                    myBuilder.Append(" where A.LPID=B.LPID and A.STATUS=1");
                    // The escaped unionid is embedded as a quoted literal. Only STATUS=1 rows of
                    // this user are listed.
                    myBuilder.Append(" and A.UNIONID='" + unionid + "'");

                    // Most recently favourited gifts come first, because DJSJ is refreshed on each
                    // confirm.
                    myBuilder.Append(" ORDER  BY A.DJSJ DESC ");
                    dbcmd.CommandText = myBuilder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbcmd.CommandText + "\r\n");
                    myreader = dbcmd.ExecuteReader();

                    while (myreader.Read())
                    {
                        WeChatGiftDetail theDataItem = new WeChatGiftDetail();
                        theDataItem.giftId = DbUtils.GetInt(myreader, 0);
                        theDataItem.giftCode = DbUtils.GetString(myreader, 1, Config.DbCharSetIsNotChinese, 20);
                        theDataItem.giftName = DbUtils.GetString(myreader, 2, Config.DbCharSetIsNotChinese, 200);
                        theDataItem.giftMoney = DbUtils.GetDouble(myreader, 3);
                        theDataItem.giftCent = DbUtils.GetDouble(myreader, 4);
                        theDataItem.image = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(myreader, 5, Config.DbCharSetIsNotChinese, 200));
                        theDataItem.exchangeCent = DbUtils.GetDouble(myreader, 6);
                        theDataItem.giftNormal = DbUtils.GetInt(myreader, 7);
                        // For example, if jlbhEdit is 57, every gift with BJ_NORMAL=1 gets billId
                        // 57, while any other gift keeps the DYDJLBH stored in its own favourite
                        // row.
                        if (theDataItem.giftNormal == 1)
                        {
                            theDataItem.billId = jlbhEdit;
                        }
                        else
                        {
                            theDataItem.billId = DbUtils.GetInt(myreader, 8);
                        }
                        theData.Add(theDataItem);
                    }

                    myreader.Close();
                    dbcmd.Parameters.Clear();

                    // Skips the count query for an empty list, which would otherwise produce "IN
                    // ()" with nothing inside.
                    if (theData != null && theData.Count > 0)
                    {
                        int tempGiftId = 0;
                        WeChatGiftDetail theDataItem;
                        myBuilder.Length = 0;
                        // Gift ids from the list are joined into the IN clause; for example, gifts
                        // 3 and 8 give "LPID IN (3,8)". Counting ignores UNIONID, so every user's
                        // active favourites are included.
                        myBuilder.Append(" select LPID,count(1) from WX_LP_LOVE where STATUS=1 and LPID IN (").Append(string.Join(",", theData.Select(o => o.giftId))).Append(") ");
                        myBuilder.Append(" GROUP BY LPID ");
                        dbcmd.CommandText = myBuilder.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbcmd.CommandText + "\r\n");
                        myreader = dbcmd.ExecuteReader();
                        while (myreader.Read())
                        {
                            tempGiftId = DbUtils.GetInt(myreader, 0);
                            // Each LPID returned comes from the list's own ids, so First finds a
                            // match. If the same gift appears twice in the list, only the first
                            // entry receives the count.
                            theDataItem = theData.First(o => o.giftId == tempGiftId);
                            theDataItem.collectionCount = DbUtils.GetInt(myreader, 1);
                        }
                        myreader.Close();
                        dbcmd.Parameters.Clear();
                    }


                }

                catch (Exception ex)
                {
                    rtninfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = rtninfo;
                        ErrorInfo = rtninfo + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = rtninfo;
                        ErrorInfo = rtninfo + " " + ex.Message + " " + dbcmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetGiftLove:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + ErrorInfo + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            if (rtninfo.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = rtninfo;
            }
            else AppInterfaceData.data = (List<WeChatGiftDetail>)theData;
        }
        #endregion

        #region 提交礼品收藏 WeChatSubmitGiftLove
        /// <summary>
        /// 提交礼品收藏 WeChatSubmitGiftLove
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatSubmitGiftLove(out CrmAppInterface AppInterfaceData, WeChatGiftLove condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            //定义操作结果变量
            string rtninfo = string.Empty;
            string ErrorInfo = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            // This timestamp belongs to an object that FindVipBaseInformation replaces below,
            // since that call assigns AppInterfaceData as an out parameter.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);

            // Stays 0 and is written into HYK's HYID column on insert.
            int iv_CNND = 0;
            string unionid = string.Empty;
            // Becomes the reply data on success. It stays empty when action matches neither
            // branch.
            string resultMessage = string.Empty;




            //尝试打开数据库
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbcmd = conn.CreateCommand();
            DbDataReader myreader = null;

            //定义SQL语句拼接变量
            StringBuilder myBuilder = new StringBuilder();
            try
            {
                try
                {

                    conn.Open();
                }
                catch (Exception ex)
                {
                    rtninfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = rtninfo;
                        ErrorInfo = rtninfo + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = rtninfo;
                        ErrorInfo = rtninfo + " " + ex.Message + " " + dbcmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitGiftLove:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + ErrorInfo + "\r\n");
                    return;
                }

                try
                {
                    //获取去条件数据

                    int ii_LPID = condition.giftId;

                    WeChatMemberCardInfo memberCard = null;
                    // Replaces AppInterfaceData with the object this call builds. A nonzero
                    // apiStatus returns that object as it is, before any favourite lookup or
                    // write.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out memberCard, AppHtml5InterfaceData, dbcmd);
                    if (AppInterfaceData.apiStatus > 0) return;
                    unionid = EscapeSqlString(AppHtml5InterfaceData.unionid);
                    // The database server time stamps DJSJ on confirm and QXSJ on cancel.
                    DateTime dt = DbUtils.GetDbServerTime(dbcmd);
                    int ii_count = 0;
                    int ii_status = 0;
                    if (condition.action == "confirm")
                    {
                        myBuilder.Length = 0;
                        // ii_count becomes 1 if any row exists for this user and gift, and
                        // ii_status takes the STATUS of the first row read.
                        myBuilder.Append(" select STATUS from WX_LP_LOVE where  LPID=").Append(ii_LPID).Append(" and UNIONID='").Append(unionid).Append("'");
                        dbcmd.CommandText = myBuilder.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbcmd.CommandText + "\r\n");
                        myreader = dbcmd.ExecuteReader();
                        if (myreader.Read())
                        {
                            ii_count = 1;
                            ii_status = DbUtils.GetInt(myreader, 0);
                        }
                        myreader.Close();

                        if (ii_count > 0)
                        {
                            // An already active favourite is rejected before a transaction is
                            // opened.
                            if (ii_status == 1)
                            {
                                rtninfo = "此礼品您已经收藏过";
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = rtninfo;
                                return;
                            }
                        }

                        if (rtninfo.Length == 0)
                        {
                            //开启数据库事务
                            DbTransaction dbTransaction = conn.BeginTransaction();
                            try
                            {
                                // The command is attached to the transaction before executing, as
                                // ADO.NET providers expect once a transaction is open on the
                                // connection.
                                dbcmd.Transaction = dbTransaction;
                                // Clears any parameters left over from earlier use of the command
                                // before DJSJ is added.
                                dbcmd.Parameters.Clear();
                                myBuilder.Length = 0;
                                if (ii_count == 0)
                                {
                                    // For example, union id abc, gift 12 and billId 5 give
                                    // values('abc',12,<DJSJ>,0,1,5): HYID takes iv_CNND and STATUS
                                    // is 1.
                                    myBuilder.Append("insert into WX_LP_LOVE(UNIONID,LPID,DJSJ,HYID,STATUS,DYDJLBH)");
                                    myBuilder.Append("values(");
                                    myBuilder.Append("'").Append(unionid).Append("'");
                                    myBuilder.Append(",").Append(ii_LPID);
                                    DbUtils.SpellSqlParameter(conn, myBuilder, ",", "DJSJ", "");
                                    myBuilder.Append(",").Append(iv_CNND);
                                    //会员id为0
                                    myBuilder.Append(",1");
                                    myBuilder.Append(",").Append(condition.billId);
                                    myBuilder.Append(")");
                                    dbcmd.CommandText = myBuilder.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbcmd.CommandText + "\r\n");
                                    DbUtils.AddDatetimeInputParameterAndValue(dbcmd, "DJSJ", dt);
                                    dbcmd.ExecuteNonQuery();
                                }
                                else if (ii_count > 0)
                                {
                                    // Reactivates a cancelled row, refreshing DJSJ and DYDJLBH. A
                                    // stored STATUS other than 0 or 1 writes nothing here but
                                    // still commits and reports success.
                                    if (ii_status == 0)
                                    {
                                        myBuilder.Append("update WX_LP_LOVE set STATUS=1,DJSJ=");
                                        DbUtils.SpellSqlParameter(conn, myBuilder, "", "DJSJ", "");
                                        myBuilder.Append(", DYDJLBH=").Append(condition.billId);
                                        myBuilder.Append(" where UNIONID='").Append(unionid).Append("'");
                                        myBuilder.Append(" and LPID=").Append(ii_LPID);

                                        dbcmd.CommandText = myBuilder.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbcmd.CommandText + "\r\n");
                                        DbUtils.AddDatetimeInputParameterAndValue(dbcmd, "DJSJ", dt);
                                        dbcmd.ExecuteNonQuery();
                                    }
                                }

                                if (rtninfo.Length > 0) dbTransaction.Rollback();
                                else
                                {
                                    resultMessage = "礼品收藏成功";
                                    dbTransaction.Commit();
                                }
                            }
                            catch (Exception ex)
                            {
                                // The transaction is rolled back before the error is recorded, so
                                // a failed insert or update leaves no change.
                                dbTransaction.Rollback();
                                rtninfo = "微信服务处理出错";
                                if (ex is MyDbException)
                                {
                                    AppInterfaceData.apiStatus = 1;
                                    AppInterfaceData.info = rtninfo;
                                    ErrorInfo = rtninfo + " " + ex.Message;
                                }
                                else
                                {
                                    AppInterfaceData.apiStatus = 1;
                                    AppInterfaceData.info = rtninfo;
                                    ErrorInfo = rtninfo + " " + ex.Message + " " + dbcmd.CommandText;
                                }
                                CrmPubUtils.WriteErrorLog("WeChatSubmitGiftLove:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + ErrorInfo + "\r\n");
                                return;
                            }
                        }
                    }
                    else if (condition.action == "cancel")
                    {
                        myBuilder.Length = 0;
                        // The same existence check as confirm, used here to reject cancelling a
                        // missing or already cancelled favourite.
                        myBuilder.Append(" select STATUS from WX_LP_LOVE where  LPID=").Append(ii_LPID).Append(" and UNIONID='").Append(unionid).Append("'");
                        dbcmd.CommandText = myBuilder.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbcmd.CommandText + "\r\n");
                        myreader = dbcmd.ExecuteReader();
                        if (myreader.Read())
                        {
                            ii_count = 1;
                            ii_status = DbUtils.GetInt(myreader, 0);
                        }
                        myreader.Close();

                        // No row for this user and gift means there is nothing to cancel.
                        if (ii_count == 0)
                        {
                            rtninfo = "此礼品您还未收藏";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = rtninfo;
                            return;
                        }
                        if (ii_count > 0)
                        {
                            // A row already at STATUS 0 is rejected with its own message, and no
                            // transaction is opened.
                            if (ii_status == 0)
                            {
                                rtninfo = "此礼品您已取消收藏";
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = rtninfo;
                                return;
                            }
                        }

                        if (rtninfo.Length == 0)
                        {
                            //开启数据库事务
                            DbTransaction dbTransaction = conn.BeginTransaction();
                            try
                            {
                                dbcmd.Transaction = dbTransaction;
                                dbcmd.Parameters.Clear();


                                myBuilder.Length = 0;
                                // Sets STATUS to 0 and records the cancel time in QXSJ. DJSJ and
                                // DYDJLBH keep their values, so a later confirm updates this row
                                // instead of inserting a new one.
                                myBuilder.Append("update WX_LP_LOVE set STATUS=0,QXSJ=");
                                DbUtils.SpellSqlParameter(conn, myBuilder, "", "QXSJ", "");
                                myBuilder.Append(" where UNIONID='").Append(unionid).Append("'");
                                myBuilder.Append(" and LPID=").Append(ii_LPID);

                                dbcmd.CommandText = myBuilder.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbcmd.CommandText + "\r\n");
                                DbUtils.AddDatetimeInputParameterAndValue(dbcmd, "QXSJ", dt);
                                dbcmd.ExecuteNonQuery();
                                if (rtninfo.Length > 0) dbTransaction.Rollback();
                                else
                                {
                                    resultMessage = "礼品取消收藏成功";
                                    dbTransaction.Commit();
                                }
                            }
                            catch (Exception ex)
                            {
                                dbTransaction.Rollback();
                                rtninfo = "微信服务处理出错";
                                if (ex is MyDbException)
                                {
                                    AppInterfaceData.apiStatus = 1;
                                    AppInterfaceData.info = rtninfo;
                                    ErrorInfo = rtninfo + " " + ex.Message;
                                }
                                else
                                {
                                    AppInterfaceData.apiStatus = 1;
                                    AppInterfaceData.info = rtninfo;
                                    ErrorInfo = rtninfo + " " + ex.Message + " " + dbcmd.CommandText;
                                }
                                CrmPubUtils.WriteErrorLog("WeChatSubmitGiftLove:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + ErrorInfo + "\r\n");
                                return;
                            }
                        }
                    }
                }

                catch (Exception ex)
                {
                    rtninfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = rtninfo;
                        ErrorInfo = rtninfo + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = rtninfo;
                        ErrorInfo = rtninfo + " " + ex.Message + " " + dbcmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitGiftLove:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + ErrorInfo + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            if (rtninfo.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = rtninfo;
            }
            else AppInterfaceData.data = resultMessage; ;
        }
        #endregion
    }
}
