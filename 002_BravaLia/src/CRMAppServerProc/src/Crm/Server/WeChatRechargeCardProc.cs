/*
 * Handles the WeChat-side requests for stored-value (recharge) cards against the CRM database:
 * submitting a paid recharge, listing the recharge rules for a public account, listing online
 * staff, looking up a card, listing recharge records and listing past online payments. Each public
 * method creates a fresh CrmAppInterface as its out result. Failures are reported by setting
 * apiStatus to 1 and info to a message, with the details written to a log. Most methods open a
 * "CRMDB" connection and close it in a finally block. WeChatSubmitReCharge is the longest path: it
 * resolves the member, looks up and checks the recharge rule, and places a JSAPI order through
 * PaymentLib. It then records the pending payment through PromProc and inserts a WX_CZZHGMJL row
 * inside one transaction.
 */
using EVVONEX.Pub;
using BravaLia.Crm.AppRule;
using BravaLia.Crm.AppServer;
using BravaLia.Crm.WeChatPay;
using BravaLia.Pub;
using Newtonsoft.Json;
using PaymentLib;
using PaymentLib.Wx;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

namespace CRMAppServerProc.src.Crm.Server
{
    /// <summary>
    /// Holds only static methods and no instance state, so each call owns its own connection,
    /// command, SQL builder and result object.
    /// </summary>
    public class WeChatRechargeCardProc
    {
        /// <summary>
        /// Starts a recharge payment for the member behind the request. The result comes back
        /// through AppInterfaceData. On success apiStatus is 0 and data holds an
        /// UnifiedOrderSucccesss with the JSAPI parameters, the prepay id and the trade number. On
        /// failure apiStatus is 1 and info holds the message. condition supplies billid, giftid,
        /// inx, ruleid, PayMoney and RechargeMoney. AppHtml5InterfaceData supplies openid, unionid
        /// and publicid. When PayMoney is zero or negative, no order is placed, nothing is inserted
        /// and data is not set by this method.
        /// </summary>
        public static void WeChatSubmitReCharge(out CrmAppInterface AppInterfaceData, WeChatRechargeInfo condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string ErrMsg = string.Empty;
            string FileLogStr = string.Empty;

            // Assigned first so that the early returns in the open-failure branch still hand back
            // a non-null result carrying apiStatus and info.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            // Only a starting value: it is replaced by the vipId found in the member lookup below,
            // and that looked-up id is the one checked against limits and stored.
            int vipID = condition.VipId;

            // The connection comes back unopened. It is opened in its own try so that a connection
            // failure can be logged separately from data errors.
            DbConnection con = DbConnManager.GetDbConnection("CRMDB");
            DbCommand com = con.CreateCommand();
            DbDataReader dr = null;
            WeChatCashCardRule weCashCardRule = new WeChatCashCardRule();        //规则
            // Replaced by the out value of LookupPromCZKRule before it is read.
            WeChatCashCardRuleItem weCashCardRuleItem = new WeChatCashCardRuleItem(); ;   //使用规则的一项
            StringBuilder sql = new StringBuilder();
            try
            {
                //打开数据库
                try { con.Open(); }
                catch (Exception ex) //数据库连接操作异常
                {
                    // The client only ever sees this generic message; the exception text goes to
                    // the error log.
                    ErrMsg = "微信服务处理出错";
                    // A MyDbException logs just its message, while any other exception also logs
                    // the command's current text.
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        FileLogStr = ErrMsg + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        FileLogStr = ErrMsg + " " + ex.Message + " " + com.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitReCharge:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + FileLogStr + "\r\n");
                    // Returning here still runs the outer finally, which calls Close on the
                    // connection even though Open failed.
                    return;
                }
                //数据操作
                try
                {
                    // The database server's clock, not the application server's, drives rule
                    // validity, the purchase-limit check and all three timestamps written to
                    // WX_CZZHGMJL.
                    DateTime svrDateTime = DbUtils.GetDbServerTime(com);
                    //1、检查会员基本信息，若没有基本信息则录入
                    WeChatMemberCardInfo memberInfo = null;
                    // AppInterfaceData is passed as an out argument, so the callee must assign a
                    // new result. The object built at the top of this method is replaced here, and
                    // any apiStatus above 0 means the member lookup failed with its own info.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out memberInfo, AppHtml5InterfaceData, com);

                    // This return skips the final ErrMsg check after the finally block, so the
                    // callee's result is returned as it is.
                    if (AppInterfaceData.apiStatus > 0)
                        return;
                    vipID = memberInfo.vipId;
                    int vipType = memberInfo.vipType;
                    // The request's publicid is used as the public account id, the store id (MDID)
                    // and RZMDID. AppHtml5InterfaceData.m_authId is a separate value that is
                    // passed on to the rule lookup as a final argument.
                    int m_authId = AppHtml5InterfaceData.publicid;
                    string submitOpenId = AppHtml5InterfaceData.openid;
                    string submitUnionID = AppHtml5InterfaceData.unionid;


                    int wxCZKRuleInx = -1;
                    // A false return means the lookup failed, with ErrMsg explaining why. A true
                    // return can still leave the rule item null, which the next check handles.
                    bool ret = PromRuleSearcher.LookupPromCZKRule(out ErrMsg, out weCashCardRuleItem, com, condition.billid, condition.giftid, svrDateTime, m_authId, condition.inx, out wxCZKRuleInx, AppHtml5InterfaceData.m_authId, true);
                    if (!ret)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        return;
                    }

                    // The lookup succeeded but matched no rule for this bill, gift and index at
                    // the server time.
                    if (weCashCardRuleItem == null)
                    {
                        ErrMsg = "没有活动规则！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        return;
                    }

                    //4.2、检查会员储值卡购买并支付的规则限制(注:此处之前必须查到有效规,且必须重新设值有效规则扩展属性)
                    bool ret2 = PromProc.WeChatCheckCZKLimit(out ErrMsg, com, weCashCardRuleItem, vipID, condition.billid, svrDateTime);
                    // A false return means this member has hit a purchase or payment limit of the
                    // rule; ErrMsg carries the reason to the client.
                    if (!ret2)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        return;
                    }

