/*
 * Enforces issue caps for WeChat coupon promotions and participation caps for WeChat surveys
 * against counter tables, and writes the grant or answer records. Each of the two nested classes
 * pairs a checkLimit that only reads the tables with a conformLimit that increments the counters
 * and inserts the records. conformLimit tests each cap again inside its own UPDATE, so its outcome
 * does not rest on an earlier checkLimit call. Every method runs all of its statements on the one
 * DbCommand passed in, rewriting CommandText each time and clearing Parameters before statements
 * that bind dates. A refusal returns false with the reason in msg, and success returns true with
 * msg empty.
 */
using System;
using System.Data.Common;
using System.Text;
using BravaLia.Pub;

namespace BravaLia.Crm.AppServer
{
    public partial class PromProc
    {
        /// <summary>
        /// Doubles each single quote, as SQL string literals require, and passes null through as
        /// null. It is used for the WeChat ids placed between quotes in the nested classes' SQL.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 微信促销类
        /// </summary>
        public class WeChatPromCouponProc
        {
            #region checkLimit 验证是否允许领取优惠券
            /// <summary>
            /// 验证是否允许领取优惠券
            /// </summary>
            /// <param name="msg"></param>
            /// <param name="cmd"></param>
            /// <param name="vipId"></param>
            /// <param name="serverTime"></param>
            /// <param name="bill"></param>
            /// <returns></returns>
            public static bool checkLimit(out string msg, DbCommand cmd, int vipId, DateTime serverTime, WeChatCouponBillItems bill)
            {
                // Checks four caps in a fixed order: whole rule, rule per day, member total and
                // member per day. Each check reads YFFSL from its counter row for this rule, store
                // and coupon. The first cap already reached ends the call with false and that
                // cap's note in msg. A cap counts as reached when the issued count is at least the
                // cap: with limitNumber 100, a count of 99 passes and 100 is refused. A missing
                // counter row reads as 0, and no table is changed.
                msg = string.Empty;
                StringBuilder sb = new StringBuilder();
                DbDataReader dr = null;
                // The shared command may still carry parameters from its caller. This query has
                // none, so they are cleared before it runs.
                cmd.Parameters.Clear();
                //------------
                int ljsl = 0;
                sb.Length = 0;
                sb.Append(" select YFFSL from MOBILE_YHQZX where GZID = ").Append(bill.ruleId);   //活动
                sb.Append(" and MDID=").Append(bill.storeId);   //门店
                sb.Append(" and YHQID=").Append(bill.couponId);   //优惠券
                cmd.CommandText = sb.ToString();
                // The log stamp uses DateTime.Now, while the daily keys below use serverTime, so
                // the two times can differ.
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    // Only this first read copies the count back into the bill. When no counter
                    // row exists yet, receiveCount keeps whatever value it already had.
                    ljsl = DbUtils.GetInt(dr, 0);
                    bill.receiveCount = ljsl; //已发放总数
                }
                // The next query reuses the same command and connection, so each reader is closed
                // before the command runs again.
                dr.Close();
                // A cap of zero or less means no limit, as in conformLimit, so the test is
                // skipped for it.
                if (bill.limitNumber > 0 && bill.limitNumber <= ljsl)
                {
                    msg = bill.limitNote;
                    return false;
                }

                //------------
                cmd.Parameters.Clear();
                // Reset before each read so that a missing row counts as 0. Without it, the
                // previous table's count would be compared with this cap, e.g. a total of 40
                // against a daily cap of 10 would refuse.
                ljsl = 0;
                sb.Length = 0;
                sb.Append(" select YFFSL from MOBILE_YHQZXDAY where GZID = ").Append(bill.ruleId);   //活动
                sb.Append(" and MDID=").Append(bill.storeId);   //门店
                sb.Append(" and YHQID=").Append(bill.couponId);   //优惠券
                // The day key is serverTime as an unquoted eight-digit yyyyMMdd number. Daily
                // counters therefore follow the caller's clock, and a new day simply has no row
                // yet.
                sb.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));   //日期
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    ljsl = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                if (bill.dayOfLimitNumber > 0 && bill.dayOfLimitNumber <= ljsl)
                {
                    msg = bill.dayOfLimitNote;
                    return false;
                }

