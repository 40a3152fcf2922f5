/*
 * Refunds a WeChat coupon-purchase order. It loads the payment record by order code and openid and
 * stops on the three blocking statuses. It then checks that the member still holds an unexpired
 * coupon account whose balance covers the amount that was credited. Inside one database
 * transaction it takes the coupon back through PromProc.ProcBackCoupon, undoes purchase-limit
 * counts with reFundBuyCouponLimit, marks the record refunded, and writes a WX_PAYJL_TM copy and a
 * negative WX_PAY_CLJL row. Only after the commit does it ask WeChat, through WxPayApi.Refund, to
 * return the full paid amount. The caller reads the outcome from the out CrmAppInterface, where
 * apiStatus 1 with info marks a failure.
 */
using System;
using System.Web;
using System.Data;
using System.Text;
using System.Data.Common;
using BravaLia.Pub;
using BravaLia.Crm.WeChatPay;
using EVVONEX.Pub;

using Newtonsoft.Json;
namespace BravaLia.Crm.AppServer
{
    public partial class WeChatBuyCouponPayProc
    {

        /// <summary>
        /// condition.code names the order to refund, and AppHtml5InterfaceData supplies openid and
        /// publicid; unionid only appears in the error log. AppInterfaceData is created before any
        /// work, so every return path, including the exception paths, hands the caller a populated
        /// object.
        /// </summary>
        public static void WeChatSubmitBuyCouponOrderRefundNew(out CrmAppInterface AppInterfaceData, WeChatPayReturncondition condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string retMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            // The timestamp is set before the database is touched so it is present on every early
            // return as well.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            string allErrMsg = string.Empty;

            // One connection and one command serve every query and write below; dr is reassigned
            // per query and closed each time, and the finally block closes the connection on every
            // exit.
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder strTxt = new StringBuilder();
            try
            {
                conn.Open();
                string unionid = AppHtml5InterfaceData.unionid;
                int publicid = AppHtml5InterfaceData.publicid;
                string openId = AppHtml5InterfaceData.openid;


                // Copies the payment settings whose publicid matches the caller's; break keeps the
                // first match. If nothing matches, wxconfig keeps its constructed values and the
                // later refund call and op_user_id use those.
                BravaLia.Crm.WeChatPay.WxPayConfig.WXZFConfig wxconfig = new BravaLia.Crm.WeChatPay.WxPayConfig.WXZFConfig();
                for (int i = 0; i < CrmAppServerPlatform.WXZFConfigs.Count; i++)
                {
                    if (publicid == CrmAppServerPlatform.WXZFConfigs[i].publicid)
                    {
                        wxconfig.appId = CrmAppServerPlatform.WXZFConfigs[i].appId;
                        wxconfig.KEY = CrmAppServerPlatform.WXZFConfigs[i].KEY;
                        wxconfig.MCHID = CrmAppServerPlatform.WXZFConfigs[i].MCHID;
                        wxconfig.SSLCERT_PASSWORD = CrmAppServerPlatform.WXZFConfigs[i].SSLCERT_PASSWORD;
                        wxconfig.SSLCERT_PATH = CrmAppServerPlatform.WXZFConfigs[i].SSLCERT_PATH;
                        wxconfig.WechatPayUrl = CrmAppServerPlatform.WXZFConfigs[i].WechatPayUrl;
                        wxconfig.publicid = CrmAppServerPlatform.WXZFConfigs[i].publicid;
                        break;
                    }
                }
                NoPaymentOrder OldOrder = new NoPaymentOrder();
                int BILLID = 0, CARDTYPE = 0, MEMBERID = 0;
                int HYID = 0;
                int MDID = 0;
                double SETMONEY = 0;
                int YHQKK_FW = 0;

                DateTime KSRQ = DateTime.MinValue, JSRQ = DateTime.MinValue;
                // Holds PAYTIME, the original payment time, which reFundBuyCouponLimit receives to
                // locate the purchase counts it must reverse.
                DateTime previousdmeo = System.DateTime.MinValue;
                strTxt.Length = 0;
                // Column order matters because the reader below uses indexes 0 to 13. BMQID (index
                // 6) becomes the coupon id YHQKK_FW, SL (index 7) lands in MEMBERID, and BILLMDID
                // (index 9) is the store id MDID.
                strTxt.Append(" select a.CODE,a.OPENID,a.JE,a.CLLX,a.GZJLBH,a.HYKTYPE,b.BMQID,b.SL,a.HYID,b.BILLMDID,b.SETMONEY,b.KSRQ,a.PAYTIME,a.STATUS,b.JSRQ  ");
                strTxt.Append(" from  WX_PAYJL a,WX_PAYJL_BMQ b");
                strTxt.Append(" where b.CODE=a.CODE  and a.CLLX=4");
                strTxt.Append(" and a.CODE='").Append(EscapeSqlText(condition.code)).Append("'");
                strTxt.Append(" and a.OPENID='").Append(EscapeSqlText(AppHtml5InterfaceData.openid)).Append("'");
                cmd.CommandText = strTxt.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                // Only the first joined row is read; if several WX_PAYJL_BMQ rows share the code,
                // the rest are ignored. With no row at all, nothing is assigned and the status
                // check below handles it.
                if (dr.Read())
                {
                    OldOrder.code = DbUtils.GetString(dr, 0);
                    OldOrder.openId = DbUtils.GetString(dr, 1);
                    OldOrder.totalMoney = DbUtils.GetInt(dr, 2);
                    OldOrder.payType = DbUtils.GetInt(dr, 3);
                    BILLID = DbUtils.GetInt(dr, 4);
                    CARDTYPE = DbUtils.GetInt(dr, 5);
                    YHQKK_FW = DbUtils.GetInt(dr, 6);
                    MEMBERID = DbUtils.GetInt(dr, 7);
                    HYID = DbUtils.GetInt(dr, 8);
                    MDID = DbUtils.GetInt(dr, 9);
                    SETMONEY = DbUtils.GetDouble(dr, 10);
                    KSRQ = DbUtils.GetDateTime(dr, 11);
                    previousdmeo = DbUtils.GetDateTime(dr, 12);
                    OldOrder.buyStatus = DbUtils.GetInt(dr, 13);
                }
                dr.Close();
                cmd.Parameters.Clear();
                // Status 0 is the not-found case, 2 means already refunded and 3 means an abnormal
                // order; any other value, such as 1 for a paid order, leaves retMsg empty and
                // processing continues.
                switch (OldOrder.buyStatus)
                {
                    case 0:
                        retMsg = "未找到您此单交易单据，请检查交易单号是否正确！";
                        break;
                    case 2:
                        retMsg = "此单已退款！";
                        break;
                    case 3:
                        retMsg = "此单异常，不能进行退款！";
                        break;
                }
                if (!string.IsNullOrEmpty(retMsg))
                {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = retMsg;
                    return;

                }


                //检查优惠券有效性

                DateTime tmpNow = DbUtils.GetDbServerTime(cmd);


                string SHDM = "";
                string MDDM = "";
                cmd.Parameters.Clear();
                strTxt.Length = 0;
                // Looks up the store's SHDM and MDDM codes; if MDID has no MDDY row both stay
                // empty, which later selects the blank scope.
                strTxt.Append(" select SHDM,MDDM from MDDY where MDID=").Append(MDID);
                cmd.CommandText = strTxt.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    SHDM = DbUtils.GetString(dr, 0);
                    MDDM = DbUtils.GetString(dr, 1);
                }
                dr.Close();

                string wherStr = string.Empty;
                cmd.Parameters.Clear();
                strTxt.Length = 0;
                // FS_YQMDFW picks which code scopes the coupon account: 1 gives no scope, 2 the
                // SHDM code, 3 the MDDM code; any other value or a missing YHQDEF row also leaves
                // wherStr empty. For example, with 3 and an MDDM of "M01", the account lookup uses
                // MDFWDM='M01'.
                strTxt.Append("select FS_YQMDFW from YHQDEF");
                strTxt.Append("  where YHQID = ").Append(YHQKK_FW);
                cmd.CommandText = strTxt.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    int tmpClfs = DbUtils.GetInt(dr, 0);
                    switch (tmpClfs)
                    {
                        case 1: wherStr = string.Empty; break;
                        case 2: wherStr = SHDM; break;
                        case 3: wherStr = MDDM; break;
                    }
                }
                dr.Close();

