/*
 * Replays pending WeChat-side records into the CRM through two static routines that follow one
 * pattern: open a "CRMDB" connection, read a batch of rows into memory, close the reader, then
 * handle each row with the same reused command. Both report through a freshly built
 * CrmAppInterface out parameter, setting apiStatus to 1 and info to a message on failure. The
 * coupon routine sends each WX_ORDERTOCRM row to ICrmBLL.UpdateVipCoupon and deletes the row only
 * after success. The gift card routine builds cards for paid purchase rows, writes card,
 * balance-flow and link rows, marks the purchase status 2, and then sends an SMS.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using BravaLia.Pub;

namespace BravaLia.Crm.AppServer
{
    public class WeChatCompensateProc
    {
        /// <summary>
        /// 微信卡券补偿
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatCouponCompensate(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string Info = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            // The timestamp is set before any database work, so error replies carry it too.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string error = string.Empty;

            // The connection is closed in the finally below; a failed Open is caught on its own so
            // the caller gets apiStatus 1 rather than an exception.
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                try
                {
                    conn.Open();
                }
                catch (Exception exp)
                {
                    Info = "微信服务处理出错";
                    // A MyDbException is logged with its message only; any other exception also
                    // logs the command text.
                    if (exp is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Info;
                        error = Info + " " + exp.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Info;
                        error = Info + " " + exp.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatCouponCompensate:time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + error + "\r\n");
                    // Returning here skips setting data, but the outer finally still closes the
                    // connection.
                    return;
                }

                List<Crm_UpdateCoupon_P> CouponList = new List<Crm_UpdateCoupon_P>();
                // billIds runs in parallel with CouponList: both are appended in the same loop
                // pass, so index j in one matches index j in the other when the delete is built.
                List<int> billIds = new List<int>();
                sql.Length = 0;
                sql.Append(" SELECT BILLID,ORDERNO,VIPID,COUPONTYPE,PROMOTIONID,COUPONMONEY,COUPONENDTIME,  ");
                // WHERE 1=1 lets a cap be appended. MYSQL gets LIMIT 150; any other system name
                // gets AND ROWNUM <=150. Rows beyond the cap wait for a later call.
                sql.Append(" STORECODE,CASHIER,BRIEF  FROM WX_ORDERTOCRM  WHERE  1=1   ").Append(DbUtils.GetDbSystemName(conn) == "MYSQL" ? "LIMIT 150" : "AND ROWNUM <=150   ");
                cmd.CommandText = sql.ToString();
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    Crm_UpdateCoupon_P vipCouponInfo = new Crm_UpdateCoupon_P();
                    // Columns are read by ordinal, so they must follow the SELECT list: BILLID at
                    // 0 goes to billIds, and ORDERNO through BRIEF at 1 to 9 fill the coupon
                    // object.
                    vipCouponInfo.orderNo = DbUtils.GetString(reader, 1);
                    vipCouponInfo.vipId = DbUtils.GetInt(reader, 2);
                    vipCouponInfo.couponType = DbUtils.GetInt(reader, 3);
                    vipCouponInfo.promotionId = DbUtils.GetInt(reader, 4);
                    vipCouponInfo.couponMoney = DbUtils.GetDouble(reader, 5);
                    vipCouponInfo.couponEndTime = DbUtils.GetString(reader, 6);

                    vipCouponInfo.storecode = DbUtils.GetString(reader, 7);
                    vipCouponInfo.cashier = DbUtils.GetString(reader, 8);
                    vipCouponInfo.brief = DbUtils.GetString(reader, 9);
                    CouponList.Add(vipCouponInfo);
                    billIds.Add(DbUtils.GetInt(reader, 0));
                }
                // The reader is closed before the same command is reused for the deletes below.
                reader.Close();
                ICrmBLL iCrmI = new ICrmBLL();
                for (int j = 0; j < CouponList.Count; j++)
                {
                    bool ok = false;
                    // Info is overwritten by every call, so after the loop it holds only the
                    // message from the last coupon.
                    ok = iCrmI.UpdateVipCoupon(CouponList[j], out Info);

                    // A failed update is logged and its row is left in WX_ORDERTOCRM, so a later
                    // call reads it again.
                    if (!ok)//调crm接口更新卡券
                    {
                        CrmPubUtils.WriteErrorLog("WeChatCouponCompensate:time=" + System.DateTime.Now.ToLongTimeString() + "单号：" + CouponList[j].orderNo + " 更新失败！\r\n " + Info + "\r\n");
                        continue;
                    }
                    // Parameters are cleared before each delete so none from the previous
                    // iteration carry over. The row is matched on ORDERNO, BILLID and COUPONTYPE
                    // together.
                    cmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" delete from WX_ORDERTOCRM ");
                    sql.Append(" where   ORDERNO = ");
                    DbUtils.SpellSqlParameter(cmd.Connection, sql, "", "ORDERNO");
                    sql.Append(" and BILLID = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "BILLID"));
                    sql.Append(" and COUPONTYPE = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "COUPONTYPE"));
                    cmd.CommandText = sql.ToString();
                    // ORDERNO is bound as a string of size 60, passing the configured charset
                    // flag.
                    DbUtils.AddStrInputParameterAndValue(cmd, 60, "ORDERNO", CouponList[j].orderNo, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    DbUtils.AddIntInputParameterAndValue(cmd, "BILLID", billIds[j]);
                    DbUtils.AddIntInputParameterAndValue(cmd, "COUPONTYPE", CouponList[j].couponType);
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                }
            }
            finally
            {
                conn.Close();
            }
            // This checks only the message left by the last UpdateVipCoupon call, not the earlier
            // rows.
            if (Info.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = Info;
            }

            // data is set even when apiStatus was set to 1 above.
            AppInterfaceData.data = "处理成功！";
        }

        /// <summary>
        /// 微信礼品卡下单
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        private static void WeChatGiftCardCompensate(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string Info = string.Empty;
            string error = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                try
                {
                    conn.Open();
                }
                catch (Exception exp)
                {
                    Info = "微信服务处理出错";
                    if (exp is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Info;
                        error = Info + " " + exp.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Info;
                        error = Info + " " + exp.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatCouponCompensate:time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + error + "\r\n");
                    return;
                }
                // One server timestamp is taken per call and reused for the account date, JKRQ
                // (date part only), DJSJ and CLSJ, so every card in a run shares it.
                DateTime now = BravaLia.Pub.DbUtils.GetDbServerTime(cmd);
                List<giftCardCompensate> list = new List<giftCardCompensate>();
                sql.Length = 0;
                // Ordinals below follow this list: a.HYKTYPE, aliased CARTYPE at 6, becomes
                // cardType, while b.HYKTYPE at 11 becomes vipType.
                sql.Append(" select a.JLBH,a.GZBH,a.MZJE,a.GMSL,a.KMID,a.LBID,a.HYKTYPE as CARTYPE,a.GMZJE,a.SFZJE,b.HYID,b.HYK_NO,b.HYKTYPE,b.UNIONID,b.PUBLICID,a.MZID,a.ZSJE,a.ZTID,f.ZTMC,h.SJHM,b.OPENID,a.CODE ");
                sql.Append(" from CARD_GMJL a,WX_PAYJL b,CARD_KMZTDEF f,HYK_HYXX x,HYK_GKDA h");
                sql.Append(" where a.CODE=b.CODE and a.ZTID=f.ZTID and b.HYID=X.HYID AND X.GKID=h.GKID");
                sql.Append(" and b.STATUS=1 AND a.STATUS<>2");
                cmd.CommandText = sql.ToString();
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    giftCardCompensate CardChannelinfo = new giftCardCompensate();
                    CardChannelinfo.seq = DbUtils.GetInt(reader, 0);
                    CardChannelinfo.billId = DbUtils.GetInt(reader, 1);
                    CardChannelinfo.cardMoney = DbUtils.GetDouble(reader, 2);
                    CardChannelinfo.cardQuantity = DbUtils.GetInt(reader, 3);
                    CardChannelinfo.cardImgId = DbUtils.GetInt(reader, 4);
                    CardChannelinfo.giftGroupId = DbUtils.GetInt(reader, 5);
                    CardChannelinfo.cardType = DbUtils.GetInt(reader, 6);
                    CardChannelinfo.amount = DbUtils.GetDouble(reader, 7);
                    CardChannelinfo.payAmount = DbUtils.GetDouble(reader, 8);
                    CardChannelinfo.vipId = DbUtils.GetInt(reader, 9);
                    CardChannelinfo.vipNumber = DbUtils.GetString(reader, 10);
                    CardChannelinfo.vipType = DbUtils.GetInt(reader, 11);
                    CardChannelinfo.unionId = DbUtils.GetString(reader, 12);
                    CardChannelinfo.publicId = DbUtils.GetInt(reader, 13);
                    CardChannelinfo.faceId = DbUtils.GetInt(reader, 14);
                    CardChannelinfo.getGiveMoney = DbUtils.GetDouble(reader, 15);
                    CardChannelinfo.kindId = DbUtils.GetInt(reader, 16);
                    CardChannelinfo.mc = DbUtils.GetString(reader, 17);
                    CardChannelinfo.sjhm = DbUtils.GetString(reader, 18);
                    CardChannelinfo.openId = DbUtils.GetString(reader, 19);
                    CardChannelinfo.code = DbUtils.GetString(reader, 20);
                    list.Add(CardChannelinfo);
                }

                // The reader is closed before the per-row queries reuse cmd.
                reader.Close();

                foreach (giftCardCompensate it in list)
                {
                    // Info is reset per purchase so the SMS check below sees only this row's
                    // outcome.
                    Info = string.Empty;
                    // The lookup always starts from the configured storeId, so every purchase in a
                    // run uses the same store. If WX_MDDY joined to MDDY has no match, curMdDm
                    // stays empty and the row is skipped.
                    int curMdId = CrmAppServerPlatform.Config.storeId;
                    string curMdDm = string.Empty;
                    cmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append("SELECT W.MDID,M.MDDM,M.SHDM FROM WX_MDDY W,MDDY M WHERE W.MDID=M.MDID");
                    sql.Append(" AND W.MDID=").Append(curMdId);
                    cmd.CommandText = sql.ToString();
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        curMdId = DbUtils.GetInt(reader, 0);
                        // MDDM is read with the charset flag and a length of 60.
                        curMdDm = DbUtils.GetString(reader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                    }
                    reader.Close();

                    // apiStatus is never set back to 0 anywhere in this method, so one skipped row
                    // marks the whole reply as failed even if later rows succeed.
                    if (string.IsNullOrEmpty(curMdDm))
                    {
                        Info = "发卡门店不存在门店代码！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Info;
                        continue;
                    }
                    double cashAmount = 0;
                    int cashIcrement = 0;
                    SendShortCode info;
                    // Every row that reaches this point has an empty Info, since Info was reset
                    // above and the store check continues on failure.
                    if (Info.Length == 0)
                    {
                        int crmRetCode = -1;
                        BravaLia.Crm.TelvoTix.CRM_VIP_CONFIRMBUILDGIFTCASHCARD_R confirmReturn = null;
                        BravaLia.Crm.TelvoTix.CRM_VIP_PREPAREBUILDGIFTCASHCARD_P prepareParm = new BravaLia.Crm.TelvoTix.CRM_VIP_PREPAREBUILDGIFTCASHCARD_P();
                        prepareParm.storeCode = curMdDm; //StoreCode,
                        prepareParm.orderBillId =it.code; //Code,
                        prepareParm.cashier = null;//Cashier,
                        prepareParm.accountDate = now.ToString("yyyy-MM-dd"); //AccountDate,
                        prepareParm.billMoney = it.amount; //BillMoney,
                        // The discount is the gap between the total and the amount paid; for
                        // example, amount 500 and payAmount 450 give discMoney 50.
                        prepareParm.discMoney = it.amount - it.payAmount; //DiscMoney,
                        prepareParm.Note = "微信购买,生成礼品卡"; //Note,
                        // Each purchase becomes one sell item: cardQuantity cards of type
                        // cardType, each with face value cardMoney, for example 3 cards of 100.
                        prepareParm.cashCardSellItems = new List<BravaLia.Crm.TelvoTix.CRM_VIP_PREPAREBUILDGIFTCASHCARD_P_item>();
                        prepareParm.cashCardSellItems.Add(new BravaLia.Crm.TelvoTix.CRM_VIP_PREPAREBUILDGIFTCASHCARD_P_item
                        {
                            CardTypeID = it.cardType,
                            Amount = it.cardMoney,
                            CardCount = it.cardQuantity,
                        });
                        // On failure a default message is filled in if Info came back empty, and
                        // the row is skipped unchanged, so a later call tries it again.
                        bool flag = BravaLia.Crm.TelvoTix.TELVOTIXProc.BuildGiftCashCardsell(prepareParm, out crmRetCode, out confirmReturn, out Info);

                        if (!flag)
                        {
                            if (String.IsNullOrEmpty(Info))
                            {
                                Info = "存礼品卡失败，使用线程退款";
                            }
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = Info;
                            continue;
                        }
                        // A successful call that returns no cards is also skipped; this guards the
                        // foreach below against a null list.
                        if ((confirmReturn.CashCards == null) || (confirmReturn.CashCards.Count == 0))
                        {
                            Info = "存礼品卡失败，无卡返回";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = Info;
                            continue;
                        }

                        Log_Error.Error("crm返回微信礼品卡建卡存款", "微信礼品卡建卡存款-conn.Open", crmRetCode, Newtonsoft.Json.JsonConvert.SerializeObject(confirmReturn));


                        // Four inserts run per returned card. cashIcrement ends as the card count
                        // and cashAmount as the last card's Balance, and both feed the SMS; for
                        // example, three cards with a balance of 100 give "100元3张".
                        foreach (var CashCard in confirmReturn.CashCards)
                        {
                            cashIcrement = confirmReturn.CashCards.Count();
                            Log_Error.Error("crm返回微信礼品卡建卡存款22", "微信礼品卡建卡存款-conn.Open", CashCard.CardId, CashCard);
                            cashAmount = CashCard.Balance;
                            cmd.Parameters.Clear();
                            sql.Length = 0;

                            // Values go by position: CardId, CARDNO (CardCode), CardTypeId,
                            // CARDNAME, vipId, cardMoney, Balance, 0, 0, JKRQ, YXQ, DJSJ, userid,
                            // DJRMC (username), cardImgId, curMdId, STATUS 0, CARDIMG, kindId.
                            // Numbers are concatenated and strings and dates are bound, so the
                            // order of Append and SpellSqlParameter calls must match the column
                            // list.
                            sql.Append("insert into  WX_MZKXX(CARDID,CARDNO,CARDTYPE,CARDNAME,HYID,QCYE,YE,QCZKJE,ZKJE,JKRQ,YXQ,DJSJ,DJR,DJRMC,KMID,MDID,STATUS,CARDIMG,ZTID) ");
                            sql.Append(" values(").Append(CashCard.CardId);
                            DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "CARDNO");
                            sql.Append(" ,").Append(CashCard.CardTypeId);
                            DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "CARDNAME");
                            sql.Append(" ,").Append(it.vipId);
                            sql.Append(" ,").Append(it.cardMoney);
                            sql.Append(" ,").Append(CashCard.Balance);
                            sql.Append(" ,").Append("0");
                            sql.Append(" ,").Append("0");
                            DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "JKRQ");
                            DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "YXQ");
                            DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "DJSJ");
                            sql.Append(" ,").Append(CrmAppServerPlatform.Config.userid);
                            DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "DJRMC");
                            sql.Append(" ,").Append(it.cardImgId);
                            sql.Append(" ,").Append(curMdId);
                            sql.Append(" ,0");
                            DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "CARDIMG");
                            sql.Append(" ,").Append(it.kindId);
                            sql.Append(" )");
                            cmd.CommandText = sql.ToString();

                            AddStrParameter(cmd, "CARDNO", CashCard.CardCode);
                            AddStrParameter(cmd, "CARDNAME", CashCard.CardTypeName);
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "JKRQ", now.Date);
                            // DateTime.Parse throws on an unreadable validDate, and the outer
                            // catch then ends the remaining batch.
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "YXQ", DateTime.Parse(CashCard.validDate));
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", now);
                            DbUtils.AddStrInputParameterAndValue(cmd, 40, "DJRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            AddStrParameter(cmd, "CARDIMG", it.cardimg);
                            cmd.ExecuteNonQuery();
                            Log_Error.Error("写礼品卡绑定信息", "sql=", sql.ToString(), it.code);
                            //余额处理 生成余额处理流水
                            int iLsh1 = SeqGenerator.GetSeq("CRMDB", "WX_MZK_JEZCLJL", 1);
                            int type = 0;
                            string remark = "微信礼品卡建卡存款";
                            cmd.Parameters.Clear();
                            sql.Length = 0;
                            // Values go by position: sequence, CardId, CLSJ, type 0, billId,
                            // curMdId, ZY remark, rounded Balance, 0, Balance, HYK_NO (CardCode),
                            // UNIONID, OPENID, publicId, and BILLID (SellBillId as a string).
                            sql.Append("insert into WX_MZK_JEZCLJL(JYBH,CARDID,CLSJ,CLLX,JLBH,MDID,ZY,JFJE,DFJE,YE,HYK_NO,UNIONID,OPENID,PUBLICID,BILLID) ");
                            sql.Append(" values(").Append(iLsh1);
                            sql.Append(",").Append(CashCard.CardId);
                            DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "CLSJ");
                            sql.Append(" ,").Append(type);
                            sql.Append(" ,").Append(it.billId);
                            sql.Append(" ,").Append(curMdId);
                            DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "ZY");
                            // The database rounds the concatenated balance to two places; for
                            // example, 100.456 is stored as 100.46.
                            sql.Append(" ,round(").Append(CashCard.Balance).Append(",2)");
                            sql.Append(" ,0");
                            sql.Append(" ,").Append(CashCard.Balance);
                            DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "HYK_NO");
                            DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "UNIONID");
                            DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "OPENID");
                            sql.Append(" ,").Append(it.publicId);
                            DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "BILLID");
                            sql.Append(" )");
                            cmd.CommandText = sql.ToString();
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "CLSJ", now);
                            DbUtils.AddStrInputParameterAndValue(cmd, 40, "ZY", remark, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            AddStrParameter(cmd, "HYK_NO", CashCard.CardCode);
                            AddStrParameter(cmd, "UNIONID", it.unionId);
                            AddStrParameter(cmd, "OPENID", it.openId);
                            AddStrParameter(cmd, "BILLID", Convert.ToString(confirmReturn.SellBillId));
                            cmd.ExecuteNonQuery();


                            //记录
                            cmd.Parameters.Clear();
                            sql.Length = 0;
                            // Links the member's unionId and publicId to the new card.
                            sql.Append("insert into  WX_CARDXX(UNIONID,CARDID,PUBLICID) ");
                            sql.Append(" values(");
                            DbUtils.SpellSqlParameter(cmd.Connection, sql, "", "UNIONID");
                            sql.Append(" ,").Append(CashCard.CardId);
                            sql.Append(" ,").Append(it.publicId);
                            sql.Append(" )");
                            cmd.CommandText = sql.ToString();
                            AddStrParameter(cmd, "UNIONID", it.unionId);
                            cmd.ExecuteNonQuery();


                            cmd.Parameters.Clear();
                            sql.Length = 0;
                            // Records one row per card, tying the purchase's JLBH (seq) to the
                            // card ID.
                            sql.Append("insert into  CARD_GMJL_KHXX(JLBH,CARDID) ");
                            sql.Append(" values(").Append(it.seq);
                            sql.Append(" ,").Append(CashCard.CardId);
                            sql.Append(" )");
                            cmd.CommandText = sql.ToString();
                            cmd.ExecuteNonQuery();
                        }
                        //更改流水
                        cmd.Parameters.Clear();
                        sql.Length = 0;
                        // The purchase moves to 2 only if it is still at STATUS 0. Because the
                        // selection excludes only 2, this update is what keeps a finished purchase
                        // out of later runs.
                        sql.Append("update  CARD_GMJL set STATUS=2 ");
                        sql.Append(" where JLBH=").Append(it.seq);
                        sql.Append(" and CODE=");
                        DbUtils.SpellSqlParameter(cmd.Connection, sql, "", "CODE");
                        sql.Append(" and STATUS=0");
                        cmd.CommandText = sql.ToString();
                        AddStrParameter(cmd, "CODE", it.code);
                        cmd.ExecuteNonQuery();
                    }
                    //发送短信
                    info = new SendShortCode();
                        // Only rows that were not skipped reach this point, and the SMS is sent
                        // only when a mobile is stored and the row left no error message.
                        if (it.sjhm.Length > 0 && !(Info.Length > 0))
                        {
                            try
                            {
                                CrmConfig configInfo = CrmPubUtils.GetWechatBfconfig(cmd);
                                // The stored mobile is decrypted with CrmEnCryptUtils.DESDecrypt
                                // before it is used.
                                info.Mobile = CrmEnCryptUtils.DESDecrypt(it.sjhm, "XXXXXXXX");
                                Log_Error.Error("短信", "手机号", info.Mobile, it.code);
                                // Substring(7, 4) takes the four characters after the first seven,
                                // which are the last four digits of an 11-digit number. A shorter
                                // number throws, and the catch below records that as a failure.
                                string message = string.Format("您手机尾号为" + info.Mobile.Substring(7, 4) + "的账户已成功购买" + it.mc + cashAmount.ToString() + "元" + cashIcrement.ToString() + "张，祝您生活愉快，客服电话：{0}。", configInfo.customPhone);
                                info.message = message;
                                info.Content = message;
                                info.messageType = 1;
                                ICrmBLL iCrmI = new ICrmBLL();
                                bool ok1 = false;
                                // The send result is only logged: Info is cleared on success and
                                // on failure alike, so a failed SMS does not mark the reply as
                                // failed.
                                ok1 = iCrmI.SendVerifycode(info, out Info);
                                if (ok1)
                                {
                                    Log_Error.Error("短信", "结束", "发送成功", it.code);
                                    Info = string.Empty;
                                }
                                else
                                {
                                    Log_Error.Error("短信", "发送失败=" + info.Mobile, Info, it.code);
                                    Info = string.Empty;
                                }
                            }
                            catch (Exception exp)
                            {
                                Log_Error.Error("短信", "发送失败=" + info.Mobile, exp.Message, it.code);
                                // An exception keeps its message in Info, but the next purchase
                                // resets Info, so only a failure on the last row reaches the final
                                // check.
                                Info = exp.Message;
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = Info;
                            }

                        }
                        else
                        {
                            Log_Error.Error("短信", "手机号", "为空未发送", it.code);
                        }
                }
            }
            catch (Exception exp)
            {
                // Any exception in the batch body lands here, ends processing of the remaining
                // purchases and returns without setting data; finally still closes the connection.
                Info = "微信服务处理出错";
                if (exp is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Info;
                    error = Info + " " + exp.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Info;
                    error = Info + " " + exp.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatCouponCompensate:time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + error + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }
            // Info reflects only the last purchase that was processed.
            if (Info.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = Info;
            }
            AppInterfaceData.data = "处理成功！";
        }

        /// <summary>
        /// Sizes a string parameter to its value's length, with a minimum of 1, so null or empty
        /// values still get a valid size; for example, "ABC" gives 3 and null gives 1.
        /// </summary>
        private static void AddStrParameter(DbCommand cmd, string name, string value)
        {
            int size = Math.Max(value == null ? 0 : value.Length, 1);
            DbUtils.AddStrInputParameterAndValue(cmd, size, name, value, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
        }
    }
}
