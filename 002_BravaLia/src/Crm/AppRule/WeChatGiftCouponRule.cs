/*
 * Loads promotion rule definitions from the CRMDB database into in-memory objects: cash-card
 * recharge rules, gift-coupon rules with two item lists, and point-purchase coupon rules. Each
 * pool's CreateRule opens a connection and runs a fixed series of SQL statements built by string
 * concatenation. It logs each statement's text through CrmPubUtils.WriteDataSQLLog and maps reader
 * columns by position into a rule and its item lists. The connection is closed in a finally block,
 * and other errors are wrapped in MyDbException together with the failing SQL text. The
 * gift-coupon and point-purchase pools cache built rules in a locked private list, matched on auth
 * id, bill id and vip type; the cash-card pool queries the database on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BravaLia.Pub;
using BravaLia.Crm.AppServer;
using EVVONEX.Pub;
using System.Data;
using System.Data.Common;

namespace BravaLia.Crm.AppRule
{
    /// <summary>
    /// One header row of WX_JFFLGZ together with its item lists, filled by
    /// WeChatGiftCouponRulePool.CreateRule; billId, vipType and m_authId are the fields the pool
    /// matches on when it looks in its cache.
    /// </summary>
    public class WeChatGiftCouponRule
    {
        public int billId = 0;
        public int iCLFS = 0;
        public int iKCSYJF = 0;
        public int vipType = 0;
        public int iYHQFS = 0;
        public int CouponId = 0;
        public int iYHQDAY = 0;
        /// <summary>
        /// Left at "0" by CreateRule; the pool overwrites it with the caller's auth id only when it
        /// caches the rule.
        /// </summary>
        public string m_authId = "0";
        /// <summary>
        /// Read from column SYJSRQ; it stays DateTime.MinValue when no header row was found.
        /// </summary>
        public DateTime CouponVaildDate = DateTime.MinValue;
        public string CouponName = string.Empty;
        public int iJFCLFS = 0;
        public string sGxshdm = string.Empty;
        public string sGxshmc = string.Empty;
        public int iJSFS = 0;
        public double fJSFZ = 0.00d;
        public double fDHBL = 0.00d;
        public int iFLFWFS = 0;
        public string sGZJS = string.Empty;
        public int jflxid = 0;
        /// <summary>
        /// Rows of WX_JFFLGZITEM for the bill, kept in ascending JFXX order; CreateRule sets it to
        /// a list, possibly empty, and never leaves it null.
        /// </summary>
        public List<WeChatGiftCouponRuleItem> item = null;
        /// <summary>
        /// Rows of WX_JFFLGZITEM_FZ for the bill, kept in ascending DHJF order; empty, not null,
        /// when the table has no rows for the bill.
        /// </summary>
        public List<WeChatGiftCouponRuleItemRegular> itemRegular = null;
    }
    /// <summary>
    /// Cash-card recharge rule built from one row of WX_CZZHGZD joined to WX_CZZHDYD; ruleId holds
    /// GZID, which is the key used to load the item list.
    /// </summary>
    public class WeChatCashCardRule
    {
        public int jlbh = 0;
        public int ruleId = 0;
        public string title = string.Empty;
        public string m_authId = "0";
        public string IMGURL = string.Empty;
        public string ruleName = string.Empty;
        public double limitMoney = 0.00d;
        public string limitNote = string.Empty;
        public List<WeChatCashCardRuleItem> item = null;

        /// <summary>
        /// Linear scan that returns the first item whose Inx equals inx. It returns null when the
        /// list was never loaded or nothing matches. Items are loaded ordered by INX, so list order
        /// follows Inx.
        /// </summary>
        public WeChatCashCardRuleItem FindRulItem(int inx)
        {
            if (item != null)
            {
                foreach (WeChatCashCardRuleItem subitem in item)
                {
                    if (subitem.Inx == inx)
                    {
                        return subitem;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// One recharge option from WX_CZZHGZDITEM joined to MOBILE_LPZDEF_YHQ on LBID; each limit
    /// count sits next to its prompt text (the ...Porm field) read from the paired XZSLTX column.
    /// </summary>
    public class WeChatCashCardRuleItem
    {
        public int Inx = 0;
        public double RechargeMoney = 0.00d;
        public double PayMoney = 0.00d;
        public int GiftId = 0;
        public string GiftName = string.Empty;
        public string RechargeName = string.Empty;
        public string RechargeImg = string.Empty;
        public string RechargeTxt = string.Empty;
        public int limitNum = 0;
        public string limitNumPorm = string.Empty;
        public int limitNum_day = 0;
        public string limitNum_dayPorm = string.Empty;
        public int limitVipNum_day = 0;
        public string limitVipNum_dayPorm = string.Empty;
        public int limitVipNum = 0;
        public string limitVipNumPorm = string.Empty;
    }

    /// <summary>
    /// One row of WX_JFFLGZITEM: iXH from XH, fJFXX from JFXX, fJFSX from JFSX and fFLBL from FLBL.
    /// </summary>
    public class WeChatGiftCouponRuleItem
    {
        public int iXH = 0;
        public double fJFXX = 0.00d;
        public double fJFSX = 0.00d;
        public double fFLBL = 0.00d;

    }
    /// <summary>
    /// One row of WX_JFFLGZITEM_FZ: iXH from XH, fDHJF from DHJF and fDHJE from DHJE.
    /// </summary>
    public class WeChatGiftCouponRuleItemRegular
    {
        public int iXH = 0;
        public double fDHJF = 0.00d;
        public double fDHJE = 0.00d;
    }
    /// <summary>
    /// Holds no cache, so every GetRule call runs both queries again and returns a new object.
    /// </summary>
    public class WeChatCashCardRulePool
    {
        /// <summary>
        /// 取得规则信息
        /// </summary>
        public WeChatCashCardRule GetRule(int billid, string m_authId)
        {
            WeChatCashCardRule rule = CreateRule(billid, m_authId);
            return rule;
        }

        /// <summary>
        /// 创建积分规则
        /// </summary>
        public WeChatCashCardRule CreateRule(int billid, string m_authId)
        {
            // Stays null when the header query returns no row, which makes the method return null
            // before the item query runs.
            WeChatCashCardRule orule = null;

            // The connection is opened inside the outer try, so the finally closes it on every
            // path; an Open failure here propagates as raised, without MyDbException wrapping.
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            StringBuilder sb = new StringBuilder();
            DbDataReader dr = null;
            try
            {
                conn.Open();

                try
                {
                    cmd.Parameters.Clear();
                    sb.Length = 0;
                    // billid is an int, so appending it puts only digits into the SQL text; if the
                    // join yields several rows, only the first is used.
                    sb.Append(" select  b.JLBH, A.GZID,A.GZMC,A.XZJE,A.XZJE_TX,B.TITLE,B.IMGURL from WX_CZZHGZD A,WX_CZZHDYD B  where A.GZID=B.GZID AND  b.JLBH=").Append(billid);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time="+DateTime.Now.ToLongTimeString()+"\r\n SQL="+cmd.CommandText+"\r\n");
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        orule = new WeChatCashCardRule();
                        orule.jlbh = DbUtils.GetInt(dr, 0);
                        orule.ruleId = DbUtils.GetInt(dr, 1);
                        orule.ruleName = DbUtils.GetString(dr, 2);
                        orule.limitMoney = DbUtils.GetDouble(dr, 3);
                        orule.limitNote = DbUtils.GetString(dr, 4);
                        orule.title = DbUtils.GetString(dr, 5);//标题
                        orule.IMGURL = DbUtils.GetString(dr, 6);//图片
                    }
                    dr.Close();
                    // Returning here, before item is created, means an unknown bill id produces
                    // null rather than an empty rule.
                    if (orule == null) return null;

                    orule.item = new List<WeChatCashCardRuleItem>();
                    cmd.Parameters.Clear();
                    sb.Length = 0;
                    // The join with MOBILE_LPZDEF_YHQ is an inner join through the WHERE clause,
                    // so an item whose LBID has no gift definition does not appear in the list.
                    sb.Append(" select A.INX,A.CZJE,A.LBID,A.ZFJE,A.CZMC,A.CZIMG,A.CZJS,A.XZSL,A.XZSLTX,A.XZSL_DAY,A.XZSLTX_DAY,A.XZSL_HY,A.XZSLTX_HY,A.XZSL_HY_DAY,  A.XZSLTX_HY_DAY,B.LBMC from WX_CZZHGZDITEM A,MOBILE_LPZDEF_YHQ B where A.LBID=B.LBID AND A.GZID=").Append(orule.ruleId);
                    sb.Append(" order by inx ");
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        WeChatCashCardRuleItem subrule = new WeChatCashCardRuleItem();
                        subrule.Inx = DbUtils.GetInt(dr, 0);
                        subrule.RechargeMoney = DbUtils.GetDouble(dr, 1);
                        subrule.GiftId = DbUtils.GetInt(dr, 2);
                        subrule.PayMoney = DbUtils.GetDouble(dr, 3);
                        subrule.RechargeName = DbUtils.GetString(dr, 4);
                        // Columns are read out of select order here: index 6 (CZJS) goes to
                        // RechargeTxt and index 5 (CZIMG) goes to RechargeImg.
                        subrule.RechargeTxt = DbUtils.GetString(dr, 6);
                        subrule.RechargeImg = DbUtils.GetString(dr, 5);
                        subrule.limitNum = DbUtils.GetInt(dr, 7);
                        subrule.limitNumPorm = DbUtils.GetString(dr, 8);
                        subrule.limitNum_day = DbUtils.GetInt(dr, 9);
                        subrule.limitNum_dayPorm = DbUtils.GetString(dr, 10);
                        // Index 11 (XZSL_HY) and 13 (XZSL_HY_DAY) are the member limits, while 12
                        // and 14 hold their prompt texts.
                        subrule.limitVipNum = DbUtils.GetInt(dr, 11);
                        subrule.limitVipNumPorm = DbUtils.GetString(dr, 12);
                        subrule.limitVipNum_day = DbUtils.GetInt(dr, 13);
                        subrule.limitVipNum_dayPorm = DbUtils.GetString(dr, 14);
                        subrule.GiftName = DbUtils.GetString(dr, 15);
                        orule.item.Add(subrule);
                    }
                    dr.Close();

                    return orule;
                }
                catch (Exception e)
                {
                    // A MyDbException raised lower down passes through as is; any other error is
                    // wrapped with the CommandText of the statement last assigned, which shows
                    // which of the two queries failed.
                    if (e is MyDbException) throw e;
                    throw new MyDbException(e.Message, cmd.CommandText);
                }
            }
            finally
            {
                conn.Close();
            }
        }

    }

    /// <summary>
    /// Caches gift-coupon rules for the lifetime of this pool instance. Entries are only ever
    /// added, never removed or refreshed, so later database changes to a cached rule are not seen
    /// through this instance.
    /// </summary>
    public class WeChatGiftCouponRulePool
    {

        /// <summary>
        /// Also used as the lock object, so cache lookups and rule creation through this instance
        /// run one at a time.
        /// </summary>
        private List<WeChatGiftCouponRule> RuleList = new List<WeChatGiftCouponRule>();
        /// <summary>
        /// 取得规则信息
        /// </summary>
        public WeChatGiftCouponRule GetGiftRule(int billId, int vipType, string m_authId)
        {
            // The lock is held across the database work in CreateRule, so two threads asking for
            // the same key cannot both build and add a rule.
            lock (RuleList)
            {
                foreach (WeChatGiftCouponRule rule in RuleList)
                {
                    // Plain string equality on the auth id; the same bill and vip type under
                    // another auth id is cached as a separate entry.
                    if (rule.m_authId == m_authId)
                    {
                        if (rule.billId == billId && rule.vipType == vipType )
                        {
                            return rule;
                        }
                    }
                }

                // The private CreateRule always returns a rule object and never null. When no
                // header row matches, the object keeps its default field values and is returned
                // without being cached.
                WeChatGiftCouponRule rule1 = CreateRule(billId, vipType, m_authId);
                // The billId/vipType check keeps default-valued rules out of the cache. For
                // example, request billId 5 with no header row: rule1.billId stays 0, so the check
                // fails, the object is returned uncached, and the next call queries again. A
                // request for billId 0 and vipType 0 with no header row passes the check, so that
                // default-valued object is cached.
                if (rule1 != null && rule1.billId == billId && rule1.vipType == vipType)
                {
                    // An uncached result keeps m_authId "0", because the assignment happens only
                    // on this branch.
                    rule1.m_authId = m_authId;
                    RuleList.Add(rule1);
                }
                return rule1;
            }
        }

        /// <summary>
        /// 创建积分规则
        /// </summary>
        private WeChatGiftCouponRule CreateRule(int billId, int vipType, string m_authId)
        {
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            StringBuilder sb = new StringBuilder();
            DbDataReader dr = null;

            try
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    // Open failures are wrapped here with the flag overload of MyDbException, and
                    // no SQL text is attached.
                    throw new MyDbException(e.Message, true);
                }

                try
                {
                    sb.Length = 0;
                    // The null-replacement function name is chosen for the connected database
                    // system, so GXSHMC falls back to a fixed literal when the left join finds no
                    // GXSHXXDY row.
                    sb.Append(" select A.JLBH,A.CLFS,A.BJ_KCDYJF,A.HYKTYPE,A.YHQFS,A.YHQID,A.SYJSRQ,A.SYDAY,B.YHQMC,A.GXSHDM," + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(conn)) + "(C.GXSHMC,'集团') GXSHMC,A.JSFS,A.JSFZ,A.DHBL,A.FLFWFS,A.GZJS");
                    // GXSHXXDY is left-joined, so a header without a matching GXSHDM is still
                    // returned. YHQDEF is joined through the WHERE clause, so a header whose YHQID
                    // has no YHQDEF row yields no row at all.
                    sb.Append("  from  WX_JFFLGZ A LEFT JOIN GXSHXXDY C ON A.GXSHDM=C.GXSHDM, YHQDEF B");
                    sb.Append(" where A.YHQID = B.YHQID  and A.JLBH=").Append(billId).Append(" and A.HYKTYPE=").Append(vipType);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time="+DateTime.Now.ToLongTimeString()+"\r\n SQL="+cmd.CommandText+"\r\n");
                    dr = cmd.ExecuteReader();
                    WeChatGiftCouponRule rule = new WeChatGiftCouponRule();
                    // Only the first matching header row is mapped; if there is none, every header
                    // field keeps its default.
                    if (dr.Read())
                    {
                        rule.billId = DbUtils.GetInt(dr, 0);
                        rule.iCLFS = DbUtils.GetInt(dr, 1);
                        rule.iKCSYJF = DbUtils.GetInt(dr, 2);
                        rule.vipType = DbUtils.GetInt(dr, 3);
                        rule.iYHQFS = DbUtils.GetInt(dr, 4);
                        rule.CouponId = DbUtils.GetInt(dr, 5);
                        rule.CouponVaildDate = DbUtils.GetDateTime(dr, 6);
                        rule.iYHQDAY = DbUtils.GetInt(dr, 7);
                        // String columns are read with the character-set flag from configuration
                        // and a per-column length: 60 for the coupon name and GXSHDM, 200 for
                        // GXSHMC and 10000 for GZJS.
                        rule.CouponName = DbUtils.GetString(dr, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                        rule.sGxshdm = DbUtils.GetString(dr, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                        rule.sGxshmc = DbUtils.GetString(dr, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        rule.iJSFS = DbUtils.GetInt(dr, 11);
                        rule.fJSFZ = DbUtils.GetDouble(dr, 12);
                        rule.fDHBL = DbUtils.GetDouble(dr, 13);
                        rule.iFLFWFS = DbUtils.GetInt(dr, 14);
                        rule.sGZJS = DbUtils.GetString(dr, 15, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        rule.jflxid = 0;
                    }
                    dr.Close();
                    // The rule was just constructed, so item is always null here and a new list is
                    // always created; it stays empty when there are no item rows.
                    if (rule.item == null) rule.item = new List<WeChatGiftCouponRuleItem>();
                    cmd.Parameters.Clear();
                    sb.Length = 0;
                    // Ordering by JFXX ascending gives the item list in increasing fJFXX order.
                    sb.Append(" select XH,JFXX,JFSX,FLBL from WX_JFFLGZITEM where JLBH=").Append(billId);
                    sb.Append(" order by JFXX ASC ");
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time="+DateTime.Now.ToLongTimeString()+"\r\n SQL="+cmd.CommandText+"\r\n");
                    dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        WeChatGiftCouponRuleItem item = new WeChatGiftCouponRuleItem();
                        // The item is added before its fields are set; the list holds the same
                        // object, so the later assignments show up in it.
                        rule.item.Add(item);
                        item.iXH = DbUtils.GetInt(dr, 0);
                        item.fJFXX = DbUtils.GetDouble(dr, 1);
                        item.fJFSX = DbUtils.GetDouble(dr, 2);
                        item.fFLBL = DbUtils.GetDouble(dr, 3);
                    }
                    dr.Close();


                    if (rule.itemRegular == null) rule.itemRegular = new List<WeChatGiftCouponRuleItemRegular>();
                    cmd.Parameters.Clear();
                    sb.Length = 0;
                    // Ordering by DHJF gives itemRegular in increasing fDHJF order.
                    sb.Append(" select XH,DHJF,DHJE from WX_JFFLGZITEM_FZ where JLBH=").Append(billId);
                    sb.Append(" order by DHJF");
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time="+DateTime.Now.ToLongTimeString()+"\r\n SQL="+cmd.CommandText+"\r\n");
                    dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        WeChatGiftCouponRuleItemRegular item = new WeChatGiftCouponRuleItemRegular();
                        rule.itemRegular.Add(item);
                        item.iXH = DbUtils.GetInt(dr, 0);
                        item.fDHJF = DbUtils.GetDouble(dr, 1);
                        item.fDHJE = DbUtils.GetDouble(dr, 2);
                    }
                    dr.Close();


                    return rule;
                }
                catch (Exception e)
                {
                    // Same wrapping as the cash-card pool: a MyDbException passes through, and
                    // anything else is tagged with the SQL text of whichever of the three queries
                    // was running.
                    if (e is MyDbException) throw e;
                    throw new MyDbException(e.Message, cmd.CommandText);
                }
            }
            finally
            {
                conn.Close();
            }

        }

    }


    /// <summary>
    /// Point-purchase coupon rule: the header from WX_JFHQGZDY with its store, the vip type with
    /// its name, and the coupons offered to that vip type with their point prices.
    /// </summary>
    public class WeChatQuotaCentBuyCouponRule
    {
        public int BillId = 0;
        public string ruleName = string.Empty;
        public int StoreId = 0;
        public string m_authId = "0";
        public string StoreName = string.Empty;
        public string Note = string.Empty;
        public int vipType = 0;
        public string vipTypeName = string.Empty;
        public int iCLFS = 0;
        public List<WeChatQuotaCentBuyCouponItem> item = null;

        /// <summary>
        /// Matches on both coupon id and type, because the item list can hold the same id under
        /// different types. It returns the first match in list order, which is database order
        /// because the item query has no ORDER BY. It returns null when item is null or nothing
        /// matches.
        /// </summary>
        public WeChatQuotaCentBuyCouponItem FindRulItem(int couponId, int couponType)
        {
            if (item != null)
            {
                foreach (WeChatQuotaCentBuyCouponItem subitem in item)
                {
                    if (subitem.couponId== couponId &&subitem.couponType== couponType)
                    {
                        return subitem;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// One purchasable coupon. couponPack is filled only for types 1 and 4 (a single entry copied
    /// from the item itself) and for type 5 (the QBDY_ITEM contents); for other types it stays
    /// null.
    /// </summary>
    public class WeChatQuotaCentBuyCouponItem
    {
        public int couponId = 0;
        public int couponType = 0;
        public string couponName = string.Empty;
        public double couponAmount = 0.00d;
        public double couponPrice = 0.00d;
        public DateTime useBeginDate = DateTime.MinValue;
        public DateTime useEndDate = DateTime.MinValue;
        public int LimitNumberOfOnePromotion = 0;
        public string LimitOnePromotionNote = string.Empty;
        public int LimitNumberOfOnePromotionEveryDay = 0;
        public string LimitOnePromotionEveryDayEveryDayNote = string.Empty;
        public int LimitNumberOfSingleMember = 0;
        public string LimitSingleMemberNote = string.Empty;
        public int LimitNumberOfSingleMemberEveryDay = 0;
        public string LimitSingleMemberEveryDayNote = string.Empty;
        public string image = string.Empty;
        public string Picture = string.Empty;
        public string useDetail = string.Empty;
        public string couponNote = string.Empty;
        public int couponNumber = 0;
        public int kcsl = 0;
        public int storId = 0;
        public int iCLFS = 0;
        public int isLove = 0;
        public int isChosen = 0;
        /// <summary>
        /// CreateRule also sets this to 2 explicitly and sets payMoney to 0, so the price is
        /// carried in payCent alone.
        /// </summary>
        public int payType = 2;
        public double payCent = 0.00d;
        public double payMoney = 0.00d;
        
        //若类型为组合券和套券，则包含子券信息
        public List<WeChatQuotaCentBuyCouponItem_CouponInfo> couponPack = null;
    }

    //组合券或套券包含的子券
    public class WeChatQuotaCentBuyCouponItem_CouponInfo
    {
        /// <summary>
        /// Entry of couponPack: for types 1 and 4 a copy of the parent item's fields, for type 5
        /// one QBDY_ITEM row.
        /// </summary>
        public int couponId = 0;
        public int couponType = 0;
        public string couponName = string.Empty;
        public double couponAmount = 0.00d;
        public DateTime useBeginDate = DateTime.MinValue;
        public DateTime useEndDate = DateTime.MinValue;
    }

    /// <summary>
    /// Cache works like the gift-coupon pool's, but here CreateRule returns null when no header
    /// exists, so only real rules are cached and a missing bill id is queried again on every call.
    /// </summary>
    public class WeChatQuotaCentBuyCouponPool
    {

        private List<WeChatQuotaCentBuyCouponRule> RuleList = new List<WeChatQuotaCentBuyCouponRule>();
        /// <summary>
        /// 取得规则信息
        /// </summary>
        public WeChatQuotaCentBuyCouponRule GetGiftRule(int billId, int vipType, string m_authId)
        {
            lock (RuleList)
            {
                foreach (WeChatQuotaCentBuyCouponRule rule in RuleList)
                {
                    if (rule.m_authId == m_authId)
                    {
                        if (rule.BillId == billId && rule.vipType == vipType)
                        {
                            return rule;
                        }
                    }
                }

                WeChatQuotaCentBuyCouponRule rule1 = CreateRule(billId, vipType, m_authId);
                // A null result is neither cached nor given an auth id; the caller receives null.
                if (rule1 != null)
                {
                    rule1.m_authId = m_authId;
                    RuleList.Add(rule1);
                }
                return rule1;
            }
        }

        /// <summary>
        /// 创建积分规则
        /// </summary>
        private WeChatQuotaCentBuyCouponRule CreateRule(int billId, int vipType, string m_authId)
        {
            WeChatQuotaCentBuyCouponRule orule = null;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            StringBuilder sb = new StringBuilder();
            DbDataReader dr = null;

            try
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    throw new MyDbException(e.Message, true);
                }

                try
                {
                    sb.Length = 0;
                    sb.Append(" SELECT A.GZMC,A.JFCLFS,A.BZ,A.MDID,B.MDMC_SHOW FROM  WX_JFHQGZDY A, WX_MDDY B WHERE A.MDID = B.MDID ");
                    // The EXISTS clause means the header is returned only when the rule has at
                    // least one WX_JFHQGZDYITEM_KLX row for the requested vip type; otherwise the
                    // method returns null.
                    sb.Append(" AND EXISTS(SELECT 1 FROM WX_JFHQGZDYITEM_KLX K WHERE K.HYKTYPE=").Append(vipType).Append(" AND K.JLBH = A.JLBH ) ");
                    sb.Append(" AND A.JLBH =").Append(billId);
                    cmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time="+DateTime.Now.ToLongTimeString()+"\r\n SQL="+cmd.CommandText+"\r\n");
                    dr = cmd.ExecuteReader();
                    if(dr.Read())
                    {
                        orule = new WeChatQuotaCentBuyCouponRule();
                        // BillId is copied from the argument rather than read from a column, so
                        // the <= 0 test below rejects any non-positive billId even when a row
                        // matched.
                        orule.BillId = billId;
                        orule.ruleName = DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        orule.iCLFS = DbUtils.GetInt(dr, 1);
                        orule.Note = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese,400);
                        orule.StoreId = DbUtils.GetInt(dr, 3);
                        orule.StoreName = DbUtils.GetString(dr, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                       
                    }
                    dr.Close();

                    cmd.Parameters.Clear();
                    // Example: billId 0 gives null whatever the header query returned; a positive
                    // billId with no header row also gives null.
                    if(orule == null || orule.BillId <=0)
                    {
                        return null;
                    }
                    else            //read vipTypeName
                    {
                        orule.vipType = vipType;
                        sb.Length = 0;
                        // vipTypeName stays empty when HYKDEF has no row for this vip type; the
                        // rule is still returned.
                        sb.Append(" select  HYKTYPE,HYKNAME from  HYKDEF where  HYKTYPE=").Append(vipType);
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time="+DateTime.Now.ToLongTimeString()+"\r\n SQL="+cmd.CommandText+"\r\n");
                        dr = cmd.ExecuteReader();
                        if(dr.Read())
                        {
                             orule.vipTypeName = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        }
                        dr.Close();
                        cmd.Parameters.Clear();
                        // orule was created in this call, so item is always null here and a new
                        // list is created.
                        if (orule.item == null) orule.item = new List<WeChatQuotaCentBuyCouponItem>();
                        sb.Length = 0;
                        sb.Append("SELECT B.QID,B.TYPE,B.KSRQ,B.JSRQ,B.JE,B.XZCS,B.XZCS_R,B.XZCS_HY,B.XZCS_HY_T,B.XZTS,B.XZTS_R,B.XZTS_HY,B.XZTS_HY_T,B.BJ_JX,B.NAME,B.IMG,B.LOGO,B.DESCRIBE1,K.JF");
                        sb.Append(" from WX_JFHQGZDYITEM B, WX_JFHQGZDYITEM_KLX K");
                        // Items are joined to their per-card-type rows on TYPE, QID and JLBH and
                        // limited to this vip type, so K.JF, read into payCent, is the point price
                        // for this vip type. A coupon offered to several vip types appears once
                        // per matching K row for this type.
                        sb.Append(" WHERE B.TYPE = K.TYPE AND B.QID = K.QID  AND B.JLBH=K.JLBH  AND K.HYKTYPE=").Append(orule.vipType).Append(" AND B.JLBH=").Append(orule.BillId);
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time="+DateTime.Now.ToLongTimeString()+"\r\n SQL="+cmd.CommandText+"\r\n");
                        dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            WeChatQuotaCentBuyCouponItem subrule = new WeChatQuotaCentBuyCouponItem();
                            orule.item.Add(subrule);
                            subrule.couponId = DbUtils.GetInt(dr, 0);
                            subrule.couponType = DbUtils.GetInt(dr, 1);
                            subrule.useBeginDate = DbUtils.GetDateTime(dr, 2);
                            subrule.useEndDate = DbUtils.GetDateTime(dr, 3);
                            subrule.couponAmount = DbUtils.GetDouble(dr, 4);
                            // Indexes 5 to 8 (XZCS columns) are the limit counts and 9 to 12 (XZTS
                            // columns) are their notes, in the same order.
                            subrule.LimitNumberOfOnePromotion = DbUtils.GetInt(dr, 5);
                            subrule.LimitNumberOfOnePromotionEveryDay = DbUtils.GetInt(dr, 6);
                            subrule.LimitNumberOfSingleMember = DbUtils.GetInt(dr, 7);
                            subrule.LimitNumberOfSingleMemberEveryDay = DbUtils.GetInt(dr, 8);
                            subrule.LimitOnePromotionNote = DbUtils.GetString(dr, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            subrule.LimitOnePromotionEveryDayEveryDayNote = DbUtils.GetString(dr,10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            subrule.LimitSingleMemberNote = DbUtils.GetString(dr, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            subrule.LimitSingleMemberEveryDayNote = DbUtils.GetString(dr,12, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            subrule.isChosen = DbUtils.GetInt(dr, 13);
                            subrule.couponName = DbUtils.GetString(dr, 14, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                            // Index 16 (LOGO) goes to image and index 15 (IMG) goes to Picture,
                            // both passed through ImageMakeBuildWildeUrl.
                            subrule.image = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 16));
                            subrule.Picture = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 15));
                            subrule.useDetail = DbUtils.GetString(dr, 17, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                            subrule.payType = 2;
                            subrule.payCent = DbUtils.GetDouble(dr, 18);
                            subrule.payMoney = 0.00d;
                            // Store id and iCLFS are copied from the header into each item, so an
                            // item can be used without its parent rule.
                            subrule.storId = orule.StoreId;
                            subrule.iCLFS = orule.iCLFS;
                            subrule.isLove = 0;
                            // Types 1 and 4 get a one-entry couponPack that repeats the item's own
                            // id, type, name, amount and dates.
                            if(subrule.couponType == 1 || subrule.couponType == 4  )         //组合券和套券
                            {
                                subrule.couponPack = new List<WeChatQuotaCentBuyCouponItem_CouponInfo>();
                                WeChatQuotaCentBuyCouponItem_CouponInfo couponInfo = new WeChatQuotaCentBuyCouponItem_CouponInfo();
                                subrule.couponPack.Add(couponInfo);
                                couponInfo.couponId = subrule.couponId;
                                couponInfo.couponType = subrule.couponType;
                                couponInfo.couponName = subrule.couponName;
                                couponInfo.couponAmount = subrule.couponAmount;
                                couponInfo.useBeginDate = subrule.useBeginDate;
                                couponInfo.useEndDate = subrule.useEndDate;
                            }
                        }
                        dr.Close();
                        cmd.Parameters.Clear();

                        // With no items the rule is returned at once, and the type-5 queries are
                        // skipped.
                        if (orule.item == null || orule.item.Count == 0)
                        {
                            return orule;
                        }
                        // Holds the QBID of the current row; the First lambdas below read it.
                        int tempCouponId = -1;
                        if (orule.item.Any(o => o.couponType == 5))         //礼包券赋值金额和子券信息
                        {
                            // lists is a deferred LINQ query over orule.item, so each First call
                            // below runs it again over the current item list.
                            var lists = orule.item.Where(o => o.couponType == 5);
                            // Joins the type-5 coupon ids into the IN list; for ids 12 and 30 it
                            // yields "12,30", giving "IN (12,30)". The Any check guarantees the
                            // list is never empty.
                            string inClauseCouponIds = string.Join(",", lists.Select(o => o.couponId));

                            sb.Length = 0;
                            // Sums JE per pack over QBDY_ITEM and overwrites the item's
                            // couponAmount with the total. For example, pack 12 with rows of 10
                            // and 20 gets couponAmount 30. A pack with no QBDY_ITEM rows keeps the
                            // JE read from WX_JFHQGZDYITEM.
                            sb.Append("  SELECT A.QBID,SUM(B.JE) ZJE FROM QBDY A,QBDY_ITEM B WHERE A.QBID = B.QBID ");
                            sb.Append(" AND A.QBID IN (").Append(inClauseCouponIds).Append(") GROUP BY  A.QBID ");
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time="+DateTime.Now.ToLongTimeString()+"\r\n SQL="+cmd.CommandText+"\r\n");
                            dr = cmd.ExecuteReader();
                            while (dr.Read())
                            {
                                tempCouponId = DbUtils.GetInt(dr, 0);
                                // Every returned QBID comes from the IN list, so First finds a
                                // type-5 item; should it not, the InvalidOperationException is
                                // wrapped by the catch below.
                                WeChatQuotaCentBuyCouponItem itemCoupon = lists.First(o => o.couponId == tempCouponId);
                                itemCoupon.couponAmount = DbUtils.GetDouble(dr, 1);
                            }
                            dr.Close();
                            cmd.Parameters.Clear();


                            sb.Length = 0;
                            // Each QBDY_ITEM row becomes one couponPack entry of its pack, in
                            // database order, since there is no ORDER BY.
                            sb.Append(" SELECT QBID,QID,QLX,QMC,JE,KSRQ,JSRQ FROM QBDY_ITEM WHERE QBID IN (").Append(inClauseCouponIds).Append(")");
                            cmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time="+DateTime.Now.ToLongTimeString()+"\r\n SQL="+cmd.CommandText+"\r\n");
                            dr = cmd.ExecuteReader();
                            while (dr.Read())
                            {
                                tempCouponId = DbUtils.GetInt(dr, 0);
                                WeChatQuotaCentBuyCouponItem itemCoupon = lists.First(o => o.couponId == tempCouponId);
                                // couponPack is created on the first row for a pack, so a type-5
                                // item without QBDY_ITEM rows keeps couponPack null.
                                if(itemCoupon.couponPack == null)
                                {
                                    itemCoupon.couponPack = new List<WeChatQuotaCentBuyCouponItem_CouponInfo>();
                                }
                                WeChatQuotaCentBuyCouponItem_CouponInfo couponInfo = new WeChatQuotaCentBuyCouponItem_CouponInfo();
                                itemCoupon.couponPack.Add(couponInfo);
                                // Entry fields come from QID, QLX, QMC, JE, KSRQ and JSRQ, at
                                // indexes 1 to 6; index 0 is the QBID used for matching.
                                couponInfo.couponId = DbUtils.GetInt(dr, 1);
                                couponInfo.couponType = DbUtils.GetInt(dr, 2);
                                couponInfo.couponName = DbUtils.GetString(dr, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                                couponInfo.couponAmount = DbUtils.GetDouble(dr, 4);
                                couponInfo.useBeginDate = DbUtils.GetDateTime(dr, 5);
                                couponInfo.useEndDate = DbUtils.GetDateTime(dr, 6);
                            }
                            dr.Close();
                            cmd.Parameters.Clear();

                        }
                        return orule;
                    }
                }
                catch (Exception e)
                {
                    // Same wrapping as the other pools; CommandText identifies which of the up to
                    // five queries failed.
                    if (e is MyDbException) throw e;
                    throw new MyDbException(e.Message, cmd.CommandText);
                }
            }
            finally
            {
                // Runs on every path, including the early null and early orule returns.
                conn.Close();
            }
        }

    }
}
