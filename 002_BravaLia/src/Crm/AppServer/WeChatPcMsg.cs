/*
 * Records WeChat official-account events for the CRMDB database: a follow, an unfollow, and the
 * saving of a member-card code. It also holds the request and reply shapes these steps use. Each
 * public method of WeChatSubcribeProc opens its own connection and reads the database server time.
 * It then runs update-then-insert SQL inside one transaction and reports through an out
 * CrmAppInterface: apiStatus 1 with info on failure, and data on success. The calls share no
 * state. Each built SQL string is written with CrmPubUtils.WriteDataSQLLog before it runs, and
 * every failure is written with CrmPubUtils.WriteErrorLog under the method name and openid.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.Common;
using BravaLia.Pub;
using MyDbException = EVVONEX.Pub.MyDbException;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 关注公众号请求体
    /// </summary>
    public class WeChatSubcribeData
    {
        /// <summary>
        /// 用户openid
        /// </summary>
        public String sOpenId { get; set; }

        /// <summary>
        /// 用户unionid
        /// </summary>
        public String sUnionId { get; set; }

        /// <summary>
        /// 公众号ID
        /// </summary>
        public int iPublicId { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatSubcribeData()
        {
            // Empty-string defaults mean an unset openid or unionid reaches the SQL as the literal
            // '' rather than failing. An unset iPublicId is appended as the number 0.
            sOpenId = String.Empty;
            sUnionId = String.Empty;
            iPublicId = 0;
        }

    }

    /// <summary>
    /// 微信绑定卡号
    /// </summary>
    public class wechatcode
    {
        /// <summary>
        /// //绑定的微信卡
        /// </summary>
        public string vipCode { get; set; }
    }

    /// <summary>
    /// 微信会员code
    /// </summary>
    public class wechatdatacard
    {

        /// <summary>
        /// //绑定的微信卡
        /// </summary>
        public string usercardcode { get; set; }

        /// <summary>
        /// 用户openid
        /// </summary>
        public string openid { get; set; }

        /// <summary>
        /// //用户unionid
        /// </summary>
        public string unionid { get; set; }
    }
    /// <summary>
    /// Holds a WeChat user-info reply. Every member is a string, including subscribe, sex and
    /// subscribe_time, so numeric values stay as text. sex is a plain field, not a property, and
    /// starts at "0", the value its remark gives for unknown.
    /// </summary>
    public class getUserInfo
    {
        /// <summary>
        /// 用户是否订阅该公众号标识，值为0时，代表此用户没有关注该公众号，拉取不到其余信息。
        /// </summary>
        public string subscribe { get; set; }
        /// <summary>
        /// 	用户的标识，对当前公众号唯一
        /// </summary>
        public string openid { get; set; }
        /// <summary>
        /// 	用户的昵称
        /// </summary>
        public string nickname { get; set; }
        /// <summary>
        /// 	用户的性别，值为1时是男性，值为2时是女性，值为0时是未知
        /// </summary>
        public string sex="0";
        /// <summary>
        /// 	用户的语言，简体中文为zh_CN
        /// </summary>
        public string language { get; set; }
        /// <summary>
        /// 	用户所在城市
        /// </summary>
        public string city { get; set; }
        /// <summary>
        /// 	用户所在省份
        /// </summary>
        public string province { get; set; }
        /// <summary>
        /// 	用户所在国家
        /// </summary>
        public string country { get; set; }
        /// <summary>
        /// 	用户头像，最后一个数值代表正方形头像大小（有0、46、64、96、132数值可选，0代表640*640正方形头像），用户没有头像时该项为空。若用户更换头像，原有头像URL将失效。
        /// </summary>
        public string headimgurl { get; set; }
        /// <summary>
        /// 	subscribe_time	用户关注时间，为时间戳。如果用户曾多次关注，则取最后关注时间
        /// </summary>
        public string subscribe_time { get; set; }
        /// <summary>
        /// 	当前开发者公众号没有绑定到微信开放平台帐号下，不保证unionid字段
        /// </summary>
        public string unionid { get; set; }
        /// <summary>
        /// 	errmsg
        /// </summary>
        public string errmsg { get; set; }
    }

    /// <summary>
    /// Generic reply envelope: errCode 0 means success, and result carries the payload as a string
    /// that the caller has to parse itself.
    /// </summary>
    public class WeChatData
    {
        /// <summary>
        /// 错误码，成功为0，其他为具体错误码
        /// </summary>
        public int errCode { get; set; }
        /// <summary>
        /// 错误信息
        /// </summary>
        public string errMessage { get; set; }
        /// <summary>
        /// 具体数据，不同接口数据不同
        /// </summary>
        public String result { get; set; }
    }

    /// <summary>
    /// Only static methods, so there is no instance state. Each call builds its own connection,
    /// command and StringBuilder, and concurrent calls share nothing in this class.
    /// </summary>
    public class WeChatSubcribeProc
    {
        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        /// <param name="sValue">原始值</param>
        /// <returns>转义后的值</returns>
        private static String SqlStr(String sValue)
        {
            // Doubles every single quote so the value can sit inside a '...' SQL literal; for
            // example O'Neil becomes O''Neil. A null comes back as null, and
            // StringBuilder.Append(null) adds nothing, so the literal ends up as ''.
            return sValue == null ? sValue : sValue.Replace("'", "''");
        }

        /// <summary>
        /// 微信公众号关注
        /// </summary>
        /// <param name="AppInterfaceData">响应体</param>
        /// <param name="condition">请求体条件</param>
         public static void WeChatSubmitSubcribe(out CrmAppInterface AppInterfaceData, WeChatSubcribeData condition)
        {
            // sErrorMsg decides the final status check after the finally block. In this method it
            // is set only inside catch blocks, and each of those returns early.
            String sErrorMsg = String.Empty;
            String sErrorLog = String.Empty;
            String sSuccessMsg = String.Empty;
            // The out parameter is assigned first so that every early return below, including a
            // failed Open, hands back an object with a timestamp to fill.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            // One connection serves every statement and the transaction. It is closed by the
            // finally of the main try; the Open-failure path returns before that try, because
            // nothing was opened.
            DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbCmd = dbConn.CreateCommand();
            DbDataReader dbReader = null;
            StringBuilder sbSql = new StringBuilder();

            try
            {
                // A failed Open is reported as apiStatus 1 with a generic message and logged; no
                // SQL runs.
                dbConn.Open();
            }
            catch (Exception ex)
            {
                sErrorMsg = "微信服务处理出错";
                // Both branches return the same reply. Only the log differs: for exceptions other
                // than MyDbException it also records the command text last assigned.
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrorMsg;
                    sErrorLog = sErrorMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrorMsg;
                    sErrorLog = sErrorMsg + " " + ex.Message + " " + dbCmd.CommandText;
                }
                // Each log entry carries the method name, the openid and the local time, so
                // failures can be matched to a user.
                CrmPubUtils.WriteErrorLog("WeChatSubmitSubcribe:openid="+ condition.sOpenId + ",time="+ DateTime.Now.ToLongTimeString()+"\r\n" + sErrorLog + "\r\n");
                return;
            }

            try
            {
                // A WX_NO sequence value is taken before the update, so one is consumed even when
                // an existing row is updated and no insert happens. The value 42 pads to "000042";
                // a value of seven digits or more is kept whole, since PadLeft never truncates.
                int iWxNo = SeqGenerator.GetSeq("CRMDB", "WX_NO", 1);
                string sKey = iWxNo.ToString().PadLeft(6, '0');

                // DJSJ is stamped with the database server's clock, not the application server's,
                // so times stay consistent with other database-side records.
                DateTime dtNow = DbUtils.GetDbServerTime(dbCmd);
                String sOpenId = condition.sOpenId;
                int iPublicId = condition.iPublicId;

                //全部放在事务中
                DbTransaction tran = dbConn.BeginTransaction();
                // Any exception inside this block rolls the transaction back before reporting, so
                // WX_USER and WX_UNION change together or not at all.
                try
                {
                    //更新微信用户状态为可用
                    dbCmd.Transaction = tran;
                    // Parameters are cleared before each statement so that a DJSJ parameter bound
                    // for an earlier statement is not sent again with this one.
                    dbCmd.Parameters.Clear();
                    sbSql.Length = 0;
                    sbSql.Append(" update  WX_USER set STATUS=1");
                    // The DJSJ placeholder text comes from DbUtils.SpellSqlParameter, in the form
                    // for this connection. The value is bound afterwards under the same name, so
                    // the two calls must stay paired.
                    DbUtils.SpellSqlParameter(dbConn, sbSql, ",", "DJSJ", "=");
                    // The openid is embedded as a quoted literal, so it goes through SqlStr;
                    // PUBLICID is not part of this match.
                    sbSql.Append(" where OPENID='").Append(SqlStr(sOpenId)).Append("'");
                    dbCmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + "SQL=" + dbCmd.CommandText + "\r\n");
                    // The parameter is bound after CommandText is set but before execution. The
                    // name must match the placeholder spelled above.
                    DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "DJSJ", dtNow);

                    // A returned count of 0 means no WX_USER row has this openid, so one is
                    // inserted with STATUS 1. If several rows share the openid, all of them are
                    // updated and no insert happens.
                    if (dbCmd.ExecuteNonQuery() == 0)               //如果不存在，就需插入一行数据
                    {
                        dbCmd.Parameters.Clear();
                        sbSql.Length = 0;
                        sbSql.Append(" insert into WX_USER(OPENID,PUBLICID,STATUS,DJSJ,WX_NO)");
                        sbSql.Append("values(");
                        sbSql.Append("'").Append(SqlStr(sOpenId)).Append("'");
                        // iPublicId is written only when the row is new; the update above leaves
                        // an existing row's PUBLICID unchanged.
                        sbSql.Append(",").Append(iPublicId);
                        sbSql.Append(",1");
                        DbUtils.SpellSqlParameter(dbConn, sbSql, ",", "DJSJ", "");
                        // The padded sequence key is stored as text in WX_NO.
                        sbSql.Append(",'").Append(sKey).Append("'");
                        sbSql.Append(")");
                        dbCmd.CommandText = sbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + "SQL=" + dbCmd.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "DJSJ", dtNow);
                        dbCmd.ExecuteNonQuery();
                    }

                    //更新微信unionID对应关系
                    dbCmd.Parameters.Clear();
                    // Parameters were cleared just above and none are bound for the WX_UNION
                    // statements, which use only literals.
                    sbSql.Length = 0;
                    // Matches on UNIONID plus PUBLICID and sets the openid, so each unionid keeps
                    // one openid per public account. UNIONID is set to its own value.
                    sbSql.Append("update WX_UNION set OPENID='").Append(SqlStr(sOpenId)).Append("'");
                    sbSql.Append(" , UNIONID='").Append(SqlStr(condition.sUnionId)).Append("'");
                    sbSql.Append(" where UNIONID='").Append(SqlStr(condition.sUnionId)).Append("'");
                    sbSql.Append(" and PUBLICID=").Append(condition.iPublicId);
                    dbCmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + "SQL=" + dbCmd.CommandText + "\r\n");

                    // When no row exists for this unionid and account, a new row is inserted. No
                    // parameter clearing is needed here, because the update added none.
                    if (dbCmd.ExecuteNonQuery() == 0)//如果更新为0行数据，说明不存在，插入一行新数据
                    {
                        sbSql.Length = 0;
                        sbSql.Append("insert into WX_UNION(UNIONID,OPENID,PUBLICID)");
                        sbSql.Append(" values ('").Append(SqlStr(condition.sUnionId)).Append("',");
                        sbSql.Append(" '").Append(SqlStr(sOpenId)).Append("',").Append(condition.iPublicId).Append(")");
                        dbCmd.CommandText = sbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + "SQL=" + dbCmd.CommandText + "\r\n");
                        dbCmd.ExecuteNonQuery();
                    }

                    // sErrorMsg is still empty when control reaches here, so the commit branch
                    // runs.
                    if (sErrorMsg.Length > 0)
                        tran.Rollback();
                    else
                    {
                        sSuccessMsg = "关注成功";
                        // The commit comes before apiStatus 0 and the success text are set, so a
                        // failing commit falls to the catch and reports an error instead.
                        tran.Commit();
                        AppInterfaceData.apiStatus = 0;
                        AppInterfaceData.data = sSuccessMsg;
                    }
                }
                catch (Exception ex)
                {
                    // The rollback undoes both tables. The return still passes through the outer
                    // finally, which closes the connection.
                    tran.Rollback();
                    sErrorMsg = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sErrorMsg;
                        sErrorLog = sErrorMsg + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sErrorMsg;
                        sErrorLog = sErrorMsg + " " + ex.Message + " " + dbCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitSubcribe:openid=" + condition.sOpenId + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sErrorLog + "\r\n");
                    return;
                }
            }
            catch (Exception ex)
            {
                // Catches failures that happen before the transaction exists, such as the sequence
                // call, the server-time read or BeginTransaction, so there is nothing to roll back
                // here.
                sErrorMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrorMsg;
                    sErrorLog = sErrorMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrorMsg;
                    sErrorLog = sErrorMsg + " " + ex.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitSubcribe:openid=" + condition.sOpenId + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sErrorLog + "\r\n");
                return;
            }
            finally
            {
                // Runs on every exit from the main try, including the returns inside both catch
                // blocks.
                dbConn.Close();
            }

            // Converts a leftover error message into a failure reply; the catch blocks above
            // already set the same fields before returning.
            if (sErrorMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sErrorMsg;
            }
        }

        /// <summary>
        /// 微信公众号取消关注
        /// </summary>
        /// <param name="AppInterfaceData">响应体</param>
        /// <param name="condition">请求体条件</param>
        public static void WeChatSubmitCancelSubcribe(out CrmAppInterface AppInterfaceData, WeChatSubcribeData condition)
        {
            // Same reply contract as the follow method: apiStatus 1 with info on any failure, and
            // apiStatus 0 with a text in data after commit.
            String sErrorMsg = String.Empty;
            String sErrorLog = String.Empty;
            String sSuccessMsg = String.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbCmd = dbConn.CreateCommand();
            DbDataReader dbReader = null;
            StringBuilder sbSql = new StringBuilder();

            try
            {
                dbConn.Open();
            }
            catch (Exception ex)
            {
                sErrorMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrorMsg;
                    sErrorLog = sErrorMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrorMsg;
                    sErrorLog = sErrorMsg + " " + ex.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitCancelSubcribe:openid=" + condition.sOpenId + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sErrorLog + "\r\n");
                return;
            }

            try
            {
                // QXSJ takes the database server time, as DJSJ does in the follow path.
                DateTime dtNow = DbUtils.GetDbServerTime(dbCmd);
                String sOpenId = condition.sOpenId;
                int iPublicId = condition.iPublicId;

                //全部放在事务中
                DbTransaction tran = dbConn.BeginTransaction();
                try
                {
                    //更新微信用户状态为取消关注

                    dbCmd.Transaction = tran;
                    dbCmd.Parameters.Clear();
                    sbSql.Length = 0;
                    // STATUS 3 marks an unfollow, against 1 for a follow. The row is kept, with
                    // QXSJ recording when the unfollow happened.
                    sbSql.Append(" update  WX_USER set STATUS=3");
                    DbUtils.SpellSqlParameter(dbConn, sbSql, ",", "QXSJ", "=");
                    sbSql.Append(" where OPENID='").Append(SqlStr(sOpenId)).Append("'");
                    dbCmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + "SQL=" + dbCmd.CommandText + "\r\n");
                    DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "QXSJ", dtNow);

                    // An unfollow for an openid never seen before still creates a WX_USER row,
                    // already in STATUS 3.
                    if (dbCmd.ExecuteNonQuery() == 0)               //如果不存在，就需插入一行数据
                    {
                        //生成WX_Key
                        int iWxNo = SeqGenerator.GetSeq("CRMDB", "WX_NO", 1);
                        // Unlike the follow path, the WX_NO sequence is drawn only when an insert
                        // is needed, so an update consumes no key. For example, 7 becomes
                        // "000007".
                        string sKey = iWxNo.ToString().PadLeft(6, '0');

                        dbCmd.Parameters.Clear();
                        sbSql.Length = 0;
                        sbSql.Append(" insert into WX_USER(OPENID,PUBLICID,STATUS,QXSJ,WX_NO)");
                        sbSql.Append("values(");
                        sbSql.Append("'").Append(SqlStr(sOpenId)).Append("'");
                        sbSql.Append(",").Append(iPublicId);
                        // STATUS 3 is written as a literal in the insert, matching the update
                        // above.
                        sbSql.Append(",3");
                        DbUtils.SpellSqlParameter(dbConn, sbSql, ",", "QXSJ", "");
                        sbSql.Append(",'").Append(sKey).Append("'");
                        sbSql.Append(")");
                        dbCmd.CommandText = sbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + "SQL=" + dbCmd.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "QXSJ", dtNow);
                        dbCmd.ExecuteNonQuery();
                    }

                    // Runs whether the WX_USER row was updated or inserted.
                    dbCmd.Parameters.Clear();
                    sbSql.Length = 0;
                    // Removes every WX_UNION row for this openid under this public account,
                    // undoing the link made by the follow method. Zero matching rows is not
                    // treated as an error.
                    sbSql.Append("DELETE FROM WX_UNION ");
                    sbSql.Append(" where OPENID='").Append(SqlStr(condition.sOpenId)).Append("'");
                    sbSql.Append(" and PUBLICID=").Append(condition.iPublicId);
                    dbCmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + "SQL=" + dbCmd.CommandText + "\r\n");
                    dbCmd.ExecuteNonQuery();

                    // sErrorMsg is empty on this path, so the commit branch runs.
                    if (sErrorMsg.Length > 0)
                        tran.Rollback();
                    else
                    {
                        // The success text is set after the commit has returned.
                        sSuccessMsg = "取消关注成功";
                        tran.Commit();
                        AppInterfaceData.apiStatus = 0;
                        AppInterfaceData.data = sSuccessMsg;
                    }
                }
                catch (Exception ex)
                {
                    // Rolls back the status change and the union delete together, then returns;
                    // the outer finally closes the connection.
                    tran.Rollback();
                    sErrorMsg = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sErrorMsg;
                        sErrorLog = sErrorMsg + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sErrorMsg;
                        sErrorLog = sErrorMsg + " " + ex.Message + " " + dbCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitCancelSubcribe:openid=" + condition.sOpenId + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sErrorLog + "\r\n");
                    return;
                }
            }
            catch (Exception ex)
            {
                // Catches failures before the transaction starts, such as the server-time read or
                // BeginTransaction.
                sErrorMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrorMsg;
                    sErrorLog = sErrorMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrorMsg;
                    sErrorLog = sErrorMsg + " " + ex.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitCancelSubcribe:openid=" + condition.sOpenId + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sErrorLog + "\r\n");
                return;
            }
            finally
            {
                // Closes the connection for every path that reached the main try.
                dbConn.Close();
            }

            // Reports a leftover error message as apiStatus 1.
            if (sErrorMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sErrorMsg;
            }
        }

        /// <summary>
        /// 微信获取会员code保存
        /// </summary>
        /// <param name="AppInterfaceData">响应体</param>
        /// <param name="condition">请求体条件</param>
        public static void WeChatSubmitUsercode(out CrmAppInterface AppInterfaceData, wechatdatacard condition)
        {
            // Here sErrorMsg can also be set by the card lookup near the end, through its out
            // argument, so the final check below can turn a committed save into an apiStatus 1
            // reply.
            String sErrorMsg = String.Empty;
            String sErrorLog = String.Empty;
            String sSuccessMsg = String.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB");

            DbCommand dbCmd = dbConn.CreateCommand();
            DbDataReader dbReader = null;
            StringBuilder sbSql = new StringBuilder();
            // The lookup fills vipcardInfo. myVipCode becomes the reply data only when a member
            // with a positive vipId is found.
            VipCardInfo vipcardInfo = null;
            wechatcode myVipCode = new wechatcode();
            try
            {
                dbConn.Open();
            }
            catch (Exception ex)
            {
                sErrorMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrorMsg;
                    sErrorLog = sErrorMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrorMsg;
                    sErrorLog = sErrorMsg + " " + ex.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitCancelSubcribe:openid=" + condition.openid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sErrorLog + "\r\n");
                return;
            }

            try
            {
                DateTime dtNow = DbUtils.GetDbServerTime(dbCmd);
                String sOpenId = condition.openid;
                // The public account id is fixed at 1 in this method rather than taken from the
                // request, so every PUBLICID below is 1 and the branch after the commit always
                // runs.
                int iPublicId = 1;

                // A fixed card identifier, written into CARDID of WX_HYKHYXX below.
                string strWeCharkon = "YOUR_WECHAT_CARD_ID"; //通扫微信会员卡号


                //全部放在事务中
                DbTransaction tran = dbConn.BeginTransaction();
                try
                {
                    //更新微信unionID对应关系
                    dbCmd.Transaction = tran;
                    dbCmd.Parameters.Clear();
                    sbSql.Length = 0;
                    // This update matches on UNIONID and OPENID together, under PUBLICID 1. It
                    // changes a row only when that exact pair already exists; otherwise a new row
                    // is inserted below.
                    sbSql.Append("update WX_UNION set OPENID='").Append(SqlStr(sOpenId)).Append("'");
                    sbSql.Append(" , UNIONID='").Append(SqlStr(condition.unionid)).Append("'");
                    sbSql.Append(" where UNIONID='").Append(SqlStr(condition.unionid)).Append("'");
                    sbSql.Append(" and OPENID='").Append(SqlStr(sOpenId)).Append("'");

                    sbSql.Append(" and PUBLICID=").Append(1);
                    dbCmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + "SQL=" + dbCmd.CommandText + "\r\n");

                    // A unionid that already has a row with a different openid gains a second row
                    // here instead of having its openid replaced.
                    if (dbCmd.ExecuteNonQuery() == 0)//如果更新为0行数据，说明不存在，插入一行新数据
                    {
                        sbSql.Length = 0;
                        sbSql.Append("insert into WX_UNION(UNIONID,OPENID,PUBLICID)");
                        sbSql.Append(" values ('").Append(SqlStr(condition.unionid)).Append("',");
                        sbSql.Append(" '").Append(SqlStr(sOpenId)).Append("',").Append(1).Append(")");
                        dbCmd.CommandText = sbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + "SQL=" + dbCmd.CommandText + "\r\n");
                        dbCmd.ExecuteNonQuery();
                    }

                    dbCmd.Parameters.Clear();
                    sbSql.Length = 0;
                    // Stores the card code and card id on the member's WX_HYKHYXX row, found by
                    // unionid. This step has no insert fallback, so it changes nothing when no row
                    // has this unionid.
                    sbSql.Append(" update  WX_HYKHYXX set BINDCODE='").Append(SqlStr(condition.usercardcode)).Append("'");
                    sbSql.Append(" ,CARDID='").Append(strWeCharkon).Append("'");
                    sbSql.Append(" where unionid='").Append(SqlStr(condition.unionid)).Append("'");
                    dbCmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + "SQL=" + dbCmd.CommandText + "\r\n");
                    dbCmd.ExecuteNonQuery();

                    dbCmd.Parameters.Clear();
                    sbSql.Length = 0;
                    // Writes the card code and current openid into WX_BINDKBHYK for this unionid;
                    // every row with the unionid is updated.
                    sbSql.Append(" update  WX_BINDKBHYK set WXCODE='").Append(SqlStr(condition.usercardcode)).Append("'");
                    sbSql.Append(" ,OPENID='").Append(SqlStr(sOpenId)).Append("'");
                    sbSql.Append(" where unionid='").Append(SqlStr(condition.unionid)).Append("'");
                    dbCmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + "SQL=" + dbCmd.CommandText + "\r\n");
                    // When no binding row exists, one is inserted with unionid, openid and card
                    // code.
                    if (dbCmd.ExecuteNonQuery() == 0)           //如果不存在，就需插入一行数据
                    {
                        dbCmd.Parameters.Clear();
                        sbSql.Length = 0;
                        sbSql.Append("insert into WX_BINDKBHYK(UNIONID,OPENID,WXCODE)");
                        sbSql.Append(" values ('").Append(SqlStr(condition.unionid)).Append("',");
                        sbSql.Append(" '").Append(SqlStr(sOpenId)).Append("','").Append(SqlStr(condition.usercardcode)).Append("')");
                        dbCmd.CommandText = sbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n" + "SQL=" + dbCmd.CommandText + "\r\n");
                        dbCmd.ExecuteNonQuery();
                    }

                    // sErrorMsg is empty at this point, so the transaction commits.
                    if (sErrorMsg.Length > 0)
                        tran.Rollback();
                    else
                    {
                        // Unlike the two methods above, success here sets neither apiStatus nor a
                        // message; data is filled only by the lookup below.
                        tran.Commit();
                    }

                    // The lookup runs after the commit, on the same open connection, so it can see
                    // the rows just written if it reads from this database.
                    if (iPublicId == 1)
                    { //通扫微信
                        bool bl = false;
                        ICrmBLL iCrmBll = new ICrmBLL();
                        // The lookup's out argument replaces sErrorMsg. Whatever text it leaves
                        // there becomes a failure reply at the end of the method, even though the
                        // saves have already been committed.
                        bl = iCrmBll.GetVipCardInfoByUnionid(condition.unionid, out vipcardInfo, out sErrorMsg);
                        if (bl == true)
                        {
                            // A null result or a vipId of 0 or less leaves data unset, so the
                            // caller gets no vipCode.
                            if (vipcardInfo != null && vipcardInfo.vipId > 0)
                            {
                                myVipCode.vipCode = vipcardInfo.vipCode;
                                // Only the card number is returned, wrapped in a wechatcode
                                // object.
                                AppInterfaceData.data = myVipCode;
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Rolls back the three-table save when any step before the commit fails, then
                    // returns through the outer finally.
                    tran.Rollback();
                    sErrorMsg = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sErrorMsg;
                        sErrorLog = sErrorMsg + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = sErrorMsg;
                        sErrorLog = sErrorMsg + " " + ex.Message + " " + dbCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitCancelSubcribe:openid=" + condition.openid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sErrorLog + "\r\n");
                    return;
                }
            }
            catch (Exception ex)
            {
                // Catches failures before the transaction exists, such as the server-time read or
                // BeginTransaction.
                sErrorMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrorMsg;
                    sErrorLog = sErrorMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErrorMsg;
                    sErrorLog = sErrorMsg + " " + ex.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitCancelSubcribe:openid=" + condition.openid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sErrorLog + "\r\n");
                return;
            }
            finally
            {
                // Closes the connection on every exit from the main try, including the catch
                // returns.
                dbConn.Close();
            }

            // This is where a message left by the card lookup turns the reply into apiStatus 1.
            if (sErrorMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sErrorMsg;
            }
        }



    }
}
