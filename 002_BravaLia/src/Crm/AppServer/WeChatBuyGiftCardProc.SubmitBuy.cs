/*
 * Prepares a WeChat Pay purchase of gift cards for a member and records it as a pending order in
 * the CRMDB database. One connection and one command object are reused for every step, and the
 * connection is closed in the outer finally on every exit path. Before calling WeChat, the method
 * checks the request against the member profile and the stored purchase rule. That covers the
 * price per card, the totals the client sent, the gift amount and the purchase limits. Only after
 * WeChat returns a prepay id does a single transaction store both the payment record and the
 * gift-card purchase row. The caller receives the JS API parameters needed to start payment, or
 * apiStatus 1 with a message.
 */
using BravaLia.Pub;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Web;

namespace BravaLia.Crm.AppServer
{
    public partial class WeChatBuyGiftCardProc
    {
        /// <summary>
        /// Results go back only through AppInterfaceData: apiStatus 0 with data set to the prepared
        /// payment on success, or apiStatus 1 with info holding the message on any rejection or
        /// error.
        /// </summary>
        public static void WeChatSubmitBuyGiftCard(out CrmAppInterface AppInterfaceData, WeChatPayGiftCardCondition condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Collects the rejection message; at the end a non-empty value turns the response into
            // a failure even after the main block finishes without returning.
            String Mess = String.Empty;  //错误提示
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string ErrInfo = string.Empty;  //日志的详细信息
            // Accumulates what the client needs to launch payment: prepay id, order code, the
            // confirmation note and the parsed JS API parameters.
            WeChatBuyCouponPayProc.UnifiedOrderSucccess Datas = new WeChatBuyCouponPayProc.UnifiedOrderSucccess();

            DbConnection DbConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand DbComm = DbConn.CreateCommand();
            DbDataReader Reader = null;
            StringBuilder commandText = new StringBuilder();
            try
            {
                try
                {
                    DbConn.Open();
                }
                catch (Exception err)
                {
                    // A failed open ends the call at once; the finally block still runs and closes
                    // the connection.
                    Mess = "微信服务处理出错";
                    if (err is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Mess;
                        ErrInfo = Mess + " " + err.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Mess;
                        // Non-database exceptions also log the current command text so the failing
                        // statement can be traced.
                        ErrInfo = Mess + " " + err.Message + " " + DbComm.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitGiftCard:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + ErrInfo + "\r\n");
                    return;
                }
                try
                {
                    string unionid = AppHtml5InterfaceData.unionid;
                    int publicid = AppHtml5InterfaceData.publicid;
                    string openid = AppHtml5InterfaceData.openid;

                    BravaLia.Crm.WeChatPay.WxPayConfig.WXZFConfig WXZFConfig = new BravaLia.Crm.WeChatPay.WxPayConfig.WXZFConfig();
                    // Takes the first pay configuration whose storeId equals the public account
                    // id; if none matches, WXZFConfig keeps the values of a freshly constructed
                    // object and is still passed to the order call.
                    foreach (var item in CrmAppServerPlatform.WXZFConfigs)
                    {
                        if (item.storeId != publicid)
                            continue;
                        WXZFConfig.appId = item.appId;
                        WXZFConfig.KEY = item.KEY;
                        WXZFConfig.MCHID = item.MCHID;
                        WXZFConfig.SSLCERT_PASSWORD = item.SSLCERT_PASSWORD;
                        WXZFConfig.SSLCERT_PATH = item.SSLCERT_PATH;
                        WXZFConfig.WechatPayUrl = item.WechatPayUrl;
                        WXZFConfig.publicid = item.publicid;
                        WXZFConfig.WechatPayLimitPay = item.WechatLimitPay;
                        break;
                    }

                    Int32 vipType = 0, vipId = 0;
                    string vipName = String.Empty, preCardCode = " ";
                    WeChatMemberCardInfo memberInfo = null;
                    // Replaces AppInterfaceData with the lookup's own result object, so a failed
                    // member lookup returns its own status and message unchanged.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out memberInfo, AppHtml5InterfaceData, DbComm);
                    if (AppInterfaceData.apiStatus > 0) return;
                    vipId = memberInfo.vipId;
                    vipType = memberInfo.vipType;
                    preCardCode = memberInfo.cardCode;
                    // A member without a mobile number cannot buy; the phone check happens before
                    // any rule or price query.
                    if (String.IsNullOrEmpty(memberInfo.mobile))
                    {
                        Mess = "请您完善手机号";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Mess;
                        return;
                    }

                    // Database server time is used for the record date and the limit check, so
                    // they do not depend on the web server clock.
                    DateTime dbTime = DbUtils.GetDbServerTime(DbComm);
                    int billId = 0;
                    WeChatGitCardRule rule = new WeChatGitCardRule();
                    WeChatGitCardRuleItem ruleItem = new WeChatGitCardRuleItem();
                    double myGiveMoneyRule=0,myGiveMoneyCondition=0;
                    #region  查询规则是否获赠，以及是否符合条件

                    DbComm.Parameters.Clear();
                    commandText.Length = 0;
                    // Reads the rule line for the requested face id inside the requested rule
                    // bill; only the first matching row is used.
                    commandText.Append(" select a.jlbh,a.mzid,a.limit,a.limitcontent,a.limit_hy,a.limitcontent_hy,a.xzmz,a.xzje from CARD_GMGZDYDITEM a,CARD_GMGZDYD b where a.jlbh=b.jlbh ");
                    commandText.Append(" and a.mzid=").Append(condition.faceId);
                    commandText.Append(" and b.jlbh=").Append(condition.billId);
                    DbComm.CommandText = commandText.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbComm.CommandText + "\r\n");
                    Reader = DbComm.ExecuteReader();
                    if (Reader.Read())
                    {
                        rule.billId = condition.billId;
                        rule.faceId = condition.faceId;
                        rule.limitNumber = DbUtils.GetInt(Reader, 2);
                        rule.limitContent = DbUtils.GetString(Reader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                        rule.limitNumberVip = DbUtils.GetInt(Reader, 4);
                        rule.limitContentVip = DbUtils.GetString(Reader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                        // Columns 6 and 7 only act as a gate below: both must be positive. When no
                        // row matches they stay 0, which rejects the request.
                        myGiveMoneyRule =DbUtils.GetDouble(Reader, 6);
                        myGiveMoneyCondition =DbUtils.GetDouble(Reader, 7);
                    }
                    Reader.Close();
                    if (myGiveMoneyRule <= 0 || myGiveMoneyCondition <= 0)
                    {
                        Mess = "规则有误！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Mess;
                        return;
                    }

                    // The per-member limit is compared with the quantity of this single request;
                    // limits across earlier purchases are checked later by checkBuyCiftCardLimit.
                    if (condition.quantity > rule.limitNumberVip)
                    {
                        Mess = "购买数量超过限制！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Mess;
                        return;
                    }
                    #endregion

                    #region  查询金额是否合规
                    DbComm.Parameters.Clear();
                    commandText.Length = 0;
                    // Looks up the price row by rule bill, face id, card type and the face amount
                    // the client sent, so a tampered amount finds no row.
                    commandText.Append(" select MZJE,YHFS,SFJE,LBID,HYKTYPE");
                    commandText.Append(" from CARD_GMGZDYDITEM  ");
                    commandText.Append(" where JLBH=").Append(condition.billId);
                    commandText.Append(" and MZID=").Append(condition.faceId);
                    commandText.Append(" and HYKTYPE=").Append(condition.cardType);
                    commandText.Append(" and MZJE=").Append(condition.faceAmount);//这里传入的是前端传来的金额

                    DbComm.CommandText = commandText.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbComm.CommandText + "\r\n");
                    Reader = DbComm.ExecuteReader();
                    if (Reader.Read())
                    {
                        double faceoMoney = DbUtils.GetDouble(Reader, 0);
                        // The amount is checked a second time in code before ruleItem is filled;
                        // without a match ruleItem keeps the values of its new instance.
                        if (faceoMoney == condition.faceAmount)
                        {
                            ruleItem.money = DbUtils.GetDouble(Reader, 0);
                            ruleItem.preferential = DbUtils.GetInt(Reader,1);
                            ruleItem.payAmount = DbUtils.GetDouble(Reader, 2);
                            ruleItem.giftId = DbUtils.GetInt(Reader, 3);
                            ruleItem.cardType = DbUtils.GetInt(Reader, 4);
                        }

                    }
                    Reader.Close();
                    #endregion
                    // The card total must equal price times quantity. For example, a price of 100
                    // with quantity 3 requires cardTotalMoney 300. This check is skipped when
                    // money is not positive, and that case is rejected further down.
                    if (ruleItem.money > 0 && !EVVONEX.Pub.MathUtils.DoubleAEuqalToDoubleB(ruleItem.money * condition.quantity, condition.cardTotalMoney))
                    {
                        Mess = "商品金额有误！页面计算错误！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Mess;
                        return;
                    }
                    #region 查询满送
                    double myGiveMultiple = 0;  
                    commandText.Length = 0;
                    // Finds the bonus ratio from the band whose range holds the card total, with
                    // the lower bound inclusive and the upper bound exclusive. A total of 300
                    // falls in a band of 200 to 500 but not in one of 100 to 300.
                    commandText.Append(" select YHBL from CARD_GMGZDYDITEM_DEFINE");
                    commandText.Append(" where  JLBH=").Append(condition.billId);
                    commandText.Append(" and  MZID=").Append(condition.faceId);
                    commandText.Append(" and MZJE_BEGIN<=").Append(condition.cardTotalMoney);
                    commandText.Append(" and MZJE_END>").Append(condition.cardTotalMoney);
                    DbComm.CommandText = commandText.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbComm.CommandText + "\r\n");
                    Reader = DbComm.ExecuteReader();
                    if (Reader.Read())
                    {          
                        myGiveMultiple = DbUtils.GetDouble(Reader,0);
                    }
                    Reader.Close();
                    double myGiveMoneyFull = 0;
                    // With no matching band the ratio stays 0, no gift amount is granted, and the
                    // client's giveMoney is not checked.
                    if (myGiveMultiple > 0)
                    {
                        // Example: a total of 300 with a ratio of 0.05 gives 15.00, which must
                        // match condition.giveMoney.
                        myGiveMoneyFull = Math.Round(condition.cardTotalMoney *myGiveMultiple, 2);

                        //使用double计算会有误差故采取 保留两位小数点比较
                        if (!EVVONEX.Pub.MathUtils.DoubleAEuqalToDoubleB(myGiveMoneyFull,condition.giveMoney))
                        {
                            Mess = "赠送金额计算有误！";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = Mess;
                            return;
                        }
                    }
                    #endregion

                    // Catches the case where no price row matched, which the total check above
                    // lets through.
                    if (ruleItem.money <= 0)
                    {
                        Mess = "支付初始化失败";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Mess;
                        return;
                    }

                    // condition.payAmount is in cents. A unit payment of 95.5 with quantity 3
                    // gives Math.Round(95.5 * 100 * 3) = 28650, so the client must send exactly
                    // 28650.
                    if (Math.Round(ruleItem.payAmount * 100 * condition.quantity) != condition.payAmount)
                    {
                        Mess = "支付金额有误！页面计算错误！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Mess;
                        return;
                    }

                    DbTransaction transaction;
                    // The new purchase id is drawn before the limit check and the WeChat call; it
                    // is written only by the insert at the end.
                    billId = SeqGenerator.GetSeq("CRMDB", "CARD_GMJL", 1);
                    bool testResult = false;  //是否续微信订单
                    // A false result rejects the purchase; if the check gave no reason, a default
                    // limit message is used.
                    testResult = checkBuyCiftCardLimit(out Mess, DbComm, condition.quantity, dbTime, rule, unionid);
                    if (!testResult)
                    {
                        if (string.IsNullOrEmpty(Mess))
                        {
                            Mess = "礼品卡已超过活动限购数量";
                        }
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Mess;
                        return;
                    }


                    #region 统一下单
                    //支付信息
                    BravaLia.Crm.WeChatPay.JsApiPay jsApiPay = new WeChatPay.JsApiPay();
                    jsApiPay.openid = openid;
                    // total_fee is passed in cents, the same unit checked above.
                    jsApiPay.total_fee = condition.payAmount; //总金额
                    jsApiPay.payBody = ruleItem.money.ToString() + "元礼品卡" + condition.quantity.ToString() + "张";

                    string TimeStart = string.Empty;
                    // TimeEnd is an out argument of GetUnifiedOrderResult, so this 30-minute value
                    // is always replaced by what that call assigns, as are TimeStart and code.
                    string TimeEnd = dbTime.AddMinutes(30).ToString("yyyyMMddHHmmss");
                    string code = string.Empty;

                    int NotifyType = publicid;
                    jsApiPay.unifiedOrderResult = jsApiPay.GetUnifiedOrderResult(out code, out TimeStart, out TimeEnd, WXZFConfig, vipId, NotifyType);
                    // Both the communication code and the business result code must be SUCCESS;
                    // either failure puts WeChat's own message into Mess.
                    if (jsApiPay.unifiedOrderResult.GetValue("return_code").ToString() != "SUCCESS")
                    {
                        //仅限在SUCCESS状态下才继续，其它逻辑不允许：当返回码或交易状态不为成功时，直接返回错误信息。
                        Mess = jsApiPay.unifiedOrderResult.GetValue("return_msg").ToString();

                    }
                    else if (jsApiPay.unifiedOrderResult.GetValue("result_code").ToString() != "SUCCESS")
                    {
                        Mess = jsApiPay.unifiedOrderResult.GetValue("err_code_des").ToString();
                    }

                    // Mess has to be empty here to continue, so any message left by
                    // checkBuyCiftCardLimit would also stop the order.
                    if (!string.IsNullOrEmpty(Mess))
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Mess;
                        return;
                    }
                    // Even after two SUCCESS codes, an empty prepay id is still treated as a
                    // failed order.
                    Datas.prepayId = jsApiPay.unifiedOrderResult.GetValue("prepay_id").ToString();

                    if (String.IsNullOrEmpty(Datas.prepayId))
                    {
                        Mess = "微信支付下单失败！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Mess;
                        return;
                    }
                    // The signed JS API parameter string comes back as JSON and is parsed into
                    // Datas.jsApi for the client.
                    string payJsApi = jsApiPay.GetJsApiParameters(WXZFConfig);
                    
                    // Converts cents back to yuan for display and storage; 28650 becomes 286.5.
                    double totalPay = Math.Round(condition.payAmount / 100d, 2);
                    Datas.code = code;
                    Datas.buyNote ="您花费"+totalPay.ToString()+ "元购买" + ruleItem.money.ToString() + "元礼品卡，点击确认进行支付。";
                    Datas.jsApi = JsonConvert.DeserializeObject<WeChatBuyCouponPayProc.PayJsApiParameters>(payJsApi);
                    #endregion

                    #region 数据保存
                    // Holds the payment record that ProSetPayInformation saves; it links the order
                    // code, prepay id and member to the rule bill.
                    ConformPay rec = new ConformPay();
                    rec.billId = condition.billId;
                    rec.billType = 3;
                    rec.code = code;
                    rec.openId = openid;
                    rec.unionId = unionid;
                    rec.publicId = publicid;
                    rec.serverTime = dbTime;
                    rec.timeEnd = TimeEnd;
                    rec.timeStart = TimeStart;
                    rec.totalMoney = condition.payAmount;
                    rec.rePay = 1;
                    rec.prepayId = Datas.prepayId;
                    rec.vipId = vipId;
                    rec.vipType = vipType;
                    rec.cardCode = preCardCode;
                    if (Mess.Length  > 0) return;
                   
                    // The payment record and the purchase row are written in one transaction, so
                    // either both are committed or both are rolled back.
                    transaction = DbConn.BeginTransaction();
                    try
                    {
                        // The shared command must be enlisted in the transaction before it runs
                        // any statement on this connection.
                        DbComm.Transaction = transaction;
                        #region  微信支付逻辑 数据保存
                        PromProc.ProSetPayInformation(out AppInterfaceData, rec, DbComm);
                        // A failure here only sets Mess; the purchase insert is then skipped and
                        // the transaction rolled back below.
                        if (AppInterfaceData.apiStatus > 0) Mess = AppInterfaceData.info;
                        #endregion

                        if (Mess.Length == 0)
                        {
                            #region  礼品卡逻辑 数据保存
                            // Parameters left from earlier steps are cleared first, so the command
                            // holds only the named parameters added below.
                            DbComm.Parameters.Clear();
                            commandText.Length = 0;
                            commandText.Append("insert into CARD_GMJL(JLBH,CODE,UNIONID,OPENID,PUBLICID,GMZJE,SFZJE,DJSJ,STATUS,GZBH,MZJE,GMSL,KMID,LBID,MZID,HYKTYPE,ZSJE,NAME,SJHM,SFZBH,RZMDID,ZTID)");
                            commandText.Append("values(");
                            // Numeric values go straight into the SQL text, while strings and the
                            // date use named placeholders from SpellSqlParameter that are filled
                            // after the text is built.
                            commandText.Append("").Append(billId);
                            DbUtils.SpellSqlParameter(DbConn, commandText, ",", "CODE", "");
                            DbUtils.SpellSqlParameter(DbConn, commandText, ",", "UNIONID", "");
                            DbUtils.SpellSqlParameter(DbConn, commandText, ",", "OPENID", "");
                            commandText.Append(",").Append(publicid);
                            commandText.Append(",").Append(condition.cardTotalMoney); //商品总金额
                            commandText.Append(",").Append(totalPay);        //实际支付金额
                            DbUtils.SpellSqlParameter(DbConn, commandText, ",", "DJSJ", "");
                            // Status is written as 0 and the rule bill id goes into GZBH.
                            commandText.Append(",0,").Append(condition.billId);
                            commandText.Append(",").Append(ruleItem.money);
                            commandText.Append(",").Append(condition.quantity);
                            commandText.Append(",").Append(condition.cardImgId);
                            commandText.Append(",").Append(ruleItem.giftId);
                            commandText.Append(",").Append(condition.faceId);
                            commandText.Append(",").Append(ruleItem.cardType);
                            // The stored gift amount is the server-computed value, not the one the
                            // client sent; it is 0 when no band matched.
                            commandText.Append(",").Append(myGiveMoneyFull);
                            DbUtils.SpellSqlParameter(DbConn, commandText, ",", "NAME", "");
                            DbUtils.SpellSqlParameter(DbConn, commandText, ",", "SJHM", "");
                            DbUtils.SpellSqlParameter(DbConn, commandText, ",", "SFZBH", "");
                            // The public account id goes into RZMDID as well as PUBLICID.
                            commandText.Append(",").Append(NotifyType);
                            commandText.Append(",").Append(condition.kindId);
                            commandText.Append(")");

                            DbComm.CommandText = commandText.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + DbComm.CommandText + "\r\n");

                            // Parameters are added in the same order as their placeholders in the
                            // SQL text. Strings are capped at 100 or 40 characters as their size
                            // argument gives.
                            DbUtils.AddStrInputParameterAndValue(DbComm, 100, "CODE", code);
                            DbUtils.AddStrInputParameterAndValue(DbComm, 100, "UNIONID", unionid);
                            DbUtils.AddStrInputParameterAndValue(DbComm, 100, "OPENID", openid);
                            DbUtils.AddDatetimeInputParameterAndValue(DbComm, "DJSJ", dbTime);
                            DbUtils.AddStrInputParameterAndValue(DbComm, 40, "NAME", condition.myName);
                            DbUtils.AddStrInputParameterAndValue(DbComm, 40, "SJHM", condition.myPhone);
                            DbUtils.AddStrInputParameterAndValue(DbComm, 40, "SFZBH", condition.myId);
                            DbComm.ExecuteNonQuery();
                            #endregion
                        }

                        // If the payment record failed, the rollback undoes everything. Control
                        // then falls through to the end, where Mess turns the response into a
                        // failure.
                        if (Mess.Length > 0) transaction.Rollback();
                        else
                        {
                            transaction.Commit();
                        }
                    }
                    catch (Exception Err)
                    {
                        // Any exception during the saves rolls back both writes before the error
                        // is logged and the method returns.
                        transaction.Rollback();
                        Mess = "微信服务处理出错";
                        if (Err is EVVONEX.Pub.MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = Mess;
                            ErrInfo = Mess + " " + Err.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = Mess;
                            ErrInfo = Mess + " " + Err.Message + " " + DbComm.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatSubmitGiftCard:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + ErrInfo + "\r\n");
                        return;
                    }
                    #endregion
                }
                catch (Exception Err)
                {
                    // Exceptions from the lookups, the WeChat call or the parsing end up here;
                    // nothing has been committed in that stage.
                    Mess = "微信服务处理出错";
                    if (Err is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Mess;
                        ErrInfo = Mess + " " + Err.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Mess;
                        ErrInfo = Mess + " " + Err.Message + " " + DbComm.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitGiftCard:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + ErrInfo + "\r\n");
                    return;
                }
            }
            finally
            {
                // Runs on every return inside the try, including the early rejections, so the
                // connection is not left open.
                DbConn.Close();
            }

            // Reached only when the main block finishes without returning. Datas is attached even
            // if the transaction was rolled back, and a non-empty Mess then overrides the status
            // to 1.
            AppInterfaceData.apiStatus = 0;
            AppInterfaceData.data = Datas;
            if (Mess.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = Mess;
            }
        }


    }

}
