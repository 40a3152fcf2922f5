/*
 * Loads points-exchange rules, with their gift or coupon items, from the CRMDB database and hands
 * them out per session token. Each caching getter scans its list under a lock on that list,
 * matching the token and its keys, and on a miss calls a private Create method. That method opens
 * its own connection, reads one header row, and for item-bearing rules runs a second query keyed
 * on the rule id taken from that header to fill the item list. When no header row matches, the
 * Create method returns null and nothing is cached, so the next call queries again. Failures
 * surface as MyDbException, and the connection is closed in a finally block on every path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BravaLia.Crm.AppServer;
using BravaLia.Pub;
using System.Data.Common;

namespace BravaLia.Crm.AppRule
{
    /// <summary>
    /// Holds rule caches per session token. RuleList serves points-for-gift and exchange lookups,
    /// BMQRuleList serves coupon lookups, and NormalRuleList holds the header-only rules. Nothing
    /// in this class removes an entry, so every rule cached stays in its list for the life of the
    /// pool; the store-filtered rules of GetGiftRule2 are not cached.
    /// </summary>
    public class WeChatGiftRulePool
    {
        /// <summary>
        /// Shared by GetGiftRule and GetGiftChangeRule, each of which locks on this list object
        /// itself, so an entry added by one can be returned by the other.
        /// </summary>
        List<WeChatGiftRule> RuleList = new List<WeChatGiftRule>();
        /// <summary>
        /// Separate from RuleList, so a coupon rule and a gift rule with the same bill id and card
        /// type never match each other's lookups.
        /// </summary>
        List<WeChatGiftRule> BMQRuleList = new List<WeChatGiftRule>();
        /// <summary>
        /// 获取兑换规则
        /// 积分换礼
        /// </summary>
        /// <param name="billId">活动兑换单据ID</param>
        /// <param name="vipType">会员类型ID</param>
        /// <param name="RefreshBillId">兑换刷新ID</param>
        /// <param name="m_authId">TOKEN</param>
        /// <returns>活动规则</returns>
        public WeChatGiftRule GetGiftRule(int billId, int vipType, int RefreshBillId, string m_authId)
        {
            // The lock is held through the database round trip in CreateRule, so a concurrent miss
            // on any token waits until this query finishes and its result has been added.
            lock (RuleList)
            {
                foreach (var rule in RuleList)
                {
                    if (rule.m_authId == m_authId)
                    {
                        // A hit needs the RefreshBillId argument to equal the value loaded from
                        // JLBH_NEW. A caller passing 0 finds only a rule whose stored JLBH_NEW
                        // read as 0.
                        if (rule.BillId == billId && rule.vipType == vipType && RefreshBillId == rule.RefreshBillId) {
                            return rule;
                        }
                    }
                }
                // A miss builds the rule from the database. CreateRule ignores RefreshBillId, so
                // the new entry carries the stored JLBH_NEW value, not the argument.
                var re = CreateRule(billId, vipType, m_authId);
                if (re != null)
                {
                    // The token is stamped only after creation because the loop above matches on
                    // it; a null result is not added, so a bill that has no header row is queried
                    // again on every call.
                    re.m_authId = m_authId;
                    RuleList.Add(re);
                }
                return re;
            }
        }
        /// <summary>
        /// 获取兑换规则
        /// 积分换礼
        /// </summary>
        /// <param name="billId">活动兑换单据ID</param>
        /// <param name="vipType">会员类型ID</param>
        /// <param name="RefreshBillId">兑换刷新ID</param>
        /// <param name="condition">礼品查询条件</param>
        /// <param name="m_authId">TOKEN</param>
        /// <returns>活动规则</returns>
        public WeChatGiftRule GetGiftRule2(int billId, int vipType, int RefreshBillId, WeChatSeachGift condition, string m_authId)
        {
            // This always queries and never consults the cache, because the item list depends on
            // the store filter and sort order in condition. For the same reason the rule is not
            // cached, so GetGiftRule and GetGiftChangeRule never return a filtered item list.
            var re=CreateRule2(billId, vipType,condition, m_authId);
            // The token is stamped so the returned rule looks like a cached one, even though it
            // never enters RuleList.
            if (re != null)
            {
                re.m_authId = m_authId;
            }
            return re;
        }
        /// <summary>
        /// 获取活动规则
        /// 积分分类礼品券
        /// </summary>
        public WeChatGiftRule GetGiftRuleBMQ(int billId, int vipType,string m_authId)
        {
            // The coupon lookup keys only on token, bill and card type and ignores RefreshBillId.
            // It keeps its own BMQRuleList, so only a coupon rule already cached with the same
            // three values is returned here.
            lock (BMQRuleList)
            {
                foreach (var rule in BMQRuleList)
                {
                    if (rule.m_authId == m_authId)
                    {
                        if (rule.BillId == billId && rule.vipType == vipType)
                        {
                            return rule;
                        }
                    }
                }
                // On a miss the rule is built from the coupon tables and kept, so later calls with
                // the same token, bill and card type reuse this object and its item list.
                var re = CreateRuleBMQ(billId, vipType,m_authId);
                if (re != null)
                {
                    re.m_authId = m_authId;
                    BMQRuleList.Add(re);
                }
                return re;
            }
        }
        /// <summary>
        /// 创建活动规则
        /// 积分换礼
        /// </summary>
        /// <param name="billId">单据ID</param>
        /// <param name="vipType">会员类型ID</param>
        /// <param name="m_authId">平台返回的唯一标识</param>
        /// <returns>活动兑换规则</returns>
        private WeChatGiftRule CreateRule(int billId, int vipType,string m_authId)
        {
            // GZID carries the rule id from the header row into the item query, and stays 0 when
            // no header is found.
            WeChatGiftRule re = null;
            int GZID = 0;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            System.Text.StringBuilder SqlBuf = new System.Text.StringBuilder();
            try
            {
                try
                {
                    // A failed open is wrapped on its own, before any SQL exists, so its exception
                    // carries no command text.
                    conn.Open();
                }
                catch (Exception e)
                {
                    throw new EVVONEX.Pub.MyDbException(e.Message, true);
                }
                try
                {
                    cmd.Parameters.Clear();
                    SqlBuf.Length = 0;
                    // The header query joins the bill to its store, to the per-card-type gift rows
                    // and to the card-type definition. The LEFT JOIN keeps a bill whose store is
                    // missing from WX_MDDY.
                    SqlBuf.Append(" select distinct A.MDID,B.MDMC,A.LJYXQ,A.BZ,C.HYKTYPE,D.HYKNAME,A.CLFS,A.GZID,A.JLBH_NEW  from WX_JFFLLPDYD A LEFT JOIN WX_MDDY B ON A.MDID=B.MDID,WX_JFFLLPGZ_LP_HYK C,HYKDEF D ");
                    // Sybase gets its old-style outer join operator for the store; other systems
                    // rely only on the LEFT JOIN in the FROM clause. Both variants append billId
                    // and vipType as integers straight into the SQL text.
                    if (DbUtils.GetDbSystemName(conn) == "SYBASE")
                    {
                        SqlBuf.Append(" where A.MDID*=B.MDID and A.GZID=C.GZID and C.HYKTYPE=D.HYKTYPE  and  A.JLBH =").Append(billId).
                                    Append(" and C.HYKTYPE=").Append(vipType);
                    }
                    else
                    {
                        SqlBuf.Append(" where A.GZID=C.GZID and C.HYKTYPE=D.HYKTYPE and  A.JLBH =").Append(billId).
                                    Append(" and C.HYKTYPE=").Append(vipType);
                    }
                    cmd.CommandText = SqlBuf.ToString();
					// Each statement is logged with the time before it runs, so the log shows the
					// last SQL attempted even when execution throws.
					CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n"); 
                    DbDataReader rd = cmd.ExecuteReader();

                    // Only the first row is used. With no ORDER BY, if several stores or rows
                    // match, the database chooses which one becomes the header.
                    if (rd.Read())
                    {
                        re = new WeChatGiftRule();
                        re.BillId = billId;
                        re.StoreId = DbUtils.GetInt(rd, 0);
                        re.StoreName = DbUtils.GetString(rd, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                        re.prizeValidDate = DbUtils.GetDateTime(rd, 2);
                        re.Note = DbUtils.GetString(rd, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 400);
                        re.vipType = DbUtils.GetInt(rd, 4);
                        re.vipTypeName = DbUtils.GetString(rd, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                        re.iCLFS = DbUtils.GetInt(rd, 6);
                        GZID = DbUtils.GetInt(rd, 7);
                        // Column 8 is JLBH_NEW; GetGiftRule compares it with its RefreshBillId
                        // argument on later lookups.
                        re.RefreshBillId = DbUtils.GetInt(rd, 8);
                        // The header reader is closed before the same command and connection run
                        // the item query.
                        rd.Close();
                        if (re.item == null)
                            re.item = new List<WeChatGiftRuleItem>();

                        cmd.Parameters.Clear();
                        SqlBuf.Length = 0;
                        // Column order matters: the loop below reads by index, from 0 (LPID) to 22
                        // (bj_wkc), and a.LPJF is aliased DHJF at index 2.
                        SqlBuf.Append("select a.LPID,b.LPMC,a.LPJF DHJF,c.XZCS_HY,c.XZCS_DAY_HY,c.XZCS,c.XZCS_DAY,c.WXZY,c.XZCS_HY_TS,c.XZCS_DAY_HY_TS,c.XZCS_TS,c.XZCS_DAY_TS,b.PIC_URL,b.IMG,b.LPJS,b.LPDJ,b.LPQC,b.LPJF,b.FHFS,b.YJJE,a.LPJE,a.BJ_PAY,b.bj_wkc ");
                        SqlBuf.Append(" from WX_JFFLLPGZ_LP_HYK a,HYK_JFFHLPXX b,WX_JFFLLPGZ_LP c ");
                        // Items are restricted to the rule id read from the header and to the
                        // header's card type, newest gift definition first by DJSJ descending. No
                        // rows leaves an empty, non-null item list.
                        SqlBuf.Append(" where a.LPID=b.LPID and a.GZID=c.GZID and a.LPID=c.LPID and a.HYKTYPE=").Append(re.vipType).
                                    Append(" and a.GZID = ").Append(GZID).Append("  order by b.DJSJ desc");
                        cmd.CommandText = SqlBuf.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n"); 
                        rd = cmd.ExecuteReader();
                        while (rd.Read())
                        {
                            // Each item is added to the list before its fields are filled, so an
                            // exception part way through leaves a half-filled item in the rule,
                            // but that rule is then never returned.
                            WeChatGiftRuleItem item = new WeChatGiftRuleItem();
                            re.item.Add(item);
                            item.GiftId = DbUtils.GetInt(rd, 0);
                            item.GiftName = DbUtils.GetString(rd, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                            // Index 2 is the per-card-type exchange cost a.LPJF, which is also
                            // copied into lpjfs below. GiftPoint (index 17) holds the gift's own
                            // b.LPJF.
                            item.exchangeCent = DbUtils.GetDouble(rd, 2);
                            item.LimitNumberOfSingleMember = DbUtils.GetInt(rd, 3);
                            item.LimitNumberOfSingleMemberEveryDay = DbUtils.GetInt(rd, 4);
                            item.LimitNumberOfOnePromotion = DbUtils.GetInt(rd, 5);
                            item.LimitNumberOfOnePromotionEveryDay = DbUtils.GetInt(rd, 6);
                            item.GiftNote = DbUtils.GetString(rd, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 400);
                            item.LimitSingleMemberNote = DbUtils.GetString(rd, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            item.LimitSingleMemberEveryDayNote = DbUtils.GetString(rd, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            item.LimitOnePromotionNote = DbUtils.GetString(rd, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            item.LimitOnePromotionEveryDayEveryDayNote = DbUtils.GetString(rd, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            // IMG (index 13) goes to image and PIC_URL (index 12) to Picture, and
                            // both pass through ImageMakeBuildWildeUrl.
                            item.image = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rd, 13));//缩小图
                            item.Picture = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rd, 12));//高清图
                            item.GiftJS = DbUtils.GetString(rd, 14, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            item.lpje = DbUtils.GetDouble(rd, 15);
                            // Every item inherits the header's validity date, since the item query
                            // does not select one.
                            item.prizeValidDate = re.prizeValidDate;
                            item.giftFullName = DbUtils.GetString(rd, 16, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            item.GiftPoint = DbUtils.GetDouble(rd, 17);
                            item.fhfs = DbUtils.GetDouble(rd, 18);
                            item.yjje = DbUtils.GetDouble(rd, 19);
                            // Same column as exchangeCent, so for a cost of 500 both fields hold
                            // 500.
                            item.lpjfs = DbUtils.GetDouble(rd, 2);
                            // lpjes takes a.LPJE, the per-card-type amount, while lpje above takes
                            // b.LPDJ from the gift table.
                            item.lpjes = DbUtils.GetDouble(rd,20 );
                            item.bjpay = DbUtils.GetInt(rd, 21);
                            item.bjwkc = DbUtils.GetInt(rd, 22);
                        }
                        rd.Close();
                        // Returning from inside the try still runs the finally below, so the
                        // connection is closed before the caller gets the rule.
                        return re;
                    }
                    rd.Close();
                }
                catch (Exception e)
                {
                    // The command text logged here is the header SQL or the item SQL, whichever
                    // was last assigned before the failure.
                    Log_Error.Error("积分换礼", "", new object[] { cmd.CommandText });
                    // An existing MyDbException, such as the one from a failed open, passes
                    // through unchanged; anything else is wrapped together with the command text.
                    if (e is EVVONEX.Pub.MyDbException)
                        throw e;
                    else
                        throw new EVVONEX.Pub.MyDbException(e.Message, cmd.CommandText);
                }
            }
            finally
            {
                // Runs on every exit path: found, not found, or thrown.
                conn.Close();
            }
            // Reached only when the header query returned no row.
            return null;
        }
        /// <summary>
        /// 创建活动规则
        /// 积分换礼
        /// </summary>
        /// <param name="billId">单据ID</param>
        /// <param name="vipType">会员类型ID</param>
        /// <param name="m_authId">平台返回的唯一标识</param>
        /// <param name="condition">礼品查询条件</param>
        /// <returns>活动兑换规则</returns>
        private WeChatGiftRule CreateRule2(int billId, int vipType, WeChatSeachGift condition, string m_authId)
        {
            // Same flow as CreateRule, but the item query here is filtered and sorted by
            // condition, and the database system picks one of three header SQL forms.
            WeChatGiftRule re = null;
            int GZID = 0;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            System.Text.StringBuilder SqlBuf = new System.Text.StringBuilder();
            try
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    throw new EVVONEX.Pub.MyDbException(e.Message, true);
                }
                try
                {

                    // The database name is asked for again in the ORACLE test below, so at most
                    // two calls are made here.
                    if (DbUtils.GetDbSystemName(conn) == "SYBASE")
                    {
                        SqlBuf.Append(" select distinct A.MDID,B.MDMC,A.LJYXQ,A.BZ,C.HYKTYPE,D.HYKNAME,A.CLFS,A.GZID,A.JLBH_NEW  from WX_JFFLLPDYD A,WX_MDDY B,WX_JFFLLPGZ_LP_HYK C,HYKDEF D ");
                        SqlBuf.Append(" where A.MDID*=B.MDID and A.GZID=C.GZID and C.HYKTYPE=D.HYKTYPE  and  A.JLBH =").Append(billId).
                                    Append(" and C.HYKTYPE=").Append(vipType);
                    }
                    else if (DbUtils.GetDbSystemName(conn) == "ORACLE")
                    {
                        // Oracle marks the outer join with (+) on the store side, which keeps
                        // bills that have no WX_MDDY row, as *= does on Sybase.
                        SqlBuf.Append(" select distinct A.MDID,B.MDMC,A.LJYXQ,A.BZ,C.HYKTYPE,D.HYKNAME,A.CLFS,A.GZID,A.JLBH_NEW  from WX_JFFLLPDYD A,WX_MDDY B,WX_JFFLLPGZ_LP_HYK C,HYKDEF D ");
                        SqlBuf.Append(" where A.MDID=B.MDID(+) and A.GZID=C.GZID and C.HYKTYPE=D.HYKTYPE and  A.JLBH =").Append(billId).
                                    Append(" and C.HYKTYPE=").Append(vipType);
                    }
                    else
                    {
                        // Any other system uses the ANSI LEFT JOIN in place of a comma join.
                        SqlBuf.Append(" select distinct A.MDID,B.MDMC,A.LJYXQ,A.BZ,C.HYKTYPE,D.HYKNAME,A.CLFS,A.GZID,A.JLBH_NEW  from WX_JFFLLPDYD A LEFT JOIN WX_MDDY B ON A.MDID=B.MDID,WX_JFFLLPGZ_LP_HYK C,HYKDEF D ");
                        SqlBuf.Append(" where  A.GZID=C.GZID and C.HYKTYPE=D.HYKTYPE and  A.JLBH =").Append(billId).
                                    Append(" and C.HYKTYPE=").Append(vipType);
                    }
                    cmd.CommandText = SqlBuf.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n"); 
                    DbDataReader rd = cmd.ExecuteReader();

                    // As in CreateRule, only the first header row is read.
                    if (rd.Read())
                    {
                        re = new WeChatGiftRule();
                        re.BillId = billId;
                        re.StoreId = DbUtils.GetInt(rd, 0);
                        re.StoreName = DbUtils.GetString(rd, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                        re.prizeValidDate = DbUtils.GetDateTime(rd, 2);
                        re.Note = DbUtils.GetString(rd, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 400);
                        re.vipType = DbUtils.GetInt(rd, 4);
                        re.vipTypeName = DbUtils.GetString(rd, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                        re.iCLFS = DbUtils.GetInt(rd, 6);
                        GZID = DbUtils.GetInt(rd, 7);
                        re.RefreshBillId = DbUtils.GetInt(rd, 8);
                        rd.Close();
                        if (re.item == null)
                            re.item = new List<WeChatGiftRuleItem>();

                        // Unlike CreateRule, the parameters are not cleared here; neither method
                        // adds any, because all values are written into the SQL text.
                        SqlBuf.Length = 0;
                        // The column list has 22 entries and stops at BJ_PAY (index 21), so bjwkc
                        // is not read and keeps whatever value a new WeChatGiftRuleItem gives it.
                        SqlBuf.Append("select distinct a.LPID,b.LPMC,a.LPJF DHJF,c.XZCS_HY,c.XZCS_DAY_HY,c.XZCS,c.XZCS_DAY,c.WXZY,c.XZCS_HY_TS,c.XZCS_DAY_HY_TS,c.XZCS_TS,c.XZCS_DAY_TS,b.PIC_URL,b.IMG,b.LPJS,b.LPDJ,b.LPQC,b.LPJF,b.FHFS,b.YJJE,a.LPJE,a.BJ_PAY ");
                        SqlBuf.Append(" from WX_JFFLLPGZ_LP_HYK a,HYK_JFFHLPXX b,WX_JFFLLPGZ_LP c ");
                        // DISTINCT and the extra b.lpid=c.lpid test keep one row per gift even
                        // when the joins would repeat it.
                        SqlBuf.Append(" where a.LPID=b.LPID and a.GZID=c.GZID and a.LPID=c.LPID and b.lpid=c.lpid and a.HYKTYPE=").Append(re.vipType).
                                    Append(" and a.GZID = ").Append(GZID);
                        // condition must not be null. A storeid of -1 or below means no store
                        // filter; 0 or above adds c.mdid equal to that value, so 0 filters for
                        // store 0 and is not treated as "all".
                        if (condition.storeid > -1)
                        {
                            SqlBuf.Append(" and c.mdid=").Append(condition.storeid);
                        }
                        SqlBuf.Append("  order by");
                        // Only jfsx equal to 2 sorts by points descending; any other value,
                        // including 0 or 1, sorts ascending.
                        if (condition.jfsx == 2)//积分降序
                        {
                            SqlBuf.Append(" a.lpjf desc");
                        }
                        else
                        {
                            SqlBuf.Append(" a.lpjf asc");
                        }
                        cmd.CommandText = SqlBuf.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        // The item reader reuses the same command, whose text now holds the
                        // filtered item SQL.
                        rd = cmd.ExecuteReader();
                        while (rd.Read())
                        {
                            WeChatGiftRuleItem item = new WeChatGiftRuleItem();
                            re.item.Add(item);
                            item.GiftId = DbUtils.GetInt(rd, 0);
                            item.GiftName = DbUtils.GetString(rd, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                            item.exchangeCent = DbUtils.GetDouble(rd, 2);
                            item.LimitNumberOfSingleMember = DbUtils.GetInt(rd, 3);
                            item.LimitNumberOfSingleMemberEveryDay = DbUtils.GetInt(rd, 4);
                            item.LimitNumberOfOnePromotion = DbUtils.GetInt(rd, 5);
                            item.LimitNumberOfOnePromotionEveryDay = DbUtils.GetInt(rd, 6);
                            item.GiftNote = DbUtils.GetString(rd, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 400);
                            item.LimitSingleMemberNote = DbUtils.GetString(rd, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            item.LimitSingleMemberEveryDayNote = DbUtils.GetString(rd, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            item.LimitOnePromotionNote = DbUtils.GetString(rd, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            item.LimitOnePromotionEveryDayEveryDayNote = DbUtils.GetString(rd, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            item.image = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rd, 13));
                            item.Picture = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rd, 12));
                            item.GiftJS = DbUtils.GetString(rd, 14, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            item.lpje = DbUtils.GetDouble(rd, 15);
                            item.prizeValidDate = re.prizeValidDate;
                            item.giftFullName = DbUtils.GetString(rd, 16, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            item.GiftPoint = DbUtils.GetDouble(rd, 17);
                            item.fhfs = DbUtils.GetDouble(rd, 18);
                            item.yjje = DbUtils.GetDouble(rd, 19);
                            item.lpjfs = DbUtils.GetDouble(rd, 2);
                            item.lpjes = DbUtils.GetDouble(rd, 20);
                            // bjpay is the last field set; the item query has no index 22.
                            item.bjpay = DbUtils.GetInt(rd, 21);
                        }
                        rd.Close();
                        return re;
                    }
                    rd.Close();
                }
                catch (Exception e)
                {
                    if (e is EVVONEX.Pub.MyDbException)
                        throw e;
                    else
                        throw new EVVONEX.Pub.MyDbException(e.Message, cmd.CommandText);
                }
            }
            finally
            {
                conn.Close();
            }
            return null;
        }
        /// <summary>
        /// 创建活动规则
        /// 积分换礼
        /// </summary>
        /// <param name="billId">单据ID</param>
        /// <param name="vipType">会员类型ID</param>
        /// <param name="m_authId">平台返回的唯一标识</param>
        /// <returns>活动兑换规则</returns>
        private WeChatGiftRule CreateRuleBMQ(int billId, int vipType,string m_authId)
        {
            WeChatGiftRule re = null;
            int GZID = 0;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            System.Text.StringBuilder SqlBuf = new System.Text.StringBuilder();
            try
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    throw new EVVONEX.Pub.MyDbException(e.Message, true);
                }
                try
                {
                    // Coupon headers come from WX_JFHLGZDY, joined to MDDY for the store name and
                    // to the item table by JLBH. The header selects no validity date, no CLFS and
                    // no refresh id, so those fields on the rule are left unset.
                    SqlBuf.Append(" select distinct A.MDID,B.MDMC,A.BZ,C.HYKTYPE,D.HYKNAME,A.JLBH  from WX_JFHLGZDY A LEFT JOIN MDDY B ON A.MDID=B.MDID,WX_JFHLGZDYITEM C,HYKDEF D ");
                    SqlBuf.Append(" where  A.JLBH=C.JLBH and C.HYKTYPE=D.HYKTYPE and   A.JLBH =").Append(billId).
                                Append(" and C.HYKTYPE=").Append(vipType);
                    cmd.CommandText = SqlBuf.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n"); 
                    DbDataReader rd = cmd.ExecuteReader();

                    if (rd.Read())
                    {
                        re = new WeChatGiftRule();
                        re.BillId = billId;
                        re.StoreId = DbUtils.GetInt(rd, 0);
                        re.StoreName = DbUtils.GetString(rd, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                        re.Note = DbUtils.GetString(rd, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 400);
                        re.vipType = DbUtils.GetInt(rd, 3);
                        re.vipTypeName = DbUtils.GetString(rd, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                        // Index 5 is A.JLBH, which the WHERE clause forces to equal billId, so
                        // GZID here is billId itself, e.g. 1207 for bill 1207.
                        GZID = DbUtils.GetInt(rd, 5);
                        rd.Close();
                        if (re.item == null)
                            re.item = new List<WeChatGiftRuleItem>();

                        SqlBuf.Length = 0;
                        // Limits and their notes come from the header table c, but the coupon id,
                        // name and cost come from the item and coupon definition tables. The loop
                        // reads indexes 0 to 12 in this order.
                        SqlBuf.Append("select a.BMQID,b.BMQMC,a.JF DHJF,c.XZCS_HY,c.XZCS_HY_T,c.XZCS,c.XZCS_R,c.XZTS_HY,c.XZTS_HY_T,c.XZTS,c.XZTS_R,b.PIC,b.LOGO ");
                        SqlBuf.Append(" from WX_JFHLGZDYITEM a,BMQDEF b,WX_JFHLGZDY c ");
                        // Items are matched on the bill number and card type and sorted by points
                        // cost a.JF, lowest first.
                        SqlBuf.Append(" where a.BMQID=b.BMQID and a.JLBH=c.JLBH and a.HYKTYPE=").Append(re.vipType).
                               Append(" and a.JLBH = ").Append(GZID).Append("  order by a.JF");
                        cmd.CommandText = SqlBuf.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n"); 
                        rd = cmd.ExecuteReader();
                        while (rd.Read())
                        {
                            WeChatGiftRuleItem item = new WeChatGiftRuleItem();
                            re.item.Add(item);
                            // Each coupon item carries the header's store id, which the gift
                            // loaders do not set on their items.
                            item.storId = re.StoreId;
                            item.GiftId = DbUtils.GetInt(rd, 0);
                            item.GiftName = DbUtils.GetString(rd, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                            item.exchangeCent = DbUtils.GetDouble(rd, 2);
                            item.LimitNumberOfSingleMember = DbUtils.GetInt(rd, 3);
                            item.LimitNumberOfSingleMemberEveryDay = DbUtils.GetInt(rd, 4);
                            item.LimitNumberOfOnePromotion = DbUtils.GetInt(rd, 5);
                            item.LimitNumberOfOnePromotionEveryDay = DbUtils.GetInt(rd, 6);
                            item.LimitSingleMemberNote = DbUtils.GetString(rd, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            item.LimitSingleMemberEveryDayNote = DbUtils.GetString(rd, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            item.LimitOnePromotionNote = DbUtils.GetString(rd, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            item.LimitOnePromotionEveryDayEveryDayNote = DbUtils.GetString(rd, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            // PIC (index 11) is stored raw in image without
                            // ImageMakeBuildWildeUrl, while LOGO (index 12) goes through it into
                            // Picture.
                            item.image = DbUtils.GetString(rd, 11);
                            item.Picture = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rd, 12));
                            // jflxid is set to 0 for every coupon item.
                            item.jflxid = 0;

                        }
                        rd.Close();
                        return re;
                    }
                    rd.Close();
                }
                catch (Exception e)
                {
                    if (e is EVVONEX.Pub.MyDbException)
                        throw e;
                    else
                        throw new EVVONEX.Pub.MyDbException(e.Message, cmd.CommandText);
                }
            }
            finally
            {
                conn.Close();
            }
            return null;
        }
        /// <summary>
        /// Header-only rules keyed by token and bill id alone, under their own lock.
        /// </summary>
        List<WeChatNormalGiftRule> NormalRuleList = new List<WeChatNormalGiftRule>();
        public WeChatNormalGiftRule GetNormalGiftRule(int billId, string m_authId)
        {
            // Like the other getters, it scans linearly and queries while still holding the lock.
            lock (NormalRuleList)
            {
                foreach (var rule in NormalRuleList)
                {
                    if (rule.m_authId == m_authId)
                    {
                        if (rule.BillId == billId)
                        {
                            return rule;
                        }
                    }
                }
                // A null result, such as for an unapproved bill, is not cached and is queried
                // again on the next call.
                var re = CreateNormalRule(billId, m_authId);
                if (re != null)
                {
                    re.m_authId = m_authId;
                    NormalRuleList.Add(re);
                }
                return re;
            }
        }
        /// <summary>
        /// 创建活动规则
        /// 积分换礼
        /// </summary>
        private WeChatNormalGiftRule CreateNormalRule(int billId,string m_authId)
        {
            WeChatNormalGiftRule re = null;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            System.Text.StringBuilder SqlBuf = new System.Text.StringBuilder();
            try
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    throw new EVVONEX.Pub.MyDbException(e.Message, true);
                }
                try
                {
                    // This join to MDDY is an inner join, so a bill whose store has no MDDY row
                    // returns null.
                    SqlBuf.Append(" select A.MDID,Y.MDMC,A.LJYXQ,A.BZ,A.CLFS  from WX_JFFLLPDYD A,MDDY Y ");
                    // Only bills with STATUS 2 are loaded; the other loaders in this class do not
                    // test STATUS.
                    SqlBuf.Append(" where A.MDID=Y.MDID and A.STATUS=2 and  A.JLBH =").Append(billId);
                    cmd.CommandText = SqlBuf.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n"); 
                    DbDataReader rd = cmd.ExecuteReader();

                    // No item list is built; the rule carries the store, validity date, note and
                    // CLFS from the header alone.
                    if (rd.Read())
                    {
                        re = new WeChatNormalGiftRule();
                        re.BillId = billId;
                        re.StoreId = DbUtils.GetInt(rd, 0);
                        re.StoreName = DbUtils.GetString(rd, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                        re.prizeValidDate = DbUtils.GetDateTime(rd, 2);
                        re.Note = DbUtils.GetString(rd, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 400);
                        re.iCLFS = DbUtils.GetInt(rd, 4);
                        rd.Close();
                        return re;
                    }
                    rd.Close();
                }
                catch (Exception e)
                {
                    if (e is EVVONEX.Pub.MyDbException)
                        throw e;
                    else
                        throw new EVVONEX.Pub.MyDbException(e.Message, cmd.CommandText);
                }
            }
            finally
            {
                conn.Close();
            }
            return null;
        }
        /// <summary>
        /// 创建活动规则
        /// 兑换换礼
        /// </summary>
        public WeChatGiftRule GetGiftChangeRule(int billId, int vipType,string m_authId)
        {
            // It shares RuleList and its lock with GetGiftRule, so the two getters see each
            // other's entries.
            lock (RuleList)
            {
                foreach (var rule in RuleList)
                {
                    if (rule.m_authId == m_authId)
                    {
                        // RefreshBillId is not compared here, so any cached rule for this token,
                        // bill and card type is returned, whatever its JLBH_NEW.
                        if (rule.BillId == billId && rule.vipType == vipType)
                        {
                            return rule;
                        }
                    }
                }
                // The rule is built by CreateRule, so it holds the same header and items that
                // GetGiftRule would load.
                var re = CreateRule(billId, vipType,m_authId);
                if (re != null)
                {
                    re.m_authId = m_authId;
                    RuleList.Add(re);
                }
                return re;
            }
        }
        /// <summary>
        /// 创建活动规则
        /// 兑换换礼
        /// </summary>
        private WeChatGiftRule CreateChangeRule(int billId, int vipType, string m_authId)
        {
            // A variant of CreateRule that loads only STATUS 2 bills, joins the store from MDDY,
            // and fills items without the shipping, payment or stock fields.
            WeChatGiftRule re = null;
            int GZID = 0;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            System.Text.StringBuilder SqlBuf = new System.Text.StringBuilder();
            try
            {
                try
                {
                    conn.Open();
                }
                catch (Exception e)
                {
                    throw new EVVONEX.Pub.MyDbException(e.Message, true);
                }
                try
                {
                    // The header reads only indexes 0 to 7, with no JLBH_NEW, so RefreshBillId on
                    // the resulting rule stays at its default.
                    SqlBuf.Append(" select distinct A.MDID,B.MDMC,A.LJYXQ,A.BZ,C.HYKTYPE,D.HYKNAME,A.CLFS,A.GZID  from WX_JFFLLPDYD A LEFT JOIN MDDY B ON A.MDID=B.MDID,WX_JFFLLPGZ_LP_HYK C,HYKDEF D ");
                    if (DbUtils.GetDbSystemName(conn) == "SYBASE")
                    {
                        // On Sybase, *= keeps a bill that has no store row; other systems rely on
                        // the LEFT JOIN above.
                        SqlBuf.Append(" where A.MDID*=B.MDID and A.GZID=C.GZID and C.HYKTYPE=D.HYKTYPE and A.STATUS=2 and  A.JLBH =").Append(billId).
                                    Append(" and C.HYKTYPE=").Append(vipType);
                    }
                    else
                    {
                        SqlBuf.Append(" where A.GZID=C.GZID and C.HYKTYPE=D.HYKTYPE and A.STATUS=2 and  A.JLBH =").Append(billId).
                                    Append(" and C.HYKTYPE=").Append(vipType);
                    }
                    cmd.CommandText = SqlBuf.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n"); 
                    DbDataReader rd = cmd.ExecuteReader();

                    if (rd.Read())
                    {
                        re = new WeChatGiftRule();
                        re.BillId = billId;
                        re.StoreId = DbUtils.GetInt(rd, 0);
                        re.StoreName = DbUtils.GetString(rd, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                        re.prizeValidDate = DbUtils.GetDateTime(rd, 2);
                        re.Note = DbUtils.GetString(rd, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 400);
                        re.vipType = DbUtils.GetInt(rd, 4);
                        re.vipTypeName = DbUtils.GetString(rd, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                        re.iCLFS = DbUtils.GetInt(rd, 6);
                        // Index 7 is A.GZID, the rule id used to select this rule's items.
                        GZID = DbUtils.GetInt(rd, 7);
                        rd.Close();
                        if (re.item == null)
                            re.item = new List<WeChatGiftRuleItem>();

                        SqlBuf.Length = 0;
                        // The column list ends at b.LPJF (index 17), so the loop below reads only
                        // indexes 0 to 17.
                        SqlBuf.Append("select a.LPID,b.LPMC,a.LPJF DHJF,c.XZCS_HY,c.XZCS_DAY_HY,c.XZCS,c.XZCS_DAY,c.WXZY,c.XZCS_HY_TS,c.XZCS_DAY_HY_TS,c.XZCS_TS,c.XZCS_DAY_TS,b.PIC_URL,b.IMG,b.LPJS,b.LPDJ,b.LPQC,b.LPJF ");
                        SqlBuf.Append(" from WX_JFFLLPGZ_LP_HYK a,HYK_JFFHLPXX b,WX_JFFLLPGZ_LP c ");
                        // Items are ordered by the per-card-type cost a.LPJF, lowest first.
                        SqlBuf.Append(" where a.LPID=b.LPID and a.GZID=c.GZID and a.LPID=c.LPID and a.HYKTYPE=").Append(re.vipType).
                               Append("and a.GZID = ").Append(GZID).Append("  order by a.LPJF");
                        cmd.CommandText = SqlBuf.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n"); 
                        rd = cmd.ExecuteReader();
                        while (rd.Read())
                        {
                            WeChatGiftRuleItem item = new WeChatGiftRuleItem();
                            re.item.Add(item);
                            item.GiftId = DbUtils.GetInt(rd, 0);
                            item.GiftName = DbUtils.GetString(rd, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                            item.exchangeCent = DbUtils.GetDouble(rd, 2);
                            item.LimitNumberOfSingleMember = DbUtils.GetInt(rd, 3);
                            item.LimitNumberOfSingleMemberEveryDay = DbUtils.GetInt(rd, 4);
                            item.LimitNumberOfOnePromotion = DbUtils.GetInt(rd, 5);
                            item.LimitNumberOfOnePromotionEveryDay = DbUtils.GetInt(rd, 6);
                            item.GiftNote = DbUtils.GetString(rd, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 400);
                            item.LimitSingleMemberNote = DbUtils.GetString(rd, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            item.LimitSingleMemberEveryDayNote = DbUtils.GetString(rd, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            item.LimitOnePromotionNote = DbUtils.GetString(rd, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            item.LimitOnePromotionEveryDayEveryDayNote = DbUtils.GetString(rd, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            item.image = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rd, 13));
                            item.Picture = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(rd, 12));
                            item.GiftJS = DbUtils.GetString(rd, 14, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            item.lpje = DbUtils.GetDouble(rd, 15);
                            item.prizeValidDate = re.prizeValidDate;
                            item.giftFullName = DbUtils.GetString(rd, 16, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            // fhfs, yjje, lpjfs, lpjes, bjpay and bjwkc are not set by this loader
                            // and keep the item's default values.
                            item.GiftPoint = DbUtils.GetDouble(rd, 17);
                        }
                        rd.Close();
                        return re;
                    }
                    rd.Close();
                }
                catch (Exception e)
                {
                    if (e is EVVONEX.Pub.MyDbException)
                        throw e;
                    else
                        throw new EVVONEX.Pub.MyDbException(e.Message, cmd.CommandText);
                }
            }
            finally
            {
                conn.Close();
            }
            return null;
        }
    }
}
