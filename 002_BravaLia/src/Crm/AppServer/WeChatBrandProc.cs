/*
 * Serves the WeChat brand pages of the CRM. Each public static method opens its own connection to
 * the CRMDB database and runs one or more SQL statements through a single reused command. It maps
 * the rows into response objects and returns a CrmAppInterface through an out parameter. Where a
 * query concerns the caller's brand subscriptions in WX_SBDYJL, the unionid from
 * AppHtml5InterfaceData is bound as a parameter by AddUnionIdParameter. WeChatSubmitBrandAttention
 * toggles a subscription row inside a transaction, and the other methods only read. Failures set
 * apiStatus to 1 with a fixed message and write details to the error log, and every method closes
 * its connection in a finally block.
 */
using EVVONEX.Pub;
using BravaLia.Pub;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 微信服务处理Proc
    /// </summary>
    public class WeChatBrandProc
    {
        /// <summary>
        /// 获取轮播图品牌
        /// </summary>
        public static void WeChatGetBrandShow(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // err_text is the failure flag for the checks after the finally block: any non-empty
            // value there is reported as an error. Debug_text holds the longer text that goes only
            // to the log.
            string err_text = string.Empty;
            string Debug_text = string.Empty;
            // The response is created before anything can fail, so the out parameter is assigned
            // on every return path, including the early returns from the catch blocks. Those
            // returns leave data unset.
            AppInterfaceData = new CrmAppInterface();
            // The timestamp is set first, so error responses carry it as well as successful ones.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            // The payload's brandList receives at most one brand, because the query below is
            // capped at one row.
            BrandShowList ds = new BrandShowList();
            int i;
            string sMobile = string.Empty;
            // One connection and one command serve every statement in this method. The command's
            // CommandText and Parameters are overwritten or cleared before each reuse.
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader rdr = null;
            StringBuilder strSql = new StringBuilder();
            try
            {
                try
                {
                    // Opening is wrapped on its own so a failure can return before any SQL is
                    // built; the outer finally still calls Close.
                    conn.Open();
                }
                catch (Exception E)
                {
                    err_text = "微信服务处理出错";
                    // Both branches set apiStatus 1 and the same client message. For a
                    // MyDbException only the message is logged; any other exception also logs
                    // cmd.CommandText so the failing statement can be seen.
                    if (E is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err_text;
                        Debug_text = err_text + " " + E.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err_text;
                        Debug_text = err_text + " " + E.Message + " " + cmd.CommandText;
                    }
                    // The log line is keyed by method name and unionid. The client only receives
                    // err_text, never Debug_text.
                    CrmPubUtils.WriteErrorLog("WeChatGetBrandShow:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + Debug_text + "\r\n");
                    // Returning here still runs the finally block, and data is never assigned on
                    // this path.
                    return;
                }
                try
                {
                    // sMobile carries the caller's unionid for the parameter bindings below.
                    sMobile = AppHtml5InterfaceData.unionid;
                    //查询品牌数据
                    if (ds.brandList == null) ds.brandList = new List<BrandDetailList>();
                    strSql.Length = 0;
                    // Only WX_SB rows with BJ_SHOW=1 qualify. The select list order fixes the
                    // reader indexes used in the mapping below.
                    strSql.Append(" select SBID,FLID,SBMC,IMG,LOGO,CONTENT,DZ,PHONE,IP,INX,BJ_TJ,BJ_SHOW,YWM from WX_SB where BJ_SHOW=1");
                    // The row cap is written differently per database. When GetDbSystemName
                    // reports MYSQL the text ends "where BJ_SHOW=1 limit 1". Otherwise it ends
                    // "where BJ_SHOW=1 and rownum<=1". There is no ORDER BY, so when several
                    // brands qualify the database decides which one comes back.
                    strSql.Append(DbUtils.GetDbSystemName(conn) == "MYSQL" ? " limit 1" : " and rownum<=1");
                    cmd.CommandText = strSql.ToString();
                    // The SQL is logged before execution. For parameterised statements the log
                    // therefore shows the UNIONID placeholder, not the unionid value.
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    rdr = cmd.ExecuteReader();
                    // If no brand qualifies, brandList stays empty, the loop below does nothing,
                    // and an empty list is returned with apiStatus untouched.
                    if (rdr.Read())
                    {
                        BrandDetailList bSrc = new BrandDetailList();
                        ds.brandList.Add(bSrc);
                        // Each index matches the position in the select list (SBID=0 … YWM=12).
                        // Adding or reordering columns means shifting these numbers.
                        bSrc.brandId = DbUtils.GetInt(rdr, 0);
                        bSrc.categoryId = DbUtils.GetInt(rdr, 1);
                        bSrc.brandName = DbUtils.GetString(rdr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        // Image and logo paths go through ImageMakeBuildWildeUrl before reaching
                        // the client, as in every brand and product mapping in this class.
                        bSrc.image = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rdr, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                        bSrc.logo = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rdr, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                        bSrc.content = DbUtils.GetString(rdr, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        bSrc.addr = DbUtils.GetString(rdr, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        bSrc.phone = DbUtils.GetString(rdr, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        bSrc.ip = DbUtils.GetString(rdr, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        bSrc.inx = DbUtils.GetInt(rdr, 9);
                        bSrc.canCarousel = DbUtils.GetInt(rdr, 10);
                        bSrc.canShow = DbUtils.GetInt(rdr, 11);
                        bSrc.englishName = DbUtils.GetString(rdr, 12, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    }
                    // The reader is closed before the shared command runs its next statement.
                    rdr.Close();
                    // For each loaded brand, this counts the caller's active subscription rows to
                    // set isLove.
                    for (i = 0; i < ds.brandList.Count; i++)
                    {
                        // Clearing drops the UNIONID parameter added in the previous iteration, so
                        // each execution carries exactly one binding.
                        cmd.Parameters.Clear();
                        strSql.Length = 0;
                        // The brand id is appended as an integer literal, while the unionid goes
                        // through a parameter. Only rows with STATUS=0 are counted.
                        strSql.Append(" select count(1) from WX_SBDYJL where STATUS=0 and SBID=").Append(ds.brandList[i].brandId);
                        strSql.Append(" and UNIONID=");
                        // SpellSqlParameter completes the "UNIONID=" clause with a reference to
                        // the parameter named UNIONID. AddUnionIdParameter binds the value after
                        // the text is set.
                        DbUtils.SpellSqlParameter(conn, strSql, "", "UNIONID");
                        cmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        AddUnionIdParameter(cmd, sMobile);
                        rdr = cmd.ExecuteReader();
                        // count(1) yields one row even with no match. So isLove is 0 for a user
                        // without an active row, 1 for one row, and higher if several active rows
                        // exist for the same brand and unionid.
                        if (rdr.Read())
                        {
                            ds.brandList[i].isLove = DbUtils.GetInt(rdr, 0);
                        }
                        rdr.Close();
                    }
                }
                catch (Exception E)
                {
                    err_text = "微信服务处理出错";
                    if (E is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err_text;
                        Debug_text = err_text + " " + E.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err_text;
                        Debug_text = err_text + " " + E.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetBrandShow:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + Debug_text + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }

            if (err_text.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = err_text;
            }
            // data is only assigned when no catch block returned early.
            AppInterfaceData.data = ds;
        }

        /// <summary>
        /// 获取轮播品牌详情
        /// </summary>
        public static void WeChatGetBrandDetail(out CrmAppInterface AppInterfaceData, WeChatGetBrandDetail condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string err_text = string.Empty;
            string Debug_text = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            // The single BrandDetailList is filled by three successive queries: brand row,
            // subscription count, and coupon.
            BrandDetailList ds = new BrandDetailList();
            string sMobile = string.Empty;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader rdr = null;
            StringBuilder strSql = new StringBuilder();
            try
            {
                try
                {
                    conn.Open();
                }
                catch (Exception E)
                {
                    err_text = "微信服务处理出错";
                    if (E is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err_text;
                        Debug_text = err_text + " " + E.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err_text;
                        Debug_text = err_text + " " + E.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetBrandDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + Debug_text + "\r\n");
                    return;
                }
                try
                {
                    // brandId is taken from the request and written into the SQL as an integer
                    // literal.
                    int brandId = condition.brandId;
                    sMobile = AppHtml5InterfaceData.unionid;
                    //查询品牌数据
                    strSql.Length = 0;
                    strSql.Append(" select SBID,FLID,SBMC,IMG,LOGO,CONTENT,DZ,PHONE,IP,INX,YWM,TITLE from WX_SB");
                    strSql.Append(" where SBID=").Append(brandId);
                    cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    rdr = cmd.ExecuteReader();
                    // If no WX_SB row matches, the fields keep their defaults and the method still
                    // reports success.
                    if (rdr.Read())
                    {
                        ds.brandId = DbUtils.GetInt(rdr, 0);
                        ds.categoryId = DbUtils.GetInt(rdr, 1);
                        ds.brandName = DbUtils.GetString(rdr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        ds.image = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rdr, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                        ds.logo = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rdr, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                        ds.content = DbUtils.GetString(rdr, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        ds.addr = DbUtils.GetString(rdr, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        ds.phone = DbUtils.GetString(rdr, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        ds.ip = DbUtils.GetString(rdr, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        ds.inx = DbUtils.GetInt(rdr, 9);
                        ds.englishName = DbUtils.GetString(rdr, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        ds.title = DbUtils.GetString(rdr, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    }
                    // The reader is closed before the shared command is reused.
                    rdr.Close();
                    //查询品牌收藏数据
                    cmd.Parameters.Clear();
                    strSql.Length = 0;
                    // This count uses ds.brandId as read from the brand row, not
                    // condition.brandId. If the brand was not found, it uses whatever default
                    // ds.brandId holds.
                    strSql.Append(" select count(1) from WX_SBDYJL where STATUS=0 and SBID=").Append(ds.brandId);
                    strSql.Append(" and UNIONID=");
                    DbUtils.SpellSqlParameter(conn, strSql, "", "UNIONID");
                    cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    // The UNIONID binding is added after CommandText is set, matching the
                    // placeholder written by SpellSqlParameter above.
                    AddUnionIdParameter(cmd, sMobile);
                    rdr = cmd.ExecuteReader();
                    if (rdr.Read())
                    {
                        // As in WeChatGetBrandShow, isLove is the number of active rows for this
                        // brand and unionid, normally 0 or 1.
                        ds.isLove = DbUtils.GetInt(rdr, 0);
                    }
                    rdr.Close();

                    //查询是否有可以领取的码券
                    cmd.Parameters.Clear();
                    // Clearing matters even though this coupon query binds nothing, because the
                    // previous statement left a UNIONID parameter on the command.
                    strSql.Length = 0;
                    // BMQFFDYD rows are joined to BMQFFDYD_MZ on JLBH, keeping only LBBJ=1 and
                    // STATUS=2. The unqualified SBID is resolved by the database against whichever
                    // joined table holds it.
                    strSql.Append(" select A.BMQID,A.LBBJ,B.MZJE,A.JLBH from BMQFFDYD A,BMQFFDYD_MZ B");
                    strSql.Append(" where A.LBBJ=1 and A.JLBH=B.JLBH and A.STATUS=2 ");
                    // Unlike the count above, this filter uses the requested brandId.
                    strSql.Append(" and SBID=").Append(brandId);
                    cmd.CommandText=strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    rdr = cmd.ExecuteReader();
                    // Only the first returned row is used, and with no ORDER BY the database picks
                    // it when several qualify. isCodeCoupons is set to 1 only here; otherwise it
                    // keeps the BrandDetailList default.
                    if (rdr.Read())
                    {
                        ds.isCodeCoupons = 1;
                        ds.codeCouponsId = DbUtils.GetInt(rdr, 0);
                        // giftPackageFlag copies LBBJ, which the WHERE clause already fixes to 1.
                        ds.giftPackageFlag = DbUtils.GetInt(rdr, 1);
                        ds.faceValue = DbUtils.GetDouble(rdr, 2);
                        ds.billId=DbUtils.GetInt(rdr, 3);
                    }
                    rdr.Close();

                }
                catch (Exception E)
                {
                    err_text = "微信服务处理出错";
                    if (E is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err_text;
                        Debug_text = err_text + " " + E.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err_text;
                        Debug_text = err_text + " " + E.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetBrandDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + Debug_text + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }

            if (err_text.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = err_text;
            }
            AppInterfaceData.data = ds;
        }

        /// <summary>
        /// 品牌收藏
        /// </summary>
        public static void WeChatSubmitBrandAttention(out CrmAppInterface AppInterfaceData, WeChatGetBrandDetail condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string err_text = string.Empty;
            string Debug_text = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string sMobile = string.Empty;
            // result is the payload: a status message on success. It stays empty when the switch
            // reports an error through err_text.
            string result = string.Empty;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader rdr = null;
            StringBuilder strSql = new StringBuilder();
            try
            {
                try
                {
                    conn.Open();
                }
                catch (Exception E)
                {
                    err_text = "微信服务处理出错";
                    if (E is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err_text;
                        Debug_text = err_text + " " + E.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err_text;
                        Debug_text = err_text + " " + E.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitBrandAttention:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + Debug_text + "\r\n");
                    return;
                }
                try
                {
                    int brandId = condition.brandId;
                    // staus -1 stands for "no subscription row found" and makes the switch below
                    // insert one.
                    int staus = -1;
                    sMobile = AppHtml5InterfaceData.unionid;
                    // The database server time is read once, before any statement, so the same
                    // instant is written to DYSJ or QXSJ whichever branch runs.
                    DateTime t = DbUtils.GetDbServerTime(cmd);
                    // The statement starts with no parameters, whatever GetDbServerTime left on
                    // the shared command.
                    cmd.Parameters.Clear();
                    strSql.Length = 0;
                    // The current STATUS is read before the transaction starts, so the branch
                    // choice is based on this earlier read.
                    strSql.Append(" select STATUS from WX_SBDYJL");
                    strSql.Append(" where SBID=").Append(brandId).Append(" and UNIONID=");
                    DbUtils.SpellSqlParameter(conn, strSql, "", "UNIONID");
                    cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    AddUnionIdParameter(cmd, sMobile);
                    rdr = cmd.ExecuteReader();
                    // With more than one row for this brand and unionid, only the first STATUS
                    // read chooses the branch. The update statements then change every matching
                    // row.
                    if (rdr.Read())
                    {
                        staus = DbUtils.GetInt(rdr, 0);
                    }
                    rdr.Close();
                    if (err_text.Length == 0)
                    {
                        // The transaction covers the single write. Assigning cmd.Transaction
                        // attaches the shared command to it.
                        DbTransaction tran = conn.BeginTransaction();
                        try
                        {
                            cmd.Transaction = tran;
                            // Toggle rules: -1 inserts a row with STATUS 0 and DYSJ=t; 0 sets
                            // STATUS 1 and QXSJ=t; 1 sets STATUS 0 and DYSJ=t. Any other value is
                            // rejected. For a new user and brand 5: the first call inserts the row
                            // and returns the follow message, the second flips it to 1 with the
                            // cancel message, and the third flips it back to 0.
                            switch (staus)
                            {
                                case -1://没有记录，新增
                                    cmd.Parameters.Clear();
                                    strSql.Length = 0;
                                    strSql.Append("insert into WX_SBDYJL(UNIONID,SBID,DYSJ,STATUS)");
                                    strSql.Append("values(");
                                    // The values list is the UNIONID placeholder, the brand
                                    // literal, the DYSJ placeholder and a literal 0 status. The
                                    // "," passed with DYSJ is the only separator between the brand
                                    // literal and that placeholder, since none is appended
                                    // otherwise.
                                    DbUtils.SpellSqlParameter(conn, strSql, "", "UNIONID");
                                    strSql.Append(",").Append(brandId);
                                    DbUtils.SpellSqlParameter(conn, strSql, ",", "DYSJ");
                                    strSql.Append(",0");
                                    strSql.Append(")");
                                    cmd.CommandText = strSql.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    // Parameters are added in the same order as their
                                    // placeholders: UNIONID then DYSJ here, and the time first in
                                    // the updates below. This keeps bindings correct if the
                                    // provider matches them by position.
                                    AddUnionIdParameter(cmd, sMobile);
                                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "DYSJ", t);
                                    // staus is switched to the new state only when a row was
                                    // written. Zero affected rows sets err_text, which leads to a
                                    // rollback and an error response.
                                    if (cmd.ExecuteNonQuery() > 0) staus = 0;
                                    else err_text = "错误数据！";
                                    break;
                                case 0://已经定阅
                                    cmd.Parameters.Clear();
                                    strSql.Length = 0;
                                    strSql.Append(" update WX_SBDYJL set");
                                    // Cancelling keeps the row and records the cancel time in QXSJ
                                    // rather than deleting it, so a later call takes the STATUS 1
                                    // branch.
                                    strSql.Append(" STATUS=1,QXSJ=");
                                    DbUtils.SpellSqlParameter(conn, strSql, "", "QXSJ");
                                    strSql.Append(" where SBID=").Append(brandId).Append(" and UNIONID=");
                                    DbUtils.SpellSqlParameter(conn, strSql, "", "UNIONID");
                                    cmd.CommandText = strSql.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "QXSJ", t);
                                    AddUnionIdParameter(cmd, sMobile);
                                    if (cmd.ExecuteNonQuery() > 0) staus = 1;
                                    else err_text = "错误数据！";
                                    break;
                                case 1://未订阅
                                    cmd.Parameters.Clear();
                                    strSql.Length = 0;
                                    strSql.Append(" update WX_SBDYJL set");
                                    // Re-subscribing overwrites DYSJ with the new time.
                                    // WeChatGetBrandAttention orders the followed list by this
                                    // column.
                                    strSql.Append(" STATUS=0,DYSJ=");
                                    DbUtils.SpellSqlParameter(conn, strSql, "", "DYSJ");
                                    strSql.Append(" where SBID=").Append(brandId).Append(" and UNIONID=");
                                    DbUtils.SpellSqlParameter(conn, strSql, "", "UNIONID");
                                    cmd.CommandText = strSql.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "DYSJ", t);
                                    AddUnionIdParameter(cmd, sMobile);
                                    if (cmd.ExecuteNonQuery() > 0) staus = 0;
                                    else err_text = "错误数据！";
                                    break;
                                // STATUS values other than 0 and 1 are refused without any write.
                                default:
                                    err_text = "错误数据！";
                                    break;
                            }
                            // Any error from the switch rolls back. Otherwise the message follows
                            // the new staus and the write is committed.
                            if (err_text.Length > 0)
                                tran.Rollback();
                            else
                            {
                                // staus now holds the state after the write: 0 means followed, 1
                                // means cancelled.
                                if (staus == 0)
                                {
                                    result = "关注成功";
                                }
                                if (staus == 1)
                                {
                                    result = "取消关注成功";
                                }
                                tran.Commit();

                            }
                        }
                        catch (Exception E)
                        {
                            // An exception during the write rolls back, logs and returns. This
                            // return skips the outer catch, but the finally still closes the
                            // connection.
                            tran.Rollback();
                            err_text = "微信服务处理出错";
                            if (E is MyDbException)
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = err_text;
                                Debug_text = err_text + " " + E.Message;
                            }
                            else
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = err_text;
                                Debug_text = err_text + " " + E.Message + " " + cmd.CommandText;
                            }
                            CrmPubUtils.WriteErrorLog("WeChatSubmitBrandAttention:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + Debug_text + "\r\n");
                            return;
                        }
                    }
                }
                catch (Exception E)
                {
                    err_text = "微信服务处理出错";
                    if (E is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err_text;
                        Debug_text = err_text + " " + E.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err_text;
                        Debug_text = err_text + " " + E.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitBrandAttention:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + Debug_text + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }

            // In this method the check is reached with err_text set when a write affected no rows
            // or the stored STATUS was unexpected. The response then carries apiStatus 1 and the
            // message, with data set to the empty result.
            if (err_text.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = err_text;
            }
            AppInterfaceData.data = result;
        }

        /// <summary>
        /// 获取品牌产品列表
        /// </summary>
        public static void WeChatGetBrandProductDetail(out CrmAppInterface AppInterfaceData, WeChatGetBrandDetail condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string err_text = string.Empty;
            string Debug_text = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            // An empty list is returned when the brand has no products.
            List<ProductDetail> ds = new List<ProductDetail>();
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader rdr = null;
            StringBuilder strSql = new StringBuilder();
            try
            {
                try
                {
                    conn.Open();
                }
                catch (Exception E)
                {
                    err_text = "微信服务处理出错";
                    if (E is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err_text;
                        Debug_text = err_text + " " + E.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err_text;
                        Debug_text = err_text + " " + E.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetBrandProductDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + Debug_text + "\r\n");
                    return;
                }
                try
                {
                    int brandId = condition.brandId;
                    //查询品牌产品列表
                    strSql.Length = 0;
                    // All WX_SP rows for the brand are selected; ordering by INX fixes the order
                    // of the returned list.
                    strSql.Append(" select SPID,SPDM,SPMC,IMG,LOGO,CONTENT,SPJG,DZ,PHONE,IP,SPJC from WX_SP where SBID=").Append(brandId);
                    strSql.Append(" order by INX");
                    cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    rdr = cmd.ExecuteReader();
                    // Unlike the detail queries, every row is read and becomes one ProductDetail.
                    while (rdr.Read())
                    {
                        ProductDetail PRODUCT = new ProductDetail();
                        PRODUCT.productId = DbUtils.GetInt(rdr, 0);
                        PRODUCT.productCode = DbUtils.GetString(rdr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        PRODUCT.productName = DbUtils.GetString(rdr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        PRODUCT.picture = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rdr, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                        PRODUCT.logo = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rdr, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                        PRODUCT.content = DbUtils.GetString(rdr, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        // SPJG is read as text into money and passed through without numeric
                        // conversion.
                        PRODUCT.money = DbUtils.GetString(rdr, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        PRODUCT.address = DbUtils.GetString(rdr, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        PRODUCT.phone = DbUtils.GetString(rdr, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        PRODUCT.ip = DbUtils.GetString(rdr, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        PRODUCT.productShortName = DbUtils.GetString(rdr, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        // Each product is added only after all its fields are set. An exception
                        // mid-row returns through the catch without assigning data.
                        ds.Add(PRODUCT);
                    }
                    rdr.Close();

                }
                catch (Exception E)
                {
                    err_text = "微信服务处理出错";
                    if (E is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err_text;
                        Debug_text = err_text + " " + E.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err_text;
                        Debug_text = err_text + " " + E.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetBrandProductDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + Debug_text + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }

            if (err_text.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = err_text;
            }
            AppInterfaceData.data = ds;
        }

        /// <summary>
        /// 获取产品详情
        /// </summary>
        public static void WeChatGetProductDetail(out CrmAppInterface AppInterfaceData, WeChatGetProductDetail condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string err_text = string.Empty;
            string Debug_text = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            // A single ProductDetail is returned; its fields keep their defaults when no row
            // matches.
            ProductDetail ds = new ProductDetail();
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader rdr = null;
            StringBuilder strSql = new StringBuilder();
            try
            {
                try
                {
                    conn.Open();
                }
                catch (Exception E)
                {
                    err_text = "微信服务处理出错";
                    if (E is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err_text;
                        Debug_text = err_text + " " + E.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err_text;
                        Debug_text = err_text + " " + E.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetProductDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + Debug_text + "\r\n");
                    return;
                }
                try
                {
                    // productId comes from the request and is written into the SQL text below.
                    int productId = condition.productId;
                    //查询产品数据
                    strSql.Length = 0;
                    strSql.Append(" select a.SHDM,a.SPDM,a.SPMC,a.IMG,a.CONTENT,a.DZ,a.PHONE,a.SPJG,a.IP,");
                    // The null-replacement function name comes from CyDbSystem for this
                    // connection, so a null CS reads back as 0 and loveCount becomes 0.
                    strSql.Append(CyDbSystem.GetIsNullFuncName(conn)).Append("(a.CS,0) as CS,b.MDMC,a.SPID,a.SPCS ");
                    strSql.Append(" from WX_SP a,WX_MDDY b");
                    // productId is written inside quotes and compared with SPID as a string
                    // literal. The inner join to WX_MDDY drops products whose MDID has no store
                    // row; such a product comes back as an empty ds. Only the first row is read,
                    // so ORDER BY matters only if several rows match.
                    strSql.Append(" where a.MDID=b.MDID and a.SPID='").Append(productId).Append("'  order by a.INX");
                    cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    rdr = cmd.ExecuteReader();
                    if (rdr.Read())
                    {
                        ds.companyCode = DbUtils.GetString(rdr, 0);
                        ds.productCode = DbUtils.GetString(rdr, 1);
                        ds.productName = DbUtils.GetString(rdr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        // Picture, company code, product code, phone and ip use the shorter
                        // GetString overload without the charset flag.
                        ds.picture = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rdr, 3));
                        ds.content = DbUtils.GetString(rdr, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100000);
                        ds.address = DbUtils.GetString(rdr, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        ds.phone = DbUtils.GetString(rdr, 6);
                        ds.money = DbUtils.GetString(rdr, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        ds.ip = DbUtils.GetString(rdr, 8);
                        // loveCount comes from the CS column, not from counting WX_SBDYJL rows.
                        ds.loveCount = DbUtils.GetInt(rdr, 9);
                        ds.storeName = DbUtils.GetString(rdr, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        ds.productId = DbUtils.GetInt(rdr, 11);
                        ds.productBrief = DbUtils.GetString(rdr, 12, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    }
                    rdr.Close();

                }
                catch (Exception E)
                {
                    err_text = "微信服务处理出错";
                    if (E is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err_text;
                        Debug_text = err_text + " " + E.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err_text;
                        Debug_text = err_text + " " + E.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetProductDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + Debug_text + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }

            if (err_text.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = err_text;
            }
            // The response reports success even when no product matched, with a default
            // ProductDetail as data.
            AppInterfaceData.data = ds;
        }

        //获取关注品牌页面
        public static void WeChatGetBrandAttention(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string err_text = string.Empty;
            string Debug_text = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            // ds collects the brands the caller currently follows, each with its category and,
            // after the second query, its follower count.
            List<WeChatCategoryBrandItem> ds = new List<WeChatCategoryBrandItem>();
            string sMobile = string.Empty;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader rdr = null;
            StringBuilder strSql = new StringBuilder();
            try
            {
                try
                {
                    conn.Open();
                }
                catch (Exception E)
                {
                    err_text = "微信服务处理出错";
                    if (E is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err_text;
                        Debug_text = err_text + " " + E.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = err_text;
                        Debug_text = err_text + " " + E.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetBrandAttention:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + Debug_text + "\r\n");
                    return;
                }
                try
                {
                    sMobile = AppHtml5InterfaceData.unionid;
                    cmd.Parameters.Clear();
                    strSql.Length = 0;
                    // Subscription rows A are joined to brand B and category F. Only STATUS=0 rows
                    // for this unionid are kept, so cancelled subscriptions are excluded. A brand
                    // whose FLID has no WX_FL row is dropped by the join.
                    strSql.Append(" select B.SBID,B.SBMC,B.IMG,B.LOGO,B.DZ,B.PHONE,B.IP,A.STATUS,B.FLID,F.FLMC");
                    strSql.Append(" from WX_SBDYJL A,WX_SB B,WX_FL F ");
                    strSql.Append(" where B.FLID=F.FLID AND A.SBID=B.SBID  AND A.STATUS=0");
                    strSql.Append(" and A.UNIONID=");
                    DbUtils.SpellSqlParameter(conn, strSql, "", "UNIONID");
                    // DYSJ descending puts the most recently followed or re-followed brand first.
                    strSql.Append(" ORDER BY A.DYSJ DESC ");
                    cmd.CommandText = strSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    // The unionid binding follows the text, as in the other subscription queries.
                    AddUnionIdParameter(cmd, sMobile);
                    rdr = cmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        WeChatCategoryBrandItem item = new WeChatCategoryBrandItem();
                        item.brandId = DbUtils.GetInt(rdr, 0);
                        item.brandName = DbUtils.GetString(rdr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        item.picture = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rdr, 2));
                        item.logo = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rdr, 3));
                        item.address = DbUtils.GetString(rdr, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        item.phone = DbUtils.GetString(rdr, 5);
                        item.ip = DbUtils.GetString(rdr, 6);
                        item.status = DbUtils.GetInt(rdr, 7);
                        item.categoryId = DbUtils.GetInt(rdr, 8);
                        item.categoryName = DbUtils.GetString( rdr, 9,CrmAppServerPlatform.Config.DbCharSetIsNotChinese,200);
                        ds.Add(item);
                    }
                    rdr.Close();
                    // The guard skips the count query when nothing is followed, so the IN list is
                    // never empty.
                    if (ds != null && ds.Count > 0)
                    {
                        int tempBrandId = 0;
                        WeChatCategoryBrandItem brandAppItem = null;
                        //获取每个品牌下的收藏人数
                        cmd.Parameters.Clear();
                        strSql.Length = 0;
                        // The IN list is built from the brand ids already loaded. For ids 3 and 7
                        // the text is "SBID IN (3,7) group by SBID"; result rows (3,12) and (7,1)
                        // set collectionCount to 12 and 1. The counts include every user's
                        // STATUS=0 rows, not just the caller's.
                        strSql.Append(" SELECT SBID, COUNT(1)  FROM WX_SBDYJL WHERE STATUS=0 AND  SBID IN (")
                            .Append(string.Join(",", ds.Select(o => o.brandId))).Append(")");
                        strSql.Append(" group by SBID ");
                        cmd.CommandText = strSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        rdr = cmd.ExecuteReader();
                        while (rdr.Read())
                        {
                            tempBrandId = DbUtils.GetInt(rdr, 0);
                            // First finds a match because every SBID returned was taken from ds.
                            // If the same brand appears twice in ds, only the first entry receives
                            // the count.
                            brandAppItem = ds.First(o => o.brandId == tempBrandId);
                            brandAppItem.collectionCount = DbUtils.GetInt(rdr, 1);
                        }
                        rdr.Close();
                    }
                }
                catch (Exception E)
                {
                    err_text = "微信服务处理出错";
                    if (E is MyDbException)
                    {
                        Debug_text = err_text + " " + E.ToString();
                    }
                    else
                    {
                        Debug_text = err_text + " " + E.ToString() + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("\r\n  WeChatGetBrandAttention:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + Debug_text + "\r\n");
                }
            }
            finally
            {
                conn.Close();
            }


            // On error, apiStatus and info are set and data stays unset. On success, data is the
            // list, which may be empty.
            if (!string.IsNullOrEmpty(err_text))
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = err_text;
            }
            else
                AppInterfaceData.data = ds;
        }

        /// <summary>
        /// Adds an input string parameter named UNIONID, the name given to SpellSqlParameter by
        /// every caller. It adds rather than replaces, so callers clear cmd.Parameters first. A
        /// null unionId is sent as an empty string, so the comparisons match rows whose UNIONID is
        /// empty instead of binding a null value.
        /// </summary>
        private static void AddUnionIdParameter(DbCommand cmd, string unionId)
        {
            DbParameter param = cmd.CreateParameter();
            param.ParameterName = "UNIONID";
            param.DbType = DbType.String;
            param.Direction = ParameterDirection.Input;
            param.Value = (object)unionId ?? string.Empty;
            cmd.Parameters.Add(param);
        }
       
    }
}
