/*
 * Loads coupon rules from the CRM database and caches them in memory per auth ID.
 * AppBuyCouponRulePool.GetRule scans its cached WeChatPayBuyCouponRuleList entries and on a miss
 * calls CreateRule. CreateRule reads either the receive-coupon tables (lx 1) or the buy-coupon
 * tables (lx 2) into WeChatPayBuyCouponRule items, plus the list of stores the bill applies to.
 * WeChatShareRulePool does the same for share campaigns: it loads one bill header with STATUS 2
 * and its reward tiers. Both pools hold their lock through the whole lookup and load, and cached
 * entries are only ever appended, never refreshed or removed.
 */
using EVVONEX.Pub;
using BravaLia.Crm.AppServer;
using static BravaLia.Crm.AppServer.CrmAppServerPlatform;
using BravaLia.Pub;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using BravaLia.Crm.AppRule;

namespace BravaLia.Crm.AppRule
{    
    /// <summary>
    /// One cached result of CreateRule: the rule items and store IDs for a single billId, lx and
    /// vipType, tagged with the auth ID it was loaded for.
    /// </summary>
    public class WeChatPayBuyCouponRuleList
    {
        public int billId = 0;
        public int lx = 0;
        public int vipType = 0;
        public string m_authId = "0";
        /// <summary>
        /// Both lists start empty. CreateRule still checks ruleitem for null before adding, so a
        /// row never meets a null list.
        /// </summary>
        public List<WeChatPayBuyCouponRule> ruleitem = new List<WeChatPayBuyCouponRule>();
        public List<int> storeList = new List<int>();
    }

