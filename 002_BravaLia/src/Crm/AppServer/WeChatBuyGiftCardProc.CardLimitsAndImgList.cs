/*
 * Enforces per-bill gift-card quotas and returns the advertising images for a WeChat public
 * account. checkLimit only reads the issued counters: a bill-wide one in CARD_LIMIT and a per-user
 * one in CARD_LIMIT_HY keyed by union id. conformLimit claims one unit in each counter with a
 * capped increment, and creates the counter row at 1 when none exists. Both reuse the caller's
 * DbCommand, overwrite its CommandText, log every statement before running it, and report failure
 * through the rule's note text. WeChatGetImgList opens its own CRMDB connection, reads the active
 * image rows in display order and fills the response, setting apiStatus 1 and logging on any
 * error.
 */
namespace BravaLia.Crm.AppServer {
using System;
using System.Text;
using System.Data.Common;
using System.Collections.Generic;
using LitJson;
using BravaLia.Pub;
using System.ServiceModel;

public partial class WeChatBuyGiftCardProc
{
    /// <summary>
    /// Doubles each single quote so the value can be placed inside a single-quoted SQL literal,
    /// e.g. O'Hara becomes O''Hara; a null value stays null.
    /// </summary>
    private static string EscapeSqlText(string value)
    {
        return (value == null) ? null : value.Replace("'", "''");
    }

    /// <summary>
    /// Returns false with msg set to the matching note when a limit is already reached; a limit of
    /// zero or less turns that check off. It only reads and changes no counter.
    /// </summary>
    private static bool checkLimit(out string msg, DbCommand cmd,
    	string unionId, WeChatActivityGitCardRule wxRulePromBill)
    {
        msg = string.Empty;
        
        StringBuilder builderSql = new StringBuilder();
        // One reader variable serves both queries; each reader is closed before the command runs
        // its next statement.
        DbDataReader Reader = null;
        if (wxRulePromBill.limit > 0)
        {
            int wonNum = 0;
            builderSql.Length = 0;
            builderSql.Append("select YFFSL from CARD_LIMIT where JLBH = ").Append(wxRulePromBill.billId);
            cmd.CommandText = builderSql.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString()
                + "\r\n SQL=" + cmd.CommandText + "\r\n");
            Reader = cmd.ExecuteReader();
            // With no counter row for the bill, nothing is read and the issued count stays 0.
            if (Reader.Read())
            {
                wonNum = DbUtils.GetInt(Reader, 0);
            }
            Reader.Close();
            // The total read here is kept on the rule object so later code can use it; it is not
            // set when the total limit is off.
            wxRulePromBill.tmpWonNum = wonNum;
            
            // Example: limit 100 with YFFSL 100 fails here, while YFFSL 99 passes, leaving one
            // card.
            if (wxRulePromBill.limit <= wonNum)
            {
                // 正常领取数量已达上限
                msg = wxRulePromBill.limitNote;
                return false;
            }
        }

        if (wxRulePromBill.onetLimit > 0)
        {
            int onetWonNum = 0;
            builderSql.Length = 0;
            builderSql.Append("select YFFSL from CARD_LIMIT_HY where JLBH = ").Append(wxRulePromBill.billId);
            // The union id is quoted as text, so it goes through EscapeSqlText first.
            builderSql.Append(" and UNIONID = '").Append(EscapeSqlText(unionId)).Append("'");
            cmd.CommandText = builderSql.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString()
                + "\r\n SQL=" + cmd.CommandText + "\r\n");
            Reader = cmd.ExecuteReader();
            if (Reader.Read())
            {
                onetWonNum = DbUtils.GetInt(Reader, 0);
            }
            Reader.Close();
            
            if (wxRulePromBill.onetLimit <= onetWonNum)
            {
                // 个人领取数量已达上限
                msg = wxRulePromBill.oneLimitNote;
                return false;
            }
        }
        
