/*
 * Loads offer-code coupon rules from the CRMDB database and keeps them in an in-memory list shared
 * by all callers of one pool instance. GetRule scans the list under a lock for an entry with the
 * same m_authId and billId, dropping that caller's entries whose endDate has passed. On a miss it
 * calls CreateRule and caches any non-null result. CreateRule first reads the LBBJ flag of the
 * bill: flag 1 builds a rule with coupon items, flag 2 builds a rule with package items whose face
 * values are summed in a third query, and any other flag yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Common;
using BravaLia.Pub;
using EVVONEX.Pub;
using BravaLia.Crm.AppServer;

namespace BravaLia.Crm.AppRule
{
    public class AppOfferCodeCouponRulePool
    {
        //Id规则集
        private List<AppOfferCodeCouponRule> OfferCodeCoupoRuleList = new List<AppOfferCodeCouponRule>();

        /// <summary>
        /// 获取Id规则
        /// </summary>
        /// <param name="billId">规则Id</param>
        /// <param name="serverTime">服务器日期</param>
        /// <returns>Id规则对象</returns>
        public AppOfferCodeCouponRule GetRule(int billId, DateTime serverTime, string m_authId)
        {
            // The scan, the database load and the insert all run under one lock on the list, so
            // concurrent misses for the same key wait for each other instead of both loading and
            // both adding; a slow CreateRule therefore blocks every other lookup on this pool.
            lock (OfferCodeCoupoRuleList)
            {
                for (int inx = 0; inx < OfferCodeCoupoRuleList.Count; inx++)
                {
                    // Only entries with the caller's m_authId are examined, so the expiry pruning
                    // below touches only that caller's entries, and the scan stops at the first
                    // hit, leaving any later expired ones for a later call.
                    if (OfferCodeCoupoRuleList[inx].m_authId == m_authId)
                    {
                        // Compares the server's date at midnight with endDate: if endDate is
                        // midnight of day D, requests at any time on D still get the rule, and
                        // from midnight of D+1 it is removed.
                        if (serverTime.Date.CompareTo(OfferCodeCoupoRuleList[inx].endDate) > 0)
                        {
                            OfferCodeCoupoRuleList.RemoveAt(inx);
                            // Steps the index back after RemoveAt so the element that shifted into
                            // this slot is not skipped.
                            inx--;
                        }
                        else if (OfferCodeCoupoRuleList[inx].billId == billId)
                        {
                            return OfferCodeCoupoRuleList[inx];
                        }
                    }
                }
                // Reached on a miss; a null result (no bill row, or an LBBJ flag other than 1 or
                // 2) is not cached, so each later request for it queries the database again.
                AppOfferCodeCouponRule rule = CreateRule(billId, m_authId);
                if (rule != null)
                {
                    // CreateRule does not fill m_authId, so it is set here; without it the cached
                    // entry would not carry the caller's auth id and later lookups by that id
                    // would miss it.
                    rule.m_authId = m_authId;
                    OfferCodeCoupoRuleList.Add(rule);
                }
                return rule;
            }
        }

        /// <summary>
        /// 通过数据库创建Id规则
        /// </summary>
        /// <param name="billId">规则Id</param>
        /// <returns>Id规则对象</returns>
        private AppOfferCodeCouponRule CreateRule(int billId, string m_authId)
        {
            AppOfferCodeCouponRule rule = null;
            // The command, reader and StringBuilder are reused for every query below, and each
            // reader is closed before the next ExecuteReader on the same command.
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sb = new StringBuilder();
            try
            {
                // Open runs inside the outer try, so the finally still calls Close when opening
                // fails; that failure becomes a MyDbException with a second argument of true,
                // while query failures below use the form that carries the SQL text.
                try
                {
                    conn.Open();
                }
                catch (Exception exc)
                {
                    throw new MyDbException(exc.Message, true);
                }
                try
                {
                    //判断是规则还是礼包
                    string m_DbSystemName = DbUtils.GetDbSystemName(conn);
                    int m_BJ_LB = 0;
                    sb.Length = 0;
                    // Reads the LBBJ flag of the bill. m_BJ_LB stays 0 when no row exists, and 0
                    // or any value other than 1 and 2 leaves rule null. The id is appended into
                    // the SQL text, as in every query in this method.
                    sb.Append(" select LBBJ from BMQFFDYD where JLBH=" + billId);
                    cmd.CommandText = sb.ToString();
                    // Every statement is logged with the current time before it executes, so the
                    // log holds the text of a statement even when it then fails.
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        m_BJ_LB = DbUtils.GetInt(reader, 0);
                    }
                    reader.Close();
                    cmd.Parameters.Clear();
                    if (m_BJ_LB == 1)
                    {

                        sb.Length = 0;
                        // Header query for flag 1 joins BMQFFDYD to BMQDEF on BMQID and reads only
                        // the first row. Fields are read by position, so the ordinals below must
                        // follow this select list, and inserting a column shifts every later
                        // index.
                        sb.Append("select a.KSRQ,a.JSRQ,a.NAME,a.BMQID,b.BMQMC,a.CXID,b.YHQID,a.QKSRQ,a.QJSRQ,a.QYXQTS,a.LBBJ,b.LOGO,a.BJ_BUY,a.MDID,b.BJ_JEZH ");
                        sb.Append(" from BMQFFDYD a,BMQDEF b  where a.BMQID = b.BMQID and a.JLBH = ");
                        sb.Append(billId);
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        reader = cmd.ExecuteReader();
                        if (reader.Read())
                        {
                            // The rule object exists only when the header row was found; a null
                            // rule afterwards skips the item query.
                            rule = new AppOfferCodeCouponRule();
                            rule.billId = billId;
                            rule.beginDate = DbUtils.GetDateTime(reader, 0);
                            rule.endDate = DbUtils.GetDateTime(reader, 1);
                            rule.promName = DbUtils.GetString(reader, 2,
                                CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 50);
                            rule.codeCouponId = DbUtils.GetInt(reader, 3);
                            rule.codeCouponName = DbUtils.GetString(reader, 4,
                                CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
                            rule.promId = DbUtils.GetInt(reader, 5);
                            rule.couponTypeId = DbUtils.GetInt(reader, 6);
                            rule.useBeginDate = DbUtils.GetDateTime(reader, 7);
                            rule.useEndDate = DbUtils.GetDateTime(reader, 8);
                            rule.useDays = DbUtils.GetInt(reader, 9);
                            rule.LB_BJ = DbUtils.GetInt(reader, 10);
                            rule.logo = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(reader, 11));
                            rule.isNeedBuy = DbUtils.GetInt(reader, 12);
                            rule.storeId = DbUtils.GetInt(reader, 13);
                            rule.bj_jezh = DbUtils.GetInt(reader, 14);
                        }
                        reader.Close();
                        cmd.Parameters.Clear();

                        if (rule != null)
                        {
                            sb.Length = 0;
                            // Each row of BMQFFDYD_MZ joined with BMQFFGZ for this bill becomes
                            // one coupon item; when there are none, rule.items stays null rather
                            // than empty.
                            sb.Append("select a.MZJE,a.NAME,a.BMQFFGZID,a.IMG,b.GZMC,b.XZCS,b.XZCS_R,b.XZCS_HY,b.XZCS_HY_T,b.XZTS,b.XZTS_R,b.XZTS_HY,b.XZTS_HY_T,a.GMJE,a.SBID");
                            sb.Append(" ,a.ENDTIME,a.SYFW,a.SYXQ,a.LQXZ,b.YQXZ,a.CONTENT");
                            sb.Append(" from BMQFFDYD_MZ a,BMQFFGZ b");
                            sb.Append(" where a.BMQFFGZID = b.BMQFFGZID and a.JLBH = ");
                            sb.Append(billId);
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            reader = cmd.ExecuteReader();
                            while (reader.Read())
                            {
                                if (rule.items == null)
                                    rule.items = new List<AppOfferCodeCouponRuleItem>();
                                AppOfferCodeCouponRuleItem item = new AppOfferCodeCouponRuleItem();
                                rule.items.Add(item);
                                // Every item copies codeCouponId, codeCouponName, logo and bj_jezh
                                // from the header, so all items of a flag-1 rule share one coupon
                                // template and differ in face value, limits and texts.
                                item.codeCouponId = rule.codeCouponId;
                                item.codeCouponName = rule.codeCouponName;
                                item.faceValue = DbUtils.GetDouble(reader, 0);
                                item.anotherCodeCouponName = DbUtils.GetString(reader, 1,
                                    CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                                item.ruleId = DbUtils.GetInt(reader, 2);
                                item.imageUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(reader, 3));
                                item.logoUrl = rule.logo;
                                item.ruleName = DbUtils.GetString(reader, 4,
                                    CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
                                // The four limit counts come from the BMQFFGZ columns XZCS,
                                // XZCS_R, XZCS_HY and XZCS_HY_T, and the four prompts from the
                                // matching XZTS columns at ordinals 9 to 12.
                                item.limitNumber = DbUtils.GetInt(reader, 5);
                                item.limitNumberOfEveryDay = DbUtils.GetInt(reader, 6);
                                item.limitNumberOfSingleMember = DbUtils.GetInt(reader, 7);
                                item.limitNumberOfSingleMemberEveryDay = DbUtils.GetInt(reader, 8);
                                item.promptOfAllLimit = DbUtils.GetString(reader, 9,
                                    CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                                item.promptOfEveryDayLimit = DbUtils.GetString(reader, 10,
                                    CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                                item.promptOfSingleMemberLimit = DbUtils.GetString(reader, 11,
                                    CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                                item.promptOfSingleMemberEveryDayLimit = DbUtils.GetString(reader, 12,
                                    CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                                item.totalMoney = DbUtils.GetInt(reader, 13);
                                // giftPackageFlag 1 marks an item built from BMQFFDYD_MZ, matching
                                // the flag-1 branch; package items built below get 2.
                                item.giftPackageFlag = 1;
                                item.brandId = DbUtils.GetInt(reader, 14);
                                // From ordinal 15 on, ENDTIME goes to endDate, SYFW to useRange,
                                // LQXZ (ordinal 18) to couponNotes and CONTENT (ordinal 20) to
                                // useDetail.
                                item.endDate = DbUtils.GetDateTime(reader, 15);
                                item.useRange = DbUtils.GetString(reader, 16,
                                    CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                                item.couponNotes = DbUtils.GetString(reader, 18,
                                    CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                                item.useDetail = DbUtils.GetString(reader, 20,
                                    CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                                item.bj_jezh = rule.bj_jezh;
                            }
                        }
                    }
                    else if (m_BJ_LB == 2)
                    {
                        sb.Length = 0;
                        // Header query for flag 2 reads only BMQFFDYD and selects constants in
                        // place of the coupon columns, so codeCouponId and couponTypeId become -1
                        // and codeCouponName takes the literal from the select. LOGO, BJ_BUY, MDID
                        // and BJ_JEZH are not selected, so this branch leaves logo, isNeedBuy,
                        // storeId and bj_jezh unset.
                        sb.Append("select a.KSRQ,a.JSRQ,a.NAME,-1 BMQID,'礼包' BMQMC,a.CXID,-1 YHQID,a.QKSRQ,a.QJSRQ,a.QYXQTS,a.LBBJ ");
                        sb.Append(" from BMQFFDYD a where a.JLBH = ");
                        sb.Append(billId);
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        reader = cmd.ExecuteReader();
                        if (reader.Read())
                        {
                            rule = new AppOfferCodeCouponRule();
                            rule.billId = billId;
                            rule.beginDate = DbUtils.GetDateTime(reader, 0);
                            rule.endDate = DbUtils.GetDateTime(reader, 1);
                            rule.promName = DbUtils.GetString(reader, 2,
                                CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 50);
                            rule.codeCouponId = DbUtils.GetInt(reader, 3);
                            rule.codeCouponName = DbUtils.GetString(reader, 4,
                                CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
                            rule.promId = DbUtils.GetInt(reader, 5);
                            rule.couponTypeId = DbUtils.GetInt(reader, 6);
                            rule.useBeginDate = DbUtils.GetDateTime(reader, 7);
                            rule.useEndDate = DbUtils.GetDateTime(reader, 8);
                            rule.useDays = DbUtils.GetInt(reader, 9);
                            rule.LB_BJ = DbUtils.GetInt(reader, 10);
                        }
                        reader.Close();
                        cmd.Parameters.Clear();

                        if (rule != null)
                        {
                            sb.Length = 0;
                            // Each row of BMQFFDYD_LB, joined with BMQFFGZ for the limits and with
                            // BMQLBDEF for the package name LBMC, becomes one package item in
                            // rule.LBitems; the list stays null when there are no rows.
                            sb.Append("select a.LBID,a.NAME,a.BMQFFGZID,a.IMG,a.LOGO,b.GZMC,b.XZCS,b.XZCS_R,b.XZCS_HY,b.XZCS_HY_T,b.XZTS,b.XZTS_R,b.XZTS_HY,b.XZTS_HY_T,a.GMJE,c.LBMC");
                            sb.Append(" ,a.ENDTIME,a.SYFW,a.SYXQ,a.LQXZ,b.YQXZ");
                            sb.Append(" from BMQFFDYD_LB a,BMQFFGZ b,BMQLBDEF c");
                            sb.Append(" where a.BMQFFGZID = b.BMQFFGZID and a.LBID=c.LBID and a.JLBH = ");
                            sb.Append(billId);
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            reader = cmd.ExecuteReader();
                            while (reader.Read())
                            {
                                if (rule.LBitems == null)
                                    rule.LBitems = new List<AppOfferCodeCouponRuleLBItem>();
                                AppOfferCodeCouponRuleLBItem item = new AppOfferCodeCouponRuleLBItem();
                                rule.LBitems.Add(item);
                                // LBID at ordinal 0 fills both codeCouponId and giftPackageId; the
                                // face-value query further down matches its result rows back to
                                // items through codeCouponId.
                                item.codeCouponId = DbUtils.GetInt(reader, 0);
                                item.codeCouponName = DbUtils.GetString(reader, 15,
                                    CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                                item.giftPackageId = DbUtils.GetInt(reader, 0);
                                item.anotherCodeCouponName = DbUtils.GetString(reader, 1,
                                    CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                                item.ruleId = DbUtils.GetInt(reader, 2);
                                item.imageUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(reader, 3));
                                // Unlike the flag-1 items, which share the header logo, each
                                // package item takes its logo from its own LOGO column.
                                item.logoUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(reader, 4));
                                item.ruleName = DbUtils.GetString(reader, 5,
                                    CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
                                item.limitNumber = DbUtils.GetInt(reader, 6);
                                item.limitNumberOfEveryDay = DbUtils.GetInt(reader, 7);
                                item.limitNumberOfSingleMember = DbUtils.GetInt(reader, 8);
                                item.limitNumberOfSingleMemberEveryDay = DbUtils.GetInt(reader, 9);
                                item.promptOfAllLimit = DbUtils.GetString(reader, 10,
                                    CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                                item.promptOfEveryDayLimit = DbUtils.GetString(reader, 11,
                                    CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                                item.promptOfSingleMemberLimit = DbUtils.GetString(reader, 12,
                                    CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                                item.promptOfSingleMemberEveryDayLimit = DbUtils.GetString(reader, 13,
                                    CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                                item.totalMoney = DbUtils.GetInt(reader, 14);
                                item.giftPackageFlag = 2;
                                // The text mapping here differs from the flag-1 branch: useRange
                                // comes from SYFW, useDetail from SYXQ (ordinal 18) and
                                // couponNotes from YQXZ (ordinal 20).
                                item.endDate = DbUtils.GetDateTime(reader, 16);
                                item.useRange = DbUtils.GetString(reader, 17,
                                                CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                                item.useDetail = DbUtils.GetString(reader, 18,
                                              CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);

                                item.couponNotes = DbUtils.GetString(reader, 20,
                                                CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);

                            }
                            reader.Close();
                            cmd.Parameters.Clear();

                            // Skipped when there are no package items, which also keeps the IN
                            // list below from being empty.
                            if (rule.LBitems != null && rule.LBitems.Count != 0)
                            {
                                int tempLbId = 0;
                                double tempFaceValue = 0;

                                sb.Length = 0;
                                // Sums MZJE per package in one grouped query over the LBIDs of all
                                // items. For items with LBIDs 5 and 9 the filter becomes IN (5,9)
                                // GROUP BY LBID, which returns at most one row per id.
                                sb.Append(" SELECT LBID,SUM(MZJE) MZJE FROM  BMQLBDEFITEM WHERE LBID IN (" + string.Join(",", rule.LBitems.Select(o => o.codeCouponId)) + ")");
                                sb.Append(" GROUP BY LBID");
                                cmd.CommandText = sb.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                reader = cmd.ExecuteReader();
                                while (reader.Read())
                                {
                                    //礼包id
                                    tempLbId = DbUtils.GetInt(reader, 0);
                                    tempFaceValue = DbUtils.GetDouble(reader, 1);
                                    // Find returns the first item with that LBID, so when two
                                    // items share a package only the first receives the sum. A
                                    // package with no BMQLBDEFITEM rows returns no row, and its
                                    // faceValue is not assigned.
                                    AppOfferCodeCouponRuleLBItem temp = rule.LBitems.Find(o => o.codeCouponId == tempLbId);
                                    temp.faceValue = tempFaceValue;
                                }
                                reader.Close();
                                cmd.Parameters.Clear();
                            }
                        }
                    }

                }
                catch (Exception exc)
                {
                    // A MyDbException from this block is rethrown as is; anything else is wrapped
                    // together with cmd.CommandText, the last statement assigned, so the error
                    // names the SQL that was running.
                    if (exc is MyDbException)
                        throw exc;
                    else
                        throw new MyDbException(exc.Message, cmd.CommandText);
                }
            }
            finally
            {
                // Runs on success and on every failure path, including a failed Open.
                conn.Close();
            }
            return rule;
        }
    }
}
