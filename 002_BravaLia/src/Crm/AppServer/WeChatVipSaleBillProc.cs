/*
 * Builds the member-facing purchase and account answers for the WeChat and app front ends. These
 * are sale lists by month or by date range, one sale's detail with its article and payment lines,
 * a monthly account summary of points and spending, and order queries handed on to a mid-platform
 * service. Each request method opens a CRMDB connection and resolves the caller to a member
 * through PromProc.FindVipBaseInformation. It then reads through ICrmBLL, BFPLATZTProc or SQL
 * built here and puts the result in the data field of the CrmAppInterface returned as an out
 * argument. On failure it sets apiStatus to 1 with a fixed message, logs the cause and closes the
 * connection in a finally block. WeekOfMonth is the shared helper that fills the weekOfMonth field
 * of sale rows.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using EVVONEX.Pub;
using BravaLia.Pub;
using BravaLia.ZT.TelvoTix;
namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 消费记录类
    /// </summary>
    public class WeChatVipSaleBillProc
    {
        /// <summary>
        /// 获取消费记录
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetVipSaleBill(out CrmAppInterface AppInterfaceData, WeChatConditionOfYearMonth condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // errmsg holds the text shown to the client, including any error text returned by the
            // BLL call, while errlogmsg holds the longer text written to the error log; a
            // non-empty errmsg at the end marks the response as failed.
            string errmsg = string.Empty,errlogmsg=string.Empty;
            // The response object is created before anything can fail, so the connection catch
            // below always has an object to mark with apiStatus and info.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            ///*  输出数据定义 */
            List<AppVipCardSaleBillItem> data = new List<AppVipCardSaleBillItem>();
            int vipId = 0;
            ///*=============================打开数据库============================================*/
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbCmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sb = new StringBuilder();

            try
            {
                conn.Open();
            }
            catch (System.Exception ex)
            {
                errmsg = "微信服务处理出错";
                // MyDbException messages are logged on their own; for any other exception the
                // command's current SQL text is appended as well.
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    errlogmsg = errmsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    errlogmsg = errmsg + " " + ex.Message + " " + dbCmd.CommandText;
                }
                // The log line names the method and the caller's unionid, so entries can be traced
                // per user; returning here leaves the data field unassigned.
                CrmPubUtils.WriteErrorLog("WeChatGetVipSaleBill:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + errlogmsg + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo info = null;
                // AppInterfaceData is an out argument of this call, so the object created above is
                // replaced by the one FindVipBaseInformation assigns, and every later status, info
                // and data write goes onto that new object.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out info, AppHtml5InterfaceData, dbCmd);
                // A positive apiStatus means the member could not be resolved; returning inside
                // the try still runs the finally block, so the connection closes and the lookup's
                // own status and message reach the caller unchanged.
                if (AppInterfaceData.apiStatus > 0)
                {
                    return;
                }
                vipId = info.vipId;
                // condition.yearmonth must be at least six characters in yyyyMM form: the first
                // four become the year, the next two the month, and day 01 is appended. Shorter
                // text makes Substring throw, and the catch below turns that into the generic
                // failure response.
                DateTime yearmonth = FormatUtils.ParseDateString(condition.yearmonth.Substring(0, 4) + "-" + condition.yearmonth.Substring(4, 2) + "-01");
                // The range end is the first day of the following month; AddMonths rolls a
                // December start into January of the next year, so the window always spans exactly
                // one calendar month.
                DateTime nextvm = yearmonth.AddMonths(1);
                ICrmBLL myBll = new ICrmBLL();
                Crm_GetSale_P parm = new Crm_GetSale_P();
                List<Crm_SaleRecordInfo> saleinfo = null;
                errmsg = string.Empty;
                parm.vipId = vipId;
                // Both bounds reach the BLL as yyyy-MM-dd text. Store and POS are left empty and
                // billId is 0 here, whereas WeChatGetSaleDetail passes the requested bill id in
                // billId.
                parm.time_Begin = yearmonth.ToString("yyyy-MM-dd");
                parm.time_End = nextvm.ToString("yyyy-MM-dd");
                parm.storeCode = string.Empty;
                parm.posId = string.Empty;
                parm.billId = 0;
                // GetVipSaleDetailRecords returns the member's sales with their article lines
                // already attached in items; its error text lands in errmsg and is checked only
                // after the connection has closed.
                bool bRead = myBll.GetVipSaleDetailRecords(parm, out saleinfo, out errmsg);
                // A false result, a null list or an empty list all leave data empty, and data is
                // still attached at the end, so the client receives an empty list rather than
                // null.
                if (bRead && saleinfo != null && saleinfo.Count > 0)
                {
                    for (int i = 0; i < saleinfo.Count; i++)
                    {
                        // Each row is added to data before its fields are filled; the list holds
                        // the reference, so the values set afterwards appear in the response.
                        AppVipCardSaleBillItem row = new AppVipCardSaleBillItem();
                        data.Add(row);
                        row.id = saleinfo[i].orderId;
                        row.billId = saleinfo[i].billId.ToString();
                        row.posId = saleinfo[i].posId;
                        row.storeName = saleinfo[i].storeName;
                        row.timeShopping = saleinfo[i].saleTime;
                        // saleTime arrives as text and is parsed back with DateTime.Parse under
                        // the current culture only to get the week number; text that does not
                        // parse throws, and the catch then reports the generic failure for the
                        // whole request.
                        row.weekOfMonth = WeekOfMonth(DateTime.Parse(saleinfo[i].saleTime).Date, 1);
                        // Money and points are sent as two-decimal text, so 12.5 becomes "12.50".
                        row.totalMoney = saleinfo[i].saleMoney.ToString("f2");
                        row.totalCent = saleinfo[i].gainedCent.ToString("f2");
                        // articleItems stays null for a sale without lines, so clients must treat
                        // a missing list as no lines.
                        if (saleinfo[i].items != null && saleinfo[i].items.Count > 0)
                        {
                            row.articleItems = new List<AppSaleArticleItem>();
                            for (int j = 0; j < saleinfo[i].items.Count; j++)
                            {
                                AppSaleArticleItem itm = new AppSaleArticleItem();
                                row.articleItems.Add(itm);
                                itm.inx = saleinfo[i].items[j].inx;
                                itm.articleName = saleinfo[i].items[j].articleName;
                                itm.quantity = saleinfo[i].items[j].saleNum.ToString("f2");
                                itm.saleMoney = saleinfo[i].items[j].saleMoney.ToString("f2");
                                itm.gainCent = saleinfo[i].items[j].gainedCent.ToString("f2");
                                // brandName is filled from the line's deptName.
                                itm.brandName = saleinfo[i].items[j].deptName;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                errmsg = "微信服务处理出错";
                // Same reporting as the connection catch: a fixed client message, and the SQL text
                // is logged only for exceptions other than MyDbException.
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    errlogmsg = errmsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    errlogmsg = errmsg + " " + ex.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetVipSaleBill:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + errlogmsg + "\r\n");
                return;
            }
            finally
            {
                // The finally block runs on every exit from the try, including the early return
                // after a failed member lookup, so the connection is closed in all those cases.
                conn.Close();
            }
            // Only the BLL call can leave errmsg non-empty here, because each catch that sets it
            // returns first; the list is still attached, so a failed status may carry an empty or
            // partial list.
            if (errmsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
            }
            AppInterfaceData.data = data;
        }


        /// <summary>
        /// 消费详情
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetSaleDetail(out CrmAppInterface AppInterfaceData, WeChatConditionMonth condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string errmsg = string.Empty, errlogmsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            ///*  输出数据定义 */
            List<WeChatGetSaleDetail> data = new List<WeChatGetSaleDetail>();
            // vipId and cardId are captured inside the try so they survive the connection close
            // and can be copied onto every output row.
            int vipId=0;
            string cardId = string.Empty;
            ///*=============================打开数据库============================================*/
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbCmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sb = new StringBuilder();
            DateTime bm = DateTime.MinValue, em = DateTime.MaxValue;
            string  vipTypeName = string.Empty;
            // sysDate starts as the local clock but is replaced by the database server time inside
            // the try, so the look-back window follows the server's clock.
            DateTime sysDate = DateTime.Now;
           
            try
            {
                conn.Open();
            }
            catch (System.Exception ex)
            {
                errmsg = "微信服务处理出错";
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    errlogmsg = errmsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    errlogmsg = errmsg + " " + ex.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetSaleDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + errlogmsg + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo info = null;
                // As in the other methods, this out call replaces AppInterfaceData; a positive
                // apiStatus from it returns at once, and the finally block closes the connection.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out info, AppHtml5InterfaceData, dbCmd);
                if (AppInterfaceData.apiStatus > 0)
                {
                    return;
                }
                vipId = info.vipId;
                cardId = info.cardCode;
                int vipType = info.vipType;
                vipTypeName = info.vipTypeName;
                // Reading the server time is the last use of the connection in this method; the
                // sale query below goes through ICrmBLL after the close.
                sysDate = BravaLia.Pub.DbUtils.GetDbServerTime(dbCmd);

			}
            catch (System.Exception ex)
            {
                errmsg = "微信服务处理出错";
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    errlogmsg = errmsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    errlogmsg = errmsg + " " + ex.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetSaleDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + errlogmsg + "\r\n");
                return;
            }
            finally
            {
                // Because the connection closes here, before the BLL call, GetVipSaleDetailRecords
                // has to work without it.
                conn.Close();
            }
            // This block sits outside any try, so an exception from GetVipSaleDetailRecords or
            // from the row copying propagates to the caller instead of being logged and turned
            // into apiStatus 1.
            if (errmsg.Length <= 0)
            {
                ICrmBLL myBll = new ICrmBLL();
                Crm_GetSale_P parm = new Crm_GetSale_P();
                List<Crm_SaleRecordInfo> saleinfo = null;
                errmsg = string.Empty;
                int saleBillid = condition.saleBillId;
                int months = condition.months;
                // months counts back from the server date: with months = 3 the window starts at
                // midnight three calendar months earlier, and 0 starts at today's midnight;
                // AddMonths clamps the day, so the 31st of a month moved into a 30-day month lands
                // on the 30th.
                bm = sysDate.AddMonths(-months).Date;
                // em is midnight at the start of the next day, so the whole of the server's
                // current day lies before it.
                em = sysDate.Date.AddDays(1);
                parm.vipId = vipId;
                parm.time_Begin = bm.ToString("yyyy-MM-dd");
                parm.time_End = em.ToString("yyyy-MM-dd");
                parm.storeCode = string.Empty;
                parm.posId = string.Empty;
                // The requested bill id is passed to the BLL together with the member and date
                // window; the local copies saleBillid and months only mirror condition.
                parm.billId = condition.saleBillId;
                bool bRead = myBll.GetVipSaleDetailRecords(parm, out saleinfo, out errmsg);
                if (bRead && saleinfo != null && saleinfo.Count > 0)
                {
                    for (int i = 0; i < saleinfo.Count; i++)
                    {
                        WeChatGetSaleDetail row = new WeChatGetSaleDetail();
                        data.Add(row);
                        // saleBillId takes the BLL's orderId and billId the bill number, matching
                        // how the month list fills id and billId.
                        row.saleBillId = saleinfo[i].orderId;
                        row.billId = saleinfo[i].billId;
                        row.posId = saleinfo[i].posId;
                        row.storeName = saleinfo[i].storeName;
                        row.saleTime = saleinfo[i].saleTime;
                        // Unlike the month list, amounts, points and quantity are copied as
                        // numbers without text formatting.
                        row.saleMoney = saleinfo[i].saleMoney;
                        row.cent = saleinfo[i].gainedCent;
                        row.quantity = saleinfo[i].saleNum;
                        row.vipId = vipId;
                        // vipNo comes from the card code of the member lookup, and vipTypeName is
                        // the same for every row; cashier is always empty.
                        row.vipNo = cardId;
                        row.storeId = saleinfo[i].storeId;
                        row.vipTypeName = vipTypeName;
                        row.cashier = string.Empty;
                        row.discount = saleinfo[i].discount;
                        if (saleinfo[i].items != null && saleinfo[i].items.Count > 0)
                        {
                            row.ArticleItem = new List<SaleArticleItem>();
                            for (int j = 0; j < saleinfo[i].items.Count; j++)
                            {
                                SaleArticleItem itm = new SaleArticleItem();
                                row.ArticleItem.Add(itm);
                                // articlecode is the line index converted to text, and totalMoney
                                // and saleMoney both take the line's saleMoney, so the two are
                                // always equal here.
                                itm.articlecode = saleinfo[i].items[j].inx.ToString();
                                itm.articleName = saleinfo[i].items[j].articleName;
                                itm.quantity = saleinfo[i].items[j].saleNum;
                                itm.totalMoney = saleinfo[i].items[j].saleMoney;
                                itm.discount = saleinfo[i].items[j].discount;
                                itm.saleMoney = saleinfo[i].items[j].saleMoney;
                            }
                        }
                    }
                }
            }
            // errmsg can only be non-empty here through the BLL call; the data list is attached
            // either way.
            if (errmsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
            }
            AppInterfaceData.data = data;
        }


        /// <summary>
        /// 我的账户
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        /// <param name="condition"></param>
        public static void WeChatGetMyAccountInfo(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData, WeChatConditionOfYearMonth condition)
        {
            string errmsg = string.Empty, errlogmsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            ///*  输出数据定义 */
            List<AppVipCardSaleBillItem> saleResult = new List<AppVipCardSaleBillItem>();
            // The payload is one WeChatServerMyAccount object filled step by step by five queries
            // that share one command, one reader variable and one StringBuilder.
            WeChatServerMyAccount data = new WeChatServerMyAccount();

            ///*=============================打开数据库============================================*/
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbCmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sb = new StringBuilder();

            try
            {
                conn.Open();
            }
            catch (System.Exception ex)
            {
                errmsg = "微信服务处理出错";
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    errlogmsg = errmsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    errlogmsg = errmsg + " " + ex.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetVipSaleBill:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + errlogmsg + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo info = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out info, AppHtml5InterfaceData, dbCmd);
                if (AppInterfaceData.apiStatus > 0)
                {
                    return;
                }
                data.vipId = info.vipId;
                data.vipType = info.vipType;
                // validdate keeps only the date part of the card's validTime, formatted through
                // FormatUtils.DateToString.
                data.validdate = FormatUtils.DateToString(info.validTime.Date);
                data.vipCard = info.cardCode;
                // Each query starts by resetting sb.Length to 0 and clearing dbCmd.Parameters,
                // because the command object is reused throughout and later queries add parameters
                // under the same names.
                sb.Length = 0;
                sb.Append("select a.HYKNAME ");
                sb.Append(" from HYKDEF A ");
                // The card type number is appended as an integer literal; the first matching
                // HYKDEF row gives vipTypeName, cut by GetString to 100 according to the
                // configured character-set flag.
                sb.Append(" where a.hyktype = ").Append(data.vipType);
                dbCmd.CommandText = sb.ToString();
                // Each statement is written to the SQL log with the time before it runs; parameter
                // values are added after logging, so only placeholders appear in the logged text.
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                reader = dbCmd.ExecuteReader();
                if (reader.Read())
                {
                    data.vipTypeName = BravaLia.Pub.DbUtils.GetString(reader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                }
                // Each reader is closed before the same command executes again on the same
                // connection.
                reader.Close();
                sb.Length = 0;
                dbCmd.Parameters.Clear();

                // GetIsNullFuncName supplies the null-substitute function for the connected
                // database, so a null WCLJF reads as 0; BNXFJE has no such wrapper.
                sb.Append(" select ").Append(CyDbSystem.GetIsNullFuncName(conn)).Append("(WCLJF,0) WCLJF,BNXFJE from HYK_JFZH where HYID=").Append(data.vipId);
                dbCmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                reader = dbCmd.ExecuteReader();
                // If the member has no HYK_JFZH row, point and sellMoney keep their initial
                // values; WCLJF is read at index 0 and BNXFJE at index 1.
                if (reader.Read())
                {
                    data.point = DbUtils.GetDouble(reader, 0);
                    data.sellMoney = DbUtils.GetDouble(reader, 1);
                }
                reader.Close();
                sb.Length = 0;
                dbCmd.Parameters.Clear();
                // i counts the store groups read so far and only drives the colour index below.
                int i = 0;
                data.storePointDetail = new List<WeChatServerStorePoint>();
                sb.Length = 0;
                dbCmd.Parameters.Clear();
                // Points are summed per store group through MDDY_GXSH, restricted to the member's
                // card type, and grouped by GXSHDM and GXSHMC; only the name at column 2 and the
                // sum at column 0 are copied.
                sb.Append("select sum(a.WCLJF),b.GXSHDM,b.GXSHMC from HYK_MDJF a,GXSHXXDY B ,MDDY_GXSH C where A.MDID = C.MDID and C.GXSHDM = B.GXSHDM");
                sb.Append(" and a.HYID = ").Append(data.vipId);
                sb.Append(" and c.HYKTYPE = ").Append(data.vipType);
                sb.Append(" group by b.GXSHDM,b.GXSHMC");
                dbCmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                reader = dbCmd.ExecuteReader();
                while (reader.Read())
                {
                    WeChatServerStorePoint storePoint = new WeChatServerStorePoint();
                    // The fifth group gets inx 0 again after 0, 1, 2 and 3.
                    storePoint.inx = i % 4; //总共四种不同的颜色
                    // Math.Round without a mode rounds halves to even, so a sum of 2.5 shows as 2
                    // and 3.5 as 4.
                    storePoint.storePoint = Math.Round(BravaLia.Pub.DbUtils.GetDouble(reader, 0)); //取整数
                    storePoint.storeName = BravaLia.Pub.DbUtils.GetString(reader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    data.storePointDetail.Add(storePoint);
                    i++;
                }
                reader.Close();
                //挑出开始的那天和结束的那天。
                DateTime yearmonth = FormatUtils.ParseDateString(condition.yearmonth.Substring(0, 4)+"-" + condition.yearmonth.Substring(4,2)+"-01");
                // yearmonth uses the same six-character yyyyMM parsing as WeChatGetVipSaleBill,
                // and nextvm is the first day of the next month; together they bound both the
                // spending and the point-change queries as a range that includes the start and
                // excludes the end.
                DateTime nextvm = yearmonth.AddMonths(1);
                sb.Length = 0;
                dbCmd.Parameters.Clear();
                data.monthSaleDetail = new List<WeChatServerMonthSale>();
                // The third column is the two-digit month taken from the yyyy-mm-dd text (for
                // example "03"). Because the range covers one month, the grouping yields at most
                // one row per member.
                string toChar = BravaLia.Pub.DbUtils.GetDbSystemName(conn) == "MYSQL" ? "date_format(xfsj,'%Y-%m-%d')" : "to_char(xfsj,'yyyy-mm-dd')";
                sb.Append("select sum(a.JE),a.HYID,substr(" + toChar + ",6,2) ");
                sb.Append(" from HYXFJL A ");
                sb.Append(" where a.HYID = ").Append(data.vipId);
                // Each placeholder is added only when its bound is later than DateTime.MinValue,
                // and the parameters below use the same tests, so RQ1 and RQ2 exist exactly when
                // the SQL refers to them.
                if (yearmonth.CompareTo(DateTime.MinValue) > 0)
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sb, " and ", "a.XFSJ", ">=", "RQ1");
                if (nextvm.CompareTo(DateTime.MinValue) > 0)
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sb, " and ", "a.XFSJ", "<", "RQ2");
                // Grouping and ordering repeat the whole substr expression because the month
                // column in the select has no alias.
                sb.Append(" group by a.HYID,substr(" + toChar + ",6,2)");
                sb.Append(" order by substr(" + toChar + ",6,2)");
                dbCmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                // Parameters are attached after CommandText is set and logged; their names must
                // match the ones SpellSqlParameter wrote into the text.
                if (yearmonth.CompareTo(DateTime.MinValue) > 0)
                    BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "RQ1", yearmonth);
                if (nextvm.CompareTo(DateTime.MinValue) > 0)
                    BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "RQ2", nextvm);
               
                reader = dbCmd.ExecuteReader();
                while (reader.Read())
                {
                    WeChatServerMonthSale monthSale = new WeChatServerMonthSale();
                    // Spending is sent as two-decimal text, and month is the two-character month
                    // from the third column; HYID at index 1 is not copied.
                    monthSale.sellMoney = DbUtils.GetDouble(reader, 0).ToString("f2");
                    monthSale.month = DbUtils.GetString(reader, 2);
                    data.monthSaleDetail.Add(monthSale);
                }
                reader.Close();
                sb.Length = 0;
                // Clearing is required here because the next query adds RQ1 and RQ2 again; keeping
                // the old ones would give the command duplicate parameter names.
                dbCmd.Parameters.Clear();
                data.monthPointDetail = new List<WeChatServerMonthPointChange>();
                // Point changes for the month come from HYK_JFBDJLMX joined to MDDY on the store
                // in CZMD, newest first; WCLJFBD at index 5 is the signed change.
                sb.Append("select a.HYID, a.CLSJ,a.CLLX,a.CZMD,b.MDMC,a.WCLJFBD");
                sb.Append(" from HYK_JFBDJLMX A, MDDY B ");
                sb.Append(" where a.CZMD = b.MDID and a.HYID = ").Append(data.vipId);
                if (yearmonth.CompareTo(DateTime.MinValue) > 0)
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sb, " and ", "a.CLSJ", ">=", "RQ1");
                if (nextvm.CompareTo(DateTime.MinValue) > 0)
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sb, " and ", "a.CLSJ", "<", "RQ2");
                sb.Append(" order by a.CLSJ desc");
                dbCmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                if (yearmonth.CompareTo(DateTime.MinValue) > 0)
                    BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "RQ1", yearmonth.Date);
                if (nextvm.CompareTo(DateTime.MinValue) > 0)
                    BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "RQ2", nextvm.Date);

                reader = dbCmd.ExecuteReader();
                while (reader.Read())
                {
                    WeChatServerMonthPointChange monthPoint = new WeChatServerMonthPointChange();
                    // A CrmPubUtils instance is created per row only to call
                    // typeHYK_JFBDCLLXStatName, which receives the change type as text and returns
                    // the name stored in cllxname.
                    CrmPubUtils pubutil = new CrmPubUtils();
                    // xfsj holds the change time CLSJ formatted by FormatUtils.DatetimeToString.
                    monthPoint.xfsj = FormatUtils.DatetimeToString(BravaLia.Pub.DbUtils.GetDateTime(reader, 1));
                    monthPoint.cllx = BravaLia.Pub.DbUtils.GetInt(reader, 2);
                    monthPoint.cllxname = pubutil.typeHYK_JFBDCLLXStatName(monthPoint.cllx.ToString());
                    monthPoint.mdid = BravaLia.Pub.DbUtils.GetInt(reader, 3);
                    monthPoint.mdmc = BravaLia.Pub.DbUtils.GetString(reader, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                    monthPoint.point = BravaLia.Pub.DbUtils.GetDouble(reader, 5);
                    // Zero and positive changes count as earned: 0 shows as "+0" and adds nothing,
                    // and 30.5 shows as "+30.5" and raises monthgetpoint by 30.5.
                    if(monthPoint.point >= 0)
                    {
                        monthPoint.pointdetail = "+" + monthPoint.point.ToString();
                        data.monthgetpoint += monthPoint.point;
                    }
                    // Negative changes show a minus sign before the absolute value, so -30 becomes
                    // "-30", and monthuespoint adds the negative value itself, so uses of -30 and
                    // -20 leave it at -50.
                    if (monthPoint.point < 0)
                    {
                        monthPoint.pointdetail = "-" + (monthPoint.point * -1).ToString();
                        data.monthuespoint += monthPoint.point;
                    }    
                    data.monthPointDetail.Add(monthPoint);
                }
            }
            catch (System.Exception ex)
            {
                errmsg = "微信服务处理出错";
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    errlogmsg = errmsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    errlogmsg = errmsg + " " + ex.Message + " " + dbCmd.CommandText;
                }
                // Log entries from this method carry the WeChatGetVipSaleBill label rather than
                // their own method name.
                CrmPubUtils.WriteErrorLog("WeChatGetVipSaleBill:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + errlogmsg + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }
            if (errmsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
            }
            // The account object is attached even if some lists stayed empty because their queries
            // found no rows.
            AppInterfaceData.data = data;
        }

        /// <summary>
        /// Returns the 1-based week of the month in which day falls, with weeks starting on Monday
        /// when WeekStart is 1; every call in this file passes 1, and any value other than 1 or 2
        /// returns 0.
        /// </summary>
        public static int WeekOfMonth(DateTime day, int WeekStart)    //参数 WeekStart 代表星期几：1、星期一，2、星期日  
        {
            DateTime temp;
            // The first day of the month is rebuilt by formatting year-month-1 as text and parsing
            // it with Convert.ToDateTime, so it relies on the current culture accepting that form.
            temp = Convert.ToDateTime(day.Date.Year.ToString() + "-" + day.Date.Month.ToString() + "-" + 1.ToString());  //取得月份的第一天

            // DayOfWeek numbers Sunday as 0 and Monday to Saturday as 1 to 6.
            int weekday = (int)temp.Date.DayOfWeek;

            // Moving Sunday to 7 gives a Monday-based 1 to 7 scale, so weekday - 1 is the number
            // of days of the first week that belong to the previous month.
            if (weekday == 0)
            {
                weekday = 7;
            }
            if (WeekStart == 1)
            {
                // For a month whose first day is a Wednesday, weekday is 3: day 1 gives (1 + 3 -
                // 2) / 7 + 1 = 1, Sunday day 5 gives 6 / 7 + 1 = 1, and Monday day 6 gives 7 / 7 +
                // 1 = 2, with integer division doing the flooring.
                return (day.Date.Day + weekday - 2) / 7 + 1;
            }
            else if (WeekStart == 2)
            {
                // Traced with the same Wednesday start, day 4, a Saturday, gives (4 + 3 - 1) / 7 =
                // 0, and day 5, a Sunday, gives 7 / 7 = 1.
                return (day.Date.Day + weekday - 1) / 7;
            }

            return 0;
        }

        /// <summary>
        /// 根据销售单取消费详情
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetVipSaleBillDetail(out CrmAppInterface AppInterfaceData, WeChatSellBillDetail condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string errmsg = string.Empty, errlogmsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            ///*  输出数据定义 */
            AppVipCardSaleBillItem data = new AppVipCardSaleBillItem();
            int vipId = 0;
            int vipType=0;
            ///*=============================打开数据库============================================*/
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbCmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sb = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (System.Exception ex)
            {
                errmsg = "微信服务处理出错";
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    errlogmsg = errmsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    errlogmsg = errmsg + " " + ex.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetVipSaleBill:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + errlogmsg + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo info = null;
                // As elsewhere, this out call replaces AppInterfaceData, and a failed lookup
                // returns through the finally block without data.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out info, AppHtml5InterfaceData, dbCmd);
                if (AppInterfaceData.apiStatus > 0)
                {
                    return;
                }
                vipId = info.vipId;
                vipType = info.vipType;
                data.cardcode = info.cardCode;
                sb.Length = 0;
                // If the member has no HYK_JFZH row, point keeps its initial value; the member id
                // is appended as an integer literal.
                sb.Append("select WCLJF from HYK_JFZH where HYID = ").Append(vipId);
                dbCmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                reader = dbCmd.ExecuteReader();
                if (reader.Read())
                {
                    data.point = DbUtils.GetDouble(reader, 0);
                }
                reader.Close();
                dbCmd.Parameters.Clear();
                sb.Length = 0;
                sb.Append("select HYKNAME from HYKDEF where HYKTYPE = ").Append(vipType);
                dbCmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                reader = dbCmd.ExecuteReader();
                if (reader.Read())
                {
                    // The card type name is cut to 200 here, against 100 in
                    // WeChatGetMyAccountInfo.
                    data.vipTypeName = BravaLia.Pub.DbUtils.GetString(reader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                }
                reader.Close();
                dbCmd.Parameters.Clear();
                sb.Length = 0;
                // The header is looked up in HYK_XFJL by the requested xfjlid and must also belong
                // to this member and have STATUS 1; only the first row read is used.
                sb.Append("select a.XFJLID,a.JLBH,a.SKTNO,b.MDMC,a.XFSJ,a.JE,a.JF ");
                sb.Append(" from HYK_XFJL a,MDDY b where a.MDID = b.MDID  ");
                sb.Append(" and a.HYID = ").Append(vipId);
                sb.Append(" and a.XFJLID = ").Append(condition.xfjlid);
                sb.Append(" and a.STATUS = 1 ");
                sb.Append(" order by a.XFSJ desc ");
                dbCmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                reader = dbCmd.ExecuteReader();
                if (reader.Read())
                {
                    data.id = BravaLia.Pub.DbUtils.GetInt(reader, 0);
                    data.billId = BravaLia.Pub.DbUtils.GetInt(reader, 1).ToString();
                    data.posId = BravaLia.Pub.DbUtils.GetString(reader, 2);
                    data.storeName = BravaLia.Pub.DbUtils.GetString(reader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
                    data.timeShopping = FormatUtils.DatetimeToString(BravaLia.Pub.DbUtils.GetDateTime(reader, 4));
                    // The week number comes from the same XFSJ value, date part only.
                    data.weekOfMonth = WeekOfMonth(BravaLia.Pub.DbUtils.GetDateTime(reader, 4).Date, 1);
                    data.totalMoney = BravaLia.Pub.DbUtils.GetDouble(reader, 5).ToString("f2");
                    // Points are formatted with no decimals here, so 12.4 becomes "12", while the
                    // list methods use two decimals.
                    data.totalCent = BravaLia.Pub.DbUtils.GetDouble(reader, 6).ToString("f0");
                }
                reader.Close();
                dbCmd.Parameters.Clear();
                sb.Length = 0;
                // Article lines join SHSPXX for the product name and SHSPSB for the SBMC shown as
                // brandName; the exists clause returns lines only when the sale in HYK_XFJL
                // belongs to this member, whatever its STATUS.
                sb.Append("select a.XFJLID,a.INX,b.SPMC,c.SBMC,a.XSSL,a.XSJE,a.JF ");
                sb.Append(" from HYK_XFJL_SP a,SHSPXX b,SHSPSB c ");
                sb.Append(" where a.SHSPID = b.SHSPID ");
                sb.Append(" and b.SHSBID = c.SHSBID ");
                sb.Append(" and a.XFJLID = ").Append(condition.xfjlid);
                sb.Append(" and exists (select 1 from HYK_XFJL h where h.XFJLID = a.XFJLID and h.HYID = ").Append(vipId).Append(")");
                dbCmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                reader = dbCmd.ExecuteReader();
                while (reader.Read())
                {
                    int id = BravaLia.Pub.DbUtils.GetInt(reader, 0);
                    // The list is created on the first line read, so a sale without lines leaves
                    // articleItems null.
                    if (data.articleItems == null)
                        data.articleItems = new List<AppSaleArticleItem>();
                    AppSaleArticleItem sitm = new AppSaleArticleItem();
                    data.articleItems.Add(sitm);
                    sitm.inx = BravaLia.Pub.DbUtils.GetInt(reader, 1);
                    sitm.articleName = BravaLia.Pub.DbUtils.GetString(reader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                    sitm.brandName = BravaLia.Pub.DbUtils.GetString(reader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
                    sitm.quantity = BravaLia.Pub.DbUtils.GetDouble(reader, 4).ToString("f2");
                    sitm.saleMoney = BravaLia.Pub.DbUtils.GetDouble(reader, 5).ToString("f2");
                    sitm.gainCent = BravaLia.Pub.DbUtils.GetDouble(reader, 6).ToString("f0");
                }
                reader.Close();
                sb.Length = 0;
                dbCmd.Parameters.Clear();
                // Payment lines pair HYK_XFJL_ZFFS with SHZFFS for the method name; as with the
                // articles, the member check goes through HYK_XFJL, so another member's sale
                // yields no payment lines.
                sb.Append("select a.XFJLID,a.INX,b.ZFFSMC,a.JE,a.ZFFSID");
                sb.Append(" from HYK_XFJL_ZFFS a,SHZFFS b");
                sb.Append(" where a.ZFFSID = b.SHZFFSID ");
                sb.Append(" and a.XFJLID = ").Append(condition.xfjlid);
                sb.Append(" and exists (select 1 from HYK_XFJL h where h.XFJLID = a.XFJLID and h.HYID = ").Append(vipId).Append(")");
                dbCmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                reader = dbCmd.ExecuteReader();
                while (reader.Read())
                {
                    // zffsItems is created only when a payment line exists, so a sale without
                    // payments leaves it null.
                    if (data.zffsItems == null)
                        data.zffsItems = new List<AppSaleZFFSItem>();
                    AppSaleZFFSItem zitm = new AppSaleZFFSItem();
                    data.zffsItems.Add(zitm);
                    zitm.inx = BravaLia.Pub.DbUtils.GetInt(reader, 1);
                    zitm.zffsmc = BravaLia.Pub.DbUtils.GetString(reader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                    zitm.saleMoney = BravaLia.Pub.DbUtils.GetDouble(reader, 3).ToString("f2");
                    zitm.zffsid = BravaLia.Pub.DbUtils.GetInt(reader, 4);
                }
                reader.Close();
                // data.id <= 0 is taken to mean no qualifying HYK_XFJL header was read; the same
                // three lookups then run against HYXFJL, HYXFJL_SP and HYXFJL_ZFFS, and lines
                // already collected by the first pass stay in the lists, with new ones appended.
                if(data.id <= 0)
                {
                    sb.Length = 0;
                    sb.Append("select a.XFJLID,a.JLBH,a.SKTNO,b.MDMC,a.XFSJ,a.JE,a.JF ");
                    // Unlike the first header query, this one has no STATUS filter.
                    sb.Append(" from HYXFJL a,MDDY b where a.MDID = b.MDID  ");
                    sb.Append(" and a.HYID = ").Append(vipId);
                    sb.Append(" and a.XFJLID = ").Append(condition.xfjlid);
                    sb.Append(" order by a.XFSJ desc ");
                    dbCmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    reader = dbCmd.ExecuteReader();
                    if (reader.Read())
                    {
                        data.id = BravaLia.Pub.DbUtils.GetInt(reader, 0);
                        data.billId = BravaLia.Pub.DbUtils.GetInt(reader, 1).ToString();
                        data.posId = BravaLia.Pub.DbUtils.GetString(reader, 2);
                        data.storeName = BravaLia.Pub.DbUtils.GetString(reader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
                        data.timeShopping = FormatUtils.DatetimeToString(BravaLia.Pub.DbUtils.GetDateTime(reader, 4));
                        data.weekOfMonth = WeekOfMonth(BravaLia.Pub.DbUtils.GetDateTime(reader, 4).Date, 1);
                        data.totalMoney = BravaLia.Pub.DbUtils.GetDouble(reader, 5).ToString("f2");
                        data.totalCent = BravaLia.Pub.DbUtils.GetDouble(reader, 6).ToString("f0");
                    }
                    reader.Close();
                    dbCmd.Parameters.Clear();
                    sb.Length = 0;
                    sb.Append("select a.XFJLID,a.INX,b.SPMC,c.SBMC,a.XSSL,a.XSJE,a.JF ");
                    sb.Append(" from HYXFJL_SP a,SHSPXX b,SHSPSB c ");
                    sb.Append(" where a.SHSPID = b.SHSPID ");
                    sb.Append(" and b.SHSBID = c.SHSBID ");
                    sb.Append(" and a.XFJLID = ").Append(condition.xfjlid);
                    // The member check for these lines goes through HYXFJL, the table that
                    // supplied the fallback header.
                    sb.Append(" and exists (select 1 from HYXFJL h where h.XFJLID = a.XFJLID and h.HYID = ").Append(vipId).Append(")");
                    dbCmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    reader = dbCmd.ExecuteReader();
                    while (reader.Read())
                    {
                        int id = BravaLia.Pub.DbUtils.GetInt(reader, 0);
                        if (data.articleItems == null)
                            data.articleItems = new List<AppSaleArticleItem>();
                        AppSaleArticleItem hitm = new AppSaleArticleItem();
                        data.articleItems.Add(hitm);
                        hitm.inx = BravaLia.Pub.DbUtils.GetInt(reader, 1);
                        hitm.articleName = BravaLia.Pub.DbUtils.GetString(reader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                        hitm.brandName = BravaLia.Pub.DbUtils.GetString(reader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
                        hitm.quantity = BravaLia.Pub.DbUtils.GetDouble(reader, 4).ToString("f2");
                        hitm.saleMoney = BravaLia.Pub.DbUtils.GetDouble(reader, 5).ToString("f2");
                        hitm.gainCent = BravaLia.Pub.DbUtils.GetDouble(reader, 6).ToString("f0");
                    }
                    reader.Close();
                    sb.Length = 0;
                    dbCmd.Parameters.Clear();
                    sb.Append("select a.XFJLID,a.INX,b.ZFFSMC,a.JE,a.ZFFSID");
                    sb.Append(" from HYXFJL_ZFFS a,SHZFFS b");
                    sb.Append(" where a.ZFFSID = b.SHZFFSID ");
                    sb.Append(" and a.XFJLID = ").Append(condition.xfjlid);
                    sb.Append(" and exists (select 1 from HYXFJL h where h.XFJLID = a.XFJLID and h.HYID = ").Append(vipId).Append(")");
                    dbCmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    reader = dbCmd.ExecuteReader();
                    while (reader.Read())
                    {
                        if (data.zffsItems == null)
                            data.zffsItems = new List<AppSaleZFFSItem>();
                        AppSaleZFFSItem hzitm = new AppSaleZFFSItem();
                        data.zffsItems.Add(hzitm);
                        hzitm.inx = BravaLia.Pub.DbUtils.GetInt(reader, 1);
                        hzitm.zffsmc = BravaLia.Pub.DbUtils.GetString(reader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                        hzitm.saleMoney = BravaLia.Pub.DbUtils.GetDouble(reader, 3).ToString("f2");
                        hzitm.zffsid = BravaLia.Pub.DbUtils.GetInt(reader, 4);
                    }
                    reader.Close();
                }               
            }
            catch (System.Exception ex)
            {
                errmsg = "微信服务处理出错";
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    errlogmsg = errmsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    errlogmsg = errmsg + " " + ex.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetVipSaleBill:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + errlogmsg + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }
            // errmsg is never set on the paths that reach this point, because each catch that sets
            // it returns first; the sale object is attached even when no header was found in
            // either table.
            if (errmsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
            }
            AppInterfaceData.data = data;
        }

        /// <summary>
        /// 获取会员消费记录 for APP 按日期区间处理
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetVipSaleBillAPP(out CrmAppInterface AppInterfaceData, WeChatConditionOfDate condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string errmsg = string.Empty, errlogmsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            ///*  输出数据定义 */
            List<AppVipCardSaleBillItem> data = new List<AppVipCardSaleBillItem>();
            int vipId = 0;
            ///*=============================打开数据库============================================*/
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbCmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sb = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (System.Exception ex)
            {
                errmsg = "微信服务处理出错";
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    errlogmsg = errmsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    errlogmsg = errmsg + " " + ex.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetVipSaleBill:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + errlogmsg + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo info = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out info, AppHtml5InterfaceData, dbCmd);
                if (AppInterfaceData.apiStatus > 0)
                {
                    return;
                }
                vipId = info.vipId;
                // saleBillIdBySplit collects comma-joined XFJLID lists, posstr is the list being
                // built and tj counts its ids, so the article lookups run as a few IN queries
                // rather than one per sale.
                List<string> saleBillIdBySplit = new List<string>();
                string posstr = string.Empty;
                int tj = 0;
                // Each bound is applied only when its parsed value is later than
                // DateTime.MinValue, so a date that parses to MinValue leaves that side of the
                // range open.
                DateTime bdt = FormatUtils.ParseDateString(condition.beginDate);
                DateTime edt = FormatUtils.ParseDateString(condition.endDate);
                sb.Length = 0;
                // The first pass reads HYK_XFJL sales with STATUS 1 for this member, newest first.
                sb.Append("select a.XFJLID,a.JLBH,a.SKTNO,b.MDMC,a.XFSJ,a.JE,a.JF ");
                sb.Append(" from HYK_XFJL a,MDDY b where a.MDID = b.MDID  ");
                sb.Append(" and a.HYID = ").Append(vipId);
                if (bdt.CompareTo(DateTime.MinValue) > 0)
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sb, " and ", "a.XFSJ", ">=", "RQ1");
                if (edt.CompareTo(DateTime.MinValue) > 0)
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sb, " and ", "a.XFSJ", "<", "RQ2");
                sb.Append(" and a.STATUS = 1 ");
                sb.Append(" order by a.XFSJ desc ");
                dbCmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                // RQ1 and RQ2 are added under the same tests as their placeholders, after the text
                // is set and logged.
                if (bdt.CompareTo(DateTime.MinValue) > 0)
                    BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "RQ1", bdt);
                if (edt.CompareTo(DateTime.MinValue) > 0)
                    BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "RQ2", edt);
                reader = dbCmd.ExecuteReader();
                while (reader.Read())
                {
                    AppVipCardSaleBillItem row = new AppVipCardSaleBillItem();
                    data.Add(row);
                    row.id = BravaLia.Pub.DbUtils.GetInt(reader, 0);
                    row.billId = BravaLia.Pub.DbUtils.GetInt(reader, 1).ToString();
                    row.posId = BravaLia.Pub.DbUtils.GetString(reader, 2);
                    row.storeName = BravaLia.Pub.DbUtils.GetString(reader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
                    row.timeShopping = FormatUtils.DatetimeToString(BravaLia.Pub.DbUtils.GetDateTime(reader, 4));
                    row.weekOfMonth = WeekOfMonth(BravaLia.Pub.DbUtils.GetDateTime(reader, 4).Date, 1);
                    row.totalMoney = BravaLia.Pub.DbUtils.GetDouble(reader, 5).ToString("f2");
                    // Points are two-decimal text here, while WeChatGetVipSaleBillDetail uses no
                    // decimals.
                    row.totalCent = BravaLia.Pub.DbUtils.GetDouble(reader, 6).ToString("f2");
                    // The ids are ints, so the joined text holds only digits and commas.
                    if (posstr.Length == 0)
                    {
                        posstr = row.id.ToString();
                    }
                    else
                    {
                        posstr = posstr + "," + row.id.ToString();
                    }
                    // The flush check runs before tj is incremented, so the first chunk closes on
                    // the 21st row and holds 21 ids, and each later chunk holds 20; 45 sales give
                    // chunks of 21, 20 and 4, the last added after the loop.
                    if (tj == 20)
                    {
                        saleBillIdBySplit.Add(posstr);
                        tj = 0;
                        posstr = string.Empty;
                    }
                    tj++;
                }

                reader.Close();
                // Clearing RQ1 and RQ2 here lets the second header query add them again without
                // duplicates; the item queries in between use no parameters.
                dbCmd.Parameters.Clear();

                // posstr is empty when the row count lands exactly on a flush, for example at 21
                // rows, while tj is then 1; requiring both keeps an empty IN () out of the item
                // query. With no rows at all tj is 0 and no chunk is added.
                if (tj > 0 && posstr.Length > 0)
                {
                    saleBillIdBySplit.Add(posstr);
                }
                for (int i = 0; i < saleBillIdBySplit.Count; i++)
                {
                    sb.Length = 0;
                    sb.Append("select a.XFJLID,a.INX,b.SPMC,c.SBMC,a.XSSL,a.XSJE,a.JF ");
                    sb.Append(" from HYK_XFJL_SP a,SHSPXX b,SHSPSB c ");
                    sb.Append(" where a.SHSPID = b.SHSPID ");
                    sb.Append(" and b.SHSBID = c.SHSBID ");
                    // Each chunk becomes one IN list over HYK_XFJL_SP, joined to SHSPXX for the
                    // product name and to SHSPSB for the brand name.
                    sb.Append(" and a.XFJLID in (").Append(saleBillIdBySplit[i]).Append(")");
                    dbCmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    reader = dbCmd.ExecuteReader();
                    while (reader.Read())
                    {
                        int id = BravaLia.Pub.DbUtils.GetInt(reader, 0);
                        // Each line is matched by scanning the whole data list, so the work grows
                        // with sales times lines, and every data row with that id receives its own
                        // new item.
                        for (int j = 0; j < data.Count; j++)
                        {
                            if (id == data[j].id)
                            {
                                if (data[j].articleItems == null)
                                    data[j].articleItems = new List<AppSaleArticleItem>();
                                AppSaleArticleItem itm = new AppSaleArticleItem();
                                data[j].articleItems.Add(itm);
                                itm.inx = BravaLia.Pub.DbUtils.GetInt(reader, 1);
                                itm.articleName = BravaLia.Pub.DbUtils.GetString(reader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                                itm.brandName = BravaLia.Pub.DbUtils.GetString(reader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
                                itm.quantity = BravaLia.Pub.DbUtils.GetDouble(reader, 4).ToString("f2");
                                itm.saleMoney = BravaLia.Pub.DbUtils.GetDouble(reader, 5).ToString("f2");
                                // Quantity, amount and points of each line are all sent as
                                // two-decimal text.
                                itm.gainCent = BravaLia.Pub.DbUtils.GetDouble(reader, 6).ToString("f2");
                            }
                        }
                    }
                    reader.Close();
                }

                // The same header-then-lines procedure now runs against HYXFJL and HYXFJL_SP,
                // appending to data after all HYK_XFJL rows; resetting the chunk state lets it
                // reuse sb, the list and the names RQ1 and RQ2.
                saleBillIdBySplit.Clear();
                posstr = string.Empty;
                tj = 0;
                sb.Length = 0;
                sb.Append("select a.XFJLID,a.JLBH,a.SKTNO,b.MDMC,a.XFSJ,a.JE,a.JF ");
                sb.Append(" from HYXFJL a,MDDY b where a.MDID = b.MDID  ");
                sb.Append(" and a.HYID = ").Append(vipId);
                if (bdt.CompareTo(DateTime.MinValue) > 0)
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sb, " and ", "a.XFSJ", ">=", "RQ1");
                if (edt.CompareTo(DateTime.MinValue) > 0)
                    BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sb, " and ", "a.XFSJ", "<", "RQ2");
                // This pass has no STATUS filter, and each pass is sorted newest first only within
                // itself, so the combined list is not one time-ordered sequence.
                sb.Append(" order by a.XFSJ desc ");
                dbCmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                if (bdt.CompareTo(DateTime.MinValue) > 0)
                    BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "RQ1", bdt);
                if (edt.CompareTo(DateTime.MinValue) > 0)
                    BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "RQ2", edt);
                reader = dbCmd.ExecuteReader();
                while (reader.Read())
                {
                    AppVipCardSaleBillItem row = new AppVipCardSaleBillItem();
                    data.Add(row);
                    row.id = BravaLia.Pub.DbUtils.GetInt(reader, 0);
                    row.billId = BravaLia.Pub.DbUtils.GetInt(reader, 1).ToString();
                    row.posId = BravaLia.Pub.DbUtils.GetString(reader, 2);
                    row.storeName = BravaLia.Pub.DbUtils.GetString(reader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
                    row.timeShopping = FormatUtils.DatetimeToString(BravaLia.Pub.DbUtils.GetDateTime(reader, 4));
                    row.weekOfMonth = WeekOfMonth(BravaLia.Pub.DbUtils.GetDateTime(reader, 4).Date,1);
                    row.totalMoney = BravaLia.Pub.DbUtils.GetDouble(reader, 5).ToString("f2");
                    row.totalCent = BravaLia.Pub.DbUtils.GetDouble(reader, 6).ToString("f2");
                    if (posstr.Length == 0)
                    {
                        posstr = row.id.ToString();
                    }
                    else
                    {
                        posstr = posstr + "," + row.id.ToString();
                    }
                    if (tj == 20)
                    {
                        saleBillIdBySplit.Add(posstr);
                        tj = 0;
                        posstr = string.Empty;
                    }
                    tj++;
                }
                reader.Close();
                dbCmd.Parameters.Clear();
                // The same end-of-loop rule as the first pass adds the last partial chunk only
                // when it holds ids.
                if (tj > 0 && posstr.Length > 0)
                {
                    saleBillIdBySplit.Add(posstr);
                }
                for (int i = 0; i < saleBillIdBySplit.Count; i++)
                {
                    sb.Length = 0;
                    sb.Append("select a.XFJLID,a.INX,b.SPMC,c.SBMC,a.XSSL,a.XSJE,a.JF ");
                    sb.Append(" from HYXFJL_SP a,SHSPXX b,SHSPSB c ");
                    sb.Append(" where a.SHSPID = b.SHSPID ");
                    sb.Append(" and b.SHSBID = c.SHSBID ");
                    sb.Append(" and a.XFJLID in (").Append(saleBillIdBySplit[i]).Append(")");
                    dbCmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    reader = dbCmd.ExecuteReader();
                    while (reader.Read())
                    {
                        int id = BravaLia.Pub.DbUtils.GetInt(reader, 0);
                        // This scan also covers the rows from the first pass, so a line whose
                        // XFJLID matches a HYK_XFJL row is attached to that row as well.
                        for (int j = 0; j < data.Count; j++)
                        {
                            if (id == data[j].id)
                            {
                                if (data[j].articleItems == null)
                                    data[j].articleItems = new List<AppSaleArticleItem>();
                                AppSaleArticleItem itm = new AppSaleArticleItem();
                                data[j].articleItems.Add(itm);
                                itm.inx = BravaLia.Pub.DbUtils.GetInt(reader, 1);
                                itm.articleName = BravaLia.Pub.DbUtils.GetString(reader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                                itm.brandName = BravaLia.Pub.DbUtils.GetString(reader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
                                itm.quantity = BravaLia.Pub.DbUtils.GetDouble(reader, 4).ToString("f2");
                                itm.saleMoney = BravaLia.Pub.DbUtils.GetDouble(reader, 5).ToString("f2");
                                itm.gainCent = BravaLia.Pub.DbUtils.GetDouble(reader, 6).ToString("f2");
                            }
                        }
                    }
                    reader.Close();
                }
            }
            catch (System.Exception ex)
            {
                errmsg = "微信服务处理出错";
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    errlogmsg = errmsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errmsg;
                    errlogmsg = errmsg + " " + ex.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetVipSaleBill:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + errlogmsg + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }
            // errmsg cannot be set on paths that reach here, so the combined list is returned with
            // the status left by the member lookup.
            if (errmsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
            }
            AppInterfaceData.data = data;
        }

        #region 中台相关
        /// <summary>
        /// 获取订单列表
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetOrderListForBplateForm(out CrmAppInterface AppInterfaceData, WeChatGetOrderListForBplateForm_P condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string errmsg = string.Empty, errlogmsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            ///*  输出数据定义 */
            List<ZT_B2CWEB_ORDERLIST_QUERY_R> result = null;
            int vipId = 0;
            ///*=============================打开数据库============================================*/
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbCmd = conn.CreateCommand();
            StringBuilder sb = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (System.Exception ex)
            {
                errmsg = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
                // Errors in these methods go to Log_Error.Error with a method tag, the request
                // object, the full exception text and the command text, instead of
                // CrmPubUtils.WriteErrorLog.
                Log_Error.Error("中台查询订单列表", "WeChatGetOrderListForBplateForm-conn.Open", AppHtml5InterfaceData, ex.ToString(), dbCmd.CommandText);
                return;
            }
            try
            {
                WeChatMemberCardInfo info = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out info, AppHtml5InterfaceData, dbCmd);
                if (AppInterfaceData.apiStatus > 0)
                {
                    return;
                }
                // The member id from the lookup is the only link between the caller and the orders
                // requested.
                vipId = info.vipId;

                ZT_B2CWEB_ORDERLIST_QUERY_P parm = new ZT_B2CWEB_ORDERLIST_QUERY_P();
                // userId is the member id as text; status, type, payment and paging filters are
                // copied unchanged from condition.
                parm.userId = vipId.ToString();
                parm.orderStatus = condition.orderStatus;
                parm.orderType = condition.orderType;
                parm.payStatus = condition.payStatus;
                parm.pageNo = condition.pageNo;
                parm.pageSize = condition.pageSize;

                // The boolean result is not consulted; success is judged only by errmsg being
                // empty, and result is attached either way.
                bool bReadOK = BFPLATZTProc.GetZtB2cWebOrderList(parm, out result, out errmsg);
            }
            catch (System.Exception ex)
            {
                errmsg = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
                Log_Error.Error("中台查询订单列表", "WeChatGetOrderListForBplateForm-All", AppHtml5InterfaceData, ex.ToString(), dbCmd.CommandText);
                return;
            }
            finally
            {
                // The finally block closes the connection on every exit from the try, including
                // the early return after a failed lookup.
                conn.Close();
            }
            if (errmsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
            }
            // On an error from GetZtB2cWebOrderList the response carries apiStatus 1 and whatever
            // result that call assigned.
            AppInterfaceData.data = result;
        }
        /// <summary>
        /// 获取订单详细信息
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetOrderInfoForBplateForm(out CrmAppInterface AppInterfaceData, WeChatGetOrderInfoForBplateForm_P condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string errmsg = string.Empty, errlogmsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            ///*  输出数据定义 */
            ZT_B2CWEB_ORDERINFO_QUERY_R result = null;
            int vipId = 0;
            ///*=============================打开数据库============================================*/
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbCmd = conn.CreateCommand();
            StringBuilder sb = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (System.Exception ex)
            {
                errmsg = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
                // The connection failure is logged under this method's own tag before any member
                // lookup.
                Log_Error.Error("中台查询订单详情", "WeChatGetOrderInfoForBplateForm-conn.Open", AppHtml5InterfaceData, ex.ToString(), dbCmd.CommandText);
                return;
            }
            try
            {
                WeChatMemberCardInfo info = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out info, AppHtml5InterfaceData, dbCmd);
                if (AppInterfaceData.apiStatus > 0)
                {
                    return;
                }
                vipId = info.vipId;

                ZT_B2CWEB_ORDERINFO_QUERY_P parm = new ZT_B2CWEB_ORDERINFO_QUERY_P();
                // userId ties the detail request to the resolved member; orderNo, typeCode and
                // store come unchanged from condition.
                parm.userId = vipId.ToString();
                parm.orderNo = condition.orderNo;
                parm.typeCode = condition.typeCode;
                parm.store = condition.store;
                // As with the order list, the boolean is not consulted and errmsg alone decides
                // the status.
                bool bReadOK = BFPLATZTProc.GetZtB2cWebOrderInfo(parm, out result, out errmsg);
            }
            catch (System.Exception ex)
            {
                errmsg = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
                Log_Error.Error("中台查询订单详情", "WeChatGetOrderInfoForBplateForm-All", AppHtml5InterfaceData, ex.ToString(), dbCmd.CommandText);
                return;
            }
            finally
            {
                conn.Close();
            }
            if (errmsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errmsg;
            }
            // result is attached even when errmsg marked the call as failed.
            AppInterfaceData.data = result;

        }
        #endregion
    }
}
