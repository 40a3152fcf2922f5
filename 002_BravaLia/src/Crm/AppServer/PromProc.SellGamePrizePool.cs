/*
 * Draws a prize for a sales game prize pool and claims it against counter tables that cap how many
 * prizes are handed out. CalcPrizeOfSellGameProm first tries the time-segment (SD) gift groups
 * that are open at serverTime and below their daily cap, which checkSellGameSDLimit2 reads. If
 * none wins, it falls back to the rule's ordinary gift groups. Both paths pick by a random draw
 * weighted by each candidate's remaining quantity. conformSellGameLimit and conformSellGameSDLimit
 * take a chosen AppPrize and claim it by incrementing counter rows, returning false with a message
 * once a cap is reached. Every database step reuses the caller's DbCommand and overwrites its
 * CommandText.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using BravaLia.Crm.AppRule;
using System.Text;
using System.Data.SqlClient;
using BravaLia.Pub;
using System.Linq;
using NoteLib;

namespace BravaLia.Crm.AppServer
{
    public partial class PromProc
    {
        /// <summary>
        /// 销售游戏奖池游戏领取礼品
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="cmd"></param>
        /// <param name="conn"></param>
        /// <param name="unionId"></param>
        /// <param name="serverTime"></param>
        /// <param name="wxRulePromBill"></param>
        /// <param name="prize"></param>
        public static bool conformSellGameLimit(out string msg, DbCommand cmd, DbConnection conn, string unionId, DateTime serverTime, WeChatSellGamePoolRule wxRulePromBill, AppPrize prize)
        {
            msg = string.Empty;
            // Single quotes are doubled because unionId is pasted into quoted SQL string literals
            // below; null becomes an empty string.
            unionId = (unionId ?? string.Empty).Replace("'", "''");

            StringBuilder sbSql = new StringBuilder();

            // Each limit block follows the same three steps. It tries an increment guarded by the
            // cap, then runs a no-op update to learn whether the row exists, then inserts a fresh
            // row at 1 if it does not. Example with limitNumber 3: a stored 2 becomes 3 and the
            // method continues; a stored 3 fails the guard, the no-op finds the row and the method
            // returns false; no row means both updates touch nothing and a row with 1 is inserted.
            if (wxRulePromBill.limitNumber > 0)//活动累计 
            {
                sbSql.Length = 0;
                sbSql.Append("update WX_XFLPFFXZ set YFFSL = YFFSL + 1 where JLBH = ").Append(wxRulePromBill.billId);
                // The cap is inside the WHERE clause, so checking and incrementing happen in one
                // statement. An affected-row count of 0 means either the row is missing or it is
                // already full.
                sbSql.Append(" and YFFSL + 1 <= ").Append(wxRulePromBill.limitNumber);
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                if (cmd.ExecuteNonQuery() == 0)//更新失败，说明没有该记录或者更换失败
                {
                    sbSql.Length = 0;
                    // Setting YFFSL to itself changes nothing; the statement only counts matching
                    // rows, which tells a missing row apart from a full one.
                    sbSql.Append("update WX_XFLPFFXZ set YFFSL = YFFSL where JLBH = ").Append(wxRulePromBill.billId);
                    cmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)//失败说明记录不存在
                    {
                        sbSql.Length = 0;
                        // A new row starts at 1 because this call is the first claim; limitNumber
                        // is already known to be above 0 here.
                        sbSql.Append("insert into WX_XFLPFFXZ(JLBH,YFFSL)");
                        sbSql.Append(" values(").Append(wxRulePromBill.billId);
                        sbSql.Append(" ,1");
                        sbSql.Append(")");
                        cmd.CommandText = sbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        // The row exists but the guarded increment matched nothing, so the
                        // activity-wide count is already at limitNumber.
                        msg = wxRulePromBill.limitNote;
                        return false;
                    }
                }
            }
            // Per-day activity cap: the same pattern, with rows keyed by bill and by serverTime's
            // date written as an unquoted eight-digit yyyyMMdd number.
            if (wxRulePromBill.limitNumberDay > 0)//活动内单日 
            {
                sbSql.Length = 0;
                sbSql.Append("update WX_XFLPFFXZ_DAY set YFFSL = YFFSL + 1 where JLBH= ").Append(wxRulePromBill.billId);
                sbSql.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                sbSql.Append(" and YFFSL + 1 <= ").Append(wxRulePromBill.limitNumberDay);
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                if (cmd.ExecuteNonQuery() == 0)//更新失败，说明没有该记录或者更换失败
                {
                    sbSql.Length = 0;
                    sbSql.Append("update WX_XFLPFFXZ_DAY set YFFSL = YFFSL where  JLBH= ").Append(wxRulePromBill.billId);
                    sbSql.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                    cmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)//失败说明记录不存在
                    {
                        sbSql.Length = 0;
                        sbSql.Append("insert into WX_XFLPFFXZ_DAY(JLBH,RQ,YFFSL)");
                        sbSql.Append(" values(").Append(wxRulePromBill.billId);
                        sbSql.Append(",").Append(serverTime.ToString("yyyyMMdd"));
                        sbSql.Append(" ,1");
                        sbSql.Append(")");
                        cmd.CommandText = sbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        // The configured daily note is used when present; otherwise a fixed
                        // default message is returned.
                        msg = !string.IsNullOrEmpty(wxRulePromBill.limitNoteDay) ? wxRulePromBill.limitNoteDay : "超过活动单日抽奖限制次数";
                        return false;
                    }
                }
            }
            // Per-member cap across the whole activity: rows are keyed by bill and by the escaped
            // unionId.
            if (wxRulePromBill.limitNumberHy > 0)//单个会员活动期内
            {
                sbSql.Length = 0;
                sbSql.Append("update WX_XFLPFFXZ_HY set YFFSL = YFFSL + 1 where JLBH= ").Append(wxRulePromBill.billId);
                // unionId goes inside single quotes, which is why its own quotes were doubled at
                // the start.
                sbSql.Append(" and UNIONID = '").Append(unionId).Append("'");
                sbSql.Append(" and YFFSL + 1 <= ").Append(wxRulePromBill.limitNumberHy);
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                if (cmd.ExecuteNonQuery() == 0)//更新失败，说明没有该记录或者更换失败
                {
                    sbSql.Length = 0;
                    sbSql.Append("update WX_XFLPFFXZ_HY set YFFSL = YFFSL where JLBH = ").Append(wxRulePromBill.billId);
                    sbSql.Append(" and UNIONID = '").Append(unionId).Append("'");
                    cmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)//失败说明记录不存在
                    {
                        sbSql.Length = 0;
                        sbSql.Append("insert into WX_XFLPFFXZ_HY(UNIONID,JLBH,YFFSL)");
                        sbSql.Append(" values('").Append(unionId).Append("'");
                        sbSql.Append(" ,").Append(wxRulePromBill.billId);
                        sbSql.Append(" ,1");
                        sbSql.Append(")");
                        cmd.CommandText = sbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        msg = !string.IsNullOrEmpty(wxRulePromBill.limitNoteHy) ? wxRulePromBill.limitNoteHy : "超过单个会员活动期内抽奖限制次数";
                        return false;
                    }
                }
            }
            // Per-member per-day cap: rows are keyed by bill, unionId and the yyyyMMdd date.
            // Because all four blocks run in order, one call can raise several counters.
            if (wxRulePromBill.limitNumberHyDay > 0)//单个会员单日
            {
                sbSql.Length = 0;
                sbSql.Append("update WX_XFLPFFXZ_HY_DAY set YFFSL = YFFSL + 1 where JLBH = ").Append(wxRulePromBill.billId);
                sbSql.Append(" and UNIONID = '").Append(unionId).Append("'");
                sbSql.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                sbSql.Append(" and YFFSL + 1 <= ").Append(wxRulePromBill.limitNumberHyDay);
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                if (cmd.ExecuteNonQuery() == 0)//更新失败，说明没有该记录或者更换失败
                {
                    sbSql.Length = 0;
                    sbSql.Append("update WX_XFLPFFXZ_HY_DAY set YFFSL = YFFSL where JLBH = ").Append(wxRulePromBill.billId);
                    sbSql.Append(" and UNIONID = '").Append(unionId).Append("'");
                    sbSql.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                    cmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)//失败说明记录不存在
                    {
                        sbSql.Length = 0;
                        sbSql.Append("insert into WX_XFLPFFXZ_HY_DAY(UNIONID,JLBH,RQ,YFFSL)");
                        sbSql.Append(" values('").Append(unionId).Append("'");
                        sbSql.Append(" ,").Append(wxRulePromBill.billId);
                        sbSql.Append(",").Append(serverTime.ToString("yyyyMMdd"));
                        sbSql.Append(" ,1");
                        sbSql.Append(")");
                        cmd.CommandText = sbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        // If this block fails, counters raised by the earlier blocks in this call
                        // stay raised. Undoing them depends on whatever transaction cmd belongs
                        // to.
                        msg = !string.IsNullOrEmpty(wxRulePromBill.limitNoteHyDay) ? wxRulePromBill.limitNoteHyDay : "超过单个会员单日抽奖限制次数";
                        return false;
                    }
                }
            }
            // The prize-level total counter is not wrapped in a greater-than-zero test, so it runs
            // on every call. Its rows are keyed by bill and by the prize's Inx.
            sbSql.Length = 0;
            sbSql.Append("update WX_XFLPFFXZ_JC set YFFSL = YFFSL + 1 where JLBH = ").Append(wxRulePromBill.billId);
            sbSql.Append(" and JC = ").Append(prize.Inx);
            // GiftGroupNumber is the total number of this prize that may be handed out over the
            // activity.
            sbSql.Append(" and YFFSL + 1 <= ").Append(prize.GiftGroupNumber);
            cmd.CommandText = sbSql.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            if (cmd.ExecuteNonQuery() == 0)//更新失败，说明没有该记录或者更换失败
            {
                sbSql.Length = 0;
                sbSql.Append("update WX_XFLPFFXZ_JC set YFFSL = YFFSL where JLBH = ").Append(wxRulePromBill.billId);
                sbSql.Append(" and JC = ").Append(prize.Inx);
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                if (cmd.ExecuteNonQuery() == 0)//失败说明记录不存在
                {
                    sbSql.Length = 0;
                    sbSql.Append("insert into WX_XFLPFFXZ_JC(JLBH,JC,YFFSL)");
                    sbSql.Append(" values(").Append(wxRulePromBill.billId);
                    sbSql.Append(",").Append(prize.Inx);
                    sbSql.Append(",1");
                    sbSql.Append(")");
                    cmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    cmd.ExecuteNonQuery();
                }
                else  //CMD 采用结构性尝试  判断是否满足要求
                {
                    // The prize row exists and has reached GiftGroupNumber, so this prize is sold
                    // out for the activity.
                    msg = "奖品已抢光，感谢您的参与！";
                    return false;
                }
            }
            // The per-day prize counter caps the same prize by LimitGiftGroupNumber within one
            // yyyyMMdd date.
            sbSql.Length = 0;
            sbSql.Append("update WX_XFLPFFXZ_JC_DAY set YFFSL = YFFSL + 1 where JLBH = ").Append(wxRulePromBill.billId);
            sbSql.Append(" and JC = ").Append(prize.Inx);
            sbSql.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
            sbSql.Append(" and YFFSL + 1 <= ").Append(prize.LimitGiftGroupNumber);
            cmd.CommandText = sbSql.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            if (cmd.ExecuteNonQuery() == 0)//更新失败，说明没有该记录或者更换失败
            {
                sbSql.Length = 0;
                sbSql.Append("update WX_XFLPFFXZ_JC_DAY set YFFSL = YFFSL where JLBH = ").Append(wxRulePromBill.billId);
                sbSql.Append(" and JC = ").Append(prize.Inx);
                sbSql.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                if (cmd.ExecuteNonQuery() == 0)//失败说明记录不存在
                {
                    sbSql.Length = 0;
                    sbSql.Append("insert into WX_XFLPFFXZ_JC_DAY(JLBH,JC,RQ,YFFSL)");
                    sbSql.Append(" values(").Append(wxRulePromBill.billId);
                    sbSql.Append(",").Append(prize.Inx);
                    sbSql.Append(",").Append(serverTime.ToString("yyyyMMdd"));
                    sbSql.Append(",1");
                    sbSql.Append(")");
                    cmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    cmd.ExecuteNonQuery();
                }
                else//失败说明数量不足
                {
                    // This prize has reached its daily quantity for serverTime's date.
                    msg = "当日奖品已抢光，感谢您的参与！";
                    return false;
                }
            }
            // msg is set only just before each early false return, so reaching this line gives
            // true.
            return msg.Length == 0;
        }

        /// <summary>
        /// 销售游戏奖池游戏领取礼品-算法检验上限 SD新增
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="cmd"></param>
        /// <param name="conn"></param>
        /// <param name="serverTime"></param>
        /// <param name="wxRulePromBill"></param>
        /// <returns></returns>
        private static bool checkSellGameSDLimit(out string msg, DbCommand cmd, DbConnection conn, DateTime serverTime, WeChatSellGameSDGiftGroup wxRulePromBill)
        {
            msg = string.Empty;
            bool b = true;

            StringBuilder sbSql = new StringBuilder();
            DbDataReader dr = null;

            // A cap of zero or less rejects at once without touching the database. An empty or
            // null limitNumberNote falls back to a default message.
            if (!(wxRulePromBill.limitNumber > 0))//活动累计 
            {
                msg = wxRulePromBill.limitNumberNote;
                if (string.IsNullOrEmpty(msg))
                {
                    msg = "奖品发放完毕!";
                }
                return false;
            }

            int yffsl = 0;
            // Parameters are cleared so that values left on the shared command do not ride along
            // with this parameterless text query.
            cmd.Parameters.Clear();
            sbSql.Length = 0;
            // The row is keyed by the group's GZID, prize level (JC), segment SDID and the date.
            // Here RQ is compared as a quoted string.
            sbSql.Append("select YFFSL from WX_XFLPFFXZ_DAY_SD where GZID = ").Append(wxRulePromBill.GZID);
            sbSql.Append(" and JC=").Append(wxRulePromBill.prizeLevel);
            sbSql.Append(" and SDID=").Append(wxRulePromBill.SDID);
            sbSql.Append(" and RQ='").Append(serverTime.ToString("yyyyMMdd")).Append("'");
            cmd.CommandText = sbSql.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            // If no row exists for today, yffsl stays 0 and the full cap is available.
            dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                yffsl = DbUtils.GetInt(dr, 0);
            }
            // The reader is closed before returning so the shared command and connection can run
            // the next statement.
            dr.Close();
            // Example: with limitNumber 5, a stored 4 passes and a stored 5 is rejected. This
            // method only reads the count and never increments it.
            if(!(wxRulePromBill.limitNumber > yffsl))
            {
                msg = wxRulePromBill.limitNumberNote;
                if (string.IsNullOrEmpty(msg))
                {
                    msg = "奖品发放完毕!";
                }
                return false;
            }

            return b;
        }
        /// <summary>
        /// 销售游戏奖池游戏领取礼品-算法检验上限 SD新增  多返回yffsl 字段
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="yffsl"></param>
        /// <param name="cmd"></param>
        /// <param name="conn"></param>
        /// <param name="serverTime"></param>
        /// <param name="wxRulePromBill"></param>
        /// <returns></returns>
        private static bool checkSellGameSDLimit2(out string msg, out int yffsl, DbCommand cmd, DbConnection conn, DateTime serverTime, WeChatSellGameSDGiftGroup wxRulePromBill)
        {
            // This variant has the same checks as checkSellGameSDLimit, but it also hands back the
            // count it read so callers can compute the remaining quantity. It does not write the
            // SQL log.
            msg = string.Empty;
            bool b = true;
            yffsl = 0;

            StringBuilder sbSql = new StringBuilder();
            DbDataReader dr = null;

            // On this early return yffsl is still 0, because it was set above before the cap test.
            if (!(wxRulePromBill.limitNumber > 0))//活动累计 
            {
                msg = wxRulePromBill.limitNumberNote;
                if (string.IsNullOrEmpty(msg))
                {
                    msg = "奖品发放完毕!";
                }
                return false;
            }

            yffsl = 0;
            cmd.Parameters.Clear();
            sbSql.Length = 0;
            sbSql.Append("select YFFSL from WX_XFLPFFXZ_DAY_SD where GZID = ").Append(wxRulePromBill.GZID);
            sbSql.Append(" and JC=").Append(wxRulePromBill.prizeLevel);
            sbSql.Append(" and SDID=").Append(wxRulePromBill.SDID);
            sbSql.Append(" and RQ='").Append(serverTime.ToString("yyyyMMdd")).Append("'");
            cmd.CommandText = sbSql.ToString();
            dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                yffsl = DbUtils.GetInt(dr, 0);
            }
            dr.Close();
            // True here guarantees yffsl < limitNumber, so limitNumber minus yffsl is at least 1.
            if (!(wxRulePromBill.limitNumber > yffsl))
            {
                msg = wxRulePromBill.limitNumberNote;
                if (string.IsNullOrEmpty(msg))
                {
                    msg = "奖品发放完毕!";
                }
                return false;
            }

            return b;
        }        

        /// <summary>
        /// 销售游戏奖池游戏领取礼品 SD
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="cmd"></param>
        /// <param name="conn"></param>
        /// <param name="serverTime"></param>
        /// <param name="wxRulePromBill"></param>
        /// <param name="prize"></param>
        public static bool conformSellGameSDLimit(out string msg, DbCommand cmd, DbConnection conn, DateTime serverTime, WeChatSellGamePoolRule wxRulePromBill, AppPrize prize)
        {
            msg = string.Empty;

            StringBuilder sbSql = new StringBuilder();

            // The prize's daily group cap must be positive; otherwise the claim fails with the
            // prize's note or the default message.
            if (!(prize.LimitGiftGroupNumber > 0))//奖组 
            {
                msg = prize.limitNumberNote;
                if (string.IsNullOrEmpty(msg))
                {
                    msg = "奖品发放完毕!";
                }
                return false;
            }

            sbSql.Length = 0;
            // Same increment-then-check-then-insert pattern on the segment table. This claim keys
            // GZID on the rule's ruleId and JC on prize.Inx, while the read-only checks use the SD
            // group's GZID and prizeLevel.
            sbSql.Append("update WX_XFLPFFXZ_DAY_SD set YFFSL = YFFSL + 1 where GZID = ").Append(wxRulePromBill.ruleId);
            sbSql.Append(" and RQ='").Append(serverTime.ToString("yyyyMMdd")).Append("'");
            sbSql.Append(" and SDID=").Append(prize.SDID);
            sbSql.Append(" and JC=").Append(prize.Inx);
            sbSql.Append(" and YFFSL + 1 <= ").Append(prize.LimitGiftGroupNumber);
            cmd.CommandText = sbSql.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            if (cmd.ExecuteNonQuery() == 0)//更新失败，说明没有该记录或者更换失败
            {
                sbSql.Length = 0;
                // The no-op update separates a missing row (0 rows) from a row already at
                // LimitGiftGroupNumber (1 or more rows).
                sbSql.Append("update WX_XFLPFFXZ_DAY_SD set YFFSL = YFFSL where GZID = ").Append(wxRulePromBill.ruleId);
                sbSql.Append(" and RQ='").Append(serverTime.ToString("yyyyMMdd")).Append("'");
                sbSql.Append(" and SDID=").Append(prize.SDID);
                sbSql.Append(" and JC=").Append(prize.Inx);
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                if (cmd.ExecuteNonQuery() == 0)//失败说明记录不存在
                {
                    sbSql.Length = 0;
                    // The first claim of the day for this rule, segment and prize level creates
                    // the row with YFFSL 1.
                    sbSql.Append("insert into WX_XFLPFFXZ_DAY_SD(GZID,YFFSL,JC,RQ,SDID)");
                    sbSql.Append(" values(").Append(wxRulePromBill.ruleId);
                    sbSql.Append(" ,1");
                    sbSql.Append(" ,").Append(prize.Inx);
                    sbSql.Append(" ,'").Append(serverTime.ToString("yyyyMMdd")).Append("'");
                    sbSql.Append(" ,").Append(prize.SDID);
                    sbSql.Append(")");
                    cmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    cmd.ExecuteNonQuery();
                }
                else  //CMD 采用结构性尝试  判断是否满足要求
                {
                    // The row exists and is full, so this segment's prize is used up for today.
                    msg = prize.limitNumberNote;
                    if (string.IsNullOrEmpty(msg))
                    {
                        msg = "奖品发放完毕!";
                    }
                    return false;
                }
            }
            // This reaches true only when the increment or the insert succeeded, since msg stays
            // empty on those paths.
            return msg.Length == 0;
        }

        /// <summary>
        /// 计算销售游戏抽奖中奖信息 SD 等概率中奖
        /// </summary>
        /// <param name="prize"></param>
        public static void CalcPrizeOfSellGameProm(out AppPrize prize, WeChatSellGamePoolRule wxRulePromBill, List<AppPrize> wonPrizeList, DateTime serverTime, DbCommand cmd, DbConnection conn)
        {
            // prize stays null whenever nothing can be won, so callers get null rather than an
            // exception for "no prize".
            prize = null;
            string msg = string.Empty;
            // Nothing can be drawn when the rule has neither ordinary gift groups nor time
            // segments.
            if ((wxRulePromBill.giftGroups == null || wxRulePromBill.giftGroups.Count == 0) && (wxRulePromBill.SDList == null || wxRulePromBill.SDList.Count == 0)) return;

            if (wxRulePromBill.giftGroups != null && wxRulePromBill.giftGroups.Count > 0)
                wxRulePromBill.giftGroups = wxRulePromBill.giftGroups.OrderByDescending(a => Convert.ToInt32(a.GL)).ToList();

            //SD
            if (wxRulePromBill.SDList != null && wxRulePromBill.SDList.Count > 0)
            {
                // Segments are tried in list order, and the first one that yields a prize ends the
                // search.
                for (int i = 0; i < wxRulePromBill.SDList.Count; i++)//按照四段循环 理论上同一时刻只有一个时段段满足条件
                {
                    if (prize != null)
                    {
                        break;
                    }
                    // The date range is inclusive at both ends and is compared against
                    // serverTime's date part only.
                    if (wxRulePromBill.SDList[i].RQ1 > serverTime.Date || wxRulePromBill.SDList[i].RQ2 < serverTime.Date)
                    {//日期段
                        continue;
                    }

                    TimeSpan tsdate = serverTime.TimeOfDay;
                    TimeSpan tsdate11;
                    TimeSpan tsdate22;
                    // A segment whose start or end time cannot be parsed is skipped instead of
                    // treated as open.
                    if (!converToTimeSpan(wxRulePromBill.SDList[i].SJ1, out tsdate11)
                        || !converToTimeSpan(wxRulePromBill.SDList[i].SJ2, out tsdate22))//解析失败
                        continue;//解析失败
                    // The time window is half-open: it is open at exactly SJ1 and closed at
                    // exactly SJ2.
                    if (tsdate < tsdate11 || tsdate >= tsdate22)
                    {//时分秒时间段
                        continue;
                    }
                    // Candidates are collected per segment, so groups from different segments
                    // never compete in one draw.
                    List<AppPrize> SDAppPrizes = new List<AppPrize>();//时段内候选道具集合
                    if (wxRulePromBill.SDList[i].SDgiftGroups != null && wxRulePromBill.SDList[i].SDgiftGroups.Count > 0)
                    {//满足时段则查询是否有封顶
                        for (int j = 0; j < wxRulePromBill.SDList[i].SDgiftGroups.Count; j++)//遍历所有满足时段的封顶
                        {
                            if (prize != null)
                            {
                                break;
                            }
                            int yffsl2 = 0;
                            // A group whose daily count has reached its cap is left out. yffsl2
                            // carries the count already given today into the candidate's WonNum.
                            if (!checkSellGameSDLimit2(out msg, out yffsl2, cmd, conn, serverTime, wxRulePromBill.SDList[i].SDgiftGroups[j]))
                            {//封顶检验 已封顶跳过
                                continue;
                            }
                            if (wxRulePromBill.SDList[i].SDgiftGroups[j].SDGiftGroupItem != null && wxRulePromBill.SDList[i].SDgiftGroups[j].SDGiftGroupItem.Count > 0)
                            {
                                for (int k = 0; k < wxRulePromBill.SDList[i].SDgiftGroups[j].SDGiftGroupItem.Count; k++)
                                {
                                    if (prize != null)
                                    {
                                        break;
                                    }
                                    TimeSpan tsdate2;
                                    TimeSpan tsdate3;
                                    if (!converToTimeSpan(wxRulePromBill.SDList[i].SDgiftGroups[j].SDGiftGroupItem[k].SJ1, out tsdate2)
                                        || !converToTimeSpan(wxRulePromBill.SDList[i].SDgiftGroups[j].SDGiftGroupItem[k].SJ2, out tsdate3))
                                    {//解析失败
                                        continue;
                                    }
                                    // Each item whose own time window contains the current time
                                    // adds another candidate built from the same group. A group
                                    // with two matching items is therefore counted twice in the
                                    // draw.
                                    if (tsdate >= tsdate2 && tsdate < tsdate3)
                                    {//小时 分 秒均符合时候才是 道具时段
                                        AppPrize appPrize = SetSellGamePrizeValuesNewSD(
                                            wxRulePromBill,
                                            wxRulePromBill.SDList[i].SDgiftGroups[j]);
                                        appPrize.WonNum = yffsl2;
                                        SDAppPrizes.Add(appPrize);//添加道具属性
                                    }
                                }
                            }
                        }
                        #region 等概率中奖

                        // Each candidate passed checkSellGameSDLimit2, so its LimitGiftGroupNumber
                        // minus WonNum is at least 1. sumzj is therefore at least 1 whenever the
                        // list is not empty.
                        int sumzj = 0;
                        foreach (AppPrize appPrize in SDAppPrizes)
                        {
                            sumzj = sumzj + appPrize.LimitGiftGroupNumber - appPrize.WonNum;
                        }

                        int random2 = 0;
                        if (sumzj > 1)
                        {
                            System.Random r2 = new Random();
                            // Next(sumzj) returns 0 to sumzj-1, and adding 1 shifts it to 1 to
                            // sumzj so it can be compared with positive remaining counts.
                            random2 = r2.Next(sumzj) + 1;//生成1~sumzj之间的随机数
                        }
                        else if (sumzj == 1)
                        {
                            random2 = 1;
                        }

                        // The walk subtracts each candidate's remaining count until the draw fits.
                        // Example: A has 2 left and B has 3, so sumzj is 5; a draw of 4 exceeds
                        // A's 2, becomes 2 and lands on B. A draw of 1 or 2 picks A, so each
                        // remaining unit has an equal chance.
                        foreach (AppPrize appPrize in SDAppPrizes)
                        {
                            if (random2 <= appPrize.LimitGiftGroupNumber - appPrize.WonNum)

                            {//该道具可抽中
                                prize = appPrize;
                                break;
                            }
                            else//否则减少奖品总数至下一个礼品
                            {
                                random2 = random2 - (appPrize.LimitGiftGroupNumber - appPrize.WonNum);
                            }
                        }

                        #endregion
                    }


                }
            }

            // A segment prize wins outright. Without ordinary gift groups there is no fallback
            // draw.
            if (prize != null || wxRulePromBill.giftGroups == null) return;//SD新增 prize不为空则不走下面逻辑
            // With one ordinary group no random draw is made: the group wins whenever it is open
            // and under its limits.
            if (wxRulePromBill.giftGroups.Count == 1)
            {//只有1个奖项
                // isOverLimitNumber and isOverLimitNumberDay are flags already on the group; this
                // method only reads them.
                if (!wxRulePromBill.giftGroups[0].isOverLimitNumber && !wxRulePromBill.giftGroups[0].isOverLimitNumberDay)
                {//只有1个奖组,总数-当日-没有达到上限
                    if (serverTime.Date >= wxRulePromBill.giftGroups[0].RQ1 && serverTime.Date <= wxRulePromBill.giftGroups[0].RQ2)
                    {//日期段
                        TimeSpan tsdate = serverTime.TimeOfDay;
                        TimeSpan tsdate11;
                        TimeSpan tsdate22;
                        // Unlike the segment path, a parse failure here simply leaves prize null.
                        if (converToTimeSpan(wxRulePromBill.giftGroups[0].SJ1, out tsdate11)
                            && converToTimeSpan(wxRulePromBill.giftGroups[0].SJ2, out tsdate22))
                        {
                            if (tsdate >= tsdate11 && tsdate < tsdate22)
                            {//时间段
                                int zjl = 0;
                                // zjl adds WonNum across every entry of wonPrizeList, not only
                                // entries with a matching Inx.
                                for (int i = 0; i < wonPrizeList.Count; i++)
                                {
                                    zjl += wonPrizeList[i].WonNum;
                                }
                                // Example: with giftGroupNumber 10 and won counts of 4 and 5, zjl
                                // is 9 and the group still wins. At 10 it does not.
                                if (zjl < wxRulePromBill.giftGroups[0].giftGroupNumber)
                                {//3.3新增：惠人品奖组奖品总内中奖数没有达到上限                                    
                                    prize = SetSellGamePrizeValues(
                                        wxRulePromBill,
                                        wxRulePromBill.giftGroups[0]);
                                }
                                else
                                {
                                    prize = null;
                                }
                            }
                        }
                    }
                }
                else
                {
                    prize = null;//中奖不了
                }
            }
            else
            {//有个奖项则要进行等概率中奖
                // With several groups, or none, open groups that are under their limits compete in
                // a draw weighted by remaining quantity. An empty list gives sum 0 and no prize.
                List<AppPrize> appPrizes = new List<AppPrize>();
                #region 先添加没有达到上限的奖项


                foreach (WeChatSellGameGiftGroup model in wxRulePromBill.giftGroups)
                {
                    // Groups flagged over their total or daily limit are never candidates, even
                    // when their dates and times fit.
                    if (model.isOverLimitNumber || model.isOverLimitNumberDay)
                    {//总数-当日-达到上限则第次循环
                        continue;
                    }
                    if (serverTime.Date >= model.RQ1 && serverTime.Date <= model.RQ2)
                    {//日期段
                        TimeSpan tsdate = serverTime.TimeOfDay;
                        TimeSpan tsdate11;
                        TimeSpan tsdate22;
                        if (!converToTimeSpan(model.SJ1, out tsdate11)
                            || !converToTimeSpan(model.SJ2, out tsdate22))//解析失败
                            continue;
                        if (tsdate >= tsdate11 && tsdate < tsdate22)
                        {//时间段
                            AppPrize appPrize = SetSellGamePrizeValues(wxRulePromBill, model);
                            appPrizes.Add(appPrize);//添加道具属性
                        }
                    }
                }
                #endregion
                #region 更新上次中奖情况
                // Each candidate's WonNum is copied from the first wonPrizeList entry with the
                // same Inx. A candidate without a match keeps the WonNum set when it was built.
                foreach (AppPrize apprize in appPrizes)
                {
                    for (int i = 0; i < wonPrizeList.Count; i++)
                    {
                        if (apprize.Inx == wonPrizeList[i].Inx)
                        {
                            apprize.WonNum = wonPrizeList[i].WonNum;
                            break;
                        }
                    }
                }

                #endregion
                #region 等概率中
                // sum is the total remaining quantity across candidates. Each unit is one equally
                // likely outcome of the draw.
                int sum = 0;
                foreach (AppPrize appPrize in appPrizes)
                {
                    sum = sum + appPrize.LimitGiftGroupNumber - appPrize.WonNum;
                }

                int random = 0;
                if (sum > 1)
                {
                    System.Random r = new Random();
                    // The draw is shifted from 0 to sum-1 up to 1 to sum, matching the walk below.
                    random = r.Next(sum) + 1;//生成1~sum之间的随机数
                }
                else if (sum == 1)
                {
                    random = 1;
                }

                // Example: remaining counts of 3, 1 and 2 give sum 6. A draw of 4 passes the first
                // (4>3 leaves 1) and lands on the second; a draw of 5 reaches the third.
                foreach (AppPrize appPrize in appPrizes)
                {
                    if (random <= appPrize.LimitGiftGroupNumber - appPrize.WonNum)

                    {//该道具可抽中
                        prize = appPrize;
                        break;
                    }
                    else//否则减少奖品总数至下一个礼品
                    {
                        random = random - (appPrize.LimitGiftGroupNumber - appPrize.WonNum);
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// 解析时间二次处理
        /// </summary>
        /// <param name="str"></param>
        /// <param name="timespan"></param>
        /// <returns></returns>
        private static bool converToTimeSpan(string str, out TimeSpan timespan)
        {
            // Returns false and a zero TimeSpan for null or empty input.
            timespan = new TimeSpan();
            bool b = false;
            if (string.IsNullOrEmpty(str)) return b;
            // Standard forms such as hh:mm or hh:mm:ss parse here, and true is returned only on
            // this path.
            b = TimeSpan.TryParse(str, out timespan);
            if (!b)
            {
                CrmPubUtils.WriteErrorLog(
                                "\r\n converToTimeSpan-时间二次解析-start：time=" + DateTime.Now.ToString()
                                + "\r\n str=" + str
                                + "\r\n");
                // When parsing fails, up to three colon-separated parts are read as whole numbers,
                // and any part that is not a number counts as 0. Example: "8:30:xx" yields 8, 30
                // and 0.
                string[] sj1sArr = str.Split(new char[] { ':' });
                int year = 0;
                int month = 0;
                int day = 0;
                if (sj1sArr != null && sj1sArr.Length > 0)
                {
                    int.TryParse(sj1sArr[0], out year);
                    if (sj1sArr.Length > 1)
                    {
                        int.TryParse(sj1sArr[1], out month);
                    }
                    if (sj1sArr.Length > 2)
                    {
                        int.TryParse(sj1sArr[2], out day);
                    }
                }
                // The three numbers go to the hours, minutes and seconds constructor, so the
                // example above becomes 08:30:00.
                timespan = new TimeSpan(year, month, day);
                CrmPubUtils.WriteErrorLog(
                                "\r\n converToTimeSpan-时间二次解析-end：time=" + DateTime.Now.ToString()
                                + "\r\n timespan=" + timespan
                                + "\r\n");
            }
            // b is still false after the fallback, so every caller here skips the window. The
            // rebuilt value only reaches the error log.
            return b;
        }

        /// <summary>
        /// 设置销售游戏奖池抢礼品奖项信息 SD新增
        /// </summary>
        /// <param name="wxRulePromBill"></param>
        /// <param name="GiftGroup"></param>
        /// <returns></returns>
        private static AppPrize SetSellGamePrizeValuesNewSD(
            WeChatSellGamePoolRule wxRulePromBill,
            WeChatSellGameSDGiftGroup GiftGroup)
        {
            // The prize is built from an SD gift group: Inx comes from the group's prizeLevel, so
            // it lines up with the JC key that the segment counters use.
            AppPrize appPrize = new AppPrize();
            appPrize.Inx = GiftGroup.prizeLevel;
            appPrize.GiftGroupId = GiftGroup.giftGroupId;
            appPrize.GiftGroupName = GiftGroup.giftGoupName;
            appPrize.prizeValidDate = wxRulePromBill.prizeValidDate;

            Random rdm = new Random();
            // Next(0) returns 0 for an empty list, and the Count test below then leaves Val unset
            // instead of indexing into it.
            int xuhao = rdm.Next(GiftGroup.ValList.Count);
            if (GiftGroup.ValList.Count > 0)
            {
                appPrize.Val = GiftGroup.ValList[xuhao].Val;
            }
            appPrize.Note = GiftGroup.prizeNote;
            // The daily cap comes from the group, and the weighted draw subtracts WonNum from it
            // to get the remaining quantity.
            appPrize.LimitGiftGroupNumber = GiftGroup.limitNumber;//因为活动状态校验已做奖池同关联判断 故取本表总数即可
            appPrize.limitNumberNote = GiftGroup.limitNumberNote;

            // SDpool 1 and SDID mark the prize as coming from a time segment, which
            // conformSellGameSDLimit needs to find its counter row.
            appPrize.SDpool = 1;
            appPrize.SDID = GiftGroup.SDID;
            // items is emptied first, so the prize holds only this group's gift items, one
            // AppPrizeItem per entry in GiftGroupItems.
            appPrize.items.Clear();
            if (GiftGroup.GiftGroupItems != null)
            {
                for (int i = 0; i < GiftGroup.GiftGroupItems.Count; i++)
                {
                    AppPrizeItem appPrizeItem = new AppPrizeItem();
                    appPrizeItem.GiftId = GiftGroup.GiftGroupItems[i].GiftId;
                    appPrizeItem.GiftType = GiftGroup.GiftGroupItems[i].GiftType;
                    appPrizeItem.CouponValidDate = GiftGroup.GiftGroupItems[i].ValidDate;
                    appPrizeItem.CouponMoney = GiftGroup.GiftGroupItems[i].WonMoney;
                    appPrize.items.Add(appPrizeItem);
                }
            }
            return appPrize;
        }
    }
}
