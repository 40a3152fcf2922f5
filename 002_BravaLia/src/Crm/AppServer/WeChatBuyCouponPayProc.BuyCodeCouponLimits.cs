/*
 * Keeps per-coupon purchase-limit counters in four tables (overall, per day, per card type, per
 * openid), each row holding a pending count XDSL and a paid count PAYSL. conformBuyCodeCouponLimit
 * either reserves quantity as pending (payType 0), checking that XDSL + PAYSL stays within the
 * limit, or moves it from pending to paid (payType 1). reFundBuyCodeCouponLimit takes quantity
 * back off PAYSL (payType 0) or XDSL (payType 1). Both methods run their statements on the
 * caller's DbCommand, building the SQL text with every value written inline. They check the limits
 * in a fixed order and stop at the first failure.
 */
using System;
using System.Data.Common;
using System.Text;


using Newtonsoft.Json;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 微信接口
    /// </summary>
    public partial class WeChatBuyCouponPayProc
    {
        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, and turns null
        /// into an empty string. For example O'x becomes O''x. Only openid goes through here; the
        /// numeric values are appended as they are.
        /// </summary>
        private static string sqlText(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

       ///验证限购数量 true：成功 
        private static bool conformBuyCodeCouponLimit(out string msg, DbCommand cmd, int quantity, DateTime serverTime, WeChatPayBuyCouponRule ruleDetail, int payType, string openid)
        {
            // Returns true when every configured limit accepts quantity, and false with msg set
            // otherwise. A limit whose number is 0 or less is skipped. A payType other than 0 or 1
            // runs no statements and returns true.
            msg = string.Empty;

            StringBuilder sb = new StringBuilder();

            // Every statement below has its values written inline, so parameters left on the
            // shared command by earlier use are cleared first.
            cmd.Parameters.Clear();

            //这个优惠券的限购数量中心
            if (ruleDetail.limitNumber > 0)
            {
                // Reserving stock. The increment only happens when the new total stays within
                // limitNumber. For example, with limitNumber 10, XDSL 3 and PAYSL 5, a quantity of
                // 2 gives 3+5+2 = 10 and XDSL becomes 5, while a quantity of 3 gives 11 and
                // matches no row.
                if (payType == 0)
                {

                    sb.Length = 0;
                    sb.Append("update WX_BUGCODECOUPON_LIMIT set XDSL = XDSL + ").Append(quantity).Append(" where JLBH=").Append(ruleDetail.billId);
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sb.Append(" and XDSL + PAYSL + ").Append(quantity).Append(" <= ").Append(ruleDetail.limitNumber);

                    cmd.CommandText = sb.ToString();

                    // The statement text and the current time go to the log before the statement
                    // runs. Each statement below is logged the same way.
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    // Zero affected rows means either that no counter row exists yet for this bill
                    // and coupon, or that the row exists and the limit would be exceeded. The next
                    // statement tells these two cases apart.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        sb.Length = 0;
                        // This update changes nothing. It serves only as an existence probe: its
                        // affected-row count shows whether the row is there.
                        sb.Append("update WX_BUGCODECOUPON_LIMIT set XDSL = XDSL where JLBH=").Append(ruleDetail.billId);
                        sb.Append(" and YHQID=").Append(ruleDetail.couponId);

                        cmd.CommandText = sb.ToString();

                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                        // No row yet, so this is the first order for this coupon. It is inserted
                        // with XDSL = quantity and PAYSL left to its column default. A first
                        // quantity above limitNumber is refused before the insert.
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            if (quantity > ruleDetail.limitNumber)
                            {
                                msg = ruleDetail.limitContent;
                                return false;
                            }
                            sb.Length = 0;
                            sb.Append("insert into WX_BUGCODECOUPON_LIMIT(JLBH,YHQID,XDSL)");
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
                            // The row exists, so the first update failed because XDSL + PAYSL +
                            // quantity would pass limitNumber. The configured limit message is
                            // returned.
                            msg = ruleDetail.limitContent;
                            return false;
                        }

                    }

                }
                else if (payType == 1)
                {
                    // Confirming payment moves quantity from pending to paid, so XDSL + PAYSL
                    // stays the same and the limit check above still holds. For example, XDSL 5
                    // and PAYSL 5 with quantity 2 become XDSL 3 and PAYSL 7.
                    sb.Length = 0;
                    sb.Append(" update WX_BUGCODECOUPON_LIMIT set PAYSL  = PAYSL  + ").Append(quantity).Append(",XDSL = XDSL - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId);
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sb.Append(" and XDSL>=").Append(quantity);

                    cmd.CommandText = sb.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        // Reached when no row exists or when XDSL is below quantity. This means
                        // less was reserved earlier than is now being paid.
                        msg = "活动期冻结数量有误！";
                        return false;
                    }
                }

            }

            //这个优惠券每日的限购数量中心
            if (ruleDetail.limitNumber_Day > 0)
            {
                // Same reserve, probe and insert steps as the overall limit. The row is keyed
                // additionally by the day of serverTime, so each day starts its own count from a
                // fresh row.
                if (payType == 0)
                {

                    sb.Length = 0;
                    sb.Append("update WX_BUGCODECOUPON_LIMIT_DAY set XDSL = XDSL + ").Append(quantity).Append(" where JLBH=").Append(ruleDetail.billId);
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId);
                    // The date is formatted as eight digits and appended without quotes, so RQ is
                    // compared as a number. The insert further down writes it the same way.
                    sb.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                    sb.Append(" and XDSL + PAYSL + ").Append(quantity).Append(" <= ").Append(ruleDetail.limitNumber_Day);

                    cmd.CommandText = sb.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        sb.Length = 0;
                        sb.Append("update WX_BUGCODECOUPON_LIMIT_DAY set XDSL = XDSL where JLBH=").Append(ruleDetail.billId);
                        sb.Append(" and YHQID=").Append(ruleDetail.couponId);
                        sb.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));

                        cmd.CommandText = sb.ToString();

                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            // The first order of the day is refused here when quantity alone
                            // exceeds the daily limit, before any row is created.
                            if (quantity > ruleDetail.limitNumber_Day)
                            {
                                msg = ruleDetail.limitContent_Day;
                                return false;
                            }
                            sb.Length = 0;
                            sb.Append("insert into WX_BUGCODECOUPON_LIMIT_DAY(JLBH,YHQID,XDSL,RQ)");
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
                else if (payType == 1)
                {
                    // The row is found by serverTime's day. The move to paid only matches when
                    // serverTime falls on the same day that the reservation was counted.
                    sb.Length = 0;
                    sb.Append(" update WX_BUGCODECOUPON_LIMIT_DAY set PAYSL  = PAYSL  + ").Append(quantity).Append(",XDSL = XDSL - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId);
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sb.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                    sb.Append(" and XDSL>=").Append(quantity);

                    cmd.CommandText = sb.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "每日冻结数量有误！";
                        return false;
                    }
                }

            }

            //这个优惠券的会员类型的限购数量中心
            if (ruleDetail.limitNumber_VipType > 0)
            {
                // Same steps again, with the row keyed by ruleDetail.cardType instead of a date.
                // The limit is shared by all buyers of that card type.
                if (payType == 0)
                {

                    sb.Length = 0;
                    sb.Append("update WX_BUGCODECOUPON_HYKTYPELIMIT set XDSL = XDSL + ").Append(quantity).Append(" where JLBH=").Append(ruleDetail.billId);
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sb.Append(" and HYKTYPE=").Append(ruleDetail.cardType);
                    sb.Append(" and XDSL + PAYSL + ").Append(quantity).Append(" <= ").Append(ruleDetail.limitNumber_VipType);

                    cmd.CommandText = sb.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        sb.Length = 0;
                        sb.Append("update WX_BUGCODECOUPON_HYKTYPELIMIT set XDSL = XDSL where JLBH=").Append(ruleDetail.billId);
                        sb.Append(" and YHQID=").Append(ruleDetail.couponId);
                        sb.Append(" and HYKTYPE=").Append(ruleDetail.cardType);

                        cmd.CommandText = sb.ToString();

                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            // No row exists for this card type yet. A first quantity above
                            // limitNumber_VipType is refused before the insert.
                            if (quantity > ruleDetail.limitNumber_VipType)
                            {
                                msg = ruleDetail.limitContent_VipType;
                                return false;
                            }
                            sb.Length = 0;
                            sb.Append("insert into WX_BUGCODECOUPON_HYKTYPELIMIT(JLBH,YHQID,XDSL,HYKTYPE)");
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
                else if (payType == 1)
                {
                    sb.Length = 0;
                    sb.Append(" update WX_BUGCODECOUPON_HYKTYPELIMIT set PAYSL  = PAYSL  + ").Append(quantity).Append(",XDSL = XDSL - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId);
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sb.Append(" and HYKTYPE=").Append(ruleDetail.cardType);
                    sb.Append(" and XDSL>=").Append(quantity);

                    cmd.CommandText = sb.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "卡类型冻结数量有误！";
                        return false;
                    }
                }

            }

            //这个优惠券单人的限购数量中心
            if (ruleDetail.limitNumberVip > 0)
            {
                // The per-buyer limit keys the row by openid. Because openid is a string, it is
                // escaped with sqlText and wrapped in quotes in every statement here.
                if (payType == 0)
                {

                    sb.Length = 0;
                    sb.Append("update WX_BUGCODECOUPON_LIMIT_HY set  XDSL = XDSL + ").Append(quantity).Append(" where JLBH=").Append(ruleDetail.billId);
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sb.Append(" and OPENID = '").Append(sqlText(openid)).Append("'");
                    sb.Append(" and XDSL + PAYSL + ").Append(quantity).Append("<= ").Append(ruleDetail.limitNumberVip);

                    cmd.CommandText = sb.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        sb.Length = 0;
                        sb.Append(" update WX_BUGCODECOUPON_LIMIT_HY set XDSL = XDSL where JLBH=").Append(ruleDetail.billId);
                        sb.Append(" and YHQID=").Append(ruleDetail.couponId);
                        sb.Append(" and OPENID = '").Append(sqlText(openid)).Append("'");

                        cmd.CommandText = sb.ToString();

                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            // This is the first purchase by this openid for the coupon. Quantity
                            // alone must not exceed limitNumberVip.
                            if (quantity > ruleDetail.limitNumberVip)
                            {
                                msg = ruleDetail.limitContentVip;
                                return false;
                            }
                            sb.Length = 0;
                            sb.Append("insert into WX_BUGCODECOUPON_LIMIT_HY(JLBH,OPENID,YHQID,XDSL)");
                            sb.Append(" values(").Append(ruleDetail.billId);
                            sb.Append(" ,'").Append(sqlText(openid)).Append("'");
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
                else if (payType == 1)
                {
                    // Moves this buyer's quantity from pending to paid, under the same XDSL >=
                    // quantity guard as the other limits.
                    sb.Length = 0;
                    sb.Append(" update WX_BUGCODECOUPON_LIMIT_HY set  PAYSL  = PAYSL  + ").Append(quantity).Append(",XDSL = XDSL - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId);
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sb.Append(" and OPENID = '").Append(sqlText(openid)).Append("'");
                    sb.Append(" and XDSL>=").Append(quantity);

                    cmd.CommandText = sb.ToString();


                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "单人冻结数量有误！";
                        return false;
                    }
                }

            }


            // Every failure above returns early, so msg is still empty here and the result is
            // true. When a later limit fails, the counters already changed for earlier limits stay
            // changed; this method does not undo them.
            return msg.Length == 0;
        }

        /// <summary>
        /// 编码券退款，解冻限购数量
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="cmd"></param>
        /// <param name="quantity"></param>
        /// <param name="serverTime"></param>
        /// <param name="ruleDetail"></param>
        /// <param name="payType"></param>
        /// <param name="openid"></param>
        /// <returns></returns>
        private static bool reFundBuyCodeCouponLimit(out string msg,DbCommand cmd, int quantity, DateTime serverTime, WeChatPayBuyCouponRule ruleDetail, int payType, string openid)
        {
            // Takes quantity back off the counters for each configured limit. payType 0 lowers the
            // paid count PAYSL and payType 1 lowers the pending count XDSL. No rows are inserted.
            // A missing row or a count smaller than quantity fails with the same message for every
            // limit, and earlier limits stay reduced.
            msg = string.Empty;

            StringBuilder sb = new StringBuilder();

            cmd.Parameters.Clear();

            //这个优惠券的限购数量中心
            if (ruleDetail.limitNumber > 0)
            {
                // Lowers PAYSL only when it covers quantity, so it never goes negative. For
                // example, PAYSL 4 with quantity 3 leaves 1, while quantity 5 matches no row and
                // fails.
                if (payType == 0)
                {

                    sb.Length = 0;
                    sb.Append(" update WX_BUGCODECOUPON_LIMIT set PAYSL  = PAYSL  - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId);
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sb.Append(" and PAYSL>=").Append(quantity);

                    cmd.CommandText = sb.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    // Zero rows means there is no counter row for this bill and coupon, or PAYSL
                    // is below quantity.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "预存增值编码券退款，冻结数量有误！";
                        return false;
                    }
                }
                else if (payType == 1)
                {
                    // Releases a reservation that was never paid by lowering XDSL. The same guard
                    // keeps the count from going below zero.
                    sb.Length = 0;
                    sb.Append(" update WX_BUGCODECOUPON_LIMIT set XDSL = XDSL - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId);
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sb.Append(" and XDSL>=").Append(quantity);

                    cmd.CommandText = sb.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "预存增值编码券退款，冻结数量有误！";
                        return false;
                    }
                }
            }

            //这个优惠券每日的限购数量中心
            if (ruleDetail.limitNumber_Day > 0)
            {
                // The daily row is chosen by serverTime's day. A refund passed a serverTime on a
                // different day than the original order matches another row or none at all.
                if (payType == 0)
                {
                    sb.Length = 0;
                    sb.Append(" update WX_BUGCODECOUPON_LIMIT_DAY set PAYSL  = PAYSL  - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId);
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sb.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                    sb.Append(" and PAYSL>=").Append(quantity);

                    cmd.CommandText = sb.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "预存增值编码券退款，冻结数量有误！";
                        return false;
                    }

                }
                else if (payType == 1)
                {
                    // Pending release for the day row, keyed by the same eight-digit date.
                    sb.Length = 0;
                    sb.Append(" update WX_BUGCODECOUPON_LIMIT_DAY set XDSL = XDSL - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId);
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sb.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                    sb.Append(" and XDSL>=").Append(quantity);

                    cmd.CommandText = sb.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "预存增值编码券退款，冻结数量有误！";
                        return false;
                    }
                }

            }

            //这个优惠券的会员类型的限购数量中心
            if (ruleDetail.limitNumber_VipType > 0)
            {
                // Card-type counters are reduced on the row for ruleDetail.cardType, mirroring how
                // they were raised.
                if (payType == 0)
                {

                    sb.Length = 0;
                    sb.Append(" update WX_BUGCODECOUPON_HYKTYPELIMIT set PAYSL  = PAYSL  - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId);
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sb.Append(" and HYKTYPE=").Append(ruleDetail.cardType);
                    sb.Append(" and PAYSL>=").Append(quantity);

                    cmd.CommandText = sb.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "预存增值编码券退款，冻结数量有误！";
                        return false;
                    }
                }
                else if (payType == 1)
                {

                    // Releases the pending count of the card-type row, again guarded so XDSL
                    // cannot go below zero.
                    sb.Length = 0;
                    sb.Append(" update WX_BUGCODECOUPON_HYKTYPELIMIT set XDSL = XDSL - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId);
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sb.Append(" and HYKTYPE=").Append(ruleDetail.cardType);
                    sb.Append(" and XDSL>=").Append(quantity);

                    cmd.CommandText = sb.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "预存增值编码券退款，冻结数量有误！";
                        return false;
                    }
                }

            }

            //这个优惠券单人的限购数量中心
            if (ruleDetail.limitNumberVip > 0)
            {
                // Per-buyer counters are found by the escaped, quoted openid, the same way they
                // were written when reserving.
                if (payType == 0)
                {

                    sb.Length = 0;
                    sb.Append(" update WX_BUGCODECOUPON_LIMIT_HY set  PAYSL  = PAYSL  - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId);
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sb.Append(" and OPENID = '").Append(sqlText(openid)).Append("'");
                    sb.Append(" and PAYSL>=").Append(quantity);

                    cmd.CommandText = sb.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "预存增值编码券退款，冻结数量有误！";
                        return false;
                    }
                }
                else if (payType == 1)
                {
                    // Lowers this buyer's pending count. The statement fails when less than
                    // quantity is pending.
                    sb.Length = 0;
                    sb.Append(" update WX_BUGCODECOUPON_LIMIT_HY set  XDSL = XDSL - ").Append(quantity);
                    sb.Append(" where JLBH=").Append(ruleDetail.billId);
                    sb.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sb.Append(" and OPENID = '").Append(sqlText(openid)).Append("'");
                    sb.Append(" and XDSL>=").Append(quantity);

                    cmd.CommandText = sb.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "预存增值编码券退款，冻结数量有误！";
                        return false;
                    }

                }
            }

            // As in the reserve method, each failure has already returned, so reaching here means
            // every configured limit was reduced and the result is true.
            return msg.Length == 0;
        }



    }
}
