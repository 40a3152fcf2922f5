/*
 * Serves WeChat web frame nodes: one active row from WX_WEBFRAME plus, depending on its note type,
 * a list of ads from WX_GGW or info items from WX_INFOITEM, and sometimes its child nodes. Four
 * entry points look in CacheManager under a cache name and a key built from the public account id
 * and node code, with the store id added in the non-MC pair. On a miss they call GetWebFrameInfo
 * or GetWebFrameInfoMC and cache any non-null result. GetWebFrameInfo filters content by store and
 * by the database server's clock. GetWebFrameInfoMC limits the root node to one public account and
 * hands each child to GetWebFrameInfoMC2, which keeps descending while the type passed to it
 * equals 5. Every loader opens and closes its own CRMDB connection, finds children with a LIKE
 * pattern of the parent code plus two wildcards, and picks its ORDER BY syntax by whether the
 * database is MySQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVVONEX.Pub;
using BravaLia.Pub;
using CRMAppServerProc.Cache;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 网页管理
    /// </summary>
    public class WeChatWebFrameProc
    {
        /// <summary>
        ///获取首页内容
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetWebFrameNodeInfo(out CrmAppInterface AppInterfaceData, WeChatGetWebFrame_P condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string openid = string.Empty;
            // The public account id is used here only as a cache-key part. GetWebFrameInfo takes
            // no account id, so the same code and store id load the same data for every account;
            // only the cache entries are kept apart.
            string publicid = AppHtml5InterfaceData.publicid.ToString();
            // AppInterfaceData is an out parameter, so it is created before any other work. It
            // leaves this method with apiStatus 0 whether or not a node was found.
            AppInterfaceData = new CrmAppInterface();
            // The cache key is built from the public account id, the node code and the store id,
            // and entries live for 15 minutes.
            WebFrameInfo webInfo = CacheManager.GetCache<WebFrameInfo>("WeChat_GetWebFrameNodeInfo", new string[] { publicid, condition.code, condition.storeid.ToString() });
            // The database is queried only when the cache returns null. Null results are never
            // stored, so a code with no active row reaches the database on every request.
            if (webInfo == null)//获取信息
            {
                // An info log entry is written on each cache miss before loading; the boolean it
                // returns is ignored.
                if (Log_BllProc.Info("获取首页信息", "Application_End", new object[] { "BravaLia.Crm.Server Stop" }))
                { }
                // With false, GetWebFrameInfo skips the child query, so this entry point returns
                // the node with its ads or info items but without childNodes.
                bool isGetChild = false;
                // The store id reaches the ad and info-item queries as a filter. m_authId is only
                // forwarded through GetWebFrameInfo's own recursive calls.
                webInfo = GetWebFrameInfo(condition.code, condition.storeid, isGetChild, AppHtml5InterfaceData.m_authId);
                // Only a found node is cached. If the first lookup fails or finds nothing, the
                // result is null and nothing is stored. If a later ad, info or child query throws,
                // the node is still cached in the state it had reached.
                if (webInfo != null)
                {
                    CacheManager.AddCache("WeChat_GetWebFrameNodeInfo", 15, webInfo, new string[] { publicid, condition.code, condition.storeid.ToString() });
                }
            }
            // Callers can tell a missing node only by data being null, because the status is 0 on
            // both paths.
            AppInterfaceData.apiStatus = 0;
            AppInterfaceData.data = webInfo;
        }

        /// <summary>
        /// 多公众号获取首页内容
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetWebFrameNodeInfoMC(out CrmAppInterface AppInterfaceData, WeChatGetWebFrame_P condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string openid = string.Empty;
            // Here the public account id is both a cache-key part and a filter. GetWebFrameInfoMC
            // converts it with Convert.ToInt32 and matches it against the root node's PUBLICID.
            string publicid2 = AppHtml5InterfaceData.publicid.ToString();
            // Assigned first so the out parameter is set before GetWebFrameInfoMC can throw on a
            // non-numeric public account id. That exception is raised outside any try block.
            AppInterfaceData = new CrmAppInterface();
            // This uses the same cache name as WeChatGetWebFrameNodeInfo, but its key has no
            // store id part.
            WebFrameInfo webInfo = CacheManager.GetCache<WebFrameInfo>("WeChat_GetWebFrameNodeInfo", new string[] { publicid2, condition.code });
            if (webInfo == null)//获取信息
            {
                bool isGetChild = false;
                // No store id is passed, so ads and info items in this path are not narrowed by
                // store. With isGetChild false, the root's child query is skipped as well.
                webInfo = GetWebFrameInfoMC(condition.code, isGetChild, publicid2, AppHtml5InterfaceData.m_authId);
                if (webInfo != null)
                {
                    // The two-part key written here can only be read back by this method, since
                    // WeChatGetWebFrameNodeInfo always reads with three parts.
                    CacheManager.AddCache("WeChat_GetWebFrameNodeInfo", 15, webInfo, new string[] { publicid2, condition.code });
                }
            }
            // As in the non-MC method, apiStatus is 0 even when webInfo is null.
            AppInterfaceData.apiStatus = 0;
            AppInterfaceData.data = webInfo;
        }


        /// <summary>
        ///获取网页子节点
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetWebFrameChilds(out CrmAppInterface AppInterfaceData, WeChatGetWebFrame_P condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string openid = string.Empty;
            string publicid = AppHtml5InterfaceData.publicid.ToString();
            AppInterfaceData = new CrmAppInterface();
            // This uses a separate cache name from WeChatGetWebFrameNodeInfo because the cached
            // value here also carries childNodes. The key parts are the same: publicid, code and
            // store id.
            WebFrameInfo webInfo = CacheManager.GetCache<WebFrameInfo>("WeChat_GetWebFrameChilds", new string[] { publicid, condition.code, condition.storeid.ToString() });
            if (webInfo == null)//获取信息
            {
                // With true, GetWebFrameInfo lists codes one level below this one and loads each
                // child without its own children. The result is the node plus a single level of
                // childNodes.
                bool isGetChild = true;
                webInfo = GetWebFrameInfo(condition.code, condition.storeid, isGetChild, AppHtml5InterfaceData.m_authId);
                if (webInfo != null)
                {
                    // This stays cached for the same period as the node-only entry. Changes to the
                    // node or its children are not seen until the entry expires.
                    CacheManager.AddCache("WeChat_GetWebFrameChilds", 15, webInfo, new string[] { publicid, condition.code, condition.storeid.ToString() });
                }
            }
            AppInterfaceData.apiStatus = 0;
            AppInterfaceData.data = webInfo;
        }

          /// <summary>
        ///获取网页子节点 多公众号处理
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetWebFrameChildsMC(out CrmAppInterface AppInterfaceData, WeChatGetWebFrame_P condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string openid = string.Empty;
            // As with WeChatGetWebFrameNodeInfoMC, this id becomes an integer PUBLICID filter on
            // the root node only.
            string publicid = AppHtml5InterfaceData.publicid.ToString();
            AppInterfaceData = new CrmAppInterface();
            // This shares the "WeChat_GetWebFrameChilds" cache name with
            // WeChatGetWebFrameChilds.
            WebFrameInfo webInfo = CacheManager.GetCache<WebFrameInfo>("WeChat_GetWebFrameChilds", new string[] { publicid, condition.code });
            if (webInfo == null)//获取信息
            {
                bool isGetChild = true;
                // The root's children are loaded through GetWebFrameInfoMC2 with the root's
                // noteType. Grandchildren appear only when that noteType is 5, and each deeper
                // level follows the same rule with its parent's type.
                webInfo = GetWebFrameInfoMC(condition.code, isGetChild, publicid, AppHtml5InterfaceData.m_authId);
                if (webInfo != null)
                {
                    CacheManager.AddCache("WeChat_GetWebFrameChilds", 15, webInfo, new string[] { publicid, condition.code});
                }
            }
            AppInterfaceData.apiStatus = 0;
            AppInterfaceData.data = webInfo;
        }



        /// <summary>
        /// 获取数节点的信息
        /// </summary>
        /// <param name="code"></param>
        /// <param name="storeid"></param>
        /// <param name="isGetChild"></param>
        /// <param name="m_authId"></param>
        /// <returns></returns>
        public static WebFrameInfo GetWebFrameInfo(string code,int storeid, bool isGetChild, string m_authId)
        {
            WebFrameInfo webFrameInfo = null;
            // A null or empty code returns null before any connection is taken from DbConnManager.
            if (string.IsNullOrEmpty(code))
            {
                return webFrameInfo;
            }
            // Each call takes its own connection. Recursive child calls below open further
            // connections while this one is still open.
            DbConnection myConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand myCmd = myConn.CreateCommand();
            DbDataReader myReader = null;
            // A single command and StringBuilder are reused for every statement in this method.
            // Text and parameters are reset before each new query so nothing carries over.
            StringBuilder m_SqlSelect = new StringBuilder();
            try
            {
                try
                {
                    // A failed open is rethrown as MyDbException. It sits outside the inner catch,
                    // so it is not logged here; it reaches the caller after finally closes the
                    // connection.
                    myConn.Open();
                }
                catch (Exception ex)
                {
                    throw new MyDbException(ex.Message, true);
                }
                try
                {
                    DateTime dt = BravaLia.Pub.DbUtils.GetDbServerTime(myCmd);
                    myCmd.Parameters.Clear();
                    m_SqlSelect.Length = 0;
                    // Only rows with YXBJ=1 are read, both for the node here and for children
                    // below. The code is bound as a string parameter of size 20.
                    m_SqlSelect.Append(" SELECT CODE,MC,ENAME,NOTETYPE,URL,ROWCOUNTS,YXBJ,INX FROM WX_WEBFRAME WHERE YXBJ=1 ");
                    m_SqlSelect.Append(" and CODE=");
                    // SpellSqlParameter appends the placeholder for the parameter named CODE using
                    // myConn. The matching value is bound after CommandText is set.
                    BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, m_SqlSelect, "", "CODE", "");
                    myCmd.CommandText = m_SqlSelect.ToString();
                    // The logged text holds placeholders, not bound values. Only values appended
                    // directly, such as storeid, appear literally in the log.
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(myCmd, 20, "CODE", code);
                    myReader = myCmd.ExecuteReader();
                    // Only the first matching row is read. Any further rows with the same code are
                    // ignored.
                    if (myReader.Read())
                    {
                        if (webFrameInfo == null)
                            webFrameInfo = new WebFrameInfo();
                        webFrameInfo.code = BravaLia.Pub.DbUtils.GetString(myReader, 0);
                        webFrameInfo.name = BravaLia.Pub.DbUtils.GetString(myReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        webFrameInfo.ename = BravaLia.Pub.DbUtils.GetString(myReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 20);
                        webFrameInfo.noteType = BravaLia.Pub.DbUtils.GetInt(myReader, 3);
                        webFrameInfo.url = BravaLia.Pub.DbUtils.GetString(myReader, 4);
                        webFrameInfo.rowCounts = BravaLia.Pub.DbUtils.GetInt(myReader, 5);
                        webFrameInfo.status = BravaLia.Pub.DbUtils.GetInt(myReader, 6);
                        webFrameInfo.inx = BravaLia.Pub.DbUtils.GetInt(myReader, 7);
                    }
                    // The reader must be closed before the next ExecuteReader, because the same
                    // command and connection run every query here.
                    myReader.Close();
                    myCmd.Parameters.Clear();
                    if (webFrameInfo == null)
                    {
                        // No active row for this code. Null is returned, and the finally block
                        // still closes the connection.
                        return webFrameInfo;
                    }
                    // Dates are checked against the database server's clock rather than this
                    // host's, so the filter follows whatever time the database reports.
                    DateTime curDate = BravaLia.Pub.DbUtils.GetDbServerTime(myCmd);
                    //通告文
                    if (webFrameInfo.noteType == (int)AppWebFrameConst.noteTypeConst.noteType_TGW)
                    {
                        if (webFrameInfo.adList == null)
                            webFrameInfo.adList = new List<WebFrame_AdInfo>();
                        myCmd.Parameters.Clear();
                        m_SqlSelect.Length = 0;
                        // Both branches build the same SELECT and WHERE. The real MySQL difference
                        // is only in the ORDER BY further down.
                        if (BravaLia.Pub.DbUtils.GetDbSystemName(myConn) == "MYSQL")
                        {
                            m_SqlSelect.Append(" SELECT G.ID,G.MC,G.TITLE,G.URL,G.PATH imgurl,G.COLOR,G.KSSJ,G.JSSJ");
                            m_SqlSelect.Append(" FROM WX_GGW G  where G.STATUS=1 ");
                        }
                        else
                        {
                            m_SqlSelect.Append(" SELECT G.ID,G.MC,G.TITLE,G.URL,G.PATH imgurl,G.COLOR ,G.KSSJ,G.JSSJ ");
                            m_SqlSelect.Append(" FROM WX_GGW G WHERE G.STATUS=1 ");
                        }
                        // Both bounds compare with the full server timestamp, not its date as the
                        // info-item query does. A JSSJ stored as midnight therefore drops the ad
                        // for the rest of that day.
                        m_SqlSelect.Append("  AND G.KSSJ<=");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, m_SqlSelect, "", "KSRQ", "");
                        m_SqlSelect.Append(" AND G.JSSJ>=");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, m_SqlSelect, "", "JSRQ", "");
                        m_SqlSelect.Append(" AND G.WEBFRAMECODE=");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, m_SqlSelect, "", "CODE", "");
                        // A positive storeid keeps ads for that store plus ads with MDID 0. It is
                        // appended as an integer literal, not bound. With storeid 0 or below, ads
                        // for every store are returned.
                        if (storeid > 0)
                        {
                            m_SqlSelect.Append(" AND ( G.MDID =").Append(storeid);
                            m_SqlSelect.Append(" or G.MDID=0)");
                        }

                        // MySQL does not accept NULLS LAST, but a descending MySQL sort already
                        // puts NULL XSINX values last. Both branches give highest XSINX first,
                        // nulls last, then higher ID first.
                        if (BravaLia.Pub.DbUtils.GetDbSystemName(myConn) == "MYSQL")
                        {
                            m_SqlSelect.Append(" ORDER BY G.XSINX DESC ,G.ID DESC");
                        }
                        else
                        {
                            m_SqlSelect.Append(" ORDER BY G.XSINX DESC NULLS LAST,G.ID DESC");
                        }
                        myCmd.CommandText = m_SqlSelect.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                        // Values are added in the order KSRQ, JSRQ, CODE, the same order the
                        // placeholders appear in the text. Both date parameters carry the same
                        // server instant.
                        BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(myCmd, "KSRQ", curDate);
                        BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(myCmd, "JSRQ", curDate);
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(myCmd, 20, "CODE", code);
                        myReader = myCmd.ExecuteReader();
                        while (myReader.Read())
                        {
                            WebFrame_AdInfo adInfo = new WebFrame_AdInfo();
                            adInfo.id = BravaLia.Pub.DbUtils.GetInt(myReader, 0);
                            adInfo.name = BravaLia.Pub.DbUtils.GetString(myReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            adInfo.title = BravaLia.Pub.DbUtils.GetString(myReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            // The link goes through ImageMakeBuildLinkUrl and the image path
                            // through ImageMakeBuildWildeUrl. The MC loaders pass the link through
                            // unchanged.
                            adInfo.url = CrmPubUtils.ImageMakeBuildLinkUrl(BravaLia.Pub.DbUtils.GetString(myReader, 3));
                            adInfo.imgurl = CrmPubUtils.ImageMakeBuildWildeUrl(BravaLia.Pub.DbUtils.GetString(myReader, 4));
                            adInfo.color = BravaLia.Pub.DbUtils.GetString(myReader, 5);
                            // The start and end of the display window are returned as yyyy-MM-dd
                            // strings, dropping the time part.
                            adInfo.kssj = BravaLia.Pub.DbUtils.GetDateTime(myReader, 6).ToString("yyyy-MM-dd");
                            adInfo.jssj = BravaLia.Pub.DbUtils.GetDateTime(myReader, 7).ToString("yyyy-MM-dd");
                            webFrameInfo.adList.Add(adInfo);
                        }
                        myReader.Close();
                        myCmd.Parameters.Clear();
                    }
                    //行业动态
                    else if (webFrameInfo.noteType == (int)AppWebFrameConst.noteTypeConst.noteType_HYDT)
                    {
                        if (webFrameInfo.infoList == null)
                            webFrameInfo.infoList = new List<WebFrame_ZxInfo>();
                        myCmd.Parameters.Clear();
                        m_SqlSelect.Length = 0;
                        // Info items are shown when their YXRQ_S..YXRQ_E range covers today's
                        // date.
                        m_SqlSelect.Append(" SELECT Z.ID,Z.TITLE,Z.CONTENT,Z.YXRQ_S,Z.YXRQ_E FROM WX_INFOITEM Z WHERE Z.STATUS = 1 ");
                        m_SqlSelect.Append(" AND Z.YXRQ_S<=");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, m_SqlSelect, "", "KSRQ", "");
                        m_SqlSelect.Append(" AND Z.YXRQ_E>=");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, m_SqlSelect, "", "JSRQ", "");
                        m_SqlSelect.Append(" AND Z.WEBFRAMECODE=");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, m_SqlSelect, "", "CODE", "");
                        // Unlike ads, a positive storeid matches only that exact MDID. Items with
                        // MDID 0 are not added for a specific store.
                        if (storeid > 0)
                        {
                            m_SqlSelect.Append(" AND Z.MDID =").Append(storeid);
                        }
                        m_SqlSelect.Append(BravaLia.Pub.DbUtils.GetDbSystemName(myConn) == "MYSQL" ? " ORDER BY Z.INX DESC ,Z.ID DESC" : " ORDER BY Z.INX DESC NULLS LAST,Z.ID DESC");
                        myCmd.CommandText = m_SqlSelect.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                        // curDate.Date drops the time, so both bounds compare with today's
                        // midnight. An item whose YXRQ_E is today's date still matches all day.
                        BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(myCmd, "KSRQ", curDate.Date);
                        BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(myCmd, "JSRQ", curDate.Date);
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(myCmd, 20, "CODE", code);
                        myReader = myCmd.ExecuteReader();
                        while (myReader.Read())
                        {
                            WebFrame_ZxInfo zxInfo = new WebFrame_ZxInfo();
                            zxInfo.id = BravaLia.Pub.DbUtils.GetInt(myReader, 0);
                            zxInfo.title = BravaLia.Pub.DbUtils.GetString(myReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            zxInfo.content = BravaLia.Pub.DbUtils.GetString(myReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 4096);
                            // DateTime.ToString() uses the current culture's general format, so
                            // these strings include a 00:00:00 time. They differ from the
                            // yyyy-MM-dd strings on ads.
                            zxInfo.beginTime = BravaLia.Pub.DbUtils.GetDateTime(myReader, 3).Date.ToString();
                            zxInfo.endTime = BravaLia.Pub.DbUtils.GetDateTime(myReader, 4).Date.ToString();
                            webFrameInfo.infoList.Add(zxInfo);
                        }
                        myReader.Close();
                        myCmd.Parameters.Clear();
                    }

                    //子节点
                    if (isGetChild)
                    {
                        List<string> childNodeList = new List<string>();
                        myCmd.Parameters.Clear();
                        m_SqlSelect.Length = 0;
                        m_SqlSelect.Append(" SELECT CODE  FROM WX_WEBFRAME WHERE YXBJ=1 ");
                        // Both branches use the same LIKE condition. They differ only in how nulls
                        // in INX are placed when sorting descending.
                        if (BravaLia.Pub.DbUtils.GetDbSystemName(myConn) == "MYSQL")
                        {
                            m_SqlSelect.Append(" and CODE LIKE ");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, m_SqlSelect, "", "CODE", "");
                            m_SqlSelect.Append(" ORDER BY INX DESC ,CODE DESC");
                        }
                        else
                        {
                            m_SqlSelect.Append(" and CODE LIKE ");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, m_SqlSelect, "", "CODE", "");
                            m_SqlSelect.Append(" ORDER BY INX DESC NULLS LAST,CODE DESC");
                        }
                        myCmd.CommandText = m_SqlSelect.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                        // In LIKE, each '_' matches exactly one character. For code 01 the pattern
                        // 01__ matches 0101 and 01AB but not 01, 011 or 010101. Size 22 allows a
                        // 20-character code plus the two wildcards.
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(myCmd, 22, "CODE", code + "__");
                        myReader = myCmd.ExecuteReader();
                        while (myReader.Read())
                        {
                            childNodeList.Add(BravaLia.Pub.DbUtils.GetString(myReader, 0));
                        }
                        myReader.Close();
                        myCmd.Parameters.Clear();
                        // childNodes stays null, not an empty list, when no codes match.
                        if (childNodeList.Count > 0)
                        {
                            webFrameInfo.childNodes = new List<WebFrameInfo>();
                            for (int i = 0; i < childNodeList.Count; i++)
                            {
                                // Children are loaded with isGetChild false, so only one level
                                // below the requested node is returned. Each child call opens its
                                // own connection, and a child whose lookup returns null is still
                                // added as a null entry.
                                WebFrameInfo childNode = GetWebFrameInfo(childNodeList[i], storeid, false, m_authId);
                                webFrameInfo.childNodes.Add(childNode);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure after opening is logged with the code, the exception text and
                    // the last command text, then swallowed. The method returns whatever
                    // webFrameInfo holds at that point, which may be null or partly filled.
                    if (Log_Error.Info("获取网页节点", "GetWebFrameInfo", new object[] { code, ex.ToString(), myCmd.CommandText }))
                    { }
                }
            }
            finally
            {
                // This runs on every exit, including the early null return and a rethrown open
                // failure.
                myConn.Close();
            }
            return webFrameInfo;
        }

        /// <summary>
        /// 获取节点信息
        /// </summary>
        /// <param name="code"></param>
        /// <param name="isGetChild"></param>
        /// <param name="publicid"></param>
        /// <param name="m_authId"></param>
        /// <returns></returns>
        public static WebFrameInfo GetWebFrameInfoMC(string code, bool isGetChild, string publicid,string m_authId)
        {
            WebFrameInfo webFrameInfo = null;
            // A null or empty code returns null before the public id is converted or a connection
            // is taken.
            if (string.IsNullOrEmpty(code))
            {
                return webFrameInfo;
            }
            DbConnection myConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand myCmd = myConn.CreateCommand();
            DbDataReader myReader = null;
            StringBuilder m_SqlSelect = new StringBuilder();
            // The conversion happens before the try, so non-numeric text throws FormatException
            // straight to the caller without the error log below.
            int publicidn = Convert.ToInt32(publicid);
            try
            {
                try
                {
                    myConn.Open();
                }
                catch (Exception ex)
                {
                    throw new MyDbException(ex.Message, true);
                }
                try
                {
                    myCmd.Parameters.Clear();
                    m_SqlSelect.Length = 0;
                    m_SqlSelect.Append(" SELECT CODE,MC,ENAME,NOTETYPE,URL,ROWCOUNTS,YXBJ,INX FROM WX_WEBFRAME WHERE YXBJ=1 ");
                    m_SqlSelect.Append(" and CODE=");
                    BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, m_SqlSelect, "", "CODE", "");
                    // The root node must belong to this public account, and the id is appended as
                    // an integer literal. Child codes found below, and nodes loaded by
                    // GetWebFrameInfoMC2, are not checked against PUBLICID.
                    m_SqlSelect.Append(" and PUBLICID=").Append(publicidn);
                    myCmd.CommandText = m_SqlSelect.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(myCmd, 20, "CODE", code);
                    myReader = myCmd.ExecuteReader();
                    if (myReader.Read())
                    {
                        if (webFrameInfo == null)
                            webFrameInfo = new WebFrameInfo();
                        webFrameInfo.code = BravaLia.Pub.DbUtils.GetString(myReader, 0);
                        webFrameInfo.name = BravaLia.Pub.DbUtils.GetString(myReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        webFrameInfo.ename = BravaLia.Pub.DbUtils.GetString(myReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 20);
                        webFrameInfo.noteType = BravaLia.Pub.DbUtils.GetInt(myReader, 3);
                        webFrameInfo.url = BravaLia.Pub.DbUtils.GetString(myReader, 4);
                        webFrameInfo.rowCounts = BravaLia.Pub.DbUtils.GetInt(myReader, 5);
                        webFrameInfo.status = BravaLia.Pub.DbUtils.GetInt(myReader, 6);
                        webFrameInfo.inx = BravaLia.Pub.DbUtils.GetInt(myReader, 7);
                    }
                    myReader.Close();
                    myCmd.Parameters.Clear();
                    if (webFrameInfo == null)
                    {
                        return webFrameInfo;
                    }
                    // Ad windows here use the full server timestamp, as in GetWebFrameInfo. Info
                    // items in this method are not date-filtered at all.
                    DateTime curDate = BravaLia.Pub.DbUtils.GetDbServerTime(myCmd);
                    //通告文
                    if (webFrameInfo.noteType == (int)AppWebFrameConst.noteTypeConst.noteType_TGW)
                    {
                        if (webFrameInfo.adList == null)
                            webFrameInfo.adList = new List<WebFrame_AdInfo>();
                        myCmd.Parameters.Clear();
                        m_SqlSelect.Length = 0;
                        // The inner join with WX_GGWZDEF supplies image height and width for the
                        // frame code. An ad whose code has no WX_GGWZDEF row is left out, and
                        // several definition rows for one code would repeat each ad.
                        m_SqlSelect.Append(" SELECT G.ID,G.MC,G.TITLE,G.URL,G.PATH imgurl,G.COLOR,Z.HEIGHT,Z.WIDTH,G.CONTENT  ");
                        m_SqlSelect.Append(" FROM WX_GGW G,WX_GGWZDEF Z WHERE G.WEBFRAMECODE=Z.WEBFRAMECODE and G.STATUS=1 ");
                        m_SqlSelect.Append("  AND G.KSSJ<=");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, m_SqlSelect, "", "KSRQ", "");
                        m_SqlSelect.Append(" AND G.JSSJ>=");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, m_SqlSelect, "", "JSRQ", "");
                        m_SqlSelect.Append(" AND G.WEBFRAMECODE=");
                        // No store condition is added. Every active ad for this frame code in the
                        // time window is returned.
                        BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, m_SqlSelect, "", "CODE", "");
                        // Ads are sorted by XSINX ascending with nulls last. In MySQL, 'XSINX is
                        // null' evaluates to 0 or 1, so non-null rows come first; other databases
                        // use NULLS LAST. Ties go to the higher ID.
                        m_SqlSelect.Append(BravaLia.Pub.DbUtils.GetDbSystemName(myConn) == "MYSQL" ? " ORDER BY G.XSINX is null,G.XSINX asc,G.ID DESC" : " ORDER BY G.XSINX asc NULLS LAST,G.ID DESC");
                        myCmd.CommandText = m_SqlSelect.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                        BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(myCmd, "KSRQ", curDate);
                        BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(myCmd, "JSRQ", curDate);
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(myCmd, 20, "CODE", code);
                        myReader = myCmd.ExecuteReader();
                        while (myReader.Read())
                        {
                            WebFrame_AdInfo adInfo = new WebFrame_AdInfo();
                            adInfo.id = BravaLia.Pub.DbUtils.GetInt(myReader, 0);
                            adInfo.name = BravaLia.Pub.DbUtils.GetString(myReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            adInfo.title = BravaLia.Pub.DbUtils.GetString(myReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            // The link is taken as stored, without ImageMakeBuildLinkUrl. kssj and
                            // jssj are not filled in this path, but height, width and content are.
                            adInfo.url = BravaLia.Pub.DbUtils.GetString(myReader, 3);
                            adInfo.imgurl = CrmPubUtils.ImageMakeBuildWildeUrl(BravaLia.Pub.DbUtils.GetString(myReader, 4));
                            adInfo.color = BravaLia.Pub.DbUtils.GetString(myReader, 5);
                            adInfo.imgHeight = BravaLia.Pub.DbUtils.GetInt(myReader, 6);
                            adInfo.imgWidth = BravaLia.Pub.DbUtils.GetInt(myReader, 7);
                            adInfo.content = BravaLia.Pub.DbUtils.GetString(myReader, 8);
                            webFrameInfo.adList.Add(adInfo);
                        }
                        myReader.Close();
                        myCmd.Parameters.Clear();
                    }
                    //行业资讯
                    else if (webFrameInfo.noteType == (int)AppWebFrameConst.noteTypeConst.noteType_HYDT)
                    {
                        if (webFrameInfo.infoList == null)
                            webFrameInfo.infoList = new List<WebFrame_ZxInfo>();
                        myCmd.Parameters.Clear();
                        m_SqlSelect.Length = 0;
                        // There is no date range and no store filter: every STATUS 1 item for this
                        // frame code is returned, newest INX first.
                        m_SqlSelect.Append(" SELECT Z.ID,Z.TITLE,Z.CONTENT,Z.YXRQ_S,Z.YXRQ_E FROM WX_INFOITEM Z WHERE Z.STATUS = 1 ");
                        m_SqlSelect.Append(" AND Z.WEBFRAMECODE=");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, m_SqlSelect, "", "CODE", "");
                        m_SqlSelect.Append(BravaLia.Pub.DbUtils.GetDbSystemName(myConn) == "MYSQL" ? " ORDER BY Z.INX DESC ,Z.ID DESC" : " ORDER BY Z.INX DESC NULLS LAST,Z.ID DESC");
                        myCmd.CommandText = m_SqlSelect.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(myCmd, 20, "CODE", code);
                        myReader = myCmd.ExecuteReader();
                        while (myReader.Read())
                        {
                            WebFrame_ZxInfo zxInfo = new WebFrame_ZxInfo();
                            zxInfo.id = BravaLia.Pub.DbUtils.GetInt(myReader, 0);
                            zxInfo.title = BravaLia.Pub.DbUtils.GetString(myReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            zxInfo.content = BravaLia.Pub.DbUtils.GetString(myReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 4096);
                            zxInfo.beginTime = BravaLia.Pub.DbUtils.GetDateTime(myReader, 3).Date.ToString();
                            zxInfo.endTime = BravaLia.Pub.DbUtils.GetDateTime(myReader, 4).Date.ToString();
                            webFrameInfo.infoList.Add(zxInfo);
                        }
                        myReader.Close();
                        myCmd.Parameters.Clear();
                    }

                    //子节点
                    if (isGetChild)
                    {
                        List<string> childNodeList = new List<string>();
                        myCmd.Parameters.Clear();
                        m_SqlSelect.Length = 0;
                        // The child search has no PUBLICID condition, so children are matched only
                        // by code prefix and length.
                        m_SqlSelect.Append(" SELECT CODE  FROM WX_WEBFRAME WHERE YXBJ=1 ");
                        m_SqlSelect.Append(" and CODE LIKE ");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, m_SqlSelect, "", "CODE", "");
                        // Children come in ascending INX order with nulls last. This is the
                        // reverse of the child order in GetWebFrameInfo and GetWebFrameInfoMC2.
                        m_SqlSelect.Append(BravaLia.Pub.DbUtils.GetDbSystemName(myConn) == "MYSQL" ? " ORDER BY INX is null,INX ASC,CODE DESC" : " ORDER BY INX ASC NULLS LAST,CODE DESC");
                        myCmd.CommandText = m_SqlSelect.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                        // The same two-wildcard pattern as GetWebFrameInfo: exactly two characters
                        // longer than this code.
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(myCmd, 22, "CODE", code + "__");
                        myReader = myCmd.ExecuteReader();
                        while (myReader.Read())
                        {
                            childNodeList.Add(BravaLia.Pub.DbUtils.GetString(myReader, 0));
                        }
                        myReader.Close();
                        myCmd.Parameters.Clear();
                        if (childNodeList.Count > 0)
                        {
                            webFrameInfo.childNodes = new List<WebFrameInfo>();
                            for (int i = 0; i < childNodeList.Count; i++)
                            {
                                // Each child goes to GetWebFrameInfoMC2 with this node's noteType
                                // as its type. MC2 ignores its isGetChild argument and loads the
                                // child's own children only when that type is 5.
                                WebFrameInfo childNode = GetWebFrameInfoMC2(childNodeList[i], false, webFrameInfo.noteType, m_authId);
                                webFrameInfo.childNodes.Add(childNode);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The log entry carries the label GetWebFrameInfo, the same as the other two
                    // loaders, so the code and SQL text identify which one failed.
                    if (Log_Error.Info("获取网页节点", "GetWebFrameInfo", new object[] { code, ex.ToString(), myCmd.CommandText }))
                    { }
                }
            }
            finally
            {
                myConn.Close();
            }
            return webFrameInfo;
        }

        /// <summary>
        /// 获取节点信息
        /// </summary>
        /// <param name="code"></param>
        /// <param name="isGetChild"></param>
        /// <param name="type"></param>
        /// <param name="m_authId"></param>
        /// <returns></returns>
        public static WebFrameInfo GetWebFrameInfoMC2(string code, bool isGetChild, int type, string m_authId)
        {
            WebFrameInfo webFrameInfo = null;
            // A null or empty code returns null without a connection. This also covers a null
            // child code read from the database.
            if (string.IsNullOrEmpty(code))
            {
                return webFrameInfo;
            }
            // Recursive calls stack connections. When the chain reaches three levels below the
            // root, four connections are open at once: one from GetWebFrameInfoMC and three from
            // this method.
            DbConnection myConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand myCmd = myConn.CreateCommand();
            DbDataReader myReader = null;
            StringBuilder m_SqlSelect = new StringBuilder();
            try
            {
                try
                {
                    myConn.Open();
                }
                catch (Exception ex)
                {
                    throw new MyDbException(ex.Message, true);
                }
                try
                {
                    myCmd.Parameters.Clear();
                    m_SqlSelect.Length = 0;
                    // The node is looked up by code alone, with no PUBLICID condition.
                    m_SqlSelect.Append(" SELECT CODE,MC,ENAME,NOTETYPE,URL,ROWCOUNTS,YXBJ,INX FROM WX_WEBFRAME WHERE YXBJ=1 ");
                    m_SqlSelect.Append(" and CODE=");
                    BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, m_SqlSelect, "", "CODE", "");
                    myCmd.CommandText = m_SqlSelect.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(myCmd, 20, "CODE", code);
                    myReader = myCmd.ExecuteReader();
                    if (myReader.Read())
                    {
                        if (webFrameInfo == null)
                            webFrameInfo = new WebFrameInfo();
                        webFrameInfo.code = BravaLia.Pub.DbUtils.GetString(myReader, 0);
                        webFrameInfo.name = BravaLia.Pub.DbUtils.GetString(myReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        webFrameInfo.ename = BravaLia.Pub.DbUtils.GetString(myReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 20);
                        webFrameInfo.noteType = BravaLia.Pub.DbUtils.GetInt(myReader, 3);
                        webFrameInfo.url = BravaLia.Pub.DbUtils.GetString(myReader, 4);
                        webFrameInfo.rowCounts = BravaLia.Pub.DbUtils.GetInt(myReader, 5);
                        webFrameInfo.status = BravaLia.Pub.DbUtils.GetInt(myReader, 6);
                        webFrameInfo.inx = BravaLia.Pub.DbUtils.GetInt(myReader, 7);
                    }
                    myReader.Close();
                    myCmd.Parameters.Clear();
                    if (webFrameInfo == null)
                    {
                        return webFrameInfo;
                    }
                    DateTime curDate = BravaLia.Pub.DbUtils.GetDbServerTime(myCmd);
                    //通告文
                    if (webFrameInfo.noteType == (int)AppWebFrameConst.noteTypeConst.noteType_TGW)
                    {
                        if (webFrameInfo.adList == null)
                            webFrameInfo.adList = new List<WebFrame_AdInfo>();
                        myCmd.Parameters.Clear();
                        m_SqlSelect.Length = 0;
                        // This is the same ad query as in GetWebFrameInfoMC: joined sizes, no
                        // store filter, time window on the server timestamp, XSINX ascending with
                        // nulls last.
                        m_SqlSelect.Append(" SELECT G.ID,G.MC,G.TITLE,G.URL,G.PATH imgurl,G.COLOR,Z.HEIGHT,Z.WIDTH,G.CONTENT  ");
                        m_SqlSelect.Append(" FROM WX_GGW G,WX_GGWZDEF Z WHERE G.WEBFRAMECODE=Z.WEBFRAMECODE and G.STATUS=1 ");
                        m_SqlSelect.Append("  AND G.KSSJ<=");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, m_SqlSelect, "", "KSRQ", "");
                        m_SqlSelect.Append(" AND G.JSSJ>=");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, m_SqlSelect, "", "JSRQ", "");
                        m_SqlSelect.Append(" AND G.WEBFRAMECODE=");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, m_SqlSelect, "", "CODE", "");
                        m_SqlSelect.Append(BravaLia.Pub.DbUtils.GetDbSystemName(myConn) == "MYSQL" ? " ORDER BY G.XSINX is null,G.XSINX asc,G.ID DESC" : " ORDER BY G.XSINX asc NULLS LAST,G.ID DESC");
                        myCmd.CommandText = m_SqlSelect.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                        BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(myCmd, "KSRQ", curDate);
                        BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(myCmd, "JSRQ", curDate);
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(myCmd, 20, "CODE", code);
                        myReader = myCmd.ExecuteReader();
                        while (myReader.Read())
                        {
                            WebFrame_AdInfo adInfo = new WebFrame_AdInfo();
                            adInfo.id = BravaLia.Pub.DbUtils.GetInt(myReader, 0);
                            adInfo.name = BravaLia.Pub.DbUtils.GetString(myReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            adInfo.title = BravaLia.Pub.DbUtils.GetString(myReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            adInfo.url = BravaLia.Pub.DbUtils.GetString(myReader, 3);
                            adInfo.imgurl = CrmPubUtils.ImageMakeBuildWildeUrl(BravaLia.Pub.DbUtils.GetString(myReader, 4));
                            adInfo.color = BravaLia.Pub.DbUtils.GetString(myReader, 5);
                            adInfo.imgHeight = BravaLia.Pub.DbUtils.GetInt(myReader, 6);
                            adInfo.imgWidth = BravaLia.Pub.DbUtils.GetInt(myReader, 7);
                            adInfo.content = BravaLia.Pub.DbUtils.GetString(myReader, 8);
                            webFrameInfo.adList.Add(adInfo);
                        }
                        myReader.Close();
                        myCmd.Parameters.Clear();
                    }
                    //行业资讯
                    else if (webFrameInfo.noteType == (int)AppWebFrameConst.noteTypeConst.noteType_HYDT)
                    {
                        if (webFrameInfo.infoList == null)
                            webFrameInfo.infoList = new List<WebFrame_ZxInfo>();
                        myCmd.Parameters.Clear();
                        m_SqlSelect.Length = 0;
                        // This is the same info-item query as in GetWebFrameInfoMC, with no date
                        // range and no store filter.
                        m_SqlSelect.Append(" SELECT Z.ID,Z.TITLE,Z.CONTENT,Z.YXRQ_S,Z.YXRQ_E FROM WX_INFOITEM Z WHERE Z.STATUS = 1 ");
                        m_SqlSelect.Append(" AND Z.WEBFRAMECODE=");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, m_SqlSelect, "", "CODE", "");
                        m_SqlSelect.Append(BravaLia.Pub.DbUtils.GetDbSystemName(myConn) == "MYSQL" ? " ORDER BY Z.INX DESC ,Z.ID DESC" : " ORDER BY Z.INX DESC NULLS LAST,Z.ID DESC");
                        myCmd.CommandText = m_SqlSelect.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(myCmd, 20, "CODE", code);
                        myReader = myCmd.ExecuteReader();
                        while (myReader.Read())
                        {
                            WebFrame_ZxInfo zxInfo = new WebFrame_ZxInfo();
                            zxInfo.id = BravaLia.Pub.DbUtils.GetInt(myReader, 0);
                            zxInfo.title = BravaLia.Pub.DbUtils.GetString(myReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            zxInfo.content = BravaLia.Pub.DbUtils.GetString(myReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 4096);
                            zxInfo.beginTime = BravaLia.Pub.DbUtils.GetDateTime(myReader, 3).Date.ToString();
                            zxInfo.endTime = BravaLia.Pub.DbUtils.GetDateTime(myReader, 4).Date.ToString();
                            webFrameInfo.infoList.Add(zxInfo);
                        }
                        myReader.Close();
                        myCmd.Parameters.Clear();
                    }

                    

                    // Children load when the caller's type, which is the parent's noteType, equals
                    // 5; isGetChild is not consulted. Each child is called with this node's
                    // noteType, so descent continues while each parent's type is 5. Every level
                    // matches codes two characters longer, and it stops once no such codes exist.
                    if (type == 5)
                    {
                        List<string> childNodeList = new List<string>();
                        myCmd.Parameters.Clear();
                        m_SqlSelect.Length = 0;
                        m_SqlSelect.Append(" SELECT CODE  FROM WX_WEBFRAME WHERE YXBJ=1 ");
                        m_SqlSelect.Append(" and CODE LIKE ");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, m_SqlSelect, "", "CODE", "");
                        // Children here sort by INX descending. Under a GetWebFrameInfoMC root,
                        // the first level therefore sorts ascending and deeper levels descending.
                        m_SqlSelect.Append(BravaLia.Pub.DbUtils.GetDbSystemName(myConn) == "MYSQL" ? " ORDER BY INX desc ,CODE DESC" : " ORDER BY INX desc NULLS LAST,CODE DESC");
                        myCmd.CommandText = m_SqlSelect.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                        // Size 22 again fits a 20-character code plus the two single-character
                        // wildcards.
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(myCmd, 22, "CODE", code + "__");
                        myReader = myCmd.ExecuteReader();
                        while (myReader.Read())
                        {
                            childNodeList.Add(BravaLia.Pub.DbUtils.GetString(myReader, 0));
                        }
                        myReader.Close();
                        myCmd.Parameters.Clear();
                        if (childNodeList.Count > 0)
                        {
                            webFrameInfo.childNodes = new List<WebFrameInfo>();
                            for (int i = 0; i < childNodeList.Count; i++)
                            {
                                // The child's lookup runs on a new connection while this one stays
                                // open. Its own failures are logged inside that call, and a null
                                // result is still added to childNodes.
                                WebFrameInfo childNode = GetWebFrameInfoMC2(childNodeList[i], false, webFrameInfo.noteType, m_authId);
                                webFrameInfo.childNodes.Add(childNode);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed as in the other loaders, so a failed child
                    // query leaves this node returned without childNodes.
                    if (Log_Error.Info("获取网页节点", "GetWebFrameInfo", new object[] { code, ex.ToString(), myCmd.CommandText }))
                    { }
                }
            }
            finally
            {
                // Closing here also covers the early null return. Each recursive level closes its
                // own connection on the way back up.
                myConn.Close();
            }
            return webFrameInfo;
        }

    }
}
