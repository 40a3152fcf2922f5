/*
 * Reads and stores WeChat credentials kept by the CRM: a public account's access token and tickets
 * in WX_PUBLIC, its app id, secret and EncodingAESKey, authorizer tokens in WX_AUTHORIZER and a
 * component token in WX_COMPONENT. Every method opens its own connection, closes it in a finally
 * block and reports through an out CrmAppInterface. On failure it sets apiStatus to ERROR with a
 * fixed message; the read methods put their result in data. Access tokens are also mirrored in one
 * XML file per account and auth id under the web root: WeChatSubmitAccessToken writes that file
 * together with WX_PUBLIC, and WeChatGetAccessToken serves from it until its expiry passes. The
 * submit methods run their writes in a transaction, and the component and authorizer submits
 * insert a row when their update matches none.
 */
using System;
using System.Text;
using System.Web;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Common;

using EVVONEX.Pub;
using BravaLia.Pub;

using System.IO;
using System.Xml;


namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 微信访问token相关操作
    /// </summary>
    public class WeChatAccesstokenProc
    {
        /// <summary>
        /// One lock shared by WeChatGetAccessToken and WeChatSubmitAccessToken, covering the XML
        /// cache files of every account at once, so one request never loads a file while another is
        /// saving it. A C# lock only orders threads within this process.
        /// </summary>
        static object lockobj = new object();

        #region 查询对象操作
        /// <summary>
        /// 查询对象一条
        /// </summary>
        public static void WeChatGetAccessToken(out CrmAppInterface AppInterfaceData, int iPublicId)
        {
            // Returns the account's access token and both tickets, preferring the XML cache file
            // and going to WX_PUBLIC only once the cached expiry has passed; a still-valid
            // database copy is written back into the file.
            string sErr = string.Empty;
            string sLog = string.Empty;
            // The result object is created before anything can fail, so callers receive a non-null
            // AppInterfaceData even on the early error returns.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            // The auth id only chooses the cache file name here; the database connection below is
            // the shared CRMDB entry.
            string m_authId = BaseUtil.getMAuthid();


            // Filled either from the cache file or from WX_PUBLIC, then returned in data at the
            // end.
            AccessToken tOutInfo = new AccessToken();


            // Opening is wrapped separately so a connection failure is logged under its own key,
            // ending in -0, apart from later failures, which end in -1.
            DbConnection oConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand oCommand = oConn.CreateCommand();
            DbDataReader dr = null;
            string sAccessToken = string.Empty;
            DateTime dY;
            StringBuilder sbSQL = new StringBuilder();

            try
            {



                try
                {
                    oConn.Open();
                }
                catch (Exception e)
                {
                    // Connection failure: status ERROR with the fixed message, logged with the
                    // account id, then return with data left unset; the finally block still runs
                    // Close.
                    sErr = "微信服务处理出错";
                    AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                    AppInterfaceData.info = sErr;
                    Log_Error.Error("普通服务号的accesstoken-0", "WeChatGetAccessToken", "iPublicId=" + iPublicId.ToString(), e.ToString(), oCommand.CommandText);
                    return;
                }
                #region try-catch
                try
                {

                    // Expiry is judged against the database server's clock, the same clock
                    // WeChatSubmitAccessToken uses to compute the stored expiry, so web servers
                    // with skewed clocks agree on when a token expires.
                    DateTime tNow = BravaLia.Pub.DbUtils.GetDbServerTime(oCommand);

                    // The whole check-and-refresh runs under the lock, including the WX_PUBLIC
                    // read and the save, so concurrent callers for one expired entry refresh one
                    // after another instead of interleaving their saves.
                    lock (lockobj)
                    {

                        // The cache file name sets an auth id other than "0" off from the account
                        // id with "_" (XMLFile1_23.xml, XMLFile12_3.xml); auth id "0" keeps the
                        // name XMLFile<publicId>0.xml. The file must already exist with an xml root
                        // holding Access_Token, Access_YouXRQ, ticket and ticket_wxcard; otherwise
                        // the read throws and the outer catch reports an error.
                        String fileName = HttpContext.Current.Server.MapPath("~/XMLFile" + iPublicId.ToString() + (m_authId == "0" ? "" : "_") + m_authId + ".xml");
                        // Reading through a UTF-8 StreamReader and closing it before any save lets
                        // xmlDoc.Save reopen the same path for writing.
                        StreamReader reader = new StreamReader(fileName, Encoding.UTF8);
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(reader);
                        reader.Close();
                        reader.Dispose();

                        // The cached token is used only on the not-expired branch; on the expired
                        // branch the WX_PUBLIC value replaces it.
                        sAccessToken = xmlDoc.SelectSingleNode("xml").SelectSingleNode("Access_Token").InnerText;

                        // Access_YouXRQ holds expiry text written by DateTime.ToString() in
                        // WeChatSubmitAccessToken; Convert.ToDateTime parses it with the current
                        // culture, so writer and reader need the same date format. Text that does
                        // not parse throws and ends in the error catch.
                        dY = Convert.ToDateTime(xmlDoc.SelectSingleNode("xml").SelectSingleNode("Access_YouXRQ").InnerText);

                        // Only a server time strictly later than the expiry counts as expired.
                        // Example: expiry 10:00:00 and server time 10:00:01 go to the database,
                        // while exactly 10:00:00 still uses the cache.
                        if (tNow > dY)
                        {
                            sbSQL.Length = 0;
                            // The account id is an int appended into the SQL text. Column order
                            // fixes the reader indexes 0 to 3 below, with APITICKET feeding
                            // ticket_wxcard.
                            sbSQL.Append(" select ACCESSTOKEN,TICKET,TOKENTIME,APITICKET from WX_PUBLIC where PUBLICID=").Append(iPublicId);

                            oCommand.CommandText = sbSQL.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + oCommand.CommandText + "\r\n");
                            dr = oCommand.ExecuteReader();
                            // Only the first matching row is read; when none matches, tOutInfo
                            // keeps its defaults and the empty-token check below ends the call.
                            if (dr.Read())
                            {
                                tOutInfo.access_token = DbUtils.GetString(dr, 0);
                                tOutInfo.ticket = DbUtils.GetString(dr, 1);
                                tOutInfo.tokenVaildTime = DbUtils.GetString(dr, 2);
                                tOutInfo.ticket_wxcard = DbUtils.GetString(dr, 3);
                            }
                            dr.Close();
                            oCommand.Parameters.Clear();

                            // No token in WX_PUBLIC: status becomes ERROR, but info is not set,
                            // and the return skips assigning data. The finally block closes the
                            // connection, the lock is released as the block exits, and the cache
                            // file stays unchanged.
                            if (string.IsNullOrEmpty(tOutInfo.access_token))
                            {
                                AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                                tOutInfo.access_token = string.Empty;
                                return;
                            }

                            // The database copy has expired too. The caller gets ERROR with an
                            // empty token, while the tickets read from the row stay in data. The
                            // file is not rewritten, so the next call queries WX_PUBLIC again. An
                            // empty TOKENTIME skips this check and counts as valid.
                            if (!string.IsNullOrEmpty(tOutInfo.tokenVaildTime) && tNow > Convert.ToDateTime(tOutInfo.tokenVaildTime))
                            {
                                AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                                tOutInfo.access_token = string.Empty;
                            }
                            else
                            {
                                // All four cache nodes take the database values and the file is
                                // saved, so calls until the new expiry skip the query. Example:
                                // cached expiry 09:00, database expiry 11:00, server time 10:00;
                                // the file gets 11:00, and calls before then read only the file.
                                xmlDoc.SelectSingleNode("xml").SelectSingleNode("Access_Token").InnerText = tOutInfo.access_token;
                                xmlDoc.SelectSingleNode("xml").SelectSingleNode("Access_YouXRQ").InnerText = tOutInfo.tokenVaildTime;
                                xmlDoc.SelectSingleNode("xml").SelectSingleNode("ticket").InnerText = tOutInfo.ticket;
                                xmlDoc.SelectSingleNode("xml").SelectSingleNode("ticket_wxcard").InnerText = tOutInfo.ticket_wxcard;
                                xmlDoc.Save(fileName);
                            }
                        }
                        else
                        {
                            // Cache still valid: every value comes from the file and no SQL runs;
                            // tokenVaildTime carries the raw expiry text.
                            tOutInfo.access_token = sAccessToken;
                            tOutInfo.ticket = xmlDoc.SelectSingleNode("xml").SelectSingleNode("ticket").InnerText;
                            tOutInfo.ticket_wxcard = xmlDoc.SelectSingleNode("xml").SelectSingleNode("ticket_wxcard").InnerText;
                            tOutInfo.tokenVaildTime = xmlDoc.SelectSingleNode("xml").SelectSingleNode("Access_YouXRQ").InnerText;
                        }
                    }

                }
                catch (Exception e)
                {
                    sErr = "微信服务处理出错";
                    // An exception after the connection opens sets the error status and info, is
                    // logged and the method returns, so data is never assigned, and the final
                    // error block below is skipped.
                    AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                    AppInterfaceData.info = sErr;
                    Log_Error.Error("普通服务号的accesstoken-1", "WeChatGetAccessToken", "iPublicId=" + iPublicId.ToString()+m_authId, e.ToString(), oCommand.CommandText);
                    return;
                }
                #endregion
            }
            finally
            {
                //释放资源
                oConn.Close();
            }

            //出错处理
            if (sErr.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                AppInterfaceData.info = sErr;
            }

            // Reached on success and in the expired-in-database case, where data holds an empty
            // access_token and apiStatus is already ERROR.
            AppInterfaceData.data = tOutInfo;
        }


        #endregion

        #region 更新对象操作
        /// <summary>
        /// 更新对象
        /// </summary>
        public static void WeChatSubmitAccessToken(out CrmAppInterface AppInterfaceData, AccessToken condition)
        {
            // Stores a new access token and tickets for condition.publicId in WX_PUBLIC and in the
            // matching XML cache file. It turns the token's lifetime in seconds into an absolute
            // expiry, and commits the database update only after the file has been saved.
            string sErr = string.Empty;
            string sLog = string.Empty;
            string sSubId = string.Empty;
            // This method never sets data; callers learn the outcome from apiStatus and info
            // alone.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            // The auth id only selects the cache file; the update goes through the shared CRMDB
            // entry, the same one WeChatGetAccessToken reads.
            string m_authId = BaseUtil.getMAuthid();
            DbConnection oConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand oCommand = oConn.CreateCommand();
            StringBuilder sbSQL = new StringBuilder();


            #region try-catch-finally
            try
            {
                try
                {
                    oConn.Open();
                }
                catch (Exception e)
                {
                    sErr = "微信服务处理出错";
                    {
                        AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                        AppInterfaceData.info = sErr;
                    }
                    // The whole condition object goes to the error log, not just the id.
                    Log_Error.Error("Exception-0", "WeChatSubmitAccessToken", condition, e.ToString(), oCommand.CommandText);
                    return;
                }
                #region try-catch
                try
                {

                    // The expiry starts from the database server's time, the clock
                    // WeChatGetAccessToken compares against. This query runs before the
                    // transaction begins.
                    DateTime tVailTime = BravaLia.Pub.DbUtils.GetDbServerTime(oCommand);
                    DbTransaction oTran = oConn.BeginTransaction();
                    try
                    {

                        // condition.tokenVaildTime is a lifetime in seconds, as text; 300 seconds
                        // are taken off so the stored expiry falls early. Example: server time
                        // 10:00:00 with "7200" gives 11:55:00. Non-numeric or null text makes
                        // int.Parse throw, which rolls back and reports an error.
                        tVailTime = tVailTime.AddSeconds(int.Parse(condition.tokenVaildTime) - 300);  // 设置提前

                        // The command is enlisted in the transaction before it executes;
                        // SqlClient, for one, refuses to run a command without it on a connection
                        // with an open transaction.
                        oCommand.Transaction = oTran;
                        oCommand.Parameters.Clear();
                        sbSQL.Length = 0;
                        sbSQL.Append("update WX_PUBLIC set ");
                        // Each SpellSqlParameter call names a parameter that the
                        // AddStrInputParameterAndValue call with the same name binds below, so the
                        // two lists must stay in step.
                        BravaLia.Pub.DbUtils.SpellSqlParameter(oConn, sbSQL, "ACCESSTOKEN=", "ACCESSTOKEN", "");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(oConn, sbSQL, ",TICKET=", "TICKET", "");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(oConn, sbSQL, ",TOKENTIME=", "TOKENTIME", "");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(oConn, sbSQL, ",APITICKET=", "APITICKET", "");
                        // publicId is appended into the SQL text rather than bound as a parameter.
                        sbSQL.Append(" where PUBLICID=").Append(condition.publicId);
                        oCommand.CommandText = sbSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + oCommand.CommandText + "\r\n");
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(oCommand, 200, "ACCESSTOKEN", condition.access_token, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(oCommand, 200, "TICKET", condition.ticket, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        // The expiry is bound as tVailTime.ToString(), the same text later written
                        // to Access_YouXRQ and parsed back by Convert.ToDateTime in
                        // WeChatGetAccessToken.
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(oCommand, 2000, "TOKENTIME", tVailTime.ToString(), CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(oCommand, 200, "APITICKET", condition.ticket_wxcard, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        // The affected row count is not checked: an unknown publicId updates
                        // nothing, and the file is still rewritten.
                        oCommand.ExecuteNonQuery();

                        if (sErr.Length > 0) oTran.Rollback();
                        else
                        {

                            // The file rewrite runs inside the transaction, before Commit. If the
                            // file is missing or cannot be saved, the exception reaches the inner
                            // catch and the database update is rolled back.
                            lock (lockobj)
                            {
                                // Same name rule as in WeChatGetAccessToken, so both methods
                                // address one file per account and auth id; the file must already
                                // exist.
                                String fileName = HttpContext.Current.Server.MapPath("~/XMLFile" + condition.publicId + (m_authId == "0" ? "" : "_") + m_authId+ ".xml");
                                StreamReader reader = new StreamReader(fileName, Encoding.UTF8);
                                XmlDocument xmlDoc = new XmlDocument();
                                xmlDoc.Load(reader);
                                reader.Close();
                                reader.Dispose();
                                xmlDoc.SelectSingleNode("xml").SelectSingleNode("Access_Token").InnerText = condition.access_token;
                                // The file gets the same adjusted expiry as TOKENTIME, keeping the
                                // cache and WX_PUBLIC in agreement.
                                xmlDoc.SelectSingleNode("xml").SelectSingleNode("Access_YouXRQ").InnerText = tVailTime.ToString();
                                xmlDoc.SelectSingleNode("xml").SelectSingleNode("ticket").InnerText = condition.ticket;
                                xmlDoc.SelectSingleNode("xml").SelectSingleNode("ticket_wxcard").InnerText = condition.ticket_wxcard;
                                xmlDoc.Save(fileName);
                            }
                            oTran.Commit();
                        }
                    }
                    catch (Exception e)
                    {
                        // Rollback undoes the update for any failure inside the transaction,
                        // including int.Parse and file errors.
                        oTran.Rollback();
                        sErr = "微信服务处理出错";
                        {
                            AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                            AppInterfaceData.info = sErr;
                        }
                        Log_Error.Error("Exception-1", "WeChatSubmitAccessToken", condition, e.ToString(), oCommand.CommandText);
                        return;
                    }
                }
                catch (Exception e)
                {
                    // The outer catch covers failures outside the transaction block, such as
                    // GetDbServerTime or BeginTransaction.
                    sErr = "微信服务处理出错";
                    {
                        AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                        AppInterfaceData.info = sErr;
                    }
                    Log_Error.Error("Exception-2", "WeChatSubmitAccessToken", condition, e.ToString(), oCommand.CommandText);
                    return;

                }
                #endregion
            }
            finally
            {
                //释放资源
                oConn.Close();
            }
            #endregion


            //出错处理
            if (sErr.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                AppInterfaceData.info = sErr;
            }

        }




        #endregion
        #region 查询对象操作
        /// <summary>
        /// 查询对象一条
        /// </summary>
        public static void WeChatGetappIdParam(out CrmAppInterface AppInterfaceData, Param_WeChatAPPID condition)
        {
            // Loads the app id, secret and EncodingAESKey for condition.publicId from WX_PUBLIC
            // into a new Param_WeChatAPPID; no other field of condition is read.
            string sErr = string.Empty;
            string sLog = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            int iPublicId = condition.publicId;
            string m_authId = BaseUtil.getMAuthid();

            Param_WeChatAPPID tOutInfo = new Param_WeChatAPPID();


            // Unlike the access-token methods, this uses the connection entry named CRMDB_ plus
            // the auth id. Example: auth id "3" gives CRMDB_3, so the query runs against whatever
            // database that entry names.
            DbConnection oConn = DbConnManager.GetDbConnection("CRMDB_" + m_authId);
            DbCommand oCommand = oConn.CreateCommand();
            DbDataReader dr = null;
            string sAccessToken = string.Empty;
            DateTime dY;
            StringBuilder sbSQL = new StringBuilder();

            try
            {



                try
                {
                    oConn.Open();
                }
                catch (Exception e)
                {
                    sErr = "微信服务处理出错";
                    AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                    AppInterfaceData.info = sErr;
                    // Connect and query failures share this log key; the query-failure entry also
                    // appends the auth id after the account id.
                    Log_Error.Error("普通服务号的 ", "WeChatGetappIdParam", "iPublicId=" + condition.publicId.ToString(), e.ToString(), oCommand.CommandText);
                    return;
                }
                #region try-catch
                try
                {          
                        sbSQL.Length = 0;
                        // Column order fixes the reader indexes 0 to 2 below.
                        sbSQL.Append(" select APPID,APPSECRET,ENCODINGAESKEY from WX_PUBLIC where PUBLICID=").Append(iPublicId);

                        oCommand.CommandText = sbSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + oCommand.CommandText + "\r\n");
                        dr = oCommand.ExecuteReader();
                        // publicId is copied into the result only when a row is found; with no
                        // row, the returned object keeps its defaults and the call still succeeds.
                        if (dr.Read())
                        {
                            tOutInfo.appId = DbUtils.GetString(dr, 0);
                            tOutInfo.appsecret = DbUtils.GetString(dr, 1);
                            tOutInfo.EncodingAESKey = DbUtils.GetString(dr, 2);
                            tOutInfo.publicId = iPublicId;
                        }
                        dr.Close();
                        oCommand.Parameters.Clear();
                }
                catch (Exception e)
                {
                    // A query failure sets the error status and info and returns without assigning
                    // data.
                    sErr = "微信服务处理出错";
                    AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                    AppInterfaceData.info = sErr;
                    Log_Error.Error("普通服务号的 ", "WeChatGetappIdParam", "iPublicId=" + condition.publicId.ToString()+m_authId, e.ToString(), oCommand.CommandText);
                    return;
                }
                #endregion
            }
            finally
            {
                //释放资源
                oConn.Close();
            }

            //出错处理
            if (sErr.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                AppInterfaceData.info = sErr;
            }

            // Set only when neither catch returned.
            AppInterfaceData.data = tOutInfo;
        }
        #endregion

        #region 查询对象操作
        /// <summary>
        /// 查询对象一条
        /// </summary>
        public static void WeChatGetAppid(out CrmAppInterface AppInterfaceData, int iPublicId, string m_authId)
        {
            // Looks up the authorizer's APPID in WX_AUTHORIZER by PUBLICID and returns it in data
            // as a plain string; appId stays empty when no row matches.
            string sErr = string.Empty;
            string sLog = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            string appId = string.Empty;


            // Reads through the shared CRMDB entry.
            DbConnection oConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand oCommand = oConn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sbSQL = new StringBuilder();

            try
            {
                try
                {
                    oConn.Open();
                }
                catch (Exception ex)
                {
                    sErr = "微信服务处理出错";
                    // A MyDbException is logged with its message only; any other exception also
                    // logs the current command text.
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                        AppInterfaceData.info = sErr;
                        sLog = sErr + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                        AppInterfaceData.info = sErr;
                        sLog = sErr + " " + ex.Message + " " + oCommand.CommandText;
                    }
                    // Errors go to CrmPubUtils.WriteErrorLog as time plus message, rather than
                    // through the Log_Error calls used by the methods above.
                    CrmPubUtils.WriteErrorLog("WeChatGetAccessToken:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sLog + "\r\n");
                    return;
                }
                #region try-catch
                try
                {
                    sbSQL.Length = 0;
                    // PUBLICID is appended as an int, and only the first row's APPID is used.
                    sbSQL.Append(" select APPID from WX_AUTHORIZER where PUBLICID=").Append(iPublicId);

                    oCommand.CommandText = sbSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + oCommand.CommandText + "\r\n");
                    dr = oCommand.ExecuteReader();
                    if (dr.Read())
                    {
                        appId = DbUtils.GetString(dr, 0);
                    }
                    dr.Close();
                    oCommand.Parameters.Clear();

                }
                catch (Exception ex)
                {
                    sErr = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                        AppInterfaceData.info = sErr;
                        sLog = sErr + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                        AppInterfaceData.info = sErr;
                        sLog = sErr + " " + ex.Message + " " + oCommand.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetAccessToken:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sLog + "\r\n");
                    return;
                }
                #endregion
            }
            finally
            {
                //释放资源
                oConn.Close();
            }

            //出错处理
            if (sErr.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                AppInterfaceData.info = sErr;
            }

            // data holds a string here, not an object, so callers must cast it accordingly.
            AppInterfaceData.data = appId;
        }

        #endregion

        #region 查询对象操作
        /// <summary>
        /// 查询对象一条
        /// </summary>
        public static void WeChatGetComponent_access_token(out CrmAppInterface AppInterfaceData)
        {
            // Reads the component token and its time text from WX_COMPONENT; with no rows, data
            // holds an AccessToken with its default fields.
            string sErr = string.Empty;
            string sLog = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            AccessToken tOutInfo = new AccessToken();


            DbConnection oConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand oCommand = oConn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sbSQL = new StringBuilder();

            try
            {
                try
                {
                    oConn.Open();
                }
                catch (Exception ex)
                {
                    sErr = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                        AppInterfaceData.info = sErr;
                        sLog = sErr + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                        AppInterfaceData.info = sErr;
                        sLog = sErr + " " + ex.Message + " " + oCommand.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetComponent_access_token:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sLog + "\r\n");
                    return;
                }
                #region try-catch
                try
                {
                    sbSQL.Length = 0;
                    // The query has no filter, so the token comes from whichever row the reader
                    // returns first.
                    sbSQL.Append(" select TOKEN,TIME from WX_COMPONENT");

                    oCommand.CommandText = sbSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + oCommand.CommandText + "\r\n");
                    dr = oCommand.ExecuteReader();
                    // Only TOKEN and TIME are mapped; the ticket fields of the AccessToken stay at
                    // their defaults.
                    if (dr.Read())
                    {
                        tOutInfo.access_token = DbUtils.GetString(dr, 0);
                        // TIME is returned as stored text with no expiry check, unlike
                        // WeChatGetAccessToken.
                        tOutInfo.tokenVaildTime = DbUtils.GetString(dr, 1);
                    }


                    dr.Close();
                    oCommand.Parameters.Clear();

                }
                catch (Exception ex)
                {
                    sErr = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                        AppInterfaceData.info = sErr;
                        sLog = sErr + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                        AppInterfaceData.info = sErr;
                        sLog = sErr + " " + ex.Message + " " + oCommand.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetComponent_access_token:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sLog + "\r\n");
                    return;
                }
                #endregion
            }
            finally
            {
                //释放资源
                oConn.Close();
            }

            //出错处理
            if (sErr.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                AppInterfaceData.info = sErr;
            }

            AppInterfaceData.data = tOutInfo;
        }

        #endregion

        #region 更新对象操作
        /// <summary>
        /// 更新对象
        /// </summary>
        public static void WeChatSubmitComponent_access_token(out CrmAppInterface AppInterfaceData, AccessToken condition)
        {
            // Stores the component token and time. It first updates every row of WX_COMPONENT, and
            // only when that touches no row does it insert one, so after the first call later
            // calls overwrite the existing row.
            string sErr = string.Empty;
            string sLog = string.Empty;
            string sSubId = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            // Writes through the CRMDB_0 entry, while WeChatGetComponent_access_token reads
            // through CRMDB; both entries must reach the same table for a stored token to be read
            // back.
            DbConnection oConn = DbConnManager.GetDbConnection("CRMDB_0");
            DbCommand oCommand = oConn.CreateCommand();
            StringBuilder sbSQL = new StringBuilder();
            #region try-catch-finally
            try
            {
                try
                {
                    oConn.Open();
                }
                catch (Exception ex)
                {
                    sErr = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                        AppInterfaceData.info = sErr;
                        sLog = sErr + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                        AppInterfaceData.info = sErr;
                        sLog = sErr + " " + ex.Message + " " + oCommand.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitComponent_access_token:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sLog + "\r\n");
                    return;
                }
                #region try-catch
                try
                {

                    // The update and the possible insert share one transaction and commit
                    // together.
                    DbTransaction oTran = oConn.BeginTransaction();
                    try
                    {

                        oCommand.Transaction = oTran;
                        oCommand.Parameters.Clear();
                        sbSQL.Length = 0;
                        sbSQL.Append("update WX_COMPONENT set ");
                        // The update has no WHERE clause, so every existing row receives the new
                        // TOKEN and TIME.
                        BravaLia.Pub.DbUtils.SpellSqlParameter(oConn, sbSQL, "TOKEN=", "TOKEN", "");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(oConn, sbSQL, ",TIME=", "TIME", "");
                        oCommand.CommandText = sbSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + oCommand.CommandText + "\r\n");
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(oCommand, 200, "TOKEN", condition.access_token, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        // condition.tokenVaildTime is stored exactly as given, unlike
                        // WeChatSubmitAccessToken, which turns seconds into an expiry date.
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(oCommand, 2000, "TIME", condition.tokenVaildTime, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        // Zero affected rows means the table has no row yet. Parameters are
                        // cleared and bound again for the insert because the statement text
                        // changes.
                        if (oCommand.ExecuteNonQuery() == 0)
                        {
                            oCommand.Parameters.Clear();
                            sbSQL.Length = 0;
                            sbSQL.Append("insert into WX_COMPONENT (TOKEN,TIME) ");
                            sbSQL.Append(" values(");
                            // The empty prefix puts the first placeholder right after "values(";
                            // the comma prefix separates the second.
                            BravaLia.Pub.DbUtils.SpellSqlParameter(oConn, sbSQL, "", "TOKEN", "");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(oConn, sbSQL, ",", "TIME", "");
                            sbSQL.Append(")");
                            oCommand.CommandText = sbSQL.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + oCommand.CommandText + "\r\n");
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(oCommand, 200, "TOKEN", condition.access_token, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(oCommand, 2000, "TIME", condition.tokenVaildTime, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            oCommand.ExecuteNonQuery();
                        }
                        if (sErr.Length > 0) oTran.Rollback();
                        else
                        {


                            oTran.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in either statement rolls both back.
                        oTran.Rollback();
                        sErr = "微信服务处理出错";
                        if (ex is MyDbException)
                        {
                            AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                            AppInterfaceData.info = sErr;
                            sLog = sErr + " " + ex.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                            AppInterfaceData.info = sErr;
                            sLog = sErr + " " + ex.Message + " " + oCommand.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatSubmitComponent_access_token:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sLog + "\r\n");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Reached when BeginTransaction itself fails.
                    sErr = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                        AppInterfaceData.info = sErr;
                        sLog = sErr + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                        AppInterfaceData.info = sErr;
                        sLog = sErr + " " + ex.Message + " " + oCommand.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitComponent_access_token:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sLog + "\r\n");
                    return;

                }
                #endregion
            }
            finally
            {
                //释放资源
                oConn.Close();
            }
            #endregion

            //出错处理
            if (sErr.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                AppInterfaceData.info = sErr;
            }

        }

        #endregion

        #region 查询对象操作
        /// <summary>
        /// 查询对象一条
        /// </summary>
        public static void WeChatGetRefesh_access_token(out CrmAppInterface AppInterfaceData, string publicid)
        {
            // Returns the authorizer record for one public account id: the access token, its time
            // text, the refresh token and APPID from WX_AUTHORIZER.
            string sErr = string.Empty;
            string sLog = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            Refesh_Token tOutInfo = new Refesh_Token();


            // Reads through CRMDB_0, the same entry WeChatSubmitRefesh_access_token writes
            // through.
            DbConnection oConn = DbConnManager.GetDbConnection("CRMDB_0");
            DbCommand oCommand = oConn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sbSQL = new StringBuilder();

            try
            {
                try
                {
                    oConn.Open();
                }
                catch (Exception ex)
                {
                    sErr = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                        AppInterfaceData.info = sErr;
                        sLog = sErr + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                        AppInterfaceData.info = sErr;
                        sLog = sErr + " " + ex.Message + " " + oCommand.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetRefesh_access_token:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sLog + "\r\n");
                    return;
                }
                #region try-catch
                try
                {
                    sbSQL.Length = 0;
                    sbSQL.Append(" select ACCESSTOKEN,TIME,REFESH_TOKEN,APPID from WX_AUTHORIZER");
                    // Unlike WeChatGetAppid, which appends the id as an int, this binds the id as
                    // a string parameter named PUBLICID. The placeholder and the binding below
                    // must use the same name.
                    BravaLia.Pub.DbUtils.SpellSqlParameter(oConn, sbSQL, " where PUBLICID=", "PUBLICID", "");

                    oCommand.CommandText = sbSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + oCommand.CommandText + "\r\n");
                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(oCommand, 200, "PUBLICID", publicid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    dr = oCommand.ExecuteReader();
                    // Only the first matching row is read; with none, the Refesh_Token keeps its
                    // defaults and the status is not set to error.
                    if (dr.Read())
                    {
                        tOutInfo.access_token = DbUtils.GetString(dr, 0);
                        tOutInfo.tokenVaildTime = DbUtils.GetString(dr, 1);
                        tOutInfo.refesh_token = DbUtils.GetString(dr, 2);
                        tOutInfo.appid = DbUtils.GetString(dr, 3);
                    }


                    dr.Close();
                    oCommand.Parameters.Clear();

                }
                catch (Exception ex)
                {
                    sErr = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                        AppInterfaceData.info = sErr;
                        sLog = sErr + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                        AppInterfaceData.info = sErr;
                        sLog = sErr + " " + ex.Message + " " + oCommand.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetRefesh_access_token:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sLog + "\r\n");
                    return;
                }
                #endregion
            }
            finally
            {
                //释放资源
                oConn.Close();
            }

            //出错处理
            if (sErr.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                AppInterfaceData.info = sErr;
            }

            // data is assigned whether or not a row was found.
            AppInterfaceData.data = tOutInfo;
        }

        #endregion

        #region 更新对象操作
        /// <summary>
        /// 更新对象
        /// </summary>
        public static void WeChatSubmitRefesh_access_token(out CrmAppInterface AppInterfaceData, Refesh_Token condition)
        {
            // Saves authorizer tokens. It updates rows matching condition.appid, or also
            // condition.publicid when that is non-empty, and inserts a new row when the update
            // touches none; all writes share one transaction.
            string sErr = string.Empty;
            string sLog = string.Empty;
            string sSubId = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DbConnection oConn = DbConnManager.GetDbConnection("CRMDB_0");
            DbCommand oCommand = oConn.CreateCommand();
            StringBuilder sbSQL = new StringBuilder();
            #region try-catch-finally
            try
            {
                try
                {
                    oConn.Open();
                }
                catch (Exception ex)
                {
                    sErr = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                        AppInterfaceData.info = sErr;
                        sLog = sErr + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                        AppInterfaceData.info = sErr;
                        sLog = sErr + " " + ex.Message + " " + oCommand.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitRefesh_access_token:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sLog + "\r\n");
                    return;
                }
                #region try-catch
                try
                {

                    DbTransaction oTran = oConn.BeginTransaction();
                    try
                    {

                        oCommand.Transaction = oTran;
                        oCommand.Parameters.Clear();
                        sbSQL.Length = 0;
                        // Only ACCESSTOKEN, TIME and REFESH_TOKEN change; APPID and PUBLICID serve
                        // as match keys and are never rewritten by the update.
                        sbSQL.Append("update WX_AUTHORIZER set ");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(oConn, sbSQL, "ACCESSTOKEN=", "ACCESSTOKEN", "");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(oConn, sbSQL, ",TIME=", "TIME", "");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(oConn, sbSQL, ",REFESH_TOKEN=", "REFESH_TOKEN", "");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(oConn, sbSQL, " where APPID=", "APPID", "");
                        // With a publicid, the filter becomes APPID or PUBLICID, so a row found by
                        // either key is updated, and more than one row can be. A null publicid
                        // throws on Length here, which rolls back and reports an error.
                        if (condition.publicid.Length > 0)
                            BravaLia.Pub.DbUtils.SpellSqlParameter(oConn, sbSQL, " or PUBLICID=", "PUBLICID", "");
                        oCommand.CommandText = sbSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + oCommand.CommandText + "\r\n");
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(oCommand, 200, "ACCESSTOKEN", condition.access_token, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(oCommand, 2000, "TIME", condition.tokenVaildTime, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(oCommand, 200, "REFESH_TOKEN", condition.refesh_token, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(oCommand, 200, "APPID", condition.appid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        // PUBLICID is bound only when its placeholder was added above; both checks
                        // test the same condition, so placeholders and parameters stay paired.
                        if (condition.publicid.Length > 0)
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(oCommand, 200, "PUBLICID", condition.publicid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        // When no row matches, a new row is inserted, with PUBLICID when one is
                        // given.
                        if (oCommand.ExecuteNonQuery() == 0)
                        {
                            oCommand.Parameters.Clear();
                            sbSQL.Length = 0;
                            // Parameters were cleared above, so the insert binds its own values,
                            // adding PUBLICID when one is given.
                            sbSQL.Append("insert into WX_AUTHORIZER (ACCESSTOKEN,TIME,REFESH_TOKEN,APPID" + (condition.publicid.Length > 0 ? ",PUBLICID" : "") + ") ");
                            sbSQL.Append(" values(");
                            // Placeholder order must match the column list built above:
                            // ACCESSTOKEN, TIME, REFESH_TOKEN, APPID, then PUBLICID when present.
                            BravaLia.Pub.DbUtils.SpellSqlParameter(oConn, sbSQL, "", "ACCESSTOKEN", "");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(oConn, sbSQL, ",", "TIME", "");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(oConn, sbSQL, ",", "REFESH_TOKEN", "");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(oConn, sbSQL, ",", "APPID", "");
                            if (condition.publicid.Length > 0)
                                BravaLia.Pub.DbUtils.SpellSqlParameter(oConn, sbSQL, ",", "PUBLICID", "");
                            sbSQL.Append(")");
                            oCommand.CommandText = sbSQL.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + oCommand.CommandText + "\r\n");
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(oCommand, 200, "ACCESSTOKEN", condition.access_token, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(oCommand, 2000, "TIME", condition.tokenVaildTime, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(oCommand, 200, "REFESH_TOKEN", condition.refesh_token, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(oCommand, 200, "APPID", condition.appid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            if (condition.publicid.Length > 0)
                                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(oCommand, 200, "PUBLICID", condition.publicid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            oCommand.ExecuteNonQuery();
                        }
                        if (sErr.Length > 0) oTran.Rollback();
                        else
                        {


                            oTran.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in either the update or the insert rolls back both, so a
                        // partial write is never kept.
                        oTran.Rollback();
                        sErr = "微信服务处理出错";
                        if (ex is MyDbException)
                        {
                            AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                            AppInterfaceData.info = sErr;
                            sLog = sErr + " " + ex.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                            AppInterfaceData.info = sErr;
                            sLog = sErr + " " + ex.Message + " " + oCommand.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatSubmitRefesh_access_token:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sLog + "\r\n");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Reached when BeginTransaction itself fails, before any statement runs.
                    sErr = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                        AppInterfaceData.info = sErr;
                        sLog = sErr + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                        AppInterfaceData.info = sErr;
                        sLog = sErr + " " + ex.Message + " " + oCommand.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitRefesh_access_token:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sLog + "\r\n");
                    return;

                }
                #endregion
            }
            finally
            {
                //释放资源
                oConn.Close();
            }
            #endregion


            //出错处理
            if (sErr.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)ENU_APISTATUS.ERROR;
                AppInterfaceData.info = sErr;
            }

        }

        #endregion

    }
}
