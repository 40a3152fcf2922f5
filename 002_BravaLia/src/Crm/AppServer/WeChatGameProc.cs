/*
 * Backs the WeChat lottery game pages: it defines the request and response objects exchanged with
 * the H5 front end, and the static WeChatGameProc methods that read or submit game data in the CRM
 * database. Every WeChatGameProc entry method builds a CrmAppInterface, opens one CRM connection
 * and reuses a single DbCommand for all its queries. It fills a response object and stores it in
 * AppInterfaceData.data. Most methods first resolve the member through
 * PromProc.FindVipBaseInformation and stop if that reports a nonzero apiStatus. Any failure sets
 * apiStatus to 1 with an error title, logs it and returns early, and the finally blocks close the
 * connection. AddParam supplies the bind placeholder that matches the database dialect.
 */
using EVVONEX.Pub;
using BFLogFactory;
using BravaLia.Crm.AppRule;
using BravaLia.Pub;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Web;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Response body for the game record list: WeChatGetGameRecod and WeChatGetGamePrizeRecord fill
    /// lotterys, and the methods here leave wxNo empty.
    /// </summary>
    public class WeChatGetGameRecord
    {
        public string wxNo { get; set; }
        /// <summary>
        /// Holds one entry per header row returned by the record query, newest first. It starts as
        /// an empty list, so a member with no records gets an empty array rather than null.
        /// </summary>
        public List<WeChatGameRecords> lotterys { get; set; }

        public WeChatGetGameRecord()
        {
            wxNo = string.Empty;
            lotterys = new List<WeChatGameRecords>();
        }
    }
    /// <summary>
    /// 微信抽奖记录详情
    /// </summary>
    public class WeChatGetGameRecord2
    {
        public string giftName { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string hy_name { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string cardNo { get; set; }

        /// <summary>
        /// 中奖会员手机号
        /// </summary>
        public string mphone { get; set; }
        /// <summary>
        /// 中奖状态(1是，0否)
        /// </summary>
        public int winFlag { get; set; }

        public WeChatGetGameRecord2()
        {
            giftName = string.Empty;
            hy_name = string.Empty;
            // winFlag starts at 1 and WeChatGetMemGameRecod never reads it from the query, so
            // every row it returns reports 1.
            winFlag = 1;
            cardNo = string.Empty;
            mphone = string.Empty;
        }
    }
    /// <summary>
    /// One header row of a game record, holding the time, type, gift id and name, and the jybh key
    /// that links it to its item rows.
    /// </summary>
    public class WeChatGameRecords
    {
        public string time { get; set; }
        public int type { get; set; }
        public int giftId { get; set; }
        public string giftName { get; set; }
        /// <summary>
        /// Filled only by WeChatGetGameRecod's second query, which matches item rows on jybh;
        /// WeChatGetGamePrizeRecord leaves it as the empty list.
        /// </summary>
        public List<WeChatgifts> giftItem { get; set; }
        /// <summary>
        /// Integer key appended into the item query's WHERE clause; header rows whose value is 0
        /// therefore look up items with jybh 0.
        /// </summary>
        public int jybh { get; set; }

        public string typeName { get; set; }

        /// <summary>
        /// 手机号
        /// </summary>
        public string mphone { get; set; }
        /// <summary>
        /// mphone is not set here and stays null unless WeChatGetGamePrizeRecord fills it.
        /// </summary>
        public WeChatGameRecords()
        {
            time = string.Empty;
            type = 0;
            giftId = 0;
            giftName = string.Empty;
            giftItem = new List<WeChatgifts>();
            jybh = 0;
            typeName = string.Empty;
        }
    }
    /// <summary>
    /// One item row under a game record; giftName is copied from the parent record for giftType 0,
    /// 1, 2 and 4 and otherwise stays empty.
    /// </summary>
    public class WeChatgifts
    {
        public string time { get; set; }
        public int status { get; set; }
        public int giftType { get; set; }
        public string giftName { get; set; }
        public double amount { get; set; }
        public WeChatgifts()
        {
            time = string.Empty;
            status = 0;
            giftType = 0;
            giftName = string.Empty;
            amount = 0;
        }

    }

    /// <summary>
    /// Request body for WeChatGetTryMyLuckRule; typeId is passed to PromProc.GetPromBillList to
    /// pick the promotion bills.
    /// </summary>
    public class WeChatSubmitLuckType
    {
        public int typeId { get; set; }
        public WeChatSubmitLuckType()
        {
            typeId = 0;
        }
    }
    /// <summary>
    /// Request body for WeChatSubmitTryMyLuck; billId names the promotion bill that
    /// PromProc.AppPromProc draws against.
    /// </summary>
    public class WeChatSubmitLuckInfo
    {
        public int typeId { get; set; }
        public int billId { get; set; }
        public WeChatSubmitLuckInfo()
        {
            typeId = 0;
            billId = 0;
        }
    }
    /// <summary>
    /// Rule summary returned by WeChatGetTryMyLuckRule. Every field except validCent comes from the
    /// last bill in the list PromProc.GetPromBillList returns, and validCent comes from the member
    /// card.
    /// </summary>
    public class AppMyLuckRule
    {
        public int billId { get; set; }
        public int timesOfEveryDay { get; set; }
        public int surplusTimes { get; set; }
        public double validCent { get; set; }
        public double payCent { get; set; }
        public string payCentTitle { get; set; }
        public string ruleDetail { get; set; }
        /// <summary>
        /// A public field rather than a property, and null until a bill's GiftGroups is copied in;
        /// the constructor does not reset it.
        /// </summary>
        public List<AppGiftGroup> GiftGroups = null;
        public AppMyLuckRule()
        {
            billId = 0;
            timesOfEveryDay = 0;
            surplusTimes = 0;
            validCent = 0;
            payCent = 0;
            payCentTitle = string.Empty;
            ruleDetail = string.Empty;

        }
    }

    /// <summary>
    /// Draw result returned by WeChatSubmitTryMyLuck; it keeps its defaults when the draw succeeds
    /// without a prize.
    /// </summary>
    public class AppMyLuckInfo
    {
        /// <summary>
        /// Copied from prize.Val, so it is 0 when no prize object comes back; Inx and giftName
        /// likewise keep their defaults (0 and null) in that case.
        /// </summary>
        public int angleNumber { get; set; }
        public string prompt { get; set; }
        public int Inx { get; set; }
        public string giftName { get; set; }
        public AppMyLuckInfo()
        {
            angleNumber = 0;
            prompt = string.Empty;
        }
    }
    /// <summary>
    /// Holds static entry points only; nothing is shared between calls, because each call creates
    /// its own connection, command and reader.
    /// </summary>
    public class WeChatGameProc
    {
        /// <summary>
        /// 微信获取可以游戏
        /// </summary>
        public static void WeChatGetGameRecod(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string sErr_Title = string.Empty;
            string sErr_Msg = string.Empty;

            // The response object is created before any database work, so a failure in opening the
            // connection still returns a timestamped object.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatGetGameRecord record = new WeChatGetGameRecord();
            int iVipId = 0;
            string sUnionId = AppHtml5InterfaceData.unionid;
            DbConnection conn = DbConnManager.GetDbConnection(BFLogFactory.Enm_DbConnName.CRMDB.ToString());
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sbWhere = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                sErr_Title = "微信服务处理出错";

                // Both branches set the same status and info. The only difference is that the
                // logged message includes cmd.CommandText for exceptions other than MyDbException,
                // and that text is still empty this early.
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErr_Title;
                    sErr_Msg = sErr_Title + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErr_Title;
                    sErr_Msg = sErr_Title + " " + e.Message + " " + cmd.CommandText;
                }
                // 写错误日志
                CrmPubUtils.WriteErrorLog("WeChatGetGameRecod:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sErr_Msg + "\r\n");
                return;
            }

            try
            {

                WeChatMemberCardInfo vipCardInfo = null;
                // The out parameter replaces the response object created above with the one
                // FindVipBaseInformation returns. A positive apiStatus means the member lookup
                // failed, so the method returns that object as is, and the finally block still
                // closes the connection.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                    return;
                iVipId = vipCardInfo.vipId;

                DateTime	dSer = DbUtils.GetDbServerTime(cmd);

                // Header query: joins each record to its gift definition on LBID, skips rows whose
                // LBID is not positive, and filters by the caller's unionid, newest DJSJ first.
                if (record.lotterys == null)
                    record.lotterys = new List<WeChatGameRecords>();
                sbWhere.Length = 0;
                sbWhere.Append("select A.DJSJ,A.DJLX,A.LBID,B.LBMC,A.JYBH");
                sbWhere.Append(" from MOBILE_LPFFZX_HY_MX A,MOBILE_LPZDEF_YHQ B ");
                sbWhere.Append(" where A.LBID=B.LBID and A.LBID>0");
                // Parameters are cleared because the command is shared; AddParam adds a new
                // parameter on every call, and an old one left behind would bind against the wrong
                // text.
                cmd.Parameters.Clear();
                // A null unionid is bound as an empty string, so it matches no rows instead of
                // raising an error. The placeholder is ":unionid" on Oracle and "@unionid"
                // elsewhere.
                sbWhere.Append(" and A.UNIONID = ").Append(AddParam(cmd, conn, "unionid", sUnionId ?? string.Empty));
                sbWhere.Append(" ORDER  BY A.DJSJ DESC ");
                cmd.CommandText = sbWhere.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                // Rows are appended to lotterys before their fields are set, so list order follows
                // the query's DJSJ descending order.
                while (dr.Read())
                {
                    WeChatGameRecords item = new WeChatGameRecords();
                    record.lotterys.Add(item);
                    item.time = FormatUtils.DatetimeToString(DbUtils.GetDateTime(dr, 0));
                    item.type = DbUtils.GetInt(dr, 1);
                    item.giftId = DbUtils.GetInt(dr, 2);
                    item.giftName = DbUtils.GetString(dr, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                    item.jybh = DbUtils.GetInt(dr, 4);
                    // typeName is derived from the numeric record type passed as its string form,
                    // for example type 2 becomes "2".
                    CrmPubUtils cpbu = new CrmPubUtils();
                    item.typeName = cpbu.typeGiftGroupName(item.type.ToString());
                }
                // The reader has to be closed here, because the same command and connection run
                // the item query next and ADO.NET providers usually allow only one open reader per
                // connection.
                dr.Close();

                // Second pass, one query per header row: five headers cost five extra round trips,
                // each keyed by that header's jybh.
                for (int k = 0; k < record.lotterys.Count; k++)
                {
                    if (record.lotterys[k].giftItem == null)
                        record.lotterys[k].giftItem = new List<WeChatgifts>();
                    cmd.Parameters.Clear();
                    sbWhere.Length = 0;
                    sbWhere.Append(" select A.LJSJ,A.STATUS,A.LPLX,A.JE,A.LPID");
                    sbWhere.Append(" from MOBILE_LPFFZX_HY_MXITEM A");
                    // jybh is an int and is appended as literal text, so no parameter is bound;
                    // that is why Parameters was cleared just before.
                    sbWhere.Append(" where A.JYBH=").Append(record.lotterys[k].jybh);
                    cmd.CommandText = sbWhere.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    // LJSJ, STATUS, LPLX and JE map to the item's time, status, giftType and
                    // amount in that column order; the giftType is also held in iGiftType to pick
                    // the name below.
                    while (dr.Read())
                    {
                        int iGiftType = DbUtils.GetInt(dr, 2);


                        int iJeNum = DbUtils.GetInt(dr, 4);


                        WeChatgifts giftItem = new WeChatgifts();
                        record.lotterys[k].giftItem.Add(giftItem);
                        giftItem.time = FormatUtils.DatetimeToString(DbUtils.GetDateTime(dr, 0));
                        giftItem.status = DbUtils.GetInt(dr, 1);
                        giftItem.giftType = DbUtils.GetInt(dr, 2);
                        giftItem.amount = DbUtils.GetDouble(dr, 3);
                        // For gift types 0, 1, 2 and 4 the item takes the parent record's
                        // giftName; for any other type, such as 3, the name stays the empty string
                        // from the constructor.
                        if (iGiftType == 0)
                        {
                            giftItem.giftName = record.lotterys[k].giftName;
                        }
                        else if (iGiftType == 1)
                        {
                            giftItem.giftName = record.lotterys[k].giftName;
                        }
                        else if (iGiftType == 2)
                        {
                            giftItem.giftName = record.lotterys[k].giftName;
                        }
                        else if (iGiftType == 4)
                        {
                            giftItem.giftName = record.lotterys[k].giftName;
                        }
                    }
                    // Closed before the next loop iteration reuses the command for another
                    // ExecuteReader.
                    dr.Close();
                }
            }
            catch (Exception e)
            {
                sErr_Title = "微信服务处理出错";

                if (e is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErr_Title;
                    sErr_Msg = sErr_Title + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErr_Title;
                    sErr_Msg = sErr_Title + " " + e.Message + " " + cmd.CommandText;
                }
                // 写错误日志
                CrmPubUtils.WriteErrorLog("WeChatGetGameRecod:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sErr_Msg + "\r\n");
                return;
            }
            finally
            {
                // Runs on every exit from the try, including the early return after a failed
                // member lookup, so the connection is always closed.
                conn.Close();
            }
            // sErr_Title is only set on paths that have already returned, so this branch is
            // reached only if a later change sets it without returning.
            if (sErr_Title.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sErr_Title;
            }

            // Returns the record, possibly with an empty lotterys list, together with whatever
            // status the member lookup left on AppInterfaceData.
            AppInterfaceData.data = record;
        }
        /// <summary>
        /// 微信 玩一玩
        /// </summary>
        public static void WeChatGetTryMyLuckRule(out CrmAppInterface AppInterfaceData, WeChatSubmitLuckType condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string sErr_Title = string.Empty;
            string sErr_Msg = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            AppMyLuckRule outdata = null;

            int iVipId = 0;
            string sUnionId = AppHtml5InterfaceData.unionid;
            DbConnection conn = DbConnManager.GetDbConnection(BFLogFactory.Enm_DbConnName.CRMDB.ToString());
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;

            StringBuilder sbWhere = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                sErr_Title = "微信服务处理出错";

                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErr_Title;
                    sErr_Msg = sErr_Title + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErr_Title;
                    sErr_Msg = sErr_Title + " " + e.Message + " " + cmd.CommandText;
                }
                // 写错误日志
                CrmPubUtils.WriteErrorLog("WeChatGetTryMyLuckRule:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sErr_Msg + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo vipCardInfo = null;
                // Same member lookup as the other methods; the returned vipCardInfo supplies the
                // fallback store and validCent below.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                    return;

                // The store is taken from GetDefaultStore for this public account and unionid; any
                // result that is not positive, including 0, falls back to the member card's
                // storeId.
                int defaultStore = CrmPubUtils.GetDefaultStore(cmd, AppHtml5InterfaceData.publicid, sUnionId, conn);
                if (!(defaultStore > 0))
                {
                    defaultStore = vipCardInfo.storeId;
                }

                //判断公众号门店是否在列表中
                int PublicMdid = 0;
                // Looks up the store mapped to the public account in WX_MDDY. publicid is an int
                // appended as literal text, and only the first row is read; with no row PublicMdid
                // stays 0.
                cmd.Parameters.Clear();
                sbWhere.Length = 0;
                sbWhere.Append(" select mdid from WX_MDDY where publicid=").Append(AppHtml5InterfaceData.publicid);
                cmd.CommandText = sbWhere.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();

                if (dr.Read())
                {
                    PublicMdid = DbUtils.GetInt(dr, 0);
                }
                dr.Close();

                sUnionId = AppHtml5InterfaceData.unionid;
                List<AppPromBill> luckyBill = new List<AppPromBill>();
                outdata = new AppMyLuckRule();

                DateTime dSer = DbUtils.GetDbServerTime(cmd);

                int promActivate = 0;
                // GetPromBillList returns false on failure and fills sErr_Title, which is sent
                // back as the error info. On success it may still fill sErr_Title, and the check
                // after the finally block then flags the response as failed while keeping the
                // data.
                if(PromProc.GetPromBillList(out sErr_Title, cmd, sUnionId, condition.typeId, AppHtml5InterfaceData.publicid, out luckyBill,AppHtml5InterfaceData.m_authId))
                {
                    {
                        // Each pass overwrites outdata, so with several bills the last one's
                        // limits, costs and gift groups are returned. promActivate, once set to 1
                        // by any bill, stays 1.
                        for (int i = 0; i < luckyBill.Count; i++)
                        {
                            outdata.billId = luckyBill[i].BillId;
                            outdata.timesOfEveryDay = luckyBill[i].LimitNumberOfSingleMemberEveryDay;
                            outdata.surplusTimes = luckyBill[i].surplusNumberOfSingleMemberEveryDay;
                            outdata.payCent = luckyBill[i].payCent;
                            outdata.payCentTitle = luckyBill[i].payCentTitle;
                            outdata.ruleDetail = luckyBill[i].ruleDetail;
                            outdata.validCent = vipCardInfo.validCent;
                            outdata.GiftGroups = luckyBill[i].GiftGroups;
                            // Store filtering is on unless the MD_QFBJ setting is exactly "false";
                            // a missing setting gives null, which is not "false", so filtering
                            // applies.
                            string sEnableStore = ConfigurationManager.AppSettings["MD_QFBJ"];
                            if (sEnableStore != "false")
                            {
                                // A bill with no store list is treated as valid in every store and
                                // activates immediately.
                                if (luckyBill[i].StoreItem == null || luckyBill[i].StoreItem.Count == 0)
                                {
                                    promActivate = 1;
                                }
                                else
                                {
                                    // Example: the bill lists stores 3 and 5, defaultStore is 5
                                    // and PublicMdid is 0; the loop matches on the second entry
                                    // and sets promActivate to 1. If neither the default store nor
                                    // the public account's store appears, promActivate keeps its
                                    // current value.
                                    for (int k = 0; k < luckyBill[i].StoreItem.Count; k++)
                                    {
                                        if (defaultStore == luckyBill[i].StoreItem[k].storeId)
                                        {
                                            promActivate = 1;
                                            break;
                                        }
                                        else if (PublicMdid == luckyBill[i].StoreItem[k].storeId)
                                        {
                                            promActivate = 1;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With filtering off, any returned bill activates the game.
                                promActivate = 1;
                            }
                        }

                    }
                }
                else
                {
                    // The error title set by GetPromBillList becomes info. The return still passes
                    // through the finally block that closes the connection.
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErr_Title;
                    outdata = null;
                    return;
                }

                // Reached when no bill matched a store, or when GetPromBillList succeeded with an
                // empty list, since the loop then never runs.
                if (promActivate == 0)
                {
                    sErr_Title = "当前门店暂无活动！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErr_Title;
                    outdata = null;
                    return;
                }
            }
            catch (Exception e)
            {
                sErr_Title = "微信服务处理出错";

                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErr_Title;
                    sErr_Msg = sErr_Title + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErr_Title;
                    sErr_Msg = sErr_Title + " " + e.Message + " " + cmd.CommandText;
                }
                // 写错误日志
                CrmPubUtils.WriteErrorLog("WeChatGetTryMyLuckRule:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sErr_Msg + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }
            if (sErr_Title.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sErr_Title;
            }

            // outdata here is never null: every path that nulls it returns before this line.
            AppInterfaceData.data = outdata;
        }

        /// <summary>
        /// 微信 提交我的抽奖
        /// </summary>
        public static void WeChatSubmitTryMyLuck(out CrmAppInterface AppInterfaceData, WeChatSubmitLuckInfo condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string sErr_Title = string.Empty;
            string sErr_Msg = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            AppMyLuckInfo luckInfo = null;
            int iVipId = 0;
            string sUnionId = string.Empty;
            string sOpenId = string.Empty;
            int iPublicid = 0;
            DbConnection conn = DbConnManager.GetDbConnection(BFLogFactory.Enm_DbConnName.CRMDB.ToString());
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;

            StringBuilder sbSql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                sErr_Title = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sErr_Title;
                // This method logs through Log_Error with the unionid, the request object, the
                // full exception text and the command text, instead of the CrmPubUtils error log
                // the other methods use.
                Log_Error.Error("精彩体验游戏抽奖", "WeChatSubmitTryMyLuck-conn.Open", new object[] { AppHtml5InterfaceData.unionid, condition, e.ToString(), cmd.CommandText });
                return;
            }

            try
            {

                WeChatMemberCardInfo vipCardInfo = null;
                // A failed member lookup returns its own response; vipCardInfo is only used after
                // this check.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                    return;
                iVipId = vipCardInfo.vipId;

                sUnionId = AppHtml5InterfaceData.unionid;
                sOpenId = AppHtml5InterfaceData.openid;
                iPublicid = AppHtml5InterfaceData.publicid;
                luckInfo = new AppMyLuckInfo();
                AppPrize prize = null;
                DateTime	dSer = DbUtils.GetDbServerTime(cmd);
                // Only a negative result falls back to the member card store, unlike
                // WeChatGetTryMyLuckRule, where 0 also falls back; a 0 here is kept.
                int defaultStore = CrmPubUtils.GetDefaultStore(cmd, iPublicid, sUnionId, conn);
                if (defaultStore < 0)
                {
                    defaultStore = vipCardInfo.storeId;
                }

                //换成公众号的门店
                cmd.Parameters.Clear();
                sbSql.Length = 0;
                // If the public account has a store in WX_MDDY, that store overrides defaultStore
                // from the previous step, so the draw is made for the public account's store
                // whenever a mapping exists.
                sbSql.Append(" select mdid from WX_MDDY where publicid=").Append(AppHtml5InterfaceData.publicid);
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();

                if (dr.Read())
                {
                    defaultStore = DbUtils.GetInt(dr, 0);
                }
                dr.Close();

                // AppPromProc performs the draw for the given bill, store and member and returns
                // false with an error title on failure; on success prize may still be null.
                if (PromProc.AppPromProc(out sErr_Title, out prize, cmd, condition.billId, sUnionId, sOpenId, iPublicid, defaultStore, vipCardInfo,AppHtml5InterfaceData.m_authId))
                {
                    // Without a prize object, luckInfo keeps its defaults: angleNumber 0, empty
                    // prompt, Inx 0, null giftName.
                    if (prize != null)
                    {
                        luckInfo.angleNumber = prize.Val;
                        luckInfo.prompt = prize.Note;
                        luckInfo.Inx = prize.Inx;
                        luckInfo.giftName = prize.GiftGroupName;
                    }

                }
                else
                {
                    // A failed draw returns its error title as info and sends no data.
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErr_Title;
                    luckInfo = null;
                    return;
                }
            }
            catch (Exception e)
            {
                sErr_Title = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sErr_Title;
                Log_Error.Error("精彩体验游戏抽奖", "WeChatSubmitTryMyLuck-All", new object[] { AppHtml5InterfaceData.unionid, condition, e.ToString(), cmd.CommandText });
                return;
            }
            finally
            {
                conn.Close();
            }

            // As in the other methods, a non-empty title left by a successful AppPromProc call
            // marks the response as failed even though luckInfo is still attached.
            if (sErr_Title.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sErr_Title;
            }
            AppInterfaceData.data = luckInfo;
        }

        /// <summary>
        /// 微信获取游戏记录详情
        /// </summary>
        public static void WeChatGetMemGameRecod(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData, WeChatConditionOfId condition)
        {
            string sErr_Title = string.Empty;
            string sErr_Msg = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            List<WeChatGetGameRecord2> outdata = new List<WeChatGetGameRecord2>();
            string sUnionId = AppHtml5InterfaceData.unionid;
            DbConnection conn = DbConnManager.GetDbConnection(BFLogFactory.Enm_DbConnName.CRMDB.ToString());
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sbWhere = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                sErr_Title = "微信服务处理出错";

                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErr_Title;
                    sErr_Msg = sErr_Title + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErr_Title;
                    sErr_Msg = sErr_Title + " " + e.Message + " " + cmd.CommandText;
                }

                // 写错误日志
                CrmPubUtils.WriteErrorLog("WeChatGetGameRecod:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sErr_Msg + "\r\n");
                return;
            }

            try
            {
                // iLimit caps the result at 100 rows in both SQL dialects.
                int iGets = 0;
                int iLimit = 100;
                //去掉未中奖的礼品
                String sNoPrize = string.Empty;
                // When NoPrizeLevelId is configured, its raw text is appended as a literal value
                // in the A.JC condition to drop those prize levels; when it is missing or empty,
                // no such filter is added.
                if (ConfigurationManager.AppSettings["NoPrizeLevelId"] != null)
                {
                    sNoPrize = ConfigurationManager.AppSettings["NoPrizeLevelId"].ToString();
                }
                DateTime	dSer = DbUtils.GetDbServerTime(cmd);

                // No member lookup happens here: the rows come only from condition.id matched
                // against A.JLBH, and names, card numbers and phones of any members are masked
                // below before return.
                if (outdata == null)
                    outdata = new List<WeChatGetGameRecord2>();
                cmd.Parameters.Clear();
                sbWhere.Length = 0;
                // The SQL is chosen by database name. For any name other than MYSQL or ORACLE the
                // builder stays empty, and whatever exception executing the empty text raises is
                // handled by the catch block.
                if (DbUtils.GetDbSystemName(conn) == "MYSQL")
                {
                    sbWhere.Append(" SELECT A.JC,B.MC,H.HY_NAME,H.HYK_NO,G.SJHM  ");
					sbWhere.Append(" FROM WX_XFLPFFJL A,MOBILE_JCDEF B, HYK_HYXX H,HYK_GRXX G");
					sbWhere.Append(" WHERE A.JC=B.JC AND H.HYID=G.HYID AND A.HYID=H.HYID  AND A.LBID<>0 ");
                    if (!string.IsNullOrEmpty(sNoPrize))
                    {
                        sbWhere.Append(" and A.JC<>").Append(sNoPrize);
                    }

                    sbWhere.Append(" and A.JLBH=").Append(AddParam(cmd, conn, "jlbh", condition.id));
                    // MySQL applies the cap directly with LIMIT after ordering by DJSJ descending.
                    sbWhere.Append(" order by A.DJSJ DESC LIMIT ").Append(iLimit);
                }
                else if (DbUtils.GetDbSystemName(conn) == "ORACLE")
                {
                    // Oracle has no LIMIT here, so the inner query numbers rows with ROWNUM as XH
                    // and the outer query keeps those with XH up to iLimit.
                    sbWhere.Append(" SELECT JC,MC,HY_NAME,HYK_NO,SJHM FROM ( ");
                    sbWhere.Append(" SELECT A.DJSJ,A.JC,B.MC,H.HY_NAME,H.HYK_NO,G.SJHM,ROWNUM XH ");
					sbWhere.Append(" FROM WX_XFLPFFJL A,MOBILE_JCDEF B, HYK_HYXX H,HYK_GRXX G");
					sbWhere.Append(" WHERE A.JC=B.JC AND H.HYID=G.HYID AND A.HYID=H.HYID  AND A.LBID<>0 ");
                    //去掉未中奖的礼品
                    if (!string.IsNullOrEmpty(sNoPrize))
                    {
                        sbWhere.Append(" and A.JC<>").Append(sNoPrize);
                    }
                    sbWhere.Append(" and A.JLBH=").Append(AddParam(cmd, conn, "jlbh", condition.id));
                    sbWhere.Append(" order by A.DJSJ DESC ");
                    sbWhere.Append(" ) T WHERE T.XH<=").Append(iLimit);
                }
                cmd.CommandText = sbWhere.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                int businesscount = 0;
                string businessperson = string.Empty;
                String UserHYKNO = String.Empty;
                while (dr.Read())
                {
                    WeChatGetGameRecord2 item = new WeChatGetGameRecord2();
                    outdata.Add(item);
                    item.giftName = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                    item.hy_name = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                    item.cardNo = DbUtils.GetString(dr, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 50);
                    item.mphone = DbUtils.GetString(dr, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 20);
                    // A name longer than one character keeps only its first character followed by
                    // "**", for example a three-character name becomes its first character plus
                    // "**"; a one-character name is left as is.
                    if (!string.IsNullOrEmpty(item.hy_name) && item.hy_name.Length > 1)
                    {
                        item.hy_name = item.hy_name.Substring(0, 1) + "**";
                    }
                    if (!string.IsNullOrEmpty(item.cardNo) && item.cardNo.Length > 4)
                    {
                        // Keeps len/2 - 2 leading characters, then "****", then everything after
                        // the four hidden ones. Example: an 11-character value keeps 3 characters,
                        // hides positions 3 to 6 and keeps the last 4. For length 5 the count
                        // would be 0 and is raised to 1, leaving one character, "****" and nothing
                        // after.
                        businesscount = item.cardNo.Length / 2 - 2;
                        if (businesscount == 0)
                        {
                            businesscount = 1;
                        }
                        businessperson = item.cardNo.Substring(0, businesscount) + "****" + item.cardNo.Substring(businesscount + 4);
                        item.cardNo = businessperson;
                    }
                    // businesscount is reset so the phone masking starts clean; businessperson is
                    // simply overwritten.
                    businesscount = 0;
                    // The phone uses the same rule as the card number, so "13812345678" becomes
                    // "138****5678".
                    if (!string.IsNullOrEmpty(item.mphone) && item.mphone.Length > 4)
                    {
                        businesscount = item.mphone.Length / 2 - 2;
                        if (businesscount == 0)
                        {
                            businesscount = 1;
                        }
                        businessperson = item.mphone.Substring(0, businesscount) + "****" + item.mphone.Substring(businesscount + 4);
                        item.mphone = businessperson;
                    }
                }
                dr.Close();
            }
            catch (Exception e)
            {
                sErr_Title = "微信服务处理出错";

                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErr_Title;
                    sErr_Msg = sErr_Title + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErr_Title;
                    sErr_Msg = sErr_Title + " " + e.Message + " " + cmd.CommandText;
                }

                // 写错误日志
                CrmPubUtils.WriteErrorLog("WeChatGetGameRecod:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sErr_Msg + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }

            if (sErr_Title.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sErr_Title;
            }

            // A list with no matching rows comes back as an empty array with apiStatus from the
            // fresh response object.
            AppInterfaceData.data = outdata;
        }



        /// <summary>
        /// 微信获取游戏记录详情-打开全部
        /// </summary>
        public static void WeChatGetGamePrizeRecord(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData, WeChatGetGamePrizeRecord condition)
        {
            string sErr_Title = string.Empty;
            string sErr_Msg = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatGetGameRecord record = new WeChatGetGameRecord();
            int iVipId = 0;
            string sUnionId = AppHtml5InterfaceData.unionid;

            DbConnection conn = DbConnManager.GetDbConnection(BFLogFactory.Enm_DbConnName.CRMDB.ToString());
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sbWhere = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                sErr_Title = "微信服务处理出错";

                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErr_Title;
                    sErr_Msg = sErr_Title + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErr_Title;
                    sErr_Msg = sErr_Title + " " + e.Message + " " + cmd.CommandText;
                }
                // 写错误日志
                CrmPubUtils.WriteErrorLog("WeChatGetGamePrizeRecord:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sErr_Msg + "\r\n");
                return;
            }

            try
            {

                WeChatMemberCardInfo vipCardInfo = null;
                // Member lookup must succeed, but the query below filters only by the bill id from
                // the request, not by this member.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                    return;
                iVipId = vipCardInfo.vipId;

                DateTime	dSer = DbUtils.GetDbServerTime(cmd);

                if (record.lotterys == null)
                    record.lotterys = new List<WeChatGameRecords>();
                sbWhere.Length = 0;
                // Lists records with DJLX 2 for one DJJLBH, joining through HYK_HYXX to HYK_GKDA
                // to fetch each holder's phone number SJHM.
                sbWhere.Append("select A.DJSJ,A.DJLX,A.LBID,B.LBMC,A.JYBH,C.SJHM");
                sbWhere.Append(" from MOBILE_LPFFZX_HY_MX A,MOBILE_LPZDEF_YHQ B ,HYK_GKDA C,HYK_HYXX D");
                sbWhere.Append(" where A.LBID=B.LBID and A.LBID>0 AND A.HYID=D.HYID AND D.GKID=C.GKID");
                sbWhere.Append(" AND A.DJLX=2");
                cmd.Parameters.Clear();
                // condition.billid is bound as a parameter; Parameters was cleared just before so
                // no earlier parameter remains.
                sbWhere.Append(" AND A.DJJLBH=").Append(AddParam(cmd, conn, "djjlbh", condition.billid));
                sbWhere.Append(" ORDER  BY A.DJSJ DESC ");
                cmd.CommandText = sbWhere.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    WeChatGameRecords item = new WeChatGameRecords();
                    record.lotterys.Add(item);
                    item.time = FormatUtils.DatetimeToString(DbUtils.GetDateTime(dr, 0));
                    item.type = DbUtils.GetInt(dr, 1);
                    item.giftId = DbUtils.GetInt(dr, 2);
                    item.giftName = DbUtils.GetString(dr, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                    item.jybh = DbUtils.GetInt(dr, 4);
                    // The phone is read without the 100-character limit used for giftName, then
                    // masked with the same len/2 - 2 rule as in WeChatGetMemGameRecod.
                    item.mphone = DbUtils.GetString(dr, 5);
                    if (!string.IsNullOrEmpty(item.mphone) && item.mphone.Length > 4)
                    {
                        int businesscount = item.mphone.Length / 2 - 2;
                        if (businesscount == 0)
                        {
                            businesscount = 1;
                        }
                        string businessperson = item.mphone.Substring(0, businesscount) + "****" + item.mphone.Substring(businesscount + 4);
                        item.mphone = businessperson;
                    }
                    CrmPubUtils cpbu = new CrmPubUtils();
                }
                dr.Close();
            }
            catch (Exception e)
            {
                sErr_Title = "微信服务处理出错";

                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErr_Title;
                    sErr_Msg = sErr_Title + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = sErr_Title;
                    sErr_Msg = sErr_Title + " " + e.Message + " " + cmd.CommandText;
                }
                // 写错误日志
                CrmPubUtils.WriteErrorLog("WeChatGetGamePrizeRecord:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sErr_Msg + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }

            if (sErr_Title.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = sErr_Title;
            }

            // Rows come back without item lists, because this method runs no item query; giftItem
            // stays the empty list from the constructor.
            AppInterfaceData.data = record;
        }

        private static string AddParam(DbCommand cmd, DbConnection conn, string name, object value)
        {
            DbParameter param = cmd.CreateParameter();
            param.ParameterName = name;
            param.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(param);
            return (DbUtils.GetDbSystemName(conn) == "ORACLE" ? ":" : "@") + name;
        }

    }

    /// <summary>
    /// Request body carrying a member id named hyid, defaulting to 0.
    /// </summary>
    public class WeChatGetMyRecoommand
    {
        public int hyid { get; set; }
        public WeChatGetMyRecoommand()
        {
            hyid = 0;
        }
    }
    /// <summary>
    /// Persons starts as null rather than an empty list, so code that reads it must check for null
    /// before iterating.
    /// </summary>
    public class WeChatMyRecoPersonInfo
    {
        public List<RecoPerson> Persons
        {
            get;
            set;
        }
        public WeChatMyRecoPersonInfo()
        {
            Persons = null;
        }
    }

    /// <summary>
    /// One entry in Persons: a mobile string and a registration time held as a DateTime.
    /// </summary>
    public class RecoPerson
    {
        public string mobile
        {
            get;
            set;
        }
        public DateTime zcsj { get; set; }
        public RecoPerson()
        {
            this.mobile = mobile;
            this.zcsj = zcsj;
        }
    }
}