                    // The payment and insert run only when the limit check left no message and
                    // there is a positive amount to pay. Otherwise control falls through to the
                    // finally and the final ErrMsg check.
                    if ((ErrMsg.Length <= 0) && (condition.PayMoney > 0))          //通过验证后跳入
                    {
                        int amd_de = 0;
                        UnifiedOrderSucccesss data = new UnifiedOrderSucccesss();
                        // Stored later as RZMDID, so that column receives the same value as
                        // PUBLICID and MDID.
                        amd_de = m_authId;
                        //3、取得购买并支付信息
                        DbTransaction tran = con.BeginTransaction();
                        // Next key for WX_CZZHGMJL.JLBH. It is taken outside the inner try, so a
                        // failure here is handled by the outer catch, which does no rollback.
                        int seqID = SeqGenerator.GetSeq("CRMDB", "WX_CZZHGMJL", 1);
                        try
                        {
                            // Both ProSetPayInformation and the insert use com, so enlisting it
                            // here puts their work under the single Commit or Rollback below.
                            com.Transaction = tran;

                            //4、通过充值卡购买后预备事务
                            string billBrief = string.Empty;
                            string payMinute = string.Empty;
                            string payMinute1 = string.Empty;
                            string nonceStr = string.Empty;
                            string qrCodeUrl = string.Empty;
                            // PayMoney rounded to cents for the fee. For example, 99.999 becomes
                            // 100.0, which is later sent as Total_fee 10000.
                            double payMoney = Math.Round(condition.PayMoney, 2);
                            // One trade number per call. It is used for the pre-query, the order,
                            // ConformPay.code and the CODE column, and it is returned to the
                            // client as data.code.
                            string newCode = WxPayApi.GenerateOutTradeNo(vipID);
                            WXZFConfig config = new WXZFConfig();
                            // Copies each payment configuration in turn into config and stops at
                            // the one whose publicid matches the request. If none matches, config
                            // keeps the values of the last entry. If the list is empty, config
                            // keeps the defaults of a new WXZFConfig.
                            for (int i = 0; i < CrmAppServerPlatform.WXZFConfigs.Count; i++)
                            {
                                config.appId = CrmAppServerPlatform.WXZFConfigs[i].appId;
                                config.KEY = CrmAppServerPlatform.WXZFConfigs[i].KEY;
                                config.MCHID = CrmAppServerPlatform.WXZFConfigs[i].MCHID;
                                config.SSLCERT_PASSWORD = CrmAppServerPlatform.WXZFConfigs[i].SSLCERT_PASSWORD;
                                config.SSLCERT_PATH = CrmAppServerPlatform.WXZFConfigs[i].SSLCERT_PATH;
                                config.WechatPayUrl = CrmAppServerPlatform.WXZFConfigs[i].WechatPayUrl;
                                config.WechatLimitPay = CrmAppServerPlatform.WXZFConfigs[i].WechatLimitPay;
                                config.publicid = CrmAppServerPlatform.WXZFConfigs[i].publicid;
                                config.BankType = CrmAppServerPlatform.WXZFConfigs[i].BankType;
                                // The two ids are compared as strings, so for example publicid 7
                                // matches m_authId 7.
                                if (Convert.ToString(CrmAppServerPlatform.WXZFConfigs[i].publicid) == m_authId.ToString())
                                    break;
                            }
                            SchInfo sch = new SchInfo();
                            PayBaseInfo payConfigInfo = new PayBaseInfo();
                            // These are the order-level settings: the JSAPI trade type with the
                            // mini-program usage flag and no sub-merchant or sub-app.
                            SortedDictionary<string, string> appPram1 = new SortedDictionary<string, string>();
                            appPram1.Add("Appid", config.appId);
                            appPram1.Add("Sub_Appid", "");
                            appPram1.Add("sub_mch_id", "");
                            appPram1.Add("Trade_type", "JSAPI");
                            appPram1.Add("UsedType", "MINIAPP");
                            payConfigInfo.AppPram = appPram1;
                            payConfigInfo.MerId = config.MCHID;
                            // WeChat Pay's unified-order endpoint for placing orders and its
                            // order-query endpoint used by Sch.
                            payConfigInfo.FrontPayUri = "https://api.mch.weixin.qq.com/pay/unifiedorder";
                            payConfigInfo.SchUri = "https://api.mch.weixin.qq.com/pay/orderquery";
                            // Enum.Parse throws if the configured BankType name is not a BankType
                            // member. The inner catch then rolls back and reports the generic
                            // error.
                            payConfigInfo.BankType = (BankType)Enum.Parse(typeof(BankType), config.BankType);
                            payConfigInfo.FrontEndUrl = "https://www.weixin.qq.com/wxpay/pay.php";
                            // The merchant key from the configuration is what PayLib is given for
                            // signing.
                            payConfigInfo.Sign = config.KEY;
                            PayLib pay = new PayLib(payConfigInfo);

                            // The query keys are lower-case (out_trade_no). The order fields added
                            // later to the same dictionary use different casing (Out_trade_no), so
                            // the later Add calls do not throw on duplicate keys.
                            SortedDictionary<string, string> schParam = new SortedDictionary<string, string>();
                            schParam.Add("transaction_id", "");
                            schParam.Add("out_trade_no", newCode);
                            sch.AppPram = schParam;
                            sch.OrderNumber = newCode;
                            // Queries the newly generated trade number with the payment service
                            // before any order is placed.
                            var info = pay.Sch(sch);

                            // billBrief starts empty and is only set to empty here, so the order
                            // block below runs for every query result.
                            if (info.Type == SuccessType.支付完成)
                            {
                                billBrief = "";
                            }

                            if (billBrief.Length <= 0)            //进入操作
                            {
                                // The order request reuses schParam, so it carries the query keys
                                // as well as the order fields.
                                EwmInfo ewm = new EwmInfo();
                                schParam.Add("Body", "储值卡充值");
                                // A random 32-character nonce for the order request.
                                schParam.Add("Nonce_str", CommonUtil.CreateNoncestr(32));
                                schParam.Add("Out_trade_no", newCode);
                                schParam.Add("Productid", "1");
                                schParam.Add("Spbill_create_ip", "");
                                // The amount in fen, the smallest currency unit. For example,
                                // payMoney 12.5 gives "1250".
                                schParam.Add("Total_fee", Convert.ToInt32(payMoney * 100).ToString());
                                schParam.Add("Trade_type", "JSAPI");
                                schParam.Add("Openid", AppHtml5InterfaceData.openid);
                                // The payment service posts the payment result to this handler
                                // under the configured base URL.
                                schParam.Add("notify_url", config.WechatPayUrl + "/WeChatPayInformation.ashx");
                                ewm.AppPram = schParam;
                                PaymentLib.CallBackInfo ewminfo = new PaymentLib.CallBackInfo();
                                // Places the order; CupReserved2 of the reply carries the JSAPI
                                // parameters as JSON.
                                ewminfo = pay.GetEwm(ewm);
                                qrCodeUrl = ewminfo.CupReserved2;
                                data.IsWechatPay = true;
                                // If the reply has no usable JSON, deserializing or reading
                                // package below throws. The inner catch then rolls back.
                                data.jsApi = JsonConvert.DeserializeObject<PayJsApiParameters>(qrCodeUrl);
                                // Forced to the configured appId, so the client signs with the
                                // same app as the order.
                                data.jsApi.appId = config.appId;
                                // Drops the first 10 characters of package, the length of the
                                // "prepay_id=" prefix, leaving the bare prepay id. A package
                                // shorter than 10 characters throws.
                                data.prepayId = data.jsApi.package.Substring(10);
                                data.code = newCode;
                                // The payment window is local time in yyyyMMddHHmmss form: a start
                                // at 10:00:00 gives an end of 10:04:00, four minutes later.
                                payMinute = DateTime.Now.ToString("yyyyMMddHHmmss");
                                payMinute1 = DateTime.Now.AddMinutes(4).ToString("yyyyMMddHHmmss");
                                // Success is set here in advance and may be replaced by the
                                // ProSetPayInformation result below.
                                AppInterfaceData.apiStatus = 0;
                                AppInterfaceData.data = data;
                            }
                            // The pending-payment record handed to ProSetPayInformation. It is
                            // typed as a recharge, with no bill id.
                            ConformPay CZKInformation = new ConformPay();
                            CZKInformation.billId = 0;
                            CZKInformation.billType = (int)CodeType.RECHARGE;
                            CZKInformation.code = newCode;
                            CZKInformation.openId = submitOpenId;
                            CZKInformation.unionId = submitUnionID;
                            CZKInformation.vipId = vipID;
                            CZKInformation.publicId = m_authId;
                            CZKInformation.serverTime = svrDateTime;
                            CZKInformation.timeEnd = payMinute1;
                            CZKInformation.timeStart = payMinute;
                            // The amount in fen taken from the unrounded PayMoney. For any amount
                            // with at most two decimals, for example 12.5 giving 1250, this
                            // matches Total_fee.
                            CZKInformation.totalMoney = (int)Math.Round(condition.PayMoney * 100);
                            CZKInformation.vipType = vipType;
                            CZKInformation.cardCode = memberInfo.cardCode;
                            CZKInformation.rePay = 1;
                            CZKInformation.prepayId = data.prepayId;
                            if (ErrMsg.Length <= 0)//正常情况下执行
                            {
                                //3.2、MIS后台确认课程微信支付
                                PromProc.ProSetPayInformation(out AppInterfaceData, CZKInformation, com);
                                // A failure here is only noted in ErrMsg. The insert and the
                                // commit still run, and the check after the finally block turns
                                // the result into apiStatus 1.
                                if (AppInterfaceData.apiStatus > 0)
                                    ErrMsg = AppInterfaceData.info;
                                // Re-attached because the out call above replaced AppInterfaceData
                                // with a new object.
                                AppInterfaceData.data = data;
                                // The parameters and SQL text left on the shared command by
                                // earlier calls are cleared before the insert is built.
                                com.Parameters.Clear();
                                sql.Length = 0;
                                // The column list and the appended values must stay in the same
                                // order, twenty of each.
                                sql.Append("insert into WX_CZZHGMJL(JLBH,CODE,DJSJ,STATUS,UNIONID,OPENID, VIPID,PUBLICID ,MDID, DYDJLBH,GZDID,GZDINX,CZJE,LBID, ZFJE,HYNAME,SJHM , RZMDID,FKSJ,CZSJ )");
                                sql.Append(" values(").Append(seqID);
                                // Strings go through EscapeSql and are wrapped in quotes. Numbers
                                // are appended directly in their ToString form.
                                sql.Append(",'").Append(EscapeSql(newCode)).Append("'");
                                // Adds a slot for DJSJ whose value is bound after the SQL is
                                // built. The name must match the one used in
                                // AddDatetimeInputParameterAndValue.
                                DbUtils.SpellSqlParameter(con, sql, ",", "DJSJ", "");
                                // New rows start in the NOTUSED state.
                                sql.Append(",").Append((int)CodeState.NOTUSED);
                                sql.Append(",'").Append(EscapeSql(submitUnionID)).Append("'");
                                sql.Append(",'").Append(EscapeSql(submitOpenId)).Append("'");
                                sql.Append(",").Append(vipID);
                                // m_authId is written twice, as PUBLICID and as MDID.
                                sql.Append(",").Append(m_authId);
                                sql.Append(",").Append(m_authId);
                                sql.Append(",").Append(condition.billid);
                                sql.Append(",").Append(condition.ruleid);
                                sql.Append(",").Append(condition.inx);
                                sql.Append(",").Append(condition.RechargeMoney);
                                sql.Append(",").Append(condition.giftid);
                                sql.Append(",").Append(condition.PayMoney);
                                sql.Append(",'").Append(EscapeSql(memberInfo.name)).Append("'");
                                sql.Append(",'").Append(EscapeSql(memberInfo.mobile)).Append("'");
                                sql.Append(",").Append(amd_de);
                                DbUtils.SpellSqlParameter(con, sql, ",", "FKSJ", "");
                                DbUtils.SpellSqlParameter(con, sql, ",", "CZSJ", "");
                                sql.Append(")");
                                com.CommandText = sql.ToString();
                                // Logged before the date parameters are bound, so the log shows
                                // the parameter slots rather than the times.
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + com.CommandText + "\r\n");

                                // DJSJ, FKSJ and CZSJ all get the same database server time.
                                DbUtils.AddDatetimeInputParameterAndValue(com, "DJSJ", svrDateTime);
                                DbUtils.AddDatetimeInputParameterAndValue(com, "FKSJ", svrDateTime);
                                DbUtils.AddDatetimeInputParameterAndValue(com, "CZSJ", svrDateTime);

                                com.ExecuteNonQuery();
                                // The commit covers both the pending-payment record and the
                                // insert, so either both remain or, on an exception, neither does.
                                tran.Commit();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Undoes whatever ProSetPayInformation and the insert did. The order
                            // placed with the payment service is not undone by this.
                            tran.Rollback();
                            ErrMsg = "微信服务处理出错";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = ErrMsg;
                            // Logged with the "-DB" stage tag and the last command text, so
                            // failures in the transaction can be told apart from those in the
                            // outer catch.
                            Log_Error.Error("会员储值卡购买", "WeChatSubmitReCharge-DB", AppHtml5InterfaceData, ex.ToString(), com.CommandText);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures before the transaction, such as the server-time query, the
                    // member lookup, the rule lookups, BeginTransaction and GetSeq.
                    ErrMsg = "微信服务处理出错";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = ErrMsg;
                    Log_Error.Error("会员储值卡购买", "WeChatSubmitReCharge-ALL", AppHtml5InterfaceData, ex.ToString(), com.CommandText);
                    return;
                }
            }
            finally
            {
                //关闭数据库
                con.Close();
            }

