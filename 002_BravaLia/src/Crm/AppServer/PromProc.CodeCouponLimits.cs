/*
 * Enforces up to four issuance caps on a coded-coupon promotion: overall, per day, per member, and
 * per member per day. Each cap comes from the WeChatReceiveCodeCouponInfo argument and is skipped
 * when its limit is zero or less. conformCodeCouponLimit reserves quantity against each enabled
 * cap in turn. A conditional UPDATE raises the stored issued count YFFSL only if the new total
 * stays within the limit, a no-op UPDATE then tells a full row from a missing one, and a missing
 * row is inserted with quantity as its count. checkCodeCouponLBLimit only reads counts from the
 * *_LB tables and compares them, writing nothing. Both methods reuse the caller's DbCommand, log
 * each SQL text before running it, and stop at the first failing cap with that cap's prompt in
 * msg.
 */
using System;
using System.Data.Common;
using System.Text;
using BravaLia.Pub;
using BravaLia.Crm;

namespace BravaLia.Crm.AppServer
{    
    /// <summary>
    /// 促销类服务器端辅助方法
    /// </summary>
    public partial class PromProc
    {
        /// <summary>
        /// 检查码券绑定优惠券活动可用张数是否够多以及领取锁定可用张数
        /// </summary>
        /// <param name="msg">差错消息</param>
        /// <param name="cmd">DbCommand</param>
        /// <param name="vipId">会员ID</param>
        /// <param name="quantity">张数</param>
        /// <param name="serverTime">服务器时间</param>
        /// <param name="appCodeCouponRuleInfo">活动详情信息</param>
        /// <param name="conn">数据库连接</param>
        /// <param name="storeId">店号</param>
        /// <returns>true:领取成功,false:领取失败</returns>
        public static bool conformCodeCouponLimit(out string msg, DbCommand cmd, int vipId, int quantity, DateTime serverTime, WeChatReceiveCodeCouponInfo appCodeCouponRuleInfo,
                                                            int publicId, string openId, string unionId, DbConnection conn, int storeId)
        {
            // msg is set only on the return-false paths, so it is still empty whenever control
            // reaches the final return.
            msg = string.Empty;
            StringBuilder sbSet = new StringBuilder();
            // unionId goes into the SQL text as a quoted literal, so each single quote is doubled,
            // and a null unionId is turned into an empty string before that.
            string safeUnionId = (unionId ?? string.Empty).Replace("'", "''");

            // A limit of zero or less turns the overall cap off, and no WX_BMQFFXZ row is read,
            // written or created for it.
            if (appCodeCouponRuleInfo.limitNumber > 0)
            {
                //检查并更新活动码券可用张数
                sbSet.Length = 0;                
                // The cap test sits in the WHERE clause, so the increment and the check happen in
                // one statement. For example, with limit 10, YFFSL 8 and quantity 2, the test
                // gives 10 <= 10, so the row is updated to 10. With YFFSL 9 no row matches and the
                // affected count is 0. The key is promotion, rule, coupon, face value, public
                // account and store.
                sbSet.Append("update WX_BMQFFXZ set YFFSL = YFFSL + ").Append(quantity).Append(" where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                sbSet.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                // The face value is written with two decimals and compared with round(MZJE,2), so
                // a value of 5 matches a stored 5.00.
                sbSet.Append(" and round(MZJE,2) = ").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                sbSet.Append(" and PUBLICID=").Append(publicId);
                sbSet.Append(" and MDID=").Append(storeId);
                sbSet.Append(" and YFFSL + ").Append(quantity).Append(" <= ").Append(appCodeCouponRuleInfo.limitNumber);
              
                cmd.CommandText = sbSet.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                // An affected count of 0 means either that no row exists for this key or that
                // adding quantity would pass the limit. The next statement tells these two cases
                // apart.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    sbSet.Length = 0;                    
                    // Setting YFFSL to itself changes nothing. It repeats the key match without
                    // the cap test, so its affected count only reports whether the row exists.
                    sbSet.Append("update WX_BMQFFXZ set YFFSL = YFFSL where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                    sbSet.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                    sbSet.Append(" and round(MZJE,2) = ").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                    sbSet.Append(" and PUBLICID=").Append(publicId);
                    sbSet.Append(" and MDID=").Append(storeId);
                    cmd.CommandText = sbSet.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    // Still 0 rows means this key has never been issued, so a row is created
                    // holding quantity as its count. A nonzero count means the row exists and the
                    // first update was refused by the cap.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        cmd.Parameters.Clear();
                        sbSet.Length = 0;
                        sbSet.Append("insert into WX_BMQFFXZ(PUBLICID,MDID,CXID,BMQFFGZID,BMQID,MZJE,YFFSL)");
                        sbSet.Append(" values(").Append(publicId);
                        sbSet.Append(" ,").Append(storeId);
                        sbSet.Append(" ,").Append(appCodeCouponRuleInfo.promId);
                        sbSet.Append(" ,").Append(appCodeCouponRuleInfo.ruleId);
                        sbSet.Append(" ,").Append(appCodeCouponRuleInfo.codeCouponId);
                        sbSet.Append(" ,").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                        sbSet.Append(" ,").Append(quantity);
                        sbSet.Append(")");
                        cmd.CommandText = sbSet.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        // The row exists but is full, so the overall-limit prompt is returned.
                        // Counts raised earlier in this call stay as they are, because the method
                        // issues nothing to reverse them.
                        msg = appCodeCouponRuleInfo.promptOfAllLimit;
                        return false;
                    }
                }
            }

            // The per-day cap follows the same three steps on WX_BMQFFXZ_DAY, with rows also keyed
            // by RQ. A new calendar day therefore starts its own row on the first issuance of that
            // day.
            if (appCodeCouponRuleInfo.limitNumberOfEveryDay > 0)
            {
                //检查并更新活动码券单天可用张数
                cmd.Parameters.Clear();
                // This is cleared so that only the RQ parameter added below is bound to the
                // command.
                sbSet.Length = 0;
                sbSet.Append("update WX_BMQFFXZ_DAY set YFFSL = YFFSL + ").Append(quantity).Append(" where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                sbSet.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                sbSet.Append(" and round(MZJE,2) = ").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                sbSet.Append(" and RQ = ");
                // DbUtils.SpellSqlParameter appends the placeholder for parameter RQ to the text.
                // Its value is bound only after CommandText is set.
                DbUtils.SpellSqlParameter(conn, sbSet, "", "RQ", "");
                sbSet.Append(" and PUBLICID=").Append(publicId);
                sbSet.Append(" and MDID=").Append(storeId);
                sbSet.Append(" and YFFSL + ").Append(quantity).Append(" <= ").Append(appCodeCouponRuleInfo.limitNumberOfEveryDay);
                cmd.CommandText = sbSet.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                // serverTime.Date keeps only the day, so a time of 14:30 becomes 00:00 of the same
                // day. Every issuance on that day then matches the same row.
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                if (cmd.ExecuteNonQuery() == 0)
                {
                    // Clear removes the RQ bound above, which is why the same value is added again
                    // before this statement runs.
                    cmd.Parameters.Clear();
                    sbSet.Length = 0;
                    sbSet.Append("update WX_BMQFFXZ_DAY set YFFSL = YFFSL where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                    sbSet.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                    sbSet.Append(" and round(MZJE,2) = ").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                    sbSet.Append(" and RQ = ");
                    DbUtils.SpellSqlParameter(conn, sbSet, "", "RQ", "");
                    sbSet.Append(" and PUBLICID=").Append(publicId);
                    sbSet.Append(" and MDID=").Append(storeId);
                    cmd.CommandText = sbSet.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    // The RQ value is added again because Clear removed it; without it, the
                    // placeholder in the text would have no value.
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        // The parameters are cleared once more because the insert text uses its
                        // own RQ placeholder, which is bound below.
                        cmd.Parameters.Clear();
                        sbSet.Length = 0;                      
                        sbSet.Append("insert into WX_BMQFFXZ_DAY(PUBLICID,MDID,CXID,BMQFFGZID,BMQID,MZJE,RQ,YFFSL)");
                        sbSet.Append(" values(").Append(publicId);
                        sbSet.Append(" ,").Append(storeId);
                        sbSet.Append(" ,").Append(appCodeCouponRuleInfo.promId);                        
                        sbSet.Append(" ,").Append(appCodeCouponRuleInfo.ruleId);
                        sbSet.Append(" ,").Append(appCodeCouponRuleInfo.codeCouponId);
                        sbSet.Append(" ,").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                        // The RQ placeholder goes here, with the "," passed in, so that it lines
                        // up with RQ after MZJE in the column list.
                        DbUtils.SpellSqlParameter(conn, sbSet, ",", "RQ", "");
                        sbSet.Append(" ,").Append(quantity);
                        sbSet.Append(")");
                        cmd.CommandText = sbSet.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        // The day's row exists but adding quantity would pass the daily limit, so
                        // the daily prompt is returned.
                        msg = appCodeCouponRuleInfo.promptOfEveryDayLimit;
                        return false;
                    }
                }
            }

            // The per-member cap keys rows by UNIONID and not by vipId or openId, and has no date
            // column. A member's count therefore builds up over the whole promotion.
            if (appCodeCouponRuleInfo.limitNumberOfSingleMember > 0)
            {
                //检查并更新活动码券会员总可用张数
                cmd.Parameters.Clear();
                // sbSet is emptied so the per-member SQL is not appended to the text of the
                // previous block.
                sbSet.Length = 0;
                sbSet.Append("update WX_BMQFFXZ_HY set YFFSL = YFFSL + ").Append(quantity).Append(" where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                sbSet.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                sbSet.Append(" and round(MZJE,2) = ").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));                
                sbSet.Append(" and PUBLICID=").Append(publicId);
                // The escaped union id is placed between quotes, so it is compared as a string
                // literal.
                sbSet.Append(" and UNIONID='").Append(safeUnionId).Append("'");
                sbSet.Append(" and MDID=").Append(storeId);
                sbSet.Append(" and YFFSL + ").Append(quantity).Append(" <= ").Append(appCodeCouponRuleInfo.limitNumberOfSingleMember);
                cmd.CommandText = sbSet.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                // As in the overall block, 0 rows means either no row for this member or a full
                // one, and the no-op update below tells which.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    cmd.Parameters.Clear();
                    sbSet.Length = 0;
                    // This no-op update repeats the member key without the cap test, only to learn
                    // from its affected count whether the member's row exists.
                    sbSet.Append("update WX_BMQFFXZ_HY set YFFSL = YFFSL where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                    sbSet.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                    sbSet.Append(" and round(MZJE,2) = ").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                    sbSet.Append(" and PUBLICID=").Append(publicId);
                    sbSet.Append(" and UNIONID='").Append(safeUnionId).Append("'");
                    sbSet.Append(" and MDID=").Append(storeId);
                    cmd.CommandText = sbSet.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    // No row exists for this member under this key, so the first issuance inserts
                    // one whose count starts at quantity.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        cmd.Parameters.Clear();
                        sbSet.Length = 0;
                        // The column list adds UNIONID after MDID, and the values below follow
                        // that same order.
                        sbSet.Append("insert into WX_BMQFFXZ_HY(PUBLICID,MDID,UNIONID,CXID,BMQFFGZID,BMQID,MZJE,YFFSL)");
                        sbSet.Append(" values(").Append(publicId);
                        sbSet.Append(" ,").Append(storeId);
                        sbSet.Append(" ,'").Append(safeUnionId).Append("'");
                        sbSet.Append(" ,").Append(appCodeCouponRuleInfo.promId);
                        sbSet.Append(" ,").Append(appCodeCouponRuleInfo.ruleId);
                        sbSet.Append(" ,").Append(appCodeCouponRuleInfo.codeCouponId);
                        sbSet.Append(" ,").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                        sbSet.Append(" ,").Append(quantity);
                        sbSet.Append(")");
                        cmd.CommandText = sbSet.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        // The member's row exists but is full, so the per-member prompt is
                        // returned.
                        msg = appCodeCouponRuleInfo.promptOfSingleMemberLimit;
                        return false;
                    }
                }
            }

            // The per-member-per-day cap combines both keys, UNIONID and RQ, so each member gets a
            // fresh count on each day.
            if (appCodeCouponRuleInfo.limitNumberOfSingleMemberEveryDay > 0)
            {
                //检查并更新活动码券单天会员可用张数
                cmd.Parameters.Clear();
                sbSet.Length = 0;
                sbSet.Append("update WX_BMQFFXZ_HY_DAY set YFFSL = YFFSL + ").Append(quantity).Append(" where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                sbSet.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                sbSet.Append(" and round(MZJE,2) = ").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                sbSet.Append(" and RQ = ");
                DbUtils.SpellSqlParameter(conn, sbSet, "", "RQ", "");
                sbSet.Append(" and PUBLICID=").Append(publicId);
                sbSet.Append(" and MDID=").Append(storeId);
                sbSet.Append(" and UNIONID='").Append(safeUnionId).Append("'");
                // For example, with a limit of 2 and quantity 1, a stored count of 1 becomes 2. A
                // stored count of 2 fails the test and falls through to the existence check.
                sbSet.Append(" and YFFSL + ").Append(quantity).Append(" <= ").Append(appCodeCouponRuleInfo.limitNumberOfSingleMemberEveryDay);
                cmd.CommandText = sbSet.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                // RQ is bound after the text is built, using the date part of serverTime as in the
                // per-day block.
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                if (cmd.ExecuteNonQuery() == 0)
                {                    
                    cmd.Parameters.Clear();
                    sbSet.Length = 0;
                    sbSet.Append("update WX_BMQFFXZ_HY_DAY set YFFSL = YFFSL where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                    sbSet.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                    sbSet.Append(" and round(MZJE,2) = ").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                    sbSet.Append(" and RQ = ");
                    DbUtils.SpellSqlParameter(conn, sbSet, "", "RQ", "");
                    sbSet.Append(" and PUBLICID=").Append(publicId);
                    sbSet.Append(" and MDID=").Append(storeId);
                    sbSet.Append(" and UNIONID='").Append(safeUnionId).Append("'");
                    cmd.CommandText = sbSet.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    // The RQ value is bound again because Clear above removed it.
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        cmd.Parameters.Clear();
                        sbSet.Length = 0;
                        sbSet.Append("insert into WX_BMQFFXZ_HY_DAY(PUBLICID,MDID,UNIONID,CXID,BMQFFGZID,BMQID,MZJE,RQ,YFFSL)");
                        sbSet.Append(" values(").Append(publicId);
                        sbSet.Append(" ,").Append(storeId);
                        sbSet.Append(" ,'").Append(safeUnionId).Append("'");
                        sbSet.Append(" ,").Append(appCodeCouponRuleInfo.promId);
                        sbSet.Append(" ,").Append(appCodeCouponRuleInfo.ruleId);
                        sbSet.Append(" ,").Append(appCodeCouponRuleInfo.codeCouponId);
                        sbSet.Append(" ,").Append(appCodeCouponRuleInfo.faceValue.ToString("f2"));
                        // This places the RQ placeholder in the values list so that it matches RQ
                        // after MZJE in the column list.
                        DbUtils.SpellSqlParameter(conn, sbSet, ",", "RQ", "");
                        sbSet.Append(" ,").Append(quantity);
                        sbSet.Append(")");
                        cmd.CommandText = sbSet.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        // The member's row for today exists but is full, so the per-member daily
                        // prompt is returned.
                        msg = appCodeCouponRuleInfo.promptOfSingleMemberEveryDayLimit;
                        return false;
                    }
                }
            }
            // This is reached only after every enabled cap has accepted quantity. msg is still
            // empty here, so the method returns true.
            return (msg.Length == 0);
        }

        /// <summary>
        /// 检查领取码券优惠券活动是否能领取
        /// </summary>
        /// <param name="msg">消息</param>
        /// <param name="cmd">DbCommand</param>
        /// <param name="vipId">会员ID</param>
        /// <param name="quantity">张数</param>
        /// <param name="serverTime">服务器时间</param>
        /// <param name="appCodeCouponRuleInfo">活动详情信息</param>
        /// <param name="storeId">店号</param>
        /// <returns>true:可以领取,false:不可以领取</returns>
        public static bool checkCodeCouponLBLimit(out string msg, DbCommand cmd, int vipId, int quantity, DateTime serverTime, WeChatReceiveCodeCouponInfo appCodeCouponRuleInfo,
                                                        int publicId, string openId, string unionId, DbConnection conn, int storeId)
        {
            // Same contract as above: the method returns false with a prompt when issuing quantity
            // more would pass a limit, and true with an empty msg otherwise.
            msg = string.Empty;
            StringBuilder sbSet = new StringBuilder();
            // One reader variable serves all four blocks. Each reader is closed before the next
            // block runs cmd again.
            DbDataReader r = null;
            string safeUnionId = (unionId ?? string.Empty).Replace("'", "''");

            if (appCodeCouponRuleInfo.limitNumber > 0)
            {
                // The count stays 0 when no row is found, so a key that has never been issued
                // counts as nothing issued.
                int totalUsedQuantity = 0;

                //检查活动码券已经使用数量
                sbSet.Length = 0;
                // This reads WX_BMQFFXZ_LB, which is keyed by LBID and has no face-value filter.
                // It is therefore a different table and key from the WX_BMQFFXZ rows written by
                // conformCodeCouponLimit.
                sbSet.Append("select YFFSL from WX_BMQFFXZ_LB where CXID = ").Append(appCodeCouponRuleInfo.promId);
                sbSet.Append(" and LBID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                sbSet.Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                sbSet.Append(" and PUBLICID=").Append(publicId);
                sbSet.Append(" and MDID=").Append(storeId);
                cmd.CommandText = sbSet.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                r = cmd.ExecuteReader();
                // Only the first row returned is read. If there is none, the count stays 0.
                if (r.Read())
                {
                    // DbUtils.GetInt reads the value in column 0, which is the selected YFFSL.
                    totalUsedQuantity = DbUtils.GetInt(r, 0);
                }
                r.Close();
                // No parameters were bound for this query; clearing here leaves the command empty
                // for the next block.
                cmd.Parameters.Clear();

                // Refuses when the stored count plus quantity would pass the limit. For example,
                // with a limit of 3 and quantity 1, a count of 3 is refused and a count of 2 passes.
                if (appCodeCouponRuleInfo.limitNumber < totalUsedQuantity + quantity)
                {
                    msg = appCodeCouponRuleInfo.promptOfAllLimit;
                    return false;
                }
            }

            if (appCodeCouponRuleInfo.limitNumberOfEveryDay > 0)
            {
                // As in the overall check, the count stays 0 when no row exists for today.
                int todayTotalUsedQuantity = 0;

                //检查码券活动单天已经使用数量
                sbSet.Length = 0;
                // The daily count is read from WX_BMQFFXZ_DAY_LB for the row whose RQ equals the
                // date part of serverTime.
                sbSet.Append("select YFFSL from WX_BMQFFXZ_DAY_LB where CXID = ").Append(appCodeCouponRuleInfo.promId);
                sbSet.Append(" and LBID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                sbSet.Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                sbSet.Append(" and RQ = ");
                DbUtils.SpellSqlParameter(conn, sbSet, "", "RQ", "");
                sbSet.Append(" and PUBLICID=").Append(publicId);
                sbSet.Append(" and MDID=").Append(storeId);
                cmd.CommandText = sbSet.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                // RQ is bound after CommandText is set and before the reader is opened, as the
                // placeholder in the text needs it.
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                r = cmd.ExecuteReader();
                if (r.Read())
                {
                    todayTotalUsedQuantity = DbUtils.GetInt(r, 0);
                }
                r.Close();
                // The RQ parameter is removed here so it does not carry over into the per-member
                // query, which binds none.
                cmd.Parameters.Clear();

                // For example, with a daily limit of 5, a count of 4 and quantity 2, the test 5 <
                // 6 holds and the request is refused. With a count of 3, 5 < 5 is false and the
                // check passes.
                if (appCodeCouponRuleInfo.limitNumberOfEveryDay < todayTotalUsedQuantity + quantity)
                {
                    msg = appCodeCouponRuleInfo.promptOfEveryDayLimit;
                    return false;
                }
            }

            if (appCodeCouponRuleInfo.limitNumberOfSingleMember > 0)
            {
                // The count stays 0 when this member has no row yet.
                int UsedQuantityOfSingleMember = 0;

                //检查码券活动会员已经使用数量
                sbSet.Length = 0;
                // The member is matched by the escaped union id, just as in the write path.
                sbSet.Append("select YFFSL from WX_BMQFFXZ_HY_LB where CXID = ").Append(appCodeCouponRuleInfo.promId);
                sbSet.Append(" and LBID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                sbSet.Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);                
                sbSet.Append(" and PUBLICID=").Append(publicId);
                sbSet.Append(" and UNIONID='").Append(safeUnionId).Append("'");
                sbSet.Append(" and MDID=").Append(storeId);
                cmd.CommandText = sbSet.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                r = cmd.ExecuteReader();
                if (r.Read())
                {
                    UsedQuantityOfSingleMember = DbUtils.GetInt(r, 0);
                }
                r.Close();
                cmd.Parameters.Clear();

                // For example, with a limit of 1 and quantity 1, a member with a count of 0
                // passes, and one with a count of 1 is refused.
                if (appCodeCouponRuleInfo.limitNumberOfSingleMember < UsedQuantityOfSingleMember + quantity)
                {
                    msg = appCodeCouponRuleInfo.promptOfSingleMemberLimit;
                    return false;
                }
            }

            // This check uses both the member key and the date key. The cap is skipped when its
            // limit is zero or less.
            if (appCodeCouponRuleInfo.limitNumberOfSingleMemberEveryDay > 0)
            {
                //检查码券活动会员单天已经使用数量
                int todayUsedQuantityOfSingleMember = 0;                
                sbSet.Length = 0;
                // The count for this member on this day is read from WX_BMQFFXZ_HY_DAY_LB.
                sbSet.Append("select YFFSL from WX_BMQFFXZ_HY_DAY_LB where CXID = ").Append(appCodeCouponRuleInfo.promId);
                sbSet.Append(" and LBID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                sbSet.Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);                
                sbSet.Append(" and RQ = ");
                DbUtils.SpellSqlParameter(conn, sbSet, "", "RQ", "");
                sbSet.Append(" and PUBLICID=").Append(publicId);
                sbSet.Append(" and UNIONID='").Append(safeUnionId).Append("'");
                sbSet.Append(" and MDID=").Append(storeId);
                cmd.CommandText = sbSet.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                // The date part of serverTime is bound to RQ before the reader runs.
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                r = cmd.ExecuteReader();
                if (r.Read())
                {
                    todayUsedQuantityOfSingleMember = DbUtils.GetInt(r, 0);
                }
                r.Close();
                // The parameters are cleared so that the command left to the caller has no RQ
                // still bound.
                cmd.Parameters.Clear();

                // A member already at the daily limit is refused for any quantity above zero.
                if (appCodeCouponRuleInfo.limitNumberOfSingleMemberEveryDay < todayUsedQuantityOfSingleMember + quantity)
                {
                    msg = appCodeCouponRuleInfo.promptOfSingleMemberEveryDayLimit;
                    return false;
                }
            }

            // Every enabled check passed and msg is still empty, so the method returns true.
            return (msg.Length == 0);
        }
    }
}
