/*
 * Transfers one or more WeChat gift cards from the calling member to a recipient named by phone
 * number, and reverses the transfer when a later step fails. The card list is first checked
 * against the WX_MZKXX rows owned by the caller's unionid. The recipient is then looked up, and
 * sequence numbers are reserved for the header and the items. The transfer header, a log row, one
 * item per card and the status changes are written inside one database transaction, while each
 * card's balance is moved through TELVOTIXProc.TransferCashCard, which sits outside that
 * transaction. On any failure the transaction is rolled back and CancelTransferCards replays the
 * external transfers already made as reversals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.Serialization.Json;
using ParkLib;
using System.Text;
using System.Linq;
using BravaLia.Pub;
using LitJson;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using BravaLia.Crm.TelvoTix;

namespace BravaLia.Crm.AppServer
{
    public partial class WeChatBuyGiftCardProc
    {
        /// <summary>
        /// crm 微信礼品卡转增
        /// </summary>
        public static void WeChatSubmitTransferGiftCard(out CrmAppInterface AppInterfaceData,
             WeChatTransferGiftCardCondition condition,
           AppHtml5Interface AppHtml5InterfaceData)
        {
            string strErr = string.Empty;
            // Every early return before the connection opens leaves apiStatus and info on this
            // object, so callers always get a non-null result.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            string msg = string.Empty;
            String strParameters = string.Empty;
            // The connection is closed only by the finally block below, which covers the early
            // returns inside the main try as well.
            DbConnection objConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand objCmd = objConn.CreateCommand();

            DbDataReader objDataReader = null;
            StringBuilder strSql = new StringBuilder();
            int iSeqno = 0;
            bool isBuy = false;
            try
            {
                // Opening is kept in its own try so that a connection failure returns before any
                // query is built, which is why CommandText is still empty in the log here.
                objConn.Open();
            }
            catch (Exception ex)
            {
                strErr = "微信服务处理出错";
                // The two branches differ only in the log text: for MyDbException the command text
                // is left out of msg; otherwise it is appended.
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErr;
                    msg = strErr + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErr ;
                    msg = strErr + " " + ex.Message + " " + objCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitTransferGiftCard:,time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg + "\r\n");
                return;
            }
            try
            {
                //获取unionid
                string unionid = AppHtml5InterfaceData.unionid;
                int publicid = AppHtml5InterfaceData.publicid;
                string openid = AppHtml5InterfaceData.openid;
                string sendOpenid = string.Empty;
                int vipid = 0;
                WeChatMemberCardInfo userinfo = null;
                // This call assigns AppInterfaceData through its out parameter, so from here on
                // the result object is the one it produced, and userinfo supplies the caller's
                // vipId and mobile.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out userinfo, AppHtml5InterfaceData, objCmd);
                // A positive apiStatus means the member lookup already filled in the error, so it
                // is returned as is (the finally still closes the connection).
                if (AppInterfaceData.apiStatus > 0)
                {
                    return;
                }
                // The database server's clock, not the app server's, is used for the claim
                // deadline in the SMS text.
                DateTime dbSvrTime = DbUtils.GetDbServerTime(objCmd);
                vipid = userinfo.vipId;
                DateTime cardVaildDate = DateTime.MaxValue;
                // Filled in the validation loop and read again in the transfer loop and in
                // CancelTransferCards, so every card id in the list must land here before the
                // transaction starts.
                Dictionary<int, int> dictStoreid = new Dictionary<int, int>();//<cardid,门店id>
                // Validation pass that runs before anything is written: any mismatch returns
                // without touching the database.
                for (int i = 0; i < condition.cardList.Count; i++)
                {
                    GiftCardInfo giftCardInfo = new GiftCardInfo();
                    strSql.Length = 0;
                    strSql.Append(" select A.YE,A.YXQ,A.CARDNO,A.MDID,B.HYKNAME from WX_MZKXX A,HYKDEF B");
                    strSql.Append(" where A.CARDTYPE=B.HYKTYPE   and A.CARDID=").Append(condition.cardList[i].cardId);
                    // The subquery limits the lookup to cards linked to the caller's UNIONID, so a
                    // card id owned by someone else returns no row.
                    DbUtils.SpellSqlParameter(objConn, strSql, " and A.CARDID in (select CARDID from WX_CARDXX where ", "UNIONID", "=");
                    strSql.Append(")");
                    objCmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + objCmd.CommandText + "\r\n");
                    objCmd.Parameters.Clear();
                    // The UNIONID placeholder spelled into the SQL above is bound here, after
                    // CommandText is set and just before the reader runs.
                    DbUtils.AddStrInputParameterAndValue(objCmd, 100, "UNIONID", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    objDataReader = objCmd.ExecuteReader();
                    // If no row is found, giftCardInfo keeps its constructed defaults and the card
                    // is not added to dictStoreid, so the date comparison below decides whether
                    // the request is rejected.
                    if (objDataReader.Read())
                    {
                        giftCardInfo.cardMoney = DbUtils.GetDouble(objDataReader, 0);
                        giftCardInfo.vaildDate = DbUtils.GetDateTime(objDataReader, 1);
                        giftCardInfo.cardName = DbUtils.GetString(objDataReader, 4);
                        // Dictionary.Add throws on a repeated key, so a card id listed twice ends
                        // in the outer catch with the generic service error.
                        dictStoreid.Add(condition.cardList[i].cardId, DbUtils.GetInt(objDataReader, 3));
                    }
                    objDataReader.Close();
                    objCmd.Parameters.Clear();
                    // The validity date sent by the client must equal the stored one exactly (time
                    // part included), which rejects stale or foreign card selections.
                    if (condition.cardList[i].vaildDate != giftCardInfo.vaildDate)
                    {
                        strErr = "赠送礼品卡信息有误，请返回从新选择礼品卡！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = strErr;
                        return;
                    }
                }
                //卡面状态

                //查询
                string zts = string.Empty;
                objCmd.Parameters.Clear();
                strSql.Length = 0;
                // Only the first card's face-state name is read; it goes into the SMS text for the
                // whole batch.
                strSql.Append(" select b.ZTMC from WX_MZKXX a, CARD_KMZTDEF b WHERE a.ZTID =b. ZTID and a.cardid=").Append(condition.cardList[0].cardId);
                objCmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + objCmd.CommandText + "\r\n");
                // When no state row matches, zts stays empty and the SMS simply omits it.
                objDataReader = objCmd.ExecuteReader();
                if (objDataReader.Read())
                {
                    zts = DbUtils.GetString(objDataReader, 0);
                }
                objDataReader.Close();




                //查询是否被赠送方为会员
                string phone = condition.sendPhone;
                // condition.sendPhone is overwritten with the encrypted number, while phone keeps
                // the plain text for the query below and for the SMS recipient.
                condition.sendPhone = CrmEnCryptUtils.EncSJHM(phone, objCmd);
                int toVipid = 0;
                strSql.Length = 0;
                // The OR over SJHM_ENC and SJHM matches the recipient whether the stored number is
                // encrypted or plain.
                strSql.Append(" select A.HYID from HYK_GKDA B,HYK_HYXX A  where  A.GKID=B.GKID AND (");
                DbUtils.SpellSqlParameter(objConn, strSql, "B.SJHM=", "SJHM_ENC", "");
                DbUtils.SpellSqlParameter(objConn, strSql, " or B.SJHM=", "SJHM", "");
                strSql.Append(")");
                // A positive sendVipid narrows the match to that member; otherwise the first
                // member with the phone number is taken.
                if (condition.sendVipid > 0)
                    strSql.Append(" and A.HYID=").Append(condition.sendVipid);
                objCmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + objCmd.CommandText + "\r\n");
                // Null phone values are bound as empty strings so the parameters always exist for
                // the placeholders spelled in above.
                DbUtils.AddStrInputParameterAndValue(objCmd, 100, "SJHM_ENC", condition.sendPhone ?? string.Empty, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                DbUtils.AddStrInputParameterAndValue(objCmd, 100, "SJHM", phone ?? string.Empty, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                objDataReader = objCmd.ExecuteReader();
                if (objDataReader.Read())
                {
                    toVipid = DbUtils.GetInt(objDataReader, 0);
                }
                objDataReader.Close();
                objCmd.Parameters.Clear();
                // The recipient's UNIONID is looked up only when the phone belongs to a member;
                // otherwise sendOpenid stays empty and UNIONID_TO is left out of both inserts.
                if (toVipid > 0)
                {
                    strSql.Length = 0;
                    strSql.Append(" select UNIONID from WX_HYKHYXX where HYID=").Append(toVipid);
                    objCmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + objCmd.CommandText + "\r\n");
                    objDataReader = objCmd.ExecuteReader();
                    if (objDataReader.Read())
                    {
                        sendOpenid = DbUtils.GetString(objDataReader, 0);
                    }
                    objDataReader.Close();
                }
                double totalMoney = 0.0;
                //取得一个业务序列流水
                int seqno = SeqGenerator.GetSeq("CRMDB", "CARD_ZZJL", 1);
                int transid = 0;
                if (condition.cardList != null && condition.cardList.Count > 0)
                {
                    // The block is reserved with the card count; card i uses transid - i, e.g.
                    // transid 500 with three cards gives 500, 499 and 498, and CancelTransferCards
                    // repeats the same arithmetic so each reversal carries its original's transId.
                    transid = SeqGenerator.GetSeq("CRMDB", "CARD_ZZJL_ITEM", condition.cardList.Count);
                }
                // dt is the shared ZSSJ timestamp for the header and the log row.
                DateTime dt = DbUtils.GetDbServerTime(objCmd);
                int transferCount = 0;
                // Only the database writes below are covered by this transaction; the
                // TransferCashCard calls are outside it, so they are undone separately through
                // CancelTransferCards.
                DbTransaction dbTrans = objConn.BeginTransaction(); //事务开始
                try
                {
                    objCmd.Transaction = dbTrans;
                    objCmd.Parameters.Clear();
                    strSql.Length = 0;
                    // The optional columns and their values are appended under the same three
                    // conditions in the same order; changing one list without the other misaligns
                    // the insert.
                    strSql.Append("insert into  CARD_ZZJL(JLBH,OPENID_FROM,PUBLICID_FROM,UNIONID_FROM,NAME_FROM,SJHM,ZSSJ,ZSSL,STATUS ");
                    if (!string.IsNullOrEmpty(sendOpenid))
                    {
                        strSql.Append(",UNIONID_TO");
                    }
                    if (!string.IsNullOrEmpty(condition.sendName))
                    {
                        strSql.Append(",NAME_TO");
                    }
                    if (!string.IsNullOrEmpty(condition.sendMessage))
                    {
                        strSql.Append(",ZYXX");
                    }
                    strSql.Append(")");
                    // openid and unionid are concatenated as quoted literals, while names, phone,
                    // time and message go through parameters.
                    strSql.Append(" values(").Append(seqno);
                    strSql.Append(" ,'").Append(openid).Append("'");
                    strSql.Append(" ,").Append(publicid);
                    strSql.Append(" ,'").Append(unionid).Append("'");
                    DbUtils.SpellSqlParameter(objConn, strSql, ",", "NAME_FROM", "");
                    DbUtils.SpellSqlParameter(objConn, strSql, ",", "SJHM", "");
                    DbUtils.SpellSqlParameter(objConn, strSql, ",", "ZSSJ", "");
                    strSql.Append(" ,").Append(condition.cardList.Count);
                    // The header starts with STATUS 0.
                    strSql.Append(" ,0");
                    if (!string.IsNullOrEmpty(sendOpenid))
                    {
                        strSql.Append(" ,'").Append(sendOpenid).Append("'");
                    }
                    if (!string.IsNullOrEmpty(condition.sendName))
                    {
                        DbUtils.SpellSqlParameter(objConn, strSql, ",", "NAME_TO", "");
                    }
                    if (!string.IsNullOrEmpty(condition.sendMessage))
                    {
                        DbUtils.SpellSqlParameter(objConn, strSql, ",", "ZYXX", "");
                    }
                    strSql.Append(" )");
                    objCmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + objCmd.CommandText + "\r\n");
                    // The header's NAME_FROM is the nickname followed by the caller's mobile,
                    // while the log row below stores the nickname alone; the column is bound with
                    // a size of 50.
                    DbUtils.AddStrInputParameterAndValue(objCmd, 50, "NAME_FROM",
                        condition.nickName + userinfo.mobile, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    DbUtils.AddStrInputParameterAndValue(objCmd, 100, "SJHM", condition.sendPhone ?? string.Empty, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    DbUtils.AddDatetimeInputParameterAndValue(objCmd, "ZSSJ", dt);
                    if (!string.IsNullOrEmpty(condition.sendName))
                        DbUtils.AddStrInputParameterAndValue(objCmd, 50, "NAME_TO", condition.sendName, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    if (!string.IsNullOrEmpty(condition.sendMessage))
                        DbUtils.AddStrInputParameterAndValue(objCmd, 200, "ZYXX", condition.sendMessage, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    objCmd.ExecuteNonQuery();
                    //流水记录
                    objCmd.Parameters.Clear();
                    strSql.Length = 0;
                    // The log row mirrors the header but has no STATUS and no ZYXX column, so only
                    // two optional columns are kept in step here.
                    strSql.Append("insert into  CARD_ZZJL_LS(JLBH,OPENID_FROM,PUBLICID_FROM,UNIONID_FROM,NAME_FROM,SJHM,ZSSJ,ZSSL ");
                    if (!string.IsNullOrEmpty(sendOpenid))
                        strSql.Append(",UNIONID_TO");
                    if (!string.IsNullOrEmpty(condition.sendName))
                        strSql.Append(",NAME_TO");
                    strSql.Append(")");
                    strSql.Append(" values(").Append(seqno);
                    strSql.Append(" ,'").Append(openid).Append("'");
                    strSql.Append(" ,").Append(publicid);
                    strSql.Append(" ,'").Append(unionid).Append("'");
                    DbUtils.SpellSqlParameter(objConn, strSql, ",", "NAME_FROM", "");
                    DbUtils.SpellSqlParameter(objConn, strSql, ",", "SJHM", "");
                    DbUtils.SpellSqlParameter(objConn, strSql, ",", "ZSSJ", "");
                    strSql.Append(" ,").Append(condition.cardList.Count);
                    if (!string.IsNullOrEmpty(sendOpenid))
                        strSql.Append(" ,'").Append(sendOpenid).Append("'");
                    if (!string.IsNullOrEmpty(condition.sendName))
                        DbUtils.SpellSqlParameter(objConn, strSql, ",", "NAME_TO", "");
                    strSql.Append(" )");
                    objCmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + objCmd.CommandText + "\r\n");
                    // Parameters are added in the same order as their placeholders in the SQL,
                    // which matters for providers that bind by position.
                    DbUtils.AddStrInputParameterAndValue(objCmd, 50, "NAME_FROM",
                        condition.nickName, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    DbUtils.AddStrInputParameterAndValue(objCmd, 100, "SJHM", condition.sendPhone ?? string.Empty, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    DbUtils.AddDatetimeInputParameterAndValue(objCmd, "ZSSJ", dt);
                    if (!string.IsNullOrEmpty(condition.sendName))
                        DbUtils.AddStrInputParameterAndValue(objCmd, 50, "NAME_TO", condition.sendName, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    objCmd.ExecuteNonQuery();
                    int storeid = 0;
                    // Per-card transfer: the external balance move comes first, then the item row
                    // and the status change; the loop stops at the first failure with strErr set.
                    for (int i = 0; i < condition.cardList.Count; i++)
                    {
                        // This indexer throws if the card never got a row in the validation pass;
                        // that cannot happen here, because such a card already failed the date
                        // check.
                        storeid = dictStoreid[condition.cardList[i].cardId];
                        string applicationId = string.Empty;
                        // Type 1 with procType 13 marks the incoming transfer; CancelTransferCards
                        // sends the same fields with Type 3 to reverse it.
                        CRM_VIP_CASHCARDTRANSFER_P pf = new CRM_VIP_CASHCARDTRANSFER_P()
                        {
                            vipId = condition.cardList[i].cardId,
                            Type = 1,//收入
                            procType = 13,
                            balance = condition.cardList[i].cardMoney,
                            billId = seqno,
                            Note = "微信礼品卡转增",
                            storeId = storeid,
                            transId = transid - i
                        };
                        // strErr receives this call's message whether or not it succeeds, and any
                        // non-empty value left after the loop is treated as an error below.
                        bool succ = TELVOTIXProc.TransferCashCard(pf, out applicationId, out strErr);
                        if (!succ)
                        {
                            if (string.IsNullOrEmpty(strErr))
                            {
                                strErr = "转赠失败";
                            }
                            break;
                        }
                        // isBuy and transferCount record external transfers that have already
                        // happened; they are raised before the database writes for the card, so a
                        // later failure on the same card still reverses it.
                        isBuy = true;
                        transferCount++;
                        objCmd.Parameters.Clear();
                        strSql.Length = 0;
                        // The validity date is stored without its time part.
                        strSql.Append("insert into  CARD_ZZJLITEM(JLBH,CARDID,YXQ,MZJE) ");
                        strSql.Append(" values(").Append(seqno);
                        strSql.Append(" ,").Append(condition.cardList[i].cardId);
                        DbUtils.SpellSqlParameter(objConn, strSql, ",", "YXQ", "");
                        strSql.Append(" ,").Append(condition.cardList[i].cardMoney);
                        strSql.Append(" )");
                        objCmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + objCmd.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(objCmd, "YXQ", condition.cardList[i].vaildDate.Date);
                        // Zero affected rows is treated as a failure even without an exception.
                        if (objCmd.ExecuteNonQuery() == 0)
                        {
                            strErr = "写入转增记录详情有误！";
                            break;
                        }
                        //修改主表的状态
                        objCmd.Parameters.Clear();
                        strSql.Length = 0;
                        // -2 marks the card as being transferred, and a positive cardImgId also
                        // swaps the card face id.
                        strSql.Append(" update WX_MZKXX set STATUS=-2");//STATUS修改成-2 转让中
                        if (condition.cardImgId > 0)
                            strSql.Append(" ,KMID= ").Append(condition.cardImgId);

                        // The STATUS=0 guard lets only cards in the normal state move to -2, so a
                        // card already in transfer, or one changed since validation, updates no
                        // row and aborts the batch.
                        strSql.Append(" where STATUS=0 and CARDID= ").Append(condition.cardList[i].cardId);//STATUS=0正常
                        objCmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + objCmd.CommandText + "\r\n");
                        // Zero affected rows is treated as a failure even without an exception.
                        if (objCmd.ExecuteNonQuery() == 0)
                        {
                            strErr = "礼品卡状态有误，请返回从新选择礼品卡！";
                            break;
                        }
                        // totalMoney sums the amounts sent by the client, e.g. cards of 100 and 50
                        // give 150 in the SMS text.
                        totalMoney += condition.cardList[i].cardMoney;
                        cardVaildDate = condition.cardList[i].vaildDate.Date;
                    }
                    // The SMS is sent only when every card got through; it runs while the
                    // transaction is still open.
                    if (strErr.Length == 0)
                    {
                        string phoneStr = string.Empty;
                        string phone1 = string.Empty;
                        #region 购买成功发送短信
                        objCmd.Parameters.Clear();
                        strSql.Length = 0;
                        // The sender's stored phone number is read by vipid and decrypted.
                        strSql.Append("SELECT SJHM FROM HYK_GRXX WHERE HYID=").Append(vipid);
                        objCmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + objCmd.CommandText + "\r\n");
                        objDataReader = objCmd.ExecuteReader();
                        if (objDataReader.Read())
                        {
                            phoneStr = DbUtils.GetString(objDataReader, 0);
                        }
                        objDataReader.Close();
                        phone1 = CrmEnCryptUtils.DecSJHM(phoneStr, objCmd);
                        // The customer-service phone from this config is filled into the {0}
                        // placeholder of the message.
                        CrmConfig bfconfig = CrmPubUtils.GetWechatBfconfig(objCmd);
                        //发送消息
                        SendShortCode sendShortCode = new SendShortCode();
                        // The SMS goes to the plain recipient phone that was kept before
                        // encryption.
                        sendShortCode.Mobile = phone;
                        // Substring(7, 4) takes characters 8 to 11 of the sender's mobile, e.g.
                        // the last four digits of an 11-digit number, and throws if the string is
                        // shorter than 11 characters. The claim deadline is one day after the
                        // database time.
                        string msgStr = string.Format("手机尾号为" + userinfo.mobile.Substring(7, 4) + "的账户赠送您" +
                            zts + condition.cardList.Count().ToString() + "张，合计" + totalMoney.ToString()
                            + "元，请于" + dbSvrTime.AddDays(1).ToString("yyyy-MM-dd") +
                            " 前领取,如果您不是本公司会员，请您到微信小程序完成注册领取。客服电话：{0}。", bfconfig.customPhone);
                        sendShortCode.message = msgStr;
                        sendShortCode.Content = msgStr;
                        sendShortCode.messageType = 1;
                        ICrmBLL bLL = new ICrmBLL();
                        bool bSuccess = false; ;
                        // On success strErr is cleared; on failure it keeps the sender's message,
                        // and a non-empty one rolls back the whole transfer below.
                        bSuccess = bLL.SendVerifycode(sendShortCode, out strErr);
                        if (bSuccess)
                        {
                            strErr = string.Empty;
                        }
                        #endregion
                    }
                    // Either a card step or the SMS left a message, so the database writes are
                    // undone; the external transfers are reversed only if at least one was made.
                    if (strErr.Length > 0)
                    {
                        dbTrans.Rollback();
                        // On this path the error is reported by the code after the finally block,
                        // with apiStatus 1 and info set from strErr.
                        if (isBuy)
                        {
                            CancelTransferCards(condition, dictStoreid, seqno, transid, transferCount);

                        }
                    }
                    else
                    {
                        // iSeqno stays 0 on every failure path and becomes the record number only
                        // here.
                        iSeqno = seqno;
                        dbTrans.Commit();
                        AppInterfaceData.apiStatus = 0;
                        // This text is replaced by iSeqno at the end of the method, so a
                        // successful caller receives the record number in data.
                        AppInterfaceData.data = "转增成功！";
                    }
                }
                catch (Exception ex)
                {

                    // An exception inside the transaction rolls back and reverses the
                    // transferCount external transfers made so far, whether or not isBuy was set.
                    dbTrans.Rollback();
                    CancelTransferCards(condition, dictStoreid, seqno, transid, transferCount);
                    strErr = "微信服务处理出错";
                    if (ex is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = strErr;
                        msg = strErr + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = strErr ;
                        msg = strErr + " " + ex.Message + " " + objCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitTransferGiftCard:time=" + DateTime.Now.ToString() + "\r\n" + msg + "\r\n");
                    return;
                }

            }
            catch (Exception ex)
            {
                // Reached by errors before the transaction starts, such as query failures, a
                // repeated card id, or a null card list, and by anything thrown from the inner
                // catch.
                strErr = "微信服务处理出错";
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErr;
                    msg = strErr + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strErr ;
                    msg = strErr + " " + ex.Message + " " + objCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitTransferGiftCard:time=" + DateTime.Now.ToString() + "\r\n" + msg + "\r\n");
                return;
            }
            finally
            {
                // Runs on every exit from the main try, including the early returns and the catch
                // returns.
                objConn.Close();
            }
            // Only the rollback path and the success path reach this point; non-empty strErr turns
            // the result into an error.
            if (strErr.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = strErr;
            }
            // data always ends as iSeqno here, which is 0 unless the commit succeeded.
            AppInterfaceData.data = iSeqno;
        }

        /// <summary>
        /// Reverses the first count external transfers, in list order, with the same billId and
        /// transId values the forward loop used.
        /// </summary>
        private static void CancelTransferCards(WeChatTransferGiftCardCondition condition, Dictionary<int, int> dictStoreid, int seqno, int transid, int count)
        {
            string applicationId = string.Empty;
            string r_message = string.Empty;
            // The forward loop stops at its first failure, so the first count cards are exactly
            // the ones whose external transfer succeeded.
            for (int i = 0; i < count; i++)
            {
                // Type 3 marks the reversal; the balance, store and transId match the forward call
                // for the same index.
                CRM_VIP_CASHCARDTRANSFER_P pf = new CRM_VIP_CASHCARDTRANSFER_P()
                {
                    vipId = condition.cardList[i].cardId,
                    Type = 3,
                    procType = 13,
                    balance = condition.cardList[i].cardMoney,
                    billId = seqno,
                    Note = "微信礼品卡转增取消",
                    storeId = dictStoreid[condition.cardList[i].cardId],
                    transId = transid - i
                };
                // A failed reversal is only written to the error log and the loop goes on to the
                // next card; the caller is not told.
                if (!TELVOTIXProc.TransferCashCard(pf, out applicationId, out r_message))
                {
                    CrmPubUtils.WriteErrorLog("WeChatSubmitTransferGiftCard:time=" + DateTime.Now.ToString() + "\r\n回退失败：" + pf.vipId + " " + r_message + "\r\n");
                }
            }
        }
    }
}
