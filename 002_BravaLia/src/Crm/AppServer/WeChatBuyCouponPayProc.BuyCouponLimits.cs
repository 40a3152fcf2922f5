/*
 * Enforces purchase limits for buying coupons through WeChat Pay, using four counter tables per
 * coupon family. Each table is keyed by campaign (JLBH) and coupon (YHQID), with one more key:
 * none for the campaign total, RQ for a day, HYKTYPE for a card type, OPENID for one buyer. Each
 * row keeps XDSL for quantity ordered but not yet paid and PAYSL for quantity paid. The check
 * methods only read these sums. conformBuyCouponLimit reserves quantity into XDSL at order time
 * and moves it into PAYSL at payment, and reFundBuyCouponLimit takes quantity back out. All
 * methods share the caller's DbCommand and build SQL as literal text.
 */
using System;
using System.Data.Common;
using System.ServiceModel;
using System.Text;
using System.Linq;
using System.Web;
using BravaLia.Pub;
using LitJson;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;



namespace BravaLia.Crm.AppServer
{
    public partial class WeChatBuyCouponPayProc
    {
        //查询限购数量，true 可以买数量
        private static bool checkBuyCouponLimit(out string msg, DbCommand cmd, int quantity, DateTime serverTime, WeChatPayBuyCouponRule ruleDetail, string openid
             ,bool isSingle = true)
        {
            // Read-only pre-check for the table family without CODE in its name. It tests the
            // campaign total, daily, card-type and, when isSingle is true, per-buyer limits in
            // that order. It stops at the first limit the requested quantity would exceed and
            // returns that limit's message. Nothing is written, so a later reservation can still
            // fail if other orders land between this check and conformBuyCouponLimit.
            msg = string.Empty;

            StringBuilder sb = new StringBuilder();
            DbDataReader rd = null;
            // Values are spliced into the SQL text rather than bound, so parameters left on the
            // shared command from earlier use are cleared.
            cmd.Parameters.Clear();
            // A limit of zero or less means that limit is not enforced, and its table is not
            // queried at all.
            if (ruleDetail.limitNumber > 0)
            {
                int xdsl = 0;//已下单及已购买数量
                sb.Length = 0;
                // Ordered and paid counts are summed because both use up the limit: a reserved but
                // unpaid quantity is held just like a sold one.
                sb.Append("select  XDSL+PAYSL  from WX_BUGCOUPON_LIMIT where JLBH = ").Append(ruleDetail.billId.ToString());
                sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                rd = cmd.ExecuteReader();
                // No row yet for this campaign and coupon leaves the count at zero, so the first
                // buyer is checked against the bare limit.
                if (rd.Read())
                {
                    xdsl = DbUtils.GetInt(rd, 0);
                }
                // The reader is closed before the command is given new SQL and run again on the
                // same connection.
                rd.Close();
                // Example: limit 10, XDSL 3, PAYSL 5. Quantity 3 gives 11 and is refused. Quantity
                // 2 gives exactly 10 and passes, because only a total above the limit fails.
                if (xdsl + quantity > ruleDetail.limitNumber)
                {
                    msg = ruleDetail.limitContent;
                    return false;
                }
            }
            if (ruleDetail.limitNumber_Day > 0)
            {
                int xdsl = 0;//已下单及已购买数量
                sb.Length = 0;
                sb.Append("select  XDSL+PAYSL  from WX_BUGCOUPON_LIMIT_DAY where JLBH = ").Append(ruleDetail.billId.ToString());
                sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                // The server date is appended as eight digits without quotes, so RQ is compared as
                // a number and each day has its own counter row.
                sb.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                rd = cmd.ExecuteReader();
                if (rd.Read())
                {
                    xdsl = DbUtils.GetInt(rd, 0);
                }
                rd.Close();
                if (xdsl + quantity > ruleDetail.limitNumber_Day)
                {
                    // Unlike the other limits, the daily message appends the already-bought,
                    // requested and limit counts after the configured text.
                    msg = ruleDetail.limitContent_Day + "已买数量：" + xdsl.ToString() + "要买数量：" + quantity.ToString() + "限制数量：" + ruleDetail.limitNumber_Day.ToString();
                    
                    return false;
                }
            }
            if (ruleDetail.limitNumber_VipType > 0)
            {
                int xdsl = 0;//已下单及已购买数量
                sb.Length = 0;
                sb.Append("select  XDSL+PAYSL  from WX_BUGCOUPON_HYKTYPELIMIT where JLBH = ").Append(ruleDetail.billId.ToString());
                sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                // The card-type counter is shared by all buyers holding ruleDetail.cardType, not
                // by one buyer.
                sb.Append(" and HYKTYPE=").Append(ruleDetail.cardType.ToString());
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                rd = cmd.ExecuteReader();
                if (rd.Read())
                {
                    xdsl = DbUtils.GetInt(rd, 0);
                }
                rd.Close();
                if (xdsl + quantity > ruleDetail.limitNumber_VipType)
                {
                    msg = ruleDetail.limitContent_VipType;
                    return false;
                }
            }
            //单人数量限制
            if (isSingle)
            {
                // The per-buyer limit is skipped when isSingle is false, even if limitNumberVip is
                // set. The three shared limits above are still checked.
                if (ruleDetail.limitNumberVip > 0)
                {
                    int xdsl = 0;//已下单及已购买数量
                    sb.Length = 0;
                    sb.Append("select  XDSL+PAYSL  from WX_BUGCOUPON_LIMIT_HY where JLBH = ").Append(ruleDetail.billId.ToString());
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                    // openid goes inside a quoted SQL literal, so its single quotes are doubled by
                    // escapeSqlText first.
                    sb.Append(" and OPENID = '").Append(escapeSqlText(openid)).Append("'");
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    rd = cmd.ExecuteReader();
                    if (rd.Read())
                    {
                        xdsl = DbUtils.GetInt(rd, 0);
                    }
                    rd.Close();
                    if (xdsl + quantity > ruleDetail.limitNumberVip)
                    {
                        msg = ruleDetail.limitContentVip;
                        return false;
                    }
                }
            }
            // msg is only filled just before a false return, so reaching this line always yields
            // true.
            return (msg.Length == 0);
        }
        /// <summary>
        /// 			/查询可以下单数量，优惠劵生成记录的同时 把 已发送电子券数量 调整
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="cmd"></param>
        /// <param name="quantity"></param>
        /// <param name="serverTime"></param>
        /// <param name="ruleDetail"></param>
        /// <param name="payType">  0 下单 1 支付</param>
        /// <returns></returns>
        private static bool conformBuyCouponLimit(out string msg, DbCommand cmd, int quantity, DateTime serverTime, WeChatPayBuyCouponRule ruleDetail, int payType, string openid)
        {
            // Reserves or confirms quantity against every active limit. payType 0 adds to XDSL
            // only if XDSL + PAYSL + quantity stays within the limit, creating the counter row on
            // first use. payType 1 moves quantity from XDSL to PAYSL. Limits are processed in a
            // fixed order and the method returns at the first failure. Counters already changed
            // for earlier limits in the same call are not reverted here. Any other payType value
            // changes nothing and returns true.
            msg = string.Empty;
            StringBuilder sb = new StringBuilder();
            // Logs the campaign, total limit and payType to the error log on every call, before
            // any counter is touched.
            CrmAppServerPlatform.WriteErrorLog("WeChatBuyCouponUnifiedorder敖德萨所大所2222:time=" + System.DateTime.Now.ToLongTimeString() + "\r\n ruleDetail.billId=" + ruleDetail.billId.ToString() + ";ruleDetail.limitNumber=" + ruleDetail.limitNumber.ToString() + ";payType=" + payType.ToString() + "\r\n");
            cmd.Parameters.Clear();
            if (ruleDetail.limitNumber > 0)
            {
                #region
                // The limit test sits in the UPDATE's WHERE clause, so checking and incrementing
                // happen in one statement rather than in a separate read followed by a write.
                if (payType == 0)//下单
                {

                    //在这里做扣减： 
                    sb.Length = 0;
                    sb.Append("update WX_BUGCOUPON_LIMIT set XDSL = XDSL + ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId.ToString());
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                    // Example: limit 10, XDSL 3, PAYSL 5, quantity 2. The condition is 3 + 5 + 2
                    // <= 10, so the row matches and XDSL becomes 5.
                    sb.Append(" and XDSL + PAYSL + ").Append(quantity).Append(" <= ").Append(ruleDetail.limitNumber);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    // Zero rows means either no counter row exists yet or the row exists but the
                    // quantity would exceed the limit. The next statement tells these two cases
                    // apart.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        sb.Length = 0;
                        // This update changes no value. It runs only for its row count, which
                        // shows whether a counter row exists for this campaign and coupon.
                        sb.Append("update WX_BUGCOUPON_LIMIT set XDSL = XDSL");
                        sb.Append(" where JLBH=").Append(ruleDetail.billId.ToString());
                        sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            // With no row yet, the only usage is this order, so it is refused when
                            // the quantity alone exceeds the limit.
                            if (quantity > ruleDetail.limitNumber)
                            {
                                msg = ruleDetail.limitContent;
                                return false;
                            }
                            sb.Length = 0;
                            // First order for this campaign and coupon creates the row with this
                            // quantity as ordered. PAYSL is not set here, so the later XDSL +
                            // PAYSL sums depend on the column defaulting to zero rather than null.
                            // A first quantity above the limit is refused before the insert.
                            sb.Append("insert into WX_BUGCOUPON_LIMIT(JLBH,YHQID,XDSL)");
                            sb.Append(" values(").Append(ruleDetail.billId);
                            sb.Append(" ,").Append(ruleDetail.couponId);
                            sb.Append(" ,").Append(quantity);
                            sb.Append(")");
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            // The row exists but the conditional increment matched nothing, so
                            // this order would push the total past the limit.
                            msg = ruleDetail.limitContent;
                            return false;
                        }
                    }
                }
                // At payment the reserved quantity is moved rather than added. XDSL + PAYSL stays
                // the same, so paying never needs a new limit check.
                if (payType == 1)//支付
                {
                    //在这里做扣减： 
                    sb.Length = 0;
                    // Example: XDSL 5, PAYSL 5, quantity 2 becomes XDSL 3, PAYSL 7. The sum stays
                    // 10.
                    sb.Append(" update WX_BUGCOUPON_LIMIT set PAYSL  = PAYSL  + ").Append(quantity).Append(",XDSL = XDSL - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId.ToString());
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                    // The move only happens if at least this quantity is still reserved, so XDSL
                    // can never go negative.
                    sb.Append(" and XDSL>=").Append(quantity);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        // A zero-row result means no matching row or too little reserved quantity,
                        // for example a payment whose order was never reserved here.
                        msg = "活动期内限制数量,冻结数量有误！";
                        return false;
                    }
                }
                #endregion
            }
            // Same reserve-or-insert pattern as the total limit, keyed on the server date. The
            // date passed in decides which day's row is reserved and, at payment, which day's row
            // is moved.
            if (ruleDetail.limitNumber_Day > 0)
            {
                #region
                if (payType == 0) //下单
                {
                    sb.Length = 0;
                    sb.Append("update WX_BUGCOUPON_LIMIT_DAY set XDSL = XDSL + ").Append(quantity).Append(" where JLBH=")
                    .Append(ruleDetail.billId.ToString());
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                    sb.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                    // Example: daily limit 5, XDSL 1, PAYSL 3, quantity 2. The sum is 6, so no row
                    // matches and the order falls through to the existence test below.
                    sb.Append(" and XDSL + PAYSL + ").Append(quantity).Append(" <= ").Append(ruleDetail.limitNumber_Day);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        //在这里做扣减： 
                        sb.Length = 0;
                        sb.Append("update WX_BUGCOUPON_LIMIT_DAY set XDSL = XDSL where JLBH=").Append(ruleDetail.billId.ToString());
                        sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                        sb.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            if (quantity > ruleDetail.limitNumber_Day)
                            {
                                msg = ruleDetail.limitContent_Day;
                                return false;
                            }
                            sb.Length = 0;
                            // A new day's row is inserted with only XDSL set, like the total
                            // counter.
                            sb.Append("insert into WX_BUGCOUPON_LIMIT_DAY(JLBH,YHQID,XDSL,RQ)");
                            sb.Append(" values(").Append(ruleDetail.billId);
                            sb.Append(" ,").Append(ruleDetail.couponId);
                            sb.Append(" ,").Append(quantity);
                            sb.Append(" ,").Append(serverTime.ToString("yyyyMMdd"));
                            sb.Append(")");
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            msg = ruleDetail.limitContent_Day;
                            return false;
                        }
                    }
                }
                if (payType == 1)//支付
                {
                    //在这里做扣减： 
                    sb.Length = 0;
                    sb.Append(" update WX_BUGCOUPON_LIMIT_DAY set PAYSL  = PAYSL  + ").Append(quantity).Append(",XDSL = XDSL - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId.ToString());
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                    sb.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                    sb.Append(" and XDSL>=").Append(quantity);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "活动期内每日限制数量,冻结数量有误！";
                        return false;
                    }
                }
                #endregion
            }
            // Same pattern per card type. Every buyer with the same cardType draws from this one
            // counter.
            if (ruleDetail.limitNumber_VipType > 0)
            {
                #region
                if (payType == 0) //下单
                {
                    sb.Length = 0;
                    sb.Append("update WX_BUGCOUPON_HYKTYPELIMIT set XDSL = XDSL + ").Append(quantity).Append(" where JLBH=")
                    .Append(ruleDetail.billId.ToString());
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                    sb.Append(" and HYKTYPE=").Append(ruleDetail.cardType.ToString());
                    sb.Append(" and XDSL + PAYSL + ").Append(quantity).Append(" <= ").Append(ruleDetail.limitNumber_VipType);

                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        //在这里做扣减： 
                        sb.Length = 0;
                        sb.Append("update WX_BUGCOUPON_HYKTYPELIMIT set XDSL = XDSL where JLBH=").Append(ruleDetail.billId.ToString());
                        sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                        sb.Append(" and HYKTYPE=").Append(ruleDetail.cardType.ToString());
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            if (quantity > ruleDetail.limitNumber_VipType)
                            {
                                msg = ruleDetail.limitContent_VipType;
                                return false;
                            }
                            sb.Length = 0;
                            sb.Append("insert into WX_BUGCOUPON_HYKTYPELIMIT(JLBH,YHQID,XDSL,HYKTYPE)");
                            sb.Append(" values(").Append(ruleDetail.billId);
                            sb.Append(" ,").Append(ruleDetail.couponId);
                            sb.Append(" ,").Append(quantity);
                            sb.Append(" ,").Append(ruleDetail.cardType);
                            sb.Append(")");
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            msg = ruleDetail.limitContent_VipType;
                            return false;
                        }
                    }
                }
                if (payType == 1)//支付
                {
                    //在这里做扣减： 
                    sb.Length = 0;
                    sb.Append(" update WX_BUGCOUPON_HYKTYPELIMIT set PAYSL  = PAYSL  + ").Append(quantity).Append(",XDSL = XDSL - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId.ToString());
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                    sb.Append(" and HYKTYPE=").Append(ruleDetail.cardType.ToString());
                    sb.Append(" and XDSL>=").Append(quantity);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "活动期内卡类型限制数量,冻结数量有误！";
                        return false;
                    }
                }
                #endregion
            }

            // The per-buyer limit has no isSingle switch here, so it is always reserved and moved
            // whenever limitNumberVip is positive. This holds even for callers that skipped it in
            // the check.
            if (ruleDetail.limitNumberVip > 0)
            {
                if (payType == 0) //下单
                {
                    sb.Length = 0;
                    sb.Append("update WX_BUGCOUPON_LIMIT_HY set  XDSL = XDSL + ").Append(quantity).Append(" where JLBH=")
                    .Append(ruleDetail.billId.ToString());
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                    // The same escaped openid must be used in the update, the existence test and
                    // the insert, so all three statements address the same row.
                    sb.Append(" and OPENID = '").Append(escapeSqlText(openid)).Append("'");
                    sb.Append(" and XDSL + PAYSL + ").Append(quantity).Append("<= ").Append(ruleDetail.limitNumberVip);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        //在这里做扣减： 
                        sb.Length = 0;
                        sb.Append(" update WX_BUGCOUPON_LIMIT_HY set XDSL = XDSL where JLBH=").Append(ruleDetail.billId.ToString());
                        sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                        sb.Append(" and OPENID = '").Append(escapeSqlText(openid)).Append("'");
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            if (quantity > ruleDetail.limitNumberVip)
                            {
                                msg = ruleDetail.limitContentVip;
                                return false;
                            }

                            sb.Length = 0;
                            sb.Append("insert into WX_BUGCOUPON_LIMIT_HY(JLBH,OPENID,YHQID,XDSL)");
                            sb.Append(" values(").Append(ruleDetail.billId);
                            sb.Append(" ,'").Append(escapeSqlText(openid)).Append("'");
                            sb.Append(" ,").Append(ruleDetail.couponId);
                            sb.Append(" ,").Append(quantity);
                            sb.Append(")");
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            msg = ruleDetail.limitContentVip;
                            return false;
                        }
                    }
                }
                if (payType == 1)//支付
                {
                    //在这里做扣减： 
                    sb.Length = 0;
                    sb.Append(" update WX_BUGCOUPON_LIMIT_HY set  PAYSL  = PAYSL  + ").Append(quantity).Append(",XDSL = XDSL - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId.ToString());
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                    sb.Append(" and OPENID = '").Append(escapeSqlText(openid)).Append("'");
                    sb.Append(" and XDSL>=").Append(quantity);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "活动期内单人限制数量,冻结数量有误！";
                        return false;
                    }
                }
            }
            // Reaching this point means every active limit succeeded, so msg is still empty and
            // the result is true.
            return (msg.Length == 0);
        }
        //退款 退还 已下订单数量 别指望 ，只有支付成功了的退款数据才进这里
        private static bool reFundBuyCouponLimit(out string msg, DbCommand cmd, int quantity, DateTime serverTime, WeChatPayBuyCouponRule ruleDetail, int payType, string openid)
        {
            // Gives back quantity on refund, guarded in SQL so no counter drops below zero.
            // payType 0 takes quantity off PAYSL and payType 1 takes it off XDSL. Here 0 and 1
            // mean the opposite columns from conformBuyCouponLimit. The method returns at the
            // first guard that matches no row. Counters already reduced for earlier limits stay
            // reduced.
            msg = string.Empty;
            StringBuilder sb = new StringBuilder();
            cmd.Parameters.Clear();
            if (ruleDetail.limitNumber > 0)
            {
                if (payType == 0)//退还已购买数量
                {
                    //在这里做扣减： 
                    sb.Length = 0;
                    sb.Append(" update WX_BUGCOUPON_LIMIT set PAYSL  = PAYSL  - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId.ToString());
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                    // Zero rows means no counter row, or less paid quantity than is being
                    // refunded. Both are reported with the same message.
                    sb.Append(" and PAYSL>=").Append(quantity);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "预存增值电子券退款，冻结数量有误！";
                        return false;
                    }
                }
                // Unlike the pay step of conformBuyCouponLimit, this only lowers XDSL and does not
                // touch PAYSL.
                if (payType == 1)//退还已下单数量
                {
                    //在这里做扣减： 
                    sb.Length = 0;
                    sb.Append(" update WX_BUGCOUPON_LIMIT set XDSL = XDSL - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId.ToString());
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                    sb.Append(" and XDSL>=").Append(quantity);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "预存增值电子券退款，冻结数量有误！";
                        return false;
                    }
                }
            }

            // The daily row reduced is the one for the date of serverTime. The refund therefore
            // only succeeds if that day's row holds enough of the quantity.
            if (ruleDetail.limitNumber_Day > 0)
            {
                if (payType == 0) //退还已购买数量
                {

                    //在这里做扣减： 
                    sb.Length = 0;
                    sb.Append(" update WX_BUGCOUPON_LIMIT_DAY set PAYSL  = PAYSL  - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId.ToString());
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                    sb.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                    sb.Append(" and PAYSL>=").Append(quantity);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "预存增值电子券退款，冻结数量有误！";
                        return false;
                    }

                }
                if (payType == 1)//退还已下单数量
                {
                    //在这里做扣减： 
                    sb.Length = 0;
                    sb.Append(" update WX_BUGCOUPON_LIMIT_DAY set XDSL = XDSL - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId.ToString());
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                    sb.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                    sb.Append(" and XDSL>=").Append(quantity);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "预存增值电子券退款，冻结数量有误！";
                        return false;
                    }
                }
            }
            // Refund for the card-type counter, keyed by ruleDetail.cardType, with the same guards
            // as the total counter.
            if (ruleDetail.limitNumber_VipType > 0)
            {
                if (payType == 0) //退还已购买数量
                {

                    //在这里做扣减： 
                    sb.Length = 0;
                    sb.Append(" update WX_BUGCOUPON_HYKTYPELIMIT set PAYSL  = PAYSL  - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId.ToString());
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                    sb.Append(" and HYKTYPE=").Append(ruleDetail.cardType.ToString());
                    sb.Append(" and PAYSL>=").Append(quantity);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "预存增值电子券退款，冻结数量有误！";
                        return false;
                    }

                }
                if (payType == 1)//退还已下单数量
                {
                    //在这里做扣减： 
                    sb.Length = 0;
                    sb.Append(" update WX_BUGCOUPON_HYKTYPELIMIT set XDSL = XDSL - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId.ToString());
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                    sb.Append(" and HYKTYPE=").Append(ruleDetail.cardType.ToString());
                    sb.Append(" and XDSL>=").Append(quantity);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "预存增值电子券退款，冻结数量有误！";
                        return false;
                    }
                }
            }

            // Unlike checkBuyCouponLimit, the per-buyer counter is always reduced here when
            // limitNumberVip is positive, with no isSingle switch.
            if (ruleDetail.limitNumberVip > 0)
            {
                if (payType == 0) //退还已购买数量
                {
                    //在这里做扣减： 
                    sb.Length = 0;
                    sb.Append(" update WX_BUGCOUPON_LIMIT_HY set  PAYSL  = PAYSL  - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId.ToString());
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                    sb.Append(" and OPENID = '").Append(escapeSqlText(openid)).Append("'");
                    sb.Append(" and PAYSL>=").Append(quantity);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "预存增值电子券退款，冻结数量有误！";
                        return false;
                    }
                }
                if (payType == 1)//退还已下单数量
                {
                    //在这里做扣减： 
                    sb.Length = 0;
                    sb.Append(" update WX_BUGCOUPON_LIMIT_HY set  XDSL = XDSL - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId.ToString());
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                    sb.Append(" and OPENID = '").Append(escapeSqlText(openid)).Append("'");
                    sb.Append(" and XDSL>=").Append(quantity);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "预存增值电子券退款，冻结数量有误！";
                        return false;
                    }
                }
            }
            // Every failure path has already returned false, so this line always returns true.
            return (msg.Length == 0);
        }


        //查询限购数量，true 可以买数量  （通过电子券编号）
        private static bool checkBuyCodeCouponLimit(out string msg, DbCommand cmd, int quantity, DateTime serverTime, WeChatPayBuyCouponRule ruleDetail, string openid
        , bool isSingle = true)
        {
            // Read-only pre-check like checkBuyCouponLimit, but against the WX_BUGCODECOUPON_*
            // counter tables. The daily failure message here is the configured text alone, without
            // counts.
            msg = string.Empty;

            StringBuilder sb = new StringBuilder();
            DbDataReader rd = null;
            cmd.Parameters.Clear();
            if (ruleDetail.limitNumber > 0)
            {
                int xdsl = 0;//已下单及已购买数量
                sb.Length = 0;
                // These tables have the same columns and keys as the other family. Counts in one
                // family never affect limits checked in the other.
                sb.Append("select  XDSL+PAYSL  from WX_BUGCODECOUPON_LIMIT where JLBH = ").Append(ruleDetail.billId.ToString());
                sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                rd = cmd.ExecuteReader();
                if (rd.Read())
                {
                    xdsl = DbUtils.GetInt(rd, 0);
                }
                rd.Close();
                if (xdsl + quantity > ruleDetail.limitNumber)
                {
                    msg = ruleDetail.limitContent;
                    return false;
                }
            }
            if (ruleDetail.limitNumber_Day > 0)
            {
                int xdsl = 0;//已下单及已购买数量
                sb.Length = 0;
                sb.Append("select  XDSL+PAYSL  from WX_BUGCODECOUPON_LIMIT_DAY where JLBH = ").Append(ruleDetail.billId.ToString());
                sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                sb.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                rd = cmd.ExecuteReader();
                if (rd.Read())
                {
                    xdsl = DbUtils.GetInt(rd, 0);
                }
                rd.Close();
                if (xdsl + quantity > ruleDetail.limitNumber_Day)
                {
                    msg = ruleDetail.limitContent_Day;
                    return false;
                }
            }
            if (ruleDetail.limitNumber_VipType > 0)
            {
                int xdsl = 0;//已下单及已购买数量
                sb.Length = 0;
                sb.Append("select  XDSL+PAYSL  from WX_BUGCODECOUPON_HYKTYPELIMIT where JLBH = ").Append(ruleDetail.billId.ToString());
                sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                sb.Append(" and HYKTYPE=").Append(ruleDetail.cardType.ToString());
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                rd = cmd.ExecuteReader();
                if (rd.Read())
                {
                    xdsl = DbUtils.GetInt(rd, 0);
                }
                rd.Close();
                if (xdsl + quantity > ruleDetail.limitNumber_VipType)
                {
                    msg = ruleDetail.limitContent_VipType;
                    return false;
                }
            }
            //单人数量限制
            if (isSingle)
            {
                if (ruleDetail.limitNumberVip > 0)
                {
                    int xdsl = 0;//已下单及已购买数量
                    sb.Length = 0;
                    sb.Append("select  XDSL+PAYSL  from WX_BUGCODECOUPON_LIMIT_HY where JLBH = ").Append(ruleDetail.billId.ToString());
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId.ToString());
                    // The per-buyer query matches OPENID as a quoted literal and is run only when
                    // isSingle is true.
                    sb.Append(" and OPENID = '").Append(escapeSqlText(openid)).Append("'");

                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    rd = cmd.ExecuteReader();
                    if (rd.Read())
                    {
                        xdsl = DbUtils.GetInt(rd, 0);
                    }
                    rd.Close();
                    if (xdsl + quantity > ruleDetail.limitNumberVip)
                    {
                        msg = ruleDetail.limitContentVip;
                        return false;
                    }
                }
            }
            // Always true here, since every exceeded limit has already returned false.
            return (msg.Length == 0);
        }

        //转义SQL字符串中的单引号
        private static string escapeSqlText(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal. For
            // example, a'b becomes a''b. A null input returns null, and StringBuilder.Append then
            // adds nothing, leaving an empty literal in the SQL.
            return value == null ? null : value.Replace("'", "''");
        }

    }
}