                //------------
                cmd.Parameters.Clear();
                ljsl = 0;
                sb.Length = 0;
                sb.Append(" select YFFSL from MOBILE_YHQZX_HY where GZID = ").Append(bill.ruleId);   //活动
                sb.Append(" and MDID=").Append(bill.storeId);   //门店
                sb.Append(" and YHQID=").Append(bill.couponId);   //优惠券
                // Per-member counters add HYID, so each member has a separate row per rule, store
                // and coupon.
                sb.Append(" and HYID=").Append(vipId);   //会员
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    ljsl = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                if (bill.limitNumberOfSingleMember > 0 && bill.limitNumberOfSingleMember <= ljsl)
                {
                    msg = bill.limitNoteOfSingleMember;
                    return false;
                }

                //------------
                cmd.Parameters.Clear();
                ljsl = 0;
                sb.Length = 0;
                sb.Append(" select YFFSL from MOBILE_YHQZXDAY_HY where GZID = ").Append(bill.ruleId);   //活动
                sb.Append(" and MDID=").Append(bill.storeId);   //门店
                sb.Append(" and YHQID=").Append(bill.couponId);   //优惠券
                sb.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));   //日期
                sb.Append(" and HYID=").Append(vipId);   //会员
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    ljsl = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                if (bill.dayOfLimitNumberOfSingleMember > 0 && bill.dayOfLimitNumberOfSingleMember <= ljsl)
                {
                    msg = bill.dayOfLimitNoteOfSingleMember;
                    return false;
                }

                // Every refusal has already returned above, so msg is still empty here and the
                // result is true.
                return msg.Length == 0;
            }
            #endregion

            #region conformLimit 扣减规则着限制
            public static bool conformLimit(out string msg, DbCommand cmd, string openId, string unionId, int publicId, int vipId, int seq, DateTime serverTime, WeChatCouponBillItems wxRulePromBill)
            {
                // For each cap above zero, the counter is updated in up to three steps. First a
                // conditional increment runs; if it touched no row, a no-op UPDATE tells a missing
                // row from a full one; a missing row is then inserted starting at 1. A full
                // counter returns false with that cap's note. The four caps run in the same order
                // as in checkLimit, and this method does not undo increments made for earlier caps
                // when a later cap refuses. Only after all caps pass is the grant record inserted
                // into MOBILE_YHQSQJL.
                msg = string.Empty;
                StringBuilder sb = new StringBuilder();
                DbDataReader dr = null;

                #region 1 累计次数
                // A cap of zero or less skips both the test and the counting, so that counter is
                // not kept up to date while the cap is off.
                if (wxRulePromBill.limitNumber > 0) //<= 0 不限制
                {
                    sb.Length = 0;
                    sb.Append("update MOBILE_YHQZX set YFFSL = YFFSL + 1 where GZID=").Append(wxRulePromBill.ruleId);  //活动id
                    sb.Append(" and MDID=").Append(wxRulePromBill.storeId);  //门店id
                    sb.Append(" and YHQID=").Append(wxRulePromBill.couponId);  //优惠券id
                    // The cap sits in the WHERE clause, so testing and incrementing happen in one
                    // statement. With cap 5, a row at 4 becomes 5 and reports one row, while a row
                    // at 5 is left alone and reports zero.
                    sb.Append(" and YFFSL + 1 <= ").Append(wxRulePromBill.limitNumber);   //已发数量+1<=限制数量
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)//0行：没有找到，1行：找到， >1行：找到多条
                    {
                        sb.Length = 0;
                        // YFFSL = YFFSL changes no value. The statement is run only for its
                        // affected-row count, which is zero when no counter row exists for this
                        // key.
                        sb.Append("update MOBILE_YHQZX set YFFSL = YFFSL where GZID=").Append(wxRulePromBill.ruleId);  //活动id
                        sb.Append(" and MDID=").Append(wxRulePromBill.storeId);  //门店id
                        sb.Append(" and YHQID=").Append(wxRulePromBill.couponId);  //优惠券id
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            sb.Length = 0;
                            sb.Append("insert into MOBILE_YHQZX(GZID,MDID,YHQID,YFFSL)");
                            sb.Append(" values(").Append(wxRulePromBill.ruleId);
                            sb.Append(" ,").Append(wxRulePromBill.storeId);
                            sb.Append(" ,").Append(wxRulePromBill.couponId);
                            // A new row starts at 1 for this first grant. The cap is at least 1 on
                            // this path, so that count never exceeds it.
                            sb.Append(" ,1");
                            sb.Append(")");
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            // The row exists but is already at its cap, so this cap refuses and
                            // the counter is left unchanged.
                            msg = wxRulePromBill.limitNote;
                            return false;
                        }
                    }
                }
                #endregion 1 累计次数

                #region 2 每日限制
                if (wxRulePromBill.dayOfLimitNumber > 0) //<= 0 不限制
                {
                    sb.Length = 0;
                    sb.Append("update MOBILE_YHQZXDAY set YFFSL = YFFSL + 1 where GZID=").Append(wxRulePromBill.ruleId);  //活动id
                    sb.Append(" and MDID=").Append(wxRulePromBill.storeId);  //门店id
                    sb.Append(" and YHQID=").Append(wxRulePromBill.couponId);  //优惠券id
                    // The date is part of the key, so the first grant on each new day lands in the
                    // insert branch and starts a fresh daily row.
                    sb.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));   //日期
                    sb.Append(" and YFFSL + 1 <= ").Append(wxRulePromBill.dayOfLimitNumber);   //已发数量+1<=限制数量
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)//0行：没有找到，1行：找到， >1行：找到多条
                    {
                        sb.Length = 0;
                        sb.Append("update MOBILE_YHQZXDAY set YFFSL = YFFSL where GZID=").Append(wxRulePromBill.ruleId);  //活动id
                        sb.Append(" and MDID=").Append(wxRulePromBill.storeId);  //门店id
                        sb.Append(" and YHQID=").Append(wxRulePromBill.couponId);  //优惠券id
                        sb.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));   //日期
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            sb.Length = 0;
                            sb.Append("insert into MOBILE_YHQZXDAY(GZID,MDID,YHQID,YFFSL,RQ)");
                            sb.Append(" values(").Append(wxRulePromBill.ruleId);
                            sb.Append(" ,").Append(wxRulePromBill.storeId);
                            sb.Append(" ,").Append(wxRulePromBill.couponId);
                            sb.Append(" ,1");
                            sb.Append(" ,").Append(serverTime.ToString("yyyyMMdd"));
                            sb.Append(")");
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            msg = wxRulePromBill.dayOfLimitNote;
                            return false;
                        }
                    }
                }
                #endregion 2 每日限制

                #region 3 每人累计次数
                // Same pattern as the totals above, keyed additionally by HYID so each member
                // counts separately.
                if (wxRulePromBill.limitNumberOfSingleMember > 0) //<= 0 不限制
                {
                    sb.Length = 0;
                    sb.Append("update MOBILE_YHQZX_HY set YFFSL = YFFSL + 1 where GZID=").Append(wxRulePromBill.ruleId);  //活动id
                    sb.Append(" and MDID=").Append(wxRulePromBill.storeId);  //门店id
                    sb.Append(" and YHQID=").Append(wxRulePromBill.couponId);  //优惠券id
                    sb.Append(" and YFFSL + 1 <= ").Append(wxRulePromBill.limitNumberOfSingleMember);   //已发数量+1<=限制数量
                    sb.Append(" and HYID=").Append(vipId);   //会员id
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)//0行：没有找到，1行：找到， >1行：找到多条
                    {
                        sb.Length = 0;
                        sb.Append("update MOBILE_YHQZX_HY set YFFSL = YFFSL where GZID=").Append(wxRulePromBill.ruleId);  //活动id
                        sb.Append(" and MDID=").Append(wxRulePromBill.storeId);  //门店id
                        sb.Append(" and YHQID=").Append(wxRulePromBill.couponId);  //优惠券id
                        sb.Append(" and HYID=").Append(vipId);   //会员id
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            sb.Length = 0;
                            sb.Append("insert into MOBILE_YHQZX_HY(GZID,MDID,YHQID,YFFSL,HYID)");
                            sb.Append(" values(").Append(wxRulePromBill.ruleId);
                            sb.Append(" ,").Append(wxRulePromBill.storeId);
                            sb.Append(" ,").Append(wxRulePromBill.couponId);
                            sb.Append(" ,1");
                            sb.Append(" ,").Append(vipId);
                            sb.Append(")");
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            msg = wxRulePromBill.limitNoteOfSingleMember;
                            return false;
                        }
                    }
                }
                #endregion 3 每人累计次数

                #region 4 每人每日限制
                // Same pattern again, keyed by rule, store, coupon, member and day together.
                if (wxRulePromBill.dayOfLimitNumberOfSingleMember > 0) //<= 0 不限制
                {
                    sb.Length = 0;
                    sb.Append("update MOBILE_YHQZXDAY_HY set YFFSL = YFFSL + 1 where GZID=").Append(wxRulePromBill.ruleId);  //活动id
                    sb.Append(" and MDID=").Append(wxRulePromBill.storeId);  //门店id
                    sb.Append(" and YHQID=").Append(wxRulePromBill.couponId);  //优惠券id
                    sb.Append(" and YFFSL + 1 <= ").Append(wxRulePromBill.dayOfLimitNumberOfSingleMember);   //已发数量+1<=限制数量
                    sb.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));   //日期
                    sb.Append(" and HYID=").Append(vipId);   //会员id
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)//0行：没有找到，1行：找到， >1行：找到多条
                    {
                        sb.Length = 0;
                        sb.Append("update MOBILE_YHQZXDAY_HY set YFFSL = YFFSL where GZID=").Append(wxRulePromBill.ruleId);  //活动id
                        sb.Append(" and MDID=").Append(wxRulePromBill.storeId);  //门店id
                        sb.Append(" and YHQID=").Append(wxRulePromBill.couponId);  //优惠券id
                        sb.Append(" and HYID=").Append(vipId);   //会员id
                        sb.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));   //日期
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            sb.Length = 0;
                            sb.Append("insert into MOBILE_YHQZXDAY_HY(GZID,MDID,YHQID,YFFSL,HYID,RQ)");
                            sb.Append(" values(").Append(wxRulePromBill.ruleId);
                            sb.Append(" ,").Append(wxRulePromBill.storeId);
                            sb.Append(" ,").Append(wxRulePromBill.couponId);
                            sb.Append(" ,1");
                            sb.Append(" ,").Append(vipId);
                            sb.Append(" ,").Append(serverTime.ToString("yyyyMMdd"));
                            sb.Append(")");
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            msg = wxRulePromBill.dayOfLimitNoteOfSingleMember;
                            return false;
                        }
                    }
                }
                #endregion 4 每人每日限制

                #region 5 发放
                // Cleared because the grant insert binds DJSJ and SYJSRQ by name and must not
                // carry parameters left on the command.
                cmd.Parameters.Clear();

                sb.Length = 0;
                sb.Append(" insert into MOBILE_YHQSQJL");
                sb.Append(" (JLBH,GZID,YHQID,HYID,GZJLBH,DJSJ,JE,SYJSRQ,MDID,HYKTYPE,UNIONID,OPENID,PUBLICID");
                // seq, supplied by the caller, becomes JLBH, the record number of this grant.
                sb.Append(" )values(").Append(seq);//
                sb.Append(" ,").Append(wxRulePromBill.ruleId);  //活动id
                sb.Append(" ,").Append(wxRulePromBill.couponId);  //优惠券id
                sb.Append(" ,").Append(vipId);//会员id
                sb.Append(" ,").Append(wxRulePromBill.billId);    // 规则jlbh
                // The DJSJ and SYJSRQ slots are written with SpellSqlParameter and filled by the
                // parameters added below under the same names. A renamed slot must be renamed in
                // both places.
                DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "DJSJ", "");  //登记日期
                sb.Append(" ,").Append(wxRulePromBill.amount);    // 优惠券金额
                DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "SYJSRQ", "");  //结束日期
                sb.Append(" ,").Append(wxRulePromBill.storeId);   // 门店id
                sb.Append(" ,").Append(wxRulePromBill.vipType);   // 会员卡类型
                // unionId and openId are text, so they are quoted with their quotes doubled. The
                // numeric ids are appended bare.
                sb.Append(" ,'").Append(EscapeSqlText(unionId)).Append("'");   //唯一表示微信用户帐号
                sb.Append(" ,'").Append(EscapeSqlText(openId)).Append("'");   //唯一表示微信用户帐号
                sb.Append(" ,").Append(publicId);
                sb.Append(")");
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                // DJSJ takes serverTime and SYJSRQ takes the bill's validDate. Both are added
                // after CommandText is set and before the statement executes.
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", serverTime);
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "SYJSRQ", wxRulePromBill.validDate);

                cmd.ExecuteNonQuery();
                #endregion 5 发放

                // No path reaching this line sets msg, so a completed grant returns true.
                return msg.Length == 0;
            }
            #endregion
        }

        /// <summary>
        /// 微信促销类
        /// </summary>
        public class WeChatPromDCProc
        {
            #region checkLimit 验证是否允许参加问卷
            /// <summary>
            /// 验证是否允许参加问卷
            /// </summary>
            /// <param name="msg"></param>
            /// <param name="cmd"></param>
            /// <param name="openId"></param>
            /// <param name="unionId"></param>
            /// <param name="publicId"></param>
            /// <param name="serverTime"></param>
            /// <param name="DCBill"></param>
            /// <returns></returns>
            public static bool checkLimit(out string msg, DbCommand cmd, String openId, String unionId, int publicId, DateTime serverTime, BravaLia.Crm.AppRule.WeiXinDCRuleBill DCBill)
            {
                // Makes two read-only tests for a survey. The first asks whether the participant
                // count in MOBILE_DCZX for this BillId has reached LimitNumber. The second asks
                // whether MOBILE_DCJL already holds a record for this BillId and unionId. A cap of
                // zero or less skips the first test, and a missing count row reads as 0.
                msg = string.Empty;
                StringBuilder sb = new StringBuilder();
                DbDataReader dr = null;

                cmd.Parameters.Clear();
                int ljsl = 0;
                sb.Length = 0;
                // Survey counters are keyed by the rule's BillId alone, with no store, coupon or
                // member column.
                sb.Append("select YFFSL from MOBILE_DCZX where JLBH = ").Append(DCBill.BillId);
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    ljsl = DbUtils.GetInt(dr, 0);
                }
                // With LimitNumber 50, a stored count of 50 refuses and 49 allows, the same
                // comparison used for the coupon caps.
                dr.Close();
                //检查是否有剩余数量
                if (DCBill.LimitNumber > 0 && DCBill.LimitNumber <= ljsl)
                {
                    msg = "本次活动参与人数已达上限，敬请期待下次活动！";
                    return false;
                }

                //检查该用户是否当前已经完成
                int isCompleted = 0;
                sb.Length = 0;
                // Within this survey, the completion test is keyed by unionId only, not by openId
                // or a member id.
                sb.Append("select JLBH from MOBILE_DCJL where DJJLBH = ").Append(DCBill.BillId).Append(" and UNIONID='").Append(EscapeSqlText(unionId)).Append("'");
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    // The existing record's JLBH serves as the flag. The user counts as done only
                    // when that value is above zero, so no row, or a JLBH of 0, lets the call
                    // pass.
                    isCompleted = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                if (isCompleted > 0)
                {
                    msg = "本次活动您已经完成！敬请期待下次活动！";
                    return false;
                }
                // msg is still empty at this point, so the result is true.
                return msg.Length == 0;
            }
            #endregion

            #region conformLimit 扣减规则着限制
            public static bool conformLimit(out string msg, DbCommand cmd, String openId, String unionId, int publicId, int VipId
                                                            , int seq, DateTime serverTime, BravaLia.Crm.AppRule.WeiXinDCRuleBill wxRulePromBill, WeChatSubmitSurveyInfo prize)
            {
                // First counts the participant against LimitNumber, using the same increment,
                // no-op update and insert steps as the coupon caps. It then checks MOBILE_DCJL for
                // this unionId and survey. If no record exists, it inserts the answer header under
                // seq and one MOBILE_DCJLITEM row per answer; otherwise it returns false. The
                // participant count is incremented before that check, and this method does not
                // undo it.
                msg = string.Empty;
                StringBuilder sb = new StringBuilder();
                DbDataReader dr = null;
                //更新问卷已完成数量
                if (wxRulePromBill.LimitNumber > 0) //<= 0 不限制
                {
                    sb.Length = 0;
                    sb.Append("update MOBILE_DCZX set YFFSL = YFFSL + 1 where JLBH=").Append(wxRulePromBill.BillId);  //活动id
                    sb.Append(" and YFFSL + 1 <= ").Append(wxRulePromBill.LimitNumber);   //已发数量+1<=限制数量
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)//0行：没有找到，1行：找到， >1行：找到多条
                    {
                        sb.Length = 0;
                        // A no-op update, run only to learn from its row count whether the
                        // survey's counter row exists.
                        sb.Append("update MOBILE_DCZX set YFFSL = YFFSL where JLBH=").Append(wxRulePromBill.BillId);  //活动id
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            sb.Length = 0;
                            sb.Append("insert into MOBILE_DCZX(JLBH,YFFSL)");
                            // The first participant of a survey creates the counter row at 1,
                            // which is within any cap above zero.
                            sb.Append(" values(").Append(wxRulePromBill.BillId);
                            sb.Append(" ,1");
                            sb.Append(")");
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            msg = "本次活动参与人数已达上限，敬请期待下次活动！";
                            return false;
                        }
                    }
                }


                //检查该用户是否当前已经完成
                sb.Length = 0;
                // Another no-op UPDATE used only for its affected-row count. Zero means this
                // unionId has no record for the survey yet.
                sb.Append("update MOBILE_DCJL set JLBH=JLBH where UNIONID='").Append(EscapeSqlText(unionId)).Append("' and DJJLBH=").Append(wxRulePromBill.BillId);
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                if (cmd.ExecuteNonQuery() == 0)//0行：没有找到，1行：找到， >1行：找到多条
                {
                    int row = 0;

                    // Cleared because the header insert binds RQ, DJSJ and LJYXQ by name.
                    cmd.Parameters.Clear();

                    sb.Length = 0;
                    sb.Append(" insert into MOBILE_DCJL");
                    sb.Append(" (JLBH,RQ,DJSJ,DJJLBH,HYID,LBID,LJYXQ");
                    sb.Append(" ,OPENID,UNIONID,PUBLICID) values(").Append(seq);
                    DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "RQ", "");  //登记日期    
                    DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "DJSJ", "");  //登记日期  
                    sb.Append(",").Append(wxRulePromBill.BillId);
                    sb.Append(",").Append(VipId);
                    // LBID takes iGiftGroupId and LJYXQ takes PrizeValidDate. Both come from the
                    // rule bill, not from the submitted answers.
                    sb.Append(",").Append(wxRulePromBill.iGiftGroupId);
                    DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "LJYXQ", "");  //登记日期  

                    sb.Append(",'").Append(EscapeSqlText(openId)).Append("'");   //唯一表示微信用户帐号
                    sb.Append(",'").Append(EscapeSqlText(unionId)).Append("'");   //唯一表示微信用户帐号
                    sb.Append(",").Append(publicId);
                    sb.Append(")");
                    cmd.CommandText = sb.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    // RQ receives only the date part of serverTime (time at midnight), while DJSJ
                    // keeps the full time.
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", serverTime);
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "LJYXQ", wxRulePromBill.PrizeValidDate);

                    row = cmd.ExecuteNonQuery();//判断记录是否保存成功
                    // Answers are written only when the header insert reports exactly one row.
                    // Otherwise msg is set, and the final return yields false.
                    if (row == 1)
                    {
                        //将问卷答案保存到DCJLITEM中
                        for (int i = 0; i < prize.items.Count; i++)
                        {
                            // Each answer becomes one row keyed by seq, with its questionId and
                            // contentId. An empty items list writes no rows, and a null prize
                            // throws on reaching the loop, after the header is inserted.
                            // Parameters are cleared each pass so the header's date parameters are
                            // not sent with these parameterless inserts.
                            cmd.Parameters.Clear();
                            sb.Length = 0;
                            sb.Append(" insert into MOBILE_DCJLITEM(JLBH, ID,NRID)");
                            sb.Append(" values(").Append(seq);
                            sb.Append(" ,").Append(prize.items[i].questionId);
                            sb.Append(" ,").Append(prize.items[i].contentId);
                            sb.Append(" )");
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        // Setting this message is what makes the final return false.
                        msg = "保存错误！";
                    }
                }
                else
                {
                    msg = "本次活动您已经完成！敬请期待下次活动！";
                    return false;
                }

                // True only when neither the cap nor the header insert set a message.
                return msg.Length == 0;
            }
            #endregion
        }

    }
}
