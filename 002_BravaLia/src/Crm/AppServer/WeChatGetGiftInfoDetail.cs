/*
 * Loads one gift record by id from HYK_JFFHLPXX and returns it as a WeChatGiftInfo inside a
 * CrmAppInterface reply. WeChatGetGiftInfo carries the requested id in.
 * WeChatGiftInfoProc.WeChatGetGiftInfoDetail opens the CRMDB connection, runs a single select,
 * copies ten columns into a WeChatGiftInfo and sets that object as the reply data. A failure to
 * open the connection or to run the query sets apiStatus to 1 with a fixed message, writes an
 * error log entry and returns without data. A finally block closes the connection on both the
 * success and the failure paths.
 */
using System;
using System.Data.Common;
using System.Text;
using EVVONEX.Pub;
using BravaLia.Pub;
using static BravaLia.Crm.AppServer.CrmAppServerPlatform;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 获取礼品详细信息
    /// </summary>
    public class WeChatGetGiftInfo
    {
        /// <summary>
        /// Appended as a plain integer to the where clause on LPID, so the default 0 is queried as
        /// LPID=0.
        /// </summary>
        public int giftId { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatGetGiftInfo()
        {
            giftId = 0;
        }
    }

    /// <summary>
    /// 礼品信息
    /// </summary>
    public class WeChatGiftInfo
    {
        /// <summary>
        /// Column mapping from the select: giftId=LPID, giftCode=LPDM, giftName=LPMC,
        /// giftFullName=LPQC, giftMoney=LPDJ, giftCent=LPJF, image=IMG, picture=PIC_URL,
        /// giftBrief=LPJS and changeCounts=DHCS.
        /// </summary>
        public int giftId { get; set; }

        public string giftName { get; set; }

        public string giftFullName { get; set; }

        public string giftCode { get; set; }

        public double giftMoney { get; set; }

        public double giftCent { get; set; }

        public string image { get; set; }

        public string picture { get; set; }

        public string giftBrief { get; set; }

        public int changeCounts { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatGiftInfo()
        {
            // These defaults are what the caller receives when no row matches. Strings are empty
            // and numbers are 0, so an unknown id yields a successful reply whose gift has giftId
            // 0.
            giftId = 0;
            giftName = string.Empty;
            giftFullName = string.Empty;
            giftCode = string.Empty;
            giftMoney = 0;
            giftCent = 0;
            image = string.Empty;
            picture = string.Empty;
            giftBrief = string.Empty;
            changeCounts = 0;
        }
    }

    /// <summary>
    /// Stateless static handler. Each call creates, opens and closes its own connection and
    /// command.
    /// </summary>
    public class WeChatGiftInfoProc
    {
        #region 获取礼品详细信息 WeChatGetGiftInfoDetail
        /// <summary>
        /// 获取礼品详细信息 WeChatGetGiftInfoDetail
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetGiftInfoDetail(out CrmAppInterface AppInterfaceData, WeChatGetGiftInfo condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            //定义操作结果变量
            string rtninfo = string.Empty;
            string ErrorInfo = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            // The timestamp is set before any database work, so error replies carry it too.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);

            WeChatGiftInfo theData = new WeChatGiftInfo();

            //定义总记录

            int totalCounts = 0;
            string unionid = string.Empty;
            //尝试打开数据库
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbcmd = conn.CreateCommand();
            DbDataReader myreader = null;

            //定义SQL语句拼接变量
            StringBuilder myBuilder = new StringBuilder();
            try
            {
                try
                {

                    // Opening has its own try block, so a connection failure is logged and
                    // returned before any SQL is built.
                    conn.Open();
                }
                catch (Exception ex)
                {
                    rtninfo = "微信服务处理出错";
                    // A MyDbException is logged with its message only. Any other exception also
                    // logs dbcmd.CommandText, which this method has not yet assigned at this
                    // point.
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = rtninfo;
                        ErrorInfo = rtninfo + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = rtninfo;
                        ErrorInfo = rtninfo + " " + ex.Message + " " + dbcmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetGiftInfoDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + ErrorInfo + "\r\n");
                    // Returning here skips the code after the finally block, so the reply has
                    // apiStatus 1 and no data; the finally block still closes the connection.
                    return;
                }

                try
                {
                    //获取去条件数据
                    unionid = AppHtml5InterfaceData.unionid;
                    int ii_LPID = condition.giftId;

                    myBuilder.Length = 0;
                    myBuilder.Append(" select B.LPID,B.LPDM,B.LPMC,B.LPQC,B.LPDJ,B.LPJF,B.IMG,B.PIC_URL,B.LPJS,B.DHCS");
                    myBuilder.Append(" from HYK_JFFHLPXX B");
                    // If several rows share the LPID, only the first one read is used.
                    myBuilder.Append(" where B.LPID=" + ii_LPID);
                    dbcmd.CommandText = myBuilder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbcmd.CommandText + "\r\n");
                    myreader = dbcmd.ExecuteReader();
                    if (myreader.Read())
                    {
                        theData.giftId = DbUtils.GetInt(myreader, 0);
                        // Each string column is read with its own length argument (20 for the
                        // code, 200 for names and image paths, 10000 for the brief), together with
                        // Config.DbCharSetIsNotChinese.
                        theData.giftCode = DbUtils.GetString(myreader, 1, Config.DbCharSetIsNotChinese, 20);
                        theData.giftName = DbUtils.GetString(myreader, 2, Config.DbCharSetIsNotChinese, 200);
                        theData.giftFullName = DbUtils.GetString(myreader, 3, Config.DbCharSetIsNotChinese, 200);
                        theData.giftMoney = DbUtils.GetDouble(myreader, 4);
                        theData.giftCent = DbUtils.GetDouble(myreader, 5);
                        theData.image = DbUtils.GetString(myreader, 6, Config.DbCharSetIsNotChinese, 200);
                        theData.picture = DbUtils.GetString(myreader, 7, Config.DbCharSetIsNotChinese, 200);
                        theData.giftBrief = DbUtils.GetString(myreader, 8, Config.DbCharSetIsNotChinese, 10000);
                        theData.changeCounts = DbUtils.GetInt(myreader, 9);
                    }

                    myreader.Close();

                }

                catch (Exception ex)
                {
                    rtninfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = rtninfo;
                        ErrorInfo = rtninfo + " " + ex.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = rtninfo;
                        ErrorInfo = rtninfo + " " + ex.Message + " " + dbcmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetGiftInfoDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + ErrorInfo + "\r\n");
                    return;
                }
            }
            finally
            {
                // Runs after success and after both error returns, so the connection is always
                // released once the outer try is entered.
                conn.Close();
            }
            // On the success path the filled gift, or the defaults when no row matched, becomes
            // the reply data.
            if (rtninfo.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = rtninfo;
            }
            else AppInterfaceData.data = (WeChatGiftInfo)theData;
        }
        #endregion
    }
}
