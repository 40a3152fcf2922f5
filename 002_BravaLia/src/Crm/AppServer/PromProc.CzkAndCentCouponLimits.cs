/*
 * Keeps usage counters in two families of database tables, each split into an overall row, a
 * per-day row, a per-member row and a per-member-per-day row for a rule bill, and tests requested
 * quantities against the limits configured for those rows. One method adds one to the
 * WX_CZZHGM_LIMIT counters on each call and creates a row when none matches yet. A read-only
 * method compares stored YFFSL counts in the WX_JFYHQDHZX tables with the limits, and a companion
 * method adds the requested quantity under the same keys only while each limit still has room.
 * Every method builds its SQL in a StringBuilder, reuses the caller's DbCommand for each statement
 * and logs the statement before running it. The last method looks up one qualifying rebate rule
 * row for a bill on the server date and reports failure when none matches.
 */
using System;
using System.Linq;
using System.Text;
using BravaLia.Pub;
using System.Data;
using BravaLia.Crm.AppRule;
using System.Data.Common;

namespace BravaLia.Crm.AppServer
{
    public partial class PromProc
    {
        /// <summary>
        /// 微信充值账户搞每日每人都知会 执行累计统计次数信息
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="cmd"></param>
        /// <param name="rules"></param>
        /// <param name="vipId"></param>
        /// <param name="billId"></param>
        /// <param name="serverTime"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        /// <returns></returns>
        public static bool WeChatComitCZKLimit(out string msg, DbCommand cmd, WeChatCashCardRuleItem rules, int vipId, int billId, DateTime serverTime, AppHtml5Interface AppHtml5InterfaceData)
        {
            // msg is never reassigned in this method, so a run that ends without an exception
            // always returns true; the bool carries no limit decision.
            msg = string.Empty;
            // One builder serves all eight statements of the method, and each statement resets
            // Length to 0 before appending its text.
            StringBuilder tSbSqlCmd = new StringBuilder();
            // Parameters are cleared before every statement because the per-user statements below
            // attach a UNIONID parameter, and a leftover one would travel with the next command
            // text.
            cmd.Parameters.Clear();
            tSbSqlCmd.Length = 0;
            // First counter has one row per rule bill (GZID) and rule index (GZINX), and PAYSL and
            // TOTAL both rise by 1 on every call; the ids are written into the SQL text as plain
            // numbers.
            tSbSqlCmd.Append(" update WX_CZZHGM_LIMIT set PAYSL=PAYSL+1 ,TOTAL=TOTAL+1");
            tSbSqlCmd.Append(" where GZID=").Append(billId);
            tSbSqlCmd.Append(" AND GZINX=").Append(rules.Inx);
            cmd.CommandText = tSbSqlCmd.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                    cmd.CommandText + "\r\n");
            // Zero affected rows means no row exists yet for this bill and index, so a row is
            // inserted with both counts at 1, which is the state one increment from zero would
            // have produced.
            if (cmd.ExecuteNonQuery() == 0)
            {//更新表信息为成功记录 不会出现并发问题的
                // JLBH for the new row is one value taken from the sequence SeqGenerator keeps for
                // this table on CRMDB.
                int newId = SeqGenerator.GetSeq("CRMDB", "WX_CZZHGM_LIMIT",
                  1);
                cmd.Parameters.Clear();
                tSbSqlCmd.Length = 0;
                // The column order JLBH, GZINX, GZID, PAYSL, TOTAL must match the order of the
                // values appended below.
                tSbSqlCmd.Append(" insert into WX_CZZHGM_LIMIT(JLBH,GZINX,GZID,PAYSL,TOTAL) ");
                tSbSqlCmd.Append(" values(").Append(newId); 
                tSbSqlCmd.Append(",").Append(rules.Inx);
                tSbSqlCmd.Append(",").Append(billId);
                tSbSqlCmd.Append(",").Append(1);
                tSbSqlCmd.Append(",").Append(1).Append(")");
                cmd.CommandText = tSbSqlCmd.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                    cmd.CommandText + "\r\n");
                cmd.ExecuteNonQuery();
            }
            //统计日的总情况
            cmd.Parameters.Clear();
            tSbSqlCmd.Length = 0;
            // Per-day counter with the same two counts, also keyed by RQ, so each server date gets
            // its own row, and the first call on a new day starts it again at 1 through the insert
            // below.
            tSbSqlCmd.Append(" update WX_CZZHGM_LIMIT_DAY set PAYSL=PAYSL+1 ,TOTAL=TOTAL+1");
            tSbSqlCmd.Append(" where GZID=").Append(billId);
            tSbSqlCmd.Append(" AND GZINX=").Append(rules.Inx);
            // RQ is serverTime formatted as yyyyMMdd and appended unquoted as an eight-digit
            // number; serverTime, not the local clock, picks the day row, and DateTime.Now appears
            // only in the log timestamp.
            tSbSqlCmd.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
            cmd.CommandText = tSbSqlCmd.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                    cmd.CommandText + "\r\n");
            if (cmd.ExecuteNonQuery() == 0)
            {//更新表信息为成功记录 不会出现并发问题的
                int newId = SeqGenerator.GetSeq("CRMDB", "WX_CZZHGM_LIMIT_DAY",
                  1);
                cmd.Parameters.Clear();
                tSbSqlCmd.Length = 0;
                tSbSqlCmd.Append(" insert into WX_CZZHGM_LIMIT_DAY(JLBH,GZINX,GZID,PAYSL,TOTAL,RQ) ");
                tSbSqlCmd.Append(" values(").Append(newId);
                tSbSqlCmd.Append(",").Append(rules.Inx);
                tSbSqlCmd.Append(",").Append(billId);
                tSbSqlCmd.Append(",").Append(1);
                tSbSqlCmd.Append(",").Append(1);
                tSbSqlCmd.Append(",").Append(serverTime.ToString("yyyyMMdd")).Append(")");
                cmd.CommandText = tSbSqlCmd.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                    cmd.CommandText + "\r\n");
                cmd.ExecuteNonQuery();
            }
            //统计用户的总情况
            cmd.Parameters.Clear();
            tSbSqlCmd.Length = 0;
            // Per-user counter keyed by unionid rather than vipId; the union id goes in as a
            // command parameter instead of being pasted into the text.
            tSbSqlCmd.Append(" update WX_CZZHGM_LIMIT_HY set PAYSL=PAYSL+1 ,TOTAL=TOTAL+1");
            tSbSqlCmd.Append(" where GZID=").Append(billId);
            tSbSqlCmd.Append(" AND GZINX=").Append(rules.Inx);
            // SpellSqlParameter receives the connection, the condition prefix and the name UNIONID
            // to write the unionid condition, and AddUnionIdParameter then supplies the value
            // under that same name, so the two names must stay equal.
            DbUtils.SpellSqlParameter(cmd.Connection, tSbSqlCmd, " and unionid=", "UNIONID", "");
            cmd.CommandText = tSbSqlCmd.ToString();
            // The parameter is attached after CommandText is set, which works because only
            // ExecuteNonQuery needs both in place.
            AddUnionIdParameter(cmd, AppHtml5InterfaceData.unionid);
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                    cmd.CommandText + "\r\n");
            if (cmd.ExecuteNonQuery() == 0)
            {//更新表信息为成功记录 不会出现并发问题的
                int newId = SeqGenerator.GetSeq("CRMDB", "WX_CZZHGM_LIMIT_HY",
                  1);
                cmd.Parameters.Clear();
                tSbSqlCmd.Length = 0;
                // vipId is written only when the per-user row is created, and later updates match
                // on unionid alone, so a row keeps the vipId it was first created with.
                tSbSqlCmd.Append(" insert into WX_CZZHGM_LIMIT_HY(JLBH,GZINX,GZID,PAYSL,TOTAL,UNIONID,VIPID) ");
                tSbSqlCmd.Append(" values(").Append(newId);
                tSbSqlCmd.Append(",").Append(rules.Inx);
                tSbSqlCmd.Append(",").Append(billId);
                tSbSqlCmd.Append(",").Append(1);
                tSbSqlCmd.Append(",").Append(1);
                // The UNIONID placeholder sits between TOTAL and VIPID to line up with the column
                // list above.
                DbUtils.SpellSqlParameter(cmd.Connection, tSbSqlCmd, ",", "UNIONID", "");
                tSbSqlCmd.Append(",").Append(vipId).Append(")");
                cmd.CommandText = tSbSqlCmd.ToString();
                AddUnionIdParameter(cmd, AppHtml5InterfaceData.unionid);
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                    cmd.CommandText + "\r\n");
                cmd.ExecuteNonQuery();
            }
            //统计用户的 每日的次数 
            cmd.Parameters.Clear();
            tSbSqlCmd.Length = 0;
            // Per-user per-day counter combines the RQ key of the daily counter with the unionid
            // key of the per-user counter.
            tSbSqlCmd.Append(" update WX_CZZHGM_LIMIT_HY_DAY set PAYSL=PAYSL+1 ,TOTAL=TOTAL+1");
            tSbSqlCmd.Append(" where GZID=").Append(billId);
            tSbSqlCmd.Append(" AND GZINX=").Append(rules.Inx);
            tSbSqlCmd.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
            DbUtils.SpellSqlParameter(cmd.Connection, tSbSqlCmd, " and unionid=", "UNIONID", "");
            cmd.CommandText = tSbSqlCmd.ToString();
            AddUnionIdParameter(cmd, AppHtml5InterfaceData.unionid);
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                    cmd.CommandText + "\r\n");
            if (cmd.ExecuteNonQuery() == 0)
            {//更新表信息为成功记录 不会出现并发问题的
                int newId = SeqGenerator.GetSeq("CRMDB", "WX_CZZHGM_LIMIT_HY_DAY",
                  1);
                cmd.Parameters.Clear();
                tSbSqlCmd.Length = 0;
                tSbSqlCmd.Append(" insert into WX_CZZHGM_LIMIT_HY_DAY(JLBH,GZINX,GZID,PAYSL,TOTAL,RQ,UNIONID,VIPID) ");
                tSbSqlCmd.Append(" values(").Append(newId);
                tSbSqlCmd.Append(",").Append(rules.Inx);
                tSbSqlCmd.Append(",").Append(billId);
                tSbSqlCmd.Append(",").Append(1);
                tSbSqlCmd.Append(",").Append(1);
                tSbSqlCmd.Append(",").Append(serverTime.ToString("yyyyMMdd"));
                DbUtils.SpellSqlParameter(cmd.Connection, tSbSqlCmd, ",", "UNIONID", "");
                tSbSqlCmd.Append(",").Append(vipId).Append(")");
                cmd.CommandText = tSbSqlCmd.ToString();
                AddUnionIdParameter(cmd, AppHtml5InterfaceData.unionid);
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                    cmd.CommandText + "\r\n");
                cmd.ExecuteNonQuery();
            }
            return msg.Length == 0;
        }

        /// <summary>
        /// Builds a string parameter named UNIONID on cmd; a null union id is sent as an empty
        /// string, so null and empty ids land on the same counter rows.
        /// </summary>
        private static void AddUnionIdParameter(DbCommand cmd, string unionId)
        {
            DbParameter param = cmd.CreateParameter();
            param.ParameterName = "UNIONID";
            param.DbType = DbType.String;
            param.Value = unionId ?? string.Empty;
            cmd.Parameters.Add(param);
        }

        //检查订单闪惠券购买限制，不更新
        public static bool WeChatCheckCentBuyCouponLimit(out string msg, DbCommand cmd, int vipId, int vipType, int billId,
            int salleNumber, DateTime serverTime, WeChatQuotaCentBuyCouponItem wxRulePromBill)
        {
            // Runs up to four read-only checks in a fixed order, stops at the first limit that
            // would be exceeded and returns false with that limit's note in msg; a limit of zero
            // or less skips its check.
            msg = string.Empty;
            StringBuilder sbSql = new StringBuilder();
            DbDataReader sqlReader = null;
            // Overall limit for the promotion: YFFSL in WX_JFYHQDHZX keyed by coupon type QLX,
            // coupon id QID and rule bill JLBH.
            if (wxRulePromBill.LimitNumberOfOnePromotion > 0)//判断现在这次促销限制
            {
                int yfffsl = 0;
                sbSql.Length = 0;
                sbSql.Append("select YFFSL from WX_JFYHQDHZX where QLX=").Append(wxRulePromBill.couponType);
                sbSql.Append(" and QID=").Append(wxRulePromBill.couponId);
                sbSql.Append(" and JLBH=").Append(billId);
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                     cmd.CommandText + "\r\n");
                sqlReader = cmd.ExecuteReader();
                // When no row exists nothing has been counted yet, so yfffsl stays 0 and only
                // salleNumber is tested against the limit.
                if (sqlReader.Read())
                {
                    yfffsl = DbUtils.GetInt(sqlReader, 0);
                }
                // The reader is closed before cmd runs its next statement, since the same command
                // and connection serve every query in this method.
                sqlReader.Close();
                // Fails when the count has already reached the limit or when adding the request
                // would pass it. Example: limit 5 and YFFSL 3 allow salleNumber 2 (total 5), but
                // reject salleNumber 3 (total 6). With salleNumber 0 and YFFSL equal to the limit,
                // the first test still rejects.
                if (wxRulePromBill.LimitNumberOfOnePromotion <= yfffsl || wxRulePromBill.LimitNumberOfOnePromotion < yfffsl+salleNumber)
                {
                    msg = wxRulePromBill.LimitOnePromotionNote;
                    return false;
                }
            }
            //判断每日的可领取闪惠券信息
            if (wxRulePromBill.LimitNumberOfOnePromotionEveryDay > 0)//判断现在这次促销限制
            {
                int yfffsl = 0;
                sbSql.Length = 0;
                sbSql.Append("select YFFSL from WX_JFYHQDHZX_DAY where QLX=").Append(wxRulePromBill.couponType);
                sbSql.Append(" and QID=").Append(wxRulePromBill.couponId);
                sbSql.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                sbSql.Append(" and JLBH=").Append(billId);
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                     cmd.CommandText + "\r\n");
                sqlReader = cmd.ExecuteReader();
                if (sqlReader.Read())
                {
                    yfffsl = DbUtils.GetInt(sqlReader, 0);
                }
                sqlReader.Close();
                // Same two-part test as the overall limit, so for salleNumber of at least 1 it
                // passes exactly when YFFSL plus salleNumber is at most the daily limit.
                if (wxRulePromBill.LimitNumberOfOnePromotionEveryDay <= yfffsl || wxRulePromBill.LimitNumberOfOnePromotionEveryDay < yfffsl + salleNumber)
                {
                    msg = wxRulePromBill.LimitOnePromotionEveryDayEveryDayNote;
                    return false;
                }
            }
            //判断当前会员的用户次数限制
            if (wxRulePromBill.LimitNumberOfSingleMember > 0)//判断现在这次促销限制
            {
                int yfffsl = 0;
                sbSql.Length = 0;
                sbSql.Append("select YFFSL from WX_JFYHQDHZX_HY where QLX=").Append(wxRulePromBill.couponType);
                sbSql.Append(" and QID=").Append(wxRulePromBill.couponId);
                sbSql.Append(" and HYID = ").Append(vipId);
                sbSql.Append(" and JLBH=").Append(billId);
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                     cmd.CommandText + "\r\n");
                sqlReader = cmd.ExecuteReader();
                if (sqlReader.Read())
                {
                    yfffsl = DbUtils.GetInt(sqlReader, 0);
                }
                sqlReader.Close();
                if (wxRulePromBill.LimitNumberOfSingleMember <= yfffsl || wxRulePromBill.LimitNumberOfSingleMember < yfffsl+salleNumber)
                {
                    msg = wxRulePromBill.LimitSingleMemberNote;
                    return false;
                }
            }
            //判断每日的可领取闪惠券信息
            if (wxRulePromBill.LimitNumberOfSingleMemberEveryDay > 0)//判断现在这次促销限制
            {
                int yfffsl = 0;
                sbSql.Length = 0;
                sbSql.Append("select YFFSL from WX_JFYHQDHZX_HY_DAY where QLX=").Append(wxRulePromBill.couponType);
                sbSql.Append(" and QID=").Append(wxRulePromBill.couponId);
                sbSql.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                sbSql.Append(" and HYID=").Append(vipId);
                sbSql.Append(" and JLBH=").Append(billId);
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                     cmd.CommandText + "\r\n");
                sqlReader = cmd.ExecuteReader();
                if (sqlReader.Read())
                {
                    yfffsl = DbUtils.GetInt(sqlReader, 0);
                }
                sqlReader.Close();
                if (wxRulePromBill.LimitNumberOfSingleMemberEveryDay <= yfffsl || wxRulePromBill.LimitNumberOfSingleMemberEveryDay < yfffsl+salleNumber)
                {
                    msg = wxRulePromBill.LimitSingleMemberEveryDayNote;
                    return false;
                }
            }
            // Reached only when every enabled check passed; msg is still empty here, so the result
            // is true.
            return msg.Length == 0;
        }
        /// <summary>
        /// 是否符合闪惠券的使用限制，错误也不要更新已经使用的次数信息
        /// </summary>
        /// <returns></returns>
        public static bool WeChatConformCentBuyCouponLimit(out string msg, DbCommand cmd, DateTime serverTime,
              WeChatQuotaCentBuyCouponItem wxRulePromBill, int vipId,
            int vipType, int billId, int salleNumber)
        {
            // Applies the same four limits as the read-only check, in the same order, but records
            // the quantity as it goes: each enabled limit adds salleNumber to its counter row only
            // if the new total stays within that limit.
            msg = string.Empty;
            StringBuilder sbSql = new StringBuilder();
            if (wxRulePromBill.LimitNumberOfOnePromotion > 0)//判断现在这次促销限制
            {
                // A request larger than the whole limit can never fit, so it is rejected before
                // any SQL for this limit, which also keeps the first-use insert below from
                // starting a row above the limit.
                if (salleNumber > wxRulePromBill.LimitNumberOfOnePromotion)//这里要拼多个人的领取情况，严重提醒闪惠卷的提示
                {
                    msg = wxRulePromBill.LimitOnePromotionNote;
                    return false;
                }
                sbSql.Length = 0;
                //累计现在这次使用情况
                sbSql.Append("update WX_JFYHQDHZX set YFFSL = YFFSL + ").Append(salleNumber).Append(" where  QLX=").Append(wxRulePromBill.couponType);
                sbSql.Append(" and YFFSL + ").Append(salleNumber).Append(" <= ").Append(wxRulePromBill.LimitNumberOfOnePromotion);
                sbSql.Append(" and QID=").Append(wxRulePromBill.couponId);
                sbSql.Append(" and JLBH=").Append(billId);
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                     cmd.CommandText + "\r\n");
                // Zero rows here means either that no row exists yet or that the row exists but
                // the new total would pass the limit; the next statement tells the two apart.
                if (cmd.ExecuteNonQuery() == 0)//没有更新标志
                {
                    //上面的更新没有进行 尝试检测是否正常，或者第一次更新
                    sbSql.Length = 0;
                    // This update leaves YFFSL unchanged and drops the limit test, so it only
                    // probes for the row: a nonzero count is taken to mean the row exists and the
                    // limit blocked the increment.
                    sbSql.Append("update WX_JFYHQDHZX set YFFSL = YFFSL where  QLX=").Append(wxRulePromBill.couponType);
                    sbSql.Append(" and QID=").Append(wxRulePromBill.couponId);
                    sbSql.Append(" and JLBH=").Append(billId);
                    cmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                         cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)//第一次更新 没有记录
                    {
                        //新建一个记录
                        sbSql.Length = 0;
                        // First use creates the row with YFFSL equal to salleNumber, which the
                        // comparison at the top of this block has already kept at or below the
                        // limit.
                        sbSql.Append("insert into WX_JFYHQDHZX(JLBH,QID,QLX,YFFSL)");
                        sbSql.Append(" values(").Append(billId);
                        sbSql.Append(" ,").Append(wxRulePromBill.couponId);
                        sbSql.Append(" ,").Append(wxRulePromBill.couponType);
                        sbSql.Append(" ,").Append(salleNumber);
                        sbSql.Append(")");
                        cmd.CommandText = sbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                             cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    else//不是第一次更新 所以说更新失败 
                    {
                        msg = wxRulePromBill.LimitOnePromotionNote;
                        return false;
                    }
                }
            }
            //判断每日的可领取闪惠券信息
            if (wxRulePromBill.LimitNumberOfOnePromotionEveryDay > 0)//判断现在这次促销限制
            {
                // Daily promotion counter, also keyed by RQ, so the first request on a new server
                // date goes down the insert path and starts a fresh row.
                if (salleNumber > wxRulePromBill.LimitNumberOfOnePromotionEveryDay)//这里要拼多个人的领取情况，严重提醒闪惠卷的提示
                {
                    msg = wxRulePromBill.LimitOnePromotionEveryDayEveryDayNote;
                    return false;
                }
                sbSql.Length = 0;
                //累计现在这次使用情况
                sbSql.Append("update WX_JFYHQDHZX_DAY set YFFSL = YFFSL + ").Append(salleNumber).Append(" where QLX=").Append(wxRulePromBill.couponType);
                // The same in-statement limit test as the overall counter, applied against the
                // daily limit and only to the row for this date.
                sbSql.Append(" and YFFSL + ").Append(salleNumber).Append(" <= ").Append(wxRulePromBill.LimitNumberOfOnePromotionEveryDay);
                sbSql.Append(" and QID=").Append(wxRulePromBill.couponId);
                sbSql.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                sbSql.Append(" and JLBH=").Append(billId);
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                     cmd.CommandText + "\r\n");
                if (cmd.ExecuteNonQuery() == 0)//没有更新标志
                {
                    //上面的更新没有进行 尝试检测是否正常，或者第一次更新
                    sbSql.Length = 0;
                    sbSql.Append("update WX_JFYHQDHZX_DAY set YFFSL = YFFSL where QLX=").Append(wxRulePromBill.couponType);
                    sbSql.Append(" and QID=").Append(wxRulePromBill.couponId);
                    sbSql.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                    sbSql.Append(" and JLBH=").Append(billId);
                    cmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                         cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)//第一次更新 没有记录
                    {
                        //新建一个记录
                        sbSql.Length = 0;
                        sbSql.Append("insert into WX_JFYHQDHZX_DAY(JLBH,RQ,QID,QLX,YFFSL)");
                        sbSql.Append(" values(").Append(billId);
                        // The insert lists RQ second while the update keys name it later, so the
                        // column list and the appended values must stay aligned with each other.
                        sbSql.Append(",").Append(serverTime.ToString("yyyyMMdd"));
                        sbSql.Append(" ,").Append(wxRulePromBill.couponId);
                        sbSql.Append(" ,").Append(wxRulePromBill.couponType);
                        sbSql.Append(" ,").Append(salleNumber);
                        sbSql.Append(")");
                        cmd.CommandText = sbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                             cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    else//不是第一次更新 所以说更新失败 
                    {
                        // When this or a later block returns false, the statements of the earlier
                        // blocks of this call have already been executed on cmd.
                        msg = wxRulePromBill.LimitOnePromotionEveryDayEveryDayNote;
                        return false;
                    }
                }
            }
            //判断当前会员的用户次数限制
            if (wxRulePromBill.LimitNumberOfSingleMember > 0)//判断现在这次促销限制
            {
                // Per-member counter keyed by HYID, which is vipId, with the same reject,
                // increment, probe and insert steps as the two blocks above.
                if (salleNumber > wxRulePromBill.LimitNumberOfSingleMember)//这里要拼多个人的领取情况，严重提醒闪惠卷的提示
                {
                    msg = wxRulePromBill.LimitSingleMemberNote;
                    return false;
                }
                sbSql.Length = 0;
                 //累计现在这次使用情况
                sbSql.Append("update WX_JFYHQDHZX_HY set YFFSL = YFFSL + ").Append(salleNumber).Append(" where QLX=").Append(wxRulePromBill.couponType);
                sbSql.Append(" and YFFSL + ").Append(salleNumber).Append(" <= ").Append(wxRulePromBill.LimitNumberOfSingleMember);
                sbSql.Append(" and QID=").Append(wxRulePromBill.couponId);
                sbSql.Append(" and HYID = ").Append(vipId);
                sbSql.Append(" and JLBH=").Append(billId);
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                     cmd.CommandText + "\r\n");
                if (cmd.ExecuteNonQuery() == 0)//没有更新标志
                {
                    //上面的更新没有进行 尝试检测是否正常，或者第一次更新
                    sbSql.Length = 0;
                     sbSql.Append("update WX_JFYHQDHZX_HY set YFFSL = YFFSL where QLX=").Append(wxRulePromBill.couponType);
                    sbSql.Append(" and QID=").Append(wxRulePromBill.couponId);
                    sbSql.Append(" and HYID = ").Append(vipId);
                    sbSql.Append(" and JLBH=").Append(billId);
                    cmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                         cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)//第一次更新 没有记录
                    {
                        //新建一个记录
                        sbSql.Length = 0;
                        // The column list JLBH, HYID, QID, QLX, YFFSL matches the order in which
                        // the values are appended below.
                        sbSql.Append("insert into WX_JFYHQDHZX_HY(JLBH,HYID,QID,QLX,YFFSL)");
                        sbSql.Append(" values(").Append(billId);
                        sbSql.Append(" ,").Append(vipId);
                        sbSql.Append(" ,").Append(wxRulePromBill.couponId);
                        sbSql.Append(" ,").Append(wxRulePromBill.couponType);
                        sbSql.Append(" ,").Append(salleNumber);
                        sbSql.Append(")");
                        cmd.CommandText = sbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                             cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    else//不是第一次更新 所以说更新失败 
                    {
                        msg = wxRulePromBill.LimitSingleMemberNote;
                        return false;
                    }
                }
            }
            //判断每日的可领取闪惠券信息
            if (wxRulePromBill.LimitNumberOfSingleMemberEveryDay > 0)//判断现在这次促销限制
            {
                // Per-member daily counter, the last and narrowest key: QLX, QID, HYID, RQ and
                // JLBH.
                if (salleNumber > wxRulePromBill.LimitNumberOfSingleMemberEveryDay)//这里要拼多个人的领取情况，严重提醒闪惠卷的提示
                {
                    msg = wxRulePromBill.LimitSingleMemberEveryDayNote;
                    return false;
                }
                sbSql.Length = 0;
                //累计现在这次使用情况
                sbSql.Append("update WX_JFYHQDHZX_HY_DAY set YFFSL = YFFSL + ").Append(salleNumber).Append(" where QLX=").Append(wxRulePromBill.couponType);
                sbSql.Append(" and YFFSL + ").Append(salleNumber).Append(" <= ").Append(wxRulePromBill.LimitNumberOfSingleMemberEveryDay);
                sbSql.Append(" and QID=").Append(wxRulePromBill.couponId);
                sbSql.Append(" and HYID = ").Append(vipId);
                sbSql.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                sbSql.Append(" and JLBH=").Append(billId);
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                     cmd.CommandText + "\r\n");
                if (cmd.ExecuteNonQuery() == 0)//没有更新标志
                {
                    //上面的更新没有进行 尝试检测是否正常，或者第一次更新
                    sbSql.Length = 0;
                     sbSql.Append("update WX_JFYHQDHZX_HY_DAY set YFFSL = YFFSL where QLX=").Append(wxRulePromBill.couponType);
                    sbSql.Append(" and QID=").Append(wxRulePromBill.couponId);
                    sbSql.Append(" and HYID = ").Append(vipId);
                    sbSql.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                    sbSql.Append(" and JLBH=").Append(billId);
                    cmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                         cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)//第一次更新 没有记录
                    {
                        //新建一个记录
                        sbSql.Length = 0;
                        sbSql.Append("insert into WX_JFYHQDHZX_HY_DAY(JLBH,HYID,RQ,QID,QLX,YFFSL)");
                        sbSql.Append(" values(").Append(billId);
                        sbSql.Append(" ,").Append(vipId);
                        sbSql.Append(",").Append(serverTime.ToString("yyyyMMdd"));
                        sbSql.Append(" ,").Append(wxRulePromBill.couponId);
                        sbSql.Append(" ,").Append(wxRulePromBill.couponType);
                        sbSql.Append(" ,").Append(salleNumber);
                        sbSql.Append(")");
                        cmd.CommandText = sbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                             cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    else//不是第一次更新 所以说更新失败 
                    {
                        msg = wxRulePromBill.LimitSingleMemberEveryDayNote;
                        return false;
                    }
                }
            }
            // Reached when every enabled limit either took the increment or created its row; msg
            // is still empty, so the result is true.
            return msg.Length == 0;

        }

        public static bool conformLimitYHQJifen(out string msg, DbCommand cmd, DateTime serverTime, double point,
               int billId, int publicId, string unionId,
            string m_authId)
        {
            var SqlConnect = DbConnManager.GetDbConnection("CRMDB");
            msg = string.Empty;
            // Stays null unless the query below returns a row, and that null is the method's only
            // failure signal.
            WeChatGiftCouponRule weChatGiftCouponRule = null;
            //处理金额返利流程
            StringBuilder sbSql = new StringBuilder();
            DbDataReader sqlReader = null;
            double iJifenEn = 0;
            string strJFFLLX = "";
            double iJifenCost = 0;
            int iJFYHQFSEN = 0;
            string strSHDMEn = "";
            // Clears any parameters left on the shared cmd, such as a UNIONID from earlier
            // statements, before SJ is added.
            cmd.Parameters.Clear();
            sbSql.Length = 0;
            // The column order of this select fixes the reader indices 0 to 17 used below, so
            // adding or moving a column means renumbering those reads.
            sbSql.Append(" select A.JLBH,A.CLFS,A.BJ_KCDYJF,A.HYKTYPE,A.YHQFS,A.YHQID,A.SYJSRQ,A.SYDAY,B.YHQMC,A.GXSHDM,A.JSFS,A.JSFZ,A.DHBL,A.FLFWFS,A.XZCS_HY_JF,A.XZCS_HY_TS,A.XZCS_JF,A.XZCS_TS");
            sbSql.Append("  from  WX_JFFLGZ A,YHQDEF B");
            // Only rules joined to their coupon definition in YHQDEF, with STATUS 2 and this bill
            // number, qualify.
            sbSql.Append(" where A.YHQID = B.YHQID and  A.STATUS=2 and A.JLBH=").Append(billId);
            // SJ becomes a date parameter that must lie between the rule's KSRQ and JSRQ columns,
            // ends included, as BETWEEN defines.
            DbUtils.SpellSqlParameter(cmd.Connection, sbSql, " and ", "SJ", "");
            sbSql.Append(" between A.KSRQ and A.JSRQ ");
            cmd.CommandText = sbSql.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                 cmd.CommandText + "\r\n");
            // serverTime.Date drops the time of day, so the range is tested against midnight at
            // the start of the server date.
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "SJ", serverTime.Date);
            sqlReader = cmd.ExecuteReader();
            // Only the first returned row is read, and any further matches are ignored.
            if (sqlReader.Read())
            {
                weChatGiftCouponRule = new WeChatGiftCouponRule();
                weChatGiftCouponRule.billId = DbUtils.GetInt(sqlReader, 0);
                weChatGiftCouponRule.iCLFS = DbUtils.GetInt(sqlReader, 1);
                weChatGiftCouponRule.iKCSYJF = DbUtils.GetInt(sqlReader, 2);
                weChatGiftCouponRule.vipType = DbUtils.GetInt(sqlReader, 3);
                weChatGiftCouponRule.iYHQFS = DbUtils.GetInt(sqlReader, 4);
                weChatGiftCouponRule.CouponId = DbUtils.GetInt(sqlReader, 5);
                weChatGiftCouponRule.CouponVaildDate = DbUtils.GetDateTime(sqlReader, 6);
                weChatGiftCouponRule.iYHQDAY = DbUtils.GetInt(sqlReader, 7);
                // Text columns are read through GetString with the configured
                // DbCharSetIsNotChinese flag and a length of 60.
                weChatGiftCouponRule.CouponName = DbUtils.GetString(sqlReader, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                // iJFCLFS is set from a fixed enum value rather than read from the row.
                weChatGiftCouponRule.iJFCLFS = (int)em_JFFLFS.em_jfffs_gwchpjfffl;
                weChatGiftCouponRule.sGxshdm = DbUtils.GetString(sqlReader, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                weChatGiftCouponRule.iJSFS = DbUtils.GetInt(sqlReader, 10);
                weChatGiftCouponRule.fJSFZ = DbUtils.GetDouble(sqlReader, 11);
                weChatGiftCouponRule.fDHBL = DbUtils.GetDouble(sqlReader, 12);
                weChatGiftCouponRule.iFLFWFS = DbUtils.GetInt(sqlReader, 13);
                // Columns 14 to 17 go into local variables rather than into the rule object.
                iJifenEn = DbUtils.GetInt(sqlReader, 14);
                strJFFLLX = DbUtils.GetString(sqlReader, 15, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                iJifenCost = DbUtils.GetInt(sqlReader, 16);
                strSHDMEn = DbUtils.GetString(sqlReader, 17, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
            }
            sqlReader.Close();
            // No qualifying rule for this bill on the server date, so the method returns false
            // with a fixed message in msg.
            if (weChatGiftCouponRule == null)
            {
                msg = "没有可以参加的返利活动！";
                return false;
            }
            // A found rule yields true, but the rule object itself is not handed back to the
            // caller.
            return msg.Length == 0;
        }
    }
}
