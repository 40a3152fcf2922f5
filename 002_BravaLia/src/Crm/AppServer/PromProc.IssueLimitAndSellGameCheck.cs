/*
 * Checks and records per-draw promotion limits using counter tables, running each statement
 * through one caller-supplied DbCommand whose SQL text is built by string concatenation and logged
 * through CrmPubUtils.WriteDataSQLLog before it runs. conformLimit reserves one unit against each
 * configured limit in a fixed order: whole promotion, today, member total, member today, then
 * prize level. For each limit it tries a bounded increment, then a no-op probe to see whether the
 * counter row exists, then inserts the row at 1. checkSellGameLimit only reads the matching
 * WX_XFLPFFXZ counters, compares them with the rule's limits, marks each gift group as over its
 * total or daily limit, and leaves the rows it read in the caller's wonPrizeList. In both methods
 * the first limit that fails returns false with msg set, and the later limits are not looked at.
 */
using BravaLia.Crm.AppRule;
using BravaLia.Pub;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace BravaLia.Crm.AppServer
{
    public partial class PromProc
    {
        /// <summary>
        /// 检查活动限制及更新活动已发放数（发放前调用）
        /// </summary>
        public static bool conformLimit(out string msg, System.Data.Common.DbCommand cmd, string unionId, DateTime serverTime, BravaLia.Crm.AppRule.AppPromBill wxRulePromBill, AppPrize prize)
        {
            // Every failure path returns at once with msg set. Counters already incremented by
            // earlier sections through the same cmd stay incremented when a later section fails;
            // this method never undoes them.
            msg = string.Empty;
            // Doubling single quotes keeps the union id inside the quoted SQL literals built for
            // the member tables below; a null id stays null.
            unionId = unionId == null ? null : unionId.Replace("'", "''");
            StringBuilder sb = new StringBuilder();
            //=======================================
            // 活动总量限制
            //=======================================
            if (wxRulePromBill.LimitNumberOfOnePromotion > 0)
            {
                // The single StringBuilder is reused for every statement, so it is cleared before
                // each one is built.
                sb.Length = 0;
                // The extra "YFFSL + 1 <= limit" condition makes the increment match only while
                // room is left. With a limit of 5, a row at 4 becomes 5 and one row is affected; a
                // row at 5 fails the condition and no row is affected.
                sb.Append("update MOBILE_LPFFZX set YFFSL = YFFSL + 1 where GZID = ").Append(wxRulePromBill.RuleId);
                sb.Append(" and YFFSL + 1 <= ").Append(wxRulePromBill.LimitNumberOfOnePromotion); 
                cmd.CommandText = sb.ToString();
                // The log line is stamped with the local clock, not serverTime, so log times may
                // differ from the RQ dates written to the tables.
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                // Zero affected rows means either that the counter row is full or that it does not
                // exist yet; the probe below tells the two cases apart.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    sb.Length = 0;
                    // This update changes nothing. Its affected-row count serves only to test
                    // whether a row exists for this rule.
                    sb.Append("update MOBILE_LPFFZX set YFFSL = YFFSL where GZID = ").Append(wxRulePromBill.RuleId);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        sb.Length = 0;
                        // No row existed, so this is the first draw counted for the rule, and the
                        // counter starts at 1.
                        sb.Append("insert into MOBILE_LPFFZX(GZID,YFFSL)");
                        sb.Append(" values(").Append(wxRulePromBill.RuleId);
                        sb.Append(" ,1");
                        sb.Append(")");
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        // The row exists but is at its limit, so the rule's own total-limit note
                        // is returned as the refusal message.
                        msg = wxRulePromBill.NoteOfLimitOnePromotion;
                        return false;
                    }
                }

            }

            //=======================================
            // 每天活动量限制
            //=======================================
            if (wxRulePromBill.Items != null)
            {
                // limitNumber stays 0 when no item's date matches today, and the check below then
                // refuses the draw.
                int limitNumber = 0;
                string note = string.Empty;
                for (int i = 0; i < wxRulePromBill.Items.Count; i++)
                {
                    // The item's PromDate is compared as text with serverTime formatted as
                    // yyyyMMdd, so it must print in exactly that 8-digit form to match. The first
                    // matching item wins.
                    if (wxRulePromBill.Items[i].PromDate.ToString().Equals(serverTime.Date.ToString("yyyyMMdd")))
                    {
                        limitNumber = wxRulePromBill.Items[i].LimitNumber;
                        note = wxRulePromBill.Items[i].Note;
                        break;
                    }
                }
                // A missing or non-positive daily limit means there is no promotion today, so a
                // daily item is required for every draw.
                if (limitNumber <= 0)
                {
                    msg = "今日没有活动哦！感谢您的参与！";
                    return false;
                }

                if (limitNumber > 0)
                {
                    sb.Length = 0;
                    sb.Append("update MOBILE_LPFFZX_DAY set YFFSL = YFFSL + 1 where  GZID = ").Append(wxRulePromBill.RuleId);
                    // The date is appended unquoted as an 8-digit number, which keys a separate
                    // counter row per rule and day.
                    sb.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                    sb.Append(" and YFFSL + 1 <= ").Append(limitNumber);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        sb.Length = 0;
                        sb.Append("update MOBILE_LPFFZX_DAY set YFFSL = YFFSL where  GZID = ").Append(wxRulePromBill.RuleId);
                        sb.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            sb.Length = 0;
                            sb.Append("insert into MOBILE_LPFFZX_DAY(GZID,RQ,YFFSL)");
                            sb.Append(" values(").Append(wxRulePromBill.RuleId);
                            sb.Append(",").Append(serverTime.ToString("yyyyMMdd"));
                            sb.Append(" ,1");
                            sb.Append(")");
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            // The daily counter is full, so the matching item's note becomes the
                            // message.
                            msg = note;
                            return false;
                        }
                    }
                }
            }
            else
            {
                // A rule without daily items is treated as malformed, and the member and prize
                // limits are not checked.
                msg = "规则错误！";
                return false;
            }
            //=======================================
            // 单个用户参与活动总量限制
            //=======================================
            if (wxRulePromBill.LimitNumberOfSingleMember > 0)
            {
                // The per-member total is keyed by rule id and union id, and follows the same
                // increment, probe and insert sequence as the limits above.
                sb.Length = 0;
                sb.Append("update MOBILE_LPFFZX_HY set YFFSL = YFFSL + 1 where GZID = ").Append(wxRulePromBill.RuleId);
                sb.Append(" and UNIONID = '").Append(unionId).Append("'");
                sb.Append(" and YFFSL + 1 <= ").Append(wxRulePromBill.LimitNumberOfSingleMember); 
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                if (cmd.ExecuteNonQuery() == 0)
                {
                    sb.Length = 0;
                    sb.Append("update MOBILE_LPFFZX_HY set YFFSL = YFFSL where GZID = ").Append(wxRulePromBill.RuleId);
                    sb.Append(" and UNIONID = '").Append(unionId).Append("'");
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        sb.Length = 0;
                        sb.Append("insert into MOBILE_LPFFZX_HY(UNIONID,GZID,YFFSL)");
                        sb.Append(" values('").Append(unionId).Append("'");
                        sb.Append(" ,").Append(wxRulePromBill.RuleId);
                        sb.Append(" ,1");
                        sb.Append(")");
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        msg = wxRulePromBill.NoteOfLimitSingleMember;
                        return false;
                    }
                }
            }
            //=======================================
            // 每个用户参与活动每天限制
            //=======================================
            if (wxRulePromBill.LimitNumberOfSingleMemberEveryDay > 0)
            {
                // The per-member daily counter adds the day to the key, so each member gets a
                // fresh count each date.
                sb.Length = 0;
                sb.Append("update MOBILE_LPFFZX_HY_DAY set YFFSL = YFFSL + 1 where GZID = ").Append(wxRulePromBill.RuleId);
                sb.Append(" and UNIONID = '").Append(unionId).Append("'");
                sb.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                sb.Append(" and YFFSL + 1 <= ").Append(wxRulePromBill.LimitNumberOfSingleMemberEveryDay); 
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                if (cmd.ExecuteNonQuery() == 0)
                {
                    sb.Length = 0;
                    sb.Append("update MOBILE_LPFFZX_HY_DAY set YFFSL = YFFSL where GZID = ").Append(wxRulePromBill.RuleId);
                    sb.Append(" and UNIONID = '").Append(unionId).Append("'");
                    sb.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        sb.Length = 0;
                        sb.Append("insert into MOBILE_LPFFZX_HY_DAY(UNIONID,GZID,RQ,YFFSL)");
                        sb.Append(" values('").Append(unionId).Append("'");
                        sb.Append(" ,").Append(wxRulePromBill.RuleId);
                        sb.Append(",").Append(serverTime.ToString("yyyyMMdd"));
                        sb.Append(" ,1");
                        sb.Append(")");
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        msg = wxRulePromBill.NoteOfLimitSingleMemberEveryDay;
                        return false;
                    }
                }
            }
            //=======================================
            // 奖品限制
            //=======================================
            sb.Length = 0;
            // The prize-level counter is keyed by rule id and JC = prize.Inx. Unlike the other
            // sections it runs without a "limit > 0" guard, so when LimitGiftGroupNumber is 0 the
            // bounded increment never matches an existing row.
            sb.Append("update MOBILE_LPFFZX_JC set YFFSL = YFFSL + 1 where GZID = ").Append(wxRulePromBill.RuleId);
            sb.Append(" and JC = ").Append(prize.Inx);
            sb.Append(" and YFFSL + 1 <= ").Append(prize.LimitGiftGroupNumber); 
            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            if (cmd.ExecuteNonQuery() == 0)
            {
                sb.Length = 0;
                sb.Append("update MOBILE_LPFFZX_JC set YFFSL = YFFSL where GZID = ").Append(wxRulePromBill.RuleId);
                sb.Append(" and JC = ").Append(prize.Inx);
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                if (cmd.ExecuteNonQuery() == 0)
                {
                    sb.Length = 0;
                    sb.Append("insert into MOBILE_LPFFZX_JC(GZID,JC,YFFSL)");
                    sb.Append(" values(").Append(wxRulePromBill.RuleId);
                    sb.Append(",").Append(prize.Inx);
                    sb.Append(",1");
                    sb.Append(")");
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    // The chosen prize level's row is at its limit, so the draw is refused with
                    // the sold-out message.
                    msg = "奖品已抢光，感谢您的参与！";
                    return false;
                }
            }
            // Every failure returned earlier with msg set, so when control reaches here msg is
            // still empty and the result is true.
            return msg.Length == 0;
        }

        /// <summary>
        /// 销售与发放限制检查
        /// </summary>
        private static bool checkSellGameLimit(out string msg, System.Data.Common.DbCommand cmd,DbConnection conn, string unionId, DateTime serverTime, BravaLia.Crm.AppRule.WeChatSellGamePoolRule wxRulePromBill,List<AppPrize> wonPrizeList)
        {
            // Unlike conformLimit, this method writes no counters. It reads them, compares, flags
            // gift groups and fills wonPrizeList, and the first exceeded limit returns false with
            // msg set.
            msg = string.Empty;
            unionId = unionId == null ? null : unionId.Replace("'", "''");
            StringBuilder sb = new StringBuilder();
            // One reader variable is shared by all queries. Each reader is closed before cmd gets
            // new text, so only one is open at a time.
            DbDataReader rd = null;
            //=======================================
            // 活动累计限制检查
            //=======================================
            if (wxRulePromBill.limitNumber > 0)
            {
                int wonGameNumber = 0;
                sb.Length = 0;
                // The promotion-wide total is read by bill id (JLBH) rather than by the rule id
                // that conformLimit uses.
                sb.Append("select YFFSL from WX_XFLPFFXZ where JLBH = ").Append(wxRulePromBill.billId);
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                rd = cmd.ExecuteReader();
                if (rd.Read())
                {
                    // With no counter row the count stays 0, so a bill that has never been drawn
                    // passes.
                    wonGameNumber = DbUtils.GetInt(rd, 0);
                }
                rd.Close();
                // The draw is refused once the count has reached the limit. With a limit of 3, a
                // count of 2 passes and a count of 3 fails.
                if (wxRulePromBill.limitNumber <= wonGameNumber)
                {
                    // A rule-specific note is used when one is set; otherwise the built-in message
                    // is used.
                    msg = string.IsNullOrEmpty(wxRulePromBill.limitNote) ? "超过活动期内抽奖限制次数" : wxRulePromBill.limitNote;
                    return false;
                }
            }
            //=======================================
            // 每天活动限制检查
            //=======================================
            if (wxRulePromBill.limitNumberDay > 0)
            {
                int wonGameNumber = 0;
                sb.Length = 0;
                sb.Append("select YFFSL from WX_XFLPFFXZ_DAY where JLBH = ").Append(wxRulePromBill.billId);
                // The daily count is keyed by bill id and the serverTime date as an 8-digit
                // number; a missing row counts as 0.
                sb.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                rd = cmd.ExecuteReader();
                if (rd.Read())
                {
                    wonGameNumber = DbUtils.GetInt(rd, 0);
                }
                rd.Close();
                if (wxRulePromBill.limitNumberDay <= wonGameNumber)
                {
                    msg = string.IsNullOrEmpty(wxRulePromBill.limitNoteDay) ? "超过活动单日抽奖限制次数" : wxRulePromBill.limitNoteDay;
                    return false;
                }
            }
            //=======================================
            // 每个用户累计参与检查
            //=======================================
            if (wxRulePromBill.limitNumberHy > 0)
            {
                int wonGameNumber = 0;
                sb.Length = 0;
                // The per-member total uses the quote-doubled union id within the bill.
                sb.Append("select YFFSL from WX_XFLPFFXZ_HY where JLBH= ").Append(wxRulePromBill.billId);
                sb.Append(" and UNIONID = '").Append(unionId).Append("'");
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                rd = cmd.ExecuteReader();
                if (rd.Read())
                {
                    wonGameNumber = DbUtils.GetInt(rd, 0);
                }
                rd.Close();
                if (wxRulePromBill.limitNumberHy <= wonGameNumber)
                {
                    msg = string.IsNullOrEmpty(wxRulePromBill.limitNoteHy) ? "超过单个会员活动期内抽奖限制次数" : wxRulePromBill.limitNoteHy;
                    return false;
                }
            }
            //=======================================
            // 每个用户每天参与检查
            //=======================================
            if (wxRulePromBill.limitNumberHyDay > 0)
            {
                int wonGameNumber = 0;
                sb.Length = 0;
                // The per-member daily count needs bill id, union id and date all to match.
                sb.Append("select YFFSL from WX_XFLPFFXZ_HY_DAY where JLBH = ").Append(wxRulePromBill.billId);
                sb.Append(" and UNIONID = '").Append(unionId).Append("'");
                sb.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                rd = cmd.ExecuteReader();
                if (rd.Read())
                {
                    wonGameNumber = DbUtils.GetInt(rd,0);
                }
                rd.Close();
                if (wxRulePromBill.limitNumberHyDay <= wonGameNumber)
                {
                    msg = string.IsNullOrEmpty(wxRulePromBill.limitNoteHyDay) ? "超过单个会员单日抽奖限制次数" : wxRulePromBill.limitNoteHyDay;
                    return false;
                }
            }

                //=======================================
                // 奖品组活动累计限制检查
                //=======================================
                sb.Length = 0;
                // One row per prize level (JC) with its total count is read for the bill, and each
                // row becomes an AppPrize in the caller's list.
                sb.Append("select JC,YFFSL from WX_XFLPFFXZ_JC where JLBH = ").Append(wxRulePromBill.billId);
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                rd = cmd.ExecuteReader();
                while (rd.Read())
                {
                    AppPrize appPrize = new AppPrize();
                    // The object is added before its fields are set, which works because the list
                    // holds the same instance that is filled next.
                    wonPrizeList.Add(appPrize);
                    appPrize.Inx = DbUtils.GetInt(rd, 0);
                    appPrize.WonNum = DbUtils.GetInt(rd, 1);
                }
                rd.Close();
                // A group with no matching row in wonPrizeList keeps whatever isOverLimitNumber
                // value it already had, because the loop assigns the flag only on a match. The
                // caller's list is not cleared before this first fill, so entries already in it
                // are matched as well.
                foreach (BravaLia.Crm.AppRule.WeChatSellGameGiftGroup giftGroup in wxRulePromBill.giftGroups)
                {
                    // A group with no positive total limit is treated as always over it and can
                    // never be offered.
                    if (giftGroup.giftGroupNumber <= 0)
                    {
                        giftGroup.isOverLimitNumber = true;
                        continue;
                    }
                    for (int i = 0; i < wonPrizeList.Count; i++)
                    {
                        if (wonPrizeList[i].Inx == giftGroup.prizeLevel)
                        {
                            // A group stays available while its count is below its limit. With a
                            // limit of 10, a count of 9 is available and a count of 10 is over.
                            if (wonPrizeList[i].WonNum < giftGroup.giftGroupNumber)
                            {
                                giftGroup.isOverLimitNumber = false;
                            }
                            else
                            {
                                giftGroup.isOverLimitNumber = true;
                            }
                            break;
                        }
                    }
                }
                //如果都超限制
                if (!wxRulePromBill.giftGroups.Any(o => !o.isOverLimitNumber))
                {
                    // This is reached when no gift group is under its total limit, so every prize
                    // level is treated as sold out.
                    msg = "奖品已抢光，感谢您的参与！";
                    return false;
                }
                //=======================================
                // 奖品组每天活动累计限制检查
                //=======================================
                wonPrizeList.Clear();
                sb.Length = 0;
                sb.Append("select JC,YFFSL from WX_XFLPFFXZ_JC_DAY where JLBH = ").Append(wxRulePromBill.billId);
                sb.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                rd = cmd.ExecuteReader();
                while (rd.Read())
                {
                    AppPrize appPrize = new AppPrize();
                    wonPrizeList.Add(appPrize);
                    appPrize.Inx = DbUtils.GetInt(rd, 0);
                    appPrize.WonNum = DbUtils.GetInt(rd, 1);
                }
                rd.Close();
                foreach (BravaLia.Crm.AppRule.WeChatSellGameGiftGroup giftGroup in wxRulePromBill.giftGroups)
                {
                    // The daily flags follow the same rules as the total flags: a non-positive
                    // daily limit marks the group over, and an unmatched group keeps its previous
                    // flag.
                    if (giftGroup.limitNumberDay <= 0)
                    {
                        giftGroup.isOverLimitNumberDay= true;
                        continue;
                    }
                    for (int i = 0; i < wonPrizeList.Count; i++)
                    {
                        if (wonPrizeList[i].Inx == giftGroup.prizeLevel)
                        {
                            if (wonPrizeList[i].WonNum < giftGroup.limitNumberDay)
                            {
                                giftGroup.isOverLimitNumberDay = false;
                            }
                            else
                            {
                                giftGroup.isOverLimitNumberDay = true;
                            }
                            break;
                        }
                    }
                }

                //当日奖品是否都超限制
                if (!wxRulePromBill.giftGroups.Any(o => !o.isOverLimitNumberDay))
                {
                    // Every group has reached its daily limit.
                    msg = "当日奖品已抢光，感谢您的参与！";
                    return false;
                }
                else if (!wxRulePromBill.giftGroups.Any(o => !o.isOverLimitNumber && !o.isOverLimitNumberDay))
                {
                    // Some groups have daily room and some have total room, but no single group
                    // has both. For example, if group A is full in total but not today and group B
                    // is full today but not in total, the draw is refused here.
                    msg = "当日奖品已抢光，感谢您的参与！";
                    return false;
                }
            // Every failure returned earlier, so msg is empty here and true is returned.
            return msg.Length == 0;
        }
    }
}
