/*
 * Binds, unbinds, swaps and lists WeChat member cards against the CRMDB database, and records a
 * submitted code and a phone number's cards with their icons. Each public static method builds a
 * new CrmAppInterface as its out result. Each method that touches the database opens its own
 * connection and reuses one DbCommand and one StringBuilder for every statement, so each statement
 * first clears Parameters and resets the builder. Lookups and checks run first; writes go into a
 * local transaction (two in the card swap) that is rolled back on any exception and, in the bind
 * paths, also when errorMsg is not empty. ICrmBLL calls such as SubmitBindVipCard and
 * SubmitUnBindVipCard run outside those transactions. The methods share WX_HYKHYXX
 * (unionid-to-HYID links), WX_CHOICEHYK (the card currently chosen for a unionid), WX_BINDCARDJL
 * and WX_CANCELHYXX (bind and unbind records).
 */
using System;
using System.ServiceModel.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Common;
using EVVONEX.Pub;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BravaLia.Pub;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Has no fields: every handler works only on its own locals, connection and command, so calls
    /// share nothing in memory and meet only through the CRMDB tables and the ICrmBLL service.
    /// </summary>
    public class WeChatBindCardProc
    {
        /// <summary>
        /// Binds the card found by vipNo (by mobile when vipNo is empty) to the caller's unionid.
        /// The order is: CRM lookup and validation, opening CRMDB, the duplicate-binding probes, an
        /// optional referee lookup, the CRM-side SubmitBindVipCard, then one transaction. That
        /// transaction upserts WX_UNION, creates the WX_HYKHYXX link and, for cards missing from
        /// HYK_HYXX, the local card and profile rows. It also writes WX_BINDCARDJL, grants any
        /// open-card promotion gift and updates WX_CHOICEHYK, the plate and WX_USER. On success
        /// data holds either a fixed success text or the promotion bill's note.
        /// </summary>
        public static void WeChatBindCard(out CrmAppInterface AppInterfaceData, WeChatBindCard submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string errorMsg = string.Empty;
            string resultMsg = string.Empty;
            // Starts as the store sent by the client, but it is replaced by cardInfo.storeid just
            // before the gift call; the local rows use mdid, which is read from the card.
            int storeid = submitData.storeId;//门店
            AppInterfaceData = new CrmAppInterface();
            // The response timestamp comes from the application server clock. Every database row
            // written below uses dbTime, which is read from the database server, so the two clocks
            // can differ.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            int vipId = 0;
            DateTime curTime = DateTime.Now;
            string tempMsg = string.Empty;

            ICrmBLL crmBll = new ICrmBLL();

            VipCardInfo cardInfo = null;
            bool result = false;
            try
            {
                // With no card number, the card is looked up by phone number; otherwise the card
                // number wins and the mobile is only checked against the card further down.
                if (string.IsNullOrEmpty(submitData.vipNo))
                {
                    result = crmBll.GetVipCardInfoByMobile(submitData.mobile, out cardInfo, out errorMsg);
                }
                else
                {
                    result = crmBll.GetVipCardInfoByNo(submitData.vipNo, out cardInfo, out errorMsg);
                }
                // A false return means the CRM call itself failed, not that the card is missing.
                // The client gets a generic busy message and the real error is kept in tempMsg. No
                // connection has been opened yet, so returning here needs no cleanup.
                if (!result)
                {
                    AppInterfaceData.info = "服务器繁忙，请稍后重试!"; //可能存在数据库连接超时等问题
                    tempMsg = errorMsg;
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.isVip = (int)WeChatBindStatus.failed;
                    return;
                }
                // Either a null card or a non-positive vipId counts as "card does not exist", so a
                // lookup that succeeds but finds nothing lands here.
                if (cardInfo == null || cardInfo.vipId <= 0)
                {
                    errorMsg = "该会员卡号不存在!";
                    AppInterfaceData.info = errorMsg;
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.isVip = (int)WeChatBindStatus.failed;
                    return;
                }
                // Only the exact status text 无效卡 blocks binding; any other status text passes. A
                // null status would throw here, and the catch below would rethrow it as
                // MyDbException.
                if (cardInfo.status.Equals("无效卡"))
                {
                    errorMsg = "您的卡状态为：" + cardInfo.status + "，如需绑定，请到客服中心做相应处理";
                    AppInterfaceData.info = errorMsg;
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.isVip = (int)WeChatBindStatus.failed;
                    return;
                }
                // The mobile is checked only when the client sent one. It is compared as plain
                // text with the mobile the CRM returned, and a mismatch shows the configured
                // customer-service phone. isVip is left at its default on this path.
                if (!string.IsNullOrEmpty(submitData.mobile) && !submitData.mobile.Equals(cardInfo.mobile))
                {
                    errorMsg = "手机号与预留信息不符，请联系" + CrmAppServerPlatform.Config.customPhone + "!"; 
                    AppInterfaceData.info = errorMsg;
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    return;
                }
                // A card already tied to a different unionid is refused. A card already tied to
                // this same unionid passes on to the local checks, where the WX_HYKHYXX probes
                // decide what happens.
                if (!string.IsNullOrEmpty(cardInfo.unionId) && !AppHtml5InterfaceData.unionid.Equals(cardInfo.unionId))
                {
                    errorMsg = "该会员已绑定过微信!";
                    AppInterfaceData.info = errorMsg;
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    return;
                }
            }
            catch (Exception e)
            {
                // Any exception from the CRM checks leaves the method as a MyDbException carrying
                // only the message, so the caller must handle it; AppInterfaceData has already
                // been created and stamped by then.
                throw new MyDbException(e.Message, true);
            }
            // CRMDB is opened only after the CRM checks pass. A failed Open is rethrown as
            // MyDbException instead of being reported in AppInterfaceData.
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sqlSelect = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                throw new MyDbException(e.Message, true);
            }
            try
            {
                // One database-server time is read up front and reused for JKRQ, DJSJ, GXSJ and
                // the promotion checks, so every row written by this bind carries the same time.
                DateTime dbTime = BravaLia.Pub.DbUtils.GetDbServerTime(cmd);
                // Failed is the default bind status from here on; only the duplicate probe and the
                // "already bound" branch below change it to bound.
                AppInterfaceData.isVip = (int)WeChatBindStatus.failed;
                vipId = cardInfo.vipId;

                int iExists = 0;
                cmd.Parameters.Clear();
                sqlSelect.Length = 0;
                // Probes WX_HYKHYXX for a link between this exact unionid and HYID. A hit means
                // the user is re-binding a card they already hold, so the client is told the card
                // is bound (isVip = bound) and no write happens.
                sqlSelect.Append("select 1 from WX_HYKHYXX where UNIONID=");
                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "UNIONID", "");
                sqlSelect.Append(" and HYID=");
                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "HYID", "");
                cmd.CommandText = sqlSelect.ToString();
                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                BravaLia.Pub.DbUtils.AddIntInputParameterAndValue(cmd, "HYID", cardInfo.vipId);
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    iExists = 1;
                }
                if (iExists == 1)
                {
                    AppInterfaceData.info = "该微信号已绑定过此会员卡!";
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.isVip = (int)WeChatBindStatus.bound;
                    return;
                }
                dr.Close();
                iExists = 0;
                cmd.Parameters.Clear();
                sqlSelect.Length = 0;
                // Repeats the unionid-plus-HYID probe with HYID written into the SQL as a literal.
                // A hit here reports "member already bound to WeChat" with isVip left at failed.
                sqlSelect.Append("select 1 from WX_HYKHYXX where HYID=").Append(cardInfo.vipId);
                sqlSelect.Append(" and unionid=");
                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "UNIONID", "");
                cmd.CommandText = sqlSelect.ToString();
                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    iExists = 1;
                }
                dr.Close();
                if (iExists == 1)
                {
                    AppInterfaceData.info = "该会员已绑定过微信!";
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.isVip = (int)WeChatBindStatus.failed;
                    return;
                }
                int iTjrid = 0;
                // A referee phone is optional. When one is given it must resolve to a HYID; that
                // HYID is stored as TJRID and the phone itself as TJRSJHM.
                if (!string.IsNullOrEmpty(submitData.refereeMobile))
                {
                    cmd.Parameters.Clear();
                    sqlSelect.Length = 0;
                    // Joins card and personal-info rows on HYID, matches SJHM exactly against the
                    // submitted referee phone and keeps only cards with STATUS >= 0. Ordering by
                    // HYK_NO makes the lowest card number win: with cards B002 and A001 on the
                    // same phone, A001's HYID becomes iTjrid.
                    sqlSelect.Append(" select A.HYID,A.HYK_NO from HYK_HYXX A,HYK_GRXX B where A.HYID=B.HYID and B.SJHM=");
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "SJHM", "");
                    sqlSelect.Append(" and A.STATUS>=0 order by HYK_NO");
                    cmd.CommandText = sqlSelect.ToString();
                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 60, "SJHM", submitData.refereeMobile);
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        iTjrid = BravaLia.Pub.DbUtils.GetInt(dr, 0);
                    }
                    dr.Close();
                    cmd.Parameters.Clear();

                    // Zero covers both "no matching row" and a row whose HYID reads as 0, and
                    // either one rejects the request before anything is written.
                    if (iTjrid <= 0)
                    {
                        errorMsg = "推荐人手机号码不存在，请重新填写！eg:推荐人手机号码不存在";
                        AppInterfaceData.info = errorMsg;
                        AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                        return;
                    }
                }

                BindVipCard_R bindResult = null;
                // Registers the binding with the CRM service first. The call gets neither cmd nor
                // trans, so the local transaction below cannot roll it back. The plate number sent
                // to the CRM is the same cph that is written to WX_PLATENO later.
                BindVipCard_P bindParam = new BindVipCard_P();
                bindParam.publicId = AppHtml5InterfaceData.publicid;
                bindParam.unionId = AppHtml5InterfaceData.unionid;
                bindParam.mobile = submitData.mobile;
                bindParam.vipCode = submitData.vipNo;
                bindParam.plateNo = submitData.cph;
                result = crmBll.SubmitBindVipCard(bindParam, out bindResult, out errorMsg);
                // On failure the CRM's own message goes to the client and the method returns
                // before any local transaction has started.
                if (!result)
                {
                    AppInterfaceData.info = errorMsg;
                    tempMsg = errorMsg;
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.isVip = (int)WeChatBindStatus.failed;
                    return;
                }
                // The plain mobile is kept for WX_BINDCARDJL, and its EncSJHM form is what goes
                // into the personal-info SJHM column. EncSJHM is given the open command.
                string djsjmSJHM = submitData.mobile;
                string djsjmSJHMEnc = string.Empty;
                try
                {
                    djsjmSJHMEnc = CrmEnCryptUtils.EncSJHM(djsjmSJHM, cmd);
                }
                catch (Exception e)
                {
                    // A first EncSJHM failure is logged with the plain and (still empty) encrypted
                    // values and then retried once. If the retry throws, the outer catch reports a
                    // generic service error.
                    tempMsg = e.Message;
                    CrmPubUtils.WriteErrorLog("WeChatBindCard:sjhm=" + djsjmSJHM + ",sjhmjm=" + djsjmSJHMEnc + "\r\n" + tempMsg + "\r\n");
                    djsjmSJHMEnc = CrmEnCryptUtils.EncSJHM(djsjmSJHM, cmd);
                }

                // Carries the card id, type and code into the promotion and gift calls below; only
                // these three fields are filled.
                WeChatMemberCardInfo weChatMemberCardInfo = new WeChatMemberCardInfo();
                weChatMemberCardInfo.vipId = vipId;
                weChatMemberCardInfo.vipType = cardInfo.vipCardType;
                weChatMemberCardInfo.cardCode = cardInfo.vipCode;
                bool exist = false;
                cmd.Parameters.Clear();
                sqlSelect.Length = 0;
                // Checks whether the card already exists in the local HYK_HYXX table. A card known
                // only to the CRM gets local card and profile rows inside the transaction.
                sqlSelect.Append("select HYID from HYK_HYXX where HYID=").Append(vipId);
                cmd.CommandText = sqlSelect.ToString();
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    exist = true;
                }
                dr.Close();

                int hyktype = cardInfo.vipCardType;
                string hyk_no = cardInfo.vipCode;
                string cdnr = cardInfo.vipCode;
                DateTime yxqValue = DateTime.MinValue;
                // If validDate does not parse, TryParse leaves yxqValue at DateTime.MinValue, and
                // that date is what YXQ receives for a newly created local card.
                DateTime.TryParse(cardInfo.validDate, out yxqValue);
                int gkid = 0;
                int mdid = cardInfo.storeid;
                // A new GKID is drawn only when the card must be created locally and the IsBFCRM10
                // layout is on; otherwise gkid stays 0 and is never written.
                if (!exist)
                {
                    if (CrmAppServerPlatform.Config.IsBFCRM10)
                    {
                        gkid = SeqGenerator.GetSeq("CRMDB", "HYK_GKDA", 1);
                    }
                }

                //处理积分情况
                if (errorMsg.Length == 0)
                {
                    string errorPromRule = string.Empty;
                    WeiXinOpenCardRuleBill promRuleOpenCardBill = null;
                    WeiXinOpenCardRuleBillItem promRuleOpenCardBillItem = null;
                    //判断活动
                    bool existPromRule = PromRuleSearcher.LookupPromOpenCardRule(out promRuleOpenCardBill, out promRuleOpenCardBillItem, cmd, 2/*销售模式*/, weChatMemberCardInfo.vipType, dbTime, AppHtml5InterfaceData.publicid, mdid, AppHtml5InterfaceData.m_authId);
                    if (existPromRule)
                        existPromRule = PromProc.CardcheckLimit(out errorPromRule, cmd, weChatMemberCardInfo.vipId, AppHtml5InterfaceData.unionid, dbTime, promRuleOpenCardBill);
                    // The bind record number is drawn before the transaction opens and is reused
                    // as the transaction number for the gift call.
                    int jybh = SeqGenerator.GetSeq("CRMDB", "WX_BINDCARDJL", 1);//交易编号
                    // Every write from here to the commit goes through this transaction.
                    // cmd.Transaction must be set before the first statement, and the gift helpers
                    // get the same cmd, so their writes join it.
                    DbTransaction trans = conn.BeginTransaction();
                    try
                    {
                        cmd.Transaction = trans;

                        cmd.Parameters.Clear();
                        sqlSelect.Length = 0;
                        // Setting UNIONID to itself changes nothing in that column; only the MDID
                        // change and the affected-row count matter. Zero rows means this
                        // unionid/openid/public-id combination is new, so the insert below creates
                        // it with the card's store.
                        sqlSelect.Append("update WX_UNION set UNIONID=UNIONID,MDID=").Append(mdid);
                        sqlSelect.Append(" where UNIONID = ");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "UNIONID", "");
                        sqlSelect.Append(" and OPENID = ");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "OPENID", "");
                        sqlSelect.Append(" and PUBLICID = ").Append(AppHtml5InterfaceData.publicid);
                        cmd.CommandText = sqlSelect.ToString();
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            cmd.Parameters.Clear();
                            sqlSelect.Length = 0;
                            sqlSelect.Append("insert into WX_UNION(UNIONID,OPENID,PUBLICID,MDID)");
                            sqlSelect.Append(" values (");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "UNIONID", "");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "OPENID", "");
                            sqlSelect.Append(",").Append(AppHtml5InterfaceData.publicid).Append(",").Append(mdid).Append(")");
                            cmd.CommandText = sqlSelect.ToString();
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }

                        //解决已绑定过会员卡的用户，再次绑定新卡时，新卡无法和微信绑定问题
                        cmd.Parameters.Clear();
                        sqlSelect.Length = 0;
                        // Touches any WX_HYKHYXX row for this HYID, whatever its unionid. If such
                        // a row exists the count is non-zero, so control goes to the "already
                        // bound" branch and the whole transaction, including the TJRID change, is
                        // rolled back. The insert path runs only for a card with no link at all.
                        sqlSelect.Append("update WX_HYKHYXX set UNIONID=UNIONID,TJRID=").Append(iTjrid);
                        sqlSelect.Append(" where HYID=").Append(vipId);//HYID是唯一值，不会触发会员卡变为新卡
                        cmd.CommandText = sqlSelect.ToString();
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            cmd.Parameters.Clear();
                            sqlSelect.Length = 0;
                            sqlSelect.Append("insert into WX_HYKHYXX(UNIONID,HYID,TJRID)");
                            sqlSelect.Append(" values (");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "UNIONID", "");
                            sqlSelect.Append(",").Append(vipId).Append(",").Append(iTjrid).Append(")");
                            cmd.CommandText = sqlSelect.ToString();
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                            cmd.ExecuteNonQuery();

                            // Local card and personal-info rows are created only for a card the
                            // CRM knows but HYK_HYXX lacks, and only on the insert path.
                            if (!exist)
                            {
                                cmd.Parameters.Clear();
                                sqlSelect.Length = 0;
                                sqlSelect.Append(" insert into HYK_HYXX ");
                                sqlSelect.Append(" (HYID, HYKTYPE,MDID, HYK_NO,CDNR, JKRQ, BJ_PSW,YXQ");
                                sqlSelect.Append(" ,DJSJ,DJR,DJRMC,STATUS,FFSX,KHID,HY_NAME,WX_CARD,TJRSJHM");
                                if (CrmAppServerPlatform.Config.IsBFCRM10)
                                {
                                    sqlSelect.Append(",GKID");
                                }
                                sqlSelect.Append(" ) ");
                                sqlSelect.Append(" values");
                                // Values line up with the column list as HYID, HYKTYPE, MDID, then
                                // HYK_NO, CDNR, JKRQ, BJ_PSW = 0, YXQ, DJSJ, DJR = configured user
                                // id, DJRMC, STATUS, FFSX and KHID = 0, HY_NAME, WX_CARD = 1,
                                // TJRSJHM, and GKID last when IsBFCRM10 is on. Both the column
                                // list and the values must change together.
                                sqlSelect.Append(" (").Append(vipId).Append(",").Append(hyktype).Append(",").Append(mdid);
                                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "HYK_NO", "");
                                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "CDNR", "");
                                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "JKRQ", "");
                                sqlSelect.Append(" ,0");
                                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "YXQ", "");
                                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "DJSJ", "");
                                sqlSelect.Append(" ,").Append(CrmAppServerPlatform.Config.userid);
                                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "DJRMC", "");
                                sqlSelect.Append(",0,0,0");
                                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "HY_NAME", "");
                                sqlSelect.Append(" ,1");
                                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "TJRSJHM", "");
                                if (CrmAppServerPlatform.Config.IsBFCRM10)
                                {
                                    sqlSelect.Append(",").Append(gkid);
                                }
                                sqlSelect.Append(" )");
                                cmd.CommandText = sqlSelect.ToString();
                                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 40, "HYK_NO", hyk_no);
                                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 200, "CDNR", cdnr);
                                // JKRQ and YXQ store the date part only, while DJSJ keeps the full
                                // database time. The Chinese-text fields pass
                                // DbCharSetIsNotChinese to the parameter helper.
                                BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "JKRQ", dbTime.Date);
                                BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "YXQ", yxqValue.Date);
                                BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbTime);
                                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 40, "DJRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 40, "HY_NAME", cardInfo.vipName, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 20, "TJRSJHM", submitData.refereeMobile);
                                cmd.ExecuteNonQuery();


                                cmd.Parameters.Clear();
                                sqlSelect.Length = 0;
                                // Under IsBFCRM10 the personal profile goes to HYK_GKDA keyed by
                                // the new GKID; otherwise it goes to HYK_GRXX keyed by HYID. The
                                // rest of the statement is shared, so the first value is the only
                                // part that differs.
                                if (CrmAppServerPlatform.Config.IsBFCRM10)
                                {
                                    sqlSelect.Append(" insert into HYK_GKDA");
                                    sqlSelect.Append(" (GKID,DJSJ,DJR,DJRMC,GXSJ,GXR,GXRMC,SEX,SJHM,SFZBH)");
                                }
                                else
                                {
                                    sqlSelect.Append(" insert into HYK_GRXX");
                                    sqlSelect.Append(" (HYID,DJSJ,DJR,DJRMC,GXSJ,GXR,GXRMC,SEX,SJHM,SFZBH)");
                                }
                                sqlSelect.Append(" values");
                                if (CrmAppServerPlatform.Config.IsBFCRM10)
                                {
                                    sqlSelect.Append(" (").Append(gkid);
                                }
                                else
                                {
                                    sqlSelect.Append(" (").Append(vipId);
                                }
                                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "DJSJ", "");
                                sqlSelect.Append(" ,").Append(CrmAppServerPlatform.Config.userid);
                                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "DJRMC", "");
                                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "GXSJ", "");
                                sqlSelect.Append(" ,").Append(CrmAppServerPlatform.Config.userid);
                                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "GXRMC", "");
                                // Gender is written into the SQL text as a literal. The creator
                                // (DJR) and the updater (GXR) are both the configured user id, and
                                // their names are both the configured user name.
                                sqlSelect.Append(" ,").Append(cardInfo.gender);
                                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "SJHM", "");
                                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "SFZBH", "");
                                sqlSelect.Append(" )");
                                cmd.CommandText = sqlSelect.ToString();

                                BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbTime);
                                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 40, "DJRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "GXSJ", dbTime);
                                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 40, "GXRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                // The profile row stores the encrypted mobile, while WX_BINDCARDJL
                                // below stores the mobile as submitted.
                                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 60, "SJHM", djsjmSJHMEnc);
                                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 20, "SFZBH", cardInfo.idCardCode);

                                cmd.ExecuteNonQuery();
                            }


                            cmd.Parameters.Clear();
                            sqlSelect.Length = 0;
                            // Writes the bind record with LX = 2, the card's own store as MDID,
                            // and both the referee phone and the resolved referee id; iTjrid is 0
                            // when no referee was given.
                            sqlSelect.Append(" insert into WX_BINDCARDJL");
                            sqlSelect.Append(" (JYBH, HYID,OPENID, UNIONID,HYKTYPE,LX,SJHM, MDID, DJSJ,PUBLICID,TJRSJHM,TJRID)");
                            sqlSelect.Append(" values");
                            sqlSelect.Append(" (").Append(jybh);
                            sqlSelect.Append(" ,").Append(vipId);
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "OPENID", "");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "UNIONID", "");
                            sqlSelect.Append(" ,").Append(cardInfo.vipCardType);
                            sqlSelect.Append(" ,2");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "SJHM", "");
                            sqlSelect.Append(" ,").Append(cardInfo.storeid);
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "DJSJ", "");
                            sqlSelect.Append(" ,").Append(AppHtml5InterfaceData.publicid);
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "TJRSJHM", "");
                            sqlSelect.Append(" ,").Append(iTjrid);
                            sqlSelect.Append(" )");
                            cmd.CommandText = sqlSelect.ToString();
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 20, "SJHM", submitData.mobile);
                            BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbTime);
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 20, "TJRSJHM", submitData.refereeMobile);
                            cmd.ExecuteNonQuery();

                            resultMsg = "微信绑卡成功！";

                            // A promotion gift is attempted only when the rule lookup and the
                            // limit check both passed. CardconformLimit overwrites errorMsg, and
                            // any message it leaves makes the commit check below roll back the
                            // entire bind, not just the gift.
                            if (existPromRule)
                            {
                                //成功
                                bool result2 = PromProc.CardconformLimit(out errorMsg, cmd, promRuleOpenCardBillItem, AppHtml5InterfaceData, vipId, weChatMemberCardInfo.vipType, dbTime, promRuleOpenCardBill);
                                if (result2)
                                {
                                    //可以赠送
                                    BravaLia.Crm.AppRule.AppPrize apPrize = new BravaLia.Crm.AppRule.AppPrize();//我们的规则基于兑奖的规则(因为最开始设计时绑卡没有奖励_哎~)
                                    // The bind gift is passed in as a prize record: Inx = -1, the
                                    // gift group comes from the matched rule item, and the count
                                    // is 1.
                                    apPrize.Inx = -1;
                                    apPrize.GiftGroupId = promRuleOpenCardBillItem.giftGroupId;
                                    apPrize.GiftGroupNumber = 1;
                                    storeid = cardInfo.storeid;
                                    // The gift call gets the card's store, the bind record number
                                    // jybh, the rule's prize valid date and the same cmd, so its
                                    // writes commit or roll back with the bind.
                                    result2 = PromProc.WeChatSubmitGiftGroupNoLimit(out errorMsg,apPrize, 6, storeid, cmd, jybh, promRuleOpenCardBill.prizeValidDate, 5, "微信绑卡", 0, 1, CrmPubUtils.crmType.JFBDD
                                        , AppHtml5InterfaceData, weChatMemberCardInfo);
                                    if (result2)
                                    {
                                        // On success the response text becomes the promotion
                                        // bill's note instead of the default success message.
                                        resultMsg = promRuleOpenCardBill.billNote;
                                    }
                                    else
                                    {
                                        // apiStatus is set to the literal 1, and the gift error
                                        // message also leaves errorMsg non-empty, which rolls back
                                        // the whole transaction.
                                        AppInterfaceData.apiStatus = 1;
                                        AppInterfaceData.info = errorMsg;
                                    }
                                }
                            }

                            cmd.Parameters.Clear();
                            sqlSelect.Length = 0;
                            // Makes this card the unionid's current choice: the existing
                            // WX_CHOICEHYK row is repointed, or one is inserted when the update
                            // touches no row. WeChatGetBoundCard reads this row to flag isFirst.
                            sqlSelect.Append(" update WX_CHOICEHYK set HYID=").Append(vipId);
                            sqlSelect.Append(" where UNIONID=");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "UNIONID", "");
                            cmd.CommandText = sqlSelect.ToString();
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            if (cmd.ExecuteNonQuery() == 0)
                            {
                                cmd.Parameters.Clear();
                                sqlSelect.Length = 0;
                                sqlSelect.Append("insert into WX_CHOICEHYK(UNIONID,HYID)");
                                sqlSelect.Append("values(");
                                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "UNIONID", "");
                                sqlSelect.Append(",").Append(vipId);
                                sqlSelect.Append(")");
                                cmd.CommandText = sqlSelect.ToString();
                                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                cmd.ExecuteNonQuery();
                            }
                            // The referee phone is also written to HYK_HYXX.TJRSJHM, so a card
                            // that already existed locally gets it too, not only a newly inserted
                            // one.
                            if (!string.IsNullOrEmpty(submitData.refereeMobile))
                            {
                                cmd.Parameters.Clear();
                                sqlSelect.Length = 0;
                                sqlSelect.Append(" update HYK_HYXX set TJRSJHM="); //推荐人手机号存放HYK_HYXX.TJRSJHM 20190716
                                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "TJRSJHM", "");
                                sqlSelect.Append(" where HYID=").Append(vipId);
                                cmd.CommandText = sqlSelect.ToString();
                                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 20, "TJRSJHM", submitData.refereeMobile);
                                cmd.ExecuteNonQuery();
                            }
                            if (!string.IsNullOrEmpty(submitData.cph))
                            {
                                cmd.Parameters.Clear();
                                sqlSelect.Length = 0;
                                // Sets PLATENO to the value it already has, for rows of this
                                // unionid that already hold that plate, so only the affected-row
                                // count matters. Zero rows means this plate is new for the user
                                // and is inserted; other plates of the same unionid are left
                                // untouched.
                                sqlSelect.Append("update WX_PLATENO set PLATENO=");
                                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "PLATENO", "");
                                sqlSelect.Append(" where unionid=");
                                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "UNIONID", "");
                                sqlSelect.Append(" and PLATENO=");
                                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "OLDPLATENO", "");
                                cmd.CommandText = sqlSelect.ToString();
                                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 20, "PLATENO", submitData.cph);
                                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 20, "OLDPLATENO", submitData.cph);
                                if (cmd.ExecuteNonQuery() == 0)
                                {
                                    cmd.Parameters.Clear();
                                    sqlSelect.Length = 0;
                                    sqlSelect.Append(" insert into WX_PLATENO");
                                    sqlSelect.Append(" (UNIONID,PLATENO) values(");
                                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "UNIONID", "");
                                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "PLATENO", "");
                                    sqlSelect.Append(")");
                                    cmd.CommandText = sqlSelect.ToString();
                                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 20, "PLATENO", submitData.cph);
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            // The WX_NO sequence is drawn before the WX_USER update, but the
                            // number is written only when the insert branch below runs.
                            int wxNo = SeqGenerator.GetSeq("CRMDB", "WX_NO", 1);//绑卡成功生成会员的唯一编号
                            // Left-pads the number with zeros to six characters, so 42 becomes
                            // "000042". A number with more than six digits is kept whole, e.g.
                            // 1234567 stays "1234567".
                            string wxZh = wxNo.ToString().PadLeft(6, '0');
                            cmd.Parameters.Clear();
                            sqlSelect.Length = 0;
                            sqlSelect.Append(" update  WX_USER set STATUS=1");//绑卡的时候，和微信用户表关联标识ExistMember
                            // Appends the DJSJ assignment to the SET list after STATUS=1; the
                            // extra "=" argument has to make the helper emit an assignment, not a
                            // bare placeholder. The WX_USER row for this openid is marked with
                            // status 1.
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "DJSJ", "=");
                            sqlSelect.Append(" where OPENID=");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "OPENID", "");
                            cmd.CommandText = sqlSelect.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbTime);
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                            // No WX_USER row for this openid yet, so one is created with status 1,
                            // the public id, the bind time and the zero-padded WX_NO written as a
                            // quoted literal.
                            if (cmd.ExecuteNonQuery() == 0)
                            {
                                cmd.Parameters.Clear();
                                sqlSelect.Length = 0;
                                sqlSelect.Append(" insert into WX_USER(OPENID,PUBLICID,STATUS,DJSJ,WX_NO)");
                                sqlSelect.Append("values(");
                                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "OPENID", "");
                                sqlSelect.Append(",").Append(AppHtml5InterfaceData.publicid);
                                sqlSelect.Append(",1");
                                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "DJSJ", "");
                                sqlSelect.Append(",'").Append(wxZh).Append("'");
                                sqlSelect.Append(")");
                                cmd.CommandText = sqlSelect.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                                BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbTime);
                                cmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            // Reached when a WX_HYKHYXX row already existed for this HYID.
                            // errorMsg is set, so the transaction rolls back and the client sees
                            // isVip = bound with the "already bound" text.
                            errorMsg = "该微信号已绑定过!";
                            AppInterfaceData.isVip = (int)WeChatBindStatus.bound;
                            AppInterfaceData.info = errorMsg;
                        }
                        // The single commit point: any message left in errorMsg by this point,
                        // from the duplicate branch or the gift helpers, discards all writes of
                        // the transaction.
                        if (errorMsg.Length > 0) trans.Rollback(); else trans.Commit();
                    }
                    catch (Exception e)
                    {
                        // Any exception inside the transaction rolls it back. A MyDbException is
                        // logged with its message only; other exceptions also log the SQL text
                        // that was running. The client gets only the generic message.
                        trans.Rollback();
                        errorMsg = "微信服务处理出错";
                        if (e is MyDbException)
                        {
                            AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                            AppInterfaceData.info = errorMsg;
                            tempMsg = errorMsg + " " + e.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                            AppInterfaceData.info = errorMsg;
                            tempMsg = errorMsg + " " + e.Message + " " + cmd.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatBindCard:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + tempMsg + "\r\n");
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // Covers failures before the transaction started and exceptions thrown from the
                // rollback path. The command text is logged for non-MyDbException errors so the
                // failing statement can be traced.
                errorMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.info = errorMsg;
                    tempMsg = errorMsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.info = errorMsg;
                    tempMsg = errorMsg + " " + e.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatBindCard:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + tempMsg + "\r\n");
                return;
            }
            finally
            {
                // The connection is closed on every exit from the try block, including the early
                // returns after each failed check.
                conn.Close();
            }

            // Reached only without exceptions: a message left by the skipped write block or by the
            // rolled-back transaction becomes an error response, while data still carries
            // resultMsg, which may be empty.
            if (errorMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                AppInterfaceData.info = errorMsg;
            }
            AppInterfaceData.data = resultMsg;
        }

        /// <summary>
        /// 解绑微信用户和会员卡的绑定关系
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="submitData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatUnBindCard(out CrmAppInterface AppInterfaceData, WeChatServerUnBindCard_Param submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Removes the binding between the caller's unionid and the card found by
            // FindVipBaseInformation. The CRM is unbound first, then the local WX_HYKHYXX and
            // WX_CHOICEHYK rows are deleted and a WX_CANCELHYXX record is written in one
            // transaction.
            string errorMsg = string.Empty;
            string resultMsg = string.Empty;
            string tempMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DateTime curTime = DateTime.Now;
            WeChatServerUnBindCard_Result resultData = new WeChatServerUnBindCard_Result();
            // retflag codes used by this method: 1 before any outcome, 2 when the CRM unbind
            // fails, 3 when the local transaction fails, 0 on success.
            resultData.retflag = 1;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sqlSelect = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                // Unlike the bind handlers, a failed Open is reported in the response and logged
                // instead of being thrown.
                errorMsg = "微信服务处理出错";
                AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                AppInterfaceData.info = errorMsg;

                Log_Error.Error("解绑微信会员卡", "WeChatUnBindCard", new object[] { AppHtml5InterfaceData.unionid, e.ToString(), cmd.CommandText });
                return;
            }
            try
            {
                WeChatMemberCardInfo weChatMemberCardInfo = null;
                // The out parameter replaces the AppInterfaceData created above, so the response
                // returned is whatever this helper builds. A positive apiStatus from it ends the
                // request with that helper's response.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out weChatMemberCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;

                int vipId = weChatMemberCardInfo.vipId;
                string vipCode = weChatMemberCardInfo.cardCode;
                // The helper may return the card without a phone number. In that case it is read
                // from HYK_GRXX and decrypted with DecSJHM, because the CRM unbind needs the plain
                // mobile.
                if (vipId > 0 && string.IsNullOrEmpty(weChatMemberCardInfo.mobile))
                {
                    sqlSelect.Length = 0;
                    sqlSelect.Append(" select A.SJHM from HYK_GRXX A where A.HYID=").Append(weChatMemberCardInfo.vipId);
                    cmd.CommandText = sqlSelect.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        weChatMemberCardInfo.mobile = BravaLia.Pub.DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                    }
                    dr.Close();
                    cmd.Parameters.Clear();
                    if (!string.IsNullOrEmpty(weChatMemberCardInfo.mobile))
                    {
                        try
                        {
                            // A decryption failure clears the mobile and is logged instead of
                            // thrown, so it ends in the "phone number unavailable" error just
                            // below.
                            weChatMemberCardInfo.mobile = CrmEnCryptUtils.DecSJHM(weChatMemberCardInfo.mobile, cmd);
                        }
                        catch (Exception e)
                        {
                            weChatMemberCardInfo.mobile = string.Empty;
                            Log_Error.Error("解绑微信会员卡-手机号解密", "WeChatUnBindCard", new object[] { AppHtml5InterfaceData.unionid, weChatMemberCardInfo.mobile, e.ToString() });
                        }
                    }
                }
                // An empty mobile ends the request here, whether the helper gave none and the
                // lookup found none, or the lookup found one that failed to decrypt.
                if (string.IsNullOrEmpty(weChatMemberCardInfo.mobile))
                {
                    errorMsg = "会员手机号获取异常";
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.info = errorMsg;
                    return;
                }

                //解除crm绑定关系
                ICrmBLL crmBll = new ICrmBLL();
                bool result = false;
                string crmAppInterface = string.Empty;
                // The CRM unbind receives the unionid, the plain mobile and the card code.
                UnBindVipCard_P unBindParam = new UnBindVipCard_P();
                unBindParam.unionId = AppHtml5InterfaceData.unionid;
                unBindParam.mobile = weChatMemberCardInfo.mobile;
                unBindParam.vipCode = vipCode;
                result = crmBll.SubmitUnBindVipCard(unBindParam, out crmAppInterface, out errorMsg);
                // The CRM's own message goes only to the log. The client sees the generic error
                // with retflag 2, and no local row has been touched.
                if (!result)
                {
                    errorMsg = "微信服务处理出错";
                    resultData.retflag = 2;
                    resultData.note = "会员解绑失败！";
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.info = errorMsg;
                    AppInterfaceData.data = resultData;
                    Log_Error.Error("解绑微信会员卡-crm解绑错误", "WeChatUnBindCard", new object[] { vipId, unBindParam, result, crmAppInterface, errorMsg });
                    return;
                }

                // The cancel-record number and the database time are taken before the transaction
                // starts.
                int jlbh = SeqGenerator.GetSeq("CRMDB", "WX_CANCELHYXX", 1);   //绑卡解绑记录标识
                DateTime dbTime = BravaLia.Pub.DbUtils.GetDbServerTime(cmd);
                DbTransaction trans = conn.BeginTransaction();  // crm关系解除成功，再解除微信关系，微信绑定关系失败，未删除时，操作失败，crm解除的不回滚；若是微信数据优先，则会导致crm绑定关系失败。
                try
                {
                    cmd.Transaction = trans;
                    cmd.Parameters.Clear();
                    sqlSelect.Length = 0;
                    // Deletes every WX_HYKHYXX link for this HYID, whatever unionid it holds, and
                    // then every WX_CHOICEHYK row pointing at it. No current choice is left for
                    // this card.
                    sqlSelect.Append("delete from WX_HYKHYXX  where HYID=").Append(vipId);
                    cmd.CommandText = sqlSelect.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    cmd.ExecuteNonQuery();

                    cmd.Parameters.Clear();
                    sqlSelect.Length = 0;
                    sqlSelect.Append("delete from WX_CHOICEHYK  where HYID=").Append(vipId);
                    cmd.CommandText = sqlSelect.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    cmd.ExecuteNonQuery();

                    cmd.Parameters.Clear();
                    sqlSelect.Length = 0;
                    // The cancel record keeps the card number and type, openid, unionid, public
                    // id, the configured user as registrar, and the database time.
                    sqlSelect.Append("insert into WX_CANCELHYXX(JLBH,HYID,HYK_NO,HYKTYPE,OPENID,DJR,DJSJ,DJRMC,UNIONID,PUBLICID)");
                    sqlSelect.Append(" values(").Append(jlbh);
                    sqlSelect.Append(",").Append(vipId);
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "HYK_NO", "");
                    sqlSelect.Append(",").Append(weChatMemberCardInfo.vipType);
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "OPENID", "");
                    sqlSelect.Append(",").Append(CrmAppServerPlatform.Config.userid);
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "DJSJ", "");
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "DJRMC", "");
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "UNIONID", "");
                    sqlSelect.Append(",").Append(AppHtml5InterfaceData.publicid);
                    sqlSelect.Append(")");
                    cmd.CommandText = sqlSelect.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 40, "HYK_NO", vipCode);
                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                    BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbTime);
                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 40, "DJRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                    cmd.ExecuteNonQuery();

                    cmd.Parameters.Clear();
                    // Parameters are cleared before the commit so the shared command holds nothing
                    // stale.
                    trans.Commit();

                    resultData.retflag = 0;
                    resultData.note = "解绑成功！";
                }
                catch (Exception e)
                {
                    // A local failure rolls back the deletes and the record, but the CRM unbind
                    // has already been done.
                    trans.Rollback();
                    resultData.retflag = 3;
                    resultData.note = "数据更新失败";
                    errorMsg = "微信服务处理出错";
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.info = errorMsg;
                    AppInterfaceData.data = resultData;
                    Log_Error.Error("解绑微信会员卡-DB", "WeChatUnBindCard", new object[] { AppHtml5InterfaceData.unionid, vipId, e.ToString(), cmd.CommandText });
                    return;
                }

            }
            catch (Exception e)
            {
                // Outer failures, for example from the lookup or the CRM call, produce the generic
                // error without retflag details in data.
                errorMsg = "微信服务处理出错";
                AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                AppInterfaceData.info = errorMsg;
                Log_Error.Error("解绑微信会员卡-All", "WeChatUnBindCard", new object[] { AppHtml5InterfaceData.unionid, e.ToString(), cmd.CommandText });
                return;
            }
            finally
            {
                conn.Close();
            }
            if (errorMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                AppInterfaceData.info = errorMsg;
            }
            // On success data carries retflag 0 and the "unbind succeeded" note.
            AppInterfaceData.data = resultData;
        }

        /// <summary>
        /// 同手机号的会员卡切换
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="submitData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatChangeCardBySamePhone(out CrmAppInterface AppInterfaceData, WeChatChangeCardBySamePhone_Param submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Swaps the caller's bound card for another card with the same phone number in two
            // committed stages. The first stage unbinds the old card in the CRM and deletes its
            // local links. The second binds the new card in the CRM and creates its local links,
            // carrying the old referee id across.
            string errorMsg = string.Empty;
            string resultMsg = string.Empty;
            string tempMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DateTime curTime = DateTime.Now;
            WeChatChangeCardBySamePhone_Result resultData = new WeChatChangeCardBySamePhone_Result();
            // retflag stays 1 after the unbind stage succeeds; only the commit of the bind stage
            // sets it to 0. 2 means the CRM unbind failed and 3 means the local unbind failed.
            resultData.retflag = 1;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sqlSelect = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                errorMsg = "微信服务处理出错";
                AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                AppInterfaceData.info = errorMsg;

                Log_Error.Error("同手机号的会员卡切换", "WeChatChangeCardBySamePhone", new object[] { AppHtml5InterfaceData.unionid, e.ToString(), cmd.CommandText });
                return;
            }
            try
            {
                /************** 解绑旧卡 ***************/
                WeChatMemberCardInfo weChatMemberCardInfo = null;
                // As in WeChatUnBindCard, the helper replaces AppInterfaceData and decides the
                // current card. A positive apiStatus ends the request here.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out weChatMemberCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;

                int vipId = weChatMemberCardInfo.vipId;
                string vipCode = weChatMemberCardInfo.cardCode;
                // The phone lookup and decryption run only for a positive vipId whose mobile is
                // empty; otherwise the mobile check below decides.
                if (vipId > 0)
                {
                    if (string.IsNullOrEmpty(weChatMemberCardInfo.mobile))
                    {
                        sqlSelect.Length = 0;
                        sqlSelect.Append(" select A.SJHM from HYK_GRXX A where A.HYID=").Append(weChatMemberCardInfo.vipId);
                        cmd.CommandText = sqlSelect.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        dr = cmd.ExecuteReader();
                        if (dr.Read())
                        {
                            weChatMemberCardInfo.mobile = BravaLia.Pub.DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                        }
                        dr.Close();
                        cmd.Parameters.Clear();
                        if (!string.IsNullOrEmpty(weChatMemberCardInfo.mobile))
                        {
                            try
                            {
                                weChatMemberCardInfo.mobile = CrmEnCryptUtils.DecSJHM(weChatMemberCardInfo.mobile, cmd);
                            }
                            catch (Exception e)
                            {
                                weChatMemberCardInfo.mobile = string.Empty;
                                Log_Error.Error("同手机号的会员卡切换-手机号解密", "WeChatChangeCardBySamePhone", new object[] { AppHtml5InterfaceData.unionid, weChatMemberCardInfo.mobile, e.ToString() });
                            }
                        }
                    }
                }

                if (string.IsNullOrEmpty(weChatMemberCardInfo.mobile))
                {
                    errorMsg = "会员手机号获取异常";
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.info = errorMsg;
                    return;
                }
                ICrmBLL crmBll = new ICrmBLL();
                bool crmResult = false;

                VipCardInfo cardInfo = null;
                crmResult = false;
                errorMsg = string.Empty;
                resultMsg = string.Empty;
                // The target card comes from the CRM by the id the client sent. A false return is
                // a service failure, not "not found", and gets the busy message.
                crmResult = crmBll.GetVipCardInfoById(submitData.newVipId, out cardInfo, out errorMsg);

                // 检查目标会员账户
                if (!crmResult)
                {
                    AppInterfaceData.info = "服务器繁忙，请稍后重试!"; //可能存在数据库连接超时等问题
                    resultMsg = errorMsg;
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.isVip = (int)WeChatBindStatus.failed;
                    return;
                }
                if (cardInfo == null || cardInfo.vipId <= 0)
                {
                    errorMsg = "目标会员卡不存在!";
                    AppInterfaceData.info = errorMsg;
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.isVip = (int)WeChatBindStatus.failed;
                    return;
                }
                // The same exact 无效卡 status text test as in binding, applied to the target card.
                if (cardInfo.status.Equals("无效卡"))
                {
                    errorMsg = "目标会员卡状态为：" + cardInfo.status + "，如需换卡，请到客服中心做相应处理";
                    AppInterfaceData.info = errorMsg;
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.isVip = (int)WeChatBindStatus.failed;
                    return;
                }
                // The two cards must share a phone number. This compares the current card's plain
                // mobile with the target card's CRM mobile as exact strings.
                if (!weChatMemberCardInfo.mobile.Equals(cardInfo.mobile))
                {
                    errorMsg = "目标会员卡与当前账户的手机号不符!";
                    AppInterfaceData.info = errorMsg;
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    return;
                }
                // The target card is refused if the CRM already records a unionid for it, whatever
                // that unionid is.
                if (!string.IsNullOrEmpty(cardInfo.unionId))
                {
                    errorMsg = "目标会员卡已绑定微信!";
                    AppInterfaceData.info = errorMsg;
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    return;
                }

                //检查新绑定会员卡是否进行了绑定
                bool existNewVipBinded = false;
                // The CRM check alone is not enough: a local WX_HYKHYXX row for the target HYID
                // also blocks the swap.
                cmd.Parameters.Clear();
                sqlSelect.Length = 0;
                sqlSelect.Append("SELECT 1 FROM WX_HYKHYXX WHERE HYID=").Append(cardInfo.vipId);
                cmd.CommandText = sqlSelect.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    existNewVipBinded = true;
                }
                dr.Close();

                if (existNewVipBinded)
                {
                    errorMsg = "目标会员卡已绑定微信!";
                    AppInterfaceData.info = errorMsg;
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    return;
                }

                /************** 解除旧卡 ***************/
                DateTime dbTime = BravaLia.Pub.DbUtils.GetDbServerTime(cmd);
                DbTransaction trans = null;
                int tjrid = 0;
                bool result = false;
                errorMsg = string.Empty;
                string errorTemp = string.Empty;
                UnBindVipCard_P unBindParam = new UnBindVipCard_P();
                unBindParam.unionId = AppHtml5InterfaceData.unionid;
                unBindParam.mobile = weChatMemberCardInfo.mobile;
                unBindParam.vipCode = vipCode;
                // The old card is unbound in the CRM before any local change. The helper's outputs
                // are logged in both success and failure, and on failure data carries retflag 2.
                result = crmBll.SubmitUnBindVipCard(unBindParam, out errorTemp, out errorMsg);
                Log_BllProc.Info("同手机号的会员卡切换-crm解绑旧卡", "WeChatChangeCardBySamePhone", new object[] { vipId, unBindParam, result, errorTemp, errorMsg });
                if (!result)
                {
                    errorMsg = "会员解绑失败！";
                    resultData.retflag = 2;
                    resultData.note = errorMsg;
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.info = errorMsg;
                    AppInterfaceData.data = resultData;
                    Log_Error.Error("同手机号的会员卡切换-crm解绑旧卡错误", "WeChatChangeCardBySamePhone", new object[] { vipId, unBindParam, result, errorTemp, errorMsg });
                    return;
                }

                cmd.Parameters.Clear();
                sqlSelect.Length = 0;
                // Reads the old card's referee id before its link row is deleted, so the new link
                // can keep it; a missing row leaves tjrid at 0.
                sqlSelect.Append("SELECT TJRID FROM WX_HYKHYXX where HYID=").Append(vipId);
                cmd.CommandText = sqlSelect.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    tjrid = BravaLia.Pub.DbUtils.GetInt(dr, 0);
                }
                dr.Close();

                int jlbh = SeqGenerator.GetSeq("CRMDB", "WX_CANCELHYXX", 1);   //绑卡解绑记录标识
               
                trans = conn.BeginTransaction();  // crm关系解除成功，再解除微信关系，微信绑定关系失败，未删除时，操作失败，crm解除的不回滚；若是微信数据优先，则会导致crm绑定关系失败。
                try
                {
                    cmd.Transaction = trans;
                    cmd.Parameters.Clear();
                    sqlSelect.Length = 0;
                    // Same local unbind as WeChatUnBindCard: delete the links and choices for the
                    // old HYID, then write a WX_CANCELHYXX record. This transaction commits on its
                    // own before the new card is bound.
                    sqlSelect.Append("delete from WX_HYKHYXX  where HYID=").Append(vipId);
                    cmd.CommandText = sqlSelect.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    cmd.ExecuteNonQuery();

                    cmd.Parameters.Clear();
                    sqlSelect.Length = 0;
                    sqlSelect.Append("delete from WX_CHOICEHYK  where HYID=").Append(vipId);
                    cmd.CommandText = sqlSelect.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    cmd.ExecuteNonQuery();

                    cmd.Parameters.Clear();
                    sqlSelect.Length = 0;
                    sqlSelect.Append("insert into WX_CANCELHYXX(JLBH,HYID,HYK_NO,HYKTYPE,OPENID,DJR,DJSJ,DJRMC,UNIONID,PUBLICID)");
                    sqlSelect.Append(" values(").Append(jlbh);
                    sqlSelect.Append(",").Append(vipId);
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "HYK_NO", "");
                    sqlSelect.Append(",").Append(weChatMemberCardInfo.vipType);
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "OPENID", "");
                    sqlSelect.Append(",").Append(CrmAppServerPlatform.Config.userid);
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "DJSJ", "");
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "DJRMC", "");
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "UNIONID", "");
                    sqlSelect.Append(",").Append(AppHtml5InterfaceData.publicid);
                    sqlSelect.Append(")");
                    cmd.CommandText = sqlSelect.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 40, "HYK_NO", vipCode);
                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                    BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbTime);
                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 40, "DJRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                    cmd.ExecuteNonQuery();

                    cmd.Parameters.Clear();
                    trans.Commit();
                    resultData.retflag = 1;
                    resultData.note = "解绑成功！";
                }
                catch (Exception e)
                {
                    // If the local unbind fails, the CRM unbind stays in effect and no binding of
                    // the new card is attempted.
                    trans.Rollback();
                    errorMsg = "解绑步骤，数据更新失败！";
                    resultData.retflag = 3;
                    resultData.note = errorMsg;
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.info = errorMsg;
                    AppInterfaceData.data = resultData;
                    Log_Error.Error("同手机号的会员卡切换-解绑旧卡-DB", "WeChatChangeCardBySamePhone", new object[] { AppHtml5InterfaceData.unionid, vipId, e.ToString(), cmd.CommandText });
                    return;
                }

                /************** 绑定新卡 ***************/
                result = false;
                errorMsg = string.Empty;
                BindVipCard_R bindResult = null;
                // Binds the target card in the CRM with its own mobile and code and an empty
                // plate. The old card's unbind is already committed, so an early return from here
                // on leaves this unionid with no local link.
                BindVipCard_P bindParam = new BindVipCard_P();
                bindParam.unionId = AppHtml5InterfaceData.unionid;
                bindParam.mobile = cardInfo.mobile;
                bindParam.vipCode = cardInfo.vipCode;
                bindParam.plateNo = string.Empty;
                result = crmBll.SubmitBindVipCard(bindParam, out bindResult, out errorMsg);
                if (!result)
                {
                    AppInterfaceData.info = errorMsg;
                    resultMsg = errorMsg;
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.isVip = (int)WeChatBindStatus.failed;
                    return;
                }
                Log_BllProc.Info("同手机号的会员卡切换-crm绑定新卡", "WeChatChangeCardBySamePhone", new object[] { cardInfo.vipId, bindParam, result, bindResult, errorMsg });

                // As in WeChatBindCard, a target card missing from HYK_HYXX gets local card and
                // profile rows, and a GKID only under IsBFCRM10.
                bool exist = false;
                cmd.Parameters.Clear();
                sqlSelect.Length = 0;
                sqlSelect.Append("select HYID from HYK_HYXX where HYID=").Append(cardInfo.vipId);
                cmd.CommandText = sqlSelect.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    exist = true;
                }
                dr.Close();

                int hyktype = cardInfo.vipCardType;
                string hyk_no = cardInfo.vipCode;
                string cdnr = cardInfo.vipCode;
                DateTime yxqValue = DateTime.MinValue;
                DateTime.TryParse(cardInfo.validDate, out yxqValue);
                int gkid = 0;
                int mdid = cardInfo.storeid;
                if (!exist)
                {
                    if (CrmAppServerPlatform.Config.IsBFCRM10)
                    {
                        gkid = SeqGenerator.GetSeq("CRMDB", "HYK_GKDA", 1);
                    }
                }
                int jybh = SeqGenerator.GetSeq("CRMDB", "WX_BINDCARDJL", 1);//交易编号

                trans = conn.BeginTransaction();
                try
                {
                    cmd.Transaction = trans;

                    cmd.Parameters.Clear();
                    sqlSelect.Length = 0;
                    // Inserted directly without the update-first probe used in WeChatBindCard; the
                    // checks above already required that no link exists for this HYID.
                    sqlSelect.Append("insert into WX_HYKHYXX(UNIONID,HYID,TJRID)");
                    sqlSelect.Append(" values (");
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "UNIONID", "");
                    sqlSelect.Append(",").Append(cardInfo.vipId).Append(",").Append(tjrid).Append(")");
                    cmd.CommandText = sqlSelect.ToString();
                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    cmd.ExecuteNonQuery();

                    if (!exist)
                    {
                        cmd.Parameters.Clear();
                        sqlSelect.Length = 0;
                        sqlSelect.Append(" insert into HYK_HYXX ");
                        sqlSelect.Append(" (HYID, HYKTYPE,MDID, HYK_NO,CDNR, JKRQ, BJ_PSW,YXQ");
                        sqlSelect.Append(" ,DJSJ,DJR,DJRMC,STATUS,FFSX,KHID,HY_NAME,WX_CARD,TJRSJHM");
                        if (CrmAppServerPlatform.Config.IsBFCRM10)
                        {
                            sqlSelect.Append(",GKID");
                        }
                        sqlSelect.Append(" ) ");
                        sqlSelect.Append(" values");
                        sqlSelect.Append(" (").Append(cardInfo.vipId).Append(",").Append(hyktype).Append(",").Append(mdid);
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "HYK_NO", "");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "CDNR", "");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "JKRQ", "");
                        sqlSelect.Append(" ,0");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "YXQ", "");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "DJSJ", "");
                        sqlSelect.Append(" ,").Append(CrmAppServerPlatform.Config.userid);
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "DJRMC", "");
                        sqlSelect.Append(",0,0,0");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "HY_NAME", "");
                        sqlSelect.Append(" ,1");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "TJRSJHM", "");
                        if (CrmAppServerPlatform.Config.IsBFCRM10)
                        {
                            sqlSelect.Append(",").Append(gkid);
                        }
                        sqlSelect.Append(" )");
                        cmd.CommandText = sqlSelect.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 40, "HYK_NO", hyk_no);
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 200, "CDNR", cdnr);
                        BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "JKRQ", dbTime.Date);
                        BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "YXQ", yxqValue.Date);
                        BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbTime);
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 40, "DJRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 40, "HY_NAME", cardInfo.vipName, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        // The new local card row gets an empty TJRSJHM, while the carried referee
                        // id goes into WX_HYKHYXX and WX_BINDCARDJL.
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 20, "TJRSJHM", string.Empty);
                        cmd.ExecuteNonQuery();

                        cmd.Parameters.Clear();
                        sqlSelect.Length = 0;
                        if (CrmAppServerPlatform.Config.IsBFCRM10)
                        {
                            sqlSelect.Append(" insert into HYK_GKDA");
                            sqlSelect.Append(" (GKID,DJSJ,DJR,DJRMC,GXSJ,GXR,GXRMC,SEX,SJHM,SFZBH)");
                        }
                        else
                        {
                            sqlSelect.Append(" insert into HYK_GRXX");
                            sqlSelect.Append(" (HYID,DJSJ,DJR,DJRMC,GXSJ,GXR,GXRMC,SEX,SJHM,SFZBH)");
                        }
                        sqlSelect.Append(" values");
                        if (CrmAppServerPlatform.Config.IsBFCRM10)
                        {
                            sqlSelect.Append(" (").Append(gkid);
                        }
                        else
                        {
                            sqlSelect.Append(" (").Append(cardInfo.vipId);
                        }
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "DJSJ", "");
                        sqlSelect.Append(" ,").Append(CrmAppServerPlatform.Config.userid);
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "DJRMC", "");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "GXSJ", "");
                        sqlSelect.Append(" ,").Append(CrmAppServerPlatform.Config.userid);
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "GXRMC", "");
                        sqlSelect.Append(" ,").Append(cardInfo.gender);
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "SJHM", "");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "SFZBH", "");
                        sqlSelect.Append(" )");
                        cmd.CommandText = sqlSelect.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                        BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbTime);
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 40, "DJRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "GXSJ", dbTime);
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 40, "GXRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        // The profile here receives cardInfo.mobile as returned by the CRM; no
                        // EncSJHM step runs in this method.
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 60, "SJHM", cardInfo.mobile);
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 20, "SFZBH", cardInfo.idCardCode);

                        cmd.ExecuteNonQuery();
                    }

                    cmd.Parameters.Clear();
                    sqlSelect.Length = 0;
                    sqlSelect.Append(" insert into WX_BINDCARDJL");
                    // This bind record has no TJRSJHM column, and TJRID takes the id carried over
                    // from the old card.
                    sqlSelect.Append(" (JYBH, HYID,OPENID, UNIONID,HYKTYPE,LX,SJHM, MDID, DJSJ,PUBLICID,TJRID)");
                    sqlSelect.Append(" values");
                    sqlSelect.Append(" (").Append(jybh);
                    sqlSelect.Append(" ,").Append(cardInfo.vipId);
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "OPENID", "");
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "UNIONID", "");
                    sqlSelect.Append(" ,").Append(cardInfo.vipCardType);
                    sqlSelect.Append(" ,2");
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "SJHM", "");
                    sqlSelect.Append(" ,").Append(cardInfo.storeid);
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "DJSJ", "");
                    sqlSelect.Append(" ,").Append(AppHtml5InterfaceData.publicid);
                    sqlSelect.Append(" ,").Append(tjrid);
                    sqlSelect.Append(" )");
                    cmd.CommandText = sqlSelect.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 20, "SJHM", cardInfo.mobile);
                    BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbTime);
                    cmd.ExecuteNonQuery();

                    cmd.Parameters.Clear();
                    sqlSelect.Length = 0;
                    // Points the unionid's current choice at the new card, inserting the row if
                    // the update touches none. The unbind stage has just deleted the choice rows
                    // for the old HYID.
                    sqlSelect.Append(" update WX_CHOICEHYK set HYID=").Append(cardInfo.vipId);
                    sqlSelect.Append(" where UNIONID=");
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "UNIONID", "");
                    cmd.CommandText = sqlSelect.ToString();
                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        cmd.Parameters.Clear();
                        sqlSelect.Length = 0;
                        sqlSelect.Append("insert into WX_CHOICEHYK(UNIONID,HYID)");
                        sqlSelect.Append("values(");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "UNIONID", "");
                        sqlSelect.Append(",").Append(cardInfo.vipId);
                        sqlSelect.Append(")");
                        cmd.CommandText = sqlSelect.ToString();
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    // errorMsg still holds the out value from SubmitBindVipCard; a non-empty one
                    // rolls back this stage with retflag 1, while a clean one commits with retflag
                    // 0.
                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        trans.Rollback();
                        resultData.retflag = 1;
                        resultData.note = "会员换卡，数据更新失败！";
                    }
                    else
                    {
                        trans.Commit();
                        resultData.retflag = 0;
                        resultData.note = "会员换卡成功";
                    }

                }
                catch (Exception e)
                {
                    // A failure here rolls back only the bind stage; the committed unbind and both
                    // CRM calls stay in effect.
                    trans.Rollback();
                    errorMsg = "微信服务处理出错";
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.info = errorMsg;
                    Log_Error.Error("同手机号的会员卡切换-DB", "WeChatChangeCardBySamePhone", new object[] { AppHtml5InterfaceData.unionid, e.ToString(), cmd.CommandText });
                    return;
                }
            }
            catch (Exception e)
            {
                errorMsg = "微信服务处理出错";
                AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                AppInterfaceData.info = errorMsg;
                Log_Error.Error("同手机号的会员卡切换-All", "WeChatChangeCardBySamePhone", new object[] { AppHtml5InterfaceData.unionid, e.ToString(), cmd.CommandText });
                return;
            }
            finally
            {
                conn.Close();
            }
            // A message left by a rolled-back bind stage becomes the error response, and data
            // still carries resultData with its note.
            if (errorMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                AppInterfaceData.info = errorMsg;
            }
            AppInterfaceData.data = resultData;
        }

        /// <summary>
        /// 获得当前绑定的会员卡
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetBoundCard(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Lists every card linked to the caller's unionid in WX_HYKHYXX and flags the one
            // named in WX_CHOICEHYK as current.
            string errorMsg = string.Empty;
            string tempMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatBoundCards resultData = new WeChatBoundCards();

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sqlSelect = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                // A failed Open is thrown as MyDbException rather than returned in the response.
                throw new MyDbException(e.Message, true);
            }
            try
            {
                // Guarantees data holds a list, so a unionid with no cards returns an empty Cards
                // list instead of null.
                if (resultData.Cards == null) resultData.Cards = new List<BoundCards>();
                string unionid = AppHtml5InterfaceData.unionid;
                int cardId = 0;
                cmd.Parameters.Clear();
                sqlSelect.Length = 0;
                // Reads the current choice first; with no WX_CHOICEHYK row cardId stays 0, and no
                // card is flagged.
                sqlSelect.Append("select HYID from WX_CHOICEHYK where UNIONID=");
                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "UNIONID", "");
                cmd.CommandText = sqlSelect.ToString();
                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid);
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    cardId = BravaLia.Pub.DbUtils.GetInt(dr, 0);
                }
                dr.Close();

                cmd.Parameters.Clear();
                sqlSelect.Length = 0;
                // The inner join with HYKDEF leaves out any linked card whose type has no HYKDEF
                // row; the rest come back sorted by card number.
                sqlSelect.Append(" select A.HYID,A.HYK_NO,A.HYKTYPE,A.MDID,C.HYKNAME");
                sqlSelect.Append(" from HYK_HYXX A,WX_HYKHYXX B,HYKDEF C");
                sqlSelect.Append(" where A.HYID=B.HYID and A.HYKTYPE=C.HYKTYPE");
                sqlSelect.Append(" and B.UNIONID=");
                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "UNIONID", "");
                sqlSelect.Append(" order by A.HYK_NO");
                cmd.CommandText = sqlSelect.ToString();
                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid);
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    BoundCards card = new BoundCards();
                    resultData.Cards.Add(card);
                    card.vipId = BravaLia.Pub.DbUtils.GetInt(dr, 0);
                    // isFirst is 1 for the card that matches the chosen HYID and left at its
                    // default for the others. If a unionid had two link rows for one HYID, both
                    // copies would be flagged.
                    if (cardId == card.vipId) card.isFirst = 1;//当前绑定的会员卡
                    card.vipNo = BravaLia.Pub.DbUtils.GetString(dr, 1);
                    card.vipType = BravaLia.Pub.DbUtils.GetInt(dr, 2);
                    card.storeId = BravaLia.Pub.DbUtils.GetInt(dr, 3);
                    card.vipTypeName = BravaLia.Pub.DbUtils.GetString(dr, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                }
                dr.Close();

                cmd.Parameters.Clear();
            }
            catch (Exception e)
            {
                // Exceptions give a generic error and a log entry; MyDbException entries omit the
                // SQL text.
                errorMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.info = errorMsg;
                    tempMsg = errorMsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.info = errorMsg;
                    tempMsg = errorMsg + " " + e.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetBoundCard:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + tempMsg + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }
            if (errorMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                AppInterfaceData.info = errorMsg;
            }
            // data holds the list even when it is empty.
            AppInterfaceData.data = resultData;
        }

        /// <summary>
        /// 绑卡（微信App内授权绑卡或者是会员码验证绑卡）
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="submitData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatBindCardAPP(out CrmAppInterface AppInterfaceData, WeChatBindCard submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Binds the card whose number is submitted to the caller's unionid using only local
            // tables, with no ICrmBLL call. It checks existing links, the referee, card status and
            // the encrypted phone number. It then writes the bind in one transaction and returns a
            // WeChatAppOpenCard with card details, an optional WeChat card template id and an
            // encrypted QR string.
            string errorMsg = string.Empty;
            string resultMsg = string.Empty;
            int storeid = submitData.storeId;//门店
            // The response object. It is filled only on the successful insert path and sent as
            // data whenever the method reaches its end.
            WeChatAppOpenCard weChatAppOpenCard = new WeChatAppOpenCard();
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            int vipId = 0;
            DateTime curTime = DateTime.Now;
            string tempMsg = string.Empty;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sqlSelect = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                throw new MyDbException(e.Message, true);
            }
            try
            {
                //服务器当前时间
                DateTime dbTime = BravaLia.Pub.DbUtils.GetDbServerTime(cmd);
                // The database time is kept both as DateTime for the rows and as an int for the QR
                // string below.
                int intDbTime = CrmPubUtils.ConvertDateTimeInt(dbTime);

                AppInterfaceData.isVip = (int)WeChatBindStatus.failed;

                // Copies the payment settings of the first WXZFConfigs entry whose publicid
                // matches the caller. With no match, wxZFConfigTemp keeps its newly constructed
                // values, and its appId is still used in the card-template lookup.
                WXZFConfig wxZFConfigTemp = new WXZFConfig();
                for (int i = 0; i < CrmAppServerPlatform.WXZFConfigs.Count; i++)
                {
                    if (AppHtml5InterfaceData.publicid == CrmAppServerPlatform.WXZFConfigs[i].publicid)
                    {
                        wxZFConfigTemp.appId = CrmAppServerPlatform.WXZFConfigs[i].appId;
                        wxZFConfigTemp.KEY = CrmAppServerPlatform.WXZFConfigs[i].KEY;
                        wxZFConfigTemp.MCHID = CrmAppServerPlatform.WXZFConfigs[i].MCHID;
                        wxZFConfigTemp.SSLCERT_PASSWORD = CrmAppServerPlatform.WXZFConfigs[i].SSLCERT_PASSWORD;
                        wxZFConfigTemp.SSLCERT_PATH = CrmAppServerPlatform.WXZFConfigs[i].SSLCERT_PATH;
                        wxZFConfigTemp.WechatPayUrl = CrmAppServerPlatform.WXZFConfigs[i].WechatPayUrl;
                        wxZFConfigTemp.publicid = CrmAppServerPlatform.WXZFConfigs[i].publicid;
                        break;
                    }
                }

                cmd.Parameters.Clear();
                sqlSelect.Length = 0;
                // The card must exist in the local HYK_HYXX table here. vipId 0 after the read
                // means no row matched the card number.
                sqlSelect.Append("select HYID from HYK_HYXX where HYK_NO=");
                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "HYK_NO", "");
                cmd.CommandText = sqlSelect.ToString();
                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 40, "HYK_NO", submitData.vipNo);
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    vipId = BravaLia.Pub.DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                if (vipId == 0)
                {
                    errorMsg = "该会员卡号不存在!";
                    AppInterfaceData.info = errorMsg;
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.isVip = (int)WeChatBindStatus.failed;
                    return;
                }

                int iExists = 0;
                cmd.Parameters.Clear();
                sqlSelect.Length = 0;
                // Same unionid-plus-HYID probe as WeChatBindCard: a hit reports isVip = bound.
                sqlSelect.Append("select 1 from WX_HYKHYXX where UNIONID=");
                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "UNIONID", "");
                sqlSelect.Append(" and HYID=").Append(vipId);
                cmd.CommandText = sqlSelect.ToString();
                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    iExists = 1;
                }
                dr.Close();
                if (iExists == 1)
                {
                    errorMsg = "该微信号已绑定过此会员卡!";
                    AppInterfaceData.info = errorMsg;
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.isVip = (int)WeChatBindStatus.bound;
                    return;
                }
                iExists = 0;
                cmd.Parameters.Clear();
                sqlSelect.Length = 0;
                // Any link row for this HYID, under any unionid, blocks binding here, before the
                // transaction begins.
                sqlSelect.Append("select 1 from WX_HYKHYXX where HYID=").Append(vipId);
                cmd.CommandText = sqlSelect.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    iExists = 1;
                }
                dr.Close();
                if (iExists == 1)
                {
                    errorMsg = "该会员已绑定过微信!";
                    AppInterfaceData.info = errorMsg;
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.isVip = (int)WeChatBindStatus.failed;
                    return;
                }
                // A non-empty referee phone must match an active card's HYK_GRXX.SJHM. Only
                // existence is checked: the HYID found is not kept, so this path writes no TJRID
                // or TJRSJHM.
                if (submitData.refereeMobile != "")
                {
                    cmd.Parameters.Clear();
                    sqlSelect.Length = 0;
                    sqlSelect.Append(" select A.HYID,A.HYK_NO from HYK_HYXX A , HYK_GRXX B where A.HYID=B.HYID and B.SJHM=");
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "SJHM", "");
                    sqlSelect.Append(" and A.STATUS>=0 order by HYK_NO");
                    cmd.CommandText = sqlSelect.ToString();
                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 60, "SJHM", submitData.refereeMobile);
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    if (!dr.Read())
                    {
                        errorMsg = "推荐人手机号码不存在，请重新填写！eg:推荐人手机号码不存在";
                        AppInterfaceData.info = errorMsg;
                        AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                        AppInterfaceData.isVip = (int)WeChatBindStatus.failed;
                        return;
                    }
                    dr.Close();
                    cmd.Parameters.Clear();
                }

                string djsjmSJHM = submitData.mobile;
                string djsjmSJHMEnc = string.Empty;
                // EncSJHM is retried once after a failure, and the first error is discarded. A
                // second failure goes to the outer catch.
                try
                {
                    djsjmSJHMEnc = CrmEnCryptUtils.EncSJHM(djsjmSJHM, cmd);
                }
                catch
                {
                    djsjmSJHMEnc = CrmEnCryptUtils.EncSJHM(djsjmSJHM, cmd);
                }

                // An empty encrypted value is only logged here; the phone comparison below then
                // decides the outcome.
                if (string.IsNullOrEmpty(djsjmSJHMEnc))
                {
                    CrmPubUtils.WriteErrorLog("WeChatBindCard:sjhm=" + djsjmSJHM + ",sjhmjm=" + djsjmSJHMEnc + "\r\n" + tempMsg + "\r\n");
                }

                string sjhm = string.Empty;
                int hyktype = 0;
                string hykname = string.Empty;
                string hyk_no = string.Empty;
                string cardTrack = string.Empty;
                int status = 0;
                string cdnr = string.Empty;
                cmd.Parameters.Clear();
                sqlSelect.Length = 0;
                // The outer join of card and personal info is written in each database's own
                // syntax: Oracle's (+), Sybase's *=, or a MySQL LEFT JOIN. The card is read even
                // when it has no HYK_GRXX row.
                if (BravaLia.Pub.DbUtils.GetDbSystemName(conn) == "ORACLE")
                {
                    sqlSelect.Append(" select A.HYID,A.HYK_NO,B.SJHM,B.SFZBH,A.HYKTYPE,A.STATUS,A.CDNR from HYK_HYXX A ,HYK_GRXX B ");
                    sqlSelect.Append(" where A.HYID=B.HYID(+) ");
                }
                else if (BravaLia.Pub.DbUtils.GetDbSystemName(conn) == "SYSBASE")
                {
                    sqlSelect.Append(" select A.HYID,A.HYK_NO,B.SJHM,B.SFZBH,A.HYKTYPE,A.STATUS,A.CDNR from HYK_HYXX A ,HYK_GRXX B ");
                    sqlSelect.Append(" where A.HYID*=B.HYID ");
                }
                else if (BravaLia.Pub.DbUtils.GetDbSystemName(conn) == "MYSQL")
                {
                    sqlSelect.Append(" select A.HYID,A.HYK_NO,B.SJHM,B.SFZBH,A.HYKTYPE,A.STATUS,A.CDNR from HYK_HYXX A LEFT JOIN HYK_GRXX B ON A.HYID=B.HYID");
                    sqlSelect.Append(" where 1=1 ");
                }
                sqlSelect.Append(" and A.HYK_NO=");
                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "HYK_NO", "");
                cmd.CommandText = sqlSelect.ToString();
                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 40, "HYK_NO", submitData.vipNo);
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                // With no matching row, status stays 0 and the other fields keep their empty
                // defaults.
                if (dr.Read())
                {
                    vipId = BravaLia.Pub.DbUtils.GetInt(dr, 0);
                    hyk_no = BravaLia.Pub.DbUtils.GetString(dr, 1);
                    sjhm = BravaLia.Pub.DbUtils.GetString(dr, 2);
                    cardTrack = BravaLia.Pub.DbUtils.GetString(dr, 3);
                    hyktype = BravaLia.Pub.DbUtils.GetInt(dr, 4);
                    status = BravaLia.Pub.DbUtils.GetInt(dr, 5);
                    cdnr = BravaLia.Pub.DbUtils.GetString(dr, 6);
                }
                dr.Close();
                // Any numeric card status below the integer value of WeChatBindStatus.failed
                // blocks binding, and typeCardStatusName supplies the name shown to the user.
                if (status < (int)WeChatBindStatus.failed)
                {
                    CrmPubUtils crmUtil = new CrmPubUtils();
                    string strstates = crmUtil.typeCardStatusName(status.ToString());
                    errorMsg = "您的卡状态为：" + strstates + "，如需绑定，请到客服中心做相应处理";
                    AppInterfaceData.info = errorMsg;
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.isVip = (int)WeChatBindStatus.failed;
                    return;
                }
                //检查VIP类型
                cmd.Parameters.Clear();
                sqlSelect.Length = 0;
                // Only the card type name is read, for the response; a type with no HYKDEF row
                // leaves hykname empty.
                sqlSelect.Append("select HYKNAME from HYKDEF where HYKTYPE = ").Append(hyktype);
                cmd.CommandText = sqlSelect.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    hykname = BravaLia.Pub.DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                }
                dr.Close();
                // Compares ciphertexts: the SJHM stored in HYK_GRXX against the EncSJHM form of
                // the submitted mobile. The check works only because EncSJHM gives the same output
                // the stored column holds.
                if (sjhm != djsjmSJHMEnc)
                {
                    errorMsg = "手机号与预留信息不符，请联系" + CrmAppServerPlatform.Config.customPhone + "!";
                    AppInterfaceData.info = errorMsg;
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    return;
                }
                //相关数据计算
                if (storeid == 0)
                {
                    cmd.Parameters.Clear();
                    sqlSelect.Length = 0;
                    sqlSelect.Append(" select Band_MDID from WX_PUBLIC where PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                    cmd.CommandText = sqlSelect.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        storeid = BravaLia.Pub.DbUtils.GetInt(dr, 0);
                    }
                    dr.Close();
                }

                WeChatMemberCardInfo weChatMemberCardInfo = new WeChatMemberCardInfo();
                weChatMemberCardInfo.vipId = vipId;
                weChatMemberCardInfo.vipType = hyktype;
                weChatMemberCardInfo.cardCode = hyk_no;


                #region 处理积分
                if (errorMsg.Length == 0)
                {
                    string errorPromRule = string.Empty;
                    WeiXinOpenCardRuleBill promRuleOpenCardBill = null;
                    WeiXinOpenCardRuleBillItem promRuleOpenCardBillItem = null;
                    //判断活动
                    bool existPromRule = PromRuleSearcher.LookupPromOpenCardRule(out promRuleOpenCardBill, out promRuleOpenCardBillItem, cmd, 2/*销售模式*/, hyktype, dbTime, 2/*公众平台*/, storeid, AppHtml5InterfaceData.m_authId);
                    if (existPromRule) existPromRule = PromProc.CardcheckLimit(out errorPromRule, cmd, vipId, AppHtml5InterfaceData.unionid, dbTime, promRuleOpenCardBill);

                    int jybh = SeqGenerator.GetSeq("CRMDB", "WX_BINDCARDJL", 1);//交易编号
                    // As in WeChatBindCard, all writes and the gift share this transaction through
                    // cmd, and the commit check at the end decides.
                    DbTransaction trans = conn.BeginTransaction();
                    try
                    {
                        cmd.Transaction = trans;

                        cmd.Parameters.Clear();
                        sqlSelect.Length = 0;
                        // Touch-or-insert of the unionid/openid/public-id row; on this path MDID
                        // is neither updated nor inserted.
                        sqlSelect.Append("update WX_UNION set UNIONID=UNIONID");
                        sqlSelect.Append(" where UNIONID = ");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "UNIONID", "");
                        sqlSelect.Append(" and OPENID = ");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "OPENID", "");
                        sqlSelect.Append(" and PUBLICID = ").Append(AppHtml5InterfaceData.publicid);
                        cmd.CommandText = sqlSelect.ToString();
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            cmd.Parameters.Clear();
                            sqlSelect.Length = 0;
                            sqlSelect.Append("insert into WX_UNION(UNIONID,OPENID,PUBLICID)");
                            sqlSelect.Append(" values (");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "UNIONID", "");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "OPENID", "");
                            sqlSelect.Append(",").Append(AppHtml5InterfaceData.publicid).Append(")");
                            cmd.CommandText = sqlSelect.ToString();
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }

                        cmd.Parameters.Clear();
                        sqlSelect.Length = 0;
                        // Matched on both unionid and HYID. The earlier probes have already
                        // rejected a link for this HYID, so the insert path is the expected one; a
                        // count above zero leads to the "already bound" rollback.
                        sqlSelect.Append("update WX_HYKHYXX set UNIONID=UNIONID");
                        sqlSelect.Append(" where UNIONID = ");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "UNIONID", "");
                        sqlSelect.Append(" and HYID=").Append(vipId);
                        cmd.CommandText = sqlSelect.ToString();
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            cmd.Parameters.Clear();
                            sqlSelect.Length = 0;
                            sqlSelect.Append("insert into WX_HYKHYXX(UNIONID,HYID)");
                            sqlSelect.Append(" values (");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "UNIONID", "");
                            sqlSelect.Append(",").Append(vipId).Append(")");
                            cmd.CommandText = sqlSelect.ToString();
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();


                            cmd.Parameters.Clear();
                            sqlSelect.Length = 0;
                            // The bind record here stores the resolved storeid as MDID and has no
                            // referee columns.
                            sqlSelect.Append(" insert into WX_BINDCARDJL");
                            sqlSelect.Append(" (JYBH, HYID,OPENID, UNIONID,HYKTYPE,LX,SJHM, MDID, DJSJ,PUBLICID)");
                            sqlSelect.Append(" values");
                            sqlSelect.Append(" (").Append(jybh);
                            sqlSelect.Append(" ,").Append(vipId);
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "OPENID", "");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "UNIONID", "");
                            sqlSelect.Append(" ,").Append(hyktype);
                            sqlSelect.Append(" ,2");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "SJHM", "");
                            sqlSelect.Append(" ,").Append(storeid);
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "DJSJ", "");
                            sqlSelect.Append(" ,").Append(AppHtml5InterfaceData.publicid);
                            sqlSelect.Append(" )");
                            cmd.CommandText = sqlSelect.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 20, "SJHM", submitData.mobile);
                            BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbTime);
                            cmd.ExecuteNonQuery();

                            resultMsg = "微信绑卡成功！";

                            if (existPromRule)
                            {
                                //成功
                                bool result2 = PromProc.CardconformLimit(out errorMsg, cmd, promRuleOpenCardBillItem, AppHtml5InterfaceData, vipId, hyktype, dbTime, promRuleOpenCardBill);
                                if (result2)
                                {
                                    //可以赠送
                                    BravaLia.Crm.AppRule.AppPrize apPrize = new BravaLia.Crm.AppRule.AppPrize();//我们的规则基于兑奖的规则(因为最开始设计时绑卡没有奖励_哎~)
                                    apPrize.Inx = -1;
                                    apPrize.GiftGroupId = promRuleOpenCardBillItem.giftGroupId;
                                    // The promotion bill id is passed to the gift here.
                                    // GiftGroupNumber is not assigned in this path, so it keeps
                                    // the AppPrize default.
                                    apPrize.billId = promRuleOpenCardBill.billId;//促销单号
                                    result2 = PromProc.WeChatSubmitGiftGroupNoLimit(out errorMsg, apPrize, 6, storeid, cmd, jybh, promRuleOpenCardBill.prizeValidDate, 5, "微信绑卡",0,1,CrmPubUtils.crmType.JFBDD
                                        , AppHtml5InterfaceData, weChatMemberCardInfo);
                                    if (result2)
                                    {
                                        resultMsg = promRuleOpenCardBill.billNote;
                                    }
                                    else
                                    {
                                        AppInterfaceData.apiStatus = 1;
                                        AppInterfaceData.info = errorMsg;
                                    }
                                }
                            }

                            cmd.Parameters.Clear();
                            sqlSelect.Length = 0;
                            sqlSelect.Append(" update WX_CHOICEHYK set HYID=").Append(vipId);
                            sqlSelect.Append(" where UNIONID=");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "UNIONID", "");
                            cmd.CommandText = sqlSelect.ToString();
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            if (cmd.ExecuteNonQuery() == 0)
                            {
                                cmd.Parameters.Clear();
                                sqlSelect.Length = 0;
                                sqlSelect.Append("insert into WX_CHOICEHYK(UNIONID,HYID)");
                                sqlSelect.Append("values(");
                                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "UNIONID", "");
                                sqlSelect.Append(",").Append(vipId);
                                sqlSelect.Append(")");
                                cmd.CommandText = sqlSelect.ToString();
                                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                cmd.ExecuteNonQuery();
                            }

                            cmd.Parameters.Clear();
                            sqlSelect.Length = 0;
                            // Looks up the WeChat card template for this card type and the matched
                            // appId. card_id and iswxcard = 1 are filled only when a row is found.
                            sqlSelect.Append(" select TEMPLATEID from ALIPAY_CARDTEMPLATE where HYKTYPE=").Append(hyktype);
                            sqlSelect.Append(" and FROMSOURE='WeChat'");
                            sqlSelect.Append(" and APPID=");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "APPID", "");
                            cmd.CommandText = sqlSelect.ToString();
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "APPID", wxZFConfigTemp.appId);
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            dr = cmd.ExecuteReader();
                            if (dr.Read())
                            {
                                weChatAppOpenCard.card_id = BravaLia.Pub.DbUtils.GetString(dr, 0);
                                weChatAppOpenCard.iswxcard = 1;
                            }
                            dr.Close();
                            cmd.Parameters.Clear();
                            weChatAppOpenCard.note = resultMsg;
                            weChatAppOpenCard.hykno = hyk_no;
                            weChatAppOpenCard.hyid = vipId;
                            weChatAppOpenCard.vipType = hyktype;
                            weChatAppOpenCard.vipTypeName = hykname;
                            // The QR string is the project code, the int database time and the
                            // card content CDNR joined in that order and DES-encrypted with
                            // CrmPubUtils.DesKey, so it changes whenever the database time does.
                            weChatAppOpenCard.qrcode = CrmEnCryptUtils.DesEncryptCardTrack15(CrmAppServerPlatform.Config.ProjectCode + intDbTime.ToString() + cdnr, CrmPubUtils.DesKey);
                        }
                        else
                        {
                            // Reached when a link for this unionid and HYID already exists at
                            // write time; the rollback and the bound status follow.
                            errorMsg = "该微信号已绑定过!";
                            AppInterfaceData.isVip = (int)WeChatBindStatus.bound;
                            AppInterfaceData.info = errorMsg;
                        }
                        // Single commit point: a gift error message or the already-bound message
                        // discards every write of this bind.
                        if (errorMsg.Length > 0) trans.Rollback(); else trans.Commit();
                    }
                    catch (Exception e)
                    {
                        trans.Rollback();
                        errorMsg = "微信服务处理出错";
                        if (e is MyDbException)
                        {
                            AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                            AppInterfaceData.info = errorMsg;
                            tempMsg = errorMsg + " " + e.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                            AppInterfaceData.info = errorMsg;
                            tempMsg = errorMsg + " " + e.Message + " " + cmd.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatBindCard:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + tempMsg + "\r\n");
                        return;
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                errorMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.info = errorMsg;
                    tempMsg = errorMsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.info = errorMsg;
                    tempMsg = errorMsg + " " + e.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatBindCard:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + tempMsg + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }
            if (errorMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                AppInterfaceData.info = errorMsg;
            }
            // data is the WeChatAppOpenCard even after a rollback that set errorMsg, so it may be
            // partly filled.
            AppInterfaceData.data = weChatAppOpenCard;
        }

        /// <summary>
        /// Records a submitted code for the caller. The code is decrypted to obtain a member id,
        /// and a single row goes into MOBLE_CARD_LXHYMJL holding the unionid, database time, the
        /// code as submitted, the public id and that id. Nothing is put into data, and outcomes are
        /// reported only through apiStatus and info.
        /// </summary>
        public static void WeChatSubmitNewCodeRecord(out CrmAppInterface AppInterfaceData, WeChatNewCode submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string errorMsg = string.Empty;
            string resultMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DateTime curTime = DateTime.Now;
            string tempMsg = string.Empty;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sqlSelect = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                throw new MyDbException(e.Message, true);
            }
            try
            {
                DateTime dbTime = BravaLia.Pub.DbUtils.GetDbServerTime(cmd);
                cmd.Parameters.Clear();
                // The transaction starts before decryption, so a bad code also ends in a rollback
                // and a logged error.
                DbTransaction trans = conn.BeginTransaction();
                try
                {
                    // DESDecrypt turns the code into text that must be a whole number.
                    // Convert.ToInt32 throws FormatException for other text and OverflowException
                    // for values outside int, and both are caught below. Decrypted "1024", for
                    // example, becomes HYID 1024.
                    string newCodeStr = CrmEnCryptUtils.DESDecrypt(submitData.newCode, "YOUR_KEY");
                    int lxhyid = Convert.ToInt32(newCodeStr);
                    cmd.Transaction = trans;

                    cmd.Parameters.Clear();
                    sqlSelect.Length = 0;
                    sqlSelect.Append(" insert into MOBLE_CARD_LXHYMJL");
                    sqlSelect.Append(" (UNIONID,DJSJ,LXM,PUBLICID,HYID)");
                    sqlSelect.Append(" values");
                    sqlSelect.Append(" (");
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, "", "UNIONID", "");
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "DJSJ", "");
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sqlSelect, ",", "LXM", "");
                    sqlSelect.Append(",").Append(AppHtml5InterfaceData.publicid);
                    sqlSelect.Append(",").Append(lxhyid);
                    sqlSelect.Append(" )");
                    cmd.CommandText = sqlSelect.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                    BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbTime);
                    BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 200, "LXM", submitData.newCode);
                    cmd.ExecuteNonQuery();

                    // errorMsg is not assigned inside this try block, so the commit branch runs
                    // whenever the insert succeeds.
                    if (errorMsg.Length > 0)
                    {
                        trans.Rollback();
                    }
                    else
                    {
                        trans.Commit();
                    }
                }
                catch (Exception e)
                {
                    // Decryption, parse and insert failures all roll back and are logged with the
                    // unionid; the client gets the generic message.
                    errorMsg = "微信服务处理出错";
                    trans.Rollback();
                    if (e is MyDbException)
                    {
                        AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                        AppInterfaceData.info = errorMsg;
                        tempMsg = errorMsg + " " + e.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                        AppInterfaceData.info = errorMsg;
                        tempMsg = errorMsg + " " + e.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitNewCodeRecord:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + tempMsg + "\r\n");
                }
            }
            catch (Exception e)
            {
                errorMsg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.info = errorMsg;
                    tempMsg = errorMsg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.info = errorMsg;
                    tempMsg = errorMsg + " " + e.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitNewCodeRecord:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + tempMsg + "\r\n");
            }
            finally
            {
                conn.Close();
            }
            // Only the exception paths set errorMsg, so a successful insert returns the bare
            // stamped response.
            if (errorMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                AppInterfaceData.info = errorMsg;
            }
        }

        /// <summary>
        /// Lists the active cards registered to a phone number, fetched from the CRM, then fills
        /// each card's icon from HYKDEF with a single query for all distinct card types. The CRM
        /// lookup runs before any local connection is opened.
        /// </summary>
        public static void WeChatGetCardListByUserInfo(out CrmAppInterface AppInterfaceData, GetCardListByUserInfo_Param submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string errorMsg = string.Empty;
            string resultMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DateTime curTime = DateTime.Now;
            List<GetCardListByUserInfo_Reuslt> result = null;
            string tempMsg = string.Empty;
            try
            {
                //-查询会员信息----------------------------------------------------
                AppInterfaceData.isVip = 0;
                #region 获取会员信息
                ICrmBLL crmBll = new ICrmBLL();
                VipCardInfo[] cardInfos = null;
                bool bl = false;
                // Uses the mobile from the request body; the unionid is used only in log entries.
                bl = crmBll.GetVipCardListByMobile(submitData.mobile, out cardInfos, out errorMsg);
                if (!bl)
                {
                    AppInterfaceData.info = "服务器繁忙，请稍后重试!";
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.isVip = (int)WeChatBindStatus.failed;
                    return;
                }
                // A null or empty card array is reported as "card information unavailable" instead
                // of an empty list.
                if (cardInfos == null || cardInfos.Length == 0)
                {
                    errorMsg = "无法获取会员卡信息!";
                    AppInterfaceData.info = errorMsg;
                    AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                    AppInterfaceData.isVip = (int)WeChatBindStatus.failed;
                    return;
                }

                result = new List<GetCardListByUserInfo_Reuslt>();

                for (int i = 0; i < cardInfos.Length; i++)
                {
                    // Cards whose status text is exactly 无效卡 are skipped, so the result can be
                    // shorter than the CRM array.
                    if (cardInfos[i].status.Equals("无效卡"))
                    {
                        continue;// 过滤无效卡
                    }
                    GetCardListByUserInfo_Reuslt card = new GetCardListByUserInfo_Reuslt();
                    result.Add(card);
                    card.cardId = cardInfos[i].vipId;
                    card.cardCode = cardInfos[i].vipCode;
                    card.cardType = cardInfos[i].vipCardType;
                    card.cardTypeName = cardInfos[i].vipCardTypeName;
                    // Points come from validPoint and the balance from balance, both copied
                    // without change.
                    card.curpoint = cardInfos[i].validPoint;//会员卡当前有效积分
                    card.balance = cardInfos[i].balance;
                }

                #endregion
            }
            catch (Exception e)
            {
                errorMsg = "微信服务处理出错";
                CrmPubUtils.WriteErrorLog("WeChatGetCardListByUserInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n msg=" + e.Message + "\r\n");
                return;
            }
            #region 调整代码，用会员卡的编码获取对应的图片
            // The second phase reads images only; it does not change which cards are returned.
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sqlSelect = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                errorMsg = "微信服务处理出错";
                AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                AppInterfaceData.info = errorMsg;

                Log_Error.Error("同手机号的会员卡切换", "WeChatChangeCardBySamePhone", new object[] { AppHtml5InterfaceData.unionid, e.ToString(), cmd.CommandText });
                return;
            }
            try
            {
                int tempVipType = 0;
                string tempVipTypeImg = string.Empty;
                // Builds the IN list from the distinct integer card types. Cards of types 3, 5 and
                // 3 give "3,5", so the query ends "in (3,5)". The values are integers appended as
                // text, not parameters.
                string tempVipTypeIds = string.Join(",", result.Select(o => o.cardType).Distinct().Select(p => p).ToArray());
                cmd.Parameters.Clear();
                sqlSelect.Length = 0;
                sqlSelect.Append(" select HYKTYPE,IMG from HYKDEF where HYKTYPE in (").Append(tempVipTypeIds).Append(")");
                cmd.CommandText = sqlSelect.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    tempVipType = BravaLia.Pub.DbUtils.GetInt(dr, 0);
                    tempVipTypeImg = CrmPubUtils.ImageMakeBuildWildeUrl(BravaLia.Pub.DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));//20190710[图片地址处理]

                    if (!result.Any(o => o.cardType == tempVipType))
                    {
                        continue;
                    }
                    // Every result card of the row's type gets the same icon. Types with no HYKDEF
                    // row leave their cards' icon unset.
                    var tempQuerey = result.Where(o => o.cardType == tempVipType);
                    foreach (GetCardListByUserInfo_Reuslt temp in tempQuerey)
                    {
                        temp.icon = tempVipTypeImg;
                    }
                }
                dr.Close();
                cmd.Parameters.Clear();
            }
            catch (Exception e)
            {

                errorMsg = "微信服务处理出错";
                CrmPubUtils.WriteErrorLog("WeChatGetCardListByUserInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n msg=" + e.Message + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }
            #endregion
            if (errorMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)ExecStatus.Error;
                AppInterfaceData.info = errorMsg;
            }
            // data is the filtered card list with icons filled in for types that have an IMG row.
            AppInterfaceData.data = result;
        }

    }
}