    /// <summary>
    /// One coupon row as read by CreateRule; which columns fill it depends on whether the row came
    /// from the receive flow or the buy flow.
    /// </summary>
    public class WeChatPayBuyCouponRule
    {
        public string code { get; set; }//券代码
        public int couponId { get; set; }//代金券id
        public int billId { get; set; }//充值方案单据编号
        public string couponBrief { get; set; }//代金券简介
        public int payMoney { get; set; }//充值金额
        public double couponMoney { get; set; }//代金券金额
        public DateTime validDate { get; set; }//代金券可使用日期
        public string couponName { get; set; }//代金券名称
        public int limitNumber { get; set; }//领取限制数
        public string limitContent { get; set; }//领取限制内容
        public int limitNumber_Day { get; set; }	//每天允许领取的数量,为0也无限
        public string limitContent_Day { get; set; }//每天的领取提示
        public int cardType { get; set; }//礼品领取允许的会员类型 -1无限制
        public int canRecieve { get; set; }//用户所领券不足是否可领(0为可以1为不可以)
        public string couponImg { get; set; }	//券图片
        public int limitNumberVip { get; set; }//会员领取限制数
        public string limitContentVip { get; set; }//会员领取限制内容
        public string brief { get; set; }//简介
        public string ruleDetail { get; set; }//规则显示
        public string showName { get; set; }//显示完整名称
        public DateTime beginDate { get; set; }//开始日期
        /// <summary>
        /// CreateRule sets this to the converted endDate minus the converted database server time
        /// taken at load.
        /// </summary>
        public int endTime { get; set; }//有效期
        public DateTime endDate { get; set; }//有效期
        public int BMQFFGZID { get; set; }//本次服务允许的范围
        public int quantity { get; set; }//礼品可领取总数量
        public int limitNumber_VipType { get; set; }//会员类型领取限制数
        public string limitContent_VipType { get; set; }//会员类型领取限制内容
        public int storeId { get; set; }//门店ID
        public int BJ_ZS { get; set; }//赠送标记
        public int lx { get; set; }//1:领取优惠券 2:购买优惠券
        /// <summary>
        /// Presets every string to empty, every date to DateTime.MinValue and every number to 0,
        /// except couponId. BJ_ZS is not set here and keeps its default of 0.
        /// </summary>
        public WeChatPayBuyCouponRule()
        {
            this.code = string.Empty;
            // couponId starts at -1 rather than 0.
            couponId = -1;
            billId = 0;
            payMoney = 0;
            couponBrief = string.Empty;
            couponMoney = 0.0;
            validDate = DateTime.MinValue;
            couponName = string.Empty;
            limitNumber = 0;
            limitContent = string.Empty;
            limitNumber_Day = 0;
            limitContent_Day = string.Empty;
            cardType = 0;
            canRecieve = 0;
            couponImg = string.Empty;
            limitNumberVip = 0;
            limitContentVip = string.Empty;
            brief = string.Empty;
            ruleDetail = string.Empty;
            showName = string.Empty;
            endTime = 0;
            endDate = DateTime.MinValue;
            limitNumber_VipType = 0;
            limitContent_VipType = string.Empty;
            beginDate = DateTime.MinValue;
            BMQFFGZID = 0;
            quantity = 0;
            storeId = 0;
            lx = 0;
        }
    }


    
    /// <summary>
    /// Caches rule lists for the receive flow (lx 1) and the buy flow (lx 2), keyed by auth ID,
    /// bill, lx, card type and store membership.
    /// </summary>
    public class AppBuyCouponRulePool
    {
        /// <summary>
        /// Guarded by locking on the list itself in GetRule. Entries are appended and never
        /// removed, so the list only grows.
        /// </summary>
        private List<WeChatPayBuyCouponRuleList> OfferBuyCoupoRuleList = new List<WeChatPayBuyCouponRuleList>();
        /// <summary>
        ///获取规则
        /// </summary>
        /// <returns></returns>
        public WeChatPayBuyCouponRuleList GetRule(int billId, int lx, int vipType, int storeId, string m_authId)
        {
            // The lock covers both the scan and CreateRule, so two callers that miss on the same
            // key cannot both load and append it. Every other caller waits until the database read
            // finishes.
            lock (OfferBuyCoupoRuleList)
            {
                for (int i = 0; i < OfferBuyCoupoRuleList.Count; i++)
                {
                    // Entries loaded under another auth ID are skipped even when bill, lx and card
                    // type match.
                    if (OfferBuyCoupoRuleList[i].m_authId == m_authId)
                    {
                        if (OfferBuyCoupoRuleList[i].billId == billId && OfferBuyCoupoRuleList[i].lx == lx && OfferBuyCoupoRuleList[i].vipType == vipType)
                        {
                            // With a positive storeId, an entry matches only if its storeList
                            // contains that store; zero or a negative value skips the store check.
                            // Example: for storeList [3, 7], storeId 7 returns the entry, storeId
                            // 5 passes over it, and storeId 0 returns it.
                            if (storeId > 0)
                            {
                                bool find = false;
                                foreach (int ss in OfferBuyCoupoRuleList[i].storeList)
                                {
                                    if (storeId == ss)
                                    {
                                        find = true;
                                        break;
                                    }
                                }
                                // When the store is not listed the scan moves on. If no later
                                // entry matches, the bill is loaded again below and appended as a
                                // further entry with the same key.
                                if (find) return OfferBuyCoupoRuleList[i];
                            }
                            else
                                return OfferBuyCoupoRuleList[i];
                        }
                    }
                }
                // Reached only on a miss. The loaded storeList holds every store in the bill's
                // store table, not just the requested storeId.
                WeChatPayBuyCouponRuleList r = CreateRule(billId, lx, vipType, storeId, m_authId);
                // CreateRule in this class returns a list even when no rows are found, so an empty
                // result is cached and returned as well.
                if (r != null)
                {
                    // The auth ID is stamped here rather than in CreateRule; later scans match on
                    // it.
                    r.m_authId = m_authId;
                    OfferBuyCoupoRuleList.Add(r);
                }
                return r;
            }
        }
        
