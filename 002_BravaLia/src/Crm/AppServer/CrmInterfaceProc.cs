/*
 * Refunds WeChat-paid orders for electronic coupons, code coupons and coupon packages. Each public
 * method opens the CRMDB connection and reads the order by condition.code. It then checks the
 * amount, the card owner, the order status and the coupon balances held in the CRM. If those pass,
 * one database transaction releases the purchase-limit counters, marks the payment record, copies
 * it into the temp and processing tables, and takes back or voids the coupons. The WeChat refund
 * is requested only when all of that left msg empty and refundType is not 1; the transaction
 * commits only on a confirmed full refund. Failures come back through AppInterfaceData as
 * apiStatus 1 with the message in info.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Web;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Linq;

using EVVONEX.Pub;
using BravaLia.Pub;

using LitJson;
using System.Data.SqlClient;
using BravaLia.Crm.WeChatPay;

using Newtonsoft.Json;

using System.Data.Common;
using System.Data.OleDb;
using System.Web.UI;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Holds only static members plus one nested request type, and nothing is kept between calls.
    /// Each refund builds its own connection, command, reader and string builder, and closes the
    /// connection in its own finally block.
    /// </summary>
    public class CrmInterfaceProc
    {
        /// <summary>
        /// Doubles every single quote so the value can sit between quotes in the concatenated SQL.
        /// For example ab'c becomes ab''c, so the literal reads 'ab''c'. A null input comes back as
        /// null.
        /// </summary>
        private static string SqlQuote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>限制退券
        /// </summary>
        private static bool reFundBuyCouponLimit(out string msg, DbCommand cmd, int quantity, DateTime serverTime,
            WeChatBuyCouponPayProc.WeChatPayBuyCouponRule ruleDetail,string openid)
        {
            // Gives the bought quantity back to each purchase-limit counter that the rule enables:
            // total, daily, per card type and per member, each when its limit number is above
            // zero. It does this by subtracting quantity from PAYSL. Every UPDATE runs on the
            // caller's command and therefore inside the caller's transaction. The first counter
            // that cannot be lowered stops the method with msg set, so earlier decrements rely on
            // the caller rolling back when msg is not empty.
            msg = string.Empty;
            StringBuilder builder = new StringBuilder();
            // Drops any parameters the caller left on the shared command, since every UPDATE here
            // is plain text and binds none.
            cmd.Parameters.Clear();
            // Overall limit for this rule bill and coupon. Example: PAYSL 10 with quantity 3
            // leaves 7. PAYSL 2 with quantity 3 matches no row because of the PAYSL>=quantity
            // guard, so the method fails instead of storing -1.
            if (ruleDetail.limitNumber > 0)//券次
            {
                builder.Length = 0;
                builder.Append(" update WX_BUGCOUPON_LIMIT set PAYSL  = PAYSL  - ").Append(quantity);
                builder.Append(" where JLBH=").Append(ruleDetail.billId);
                builder.Append(" and YHQID=").Append(ruleDetail.couponId);
                builder.Append(" and PAYSL>=").Append(quantity);
                cmd.CommandText = builder.ToString();
                // Each statement is written to the SQL log before it runs, so a failed decrement
                // can be matched to its exact text.
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                // Zero affected rows means either that no counter row exists for this bill and
                // coupon or that its PAYSL is below quantity. The method returns here with the
                // frozen-quantity message, so later limits are not touched.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    msg = "冻结数量有误！";
                    return false;
                }
            }
            // Daily limit: the counter row is picked by bill, coupon and day, so only the row of
            // one calendar day is lowered.
            if (ruleDetail.limitNumber_Day > 0)//券次
            {
                builder.Length = 0;
                builder.Append(" update WX_BUGCOUPON_LIMIT_DAY set PAYSL  = PAYSL  - ").Append(quantity);
                builder.Append(" where JLBH=").Append(ruleDetail.billId);
                builder.Append(" and YHQID=").Append(ruleDetail.couponId);
                // The day key is the date part of serverTime in yyyyMMdd form, appended without
                // quotes. The refund methods pass the order's payTime here, so the counter of the
                // purchase day is restored, not the counter of the refund day.
                builder.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                builder.Append(" and PAYSL>=").Append(quantity);
                cmd.CommandText = builder.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                if (cmd.ExecuteNonQuery() == 0)
                {
                    msg = "冻结数量有误！";
                    return false;
                }
            }
            // Card-type limit: the row is picked by ruleDetail.cardType. The refund methods fill
            // that from the order's HYKTYPE, so the card type used at purchase gets its count
            // back.
            if (ruleDetail.limitNumber_VipType > 0)//会员卡购买
            {
                builder.Length = 0;
                builder.Append(" update WX_BUGCOUPON_HYKTYPELIMIT set PAYSL  = PAYSL  - ").Append(quantity);
                builder.Append(" where JLBH=").Append(ruleDetail.billId);
                builder.Append(" and YHQID=").Append(ruleDetail.couponId);
                builder.Append(" and HYKTYPE=").Append(ruleDetail.cardType);
                builder.Append(" and PAYSL>=").Append(quantity);
                cmd.CommandText = builder.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                if (cmd.ExecuteNonQuery() == 0)
                {
                    msg = "冻结数量有误！";
                    return false;
                }
            }
            // Per-member limit: the row is picked by the buyer's openid, placed between quotes. A
            // row that belongs to a different openid is not matched, and the method fails.
            if (ruleDetail.limitNumberVip > 0)//普通会员购买
            {
                builder.Length = 0;
                builder.Append(" update WX_BUGCOUPON_LIMIT_HY set  PAYSL  = PAYSL  - ").Append(quantity);
                builder.Append(" where JLBH=").Append(ruleDetail.billId);
                builder.Append(" and YHQID=").Append(ruleDetail.couponId);
                builder.Append(" and OPENID = '").Append(openid).Append("'");
                builder.Append(" and PAYSL>=").Append(quantity);
                cmd.CommandText = builder.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                if (cmd.ExecuteNonQuery() == 0)
                {
                    msg = "冻结数量有误！";
                    return false;
                }
            }
            // Every failure above returns early, so msg is still empty here and the result is
            // true. That includes the case where no limit is enabled and no statement ran.
            return msg.Length == 0;
        }

        /// <summary>限制退券
        /// </summary>
        private static bool reFundBuyCodeCouponLimit(out string msg, DbCommand cmd, int quantity, DateTime serverTime,
            WeChatBuyCouponPayProc.WeChatPayBuyCouponRule ruleDetail,int payType,string openid)
        {
            // Does the same counter release for code coupons against the WX_BUGCODECOUPON_*
            // tables, but payType chooses the column. With 0, PAYSL is lowered; with 1, XDSL is
            // lowered. Each is guarded by column>=quantity. The refund methods in this file always
            // pass 0. Like the electronic-coupon helper, it stops at the first counter that cannot
            // be lowered and leaves rollback to the caller.
            msg = string.Empty;
            StringBuilder builder = new StringBuilder();
            cmd.Parameters.Clear();
            if (ruleDetail.limitNumber > 0)//券次
            {
                // A payType of 0 selects PAYSL and 1 selects XDSL. The same choice repeats for
                // every limit below. Any other payType skips the limit without failing, so the
                // method then returns true having changed nothing.
                if (payType == 0)
                {
                    builder.Length = 0;
                    builder.Append(" update WX_BUGCODECOUPON_LIMIT set PAYSL  = PAYSL  - ").Append(quantity);
                    builder.Append(" where JLBH=").Append(ruleDetail.billId);
                    builder.Append(" and YHQID=").Append(ruleDetail.couponId);
                    builder.Append(" and PAYSL>=").Append(quantity);
                    cmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "冻结数量有误！";
                        return false;
                    }
                }
                else if (payType == 1)
                {
                    builder.Length = 0;
                    // XDSL is guarded the same way as PAYSL. XDSL>=quantity in the WHERE clause
                    // keeps the counter from dropping below zero, and a zero row count fails the
                    // method.
                    builder.Append(" update WX_BUGCODECOUPON_LIMIT set XDSL = XDSL - ").Append(quantity);
                    builder.Append(" where JLBH=").Append(ruleDetail.billId);
                    builder.Append(" and YHQID=").Append(ruleDetail.couponId);
                    builder.Append(" and XDSL>=").Append(quantity);
                    cmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "冻结数量有误！";
                        return false;
                    }
                }
            }
            // Daily code-coupon limit, keyed by the yyyyMMdd form of serverTime. Callers pass the
            // order's payTime, so the purchase day's counter is the one lowered.
            if (ruleDetail.limitNumber_Day > 0)//券次
            {
                if (payType == 0)
                {
                    builder.Length = 0;
                    builder.Append(" update WX_BUGCODECOUPON_LIMIT_DAY set PAYSL  = PAYSL  - ").Append(quantity);
                    builder.Append(" where JLBH=").Append(ruleDetail.billId);
                    builder.Append(" and YHQID=").Append(ruleDetail.couponId);
                    builder.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                    builder.Append(" and PAYSL>=").Append(quantity);
                    cmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "冻结数量有误！";
                        return false;
                    }
                }
                else if (payType == 1)
                {
                    builder.Length = 0;
                    builder.Append(" update WX_BUGCODECOUPON_LIMIT_DAY set XDSL = XDSL - ").Append(quantity);
                    builder.Append(" where JLBH=").Append(ruleDetail.billId);
                    builder.Append(" and YHQID=").Append(ruleDetail.couponId);
                    builder.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                    builder.Append(" and XDSL>=").Append(quantity);
                    cmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "冻结数量有误！";
                        return false;
                    }
                }
            }
            // Card-type code-coupon limit, matched on ruleDetail.cardType, which the callers set
            // from the order's HYKTYPE.
            if (ruleDetail.limitNumber_VipType > 0)//会员卡购买
            {
                if (payType == 0)
                {
                    builder.Length = 0;
                    builder.Append(" update WX_BUGCODECOUPON_HYKTYPELIMIT set PAYSL  = PAYSL  - ").Append(quantity);
                    builder.Append(" where JLBH=").Append(ruleDetail.billId);
                    builder.Append(" and YHQID=").Append(ruleDetail.couponId);
                    builder.Append(" and HYKTYPE=").Append(ruleDetail.cardType);
                    builder.Append(" and PAYSL>=").Append(quantity);
                    cmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "冻结数量有误！";
                        return false;
                    }
                }
                else if (payType == 1)
                {
                    builder.Length = 0;
                    builder.Append(" update WX_BUGCODECOUPON_HYKTYPELIMIT set XDSL = XDSL - ").Append(quantity);
                    builder.Append(" where JLBH=").Append(ruleDetail.billId);
                    builder.Append(" and YHQID=").Append(ruleDetail.couponId);
                    builder.Append(" and HYKTYPE=").Append(ruleDetail.cardType);
                    builder.Append(" and XDSL>=").Append(quantity);
                    cmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "冻结数量有误！";
                        return false;
                    }
                }
            }
            // Per-member code-coupon limit, matched on the buyer's openid. As with the other
            // limits, a missing row or a too-small count sets msg and returns false.
            if (ruleDetail.limitNumberVip > 0)//普通会员购买
            {
                if (payType == 0)
                {
                    builder.Length = 0;
                    builder.Append(" update WX_BUGCODECOUPON_LIMIT_HY set  PAYSL  = PAYSL  - ").Append(quantity);
                    builder.Append(" where JLBH=").Append(ruleDetail.billId);
                    builder.Append(" and YHQID=").Append(ruleDetail.couponId);
                    builder.Append(" and OPENID = '").Append(openid).Append("'");
                    builder.Append(" and PAYSL>=").Append(quantity);
                    cmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "冻结数量有误！";
                        return false;
                    }
                }
                else if (payType == 1)
                {
                    builder.Length = 0;
                    builder.Append(" update WX_BUGCODECOUPON_LIMIT_HY set  XDSL = XDSL - ").Append(quantity);
                    builder.Append(" where JLBH=").Append(ruleDetail.billId);
                    builder.Append(" and YHQID=").Append(ruleDetail.couponId);
                    builder.Append(" and OPENID = '").Append(openid).Append("'");
                    builder.Append(" and XDSL>=").Append(quantity);
                    cmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "冻结数量有误！";
                        return false;
                    }
                }
            }
            // Reached only when no statement failed, so msg is empty and the method returns true.
            return msg.Length == 0;
        }

        /// <summary>钱买卡券订单退款
        /// </summary>
        public static void CrmSubmitBuyCouponOrderRefund(out CrmInterface AppInterfaceData,CrmPayRefundcondition  condition, CrmHtml5Interface AppHtml5InterfaceData)
        {
            // Handles refunds of single electronic-coupon and code-coupon orders. The reads and
            // checks all run before the transaction starts, so a rejected request leaves the
            // database unchanged. Only the transaction part writes anything. AppInterfaceData is
            // created at once so every exit path returns an object; apiStatus and info are
            // assigned only on failure paths in this method.
            string msg = string.Empty;
            int code = 0;
            AppInterfaceData = new CrmInterface();
            // The timestamp is set before anything can fail, so error responses carry it as well.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string tmpstr = string.Empty;
            // One connection and one command serve every query and the transaction. Each reader
            // has to be closed before the command runs again, which is why every read block ends
            // with dr.Close().
            DbConnection connection = DbConnManager.GetDbConnection("CRMDB");

            DbCommand cmd = connection.CreateCommand();
            DbDataReader dr = null;
            StringBuilder builder = new StringBuilder();
            // Opening gets its own try block, so a connection failure is logged and returned
            // before the main try block and its finally are entered.
            try
            {
                connection.Open();
            }

            catch (Exception  ex)
            {
                msg = "微信服务处理出错";
                // Both branches give the caller the same message. A MyDbException logs only its
                // own message, while other exceptions also append the command text to the log
                // line.
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    tmpstr = msg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    tmpstr = msg + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("CrmSubmitBuyCouponOrderRefund:unionid=" + condition.code + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + tmpstr + "\r\n");
                return;
            }
            try
            {
                
                // These locals start at zero or MinValue and are filled by whichever detail query
                // matches the order type. If no query matches, they keep those starting values,
                // and status 0 is later reported as an unknown order.
                WeChatBuyCouponPayProc.NoPaymentOrder noPayment = new WeChatBuyCouponPayProc.NoPaymentOrder();
                int billId = 0;
                int cardType = 0;
                int couponId = 0;
                int qty = 0;
                int vipId = 0;
                int shopId = 0;
                double setMoney = 0;
                int status = 0;
                DateTime dueTime = DateTime.MinValue;
                DateTime payTime = DateTime.MinValue;
                int puborid = 0;
                int dotype = 0;
                //查询付款记录表
                builder.Length = 0;
                // The first query reads only CLLX, the order type, for the code. That value picks
                // the detail query. If no row exists, dotype stays 0 and no detail query runs.
                builder.Append(" select a.CLLX from  WX_PAYJL a");
                builder.Append(" where a.CODE='").Append(SqlQuote(condition.code)).Append("'");
                cmd.CommandText = builder.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    // The type is stored in both dotype and noPayment.payType. Later branches test
                    // either one; both hold the same CLLX value because the detail query reads
                    // CLLX again.
                    dotype = noPayment.payType = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                cmd.Parameters.Clear();
                //读取参数配置
                CrmConfig bfConfig = CrmPubUtils.GetWechatBfconfig(cmd);
                if (dotype == 1)//钱买卡券
                {
                    builder.Length = 0;
                    // Column order matters here: the reads below use indexes 0 to 14 in this
                    // select order. For example, index 11 (YHQJSRQ) becomes dueTime, the coupon
                    // end date used for the CRM lookup, and index 13 becomes status.
                    builder.Append(" select a.CODE,a.OPENID,a.JE,a.CLLX,a.GZJLBH,a.HYKTYPE,b.YHQID,b.SL,a.HYID,b.BILLMDID,b.SETMONEY,b.YHQJSRQ,a.PAYTIME,a.STATUS,a.PUBLICID  ");
                    builder.Append(" from  WX_PAYJL a,WX_PAYJL_YHQ b");
                    builder.Append(" where b.CODE=a.CODE  and a.CLLX=").Append((int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCouponSubmit_YHQ_Type);
                    builder.Append(" and a.CODE='").Append(SqlQuote(condition.code)).Append("'");
                    cmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    // Only the first joined row is read. An order with several WX_PAYJL_YHQ lines
                    // is refunded with the quantity, coupon and amount of that first line.
                    if (dr.Read())
                    {
                        noPayment.code = DbUtils.GetString(dr, 0);
                        noPayment.openId = DbUtils.GetString(dr, 1);
                        // JE is read as an integer and later compared exactly with
                        // condition.totalMoney, so it is taken to be in the same unit as the
                        // caller's amount.
                        noPayment.totalMoney = DbUtils.GetInt(dr, 2);
                        noPayment.payType = DbUtils.GetInt(dr, 3);
                        billId = DbUtils.GetInt(dr, 4);
                        cardType = DbUtils.GetInt(dr, 5);
                        couponId = DbUtils.GetInt(dr, 6);
                        qty = DbUtils.GetInt(dr, 7);
                        vipId = DbUtils.GetInt(dr, 8);
                        shopId = DbUtils.GetInt(dr, 9);
                        setMoney = DbUtils.GetDouble(dr, 10);
                        dueTime = DbUtils.GetDateTime(dr, 11);
                        payTime = DbUtils.GetDateTime(dr, 12);
                        status = DbUtils.GetInt(dr, 13);
                        puborid = DbUtils.GetInt(dr, 14);
                    }
                    dr.Close();
                    cmd.Parameters.Clear();
                }
                // Code-coupon orders join WX_PAYJL_BMQ instead. Here BMQID fills couponId and JSRQ
                // fills dueTime, and the index layout matches the electronic-coupon query.
                if (dotype == (int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCodeCouponSubmit_Type)//钱买编码券
                {
                    builder.Length = 0;
                    builder.Append(" select a.CODE,a.OPENID,a.JE,a.CLLX,a.GZJLBH,a.HYKTYPE,b.BMQID,b.SL,a.HYID,b.BILLMDID,b.SETMONEY,b.JSRQ,a.PAYTIME,a.STATUS,a.PUBLICID  ");
                    builder.Append(" from  WX_PAYJL a,WX_PAYJL_BMQ b");
                    builder.Append(" where b.CODE=a.CODE  and a.CLLX=").Append((int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCodeCouponSubmit_Type);
                    builder.Append(" and a.CODE='").Append(SqlQuote(condition.code)).Append("'");
                    cmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        noPayment.code = DbUtils.GetString(dr, 0);
                        noPayment.openId = DbUtils.GetString(dr, 1);
                        noPayment.totalMoney = DbUtils.GetInt(dr, 2);
                        noPayment.payType = DbUtils.GetInt(dr, 3);
                        billId = DbUtils.GetInt(dr, 4);
                        cardType = DbUtils.GetInt(dr, 5);
                        couponId = DbUtils.GetInt(dr, 6);
                        qty = DbUtils.GetInt(dr, 7);
                        vipId = DbUtils.GetInt(dr, 8);
                        shopId = DbUtils.GetInt(dr, 9);
                        setMoney = DbUtils.GetDouble(dr, 10);
                        dueTime = DbUtils.GetDateTime(dr, 11);
                        payTime = DbUtils.GetDateTime(dr, 12);
                        status = DbUtils.GetInt(dr, 13);
                        puborid = DbUtils.GetInt(dr, 14);
                    }
                    dr.Close();
                    cmd.Parameters.Clear();
                }
                // Logs the app id, merchant id, public id and pay URL of every configured pay
                // account. KEY and the certificate password are left out of the logged projection.
                CrmPubUtils.WriteErrorLog("CrmSubmitBuyCouponOrderRefund11:unionid=" + condition.code + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + JsonConvert.SerializeObject(CrmAppServerPlatform.WXZFConfigs.Select(o => new { o.appId, o.MCHID, o.publicid, o.WechatPayUrl })) + "\r\n");
                //微信配置
                WxPayConfig.WXZFConfig localZFConfig = new WxPayConfig.WXZFConfig();
                // The loop copies the first entry and breaks on its first pass, so the first
                // WXZFConfigs entry always supplies the refund credentials. With an empty list,
                // localZFConfig keeps the values its constructor gave it.
                int kk = 0;
                for (kk = 0; kk < CrmAppServerPlatform.WXZFConfigs.Count; kk++)
                {
                    localZFConfig.appId = CrmAppServerPlatform.WXZFConfigs[kk].appId;
                    localZFConfig.KEY = CrmAppServerPlatform.WXZFConfigs[kk].KEY;
                    localZFConfig.MCHID = CrmAppServerPlatform.WXZFConfigs[kk].MCHID;
                    localZFConfig.SSLCERT_PASSWORD = CrmAppServerPlatform.WXZFConfigs[kk].SSLCERT_PASSWORD;
                    localZFConfig.SSLCERT_PATH = CrmAppServerPlatform.WXZFConfigs[kk].SSLCERT_PATH;
                    localZFConfig.WechatPayUrl = CrmAppServerPlatform.WXZFConfigs[kk].WechatPayUrl;
                    localZFConfig.publicid = CrmAppServerPlatform.WXZFConfigs[kk].publicid;
                    break;
                }

                // The caller must send exactly the stored order amount. Example: stored JE 990
                // with a request of 1000 is rejected, so a partial refund cannot be asked for
                // through this path.
                if (noPayment.totalMoney != condition.totalMoney)
                {
                    msg = "订单金额有误！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    return;
                }

                int cardid = 0;
                cmd.Parameters.Clear();
                builder.Length=0;
                // Looks up the member id behind the card number sent by the caller. If no card
                // matches, cardid stays 0.
                builder.Append("select HYID from HYK_HYXX where HYK_NO='").Append(SqlQuote(condition.cardNo)).Append("'");
                cmd.CommandText = builder.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    cardid = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                // The card must belong to the member who placed the order. Example: order HYID 57
                // with a card resolving to 58 is rejected. An unknown card (0) passes only when
                // the order itself was not found and vipId is also 0.
                if (vipId != cardid)
                {
                    msg = "此卡不是下单的会员卡！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    return;
                }

                // Status 0 (order not found), 2 (already refunded) and 3 (abnormal order) are
                // refused here. Every other value passes the switch. The later UPDATE also
                // requires STATUS=1, so a value such as 5 passes here but fails at that UPDATE
                // with zero rows.
                switch (status)
                {

                    case 0:
                        msg = "未找到您此单交易单据，请检查交易单号是否正确！";
                        break;
                    case 2:
                        msg = "此单已退款！";
                        break;
                    case 3:
                        msg = "此单异常，不能进行退款！";
                        break;
                    default:
                        break;
                }
                if (!string.IsNullOrEmpty(msg))
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    return;
                }
                //服务器时间
                DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                string hjdm = "", ipdm = "", mddm = "",mdmc="";
                List<WeChatCodeCouponAccount> codeAccounts = new List<WeChatCodeCouponAccount>();
                //查询门店代码
                cmd.Parameters.Clear();
                builder.Length = 0;
                // Looks up the shop codes for the order's shop id. mddm is handed to the
                // coupon-return call as the shop code; if no row matches it stays empty.
                builder.Append(" select SHDM,MDDM from MDDY where MDID=").Append(shopId);
                cmd.CommandText = builder.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    hjdm = DbUtils.GetString(dr, 0);
                    mddm = DbUtils.GetString(dr, 1);
                }
                dr.Close();
                // Electronic-coupon orders can be refunded only if the member still holds enough
                // unexpired balance of the bought coupon. The CRM is asked for the member's
                // coupons ending on dueTime's date, and the matching balances are summed and
                // compared with setMoney.
                if (dotype == (int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCouponSubmit_YHQ_Type)//钱买券
                {
                    //查找优惠券
                    double sumRemainValue = 0;
                    ICrmBLL iCrmBLL = new ICrmBLL();
                    List<Crm_CouponInfo> couponInfos = null;
                    string couponEndTime = null;
                    couponEndTime = dueTime.ToString("yyyy-MM-dd");
                    // The CRM call also writes msg. When it reports failure or returns no coupons,
                    // msg is replaced by the refund message and the method returns before any
                    // write.
                    bool iResult = iCrmBLL.GetVipCouponsById(vipId, couponEndTime, out couponInfos, out msg);

                    if (!iResult || couponInfos == null || couponInfos.Count() == 0)
                    {
                        Log_BllProc.Error("电子优惠券退款-Crm查券", "CrmSubmitBuyCouponOrderRefund",
                            new object[] {vipId, dueTime, msg });
                        msg = "优惠券Crm查询失败,无法退款";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }
                    bool isVaildtime = bfConfig.IsCouponVaildTime;
                    // Keeps coupons of this member and coupon type whose end date string equals
                    // couponEndTime exactly in yyyy-MM-dd form. When IsCouponVaildTime is on, the
                    // end date must also be today or later by server date; when it is off, expiry
                    // is ignored. DateTime.Parse throws on an unreadable end date, and the outer
                    // catch turns that into the generic error.
                    var temps = couponInfos.Where(
                      o => o.vipId == vipId && o.couponType == couponId &&
                        couponEndTime.Equals(o.couponEndTime) && (!isVaildtime || DateTime.Parse(o.couponEndTime).CompareTo(serverTime.Date) >= 0 || !isVaildtime));
                    if (temps.Any())
                    {
                        sumRemainValue = temps.Sum(o => o.balance);
                    }
                    else
                    {
                        msg = "您的优惠券已过期，无法退款";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }
                    // Example: two matching coupons with balances 30 and 20 sum to 50. That covers
                    // a setMoney of 50 but not 60, so a coupon already partly spent blocks the
                    // refund.
                    if (sumRemainValue < setMoney)
                    {
                        msg = "您的券余额不足,无法退款";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }
                }
                // Code-coupon orders require every purchased code to be unspent and still valid.
                // The codes and face values come from the purchase record tables for this order
                // code, and each code is then checked in the CRM.
                if (noPayment.payType == (int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCodeCouponSubmit_Type)//钱买编码券
                {
                    bool b = true;
                    cmd.Parameters.Clear();
                    builder.Length = 0;
                    builder.Append(" SELECT B.YHQCODE,B.MZJE FROM BMQ_GMJL A, BMQ_GMJLITEM B ");
                    builder.Append(" WHERE A.JLBH=B.JLBH");
                    builder.Append(" AND A.CODE='").Append(SqlQuote(condition.code)).Append("'");
                    cmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    // Reads every code bought under this order with its face value. Each code
                    // becomes one account entry that the checks and the later voiding loop both
                    // walk.
                    while (dr.Read())
                    {
                        WeChatCodeCouponAccount accountInfo = new WeChatCodeCouponAccount();
                        accountInfo.code = DbUtils.GetString(dr, 0);
                        accountInfo.faceValue = DbUtils.GetDouble(dr, 1);
                        codeAccounts.Add(accountInfo);
                    }
                    dr.Close();
                    // An order with no recorded codes cannot be refunded, because there would be
                    // nothing to void.
                    if (codeAccounts.Count <= 0)
                    {
                        msg = "编码券查找错误，无法退款";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }
                    ICrmBLL iCrmBLL = new ICrmBLL();
                    bool iResult = false;
                    List<Crm_CouponCodeInfo> couponCodeInfos = null;
                    for (int idex = 0; idex < codeAccounts.Count; idex++)
                    {
                        couponCodeInfos = null;
                        // Each code is looked up separately. A failed or empty CRM answer for any
                        // single code ends the whole refund before the transaction starts.
                        iResult = iCrmBLL.GetVipCouponCodes(vipId, codeAccounts[idex].code, out couponCodeInfos, out msg);
                        if (!iResult || couponCodeInfos == null || couponCodeInfos.Count() == 0)
                        {
                            Log_BllProc.Error("编码券退款-Crm查券", "CrmSubmitBuyCouponOrderRefund",
                            new object[] { vipId, codeAccounts[idex].code, msg });
                            msg = "编码券Crm查询失败,无法退款";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = msg;
                            return;
                        }
                        // Only the first CRM record for a code is used. Its status, remaining
                        // amount and end date are stored on the account entry.
                        codeAccounts[idex].isUsed = couponCodeInfos[0].status;
                        codeAccounts[idex].ye = couponCodeInfos[0].amount;
                        codeAccounts[idex].validDate = DateTime.Parse(couponCodeInfos[0].endDate);
                        // The CRM status must be exactly 1; any other status stops the loop and
                        // refuses the refund.
                        if (codeAccounts[idex].isUsed != 1)
                        {
                            b = false;
                            break;
                        }
                        // refundType 2 (forced refund) skips the expiry test. Otherwise the test
                        // applies only when IsCouponVaildTime is on, and a code whose end date is
                        // before today's server date fails.
                        if (condition.refundType != 2)
                        {
                            if (bfConfig.IsCouponVaildTime)
                            {

                                if (codeAccounts[idex].validDate < serverTime.Date)
                                {
                                    b = false;
                                    break;
                                }
                            }
                        }
                        // The remaining amount must be at least the face value. Example: face
                        // value 100 with 99.5 left fails, so any code that has been partly used
                        // blocks the refund.
                        if (codeAccounts[idex].ye < codeAccounts[idex].faceValue)
                        {
                            b = false;
                            break;
                        }

                    }
                    // A single combined message covers every code-check failure, whether the cause
                    // was status, expiry or balance.
                    if (!b)
                    {
                        msg = "您的券余额不足或已过期,无法退款";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }
                }



                // Loads the purchase rule that set the limit counters at buy time. If no rule row
                // matches, ruleDetail keeps its constructor values, and the limit helpers run only
                // the limits whose numbers are above zero.
                WeChatBuyCouponPayProc.WeChatPayBuyCouponRule ruleDetail = new WeChatBuyCouponPayProc.WeChatPayBuyCouponRule();
                if (noPayment.payType == (int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCouponSubmit_YHQ_Type)//钱买电子券
                {
                    cmd.Parameters.Clear();
                    builder.Length = 0;
                    // The rule item is joined with its card-type row. Indexes 4 to 11 supply the
                    // four limit numbers and their contents: total, per member, per card type and
                    // daily.
                    builder.Append(" select A.PAYMONEY,A.YHQID,A.YHQJE,A.JSRQ,A.LIMIT1,A.LIMITCONTENT,A.LIMIT_HY,A.LIMITCONTENT_HY");
                    builder.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY ");
                    builder.Append(" from WX_BUGCOUPONDYDITEM A,WX_BUGCOUPONDYDITEM_HYKTYPE B");
                    builder.Append(" where  A.JLBH=").Append(billId);
                    builder.Append(" and B.HYKTYPE=").Append(cardType);
                    builder.Append(" and A.YHQID=").Append(couponId);
                    builder.Append(" and A.JLBH=B.JLBH and A.YHQID=B.YHQID ");
                    cmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        // billId and cardType are copied from the order rather than from the row,
                        // so the limit helpers target the same bill and card type that the
                        // purchase used.
                        ruleDetail.cardType = cardType;
                        ruleDetail.billId = billId;
                        ruleDetail.payMoney = DbUtils.GetInt(dr, 0);
                        ruleDetail.couponId = DbUtils.GetInt(dr, 1);
                        ruleDetail.couponMoney = DbUtils.GetDouble(dr, 2);
                        ruleDetail.validDate = DbUtils.GetDateTime(dr, 3);
                        ruleDetail.limitNumber = DbUtils.GetInt(dr, 4);
                        ruleDetail.limitContent = DbUtils.GetString(dr, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        ruleDetail.limitNumberVip = DbUtils.GetInt(dr, 6);
                        ruleDetail.limitContentVip = DbUtils.GetString(dr, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        ruleDetail.limitNumber_VipType = DbUtils.GetInt(dr, 8);
                        ruleDetail.limitContent_VipType = DbUtils.GetString(dr, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        ruleDetail.limitNumber_Day = DbUtils.GetInt(dr, 10);
                        ruleDetail.limitContent_Day = DbUtils.GetString(dr, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    }
                    dr.Close();
                    cmd.Parameters.Clear();
                }
                //钱买编码券
                if (noPayment.payType == (int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCodeCouponSubmit_Type)
                {
                    builder.Length = 0;
                    // Code-coupon rules come from the BMQYCZZDYD tables. Here BMQID and LIMIT take
                    // the place of YHQID and LIMIT1, and the index layout matches the
                    // electronic-coupon query.
                    builder.Append(" select A.PAYMONEY,A.BMQID,A.MZJE,A.ENDDATE,A.LIMIT,A.LIMITCONTENT,A.LIMIT_HY,A.LIMITCONTENT_HY");
                    builder.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY ");
                    builder.Append(" from BMQYCZZDYD_BMQ A,BMQYCZZDYD_KLX B");
                    builder.Append(" where  A.JLBH=").Append(billId);
                    builder.Append(" and B.HYKTYPE=").Append(cardType);
                    builder.Append(" and A.BMQID=").Append(couponId);
                    builder.Append(" and A.JLBH=B.JLBH and A.BMQID=B.BMQID ");
                    cmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        ruleDetail.cardType = cardType;
                        ruleDetail.billId = billId;
                        ruleDetail.payMoney = DbUtils.GetInt(dr, 0);
                        ruleDetail.couponId = DbUtils.GetInt(dr, 1);
                        ruleDetail.couponMoney = DbUtils.GetDouble(dr, 2);
                        ruleDetail.validDate = DbUtils.GetDateTime(dr, 3);
                        ruleDetail.limitNumber = DbUtils.GetInt(dr, 4);
                        ruleDetail.limitContent = DbUtils.GetString(dr, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        ruleDetail.limitNumberVip = DbUtils.GetInt(dr, 6);
                        ruleDetail.limitContentVip = DbUtils.GetString(dr, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        ruleDetail.limitNumber_VipType = DbUtils.GetInt(dr, 8);
                        ruleDetail.limitContent_VipType = DbUtils.GetString(dr, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        ruleDetail.limitNumber_Day = DbUtils.GetInt(dr, 10);
                        ruleDetail.limitContent_Day = DbUtils.GetString(dr, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    }
                    dr.Close();
                    cmd.Parameters.Clear();
                }
                //开始退款
                int seqCLJLId = 0;
                // Record number for the coupon processing record, drawn before the transaction and
                // passed to the coupon-return call.
                seqCLJLId = SeqGenerator.GetSeq("CRMDB", "HYK_YHQCLJL", 1);
                //调用微信退款
                WxPayData inputObj = new WxPayData();
                WxPayData outputObj = new WxPayData();
                // The refund number is built by GenerateOutTradeNo from vipId. It is sent to
                // WeChat Pay and also written to WX_PAYJL.REFUND, which ties the database row to
                // the refund request.
                string outRefundNo = WxPayApi.GenerateOutTradeNo(vipId);
                // Requests a full refund: total_fee and refund_fee are both the order amount, and
                // op_user_id is the merchant id of the chosen configuration.
                inputObj.SetValue("out_trade_no", noPayment.code);
                inputObj.SetValue("total_fee", noPayment.totalMoney);
                inputObj.SetValue("refund_fee", noPayment.totalMoney);
                inputObj.SetValue("out_refund_no", outRefundNo);
                inputObj.SetValue("op_user_id", localZFConfig.MCHID);
                // refundMode 0 asks for the refund from unsettled funds; any other value uses
                // recharge funds.
                if (condition.refundMode == 0)
                    inputObj.SetValue("refund_account", "REFUND_SOURCE_UNSETTLED_FUNDS");
                else
                    inputObj.SetValue("refund_account", "REFUND_SOURCE_RECHARGE_FUNDS");

               



                int cljlid = 0;//处理记录
                // Processing record number. It is written as JYBH in WX_PAY_CLJL and passed to the
                // coupon-return call, so the cash entry and the coupon entry share it.
                cljlid = SeqGenerator.GetSeq("CRMDB", "WX_PAY_CLJL", 1);

                // The transaction begins only after every check has passed. From here on, each
                // database step either commits together with a confirmed WeChat refund or is
                // rolled back.
                DbTransaction tran = connection.BeginTransaction();
                try
                {
                    // The shared command has to carry the transaction, because statements on a
                    // connection with an open local transaction must be enlisted in it. The limit
                    // helpers and the coupon-return call get this same command.
                    cmd.Transaction = tran;
                    //钱买电子券
                    if (noPayment.payType == (int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCouponSubmit_YHQ_Type)
                    {
                        //解冻
                        bool b = reFundBuyCouponLimit(out msg, cmd, qty, payTime, ruleDetail,noPayment.openId);
                        // The limit release just above uses the order's qty and payTime, and the
                        // msg it sets is what decides rollback at the end. The log entry records
                        // the request, the result and that message.
                        Log_BllProc.Info("微信退款-钱买电子券退款解冻", "CrmSubmitBuyCouponOrderRefund-reFundBuyCouponLimit", new object[] { AppHtml5InterfaceData, b, msg });

                        //不是同步查询单据状态的话
                        if (b)
                        {
                            // Marks the payment row: refundType 1 sets STATUS 5 without a refund
                            // number, and any other type sets STATUS 2 and stores the refund
                            // number. REFUNDTIME is the server time in both cases.
                            cmd.Parameters.Clear();
                            builder.Length = 0;
                            builder.Append(" update WX_PAYJL set");
                            if (condition.refundType == 1)
                            {
                                builder.Append(" STATUS=5");
                            }
                            else
                            {
                                builder.Append(" STATUS=2");
                            }

                            if (condition.refundType != 1)
                            {
                                builder.Append(" ,REFUND='").Append(outRefundNo).Append("'");
                            }
                            builder.Append(" ,REFUNDTIME=");
                            // SpellSqlParameter writes the placeholder for the REFOUNDTIME
                            // parameter. Its value is bound only after CommandText is set, which
                            // is enough because nothing runs before ExecuteNonQuery.
                            DbUtils.SpellSqlParameter(cmd.Connection, builder, "", "REFOUNDTIME", "");
                            builder.Append(" where CODE='").Append(noPayment.code).Append("'");
                            builder.Append(" and OPENID='").Append(noPayment.openId).Append("'");
                            // STATUS=1 in the WHERE clause means only a row still in that status
                            // can be refunded. If a second request already changed the status,
                            // this update matches no row.
                            builder.Append(" and STATUS=1");
                            cmd.CommandText = builder.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "REFOUNDTIME", serverTime);
                            // Exactly one row has to change. Zero rows (status no longer 1, or a
                            // different openid) or several rows end the method with a failure
                            // message.
                            if (cmd.ExecuteNonQuery() != 1)
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = "未存券情况退款失败";
                                return;
                            }
                            else
                            {
                                // Only real refunds (refundType other than 1) copy the order into
                                // WX_PAYJL_TM, with PAYTIME stored as DJSJ. The same refunds also
                                // add a processing entry to WX_PAY_CLJL.
                                if (condition.refundType != 1)
                                {
                                    //扎临时表
                                    cmd.Parameters.Clear();
                                    builder.Length = 0;
                                    builder.Append(" insert into WX_PAYJL_TM(CODE,HYID,HYKTYPE,HYK_NO,UNIONID,OPENID,PUBLICID,GZJLBH,DJSJ,JE,CLLX,PREPAYID)");
                                    builder.Append(" select CODE,HYID,HYKTYPE,HYK_NO,UNIONID,OPENID,PUBLICID,GZJLBH,PAYTIME,JE,CLLX,PREPAYID from WX_PAYJL");
                                    builder.Append(" where CODE='").Append(noPayment.code).Append("'");
                                    builder.Append(" and OPENID='").Append(noPayment.openId).Append("'");
                                    cmd.CommandText = builder.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    cmd.ExecuteNonQuery();
                                    //复制到付款处理流程表
                                    cmd.Parameters.Clear();
                                    builder.Length = 0;
                                    builder.Append(" insert into WX_PAY_CLJL(CODE,PUBLICID,UNIONID,OPENID,GZJLBH,JE,CLLX,HYKTYPE,HYID,HYK_NO,CLSJ,JYBH)");
                                    // The processing entry stores the amount negated, so an order
                                    // of 1000 is recorded as -1000. CLSJ is the server time and
                                    // JYBH is cljlid.
                                    builder.Append(" select CODE,PUBLICID,UNIONID,OPENID,GZJLBH,JE*(-1),CLLX,HYKTYPE,HYID,HYK_NO,");
                                    DbUtils.SpellSqlParameter(cmd.Connection, builder, "", "CLSJ", "");
                                    builder.Append(" ,").Append(cljlid);
                                    builder.Append(" from WX_PAYJL");
                                    builder.Append(" where CODE='").Append(noPayment.code).Append("'");
                                    builder.Append(" and OPENID='").Append(noPayment.openId).Append("'");
                                    cmd.CommandText = builder.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "CLSJ", serverTime);
                                    cmd.ExecuteNonQuery();
                                }
                            }

                        }
                        //退券
                        if (b)
                        {
                            // Takes back the bought coupon in the outgoing direction, for amount
                            // setMoney, on the coupon's end date. The call gets the shared
                            // command, so SQL it runs through that command joins the transaction,
                            // and its msg feeds the final decision.
                            b = PromProc.ProcBackCouponCrm(out msg, "钱买电子券微信退券", (int)CrmInterface.ChangeCouponDir.ChangeCoupon_Out,
                                vipId,
                                couponId,
                                0,
                                seqCLJLId, cljlid, shopId, serverTime, dueTime.Date, mddm, setMoney, cmd, noPayment.code);
                            Log_BllProc.Info("微信退款-钱买电子券微信退券", "CrmSubmitBuyCouponOrderRefund-PromProc.ProcBackCouponCrm", new object[] { AppHtml5InterfaceData, b, msg });
                        }

                    }
                    //钱买编码券
                    if (noPayment.payType == (int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCodeCouponSubmit_Type)
                    {
                        // Code-coupon limits are released with payType 0, so PAYSL is the counter
                        // lowered on each enabled limit.
                        bool b = reFundBuyCodeCouponLimit(out msg, cmd, qty, payTime, ruleDetail,0,noPayment.openId);
                        Log_BllProc.Info("微信退款-钱买编码券退款退款解冻", "CrmSubmitBuyCouponOrderRefund-reFundBuyCodeCouponLimit", new object[] { AppHtml5InterfaceData, b, msg });

                        //不是同步查询单据状态的话
                        if (b)
                        {
                            // Same status update, guard and copies as for electronic coupons; the
                            // only difference is which limit helper ran before it.
                            cmd.Parameters.Clear();
                            builder.Length = 0;
                            builder.Append(" update WX_PAYJL set");
                            if (condition.refundType == 1)
                            {
                                builder.Append(" STATUS=5");
                            }
                            else
                            {
                                builder.Append(" STATUS=2");
                            }

                            if (condition.refundType != 1)
                            {
                                builder.Append(" ,REFUND='").Append(outRefundNo).Append("'");
                            }
                            builder.Append(" ,REFUNDTIME=");
                            DbUtils.SpellSqlParameter(cmd.Connection, builder, "", "REFOUNDTIME", "");
                            builder.Append(" where CODE='").Append(noPayment.code).Append("'");
                            builder.Append(" and OPENID='").Append(noPayment.openId).Append("'");
                            builder.Append(" and STATUS=1");
                            cmd.CommandText = builder.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "REFOUNDTIME", serverTime);
                            if (cmd.ExecuteNonQuery() != 1)
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = "未存券情况退款失败";
                                return;
                            }
                            else
                            {
                                if (condition.refundType != 1)
                                {
                                    //扎临时表
                                    cmd.Parameters.Clear();
                                    builder.Length = 0;
                                    builder.Append(" insert into WX_PAYJL_TM(CODE,HYID,HYKTYPE,HYK_NO,UNIONID,OPENID,PUBLICID,GZJLBH,DJSJ,JE,CLLX,PREPAYID)");
                                    builder.Append(" select CODE,HYID,HYKTYPE,HYK_NO,UNIONID,OPENID,PUBLICID,GZJLBH,PAYTIME,JE,CLLX,PREPAYID from WX_PAYJL");
                                    builder.Append(" where CODE='").Append(noPayment.code).Append("'");
                                    builder.Append(" and OPENID='").Append(noPayment.openId).Append("'");
                                    cmd.CommandText = builder.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    cmd.ExecuteNonQuery();
                                    //复制到付款处理流程表
                                    cmd.Parameters.Clear();
                                    builder.Length = 0;
                                    builder.Append(" insert into WX_PAY_CLJL(CODE,PUBLICID,UNIONID,OPENID,GZJLBH,JE,CLLX,HYKTYPE,HYID,HYK_NO,CLSJ,JYBH)");
                                    builder.Append(" select CODE,PUBLICID,UNIONID,OPENID,GZJLBH,JE*(-1),CLLX,HYKTYPE,HYID,HYK_NO,");
                                    DbUtils.SpellSqlParameter(cmd.Connection, builder, "", "CLSJ", "");
                                    builder.Append(" ,").Append(cljlid);
                                    builder.Append(" from WX_PAYJL");
                                    builder.Append(" where CODE='").Append(noPayment.code).Append("'");
                                    builder.Append(" and OPENID='").Append(noPayment.openId).Append("'");
                                    cmd.CommandText = builder.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "CLSJ", serverTime);
                                    cmd.ExecuteNonQuery();
                                }
                            }

                        }
                        //退编码券
                        if (b)
                        {
                            // Voids each purchased code in the CRM. The calls are not given cmd.
                            // The first failure sets msg and stops the loop, which makes the
                            // transaction roll back below.
                            for (int i = 0; i < codeAccounts.Count; i++)
                            {
                                ICrmBLL iCrmBLL = new ICrmBLL();
                                bool iResult = false;
                                string str = string.Empty;
                                iResult = iCrmBLL.SetCouponCodeUnavailable(vipId, codeAccounts[i].code, out str);
                                Log_BllProc.Info("微信退款-钱买编码券退款-Crm作废", "CrmSubmitBuyCouponOrderRefund",
                                    new object[] { vipId, codeAccounts[i].code, str });
                                if (!iResult)
                                {
                                    b = false;
                                    Log_Error.Error("微信退款-钱买编码券退款-Crm作废报错", "CrmSubmitBuyCouponOrderRefund",
                                        new object[] { vipId, codeAccounts[i].code, str });
                                    msg = "编码券作废失败,无法退款";
                                    break;
                                }
                            }

                        }
                    }

                    // Any message from the limit release, the coupon return or the voiding loop
                    // rolls back without contacting WeChat Pay.
                    if (msg.Length > 0)
                    {
                        tran.Rollback();
                    }
                    else
                    {
                        if (condition.refundType != 1)
                        {
                            // For refundType other than 1 the refund is sent with the chosen
                            // credentials, and 6 is passed as the last argument. For refundType 1
                            // no money moves and only the database steps are committed.
                            outputObj = WxPayApi.Refund(inputObj, localZFConfig, 6);
                            Log_BllProc.Info("微信退款-退款结果", "CrmSubmitBuyCouponOrderRefund-WxPayApi.Refund", new object[] { AppHtml5InterfaceData, inputObj, outputObj });
                            WeChatBuyCouponPayProc.CheckOrder checkOrder = new WeChatBuyCouponPayProc.CheckOrder();

                            checkOrder = JsonConvert.DeserializeObject<WeChatBuyCouponPayProc.CheckOrder>(outputObj.ToJson());
                            // Success requires return_code and result_code both to be SUCCESS and
                            // refund_fee to equal the order amount. Anything else puts
                            // err_code_des into msg and leads to a rollback.
                            if (checkOrder.return_code == "SUCCESS" && checkOrder.result_code == "SUCCESS"
                                && checkOrder.refund_fee == noPayment.totalMoney)
                            {
                            }
                            else
                            {

                                msg = "退款失败：" + checkOrder.err_code_des;
                                Log_BllProc.Info("微信退款-失败", "CrmSubmitBuyCouponOrderRefund-WxPayApi.Refund", new object[] { AppHtml5InterfaceData, inputObj, checkOrder });
                            }
                        }

                        // The commit happens only after a confirmed refund or when no refund was
                        // requested. Otherwise every database change of this request is undone.
                        if (msg.Length <= 0)
                            tran.Commit();
                        else
                            tran.Rollback();
                    }
                }
                catch (Exception tranEx)
                {
                    // Any exception inside the transaction rolls it back and sets the generic
                    // message. The last command text goes to the error log to show which statement
                    // failed.
                    tran.Rollback();
                    msg = "微信服务处理出错";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    Log_Error.Error("微信退款-异常", "CrmSubmitBuyCouponOrderRefund-Exception-DB", new object[] { AppHtml5InterfaceData, tranEx.ToString(), cmd.CommandText });
                }
            }
            catch (Exception e)
            {
                // Catches failures from the reads and checks before the transaction, including
                // parse errors on CRM dates, and answers with the generic message.
                msg = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
                Log_Error.Error("微信退款-异常", "CrmSubmitBuyCouponOrderRefund-Exception-ALL", new object[] { AppHtml5InterfaceData, e.ToString(), cmd.CommandText });
                return;
            }
            finally
            {
                // Runs on every path after a successful Open, including the early returns inside
                // the try block.
                connection.Close();
            }
            // A message left from the transaction part, such as a failed limit release or a
            // refused WeChat refund, becomes the error answer here.
            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
            }
        }

        /// <summary>
        /// Request for both refund methods. The constructor sets empty strings and zeros, so an
        /// unset request asks for a full refund from unsettled funds.
        /// </summary>
        public class CrmPayRefundcondition
        {
            public string code { get; set; }            //交易单号
            /// <summary>
            /// Must equal the stored order amount exactly, because no partial refund is supported.
            /// </summary>
            public int totalMoney { get; set; }             //金额,分单位
            public string cardNo { get; set; }             //会员卡号
            /// <summary>
            /// A value of 1 sets STATUS 5 without a WeChat call, refund number, temp row or
            /// processing row. A value of 2 only skips the code-coupon expiry test. Any other value
            /// runs the full refund.
            /// </summary>
            public int refundType { get; set; }        //0全部退款 1未存券退款 2强制退款（即退款券过期）
            /// <summary>
            /// Only 0 is tested: 0 selects REFUND_SOURCE_UNSETTLED_FUNDS and every other value
            /// selects REFUND_SOURCE_RECHARGE_FUNDS.
            /// </summary>
            public int refundMode { get; set; }        //0 可用余额退款 1 可回收余额退款
            /// <summary>
            /// Defaults avoid null order and card strings, so the quoted lookups build valid SQL
            /// even for an empty request.
            /// </summary>
            public CrmPayRefundcondition()
            {
                code = string.Empty;
                totalMoney = 0;
                cardNo = string.Empty;
                refundType = 0;
                refundMode = 0;
            }
        }

        /// <summary>钱买卡券包订单退款
        /// </summary>
        public static void CrmSubmitBuyCouponPackageOrderRefund(out CrmInterface AppInterfaceData, CrmPayRefundcondition condition, CrmHtml5Interface AppHtml5InterfaceData)
        {
            // Repeats the single-coupon refund and adds coupon-package orders. For a package it
            // reads the package items, picks the pay configuration by the order's PUBLICID, and
            // checks the member's total CRM balance. It releases no limit counters and returns
            // each package item as its own coupon. Electronic and code coupon orders follow the
            // same steps as in the single-coupon method.
            string msg = string.Empty;
            int code = 0;
            AppInterfaceData = new CrmInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string tmpstr = string.Empty;
            DbConnection connection = DbConnManager.GetDbConnection("CRMDB");

            DbCommand cmd = connection.CreateCommand();
            DbDataReader dr = null;
            StringBuilder builder = new StringBuilder();
            try
            {
                connection.Open();
            }

            catch (Exception ex)
            {
                msg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    tmpstr = msg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    tmpstr = msg + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("CrmSubmitBuyCouponPackageOrderRefund:unionid=" + condition.code + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + tmpstr + "\r\n");
                return;
            }
            try
            {
                WeChatBuyCouponPayProc.NoPaymentOrder noPayment = new WeChatBuyCouponPayProc.NoPaymentOrder();
                int billId = 0;
                int cardType = 0;
                int couponId = 0;
                int qty = 0;
                int vipId = 0;
                int shopId = 0;
                DateTime dueTime = DateTime.MinValue;
                double setMoney = 0;
                int status = 0;
                DateTime packageDueTime = DateTime.MinValue;
                DateTime payTime = DateTime.MinValue;
                int puborid = 0;
                int dotype = 0;
                //查询付款记录表
                builder.Length = 0;
                builder.Append(" select a.CLLX from  WX_PAYJL a");
                builder.Append(" where a.CODE='").Append(SqlQuote(condition.code)).Append("'");
                cmd.CommandText = builder.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    dotype = noPayment.payType = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                cmd.Parameters.Clear();
                //读取参数配置
                CrmConfig bfConfig = CrmPubUtils.GetWechatBfconfig(cmd);
                if (dotype == 1)//钱买卡券
                {
                    builder.Length = 0;
                    builder.Append(" select a.CODE,a.OPENID,a.JE,a.CLLX,a.GZJLBH,a.HYKTYPE,b.YHQID,b.SL,a.HYID,b.BILLMDID,b.SETMONEY,b.YHQJSRQ,a.PAYTIME,a.STATUS,a.PUBLICID  ");
                    builder.Append(" from  WX_PAYJL a,WX_PAYJL_YHQ b");
                    builder.Append(" where b.CODE=a.CODE  and a.CLLX=").Append((int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCouponSubmit_YHQ_Type);
                    builder.Append(" and a.CODE='").Append(SqlQuote(condition.code)).Append("'");
                    cmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        noPayment.code = DbUtils.GetString(dr, 0);
                        noPayment.openId = DbUtils.GetString(dr, 1);
                        noPayment.totalMoney = DbUtils.GetInt(dr, 2);
                        noPayment.payType = DbUtils.GetInt(dr, 3);
                        billId = DbUtils.GetInt(dr, 4);
                        cardType = DbUtils.GetInt(dr, 5);
                        couponId = DbUtils.GetInt(dr, 6);
                        qty = DbUtils.GetInt(dr, 7);
                        vipId = DbUtils.GetInt(dr, 8);
                        shopId = DbUtils.GetInt(dr, 9);
                        setMoney = DbUtils.GetDouble(dr, 10);
                        dueTime = DbUtils.GetDateTime(dr, 11);
                        payTime = DbUtils.GetDateTime(dr, 12);
                        status = DbUtils.GetInt(dr, 13);
                        puborid = DbUtils.GetInt(dr, 14);
                    }
                    dr.Close();
                    cmd.Parameters.Clear();
                }
                if (dotype == (int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCodeCouponSubmit_Type)//钱买编码券
                {
                    builder.Length = 0;
                    builder.Append(" select a.CODE,a.OPENID,a.JE,a.CLLX,a.GZJLBH,a.HYKTYPE,b.BMQID,b.SL,a.HYID,b.BILLMDID,b.SETMONEY,b.JSRQ,a.PAYTIME,a.STATUS,a.PUBLICID  ");
                    builder.Append(" from  WX_PAYJL a,WX_PAYJL_BMQ b");
                    builder.Append(" where b.CODE=a.CODE  and a.CLLX=").Append((int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCodeCouponSubmit_Type);
                    builder.Append(" and a.CODE='").Append(SqlQuote(condition.code)).Append("'");
                    cmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        noPayment.code = DbUtils.GetString(dr, 0);
                        noPayment.openId = DbUtils.GetString(dr, 1);
                        noPayment.totalMoney = DbUtils.GetInt(dr, 2);
                        noPayment.payType = DbUtils.GetInt(dr, 3);
                        billId = DbUtils.GetInt(dr, 4);
                        cardType = DbUtils.GetInt(dr, 5);
                        couponId = DbUtils.GetInt(dr, 6);
                        qty = DbUtils.GetInt(dr, 7);
                        vipId = DbUtils.GetInt(dr, 8);
                        shopId = DbUtils.GetInt(dr, 9);
                        setMoney = DbUtils.GetDouble(dr, 10);
                        dueTime = DbUtils.GetDateTime(dr, 11);
                        payTime = DbUtils.GetDateTime(dr, 12);
                        status = DbUtils.GetInt(dr, 13);
                        puborid = DbUtils.GetInt(dr, 14);
                    }
                    dr.Close();
                    cmd.Parameters.Clear();

                }

                // Holds the package items. It stays empty for non-package orders, and the
                // coupon-return loop below only runs for package orders.
                List<qbqlist> qbqList = new List<qbqlist>();
                if (dotype == (int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCouponPackageSubmit_Type)//钱买卡券包
                {
                    cmd.Parameters.Clear();
                    builder.Length = 0;
                    builder.Append(" select a.CODE,a.OPENID,a.JE,a.CLLX,a.GZJLBH,a.HYKTYPE,b.YHQID,b.SL,a.HYID,b.BILLMDID,b.SETMONEY,b.YHQJSRQ,a.PAYTIME,a.STATUS,a.PUBLICID  ");
                    builder.Append(" from  WX_PAYJL a,WX_PAYJL_YHQ b");
                    builder.Append(" where b.CODE=a.CODE  and a.CLLX=").Append((int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCouponPackageSubmit_Type);
                    builder.Append(" and a.CODE='").Append(SqlQuote(condition.code)).Append("'");
                    cmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        noPayment.code = DbUtils.GetString(dr, 0);
                        noPayment.openId = DbUtils.GetString(dr, 1);
                        noPayment.totalMoney = DbUtils.GetInt(dr, 2);
                        noPayment.payType = DbUtils.GetInt(dr, 3);
                        billId = DbUtils.GetInt(dr, 4);
                        cardType = DbUtils.GetInt(dr, 5);
                        couponId = DbUtils.GetInt(dr, 6);
                        qty = DbUtils.GetInt(dr, 7);
                        vipId = DbUtils.GetInt(dr, 8);
                        shopId = DbUtils.GetInt(dr, 9);
                        setMoney = DbUtils.GetDouble(dr, 10);
                        dueTime = DbUtils.GetDateTime(dr, 11);
                        payTime = DbUtils.GetDateTime(dr, 12);
                        status = DbUtils.GetInt(dr, 13);
                        puborid = DbUtils.GetInt(dr, 14);
                    }
                    dr.Close();
                    cmd.Parameters.Clear();
                    builder.Length = 0;
                    // For package orders the YHQID column read into couponId holds the package id,
                    // which picks its items from QBDY_ITEM. Each item carries its own coupon id,
                    // type, amount and date range.
                    builder.Append("  select qid,qlx,je,ksrq,jsrq from QBDY_ITEM where qbid=" + couponId.ToString());
                    cmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        qbqlist tmplist = new qbqlist();
                        tmplist.qid = DbUtils.GetInt(dr, 0);
                        tmplist.qlx = DbUtils.GetInt(dr, 1);
                        tmplist.je = DbUtils.GetDouble(dr, 2);
                        tmplist.ksrq = DbUtils.GetDateTime(dr, 3);
                        tmplist.jsrq = DbUtils.GetDateTime(dr, 4);
                        // packageDueTime ends as the end date of the last item read. The query has
                        // no ORDER BY, so with items of different end dates the database decides
                        // which one that is. With no items it stays MinValue.
                        packageDueTime = DbUtils.GetDateTime(dr, 4);
                        qbqList.Add(tmplist);
                    }
                    dr.Close();
                }
                //退款时为防止查询不出来，先on换成当前配置数据
                WxPayConfig.WXZFConfig localZFConfig = new WxPayConfig.WXZFConfig();
                int kk = 0;
                for (kk = 0; kk < CrmAppServerPlatform.WXZFConfigs.Count; kk++)
                {
                    // Package orders take the first configuration whose storeId equals the order's
                    // PUBLICID (puborid); other order types take the first entry. If nothing
                    // matches, localZFConfig keeps its constructor values and the refund request
                    // is built with them.
                    if (dotype == (int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCouponPackageSubmit_Type && CrmAppServerPlatform.WXZFConfigs[kk].storeId != puborid)
                        continue;
                    localZFConfig.appId = CrmAppServerPlatform.WXZFConfigs[kk].appId;
                    localZFConfig.KEY = CrmAppServerPlatform.WXZFConfigs[kk].KEY;
                    localZFConfig.MCHID = CrmAppServerPlatform.WXZFConfigs[kk].MCHID;
                    localZFConfig.SSLCERT_PASSWORD = CrmAppServerPlatform.WXZFConfigs[kk].SSLCERT_PASSWORD;
                    localZFConfig.SSLCERT_PATH = CrmAppServerPlatform.WXZFConfigs[kk].SSLCERT_PATH;
                    localZFConfig.WechatPayUrl = CrmAppServerPlatform.WXZFConfigs[kk].WechatPayUrl;
                    localZFConfig.publicid = CrmAppServerPlatform.WXZFConfigs[kk].publicid;
                    break;
                }
                // The amount, card and status checks behave as in the single-coupon refund. All of
                // them return before any database write.
                if (noPayment.totalMoney != condition.totalMoney)
                {
                    msg = "订单金额有误！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    return;
                }

                int cardid = 0;
                cmd.Parameters.Clear();
                builder.Length = 0;
                builder.Append("select HYID from HYK_HYXX where HYK_NO='").Append(SqlQuote(condition.cardNo)).Append("'");
                cmd.CommandText = builder.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    cardid = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                if (vipId != cardid)
                {
                    msg = "此卡不是下单的会员卡！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    return;
                }

                switch (status)
                {

                    case 0:
                        msg = "未找到您此单交易单据，请检查交易单号是否正确！";
                        break;
                    case 2:
                        msg = "此单已退款！";
                        break;
                    case 3:
                        msg = "此单异常，不能进行退款！";
                        break;
                    default:
                        break;
                }
                if (!string.IsNullOrEmpty(msg))
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    return;
                }

                //服务器时间
                DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                string lxdm = ""; string mdlxmc = ""; string mddm = "";
                string remark = "";
                List<WeChatCodeCouponAccount> codeAccounts = new List<WeChatCodeCouponAccount>();
                //查询门店代码
                cmd.Parameters.Clear();
                builder.Length = 0;
                // This method reads the shop code from wx_MDDY rather than MDDY, and keeps only
                // MDDM. The log entry records the code found, or an empty one.
                builder.Append(" select MDDM from wx_MDDY where MDID=").Append(shopId);
                cmd.CommandText = builder.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    mddm = DbUtils.GetString(dr, 0);
                }

                Log_BllProc.Info("微信退款-钱买电子券查找门店代码", "CrmSubmitBuyCouponPackageOrderRefund-PromProc.ProcBackCouponCrm", new object[] { mddm });
                dr.Close();
                if (dotype == (int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCouponSubmit_YHQ_Type)//钱买券
                {
                    //查找优惠券
                    double sumRemainValue = 0;
                    ICrmBLL iCrmBLL = new ICrmBLL();
                    List<Crm_CouponInfo> couponInfos = null;
                    string couponEndTime = null;
                    couponEndTime = dueTime.ToString("yyyy-MM-dd");
                    bool iResult = iCrmBLL.GetVipCouponsById(vipId, couponEndTime, out couponInfos, out msg);

                    if (!iResult || couponInfos == null || couponInfos.Count() == 0)
                    {
                        Log_BllProc.Error("电子优惠券退款-Crm查券", "CrmSubmitBuyCouponOrderRefund",
                            new object[] { vipId, dueTime, msg });
                        msg = "优惠券Crm查询失败,无法退款";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }
                    bool isVaildtime = bfConfig.IsCouponVaildTime;
                    // Equivalent to the single-coupon filter: when IsCouponVaildTime is on, the
                    // end date must be today or later; when it is off, only member, coupon type
                    // and exact end date count.
                    var temps = couponInfos.Where(
                      o => o.vipId == vipId && o.couponType == couponId &&
                        couponEndTime.Equals(o.couponEndTime) && (isVaildtime && DateTime.Parse(o.couponEndTime).CompareTo(serverTime.Date) >= 0 || !isVaildtime));
                    if (temps.Any())
                    {
                        sumRemainValue = temps.Sum(o => o.balance);
                    }
                    else
                    {
                        msg = "您的优惠券已过期，无法退款";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }
                    if (sumRemainValue < setMoney)
                    {
                        msg = "您的券余额不足,无法退款";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }
                }
                if (noPayment.payType == (int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCodeCouponSubmit_Type)//钱买编码券
                {
                    bool b = true;
                    cmd.Parameters.Clear();
                    builder.Length = 0;
                    builder.Append(" SELECT B.YHQCODE,B.MZJE FROM BMQ_GMJL A, BMQ_GMJLITEM B ");
                    builder.Append(" WHERE A.JLBH=B.JLBH");
                    builder.Append(" AND A.CODE='").Append(SqlQuote(condition.code)).Append("'");
                    cmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        WeChatCodeCouponAccount accountInfo = new WeChatCodeCouponAccount();
                        accountInfo.code = DbUtils.GetString(dr, 0);
                        accountInfo.faceValue = DbUtils.GetDouble(dr, 1);
                        codeAccounts.Add(accountInfo);
                    }
                    dr.Close();
                    if (codeAccounts.Count <= 0)
                    {
                        msg = "编码券查找错误，无法退款";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }
                    ICrmBLL iCrmBLL = new ICrmBLL();
                    bool iResult = false;
                    List<Crm_CouponCodeInfo> couponCodeInfos = null;
                    for (int idex = 0; idex < codeAccounts.Count; idex++)
                    {
                        couponCodeInfos = null;
                        iResult = iCrmBLL.GetVipCouponCodes(vipId, codeAccounts[idex].code, out couponCodeInfos, out msg);
                        if (!iResult || couponCodeInfos == null || couponCodeInfos.Count() == 0)
                        {
                            Log_BllProc.Error("编码券退款-Crm查券", "CrmSubmitBuyCouponOrderRefund",
                            new object[] { vipId, codeAccounts[idex].code, msg });
                            msg = "编码券Crm查询失败,无法退款";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = msg;
                            return;
                        }
                        codeAccounts[idex].isUsed = couponCodeInfos[0].status;
                        codeAccounts[idex].ye = couponCodeInfos[0].amount;
                        codeAccounts[idex].validDate = DateTime.Parse(couponCodeInfos[0].endDate);
                        if (codeAccounts[idex].isUsed != 1)
                        {
                            b = false;
                            break;
                        }
                        if (condition.refundType != 2)
                        {
                            if (bfConfig.IsCouponVaildTime)
                            {

                                if (codeAccounts[idex].validDate < serverTime.Date)
                                {
                                    b = false;
                                    break;
                                }
                            }
                        }
                        if (codeAccounts[idex].ye < codeAccounts[idex].faceValue)
                        {
                            b = false;
                            break;
                        }
                    }
                    if (!b)
                    {
                        msg = "您的券余额不足或已过期,无法退款";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }
                }

                // Checks packages by asking the CRM for the member's coupons that end on
                // packageDueTime. No filter by coupon type is applied, so the balance of every
                // returned coupon counts toward setMoney.
                if (dotype == (int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCouponPackageSubmit_Type)//钱买券
                {
                    //查找优惠券
                    double sumRemainValue = 0;
                    ICrmBLL iCrmBLL = new ICrmBLL();
                    List<Crm_CouponInfo> couponInfos = null;
                    string couponEndTime = null;
                    couponEndTime = packageDueTime.ToString("yyyy-MM-dd");
                    bool iResult = iCrmBLL.GetVipCouponsById(vipId, couponEndTime, out couponInfos, out msg);

                    if (!iResult || couponInfos == null || couponInfos.Count() == 0)
                    {
                        // The trailing 2 tells this package lookup failure apart from the
                        // electronic-coupon one, which uses the same text.
                        msg = "优惠券Crm查询失败,无法退款2";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }
                    for (int i = 0; i < couponInfos.Count; i++)
                    {
                        sumRemainValue = sumRemainValue + couponInfos[i].balance;
                    }
                    // sumRemainValue ends as the plain sum of all returned balances. Example:
                    // items with 10, 20 and 30 left give 60, which covers a setMoney of 50.
                    sumRemainValue = couponInfos.Sum(o => o.balance);
                    if (sumRemainValue < setMoney)
                    {
                        msg = "您的券余额不足,无法退款";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }
                }


                // The rule is loaded only for electronic and code coupon orders. Package orders
                // keep an empty ruleDetail because no limit release runs for them.
                WeChatBuyCouponPayProc.WeChatPayBuyCouponRule ruleDetail = new WeChatBuyCouponPayProc.WeChatPayBuyCouponRule();
                if (noPayment.payType == (int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCouponSubmit_YHQ_Type)//钱买电子券
                {
                    cmd.Parameters.Clear();
                    builder.Length = 0;
                    builder.Append(" select A.PAYMONEY,A.YHQID,A.YHQJE,A.JSRQ,A.LIMIT1,A.LIMITCONTENT,A.LIMIT_HY,A.LIMITCONTENT_HY");
                    builder.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY ");
                    builder.Append(" from WX_BUGCOUPONDYDITEM A,WX_BUGCOUPONDYDITEM_HYKTYPE B");
                    builder.Append(" where  A.JLBH=").Append(billId);
                    builder.Append(" and B.HYKTYPE=").Append(cardType);
                    builder.Append(" and A.YHQID=").Append(couponId);
                    builder.Append(" and A.JLBH=B.JLBH and A.YHQID=B.YHQID ");
                    cmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        ruleDetail.cardType = cardType;
                        ruleDetail.billId = billId;
                        ruleDetail.payMoney = DbUtils.GetInt(dr, 0);
                        ruleDetail.couponId = DbUtils.GetInt(dr, 1);
                        ruleDetail.couponMoney = DbUtils.GetDouble(dr, 2);
                        ruleDetail.validDate = DbUtils.GetDateTime(dr, 3);
                        ruleDetail.limitNumber = DbUtils.GetInt(dr, 4);
                        ruleDetail.limitContent = DbUtils.GetString(dr, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        ruleDetail.limitNumberVip = DbUtils.GetInt(dr, 6);
                        ruleDetail.limitContentVip = DbUtils.GetString(dr, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        ruleDetail.limitNumber_VipType = DbUtils.GetInt(dr, 8);
                        ruleDetail.limitContent_VipType = DbUtils.GetString(dr, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        ruleDetail.limitNumber_Day = DbUtils.GetInt(dr, 10);
                        ruleDetail.limitContent_Day = DbUtils.GetString(dr, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    }
                    dr.Close();
                    cmd.Parameters.Clear();
                }
                //钱买编码券
                if (noPayment.payType == (int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCodeCouponSubmit_Type)
                {
                    builder.Length = 0;
                    builder.Append(" select A.PAYMONEY,A.BMQID,A.MZJE,A.ENDDATE,A.LIMIT,A.LIMITCONTENT,A.LIMIT_HY,A.LIMITCONTENT_HY");
                    builder.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY ");
                    builder.Append(" from BMQYCZZDYD_BMQ A,BMQYCZZDYD_KLX B");
                    builder.Append(" where  A.JLBH=").Append(billId);
                    builder.Append(" and B.HYKTYPE=").Append(cardType);
                    builder.Append(" and A.BMQID=").Append(couponId);
                    builder.Append(" and A.JLBH=B.JLBH and A.BMQID=B.BMQID ");
                    cmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        ruleDetail.cardType = cardType;
                        ruleDetail.billId = billId;
                        ruleDetail.payMoney = DbUtils.GetInt(dr, 0);
                        ruleDetail.couponId = DbUtils.GetInt(dr, 1);
                        ruleDetail.couponMoney = DbUtils.GetDouble(dr, 2);
                        ruleDetail.validDate = DbUtils.GetDateTime(dr, 3);
                        ruleDetail.limitNumber = DbUtils.GetInt(dr, 4);
                        ruleDetail.limitContent = DbUtils.GetString(dr, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        ruleDetail.limitNumberVip = DbUtils.GetInt(dr, 6);
                        ruleDetail.limitContentVip = DbUtils.GetString(dr, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        ruleDetail.limitNumber_VipType = DbUtils.GetInt(dr, 8);
                        ruleDetail.limitContent_VipType = DbUtils.GetString(dr, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        ruleDetail.limitNumber_Day = DbUtils.GetInt(dr, 10);
                        ruleDetail.limitContent_Day = DbUtils.GetString(dr, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    }
                    dr.Close();
                    cmd.Parameters.Clear();

                }
                //开始退款
                int seqCLJLId = 0;
                seqCLJLId = SeqGenerator.GetSeq("CRMDB", "HYK_YHQCLJL", 1);

                //调用微信退款
                WxPayData inputObj = new WxPayData();
                WxPayData outputObj = new WxPayData();
                string outRefundNo = WxPayApi.GenerateOutTradeNo(vipId);
                inputObj.SetValue("out_trade_no", noPayment.code);
                inputObj.SetValue("total_fee", noPayment.totalMoney);
                inputObj.SetValue("refund_fee", noPayment.totalMoney);
                inputObj.SetValue("out_refund_no", outRefundNo);
                inputObj.SetValue("op_user_id", localZFConfig.MCHID);
                if (condition.refundMode == 0)
                    inputObj.SetValue("refund_account", "REFUND_SOURCE_UNSETTLED_FUNDS");
                else
                    inputObj.SetValue("refund_account", "REFUND_SOURCE_RECHARGE_FUNDS");

                int cljlid = 0;//处理记录
                cljlid = SeqGenerator.GetSeq("CRMDB", "WX_PAY_CLJL", 1);

                // As in the single-coupon refund, every write from here on shares one transaction,
                // and that transaction commits only when the WeChat refund is confirmed or was not
                // requested.
                DbTransaction tran = connection.BeginTransaction();
                try
                {
                    cmd.Transaction = tran;
                    //钱买电子券
                    if (noPayment.payType == (int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCouponSubmit_YHQ_Type)
                    {
                        //解冻
                        bool b = reFundBuyCouponLimit(out msg, cmd, qty, payTime, ruleDetail,noPayment.openId);
                        Log_BllProc.Info("微信退款-钱买电子券退款解冻", "CrmSubmitBuyCouponPackageOrderRefund-reFundBuyCouponLimit", new object[] { AppHtml5InterfaceData, b, msg });

                        //不是同步查询单据状态的话
                        if (b)
                        {
                            cmd.Parameters.Clear();
                            builder.Length = 0;
                            builder.Append(" update WX_PAYJL set");
                            if (condition.refundType == 1)
                            {
                                builder.Append(" STATUS=5");
                            }
                            else
                            {
                                builder.Append(" STATUS=2");
                            }

                            if (condition.refundType != 1)
                            {
                                builder.Append(" ,REFUND='").Append(outRefundNo).Append("'");
                            }
                            builder.Append(" ,REFUNDTIME=");
                            DbUtils.SpellSqlParameter(cmd.Connection, builder, "", "REFOUNDTIME", "");
                            builder.Append(" where CODE='").Append(noPayment.code).Append("'");
                            builder.Append(" and OPENID='").Append(noPayment.openId).Append("'");
                            builder.Append(" and STATUS=1");
                            cmd.CommandText = builder.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "REFOUNDTIME", serverTime);
                            if (cmd.ExecuteNonQuery() != 1)
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = "未存券情况退款失败";
                                return;
                            }
                            else
                            {
                                if (condition.refundType != 1)
                                {
                                    //扎临时表
                                    cmd.Parameters.Clear();
                                    builder.Length = 0;
                                    builder.Append(" insert into WX_PAYJL_TM(CODE,HYID,HYKTYPE,HYK_NO,UNIONID,OPENID,PUBLICID,GZJLBH,DJSJ,JE,CLLX,PREPAYID)");
                                    builder.Append(" select CODE,HYID,HYKTYPE,HYK_NO,UNIONID,OPENID,PUBLICID,GZJLBH,PAYTIME,JE,CLLX,PREPAYID from WX_PAYJL");
                                    builder.Append(" where CODE='").Append(noPayment.code).Append("'");
                                    builder.Append(" and OPENID='").Append(noPayment.openId).Append("'");
                                    cmd.CommandText = builder.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    cmd.ExecuteNonQuery();
                                    //复制到付款处理流程表
                                    cmd.Parameters.Clear();
                                    builder.Length = 0;
                                    builder.Append(" insert into WX_PAY_CLJL(CODE,PUBLICID,UNIONID,OPENID,GZJLBH,JE,CLLX,HYKTYPE,HYID,HYK_NO,CLSJ,JYBH)");
                                    builder.Append(" select CODE,PUBLICID,UNIONID,OPENID,GZJLBH,JE*(-1),CLLX,HYKTYPE,HYID,HYK_NO,");
                                    DbUtils.SpellSqlParameter(cmd.Connection, builder, "", "CLSJ", "");
                                    builder.Append(" ,").Append(cljlid);
                                    builder.Append(" from WX_PAYJL");
                                    builder.Append(" where CODE='").Append(noPayment.code).Append("'");
                                    builder.Append(" and OPENID='").Append(noPayment.openId).Append("'");
                                    cmd.CommandText = builder.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "CLSJ", serverTime);
                                    cmd.ExecuteNonQuery();
                                }
                            }

                        }
                        //退券
                        if (b)
                        {
                            b = PromProc.ProcBackCouponCrm(out msg, "钱买电子券微信退券", (int)CrmInterface.ChangeCouponDir.ChangeCoupon_Out,
                                vipId,
                                couponId,
                                0,
                                seqCLJLId, cljlid, shopId, serverTime, dueTime.Date, mddm, setMoney, cmd, noPayment.code);
                            Log_BllProc.Info("微信退款-钱买电子券微信退券", "CrmSubmitBuyCouponOrderRefund-PromProc.ProcBackCouponCrm", new object[] { AppHtml5InterfaceData, b, msg });
                        }

                    }
                    //钱买编码券
                    if (noPayment.payType == (int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCodeCouponSubmit_Type)
                    {
                        bool b = reFundBuyCodeCouponLimit(out msg, cmd, qty, payTime, ruleDetail,0,noPayment.openId);
                        Log_BllProc.Info("微信退款-钱买编码券退款退款解冻", "CrmSubmitBuyCouponOrderRefund-reFundBuyCodeCouponLimit", new object[] { AppHtml5InterfaceData, b, msg });

                        //不是同步查询单据状态的话
                        if (b)
                        {
                            cmd.Parameters.Clear();
                            builder.Length = 0;
                            builder.Append(" update WX_PAYJL set");
                            if (condition.refundType == 1)
                            {
                                builder.Append(" STATUS=5");
                            }
                            else
                            {
                                builder.Append(" STATUS=2");
                            }

                            if (condition.refundType != 1)
                            {
                                builder.Append(" ,REFUND='").Append(outRefundNo).Append("'");
                            }
                            builder.Append(" ,REFUNDTIME=");
                            DbUtils.SpellSqlParameter(cmd.Connection, builder, "", "REFOUNDTIME", "");
                            builder.Append(" where CODE='").Append(noPayment.code).Append("'");
                            builder.Append(" and OPENID='").Append(noPayment.openId).Append("'");
                            builder.Append(" and STATUS=1");
                            cmd.CommandText = builder.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "REFOUNDTIME", serverTime);
                            if (cmd.ExecuteNonQuery() != 1)
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = "未存券情况退款失败";
                                return;
                            }
                            else
                            {
                                if (condition.refundType != 1)
                                {
                                    //扎临时表
                                    cmd.Parameters.Clear();
                                    builder.Length = 0;
                                    builder.Append(" insert into WX_PAYJL_TM(CODE,HYID,HYKTYPE,HYK_NO,UNIONID,OPENID,PUBLICID,GZJLBH,DJSJ,JE,CLLX,PREPAYID)");
                                    builder.Append(" select CODE,HYID,HYKTYPE,HYK_NO,UNIONID,OPENID,PUBLICID,GZJLBH,PAYTIME,JE,CLLX,PREPAYID from WX_PAYJL");
                                    builder.Append(" where CODE='").Append(noPayment.code).Append("'");
                                    builder.Append(" and OPENID='").Append(noPayment.openId).Append("'");
                                    cmd.CommandText = builder.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    cmd.ExecuteNonQuery();
                                    //复制到付款处理流程表
                                    cmd.Parameters.Clear();
                                    builder.Length = 0;
                                    builder.Append(" insert into WX_PAY_CLJL(CODE,PUBLICID,UNIONID,OPENID,GZJLBH,JE,CLLX,HYKTYPE,HYID,HYK_NO,CLSJ,JYBH)");
                                    builder.Append(" select CODE,PUBLICID,UNIONID,OPENID,GZJLBH,JE*(-1),CLLX,HYKTYPE,HYID,HYK_NO,");
                                    DbUtils.SpellSqlParameter(cmd.Connection, builder, "", "CLSJ", "");
                                    builder.Append(" ,").Append(cljlid);
                                    builder.Append(" from WX_PAYJL");
                                    builder.Append(" where CODE='").Append(noPayment.code).Append("'");
                                    builder.Append(" and OPENID='").Append(noPayment.openId).Append("'");
                                    cmd.CommandText = builder.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "CLSJ", serverTime);
                                    cmd.ExecuteNonQuery();
                                }
                            }

                        }
                        //退编码券
                        if (b)
                        {
                            for (int i = 0; i < codeAccounts.Count; i++)
                            {
                                ICrmBLL iCrmBLL = new ICrmBLL();
                                bool iResult = false;
                                string str = string.Empty;
                                iResult = iCrmBLL.SetCouponCodeUnavailable(vipId, codeAccounts[i].code, out str);
                                Log_BllProc.Info("微信退款-钱买编码券退款-Crm作废", "CrmSubmitBuyCouponOrderRefund",
                                    new object[] { vipId, codeAccounts[i].code, msg });
                                if (!iResult)
                                {
                                    b = false;
                                    Log_Error.Error("微信退款-钱买编码券退款-Crm作废报错", "CrmSubmitBuyCouponOrderRefund",
                                        new object[] { vipId, codeAccounts[i].code, msg });
                                    msg = "编码券作废失败,无法退款";
                                    break;
                                }
                            }

                        }

                    }






                    //钱买卡券包
                    if (noPayment.payType == (int)CrmHtml5Interface.WeChatInterfaceType.InterfaceType_BuyCouponPackageSubmit_Type)
                    {
                            // Package orders mark the payment row directly, with the same STATUS=1
                            // guard and the same status codes. The temp and processing copies are
                            // made when refundType is not 1.
                            cmd.Parameters.Clear();
                            builder.Length = 0;
                            builder.Append(" update WX_PAYJL set");
                            if (condition.refundType == 1)
                            {
                                builder.Append(" STATUS=5");
                            }
                            else
                            {
                                builder.Append(" STATUS=2");
                            }

                            if (condition.refundType != 1)
                            {
                                builder.Append(" ,REFUND='").Append(outRefundNo).Append("'");
                            }
                            builder.Append(" ,REFUNDTIME=");
                            DbUtils.SpellSqlParameter(cmd.Connection, builder, "", "REFOUNDTIME", "");
                            builder.Append(" where CODE='").Append(noPayment.code).Append("'");
                            builder.Append(" and OPENID='").Append(noPayment.openId).Append("'");
                            builder.Append(" and STATUS=1");
                            cmd.CommandText = builder.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "REFOUNDTIME", serverTime);
                            if (cmd.ExecuteNonQuery() != 1)
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = "未存券情况退款失败";
                                return;
                            }
                            else
                            {
                                if (condition.refundType != 1)
                                {
                                    //扎临时表
                                    cmd.Parameters.Clear();
                                    builder.Length = 0;
                                    builder.Append(" insert into WX_PAYJL_TM(CODE,HYID,HYKTYPE,HYK_NO,UNIONID,OPENID,PUBLICID,GZJLBH,DJSJ,JE,CLLX,PREPAYID)");
                                    builder.Append(" select CODE,HYID,HYKTYPE,HYK_NO,UNIONID,OPENID,PUBLICID,GZJLBH,PAYTIME,JE,CLLX,PREPAYID from WX_PAYJL");
                                    builder.Append(" where CODE='").Append(noPayment.code).Append("'");
                                    builder.Append(" and OPENID='").Append(noPayment.openId).Append("'");
                                    cmd.CommandText = builder.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    cmd.ExecuteNonQuery();
                                    //复制到付款处理流程表
                                    cmd.Parameters.Clear();
                                    builder.Length = 0;
                                    builder.Append(" insert into WX_PAY_CLJL(CODE,PUBLICID,UNIONID,OPENID,GZJLBH,JE,CLLX,HYKTYPE,HYID,HYK_NO,CLSJ,JYBH)");
                                    builder.Append(" select CODE,PUBLICID,UNIONID,OPENID,GZJLBH,JE*(-1),CLLX,HYKTYPE,HYID,HYK_NO,");
                                    DbUtils.SpellSqlParameter(cmd.Connection, builder, "", "CLSJ", "");
                                    builder.Append(" ,").Append(cljlid);
                                    builder.Append(" from WX_PAYJL");
                                    builder.Append(" where CODE='").Append(noPayment.code).Append("'");
                                    builder.Append(" and OPENID='").Append(noPayment.openId).Append("'");
                                    cmd.CommandText = builder.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "CLSJ", serverTime);
                                    cmd.ExecuteNonQuery();
                                }
                            }

                        // Each coupon in the package goes back through ProcBackCouponCrm with its
                        // own amount. The first failure stops the loop and leaves its text in msg,
                        // which is checked after the loop.
                        bool b = true;
                        //退券
                        for (int i = 0; i < qbqList.Count; i++)
                        {
                            // Each item is returned with its own coupon id, amount and end date.
                            // All items share seqCLJLId and cljlid, so the whole package is
                            // recorded under one processing record.
                            b = PromProc.ProcBackCouponCrm(out msg, "钱买电子券包微信退券", (int)CrmInterface.ChangeCouponDir.ChangeCoupon_Out,
                            vipId,
                            qbqList[i].qid,
                            0,
                            seqCLJLId, cljlid, shopId, serverTime, qbqList[i].jsrq, mddm, qbqList[i].je, cmd, noPayment.code);
                            Log_BllProc.Info("微信退款-钱买电子券微信退券", "CrmSubmitBuyCouponOrderRefund-PromProc.ProcBackCouponCrm", new object[] { AppHtml5InterfaceData, b, msg });
                            // Stopping at the first failure leaves that item's msg in place, and
                            // the check below then rolls back the returns that already ran.
                            if (!b)
                                break;
                        }

                    }






                    // A message from the package loop or from the coupon branches stops the refund
                    // before WeChat Pay is contacted.
                    if (msg.Length > 0)
                    {
                        tran.Rollback();
                    }
                    else
                    {
                        if (condition.refundType != 1)
                        {
                            // The refund request and the success test match the single-coupon
                            // method: both result codes must be SUCCESS and refund_fee must equal
                            // the order amount.
                            outputObj = WxPayApi.Refund(inputObj, localZFConfig, 6);
                            Log_BllProc.Info("微信退款-退款结果", "CrmSubmitBuyCouponPackageOrderRefund-WxPayApi.Refund", new object[] { AppHtml5InterfaceData, inputObj, outputObj });
                            WeChatBuyCouponPayProc.CheckOrder checkOrder = new WeChatBuyCouponPayProc.CheckOrder();

                            checkOrder = JsonConvert.DeserializeObject<WeChatBuyCouponPayProc.CheckOrder>(outputObj.ToJson());
                            if (checkOrder.return_code == "SUCCESS" && checkOrder.result_code == "SUCCESS"
                                && checkOrder.refund_fee == noPayment.totalMoney)
                            {
                            }
                            else
                            {

                                msg = "退款失败：" + checkOrder.err_code_des;
                                Log_BllProc.Info("微信退款-失败", "CrmSubmitBuyCouponPackageOrderRefund-WxPayApi.Refund", new object[] { AppHtml5InterfaceData, inputObj, checkOrder });
                            }
                        }
                        if (msg.Length <= 0)
                            tran.Commit();
                        else
                            tran.Rollback();
                    }
                }
                catch (Exception tranEx)
                {
                    tran.Rollback();
                    // The trailing 1 marks a failure inside the transaction, which lets a caller
                    // tell it apart from the outer catch's message.
                    msg = "微信服务处理出错1";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    Log_Error.Error("微信退款-异常", "CrmSubmitBuyCouponPackageOrderRefund-Exception-DB", new object[] { AppHtml5InterfaceData, tranEx.ToString(), cmd.CommandText });
                }
            }
            catch (Exception e)
            {
                msg = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
                Log_Error.Error("微信退款-异常", "CrmSubmitBuyCouponPackageOrderRefund-Exception-ALL", new object[] { AppHtml5InterfaceData, e.ToString(), cmd.CommandText });
                return;
            }
            finally
            {
                connection.Close();
            }
            // Any message still set after the transaction, including a refused WeChat refund, is
            // returned as the error with apiStatus 1.
            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
            }
        }


    }
}
