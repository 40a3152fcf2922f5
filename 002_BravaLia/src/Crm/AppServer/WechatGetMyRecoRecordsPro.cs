
/*
 * Looks up the members recommended by a given member and returns their phone numbers and times. It
 * opens the CRMDB connection and reads SJHM and GXSJ from HYK_GRXX for every HYID whose WX_HYKHYXX
 * row has TJRID equal to submitData.hyid. It then decrypts each non-empty phone number and places
 * the list in AppInterfaceData.data. A failure while opening or querying sets apiStatus to 1 with
 * a fixed message, writes the unionid and error to the error log, and returns without data. The
 * finally block closes the connection on every path.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Web;

using BFLogFactory;
using System.Text;
using BravaLia.Pub;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 微信个人帐户业务逻辑
    /// </summary>
    public class WechatGetMyRecoRecordsPro
    {
        /// <summary>
        /// 会员成功推荐记录
        /// </summary>
        public static void WeChatGetMyRecoRecords(out CrmAppInterface AppInterfaceData, WeChatGetMyRecoommand submitData,  AppHtml5Interface AppHtml5InterfaceData)
        {
            string Msg = string.Empty;
            string strErr = string.Empty;
            // The out parameter is created before any work, so every early return still hands the
            // caller a non-null object.
            AppInterfaceData = new CrmAppInterface();

            // Stamped before any database access, so failed responses carry a timestamp too.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);


            WeChatMyRecoPersonInfo result1 = new WeChatMyRecoPersonInfo();
            DbConnection crmConn = DbConnManager.GetDbConnection("CRMDB");
            // The command is created before the connection opens so that the first catch can read
            // its CommandText. At that point the text is still empty.
            DbCommand crmCmd = crmConn.CreateCommand();

            DbDataReader dr = null;
            StringBuilder strsql = new StringBuilder();

            try
            {
                try
                {
                    crmConn.Open();
                }
                catch (Exception ex)
                {
                    Msg = "微信服务处理出错";

                    // The database-exception branch logs only the message. Other exceptions also
                    // append the command text.
                    if (ex is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Msg;
                        strErr = Msg + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Msg;
                        strErr = Msg + " " + ex.Message +" "+ crmCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetMyRecoRecords:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErr + "\r\n");
                    return;
                }

                // The second try covers the query and decryption. Any exception from either one
                // ends the request with apiStatus 1 and no data.
                try
                {

                    #region 会员个人帐户-核心业务逻辑
                    if (result1.Persons == null)
                        result1.Persons = new List<RecoPerson>();

                    // Setting Length to 0 clears the builder so the query starts from empty text.
                    strsql.Length = 0;

                    // hyid is written into the SQL as its ToString form. For example, hyid 15
                    // gives "...where TJRID= 15)". No matching rows yield an empty list, not an
                    // error.
                    strsql.Append(" select SJHM,GXSJ from HYK_GRXX where HYID in (select HYID from WX_HYKHYXX where TJRID= " + submitData.hyid.ToString() + ")");

                    crmCmd.CommandText = strsql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + crmCmd.CommandText + "\r\n");//记录日志                
                    dr = crmCmd.ExecuteReader();


                    while (dr.Read())
                    {
                        RecoPerson recoperson = new RecoPerson();
                        // The object is added to the list before its fields are filled. Because
                        // the list holds a reference, the assignments below still show up in the
                        // list.
                        result1.Persons.Add(recoperson);

                        // Column 0 is SJHM (the stored phone) and column 1 is GXSJ, which becomes
                        // zcsj.
                        recoperson.mobile = DbUtils.GetString(dr, 0);
                        recoperson.zcsj= DbUtils.GetDateTime(dr, 1);
                    }

                    // The reader is closed and the parameters cleared before crmCmd is passed to
                    // DecSJHM, so the command no longer has an open reader attached.
                    dr.Close();
                    crmCmd.Parameters.Clear();
                    //如果有则解密手机号码
                    if (result1.Persons != null && result1.Persons.Count > 0)
                    {
                        for (int i = 0; i < result1.Persons.Count; i++)
                        {
                            // Null or empty phone values are left as they are and never passed to
                            // decryption.
                            if (!string.IsNullOrEmpty(result1.Persons[i].mobile))
                            {

                                // If decryption throws, the catch calls DecSJHM once more. A
                                // second throw escapes to the outer catch and fails the whole
                                // request, including records already decrypted.
                                try
                                {
                                    if (CrmAppServerPlatform.Config.IsBFCRM10)
                                    {
                                        result1.Persons[i].mobile = CrmEnCryptUtils.DecSJHM(result1.Persons[i].mobile, crmCmd);
                                    }
                                    else
                                    {
                                        result1.Persons[i].mobile = CrmEnCryptUtils.DecSJHM(result1.Persons[i].mobile, crmCmd);
                                    }

                                }
                                catch
                                {
                                    result1.Persons[i].mobile = CrmEnCryptUtils.DecSJHM(result1.Persons[i].mobile, crmCmd);
                                }

                            }

                        }

                    }

                    #endregion
                }
                catch (Exception ex)
                {
                    Msg = "微信服务处理出错";

                    if (ex is EVVONEX.Pub.MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Msg;
                        strErr = Msg + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Msg;
                        // Here CommandText holds the referral query, so the log shows the exact
                        // SQL that was running.
                        strErr = Msg + " " + ex.Message + " " + crmCmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetMyRecoRecords:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErr + "\r\n");
                    return;
                }
            }
            finally
            {
                // Runs on the early returns from both catch blocks as well as on success, so the
                // connection is always closed.
                crmConn.Close();
            }
            if (Msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = Msg;
            }
            // Reached only when neither catch returned, so data is set only after every phone
            // number has been processed.
            AppInterfaceData.data = result1;
        }
    }
}
