/*
 * Serves the two steps of buying a coupon package through WeChat Pay for a member: a detail lookup
 * that returns a package's price, face total, limits and whether it can still be bought, and a
 * submit step that places a WeChat Pay unified order and records it. Both public methods open
 * their own CRMDB connection, resolve the member with PromProc.FindVipBaseInformation, confirm the
 * rule in WX_QMQBGZDY is active for the caller's public account at the database server's time, and
 * then load the package row for the member's card type. Both pass that row to
 * checkBuyCouponPackageLimit, which reads purchase counters through the same command. Submit also
 * checks the request's amounts, then calls WeChat Pay and writes a payment tracking record and a
 * WX_PAYJL_YHQ row inside one transaction. Every outcome goes back through the AppInterfaceData
 * out parameter, where apiStatus 1 with info marks a failure.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Text;

using BravaLia.Pub;
using Newtonsoft.Json;
using BravaLia.Crm.WeChatPay;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 微信处理类
    /// </summary>
    public partial class WeChatBuyCouponPayProc
    {
        /// <summary>
        /// Fills AppInterfaceData.data with the package rule named by condition.billId and
        /// condition.couponId, priced for the member's card type, with canRecieve set to 1 or 0 by
        /// the purchase limits. If the rule is not active or has no package row for that card type,
        /// it returns apiStatus 1 with an empty info and leaves data unset.
        /// </summary>
        public static void WeChatGetBuyCouponPackageRuleDetail(out CrmAppInterface AppInterfaceData, WeChatGetBuyRuleDetailCondition condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string msg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            // 错误的详细信息
            string errDetialMsg = string.Empty;
            // 购买券包
            WeChatPayBuyCouponPackageRule weChatPayBuyCouponPackageRule = new WeChatPayBuyCouponPackageRule();
            WeChatPayBuyCouponRule weChatPayBuyCouponRule = new WeChatPayBuyCouponRule();

            // Each call gets its own command and connection. The outer try/finally closes the
            // connection on every return, including the early returns inside the try blocks.
            DbCommand dbCmd = DbConnManager.GetDbConnection("CRMDB").CreateCommand();
            DbDataReader dbRd = null;
            StringBuilder sqlStr = new StringBuilder();
            try
            {
                try
                {
                    // A failure to open the connection is reported and logged in the same way as a
                    // query failure below. The method then returns before any query runs.
                    dbCmd.Connection.Open();
                }
                catch (System.Exception dbE)
                {
                    msg = "微信服务处理出错";
                    // For MyDbException the log keeps only the exception message. Any other
                    // exception also appends dbCmd.CommandText, so the SQL that was running is
                    // recorded.
                    if (dbE is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        errDetialMsg = msg + " " + dbE.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        errDetialMsg = msg + " " + dbE.Message + " " + dbCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetBuyCouponDetailsOfRule:unionid=" + AppHtml5InterfaceData.unionid + ",time="
                        + DateTime.Now.ToLongTimeString() + "\r\n" + errDetialMsg + "\r\n");
                    return;
                }
                try
                {
                    int bill_Id = 0;// 购买券包规则流水号
                    int coupon_Id = condition.couponId;
                    int storeId = condition.storeId;
                    // The database server's clock, not the web server's, decides whether the
                    // rule's date window is open and which day the daily counters use.
                    DateTime serverTime = DbUtils.GetDbServerTime(dbCmd);
                    WeChatMemberCardInfo member = null;
                    // The out parameter replaces the AppInterfaceData built above. A positive
                    // apiStatus from the lookup is passed to the caller unchanged, and member is
                    // only read after that check.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out member, AppHtml5InterfaceData, dbCmd);
                    if (AppInterfaceData.apiStatus > 0)
                    {
                        return;
                    }
                    int vipType = member.vipType;
                    sqlStr.Length = 0;
                    // The rule must have STATUS 2, belong to the caller's public account and have
                    // KSRQ <= server time <= JSRQ. When no row matches, bill_Id stays 0.
                    sqlStr.Append(" select JLBH from WX_QMQBGZDY");
                    sqlStr.Append(" where STATUS=2");
                    sqlStr.Append(" and PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                    sqlStr.Append(" and JLBH=").Append(condition.billId);
                    sqlStr.Append(" and KSRQ<= ");
                    // Both placeholders are spelled with the name RQ, so the single RQ parameter
                    // added below supplies the server time to both comparisons.
                    DbUtils.SpellSqlParameter(dbCmd.Connection, sqlStr, "", "RQ", "");
                    sqlStr.Append(" and JSRQ>= ");
                    DbUtils.SpellSqlParameter(dbCmd.Connection, sqlStr, "", "RQ", "");
                    dbCmd.CommandText = sqlStr.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "RQ", serverTime);
                    dbRd = dbCmd.ExecuteReader();
                    if (dbRd.Read())
                    {
                        bill_Id = DbUtils.GetInt(dbRd, 0);
                    }
                    dbRd.Close();
                    if (bill_Id > 0)
                    {
                        // The RQ parameter from the first query would still be attached to the
                        // command. Clearing it lets the second query run with no parameters.
                        dbCmd.Parameters.Clear();
                        sqlStr.Length = 0;
                        // Joins the rule, its items, its per-card-type prices and the package
                        // definition, restricted to item TYPE 5 and to the member's card type
                        // (HYKTYPE). SUM(D.JE) adds up JE over every QBDY_ITEM row of the package,
                        // and that sum becomes couponMoney.
                        sqlStr.Append("  select C.PAYMONEY,E.QBID,SUM(D.JE),E.QBMC,B.XZCS_HY_T,B.XZCS_HY,E.IMG,B.XZCS_R,B.XZTS_HY_T,");
                        sqlStr.Append(" B.XZTS_HY,B.XZTS_R,A.BZ,A.GZMC,A.JSRQ,A.MDID,A.KSRQ,A.GZJS");
                        sqlStr.Append(" FROM WX_QMQBGZDY A,WX_QMQBGZDYITEM B, WX_QMQBGZDYITEM_KLX C,QBDY E,QBDY_ITEM D ");
                        sqlStr.Append(" WHERE A.JLBH=B.JLBH AND A.JLBH=C.JLBH AND B.TYPE=C.TYPE AND B.QID=C.QID AND  E.QBID=B.QID AND B.TYPE=5 AND E.QBID=D.QBID ");
                        sqlStr.Append(" AND A.JLBH=" + bill_Id.ToString());
                        sqlStr.Append(" AND C.HYKTYPE=" + vipType.ToString());
                        sqlStr.Append(" AND E.QBID=").Append(condition.couponId);
                        sqlStr.Append(" GROUP BY C.PAYMONEY,E.QBID,E.QBMC,B.XZCS_HY_T,B.XZCS_HY,E.IMG,B.XZCS_R,B.XZTS_HY_T,B.XZTS_HY,B.XZTS_R,A.BZ,A.GZMC,A.JSRQ,A.MDID,A.KSRQ,A.GZJS,B.XZCS,B.XZTS");
                        dbCmd.CommandText = sqlStr.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                        dbRd = dbCmd.ExecuteReader();
                        if (dbRd.Read())
                        {
                            weChatPayBuyCouponPackageRule.cardType = vipType;
                            weChatPayBuyCouponPackageRule.billId = bill_Id;
                            // Convert.ToInt32 rounds the double to the nearest integer, with
                            // halves going to the even number. For example, 990.0 becomes 990 and
                            // 10.5 becomes 10.
                            weChatPayBuyCouponPackageRule.payMoney = Convert.ToInt32(DbUtils.GetDouble(dbRd, 0));
                            weChatPayBuyCouponPackageRule.couponId = DbUtils.GetInt(dbRd, 1);
                            weChatPayBuyCouponPackageRule.couponMoney = DbUtils.GetDouble(dbRd, 2);
                            // Indices follow the SELECT list, not the order of the assignments.
                            // Here column 13 is A.JSRQ, the rule's end date, and column 15 is
                            // A.KSRQ.
                            weChatPayBuyCouponPackageRule.validDate = DbUtils.GetDateTime(dbRd, 13);
                            weChatPayBuyCouponPackageRule.couponName = DbUtils.GetString(dbRd, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                            // Each count is paired with the message column after it: XZCS_HY_T (4)
                            // with XZTS_HY_T (8), XZCS_HY (5) with XZTS_HY (9), and XZCS_R (7)
                            // with XZTS_R (10). checkBuyCouponPackageLimit returns those texts as
                            // its failure messages. This query does not set limitNumber_ZS.
                            weChatPayBuyCouponPackageRule.limitNumber = DbUtils.GetInt(dbRd, 4);
                            weChatPayBuyCouponPackageRule.limitNumberVip = DbUtils.GetInt(dbRd, 5);
                            weChatPayBuyCouponPackageRule.limitNumber_Day = DbUtils.GetInt(dbRd, 7);
                            weChatPayBuyCouponPackageRule.limitContentVip = DbUtils.GetString(dbRd, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                            weChatPayBuyCouponPackageRule.limitContent_Day = DbUtils.GetString(dbRd, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                            weChatPayBuyCouponPackageRule.limitContent = DbUtils.GetString(dbRd, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            weChatPayBuyCouponPackageRule.couponImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dbRd, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                            // When the stored image path produces an empty URL, the page gets the
                            // fixed logo path instead.
                            if (weChatPayBuyCouponPackageRule.couponImg == "")
                                weChatPayBuyCouponPackageRule.couponImg = "../image/logo/logo_06.png?t=v1";
                            weChatPayBuyCouponPackageRule.couponBrief = DbUtils.GetString(dbRd, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            weChatPayBuyCouponPackageRule.brief = DbUtils.GetString(dbRd, 12, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                            weChatPayBuyCouponPackageRule.storeId = DbUtils.GetInt(dbRd, 14);
                            weChatPayBuyCouponPackageRule.beginDate = DbUtils.GetDateTime(dbRd, 15);
                            weChatPayBuyCouponPackageRule.ruleDetail = DbUtils.GetString(dbRd, 16, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);

                            weChatPayBuyCouponPackageRule.type = (int)(CouponDetailType.Package);
                        }
                        else
                        {
                            // An active rule with no package row for this coupon and card type is
                            // reported with apiStatus 1 and an empty info.
                            dbRd.Close();
                            msg = "";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = msg;
                            return;
                        }
                        dbRd.Close();

                        bool link = false;
                        string sum = string.Empty;
                        // A quantity of 0 makes every check ask only whether a recorded count
                        // already exceeds its limit. With limit 3 and 3 bought, 3 + 0 > 3 is
                        // false, so canRecieve stays 1. The failure text written to sum is not
                        // used.
                        link = checkBuyCouponPackageLimit(out sum, dbCmd, 0, serverTime, weChatPayBuyCouponPackageRule, AppHtml5InterfaceData.openid);
                        if (link)
                        {
                            weChatPayBuyCouponPackageRule.canRecieve = 1;
                        }
                        else
                        {
                            weChatPayBuyCouponPackageRule.canRecieve = 0;
                        }
                    }
                    else
                    {
                        // An inactive rule, or an unknown billId, ends the call with apiStatus 1
                        // and an empty info.
                        msg = "";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }
                }
                catch (System.Exception dbE)
                {
                    msg = "微信服务处理出错";
                    if (dbE is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        errDetialMsg = msg + " " + dbE.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        errDetialMsg = msg + " " + dbE.Message + " " + dbCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetBuyCouponDetailsOfRule:unionid=" + AppHtml5InterfaceData.unionid + ",time="
                        + DateTime.Now.ToLongTimeString() + "\r\n" + errDetialMsg + "\r\n");
                    return;
                }
            }
            finally
            {
                dbCmd.Connection.Close();
            }

            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
            }
            // Data is set only on the path that loaded the rule. Every failure returns earlier.
            AppInterfaceData.data = weChatPayBuyCouponPackageRule;
            return;
        }

        /// <summary>
        /// Places a WeChat Pay unified order for one coupon package and returns the prepay id, the
        /// order code and the JS API parameters the page needs to open payment. It first checks
        /// that the rule is active, that the request's amounts match the stored rule and that the
        /// purchase limits allow one more. The WeChat call and the database writes share one
        /// transaction, which is committed only when the tracking record and the coupon row are
        /// both written.
        /// </summary>
        public static void WeChatSubmitBuyCouponPackageUnifiedorder(out CrmAppInterface AppInterfaceData, WeChatPayUnifiedOrderCondition condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string msg = string.Empty;
            UnifiedOrderSucccess rtnResult = new UnifiedOrderSucccess();
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            // 错误的详细信息
            string errDetialMsg = string.Empty;

            DbCommand dbCmd = DbConnManager.GetDbConnection("CRMDB").CreateCommand();
            DbDataReader dbRd = null;
            StringBuilder sqlStr = new StringBuilder();
            try
            {
                try
                {
                    dbCmd.Connection.Open();
                }
                catch (System.Exception dbE)
                {
                    msg = "微信服务处理出错";
                    if (dbE is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        errDetialMsg = msg + " " + dbE.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        errDetialMsg = msg + " " + dbE.Message + " " + dbCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitBuyCouponPackageUnifiedorder:unionid=" + AppHtml5InterfaceData.unionid + ",time="
                        + DateTime.Now.ToLongTimeString() + "\r\n" + errDetialMsg + "\r\n");
                    return;
                }
                try
                {
                    int vipId = 0;
                    int vipType = 0;
                    int bill_Id = 0;// 购买券包规则流水号
                    DateTime serverTime = DbUtils.GetDbServerTime(dbCmd);
                    WeChatPayBuyCouponRule weChatPayBuyCouponRule = new WeChatPayBuyCouponRule();
                    WeChatPayBuyCouponPackageRule weChatPayBuyCouponPackageRule = new WeChatPayBuyCouponPackageRule();
                    string unionId = AppHtml5InterfaceData.unionid;
                    int publicId = AppHtml5InterfaceData.publicid;
                    string openId = AppHtml5InterfaceData.openid;
                    string vipCardCode = string.Empty;
                    WeChatMemberCardInfo member = null;
                    // As in the detail method, the member lookup replaces AppInterfaceData through
                    // its out parameter, and a failure it reports is returned as is.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out member, AppHtml5InterfaceData, dbCmd);
                    if (AppInterfaceData.apiStatus > 0)
                    {
                        return;
                    }
                    vipId = member.vipId;
                    vipType = member.vipType;
                    vipCardCode = member.cardCode;
                    int storeId = 0;
                    sqlStr.Length = 0;
                    sqlStr.Append(" select JLBH from WX_QMQBGZDY");
                    sqlStr.Append(" where STATUS=2");
                    sqlStr.Append(" and PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                    // This is the same activity check as in the detail method. A missing or
                    // expired rule here gets an explicit "not started" message.
                    sqlStr.Append(" and JLBH=").Append(condition.billId);
                    sqlStr.Append(" and KSRQ<= ");
                    DbUtils.SpellSqlParameter(dbCmd.Connection, sqlStr, "", "RQ", "");
                    sqlStr.Append(" and JSRQ>= ");
                    DbUtils.SpellSqlParameter(dbCmd.Connection, sqlStr, "", "RQ", "");
                    dbCmd.CommandText = sqlStr.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "RQ", serverTime);
                    dbRd = dbCmd.ExecuteReader();
                    if (dbRd.Read())
                    {
                        bill_Id = DbUtils.GetInt(dbRd, 0);
                    }
                    dbRd.Close();
                    dbCmd.Parameters.Clear();
                    if (bill_Id <= 0)
                    {
                        msg = "活动暂未开始！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }

                    sqlStr.Length = 0;
                    sqlStr.Append("  select C.PAYMONEY,E.QBID,SUM(D.JE),E.QBMC,B.XZCS_HY_T,B.XZCS_HY,E.IMG,B.XZCS_R,B.XZTS_HY_T,");
                    // This query differs from the detail query: it selects B.XZCS and B.XZTS for
                    // the overall limit, and MAX(D.JSRQ), the latest end date among the package's
                    // items, which becomes validDate.
                    sqlStr.Append(" B.XZTS_HY,B.XZTS_R,A.BZ,A.GZMC,B.XZCS,B.XZTS,MAX(D.JSRQ)");
                    sqlStr.Append(" FROM WX_QMQBGZDY A,WX_QMQBGZDYITEM B, WX_QMQBGZDYITEM_KLX C,QBDY E,QBDY_ITEM D ");
                    sqlStr.Append(" WHERE A.JLBH=B.JLBH AND A.JLBH=C.JLBH AND B.TYPE=C.TYPE AND B.QID=C.QID AND  E.QBID=B.QID AND B.TYPE=5 AND E.QBID=D.QBID ");
                    sqlStr.Append(" AND A.JLBH=" + bill_Id.ToString());
                    sqlStr.Append(" AND C.HYKTYPE=" + vipType.ToString());
                    sqlStr.Append(" and E.QBID=").Append(condition.couponId);
                    sqlStr.Append(" GROUP BY C.PAYMONEY,E.QBID,E.QBMC,B.XZCS_HY_T,B.XZCS_HY,E.IMG,B.XZCS_R,B.XZTS_HY_T,B.XZTS_HY,B.XZTS_R,A.BZ,A.GZMC,B.XZCS,B.XZTS");
                    dbCmd.CommandText = sqlStr.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    dbRd = dbCmd.ExecuteReader();
                    if (dbRd.Read())
                    {
                        weChatPayBuyCouponPackageRule.cardType = vipType;
                        weChatPayBuyCouponPackageRule.billId = bill_Id;
                        weChatPayBuyCouponPackageRule.payMoney = Convert.ToInt32(DbUtils.GetDouble(dbRd, 0));
                        weChatPayBuyCouponPackageRule.couponId = DbUtils.GetInt(dbRd, 1);
                        weChatPayBuyCouponPackageRule.couponMoney = DbUtils.GetDouble(dbRd, 2);
                        weChatPayBuyCouponPackageRule.couponName = DbUtils.GetString(dbRd, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        weChatPayBuyCouponPackageRule.limitNumberVip = DbUtils.GetInt(dbRd, 5);
                        weChatPayBuyCouponPackageRule.couponImg = DbUtils.GetString(dbRd, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        if (weChatPayBuyCouponPackageRule.couponImg == "")
                            weChatPayBuyCouponPackageRule.couponImg = "../image/logo/logo_06.png?t=v1";
                        weChatPayBuyCouponPackageRule.limitNumber_Day = DbUtils.GetInt(dbRd, 7);
                        weChatPayBuyCouponPackageRule.limitContentVip = DbUtils.GetString(dbRd, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        weChatPayBuyCouponPackageRule.limitContent_Day = DbUtils.GetString(dbRd, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        weChatPayBuyCouponPackageRule.limitNumber = DbUtils.GetInt(dbRd, 4);
                        weChatPayBuyCouponPackageRule.limitContent = DbUtils.GetString(dbRd, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        weChatPayBuyCouponPackageRule.couponBrief = DbUtils.GetString(dbRd, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        weChatPayBuyCouponPackageRule.brief = DbUtils.GetString(dbRd, 12, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        // XZCS (13) is the overall count limit and XZTS (14) is its message.
                        // checkBuyCouponPackageLimit checks them only when the count is positive.
                        weChatPayBuyCouponPackageRule.limitNumber_ZS = DbUtils.GetInt(dbRd, 13);
                        weChatPayBuyCouponPackageRule.limitNumber_ZSTS = DbUtils.GetString(dbRd, 14, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        weChatPayBuyCouponPackageRule.validDate = DbUtils.GetDateTime(dbRd, 15);

                        weChatPayBuyCouponPackageRule.type = (int)(CouponDetailType.Package);
                    }
                    dbRd.Close();
                    // The request must repeat exactly the price and face total the page was shown,
                    // in the same units as the stored PAYMONEY. For example, a stored 990 only
                    // accepts totalMoney 990.
                    if (weChatPayBuyCouponPackageRule.payMoney != condition.totalMoney || weChatPayBuyCouponPackageRule.couponMoney != condition.couponMoney)
                    {
                        msg = "数据错误，请从新进入页面！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }
                    // Only single-package purchases are accepted. The limit checks below therefore
                    // always add exactly 1 to each counter.
                    if (condition.quantity != 1)
                    {
                        msg = "券包只能一次购买一张！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }
                    // When a limit is reached, msg receives that limit's stored text and is
                    // returned as info.
                    bool link = checkBuyCouponPackageLimit(out msg,dbCmd, condition.quantity, serverTime, weChatPayBuyCouponPackageRule, openId);
                    if (!link)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }
                    if (msg.Length == 0)
                    {
                        // totalMoney is converted to yuan and back again further down. For
                        // example, 990 becomes 9.9, and the order amount is then
                        // Convert.ToInt32(9.9 * 100), which is 990 fen.
                        double total_fee = Math.Round((condition.totalMoney / 100.0), 2); // 单位：人民币
                        double payMoney = Math.Round(total_fee, 2); // 单位：人民币
                        UnifiedOrderSucccesss result = new UnifiedOrderSucccesss();
                        WeChatPay.WxPayConfig.WXZFConfig wxZFConfig = new WeChatPay.WxPayConfig.WXZFConfig();
                        int bill_Id_Vip = SeqGenerator.GetSeq("CRMDB", "WX_JFFLJL", 1);
                        int flow_Id = SeqGenerator.GetSeq("CRMDB", "WX_PAYJL_JFSC", 1);
                        int publicid = publicId;
                        //加载微信支付配置参数
                        // The merchant is the one whose storeId is the caller's public account id,
                        // the id the order carries as attach and the notification looks up.
                        foreach (var zfConfig in CrmAppServerPlatform.WXZFConfigs)
                        {
                            if (zfConfig.storeId != publicid)
                                continue;
                            wxZFConfig.appId = zfConfig.appId;
                            wxZFConfig.KEY = zfConfig.KEY;
                            wxZFConfig.MCHID = zfConfig.MCHID;
                            wxZFConfig.SSLCERT_PASSWORD = zfConfig.SSLCERT_PASSWORD;
                            wxZFConfig.SSLCERT_PATH = zfConfig.SSLCERT_PATH;
                            wxZFConfig.WechatPayUrl = zfConfig.WechatPayUrl;
                            wxZFConfig.publicid = zfConfig.publicid;
                            wxZFConfig.WechatPayLimitPay = zfConfig.WechatLimitPay;
                            break;
                        }

                        // The transaction starts before the WeChat call so that a failed order, a
                        // failed tracking insert or any exception can roll back everything written
                        // on this connection.
                        DbTransaction beginTran = dbCmd.Connection.BeginTransaction();

                        try
                        {
                            string prepay_id = string.Empty;
                            string codeno = string.Empty;
                            string resultCode = string.Empty;
                            // 微信统一下单（调用微信支付统一下单API)
                            WeChatPay.JsApiPay jsApiPay = new WeChatPay.JsApiPay();
                            jsApiPay.openid = openId;
                            // 9.9 * 100 in double arithmetic is slightly above 990.
                            // Convert.ToInt32 rounds to nearest rather than truncating, so the fen
                            // amount stays 990.
                            jsApiPay.total_fee = Convert.ToInt32(payMoney * 100);//总金额, 单位：分
                            jsApiPay.payBody = "钱买券包支付";
                            string timeStart = string.Empty;
                            // This 30-minute expiry is only an initial value.
                            // GetUnifiedOrderResult overwrites time_expire, timeStart and codeno
                            // through its out parameters, and those values are stored in the
                            // tracking record.
                            string time_expire = serverTime.AddMinutes(30).ToString("yyyyMMddHHmmss");
                            if (prepay_id.Length <= 0)
                            {
                                codeno = string.Empty;
                                // Sends the unified order with the chosen merchant settings.
                                // GetPayResult inspects the response and, on failure, puts the
                                // reason in msg, which becomes the returned info after the
                                // rollback.
                                jsApiPay.unifiedOrderResult = jsApiPay.GetUnifiedOrderResult(out codeno, out timeStart, out time_expire, wxZFConfig, vipId, publicid);
                                if (!WeChatPay.WeChatPayApi.GetPayResult(out msg, jsApiPay.unifiedOrderResult, wxZFConfig, ref resultCode))
                                {
                                    beginTran.Rollback();
                                    AppInterfaceData.apiStatus = 1;
                                    AppInterfaceData.info = msg;
                                    return;
                                }
                            }

                            // Builds the parameters the page passes to the WeChat JS API. They are
                            // deserialized into PayJsApiParameters for the response.
                            string JsApiParameters = jsApiPay.GetJsApiParameters(wxZFConfig);
                            double payMoneyTotal = Math.Round(((double)condition.totalMoney), 2);
                            if (prepay_id.Length > 0)
                            {
                                rtnResult.prepayId = prepay_id;
                                rtnResult.code = codeno;
                                rtnResult.jsApi = JsonConvert.DeserializeObject<PayJsApiParameters>(JsApiParameters);


                                beginTran.Commit();
                                AppInterfaceData.apiStatus = 0;
                                AppInterfaceData.data = rtnResult;
                                return;
                            }
                            rtnResult.code = codeno;
                            // The prepay id is read from the unified order response. It is stored
                            // both in the response and in the tracking record.
                            rtnResult.prepayId = jsApiPay.unifiedOrderResult.GetValue("prepay_id").ToString();

                            rtnResult.jsApi = JsonConvert.DeserializeObject<PayJsApiParameters>(JsApiParameters);
                            AppInterfaceData.apiStatus = 0;
                            AppInterfaceData.data = rtnResult;
                            // 建立微信支付请求流水跟踪记录
                            ConformPay confirmpay = new ConformPay();
                            confirmpay.billId = condition.billId;
                            confirmpay.billType = (int)BillType.WXPayQianMeiQBJKJF;
                            confirmpay.code = codeno;
                            confirmpay.openId = openId;
                            confirmpay.unionId = unionId;
                            confirmpay.vipId = vipId;
                            confirmpay.publicId = publicId;
                            confirmpay.serverTime = serverTime;
                            confirmpay.timeEnd = time_expire;
                            confirmpay.timeStart = timeStart;
                            confirmpay.totalMoney = condition.totalMoney;
                            confirmpay.vipType = vipType;
                            confirmpay.cardCode = vipCardCode;
                            confirmpay.rePay = 1;
                            confirmpay.prepayId = rtnResult.prepayId;
                            // The command must be enlisted in the transaction before it is used.
                            // Otherwise ADO.NET providers such as SqlClient reject commands on a
                            // connection that has an open transaction.
                            dbCmd.Transaction = beginTran;
                            // This call replaces AppInterfaceData again, discarding the status and
                            // data set just above. That is why the success branch further down
                            // sets apiStatus and data once more.
                            PromProc.ProSetPayInformation(out AppInterfaceData, confirmpay, dbCmd);
                            if (AppInterfaceData.apiStatus > 0)
                            {
                                msg = AppInterfaceData.info;
                            }

                            // The coupon row is written only when the tracking record succeeded.
                            // If it failed, msg holds its info and the transaction is rolled back
                            // below.
                            if (msg.Length <= 0)
                            {
                                bool rt = true;
                                if (rt)
                                {
                                    dbCmd.Parameters.Clear();
                                    sqlStr.Length = 0;
                                    // The row is keyed by the order code and stores the package
                                    // id, the face total, its end date, the store, the quantity
                                    // and the amount the request supplied. The store id is written
                                    // to both MDID and BILLMDID.
                                    sqlStr.Append(" insert into WX_PAYJL_YHQ(CODE,YHQID,YHQJE,YHQJSRQ,MDID,SL,SETMONEY,BILLMDID)");
                                    sqlStr.Append(" values(");
                                    sqlStr.Append(" '").Append(codeno).Append("'");
                                    sqlStr.Append(",").Append(weChatPayBuyCouponPackageRule.couponId);
                                    sqlStr.Append(",").Append(weChatPayBuyCouponPackageRule.couponMoney);
                                    DbUtils.SpellSqlParameter(dbCmd.Connection, sqlStr, ",", "YHQJSRQ", "");
                                    sqlStr.Append(",").Append(condition.storeId);
                                    sqlStr.Append(",").Append(condition.quantity);
                                    sqlStr.Append(",").Append(condition.couponMoney);
                                    sqlStr.Append(",").Append(condition.storeId);
                                    sqlStr.Append(")");
                                    dbCmd.CommandText = sqlStr.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                                    // The end date is bound with its time part removed. For
                                    // example, an end date at 23:59 on some day is stored as 00:00
                                    // of that day.
                                    DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "YHQJSRQ", weChatPayBuyCouponPackageRule.validDate.Date);
                                    dbCmd.ExecuteNonQuery();
                                }
                            }
                            // On rollback, msg still holds the tracking error. The check after the
                            // finally block turns it into apiStatus 1 with that info.
                            if (msg.Length > 0)
                                beginTran.Rollback();
                            else
                            {
                                //处理成功提交前台马上调用微信支付请求
                                beginTran.Commit();
                                AppInterfaceData.apiStatus = 0;
                                AppInterfaceData.data = rtnResult;
                            }
                        }
                        catch (System.Exception dbE)
                        {
                            // Any exception after BeginTransaction rolls back first, then is
                            // reported and logged like the other failures.
                            beginTran.Rollback();

                            msg = "微信服务处理出错";
                            if (dbE is EVVONEX.Pub.MyDbException)
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = msg;
                                errDetialMsg = msg + " " + dbE.Message;
                            }
                            else
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = msg;
                                errDetialMsg = msg + " " + dbE.Message + " " + dbCmd.CommandText;
                            }
                            CrmPubUtils.WriteErrorLog("WeChatSubmitBuyCouponPackageUnifiedorder:unionid=" + AppHtml5InterfaceData.unionid + ",time="
                                + DateTime.Now.ToLongTimeString() + "\r\n" + errDetialMsg + "\r\n");
                            return;
                        }
                    }
                }
                catch (System.Exception dbE)
                {
                    msg = "微信服务处理出错";
                    if (dbE is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        errDetialMsg = msg + " " + dbE.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        errDetialMsg = msg + " " + dbE.Message + " " + dbCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitBuyCouponPackageUnifiedorder:unionid=" + AppHtml5InterfaceData.unionid + ",time="
                        + DateTime.Now.ToLongTimeString() + "\r\n" + errDetialMsg + "\r\n");
                    return;
                }
            }
            finally
            {
                dbCmd.Connection.Close();
            }

            // This path is reached when the tracking record failed: it sets the failure status
            // after the connection is closed.
            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
            }
        }

        /// <summary>
        /// 购买券包限制判断
        /// </summary>
        private static bool checkBuyCouponPackageLimit(out string msg, DbCommand cmd, int quantity, DateTime serverTime, WeChatPayBuyCouponPackageRule ruleDetail, string openid, bool isSingle=true)
        {
            // Checks up to four purchase counters in a fixed order: overall for the rule and
            // package, all buyers on the server date, this openid on the server date, and this
            // openid overall (the last only when isSingle is true). A check runs only when its
            // limit is positive, and a missing counter row counts as 0. The first check where the
            // recorded count plus quantity exceeds the limit sets msg to that limit's text and
            // returns false. The method reuses the caller's command and reader-free connection
            // state.
            msg = string.Empty;
            StringBuilder sqlStr = new StringBuilder();
            DbDataReader rd = null;
            // Clears any parameters the caller left on the shared command, so they do not leak
            // into the counter queries.
            cmd.Parameters.Clear();
            if (ruleDetail.limitNumber_ZS > 0)
            {
                int payQuantity = 0;
                sqlStr.Length = 0;
                sqlStr.Append("select  PAYSL  from WX_BUGCOUPONPACKAGE_LIMIT where JLBH = ").Append(ruleDetail.billId);
                sqlStr.Append(" and YHQID=").Append(ruleDetail.couponId);
                cmd.CommandText = sqlStr.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                rd = cmd.ExecuteReader();
                if (rd.Read())
                {
                    payQuantity = DbUtils.GetInt(rd, 0);
                }
                rd.Close();
                // For example, with limitNumber_ZS 100, 100 already sold and quantity 1, 101 > 100
                // fails. With 99 sold, 100 > 100 passes.
                if (payQuantity + quantity > ruleDetail.limitNumber_ZS)
                {
                    msg = ruleDetail.limitNumber_ZSTS;
                    return false;
                }
            }
            if (ruleDetail.limitNumber_Day > 0)
            {
                int payQuantity_Day = 0;
                sqlStr.Length = 0;
                sqlStr.Append("select  PAYSL  from WX_BUGCOUPONPACKAGE_LIMIT_RQ where JLBH = ").Append(ruleDetail.billId);
                sqlStr.Append(" and YHQID=").Append(ruleDetail.couponId);
                // The date is appended unquoted as an eight-digit yyyyMMdd number from the server
                // time, so counters roll over at the database server's midnight.
                sqlStr.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                cmd.CommandText = sqlStr.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                rd = cmd.ExecuteReader();
                if (rd.Read())
                {
                    payQuantity_Day = DbUtils.GetInt(rd, 0);
                }
                rd.Close();
                if (payQuantity_Day + quantity > ruleDetail.limitNumber_Day)
                {
                    msg = ruleDetail.limitContent_Day;
                    return false;
                }
            }
            if (ruleDetail.limitNumber > 0)
            {
                int payQuantity_O = 0;
                sqlStr.Length = 0;
                sqlStr.Append("select  PAYSL  from WX_BUGCOUPONPACKAGE_LIMIT_DAY where JLBH = ").Append(ruleDetail.billId);
                sqlStr.Append(" and YHQID=").Append(ruleDetail.couponId);
                sqlStr.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                sqlStr.Append(" and OPENID=");
                DbUtils.SpellSqlParameter(cmd.Connection, sqlStr, "", "OPENID", "");
                cmd.CommandText = sqlStr.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbParameter openidParam = cmd.CreateParameter();
                openidParam.ParameterName = "OPENID";
                // A null openid is bound as DBNull.Value.
                openidParam.Value = (object)openid ?? DBNull.Value;
                cmd.Parameters.Add(openidParam);
                rd = cmd.ExecuteReader();
                if (rd.Read())
                {
                    payQuantity_O = DbUtils.GetInt(rd, 0);
                }
                rd.Close();
                cmd.Parameters.Clear();
                // limitRest_Day is set before the comparison, so it is filled even when the check
                // fails, and only when limitNumber is positive. For example, with limit 2 and 1
                // bought today it is 1, and 1 + 1 > 2 passes.
                ruleDetail.limitRest_Day = ruleDetail.limitNumber - payQuantity_O;
                if (payQuantity_O + quantity > ruleDetail.limitNumber)
                {
                    msg = ruleDetail.limitContent;
                    return false;
                }
            }
            // The per-openid overall limit is checked only when isSingle is true. Both callers
            // here rely on its default of true.
            if (isSingle)
            {
                if (ruleDetail.limitNumberVip > 0)
                {
                    int payQuantityVip = 0;
                    sqlStr.Length = 0;
                    sqlStr.Append("select  PAYSL  from WX_BUGCOUPONPACKAGE_LIMIT_HY where JLBH = ").Append(ruleDetail.billId);
                    sqlStr.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sqlStr.Append(" and OPENID = ");
                    DbUtils.SpellSqlParameter(cmd.Connection, sqlStr, "", "OPENID", "");
                    cmd.CommandText = sqlStr.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbParameter openidParam = cmd.CreateParameter();
                    openidParam.ParameterName = "OPENID";
                    openidParam.Value = (object)openid ?? DBNull.Value;
                    cmd.Parameters.Add(openidParam);
                    rd = cmd.ExecuteReader();
                    if (rd.Read())
                    {
                        payQuantityVip = DbUtils.GetInt(rd, 0);
                    }
                    rd.Close();
                    cmd.Parameters.Clear();
                    if (payQuantityVip + quantity > ruleDetail.limitNumberVip)
                    {
                        msg = ruleDetail.limitContentVip;
                        return false;
                    }
                }
            }
            // Every path that reaches this point leaves msg empty, so it returns true.
            return msg.Length == 0;
        }
    }
}
