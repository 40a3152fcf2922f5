/*
 * Handles two WeChat H5 gift-card requests that each return QR-code data in the CrmAppInterface
 * out parameter. Both first look up the member with PromProc.FindVipBaseInformation and check the
 * payment password stored in WX_CENTPAYPSW. They also refuse to continue once WX_PSWJL holds five
 * or more failed attempts for the unionid in the last 24 hours, and each wrong password adds
 * another WX_PSWJL row. WeChatCentPayPswVerify then replaces the unionid's MZK_ENCODETRCK row and
 * returns a DES-encrypted track built from that row's id. WeChatReFundGiftCardQr finds or creates
 * the member's return card, with its local CRM rows, and asks TELVOTIXProc for that card's refund
 * QR code.
 */
using BravaLia.Pub;
using BravaLia.Crm.TelvoTix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Configuration;
using Newtonsoft.Json;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    ///  微信h5
    /// </summary>
    public partial class WeChatBuyGiftCardProc
    {
        /// <summary>
        /// 微信礼品卡支付密码验证二维码
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        public static void WeChatCentPayPswVerify(out CrmAppInterface AppInterfaceData, WeChatGiftCardPayPswCon condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // msg is the text shown to the user in AppInterfaceData.info, while msg1 adds the
            // exception details and goes only to the error log.
            string msg = string.Empty;
            string msg1 = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            string qry = string.Empty;
            // This timestamp is set on the object created just above, which is replaced once
            // FindVipBaseInformation assigns its out parameter.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string unionid = string.Empty;
            // One connection, one command and one StringBuilder serve every statement in the
            // method, so each step resets strBuilder.Length and clears cmd.Parameters before
            // building the next SQL.
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand cmd = conn.CreateCommand();
            System.Data.Common.DbDataReader reader = null;
            StringBuilder strBuilder = new StringBuilder();
            // 开始
            try
            {
                // The connection is opened in its own try, so a connection failure returns here
                // and never reaches the later finally block.
                conn.Open();
            }
            catch (Exception e)
            {
                msg = "微信服务处理出错";
                // For MyDbException only the message is logged; for any other exception the
                // current command text is appended to help locate the failing statement.
                if (e is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    msg1 = msg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    msg1 = msg + " " + e.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatPayGiftCardQr:" + "unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg1 + "\r\n");
                return;
            }
            try
            {//检查完毕
                WeChatMemberCardInfo vipbf = null;
                // Fills AppInterfaceData and vipbf. A positive apiStatus means no member card was
                // found, and the message that method set is returned as it stands.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipbf, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;//没找到卡信息
                int vipID=vipbf.vipId;
               
                unionid = AppHtml5InterfaceData.unionid;
                //2.获取支付密码
                string pswPost = condition.psw;
                string passwordDb = string.Empty;
                cmd.Parameters.Clear();
                strBuilder.Length = 0;
                // Reads the stored payment-password hash for this WeChat unionid; the UNIONID
                // placeholder appended next is bound by name further down, after the SQL is
                // logged.
                strBuilder.Append(" select PASSWORD from WX_CENTPAYPSW where UNIONID=");
                DbUtils.SpellSqlParameter(conn, strBuilder, "", "UNIONID", "");
                cmd.CommandText = strBuilder.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                reader = cmd.ExecuteReader();
                // Only the first row is used. With no row the user has never set a payment
                // password, and the method returns here.
                if (reader.Read())
                {
                    passwordDb = DbUtils.GetString(reader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 300);
                }
                else
                {
                    msg = "您还未设置支付密码！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    return;
                }
                reader.Close();
                cmd.Parameters.Clear();
                //检查尝试次数
                DateTime now1 = DbUtils.GetDbServerTime(cmd);//当前时间
                int paycount = 0;
                strBuilder.Length = 0;
                // Counts the failed attempts recorded for this unionid since the cutoff time bound
                // to DJSJ.
                strBuilder.Append(" select count(1) from WX_PSWJL where UNIONID=");
                DbUtils.SpellSqlParameter(conn, strBuilder, "", "UNIONID", "");
                strBuilder.Append(" and DJSJ>=");
                DbUtils.SpellSqlParameter(conn, strBuilder, "", "DJSJ", "");
                cmd.CommandText = strBuilder.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                // The cutoff is 24 hours before server time: with now1 at 10:00, rows stamped from
                // 10:00 the previous day onward are counted, and older ones are ignored.
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", now1.AddHours(-24));
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    paycount = DbUtils.GetInt(reader, 0);
                }
                reader.Close(); cmd.Parameters.Clear();
                // The check runs before the password is compared, so after five recorded failures
                // even a correct password is refused until the oldest failure falls out of the
                // 24-hour window.
                if (paycount >= 5)
                {
                    msg = "账户已被冻结，请携带身份信息前往商卡管理中心解除！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    return;
                }
                // 密码验证，为空验证
                if (string.IsNullOrEmpty(pswPost) || CrmEnCryptUtils.MD5Encrypt(pswPost) != passwordDb)
                {
                    // Takes the next WX_PSWJL record number from the sequence generator; this
                    // insert runs without a transaction.
                    int pswjlbh = SeqGenerator.GetSeq("CRMDB", "WX_PSWJL", 1);
                    strBuilder.Length = 0;
                    strBuilder.Append("insert into  WX_PSWJL(jlbh,UNIONID,OPENID,PUBLICID,PASSWORD,DJSJ,RQ) ");
                    strBuilder.Append(" values(").Append(pswjlbh);
                    DbUtils.SpellSqlParameter(conn, strBuilder, ",", "UNIONID", "");
                    DbUtils.SpellSqlParameter(conn, strBuilder, ",", "OPENID", "");
                    strBuilder.Append(",").Append(AppHtml5InterfaceData.publicid);
                    DbUtils.SpellSqlParameter(conn, strBuilder, ",", "PASSWORD", "");
                    DbUtils.SpellSqlParameter(conn, strBuilder, ",", "DJSJ", "");
                    DbUtils.SpellSqlParameter(conn, strBuilder, ",", "RQ", "");
                    strBuilder.Append(" )");
                    cmd.CommandText = strBuilder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", AppHtml5InterfaceData.openid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    // The PASSWORD column gets a fixed masked literal, so each row only marks that
                    // an attempt failed; the row's DJSJ is what the 24-hour count reads.
                    DbUtils.AddStrInputParameterAndValue(cmd, 300, "PASSWORD", "******", CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", now1);
                    // RQ stores only the date part of the attempt time, while DJSJ keeps the full
                    // timestamp.
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", now1.Date);
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    msg = "您的支付密码不正确！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    return;
                }
                #region 生成付款二维码
                string content = string.Empty;
                // With zffs equal to 2, content stays empty. Otherwise the bill ids of the items
                // are joined with commas.
                if (condition.zffs != 2)
                {
                    if (condition.item != null)
                    {
                        string cardhmitem = string.Empty;
                        for (int i = 0; i < condition.item.Count; i++)
                        {
                            // For items with billId 101 and 205 the loop produces "101,205": a
                            // comma is added after every element except the last.
                            content = content + condition.item[i].billId.ToString();
                            if (i != condition.item.Count - 1)
                            {
                                content = content + ",";
                            }
                        }
                    }
                }
                // The WeChat configuration supplies ProjectCode, which is used both to encode
                // CONTENT and as the prefix of the QR plaintext.
                CrmConfig cfgbf = CrmPubUtils.GetWechatBfconfig(cmd);
                string mdqry = EncCDNR(content, cfgbf.ProjectCode);
                //生成付款码信息
                DateTime now = DbUtils.GetDbServerTime(cmd);
                // The id is reserved before the transaction. It becomes the JLBH of the tracking
                // row and is also embedded in the QR data, which links the scanned code to this
                // row.
                int newid = SeqGenerator.GetSeq("CRMDB", "MZK_ENCODETRCK", 1);
                // The delete and the insert share one transaction, so the unionid's previous row
                // is not lost unless the new one is written.
                System.Data.Common.DbTransaction trans = conn.BeginTransaction();   
                try
                {
                    // The command must be enlisted in the transaction for its statements to run
                    // inside it.
                    cmd.Transaction = trans;
                    cmd.Parameters.Clear();
                    strBuilder.Length = 0;
                    // Removes any earlier payment-code row for this unionid, so after commit only
                    // the row from this call remains.
                    strBuilder.Append(" delete from MZK_ENCODETRCK where UNIONID=");
                    DbUtils.SpellSqlParameter(conn, strBuilder, "", "UNIONID", "");
                    cmd.CommandText = strBuilder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    strBuilder.Length = 0;
                    strBuilder.Append("insert into  MZK_ENCODETRCK(JLBH,OPENID,PUBLICID,UNIONID,COUNT,CONTENT,DJSJ,ZFFS,HYID) ");
                    strBuilder.Append(" values(").Append(newid);
                    DbUtils.SpellSqlParameter(conn, strBuilder, ",", "OPENID", "");
                    strBuilder.Append(" ,").Append(AppHtml5InterfaceData.publicid);
                    DbUtils.SpellSqlParameter(conn, strBuilder, ",", "UNIONID", "");
                    // COUNT records the number of items whenever the list is non-null, including
                    // when zffs is 2; a null list stores 0.
                    if (condition.item != null)
                        strBuilder.Append(" ,").Append(condition.item.Count);
                    else
                    {
                        strBuilder.Append(" ,").Append(0);
                    }
                    DbUtils.SpellSqlParameter(conn, strBuilder, ",", "CONTENT", "");
                    DbUtils.SpellSqlParameter(conn, strBuilder, ",", "DJSJ", "");
                    // ZFFS is written as 2 when zffs is 2 and as 1 for every other value. HYID is
                    // set to the member id found by FindVipBaseInformation.
                    if (condition.zffs == 2)
                    {
                        strBuilder.Append(",2").Append(",").Append(vipbf.vipId); //储值赠礼，默认中心付
                    }
                    else
                    {
                        strBuilder.Append(",1").Append(",").Append(vipbf.vipId);// 消费卡付款表示此时点发出付款码,1:表示此时点发出付定卡款码 
                    }
                    strBuilder.Append(" )");
                    cmd.CommandText = strBuilder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", AppHtml5InterfaceData.openid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    // CONTENT holds the bill-id list encoded by EncCDNR with the project code, not
                    // the plain comma list.
                    DbUtils.AddStrInputParameterAndValue(cmd, 2000, "CONTENT", EncCDNR(content, cfgbf.ProjectCode), CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", now);
                    cmd.ExecuteNonQuery();
                    trans.Commit();
                }
                catch (Exception e)
                {
                    // On any failure the delete is undone too, so the unionid keeps its previous
                    // payment-code row.
                    trans.Rollback();
                    msg = "微信服务处理出错";
                    if (e is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        msg1 = msg + " " + e.Message; ;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        msg1 = msg + " " + e.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatPayGiftCardQr:" + "time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg1 + "\r\n");
                    return;
                }
                // The server time captured before the insert is converted to an int with
                // CrmPubUtils.ConvertDateTimeInt and becomes part of the QR plaintext.
                int minutes = CrmPubUtils.ConvertDateTimeInt(now);
                // The plaintext is ProjectCode, then "99", then the converted time, then the
                // record id. With project code P1, time 123 and id 45 it is "P19912345", which is
                // then encrypted with DesKey.
                qry = CrmEnCryptUtils.DesEncryptCardTrack15(cfgbf.ProjectCode + "99" + minutes.ToString() + newid.ToString(), DesKey);
                AppInterfaceData.apiStatus = 0;
                // On success the encrypted string is returned in data with apiStatus 0.
                AppInterfaceData.data = qry;//二维码数据
                #endregion 生成二维码  end
            }
            catch (Exception e)
            {
                msg = "微信服务处理出错";
                if (e is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    msg1 = msg + " " + e.Message; ;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    msg1 = msg + " " + e.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatPayGiftCardQr:" + "unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg1 + "\r\n");
                return;
            }
            finally
            {
                // Runs for every exit of the outer try, including its early returns, so the
                // connection is closed on each of them.
                conn.Close();
            }
            // Any message still set after the try marks the response as failed.
            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
            }
        }
        /// <summary>
        /// 建退货卡生成退款支付码
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        public static void WeChatReFundGiftCardQr(out CrmAppInterface AppInterfaceData, WeChatGiftCardPayPswCon condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Same pattern as the payment method: msg goes to the user and msg1 to the error log.
            string msg = string.Empty;
            string msg1 = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            string qry = string.Empty;
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string unionid = string.Empty;
            // The connection, command and builder are shared by all steps below, so parameters are
            // cleared and the builder reset before each statement.
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand cmd = conn.CreateCommand();
            System.Data.Common.DbDataReader reader = null;
            StringBuilder strBuilder = new StringBuilder();
            // 开始
            try
            {
                // A connection failure returns from this separate try without reaching the later
                // finally.
                conn.Open();
            }
            catch (Exception e)
            {
                msg = "微信服务处理出错";
                if (e is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    msg1 = msg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    msg1 = msg + " " + e.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatReFundGiftCardQr:" + "unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg1 + "\r\n");
                return;
            }
            try
            {//检查完毕
                // publicID is appended into the SQL as a number in both the WX_PSWJL and WX_CARDXX
                // inserts below.
                unionid = AppHtml5InterfaceData.unionid;
                int publicID = AppHtml5InterfaceData.publicid;
                #region 1.获取vipid
                WeChatMemberCardInfo vipbf=null;
                // Replaces AppInterfaceData with the object filled by FindVipBaseInformation. A
                // positive apiStatus ends the call with that method's message.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipbf, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;//没找到卡信息
                #endregion

                #region 2.获取支付密码验证
                string pswPost = condition.psw;
                string passwordDb = string.Empty;
                cmd.Parameters.Clear();
                strBuilder.Length = 0;
                // Loads the stored payment-password hash for the unionid; a missing row means no
                // password has been set.
                strBuilder.Append(" select PASSWORD from WX_CENTPAYPSW where UNIONID=");
                DbUtils.SpellSqlParameter(conn, strBuilder, "", "UNIONID", "");
                cmd.CommandText = strBuilder.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    passwordDb = DbUtils.GetString(reader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 300);
                }
                else
                {
                    // The reader is closed before returning, and the finally block then closes the
                    // connection.
                    reader.Close(); msg = "您还未设置支付密码！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    return;
                }
                reader.Close();
                cmd.Parameters.Clear();

                //检查尝试次数
                DateTime now1 = DbUtils.GetDbServerTime(cmd);//当前时间
                int paycount = 0;
                cmd.Parameters.Clear();
                strBuilder.Length = 0;
                strBuilder.Append(" select count(1) from WX_PSWJL where UNIONID=");
                DbUtils.SpellSqlParameter(conn, strBuilder, "", "UNIONID", "");
                strBuilder.Append(" and DJSJ>=");
                DbUtils.SpellSqlParameter(conn, strBuilder, "", "DJSJ", "");
                strBuilder.Append(" ");
                cmd.CommandText = strBuilder.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                // Only attempts from the last 24 hours of server time count toward the limit.
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", now1.AddHours(-24));
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    paycount = DbUtils.GetInt(reader, 0);
                }
                reader.Close(); cmd.Parameters.Clear();
                // Five or more recent failures block the request before the password is checked at
                // all.
                if (paycount >= 5)
                {
                    msg = "账户已被冻结，请携带身份信息前往商卡管理中心解除！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    return;
                }

                #endregion

                #region 生成退货二维码
                //在生成二维码记录时，构造退货卡

                string passwordLocal = "hdygnznb";
                
                // Here the comparison value is the UTF-8 MD5 of the posted password followed by
                // the fixed suffix "123456". A null pswPost concatenates as an empty string, so it
                // is hashed rather than rejected up front.
                string pwdmd5 = CrmEnCryptUtils.GetMD5(pswPost + "123456", "utf-8");
                if (pwdmd5 != passwordDb)
                {
                    // In this method the failed-attempt record is written inside its own
                    // transaction.
                    System.Data.Common.DbTransaction trans = conn.BeginTransaction();
                    try
                    {
                        cmd.Transaction = trans;
                        int newid = SeqGenerator.GetSeq("CRMDB", "WX_PSWJL", 1);
                        cmd.Parameters.Clear();
                        strBuilder.Length = 0;
                        strBuilder.Append("insert into  WX_PSWJL(jlbh,UNIONID,OPENID,PUBLICID,PASSWORD,DJSJ,RQ) ");
                        strBuilder.Append(" values(").Append(newid);
                        DbUtils.SpellSqlParameter(conn, strBuilder, ",", "UNIONID", "");
                        DbUtils.SpellSqlParameter(conn, strBuilder, ",", "OPENID", "");
                        strBuilder.Append(",").Append(publicID);
                        DbUtils.SpellSqlParameter(conn, strBuilder, ",", "PASSWORD", "");
                        DbUtils.SpellSqlParameter(conn, strBuilder, ",", "DJSJ", "");
                        DbUtils.SpellSqlParameter(conn, strBuilder, ",", "RQ", "");
                        strBuilder.Append(" )");
                        cmd.CommandText = strBuilder.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", AppHtml5InterfaceData.openid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        // As in the payment method, only a masked literal is stored; the row is
                        // counted by DJSJ for the five-attempt limit.
                        DbUtils.AddStrInputParameterAndValue(cmd, 300, "PASSWORD", "******", CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", now1);
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", now1.Date);
                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                        trans.Commit();
                    }
                    catch (Exception e)
                    {
                        trans.Rollback();
                        msg = "微信服务处理出错";
                        if (e is EVVONEX.Pub.MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = msg;
                            msg1 = msg + " " + e.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = msg;
                            msg1 = msg + " " + e.Message + " " + cmd.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatReFundGiftCardQr:" + "time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg1 + "\r\n");
                        return;
                    }
                    // After the attempt is recorded, the user gets the wrong-password message and
                    // no card is created.
                    msg = "您的支付密码不正确！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    return;
                }
                #endregion ---微信支付密码验证  end
                #region 3 创建退货卡并生成二维码
                int cashCardID = 0;
                strBuilder.Length = 0;
                // Looks for a return card already bound to this unionid. If one exists, it is
                // reused and no new card is built.
                strBuilder.Append(" select CARDID from WX_CARDXX_TH where UNIONID=");
                DbUtils.SpellSqlParameter(conn, strBuilder, "", "UNIONID", "");
                cmd.CommandText = strBuilder.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    cashCardID = DbUtils.GetInt(reader, 0);
                }
                reader.Close();
                // cashCardID stays 0 when no row was found, which starts creation of a new return
                // card.
                if (cashCardID <= 0)
                {
                    int thTypeId = 0;
                    cmd.Parameters.Clear();
                    strBuilder.Length = 0;
                    // Only HYKTYPE, column index 2, is read, and only from the first card type
                    // flagged BJ_TH=1. YXQCD and HMCD are selected but not used.
                    strBuilder.Append(" select YXQCD,HMCD,HYKTYPE from HYKDEF where BJ_TH=1");
                    cmd.CommandText = strBuilder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        thTypeId = DbUtils.GetInt(reader, 2);
                    }
                    reader.Close();
                    // Without a card type flagged for returns, nothing can be created and the
                    // request fails.
                    if (thTypeId == 0)
                    {
                        msg = "未定义退货卡，请联系客服！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }
                    // The store id comes from the WeChat configuration. The join below keeps it
                    // only when it exists in both WX_MDDY and MDDY, and reads its store code.
                    CrmConfig cfgbf = CrmPubUtils.GetWechatBfconfig(cmd);
                    int thstoreid = cfgbf.storeId;
                    string thstorecode = string.Empty;
                    cmd.Parameters.Clear();
                    strBuilder.Length = 0;
                    strBuilder.Append("SELECT W.MDID,M.MDDM,M.SHDM FROM WX_MDDY W,MDDY M WHERE W.MDID=M.MDID");
                    strBuilder.Append(" AND W.MDID=").Append(thstoreid);
                    cmd.CommandText = strBuilder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        thstoreid = DbUtils.GetInt(reader, 0);
                        thstorecode = DbUtils.GetString(reader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                    }
                    reader.Close();
                    // An empty store code means the configured store was not found or has no code,
                    // and the card is not built.
                    if (string.IsNullOrEmpty(thstorecode))
                    {
                        msg = "发卡门店不存在门店代码！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }
                    // The order bill id combines the card type, the member id and server time:
                    // type 7 and vip 1001 give "THK_7_1001_" followed by the 14-digit
                    // yyyyMMddHHmmss time.
                    string thBillId = "THK_" + thTypeId.ToString() + "_" + vipbf.vipId.ToString() + "_" + now1.ToString("yyyyMMddHHmmss");
                    //新建卡
                    int voucherno = -1;
                    double billmoney = 0;
                    // The request asks for one card of the return type with amount 0 and bill
                    // money 0.
                    int itemcount = 1;
                    CRM_VIP_CONFIRMBUILDGIFTCASHCARD_R builResp = null;
                    CRM_VIP_PREPAREBUILDGIFTCASHCARD_P buildReq = new CRM_VIP_PREPAREBUILDGIFTCASHCARD_P();
                    buildReq.storeCode = thstorecode;
                    buildReq.orderBillId = thBillId;
                    buildReq.cashier = null;
                    buildReq.accountDate = now1.ToString("yyyy-MM-dd");
                    buildReq.billMoney = 0;
                    buildReq.discMoney = 0;
                    buildReq.Note = "生成退货卡,vip=" + vipbf.vipId.ToString();
                    buildReq.cashCardSellItems = new List<CRM_VIP_PREPAREBUILDGIFTCASHCARD_P_item>();
                    buildReq.cashCardSellItems.Add(new CRM_VIP_PREPAREBUILDGIFTCASHCARD_P_item() { CardTypeID = thTypeId, Amount = billmoney, CardCount = itemcount });
                    // TELVOTIXProc.BuildGiftCashCardsell creates the card. msg receives its
                    // message, and if it fails without one a default text is used.
                    bool boolreturn = TELVOTIXProc.BuildGiftCashCardsell(buildReq, out voucherno, out builResp, out msg);
                    if (!boolreturn)
                    {
                        if (string.IsNullOrEmpty(msg))
                        {
                            msg = "生成退货卡失败";
                        }
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }
                    // A successful call that returns no cards is still treated as failure, because
                    // the card id is needed for every later step.
                    if (builResp.CashCards == null || builResp.CashCards.Count == 0)
                    {
                        msg = "生成退货卡失败，无卡返回";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        return;
                    }
                    // Only the first returned card is used; the request asked for a count of 1.
                    CRM_VIP_CASHCARDInfo face2facecardInfo = builResp.CashCards[0];
                    cashCardID = face2facecardInfo.CardId;
                    int kmid = 0;
                    // KMID comes from the cardtk_kmid app setting and stays 0 when the setting is
                    // missing; int.TryParse also leaves 0 when the value is not a number.
                    if (ConfigurationManager.AppSettings["cardtk_kmid"] != null)
                    {
                        int.TryParse(ConfigurationManager.AppSettings["cardtk_kmid"].ToString(), out kmid);
                    }
                    // The four local inserts below commit or roll back together. A rollback undoes
                    // only these rows, not the BuildGiftCashCardsell call made before it.
                    System.Data.Common.DbTransaction trans = conn.BeginTransaction();
                    try
                    {
                        cmd.Transaction = trans;
                        #region 消保相关sql
                        cmd.Parameters.Clear();
                        strBuilder.Length = 0;
                        // Records the new card locally: QCYE is the zero bill money, YE is the
                        // balance the build returned, DJR is the configured user id and STATUS is
                        // 1. Card code and type name are spliced into the SQL as quoted text.
                        strBuilder.Append("insert into  WX_MZKXX(CARDID,CARDNO,CARDTYPE,CARDNAME,HYID,QCYE,YE,QCZKJE,ZKJE,JKRQ,YXQ,DJSJ,DJR,DJRMC,KMID,MDID,STATUS) ");
                        strBuilder.Append(" values(").Append(face2facecardInfo.CardId);
                        strBuilder.Append(" ,'").Append(face2facecardInfo.CardCode).Append("'");
                        strBuilder.Append(" ,").Append(face2facecardInfo.CardTypeId);
                        strBuilder.Append(" ,'").Append(face2facecardInfo.CardTypeName).Append("'");
                        strBuilder.Append(" ,").Append(vipbf.vipId);
                        strBuilder.Append(" ,").Append(billmoney);
                        strBuilder.Append(" ,").Append(face2facecardInfo.Balance);
                        strBuilder.Append(" ,").Append("0");
                        strBuilder.Append(" ,").Append("0");
                        DbUtils.SpellSqlParameter(cmd.Connection, strBuilder, ",", "JKRQ", "");
                        DbUtils.SpellSqlParameter(cmd.Connection, strBuilder, ",", "YXQ", "");
                        DbUtils.SpellSqlParameter(cmd.Connection, strBuilder, ",", "DJSJ", "");
                        strBuilder.Append(" ,").Append(CrmAppServerPlatform.Config.userid);
                        DbUtils.SpellSqlParameter(cmd.Connection, strBuilder, ",", "DJRMC", "");
                        strBuilder.Append(" ,").Append(kmid);
                        strBuilder.Append(" ,").Append(thstoreid);
                        strBuilder.Append(" ,").Append("1");
                        strBuilder.Append(" )");
                        cmd.CommandText = strBuilder.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "JKRQ", now1.Date);
                        // validDate is parsed with DateTime.Parse. An unparsable value throws
                        // here, so the catch below rolls back all local rows.
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "YXQ", DateTime.Parse(face2facecardInfo.validDate));
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", now1);
                        DbUtils.AddStrInputParameterAndValue(cmd, 40, "DJRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        cmd.ExecuteNonQuery();
                        // Writes the opening ledger entry for the card: CLLX 0, JLBH 0, the
                        // rounded balance as JFJE, 0 as DFJE and the balance as YE, tagged with
                        // the TELVOTIX sell bill id.
                        int newiwd = SeqGenerator.GetSeq("CRMDB", "WX_MZK_JEZCLJL", 1);
                        int type = 0;
                        string express = "微信礼品卡退款卡建卡";
                        cmd.Parameters.Clear();
                        strBuilder.Length = 0;
                        strBuilder.Append("insert into WX_MZK_JEZCLJL(JYBH,CARDID,CLSJ,CLLX,JLBH,MDID,ZY,JFJE,DFJE,YE,HYK_NO,UNIONID,OPENID,PUBLICID,BILLID) ");
                        strBuilder.Append(" values(").Append(newiwd);
                        strBuilder.Append(",").Append(face2facecardInfo.CardId);
                        DbUtils.SpellSqlParameter(cmd.Connection, strBuilder, ",", "CLSJ", "");
                        strBuilder.Append(" ,").Append(type);
                        strBuilder.Append(" ,0");
                        strBuilder.Append(" ,").Append(thstoreid);
                        DbUtils.SpellSqlParameter(cmd.Connection, strBuilder, ",", "ZY", "");
                        strBuilder.Append(" ,round(").Append(face2facecardInfo.Balance).Append(",2)");
                        strBuilder.Append(" ,0");
                        strBuilder.Append(" ,").Append(face2facecardInfo.Balance);
                        strBuilder.Append(" ,'").Append(face2facecardInfo.CardCode).Append("'");
                        DbUtils.SpellSqlParameter(cmd.Connection, strBuilder, ",", "UNIONID", "");
                        DbUtils.SpellSqlParameter(cmd.Connection, strBuilder, ",", "OPENID", "");
                        strBuilder.Append(" ,").Append(AppHtml5InterfaceData.publicid);
                        strBuilder.Append(" ,'").Append(builResp.SellBillId).Append("'");
                        strBuilder.Append(" )");
                        cmd.CommandText = strBuilder.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "CLSJ", now1);
                        DbUtils.AddStrInputParameterAndValue(cmd, 40, "ZY", express, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", AppHtml5InterfaceData.openid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                        strBuilder.Length = 0;
                        // Links the card to the unionid and public account in WX_CARDXX.
                        strBuilder.Append("insert into  WX_CARDXX(UNIONID,CARDID,PUBLICID) ");
                        strBuilder.Append(" values(");
                        DbUtils.SpellSqlParameter(cmd.Connection, strBuilder, "", "UNIONID", "");
                        strBuilder.Append(" ,").Append(face2facecardInfo.CardId);
                        strBuilder.Append(" ,").Append(publicID);
                        strBuilder.Append(" )");
                        cmd.CommandText = strBuilder.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                        strBuilder.Length = 0;
                        // The WX_CARDXX_TH row is what the lookup at the start of this region
                        // finds, so later calls reuse this card instead of building another one.
                        strBuilder.Append("insert into  WX_CARDXX_TH(UNIONID,CARDID) ");
                        strBuilder.Append(" values(");
                        DbUtils.SpellSqlParameter(cmd.Connection, strBuilder, "", "UNIONID", "");
                        strBuilder.Append(" ,").Append(face2facecardInfo.CardId);
                        strBuilder.Append(" )");
                        cmd.CommandText = strBuilder.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        cmd.ExecuteNonQuery();
                        #endregion
                        trans.Commit();

                    }
                    catch (Exception e)
                    {
                        trans.Rollback();
                        msg = "微信服务处理出错";
                        if (e is EVVONEX.Pub.MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = msg;
                            msg1 = msg + " " + e.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = msg;
                            msg1 = msg + " " + e.Message + " " + cmd.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatReFundGiftCardQr:" + "time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg1 + "\r\n");
                        return;
                    }
                }

                // Reached with either the existing card or the one just created; cashCardID is
                // still 0 only if no card was obtained.
                if (cashCardID > 0)
                {
                    CRM_VIP_GETCASHCARDREFUNDQRCODE_P req = new CRM_VIP_GETCASHCARDREFUNDQRCODE_P();
                    // The request field vipID is given the card id, not the member id.
                    req.vipID = cashCardID;
                    CRM_VIP_GETCASHCARDREFUNDQRCODE_R resp = null;
                    // On failure qry stays empty, and msg holds whatever message
                    // GetCashCardRefundPayQrCode returned.
                    bool boolreturn = TELVOTIXProc.GetCashCardRefundPayQrCode(req, out resp, out msg);
                    if (boolreturn)
                    {
                        qry = resp.QRCode;
                    }

                }
                // apiStatus is set to 0 here even when the QR call failed; the check after the
                // finally block turns it back to 1 whenever msg is non-empty.
                AppInterfaceData.apiStatus = 0;
                AppInterfaceData.data = qry;//二维码数据
                #endregion 生成二维码  end

            }
            catch (Exception e)
            {
                msg = "微信服务处理出错";
                if (e is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    msg1 = msg + " " + e.Message; ;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    msg1 = msg + " " + e.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatReFundGiftCardQr:" + "unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + msg1 + "\r\n");
                return;
            }
            finally
            {
                // Closes the connection for every exit of the outer try, including the early
                // returns inside it.
                conn.Close();
            }
            // Any non-empty msg left by BuildGiftCashCardsell or GetCashCardRefundPayQrCode marks
            // the response as failed, even if those calls returned true.
            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
            }
        }
    }
}