        // Every failure returns early, so reaching here means msg is still empty and the result is
        // true.
        return (msg.Length == 0);
    }
    
    /// <summary>
    /// Claims one card against each enabled limit. The increment's where clause will not go past
    /// the cap, so a zero row count means either there is no counter row or the counter is full; a
    /// second statement tells these two cases apart.
    /// </summary>
    private static bool conformLimit(out string msg, DbCommand cmd,
    	string unionId, WeChatActivityGitCardRule wxRulePromBill)
    {
        msg = string.Empty;
        
        StringBuilder builderSql = new StringBuilder();
        DbDataReader Reader = null;
        if (wxRulePromBill.limit > 0)
        {
            int updNum = 0;
            builderSql.Length = 0;
            builderSql.Append("update CARD_LIMIT set YFFSL = YFFSL + 1 where JLBH = ").Append(wxRulePromBill.billId);
            // Example: limit 5 with YFFSL 4 updates the counter to 5; with YFFSL 5 the condition 6
            // <= 5 fails and no row changes.
            builderSql.Append(" and YFFSL + 1 <= ").Append(wxRulePromBill.limit);
            cmd.CommandText = builderSql.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString()
                + "\r\n SQL=" + cmd.CommandText + "\r\n");
            updNum = cmd.ExecuteNonQuery();
            if (updNum == 0)
            {
                // 做更新操作，告诉数据库对象被修改
                builderSql.Length = 0;
                // This update leaves the value as it is; its row count only shows whether a
                // counter row exists for the bill.
                builderSql.Append("update CARD_LIMIT set YFFSL = YFFSL where JLBH = ").Append(wxRulePromBill.billId);
                cmd.CommandText = builderSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString()
                    + "\r\n SQL=" + cmd.CommandText + "\r\n");
                updNum = cmd.ExecuteNonQuery();
                // Zero rows means the bill has no counter yet, so this first claim inserts the row
                // at 1.
                if (updNum == 0)
                {
                    builderSql.Length = 0;
                    builderSql.Append("insert into CARD_LIMIT(JLBH,YFFSL)");
                    builderSql.Append(" values(").Append(wxRulePromBill.billId);
                    builderSql.Append(" ,1");
                    builderSql.Append(")");
                    cmd.CommandText = builderSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString()
                        + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    // 超过可领取总数
                    msg = wxRulePromBill.limitNote;
                    return false;
                }
            }
        }

        // The per-user counter goes through the same capped increment, existence probe and insert
        // steps, limited to this bill and union id.
        if (wxRulePromBill.onetLimit > 0)
        {
            int updNum = 0;
            builderSql.Length = 0;
            builderSql.Append("update CARD_LIMIT_HY set YFFSL = YFFSL + 1 where JLBH = ").Append(wxRulePromBill.billId);
            builderSql.Append(" and UNIONID = '").Append(EscapeSqlText(unionId)).Append("'");
            builderSql.Append(" and YFFSL + 1 <= ").Append(wxRulePromBill.onetLimit);
            cmd.CommandText = builderSql.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString()
                + "\r\n SQL=" + cmd.CommandText + "\r\n");
            updNum = cmd.ExecuteNonQuery();
            if (updNum == 0)
            {
                // 做更新操作，告诉数据库对象被修改
                builderSql.Length = 0;
                builderSql.Append("update CARD_LIMIT_HY set YFFSL = YFFSL where JLBH = ").Append(wxRulePromBill.billId);
                builderSql.Append(" and UNIONID = '").Append(EscapeSqlText(unionId)).Append("'");
                cmd.CommandText = builderSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString()
                    + "\r\n SQL=" + cmd.CommandText + "\r\n");
                updNum = cmd.ExecuteNonQuery();
                if (updNum == 0)
                {
                    builderSql.Length = 0;
                    // The new row starts at 1 because it records the claim being made now.
                    builderSql.Append("insert into CARD_LIMIT_HY(UNIONID,JLBH,YFFSL)");
                    builderSql.Append(" values('").Append(EscapeSqlText(unionId)).Append("'");
                    builderSql.Append(" ,").Append(wxRulePromBill.billId);
                    builderSql.Append(" ,1");
                    builderSql.Append(")");
                    cmd.CommandText = builderSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString()
                        + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    // 超过个人可领取数量
                    msg = wxRulePromBill.oneLimitNote;
                    return false;
                }
            }
        }
        
        // As in checkLimit, every failure returns early, so reaching here yields true.
        return (msg.Length == 0);
    }
    
    /// <summary>
    /// 获取微信广告图片列表
    /// </summary>
    /// <param name="AppInterfaceData">输出：输出数据</param>
    /// <param name="AppHtml5InterfaceData">输入：输入参数</param>
    public static void WeChatGetImgList(out CrmAppInterface AppInterfaceData,
        AppHtml5Interface AppHtml5InterfaceData)
    {
        string errmsg = string.Empty;
        string oriErrmsg = string.Empty;
        AppInterfaceData = new CrmAppInterface();
        // The timestamp is set first, so error responses carry it too.
        AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
        List<GiftCardNavImgList> giftImgList = new List<GiftCardNavImgList>();
        
        string unionId = string.Empty;
        using (DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB"))
        using (DbCommand cmd = dbConn.CreateCommand())
        {
            DbDataReader Reader = null;
            StringBuilder builderSql = new StringBuilder();
            
            try
            {
                // If opening fails, the method ends before any query runs, and data is not
                // assigned on that path.
                dbConn.Open();
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                // Database exceptions log only their message. Other exceptions also log the
                // command text, which is still empty when the connection fails to open.
                if (e is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    oriErrmsg = errmsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    oriErrmsg = errmsg + " " + e.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetImgList:unionid=" + AppHtml5InterfaceData.unionid
                    + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + oriErrmsg + "\r\n");
                return;
            }
            
            try
            {
                // 取用户id
                unionId = AppHtml5InterfaceData.unionid;
                int publicId = AppHtml5InterfaceData.publicid;

                // 取微信广告列表
                builderSql.Length = 0;
                builderSql.Append(" select IMG,URL");
                builderSql.Append(" from MZK_NAVIMG");
                // publicid is an int, so it is appended to the SQL unquoted.
                builderSql.Append(" where PUBLICID=").Append(publicId);
                // Only rows with BJ_TY 0 are returned, in INX order, and the list keeps that
                // order.
                builderSql.Append(" and BJ_TY=0 order by INX");
                cmd.CommandText = builderSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString()
                    + "\r\n SQL=" + cmd.CommandText + "\r\n");
                Reader = cmd.ExecuteReader();
                while (Reader.Read())
                {
                    GiftCardNavImgList nav = new GiftCardNavImgList();
                    // The stored image value goes through ImageMakeBuildWildeUrl before it is
                    // sent, while the link URL is passed on as stored.
                    nav.imgUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(Reader, 0,
                        CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                    nav.url = DbUtils.GetString(Reader, 1,
                        CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    giftImgList.Add(nav);
                }
                Reader.Close();
            }
            catch (Exception e)
            {
                errmsg = "微信服务处理出错";
                // Same logging split as for the open failure; here the command text holds the
                // image query.
                if (e is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    oriErrmsg = errmsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    oriErrmsg = errmsg + " " + e.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetImgList:unionid=" + AppHtml5InterfaceData.unionid
                    + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + oriErrmsg + "\r\n");
                return;
            }
            finally
            {
                // Runs on both the normal path and the error return, so the connection is closed
                // either way.
                dbConn.Close();
            }
        } // end of using
        
        if (errmsg.Length > 0)
        {
            AppInterfaceData.apiStatus = 1;
            AppInterfaceData.info = errmsg;
        }
        // With no matching rows the response carries an empty list, not null.
        AppInterfaceData.data = giftImgList;
    }
}
}