            // Reached only when nothing returned early. This is where a ProSetPayInformation
            // failure becomes apiStatus 1 while data still holds the order.
            if (ErrMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = ErrMsg;
            }
            return;
        }

        /// <summary>
        /// Returns the recharge rules for the request's public account. It first maps the publicid
        /// to a store id through WX_MDDY, then asks PromRuleSearcher for the rules valid at the
        /// database server time. On success data holds a WeChatCashCardRule; if there is none,
        /// apiStatus is 1.
        /// </summary>
        public static void WeChatGetCashCardRuleInfo(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string ErrMsg = string.Empty;
            string FileLogStr = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            DbConnection con = DbConnManager.GetDbConnection("CRMDB");
            DbCommand com = con.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            // Replaced by the out value of GetCashCardRule.
            WeChatCashCardRule CashCardRuleInfos = new WeChatCashCardRule();
            try
            {
                //打开数据库
                try { con.Open(); }
                catch (Exception ex) //数据库连接操作异常
                {
                    ErrMsg = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        FileLogStr = ErrMsg + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        FileLogStr = ErrMsg + " " + ex.Message + " " + com.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitReCharge:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + FileLogStr + "\r\n");
                    return;
                }

                //数据操作
                try
                {
                    DateTime svrDateTime = DbUtils.GetDbServerTime(com);
                    int m_authId = AppHtml5InterfaceData.publicid;
                    // Stays 0 when no WX_MDDY row has this publicid, and 0 is then passed on as
                    // the store id.
                    int amd_de = 0;
                    com.Parameters.Clear();
                    sql.Length = 0;
                    // publicid is an int, so appending it without quotes yields a plain numeric
                    // literal.
                    sql.Append(" select mdid from WX_MDDY where publicid=").Append(m_authId);
                    com.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + com.CommandText + "\r\n");
                    dr = com.ExecuteReader();
                    // Only the first matching row is used.
                    if (dr.Read())
                    {
                        amd_de = DbUtils.GetInt(dr, 0);
                    }
                    // The reader is closed before com is handed on to GetCashCardRule.
                    dr.Close();

                    // The lookup gets both the command and the connection, plus
                    // AppHtml5InterfaceData.m_authId. Any message it returns in ErrMsg ends the
                    // call with apiStatus 1.
                    PromRuleSearcher.GetCashCardRule(out ErrMsg, com, m_authId, amd_de, svrDateTime, con, out CashCardRuleInfos, AppHtml5InterfaceData.m_authId);
                    if (ErrMsg.Length > 0)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        return;
                    }
                    // The lookup ran without error but found no rule object.
                    if (CashCardRuleInfos == null)
                    {
                        ErrMsg = "暂时没有活动!";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    ErrMsg = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        FileLogStr = ErrMsg + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        FileLogStr = ErrMsg + " " + ex.Message + " " + com.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetOfferCodeCouponRule:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + FileLogStr + "\r\n");
                    return;
                }
            }
            finally
            {
                //关闭数据库
                con.Close();
            }

            // Skipped by every return inside the try, so data is set only when rules were found.
            AppInterfaceData.data = CashCardRuleInfos;
        }

        /// <summary>
        /// Checks that the requester is a known member, then lists the online staff (ISONLINE=1) of
        /// the request's public account from EXCLUSIVEUSER. data holds the list, which is empty
        /// when no rows match.
        /// </summary>
        public static void WeChatGetZSGJInfo(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string ErrMsg = string.Empty;
            string FileLogStr = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            DbConnection con = DbConnManager.GetDbConnection("CRMDB");
            DbCommand com = con.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            List<WeChatPeopleinfo> WeChatPeopleinfos = new List<WeChatPeopleinfo>();
            try
            {
                //打开数据库
                try { con.Open(); }
                catch (Exception ex) //数据库连接操作异常
                {
                    ErrMsg = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        FileLogStr = ErrMsg + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        FileLogStr = ErrMsg + " " + ex.Message + " " + com.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitReCharge:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + FileLogStr + "\r\n");
                    return;
                }

                //数据操作
                try
                {
                    WeChatMemberCardInfo memberInfo = null;
                    // Used only as a gate: a failed lookup returns its own result, and memberInfo
                    // is not read afterwards.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out memberInfo, AppHtml5InterfaceData, com);
                    if (AppInterfaceData.apiStatus > 0)
                        return;
                    com.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" select USERID,USERNAME,USERNAME_ENG,USERPHONE,USERURL,USERQRCODEURL from EXCLUSIVEUSER where ISONLINE=1 and publicid=").Append(AppHtml5InterfaceData.publicid);
                    com.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + com.CommandText + "\r\n");
                    dr = com.ExecuteReader();

                    while (dr.Read())
                    {
                        WeChatPeopleinfo WeChatPeopleinfo = new WeChatPeopleinfo();
                        WeChatPeopleinfo.WorkerId = DbUtils.GetInt(dr, 0);
                        WeChatPeopleinfo.WorkerName = DbUtils.GetString(dr, 1);
                        WeChatPeopleinfo.WorkerEngName = DbUtils.GetString(dr, 2);
                        WeChatPeopleinfo.WorkerPhone = DbUtils.GetString(dr, 3);
                        // The stored image and QR-code paths are turned into full URLs by
                        // ImageMakeBuildWildeUrl before being returned.
                        WeChatPeopleinfo.WorkerUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 4));
                        WeChatPeopleinfo.WorkerQRcodeUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 5));
                        WeChatPeopleinfos.Add(WeChatPeopleinfo);
                    }
                    dr.Close();
                }
                catch (Exception ex)
                {
                    ErrMsg = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        FileLogStr = ErrMsg + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        FileLogStr = ErrMsg + " " + ex.Message + " " + com.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetNewCodeRuleList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + FileLogStr + "\r\n");
                    return;
                }
            }
            finally
            {
                //关闭数据库
                con.Close();
            }

            if (ErrMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = ErrMsg;
            }
            // Set only on the normal path, because each catch and early return leaves before this
            // line.
            AppInterfaceData.data = WeChatPeopleinfos;
        }

        /// <summary>
        /// Looks up a member's stored-value card. submit.storeId is translated into a store code
        /// through WX_MDDY, and the code is then passed with submit's condType and condValue to
        /// ICrmBLL.GET_VIPCZKINFO. data holds the CrmCashCardInfo it returns.
        /// </summary>
        public static void WeChatGetCZKInfo(out CrmAppInterface AppInterfaceData, WeChatGetCashCard submit, AppHtml5Interface AppHtml5InterfaceData)
        {
            string ErrMsg = string.Empty;
            string FileLogStr = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            DbConnection con = DbConnManager.GetDbConnection("CRMDB");
            DbCommand com = con.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            CrmCashCardInfo cashCardInfo = new CrmCashCardInfo();
            try
            {
                //打开数据库
                try { con.Open(); }
                catch (Exception ex) //数据库连接操作异常
                {
                    ErrMsg = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        FileLogStr = ErrMsg + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        FileLogStr = ErrMsg + " " + ex.Message + " " + com.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetCZKInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + FileLogStr + "\r\n");
                    return;
                }

                //数据操作
                try
                {
                    string stroeCode = string.Empty;

                    com.Parameters.Clear();
                    sql.Length = 0;
                    // storeId is appended as it is, so its text form becomes the SQL literal.
                    sql.Append(" select mddm from WX_MDDY where mdid=").Append(submit.storeId);
                    com.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + com.CommandText + "\r\n");
                    dr = com.ExecuteReader();
                    // If no WX_MDDY row matches, stroeCode stays empty and is still sent to the
                    // lookup.
                    if (dr.Read())
                    {
                        stroeCode = DbUtils.GetString(dr, 0);
                    }
                    dr.Close();

                    ICrmBLL crm = new ICrmBLL();
                    WeChatCashCardInfo condition = new WeChatCashCardInfo()
                    {
                        condType = submit.condType,
                        condValue = submit.condValue,
                        storeCode = stroeCode,
                    };


                    // Returns false with ErrMsg set when the card cannot be found or read. That
                    // message is then returned as info.
                    bool bo = crm.GET_VIPCZKINFO(condition, out cashCardInfo, out ErrMsg);
                    if (!bo)
                    {
                        FileLogStr = "会员充值失败";
                        AppInterfaceData.info = ErrMsg;
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    ErrMsg = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        FileLogStr = ErrMsg + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        FileLogStr = ErrMsg + " " + ex.Message + " " + com.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetNewCodeRuleList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + FileLogStr + "\r\n");
                    return;
                }
            }
            finally
            {
                //关闭数据库
                con.Close();
            }
            // Skipped when the lookup failed or threw, because those paths return from inside the
            // try.
            AppInterfaceData.data = cashCardInfo;
        }

        /// <summary>
        /// Returns a member's recharge records by passing submit straight to
        /// ICrmBLL.Get_VIP_CZKLIST. No connection is opened here, so the command text is not
        /// available for the log and an empty string is appended in its place.
        /// </summary>
        public static void WeChatGetVipRechargeItem(out CrmAppInterface AppInterfaceData, WeChatGetCZKRechargeItem submit, AppHtml5Interface AppHtml5InterfaceData)
        {
            string ErrMsg = string.Empty;
            string FileLogStr = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatCZKRecord cashCardInfo = new WeChatCZKRecord();
            try
            {
                try
                {
                    ICrmBLL crm = new ICrmBLL();
                    // A false return means the records could not be read; ErrMsg from the call
                    // becomes info.
                    bool bo = crm.Get_VIP_CZKLIST(submit, out cashCardInfo, out ErrMsg);
                    if (!bo)
                    {
                        FileLogStr = "会员充值失败";
                        AppInterfaceData.info = ErrMsg;
                        AppInterfaceData.apiStatus = 1;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    ErrMsg = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        FileLogStr = ErrMsg + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        FileLogStr = ErrMsg + " " + ex.Message + " " + "";
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetNewCodeRuleList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + FileLogStr + "\r\n");
                    return;
                }
            }
            finally
            {
            }
            AppInterfaceData.data = cashCardInfo;
        }
        /// <summary>
        /// 微信获取之前支付记录
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetVipPayItem(out CrmAppInterface AppInterfaceData, VipOnlinePay condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Lists the requester's online payments from WX_PAYJL for the last condition.months
            // months, matched by unionid. Each row's status and type codes are turned into display
            // text.
            string ErrMsg = string.Empty;
            string FileLogStr = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            DbConnection con = DbConnManager.GetDbConnection("CRMDB");
            DbCommand com = con.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            VipPayItem vipPayItem = new VipPayItem();
            try
            {
                //打开数据库
                try { con.Open(); }
                catch (Exception ex) //数据库连接操作异常
                {
                    ErrMsg = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        FileLogStr = ErrMsg + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        FileLogStr = ErrMsg + " " + ex.Message + " " + com.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetVipPayItem:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + FileLogStr + "\r\n");
                    return;
                }

                //数据操作
                try
                {
                    int monthRq = condition.months;
                    DateTime svrDateTime = DbUtils.GetDbServerTime(com);
                    // The window runs from midnight N months back to the next midnight. For
                    // example, months 3 at 14:30 on some day gives a start at 00:00 on that
                    // calendar day three months earlier and an end at 00:00 the following day.
                    // Because the upper bound is <=, a payment at that exact midnight is included.
                    DateTime rqBegin = svrDateTime.AddMonths(-monthRq).Date;
                    DateTime rqEnd = (svrDateTime.Date).AddDays(1);

                    // Created before the query, so a member with no payments gets an empty list
                    // rather than null.
                    vipPayItem.payList = new List<OnlinePayRecord>();
                    com.Parameters.Clear();
                    sql.Length = 0;
                    // unionid is escaped and quoted; the date bounds go in as the parameters RQ1
                    // and RQ2.
                    sql.Append("SELECT A.CODE,A.STATUS,A.CLLX,A.PAYTIME,A.JE,A.GZJLBH, A.REFUND,A.REFUNDTIME,A.HYID FROM WX_PAYJL A WHERE A.UNIONID='").Append(EscapeSql(AppHtml5InterfaceData.unionid)).Append("'");

                    DbUtils.SpellSqlParameter(con, sql, " AND ", "A.PAYTIME", ">=", "RQ1");
                    DbUtils.SpellSqlParameter(con, sql, " AND ", "A.PAYTIME", "<=", "RQ2");

                    com.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + com.CommandText + "\r\n");
                    DbUtils.AddDatetimeInputParameterAndValue(com, "RQ1", rqBegin);
                    DbUtils.AddDatetimeInputParameterAndValue(com, "RQ2", rqEnd);
                    dr = com.ExecuteReader();

                    while (dr.Read())
                    {

                        OnlinePayRecord payItem = new OnlinePayRecord();
                        payItem.code = DbUtils.GetString(dr, 0);
                        payItem.status = DbUtils.GetInt(dr, 1);
                        // Only statuses 0 to 3 get a text; any other value leaves payBrief unset.
                        if (payItem.status == 0)
                        {
                            payItem.payBrief = "未支付";
                        }
                        else if (payItem.status == 1)
                        {
                            payItem.payBrief = "支付成功";
                        }
                        else if (payItem.status == 2)
                        {
                            payItem.payBrief = "已退款";
                        }
                        else if (payItem.status == 3)
                        {
                            payItem.payBrief = "已取消";
                        }
                        // Only the listed codes get a text. A code such as 6 or 10 leaves bz
                        // unset.
                        payItem.cllx = DbUtils.GetInt(dr, 2);
                        if (payItem.cllx == 1)
                        {
                            payItem.bz = "钱买电子券";
                        }
                        else if (payItem.cllx == 2)
                        {
                            payItem.bz = "停车支付";
                        }
                        else if (payItem.cllx == 3)
                        {
                            payItem.bz = "购买礼品卡";
                        }
                        else if (payItem.cllx == 4)
                        {
                            payItem.bz = "积分商场支付礼品";
                        }
                        else if (payItem.cllx == 5)
                        {
                            payItem.bz = "钱买编码券";
                        }
                        else if (payItem.cllx == 7)
                        {
                            payItem.bz = "钱买券包";
                        }
                        else if (payItem.cllx == 8)
                        {
                            payItem.bz = "会员卡续费";
                        }
                        else if (payItem.cllx == 9)
                        {
                            payItem.bz = "付费会员卡缴费";
                        }
                        payItem.payTime = DbUtils.GetDateTime(dr, 3);
                        // JE is stored in fen, so 1250 becomes 12.5.
                        payItem.payMoney = Math.Round(DbUtils.GetDouble(dr, 4) / 100, 2);
                        // refundCode is read from the REFUND column (index 6) and refundTime from
                        // REFUNDTIME (index 7).
                        payItem.refundCode = DbUtils.GetString(dr, 6);
                        payItem.refundTime = DbUtils.GetDateTime(dr, 7);
                        vipPayItem.payList.Add(payItem);
                    }
                }
                catch (Exception ex)
                {
                    ErrMsg = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        FileLogStr = ErrMsg + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ErrMsg;
                        FileLogStr = ErrMsg + " " + ex.Message + " " + com.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetVipPayItem:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + FileLogStr + "\r\n");
                    return;
                }
            }
            finally
            {
                //关闭数据库
                con.Close();
            }
            // Set only when no catch returned, so a failed query leaves data unset.
            AppInterfaceData.data = vipPayItem;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal; for example
        /// a'b becomes a''b. A null input returns null, which StringBuilder.Append adds as nothing,
        /// giving an empty literal ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            if (value == null)
                return null;
            return value.Replace("'", "''");
        }
    }
}
