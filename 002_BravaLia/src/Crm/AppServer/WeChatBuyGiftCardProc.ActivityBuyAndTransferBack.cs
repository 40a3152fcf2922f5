/*
 * Handles several WeChat gift-card requests against the CRMDB database: placing, refunding or
 * clearing an activity card purchase, returning unclaimed transferred cards in a batch run,
 * answering a payment-failure notice, and preparing a card transfer into a member account. The
 * methods that use the database each get their own connection from DbConnManager. They reuse one
 * DbCommand for every statement, clearing its Parameters and a shared StringBuilder before each,
 * and close the connection in a finally block. Request handlers answer through an out
 * CrmAppInterface: apiStatus 0 with data on success, or apiStatus 1 with info on failure. The
 * purchase and auto-return flows wrap their table changes in a DbTransaction, while calls to
 * outside card services sit between database steps and are not covered by it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BravaLia.Pub;
using System.Data.Common;
using System.Web;
using System.Web.Configuration;
using BravaLia.Crm.TelvoTix;

namespace BravaLia.Crm.AppServer
{
    public partial class WeChatBuyGiftCardProc
    {

          #region 微信用户购买储值卡
        /// <summary>
        /// 微信用户购买储值卡
        /// </summary>
        public static void WeChatSubmitBuyActivityGiftCard(out CrmAppInterface AppInterfaceData, WeChatPayGiftCardCondition conditon, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Entry point for an activity card order, and conditon.rePay picks the mode. With 0 it
            // checks the rule and price, then inserts the purchase plus a CARD_GMJL_CL row. With 1
            // it sets the purchase found by conditon.code to STATUS 3 and gives back its limit
            // counts. With 2 it only deletes that code's CARD_GMJL_CL row. Any other rePay value
            // runs no statement but still commits and answers apiStatus 0 with empty data.
            // sRetErrMsg doubles as the failure flag: a non-empty value after the branch causes a
            // rollback and, after the finally, an apiStatus 1 answer.
            string sRetErrMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            // timestamp is set before anything can fail, so error answers carry it too.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string LogFileName = string.Empty;

            string ReturnMessage = string.Empty;


            // One connection and one command serve every statement in this method; the single
            // reader variable is reused across queries and must be closed before the command runs
            // again.
            DbConnection crmCon = DbConnManager.GetDbConnection("CRMDB");
            DbCommand crmCom = crmCon.CreateCommand();
            DbDataReader crmReader = null;
            StringBuilder sb = new StringBuilder();
            try
            {
                // A failure to open is answered and logged here and returns at once; the finally
                // still closes the connection.
                try
                {
                    crmCon.Open();
                }
                catch (Exception Err)
                {
                    sRetErrMsg = "微信服务处理出错";
                    // MyDbException messages are logged alone, while other exceptions also log the
                    // command text, which at this point is still empty because no SQL has been
                    // set.
                    if (Err is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sRetErrMsg;
                        LogFileName = sRetErrMsg + " " + Err.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sRetErrMsg;
                        LogFileName = sRetErrMsg + " " + Err.Message + " " + crmCom.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitActivityGiftCard:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + LogFileName + "\r\n");
                    return;
                }
                try
                {
                    string unionId = AppHtml5InterfaceData.unionid;
                    int publicId = AppHtml5InterfaceData.publicid;
                    string openId = AppHtml5InterfaceData.openid;
                    // Server time, read once, is the reference for the rule's date window and for
                    // every DJSJ written below, so all rows from one request share the same stamp.
                    DateTime djsj = BravaLia.Pub.DbUtils.GetDbServerTime(crmCom);
                    // CL_Seq stays 0 unless rePay is 0; it then becomes the JLBH of both the
                    // CARD_GMJL row and its CARD_GMJL_CL row, which links the two.
                    int CL_Seq = 0;
                    WeChatActivityGitCardRule weChatActivityGitCardRule = new WeChatActivityGitCardRule();


                    // Rule lookup and validation run only for new orders and before the
                    // transaction opens, so a rejected order never holds a transaction.
                    if (conditon.rePay == 0)
                    {
                        sb.Length = 0;
                        // Loads the active rule (STATUS 2) for this public account and billId
                        // whose KSRQ to JSRQ window covers djsj, joined with CARD_KMDEF for the
                        // card image and KMID.
                        sb.Append(" select a.JLBH,c.IMG,c.KMID,a.GZMC,a.MZJE,a.YHFS,a.SFJE,a.LBID,a.HDNR,a.LIMIT,a.LIMITCONTENT,a.LIMIT_HY,a.LIMITCONTENT_HY,a.HYKTYPE from CARD_HDGMGZDYD a,CARD_KMDEF c");
                        sb.Append(" where a.STATUS=2  and a.KMID=c.KMID ");
                        sb.Append(" and a.PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                        sb.Append(" and a.KSRQ<= ");
                        // Both date bounds use a placeholder named RQ, and the single RQ parameter
                        // bound to djsj below serves them.
                        DbUtils.SpellSqlParameter(crmCon, sb, "", "RQ", "");
                        sb.Append(" and a.JSRQ>= ");
                        DbUtils.SpellSqlParameter(crmCon, sb, "", "RQ", "");
                        sb.Append(" and a.JLBH= ").Append(conditon.billId);
                        crmCom.CommandText = sb.ToString();
                        // Each SQL is logged before its parameters are bound, so the log shows
                        // placeholders rather than values.
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + crmCom.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(crmCom, "RQ", djsj);
                        crmReader = crmCom.ExecuteReader();
                        // If no rule matches, the rule object keeps its defaults, so money stays 0
                        // and the check below rejects the order, unless checkLimit has already
                        // rejected it.
                        if (crmReader.Read())
                        {
                            weChatActivityGitCardRule.billId = DbUtils.GetInt(crmReader, 0);
                            // The reader indexes 0 to 13 follow the select list above, so adding
                            // or reordering columns there means renumbering these reads.
                            weChatActivityGitCardRule.cardImgUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(crmReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                            weChatActivityGitCardRule.cardImgId = DbUtils.GetInt(crmReader, 2);
                            weChatActivityGitCardRule.ruleTitle = DbUtils.GetString(crmReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            weChatActivityGitCardRule.money = DbUtils.GetDouble(crmReader, 4);
                            weChatActivityGitCardRule.preferential = DbUtils.GetInt(crmReader, 5);
                            weChatActivityGitCardRule.payAmount = DbUtils.GetDouble(crmReader, 6);
                            weChatActivityGitCardRule.giftId = DbUtils.GetInt(crmReader, 7);
                            weChatActivityGitCardRule.content = DbUtils.GetString(crmReader, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 3000); ;
                            weChatActivityGitCardRule.limit = DbUtils.GetInt(crmReader, 9);
                            weChatActivityGitCardRule.limitNote = DbUtils.GetString(crmReader, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            weChatActivityGitCardRule.onetLimit = DbUtils.GetInt(crmReader, 11);
                            weChatActivityGitCardRule.oneLimitNote = DbUtils.GetString(crmReader, 12, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            weChatActivityGitCardRule.cardType = DbUtils.GetInt(crmReader, 13);
                        }

                        // The reader must be closed and RQ cleared before checkLimit reuses
                        // crmCom.
                        crmReader.Close();
                        crmCom.Parameters.Clear();
                        // checkLimit writes its own message into sRetErrMsg; a false result
                        // returns that message with apiStatus 1.
                        bool canBuy = checkLimit(out sRetErrMsg, crmCom, unionId, weChatActivityGitCardRule);
                        if (!canBuy)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = sRetErrMsg;

                            return;
                        }

                        if (weChatActivityGitCardRule.money <= 0)
                        {
                            sRetErrMsg = "支付初始化失败";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = sRetErrMsg;

                            return;
                        }
                        //验证支付金额是否一致
                        var faceAmount = weChatActivityGitCardRule.payAmount * 100;
                        // payAmount is scaled by 100 so it can be compared with
                        // conditon.totalMoney in hundredths. Example: payAmount 49.5 gives 4950,
                        // and with quantity 2 Math.Round gives 9900, so the order passes only if
                        // totalMoney is exactly 9900; 9899 or 9901 fails with the page-calculation
                        // error.
                        if (!(Math.Round(faceAmount * conditon.quantity) == conditon.totalMoney))
                        {
                            sRetErrMsg = "支付金额有误！页面计算错误！";

                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = sRetErrMsg;

                            return;
                        }

                        // The purchase id is drawn only after every check has passed.
                        CL_Seq = SeqGenerator.GetSeq("CRMDB", "CARD_GMJL", 1);
                    }
                    // Everything from here to Commit or Rollback shares crmTran, and the command
                    // must be bound to it before any statement runs.
                    DbTransaction crmTran = crmCon.BeginTransaction();
                    try
                    {
                        crmCom.Transaction = crmTran;

                        if (conditon.rePay == 1)
                        {
                            //退款单的活动规则（限制数量）
                            crmCom.Parameters.Clear();
                            sb.Length = 0;
                            // For a refund, the rule is found through the purchase row's GZBH
                            // matched by conditon.code, and only its id and the two limit fields
                            // are read.
                            sb.Append(" select a.JLBH,a.LIMIT,a.LIMIT_HY from CARD_HDGMGZDYD a,CARD_GMJL b");
                            sb.Append(" where a.JLBH=b.GZBH and b.CODE=");
                            DbUtils.SpellSqlParameter(crmCon, sb, "", "CODE", "");
                            crmCom.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + crmCom.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(crmCom, 200, "CODE", conditon.code, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            crmReader = crmCom.ExecuteReader();
                            if (crmReader.Read())
                            {
                                weChatActivityGitCardRule.billId = DbUtils.GetInt(crmReader, 0);
                                weChatActivityGitCardRule.limit = DbUtils.GetInt(crmReader, 1);
                                weChatActivityGitCardRule.onetLimit = DbUtils.GetInt(crmReader, 2);
                            }
                            crmReader.Close();
                            crmCom.Parameters.Clear();

                            // A positive LIMIT means the rule has an overall cap, whose used count
                            // YFFSL in CARD_LIMIT is decremented. The YFFSL >= 1 guard keeps it
                            // from going below 0, and zero rows affected sets the message that
                            // forces a rollback.
                            if (weChatActivityGitCardRule.limit > 0)
                            {
                                sb.Length = 0;
                                sb.Append("update CARD_LIMIT set YFFSL = YFFSL - 1 where JLBH = ").Append(weChatActivityGitCardRule.billId);
                                sb.Append(" and YFFSL >= 1");
                                crmCom.CommandText = sb.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + crmCom.CommandText + "\r\n");

                                if (crmCom.ExecuteNonQuery() == 0)
                                {
                                    sRetErrMsg = "限制数量不足无法，退款有错";

                                }
                            }

                            // Same step for the per-member cap in CARD_LIMIT_HY, keyed by this
                            // request's unionid as well as the rule id.
                            if (weChatActivityGitCardRule.onetLimit > 0)
                            {
                                crmCom.Parameters.Clear();
                                sb.Length = 0;
                                sb.Append("update CARD_LIMIT_HY set YFFSL = YFFSL - 1 where JLBH = ").Append(weChatActivityGitCardRule.billId);
                                sb.Append(" and UNIONID = ");
                                DbUtils.SpellSqlParameter(crmCon, sb, "", "UNIONID", "");
                                sb.Append(" and YFFSL  >=1");
                                crmCom.CommandText = sb.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + crmCom.CommandText + "\r\n");
                                DbUtils.AddStrInputParameterAndValue(crmCom, 200, "UNIONID", unionId, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);

                                if (crmCom.ExecuteNonQuery() == 0)
                                {
                                    sRetErrMsg = "限制数量不足无法，退款有错";
                                }
                            }

                            // The purchase row gets STATUS 3, the refund text and the server time,
                            // and then its CARD_GMJL_CL row is removed. These run even when a
                            // limit decrement has already set sRetErrMsg, but the rollback at the
                            // end undoes them.
                            crmCom.Parameters.Clear();
                            sb.Length = 0;
                            sb.Append(" update CARD_GMJL set");
                            sb.Append(" STATUS=3,REFOUND=");
                            DbUtils.SpellSqlParameter(crmCon, sb, "", "REFOUND", "");
                            sb.Append(" ,DJSJ=");
                            DbUtils.SpellSqlParameter(crmCon, sb, "", "DJSJ", "");
                            sb.Append(" where CODE=");
                            DbUtils.SpellSqlParameter(crmCon, sb, "", "CODE", "");
                            crmCom.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + crmCom.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(crmCom, 200, "REFOUND", conditon.reFound, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            DbUtils.AddDatetimeInputParameterAndValue(crmCom, "DJSJ", djsj);
                            DbUtils.AddStrInputParameterAndValue(crmCom, 200, "CODE", conditon.code, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            crmCom.ExecuteNonQuery();

                            crmCom.Parameters.Clear();
                            sb.Length = 0;
                            sb.Append("delete from CARD_GMJL_CL where CODE=");
                            DbUtils.SpellSqlParameter(crmCon, sb, "", "CODE", "");
                            crmCom.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + crmCom.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(crmCom, 200, "CODE", conditon.code, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            crmCom.ExecuteNonQuery();

                        }
                        else if (conditon.rePay == 2)
                        {
                            // rePay 2 only removes the CARD_GMJL_CL row for conditon.code and
                            // leaves CARD_GMJL as it is.
                            crmCom.Parameters.Clear();

                            sb.Length = 0;
                            sb.Append("delete from CARD_GMJL_CL where CODE=");
                            DbUtils.SpellSqlParameter(crmCon, sb, "", "CODE", "");
                            crmCom.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + crmCom.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(crmCom, 200, "CODE", conditon.code, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            crmCom.ExecuteNonQuery();
                        }
                        else if (conditon.rePay == 0)
                        {

                            // conformLimit runs inside the transaction. Whatever it leaves in
                            // sRetErrMsg decides commit or rollback below, and a false result
                            // skips both inserts.
                            bool canCreate = conformLimit(out sRetErrMsg, crmCom, unionId, weChatActivityGitCardRule);
                            if (canCreate)
                            {

                                crmCom.Parameters.Clear();
                                sb.Length = 0;
                                // Inserts the purchase row with STATUS 0 and DJLX 1, amounts from
                                // the request, LBID and HYKTYPE from the rule, and KMID taken from
                                // conditon.cardImgId.
                                sb.Append("insert into CARD_GMJL(JLBH,CODE,UNIONID,OPENID,PUBLICID,GMZJE,SFZJE,DJSJ,TIME_START,TIME_END,STATUS,GZBH,MZJE,GMSL,KMID,LBID,DJLX,HYKTYPE)");
                                sb.Append("values(");
                                sb.Append("").Append(CL_Seq);
                                DbUtils.SpellSqlParameter(crmCon, sb, ",", "CODE", "");
                                DbUtils.SpellSqlParameter(crmCon, sb, ",", "UNIONID", "");
                                DbUtils.SpellSqlParameter(crmCon, sb, ",", "OPENID", "");
                                sb.Append(",").Append(publicId);
                                // Amounts are stored in whole units here. Example: totalMoney
                                // 9900, faceAmount 5000 and quantity 2 give SFZJE 99, GMZJE 100
                                // (5000 / 100 * 2) and MZJE 50 per card. totalMoney is divided as
                                // a float, while the face values use double.
                                var totalMoney = (float)conditon.totalMoney / 100;

                                var faceAmount = conditon.faceAmount / 100d * conditon.quantity;
                                var saleFaceAmount = conditon.faceAmount / 100d;
                                sb.Append(",").Append(faceAmount);
                                sb.Append(",").Append(totalMoney);
                                DbUtils.SpellSqlParameter(crmCon, sb, ",", "DJSJ", "");
                                DbUtils.SpellSqlParameter(crmCon, sb, ",", "TIME_START", "");
                                DbUtils.SpellSqlParameter(crmCon, sb, ",", "TIME_END", "");
                                sb.Append(",0,").Append(conditon.billId);
                                sb.Append(",").Append(saleFaceAmount);
                                sb.Append(",").Append(conditon.quantity);
                                sb.Append(",").Append(conditon.cardImgId);
                                sb.Append(",").Append(weChatActivityGitCardRule.giftId);
                                sb.Append(",1");
                                sb.Append(",").Append(weChatActivityGitCardRule.cardType);
                                sb.Append(")");
                                crmCom.CommandText = sb.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + crmCom.CommandText + "\r\n");
                                DbUtils.AddStrInputParameterAndValue(crmCom, 200, "CODE", conditon.code, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                DbUtils.AddStrInputParameterAndValue(crmCom, 200, "UNIONID", unionId, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                DbUtils.AddStrInputParameterAndValue(crmCom, 200, "OPENID", openId, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                DbUtils.AddDatetimeInputParameterAndValue(crmCom, "DJSJ", djsj);
                                DbUtils.AddStrInputParameterAndValue(crmCom, 200, "TIME_START", conditon.timeStart, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                DbUtils.AddStrInputParameterAndValue(crmCom, 200, "TIME_END", conditon.timeEnd, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                crmCom.ExecuteNonQuery();

                                // The CARD_GMJL_CL row keeps SFZJE as the raw totalMoney cast to
                                // int, so it stays in hundredths (9900 in the example above),
                                // unlike CARD_GMJL.
                                int gmje = (int)conditon.totalMoney;

                                crmCom.Parameters.Clear();
                                sb.Length = 0;
                                sb.Append("insert into CARD_GMJL_CL(JLBH,CODE,OPENID,UNIONID,PUBLICID,SFZJE,DJSJ)");
                                sb.Append("values(");
                                sb.Append("").Append(CL_Seq);
                                DbUtils.SpellSqlParameter(crmCon, sb, ",", "CODE", "");
                                DbUtils.SpellSqlParameter(crmCon, sb, ",", "OPENID", "");
                                DbUtils.SpellSqlParameter(crmCon, sb, ",", "UNIONID", "");
                                sb.Append(",").Append(publicId);
                                sb.Append(",").Append(gmje);
                                DbUtils.SpellSqlParameter(crmCon, sb, ",", "DJSJ", "");
                                sb.Append(")");
                                crmCom.CommandText = sb.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + crmCom.CommandText + "\r\n");
                                DbUtils.AddStrInputParameterAndValue(crmCom, 200, "CODE", conditon.code, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                DbUtils.AddStrInputParameterAndValue(crmCom, 200, "OPENID", openId, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                DbUtils.AddStrInputParameterAndValue(crmCom, 200, "UNIONID", unionId, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                DbUtils.AddDatetimeInputParameterAndValue(crmCom, "DJSJ", djsj);
                                crmCom.ExecuteNonQuery();
                            }
                        }
                        // This is the single commit-or-rollback decision: any message set by the
                        // limit steps or by conformLimit rolls back everything done in this
                        // transaction.
                        if (sRetErrMsg.Length > 0)
                            crmTran.Rollback();
                        else
                        {
                            crmTran.Commit();
                            // The success text depends only on the branch taken; apiStatus 0 is
                            // set for every committed mode.
                            if (conditon.rePay == 0)
                            {
                                ReturnMessage = "下单成功";

                            }
                            else if (conditon.rePay == 1)
                            {
                                ReturnMessage = "退款成功";
                            }
                            else if (conditon.rePay == 2)
                            {
                                ReturnMessage = "删表成功";
                            }

                            AppInterfaceData.apiStatus = 0;

                            AppInterfaceData.data = ReturnMessage;
                        }
                    }
                    catch (Exception Err)
                    {
                        // Any exception inside the transaction rolls it back and returns a generic
                        // message; for errors other than MyDbException the log also holds the
                        // failing SQL.
                        crmTran.Rollback();
                        sRetErrMsg = "微信服务处理出错";
                        if (Err is EVVONEX.Pub.MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = sRetErrMsg;
                            LogFileName = sRetErrMsg + " " + Err.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = sRetErrMsg;
                            LogFileName = sRetErrMsg + " " + Err.Message + " " + crmCom.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatSubmitActivityGiftCard:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + LogFileName + "\r\n");
                        return;
                    }
                }
                catch (Exception Err)
                {
                    // Catches failures outside the transaction, such as the rule query, checkLimit
                    // or sequence generation, and gives the same answer and log format.
                    sRetErrMsg = "微信服务处理出错";
                    if (Err is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sRetErrMsg;
                        LogFileName = sRetErrMsg + " " + Err.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sRetErrMsg;
                        LogFileName = sRetErrMsg + " " + Err.Message + " " + crmCom.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitActivityGiftCard:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + LogFileName + "\r\n");
                    return;
                }
            }
            finally
            {
                // Runs on every return path above, including the early returns from validation.
                crmCon.Close();
            }

            // Reached with a message only when the code fell through after a rollback; the
            // exception paths have already returned with their own answer.
            if (sRetErrMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sRetErrMsg;
            }
        }
        #endregion;
        //转赠自动退回
        public static void WeChatTransfertAutoBack()
        {
            // Batch routine without input or output that returns gift cards from transfers not
            // taken up in time. It picks transfer records still listed in CARD_ZZJL_LS whose cards
            // are at STATUS -2 and whose ZSSJ is more than one day old. Each record is then
            // handled in its own transaction: the transfer is closed, every card goes back through
            // TELVOTIXProc.TransferCashCard, the cards are reset and, after commit, the sender
            // gets a text message. Results go only to Log_BllProc and Log_Error.
            string sRetErrMsg = string.Empty;
            // Both start as null so the finally can tell whether a connection was ever obtained.
            DbConnection crmCon = null;
            DbCommand crmCom = null;
            try
            {
                crmCon = DbConnManager.GetDbConnection("CRMDB");

                try
                {
                    crmCon.Open();
                }
                catch (Exception Err)
                {
                    // An open failure is rethrown as MyDbException. It is outside the inner catch,
                    // so it leaves this method to the caller after the finally runs.
                    throw new EVVONEX.Pub.MyDbException(Err.Message, true);
                }
                try
                {

                    string sDbName = BravaLia.Pub.DbUtils.GetDbSystemName(crmCon);
                    crmCom = crmCon.CreateCommand();

                    DbDataReader crmReader = null;
                    StringBuilder sb = new StringBuilder();

                    List<int> liJlbh = new List<int>();
                    sb.Length = 0;
                    // The one-day interval is written the same way for both database kinds; only
                    // the current-time function is switched, using now() on MySQL and sysdate
                    // otherwise.
                    sb.Append(" SELECT D.JLBH FROM  CARD_ZZJLITEM A,CARD_ZZJL_LS D,WX_MZKXX B WHERE A.JLBH=D.JLBH AND  A.CARDID=B.CARDID AND B.STATUS=-2    ");
                    sb.Append("  AND ZSSJ+INTERVAL '1' day <     ");
                    if (BravaLia.Pub.DbUtils.GetDbSystemName(crmCon) == "MYSQL")
                    {
                        sb.Append(" now() ");
                    }
                    else
                    {
                        sb.Append(" sysdate ");
                    }
                    sb.Append("   ORDER  BY  D.JLBH ");

                    crmCom.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + crmCom.CommandText + "\r\n");
                    // All ids are read into liJlbh and the reader is closed first, because the
                    // loop below reuses crmCom for other statements.
                    crmReader = crmCom.ExecuteReader();
                    while (crmReader.Read())
                    {
                        liJlbh.Add(BravaLia.Pub.DbUtils.GetInt(crmReader, 0));
                    }
                    crmReader.Close();

                    bool bFlg = true;
                    int storeId = 0;
                    int transId = 0;
                    // Each record stands alone: a failure rolls back only its own transaction, and
                    // the loop carries on as long as the per-record catch handles the exception.
                    for (int i = 0; i < liJlbh.Count; i++)
                    {
                        // bFlg and sRetErrMsg are reset for each record, so one failure does not
                        // carry over into the next.
                        bFlg = true;
                        sRetErrMsg = string.Empty;
                        // One transId is shared by every card call of this record, and on failure
                        // it is passed with the record to RedoTransferOutGiftCards.
                        transId = SeqGenerator.GetSeq("CRMDB", "CARD_ZZJL_ITEM", 1);
                        // bfDoneCount counts the cards already sent through TransferCashCard.
                        // Those calls are outside crmTran, so this count is the only record of
                        // work that a rollback cannot undo.
                        int bfDoneCount = 0;//已执行P层接口的卡数
                        List<GiftCardInfo> liGiftCard = new List<GiftCardInfo>();
                        Dictionary<int, int> dcMdId = new Dictionary<int, int>();
                        // Server time stamps the reply and cancel times of this record.
                        DateTime djsj = BravaLia.Pub.DbUtils.GetDbServerTime(crmCom);
                        DbTransaction crmTran = crmCon.BeginTransaction();
                        try
                        {
                            crmCom.Transaction = crmTran;
                            crmCom.Parameters.Clear();
                            sb.Length = 0;
                            // The queue row is removed inside the transaction, so a rollback puts
                            // the record back for the next run.
                            sb.Append(" delete from CARD_ZZJL_LS where  JLBH= ").Append(liJlbh[i]);
                            crmCom.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + crmCom.CommandText + "\r\n");
                            crmCom.ExecuteNonQuery();
                            //退回储值状态修正

                            sb.Length = 0;
                            // Every card of the record must still be at STATUS -2; the first card
                            // that is not stops the scan and fails the record with 礼品卡状态异常.
                            sb.Append(" select b.STATUS,b.CARDID,b.CARDNO,B.YE,B.MDID from CARD_ZZJLITEM a,WX_MZKXX b where a.CARDID=b.CARDID and a.JLBH=").Append(liJlbh[i]);
                            crmCom.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + crmCom.CommandText + "\r\n");
                            crmReader = crmCom.ExecuteReader();
                            while (crmReader.Read())
                            {


                                if (BravaLia.Pub.DbUtils.GetInt(crmReader, 0) == -2)
                                {
                                    GiftCardInfo giftCard = new GiftCardInfo();
                                    giftCard.cardId = BravaLia.Pub.DbUtils.GetInt(crmReader, 1);
                                    giftCard.cardNo = BravaLia.Pub.DbUtils.GetString(crmReader, 2);
                                    giftCard.cardMoney = BravaLia.Pub.DbUtils.GetDouble(crmReader, 3);
                                    liGiftCard.Add(giftCard);
                                    // dcMdId maps each card id to its MDID, which becomes the
                                    // store id of that card's transfer. Add throws if a card id
                                    // occurs twice for one record, and that exception ends up in
                                    // this record's catch.
                                    dcMdId.Add(giftCard.cardId, BravaLia.Pub.DbUtils.GetInt(crmReader, 4));
                                }
                                else
                                {
                                    sRetErrMsg = "礼品卡状态异常！";
                                    bFlg = false;
                                    break;
                                }

                            }
                            crmReader.Close();

                            string transPhone = string.Empty;
                            if (bFlg)
                            {
                                crmCom.Parameters.Clear();
                                sb.Length = 0;
                                // Because of the STATUS=0 guard, only an open transfer is set to
                                // STATUS 4, and exactly one row must change; otherwise the record
                                // is rolled back and skipped. No card has gone through
                                // TransferCashCard at that point, so there is nothing to redo.
                                sb.Append(" update CARD_ZZJL set STATUS=4");
                                DbUtils.SpellSqlParameter(crmCon, sb, ",", "HFXX", "=");
                                DbUtils.SpellSqlParameter(crmCon, sb, ",", "HFSJ", "=");
                                DbUtils.SpellSqlParameter(crmCon, sb, ",", "QXSJ", "=");
                                sb.Append(" where STATUS=0 and JLBH= ").Append(liJlbh[i]);
                                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(crmCom, 200, "HFXX", "转赠超时,自动返回账户", CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(crmCom, "HFSJ", djsj);
                                BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(crmCom, "QXSJ", djsj);
                                crmCom.CommandText = sb.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + crmCom.CommandText + "\r\n");

                                if (crmCom.ExecuteNonQuery() != 1)
                                {
                                    sRetErrMsg = "转增自动回退,记录更新异常！";
                                    bFlg = false;
                                    crmTran.Rollback();
                                    continue;
                                }

                                crmCom.Parameters.Clear();
                                sb.Length = 0;
                                // The stored SJHM value is kept in transPhone and passed through
                                // CrmEnCryptUtils.DecSJHM after commit to get the number the
                                // message goes to; it stays empty if no row is found.
                                sb.Append(" select sjhm from card_zzjl where jlbh=").Append(liJlbh[i]);

                                crmCom.CommandText = sb.ToString();

                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + crmCom.CommandText + "\r\n");

                                crmReader = crmCom.ExecuteReader();

                                if (crmReader.Read())
                                {
                                    transPhone = BravaLia.Pub.DbUtils.GetString(crmReader, 0);
                                }

                                crmReader.Close();
                            }

                            if (bFlg)
                            {
                                // Cards are returned one at a time. A failed call keeps the
                                // service message, or 转赠失败 when that message is empty, and stops
                                // the loop, leaving bfDoneCount at the number that succeeded.
                                // Example: with three cards and a failure on the second,
                                // bfDoneCount is 1.
                                for (int j = 0; j < liGiftCard.Count; j++)
                                {
                                    storeId = dcMdId[liGiftCard[j].cardId];
                                    string retTransId = string.Empty;
                                    CRM_VIP_CASHCARDTRANSFER_P tran = new CRM_VIP_CASHCARDTRANSFER_P();
                                    // vipId carries the card id here, balance is the card's YE,
                                    // and Type 3 with procType 13 are the values this return path
                                    // sends.
                                    tran.vipId = liGiftCard[j].cardId;
                                    tran.Type = 3;
                                    tran.procType = 13;
                                    tran.balance = liGiftCard[j].cardMoney;
                                    tran.billId = liJlbh[i];
                                    tran.Note = "微信礼品卡转增-转赠自动回退";
                                    tran.storeId = storeId;
                                    tran.transId = transId;
                                    bFlg = TELVOTIXProc.TransferCashCard(tran, out retTransId, out sRetErrMsg);
                                    if (!bFlg)
                                    {
                                        if (string.IsNullOrEmpty(sRetErrMsg))
                                        {
                                            sRetErrMsg = "转赠失败";
                                        }
                                        break;
                                    }
                                    bfDoneCount = j + 1;

                                    crmCom.Parameters.Clear();
                                    sb.Length = 0;
                                    // A card's status goes back to 0 only after its transfer call
                                    // succeeded, and only if it is still -2.
                                    sb.Append(" update WX_MZKXX set STATUS=0 where STATUS=-2 and CARDID= ").Append(liGiftCard[j].cardId);
                                    crmCom.CommandText = sb.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + crmCom.CommandText + "\r\n");
                                    crmCom.ExecuteNonQuery();
                                }
                            }
                            if (bFlg)
                            {
                                // bfDoneCount is cleared right after commit, so an exception in
                                // the message step does not ask RedoTransferOutGiftCards to redo
                                // transfers that are now committed.
                                crmTran.Commit();
                                bfDoneCount = 0;//已提交，不再回退
                                Log_BllProc.Info("转赠未领取礼品卡自动回退-成功", "WeChatTransfertAutoBack", "JLBH=" + liJlbh[i].ToString());
                                var cnfig = CrmPubUtils.GetWechatBfconfig(crmCom);
                                SendShortCode sc1 = new SendShortCode();
                                // Substring(7, 4) takes the four characters after the first seven,
                                // which for an 11-character mobile number are its last four; a
                                // value shorter than 11 characters makes Substring throw.
                                sc1.Mobile = CrmEnCryptUtils.DecSJHM(transPhone, crmCom);
                                var sUrl = string.Format("手机尾号为" + sc1.Mobile.Substring(7, 4) + "的账户超24小时未领取您赠送的礼品卡，现已退回您账户，请注意查收，客服电话：{0}。", cnfig.customPhone);
                                sc1.message = sUrl;
                                sc1.Content = sUrl;
                                sc1.messageType = 1;
                                ICrmBLL bll = new ICrmBLL();
                                bool bRet = false;
                                // A failed message leaves its error in sRetErrMsg but does not
                                // touch the committed return, and the next record resets that
                                // message.
                                bRet = bll.SendVerifycode(sc1, out sRetErrMsg);
                                if (bRet)
                                {
                                    sRetErrMsg = string.Empty;
                                }
                            }
                            else
                            {
                                // Rollback undoes only the database changes.
                                // RedoTransferOutGiftCards gets the card list, the store map, the
                                // record id, the transId and bfDoneCount for the transfers already
                                // made.
                                crmTran.Rollback();
                                RedoTransferOutGiftCards(liGiftCard, dcMdId, liJlbh[i], transId, bfDoneCount);
                                Log_BllProc.Info("转赠未领取礼品卡自动回退-失败", "WeChatTransfertAutoBack", "JLBH=" + liJlbh[i].ToString(), sRetErrMsg);
                            }
                        }
                        catch (Exception Err)
                        {
                            // Here the redo is called before the rollback, with bfDoneCount as
                            // reached when the exception occurred, or 0 once the record has
                            // committed.
                            RedoTransferOutGiftCards(liGiftCard, dcMdId, liJlbh[i], transId, bfDoneCount);
                            crmTran.Rollback();

                            var sSqlErr = string.Empty;
                            // The SQL text is logged together with the record id only for errors
                            // other than MyDbException.
                            if (!(Err is EVVONEX.Pub.MyDbException))
                            {
                                sSqlErr = crmCom.CommandText;
                            }
                            Log_Error.Error("转赠未领取礼品卡自动回退--One-Exception", "WeChatTransfertAutoBack", liJlbh[i], Err.ToString(), sSqlErr);
                        }
                    }
                }
                catch (Exception Err)
                {
                    // An exception outside the per-record handling, such as one in the initial
                    // select, ends the whole run after logging, and any remaining records wait for
                    // the next run.
                    var sSqlErr = string.Empty;
                    if (!(Err is EVVONEX.Pub.MyDbException))
                    {
                        sSqlErr = crmCom.CommandText;
                    }
                    Log_Error.Error("转赠未领取礼品卡自动回退-Exception", "WeChatTransfertAutoBack", Err.ToString(), sSqlErr);
                    return;
                }
            }
            finally
            {
                // crmCon is null only if GetDbConnection itself failed.
                if (crmCon != null)
                    crmCon.Close();
            }
        }
        #region 微信组件响应支付失败
        /// <summary>
        /// 微信用户响应支付失败
        /// </summary>
        public static void WeChatSubmitBuyGiftCardFail(out CrmAppInterface AppInterfaceData, WeChatPayReturnConditon conditon, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Answers a payment-failure notice by always returning apiStatus 1 with the fixed
            // message 此功能暂不可用; it opens no connection and does not use conditon or
            // AppHtml5InterfaceData.
            string sRetErrMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string LogFileName = string.Empty;
            string ReturnMessage = string.Empty;

            StringBuilder sb = new StringBuilder();
            AppInterfaceData.apiStatus = 1;
            AppInterfaceData.info = "此功能暂不可用";
        }
        #endregion

        #region 微信组件-礼品卡转赠-用户转入检测
        /// <summary>
        /// 微信组件-礼品卡转赠-用户转入检测
        /// </summary>
        public static void PrePareGiftCardTransVip(out CrmAppInterface AppInterfaceData, WeChatPrepareGift reqData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Prepares moving a member's stored-value gift cards into their account. It looks up
            // the member, then calls ICrmBLL.PrepareGiftCardTrans with the card codes and their
            // summed amount. It then records the request in WX_LPKZCJL, with one WX_LPKZCJLITEM
            // row per card. On success, data carries the response from that call.
            string sRetErrMsg = string.Empty;
            string LogFileName = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string unionId = string.Empty;
            DbConnection crmCon = DbConnManager.GetDbConnection("CRMDB");
            DbCommand crmCom = crmCon.CreateCommand();
            DbDataReader crmReader = null;
            StringBuilder sb = new StringBuilder();

            // retData is the object finally placed in data; PrepareGiftCardTrans replaces it
            // through its out parameter.
            PrepareTransCashCardRechargingResp retData = new PrepareTransCashCardRechargingResp();

            ICrmBLL bll = null;

            try
            {
                try
                {
                    crmCon.Open();
                }
                catch (Exception Err)
                {
                    sRetErrMsg = "微信服务处理出错";
                    if (Err is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sRetErrMsg;
                        LogFileName = sRetErrMsg + " " + Err.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sRetErrMsg;
                        LogFileName = sRetErrMsg + " " + Err.Message + " " + crmCom.CommandText;
                    }
                    // Error log entries of this method use the tag GetGiftNumberOfStoreSelfGet,
                    // followed by the request's unionid.
                    CrmPubUtils.WriteErrorLog("GetGiftNumberOfStoreSelfGet:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + LogFileName + "\r\n");
                    return;
                }
                try
                {
                    WeChatMemberCardInfo vipInfo = null;

                    // FindVipBaseInformation replaces AppInterfaceData through its out parameter;
                    // an apiStatus above 0 means the member could not be resolved, and that answer
                    // is returned as it is.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out vipInfo, AppHtml5InterfaceData, crmCom);
                    if (AppInterfaceData.apiStatus > 0)
                        return;

                    DateTime djsj = BravaLia.Pub.DbUtils.GetDbServerTime(crmCom);
                    int vipId = vipInfo.vipId;
                    unionId = AppHtml5InterfaceData.unionid;

                    PrepareTransVipCardRechargingReq dataReq = new PrepareTransVipCardRechargingReq();
                    // The request identifies itself with posId LPK and cashier WX. accountDate is
                    // the web host's local date in yyyy-MM-dd, unlike djsj, which comes from the
                    // database server.
                    dataReq.posId = "LPK";
                    dataReq.accountDate = System.DateTime.Now.ToString("yyyy-MM-dd");
                    dataReq.vipId = vipId;
                    dataReq.cashier = "WX";
                    // billId is drawn before the outside call and is used as the JLBH of the
                    // header and of every item row.
                    dataReq.billId = SeqGenerator.GetSeq("CRMDB", "WX_LPKZCJL", 1);


                    double transMoney = 0;


                    // Each card code goes into stockCards and its je is added to transMoney.
                    // Example: two cards with je 100 and 50 give transMoney 150, while an empty
                    // list sends no codes and 0.
                    for (int j = 0; j < reqData.cardcodeitem.Count; j++)
                    {
                        dataReq.stockCards.Add(reqData.cardcodeitem[j].cardcode);
                        transMoney = transMoney + reqData.cardcodeitem[j].je;
                    }
                    dataReq.transMoney = transMoney;


                    var bfconfig = CrmPubUtils.GetWechatBfconfig(crmCom);
                    // The store code is the MDDM of the store set in the WeChat configuration, not
                    // one derived from the cards.
                    dataReq.storeCode = CrmPubUtils.GetMDDM(crmCom, bfconfig.storeId);
                    //账户转赠
                    bll = new ICrmBLL();
                    bool bFlg = false;
                    // The outside call runs before any row is written; if it fails, its message is
                    // returned with isVip 0 and nothing is inserted.
                    bFlg = bll.PrepareGiftCardTrans(dataReq, out retData, out sRetErrMsg);

                    if (!bFlg)
                    {
                        AppInterfaceData.info = sRetErrMsg;
                        LogFileName = sRetErrMsg;

                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.isVip = 0;

                        return;
                    }
                    crmCom.Parameters.Clear();
                    sb.Length = 0;
                    // The header stores the card count, STATUS 0 and the transId returned by the
                    // prepare call. Item rows are written only when the header insert reports
                    // exactly one row, and no DbTransaction wraps these inserts.
                    sb.Append(" insert into WX_LPKZCJL(JLBH,UNIONID,OPENID,PUBLICID,HYID,COUNT,STATUS,DJSJ,TRANSID)");
                    sb.Append(" VALUES(").Append(dataReq.billId);
                    DbUtils.SpellSqlParameter(crmCon, sb, ",", "UNIONID", "");
                    DbUtils.SpellSqlParameter(crmCon, sb, ",", "OPENID", "");
                    sb.Append(",").Append(AppHtml5InterfaceData.publicid);
                    sb.Append(",").Append(vipInfo.vipId);
                    sb.Append(",").Append(reqData.cardcodeitem.Count);
                    sb.Append(",0");
                    DbUtils.SpellSqlParameter(crmCon, sb, ",", "DJSJ", "");
                    sb.Append(",").Append(retData.transId);
                    sb.Append(")");
                    crmCom.CommandText = sb.ToString();
                    DbUtils.AddStrInputParameterAndValue(crmCom, 200, "UNIONID", unionId, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    DbUtils.AddStrInputParameterAndValue(crmCom, 200, "OPENID", AppHtml5InterfaceData.openid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    DbUtils.AddDatetimeInputParameterAndValue(crmCom, "DJSJ", djsj);
                    if (crmCom.ExecuteNonQuery() == 1)
                    {
                        for (int i = 0; i < reqData.cardcodeitem.Count; i++)
                        {
                            crmCom.Parameters.Clear();
                            sb.Length = 0;
                            sb.Append(" insert into WX_LPKZCJLITEM (JLBH,CARDID,JE,CARDCODE)");
                            sb.Append(" VALUES(").Append(dataReq.billId);
                            sb.Append(",").Append(reqData.cardcodeitem[i].cardId);
                            // je is appended into the SQL as a number, while cardcode is bound as
                            // a string parameter.
                            sb.Append(",").Append(reqData.cardcodeitem[i].je);
                            DbUtils.SpellSqlParameter(crmCon, sb, ",", "CARDCODE", "");
                            sb.Append(")");
                            crmCom.CommandText = sb.ToString();
                            DbUtils.AddStrInputParameterAndValue(crmCom, 200, "CARDCODE", reqData.cardcodeitem[i].cardcode, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            crmCom.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception Err)
                {
                    // A failure here comes after PrepareGiftCardTrans has already succeeded, and
                    // the caller still gets only the generic error.
                    sRetErrMsg = "微信服务处理出错";
                    if (Err is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sRetErrMsg;
                        LogFileName = sRetErrMsg + " " + Err.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sRetErrMsg;
                        LogFileName = sRetErrMsg + " " + Err.Message + " " + crmCom.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("GetGiftNumberOfStoreSelfGet:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + LogFileName + "\r\n");
                    return;
                }
            }
            finally
            {
                crmCon.Close();
            }

            // Returns made inside the try skip this check; it applies to a message left behind
            // without an early return.
            if (sRetErrMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sRetErrMsg;
                return;
            }
            // Reached only when there is no message, so data carries the prepare response back to
            // the page.
            AppInterfaceData.data = retData;
        }
        #endregion

    }
}
