/*
 * Handles requests from WeChat members: confirming and cancelling gift-card transfer records,
 * listing those records, and setting or reading a fingerprint-pay flag. It also keeps per-activity
 * and per-user purchase counters for electronic gift cards, and derives an encryption key from a
 * project code. The request handlers all follow one pattern. Each opens a CRMDB connection,
 * resolves the member with PromProc.FindVipBaseInformation and runs plain SQL through a single
 * DbCommand. It reports through the CrmAppInterface out parameter: any exception is logged and
 * becomes ExecSqlFail, and the connection is closed in finally. The limit helpers work on the
 * caller's open DbCommand and keep two counters, XDSL and PAYSL, in WX_BUYGIFTCARD_LIMIT (per bill
 * and face id) and WX_BUYGIFTCARD_LIMIT_HY (per unionid): one helper reads them against the rule's
 * caps, one adds a quantity (creating the row when missing) and one takes it back off.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Data;
using System.Data.Common;
using BravaLia.Pub;
using BravaLia.Crm;

namespace BravaLia.Crm.AppServer
{
    public partial class WeChatBuyGiftCardProc
    {

        /// <summary>
        /// 储值赠送转储值确认
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="reqData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void ComfirmGiftCardTransVip(out CrmAppInterface AppInterfaceData, WeChatSubmitGift reqData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // apiErrorInfo also decides the final reply. After the finally block, any non-empty
            // value turns the reply into ExecSqlFail. That includes text that ConfirmGiftCardTrans
            // hands back through its out parameter even when it returns true.
            string apiErrorInfo = string.Empty;
            string WriteErrorString = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string unionId = string.Empty;
            // The command is created before Open so the open-failure handler can log its
            // CommandText. Nothing has been assigned to it yet, so that log line carries only the
            // exception message.
            DbConnection tranConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = tranConn.CreateCommand();
            DbDataReader Reader = null;
            StringBuilder strSql = new StringBuilder();
            string WeChatReturnData = string.Empty;
            try
            {
                tranConn.Open();
            }
            catch (Exception dbe)
            {
                apiErrorInfo = "微信服务处理出错";
                // Both branches set the same status and reply text. They differ only in whether
                // the log line also carries the command's SQL; the same split recurs in every
                // catch of this file.
                if (dbe is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                    AppInterfaceData.info = apiErrorInfo;
                    WriteErrorString = apiErrorInfo + " " + dbe.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                    AppInterfaceData.info = apiErrorInfo;
                    WriteErrorString = apiErrorInfo + " " + dbe.Message + " " + cmd.CommandText;
                }
                // Returning here skips the try/finally below, so Close is called only on a
                // connection that opened.
                CrmPubUtils.WriteErrorLog("ComfirmGiftCardTransVip:unionid="+ AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + WriteErrorString + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo memberDetail = null;
                // The out call replaces AppInterfaceData, so the timestamp set above stays only if
                // FindVipBaseInformation sets one itself. Any status above Success ends the
                // request here, and the finally block still closes the connection.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberDetail, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > (int)eCrmWeChatSubUserResult.Success) return;
                // Taken from the database, so the SMS text below carries the database server's
                // time rather than this host's clock.
                DateTime serverTime = BravaLia.Pub.DbUtils.GetDbServerTime(cmd);
                int outvipid = memberDetail.vipId;
                unionId = AppHtml5InterfaceData.unionid;
                // Only the amount and transfer id from the request are passed to ICrmBLL.
                TransVipCardRechargingReq condition = new TransVipCardRechargingReq();
                condition.transMoney = reqData.transMoney;
                condition.transId = reqData.transId;
                // The transfer id is acted on only if a WX_LPKZCJL row pairs it with this caller's
                // unionid; otherwise the reply is ExecSqlFail and ICrmBLL is never called.
                if (!IsGiftCardTransOfUnionId(cmd, condition.transId, unionId))
                {
                    apiErrorInfo = "未找到转储值记录";
                    AppInterfaceData.info = apiErrorInfo;
                    AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                    return;
                }
                ICrmBLL bll = new ICrmBLL();
                bool isSuccess = false;
                // Both out strings are filled here. WeChatReturnData is overwritten with fixed
                // text further down once the local STATUS update has run.
                isSuccess = bll.ConfirmGiftCardTrans(condition,out WeChatReturnData,out apiErrorInfo);
                
                // 判断充值是否成功
                if (!isSuccess)
                {
                    // On failure the BLL's error text becomes the reply info and the local
                    // WX_LPKZCJL row keeps its STATUS.
                    AppInterfaceData.info = apiErrorInfo;
                    WriteErrorString = apiErrorInfo;
                    AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                    AppInterfaceData.isVip = (int)YseNoFlag.No;
                    return;
                }

                cmd.Parameters.Clear();
                strSql.Length = 0;
                // STATUS becomes 1 only after ConfirmGiftCardTrans succeeded; the cancel handler
                // writes 2 to the same column. The transId is appended into the SQL text as it
                // stands.
                strSql.Append(" update WX_LPKZCJL set STATUS=1 WHERE TRANSID=").Append(condition.transId);
                cmd.CommandText = strSql.ToString();
                cmd.ExecuteNonQuery();
                // This fixed text becomes the reply data when the request ends without an error.
                WeChatReturnData = "充值成功";

                // 获取卡余额合计
                double oldCardMoney=0;
                cmd.Parameters.Clear();
                strSql.Length = 0;
                // An aggregate without GROUP BY returns exactly one row, so Read succeeds even
                // when the member has no WX_MZKXX rows.
                strSql.Append(" SELECT SUM(YE) FROM  WX_MZKXX WHERE HYID="+ memberDetail.vipId).Append("");
                cmd.CommandText = strSql.ToString();
                Reader = cmd.ExecuteReader();
                if (Reader.Read())
                {
                    oldCardMoney = BravaLia.Pub.DbUtils.GetDouble(Reader, 0);
                }
                Reader.Close();

                #region  充值成功发送短信 
                // 充值成功发送短信
                WeChatMemberCardInfo memberDetail2 = null;
                // The member is looked up a second time, after the transfer, so the balance quoted
                // in the SMS comes from memberDetail2. This call replaces AppInterfaceData once
                // more, and a non-success status here returns before any SMS is sent.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberDetail2, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > (int)eCrmWeChatSubUserResult.Success) return;
                CrmConfig wechatBfconfig = CrmPubUtils.GetWechatBfconfig(cmd);
                string API_RESULT = string.Empty, TMP_MESSAGE;
                SendShortCode SendShortCode = new SendShortCode();
                SendShortCode.Mobile=memberDetail.mobile;
                // Substring(7,4) takes characters 8 to 11 of the mobile, which are the last four
                // digits of an 11-digit number. A mobile shorter than 11 characters throws, and
                // the catch then reports ExecSqlFail although the transfer and STATUS update have
                // already run. The date and time parts are joined with two spaces.
                TMP_MESSAGE = string.Format("您手机尾号为" + memberDetail.mobile.Substring(7,4) + "的账户于" + serverTime.ToString("yyyy-MM-dd ") + serverTime.ToString(" HH:mm:ss") + " 成功充值" + condition.transMoney.ToString() + "元，金额账户可用金额为" + memberDetail2.balance.ToString() + "元，请注意查收，客服电话：" + wechatBfconfig.customPhone + "。");
                SendShortCode.message = TMP_MESSAGE;
                SendShortCode.Content = TMP_MESSAGE;
                SendShortCode.messageType = 1;

                // A failed send is only logged. It changes neither AppInterfaceData nor
                // apiErrorInfo, so the request still succeeds.
                isSuccess = bll.SendVerifycode(SendShortCode, out API_RESULT);
                if (isSuccess) {
                }
                else {
                    CrmPubUtils.WriteErrorLog("ComfirmGiftCardTransVip:,time=" + DateTime.Now.ToLongTimeString() + "\r\n发送短信失败：" + API_RESULT + ",短信内容：" + SendShortCode.Content + "\r\n");
                }
                #endregion 
            }
            catch (Exception dbe)
            {
                apiErrorInfo = "微信服务处理出错";
                // Same split as in the open-failure handler above. Any exception raised after the
                // BLL call, including one from the SMS step, is also reported this way.
                if (dbe is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                    AppInterfaceData.info = apiErrorInfo;
                    WriteErrorString = apiErrorInfo + " " + dbe.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                    AppInterfaceData.info = apiErrorInfo;
                    WriteErrorString = apiErrorInfo + " " + dbe.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("ComfirmGiftCardTransVip:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + WriteErrorString + "\r\n");
                return;
            }
            finally
            {
                // Runs on every exit from the try block, including the early returns after a
                // failed member lookup, ownership check or BLL call.
                tranConn.Close();
            }
            // Reached only when the try block ran to its end without returning or throwing.
            if (apiErrorInfo.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                AppInterfaceData.info = apiErrorInfo;
            }
            else
                AppInterfaceData.data = WeChatReturnData;
        }




        /// <summary>
        /// 储值赠送转储值取消
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="reqData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void ChanelGiftCardTransVip(out CrmAppInterface AppInterfaceData, WeChatSubmitGift reqData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Follows the confirm handler step for step up to the BLL call. It then writes STATUS
            // 2 and sends no SMS.
            string apiErrorInfo = string.Empty;
            string WriteErrorString = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string unionId = string.Empty;
            DbConnection tranConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = tranConn.CreateCommand();
            DbDataReader Reader = null;
            StringBuilder strSql = new StringBuilder();
            string WeChatReturnData = string.Empty;
            try
            {
                tranConn.Open();
            }
            catch (Exception dbe)
            {
                apiErrorInfo = "微信服务处理出错";
                if (dbe is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                    AppInterfaceData.info = apiErrorInfo;
                    WriteErrorString = apiErrorInfo + " " + dbe.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                    AppInterfaceData.info = apiErrorInfo;
                    WriteErrorString = apiErrorInfo + " " + dbe.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("ChanelGiftCardTransVip:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + WriteErrorString + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo memberDetail = null;
                // A lookup status above Success ends the request before the transfer record is
                // looked at.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberDetail, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > (int)eCrmWeChatSubUserResult.Success) return;
                int outvipid = memberDetail.vipId;
                unionId = AppHtml5InterfaceData.unionid;
                TransVipCardRechargingReq condition = new TransVipCardRechargingReq();
                ICrmBLL bll = new ICrmBLL();
                condition.transMoney = reqData.transMoney;
                condition.transId = reqData.transId;
                // Same ownership check as in the confirm path: the transId must belong to this
                // unionid in WX_LPKZCJL.
                if (!IsGiftCardTransOfUnionId(cmd, condition.transId, unionId))
                {
                    apiErrorInfo = "未找到转储值记录";
                    AppInterfaceData.info = apiErrorInfo;
                    AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                    return;
                }
                bool isSuccess = false;
                // ChanelGiftCardTrans fills WeChatReturnData and apiErrorInfo. A non-empty
                // apiErrorInfo fails the reply at the end even when it returns true.
                isSuccess = bll.ChanelGiftCardTrans(condition, out WeChatReturnData, out apiErrorInfo);
                if (!isSuccess)
                {
                    AppInterfaceData.info = apiErrorInfo;
                    WriteErrorString = apiErrorInfo;
                    AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                    AppInterfaceData.isVip = (int)YseNoFlag.No;
                    return;
                }
                cmd.Parameters.Clear();
                strSql.Length = 0;
                // Written only after ChanelGiftCardTrans returned true. If this update throws, the
                // catch reports ExecSqlFail even though the BLL call has already succeeded.
                strSql.Append(" update WX_LPKZCJL set STATUS=2 WHERE TRANSID=").Append(condition.transId);
                cmd.CommandText = strSql.ToString();
                cmd.ExecuteNonQuery();
                // Replaces whatever ChanelGiftCardTrans returned in WeChatReturnData.
                WeChatReturnData = "取消成功";
            }
            catch (Exception dbe)
            {
                apiErrorInfo = "微信服务处理出错";
                if (dbe is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                    AppInterfaceData.info = apiErrorInfo;
                    WriteErrorString = apiErrorInfo + " " + dbe.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                    AppInterfaceData.info = apiErrorInfo;
                    WriteErrorString = apiErrorInfo + " " + dbe.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("ChanelGiftCardTransVip:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + WriteErrorString + "\r\n");
                return;
            }
            finally
            {
                tranConn.Close();
            }

            // An early return inside the try never reaches this point, so only the normal path
            // sets data here.
            if (apiErrorInfo.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                AppInterfaceData.info = apiErrorInfo;
            }
            else
                AppInterfaceData.data = WeChatReturnData;
        }


        /// <summary>
        /// 储值赠送转储值记录查询
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void GetGiftCardTransRecord(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData) {
            string apiErrorInfo = string.Empty;
            string WriteErrorString = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            // The caller's unionid is the only filter of the record query below.
            string unionId = AppHtml5InterfaceData.unionid;
            DbConnection tranConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = tranConn.CreateCommand();
            DbDataReader Reader = null;
            StringBuilder strSql = new StringBuilder();
            string WeChatReturnData = string.Empty;
            // Created before the try so a successful call always returns an object, even for a
            // member with no records.
            GiftCardRecordList giftCardRecord = new GiftCardRecordList();
            try
            {
                tranConn.Open();
            }
            catch (Exception dbe)
            {
                apiErrorInfo = "微信服务处理出错";
                if (dbe is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                    AppInterfaceData.info = apiErrorInfo;
                    WriteErrorString = apiErrorInfo + " " + dbe.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                    AppInterfaceData.info = apiErrorInfo;
                    WriteErrorString = apiErrorInfo + " " + dbe.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("GetGiftCardTransRecord:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + WriteErrorString + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo memberDetail = null;
                // A lookup status above Success returns that lookup result instead of a record
                // list.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberDetail, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > (int)eCrmWeChatSubUserResult.Success) return;

                // The list is created before reading, so no matching rows give an empty
                // giftcardinfo rather than null.
                giftCardRecord.giftcardinfo = new List<WeChatGetRecordGift>();
                cmd.Parameters.Clear();
                strSql.Length = 0;
                // The unionid passes through EscapeSqlText before it is placed between the quotes.
                // Of the six selected columns, only indexes 0, 2, 3 and 5 are read below.
                strSql.Append(" select JLBH,UNIONID,COUNT,DJSJ,TRANSID,STATUS from WX_LPKZCJL where unionid='").Append(EscapeSqlText(unionId)).Append("'");
                cmd.CommandText = strSql.ToString();
                Reader = cmd.ExecuteReader();
                while (Reader.Read())
                {
                    WeChatGetRecordGift wechatGetGiftCardRecord = new WeChatGetRecordGift();
                    wechatGetGiftCardRecord.jlbh = BravaLia.Pub.DbUtils.GetInt(Reader, 0);
                    wechatGetGiftCardRecord.count = BravaLia.Pub.DbUtils.GetInt(Reader, 2);
                    // DJSJ is turned into text in 24-hour form before it reaches the client.
                    wechatGetGiftCardRecord.czsj = BravaLia.Pub.DbUtils.GetDateTime(Reader, 3).ToString("yyyy-MM-dd HH:mm:ss");
                    wechatGetGiftCardRecord.status = BravaLia.Pub.DbUtils.GetInt(Reader, 5);
                    giftCardRecord.giftcardinfo.Add(wechatGetGiftCardRecord);
                }
                // Closed before the item queries below run on the same command and connection.
                Reader.Close();
                if (giftCardRecord.giftcardinfo.Count > 0)
                {
                    // Issues one item query per header row: N header rows mean N+1 queries in
                    // total. Each header's items are matched by its JLBH.
                    for (int i = 0; i < giftCardRecord.giftcardinfo.Count; i++)
                    {
                        giftCardRecord.giftcardinfo[i].cardRecord = new List<giftCard>();
                        cmd.Parameters.Clear();
                        strSql.Length = 0;
                        // jlbh is an int read from the header row, appended into the SQL text.
                        strSql.Append("select JE,CARDID,CARDCODE from WX_LPKZCJLITEM where JLBH=")
                        .Append(giftCardRecord.giftcardinfo[i].jlbh);
                        cmd.CommandText = strSql.ToString();
                        Reader = cmd.ExecuteReader();
                        while (Reader.Read()) {
                            giftCard giftCard = new giftCard();
                            giftCard.czje = BravaLia.Pub.DbUtils.GetDouble(Reader, 0);
                            giftCard.cardid = BravaLia.Pub.DbUtils.GetInt(Reader, 1);
                            giftCard.cardcode = BravaLia.Pub.DbUtils.GetString(Reader, 2);
                            giftCardRecord.giftcardinfo[i].cardRecord.Add(giftCard);
                        }
                        // Each item reader is closed before the next header's query reuses the
                        // command.
                        Reader.Close();
                    }
                }
                
            }
            catch (Exception dbe)
            {
                apiErrorInfo = "微信服务处理出错";
                if (dbe is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                    AppInterfaceData.info = apiErrorInfo;
                    WriteErrorString = apiErrorInfo + " " + dbe.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                    AppInterfaceData.info = apiErrorInfo;
                    WriteErrorString = apiErrorInfo + " " + dbe.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("GetGiftCardTransRecord:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + WriteErrorString + "\r\n");
                return;
            }
            finally
            {
                tranConn.Close();
            }

            if (apiErrorInfo.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                AppInterfaceData.info = apiErrorInfo;
            }
            else
                AppInterfaceData.data = giftCardRecord;
        }

        /// <summary>
        /// 购买电子礼品卡，主限制
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="cmd"></param>
        /// <param name="quantity"></param>
        /// <returns></returns>
        public static bool checkBuyCiftCardLimit(out string msg, DbCommand cmd, int quantity,DateTime serverTime, WeChatGitCardRule ruleDetail,string unionid)
        {
            DbDataReader Reader=null;
            msg =string.Empty;
            StringBuilder strSql = new StringBuilder();

            // Clears parameters left on the caller's shared command; every query here passes its
            // values inside the SQL text.
            cmd.Parameters.Clear();
            // A limitNumber of 0 or less skips the bill-wide check entirely.
            if (ruleDetail.limitNumber > 0)
            {
                int limitNumber = 0;
                strSql.Length = 0;
                // XDSL+PAYSL is the quantity already counted for this bill and face id. When no
                // row exists, Read fails and limitNumber stays 0.
                strSql.Append(" select  XDSL+PAYSL  from WX_BUYGIFTCARD_LIMIT where JLBH = ").Append(ruleDetail.billId);
                strSql.Append(" and MZID=").Append(ruleDetail.faceId);
                cmd.CommandText =strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + " SQL=" + cmd.CommandText + "\r\n");
                Reader = cmd.ExecuteReader();
                if (Reader.Read())
                {
                    limitNumber = BravaLia.Pub.DbUtils.GetInt(Reader,0);
                }
                Reader.Close();
                // Rejects only when the new total would pass the cap. For example, with cap 10 and
                // 8 already counted, a quantity of 2 gives 10 and passes, while 3 gives 11 and
                // returns false with limitContent.
                if ((limitNumber + quantity) > ruleDetail.limitNumber)
                {
                    msg = ruleDetail.limitContent;
                    return false;
                }
            }

            // 用户限制量
            if (ruleDetail.limitNumberVip > 0)
            {
                // The per-user check runs only when limitNumberVip is above 0 and the bill-wide
                // check did not already return false.
                int limitNumberVip = 0;
               
                strSql.Length = 0;
                strSql.Append(" select  XDSL+PAYSL  from WX_BUYGIFTCARD_LIMIT_HY where JLBH = ").Append(ruleDetail.billId);
                // The per-user row is matched by bill, escaped unionid and face id; a missing row
                // counts as 0 bought.
                strSql.Append(" and UNIONID= '").Append(EscapeSqlText(unionid)).Append("'");
                strSql.Append(" and MZID=").Append(ruleDetail.faceId);
                cmd.CommandText = strSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + " SQL=" + cmd.CommandText + "\r\n");
                Reader = cmd.ExecuteReader();
                if (Reader.Read())
                {
                    limitNumberVip = BravaLia.Pub.DbUtils.GetInt(Reader,0);
                }
                Reader.Close();
                // Same rule as the bill-wide check, but measured against limitNumberVip and
                // answered with limitContentVip.
                if ((limitNumberVip + quantity) > ruleDetail.limitNumberVip)
                {
                    msg = ruleDetail.limitContentVip;
                    return false;
                }
            }
            // Every failing branch returns early, so msg is still empty here and the result is
            // true.
            return msg.Length == 0;
        }



        /// <summary>
        /// 确认购买电子礼品卡
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="cmd"></param>
        /// <param name="quantity"></param>
        /// <param name="serverTime"></param>
        /// <param name="ruleDetail"></param>
        /// <returns></returns>
        public static bool conformBuyCiftCardLimit(out string msg, DbCommand cmd, int quantity,DateTime serverTime, WeChatGitCardRule ruleDetail,int payType,string unionid)
        {
            msg = string.Empty;
            StringBuilder strSql = new StringBuilder();

            // Runs on the caller's command and opens no transaction. If the per-user step returns
            // false, the bill-wide counter raised earlier in this call stays raised unless the
            // caller rolls back.
            cmd.Parameters.Clear();
            if (ruleDetail.limitNumber > 0)
            {

                // Only VipCardPay and ThirdPartPay change counters. Any other payType leaves both
                // tables alone and the method returns true.
                if (payType == (int)eWechatPayType.VipCardPay)
                {
                    strSql.Length = 0;
                    // The cap is part of the WHERE clause, so the check and the increment happen
                    // in one statement. For example, with cap 10, XDSL+PAYSL at 8 and quantity 2,
                    // 10 ≤ 10 and one row is updated; with quantity 3, no row is updated.
                    strSql.Append("update WX_BUYGIFTCARD_LIMIT set XDSL = XDSL + ").Append(quantity).Append(" where JLBH=").Append(ruleDetail.billId);
                    strSql.Append(" and XDSL + PAYSL + ").Append(quantity).Append(" <= ").Append(ruleDetail.limitNumber);
                    strSql.Append(" and mzid=").Append(ruleDetail.faceId);
                    cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + " SQL=" + cmd.CommandText + "\r\n");
                    // Zero rows means either that no counter row exists yet or that the cap would
                    // be passed. The statement below tells the two apart.
                    if (cmd.ExecuteNonQuery() == 0)
                    {

                        strSql.Length = 0;
                        // XDSL = XDSL changes no value; its affected-row count only shows whether
                        // a row for this bill and face id exists.
                        strSql.Append("update WX_BUYGIFTCARD_LIMIT set XDSL = XDSL where JLBH=").Append(ruleDetail.billId);
                        strSql.Append(" and mzid=").Append(ruleDetail.faceId);
                        cmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + " SQL=" + cmd.CommandText + "\r\n");

                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            strSql.Length = 0;
                            // No row yet: the first purchase creates it with XDSL set to the
                            // quantity. PAYSL is not given a value in this insert.
                            strSql.Append("insert into WX_BUYGIFTCARD_LIMIT(JLBH,XDSL,MZID)");
                            strSql.Append(" values(").Append(ruleDetail.billId);
                            strSql.Append(" ,").Append(quantity).Append(",").Append(ruleDetail.faceId);
                            strSql.Append(")");
                            cmd.CommandText = strSql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + " SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            // The row exists, so the capped update failed on the limit, and the
                            // rule's limitContent becomes the message.
                            msg = ruleDetail.limitContent;
                            return false;
                        }
                    }
                }
                else if (payType == (int)eWechatPayType.ThirdPartPay)
                {
                    strSql.Length = 0;
                    // The third-party branch adds to PAYSL with no cap in its WHERE, so it updates
                    // zero rows only when the row for this bill and face id is missing.
                    strSql.Append(" update WX_BUYGIFTCARD_LIMIT set PAYSL  = PAYSL  + ").Append(quantity);
                    strSql.Append(" where JLBH=").Append(ruleDetail.billId);
                    strSql.Append(" and mzid=").Append(ruleDetail.faceId);
                    cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + " SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {

                        strSql.Length = 0;
                        // Same existence probe as in the card branch, this time on PAYSL.
                        strSql.Append("update WX_BUYGIFTCARD_LIMIT set PAYSL = PAYSL where JLBH=").Append(ruleDetail.billId);
                        strSql.Append(" and mzid=").Append(ruleDetail.faceId);
                        cmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + " SQL=" + cmd.CommandText + "\r\n");
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            strSql.Length = 0;
                            // Creates the bill and face-id row with PAYSL set to the quantity;
                            // XDSL is not given a value here.
                            strSql.Append("insert into WX_BUYGIFTCARD_LIMIT(JLBH,PAYSL,MZID)");
                            strSql.Append(" values(").Append(ruleDetail.billId);
                            strSql.Append(" ,").Append(quantity);
                            strSql.Append(" ,").Append(ruleDetail.faceId);
                            strSql.Append(")");
                            cmd.CommandText = strSql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + " SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            // Reached only when the probe finds a row although the first update
                            // touched none.
                            msg = ruleDetail.limitContent;
                            return false;
                        }
                    }
                }
            }

            if (ruleDetail.limitNumberVip > 0)
            {
                if (payType == (int)eWechatPayType.VipCardPay)
                {
                    strSql.Length = 0;
                    // The per-user card-payment update is matched by JLBH and the escaped UNIONID,
                    // with the cap checked against limitNumberVip. MZID is not part of this WHERE.
                    strSql.Append("update WX_BUYGIFTCARD_LIMIT_HY set  XDSL = XDSL + ").Append(quantity).Append(" where JLBH=").Append(ruleDetail.billId);
                    strSql.Append(" and UNIONID = '").Append(EscapeSqlText(unionid)).Append("'");
                    strSql.Append(" and XDSL + PAYSL + ").Append(quantity).Append("<= ").Append(ruleDetail.limitNumberVip);

                    cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + " SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {

                        strSql.Length = 0;
                        // Existence probe for the per-user row, matched by JLBH and UNIONID only.
                        strSql.Append(" update WX_BUYGIFTCARD_LIMIT_HY set XDSL = XDSL where JLBH=").Append(ruleDetail.billId);
                        strSql.Append(" and UNIONID='").Append(EscapeSqlText(unionid)).Append("'");
                        cmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + " SQL=" + cmd.CommandText + "\r\n");
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            strSql.Length = 0;
                            // Creates the per-user row with JLBH, UNIONID and XDSL; no MZID value
                            // is written.
                            strSql.Append("insert into WX_BUYGIFTCARD_LIMIT_HY(JLBH,UNIONID,XDSL)");
                            strSql.Append(" values(").Append(ruleDetail.billId);
                            strSql.Append(" ,'").Append(EscapeSqlText(unionid)).Append("'");
                            strSql.Append(" ,").Append(quantity);
                            strSql.Append(")");
                            cmd.CommandText = strSql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + " SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            // The per-user row exists, so the cap stopped the update and
                            // limitContentVip becomes the message.
                            msg = ruleDetail.limitContentVip;
                            return false;
                        }
                    }
                }
                else if (payType == (int)eWechatPayType.ThirdPartPay)
                {
                    strSql.Length = 0;
                    // The per-user third-party update is matched by JLBH, UNIONID and MZID, and
                    // carries no cap condition.
                    strSql.Append(" update WX_BUYGIFTCARD_LIMIT_HY set  PAYSL  = PAYSL  + ").Append(quantity);
                    strSql.Append(" where JLBH=").Append(ruleDetail.billId);
                    strSql.Append(" and UNIONID = '").Append(EscapeSqlText(unionid)).Append("'");
                    strSql.Append(" and MZID=").Append(ruleDetail.faceId);
                    cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + " SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {

                        strSql.Length = 0;
                        // Existence probe matched by JLBH, MZID and UNIONID, the same keys as the
                        // update above.
                        strSql.Append(" update WX_BUYGIFTCARD_LIMIT_HY set PAYSL = PAYSL where JLBH=").Append(ruleDetail.billId);
                        strSql.Append(" and MZID=").Append(ruleDetail.faceId);
                        strSql.Append(" and UNIONID='").Append(EscapeSqlText(unionid)).Append("'");
                        cmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + " SQL=" + cmd.CommandText + "\r\n");
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            strSql.Length = 0;
                            // Creates the per-user row with MZID included and PAYSL set to the
                            // quantity.
                            strSql.Append("insert into WX_BUYGIFTCARD_LIMIT_HY(JLBH,UNIONID,PAYSL,MZID)");
                            strSql.Append(" values(").Append(ruleDetail.billId);
                            strSql.Append(" ,'").Append(EscapeSqlText(unionid)).Append("'");
                            strSql.Append(" ,").Append(quantity);
                            strSql.Append(" ,").Append(ruleDetail.faceId);
                            strSql.Append(")");
                            cmd.CommandText = strSql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + " SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            msg = ruleDetail.limitContentVip;
                            return false;
                        }
                    }
                }
            }


            // All failing branches return early, so reaching this point always yields true.
            return msg.Length == 0;
        }


        /// <summary>
        /// 退款电子礼品卡
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="cmd"></param>
        /// <param name="quantity"></param>
        /// <returns></returns>
        public static bool reFundBuyCiftCardLimit(out string msg, DbCommand cmd, int quantity, DateTime serverTime, WeChatGitCardRule ruleDetail, int payType, string unionid)
        {
            msg = string.Empty;
            StringBuilder strSql = new StringBuilder();

            // Subtracts the quantity from one counter per enabled limit. Each subtraction has a
            // floor in its WHERE, so this method never takes a counter below zero. For example,
            // with PAYSL at 5 a quantity of 2 leaves 3, while a quantity of 6 updates no row and
            // returns false.
            cmd.Parameters.Clear();
            if (ruleDetail.limitNumber > 0)
            {

                if (payType == (int)eWechatPayType.VipCardPay)
                {
                    strSql.Length = 0;
                    // For VipCardPay the quantity comes off PAYSL. The match is on JLBH and the
                    // floor only, with no MZID condition.
                    strSql.Append(" update WX_BUYGIFTCARD_LIMIT set PAYSL  = PAYSL  - ").Append(quantity);
                    strSql.Append(" where JLBH=").Append(ruleDetail.billId);
                    strSql.Append(" and PAYSL>=").Append(quantity);
                    cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + " SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        // A fixed message is returned when no row for the bill has enough PAYSL to
                        // cover the quantity.
                        msg = "电子礼品卡退款，冻结活动总数量有误！";
                        return false;
                    }
                   
                }
                else if (payType == (int)eWechatPayType.ThirdPartPay)
                {
                    strSql.Length = 0;
                    // For ThirdPartyPay the quantity comes off XDSL, matched by JLBH and the
                    // floor.
                    strSql.Append(" update WX_BUYGIFTCARD_LIMIT set XDSL = XDSL - ").Append(quantity);
                    strSql.Append(" where JLBH=").Append(ruleDetail.billId);
                    strSql.Append(" and XDSL>=").Append(quantity);
                    cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + " SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "电子礼品卡退款，冻结活动总数量有误！";
                        return false;
                    }
                   
                }
            }

            // Runs after the bill-wide step has already changed its counter. A false return here
            // leaves that change in place for the caller to handle.
            if (ruleDetail.limitNumberVip > 0)
            {
                if (payType == (int)eWechatPayType.VipCardPay)
                {
                    strSql.Length = 0;
                    // The per-user card-payment refund is matched by JLBH, the escaped UNIONID and
                    // the PAYSL floor.
                    strSql.Append(" update WX_BUYGIFTCARD_LIMIT_HY set  PAYSL  = PAYSL  - ").Append(quantity);
                    strSql.Append(" where JLBH=").Append(ruleDetail.billId);
                    strSql.Append(" and UNIONID='").Append(EscapeSqlText(unionid)).Append("'");
                    strSql.Append(" and PAYSL>=").Append(quantity);
                    cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + " SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "电子礼品卡退款，冻结单人限制数量有误！";
                        return false;
                    }

                }
                else if (payType == (int)eWechatPayType.ThirdPartPay)
                {
                    strSql.Length = 0;
                    // The per-user third-party refund takes the quantity off XDSL, with the same
                    // keys and an XDSL floor.
                    strSql.Append(" update WX_BUYGIFTCARD_LIMIT_HY set  XDSL = XDSL - ").Append(quantity);
                    strSql.Append(" where JLBH=").Append(ruleDetail.billId);
                    strSql.Append(" and UNIONID='").Append(EscapeSqlText(unionid)).Append("'");
                    strSql.Append(" and XDSL>=").Append(quantity);
                    cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + " SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        msg = "电子礼品卡退款，冻结单人限制数量有误！";
                        return false;
                    }
                   
                }
            }


            // Every failure returned early, so the result here is always true.
            return msg.Length == 0;
        }



        /// <summary>
        /// Sets or reads the BJ_FINGERPAY flag of WX_CENTPAYPSW for the caller's unionid, chosen by
        /// condition.czid. A value of 1 writes condition.bj_finger and 2 reads it; any other value
        /// does neither and replies with a fresh wechatfingerresponse.
        /// </summary>
        public static void GetIsopenFingerpay(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData, wechatfinger condition)
        {
            string apiErrorInfo = string.Empty;
            string WriteErrorString = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string unionId = AppHtml5InterfaceData.unionid;
            DbConnection tranConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = tranConn.CreateCommand();
            DbDataReader Reader = null;
            StringBuilder strSql = new StringBuilder();
            string WeChatReturnData = string.Empty;
            GiftCardRecordList giftCardRecord = new GiftCardRecordList();
            wechatfingerresponse wechatfingerresponse= new wechatfingerresponse();
            try
            {
                tranConn.Open();
            }
            catch (Exception dbe)
            {
                apiErrorInfo = "微信服务处理出错";
                if (dbe is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                    AppInterfaceData.info = apiErrorInfo;
                    WriteErrorString = apiErrorInfo + " " + dbe.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                    AppInterfaceData.info = apiErrorInfo;
                    WriteErrorString = apiErrorInfo + " " + dbe.Message + " " + cmd.CommandText;
                }
                // Log entries from this method carry the tag GetGiftNumberOfStoreSelfGet, so
                // search the error log for that name.
                CrmPubUtils.WriteErrorLog("GetGiftNumberOfStoreSelfGet:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + WriteErrorString + "\r\n");
                return;
            }
            try
            {
                 WeChatMemberCardInfo memberDetail = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberDetail, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > (int)eCrmWeChatSubUserResult.Success) return;

                if (condition.czid == 1)//修改指纹支付标记
                {

                    cmd.Parameters.Clear();
                    strSql.Length = 0;
                    // bj_finger is appended into the SQL text as it stands. An update that matches
                    // no row changes nothing and still ends in a successful reply.
                    strSql.Append("update WX_CENTPAYPSW set BJ_FINGERPAY = ").Append(condition.bj_finger);
                    strSql.Append(" where unionid='").Append(EscapeSqlText(unionId)).Append("'");
                    cmd.CommandText = strSql.ToString();
                    cmd.ExecuteNonQuery();

                }

                if (condition.czid == 2)//查询指纹支付标记
                {
                    cmd.Parameters.Clear();
                    strSql.Length = 0;
                    strSql.Append("select BJ_FINGERPAY from WX_CENTPAYPSW  ");
                    strSql.Append(" where unionid='").Append(EscapeSqlText(unionId)).Append("'");
                    cmd.CommandText = strSql.ToString();
                    Reader = cmd.ExecuteReader();
                    if (Reader.Read())
                    {
                        wechatfingerresponse.bj_finger = BravaLia.Pub.DbUtils.GetInt(Reader, 0);
                        // Any stored value other than 1 is reported as -1, so a caller with a row
                        // sees only 1 or -1. Without a row, bj_finger keeps the value
                        // wechatfingerresponse was created with.
                        if (wechatfingerresponse.bj_finger != 1)
                        {
                            wechatfingerresponse.bj_finger = -1;
                        }
                     }
                    Reader.Close();
                }

            }
            catch (Exception dbe)
            {
                apiErrorInfo = "微信服务处理出错";
                if (dbe is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                    AppInterfaceData.info = apiErrorInfo;
                    WriteErrorString = apiErrorInfo + " " + dbe.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                    AppInterfaceData.info = apiErrorInfo;
                    WriteErrorString = apiErrorInfo + " " + dbe.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("GetGiftNumberOfStoreSelfGet:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + WriteErrorString + "\r\n");
                return;
            }
            finally
            {
                tranConn.Close();
            }

            if (apiErrorInfo.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)eCrmWeChatSubUserResult.ExecSqlFail;
                AppInterfaceData.info = apiErrorInfo;
            }
            else
                AppInterfaceData.data = wechatfingerresponse;
        }

        /// <summary>
        /// Passes the text and a key derived from projectCode with multiplier 1 to EncryptWebData.
        /// The same projectCode always yields the same key.
        /// </summary>
        public static  string EncCDNR(string pCDNR, string projectCode)
        {
            return EncryptWebData(pCDNR, GetKey(projectCode, 1));
        }
        /// <summary>
        /// Derives an 8-byte key: pKey must parse as an Int32, since Convert.ToInt32 throws a
        /// FormatException on other text. k to the power 1.5, times pVal, is floored and written as
        /// decimal text, and that text is MD5-hashed.
        /// </summary>
        private static byte[] GetKey(string pKey, int pVal)
        {
            int k;
            byte[] bTempKey;
            System.Security.Cryptography.MD5 oMd5;
            byte[] bMdKey;
            k = Convert.ToInt32(pKey);
            // For pKey "4" and pVal 1, 4^1.5 is 8, so the hashed bytes are those of the text "8".
            // A negative k makes Math.Pow return NaN, so the hashed text becomes the NaN symbol.
            bTempKey = Encoding.Default.GetBytes(Math.Floor(Math.Pow((double)k, 1.5) * pVal).ToString());
            oMd5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            bMdKey = oMd5.ComputeHash(bTempKey);
            // BitConverter gives the 16-byte digest as 32 uppercase hex digits once the dashes are
            // removed. The key is the ASCII bytes of the 8 digits starting at index 2.
            return Encoding.ASCII.GetBytes(BitConverter.ToString(bMdKey).Replace("-", "").Substring(2, 8));
        }

        /// <summary>
        /// Counts WX_LPKZCJL rows that pair this transId with this unionid. transId is appended
        /// through its ToString, while unionid goes through EscapeSqlText. The caller's command
        /// keeps this query as its CommandText afterwards.
        /// </summary>
        private static bool IsGiftCardTransOfUnionId(DbCommand cmd, object transId, string unionid)
        {
            StringBuilder strSql = new StringBuilder();
            cmd.Parameters.Clear();
            strSql.Append(" select count(*) from WX_LPKZCJL where TRANSID=").Append(transId);
            strSql.Append(" and UNIONID='").Append(EscapeSqlText(unionid)).Append("'");
            cmd.CommandText = strSql.ToString();
            object result = cmd.ExecuteScalar();
            // A null or DBNull scalar counts as no match instead of reaching Convert.ToInt32; any
            // count of 1 or more means the transfer belongs to the caller.
            return result != null && result != DBNull.Value && Convert.ToInt32(result) > 0;
        }
    }
}
