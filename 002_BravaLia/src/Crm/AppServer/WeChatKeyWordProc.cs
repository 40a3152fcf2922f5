/*
 * Handles incoming WeChat messages and follow events for a public account against the CRMDB
 * database. WeChatSubmitKeyWord records an ask id and text that the caller already knows in
 * WX_WORD_ZLOG. The two LoadBalance methods first load the account's active reply keywords, either
 * from the cache entry "WeChat_GetAskKeys" that they share or from WX_ASKRESPONDDATA, pick one of
 * them and fetch its answer through WeChatAskAnswerProc on the same open command. Each method
 * opens its own connection, writes inside a transaction and reports through the out
 * CrmAppInterface: apiStatus 0 on success, or 1 with info set on failure.
 */
using EVVONEX.Pub;
using BravaLia.Pub;
using CRMAppServerProc.Cache;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace BravaLia.Crm.AppServer
{
    public class WeChatKeyWordProc
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example
        /// O'Neil becomes O''Neil. A null comes back as null, which StringBuilder.Append writes as
        /// nothing, so the literal becomes ''.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Writes one keyword log row from values the caller has already resolved (ask id, ask text
        /// and message) without any keyword lookup. The outcome is reported only through
        /// AppInterfaceData.
        /// </summary>
        public static void WeChatSubmitKeyWord(out CrmAppInterface AppInterfaceData, WeChatKeyWordData condition)
        {
            string sErrMsg = string.Empty;
            string sLog = string.Empty;
            string seqValue = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            // The command is created before Open so that the catch below can still read its
            // CommandText when building the log line.
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder strSql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception exSys)
            {
                sErrMsg = "微信服务处理出错";
                // For database-layer exceptions only the message is logged; any other exception
                // also gets the command text appended.
                if (exSys is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrMsg;
                    sLog = sErrMsg + " " + exSys.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrMsg;
                    sLog = sErrMsg + " " + exSys.Message + " " + cmd.CommandText;
                }
                // The error log line carries the openid and the local time, so a failure can be
                // tied to the user who sent the message.
                CrmPubUtils.WriteErrorLog("WeChatSubmitKeyWord:openid=" + condition.sOpenId + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sLog + "\r\n");
                return;
            }
            try
            {
                // DJSJ values take the database server clock, so every application server writes
                // times from the same clock; the local DateTime.Now appears only in log text.
                DateTime dbserverTime = DbUtils.GetDbServerTime(cmd);
                #region
                string sAsk = condition.sAsk;
                // Convert.ToInt32 turns a null sAskId into 0, but it throws on non-numeric text
                // such as "abc"; that exception lands in the outer catch and is reported as a
                // service error.
                int iAskId = Convert.ToInt32(condition.sAskId);
                string sMsg = condition.sContent;
                string sOpenId = condition.sOpenId;
                int iPublicId = condition.iPublicId;
                #endregion


                int iSeq = SeqGenerator.GetSeq("CRMDB", "WX_WORD_ZLOG", 1);

                DbTransaction trans = conn.BeginTransaction();
                try
                {
                    // The command must be enlisted in the transaction before it executes. The same
                    // command object is reused for every statement, which is why Parameters and
                    // strSql are reset first.
                    cmd.Transaction = trans;
                    #region insert WX_WORD_ZLOG
                    cmd.Parameters.Clear();
                    strSql.Length = 0;
                    strSql.Append("insert into WX_WORD_ZLOG(ID,ASKID,ASK,MSG,DJSJ,OPENID,PUBLICID)");
                    strSql.Append("values(");
                    strSql.Append("").Append(iSeq);
                    strSql.Append(",").Append(iAskId);
                    // ASK, MSG and DJSJ are written as parameter placeholders by
                    // SpellSqlParameter, and each one needs a parameter of the same name added
                    // before ExecuteNonQuery. The numeric ids and the escaped openid go straight
                    // into the SQL text.
                    DbUtils.SpellSqlParameter(conn, strSql, ",", "ASK", "");
                    DbUtils.SpellSqlParameter(conn, strSql, ",", "MSG", "");
                    DbUtils.SpellSqlParameter(conn, strSql, ",", "DJSJ", "");
                    strSql.Append(",'").Append(EscapeSqlText(sOpenId)).Append("'");
                    strSql.Append(",").Append(iPublicId);
                    strSql.Append(")");

                    cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    // Values are bound with maximum lengths of 200 and 2000 and the
                    // DbCharSetIsNotChinese flag, the same settings the other insert paths use.
                    DbUtils.AddStrInputParameterAndValue(cmd, 200, "ASK", sAsk, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    DbUtils.AddStrInputParameterAndValue(cmd, 2000, "MSG", sMsg, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbserverTime);

                    cmd.ExecuteNonQuery();
                    #endregion

                    if (sErrMsg.Length > 0)
                    {
                        trans.Rollback();
                    }
                    else
                    {
                        // On success the response carries a fixed confirmation text as data, with
                        // apiStatus 0.
                        seqValue = "关键词记录成功";
                        trans.Commit();
                        AppInterfaceData.apiStatus = 0;
                        AppInterfaceData.data = seqValue;
                    }
                }
                catch (Exception exSys)
                {
                    // Any failure during the insert is rolled back before it is reported. The
                    // return still runs the outer finally, so the connection is closed.
                    trans.Rollback();
                    sErrMsg = "微信服务处理出错";
                    if (exSys is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sErrMsg;
                        sLog = sErrMsg + " " + exSys.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sErrMsg;
                        sLog = sErrMsg + " " + exSys.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitKeyWord:openid=" + condition.sOpenId + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sLog + "\r\n");
                    return;
                }
            }
            catch (Exception exSys)
            {
                sErrMsg = "微信服务处理出错";
                if (exSys is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrMsg;
                    sLog = sErrMsg + " " + exSys.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrMsg;
                    sLog = sErrMsg + " " + exSys.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitKeyWord:openid=" + condition.sOpenId + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sLog + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }
            // Only paths that did not return reach this point. sErrMsg is empty after a commit, so
            // a successful response is left unchanged.
            if (sErrMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sErrMsg;
            }
        }

        /// <summary>
        /// Picks the reply for an incoming message. It takes the first active keyword contained in
        /// the text, or else the account's type-3 default. It then loads that item's answer and
        /// logs only keyword hits, not defaults.
        /// </summary>
        public static void WeChatSubmitKeyWordLoadBalance(out CrmAppInterface AppInterfaceData, WeChatKeyWordData condition)
        {
            string sErrMsg = string.Empty;
            string sLog = string.Empty;
            WeChat_AskItem item = null;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder strSql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception exSys)
            {
                sErrMsg = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sErrMsg;
                // Log_Error receives the whole condition object and the full exception text, not
                // just the message.
                Log_Error.Error("负载均衡查询关键字回复", "WeChatSubmitKeyWordLoadBalance-conn.Open", condition, exSys.ToString(), cmd.CommandText);
                return;
            }
            try
            {
                DateTime dbserverTime = DbUtils.GetDbServerTime(cmd);
                #region
                string sOpenId = condition.sOpenId;
                int iPublicId = condition.iPublicId;
                string sContent = condition.sContent;
                #endregion

                WeChat_AskItem_Resp defaultAsk = null;
                // The keyword list is cached under "WeChat_GetAskKeys" with the account id as its
                // sub-key; iPublicId.ToString() is never blank, so the id text is always that
                // sub-key. The subscribe method reads and fills the same entry, so whichever
                // method runs first loads the list for both.
                List<WeChat_AskItem_Resp> AskItem = CacheManager
                    .GetCache<List<WeChat_AskItem_Resp>>("WeChat_GetAskKeys", !string.IsNullOrWhiteSpace(iPublicId.ToString()) ? iPublicId.ToString() : "");
                if (AskItem == null || AskItem.Count == 0)
                {
                    cmd.Parameters.Clear();
                    strSql.Length = 0;
                    // On a cache miss, active rows (STATUS=1) for this account are read. The id is
                    // an int, so appending it to the SQL text needs no escaping.
                    strSql.Append(" select ASKID,ASK,TYPE from WX_ASKRESPONDDATA where STATUS=1 and PUBLICID=").Append(iPublicId);
                    cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        if (AskItem == null)
                        {
                            AskItem = new List<WeChat_AskItem_Resp>();
                        }
                        // Each row is added to the list before its fields are read. If a read
                        // throws, the partly filled list is abandoned and never cached.
                        WeChat_AskItem_Resp it = new WeChat_AskItem_Resp();
                        AskItem.Add(it);
                        #region  取ITEM赋默认值，取反utf8解码
                        it.iAskid = DbUtils.GetInt(dr, 0);
                        it.sAsk = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        it.iType = DbUtils.GetInt(dr, 2);
                        // While reading, the last type-3 row seen becomes defaultAsk. On a cache
                        // hit defaultAsk stays null, and the fallback below takes the first type-3
                        // item in the list instead.
                        if (it.iType == 3)
                        {
                            defaultAsk = it;
                        }
                        #endregion
                    }
                    dr.Close();
                    cmd.Parameters.Clear();
                    // Only a non-empty list is cached, with a lifetime argument of 15, so an
                    // account with no active keywords queries the table on every call.
                    if (AskItem != null && AskItem.Count > 0)
                    {
                        CacheManager.AddCache("WeChat_GetAskKeys", 15, AskItem, iPublicId.ToString());
                    }
                }
                // A missing or empty list at this point means the account has no active keywords,
                // so the call ends with apiStatus 1 and the info text set.
                if (AskItem == null || AskItem.Count == 0)
                {
                    sErrMsg = "未定义回复关键词";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrMsg;
                    return;
                }

                WeChat_AskItem_Resp itemData = null;
                // Matching is by substring, in list order. With the content "price list please"
                // and the asks ["hours", "price", "list"], "hours" is not found and "price" is
                // found at index 0, so "price" wins even though "list" also matches. Empty asks
                // are skipped because IndexOf of an empty string returns 0 and would match every
                // message. When any ask is non-empty, a null sContent throws here and is reported
                // through the outer catch.
                if (AskItem.Any(o => !string.IsNullOrEmpty(o.sAsk) && sContent.IndexOf(o.sAsk) >= 0))
                {
                    itemData = AskItem.First(o => !string.IsNullOrEmpty(o.sAsk) && sContent.IndexOf(o.sAsk) >= 0);
                }
                // With no keyword hit, the type-3 item serves as the default reply. If the account
                // has none, the call fails below with info set.
                if (itemData == null)
                {
                    if (defaultAsk != null)
                    {
                        itemData = defaultAsk;
                    }
                    else if (AskItem.Any(o => o.iType == 3))
                    {
                        itemData = AskItem.First(o => o.iType == 3);
                    }
                }
                if (itemData == null)
                {
                    sErrMsg = "未找到回复关键词内容";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrMsg;
                    return;
                }

                // The answer is built with the same open command and connection. The callee's
                // sErrMsg is not kept: it is overwritten on failure and cleared just below on
                // success.
                if (!WeChatAskAnswerProc.WeChatGetAnswerInfoByAskId(cmd, iPublicId, itemData.iAskid, out item, out sErrMsg) || item == null)
                {
                    sErrMsg = "回复关键词内容生成失败！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrMsg;
                    return;
                }

                sErrMsg = string.Empty;
                // Default (type-3) replies are not written to WX_WORD_ZLOG. Only real keyword hits
                // are logged, with the matched ask as ASK and the full incoming content as MSG.
                if (!(itemData.iType == 3))
                {
                    int iSeq = SeqGenerator.GetSeq("CRMDB", "WX_WORD_ZLOG", 1);

                    DbTransaction trans = conn.BeginTransaction();
                    try
                    {
                        cmd.Transaction = trans;
                        #region insert WX_WORD_ZLOG
                        cmd.Parameters.Clear();
                        strSql.Length = 0;
                        strSql.Append("insert into WX_WORD_ZLOG(ID,ASKID,ASK,MSG,DJSJ,OPENID,PUBLICID)");
                        strSql.Append("values(");
                        strSql.Append("").Append(iSeq);
                        strSql.Append(",").Append(itemData.iAskid);
                        DbUtils.SpellSqlParameter(conn, strSql, ",", "ASK", "");
                        DbUtils.SpellSqlParameter(conn, strSql, ",", "MSG", "");
                        DbUtils.SpellSqlParameter(conn, strSql, ",", "DJSJ", "");
                        strSql.Append(",'").Append(EscapeSqlText(sOpenId)).Append("'");
                        strSql.Append(",").Append(iPublicId);
                        strSql.Append(")");

                        cmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                        DbUtils.AddStrInputParameterAndValue(cmd, 200, "ASK", itemData.sAsk, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        DbUtils.AddStrInputParameterAndValue(cmd, 2000, "MSG", sContent, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbserverTime);

                        cmd.ExecuteNonQuery();
                        #endregion

                        if (sErrMsg.Length > 0)
                        {
                            trans.Rollback();
                        }
                        else
                        {
                            trans.Commit();
                        }

                    }
                    catch (Exception exSys)
                    {
                        // A failed log insert is rolled back and logged, and the method then
                        // returns before the answer is placed in AppInterfaceData.data.
                        trans.Rollback();
                        Log_Error.Error("负载均衡查询关键字回复-数据异常", "WeChatSubmitKeyWordLoadBalance-db", condition, exSys.ToString(), cmd.CommandText);
                        return;
                    }
                }
                // Success is reported whenever an answer was found, whether or not a log row was
                // written.
                AppInterfaceData.apiStatus = 0;
                AppInterfaceData.data = item;
            }
            catch (Exception exSys)
            {
                sErrMsg = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sErrMsg;
                Log_Error.Error("负载均衡查询关键字回复-程序异常", "WeChatSubmitKeyWordLoadBalance-all", condition, exSys.ToString(), cmd.CommandText);
                return;
            }
            finally
            {
                conn.Close();
            }
            // sErrMsg was cleared after the answer lookup, so a response that reaches this point
            // after a commit is left as it is.
            if (sErrMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sErrMsg;
            }
        }

        /// <summary>
        /// Handles a follow event. It picks the account's type-2 reply and loads its answer. Then,
        /// in one transaction, it logs the reply, marks the user as following in WX_USER and
        /// records the unionid-to-openid pair in WX_UNION.
        /// </summary>
        public static void WeChatSubmitSubscribeLoadBalance(out CrmAppInterface AppInterfaceData, WeChatSubcribeData condition)
        {
            string sErrMsg = string.Empty;
            string sLog = string.Empty;
            WeChat_AskItem item = null;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);


            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder strSql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception exSys)
            {
                sErrMsg = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sErrMsg;
                Log_Error.Error("负载均衡查询关注回复", "WeChatSubmitSubscribeLoadBalance-conn.Open", condition, exSys.ToString(), cmd.CommandText);
                return;
            }
            try
            {
                DateTime dbserverTime = DbUtils.GetDbServerTime(cmd);
                #region
                string sOpenId = condition.sOpenId;
                int iPublicId = condition.iPublicId;
                #endregion

                WeChat_AskItem_Resp defaultAsk = null;
                // Shares the keyword cache entry with WeChatSubmitKeyWordLoadBalance; only the
                // type treated as the default differs (2 here, 3 there).
                List<WeChat_AskItem_Resp> AskItem = CacheManager
                    .GetCache<List<WeChat_AskItem_Resp>>("WeChat_GetAskKeys", !string.IsNullOrWhiteSpace(iPublicId.ToString()) ? iPublicId.ToString() : "");
                if (AskItem == null || AskItem.Count == 0)
                {
                    cmd.Parameters.Clear();
                    strSql.Length = 0;
                    strSql.Append(" select ASKID,ASK,TYPE from WX_ASKRESPONDDATA where STATUS=1 and PUBLICID=").Append(iPublicId);
                    cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        if (AskItem == null)
                        {
                            AskItem = new List<WeChat_AskItem_Resp>();
                        }
                        WeChat_AskItem_Resp it = new WeChat_AskItem_Resp();
                        AskItem.Add(it);
                        #region  取ITEM赋默认值，取反utf8解码
                        it.iAskid = DbUtils.GetInt(dr, 0);
                        it.sAsk = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        it.iType = DbUtils.GetInt(dr, 2);
                        // The last type-2 row read becomes defaultAsk. On a cache hit it stays
                        // null, and the first type-2 item in the list is used instead.
                        if (it.iType == 2)
                        {
                            defaultAsk = it;
                        }
                        #endregion
                    }
                    dr.Close();
                    cmd.Parameters.Clear();
                    if (AskItem != null && AskItem.Count > 0)
                    {
                        CacheManager.AddCache("WeChat_GetAskKeys", 15, AskItem, iPublicId.ToString());
                    }
                }
                if (AskItem == null || AskItem.Count == 0)
                {
                    sErrMsg = "未定义关注回复关键词";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrMsg;
                    return;
                }

                WeChat_AskItem_Resp itemData = null;
                // A follow event has no text to match, so the reply can only be a type-2 item; an
                // account without one fails with info set.
                if (itemData == null)
                {
                    if (defaultAsk != null)
                    {
                        itemData = defaultAsk;
                    }
                    else if (AskItem.Any(o => o.iType == 2))
                    {
                        itemData = AskItem.First(o => o.iType == 2);
                    }
                }
                if (itemData == null)
                {
                    sErrMsg = "未找到回复关键词内容";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrMsg;
                    return;
                }

                if (!WeChatAskAnswerProc.WeChatGetAnswerInfoByAskId(cmd, iPublicId, itemData.iAskid, out item, out sErrMsg) || item == null)
                {
                    sErrMsg = "关注回复关键词内容生成失败！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrMsg;
                    return;
                }

                sErrMsg = string.Empty;

                #region 关注时记录关键字日志
                // All writes from here on share one transaction, so a failure in the log insert,
                // the user upsert or the union upsert undoes all of them.
                int iSeqZLog = SeqGenerator.GetSeq("CRMDB", "WX_WORD_ZLOG", 1);
                DbTransaction trans = conn.BeginTransaction();
                try
                {
                    cmd.Transaction = trans;
                    if (!(itemData.iType == 3))
                    {
                        #region insert WX_WORD_ZLOG
                        cmd.Parameters.Clear();
                        strSql.Length = 0;
                        strSql.Append("insert into WX_WORD_ZLOG(ID,ASKID,ASK,MSG,DJSJ,OPENID,PUBLICID)");
                        strSql.Append("values(");
                        strSql.Append("").Append(iSeqZLog);
                        strSql.Append(",").Append(itemData.iAskid);
                        DbUtils.SpellSqlParameter(conn, strSql, ",", "ASK", "");
                        DbUtils.SpellSqlParameter(conn, strSql, ",", "MSG", "");
                        DbUtils.SpellSqlParameter(conn, strSql, ",", "DJSJ", "");
                        strSql.Append(",'").Append(EscapeSqlText(sOpenId)).Append("'");
                        strSql.Append(",").Append(iPublicId);
                        strSql.Append(")");

                        cmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                        DbUtils.AddStrInputParameterAndValue(cmd, 200, "ASK", itemData.sAsk, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        // MSG is bound as an empty string because a follow event carries no
                        // message text.
                        DbUtils.AddStrInputParameterAndValue(cmd, 2000, "MSG", "", CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbserverTime);

                        cmd.ExecuteNonQuery();
                        #endregion
                    }
                    #region 关注时增加或修改wx_user
                    // A WX_NO number is drawn before it is known whether a user row must be
                    // inserted. PadLeft pads to at least six digits: 42 becomes "000042", while
                    // 1234567 stays seven digits.
                    int iSeqUserNo = SeqGenerator.GetSeq("CRMDB", "WX_NO", 1);
                    string sUserNo = iSeqUserNo.ToString().PadLeft(6, '0');
                    //status=1 已关注
                    #region update
                    cmd.Parameters.Clear();
                    strSql.Length = 0;
                    // The update matches on OPENID alone, not PUBLICID, and sets DJSJ to the
                    // server time. Zero affected rows means the openid has no user row yet, which
                    // triggers the insert.
                    strSql.Append(" update WX_USER set STATUS=1");
                    DbUtils.SpellSqlParameter(conn, strSql, ",", "DJSJ", "=");
                    strSql.Append(" where OPENID='").Append(EscapeSqlText(sOpenId)).Append("'");
                    cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbserverTime);

                    if (cmd.ExecuteNonQuery() == 0)//不存在记录，就增加
                    {
                        #region insert
                        cmd.Parameters.Clear();
                        strSql.Length = 0;
                        // New users are stored with STATUS 1 and the padded WX_NO. DJSJ is bound
                        // again because Parameters were cleared after the update.
                        strSql.Append(" insert into WX_USER(OPENID,PUBLICID,STATUS,DJSJ,WX_NO)");
                        strSql.Append("values(");
                        strSql.Append("'").Append(EscapeSqlText(sOpenId)).Append("'");
                        strSql.Append(",").Append(iPublicId);
                        strSql.Append(",1");
                        DbUtils.SpellSqlParameter(conn, strSql, ",", "DJSJ", "");
                        strSql.Append(",'").Append(sUserNo).Append("'");
                        strSql.Append(")");

                        cmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbserverTime);

                        cmd.ExecuteNonQuery();
                        #endregion
                    }
                    #endregion
                    #endregion

                    #region 增加微信unionid对应
                    cmd.Parameters.Clear();
                    strSql.Length = 0;
                    // The update sets OPENID and rewrites UNIONID to the value it already matched
                    // on, keyed by unionid and account; if no row is updated, a new pair is
                    // inserted. A null sUnionId escapes to an empty '' literal.
                    strSql.Append("update WX_UNION set OPENID='").Append(EscapeSqlText(sOpenId)).Append("'");
                    strSql.Append(" , UNIONID='").Append(EscapeSqlText(condition.sUnionId)).Append("'");
                    strSql.Append(" where UNIONID='").Append(EscapeSqlText(condition.sUnionId)).Append("'");
                    strSql.Append(" and PUBLICID=").Append(condition.iPublicId);
                    cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    if (cmd.ExecuteNonQuery() == 0)//不存在记录，就增加
                    {
                        #region insert
                        // Parameters are not cleared here; the update above added none, so the
                        // insert runs with an empty parameter list.
                        strSql.Length = 0;
                        strSql.Append("insert into WX_UNION(UNIONID,OPENID,PUBLICID)");
                        strSql.Append(" values ('").Append(EscapeSqlText(condition.sUnionId)).Append("',");
                        strSql.Append(" '").Append(EscapeSqlText(sOpenId)).Append("',").Append(condition.iPublicId).Append(")");
                        cmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                        cmd.ExecuteNonQuery();
                        #endregion
                    }
                    #endregion
                    if (sErrMsg.Length > 0)
                        trans.Rollback();
                    else
                    {
                        trans.Commit();
                        AppInterfaceData.apiStatus = 0;
                    }
                }
                catch (Exception exSys)
                {
                    // The rollback covers all three write groups. This error goes to the text log
                    // with the openid, whereas the method's other failures go through Log_Error.
                    trans.Rollback();
                    sErrMsg = "微信服务处理出错";
                    if (exSys is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sErrMsg;
                        sLog = sErrMsg + " " + exSys.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sErrMsg;
                        sLog = sErrMsg + " " + exSys.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitSubscribeLoadBalance:openid=" + condition.sOpenId + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sLog + "\r\n");
                    return;
                }
                #endregion

                // apiStatus was already set when the transaction committed; the answer loaded
                // before the transaction becomes the response data.
                AppInterfaceData.apiStatus = 0;
                AppInterfaceData.data = item;
            }
            catch (Exception exSys)
            {
                sErrMsg = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sErrMsg;
                Log_Error.Error("负载均衡查询关注回复-程序异常", "WeChatSubmitSubscribeLoadBalance-all", condition, exSys.ToString(), cmd.CommandText);
                return;
            }
            finally
            {
                conn.Close();
            }
            if (sErrMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sErrMsg;
            }
        }
    }
}
