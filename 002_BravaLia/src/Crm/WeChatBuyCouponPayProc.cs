/*
 * Loads the detail of one paid-coupon offer for a WeChat member and reports whether that member
 * may still buy it. The method opens the CRMDB connection and resolves the caller's card through
 * PromProc.FindVipBaseInformation. It then checks that the requested rule bill is in status 2 and
 * active on the database server's date, and reads the coupon row that matches the card type, the
 * coupon id and, optionally, a store. checkBuyCodeCouponLimit sets canRecieve. Failures leave
 * apiStatus above zero and return early; on success the filled WeChatPayBuyCouponRule becomes
 * AppInterfaceData.data.
 */
using System;
using System.Text;
using BravaLia.Pub;
using EVVONEX.Pub;
using System.Data;
using System.Data.Common;
using System.Web;
namespace BravaLia.Crm
{
    namespace AppServer
    {
        public partial class WeChatBuyCouponPayProc
        {
            /// <summary>
            /// The result arrives through the out parameter, but FindVipBaseInformation assigns
            /// AppInterfaceData again through its own out parameter, so the timestamp set at the
            /// start only stands if that call keeps it.
            /// </summary>
            public static void WeChatGetBuyCouponRuleDetailNew(out CrmAppInterface AppInterfaceData, WeChatGetBuyRuleDetailCondition condition, AppHtml5Interface AppHtml5InterfaceData)
            {
                string resultStr = string.Empty;

                AppInterfaceData = new CrmAppInterface();
                AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
                string WriteLogStr = string.Empty;

                WeChatPayBuyCouponRule WeChatGetCouponMessageData = new WeChatPayBuyCouponRule();

                // The command is created before Open so both error handlers can read
                // cmd.CommandText; at the first handler it is still empty.
                DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
                DbCommand cmd = conn.CreateCommand();
                DbDataReader rd = null;
                StringBuilder sb_CommandText = new StringBuilder();

                try
                {
                    conn.Open();
                }
                catch (Exception exp)
                {
                    // A MyDbException logs only its message; any other exception also appends the
                    // command text.
                    resultStr = "微信服务处理出错";
                    if (exp is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = resultStr;

                        WriteLogStr = resultStr + " " + exp.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = resultStr;

                        WriteLogStr = resultStr + " " + exp.Message + " " + cmd.CommandText;
                    }
                    // This log tag differs from the one in the later handler, which tells a failed
                    // Open apart from a failed query.
                    CrmPubUtils.WriteErrorLog("WeChatGetBuyCouponDetailsOfRule:unionid=" + AppHtml5InterfaceData.unionid + @",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + WriteLogStr + "\r\n");
                    return;
                }

                try
                {

                    // JLBH stays 0 when no approved, currently active bill matches, which sends
                    // control to the final else branch.
                    int JLBH = 0;


                    int bmqID = condition.couponId;
                    int iStoreID = condition.storeId;

                    WeChatMemberCardInfo card_info = null;
                    // A positive apiStatus from this call is returned as is, with the connection
                    // closed by the finally block.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out card_info, AppHtml5InterfaceData, cmd);
                    if (AppInterfaceData.apiStatus > 0)
                        return;

                    int vip_type = card_info.vipType;

                    // The validity check and the endTime countdown both use the database server's
                    // clock rather than the web server's.
                    DateTime serverdatetime = DbUtils.GetDbServerTime(cmd);

                    sb_CommandText.Length = 0;
                    sb_CommandText.Append(" select JLBH from BMQYCZZDYD");
                    sb_CommandText.Append(@" where STATUS=2 and JLBH=").Append(condition.billId);
                    // Only public ids below 9000 add the PUBLICID filter; ids of 9000 and above
                    // match bills of any public account.
                    if (AppHtml5InterfaceData.publicid < 9000)
                        sb_CommandText.Append(@" and PUBLICID=").Append(AppHtml5InterfaceData.publicid);

                    sb_CommandText.Append(@" and KSSJ<= ");
                    // Both placeholders use the same name RQ, so the single parameter bound below
                    // makes the window inclusive on both ends: KSSJ <= day and JSSJ >= day.
                    DbUtils.SpellSqlParameter(conn, sb_CommandText, "", "RQ", "");
                    sb_CommandText.Append(@" and JSSJ>= ");
                    DbUtils.SpellSqlParameter(conn, sb_CommandText, "", "RQ", "");
                    cmd.CommandText = sb_CommandText.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    // Only the date part is bound, so a server time of 14:30 is compared as
                    // midnight of that day.
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverdatetime.Date);
                    rd = cmd.ExecuteReader();
                    if (rd.Read())
                    {
                        JLBH = DbUtils.GetInt(rd, 0);
                    }
                    rd.Close();
                    // Parameters are cleared because the next query has no placeholders and reuses
                    // the same command.
                    cmd.Parameters.Clear();

                    if (JLBH > 0)
                    {
                        sb_CommandText.Length = 0;
                        sb_CommandText.Append(" select A.PAYMONEY,A.BMQID,A.MZJE,A.ENDDATE,C.BMQMC,A.LIMIT,A.LIMITCONTENT,A.JSMC,A.IMG,A.LIMIT_HY,A.LIMITCONTENT_HY,A.HDJS,A.GZSM,A.SHOWNAME");
                        sb_CommandText.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY,A.KQSJ,A.BEGINDATE,A.PAYTYPE,A.JF,A.TITLE,A.IMG2,A.DESCRIBE1,A.URL ");
                        sb_CommandText.Append(" from BMQYCZZDYD_BMQ A,BMQYCZZDYD_KLX B,BMQDEF C ");
                        // A storeId of 0 or above joins the store table and requires a
                        // BMQYCZZDYD_MD row for that MDID; a negative value such as -1 returns the
                        // coupon regardless of store.
                        if (iStoreID >= 0) sb_CommandText.Append(" ,BMQYCZZDYD_MD E");
                        sb_CommandText.Append(" where  A.JLBH=").Append(JLBH);
                        sb_CommandText.Append(" and B.HYKTYPE=").Append(vip_type);
                        sb_CommandText.Append(" and A.BMQID=").Append(bmqID);
                        // The card-type table B must hold a row for this bill, coupon and vipType,
                        // so a card type absent from BMQYCZZDYD_KLX gets no row.
                        sb_CommandText.Append(" and A.JLBH=B.JLBH and A.BMQID=B.BMQID and B.BMQID=C.BMQID");

                        if (iStoreID >= 0) sb_CommandText.Append(" and A.JLBH=E.JLBH and E.MDID=").Append(iStoreID);
                        cmd.CommandText = sb_CommandText.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        rd = cmd.ExecuteReader();
                        // Only the first matching row is read; any further rows are ignored.
                        if (rd.Read())
                        {
                            WeChatGetCouponMessageData.cardType = vip_type;
                            WeChatGetCouponMessageData.billId = JLBH;
                            // The ordinals follow the select list exactly, 0 for PAYMONEY through
                            // 25 for URL, so adding or moving a column means renumbering every
                            // read below it.
                            WeChatGetCouponMessageData.payMoney = DbUtils.GetInt(rd, 0);
                            WeChatGetCouponMessageData.couponId = DbUtils.GetInt(rd, 1);
                            WeChatGetCouponMessageData.couponMoney = DbUtils.GetDouble(rd, 2);
                            WeChatGetCouponMessageData.validDate = DbUtils.GetDateTime(rd, 3);
                            // The final argument caps the returned text length, for example 100
                            // for the coupon name.
                            WeChatGetCouponMessageData.couponName = DbUtils.GetString(rd, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                            WeChatGetCouponMessageData.limitNumber = DbUtils.GetInt(rd, 5);
                            WeChatGetCouponMessageData.limitContent = DbUtils.GetString(rd, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            WeChatGetCouponMessageData.couponBrief = DbUtils.GetString(rd, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            WeChatGetCouponMessageData.couponImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rd, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                            WeChatGetCouponMessageData.limitNumberVip = DbUtils.GetInt(rd, 9);
                            WeChatGetCouponMessageData.limitContentVip = DbUtils.GetString(rd, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                            WeChatGetCouponMessageData.brief = DbUtils.GetString(rd, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);

                            WeChatGetCouponMessageData.ruleDetail = DbUtils.GetString(rd, 12, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                            WeChatGetCouponMessageData.showName = DbUtils.GetString(rd, 13, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                            WeChatGetCouponMessageData.limitNumber_VipType = DbUtils.GetInt(rd, 14);
                            WeChatGetCouponMessageData.limitContent_VipType = DbUtils.GetString(rd, 15, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                            WeChatGetCouponMessageData.limitNumber_Day = DbUtils.GetInt(rd, 16);
                            WeChatGetCouponMessageData.limitContent_Day = DbUtils.GetString(rd, 17, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                            WeChatGetCouponMessageData.endDate = DbUtils.GetDateTime(rd, 18);
                            // The countdown is the difference of the two ConvertDateTimeInt
                            // values; if endDate converts to 1000 and server time to 400, endTime
                            // is 600, and it goes negative once endDate has passed.
                            WeChatGetCouponMessageData.endTime = CrmPubUtils.ConvertDateTimeInt(WeChatGetCouponMessageData.endDate) - CrmPubUtils.ConvertDateTimeInt(serverdatetime);

                            WeChatGetCouponMessageData.beginDate = DbUtils.GetDateTime(rd, 19);
                            WeChatGetCouponMessageData.payType = DbUtils.GetInt(rd, 20);
                            WeChatGetCouponMessageData.jf = DbUtils.GetDouble(rd, 21);
                            WeChatGetCouponMessageData.shareTitle = DbUtils.GetString(rd, 22, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                            WeChatGetCouponMessageData.shareImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rd, 23, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                            WeChatGetCouponMessageData.shareBrief = DbUtils.GetString(rd, 24, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            WeChatGetCouponMessageData.shareUrl = DbUtils.GetString(rd, 25, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        }
                        else
                        {
                            // If no coupon row matches, the call fails with apiStatus 1 and an
                            // empty info text.
                            rd.Close();
                            resultStr = "";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = resultStr;
                            return;
                        }
                        rd.Close();

                        bool bCommonMsg = false;

                        string errMsg = String.Empty;
                        // The boolean result only sets canRecieve; errMsg is not used, so a failed
                        // limit check still returns the detail with canRecieve 0.
                        bCommonMsg = checkBuyCodeCouponLimit(out errMsg, cmd,
                            1, serverdatetime,
                            WeChatGetCouponMessageData, AppHtml5InterfaceData.openid, false);
                        if (bCommonMsg == true)
                        {
                            WeChatGetCouponMessageData.canRecieve = 1;
                        }
                        else
                        {
                            WeChatGetCouponMessageData.canRecieve = 0;
                        }
                    }
                    else
                    {
                        // If no active bill is found, the call fails the same way with an empty
                        // info text.
                        resultStr = "";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = resultStr;
                        return;
                    }
                }

                catch (Exception exp)
                {
                    // By now cmd.CommandText holds the last query built, so non-database errors
                    // log that SQL for diagnosis.
                    resultStr = "微信服务处理出错";
                    if (exp is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = resultStr;

                        WriteLogStr = resultStr + " " + exp.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = resultStr;

                        WriteLogStr = resultStr + " " + exp.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetBuyCouponDetailsOfRulenew:unionid=" + AppHtml5InterfaceData.unionid + @",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + WriteLogStr + "\r\n");
                    return;
                }
                finally
                {
                    // This runs on every path after a successful Open, including the early returns
                    // inside the try block.
                    conn.Close();
                }
                if (resultStr.Length > 0)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = resultStr;
                }
                // Data is attached only when the method reaches this point, so callers get no
                // payload on any failure path.
                AppInterfaceData.data = WeChatGetCouponMessageData;
            }
        }
    }
}
