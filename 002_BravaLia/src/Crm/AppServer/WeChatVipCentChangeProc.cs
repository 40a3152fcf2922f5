/*
 * Builds a member's list of point changes for the WeChat side in two ways, and each way returns
 * its result through the out CrmAppInterface. WeChatGetVipCentChange opens the CRMDB connection
 * and resolves the member with PromProc.FindVipBaseInformation. It then reads the point total and
 * counts the matching records. Next it fetches one page of ten records, with paging SQL written
 * for MySQL or for a rownum dialect. Finally it attaches article lines and payment lines to each
 * record by matching XFJLID against saleBillId. WeChatGetVipCrmCentChangeList resolves the member
 * the same way but takes its rows from ICrmBLL.GetVipCentRecords and sorts them newest first. In
 * both methods a caught exception sets apiStatus to 1 with a fixed message and ends the call, and
 * the connection is closed in finally.
 */
using System;
using System.Data.Common;
using System.Text;
using BravaLia.Pub;
using EVVONEX.Pub;

using System.Linq;
using System.Collections.Generic;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Holds only static methods, so calls share no state; each call creates its own connection,
    /// command and result object.
    /// </summary>
    public class WeChatVipCentChangeProc
    {
        /// <summary>
        /// 获取会员积分变动清单  
        /// </summary>
        public static void WeChatGetVipCentChange(out CrmAppInterface AppInterfaceData, WeChatGetRecordCon condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // AppInterfaceData is created before anything can fail, so the catch blocks always
            // have an object to set apiStatus and info on; FindVipBaseInformation later replaces
            // it through its own out parameter.
            string sMessage = string.Empty; AppInterfaceData = new CrmAppInterface();
            WeChatGetCentChange resultInfo = new WeChatGetCentChange();

            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DateTime dtime = DateTime.Now;

            string logText = string.Empty; 

            int HYID = 0;

            // The command is created from this connection before it is opened, and every later
            // query in this method reuses it by overwriting CommandText; the reader variable is
            // likewise reused and is closed before the next ExecuteReader.
            DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB");

            DbCommand cmd = dbConn.CreateCommand(); DbDataReader reader = null;

            StringBuilder sqlText = new StringBuilder();
            try
            {
                dbConn.Open();
            }
            catch (Exception err)
            {
                sMessage = "微信服务处理出错";
                // A MyDbException logs only its message; any other exception also logs
                // cmd.CommandText, which holds no query yet at this point.
                if (err is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1; AppInterfaceData.info = sMessage;
                    logText = sMessage + " " + err.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1; AppInterfaceData.info = sMessage;
                    logText = sMessage + " " + err.Message + " " + cmd.CommandText;
                }
                // The log entry carries the caller's unionid and the current time; returning here
                // leaves data unassigned and apiStatus at 1.
                CrmPubUtils.WriteErrorLog("WeChatGetVipCentChange:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logText + "\r\n");
                return;
            }
            try
            {
                // The list is created if the constructor left it null, and the three counters
                // start at zero, so a member with no records still gets a well-formed result.
                if (resultInfo.CentChangeList == null) resultInfo.CentChangeList = new List<WeChatCentChangeList>();
                resultInfo.totalCent = 0;
                resultInfo.maxCount = 0;
                resultInfo.count = 0;


                WeChatMemberCardInfo memberCard = null;
                // Resolves the member from AppHtml5InterfaceData using the shared command; a
                // positive apiStatus marks a failed lookup, and returning then passes that status
                // and message back unchanged while finally still closes the connection.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberCard, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;
                HYID = memberCard.vipId;
                int vipType = memberCard.vipType;
                string vipTypeName = memberCard.vipTypeName;
                string cardCode = memberCard.cardCode;

                //暂定记录条数为10

                sqlText.Length = 0;
                // Reads WCLJF of HYK_JFZH for this HYID, rounded to two places; if no row exists,
                // totalCent stays 0.
                sqlText.Append(" select WCLJF from HYK_JFZH where HYID=" + HYID);
                cmd.CommandText = sqlText.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    resultInfo.totalCent = Math.Round(DbUtils.GetDouble(reader, 0), 2);
                }
                reader.Close(); cmd.Parameters.Clear();
                // condition.count is the offset and each call returns at most ten records; for
                // count 20, begin is 20 and end is 30, so MySQL gets LIMIT 20,10 and other
                // databases keep rows with XH 21 through 30.
                int begin = condition.count;
                int end = condition.count + 10;

                // str1 collects comma-separated XFJLID lists for the detail queries; with one page
                // per call it holds at most one entry.
                List<string> str1 = new List<string>();
                string saleIds = string.Empty;

                // sMessage is only assigned inside the catch blocks, which return, so this block
                // runs whenever the method gets this far.
                if (sMessage.Length == 0)
                {
                    //记录条数
                    sqlText.Length = 0;
                    // Counts the rows of the same union that the page query uses, so maxCount is
                    // the number of records with a non-zero JF; UNION drops rows whose selected
                    // columns are all identical, so such duplicates count once.
                    sqlText.Append(" select count(1) from (");
                    sqlText.Append(" select A.MDID,Y.MDMC,A.JE,A.JF,A.XFSJ,A.SKTNO");
                    sqlText.Append(" from HYK_XFJL A,MDDY Y");
                    sqlText.Append(" where A.MDID=Y.MDID and A.STATUS=1 and A.HYID="+ HYID);
                    sqlText.Append(" and A.JF<>0");
                        sqlText.Append(" union");
                    sqlText.Append(" select A.MDID,Y.MDMC,A.JE,A.JF,A.XFSJ,A.SKTNO");
                    sqlText.Append(" from HYXFJL A,MDDY Y");
                    sqlText.Append(" where A.MDID=Y.MDID and A.HYID=" + HYID);
                    sqlText.Append(" and A.JF<>0");
                    sqlText.Append(" union");
                    sqlText.Append(" select A.MDID,Y.MDMC,A.JE,A.JF,A.XFSJ,A.SKTNO");
                    sqlText.Append(" from HYXFJL A,MDDY Y");
                    sqlText.Append(" where A.MDID=Y.MDID and A.HYID=" + HYID);
                    sqlText.Append(" and A.JF<>0");
                    sqlText.Append(" ) B");


                    cmd.CommandText = sqlText.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        resultInfo.maxCount = DbUtils.GetInt(reader, 0);
                    }
                    reader.Close(); cmd.Parameters.Clear();
                    // count reports end, not the number of rows read; with begin 20 and only 3
                    // records left it is still 30.
                    resultInfo.count = end;
                    sqlText.Length = 0;
                    // The page query nests three levels: B is the union, C orders it by XFSJ
                    // newest first, and D adds a rownum column XH outside MySQL; ordering inside C
                    // before rownum is taken is what makes XH follow time order.
                    sqlText.Append(" select MDID,MDMC,JE,JF,XFSJ,XFJLID,JLBH,SKTNO from (");
                    sqlText.Append(" select " + (DbUtils.GetDbSystemName(dbConn) == "MYSQL" ? "" : "rownum XH,") + "MDID,MDMC,JE,JF,XFSJ,XFJLID,JLBH,SKTNO from (");
                    sqlText.Append(" select MDID,MDMC,JE,JF,XFSJ,XFJLID,JLBH,SKTNO from(");                   
                    sqlText.Append(" select A.MDID,Y.MDMC,A.JE,A.JF,A.XFSJ,A.XFJLID,A.JLBH,A.SKTNO");
                    sqlText.Append(" from HYK_XFJL A,MDDY Y");
                    sqlText.Append(" where A.MDID=Y.MDID and A.STATUS=1 and A.HYID="+ HYID);
                    sqlText.Append(" and A.JF<>0");
                    sqlText.Append(" union");
                    sqlText.Append(" select A.MDID,Y.MDMC,A.JE,A.JF,A.XFSJ,A.XFJLID,A.JLBH,A.SKTNO");
                    sqlText.Append(" from HYXFJL A,MDDY Y");
                    sqlText.Append(" where A.MDID=Y.MDID and A.HYID=" + HYID);
                    sqlText.Append(" and A.JF<>0");
                    sqlText.Append(" union");
                    sqlText.Append(" select A.MDID,Y.MDMC,A.JE,A.JF,A.XFSJ,A.XFJLID,A.JLBH,A.SKTNO");
                    sqlText.Append(" from HYXFJL A,MDDY Y");
                    sqlText.Append(" where A.MDID=Y.MDID and A.HYID=" + HYID);
                    sqlText.Append(" and A.JF<>0");
                    sqlText.Append(" ) B");
                    sqlText.Append(" order by XFSJ desc");
                    sqlText.Append(" ) C");
                   
                    sqlText.Append(" ) D");
                    // MySQL has no rownum, so the XH column is left out and the window comes from
                    // ORDER BY plus LIMIT offset,count.
                    if (DbUtils.GetDbSystemName(dbConn) == "MYSQL")
                        sqlText.Append(" order by XFSJ desc LIMIT " + begin + "," + (end - begin));
                    else
                    {
                        // XH>begin and XH<=end select exactly the ten positions after the offset.
                        sqlText.Append(" where XH>" + begin);
                        sqlText.Append(" and XH<=" + end);
                    }

                    cmd.CommandText = sqlText.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // Each row is added to the list before its fields are filled; the reader
                        // columns follow the outer select, MDID, MDMC, JE, JF, XFSJ, XFJLID, JLBH,
                        // SKTNO.
                        WeChatCentChangeList saleInfo = new WeChatCentChangeList();
                        resultInfo.CentChangeList.Add(saleInfo);
                        saleInfo.storeId = DbUtils.GetInt(reader,0);
                        saleInfo.storeName = DbUtils.GetString(reader, 1,CrmAppServerPlatform.Config.DbCharSetIsNotChinese,100);
                        saleInfo.money = DbUtils.GetDouble(reader, 2);
                        // cent is kept as text with two decimals, so 12.5 becomes "12.50"; vipNo
                        // and vipTypeName come from the member card, not from the row.
                        saleInfo.cent = DbUtils.GetDouble(reader, 3).ToString("f2");
                        saleInfo.time = FormatUtils.DatetimeToString(DbUtils.GetDateTime(reader, 4));
                        saleInfo.saleBillId = DbUtils.GetInt(reader, 5);
                        saleInfo.billId = DbUtils.GetInt(reader, 6);
                        saleInfo.vipNo = cardCode;
                        saleInfo.vipTypeName = vipTypeName;
                        saleInfo.cashier = DbUtils.GetString(reader, 7,CrmAppServerPlatform.Config.DbCharSetIsNotChinese,100);
                        // saleIds grows into a comma-separated list of every XFJLID on the page,
                        // such as 101,102,105, which becomes the IN list of both detail queries.
                        if (saleIds.Length == 0)
                        {
                            saleIds = saleInfo.saleBillId.ToString();
                        }
                        else
                        {
                            saleIds = saleIds + "," + saleInfo.saleBillId.ToString();
                        }

                    }
                    reader.Close(); cmd.Parameters.Clear();
                    // An empty page adds nothing to str1, so both detail loops run zero times and
                    // no query with an empty IN list is built.
                    if (saleIds != "")
                    {
                        str1.Add(saleIds);

                    }
                    saleIds = string.Empty;
                    for (int j = 0; j < str1.Count; j++)
                    {
                        sqlText.Length = 0;
                        // Article lines for all records on the page come back in one union query,
                        // joined to SHSPXX for code and name; columns 0 and 1 are XFJLID and INX.
                        sqlText.Append(" select a.XFJLID,a.INX,b.SPDM,b.SPMC,a.XSSL,a.XSJE,a.ZKJE,a.JF ");
                        sqlText.Append(" from HYK_XFJL_SP a,SHSPXX b");
                        sqlText.Append(" where a.SHSPID = b.SHSPID ");
                        sqlText.Append(" and a.XFJLID in (").Append(str1[j]).Append(")");
                        sqlText.Append(" union");
                        sqlText.Append(" select a.XFJLID,a.INX,b.SPDM,b.SPMC,a.XSSL,a.XSJE,a.ZKJE,a.JF ");
                        sqlText.Append(" from HYXFJL_SP a,SHSPXX b");
                        sqlText.Append(" where a.SHSPID = b.SHSPID ");
                        sqlText.Append(" and a.XFJLID in (").Append(str1[j]).Append(")");
                        sqlText.Append(" union");
                        sqlText.Append(" select a.XFJLID,a.INX,b.SPDM,b.SPMC,a.XSSL,a.XSJE,a.ZKJE,a.JF ");
                        sqlText.Append(" from HYXFJL_SP a,SHSPXX b");
                        sqlText.Append(" where a.SHSPID = b.SHSPID ");
                        sqlText.Append(" and a.XFJLID in (").Append(str1[j]).Append(")");
                        cmd.CommandText = sqlText.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            int lineId = DbUtils.GetInt(reader, 0);
                            // Each detail row is matched by scanning the page for the record whose
                            // saleBillId equals the row's XFJLID; a row matching no record is
                            // skipped.
                            for (int i = 0; i < resultInfo.CentChangeList.Count; i++)
                            {
                                double articleQuantity = 0;
                                if (lineId == resultInfo.CentChangeList[i].saleBillId)
                                {
                                    if (resultInfo.CentChangeList[i].ArticleItem == null) resultInfo.CentChangeList[i].ArticleItem = new List<SaleArticleItem>();
                                    SaleArticleItem articleItem = new SaleArticleItem();
                                    resultInfo.CentChangeList[i].ArticleItem.Add(articleItem);
                                    articleItem.articlecode = DbUtils.GetString(reader, 2);
                                    articleItem.articleName = DbUtils.GetString(reader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                                    articleItem.quantity = DbUtils.GetDouble(reader, 4);
                                    articleItem.totalMoney = Math.Round(DbUtils.GetDouble(reader, 5), 2);
                                    articleItem.discount = DbUtils.GetDouble(reader, 6);
                                    // saleMoney is the unit price: totalMoney divided by quantity,
                                    // formatted to two decimals and parsed back, so 59.9 over 2
                                    // gives 29.95.
                                    articleItem.saleMoney = Convert.ToDouble((articleItem.totalMoney / articleItem.quantity).ToString("f2"));
                                    articleQuantity = articleQuantity + articleItem.quantity;
                                    // The record's quantity sums the quantities of its article
                                    // lines, so lines of 2 and 3 give 5.
                                    resultInfo.CentChangeList[i].quantity = resultInfo.CentChangeList[i].quantity + articleItem.quantity;
                                }
                            }


                        }
                        reader.Close(); cmd.Parameters.Clear();
                    }


                    for (int j = 0; j < str1.Count; j++)
                    {
                        sqlText.Length = 0;
                        // Payment lines follow the same one-query-per-batch pattern; SHZFFS is
                        // joined on SHZFFSID to supply the payment name in column 3.
                        sqlText.Append(" select a.XFJLID,a.INX,a.ZFFSID,b.ZFFSMC,a.JE ");
                        sqlText.Append(" from HYK_XFJL_ZFFS a,SHZFFS b");
                        sqlText.Append(" where a.ZFFSID = b.SHZFFSID ");
                        sqlText.Append(" and a.XFJLID in (").Append(str1[j]).Append(")");
                        sqlText.Append(" union");
                        sqlText.Append(" select a.XFJLID,a.INX,a.ZFFSID,b.ZFFSMC,a.JE ");
                        sqlText.Append(" from HYXFJL_ZFFS a,SHZFFS b");
                        sqlText.Append(" where a.ZFFSID = b.SHZFFSID ");
                        sqlText.Append(" and a.XFJLID in (").Append(str1[j]).Append(")");
                        sqlText.Append(" union");
                        sqlText.Append(" select a.XFJLID,a.INX,a.ZFFSID,b.ZFFSMC,a.JE ");
                        sqlText.Append(" from HYXFJL_ZFFS a,SHZFFS b");
                        sqlText.Append(" where a.ZFFSID = b.SHZFFSID ");
                        sqlText.Append(" and a.XFJLID in (").Append(str1[j]).Append(")");
                        cmd.CommandText = sqlText.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            int lineId = DbUtils.GetInt(reader, 0);
                            for (int i = 0; i < resultInfo.CentChangeList.Count; i++)
                            {
                                if (lineId == resultInfo.CentChangeList[i].saleBillId)
                                {
                                    if (resultInfo.CentChangeList[i].PayItem == null) resultInfo.CentChangeList[i].PayItem = new List<SalePayItem>();
                                    SalePayItem payItem = new SalePayItem();
                                    resultInfo.CentChangeList[i].PayItem.Add(payItem);
                                    payItem.payId = DbUtils.GetInt(reader, 2);
                                    payItem.payName = DbUtils.GetString(reader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                                    // Only the amount is rounded to two places; payId and payName
                                    // are copied as read.
                                    payItem.payMoney = Math.Round(DbUtils.GetDouble(reader, 4), 2);

                                }
                            }
                        }
                        reader.Close(); cmd.Parameters.Clear();
                    }
                }


 
            }
            catch (Exception err)
            {
                sMessage = "微信服务处理出错";
                // A failure after the connection is open discards partial results, because the
                // return skips the assignment of data; finally still closes the connection.
                if (err is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1; AppInterfaceData.info = sMessage;
                    logText = sMessage + " " + err.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1; AppInterfaceData.info = sMessage;
                    logText = sMessage + " " + err.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetVipCentChange:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logText + "\r\n");
                return;
            }
            finally
            {
                dbConn.Close();
            }
            if (sMessage.Length > 0)
            {
                AppInterfaceData.apiStatus = 1; AppInterfaceData.info = sMessage;
            }
            // The result is attached only on the success path, after finally has closed the
            // connection.
            AppInterfaceData.data = resultInfo;
        }

        /// <summary>
        /// 获取会员积分变动清单
        /// </summary>
        public static void WeChatGetVipCrmCentChangeList(out CrmAppInterface AppInterfaceData, WeChatGetVipCrmCentChangeList_P condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // AppInterfaceData is created first so the catch blocks can always set its status; it
            // is replaced by FindVipBaseInformation further down.
            string sMessage = string.Empty; AppInterfaceData = new CrmAppInterface();
            WeChatGetVipCrmCentChangeList_R resultInfo = new WeChatGetVipCrmCentChangeList_R();

            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DateTime dtime = DateTime.Now;

            string logText = string.Empty;

            int HYID = 0;

            DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB");

            // This method declares no reader; the command is used only by FindVipBaseInformation.
            DbCommand cmd = dbConn.CreateCommand();

            StringBuilder sqlText = new StringBuilder();
            try
            {
                dbConn.Open();
            }
            catch (Exception err)
            {
                sMessage = "微信服务处理出错";
                if (err is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1; AppInterfaceData.info = sMessage;
                    logText = sMessage + " " + err.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1; AppInterfaceData.info = sMessage;
                    logText = sMessage + " " + err.Message + " " + cmd.CommandText;
                }
                // The open failure is logged under this method's name with the caller's unionid,
                // and data is left unassigned.
                CrmPubUtils.WriteErrorLog("WeChatGetVipCrmCentChangeList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logText + "\r\n");
                return;
            }
            try
            {
                if (resultInfo.items == null) resultInfo.items = new List<WeChatGetVipCrmCentChangeItemInfo>();
                resultInfo.totalCent = 0;
                

                WeChatMemberCardInfo memberCard = null;
                // A positive apiStatus from the lookup ends the call with that status; finally
                // still closes the connection.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberCard, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;
                HYID = memberCard.vipId;
                resultInfo.vipName = memberCard.name;
                resultInfo.vipNo = memberCard.cardCode;
                resultInfo.vipType = memberCard.vipType;
                resultInfo.vipTypeName = memberCard.vipTypeName;

                // totalCent here is the card's validCent, not a sum read from HYK_JFZH as in
                // WeChatGetVipCentChange.
                resultInfo.totalCent = memberCard.validCent;

                // The records come from the business layer rather than from SQL in this method.
                ICrmBLL crmBLL = new ICrmBLL();
                Crm_CentRecord_P conInfo = new Crm_CentRecord_P();
                List<Crm_CentRecord> centHisList = null;
                // sMessage is cleared so that only a message from GetVipCentRecords can turn the
                // result into an error below.
                sMessage = string.Empty;
                conInfo.vipId = HYID;
                conInfo.time_Begin = condition.dateBegin;
                conInfo.time_End = condition.dateEnd;

                // With neither date given, the start becomes the first of the current month in the
                // form yyyy-MM-01 and time_End stays empty; if either date is given, both pass
                // through unchanged.
                if (string.IsNullOrEmpty(conInfo.time_Begin) && string.IsNullOrEmpty(conInfo.time_End))
                {
                    conInfo.time_Begin = DateTime.Now.ToString("yyyy-MM") + "-01";
                   
                }

                // A false result or an empty list leaves items empty; any message returned in
                // sMessage becomes apiStatus 1 after finally, while data is still set.
                bool bValid= crmBLL.GetVipCentRecords(conInfo, out centHisList, out sMessage);
                if (bValid && centHisList != null && centHisList.Count > 0)
                {
                    // OrderByDescending is a stable sort, so records with the same procdate keep
                    // the order the business layer returned.
                    var centSortList = centHisList.OrderByDescending(o => o.procdate);
                    foreach (Crm_CentRecord item in centSortList)
                    {
                        WeChatGetVipCrmCentChangeItemInfo itemInfo = new WeChatGetVipCrmCentChangeItemInfo();
                        itemInfo.orderdate = item.procdate;
                        // The change amount is copied from socredoublsocre as it stands; the other
                        // fields are copied one to one.
                        itemInfo.changecent = item.socredoublsocre;

                        itemInfo.storeCode = item.storeCode;
                        itemInfo.storeName = item.storeName;
                        itemInfo.proctype = item.proctype;  
                        
                        itemInfo.billId = item.billId;
                        itemInfo.posId = item.posId;

                        itemInfo.brief = item.brief;
                        itemInfo.pointTypeName = item.pointTypeName;
                        itemInfo.pointTypeId = item.pointTypeId;


                        resultInfo.items.Add(itemInfo);
                    }
                    
                }

            }
            catch (Exception err)
            {
                // This catch logs err.ToString(), which includes the stack trace, instead of only
                // the message as the first method does.
                sMessage = "微信服务处理出错";
                if (err is MyDbException)
                {
                    logText = sMessage + " " + err.ToString();
                }
                else
                {
                    logText = sMessage + " " + err.ToString() + " " + cmd.CommandText;
                }
                AppInterfaceData.apiStatus = 1; AppInterfaceData.info = sMessage;
                CrmPubUtils.WriteErrorLog("WeChatGetVipCrmCentChangeList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logText + "\r\n");
                return;
            }
            finally
            {
                dbConn.Close();
            }
            // Unlike a caught exception, a business-layer message keeps the items already built,
            // because data is assigned on the next line.
            if (sMessage.Length > 0)
            {
                AppInterfaceData.apiStatus = 1; AppInterfaceData.info = sMessage;
            }
            AppInterfaceData.data = resultInfo;
        }
    }
}
