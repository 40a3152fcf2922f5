/*
 * Reads a WeChat member's exchange history from the CRMDB database and hands it back as a list of
 * WeChatCentExchangeRecord in the CrmAppInterface output. Each method takes a connection from
 * DbConnManager, opens it, builds one SQL statement, reads the rows in column order into new
 * records, and closes the connection in a finally block. Any failure sets apiStatus to 1 with a
 * fixed message, writes an error log entry and returns without attaching data. The first method
 * selects by the request's unionid across three kinds of exchange record. The second first looks
 * up the member through PromProc.FindVipBaseInformation and then selects that member's coupon
 * codes by member id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.Common;
using System.Text;
using BravaLia.Pub;
using EVVONEX.Pub;
#region 微信支持相关类
#endregion
namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 微信处理类
    /// </summary>
    public class WeChatCentExchangeRecordProc
    {
        #region 获取会员中心兑换记录
        /// <summary>
        /// 获取会员中心兑换记录
        /// </summary>
        public static void WeChatGetCentExchangeRecord(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string tempInfo = string.Empty;
            string logInfo = string.Empty;
            // The out parameter is created before anything can fail, because every early return
            // and catch block writes apiStatus and info into it.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now); ;
            List<WeChatCentExchangeRecord> weChatCentExchangeRecord = new List<WeChatCentExchangeRecord>();
            string unionid = string.Empty;
            DbConnection crmDbConnection = DbConnManager.GetDbConnection("CRMDB");
            DbCommand crmDbCommand = crmDbConnection.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sqlBuilder = new StringBuilder();

            try
            {
                try
                {
                    // Opening is wrapped on its own so a connection failure is reported before any
                    // SQL is built; the outer finally still runs Close on the unopened connection.
                    crmDbConnection.Open();
                }
                catch (Exception ex)
                {
                    tempInfo = "微信服务处理出错";
                    // MyDbException is logged with its message only, while other exceptions also
                    // append the command text; at this point CommandText has not been set yet.
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = tempInfo;
                        logInfo = tempInfo + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = tempInfo;
                        logInfo = tempInfo + " " + ex.Message + " " + crmDbCommand.CommandText;
                    }

                    CrmPubUtils.WriteErrorLog("WeChatGetCentExchangeRecord:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logInfo + "\r\n");
                    // Returning here still runs the outer finally, so the connection is closed and
                    // AppInterfaceData.data stays unset.
                    return;
                }
                try
                {
                    #region 读取数据
                    unionid = AppHtml5InterfaceData.unionid; 
                    // Single quotes are doubled so the unionid sits inside the quoted SQL literal,
                    // for example O'x becomes O''x; a null unionid becomes an empty string and
                    // matches only rows whose UNIONID is empty.
                    string safeUnionid = (unionid ?? string.Empty).Replace("'", "''");
                    sqlBuilder.Length=0;
                    // Each of the three UNION ALL branches must return the same 21 columns in the
                    // same order, because the read loop below fetches every field by position 0 to
                    // 20. This branch covers LX=1 rows, takes the coupon name from YHQDEF and
                    // fills the gift columns with null.
                    sqlBuilder.Append(" select A.JYBH,A.HYID,A.HYKTYPE,B.HYKNAME,A.MDID,A.GZJLBH,A.DHJF,A.LX,A.DJSJ,A.YHQJE,A.YHQID,F.YHQMC,A.SYJSRQ,null as LPID,null as LPMC,null as LPSL,A.LJYXQ,A.STATUS,A.BZ,null as img,A.LPLX");
                    sqlBuilder.Append(" from WX_JFFLJL A,HYKDEF B,YHQDEF F");
                    sqlBuilder.Append(" where A.HYKTYPE=B.HYKTYPE and A.YHQID=F.YHQID AND A.LX=1 ");
                    sqlBuilder.Append(" and A.UNIONID='").Append(safeUnionid).Append("'");
                    sqlBuilder.Append(" UNION ALL");
                    // LX=2 rows are gifts joined to HYK_JFFHLPXX, so the coupon amount is 0 and
                    // the coupon id, name and end date are null.
                    sqlBuilder.Append(" select A.JYBH,A.HYID,A.HYKTYPE,B.HYKNAME,A.MDID,A.GZJLBH,A.DHJF,A.LX,A.DJSJ,0 as YHQJE,null as YHQID,null as YHQMC,null as SYJSRQ,A.LPID,F.LPMC,A.LPSL,A.LJYXQ,A.STATUS,A.BZ,F.IMG ,A.LPLX");
                    sqlBuilder.Append(" from WX_JFFLJL A,HYKDEF B,HYK_JFFHLPXX F");
                    sqlBuilder.Append(" where A.HYKTYPE=B.HYKTYPE and A.LPID=F.LPID AND A.LX=2 ");
                    sqlBuilder.Append(" and A.UNIONID='").Append(safeUnionid).Append("'");
                    //增加积分换券,添加优惠券和礼品卡信息
                    sqlBuilder.Append(" UNION ALL");
                    // LX=3 rows join WX_JFHQGZDYITEM on both the gift id and the rule number, and
                    // F.NAME fills both the coupon-name and gift-name columns.
                    sqlBuilder.Append(" select A.JYBH,A.HYID,A.HYKTYPE,B.HYKNAME,A.MDID,A.GZJLBH,A.DHJF,A.LX,A.DJSJ,A.YHQJE,A.YHQID,F.NAME AS YHQMC,A.SYJSRQ, A.LPID,F.NAME AS LPMC,A.LPSL,A.LJYXQ,A.STATUS,A.BZ,F.IMG ,A.LPLX");
                    sqlBuilder.Append(" from WX_JFFLJL A, HYKDEF B,WX_JFHQGZDYITEM F");
                    sqlBuilder.Append(" where A.HYKTYPE = B.HYKTYPE and A.LPID = F.QID AND A.GZJLBH = F.JLBH AND A.LX = 3");
                    sqlBuilder.Append(" and A.UNIONID='").Append(safeUnionid).Append("'");
                    // The ORDER BY applies to the whole union, so all three kinds come back newest
                    // DJSJ first.
                    sqlBuilder.Append(" order by DJSJ desc");
                    
                    crmDbCommand.CommandText = sqlBuilder.ToString();
                    // The full SQL, including the unionid, is written to the data log before it
                    // runs.
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + crmDbCommand.CommandText + "\r\n");

                    reader = crmDbCommand.ExecuteReader();

                    while (reader.Read())
                    {                    
                        WeChatCentExchangeRecord item = new WeChatCentExchangeRecord();
                        // The record is added to the list before its fields are set; later
                        // assignments still show in the list because it holds the same object.
                        weChatCentExchangeRecord.Add(item);

                        item.billId = DbUtils.GetInt(reader, 0);
                        // barCode is derived from the transaction number in column 0: a value of
                        // at most 8 digits is left-padded with zeros, for example 12345 becomes
                        // 00012345, and then DES-encrypted with CrmPubUtils.DesKey. Longer values
                        // leave barCode as the record's constructor set it.
                        string strCardNo = DbUtils.GetInt(reader, 0).ToString();
                        if (strCardNo.Length <= 8)
                        {
                            string value = strCardNo.ToString().PadLeft(8, '0');
                            item.barCode = CrmEnCryptUtils.DesEncryptCardTrack15(value, CrmPubUtils.DesKey);
                        }
                        item.vipId = DbUtils.GetInt(reader, 1);
                        item.vipType = DbUtils.GetInt(reader, 2);
                        item.vipTypeName = DbUtils.GetString(reader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        item.storeId = DbUtils.GetInt(reader, 4);
                        item.ruleId = DbUtils.GetInt(reader, 5);
                        item.exchangeCent = DbUtils.GetDouble(reader, 6);
                        item.type = DbUtils.GetInt(reader, 7);
                        // Only the registration time is turned into a string here; validDate and
                        // prizeValidDate stay DateTime values.
                        item.fixTime = FormatUtils.DatetimeToString( DbUtils.GetDateTime(reader, 8));
                        item.couponMoney = DbUtils.GetDouble(reader, 9);
                        item.couponId = DbUtils.GetInt(reader, 10);
                        item.couponName = DbUtils.GetString(reader, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        item.validDate = DbUtils.GetDateTime(reader, 12);
                        item.giftId = DbUtils.GetInt(reader, 13);
                        item.giftName = DbUtils.GetString(reader, 14, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        item.giftAmount = DbUtils.GetInt(reader, 15);
                        item.prizeValidDate = DbUtils.GetDateTime(reader, 16);
                        item.status = DbUtils.GetInt(reader, 17);
                        item.note = DbUtils.GetString(reader, 18, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        // Column 19 is null for LX=1 rows and F.IMG for the others; it is passed
                        // through ImageMakeBuildWildeUrl rather than stored raw.
                        item.img = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(reader, 19));
                        // coupontype is read from the LPLX column.
                        item.coupontype = DbUtils.GetInt(reader, 20);
                    }
                    reader.Close();
                    crmDbCommand.Parameters.Clear();
                    #endregion
                }
                catch (Exception ex)
                {
                    tempInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = tempInfo;
                        logInfo = tempInfo + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = tempInfo;
                        logInfo = tempInfo + " " + ex.Message + " " + crmDbCommand.CommandText;
                    }

                    CrmPubUtils.WriteErrorLog("WeChatGetCentExchangeRecord:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logInfo + "\r\n");
                    return;
                }
            }
            finally
            {
                crmDbConnection.Close();
            }
            // The list is attached as data only when no error message was recorded; otherwise the
            // status and message are set again.
            if (tempInfo.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = tempInfo;
            }
            else
                AppInterfaceData.data = weChatCentExchangeRecord;
        }
        #endregion
        #region 获取会员礼品卡兑换列表
        /// <summary>
        /// 获取会员礼品卡兑换列表
        /// </summary>
        public static void WeChatGetGiftExchangeRecord(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string tempInfo = string.Empty;
            string logInfo = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            List<WeChatCentExchangeRecord> weChatCentExchangeRecord = new List<WeChatCentExchangeRecord>();
            // This query filters by the numeric member id, which is resolved from the request
            // rather than read from it.
            int vipId = 0;
            string unionid = string.Empty;
            DbConnection crmDbConnection = DbConnManager.GetDbConnection("CRMDB");
            DbCommand crmDbCommand = crmDbConnection.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sqlBuilder = new StringBuilder();

            try
            {
                try
                {
                    crmDbConnection.Open();
                }
                catch (Exception ex)
                {
                    tempInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = tempInfo;
                        logInfo = tempInfo + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = tempInfo;
                        logInfo = tempInfo + " " + ex.Message + " " + crmDbCommand.CommandText;
                    }

                    // This log entry uses the WeChatGetCentExchangeRecord tag, so failures from
                    // this method appear under that name in the error log.
                    CrmPubUtils.WriteErrorLog("WeChatGetCentExchangeRecord:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logInfo + "\r\n");
                    return;
                }
                try
                {
                    #region 读取数据

                    WeChatMemberCardInfo member = null;

                    // FindVipBaseInformation uses the already opened command and replaces
                    // AppInterfaceData through its out parameter, so the object created above,
                    // including its timestamp, is discarded.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out member, AppHtml5InterfaceData, crmDbCommand);
                    // A positive apiStatus from the lookup means the member could not be resolved.
                    // Returning keeps the lookup's status and message and still closes the
                    // connection through finally.
                    if (AppInterfaceData.apiStatus > 0)
                        return;

                    vipId = member.vipId;
                    unionid = AppHtml5InterfaceData.unionid;

                    sqlBuilder.Length = 0;
                    sqlBuilder.Append("select A.YHQCODE,A.YHQMZ,A.FQSJ,B.BMQMC,B.PIC,A.STATUS from YHQCODE A,BMQDEF B");
                    // vipId is an int, so it is appended without quotes. Only code definitions
                    // whose BMQDEF.LX is 1 are included.
                    sqlBuilder.Append(" where A.BMQID = B.BMQID and B.LX = 1 and A.HYID=").Append(vipId);
                    // Codes are listed with the most recently issued (FQSJ) first.
                    sqlBuilder.Append(" order by A.FQSJ desc");

                    crmDbCommand.CommandText = sqlBuilder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + crmDbCommand.CommandText + "\r\n");

                    reader = crmDbCommand.ExecuteReader();

                    while (reader.Read())
                    {
                        WeChatCentExchangeRecord item = new WeChatCentExchangeRecord();
                        weChatCentExchangeRecord.Add(item);
                        // The shared record type is filled with a different set of fields here.
                        // exchangeCent carries the code's face value YHQMZ, and fqrq carries the
                        // issue time.
                        item.code = DbUtils.GetString(reader, 0);
                        item.exchangeCent = DbUtils.GetDouble(reader, 1);
                        item.fqrq = DbUtils.GetDateTime(reader, 2);
                        item.couponName = DbUtils.GetString(reader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        // Unlike the first method, the image path is stored as read, without
                        // building a URL.
                        item.img = DbUtils.GetString(reader, 4);
                        item.status = DbUtils.GetInt(reader, 5);

                    }
                    reader.Close();
                    crmDbCommand.Parameters.Clear();
                    #endregion
                }
                catch (Exception ex)
                {
                    tempInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = tempInfo;
                        logInfo = tempInfo + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = tempInfo;
                        logInfo = tempInfo + " " + ex.Message + " " + crmDbCommand.CommandText;
                    }

                    CrmPubUtils.WriteErrorLog("WeChatGetCentExchangeRecord:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logInfo + "\r\n");
                    return;
                }
            }
            finally
            {
                // Close runs on every path, including the early return after a failed member
                // lookup.
                crmDbConnection.Close();
            }
            // A successful read attaches the list even when it is empty, so a member with no codes
            // gets an empty list rather than an error.
            if (tempInfo.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = tempInfo;
            }
            else
                AppInterfaceData.data = weChatCentExchangeRecord;

        }
        #endregion
    }
}
