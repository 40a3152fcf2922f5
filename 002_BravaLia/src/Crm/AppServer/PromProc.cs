/*
 * Checks and records issue limits for promotions. checkCodeCouponLimit reads coupon counters from
 * BMQFFXZ (across all members) and BMQFFXZ_HY (per member) and compares them with the rule's
 * limits. conformCodeCouponLimit raises those same counters by the issued quantity. checkLimit
 * tests a rule's limits against the MOBILE_LPFFZX counter tables and collects per-prize counts. In
 * every counter table RQ is 0 for the whole-period row, or the server date as a yyyyMMdd number
 * for a daily row. Each method builds SQL text, logs it through CrmPubUtils.WriteDataSQLLog, runs
 * it on the caller's DbCommand, and returns false with a prompt in msg at the first limit that
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;
using BravaLia.Pub;
using BravaLia.Crm.AppRule;

namespace BravaLia.Crm.AppServer {
    public partial class PromProc {

        /// <summary>
        /// 检查优惠券是否达到上限。达到上限不能领取优惠券。
        /// </summary>
        public static bool checkCodeCouponLimit(out string msg, DbCommand cmd, int vipId, int quantity, DateTime serverTime, AppReceiveCodeCouponInfo appCodeCouponRuleInfo) {
            // Returns true only when issuing quantity more passes none of the enabled limits. Each
            // limit with a value of zero or less is skipped.
            msg = string.Empty;
            // One builder serves every query in the call, so each block clears it with Length = 0
            // before appending its own statement.
            StringBuilder sb = new StringBuilder();
            // The single reader is closed after each one-row read, before cmd's CommandText is
            // replaced and the command runs again.
            DbDataReader dr = null;

            // 全部限制
            if (appCodeCouponRuleInfo.limitNumber > 0) {
                // Stays 0 when no counter row exists yet, so a rule that has issued nothing is
                // compared as zero issued.
                int ffsl = 0;

                sb.Length = 0;
                sb.Append("select FFSL from BMQFFXZ where CXID = ").Append(appCodeCouponRuleInfo.promId);
                sb.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                sb.Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                // Face values match when their difference rounds to zero at two places, so stored
                // amounts that differ only beyond the second decimal still count as the same
                // coupon value.
                sb.Append(" and round(MZJE - ").Append(appCodeCouponRuleInfo.faceValue).Append(",2) = 0 ");
                sb.Append(" and RQ = 0 ");

                cmd.CommandText = sb.ToString();
                // Each statement is logged with the current time before it runs.
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read()) {
                    // Only the first row is read; any further matching rows are ignored.
                    ffsl = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                // The check fails when the count plus quantity would pass the limit. With a limit
                // of 5, 5 already issued and quantity 1, the member is refused.
                if (appCodeCouponRuleInfo.limitNumber < ffsl + quantity) {
                    msg = appCodeCouponRuleInfo.promptOfAllLimit;
                    return false;
                }
            }

            // 每天限制
            if (appCodeCouponRuleInfo.limitNumberOfEveryDay > 0) {
                int ffsl = 0;

                sb.Length = 0;
                sb.Append("select FFSL from BMQFFXZ where CXID = ").Append(appCodeCouponRuleInfo.promId);
                sb.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                sb.Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                sb.Append(" and round(MZJE - ").Append(appCodeCouponRuleInfo.faceValue).Append(",2) = 0 ");
                // The daily row is keyed by serverTime as eight digits, so the count restarts on
                // each new server date, whatever the clock of DateTime.Now used in the log line.
                sb.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));

                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read()) {
                    ffsl = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                // Same rule as the total limit, but counted against today's row only.
                if (appCodeCouponRuleInfo.limitNumberOfEveryDay < ffsl + quantity) {
                    msg = appCodeCouponRuleInfo.promptOfEveryDayLimit;
                    return false;
                } 
            }


            // 单人单券全部限制
            if (appCodeCouponRuleInfo.limitNumberOfSingleMember > 0) {
                int ffsl = 0;

                sb.Length = 0;
                // The per-member limits use BMQFFXZ_HY, which adds HYID to the key so that each
                // member has separate counters.
                sb.Append("select FFSL from BMQFFXZ_HY where CXID = ").Append(appCodeCouponRuleInfo.promId);
                sb.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                sb.Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                sb.Append(" and round(MZJE - ").Append(appCodeCouponRuleInfo.faceValue).Append(",2) = 0 ");
                sb.Append(" and RQ = 0 ");
                // The member filter is the only difference from the all-members query above.
                sb.Append(" and HYID = ").Append(vipId);

                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read()) {
                    ffsl = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                if (appCodeCouponRuleInfo.limitNumberOfSingleMember < ffsl + quantity) {
                    msg = appCodeCouponRuleInfo.promptOfSingleMemberLimit;
                    return false;
                } 
            }

            // 单人单券每天限制
            if (appCodeCouponRuleInfo.limitNumberOfSingleMemberEveryDay > 0) {
                int ffsl = 0;

                sb.Length = 0;
                sb.Append("select FFSL from BMQFFXZ_HY where CXID = ").Append(appCodeCouponRuleInfo.promId);
                sb.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                sb.Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                sb.Append(" and round(MZJE - ").Append(appCodeCouponRuleInfo.faceValue).Append(",2) = 0 ");
                // Both the date and the member must match, so this reads one member's count for
                // the current server date.
                sb.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                sb.Append(" and HYID = ").Append(vipId);

                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read()) {
                    ffsl = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                if (appCodeCouponRuleInfo.limitNumberOfSingleMemberEveryDay < ffsl + quantity) {
                    msg = appCodeCouponRuleInfo.promptOfSingleMemberEveryDayLimit;
                    return false;
                } 
            }
            // Every failing path has already returned, so msg is still empty here and the method
            // returns true.
            return (msg.Length == 0);
        }

        /// <summary>
        /// 符合优惠券限制条件。
        /// </summary>
        public static bool conformCodeCouponLimit(out string msg, DbCommand cmd, int vipId, int quantity, DateTime serverTime, AppReceiveCodeCouponInfo appCodeCouponRuleInfo) {
            msg = string.Empty;
            StringBuilder sb = new StringBuilder();

            // 全部限制
            if (appCodeCouponRuleInfo.limitNumber > 0) {
                // Each enabled limit follows three steps: a guarded increment, a no-op update that
                // shows whether the row exists, and an insert when it does not.
                sb.Length = 0;
                // The limit is enforced in the WHERE clause, so the row only changes when the new
                // total stays within limitNumber; with a limit of 5, FFSL 4 and quantity 1 the row
                // becomes 5, while with FFSL 5 no row is updated.
                sb.Append("update BMQFFXZ set FFSL = FFSL + ").Append(quantity).Append(" where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                sb.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                // Face value is matched as MZJE rounded to two places against faceValue formatted
                // with two decimals, so a face value of 10 is written as 10.00.
                sb.Append(" and round(MZJE,2) = ").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                sb.Append(" and RQ = 0 ");
                sb.Append(" and FFSL + ").Append(quantity).Append(" <= ").Append(appCodeCouponRuleInfo.limitNumber);

                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                // Zero affected rows means either no counter row exists yet or the increment would
                // pass the limit; the next statement tells these two cases apart.
                if (cmd.ExecuteNonQuery() == 0) {
                    sb.Length = 0;
                    // Setting FFSL to itself changes nothing, but the affected-row count shows
                    // whether a row with this key exists.
                    sb.Append("update BMQFFXZ set FFSL = FFSL where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                    sb.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                    sb.Append(" and round(MZJE,2) = ").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                    sb.Append(" and RQ = 0 ");

                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    // No row matches, so this is the first issue for the key and a counter row is
                    // created with FFSL set to quantity.
                    if (cmd.ExecuteNonQuery() == 0) {
                        sb.Length = 0;
                        sb.Append("insert into BMQFFXZ(CXID,BMQFFGZID,BMQID,MZJE,RQ,FFSL)");
                        sb.Append(" values(").Append(appCodeCouponRuleInfo.promId);
                        sb.Append(" ,").Append(appCodeCouponRuleInfo.ruleId);
                        sb.Append(" ,").Append(appCodeCouponRuleInfo.codeCouponId);
                        sb.Append(" ,").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                        sb.Append(",0");
                        sb.Append(" ,").Append(quantity);
                        sb.Append(")");

                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    else {
                        // The row exists, so the guarded update failed because the limit would be
                        // passed.
                        msg = appCodeCouponRuleInfo.promptOfAllLimit;
                        return false;
                    }
                } 
            }

            // 每天限制
            if (appCodeCouponRuleInfo.limitNumberOfEveryDay > 0) {
                sb.Length = 0;
                sb.Append("update BMQFFXZ set FFSL = FFSL + ").Append(quantity).Append(" where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                sb.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                sb.Append(" and round(MZJE,2) = ").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                sb.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                // The guard is the same as above, but against the daily limit and today's row.
                sb.Append(" and FFSL + ").Append(quantity).Append(" <= ").Append(appCodeCouponRuleInfo.limitNumberOfEveryDay);

                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                if (cmd.ExecuteNonQuery() == 0) {
                    sb.Length = 0;
                    sb.Append("update BMQFFXZ set FFSL = FFSL where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                    sb.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                    sb.Append(" and round(MZJE,2) = ").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                    sb.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));

                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    if (cmd.ExecuteNonQuery() == 0) {
                        sb.Length = 0;
                        sb.Append("insert into BMQFFXZ(CXID,BMQFFGZID,BMQID,MZJE,RQ,FFSL)");
                        sb.Append(" values(").Append(appCodeCouponRuleInfo.promId);
                        sb.Append(" ,").Append(appCodeCouponRuleInfo.ruleId);
                        sb.Append(" ,").Append(appCodeCouponRuleInfo.codeCouponId);
                        sb.Append(" ,").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                        // The daily row stores the server date as RQ, so later calls on the same
                        // date find it and add to it.
                        sb.Append(",").Append(serverTime.ToString("yyyyMMdd"));
                        sb.Append(" ,").Append(quantity);
                        sb.Append(")");

                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    else {
                        // Any increment made by the total-limit block earlier in this call stays
                        // in place; this method does not reverse it.
                        msg = appCodeCouponRuleInfo.promptOfEveryDayLimit;
                        return false;
                    }
                } 
            }

            // 单人单券全部限制
            if (appCodeCouponRuleInfo.limitNumberOfSingleMember > 0) {
                sb.Length = 0;
                sb.Append("update BMQFFXZ_HY set FFSL = FFSL + ").Append(quantity).Append(" where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                sb.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                sb.Append(" and round(MZJE,2) = ").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                sb.Append(" and RQ = 0");
                // The per-member counters are keyed by HYID in addition to the coupon key.
                sb.Append(" and HYID = ").Append(vipId);
                sb.Append(" and FFSL + ").Append(quantity).Append(" <= ").Append(appCodeCouponRuleInfo.limitNumberOfSingleMember);

                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                if (cmd.ExecuteNonQuery() == 0) {
                    sb.Length = 0;
                    sb.Append("update BMQFFXZ_HY set FFSL = FFSL where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                    sb.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                    sb.Append(" and round(MZJE,2) = ").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                    sb.Append(" and RQ = 0");
                    sb.Append(" and HYID = ").Append(vipId);

                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    if (cmd.ExecuteNonQuery() == 0) {
                        sb.Length = 0;
                        sb.Append("insert into BMQFFXZ_HY(CXID,BMQFFGZID,BMQID,MZJE,RQ,HYID,FFSL)");
                        sb.Append(" values(").Append(appCodeCouponRuleInfo.promId);
                        sb.Append(" ,").Append(appCodeCouponRuleInfo.ruleId);
                        sb.Append(" ,").Append(appCodeCouponRuleInfo.codeCouponId);
                        sb.Append(" ,").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                        sb.Append(",0");
                        // RQ 0 and the member id mark this as the member's whole-period row.
                        sb.Append(",").Append(vipId);
                        sb.Append(" ,").Append(quantity);
                        sb.Append(")");

                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    else {
                        msg = appCodeCouponRuleInfo.promptOfSingleMemberLimit;
                        return false;
                    }
                } 
            }

            // 单人单券每天限制
            if (appCodeCouponRuleInfo.limitNumberOfSingleMemberEveryDay > 0) {
                sb.Length = 0;
                sb.Append("update BMQFFXZ_HY set FFSL = FFSL + ").Append(quantity).Append(" where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                sb.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                sb.Append(" and round(MZJE,2) = ").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                sb.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                sb.Append(" and HYID = ").Append(vipId);
                // Both the member and today's date are in the key, so each member gets a fresh
                // daily counter on each server date.
                sb.Append(" and FFSL + ").Append(quantity).Append(" <= ").Append(appCodeCouponRuleInfo.limitNumberOfSingleMemberEveryDay);

                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                if (cmd.ExecuteNonQuery() == 0) {
                    sb.Length = 0;
                    sb.Append("update BMQFFXZ_HY set FFSL = FFSL where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                    sb.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                    sb.Append(" and round(MZJE,2) = ").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                    sb.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                    sb.Append(" and HYID = ").Append(vipId);

                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    if (cmd.ExecuteNonQuery() == 0) {
                        sb.Length = 0;
                        sb.Append("insert into BMQFFXZ_HY(CXID,BMQFFGZID,BMQID,MZJE,RQ,HYID,FFSL)");
                        sb.Append(" values(").Append(appCodeCouponRuleInfo.promId);
                        sb.Append(" ,").Append(appCodeCouponRuleInfo.ruleId);
                        sb.Append(" ,").Append(appCodeCouponRuleInfo.codeCouponId);
                        sb.Append(" ,").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                        sb.Append(",").Append(serverTime.ToString("yyyyMMdd"));
                        sb.Append(",").Append(vipId);
                        sb.Append(" ,").Append(quantity);
                        sb.Append(")");

                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    else {
                        // As with the other blocks, increments already made earlier in this call
                        // are left in place.
                        msg = appCodeCouponRuleInfo.promptOfSingleMemberEveryDayLimit;
                        return false;
                    }
                } 
            }

            // Every failure returns early, so msg is still empty here and the method returns true.
            return (msg.Length == 0);
        }

        /// <summary>
        /// Tests a rule's limits in order: whole promotion, today's item, one customer, and one
        /// customer per day. It then reads per-prize counts into wonPrizeList and checks whether
        /// any gift group can still be won. It returns false with msg set at the first failure, and
        /// it may set surplusNumberOfSingleMemberEveryDay on the bill.
        /// </summary>
        private static bool checkLimit(out string msg, DbCommand cmd, string unionId, DateTime serverTime, AppPromBill wxRulePromBill, List<AppPrize> wonPrizeList) {
            msg = string.Empty;
            StringBuilder sb = new StringBuilder();
            DbDataReader dr = null;
            // Single quotes are doubled because unionId is written inside a quoted SQL literal; a
            // null unionId stays null, Append then adds nothing, and the literal becomes empty
            // quotes.
            string safeUnionId = unionId == null ? null : unionId.Replace("'", "''");

            // 整个活动限制
            if (wxRulePromBill.LimitNumberOfOnePromotion > 0) {
                int YFFSL = 0;

                sb.Length = 0;
                sb.Append("select YFFSL from MOBILE_LPFFZX where GZID = ").Append(wxRulePromBill.RuleId);
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read()) {
                    YFFSL = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                // No quantity is added here: the call fails once the issued count has reached the
                // limit, so with a limit of 3 it passes at 2 issued and fails at 3.
                if (wxRulePromBill.LimitNumberOfOnePromotion <= YFFSL) {
                    msg = wxRulePromBill.NoteOfLimitOnePromotion;
                    return false;
                } 
            }

            // 每天限制
            if (wxRulePromBill.Items != null) {
                // Stays 0 when no item matches today, which leads to the no-activity failure
                // below.
                int limitNumber = 0;
                string note = string.Empty;
                // Today's limit comes from the first item whose PromDate, as text, equals the
                // server date formatted as yyyyMMdd.
                for (int i = 0; i < wxRulePromBill.Items.Count; ++i) {
                    if (wxRulePromBill.Items[i].PromDate.ToString().Equals(serverTime.Date.ToString("yyyyMMdd"))) {
                        limitNumber = wxRulePromBill.Items[i].LimitNumber;
                        note = wxRulePromBill.Items[i].Note;
                        break;
                    }
                }

                if (limitNumber > 0) {
                    int YFFSL = 0;

                    sb.Length = 0;
                    sb.Append("select YFFSL from MOBILE_LPFFZX_DAY where GZID = ").Append(wxRulePromBill.RuleId);
                    sb.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));

                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    if (dr.Read()) {
                        YFFSL = DbUtils.GetInt(dr, 0);
                    }
                    dr.Close();
                    // Same rule as the promotion limit: the call fails once today's count has
                    // reached the day's limit.
                    if (limitNumber <= YFFSL) {
                        msg = note;
                        return false;
                    }
                }else{
                    // Reached when Items exists but today has no item, or today's item has a limit
                    // of 0 or less; when Items is null, the daily check is skipped altogether.
                    msg = "今日没有活动！";
                    return false;
                }
            }

            // 单客户限制
            if (wxRulePromBill.LimitNumberOfSingleMember > 0) {
                int YFFSL = 0;

                sb.Length = 0;
                sb.Append("select YFFSL from MOBILE_LPFFZX_HY where GZID = ").Append(wxRulePromBill.RuleId);
                // Customers are identified by UNIONID text rather than by a numeric member id.
                sb.Append(" and UNIONID = '").Append(safeUnionId).Append("'");

                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read()) {
                    YFFSL = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                if (wxRulePromBill.LimitNumberOfSingleMember <= YFFSL) {
                    msg = wxRulePromBill.NoteOfLimitSingleMember;
                    return false;
                } 
            }

            // 单客户每天限制
            if (wxRulePromBill.LimitNumberOfSingleMemberEveryDay > 0) {
                int YFFSL = 0;

                sb.Length = 0;
                sb.Append("select YFFSL from MOBILE_LPFFZX_HY_DAY where GZID = ").Append(wxRulePromBill.RuleId);
                sb.Append(" and UNIONID = '").Append(safeUnionId).Append("'");
                sb.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));

                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read()) {
                    YFFSL = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                if (wxRulePromBill.LimitNumberOfSingleMemberEveryDay <= YFFSL) {
                    msg = wxRulePromBill.NoteOfLimitSingleMemberEveryDay;
                    return false;
                }
                // Records how many more issues this customer has left today, so a limit of 5 with
                // 2 issued leaves 3; the value is only written when this limit is enabled.
                wxRulePromBill.surplusNumberOfSingleMemberEveryDay = wxRulePromBill.LimitNumberOfSingleMemberEveryDay - YFFSL;
            }

            // 奖品限制
            sb.Length = 0;
            // Every prize row for the rule is read, and each adds an AppPrize holding the prize
            // index JC and its issued count to the caller's wonPrizeList, which is not cleared
            // first.
            sb.Append("select JC,YFFSL from MOBILE_LPFFZX_JC where GZID = ").Append(wxRulePromBill.RuleId);

            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            dr = cmd.ExecuteReader();
            while (dr.Read()) {
                AppPrize prize = new AppPrize();
                wonPrizeList.Add(prize);

                prize.Inx = DbUtils.GetInt(dr, 0);
                prize.WonNum = DbUtils.GetInt(dr, 1);
            }
            dr.Close();
            bool isRePrize = false;
            // A gift group is still available when it has no counter row or its count is below
            // LimitGiftGroupNumber; the loop stops at the first available group.
            foreach (AppGiftGroup gg in wxRulePromBill.GiftGroups) {
                isRePrize = true;
                for (int i = 0; i < wonPrizeList.Count; ++i) {
                    // Groups are matched to counter rows by index, and only the first row with
                    // that index is considered.
                    if (wonPrizeList[i].Inx == gg.Inx) {
                        isRePrize = false;
                        if (wonPrizeList[i].WonNum < gg.LimitGiftGroupNumber) {
                            isRePrize = true;
                        }
                        break;
                    }
                }
                if (isRePrize) {
                    break;
                }
            }
            // When every group is used up, or GiftGroups has no entries, isRePrize is still false
            // and the call fails with the sold-out message.
            if (isRePrize == false) {
                msg = "奖品已抢光，感谢您的参与！";
                return false;
            }

            // All failures have returned already, so msg is empty and the method returns true.
            return (msg.Length == 0);
        }
    }
}
