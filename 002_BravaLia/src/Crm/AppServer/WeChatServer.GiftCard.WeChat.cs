/*
 * Serves WeChat H5 requests that show gift-card transfer records and that bind a mobile number to
 * a WeChat union id, reading and writing the CRMDB database. Each public method fills an out
 * CrmAppInterface: it stamps a timestamp, opens its own connection, and on failure sets apiStatus
 * to 1 with a generic message in info, writes the detail to the error log and returns, while
 * success leaves the payload in data. The three detail methods share one flow: load one transfer
 * header from CARD_ZZJL by bill number and the caller's union id, turn its STATUS code into a
 * readable note, then list the transferred cards from CARD_ZZJLITEM and sum their face values.
 * Request text reaches SQL through EscapeSqlText or, in the member variant, as command parameters.
 */
using System;
using System.Data;
using System.Web;
using System.Data.Common;
using EVVONEX.Pub;
using System.Text;
using static BravaLia.Crm.AppServer.CrmAppServerPlatform;
using ICrmLib;
using BravaLia.Crm.AppServer;
using PaymentLib;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace BravaLia.Crm.AppServer
{
    public partial class WeChatBuyGiftCardProc
    {
        //查看礼品卡转赠详单
        public static void WeChatgetGiftCardTransferBillDetail(out CrmAppInterface AppInterfaceData, WeChatBillDetailCondition conditon, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Msg stays empty on the success path; it is set only when a request is rejected or
            // fails, and the tail of the method copies it into the response if it is not empty.
            string Msg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            // The timestamp is set before the connection is opened, so error responses carry it as
            // well.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);

            string TempMinMsg = string.Empty;
            CardTransferDetail myData = new CardTransferDetail();
            // Each call takes its own connection for the "CRMDB" entry; the finally block of the
            // main try closes it on every way out, including the early returns inside that try.
            DbConnection myConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand myComm = myConn.CreateCommand();
            DbDataReader myReader = null;
            StringBuilder strSQL = new StringBuilder();
            try
            {
                // Opening has its own try because the finally that closes the connection belongs
                // only to the main try below; a failed open returns straight from its catch.
                myConn.Open();
            }
            catch (System.Exception e)
            {
                Msg = "微信服务处理出错";
                // Database exceptions are logged with their message only; any other exception also
                // logs myComm.CommandText, which is still empty here because no query has been
                // built yet.
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Msg;
                    TempMinMsg = Msg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Msg;
                    TempMinMsg = Msg + " " + e.Message + " " + myComm.CommandText;
                }
                // The log line carries the caller's union id and the time of day so the failing
                // request can be traced, while the client only sees the generic text in info.
                CrmPubUtils.WriteErrorLog("WeChatServerGetGiftCardTransferBillDetail:" + "unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + TempMinMsg + "\r\n");
                return;
            }
            try
            {
                int CompanyId = AppHtml5InterfaceData.publicid;
                string UnionId = AppHtml5InterfaceData.unionid;
                string OpenId = AppHtml5InterfaceData.openid;
                int status = 0;
                DateTime receiveTime = System.DateTime.MinValue;
                DateTime rejectTime = System.DateTime.MinValue;
                // The builder is reused for both queries, so its length is reset to zero before
                // each one is built.
                strSQL.Length = 0;
                // Columns 1 and 8 both select ZSSJ, so billTime and sendTime end up with the same
                // value; HFSJ and QXSJ only feed the status note and are not returned directly.
                strSQL.Append(" select a.JLBH,a.ZSSJ,a.STATUS,a.SJHM,a.NAME_FROM,a.ZYXX,a.HFSJ,a.QXSJ,a.ZSSJ,a.NAME_TO from CARD_ZZJL a");
                strSQL.Append(" where a.JLBH=" + conditon.billId);
                // Filtering on UNIONID_FROM means only the sender of a transfer can open it here;
                // a bill number that belongs to another sender yields no row and the not-found
                // reply. The union id is escaped so a quote in it cannot close the literal.
                strSQL.Append(" and a.UNIONID_FROM='" + EscapeSqlText(myConn, UnionId) + "'");
                myComm.CommandText = strSQL.ToString();
                // Every statement is written to the SQL log before it runs, so the log shows the
                // exact text sent to the database.
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myComm.CommandText + "\r\n");
                myReader = myComm.ExecuteReader();
                // Only the first row is read; a bill number is taken to identify one record.
                if (myReader.Read())
                {
                    myData.billId = BravaLia.Pub.DbUtils.GetInt(myReader, 0);
                    myData.billTime = BravaLia.Pub.DbUtils.GetDateTime(myReader, 1);
                    status = BravaLia.Pub.DbUtils.GetInt(myReader, 2);
                    myData.sendPhone = BravaLia.Pub.DbUtils.GetString(myReader, 3);
                    // The raw SJHM column is passed through CrmEnCryptUtils.DecSJHM, which also
                    // receives the open command, and its result replaces the value just read.
                    myData.sendPhone = CrmEnCryptUtils.DecSJHM(myData.sendPhone, myComm);
                    myData.nickName = BravaLia.Pub.DbUtils.GetString(myReader, 4, Config.DbCharSetIsNotChinese, 200);
                    myData.sendMessage = BravaLia.Pub.DbUtils.GetString(myReader, 5, Config.DbCharSetIsNotChinese, 200);
                    receiveTime = BravaLia.Pub.DbUtils.GetDateTime(myReader, 6);
                    rejectTime = BravaLia.Pub.DbUtils.GetDateTime(myReader, 7);
                    myData.sendTime = BravaLia.Pub.DbUtils.GetDateTime(myReader, 8);//转赠时间
                    myData.sendName = BravaLia.Pub.DbUtils.GetString(myReader, 9, Config.DbCharSetIsNotChinese, 200);
                }
                // The reader is closed before the command is reused for the item query, because
                // the command cannot run a second reader while the first one is still open.
                myReader.Close();
                // billId keeps its initial value when no row was read, so a value not above zero
                // means nothing matched; this return still passes through the finally, and data is
                // left unset.
                if (!(myData.billId > 0))
                {
                    Msg = "未查询到订单信息！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Msg;
                    return;
                }
                // Codes outside 0 to 4 leave statusNote as the object was created. The times are
                // turned into text with DateTime.ToString, so their format follows the server
                // culture.
                switch (status)
                {
                    case 0:
                        myData.statusNote = "对方还未接收";
                        break;
                    case 1:
                        myData.statusNote = "对方于" + receiveTime.ToString() + "接收";
                        break;
                    case 2:
                        myData.statusNote = "对方于" + receiveTime.ToString() + "拒绝接收";
                        break;
                    case 3:
                        myData.statusNote = "已取消赠送";
                        break;
                    // Status 4 reports the automatic return with QXSJ, read above into rejectTime.
                    case 4:
                        myData.statusNote = "对方长时间未接受，系统于" + rejectTime.ToString() + "自动返还";
                        break;
                }
                // The list is created before the query, so a bill without items still returns an
                // empty list and a totalMoney of 0.
                myData.item = new System.Collections.Generic.List<GiftCardAccount>();
                double money = 0;
                strSQL.Length = 0;
                // The item query is built per database: MySQL gets an ANSI left join, any other
                // engine the (+) outer-join form. Both keep a card whose KMID has no CARD_KMDEF
                // row, with IMG coming back empty.
                if (BravaLia.Pub.DbUtils.GetDbSystemName(myConn) == "MYSQL")
                {
                    strSQL.Append(" select a.MZJE,c.IMG,a.YXQ from CARD_ZZJLITEM a,WX_MZKXX b left join CARD_KMDEF c on b.KMID=c.KMID");
                    strSQL.Append(" where a.CARDID=b.CARDID ");
                }
                else
                {
                    strSQL.Append(" select a.MZJE,c.IMG,a.YXQ from CARD_ZZJLITEM a,WX_MZKXX b,CARD_KMDEF c");
                    strSQL.Append(" where a.CARDID=b.CARDID and b.KMID=c.KMID(+)");
                }
                // Items are selected by the same bill number that the header query has just tied
                // to the caller.
                strSQL.Append(" and a.JLBH=" + conditon.billId);
                myComm.CommandText = strSQL.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myComm.CommandText + "\r\n");
                myReader = myComm.ExecuteReader();
                // Each row adds its MZJE to the running total; for example rows of 100 and 50 give
                // two list entries and a totalMoney of 150.
                while (myReader.Read())
                {
                    GiftCardAccount result = new GiftCardAccount();
                    money = money + BravaLia.Pub.DbUtils.GetDouble(myReader, 0);
                    result.money = BravaLia.Pub.DbUtils.GetDouble(myReader, 0);
                    // The stored image path is turned into a client URL by ImageMakeBuildWildeUrl
                    // before it is returned.
                    result.imgUrl = CrmPubUtils.ImageMakeBuildWildeUrl(BravaLia.Pub.DbUtils.GetString(myReader, 1, Config.DbCharSetIsNotChinese, 200));
                    result.vaildDate = BravaLia.Pub.DbUtils.GetDateTime(myReader, 2);
                    myData.item.Add(result);
                }
                myReader.Close();
                myData.totalMoney = money;
            }
            catch (System.Exception e)
            {
                // Same handling as a failed open, except that CommandText now holds the last
                // statement built, so non-database errors are logged with the SQL that was
                // running.
                Msg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Msg;
                    TempMinMsg = Msg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Msg;
                    TempMinMsg = Msg + " " + e.Message + " " + myComm.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatServerGetGiftCardTransferBillDetail:" + "unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + TempMinMsg + "\r\n");

                return;
            }
            finally
            {
                // The connection is closed here after success, after the not-found return and
                // after either catch returns.
                myConn.Close();
            }
            // Every path that sets Msg has already returned, so on reaching this point it is still
            // empty and the reply keeps its success status.
            if (Msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = Msg;
            }
            // Only a fully loaded result reaches this line; every failure path has returned with
            // data unset.
            AppInterfaceData.data = myData;
        }
        //查看待领取卡票详单
        public static void WeChatgetGiftCardNogetBillDetail(out CrmAppInterface AppInterfaceData, WeChatBillDetailCondition conditon, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Same request handling as the transfer detail above; the difference is that the
            // header lookup also lets the receiving side open the record.
            string Msg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);

            string TempMinMsg = string.Empty;
            CardTransferDetail myData = new CardTransferDetail();
            DbConnection myConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand myComm = myConn.CreateCommand();
            DbDataReader myReader = null;
            StringBuilder strSQL = new StringBuilder();
            try
            {
                myConn.Open();
            }
            catch (System.Exception e)
            {
                Msg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Msg;
                    TempMinMsg = Msg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Msg;
                    TempMinMsg = Msg + " " + e.Message + " " + myComm.CommandText;
                }
                // This log prefix names this method, so its errors can be told apart from the
                // transfer detail's.
                CrmPubUtils.WriteErrorLog("WeChatGetGiftCardNogetBillDetail:" + "unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + TempMinMsg + "\r\n");
                return;
            }
            try
            {
                int CompanyId = AppHtml5InterfaceData.publicid;
                string UnionId = AppHtml5InterfaceData.unionid;
                string OpenId = AppHtml5InterfaceData.openid;
                int status = 0;
                DateTime receiveTime = System.DateTime.MinValue;
                DateTime rejectTime = System.DateTime.MinValue;
                strSQL.Length = 0;
                strSQL.Append(" select a.JLBH,a.ZSSJ,a.STATUS,a.SJHM,a.NAME_FROM,a.ZYXX,a.HFSJ,a.QXSJ,a.ZSSJ,a.NAME_TO from CARD_ZZJL a");
                strSQL.Append(" where a.JLBH=" + conditon.billId);
                strSQL.Append(" and a.UNIONID_FROM='" + EscapeSqlText(myConn, UnionId) + "'");
                // UNION joins the sender match with a branch through WX_CARDPHONEXX: a record
                // whose SJHM equals the phone bound to the caller's union id is also returned, so
                // the recipient can see it. UNION drops duplicate rows, so a caller matching both
                // branches gets one row.
                strSQL.Append(" union");
                strSQL.Append(" select a.JLBH,a.ZSSJ,a.STATUS,a.SJHM,a.NAME_FROM,a.ZYXX,a.HFSJ,a.QXSJ,a.ZSSJ,a.NAME_TO from CARD_ZZJL a,WX_CARDPHONEXX b");
                // Both branches filter on the same bill number, so only rows of that one record
                // can come back, and only the first is read.
                strSQL.Append(" where  a.SJHM=b.SJHM  and  a.JLBH=" + conditon.billId);
                strSQL.Append(" and b.UNIONID='" + EscapeSqlText(myConn, UnionId) + "'");
                myComm.CommandText = strSQL.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myComm.CommandText + "\r\n");
                myReader = myComm.ExecuteReader();
                if (myReader.Read())
                {
                    myData.billId = BravaLia.Pub.DbUtils.GetInt(myReader, 0);
                    myData.billTime = BravaLia.Pub.DbUtils.GetDateTime(myReader, 1);
                    status = BravaLia.Pub.DbUtils.GetInt(myReader, 2);
                    myData.sendPhone = BravaLia.Pub.DbUtils.GetString(myReader, 3);
                    myData.sendPhone = CrmEnCryptUtils.DecSJHM(myData.sendPhone, myComm);
                    // Name fields here are read with a length of 30 instead of the 200 used in the
                    // transfer detail.
                    myData.nickName = BravaLia.Pub.DbUtils.GetString(myReader, 4, Config.DbCharSetIsNotChinese, 30);
                    myData.sendMessage = BravaLia.Pub.DbUtils.GetString(myReader, 5, Config.DbCharSetIsNotChinese, 200);
                    receiveTime = BravaLia.Pub.DbUtils.GetDateTime(myReader, 6);
                    rejectTime = BravaLia.Pub.DbUtils.GetDateTime(myReader, 7);
                    myData.sendTime = BravaLia.Pub.DbUtils.GetDateTime(myReader, 8);//转赠时间
                    myData.sendName = BravaLia.Pub.DbUtils.GetString(myReader, 9, Config.DbCharSetIsNotChinese, 30);
                }
                myReader.Close();
                if (!(myData.billId > 0))
                {
                    Msg = "未查询到订单信息！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Msg;
                    // As above, the return goes through the finally, which closes the connection.
                    return;
                }
                switch (status)
                {
                    case 0:
                        myData.statusNote = "对方还未接收";
                        break;
                    case 1:
                        myData.statusNote = "对方于" + receiveTime.ToString() + "接收";
                        break;
                    case 2:
                        // A refusal is reported with QXSJ here, the same column that case 4 uses
                        // for the automatic return.
                        myData.statusNote = "对方于" + rejectTime.ToString() + "拒绝接收";
                        break;
                    case 3:
                        myData.statusNote = "已取消赠送";
                        break;
                    case 4:
                        myData.statusNote = "对方长时间未接受，系统于" + rejectTime.ToString() + "自动返还";
                        break;
                }
                myData.item = new System.Collections.Generic.List<GiftCardAccount>();
                double money = 0;
                strSQL.Length = 0;
                // Same per-database item query as in the transfer detail, keyed on the bill number
                // confirmed by the header query.
                if (BravaLia.Pub.DbUtils.GetDbSystemName(myConn) == "MYSQL")
                {
                    strSQL.Append(" select a.MZJE,c.IMG,a.YXQ from CARD_ZZJLITEM a,WX_MZKXX b left join CARD_KMDEF c on b.KMID=c.KMID");
                    strSQL.Append(" where a.CARDID=b.CARDID ");
                }
                else
                {
                    strSQL.Append(" select a.MZJE,c.IMG,a.YXQ from CARD_ZZJLITEM a,WX_MZKXX b,CARD_KMDEF c");
                    strSQL.Append(" where a.CARDID=b.CARDID and b.KMID=c.KMID(+)");
                }
                strSQL.Append(" and a.JLBH=" + conditon.billId);
                myComm.CommandText = strSQL.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myComm.CommandText + "\r\n");
                myReader = myComm.ExecuteReader();
                // Each item adds its MZJE to money; the sum becomes totalMoney once the reader is
                // done.
                while (myReader.Read())
                {
                    GiftCardAccount result = new GiftCardAccount();
                    money = money + BravaLia.Pub.DbUtils.GetDouble(myReader, 0);
                    result.money = BravaLia.Pub.DbUtils.GetDouble(myReader, 0);
                    result.imgUrl = CrmPubUtils.ImageMakeBuildWildeUrl(BravaLia.Pub.DbUtils.GetString(myReader, 1, Config.DbCharSetIsNotChinese, 200));
                    result.vaildDate = BravaLia.Pub.DbUtils.GetDateTime(myReader, 2);
                    myData.item.Add(result);
                }
                myReader.Close();
                myData.totalMoney = money;
            }
            catch (System.Exception e)
            {
                Msg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Msg;
                    TempMinMsg = Msg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Msg;
                    TempMinMsg = Msg + " " + e.Message + " " + myComm.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetGiftCardNogetBillDetail:" + "unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + TempMinMsg + "\r\n");

                return;
            }
            finally
            {
                myConn.Close();
            }
            if (Msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = Msg;
            }
            AppInterfaceData.data = myData;
        }
        //查看会员待领取卡票详单
        public static void WeChatgetGiftCardNogetBillDetailMC(out CrmAppInterface AppInterfaceData, WeChatBillDetailCondition conditon, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Same as the recipient-aware detail above, but the caller's union id is sent as
            // command parameters instead of being escaped into the SQL text.
            string Msg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);

            string TempMinMsg = string.Empty;
            CardTransferDetail myData = new CardTransferDetail();
            DbConnection myConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand myComm = myConn.CreateCommand();
            DbDataReader myReader = null;
            StringBuilder strSQL = new StringBuilder();
            try
            {
                myConn.Open();
            }
            catch (System.Exception e)
            {
                Msg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Msg;
                    TempMinMsg = Msg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Msg;
                    TempMinMsg = Msg + " " + e.Message + " " + myComm.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetGiftCardNogetBillDetailmc:" + "unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + TempMinMsg + "\r\n");
                return;
            }
            try
            {
                int CompanyId = AppHtml5InterfaceData.publicid;
                string UnionId = AppHtml5InterfaceData.unionid;
                string OpenId = AppHtml5InterfaceData.openid;
                int status = 0;
                DateTime receiveTime = System.DateTime.MinValue;
                DateTime rejectTime = System.DateTime.MinValue;
                strSQL.Length = 0;
                strSQL.Append(" select a.JLBH,a.ZSSJ,a.STATUS,a.SJHM,a.NAME_FROM,a.ZYXX,a.HFSJ,a.QXSJ,a.ZSSJ,a.NAME_TO from CARD_ZZJL a");
                strSQL.Append(" where a.JLBH=" + conditon.billId);
                // SpellSqlParameter appends the condition on UNIONID_FROM to the builder; the
                // union id itself is not placed in the text but bound by name further down.
                BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, strSQL, " and a.", "UNIONID_FROM", "=");
                strSQL.Append(" union");
                strSQL.Append(" select a.JLBH,a.ZSSJ,a.STATUS,a.SJHM,a.NAME_FROM,a.ZYXX,a.HFSJ,a.QXSJ,a.ZSSJ,a.NAME_TO from CARD_ZZJL a,WX_CARDPHONEXX b");
                strSQL.Append(" where  a.SJHM=b.SJHM  and  a.JLBH=" + conditon.billId);
                // The second UNION branch gets its condition the same way, on UNIONID of
                // WX_CARDPHONEXX.
                BravaLia.Pub.DbUtils.SpellSqlParameter(myConn, strSQL, " and b.", "UNIONID", "=");
                myComm.CommandText = strSQL.ToString();
                // The SQL log is written before the parameters are added, so it records the
                // statement without the union id value.
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myComm.CommandText + "\r\n");
                // Both parameters carry the same union id, one for each UNION branch; they are
                // added after the text is set and before the reader runs, with a size of 100 and
                // the charset flag passed to the helper.
                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(myComm, 100, "UNIONID_FROM", UnionId, Config.DbCharSetIsNotChinese);
                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(myComm, 100, "UNIONID", UnionId, Config.DbCharSetIsNotChinese);
                myReader = myComm.ExecuteReader();
                if (myReader.Read())
                {
                    myData.billId = BravaLia.Pub.DbUtils.GetInt(myReader, 0);
                    myData.billTime = BravaLia.Pub.DbUtils.GetDateTime(myReader, 1);
                    status = BravaLia.Pub.DbUtils.GetInt(myReader, 2);
                    myData.sendPhone = BravaLia.Pub.DbUtils.GetString(myReader, 3);
                    myData.sendPhone = CrmEnCryptUtils.DecSJHM(myData.sendPhone, myComm);
                    myData.nickName = BravaLia.Pub.DbUtils.GetString(myReader, 4, Config.DbCharSetIsNotChinese, 30);
                    myData.sendMessage = BravaLia.Pub.DbUtils.GetString(myReader, 5, Config.DbCharSetIsNotChinese, 200);
                    receiveTime = BravaLia.Pub.DbUtils.GetDateTime(myReader, 6);
                    rejectTime = BravaLia.Pub.DbUtils.GetDateTime(myReader, 7);
                    myData.sendTime = BravaLia.Pub.DbUtils.GetDateTime(myReader, 8);//转赠时间
                    myData.sendName = BravaLia.Pub.DbUtils.GetString(myReader, 9, Config.DbCharSetIsNotChinese, 30);
                }
                myReader.Close();
                // Parameters are cleared after the header is read so the item query, which uses
                // none, does not run with leftover bindings.
                myComm.Parameters.Clear();
                // A value not above zero means neither branch matched this bill for the caller.
                if (!(myData.billId > 0))
                {
                    Msg = "未查询到订单信息！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Msg;
                    return;
                }
                switch (status)
                {
                    case 0:
                        myData.statusNote = "对方还未接收";
                        break;
                    case 1:
                        myData.statusNote = "对方于" + receiveTime.ToString() + "接收";
                        break;
                    case 2:
                        // Refusals use rejectTime here, as in the recipient detail above.
                        myData.statusNote = "对方于" + rejectTime.ToString() + "拒绝接收";
                        break;
                    case 3:
                        myData.statusNote = "已取消赠送";
                        break;
                    case 4:
                        myData.statusNote = "对方长时间未接受，系统于" + rejectTime.ToString() + "自动返还";
                        break;
                }
                myData.item = new System.Collections.Generic.List<GiftCardAccount>();
                double money = 0;
                strSQL.Length = 0;
                // The item query carries no parameters, so the cleared collection above leaves the
                // command ready for it.
                if (BravaLia.Pub.DbUtils.GetDbSystemName(myConn) == "MYSQL")
                {
                    strSQL.Append(" select a.MZJE,c.IMG,a.YXQ from CARD_ZZJLITEM a,WX_MZKXX b left join CARD_KMDEF c on  b.KMID=c.KMID");
                    strSQL.Append(" where a.CARDID=b.CARDID ");
                }
                else
                {
                    strSQL.Append(" select a.MZJE,c.IMG,a.YXQ from CARD_ZZJLITEM a,WX_MZKXX b,CARD_KMDEF c");
                    strSQL.Append(" where a.CARDID=b.CARDID and b.KMID=c.KMID(+)");
                }
                strSQL.Append(" and a.JLBH=" + conditon.billId);
                myComm.CommandText = strSQL.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myComm.CommandText + "\r\n");
                myReader = myComm.ExecuteReader();
                while (myReader.Read())
                {
                    GiftCardAccount result = new GiftCardAccount();
                    money = money + BravaLia.Pub.DbUtils.GetDouble(myReader, 0);
                    result.money = BravaLia.Pub.DbUtils.GetDouble(myReader, 0);
                    result.imgUrl = CrmPubUtils.ImageMakeBuildWildeUrl(BravaLia.Pub.DbUtils.GetString(myReader, 1, Config.DbCharSetIsNotChinese, 200));
                    result.vaildDate = BravaLia.Pub.DbUtils.GetDateTime(myReader, 2);
                    myData.item.Add(result);
                }
                myReader.Close();
                // totalMoney is the sum of every MZJE read for this bill.
                myData.totalMoney = money;
            }
            catch (System.Exception e)
            {
                Msg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Msg;
                    TempMinMsg = Msg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Msg;
                    TempMinMsg = Msg + " " + e.Message + " " + myComm.CommandText;
                }
                // The log prefix marks the member variant.
                CrmPubUtils.WriteErrorLog("WeChatGetGiftCardNogetBillDetailMC:" + "unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + TempMinMsg + "\r\n");
                return;
            }
            finally
            {
                myConn.Close();
            }
            if (Msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = Msg;
            }
            AppInterfaceData.data = myData;
        }
        #region
        public static void WeChatSubmitPhoneForWeChat(out CrmAppInterface AppInterfaceData, WeChatSendVerifyCode condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Binds the mobile number in the request to the caller's union id by inserting one
            // WX_CARDPHONEXX row, but only after two lookups show that neither the union id nor
            // the number is bound yet.
            string Msg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);

            string TempMinMsg = string.Empty;
            string TempMessage = string.Empty;

            DbConnection myConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand myComm = myConn.CreateCommand();
            DbDataReader myReader = null;
            StringBuilder strSQL = new StringBuilder();
            try
            {
                myConn.Open();
            }
            catch (System.Exception e)
            {
                Msg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Msg;
                    TempMinMsg = Msg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Msg;
                    TempMinMsg = Msg + " " + e.Message + " " + myComm.CommandText;
                }
                // A failed open is logged under a fixed prefix without the union id.
                CrmPubUtils.WriteErrorLog("WeChatSubmitBuyGiftCardPay:" + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + TempMinMsg + "\r\n");
                return;
            }
            try
            {
                string UnionId = AppHtml5InterfaceData.unionid;
                int CompanyId = AppHtml5InterfaceData.publicid;
                string OpenId = AppHtml5InterfaceData.openid;
                string retPhone = string.Empty;
                strSQL.Length = 0;
                // First check: if this union id already has a row with a phone number, the request
                // is refused with a message that the WeChat account is already bound.
                strSQL.Append(" select SJHM from WX_CARDPHONEXX where UNIONID='" + EscapeSqlText(myConn, UnionId) + "'");
                myComm.CommandText = strSQL.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myComm.CommandText + "\r\n");
                myReader = myComm.ExecuteReader();
                if (myReader.Read())
                {
                    retPhone = BravaLia.Pub.DbUtils.GetString(myReader, 0);
                }
                myReader.Close();
                // No parameters were added for these lookups; the collection is emptied before the
                // command text is replaced.
                myComm.Parameters.Clear();
                if (retPhone.Length > 0)
                {
                    Msg = "您的微信已经绑定手机号！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Msg;
                    return;
                }
                string retUnionID = string.Empty;
                strSQL.Length = 0;
                // Second check: a mobile number already bound to any union id is refused, so this
                // method never binds one number to a second WeChat account.
                strSQL.Append(" select UNIONID from WX_CARDPHONEXX where SJHM='" + EscapeSqlText(myConn, condition.mobile) + "'");
                myComm.CommandText = strSQL.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myComm.CommandText + "\r\n");
                myReader = myComm.ExecuteReader();
                if (myReader.Read())
                {
                    retUnionID = BravaLia.Pub.DbUtils.GetString(myReader, 0);
                }
                myReader.Close();
                myComm.Parameters.Clear();
                // Both checks return before any transaction is started, so a refused request
                // writes nothing.
                if (retUnionID.Length > 0)
                {
                    Msg = "您的手机号已经绑定微信了！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Msg;
                    return;
                }
                // The insert runs in a transaction that is committed on success; an exception
                // rolls it back before the error is reported.
                DbTransaction myTrans = myConn.BeginTransaction();
                try
                {
                    // ADO.NET does not attach a pending transaction to a command by itself, so the
                    // command is given it before the insert runs.
                    myComm.Transaction = myTrans;

                    strSQL.Length = 0;
                    strSQL.Append(" insert into WX_CARDPHONEXX(UNIONID,SJHM)");
                    // Both values go through EscapeSqlText, so a null or empty mobile is stored as
                    // an empty string.
                    strSQL.Append(" values('" + EscapeSqlText(myConn, UnionId) + "'");
                    strSQL.Append(",'" + EscapeSqlText(myConn, condition.mobile));
                    strSQL.Append("')");
                    myComm.CommandText = strSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + myComm.CommandText + "\r\n");
                    myComm.ExecuteNonQuery();
                    if (Msg.Length > 0)
                    {
                        myTrans.Rollback();
                    }
                    else
                    {
                        myTrans.Commit();
                        // On success apiStatus is 0 and data holds a confirmation text instead of
                        // an object.
                        AppInterfaceData.apiStatus = 0;
                        AppInterfaceData.data = "保存成功";
                    }
                }
                catch (System.Exception e)
                {
                    // Rollback comes first so the row is not left pending while the error is
                    // logged and the method returns.
                    myTrans.Rollback();
                    Msg = "微信服务处理出错";
                    if (e is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Msg;
                        TempMinMsg = Msg + " " + e.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Msg;
                        TempMinMsg = Msg + " " + e.Message + " " + myComm.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitBuyGiftCardPay:" + "time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + TempMinMsg + "\r\n");
                    return;
                }
            }
            catch (System.Exception e)
            {
                // Errors from the two lookups, or from starting the transaction, are handled here.
                Msg = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Msg;
                    TempMinMsg = Msg + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Msg;
                    TempMinMsg = Msg + " " + e.Message + " " + myComm.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitBuyCouponPay:" + "time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + TempMinMsg + "\r\n");
                return;
            }
            finally
            {
                // The connection is closed after success, after either refusal and after any
                // failure in the main try.
                myConn.Close();
            }
            // Msg is still empty when this point is reached, so the reply set inside the
            // transaction block stands.
            if (Msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = Msg;
            }
        }
        #endregion

        /// <summary>
        /// Prepares text for a single-quoted SQL literal by doubling each single quote, so it's
        /// becomes it''s. On MySQL, where a backslash escapes characters inside strings by default,
        /// each backslash is doubled as well, so a\b becomes a\\b. Null or empty input gives an
        /// empty string, so the calling queries compare against '' instead of NULL.
        /// </summary>
        private static string EscapeSqlText(DbConnection conn, string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            string result = value.Replace("'", "''");
            // The database name is read from the connection on each call, so the same helper
            // serves both engines the item queries support.
            if (BravaLia.Pub.DbUtils.GetDbSystemName(conn) == "MYSQL")
                result = result.Replace("\\", "\\\\");
            return result;
        }
    }
}
