/*
 * Handles WeChat menu requests against the CRMDB_0 database: it logs a menu click into WX_ZLOG,
 * lists one public account's WX_MENU rows, and builds the reply XML for a menu item. Each public
 * method first creates a CrmAppInterface carrying a timestamp and then opens its own connection.
 * It sets apiStatus 1 with an info text when an exception is caught, writes its SQL and errors to
 * the CRM logs, and closes the connection in a finally block. WeChatGetMenuFuncList chooses a
 * reader by condition.sType. Both readers fill a Menu_Out and pass it to Send_WX_Menu_Nbdm, which
 * builds WeChat reply XML laid out by message type.
 */
using EVVONEX.Pub;
using BravaLia.Crm.AppServer;
using BravaLia.Pub;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 微信与Crm菜单交互处理类
    /// </summary>
    public class WeChatMenuProc
    {
        /// <summary>
        /// 发送菜单点击记录
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        public static void WeChatSubmitMenuClickRecord(out CrmAppInterface AppInterfaceData, WeChatMenuLog condition)
        {
            string sReason = string.Empty;
            string sErrorMessage = string.Empty;
            string sInfoMessage = string.Empty;

             // The out parameter is assigned before any database work, so every return path,
             // including both catch blocks, hands back an object that carries at least the
             // timestamp.
             AppInterfaceData = new CrmAppInterface()
            {
                 timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now),
            };


            DbConnection conn = DbConnManager.GetDbConnection("CRMDB_0");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder commandText = new StringBuilder();
            try
            {
                try
                {
                    conn.Open();
                    // DJSJ is taken from the database server clock through the same command, not
                    // from DateTime.Now, so the logged click time follows the server; this needs
                    // the connection opened on the line before.
                    DateTime dtSysTime = DbUtils.GetDbServerTime(cmd);
                    string sInerCode = condition.sInerCode;
                    string sName = condition.sName;
                    string sOpenId = condition.sOpenId;
                    int iPublicId = condition.iPublicId;

                    // The insert runs inside a transaction so that the inner catch can roll it
                    // back before it reports the error.
                    DbTransaction tran = conn.BeginTransaction();
                    try
                    {
                        cmd.Transaction = tran;
                        // Clearing the shared command's parameters leaves the DJSJ value added
                        // below as the only parameter bound to the insert.
                        cmd.Parameters.Clear();

                        #region  插入
                        commandText.Length = 0;

                        commandText.Append("insert into WX_ZLOG(NBDM,DJSJ,NAME,OPENID,PUBLICID)");
                        commandText.Append("values(");
                        // Text values are embedded as SQL literals: null becomes an empty string
                        // and each single quote is doubled, so O'Neil is written as 'O''Neil'.
                        // iPublicId is an int, so it is appended as a bare number.
                        commandText.Append("'" + (sInerCode ?? "").Replace("'", "''") + "'");
                        // Appends a comma and then the reference for the DJSJ parameter, whose
                        // DateTime value is bound just before execution.
                        DbUtils.SpellSqlParameter(conn, commandText, ",", "DJSJ", "");
                        commandText.Append(",'" + (sName ?? "").Replace("'", "''") + "'");
                        commandText.Append(",'" + (sOpenId ?? "").Replace("'", "''") + "'");
                        commandText.Append("," + iPublicId);
                        commandText.Append(")");

                        cmd.CommandText = commandText.ToString();
                        // The statement text is logged before it runs, so a failing insert still
                        // appears in the data log.
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dtSysTime);
                        cmd.ExecuteNonQuery();
                        #endregion

                        if (sReason.Length > 0)
                            tran.Rollback();
                        else
                        {
                            sInfoMessage = "记录成功";
                            tran.Commit();
                            AppInterfaceData.apiStatus = 0;
                            AppInterfaceData.data = sInfoMessage;
                        }

                    }
                    catch (Exception e)
                    {
                        // The rollback comes first so the insert is undone. Returning here means
                        // the outer catch only handles failures raised outside this block, such as
                        // from Open, the server-time read, BeginTransaction or a rollback that
                        // itself throws.
                        tran.Rollback();
                        sReason = "微信服务处理出错";
                        // A MyDbException is logged with its message only, while any other
                        // exception also gets cmd.CommandText so the failing SQL reaches the error
                        // log. The caller receives the same info text in both cases.
                        if (e is MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = sReason;
                            sErrorMessage = sReason + " " + e.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = sReason;
                            sErrorMessage = sReason + " " + e.Message + " " + cmd.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatSubmitMenuClickRecord:openid=" + condition.sOpenId + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sErrorMessage + "\r\n");
                        return;
                    }
                }
                catch (Exception e)
                {
                    sReason = "微信服务处理出错";

                    if (e is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sReason;
                        sErrorMessage = sReason + " " + e.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sReason;
                        sErrorMessage = sReason + " " + e.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitMenuClickRecord:openid=" + condition.sOpenId + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sErrorMessage + "\r\n");
                    return;
                }
            }
            finally
            {
                // Runs on every path, including the early returns from the catch blocks, so the
                // connection is closed even after a failure.
                conn.Close();
            }

            if (sReason.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sReason;
            }
        }

        /// <summary>
        /// Reads the WX_MENU rows of one public account, ordered by DM, into a
        /// WeChatMenuDefineLsit. For each row of TYPE 1 it also stores prebuilt reply XML in
        /// sXmlString.
        /// </summary>
        public static void WeChatGetMenuDefine(out CrmAppInterface AppInterfaceData, int iPublicId)
        {
            string sReason = string.Empty;
            string sErrorMessage = string.Empty;
            string sInfoMessage = string.Empty;

            AppInterfaceData = new CrmAppInterface()
            {
                timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now),
            };

            // iMenu is attached to data only after the connection has closed; the catch block
            // returns before that, so a failed call leaves data unset.
            WeChatMenuDefineLsit iMenu = new WeChatMenuDefineLsit();

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB_0");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder commandText = new StringBuilder();
            try
            {
                try
                {
                    conn.Open();

                    #region 菜单定义
                    commandText.Length = 0;
                    commandText.Append(" select NAME,NBDM,DM,TYPE,URL,ASKID from WX_MENU where ");
                    // iPublicId is an int and is appended as a number.
                    commandText.Append("  PUBLICID=" + iPublicId);
                    commandText.Append("  order by DM");
                    cmd.CommandText = commandText.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        WeChatMenuDefine iItem = new WeChatMenuDefine();
                        // The item is added to the list before its fields are set; because it is a
                        // reference, the values assigned below still appear in the list.
                        iMenu.EventKey.Add(iItem);
                        // Columns are read by position in SELECT order: 0 NAME, 1 NBDM, 2 DM, 3
                        // TYPE, 4 URL, 5 ASKID. ASKID is read as an int and kept as text because
                        // it is concatenated into the answer query below.
                        iItem.sName = DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        iItem.sInerCode = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        iItem.sDm = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        iItem.iType = DbUtils.GetInt(dr, 3);
                        iItem.sUrl = DbUtils.GetString(dr, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        iItem.sAskId = DbUtils.GetInt(dr, 5).ToString();
                    }
                    // The reader is closed before the same command runs the next query, since a
                    // connection does not by default allow a second open reader.
                    dr.Close();

                    for (int i = 0; i < iMenu.EventKey.Count; i++)
                    {
                        // Only TYPE 1 items get an answer lookup and XML; other items keep the
                        // sXmlString value the class starts with.
                        if (iMenu.EventKey[i].iType == 1)
                        {
                            // A new Menu_Out is made for each item. If the join below finds no
                            // row, the object keeps its defaults and the article query is skipped
                            // while sDm is null.
                            Menu_Out menu_out = new Menu_Out();
                            commandText.Length = 0;
                            // Joins the menu to its answer on ASKID and the answer to its rule
                            // definition on GZJLBH = JLBH, then reads only the first row. C.TYPE
                            // becomes the message type that picks the XML layout.
                            commandText.Append(" select A.DM,B.GZJLBH,B.ANSWER,B.MUSICURL,C.TYPE,B.TITLE,B.DESCRIPTION,B.WX_MID");
                            commandText.Append(" from WX_MENU A,WX_ANSWER B,WX_ANSWERGZDEF C where A.ASKID=B.ASKID and B.GZJLBH=C.JLBH");
                            commandText.Append(" and A.ASKID=" + iMenu.EventKey[i].sAskId);
                            cmd.CommandText = commandText.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            dr = cmd.ExecuteReader();
                            if (dr.Read())
                            {
                                menu_out.sDm = DbUtils.GetString(dr, 0);
                                menu_out.iGzjlbh = DbUtils.GetInt(dr, 1);
                                menu_out.sText = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                menu_out.sMusic_url = DbUtils.GetString(dr, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                menu_out.sWeChat_Description = DbUtils.GetString(dr, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                                menu_out.sWeChat_MsgType = DbUtils.GetString(dr, 4);
                                // WX_MID fills sWeChat_Musicid. Send_WX_Menu_Nbdm uses it as the
                                // MediaId for image, voice and video replies and as the
                                // ThumbMediaId for music.
                                menu_out.sWeChat_Musicid = DbUtils.GetString(dr, 7); ;
                                menu_out.sWeChat_Title = DbUtils.GetString(dr, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                            }
                            dr.Close();

                            // Articles is always set to a list, empty if no rows are found, so the
                            // news case can read Count without a null check.
                            List<BravaLia.Crm.AppServer.WeChat_ResponseType_NewsItem> Articles = new List<BravaLia.Crm.AppServer.WeChat_ResponseType_NewsItem>();
                            menu_out.Articles = Articles;
                            if (menu_out.sDm != null)
                            {
                                cmd.Parameters.Clear();
                                commandText.Length = 0;
                                // Matches WX_ANSWERITEM.ASKID against the menu's DM value, ordered
                                // by INX so the articles keep their configured sequence.
                                commandText.Append(" select TITLE,DESCRIPTION,URL,PIC_URL from WX_ANSWERITEM where ASKID='" + menu_out.sDm + "' order by INX");
                                cmd.CommandText = commandText.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                dr = cmd.ExecuteReader();
                                while (dr.Read())
                                {
                                    BravaLia.Crm.AppServer.WeChat_ResponseType_NewsItem instance2 = new BravaLia.Crm.AppServer.WeChat_ResponseType_NewsItem();
                                    Articles.Add(instance2);
                                    instance2.sTitle = DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                    instance2.sDescription = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                    instance2.sUrl = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                    instance2.sPicUrl = DbUtils.GetString(dr, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                }
                                dr.Close();

                            }
                            // The news case returns null when there are no articles, so sXmlString
                            // can end up null.
                            iMenu.EventKey[i].sXmlString = Send_WX_Menu_Nbdm(menu_out);

                        }
                    }

                    #endregion
                    // Success is set only after all items are processed; an exception partway
                    // through the loop goes to the catch block, and the partly filled list is not
                    // returned.
                    AppInterfaceData.apiStatus = 0;
                }
                catch (Exception e)
                {
                    sReason = "微信服务处理出错";
                    if (e is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sReason;
                        sErrorMessage = sReason + " " + e.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sReason;
                        sErrorMessage = sReason + " " + e.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetMenuDefine:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sErrorMessage + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }

            if (sReason.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sReason;
            }

            AppInterfaceData.data = iMenu;
        }

        /// <summary>
        /// 获取菜单XML
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        public static void WeChatGetMenuItemXml(out CrmAppInterface AppInterfaceData, WeChatGetMenuItemXml condition)
        {
            string sReason = string.Empty;
            string sErrorMessage = string.Empty;
            string sInfoMessage = string.Empty;

            AppInterfaceData = new CrmAppInterface()
            {
                timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now),
            };

            // _Menu starts with its defaults; if no row matches the NBDM code, the XML is built
            // from those defaults and no article query runs.
            Menu_Out _Menu = new Menu_Out();

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB_0");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder commandText = new StringBuilder();
            try
            {
                try
                {
                    conn.Open();

                    #region 查询问题答案
                    // sNbdm is quoted with doubled single quotes, and null becomes an empty
                    // literal.
                    string sNbdm = condition.sNbdm;
                    commandText.Length = 0;
                    commandText.Append(" select A.DM,B.GZJLBH,B.ANSWER,B.MUSICURL,C.TYPE,B.TITLE,B.DESCRIPTION,B.WX_MID");
                    commandText.Append(" from WX_MENU A,WX_ANSWER B,WX_ANSWERGZDEF C where A.ASKID=B.ASKID and B.GZJLBH=C.JLBH");
                    commandText.Append(" and A.NBDM='" + (sNbdm ?? "").Replace("'", "''") + "'");
                    cmd.CommandText = commandText.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    // When the join yields several rows, only the first one is used.
                    if (dr.Read())
                    {
                        _Menu.sDm = DbUtils.GetString(dr, 0);
                        _Menu.iGzjlbh = DbUtils.GetInt(dr, 1);
                        _Menu.sText = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        _Menu.sMusic_url = DbUtils.GetString(dr, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        _Menu.sWeChat_Description = DbUtils.GetString(dr, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        _Menu.sWeChat_MsgType = DbUtils.GetString(dr, 4);
                        _Menu.sWeChat_Musicid = DbUtils.GetString(dr, 7); ;
                        _Menu.sWeChat_Title = DbUtils.GetString(dr, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                    }
                    dr.Close();

                    List<BravaLia.Crm.AppServer.WeChat_ResponseType_NewsItem> Articles = new List<BravaLia.Crm.AppServer.WeChat_ResponseType_NewsItem>();
                    _Menu.Articles = Articles;
                    if (_Menu.sDm != null)
                    {
                        cmd.Parameters.Clear();
                        commandText.Length = 0;
                        // Articles are matched on WX_ANSWERITEM.DM equal to the answer's DM, take
                        // their description from DESCRIBE, and are sorted by INX.
                        commandText.Append(" select TITLE,A.DESCRIBE,URL,PIC_URL from WX_ANSWERITEM A where DM='" + _Menu.sDm + "' order by INX");
                        cmd.CommandText = commandText.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            BravaLia.Crm.AppServer.WeChat_ResponseType_NewsItem instance2 = new BravaLia.Crm.AppServer.WeChat_ResponseType_NewsItem();
                            Articles.Add(instance2);
                            instance2.sTitle = DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            instance2.sDescription = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            instance2.sUrl = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            instance2.sPicUrl = DbUtils.GetString(dr, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        }
                        dr.Close();

                    }
                    // The XML text is held in sInfoMessage and becomes data once the connection is
                    // closed.
                    sInfoMessage = Send_WX_Menu_Nbdm(_Menu);
                    #endregion
                }
                catch (Exception e)
                {
                    sReason = "微信服务处理出错";
                    if (e is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sReason;
                        sErrorMessage = sReason + " " + e.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sReason;
                        sErrorMessage = sReason + " " + e.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetMenuItemXml:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sErrorMessage + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }

            if (sReason.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sReason;
            }

            AppInterfaceData.data = sInfoMessage;
        }

        /// <summary>
        /// 按消息类型生成菜单回复XML
        /// </summary>
        /// <param name="menu_out"></param>
        /// <returns></returns>
        internal static string Send_WX_Menu_Nbdm(Menu_Out menu_out)
        {
            string sReason = string.Empty;

            string str = "";

            // A null Menu_Out gives an empty string. A null or unknown message type also gives "",
            // because no case matches and str keeps its initial value.
            if (menu_out == null) return "";
            switch (menu_out.sWeChat_MsgType)
            {
                case "text":
                    str = str + " <xml>";
                    // ToUserName receives the fromusername marker and FromUserName the tousername
                    // marker, swapping sender and recipient as a reply does. These <zy> markers
                    // and tp_time are left as they are in the returned text; this method fills in
                    // only the content fields.
                    str = str + " <ToUserName><![CDATA[<zy>fromusername</zy>]]></ToUserName>";
                    str = str + " <FromUserName><![CDATA[<zy>tousername</zy>]]></FromUserName>";
                    str = str + "<CreateTime><zy>tp_time</zy></CreateTime>";
                    str = str + " <MsgType><![CDATA[text]]></MsgType>";
                    // Content carries sText, which is read from the ANSWER column.
                    str = str + " <Content><![CDATA[" + menu_out.sText + "]]></Content>";
                    str = str + " </xml>";
                    break;
                case "image":
                    str = str + " <xml>";
                    str = str + " <ToUserName><![CDATA[<zy>fromusername</zy>]]></ToUserName>";
                    str = str + " <FromUserName><![CDATA[<zy>tousername</zy>]]></FromUserName>";
                    str = str + "<CreateTime><zy>tp_time</zy></CreateTime>";
                    str = str + " <MsgType><![CDATA[image]]></MsgType>";
                    // The image MediaId comes from sWeChat_Musicid, which is filled from WX_MID.
                    str = str + "<Image><MediaId><![CDATA[" + menu_out.sWeChat_Musicid + "]]></MediaId></Image>";
                    str = str + " </xml>";
                    break;
                case "voice":
                    str = str + " <xml>";
                    str = str + " <ToUserName><![CDATA[<zy>fromusername</zy>]]></ToUserName>";
                    str = str + " <FromUserName><![CDATA[<zy>tousername</zy>]]></FromUserName>";
                    str = str + "<CreateTime><zy>tp_time</zy></CreateTime>";
                    str = str + " <MsgType><![CDATA[voice]]></MsgType>";
                    str = str + "<Voice><MediaId><![CDATA[" + menu_out.sWeChat_Musicid + "]]></MediaId></Voice>";
                    str = str + " </xml>";
                    break;
                case "video":
                    str = str + " <xml>";
                    str = str + " <ToUserName><![CDATA[<zy>fromusername</zy>]]></ToUserName>";
                    str = str + " <FromUserName><![CDATA[<zy>tousername</zy>]]></FromUserName>";
                    str = str + "<CreateTime><zy>tp_time</zy></CreateTime>";
                    str = str + " <MsgType><![CDATA[video]]></MsgType>";
                    str = str + "<Video><MediaId><![CDATA[" + menu_out.sWeChat_Musicid + "]]></MediaId>";
                    str = str + "<Title><![CDATA[" + menu_out.sWeChat_Title + "]]></Title>";
                    str = str + "<Description><![CDATA[" + menu_out.sWeChat_Description + "]]></Description>";
                    str = str + "</Video>";
                    str = str + " </xml>";
                    break;
                case "music":
                    str = str + " <xml>";
                    str = str + " <ToUserName><![CDATA[<zy>fromusername</zy>]]></ToUserName>";
                    str = str + " <FromUserName><![CDATA[<zy>tousername</zy>]]></FromUserName>";
                    str = str + "<CreateTime><zy>tp_time</zy></CreateTime>";
                    str = str + " <MsgType><![CDATA[music]]></MsgType>";
                    str = str + "<Music>";
                    str = str + "<Title><![CDATA[" + menu_out.sWeChat_Title + "]]></Title>";
                    str = str + "<Description><![CDATA[" + menu_out.sWeChat_Description + "]]></Description>";
                    str = str + "<MusicUrl><![CDATA[" + menu_out.sMusic_url + "]]></MusicUrl>";
                    // HQMusicUrl is always written empty; only MusicUrl and ThumbMediaId carry
                    // values.
                    str = str + "<HQMusicUrl><![CDATA[]]></HQMusicUrl>";
                    str = str + "<ThumbMediaId><![CDATA[" + menu_out.sWeChat_Musicid + "]]></ThumbMediaId>";
                    str = str + "</Music>";
                    str = str + " </xml>";
                    break;
                case "news":
                    // A news reply with no articles returns null rather than "".
                    if (menu_out.Articles.Count <= 0) return null;
                    str = str + " <xml>";
                    str = str + " <ToUserName><![CDATA[<zy>fromusername</zy>]]></ToUserName>";
                    str = str + " <FromUserName><![CDATA[<zy>tousername</zy>]]></FromUserName>";
                    str = str + "<CreateTime><zy>tp_time</zy></CreateTime>";
                    str = str + " <MsgType><![CDATA[news]]></MsgType>";
                    str = str + "<ArticleCount>" + menu_out.Articles.Count.ToString() + "</ArticleCount>";
                    // num caps the written items at 10: with 12 articles, items 0 to 9 are
                    // written; with 3 articles, all three are written.
                    int num = 10;
                    if (menu_out.Articles.Count < 10)
                    {
                        num = menu_out.Articles.Count;
                    }
                    str = str + "<Articles>";
                    for (int i = 0; i <= (num - 1); i++)
                    {
                        str = str + "<item>";
                        str = str + ("<Title><![CDATA[" + menu_out.Articles[i].sTitle + "]]></Title> ");
                        str = str + ("<Description><![CDATA[" + menu_out.Articles[i].sDescription + "]]></Description>");
                        str = str + ("<PicUrl><![CDATA[" + menu_out.Articles[i].sPicUrl + "]]></PicUrl>");
                        str = str + ("<Url><![CDATA[" + menu_out.Articles[i].sUrl + "]]></Url>");
                        str = str + "</item>";
                    }
                    str = str + "</Articles>";
                    str = str + " </xml>";
                    break;

            }
            return str;
        }


        /// <summary>
        /// Chooses a handler by sType: "getMenuDefine" lists the menu for iPublicId,
        /// "getAnswerList" goes to WeChatAskAnswerProc.WeChatGetAnswerList, and any other value is
        /// treated as an NBDM code whose item XML is returned. The comparisons are ordinal and
        /// case-sensitive.
        /// </summary>
        public static void WeChatGetMenuFuncList(out CrmAppInterface AppInterfaceData, WeChatGetMenuFunc condition)
        {
            // The out parameter must be assigned on every path; each branch below then replaces
            // it.
            AppInterfaceData = null;
            if (condition.sType == "getMenuDefine")
            {
                WeChatGetMenuDefine(out AppInterfaceData, condition.iPublicId);
            }
            else if (condition.sType == "getAnswerList")
            {
                WeChatAskAnswerProc.WeChatGetAnswerList(out AppInterfaceData, condition.iPublicId);
            }
            else
            {
                BravaLia.Crm.AppServer.WeChatGetMenuItemXml iXml = new BravaLia.Crm.AppServer.WeChatGetMenuItemXml();
                // The whole sType string is passed on as the NBDM code for the item lookup.
                iXml.sNbdm = condition.sType;
                WeChatGetMenuItemXml(out AppInterfaceData, iXml);
            }
        }
    }
}
