/*
 * Both methods look up the caller's member card and read the purchase rules that are active at
 * database server time for that card type. Each rule is marked buyable or not by a limit check,
 * and the result goes back in a new CrmAppInterface. The first method merges two rule kinds into
 * one list: lx 1 from the WX_BUGCOUPONDYD tables and lx 2 from the BMQYCZZDYD tables. It then
 * orders that list by the requested field. The second method collects package rules from
 * WX_QMQBGZDY. Each method opens its own connection and runs every query, reader and limit check
 * on one shared DbCommand, so readers are closed and parameters cleared before that command runs
 * anything else.
 */
using EVVONEX.Pub;
using BravaLia.Pub;
using static BravaLia.Crm.AppServer.CrmAppServerPlatform;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using System.Configuration;

namespace BravaLia.Crm.AppServer
{
    public partial class WeChatBuyCouponPayProc
    {
        /// <summary>
        /// Fills AppInterfaceData.data with lx 1 and lx 2 rules for the member's card type, each
        /// marked canRecieve 1 or 0; condition supplies the store and the sort order, and
        /// AppHtml5InterfaceData identifies the member.
        /// </summary>
        public static void WeChatGetBuyCouponRuleListALL(out CrmAppInterface AppInterfaceData, WeChatGetBuyRuleCondition condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string OutputDescriptionBuffer = string.Empty;
            string ApiFailInfo = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            // This timestamp only survives a failed open; once the member lookup runs,
            // AppInterfaceData is whatever that call assigned through its out parameter.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            string ErrorString = string.Empty;

            List<WeChatPayBuyCouponRule> WeChatPayBuyCouponRuleList = new List<WeChatPayBuyCouponRule>();
            // The connection is closed in the finally block of the second try, so every return
            // inside that try still closes it; a failed open returns before that block and never
            // calls Close.
            DbConnection ConnCrmDB = DbConnManager.GetDbConnection("CRMDB");
            DbCommand Cmd = ConnCrmDB.CreateCommand();
            DbDataReader dr = null;
            StringBuilder buff = new StringBuilder();

            try
            {
                ConnCrmDB.Open();
            }
            catch (Exception exp)
            {
                // No statement has been assigned yet, so the logged command text is empty for an
                // open failure.
                Log_Error.Error("预存增值查询异常", "WeChatGetBuyCouponRuleListALL",
                    new object[] { exp.ToString(), Cmd.CommandText });
                OutputDescriptionBuffer = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = OutputDescriptionBuffer;
                return;
            }

            try
            {
                int VipType = 0;
                int VipId = 0;
                string CardCode = string.Empty;

                //查找会员基本信息
                WeChatMemberCardInfo WeChatMemberCard = null;
                // A positive apiStatus means the member could not be resolved; the early return
                // keeps the status and info set by the lookup, and the finally block still closes
                // the connection.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out WeChatMemberCard, AppHtml5InterfaceData, Cmd);
                if (AppInterfaceData.apiStatus > 0) return;

                VipId = WeChatMemberCard.vipId;
                CardCode = WeChatMemberCard.cardCode;
                VipType = WeChatMemberCard.vipType;
                // These values feed the default-store lookup, the PUBLICID filter and the limit
                // checks; VipType selects rows of the per-card-type tables through B.HYKTYPE.
                int PublicId = AppHtml5InterfaceData.publicid;
                string UnionId = AppHtml5InterfaceData.unionid;
                int StoreId = condition.storeId;
                string OpenId = AppHtml5InterfaceData.openid;

                //获取所有规则
                string QFMD = ConfigurationManager.AppSettings["QFMD"];
                // When QFMD is "Y", a store id of 0 or less is replaced by the default store, and
                // both rule queries are also restricted to this public id.
                if (QFMD == "Y")
                {
                    if (StoreId <= 0)
                    {
                        StoreId = CrmPubUtils.GetDefaultStore(Cmd, PublicId, UnionId, ConnCrmDB);
                    }
                }


                //获取所有规则
                string BJ_QFBJ = System.Configuration.ConfigurationManager.AppSettings["MD_QFBJ"];
                // Any MD_QFBJ value other than the exact text "false", including an absent
                // setting, allows a store lookup here, but only if StoreId is still 0 or less.
                // Example: QFMD "N", MD_QFBJ absent and storeId 0 lead to the default store being
                // fetched here.
                if (BJ_QFBJ != "false")
                {
                    if (StoreId <= 0)
                    {
                        StoreId = CrmPubUtils.GetDefaultStore(Cmd, PublicId, UnionId, ConnCrmDB);
                    }
                }





                bool bCanBuyCoupon = false;
                string OutputDescribeBuffer = string.Empty;

                //获取当前服务器时间
                DateTime nowTime = BravaLia.Pub.DbUtils.GetDbServerTime(Cmd);
                bool BJ_YHQ = false;
                bool BJ_BMQ = false;

                #region 增值优惠券

                Cmd.Parameters.Clear();

                #region SQL
                // Resetting Length lets the same builder be reused for each statement.
                buff.Length = 0;
                buff.Append(" select A.JLBH,A.PAYMONEY,A.YHQID,A.YHQJE,A.JSRQ,C.YHQMC,A.LIMIT1,A.LIMITCONTENT,A.JSMC,A.IMG,A.LIMIT_HY,A.LIMITCONTENT_HY,A.HDJS,A.GZSM,A.SHOWNAME");

              


                buff.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY,A.ENDTIME");
             
                // A positive store id joins the store table E and keeps only rules attached to
                // that store; otherwise rules are listed for every store.
                if (StoreId > 0)
                {
                    buff.Append(" from WX_BUGCOUPONDYD M,WX_BUGCOUPONDYD_MD E,WX_BUGCOUPONDYDITEM A,WX_BUGCOUPONDYDITEM_HYKTYPE B,YHQDEF C where B.YHQID=C.YHQID and A.YHQID=B.YHQID AND A.JLBH=B.JLBH AND M.JLBH=A.JLBH  ");
                    buff.Append("  AND M.JLBH=E.JLBH  AND E.MDID=").Append(StoreId);
                    
                }

                else
                {
                    buff.Append(" from WX_BUGCOUPONDYD M, WX_BUGCOUPONDYDITEM A,WX_BUGCOUPONDYDITEM_HYKTYPE B,YHQDEF C where B.YHQID=C.YHQID and A.YHQID=B.YHQID AND A.JLBH=B.JLBH AND M.JLBH=A.JLBH  ");
                }
                // Card type and store id are written into the text as integers; only the date is
                // passed through the RQ parameter.
                buff.Append(" and B.HYKTYPE=").Append(VipType);
                if (QFMD == "Y")
                    buff.Append(" and M.PUBLICID=").Append(AppHtml5InterfaceData.publicid);

                // Both placeholders name the same RQ parameter, which is added once after the text
                // is built; a rule qualifies when its KSSJ..JSSJ window contains that value.
                buff.Append(" and M.KSSJ<= ");
                DbUtils.SpellSqlParameter(ConnCrmDB,buff, "", "RQ", "");
                buff.Append(" and M.JSSJ>= ");
                DbUtils.SpellSqlParameter(ConnCrmDB, buff, "", "RQ", "");
                buff.Append(" and M.STATUS=2");
                #endregion

                Cmd.CommandText = buff.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + Cmd.CommandText + "\r\n");
                // Here RQ carries the full server time including the time of day, unlike the
                // coded-coupon query below.
                DbUtils.AddDatetimeInputParameterAndValue(Cmd, "RQ", nowTime);
                dr = Cmd.ExecuteReader();

               
                // The reads below depend on the order of the select list; adding or moving a
                // column shifts every index after it.
                while (dr.Read())
                {
                    BJ_YHQ = true;
                    WeChatPayBuyCouponRule item = new WeChatPayBuyCouponRule();
                    item.cardType = VipType;
                    // lx 1 tags these rows so that each check loop below picks only its own kind
                    // from the shared list.
                    item.lx = 1;
                    item.billId = DbUtils.GetInt(dr, 0);
                    item.payMoney = DbUtils.GetInt(dr, 1);
                    item.couponId = DbUtils.GetInt(dr, 2);
                    item.couponMoney = DbUtils.GetDouble(dr, 3);
                    item.validDate = DbUtils.GetDateTime(dr, 4);
                    item.couponName = DbUtils.GetString(dr, 5, Config.DbCharSetIsNotChinese, 100);
                    item.limitNumber = DbUtils.GetInt(dr, 6);
                    item.limitContent = DbUtils.GetString(dr, 7, Config.DbCharSetIsNotChinese, 200);
                    item.couponBrief = DbUtils.GetString(dr, 8, Config.DbCharSetIsNotChinese, 200);
                    item.couponImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 9, Config.DbCharSetIsNotChinese, 200));
                    item.limitNumberVip = DbUtils.GetInt(dr, 10);
                    item.limitContentVip = DbUtils.GetString(dr, 11, Config.DbCharSetIsNotChinese, 10000);
                    item.brief = DbUtils.GetString(dr, 12, Config.DbCharSetIsNotChinese, 10000);
                    item.ruleDetail = DbUtils.GetString(dr, 13, Config.DbCharSetIsNotChinese, 10000);

