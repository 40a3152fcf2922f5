/*
 * Changes a member's points in the main balance row and, depending on a point-type code, in one or
 * more per-store balance rows, and writes change-log rows for each change. It also reports WCLJF
 * totals over groups of stores. ProcAccount always adjusts the main row first through
 * ProcPointCount. It then adjusts either the single given store or a set of store rows read from
 * the database, calling ProcPointCount once for each store. ProcPointCount updates or inserts the
 * balance row, then writes log rows whose layout depends on
 * CrmAppServerPlatform.Config.projectVersion. All methods share the caller's DbCommand, reset its
 * parameters and text before each statement, and report a shortfall through the out msg string.
 */
using BravaLia.Crm.Lib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Common;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 特殊促销
    /// </summary>
    public partial class PromProc
    {
        /// <summary>
        /// 处理账户积分
        /// </summary>
        private static void ProcAccount(out string msg, double point, WeChatChangeAccoutParameters parameter, DbCommand cmd)
        {
            // An empty msg on return means every statement ran. A non-empty one names the first
            // balance check that failed. The main-row change is issued before any store row is
            // examined, so when a store step fails, the main update has already run on cmd.
            msg = string.Empty;
            string shdm = string.Empty;
            double sjf = 0;
            double sDiffJf = 0;
            StringBuilder sqlStr = new StringBuilder();
            DbDataReader reader = null;

            // The main row (bMain = true) is adjusted first for every pointType. If it lacks
            // points for a deduction, the method returns before the switch, so no store row is
            // touched.
            ProcPointCount(out msg, point, parameter.storeId, parameter, cmd, true);
            if (msg.Length > 0) return;
            // pointType 0 adjusts only the row for parameter.storeId. Types 2 to 5 each compute
            // sjf, the WCLJF total over a group of the member's store rows, and leave
            // cmd.CommandText holding a select of those same rows, which runs after the switch.
            // Type 1 and any unlisted value change only the main row.
            switch (parameter.pointType)
            {
                case 0:
                    ProcPointCount(out msg, point, parameter.storeId, parameter, cmd, false);
                    if (msg.Length > 0) return;
                    break;
                case 2:
                    // Each statement starts by clearing cmd.Parameters and emptying the builder,
                    // because cmd is shared with every call made here and with ProcPointCount.
                    cmd.Parameters.Clear();
                    sqlStr.Length = 0;
                    // The group for this case is the member's store rows whose store shares, in
                    // MDDY, the SHDM of parameter.storeId.
                    sqlStr.Append("select SHDM from MDDY where MDID = ").Append(parameter.storeId);
                    cmd.CommandText = sqlStr.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    // Each reader is closed before cmd runs its next statement, since the same
                    // command and connection carry every query in this method.
                    reader = cmd.ExecuteReader();
                    // Only the first row is read; shdm keeps its starting value when no row comes
                    // back.
                    if (reader.Read()) shdm = BravaLia.Pub.DbUtils.GetString(reader, 0);
                    reader.Close();
                    cmd.Parameters.Clear();
                    sqlStr.Length = 0;
                    sqlStr.Append(" select sum(WCLJF) from HYK_MDJF J,MDDY M ");
                    sqlStr.Append(" where J.HYID=").Append(parameter.vipId);
                    sqlStr.Append(" and M.SHDM='").Append(shdm).Append("' and J.MDID=M.MDID");
                    // For a deduction, only rows with a positive balance count. A store at zero or
                    // below neither adds to sjf nor takes any part of the deduction.
                    if (point < 0)
                        sqlStr.Append(" and WCLJF>0");
                    cmd.CommandText = sqlStr.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                        sjf = BravaLia.Pub.DbUtils.GetDouble(reader, 0);
                    reader.Close();

                    cmd.Parameters.Clear();
                    sqlStr.Length = 0;
                    // This uses the same filter as the sum, so the rows read later are exactly
                    // those that make up sjf. The text is not executed here; the reader loop after
                    // the switch runs it.
                    sqlStr.Append(" select WCLJF,J.MDID from HYK_MDJF J,MDDY M ");
                    sqlStr.Append(" where J.HYID=").Append(parameter.vipId);
                    sqlStr.Append(" and M.SHDM='").Append(shdm).Append("' and J.MDID=M.MDID");
                    if (point < 0)
                        sqlStr.Append(" and WCLJF>0");
                    cmd.CommandText = sqlStr.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    break;
                // The group for this case is every store row of the member, with no store filter.
                case 3:
                    cmd.Parameters.Clear();
                    sqlStr.Length = 0;
                    sqlStr.Append(" select sum(WCLJF) from HYK_MDJF J ");
                    sqlStr.Append(" where J.HYID=").Append(parameter.vipId);
                    if (point < 0)
                        sqlStr.Append(" and WCLJF>0");
                    cmd.CommandText = sqlStr.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                        sjf = BravaLia.Pub.DbUtils.GetDouble(reader, 0);
                    reader.Close();

                    cmd.Parameters.Clear();
                    sqlStr.Length = 0;
                    sqlStr.Append(" select WCLJF,J.MDID from HYK_MDJF J ");
                    sqlStr.Append(" where J.HYID=").Append(parameter.vipId);
                    if (point < 0)
                        sqlStr.Append(" and WCLJF>0");
                    cmd.CommandText = sqlStr.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    break;
                // The group for this case is store rows whose MDDY_GXSH entry carries the GXSHDM
                // found for parameter.storeId and whose HYKTYPE equals parameter.vipType. Only the
                // first value returned by the distinct query is used.
                case 4:
                    cmd.Parameters.Clear();
                    sqlStr.Length = 0;
                    sqlStr.Append("select distinct GXSHDM from MDDY_GXSH where MDID = ").Append(parameter.storeId);
                    cmd.CommandText = sqlStr.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    reader = cmd.ExecuteReader();
                    if (reader.Read()) shdm = BravaLia.Pub.DbUtils.GetString(reader, 0);
                    reader.Close();
                    cmd.Parameters.Clear();
                    sqlStr.Length = 0;
                    sqlStr.Append(" select sum(WCLJF) from HYK_MDJF J,MDDY_GXSH M ");
                    sqlStr.Append(" where J.HYID=").Append(parameter.vipId);
                    sqlStr.Append(" and M.GXSHDM='").Append(shdm).Append("' and J.MDID=M.MDID");
                    if (point < 0)
                        sqlStr.Append(" and WCLJF>0");
                    sqlStr.Append(" and M.HYKTYPE=").Append(parameter.vipType);
                    cmd.CommandText = sqlStr.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                        sjf = BravaLia.Pub.DbUtils.GetDouble(reader, 0);
                    reader.Close();

                    cmd.Parameters.Clear();
                    sqlStr.Length = 0;
                    sqlStr.Append(" select WCLJF,J.MDID from HYK_MDJF J,MDDY_GXSH M ");
                    sqlStr.Append(" where J.HYID=").Append(parameter.vipId);
                    sqlStr.Append(" and M.GXSHDM='").Append(shdm).Append("' and J.MDID=M.MDID");
                    if (point < 0)
                        sqlStr.Append(" and WCLJF>0");
                    sqlStr.Append(" and M.HYKTYPE=").Append(parameter.vipType);
                    cmd.CommandText = sqlStr.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    break;
                // The group for this case is the member's rows for the store ids in this fixed
                // list. The sum and the row query use the same list, so sjf matches the rows later
                // split.
                case 5:
                    cmd.Parameters.Clear();
                    sqlStr.Length = 0;
                    sqlStr.Append(" select sum(WCLJF) from HYK_MDJF J ");
                    sqlStr.Append(" where J.HYID=").Append(parameter.vipId);
                    sqlStr.Append(" and MDID in (1,191,211)");
                    if (point < 0)
                        sqlStr.Append(" and WCLJF>0");
                    cmd.CommandText = sqlStr.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                        sjf = BravaLia.Pub.DbUtils.GetDouble(reader, 0);
                    reader.Close();

                    cmd.Parameters.Clear();
                    sqlStr.Length = 0;
                    sqlStr.Append(" select WCLJF,J.MDID from HYK_MDJF J ");
                    sqlStr.Append(" where J.HYID=").Append(parameter.vipId);
                    sqlStr.Append(" and J.MDID in (1,191,211)");
                    if (point < 0)
                        sqlStr.Append(" and WCLJF>0");
                    cmd.CommandText = sqlStr.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    break;
                default:
                    break;
            }
            if (msg.Length > 0) return;
            // This runs the select left in cmd.CommandText by the case above. It depends on each
            // of cases 2 to 5 setting that text as its last step, so a new case in this range must
            // do the same.
            if (parameter.pointType > 1 && parameter.pointType <= 5)
            {
                // Collects balance and store id pairs. The reader is closed before ProcPointCount
                // reuses cmd for updates.
                List<MDJF> mdList = new List<MDJF>();
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    MDJF data = new MDJF();
                    data.fWCLJF = BravaLia.Pub.DbUtils.GetDouble(reader, 0);
                    data.iMDID = BravaLia.Pub.DbUtils.GetInt(reader, 1);
                    mdList.Add(data);
                }
                reader.Close();
                // A deduction with no eligible store rows fails. An addition with none simply
                // changes no store row, although the main row was already credited.
                if (point < 0)
                {
                    if (mdList.Count == 0)
                    {
                        msg = "门店积分不足";
                        return;
                    }
                }
                // Splits point over the rows. With no existing balance (sjf is 0), an addition is
                // spread evenly, each share rounded to 4 places: 10 over 4 stores gives 2.5 each.
                // Otherwise each row gets a share in proportion to its WCLJF.
                for (int i = 0; i < mdList.Count; i++)
                {
                    if (sjf == 0 && point > 0)
                    {
                        ProcPointCount(out msg, Math.Round(point / mdList.Count, 4), mdList[i].iMDID, parameter, cmd, false);
                        if (msg.Length > 0) return;
                    }
                    else
                    {
                        // Every row but the last takes round(point * WCLJF / sjf, 4), and the last
                        // takes point minus the sum of those shares, so the shares add up to
                        // point. Example: point -10 over balances 1, 1 and 1 (sjf 3) gives
                        // -3.3333, -3.3333 and -3.3334.
                        if (i < mdList.Count - 1)
                        {
                            ProcPointCount(out msg, Math.Round(point * mdList[i].fWCLJF / sjf, 4), mdList[i].iMDID, parameter, cmd, false);

                            // The share is recomputed with the same expression, so sDiffJf holds
                            // exactly what was passed to ProcPointCount.
                            sDiffJf += Math.Round(point * mdList[i].fWCLJF / sjf, 4);
                            if (msg.Length > 0) return;
                        }
                        else
                        {
                            ProcPointCount(out msg, Math.Round(point - sDiffJf, 4), mdList[i].iMDID, parameter, cmd, false);
                            if (msg.Length > 0) return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds point to, or deducts it from, one balance row: the member's HYK_JFZH row when bMain
        /// is true, otherwise the HYK_MDJF row for storeId. A positive point updates the row, or
        /// inserts one if none exists. Zero or a negative point only updates, and sets msg when no
        /// row qualifies. Example: point 0 with no existing row updates nothing, and msg reports a
        /// shortfall. Log rows follow only when msg is still empty.
        /// </summary>
        private static void ProcPointCount(out string msg, double point, int storeId, WeChatChangeAccoutParameters parameter, DbCommand cmd, bool bMain)
        {
            msg = string.Empty;
            StringBuilder sqlStr = new StringBuilder();
            string objTable = string.Empty;
            if (bMain) objTable = "HYK_JFZH"; else objTable = "HYK_MDJF";
            // 账户积分
            cmd.Parameters.Clear();
            sqlStr.Length = 0;
            // point is appended as text in its default double form, and the database rounds the
            // result to 4 places.
            if (point > 0)
            {
                sqlStr.Append(" update ").Append(objTable).Append(" set WCLJF=round(WCLJF+").Append(point).Append(",4)");
                // Below projectVersion 2, an addition also raises the BQJF, BNLJJF and LJJF
                // totals. A deduction never touches them.
                if (CrmAppServerPlatform.Config.projectVersion < 2)
                {
                    sqlStr.Append(" ,BQJF=round(BQJF+").Append(point).Append(",4)");
                    sqlStr.Append(" ,BNLJJF=round(BNLJJF+").Append(point).Append(",4)");
                    sqlStr.Append(" ,LJJF=round(LJJF+").Append(point).Append(",4)");
                }
            }
            else
            {
                // A deduction is written as subtracting its magnitude, so point -5 becomes
                // WCLJF-5.
                sqlStr.Append(" update ").Append(objTable).Append(" set WCLJF=round(WCLJF-").Append(point * -1).Append(",4)");
            }
            sqlStr.Append("  where HYID=").Append(parameter.vipId);
            if (point < 0)
                sqlStr.Append(" and WCLJF-").Append(point * -1).Append(">=0"); //当积分在减小时 需要当前积分减去需减小积分大于等于零才可以修改
            // Store rows are matched on member and MDID; the main row on member alone, so storeId
            // is ignored for it.
            if (!bMain)
                sqlStr.Append(" and MDID=").Append(storeId);
            cmd.CommandText = sqlStr.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            // The affected-row count picks the next step. Zero means no row for an addition, and
            // either no row or too few points for a deduction.
            if (point > 0)
            {
                // No row exists yet, so one is created with point as its opening WCLJF, and LJXFJE
                // and ZKJE start at 0.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    cmd.Parameters.Clear();
                    sqlStr.Length = 0;
                    sqlStr.Append(" insert into ").Append(objTable).Append(" (HYID,WCLJF,LJXFJE,ZKJE");
                    if (CrmAppServerPlatform.Config.projectVersion < 2)
                        sqlStr.Append(" ,BQJF,BNLJJF,LJJF,LJZKJE,XFJE");
                    if (!bMain)
                        sqlStr.Append(" ,MDID");
                    sqlStr.Append(" ) values( ").Append(parameter.vipId);
                    sqlStr.Append(" ,round(").Append(point).Append(",4)");
                    sqlStr.Append(" ,0,0");
                    // Below version 2, BQJF, BNLJJF and LJJF also start at point, and LJZKJE and
                    // XFJE at 0, in the order of the column list above.
                    if (CrmAppServerPlatform.Config.projectVersion < 2)
                    {
                        sqlStr.Append(" ,round(").Append(point).Append(",4)");
                        sqlStr.Append(" ,round(").Append(point).Append(",4)");
                        sqlStr.Append(" ,round(").Append(point).Append(",4)");
                        sqlStr.Append(" ,0,0");
                    }
                    if (!bMain)
                        sqlStr.Append(" ,").Append(storeId);
                    sqlStr.Append(" )");
                    cmd.CommandText = sqlStr.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    cmd.ExecuteNonQuery();
                }
            }
            else
            {
                if (cmd.ExecuteNonQuery() == 0)
                {
                    // The message tells a main-row shortfall from a store shortfall; ProcAccount
                    // returns on either.
                    if (bMain)
                        msg = "积分账户中积分不足！";
                    else
                        msg = "门店积分中积分不足！";
                }
            }
            //明细积分
            if (msg.Length == 0)
            {
                // Log rows for the main row, chosen by projectVersion: 2 and above, exactly 1, or
                // below 1.
                if (bMain)
                {
                    if (CrmAppServerPlatform.Config.projectVersion >= 2)
                    {
                        cmd.Parameters.Clear();
                        sqlStr.Length = 0;
                        // The detail row records the change in both BDJF and WCLJFBD. Its RQ value
                        // is added to cmd after the text is set and before it runs.
                        sqlStr.Append(" insert into HYK_JFBDJLMX (HYID,RQ,CLLX,JLBH,BDJF,WCLJFBD,BJ_WX)");
                        sqlStr.Append(" values( ").Append(parameter.vipId);
                        BravaLia.Pub.DbUtils.SpellSqlParameter(cmd.Connection,sqlStr, ",", "RQ","");
                        sqlStr.Append(" ,").Append(parameter.crmType);
                        sqlStr.Append(" ,").Append(parameter.seqJLBH);
                        sqlStr.Append(" ,").Append(point);
                        sqlStr.Append(" ,").Append(point);
                        sqlStr.Append(" ,").Append(parameter.WeChatType);
                        sqlStr.Append(" )");
                        cmd.CommandText = sqlStr.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", parameter.serverTime);
                        cmd.ExecuteNonQuery();

                        // Reads back the main row after the update. Column 0 (WCLJF) goes into
                        // sLJJF and column 1 (CLJF plus WCLJF) into sWCLJF; both stay 0 when the
                        // member has no row.
                        double sLJJF = 0;
                        double sWCLJF = 0;
                        cmd.Parameters.Clear();
                        sqlStr.Length = 0;
                        sqlStr.Append("select WCLJF,sum(CLJF+WCLJF) as JF  from HYK_JFZH where HYID=").Append(parameter.vipId).Append(" group by WCLJF");
                        cmd.CommandText = sqlStr.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbDataReader reader = cmd.ExecuteReader();
                        if (reader.Read())
                        {
                            sLJJF = BravaLia.Pub.DbUtils.GetDouble(reader, 0);
                            sWCLJF = BravaLia.Pub.DbUtils.GetDouble(reader, 1);
                        }
                        reader.Close();

                        cmd.Parameters.Clear();
                        sqlStr.Length = 0;
                        // JF_ZJ holds an increase and JF_JS the size of a decrease, with the other
                        // set to 0: point -7 writes 0 and 7. JF then receives sLJJF (the WCLJF
                        // just read) and LJJF receives sWCLJF.
                        sqlStr.Append(" insert into HYK_JFBDJL (HYID,RQ,YEARMONTH,JF_ZJ,JF_JS,JF,LJJF)");                        
                        sqlStr.Append(" values( ").Append(parameter.vipId);
                        BravaLia.Pub.DbUtils.SpellSqlParameter(cmd.Connection,sqlStr, ",", "RQ", "");
                        // YEARMONTH is the six-digit year and month of serverTime, appended
                        // without quotes.
                        sqlStr.Append(" ,").Append(parameter.serverTime.Date.ToString("yyyyMM"));
                        if (point >= 0)
                        {
                            sqlStr.Append(" ,").Append(point);
                            sqlStr.Append(" ,0");
                        }
                        else
                        {
                            sqlStr.Append(" ,0");
                            sqlStr.Append(" ,").Append(point * -1);
                        }
                        sqlStr.Append(","+sLJJF);
                        sqlStr.Append("," + sWCLJF);
                        sqlStr.Append(") ");
                        cmd.CommandText = sqlStr.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", parameter.serverTime);
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        // Version 1 writes the same change into WCLJFBD, BQJFBD and BNLJJFBD.
                        if (CrmAppServerPlatform.Config.projectVersion == 1)
                        {
                            cmd.Parameters.Clear();
                            sqlStr.Length = 0;
                            sqlStr.Append(" insert into HYK_JFBDJLMX (HYID,RQ,CLLX,JLBH,WCLJFBD,BQJFBD,BNLJJFBD,BJ_WX)");
                            sqlStr.Append(" values( ").Append(parameter.vipId);
                            BravaLia.Pub.DbUtils.SpellSqlParameter(cmd.Connection,sqlStr, ",", "RQ", "");
                            sqlStr.Append(" ,").Append(parameter.crmType);
                            sqlStr.Append(" ,").Append(parameter.seqJLBH);
                            sqlStr.Append(" ,").Append(point);
                            sqlStr.Append(" ,").Append(point);
                            sqlStr.Append(" ,").Append(point);
                            sqlStr.Append(" ,").Append(parameter.WeChatType);
                            sqlStr.Append(" )");
                            cmd.CommandText = sqlStr.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", parameter.serverTime);
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            // Below version 1, the layout depends on seqJYBH. Zero or less writes
                            // a row keyed by JLBH; a positive value writes a row keyed by JYBH,
                            // with CZMD, SKTNO and ZY filled.
                            if (parameter.seqJYBH <= 0)
                            {
                                cmd.Parameters.Clear();
                                sqlStr.Length = 0;
                                // The insert selects from HYK_JFZH, so SYJF takes the balance
                                // after the update above; if the member has no main row, nothing
                                // is inserted.
                                sqlStr.Append(" insert into HYK_JFBDJLMX (JLBH,HYID,RQ,CLLX,BDJF,SYJF,BJ_WX,SJLX)");
                                sqlStr.Append(" select ").Append(parameter.seqJLBH);
                                sqlStr.Append(" ,").Append(parameter.vipId);
                                BravaLia.Pub.DbUtils.SpellSqlParameter(cmd.Connection,sqlStr, ",", "RQ", "");
                                sqlStr.Append(" ,").Append(parameter.crmType);
                                sqlStr.Append(" ,").Append(point);
                                sqlStr.Append(" ,WCLJF");
                                sqlStr.Append(" ,").Append(parameter.WeChatType);
                                sqlStr.Append(" ,0");
                                sqlStr.Append(" from HYK_JFZH where HYID=").Append(parameter.vipId);
                                cmd.CommandText = sqlStr.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", parameter.serverTime);
                                cmd.ExecuteNonQuery();
                            }
                            else
                            {
                                cmd.Parameters.Clear();
                                sqlStr.Length = 0;
                                // CZMD gets parameter.storeId and SKTNO the literal 'WX'. ZY is
                                // bound to parameter.note as a string parameter of length 40, and
                                // WCLJF again records the balance after the update.
                                sqlStr.Append(" insert into HYK_JFBDJLMX (JYBH,CZMD,SKTNO,JLBH,HYID,CLSJ,CLLX,ZY,WCLJFBD,WCLJF,BJ_WX)");
                                sqlStr.Append(" select ").Append(parameter.seqJYBH);
                                sqlStr.Append(" ,").Append(parameter.storeId);
                                sqlStr.Append(" ,'WX'");
                                sqlStr.Append(" ,").Append(parameter.seqJLBH);
                                sqlStr.Append(" ,").Append(parameter.vipId);
                                BravaLia.Pub.DbUtils.SpellSqlParameter(cmd.Connection,sqlStr, ",", "CLSJ", "");
                                sqlStr.Append(" ,").Append(parameter.crmType);
                                BravaLia.Pub.DbUtils.SpellSqlParameter(cmd.Connection, sqlStr, ",", "ZY", "");
                                sqlStr.Append(" ,round(").Append(point).Append(",4)");
                                sqlStr.Append(" ,WCLJF");
                                sqlStr.Append(" ,").Append(parameter.WeChatType);
                                sqlStr.Append(" from HYK_JFZH where HYID=").Append(parameter.vipId);
                                cmd.CommandText = sqlStr.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "CLSJ", parameter.serverTime);
                                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 40, "ZY", parameter.note, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                else
                {
                    // Store log rows: version 2 and above logs only deductions, version 1 logs
                    // nothing, and below version 1 writes to HYK_JFBDJLMX_MD.
                    if (CrmAppServerPlatform.Config.projectVersion >= 2)
                    {
                        if (point < 0)
                        {
                            cmd.Parameters.Clear();
                            sqlStr.Length = 0;
                            // LJXFJE and ZKJE are copied from the member's main row, and CLJF
                            // records the deducted amount as a positive number.
                            sqlStr.Append(" insert into HYK_VIPJLCLJL_MD(JLBH,MDID,LJXFJE,ZKJE,CLJF)");
                            sqlStr.Append(" select ").Append(parameter.seqJLBH);
                            sqlStr.Append(" ,").Append(storeId);
                            sqlStr.Append(" ,LJXFJE,ZKJE");
                            sqlStr.Append(" ,round(").Append(point * -1).Append(",4)");
                            sqlStr.Append(" from HYK_JFZH where HYID=").Append(parameter.vipId);
                            cmd.CommandText = sqlStr.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        if (CrmAppServerPlatform.Config.projectVersion < 1)
                        {
                            if (parameter.seqJYBH <= 0)
                            {
                                // No Parameters.Clear here: nothing has been bound on cmd since
                                // the clear before the balance update, so RQ ends up the only
                                // parameter.
                                sqlStr.Length = 0;
                                sqlStr.Append(" insert into HYK_JFBDJLMX_MD (HYID,RQ,MDID,CLLX,JLBH,SJLX,BDJF,SYJF)");
                                sqlStr.Append(" select ").Append(parameter.vipId);
                                BravaLia.Pub.DbUtils.SpellSqlParameter(cmd.Connection,sqlStr, ",", "RQ", "");
                                sqlStr.Append(" ,").Append(storeId);
                                sqlStr.Append(" ,").Append(parameter.crmType);
                                sqlStr.Append(" ,").Append(parameter.seqJLBH);
                                sqlStr.Append(" ,0");
                                sqlStr.Append(" ,").Append(point);
                                // The MDID column gets storeId, and the balance is read from the
                                // row for the same storeId.
                                sqlStr.Append(" ,WCLJF from HYK_MDJF where HYID=").Append(parameter.vipId).Append(" and MDID=").Append(storeId);
                                cmd.CommandText = sqlStr.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", parameter.serverTime);
                                cmd.ExecuteNonQuery();
                            }
                            else
                            {
                                cmd.Parameters.Clear();
                                sqlStr.Length = 0;
                                // For a transaction row, only JYBH, the store, the rounded change
                                // and the store balance after the update are stored.
                                sqlStr.Append(" insert into HYK_JFBDJLMX_MD (JYBH,MDID,WCLJFBD,WCLJF)");
                                sqlStr.Append(" select ").Append(parameter.seqJYBH);
                                sqlStr.Append(" ,").Append(storeId);
                                sqlStr.Append(" ,round(").Append(point).Append(",4)");
                                sqlStr.Append(" ,WCLJF from HYK_MDJF where HYID=").Append(parameter.vipId).Append(" and MDID=").Append(storeId);
                                cmd.CommandText = sqlStr.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                cmd.ExecuteNonQuery();
                                cmd.Parameters.Clear();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns in CountPoint the WCLJF held by member VipId over a group of stores picked by
        /// iCLFS, counting only positive balances; msg is always returned empty. Value 0 reads the
        /// single row for StoreId; 2 sums stores sharing the SHDM of StoreId; 3 sums every store
        /// row; 4 sums stores sharing the GXSHDM that MDDY gives for StoreId. Any other value
        /// leaves CountPoint at 0.
        /// </summary>
        public static void GetMemberValidCent(out string msg, int iCLFS, int StoreId,
            DbCommand cmd, int VipId, out double CountPoint)
        {
            msg = string.Empty;
            string shdm = string.Empty;
            CountPoint = 0;
            StringBuilder sqlStr = new StringBuilder();
            DbDataReader reader = null;
            switch (iCLFS)
            {
                case 0:
                    cmd.Parameters.Clear();
                    sqlStr.Length = 0;
                    sqlStr.Append(" select WCLJF from HYK_MDJF J ");
                    sqlStr.Append(" where J.HYID=").Append(VipId);
                    sqlStr.Append(" and WCLJF>0");
                    sqlStr.Append(" and MDID = ").Append(StoreId);
                    cmd.CommandText = sqlStr.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    reader = cmd.ExecuteReader();
                    // Only the first row is read; with no positive row for the store, CountPoint
                    // stays 0.
                    if (reader.Read())
                        CountPoint = BravaLia.Pub.DbUtils.GetDouble(reader, 0);
                    reader.Close();
                    break;
                case 2:
                    cmd.Parameters.Clear();
                    sqlStr.Length = 0;
                    sqlStr.Append("select SHDM from MDDY where MDID = ").Append(StoreId);
                    cmd.CommandText = sqlStr.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    reader = cmd.ExecuteReader();
                    if (reader.Read()) shdm = BravaLia.Pub.DbUtils.GetString(reader, 0);
                    reader.Close();

                    cmd.Parameters.Clear();
                    sqlStr.Length = 0;
                    sqlStr.Append(" select sum(WCLJF) from HYK_MDJF J,MDDY M ");
                    sqlStr.Append(" where J.HYID=").Append(VipId);
                    sqlStr.Append(" and M.SHDM='").Append(shdm).Append("' and J.MDID=M.MDID and WCLJF>0");
                    cmd.CommandText = sqlStr.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                        CountPoint = BravaLia.Pub.DbUtils.GetDouble(reader, 0);
                    reader.Close();
                    cmd.Parameters.Clear();
                    break;
                case 3:
                    cmd.Parameters.Clear();
                    sqlStr.Length = 0;
                    sqlStr.Append(" select sum(WCLJF) from HYK_MDJF J ");
                    sqlStr.Append(" where J.HYID=").Append(VipId);
                    sqlStr.Append(" and WCLJF>0");
                    cmd.CommandText = sqlStr.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                        CountPoint = BravaLia.Pub.DbUtils.GetDouble(reader, 0);
                    reader.Close();
                    cmd.Parameters.Clear();
                    break;
                case 4:
                    cmd.Parameters.Clear();
                    sqlStr.Length = 0;
                    // In this case GXSHDM is both read from and matched against MDDY, not
                    // MDDY_GXSH.
                    sqlStr.Append("select GXSHDM from MDDY where MDID = ").Append(StoreId);
                    cmd.CommandText = sqlStr.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    reader = cmd.ExecuteReader();
                    if (reader.Read()) shdm = BravaLia.Pub.DbUtils.GetString(reader, 0);
                    reader.Close();

                    cmd.Parameters.Clear();
                    sqlStr.Length = 0;
                    sqlStr.Append(" select sum(WCLJF) from HYK_MDJF J,MDDY M ");
                    sqlStr.Append(" where J.HYID=").Append(VipId);
                    sqlStr.Append(" and M.GXSHDM='").Append(shdm).Append("' and J.MDID=M.MDID and WCLJF>0");
                    cmd.CommandText = sqlStr.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                        CountPoint = BravaLia.Pub.DbUtils.GetDouble(reader, 0);
                    reader.Close();
                    cmd.Parameters.Clear();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the WCLJF total of member VipId over the stores listed in MDDY_GXSH under gxshdm
        /// for card type vipType. Unlike GetMemberValidCent, rows at zero or below are included, so
        /// negative balances lower the total. msg is always returned empty.
        /// </summary>
        public static double GetMemberComponyValidCent(out string msg, DbCommand cmd,
            int VipId, string gxshdm, int vipType)
        {
            msg = string.Empty;
            double CountPoint = 0;
            StringBuilder sqlStr = new StringBuilder();
            DbDataReader reader = null;

            cmd.Parameters.Clear();
            sqlStr.Length = 0;
            sqlStr.Append(" select sum(A.WCLJF) from HYK_MDJF A,MDDY_GXSH B");
            sqlStr.Append(" where A.MDID=B.MDID");
            // A null gxshdm is treated as empty, and single quotes are doubled so the value stays
            // inside the SQL string literal.
            sqlStr.Append(" and B.GXSHDM='").Append((gxshdm ?? string.Empty).Replace("'", "''")).Append("'");
            sqlStr.Append(" and B.HYKTYPE=").Append(vipType);
            sqlStr.Append(" and A.HYID=").Append(VipId);
            cmd.CommandText = sqlStr.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            reader = cmd.ExecuteReader();
            // The sum query yields a single row, whose value becomes the result; CountPoint stays
            // 0 if no row is read.
            if (reader.Read())
            {
                CountPoint = BravaLia.Pub.DbUtils.GetDouble(reader, 0);
            }
            reader.Close();
            cmd.Parameters.Clear();

            return CountPoint;
        }
    }
}
