/*
 * Runs the two sides of a WeChat gift-card transfer against the CRMDB database and an external
 * card service reached through TELVOTIXProc.TransferCashCard. WeChatSubmitTransferGiftCardMC
 * checks the sender's cards, writes a pending CARD_ZZJL record with its CARD_ZZJL_LS copy and
 * CARD_ZZJLITEM rows, and marks each card as in transfer. WeChatSubmitChangeTransferGiftCardType
 * later accepts, refuses or cancels that pending record by its JLBH. The external calls are
 * outside the database transaction, so each method counts how many cards the service already
 * accepted. On failure it rolls the database back and replays that many cards through
 * CancelSubmitTransferGiftCards or RedoTransferOutGiftCards with the same bill and transaction
 * ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Common;
using System.Data;
using EVVONEX.Pub;
using BravaLia.Pub;
using BravaLia.Crm.TelvoTix;

namespace BravaLia.Crm.AppServer
{
    public partial class WeChatBuyGiftCardProc
    {
        #region 提交转赠礼品卡
        /// <summary>
        /// 提交转赠礼品卡
        /// </summary>
        public static void WeChatSubmitTransferGiftCardMC(out CrmAppInterface AppInterfaceData, WeChatTransferGiftCardCondition condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // err collects the business error text; whenever it is non-empty at the end of a step,
            // the method takes the rollback path and finally reports apiStatus 1 with err as info.
            string err = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            // The timestamp is set before any work, so the early-return paths below still hand
            // back an object that carries it.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            string errstr = string.Empty;
            // The connection is closed in the finally block at the end, so every return inside the
            // try blocks still releases it.
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");//获取该数据库连接存储到DbConnection中
            DbCommand cmd = conn.CreateCommand();//创建一条SQL语句，并存储到 DbCommand中
            // A single reader variable is reused for every query, and each reader is closed before
            // cmd runs the next statement on the same connection.
            DbDataReader dr = null;
            StringBuilder strBuild = new StringBuilder();

            // transScrollNo stays 0 unless the transaction commits; it is written to
            // AppInterfaceData.data at the end, so 0 there means nothing was recorded.
            int transScrollNo = 0;
            // Set to true once the external service has accepted at least one card; the err path
            // uses it to decide whether compensation calls are needed.
            bool isExcuteBfInterface = false;//是否执行过P层接口
            // Counts the leading cards of condition.cardList that the service accepted. For
            // example, with three cards and a failure on the second, it ends at 1, so only card 0
            // is cancelled.
            int bfDoneCount = 0;//已执行P层接口的卡数
            try
            {
                //打开数据库连接
                try
                {
                    // An open failure returns at once; no transaction exists yet and nothing has
                    // been sent to the external service.
                    conn.Open();
                }
                catch (Exception ex)
                {
                    err = "微信服务处理出错";
                    // For MyDbException only the message is logged, while any other exception also
                    // gets the current command text appended to the log line.
                    if (ex is MyDbException)
                    {

                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err;
                        errstr = err + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err;
                        errstr = err + " " + ex.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitTransferGiftCard:," + "time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + errstr + "\r\n");
                    return;//返回
                }
                try //正常业务逻辑处理
                {
                    string unionid = AppHtml5InterfaceData.unionid;
                    int publicId = AppHtml5InterfaceData.publicid;
                    string openid = AppHtml5InterfaceData.openid;
                    string toUnionid = string.Empty;
                    int hyId = 0;

                    WeChatMemberCardInfo memberCardInfo = null;
                    // The lookup replaces AppInterfaceData through its out parameter. When it
                    // reports apiStatus above 0, its own status and message go back to the caller
                    // unchanged.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out memberCardInfo, AppHtml5InterfaceData, cmd);
                    if (AppInterfaceData.apiStatus > 0)
                    {
                        return;
                    }

                    hyId = memberCardInfo.vipId;

                    //校验赠送的礼品卡是否一致
                    Dictionary<int, int> storedic = new Dictionary<int, int>();
                    // Every requested card must exist in WX_MZKXX with STATUS=0 and YE>0, and must
                    // belong to the caller's unionid through WX_CARDXX. The client-sent balance
                    // and expiry must also equal the stored ones exactly, or the whole request is
                    // rejected.
                    for (int i = 0; i < condition.cardList.Count; i++)
                    {
                        GiftCardInfo cardInfo = new GiftCardInfo();
                        strBuild.Length = 0;
                        strBuild.Append(" select A.YE,A.YXQ,A.CARDNO,A.MDID from WX_MZKXX A");
                        strBuild.Append(" where A.STATUS=0 and A.YE>0 and A.CARDID=").Append(condition.cardList[i].cardId);
                        // Appends a provider-specific placeholder for UNIONID inside the subquery;
                        // the value is bound as a parameter at the next Add call rather than
                        // spliced into the text.
                        DbUtils.SpellSqlParameter(conn, strBuild, " and A.CARDID in (select CARDID from WX_CARDXX where ", "UNIONID", "=");
                        strBuild.Append(")");
                        cmd.CommandText = strBuild.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.Parameters.Clear();
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        dr = cmd.ExecuteReader();
                        // When no row matches, cardInfo keeps its default money and date and
                        // storedic gets no entry for this card, so the comparison below decides
                        // the outcome.
                        if (dr.Read())
                        {
                            cardInfo.cardMoney = DbUtils.GetDouble(dr, 0);
                            cardInfo.vaildDate = DbUtils.GetDateTime(dr, 1);
                            // Dictionary.Add throws on a key that is already present, so a cardId
                            // listed twice ends in the outer catch with the generic service error.
                            storedic.Add(condition.cardList[i].cardId, DbUtils.GetInt(dr, 3));
                        }
                        dr.Close();
                        cmd.Parameters.Clear();
                        // The money comparison is exact double equality, so the client must send
                        // the same value that DbUtils.GetDouble read.
                        if (condition.cardList[i].cardMoney != cardInfo.cardMoney
                            || condition.cardList[i].vaildDate != cardInfo.vaildDate)
                        {
                            err = "赠送礼品卡信息有误，请返回从新选择礼品卡！";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = err;
                            return;
                        }
                    }
                    // Resolves the recipient from the phone number the sender typed: SJHM in
                    // HYK_GRXX gives a HYID, and that HYID gives a unionid in WX_HYKHYXX.
                    int hyId1 = 0;
                    cmd.Parameters.Clear();
                    strBuild.Length = 0;
                    strBuild.Append(" select HYID from HYK_GRXX where");
                    DbUtils.SpellSqlParameter(conn, strBuild, " ", "SJHM", "=");
                    cmd.CommandText = strBuild.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "SJHM", condition.sendPhone, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        hyId1 = DbUtils.GetInt(dr, 0);

                    }
                    dr.Close();
                    cmd.Parameters.Clear();
                    // If the phone is unknown, toUnionid stays empty and the record is written
                    // without the recipient columns, leaving UNIONID_TO to be set by whoever
                    // accepts it.
                    if (hyId1 > 0)
                    {
                        strBuild.Length = 0;
                        strBuild.Append(" select UNIONID from WX_HYKHYXX where HYID=").Append(hyId1);
                        cmd.CommandText = strBuild.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        dr = cmd.ExecuteReader();
                        if (dr.Read())
                        {
                            toUnionid = DbUtils.GetString(dr, 0);

                        }
                        dr.Close();
                    }

                    //获取发送的序号
                    int transSrollNo1 = SeqGenerator.GetSeq("CRMDB", "CARD_ZZJL", 1);
                    int transSrollNo2 = 0;
                    // Reserves one CARD_ZZJL_ITEM sequence value per card; with an empty list
                    // nothing is reserved and transSrollNo2 stays 0.
                    if (condition.cardList != null && condition.cardList.Count > 0)
                    {
                        transSrollNo2 = SeqGenerator.GetSeq("CRMDB", "CARD_ZZJL_ITEM", condition.cardList.Count);
                    }

                    //获取数据服务器上的时间
                    DateTime now = DbUtils.GetDbServerTime(cmd);

                    // The transaction covers only the SQL below; external TransferCashCard calls
                    // are not undone by Rollback, which is why bfDoneCount and the compensation
                    // helpers exist.
                    DbTransaction trans = conn.BeginTransaction();//设置事务对象
                    try
                    {
                        //执行sql语句和参数准备
                        cmd.Transaction = trans;
                        cmd.Parameters.Clear();
                        strBuild.Length = 0;
                        // The column list and the values list are built in parallel, and the
                        // optional groups are appended under the same conditions, so both always
                        // have the same number of entries.
                        strBuild.Append("insert into  CARD_ZZJL(JLBH,OPENID_FROM,PUBLICID_FROM,UNIONID_FROM,NAME_FROM,ZSSJ,ZSSL ");
                        if (toUnionid.Length > 0)
                        {
                            strBuild.Append(",UNIONID_TO,NAME_TO,SJHM");

                        }
                        // ZYXX, the sender's message, is only included when the text is non-empty,
                        // mirrored at the values side and at the parameter bind.
                        if (condition.sendMessage.Length > 0)
                        {
                            strBuild.Append(",ZYXX");

                        }
                        // STATUS is written as 0, which is the pending state that
                        // WeChatSubmitChangeTransferGiftCardType requires before it will act on
                        // the record.
                        strBuild.Append(",STATUS)");
                        strBuild.Append(" values(").Append(transSrollNo1);
                        DbUtils.SpellSqlParameter(conn, strBuild, ",", "OPENID_FROM");
                        strBuild.Append(" ,").Append(publicId);
                        DbUtils.SpellSqlParameter(conn, strBuild, ",", "UNIONID_FROM");
                        DbUtils.SpellSqlParameter(conn, strBuild, ",", "NAME_FROM");
                        DbUtils.SpellSqlParameter(conn, strBuild, ",", "ZSSJ");
                        // ZSSL holds the number of cards in the transfer, appended as a literal.
                        strBuild.Append(" ,").Append(condition.cardList.Count);
                        if (toUnionid.Length > 0)
                        {
                            DbUtils.SpellSqlParameter(conn, strBuild, ",", "UNIONID_TO");
                            DbUtils.SpellSqlParameter(conn, strBuild, ",", "NAME_TO");
                            DbUtils.SpellSqlParameter(conn, strBuild, ",", "SJHM");

                        }


                        if (condition.sendMessage.Length > 0)
                        {
                            DbUtils.SpellSqlParameter(conn, strBuild, ",", "ZYXX");

                        }
                        strBuild.Append(" ,0");
                        strBuild.Append(" )");

                        cmd.CommandText = strBuild.ToString();

                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                        // Parameters are added by name after the command text is final; every
                        // placeholder spelled above gets exactly one value under the same
                        // conditions.
                        DbUtils.AddStrInputParameterAndValue(cmd, 30, "NAME_FROM", condition.nickName, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        if (toUnionid.Length > 0)
                        {
                            DbUtils.AddStrInputParameterAndValue(cmd, 30, "NAME_TO", condition.sendName, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            DbUtils.AddStrInputParameterAndValue(cmd, 100, "SJHM", condition.sendPhone, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        }
                        if (condition.sendMessage.Length > 0)
                        {
                            DbUtils.AddStrInputParameterAndValue(cmd, 200, "ZYXX", condition.sendMessage, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        }
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID_FROM", openid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID_FROM", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        if (toUnionid.Length > 0)
                        {
                            DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID_TO", toUnionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        }
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "ZSSJ", now);

                        // The insert runs inside the transaction, so it disappears if any later
                        // card step fails.
                        cmd.ExecuteNonQuery();

                        cmd.Parameters.Clear();

                        strBuild.Length = 0;
                        // CARD_ZZJL_LS gets a second row under the same JLBH with the sender and
                        // recipient fields but no message or status; the accept/refuse/cancel path
                        // deletes it by JLBH.
                        strBuild.Append("insert into  CARD_ZZJL_LS(JLBH,OPENID_FROM,PUBLICID_FROM,UNIONID_FROM,NAME_FROM,ZSSJ,ZSSL ");


                        if (toUnionid.Length > 0)
                        {
                            strBuild.Append(",UNIONID_TO,NAME_TO,SJHM");
                        }
                        strBuild.Append(")");

                        strBuild.Append(" values(").Append(transSrollNo1);
                        DbUtils.SpellSqlParameter(conn, strBuild, ",", "OPENID_FROM");
                        strBuild.Append(" ,").Append(publicId);
                        DbUtils.SpellSqlParameter(conn, strBuild, ",", "UNIONID_FROM");
                        DbUtils.SpellSqlParameter(conn, strBuild, ",", "NAME_FROM");
                        DbUtils.SpellSqlParameter(conn, strBuild, ",", "ZSSJ");
                        strBuild.Append(" ,").Append(condition.cardList.Count);
                        if (toUnionid.Length > 0)
                        {
                            DbUtils.SpellSqlParameter(conn, strBuild, ",", "UNIONID_TO");
                            DbUtils.SpellSqlParameter(conn, strBuild, ",", "NAME_TO");
                            DbUtils.SpellSqlParameter(conn, strBuild, ",", "SJHM");

                        }
                        // No STATUS column here, so the values list ends right after the optional
                        // recipient group.
                        strBuild.Append(" )");

                        cmd.CommandText = strBuild.ToString();

                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");


                        DbUtils.AddStrInputParameterAndValue(cmd, 30, "NAME_FROM", condition.nickName, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        if (toUnionid.Length > 0)
                        {
                            DbUtils.AddStrInputParameterAndValue(cmd, 30, "NAME_TO", condition.sendName, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            DbUtils.AddStrInputParameterAndValue(cmd, 100, "SJHM", condition.sendPhone, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        }


                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "ZSSJ", now);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID_FROM", openid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID_FROM", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        if (toUnionid.Length > 0)
                        {
                            DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID_TO", toUnionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        }

                        // Both header rows are written before any card is touched; each card step
                        // from here on can still undo them through the rollback.
                        cmd.ExecuteNonQuery();


                        int storeId = 0;
                        // Per card the order is external transfer, item insert, then status
                        // change. Any failure sets err and breaks, leaving later cards untouched
                        // so bfDoneCount stays an exact prefix length.
                        for (int i = 0; i < condition.cardList.Count; i++)
                        {
                            storeId = storedic[condition.cardList[i].cardId];
                            string returnStr = string.Empty;
                            CRM_VIP_CASHCARDTRANSFER_P cashCardTranInfo = new CRM_VIP_CASHCARDTRANSFER_P();
                            // The card id is passed in the vipId field of the transfer request.
                            cashCardTranInfo.vipId = condition.cardList[i].cardId;
                            // Type 1 is the same value RedoTransferOutGiftCards sends, while
                            // CancelSubmitTransferGiftCards sends TransType.Canceltransfer to
                            // reverse it.
                            cashCardTranInfo.Type = 1;
                            cashCardTranInfo.procType = (int)BFCardTransferConstDefine.AmountTransMainType.JZ;
                            cashCardTranInfo.balance = condition.cardList[i].cardMoney;
                            cashCardTranInfo.billId = transSrollNo1;
                            cashCardTranInfo.Note = "微信礼品卡转增";
                            cashCardTranInfo.storeId = storeId;
                            // Transaction ids count down from the reserved value: with
                            // transSrollNo2 = 500 and three cards they are 500, 499 and 498. The
                            // helpers rebuild the same ids from the same index.
                            cashCardTranInfo.transId = transSrollNo2 - i;
                            // err is the out parameter here, so the text returned by the service
                            // replaces the previous value, and that text is what the check after
                            // the loop tests.
                            bool isSuccess = TELVOTIXProc.TransferCashCard(cashCardTranInfo, out returnStr, out err);
                            if (!isSuccess)
                            {
                                if (string.IsNullOrEmpty(err))
                                {
                                    err = "转赠失败";
                                }
                                break;//轮询跳出
                            }
                            isExcuteBfInterface=true;
                            // Updated only after success, so a failure on card i leaves
                            // bfDoneCount at i.
                            bfDoneCount = i + 1;

                            //写入转增记录详情
                            cmd.Parameters.Clear();
                            strBuild.Length = 0;
                            // One detail row per card: record number, card id, expiry date and
                            // amount.
                            strBuild.Append("insert into  CARD_ZZJLITEM(JLBH,CARDID,YXQ,MZJE) ");


                            strBuild.Append(" values(").Append(transSrollNo1);
                            strBuild.Append(" ,").Append(condition.cardList[i].cardId);
                            DbUtils.SpellSqlParameter(conn, strBuild, ",", "YXQ");
                            strBuild.Append(" ,").Append(condition.cardList[i].cardMoney);
                            strBuild.Append(" )");

                            cmd.CommandText = strBuild.ToString();

                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");


                            // Only the date part of the expiry is stored, dropping any time of day
                            // the client sent.
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "YXQ", condition.cardList[i].vaildDate.Date);

                            // A zero-row insert is treated as failure, stopping the loop and
                            // triggering rollback plus compensation for the cards already sent.
                            if (cmd.ExecuteNonQuery() == 0)
                            {
                                err = "写入转增记录详情有误！";
                                break;//轮询跳出
                            }

                            cmd.Parameters.Clear();
                            strBuild.Length = 0;
                            // Moves the card to MKZStatus.zzz (in transfer). The STATUS=0
                            // condition makes a card already changed by another request update
                            // zero rows, which aborts the whole transfer.
                            strBuild.Append(" update WX_MZKXX set STATUS=" + (int)BFCardTransferConstDefine.MKZStatus.zzz);
                            // The card picture id KMID is only overwritten when the request
                            // carries a positive cardImgId.
                            if (condition.cardImgId > 0) strBuild.Append(" ,KMID= ").Append(condition.cardImgId);//都可写入
                            strBuild.Append(" where STATUS=0 and CARDID= ").Append(condition.cardList[i].cardId);

                            cmd.CommandText = strBuild.ToString();

                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                            if (cmd.ExecuteNonQuery() == 0)
                            {
                                err = "礼品卡状态有误，请返回从新选择礼品卡！";
                                break;//轮询跳出
                            }

                           

                        }

                        // Any card failure lands here: the database changes are rolled back first,
                        // then the external transfers already made are reversed.
                        if (err.Length > 0)
                        {
                           
                            trans.Rollback();
                            if (isExcuteBfInterface)//执行过则回退数据
                            {
                                // bfDoneCount limits the reversal to the cards the service
                                // actually accepted.
                                CancelSubmitTransferGiftCards(condition, storedic, transSrollNo1, transSrollNo2, bfDoneCount);
                            }
                        }
                        else
                        {
                            //提交事务
                            transScrollNo = transSrollNo1;

                            trans.Commit();

                            AppInterfaceData.apiStatus = 0;
                            // This text is later replaced by the record number at the end of the
                            // method.
                            AppInterfaceData.data = "转增成功！";
                        }


                    }
                    catch
                        (Exception ex)
                    {
                        // An exception can arrive after some external transfers succeeded; those
                        // are cancelled here before the rollback, the reverse of the order on the
                        // err path.
                        if (bfDoneCount > 0)
                        {
                            CancelSubmitTransferGiftCards(condition, storedic, transSrollNo1, transSrollNo2, bfDoneCount);
                        }
                        // If Rollback itself throws, the exception leaves this catch and is
                        // handled by the outer catch below.
                        trans.Rollback();

                        err = "微信服务处理出错";
                        if (ex is MyDbException)
                        {

                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = err;
                            errstr = err + " " + ex.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = err;
                            errstr = err + " " + ex.Message + " " + cmd.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatSubmitTransferGiftCard:" + "time=" + System.DateTime.Now.ToString() + "\r\n" + errstr + "\r\n");
                        return;//返回
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures before the transaction (validation, lookups, sequence
                    // allocation) and any exception thrown from the inner catch.
                    err = "微信服务处理出错";
                    if (ex is MyDbException)
                    {

                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err;
                        errstr = err + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err;
                        errstr = err + " " + ex.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitTransferGiftCard:" + "time=" + System.DateTime.Now.ToString() + "\r\n" + errstr + "\r\n");
                    return;//返回
                }

            }
            finally
            {
                // Runs on every path, including the returns inside the catches.
                conn.Close();
            }

            // Reached after a card failure whose rollback succeeded; err becomes the reported
            // error.
            if (err.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = err;
            }

            //输出
            AppInterfaceData.data = transScrollNo;

        }
        #endregion

        /// <summary>
        /// 回退已执行P层接口的转赠礼品卡
        /// </summary>
        private static void CancelSubmitTransferGiftCards(WeChatTransferGiftCardCondition condition, Dictionary<int, int> storedic, int billId, int transSrollNo2, int count)
        {
            // Reverses the first count cards of the original request, reusing billId and the
            // countdown transaction ids so each cancel matches its original transfer. A failed
            // cancel is only logged and the loop continues; with count 0 nothing is sent.
            string retStr = string.Empty;
            string retItemErr = string.Empty;
            for (int i = 0; i < count; i++)
            {
                CRM_VIP_CASHCARDTRANSFER_P cashCardTranInfo = new CRM_VIP_CASHCARDTRANSFER_P();
                cashCardTranInfo.vipId = condition.cardList[i].cardId;
                cashCardTranInfo.Type = (int)BFCardTransferConstDefine.TransType.Canceltransfer;
                cashCardTranInfo.procType = (int)BFCardTransferConstDefine.AmountTransMainType.JZ;
                cashCardTranInfo.balance = condition.cardList[i].cardMoney;
                cashCardTranInfo.billId = billId;
                cashCardTranInfo.Note = "微信礼品卡转增取消";
                // storedic must hold every cardId in the prefix; it was filled for each card
                // during validation before any transfer started.
                cashCardTranInfo.storeId = storedic[condition.cardList[i].cardId];
                // Same formula as the forward call: with transSrollNo2 = 500 and count 2 it sends
                // 500 and 499.
                cashCardTranInfo.transId = transSrollNo2 - i;
                if (!TELVOTIXProc.TransferCashCard(cashCardTranInfo, out retStr, out retItemErr))
                {
                    CrmPubUtils.WriteErrorLog("WeChatSubmitTransferGiftCard:" + "time=" + System.DateTime.Now.ToString() + "\r\n回退失败：" + cashCardTranInfo.vipId + " " + retItemErr + "\r\n");
                }
            }
        }

        /// <summary>
        /// 回退已执行P层接口的接收、拒绝或取消：按原转赠单重新转出，卡回到转赠中
        /// </summary>
        private static void RedoTransferOutGiftCards(List<GiftCardInfo> cardList, Dictionary<int, int> storedic, int billId, int transSrollNo2, int count)
        {
            // Called when accept, refuse or cancel fails after the service has processed some
            // cards. It sends Type 1 again for the first count cards under the original bill,
            // which the summary says returns them to the in-transfer state. Failures are only
            // logged; count 0 sends nothing.
            string retStr = string.Empty;
            string retItemErr = string.Empty;
            for (int i = 0; i < count; i++)
            {
                CRM_VIP_CASHCARDTRANSFER_P cashCardTranInfo = new CRM_VIP_CASHCARDTRANSFER_P();
                cashCardTranInfo.vipId = cardList[i].cardId;
                cashCardTranInfo.Type = 1;
                cashCardTranInfo.procType = (int)BFCardTransferConstDefine.AmountTransMainType.JZ;
                cashCardTranInfo.balance = cardList[i].cardMoney;
                cashCardTranInfo.billId = billId;
                cashCardTranInfo.Note = "微信礼品卡转增回退";
                cashCardTranInfo.storeId = storedic[cardList[i].cardId];
                cashCardTranInfo.transId = transSrollNo2 - i;
                if (!TELVOTIXProc.TransferCashCard(cashCardTranInfo, out retStr, out retItemErr))
                {
                    CrmPubUtils.WriteErrorLog("WeChatSubmitChangeTransferGiftCardType:" + "time=" + System.DateTime.Now.ToString() + "\r\n回退失败：" + cashCardTranInfo.vipId + " " + retItemErr + "\r\n");
                }
            }
        }

        #region 微信转赠礼品卡
        /// <summary>
        /// 接收、拒绝或取消转赠礼品卡
        /// </summary>
        public static void WeChatSubmitChangeTransferGiftCardType(out CrmAppInterface AppInterfaceData, WeChatGetTransferGiftCardCondition condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Same scaffold as the submit method: err drives the final status, and the connection
            // is closed in the finally block.
            string err = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            string errstr = string.Empty;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");//获取该数据库连接存储到DbConnection中
            DbCommand cmd = conn.CreateCommand();//创建一条SQL语句，并存储到 DbCommand中
            DbDataReader dr = null;
            StringBuilder strBuild = new StringBuilder();
            try
            {
                //打开数据库连接
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {

                    err = "微信服务处理出错";
                    if (ex is MyDbException)
                    {

                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err;
                        errstr = err + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err;
                        errstr = err + " " + ex.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitChangeTransferGiftCardType:," + "time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + errstr + "\r\n");
                    return;//返回
                }
                try//正常业务逻辑处理
                {
                    // Read first because its customPhone value is used in the acceptance text
                    // messages sent after commit.
                    CrmConfig bfconfig = CrmPubUtils.GetWechatBfconfig(cmd);

                    string unionid = AppHtml5InterfaceData.unionid;
                    string payUnionid = string.Empty;
                    string payPhone = string.Empty;
                    string payment = string.Empty;
                    int hykType = 0;
                    strBuild.Length = 0;
                    // Loads the record chosen by condition.seq. payUnionid holds unionid_to (the
                    // recipient) and payment holds unionid_from (the sender); with no row all of
                    // them keep their empty defaults and hykType stays 0.
                    strBuild.Append(" select STATUS,SJHM,unionid_to,unionid_from from CARD_ZZJL where JLBH=").Append(condition.seq);
                    cmd.CommandText = strBuild.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        hykType = DbUtils.GetInt(dr, 0);
                        payPhone = DbUtils.GetString(dr, 1);
                        payUnionid = DbUtils.GetString(dr, 2);
                        payment = DbUtils.GetString(dr, 3);
                    }
                    dr.Close();
                    // A cancel (type 3) is allowed only for the sender. Accept or refuse is
                    // allowed when no recipient is set yet or the recipient is the caller. For
                    // example, a record addressed to unionid X is rejected for caller Y with type
                    // 1.
                    if ((condition.type == 3 && payment != unionid)
                        || (condition.type != 3 && !string.IsNullOrEmpty(payUnionid) && payUnionid != unionid))
                    {
                        err = "无权操作此转赠记录！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err;
                        return;
                    }
                    // Any non-zero status means the record was already accepted, refused or
                    // cancelled, so only pending records go further.
                    if (hykType > 0)
                    {
                        err = "目前此订单状态异常！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err;
                        return;
                    }
                    List<GiftCardInfo> cardList = new List<GiftCardInfo>() { };
                    Dictionary<int, int> storedic = new Dictionary<int, int>();

                    // Loads every card of the record together with its current state, balance,
                    // number and store.
                    strBuild.Length = 0;
                    strBuild.Append(" SELECT B.STATUS,B.CARDID,B.CARDNO,B.YE,B.MDID FROM CARD_ZZJLITEM A,WX_MZKXX B WHERE A.CARDID=B.CARDID AND A.JLBH=").Append(condition.seq);
                    cmd.CommandText = strBuild.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        // Every card must still be in MKZStatus.zzz. Otherwise err is set and
                        // loading stops; the update below still runs but is rolled back, and no
                        // external call is made because the card loop is skipped.
                        if (DbUtils.GetInt(dr, 0) != (int)BFCardTransferConstDefine.MKZStatus.zzz)//判断礼品卡是否为转赠中状态
                        {
                            err = "礼品卡状态异常！";
                            break;
                        }
                        GiftCardInfo info = new GiftCardInfo()
                        {
                            cardId = DbUtils.GetInt(dr, 1),
                            cardNo = DbUtils.GetString(dr, 2),
                            cardMoney = DbUtils.GetDouble(dr, 3),
                        };
                        // Same cardId to MDID map as in the submit method, needed for storeId and
                        // for RedoTransferOutGiftCards.
                        storedic.Add(info.cardId, DbUtils.GetInt(dr, 4));
                        cardList.Add(info);

                    }
                    dr.Close();
                    string hyk_no = string.Empty;
                    int hyId = 0;
                    cmd.Parameters.Clear();
                    strBuild.Length = 0;
                    // Looks up the caller's member id through the unionid; if nothing matches,
                    // hyId stays 0 and an accept writes 0 into WX_MZKXX.HYID.
                    strBuild.Append(" SELECT A.SJHM,B.HYID  FROM HYK_GKDA A ,HYK_HYXX B,WX_HYKHYXX C  WHERE A.GKID=B.GKID AND B.HYID=C.HYID AND");
                    DbUtils.SpellSqlParameter(conn, strBuild, " C.", "UNIONID", "=");
                    cmd.CommandText = strBuild.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        hyk_no = DbUtils.GetString(dr, 0);
                        hyId = DbUtils.GetInt(dr, 1);
                    }
                    dr.Close();
                    cmd.Parameters.Clear();

                    int status1 = 0;
                    int status2 = 0;
                    string rtnVal = string.Empty;
                    // Maps the requested action to the new CARD_ZZJL status, the external transfer
                    // type and the note text. Any other type value leaves both statuses at 0 and
                    // the note suffix empty.
                    switch (condition.type)
                    {
                        case 1:
                            status1 = (int)BFCardTransferConstDefine.ZZStatus.jshzz;
                            status2 = (int)BFCardTransferConstDefine.TransferCardType.Recive;
                            rtnVal = "转赠接收";

                            break;
                        case 2:
                            status1 = (int)BFCardTransferConstDefine.ZZStatus.jjzz;
                            status2 = (int)BFCardTransferConstDefine.TransferCardType.Refuse;
                            rtnVal = "拒绝转赠";

                            break;
                        case 3:
                            status1 = (int)BFCardTransferConstDefine.ZZStatus.qxzz;
                            status2 = (int)BFCardTransferConstDefine.TransferCardType.Cancel;
                            rtnVal = "转赠取消";
                            break;
                        default:
                            break;

                    }

                    //获取发送的序号
                    int transSrollNo2 = 0;
                    int bfDoneCount = 0;//已执行P层接口的卡数
                    if (cardList != null && cardList.Count > 0)
                    {
                        // One CARD_ZZJL_ITEM sequence value is reserved per card for the external
                        // transaction ids; with no cards it stays 0.
                        transSrollNo2 = SeqGenerator.GetSeq("CRMDB", "CARD_ZZJL_ITEM", cardList.Count);
                    }

                    //获取数据服务器上的时间
                    DateTime now = DbUtils.GetDbServerTime(cmd);

                    DbTransaction trans = conn.BeginTransaction();//设置事务对象
                    try
                    {
                        //执行sql语句和参数准备
                        cmd.Transaction = trans;
                        cmd.Parameters.Clear();

                        strBuild.Length = 0;
                        // Sets the new status, the reply text and time, and UNIONID_TO to the
                        // caller (for a cancel, that is the sender), plus QXSJ for a cancel.
                        // STATUS=0 in the where clause makes a second concurrent request update
                        // zero rows.
                        strBuild.Append(" update CARD_ZZJL set STATUS=").Append(status1);
                        DbUtils.SpellSqlParameter(conn, strBuild, ",", "HFXX", "=");
                        DbUtils.SpellSqlParameter(conn, strBuild, ",", "HFSJ", "=");
                        DbUtils.SpellSqlParameter(conn, strBuild, ",", "UNIONID_TO", "=");
                        // The QXSJ placeholder and its parameter are added only for type 3, under
                        // the same condition, so text and parameters stay matched.
                        if (condition.type == 3) DbUtils.SpellSqlParameter(conn, strBuild, ",", "QXSJ", "=");
                        strBuild.Append(" where STATUS=0 and JLBH= ").Append(condition.seq);

                        cmd.CommandText = strBuild.ToString();

                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                        DbUtils.AddStrInputParameterAndValue(cmd, 200, "HFXX", condition.returnMessage, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);

                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "HFSJ", now);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID_TO", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        if (condition.type == 3) DbUtils.AddDatetimeInputParameterAndValue(cmd, "QXSJ", now);

                        // Zero rows means the record was no longer pending or does not exist, for
                        // example a seq with no record.
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            err = "赠送记录异常！";
                        }
                        if (err.Length == 0)
                        {
                            cmd.Parameters.Clear();

                            strBuild.Length = 0;
                            // The CARD_ZZJL_LS copy for this record is deleted; the row count is
                            // not checked.
                            strBuild.Append(" delete from CARD_ZZJL_LS ");

                            strBuild.Append(" where  JLBH= ").Append(condition.seq);

                            cmd.CommandText = strBuild.ToString();

                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");


                            cmd.ExecuteNonQuery();

                            int storeId = 0;
                            // Per card: external transfer with the chosen type, then for accept an
                            // ownership change and log row, then the card back to STATUS 0. Any
                            // failure sets err and breaks.
                            for (int i = 0; i < cardList.Count; i++)
                            {
                                storeId = storedic[cardList[i].cardId];
                                string retvalstr = string.Empty;
                                CRM_VIP_CASHCARDTRANSFER_P cashCardTranInfo = new CRM_VIP_CASHCARDTRANSFER_P();
                                cashCardTranInfo.vipId = cardList[i].cardId;
                                cashCardTranInfo.Type = status2;
                                cashCardTranInfo.procType = (int)BFCardTransferConstDefine.AmountTransMainType.JZ;
                                cashCardTranInfo.balance = cardList[i].cardMoney;
                                // billId is the original record number, so the service can relate
                                // this step to the first transfer.
                                cashCardTranInfo.billId = condition.seq;
                                cashCardTranInfo.Note = "微信礼品卡转增-" + rtnVal;
                                cashCardTranInfo.storeId = storeId;
                                // Same countdown as the submit method, but taken from the new
                                // block reserved above rather than from the original transfer.
                                cashCardTranInfo.transId = transSrollNo2 - i;
                                // err is overwritten by the out parameter, so the text returned by
                                // the service is what decides the rollback after the loop.
                                bool isSuccess = TELVOTIXProc.TransferCashCard(cashCardTranInfo, out retvalstr, out err);
                                if (!isSuccess)
                                {
                                    if (string.IsNullOrEmpty(err))
                                    {
                                        err = "转赠失败";
                                    }
                                    break;//轮询跳出
                                }
                                // Counts the cards the service has processed so
                                // RedoTransferOutGiftCards can send exactly those cards out again.
                                bfDoneCount = i + 1;

                                // Only an accept moves ownership: WX_CARDXX gets the caller's
                                // unionid and WX_MZKXX gets the caller's member id.
                                if (condition.type == 1)
                                {
                                    cmd.Parameters.Clear();
                                    strBuild.Length = 0;
                                    strBuild.Append(" update WX_CARDXX set");
                                    DbUtils.SpellSqlParameter(conn, strBuild, " ", "UNIONID", "=");
                                    strBuild.Append(" where CARDID= ").Append(cardList[i].cardId);

                                    cmd.CommandText = strBuild.ToString();

                                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);

                                    cmd.ExecuteNonQuery();

                                    cmd.Parameters.Clear();
                                    strBuild.Length = 0;
                                    strBuild.Append(" update WX_MZKXX set HYID=").Append(hyId).Append(" where CARDID= ").Append(cardList[i].cardId);

                                    cmd.CommandText = strBuild.ToString();

                                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                                    cmd.ExecuteNonQuery();

                                    // The log row id comes from its own sequence, one value per
                                    // accepted card, taken outside the transaction.
                                    int logJybh = SeqGenerator.GetSeq("CRMDB", "WX_MZK_JEZCLJL", 1);
                                    int cllx = 13;
                                    string zyStr = "微信礼品卡转增";//摘要
                                    cmd.Parameters.Clear();

                                    strBuild.Length = 0;
                                    // Writes one WX_MZK_JEZCLJL movement row per accepted card,
                                    // tied to the record number, store, card number and the
                                    // caller's WeChat ids.
                                    strBuild.Append("insert into WX_MZK_JEZCLJL(JYBH,CARDID,CLSJ,CLLX,JLBH,MDID,ZY,JFJE,DFJE,YE,HYK_NO,UNIONID,OPENID,PUBLICID,BILLID) ");
                                    strBuild.Append(" values(").Append(logJybh);
                                    strBuild.Append(",").Append(cardList[i].cardId);
                                    DbUtils.SpellSqlParameter(cmd.Connection, strBuild, ",", "CLSJ");
                                    strBuild.Append(" ,").Append(cllx);
                                    strBuild.Append(" ,").Append(condition.seq);
                                    strBuild.Append(" ,").Append(storeId);
                                    DbUtils.SpellSqlParameter(cmd.Connection, strBuild, ",", "ZY");
                                    // JFJE gets the balance rounded by the database to two
                                    // decimals, DFJE 0, and YE the balance as read.
                                    strBuild.Append(" ,round(").Append(cardList[i].cardMoney).Append(",2)");
                                    strBuild.Append(" ,0");
                                    strBuild.Append(" ,").Append(cardList[i].cardMoney);
                                    DbUtils.SpellSqlParameter(cmd.Connection, strBuild, ",", "HYK_NO");
                                    DbUtils.SpellSqlParameter(cmd.Connection, strBuild, ",", "UNIONID");
                                    DbUtils.SpellSqlParameter(cmd.Connection, strBuild, ",", "OPENID");
                                    strBuild.Append(" ,").Append(AppHtml5InterfaceData.publicid);
                                    // BILLID receives the external transaction id used for this
                                    // card, written as a quoted literal.
                                    strBuild.Append(" ,'").Append(cashCardTranInfo.transId).Append("'");
                                    strBuild.Append(" )");
                                    cmd.CommandText = strBuild.ToString();

                                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "CLSJ", now);
                                    DbUtils.AddStrInputParameterAndValue(cmd, 40, "ZY", zyStr, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "HYK_NO", cardList[i].cardNo, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", AppHtml5InterfaceData.openid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);

                                    cmd.ExecuteNonQuery();
                                }
                                cmd.Parameters.Clear();
                                strBuild.Length = 0;
                                // Every handled card returns to STATUS 0 only if it is still -2;
                                // zero rows sets err and stops the loop.
                                strBuild.Append(" update WX_MZKXX set STATUS=0 where STATUS=-2 and CARDID= ").Append(cardList[i].cardId);

                                cmd.CommandText = strBuild.ToString();

                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                                if (cmd.ExecuteNonQuery() == 0)
                                {
                                    err = "卡无效！";
                                    break; //轮询跳出
                                }
                            }
                        }

                        
                        // The database is rolled back, then the bfDoneCount cards already
                        // processed are sent out again; when the failure came before any external
                        // call, bfDoneCount is 0 and nothing is sent.
                        if (err.Length > 0)
                        {
                            trans.Rollback();
                            RedoTransferOutGiftCards(cardList, storedic, condition.seq, transSrollNo2, bfDoneCount);
                            
                        }
                        else
                        {
                            trans.Commit();
                            // Reset after commit so that an exception in the notification loop
                            // below reaches the catch with nothing to redo.
                            bfDoneCount = 0;//已提交，不再回退

                            AppInterfaceData.apiStatus = 0;
                            AppInterfaceData.data = "转增成功！";
                        }
                        // Text messages are sent only for a committed accept, one pair per card;
                        // send failures are logged and do not change the result.
                        string shortCodePostErr = string.Empty;
                        for (int i = 0; i < cardList.Count; i++)
                        {
                            if (condition.type == 1 && err.Length == 0)
                            {
                                //短信通知接受者
                                string transMKZLeave = string.Empty;
                                double transMKZBalance = 0;
                                cmd.Parameters.Clear();
                                strBuild.Length = 0;
                                // Reads the card's theme name and current balance, which are
                                // placed into both message texts.
                                strBuild.Append(" select  B.ZTMC ,A.YE FROM WX_MZKXX A, CARD_KMZTDEF B WHERE A.ZTID=B.ZTID")
                                    .Append(" AND A.CARDID= ").Append(cardList[i].cardId);
                                cmd.CommandText = strBuild.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                                dr = cmd.ExecuteReader();
                                if (dr.Read())
                                {
                                    transMKZLeave = DbUtils.GetString(dr, 0);
                                    transMKZBalance = DbUtils.GetDouble(dr, 1);
                                }
                                dr.Close(); 
                                SendShortCode shortCode = new SendShortCode();
                                // The recipient number is the SJHM stored on the record, passed
                                // through EncSJHM. Substring(7, 4) needs at least 11 characters in
                                // that result; a shorter value throws and lands in the catch.
                                shortCode.Mobile = CrmEnCryptUtils.EncSJHM(payPhone, cmd);

                                string messageBody = string.Format("您手机尾号为" + shortCode.Mobile.Substring(7, 4)  + "的账户已成功领取" + transMKZLeave + transMKZBalance.ToString()
                                    + "元，祝您生活愉快，客服电话：{0}。", bfconfig.customPhone);
                                shortCode.message = messageBody;
                                shortCode.Content = messageBody;
                                shortCode.messageType = (int)BFCardConfigConstDefine.MesssageType.AllMsg;
                                ICrmBLL bll = new ICrmBLL();
                                
                                bool postFlag = false;
                                // The send result only decides whether an error is logged.
                                postFlag = bll.SendVerifycode(shortCode, out shortCodePostErr);
                                if (!postFlag)
                                {
                                    CrmPubUtils.WriteErrorLog("WeChatSubmitChangeTransferGiftCardType:," + "time=" + System.DateTime.Now.ToLongTimeString() + "\r\n发送短信失败：" + shortCodePostErr + ",短信内容：" + shortCode.Content + "\r\n");
                                }
                                //发送通知给赠送者
                                string hyk_givenNo = string.Empty;
                                cmd.Parameters.Clear();
                                strBuild.Length = 0;
                                // Finds the sender's phone through the sender unionid held in
                                // payment.
                                strBuild.Append(" SELECT A.SJHM,B.HYID  FROM HYK_GKDA A ,HYK_HYXX B,WX_HYKHYXX C  WHERE A.GKID=B.GKID AND B.HYID=C.HYID AND");
                                DbUtils.SpellSqlParameter(conn, strBuild, " C.", "UNIONID", "=");
                                cmd.CommandText = strBuild.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", payment, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                dr = cmd.ExecuteReader();
                                if (dr.Read())
                                {
                                    hyk_givenNo = DbUtils.GetString(dr, 0);

                                }
                                dr.Close();
                                cmd.Parameters.Clear();

                                SendShortCode shortCodeGiven = new SendShortCode();
                                shortCodeGiven.Mobile = CrmEnCryptUtils.EncSJHM(hyk_givenNo, cmd);
                                // The sender's text also takes its four characters from
                                // shortCode.Mobile, the recipient's value, so the sender sees
                                // which account received the card.
                                messageBody = string.Format("手机尾号为" + shortCode.Mobile.Substring(7,4) + "的账户已成功领取您赠送的" + transMKZLeave + transMKZBalance.ToString()
                                    + "元礼品卡，祝您生活愉快，客服电话：{0}。", bfconfig.customPhone);
                                shortCodeGiven.message = messageBody;
                                shortCodeGiven.Content = messageBody;
                                shortCodeGiven.messageType = (int)BFCardConfigConstDefine.MesssageType.AllMsg;
                                postFlag = bll.SendVerifycode(shortCodeGiven, out shortCodePostErr);
                                if (!postFlag)
                                {
                                    CrmPubUtils.WriteErrorLog("WeChatSubmitChangeTransferGiftCardType:," + "time=" + System.DateTime.Now.ToLongTimeString() + "\r\n发送短信失败：" + shortCodePostErr + ",短信内容：" + shortCodeGiven.Content + "\r\n");
                                }

                            }
                        }

                    }
                    catch
                        (Exception ex)
                    {
                        // On an exception the external transfers are redone before the database
                        // rollback, the reverse of the order on the err path.
                        RedoTransferOutGiftCards(cardList, storedic, condition.seq, transSrollNo2, bfDoneCount);
                        trans.Rollback();

                        err = "微信服务处理出错";
                        if (ex is MyDbException)
                        {

                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = err;
                            errstr = err + " " + ex.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = err;
                            errstr = err + " " + ex.Message + " " + cmd.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatSubmitChangeTransferGiftCardType:" + "time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + errstr + "\r\n");
                        return;//返回
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures before the transaction and any exception thrown from the
                    // inner catch, reporting the generic service error.
                    err = "微信服务处理出错";
                    if (ex is MyDbException)
                    {

                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err;
                        errstr = err + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err;
                        errstr = err + " " + ex.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitChangeTransferGiftCardType:" + "time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + errstr + "\r\n");
                    return;//返回
                }

            }
            finally
            {
                // Runs on every path, including the returns inside the catches.
                conn.Close();
            }

            // A failure handled on the err path becomes apiStatus 1 with its message; on success
            // data keeps the success text.
            if (err.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = err;
            }
        }
        #endregion
    }
}
