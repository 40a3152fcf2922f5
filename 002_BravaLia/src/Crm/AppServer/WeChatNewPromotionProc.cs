/*
 * Serves two promotion queries for a WeChat front end, and each one fills an out CrmAppInterface
 * whose timestamp is set first. WeChatGetNewPromotion lists the rows of MOBILE_NEWACTIVITY for one
 * publicid and sorts them into three groups by end date, measured against the date read through
 * the open command. WeChatGetNewPromotionDetail reads one activity by id, first its summary and
 * then its content rows. Both methods open a CRMDB connection, log each SQL text before running
 * it, and close the connection in a finally block. Any failure sets apiStatus to 1 and info to the
 * same fixed message, writes an error log entry that carries unionid, and returns before data is
 * assigned.
 */
using BravaLia.Pub;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVVONEX.Pub;
using System.Data.Common;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Data;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json.Serialization;
using System.Web.Configuration;
using System.Web;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Stateless: both methods are static and share nothing but the connection name and the error
    /// handling pattern.
    /// </summary>
    public class WeChatNewPromotionProc
    {
        /// <summary>
        /// Builds the grouped promotion list for AppHtml5InterfaceData.publicid. On success, data
        /// holds an AppNewPromotion with three groups in the order typeId 1, 2, 3, and each row
        /// read is placed in exactly one of them.
        /// </summary>
        public static void WeChatGetNewPromotion(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string strInfo = string.Empty;
            string strError = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            AppNewPromotion dataBack = null;

            // One connection and one command serve every statement in the method, and the outer
            // finally closes the connection even when a catch block returns.
            DbConnection cnn = DbConnManager.GetDbConnection("CRMDB"); ;
            DbCommand cmm = cnn.CreateCommand();
            DbDataReader dr = null;

            var strSQL = new StringBuilder();


            // The outer try exists only for its finally, so the connection is closed after an open
            // failure, after a query failure and after success alike.
            try
            {
            try
            {
                cnn.Open();
            }
            catch (Exception ex)
            {
                // An open failure ends the call here: data stays unassigned, and the caller sees
                // apiStatus 1 and the fixed info text.
                strInfo = "微信服务处理出错";
                // A MyDbException logs only its message, while any other exception also logs
                // cmm.CommandText as it stands, so the log can show the SQL that was running when
                // the exception was thrown.
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strInfo;
                    strError = strInfo + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strInfo;
                    strError = strInfo + " " + ex.Message + " " + cmm.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetNewPromotion:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strError + "\r\n");
                return;
            }
            try
            {
                // The time is read through cmm, so this must come after cnn.Open. Its Date part,
                // with the time cut off, is both the RQ1 bound and the day that each end date is
                // compared to, so the filter and the grouping use the same value.
                DateTime NowTime = DbUtils.GetDbServerTime(cmm);

                dataBack = new AppNewPromotion();
                dataBack.newPromotions = new List<AppNewPromotionType>();
                // Creates the three groups with typeId equal to the loop index, 1, 2 and 3. A row
                // is placed only if its iValid equals one of these ids.
                for (int i = 1; i < 4; i++)
                {
                    var typeObject = new AppNewPromotionType();
                    switch (i)
                    {
                        case 1:
                            typeObject.typeId = i;
                            typeObject.typeName = "当期活动";
                            break;
                        case 2:
                            typeObject.typeId = i;
                            typeObject.typeName = "往期回顾";
                            break;
                        case 3:
                            typeObject.typeId = i;
                            typeObject.typeName = "最后疯抢";
                            break;
                    }

                    dataBack.newPromotions.Add(typeObject);
                }

                if (dataBack.newPromotions != null && dataBack.newPromotions.Count > 0)
                {
                    strSQL.Length = 0;
                    strSQL.Append("select ACTID,ACTNAME,ACTIME,IMG,KSRQ,JSRQ from MOBILE_NEWACTIVITY ");
                    // PUBLICID and RQ1 are named in the SQL text here but get their values only
                    // later, after the text is set and logged.
                    DbUtils.SpellSqlParameter(cnn, strSQL, " where ", "PUBLICID", "=");

                    // The start compares against the server date with the time cut off. Only
                    // promotions whose start is on or before today are read, ended ones included,
                    // and only those not flagged by BJ_TY.
                    DbUtils.SpellSqlParameter(cnn, strSQL, " and ", "KSRQ", "<=", "RQ1");
                    strSQL.Append(" and BJ_TY = 0 ");
                    strSQL.Append(" order by INX ");

                    cmm.CommandText = strSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmm.CommandText + "\r\n");

                    DbUtils.AddIntInputParameterAndValue(cmm, "PUBLICID", Convert.ToString(AppHtml5InterfaceData.publicid));
                    DbUtils.AddDatetimeInputParameterAndValue(cmm, "RQ1", NowTime.Date);

                    // Rows arrive ordered by INX and are appended as they are read, so within each
                    // group the items keep that INX order.
                    dr = cmm.ExecuteReader();

                    int iCompare = 0;
                    int iValid = 0;

                    while (dr.Read())
                    {
                        // Columns 4 and 5 are KSRQ and JSRQ from the select list, and dttime2, the
                        // end date, is what chooses the group.
                        DateTime dttime1 = DbUtils.GetDateTime(dr, 4);
                        DateTime dttime2 = DbUtils.GetDateTime(dr, 5);

                        iValid = 0;
                        // Compares the end date with today. Later gives 1 (current), earlier gives
                        // 2 (past), and equal gives 3 (ending today). For example, an end date of
                        // tomorrow goes to group 1 and one of yesterday to group 2.
                        iCompare = dttime2.CompareTo(NowTime.Date);
                        if (iCompare > 0)
                        {
                            iValid = 1;
                        }
                        else if (iCompare < 0)
                        {
                            iValid = 2;
                        }
                        else
                        {
                            iValid = 3;
                        }

                        // Searches the groups for the one whose typeId equals iValid. The break
                        // stops the search at the first match, so a row is never added twice.
                        for (var j = 0; j < dataBack.newPromotions.Count; j++)
                        {
                            if (iValid == dataBack.newPromotions[j].typeId)
                            {
                                // promItems is created here only when the first row reaches this
                                // group.
                                if (dataBack.newPromotions[j].promItems == null)
                                    dataBack.newPromotions[j].promItems = new List<AppPromotionInfo>();
                                AppPromotionInfo bj = new AppPromotionInfo();
                                // The item is added before its fields are read. If a read throws,
                                // the catch returns without setting data, so the half-filled item
                                // never reaches the caller.
                                dataBack.newPromotions[j].promItems.Add(bj);

                                // Column 0 is ACTID, 1 is ACTNAME, 2 is ACTIME and 3 is IMG,
                                // matching the select list. The IMG path goes through
                                // ImageMakeBuildWildeUrl before it is stored.
                                bj.id = DbUtils.GetInt(dr, 0);
                                bj.title = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                bj.timeBrief = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                bj.imageUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 3));

                                break;
                            }

                        }
                    }

                    // Closing the reader and clearing the parameters leaves the command free for
                    // another statement.
                    dr.Close();
                    cmm.Parameters.Clear();

                }

            }
            catch (Exception ex)
            {
                strInfo = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strInfo;
                    strError = strInfo + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strInfo;
                    strError = strInfo + " " + ex.Message + " " + cmm.CommandText;
                }

                // The log entry is tagged with the method name and unionid. The return skips the
                // data assignment below, but the finally still closes the connection.
                CrmPubUtils.WriteErrorLog("WeChatGetNewPromotion:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strError + "\r\n");
                return;
            }
            }
            finally
            {
                cnn.Close();
            }

            if (strInfo.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = strInfo;
            }

            // Reached only on success, since every catch block returns first.
            AppInterfaceData.data = dataBack;
        }

        /// <summary>
        /// Reads activity condition.id from MOBILE_NEWACTIVITY in two passes on the same command:
        /// one summary row, then every content row ordered by INX.
        /// </summary>
        public static void WeChatGetNewPromotionDetail(out CrmAppInterface AppInterfaceData, WeChatConditionOfId condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string strInfo = string.Empty;
            string strError = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            AppPromotionDetail dataBack = null;

            DbConnection cnn = DbConnManager.GetDbConnection("CRMDB"); ;
            DbCommand cmm = cnn.CreateCommand();
            DbDataReader dr = null;

            var strSQL = new StringBuilder();


            try
            {
            try
            {
                cnn.Open();
            }
            catch (Exception ex)
            {
                strInfo = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strInfo;
                    strError = strInfo + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strInfo;
                    strError = strInfo + " " + ex.Message + " " + cmm.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetNewPromotionDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strError + "\r\n");
                return;
            }
            try
            {
                // dataBack is created before the queries, so an id that matches no rows still
                // yields a non-null detail object with its fields as constructed.
                dataBack = new AppPromotionDetail();

                /* 查询活动摘要*/
                {
                    strSQL.Length = 0;

                    strSQL.Append("select A.DESCRIBE,ACTIME,IMG from MOBILE_NEWACTIVITY A ");
                    DbUtils.SpellSqlParameter(cnn, strSQL, " where ", "ACTID", "=");
                    cmm.CommandText = strSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmm.CommandText + "\r\n");

                    DbUtils.AddIntInputParameterAndValue(cmm, "ACTID", condition.id.ToString());

                    dr = cmm.ExecuteReader();
                    // Only the first row is used for the summary. With no row, subTile, timeBrief
                    // and imageUrl keep their constructed values.
                    if (dr.Read())
                    {
                        dataBack.subTile = DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        dataBack.timeBrief = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        dataBack.imageUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 2));
                    }

                    // The reader must be closed before the next ExecuteReader on this connection,
                    // and the parameters must be cleared so the second query does not get ACTID
                    // added twice.
                    dr.Close();
                    cmm.Parameters.Clear();
                }

                /* 查询活动明细*/
                if (dataBack != null)
                {
                    strSQL.Length = 0;

                    // Selects ACTNAME and HDNR for the same ACTID, and each row becomes one title
                    // and detail pair.
                    strSQL.Append("select ACTNAME,HDNR from MOBILE_NEWACTIVITY ");
                    DbUtils.SpellSqlParameter(cnn, strSQL, " where ", "ACTID", "=");
                    strSQL.Append(" order by INX ");
                    cmm.CommandText = strSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmm.CommandText + "\r\n");

                    DbUtils.AddIntInputParameterAndValue(cmm, "ACTID", condition.id.ToString());


                    dr = cmm.ExecuteReader();
                    while (dr.Read())
                    {
                        // details is created only when a first content row exists.
                        if (dataBack.details == null)
                            dataBack.details = new List<AppPromotionContentDetail>();
                        AppPromotionContentDetail bj = new AppPromotionContentDetail();
                        dataBack.details.Add(bj);

                        // GetString is given 60 for the title and 2000 for the detail, where the
                        // summary fields used 200.
                        bj.title = DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                        bj.detail = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 2000);

                    }

                    dr.Close();
                    cmm.Parameters.Clear();


                }

            }
            catch (Exception ex)
            {
                // Same handling as the list method: apiStatus 1, the fixed info message, an error
                // log tagged WeChatGetNewPromotionDetail, and no data.
                strInfo = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strInfo;
                    strError = strInfo + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strInfo;
                    strError = strInfo + " " + ex.Message + " " + cmm.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetNewPromotionDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strError + "\r\n");
                return;
            }
            }
            finally
            {
                cnn.Close();
            }

            if (strInfo.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = strInfo;
            }

            // Reached only on success, after both readers have been closed.
            AppInterfaceData.data = dataBack;
        }
    }
}
