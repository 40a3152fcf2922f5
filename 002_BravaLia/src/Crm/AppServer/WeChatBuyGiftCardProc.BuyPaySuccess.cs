/*
 * Handles the notice that a WeChat gift card order has been paid: it checks that the order is
 * still unpaid, creates the cards on the card platform and records them locally. It first resolves
 * the union id and member data, reads the order row by its code and finds the issuing store, all
 * on one connection and command. Any gift group tied to the order is then written out, and the
 * cards are bought and stored, inside one transaction. The order is marked paid only after every
 * card row is in place. When no cards can be stored, FlagBuyGiftCardRefund undoes the writes and
 * leaves the order flagged for refund; the exception path does the same with its own statements.
 * The outcome reaches the caller only through AppInterfaceData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using LitJson;
using BravaLia.Crm.TelvoTix;
using BravaLia.Crm.AppServer;
using EVVONEX.Pub;
using BravaLia.Pub;
using BravaLia.Crm.AppRule;
using System.Data.Common;
using System.Data.SqlClient;

namespace BravaLia.Crm.AppServer
{
    public partial class WeChatBuyGiftCardProc
    {
        /// <summary>
        /// Processes one order code from condition for the WeChat user in AppHtml5InterfaceData.
        /// Failures are reported through AppInterfaceData rather than thrown: apiStatus 1 with a
        /// message in info on failure, or apiStatus 0 with data on success. The catch blocks turn
        /// exceptions into that result and write an error log entry.
        /// </summary>
        public static void WeChatSubmitBuyGiftCardPaySuccess(out CrmAppInterface AppInterfaceData, WeChatPaySucCon condition, AppHtml5Interface AppHtml5InterfaceData)//提交购买礼品卡
        {
            string varError = string.Empty;
            // Being an out parameter, AppInterfaceData is assigned before anything can fail, so
            // every early return, including a failed open below, leaves the caller a result
            // object.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            String logMsg = string.Empty;
            string m_error = string.Empty;
            
            // One connection and one command serve every statement in this method. sb is the
            // shared SQL buffer and is reset with Length = 0 before each statement. Parameters is
            // cleared between statements so that named parameters from one do not carry into the
            // next.
            DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbComm = dbConn.CreateCommand();
            DbDataReader dbDataReader = null;
            StringBuilder sb = new StringBuilder();
            
            try
            {
                // Opening is wrapped on its own so that a connection failure returns at once with
                // apiStatus 1. The outer finally still runs and closes the connection.
                try
                {
                    dbConn.Open();
                }
                catch (Exception e)
                {
                    varError = "微信服务处理出错";

                    //技术异常和程序bug异常，记录日志
                    if (e is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = varError;
                        logMsg = varError + " " + e.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = varError;
                        logMsg = varError + " " + e.Message + " " + dbComm.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitBuyGiftCardPay:,time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");

                    return;
                }

                try
                {
                    // Resolves the union id from the openid and the public account id. When no row
                    // matches, AppHtml5InterfaceData.unionid keeps whatever value the caller sent.
                    sb.Length = 0;
                    sb.Append(" select UNIONID from WX_UNION where OPENID=");
                    DbUtils.SpellSqlParameter(dbConn, sb, "", "OPENID", "");
                    sb.Append(" and PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                    dbComm.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbComm.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(dbComm, 100, "OPENID", AppHtml5InterfaceData.openid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    dbDataReader = dbComm.ExecuteReader();
                    if (dbDataReader.Read())
                    {
                        AppHtml5InterfaceData.unionid = DbUtils.GetString(dbDataReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    }
                    // The reader is closed before the command is reused, because providers such as
                    // SqlClient refuse a new command on a connection that still has an open
                    // reader.
                    dbDataReader.Close();
                    dbComm.Parameters.Clear();

                    int vipId = 0;
                    int vipType = 0;
                    string userName = string.Empty;
                    // These copies are taken after the lookup above, so unionid carries the value
                    // just read. The inserts inside the transaction use these locals.
                    string unionid = AppHtml5InterfaceData.unionid;
                    int publicid = AppHtml5InterfaceData.publicid;
                    string openid = AppHtml5InterfaceData.openid;
                    
                    string cardCode = string.Empty;
                    WeChatMemberCardInfo weChatCardInfo = null;
                    // AppInterfaceData goes in as an out argument, so this call replaces the
                    // object built at the start, and all later status and info are written to the
                    // object it returns. A positive apiStatus from it ends the method with that
                    // result unchanged. vipId, vipType and cardCode come from the card info it
                    // returns.
                    PromProc.FindVipBaseInformation(out AppInterfaceData,out weChatCardInfo,AppHtml5InterfaceData,dbComm);
                    if (AppInterfaceData.apiStatus > 0) return;
                    vipId = weChatCardInfo.vipId;
                    vipType = weChatCardInfo.vipType;
                    cardCode = weChatCardInfo.cardCode;

                    // These hold fields of the order row. c_jlbh is its record number; it keys the
                    // final status update, the card link rows and the DJJLBH of the gift record.
                    // g_jlbh goes into the JLBH of each card transaction record. mzje, gmsl and
                    // c_hyktype form the sale line, and gmzje and sfzje give the bill and discount
                    // amounts. When c_lbid is positive it names a gift group that is granted with
                    // the purchase.
                    int c_jlbh = 0;
                    int g_jlbh = 0;
                    double mzje = 0;
                    int gmsl = 0;
                    int c_kmid = 0;
                    int c_lbid = 0;
                    int c_hyktype = 0;
                    double gmzje = 0;
                    double sfzje = 0;
                    

                    sb.Length = 0;
                    sb.Append(" select STATUS,JLBH,GZBH,MZJE,GMSL,KMID,LBID,HYKTYPE,GMZJE,SFZJE from CARD_GMJL where CODE=");
                    DbUtils.SpellSqlParameter(dbConn, sb, "", "CODE", "");
                    dbComm.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbComm.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(dbComm, 100, "CODE", condition.code, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    dbDataReader = dbComm.ExecuteReader();
                    // The parameters can be cleared as soon as ExecuteReader has run, because the
                    // query has already been sent with them.
                    dbComm.Parameters.Clear();
                    if (dbDataReader.Read())
                    {
                        int status = DbUtils.GetInt(dbDataReader, 0);
                        c_jlbh = DbUtils.GetInt(dbDataReader, 1);
                        g_jlbh = DbUtils.GetInt(dbDataReader, 2);
                        mzje = DbUtils.GetDouble(dbDataReader, 3);
                        gmsl = DbUtils.GetInt(dbDataReader, 4);
                        c_kmid = DbUtils.GetInt(dbDataReader, 5);
                        c_lbid = DbUtils.GetInt(dbDataReader, 6);
                        c_hyktype = DbUtils.GetInt(dbDataReader, 7);
                        gmzje = DbUtils.GetDouble(dbDataReader, 8);
                        sfzje = DbUtils.GetDouble(dbDataReader, 9);

                        // Only status 0 goes on. Any other status, such as 2 written when a
                        // payment completes or 1 written by the refund paths in this file, returns
                        // here, so a repeated notice for an order already handled does nothing.
                        if (status != 0)
                        {
                            varError = "该单号状态不是未支付！";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = varError;
                            return;
                        }
                    }
                    else
                    {
                        varError = "该单号不存在！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = varError;
                        return;
                    }
                    dbDataReader.Close();
                    // The issuing store comes from the WeChat configuration, not from the order.
                    // It must have rows in both WX_MDDY and MDDY for the join below to return it.
                    CrmConfig weChatbfconfigConfig = CrmPubUtils.GetWechatBfconfig(dbComm);
                    int storeid = weChatbfconfigConfig.storeId;
                    string storecode = string.Empty;
                    dbComm.Parameters.Clear();
                    sb.Length = 0;
                    sb.Append("SELECT W.MDID,M.MDDM,M.SHDM FROM WX_MDDY W,MDDY M WHERE W.MDID=M.MDID");
                    sb.Append(" AND W.MDID=").Append(storeid);
                    dbComm.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbComm.CommandText + "\r\n");
                    dbDataReader = dbComm.ExecuteReader();
                    if (dbDataReader.Read())
                    {
                        storeid = DbUtils.GetInt(dbDataReader, 0);
                        // storecode takes MDDM and later becomes the storeCode of the sale request
                        // sent to the card platform.
                        storecode = DbUtils.GetString(dbDataReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                    }
                    dbDataReader.Close();

                    // A missing store row or a blank code stops here, before any write has been
                    // made.
                    if (string.IsNullOrEmpty(storecode))
                    {
                        varError = "发卡门店不存在门店代码！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = varError;
                        return;
                    }


                    
                    //生成券(条件:赠券)
                    int gc_jybh = 0;
                    // The database server time, not the local clock, stamps every row written
                    // below and sets the accounting date, so all rows of one payment share one
                    // time. The log lines use the local clock instead.
                    DateTime curDateTime = DbUtils.GetDbServerTime(dbComm);
                    AppPrize LC_appPrize = new AppPrize();
                    // The gift group's name, its items and a sequence number are all read before
                    // the transaction opens, so the transaction holds only writes.
                    if (c_lbid > 0)
                    {
                        // Inx is written into the JC column of the gift group record.
                        LC_appPrize.Inx = -1;
                        LC_appPrize.GiftGroupId = c_lbid;

                        sb.Length = 0;
                        sb.Append("select LBMC from MOBILE_LPZDEF_YHQ where LBID = ").Append(LC_appPrize.GiftGroupId);
                        dbComm.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbComm.CommandText + "\r\n");
                        dbDataReader = dbComm.ExecuteReader();
                        if (dbDataReader.Read())
                        {
                            LC_appPrize.GiftGroupName = DbUtils.GetString(dbDataReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 300);
                        }
                        dbDataReader.Close();

                        LC_appPrize.items.Clear();
                        sb.Length = 0;
                        sb.Append("select LPID,LPLX,JSRQ,JE from MOBILE_LPZDEF_YHQ_ITEM where LBID = ").Append(LC_appPrize.GiftGroupId);
                        dbComm.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbComm.CommandText + "\r\n");
                        dbDataReader = dbComm.ExecuteReader();
                        // Each item row becomes one AppPrizeItem with a gift id, a type, an expiry
                        // date and an amount. The branches below act on type 1 as coupons and type
                        // 2 as points; items of other types are only written to the detail table.
                        while (dbDataReader.Read())
                        {
                            AppPrizeItem itemPrize = new AppPrizeItem();
                            LC_appPrize.items.Add(itemPrize);
                            itemPrize.GiftId = DbUtils.GetInt(dbDataReader, 0);
                            itemPrize.GiftType = DbUtils.GetInt(dbDataReader, 1);
                            itemPrize.CouponValidDate = DbUtils.GetDateTime(dbDataReader, 2);
                            itemPrize.CouponMoney = DbUtils.GetDouble(dbDataReader, 3);
                            itemPrize.GiftNumber = LC_appPrize.GiftGroupNumber;
                            itemPrize.jflxid = 0;
                        }
                        dbDataReader.Close();

                        // A single JYBH is shared by the gift group header row, every item row and
                        // each member posting, where it serves as billId.
                        gc_jybh = SeqGenerator.GetSeq("CRMDB", "MOBILE_LPFFZX_HY_MX", 1);
                    }
                    
                    //-----------------------------
                    DbTransaction dbTran = dbConn.BeginTransaction();

                    try
                    {
                        // The command must be enlisted in the transaction. Providers such as
                        // SqlClient reject a command on a connection with an open local
                        // transaction unless its Transaction is set.
                        dbComm.Transaction = dbTran;
                        //-------------------------------------分发中心记录--------------------------------------
                        if (c_lbid > 0)
                        {
                            // The claim deadline is the date part of the server time plus 30 days.
                            // For example, a payment at 15:40 gives midnight at the start of the
                            // thirtieth day after.
                            DateTime ljDate = curDateTime.AddDays(30).Date;
                            sb.Length = 0;
                            // The header row records the gift group under JYBH with DJLX fixed at
                            // 7, the order record number as DJJLBH, the store and the WeChat ids,
                            // and vipId as HYID.
                            sb.Append("insert into MOBILE_LPFFZX_HY_MX(JYBH,JC,LBID,DJSJ,DJLX,LJYXQ,DJJLBH,MDID,UNIONID,OPENID,PUBLICID,HYID)");
                            sb.Append("values(").Append(gc_jybh);
                            sb.Append(",").Append(LC_appPrize.Inx);
                            sb.Append(",").Append(LC_appPrize.GiftGroupId);
                            DbUtils.SpellSqlParameter(dbConn, sb, ",", "DJSJ", "");
                            sb.Append(",").Append("7");
                            DbUtils.SpellSqlParameter(dbConn, sb, ",", "LJYXQ", "");
                            sb.Append(",").Append(c_jlbh);
                            sb.Append(",").Append(storeid);
                            DbUtils.SpellSqlParameter(dbConn, sb, ",", "UNIONID", "");
                            DbUtils.SpellSqlParameter(dbConn, sb, ",", "OPENID", "");
                            sb.Append(",").Append(publicid);
                            sb.Append(",").Append(vipId);
                            sb.Append(")");
                            dbComm.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbComm.CommandText + "\r\n");

                            DbUtils.AddDatetimeInputParameterAndValue(dbComm, "DJSJ", curDateTime);
                            DbUtils.AddDatetimeInputParameterAndValue(dbComm, "LJYXQ", ljDate);
                            DbUtils.AddStrInputParameterAndValue(dbComm, 200, "UNIONID", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            DbUtils.AddStrInputParameterAndValue(dbComm, 100, "OPENID", openid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            dbComm.ExecuteNonQuery();
                            dbComm.Parameters.Clear();

                            //----------
                            if (LC_appPrize.items != null)
                            {
                                for (int i = 0; i < LC_appPrize.items.Count; i++)
                                {
                                    sb.Length = 0;
                                    sb.Append("insert into MOBILE_LPFFZX_HY_MXITEM(JYBH,LBID,LPID,LPLX,JSRQ,JE,STATUS");
                                    // For a member and a gift type of 1 or more, the LJSJ column,
                                    // a STATUS value of 1 and the LJSJ parameter are all added;
                                    // otherwise STATUS is 0 and no LJSJ is written. The three
                                    // checks must stay the same, or the counts of columns, values
                                    // and parameters no longer match.
                                    if (vipId > 0 && LC_appPrize.items[i].GiftType >= 1)
                                        sb.Append(",LJSJ");
                                    sb.Append(")");
                                    sb.Append("values(").Append(gc_jybh);
                                    sb.Append(",").Append(LC_appPrize.GiftGroupId);
                                    sb.Append(",").Append(LC_appPrize.items[i].GiftId);
                                    sb.Append(",").Append(LC_appPrize.items[i].GiftType);
                                    DbUtils.SpellSqlParameter(dbComm.Connection, sb, ",", "JSRQ", "");
                                    // The amount is formatted with two decimals, so 12.5 is
                                    // written as 12.50.
                                    sb.Append(",").Append(LC_appPrize.items[i].CouponMoney.ToString("f2"));
                                    if (vipId > 0 && LC_appPrize.items[i].GiftType >= 1)
                                    {
                                        sb.Append(",1");
                                        DbUtils.SpellSqlParameter(dbConn, sb, ",", "LJSJ", "");
                                    }
                                    else
                                        sb.Append(",0");
                                    sb.Append(")");
                                    dbComm.CommandText = sb.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbComm.CommandText + "\r\n");

                                    DbUtils.AddDatetimeInputParameterAndValue(dbComm, "JSRQ", LC_appPrize.items[i].CouponValidDate);
                                    if (vipId > 0 && LC_appPrize.items[i].GiftType >= 1)
                                    {
                                        DbUtils.AddDatetimeInputParameterAndValue(dbComm, "LJSJ", curDateTime);
                                    }
                                    dbComm.ExecuteNonQuery();
                                    dbComm.Parameters.Clear();

                                    //如果身份是会员 还要把券 积分记录在客户
                                    if (vipId > 0)
                                    {
                                        if (LC_appPrize.items[i].GiftType == 1)//券
                                        {
                                            // In the coupon posting, billId ties the posting to
                                            // the gift group bill, while WeChatType and note mark
                                            // it as a gift from a gift card purchase.
                                            WeChatChangeAccoutParameters weChatChangeParameters = new WeChatChangeAccoutParameters();
                                            weChatChangeParameters.billId = gc_jybh;
                                            weChatChangeParameters.storeId = storeid;
                                            weChatChangeParameters.serverTime = curDateTime;
                                            weChatChangeParameters.vipId = vipId;
                                            weChatChangeParameters.vipType = vipType;
                                            weChatChangeParameters.WeChatType = WeChatType.购买礼品卡赠礼品;
                                            weChatChangeParameters.note = "微信礼品卡赠优惠券";
                                            weChatChangeParameters.cardCode = cardCode;
                                            weChatChangeParameters.crmType = 1;


                                            WeiXinOpenCardRuleBillItem weChatbillItem = new WeiXinOpenCardRuleBillItem();
                                            weChatbillItem.couponMoney = LC_appPrize.items[i].CouponMoney;
                                            weChatbillItem.giftType = 1;
                                            weChatbillItem.giftId = LC_appPrize.items[i].GiftId;
                                            weChatbillItem.couponValidDate = LC_appPrize.items[i].CouponValidDate;
                                            weChatbillItem.vipType = vipType;

                                            WeChatBillPrimaryKey primaryKey = new WeChatBillPrimaryKey();
                                            // GetPromPrimaryKey fills primaryKey from the item
                                            // before SetPromGift uses both. Each SetPromGift call
                                            // overwrites varError, and the check after the loop
                                            // reads whatever value it holds at the end.
                                            PromProc.GetPromPrimaryKey(weChatbillItem, out primaryKey);
                                            PromProc.SetPromGift(out varError, dbComm, weChatbillItem, primaryKey, weChatChangeParameters);

                                        }
                                        if (LC_appPrize.items[i].GiftType == 2)//积分
                                        {
                                            WeChatChangeAccoutParameters weChatChangeParameters = new WeChatChangeAccoutParameters();
                                            weChatChangeParameters.billId = gc_jybh;
                                            weChatChangeParameters.storeId = storeid;
                                            weChatChangeParameters.serverTime = curDateTime;
                                            weChatChangeParameters.vipId = vipId;
                                            weChatChangeParameters.vipType = vipType;
                                            weChatChangeParameters.WeChatType = WeChatType.购买礼品卡赠礼品;
                                            weChatChangeParameters.note = "微信礼品卡赠积分";
                                            // The points posting differs from the coupon posting
                                            // in pointType, crmType and note, and CouponMoney
                                            // carries the number of points.
                                            weChatChangeParameters.pointType = 3;
                                            weChatChangeParameters.cardCode = cardCode;
                                            weChatChangeParameters.crmType = CrmPubUtils.crmType.JFBDD;

                                            WeiXinOpenCardRuleBillItem weChatbillItem = new WeiXinOpenCardRuleBillItem();
                                            weChatbillItem.couponMoney = LC_appPrize.items[i].CouponMoney;
                                            weChatbillItem.giftType = 2;
                                            weChatbillItem.giftId = LC_appPrize.items[i].GiftId;
                                            weChatbillItem.vipType = vipType;
                                            weChatbillItem.jflxid = 0;

                                            WeChatBillPrimaryKey primaryKey = new WeChatBillPrimaryKey();
                                            PromProc.GetPromPrimaryKey(weChatbillItem, out primaryKey);
                                            PromProc.SetPromGift(out varError, dbComm, weChatbillItem, primaryKey, weChatChangeParameters);
                                        }
                                    }
                                    else
                                    {
                                        string mdfw = "";
                                        if (LC_appPrize.items[i].GiftType == 1)//券
                                        {
                                            // The supplier code and store code of the issuing
                                            // store are read here, for use as the coupon's scope
                                            // key.
                                            string _shdm = "";
                                            string _mddm = "";

                                            dbComm.Parameters.Clear();
                                            sb.Length = 0;
                                            sb.Append(" select SHDM,MDDM from MDDY where MDID=").Append(storeid);
                                            dbComm.CommandText = sb.ToString();
                                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbComm.CommandText + "\r\n");
                                            dbDataReader = dbComm.ExecuteReader();
                                            if (dbDataReader.Read())
                                            {
                                                _shdm = DbUtils.GetString(dbDataReader, 0);
                                                _mddm = DbUtils.GetString(dbDataReader, 1);
                                            }
                                            dbDataReader.Close();
                                            sb.Length = 0;
                                            sb.Append("select FS_YQMDFW from YHQDEF");
                                            sb.Append("  where YHQID = ").Append(LC_appPrize.items[i].GiftId);
                                            dbComm.CommandText = sb.ToString();
                                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbComm.CommandText + "\r\n");
                                            dbDataReader = dbComm.ExecuteReader();
                                            if (dbDataReader.Read())
                                            {
                                                // FS_YQMDFW picks the scope key: 1 gives a single
                                                // space, 2 gives SHDM and 3 gives MDDM. Any other
                                                // value, or a missing YHQDEF row, keeps mdfw at its
                                                // initial value.
                                                switch (DbUtils.GetInt(dbDataReader, 0))
                                                {
                                                    case 1:
                                                        mdfw = " ";
                                                        break;
                                                    case 2:
                                                        mdfw = _shdm;
                                                        break;
                                                    case 3:
                                                        mdfw = _mddm;
                                                        break;
                                                }
                                            }
                                            dbDataReader.Close();


                                            dbComm.Parameters.Clear();
                                            sb.Length = 0;
                                            // The amount is added to the row that matches the fan
                                            // code, coupon, scope key and expiry; for example, JE
                                            // 20 plus a coupon of 10 gives 30. When no row is
                                            // updated, no such row exists yet, and one is inserted
                                            // with the amount as JE.
                                            sb.Append(" update HYK_XFCJ_YHQJL_FHY set JE = JE + ").Append(LC_appPrize.items[i].CouponMoney);
                                            sb.Append(" where FANSCODE='").Append(userName).Append("'");
                                            sb.Append(" and YHQID=").Append(LC_appPrize.items[i].GiftId);
                                            sb.Append(" and MDFWDM='").Append(mdfw).Append("'");
                                            sb.Append(" and JSRQ=");
                                            DbUtils.SpellSqlParameter(dbConn, sb, "", "JSRQ", "");
                                            dbComm.CommandText = sb.ToString();
                                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbComm.CommandText + "\r\n");
                                            DbUtils.AddDatetimeInputParameterAndValue(dbComm, "JSRQ", LC_appPrize.items[i].CouponValidDate);
                                            if (dbComm.ExecuteNonQuery() == 0)
                                            {
                                                sb.Length = 0;
                                                sb.Append(" insert into HYK_XFCJ_YHQJL_FHY(FANSCODE,YHQID,MDFWDM,JSRQ,JE)");
                                                sb.Append(" values('").Append(userName).Append("'");
                                                sb.Append(",").Append(LC_appPrize.items[i].GiftId);
                                                sb.Append(",'").Append(mdfw).Append("'");
                                                sb.Append(",");
                                                DbUtils.SpellSqlParameter(dbConn, sb, "", "JSRQ", "");
                                                sb.Append(",").Append(LC_appPrize.items[i].CouponMoney);
                                                sb.Append(")");
                                                dbComm.CommandText = sb.ToString();
                                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbComm.CommandText + "\r\n");
                                                DbUtils.AddDatetimeInputParameterAndValue(dbComm, "JSRQ", LC_appPrize.items[i].CouponValidDate);
                                                dbComm.ExecuteNonQuery();
                                            }
                                        }
                                        if (LC_appPrize.items[i].GiftType == 2)//积分
                                        {
                                            dbComm.Parameters.Clear();
                                            sb.Length = 0;
                                            // Points follow the same pattern, keyed by fan code
                                            // and store: WCLJF grows by the item's amount, or a
                                            // new row starts at that amount.
                                            sb.Append(" update HYK_XFCJ_JFJL_FHY set WCLJF = WCLJF + ").Append(LC_appPrize.items[i].CouponMoney);
                                            sb.Append(" where FANSCODE='").Append(userName).Append("'");
                                            sb.Append(" and MDID=").Append(storeid);
                                            dbComm.CommandText = sb.ToString();
                                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbComm.CommandText + "\r\n");
                                            if (dbComm.ExecuteNonQuery() == 0)
                                            {
                                                sb.Length = 0;
                                                sb.Append(" insert into HYK_XFCJ_JFJL_FHY(FANSCODE,MDID,WCLJF)");
                                                sb.Append(" values('").Append(userName).Append("'");
                                                sb.Append(",").Append(storeid);
                                                sb.Append(",").Append(LC_appPrize.items[i].CouponMoney);
                                                sb.Append(")");
                                                dbComm.CommandText = sb.ToString();
                                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbComm.CommandText + "\r\n");
                                                dbComm.ExecuteNonQuery();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // When a member posting ran, varError holds what the last SetPromGift call
                        // reported. Otherwise it has not changed since the start of the method.
                        // Any text here takes the else branch, which flags the order for refund.
                        if (varError.Length == 0)
                        {
                            int applyType = -1;
                            CRM_VIP_CONFIRMBUILDGIFTCASHCARD_R cashCardBuyResult = null;
                            // This builds the sale request for the card platform. The order bill
                            // id is the payment code, the accounting date is the server date as
                            // yyyy-MM-dd, and the bill money is gmzje. discMoney is the gap
                            // between the bill and the amount paid; for example, gmzje 500 and
                            // sfzje 450 give 50.
                            CRM_VIP_PREPAREBUILDGIFTCASHCARD_P Sellparam = new CRM_VIP_PREPAREBUILDGIFTCASHCARD_P();
                            Sellparam.storeCode = storecode;
                            Sellparam.orderBillId = condition.code;
                            Sellparam.cashier = null;
                            Sellparam.accountDate = curDateTime.ToString("yyyy-MM-dd");
                            Sellparam.billMoney = gmzje;
                            Sellparam.discMoney = gmzje - sfzje;
                            Sellparam.Note = "微信购买,生成礼品卡";
                            Sellparam.cashCardSellItems = new List<CRM_VIP_PREPAREBUILDGIFTCASHCARD_P_item>();
                            // The request has a single line holding the card type, the amount mzje
                            // and the card count gmsl taken from the order.
                            Sellparam.cashCardSellItems.Add(new CRM_VIP_PREPAREBUILDGIFTCASHCARD_P_item() { CardTypeID = c_hyktype, Amount = mzje, CardCount = gmsl });
                           
                            //存卡子
                            bool flag = TELVOTIXProc.BuildGiftCashCardsell(Sellparam, out applyType, out cashCardBuyResult, out varError);

                            // The card platform refused the sale. A default message is supplied
                            // when it gave none, so the failure always carries a message.
                            if (!flag)
                            {
                                if (string.IsNullOrEmpty(varError))
                                {
                                    varError = "存礼品卡失败，使用线程退款";
                                }
                                // FlagBuyGiftCardRefund rolls back dbTran itself, so the return
                                // that follows skips the commit step below.
                                FlagBuyGiftCardRefund(dbComm, dbTran, condition.code);
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = varError;
                                return;
                            }

                            // A reported success that returns no cards is handled like a refusal.
                            if (cashCardBuyResult.CashCards == null || cashCardBuyResult.CashCards.Count == 0)
                            {
                                varError = "存礼品卡失败，无卡返回";
                                FlagBuyGiftCardRefund(dbComm, dbTran, condition.code);
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = varError;
                                return;
                            }

                            // Four rows are written for each returned card: the card itself, its
                            // opening deposit record, its link to the WeChat user and its link to
                            // the order.
                            foreach (CRM_VIP_CASHCARDInfo cashCard in cashCardBuyResult.CashCards)
                            {
                                dbComm.Parameters.Clear();
                                sb.Length = 0;
                                //插入微信会员储值卡信息
                                sb.Append("insert into  WX_MZKXX(CARDID,CARDNO,CARDTYPE,CARDNAME,HYID,QCYE,YE,QCZKJE,ZKJE,JKRQ,YXQ,DJSJ,DJR,DJRMC,KMID,MDID,STATUS) ");
                                sb.Append(" values(").Append(cashCard.CardId);
                                sb.Append(" ,'").Append(cashCard.CardCode).Append("'");
                                sb.Append(" ,").Append(cashCard.CardTypeId);
                                DbUtils.SpellSqlParameter(dbComm.Connection, sb, ",", "CARDNAME", "");
                                sb.Append(" ,").Append(vipId);
                                // QCYE takes the face amount from the order, YE takes the balance
                                // returned by the platform, and both discount columns start at 0.
                                sb.Append(" ,").Append(mzje);
                                sb.Append(" ,").Append(cashCard.Balance);
                                sb.Append(" ,").Append("0");
                                sb.Append(" ,").Append("0");
                                DbUtils.SpellSqlParameter(dbComm.Connection, sb, ",", "JKRQ", "");
                                DbUtils.SpellSqlParameter(dbComm.Connection, sb, ",", "YXQ", "");
                                DbUtils.SpellSqlParameter(dbComm.Connection, sb, ",", "DJSJ", "");
                                sb.Append(" ,").Append(CrmAppServerPlatform.Config.userid);
                                DbUtils.SpellSqlParameter(dbComm.Connection, sb, ",", "DJRMC", "");
                                sb.Append(" ,").Append(c_kmid);
                                sb.Append(" ,").Append(storeid);
                                sb.Append(" ,0");
                                sb.Append(" )");
                                dbComm.CommandText = sb.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbComm.CommandText + "\r\n");
                                DbUtils.AddStrInputParameterAndValue(dbComm, 60, "CARDNAME", cashCard.CardTypeName, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                DbUtils.AddDatetimeInputParameterAndValue(dbComm, "JKRQ", curDateTime.Date);
                                // validDate is parsed with DateTime.Parse under the current
                                // culture. Text that does not parse throws, and the catch below
                                // then rolls back and flags the order for refund.
                                DbUtils.AddDatetimeInputParameterAndValue(dbComm, "YXQ", DateTime.Parse(cashCard.validDate));
                                DbUtils.AddDatetimeInputParameterAndValue(dbComm, "DJSJ", curDateTime);
                                DbUtils.AddStrInputParameterAndValue(dbComm, 40, "DJRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                dbComm.ExecuteNonQuery();

                                //插入微信会员储值卡交易记录
                                int cy_jybh = SeqGenerator.GetSeq("CRMDB", "WX_MZK_JEZCLJL", 1);
                                // jfje fills the CLLX column. The JFJE column receives the balance
                                // rounded to two places by the database, so 100.456 becomes
                                // 100.46. DFJE is 0, and YE takes the unrounded balance.
                                int jfje = 0;
                                string zy = "微信礼品卡建卡存款";
                                dbComm.Parameters.Clear();
                                sb.Length = 0;
                                sb.Append("insert into WX_MZK_JEZCLJL(JYBH,CARDID,CLSJ,CLLX,JLBH,MDID,ZY,JFJE,DFJE,YE,HYK_NO,UNIONID,OPENID,PUBLICID,BILLID) ");
                                sb.Append(" values(").Append(cy_jybh);
                                sb.Append(",").Append(cashCard.CardId);
                                DbUtils.SpellSqlParameter(dbComm.Connection, sb, ",", "CLSJ", "");
                                sb.Append(" ,").Append(jfje);
                                sb.Append(" ,").Append(g_jlbh);
                                sb.Append(" ,").Append(storeid);
                                DbUtils.SpellSqlParameter(dbComm.Connection, sb, ",", "ZY", "");
                                sb.Append(" ,round(").Append(cashCard.Balance).Append(",2)");
                                sb.Append(" ,0");
                                sb.Append(" ,").Append(cashCard.Balance);
                                sb.Append(" ,'").Append(cashCard.CardCode).Append("'");
                                DbUtils.SpellSqlParameter(dbComm.Connection, sb, ",", "UNIONID", "");
                                DbUtils.SpellSqlParameter(dbComm.Connection, sb, ",", "OPENID", "");
                                sb.Append(" ,").Append(AppHtml5InterfaceData.publicid);
                                // The platform's SellBillId is stored as BILLID, which ties each
                                // deposit record to the sale on the platform.
                                sb.Append(" ,'").Append(cashCardBuyResult.SellBillId).Append("'");
                                sb.Append(" )");
                                dbComm.CommandText = sb.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbComm.CommandText + "\r\n");
                                DbUtils.AddDatetimeInputParameterAndValue(dbComm, "CLSJ", curDateTime);
                                DbUtils.AddStrInputParameterAndValue(dbComm, 40, "ZY", zy, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                DbUtils.AddStrInputParameterAndValue(dbComm, 200, "UNIONID", AppHtml5InterfaceData.unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                DbUtils.AddStrInputParameterAndValue(dbComm, 100, "OPENID", AppHtml5InterfaceData.openid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                dbComm.ExecuteNonQuery();


                                dbComm.Parameters.Clear();
                                sb.Length = 0;
                                //插入微信电子卡信息
                                sb.Append("insert into  WX_CARDXX(UNIONID,CARDID,PUBLICID) ");
                                sb.Append(" values(");
                                // The separator is a space rather than a comma because UNIONID is
                                // the first value in the list.
                                DbUtils.SpellSqlParameter(dbComm.Connection, sb, " ", "UNIONID", "");
                                sb.Append(" ,").Append(cashCard.CardId);
                                sb.Append(" ,").Append(publicid);
                                sb.Append(" )");
                                dbComm.CommandText = sb.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbComm.CommandText + "\r\n");
                                DbUtils.AddStrInputParameterAndValue(dbComm, 200, "UNIONID", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                dbComm.ExecuteNonQuery();

                                dbComm.Parameters.Clear();
                                sb.Length = 0;
                                //插入微信购买卡关系
                                sb.Append("insert into  CARD_GMJL_KHXX(JLBH,CARDID) ");
                                // One row per card links the order record number to the new card
                                // id.
                                sb.Append(" values(").Append(c_jlbh);
                                sb.Append(" ,").Append(cashCard.CardId);
                                sb.Append(" )");
                                dbComm.CommandText = sb.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbComm.CommandText + "\r\n");
                                dbComm.ExecuteNonQuery();


                            }
                            // Marks the order paid with STATUS=2 and the payment time. It matches
                            // on both CODE and JLBH, so only the row read at the start is changed,
                            // and only while no other handler has marked it paid; otherwise all is
                            // rolled back as for an order that is not unpaid.
                            dbComm.Parameters.Clear();
                            sb.Length = 0;
                            sb.Append("update CARD_GMJL  ");
                            sb.Append(" set STATUS=2");
                            DbUtils.SpellSqlParameter(dbConn, sb, ",", "FKSJ", "=");
                            sb.Append(" where CODE=");
                            DbUtils.SpellSqlParameter(dbConn, sb, "", "CODE", "");
                            sb.Append(" and JLBH=").Append(c_jlbh);
                            sb.Append(" and STATUS<>2");
                            dbComm.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbComm.CommandText + "\r\n");
                            DbUtils.AddDatetimeInputParameterAndValue(dbComm, "FKSJ", curDateTime);
                            DbUtils.AddStrInputParameterAndValue(dbComm, 100, "CODE", condition.code, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            if (dbComm.ExecuteNonQuery() == 0)
                            {
                                varError = "该单号状态不是未支付！";
                            }

                            dbComm.Parameters.Clear();
                            sb.Length = 0;
                            // The CARD_GMJL_CL rows for this code are removed inside the same
                            // transaction, so a rollback puts them back.
                            sb.Append("delete from CARD_GMJL_CL where CODE=");
                            DbUtils.SpellSqlParameter(dbConn, sb, "", "CODE", "");
                            dbComm.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbComm.CommandText + "\r\n");
                            DbUtils.AddStrInputParameterAndValue(dbComm, 100, "CODE", condition.code, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                            dbComm.ExecuteNonQuery();
                        }
                        else
                        {
                            varError = "存礼品卡失败，使用线程退款";
                            FlagBuyGiftCardRefund(dbComm, dbTran, condition.code);
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = varError;
                            return;
                        }

                        // Any text in varError, whether it came from the platform call or from the
                        // status update, rolls back every local write. The block after the finally
                        // then reports that text.
                        if (varError.Length > 0)
                        {
                            dbTran.Rollback();
                        }
                        else
                        {
                            dbTran.Commit();
                            // A success sets apiStatus 0 and puts the message in data; info is
                            // left as it is.
                            AppInterfaceData.apiStatus = 0;
                            AppInterfaceData.data = "存卡成功";
                        }
                    }
                    catch (Exception e)
                    {
                        // The failed transaction is rolled back and disposed first. A new
                        // transaction is then opened on the still-open connection, so that the
                        // refund flag is written on its own.
                        dbTran.Rollback();
                        dbTran.Dispose();

                        dbTran = dbConn.BeginTransaction();
                        dbComm.Transaction = dbTran;

                        dbComm.Parameters.Clear();
                        sb.Length = 0;
                        // STATUS becomes 1 only while it is still 0, so an order that has been
                        // marked paid keeps its status. If this statement throws, the outer catch
                        // logs the failure instead.
                        sb.Append("update CARD_GMJL set STATUS=1 ");
                        sb.Append(" where CODE=");
                        DbUtils.SpellSqlParameter(dbConn, sb, "", "CODE", "");
                        sb.Append(" and STATUS=0");
                        dbComm.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbComm.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(dbComm, 100, "CODE", condition.code, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);

                        dbComm.ExecuteNonQuery();

                        // The flag is committed before the error result is filled in, so it stays
                        // in place even though the payment's own writes were undone.
                        dbTran.Commit();

                        varError = "微信服务处理出错";
                        //技术异常和程序bug异常，记录日志
                        if (e is MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = varError;
                            logMsg = varError + " " + e.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = varError;
                            logMsg = varError + " " + e.Message + " " + dbComm.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatSubmitBuyGiftCardPay:time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");

                        return;

                    }
                }
                catch (Exception e)
                {
                    varError = "微信服务处理出错";

                    //技术异常和程序bug异常，记录日志
                    if (e is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = varError;
                        logMsg = varError + " " + e.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = varError;
                        logMsg = varError + " " + e.Message + " " + dbComm.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitBuyCouponPay:time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");

                    return;
                }
            }
            finally
            {
                // The connection is closed on every path, including each early return.
                dbConn.Close();
            }

            // A return skips this block, so each early return sets apiStatus and info itself. This
            // block reports a varError that was left without returning, as apiStatus 1 with the
            // message as info.
            if (varError.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = varError;
            }
        }

        /// <summary>
        /// Rolls back what the payment wrote so far and flags the order for refund (STATUS 1), as
        /// the exception path above does, when no card could be stored for a paid order. An order
        /// that another handler has meanwhile marked paid (STATUS 2) keeps its status.
        /// </summary>
        private static void FlagBuyGiftCardRefund(DbCommand dbComm, DbTransaction dbTran, string code)
        {
            // The rollback comes before Transaction is cleared. After that the command runs on the
            // connection with no transaction, so the update takes effect at once without a commit.
            // Callers return right after this call and do not use dbTran again.
            dbTran.Rollback();
            dbComm.Transaction = null;
            dbComm.Parameters.Clear();
            StringBuilder sb = new StringBuilder("update CARD_GMJL set STATUS=1 where CODE=");
            DbUtils.SpellSqlParameter(dbComm.Connection, sb, "", "CODE", "");
            sb.Append(" and STATUS=0");
            dbComm.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbComm.CommandText + "\r\n");
            DbUtils.AddStrInputParameterAndValue(dbComm, 100, "CODE", code, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
            dbComm.ExecuteNonQuery();
        }

    }
}
