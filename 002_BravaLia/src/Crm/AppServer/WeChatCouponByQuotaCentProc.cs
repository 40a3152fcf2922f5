/*
 * Serves the WeChat points-for-coupon exchange in three ways: it lists the active exchange rules
 * with each coupon's remaining quantity, it shows one coupon's detail, and it submits an exchange.
 * Every public method follows the same path. It opens the "CRMDB" connection and resolves the
 * member card through PromProc.FindVipBaseInformation. It then reads the database server time,
 * fetches rule data from PromRuleSearcher, and counts WX_JFFLJL rows to reduce the available
 * quantity. The outcome goes into the out CrmAppInterface: apiStatus 1 plus info on failure, data
 * on success. One DbCommand is reused for each call, so its parameters are cleared before each new
 * statement. The submit method deducts points and issues each pack entry inside one transaction.
 * If issuing fails after the deduction, it rolls back and sends a points entry with the opposite
 * sign.
 */
using EVVONEX.Pub;
using BravaLia.Crm.AppRule;
using BravaLia.Pub;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;



namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 微信按积分定义多张优惠券
    /// </summary>
    public class WeChatCouponByQuotaCentProc
    {
        /// <summary>
        /// 获取兑换优惠券规则列表
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetCouponByQuotaCentRule(out CrmAppInterface AppInterfaceData, GetCouponByCentRuleList_Param condition, AppHtml5Interface AppHtml5InterfaceData)
        {

            // result collects the message shown to the caller. Any non-empty value left at the end
            // turns the response into apiStatus 1 with that text, even when the payload was partly
            // filled.
            string result = string.Empty;
            // resultLog holds the longer text that goes only to the error log, never to the
            // caller.
            string resultLog = string.Empty;

            // AppInterfaceData is an out parameter, so it must be assigned before the first
            // return. This instance is what the caller gets when opening the connection fails.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            // Payload for the rule list. It is attached to the response only on paths that reach
            // the end of the method; the early returns inside the second try leave it off.
            WeChatGetCouponByQuotaCentRule data = new WeChatGetCouponByQuotaCentRule();

            int vipType = 0;
            int vipId = 0;
            string vipName = string.Empty;
            string unionid = string.Empty;
            int defStoreId = 0;

            //定义数据访问环境
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            // This single command is reused for the rule query and the usage-count query. The
            // reader and the SQL builder below are reused the same way, so each step must close
            // the reader and reset the builder before the next statement.
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dataReader = null;
            StringBuilder sqlCode = new StringBuilder();

            try
            {
                conn.Open();
            }
            catch (Exception err)
            {
                result = "微信服务处理出错";
                // Both branches give the caller the same apiStatus and message. The only
                // difference is that the non-database branch also appends the command text to the
                // log line.
                if (err is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = result;
                    resultLog = result + " " + err.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = result;
                    resultLog = result + " " + err.Message + " " + cmd.CommandText;
                }
                // The log line carries the caller's unionid and local time so a failed open can be
                // traced to a request.
                CrmPubUtils.WriteErrorLog("WeChatGetCouponByQuotaCentRule:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + resultLog + "\r\n");
                return;
            }
            try
            {
                //获得会员卡信息
                WeChatMemberCardInfo cardInfo = null;
                // FindVipBaseInformation assigns AppInterfaceData through its own out parameter,
                // so from here on the response object is the one it produced. A positive apiStatus
                // means the member could not be resolved; its response is returned as is, and the
                // finally block still closes the connection.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out cardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                    return;

                vipId = cardInfo.vipId;
                vipType = cardInfo.vipType;
                vipName = cardInfo.name;

                data.vipNo = cardInfo.cardCode;
                data.vipType = vipType;
                data.vipName = vipName;
                // Point shows the card's validCent, the balance the client compares against each
                // coupon's payCent.
                data.Point = cardInfo.validCent;

                // The database server's clock is used rather than the local one, so the date
                // filter below matches the dates stored in the rule table.
                DateTime serverTime = BravaLia.Pub.DbUtils.GetDbServerTime(cmd);
                int publicid = AppHtml5InterfaceData.publicid;
                unionid = AppHtml5InterfaceData.unionid;

                // A negative storeId means the caller did not pick a store, so the default store
                // for this publicid and unionid is looked up. Zero or a positive value is used as
                // given; for example, -1 triggers GetDefaultStore, while 0 stays 0.
                defStoreId = condition.storeId;
                if (defStoreId < 0)
                {
                    defStoreId = CrmPubUtils.GetDefaultStore(cmd, publicid, unionid, conn);
                }

                WeChatGetCouponByQuotaCentRuleBill findRuleBill = null;
                //查询最近一期活动ID
                sqlCode.Length = 0;
                // Only rules with STATUS=2 qualify. Ordering by JLBH descending, and reading only
                // the first row below, picks the rule with the highest JLBH among those active
                // today.
                sqlCode.Append(" SELECT JLBH,MDID,JFCLFS FROM WX_JFHQGZDY WHERE STATUS=2 ");
                sqlCode.Append(" and PUBLICID=").Append(publicid);
                sqlCode.Append(" and KSRQ<= ");
                // SpellSqlParameter appends a placeholder named KSRQ in the connection's parameter
                // syntax. The same name is bound after logging, so the two names must stay
                // identical.
                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlCode, string.Empty, "KSRQ", string.Empty);
                sqlCode.Append(" and JSRQ>= ");
                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlCode, string.Empty, "JSRQ", string.Empty);
                sqlCode.Append(" ORDER BY JLBH DESC ");
                cmd.CommandText = sqlCode.ToString();
                // The SQL is logged before the parameters are bound, so the log shows placeholders
                // rather than dates.
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                // Both bounds get the server date at midnight. A rule therefore matches when KSRQ
                // is on or before today's midnight and JSRQ is on or after it, so a rule whose
                // JSRQ is today's date still counts.
                BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "KSRQ", serverTime.Date);
                BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", serverTime.Date);
                dataReader = cmd.ExecuteReader();
                // Reading once keeps only the newest rule; any older active rules are ignored by
                // this method and are handled by the MC variant.
                if (dataReader.Read())
                {
                    findRuleBill = new WeChatGetCouponByQuotaCentRuleBill();
                    findRuleBill.billId = BravaLia.Pub.DbUtils.GetInt(dataReader, 0);
                    findRuleBill.storeId = BravaLia.Pub.DbUtils.GetInt(dataReader, 1);
                    findRuleBill.fixMethod = BravaLia.Pub.DbUtils.GetInt(dataReader, 2);
                }
                // The reader must be closed before the command runs again. Clearing the parameters
                // keeps KSRQ and JSRQ from being sent with the next statement, which uses none.
                dataReader.Close();
                cmd.Parameters.Clear();
                // No active row, or a row whose JLBH read as zero or negative, means no running
                // activity. The not-started message is returned without a payload.
                if (findRuleBill == null || findRuleBill.billId <= 0)
                {
                    result = "活动暂未开始，敬请期待！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = result;
                    conn.Close();
                    return;
                }
                data.billId = findRuleBill.billId;
                if (data.billId <= 0)
                {
                    result = "活动暂未开始，敬请期待！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = result;
                    conn.Close();
                    return;
                }

                // The rule's own store wins when it is positive; otherwise the requested or
                // default store is used. For example, MDID 0 with defStoreId 12 gives 12.
                int storeId = 0;
                if (findRuleBill.storeId > 0)
                {
                    storeId = findRuleBill.storeId;
                }
                else
                {
                    storeId = defStoreId;
                }

                // The cached pool returns the rule of this bill for the member's card type and
                // m_authId. Null means this card type has nothing to exchange under the current
                // activity.
                WeChatQuotaCentBuyCouponRule oneRule = PromRuleSearcher.WeChatCentBuyCouponPool.GetGiftRule(findRuleBill.billId, vipType, AppHtml5InterfaceData.m_authId);
                if (oneRule == null)
                {
                    result = "您的卡类型没有可兑换优惠券！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = result;
                    conn.Close();
                    return;
                }
                data.vipTypeName = oneRule.vipTypeName;
                data.Note = oneRule.Note;
                data.StoreId = oneRule.StoreId;
                data.StoreName = oneRule.StoreName;

                List<WeChatGetCouponByQuotaCentRuleCouponItem> couponItemList = new List<WeChatGetCouponByQuotaCentRuleCouponItem>();

                // A rule without coupon items skips the counting and sorting entirely and falls to
                // the else branch, which sets a failure message.
                if (oneRule.item != null && oneRule.item.Count > 0)
                {
                    // Each pool item is copied into a response item. isok always starts true, the
                    // notes start empty, and changedCount starts at zero until the usage query
                    // below fills it in.
                    for (var n = 0; n < oneRule.item.Count; n++)
                    {
                        WeChatGetCouponByQuotaCentRuleCouponItem item = new WeChatGetCouponByQuotaCentRuleCouponItem();
                        item.couponId = oneRule.item[n].couponId;
                        item.couponType = oneRule.item[n].couponType;
                        item.couponName = oneRule.item[n].couponName;
                        item.couponAmount = oneRule.item[n].couponAmount;
                        item.couponPrice = oneRule.item[n].couponPrice;
                        item.LimitNote = string.Empty;
                        item.imageUrl = oneRule.item[n].image;
                        item.picture = oneRule.item[n].Picture;
                        item.couponNote = oneRule.item[n].couponNote;
                        item.isok = true;
                        item.promNote = string.Empty;
                        item.isChosen = oneRule.item[n].isChosen;
                        item.payType = oneRule.item[n].payType;
                        item.payCent = oneRule.item[n].payCent;
                        item.payMoney = oneRule.item[n].payMoney;
                        item.changedCount = 0;
                        // Starting quantity: kcsl when it is at least 1. Otherwise the
                        // per-promotion limit, then the per-day limit, then 0. For example, kcsl 0
                        // with LimitNumberOfOnePromotion 5 gives 5; kcsl 0, per-promotion 0 and
                        // per-day 3 gives 3.
                        item.couponCount = oneRule.item[n].kcsl;
                        if (item.couponCount < 1)
                        {
                            if (oneRule.item[n].LimitNumberOfOnePromotion > 0)
                                item.couponCount = oneRule.item[n].LimitNumberOfOnePromotion;
                            else if (oneRule.item[n].LimitNumberOfOnePromotionEveryDay > 0)
                                item.couponCount = oneRule.item[n].LimitNumberOfOnePromotionEveryDay;
                            else
                                item.couponCount = 0;
                        }
                        couponItemList.Add(item);
                    }

                    int tempCouponId = 0;
                    int tempCouponType = 0;
                    int useCount = 0;
                    sqlCode.Length = 0;
                    cmd.Parameters.Clear();
                    // Counts exchange records with STATUS 0 or 1 for each coupon id and type. The
                    // count is limited to the requested or default store and to this rule bill
                    // through GZJLBH. Submitted exchanges are inserted with STATUS 0, so they are
                    // counted here.
                    sqlCode.Append(" select LPID,LPLX,COUNT(1) TOTAL from WX_JFFLJL WHERE STATUS in (0,1) ");
                    sqlCode.Append(" AND MDID=").Append(defStoreId);
                    // The IN list is built from the item ids and cannot be empty here, because
                    // this branch runs only when at least one item exists. For example, ids 11 and
                    // 12 produce "LPID IN (11,12)".
                    sqlCode.Append(" AND LPID IN (").Append(string.Join<int>(",", couponItemList.Select(o => o.couponId))).Append(")");
                    sqlCode.Append(" AND GZJLBH=").Append(data.billId);
                    sqlCode.Append(" GROUP BY LPID,LPLX ");
                    cmd.CommandText = sqlCode.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    // This statement has no parameters; every value is written into the SQL text.
                    dataReader = cmd.ExecuteReader();
                    while (dataReader.Read())
                    {
                        tempCouponId = BravaLia.Pub.DbUtils.GetInt(dataReader, 0);
                        tempCouponType = BravaLia.Pub.DbUtils.GetInt(dataReader, 1);
                        useCount = BravaLia.Pub.DbUtils.GetInt(dataReader, 2);
                        // Rows are matched to items by couponId alone, and First returns the
                        // earliest item with that id.
                        if (couponItemList.Any(o => o.couponId == tempCouponId))
                        {
                            WeChatGetCouponByQuotaCentRuleCouponItem tempItem = couponItemList.First(o => o.couponId == tempCouponId);
                            tempItem.changedCount = useCount;
                            // Remaining quantity is the starting quantity minus the recorded
                            // exchanges, floored at zero. For example, 5 available and 3 used
                            // gives 2; 5 available and 7 used gives -2, which is clamped to 0.
                            tempItem.couponCount = tempItem.couponCount - tempItem.changedCount;
                            if (tempItem.couponCount < 0)
                            {
                                tempItem.couponCount = 0;
                            }
                        }
                    }
                    dataReader.Close();

                    // sortField 3 orders by exchanged count: descending when sortType is 1,
                    // otherwise ascending. Any other sortField orders by isok descending. Every
                    // isok is true and LINQ ordering is stable, so that branch keeps the pool's
                    // original order.
                    if (condition.sortField == 3)
                    {
                        if (condition.sortType == 1)
                        {
                            couponItemList = couponItemList.OrderByDescending(s => s.changedCount).ToList();
                        }
                        else
                        {
                            couponItemList = couponItemList.OrderBy(s => s.changedCount).ToList();
                        }
                    }
                    else
                    {
                        couponItemList = couponItemList.OrderByDescending(s => s.isok).ToList();
                    }

                    // The sorted list is attached only if the payload has no item list yet.
                    if (data.item == null)
                        data.item = couponItemList;
                }
                else
                {
                    // With no items, this message makes the final response a failure. The payload
                    // with the member and rule header is still attached.
                    result = "兑换优惠券定义！";
                }
            }
            catch (Exception err)
            {
                // Unexpected errors are logged with err.ToString, which includes the stack trace.
                // The caller sees only the generic service message.
                result = "微信服务处理出错";
                if (err is MyDbException)
                {
                    resultLog = result + " " + err.ToString();
                }
                else
                {
                    resultLog = result + " " + err.ToString() + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetCouponByQuotaCentRule:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + resultLog + "\r\n");
            }
            finally
            {
                // Runs on every exit from the second try, including the early returns, so the
                // connection is closed on all of them.
                conn.Close();
            }

            // A message left in result overrides any success state with apiStatus 1.
            if (result.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = result;
            }

            // The payload is attached even when result was set by the catch block or the
            // empty-item branch.
            AppInterfaceData.data = data;
        }


        /// <summary>
        /// 获取兑换优惠券规则列表，多次活动
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetCouponByQuotaCentRuleMC(out CrmAppInterface AppInterfaceData, GetCouponByCentRuleList_Param condition, AppHtml5Interface AppHtml5InterfaceData)
        {

            // Same contract as the single-activity list. The difference is that the payload holds
            // one rule entry for each active exchange bill instead of only the newest one.
            string result = string.Empty;
            string resultLog = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            // data.itemList gathers one rule for each bill that has coupon items, in the order the
            // bills are read.
            WeChatGetCouponByQuotaCent data = new WeChatGetCouponByQuotaCent();
            data.itemList = new List<WeChatGetCouponByQuotaCentRuleMC>();
            WeChatGetCouponByQuotaCentRuleMC rule = new WeChatGetCouponByQuotaCentRuleMC();

            int vipType = 0;
            int vipId = 0;
            string vipName = string.Empty;
            string unionid = string.Empty;
            int defStoreId = 0;

            //定义数据访问环境
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dataReader = null;
            StringBuilder sqlCode = new StringBuilder();
            List<int> billIdList = new List<int>();

            try
            {
                // Opening separately lets a connection failure return immediately with the generic
                // message.
                conn.Open();
            }
            catch (Exception err)
            {
                result = "微信服务处理出错";
                if (err is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = result;
                    resultLog = result + " " + err.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = result;
                    resultLog = result + " " + err.Message + " " + cmd.CommandText;
                }
                // The log prefix is the same as in the single-activity list, so entries from both
                // methods share it.
                CrmPubUtils.WriteErrorLog("WeChatGetCouponByQuotaCentRule:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + resultLog + "\r\n");
                return;
            }
            try
            {
                //获得会员卡信息
                WeChatMemberCardInfo cardInfo = null;
                // The response object is replaced by the one FindVipBaseInformation assigns. A
                // positive apiStatus returns that response directly, and the finally block closes
                // the connection.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out cardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                    return;

                vipId = cardInfo.vipId;
                vipType = cardInfo.vipType;
                vipName = cardInfo.name;

                rule.vipNo = cardInfo.cardCode;
                rule.vipType = vipType;
                rule.vipName = vipName;
                rule.Point = cardInfo.validCent;

                // Server time drives the same active-date filter used by the single-activity list.
                DateTime serverTime = BravaLia.Pub.DbUtils.GetDbServerTime(cmd);
                int publicid = AppHtml5InterfaceData.publicid;
                unionid = AppHtml5InterfaceData.unionid;

                // A negative storeId triggers the default-store lookup; zero or a positive value
                // is kept as given.
                defStoreId = condition.storeId;
                if (defStoreId < 0)
                {
                    defStoreId = CrmPubUtils.GetDefaultStore(cmd, publicid, unionid, conn);
                }

                List<WeChatGetCouponByQuotaCentRuleBill> findRuleBill = new List<WeChatGetCouponByQuotaCentRuleBill>();
                //查询最近一期活动ID
                sqlCode.Length = 0;
                // PUBLICID is selected as well, so each returned rule can report which publicid
                // its bill belongs to.
                sqlCode.Append(" SELECT JLBH,MDID,JFCLFS,PUBLICID FROM WX_JFHQGZDY WHERE STATUS=2 ");
                // When publicid equals 9001 no PUBLICID condition is added, so active bills of
                // every publicid are returned.
                if (publicid != 9001)
                {
                    //集团账号查询所有公众号对应的 优惠卷兑换活动
                    sqlCode.Append(" and PUBLICID=").Append(publicid);
                }
                sqlCode.Append(" and KSRQ<= ");
                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlCode, string.Empty, "KSRQ", string.Empty);
                sqlCode.Append(" and JSRQ>= ");
                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlCode, string.Empty, "JSRQ", string.Empty);
                sqlCode.Append(" ORDER BY JLBH DESC ");
                cmd.CommandText = sqlCode.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                // Both date placeholders get the server date at midnight, giving the same KSRQ <=
                // today <= JSRQ window as the single-activity query.
                BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "KSRQ", serverTime.Date);
                BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", serverTime.Date);
                dataReader = cmd.ExecuteReader();
                // Every active row is collected, not just the first. Because of ORDER BY JLBH
                // DESC, bills are processed newest first.
                while (dataReader.Read())
                {
                    WeChatGetCouponByQuotaCentRuleBill tempRuleBill = new WeChatGetCouponByQuotaCentRuleBill();
                    tempRuleBill.billId = BravaLia.Pub.DbUtils.GetInt(dataReader, 0);
                    tempRuleBill.storeId = BravaLia.Pub.DbUtils.GetInt(dataReader, 1);
                    tempRuleBill.fixMethod = BravaLia.Pub.DbUtils.GetInt(dataReader, 2);
                    tempRuleBill.publicid = BravaLia.Pub.DbUtils.GetInt(dataReader, 3);
                    findRuleBill.Add(tempRuleBill);
                }

                // Closing the reader and clearing parameters frees the command for the per-bill
                // count queries inside the loop.
                dataReader.Close();
                cmd.Parameters.Clear();
                // findRuleBill is never null here, so the Count test alone decides whether any
                // activity is running.
                if (findRuleBill == null || findRuleBill.Count <= 0)
                {
                    result = "活动暂未开始，敬请期待！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = result;
                    conn.Close();
                    return;
                }

                // Each bill gets a fresh rule object carrying the member header plus this bill's
                // id and publicid, so entries do not share state.
                foreach (WeChatGetCouponByQuotaCentRuleBill findOneBill in findRuleBill)
                {
                    rule = new WeChatGetCouponByQuotaCentRuleMC();
                    rule.vipNo = cardInfo.cardCode;
                    rule.vipType = vipType;
                    rule.vipName = vipName;
                    rule.Point = cardInfo.validCent;
                    rule.billId = findOneBill.billId;
                    rule.publicid = findOneBill.publicid;
                    // A single bill with a non-positive id ends the whole call with the
                    // not-started message. Rules already gathered for earlier bills are not
                    // returned.
                    if (rule.billId <= 0)
                    {
                        result = "活动暂未开始，敬请期待！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = result;
                        conn.Close();
                        return;
                    }

                    int storeId = 0;

                    // A bill with no rule for this card type also ends the whole call. The rules
                    // already gathered are discarded because the payload is attached only at the
                    // end.
                    WeChatQuotaCentBuyCouponRule oneRule = PromRuleSearcher.WeChatCentBuyCouponPool.GetGiftRule(findOneBill.billId, vipType, AppHtml5InterfaceData.m_authId);
                    if (oneRule == null)
                    {
                        result = "您的卡类型没有可兑换优惠券！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = result;
                        conn.Close();
                        return;
                    }
                    rule.vipTypeName = oneRule.vipTypeName;
                    rule.Note = oneRule.Note;
                    rule.StoreId = oneRule.StoreId;
                    rule.StoreName = oneRule.StoreName;

                    List<WeChatGetCouponByQuotaCentRuleCouponItemMC> couponItemList = new List<WeChatGetCouponByQuotaCentRuleCouponItemMC>();

                    if (oneRule.item != null && oneRule.item.Count > 0)
                    {
                        for (var n = 0; n < oneRule.item.Count; n++)
                        {
                            WeChatGetCouponByQuotaCentRuleCouponItemMC item = new WeChatGetCouponByQuotaCentRuleCouponItemMC();
                            item.couponId = oneRule.item[n].couponId;
                            item.couponType = oneRule.item[n].couponType;
                            item.couponName = oneRule.item[n].couponName;
                            item.couponAmount = oneRule.item[n].couponAmount;
                            item.couponPrice = oneRule.item[n].couponPrice;
                            item.LimitNote = string.Empty;
                            item.imageUrl = oneRule.item[n].image;
                            item.picture = oneRule.item[n].Picture;
                            item.couponNote = oneRule.item[n].couponNote;
                            item.isok = true;
                            item.promNote = string.Empty;
                            item.isChosen = oneRule.item[n].isChosen;
                            item.payType = oneRule.item[n].payType;
                            item.payCent = oneRule.item[n].payCent;
                            item.payMoney = oneRule.item[n].payMoney;
                            item.changedCount = 0;
                            item.couponCount = oneRule.item[n].kcsl;
                            // Same quantity fallback as the single-activity list: kcsl if at least
                            // 1, else the per-promotion limit, else the per-day limit, else 0.
                            if (item.couponCount < 1)
                            {
                                if (oneRule.item[n].LimitNumberOfOnePromotion > 0)
                                    item.couponCount = oneRule.item[n].LimitNumberOfOnePromotion;
                                else if (oneRule.item[n].LimitNumberOfOnePromotionEveryDay > 0)
                                    item.couponCount = oneRule.item[n].LimitNumberOfOnePromotionEveryDay;
                                else
                                    item.couponCount = 0;
                            }
                            couponItemList.Add(item);
                        }

                        int tempCouponId = 0;
                        int tempCouponType = 0;
                        int useCount = 0;
                        sqlCode.Length = 0;
                        cmd.Parameters.Clear();
                        // The count query is rebuilt for each bill. The builder is reset and
                        // parameters cleared first, because the previous bill's statement is still
                        // in the command.
                        sqlCode.Append(" select LPID,LPLX,COUNT(1) TOTAL from WX_JFFLJL WHERE STATUS in (0,1) ");
                        // For every bill, the counts are filtered by the same requested or default
                        // store; only GZJLBH changes per bill.
                        sqlCode.Append(" AND MDID=").Append(defStoreId);
                        sqlCode.Append(" AND LPID IN (").Append(string.Join<int>(",", couponItemList.Select(o => o.couponId))).Append(")");
                        sqlCode.Append(" AND GZJLBH=").Append(rule.billId);
                        sqlCode.Append(" GROUP BY LPID,LPLX ");
                        cmd.CommandText = sqlCode.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        dataReader = cmd.ExecuteReader();
                        while (dataReader.Read())
                        {
                            tempCouponId = BravaLia.Pub.DbUtils.GetInt(dataReader, 0);
                            tempCouponType = BravaLia.Pub.DbUtils.GetInt(dataReader, 1);
                            useCount = BravaLia.Pub.DbUtils.GetInt(dataReader, 2);
                            if (couponItemList.Any(o => o.couponId == tempCouponId))
                            {
                                WeChatGetCouponByQuotaCentRuleCouponItemMC tempItem = couponItemList.First(o => o.couponId == tempCouponId);
                                tempItem.changedCount = useCount;
                                // Exchanged records are subtracted and the result floored at zero.
                                // For example, 4 available and 6 used leaves 0.
                                tempItem.couponCount = tempItem.couponCount - tempItem.changedCount;
                                if (tempItem.couponCount < 0)
                                {
                                    tempItem.couponCount = 0;
                                }
                            }
                        }
                        dataReader.Close();

                        // The sort rules match the single-activity list and apply within each
                        // bill's item list only; bills keep their JLBH order.
                        if (condition.sortField == 3)
                        {
                            if (condition.sortType == 1)
                            {
                                couponItemList = couponItemList.OrderByDescending(s => s.changedCount).ToList();
                            }
                            else
                            {
                                couponItemList = couponItemList.OrderBy(s => s.changedCount).ToList();
                            }
                        }
                        else
                        {
                            couponItemList = couponItemList.OrderByDescending(s => s.isok).ToList();
                        }

                        // The rule enters the payload only when it has items.
                        if (rule.item == null)
                            rule.item = couponItemList;
                        data.itemList.Add(rule);
                    }
                    else
                    {
                        // A bill without items sets the failure message, but the loop goes on.
                        // Later bills with items are still added, and the whole response ends with
                        // apiStatus 1 and this payload attached.
                        result = "兑换优惠券定义！";
                    }
                }
            }
            catch (Exception err)
            {
                // Any exception stops the loop. Rules added before it stay in itemList and are
                // returned together with the generic failure message.
                result = "微信服务处理出错";
                if (err is MyDbException)
                {
                    resultLog = result + " " + err.ToString();
                }
                else
                {
                    resultLog = result + " " + err.ToString() + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetCouponByQuotaCentRule:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + resultLog + "\r\n");
            }
            finally
            {
                conn.Close();
            }

            if (result.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = result;
            }

            // The collected rules are attached even when result turned the response into a
            // failure.
            AppInterfaceData.data = data;
        }


        /// <summary>
        /// 获取优惠券单个规则
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetCouponByQuotaCentDetail(out CrmAppInterface AppInterfaceData, WeChatGetCouponByQuotaCentDetail_Param condition, AppHtml5Interface AppHtml5InterfaceData)
        {

            // Shows one coupon of one exchange bill together with its remaining quantity. The rule
            // lookup and the counting mirror what the submit method checks.
            string result = string.Empty;
            string resultLog = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatQuotaCentBuyCouponItem oneCouponRule = null;

            // Payload for a single coupon. It is attached only when the method reaches its end.
            WeChatGetCouponByQuotaCentDetail data = new WeChatGetCouponByQuotaCentDetail();

            int vipId = 0;
            string unionid = string.Empty;

            //定义数据访问环境
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dataReader = null;
            StringBuilder sqlCode = new StringBuilder();

            try
            {
                // A connection failure is reported immediately with the generic message, and the
                // method returns.
                conn.Open();
            }
            catch (Exception err)
            {
                result = "微信服务处理出错";
                if (err is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = result;
                    resultLog = result + " " + err.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = result;
                    resultLog = result + " " + err.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatCouponByQuotaCentDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + resultLog + "\r\n");
                return;
            }

            try
            {
                //获得会员卡信息
                WeChatMemberCardInfo cardInfo = null;
                // The response object becomes the one assigned by FindVipBaseInformation. A
                // positive apiStatus returns it unchanged.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out cardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                    return;
                vipId = cardInfo.vipId;
                unionid = AppHtml5InterfaceData.unionid;
                int vipType = cardInfo.vipType;
                // Server time is passed to the rule lookup so its date checks use the database
                // clock.
                DateTime serverTime = BravaLia.Pub.DbUtils.GetDbServerTime(cmd);
                int defStoreId = 0;

                //查找优惠卷规则
                bool isFindSucess = PromRuleSearcher.LookupPromCentBuyCouponRule(out result, out oneCouponRule, cmd, condition.billId,
                    vipType, condition.couponId, condition.couponType, serverTime, AppHtml5InterfaceData.publicid, out defStoreId, AppHtml5InterfaceData.m_authId, true);
                // LookupPromCentBuyCouponRule reports the rule, the store in defStoreId and a
                // message through out parameters. A false result returns its message as the
                // response info.
                if (!isFindSucess)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = result;
                    return;
                }
                // A missing rule, or one with a non-positive couponId, is treated as having no
                // exchange rule.
                if (oneCouponRule == null || oneCouponRule.couponId <= 0)
                {
                    result = "没有可兑换规则!";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = result;
                    return;
                }
                data.billId = condition.billId;
                data.currentPoint = cardInfo.validCent;
                data.couponId = oneCouponRule.couponId;
                data.couponType = oneCouponRule.couponType;
                data.couponName = oneCouponRule.couponName;
                data.couponAmount = oneCouponRule.couponAmount;
                data.couponPrice = oneCouponRule.couponPrice;
                // Validity dates are sent as yyyy-MM-dd strings, dropping the time of day.
                data.useBeginDate = oneCouponRule.useBeginDate.ToString("yyyy-MM-dd");
                data.useEndDate = oneCouponRule.useEndDate.ToString("yyyy-MM-dd");
                data.imageUrl = oneCouponRule.image;
                data.picture = oneCouponRule.Picture;
                data.couponNote = oneCouponRule.couponNote;
                data.useDetail = oneCouponRule.useDetail;
                data.isok = true;
                data.promNote = string.Empty;
                data.LimitNote = string.Empty;
                data.isChosen = oneCouponRule.isChosen;
                data.payType = oneCouponRule.payType;
                data.payCent = oneCouponRule.payCent;
                data.payMoney = oneCouponRule.payMoney;
                data.changedCount = 0;
                data.couponCount = oneCouponRule.kcsl;
                // Same starting quantity as the list methods: kcsl, then the per-promotion limit,
                // then the per-day limit, then 0.
                if (data.couponCount < 1)
                {
                    if (oneCouponRule.LimitNumberOfOnePromotion > 0)
                        data.couponCount = oneCouponRule.LimitNumberOfOnePromotion;
                    else if (oneCouponRule.LimitNumberOfOnePromotionEveryDay > 0)
                        data.couponCount = oneCouponRule.LimitNumberOfOnePromotionEveryDay;
                    else
                        data.couponCount = 0;
                }

                sqlCode.Length = 0;
                cmd.Parameters.Clear();
                // Unlike the list queries, this one counts a single coupon, filtered by type, id,
                // bill and the store returned by the rule lookup.
                sqlCode.Append(" select COUNT(1) TOTAL from WX_JFFLJL WHERE STATUS in (0,1) ");
                sqlCode.Append(" AND MDID=").Append(defStoreId);
                sqlCode.Append(" AND LPLX=").Append(data.couponType);
                sqlCode.Append(" AND LPID=").Append(data.couponId);
                sqlCode.Append(" AND GZJLBH=").Append(data.billId);
                cmd.CommandText = sqlCode.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                // COUNT without GROUP BY returns exactly one row, so the loop body runs once. For
                // example, 10 available and 4 exchanged gives couponCount 6 and changedCount 4.
                dataReader = cmd.ExecuteReader();
                while (dataReader.Read())
                {
                    data.changedCount = BravaLia.Pub.DbUtils.GetInt(dataReader, 0);
                    data.couponCount = data.couponCount - data.changedCount;
                    if (data.couponCount < 0)
                    {
                        data.couponCount = 0;
                    }
                }
                dataReader.Close();
            }
            catch (Exception err)
            {
                // This catch logs only err.Message, not the full exception text that the list
                // methods log.
                result = "微信服务处理出错";
                if (err is MyDbException)
                {
                    resultLog = result + " " + err.Message;
                }
                else
                {
                    resultLog = result + " " + err.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatCouponByQuotaCentDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + resultLog + "\r\n");
            }
            finally
            {
                conn.Close();
            }

            if (result.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = result;
            }
            // The payload is attached even when result holds a message, so the client may receive
            // partial detail with apiStatus 1.
            AppInterfaceData.data = data;
        }

        /// <summary>
        /// 积分兑换优惠卷 
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatSubmitCouponByQuotaCent(out CrmAppInterface AppInterfaceData, WeChatSubmitCouponByQuotaCent_Param condition, AppHtml5Interface AppHtml5InterfaceData)
        {

            // Exchanges points for a coupon pack. It validates the rule, the payment and the
            // limits first, then writes the exchange record, the points change and every coupon
            // inside one transaction.
            string result = string.Empty;
            string resultLog = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            int vipId = 0;

            //定义数据访问环境
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            // The same command runs the lookups and then every statement of the transaction once
            // it is attached to the transaction below.
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dataReader = null;
            StringBuilder sqlCode = new StringBuilder();

            try
            {
                // Nothing has been written when the open fails, so returning here needs no
                // cleanup.
                conn.Open();
            }
            catch (Exception err)
            {
                result = "微信服务处理出错";
                if (err is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = result;
                    resultLog = result + " " + err.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = result;
                    resultLog = result + " " + err.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitGiftByCent:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + resultLog + "\r\n");
                return;
            }
            try
            {
                //获得会员卡信息
                WeChatMemberCardInfo cardInfo = null;
                // A failed member lookup returns its own response object, assigned through the out
                // parameter.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out cardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                    return;

                int vipType = cardInfo.vipType;

                vipId = cardInfo.vipId;
                string vipCardCode = cardInfo.cardCode;
                int defStoreId = 0;
                string unionid = AppHtml5InterfaceData.unionid;
                string openid = AppHtml5InterfaceData.openid;
                int publicid = AppHtml5InterfaceData.publicid;

                // Server time is used for the rule lookup, the limit checks, and the DJSJ and
                // LJYXQ values written below.
                DateTime serverTime = BravaLia.Pub.DbUtils.GetDbServerTime(cmd);

                WeChatQuotaCentBuyCouponItem oneCouponRule = null;
                //查找优惠卷规则
                bool isFindSucess = PromRuleSearcher.LookupPromCentBuyCouponRule(out result, out oneCouponRule, cmd, condition.billId,
                    vipType, condition.couponId, condition.couponType, serverTime, publicid, out defStoreId, AppHtml5InterfaceData.m_authId, true);
                // The submit path uses the same rule lookup as the detail method, so a coupon the
                // detail method shows is the one being validated here.
                if (!isFindSucess)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = result;
                    return;
                }
                if (oneCouponRule == null || oneCouponRule.couponId <= 0)
                {
                    result = "没有活动规则！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = result;
                    return;
                }

                //检查支付积分是否合法
                int billCount = 1;
                // A couponNumber of zero or less is treated as one coupon.
                if (condition.couponNumber > 0)
                {
                    billCount = condition.couponNumber;
                }
                // The required points scale with the quantity. For example, 3 coupons at payCent
                // 200 need exactly 600.
                double needCent = billCount * oneCouponRule.payCent;
                double needMoney = billCount * oneCouponRule.payMoney;
                // Only payType 2 is accepted; any other payment type is rejected before any write.
                if (oneCouponRule.payType == 2)
                {
                    // The client's payCent must equal the computed amount exactly and must not be
                    // negative. Sending 500 when 600 is due returns the points-incorrect message.
                    if (condition.payCent != needCent || condition.payCent < 0)
                    {
                        result = "支付积分不正确！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = result;
                        return;
                    }
                }
                else
                {
                    result = "支付方式不正确！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = result;
                    return;
                }

                //检查领取限制
                cmd.Parameters.Clear();
                // The first limit check runs outside the transaction, so a request over the limit
                // is refused before any sequence number is taken.
                if (!PromProc.WeChatCheckCentBuyCouponLimit(out result, cmd, vipId, vipType, condition.billId, billCount, serverTime, oneCouponRule))
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = result;
                    return;
                }

                // A rule with no coupon pack cannot issue anything, so it is rejected before the
                // transaction starts.
                if (oneCouponRule.couponPack == null || oneCouponRule.couponPack.Count == 0)
                {
                    result = "优惠券信息规则错误！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = result;
                    return;
                }

                // serviceType is stored in the LX column of the exchange record.
                int serviceType = 3;
                // The exchange number comes from the WX_JFFLJL sequence. It becomes both the
                // record's JYBH and the billId of the points change, which links the two.
                int tempBillId = SeqGenerator.GetSeq("CRMDB", "WX_JFFLJL", 1);
                int tempStoreId = defStoreId;
                // The store code for defStoreId is read once and reused by every points and coupon
                // change.
                string tempStoreCode = CrmPubUtils.GetMDDM(cmd, defStoreId);
                bool bResult = false;
                // isUsedPromUseRelation turns true only after the points deduction succeeds. It
                // decides whether a failure later in the transaction posts a points entry with the
                // opposite sign.
                bool isUsedPromUseRelation = false;

                // The using block disposes the transaction on every exit, including the early
                // returns inside it.
                using (DbTransaction tran = conn.BeginTransaction())
                {
                    try
                    {
                        // The command must be enlisted before its first statement, or later
                        // statements would run outside the transaction.
                        cmd.Transaction = tran;
                        bResult = true;
                        int tempPointId = 0;
                        WeChatChangeAccoutParameters changeAccountParameters;
                        WeiXinOpenCardRuleBillItem rulebillItem;
                        WeChatBillPrimaryKey giftBillPrimarykey;
                        //解析限制
                        cmd.Parameters.Clear();
                        // The limit is checked again inside the transaction, right before writing,
                        // with the same bill and quantity. If the helper gives no message, the
                        // over-limit text is used.
                        if (!PromProc.WeChatConformCentBuyCouponLimit(out result, cmd, serverTime, oneCouponRule, vipId, vipType, condition.billId, billCount))
                        {
                            tran.Rollback();
                            if (string.IsNullOrEmpty(result))
                            {
                                result = "优惠券兑换数量已超限制!";
                            }
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = result;
                            return;
                        }

                        #region 扣除积分
                        // These parameters describe the points change. billId ties it to the
                        // exchange record, pointType comes from the rule's iCLFS, and the note and
                        // type values label the entry.
                        changeAccountParameters = new WeChatChangeAccoutParameters();
                        changeAccountParameters.billId = tempBillId;
                        changeAccountParameters.storeId = tempStoreId;
                        changeAccountParameters.serverTime = serverTime;
                        changeAccountParameters.vipId = vipId;
                        changeAccountParameters.vipType = vipType;
                        changeAccountParameters.WeChatType = 14;
                        changeAccountParameters.note = "微信积分兑换券";
                        changeAccountParameters.pointType = oneCouponRule.iCLFS;
                        changeAccountParameters.cardCode = vipCardCode;
                        changeAccountParameters.crmType = CrmPubUtils.crmType.JFFLZX_CZ;
                        changeAccountParameters.storeCode = tempStoreCode;

                        rulebillItem = new WeiXinOpenCardRuleBillItem();
                        // The points amount is stored negative to deduct it. For example, payCent
                        // 600 becomes -600 here, and the reversal path sets +600.
                        rulebillItem.couponMoney = -condition.payCent;

                        // giftType 2 marks this entry as the points deduction. giftId takes the
                        // couponType sent by the client.
                        rulebillItem.giftType = 2;
                        rulebillItem.giftId = condition.couponType;
                        rulebillItem.vipType = vipType;
                        giftBillPrimarykey = new WeChatBillPrimaryKey();
                        // GetPromPrimaryKey fills the key for this entry. Its seqPointId is
                        // written to JFBDJLBH so the exchange record points at the points change.
                        PromProc.GetPromPrimaryKey(rulebillItem, out giftBillPrimarykey);
                        tempPointId = giftBillPrimarykey.seqPointId;
                        #endregion

                        //登记主表
                        if (bResult)
                        {
                            // The previous statement's parameters are cleared so only the four
                            // named parameters of this insert are bound.
                            cmd.Parameters.Clear();
                            sqlCode.Length = 0;
                            // The values below follow this column order. Appended literals fill
                            // the numeric columns, and named placeholders fill UNIONID, OPENID,
                            // DJSJ and LJYXQ. STATUS 0 makes the new record count toward the list
                            // and detail quantities.
                            sqlCode.Append(" insert into WX_JFFLJL(JYBH,UNIONID,OPENID,PUBLICID,HYID,HYKTYPE,MDID,GZJLBH,DHJF,DJSJ,LX,LPID,LPLX,LPSL,LJYXQ,STATUS,THFS,JFBDJLBH)");
                            sqlCode.Append(" values(").Append(tempBillId);
                            // Each SpellSqlParameter call writes a leading comma and a
                            // placeholder. The placeholder names must match the names bound after
                            // the SQL is logged.
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlCode, ",", "UNIONID", "");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlCode, ",", "OPENID", "");
                            sqlCode.Append(",").Append(publicid);
                            sqlCode.Append(",").Append(vipId);
                            sqlCode.Append(",").Append(vipType);
                            sqlCode.Append(",").Append(tempStoreId);
                            sqlCode.Append(",").Append(condition.billId);
                            // DHJF stores the points the client sent, which was already checked to
                            // equal billCount times payCent.
                            sqlCode.Append(",").Append(condition.payCent);
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlCode, ",", "DJSJ", "");
                            sqlCode.Append(",").Append(serviceType);
                            sqlCode.Append(",").Append(oneCouponRule.couponId);
                            sqlCode.Append(",").Append(oneCouponRule.couponType);
                            // LPSL records the quantity of packs exchanged in this request.
                            sqlCode.Append(",").Append(billCount);
                            sqlCode.Append(",");
                            // cmd.Connection is the same connection as conn. Here the comma is
                            // appended separately, so the prefix argument is empty.
                            BravaLia.Pub.DbUtils.SpellSqlParameter(cmd.Connection, sqlCode, string.Empty, "LJYXQ", string.Empty);
                            sqlCode.Append(",").Append(0);
                            sqlCode.Append(",").Append(0);
                            sqlCode.Append(",").Append(tempPointId);
                            sqlCode.Append(")");
                            cmd.CommandText = sqlCode.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            // AddStringInputParameter turns a null unionid or openid into an empty
                            // string before binding.
                            AddStringInputParameter(cmd, "UNIONID", unionid);
                            AddStringInputParameter(cmd, "OPENID", openid);
                            BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", serverTime);
                            // LJYXQ is bound to the full server time, while DJSJ gets the same
                            // value.
                            BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "LJYXQ", serverTime);
                            // The insert counts as successful only if at least one row was
                            // affected.
                            int l = cmd.ExecuteNonQuery();
                            bResult = l > 0;
                        }

                        // A failed insert rolls back before any points have moved, so no reversal
                        // is needed.
                        if (!bResult)
                        {
                            tran.Rollback();
                            result = "兑换优惠券失败，请稍后重试！";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = result;
                            return;
                        }

                        // The points deduction runs only after the exchange record exists. A
                        // non-empty result rolls back and returns without a reversal, because
                        // isUsedPromUseRelation is still false.
                        PromProc.SetPromGift(out result, cmd, rulebillItem, giftBillPrimarykey, changeAccountParameters);
                        if (!string.IsNullOrEmpty(result))
                        {
                            bResult = false;
                            tran.Rollback();
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = result;
                            return;
                        }
                        // From here on, a failure rolls back the transaction and also posts a
                        // points entry with the opposite sign.
                        isUsedPromUseRelation = true;
                        //开始创建优惠券

                        for (int i = 0; i < oneCouponRule.couponPack.Count; i++)
                        {

                            // Pack entries of type 1 and type 4 are issued; entries of any other
                            // type are passed over without touching result.
                            if (oneCouponRule.couponPack[i].couponType == 1)
                            {
                                #region 电子卡券
                                // The electronic coupon's change parameters reuse the exchange
                                // number and store, with crmType 1 and WeChatType 14.
                                WeChatChangeAccoutParameters couponChangeParameters = new WeChatChangeAccoutParameters();
                                couponChangeParameters.billId = tempBillId;
                                couponChangeParameters.storeId = tempStoreId;
                                couponChangeParameters.serverTime = serverTime;
                                couponChangeParameters.vipId = vipId;
                                couponChangeParameters.vipType = vipType;
                                couponChangeParameters.WeChatType = 14;
                                couponChangeParameters.note = "微信积分兑换电子优惠券";
                                couponChangeParameters.cardCode = vipCardCode;
                                couponChangeParameters.crmType = 1;
                                couponChangeParameters.storeCode = tempStoreCode;

                                WeiXinOpenCardRuleBillItem couponBillItem = new WeiXinOpenCardRuleBillItem();
                                couponBillItem.giftType = 1;
                                couponBillItem.giftId = oneCouponRule.couponPack[i].couponId;
                                couponBillItem.couponMoney = oneCouponRule.couponPack[i].couponAmount;
                                couponBillItem.couponBeginDate = oneCouponRule.couponPack[i].useBeginDate;
                                couponBillItem.couponValidDate = oneCouponRule.couponPack[i].useEndDate;
                                couponBillItem.vipType = vipType;
                                // giftQuantity carries billCount, so each electronic entry is
                                // issued once for each exchanged pack.
                                couponBillItem.giftQuantity = billCount;
                                WeChatBillPrimaryKey couponPrimaryKey = new WeChatBillPrimaryKey();
                                // A primary key is generated for the electronic coupon before it
                                // is issued, the same way as for the points entry.
                                PromProc.GetPromPrimaryKey(couponBillItem, out couponPrimaryKey);
                                PromProc.SetPromGift(out result, cmd, couponBillItem, couponPrimaryKey, couponChangeParameters);
                                #endregion
                            }
                            else if (oneCouponRule.couponPack[i].couponType == 4)
                            {
                                #region 变码券
                                // Only the code-coupon parameters carry the unionid, and they use
                                // WeChatType 3 with the JFBDD crmType.
                                WeChatChangeAccoutParameters codeChangeParameters = new WeChatChangeAccoutParameters();
                                codeChangeParameters.billId = tempBillId;
                                codeChangeParameters.storeId = tempStoreId;
                                codeChangeParameters.serverTime = serverTime;
                                codeChangeParameters.vipId = vipId;
                                codeChangeParameters.vipType = vipType;
                                codeChangeParameters.unionid = unionid;
                                codeChangeParameters.WeChatType = 3;
                                codeChangeParameters.note = "微信积分兑换编码券";
                                codeChangeParameters.cardCode = vipCardCode;
                                codeChangeParameters.crmType = CrmPubUtils.crmType.JFBDD;
                                codeChangeParameters.storeCode = tempStoreCode;

                                WeiXinOpenCardRuleBillItem codeBillItem = new WeiXinOpenCardRuleBillItem();
                                codeBillItem.giftType = 4;
                                codeBillItem.giftId = oneCouponRule.couponPack[i].couponId;
                                codeBillItem.couponMoney = oneCouponRule.couponPack[i].couponAmount;
                                codeBillItem.couponBeginDate = oneCouponRule.couponPack[i].useBeginDate;
                                codeBillItem.couponValidDate = oneCouponRule.couponPack[i].useEndDate;
                                codeBillItem.vipType = vipType;
                                // codeCouponId, bmqId and giftId all take the pack entry's
                                // couponId. billId is the exchange rule bill, not the exchange
                                // number.
                                codeBillItem.codeCouponId = oneCouponRule.couponPack[i].couponId;
                                codeBillItem.bmqId = oneCouponRule.couponPack[i].couponId;
                                codeBillItem.billId = condition.billId;
                                codeBillItem.promId = 0;
                                codeBillItem.giftQuantity = billCount;
                                // No primary key is generated for code coupons; SetPromGift
                                // receives null for it.
                                WeChatBillPrimaryKey codePrimaryKey = null;
                                PromProc.SetPromGift(out result, cmd, codeBillItem, codePrimaryKey, codeChangeParameters);
                                #endregion
                            }

                            // result is checked after each entry, and the first non-empty message
                            // stops issuing the remaining entries.
                            if (!string.IsNullOrEmpty(result))
                            {
                                bResult = false;
                                break;
                            }
                        }

                        if (bResult)
                        {
                            // The commit happens only after the record, the deduction and every
                            // pack entry have succeeded.
                            tran.Commit();
                            AppInterfaceData.apiStatus = 0;
                            // On success the message is put in data, not info. result is empty, so
                            // the final block leaves apiStatus at 0.
                            AppInterfaceData.data = "兑换优惠券成功！";
                        }
                        else
                        {
                            // The transaction is rolled back first. If the deduction had already
                            // gone through, a separate entry with the opposite sign follows.
                            tran.Rollback();
                            if (isUsedPromUseRelation)
                            {
                                //撤销添加扣除积分记录
                                changeAccountParameters.note = "微信积分兑换券-撤销";
                                // The reversal takes a fresh sequence number so it is not booked
                                // under the number of the rolled-back exchange.
                                changeAccountParameters.billId = SeqGenerator.GetSeq("CRMDB", "WX_JFFLJL", 1);
                                // The amount turns positive. For example, the -600 deduction is
                                // answered by +600.
                                rulebillItem.couponMoney = condition.payCent;
                                giftBillPrimarykey = new WeChatBillPrimaryKey();
                                PromProc.GetPromPrimaryKey(rulebillItem, out giftBillPrimarykey);
                                // failRet keeps the reversal's outcome apart, so result still
                                // holds the coupon failure that the caller sees.
                                string failRet = string.Empty;
                                PromProc.SetPromGift(out failRet, cmd, rulebillItem, giftBillPrimarykey, changeAccountParameters);
                                if (!string.IsNullOrEmpty(failRet))
                                {
                                    // A failed reversal is only logged, with the rule item, key
                                    // and parameters attached. The caller still gets the original
                                    // failure.
                                    Log_Error.Error("微信积分兑换券-撤销扣减积分失败", failRet, new object[] { rulebillItem, giftBillPrimarykey, changeAccountParameters });
                                }
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        // An exception inside the transaction rolls it back and logs the command
                        // text. No reversal is posted on this path.
                        tran.Rollback();
                        result = "微信服务处理出错";
                        if (err is MyDbException)
                        {
                            resultLog = result + " " + err.ToString();
                        }
                        else
                        {
                            // Non-database exceptions are logged together with the statement that
                            // was running.
                            resultLog = result + " " + err.ToString() + " \r\n" + cmd.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatSubmitGiftByCent:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + resultLog + "\r\n");
                    }
                }
            }
            catch (Exception err)
            {
                // This outer catch handles errors from the member lookup up to creating the
                // transaction, and any exception raised by the handling inside.
                result = "微信服务处理出错";
                if (err is MyDbException)
                {
                    resultLog = result + " " + err.ToString();
                }
                else
                {
                    resultLog = result + " " + err.ToString() + " \r\n" + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitGiftByCent:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + resultLog + "\r\n");
            }
            finally
            {
                // The connection is closed on every exit from the outer try, including the returns
                // inside the transaction block.
                conn.Close();
            }
            // Any message left in result makes the response a failure. A successful commit leaves
            // result empty, so its success data stands.
            if (result.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = result;
            }
        }

        /// <summary>
        /// 添加字符串输入参数
        /// </summary>
        private static void AddStringInputParameter(DbCommand cmd, string name, string value)
        {
            // Creates a provider-specific parameter through the command, so it matches whichever
            // database the connection targets.
            DbParameter parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            // A null value is bound as an empty string, so these string columns never get DBNull
            // from this helper.
            parameter.Value = value ?? string.Empty;
            cmd.Parameters.Add(parameter);
        }
    }
}