        /// <summary>
        /// 创建规则
        /// </summary>
        /// <param name="lx">1:领取代金券  2:购买代金券</param>
        /// <returns></returns>
        WeChatPayBuyCouponRuleList CreateRule(int billId, int lx, int vipType, int storeId, string m_authId)
        {
            WeChatPayBuyCouponRuleList billV;
            DbConnection conn;
            DbCommand comm;
            DbDataReader dataRead = null;

            // The result is returned even when the queries find nothing. An lx other than 1 or 2
            // runs no query and yields a list with only billId, lx and vipType set.
            billV = new WeChatPayBuyCouponRuleList();
            // Each load opens its own connection from the CRMDB setting; the outer finally closes
            // it on every path.
            conn = DbConnManager.GetDbConnection("CRMDB");
            comm = conn.CreateCommand();

            StringBuilder sql = new StringBuilder();
            try
            {
                try
                {
                    // An Open failure is wrapped as MyDbException with its boolean flag set.
                    // Failures after opening are wrapped with the command text instead, in the
                    // catch further down.
                    conn.Open();
                }
                catch (Exception ex)
                {
                    throw new MyDbException(ex.Message, true);
                }
                try
                {
                    // Read once from the database server, not the local clock, so every item in
                    // this load measures its endTime against the same server time.
                    DateTime serverTime = DbUtils.GetDbServerTime(comm);
                    billV.billId = billId;
                    billV.lx = lx;
                    billV.vipType = vipType;
                    // Both branches select their columns in the same order up to index 18, so the
                    // two reader loops use the same indices. Only the buy branch reads a twentieth
                    // column.
                    if (lx == 1)
                    {
                        sql.Length = 0;
                        // The join on B.HYKTYPE keeps only coupons set up for the given card type.
                        // The JLBH and YHQID joins tie each row to its card-type limit row and its
                        // coupon definition.
                        sql.Append("  select PAYMONEY,YHQID,YHQJE,JSRQ,YHQMC,LIMIT1,LIMITCONTENT,JSMC,IMG,LIMIT_HY,LIMITCONTENT_HY,HDJS,GZSM,SHOWNAME");
                        sql.Append(" ,LIMIT_HYKTYPE,LIMITCONTENT_HYKTYPE,LIMIT_DAY,LIMITCONTENT_DAY,ENDTIME");
                        // The outer select over T returns the inner columns unchanged.
                        sql.Append(" from (");
                        sql.Append(" select A.PAYMONEY,A.YHQID,A.YHQJE,A.JSRQ,C.YHQMC,A.LIMIT1,A.LIMITCONTENT,A.JSMC,A.IMG,A.LIMIT_HY,A.LIMITCONTENT_HY,A.HDJS,A.GZSM,A.SHOWNAME");
                        sql.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY,A.ENDTIME ");
                        sql.Append(" from WX_BUGCOUPONDYDITEM A,WX_BUGCOUPONDYDITEM_HYKTYPE B,YHQDEF C ");
                        sql.Append(" where  A.JLBH=").Append(billId);
                        sql.Append(" and B.HYKTYPE=").Append(vipType);
                        sql.Append(" and A.JLBH=B.JLBH and A.YHQID=B.YHQID and B.YHQID=C.YHQID");
                        sql.Append(" ) T");


                        comm.CommandText = sql.ToString();
                        // Every statement is written to the SQL log with the local time before it
                        // runs.
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + comm.CommandText + "\r\n");
                        dataRead = comm.ExecuteReader();
                        while (dataRead.Read())
                        {
                            if (billV.ruleitem == null) billV.ruleitem = new List<WeChatPayBuyCouponRule>();
                            WeChatPayBuyCouponRule weChatRuleV = new WeChatPayBuyCouponRule();
                            // cardType and billId come from the method's arguments, not from the
                            // row.
                            weChatRuleV.cardType = vipType;
                            weChatRuleV.billId = billId;
                            // Reader indices follow the SELECT column order above; adding or
                            // moving a column means renumbering these reads.
                            weChatRuleV.payMoney = DbUtils.GetInt(dataRead, 0);
                            weChatRuleV.couponId = DbUtils.GetInt(dataRead, 1);
                            weChatRuleV.couponMoney = DbUtils.GetDouble(dataRead, 2);
                            weChatRuleV.validDate = DbUtils.GetDateTime(dataRead, 3);
                            weChatRuleV.couponName = DbUtils.GetString(dataRead, 4, Config.DbCharSetIsNotChinese, 100);
                            weChatRuleV.limitNumber = DbUtils.GetInt(dataRead, 5);
                            weChatRuleV.limitContent = DbUtils.GetString(dataRead, 6, Config.DbCharSetIsNotChinese, 200);
                            weChatRuleV.couponBrief = DbUtils.GetString(dataRead, 7, Config.DbCharSetIsNotChinese, 200);
                            weChatRuleV.couponImg = DbUtils.GetString(dataRead, 8, Config.DbCharSetIsNotChinese, 200);
                            // An empty image column falls back to a fixed relative logo path.
                            if (weChatRuleV.couponImg == "")
                                weChatRuleV.couponImg = "../image/logo/logo_06.png";
                            weChatRuleV.limitNumberVip = DbUtils.GetInt(dataRead, 9);
                            weChatRuleV.limitContentVip = DbUtils.GetString(dataRead, 10, Config.DbCharSetIsNotChinese, 10000);
                            weChatRuleV.brief = DbUtils.GetString(dataRead, 11, Config.DbCharSetIsNotChinese, 10000);
                            weChatRuleV.ruleDetail = DbUtils.GetString(dataRead, 12, Config.DbCharSetIsNotChinese, 10000);
                            weChatRuleV.showName = DbUtils.GetString(dataRead, 13, Config.DbCharSetIsNotChinese, 100);
                            weChatRuleV.limitNumber_VipType = DbUtils.GetInt(dataRead, 14);
                            weChatRuleV.limitContent_VipType = DbUtils.GetString(dataRead, 15, Config.DbCharSetIsNotChinese, 10000);
                            weChatRuleV.limitNumber_Day = DbUtils.GetInt(dataRead, 16);
                            weChatRuleV.limitContent_Day = DbUtils.GetString(dataRead, 17, Config.DbCharSetIsNotChinese, 10000);
                            weChatRuleV.lx = 1;//领取的优惠券
                            weChatRuleV.endDate = DbUtils.GetDateTime(dataRead, 18);
                            // Computed once at load time; the value stays fixed while the list
                            // sits in the cache, however much time has passed since.
                            weChatRuleV.endTime = CrmPubUtils.ConvertDateTimeInt(weChatRuleV.endDate) - CrmPubUtils.ConvertDateTimeInt(serverTime);
                            billV.ruleitem.Add(weChatRuleV);
                        }
                        // The reader is closed before the same command runs again, because a
                        // connection normally allows only one open reader at a time.
                        dataRead.Close();
                        comm.Parameters.Clear();
                        sql.Length = 0;
                        // Store IDs come from the bill's own store table; GetRule checks a
                        // caller's positive storeId against this list.
                        sql.Append("select MDID from WX_BUGCOUPONDYD_MD where JLBH = ").Append(billId);
                        comm.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + comm.CommandText + "\r\n");
                        dataRead = comm.ExecuteReader();
                        while (dataRead.Read())
                        {
                            billV.storeList.Add(DbUtils.GetInt(dataRead, 0));
                        }
                        dataRead.Close();
                        comm.Parameters.Clear();
                    }
                    else if (lx == 2)//买优惠券
                    {
                        sql.Length = 0;
                        // Same layout as the receive query, but index 3 is ENDDATE, index 18 is
                        // KQSJ and index 19 is BEGINDATE, all from the buy-coupon tables.
                        sql.Append(" select A.PAYMONEY,A.BMQID,A.MZJE,A.ENDDATE,C.BMQMC,A.LIMIT,A.LIMITCONTENT,A.JSMC,A.IMG,A.LIMIT_HY,A.LIMITCONTENT_HY,A.HDJS,A.GZSM,A.SHOWNAME");
                        sql.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY,A.KQSJ,A.BEGINDATE ");
                        sql.Append(" from BMQYCZZDYD_BMQ A,BMQYCZZDYD_KLX B,BMQDEF C ");
                        sql.Append(" where  A.JLBH=").Append(billId);
                        sql.Append(" and B.HYKTYPE=").Append(vipType);
                        sql.Append(" and A.JLBH=B.JLBH and A.BMQID=B.BMQID and B.BMQID=C.BMQID  ");
                        comm.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + comm.CommandText + "\r\n");
                        dataRead = comm.ExecuteReader();
                        while (dataRead.Read())
                        {
                            if (billV.ruleitem == null) billV.ruleitem = new List<WeChatPayBuyCouponRule>();
                            WeChatPayBuyCouponRule weChatRuleV = new WeChatPayBuyCouponRule();
                            weChatRuleV.cardType = vipType;
                            weChatRuleV.billId = billId;
                            weChatRuleV.payMoney = DbUtils.GetInt(dataRead, 0);
                            weChatRuleV.couponId = DbUtils.GetInt(dataRead, 1);
                            weChatRuleV.couponMoney = DbUtils.GetDouble(dataRead, 2);
                            // In this flow validDate comes from ENDDATE, while endDate below comes
                            // from KQSJ.
                            weChatRuleV.validDate = DbUtils.GetDateTime(dataRead, 3);
                            weChatRuleV.couponName = DbUtils.GetString(dataRead, 4, Config.DbCharSetIsNotChinese, 100);
                            weChatRuleV.limitNumber = DbUtils.GetInt(dataRead, 5);
                            weChatRuleV.limitContent = DbUtils.GetString(dataRead, 6, Config.DbCharSetIsNotChinese, 200);
                            weChatRuleV.couponBrief = DbUtils.GetString(dataRead, 7, Config.DbCharSetIsNotChinese, 200);
                            weChatRuleV.couponImg = DbUtils.GetString(dataRead, 8, Config.DbCharSetIsNotChinese, 200);
                            if (weChatRuleV.couponImg == "")
                                weChatRuleV.couponImg = "../image/logo/logo_06.png";
                            weChatRuleV.limitNumberVip = DbUtils.GetInt(dataRead, 9);
                            weChatRuleV.limitContentVip = DbUtils.GetString(dataRead, 10, Config.DbCharSetIsNotChinese, 10000);
                            weChatRuleV.brief = DbUtils.GetString(dataRead, 11, Config.DbCharSetIsNotChinese, 10000);
                            weChatRuleV.ruleDetail = DbUtils.GetString(dataRead, 12, Config.DbCharSetIsNotChinese, 10000);
                            weChatRuleV.showName = DbUtils.GetString(dataRead, 13, Config.DbCharSetIsNotChinese, 100);
                            weChatRuleV.limitNumber_VipType = DbUtils.GetInt(dataRead, 14);
                            weChatRuleV.limitContent_VipType = DbUtils.GetString(dataRead, 15, Config.DbCharSetIsNotChinese, 10000);
                            weChatRuleV.limitNumber_Day = DbUtils.GetInt(dataRead, 16);
                            weChatRuleV.limitContent_Day = DbUtils.GetString(dataRead, 17, Config.DbCharSetIsNotChinese, 10000);
                            weChatRuleV.endDate = DbUtils.GetDateTime(dataRead, 18);
                            weChatRuleV.endTime = CrmPubUtils.ConvertDateTimeInt(weChatRuleV.endDate) - CrmPubUtils.ConvertDateTimeInt(serverTime);
                            // Only the buy flow fills beginDate; in the receive flow it stays
                            // DateTime.MinValue.
                            weChatRuleV.beginDate = DbUtils.GetDateTime(dataRead, 19);
                            // BJ_ZS is set to 0 explicitly in the buy flow. The receive flow
                            // leaves it at its default, which is also 0.
                            weChatRuleV.BJ_ZS = 0;
                            weChatRuleV.lx = 2;
                            billV.ruleitem.Add(weChatRuleV);
                        }
                        dataRead.Close();
                        comm.Parameters.Clear();
                        sql.Length = 0;
                        sql.Append("select MDID from BMQYCZZDYD_MD where JLBH = ").Append(billId);
                        comm.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + comm.CommandText + "\r\n");
                        dataRead = comm.ExecuteReader();
                        while (dataRead.Read())
                        {
                            billV.storeList.Add(DbUtils.GetInt(dataRead, 0));
                        }
                        dataRead.Close();
                        comm.Parameters.Clear();
                    }
                }
                catch (Exception ex)
                {
                    // A MyDbException passes through unchanged. Anything else is wrapped with
                    // comm.CommandText, which holds the statement running at the time or the last
                    // one set.
                    if (ex is MyDbException)
                        throw ex;
                    else
                        throw new MyDbException(ex.Message, comm.CommandText);
                }
            }
            finally
            {
                // Runs on success and on every exception path, including a failed Open, so no
                // connection is left open.
                conn.Close();
            }
            return billV;
        }
    }

    /// <summary>
    /// 微信分享活动规则池
    /// </summary>
    public class WeChatShareRulePool
    {
        /// <summary>
        /// Entries are keyed by auth ID and billId; only loads that found a bill are added.
        /// </summary>
        private List<WeChatShareRuleBill> ruleList = new List<WeChatShareRuleBill>();
        /// <summary>
        /// 获取规则
        /// </summary>
        /// <returns></returns>
        public WeChatShareRuleBill GetRule(int billId, string m_authId)
        {
            // As in the buy pool, the lock also covers the database load, so concurrent callers
            // wait for it.
            lock (ruleList)
            {
                foreach (WeChatShareRuleBill obj in ruleList)
                {
                    if (obj.m_authId == m_authId)
                    {
                        if (obj.billId == billId)
                        {
                            return obj;
                        }
                    }
                }
                // A null result (no bill with STATUS 2) is not cached, so each later request for
                // that bill queries the database again.
                WeChatShareRuleBill r = CreateRule(billId, m_authId);
                if (r != null)
                {
                    r.m_authId = m_authId;
                    ruleList.Add(r);
                }
                return r;
            }
        }
        /// <summary>
        /// 创建规则
        /// </summary>
        /// <returns></returns>
        WeChatShareRuleBill CreateRule(int billId, string m_authId)
        {
            DbConnection conn;
            DbCommand comm;
            StringBuilder sql = new StringBuilder();
            conn = DbConnManager.GetDbConnection("CRMDB");
            comm = conn.CreateCommand();
            try
            {
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    throw new MyDbException(ex.Message, true);
                }
                try
                {
                    // Only a bill with STATUS 2 is loaded, and only the first row is read. With no
                    // such row the method falls through and returns null.
                    sql.Append("select KSRQ,JSRQ,YHQID,MDID,SYJSRQ,BZ from MOBLIE_CARD_LXDYD where STATUS=2 and JLBH = ").Append(billId);
                    comm.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + comm.CommandText + "\r\n");
                    DbDataReader dataRead = comm.ExecuteReader();
                    if (dataRead.Read())
                    {
                        WeChatShareRuleBill obj = new WeChatShareRuleBill();
                        obj.billId = billId;
                        obj.beginTime = DbUtils.GetDateTime(dataRead, 0);
                        obj.endTime = DbUtils.GetDateTime(dataRead, 1);
                        obj.couponId = DbUtils.GetInt(dataRead, 2);
                        obj.stroreId = DbUtils.GetInt(dataRead, 3);
                        obj.prizeValidDate = DbUtils.GetDateTime(dataRead, 4);
                        obj.ruleDetail = DbUtils.GetString(dataRead, 5);
                        // The header reader is closed before the tier query reuses the command.
                        dataRead.Close();
                        sql.Length = 0;
                        sql.Append("select INX,GZRS,YHQJE,XZZS,JXMC,LBID,DHYLXXZRS from MOBILE_CARD_LXGZDY where JLBH = ").Append(billId);
                        // Tiers come back with the largest GZRS first, so item[0] holds the
                        // highest GZRS value.
                        sql.Append(" order by GZRS desc ");
                        comm.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + comm.CommandText + "\r\n");
                        dataRead = comm.ExecuteReader();
                        while (dataRead.Read())
                        {
                            // item stays null when the bill has no tier rows, so callers see null
                            // rather than an empty list.
                            if (obj.item == null) obj.item = new List<WeChatShareRuleBillItem>();
                            WeChatShareRuleBillItem weChatRuleV = new WeChatShareRuleBillItem();
                            obj.item.Add(weChatRuleV);
                            // ruleId holds the bill number, not a separate rule key.
                            weChatRuleV.ruleId = billId;
                            weChatRuleV.inx = DbUtils.GetInt(dataRead, 0);
                            weChatRuleV.standardNumber = DbUtils.GetInt(dataRead, 1);
                            weChatRuleV.couponMoney = DbUtils.GetDouble(dataRead, 2);
                            weChatRuleV.limitPeople = DbUtils.GetInt(dataRead, 3);
                            weChatRuleV.giftName = DbUtils.GetString(dataRead, 4);
                            weChatRuleV.giftGroupId = DbUtils.GetInt(dataRead, 5);
                            weChatRuleV.hylxxzrs = DbUtils.GetInt(dataRead, 6);
                        }
                        dataRead.Close();
                        // Returning here still runs the finally block that closes the connection.
                        return obj;
                    }
                    // Reached only when no header row was found.
                    dataRead.Close();
                }
                catch (Exception ex)
                {
                    if (ex is MyDbException)
                        throw ex;
                    else
                        throw new MyDbException(ex.Message, comm.CommandText);
                }
            }
            finally
            {
                conn.Close();
            }
            // Null means no bill with STATUS 2 exists for this billId.
            return null;
        }
    }
}
