/*
 * Sweeps pending WeChat Pay orders for one public account. It collects order codes from
 * WX_PAYJL_TM that were registered more than six minutes before the database time, reloads each
 * order with its type-specific detail, and asks WeChat Pay for the order's trade state. A paid
 * order is handled in one of two ways: WX_PAYJL is marked paid, the temporary row is deleted, a
 * WX_PAY_CLJL row is written and the success handler for the order type runs; or, for the
 * CrmCard2Wechat type, the full amount is refunded through the refund API. Orders whose status
 * value is at most yePayRefundSucess go through PromProc.ProSetPayInformation and, when needed,
 * the purchase-limit helpers, using rules loaded just before. One connection and one reused
 * command carry every statement, and each order gets its own transaction that is committed only if
 * no error message was produced.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using BravaLia.Pub;
using BravaLia.Crm;

namespace BravaLia.Crm.AppServer
{
    public partial class WeChatBuyCouponPayProc
    {
        /// <summary>
        /// 微信退款还没有买券成功的会员
        /// </summary>
        public static void WeChatGetBuyOrderRecords(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Error text for the current order. It is reset at the top of each order, so after the
            // loop it holds only the last order's message or an outer failure's message.
            string myErrMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            // The response timestamp is set once here. It is lost if the object is later replaced
            // through the out parameter of PromProc.ProSetPayInformation.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            string myErrTxt = string.Empty;

            // This string id is passed only to the JFSC success handler. The other handlers get
            // the integer public id or the value read into publicId2.
            string publicId = AppHtml5InterfaceData.m_authId;

            // One connection and one command serve every query and update below. Any parameters
            // left from one statement would be sent with the next one, which is why
            // Parameters.Clear appears between statements.
            DbConnection myConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand myCmd = myConn.CreateCommand();
            DbDataReader myReader = null;

            StringBuilder mySql = new StringBuilder();

            try
            {
                // If the connection cannot be opened, the method logs the error, sets apiStatus to
                // 1 and returns before any order is read.
                myConn.Open();
            }
            catch (Exception E)
            {
                myErrMsg = "微信服务处理出错";
                if (E is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = myErrMsg;
                    myErrTxt = myErrMsg + " " + E.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = myErrMsg;
                    // Database exceptions are logged with their message only. Other exceptions
                    // also log the command text, which is still empty at this point.
                    myErrTxt = myErrMsg + " " + E.Message + " " + myCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetBuyOrderRecords:time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + myErrTxt + "\r\n");
                return;
            }

            try
            {
                // Integer public id that limits both the scan and the per-order reload to this
                // account's orders.
                int nMyPublicID = AppHtml5InterfaceData.publicid;

                // The six-minute cutoff and every time written below come from the database
                // server's clock, not the application server's clock.
                DateTime serverTime = DbUtils.GetDbServerTime(myCmd);
                // Created once for the whole run and overwritten with merchant settings for every
                // order.
                WeChatPay.WxPayConfig.WXZFConfig wxConfig = new WeChatPay.WxPayConfig.WXZFConfig();
                List<string> codeArr = new List<string>();
                // Journal sequence number. It is filled only when a query reports SUCCESS for an
                // order that is not CrmCard2Wechat, and it is then used as JYBH in the WX_PAY_CLJL
                // insert.
                int seq = 0;

                #region 读取未支付订单信息
                mySql.Length = 0;
                mySql.Append(" select CODE from WX_PAYJL_TM a where ");
                mySql.Append("  a.PUBLICID=").Append(nMyPublicID);
                // Appends the DJSJ comparison with a parameter placeholder, which is bound just
                // below. Example: a database time of 10:00 gives a cutoff of 09:54, so an order
                // registered at 09:58 is left for a later run.
                DbUtils.SpellSqlParameter(myConn, mySql, " and ", "DJSJ", "<");

                myCmd.CommandText = mySql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                DbUtils.AddDatetimeInputParameterAndValue(myCmd, "DJSJ", serverTime.AddMinutes(-6));

                myCmd.CommandText = mySql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                // All codes are read into memory and the reader is closed before any per-order
                // work. This frees the single command for the statements run inside the loop.
                myReader = myCmd.ExecuteReader();
                while (myReader.Read())
                {
                    codeArr.Add(DbUtils.GetString(myReader, 0));
                }
                myReader.Close();

                // Each code is handled on its own. A failure usually logs and continues with the
                // next code; only exceptions outside the per-order transaction end the whole scan.
                for (int i = 0; i < codeArr.Count; i++)
                {
                    NoPaymentOrder noPaymentOrder = new NoPaymentOrder();
                    myErrMsg = string.Empty;

                    // These locals are reset for every order, so detail read for one order type
                    // never carries over into the next order.
                    int billId = 0;
                    int publicId2 = 0;
                    int cardType = 0;
                    int couponId = 0;
                    DateTime beginDate = DateTime.MinValue;
                    int quantity = 0;
                    int cardId = 0;
                    int BMQFFGZID = 0;
                    string openId2 = string.Empty;
                    double couponMoney = 0;
                    DateTime validDate = DateTime.MinValue;
                    DateTime EndDate = DateTime.MinValue;
                    DateTime StartDate = DateTime.MinValue;
                    string unionId = string.Empty;

                    // Removes the DJSJ parameter of the first query, and any parameter left by the
                    // previous order, before CODE is bound.
                    myCmd.Parameters.Clear();
                    mySql.Length = 0;
                    mySql.Append(" select a.CODE,a.OPENID,a.JE,a.CLLX,a.GZJLBH,a.DJSJ,a.HYKTYPE,a.HYID from WX_PAYJL_TM a  ");
                    mySql.Append(" where a.PUBLICID=").Append(nMyPublicID);
                    mySql.Append(" AND a.CODE=").Append(DbUtils.SpellSqlParameter(myConn, "CODE"));

                    myCmd.CommandText = mySql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(myCmd, 32, "CODE", codeArr[i]);
                    myReader = myCmd.ExecuteReader();
                    if (myReader.Read())
                    {
                        noPaymentOrder.code = DbUtils.GetString(myReader, 0);
                        noPaymentOrder.openId = DbUtils.GetString(myReader, 1);
                        // JE is read as an integer and later sent unchanged as WeChat Pay
                        // total_fee and refund_fee. Those fields are integers in the smallest
                        // currency unit.
                        noPaymentOrder.totalMoney = DbUtils.GetInt(myReader, 2);
                        noPaymentOrder.payType = DbUtils.GetInt(myReader, 3);
                        // GZJLBH gives the rule record number here. For coupon, code-coupon and
                        // card orders it is replaced by the value from the detail query below.
                        billId = DbUtils.GetInt(myReader, 4);
                        // Registration time of the temporary row. It is passed to the
                        // purchase-limit helpers as the purchase time.
                        StartDate = DbUtils.GetDateTime(myReader, 5);
                        cardType = DbUtils.GetInt(myReader, 6);
                        // The HYID column is stored in publicId2. That value later feeds the
                        // refund number and the coupon success handlers.
                        publicId2 = DbUtils.GetInt(myReader, 7);
                    }
                    myReader.Close();
                    myCmd.Parameters.Clear();

                    // If the row disappeared between the scan and this read, the code stays empty
                    // and the order is skipped with no log entry.
                    if (string.IsNullOrEmpty(noPaymentOrder.code)) continue;

                    #region 读取订单详细信息
                    // The coupon check is a separate if, and the code-coupon and card checks form
                    // their own chain. Because the pay types are distinct, at most one detail
                    // query runs. Other types, such as CrmCard2Wechat and JFSC, keep the zero
                    // defaults.
                    if (noPaymentOrder.payType == (int)BuyType.GetACoupon)
                    {
                        myCmd.Parameters.Clear();
                        mySql.Length = 0;
                        // Joins the coupon detail row with its WX_PAYJL row by CODE. Only the
                        // first matching row is read.
                        mySql.Append(" select a.YHQID,a.YHQJSRQ,a.SETMONEY,a.SL,b.HYKTYPE,b.HYK_NO,a.BILLMDID,b.GZJLBH,a.RZMDID from WX_PAYJL_YHQ a,WX_PAYJL b");
                        mySql.Append(" where a.CODE=b.CODE and a.CODE = ").Append(DbUtils.SpellSqlParameter(myConn, "CODE"));

                        myCmd.CommandText = mySql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(myCmd, 32, "CODE", noPaymentOrder.code);
                        myReader = myCmd.ExecuteReader();
                        if (myReader.Read())
                        {
                            couponId = DbUtils.GetInt(myReader, 0);
                            beginDate = DbUtils.GetDateTime(myReader, 1).Date;
                            couponMoney = DbUtils.GetDouble(myReader, 2);
                            quantity = DbUtils.GetInt(myReader, 3);
                            cardType = DbUtils.GetInt(myReader, 4);
                            openId2 = DbUtils.GetString(myReader, 5);
                            BMQFFGZID = DbUtils.GetInt(myReader, 6);
                            billId = DbUtils.GetInt(myReader, 7);
                            cardId = DbUtils.GetInt(myReader, 8);
                        }
                        myReader.Close();
                        myCmd.Parameters.Clear();
                    }
                    if (noPaymentOrder.payType == (int)BuyType.GetBMQ)
                    {
                        myCmd.Parameters.Clear();
                        mySql.Length = 0;
                        // Code-coupon detail. Besides the amounts and rule numbers, it also reads
                        // UNIONID from WX_PAYJL.
                        mySql.Append(" select a.BMQID,a.KSRQ,a.JSRQ,a.SETMONEY,a.SL,b.HYKTYPE,b.HYK_NO,a.BILLMDID,b.GZJLBH,b.UNIONID,a.RZMDID from WX_PAYJL_BMQ a,WX_PAYJL b");
                        mySql.Append(" where a.CODE=b.CODE and a.CODE = ").Append(DbUtils.SpellSqlParameter(myConn, "CODE"));
                        myCmd.CommandText = mySql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");

                        DbUtils.AddStrInputParameterAndValue(myCmd, 32, "CODE", noPaymentOrder.code);
                        myReader = myCmd.ExecuteReader();
                        if (myReader.Read())
                        {
                            couponId = DbUtils.GetInt(myReader, 0);
                            EndDate = DbUtils.GetDateTime(myReader, 1).Date;
                            validDate = DbUtils.GetDateTime(myReader, 2).Date;
                            couponMoney = DbUtils.GetDouble(myReader, 3);
                            quantity = DbUtils.GetInt(myReader, 4);
                            cardType = DbUtils.GetInt(myReader, 5);
                            openId2 = DbUtils.GetString(myReader, 6);
                            BMQFFGZID = DbUtils.GetInt(myReader, 7);
                            billId = DbUtils.GetInt(myReader, 8);
                            unionId = DbUtils.GetString(myReader, 9);
                            cardId = DbUtils.GetInt(myReader, 10);
                        }
                        myReader.Close();
                        myCmd.Parameters.Clear();
                    }
                    else if (noPaymentOrder.payType == (int)BuyType.GetACard)
                    {
                        myCmd.Parameters.Clear();
                        mySql.Length = 0;
                        // Card purchase detail. GZBH becomes billId, the key later used to load
                        // the card purchase rule, and UNIONID is what the card limit helper gets.
                        mySql.Append("  SELECT A.JLBH,A.GZBH,A.GMSL,B.UNIONID,B.OPENID,B.PUBLICID,A.RZMDID FROM CARD_GMJL A,WX_PAYJL B ");
                        mySql.Append("  WHERE A.CODE=B.CODE and A.CODE=").Append(DbUtils.SpellSqlParameter(myConn, "CODE"));
                        myCmd.CommandText = mySql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(myCmd, 32, "CODE", noPaymentOrder.code);
                        myReader = myCmd.ExecuteReader();
                        if (myReader.Read())
                        {
                            billId = DbUtils.GetInt(myReader, 1);
                            quantity = DbUtils.GetInt(myReader, 2);
                            unionId = DbUtils.GetString(myReader, 3);
                            cardId = DbUtils.GetInt(myReader, 6);
                        }
                        myReader.Close();
                        myCmd.Parameters.Clear();
                    }
                    #endregion

                    #region 读取公众号支付商户信息
                    // The loop copies the first configured merchant entry and breaks, so only
                    // index 0 is ever used. An empty list leaves wxConfig as it was constructed,
                    // or as the previous order left it.
                    for (int j = 0; j < CrmAppServerPlatform.WXZFConfigs.Count; j++)
                    {
                        wxConfig.appId = CrmAppServerPlatform.WXZFConfigs[j].appId;
                        wxConfig.KEY = CrmAppServerPlatform.WXZFConfigs[j].KEY;
                        wxConfig.MCHID = CrmAppServerPlatform.WXZFConfigs[j].MCHID;
                        wxConfig.SSLCERT_PASSWORD = CrmAppServerPlatform.WXZFConfigs[j].SSLCERT_PASSWORD;
                        wxConfig.SSLCERT_PATH = CrmAppServerPlatform.WXZFConfigs[j].SSLCERT_PATH;
                        wxConfig.WechatPayUrl = CrmAppServerPlatform.WXZFConfigs[j].WechatPayUrl;
                        wxConfig.publicid = CrmAppServerPlatform.WXZFConfigs[j].publicid;
                        break;
                    }
                    #endregion

                    WeChatPay.WxPayData wxdatas = new WeChatPay.WxPayData();
                    // The local order code is WeChat Pay's out_trade_no, so it is the only key
                    // needed to query the order.
                    wxdatas.SetValue("out_trade_no", noPaymentOrder.code);
                    WeChatPay.WxPayData wxPayDatas = new WeChatPay.WxPayData();
                    // Queries the order's state from WeChat Pay. The third argument, 6, is passed
                    // straight through to the pay API.
                    wxPayDatas = BravaLia.Crm.WeChatPay.WxPayApi.OrderQuery(wxdatas, wxConfig, 6);

                    string tradeState = string.Empty;
                    // A false result means the query itself could not be used. The message is
                    // logged and the code is left in WX_PAYJL_TM, so a later run picks it up
                    // again.
                    if (!WeChatPay.WeChatPayApi.GetPayResult(out myErrMsg, wxPayDatas, wxConfig, ref tradeState))
                    {
                        myErrMsg = "查询订单异常！" + myErrMsg;
                        CrmPubUtils.WriteErrorLog("WeChatGetBuyOrderRecords:time=" + System.DateTime.Now.ToString() + "\r\n code=" + codeArr[i] +"\r\n"+ myErrMsg + "\r\n");
                        continue;
                    }

                    // If GetPayResult returns true but still sets a message, all local processing
                    // is skipped and the message is only logged at the end of the iteration.
                    if (string.IsNullOrEmpty(myErrMsg))
                    {
                        ConformPay A = new ConformPay();
                        A.code = noPaymentOrder.code;
                        A.openId = noPaymentOrder.openId;
                        A.serverTime = serverTime;
                        //交易状态
                        if (tradeState == "SUCCESS")
                        {
                            // A successful payment of type CrmCard2Wechat is not completed
                            // locally. The whole amount is refunded instead and the order gets the
                            // yePayBuyRefundSucess status.
                            if (noPaymentOrder.payType == (int)BuyType.CrmCard2Wechat)
                            {
                                wxPayDatas = new WeChatPay.WxPayData();
                                wxdatas = new WeChatPay.WxPayData();

                                // A new refund number is generated from publicId2 and kept in
                                // A.reFund, which is passed to PromProc.ProSetPayInformation with
                                // the rest of A.
                                A.reFund = BravaLia.Crm.WeChatPay.WxPayApi.GenerateOutTradeNo(publicId2);
                                wxdatas.SetValue("out_trade_no", noPaymentOrder.code);
                                wxdatas.SetValue("total_fee", noPaymentOrder.totalMoney);
                                wxdatas.SetValue("refund_fee", noPaymentOrder.totalMoney);
                                wxdatas.SetValue("out_refund_no", A.reFund);
                                wxdatas.SetValue("op_user_id", wxConfig.MCHID);

                                // The refund response replaces wxPayDatas, and GetPayResult
                                // rewrites tradeState through ref. If the refund fails, the order
                                // is logged and skipped with no local changes.
                                wxPayDatas = BravaLia.Crm.WeChatPay.WxPayApi.Refund(wxdatas, wxConfig, 6);
                                if (!WeChatPay.WeChatPayApi.GetPayResult(out myErrMsg, wxPayDatas, wxConfig, ref tradeState))
                                {
                                    myErrMsg = "退款失败！" + myErrMsg;
                                    CrmPubUtils.WriteErrorLog("WeChatGetBuyOrderRecords:time=" + System.DateTime.Now.ToString() + "\r\n code=" + codeArr[i] + "\r\n" + myErrMsg + "\r\n");
                                    continue;
                                }
                                A.rePay = (int)NoticWeChat.RePayStatus.yePayBuyRefundSucess;//退款支付成功
                            }
                            else
                            {
                                // The sequence is taken outside the transaction, so a later
                                // rollback does not return the number.
                                seq = SeqGenerator.GetSeq("CRMDB", "WX_PAY_CLJL", 1);
                                A.rePay = (int)NoticWeChat.RePayStatus.yePayPaySucess;//支付成功
                            }
                        }
                        else if (tradeState == "REFUND")
                        {
                            //退款支付状态，支付失败
                            A.rePay = (int)NoticWeChat.RePayStatus.yePayRefundFailed;
                            // A REFUND state starts as yePayRefundFailed. It becomes
                            // yePayRefundSucess only when the local WX_PAYJL STATUS already equals
                            // the Refund value.
                            mySql.Length = 0;
                            mySql.Append(" select STATUS from WX_PAYJL where ");
                            mySql.Append(" CODE = ").Append(DbUtils.SpellSqlParameter(myConn, "CODE"));
                            mySql.Append(" and OPENID = ").Append(DbUtils.SpellSqlParameter(myConn, "OPENID"));

                            myCmd.CommandText = mySql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(myCmd, 32, "CODE", noPaymentOrder.code);
                            DbUtils.AddStrInputParameterAndValue(myCmd, 60, "OPENID", noPaymentOrder.openId);
                            myReader = myCmd.ExecuteReader();
                            if (myReader.Read())
                            {
                                int paystatus = DbUtils.GetInt(myReader, 0);
                                if (paystatus == (int)WxPayOrderPayStatusChar.Refund)
                                {
                                    A.rePay = (int)NoticWeChat.RePayStatus.yePayRefundSucess;
                                }
                            }
                            myReader.Close();
                            // Clears CODE and OPENID so the rule queries below, which embed their
                            // values directly in the SQL, run with no parameters bound.
                            myCmd.Parameters.Clear();
                        }
                        else
                        {
                            // Any trade state other than SUCCESS or REFUND is treated as a failed
                            // payment.
                            A.rePay = (int)NoticWeChat.RePayStatus.yePayPayFailed;//支付失败
                        }

                        // Every assigned status must be a positive value. A zero or negative value
                        // means no branch set it, so the order is skipped.
                        if (A.rePay <= 0)
                        {
                            myErrMsg = "支付状态赋值异常！";
                            CrmPubUtils.WriteErrorLog("WeChatGetBuyOrderRecords:time=" + System.DateTime.Now.ToString() + "\r\n code=" + codeArr[i] + "\r\n" + myErrMsg + "\r\n");
                            continue;
                        }

                        WeChatBuyGiftCardProc.WeChatGitCardRule gitCard = new WeChatBuyGiftCardProc.WeChatGitCardRule();
                        WeChatPayBuyCouponRule payCoupon = new WeChatPayBuyCouponRule();

                        // Rules are loaded only for statuses below yePayRefundSucess. The limit
                        // helpers in the transaction run under the same condition, so payCoupon
                        // and gitCard are filled exactly when they will be used. If no rule row
                        // matches, they keep their defaults.
                        if (string.IsNullOrEmpty(myErrMsg) && A.rePay < (int)NoticWeChat.RePayStatus.yePayRefundSucess)
                        {
                            if (noPaymentOrder.payType == (int)BuyType.GetACoupon)
                            {
                                mySql.Length = 0;
                                mySql.Append(" select A.PAYMONEY,A.YHQID,A.YHQJE,A.JSRQ,A.LIMIT1,A.LIMITCONTENT,A.LIMIT_HY,A.LIMITCONTENT_HY");
                                mySql.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY ");
                                mySql.Append(" from WX_BUGCOUPONDYDITEM A,WX_BUGCOUPONDYDITEM_HYKTYPE B");
                                // The rule row is matched on record number, card type and coupon
                                // id together. Both tables are joined on JLBH and YHQID.
                                mySql.Append(" where  A.JLBH=").Append(billId);
                                mySql.Append(" and B.HYKTYPE=").Append(cardType);
                                mySql.Append(" and A.YHQID=").Append(couponId);
                                mySql.Append(" and A.JLBH=B.JLBH and A.YHQID=B.YHQID ");
                                myCmd.CommandText = mySql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                                myReader = myCmd.ExecuteReader();
                                if (myReader.Read())
                                {
                                    payCoupon.cardType = cardType;
                                    payCoupon.billId = billId;
                                    payCoupon.payMoney = DbUtils.GetInt(myReader, 0);
                                    payCoupon.couponId = DbUtils.GetInt(myReader, 1);
                                    payCoupon.couponMoney = DbUtils.GetDouble(myReader, 2);
                                    payCoupon.validDate = DbUtils.GetDateTime(myReader, 3);
                                    payCoupon.limitNumber = DbUtils.GetInt(myReader, 4);
                                    payCoupon.limitContent = DbUtils.GetString(myReader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                    payCoupon.limitNumberVip = DbUtils.GetInt(myReader, 6);
                                    payCoupon.limitContentVip = DbUtils.GetString(myReader, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                                    payCoupon.limitNumber_VipType = DbUtils.GetInt(myReader, 8); ;
                                    payCoupon.limitContent_VipType = DbUtils.GetString(myReader, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                                    payCoupon.limitNumber_Day = DbUtils.GetInt(myReader, 10);
                                    payCoupon.limitContent_Day = DbUtils.GetString(myReader, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                                }
                                myReader.Close();
                                myCmd.Parameters.Clear();
                            }
                            else if (noPaymentOrder.payType == (int)BuyType.GetBMQ)
                            {
                                mySql.Length = 0;
                                mySql.Append(" select A.PAYMONEY,A.BMQID,A.MZJE,A.ENDDATE,A.LIMIT,A.LIMITCONTENT,A.LIMIT_HY,A.LIMITCONTENT_HY");
                                mySql.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY,A.BEGINDATE,A.BMQFFGZID ");
                                // Code-coupon rules come from BMQYCZZDYD_BMQ and the card-type
                                // table BMQYCZZDYD_KLX, joined on JLBH and BMQID.
                                mySql.Append(" from BMQYCZZDYD_BMQ A,BMQYCZZDYD_KLX B");
                                mySql.Append(" where  A.JLBH=").Append(billId);
                                mySql.Append(" and B.HYKTYPE=").Append(cardType);
                                mySql.Append(" and A.BMQID=").Append(couponId);
                                mySql.Append(" and A.JLBH=B.JLBH and A.BMQID=B.BMQID ");
                                myCmd.CommandText = mySql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                                myReader = myCmd.ExecuteReader();
                                if (myReader.Read())
                                {
                                    payCoupon.cardType = cardType;
                                    payCoupon.billId = billId;
                                    payCoupon.payMoney = DbUtils.GetInt(myReader, 0);
                                    payCoupon.couponId = DbUtils.GetInt(myReader, 1);
                                    payCoupon.couponMoney = DbUtils.GetDouble(myReader, 2);
                                    payCoupon.validDate = DbUtils.GetDateTime(myReader, 3);
                                    payCoupon.limitNumber = DbUtils.GetInt(myReader, 4);
                                    payCoupon.limitContent = DbUtils.GetString(myReader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                    payCoupon.limitNumberVip = DbUtils.GetInt(myReader, 6);
                                    payCoupon.limitContentVip = DbUtils.GetString(myReader, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                                    payCoupon.limitNumber_VipType = DbUtils.GetInt(myReader, 8); ;
                                    payCoupon.limitContent_VipType = DbUtils.GetString(myReader, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                                    payCoupon.limitNumber_Day = DbUtils.GetInt(myReader, 10);
                                    payCoupon.limitContent_Day = DbUtils.GetString(myReader, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                                    payCoupon.beginDate = DbUtils.GetDateTime(myReader, 12);
                                    payCoupon.BMQFFGZID = DbUtils.GetInt(myReader, 13);
                                    // The rule object's quantity is fixed at 1. The order's own
                                    // quantity is passed to the limit helper as a separate
                                    // argument.
                                    payCoupon.quantity = 1;
                                }
                                myReader.Close();
                                myCmd.Parameters.Clear();
                            }
                            else if (noPaymentOrder.payType == (int)BuyType.GetACard)
                            {
                                //购买会员卡规则
                                myCmd.Parameters.Clear();
                                mySql.Length = 0;
                                // The card purchase rule is looked up by record number only, with
                                // no card-type filter.
                                mySql.Append(" select JLBH,A.LIMIT,LIMITCONTENT,LIMIT_HY,LIMITCONTENT_HY from CARD_GMGZDYD A where JLBH=").Append(billId);
                                myCmd.CommandText = mySql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                                myReader = myCmd.ExecuteReader();

                                if (myReader.Read())
                                {
                                    gitCard.billId = DbUtils.GetInt(myReader, 0);
                                    gitCard.limitNumber = DbUtils.GetInt(myReader, 1);
                                    gitCard.limitContent = DbUtils.GetString(myReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                                    gitCard.limitNumberVip = DbUtils.GetInt(myReader, 3);
                                    gitCard.limitContentVip = DbUtils.GetString(myReader, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                                }
                                myReader.Close();
                            }
                        }

                        if (string.IsNullOrEmpty(myErrMsg))
                        {
                            // Each order has its own transaction, so committing or rolling back
                            // one order never touches orders handled earlier in the run.
                            DbTransaction myTrans = myConn.BeginTransaction();
                            try
                            {
                                // Every statement run through myCmd from here on, including those
                                // inside the helper calls, belongs to this order's transaction.
                                myCmd.Transaction = myTrans;

                                // The branch depends on the numeric order of the RePayStatus
                                // values. Statuses at or below yePayRefundSucess take the refund
                                // path, and only yePayPaySucess takes the completion path. Any
                                // other status commits an empty transaction.
                                if (A.rePay <= (int)NoticWeChat.RePayStatus.yePayRefundSucess)
                                {
                                    #region 退款及限购处理
                                    //准备退款单
                                    PromProc.ProSetPayInformation(out AppInterfaceData, A, myCmd);
                                    // A positive apiStatus marks failure. Its info becomes the
                                    // error message, which skips the limit handling and causes a
                                    // rollback.
                                    if (AppInterfaceData.apiStatus > 0) myErrMsg = AppInterfaceData.info;

                                    //优惠券限购规则校验
                                    if (noPaymentOrder.payType == (int)BuyType.GetACoupon && myErrMsg.Length == 0)
                                    {
                                        bool isUsed = false;
                                        //进行优惠券购买后 限购数量操作
                                        if (A.rePay < (int)NoticWeChat.RePayStatus.yePayRefundSucess)
                                        {
                                            // The limit helper gets the order quantity, the
                                            // registration time from WX_PAYJL_TM, the loaded rules
                                            // and the openid. Its boolean result is not used, and
                                            // only the message it sets decides commit or rollback.
                                            isUsed = reFundBuyCouponLimit(out myErrMsg, myCmd, quantity, StartDate, payCoupon, 1, noPaymentOrder.openId);
                                        }
                                    }
                                    else if (noPaymentOrder.payType == (int)BuyType.GetACard && myErrMsg.Length == 0)
                                    {
                                        bool isUsed = false;
                                        //进行会员卡购买后 限购数量操作
                                        if (A.rePay < (int)NoticWeChat.RePayStatus.yePayRefundSucess)
                                            isUsed = WeChatBuyGiftCardProc.reFundBuyCiftCardLimit(out myErrMsg, myCmd, quantity, StartDate, gitCard, 1, unionId);
                                    }
                                    else if (noPaymentOrder.payType == (int)BuyType.GetBMQ && myErrMsg.Length == 0)
                                    {
                                        bool isUsed = false;
                                        //进行优惠券购买后 限购数量操作
                                        if (A.rePay < (int)NoticWeChat.RePayStatus.yePayRefundSucess)
                                        {
                                            isUsed = reFundBuyCodeCouponLimit(out myErrMsg, myCmd, quantity, StartDate, payCoupon, 1, noPaymentOrder.openId);
                                        }
                                    }
                                    #endregion
                                }
                                else if (A.rePay == (int)NoticWeChat.RePayStatus.yePayPaySucess)
                                {
                                    #region 成功处理

                                    WeChatPaySuccessCondition condition = new WeChatPaySuccessCondition();
                                    // The completion data comes from the order-query response, not
                                    // from local rows, so the WeChat openid and transaction id are
                                    // the values written.
                                    condition.code = wxPayDatas.GetValue("out_trade_no").ToString();
                                    condition.openid = wxPayDatas.GetValue("openid").ToString();
                                    condition.transactionId = wxPayDatas.GetValue("transaction_id").ToString();
                                    condition.time_end = wxPayDatas.GetValue("time_end").ToString();
                                    condition.total_fee = Convert.ToInt32(wxPayDatas.GetValue("total_fee").ToString());

                                    myCmd.Parameters.Clear();
                                    mySql.Length = 0;
                                    // The STATUS=0 condition makes the update a one-time
                                    // transition. If the record is already marked paid, no row
                                    // changes, the order is rolled back, and its WX_PAYJL_TM row
                                    // stays in place.
                                    mySql.Append(" update WX_PAYJL set STATUS=1");
                                    mySql.Append(" ,TRANSACTIONID=").Append(DbUtils.SpellSqlParameter(myConn, "TRANSACTIONID"));
                                    mySql.Append(" ,WXPAYTIME=").Append(DbUtils.SpellSqlParameter(myConn, "WXPAYTIME"));
                                    mySql.Append(" ,PAYTIME=");
                                    // Appends the PAYTIME placeholder, which is bound to the
                                    // database server time below.
                                    DbUtils.SpellSqlParameter(myCmd.Connection, mySql, "", "PAYTIME", "");
                                    mySql.Append(" where CODE = ").Append(DbUtils.SpellSqlParameter(myConn, "CODE"));
                                    mySql.Append(" and OPENID = ").Append(DbUtils.SpellSqlParameter(myConn, "OPENID"));
                                    mySql.Append(" and STATUS=0");
                                    myCmd.CommandText = mySql.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                                    DbUtils.AddStrInputParameterAndValue(myCmd, 32, "TRANSACTIONID", condition.transactionId);
                                    DbUtils.AddStrInputParameterAndValue(myCmd, 20, "WXPAYTIME", condition.time_end);
                                    DbUtils.AddDatetimeInputParameterAndValue(myCmd, "PAYTIME", serverTime);
                                    DbUtils.AddStrInputParameterAndValue(myCmd, 32, "CODE", condition.code);
                                    DbUtils.AddStrInputParameterAndValue(myCmd, 60, "OPENID", condition.openid);
                                    // Exactly one updated row is required. Zero rows means the
                                    // order was already handled or the code and openid do not
                                    // match.
                                    if (myCmd.ExecuteNonQuery() != 1)
                                    {
                                        myTrans.Rollback();
                                        myCmd.Parameters.Clear();
                                        myErrMsg = "该订单状态异常！";
                                        CrmPubUtils.WriteErrorLog("WeChatGetBuyOrderRecords:time=" + System.DateTime.Now.ToString() + "\r\n code=" + codeArr[i] + "\r\n" + myErrMsg + "\r\n");
                                        continue;
                                    }

                                    myCmd.Parameters.Clear();
                                    mySql.Length = 0;
                                    // Deleting the temporary row is what keeps a completed order
                                    // out of the next scan, so it must remove exactly one row or
                                    // everything is rolled back.
                                    mySql.Append("delete from WX_PAYJL_TM where CODE = ").Append(DbUtils.SpellSqlParameter(myConn, "CODE"));
                                    mySql.Append(" and OPENID = ").Append(DbUtils.SpellSqlParameter(myConn, "OPENID"));
                                    myCmd.CommandText = mySql.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                                    DbUtils.AddStrInputParameterAndValue(myCmd, 32, "CODE", condition.code);
                                    DbUtils.AddStrInputParameterAndValue(myCmd, 60, "OPENID", condition.openid);
                                    if (myCmd.ExecuteNonQuery() != 1)
                                    {
                                        myTrans.Rollback();
                                        myCmd.Parameters.Clear();
                                        myErrMsg = "此订单已结束!";
                                        CrmPubUtils.WriteErrorLog("WeChatGetBuyOrderRecords:time=" + System.DateTime.Now.ToString() + "\r\n code=" + codeArr[i] + "\r\n" + myErrMsg + "\r\n");
                                        continue;
                                    }

                                    myCmd.Parameters.Clear();
                                    mySql.Length = 0;
                                    // Copies the WX_PAYJL row into WX_PAY_CLJL, adding the
                                    // processing time and the sequence number taken in the SUCCESS
                                    // branch as JYBH.
                                    mySql.Append(" insert into WX_PAY_CLJL(CODE,PUBLICID,UNIONID,OPENID,GZJLBH,JE,CLLX,HYKTYPE,HYID,HYK_NO,CLSJ,JYBH)");
                                    mySql.Append(" select CODE,PUBLICID,UNIONID,OPENID,GZJLBH,JE,CLLX,HYKTYPE,HYID,HYK_NO,");
                                    DbUtils.SpellSqlParameter(myCmd.Connection, mySql, "", "CLSJ", "");
                                    mySql.Append(" ,").Append(seq);//获取序列值
                                    mySql.Append(" from WX_PAYJL");
                                    mySql.Append(" where CODE = ").Append(DbUtils.SpellSqlParameter(myConn, "CODE"));
                                    mySql.Append(" and OPENID = ").Append(DbUtils.SpellSqlParameter(myConn, "OPENID"));
                                    myCmd.CommandText = mySql.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myCmd.CommandText + "\r\n");
                                    DbUtils.AddDatetimeInputParameterAndValue(myCmd, "CLSJ", serverTime);
                                    DbUtils.AddStrInputParameterAndValue(myCmd, 32, "CODE", condition.code);
                                    DbUtils.AddStrInputParameterAndValue(myCmd, 60, "OPENID", condition.openid);
                                    myCmd.ExecuteNonQuery();
                                    myCmd.Parameters.Clear();


                                    // The success handler is chosen by pay type. Each handler sets
                                    // the error message, which decides the commit below. A type
                                    // with no handler here still commits the status update, the
                                    // delete and the insert.
                                    if (noPaymentOrder.payType == (int)BuyType.GetACoupon)
                                    {
                                        BuyCouponSuccess(out myErrMsg, myCmd, condition, publicId2, serverTime, billId);
                                    }
                                    else if (noPaymentOrder.payType == (int)BuyType.CrmCard2Wechat)
                                    {
                                        PayParkingSuccess(out myErrMsg, myCmd, condition, serverTime, nMyPublicID);
                                    }
                                    else if (noPaymentOrder.payType == (int)BuyType.GetACard)
                                    {
                                        PayGiftCardSuccess(out myErrMsg, myCmd, condition);
                                    }
                                    else if (noPaymentOrder.payType == (int)BuyType.JFSC)
                                    {
                                        // The JFSC handler is the only one that gets the string id
                                        // from the request instead of an integer public id.
                                        PayJFSCSuccess(out myErrMsg, myCmd, condition, serverTime, publicId);
                                    }
                                    else if (noPaymentOrder.payType == (int)BuyType.GetBMQ)
                                    {
                                        BuyCouponSuccessBMQ(out myErrMsg, myCmd, condition, publicId2, serverTime, billId);
                                    }
                                    #endregion
                                }

                                // An empty message commits every write for this order, and any
                                // message undoes them all, including the status update and the
                                // delete.
                                if (myErrMsg.Length > 0)
                                {
                                    myTrans.Rollback();
                                }
                                else
                                {
                                    myTrans.Commit();
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception inside the transaction rolls back this order only.
                                // The generic message set here is logged again with the code at
                                // the end of the iteration.
                                myTrans.Rollback();
                                myErrMsg = "微信服务处理出错";
                                if (ex is EVVONEX.Pub.MyDbException)
                                {
                                    myErrTxt = myErrMsg + " " + ex.Message;
                                }
                                else
                                {
                                    myErrTxt = myErrMsg + " " + ex.Message + "\r\n" + myCmd.CommandText;
                                }
                                CrmPubUtils.WriteErrorLog("WeChatGetBuyOrderRecords:time=" + System.DateTime.Now.ToString() + "\r\n code=" + codeArr[i] + "\r\n" + myErrTxt + "\r\n");
                            }
                        }
                    }

                    // Adds the order code to the message so that the per-order log line identifies
                    // the order.
                    if (myErrMsg.Length > 0)
                    {
                        myErrMsg = myErrMsg + "，code=" + noPaymentOrder.code;
                        CrmPubUtils.WriteErrorLog("WeChatGetBuyOrderRecords:time=" + System.DateTime.Now.ToString() + "\r\n" + myErrMsg + "\r\n");
                    }
                }
                #endregion
            }
            catch (Exception E)
            {
                // This is reached only by exceptions outside the per-order transactions, such as a
                // failed scan or detail query. It stops processing the remaining codes.
                myErrMsg = "微信服务处理出错";
                if (E is EVVONEX.Pub.MyDbException)
                {
                    myErrTxt = myErrMsg + " " + E.Message;
                }
                else
                {
                    myErrTxt = myErrMsg + " " + E.Message + " " + myCmd.CommandText;
                }
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = myErrMsg;
                CrmPubUtils.WriteErrorLog("WeChatGetBuyOrderRecords:time=" + System.DateTime.Now.ToString() + "\r\n" + myErrTxt + "\r\n");
            }
            finally
            {
                // The connection is closed on every path after it has been opened, whether the
                // scan finished or threw.
                myConn.Close();
            }
            // This reflects only the last order's message or an outer failure. Example: with three
            // codes where the first fails and the last completes, the message is empty here and
            // apiStatus is not set to 1 by this check.
            if (myErrMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = myErrMsg;
            }
            // The sweep returns no payload and reports only through apiStatus, info and the log
            // files.
            AppInterfaceData.data = "";
        }
    }
}
