using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Common;
using System.Globalization;
using EVVONEX.Pub;
using BravaLia.Pub;
using BravaLia.Crm.WeChatPay;
using PaymentLib;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Static handlers with one static field and no other shared in-memory state. Handlers share
    /// data only through tables. WX_PLATENO is written by the bind, replace and unbind handlers and
    /// read by WeChatGetMyCarNumber. WECHAT_PARKPAY_CLJL and WECHAT_PARKPAY_CL are written by the
    /// order handlers and later updated or cleared by the success, failure and rePay branches.
    /// WX_HY_PLATENOLSJL is written by WeChatSubmitPayHYNumber and read by WeChatGetPayHYNumber.
    /// </summary>
    public class WeChatMyCarProc
    {
        /// <summary>
        /// Key passed to CrmEnCryptUtils.DesEncryptCardTrack15 when WeChatCentPayRule and
        /// WeChatCentPayRuleLs build QR_NEW. It is static and used by every request, so replacing
        /// it changes every QR payload produced afterwards.
        /// </summary>
        private static byte[] DesKey = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };//DES密钥（占位，部署时替换为实际密钥）

        /// <summary>
        /// 转义拼入SQL字符串常量的值中的单引号
        /// </summary>
        private static string SqlText(object value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal; for
            // example ab'c becomes ab''c. Non-string values go through ToString first. A null
            // value returns null, and both StringBuilder.Append and string concatenation add
            // nothing for null, so the literal ends up as an empty ''.
            if (value == null) return null;
            return value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 微信端-根据车牌号获取当前月该会员停车场停车记录
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="conditon"></param>
        /// <returns></returns>
        public static void WeChatGetParkRecord(out CrmAppInterface AppInterfaceData, WeChatParkrecord conditon, AppHtml5Interface AppHtml5InterfaceData)
        {

            // Returns in AppInterfaceData.data the member's parking records for one calendar
            // month, newest DJSJ first, each carrying its WX_PARKJLITEM payment lines. The member
            // is resolved first. A header query over WX_PARKJL and MDDY then runs, followed by one
            // item query per header on the same command. Any exception returns before data is
            // assigned, leaving apiStatus 1.
            String emsg = string.Empty;
            // emsg is the short text shown to the caller and emsgLog the longer text for the error
            // log. In this method emsg is set only inside the catch blocks, each of which returns.
            String emsgLog = string.Empty;

            // Created before the connection opens so the open-failure branch has an object to
            // fill. The member lookup later replaces it through its out parameter.
            AppInterfaceData = new CrmAppInterface();
            List<WeChatParkRecordList> result = new List<WeChatParkRecordList>();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            // The connection is opened in its own try so an open failure is reported before any
            // SQL is built. The finally below closes the connection only once the open has
            // succeeded.
            DbConnection connection = DbConnManager.GetDbConnection("CRMDB");
            DbCommand command = connection.CreateCommand();

            // One reader variable serves every query in turn. Each reader must be closed before
            // the shared command runs again.
            DbDataReader drd = null;
            StringBuilder sql = new StringBuilder();

            try
            {
                connection.Open();
            }
            catch (Exception ee)
            {
                // An open failure logs the exception message, and for non-MyDbException errors
                // also command.CommandText, which no query has set yet at this point.
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                // The error log line carries the unionid and the local time so the entry can be
                // matched to the caller.
                CrmPubUtils.WriteErrorLog("WeChatGetParkRecord:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo item;
                // FindVipBaseInformation assigns AppInterfaceData through its out parameter,
                // replacing the object created above. A positive apiStatus from it means no usable
                // member, and that result is returned as it stands.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out item, AppHtml5InterfaceData, command);
                if (AppInterfaceData.apiStatus > 0) return;

                int vipId = item.vipId;//获取会员编号
                string plateNo = conditon.plateno;//获取车牌号
                string openId = AppHtml5InterfaceData.openid;//获取OpenId

                DateTimeFormatInfo dt = new DateTimeFormatInfo();
                // The month arrives as year-month text. Appending -01 turns it into the first day
                // of that month. A new DateTimeFormatInfo is culture-independent, so the parse
                // does not follow the server culture. An empty or malformed yearmonth throws here,
                // and the outer catch reports the generic error.
                DateTime start = Convert.ToDateTime(conditon.yearmonth + "-01", dt);//查询的月份
                // Drops any time part so the range starts at midnight of the first day.
                start = start.Date;
                // The exclusive upper bound is the first day of the next month, so 28-, 30- and
                // 31-day months need no special case and December rolls into January of the next
                // year.
                DateTime end = start.AddMonths(1);//查询结束时间

                DateTime sysTime = DbUtils.GetDbServerTime(command);

                try
                {
                    // The command and builder are shared by all queries in this method, so
                    // parameters and text are reset before each new statement.
                    command.Parameters.Clear();
                    sql.Length = 0;
                    // Joins MDDY on MDID to obtain MDMC. The column order here fixes the reader
                    // indexes 0 to 7 used in the loop below, so any column added or moved must be
                    // matched there.
                    sql.Append(" select A.RCSJ,A.DJSJ,A.TCSC,A.TCJE,A.JYBH,A.CPH,B.MDMC,A.ORDERNO from WX_PARKJL A,MDDY B where A.MDID=B.MDID");
                    // Both the unionid and the member id from the lookup must match, so records
                    // under the same unionid but another HYID are excluded.
                    sql.Append(" and A.UNIONID='").Append(SqlText(AppHtml5InterfaceData.unionid)).Append("'")
                    .Append(" and HYID=").Append(vipId);
                    // The two placeholders give the half-open range KSRQ <= DJSJ < JSRQ. Their
                    // values are bound only after the SQL text is complete and logged.
                    sql.Append(" and A.DJSJ>= ");
                    DbUtils.SpellSqlParameter(connection, sql, "", "KSRQ", "");
                    sql.Append(" and A.DJSJ< ");
                    DbUtils.SpellSqlParameter(connection, sql, "", "JSRQ", "");
                    sql.Append(" and A.STATUS=1 ");
                    // A jlbh of zero or less applies no record filter; a positive one narrows the
                    // month to that single JYBH.
                    if (conditon.jlbh > 0) sql.Append(" and A.JYBH=").Append(conditon.jlbh);
                    // The filter applies only when a plate is given and it differs from the fixed
                    // prompt string. Dashes are removed on both sides, so a stored A-123 matches a
                    // submitted A123 and the other way round.
                    if (conditon.plateno.Length > 0 && conditon.plateno != "请选择车牌号码") sql.Append(" and replace(A.CPH,'-','')='").Append(SqlText(conditon.plateno.Replace("-", ""))).Append("'");
                    sql.Append(" order by A.DJSJ desc");
                    command.CommandText = sql.ToString();
                    // The SQL is logged before the parameters are bound, so the logged text shows
                    // placeholders rather than the dates.
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                          + "\r\n SQL=" + command.CommandText + "\r\n");
                    DbUtils.AddDatetimeInputParameterAndValue(command, "KSRQ", start);
                    DbUtils.AddDatetimeInputParameterAndValue(command, "JSRQ", end);
                    drd = command.ExecuteReader();
                    while (drd.Read())
                    {
                        WeChatParkRecordList wcprl = new WeChatParkRecordList();
                        // Added to the list before its fields are filled; the object is completed
                        // in place.
                        result.Add(wcprl);
                        // DateTime.ToString() without a format follows the server's current
                        // culture, so the text layout of both times depends on that setting.
                        wcprl.entertime = DbUtils.GetDateTime(drd, 0).ToString();
                        wcprl.endtime = DbUtils.GetDateTime(drd, 1).ToString();
                        wcprl.parktime = DbUtils.GetInt(drd, 2);
                        wcprl.totalmoney = DbUtils.GetDouble(drd, 3);
                        wcprl.jlbh = DbUtils.GetInt(drd, 4);
                        // The plate is read through the overload that takes the
                        // DbCharSetIsNotChinese flag and a length of 200. The other text columns
                        // use the plain overload.
                        wcprl.plateno = DbUtils.GetString(drd, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        wcprl.mdmc = DbUtils.GetString(drd, 6);
                        wcprl.orderno = DbUtils.GetString(drd, 7);
                    }
                    // The header reader has to be closed before the same command runs the
                    // per-record item queries.
                    drd.Close();
                    // One item query runs per header record, so a month with 30 records costs 31
                    // queries in total.
                    foreach (WeChatParkRecordList aa in result)
                    {
                        aa.listitem = new List<WeChatParkRecordListitem>();
                        sql.Length = 0;
                        command.Parameters.Clear();
                        // Item rows are matched on JYBH alone. Their column order gives indexes 0
                        // to 3 below.
                        sql.Append(" select JYBH,ZFLX,FKJE,DKBZ from WX_PARKJLITEM  ")
                        .Append(" where JYBH=").Append(aa.jlbh);
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                            + "\r\n SQL=" + command.CommandText + "\r\n");
                        drd = command.ExecuteReader();
                        while (drd.Read())
                        {
                            WeChatParkRecordListitem wc = new WeChatParkRecordListitem();
                            double jybh = DbUtils.GetDouble(drd, 0);//获取交易编号
                            double zflx = DbUtils.GetDouble(drd, 1);//获取支付类型
                            double fkje = DbUtils.GetDouble(drd, 2);//获取付款金额
                            string dkbz = DbUtils.GetString(drd, 3);//获取优惠说明(优惠类型)
                            // ZFLX selects which description field gets text; each of the values 0
                            // to 5 also copies JYBH, ZFLX and FKJE. For example, ZFLX 1 with FKJE
                            // 3 fills DKBZJF with text ending in 3. Values 4 and 5 both write
                            // DKBZYJ, with different wording. A row with any other ZFLX is still
                            // added, with all its fields left at their defaults.
                            if (zflx == 0)
                            {
                                wc.JYBH = jybh;
                                wc.ZFLX = zflx;
                                wc.FKJE = fkje;
                                wc.DKBZJMSC = "免费时长减免金额为" + fkje.ToString();
                            }
                            if (zflx == 1)
                            {
                                wc.JYBH = jybh;
                                wc.ZFLX = zflx;
                                wc.FKJE = fkje;
                                wc.DKBZJF = "积分抵扣金额为" + fkje.ToString();
                            }
                            if (zflx == 2)
                            {
                                wc.JYBH = jybh;
                                wc.ZFLX = zflx;
                                wc.FKJE = fkje;
                                wc.DKBZBMQ = "编码券优惠金额为" + fkje.ToString();
                            }
                            if (zflx == 3)
                            {
                                wc.JYBH = jybh;
                                wc.ZFLX = zflx;
                                wc.FKJE = fkje;
                                wc.DKBZYHQ = "优惠券优惠金额为" + fkje.ToString();
                            }
                            if (zflx == 4)
                            {
                                wc.JYBH = jybh;
                                wc.ZFLX = zflx;
                                wc.FKJE = fkje;
                                wc.DKBZYJ = "支付金额为" + fkje.ToString();
                            }
                            if (zflx == 5) //会员消费金额减免
                            {
                                wc.JYBH = jybh;
                                wc.ZFLX = zflx;
                                wc.FKJE = fkje;
                                wc.DKBZYJ = "消费减免金额为" + fkje.ToString();
                            }
                            // Every item row read is appended, whether or not one of the ZFLX
                            // branches filled it.
                            aa.listitem.Add(wc);
                        }
                        // Closed before the next header's item query reuses the command.
                        drd.Close();
                    }
                }
                catch (Exception ee)
                {
                    // Handles failures of the header and item queries; MyDbException logs only its
                    // message, other exceptions also log the SQL text that was running.
                    if (ee is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetParkRecord:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                    return;
                }
            }
            catch (Exception ee)
            {
                // Catches failures outside the inner try: the member lookup, date parsing and the
                // server-time read.
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetParkRecord:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            finally
            {
                // Runs on every exit after a successful open, including the early returns from
                // inside the try blocks.
                connection.Close();
            }
            // A non-empty emsg turns the response into a failure with null data.
            if (emsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = emsg;
                result = null;
            }
            // When nothing matches, an empty list is returned, and apiStatus keeps the
            // non-positive value the member lookup left.
            AppInterfaceData.data = result;
        }


        /// <summary>
        /// 微信端 -根据unionid查询该会员绑定的车牌号
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetMyCarNumber(out CrmAppInterface AppInterfaceData,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // Lists the plates bound to the caller's unionid in WX_PLATENO and returns them as
            // WeChatMyCar.Cars. No member lookup runs, so an unknown unionid simply yields an
            // empty list. The query has no ORDER BY, so the order is whatever the database
            // returns.
            String emsg = string.Empty;
            String emsgLog = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatMyCar wmc = new WeChatMyCar();
            List<WeChatMyCarList> wmcl = new List<WeChatMyCarList>();

            // The open failure below is reported before any query, as in the other handlers.
            DbConnection connection = DbConnManager.GetDbConnection("CRMDB");
            DbCommand command = connection.CreateCommand();

            DbDataReader drd = null;
            StringBuilder sql = new StringBuilder();
            
            try
            {
                connection.Open();
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetMyCarNumber:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            try
            {
                string unionid = AppHtml5InterfaceData.unionid;

                sql.Length = 0;
                // UNIONID is selected but only column 1, PLATENO, is read.
                sql.Append(" select UNIONID,PLATENO from WX_PLATENO where UNIONID='");
                sql.Append(SqlText(unionid) + "'");
                command.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                    + "\r\n SQL=" + command.CommandText + "\r\n");
                drd = command.ExecuteReader();
                while (drd.Read())
                {
                    WeChatMyCarList wmcr = new WeChatMyCarList();
                    // Each row becomes one WeChatMyCarList entry, appended before carNo is set.
                    wmcl.Add(wmcr);
                    wmcr.carNo = DbUtils.GetString(drd, 1);
                }
                drd.Close();

                command.Parameters.Clear();
                // The list is attached only after the reader finishes. Any exception returns
                // before data is assigned.
                wmc.Cars = wmcl;
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetMyCarNumber:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            finally
            {
                connection.Close();
            }
            if (emsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = emsg;
            }
            // With no error, data is the WeChatMyCar object, whose Cars list may be empty.
            AppInterfaceData.data = wmc;
        }

        /// <summary>
        /// 微信端 -获取停车场公告说明
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetCarNote(out CrmAppInterface AppInterfaceData,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // Returns the parking notice GGJS configured in WX_TCGGDEF for the caller's publicid,
            // wrapped in NoteCars.parkNote. No member lookup is made.
            String emsg = string.Empty;
            String emsgLog = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            // If no row matches, parkNote keeps whatever NoteCars sets on construction.
            NoteCars note = new NoteCars();

            DbConnection connection = DbConnManager.GetDbConnection("CRMDB");
            DbCommand command = connection.CreateCommand();

            DbDataReader drd = null;
            StringBuilder sql = new StringBuilder();

            try
            {
                connection.Open();
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetCarNote:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            try
            {
                sql.Length = 0;
                sql.Append(" select GGJS from WX_TCGGDEF where PUBLICID=");
                // publicid is appended as a number without quotes.
                sql.Append(AppHtml5InterfaceData.publicid);
                command.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                    + "\r\n SQL=" + command.CommandText + "\r\n");
                drd = command.ExecuteReader();
                // When several rows match, each read overwrites parkNote, so the last row returned
                // wins.
                while (drd.Read())
                {
                    note.parkNote = DbUtils.GetString(drd, 0);
                }
                drd.Close();
                command.Parameters.Clear();
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetCarNote:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            finally
            {
                connection.Close();
            }
            if (emsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = emsg;
            }
            // On success data is set to the note object even when no row was found.
            AppInterfaceData.data = note;
        }

        /// <summary>
        /// 微信端 -手机端车牌绑定
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="submitData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatSubmitMyCarNumber(out CrmAppInterface AppInterfaceData,
            WeChatUpdateMyCarInfo submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Binds one plate to the caller's unionid. Two checks come first: no unionid may
            // already hold the plate, and this unionid must hold at most four plates. When both
            // pass, a single WX_PLATENO row is inserted in a transaction and a success message is
            // returned in data. A failed check returns apiStatus 1 with its message and writes
            // nothing.
            String emsg = string.Empty;
            String emsgLog = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            DbConnection connection = DbConnManager.GetDbConnection("CRMDB");
            DbCommand command = connection.CreateCommand();

            DbDataReader drd = null;
            StringBuilder sql = new StringBuilder();

            try
            {
                connection.Open();
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitMyCarNumber:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo item;
                // Assigns AppInterfaceData through its out parameter, replacing the object created
                // above. The success and failure fields set later are written onto this
                // replacement.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out item, AppHtml5InterfaceData, command);

                string unionid = AppHtml5InterfaceData.unionid;
                string carNo = submitData.carNumber;

                WeChatVipCar wvc = new WeChatVipCar();
                wvc.carno = carNo;
                wvc.unionid = unionid;
                wvc.type = 1;

                int num = 0;
                sql.Length = 0;
                // The duplicate check spans all unionids: a plate bound by any member blocks the
                // bind. The value is compared exactly as sent, so a differently written plate
                // counts as a new one.
                sql.Append(" select count(1) from WX_PLATENO where PLATENO='").Append(SqlText(carNo)).Append("' ");
                command.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                          + "\r\n SQL=" + command.CommandText + "\r\n");
                drd = command.ExecuteReader();
                // count(1) returns a single row, so num holds the number of existing bindings of
                // this plate.
                if (drd.Read())
                {
                    num = DbUtils.GetInt(drd, 0);
                }
                drd.Close();
                command.Parameters.Clear();
                // Any existing binding stops the request before the limit check and before any
                // write.
                if (num > 0)
                {
                    emsg = "该车牌号已经使用过！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    return;
                }
                num = 0;
                sql.Length = 0;
                // Counts the plates already bound to this unionid for the per-member limit.
                sql.Append(" select count(*) SL from WX_PLATENO ");
                sql.Append(" where UNIONID='").Append(SqlText(unionid)).Append("'");
                command.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                          + "\r\n SQL=" + command.CommandText + "\r\n");
                drd = command.ExecuteReader();
                if (drd.Read())
                {
                    num = DbUtils.GetInt(drd, 0);
                }
                drd.Close();
                command.Parameters.Clear();
                // num above 4 means five or more plates are already bound. With exactly four, the
                // insert below brings the member to five, the most allowed.
                if (num > 4)
                {
                    emsg = "一个会员最多绑定5个车牌号！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    return;
                }

                DateTime sysTime = DbUtils.GetDbServerTime(command);

                // The transaction covers only the insert; both checks above ran outside it.
                DbTransaction transaction = connection.BeginTransaction();
                try
                {
                    command.Transaction = transaction;
                    sql.Length = 0;
                    sql.Append("insert into WX_PLATENO(UNIONID,PLATENO)");
                    sql.Append("values(");
                    sql.Append("'").Append(SqlText(unionid));
                    sql.Append("','").Append(SqlText(carNo));
                    sql.Append("'");
                    sql.Append(")");
                    command.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                          + "\r\n SQL=" + command.CommandText + "\r\n");

                    // Zero affected rows is treated as failure and leads to the rollback branch
                    // below.
                    if (command.ExecuteNonQuery() == 0)
                    {
                        emsg = "数据更新失败";
                    }
                    if (emsg.Length > 0)
                    {
                        // The rollback undoes the insert attempt. The caller gets a generic
                        // bind-failure text, while the log receives the specific message.
                        transaction.Rollback();
                        emsgLog = emsg;
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = "车牌号绑定失败";
                        CrmPubUtils.WriteErrorLog("WeChatSubmitMyCarNumber:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                        return;
                    }
                    // Commit precedes filling the response, so the reported success matches stored
                    // data.
                    transaction.Commit();
                    string result = "您的车牌号绑定成功";
                    AppInterfaceData.apiStatus = 0;
                    AppInterfaceData.data = result;
                }
                catch (Exception ee)
                {
                    // Rolls back the open transaction before reporting, so a failed insert leaves
                    // WX_PLATENO unchanged.
                    transaction.Rollback();
                    if (ee is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitMyCarNumber:unionid=" + AppHtml5InterfaceData.unionid
                             + ",time=" + System.DateTime.Now.ToLongTimeString()
                             + "\r\n" + emsgLog + "\r\n");
                    return;
                }
            }
            catch (Exception ee)
            {
                // Covers failures before the transaction: the lookup and the two counting queries.
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitMyCarNumber:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            finally
            {
                connection.Close();
            }
            if (emsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = emsg;
            }
        }

        /// <summary>
        /// 微信公众平台-我的车牌-车牌变更
        /// </summary>
        /// <param name="AppInterfaceData">接口传输基类</param>
        /// <param name="submitData">微信端提交的数据</param>
        /// <param name="AppHtml5InterfaceData">微信端传的数据</param>
        public static void WeChatUpdateMyCarNumber(out CrmAppInterface AppInterfaceData,
            WeChatUpdateMyCarInfo2 submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Replaces one bound plate. The WX_PLATENO row for oldcarNumber under this unionid is
            // deleted, then carNumber is inserted in a transaction. When the delete matches no
            // row, the method stops with an error and inserts nothing.
            String emsg = string.Empty;               //接口处理消息
            String emsgLog = string.Empty;            //接口处理消息记录
            AppInterfaceData = new CrmAppInterface(); //----公用类
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);//--当前时间

            DbConnection connection = DbConnManager.GetDbConnection("CRMDB");//连接对象
            DbCommand command = connection.CreateCommand();                                        //数据库连接对象

            DbDataReader drd = null;       //查询结果集对象
            StringBuilder sql = new StringBuilder();   //--定义查询语句

            try
            {
                connection.Open();
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatUpdateMyCarNumber:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            try
            {
                string unionid = AppHtml5InterfaceData.unionid;
                string carNo = submitData.carNumber;
                string cNo = submitData.oldcarNumber;

                sql.Length = 0;
                // Both the unionid and the old plate must match. A plate bound to another unionid
                // cannot be removed this way.
                sql.Append(" delete  from WX_PLATENO where UNIONID='").Append(SqlText(unionid)).Append("'");
                sql.Append(" and  PLATENO='").Append(SqlText(cNo)).Append("'");
                command.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                          + "\r\n SQL=" + command.CommandText + "\r\n");
                // Zero deleted rows means the old plate was not bound to this unionid.
                if (command.ExecuteNonQuery() == 0)
                {
                    emsg = "旧车牌号码删除失败！";
                }
                // Returns before the insert, so no new plate is added when the old one was not
                // found.
                if (emsg.Length > 0)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    return;
                }

                DateTime sysTime = DbUtils.GetDbServerTime(command);
                // Only the insert below runs under this transaction.
                DbTransaction transaction = connection.BeginTransaction();
                try
                {
                    command.Transaction = transaction;
                    sql.Length = 0;
                    sql.Append("insert into WX_PLATENO(UNIONID,PLATENO)");
                    sql.Append("values(");
                    sql.Append("'").Append(SqlText(unionid));
                    sql.Append("','").Append(SqlText(carNo));
                    sql.Append("'");
                    sql.Append(")");
                    command.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                          + "\r\n SQL=" + command.CommandText + "\r\n");
                    // Zero inserted rows is handled like a failure and rolled back.
                    if (command.ExecuteNonQuery() == 0)
                    {
                        emsg = "车牌号（" + carNo + "）更新失败！";
                    }
                    if (emsg.Length > 0)
                    {
                        transaction.Rollback();
                        emsgLog = emsg;
                        // The message naming the plate goes to the log through emsgLog, and the
                        // caller sees a generic update failure.
                        emsg = "车牌号码更新失败!";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        CrmPubUtils.WriteErrorLog("WeChatUpdateMyCarNumber:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                        return;
                    }
                    // Success reuses the bind handler's success text.
                    transaction.Commit();
                    string result = "您的车牌号绑定成功"; //提示用户更新操作成功
                    AppInterfaceData.apiStatus = 0;       //返回成功标识成功
                    AppInterfaceData.data = result;       //返回提示信息
                }
                catch (Exception ee)
                {
                    // An exception during the insert rolls it back before the error is logged.
                    transaction.Rollback();
                    if (ee is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatUpdateMyCarNumber:unionid=" + AppHtml5InterfaceData.unionid
                             + ",time=" + System.DateTime.Now.ToLongTimeString()
                             + "\r\n" + emsgLog + "\r\n");
                    return;
                }
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitMyCarNumber:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            finally
            {
                connection.Close();
            }
            if (emsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = emsg;
            }
        }

        /// <summary>
        /// 微信端 -根据会员卡类型和商户编号查询是否可以使用积分支付
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="submitData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatfindJifenMoney(out CrmAppInterface AppInterfaceData, 
            WeChatjifenmoney submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Works out how many points the member may spend on a fee and what amount that buys,
            // for the VipType, StoreId and HYID sent in. A shop code is resolved first. Then the
            // newest active HYK_JFDHBL rule is picked, the rule's FWFS, QDJF, DHJF and DHJE are
            // read, and the member's WCLJF from HYK_MDJF is summed over a scope chosen by FWFS.
            // Finally the whole DHJF units are counted. The member ids come from submitData, and
            // no member lookup runs.
            string emsg = string.Empty;
            string emsgLog = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            WeChatjifenmoney2 result = new WeChatjifenmoney2();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            DbConnection connection = DbConnManager.GetDbConnection("CRMDB");
            DbCommand command = connection.CreateCommand();

            DbDataReader drd = null;
            StringBuilder sql = new StringBuilder();

            try
            {
                connection.Open();
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatfindJifenMoney:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            try
            {
                int hyk_type = submitData.VipType;
                int mdid = submitData.StoreId;
                int hyid = submitData.HYID;

                DateTime sysTime = DbUtils.GetDbServerTime(command);
                try
                {
                    // dm receives the store's own MDDM. The shop-code choice below falls back to
                    // it.
                    string dm = "";
                    sql.Length = 0;
                    sql.Append(" select a.MDDM from MDDY a  where a.MDID =" + mdid.ToString());
                    command.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                        + "\r\n SQL=" + command.CommandText + "\r\n");
                    drd = command.ExecuteReader();
                    if (drd.Read())
                    {
                        // Read with the DbCharSetIsNotChinese flag and a maximum length of 40.
                        dm = DbUtils.GetString(drd, 0,
                            CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                    }
                    drd.Close();
                    command.Parameters.Clear();

                    string sh = "";
                    string shSpell = "";
                    int index = 0;
                    sql.Length = 0;
                    // Reads GXSHDM for this card type and store, together with the card type's
                    // JFDXFWFS from HYKDEF. Only the first row returned is used.
                    sql.Append(" select a.GXSHDM,b.JFDXFWFS from MDDY_GXSH a,HYKDEF b   where a.HYKTYPE = b.HYKTYPE and a.HYKTYPE=" + hyk_type.ToString());
                    sql.Append(" and  MDID=").Append(mdid);
                    command.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                        + "\r\n SQL=" + command.CommandText + "\r\n");
                    drd = command.ExecuteReader();
                    if (drd.Read())
                    {
                        shSpell = DbUtils.GetString(drd, 0,
                            CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                        index = DbUtils.GetInt(drd, 1);

                        // JFDXFWFS selects the shop code sh used in the fallback lookups. 0 gives
                        // the literal -1, 1 gives GXSHDM, and any other value gives the store's
                        // MDDM; for example, 2 with MDDM A01 yields sh A01. Without a matching
                        // row, sh stays empty.
                        if (index == 0)
                        {
                            sh = "-1";
                        }
                        else if (index == 1)
                        {
                            sh = shSpell;
                        }
                        else
                        {
                            sh = dm;
                        }
                    }
                    drd.Close();
                    command.Parameters.Clear();

                    int jlbh = 0;
                    command.Parameters.Clear();
                    sql.Length = 0;
                    // The first rule lookup takes the highest JLBH among LX 1 rules with STATUS 2
                    // for this store and card type, whose KSRQ to JSRQ span includes the database
                    // server time. Both bounds use the single RQ value bound below.
                    sql.Append(" select  max(JLBH)   from HYK_JFDHBL where ");
                    sql.Append("  KSRQ<= ");
                    DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                    sql.Append(" and JSRQ>= ");
                    DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                    sql.Append(" and  LX = 1  and STATUS = 2 and  MDID =").Append(mdid);
                    sql.Append(" and  HYKTYPE=").Append(hyk_type);
                    command.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                        + "\r\n SQL=" + command.CommandText + "\r\n");
                    DbUtils.AddDatetimeInputParameterAndValue(command, "RQ", sysTime);
                    drd = command.ExecuteReader();
                    // max() returns one row even when nothing matches, so this branch runs either
                    // way.
                    if (drd.Read())
                    {
                        jlbh = DbUtils.GetInt(drd, 0);
                    }
                    drd.Close();

                    // Fallback when the store lookup finds no rule: the same search with LX 10,
                    // keyed on the trimmed SHDM equal to sh instead of the store id.
                    if (jlbh <= 0)
                    {
                        command.Parameters.Clear();
                        sql.Length = 0;
                        sql.Append(" select  max(JLBH)   from HYK_JFDHBL where ");
                        sql.Append("  KSRQ<= ");
                        DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                        sql.Append(" and JSRQ>= ");
                        DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                        sql.Append(" and  LX =10  and STATUS = 2 and  trim(SHDM) ='").Append(sh + "'");
                        sql.Append(" and  HYKTYPE=").Append(hyk_type);
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                            + "\r\n SQL=" + command.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(command, "RQ", sysTime);
                        drd = command.ExecuteReader();
                        if (drd.Read())
                        {
                            jlbh = DbUtils.GetInt(drd, 0);
                        }
                        drd.Close();
                    }
                    command.Parameters.Clear();

                    int zfcs = 0;
                    double zfcs_card = 0;
                    double zfcs_card_1 = 0;
                    double dhje = 0;
                    double lsjfdhMax = 0;
                    double lsjfMax = 0;

                    // Without any rule the request fails with an empty info and returns. The outer
                    // finally still closes the connection.
                    if (jlbh == 0)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = "";
                        return;
                    }
                    else
                    {
                        // The chosen rule number is returned so the caller can refer to the same
                        // rule later.
                        result.jlbh = jlbh;
                        sql.Length = 0;
                        // FWFS goes to zfcs (scope of the balance), QDJF to zfcs_card (minimum
                        // balance), DHJF to zfcs_card_1 (points per unit) and DHJE to dhje (amount
                        // per unit).
                        sql.Append(" select FWFS,QDJF,DHJF,DHJE from HYK_JFDHBL where  JLBH=" + jlbh.ToString());
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                            + "\r\n SQL=" + command.CommandText + "\r\n");
                        drd = command.ExecuteReader();
                        if (drd.Read())
                        {
                            zfcs = DbUtils.GetInt(drd, 0);
                            zfcs_card = DbUtils.GetDouble(drd, 1);
                            zfcs_card_1 = DbUtils.GetDouble(drd, 2);
                            dhje = DbUtils.GetDouble(drd, 3);
                            result.qdjf = zfcs_card;
                            result.dhjf = zfcs_card_1;
                            result.dhje = dhje;
                        }
                        drd.Close();
                    }

                    command.Parameters.Clear();
                    // The balance scope follows FWFS. 0 sums WCLJF over all of the member's
                    // HYK_MDJF rows. 1 sums only rows at stores linked in MDDY_GXSH to this card
                    // type and shop code sh. Any other value reads the single row for this store.
                    if (zfcs == 0)
                    {
                        sql.Length = 0;
                        sql.Append(" select sum(WCLJF) WCLJF   from HYK_MDJF H where H.HYID =" + hyid.ToString());
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                            + "\r\n SQL=" + command.CommandText + "\r\n");
                        drd = command.ExecuteReader();
                        if (drd.Read())
                        {
                            lsjfdhMax = DbUtils.GetInt(drd, 0);
                        }
                    }
                    else if (zfcs == 1)
                    {
                        sql.Length = 0;
                        sql.Append(" select sum(WCLJF) WCLJF  from HYK_MDJF H,MDDY_GXSH  S where H.HYID =" + hyid.ToString());
                        sql.Append(" and H.MDID = S.MDID  and S.HYKTYPE =" + hyk_type.ToString());
                        sql.Append(" and S.GXSHDM ='" + sh + "'");
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                            + "\r\n SQL=" + command.CommandText + "\r\n");
                        drd = command.ExecuteReader();
                        if (drd.Read())
                        {
                            lsjfdhMax = DbUtils.GetDouble(drd, 0);
                        }
                    }
                    else
                    {
                        sql.Length = 0;
                        sql.Append(" select WCLJF   from HYK_MDJF H  where H.HYID =" + hyid.ToString());
                        sql.Append(" and H.MDID =" + mdid.ToString());
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                            + "\r\n SQL=" + command.CommandText + "\r\n");
                        drd = command.ExecuteReader();
                        if (drd.Read())
                        {
                            lsjfdhMax = DbUtils.GetDouble(drd, 0);
                        }
                    }
                    // A balance below QDJF fails with a message. Execution still reaches the end,
                    // so result goes back as data with jlbh, qdjf, dhjf and dhje set and the sj
                    // fields left at their defaults.
                    if (lsjfdhMax < zfcs_card)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = "积分不够抵现的起点积分！";
                    }
                    else
                    {
                        int timecount = 0;
                        // ljfdh starts at the balance less one DHJF unit; each loop pass accepts a
                        // further unit while the remainder stays non-negative.
                        double ljfdh = lsjfdhMax - zfcs_card_1;
                        // Counts whole DHJF units. With a balance of 250, QDJF 100, DHJF 100 and
                        // DHJE 5, ljfdh starts at 150. The loop runs twice (150, then 50) and
                        // stops at -50, so timecount is 2, sjdhjf 200 and sjdhje 10. The count
                        // equals the balance divided by DHJF rounded down. A DHJF of zero or less
                        // skips the loop and gives 0.
                        while (ljfdh >= 0 && zfcs_card_1 > 0)
                        {

                            timecount++;
                            ljfdh = ljfdh - zfcs_card_1;

                        }
                        // Both results scale with the unit count: the amount is units times DHJE
                        // and the points are units times DHJF.
                        lsjfMax = timecount * dhje;
                        result.sjdhjf = timecount * zfcs_card_1;
                        result.sjdhje = lsjfMax;
                    }

                }
                catch (Exception ee)
                {
                    // Failures among the lookups above are logged here; MyDbException logs its
                    // message, other exceptions add the SQL text that failed.
                    if (ee is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatfindJifenMoney:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                    return;
                }
            }
            catch (Exception ee)
            {
                // Covers failures before the inner try, such as the server-time read.
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatfindJifenMoney:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            finally
            {
                connection.Close();
            }
            if (emsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = emsg;
                result = null;
            }
            // On the success and low-balance paths data is the filled result object; only a
            // non-empty emsg clears it.
            AppInterfaceData.data = result;
        }


        /// <summary>
        /// 微信端 -积分支付
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="submitData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatSubmitParkingPaymentJifen(out CrmAppInterface AppInterfaceData,
            WeChatSubmitParkJifen submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Records a point payment for a parking order and deducts the points. It resolves the
            // member, prepares a gift item with couponMoney set to minus the points, writes one
            // Jifen_PARKJL row for the order number, and posts the change through
            // PromProc.SetPromGift, all in one transaction. An order number that already has a
            // Jifen_PARKJL row is rejected inside the transaction. A point value of zero skips
            // every write and commits an empty transaction.
            String emsg = string.Empty;
            String emsgLog = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            int vipid = 0;
            DbConnection connection = DbConnManager.GetDbConnection("CRMDB");
            DbCommand command = connection.CreateCommand();

            DbDataReader drd = null;
            StringBuilder sql = new StringBuilder();

            try
            {
                connection.Open();
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitParkingPaymentJifen:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo item;
                // Assigns AppInterfaceData through its out parameter. A positive apiStatus stops
                // the request, and the lookup's result is returned as it stands.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out item, AppHtml5InterfaceData, command);
                if (AppInterfaceData.apiStatus > 0) return;
                vipid = item.vipId;//获取会员编号
                
                int vipType = item.vipType;

                DateTime sysTime = DbUtils.GetDbServerTime(command);
                sysTime = DbUtils.GetDbServerTime(command);

                WeChatBillPrimaryKey key = new WeChatBillPrimaryKey();
                WeiXinOpenCardRuleBillItem wrbi = new WeiXinOpenCardRuleBillItem();
                // For a positive point count, couponMoney gets minus the points.
                // WeChatSubmitParkingPaymentJifenFail passes the same value with a positive sign.
                // GetPromPrimaryKey derives from this item the key that SetPromGift receives
                // below.
                if (submitData.point > 0)
                {
                    wrbi.couponMoney = -submitData.point;
                    wrbi.giftType = 2;
                    PromProc.GetPromPrimaryKey(wrbi, out key);
                }

                int count = 0;
                command.Parameters.Clear();
                sql.Length = 0;
                // Looks for an existing Jifen_PARKJL row with this ORDERNO before the transaction
                // starts.
                sql.Append(" select JLBH   from Jifen_PARKJL H  where ORDERNO ='" + SqlText(submitData.orderno) + "'");
                command.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                          + "\r\n SQL=" + command.CommandText + "\r\n");
                drd = command.ExecuteReader();
                if (drd.Read())
                {
                    count = 1;
                }
                drd.Close();
                if (count > 0)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = "此订单已经支付过了！";
                }

                DbTransaction transaction = connection.BeginTransaction();
                try
                {
                    if (submitData.point != 0)
                    {
                        string unionid = AppHtml5InterfaceData.unionid;
                        string openid = AppHtml5InterfaceData.openid;
                        int publicId = AppHtml5InterfaceData.publicid;

                        // Attaching the transaction makes the probe, the insert and the point
                        // posting below commit or roll back together.
                        command.Transaction = transaction;

                        // The next Jifen_PARKJL number is fetched before the duplicate probe
                        // decides whether an insert happens.
                        int jybh = SeqGenerator.GetSeq("CRMDB", "Jifen_PARKJL", 1);
                        command.Parameters.Clear();
                        sql.Length = 0;
                        // A no-op update (HYID = HYID) serves as an existence probe inside the
                        // transaction. Its affected-row count tells whether this ORDERNO is
                        // already stored. Zero rows means a new order and the insert runs. Any
                        // other count rejects the order as already paid.
                        sql.Append("update Jifen_PARKJL set HYID = HYID");
                        sql.Append(" where ORDERNO='").Append(SqlText(submitData.orderno)).Append("'");
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                            + "\r\n SQL=" + command.CommandText + "\r\n");
                        if (command.ExecuteNonQuery() == 0)
                        {
                            sql.Length = 0;
                            // The column list and the values below must stay in the same order:
                            // JLBH, HYID, MDID, GZJLBH, SJDHJF, SJDHJE, then TJSJ as a parameter,
                            // followed by the quoted texts and the numbers.
                            sql.Append(" insert into Jifen_PARKJL(JLBH,HYID,MDID,GZJLBH,SJDHJF,SJDHJE,TJSJ,ORDERNO,PLATENO,ENTERTIME,ENDTIME,PARKING_HOUR,PUBLICID,UNIONID,OPENID)");
                            sql.Append(" values( ");
                            sql.Append(" ").Append(jybh);
                            sql.Append(" ,").Append(vipid);
                            sql.Append(" ,").Append(submitData.storeId);
                            sql.Append(" ,").Append(submitData.gzid);
                            // Points are written with four decimals; for example 12.5 becomes
                            // 12.5000.
                            sql.Append(" ,").Append(submitData.point.ToString("f4"));
                            sql.Append(" ,").Append(submitData.je);
                            // TJSJ enters as a named parameter bound to the server time after the
                            // SQL text is complete.
                            DbUtils.SpellSqlParameter(command.Connection, sql, ",", "TJSJ", "");
                            sql.Append(" ,'").Append(SqlText(submitData.orderno)).Append("'");
                            sql.Append(" ,'").Append(SqlText(submitData.plateno)).Append("'");
                            sql.Append(" ,'").Append(SqlText(submitData.entertime)).Append("'");
                            sql.Append(" ,'").Append(SqlText(submitData.endtime)).Append("'");
                            sql.Append(" ,").Append(submitData.parkhour);
                            sql.Append(" ,").Append(publicId);
                            sql.Append(" ,'").Append(SqlText(unionid)).Append("'");
                            sql.Append(" ,'").Append(SqlText(openid)).Append("'");
                            sql.Append(")");
                            command.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                                + "\r\n SQL=" + command.CommandText + "\r\n");
                            DbUtils.AddDatetimeInputParameterAndValue(command, "TJSJ", sysTime);
                            command.ExecuteNonQuery();
                        }
                        else
                        {
                            // An existing order row rolls back the open transaction and returns
                            // before any points are posted.
                            AppInterfaceData.apiStatus = 1; //--- 30 积分抵现-写向数据库中已经存在了相同的订单号流水记录 ,返回失败
                            AppInterfaceData.info = "此订单已经支付过了！";
                            transaction.Rollback();
                            return;
                        }

                        string cardCode = item.cardCode;
                        WeChatChangeAccoutParameters wxcap = new WeChatChangeAccoutParameters();
                        // gzid is passed both as GZJLBH in the row above and as billId for the
                        // point posting, which ties the two together.
                        wxcap.billId = submitData.gzid;
                        wxcap.storeId = submitData.storeId;
                        wxcap.serverTime = sysTime;
                        wxcap.vipId = vipid;
                        wxcap.vipType = vipType;
                        // WeChatType 13, pointType 0 and crmType JFBDD are passed unchanged to
                        // SetPromGift, together with the note text.
                        wxcap.WeChatType = 13;
                        wxcap.note = "微信停车场积分支付";
                        wxcap.pointType = 0;
                        wxcap.cardCode = cardCode;
                        wxcap.crmType = CrmPubUtils.crmType.JFBDD;
                        // Runs on the same command, so it takes part in the open transaction. It
                        // reports failure through emsg, which the next check turns into a rollback
                        // that also removes the Jifen_PARKJL row.
                        PromProc.SetPromGift(out emsg, command, wrbi, key, wxcap);
                    }

                    if (emsg.Length > 0)
                    {
                        transaction.Rollback();
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        return;
                    }
                    // Reached with an empty emsg, including the zero-point case where nothing was
                    // written.
                    transaction.Commit();
                }
                catch (Exception ee)
                {
                    // Any exception after the transaction began rolls back the insert and the
                    // posting together.
                    transaction.Rollback();
                    emsg = "微信服务处理出错";
                    if (ee is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitParkingPaymentJifen:unionid=" + AppHtml5InterfaceData.unionid
                             + ",time=" + System.DateTime.Now.ToLongTimeString()
                             + "\r\n" + emsgLog + "\r\n");
                    return;
                }
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitParkingPaymentJifen:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            finally
            {
                connection.Close();
            }
            // emsg can be non-empty here only if a later change sets it without returning.
            if (emsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = emsg;
            }
        }


        /// <summary>
        /// 微信端 -停车场-积分付款-失败
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="submitData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatSubmitParkingPaymentJifenFail(out CrmAppInterface AppInterfaceData, WeChatSubmitParkJifen submitData,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // Handles a failed point payment for an order. It writes one more Jifen_PARKJL row for
            // the order and calls SetPromGift with couponMoney set to the positive point count,
            // the opposite sign to WeChatSubmitParkingPaymentJifen, in one transaction. No ORDERNO
            // probe runs, so each call with a non-zero point value writes a new row.
            String emsg = string.Empty;
            String emsgLog = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            int vipid = 0;
            DbConnection connection = DbConnManager.GetDbConnection("CRMDB");
            DbCommand command = connection.CreateCommand();

            DbDataReader drd = null;
            StringBuilder sql = new StringBuilder();

            try
            {
                connection.Open();
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitParkingPaymentJifen:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo item;
                // Replaces AppInterfaceData through its out parameter and stops when the member
                // cannot be resolved.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out item, AppHtml5InterfaceData, command);
                if (AppInterfaceData.apiStatus > 0) return;
                vipid = item.vipId;//获取会员编号
                int vipType = item.vipType;

                DateTime sysTime = DbUtils.GetDbServerTime(command);
                sysTime = DbUtils.GetDbServerTime(command);
                WeChatBillPrimaryKey key = new WeChatBillPrimaryKey();
                WeiXinOpenCardRuleBillItem wrbi = new WeiXinOpenCardRuleBillItem();
                if (submitData.point > 0)
                {
                    // Same gift item as in the payment handler but with the positive point count.
                    wrbi.couponMoney = submitData.point;
                    wrbi.giftType = 2;
                    PromProc.GetPromPrimaryKey(wrbi, out key);
                }
                // The insert and the point posting share this transaction, so either both persist
                // or neither does.
                DbTransaction transaction = connection.BeginTransaction();
                try
                {
                    if (submitData.point != 0)
                    {
                        string unionid = AppHtml5InterfaceData.unionid;
                        string openid = AppHtml5InterfaceData.openid;
                        int publicId = AppHtml5InterfaceData.publicid;

                        command.Transaction = transaction;

                        // A fresh Jifen_PARKJL number for every call; nothing checks an existing
                        // row for the order.
                        int jybh = SeqGenerator.GetSeq("CRMDB", "Jifen_PARKJL", 1);
                        command.Parameters.Clear();
                        sql.Length = 0;
                        sql.Append(" insert into Jifen_PARKJL(JLBH,HYID,MDID,GZJLBH,SJDHJF,SJDHJE,TJSJ,ORDERNO,PLATENO,ENTERTIME,ENDTIME,PARKING_HOUR,PUBLICID,UNIONID,OPENID)");
                        sql.Append(" values( ");
                        sql.Append(" ").Append(jybh);
                        sql.Append(" ,").Append(vipid);
                        sql.Append(" ,").Append(submitData.storeId);
                        sql.Append(" ,").Append(submitData.gzid);
                        // Written with four decimals, matching the payment handler's format for
                        // SJDHJF.
                        sql.Append(" ,").Append(submitData.point.ToString("f4"));
                        sql.Append(" ,").Append(submitData.je);
                        DbUtils.SpellSqlParameter(command.Connection, sql, ",", "TJSJ", "");
                        sql.Append(" ,'").Append(SqlText(submitData.orderno)).Append("'");
                        sql.Append(" ,'").Append(SqlText(submitData.plateno)).Append("'");
                        sql.Append(" ,'").Append(SqlText(submitData.entertime)).Append("'");
                        sql.Append(" ,'").Append(SqlText(submitData.endtime)).Append("'");
                        sql.Append(" ,").Append(submitData.parkhour);
                        sql.Append(" ,").Append(publicId);
                        sql.Append(" ,'").Append(SqlText(unionid)).Append("'");
                        sql.Append(" ,'").Append(SqlText(openid)).Append("'");
                        sql.Append(")");
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                            + "\r\n SQL=" + command.CommandText + "\r\n");
                        // Binds the TJSJ placeholder written into the values list above to the
                        // server time.
                        DbUtils.AddDatetimeInputParameterAndValue(command, "TJSJ", sysTime);
                        command.ExecuteNonQuery();

                        string cardCode = item.cardCode;
                        WeChatChangeAccoutParameters wxcap = new WeChatChangeAccoutParameters();
                        wxcap.billId = submitData.gzid;
                        wxcap.storeId = submitData.storeId;
                        wxcap.serverTime = sysTime;
                        wxcap.vipId = vipid;
                        wxcap.vipType = vipType;
                        wxcap.WeChatType = 13;
                        wxcap.note = "微信停车场积分支付";
                        wxcap.pointType = 0;
                        wxcap.cardCode = cardCode;
                        wxcap.crmType = CrmPubUtils.crmType.JFBDD;
                        // Same posting parameters as the payment handler, including WeChatType 13
                        // and the note text. Only the sign of couponMoney differs.
                        PromProc.SetPromGift(out emsg, command, wrbi, key, wxcap);
                    }

                    // A non-empty emsg from SetPromGift undoes the inserted row as well.
                    if (emsg.Length > 0)
                    {
                        transaction.Rollback();
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        return;
                    }
                    transaction.Commit();
                }
                catch (Exception ee)
                {
                    transaction.Rollback();
                    emsg = "微信服务处理出错";

                    if (ee is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitParkingPaymentJifen:unionid=" + AppHtml5InterfaceData.unionid
                             + ",time=" + System.DateTime.Now.ToLongTimeString()
                             + "\r\n" + emsgLog + "\r\n");
                    return;
                }
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitParkingPaymentJifen:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            finally
            {
                connection.Close();
            }
            if (emsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = emsg;
            }
        }

        /// <summary>
        /// 微信端-微信支付成功-更新数据
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="submitData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatSubmitParkingPaymentSucccess(out CrmAppInterface AppInterfaceData, WeChatPaySuccessCode submitData,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // Marks a WeChat Pay parking order as paid. In one transaction it sets STATUS 1, DJSJ
            // and the payment details on the WECHAT_PARKPAY_CLJL row matching CODE and publicid.
            // It then deletes the matching WECHAT_PARKPAY_CL row. If the update reports no row or
            // the delete removes none, everything is rolled back and the generic error returned.
            String emsg = string.Empty;
            String emsgLog = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            DbConnection connection = DbConnManager.GetDbConnection("CRMDB");
            DbCommand command = connection.CreateCommand();

            DbDataReader drd = null;
            StringBuilder sql = new StringBuilder();

            try
            {
                connection.Open();
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitParkingPaymentSucccessconn:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            try
            {
                string code = submitData.code;
                string plateNo = submitData.plateNo;
                double freeMoney = submitData.freeMoney;
                string freetime = submitData.freeTime;
                string entryTime = submitData.entryTime;
                string parking_hour = submitData.parking_hour;
                string orderNo = submitData.orderNo;
                string freeDetail = submitData.freeDetail;
                
                DateTime sysTime = DbUtils.GetDbServerTime(command);

                DbTransaction transaction = connection.BeginTransaction();
                try
                {
                    // The update and the delete share this transaction, so the CL row disappears
                    // only when the CLJL row was updated.
                    command.Transaction = transaction;

                    command.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" update WECHAT_PARKPAY_CLJL set");
                    sql.Append(" STATUS=1");
                    // Adds the DJSJ assignment with its parameter, bound below to the database
                    // server time.
                    DbUtils.SpellSqlParameter(connection, sql, ",", "DJSJ", "=");
                    sql.Append(" ,PLATENO='").Append(SqlText(plateNo)).Append("'");
                    sql.Append(" ,FREEMONEY=").Append(freeMoney);
                    sql.Append(", FREETIME='").Append(SqlText(freetime)).Append("'");
                    sql.Append(", ENTRYTIME='").Append(SqlText(entryTime)).Append("'");
                    sql.Append(", PARKING_HOUR='").Append(SqlText(parking_hour)).Append("'");
                    sql.Append(", ORDERNO='").Append(SqlText(orderNo)).Append("'");
                    // FREEDETAIL is changed only when text was sent. An empty value keeps what the
                    // row already holds.
                    if (freeDetail.Length > 0) sql.Append(", FREEDETAIL='").Append(SqlText(freeDetail)).Append("'");
                    sql.Append(" where CODE='").Append(SqlText(code)).Append("'");
                    // CODE together with publicid selects the row, so a code under another
                    // publicid is left untouched.
                    sql.Append(" and PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                    command.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                          + "\r\n SQL=" + command.CommandText + "\r\n");

                    DbUtils.AddDatetimeInputParameterAndValue(command, "DJSJ", sysTime);
                    command.ExecuteNonQuery();

                    if (command.ExecuteNonQuery() > 0)
                    {
                        command.Parameters.Clear();
                        sql.Length = 0;
                        // Removes the matching WECHAT_PARKPAY_CL row once the CLJL row shows the
                        // payment.
                        sql.Append("delete from WECHAT_PARKPAY_CL where CODE='").Append(SqlText(code)).Append("'");
                        sql.Append(" and PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                              + "\r\n SQL=" + command.CommandText + "\r\n");
                        // Zero deleted rows counts as failure and rolls back the status update
                        // too.
                        if (command.ExecuteNonQuery() == 0)
                        {
                            emsg = "删除失败！";
                        }
                    }
                    else
                    {
                        emsg = "更新失败！";
                    }

                    if (emsg.Length > 0)
                    {
                        // The specific message is replaced with the generic text before it reaches
                        // the caller.
                        transaction.Rollback();
                        emsg = "微信服务处理出错";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        CrmPubUtils.WriteErrorLog("WeChatSubmitParkingPaymentSucccessPay:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                        return;
                    }
                    // On success data is null; only apiStatus 0 tells the caller the update took
                    // effect.
                    transaction.Commit();
                    AppInterfaceData.apiStatus = 0;
                    AppInterfaceData.data = null;
                }
                catch (Exception ee)
                {
                    transaction.Rollback();
                    emsg = "微信服务处理出错";
                    if (ee is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitParkingPaymentSucccess:unionid=" + AppHtml5InterfaceData.unionid
                            + ",time=" + System.DateTime.Now.ToLongTimeString()
                            + "\r\n" + emsgLog + "\r\n");
                    return;
                }
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitParkingPaymentSucccess:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            finally
            {
                connection.Close();
            }
            if (emsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = emsg;
            }
        }


        /// <summary>
        /// 微信端-微信支付失败-更新数据
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="submitData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatSubmitParkingPaymentFail(out CrmAppInterface AppInterfaceData, WeChatPaySuccessCode submitData,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // Marks a WeChat Pay parking order as failed. It sets STATUS 4, DJSJ and the detail
            // columns on the WECHAT_PARKPAY_CLJL row for CODE and publicid, in a transaction, and
            // leaves WECHAT_PARKPAY_CL untouched. FREEDETAIL is written on every call here, empty
            // or not, unlike the success handler.
            String emsg = string.Empty;
            String emsgLog = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            DbConnection connection = DbConnManager.GetDbConnection("CRMDB");
            DbCommand command = connection.CreateCommand();

            DbDataReader drd = null;
            StringBuilder sql = new StringBuilder();

            try
            {
                connection.Open();
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitParkingPaymentFail:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            try
            {
                string code = submitData.code;
                string plateNo = submitData.plateNo;
                double freeMoney = submitData.freeMoney;
                string freetime = submitData.freeTime;
                string entryTime = submitData.entryTime;
                string parking_hour = submitData.parking_hour;
                string orderNo = submitData.orderNo;
                string freeDetail = submitData.freeDetail;

                DateTime sysTime = DbUtils.GetDbServerTime(command);

                DbTransaction transaction = connection.BeginTransaction();
                try
                {
                    // A transaction around a single update lets a zero-row result be rolled back
                    // like the other handlers.
                    command.Transaction = transaction;

                    command.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append(" update WECHAT_PARKPAY_CLJL set");
                    sql.Append(" STATUS=4");
                    // Here the DJSJ assignment is written by hand, and SpellSqlParameter adds only
                    // the placeholder.
                    sql.Append(" ,DJSJ=");
                    DbUtils.SpellSqlParameter(connection, sql, "", "DJSJ", "");
                    sql.Append(" ,PLATENO='").Append(SqlText(plateNo)).Append("'");
                    sql.Append(" ,FREEMONEY=").Append(freeMoney);
                    sql.Append(", FREETIME='").Append(SqlText(freetime)).Append("'");
                    sql.Append(", ENTRYTIME='").Append(SqlText(entryTime)).Append("'");
                    sql.Append(", PARKING_HOUR='").Append(SqlText(parking_hour)).Append("'");
                    sql.Append(", ORDERNO='").Append(SqlText(orderNo)).Append("'");
                    // Unconditional, so an empty freeDetail clears any earlier FREEDETAIL value.
                    sql.Append(", FREEDETAIL='").Append(SqlText(freeDetail)).Append("'");
                    sql.Append(" where CODE='").Append(SqlText(code)).Append("'");
                    sql.Append(" and PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                    command.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                          + "\r\n SQL=" + command.CommandText + "\r\n");

                    DbUtils.AddDatetimeInputParameterAndValue(command, "DJSJ", sysTime);
                    command.ExecuteNonQuery();

                    if (command.ExecuteNonQuery() > 0)
                    {

                    }
                    else
                    {
                        // No row for this CODE and publicid makes the request fail with the
                        // generic message.
                        emsg = "更新失败！";
                    }
                    if (emsg.Length > 0)
                    {
                        transaction.Rollback();
                        emsg = "微信服务处理出错";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        CrmPubUtils.WriteErrorLog("WeChatSubmitParkingPaymentFail:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                        return;
                    }
                    // Success leaves data null; the caller relies on apiStatus alone.
                    transaction.Commit();
                    AppInterfaceData.apiStatus = 0;
                    AppInterfaceData.data = null;
                }
                catch (Exception ee)
                {
                    transaction.Rollback();
                    if (ee is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitParkingPaymentFail:unionid=" + AppHtml5InterfaceData.unionid
                            + ",time=" + System.DateTime.Now.ToLongTimeString()
                            + "\r\n" + emsgLog + "\r\n");
                    return;
                }
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitParkingPaymentFail:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            finally
            {
                connection.Close();
            }
            if (emsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = emsg;
            }
        }


        /// <summary>
        /// 微信端-微信支付
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="conditon"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatSubmitParkingPayment(out CrmAppInterface AppInterfaceData, WeChatPayConditionPark conditon,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // Order handler driven by rePay. A value of 0 records a new order in both
            // WECHAT_PARKPAY_CLJL (STATUS 0) and WECHAT_PARKPAY_CL. A value of 1 marks the CLJL
            // row with STATUS 3 and the REFOUND text and deletes the CL row. A value of 2 only
            // deletes the CL row. Any other value commits an empty transaction and still returns
            // apiStatus 0 with empty data.
            String emsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            String emsgLog = string.Empty;
            String emsgJson = string.Empty;

            DbConnection connection = DbConnManager.GetDbConnection("CRMDB");
            DbCommand command = connection.CreateCommand();

            DbDataReader drd = null;
            StringBuilder sql = new StringBuilder();

            try
            {
                connection.Open();
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitParkingPaymentconn:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            try
            {
                int vipID = 0;
                int vipType = 0;
                if (conditon.rePay == 0)
                {
                    //获取会员编号
                    command.Parameters.Clear();
                    // The member is looked up only for a new order. A unionid without a WX_HYKHYXX
                    // row gives HYID 0 and skips the full lookup, so orders from non-members are
                    // still recorded.
                    sql.Length = 0;
                    sql.Append("select HYID from WX_HYKHYXX where UNIONID='").Append(SqlText(AppHtml5InterfaceData.unionid)).Append("'");
                    command.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                        + "\r\n SQL=" + command.CommandText + "\r\n");
                    drd = command.ExecuteReader();
                    if (drd.Read())
                    {
                        vipID = DbUtils.GetInt(drd, 0);
                    }
                    else
                    {
                        vipID = 0;
                        vipType = 0;
                    }
                    drd.Close();

                    if (vipID > 0)
                    {
                        WeChatMemberCardInfo item;
                        // Runs only when WX_HYKHYXX knows the unionid. It replaces
                        // AppInterfaceData and ends the request when it reports a positive
                        // apiStatus.
                        PromProc.FindVipBaseInformation(out AppInterfaceData, out item,AppHtml5InterfaceData,command);
                        if (AppInterfaceData.apiStatus>0) return;

                        vipID =  item.vipId;
                        vipType = item.vipType;
                    }
                    else
                    {
                        vipID = 0;
                        vipType = 0;
                    }
                }

                string unionID = AppHtml5InterfaceData.unionid;
                int publicId = AppHtml5InterfaceData.publicid;
                string openID = AppHtml5InterfaceData.openid;

                DateTime sysTime = DbUtils.GetDbServerTime(command);


                DbTransaction transaction = connection.BeginTransaction();
                try
                {
                    // Every rePay branch below runs under this single transaction.
                    command.Transaction = transaction;
                    if (conditon.rePay == 1)
                    {
                        command.Parameters.Clear();
                        sql.Length = 0;
                        // STATUS 3 together with the REFOUND text marks the order row. DJSJ
                        // becomes the server time.
                        sql.Append(" update WECHAT_PARKPAY_CLJL set");
                        sql.Append(" STATUS=3,REFOUND='").Append(SqlText(conditon.reFound)).Append("'");
                        sql.Append(" ,DJSJ=");
                        DbUtils.SpellSqlParameter(connection, sql,"", "DJSJ", "");
                        // The row is chosen by CODE alone, without publicid. Neither this update
                        // nor the delete below checks its row count, so an unknown code still
                        // commits and reports success.
                        sql.Append(" where CODE='").Append(SqlText(conditon.code)).Append("'");
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                              + "\r\n SQL=" + command.CommandText + "\r\n");

                        DbUtils.AddDatetimeInputParameterAndValue(command, "DJSJ", sysTime);
                        command.ExecuteNonQuery();

                        command.Parameters.Clear();
                        sql.Length = 0;
                        sql.Append("delete from WECHAT_PARKPAY_CL where CODE='").Append(SqlText(conditon.code)).Append("'");
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                              + "\r\n SQL=" + command.CommandText + "\r\n");
                        command.ExecuteNonQuery();
                    }
                    else if (conditon.rePay == 2)
                    {
                        // Removes only the WECHAT_PARKPAY_CL row and leaves the CLJL record as it
                        // is.
                        command.Parameters.Clear();
                        sql.Length = 0;
                        sql.Append("delete from WECHAT_PARKPAY_CL where CODE='").Append(SqlText(conditon.code)).Append("'");
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                              + "\r\n SQL=" + command.CommandText + "\r\n");
                        command.ExecuteNonQuery();
                    }
                    else if (conditon.rePay == 0)
                    {
                        command.Parameters.Clear();
                        sql.Length = 0;
                        // The new CLJL row starts with STATUS 0. The later success or failure
                        // handler moves it to STATUS 1 or 4.
                        sql.Append("insert into WECHAT_PARKPAY_CLJL(CODE,UNIONID,PUBLICID,HYID,DJSJ,JE,STATUS,JLBH)");
                        sql.Append("values(");
                        sql.Append("'").Append(SqlText(conditon.code));
                        sql.Append("','").Append(SqlText(unionID));
                        sql.Append("',").Append(publicId);
                        sql.Append(",").Append(vipID);
                        DbUtils.SpellSqlParameter(connection, sql, ",", "DJSJ", "");
                        sql.Append(",").Append(conditon.Money);
                        // The JLBH column receives the caller's orderNo as quoted text, after the
                        // STATUS value 0.
                        sql.Append(",0,'").Append(SqlText(conditon.orderNo)).Append("'");
                        sql.Append(")");
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                              + "\r\n SQL=" + command.CommandText + "\r\n");

                        DbUtils.AddDatetimeInputParameterAndValue(command, "DJSJ", sysTime);
                        command.ExecuteNonQuery();

                        command.Parameters.Clear();
                        sql.Length = 0;
                        // The matching WECHAT_PARKPAY_CL row uses the same CODE, amount and server
                        // time. The success handler and the refund branch delete it again.
                        sql.Append("insert into WECHAT_PARKPAY_CL(CODE,OPENID,UNIONID,PUBLICID,JE,DJSJ)");
                        sql.Append("values(");
                        sql.Append("'").Append(SqlText(conditon.code));
                        sql.Append("','").Append(SqlText(openID));
                        sql.Append("','").Append(SqlText(unionID));
                        sql.Append("',").Append(publicId);
                        sql.Append(",").Append(conditon.Money);
                        DbUtils.SpellSqlParameter(connection, sql, ",", "DJSJ", "");
                        sql.Append(")");
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                              + "\r\n SQL=" + command.CommandText + "\r\n");

                        DbUtils.AddDatetimeInputParameterAndValue(command, "DJSJ", sysTime);
                        command.ExecuteNonQuery();
                    }

                    if (emsg.Length > 0) transaction.Rollback();
                    else
                    {
                        // The success text depends on rePay. Any value outside 0 to 2 leaves it
                        // empty but still returns apiStatus 0.
                        transaction.Commit();
                        if (conditon.rePay == 0)
                        {
                            emsgJson = "下单成功";
                        }
                        else if (conditon.rePay == 1)
                        {
                            emsgJson = "退款成功";
                        }
                        else if (conditon.rePay == 2)
                        {
                            emsgJson = "删表成功";
                        }
                        AppInterfaceData.apiStatus = 0;
                        AppInterfaceData.data = emsgJson;
                    }
                }
                catch (Exception ee)
                {
                    transaction.Rollback();
                    emsg = "微信服务处理出错";
                    if (ee is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitBuyCouponpay:unionid=" + AppHtml5InterfaceData.unionid
                             + ",time=" + System.DateTime.Now.ToLongTimeString()
                             + "\r\n" + emsgLog + "\r\n");
                    return;
                }
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitBuyCouponall:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            finally
            {
                connection.Close();
            }
            if (emsg.Length>0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = emsg;
            }
        }

        /// <summary>
        /// 微信端-微信支付（统一下单）
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatSubmitParkingPayment_New(out CrmAppInterface AppInterfaceData, WeChatPayConditionPark_New condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Creates a WeChat Pay JSAPI order for a parking fee. It resolves the member and
            // generates an out_trade_no. It takes the first payment account in
            // CrmAppServerPlatform.WXZFConfigs and queries that order through PaymentLib. For a
            // positive payAmount it requests a prepay order and returns the JSAPI parameters. In
            // one transaction it then records the payment through PromProc.ProSetPayInformation,
            // only for a positive amount, and inserts a WECHAT_PARKPAY_CLJL row with STATUS 0.
            String emsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            String emsgLog = string.Empty;
            WeChatBuyCouponPayProc.UnifiedOrderSucccess result = new WeChatBuyCouponPayProc.UnifiedOrderSucccess();

            DbConnection connection = DbConnManager.GetDbConnection("CRMDB");
            DbCommand command = connection.CreateCommand();

            DbDataReader drd = null;
            StringBuilder sql = new StringBuilder();

            try
            {
                connection.Open();
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitParkingPaymentconn:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            try
            {
                int vipID = 0;
                int vipType = 0;
                string CardCode = string.Empty;
                //获取会员编号
                WeChatMemberCardInfo item;
                // Replaces AppInterfaceData through its out parameter. A positive apiStatus stops
                // the request before any payment call.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out item,AppHtml5InterfaceData,command);
                if (AppInterfaceData.apiStatus>0) return;

                vipID =  item.vipId;
                vipType =  item.vipType;
                CardCode = item.cardCode;

                string unionID = AppHtml5InterfaceData.unionid;
                int publicId = AppHtml5InterfaceData.publicid;
                string openID = AppHtml5InterfaceData.openid;

                DateTime sysTime = DbUtils.GetDbServerTime(command);
                string timeStart = string.Empty;
                string timeEnd = string.Empty;
                string cont = string.Empty;
                string util = string.Empty;
                // condition.payAmount is in hundredths of the currency unit, the same value later
                // sent unchanged as Total_fee. Dividing by 100.0 gives the displayed amount; for
                // example 1234 becomes 12.34.
                double payAmount = Math.Round(condition.payAmount / 100.0,2);//待支付金额（元）
                // The generated number serves as out_trade_no for WeChat Pay, as CODE in
                // WECHAT_PARKPAY_CLJL and as the code returned to the caller.
                string copuseName = BravaLia.Crm.WeChatPay.WxPayApi.GenerateOutTradeNo(vipID);
                WXZFConfig appIdConfig = new WXZFConfig();
                //取第一个支付配置
                for (int ii = 0; ii < (CrmAppServerPlatform.WXZFConfigs.Count); ii++)
                {
                    // Copies the first configured account and leaves the loop. With an empty list,
                    // appIdConfig stays as constructed.
                    appIdConfig.appId = CrmAppServerPlatform.WXZFConfigs[ii].appId;
                    appIdConfig.KEY = CrmAppServerPlatform.WXZFConfigs[ii].KEY;
                    appIdConfig.MCHID = CrmAppServerPlatform.WXZFConfigs[ii].MCHID;
                    appIdConfig.SSLCERT_PASSWORD = CrmAppServerPlatform.WXZFConfigs[ii].SSLCERT_PASSWORD;
                    appIdConfig.SSLCERT_PATH = CrmAppServerPlatform.WXZFConfigs[ii].SSLCERT_PATH;
                    appIdConfig.WechatPayUrl = CrmAppServerPlatform.WXZFConfigs[ii].WechatPayUrl;
                    appIdConfig.WechatLimitPay = CrmAppServerPlatform.WXZFConfigs[ii].WechatLimitPay;
                    appIdConfig.publicid = CrmAppServerPlatform.WXZFConfigs[ii].publicid;
                    appIdConfig.BankType = CrmAppServerPlatform.WXZFConfigs[ii].BankType;
                    break;
                }
                PaymentLib.SchInfo schInfo = new PaymentLib.SchInfo();
                PaymentLib.PayBaseInfo bi = new PaymentLib.PayBaseInfo();
                SortedDictionary<string, string> AppPram = new SortedDictionary<string, string>();
                // Account-level settings for PaymentLib. The trade type is JSAPI and the usage
                // MINIAPP, with empty sub-merchant entries.
                AppPram.Add("Appid", appIdConfig.appId);
                AppPram.Add("Sub_Appid", "");
                AppPram.Add("sub_mch_id", "");
                AppPram.Add("Trade_type", "JSAPI");
                AppPram.Add("UsedType", "MINIAPP");
                bi.AppPram = AppPram;
                bi.MerId = appIdConfig.MCHID;
                // WeChat Pay's unified-order and order-query endpoints. bi.Sign carries the
                // merchant KEY from the chosen account.
                bi.FrontPayUri = "https://api.mch.weixin.qq.com/pay/unifiedorder";
                bi.SchUri = "https://api.mch.weixin.qq.com/pay/orderquery";
                // Enum.Parse throws when BankType does not name a PaymentLib.BankType member. The
                // outer catch then reports the generic error.
                bi.BankType = (PaymentLib.BankType)Enum.Parse(typeof(PaymentLib.BankType), appIdConfig.BankType);
                bi.FrontEndUrl = "https://www.weixin.qq.com/wxpay/pay.php";
                bi.Sign = appIdConfig.KEY;
                PaymentLib.PayLib pl = new PaymentLib.PayLib(bi);
                //在线支付开始调支付选择
                SortedDictionary<string, string> AppPram2 = new SortedDictionary<string, string>();
                // AppPram2 first serves the order query and is later extended for the prepay
                // request, so it already holds these two keys when more are added.
                AppPram2.Add("transaction_id", "");
                AppPram2.Add("out_trade_no", copuseName);
                schInfo.AppPram = AppPram2;
                schInfo.OrderNumber = copuseName;         //本地的唯一标识
                // Queries the new out_trade_no through PaymentLib.Sch before any prepay request is
                // made.
                PaymentLib.CallBackInfo sch = pl.Sch(schInfo);
                if (sch.Type == PaymentLib.SuccessType.SAVEERROR)
                {
                    util = string.Empty;
                }
                //微信公众账号JSAPI支付,得到预付单信息
                if (condition.payAmount > 0)
                {
                    PaymentLib.EwmInfo info = new PaymentLib.EwmInfo();
                    // The keys added here differ in case from the query keys, for example
                    // Out_trade_no against out_trade_no. The case-sensitive dictionary therefore
                    // accepts both; adding an exact duplicate would throw.
                    AppPram2.Add("Body", payAmount.ToString() + "元停车费");
                    AppPram2.Add("Nonce_str", PaymentLib.Wx.CommonUtil.CreateNoncestr(32));
                    AppPram2.Add("Out_trade_no", copuseName);
                    AppPram2.Add("Productid", "1");
                    AppPram2.Add("Spbill_create_ip", "");
                    // Sent in the same hundredths unit as received, so 1234 asks WeChat Pay for
                    // 12.34.
                    AppPram2.Add("Total_fee", condition.payAmount.ToString());
                    AppPram2.Add("Trade_type", "JSAPI");
                    AppPram2.Add("Openid", AppHtml5InterfaceData.openid);
                    // Payment notifications are directed to WeChatPayInformation.ashx under the
                    // account's WechatPayUrl.
                    AppPram2.Add("notify_url", appIdConfig.WechatPayUrl + "/WeChatPayInformation.ashx");
                    info.AppPram = AppPram2;
                    PaymentLib.CallBackInfo ewm = new PaymentLib.CallBackInfo();
                    ewm = pl.GetEwm(info);
                    // CupReserved2 carries the JSAPI parameters as JSON. They are deserialized
                    // into PayJsApiParameters, and appId is then overwritten with the configured
                    // account's id.
                    cont = ewm.CupReserved2;
                    // The note shows the amount to pay and the parking fee it covers; payAmount
                    // 1234 and parkMoney 20 give text with 12.34 and 20.
                    result.buyNote = "您花费" + payAmount.ToString() + "元购买" + condition.parkMoney.ToString() + "元停车费，点击确认进行支付。";
                    result.jsApi = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatBuyCouponPayProc.PayJsApiParameters>(cont);
                    result.jsApi.appId = appIdConfig.appId;
                    // JSAPI returns package in the form prepay_id=value; skipping the 10
                    // characters of that prefix leaves the bare prepay id. A package shorter than
                    // 10 characters throws.
                    result.prepayId = result.jsApi.package.Substring(10);
                    result.code = copuseName;
                    // A four-minute window starting at local server time. With no prepay request,
                    // both strings stay empty.
                    timeStart = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                    timeEnd = System.DateTime.Now.AddMinutes(4).ToString("yyyyMMddHHmmss");
                    AppInterfaceData.apiStatus = 0;
                    AppInterfaceData.data = result;
                }
                // The record passed to ProSetPayInformation uses billType 3, rePay 1 and billId 0.
                // totalMoney is in the same hundredths unit as Total_fee.
                ConformPay cpay = new ConformPay();
                cpay.billId = 0;
                cpay.billType = 3;
                cpay.code = copuseName;
                cpay.openId = openID;
                cpay.unionId = unionID;
                cpay.publicId = publicId;
                cpay.serverTime = sysTime;
                cpay.timeEnd = timeEnd;
                cpay.timeStart = timeStart;
                cpay.totalMoney = condition.payAmount;
                cpay.rePay = 1;
                cpay.prepayId = result.prepayId;
                cpay.vipId = vipID;
                cpay.vipType = vipType;
                cpay.cardCode = CardCode;
                //更新或者新增支付信息

                DbTransaction transaction = connection.BeginTransaction();
                // ProSetPayInformation and the CLJL insert share this transaction.
                try
                {
                    command.Transaction = transaction;
                    //记录微信支付信息
                    if (condition.payAmount > 0) { 
                    // Runs only for a positive amount. It assigns AppInterfaceData through its out
                    // parameter, so data is set to result again afterwards. A positive apiStatus
                    // becomes emsg, which skips the insert and rolls back.
                    PromProc.ProSetPayInformation(out AppInterfaceData, cpay, command);
                    if (AppInterfaceData.apiStatus>0) emsg=AppInterfaceData.info;
                    AppInterfaceData.data = result;
                        }


                    if (emsg.Length == 0)
                    {
                        command.Parameters.Clear();
                        sql.Length = 0;
                        // With a zero amount, no prepay request was made and data was never set to
                        // result. Only this CLJL row is written.
                        sql.Append("insert into WECHAT_PARKPAY_CLJL(CODE,UNIONID,PUBLICID,HYID,DJSJ,JE,STATUS,JLBH,PLATENO,FREEMONEY,FREETIME,ENTRYTIME,PARKING_HOUR,ORDERNO");
                        sql.Append(" ,PARKMONEY,PARKJF,PARKYHQ");
                        // The same Length test guards the column name and its value below, which
                        // keeps the column and value counts equal.
                        if (condition.freedetail.Length > 0) sql.Append(", FREEDETAIL");
                        sql.Append(" )");
                        sql.Append(" values(");
                        sql.Append("'").Append(copuseName);
                        sql.Append("','").Append(SqlText(unionID));
                        sql.Append("',").Append(publicId);
                        sql.Append(",").Append(vipID);
                        DbUtils.SpellSqlParameter(connection, sql, ",", "DJSJ", "");
                        // JE stores the amount in the unit sent to WeChat Pay, followed by STATUS
                        // 0 and JLBH 0.
                        sql.Append(",").Append(condition.payAmount);
                        sql.Append(",0,0");
                        sql.Append(" ,'").Append(SqlText(condition.plateNo)).Append("'");
                        sql.Append(" ,").Append(condition.freeMoney);
                        sql.Append(", '").Append(SqlText(condition.freeTime)).Append("'");
                        sql.Append(", '").Append(SqlText(condition.entryTime)).Append("'");
                        sql.Append(", '").Append(SqlText(condition.parking_hour)).Append("'");
                        sql.Append(", '").Append(SqlText(condition.orderNo)).Append("'");
                        // parkMoney, payPoint and payCoupon go to PARKMONEY, PARKJF and PARKYHQ in
                        // that order.
                        sql.Append(",").Append(condition.parkMoney);
                        sql.Append(",").Append(condition.payPoint);
                        sql.Append(",").Append(condition.payCoupon);
                        if (condition.freedetail.Length > 0) sql.Append(", '").Append(SqlText(condition.freedetail)).Append("'");
                        sql.Append(")");
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                              + "\r\n SQL=" + command.CommandText + "\r\n");

                        DbUtils.AddDatetimeInputParameterAndValue(command, "DJSJ", sysTime);
                        command.ExecuteNonQuery();
                    }

                    // A message from ProSetPayInformation rolls back the transaction, and the
                    // block after the finally turns it into apiStatus 1.
                    if (emsg.Length > 0) transaction.Rollback();
                    else
                    {
                        transaction.Commit();
                    }
                }
                catch (Exception ee)
                {
                    transaction.Rollback();
                    emsg = "微信服务处理出错";
                    if (ee is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitBuyCouponpay:unionid=" + AppHtml5InterfaceData.unionid
                             + ",time=" + System.DateTime.Now.ToLongTimeString()
                             + "\r\n" + emsgLog + "\r\n");
                    return;
                }
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitBuyCouponall:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            finally
            {
                connection.Close();
            }
            if (emsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = emsg;
            }
        }
 
        /// <summary>
        /// 微信端-微信支付失败-更新数据
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="submitData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatSubmitParkingPaymentFailed(out CrmAppInterface AppInterfaceData, WeChatPayCode submitData,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // Resolves the member, then inserts a WECHAT_PARKPAY_CL row for the submitted code and
            // money with the caller's openid, unionid and publicid and the server time, in one
            // transaction. Zero affected rows rolls back with the generic error.
            String emsg = string.Empty;
            String emsgLog = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            DbConnection connection = DbConnManager.GetDbConnection("CRMDB");
            DbCommand command = connection.CreateCommand();

            DbDataReader drd = null;
            StringBuilder sql = new StringBuilder();

            try
            {
                connection.Open();
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitParkingPaymentFailedconn:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            try
            {
                int vipID = 0;
                int vipType = 0;

                
                WeChatMemberCardInfo item;
                // Replaces AppInterfaceData through its out parameter and returns when the member
                // cannot be resolved.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out item,AppHtml5InterfaceData,command);
                if (AppInterfaceData.apiStatus>0) return;

                vipID = item.vipId;
                vipType = item.vipType;

                string unionID = AppHtml5InterfaceData.unionid;
                int publicId = AppHtml5InterfaceData.publicid;
                string openID = AppHtml5InterfaceData.openid;
                string code = submitData.code;
                // money is an int and goes straight into the JE column.
                int money = submitData.money;

                DateTime sysTime = DbUtils.GetDbServerTime(command);

                DbTransaction transaction = connection.BeginTransaction();
                try
                {
                    command.Transaction = transaction;

                    command.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append("insert into WECHAT_PARKPAY_CL(CODE,OPENID,UNIONID,PUBLICID,JE,DJSJ)");
                    sql.Append("values(");
                    sql.Append("'").Append(SqlText(code));
                    sql.Append("','").Append(SqlText(openID));
                    sql.Append("','").Append(SqlText(unionID));
                    sql.Append("',").Append(publicId);
                    sql.Append(",").Append(money);
                    DbUtils.SpellSqlParameter(connection, sql, ",", "DJSJ", "");
                    sql.Append(")");
                    command.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                          + "\r\n SQL=" + command.CommandText + "\r\n");

                    DbUtils.AddDatetimeInputParameterAndValue(command, "DJSJ", sysTime);

                    // A zero row count is the only failure check; a database error reaches the
                    // catch below instead.
                    if (command.ExecuteNonQuery() == 0) emsg = "更新失败！";
                    if (emsg.Length > 0)
                    {
                        transaction.Rollback();
                        emsg = "微信服务处理出错";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        CrmPubUtils.WriteErrorLog("WeChatSubmitParkingPaymentFailedPay:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                        return;
                    }
                    // Success returns apiStatus 0 with null data.
                    transaction.Commit();
                    AppInterfaceData.apiStatus = 0;
                    AppInterfaceData.data = null; //不需要再返回前台数据
                }
                catch (Exception ee)
                {
                    transaction.Rollback();
                    if (ee is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitParkingPaymentFailed:unionid=" + AppHtml5InterfaceData.unionid
                             + ",time=" + System.DateTime.Now.ToLongTimeString()
                             + "\r\n" + emsgLog + "\r\n");
                    return;
                }
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitParkingPaymentFailed:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            finally
            {
                connection.Close();
            }
            if (emsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = emsg;
            }
        }


        /// <summary>
        /// 微信端-提交手机端活动用车牌
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="submitData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatSubmitPayHYNumber(out CrmAppInterface AppInterfaceData,
            WeChatUpdateMyCarInfo submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Keeps a short per-openid history of plates in WX_HY_PLATENOLSJL, which
            // WeChatGetPayHYNumber reads back. With fewer than three rows, any earlier row for the
            // same plate is removed before the plate is inserted. With three or more, that row is
            // removed when it exists and otherwise the row with the lowest JLBH; then the insert
            // follows. Once a history reaches three entries it stays at three, and a re-submitted
            // plate moves to the newest place.
            String emsg = string.Empty;
            String emsgLog = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            DbConnection connection = DbConnManager.GetDbConnection("CRMDB");
            DbCommand command = connection.CreateCommand();

            DbDataReader drd = null;
            StringBuilder sql = new StringBuilder();

            try
            {
                connection.Open();
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitPayNumber:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            try
            {
                string openId = AppHtml5InterfaceData.openid;
                string carNo = submitData.carNumber;
                int publicId = AppHtml5InterfaceData.publicid;

                int num = 0;
                sql.Length = 0;
                // num counts the history rows for this openid and decides which branch runs below.
                sql.Append(" select count(1) from WX_HY_PLATENOLSJL");
                sql.Append(" where  OPENID='" + SqlText(openId) + "'");
                command.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                          + "\r\n SQL=" + command.CommandText + "\r\n");
                drd = command.ExecuteReader();
                if (drd.Read())
                {
                    num = DbUtils.GetInt(drd, 0);
                }
                drd.Close();
                command.Parameters.Clear();

                DateTime sysTime = DbUtils.GetDbServerTime(command);

                // Each branch commits or rolls back this transaction itself.
                DbTransaction transaction = connection.BeginTransaction();
                try
                {
                    // The new row's JLBH is fetched before the branch. Both branches insert it.
                    int jlbh = SeqGenerator.GetSeq("CRMDB", "WX_HY_PLATENOLSJL", 1);

                    // Example of the growing phase: with rows for A and B, submitting A deletes
                    // A's row and inserts A with a new JLBH, giving B then A. Submitting C adds a
                    // third row.
                    if (num < 3)
                    {

                        command.Transaction = transaction;

                        int jlbh1 = 0;
                        command.CreateParameter();
                        sql.Length = 0;
                        sql.Append(" select JLBH  from WX_HY_PLATENOLSJL");
                        sql.Append(" where  OPENID='" + SqlText(openId) + "'");
                        sql.Append(" and  PLATENO='" + SqlText(carNo) + "'");
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                              + "\r\n SQL=" + command.CommandText + "\r\n");
                        drd = command.ExecuteReader();
                        if (drd.Read())
                        {
                            jlbh1 = DbUtils.GetInt(drd, 0);
                        }
                        drd.Close();
                        command.CreateParameter();
                        sql.Length = 0;
                        // When the plate has no row yet, jlbh1 is still 0 and the delete targets
                        // JLBH 0.
                        sql.Append("delete  from   WX_HY_PLATENOLSJL   where JLBH=" + jlbh1 + "");
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                              + "\r\n SQL=" + command.CommandText + "\r\n");
                        command.ExecuteNonQuery();


                        command.CreateParameter();
                        sql.Length = 0;
                        sql.Append("insert into WX_HY_PLATENOLSJL(JLBH,OPENID,PLATENO,DJSJ)");
                        sql.Append("values(");
                        sql.Append("" + jlbh + "");
                        sql.Append(",'" + SqlText(openId) + "'");
                        sql.Append(",'" + SqlText(carNo) + "'");
                        DbUtils.SpellSqlParameter(command.Connection, sql, ",", "DJSJ", "");
                        sql.Append(")");
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                              + "\r\n SQL=" + command.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(command, "DJSJ", sysTime);

                        // Zero inserted rows rolls back the delete as well.
                        if (command.ExecuteNonQuery() == 0) emsg = "更新失败！";
                        if (emsg.Length > 0)
                        {
                            transaction.Rollback();
                            emsg = "微信服务处理出错";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = emsg;
                            CrmPubUtils.WriteErrorLog("WeChatSubmitPayNumber:unionid=" + AppHtml5InterfaceData.unionid
                             + ",time=" + System.DateTime.Now.ToLongTimeString()
                             + "\r\n" + emsgLog + "\r\n");
                            return;
                        }
                        transaction.Commit();
                    }
                    else
                    {
                        // Example of the full phase: rows A, B, C with JLBH 1, 2, 3. Submitting D
                        // deletes JLBH 1 and inserts D, leaving B, C, D. Submitting C instead
                        // deletes C's row and re-inserts C, giving A, B, C in a new order.
                        command.Transaction = transaction;

                        int jlbh1 = 0;
                        command.CreateParameter();
                        sql.Length = 0;
                        sql.Append(" select JLBH  from WX_HY_PLATENOLSJL");
                        sql.Append(" where  OPENID='" + SqlText(openId) + "'");
                        sql.Append(" and  PLATENO='" + SqlText(carNo) + "'");
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                              + "\r\n SQL=" + command.CommandText + "\r\n");
                        drd = command.ExecuteReader();
                        if (drd.Read())
                        {
                            jlbh1 = DbUtils.GetInt(drd, 0);
                        }
                        drd.Close();
                        if (jlbh1 != 0)
                        {
                            command.CreateParameter();
                            sql.Length = 0;
                            sql.Append("delete  from   WX_HY_PLATENOLSJL   where JLBH=" + jlbh1 + "");
                            command.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                                  + "\r\n SQL=" + command.CommandText + "\r\n");
                            command.ExecuteNonQuery();

                        }
                        else
                        {
                            int jlbh2 = 0;
                            sql.Length = 0;
                            // The lowest JLBH is taken as the oldest entry, so it is the one
                            // dropped.
                            sql.Append(" select min(JLBH) from WX_HY_PLATENOLSJL ");
                            sql.Append(" where  OPENID='" + SqlText(openId) + "'");
                            command.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                                  + "\r\n SQL=" + command.CommandText + "\r\n");
                            drd = command.ExecuteReader();
                            if (drd.Read())
                            {
                                jlbh2 = DbUtils.GetInt(drd, 0);
                            }
                            drd.Close();
                            command.CreateParameter();
                            sql.Length = 0;
                            // The OPENID test keeps the delete confined to this caller's history.
                            sql.Append("delete  from   WX_HY_PLATENOLSJL   where JLBH=" + jlbh2 + "");
                            sql.Append(" and  OPENID='" + SqlText(openId) + "'");
                            command.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                                  + "\r\n SQL=" + command.CommandText + "\r\n");
                            command.ExecuteNonQuery();
                        }
                        command.CreateParameter();
                        sql.Length = 0;
                        sql.Append("insert into WX_HY_PLATENOLSJL(JLBH,OPENID,PLATENO,DJSJ)");
                        sql.Append("values(");
                        sql.Append("" + jlbh + "");
                        sql.Append(",'" + SqlText(openId) + "'");
                        sql.Append(",'" + SqlText(carNo) + "'");
                        DbUtils.SpellSqlParameter(command.Connection, sql, ",", "DJSJ", "");
                        sql.Append(")");
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                              + "\r\n SQL=" + command.CommandText + "\r\n");
                        BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(command, "DJSJ", sysTime);

                        // As in the other branch, a zero row count undoes the delete made above.
                        if (command.ExecuteNonQuery() == 0) emsg = "更新失败！";
                        if (emsg.Length > 0)
                        {
                            transaction.Rollback();
                            emsg = "微信服务处理出错";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = emsg;
                            CrmPubUtils.WriteErrorLog("WeChatSubmitPayNumber:unionid=" + AppHtml5InterfaceData.unionid
                             + ",time=" + System.DateTime.Now.ToLongTimeString()
                             + "\r\n" + emsgLog + "\r\n");
                            return;
                        }
                        transaction.Commit();
                    }
                }
                catch (Exception ee)
                {
                    transaction.Rollback();
                    if (ee is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitPayNumber:unionid=" + AppHtml5InterfaceData.unionid
                             + ",time=" + System.DateTime.Now.ToLongTimeString()
                             + "\r\n" + emsgLog + "\r\n");
                    return;
                }
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitPayNumber:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            finally
            {
                connection.Close();
            }
            if (emsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = emsg;
            }
        }

        /// <summary>
        /// 微信端-获取手机端活动用车牌
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetPayHYNumber(out CrmAppInterface AppInterfaceData,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // Returns the caller's plate history from WX_HY_PLATENOLSJL as BoundCars entries in
            // WeChatMyCarInfo.Cars, oldest DJSJ first. An openid without history yields an empty
            // list.
            String emsg = string.Empty;
            String emsgLog = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatMyCarInfo wmci = new WeChatMyCarInfo();

            DbConnection connection = DbConnManager.GetDbConnection("CRMDB");
            DbCommand command = connection.CreateCommand();

            DbDataReader drd = null;
            StringBuilder sql = new StringBuilder();

            try
            {
                connection.Open();
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetPayHYNumber:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            try
            {

                string openId = AppHtml5InterfaceData.openid;
                // Guarantees a list exists, so the caller gets an empty list rather than null when
                // no rows match.
                if (wmci.Cars == null) wmci.Cars = new List<BoundCars>();
                sql.Length = 0;
                // The history is keyed on openid, while the WX_PLATENO bindings are keyed on
                // unionid.
                sql.Append(" select PLATENO from WX_HY_PLATENOLSJL where OPENID='" + SqlText(openId) + "'");
                sql.Append(" order by DJSJ");
                command.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                      + "\r\n SQL=" + command.CommandText + "\r\n");
                drd = command.ExecuteReader();
                while (drd.Read())
                {
                    BoundCars BC = new BoundCars();
                    wmci.Cars.Add(BC);
                    BC.carNumber = DbUtils.GetString(drd, 0);
                }
                drd.Close();
                command.Parameters.Clear();
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetPayHYNumber:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            finally
            {
                connection.Close();
            }
            if (emsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = emsg;
            }
            AppInterfaceData.data = wmci;
        }

        /// <summary>
        /// 微信公众平台-我的车牌-解除绑定
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="submitData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatDeleteMyCarNumber(out CrmAppInterface AppInterfaceData,
            WeChatUpdateMyCarInfo submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Unbinds one plate. In a transaction, the WX_PLATENO row matching both the plate and
            // the caller's unionid is deleted, so a plate bound under another unionid is not
            // removed. A delete that matches nothing rolls back and fails, and only the log names
            // the plate.
            String emsg = string.Empty;
            String emsgLog = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            
            DbConnection connection = DbConnManager.GetDbConnection("CRMDB");
            DbCommand command = connection.CreateCommand();

            DbDataReader drd = null;
            StringBuilder sql = new StringBuilder();

            try
            {
                connection.Open();
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatDeleteMyCarNumber:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            try
            {
                string carNo = submitData.carNumber;
                string unionid = AppHtml5InterfaceData.unionid;

                WeChatVipCar wvc = new WeChatVipCar();
                wvc.carno = carNo;
                wvc.unionid = unionid;
                wvc.type = 2;

                string cardNo = string.Empty;
                DateTime sysTime = DbUtils.GetDbServerTime(command);

                // The delete is the only statement under this transaction.
                DbTransaction transaction = connection.BeginTransaction();
                try
                {
                    command.Transaction = transaction;

                    {
                        sql.Length = 0;
                        sql.Append(" delete  from  WX_PLATENO where  PLATENO='" + SqlText(carNo) + "'");
                        sql.Append(" and  UNIONID='").Append(SqlText(unionid)).Append("'");
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                              + "\r\n SQL=" + command.CommandText + "\r\n");
                        // Zero rows means this unionid had no binding for the plate.
                        if (command.ExecuteNonQuery() == 0)
                        {
                            emsg = "车牌号（" + carNo + "）删除失败！";
                        }
                        if (emsg.Length > 0)
                        {
                            transaction.Rollback();
                            emsgLog = emsg;
                            // The plate number stays in the log through emsgLog. The caller sees a
                            // generic unbind failure.
                            emsg = "车牌号码解绑失败!";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = emsg;
                            CrmPubUtils.WriteErrorLog("WeChatDeleteMyCarNumber:unionid=" + AppHtml5InterfaceData.unionid
                             + ",time=" + System.DateTime.Now.ToLongTimeString()
                             + "\r\n" + emsgLog + "\r\n");
                            return;
                        }

                        // Success returns the confirmation text in data with apiStatus 0.
                        transaction.Commit();
                        string result = "您的车牌号解绑成功";
                        AppInterfaceData.apiStatus = 0;
                        AppInterfaceData.data = result;
                    }
                }
                catch (Exception ee)
                {
                    transaction.Rollback();
                    if (ee is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitMyCarNumber:unionid=" + AppHtml5InterfaceData.unionid
                             + ",time=" + System.DateTime.Now.ToLongTimeString()
                             + "\r\n" + emsgLog + "\r\n");
                    return;
                }
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatDeleteMyCarNumber:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            finally
            {
                connection.Close();
            }
            if (emsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = emsg;
            }
        }

        /// <summary>
        /// 将c#中的deteime转化为Unix时间戳
        /// </summary>
        private static int ConvertDateTimeInt(System.DateTime time)
        {
            // Converts the epoch through the current time zone, so subtracting it from a local
            // time gives seconds since the epoch. The int result holds about 68 years of seconds
            // past the epoch before it overflows.
            System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            // TotalSeconds keeps fractions; the cast to int drops them.
            return (int)(time - startTime).TotalSeconds;
        }

        /// <summary>
        /// 微信端 -根据会员卡类型和商户编号查询使用积分抵扣活动的使用规则
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="submitData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatCentPayRule(out CrmAppInterface AppInterfaceData,
            WeChatJFZFSRCH submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Returns the point-redemption rule in force for the VipType, StoreId and HYID sent
            // in. The rule is the highest JLBH among STATUS 2 HYK_JFDHBL rows whose KSRQ to JSRQ
            // span covers the server time. Four searches are tried in order: store with LX 1,
            // store with LX 0, shop code with LX 1, shop code with LX 0; the first positive result
            // wins. The result also carries ZFCS from HYK_JFDH_CARD_XCS, last year's WCLJF from
            // HYK_JFYEAR, and a DES-encrypted QR payload built from CDNR in HYK_HYXX.
            string emsg = string.Empty;
            string emsgLog = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            WeChatJFZFSRCH2 result = new WeChatJFZFSRCH2();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
         
            DbConnection connection = DbConnManager.GetDbConnection("CRMDB");
            DbCommand command = connection.CreateCommand();

            DbDataReader drd = null;
            StringBuilder sql = new StringBuilder();

            try
            {
                connection.Open();
            }
            catch (Exception ee)
            {
               emsg = "微信服务处理出错";
               if (ee is MyDbException)
               {
                   AppInterfaceData.apiStatus = 1;
                   AppInterfaceData.info = emsg;
                   emsgLog = emsg + " " + ee.Message;
               }
               else
               {
                   AppInterfaceData.apiStatus = 1;
                   AppInterfaceData.info = emsg;
                   emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
               }
               CrmPubUtils.WriteErrorLog("WeChatCentPayRule:unionid=" + AppHtml5InterfaceData.unionid
                        + ",time=" + System.DateTime.Now.ToLongTimeString()
                        + "\r\n" + emsgLog + "\r\n");
                return;
            }
            try
            {
                int hyk_type = submitData.VipType;
                int mdid = submitData.StoreId;
                int hyid = submitData.HYID;

                DateTime sysTime = DbUtils.GetDbServerTime(command);

                try
                {
                    // dm receives the store's own MDDM, the last fallback for the shop code.
                    string dm = "";
                    sql.Length = 0;
                    sql.Append(" select a.MDDM from MDDY a  where a.MDID =" + mdid.ToString());
                    command.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                        + "\r\n SQL=" + command.CommandText + "\r\n");
                    drd = command.ExecuteReader();
                    if (drd.Read())
                    {
                        dm = DbUtils.GetString(drd, 0,
                            CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                    }
                    drd.Close();
                    command.Parameters.Clear();

                    string sh = "";
                    string shSpell = "";
                    int index = 0;
                    sql.Length = 0;
                    sql.Append(" select a.GXSHDM,b.JFDXFWFS from MDDY_GXSH a,HYKDEF b   where a.HYKTYPE = b.HYKTYPE and a.HYKTYPE=" + hyk_type.ToString());
                    sql.Append(" and  MDID=").Append(mdid);
                    command.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                        + "\r\n SQL=" + command.CommandText + "\r\n");
                    drd = command.ExecuteReader();
                    if (drd.Read())
                    {
                        shSpell = DbUtils.GetString(drd, 0,
                            CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                        index = DbUtils.GetInt(drd, 1);

                        // The same JFDXFWFS mapping as WeChatfindJifenMoney: 0 gives -1, 1 gives
                        // GXSHDM, other values the store's MDDM, and no row leaves sh empty.
                        if (index == 0)
                        {
                            sh = "-1";
                        }
                        else if (index == 1)
                        {
                            sh = shSpell;
                        }
                        else
                        {
                            sh = dm;
                        }
                    }
                    drd.Close();
                    command.Parameters.Clear();




                    int jlbh = 0;
                    int zfcs_card = 0;

                    command.Parameters.Clear();
                    sql.Length = 0;
                    // First search: the store and card type with LX 1. Both date bounds use the
                    // single RQ value, the server time.
                    sql.Append(" select  max(JLBH)   from HYK_JFDHBL where ");
                    sql.Append(" KSRQ<= ");
                    DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                    sql.Append(" and  HYKTYPE=").Append(hyk_type);
                    sql.Append(" and  LX  = 1   and STATUS = 2 and  MDID =").Append(mdid);
                    sql.Append(" and JSRQ>= ");
                    DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                    command.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                        + "\r\n SQL=" + command.CommandText + "\r\n");
                    DbUtils.AddDatetimeInputParameterAndValue(command, "RQ", sysTime);
                    drd = command.ExecuteReader();
                    if (drd.Read())
                    {
                        jlbh = DbUtils.GetInt(drd, 0);
                    }
                    // Each fallback closes the previous reader before the command is reused. When
                    // a search succeeds, its reader stays open until the single Close after the
                    // chain.
                    if (jlbh <= 0)
                    {
                        drd.Close();
                        command.Parameters.Clear();
                        sql.Length = 0;
                        // Second search: the same store and card type with LX 0.
                        sql.Append(" select  max(JLBH)   from HYK_JFDHBL where ");
                        sql.Append(" KSRQ<= ");
                        DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                        sql.Append(" and  HYKTYPE=").Append(hyk_type);
                        sql.Append(" and  LX  = 0   and STATUS = 2 and  MDID =").Append(mdid);
                        sql.Append(" and JSRQ>= ");
                        DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                            + "\r\n SQL=" + command.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(command, "RQ", sysTime);
                        drd = command.ExecuteReader();
                        if (drd.Read())
                        {
                            jlbh = DbUtils.GetInt(drd, 0);
                        }
                        if (jlbh <= 0)
                        {
                            drd.Close();
                            command.Parameters.Clear();
                            sql.Length = 0;
                            // Third search: rules keyed on the trimmed SHDM equal to sh with LX 1,
                            // no longer restricted to the store.
                            sql.Append(" select  max(JLBH)   from HYK_JFDHBL where ");
                            sql.Append("  KSRQ<= ");
                            DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                            sql.Append(" and JSRQ>= ");
                            DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                            sql.Append(" and  LX =1  and STATUS = 2 and  trim(SHDM) ='").Append(sh + "'");
                            sql.Append(" and  HYKTYPE=").Append(hyk_type);
                            command.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                                + "\r\n SQL=" + command.CommandText + "\r\n");
                            DbUtils.AddDatetimeInputParameterAndValue(command, "RQ", sysTime);
                            drd = command.ExecuteReader();
                            if (drd.Read())
                            {
                                jlbh = DbUtils.GetInt(drd, 0);
                            }
                            if (jlbh <= 0)
                            {
                                drd.Close();
                                command.Parameters.Clear();
                                sql.Length = 0;
                                // Fourth search: the shop code with LX 0.
                                sql.Append(" select  max(JLBH)   from HYK_JFDHBL where ");
                                sql.Append("  KSRQ<= ");
                                DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                                sql.Append(" and JSRQ>= ");
                                DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                                sql.Append(" and  LX =0  and STATUS = 2 and  trim(SHDM) ='").Append(sh + "'");
                                sql.Append(" and  HYKTYPE=").Append(hyk_type);
                                command.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                                    + "\r\n SQL=" + command.CommandText + "\r\n");
                                DbUtils.AddDatetimeInputParameterAndValue(command, "RQ", sysTime);
                                drd = command.ExecuteReader();
                                if (drd.Read())
                                {
                                    jlbh = DbUtils.GetInt(drd, 0);
                                }
                                // With no rule from any search, emsg is set but the queries below
                                // still run with JLBH 0. The check after the finally then fails
                                // the response with null data.
                                if (jlbh <= 0)
                                {
                                    emsg = "没有活动规则！";
                                }
                            }
                        }
                    }
                    drd.Close();
                    command.Parameters.Clear();

                    double rejectLsjf = 0;
                    double snwcljfMax = 0;

                    DateTime begintime = DateTime.MinValue;//规则的开始日期
                    DateTime endtime = DateTime.MinValue;//规则的结束日期
                    
                    sql.Length = 0;
                    // The database's null-replacement function turns null ZFCS_CARD, ZJESX and
                    // BJ_LSJF values into 0, so the integer reads below never see null.
                    sql.Append(" select KSRQ,JSRQ," + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(connection)) + "(ZFCS_CARD,0)," + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(connection)) + "(ZJESX,0)," + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(connection)) + "(BJ_LSJF,0) from HYK_JFDHBL ");
                    sql.Append(" where JLBH=").Append(jlbh);
                    command.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                        + "\r\n SQL=" + command.CommandText + "\r\n");
                    drd = command.ExecuteReader();
                    if (drd.Read())
                    {
                        begintime = DbUtils.GetDateTime(drd, 0);
                        endtime = DbUtils.GetDateTime(drd, 1);
                        zfcs_card = DbUtils.GetInt(drd, 2);
                        rejectLsjf = DbUtils.GetInt(drd, 3);
                    }
                    drd.Close();
                    command.Parameters.Clear();
                    // beginTime and endTime stay at DateTime.MinValue when the rule row is not
                    // found.
                    result.beginTime = begintime;
                    result.endTime = endtime;
                    result.ZFCS_CARD = zfcs_card;
                    result.ZJESX = rejectLsjf;

                    int zfcs = 0;//支持次数
                    sql.Length = 0;
                    // ZFCS for this member and rule. Without a row, it stays 0.
                    sql.Append(" select " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(connection)) + "(B.ZFCS,0) from HYK_JFDH_CARD_XCS B  WHERE B.HYID=" + hyid.ToString());
                    sql.Append(" AND B.JLBH=").Append(jlbh);
                    command.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                        + "\r\n SQL=" + command.CommandText + "\r\n");
                    drd = command.ExecuteReader();
                    if (drd.Read())
                    {
                        zfcs = DbUtils.GetInt(drd, 0);
                    }
                    result.ZFCS = zfcs;
                    drd.Close();
                    command.Parameters.Clear();
                    //上年完成积分
                    sql.Length = 0;
                    sql.Append("  select " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(connection)) + "(WCLJF,0) from HYK_JFYEAR where HYID=" + hyid.ToString());
                    // ND is the server year minus one, so the result always shows the previous
                    // year's WCLJF.
                    sql.Append(" and ND=").Append(sysTime.Year - 1);
                    command.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                        + "\r\n SQL=" + command.CommandText + "\r\n");
                    drd = command.ExecuteReader();
                    if (drd.Read())
                    {
                        // Rounded to two decimals through a string round trip; for example 12.346
                        // becomes 12.35.
                        snwcljfMax = Convert.ToDouble(DbUtils.GetDouble(drd, 0).ToString("f2"));
                    }
                    result.SNWCLJF = snwcljfMax;
                    drd.Close();
                    command.Parameters.Clear();
                    string cdnr = string.Empty;
                    sql.Length = 0;
                    // CDNR for this member is the final part of the QR payload. An unknown member
                    // leaves it empty.
                    sql.Append("  select CDNR from HYK_HYXX where HYID=" + hyid.ToString());
                    command.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                        + "\r\n SQL=" + command.CommandText + "\r\n");
                    drd = command.ExecuteReader();
                    if (drd.Read())
                    {
                        cdnr = DbUtils.GetString(drd, 0);
                    }
                    drd.Close();
                    command.Parameters.Clear();
                    //返回二维码加密内容
                    int currentdatetime = CrmPubUtils.ConvertDateTimeInt(sysTime);
                    // The payload is ProjectCode, then the seconds, then CDNR, encrypted with
                    // DesKey. The history-points variant inserts 0000 after ProjectCode, so the
                    // two payloads differ in layout.
                    result.QR_NEW = CrmEnCryptUtils.DesEncryptCardTrack15(
                                  CrmAppServerPlatform.Config.ProjectCode
                                 + currentdatetime.ToString() + cdnr,
                                DesKey);
                }
                catch (Exception ee)
                {
                    emsg = "微信服务处理出错";
                    if (ee is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatCentPayRule:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                    return;
                }
            }
            catch (Exception ee)
            {
                // Here the status and info are set once after the message is chosen, with the same
                // result as the split branches elsewhere.
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = emsg;
                CrmPubUtils.WriteErrorLog("WeChatCentPayRule:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            finally
            {
                connection.Close();
            }
            if (emsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = emsg;
                result = null;
            }
            AppInterfaceData.data = result;
        }


        /// <summary>
        /// 微信端 -根据会员卡类型和商户编号查询使用历史积分抵扣活动的使用规则
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="submitData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatCentPayRuleLs(out CrmAppInterface AppInterfaceData,
            WeChatJFZFSRCH submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Variant for last year's points. It reads the member's previous-year WCLJF and
            // HYKTYPE from HYK_JFYEAR. When that row carries a card type, the shop code and rule
            // are resolved with that type; otherwise the VipType sent in is used. The same
            // four-step rule search follows, but a rule counts only if its BJ_LSJF is positive.
            // With such a rule the result is filled as in WeChatCentPayRule; otherwise the
            // response fails with the history-points message.
            string emsg = string.Empty;
            string emsgLog = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            WeChatJFZFSRCH2 result = new WeChatJFZFSRCH2();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            DbConnection connection = DbConnManager.GetDbConnection("CRMDB");
            DbCommand command = connection.CreateCommand();

            DbDataReader drd = null;
            StringBuilder sql = new StringBuilder();

            try
            {
                connection.Open();
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatCentPayRule:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            try
            {
                int hyk_type = submitData.VipType;
                int mdid = submitData.StoreId;
                int hyid = submitData.HYID;

                DateTime sysTime = DbUtils.GetDbServerTime(command);

                try
                {
                    int lsjfMax = 0;
                    int jlbh = 0;
                    string dm = "";
                    string sh = "";
                    string shSpell = "";
                    int index = 0;
                    double lsjfdhMax = 0;
                    int hyktypetemp = 0;



                    sql.Length = 0;
                    // hyktypetemp stays 0 when the member has no previous-year row. That sends the
                    // lookup to the branch using the VipType sent in.
                    sql.Append("  select " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(connection)) + "(WCLJF,0),HYKTYPE from HYK_JFYEAR where HYID=" + hyid.ToString());
                    sql.Append(" and ND=").Append(sysTime.Year - 1);
                    command.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                        + "\r\n SQL=" + command.CommandText + "\r\n");

                    drd = command.ExecuteReader();
                    if (drd.Read())
                    {
                        // Rounded to two decimals via f2 and then read back as a double.
                        lsjfdhMax = Convert.ToDouble(DbUtils.GetDouble(drd, 0).ToString("f2"));
                        hyktypetemp = DbUtils.GetInt(drd, 1);
                    }
                    drd.Close();

                    // Last year's card type takes precedence over the one sent in, for the shop
                    // code and for every rule search.
                    if (hyktypetemp > 0)
                    {
                        sql.Length = 0;
                        sql.Append(" select a.MDDM from MDDY a  where a.MDID =" + mdid.ToString());
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                            + "\r\n SQL=" + command.CommandText + "\r\n");
                        drd = command.ExecuteReader();
                        if (drd.Read())
                        {
                            dm = DbUtils.GetString(drd, 0,
                                CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                        }
                        drd.Close();
                        command.Parameters.Clear();

                        sql.Length = 0;
                        // The shop code uses the stored card type, so a member who has changed
                        // card type is matched under the old type.
                        sql.Append(" select a.GXSHDM,b.JFDXFWFS from MDDY_GXSH a,HYKDEF b   where a.HYKTYPE = b.HYKTYPE and a.HYKTYPE=" + hyktypetemp.ToString());
                        sql.Append(" and  MDID=").Append(mdid);
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                            + "\r\n SQL=" + command.CommandText + "\r\n");
                        drd = command.ExecuteReader();
                        if (drd.Read())
                        {
                            shSpell = DbUtils.GetString(drd, 0,
                                CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                            index = DbUtils.GetInt(drd, 1);

                            if (index == 0)
                            {
                                sh = "-1";
                            }
                            else if (index == 1)
                            {
                                sh = shSpell;
                            }
                            else
                            {
                                sh = dm;
                            }
                        }
                        drd.Close();

                        // rulejlbh holds the search result, and jlbh is set only if the rule also
                        // allows history points.
                        int rulejlbh = 0;
                        sql.Length = 0;
                        // The same four searches as WeChatCentPayRule in the same order, all using
                        // hyktypetemp.
                        sql.Append(" select  max(JLBH)   from HYK_JFDHBL where ");
                        sql.Append(" KSRQ<= ");
                        DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                        sql.Append(" and  HYKTYPE=").Append(hyktypetemp);
                        sql.Append(" and  LX  = 1   and STATUS = 2 and  MDID =").Append(mdid);
                        sql.Append(" and JSRQ>= ");
                        DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                            + "\r\n SQL=" + command.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(command, "RQ", sysTime);
                        drd = command.ExecuteReader();
                        if (drd.Read())
                        {
                            rulejlbh = DbUtils.GetInt(drd, 0);
                        }
                        if (rulejlbh <= 0)
                        {
                            drd.Close();
                            command.Parameters.Clear();
                            sql.Length = 0;
                            sql.Append(" select  max(JLBH)   from HYK_JFDHBL where ");
                            sql.Append(" KSRQ<= ");
                            DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                            sql.Append(" and  HYKTYPE=").Append(hyktypetemp);
                            sql.Append(" and  LX  = 0   and STATUS = 2 and  MDID =").Append(mdid);
                            sql.Append(" and JSRQ>= ");
                            DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                            command.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                                + "\r\n SQL=" + command.CommandText + "\r\n");
                            DbUtils.AddDatetimeInputParameterAndValue(command, "RQ", sysTime);
                            drd = command.ExecuteReader();
                            if (drd.Read())
                            {
                                rulejlbh = DbUtils.GetInt(drd, 0);
                            }
                            if (rulejlbh <= 0)
                            {
                                drd.Close();
                                command.Parameters.Clear();
                                sql.Length = 0;
                                sql.Append(" select  max(JLBH)   from HYK_JFDHBL where ");
                                sql.Append("  KSRQ<= ");
                                DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                                sql.Append(" and JSRQ>= ");
                                DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                                sql.Append(" and  LX =1  and STATUS = 2 and  trim(SHDM) ='").Append(sh + "'");
                                sql.Append(" and  HYKTYPE=").Append(hyktypetemp);
                                command.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                                    + "\r\n SQL=" + command.CommandText + "\r\n");
                                DbUtils.AddDatetimeInputParameterAndValue(command, "RQ", sysTime);
                                drd = command.ExecuteReader();
                                if (drd.Read())
                                {
                                    rulejlbh = DbUtils.GetInt(drd, 0);
                                }
                                if (rulejlbh <= 0)
                                {
                                    drd.Close();
                                    command.Parameters.Clear();
                                    sql.Length = 0;
                                    sql.Append(" select  max(JLBH)   from HYK_JFDHBL where ");
                                    sql.Append("  KSRQ<= ");
                                    DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                                    sql.Append(" and JSRQ>= ");
                                    DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                                    sql.Append(" and  LX =0  and STATUS = 2 and  trim(SHDM) ='").Append(sh + "'");
                                    sql.Append(" and  HYKTYPE=").Append(hyktypetemp);
                                    command.CommandText = sql.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                                        + "\r\n SQL=" + command.CommandText + "\r\n");
                                    DbUtils.AddDatetimeInputParameterAndValue(command, "RQ", sysTime);
                                    drd = command.ExecuteReader();
                                    if (drd.Read())
                                    {
                                        rulejlbh = DbUtils.GetInt(drd, 0);
                                    }


                                }
                            }
                        }
                        drd.Close();
                        // A rule is accepted only when its BJ_LSJF is positive. A rule without it
                        // leaves jlbh at 0 and leads to the unsupported message.
                        if (rulejlbh > 0)
                        {
                            command.Parameters.Clear();
                            sql.Length = 0;
                            sql.Append(" select " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(connection)) + "(BJ_LSJF,0) from HYK_JFDHBL ");
                            sql.Append(" where JLBH=").Append(rulejlbh);
                            command.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                                + "\r\n SQL=" + command.CommandText + "\r\n");
                            drd = command.ExecuteReader();
                            if (drd.Read())
                            {
                                lsjfMax = DbUtils.GetInt(drd, 0);
                            }
                            drd.Close();
                            command.Parameters.Clear();

                            if (lsjfMax > 0)
                            {
                                jlbh = rulejlbh;
                            }

                        }
                    }
                    else
                    {
                        // No previous-year row: the shop code and rule come from the VipType sent
                        // in.
                        sql.Length = 0;
                        sql.Append(" select a.MDDM from MDDY a  where a.MDID =" + mdid.ToString());
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                            + "\r\n SQL=" + command.CommandText + "\r\n");
                        drd = command.ExecuteReader();
                        if (drd.Read())
                        {
                            dm = DbUtils.GetString(drd, 0,
                                CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                        }
                        drd.Close();
                        command.Parameters.Clear();

                        sql.Length = 0;
                        sql.Append(" select a.GXSHDM,b.JFDXFWFS from MDDY_GXSH a,HYKDEF b   where a.HYKTYPE = b.HYKTYPE and a.HYKTYPE=" + hyk_type.ToString());
                        sql.Append(" and  MDID=").Append(mdid);
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                            + "\r\n SQL=" + command.CommandText + "\r\n");
                        drd = command.ExecuteReader();
                        if (drd.Read())
                        {
                            shSpell = DbUtils.GetString(drd, 0,
                                CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                            index = DbUtils.GetInt(drd, 1);

                            if (index == 0)
                            {
                                sh = "-1";
                            }
                            else if (index == 1)
                            {
                                sh = shSpell;
                            }
                            else
                            {
                                sh = dm;
                            }
                        }
                        drd.Close();
                        command.Parameters.Clear();

                        // Same four-step search, here with hyk_type.
                        int jlbh_temp1 = 0;
                        sql.Length = 0;
                        sql.Append(" select  max(JLBH)   from HYK_JFDHBL where ");
                        sql.Append(" KSRQ<= ");
                        DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                        sql.Append(" and  HYKTYPE=").Append(hyk_type);
                        sql.Append(" and  LX  = 1   and STATUS = 2 and  MDID =").Append(mdid);
                        sql.Append(" and JSRQ>= ");
                        DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                            + "\r\n SQL=" + command.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(command, "RQ", sysTime);
                        drd = command.ExecuteReader();
                        if (drd.Read())
                        {
                            jlbh_temp1 = DbUtils.GetInt(drd, 0);
                        }
                        if (jlbh_temp1 <= 0)
                        {
                            drd.Close();
                            command.Parameters.Clear();
                            sql.Length = 0;
                            sql.Append(" select  max(JLBH)   from HYK_JFDHBL where ");
                            sql.Append(" KSRQ<= ");
                            DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                            sql.Append(" and  HYKTYPE=").Append(hyk_type);
                            sql.Append(" and  LX  = 0   and STATUS = 2 and  MDID =").Append(mdid);
                            sql.Append(" and JSRQ>= ");
                            DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                            command.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                                + "\r\n SQL=" + command.CommandText + "\r\n");
                            DbUtils.AddDatetimeInputParameterAndValue(command, "RQ", sysTime);
                            drd = command.ExecuteReader();
                            if (drd.Read())
                            {
                                jlbh_temp1 = DbUtils.GetInt(drd, 0);
                            }
                            if (jlbh_temp1 <= 0)
                            {
                                drd.Close();
                                command.Parameters.Clear();
                                sql.Length = 0;
                                sql.Append(" select  max(JLBH)   from HYK_JFDHBL where ");
                                sql.Append("  KSRQ<= ");
                                DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                                sql.Append(" and JSRQ>= ");
                                DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                                sql.Append(" and  LX =1  and STATUS = 2 and  trim(SHDM) ='").Append(sh + "'");
                                sql.Append(" and  HYKTYPE=").Append(hyk_type);
                                command.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                                    + "\r\n SQL=" + command.CommandText + "\r\n");
                                DbUtils.AddDatetimeInputParameterAndValue(command, "RQ", sysTime);
                                drd = command.ExecuteReader();
                                if (drd.Read())
                                {
                                    jlbh_temp1 = DbUtils.GetInt(drd, 0);
                                }
                                if (jlbh_temp1 <= 0)
                                {
                                    drd.Close();
                                    command.Parameters.Clear();
                                    sql.Length = 0;
                                    sql.Append(" select  max(JLBH)   from HYK_JFDHBL where ");
                                    sql.Append("  KSRQ<= ");
                                    DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                                    sql.Append(" and JSRQ>= ");
                                    DbUtils.SpellSqlParameter(connection, sql, "", "RQ", "");
                                    sql.Append(" and  LX =0  and STATUS = 2 and  trim(SHDM) ='").Append(sh + "'");
                                    sql.Append(" and  HYKTYPE=").Append(hyk_type);
                                    command.CommandText = sql.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                                        + "\r\n SQL=" + command.CommandText + "\r\n");
                                    DbUtils.AddDatetimeInputParameterAndValue(command, "RQ", sysTime);
                                    drd = command.ExecuteReader();
                                    if (drd.Read())
                                    {
                                        jlbh_temp1 = DbUtils.GetInt(drd, 0);
                                    }
                                }
                            }
                        }
                        drd.Close();

                        // As in the other branch, only a positive BJ_LSJF makes the rule usable.
                        if (jlbh_temp1 > 0)
                        {
                            command.Parameters.Clear();
                            sql.Length = 0;
                            sql.Append(" select " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(connection)) + "(BJ_LSJF,0) from HYK_JFDHBL ");
                            sql.Append(" where JLBH=").Append(jlbh_temp1);
                            command.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                                + "\r\n SQL=" + command.CommandText + "\r\n");
                            drd = command.ExecuteReader();
                            if (drd.Read())
                            {
                                lsjfMax = DbUtils.GetInt(drd, 0);
                            }
                            drd.Close();
                            command.Parameters.Clear();

                            if (lsjfMax > 0)
                            {
                                jlbh = jlbh_temp1;
                            }
                        }
                    }

                    // Both a rule and its positive BJ_LSJF are required before any result field is
                    // filled.
                    if (jlbh > 0 && lsjfMax > 0)
                    {
                        int zfcs = 0;
                        int zfcs_card = 0;
                        double rejectLsjf = 0;
                        int bjLsjf = 0;
                        DateTime begintime = DateTime.MinValue;//规则的开始日期
                        DateTime endtime = DateTime.MinValue;//规则的结束日期

                        command.Parameters.Clear();
                        sql.Length = 0;
                        // Rule dates, ZFCS_CARD and ZJESX come from the chosen rule, with nulls
                        // read as 0.
                        sql.Append(" select KSRQ,JSRQ," + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(connection)) + "(ZFCS_CARD,0)," + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(connection)) + "(ZJESX,0)," + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(connection)) + "(BJ_LSJF,0) from HYK_JFDHBL ");
                        sql.Append(" where JLBH=").Append(jlbh);
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                            + "\r\n SQL=" + command.CommandText + "\r\n");
                        drd = command.ExecuteReader();
                        if (drd.Read())
                        {
                            begintime = DbUtils.GetDateTime(drd, 0);
                            endtime = DbUtils.GetDateTime(drd, 1);
                            zfcs_card = DbUtils.GetInt(drd, 2);
                            rejectLsjf = DbUtils.GetInt(drd, 3);
                            bjLsjf = DbUtils.GetInt(drd, 4);
                        }
                        drd.Close();
                        command.Parameters.Clear();
                        result.beginTime = begintime;
                        result.endTime = endtime;
                        result.ZFCS_CARD = zfcs_card;
                        result.ZJESX = rejectLsjf;

                        // ZFCS for this member and rule, 0 when no row exists.
                        sql.Length = 0;
                        sql.Append(" select " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(connection)) + "(B.ZFCS,0) from HYK_JFDH_CARD_XCS B  WHERE B.HYID=" + hyid.ToString());
                        sql.Append(" AND B.JLBH=").Append(jlbh);
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                            + "\r\n SQL=" + command.CommandText + "\r\n");
                        drd = command.ExecuteReader();
                        if (drd.Read())
                        {
                            zfcs = DbUtils.GetInt(drd, 0);
                        }
                        result.ZFCS = zfcs;
                        drd.Close();
                        command.Parameters.Clear();
                        //上年完成积分
                        sql.Length = 0;
                        // Re-reads the previous-year WCLJF, this time into the result.
                        sql.Append("  select " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(connection)) + "(WCLJF,0) from HYK_JFYEAR where HYID=" + hyid.ToString());
                        sql.Append(" and ND=").Append(sysTime.Year - 1);
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                            + "\r\n SQL=" + command.CommandText + "\r\n");
                        drd = command.ExecuteReader();
                        if (drd.Read())
                        {
                            lsjfdhMax = Convert.ToDouble(DbUtils.GetDouble(drd, 0).ToString("f2"));
                        }                     
                        result.SNWCLJF = lsjfdhMax;
                        drd.Close();
                        command.Parameters.Clear();
                        string cdnr = string.Empty;
                        sql.Length = 0;
                        sql.Append("  select CDNR from HYK_HYXX where HYID=" + hyid.ToString());
                        command.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString()
                            + "\r\n SQL=" + command.CommandText + "\r\n");
                        drd = command.ExecuteReader();
                        if (drd.Read())
                        {
                            cdnr = DbUtils.GetString(drd, 0);
                        }
                        drd.Close();
                        command.Parameters.Clear();
                        //返回二维码加密内容
                        int currentdatetime = CrmPubUtils.ConvertDateTimeInt(sysTime);
                        // The 0000 after ProjectCode is the only difference from
                        // WeChatCentPayRule's payload layout.
                        result.QR_NEW = CrmEnCryptUtils.DesEncryptCardTrack15(
                                      CrmAppServerPlatform.Config.ProjectCode
                                     + "0000" + currentdatetime.ToString() + cdnr,
                                    DesKey);
                    }
                    else
                    {
                        // Reached when no rule was found or the found rule has no positive
                        // BJ_LSJF. The response fails with null data.
                        emsg = "不支持历史积分支付";
                    }
                }
                catch (Exception ee)
                {
                    if (ee is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = emsg;
                        emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatCentPayRule:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                    return;
                }
            }
            catch (Exception ee)
            {
                emsg = "微信服务处理出错";
                if (ee is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = emsg;
                    emsgLog = emsg + " " + ee.Message + " " + command.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatCentPayRule:unionid=" + AppHtml5InterfaceData.unionid
                         + ",time=" + System.DateTime.Now.ToLongTimeString()
                         + "\r\n" + emsgLog + "\r\n");
                return;
            }
            finally
            {
                connection.Close();
            }
            if (emsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = emsg;
                result = null;
            }
            AppInterfaceData.data = result;
        }

        /// <summary>
        /// 微信端 -停车场支付条件
        /// </summary>
        public class WeChatParkrecord
        {
            /// <summary>
            /// Compared after dashes are removed. An empty value, or the fixed prompt text, applies
            /// no plate filter.
            /// </summary>
            public string plateno { get; set; } //获得车牌号
            /// <summary>
            /// Expected as year-month; WeChatGetParkRecord appends -01 and parses it, so the day
            /// must not be included.
            /// </summary>
            public string yearmonth { get; set; }//日期

            /// <summary>
            /// A positive value narrows the month list to that single record; zero, the default,
            /// lists every record of the month.
            /// </summary>
            public int jlbh { get; set; }//微信停车记录编号

            public WeChatParkrecord()
            {
                // Both strings start empty, so the plateno.Length test in WeChatGetParkRecord does
                // not fail on an object built here. An empty yearmonth still fails to parse there.
                plateno = string.Empty;
                yearmonth = string.Empty;
            }
        }
    }
}
