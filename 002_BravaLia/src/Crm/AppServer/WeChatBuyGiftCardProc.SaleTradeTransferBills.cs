/*
 * Three WeChat queries return a member's gift-card history: purchases read from CARD_GMJL, trade
 * records fetched through TELVOTIXProc for the cards the member holds, and transfers sent or
 * received read from CARD_ZZJL, with per-transfer totals taken from CARD_ZZJLITEM. Each method
 * opens its own CRMDB connection and builds SQL in a StringBuilder on one DbCommand. It binds the
 * unionid through AddStringParameter so the placeholder style suits MySQL or the other database,
 * then maps rows by column position into CardSaleBill objects. An exception sets apiStatus to 1
 * with a generic message and writes an error log, and the connection is closed on every exit path.
 * When a method runs to its end, the list goes into the data field of the out CrmAppInterface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BravaLia.Crm.TelvoTix;
using BravaLia.Pub;
using System.Data.Common;
using System.ServiceModel;
using EVVONEX.Pub;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 微信购礼品卡处理
    /// </summary>
    public partial class WeChatBuyGiftCardProc
    {
        /// <summary>
        /// 添加字符串参数，返回SQL中的参数占位符
        /// </summary>
        private static string AddStringParameter(DbCommand dbcmd, DbConnection conn, string name, string value)
        {
            // The database type decides both the parameter name and the placeholder. For MySQL the
            // parameter is named "@unionid" and the SQL gets "@unionid". For any other database
            // the parameter is named "unionid" and the SQL gets ":unionid".
            bool isMySql = DbUtils.GetDbSystemName(conn) == "MYSQL";
            DbParameter param = dbcmd.CreateParameter();
            param.ParameterName = isMySql ? "@" + name : name;
            // A null value is bound as an empty string, so the SQL compares against '' rather than
            // NULL.
            param.Value = value ?? string.Empty;
            dbcmd.Parameters.Add(param);
            // The parameter is added to dbcmd here, so the returned placeholder must go into this
            // same command's SQL.
            return (isMySql ? "@" : ":") + name;
        }

        /// <summary>
        /// 礼品卡购买记录
        /// </summary>
        public static void WeChatgetGiftCardSaleBill(out CrmAppInterface AppInterfaceData, WeChatGiftCardSallBillCondition conditon, AppHtml5Interface AppHtml5InterfaceData)
        {
            // marsg doubles as the error flag: if it is non-empty when the method reaches its end,
            // apiStatus is set to 1.
            string marsg = String.Empty;
            AppInterfaceData = new CrmAppInterface();
            //设置api接口时间戳
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            string errorLogstr = String.Empty;//错误日志
            #region 连接数据库
            List<CardSaleBill> list = new List<CardSaleBill>();
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbcmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder exeSQL = new StringBuilder();
            // Opening the connection has its own try, so a failure here can close it and return
            // before any query runs. The later try closes the connection in its finally block
            // instead.
            try
            {
                conn.Open();
            }
            catch (Exception ee)
            {
                marsg = "微信服务处理出错";
                // The response gets the same generic text either way. Only the log differs: for
                // exceptions other than MyDbException, the command text is appended.
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = marsg;
                    errorLogstr = marsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = marsg;
                    errorLogstr = marsg + " " + ee.Message + " " + dbcmd.CommandText;
                }
                // The log entry carries the unionid and the time, which the response never shows.
                CrmPubUtils.WriteErrorLog("WeChatGetGiftCardSaleBill:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + errorLogstr + "\r\n");
                conn.Close();
                return;
            }
            #endregion
            try
            {
                #region 参数初始化
                int publicid = AppHtml5InterfaceData.publicid;
                string unionid = AppHtml5InterfaceData.unionid;
                string openid = AppHtml5InterfaceData.openid;
                string sortField = string.Empty;
                // sortField 1 orders by DJSJ and 2 by GMZJE. The column and the direction are
                // spliced into the ORDER BY text as fixed strings rather than bound as parameters.
                switch (conditon.sortField)
                {
                    case 1:
                        sortField = "a.DJSJ";
                        break;
                    case 2:
                        sortField = "a.GMZJE";
                        break;
                }
                string sortType = string.Empty;
                // sortType 0 is ascending and 1 is descending. Any other value leaves it empty, so
                // the ORDER BY then carries no explicit direction.
                switch (conditon.sortType)
                {
                    case 0://升序
                        sortType = "asc";
                        break;
                    case 1://降序
                        sortType = "desc";
                        break;
                }
                // The platform settings are read through the same command. The Parameters.Clear
                // below drops anything left on it, so only the unionid parameter is bound to the
                // purchase query.
                CrmConfig config = CrmPubUtils.GetWechatBfconfig(dbcmd); //取微信平台设置	
                // showday is the negated cardShowDay, so the date filter applies only when
                // cardShowDay is negative. For example, cardShowDay -30 gives showday 30 and keeps
                // rows with DJSJ on or after 30 days before today.
                int showday = -(config.cardShowDay);//购买显示天数
                #endregion
                #region 获取礼品卡购买记录
                dbcmd.Parameters.Clear();
                exeSQL.Length = 0;
                // Purchases are joined to the card-type table to get the image, and only STATUS 2
                // rows are kept. publicid is an int and is written inline; unionid goes through a
                // parameter.
                exeSQL.Append(" select a.JLBH,a.GMZJE,a.MZJE,a.GMSL,a.DJSJ,b.IMG from CARD_GMJL a,CARD_KMDEF b");
                exeSQL.Append(" where a.KMID=b.KMID and a.STATUS=2");
                exeSQL.Append(" and a.PUBLICID=").Append(publicid);
                exeSQL.Append(" and a.UNIONID=").Append(AddStringParameter(dbcmd, conn, "unionid", unionid));
                if (showday > 0)
                {
                    exeSQL.Append(" and  A.DJSJ>= ");
                    // The start of today is written per database, curdate() for MySQL and
                    // trunc(SYSDATE) otherwise, and the interval is subtracted from it.
                    var dbType = DbUtils.GetDbSystemName(conn);
                    if (dbType == "MYSQL")
                    {
                        exeSQL.Append(" curdate() ");

                    }
                    else
                        exeSQL.Append(" trunc(SYSDATE)  ");
                    exeSQL.Append(" - interval " + showday.ToString() + " day ");
                }
                exeSQL.Append(" order by ").Append(sortField).Append(" ").Append(sortType);
                dbcmd.CommandText = exeSQL.ToString();
                // The finished SQL text is written to the SQL log before it runs.
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbcmd.CommandText + "\r\n");
                reader = dbcmd.ExecuteReader();
                while (reader.Read())
                {
                    // Columns are read by position, so the SELECT order above must match these
                    // indexes: 0 JLBH, 1 GMZJE, 2 MZJE, 3 GMSL, 4 DJSJ, 5 IMG.
                    CardSaleBill temp = new CardSaleBill();
                    temp.billId = DbUtils.GetInt(reader, 0);
                    temp.totalMoney = DbUtils.GetDouble(reader, 1);
                    temp.cardMoney = DbUtils.GetDouble(reader, 2);
                    temp.cardQuantity = DbUtils.GetInt(reader, 3);
                    temp.billTime = DbUtils.GetDateTime(reader, 4).ToString("yyyy-MM-dd HH:mm:ss");
                    // The stored image path is passed through ImageMakeBuildWildeUrl before it
                    // reaches the client.
                    temp.cardImgUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(reader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                    list.Add(temp);

                }
                reader.Close();
                #endregion
            }
            catch (Exception ee)
            {
                marsg = "微信服务处理出错";
                // Same pattern as the open failure: a generic message in the response, and the SQL
                // text added to the log only for exceptions that are not MyDbException.
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = marsg;
                    errorLogstr = marsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = marsg;
                    errorLogstr = marsg + " " + ee.Message + " " + dbcmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetGiftCardSaleBill:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + errorLogstr + "\r\n");
                // The finally block still runs after this return, so the connection is closed and
                // data is left unassigned.
                return;
            }
            finally { conn.Close(); }
            #region 返回处理信息
            // In this method marsg is only set on paths that return early, so here data always
            // receives the list, which may be empty.
            if (marsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = marsg;
            }
            AppInterfaceData.data = list;
            #endregion
        }


        //获取卡交易记录
        public static void WeChatgetGiftCardTradeBill(out CrmAppInterface AppInterfaceData, WeChatGiftCardSallBillCondition conditon, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Besides the exception paths, marsg can be set by the TELVOTIX call below, and a
            // non-empty value then flags the response as failed at the end.
            string marsg = String.Empty;
            AppInterfaceData = new CrmAppInterface();
            //设置api接口时间戳
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            string errorLogstr = String.Empty;//错误日志
            #region 连接数据库
            List<CardSaleBill> list = new List<CardSaleBill>();
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbcmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder exeSQL = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception ee)
            {
                marsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = marsg;
                    errorLogstr = marsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = marsg;
                    errorLogstr = marsg + " " + ee.Message + " " + dbcmd.CommandText;
                }
                // The log uses this method's name so its entries can be told apart from those of
                // the purchase query.
                CrmPubUtils.WriteErrorLog("WeChatgetGiftCardTradeBill:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + errorLogstr + "\r\n");
                conn.Close();
                return;
            }

            #endregion
            try
            {
                #region 参数初始化
                int publicid = AppHtml5InterfaceData.publicid;
                string unionid = AppHtml5InterfaceData.unionid;
                string openid = AppHtml5InterfaceData.openid;

                string sortField = string.Empty;

                switch (conditon.sortField)
                {
                    case 1:
                        sortField = "clsj";
                        break;
                }

                string sortType = string.Empty;
                switch (conditon.sortType)
                {
                    case 0://升序
                        sortType = "asc";
                        break;
                    case 1://降序
                        sortType = "desc";
                        break;
                }
                #endregion

                #region 读取在平台上所持有的礼品卡 
                
                   // giftCardList keeps each held card with its image for lookup when records come
                   // back. giftCardIds holds the same card IDs and is passed to the service.
                   List<GiftCardAccount> giftCardList = new List<GiftCardAccount>();
                       List<int> giftCardIds =new List<int>();
                       exeSQL.Length = 0;
                        // Both branches left-join the card-type table, so held cards without a
                        // type definition still appear. MySQL uses LEFT JOIN, and the other
                        // database uses the (+) outer-join marker on D.
                        if (DbUtils.GetDbSystemName(conn) == "MYSQL")
exeSQL.Append(" SELECT A.CARDID,D.IMG FROM WX_CARDXX A,WX_MZKXX C LEFT JOIN CARD_KMDEF D ON C.KMID=D.KMID WHERE A.CARDID=C.CARDID  AND A.UNIONID=").Append(AddStringParameter(dbcmd, conn, "unionid", AppHtml5InterfaceData.unionid));
else
exeSQL.Append(" SELECT A.CARDID,D.IMG FROM WX_CARDXX A,WX_MZKXX C,CARD_KMDEF D WHERE A.CARDID=C.CARDID AND C.KMID=D.KMID(+) AND A.UNIONID=").Append(AddStringParameter(dbcmd, conn, "unionid", AppHtml5InterfaceData.unionid));
                       
                         // This command has not been used before in this method, so no
                         // Parameters.Clear is needed ahead of the unionid placeholder.
                         dbcmd.CommandText = exeSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbcmd.CommandText + "\r\n");
                       reader = dbcmd.ExecuteReader();
                       while (reader.Read())
                       {
                           GiftCardAccount tempGift = new GiftCardAccount();
                        tempGift.cardID = DbUtils.GetInt(reader, 0);
                           tempGift.imgUrl =CrmPubUtils.ImageMakeBuildWildeUrl( DbUtils.GetString(reader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                          // Cards with no stored image fall back to a fixed default picture path.
                          if (string.IsNullOrEmpty(tempGift.imgUrl)) {
                            tempGift.imgUrl = "../image/lpk.jpg";
                            }
                           giftCardList.Add(tempGift);
                            giftCardIds.Add(tempGift.cardID);
                       }
                       reader.Close();

         
                   #endregion

                #region 根据卡ID获取交易记录
                   // With no held cards the method returns inside the try. The finally block
                   // closes the connection, data is never assigned, and apiStatus is not set.
                   if (giftCardIds.Count <= 0)
                   {
                       return;
                   }
                   // The phone and client number are passed to the service as empty strings,
                   // alongside the card ID list.
                   string sendPhone = string.Empty;
                   string clientNo = string.Empty;
                   List<BravaLia.Crm.TelvoTix.CRM_VIP_GETCARDSELLInfo> recordList;
                   // The service overwrites marsg with its own message. Any non-empty text there
                   // marks the response as failed at the end, even when records were returned.
                   bool isSuccess = TELVOTIXProc.GetGiftCardSellRecords(giftCardIds, sendPhone, clientNo, out recordList, out marsg);
                   // A failed or empty call leaves list empty, and data is assigned that empty
                   // list.
                   if (isSuccess && recordList != null && recordList.Count > 0)
                   {
                       
                       for (int i = 0; i < recordList.Count; i++)
                       {
                            CardSaleBill temp = new CardSaleBill();
                           list.Add(temp);
                           // id is a 1-based row number padded to two digits: index 0 gives "01",
                           // index 8 gives "09", and index 9 gives "10".
                           if (i < 9)
                           {
                               temp.id = (i + 1).ToString().PadLeft(2, '0');
                           }
                           else
                           {
                               temp.id = (i + 1).ToString();
                           }
                           temp.billId = recordList[i].billId;
                           // cardMoney and totalMoney both take the record's totalMoney.
                           temp.cardMoney = recordList[i].totalMoney;
                           temp.totalMoney = recordList[i].totalMoney;
                           temp.billTime = recordList[i].billTime;
                           temp.note = recordList[i].note;
                           // First needs a held card whose ID matches the record's cardId. If none
                           // matches it throws, and the catch turns that into the generic error
                           // response.
                           temp.cardImgUrl =  giftCardList.First(o => o.cardID == recordList[i].cardId).imgUrl ;
                       }
                     // The ids are numbered before this sort, so they follow the service's order
                     // rather than the final order. The sort is newest first and compares billTime
                     // as text.
                     list= list.OrderByDescending(o => o.billTime).ToList();
                   }
                   #endregion

            }
            catch (Exception ee)
            {
                marsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = marsg;
                    errorLogstr = marsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = marsg;
                    errorLogstr = marsg + " " + ee.Message + " " + dbcmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatgetGiftCardTradeBill:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + errorLogstr + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }

            #region 返回处理信息
            // Here marsg may hold the service's message, in which case apiStatus is set to 1 while
            // data still gets whatever records were mapped.
            if (marsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = marsg;
            }
            AppInterfaceData.data = list;
            #endregion

        }
      
        //我的赠送记录
        public static void WeChatgetGiftCardTransferBill(out CrmAppInterface AppInterfaceData, WeChatGiftCardTransferCondition conditon, AppHtml5Interface AppHtml5InterfaceData)
        {
            string marsg = String.Empty;
            AppInterfaceData = new CrmAppInterface();
            //设置api接口时间戳
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            string errorLogstr = String.Empty;//错误日志
            #region 连接数据库
            List<CardSaleBill> list = new List<CardSaleBill>();
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbcmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder exeSQL = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception ee)
            {
                marsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = marsg;
                    errorLogstr = marsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = marsg;
                    errorLogstr = marsg + " " + ee.Message + " " + dbcmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetGiftCardTransferBill:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + errorLogstr + "\r\n");
                conn.Close();
                return;
            }

            #endregion
            try
            {
                #region 参数初始化
                int publicid = AppHtml5InterfaceData.publicid;
                string unionid = AppHtml5InterfaceData.unionid;
                string openid = AppHtml5InterfaceData.openid;
                // AppInterfaceData is passed as an out argument, so this call replaces the object
                // created above. Every status and data value after this point lands on the
                // replacement.
                FindWeChatGiftCardBaseInformation(out AppInterfaceData, AppHtml5InterfaceData, dbcmd);
                CrmConfig config = CrmPubUtils.GetWechatBfconfig(dbcmd); //取微信平台设置		
                // Same rule as for purchases: the ZSSJ date filter applies only when cardShowDay
                // is negative.
                int showday = -(config.cardShowDay);//赠送显示天数

                string sortType = string.Empty;
                switch (conditon.sortType)
                {
                    case 0://升序
                        sortType = "asc";
                        break;
                    case 1://降序
                        sortType = "desc";
                        break;
                }

                #endregion
                #region 获取微信赠送礼品记录
                // type 0 lists transfers this member sent, and type 1 lists transfers sent to this
                // member. Any other value matches no case and returns an empty list.
                switch (conditon.type)
                {
                    case 0://转赠送
                        dbcmd.Parameters.Clear();
                        exeSQL.Length = 0;
                        // Columns read by position below: 0 JLBH, 1 ZSSL, 2 ZSSJ, 3 STATUS, 4
                        // SJHM, 5 NAME_TO.
                        exeSQL.Append(" select a.JLBH,a.ZSSL,a.ZSSJ,a.STATUS,a.SJHM,a.NAME_TO from CARD_ZZJL a");
                        exeSQL.Append(" where a.PUBLICID_FROM=").Append(publicid);
                        exeSQL.Append(" and a.UNIONID_FROM=").Append(AddStringParameter(dbcmd, conn, "unionid", unionid));
                        if (showday > 0)
                        {
                            exeSQL.Append(" and  A.ZSSJ>= ");
                            var dbType = DbUtils.GetDbSystemName(conn);
                            if (dbType == "MYSQL")
                            {
                                exeSQL.Append(" curdate() ");

                            }
                            else
                                exeSQL.Append(" trunc(SYSDATE)  ");
                            exeSQL.Append(" - interval " + showday.ToString() + " day ");
                        }
                        exeSQL.Append(" order by a.ZSSJ ").Append(sortType);
                        dbcmd.CommandText = exeSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbcmd.CommandText + "\r\n");
                        reader = dbcmd.ExecuteReader();
                        while (reader.Read())
                        {
                            CardSaleBill temp = new CardSaleBill();
                            temp.billId = DbUtils.GetInt(reader, 0);
                            temp.cardQuantity = DbUtils.GetInt(reader, 1);
                            temp.billTime = DbUtils.GetDateTime(reader, 2).ToString("yyyy-MM-dd HH:mm:ss");
                            temp.status = DbUtils.GetInt(reader, 3);
                            temp.sendPhone = DbUtils.GetString(reader, 4);
                            temp.sendName = DbUtils.GetString(reader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
                            list.Add(temp);

                        }
                        reader.Close();
                       
                        // list is never null here. The count check skips decryption and the detail
                        // query when no transfers were found, which also keeps the IN list below
                        // from being empty.
                        if (list != null && list.Count > 0)
                        {
                            #region 手机解密
                            for (int i = 0; i < list.Count; i++)
                            {
                                // Each stored phone number is decrypted with DecSJHM, which also
                                // receives the open command.
                                list[i].sendPhone = CrmEnCryptUtils.DecSJHM(list[i].sendPhone, dbcmd);
                            }
                            #endregion
                            #region 获取赠送明细
                            int tempJLBH = 0;
                            dbcmd.Parameters.Clear();
                            exeSQL.Length = 0;
                            // One grouped query fills money and image for all transfers. MZJE is
                            // summed across each JLBH's items, and MAX picks a single image when
                            // the items differ.
                            exeSQL.Append("SELECT A.JLBH,SUM(A.MZJE) MZJE,MAX(C.IMG) IMG FROM CARD_ZZJLITEM A,WX_MZKXX B,CARD_KMDEF C");
                            exeSQL.Append(" WHERE A.CARDID=B.CARDID AND B.KMID=C.KMID");
                            // The IN list is built from the integer bill IDs; for example, bills
                            // 12 and 15 give IN (12,15). No parameters are bound, which is why the
                            // collection was cleared above.
                            exeSQL.Append(" AND A.JLBH IN (").Append(string.Join(",", list.Select(o => o.billId))).Append(")");
                            exeSQL.Append(" GROUP BY A.JLBH");
                            dbcmd.CommandText = exeSQL.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbcmd.CommandText + "\r\n");
                            reader = dbcmd.ExecuteReader();
                            while (reader.Read())
                            {
                                tempJLBH = DbUtils.GetInt(reader, 0);
                                // Each grouped row is matched back to its bill by JLBH. Transfers
                                // with no item rows keep cardMoney and the image unset.
                                if (list.Any(o => o.billId == tempJLBH))
                                {
                                    CardSaleBill t = list.First(o => o.billId == tempJLBH);
                                    t.cardMoney = DbUtils.GetDouble(reader, 1);
                                    t.cardImgUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(reader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                                }
                            }
                            reader.Close();
                            #endregion
                        }
                        break;
                    case 1://收赠送
                        // The member's bound phone is read first. Only the first row is used, and
                        // the value stays empty when no row exists.
                        string tempSJHM = string.Empty;
                        dbcmd.Parameters.Clear();
                        exeSQL.Length = 0;
                        exeSQL.Append(" select SJHM from WX_CARDPHONEXX where UNIONID=").Append(AddStringParameter(dbcmd, conn, "unionid", unionid));
                        dbcmd.CommandText = exeSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbcmd.CommandText + "\r\n");
                        reader = dbcmd.ExecuteReader();
                        if (reader.Read())
                        {
                            tempSJHM = DbUtils.GetString(reader, 0);
                        }
                        reader.Close();

                        dbcmd.Parameters.Clear();
                        exeSQL.Length = 0;
                        // The two halves are wrapped in a subquery aliased a, so a single ORDER BY
                        // on ZSSJ applies to the combined rows.
                        exeSQL.Append(" select * from (");
                        // The first half matches transfers whose SJHM equals the member's bound
                        // phone.
                        exeSQL.Append(" select a.JLBH,a.ZSSL,a.ZSSJ,a.STATUS,a.SJHM,a.NAME_TO from CARD_ZZJL a,WX_CARDPHONEXX b");
                        exeSQL.Append(" where a.PUBLICID_FROM=").Append(publicid);
                        exeSQL.Append(" and a.SJHM=").Append(AddStringParameter(dbcmd, conn, "sjhm", tempSJHM));
                        if (showday > 0)
                        {
                            exeSQL.Append(" and  a.ZSSJ>= ");
                            var dbType = DbUtils.GetDbSystemName(conn);
                            if (dbType == "MYSQL")
                            {
                                exeSQL.Append(" curdate() ");

                            }
                            else
                                exeSQL.Append(" trunc(SYSDATE)  ");
                            exeSQL.Append(" - interval " + showday.ToString() + " day ");
                        }
                        // UNION removes rows returned by both halves, so a transfer matched both
                        // by phone and by recipient unionid is listed once.
                        exeSQL.Append(" union");
                        // The second half matches transfers whose UNIONID_TO is this member,
                        // joined to the phone table on SJHM.
                        exeSQL.Append(" select a.JLBH,a.ZSSL,a.ZSSJ,a.STATUS,a.SJHM,a.NAME_TO from CARD_ZZJL a,WX_CARDPHONEXX b");
                        exeSQL.Append(" where a.PUBLICID_FROM=").Append(publicid);
                        exeSQL.Append(" and a.SJHM=b.SJHM and a.UNIONID_TO=").Append(AddStringParameter(dbcmd, conn, "unionid", unionid));
                        if (showday > 0)
                        {
                            exeSQL.Append(" and  a.ZSSJ>= ");
                            var dbType = DbUtils.GetDbSystemName(conn);
                            if (dbType == "MYSQL")
                            {
                                exeSQL.Append(" curdate() ");

                            }
                            else
                                exeSQL.Append(" trunc(SYSDATE)  ");
                            exeSQL.Append(" - interval " + showday.ToString() + " day ");
                        }
                        exeSQL.Append("  ) a");
                        exeSQL.Append(" order by a.ZSSJ ").Append(sortType);
                        dbcmd.CommandText = exeSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbcmd.CommandText + "\r\n");
                        reader = dbcmd.ExecuteReader();
                        while (reader.Read())
                        {
                            CardSaleBill temp = new CardSaleBill();
                            temp.billId = DbUtils.GetInt(reader, 0);
                            temp.cardQuantity = DbUtils.GetInt(reader, 1);
                            temp.billTime = DbUtils.GetDateTime(reader, 2).ToString("yyyy-MM-dd HH:mm:ss");
                            temp.status = DbUtils.GetInt(reader, 3);
                            temp.sendPhone = DbUtils.GetString(reader, 4);
                            temp.sendName = DbUtils.GetString(reader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
                            list.Add(temp);

                        }
                        reader.Close();
                       
                        // This is the same grouped detail query as for sent transfers; phone
                        // numbers in this branch are not passed through DecSJHM.
                        if (list != null && list.Count > 0)
                        {
                            #region 获取赠送明细
                            int tempJLBH = 0;
                            dbcmd.Parameters.Clear();
                            exeSQL.Length = 0;
                            exeSQL.Append("SELECT A.JLBH,SUM(A.MZJE) MZJE,MAX(C.IMG) IMG FROM CARD_ZZJLITEM A,WX_MZKXX B,CARD_KMDEF C");
                            exeSQL.Append(" WHERE A.CARDID=B.CARDID AND B.KMID=C.KMID");
                            exeSQL.Append(" AND A.JLBH IN (").Append(string.Join(",", list.Select(o => o.billId))).Append(")");
                            exeSQL.Append(" GROUP BY A.JLBH");
                            dbcmd.CommandText = exeSQL.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbcmd.CommandText + "\r\n");
                            reader = dbcmd.ExecuteReader();
                            while (reader.Read())
                            {
                                tempJLBH = DbUtils.GetInt(reader, 0);
                                if (list.Any(o => o.billId == tempJLBH))
                                {

                                    CardSaleBill t = list.First(o => o.billId == tempJLBH);
                                    t.cardMoney = DbUtils.GetDouble(reader, 1);
                                    t.cardImgUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(reader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                                }
                            }
                            reader.Close();
                            #endregion
                        }
                        // The unbound-phone message is returned only when no phone was found and
                        // no transfer matched. A member found by recipient unionid alone still
                        // gets the list.
                        if (tempSJHM.Length <= 0&&list.Count==0)
                        {
                            marsg = "您的微信还未绑定手机号！";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = marsg;
                            // This return skips the assignment of data after the try, while the
                            // finally block still closes the connection.
                            return;
                        }
                        break;
                }
                #endregion
            }
            catch (Exception ee)
            {
                marsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = marsg;
                    errorLogstr = marsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = marsg;
                    errorLogstr = marsg + " " + ee.Message + " " + dbcmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetGiftCardTransferBill:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + errorLogstr + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }

            #region 返回处理信息
            // marsg is set only on paths that return before this point, so data receives the list,
            // which is empty when no transfer matched.
            if (marsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = marsg;
            }
            AppInterfaceData.data = list;
            #endregion

        }
    }




}
