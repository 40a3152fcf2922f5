/*
 * Serves WeChat-side requests of the CRM app server against its database. It records bill push
 * messages into WXSENDJL, reads a public account's push URL and template settings, and builds
 * template-message JSON from activity template rows. It also hands out queued coupon and template
 * messages and writes their send status back. Every public method creates a fresh CrmAppInterface
 * with a timestamp, opens a connection from DbConnManager, runs its SQL through one reused command
 * and reader, logs the SQL it builds with WriteDataSQLLog, and turns an exception into apiStatus 1
 * with a fixed message and an error-log entry, while a finally block closes the connection on
 * every path, early returns included. The coupon readers and WeChatUpdateCouponSendMessage form a
 * cycle over WX_SENDYHQMSG rows with BJ_TX=0, as WeChatGetCouponSendMessageA and
 * WeChatUpdateSendTemplateMessage do over WX_SENDTEMPLATELMSG rows with STATUS=0.
 */
namespace BravaLia.Crm.AppServer
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Text;
    using EVVONEX.Pub;
    using BravaLia.Pub;

    /// <summary>
    /// Holds only static methods, and each assigns its out CrmAppInterface before touching the
    /// database, so the caller gets an envelope with a timestamp even when the connection cannot be
    /// opened; no fields are shared between calls.
    /// </summary>
    public class WeChatSendMessageProc
    {
        /// <summary>
        /// 微信端提交消费账单获取模版发送消息链接
        /// </summary>
        /// <param name="AppInterfaceData">数据接收对像</param>
        /// <param name="condition">输入参数</param>
        public static void WeChatSubmitSendMessage(out CrmAppInterface AppInterfaceData, SendWeChatSendMassageData condition)
        {
            // errorString carries the message shown to the caller and doubles as the failure flag
            // tested after the finally block; dbErrorString adds the exception text, plus the last
            // CommandText for non-MyDbException errors, and only ever goes to the error log.
            string errorString = string.Empty;
            string dbErrorString = string.Empty;
            // The envelope is created before any database work so that every return path,
            // including a failed Open, hands back an object rather than leaving the out parameter
            // unassigned.
            AppInterfaceData = new CrmAppInterface();
            // The timestamp comes from ConvertDateTimeInt on the app server's own clock, not from
            // the database server time that is read later for the insert.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            // Uses the connection registered as CRMDB_0; the command is created before Open so
            // each catch block can always read its CommandText, which is still empty when Open
            // itself is what failed.
            DbConnection dbConnection = DbConnManager.GetDbConnection("CRMDB_0");
            DbCommand dbCommand = dbConnection.CreateCommand();
            DbDataReader dbReader = null;
            // One builder serves every statement of the call; each statement starts by setting
            // Length to 0 so text from the previous query cannot run on into the next one.
            StringBuilder tmpSQL = new StringBuilder();
            try
            {
                // Open has its own try so a connection failure is reported and the method left at
                // once; the return still runs the outer finally, which closes the connection, and
                // data is left unassigned on this path.
                try
                {
                    dbConnection.Open();
                }
                catch (Exception ex)
                {
                    errorString = "微信服务处理出错";
                    // MyDbException messages are logged on their own; for any other exception the
                    // SQL last placed on the command is appended, which points to the statement
                    // that was running.
                    if ((ex is MyDbException))
                    {
                        dbErrorString = errorString + " " + ex.Message;
                    }
                    else
                    {
                        dbErrorString = errorString + " " + ex.Message + " " + dbCommand.CommandText;
                    }
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errorString;
                    CrmPubUtils.WriteErrorLog("WeChatSubmitSendMessage:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrorString + "\r\n");
                    return;
                }
                // 取服务器当前时间
                DateTime svrDateTime = DbUtils.GetDbServerTime(dbCommand);
                // Set only from the caller's IsSaveMsg text below; it decides whether a WXSENDJL
                // row is written after the lookups.
                bool IsSaveMsg = false;
                //查询消费单单据信息
                if (!condition.isSearch)
                {
                    // When isSearch is false, the five lookups below overwrite the message fields
                    // from the database starting from ServerBillId; when it is true, whatever the
                    // caller put into condition is used unchanged for the insert.
                    int billType = 0;
                    tmpSQL.Length = 0;
                    // The bill row is read back by position 0 to 5, so the order of this select
                    // list must match the GetDateTime, GetDouble and GetInt indexes in the block
                    // below.
                    tmpSQL.Append("select XFSJ,JF,DJLX,HYID,JE,MDID from HYK_XFJL ");
                    // SpellSqlParameter appends the where clause for XFJLID and the value is bound
                    // right after under the same name, so both calls must keep that name in step.
                    DbUtils.SpellSqlParameter(dbConnection, tmpSQL, " where ", "XFJLID", " = ");
                    dbCommand.CommandText = tmpSQL.ToString();
                    // Each statement is written to the SQL log before it runs, so the log shows
                    // the text even when execution then fails.
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                    DbUtils.AddIntInputParameterAndValue(dbCommand, "XFJLID", condition.ServerBillId);
                    dbReader = dbCommand.ExecuteReader();
                    // With no matching bill row the condition keeps the values it arrived with,
                    // and the store and member lookups that follow run with its existing StoreId
                    // and MemberId.
                    if (dbReader.Read())
                    {
                        // Numbers are stored back as strings because the condition carries them as
                        // text; they are parsed again with Convert when the insert is assembled.
                        condition.TimeShopping = FormatUtils.DatetimeToString(DbUtils.GetDateTime(dbReader, 0));
                        condition.Cent = DbUtils.GetDouble(dbReader, 1).ToString();
                        billType = DbUtils.GetInt(dbReader, 2);
                        condition.MemberId = DbUtils.GetInt(dbReader, 3).ToString();
                        condition.Sale = DbUtils.GetDouble(dbReader, 4).ToString();
                        condition.StoreId = DbUtils.GetInt(dbReader, 5).ToString();
                    }
                    // The reader is closed and the parameters cleared before the command is
                    // reused, because a connection with an open reader generally cannot run
                    // another command and a leftover XFJLID parameter would stay attached to the
                    // next query.
                    dbReader.Close();
                    dbCommand.Parameters.Clear();

                    tmpSQL.Length = 0;
                    // Looks up the store name by the MDID just taken from the bill; GetString
                    // reads it with the configured character-set flag and a length argument of 50.
                    tmpSQL.Append("select MDMC from MDDY ");
                    DbUtils.SpellSqlParameter(dbConnection, tmpSQL, " where ", "MDID", " = ");
                    dbCommand.CommandText = tmpSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                    DbUtils.AddIntInputParameterAndValue(dbCommand, "MDID", condition.StoreId);
                    dbReader = dbCommand.ExecuteReader();
                    if (dbReader.Read())
                    {
                        condition.StoreName = DbUtils.GetString(dbReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 50);
                    }
                    dbReader.Close();
                    dbCommand.Parameters.Clear();

                    tmpSQL.Length = 0;
                    // Joins HYKDEF to HYK_HYXX on HYKTYPE and filters on b.HYID; the last
                    // SpellSqlParameter argument names the bound parameter HYID, separate from the
                    // qualified column name b.HYID used in the clause.
                    tmpSQL.Append("select a.HYKNAME from HYKDEF a,HYK_HYXX b where a.HYKTYPE=b.HYKTYPE");
                    DbUtils.SpellSqlParameter(dbConnection, tmpSQL, " and ", "b.HYID", " = ", "HYID");
                    dbCommand.CommandText = tmpSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                    DbUtils.AddIntInputParameterAndValue(dbCommand, "HYID", condition.MemberId);
                    dbReader = dbCommand.ExecuteReader();
                    if (dbReader.Read())
                    {
                        condition.vipType = DbUtils.GetString(dbReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 50);
                    }
                    dbReader.Close();
                    dbCommand.Parameters.Clear();

                    tmpSQL.Length = 0;
                    // WCLJF is rounded to 4 decimal places in SQL before GetDouble reads it, so
                    // for example 12.345678 comes back as 12.3457 and is stored in ValidCent as
                    // that text.
                    tmpSQL.Append("select round(WCLJF,4) from HYK_JFZH ");
                    DbUtils.SpellSqlParameter(dbConnection, tmpSQL, " where ", "HYID", " = ");
                    dbCommand.CommandText = tmpSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                    DbUtils.AddIntInputParameterAndValue(dbCommand, "HYID", condition.MemberId);
                    dbReader = dbCommand.ExecuteReader();
                    if (dbReader.Read())
                    {
                        condition.ValidCent = DbUtils.GetDouble(dbReader, 0).ToString();
                    }
                    dbReader.Close();
                    dbCommand.Parameters.Clear();

                    tmpSQL.Length = 0;
                    tmpSQL.Append("select YE from HYK_JEZH ");
                    DbUtils.SpellSqlParameter(dbConnection, tmpSQL, " where ", "HYID", " = ");
                    dbCommand.CommandText = tmpSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                    DbUtils.AddIntInputParameterAndValue(dbCommand, "HYID", condition.MemberId);
                    dbReader = dbCommand.ExecuteReader();
                    if (dbReader.Read())
                    {
                        condition.Balance = DbUtils.GetDouble(dbReader, 0).ToString();
                    }
                    dbReader.Close();
                    dbCommand.Parameters.Clear();
                } // if (!condition.isSearch)
                // Only the exact strings Y or y enable saving; anything else, such as Yes or an
                // empty string, leaves IsSaveMsg false and the method just returns the filled
                // condition. A null IsSaveMsg throws here and ends in the outer catch.
                if (condition.IsSaveMsg.Equals("Y") || condition.IsSaveMsg.Equals("y"))
                {
                    IsSaveMsg = true;
                }
                if (IsSaveMsg)
                {
                    tmpSQL.Length = 0;
                    // publicId is converted with Convert.ToInt32 and written as a numeric literal,
                    // so text that is not a number throws FormatException and lands in the outer
                    // catch before any transaction is opened.
                    tmpSQL.Append(" select UNIONID from WX_UNION where PUBLICID=").Append(Convert.ToInt32(condition.publicId));
                    // OpenId goes in as a quoted literal after SqlText doubles its single quotes;
                    // this lookup runs before the transaction, and when no row is found unionId
                    // keeps its incoming value.
                    tmpSQL.Append(" and OPENID='").Append(SqlText(condition.OpenId)).Append("'");
                    dbCommand.CommandText = tmpSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                    dbReader = dbCommand.ExecuteReader();
                    if (dbReader.Read())
                    {
                        condition.unionId = DbUtils.GetString(dbReader, 0);
                    }
                    dbReader.Close();
                    dbCommand.Parameters.Clear();
                    // The insert runs inside its own transaction, and the command is attached to
                    // it first, since ADO.NET providers generally refuse to run a command on a
                    // connection with a pending transaction unless the command carries it.
                    DbTransaction dbTransaction = dbConnection.BeginTransaction();
                    try
                    {
                        dbCommand.Transaction = dbTransaction;
                        tmpSQL.Length = 0;
                        if (DbUtils.GetDbSystemName(dbConnection) != "SYBASE")
                        {
                            tmpSQL.Append("insert into WXSENDJL(OPENID,UNIONID,PUBLICID,HYID,HYK_NO,XFSJ,MDID,MDMC,XFJLID,JE,YE,JF,WCLJF,TSSJ)");
                            tmpSQL.Append(" values(");
                        }
                        else
                        {
                            tmpSQL.Append("insert into WXSENDJL(OPENID,UNIONID,PUBLICID,HYID,HYK_NO,XFSJ,MDID,MDMC,XFJLID,JE,YE,JF,WCLJF,TSSJ)");
                            tmpSQL.Append(" values(");
                        }
                        // Values follow the column list above in order: OPENID, UNIONID, PUBLICID,
                        // HYID, HYK_NO, XFSJ, MDID, then MDMC as a bound parameter, XFJLID, JE,
                        // YE, JF, WCLJF and TSSJ.
                        tmpSQL.Append("'").Append(SqlText(condition.OpenId));
                        tmpSQL.Append("','").Append(SqlText(condition.unionId));
                        // Convert.ToInt32 on a null string yields 0, so a missing publicId or
                        // MemberId is inserted as 0, while text that is not a number throws inside
                        // the transaction and is rolled back.
                        tmpSQL.Append("',").Append(Convert.ToInt32(condition.publicId));
                        tmpSQL.Append(",").Append(Convert.ToInt32(condition.MemberId));
                        tmpSQL.Append(",'").Append(SqlText(condition.CardCode));
                        // TimeShopping is inserted as a quoted string in whatever format it
                        // carries, which is the FormatUtils.DatetimeToString output when the bill
                        // lookup ran.
                        tmpSQL.Append("','").Append(SqlText(condition.TimeShopping));
                        tmpSQL.Append("',").Append(Convert.ToInt32(condition.StoreId));
                        // Only the store name and send time are bound as parameters; every other
                        // value is written into the text as a literal, so its quoting and
                        // conversion happen right here.
                        DbUtils.SpellSqlParameter(dbConnection, tmpSQL, ",", "MDMC", "");
                        tmpSQL.Append(",").Append(Convert.ToInt32(condition.ServerBillId));
                        tmpSQL.Append(",").Append(Convert.ToDouble(condition.Sale));
                        tmpSQL.Append(",").Append(Convert.ToDouble(condition.Balance));
                        tmpSQL.Append(",").Append(Convert.ToDouble(condition.Cent));
                        tmpSQL.Append(",").Append(Convert.ToDouble(condition.ValidCent));
                        DbUtils.SpellSqlParameter(dbConnection, tmpSQL, ",", "TSSJ", "");
                        tmpSQL.Append(")");
                        dbCommand.CommandText = tmpSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(dbCommand, 40, "MDMC", condition.StoreName, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        // TSSJ gets svrDateTime, the database server time read at the start of the
                        // call, rather than the app server's clock used for the envelope
                        // timestamp.
                        DbUtils.AddDatetimeInputParameterAndValue(dbCommand, "TSSJ", svrDateTime);
                        // The insert is the only statement in the transaction, so a rollback
                        // undoes just this WXSENDJL row and nothing from the earlier reads.
                        dbCommand.ExecuteNonQuery();
                        dbTransaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // This catch does not return: after logging, the method still closes the
                        // connection and sets data to the condition, so the caller receives the
                        // looked-up fields together with apiStatus 1.
                        dbTransaction.Rollback();
                        errorString = "微信服务处理出错";
                        if ((ex is MyDbException))
                        {
                            dbErrorString = errorString + " " + ex.Message;
                        }
                        else
                        {
                            dbErrorString = errorString + " " + ex.Message + " " + dbCommand.CommandText;
                        }
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errorString;
                        CrmPubUtils.WriteErrorLog("WeChatSubmitSendMessage:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrorString + "\r\n");
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from the server-time read, the five lookups and the UNIONID
                // query; like the inner catch it does not return, so data is still set to the
                // condition afterwards.
                errorString = "微信服务处理出错";
                if ((ex is MyDbException))
                {
                    dbErrorString = errorString + " " + ex.Message;
                }
                else
                {
                    dbErrorString = errorString + " " + ex.Message + " " + dbCommand.CommandText;
                }
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errorString;
                CrmPubUtils.WriteErrorLog("WeChatSubmitSendMessage:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrorString + "\r\n");
            }
            finally
            {
                dbConnection.Close();
            }
            // errorString is non-empty only when a catch ran, and those catches have already set
            // the same status and info, so this repeats them for any path that reaches here.
            if (errorString.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errorString;
            }
            // The condition itself is the payload, now carrying the looked-up bill, store, card
            // and balance fields and any unionId found.
            AppInterfaceData.data = condition;
        }
        /// <summary>
        /// Stores one WXSENDJL row with LX 1 built entirely from the caller's fields, with no bill
        /// lookups; unlike the method above, both catches return, so on failure data is never
        /// assigned.
        /// </summary>
        public static void WeChatSubmitSendMessage_CentUsed(out CrmAppInterface AppInterfaceData, SendWeChatSendMassageData_CentUsed condition)
        {
            string errorString = string.Empty;
            string dbErrorString = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DbConnection dbConnection = DbConnManager.GetDbConnection("CRMDB_0");
            DbCommand dbCommand = dbConnection.CreateCommand();
            DbDataReader dbReader = null;
            StringBuilder tmpSQL = new StringBuilder();
            try
            {
                // Here Open shares the outer try, so a connection failure lands in the outer catch
                // and returns with apiStatus 1 instead of being handled separately.
                dbConnection.Open();
                // 取服务器当前时间
                DateTime svrDateTime = DbUtils.GetDbServerTime(dbCommand);
                bool IsSaveMsg = false;
                // seqNo supplies SVRMSGID; it stays 0 on SYBASE, where that column is left out of
                // the insert, and also stays 0 if the sequence query returns no row.
                int seqNo = 0;
                if (condition.IsSaveMsg.Equals("Y") || condition.IsSaveMsg.Equals("y"))
                {
                    IsSaveMsg = true;
                }
                if (IsSaveMsg)
                {
                    // On MYSQL the id comes from SeqGenerator for WXSENDJL on CRMDB_0; on any
                    // other database except SYBASE it is read from the WXSEND_SEQ sequence through
                    // dual. The database name is fetched again at each of these checks.
                    if (DbUtils.GetDbSystemName(dbConnection) == "MYSQL")
                        seqNo = SeqGenerator.GetSeq_CD("CRMDB_0", "WXSENDJL", 1);
                    else if (DbUtils.GetDbSystemName(dbConnection) != "SYBASE")
                    {
                        tmpSQL.Length = 0;
                        tmpSQL.Append("select WXSEND_SEQ.NEXTVAL from dual");
                        dbCommand.CommandText = tmpSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                        dbReader = dbCommand.ExecuteReader();
                        if (dbReader.Read())
                        {
                            seqNo = DbUtils.GetInt(dbReader, 0);
                        }
                        dbReader.Close();
                        dbCommand.Parameters.Clear();
                    }
                    tmpSQL.Length = 0;
                    // The same UNIONID lookup as in WeChatSubmitSendMessage, run outside the
                    // transaction; when no row matches, unionId keeps the caller's value.
                    tmpSQL.Append(" select UNIONID from WX_UNION where PUBLICID=").Append(Convert.ToInt32(condition.publicId));
                    tmpSQL.Append(" and OPENID='").Append(SqlText(condition.OpenId)).Append("'");
                    dbCommand.CommandText = tmpSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                    dbReader = dbCommand.ExecuteReader();
                    if (dbReader.Read())
                    {
                        condition.unionId = DbUtils.GetString(dbReader, 0);
                    }
                    dbReader.Close();
                    dbCommand.Parameters.Clear();
                    DbTransaction dbTransaction = dbConnection.BeginTransaction();
                    try
                    {
                        dbCommand.Transaction = dbTransaction;
                        tmpSQL.Length = 0;
                        // Only this branch lists SVRMSGID and writes seqNo as the first value
                        // followed by a comma; the SYBASE branch omits both, so the values
                        // appended after this point line up with the columns either way.
                        if (DbUtils.GetDbSystemName(dbConnection) != "SYBASE")
                        {
                            tmpSQL.Append("insert into WXSENDJL(SVRMSGID,OPENID,UNIONID,PUBLICID,HYID,HYK_NO,XFSJ,MDID,MDMC,XPH,JF,WCLJF,TSSJ,LX)");
                            tmpSQL.Append(" values(").Append(seqNo).Append(",");
                        }
                        else
                        {
                            tmpSQL.Append("insert into WXSENDJL(OPENID,UNIONID,PUBLICID,HYID,HYK_NO,XFSJ,MDID,MDMC,XPH,JF,WCLJF,TSSJ,LX)");
                            tmpSQL.Append(" values(");
                        }
                        tmpSQL.Append("'").Append(SqlText(condition.OpenId));
                        tmpSQL.Append("','").Append(SqlText(condition.unionId));
                        tmpSQL.Append("',").Append(Convert.ToInt32(condition.publicId));
                        tmpSQL.Append(",").Append(Convert.ToInt32(condition.MemberId));
                        tmpSQL.Append(",'").Append(SqlText(condition.CardCode));
                        tmpSQL.Append("','").Append(SqlText(condition.TimeShopping));
                        tmpSQL.Append("',").Append(Convert.ToInt32(condition.StoreId));
                        DbUtils.SpellSqlParameter(dbConnection, tmpSQL, ",", "MDMC", "");
                        // BillId fills XPH here, whereas the bill method writes ServerBillId into
                        // XFJLID and also sets JE and YE; this variant writes neither of those
                        // amount columns.
                        tmpSQL.Append(",").Append(Convert.ToInt32(condition.BillId));
                        tmpSQL.Append(",").Append(Convert.ToDouble(condition.Cent));
                        tmpSQL.Append(",").Append(Convert.ToDouble(condition.ValidCent));
                        DbUtils.SpellSqlParameter(dbConnection, tmpSQL, ",", "TSSJ", "");
                        // Writes LX as 1, the last column of this insert; WeChatSubmitSendMessage
                        // does not set LX at all.
                        tmpSQL.Append(",1");
                        tmpSQL.Append(")");
                        dbCommand.CommandText = tmpSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(dbCommand, 40, "MDMC", condition.StoreName, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        DbUtils.AddDatetimeInputParameterAndValue(dbCommand, "TSSJ", svrDateTime);
                        dbCommand.ExecuteNonQuery();
                        dbTransaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Unlike the first method, this catch returns after rolling back, so data
                        // stays unassigned; the finally block still closes the connection.
                        dbTransaction.Rollback();
                        errorString = "微信服务处理出错";
                        if ((ex is MyDbException))
                        {
                            dbErrorString = errorString + " " + ex.Message;
                        }
                        else
                        {
                            dbErrorString = errorString + " " + ex.Message + " " + dbCommand.CommandText;
                        }
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errorString;
                        CrmPubUtils.WriteErrorLog("WeChatSubmitSendMessage_CentUsed:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrorString + "\r\n");
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                errorString = "微信服务处理出错";
                if ((ex is MyDbException))
                {
                    dbErrorString = errorString + " " + ex.Message;
                }
                else
                {
                    dbErrorString = errorString + " " + ex.Message + " " + dbCommand.CommandText;
                }
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errorString;
                CrmPubUtils.WriteErrorLog("WeChatSubmitSendMessage_CentUsed:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrorString + "\r\n");
                return;
            }
            finally
            {
                dbConnection.Close();
            }
            if (errorString.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errorString;
            }
            // On success the payload is the condition, with unionId filled from WX_UNION when a
            // row matched.
            AppInterfaceData.data = condition;
        }

        /// <summary>
        /// 获取当前公众号配置的消费提示链接
        /// </summary>
        /// <param name="AppInterfaceData">数据接收对像</param>
        /// <param name="condition">输入参数</param>
        public static void WeChatGetSendMessageUrl(out CrmAppInterface AppInterfaceData, getSendPram condition)
        {
            // Returns, for one public account, the configured XFTS_URL together with one
            // WX_TEMPLATE row chosen by JLBH; a field whose row is missing keeps the default of a
            // new WeChatSendMessageUrl.
            string errorString = string.Empty;
            string dbErrorString = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatSendMessageUrl wxData = new WeChatSendMessageUrl();
            // This method opens the connection named CRMDB, whereas every other method in this
            // class opens CRMDB_0.
            DbConnection dbConnection = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbCommand = dbConnection.CreateCommand();
            ;
            DbDataReader dbReader = null; ;
            StringBuilder tmpSQL = new StringBuilder();
            try
            {
                dbConnection.Open();
                // publicId arrives as an int, so it is appended as a number without conversion;
                // orderId is converted with Convert.ToInt32 before it is written into the second
                // query.
                int publicId = condition.publicId;
                tmpSQL.Length = 0;
                tmpSQL.Append(" select XFTS_URL from WX_PUBLIC where PUBLICID=").Append(publicId);
                dbCommand.CommandText = tmpSQL.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                dbReader = dbCommand.ExecuteReader();
                if (dbReader.Read())
                {
                    // The URL is read with the configured character-set flag and a length argument
                    // of 200.
                    wxData.url = DbUtils.GetString(dbReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                }
                dbReader.Close();
                dbCommand.Parameters.Clear();

                tmpSQL.Length = 0;
                // Columns are read by position into ORDERID, TEMPLATE_ID, MINIAPPID, MINIPAGEPATH
                // and MINIPROGRAM, so the select order must stay in step with indexes 0 to 4.
                tmpSQL.Append(" select JLBH,TEMPLATE_ID,MINIAPPID,MINIPAGEPATH,MINIPROGRAM from WX_TEMPLATE where JLBH=").Append(Convert.ToInt32(condition.orderId));
                dbCommand.CommandText = tmpSQL.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                dbReader = dbCommand.ExecuteReader();
                if (dbReader.Read())
                {
                    wxData.ORDERID = DbUtils.GetInt(dbReader, 0);
                    wxData.TEMPLATE_ID = DbUtils.GetString(dbReader, 1);
                    wxData.MINIAPPID = DbUtils.GetString(dbReader, 2);
                    wxData.MINIPAGEPATH = DbUtils.GetString(dbReader, 3);
                    wxData.MINIPROGRAM = DbUtils.GetString(dbReader, 4);
                }
                dbReader.Close();
                dbCommand.Parameters.Clear();
            }
            catch (Exception ex)
            {
                errorString = "微信服务处理出错";
                if ((ex is MyDbException))
                {
                    dbErrorString = errorString + " " + ex.Message;
                }
                else
                {
                    dbErrorString = errorString + " " + ex.Message + " " + dbCommand.CommandText;
                }
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errorString;
                CrmPubUtils.WriteErrorLog("WeChatGetSendMessageUrl:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrorString + "\r\n");
                // Returns with data unassigned; the finally block closes the connection first.
                return;
            }
            finally
            {
                dbConnection.Close();
            }
            if (errorString.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errorString;
            }
            // wxData is returned even when neither query found a row, with only the fields that
            // were read filled in.
            AppInterfaceData.data = wxData;
        }

        /// <summary>
        /// 获取发送消息模板id和URL OpenId
        /// </summary>
        /// <param name="AppInterfaceData">数据接收对像</param>
        /// <param name="condition">输入参数</param>
        public static void WeChatGetCRMSendMessage(out CrmAppInterface AppInterfaceData, SendSellMessageFromCRM condition)
        {
            // Builds the JSON body of one template message for one activity and recipient:
            // template id and URL come from the activity, and each entry of data comes from the
            // activity's detail rows, some of whose values are produced by running stored SQL.
            string errorString = string.Empty;
            string dbErrorString = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DbConnection dbConnection = DbConnManager.GetDbConnection("CRMDB_0");
            DbCommand dbCommand = dbConnection.CreateCommand();
            DbDataReader dbReader = null;
            StringBuilder tmpSQL = new StringBuilder();

            // SendInfo collects template_id, url and the finished poststr; sendinfodata holds the
            // detail rows in MESSAGETEMPLATEDETAILID order, which fixes the order of keys inside
            // data.
            SendSellMessageCRMItem SendInfo = new SendSellMessageCRMItem();
            List<templatepostdata> sendinfodata = new List<templatepostdata>();
            try
            {
                dbConnection.Open();
                // 取服务器当前时间
                DateTime svrDateTime = DbUtils.GetDbServerTime(dbCommand);
                //查询很模板ID和链接地址

                tmpSQL.Length = 0;

                // Joins the activity to its message template by MESSAGETEMPLATEID; with no match,
                // template_id and url keep their defaults and are still written into the JSON.
                tmpSQL.Append("select A.TEMPLATEID,B.ACTIVITYURL from WeChat_MessageTemplate A,WECHAT_ACTIVITY B where A.ID = B.MESSAGETEMPLATEID and B.ID=").Append(Convert.ToInt32(condition.activityid));
                dbCommand.CommandText = tmpSQL.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                dbReader = dbCommand.ExecuteReader();
                if (dbReader.Read())
                {
                    SendInfo.template_id = DbUtils.GetString(dbReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    SendInfo.url = DbUtils.GetString(dbReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                }
                dbReader.Close();
                dbCommand.Parameters.Clear();

                // The header is assembled by concatenation: touser, template_id, a fixed topcolor
                // of #000 and url, then the opening of the data object that the detail rows fill.
                // For touser o123 the first field reads "touser": "o123" followed by a comma.
                string temaplate_json = string.Empty;
                temaplate_json += "{";
                temaplate_json = temaplate_json + " \"touser\": \"" + condition.touser + "\",";
                temaplate_json = temaplate_json + " \"template_id\": \"" + SendInfo.template_id + "\",";
                temaplate_json += "\"topcolor\": \"#000\",";
                temaplate_json = temaplate_json + "\"url\": \"" + SendInfo.url + "\",";
                temaplate_json += "\"data\": {";

                tmpSQL.Length = 0;

                string first = string.Empty;
                string remark = string.Empty;
                int keycount = 0;
                // COLVALUETYPE decides how COLVALUE is used: 1 means it holds SQL to run, any
                // other value goes into the JSON as stored; COLNAMETYPE_T becomes the JSON key and
                // COLNAMETYPE is kept as keytype.
                tmpSQL.Append("select A.COLVALUETYPE,A.COLNAMETYPE_T,B.COLVALUE,A.COLNAMETYPE from WeChat_MessageTemplate_Detail A, WECHAT_ACTIVITY_detail_C B where A.ID =B.MESSAGETEMPLATEDETAILID and B.ACTIVITYID =").Append(Convert.ToInt32(condition.activityid));
                tmpSQL.Append(" order by B.MESSAGETEMPLATEDETAILID asc");
                dbCommand.CommandText = tmpSQL.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                dbReader = dbCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    templatepostdata model = new templatepostdata();
                    model.valuetype = DbUtils.GetInt(dbReader, 0);
                    model.key = DbUtils.GetString(dbReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    model.value = DbUtils.GetString(dbReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    model.keytype = DbUtils.GetString(dbReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    sendinfodata.Add(model);
                }
                dbReader.Close();
                dbCommand.Parameters.Clear();
                // Rows are written in two parts so the commas come out right: every row but the
                // last gets a trailing comma inside the loop, and the last row is written without
                // one before the closing braces.
                if (sendinfodata.Count > 0)
                {

                    for (int i = 0; i < sendinfodata.Count - 1; i++)
                    {
                        if (sendinfodata[i].valuetype == 1)
                        {
                            tmpSQL.Length = 0;
                            // For a SQL value each ? becomes a single quote, then the escaped
                            // touser and a closing quote are appended, so select NAME from T where
                            // OPENID=? becomes select NAME from T where OPENID='o123' for touser
                            // o123. The first column of the first row replaces the value; with no
                            // row, the rewritten SQL text stays as the value.
                            sendinfodata[i].value = sendinfodata[i].value.Replace("?", "'");
                            tmpSQL.Append(sendinfodata[i].value).Append(SqlText(condition.touser)).Append("'");
                            dbCommand.CommandText = tmpSQL.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                            dbReader = dbCommand.ExecuteReader();
                            if (dbReader.Read())
                            {
                                sendinfodata[i].value = DbUtils.GetString(dbReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            }
                            dbReader.Close();
                            dbCommand.Parameters.Clear();
                        }

                        // Each entry takes the form "key": {"value":"...","color": "#000"}
                        // followed by a comma, with the value inserted exactly as read or
                        // resolved.
                        temaplate_json = temaplate_json + "\"" + sendinfodata[i].key + "\": {";
                        temaplate_json = temaplate_json + "\"value\":\"" + sendinfodata[i].value + "\",";
                        temaplate_json += "\"color\": \"#000\"},";
                    }
                    // The last row gets the same SQL resolution as the loop body; it sits outside
                    // the loop only so that it can be written without a trailing comma.
                    if (sendinfodata[sendinfodata.Count - 1].valuetype == 1)
                    {
                        tmpSQL.Length = 0;
                        sendinfodata[sendinfodata.Count - 1].value = sendinfodata[sendinfodata.Count - 1].value.Replace("?", "'");
                        tmpSQL.Append(sendinfodata[sendinfodata.Count - 1].value).Append(SqlText(condition.touser)).Append("'");
                        dbCommand.CommandText = tmpSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                        dbReader = dbCommand.ExecuteReader();
                        if (dbReader.Read())
                        {
                            sendinfodata[sendinfodata.Count - 1].value = DbUtils.GetString(dbReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        }
                        dbReader.Close();
                        dbCommand.Parameters.Clear();
                    }
                    temaplate_json = temaplate_json + "\"" + sendinfodata[sendinfodata.Count - 1].key + "\": {";
                    temaplate_json = temaplate_json + "\"value\":\"" + sendinfodata[sendinfodata.Count - 1].value + "\",";
                    temaplate_json += "\"color\": \"#000\"}";
                    // The first brace closes the data object and the second closes the root object
                    // opened at the start of the header.
                    temaplate_json += "}}";
                }
                // poststr holds the whole body; this method only builds it and returns it inside
                // SendInfo.
                SendInfo.poststr = temaplate_json;
            }
            catch (Exception ex)
            {
                errorString = "微信服务处理出错";
                if ((ex is MyDbException))
                {
                    dbErrorString = errorString + " " + ex.Message;
                }
                else
                {
                    dbErrorString = errorString + " " + ex.Message + " " + dbCommand.CommandText;
                }
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errorString;
                CrmPubUtils.WriteErrorLog("WeChatGetCRMSendMessage:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrorString + "\r\n");
                return;
            }
            finally
            {
                dbConnection.Close();
            }
            if (errorString.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errorString;
            }
            AppInterfaceData.data = SendInfo;
        }
        /// <summary>
        /// 获取发送优惠券模板id和URL OpenId
        /// </summary>
        /// <param name="AppInterfaceData">数据接收对像</param>
        /// <param name="condition">输入参数</param>
        public static void WeChatGetCouponSendMessage(out CrmAppInterface AppInterfaceData, postdata condition)
        {
            // Builds a batch of coupon template messages: each of up to 100 due WX_SENDYHQMSG rows
            // for stores linked to the given public account yields one SendSellMessageCRMItem2
            // whose poststr is that row's JSON body.
            string errorString = string.Empty;
            string dbErrorString = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DbConnection dbConnection = DbConnManager.GetDbConnection("CRMDB_0");
            DbCommand dbCommand = dbConnection.CreateCommand();
            DbDataReader dbReader = null;
            StringBuilder tmpSQL = new StringBuilder();

            List<SendSellMessageCRMItem2> SendInfo = new List<SendSellMessageCRMItem2>();
            List<SendCouponMessageCRMItem> SendCoupon = new List<SendCouponMessageCRMItem>();
            try
            {
                dbConnection.Open();
                // 取服务器当前时间
                DateTime svrDateTime = DbUtils.GetDbServerTime(dbCommand);
                // A row is due when BJ_TX is 0 and SENDTIME is earlier than the database server
                // time read above; rows are taken oldest SENDTIME first. The query is wrapped so
                // the limit applies after ordering: MYSQL gets LIMIT 100, other databases a rownum
                // filter on the wrapped result.
                tmpSQL.Length = 0;
                tmpSQL.Append("select ACTIVITYID,JLBH,MDID,OPENID from (");
                // Joining WX_PUBLIC_MD on MDID restricts the queue to stores mapped to
                // condition.publicid, which is converted with Convert.ToInt32 and appended as a
                // literal.
                tmpSQL.Append("select A.ACTIVITYID,A.JLBH,A.MDID,A.OPENID from WX_SENDYHQMSG A,WX_PUBLIC_MD B where A.MDID = B.MDID and B.PUBLICID=").Append(Convert.ToInt32(condition.publicid));
                tmpSQL.Append(" and A.SENDTIME<");
                DbUtils.SpellSqlParameter(dbConnection, tmpSQL, "", "SENDTIME", "");
                tmpSQL.Append(" and BJ_TX=0");
                tmpSQL.Append(" order by SENDTIME) A ");
                if (DbUtils.GetDbSystemName(dbConnection) == "MYSQL")
                {
                    tmpSQL.Append(" LIMIT 100 ");
                }
                else
                {
                    tmpSQL.Append(" where rownum <=100 ");
                }
                dbCommand.CommandText = tmpSQL.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                // SENDTIME is bound under the same name used when its placeholder was spelled into
                // the text above.
                DbUtils.AddDatetimeInputParameterAndValue(dbCommand, "SENDTIME", svrDateTime);
                dbReader = dbCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    // The item is added to the list before its fields are set; the list holds the
                    // same reference, so the assignments that follow show up in it.
                    SendCouponMessageCRMItem SendInfo1 = new SendCouponMessageCRMItem();
                    SendCoupon.Add(SendInfo1);
                    SendInfo1.activityid = DbUtils.GetInt(dbReader, 0);
                    SendInfo1.jlbh = DbUtils.GetInt(dbReader, 1);
                    SendInfo1.mdid = DbUtils.GetInt(dbReader, 2);
                    SendInfo1.openid = DbUtils.GetString(dbReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                }
                // All queue rows are read and the reader closed before the per-row loop, because
                // every row needs further queries on this same connection.
                dbReader.Close();
                for (int i = 0; i < SendCoupon.Count; i++)
                {
                    // Each queued row gets fresh detail and JSON buffers, so keys from one
                    // activity never carry over into the next message.
                    List<templatepostdata> sendinfodata = new List<templatepostdata>();
                    string temaplate_json = string.Empty;
                    temaplate_json += "{";
                    temaplate_json = temaplate_json + " \"touser\": \"" + SendCoupon[i].openid + "\",";
                    SendSellMessageCRMItem2 model = new SendSellMessageCRMItem2();
                    // jlbh identifies the queue row behind this message;
                    // WeChatUpdateCouponSendMessage matches its billId against the same JLBH
                    // column.
                    model.jlbh = SendCoupon[i].jlbh;
                    model.touser = SendCoupon[i].openid;
                    tmpSQL.Length = 0;
                    dbCommand.Parameters.Clear();
                    tmpSQL.Append("select A.TEMPLATEID,B.ACTIVITYURL from WeChat_MessageTemplate A,WECHAT_ACTIVITY B where A.ID = B.MESSAGETEMPLATEID and B.ID=").Append(SendCoupon[i].activityid);
                    dbCommand.CommandText = tmpSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                    dbReader = dbCommand.ExecuteReader();
                    if (dbReader.Read())
                    {
                        model.template_id = DbUtils.GetString(dbReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        model.url = DbUtils.GetString(dbReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    }
                    dbReader.Close();
                    dbCommand.Parameters.Clear();

                    temaplate_json = temaplate_json + " \"template_id\": \"" + model.template_id + "\",";
                    temaplate_json += "\"topcolor\": \"#000\",";
                    temaplate_json = temaplate_json + "\"url\": \"" + model.url + "\",";
                    temaplate_json += "\"data\": {";
                    tmpSQL.Length = 0;
                    dbCommand.Parameters.Clear();

                    string first = string.Empty;
                    string remark = string.Empty;
                    // The same detail query as WeChatGetCRMSendMessage, with A.ID added as a fifth
                    // column that is stored in id.
                    tmpSQL.Append("select A.COLVALUETYPE,A.COLNAMETYPE_T,B.COLVALUE,A.COLNAMETYPE,A.ID from WeChat_MessageTemplate_Detail A, WECHAT_ACTIVITY_detail_C B where A.ID =B.MESSAGETEMPLATEDETAILID and B.ACTIVITYID =").Append(SendCoupon[i].activityid);
                    tmpSQL.Append(" order by B.MESSAGETEMPLATEDETAILID asc");
                    dbCommand.CommandText = tmpSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                    dbReader = dbCommand.ExecuteReader();
                    while (dbReader.Read())
                    {
                        templatepostdata model1 = new templatepostdata();
                        model1.valuetype = DbUtils.GetInt(dbReader, 0);
                        model1.key = DbUtils.GetString(dbReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        model1.value = DbUtils.GetString(dbReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        model1.keytype = DbUtils.GetString(dbReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        model1.id = DbUtils.GetInt(dbReader, 4);
                        sendinfodata.Add(model1);
                    }
                    dbReader.Close();
                    if (sendinfodata.Count > 0)
                    {
                        for (int j = 0; j < sendinfodata.Count; j++)
                        {
                            if (sendinfodata[j].valuetype == 1)
                            {
                                tmpSQL.Length = 0;
                                dbCommand.Parameters.Clear();
                                string table = string.Empty;
                                // A SQL-type value here has the form prefix:column, split at the
                                // first colon. With value PREFIX:AMOUNT and JLBH 42 the statement
                                // becomes PREFIX( select AMOUNT from WX_SENDYHQMSG where JLBH=42),
                                // whose first column replaces the value. Without a colon the index
                                // is -1, the Substring for tablename throws, and the whole batch
                                // ends in the catch.
                                int jindex = sendinfodata[j].value.IndexOf(":");
                                string clowname = sendinfodata[j].value.Substring(jindex + 1, sendinfodata[j].value.Length - jindex - 1);
                                string tablename = sendinfodata[j].value.Substring(0, jindex);
                                tmpSQL.Length = 0;
                                dbCommand.Parameters.Clear();

                                tmpSQL.Append(tablename).Append("( select ").Append(clowname).Append(" from WX_SENDYHQMSG where JLBH=").Append(SendCoupon[i].jlbh).Append(")");
                                dbCommand.CommandText = tmpSQL.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                                dbReader = dbCommand.ExecuteReader();
                                if (dbReader.Read())
                                {
                                    sendinfodata[j].value = DbUtils.GetString(dbReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                }
                                dbReader.Close();
                                dbCommand.Parameters.Clear();

                            }
                            // Unlike the single-message method, every entry here gets a trailing
                            // comma, including the last one, which is trimmed after the loop.
                            temaplate_json = temaplate_json + "\"" + sendinfodata[j].key + "\": {";
                            temaplate_json = temaplate_json + "\"value\":\"" + sendinfodata[j].value + "\",";
                            temaplate_json += "\"color\": \"#000\"},";
                        }
                    }
                    // Dropping the last character removes the final comma before data and the root
                    // object are closed, so an entry ending "#000"}, followed by the closing
                    // braces ends as "#000"}}}.
                    temaplate_json = temaplate_json.Substring(0, temaplate_json.Length - 1);
                    temaplate_json += "}}";
                    model.poststr = temaplate_json;
                    SendInfo.Add(model);
                }
            }
            catch (Exception ex)
            {
                errorString = "微信服务处理出错";
                if ((ex is MyDbException))
                {
                    dbErrorString = errorString + " " + ex.Message;
                }
                else
                {
                    dbErrorString = errorString + " " + ex.Message + " " + dbCommand.CommandText;
                }
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errorString;
                CrmPubUtils.WriteErrorLog("WeChatGetCouponSendMessage:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrorString + "\r\n");
                return;
            }
            finally
            {
                dbConnection.Close();
            }
            if (errorString.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errorString;
            }
            // An empty batch returns a fixed placeholder string instead of an empty list, so data
            // is either a list of messages or that string.
            if (SendInfo.Count > 0)
                AppInterfaceData.data = SendInfo;
            else
                AppInterfaceData.data = "暂无数据";
        }

        /// <summary>
        /// Variant of the coupon batch for form-based messages: it selects due rows that have a
        /// FORMID, with no public-account join, writes page and form_id instead of url, and reads
        /// each SQL-resolved value with a getter chosen from the column's declared data type.
        /// </summary>
        public static void WeChatGetCouponSendMessageAPP(out CrmAppInterface AppInterfaceData, postdata condition)
        {
            string errorString = string.Empty;
            string dbErrorString = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DbConnection dbConnection = DbConnManager.GetDbConnection("CRMDB_0");
            DbCommand dbCommand = dbConnection.CreateCommand();
            DbDataReader dbReader = null;
            StringBuilder tmpSQL = new StringBuilder();

            List<SendSellMessageCRMItem2> SendInfo = new List<SendSellMessageCRMItem2>();
            List<SendCouponMessageCRMItem> SendCoupon = new List<SendCouponMessageCRMItem>();
            try
            {
                dbConnection.Open();
                // 取服务器当前时间
                DateTime svrDateTime = DbUtils.GetDbServerTime(dbCommand);
                tmpSQL.Length = 0;
                tmpSQL.Append("select ACTIVITYID,JLBH,MDID,OPENID,FORMID from (");
                // Only rows with a non-null FORMID qualify; the due-time rule, the BJ_TX=0 filter,
                // the ordering and the 100-row limit match WeChatGetCouponSendMessage.
                tmpSQL.Append("select A.ACTIVITYID,A.JLBH,A.MDID,A.OPENID,A.FORMID from WX_SENDYHQMSG A where FORMID is not null ");
                tmpSQL.Append("and A.SENDTIME<");
                DbUtils.SpellSqlParameter(dbConnection, tmpSQL, "", "SENDTIME", "");
                tmpSQL.Append(" and BJ_TX=0");
                tmpSQL.Append(" order by SENDTIME) A   ");
                if (DbUtils.GetDbSystemName(dbConnection) == "MYSQL")
                {
                    tmpSQL.Append(" LIMIT 100 ");
                }
                else
                {
                    tmpSQL.Append(" where rownum <=100 ");
                }
                dbCommand.CommandText = tmpSQL.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                DbUtils.AddDatetimeInputParameterAndValue(dbCommand, "SENDTIME", svrDateTime);
                dbReader = dbCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    SendCouponMessageCRMItem SendInfo1 = new SendCouponMessageCRMItem();
                    SendCoupon.Add(SendInfo1);
                    SendInfo1.activityid = DbUtils.GetInt(dbReader, 0);
                    SendInfo1.jlbh = DbUtils.GetInt(dbReader, 1);
                    SendInfo1.mdid = DbUtils.GetInt(dbReader, 2);
                    SendInfo1.openid = DbUtils.GetString(dbReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    SendInfo1.form_id = DbUtils.GetString(dbReader, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                }
                dbReader.Close();
                for (int i = 0; i < SendCoupon.Count; i++)
                {
                    List<templatepostdata> sendinfodata = new List<templatepostdata>();
                    string temaplate_json = string.Empty;
                    temaplate_json += "{";
                    temaplate_json = temaplate_json + " \"touser\": \"" + SendCoupon[i].openid + "\",";
                    SendSellMessageCRMItem2 model = new SendSellMessageCRMItem2();
                    model.jlbh = SendCoupon[i].jlbh;
                    model.touser = SendCoupon[i].openid;
                    tmpSQL.Length = 0;
                    dbCommand.Parameters.Clear();
                    tmpSQL.Append("select A.TEMPLATEID,B.ACTIVITYURL from WeChat_MessageTemplate A,WECHAT_ACTIVITY B where A.ID = B.MESSAGETEMPLATEID and B.ID=").Append(SendCoupon[i].activityid);
                    dbCommand.CommandText = tmpSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                    dbReader = dbCommand.ExecuteReader();
                    if (dbReader.Read())
                    {
                        model.template_id = DbUtils.GetString(dbReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        model.url = DbUtils.GetString(dbReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    }
                    dbReader.Close();
                    dbCommand.Parameters.Clear();

                    temaplate_json = temaplate_json + "\"template_id\": \"" + model.template_id + "\",";
                    temaplate_json += "\"topcolor\": \"#000\",";
                    // The activity URL goes under page and the row's form_id is added, where
                    // WeChatGetCouponSendMessage writes url and has no form_id.
                    temaplate_json = temaplate_json + "\"page\": \"" + model.url + "\",";
                    temaplate_json = temaplate_json + "\"form_id\": \"" + SendCoupon[i].form_id + "\",";
                    temaplate_json += "\"data\": {";
                    tmpSQL.Length = 0;
                    dbCommand.Parameters.Clear();

                    string first = string.Empty;
                    string remark = string.Empty;
                    tmpSQL.Append("select A.COLVALUETYPE,A.COLNAMETYPE_T,B.COLVALUE,A.COLNAMETYPE,A.ID from WeChat_MessageTemplate_Detail A, WECHAT_ACTIVITY_detail_C B where A.ID =B.MESSAGETEMPLATEDETAILID and B.ACTIVITYID =").Append(SendCoupon[i].activityid);
                    tmpSQL.Append(" order by B.MESSAGETEMPLATEDETAILID asc");
                    dbCommand.CommandText = tmpSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                    dbReader = dbCommand.ExecuteReader();
                    while (dbReader.Read())
                    {
                        templatepostdata model1 = new templatepostdata();
                        model1.valuetype = DbUtils.GetInt(dbReader, 0);
                        model1.key = DbUtils.GetString(dbReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        model1.value = DbUtils.GetString(dbReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        model1.keytype = DbUtils.GetString(dbReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        model1.id = DbUtils.GetInt(dbReader, 4);
                        sendinfodata.Add(model1);
                    }
                    dbReader.Close();
                    if (sendinfodata.Count > 0)
                    {
                        for (int j = 0; j < sendinfodata.Count; j++)
                        {
                            if (sendinfodata[j].valuetype == 1)
                            {
                                string type = string.Empty;
                                // The prefix:column value is split as in
                                // WeChatGetCouponSendMessage; before the select runs, the column's
                                // type is looked up so the result can be read with a matching
                                // getter.
                                int jindex = sendinfodata[j].value.IndexOf(":");
                                string clowname = sendinfodata[j].value.Substring(jindex + 1, sendinfodata[j].value.Length - jindex - 1);
                                string tablename = sendinfodata[j].value.Substring(0, jindex);
                                tmpSQL.Length = 0;
                                if (DbUtils.GetDbSystemName(dbConnection) == "MYSQL")
                                {
                                    // On MYSQL the type comes from information_schema for the
                                    // current database, with int mapped to NUMBER and other types
                                    // upper-cased, so varchar becomes VARCHAR and double becomes
                                    // DOUBLE; the column name is bound as a parameter.
                                    tmpSQL.Append("select case A.DATA_TYPE when 'int' then 'NUMBER' else upper(A.DATA_TYPE) end from information_schema.COLUMNS A where A.TABLE_SCHEMA = database() and A.TABLE_NAME = 'WX_SENDYHQMSG' and A.COLUMN_NAME =");
                                    DbUtils.SpellSqlParameter(dbConnection, tmpSQL, "", "COLUMN_NAME", "");
                                    DbUtils.AddStrInputParameterAndValue(dbCommand, 200, "COLUMN_NAME", clowname);
                                }
                                else
                                {
                                    // Other databases query user_tab_columns with the column name
                                    // upper-cased into a quoted literal, so amount is looked up as
                                    // AMOUNT.
                                    tmpSQL.Append("select A.DATA_TYPE  from user_tab_columns A where TABLE_NAME = 'WX_SENDYHQMSG' and A.COLUMN_NAME ='").Append(clowname.ToUpper()).Append("'");
                                }
                                dbCommand.CommandText = tmpSQL.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                                dbReader = dbCommand.ExecuteReader();
                                if (dbReader.Read())
                                {
                                    type = DbUtils.GetString(dbReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                }
                                dbReader.Close();
                                dbCommand.Parameters.Clear();

                                tmpSQL.Length = 0;
                                dbCommand.Parameters.Clear();
                                tmpSQL.Append(tablename).Append("( select ").Append(clowname).Append(" from WX_SENDYHQMSG where JLBH=").Append(SendCoupon[i].jlbh).Append(")");
                                dbCommand.CommandText = tmpSQL.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                                dbReader = dbCommand.ExecuteReader();
                                if (dbReader.Read())
                                {
                                    // Types are matched by substring, so VARCHAR2 counts as
                                    // VARCHAR and DATETIME as DATE; a type containing none of the
                                    // four words, such as BIGINT, or an empty type when no column
                                    // was found leaves the value as the configured prefix:column
                                    // text. Dates are formatted with FormatUtils.DateToString.
                                    if (type.IndexOf("VARCHAR") >= 0)
                                        sendinfodata[j].value = DbUtils.GetString(dbReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                    if (type.IndexOf("NUMBER") >= 0)
                                        sendinfodata[j].value = DbUtils.GetInt(dbReader, 0).ToString();
                                    if (type.IndexOf("DOUBLE") >= 0)
                                        sendinfodata[j].value = DbUtils.GetDouble(dbReader, 0).ToString();
                                    if (type.IndexOf("DATE") >= 0)
                                        sendinfodata[j].value = FormatUtils.DateToString(DbUtils.GetDateTime(dbReader, 0));
                                }
                                dbReader.Close();
                                dbCommand.Parameters.Clear();

                            }
                            temaplate_json = temaplate_json + "\"" + sendinfodata[j].key + "\": {";
                            temaplate_json = temaplate_json + "\"value\":\"" + sendinfodata[j].value + "\",";
                            temaplate_json += "\"color\": \"#000\"},";
                        }
                    }
                    // Removes the trailing comma of the last entry before the closing braces,
                    // exactly as in WeChatGetCouponSendMessage.
                    temaplate_json = temaplate_json.Substring(0, temaplate_json.Length - 1);
                    temaplate_json += "}}";
                    model.poststr = temaplate_json;
                    SendInfo.Add(model);
                }
            }
            catch (Exception ex)
            {
                errorString = "微信服务处理出错";
                if ((ex is MyDbException))
                {
                    dbErrorString = errorString + " " + ex.Message;
                }
                else
                {
                    dbErrorString = errorString + " " + ex.Message + " " + dbCommand.CommandText;
                }
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errorString;
                CrmPubUtils.WriteErrorLog("WeChatGetCouponSendMessageAPP:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrorString + "\r\n");
                return;
            }
            finally
            {
                dbConnection.Close();
            }
            if (errorString.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errorString;
            }
            // As in the account-based batch, an empty result returns the placeholder string rather
            // than an empty list.
            if (SendInfo.Count > 0)
                AppInterfaceData.data = SendInfo;
            else
                AppInterfaceData.data = "暂无数据";
        }
        /// <summary>
        /// 回写优惠券发送标记
        /// </summary>
        /// <param name="AppInterfaceData">数据接收对像</param>
        /// <param name="condition">输入参数</param>
        public static void WeChatUpdateCouponSendMessage(out CrmAppInterface AppInterfaceData, postdatajlbh condition)
        {
            // Records the outcome for one coupon queue row in a single transaction: it sets BJ_TX,
            // adds a WXSENDYHQMSGJL row when the status is 1, and sets status -1 on the row's form
            // id in WX_APPFORMID.
            string errorString = string.Empty;
            string dbErrorString = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DbConnection dbConnection = DbConnManager.GetDbConnection("CRMDB_0");
            DbCommand dbCommand = dbConnection.CreateCommand();
            DbDataReader dbReader = null;
            StringBuilder tmpSQL = new StringBuilder();
            ;
            try
            {
                dbConnection.Open();
                // 取服务器当前时间
                DateTime svrDateTime = DbUtils.GetDbServerTime(dbCommand);
                // The log row id is drawn from SeqGenerator on CRMDB for WXSENDYHQMSGJL before the
                // transaction starts, on every call, whether or not the status leads to an insert.
                int gid = SeqGenerator.GetSeq_CD("CRMDB", "WXSENDYHQMSGJL", 1);
                DbTransaction dbTransaction = dbConnection.BeginTransaction();
                try
                {
                    dbCommand.Transaction = dbTransaction;
                    tmpSQL.Length = 0;
                    dbCommand.Parameters.Clear();
                    // BJ_TX takes the reported status; any value other than 0 keeps the row out of
                    // the BJ_TX=0 queue read by both coupon batch methods.
                    tmpSQL.Append("update WX_SENDYHQMSG set BJ_TX = ").Append(Convert.ToInt32(condition.status));
                    tmpSQL.Append(" where JLBH=").Append(Convert.ToInt32(condition.billId));
                    dbCommand.CommandText = tmpSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                    dbCommand.ExecuteNonQuery();

                    tmpSQL.Length = 0;
                    dbCommand.Parameters.Clear();
                    // Only status 1 adds a log row, copied in one insert-select from the queue
                    // row: OPENID and ACTIVITYID as they are, JLBH stored as SENDJLBH, and TSSJ
                    // from the server time function text that GetDbServerTimeFuncSql returns.
                    if (condition.status == 1)
                    {
                        tmpSQL.Append("insert into WXSENDYHQMSGJL(JLBH,OPENID,ACTIVITYID,SENDJLBH,TSSJ)");
                        tmpSQL.Append(" select ");
                        tmpSQL.Append(gid).Append(",OPENID,ACTIVITYID,JLBH,").Append(DbUtils.GetDbServerTimeFuncSql(dbCommand)).Append(" from WX_SENDYHQMSG where JLBH=").Append(Convert.ToInt32(condition.billId));
                        dbCommand.CommandText = tmpSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                        dbCommand.ExecuteNonQuery();
                    }
                    #region "更新formid"
                    string formid = string.Empty;
                    string openid = string.Empty;
                    tmpSQL.Length = 0;
                    dbCommand.Parameters.Clear();
                    // The form id lookup runs for every status, inside the same transaction, so it
                    // reads the queue row as it stands after the BJ_TX update.
                    tmpSQL.Append("select openid,formid from WX_SENDYHQMSG where jlbh=").Append(Convert.ToInt32(condition.billId));
                    dbCommand.CommandText = tmpSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                    dbReader = dbCommand.ExecuteReader();
                    if (dbReader.Read())
                    {
                        openid = DbUtils.GetString(dbReader, 0);
                        formid =DbUtils.GetString(dbReader, 1);
                    }
                    dbReader.Close();
                    // When formid is empty the WX_APPFORMID update is skipped, leaving only the
                    // BJ_TX change and any log row.
                    if (formid.Length > 0)
                    {
                        tmpSQL.Length = 0;
                        dbCommand.Parameters.Clear();
                        // Marks the matching openid and formid pair with status -1; both go in as
                        // quoted literals after SqlText doubles their single quotes.
                        tmpSQL.Append("update WX_APPFORMID set status = -1");
                        tmpSQL.Append(" where openid='").Append(SqlText(openid)).Append("'");
                        tmpSQL.Append(" and formid='").Append(SqlText(formid)).Append("'");
                        dbCommand.CommandText = tmpSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                        dbCommand.ExecuteNonQuery();
                    }
                    #endregion
                    if (errorString.Length > 0)
                        dbTransaction.Rollback();
                    else
                        dbTransaction.Commit();
                }
                catch (Exception ex)
                {
                    // A failure in any step rolls all of them back, so the BJ_TX change, the log
                    // row and the form id status are kept together or not at all.
                    dbTransaction.Rollback();
                    errorString = "微信服务处理出错";
                    if ((ex is MyDbException))
                    {
                        dbErrorString = errorString + " " + ex.Message;
                    }
                    else
                    {
                        dbErrorString = errorString + " " + ex.Message + " " + dbCommand.CommandText;
                    }
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errorString;
                    CrmPubUtils.WriteErrorLog("WeChatUpdateCouponSendMessage:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrorString + "\r\n");
                    return;
                }

            }
            catch (Exception ex)
            {
                errorString = "微信服务处理出错";
                if ((ex is MyDbException))
                {
                    dbErrorString = errorString + " " + ex.Message;
                }
                else
                {
                    dbErrorString = errorString + " " + ex.Message + " " + dbCommand.CommandText;
                }
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errorString;
                CrmPubUtils.WriteErrorLog("WeChatUpdateCouponSendMessage:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrorString + "\r\n");
                return;
            }
            finally
            {
                dbConnection.Close();
            }
            if (errorString.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errorString;
            }
            // Success returns an empty string as data; both catches return before this line,
            // leaving data unassigned.
            AppInterfaceData.data = "";
        }

        /// <summary>
        /// 获取待发送的模板消息
        /// </summary>
        /// <param name="AppInterfaceData">数据接收对像</param>
        /// <param name="condition">输入参数</param>
        public static void WeChatGetCouponSendMessageA(out CrmAppInterface AppInterfaceData, GetSendTemplateMessageParam condition)
        {
            // Returns up to 500 pending WX_SENDTEMPLATELMSG rows, each already holding its
            // template fields, so unlike the coupon methods no JSON is assembled here.
            string errorString = string.Empty;
            string dbErrorString = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DbConnection dbConnection = DbConnManager.GetDbConnection("CRMDB_0");
            DbCommand dbCommand = dbConnection.CreateCommand();
            DbDataReader dbReader = null;
            StringBuilder tmpSQL = new StringBuilder();

            List<GetSendTemplateMessageInfo> SendInfo = new List<GetSendTemplateMessageInfo>();
            try
            {
                try
                {
                    // Open gets its own try so a connection failure is reported and the method
                    // left at once, before the server time is read.
                    dbConnection.Open();
                }
                catch (Exception ex)
                {
                    errorString = "微信服务处理出错";
                    if ((ex is MyDbException))
                    {
                        dbErrorString = errorString + " " + ex.Message;
                    }
                    else
                    {
                        dbErrorString = errorString + " " + ex.Message + " " + dbCommand.CommandText;
                    }
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errorString;
                    CrmPubUtils.WriteErrorLog("WeChatGetCouponSendMessage:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrorString + "\r\n");
                    return;
                }
                // 取服务器当前时间
                DateTime svrDateTime = DbUtils.GetDbServerTime(dbCommand);
                tmpSQL.Length = 0;
                // Only rows with STATUS 0 are read, and DJSJ must fall within the last two days by
                // the database clock: now() minus an interval of 2 days on MYSQL, SYSDATE-2
                // elsewhere, so older rows with STATUS 0 are not returned.
                tmpSQL.Append("select JLBH,TEMPLATE_TYPE,OPENID ,FIRSTDATA ,REMARKDATA,KEYDATA1,KEYDATA2 ,KEYDATA3 ,KEYDATA4,KEYDATA5,KEYDATA6,TEMPLATE_ID,URL,MINIAPPID, MINIPAGEPATH,MINIPROGRAM,FORMID from (");
                tmpSQL.Append("select JLBH,TEMPLATE_TYPE,OPENID ,FIRSTDATA ,REMARKDATA,KEYDATA1,KEYDATA2 ,KEYDATA3 ,KEYDATA4,KEYDATA5,KEYDATA6,TEMPLATE_ID,URL,MINIAPPID, MINIPAGEPATH,MINIPROGRAM,FORMID ");
                tmpSQL.Append(" from WX_SENDTEMPLATELMSG where STATUS=0 ");
                tmpSQL.Append(DbUtils.GetDbSystemName(dbConnection) == "MYSQL" ? " and DJSJ>now()-interval 2 day " : " and DJSJ>SYSDATE-2 ");
                // A publicid of 0 or less drops the account filter, returning matching rows of
                // every account.
                if (condition.publicid > 0)
                {
                    tmpSQL.Append(" and  PUBLICID=").Append(condition.publicid);
                }
                tmpSQL.Append(" order by DJSJ asc ");
                // Each branch closes the wrapped query itself, since MYSQL puts LIMIT 500 inside
                // the parentheses after the ordering while other databases filter rownum on the
                // wrapped result.
                if(DbUtils.GetDbSystemName(dbConnection)=="MYSQL")
                {
                    tmpSQL.Append(" LIMIT 500 ) A  ");
                }
                else
                {
                    tmpSQL.Append(" ) A   where rownum <=500 ");
                }
                dbCommand.CommandText = tmpSQL.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                dbReader = dbCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    GetSendTemplateMessageInfo model = new GetSendTemplateMessageInfo();
                    // Columns are read by position 0 to 16, so the select lists above must keep
                    // this order; only the open id is read with the character-set flag and a
                    // length argument of 200.
                    model.billId = DbUtils.GetInt(dbReader, 0);
                    model.templateType = DbUtils.GetInt(dbReader, 1);
                    model.openId = DbUtils.GetString(dbReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    model.firstdata = DbUtils.GetString(dbReader, 3);
                    model.remarkdata = DbUtils.GetString(dbReader, 4);
                    model.keydata1 = DbUtils.GetString(dbReader, 5);
                    model.keydata2 = DbUtils.GetString(dbReader, 6);
                    model.keydata3 = DbUtils.GetString(dbReader, 7);
                    model.keydata4 = DbUtils.GetString(dbReader, 8);
                    model.keydata5 = DbUtils.GetString(dbReader, 9);
                    model.keydata6 = DbUtils.GetString(dbReader, 10);
                    model.templateId = DbUtils.GetString(dbReader, 11);
                    model.url = DbUtils.GetString(dbReader, 12);
                    model.miniAppId = DbUtils.GetString(dbReader, 13);
                    model.miniPagePath = DbUtils.GetString(dbReader, 14);
                    model.miniProgram = DbUtils.GetString(dbReader, 15);
                    model.formId = DbUtils.GetString(dbReader, 16);
                    SendInfo.Add(model);
                }
                dbReader.Close();
            }
            catch (Exception ex)
            {
                // This catch neither sets apiStatus nor returns; the check after the finally
                // applies the error status, and data still receives whatever rows were read before
                // the failure.
                errorString = "微信服务处理出错";
                if ((ex is MyDbException))
                {
                    dbErrorString = errorString + " " + ex.Message;
                }
                else
                {
                    dbErrorString = errorString + " " + ex.Message + " " + dbCommand.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetCouponSendMessage:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrorString + "\r\n");
            }
            finally
            {
                dbConnection.Close();
            }
            if (errorString.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errorString;
            }

            AppInterfaceData.data = SendInfo;
        }
        /// <summary>
        /// 回写模板消息发送状态
        /// </summary>
        /// <param name="AppInterfaceData">数据接收对像</param>
        /// <param name="condition">输入参数</param>
        public static void WeChatUpdateSendTemplateMessage(out CrmAppInterface AppInterfaceData, UpdateSendTemplateMessageParam condition)
        {
            // Writes the send outcome for one WX_SENDTEMPLATELMSG row: STATUS takes the reported
            // value and SENDTIME the database time, in a single update without an explicit
            // transaction.
            string errorString = string.Empty;
            string dbErrorString = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DbConnection dbConnection = DbConnManager.GetDbConnection("CRMDB_0");
            DbCommand dbCommand = dbConnection.CreateCommand();
            DbDataReader dbReader = null;
            StringBuilder tmpSQL = new StringBuilder();
            // timestamp stays empty here, so the data returned at the end is an empty string.
            string timestamp = string.Empty;
            try
            {
                try
                {
                    dbConnection.Open();
                }
                catch (Exception ex)
                {
                    errorString = "微信服务处理出错";
                    if ((ex is MyDbException))
                    {
                        dbErrorString = errorString + " " + ex.Message;
                    }
                    else
                    {
                        dbErrorString = errorString + " " + ex.Message + " " + dbCommand.CommandText;
                    }
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errorString;
                    CrmPubUtils.WriteErrorLog("WeChatUpdateSendTemplateMessage:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrorString + "\r\n");
                    return;
                }
                // 取服务器当前时间
                DateTime svrDateTime = DbUtils.GetDbServerTime(dbCommand);
                try
                {
                    tmpSQL.Length = 0;
                    dbCommand.Parameters.Clear();
                    // Any status other than 0 takes the row out of the STATUS=0 set that
                    // WeChatGetCouponSendMessageA reads; a billId that matches no JLBH changes
                    // nothing and the call still ends without an error.
                    tmpSQL.Append("update WX_SENDTEMPLATELMSG set STATUS=").Append(Convert.ToInt32(condition.status));
                    // SENDTIME uses the server-side time function text, so it is the database
                    // clock at execution rather than svrDateTime read just above.
                    tmpSQL.Append(",SENDTIME=").Append(DbUtils.GetDbServerTimeFuncSql(dbCommand));
                    tmpSQL.Append(" where JLBH=").Append(Convert.ToInt32(condition.billId));
                    dbCommand.CommandText = tmpSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCommand.CommandText + "\r\n");
                    dbCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // The inner catch only sets errorString and logs; apiStatus and info are
                    // applied after the finally, as they are for the outer catch.
                    errorString = "微信服务处理出错";
                    if ((ex is MyDbException))
                    {
                        dbErrorString = errorString + " " + ex.Message;
                    }
                    else
                    {
                        dbErrorString = errorString + " " + ex.Message + " " + dbCommand.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatUpdateSendTemplateMessage:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrorString + "\r\n");
                }
            }
            catch (Exception ex)
            {
                errorString = "微信服务处理出错";
                if ((ex is MyDbException))
                {
                    dbErrorString = errorString + " " + ex.Message;
                }
                else
                {
                    dbErrorString = errorString + " " + ex.Message + " " + dbCommand.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatUpdateSendTemplateMessage:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrorString + "\r\n");
            }
            finally
            {
                dbConnection.Close();
            }
            if (errorString.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errorString;
            }
            AppInterfaceData.data = timestamp;
        }

        /// <summary>
        /// Doubles every single quote so the value fits inside a quoted SQL literal, so it's
        /// becomes it''s; null is passed through, and StringBuilder.Append of a null string adds
        /// nothing, so a null OpenId is written as ''.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

    }
}