                double tmpBalance = 0;
                cmd.Parameters.Clear();
                strTxt.Length = 0;
                strTxt.Append(" select JE from HYK_YHQZH ");
                strTxt.Append(" where  HYID=").Append(HYID);
                // An unscoped account is stored with MDFWDM as a single space, so an empty wherStr
                // must match ' ' rather than an empty string.
                if (wherStr.Length == 0) strTxt.Append("   and MDFWDM = ' '"); else strTxt.Append("   and MDFWDM = '").Append(EscapeSqlText(wherStr)).Append("'");
                strTxt.Append(" and YHQID=").Append(YHQKK_FW);
                // The account must end exactly on the purchase record's KSRQ date and not have
                // ended before today. The JSRQ and RQ parameters are added in the same order as
                // their placeholders appear in the SQL.
                DbUtils.SpellSqlParameter(cmd.Connection, strTxt, " and ", "JSRQ", "=");
                strTxt.Append(" and JSRQ>=");
                DbUtils.SpellSqlParameter(cmd.Connection, strTxt, "", "RQ", "");
                cmd.CommandText = strTxt.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", KSRQ.Date);
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", tmpNow.Date);
                dr = cmd.ExecuteReader();
                // No matching account means the coupon has expired or is gone, so the refund is
                // refused before any write.
                if (dr.Read())
                {
                    tmpBalance = DbUtils.GetDouble(dr, 0);
                }
                else
                {
                    dr.Close();
                    retMsg = "您的优惠券已过期，无法退款";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = retMsg;
                    return;
                }
                dr.Close();

