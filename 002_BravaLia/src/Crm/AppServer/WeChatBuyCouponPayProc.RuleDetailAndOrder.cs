/*
 * Serves two WeChat coupon-purchase calls against the CRMDB database. One returns a bought-coupon
 * activity rule for a member; the other checks a purchase and creates a WeChat JSAPI prepay order
 * for it. Both first resolve the member through PromProc.FindVipBaseInformation, find an active
 * bill in WX_BUGCOUPONDYD by bill id and database server time, and then read the coupon item
 * joined with the member's card type and, when a store is given, the store table. The purchase
 * path rechecks quantity, price and limits, queries and then places the payment order through
 * PaymentLib, and in one transaction logs the payment and inserts a coupon row keyed by the order
 * number. Both report through the CrmAppInterface out parameter, setting status and message on
 * failure paths.
 */
using EVVONEX.Pub;
using BravaLia.Pub;
using Newtonsoft.Json;
using ParkLib;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

namespace BravaLia.Crm.AppServer
{
    public partial class WeChatBuyCouponPayProc
    {
        /// <summary>
        /// 获取活动规则
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetBuyCouponRuleDetail(out CrmAppInterface AppInterfaceData, WeChatGetBuyRuleDetailCondition condition,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // dbErrMsg holds the longer text written to the error log; the client only sees the
            // short generic text placed in info.
            String dbErrMsg = string.Empty;

            // Created before the connection opens so that the open-failure path below still
            // returns an object with a status.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            String error = string.Empty;
            WeChatPayBuyCouponRule data = new WeChatPayBuyCouponRule();
            // The command is created before Open so that the catch below can read cmd.CommandText,
            // which is still empty at that point.
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();

            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                // Both branches set the same status and client text; they differ only in the
                // logged text, where non-database exceptions also get the SQL that was running.
                String err = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = CrmConstants.ERROR_SYSTEM;
                    AppInterfaceData.info = err;
                    dbErrMsg = err + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = CrmConstants.ERROR_SYSTEM;
                    AppInterfaceData.info = err;
                    dbErrMsg = err + " " + e.Message + " " + cmd.CommandText;
                }

                // The log entry carries the caller's unionid and local time so that a failure can
                // be matched to a member.
                CrmPubUtils.WriteErrorLog("WeChatGetBuyCouponDetailsOfRule:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrMsg + "\r\n");

                return;
            }

            try
            {
                // 14 卡类型
                int keyId = 0;
                // couponId and storeId come straight from the request; a storeId below 0 means the
                // item query applies no store restriction.
                int couponId = condition.couponId;                      //优惠券ID
                int storeId = condition.storeId;

                // 查找会员基本信息
                WeChatMemberCardInfo vipInfo = null;

                // The out argument replaces AppInterfaceData, so the status and message set by the
                // member lookup are what the caller receives; a positive apiStatus means the
                // lookup failed and is passed back unchanged.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipInfo,
                    AppHtml5InterfaceData, cmd);

                if (AppInterfaceData.apiStatus > 0)
                {
                    return;
                }

                // The card type selects the per-card-type limits row in
                // WX_BUGCOUPONDYDITEM_HYKTYPE.
                Int32 cardType = vipInfo.vipType;

                // Database time, not the web server clock, is the reference for the activity
                // window and for the endTime countdown.
                DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                // 提取类型1，积分2，购买3
                sql.Length = 0;
                // Only bills with STATUS 2 are accepted; billId is appended as text, and keyId
                // stays 0 when no row matches.
                sql.Append(" select JLBH from WX_BUGCOUPONDYD");
                sql.Append(" where STATUS=2 and JLBH=").Append(condition.billId);
    
                // Public ids below 9000 restrict the bill to that public account; ids of 9000 and
                // above match a bill from any account.
                if (AppHtml5InterfaceData.publicid < 9000)
                    sql.Append(" and PUBLICID=").Append(AppHtml5InterfaceData.publicid);

                // Both placeholders use the name RQ, and one RQ parameter set to serverTime is
                // added below, so a bill is found only while KSSJ <= serverTime <= JSSJ.
                sql.Append(" and KSSJ<= ");
                DbUtils.SpellSqlParameter(conn, sql, "", "RQ", "");
                sql.Append(" and JSSJ>= ");
                DbUtils.SpellSqlParameter(conn, sql, "", "RQ", "");

                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                // The parameter is added after the SQL is logged, so the log shows placeholders
                // rather than the time value.
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    keyId = DbUtils.GetInt(dr, 0);
                }
                // The reader must be closed before the connection runs another command, and RQ is
                // cleared so that it does not carry into the item query.
                dr.Close();
                cmd.Parameters.Clear();

