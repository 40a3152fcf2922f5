/*
 * Serves the WeChat H5 side of the CRM app server. It reads merchants, the stores linked to one
 * merchant, and the stored-value rules that grant coupons or barcode coupons, then checks each
 * rule against its purchase limits. Each public method builds a new CrmAppInterface, opens its own
 * CRMDB connection and runs its queries on one reused DbCommand, resetting the text and parameters
 * before each query. The connection is closed in a finally block. Failures set apiStatus to 1 with
 * a fixed message and write an error log instead of throwing. The private limit helpers take the
 * caller's open command, read or update the XDSL and PAYSL counters per rule and coupon, and
 * report through a bool and an out message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using EVVONEX.Pub;
using BravaLia.Pub;
using BravaLia.Crm.AppServer;
using NoteLib;
using ParkLib;

namespace CRMAppServerProc.src.Crm.Server { 
    /// <summary>
    /// Holds only static methods and no fields, so calls share no state. Each public call owns its
    /// connection and command from start to finish.
    /// </summary>
    public class WeChatBrireZaProc
    {
        /// <summary>
        /// 微信获取所有品牌及门店
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetMerchantList(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // A non-empty msg after the query block is the signal the tail of the method uses to
            // flag the response as failed.
            string msg = string.Empty;
            string whereSql = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            //连接数据库	

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");

            // One command serves every statement on this connection, so each query below clears
            // Parameters and rewrites CommandText before it runs.
            DbCommand cmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sql = new StringBuilder();
            MerchantList info = new MerchantList();

            // Open sits in its own try so a connection failure can return at once, before data is
            // assigned.
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                msg = "微信服务处理出错";
                // Both branches set the same status and message. They differ only in what goes
                // into the log line, where non-database exceptions also get the command text.
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    whereSql = msg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    whereSql = msg + " " + ex.Message + " " + cmd.CommandText;
                }
                // The log tag is WeChatGetStoreTree here too, so failures of this method appear
                // under that name in the error log.
                CrmPubUtils.WriteErrorLog("WeChatGetStoreTree:unionid=" + AppHtml5InterfaceData.unionid
                    + ",time=" + DateTime.Now.ToString() + "\r\n" + whereSql + "\r\n");
                return;
            }
            try
            {
                //获取店铺列表
                info.MerchantInfo = new List<MerchantInfo>();
                cmd.Parameters.Clear();
                sql.Length = 0;
                // Reads every merchant with no filter and no ORDER BY, so the list order is
                // whatever the database returns.
                sql.Append(" select SHDM,SHMC from SHDY");
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    MerchantInfo dataTree = new MerchantInfo();
                    // Values are taken by column position, so column 0 (SHDM) becomes the id and
                    // column 1 (SHMC) the name. Changing the select list means changing these
                    // indexes too.
                    dataTree.MerchantID = DbUtils.GetString(reader, 0);
                    dataTree.MerchantName = DbUtils.GetString(reader, 1);

                    info.MerchantInfo.Add(dataTree);
                }

                // If ExecuteReader or Read throws, this line is skipped and the reader stays open
                // until conn.Close in the finally block runs.
                reader.Close();
            }
            catch (Exception ex)
            {
                // A query failure does not return. Rows added before the exception stay in info
                // and are still handed back as data below, together with apiStatus 1.
                msg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    whereSql = msg + " " + ex.ToString();
                }
                else
                {
                    whereSql = msg + " " + ex.ToString() + " \r\n" + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetStoreTree:unionid=" + AppHtml5InterfaceData.unionid
                          + ",time=" + DateTime.Now.ToString() + "\r\n" + whereSql + "\r\n");
            }
            finally
            {
                conn.Close();
            }

            // msg is set only by the catch above. For example, an exception on the third row
            // leaves two merchants in info and marks the response as failed.
            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
            }
            // Once Open has succeeded, data is always assigned, even when no rows matched and the
            // list is empty.
            AppInterfaceData.data = info;
        }
        /// <summary>
        /// 微信获取所有品牌及门店
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetStoreList(out CrmAppInterface AppInterfaceData,
            MerchantInfo condition,AppHtml5Interface AppHtml5InterfaceData)
        {
            string msg = string.Empty;
            string whereSql = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            //连接数据库	

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");

            DbCommand cmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sql = new StringBuilder();
            // The StoreInfo wrapper carries the list under storelist. It is returned even when the
            // merchant has no stores.
            StoreInfo info = new StoreInfo();

            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                msg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    whereSql = msg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = msg;
                    whereSql = msg + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetStoreTree:unionid=" + AppHtml5InterfaceData.unionid
                    + ",time=" + DateTime.Now.ToString() + "\r\n" + whereSql + "\r\n");
                return;
            }
            try
            {
                //获取店铺列表
               
                info.storelist = new List<StoreList>();
                cmd.Parameters.Clear();
                sql.Length = 0;
                // SpellSqlParameter appends the GXSHDM placeholder in the form the connection's
                // provider expects. AddStringParameter then binds the value under the same name,
                // so the two names must stay equal.
                sql.Append(" select MDID,MDMC,MDDM from WX_MDDY where GXSHDM=");
                DbUtils.SpellSqlParameter(conn, sql, "", "GXSHDM", "");
                cmd.CommandText = sql.ToString();
                // condition must not be null. A null MerchantID is bound as an empty string by
                // AddStringParameter instead of a database null.
                AddStringParameter(cmd, "GXSHDM", condition.MerchantID);
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    StoreList dataTree = new StoreList();
                    // Column order MDID, MDMC, MDDM maps to storeId (integer), storeName and
                    // storeCode.
                    dataTree.storeId = DbUtils.GetInt(reader, 0);
                    dataTree.storeName = DbUtils.GetString(reader, 1);
                    dataTree.storeCode = DbUtils.GetString(reader, 2);

                    info.storelist.Add(dataTree);
                }

                reader.Close();
                // Clears the GXSHDM parameter so the command holds no leftover parameter. It runs
                // only when the read completes without throwing.
                cmd.Parameters.Clear();
            }
            catch (Exception ex)
            {
                // As in the merchant query, a failure here keeps any stores read so far in info,
                // sets msg, and relies on the finally block to close the connection.
                msg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    whereSql = msg + " " + ex.ToString();
                }
                else
                {
                    whereSql = msg + " " + ex.ToString() + " \r\n" + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetStoreTree:unionid=" + AppHtml5InterfaceData.unionid
                          + ",time=" + DateTime.Now.ToString() + "\r\n" + whereSql + "\r\n");
            }
            finally
            {
               
                conn.Close();
            }

            // Failure is reported after the finally block, so the caller gets both the error
            // status and any partial store list.
            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
            }
            AppInterfaceData.data = info;
        }

        /// <summary>
        /// 储值增值列表
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetBuyCouponRuleListALL(out CrmAppInterface AppInterfaceData, WeChatGetBuyRuleCondition condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string msg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            //连接数据库	
            string whereSql = string.Empty;
            // Holds both coupon rules (lx 1) and barcode coupon rules (lx 2) in one list. The
            // checks and the final sort run over that combined list.
            List<BravaLia.Crm.AppRule.WeChatPayBuyCouponRule> list = new List<BravaLia.Crm.AppRule.WeChatPayBuyCouponRule>();
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");

            DbCommand cmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                // The connection failure is logged through Log_Error, unlike the other two public
                // methods. The method returns with apiStatus 1 and no data.
                Log_Error.Error("预存增值查询异常", "WeChatGetBuyCouponRuleListALL", ex.ToString(), cmd.CommandText);

                msg = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
                return;
            }
            try
            {
                int cardType = 0;
                int vipId = 0;
                string cardCode = string.Empty;


                //查询会员增值金额，微信网页提取送预存金额，开始
                WeChatMemberCardInfo memberCardInfo = null;

                // FindVipBaseInformation assigns AppInterfaceData through its out parameter, so
                // the object built at the top is replaced. The caller receives the fields from
                // this call. A positive apiStatus returns here, and the finally block still closes
                // the connection.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberCardInfo, AppHtml5InterfaceData, cmd);

                if (AppInterfaceData.apiStatus > 0)
                    return;

                vipId = memberCardInfo.vipId;
                cardCode = memberCardInfo.cardCode;
                // vipType becomes the HYKTYPE filter in both rule queries. It also becomes the
                // cardType copied into each rule, which the card-type limit check reads.
                cardType = memberCardInfo.vipType;

                //查询会员增值金额，微信网页提取送预存金额，结束

                int publicId = AppHtml5InterfaceData.publicid;

                string unionid = AppHtml5InterfaceData.unionid;
                int storeId = condition.storeId;
                string openid = AppHtml5InterfaceData.openid;
                // A missing or non-positive storeId is replaced by the member's default store. If
                // that lookup also yields 0 or less, the queries below drop the store join and
                // return matching rules from all stores.
                if (!(storeId > 0))
                {
                    storeId = CrmPubUtils.GetDefaultStore(cmd, publicId, unionid,conn);
                }
                bool canRecieve = false;
                string msg2 = string.Empty;
                // Database server time drives the validity window, the daily limit key and the
                // countdown, so these do not depend on the app server's own clock.
                DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                bool findOne = false;
                bool findOne2 = false;

                cmd.Parameters.Clear();
                sql.Length = 0;
                // The reader loop takes these columns by position (0 to 19). Any column added or
                // moved here needs the matching DbUtils index below changed.
                sql.Append(" select A.JLBH,A.PAYMONEY,A.YHQID,A.YHQJE,A.JSRQ,C.YHQMC,A.LIMIT1,A.LIMITCONTENT,A.JSMC,A.IMG,A.LIMIT_HY,A.LIMITCONTENT_HY,A.HDJS,A.GZSM,A.SHOWNAME");
                sql.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY,A.ENDTIME");

                // With a store, the extra WX_BUGCOUPONDYD_MD join keeps only rules linked to that
                // MDID. storeId and cardType are appended as integer literals, not parameters.
                if (storeId > 0)
                {
                    sql.Append(" from WX_BUGCOUPONDYD M,WX_BUGCOUPONDYD_MD E,WX_BUGCOUPONDYDITEM A,WX_BUGCOUPONDYDITEM_HYKTYPE B,YHQDEF C where B.YHQID=C.YHQID and A.YHQID=B.YHQID AND A.JLBH=B.JLBH AND M.JLBH=A.JLBH  ");
                    sql.Append("  AND M.JLBH=E.JLBH  AND E.MDID=").Append(storeId);
                }
                else
                {
                    sql.Append(" from WX_BUGCOUPONDYD M, WX_BUGCOUPONDYDITEM A,WX_BUGCOUPONDYDITEM_HYKTYPE B,YHQDEF C where B.YHQID=C.YHQID and A.YHQID=B.YHQID AND A.JLBH=B.JLBH AND M.JLBH=A.JLBH  ");
                }
                sql.Append(" and B.HYKTYPE=").Append(cardType);
                // Both placeholders use the name RQ. One RQ parameter is added after CommandText
                // is set, so the rule must satisfy KSSJ <= server time <= JSSJ and have STATUS 2.
                sql.Append(" and M.KSSJ<= ");
                DbUtils.SpellSqlParameter(conn, sql, "", "RQ", "");
                sql.Append(" and M.JSSJ>= ");
                DbUtils.SpellSqlParameter(conn, sql, "", "RQ", "");
                sql.Append(" and M.STATUS=2");
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                // The parameter is added after the SQL log line, so the log shows the placeholder
                // text and not the time bound to it.
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime);
                reader = cmd.ExecuteReader();
                BravaLia.Crm.AppRule.WeChatPayBuyCouponRule dataTree;
                while (reader.Read()) {
                    findOne = true;
                    dataTree = new BravaLia.Crm.AppRule.WeChatPayBuyCouponRule();
                    dataTree.cardType = cardType;
                    // lx 1 marks a coupon rule. The second pass uses this tag to pick which limit
                    // tables to check.
                    dataTree.lx = 1;
                    dataTree.billId = DbUtils.GetInt(reader, 0);
                    dataTree.payMoney = DbUtils.GetInt(reader, 1);
                    dataTree.couponId = DbUtils.GetInt(reader, 2);
                    dataTree.couponMoney = DbUtils.GetDouble(reader, 3);
                    dataTree.validDate = DbUtils.GetDateTime(reader, 4);
                    // The extra arguments pass the configured character-set flag and a maximum
                    // length to GetString for each text column. The lengths vary from 100 to 10000
                    // by field.
                    dataTree.couponName = DbUtils.GetString(reader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                    dataTree.limitNumber = DbUtils.GetInt(reader, 6);
                    dataTree.limitContent = DbUtils.GetString(reader, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    dataTree.couponBrief = DbUtils.GetString(reader, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    dataTree.couponImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(reader, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                    dataTree.limitNumberVip = DbUtils.GetInt(reader, 10);
                    dataTree.limitContentVip = DbUtils.GetString(reader, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    dataTree.brief = DbUtils.GetString(reader, 12, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    dataTree.ruleDetail = DbUtils.GetString(reader, 13, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    dataTree.showName = DbUtils.GetString(reader, 14, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                    dataTree.limitNumber_VipType = DbUtils.GetInt(reader, 15);
                    dataTree.limitContent_VipType = DbUtils.GetString(reader, 16, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    dataTree.limitNumber_Day = DbUtils.GetInt(reader, 17);
                    dataTree.limitContent_Day = DbUtils.GetString(reader, 18, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    dataTree.endDate = DbUtils.GetDateTime(reader, 19);
                    // endTime is the end date minus the server time, both converted by
                    // ConvertDateTimeInt. For example, converted values 1000 and 400 give 600. It
                    // stays positive while the rule has not yet ended.
                    dataTree.endTime = CrmPubUtils.ConvertDateTimeInt(dataTree.endDate) - CrmPubUtils.ConvertDateTimeInt(serverTime);
                    list.Add(dataTree);
                }
                reader.Close();
                cmd.Parameters.Clear();
                int count = 0;
                // The limit checks reuse cmd, so they run in a separate pass after the reader is
                // closed, not inside the read loop.
                while (count < list.Count)
                {
                    if (!(list[count].lx == 1))
                    {
                        count++;
                        continue;
                    }
                    //储值限制检查
                    canRecieve = checkBuyCouponLimit(out msg2, cmd, 1, serverTime, list[count], openid, false);
                    if (canRecieve)
                    {
                        // canRecieve is stored as 1 or 0. The out message msg2 from the check is
                        // not kept on the rule.
                        list[count].canRecieve = 1;
                    }
                    else
                    {
                        list[count].canRecieve = 0;
                    }
                    count++;
                }

                //获取增值条码券
                msg2 = string.Empty;
                canRecieve = false;
                cmd.Parameters.Clear();
                sql.Length = 0;
                // The barcode coupon query mirrors the one above on the BMQ tables. It adds a 21st
                // column, BEGINDATE at index 20, and reads KQSJ at index 19 as endDate.
                sql.Append(" select A.JLBH,A.PAYMONEY,A.BMQID,A.MZJE,A.ENDDATE,C.BMQMC,A.LIMIT,A.LIMITCONTENT,A.JSMC,A.IMG,A.LIMIT_HY,A.LIMITCONTENT_HY,A.HDJS,A.GZSM,A.SHOWNAME");
                sql.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY,A.KQSJ,A.BEGINDATE ");

                if (storeId > 0)
                {
                    sql.Append(" from BMQYCZZDYD M,BMQYCZZDYD_MD E,BMQYCZZDYD_BMQ A,BMQYCZZDYD_KLX B,BMQDEF C where B.BMQID=C.BMQID AND A.BMQID=B.BMQID and A.JLBH=B.JLBH and A.JLBH=M.JLBH ");
                    sql.Append("  AND M.JLBH=E.JLBH  AND E.MDID=").Append(storeId);
                }
                else
                {
                    sql.Append(" from BMQYCZZDYD M,BMQYCZZDYD_BMQ A,BMQYCZZDYD_KLX B,BMQDEF C where B.BMQID=C.BMQID AND A.BMQID=B.BMQID and A.JLBH=B.JLBH and A.JLBH=M.JLBH ");
                }
                sql.Append(" and B.HYKTYPE=").Append(cardType);
                sql.Append(" and M.KSSJ<= ");
                DbUtils.SpellSqlParameter(conn, sql, "", "RQ", "");
                sql.Append(" and M.JSSJ>= ");
                DbUtils.SpellSqlParameter(conn, sql, "", "RQ", "");
                sql.Append(" and M.STATUS=2");
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                // This query binds serverTime.Date, which is midnight of the server day. A rule
                // whose JSSJ falls later today still matches even after that hour has passed. A
                // rule whose KSSJ is later today does not match yet.
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                reader = cmd.ExecuteReader();
                BravaLia.Crm.AppRule.WeChatPayBuyCouponRule dataTree2;
                while (reader.Read())
                {
                    findOne2 = true;
                    dataTree2 = new BravaLia.Crm.AppRule.WeChatPayBuyCouponRule();
                    dataTree2.cardType = cardType;
                    // lx 2 routes this rule to the barcode coupon limit tables in the next pass.
                    dataTree2.lx = 2;
                    dataTree2.billId = DbUtils.GetInt(reader, 0);
                    dataTree2.payMoney = DbUtils.GetInt(reader, 1);
                    dataTree2.couponId = DbUtils.GetInt(reader, 2);
                    dataTree2.couponMoney = DbUtils.GetDouble(reader, 3);
                    dataTree2.validDate = DbUtils.GetDateTime(reader, 4);
                    dataTree2.couponName = DbUtils.GetString(reader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                    dataTree2.limitNumber = DbUtils.GetInt(reader, 6);
                    dataTree2.limitContent = DbUtils.GetString(reader, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    dataTree2.couponBrief = DbUtils.GetString(reader, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    dataTree2.couponImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(reader, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                    dataTree2.limitNumberVip = DbUtils.GetInt(reader, 10);
                    dataTree2.limitContentVip = DbUtils.GetString(reader, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    dataTree2.brief = DbUtils.GetString(reader, 12, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    dataTree2.ruleDetail = DbUtils.GetString(reader, 13, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    dataTree2.showName = DbUtils.GetString(reader, 14, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                    dataTree2.limitNumber_VipType = DbUtils.GetInt(reader, 15);
                    dataTree2.limitContent_VipType = DbUtils.GetString(reader, 16, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    dataTree2.limitNumber_Day = DbUtils.GetInt(reader, 17);
                    dataTree2.limitContent_Day = DbUtils.GetString(reader, 18, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    dataTree2.endDate = DbUtils.GetDateTime(reader, 19);
                    dataTree2.endTime = CrmPubUtils.ConvertDateTimeInt(dataTree2.endDate) - CrmPubUtils.ConvertDateTimeInt(serverTime);
                    dataTree2.beginDate = DbUtils.GetDateTime(reader, 20);
                    // BJ_ZS starts at 0 and is raised to 1 below only when the rule also lists
                    // this barcode coupon in BMQYCZZDYD_ZSBMQ.
                    dataTree2.BJ_ZS = 0;
                    list.Add(dataTree2);
                }
                reader.Close();
                cmd.Parameters.Clear();
                canRecieve = false;
                msg2 = string.Empty;
                int count2 = 0;
                // Walks the whole combined list and skips the lx 1 entries, which were already
                // checked in the earlier pass.
                while (count2 < list.Count)
                {
                    if (!(list[count2].lx == 2))
                    {
                        count2++;
                        continue;
                    }
                    sql.Length = 0;
                    // A lookup runs for each barcode rule, with billId and couponId appended as
                    // integers. Any returned row sets BJ_ZS to 1, whatever the row count.
                    sql.Append(" select 1 from BMQYCZZDYD_ZSBMQ A where  A.JLBH=").Append(list[count2].billId);
                    sql.Append(" and A.BMQID=").Append(list[count2].couponId);
                    cmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        list[count2].BJ_ZS = 1;
                    }
                    // The reader must be closed before checkBuyCodeCouponLimit runs its own
                    // queries on the same command.
                    reader.Close();

                    // Same limit check as the coupon rules, but against the WX_BUGCODECOUPON_
                    // tables, again with quantity 1 and without the per-person limit.
                    canRecieve = checkBuyCodeCouponLimit(out msg2, cmd, 1, serverTime, list[count2], openid, false);
                    if (canRecieve)
                    {
                        list[count2].canRecieve = 1;
                    }
                    else
                    {
                        list[count2].canRecieve = 0;
                    }
                    count2++;
                }
                // With an empty list, data is left as FindVipBaseInformation set it, and no sorted
                // sequence is assigned.
                if (list.Count > 0)
                {
                    // sortField 1 sorts by validDate and 2 by couponMoney, ascending when sortType
                    // is 0 and descending otherwise. Field 3 and any other value sort by endTime
                    // descending, so a rule with 600 remaining comes before one with 100.
                    if (condition.sortField == 1)
                    {
                        if (condition.sortType == 0)
                        {
                            // OrderBy returns a deferred sequence that is evaluated when data is
                            // read later. The list is not changed after this point, so the order
                            // is fixed here.
                            AppInterfaceData.data = list.OrderBy(o => o.validDate);
                        }
                        else
                        {
                            AppInterfaceData.data = list.OrderByDescending(o => o.validDate);
                        }
                    }
                    else if (condition.sortField == 2)
                    {
                        if (condition.sortType == 0)
                        {
                            AppInterfaceData.data = list.OrderBy(o => o.couponMoney);
                        }
                        else
                        {
                            AppInterfaceData.data = list.OrderByDescending(o => o.couponMoney);
                        }
                    }
                    else if (condition.sortField == 3)
                    {
                        AppInterfaceData.data = list.OrderByDescending(o => o.endTime);
                    }
                    else
                    {
                        AppInterfaceData.data = list.OrderByDescending(o => o.endTime);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure during the queries or checks returns with apiStatus 1 and no new
                // data. The finally block still closes the connection before the return completes.
                Log_Error.Error("预存增值查询异常", "WeChatGetBuyCouponRuleListALL", ex.ToString(), cmd.CommandText);

                msg = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
                return;
            }
            finally
            {
                conn.Close();
            }

            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
            }
        }

        /// <summary>
        /// Binds a string parameter under the same name used by SpellSqlParameter. A null value is
        /// stored as an empty string, so the parameter never carries a null reference.
        /// </summary>
        private static void AddStringParameter(DbCommand cmd, string name, string value)
        {
            DbParameter parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = DbType.String;
            parameter.Value = value ?? string.Empty;
            cmd.Parameters.Add(parameter);
        }

        /// <summary>
        /// Read-only check of whether quantity more units fit under a rule's limits. It checks the
        /// total limit, then the daily limit, then the card-type limit, then (when isSingle is
        /// true) the per-person limit for openid. A limit of 0 or less is switched off. The first
        /// limit exceeded returns false and sets msg to that limit's text.
        /// </summary>
        private static bool checkBuyCouponLimit(out string msg, DbCommand cmd, int quantity, DateTime serverTime, BravaLia.Crm.AppRule.WeChatPayBuyCouponRule ruleDetail, string openid, bool isSingle = true)
        {
            msg = string.Empty;
            StringBuilder sql = new StringBuilder();
            DbDataReader reader = null;

            // Clears any parameters left on the shared command from the caller's previous
            // statement.
            cmd.Parameters.Clear();

            //原则：XDSL包含已支付和未支付，PAYSL只锁定已支付

            //活动期内限制数量
            if (ruleDetail.limitNumber > 0)
            {//限制数量
                int num = 0;
                sql.Length = 0;
                // The count is XDSL plus PAYSL, so reserved units and paid units both count toward
                // the limit. A missing row leaves num at 0.
                sql.Append("select  XDSL+PAYSL  from WX_BUGCOUPON_LIMIT where JLBH = ").Append(ruleDetail.billId);
                sql.Append(" and YHQID=").Append(ruleDetail.couponId);
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    num = DbUtils.GetInt(reader, 0);
                }
                reader.Close();
                // With limitNumber 5 and a stored sum of 4, one more gives 5, which is not over,
                // so the check passes. A stored sum of 5 gives 6 and fails.
                if (num + quantity > ruleDetail.limitNumber)
                {
                    //显示已达上限并不能再购买
                    msg = ruleDetail.limitContent;
                    return false;
                }
            }

            //活动期内每日限制数量
            if (ruleDetail.limitNumber_Day > 0)
            {//限制数量
                int num = 0;
                sql.Length = 0;
                sql.Append("select  XDSL+PAYSL  from WX_BUGCOUPON_LIMIT_DAY where JLBH = ").Append(ruleDetail.billId);
                sql.Append(" and YHQID=").Append(ruleDetail.couponId);
                // The day key is an eight-digit year-month-day number taken from server time, so
                // each day gets its own counter row.
                sql.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    num = DbUtils.GetInt(reader, 0);
                }
                reader.Close();
                if (num + quantity > ruleDetail.limitNumber_Day)
                {
                    //显示已达上限并不能再购买
                    msg = ruleDetail.limitContent_Day;
                    return false;
                }
            }

            //活动期内卡类型限制数量
            if (ruleDetail.limitNumber_VipType > 0)
            {//限制数量
                int num = 0;
                sql.Length = 0;
                sql.Append("select  XDSL+PAYSL  from WX_BUGCOUPON_HYKTYPELIMIT where JLBH = ").Append(ruleDetail.billId);
                sql.Append(" and YHQID=").Append(ruleDetail.couponId);
                // cardType comes from the rule, which the list methods fill from the member's card
                // type, so each card type is counted separately.
                sql.Append(" and HYKTYPE=").Append(ruleDetail.cardType);
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    num = DbUtils.GetInt(reader, 0);
                }
                reader.Close();
                if (num + quantity > ruleDetail.limitNumber_VipType)
                {
                    //显示已达上限并不能再购买
                    msg = ruleDetail.limitContent_VipType;
                    return false;
                }
            }

            if (isSingle)
            {
                //活动期内单人限制数量
                if (ruleDetail.limitNumberVip > 0)
                {
                    int num = 0;
                    sql.Length = 0;
                    sql.Append("select  XDSL+PAYSL  from WX_BUGCOUPON_LIMIT_HY where JLBH = ").Append(ruleDetail.billId);
                    sql.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sql.Append(" and OPENID = ");
                    // The placeholder is spelled for cmd.Connection's provider, and the openid
                    // value is bound by name right after.
                    DbUtils.SpellSqlParameter(cmd.Connection, sql, "", "OPENID", "");
                    cmd.CommandText = sql.ToString();
                    AddStringParameter(cmd, "OPENID", openid);
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {//已存在记录
                        num = DbUtils.GetInt(reader, 0);
                    }
                    reader.Close();
                    // Clears OPENID so the next statement on the shared command does not carry it.
                    cmd.Parameters.Clear();
                    if (num + quantity > ruleDetail.limitNumberVip)
                    {
                        //显示已达上限并不能再购买
                        msg = ruleDetail.limitContentVip;
                        return false;
                    }
                }
            }
            // This line is reached only when no limit failed, so msg is still empty and the result
            // is true.
            return msg.Length == 0 ? true : false;
        }
        //停用
        private static bool conformBuyCouponLimit(out string msg, DbCommand cmd, int quantity, DateTime serverTime, BravaLia.Crm.AppRule.WeChatPayBuyCouponRule ruleDetail, int payType, string openid)
        {
            msg = string.Empty;
            StringBuilder sql = new StringBuilder();

            cmd.Parameters.Clear();

            //原则：XDSL包含已支付和未支付，PAYSL只锁定已支付

            //活动期内限制数量
            if (ruleDetail.limitNumber > 0)
            {
                if (payType == 0)
                {
                    //更新今日已申请数量    
                    sql.Length = 0;
                    sql.Append("update WX_BUGCOUPON_LIMIT set XDSL = XDSL + ").Append(quantity).Append(" where JLBH=").Append(ruleDetail.billId);
                    sql.Append(" and YHQID=").Append(ruleDetail.couponId);
                    // The limit test is in the UPDATE's WHERE clause, so checking and incrementing
                    // happen in one statement. For example, with XDSL 2, PAYSL 2 and limit 5,
                    // quantity 1 updates XDSL to 3, while quantity 2 (6 > 5) updates no row.
                    sql.Append(" and XDSL + PAYSL + ").Append(quantity).Append(" <= ").Append(ruleDetail.limitNumber);
                    cmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    // Zero rows updated means either that no counter row exists yet or that the
                    // limit would be exceeded. The no-op update below tells these two cases apart.
                    if (cmd.ExecuteNonQuery() == 0)
                    {//未更新记录
                        //检查是否有记录
                        sql.Length = 0;
                        // Setting XDSL to itself changes nothing but reports 1 when the row
                        // exists. An existing row here means the guard above failed because of the
                        // limit.
                        sql.Append("update WX_BUGCOUPON_LIMIT set XDSL = XDSL where JLBH=").Append(ruleDetail.billId);
                        sql.Append(" and YHQID=").Append(ruleDetail.couponId);
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        if (cmd.ExecuteNonQuery() == 0)
                        {//不存在记录则创建新纪录
                            sql.Length = 0;
                            // Creates the counter row with XDSL equal to quantity. PAYSL is not
                            // listed, so it takes whatever the column's default is.
                            sql.Append("insert into WX_BUGCOUPON_LIMIT(JLBH,YHQID,XDSL)");
                            sql.Append(" values(").Append(ruleDetail.billId);
                            sql.Append(" ,").Append(ruleDetail.couponId);
                            sql.Append(" ,").Append(quantity);
                            sql.Append(")");
                            cmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {//显示已达上限并不能再购买
                            msg = ruleDetail.limitContent;
                            return false;
                        }
                    }
                }
                else if (payType == 1)
                {
                    //更新今日已申请数量
                    sql.Length = 0;
                    // Moves reserved units to paid while keeping the sum. For example, XDSL 3 and
                    // PAYSL 2 with quantity 1 become XDSL 2 and PAYSL 3.
                    sql.Append(" update WX_BUGCOUPON_LIMIT set PAYSL  = PAYSL  + ").Append(quantity).Append(",XDSL = XDSL - ").Append(quantity);
                    sql.Append(" where JLBH=").Append(ruleDetail.billId);
                    sql.Append(" and YHQID=").Append(ruleDetail.couponId);
                    // XDSL >= quantity requires that the units were reserved first. If no row
                    // matches, the method returns false with a fixed error text.
                    sql.Append(" and XDSL>=").Append(quantity);
                    cmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {//不存在记录
                        msg = "活动期内限制数量,冻结数量有误！";
                        return false;
                    }
                }
            }

            //活动期内每日限制数量
            if (ruleDetail.limitNumber_Day > 0)
            {
                if (payType == 0)
                {
                    //更新今日已限制数量        
                    sql.Length = 0;
                    sql.Append("update WX_BUGCOUPON_LIMIT_DAY set XDSL = XDSL + ").Append(quantity).Append(" where JLBH=").Append(ruleDetail.billId);
                    sql.Append(" and YHQID=").Append(ruleDetail.couponId);
                    // Daily counters are keyed by the server date as a yyyyMMdd number, so a
                    // reservation and its payment must use the same server day to hit the same
                    // row.
                    sql.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                    sql.Append(" and XDSL + PAYSL + ").Append(quantity).Append(" <= ").Append(ruleDetail.limitNumber_Day);
                    cmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {//未更新记录
                        //检查是否有记录
                        sql.Length = 0;
                        sql.Append("update WX_BUGCOUPON_LIMIT_DAY set XDSL = XDSL where JLBH=").Append(ruleDetail.billId);
                        sql.Append(" and YHQID=").Append(ruleDetail.couponId);
                        sql.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        if (cmd.ExecuteNonQuery() == 0)
                        {//不存在记录则创建新纪录
                            sql.Length = 0;
                            sql.Append("insert into WX_BUGCOUPON_LIMIT_DAY(JLBH,YHQID,XDSL,RQ)");
                            sql.Append(" values(").Append(ruleDetail.billId);
                            sql.Append(" ,").Append(ruleDetail.couponId);
                            sql.Append(" ,").Append(quantity);
                            sql.Append(" ,").Append(serverTime.ToString("yyyyMMdd"));
                            sql.Append(")");
                            cmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {//显示已达上限并不能再购买
                            msg = ruleDetail.limitContent_Day;
                            return false;
                        }
                    }
                }
                else if (payType == 1)
                {
                    //更新今日已限制数量
                    sql.Length = 0;
                    sql.Append(" update WX_BUGCOUPON_LIMIT_DAY set PAYSL  = PAYSL  + ").Append(quantity).Append(",XDSL = XDSL - ").Append(quantity);
                    sql.Append(" where JLBH=").Append(ruleDetail.billId);
                    sql.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sql.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                    sql.Append(" and XDSL>=").Append(quantity);
                    cmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {//不存在记录
                        msg = "活动期内每日限制数量,冻结数量有误！";
                        return false;
                    }
                }
            }

            //活动期内卡类型限制数量
            if (ruleDetail.limitNumber_VipType > 0)
            {
                if (payType == 0)
                {
                    //更新今日已申请数量    
                    sql.Length = 0;
                    sql.Append("update WX_BUGCOUPON_HYKTYPELIMIT set XDSL = XDSL + ").Append(quantity).Append(" where JLBH=").Append(ruleDetail.billId);
                    sql.Append(" and YHQID=").Append(ruleDetail.couponId);
                    // Card-type counters are keyed by the rule's cardType, in the same way
                    // checkBuyCouponLimit reads them.
                    sql.Append(" and HYKTYPE=").Append(ruleDetail.cardType);
                    sql.Append(" and XDSL + PAYSL + ").Append(quantity).Append(" <= ").Append(ruleDetail.limitNumber_VipType);
                    cmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {//未更新记录
                        //检查是否有记录
                        sql.Length = 0;
                        sql.Append("update WX_BUGCOUPON_HYKTYPELIMIT set XDSL = XDSL where JLBH=").Append(ruleDetail.billId);
                        sql.Append(" and YHQID=").Append(ruleDetail.couponId);
                        sql.Append(" and HYKTYPE=").Append(ruleDetail.cardType);
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        if (cmd.ExecuteNonQuery() == 0)
                        {//不存在记录则创建新纪录
                            sql.Length = 0;
                            sql.Append("insert into WX_BUGCOUPON_HYKTYPELIMIT(JLBH,YHQID,XDSL,HYKTYPE)");
                            sql.Append(" values(").Append(ruleDetail.billId);
                            sql.Append(" ,").Append(ruleDetail.couponId);
                            sql.Append(" ,").Append(quantity);
                            sql.Append(" ,").Append(ruleDetail.cardType);
                            sql.Append(")");
                            cmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {//显示已达上限并不能再购买
                            msg = ruleDetail.limitContent_VipType;
                            return false;
                        }
                    }
                }
                else if (payType == 1)
                {
                    //更新今日已申请数量
                    sql.Length = 0;
                    sql.Append(" update WX_BUGCOUPON_HYKTYPELIMIT set PAYSL  = PAYSL  + ").Append(quantity).Append(",XDSL = XDSL - ").Append(quantity);
                    sql.Append(" where JLBH=").Append(ruleDetail.billId);
                    sql.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sql.Append(" and HYKTYPE=").Append(ruleDetail.cardType);
                    sql.Append(" and XDSL>=").Append(quantity);
                    cmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {//不存在记录
                        msg = "活动期内卡类型限制数量,冻结数量有误！";
                        return false;
                    }
                }
            }

            //活动期内单人限制数量
            if (ruleDetail.limitNumberVip > 0)
            {
                if (payType == 0)
                {
                    //更新单人今日已申请数量   
                    sql.Length = 0;
                    sql.Append("update WX_BUGCOUPON_LIMIT_HY set  XDSL = XDSL + ").Append(quantity).Append(" where JLBH=").Append(ruleDetail.billId);
                    sql.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sql.Append(" and OPENID = ");
                    DbUtils.SpellSqlParameter(cmd.Connection, sql, "", "OPENID", "");
                    sql.Append(" and XDSL + PAYSL + ").Append(quantity).Append("<= ").Append(ruleDetail.limitNumberVip);
                    cmd.CommandText = sql.ToString();
                    // OPENID is bound after CommandText is set, and Parameters is cleared after
                    // each execution, because the next statement adds its own OPENID again.
                    AddStringParameter(cmd, "OPENID", openid);
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    int updated = cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    if (updated == 0)
                    {//未更新记录
                        //检查是否有记录
                        sql.Length = 0;
                        sql.Append(" update WX_BUGCOUPON_LIMIT_HY set XDSL = XDSL where JLBH=").Append(ruleDetail.billId);
                        sql.Append(" and YHQID=").Append(ruleDetail.couponId);
                        sql.Append(" and OPENID = ");
                        DbUtils.SpellSqlParameter(cmd.Connection, sql, "", "OPENID", "");
                        cmd.CommandText = sql.ToString();
                        AddStringParameter(cmd, "OPENID", openid);
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        int existing = cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
                        if (existing == 0)
                        {
                            sql.Length = 0;
                            // OPENID is a placeholder in the VALUES list. billId, couponId and
                            // quantity are appended as literals.
                            sql.Append("insert into WX_BUGCOUPON_LIMIT_HY(JLBH,OPENID,YHQID,XDSL)");
                            sql.Append(" values(").Append(ruleDetail.billId);
                            sql.Append(" ,");
                            DbUtils.SpellSqlParameter(cmd.Connection, sql, "", "OPENID", "");
                            sql.Append(" ,").Append(ruleDetail.couponId);
                            sql.Append(" ,").Append(quantity);
                            sql.Append(")");
                            cmd.CommandText = sql.ToString();
                            AddStringParameter(cmd, "OPENID", openid);
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();
                        }
                        else
                        {//显示已达上限并不能再购买
                            msg = ruleDetail.limitContentVip;
                            return false;
                        }
                    }
                }
                else if (payType == 1)
                {
                    //更新单人今日已申请数量   
                    sql.Length = 0;
                    // Same reserved-to-paid move as the other limits, but for the row of this
                    // openid.
                    sql.Append(" update WX_BUGCOUPON_LIMIT_HY set  PAYSL  = PAYSL  + ").Append(quantity).Append(",XDSL = XDSL - ").Append(quantity);
                    sql.Append(" where JLBH=").Append(ruleDetail.billId);
                    sql.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sql.Append(" and OPENID = ");
                    DbUtils.SpellSqlParameter(cmd.Connection, sql, "", "OPENID", "");
                    sql.Append(" and XDSL>=").Append(quantity);
                    cmd.CommandText = sql.ToString();
                    AddStringParameter(cmd, "OPENID", openid);
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    int paid = cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                    if (paid == 0)
                    {//不存在记录
                        msg = "活动期内单人限制数量,冻结数量有误！";
                        return false;
                    }
                }
            }
           

            return msg.Length == 0 ? true : false;
        }

        /// <summary>
        /// 条码券数量限制
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="cmd"></param>
        /// <param name="quantity"></param>
        /// <param name="serverTime"></param>
        /// <param name="ruleDetail"></param>
        /// <param name="openid"></param>
        /// <param name="isSingle"></param>
        /// <returns></returns>
        private static bool checkBuyCodeCouponLimit(out string msg, DbCommand cmd, int quantity, DateTime serverTime, BravaLia.Crm.AppRule.WeChatPayBuyCouponRule ruleDetail, string openid, bool isSingle = true)
        {
            msg = string.Empty;
            StringBuilder sql = new StringBuilder();
            DbDataReader reader = null;

            cmd.Parameters.Clear();

            //原则：XDSL包含已支付和未支付，PAYSL只锁定已支付

            //活动期内限制数量
            if (ruleDetail.limitNumber > 0)
            {//限制数量
                int num = 0;
                sql.Length = 0;
                // A missing row counts as 0. With limitNumber 3 and a stored sum of 3, quantity 1
                // gives 4 and the check fails.
                sql.Append("select  XDSL+PAYSL  from WX_BUGCODECOUPON_LIMIT where JLBH = ").Append(ruleDetail.billId);
                sql.Append(" and YHQID=").Append(ruleDetail.couponId);
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    num = DbUtils.GetInt(reader, 0);
                }
                reader.Close();
                if (num + quantity > ruleDetail.limitNumber)
                {
                    //显示已达上限并不能再购买
                    msg = ruleDetail.limitContent;
                    return false;
                }
            }

            //活动期内每日限制数量
            if (ruleDetail.limitNumber_Day > 0)
            {//限制数量
                int num = 0;
                sql.Length = 0;
                // Uses the same yyyyMMdd server-date key as the coupon daily limit, but on the
                // barcode coupon table.
                sql.Append("select  XDSL+PAYSL  from WX_BUGCODECOUPON_LIMIT_DAY where JLBH = ").Append(ruleDetail.billId);
                sql.Append(" and YHQID=").Append(ruleDetail.couponId);
                sql.Append(" and RQ=").Append(serverTime.ToString("yyyyMMdd"));
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    num = DbUtils.GetInt(reader, 0);
                }
                reader.Close();
                if (num + quantity > ruleDetail.limitNumber_Day)
                {
                    //显示已达上限并不能再购买
                    msg = ruleDetail.limitContent_Day;
                    return false;
                }
            }

            //活动期内卡类型限制数量
            if (ruleDetail.limitNumber_VipType > 0)
            {//限制数量
                int num = 0;
                sql.Length = 0;
                // The card type comes from the rule, matching the member card type set by the list
                // method.
                sql.Append("select  XDSL+PAYSL  from WX_BUGCODECOUPON_HYKTYPELIMIT where JLBH = ").Append(ruleDetail.billId);
                sql.Append(" and YHQID=").Append(ruleDetail.couponId);
                sql.Append(" and HYKTYPE=").Append(ruleDetail.cardType);
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    num = DbUtils.GetInt(reader, 0);
                }
                reader.Close();
                if (num + quantity > ruleDetail.limitNumber_VipType)
                {
                    //显示已达上限并不能再购买
                    msg = ruleDetail.limitContent_VipType;
                    return false;
                }
            }

            if (isSingle)
            {
                //活动期内单人限制数量
                if (ruleDetail.limitNumberVip > 0)
                {
                    int num = 0;
                    sql.Length = 0;
                    // The per-person count is keyed by openid. The list method passes isSingle
                    // false, so this block is skipped there.
                    sql.Append("select  XDSL+PAYSL  from WX_BUGCODECOUPON_LIMIT_HY where JLBH = ").Append(ruleDetail.billId);
                    sql.Append(" and YHQID=").Append(ruleDetail.couponId);
                    sql.Append(" and OPENID = ");
                    DbUtils.SpellSqlParameter(cmd.Connection, sql, "", "OPENID", "");
                    cmd.CommandText = sql.ToString();
                    AddStringParameter(cmd, "OPENID", openid);
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {//已存在记录
                        num = DbUtils.GetInt(reader, 0);
                    }
                    reader.Close();
                    // Clears OPENID so the caller can reuse the command without a stray parameter.
                    cmd.Parameters.Clear();
                    if (num + quantity > ruleDetail.limitNumberVip)
                    {
                        //显示已达上限并不能再购买
                        msg = ruleDetail.limitContentVip;
                        return false;
                    }
                }
            }
            
            // This line is reached only when every enabled limit passed, so msg is empty and the
            // result is true.
            return msg.Length == 0 ? true : false;
        }
    }
}