                    item.showName = DbUtils.GetString(dr, 14, Config.DbCharSetIsNotChinese, 100);

                    item.limitNumber_VipType = DbUtils.GetInt(dr, 15);
                    item.limitContent_VipType = DbUtils.GetString(dr, 16, Config.DbCharSetIsNotChinese, 10000);


                    item.limitNumber_Day = DbUtils.GetInt(dr, 17);
                    item.limitContent_Day = DbUtils.GetString(dr, 18, Config.DbCharSetIsNotChinese, 10000);
                    
                    // endDate comes from A.ENDTIME. endTime is the difference of the two converted
                    // values, and it is the key for sort field 3 and the default sort.
                    item.endDate = DbUtils.GetDateTime(dr, 19);
                    item.endTime = CrmPubUtils.ConvertDateTimeInt(item.endDate) - CrmPubUtils.ConvertDateTimeInt(nowTime);
                    WeChatPayBuyCouponRuleList.Add(item);
                }
                // The reader must be closed before the limit checks run their own statements on
                // the same command.
                dr.Close();
                Cmd.Parameters.Clear();
                //获取礼券资料后做判断 购买是否达到上线 可否购买

                for (int i = 0; i < WeChatPayBuyCouponRuleList.Count; i++)
                {
                    // At this point the list holds only lx 1 items, so each rule read above is
                    // checked exactly once.
                    if (WeChatPayBuyCouponRuleList[i].lx != 1) continue;

                    // The check's boolean result maps directly to canRecieve: true gives 1 and
                    // false gives 0.
                    bCanBuyCoupon = checkBuyCouponLimit(out ApiFailInfo, Cmd, 1, nowTime, WeChatPayBuyCouponRuleList[i], OpenId, false);
                    if (bCanBuyCoupon)
                    {
                        WeChatPayBuyCouponRuleList[i].canRecieve = 1;
                    }
                    else
                    {
                        WeChatPayBuyCouponRuleList[i].canRecieve = 0;
                    }
                }
                #endregion
                ApiFailInfo = string.Empty;
                bCanBuyCoupon = false;
                 // Clears any parameters the limit checks left on the shared command, so the next
                 // query's RQ parameter is not added on top of them.
                 Cmd.Parameters.Clear();//第二次执行
                #region 增值代码券
                #region SQL
                buff.Length = 0;
                // Positions 0–18 match the first query, with BMQID, MZJE, ENDDATE and BMQMC
                // standing where YHQID, YHQJE, JSRQ and YHQMC were. Position 19 is KQSJ instead of
                // ENDTIME, and BEGINDATE is added at 20.
                buff.Append(" select A.JLBH,A.PAYMONEY,A.BMQID,A.MZJE,A.ENDDATE,C.BMQMC,A.LIMIT1,A.LIMITCONTENT,A.JSMC,A.IMG,A.LIMIT_HY,A.LIMITCONTENT_HY,A.HDJS,A.GZSM,A.SHOWNAME");
                buff.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY,A.KQSJ,A.BEGINDATE ");
                
