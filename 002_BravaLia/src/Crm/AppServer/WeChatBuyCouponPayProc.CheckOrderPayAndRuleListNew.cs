/*
 * Handles two WeChat-facing requests against the CRMDB database. WeChatCheckOrderPay asks the
 * WeChat Pay order query whether an order code was paid. If it was, one transaction marks the
 * WX_PAYJL row paid, deletes its WX_PAYJL_TM row, copies it into WX_PAY_CLJL and passes the shared
 * command to a handler chosen by the row's CLLX, and any message a handler returns rolls all of it
 * back. PayParkingSuccess is one such handler: it reports the fee to the store's parking system
 * and marks the parking record paid. WeChatGetBuyCouponRuleListNew lists the coupons on sale to
 * the member today, flagging gift coupons and whether purchase limits still allow buying.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using BravaLia.Pub;
using EVVONEX.Pub;
using LitJson;
using Newtonsoft.Json;
using BravaLia.Crm.WeChatPay;
using CRMAppServerProc.src.Crm.Server;
using System.Security.Cryptography.X509Certificates;
using ParkLib;

namespace BravaLia.Crm.AppServer
{
    public partial class WeChatBuyCouponPayProc
    {
        #region 微信支付购买优惠券
        // 根据订单号查询用户是否支付成功
        public static void WeChatCheckOrderPay(out CrmAppInterface AppInterfaceData, WeChatPaySuccessCondition condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Results go back only through AppInterfaceData. Data is "SUCCESS" or "FAIL", and
            // apiStatus 1 with info marks an error message, so callers must read both fields.
            string sExceptionMessage = string.Empty;
            string logMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); //时间戳
            string msg = string.Empty;
            // authId is read before any database work and is used only by the CLLX 4 handler.
            string authId = AppHtml5InterfaceData.m_authId;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            // The connection and this single command are shared by every statement below,
            // including those the handlers run, so parameters are cleared before each new
            // statement.
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sb = new StringBuilder();
            // The openid from the HTML5 session overwrites whatever the client sent in condition,
            // so every handler given condition sees the session's openid.
            condition.openid = AppHtml5InterfaceData.openid;

            try
            {
                // If the connection cannot be opened, the method returns at once with data FAIL
                // and apiStatus 0, and no table is read.
                conn.Open();
            }
            catch (Exception ex)
            {
                logMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    sExceptionMessage = logMsg + " " + ex.Message;
                }
                else
                {
                    sExceptionMessage = logMsg + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmAppServerPlatform.WriteErrorLog("WeChatCheckOrderPay:,time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sExceptionMessage + "\r\n");
                AppInterfaceData.apiStatus = 0;
                AppInterfaceData.info = "微信服务处理出错";
                AppInterfaceData.data = "FAIL";
                return;
            }
            try
            {
                //取微信支付配置信息
                BravaLia.Crm.WeChatPay.WxPayConfig.WXZFConfig config = new BravaLia.Crm.WeChatPay.WxPayConfig.WXZFConfig();
                // Only the first entry of WXZFConfigs is copied because the loop breaks after one
                // pass. An empty list leaves config with its default field values, and the order
                // query below then runs with them.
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

                // 请求支付平台，检查支付结果
                WxPayData imgData = new WxPayData();
                // condition.code is sent as the merchant order number, the same value that keys
                // WX_PAYJL and WX_PAYJL_TM below.
                imgData.SetValue("out_trade_no", condition.code);
                WxPayData wxResult = new WxPayData();
                wxResult = WxPayApi.OrderQuery(imgData, config, 6);
                CheckOrder checkOrder = new CheckOrder();
                // The reply is turned into JSON and read into CheckOrder so its fields can be
                // compared as plain strings.
                checkOrder = JsonConvert.DeserializeObject<CheckOrder>(wxResult.ToJson());
                // All five checks must pass: the call and the business result are both SUCCESS,
                // the trade is JSAPI, the appid matches the configured one, and trade_state is
                // SUCCESS. Any other reply, such as an unpaid order, gets FAIL with apiStatus 0
                // and changes no table.
                if (checkOrder.return_code == "SUCCESS" && checkOrder.result_code == "SUCCESS" && checkOrder.trade_type == "JSAPI" && checkOrder.appid == config.appId && checkOrder.trade_state == "SUCCESS")
                {
                    // 检查订单状态
                    int status = 0; int cllx = 0; int gzjlbh = 0; int hyid = 0; int publicid = 0;
                    sb.Length = 0;
                    // The local order row is looked up by both code and openid, so a code that
                    // belongs to another user's openid is treated as not found.
                    sb.Append(" select STATUS,CLLX,GZJLBH,HYID,PUBLICID from WX_PAYJL  where CODE=");
                    DbUtils.SpellSqlParameter(conn, sb, "", "CODE", "");
                    sb.Append(" and OPENID=");
                    DbUtils.SpellSqlParameter(conn, sb, "", "OPENID", "");
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    // CODE and OPENID are bound with lengths 32 and 60, and the same sizes are
                    // used in every later statement.
                    DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", condition.code, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", AppHtml5InterfaceData.openid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);

                    dr = cmd.ExecuteReader();

                    if (dr.Read())
                    {
                        // Columns are read by position in SELECT order, so any change to the
                        // column list must keep these indexes in step.
                        status = DbUtils.GetInt(dr, 0);//支付状态(0:未支付,1:已支付)
                        cllx = DbUtils.GetInt(dr, 1);
                        gzjlbh = DbUtils.GetInt(dr, 2);
                        hyid = DbUtils.GetInt(dr, 3);
                        publicid = DbUtils.GetInt(dr, 4);

                        // STATUS 1 means an earlier call already finished this order. Repeating
                        // the check is answered SUCCESS without touching any table, so the handler
                        // work never runs twice.
                        if (status == 1)
                        {
                            dr.Close();
                            AppInterfaceData.apiStatus = 0;
                            AppInterfaceData.data = "SUCCESS";
                            return;
                        }
                        // Any status other than 0 or 1 is refused, and only 0 goes on to the
                        // transaction.
                        if (status != 0)
                        {
                            dr.Close();
                            msg = "该单号状态不是未支付！";
                            AppInterfaceData.apiStatus = 0;
                            AppInterfaceData.info = msg;
                            AppInterfaceData.data = "FAIL";
                            return;
                        }
                        else
                        {
                            dr.Close();
                            // The select's CODE and OPENID parameters are still attached to cmd,
                            // and clearing them keeps them from going out with the next statement.
                            cmd.Parameters.Clear();
                            // Server time is read once and reused as PAYTIME, as CLSJ and as the
                            // handlers' time, so every row written for this payment carries the
                            // same stamp.
                            DateTime sysDate = DbUtils.GetDbServerTime(cmd);
                            // The sequence number is taken outside the transaction and becomes
                            // WX_PAY_CLJL.JYBH.
                            int jybh = SeqGenerator.GetSeq("CRMDB", "WX_PAY_CLJL", 1);

                            // The status update, the pending-row delete, the processing record and
                            // the handler's own writes all share this transaction, so they commit
                            // or roll back together.
                            DbTransaction tran = conn.BeginTransaction();
                            try
                            {
                                // 更新支付流水状态
                                cmd.Transaction = tran;
                                // Every later statement, including those the handlers issue on
                                // cmd, runs inside tran from here on.
                                cmd.Parameters.Clear();
                                sb.Length = 0;
                                // The STATUS=0 condition makes the update a guard. If a concurrent
                                // call set STATUS to 1 after the select above, no row matches, the
                                // count is not 1 and everything rolls back.
                                sb.Append(" update WX_PAYJL set STATUS=1");
                                sb.Append(" ,PAYTIME=");
                                DbUtils.SpellSqlParameter(cmd.Connection, sb, "", "PAYTIME", "");
                                sb.Append(" where CODE=");
                                DbUtils.SpellSqlParameter(cmd.Connection, sb, "", "CODE", "");
                                sb.Append(" and OPENID=");
                                DbUtils.SpellSqlParameter(cmd.Connection, sb, "", "OPENID", "");
                                sb.Append(" and STATUS=0");
                                cmd.CommandText = sb.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                DbUtils.AddDatetimeInputParameterAndValue(cmd, "PAYTIME", sysDate);
                                DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", condition.code, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", AppHtml5InterfaceData.openid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                if (cmd.ExecuteNonQuery() != 1)
                                {
                                    tran.Rollback();
                                    cmd.Parameters.Clear();
                                    msg = "该订单状态异常！";
                                    AppInterfaceData.info = msg;
                                    AppInterfaceData.apiStatus = 0;
                                    AppInterfaceData.data = "FAIL";
                                    return;
                                }
                                cmd.Parameters.Clear();
                                sb.Length = 0;
                                // The pending row in WX_PAYJL_TM must be deleted exactly once. If
                                // it is already gone, the order is treated as finished and the
                                // rollback also undoes the status update above.
                                sb.Append("delete from WX_PAYJL_TM where CODE=");
                                DbUtils.SpellSqlParameter(cmd.Connection, sb, "", "CODE", "");
                                sb.Append(" and OPENID=");
                                DbUtils.SpellSqlParameter(cmd.Connection, sb, "", "OPENID", "");
                                cmd.CommandText = sb.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", condition.code, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", AppHtml5InterfaceData.openid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                if (cmd.ExecuteNonQuery() != 1)
                                {
                                    tran.Rollback();
                                    cmd.Parameters.Clear();
                                    msg = "此订单已结束!";
                                    AppInterfaceData.info = msg;
                                    AppInterfaceData.apiStatus = 0;
                                    AppInterfaceData.data = "FAIL";
                                    return;
                                }

                                // 存储微信支付成功流水信息
                                cmd.Parameters.Clear();
                                sb.Length = 0;
                                // The processing record copies the WX_PAYJL row column by column.
                                // It adds CLSJ from server time and JYBH, the sequence number
                                // written into the SQL as an integer literal.
                                sb.Append(" insert into WX_PAY_CLJL(CODE,PUBLICID,UNIONID,OPENID,GZJLBH,JE,CLLX,HYKTYPE,HYID,HYK_NO,CLSJ,JYBH)");
                                sb.Append(" select CODE,PUBLICID,UNIONID,OPENID,GZJLBH,JE,CLLX,HYKTYPE,HYID,HYK_NO,");
                                DbUtils.SpellSqlParameter(cmd.Connection, sb, "", "CLSJ", "");
                                sb.Append(" ," + jybh + "");
                                sb.Append(" from WX_PAYJL");
                                sb.Append(" where CODE=");
                                DbUtils.SpellSqlParameter(cmd.Connection, sb, "", "CODE", "");
                                sb.Append(" and OPENID=");
                                DbUtils.SpellSqlParameter(cmd.Connection, sb, "", "OPENID", "");
                                cmd.CommandText = sb.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                DbUtils.AddDatetimeInputParameterAndValue(cmd, "CLSJ", sysDate);
                                DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", condition.code, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", AppHtml5InterfaceData.openid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                // The insert's row count is not checked; after this point success
                                // depends only on the handler's msg.
                                cmd.ExecuteNonQuery();
                                cmd.Parameters.Clear();
                                // CLLX picks the follow-up handler, and each receives the cmd
                                // already bound to tran. A value with no branch here, such as 6 or
                                // 0, runs no handler, leaves msg empty and commits.
                                if (cllx == 1)//购买优惠券
                                    BuyCouponSuccess(out msg, cmd, condition, hyid, sysDate, publicid);
                                if (cllx == 2)//停车场支付成功
                                {
                                    PayParkingSuccess(out msg, cmd, condition, sysDate, gzjlbh);
                                }
                                if (cllx == 3)//绑定礼品卡
                                {
                                    PayGiftCardSuccess(out msg, cmd, condition);
                                }
                                if (cllx == 4)
                                {
                                    PayJFSCSuccess(out msg, cmd, condition, sysDate, authId);
                                }
                                if (cllx == 5)
                                {
                                    BuyCouponSuccessBMQ(out msg, cmd, condition, hyid, sysDate, publicid);
                                }
                                if (cllx == 7)//购买优惠券包
                                {
                                    BuyCouponPackageSuccess(out msg, cmd, condition, hyid, sysDate, publicid);
                                }
                                if (cllx == 8)//微信会员卡充值
                                {
                                    HykChargeSuccess(out msg, cmd, condition, hyid, sysDate, publicid);
                                }
                                if (cllx == 9)
                                {
                                    PayHYKSuccess(out msg, cmd, condition, hyid, sysDate, publicid);
                                }
                                // A handler reports failure only through msg. Any non-empty text
                                // rolls back the status update, the delete, the insert and the
                                // handler's own writes. Either way control falls through to the
                                // SUCCESS response below.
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
                                // An exception from any statement or handler rolls back the whole
                                // transaction and answers FAIL with apiStatus 0; the order code is
                                // added to the log line.
                                tran.Rollback();
                                logMsg = "微信服务处理出错";
                                if (ex is MyDbException)
                                {
                                    sExceptionMessage = logMsg + " " + ex.Message;
                                }
                                else
                                {
                                    sExceptionMessage = logMsg + " " + ex.Message + " " + cmd.CommandText;
                                }

                                CrmAppServerPlatform.WriteErrorLog("WeChatSuccessPay:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sExceptionMessage + "\r\n orderCode:" + condition.code + "\r\n");
                                AppInterfaceData.apiStatus = 0;
                                AppInterfaceData.data = "FAIL";
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Returning here bypasses the msg check after finally, so the not-found
                        // text never reaches info and the caller sees only FAIL.
                        dr.Close();
                        msg = "该单号不存在！";
                        AppInterfaceData.apiStatus = 0;
                        AppInterfaceData.data = "FAIL";
                        return;
                    }

                    // This is reached after the transaction path. Data is SUCCESS even when a
                    // handler's msg caused a rollback; the check after finally then raises
                    // apiStatus to 1 with msg as info.
                    dr.Close();
                    AppInterfaceData.apiStatus = 0;
                    AppInterfaceData.data = "SUCCESS";

                }
                else
                {
                    AppInterfaceData.apiStatus = 0;
                    AppInterfaceData.data = "FAIL";
                }
            }
            catch (Exception ex)
            {
                logMsg = "微信服务处理出错";
                // Unexpected errors outside the transaction, including a failed order query,
                // answer apiStatus 1 with a generic info and leave data unset.
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = logMsg;
                sExceptionMessage = logMsg + " " + ex.Message;
                CrmAppServerPlatform.WriteErrorLog("WeChatCheckOrder:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sExceptionMessage + "\r\n");
                return;
            }
            finally
            {
                // The finally block closes the connection on every return inside the try,
                // including the early returns from the status checks.
                conn.Close();
            }
            // msg is non-empty here only when a handler failed, because every other branch that
            // sets msg returns before reaching this point.
            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
            }
        }

        /// <summary>
        /// 取当天日期字符串
        /// </summary>
        /// <returns>yyyyMMdd格式的日期</returns>
        private static string getNeedDateString()
        {
            // This uses the web server's local clock, not the database time used elsewhere in this
            // class. The result is eight digits: year, month and day.
            string timeString = System.DateTime.Now.ToString("yyyyMMdd");//当天   
            return timeString;
        }
        // 微信支付停车场停车费后的处理
        private static void PayParkingSuccess(out string msg, DbCommand cmd, WeChatPaySuccessCondition condition, DateTime serverTime, int publicid)
        {
            StringBuilder sb = new StringBuilder();
            string strPKOrder = string.Empty;
            // The method runs inside the caller's transaction on the caller's cmd. msg is its only
            // result, and any non-empty value makes the caller roll back the whole payment.
            msg = string.Empty;
            int strOrder = 0;
            double tcje = 0;
            int jryd = 0;
            double jrje = 0;
            string bzxx = string.Empty;
            string strJson = JsonConvert.SerializeObject(condition);

            //查询相应停车订单
            bool result = WeChatParkProcNew.WeChatGetOrder(out strPKOrder, condition.code, out msg, out strOrder, out tcje, out jryd, out jrje, out bzxx, cmd);
            // WeChatGetOrder has filled strPKOrder, strOrder, tcje and bzxx from the order code.
            // strOrder is the record number used here to load jl and at the end to update
            // WX_PARKJL.
            WeChatParkJL jl = new WeChatParkJL();
            WeChatParkProcNew.SelectParkJL(strOrder, out jl);
            // A message from the order lookup skips all parking calls and is passed straight back,
            // which rolls back the payment.
            if (msg.Length == 0)
            {
                // result is reset so that it ends true only if one of the parking branches below
                // reports a successful call.
                result = false;
                ParkOut jObject = new ParkOut();
                string result_string = string.Empty;

                ParkConfig park = new ParkConfig();

                // The park whose storeId equals the record's mdid is chosen, and if several match,
                // the last one wins. If none matches, park stays a new ParkConfig and its
                // ParkingType decides whether any branch runs; with no branch, result stays false
                // and the case is only logged.
                foreach (var p in CrmAppServerPlatform.ParkConfigs)
                {
                    if (p.storeId == jl.mdid)
                    {
                        park = p;
                    }
                }
               
                if (park.ParkingType == "ASC")
                {
                    //进入查询
                    ParkChargeOut jo = new ParkChargeOut();
                    ParkChargeIn jChargeIn = new ParkChargeIn();
                    // Dashes are removed from bzxx before it is sent as the car code.
                    jChargeIn.carCode = bzxx.Replace("-", "");
                    // Convert.ToInt32 rounds a double to the nearest integer, with halves going to
                    // the even number: 12.5 becomes 12 and 13.5 becomes 14. The same amount is
                    // sent as both charge and paid, with zero reduction.
                    jChargeIn.chargeMoney = Convert.ToInt32(tcje);
                    jChargeIn.paidMoney = Convert.ToInt32(tcje);
                    jChargeIn.JMMoney = 0;
                    // payTime is the web server's local time formatted by the current culture, not
                    // the database time passed in by the caller.
                    jChargeIn.payTime = Convert.ToString(DateTime.Now);
                    jChargeIn.chargeType = 11;
                    jChargeIn.chargeSource = "3";
                    string Url1 = park.ParkingUrl + "AddChargeInfo";
                    string result_string1 = JsonConvert.SerializeObject(jChargeIn);
                    // HttpPost fills result_string and msg, and the reply's resCode and resMsg
                    // feed the common check after the branches.
                    result = WeChatParkProcNew.HttpPost(Url1, result_string1, "json", out result_string, out msg);
                    jo = JsonConvert.DeserializeObject<ParkChargeOut>(result_string);
                    jObject.resCode = jo.resCode;
                    jObject.resMsg = jo.resMsg;
                }
                else if (park.ParkingType == "JHTY") //聚好停业增加代理接口
                {
                    ParkBase pp = new ParkBase();
                    // This branch takes its type, host, user, password, login URL, sign key and
                    // API URL from CrmAppServerPlatform.parkConfig, not from the matched park
                    // entry.
                    pp.parkType = (ParkType)Enum.Parse(typeof(ParkType), CrmAppServerPlatform.parkConfig.ParkingType);
                    pp.cid = CrmAppServerPlatform.parkConfig.ParkingHost;
                    pp.usr = CrmAppServerPlatform.parkConfig.ParkingUser;
                    pp.psw = CrmAppServerPlatform.parkConfig.ParkingPsw;
                    ParkLib.IPark parkpk = ParkFactory.CreateInstance(pp);
                    string tradeNo = string.Empty;
                    PaymentInfo payment = new PaymentInfo();
                    JHTYParkInfoRes jHTYParkInfoRes = new JHTYParkInfoRes();
                    PayNoteRes jhtyRes = new PayNoteRes();
                    PayNoteReqBody jhtypayNoteReq = new PayNoteReqBody();
                    payment.apiurl = CrmAppServerPlatform.parkConfig.ParkLoginUrl;
                    // A login token is needed before PayNote. If login fails, jObject is not
                    // filled, result stays false and the failure is only logged below, with msg
                    // holding the login message.
                    bool canToufu = parkpk.LoginToken(payment, out jHTYParkInfoRes, out msg);
                    string token = jHTYParkInfoRes.token;
                    if (canToufu)
                    {

                        jhtypayNoteReq.signKey = CrmAppServerPlatform.parkConfig.ParkSignKey;
                        jhtypayNoteReq.token = token;
                        jhtypayNoteReq.apiurl = CrmAppServerPlatform.parkConfig.ParkingUrl;
                        // strPKOrder, the parking order id from WeChatGetOrder, identifies the
                        // bill on the parking side.
                        jhtypayNoteReq.OrderID = strPKOrder;
                        result = parkpk.PayNote(jhtypayNoteReq, out jhtyRes, out msg);
                        jObject.resCode = jhtyRes.Status;
                        jObject.resMsg = jhtyRes.Message;
                    }
                }
                else if(park.ParkingType == "KETUO")
                {
                    ParkBase para = new ParkBase();
                    para.parkType = (ParkType)Enum.Parse(typeof(ParkType), park.ParkingType);
                    para.appid = park.ParkingKey;
                    para.appSecret = park.ParkingPsw;
                    ParkLib.IPark parkpk = ParkFactory.CreateInstance(para);
                    PaymentInfo payment = new PaymentInfo();
                    PayfinishInfo jHTYParkInfoRes = new PayfinishInfo();
                    List<PayNotefreeDetail> pp = new List<PayNotefreeDetail>();
                    string bminfo = string.Empty;
                    int ParkReduceSecond = 0;
                    double ReduceMoney = 0, PayAmount = 0;
                  
                    // getPrakReduce derives PayAmount, the reduced seconds, the reduced money and
                    // the coupon details pp from jl and the plate type. pp is then sent as a JSON
                    // couponList.
                    WeChatParkProcNew.getPrakReduce(jl, park.ParkPlateType, out PayAmount, out ParkReduceSecond, out ReduceMoney, out pp) ;

                    payment.apiurl = park.ParkLoginUrl;
                    payment.ParkCode = park.ParkParkCode;
                    payment.signKey = park.ParkSignKey;
                    payment.OrderId = jl.orderNo;
                    // apiurl is set twice, and this ParkingUrl value replaces the ParkLoginUrl set
                    // above, so BillPay uses ParkingUrl.
                    payment.apiurl = park.ParkingUrl;
                    payment.couponList = JsonConvert.SerializeObject(pp);
                    payment.ReduceTime = ParkReduceSecond;
                    payment.ReduceMoney = ReduceMoney;
                    payment.PayAmount = PayAmount;
                    payment.Amount = jl.tcje;
                    result = parkpk.BillPay(payment, out jHTYParkInfoRes, out msg);
                    // retCode 0 is taken as paid. Any other code triggers a status query, so an
                    // order the parking system already holds as paid, for example after a repeated
                    // request, can still count as success.
                    if(jHTYParkInfoRes.retCode == 0)
                    {
                        jObject.resCode = jHTYParkInfoRes.retCode;
                        jObject.resMsg = jHTYParkInfoRes.Message ;
                    }
                    else
                    {
                        //1）为了防止重复支付引起的不一致性，需要调用getpinfo 方法，查询当前的订单状态

                        FindParkInfoReq fii = new FindParkInfoReq();
                        FindParkInfoRes fiii = new FindParkInfoRes();
                        fii.orderNo = jl.orderNo; fii.Url = park.ParkingUrl; fii.tradeNo = park.ParkParkCode;
                        string BMinfo = string.Empty;
                        // When the query call succeeds, its ecode replaces resCode. If the query
                        // call fails, result is false and only the error log below runs.
                        result = parkpk.findPunitInfo(fii, out fiii, out BMinfo);
                        if (result)
                        {
                            jObject.resCode = fiii.ecode;
                            jObject.resMsg = fiii.msg;
                            // ecode 0 clears the message BillPay left in msg, so the caller
                            // commits instead of rolling back.
                            if (jObject.resCode == 0) msg = string.Empty;
                        }
                    }
                }

                // Only a successful call with resCode 0 writes to the database. Otherwise msg
                // keeps whatever the parking call wrote into it and is logged, and the caller
                // rolls back only when that text is non-empty.
                if (result)
                {
                    if (jObject.resCode == 0)
                    {
                        //订单缴费成功 修改状态;
                        sb.Length = 0;
                        cmd.Parameters.Clear();
                        // strOrder is an int, so it goes into the SQL as a literal. The update
                        // must change exactly one WX_PARKJL row; any other count sets msg, and the
                        // caller then rolls back the WeChat payment status as well.
                        sb.Append("update WX_PARKJL set STATUS=1 where JYBH="+strOrder);
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        if (cmd.ExecuteNonQuery() != 1)
                        {
                            msg = "更新状态失败";
                        }
                    }
                    else
                    {
                        CrmPubUtils.WriteErrorLog("PayParkingSuccess,错误信息\r\n" + msg +  "\r\n resMsg"+ jObject.resMsg);
                    }
                }
                else
                {
                    CrmPubUtils.WriteErrorLog("PayParkingSuccess,错误信息\r\n" + msg + "\r\n get" + result.ToString());
                }
            }

        }
        #endregion
        #region 微信版查询优惠券			
        /// <summary>
        /// Builds the list of coupons the current member can buy under the session's public
        /// account, optionally narrowed to one store. Data is that list, possibly empty. apiStatus
        /// 1 with info marks a failure or the no-activity case.
        /// </summary>
        public static void WeChatGetBuyCouponRuleListNew(out CrmAppInterface AppInterfaceData,
            WeChatGetBuyRuleCondition condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string sExceptionMessage = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); //时间戳
            string logMsg = string.Empty;
            // The list is created up front so an empty list is returned when no batch is open.
            List<WeChatPayBuyCouponRule> WeChatPayBuyRuleList = new List<WeChatPayBuyCouponRule>();
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sb = new StringBuilder();
            try
            {
                // If the connection cannot be opened, the method returns with apiStatus 1 and info
                // set, and data is left unset.
                conn.Open();
            }
            catch (Exception ex)
            {
                logMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = logMsg;
                    sExceptionMessage = logMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = logMsg;
                    sExceptionMessage = logMsg + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetBuyCouponRuleList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sExceptionMessage + "\r\n");
                return;
            }
            try
            {
                int CLASS_ID_VIPTYPE = 0;
                int vipID = 0;
                string VIPKH = string.Empty;

                WeChatMemberCardInfo wechatMemberCardInfo = null;
                // AppInterfaceData is an out argument, so the object built above is replaced by
                // the one this call assigns. A positive apiStatus from it is returned as is, with
                // the connection closed by finally.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out wechatMemberCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;
                vipID = wechatMemberCardInfo.vipId;
                VIPKH = wechatMemberCardInfo.cardCode;
                // vipType is the member's card type, and only rules for that card type are read
                // below.
                CLASS_ID_VIPTYPE = wechatMemberCardInfo.vipType;


                int PUBLICID = AppHtml5InterfaceData.publicid;
                string UNIONID = AppHtml5InterfaceData.unionid;
                // A negative storeId turns off the store filter. Zero or more adds a join on
                // BMQYCZZDYD_MD for that store.
                int mdid = condition.storeId;
                string openid = AppHtml5InterfaceData.openid;
                //验证优惠券是否开启或关闭
                List<int> BMQItemID = new List<int>();
                // Database server time is used for the batch window and for each coupon's endTime,
                // not the web server clock.
                DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                sb.Length = 0;
                // Open batches are those with STATUS 2, the session's PUBLICID, and a KSSJ-to-JSSJ
                // range that contains the server date.
                sb.Append(" select JLBH from BMQYCZZDYD");
                sb.Append(" where STATUS=2");
                sb.Append(" and PUBLICID=" + AppHtml5InterfaceData.publicid + "");
                sb.Append(" and KSSJ<= ");
                DbUtils.SpellSqlParameter(conn, sb, "", "RQ", "");
                sb.Append(" and JSSJ>= ");
                DbUtils.SpellSqlParameter(conn, sb, "", "RQ", "");
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                // Only the date part is bound, so a batch whose JSSJ is midnight of today still
                // matches.
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                dr = cmd.ExecuteReader();
                while (dr.Read())//遍历开启的优惠券批次
                {
                    BMQItemID.Add(DbUtils.GetInt(dr, 0));
                }
                dr.Close();
                cmd.Parameters.Clear();

                if (BMQItemID.Count > 0)
                {

                    for (int i = 0; i < BMQItemID.Count; i++)//跟据开启的优惠券批次获取所有优惠券
                    {
                        sb.Length = 0;
                        // Columns are read by position below, so the SELECT order and the index
                        // passed to each DbUtils call must change together.
                        sb.Append(" select A.PAYMONEY,A.BMQID,A.MZJE,A.ENDDATE,C.BMQMC,A.LIMIT,A.LIMITCONTENT,A.JSMC,A.IMG,A.LIMIT_HY,A.LIMITCONTENT_HY,A.HDJS,A.GZSM,A.SHOWNAME");
                        sb.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY,A.KQSJ,A.BEGINDATE ");
                        // B limits rows to the member's card type and C supplies the coupon name.
                        // E, when joined, limits the batch to the requested store.
                        sb.Append(" from BMQYCZZDYD_BMQ A,BMQYCZZDYD_KLX B,BMQDEF C ");
                        if (mdid >= 0) sb.Append(" ,BMQYCZZDYD_MD E");
                        sb.Append(" where  A.JLBH=" + BMQItemID[i] + "");
                        sb.Append(" and B.HYKTYPE=" + CLASS_ID_VIPTYPE + "");
                        sb.Append(" and A.JLBH=B.JLBH and A.BMQID=B.BMQID and B.BMQID=C.BMQID  ");
                        if (mdid >= 0) sb.Append(" and A.JLBH=E.JLBH and E.MDID=" + mdid + "");
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        CrmPubUtils.WriteErrorLog("WeChatGetBuyCouponRuleList:unionid=" + sb.ToString() + ",time=" + CLASS_ID_VIPTYPE.ToString() + "\r\n" + sExceptionMessage + "\r\n");
                        dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            WeChatPayBuyCouponRule weChatPayBuyCoupon = new WeChatPayBuyCouponRule();
                            weChatPayBuyCoupon.cardType = CLASS_ID_VIPTYPE;
                            weChatPayBuyCoupon.billId = BMQItemID[i];
                            // payMoney is read as an int, while couponMoney keeps its fraction as
                            // a double.
                            weChatPayBuyCoupon.payMoney = DbUtils.GetInt(dr, 0);
                            weChatPayBuyCoupon.couponId = DbUtils.GetInt(dr, 1);
                            weChatPayBuyCoupon.couponMoney = DbUtils.GetDouble(dr, 2);
                            // validDate comes from ENDDATE, while endDate below comes from KQSJ;
                            // they are separate columns.
                            weChatPayBuyCoupon.validDate = DbUtils.GetDateTime(dr, 3);
                            weChatPayBuyCoupon.couponName = DbUtils.GetString(dr, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                            weChatPayBuyCoupon.limitNumber = DbUtils.GetInt(dr, 5);
                            weChatPayBuyCoupon.limitContent = DbUtils.GetString(dr, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            weChatPayBuyCoupon.couponBrief = DbUtils.GetString(dr, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            weChatPayBuyCoupon.couponImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                            weChatPayBuyCoupon.limitNumberVip = DbUtils.GetInt(dr, 9);
                            weChatPayBuyCoupon.limitContentVip = DbUtils.GetString(dr, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                            weChatPayBuyCoupon.brief = DbUtils.GetString(dr, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                            weChatPayBuyCoupon.ruleDetail = DbUtils.GetString(dr, 12, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                            weChatPayBuyCoupon.showName = DbUtils.GetString(dr, 13, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                            weChatPayBuyCoupon.limitNumber_VipType = DbUtils.GetInt(dr, 14);
                            weChatPayBuyCoupon.limitContent_VipType = DbUtils.GetString(dr, 15, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                            weChatPayBuyCoupon.limitNumber_Day = DbUtils.GetInt(dr, 16);
                            weChatPayBuyCoupon.limitContent_Day = DbUtils.GetString(dr, 17, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                            weChatPayBuyCoupon.endDate = DbUtils.GetDateTime(dr, 18);
                            // endTime is KQSJ minus server time after both pass through
                            // ConvertDateTimeInt. It is positive while KQSJ lies ahead and
                            // negative once KQSJ has passed.
                            weChatPayBuyCoupon.endTime = CrmPubUtils.ConvertDateTimeInt(weChatPayBuyCoupon.endDate) - CrmPubUtils.ConvertDateTimeInt(serverTime);
                            weChatPayBuyCoupon.beginDate = DbUtils.GetDateTime(dr, 19);
                            // BJ_ZS starts at 0 and is set to 1 in the second loop only when the
                            // coupon has gift coupons.
                            weChatPayBuyCoupon.BJ_ZS = 0;
                            WeChatPayBuyRuleList.Add(weChatPayBuyCoupon);
                        }

                        dr.Close();
                        cmd.Parameters.Clear();
                    }

                    bool ret = false;
                    string msgLimit = string.Empty;
                    // A second pass over the collected rules runs one gift-coupon query and one
                    // limit check per rule.
                    for (int i = 0; i < WeChatPayBuyRuleList.Count; i++)//跟据优惠券批次获取可领取的券
                    {
                        //每个优惠券的赠送券           
                        sb.Length = 0;
                        // Only existence matters here: a single matching BMQYCZZDYD_ZSBMQ row is
                        // enough to set BJ_ZS.
                        sb.Append(" select 1");
                        sb.Append(" from BMQYCZZDYD_ZSBMQ A");
                        sb.Append(" where  A.JLBH=" + WeChatPayBuyRuleList[i].billId + "");
                        sb.Append(" and A.BMQID=" + WeChatPayBuyRuleList[i].couponId + "");
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        dr = cmd.ExecuteReader();
                        if (dr.Read())
                        {
                            WeChatPayBuyRuleList[i].BJ_ZS = 1;
                        }
                        dr.Close();
                        // The limit check's message in msgLimit is not returned. Only its true or
                        // false outcome is kept, as canRecieve 1 or 0.
                        ret = checkBuyCodeCouponLimit(out msgLimit, cmd, 1, serverTime, WeChatPayBuyRuleList[i], openid, false);
                        if (ret)
                        {
                            WeChatPayBuyRuleList[i].canRecieve = 1;
                        }
                        else
                        {
                            WeChatPayBuyRuleList[i].canRecieve = 0;
                        }
                    }
                }
                else
                {
                    // No open batch is reported as apiStatus 1 with this text as info, and data is
                    // still set to the empty list.
                    logMsg = "暂时还没有活动哦！";
                }
            }
            catch (Exception ex)
            {
                // Each catch path returns before data is assigned, so the response carries only
                // apiStatus 1 and info.
                logMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = logMsg;
                    sExceptionMessage = logMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = logMsg;
                    sExceptionMessage = logMsg + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetBuyCouponRuleList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sExceptionMessage + "\r\n");
                return;
            }
            finally
            {
                conn.Close();

            }
            // logMsg is non-empty here only in the no-activity case, because every catch returns
            // before this point.
            if (logMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = logMsg;
            }
            AppInterfaceData.data = WeChatPayBuyRuleList;
        }
        #endregion
    }
}
