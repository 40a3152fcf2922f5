/*
 * Handles two WeChat Pay flows against the CRMDB database: confirming an order when a payment
 * success notification arrives, and refunding an order in which money bought an electronic coupon.
 * Each method opens its own connection and reuses one command and one StringBuilder for every
 * statement, clearing parameters in between because the same parameter names are added again. The
 * payment path reads the WX_PAYJL row by CODE and OPENID and then, in one transaction, marks it
 * paid, deletes its WX_PAYJL_TM row, writes a WX_PAY_CLJL record and hands the shared command to a
 * success handler chosen by CLLX. The refund path checks the order status and the member's coupon
 * balance, returns the coupon and writes a negative WX_PAY_CLJL record in a transaction, and
 * commits only after the WeChat refund call reports success. Errors travel as a message string,
 * and an empty message means success.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Xml.Serialization;
using System.Data.Common;
using BravaLia.Pub;
using System.Web.Configuration;
using System.Linq;
using EVVONEX.Pub;
using BravaLia.Crm.WeChatPay;
using Newtonsoft.Json;
using NoteLib;

namespace BravaLia.Crm.AppServer
{
	public partial class WeChatBuyCouponPayProc
    {
        #region 支付成功处理
        /// <summary>
        /// 微信支付成功(回调通知)
        /// </summary>
        public static bool WeChatSubmitPay(out string msg, WeChatPaySuccessCondition condition)
        {
            // mAuthid is read before any database work and is passed only to the CLLX 4 and CLLX 6
            // handlers.
            string mAuthid = BaseUtil.getMAuthid();
            msg = string.Empty;
            string logMsg = string.Empty;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dataReader = null;
            StringBuilder sbSql = new StringBuilder();
            try
            {
                // If opening fails, the catch sets msg, and the length check below returns false
                // before any query runs.
                conn.Open();
            }
            catch (Exception ex)
            {
                msg = "微信服务处理出错";
                // MyDbException messages are logged on their own; any other exception also logs
                // the command text current at that moment.
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    logMsg = msg + " " + ex.Message;
                }
                else
                {
                    logMsg = msg + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmAppServerPlatform.WriteErrorLog("WeChatSuccessPay 1:,time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");
            }

            // A non-empty msg at this point can only come from the failed open above.
            if (msg.Length > 0) return false;

            try
            {
                // These stay 0 unless the lookup finds a row; a missing row returns early, so
                // every later step works with values read from the database.
                int status = 0;
                int clLX = 0;
                int gzjlbh = 0;
                int hyId = 0;
                int payJLBH = 0;
                sbSql.Length = 0;
                // The order is matched on both CODE and OPENID, so a notification whose openid
                // differs from the stored one is treated as an unknown order.
                sbSql.Append(" select STATUS,CLLX,GZJLBH,HYID,PUBLICID from WX_PAYJL ");
                sbSql.Append(" where CODE = ").Append(DbUtils.SpellSqlParameter(conn, "CODE"));
                sbSql.Append(" and OPENID = ").Append(DbUtils.SpellSqlParameter(conn, "OPENID"));

                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", condition.code);
                DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", condition.openid);
                dataReader = cmd.ExecuteReader();
                // Only the first matching row is read.
                if (dataReader.Read())
                {
                    status = DbUtils.GetInt(dataReader, 0);
                    clLX = DbUtils.GetInt(dataReader, 1);
                    gzjlbh = DbUtils.GetInt(dataReader, 2);
                    hyId = DbUtils.GetInt(dataReader, 3);
                    // payJLBH is filled from the PUBLICID column and is passed only to
                    // PayParkingSuccess.
                    payJLBH = DbUtils.GetInt(dataReader, 4);
                }
                else
                {
                    // The early return still passes through the outer finally, which closes the
                    // connection.
                    dataReader.Close();
                    cmd.Parameters.Clear();
                    CrmAppServerPlatform.WriteErrorLog("WeChatSuccessPay 2:time=" + DateTime.Now.ToLongTimeString() + "\r\n该单号不存在！\r\n orderCode:" + condition.code + "\r\n");
                    msg = "该单号不存在！";
                    return false;
                }

                // The reader is closed before the same command runs another statement, and the
                // parameters are cleared so CODE and OPENID are not added twice when the next
                // statement adds them again.
                dataReader.Close();
                cmd.Parameters.Clear();
                // Database server time, not local time, is used for PAYTIME and CLSJ, so both
                // stamps written in the transaction are the same value.
                DateTime time = DbUtils.GetDbServerTime(cmd);

                // The sequence number is taken before the transaction begins and is written below
                // as the JYBH of the processing record.
                int clSeq = SeqGenerator.GetSeq("CRMDB", "WX_PAY_CLJL", 1);
                                
                // Every statement from here to the commit runs in this one transaction; each early
                // return below rolls it back first.
                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    // The command is attached to the transaction so that both its own statements
                    // and those the handlers run on it belong to it.
                    cmd.Transaction = tran;
                    //状态为0，开始支付
                    if (status == 0)
                    {
                        cmd.Parameters.Clear();
                        sbSql.Length = 0;
                        // The STATUS=0 condition together with the check that exactly one row
                        // changed lets only one notification move the order to 1; a repeated or
                        // concurrent one matches zero rows, rolls back and gets the status error.
                        sbSql.Append(" update WX_PAYJL set STATUS=1");
                        sbSql.Append(" ,TRANSACTIONID=");
                        DbUtils.SpellSqlParameter(cmd.Connection, sbSql, "", "TRANSACTIONID");
                        sbSql.Append(" ,WXPAYTIME=");
                        DbUtils.SpellSqlParameter(cmd.Connection, sbSql, "", "WXPAYTIME");
                        sbSql.Append(" ,PAYTIME=");
                        DbUtils.SpellSqlParameter(cmd.Connection, sbSql, "", "PAYTIME");
                        sbSql.Append(" where CODE = ").Append(DbUtils.SpellSqlParameter(conn, "CODE"));
                        sbSql.Append(" and OPENID = ").Append(DbUtils.SpellSqlParameter(conn, "OPENID"));
                        sbSql.Append(" and STATUS=0");
                        cmd.CommandText = sbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                        // TRANSACTIONID and WXPAYTIME are copied from the condition, and the extra
                        // flag passes the configured database charset setting to the helper.
                        DbUtils.AddStrInputParameterAndValue(cmd, 32, "TRANSACTIONID", condition.transactionId, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        DbUtils.AddStrInputParameterAndValue(cmd, 20, "WXPAYTIME", condition.time_end, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "PAYTIME", time);
                        DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", condition.code);
                        DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", condition.openid);
                        if (cmd.ExecuteNonQuery() != 1)
                        {
                            tran.Rollback();
                            cmd.Parameters.Clear();
                            msg = "该订单状态异常！";
                            return false;
                        }
                        cmd.Parameters.Clear();
                        sbSql.Length = 0;
                        // Exactly one pending row must exist in WX_PAYJL_TM; if it is already
                        // gone, the status update above is rolled back as well and "此订单已结束!" is
                        // returned.
                        sbSql.Append("delete from WX_PAYJL_TM where CODE = ").Append(DbUtils.SpellSqlParameter(conn, "CODE"));
                        sbSql.Append(" and OPENID = ").Append(DbUtils.SpellSqlParameter(conn, "OPENID"));
                        cmd.CommandText = sbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", condition.code);
                        DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", condition.openid);
                        if (cmd.ExecuteNonQuery() != 1)
                        {
                            tran.Rollback();
                            cmd.Parameters.Clear();
                            msg = "此订单已结束!";
                            return false;
                        }
                        
                        cmd.Parameters.Clear();
                        sbSql.Length = 0;
                        // Copies the order row into WX_PAY_CLJL with CLSJ set to the server time
                        // and JYBH set to clSeq; the number of inserted rows is not checked.
                        sbSql.Append(" insert into WX_PAY_CLJL(CODE,PUBLICID,UNIONID,OPENID,GZJLBH,JE,CLLX,HYKTYPE,HYID,HYK_NO,CLSJ,JYBH)");
                        sbSql.Append(" select CODE,PUBLICID,UNIONID,OPENID,GZJLBH,JE,CLLX,HYKTYPE,HYID,HYK_NO,");
                        DbUtils.SpellSqlParameter(cmd.Connection, sbSql, "", "CLSJ");
                        sbSql.Append(" ,").Append(clSeq);
                        sbSql.Append(" from WX_PAYJL");
                        sbSql.Append(" where CODE = ").Append(DbUtils.SpellSqlParameter(conn, "CODE"));
                        sbSql.Append(" and OPENID = ").Append(DbUtils.SpellSqlParameter(conn, "OPENID"));
                        cmd.CommandText = sbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "CLSJ", time);
                        DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", condition.code);
                        DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", condition.openid);
                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();

                        //购买电子优惠券
                        if (clLX == 1)
                            BuyCouponSuccess(out msg, cmd, condition, hyId, time, gzjlbh);
                        //停车卡续缴
                        if (clLX == 2)
                        {
                            // Each handler gets the shared command, so its work joins this
                            // transaction, and its out msg decides below whether everything
                            // commits. At most one CLLX branch can match; a CLLX outside 1 to 9
                            // runs no handler, leaves msg empty and the paid status is committed.
                            PayParkingSuccess(out msg, cmd, condition, time, payJLBH);
                        }
                        //购买礼品卡
                        if (clLX == 3)
                        {
                            PayGiftCardSuccess(out msg, cmd, condition);
                        }
                        //积分商城、优惠券兑换
                        if (clLX == 4)
                        {
                            PayJFSCSuccess(out msg, cmd, condition, time, mAuthid);
                        }
                        //积分买优惠券
                        if (clLX == 5)
                        {
                            BuyCouponSuccessBMQ(out msg, cmd, condition, hyId, time, gzjlbh);
                        }
                        //买入储值卡
                        if (clLX == 6)
                        {
                            BuyCashCardSuccess(out msg, cmd, condition, mAuthid);
                        }
                        //购买电子优惠券套餐
                        if (clLX == 7)
                        {
                            // hyId and gzjlbh are the values read from WX_PAYJL, and time is the
                            // same server time used for PAYTIME.
                            BuyCouponPackageSuccess(out msg, cmd, condition, hyId, time, gzjlbh);
                        }
                        //会员卡充值
                        if (clLX == 8)
                        {
                            HykChargeSuccess(out msg, cmd, condition, hyId, time, gzjlbh);
                        }

                        //会员卡会员购买优惠券(钱)
                        if (clLX == 9)
                        {
                            // Because msg is an out argument, the handler that ran is the one
                            // whose message counts; earlier values are overwritten.
                            PayHYKSuccess(out msg, cmd, condition, hyId, time, gzjlbh);
                        }
                    }
                    //存在重复通知的问题(在买券成后可能触发),更新微信支付返回的单号
                    else if (status == 1)
                    {
                        // Status 1 means the order is already confirmed, so a repeated
                        // notification only refreshes TRANSACTIONID and WXPAYTIME; no handler runs
                        // and no log row is written, but exactly one STATUS=1 row must still
                        // match.
                        cmd.Parameters.Clear();
                        sbSql.Length = 0;
                        sbSql.Append(" update WX_PAYJL set");
                        sbSql.Append(" TRANSACTIONID=");
                        DbUtils.SpellSqlParameter(conn, sbSql, "", "TRANSACTIONID");

                        sbSql.Append(" ,WXPAYTIME=");
                        DbUtils.SpellSqlParameter(conn, sbSql, "", "WXPAYTIME");

                        sbSql.Append(" where CODE=");
                        DbUtils.SpellSqlParameter(cmd.Connection, sbSql, "", "CODE");

                        sbSql.Append(" and OPENID=");
                        DbUtils.SpellSqlParameter(cmd.Connection, sbSql, "", "OPENID");

                        sbSql.Append(" and STATUS=1");

                        cmd.CommandText = sbSql.ToString();

                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                        DbUtils.AddStrInputParameterAndValue(cmd, 32, "TRANSACTIONID", condition.transactionId, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        DbUtils.AddStrInputParameterAndValue(cmd, 20, "WXPAYTIME", condition.time_end, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        // Unlike the status 0 branch, CODE and OPENID here are also added with the
                        // charset flag.
                        DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", condition.code, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", condition.openid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);

                        if (cmd.ExecuteNonQuery() != 1)
                        {
                            tran.Rollback();
                            cmd.Parameters.Clear();
                            msg = "该订单状态异常！";
                            return false;
                        }
                        cmd.Parameters.Clear();
                    }

                    // A handler message rolls back every change made here, including the status
                    // update and log row. Any status other than 0 or 1, for example 2 after a
                    // refund, runs no statement, keeps msg empty and commits an empty transaction,
                    // so the method returns true.
                    if (msg.Length > 0)
                    {
                        tran.Rollback();
                    }
                    else
                    {
                        tran.Commit();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception inside the transaction undoes all of its changes; the log
                    // label number tells this catch apart from the outer one.
                    tran.Rollback();
                    msg = "微信服务处理出错";
                    if (ex is EVVONEX.Pub.MyDbException)
                    {
                        logMsg = msg + " " + ex.Message;
                    }
                    else
                    {
                        logMsg = msg + " " + ex.Message + " " + cmd.CommandText;
                    }
                    CrmAppServerPlatform.WriteErrorLog("WeChatSuccessPay 3:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n orderCode:" + condition.code + "\r\n");
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the transaction: the lookup, the server time read, the
                // sequence call and BeginTransaction.
                msg = "微信服务处理出错";
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    logMsg = msg + " " + ex.Message;
                }
                else
                {
                    logMsg = msg + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmAppServerPlatform.WriteErrorLog("WeChatSuccessPay 4:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n orderCode:" + condition.code + "\r\n");
            }
            finally
            {
                // Runs on every exit, including the returns inside the transaction.
                conn.Close();
            }
            // True only when no step set a message.
            return msg.Length == 0;
        }
        #endregion
        #region 钱买券退款

        /// <summary>
        /// Refunds a paid money-for-coupon order of the user given in AppHtml5InterfaceData;
        /// results go to AppInterfaceData, where every failure path sets apiStatus to 1 and info to
        /// the message.
        /// </summary>
        public static void WeChatSubmitBuyCouponOrderRefund(out CrmAppInterface AppInterfaceData, WeChatPayReturncondition condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string msg = string.Empty;//返回的结果

            AppInterfaceData = new CrmAppInterface();
            // The timestamp is set first so it is present on every return path.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);


            string logMsg = string.Empty;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dataReader = null;
            StringBuilder sbSql = new StringBuilder();
            try
            {
                // On failure the method returns at once; the try with the finally that closes the
                // connection has not started yet.
                conn.Open();
            }
            catch (Exception ex)
            {
                msg = "微信服务处理出错";
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    logMsg = msg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    logMsg = msg + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatBuyCouponRefundOrder:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");
                return;
            }
            try
            {
                string unionid = AppHtml5InterfaceData.unionid;
                int publicid = AppHtml5InterfaceData.publicid;
                string openid = AppHtml5InterfaceData.openid;
                WxPayConfig.WXZFConfig config = new WxPayConfig.WXZFConfig();
                // The loop copies the first entry of WXZFConfigs and breaks, so that entry signs
                // the refund; with an empty list config keeps its default field values.
                for (int i = 0; i < CrmAppServerPlatform.WXZFConfigs.Count; i++)
                {
                    config.appId = CrmAppServerPlatform.WXZFConfigs[i].appId;
                    config.KEY = CrmAppServerPlatform.WXZFConfigs[i].KEY;
                    config.MCHID = CrmAppServerPlatform.WXZFConfigs[i].MCHID;
                    config.SSLCERT_PASSWORD = CrmAppServerPlatform.WXZFConfigs[i].SSLCERT_PASSWORD;
                    config.SSLCERT_PATH = CrmAppServerPlatform.WXZFConfigs[i].SSLCERT_PATH;
                    config.WechatPayUrl = CrmAppServerPlatform.WXZFConfigs[i].WechatPayUrl;
                    config.publicid = CrmAppServerPlatform.WXZFConfigs[i].publicid;
                    break;
                }
                NoPaymentOrder payOrder = new NoPaymentOrder();
                int gzjlbh = 0;
                int cardType = 0;
                int couponId = 0;
                int id = 0;
                int vipId = 0;
                int shopId = 0;
                double payMoney = 0;
                int status = 0;
                DateTime couponEndTime = DateTime.MinValue;
                DateTime payTime = DateTime.MinValue;
                sbSql.Length = 0;
                // Joins the order with its coupon detail row, only for CLLX=1 orders, matched by
                // the code from condition and the openid from AppHtml5InterfaceData. JE becomes
                // totalMoney, SL becomes id, BILLMDID becomes shopId, SETMONEY becomes payMoney
                // and YHQJSRQ becomes couponEndTime.
                sbSql.Append(" select a.CODE,a.OPENID,a.JE,a.CLLX,a.GZJLBH,a.HYKTYPE,b.YHQID,b.SL,a.HYID,b.BILLMDID,b.SETMONEY,b.YHQJSRQ,a.PAYTIME,a.STATUS  ");
                sbSql.Append(" from  WX_PAYJL a,WX_PAYJL_YHQ b");
                sbSql.Append(" where b.CODE=a.CODE  and a.CLLX=1");
                sbSql.Append(" and a.CODE=").Append(DbUtils.SpellSqlParameter(conn, "CODE"));
                sbSql.Append(" and a.OPENID=").Append(DbUtils.SpellSqlParameter(conn, "OPENID"));
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", condition.code);
                DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", AppHtml5InterfaceData.openid);
                dataReader = cmd.ExecuteReader();
                // Only the first joined row is read.
                if (dataReader.Read())
                {
                    payOrder.code = DbUtils.GetString(dataReader, 0);
                    payOrder.openId = DbUtils.GetString(dataReader, 1);
                    payOrder.totalMoney = DbUtils.GetInt(dataReader, 2);
                    payOrder.payType = DbUtils.GetInt(dataReader, 3);
                    gzjlbh = DbUtils.GetInt(dataReader, 4);
                    cardType = DbUtils.GetInt(dataReader, 5);
                    couponId = DbUtils.GetInt(dataReader, 6);
                    id = DbUtils.GetInt(dataReader, 7);
                    vipId = DbUtils.GetInt(dataReader, 8);
                    shopId = DbUtils.GetInt(dataReader, 9);
                    payMoney = DbUtils.GetDouble(dataReader, 10);
                    couponEndTime = DbUtils.GetDateTime(dataReader, 11);
                    payTime = DbUtils.GetDateTime(dataReader, 12);
                    status = DbUtils.GetInt(dataReader, 13);
                }
                dataReader.Close();
                cmd.Parameters.Clear();
                // status stays 0 when no row was read, so a missing order and a row with STATUS 0
                // both get the not-found message; 2 and 3 are refused, and every other value,
                // including 1, continues.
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
                }
                if (!string.IsNullOrEmpty(msg))
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    return;
                }
                // Server time is used for the coupon expiry check, the coupon return, REFUNDTIME
                // and CLSJ.
                DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                string shdm = "";
                string mddm = "";
                cmd.Parameters.Clear();
                sbSql.Length = 0;
                // If no MDDY row matches shopId, mddm stays an empty string and is passed to the
                // coupon return as it is.
                sbSql.Append(" select SHDM,MDDM from MDDY where MDID=").Append(shopId);
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dataReader = cmd.ExecuteReader();
                if (dataReader.Read())
                {
                    shdm = DbUtils.GetString(dataReader, 0);
                    mddm = DbUtils.GetString(dataReader, 1);
                }
                dataReader.Close();
                double couponMoney = 0;
                ICrmBLL crmBLL = new ICrmBLL();
                List<Crm_CouponInfo> vipCouponInfo = null;
                // The end date is formatted as yyyy-MM-dd both for the CRM query and for the
                // string comparison in the filter below, so a CRM coupon matches only if its
                // couponEndTime uses the same text form.
                var couponTime = couponEndTime.ToString("yyyy-MM-dd");
                var flag = crmBLL.GetVipCouponsById(vipId, couponTime, out vipCouponInfo, out msg);
                // Refuses when the call returns false, the list is null or the list is empty;
                // thanks to short-circuiting, Count is read only when the call succeeded and the
                // list is not null. The CRM message is logged before msg is replaced.
                if (!(flag && vipCouponInfo != null) || vipCouponInfo.Count == 0)
                {
                    Log_BllProc.Error($"电子优惠券退款-Crm查券", "WeChatSubmitBuyCouponOrderRefund", new object[] { vipId, couponEndTime, msg });
                    msg = "优惠券Crm查询失败,无法退款";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    return;
                }
                // Keeps coupons of this member and coupon type whose end date text equals the
                // order's and whose end date is not before the server date. A coupon ending on the
                // server's current date compares as 0 and is kept; one that ended the day before
                // compares as -1 and is dropped. The query runs lazily at Any and Sum, so a date
                // that DateTime.Parse cannot read throws there and is caught by the outer catch.
                var couponInfo = vipCouponInfo.Where(o => o.vipId == vipId && o.couponType == couponId && couponTime.Equals(o.couponEndTime) && !(DateTime.Parse(o.couponEndTime).CompareTo(serverTime.Date) < 0));

                if (!couponInfo.Any())
                {
                    msg = "您的优惠券已过期，无法退款";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    return;
                }
                // Balances of all matching coupons are added together: balances 30 and 20 give 50,
                // so a payMoney of 60 is refused and one of 50 passes.
                couponMoney = couponInfo.Sum(o => o.balance);
                if (couponMoney < payMoney)
                {
                    msg = "您的券余额不足,无法退款";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    return;
                }
                WeChatPayBuyCouponRule buyRule = new WeChatPayBuyCouponRule();
                //钱买券
                if (payOrder.payType == 1)
                {
                    cmd.Parameters.Clear();
                    sbSql.Length = 0;
                    // The first query matches only CLLX=1 rows, so payType is 1 whenever the
                    // checks above passed and this lookup runs. It loads the purchase rule for the
                    // bill, card type and coupon; with no matching row buyRule keeps its defaults.
                    // buyRule is later passed to reFundBuyCouponLimit.
                    sbSql.Append(" select A.PAYMONEY,A.YHQID,A.YHQJE,A.JSRQ,A.LIMIT1,A.LIMITCONTENT,A.LIMIT_HY,A.LIMITCONTENT_HY");
                    sbSql.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY ");
                    sbSql.Append(" from WX_BUGCOUPONDYDITEM A,WX_BUGCOUPONDYDITEM_HYKTYPE B");
                    sbSql.Append(" where  A.JLBH=").Append(gzjlbh);
                    sbSql.Append(" and B.HYKTYPE=").Append(cardType);
                    sbSql.Append(" and A.YHQID=").Append(couponId);
                    sbSql.Append(" and A.JLBH=B.JLBH and A.YHQID=B.YHQID ");
                    cmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dataReader = cmd.ExecuteReader();
                    if (dataReader.Read())
                    {
                        buyRule.cardType = cardType;
                        buyRule.billId = gzjlbh;
                        buyRule.payMoney = DbUtils.GetInt(dataReader, 0);
                        buyRule.couponId = DbUtils.GetInt(dataReader, 1);
                        buyRule.couponMoney = DbUtils.GetDouble(dataReader, 2);
                        buyRule.validDate = DbUtils.GetDateTime(dataReader, 3);
                        buyRule.limitNumber = DbUtils.GetInt(dataReader, 4);
                        buyRule.limitContent = DbUtils.GetString(dataReader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        buyRule.limitNumberVip = DbUtils.GetInt(dataReader, 6);
                        buyRule.limitContentVip = DbUtils.GetString(dataReader, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        buyRule.limitNumber_VipType = DbUtils.GetInt(dataReader, 8);
                        buyRule.limitContent_VipType = DbUtils.GetString(dataReader, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        buyRule.limitNumber_Day = DbUtils.GetInt(dataReader, 10);
                        buyRule.limitContent_Day = DbUtils.GetString(dataReader, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    }
                    dataReader.Close();
                    cmd.Parameters.Clear();
                }
                int clSeq = 0;
                // wxPayData1 carries the request fields; wxPayData is replaced by the response of
                // the refund call.
                WxPayData wxPayData = new WxPayData();
                WxPayData wxPayData1 = new WxPayData();
                string strOut_trade_no = WxPayApi.GenerateOutTradeNo(vipId);
                // refund_fee equals total_fee, so the whole JE amount is refunded; out_refund_no
                // is a new number made from vipId and is also stored in the REFUND column.
                wxPayData1.SetValue("out_trade_no", payOrder.code);//微信支付的订单号
                wxPayData1.SetValue("total_fee", payOrder.totalMoney);//钱
                wxPayData1.SetValue("refund_fee", payOrder.totalMoney);//退款钱
                wxPayData1.SetValue("out_refund_no", strOut_trade_no);
                wxPayData1.SetValue("op_user_id", config.MCHID);//操作员
                //退券
                clSeq = SeqGenerator.GetSeq("CRMDB", "WX_PAY_CLJL", 1);
                // The same clSeq is passed to the coupon return and written as JYBH of the
                // negative log row, so the two records share one number.
                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    // The coupon return, limit restore and every statement below run in this
                    // transaction on the shared command.
                    cmd.Transaction = tran;
                    //退券
                    bool flag2 = PromProc.ProcBackCouponCrm(out msg, "钱买券微信退券", 10, vipId, couponId, 0, 0, clSeq, shopId, serverTime, couponEndTime.Date, mddm, payMoney, cmd, payOrder.code);
                    // Purchase limits are restored only after the coupon return succeeds;
                    // reFundBuyCouponLimit gets the SL value as id, the original PAYTIME and
                    // buyRule. Each call sets msg through out, and that message decides the
                    // rollback below.
                    if (flag2)
                    {
                        flag2 = reFundBuyCouponLimit(out msg, cmd, id, payTime, buyRule, 0, payOrder.openId);
                        if (flag2)
                        {
                            cmd.Parameters.Clear();
                            sbSql.Length = 0;
                            sbSql.Append(" update WX_PAYJL set");
                            // The STATUS=1 condition allows only a paid, not yet refunded order to
                            // move to 2, storing the refund number and the server time.
                            sbSql.Append(" STATUS=2,REFUND='").Append(strOut_trade_no).Append("'");
                            sbSql.Append(" ,REFUNDTIME=");
                            DbUtils.SpellSqlParameter(cmd.Connection, sbSql, "", "REFOUNDTIME");
                            sbSql.Append(" where CODE='").Append(payOrder.code).Append("'");
                            sbSql.Append(" and OPENID='").Append(payOrder.openId).Append("'");
                            sbSql.Append(" and STATUS=1");
                            cmd.CommandText = sbSql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "REFOUNDTIME", serverTime);
                            if (cmd.ExecuteNonQuery() != 1)
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = "未存券情况退款失败";
                                return;
                            }

                            cmd.Parameters.Clear();
                            sbSql.Length = 0;
                            // Puts the order back into WX_PAYJL_TM with its original PAYTIME as
                            // DJSJ, recreating the row that the payment confirmation deleted.
                            sbSql.Append(" insert into WX_PAYJL_TM(CODE,HYID,HYKTYPE,HYK_NO,UNIONID,OPENID,PUBLICID,GZJLBH,DJSJ,JE,CLLX,PREPAYID)");
                            sbSql.Append(" select CODE,HYID,HYKTYPE,HYK_NO,UNIONID,OPENID,PUBLICID,GZJLBH,PAYTIME,JE,CLLX,PREPAYID from WX_PAYJL");
                            sbSql.Append(" where CODE='").Append(payOrder.code).Append("'");
                            sbSql.Append(" and OPENID='").Append(payOrder.openId).Append("'");
                            cmd.CommandText = sbSql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();

                            cmd.Parameters.Clear();
                            sbSql.Length = 0;
                            // Same columns as the payment log row but with JE negated, so a JE of
                            // 500 is recorded as -500.
                            sbSql.Append(" insert into WX_PAY_CLJL(CODE,PUBLICID,UNIONID,OPENID,GZJLBH,JE,CLLX,HYKTYPE,HYID,HYK_NO,CLSJ,JYBH)");
                            sbSql.Append(" select CODE,PUBLICID,UNIONID,OPENID,GZJLBH,JE*(-1),CLLX,HYKTYPE,HYID,HYK_NO,");
                            DbUtils.SpellSqlParameter(cmd.Connection, sbSql, "", "CLSJ");
                            sbSql.Append(" ,").Append(clSeq);
                            sbSql.Append(" from WX_PAYJL");
                            sbSql.Append(" where CODE='").Append(payOrder.code).Append("'");
                            sbSql.Append(" and OPENID='").Append(payOrder.openId).Append("'");
                            cmd.CommandText = sbSql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "CLSJ", serverTime);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // If the coupon return or the limit restore set a message, no request goes to
                    // WeChat and all database changes are undone.
                    if (msg.Length > 0)
                    {
                        tran.Rollback();
                    }
                    else
                    {
                        // The refund call runs while the transaction is still open, so the coupon
                        // return, status change and log rows are committed only if return_code and
                        // result_code are both SUCCESS and the refunded amount equals JE;
                        // otherwise everything is rolled back and WeChat's err_code_des is added
                        // to the message.
                        wxPayData = WxPayApi.Refund(wxPayData1, config, 6 );
                        CheckOrder check = new CheckOrder();
                        // The response is turned into JSON and read into CheckOrder to get typed
                        // fields for the checks.
                        check = JsonConvert.DeserializeObject<CheckOrder>(wxPayData.ToJson());
                        if (check.return_code == "SUCCESS" && check.result_code == "SUCCESS" && check.refund_fee == payOrder.totalMoney)
                        {
                            //退款成功
                            tran.Commit();
                        }
                        else
                        {
                            tran.Rollback();
                            msg = "退券成功！微信退款：" + check.err_code_des;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the transaction undoes all of its changes; the message set
                    // here is reported to the caller after finally.
                    tran.Rollback();
                    msg = "微信服务处理出错";
                    if (ex is EVVONEX.Pub.MyDbException)
                    {
                        logMsg = msg + " " + ex.Message;
                    }
                    else
                    {
                        logMsg = msg + " " + ex.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatBuyCouponRefundOrder:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");
                }
            }
            catch (Exception ex)
            {
                // Covers failures before the transaction, such as the lookups, the CRM query, date
                // parsing in the coupon filter and BeginTransaction. apiStatus is set here
                // directly because this return skips the final message check.
                msg = "微信服务处理出错";
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    logMsg = msg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    logMsg = msg + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatBuyCouponRefundOrder:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");
                return;
            }
            finally
            {
                // Closes the connection on every path, including the early returns after the
                // status and coupon checks.
                conn.Close();
            }
            // Reached after a finished transaction or the inner catch; any message left, whether
            // from a handler, WeChat or an exception, is reported with apiStatus 1.
            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
            }
        }
        #endregion
    }
}