                // The account must still hold the whole credited amount: with a balance of 30 and
                // SETMONEY of 50 the refund is refused, while a balance of exactly 50 passes.
                if (tmpBalance < SETMONEY)
                {
                    retMsg = "您的券余额不足,无法退款";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = retMsg;
                    return;
                }

                // buyRule is handed to reFundBuyCouponLimit; it is filled only when payType is 5
                // and a rule row matches the bill, card type and coupon, otherwise it keeps its
                // constructed values.
                WeChatPayBuyCouponRule buyRule = new WeChatPayBuyCouponRule();
                if (OldOrder.payType == 5)
                {
                    cmd.Parameters.Clear();
                    strTxt.Length = 0;
                    strTxt.Append(" select A.PAYMONEY,A.YHQID,A.YHQJE,A.JSRQ,A.LIMIT1,A.LIMITCONTENT,A.LIMIT_HY,A.LIMITCONTENT_HY");
                    strTxt.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY ");
                    strTxt.Append(" from WX_BUGCOUPONDYDITEM A,WX_BUGCOUPONDYDITEM_HYKTYPE B");
                    strTxt.Append(" where  A.JLBH=").Append(BILLID);
                    strTxt.Append(" and B.HYKTYPE=").Append(CARDTYPE);
                    strTxt.Append(" and A.YHQID=").Append(YHQKK_FW);
                    strTxt.Append(" and A.JLBH=B.JLBH and A.YHQID=B.YHQID ");
                    cmd.CommandText = strTxt.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        buyRule.cardType = CARDTYPE;
                        buyRule.billId = BILLID;
                        buyRule.payMoney = DbUtils.GetInt(dr, 0);
                        buyRule.couponId = DbUtils.GetInt(dr, 1);
                        buyRule.couponMoney = DbUtils.GetDouble(dr, 2);
                        buyRule.validDate = DbUtils.GetDateTime(dr, 3);
                        buyRule.limitNumber = DbUtils.GetInt(dr, 4);
                        buyRule.limitContent = DbUtils.GetString(dr, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        buyRule.limitNumberVip = DbUtils.GetInt(dr, 6);
                        buyRule.limitContentVip = DbUtils.GetString(dr, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        buyRule.limitNumber_VipType = DbUtils.GetInt(dr, 8);
                        buyRule.limitContent_VipType = DbUtils.GetString(dr, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        buyRule.limitNumber_Day = DbUtils.GetInt(dr, 10);
                        buyRule.limitContent_Day = DbUtils.GetString(dr, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    }
                    dr.Close();
                    cmd.Parameters.Clear();
                }

                int tempHykCZLSH = 0;

                // Both sequence numbers are drawn before the transaction opens. tempHykCZLSH
                // identifies the coupon processing record, and tmpMemberJYBH is shared by that
                // record and the WX_PAY_CLJL row.
                tempHykCZLSH = SeqGenerator.GetSeq("CRMDB", "HYK_YHQCLJL", 1);
                WxPayData result = new WxPayData();
                WxPayData data = new WxPayData();
                // The same out_refund_no is stored in WX_PAYJL.REFUND and sent to WeChat, tying
                // the database record to the refund request.
                string out_refund_no = BravaLia.Crm.WeChatPay.WxPayApi.GenerateOutTradeNo(HYID);

                data.SetValue("out_trade_no", OldOrder.code);
                // total_fee and refund_fee are both the original JE, so this path only ever
                // requests a full refund.
                data.SetValue("total_fee", OldOrder.totalMoney);
                data.SetValue("refund_fee", OldOrder.totalMoney);
                data.SetValue("out_refund_no", out_refund_no);
                data.SetValue("op_user_id", wxconfig.MCHID);



                int tmpMemberJYBH = SeqGenerator.GetSeq("CRMDB", "WX_PAY_CLJL", 1);

                // The coupon withdrawal, the limit reversal and the three writes share this
                // transaction so they commit or roll back together.
                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    cmd.Transaction = tran;
                    // Withdraws SETMONEY from the scoped account whose end date is KSRQ.Date,
                    // tagged with the order code. Its out message feeds the retMsg check below,
                    // which decides between rollback and commit.
                    bool tmpRet = PromProc.ProcBackCoupon(out retMsg, "微信退券", 10,
                       HYID, YHQKK_FW, 0, tempHykCZLSH, tmpMemberJYBH, MDID, tmpNow, KSRQ.Date, wherStr, SETMONEY, cmd, OldOrder.code);
                    if (tmpRet)
                    {
                        tmpRet = reFundBuyCouponLimit(out retMsg, cmd, MEMBERID, previousdmeo, buyRule, 0, OldOrder.openId);
                        if (tmpRet)
                        {
                            cmd.Parameters.Clear();
                            strTxt.Length = 0;
                            // The STATUS=1 condition confines the update to a record that is still
                            // paid. A record already moved to another status matches no row, and
                            // any count other than 1 is reported as a failure.
                            strTxt.Append(" update WX_PAYJL set");
                            strTxt.Append(" STATUS=2,REFUND='").Append(EscapeSqlText(out_refund_no)).Append("'");
                            strTxt.Append(" ,REFUNDTIME=");
                            DbUtils.SpellSqlParameter(cmd.Connection, strTxt, "", "REFOUNDTIME", "");
                            strTxt.Append(" where CODE='").Append(EscapeSqlText(OldOrder.code)).Append("'");
                            strTxt.Append(" and OPENID='").Append(EscapeSqlText(OldOrder.openId)).Append("'");
                            strTxt.Append(" and STATUS=1");
                            cmd.CommandText = strTxt.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "REFOUNDTIME", tmpNow);
                            if (cmd.ExecuteNonQuery() != 1)
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = "未存券情况退款失败";
                                return;

                            }
                            cmd.Parameters.Clear();
                            strTxt.Length = 0;
                            // Copies the order into WX_PAYJL_TM, with the original PAYTIME stored
                            // as DJSJ.
                            strTxt.Append(" insert into WX_PAYJL_TM(CODE,HYID,HYKTYPE,HYK_NO,UNIONID,OPENID,PUBLICID,GZJLBH,DJSJ,JE,CLLX,PREPAYID)");
                            strTxt.Append(" select CODE,HYID,HYKTYPE,HYK_NO,UNIONID,OPENID,PUBLICID,GZJLBH,PAYTIME,JE,CLLX,PREPAYID from WX_PAYJL");
                            strTxt.Append(" where CODE='").Append(EscapeSqlText(OldOrder.code)).Append("'");
                            strTxt.Append(" and OPENID='").Append(EscapeSqlText(OldOrder.openId)).Append("'");
                            cmd.CommandText = strTxt.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();
                            strTxt.Length = 0;
                            // Logs the refund as a processing row whose amount is JE negated, for
                            // example 1000 becomes -1000, stamped with the server time and the
                            // shared JYBH number.
                            strTxt.Append(" insert into WX_PAY_CLJL(CODE,PUBLICID,UNIONID,OPENID,GZJLBH,JE,CLLX,HYKTYPE,HYID,HYK_NO,CLSJ,JYBH)");
                            strTxt.Append(" select CODE,PUBLICID,UNIONID,OPENID,GZJLBH,JE*(-1),CLLX,HYKTYPE,HYID,HYK_NO,");
                            DbUtils.SpellSqlParameter(cmd.Connection, strTxt, "", "CLSJ", "");
                            strTxt.Append(" ,").Append(tmpMemberJYBH);
                            strTxt.Append(" from WX_PAYJL");
                            strTxt.Append(" where CODE='").Append(EscapeSqlText(OldOrder.code)).Append("'");
                            strTxt.Append(" and OPENID='").Append(EscapeSqlText(OldOrder.openId)).Append("'");
                            cmd.CommandText = strTxt.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "CLSJ", tmpNow);
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // An empty retMsg here means every step inside the transaction succeeded; a
                    // failing callee reports its reason through the out message.
                    if (retMsg.Length > 0)
                    {
                        tran.Rollback();

                    }
                    else
                    {
                        tran.Commit();
                        // WeChat is called only after the commit, so a rejected refund leaves the
                        // coupon already withdrawn. The response is round-tripped through JSON
                        // into CheckOrder so its fields can be compared.
                        result = WxPayApi.Refund(data, wxconfig, 6);
                        CheckOrder orderCheck = new CheckOrder();
                        orderCheck = JsonConvert.DeserializeObject<CheckOrder>(result.ToJson());
                        // Success needs return_code and result_code both equal to SUCCESS and
                        // refund_fee equal to the paid amount. Anything else stores WeChat's
                        // err_code_des in retMsg, which the final check turns into apiStatus 1.
                        if (orderCheck.return_code == "SUCCESS" && orderCheck.result_code == "SUCCESS" && orderCheck.refund_fee == OldOrder.totalMoney)
                        {
                        }
                        else
                        {
                            retMsg = "退券成功！微信退款：" + orderCheck.err_code_des;

                        }

                    }


                }
                catch (Exception ex)
                {
                    // Any exception inside the transaction rolls everything back. A MyDbException
                    // is logged with its message only, and other exceptions also log the failing
                    // SQL text.
                    tran.Rollback();
                    retMsg = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        allErrMsg = retMsg + " " + ex.Message;
                    }
                    else
                    {
                        allErrMsg = retMsg + " " + ex.Message + " " + cmd.CommandText;
                    }

                    CrmPubUtils.WriteErrorLog("WeChatBuyCouponRefundOrder:time=" + System.DateTime.Now.ToLongTimeString()
                        + "\r\n" + allErrMsg + "\r\n");
                }

            }
            catch (Exception ex)
            {
                // Failures outside the inner transaction fill the response directly and return;
                // the finally block still closes the connection.
                retMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = retMsg;


                    allErrMsg = retMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = retMsg;
                    allErrMsg = retMsg + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatBuyCouponRefundOrderNew:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString()
                     + "\r\n" + allErrMsg + "\r\n");



                return;
            }
            finally { conn.Close(); }
            // Common exit: any message left from a rollback, an inner exception or a WeChat
            // refusal sets apiStatus 1. A fully successful run leaves apiStatus and info as the
            // constructor set them.
            if (retMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = retMsg;

            }
            return;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// O'Neil becomes O''Neil. A null input stays null, which StringBuilder.Append adds as
        /// nothing, giving the literal ''.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

    }
}