                // A missing or out-of-window bill ends in the else branch below with ERROR_SYSTEM
                // and an empty info string.
                if (keyId > 0)
                {
                    // 优惠券，限购，领取条件，券数量,每人限购数
                    sql.Length = 0;

                    // The per-person limit column is LIMIT1 on MySQL and LIMIT elsewhere; it sits
                    // at position 5 in both select lists, so the ordinal reads below stay the
                    // same.
                    if (DbUtils.GetDbSystemName(conn) == "MYSQL")
                    {
                        sql.Append(" select A.PAYMONEY,A.YHQID,A.YHQJE,A.JSRQ,C.YHQMC,A.LIMIT1,A.LIMITCONTENT,A.JSMC,A.IMG,A.LIMIT_HY,A.LIMITCONTENT_HY,A.HDJS,A.GZSM,A.SHOWNAME");
                    }
                    else
                    {
                        sql.Append(" select A.PAYMONEY,A.YHQID,A.YHQJE,A.JSRQ,C.YHQMC,A.LIMIT,A.LIMITCONTENT,A.JSMC,A.IMG,A.LIMIT_HY,A.LIMITCONTENT_HY,A.HDJS,A.GZSM,A.SHOWNAME");
                    }
                    
                    sql.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY,A.ENDTIME,A.TITLE,A.IMG2,A.DESCRIBE1,A.URL ");
                    // The where clause joins A, B and C: B supplies the limits for this card type
                    // and C the coupon name. An item with no B row for the member's card type
                    // yields no row at all.
                    sql.Append(" from WX_BUGCOUPONDYDITEM A,WX_BUGCOUPONDYDITEM_HYKTYPE B,YHQDEF C ");

                    // With storeId 0 or above, the store table is joined and the item is found
                    // only if the bill is assigned to that store.
                    if (storeId >= 0) sql.Append(" ,WX_BUGCOUPONDYD_MD E");

                    sql.Append(" where  A.JLBH=").Append(keyId);
                    sql.Append(" and B.HYKTYPE=").Append(cardType);
                    sql.Append(" and A.YHQID=").Append(couponId);                
                    sql.Append(" and A.JLBH=B.JLBH and A.YHQID=B.YHQID and B.YHQID=C.YHQID");

                    if (storeId >= 0)
                        sql.Append(" and A.JLBH=E.JLBH and E.MDID=").Append(storeId);

                    cmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    // Only the first row is read. The ordinals follow the select list exactly, so
                    // adding or reordering a column means shifting every later index.
                    if (dr.Read())
                    {
                        data.cardType = cardType;
                        data.billId = keyId;
                        data.payMoney = DbUtils.GetInt(dr, 0);
                        data.couponId = DbUtils.GetInt(dr, 1);
                        data.couponMoney = DbUtils.GetDouble(dr, 2);
                        data.validDate = DbUtils.GetDateTime(dr, 3);

                        // Text columns are read with the configured charset flag and a per-column
                        // length argument.
                        data.couponName = DbUtils.GetString(dr, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        data.limitNumber = DbUtils.GetInt(dr, 5);
                        data.limitContent = DbUtils.GetString(dr, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        data.couponBrief = DbUtils.GetString(dr, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        // Image paths pass through CrmPubUtils.ImageMakeBuildWildeUrl before they
                        // reach the client.
                        data.couponImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                        data.limitNumberVip = DbUtils.GetInt(dr, 9);
                        data.limitContentVip = DbUtils.GetString(dr, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        data.brief = DbUtils.GetString(dr, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        data.ruleDetail = DbUtils.GetString(dr, 12, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        data.showName = DbUtils.GetString(dr, 13, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        data.limitNumber_VipType = DbUtils.GetInt(dr, 14);
                        data.limitContent_VipType = DbUtils.GetString(dr, 15, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        data.limitNumber_Day = DbUtils.GetInt(dr, 16);
                        data.limitContent_Day = DbUtils.GetString(dr, 17, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        
                        data.endDate = DbUtils.GetDateTime(dr, 18);
                        // endTime is the difference of the two ConvertDateTimeInt values. For
                        // example, 1000 for endDate and 400 for serverTime give 600, and the value
                        // turns negative once the end has passed.
                        data.endTime = CrmPubUtils.ConvertDateTimeInt(data.endDate) - CrmPubUtils.ConvertDateTimeInt(serverTime);
                        data.shareTitle = DbUtils.GetString(dr, 19, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        data.shareImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 20, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                        data.shareBrief = DbUtils.GetString(dr, 21, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        data.shareUrl = DbUtils.GetString(dr, 22, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                    }
                    else
                    {
                        // The reader is closed here because this branch returns before the shared
                        // Close below; the finally block still closes the connection.
                        dr.Close();
                        error = "";
                        AppInterfaceData.apiStatus = CrmConstants.ERROR_SYSTEM;
                        AppInterfaceData.info = error;
                        return;
                    }
                    dr.Close();

                    bool verResult = false;
                    string errMsg = string.Empty;

                    // Checks a quantity of 1 with the final flag false. The result only sets
                    // canRecieve and errMsg is discarded, so a member over the limit still gets
                    // the rule, with canRecieve 0.
                    verResult = checkBuyCouponLimit(out errMsg, cmd, 1, serverTime, data, AppHtml5InterfaceData.openid, false);
                    
                    if (verResult)
                    {
                        data.canRecieve = 1;
                    }
                    else
                    {
                        data.canRecieve = 0;
                    }
                }
                else
                {
                    error = "";
                    AppInterfaceData.apiStatus = CrmConstants.ERROR_SYSTEM;
                    AppInterfaceData.info = error;
                    return;
                }
            }
            catch (Exception e)
            {
                // Handled the same way as an open failure; because these returns happen inside the
                // try, the finally block still closes the connection.
                String err = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = CrmConstants.ERROR_SYSTEM;
                    AppInterfaceData.info = err;
                    dbErrMsg = err + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = CrmConstants.ERROR_SYSTEM;
                    AppInterfaceData.info = err;
                    dbErrMsg = err + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetBuyCouponDetailsOfRule:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrMsg + "\r\n");

                return;
            }
            finally
            {
                // 关闭连接（Close可以多次调用）
                conn.Close();
            }

            if (error.Length > 0)
            {
                AppInterfaceData.apiStatus = CrmConstants.ERROR_SYSTEM;
                AppInterfaceData.info = error;
            }

            // The rule is attached only when the try block finishes without an early return.
            AppInterfaceData.data = data;
        }

        /// <summary>
        /// 倍付券提交
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatSubmitBuyCouponUnifiedorder(out CrmAppInterface AppInterfaceData, WeChatPayUnifiedOrderCondition condition,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // error also serves as the failure flag: any non-empty value later forces a rollback
            // and ERROR_SYSTEM.
            String dbErrMsg = string.Empty;
            String error = string.Empty;

            UnifiedOrderSucccess data = new UnifiedOrderSucccess();

            AppInterfaceData = new CrmAppInterface();
            // CountTotal is the configured ceiling on concurrent submits, and clientCount is the
            // value returned after incrementing the shared counter.
            Int32 CountTotal = 0;
            Int32 clientCount = 0;

            try
            {
                // A missing maxpool key converts to 0, and a non-numeric value throws and is
                // caught; both turn the throttle off.
                CountTotal = Convert.ToInt32(ConfigurationManager.AppSettings["maxpool"]);     //取web.config中maxpool节点的值
            }
            catch
            {
                CountTotal = 0;
            }

            if (CountTotal > 0)
            {
                clientCount = PromRuleSearcher.clientCount.Inc(1);
                // The increment happens before the check. For example, with maxpool 50 the 51st
                // concurrent caller gets 51 back and is refused with status 3; its slot is
                // released right here because it returns before the outer try.
                if (clientCount > CountTotal)
                {
                    error = "系统繁忙，请稍后再试！";
                    AppInterfaceData.apiStatus = 3;
                    AppInterfaceData.info = error;
                    PromRuleSearcher.clientCount.Dec(1);
                    return;
                }
            }

            try
            {
                // Everything from here runs inside the outer try, so its finally releases the
                // counter slot on every return, including the early ones.
                AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

                DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
                DbCommand cmd = conn.CreateCommand();
                DbDataReader dr = null;
                StringBuilder sql = new StringBuilder();

                // 打开数据库
                try
                {
                    // An open failure returns inside the outer try, so the counter is still
                    // released; the inner finally that closes the connection is not reached.
                    conn.Open();
                }
                catch (Exception e)
                {
                    error = "微信服务处理出错";
                    if (e is MyDbException)
                    {
                        AppInterfaceData.apiStatus = CrmConstants.ERROR_SYSTEM;
                        AppInterfaceData.info = error;
                        dbErrMsg = error + " " + e.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = CrmConstants.ERROR_SYSTEM;
                        AppInterfaceData.info = error;
                        dbErrMsg = error + " " + e.Message + " " + cmd.CommandText;
                    }

                    CrmAppServerPlatform.WriteErrorLog("WeChatBuyCouponUnifiedorder:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrMsg + "\r\n");

                    return;
                }
                try
                {
                    if (AppInterfaceData.apiStatus > 0)
                    {
                        return;
                    }

                    // 30 微信支付,14 卡类型,16 储值
                    Int32 vipID = 0;
                    Int32 vipType = 0;
                    Int32 keyId = 0;
                    // Server time is read once and reused for the activity window, the
                    // opening-time check, the limit checks and the payment log.
                    DateTime serverTime = DbUtils.GetDbServerTime(cmd);

                    // 声明返回记录
                    WeChatPayBuyCouponRule couponRule = new WeChatPayBuyCouponRule();

                    // 客户端定义
                    string unionId = AppHtml5InterfaceData.unionid;
                    Int32 publicId = AppHtml5InterfaceData.publicid;
                    string openId = AppHtml5InterfaceData.openid;
                    string cardCode = string.Empty;

                    // 查找会员基本信息
                    WeChatMemberCardInfo vipInfo = null;

                    // Replaces AppInterfaceData with the lookup's result; on failure its status
                    // and message are returned as they are.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out vipInfo,
                        AppHtml5InterfaceData, cmd);

                    if (AppInterfaceData.apiStatus > 0)
                    {
                        return;
                    }

                    vipID = vipInfo.vipId;
                    vipType = vipInfo.vipType;
                    cardCode = vipInfo.cardCode;
                    
                    // 查找卡券并对数据进行校验
                    // 提取类型1，积分2，购买3
                    int storeId = condition.storeId;
                    Int32 rzMdid = 0;
                    Int32 buyMdid = 0;
                    sql.Length = 0;
                    // Besides the bill id, this reads MDID, later stored as BILLMDID, and RZMDID,
                    // later stored as RZMDID and returned as rzstoreId.
                    sql.Append(" select JLBH,MDID,RZMDID from WX_BUGCOUPONDYD");
                    sql.Append(" where STATUS=2 and JLBH=").Append(condition.billId);
        
                    if (AppHtml5InterfaceData.publicid < 9000)
                        sql.Append(" and PUBLICID=").Append(AppHtml5InterfaceData.publicid);

                    sql.Append(" and KSSJ<= ");
                    DbUtils.SpellSqlParameter(conn, sql, "", "RQ", "");
                    sql.Append(" and JSSJ>= ");
                    DbUtils.SpellSqlParameter(conn, sql, "", "RQ", "");
                    cmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime);
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        keyId = DbUtils.GetInt(dr, 0);
                        buyMdid = DbUtils.GetInt(dr, 1);
                        rzMdid = DbUtils.GetInt(dr, 2);
                    }
                    dr.Close();
                    cmd.Parameters.Clear();
                    // keyId stays 0 both for an unknown bill id and for a time outside KSSJ..JSSJ,
                    // and both cases get the same message.
                    if (keyId <= 0)
                    {
                        error = "活动暂未开始！";
                        AppInterfaceData.apiStatus = CrmConstants.ERROR_SYSTEM;
                        AppInterfaceData.info = error;
                        return;
                    }

                    // When the bill has no RZMDID, the caller's public id is used instead; for
                    // example, RZMDID 0 with publicid 12 gives rzMdid 12.
                    if (rzMdid <= 0)
                    {
                        rzMdid = publicId;
                    }

                    // Stays MinValue when no item row is read, and the opening-time check below
                    // then passes.
                    DateTime orderValidEnd = DateTime.MinValue;

                    // 优惠券，限购，领取条件，券数量,每人限购数
                    sql.Length = 0;
                    // Same item query as the rule detail but without the coupon name table.
                    // ENDTIME at ordinal 13 goes into orderValidEnd; a value later than serverTime
                    // blocks the order.
                    sql.Append(" select A.PAYMONEY,A.YHQID,A.YHQJE,A.JSRQ,").Append(DbUtils.GetDbSystemName(conn) == "MYSQL" ? "A.LIMIT1" : "A.LIMIT").Append(",A.LIMITCONTENT,A.LIMIT_HY,A.LIMITCONTENT_HY");
                    sql.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY,A.JSMC ");
                    sql.Append(" ,A.ENDTIME");
                    sql.Append(" from WX_BUGCOUPONDYDITEM A,WX_BUGCOUPONDYDITEM_HYKTYPE B");

                    if (storeId >= 0)
                        sql.Append(" ,WX_BUGCOUPONDYD_MD E");

                    sql.Append(" where  A.JLBH=").Append(keyId);
                    sql.Append(" and B.HYKTYPE=").Append(vipType);
                    sql.Append(" and A.YHQID=").Append(condition.couponId);
                    sql.Append(" and A.JLBH=B.JLBH and A.YHQID=B.YHQID ");

                    if (storeId >= 0)
                        sql.Append(" and A.JLBH=E.JLBH and E.MDID=").Append(storeId);

                    cmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    // When no row matches, couponRule keeps its constructed values and the checks
                    // below run against them.
                    if (dr.Read())
                    {
                        couponRule.cardType = vipType;
                        couponRule.billId = keyId;
                        couponRule.payMoney = DbUtils.GetInt(dr, 0);
                        couponRule.couponId = DbUtils.GetInt(dr, 1);
                        couponRule.couponMoney = DbUtils.GetDouble(dr, 2);
                        couponRule.validDate = DbUtils.GetDateTime(dr, 3);
                        couponRule.limitNumber = DbUtils.GetInt(dr, 4);
                        couponRule.limitContent = DbUtils.GetString(dr, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        couponRule.limitNumberVip = DbUtils.GetInt(dr, 6);
                        couponRule.limitContentVip = DbUtils.GetString(dr, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        couponRule.limitNumber_VipType = DbUtils.GetInt(dr, 8);
                        couponRule.limitContent_VipType = DbUtils.GetString(dr, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        couponRule.limitNumber_Day = DbUtils.GetInt(dr, 10);
                        couponRule.limitContent_Day = DbUtils.GetString(dr, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        couponRule.couponBrief = DbUtils.GetString(dr, 12, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        orderValidEnd = DbUtils.GetDateTime(dr, 13);
                    }
                    dr.Close();
                    cmd.Parameters.Clear();

                    // 验证数据是否合法
                    if (orderValidEnd > serverTime)
                    {
                        // TotalMinutes is fractional, so an ENDTIME 90 seconds ahead shows as 1.5
                        // minutes in the message.
                        TimeSpan ts = orderValidEnd - serverTime;

                        error = "距离开抢时间还有" + (ts).TotalMinutes.ToString() + "分钟哦！";
                        AppInterfaceData.apiStatus = CrmConstants.ERROR_SYSTEM;
                        AppInterfaceData.info = error;
                        return;
                    }

                    // Only the per-member cap is compared here directly; the card-type and daily
                    // limits are left to checkBuyCouponLimit.
                    if (condition.quantity > couponRule.limitNumberVip)
                    {
                        error = "购买数量超过限制！";
                        AppInterfaceData.apiStatus = CrmConstants.ERROR_SYSTEM;
                        AppInterfaceData.info = error;
                        return;
                    }

                    // Amounts are recomputed from the rule. With payMoney 500 and quantity 3,
                    // totalMoney must be exactly 1500 and condition.couponMoney exactly three
                    // times couponMoney; couponMoney is a double compared for exact equality.
                    if (couponRule.payMoney * condition.quantity != condition.totalMoney || 
                        couponRule.couponMoney * condition.quantity != condition.couponMoney)
                    {
                        error = "数据错误，请从新进入页面！";
                        AppInterfaceData.apiStatus = CrmConstants.ERROR_SYSTEM;
                        AppInterfaceData.info = error;
                        return;
                    }

                    // 验证是否超限
                    bool verResult = false;

                    // Runs with the real quantity and the final flag true; an empty message from
                    // the check is replaced by a generic over-limit text.
                    verResult = checkBuyCouponLimit(out error, cmd, condition.quantity, serverTime, couponRule, openId, true);
                    if (!verResult)
                    {
                        if (string.IsNullOrEmpty(error))
                        {
                            error = "此券已超过限购数量";
                        }
                        AppInterfaceData.apiStatus = CrmConstants.ERROR_SYSTEM;
                        AppInterfaceData.info = error;
                        return;
                    }

                    string tmpCode = string.Empty;

                    string timeStart = string.Empty;
                    string timeExpire = string.Empty;
                    string orderNo = string.Empty;
                    string _log_no = string.Empty;
                    // totalMoney is in the smallest currency unit, so 1999 becomes 19.99 for the
                    // buyNote text; the payment request sends totalMoney unchanged.
                    double money = Math.Round(condition.totalMoney/100.00, 2);

                    // 微信支付订单号
                    orderNo = BravaLia.Crm.WeChatPay.WxPayApi.GenerateOutTradeNo(vipID);

                    data.rzstoreId = rzMdid;

                    // 获取微信配置
                    WXZFConfig m_zfConfig = new WXZFConfig();
                    // Only the first configured entry is copied, since the loop breaks after one
                    // pass; an empty WXZFConfigs list leaves m_zfConfig as constructed.
                    for (int i = 0; i < CrmAppServerPlatform.WXZFConfigs.Count; i++)
                    {
                        m_zfConfig.appId = CrmAppServerPlatform.WXZFConfigs[i].appId;
                        m_zfConfig.KEY = CrmAppServerPlatform.WXZFConfigs[i].KEY;
                        m_zfConfig.MCHID = CrmAppServerPlatform.WXZFConfigs[i].MCHID;
                        m_zfConfig.SSLCERT_PASSWORD = CrmAppServerPlatform.WXZFConfigs[i].SSLCERT_PASSWORD;
                        m_zfConfig.SSLCERT_PATH = CrmAppServerPlatform.WXZFConfigs[i].SSLCERT_PATH;
                        m_zfConfig.WechatPayUrl = CrmAppServerPlatform.WXZFConfigs[i].WechatPayUrl;
                        m_zfConfig.WechatLimitPay = CrmAppServerPlatform.WXZFConfigs[i].WechatLimitPay;
                        m_zfConfig.publicid = CrmAppServerPlatform.WXZFConfigs[i].publicid;
                        m_zfConfig.BankType = CrmAppServerPlatform.WXZFConfigs[i].BankType;
                        break;
                    }

                    //=======先查询订单||使用封装好的类发起查询请求===========================
                    PaymentLib.SchInfo sch = new PaymentLib.SchInfo();
                    PaymentLib.PayBaseInfo baseInfo = new PaymentLib.PayBaseInfo();

                    // 微信APP支付信息配置
                    SortedDictionary<string, string> wzfoption = new SortedDictionary<string, string>();
                    // SortedDictionary uses a case-sensitive default string comparer, so keys that
                    // differ only by case stay separate.
                    wzfoption.Add("Appid", m_zfConfig.appId);
                    //表示服务商自己的appid。微信开放平台审核通过的应用APPID(必须配置)
                    wzfoption.Add("Sub_Appid", "");
                    //表示服务商为其下子商户代理授权公众账号或移动应用的appid。(选填)
                    wzfoption.Add("sub_mch_id", "");
                    //表示服下商户的商户号
                    wzfoption.Add("Trade_type", "JSAPI");
                    //取值如下：JSAPI，NATIVE，APP
                    wzfoption.Add("UsedType", "MINIAPP");

                    baseInfo.AppPram = wzfoption;
                    baseInfo.MerId = m_zfConfig.MCHID;
                    baseInfo.FrontPayUri =
                        "https://api.mch.weixin.qq.com/pay/unifiedorder";
                    baseInfo.SchUri =
                        "https://api.mch.weixin.qq.com/pay/orderquery";
                    // Enum.Parse throws if BankType is not a PaymentLib.BankType name; the
                    // exception reaches the outer catch and becomes a system error.
                    baseInfo.BankType =
                        (PaymentLib.BankType)Enum.Parse(typeof(PaymentLib.BankType), m_zfConfig.BankType);
                    baseInfo.FrontEndUrl =
                        "https://www.weixin.qq.com/wxpay/pay.php";
                    baseInfo.Sign = m_zfConfig.KEY;


                    PaymentLib.PayLib lib = new PaymentLib.PayLib(baseInfo);


                    // The query looks the order up by out_trade_no and leaves transaction_id
                    // empty.
                    SortedDictionary<string, string> scharr = new SortedDictionary<string, string>();
                    scharr.Add("transaction_id", ""); //微信的订单号，优先使用
                    scharr.Add("out_trade_no", orderNo); //商户系统内部的订单号,

                    sch.AppPram = scharr;
                    sch.OrderNumber = orderNo;

                    PaymentLib.CallBackInfo schInfo = lib.Sch(sch);

                    //=======Sch||end和封装好的类发起查询请求=======

                    if (schInfo.Type == PaymentLib.SuccessType.Success)
                    {
                        tmpCode = string.Empty;
                    }

                    if (tmpCode.Length <= 0)
                    {
                        PaymentLib.EwmInfo info = new PaymentLib.EwmInfo();



                        // scharr is reused from the query, so it still holds transaction_id and
                        // out_trade_no; Out_trade_no differs only by case and is added as a
                        // separate key.
                        scharr.Add("Body", couponRule.couponBrief);
                        scharr.Add("Nonce_str",
                            PaymentLib.Wx.CommonUtil.CreateNoncestr(32));
                        scharr.Add("Out_trade_no", orderNo);
                        scharr.Add("Productid", "1");
                        scharr.Add("Spbill_create_ip", "");
                        // Total_fee is the client's totalMoney, already checked above against
                        // payMoney times quantity.
                        scharr.Add("Total_fee", (condition.totalMoney.ToString()));
                        //物理金额，微信最少支持1分钱
                        scharr.Add("Trade_type", "JSAPI");
                        scharr.Add("Openid", AppHtml5InterfaceData.openid);
                        // The payment notification goes to WeChatPayInformation.ashx under the
                        // configured WechatPayUrl.
                        scharr.Add("notify_url", m_zfConfig.WechatPayUrl + "/WeChatPayInformation.ashx");

                        info.AppPram = scharr;

                        PaymentLib.CallBackInfo call = new PaymentLib.CallBackInfo();

                        //=========生成二维码=================
                        call = lib.GetEwm(info);
                        // A non-null Msg from GetEwm means failure and becomes the client message;
                        // nothing has been written to the database at this point.
                        if (call.Msg != null)
                        {
                            AppInterfaceData.apiStatus = CrmConstants.ERROR_SYSTEM;
                            AppInterfaceData.info = call.Msg;
                            return;
                        }
                        //=========生成二维码||end=================================
                        _log_no = call.CupReserved2;

                        data.buyNote = "您花费" + money.ToString() + "元购买" + couponRule.couponBrief + "，点击确认进行支付。";

                        // The JSON carried in CupReserved2 becomes the JSAPI parameters; appId is
                        // then overwritten with the configured one.
                        data.jsApi = JsonConvert.DeserializeObject<PayJsApiParameters>(_log_no);

                        // 添加微信配置中的APPID
                        data.jsApi.appId = m_zfConfig.appId;

                        // The prepay id is the rest of the package string after its "prepay_id=" prefix.
                        data.prepayId = data.jsApi.package.Substring(10);

                        data.code = orderNo;
                        timeStart = DateTime.Now.ToString("yyyyMMddHHmmss");
                        // The logged expiry is four minutes after the start, and both are local
                        // times formatted as yyyyMMddHHmmss.
                        timeExpire = DateTime.Now.AddMinutes(4).ToString("yyyyMMddHHmmss");
                        AppInterfaceData.apiStatus = CrmConstants.SUCCESS;
                        AppInterfaceData.data = data;
                    }

                    // 写入本地日志
                    ConformPay s = new ConformPay();
                    // billType 1 and rePay 1 are constant here; prepayId and the time fields stay
                    // empty if the prepay branch above did not run.
                    s.billId = condition.billId;
                    s.billType = 1;
                    s.code = orderNo;
                    s.openId = openId;
                    s.unionId = unionId;
                    s.vipId = vipID;
                    s.publicId = publicId;
                    s.serverTime = serverTime;
                    s.timeEnd = timeExpire;
                    s.timeStart = timeStart;
                    s.totalMoney = condition.totalMoney;
                    s.vipType = vipType;
                    s.cardCode = cardCode;
                    s.rePay = 1;
                    s.prepayId = data.prepayId;

                    // 开启事务
                    DbTransaction tran = conn.BeginTransaction();

                    try
                    {
                        // cmd is bound to the transaction before any statement runs, so the
                        // payment log and everything after it commit or roll back together.
                        cmd.Transaction = tran;

                        // 请求数据保存LOG
                        PromProc.ProSetPayInformation(out AppInterfaceData, s, cmd);
                        // ProSetPayInformation replaces AppInterfaceData. A positive status turns
                        // its message, or a default text, into error, which skips the rest and
                        // leads to a rollback.
                        if (AppInterfaceData.apiStatus > 0)
                        {
                            error = AppInterfaceData.info;
                            if (string.IsNullOrEmpty(error))
                            {
                                error = "订单提交失败！";
                            }
                        }

                        if(error.Length == 0)
                        {
                            bool tResult = true;
                            // Runs only when the log was written, on the same transactional
                            // command, with the quantity and 0; a false result with no message
                            // gets the generic over-limit text.
                            tResult = conformBuyCouponLimit(out error, cmd, condition.quantity, serverTime, 
                                couponRule, 0, openId);
                            if (tResult)
                            {
                                // 提取储值或积分，记录临时记录
                                cmd.Parameters.Clear();
                                sql.Length = 0;
                                // The row links the order number in CODE to the coupon id, face
                                // value, expiry date, requested store, quantity, total coupon
                                // value and both bill stores.
                                sql.Append(" insert into WX_PAYJL_YHQ(CODE,YHQID,YHQJE,YHQJSRQ,MDID,SL,SETMONEY,BILLMDID,RZMDID)");
                                sql.Append(" values(");
                                sql.Append(" ").Append(DbUtils.SpellSqlParameter(conn, "CODE"));
                                sql.Append(",").Append(couponRule.couponId);
                                sql.Append(",").Append(couponRule.couponMoney);
                                // YHQJSRQ takes the date part of validDate, so any time of day on
                                // the coupon's end date becomes midnight.
                                DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "YHQJSRQ", "");
                                sql.Append(",").Append(condition.storeId);
                                sql.Append(",").Append(condition.quantity);
                                sql.Append(",").Append(condition.couponMoney);
                                // BILLMDID gets the bill's MDID, and RZMDID gets the value settled
                                // above, which may be the public id.
                                sql.Append(",").Append(buyMdid);
                                sql.Append(",").Append(rzMdid);
                                sql.Append(")");
                                cmd.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", orderNo);
                                DbUtils.AddDatetimeInputParameterAndValue(cmd, "YHQJSRQ", couponRule.validDate.Date);
                                cmd.ExecuteNonQuery();
                                cmd.Parameters.Clear();
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(error))
                                {
                                    error = "此券已超过限购数量";
                                }
                            }
                        }

                        // Success is decided by error alone. On success, status and data are set
                        // again because the out calls above replaced AppInterfaceData.
                        if(!string.IsNullOrEmpty(error))
                        {
                            tran.Rollback();
                        }
                        else
                        {
                            tran.Commit();

                            AppInterfaceData.apiStatus = CrmConstants.SUCCESS;
                            AppInterfaceData.data = data;
                        }
                    }
                    catch(Exception e)
                    {
                        // The transaction is rolled back before the error is logged, so neither
                        // the payment log nor the coupon row remains.
                        tran.Rollback();

                        error = "微信服务处理出错";
                        if (e is MyDbException)
                        {
                            AppInterfaceData.apiStatus = CrmConstants.ERROR_SYSTEM;
                            AppInterfaceData.info = error;
                            dbErrMsg = error + " " + e.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = CrmConstants.ERROR_SYSTEM;
                            AppInterfaceData.info = error;
                            dbErrMsg = error + " " + e.Message + " " + cmd.CommandText;
                        }

                        CrmAppServerPlatform.WriteErrorLog("WeChatBuyCouponUnifiedorder:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrMsg + "\r\n");

                        return;  
                    } 
                }
                catch (Exception e)
                {
                    // Catches failures from anywhere after the open, including the payment calls
                    // and Enum.Parse; the inner finally then closes the connection.
                    error = "微信服务处理出错";
                    if (e is MyDbException)
                    {
                        AppInterfaceData.apiStatus = CrmConstants.ERROR_SYSTEM;
                        AppInterfaceData.info = error;
                        dbErrMsg = error + " " + e.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = CrmConstants.ERROR_SYSTEM;
                        AppInterfaceData.info = error;
                        dbErrMsg = error + " " + e.Message + " " + cmd.CommandText;
                    }

                    CrmAppServerPlatform.WriteErrorLog("WeChatBuyCouponUnifiedorder:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + dbErrMsg + "\r\n");

                    return;
                }
                finally
                {
                    // 关闭连接（Close可以多次调用）
                    conn.Close();
                }

                // Reached only when nothing returned early; a leftover error, such as a limit
                // failure that was rolled back, overrides the status set earlier.
                if (error.Length > 0)
                {
                    AppInterfaceData.apiStatus = CrmConstants.ERROR_SYSTEM;
                    AppInterfaceData.info = error;
                }
            }
            finally
            {
                // Releases the slot taken at the start; with CountTotal 0 no slot was taken, so
                // nothing is decremented.
                if (CountTotal > 0)
                {
                    PromRuleSearcher.clientCount.Dec(1);
                }
            }
        }
    }
}
