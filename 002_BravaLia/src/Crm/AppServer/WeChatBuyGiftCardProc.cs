/*
 * Serves WeChat H5 requests around gift-card purchase: it reads the purchase note text, sets and
 * changes a central-deduction payment password keyed by the WeChat unionid, and sends SMS
 * verification codes with a resend window per mobile number. Each public method builds a new
 * CrmAppInterface with a timestamp, opens a CRMDB connection and runs parameterised SQL through
 * DbUtils, logging each statement. Failure is reported by setting apiStatus to 1 and info to a
 * message, and the exception text goes to CrmPubUtils.WriteErrorLog; once the connection is open,
 * a finally block closes it. Writes run in a transaction bound to the same command. The two code
 * senders insert the code row first and keep it only when the SMS call succeeds. NextSecureRandom
 * supplies the random digits for those codes.
 */
using System;
using System.Data.Common;
using System.Text;
using BravaLia.Pub;
using EVVONEX.Pub;
using System.Security.Cryptography;
using System.IO;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 微信中央扣款处理类
    /// </summary>
    public partial class WeChatBuyGiftCardProc
    {
        #region 获取购卡页面信息
        /// <summary>
        /// Returns in data the purchase-page note text selected by condition.homeType. A value of 0
        /// reads WX_INFOITEM.CONTENT for the WEBFRAMECODE given in condition.code, and 1 reads CZNR
        /// from the first CARD_CZZNDEF row with BJ_TY=0. Any other homeType leaves data as an empty
        /// string and apiStatus untouched. On a database error apiStatus becomes 1 and info gets a
        /// generic message, while the exception text goes only to the error log.
        /// </summary>
        public static void WeChatGetGiftCardNote(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData, WeChatGetGiftCardRule condition)
        {

            string strMsg = string.Empty;
            string strErrLog = string.Empty;
            // A new response object is made for each call and reaches the caller through the out
            // parameter, even on the early failure returns.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            #region 获取购卡说明信息
            // The connection is opened in its own try so that an open failure can be reported and
            // logged without reaching the later finally block that closes it.
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");

            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder stbSql = new StringBuilder();

            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                // A MyDbException is logged with its message alone; any other exception also gets
                // the current command text appended, to help locate the failing statement.
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;//处理失败
                    AppInterfaceData.info = strMsg;
                    strErrLog = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;//处理失败
                    AppInterfaceData.info = strMsg;
                    strErrLog = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }
                // The log line carries the unionid and local time so that a failure can be matched
                // to a WeChat user.
                CrmPubUtils.WriteErrorLog("WeChatGetGiftCardNote:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");

                return;
            }

            try
            {
                //不同的首页类型
                string strContent = string.Empty;
                // The two homeType tests are separate ifs, but their values exclude each other, so
                // at most one query runs. Each branch clears the parameters and resets the builder
                // before building its own SQL.
                if (condition.homeType == 0)
                {
                    cmd.Parameters.Clear();
                    stbSql.Length = 0;
                    stbSql.Append("SELECT CONTENT FROM  WX_INFOITEM WHERE WEBFRAMECODE=");
                    // The placeholder name given to SpellSqlParameter must match the parameter
                    // name bound after it, as WEBFRAMECODE does here. The code value is bound as a
                    // parameter rather than written into the SQL text.
                    DbUtils.SpellSqlParameter(conn, stbSql, "", "WEBFRAMECODE", "");
                    cmd.CommandText = stbSql.ToString();

                    // The statement is logged before its parameter is bound, so the SQL log shows
                    // only the statement text and not the code value.
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "WEBFRAMECODE", condition.code);
                    dr = cmd.ExecuteReader();
                    // Only the first row is read; if no row matches, strContent keeps its empty
                    // starting value.
                    if (dr.Read())
                    {
                        strContent = DbUtils.GetString(dr, 0);
                    }
                    // The reader is closed before any further statement runs on this command and
                    // connection.
                    dr.Close();
                }
                if (condition.homeType == 1)
                {
                    cmd.Parameters.Clear();
                    stbSql.Length = 0;
                    //信息维护活动内容
                    stbSql.Append(" select CZNR");
                    stbSql.Append(" from CARD_CZZNDEF");
                    // No parameter is bound because the BJ_TY=0 filter is literal. With several
                    // matching rows, the first one the database returns is used, since the query
                    // has no ORDER BY.
                    stbSql.Append(" where BJ_TY=0");
                    cmd.CommandText = stbSql.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        strContent = DbUtils.GetString(dr, 0);
                    }
                    dr.Close();
                }

                // This assignment runs only after the chosen branch succeeds; an exception skips
                // it and leaves data unset.
                AppInterfaceData.data = strContent;
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;//处理失败
                    AppInterfaceData.info = strMsg;

                    strErrLog = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;//处理失败
                    AppInterfaceData.info = strMsg;

                    strErrLog = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetGiftCardNote:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                // Returning inside the try still runs the finally block, so the connection is
                // closed on this path too.
                return;
            }
            finally
            {
                conn.Close();
            }
            #endregion

            // This is the closing guard shared with the other methods: a non-empty strMsg at the
            // end becomes apiStatus 1 with that message as info.
            if (strMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;//处理失败
                AppInterfaceData.info = strMsg;
            }
        }
        #endregion

        #region 目的：微信提交设置中央扣款支付密码
        /// <summary>
        /// Stores the payment password for the caller's unionid after
        /// PromProc.FindVipBaseInformation confirms a member record; no old password is asked for.
        /// The stored value is CrmEnCryptUtils.MD5Encrypt(condition.psw), written by an
        /// update-then-insert inside one transaction. On commit, data is set to a success message.
        /// </summary>
        public static void WeChatSubmitSetCentPayPsw(out CrmAppInterface AppInterfaceData, WeChatSubmitCentPayPswCon condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string strMsg = string.Empty;
            string strErrLog = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            int vipId = 0;
            string unionid = string.Empty;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");

            DbCommand cmd = conn.CreateCommand();
            StringBuilder stbSql = new StringBuilder();

            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;//处理失败
                    AppInterfaceData.info = strMsg;
                    strErrLog = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;//处理失败
                    AppInterfaceData.info = strMsg;
                    strErrLog = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitSetCentPayPsw:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");


                return;
            }

            try
            {

                WeChatMemberCardInfo cardInfo = null;
                // AppInterfaceData is passed as an out argument, so the response built above is
                // replaced by the one this call produces. A positive apiStatus from it is returned
                // to the caller unchanged, and the finally block still closes the connection.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out cardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;

                // The password row is keyed only by unionid; the card fields read here do not
                // enter the SQL below.
                int vipType = cardInfo.vipType;
                vipId = cardInfo.vipId;
                unionid = AppHtml5InterfaceData.unionid;

                string psw = condition.psw;
                // Only the MD5Encrypt result is written to the database. The plain password never
                // appears in the SQL text or the SQL log.
                string pswnew = CrmEnCryptUtils.MD5Encrypt(psw);

                // The transaction starts after the member lookup, so that lookup runs outside it.
                // cmd is bound to the transaction on the next line, and every later statement uses
                // the same command.
                DbTransaction trans = conn.BeginTransaction();
                try
                {
                    cmd.Transaction = trans;
                    cmd.Parameters.Clear();
                    stbSql.Length = 0;
                    stbSql.Append(" update WX_CENTPAYPSW set PASSWORD=");
                    DbUtils.SpellSqlParameter(conn, stbSql, "", "PASSWORD", "");
                    stbSql.Append(" where UNIONID=");
                    DbUtils.SpellSqlParameter(conn, stbSql, "", "UNIONID", "");
                    cmd.CommandText = stbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "PASSWORD", pswnew);
                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid);
                    // The update runs first and the insert runs only when the update matched no
                    // row, so each unionid ends up with one row. A first-time setter gets an
                    // insert and a repeat setter gets an overwrite.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        // Parameters are cleared and the builder is reset because the insert
                        // reuses the same command and StringBuilder as the update.
                        cmd.Parameters.Clear();
                        stbSql.Length = 0;
                        stbSql.Append("insert into WX_CENTPAYPSW(UNIONID,PASSWORD)");
                        stbSql.Append("values(");
                        DbUtils.SpellSqlParameter(conn, stbSql, "", "UNIONID", "");
                        DbUtils.SpellSqlParameter(conn, stbSql, ",", "PASSWORD", "");
                        stbSql.Append(")");
                        cmd.CommandText = stbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "PASSWORD", pswnew);
                        cmd.ExecuteNonQuery();
                    }

                    if (strMsg.Length > 0) trans.Rollback();
                    else
                    {
                        trans.Commit();
                        // apiStatus is set explicitly to 0 because the response object here came
                        // from FindVipBaseInformation rather than from this method.
                        AppInterfaceData.apiStatus = 0;
                        AppInterfaceData.data = "密码设置成功！";
                    }

                }
                catch (Exception ex)
                {
                    // The rollback undoes the update or insert. The message "微信处理出错" differs from
                    // the outer catch's "微信服务处理出错", so the two failure points can be told apart in
                    // the log.
                    trans.Rollback();
                    strMsg = "微信处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;//处理失败
                        AppInterfaceData.info = strMsg;
                        strErrLog = strMsg + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;//处理失败
                        AppInterfaceData.info = strMsg;
                        strErrLog = strMsg + " " + ex.Message + " " + cmd.CommandText;
                    }



                    CrmPubUtils.WriteErrorLog("WeChatSubmitSetCentPayPsw:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                    return;
                }
            }
            catch (Exception ex)
            {
                // This catch handles failures from the member lookup or from BeginTransaction,
                // which happen before any transaction exists to roll back.
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;//处理失败
                    AppInterfaceData.info = strMsg;
                    strErrLog = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;//处理失败
                    AppInterfaceData.info = strMsg;
                    strErrLog = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitSetCentPayPsw:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }

            if (strMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;//处理失败
                AppInterfaceData.info = strMsg;
            }
        }
        #endregion

        #region 目的：微信提交修改中央扣款支付密码
        /// <summary>
        /// Changes the payment password. It reads the stored value for the unionid and compares it
        /// with MD5Encrypt(condition.oldpsw). Only on an exact match does it write
        /// MD5Encrypt(condition.psw), using the same update-then-insert step as
        /// WeChatSubmitSetCentPayPsw. A mismatch returns apiStatus 1 with "输入原密码错误！" and writes
        /// nothing.
        /// </summary>
        public static void WeChatSubmitUpdateCentPayPsw(out CrmAppInterface AppInterfaceData, WeChatSubmitUpdateCentPayPswCon condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string strMsg = string.Empty;
            string strErrLog = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            int vipId = 0;
            string unionid = string.Empty;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");

            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder stbSql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;//处理失败
                    AppInterfaceData.info = strMsg;
                    strErrLog = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;//处理失败
                    AppInterfaceData.info = strMsg;
                    strErrLog = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitUpdateCentPayPsw:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                return;
            }

            try
            {
                WeChatMemberCardInfo cardInfo = null;
                // As in the set method, this out call replaces the response object, and a positive
                // status from it ends the method.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out cardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;

                int vipType = cardInfo.vipType;
                vipId = cardInfo.vipId;
                unionid = AppHtml5InterfaceData.unionid;
                string psw = condition.psw;
                string pswnew = CrmEnCryptUtils.MD5Encrypt(psw);
                string pswOld = condition.oldpsw;
                string pswOldnew = CrmEnCryptUtils.MD5Encrypt(pswOld);
                string id = string.Empty;

                DbTransaction trans = conn.BeginTransaction();
                try
                {
                    cmd.Transaction = trans;
                    cmd.Parameters.Clear();
                    // stbSql is still empty at this point because nothing earlier in the method
                    // appended to it, so this query builds on a fresh builder.
                    stbSql.Append(" select PASSWORD from WX_CENTPAYPSW  ");
                    stbSql.Append(" where UNIONID=");
                    DbUtils.SpellSqlParameter(conn, stbSql, "", "UNIONID", "");
                    cmd.CommandText = stbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid);
                    // The stored value is read inside the transaction, so the check and the write
                    // below share one transaction.
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        id = DbUtils.GetString(dr, 0);
                    }
                    dr.Close();
                    // A stored value that differs from the encrypted old password fails here
                    // before any write is made.
                    if (id != pswOldnew)
                    {
                        strMsg = "输入原密码错误！";
                        AppInterfaceData.apiStatus = 1;//处理失败
                        AppInterfaceData.info = strMsg;
                        // This return skips both the commit and the rollback. The outer finally
                        // block still closes the connection.
                        return;
                    }
                    cmd.Parameters.Clear();
                    // The builder is reset here because it still holds the select statement.
                    stbSql.Length = 0;
                    stbSql.Append(" update WX_CENTPAYPSW set PASSWORD=");
                    DbUtils.SpellSqlParameter(conn, stbSql, "", "PASSWORD", "");
                    stbSql.Append(" where UNIONID=");
                    DbUtils.SpellSqlParameter(conn, stbSql, "", "UNIONID", "");
                    cmd.CommandText = stbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "PASSWORD", pswnew);
                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid);
                    // The insert runs only if the update matched no row for this unionid.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        cmd.Parameters.Clear();
                        stbSql.Length = 0;
                        stbSql.Append("insert into WX_CENTPAYPSW(UNIONID,PASSWORD)");
                        stbSql.Append("values(");
                        DbUtils.SpellSqlParameter(conn, stbSql, "", "UNIONID", "");
                        DbUtils.SpellSqlParameter(conn, stbSql, ",", "PASSWORD", "");
                        stbSql.Append(")");
                        cmd.CommandText = stbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "PASSWORD", pswnew);
                        cmd.ExecuteNonQuery();
                    }

                    if (strMsg.Length > 0) trans.Rollback();
                    else
                    {
                        trans.Commit();
                        AppInterfaceData.apiStatus = 0;
                        // The success text is the same one used when a password is set for the
                        // first time.
                        AppInterfaceData.data = "密码设置成功！";
                    }

                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    strMsg = "微信处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;//处理失败
                        AppInterfaceData.info = strMsg;
                        strErrLog = strMsg + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;//处理失败
                        AppInterfaceData.info = strMsg;
                        strErrLog = strMsg + " " + ex.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitUpdateCentPayPsw:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");

                    return;
                }
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;//处理失败
                    AppInterfaceData.info = strMsg;
                    strErrLog = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;//处理失败
                    AppInterfaceData.info = strMsg;
                    strErrLog = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitUpdateCentPayPsw:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }

            if (strMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;//处理失败
                AppInterfaceData.info = strMsg;
            }
        }
        #endregion
        #region 目的：微信提交报卡发送手机短信验证码
        /// <summary>
        /// 目的：微信提交报卡发送手机短信验证码
        /// </summary>
        /// <param name="AppInterfaceData">返回参数</param>
        /// <param name="condition">请求接口传递的条件参数</param>
        /// <param name="AppHtml5InterfaceData">公共参数类</param>
        public static void WeChatSubmitGiftCardSendVerifyCode(out CrmAppInterface AppInterfaceData, WeChatSendVerifyCode condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // The method first refuses if this unionid already has a bound phone in
            // WX_CARDPHONEXX, then checks the number's format. Next it enforces the resend window
            // against the latest code row for the number. Finally it inserts a new code row and
            // sends the SMS in one transaction. The row is kept only when the SMS call succeeds.
            string strMsg = string.Empty;
            string allowance = string.Empty;
            string strErrLog = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            // This object is returned as data on every path that reaches the end, failures
            // included. Its life stays at the default unless a code was sent.
            WeChatSendVerifyCodeBack sendVerifyCodeBack = new WeChatSendVerifyCodeBack();
            string unionid = string.Empty;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");

            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder stbSql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;//处理失败
                    AppInterfaceData.info = strMsg;
                    strErrLog = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;//处理失败
                    AppInterfaceData.info = strMsg;
                    strErrLog = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitGiftCardSendVerifyCode:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");

                return;
            }

            try
            {
                unionid = AppHtml5InterfaceData.unionid;
                string mobile = condition.mobile;
                string mobileOld = string.Empty;
                cmd.Parameters.Clear();
                stbSql.Length = 0;
                // The binding is looked up by unionid only. Any non-empty SJHM blocks sending,
                // even if it equals the number requested now.
                stbSql.Append("select SJHM from WX_CARDPHONEXX where UNIONID=");
                DbUtils.SpellSqlParameter(conn, stbSql, "", "UNIONID", "");
                cmd.CommandText = stbSql.ToString();

                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    mobileOld = DbUtils.GetString(dr, 0);
                }
                dr.Close();

                // The binding check comes before the format check, so an already bound user sees
                // the binding message whatever number was sent.
                if (mobileOld.Length > 0)
                {
                    strMsg = "您的微信已经绑定了手机号！";
                    AppInterfaceData.apiStatus = 1;//处理失败
                    AppInterfaceData.info = strMsg;
                    return;
                }

                if (!CrmPubUtils.IsTelePhone(mobile))
                {
                    strMsg = "该会员手机号格式有误！";
                    AppInterfaceData.apiStatus = 1;//处理失败
                    AppInterfaceData.info = strMsg;
                    return;
                }

                // Database server time is used both for the window check and for the DJSJ value
                // stored below, so the comparison does not depend on the application server's
                // clock.
                DateTime dbTime = DbUtils.GetDbServerTime(cmd);//数据库服务器时间
                int dbTimeInt = CrmPubUtils.ConvertDateTimeInt(dbTime);
                DateTime dbSendTime = DateTime.MinValue;
                string verifyCode = string.Empty;
                // The 120-second window is used by the check below. The configured VerifyTime
                // later replaces it only for the SMS text and the returned life, so the refusal
                // message keeps 120.
                int iVerifyTime = 120;//发送周期


                cmd.Parameters.Clear();
                stbSql.Length = 0;
                // The lookup is by mobile number, so the window applies per number across all
                // unionids. Ordering by JYBH desc puts the latest row first, and only that row is
                // read.
                stbSql.Append(" select DJSJ,YZM from WX_SENDVERIGYCODE where ");
                stbSql.Append(" SJHM=");
                DbUtils.SpellSqlParameter(conn, stbSql, "", "SJHM", "");
                stbSql.Append(" order by JYBH desc");
                cmd.CommandText = stbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "SJHM", mobile);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    dbSendTime = DbUtils.GetDateTime(dr, 0);
                    verifyCode = DbUtils.GetString(dr, 1);
                }
                dr.Close();
                int dateTimeInt = CrmPubUtils.ConvertDateTimeInt(dbSendTime);
                string strcode = "";
                RandomNumberGenerator ra = RandomNumberGenerator.Create();
                // The code has six digits built from three parts. The first two come from the
                // first two digits of a value in [10,1000), the next two from a value in
                // [1000,5000) (so 10 to 49), and the last two from a value in [0,100) padded by
                // D2. Example: 537, 2841 and 7 give "53", "28" and "07", so the code is "532807".
                string str3 = NextSecureRandom(ra, 10, 1000).ToString();
                string str4 = NextSecureRandom(ra, 1000, 5000).ToString();
                strcode += str3.Substring(0, 2);
                strcode += str4.Substring(0, 2);
                strcode += NextSecureRandom(ra, 0, 100).ToString("D2");
                // A negative converted send time is replaced by 10000 before the elapsed time is
                // computed below.
                if (dateTimeInt < 0) dateTimeInt = 10000;

                // The difference is taken in seconds. Example: a server time of 1,000,500 and a
                // last send at 1,000,400 give 100, which is not above 120, so the request is
                // refused. A last send at 1,000,300 gives 200, and a new code is sent. Exactly 120
                // seconds is still refused.
                if ((dbTimeInt - dateTimeInt) > iVerifyTime)
                {
                    // The code row is inserted inside the transaction before the SMS is sent. A
                    // failed send can then roll the row back, so it does not start a new window
                    // for the number.
                    DbTransaction trans = conn.BeginTransaction();
                    try
                    {
                        cmd.Transaction = trans;
                        //添加发送验证记录
                        cmd.Parameters.Clear();
                        stbSql.Length = 0;
                        stbSql.Append(" insert into WX_SENDVERIGYCODE");
                        stbSql.Append(" (UNIONID,SJHM,DJSJ,YZM,OPENID,PUBLICID)");
                        stbSql.Append(" values");
                        stbSql.Append(" (");
                        DbUtils.SpellSqlParameter(conn, stbSql, "", "UNIONID", "");
                        DbUtils.SpellSqlParameter(conn, stbSql, ",", "SJHM", "");
                        DbUtils.SpellSqlParameter(conn, stbSql, ",", "DJSJ", "");
                        DbUtils.SpellSqlParameter(conn, stbSql, ",", "YZM", "");
                        DbUtils.SpellSqlParameter(conn, stbSql, ",", "OPENID", "");
                        DbUtils.SpellSqlParameter(conn, stbSql, ",", "PUBLICID", "");
                        stbSql.Append(" )");
                        cmd.CommandText = stbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "SJHM", mobile);
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbTime);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "YZM", strcode);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                        // publicid is passed in its string form to the int parameter helper.
                        DbUtils.AddIntInputParameterAndValue(cmd, "PUBLICID", AppHtml5InterfaceData.publicid.ToString());
                        cmd.ExecuteNonQuery();

                        SendShortCode shortCode = new SendShortCode();

                        //发短信信息
                        CrmConfig bfconfig = CrmPubUtils.GetWechatBfconfig(cmd);
                        // VerifyTime from the WeChat config is treated as seconds. It is divided
                        // by 60 with integer division for the minutes shown in the SMS, so 300
                        // shows 5 and 90 shows 1.
                        iVerifyTime = bfconfig.VerifyTime;

                        shortCode.Mobile = condition.mobile;
                        string msg = string.Format("验证码为{0}({1}分钟内有效)，请输入验证码完成注册，祝您生活愉快。客服电话：{2}。",
                            strcode, (iVerifyTime / 60).ToString(), bfconfig.customPhone);
                        shortCode.message = msg;
                        shortCode.Content = msg;
                        shortCode.messageType = 1;

                        bool booSendSMS = false;
                        ICrmBLL iCrmBLL = new ICrmBLL();
                        // SendVerifycode reports its result through the return value and a message
                        // in strMsg. On failure the message is logged, triggers the rollback below
                        // because it is non-empty, and becomes the returned info.
                        booSendSMS = iCrmBLL.SendVerifycode(shortCode, out strMsg); ;
                        if (booSendSMS == false)
                        {
                            // This log line takes the unionid from condition, while the other log
                            // lines in this method take it from AppHtml5InterfaceData.
                            CrmPubUtils.WriteErrorLog("WeChatSubmitGiftCardSendVerifyCode--发送短信:unionid=" + condition.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + strMsg + "\r\n");
                        }
                        else
                        {
                            // strMsg is cleared on success, so any text the service returned with
                            // a successful send is not treated as an error.
                            strMsg = string.Empty;
                        }

                        if (strMsg.Length > 0)
                        {
                            trans.Rollback();
                        }
                        else
                        {
                            // The code and its life are recorded before the commit. If the commit
                            // throws, the catch below still reports failure, but
                            // sendVerifyCodeBack.life has already been set.
                            allowance = strcode;
                            sendVerifyCodeBack.life = iVerifyTime;
                            trans.Commit();
                        }

                    }
                    catch (Exception ex)
                    {
                        // This catch does not return. strMsg is set, so the end of the method
                        // marks the failure again and still returns the callback object as data.
                        strMsg = "微信服务处理出错";
                        trans.Rollback();
                        if (ex is MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;//处理失败
                            AppInterfaceData.info = strMsg;
                            strErrLog = strMsg + " " + ex.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;//处理失败
                            AppInterfaceData.info = strMsg;
                            strErrLog = strMsg + " " + ex.Message + " " + cmd.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatSubmitGiftCardSendVerifyCode:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                    }
                }
                else
                {
                    // This is the refusal inside the window. The number shown is 120, because
                    // VerifyTime is read only on the sending path.
                    strMsg = iVerifyTime.ToString() + "秒内，您发过验证码了，请稍后再试！";

                    

                }
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;//处理失败
                    AppInterfaceData.info = strMsg;
                    strErrLog = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;//处理失败
                    AppInterfaceData.info = strMsg;
                    strErrLog = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }
                // Entries from this catch are tagged WeChatSubmitCentPaySendVerifyCode, not with
                // this method's name, so search for both tags when tracing its logs.
                CrmPubUtils.WriteErrorLog("WeChatSubmitCentPaySendVerifyCode:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }

            if (strMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;//处理失败
                AppInterfaceData.info = strMsg;
            }
            AppInterfaceData.data = sendVerifyCodeBack;
        }
        #endregion

        #region 目的：微信提交修改中央扣款支付密码发送短信验证码
        /// <summary>
        /// 目的：微信提交修改中央扣款支付密码发送短信验证码
        /// </summary>
        /// <param name="AppInterfaceData">返回参数</param>
        /// <param name="condition">请求接口传递的条件参数</param>
        /// <param name="AppHtml5InterfaceData">公共参数类</param>
        public static void WeChatSubmitGiftCardSendVerifyCodePass(out CrmAppInterface AppInterfaceData, WeChatSendVerifyCode condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Uses the same window, code format and insert-then-send transaction as
            // WeChatSubmitGiftCardSendVerifyCode, but without the phone-binding check. Its SMS
            // text names the number's last four digits and a payment password change. A failed
            // send returns at once with apiStatus 1 and the service's message as info.
            string strMsg = string.Empty;
            string allowance = string.Empty;
            string strErrLog = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatSendVerifyCodeBack sendVerifyCodeBack = new WeChatSendVerifyCodeBack();
            string unionid = string.Empty;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");

            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder stbSql = new StringBuilder();

            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;//处理失败
                    AppInterfaceData.info = strMsg;
                    strErrLog = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;//处理失败
                    AppInterfaceData.info = strMsg;
                    strErrLog = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitGiftCardSendVerifyCodePass:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");

                return;
            }

            try
            {
                unionid = AppHtml5InterfaceData.unionid;
                string mobile = condition.mobile;

                // The format check is the only gate before the window check here; no lookup of an
                // existing binding is made.
                if (!CrmPubUtils.IsTelePhone(mobile))
                {
                    strMsg = "该会员手机号格式有误！";
                    AppInterfaceData.apiStatus = 1;//处理失败
                    AppInterfaceData.info = strMsg;
                    return;
                }

                DateTime dbTime = DbUtils.GetDbServerTime(cmd);//数据库服务器时间
                int dbTimeInt = CrmPubUtils.ConvertDateTimeInt(dbTime);
                DateTime dbSendTime = DateTime.MinValue;
                string verifyCode = string.Empty;
                int iVerifyTime = 120;//发送周期

                cmd.Parameters.Clear();
                stbSql.Length = 0;
                stbSql.Append(" select DJSJ,YZM from WX_SENDVERIGYCODE where ");
                stbSql.Append(" SJHM=");
                DbUtils.SpellSqlParameter(conn, stbSql, "", "SJHM", "");
                stbSql.Append(" order by JYBH desc");
                cmd.CommandText = stbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "SJHM", mobile);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    dbSendTime = DbUtils.GetDateTime(dr, 0);
                    verifyCode = DbUtils.GetString(dr, 1);
                }
                dr.Close();
                int dateTimeInt = CrmPubUtils.ConvertDateTimeInt(dbSendTime);
                string strcode = "";
                RandomNumberGenerator ra = RandomNumberGenerator.Create();
                string str3 = NextSecureRandom(ra, 10, 1000).ToString();
                string str4 = NextSecureRandom(ra, 1000, 5000).ToString();
                strcode += str3.Substring(0, 2);
                strcode += str4.Substring(0, 2);
                strcode += NextSecureRandom(ra, 0, 100).ToString("D2");
                if (dateTimeInt < 0) dateTimeInt = 10000;

                // The window check is the same as in the sibling method: more than 120 seconds
                // since the latest row for this number allows a new code.
                if ((dbTimeInt - dateTimeInt) > iVerifyTime)
                {

                    DbTransaction trans = conn.BeginTransaction();
                    try
                    {
                        cmd.Transaction = trans;
                        //添加发送验证记录
                        cmd.Parameters.Clear();
                        stbSql.Length = 0;
                        stbSql.Append(" insert into WX_SENDVERIGYCODE");
                        stbSql.Append(" (UNIONID,SJHM,DJSJ,YZM,OPENID,PUBLICID)");
                        stbSql.Append(" values");
                        stbSql.Append(" (");
                        DbUtils.SpellSqlParameter(conn, stbSql, "", "UNIONID", "");
                        DbUtils.SpellSqlParameter(conn, stbSql, ",", "SJHM", "");
                        DbUtils.SpellSqlParameter(conn, stbSql, ",", "DJSJ", "");
                        DbUtils.SpellSqlParameter(conn, stbSql, ",", "YZM", "");
                        DbUtils.SpellSqlParameter(conn, stbSql, ",", "OPENID", "");
                        DbUtils.SpellSqlParameter(conn, stbSql, ",", "PUBLICID", "");
                        stbSql.Append(" )");
                        cmd.CommandText = stbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "SJHM", mobile);
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbTime);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "YZM", strcode);
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                        DbUtils.AddIntInputParameterAndValue(cmd, "PUBLICID", AppHtml5InterfaceData.publicid.ToString());
                        cmd.ExecuteNonQuery();

                        SendShortCode shortCode = new SendShortCode();
                        // The config read happens inside the open transaction, through the same
                        // command that performed the insert.
                        CrmConfig bfconfig = CrmPubUtils.GetWechatBfconfig(cmd);
                        iVerifyTime = bfconfig.VerifyTime;

                        shortCode.Mobile = condition.mobile;
                        // Substring(7,4) takes characters 7 to 10 of the mobile string, which for
                        // an 11-digit number are its last four digits. A string shorter than 11
                        // characters throws here, and the catch below reports the generic error
                        // and rolls back.
                        string msg = string.Format("验证码为{0}({1}分钟内有效)，您手机尾号为"+ shortCode.Mobile.Substring(7,4) + "的账户进行支付密码修改,请在页面中输入以完成验证。客服电话：{2}。",
                            strcode,(iVerifyTime / 60).ToString(), bfconfig.customPhone);

                        shortCode.Content = msg;
                        shortCode.message = msg;
                        shortCode.messageType = 1;

                        bool booSendSMS = false;
                        ICrmBLL iCrmBLL = new ICrmBLL();
                        booSendSMS = iCrmBLL.SendVerifycode(shortCode, out strMsg); ;
                        if (booSendSMS == false)
                        {
                            // Returning here skips the commit; the finally block still closes the
                            // connection.
                            AppInterfaceData.apiStatus = 1;//处理失败
                            AppInterfaceData.info = strMsg;
                            return;
                        }

                        // This point is reached only after a successful send. A non-empty message
                        // from the service then still rolls the row back and is reported as
                        // failure.
                        if (strMsg.Length > 0)
                        {
                            trans.Rollback();
                        }
                        else
                        {
                            trans.Commit();
                            allowance = strcode;
                            sendVerifyCodeBack.life = iVerifyTime;

                        }
                    }
                    catch (Exception ex)
                    {
                        // This catch sets apiStatus and info once, after choosing the log text. It
                        // does not return, so data is still set at the end.
                        strMsg = "微信服务处理出错";
                        trans.Rollback();
                        if (ex is MyDbException)
                        {
                            strErrLog = strMsg + " " + ex.Message;
                        }
                        else
                        {
                            strErrLog = strMsg + " " + ex.Message + " " + cmd.CommandText;
                        }
                        AppInterfaceData.apiStatus = 1;//处理失败
                        AppInterfaceData.info = strMsg;
                        CrmPubUtils.WriteErrorLog("WeChatSubmitGiftCardSendVerifyCodePass:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");

                    }
                }
                else
                {
                    strMsg = iVerifyTime.ToString() + "秒内，您发过验证码了，请稍后再试！";
                }
            }
            catch (Exception ex)
            {
                // The outer catch only sets strMsg and logs. The status and info come from the
                // check after the finally block, so the caller still sees apiStatus 1.
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    strErrLog = strMsg + " " + ex.Message;
                }
                else
                {
                    strErrLog = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }
                // This log tag also differs from the method's own name, being
                // WeChatSubmitCentPaySendVerifyCodePass.
                CrmPubUtils.WriteErrorLog("WeChatSubmitCentPaySendVerifyCodePass:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
            }
            finally
            {
                conn.Close();
            }

            if (strMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;//处理失败
                AppInterfaceData.info = strMsg;
            }
            AppInterfaceData.data = sendVerifyCodeBack;
        }
        #endregion

        /// <summary>
        /// Returns a value in [minValue, maxValue) by reading four random bytes as an unsigned
        /// 32-bit number and reducing it modulo the range. Example: for 10 and 1000 the range is
        /// 990, so a raw value of 2,000,000 gives 2,000,000 mod 990 = 200 and the result 210.
        /// maxValue must exceed minValue, because equal values make the modulus zero and throw
        /// DivideByZeroException.
        /// </summary>
        private static int NextSecureRandom(RandomNumberGenerator rng, int minValue, int maxValue)
        {
            byte[] buffer = new byte[4];
            rng.GetBytes(buffer);
            uint value = BitConverter.ToUInt32(buffer, 0);
            return minValue + (int)(value % (uint)(maxValue - minValue));
        }

    }
}
