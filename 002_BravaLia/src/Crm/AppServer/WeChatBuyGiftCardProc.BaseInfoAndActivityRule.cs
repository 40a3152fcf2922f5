/*
 * Resolves and caches a phone number for a WeChat union id, loads one active gift-card
 * purchase-activity rule, and fetches one gift-card purchase record for a public account. Each
 * public method opens its own connection from "CRMDB", runs its queries through one reused
 * DbCommand, logs each statement's text before running it, reports failure by setting apiStatus to
 * fail with an info message, and closes the connection in a finally block. The private lookup
 * instead works on the caller's open command and writes the phone it finds back to WX_CARDPHONEXX
 * inside local transactions. Values are bound by name, so each placeholder written by
 * DbUtils.SpellSqlParameter must be matched by a parameter added with the same name.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Web;
using System.Collections.Generic;
using BravaLia.Pub;
using EVVONEX.Pub;

namespace BravaLia.Crm.AppServer
{
    public partial class WeChatBuyGiftCardProc
    {

        /// <summary>
        /// Creates a string-typed parameter and attaches it to cmd. A null value becomes
        /// DBNull.Value, because ADO.NET sends SQL NULL only for DBNull, so callers may pass a null
        /// union id or phone.
        /// </summary>
        private static void AddStringParameter(DbCommand cmd, string name, string value)
        {
            DbParameter param = cmd.CreateParameter();
            param.ParameterName = name;
            param.DbType = DbType.String;
            param.Value = (object)value ?? DBNull.Value;
            cmd.Parameters.Add(param);
        }

        /// <summary>
        /// Finds a phone for AppHtml5InterfaceData.unionid in up to three stages, and each stage
        /// runs only while phone is still empty. The first reads the cached WX_CARDPHONEXX row. The
        /// second reads the member's HYK_GRXX phone through WX_HYKHYXX. The third looks for a phone
        /// that has CARD_ZZJL records. The second and third stages write what they find back to
        /// WX_CARDPHONEXX, so a later call for the same union id stops at the first stage.
        /// </summary>
        private static void FindWeChatGiftCardBaseInformation(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData, DbCommand cmd)
        {
            AppInterfaceData = new CrmAppInterface();
            StringBuilder sbSql;
            DbDataReader dr = null;
            string unionid = AppHtml5InterfaceData.unionid;
            string phone = String.Empty;

            // The same command object is reused for every statement, so its parameters are cleared
            // first; otherwise leftovers from the previous query would be sent with the new text.
            cmd.Parameters.Clear();
            sbSql = new StringBuilder();
            sbSql.Length = 0;
            sbSql.Append("select SJHM from WX_CARDPHONEXX where UNIONID=");
            DbUtils.SpellSqlParameter(cmd.Connection, sbSql, "", "UNIONID", "");
            cmd.CommandText = sbSql.ToString();
            AddStringParameter(cmd, "UNIONID", unionid);
            // Only the statement text with its placeholders is logged, not the bound values, and
            // the time is the application's local clock.
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            // Only the first row is read, so if several WX_CARDPHONEXX rows exist for the union
            // id, the database's row order decides which phone is used.
            dr = cmd.ExecuteReader();
            if (dr.Read()) //查找有效的记录作为基础信息
            {
                phone = DbUtils.GetString(dr, 0);
            }
            dr.Close();

            // A cached phone that reads as empty is treated the same as a missing row, and the
            // member lookup runs.
            if (phone.Length == 0)
            {
                // hyId stays 0 when the union id has no WX_HYKHYXX row, and the whole member
                // branch is then skipped.
                int hyId = 0;
                cmd.Parameters.Clear();
                sbSql = new StringBuilder();
                sbSql.Length = 0;
                sbSql.Append("select c.HYID from WX_HYKHYXX c where c.UNIONID=");
                DbUtils.SpellSqlParameter(cmd.Connection, sbSql, "", "UNIONID", "");
                cmd.CommandText = sbSql.ToString();
                AddStringParameter(cmd, "UNIONID", unionid);
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read()) //查找有效的记录作为基础信息
                {
                    hyId = DbUtils.GetInt(dr, 0);
                }
                dr.Close();

                // Example: a union id mapped to HYID 57 reads SJHM from HYK_GRXX where HYID=57,
                // runs it through DecSJHM, and stores the result in WX_CARDPHONEXX for that union
                // id.
                if (hyId > 0)
                {
                    cmd.Parameters.Clear();
                    sbSql = new StringBuilder();
                    sbSql.Length = 0;
                    sbSql.Append("select SJHM from HYK_GRXX where");
                    // HYID is an int taken from the reader, so it is concatenated into the SQL
                    // text rather than bound as a parameter.
                    sbSql.Append(" HYID=").Append(hyId);
                    cmd.Parameters.Clear();
                    cmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    if (dr.Read()) //查找有效的记录作为基础信息
                    {
                        phone = DbUtils.GetString(dr, 0);
                    }
                    dr.Close();
                    // What gets cached, and what is tested for emptiness below, is the result of
                    // CrmEnCryptUtils.DecSJHM, not the raw column value.
                    phone = CrmEnCryptUtils.DecSJHM(phone, cmd);

                    // The update and the fallback insert share one transaction. A failure between
                    // them leaves WX_CARDPHONEXX unchanged. The catch rolls back and swallows the
                    // exception, so phone keeps its value and the friend-gift stage is still
                    // skipped.
                    DbTransaction myTrans = cmd.Connection.BeginTransaction(); 
                    try
                    {
                        // Enlisting the command makes the following statements part of myTrans, so
                        // Commit and Rollback cover them.
                        cmd.Transaction = myTrans;
                        
                        cmd.Parameters.Clear();
                        sbSql = new StringBuilder();
                        sbSql.Length = 0;
                        sbSql.Append(" update WX_CARDPHONEXX set SJHM=");
                        DbUtils.SpellSqlParameter(cmd.Connection, sbSql, "", "SJHM", "");
                        sbSql.Append(" where UNIONID=");
                        DbUtils.SpellSqlParameter(cmd.Connection, sbSql, "", "UNIONID", "");
                        cmd.CommandText = sbSql.ToString();
                        AddStringParameter(cmd, "SJHM", phone);
                        AddStringParameter(cmd, "UNIONID", unionid);
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        // This is an upsert. Zero affected rows means no row exists for this union
                        // id, so one is inserted. The first resolution for a union id inserts, and
                        // later ones only update.
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            cmd.Parameters.Clear();
                            sbSql = new StringBuilder();
                            sbSql.Length = 0;
                            sbSql.Append(" insert into WX_CARDPHONEXX(UNIONID,SJHM)");
                            sbSql.Append(" values(");
                            DbUtils.SpellSqlParameter(cmd.Connection, sbSql, " ", "UNIONID", "");
                            DbUtils.SpellSqlParameter(cmd.Connection, sbSql, " ,", "SJHM", ""); ;
                            sbSql.Append(")");
                            cmd.CommandText = sbSql.ToString();
                            AddStringParameter(cmd, "UNIONID", unionid);
                            AddStringParameter(cmd, "SJHM", phone);
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }

                        myTrans.Commit();
                    }
                    catch
                    {
                        myTrans.Rollback(); //出现异常撤消数据更改
                    }
                }
            }

            // Runs when neither the cache nor the member branch produced a phone. This includes
            // the case where a HYID was found but DecSJHM returned an empty string.
            if (phone.Length == 0) //获取最近由朋友赠送超值卡的手机号
            {
                List<String> phoneList = new List<String>();
                
                cmd.Parameters.Clear();
                sbSql = new StringBuilder();
                sbSql.Length = 0;
                // Collects every SJHM of the union id's member rows exactly as read from HYK_GRXX.
                // These values are matched against CARD_ZZJL.SJHM below.
                sbSql.Append("select a.SJHM from HYK_GRXX a, WX_HYKHYXX c where c.UNIONID=");
                DbUtils.SpellSqlParameter(cmd.Connection, sbSql, "", "UNIONID", "");
                sbSql.Append(" and c.HYID=a.HYID ");
                cmd.CommandText = sbSql.ToString();
                AddStringParameter(cmd, "UNIONID", unionid);
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                // All rows are buffered in phoneList first, because the reader must be closed
                // before the same command can run the CARD_ZZJL lookups.
                while (dr.Read()) 
                {
                    string sjhm = DbUtils.GetString(dr, 0);
                    phoneList.Add(sjhm);
                }
                dr.Close();

                // Phones are tried in the order the join returned them, and the first phone that
                // has a CARD_ZZJL record is the one used.
                for(int i=0;i<phoneList.Count;i++)
                {
                    int jlbh = 0;
                    cmd.Parameters.Clear();
                    sbSql = new StringBuilder();
                    sbSql.Length = 0;
                    sbSql.Append("select JLBH from CARD_ZZJL where SJHM=");
                    DbUtils.SpellSqlParameter(cmd.Connection, sbSql, "", "SJHM", " ");
                    cmd.CommandText = sbSql.ToString();
                    AddStringParameter(cmd, "SJHM", phoneList[i]);
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    // Only the first matching CARD_ZZJL row's JLBH is taken. jlbh stays 0 when the
                    // phone has no record, and the loop moves on.
                    if (dr.Read())
                    {
                        jlbh = DbUtils.GetInt(dr,0);
                    }
                    dr.Close();

                    if(jlbh > 0)
                    {
                        // Caching the phone and stamping the CARD_ZZJL record with UNIONID_TO
                        // either commit together or are both rolled back.
                        DbTransaction myTrans = cmd.Connection.BeginTransaction(); 
                        try
                        {
                            cmd.Transaction = myTrans;

                            cmd.Parameters.Clear();
                            sbSql = new StringBuilder();
                            sbSql.Length = 0;
                            sbSql.Append(" update WX_CARDPHONEXX set SJHM=");
                            DbUtils.SpellSqlParameter(cmd.Connection, sbSql, "", "SJHM", "");
                            sbSql.Append(" where UNIONID=");
                            DbUtils.SpellSqlParameter(cmd.Connection, sbSql, "", "UNIONID", "");
                            cmd.CommandText = sbSql.ToString();
                            AddStringParameter(cmd, "SJHM", phoneList[i]);
                            AddStringParameter(cmd, "UNIONID", unionid);
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            if (cmd.ExecuteNonQuery() == 0)
                            {
                                cmd.Parameters.Clear();
                                sbSql = new StringBuilder();
                                sbSql.Length = 0;
                                sbSql.Append(" insert into WX_CARDPHONEXX(UNIONID,SJHM)");
                                sbSql.Append(" values(");
                                DbUtils.SpellSqlParameter(cmd.Connection, sbSql, " ", "UNIONID", "");
                                DbUtils.SpellSqlParameter(cmd.Connection, sbSql, " ,", "SJHM", ""); ;
                                sbSql.Append(")");
                                cmd.CommandText = sbSql.ToString();
                                AddStringParameter(cmd, "UNIONID", unionid);
                                AddStringParameter(cmd, "SJHM", phoneList[i]);
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                cmd.ExecuteNonQuery();
                            }
                            // sbSql is reused here rather than recreated, so setting Length to 0
                            // is what discards the previous update or insert text.
                            cmd.Parameters.Clear();
                            sbSql.Length = 0;
                            sbSql.Append(" update CARD_ZZJL");
                            sbSql.Append(" set UNIONID_TO=");
                            DbUtils.SpellSqlParameter(cmd.Connection, sbSql, "", "UNIONID", "");
                            // JLBH is the int read above and is concatenated into the text; only
                            // the union id is bound.
                            sbSql.Append(" where JLBH=").Append(jlbh);
                            cmd.CommandText = sbSql.ToString();
                            AddStringParameter(cmd, "UNIONID", unionid);
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();

                            myTrans.Commit();
                        }
                        catch
                        {
                            myTrans.Rollback(); //出现异常撤消数据更改
                        }

                        // The loop ends after the first phone with a record, whether its
                        // transaction committed or rolled back, so at most one CARD_ZZJL row is
                        // stamped per call.
                        break;
                    }                    
                }                
            }
        }

        /// <summary>
        /// Loads the rule selected by conditon.billId for the request's public account, checks it
        /// against the union id's limits with checkLimit, and returns it in AppInterfaceData.data.
        /// Open failures and query failures both set a fixed fail message and log the details. Only
        /// a run that gets past the rule lookup reaches the data assignment at the end.
        /// </summary>
        public static void WeChatGetActivityGiftCardRule(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData, WeChatBillDetailCondition conditon)
        {
            string msg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string errDescription = string.Empty;

            WeChatActivityGitCardRule info = new WeChatActivityGitCardRule();

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sbSql = new StringBuilder();

            // Opening has its own try so a failure is reported before any query runs; this branch
            // closes conn itself because the main finally is never reached.
            try
            {
                conn.Open();
            }
            catch (Exception error)
            {
                msg = "微信服务处理出错";
                // For MyDbException only the exception message is logged; for any other exception
                // the command text is appended as well.
                if (error is MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)ApiResult.fail;
                    AppInterfaceData.info = msg;
                    errDescription = msg + " " + error.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)ApiResult.fail;
                    AppInterfaceData.info = msg;
                    errDescription = msg + " " + error.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetActivityGiftCardRule:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + errDescription + "\r\n");
                conn.Close();
                return;
            }
                               
            try
            {
                int publicid = AppHtml5InterfaceData.publicid;
                string unionid = AppHtml5InterfaceData.unionid;
                string openid = AppHtml5InterfaceData.openid;
                // The call below takes AppInterfaceData as an out parameter, so everything set
                // afterwards goes onto the object that call assigns.
                FansInfo fansInfo = null;
                //判断是否已有Fans信息，没有则新建
                PromProc.IsNotVipMakeFans(out AppInterfaceData, out fansInfo, AppHtml5InterfaceData, cmd);

                // The rule's date window is checked against the database server's clock rather
                // than the application server's.
                DateTime dtNow = DbUtils.GetDbServerTime(cmd);

                sbSql.Length = 0;
                // Joins the rule with CARD_KMDEF on KMID to get the card image. A rule qualifies
                // only if STATUS=2 and dtNow falls between KSRQ and JSRQ, both bounds inclusive.
                sbSql.Append(" select a.JLBH,c.IMG,c.KMID,a.GZMC,a.MZJE,a.YHFS,a.SFJE,a.LBID,a.HDNR,a.LIMIT,a.LIMITCONTENT,a.LIMIT_HY,a.LIMITCONTENT_HY,a.HYKTYPE from CARD_HDGMGZDYD a,CARD_KMDEF c");
                sbSql.Append(" where a.STATUS=2  and a.KMID=c.KMID ");
                sbSql.Append(" and a.PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                sbSql.Append(" and a.KSRQ<= ");
                DbUtils.SpellSqlParameter(conn, sbSql, "", "RQ", "");
                sbSql.Append(" and a.JSRQ>= ");
                DbUtils.SpellSqlParameter(conn, sbSql, "", "RQ", "");
                // publicid and billId are numbers concatenated into the text; only the date is
                // bound.
                sbSql.Append(" and a.JLBH= ").Append(conditon.billId);
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                // The RQ placeholder appears twice and both occurrences read this one parameter by
                // name. It is added after the text has been logged, so the log shows only the
                // placeholders.
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", dtNow);

                dr = cmd.ExecuteReader();
                // Reader ordinals 0 to 13 follow the select list, so adding or reordering a column
                // means shifting these indexes.
                if (dr.Read())
                {
                    info.billId = DbUtils.GetInt(dr, 0);
                    // IMG is passed through CrmPubUtils.ImageMakeBuildWildeUrl, and the result is
                    // what the client receives as cardImgUrl.
                    info.cardImgUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 1,CrmAppServerPlatform.Config.DbCharSetIsNotChinese,200)); 
                    info.cardImgId = DbUtils.GetInt(dr, 2);
                    info.ruleTitle = DbUtils.GetString(dr, 3,CrmAppServerPlatform.Config.DbCharSetIsNotChinese,200);
                    info.money = DbUtils.GetDouble(dr, 4);
                    info.preferential = DbUtils.GetInt(dr, 5);
                    info.payAmount = DbUtils.GetDouble(dr, 6);
                    info.giftId = DbUtils.GetInt(dr, 7);
                    info.content = DbUtils.GetString(dr, 8,CrmAppServerPlatform.Config.DbCharSetIsNotChinese,3000);
                    info.limit = DbUtils.GetInt(dr, 9);
                    info.limitNote = DbUtils.GetString(dr, 10,CrmAppServerPlatform.Config.DbCharSetIsNotChinese,200);
                    info.onetLimit = DbUtils.GetInt(dr, 11);
                    info.oneLimitNote = DbUtils.GetString(dr, 12,CrmAppServerPlatform.Config.DbCharSetIsNotChinese,200);
                    info.cardType = DbUtils.GetInt(dr, 13);
                }
                dr.Close();
                // Clearing RQ leaves the command without parameters before checkLimit reuses it.
                cmd.Parameters.Clear();

                // With no matching row, info keeps its constructed values. A billId of zero or
                // less returns a fail status without attaching data, and the finally block still
                // closes the connection.
                if (info.billId <= 0)
                {
                    msg = "活动暂未开始，敬请期待！";
                    AppInterfaceData.apiStatus = (int)ApiResult.fail;
                    AppInterfaceData.info = msg;
                    return;
                }

                // checkLimit receives the same open command and the loaded rule. Any text it puts
                // into msg turns the response into a failure once the connection is closed.
                checkLimit(out msg, cmd, unionid, info);
            }
            catch (Exception error)
            {
                msg = "微信服务处理出错";
                if (error is MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)ApiResult.fail;
                    AppInterfaceData.info = msg;
                    errDescription = msg + " " + error.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)ApiResult.fail;
                    AppInterfaceData.info = msg;
                    errDescription = msg + " " + error.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetActivityGiftCardRule:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + errDescription + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }

            // A limit message marks the response as failed, but info is still attached as data
            // below, so the client gets the rule together with the reason.
            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)ApiResult.fail;
                AppInterfaceData.info = msg;
            }

            AppInterfaceData.data = info;
        }

        /// <summary>
        /// Fetches one gift-card purchase record for the public account whose DJSJ is more than ten
        /// minutes old and returns it in AppInterfaceData.data. When no record matches, apiStatus
        /// is fail with a fixed info text, and an empty info object is still attached.
        /// </summary>
        public static void WeChatGetBuyGiftCardRecords(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string msg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string errDescription = string.Empty;

            BuyCouponItems info = new BuyCouponItems();

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sbSql = new StringBuilder();

            try
            {
                conn.Open();
            }
            catch (Exception error)
            {
                msg = "微信服务处理出错";
                if (error is MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)ApiResult.fail;
                    AppInterfaceData.info = msg;
                    errDescription = msg + " " + error.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)ApiResult.fail;
                    AppInterfaceData.info = msg;
                    errDescription = msg + " " + error.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetBuyGiftCardRecords:" + "time=" + DateTime.Now.ToLongTimeString() + "\r\n" + errDescription + "\r\n");
                conn.Close();
                return;
            }

            try
            {
                DateTime dtNow = DbUtils.GetDbServerTime(cmd);
                TimeSpan curTimeSpan = new TimeSpan(dtNow.Ticks);

                sbSql.Length = 0;
                // DJSJ plus ten minutes must be earlier than the database's current time. For
                // example, a record with DJSJ 10:00 qualifies only once the database clock passes
                // 10:10.
                sbSql.Append(" select CODE,OPENID,SFZJE,DJSJ from CARD_GMJL_CL where DJSJ+INTERVAL '10' MINUTE < ");

                // The dialect check selects now() and LIMIT 1 for MySQL, and sysdate and rownum <=
                // 1 for any other system name.
                if (DbUtils.GetDbSystemName(conn) == "MYSQL")
                {
                    sbSql.Append(" now() ");
                }
                else
                {
                    sbSql.Append(" sysdate ");
                }
                sbSql.Append(" and PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                if (DbUtils.GetDbSystemName(conn) == "MYSQL")
                {
                    sbSql.Append(" LIMIT 1 ");
                }
                else
                {
                    // Neither branch orders the rows, so when several records qualify, the
                    // database decides which one is returned.
                    sbSql.Append(" and rownum <=1 ");
                }
                
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    info.code = DbUtils.GetString(dr, 0);
                    info.openId = DbUtils.GetString(dr, 1);
                    // SFZJE is read with GetInt, so giftCardMoney holds the amount as an integer.
                    info.giftCardMoney = DbUtils.GetInt(dr, 2);
                    info.bookTime = DbUtils.GetDateTime(dr, 3);
                }
                else
                {
                    // Finding no row is not an exception: msg stays empty, the status is fail, and
                    // the empty info object is still returned as data.
                    AppInterfaceData.apiStatus = (int)ApiResult.fail;
                    AppInterfaceData.info = "无记录";
                }
                dr.Close();

                cmd.Parameters.Clear();
                
            }
            catch (Exception error)
            {
                msg = "微信服务处理出错";
                if (error is MyDbException)
                {
                    AppInterfaceData.apiStatus = (int)ApiResult.fail;
                    AppInterfaceData.info = msg;
                    errDescription = msg + " " + error.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = (int)ApiResult.fail;
                    AppInterfaceData.info = msg;
                    errDescription = msg + " " + error.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetBuyGiftCardRecords:" + "time=" + DateTime.Now.ToLongTimeString() + "\r\n" + errDescription + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }

            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = (int)ApiResult.fail;
                AppInterfaceData.info = msg;
            }

            AppInterfaceData.data = info;
        }
    }
}