                // Same store rule as above, using BMQYCZZDYD_MD as the store table.
                if (StoreId > 0)
                {
                    buff.Append(" from BMQYCZZDYD M,BMQYCZZDYD_MD E,BMQYCZZDYD_BMQ A,BMQYCZZDYD_KLX B,BMQDEF C where B.BMQID=C.BMQID AND A.BMQID=B.BMQID and A.JLBH=B.JLBH and A.JLBH=M.JLBH ");
                    buff.Append("  AND M.JLBH=E.JLBH  AND E.MDID=").Append(StoreId);
                }
                else
                {
                    buff.Append(" from BMQYCZZDYD M,BMQYCZZDYD_BMQ A,BMQYCZZDYD_KLX B,BMQDEF C where B.BMQID=C.BMQID AND A.BMQID=B.BMQID and A.JLBH=B.JLBH and A.JLBH=M.JLBH ");
                }
                buff.Append(" and B.HYKTYPE=").Append(VipType);
                if (QFMD == "Y")
                    buff.Append(" and M.PUBLICID=").Append(AppHtml5InterfaceData.publicid);

                buff.Append(" and M.KSSJ<= ");
                DbUtils.SpellSqlParameter(ConnCrmDB, buff, "", "RQ", "");

              
                 buff.Append(" and M.JSSJ>= ");
                DbUtils.SpellSqlParameter(ConnCrmDB,buff, "", "RQ", "");

