/*
 * Builds WeChat keyword auto-replies from the CRM database. WeChatGetAnswerInfoByAskId reads one
 * keyword with its answer row and message type. When the type is news it also loads the ordered
 * articles, then turns the result into reply XML through WeChatMenuProc.Send_WX_Menu_Nbdm. Both
 * public list methods go through LoadAnswerList, which opens its own CRMDB connection, collects
 * the account's active keywords and calls the single-keyword method for each one on a single
 * shared command. Only the scheduled variant also stores the keyword list in the cache.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using BravaLia.Pub;
using CRMAppServerProc.Cache;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 关键词回复：按 ASKID 取 WX_ANSWER（消息类型 WX_ANSWERGZDEF.TYPE）及图文 WX_ANSWERITEM，
    /// 用与菜单回复相同的 XML 生成（WeChatMenuProc.Send_WX_Menu_Nbdm）。
    /// </summary>
    public class WeChatAskAnswerProc
    {
        /// <summary>
        /// 取一个关键词的回复；找不到回复或生成的 XML 为空时返回 false。
        /// </summary>
        public static bool WeChatGetAnswerInfoByAskId(DbCommand cmd, int iPublicId, int iAskId, out WeChat_AskItem item, out string sErrMsg)
        {
            // Works on the caller's command and its already-open connection, and clears parameters
            // before each query so earlier bindings do not carry over.
            item = null;
            sErrMsg = string.Empty;
            DbConnection conn = cmd.Connection;
            StringBuilder sql = new StringBuilder();
            WeChat_AskItem ask = new WeChat_AskItem();
            Menu_Out answer = new Menu_Out();
            answer.Articles = new List<WeChat_ResponseType_NewsItem>();

            cmd.Parameters.Clear();
            // A single join of the keyword, answer and answer-type tables, filtered by ask id and
            // public account; only the first matching row is read.
            sql.Append("select A.ASK,A.TYPE,B.ANSWER,B.MUSICURL,C.TYPE,B.TITLE,B.DESCRIPTION,B.WX_MID");
            sql.Append(" from WX_ASKRESPONDDATA A,WX_ANSWER B,WX_ANSWERGZDEF C where A.ASKID=B.ASKID and B.GZJLBH=C.JLBH");
            DbUtils.SpellSqlParameter(conn, sql, " and ", "A.ASKID", "=", "ASKID");
            DbUtils.SpellSqlParameter(conn, sql, " and ", "A.PUBLICID", "=", "PUBLICID");
            cmd.CommandText = sql.ToString();
            DbUtils.AddIntInputParameterAndValue(cmd, "ASKID", iAskId);
            DbUtils.AddIntInputParameterAndValue(cmd, "PUBLICID", iPublicId);
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbDataReader dr = cmd.ExecuteReader();
            bool found = dr.Read();
            if (found)
            {
                ask.iAskid = iAskId;
                // Text columns are read with the configured charset flag and length caps of 100 or
                // 200, while the type, message type and media id are read plain.
                ask.sAsk = DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                ask.iType = DbUtils.GetInt(dr, 1);
                answer.sText = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                answer.sMusic_url = DbUtils.GetString(dr, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                answer.sWeChat_MsgType = DbUtils.GetString(dr, 4);
                answer.sWeChat_Title = DbUtils.GetString(dr, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                answer.sWeChat_Description = DbUtils.GetString(dr, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                answer.sWeChat_Musicid = DbUtils.GetString(dr, 7);
            }
            // The reader is closed before any further query, because the same command is reused
            // for the article lookup and by the caller's loop.
            dr.Close();
            if (!found)
            {
                // Parameters are also cleared on this exit, so a caller looping over keywords can
                // reuse the command.
                cmd.Parameters.Clear();
                sErrMsg = "未找到回复关键词内容";
                return false;
            }

            // Only the news type loads articles; every other type passes an empty Articles list to
            // the XML builder.
            if (answer.sWeChat_MsgType == "news")
            {
                cmd.Parameters.Clear();
                sql.Length = 0;
                sql.Append("select TITLE,DESCRIPTION,URL,PIC_URL from WX_ANSWERITEM where ");
                DbUtils.SpellSqlParameter(conn, sql, "", "ASKID", "=");
                sql.Append(" order by INX");
                cmd.CommandText = sql.ToString();
                DbUtils.AddIntInputParameterAndValue(cmd, "ASKID", iAskId);
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    // Articles are appended as they are read, so their order in the reply follows
                    // INX.
                    WeChat_ResponseType_NewsItem article = new WeChat_ResponseType_NewsItem();
                    answer.Articles.Add(article);
                    article.sTitle = DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    article.sDescription = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    article.sUrl = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    article.sPicUrl = DbUtils.GetString(dr, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                }
                dr.Close();
            }
            cmd.Parameters.Clear();

            ask.sMsgType = answer.sWeChat_MsgType;
            // An empty or null XML result is reported as a failure, leaving item null.
            ask.sXmlString = WeChatMenuProc.Send_WX_Menu_Nbdm(answer);
            if (string.IsNullOrEmpty(ask.sXmlString))
            {
                sErrMsg = "回复关键词内容为空";
                return false;
            }
            item = ask;
            return true;
        }

        /// <summary>
        /// 公众号下所有有效关键词及其回复（data 为 WX_AskList）
        /// </summary>
        public static void WeChatGetAnswerList(out CrmAppInterface AppInterfaceData, int iPublicId)
        {
            // Returns the keyword list without writing the cache.
            LoadAnswerList(out AppInterfaceData, iPublicId, false);
        }

        /// <summary>
        /// 定时任务调用：重新生成公众号下所有关键词的回复，并刷新关键词缓存（WeChat_GetAskKeys）
        /// </summary>
        public static void WeChatMakeAnswerInfoData(out CrmAppInterface AppInterfaceData, int iPublicId)
        {
            // Runs the same load, but also writes the active keyword list to the cache.
            LoadAnswerList(out AppInterfaceData, iPublicId, true);
        }

        /// <summary>
        /// Builds the response for both list methods; on any exception the status is 1, data is
        /// left unset and the last SQL text is logged.
        /// </summary>
        private static void LoadAnswerList(out CrmAppInterface AppInterfaceData, int iPublicId, bool refreshCache)
        {
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
                List<WeChat_AskItem_Resp> asks = new List<WeChat_AskItem_Resp>();
                // Keywords with STATUS 1 for this account are collected first in ASKID order, and
                // the reader closes before the per-keyword queries reuse the command.
                sql.Append("select ASKID,ASK,TYPE from WX_ASKRESPONDDATA where STATUS=1");
                DbUtils.SpellSqlParameter(conn, sql, " and ", "PUBLICID", "=");
                sql.Append(" order by ASKID");
                cmd.CommandText = sql.ToString();
                DbUtils.AddIntInputParameterAndValue(cmd, "PUBLICID", iPublicId);
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    WeChat_AskItem_Resp it = new WeChat_AskItem_Resp();
                    asks.Add(it);
                    it.iAskid = DbUtils.GetInt(dr, 0);
                    it.sAsk = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                    it.iType = DbUtils.GetInt(dr, 2);
                }
                dr.Close();
                cmd.Parameters.Clear();

                WX_AskList list = new WX_AskList();
                list.keyWord = new List<WeChat_AskItem>();
                foreach (WeChat_AskItem_Resp it in asks)
                {
                    WeChat_AskItem item;
                    string msg;
                    // Keywords whose answer is missing or renders empty are skipped and their
                    // message is dropped, so the list can be shorter than asks.
                    if (WeChatGetAnswerInfoByAskId(cmd, iPublicId, it.iAskid, out item, out msg))
                        list.keyWord.Add(item);
                }
                // The cache gets every active keyword, including those skipped above, keyed by the
                // account id; when there are no keywords no cache call is made.
                if (refreshCache && asks.Count > 0)
                {
                    CacheManager.AddCache("WeChat_GetAskKeys", 15, asks, iPublicId.ToString());
                }
                AppInterfaceData.apiStatus = 0;
                AppInterfaceData.data = list;
            }
            catch (Exception e)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = "微信服务处理出错";
                Log_Error.Error("关键词回复列表", "WeChatAskAnswerProc.LoadAnswerList", iPublicId, e.ToString(), cmd.CommandText);
            }
            finally
            {
                // The connection is closed whether or not loading succeeded.
                conn.Close();
            }
        }
    }
}
