/*
 * Counts and limits coupon packages bought through WeChat pay, and issues a package's contents
 * once its payment succeeds. conformBuyCouponPackageLimit works on four counter tables: one for
 * the whole rule, one per day, one per user per day and one per user. Each row holds a count added
 * when an order is placed (XDSL) and a count added at payment (PAYSL). payType 0 adds quantity to
 * XDSL only while the limit holds, and payType 1 moves quantity from XDSL to PAYSL.
 * BuyCouponPackageSuccess loads the payment and rule by payment code, issues each package item
 * through either the promotion gift path or the CRM coupon code path, then calls the limit method
 * with payType 1. Every statement runs on the caller's single DbCommand, so each step resets the
 * text and parameters and closes its reader before the next one.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using BravaLia.Pub;
using ICrmLib;
using static BravaLia.Crm.AppServer.CrmAppServerPlatform;
using PaymentLib;

namespace BravaLia.Crm.AppServer
{
    public partial class WeChatBuyCouponPayProc
    {
        //检查优惠券包规则的兑换限制
        private static bool conformBuyCouponPackageLimit(out string msg, DbCommand cmd, int quantity, DateTime serverTime, WeChatPayBuyCouponPackageRule ruleDetail, int payType, string openid)
        {
            // Checks the limits in a fixed order: whole rule, per day, per user per day, then per
            // user. A section runs only when its limit in ruleDetail is positive. The method
            // returns false with that section's message at the first limit reached. It returns
            // true when every active section passes, and also when payType is neither 0 nor 1,
            // because then no section does anything. Counters raised by earlier sections in this
            // call are not lowered here when a later section fails.
            msg = string.Empty;
            // One builder serves every statement; each step sets Length to 0 before appending, so
            // no earlier SQL text is carried into the next command.
            StringBuilder sqlText = new StringBuilder();
            #region 检查活动总量限制
            // The first two sections bind no parameters, so anything the caller left on the shared
            // command is dropped before they run.
            cmd.Parameters.Clear();
            if (ruleDetail.limitNumber_ZS > 0)
            {
                #region 购买
                // Buy: the update raises XDSL only while ordered plus paid plus this quantity
                // stays within limitNumber_ZS. Example: limit 10, XDSL 3, PAYSL 5 and quantity 2
                // give 3+5+2 = 10, so the row matches and XDSL becomes 5. With quantity 3 the sum
                // is 11, no row matches and ExecuteNonQuery returns 0.
                if (payType == 0)
                {
                    sqlText.Length = 0;
                    sqlText.Append("update WX_BUGCOUPONPACKAGE_LIMIT set XDSL = XDSL + ").Append(quantity).Append(" where JLBH=").Append(ruleDetail.billId);
                    sqlText.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sqlText.Append(" and XDSL + PAYSL + ").Append(quantity).Append(" <= ").Append(ruleDetail.limitNumber_ZS);
                    cmd.CommandText = sqlText.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    // Zero affected rows has two causes: there is no counter row yet for this rule
                    // and coupon, or the row exists and the limit would be passed. The next update
                    // changes no value; its affected-row count only tells these two cases apart.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        sqlText.Length = 0;
                        sqlText.Append("update WX_BUGCOUPONPACKAGE_LIMIT set XDSL = XDSL where JLBH=").Append(ruleDetail.billId);
                        sqlText.Append(" and YHQID=").Append(ruleDetail.couponId);
                        cmd.CommandText = sqlText.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        // Still zero means no row exists, so the first purchase creates it with
                        // PAYSL 0 and XDSL equal to quantity.
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            sqlText.Length = 0;
                            sqlText.Append("insert into WX_BUGCOUPONPACKAGE_LIMIT(JLBH,YHQID,PAYSL,XDSL)");
                            sqlText.Append(" values(").Append(ruleDetail.billId);
                            sqlText.Append(" ,").Append(ruleDetail.couponId);
                            sqlText.Append(" ,0,").Append(quantity);
                            sqlText.Append(")");
                            cmd.CommandText = sqlText.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            // The row exists, so the conditional update above matched nothing
                            // because of the limit; the rule's total-limit text is handed back as
                            // msg.
                            msg = ruleDetail.limitNumber_ZSTS;
                            return false;
                        }
                    }
                }
                #endregion
                #region 支付
                else if (payType == 1)
                {
                    // Pay: moves quantity from the ordered count to the paid count, so XDSL +
                    // PAYSL, the sum the buy path compares, stays the same. Example: XDSL 5, PAYSL
                    // 5 and quantity 2 become XDSL 3 and PAYSL 7. There is no limit condition, so
                    // any existing row for the key matches.
                    sqlText.Length = 0;
                    sqlText.Append(" update WX_BUGCOUPONPACKAGE_LIMIT set PAYSL  = PAYSL  + ").Append(quantity).Append(",XDSL = XDSL - ").Append(quantity);
                    sqlText.Append(" where JLBH=").Append(ruleDetail.billId);
                    sqlText.Append(" and YHQID=").Append(ruleDetail.couponId);
                    cmd.CommandText = sqlText.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    // Zero rows from this unconditional update means no row matched the key; the
                    // no-op update repeats the same match to choose between inserting and failing.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        sqlText.Length = 0;
                        sqlText.Append("update WX_BUGCOUPONPACKAGE_LIMIT set PAYSL = PAYSL where JLBH=").Append(ruleDetail.billId);
                        sqlText.Append(" and YHQID=").Append(ruleDetail.couponId);
                        cmd.CommandText = sqlText.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            // No row: one is created with PAYSL equal to quantity and XDSL 0, the
                            // same state a buy followed by this payment would leave.
                            sqlText.Length = 0;
                            sqlText.Append("insert into WX_BUGCOUPONPACKAGE_LIMIT(JLBH,YHQID,PAYSL,XDSL)");
                            sqlText.Append(" values(").Append(ruleDetail.billId);
                            sqlText.Append(" ,").Append(ruleDetail.couponId);
                            sqlText.Append(" ,").Append(quantity).Append(",0");
                            sqlText.Append(")");
                            cmd.CommandText = sqlText.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            // Reached only when the no-op update finds a row that the update just
                            // before it did not affect; the total-limit message is returned.
                            msg = ruleDetail.limitNumber_ZSTS;
                            return false;
                        }
                    }
                }
                #endregion
            }
            #endregion

            #region 检查每天总量限制
            // Same reset as at the start of the total section; this section also binds no
            // parameters.
            cmd.Parameters.Clear();
            // Per-day total: the same buy and pay steps as the total section, on rows also keyed
            // by RQ. RQ is the server date formatted as eight digits (year, month, day) and
            // written into the SQL as an unquoted number. Each new date therefore starts from a
            // fresh row instead of the previous day's counts.
            if (ruleDetail.limitNumber_Day > 0)
            {
                #region 购买
                // Buy compares XDSL + PAYSL + quantity with limitNumber_Day, and on failure
                // returns limitContent_Day.
                if (payType == 0)
                {
                    sqlText.Length = 0;
                    sqlText.Append("update WX_BUGCOUPONPACKAGE_LIMIT_RQ set XDSL = XDSL + ").Append(quantity).Append(" where JLBH=").Append(ruleDetail.billId);
                    sqlText.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sqlText.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                    sqlText.Append(" and XDSL + PAYSL + ").Append(quantity).Append(" <= ").Append(ruleDetail.limitNumber_Day);
                    cmd.CommandText = sqlText.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    // Zero rows again means either no row for this date or the daily limit
                    // reached; the no-op update below decides which.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        sqlText.Length = 0;
                        sqlText.Append("update WX_BUGCOUPONPACKAGE_LIMIT_RQ set XDSL = XDSL where JLBH=").Append(ruleDetail.billId);
                        sqlText.Append(" and YHQID=").Append(ruleDetail.couponId);
                        sqlText.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                        cmd.CommandText = sqlText.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            sqlText.Length = 0;
                            sqlText.Append("insert into WX_BUGCOUPONPACKAGE_LIMIT_RQ(JLBH,YHQID,PAYSL,XDSL,RQ)");
                            sqlText.Append(" values(").Append(ruleDetail.billId);
                            sqlText.Append(" ,").Append(ruleDetail.couponId);
                            sqlText.Append(" ,0,").Append(quantity);
                            sqlText.Append(" ,").Append(serverTime.ToString("yyyyMMdd"));
                            sqlText.Append(")");
                            cmd.CommandText = sqlText.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            // A row for today exists, so the daily total would be passed; the
                            // daily message is returned.
                            msg = ruleDetail.limitContent_Day;
                            return false;
                        }
                    }
                }
                #endregion
                #region 支付
                else if (payType == 1)
                {
                    // Pay works on the row for serverTime's date. If the payment is processed on a
                    // different date than the order, the payment date's row is the one updated or
                    // created, and the order date's XDSL is left as it was.
                    sqlText.Length = 0;
                    sqlText.Append(" update WX_BUGCOUPONPACKAGE_LIMIT_RQ set PAYSL  = PAYSL  + ").Append(quantity).Append(",XDSL = XDSL - ").Append(quantity);
                    sqlText.Append(" where JLBH=").Append(ruleDetail.billId);
                    sqlText.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sqlText.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                    cmd.CommandText = sqlText.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        sqlText.Length = 0;
                        sqlText.Append("update WX_BUGCOUPONPACKAGE_LIMIT_RQ set PAYSL = PAYSL where JLBH=").Append(ruleDetail.billId);
                        sqlText.Append(" and YHQID=").Append(ruleDetail.couponId);
                        sqlText.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                        cmd.CommandText = sqlText.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        // No row for the payment date: it is created with PAYSL equal to quantity
                        // and XDSL 0.
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            sqlText.Length = 0;
                            sqlText.Append("insert into WX_BUGCOUPONPACKAGE_LIMIT_RQ(JLBH,YHQID,PAYSL,XDSL,RQ)");
                            sqlText.Append(" values(").Append(ruleDetail.billId);
                            sqlText.Append(" ,").Append(ruleDetail.couponId);
                            sqlText.Append(" ,").Append(quantity).Append(",0");
                            sqlText.Append(" ,").Append(serverTime.ToString("yyyyMMdd"));
                            sqlText.Append(")");
                            cmd.CommandText = sqlText.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            // Returned only when the no-op update finds a row the first update did
                            // not change.
                            msg = ruleDetail.limitContent_Day;
                            return false;
                        }
                    }
                }
                #endregion
            }
            #endregion

            #region 检查每天每用户兑换限制
            // Per user per day: rows keyed by rule, coupon, date and OPENID, limited by
            // limitNumber, with limitContent as the failure message.
            if (ruleDetail.limitNumber > 0)
            {
                #region 购买
                if (payType == 0) //购买
                {
                    sqlText.Length = 0;
                    sqlText.Append("update WX_BUGCOUPONPACKAGE_LIMIT_DAY set XDSL = XDSL + ").Append(quantity).Append(" where JLBH=").Append(ruleDetail.billId);
                    sqlText.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sqlText.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                    sqlText.Append(" and XDSL + PAYSL + ").Append(quantity).Append(" <= ").Append(ruleDetail.limitNumber);
                    // The OPENID goes in as a 64-character string parameter rather than into the
                    // text. A null openid is sent as an empty string, so every call without one
                    // counts against the same row.
                    sqlText.Append(" and OPENID = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                    cmd.CommandText = sqlText.ToString();
                    // The logged text shows the OPENID placeholder, not its value.
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    // Parameters are cleared after the text is set and before OPENID is added, so
                    // the command carries exactly this one parameter when it runs; each later
                    // statement in this section repeats the clear and add.
                    cmd.Parameters.Clear();
                    DbUtils.AddStrInputParameterAndValue(cmd, 64, "OPENID", openid ?? string.Empty);
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        sqlText.Length = 0;
                        sqlText.Append("update WX_BUGCOUPONPACKAGE_LIMIT_DAY set XDSL = XDSL where JLBH=").Append(ruleDetail.billId);
                        sqlText.Append(" and YHQID=").Append(ruleDetail.couponId);
                        sqlText.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                        sqlText.Append(" and OPENID = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                        cmd.CommandText = sqlText.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.Parameters.Clear();
                        DbUtils.AddStrInputParameterAndValue(cmd, 64, "OPENID", openid ?? string.Empty);
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            sqlText.Length = 0;
                            // This column list puts XDSL before PAYSL, so quantity goes to XDSL
                            // and 0 to PAYSL, as in the other buy inserts.
                            sqlText.Append("insert into WX_BUGCOUPONPACKAGE_LIMIT_DAY(JLBH,YHQID,XDSL,PAYSL,RQ,openid)");
                            sqlText.Append(" values(").Append(ruleDetail.billId);
                            sqlText.Append(" ,").Append(ruleDetail.couponId);
                            sqlText.Append(" ,").Append(quantity);
                            sqlText.Append(" ,0,").Append(serverTime.ToString("yyyyMMdd"));
                            sqlText.Append(",").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                            sqlText.Append(")");
                            cmd.CommandText = sqlText.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.Parameters.Clear();
                            DbUtils.AddStrInputParameterAndValue(cmd, 64, "OPENID", openid ?? string.Empty);
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            // The user already has a row for today, so the user's daily limit
                            // would be passed.
                            msg = ruleDetail.limitContent;
                            return false;
                        }
                    }
                }
                #endregion
                #region 支付
                else if (payType == 1)
                {
                    // Pay clears first, sets the text, then adds OPENID; the order differs from
                    // the buy path, but each statement still runs with one parameter.
                    cmd.Parameters.Clear();
                    sqlText.Length = 0;
                    sqlText.Append(" update WX_BUGCOUPONPACKAGE_LIMIT_DAY set PAYSL  = PAYSL  + ").Append(quantity).Append(",XDSL = XDSL - ").Append(quantity);
                    sqlText.Append(" where JLBH=").Append(ruleDetail.billId);
                    sqlText.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sqlText.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                    sqlText.Append(" and OPENID = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                    cmd.CommandText = sqlText.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 64, "OPENID", openid ?? string.Empty);
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        // Clearing before the no-op update removes the OPENID added for the
                        // previous statement, so the new one is not added twice.
                        cmd.Parameters.Clear();
                        sqlText.Length = 0;
                        sqlText.Append("update WX_BUGCOUPONPACKAGE_LIMIT_DAY set PAYSL = PAYSL where JLBH=").Append(ruleDetail.billId);
                        sqlText.Append(" and YHQID=").Append(ruleDetail.couponId);
                        sqlText.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                        sqlText.Append(" and OPENID = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                        cmd.CommandText = sqlText.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(cmd, 64, "OPENID", openid ?? string.Empty);
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            cmd.Parameters.Clear();
                            sqlText.Length = 0;
                            // Here the column list is PAYSL then XDSL, so quantity lands in PAYSL.
                            sqlText.Append("insert into WX_BUGCOUPONPACKAGE_LIMIT_DAY(JLBH,YHQID,PAYSL,XDSL,RQ,openid)");
                            sqlText.Append(" values(").Append(ruleDetail.billId);
                            sqlText.Append(" ,").Append(ruleDetail.couponId);
                            sqlText.Append(" ,").Append(quantity);
                            sqlText.Append(" ,0,").Append(serverTime.ToString("yyyyMMdd"));
                            sqlText.Append(",").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                            sqlText.Append(")");
                            cmd.CommandText = sqlText.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(cmd, 64, "OPENID", openid ?? string.Empty);
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            // Returned only when the no-op update finds the user's row for today
                            // after the first update changed nothing.
                            msg = ruleDetail.limitContent;
                            return false;
                        }
                    }
                }
                #endregion
            }
            #endregion

            #region 检查每个用户兑换限制
            // Per user over all dates: rows keyed by rule, coupon and OPENID with no date, limited
            // by limitNumberVip, with limitContentVip as the failure message.
            if (ruleDetail.limitNumberVip > 0)
            {
                #region 购买
                if (payType == 0) //购买
                {
                    sqlText.Length = 0;
                    sqlText.Append("update WX_BUGCOUPONPACKAGE_LIMIT_HY set  XDSL = XDSL + ").Append(quantity).Append(" where JLBH=").Append(ruleDetail.billId);
                    sqlText.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sqlText.Append(" and OPENID = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                    // Example: limit 2, XDSL 0, PAYSL 1 and quantity 1 give 2 <= 2, so the order
                    // is counted; a second order of 1 gives 3 and is refused.
                    sqlText.Append(" and XDSL + PAYSL + ").Append(quantity).Append("<= ").Append(ruleDetail.limitNumberVip);
                    cmd.CommandText = sqlText.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    cmd.Parameters.Clear();
                    DbUtils.AddStrInputParameterAndValue(cmd, 64, "OPENID", openid ?? string.Empty);
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        sqlText.Length = 0;
                        sqlText.Append(" update WX_BUGCOUPONPACKAGE_LIMIT_HY set XDSL = XDSL where JLBH=").Append(ruleDetail.billId);
                        sqlText.Append(" and YHQID=").Append(ruleDetail.couponId);
                        sqlText.Append(" and OPENID = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                        cmd.CommandText = sqlText.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.Parameters.Clear();
                        DbUtils.AddStrInputParameterAndValue(cmd, 64, "OPENID", openid ?? string.Empty);
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            sqlText.Length = 0;
                            // New per-user row: values 0 then quantity fill PAYSL then XDSL, so
                            // XDSL holds the ordered quantity.
                            sqlText.Append("insert into WX_BUGCOUPONPACKAGE_LIMIT_HY(JLBH,OPENID,YHQID,PAYSL,XDSL)");
                            sqlText.Append(" values(").Append(ruleDetail.billId);
                            sqlText.Append(" ,").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                            sqlText.Append(" ,").Append(ruleDetail.couponId);
                            sqlText.Append(" ,0,").Append(quantity);
                            sqlText.Append(")");
                            cmd.CommandText = sqlText.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.Parameters.Clear();
                            DbUtils.AddStrInputParameterAndValue(cmd, 64, "OPENID", openid ?? string.Empty);
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            // This user already has a row and would pass the per-user limit.
                            msg = ruleDetail.limitContentVip;
                            return false;
                        }
                    }
                }
                #endregion
                #region 支付
                else if (payType == 1)
                {
                    sqlText.Length = 0;
                    // Pay for this user moves quantity from XDSL to PAYSL; the total for the user
                    // stays the same.
                    sqlText.Append(" update WX_BUGCOUPONPACKAGE_LIMIT_HY set  PAYSL  = PAYSL  + ").Append(quantity).Append(",XDSL = XDSL - ").Append(quantity);
                    sqlText.Append(" where JLBH=").Append(ruleDetail.billId);
                    sqlText.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sqlText.Append(" and OPENID = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                    cmd.CommandText = sqlText.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    cmd.Parameters.Clear();
                    DbUtils.AddStrInputParameterAndValue(cmd, 64, "OPENID", openid ?? string.Empty);
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        sqlText.Length = 0;
                        sqlText.Append(" update WX_BUGCOUPONPACKAGE_LIMIT_HY set PAYSL = PAYSL where JLBH=").Append(ruleDetail.billId);
                        sqlText.Append(" and YHQID=").Append(ruleDetail.couponId);
                        sqlText.Append(" and OPENID = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                        cmd.CommandText = sqlText.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.Parameters.Clear();
                        DbUtils.AddStrInputParameterAndValue(cmd, 64, "OPENID", openid ?? string.Empty);
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            sqlText.Length = 0;
                            // The column list is XDSL, PAYSL, so values 0 then quantity again put
                            // quantity into PAYSL, the same result as the other pay inserts
                            // although the list is written the other way round.
                            sqlText.Append("insert into WX_BUGCOUPONPACKAGE_LIMIT_HY(JLBH,OPENID,YHQID,XDSL,PAYSL)");
                            sqlText.Append(" values(").Append(ruleDetail.billId);
                            sqlText.Append(" ,").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                            sqlText.Append(" ,").Append(ruleDetail.couponId);
                            sqlText.Append(" ,0,").Append(quantity);
                            sqlText.Append(")");
                            cmd.CommandText = sqlText.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.Parameters.Clear();
                            DbUtils.AddStrInputParameterAndValue(cmd, 64, "OPENID", openid ?? string.Empty);
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            // Returned only when the no-op update finds the user's row after the
                            // first update changed nothing.
                            msg = ruleDetail.limitContentVip;
                            return false;
                        }
                    }
                }
                #endregion
            }
            #endregion
            // Every failure returns early with a message, so msg is still empty here and this
            // yields true.
            return msg.Length == 0;
        }

        //钱买券包成功
        private static void BuyCouponPackageSuccess(out string msg, DbCommand cmd, WeChatPaySuccessCondition condition, int vipId, DateTime serverTime, int seq)
        {
            // Completes a paid package purchase found by condition.code. It loads the payment
            // line, then the rule, then the package items, issues every item to member vipId, and
            // finally moves the counted quantity to paid through conformBuyCouponPackageLimit with
            // payType 1. The only result is msg: empty on success, otherwise the first error. An
            // item error ends the method before the counters are moved. seq becomes the bill id of
            // every promotion-path issue.
            msg = string.Empty;
            DbDataReader reader = null;
            StringBuilder sqlText = new StringBuilder();
            int storeId = 0;
            int cardType = 0;
            string cardCode = string.Empty;

            int couponId = 0;
            double couponMoney = 0.00;
            DateTime serverDate = DateTime.MinValue;
            // These defaults last only when no payment row is found, and then billId 0 stops the
            // method at the rule check.
            int quantity = 1;
            int billId = 0;
            int vipType = 0;
            List<qbqlist> lstQblist = new List<qbqlist>();
            WeChatBuyCouponPayProc.WeChatPayBuyCouponPackageRule ruleDetail = new WeChatBuyCouponPayProc.WeChatPayBuyCouponPackageRule();
            cmd.Parameters.Clear();
            sqlText.Length = 0;
            // Joins the payment's package line with its payment head on CODE and reads only the
            // first row. The package id (YHQID), set amount, count, card type, card number, store
            // and rule number all come from here, read by position in the order of the select
            // list.
            sqlText.Append(" select a.YHQID,a.YHQJSRQ,a.SETMONEY,a.SL,b.HYKTYPE,b.HYK_NO,a.BILLMDID,b.GZJLBH from WX_PAYJL_YHQ a,WX_PAYJL b");
            sqlText.Append(" where a.CODE=b.CODE and a.CODE=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "CODE"));
            cmd.CommandText = sqlText.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", condition.code ?? string.Empty);
            reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                couponId = DbUtils.GetInt(reader, 0);
                serverDate = DbUtils.GetDateTime(reader, 1).Date;
                couponMoney = DbUtils.GetDouble(reader, 2);
                quantity = DbUtils.GetInt(reader, 3);
                vipType = DbUtils.GetInt(reader, 4);
                cardCode = DbUtils.GetString(reader, 5);
                storeId = DbUtils.GetInt(reader, 6);
                billId = DbUtils.GetInt(reader, 7);
            }
            // Closing the reader lets the same command run the next query.
            reader.Close();
            cmd.Parameters.Clear();
            // A rule number of zero or less means no payment row or no rule on it; msg is set and
            // nothing is issued or counted.
            if (!(billId > 0))
            {
                msg = "规则错误！";
            }
            else
            {
                cmd.Parameters.Clear();
                sqlText.Length = 0;
                // Loads the rule row for this rule, card type and package, summing D.JE over the
                // package's items. Only the first row is used; if none matches, ruleDetail keeps
                // the values it was constructed with.
                sqlText.Append("  select C.PAYMONEY,E.QBID,SUM(D.JE),E.QBMC,B.XZCS_HY_T,B.XZCS_HY,E.IMG,B.XZCS_R,B.XZTS_HY_T,");
                sqlText.Append(" B.XZTS_HY,B.XZTS_R,A.BZ,A.GZMC,b.xzcs,b.xzts");
                sqlText.Append(" FROM WX_QMQBGZDY A,WX_QMQBGZDYITEM B, WX_QMQBGZDYITEM_KLX C,QBDY E,QBDY_ITEM D ");
                sqlText.Append(" WHERE A.JLBH=B.JLBH AND A.JLBH=C.JLBH AND B.TYPE=C.TYPE AND B.QID=C.QID AND  E.QBID=B.QID AND B.TYPE=5 AND E.QBID=D.QBID ");//5为优惠券包
                sqlText.Append(" AND A.JLBH=" + billId.ToString());
                sqlText.Append(" AND C.HYKTYPE=" + vipType.ToString());
                sqlText.Append(" AND E.QBID=" + couponId.ToString());
                sqlText.Append(" GROUP BY C.PAYMONEY,E.QBID,E.QBMC,B.XZCS_HY_T,B.XZCS_HY,E.IMG,B.XZCS_R,B.XZTS_HY_T,B.XZTS_HY,B.XZTS_R,A.BZ,A.GZMC,B.XZCS,B.XZTS");
                cmd.CommandText = sqlText.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    ruleDetail.cardType = vipType;
                    ruleDetail.billId = billId;
                    // Convert.ToInt32 rounds halves to the even neighbour: 12.5 becomes 12 and
                    // 13.5 becomes 14.
                    ruleDetail.payMoney = Convert.ToInt32(DbUtils.GetDouble(reader, 0));
                    ruleDetail.couponId = DbUtils.GetInt(reader, 1);
                    ruleDetail.couponMoney = DbUtils.GetDouble(reader, 2);
                    ruleDetail.couponName = DbUtils.GetString(reader, 3, Config.DbCharSetIsNotChinese, 100);
                    // Limits are taken by column position: 5 (XZCS_HY) to limitNumberVip, 7
                    // (XZCS_R) to limitNumber_Day, 4 (XZCS_HY_T) to limitNumber and 13 (xzcs) to
                    // limitNumber_ZS. Their messages come from 9, 10, 8 and 14. These values
                    // decide which counter tables the final limit call moves quantity in.
                    ruleDetail.limitNumberVip = DbUtils.GetInt(reader, 5);
                    ruleDetail.couponImg = DbUtils.GetString(reader, 6, Config.DbCharSetIsNotChinese, 200);
                    // An empty image value falls back to a fixed logo path.
                    if (ruleDetail.couponImg == "") ruleDetail.couponImg = "../image/logo/logo_06.png?t=v1";
                    ruleDetail.limitNumber_Day = DbUtils.GetInt(reader, 7);
                    ruleDetail.limitContentVip = DbUtils.GetString(reader, 9, Config.DbCharSetIsNotChinese, 10000);
                    ruleDetail.limitContent_Day = DbUtils.GetString(reader, 10, Config.DbCharSetIsNotChinese, 10000);
                    ruleDetail.limitNumber = DbUtils.GetInt(reader, 4);
                    ruleDetail.limitContent = DbUtils.GetString(reader, 8, Config.DbCharSetIsNotChinese, 200);
                    ruleDetail.couponBrief = DbUtils.GetString(reader, 11, Config.DbCharSetIsNotChinese, 200);
                    ruleDetail.brief = DbUtils.GetString(reader, 12, Config.DbCharSetIsNotChinese, 10000);
                    ruleDetail.limitNumber_ZS = DbUtils.GetInt(reader, 13);
                    ruleDetail.limitNumber_ZSTS = DbUtils.GetString(reader, 14, Config.DbCharSetIsNotChinese, 200);
                    ruleDetail.type = 2;
                }
                reader.Close();
                cmd.Parameters.Clear();
                sqlText.Length = 0;
                // Reads every item of the package; each item becomes one issue below, and j, its
                // position in the returned order, goes into the unique codes built for it.
                sqlText.Append("  select qid,qlx,je,ksrq,jsrq from QBDY_ITEM where qbid=" + couponId.ToString());
                cmd.CommandText = sqlText.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    qbqlist ob = new qbqlist();
                    ob.qid = DbUtils.GetInt(reader, 0);
                    ob.qlx = DbUtils.GetInt(reader, 1);
                    ob.je = DbUtils.GetDouble(reader, 2);
                    ob.ksrq = DbUtils.GetDateTime(reader, 3);
                    ob.jsrq = DbUtils.GetDateTime(reader, 4);
                    lstQblist.Add(ob);
                }
                reader.Close();
                cmd.Parameters.Clear();
                // With no items nothing is issued, the counters are not moved and msg stays empty.
                if (lstQblist.Count > 0)
                {
                    // The store code is looked up once and used by both issue paths.
                    string storeCode = CrmPubUtils.GetMDDM(cmd, storeId);
                    for (int j = 0; j < lstQblist.Count; j++)
                    {
                        // Items of type 1 go through PromProc.SetPromGift; every other type is
                        // recorded in BMQ_GMJL and saved as a coupon code through ICrmBLL.
                        if (lstQblist[j].qlx == 1)
                        {
                            WeChatChangeAccoutParameters ca = new WeChatChangeAccoutParameters();
                            ca.billId = seq;
                            ca.storeId = storeId;
                            ca.serverTime = serverTime;
                            ca.vipId = vipId;
                            ca.vipType = vipType;
                            ca.WeChatType = 15;
                            ca.note = "微信钱买券包存优惠券";
                            ca.pointType = 0;
                            ca.cardCode = cardCode;
                            ca.crmType = 1;
                            ca.isNeedDepositRecord = 1;
                            // Example: payment code ABC with item 7 at position 0 gives ABC_7_0,
                            // so two items with the same id in one package still get different
                            // codes.
                            ca.code = condition.code + "_" + lstQblist[j].qid.ToString() + "_" + j.ToString();
                            ca.storeCode = storeCode;
                            WeiXinOpenCardRuleBillItem item = new WeiXinOpenCardRuleBillItem();
                            item.couponMoney = lstQblist[j].je;
                            item.giftType = 1;//优惠券
                            item.giftId = lstQblist[j].qid;
                            item.vipType = vipType;
                            item.couponValidDate = lstQblist[j].jsrq;
                            item.isNeedDepositRecord = 1;
                            WeChatBillPrimaryKey bk;
                            // The key is derived from the item and passed with it to SetPromGift,
                            // which reports any failure through msg.
                            PromProc.GetPromPrimaryKey(item, out bk);
                            PromProc.SetPromGift(out msg, cmd, item, bk, ca);
                            // The first account failure stops the loop, as a store failure does,
                            // so the next item's call does not overwrite its message.
                            if (!string.IsNullOrEmpty(msg))
                            {
                                return;
                            }
                        }
                        else
                        {
                            cmd.Parameters.Clear();
                            sqlText.Length = 0;
                            string parentOpenID = string.Empty;
                            sqlText.Append("select UNIONID from WX_HYKHYXX where HYID=").Append(vipId);
                            cmd.CommandText = sqlText.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            reader = cmd.ExecuteReader();
                            if (reader.Read())
                            {
                                parentOpenID = DbUtils.GetString(reader, 0);
                            }
                            reader.Close();
                            // Each non-type-1 item takes its own number from the BMQ_GMJL
                            // sequence, so every item gets its own row.
                            int seq_BMQ_GMJL = SeqGenerator.GetSeq("CRMDB", "BMQ_GMJL", 1);
                            cmd.Parameters.Clear();
                            sqlText.Length = 0;
                            sqlText.Append("insert into BMQ_GMJL(JLBH,GMJLBH,LQSJ,GMJE,MDID,CODE)");
                            sqlText.Append(" values(").Append(seq_BMQ_GMJL);
                            sqlText.Append(",").Append(ruleDetail.billId);
                            // The LQSJ placeholder is appended with a leading comma; LQSJ and then
                            // CODE are bound once the text is set. Each row stores serverTime and
                            // the payment's set amount, which is the same for every item of the
                            // package.
                            DbUtils.SpellSqlParameter(cmd.Connection, sqlText, ",", "LQSJ", "");
                            sqlText.Append(",").Append(couponMoney);
                            sqlText.Append(",").Append(storeId);
                            sqlText.Append(",").Append(DbUtils.SpellSqlParameter(cmd.Connection, "CODE"));
                            sqlText.Append(")");
                            cmd.CommandText = sqlText.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "LQSJ", serverTime);
                            DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", condition.code);
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();
                            #region 优惠券记录
                            List<Crm_CouponCodeInfo> couponCodeInfoList = null;
                            Crm_SaveCouponCode_P crmSaveCouponCodeParameters = new Crm_SaveCouponCode_P();
                            crmSaveCouponCodeParameters.couponCodeList = new List<Crm_SaveCouponCodeItem_P>();
                            crmSaveCouponCodeParameters.vipId = vipId;
                            // 9.ToString().PadLeft(2, '0') is "09", so payment code ABC with item
                            // 7 at position 0 gives the order number wx09_ABC_7_0.
                            crmSaveCouponCodeParameters.orderNo = "wx" + 9.ToString().PadLeft(2, '0') + "_" + condition.code + "_" + lstQblist[j].qid.ToString() + "_" + j.ToString();
                            crmSaveCouponCodeParameters.storeCode = storeCode;
                            // One code per item: offerQuantity 1, valid from ksrq to jsrq
                            // formatted as yyyy-MM-dd, with the item amount je as the balance.
                            crmSaveCouponCodeParameters.couponCodeList.Add(new Crm_SaveCouponCodeItem_P()
                            {
                                codeCouponId = lstQblist[j].qid,
                                useBeginDate = lstQblist[j].ksrq.ToString("yyyy-MM-dd"),
                                useEndDate = lstQblist[j].jsrq.ToString("yyyy-MM-dd"),
                                balance = lstQblist[j].je,
                                offerQuantity = 1,
                                promId = 1
                            });
                            ICrmBLL bll = new ICrmBLL();
                            // When the save fails without a message, a fixed text is used so that
                            // the check below still stops the method. A save that returns true but
                            // fills msg also stops here.
                            if (!bll.SaveVipCouponCode(crmSaveCouponCodeParameters, out couponCodeInfoList, out msg))
                            {
                                if (string.IsNullOrEmpty(msg))
                                {
                                    msg = "crm电子优惠券账户变更失败!";
                                }
                            }
                            if (!string.IsNullOrEmpty(msg))
                            {
                                return;
                            }
                            #endregion
                        }
                    }
                    // Runs only after every item was issued without a message. The limit call with
                    // payType 1 moves quantity from ordered to paid in each table whose limit in
                    // ruleDetail is positive, and any message it sets becomes this method's msg.
                    if (msg.Length == 0)
                    {
                        bool conformLimitNumber = false;
                        conformLimitNumber = conformBuyCouponPackageLimit(out msg, cmd, quantity, serverTime, ruleDetail, 1, condition.openid);
                    }
                }


            }
        }
    }
}