                buff.Append(" and M.STATUS=2");
                #endregion

                Cmd.CommandText = buff.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + Cmd.CommandText + "\r\n");
                // Here RQ is the date part only, so both bounds compare against midnight of the
                // server day. Example: at 15:30, a rule whose KSSJ is 09:00 today fails KSSJ<=
                // midnight. A rule whose JSSJ is 10:00 today still passes JSSJ>= midnight.
                DbUtils.AddDatetimeInputParameterAndValue(Cmd, "RQ", nowTime.Date);
                dr = Cmd.ExecuteReader();

                while (dr.Read())
                {
                    BJ_BMQ = true;
                    WeChatPayBuyCouponRule item = new WeChatPayBuyCouponRule();
                    item.cardType = VipType;
                    // lx 2 tags these rows for the coded-coupon check loop below.
                    item.lx = 2;
                    item.billId = DbUtils.GetInt(dr, 0);
                    item.payMoney = DbUtils.GetInt(dr, 1);
                    item.couponId = DbUtils.GetInt(dr, 2);
                    item.couponMoney = DbUtils.GetDouble(dr, 3);
                    item.validDate = DbUtils.GetDateTime(dr, 4);
                    item.couponName = DbUtils.GetString(dr, 5, Config.DbCharSetIsNotChinese, 100);
                    item.limitNumber = DbUtils.GetInt(dr, 6);
                    item.limitContent = DbUtils.GetString(dr, 7, Config.DbCharSetIsNotChinese, 200);
                    item.couponBrief = DbUtils.GetString(dr, 8, Config.DbCharSetIsNotChinese, 200);
                    item.couponImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 9, Config.DbCharSetIsNotChinese, 200));
                    item.limitNumberVip = DbUtils.GetInt(dr, 10);
                    item.limitContentVip = DbUtils.GetString(dr, 11, Config.DbCharSetIsNotChinese, 10000);
                    item.brief = DbUtils.GetString(dr, 12, Config.DbCharSetIsNotChinese, 10000);
                    item.ruleDetail = DbUtils.GetString(dr, 13, Config.DbCharSetIsNotChinese, 10000);

                    item.showName = DbUtils.GetString(dr, 14, Config.DbCharSetIsNotChinese, 100);

                    item.limitNumber_VipType = DbUtils.GetInt(dr, 15);
                    item.limitContent_VipType = DbUtils.GetString(dr, 16, Config.DbCharSetIsNotChinese, 10000);


                    item.limitNumber_Day = DbUtils.GetInt(dr, 17);
                    item.limitContent_Day = DbUtils.GetString(dr, 18, Config.DbCharSetIsNotChinese, 10000);
                    
                    // Here endDate comes from KQSJ, so this kind's endTime is measured against
                    // that column.
                    item.endDate = DbUtils.GetDateTime(dr, 19);

                    item.endTime = CrmPubUtils.ConvertDateTimeInt(item.endDate) - CrmPubUtils.ConvertDateTimeInt(nowTime);
                    item.beginDate = DbUtils.GetDateTime(dr, 20);
                    // BJ_ZS starts at 0 and is raised to 1 in the loop below when a matching
                    // BMQYCZZDYD_ZSBMQ row exists.
                    item.BJ_ZS = 0;
                    WeChatPayBuyCouponRuleList.Add(item);
                }
                dr.Close();
                Cmd.Parameters.Clear();

                bCanBuyCoupon = false;
                ApiFailInfo = string.Empty;
                //获取礼券资料后做判断 购买是否达到上线 可否购买

                for (int i = 0; i < WeChatPayBuyCouponRuleList.Count; i++)
                {
                    // Skips the lx 1 items that were already checked above.
                    if (WeChatPayBuyCouponRuleList[i].lx != 2) continue;
                    //判断预存赠送的优惠券
                    buff.Length = 0;
                    // Matches on the rule's JLBH and coupon id; only the existence of a row
                    // matters, and its content is never read.
                    buff.Append(" select 1 from BMQYCZZDYD_ZSBMQ A where  A.JLBH=").Append(WeChatPayBuyCouponRuleList[i].billId);
                    buff.Append(" and A.BMQID=").Append(WeChatPayBuyCouponRuleList[i].couponId);
                    Cmd.CommandText = buff.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + Cmd.CommandText + "\r\n");
                    dr = Cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        WeChatPayBuyCouponRuleList[i].BJ_ZS = 1;
                    }
                    // Closed before checkBuyCodeCouponLimit reuses the same command.
                    dr.Close();
                    // Uses the same canRecieve mapping as lx 1, but through the coded-coupon
                    // check; the item passed in already carries the BJ_ZS flag set just above.
                    bCanBuyCoupon= checkBuyCodeCouponLimit(out ApiFailInfo, Cmd, 1, nowTime, WeChatPayBuyCouponRuleList[i], OpenId, false);
                    if (bCanBuyCoupon)
                    {
                        WeChatPayBuyCouponRuleList[i].canRecieve = 1;
                    }
                    else
                    {
                        WeChatPayBuyCouponRuleList[i].canRecieve = 0;
                    }
                }
                #endregion


                // When neither query found a rule, data is not assigned here and keeps whatever
                // the member lookup left in it.
                if (WeChatPayBuyCouponRuleList.Count > 0)
                {
                    // A sortType of 0 sorts ascending and any other value sorts descending. The
                    // deferred LINQ ordering runs over the finished list, which nothing changes
                    // afterwards.
                    if (condition.sortField == 1) // 按有效期排序
                    {
                        if (condition.sortType == 0)
                        {
                            // Ascending by validDate, the end date read at position 4 of each
                            // query.
                            AppInterfaceData.data = WeChatPayBuyCouponRuleList.OrderBy(o => o.validDate);//升
                        }
                        else
                        {
                            AppInterfaceData.data = WeChatPayBuyCouponRuleList.OrderByDescending(o => o.validDate);//降
                        }
                    }
                    else if (condition.sortField == 2) // 按优惠券价值排序
                    {
                        if (condition.sortType == 0)
                            AppInterfaceData.data = WeChatPayBuyCouponRuleList.OrderBy(o => o.couponMoney);//升
                        else
                            AppInterfaceData.data = WeChatPayBuyCouponRuleList.OrderByDescending(o => o.couponMoney);//降

                    }
                    else if (condition.sortField == 3) // 按到期时间倒计时排序
                    {
                        // Field 3 and any unrecognised field both sort by endTime, largest first,
                        // and ignore sortType.
                        AppInterfaceData.data = WeChatPayBuyCouponRuleList.OrderByDescending(o => o.endTime);//降

                    }
                    else
                    {
                        AppInterfaceData.data = WeChatPayBuyCouponRuleList.OrderByDescending(o => o.endTime);//降
                    }
                }

            }
            catch (Exception exp)
            {
                // Cmd.CommandText holds the last statement attempted, which points to the failing
                // query; the return still runs the finally block.
                Log_Error.Error("预存增值查询异常", "WeChatGetBuyCouponRuleListALL",
                    new object[] { exp.ToString(), Cmd.CommandText });
                OutputDescriptionBuffer = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = OutputDescriptionBuffer;
                return;
            }
            finally
            {
                ConnCrmDB.Close();
            }

            if (OutputDescriptionBuffer.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = OutputDescriptionBuffer;
            }

        }
    
   
    /// <summary>
    /// 微信获取预存套餐规则列表
    /// </summary>
    public static void WeChatGetBuyCouponPackageRuleList(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
    {
        #region WeChatGetBuyCouponPackageRuleList

        // On normal completion, data is set to the package list of type 2 entries, built from
        // WX_QMQBGZDY rules that are active at server time for this public id; the list is empty
        // when nothing matched.
        string OutputDescriptionBuffer = string.Empty;
        string ApiFailInfo = string.Empty;
        AppInterfaceData = new CrmAppInterface();
        AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
        string ErrorString = string.Empty;

        List<WeChatPayBuyCouponRule> WeChatPayBuyCouponRuleList = new List<WeChatPayBuyCouponRule>();
        List<WeChatPayBuyCouponPackageRule> WeChatPayBuyCouponPackageRuleList = new List<WeChatPayBuyCouponPackageRule>();
        DbConnection ConnCrmDB = DbConnManager.GetDbConnection("CRMDB");
        DbCommand Cmd = ConnCrmDB.CreateCommand();
        DbDataReader dr = null;
        StringBuilder buff = new StringBuilder();

        try
        {
            ConnCrmDB.Open();
        }
        catch (Exception exp)
        {
            OutputDescriptionBuffer = "微信服务处理出错";
            // A MyDbException is logged with its message only; any other exception also gets the
            // command text, which is still empty when the open fails.
            if (exp is MyDbException)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = OutputDescriptionBuffer;
                ErrorString = OutputDescriptionBuffer + " " + exp.Message;
            }
            else
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = OutputDescriptionBuffer;
                ErrorString = OutputDescriptionBuffer + " " + exp.Message + " " + Cmd.CommandText;
            }
            // Failures of this method are logged under the label WeChatGetBuyCouponRuleList,
            // together with the member's unionid.
            CrmPubUtils.WriteErrorLog("WeChatGetBuyCouponRuleList:" + "unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + ErrorString + "\r\n");
            return;
        }

        try
        {
            int VipType = 0;
            int VipId = 0;
            string CardCode = string.Empty;

            //查找会员基本信息
            WeChatMemberCardInfo WeChatMemberCard = null;
            // A positive apiStatus ends the call with the lookup's own status and info, and the
            // finally block closes the connection.
            PromProc.FindVipBaseInformation(out AppInterfaceData, out WeChatMemberCard, AppHtml5InterfaceData, Cmd);
            if (AppInterfaceData.apiStatus > 0) return;

            VipId = WeChatMemberCard.vipId;
            CardCode = WeChatMemberCard.cardCode;
            VipType = WeChatMemberCard.vipType;
            int PublicId = AppHtml5InterfaceData.publicid;
            string UnionId = AppHtml5InterfaceData.unionid;
            string OpenId = AppHtml5InterfaceData.openid;

            DateTime nowTime = BravaLia.Pub.DbUtils.GetDbServerTime(Cmd);

            // Holds the ids of the active rules; whether it is empty decides the no-activity
            // message near the end.
            List<int> BIDList = new List<int>();

            buff.Length = 0;
            buff.Append(" select JLBH from WX_QMQBGZDY");
            buff.Append(" where STATUS=2");
            buff.Append(" and PUBLICID=").Append(AppHtml5InterfaceData.publicid);

            // Both placeholders share one RQ parameter holding the full server time, so a rule
            // counts when its KSRQ..JSRQ window contains that time.
            buff.Append(" and KSRQ<= ");
            DbUtils.SpellSqlParameter(ConnCrmDB,buff, "", "RQ", "");
            buff.Append(" and JSRQ>= ");
            DbUtils.SpellSqlParameter(ConnCrmDB,buff, "", "RQ", "");

            Cmd.CommandText = buff.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + Cmd.CommandText + "\r\n");
            DbUtils.AddDatetimeInputParameterAndValue(Cmd, "RQ", nowTime);
            dr = Cmd.ExecuteReader();
            while (dr.Read())
            {
                BIDList.Add(DbUtils.GetInt(dr, 0));
            }
            dr.Close();
            // Clears RQ, because the package queries below take no parameters.
            Cmd.Parameters.Clear();

            if (BIDList.Count > 0)
            {
                // Runs one query per active rule id; each result row is one package of that rule
                // for the member's card type.
                for (int i = 0; i < BIDList.Count; i++)
                {
                    #region 礼券包
                    buff.Length = 0;
                    // SUM(D.JE) totals the amounts of each package's QBDY_ITEM rows, grouped by
                    // every other selected column, so couponMoney is the package total. Example:
                    // items of 20 and 30 give 50.
                    buff.Append("  select C.PAYMONEY,E.QBID,SUM(D.JE),E.QBMC,B.XZCS_HY_T,B.XZCS_HY,E.IMG,B.XZCS_R,B.XZTS_HY_T,");
                    buff.Append(" B.XZTS_HY,B.XZTS_R,A.BZ,A.GZMC,A.JSRQ,A.KSRQ,B.XZCS,B.XZTS");
                    buff.Append(" FROM WX_QMQBGZDY A,WX_QMQBGZDYITEM B, WX_QMQBGZDYITEM_KLX C,QBDY E,QBDY_ITEM D ");
                    // Only B.TYPE=5 rows are read here, and E joins on B.QID, so QID carries the
                    // package id.
                    buff.Append(" WHERE A.JLBH=B.JLBH AND A.JLBH=C.JLBH AND B.TYPE=C.TYPE AND B.QID=C.QID AND  E.QBID=B.QID AND B.TYPE=5 AND E.QBID=D.QBID ");
                    buff.Append(" AND A.JLBH=" + BIDList[i].ToString());
                    buff.Append(" AND C.HYKTYPE=" + VipType.ToString());
                    buff.Append(" GROUP BY C.PAYMONEY,E.QBID,E.QBMC,B.XZCS_HY_T,B.XZCS_HY,E.IMG,B.XZCS_R,B.XZTS_HY_T,B.XZTS_HY,B.XZTS_R,A.BZ,A.GZMC,A.JSRQ,A.KSRQ,B.XZCS,B.XZTS");

                    Cmd.CommandText = buff.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + Cmd.CommandText + "\r\n");
                    dr = Cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        WeChatPayBuyCouponPackageRule item = new WeChatPayBuyCouponPackageRule();
                        item.cardType = VipType;
                        item.billId = BIDList[i];
                        // PAYMONEY is read as a double and rounded by Convert.ToInt32, which
                        // rounds halves to the even integer: 12.5 becomes 12 and 13.5 becomes 14.
                        item.payMoney = Convert.ToInt32(DbUtils.GetDouble(dr, 0));
                        item.couponId = DbUtils.GetInt(dr, 1);
                        item.couponMoney = DbUtils.GetDouble(dr, 2);

                        // Position 13 is A.JSRQ and position 14, read below for beginDate, is
                        // A.KSRQ. The reads are not in column order, so check each index against
                        // the select list when editing either one.
                        item.validDate = DbUtils.GetDateTime(dr, 13);

                        item.couponName = DbUtils.GetString(dr, 3, Config.DbCharSetIsNotChinese, 100);
                        // limitNumberVip and limitContentVip read the _HY columns at 5 and 9,
                        // limitNumber and limitContent read the _HY_T columns at 4 and 8, and the
                        // _Day fields read the _R columns at 7 and 10.
                        item.limitNumberVip = DbUtils.GetInt(dr, 5);
                        item.couponImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 6, Config.DbCharSetIsNotChinese, 200));

                        if (item.couponImg == "")
                            item.couponImg = "../image/logo/logo_06.png?t=v1";//如果图片为空 则加载默认礼券LOGO图片
                        item.limitNumber_Day = DbUtils.GetInt(dr, 7);
                        item.limitContentVip = DbUtils.GetString(dr, 9, Config.DbCharSetIsNotChinese, 10000);
                        item.limitContent_Day = DbUtils.GetString(dr, 10, Config.DbCharSetIsNotChinese, 10000);
                        item.limitNumber = DbUtils.GetInt(dr, 4);
                        item.limitContent = DbUtils.GetString(dr, 8, Config.DbCharSetIsNotChinese, 200);
                        item.couponBrief = DbUtils.GetString(dr, 11, Config.DbCharSetIsNotChinese, 200);
                        item.brief = DbUtils.GetString(dr, 12, Config.DbCharSetIsNotChinese, 10000);
                        // type 2 tags every entry in this list as a package.
                        item.type = 2;
                        item.beginDate = DbUtils.GetDateTime(dr, 14);
                        // limitNumber_ZS takes XZCS at position 15, and limitNumber_ZSTS takes the
                        // XZTS text at position 16.
                        item.limitNumber_ZS = DbUtils.GetInt(dr, 15);
                        item.limitNumber_ZSTS = DbUtils.GetString(dr, 16, Config.DbCharSetIsNotChinese, 200);
                        WeChatPayBuyCouponPackageRuleList.Add(item);
                    }
                    dr.Close();
                    Cmd.Parameters.Clear();
                    #endregion
                }
                // The package check is called with true as its last argument. Its message lands in
                // ErrorDescribeBuffer and is not copied into the response.
                bool bCanBuyCoupon = false;
                string ErrorDescribeBuffer = string.Empty;
                for (int i = 0; i < WeChatPayBuyCouponPackageRuleList.Count; i++)
                {
                    bCanBuyCoupon = checkBuyCouponPackageLimit(out ErrorDescribeBuffer, Cmd, 1, nowTime, WeChatPayBuyCouponPackageRuleList[i], OpenId, true);
                    if (bCanBuyCoupon)
                    {
                        WeChatPayBuyCouponPackageRuleList[i].canRecieve = 1;
                    }
                    else
                    {
                        WeChatPayBuyCouponPackageRuleList[i].canRecieve = 0;
                    }
                }
            }
            // With no active rule, the message set here turns into apiStatus 1 below. Active rules
            // that yield no package for this card type return an empty list without an error
            // status.
            if (BIDList.Count == 0)
            {
                OutputDescriptionBuffer = "暂时还没有活动哦！";
            }
        }
        catch (Exception exp)
        {
            // Same handling as the open failure, except that the logged command text now holds the
            // last statement attempted.
            OutputDescriptionBuffer = "微信服务处理出错";
            if (exp is MyDbException)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = OutputDescriptionBuffer;
                ErrorString = OutputDescriptionBuffer + " " + exp.Message;
            }
            else
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = OutputDescriptionBuffer;
                ErrorString = OutputDescriptionBuffer + " " + exp.Message + " " + Cmd.CommandText;
            }
            CrmPubUtils.WriteErrorLog("WeChatGetBuyCouponRuleList:" + "unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + ErrorString + "\r\n");
            return;
        }
        finally
        {
            // Runs on every path after a successful open, including the early return after the
            // member lookup.
            ConnCrmDB.Close();
        }

        // Reached only on normal completion, so the no-activity case is the only one that can set
        // a message here.
        if (OutputDescriptionBuffer.Length > 0)
        {
            AppInterfaceData.apiStatus = 1;
            AppInterfaceData.info = OutputDescriptionBuffer;
        }
        // Assigned even when apiStatus was just set to 1, so the caller gets an empty list
        // alongside the message.
        AppInterfaceData.data = WeChatPayBuyCouponPackageRuleList;

        #endregion
    }


    }
}
