/*
 * Looks up WeChat gift-card purchase rules and card artwork in the CRM database and hands the
 * result back through an out CrmAppInterface. WeChatGetGiftCardRule reads one active rule header,
 * then its face-value items, the images of the rule's card kind, and each item's tier rows.
 * WeChatGetCardImg lists every card kind that has an active rule for the public account, with each
 * kind's images. Both methods open one connection, reuse one command for every query in turn,
 * report failures as apiStatus 1 with a short message plus an error-log entry, and close the
 * connection in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Common;
using EVVONEX.Pub;
using System.Data;
using BravaLia.Pub;
using System.Web;

namespace BravaLia.Crm.AppServer
{
    public partial class WeChatBuyGiftCardProc
    {
        /// <summary>
        /// 微信获取赠卡规则
        /// </summary>
        public static void WeChatGetGiftCardRule(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData, WeChatGetgiftRule condition)
        {

            // The caller reads only AppInterfaceData, so every exit path has to leave apiStatus
            // and info set on it; success fills only data and timestamp.
            string errorMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string dbErrorMsg = string.Empty;
            WeChatGitCardRule giftCardRule = new WeChatGitCardRule();
            DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB");
            // One command serves every query below, so each step overwrites CommandText and must
            // drop parameters it no longer wants.
            DbCommand dbCmd = dbConn.CreateCommand();
            DbDataReader dbReader = null;
            StringBuilder sb = new StringBuilder();
            try
            {
                try
                {
                    // An open failure returns at once with no data attached; the outer finally
                    // still runs and closes the connection.
                    dbConn.Open();
                }
                catch (Exception e)
                {
                    errorMsg = "微信服务处理出错";
                    // A MyDbException logs only its message, while any other exception also logs
                    // the command text; at this point no query has been set yet.
                    if (e is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errorMsg;
                        dbErrorMsg = errorMsg + " " + e.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errorMsg;
                        dbErrorMsg = errorMsg + " " + e.Message + " " + dbCmd.CommandText;
                    }
                    // The log line includes the unionid so a failed request can be traced to one
                    // WeChat user.
                    CrmPubUtils.WriteErrorLog("WeChatGetGiftCardRule:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrorMsg + "\r\n");
                    return;
                }
                try
                {
                    int publicId = AppHtml5InterfaceData.publicid;
                    string unionid = AppHtml5InterfaceData.unionid;
                    string openid = AppHtml5InterfaceData.openid;


                    // The date comes from the database server rather than the app server's clock,
                    // so the rule window matches what the database considers today.
                    DateTime currDateTime = BravaLia.Pub.DbUtils.GetDbServerTime(dbCmd);

                    #region 查询赠卡规则
                    // Setting Length to 0 empties the shared builder so each query starts from
                    // scratch.
                    sb.Length = 0;
                    // The header query joins the rule table to the card-kind table on KMID = ZTID,
                    // so only rules whose kind still exists are returned.
                    sb.Append(" SELECT A.JLBH,C.ZTID,A.HYKTYPE,A.XZMZ,A.XZJE,LIMIT_HY,LIMITCONTENT_HY FROM CARD_GMGZDYD A,CARD_KMZTDEF C ");
                    sb.Append(" WHERE  A.KMID=C.ZTID AND A.STATUS=2   ");//2表示活动开启状态
                    sb.Append(" and A.PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                    // billId and kindId narrow the search only when above zero; a zero or negative
                    // value from the caller means no filter on that column.
                    if (condition.billId > 0)
                    {
                        sb.Append(" and A.JLBH=").Append(condition.billId);
                    }
                    if (condition.kindId > 0)
                    {
                        sb.Append(" and C.ZTID=").Append(condition.kindId);
                    }
                    sb.Append(" and A.KSRQ<= ");//买赠卡开始日期
                    // Both date bounds refer to the same RQ parameter, so a single value added
                    // after the SQL is built serves both comparisons.
                    BravaLia.Pub.DbUtils.SpellSqlParameter(dbConn, sb, "", "RQ", "");
                    sb.Append(" and A.JSRQ>= ");//买赠卡结束日期
                    BravaLia.Pub.DbUtils.SpellSqlParameter(dbConn, sb, "", "RQ", "");
                    dbCmd.CommandText = sb.ToString();
                    // The SQL is logged before the parameter is bound, so the log shows the
                    // placeholder rather than the date.
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    // Only the date part is bound, so at 15:30 the value is that day's 00:00, and
                    // a rule whose KSRQ or JSRQ carries a time is compared against midnight.
                    BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "RQ",currDateTime.Date);
                    dbReader = dbCmd.ExecuteReader();
                    // Only the first matching row is used; with no ORDER BY, which rule wins when
                    // several are active depends on the order the database returns them in.
                    if (dbReader.Read())
                    {
                        giftCardRule.billId = BravaLia.Pub.DbUtils.GetInt(dbReader, 0);
                        giftCardRule.kindId = BravaLia.Pub.DbUtils.GetInt(dbReader, 1);
                        giftCardRule.cardType = BravaLia.Pub.DbUtils.GetInt(dbReader, 2);
                        giftCardRule.singleMoney = BravaLia.Pub.DbUtils.GetDouble(dbReader, 3);
                        giftCardRule.totalMoney = BravaLia.Pub.DbUtils.GetDouble(dbReader, 4);
                        // Columns are read by position, so these indexes must stay aligned with
                        // the SELECT list above.
                        giftCardRule.limitNumberVip_DC = BravaLia.Pub.DbUtils.GetInt(dbReader, 5);
                        giftCardRule.limitContentVip_DC = BravaLia.Pub.DbUtils.GetString(dbReader, 6);
                    }
                    dbReader.Close();
                    // Clearing here keeps the RQ parameter off the later queries, none of which
                    // use placeholders.
                    dbCmd.Parameters.Clear();
                    #endregion
                    #region 获取赠卡规则
                    // A billId above zero is the only sign that a header row was found; the
                    // branches below run only then.
                    if (giftCardRule.billId > 0)
                    {
                        #region 赠卡规则
                        giftCardRule.item = new List<WeChatGitCardRuleItem>();
                        sb.Length = 0;
                        // Values are read by index, so positions 0 and 3 through 15 must match the
                        // GetDouble, GetInt and GetString calls below; any change to the column
                        // list has to shift them together.
                        sb.Append(" select MZJE,MZIMG,YHFS,SFJE,LBID,HYKTYPE,NOTE,MZID,IMGURL,ZSJF ,A.LIMIT,LIMITCONTENT,LIMIT_HY,LIMITCONTENT_HY,XZMZ,XZJE from CARD_GMGZDYDITEM A");
                        sb.Append(" where  JLBH=").Append(giftCardRule.billId);
                        // A positive faceId limits the items to one face value; otherwise every
                        // item of the rule is returned.
                        if (condition.faceId > 0)
                        {
                            sb.Append(" and MZID=").Append(condition.faceId);
                        }
                        dbCmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                        dbReader = dbCmd.ExecuteReader();
                        while (dbReader.Read())
                        {
                            WeChatGitCardRuleItem giftCardRuleItem = new WeChatGitCardRuleItem();
                            giftCardRuleItem.money = BravaLia.Pub.DbUtils.GetDouble(dbReader, 0);
                            // GetString takes the charset flag from configuration and a maximum
                            // length, 200 here and 400 for notes, and the stored image value is
                            // passed through ImageMakeBuildWildeUrl before it reaches the client.
                            giftCardRuleItem.imgUrl = CrmPubUtils.ImageMakeBuildWildeUrl(BravaLia.Pub.DbUtils.GetString(dbReader, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                            giftCardRuleItem.payAmount = BravaLia.Pub.DbUtils.GetDouble(dbReader, 3);
                            giftCardRuleItem.cardType = BravaLia.Pub.DbUtils.GetInt(dbReader, 5);
                            giftCardRuleItem.note = BravaLia.Pub.DbUtils.GetString(dbReader, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 400);
                            giftCardRuleItem.faceId = BravaLia.Pub.DbUtils.GetInt(dbReader, 7);
                            giftCardRuleItem.centGift = BravaLia.Pub.DbUtils.GetDouble(dbReader, 9);
                            giftCardRuleItem.limitNumber = BravaLia.Pub.DbUtils.GetInt(dbReader, 10);
                            giftCardRuleItem.limitContent = BravaLia.Pub.DbUtils.GetString(dbReader, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 400);
                            giftCardRuleItem.limitNumber_HY = BravaLia.Pub.DbUtils.GetInt(dbReader, 12);
                            giftCardRuleItem.limitNumberContent_HY = BravaLia.Pub.DbUtils.GetString(dbReader, 13, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 400);
                            giftCardRuleItem.singleMoney = BravaLia.Pub.DbUtils.GetDouble(dbReader, 14);
                            // XZJE is stored on the item, so the header's totalMoney keeps the
                            // value read from the header row above.
                            giftCardRuleItem.totalMoney = BravaLia.Pub.DbUtils.GetDouble(dbReader, 15);
                            giftCardRule.item.Add(giftCardRuleItem);
                        }
                        dbReader.Close();
                        #endregion
                        #region 卡图
                        // The image list comes from the kind found on the header row, not from the
                        // caller's kindId, so it is filled even when the caller passed no kind
                        // filter.
                        giftCardRule.cardimgitem = new List<CardKindItem>();
                        sb.Length = 0;
                        sb.Append(" select KMID,KMMC,IMG");
                        sb.Append(" from CARD_KMDEF where ZTID=").Append(giftCardRule.kindId);
                        dbCmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                        dbReader = dbCmd.ExecuteReader();
                        while (dbReader.Read())
                        {
                            CardKindItem cardkinditem = new CardKindItem();
                            cardkinditem.cardImgId = BravaLia.Pub.DbUtils.GetInt(dbReader, 0);
                            cardkinditem.cardImgName = BravaLia.Pub.DbUtils.GetString(dbReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            cardkinditem.cardImgUrl = CrmPubUtils.ImageMakeBuildWildeUrl(BravaLia.Pub.DbUtils.GetString(dbReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                            giftCardRule.cardimgitem.Add(cardkinditem);
                        }
                        dbReader.Close();
                        #endregion
                        #region 赠卡方式定义
                        // One extra query runs per item, keyed by the rule's JLBH and the item's
                        // MZID; an item with no matching rows keeps an empty detail list rather
                        // than null.
                        for (int i = 0; i < giftCardRule.item.Count; i++)
                        {
                            giftCardRule.item[i].detail = new List<WeChatGiveGiftCardRuleDetail>();
                            sb.Length = 0;
                            sb.Append(" select MZJE_BEGIN,MZJE_END,YHBL,NOTE from CARD_GMGZDYDITEM_DEFINE");
                            sb.Append(" where  JLBH=").Append(giftCardRule.billId);
                            sb.Append(" and  MZID=").Append(giftCardRule.item[i].faceId);
                            dbCmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                            dbReader = dbCmd.ExecuteReader();
                            while (dbReader.Read())
                            {
                                WeChatGiveGiftCardRuleDetail giftCardRuleDetail = new WeChatGiveGiftCardRuleDetail();
                                // Each detail row gives a face-value range, MZJE_BEGIN to
                                // MZJE_END, together with its YHBL scale and a note.
                                giftCardRuleDetail.moneyBegin = BravaLia.Pub.DbUtils.GetDouble(dbReader, 0);
                                giftCardRuleDetail.moneyEnd = BravaLia.Pub.DbUtils.GetDouble(dbReader, 1);
                                giftCardRuleDetail.scale = BravaLia.Pub.DbUtils.GetDouble(dbReader, 2);
                                giftCardRuleDetail.note = BravaLia.Pub.DbUtils.GetString(dbReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 400);
                                giftCardRule.item[i].detail.Add(giftCardRuleDetail);
                            }
                            dbReader.Close();
                        }
                        #endregion
                    }
                    else
                    {
                        // With no active matching rule the caller gets apiStatus 1, a message
                        // saying the campaign has not started yet, and no data; the finally block
                        // still closes the connection.
                        errorMsg = "活动暂未开始，敬请期待！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errorMsg;

                        return;
                    }
                    #endregion
                }
                catch (Exception e)
                {
                    // The same handling as the open failure, but here the command text holds
                    // whichever query failed, so the log shows that SQL unless the error is a
                    // MyDbException.
                    errorMsg = "微信服务处理出错";
                    if (e is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errorMsg;
                        dbErrorMsg = errorMsg + " " + e.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errorMsg;
                        dbErrorMsg = errorMsg + " " + e.Message + " " + dbCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetGiftCardRule:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrorMsg + "\r\n");
                    return;
                }
            }
            finally
            {
                // This runs on every exit, including each early return, so the connection is
                // closed whether or not a query failed.
                dbConn.Close();
            }
            if (errorMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errorMsg;
            }
            // Data is attached only on the success path; on success apiStatus keeps whatever value
            // the new CrmAppInterface started with.
            AppInterfaceData.data = giftCardRule;
        }
        /// <summary>
        /// 微信获取赠卡图
        /// </summary>
        public static void WeChatGetCardImg(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // The setup, the connection handling and the error handling follow the same pattern as
            // WeChatGetGiftCardRule, with WeChatGetGiftCardImg as the log tag.
            string errorMsg = string.Empty;
            string dbErrorMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            GiftCardChoice giftcardchoice = new GiftCardChoice();
            string unionid = string.Empty;
            DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbCmd = dbConn.CreateCommand();
            DbDataReader dbReader = null;
            StringBuilder sb = new StringBuilder();
            try
            {
                try
                {
                    // A failed open returns with apiStatus 1 and no kind list attached.
                    dbConn.Open();
                }
                catch (Exception e)
                {
                    errorMsg = "微信服务处理出错";
                    if (e is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errorMsg;
                        dbErrorMsg = errorMsg + " " + e.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errorMsg;
                        dbErrorMsg = errorMsg + " " + e.Message + " " + dbCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetGiftCardImg:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrorMsg + "\r\n");
                    return;
                }
                try
                {
                    unionid = AppHtml5InterfaceData.unionid;
                    int publicId = AppHtml5InterfaceData.publicid;
                    // As in the rule lookup, the server date decides which rules count as active.
                    DateTime currDateTime = BravaLia.Pub.DbUtils.GetDbServerTime(dbCmd);
                    #region 赠卡选择方式
                    giftcardchoice.kindList = new List<CardKind>();
                    sb.Length = 0;
                    // A kind is listed when it has a rule with STATUS 2 whose date window contains
                    // today for this public account; the join yields one row per such rule, so a
                    // kind with two active rules appears twice.
                    sb.Append(" select a.ZTID,a.ZTMC,a.LOGO ");
                    sb.Append(" from CARD_KMZTDEF a ,CARD_GMGZDYD b ");
                    sb.Append(" where a.ZTID=b.KMID AND  b.STATUS=2 and b.KSRQ<= ");
                    BravaLia.Pub.DbUtils.SpellSqlParameter(dbConn, sb, "", "RQ", "");
                    sb.Append(" and b.JSRQ>= ");
                    BravaLia.Pub.DbUtils.SpellSqlParameter(dbConn, sb, "", "RQ", "");
                    // The public-account id is written straight into the SQL text, while the date
                    // goes in through the RQ parameter bound below.
                    sb.Append(" and B.PUBLICID=").Append(publicId);
                    // The kind list is returned in the order of the SX column.
                    sb.Append(" order by a.SX ");
                    dbCmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    // The parameter is added after CommandText is set, the same order used in the
                    // rule lookup; it is not cleared afterwards, and the image queries below carry
                    // no placeholders.
                    BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "RQ", currDateTime.Date);
                    dbReader = dbCmd.ExecuteReader();
                    while (dbReader.Read())
                    {
                        CardKind cradkind = new CardKind();
                        cradkind.kindId = BravaLia.Pub.DbUtils.GetInt(dbReader, 0);
                        cradkind.kindName = BravaLia.Pub.DbUtils.GetString(dbReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        cradkind.kindImg = CrmPubUtils.ImageMakeBuildWildeUrl(BravaLia.Pub.DbUtils.GetString(dbReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                        giftcardchoice.kindList.Add(cradkind);
                    }
                    dbReader.Close();
                    #endregion
                    #region 卡图信息

                    // One image query runs per listed kind, so a kind listed twice is also queried
                    // twice and gets its own copy of the images.
                    for (int i = 0; i < giftcardchoice.kindList.Count; i++)
                    {
                        // Each kind gets a fresh list before its query, so a kind with no
                        // CARD_KMDEF rows returns an empty item list rather than null.
                        giftcardchoice.kindList[i].item = new List<CardKindItem>();
                        sb.Length = 0;
                        sb.Append(" select KMID,KMMC,IMG");
                        sb.Append(" from CARD_KMDEF where ZTID=").Append(giftcardchoice.kindList[i].kindId);
                        dbCmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                        dbReader = dbCmd.ExecuteReader();
                        while (dbReader.Read())
                        {
                            CardKindItem cardkindItem = new CardKindItem();
                            cardkindItem.cardImgId = BravaLia.Pub.DbUtils.GetInt(dbReader, 0);
                            cardkindItem.cardImgName = BravaLia.Pub.DbUtils.GetString(dbReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            // The stored image value is turned into a client URL the same way as
                            // the kind logo above.
                            cardkindItem.cardImgUrl = CrmPubUtils.ImageMakeBuildWildeUrl(BravaLia.Pub.DbUtils.GetString(dbReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                            giftcardchoice.kindList[i].item.Add(cardkindItem);
                        }
                        dbReader.Close();


                    }



                    #endregion
                }
                catch (Exception e)
                {
                    // On a query failure the method returns with no data attached, logging the
                    // failing SQL unless the error is a MyDbException.
                    errorMsg = "微信服务处理出错";
                    if (e is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errorMsg;
                        dbErrorMsg = errorMsg + " " + e.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errorMsg;
                        dbErrorMsg = errorMsg + " " + e.Message + " " + dbCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetGiftCardImg:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrorMsg + "\r\n");
                    return;
                }
            }
            finally
            {
                // Closing here covers the normal path and both early returns.
                dbConn.Close();
            }
            if (errorMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errorMsg;
            }
            // The kind list is attached only when every query succeeded; an empty list means no
            // kind has an active rule today.
            AppInterfaceData.data = giftcardchoice;
        }
    }
}
