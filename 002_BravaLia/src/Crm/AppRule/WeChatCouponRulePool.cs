/*
 * Loads WeChat coupon bills from the CRMDB database on a cache miss. GetRule and GetRule2 each
 * look up their own list under that list's lock and stamp a newly loaded bill with the caller's
 * authorization id before adding it. The loaders read data in a fixed order: a header that joins
 * the bill to its rule, then the rule's coupon items joined with coupon and store tables, then one
 * detail query per item. CreateRuleBill then also reads the rule's group ids. Both loaders close
 * their connection in a finally block, and query errors surface as MyDbException carrying the
 * failing SQL.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;
using BravaLia.Crm.AppServer;

namespace BravaLia.Crm.AppRule
{
    /// <summary>
    /// Caches coupon bills per authorization and bill id. GetRule and GetRule2 keep separate lists,
    /// so a bill cached by GetRule2, which holds only one store's items and no vipGroupItems, is
    /// never returned by GetRule.
    /// </summary>
    public class WeChatCouponRulePool
    {
        /// <summary>
        /// Bills loaded by GetRule through CreateRuleBill. The list doubles as GetRule's lock, and
        /// nothing in this class removes entries.
        /// </summary>
        private List<WeChatCouponBill> RuleList = new List<WeChatCouponBill>();
        /// <summary>
        /// Bills loaded by GetRule2 through CreateRuleBill2, locked independently of RuleList, so a
        /// GetRule call and a GetRule2 call do not wait for each other.
        /// </summary>
        private List<WeChatCouponBill> RuleList2 = new List<WeChatCouponBill>();
        /// <summary>
        /// 获取确认发放的提交的微信优惠券账单详情
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="m_authId"></param>
        /// <returns></returns>
        public WeChatCouponBill GetRule(int billId, string m_authId)
        {
            // The lock covers the database load on a miss, so concurrent GetRule calls queue
            // behind one slow query.
            lock (RuleList)
            {
                // The first entry matching both the authorization id and the bill id is returned.
                // The same bill id cached under another authorization id is a separate entry.
                foreach (WeChatCouponBill rule in RuleList)
                {
                    if (rule.m_authId == m_authId)
                    {
                        if (rule.billId == billId)
                        {
                            return rule;
                        }
                    }
                }

                // The loader does not use m_authId. The authorization id is stamped on the bill
                // below, after loading.
                WeChatCouponBill info = CreateRuleBill(billId, m_authId); //获取
                // A null result, meaning no header row for this bill, is not cached, so a repeat
                // call queries again.
                if (info != null)
                {
                    // The authorization id must be set before the bill is added, because the
                    // lookup above matches on it.
                    info.m_authId = m_authId;
                    RuleList.Add(info);
                }

                return info;
            }
        }
        /// <summary>
        /// 获取确认发放的提交的微信优惠券账单详情  多向客户发放（发放单级）
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="m_authId"></param>
        /// <returns></returns>
        public WeChatCouponBill GetRule2(int billId, string m_authId)
        {
            // GetRule2 has the same cache lookup as GetRule on its own list, but on a miss it loads
            // through CreateRuleBill2, which reads only the bill's own store.
            lock (RuleList2)
            {
                foreach (WeChatCouponBill rule in RuleList2)
                {
                    if (rule.m_authId == m_authId)
                    {
                        if (rule.billId == billId)
                        {
                            return rule;
                        }
                    }
                }

                WeChatCouponBill info = CreateRuleBill2(billId, m_authId); //获取
                if (info != null)
                {
                    // As in GetRule, the authorization id is stamped only after a successful load,
                    // and a null result is not cached.
                    info.m_authId = m_authId;
                    RuleList2.Add(info);
                }

                return info;
            }
        }
        /// <summary>
        /// 获取微信优惠券账单

        /// </summary>
        /// <param name="billId">单据编号</param>
        private WeChatCouponBill CreateRuleBill(int billId, string m_authId)
        {
            // Returns null when the bill has no header row. Otherwise it returns a bill whose
            // ruleItems and vipGroupItems lists exist even when no rows were found. An item with n
            // detail rows costs one extra query, so a rule with 3 items runs 6 statements in
            // total.
            WeChatCouponBill returnRuleInfo = null;
            DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbCmd = dbConn.CreateCommand();

            StringBuilder builder = new StringBuilder();
            try
            {
                try
                {
                    dbConn.Open();
                }
                catch (Exception e)
                {
                    // An open failure is wrapped with the flag true and no SQL text, unlike query
                    // failures, which carry the command text from the catch below.
                    throw new EVVONEX.Pub.MyDbException(e.Message, true);
                }
                try
                {
                    //查询规则单主干
                    builder.Length = 0;
                    // Joins the bill to its rule through GZID. Only the first row is read, giving
                    // ruleId and the bill's content from the second selected column.
                    builder.Append(" select A.GZID,B.GZMC,B.NOTE from MOBILE_YHQDYD A,MOBILE_YHQGZ B");
                    builder.Append(" where A.GZID=B.GZID and A.JLBH=").Append(billId);

                    dbCmd.CommandText = builder.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    DbDataReader dbReader = dbCmd.ExecuteReader();
                    if (dbReader.Read())
                    {
                        returnRuleInfo = new WeChatCouponBill();
                        returnRuleInfo.billId = billId;//优惠券单据的单据编号
                        returnRuleInfo.ruleId = BravaLia.Pub.DbUtils.GetInt(dbReader, 0); //优惠券单据的规则单编号
                        returnRuleInfo.content = BravaLia.Pub.DbUtils.GetString(dbReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    }
                    dbReader.Close();
                    // Returning here still runs the finally block, which closes the connection.
                    if (returnRuleInfo == null)
                        return null;
                    //查询规则单明细

                    if (returnRuleInfo.ruleItems == null) returnRuleInfo.ruleItems = new List<WeChatCouponBillItems>();
                    // Selects every coupon item of the rule. Column indexes in the loop follow
                    // this select list, so adding or reordering columns means updating every
                    // GetInt and GetString index.
                    builder.Length = 0;
                    builder.Append(" select a.MDID,a.YHQID,a.SYJSRQ,b.YHQMC,c.MDMC,a.XZCS,a.XZTS,a.XZCS_HY,a.XZTS_HY ");
                    builder.Append(" ,a.XZCS_DAY,a.XZTS_DAY,a.XZCS_DAYHY,a.XZTS_DAYHY,a.WXZY,a.IMG,a.ENDTIME,a.SHOWNAME ");
                    // Because of the inner joins, an item appears only if its store is present in
                    // WX_MDDY and its coupon is present in YHQDEF.
                    builder.Append("  from MOBILE_YHQGZTEM a,YHQDEF b,WX_MDDY c");
                    builder.Append(" where  a.MDID=c.MDID and a.YHQID=b.YHQID ");
                    builder.Append(" and a.GZID = ").Append(returnRuleInfo.ruleId);
                    dbCmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    dbReader = dbCmd.ExecuteReader();
                    // Items are added in the order the database returns them, since this statement
                    // has no ORDER BY.
                    while (dbReader.Read())
                    {
                        WeChatCouponBillItems itemInfo = new WeChatCouponBillItems();
                        returnRuleInfo.ruleItems.Add(itemInfo);                       
                        itemInfo.ruleId = returnRuleInfo.ruleId;
                        itemInfo.billId = billId;
                        // storeId and couponId are the keys that the per-item detail query further
                        // down filters on.
                        itemInfo.storeId = BravaLia.Pub.DbUtils.GetInt(dbReader, 0);
                        itemInfo.couponId = BravaLia.Pub.DbUtils.GetInt(dbReader, 1);
                        itemInfo.validDate = BravaLia.Pub.DbUtils.GetDateTime(dbReader, 2);
                        itemInfo.couponName = BravaLia.Pub.DbUtils.GetString(dbReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);   // 优惠名称
                        itemInfo.storeName = BravaLia.Pub.DbUtils.GetString(dbReader, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);   // 门店名称
                        // content is read from index 13, the WXZY column, before the limit fields,
                        // even though it sits later in the select list.
                        itemInfo.content = BravaLia.Pub.DbUtils.GetString(dbReader, 13, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 300);    //优惠券文字介绍

                        // The limit fields pair up by index: 5 and 6, 7 and 8, 9 and 10, 11 and
                        // 12, following XZCS with XZTS, then the _HY, _DAY and _DAYHY variants.
                        itemInfo.limitNumber = BravaLia.Pub.DbUtils.GetInt(dbReader, 5);
                        itemInfo.limitNote = BravaLia.Pub.DbUtils.GetString(dbReader, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 300);                        // 权限限制描述
                        itemInfo.limitNumberOfSingleMember = BravaLia.Pub.DbUtils.GetInt(dbReader, 7);
                        itemInfo.limitNoteOfSingleMember = BravaLia.Pub.DbUtils.GetString(dbReader, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 300);// 单个会员权限限制描述
                        itemInfo.dayOfLimitNumber = BravaLia.Pub.DbUtils.GetInt(dbReader, 9);
                        itemInfo.dayOfLimitNote = BravaLia.Pub.DbUtils.GetString(dbReader, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 300);                        // 权限限制描述
                        itemInfo.dayOfLimitNumberOfSingleMember = BravaLia.Pub.DbUtils.GetInt(dbReader, 11);
                        itemInfo.dayOfLimitNoteOfSingleMember = BravaLia.Pub.DbUtils.GetString(dbReader, 12, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 300);// 单个会员权限限制描述

                        // The stored image value is passed through ImageMakeBuildWildeUrl, and the
                        // empty-string check below is made on the result of that call.
                        itemInfo.couponImg = CrmPubUtils.ImageMakeBuildWildeUrl(BravaLia.Pub.DbUtils.GetString(dbReader, 14, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));//优惠券图片
                        // An empty image result is replaced by a fixed relative logo path, so
                        // couponImg is not left empty.
                        if (itemInfo.couponImg == "")
                        {
                            itemInfo.couponImg = "../image/logo/logo_06.png";
                        }
                        itemInfo.endDate =BravaLia.Pub.DbUtils.GetDateTime(dbReader, 15);
                        itemInfo.showName =BravaLia.Pub.DbUtils.GetString(dbReader, 16, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);// 券的名称
                    }
                    dbReader.Close();
                    // Runs one query per item, reusing the same command. Each reader is closed
                    // before the next item's query runs.
                    for (int i = 0; i <returnRuleInfo.ruleItems.Count; i++)
                    {
                        // Every item gets an item list, so consumers see an empty list rather than
                        // null when an item has no detail rows.
                        if (returnRuleInfo.ruleItems[i].item == null) 
                            returnRuleInfo.ruleItems[i].item = new List<WeChatCouponBillItemDetail>();
                        builder.Length = 0;
                        builder.Append(" select JE,HYKTYPE ");
                        builder.Append("  from MOBILE_YHQGZITEM_YHQ");
                        builder.Append(" where GZID = ").Append(returnRuleInfo.ruleId);
                        // Detail rows are matched on rule, store and coupon together. Two items
                        // that share a store and a coupon under the same rule would therefore
                        // receive the same rows.
                        builder.Append(" and MDID=").Append(returnRuleInfo.ruleItems[i].storeId);
                        builder.Append(" and YHQID=").Append(returnRuleInfo.ruleItems[i].couponId);
                        dbCmd.CommandText = builder.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                        dbReader = dbCmd.ExecuteReader();
                        while (dbReader.Read())
                        {
                            WeChatCouponBillItemDetail itemDetailInfo = new WeChatCouponBillItemDetail();
                            returnRuleInfo.ruleItems[i].item.Add(itemDetailInfo);
                            // couponMoney comes from JE and vipType from HYKTYPE, so one item can
                            // hold a separate amount for each card type.
                            itemDetailInfo.couponMoney = BravaLia.Pub.DbUtils.GetDouble(dbReader, 0);
                            itemDetailInfo.vipType = BravaLia.Pub.DbUtils.GetInt(dbReader, 1);
                        }
                        dbReader.Close();
                    }

                    // vipGroupItems is created even when the rule has no group rows. GRPID values
                    // are appended in the order they are read.
                    if (returnRuleInfo.vipGroupItems == null)
                        returnRuleInfo.vipGroupItems = new List<int>();
                    builder.Length = 0;
                    builder.Append(" select GRPID ");
                    builder.Append("  from MOBILE_YHQGZ_GROUP");
                    builder.Append(" where GZID = ").Append(returnRuleInfo.ruleId);
                    dbCmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    dbReader = dbCmd.ExecuteReader();
                    while (dbReader.Read())
                    {
                        returnRuleInfo.vipGroupItems.Add(BravaLia.Pub.DbUtils.GetInt(dbReader, 0));
                    }
                    dbReader.Close();

                    return returnRuleInfo;
                }
                catch (Exception e)
                {
                    // A MyDbException is thrown again unchanged, and other exceptions are wrapped
                    // with the current command text.
                    if (e is EVVONEX.Pub.MyDbException)
                        throw e;
                    throw new EVVONEX.Pub.MyDbException(e.Message, dbCmd.CommandText);
                }
            }
            finally
            {
                // Closes the connection on every exit path, including the early null return.
                dbConn.Close();
            }
            return null;
        }
        /// <summary>
        /// 获取微信优惠券账单多向客户发放（单据级）
        /// </summary>
        /// <param name="billId">单据编号</param>
        private WeChatCouponBill CreateRuleBill2(int billId, string m_authId)
        {
            // MDID holds the bill's own store, read from the header, and it restricts the item
            // query to that single store.
            WeChatCouponBill returnRuleInfo = null;
            int MDID = 0;
            DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbCmd = dbConn.CreateCommand();
            StringBuilder builder = new StringBuilder();
            try
            {
                try
                {
                    dbConn.Open();
                }
                catch (Exception e)
                {
                    throw new EVVONEX.Pub.MyDbException(e.Message, true);
                }
                try
                {                   //查询规则单主干
                    builder.Length = 0;
                    // This header query also selects A.MDID, which is column 3, the bill's own
                    // store.
                    builder.Append(" select A.GZID,B.GZMC,B.NOTE,A.MDID from MOBILE_YHQDYD A,MOBILE_YHQGZ B");
                    builder.Append(" where A.GZID=B.GZID and A.JLBH=").Append(billId);

                    dbCmd.CommandText = builder.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    DbDataReader dbReader = dbCmd.ExecuteReader();
                    if (dbReader.Read())
                    {
                        returnRuleInfo = new WeChatCouponBill();
                        returnRuleInfo.billId = billId;//优惠券单据的单据编号
                        returnRuleInfo.ruleId = BravaLia.Pub.DbUtils.GetInt(dbReader, 0); //优惠券单据的规则单编号
                        returnRuleInfo.content = BravaLia.Pub.DbUtils.GetString(dbReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        MDID = BravaLia.Pub.DbUtils.GetInt(dbReader, 3);
                    }
                    dbReader.Close();
                    if (returnRuleInfo == null)
                        return null;
                    //查询规则单明细

                    if (returnRuleInfo.ruleItems == null) returnRuleInfo.ruleItems = new List<WeChatCouponBillItems>();
                    builder.Length = 0;
                    builder.Append(" select a.MDID,a.YHQID,a.SYJSRQ,b.YHQMC,c.MDMC,a.XZCS,a.XZTS,a.XZCS_HY,a.XZTS_HY ");
                    builder.Append(" ,a.XZCS_DAY,a.XZTS_DAY,a.XZCS_DAYHY,a.XZTS_DAYHY,a.WXZY,a.IMG,a.ENDTIME,a.SHOWNAME ");
                    // Items are joined against MDDY here, whereas CreateRuleBill joins WX_MDDY.
                    builder.Append("  from MOBILE_YHQGZTEM a,YHQDEF b,MDDY c");
                    builder.Append(" where  a.MDID=c.MDID and a.YHQID=b.YHQID ");
                    builder.Append(" and a.GZID = ").Append(returnRuleInfo.ruleId);
                    // Only items for the bill's store are read. With the example of a bill on
                    // store 8, rule items for stores 8 and 9 give just the store 8 item.
                    builder.Append(" and a.MDID=").Append(MDID);
                    dbCmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    dbReader = dbCmd.ExecuteReader();
                    while (dbReader.Read())
                    {
                        WeChatCouponBillItems itemInfo = new WeChatCouponBillItems();
                        returnRuleInfo.ruleItems.Add(itemInfo);
                        itemInfo.ruleId = returnRuleInfo.ruleId;
                        itemInfo.billId = billId;
                        itemInfo.storeId = BravaLia.Pub.DbUtils.GetInt(dbReader, 0);
                        itemInfo.couponId = BravaLia.Pub.DbUtils.GetInt(dbReader, 1);
                        itemInfo.validDate = BravaLia.Pub.DbUtils.GetDateTime(dbReader, 2);
                        itemInfo.couponName = BravaLia.Pub.DbUtils.GetString(dbReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);   // 优惠名称
                        itemInfo.storeName = BravaLia.Pub.DbUtils.GetString(dbReader, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);   // 门店名称
                        itemInfo.content = BravaLia.Pub.DbUtils.GetString(dbReader, 13, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 300);    //优惠券文字介绍
                        itemInfo.limitNumber = BravaLia.Pub.DbUtils.GetInt(dbReader, 5);
                        itemInfo.limitNote = BravaLia.Pub.DbUtils.GetString(dbReader, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 300);                        // 权限限制描述
                        itemInfo.limitNumberOfSingleMember = BravaLia.Pub.DbUtils.GetInt(dbReader, 7);
                        itemInfo.limitNoteOfSingleMember = BravaLia.Pub.DbUtils.GetString(dbReader, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 300);// 单个会员权限限制描述
                        itemInfo.dayOfLimitNumber = BravaLia.Pub.DbUtils.GetInt(dbReader, 9);
                        itemInfo.dayOfLimitNote = BravaLia.Pub.DbUtils.GetString(dbReader, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 300);                        // 权限限制描述
                        itemInfo.dayOfLimitNumberOfSingleMember = BravaLia.Pub.DbUtils.GetInt(dbReader, 11);
                        itemInfo.dayOfLimitNoteOfSingleMember = BravaLia.Pub.DbUtils.GetString(dbReader, 12, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 300);// 单个会员权限限制描述

                        // The image column is stored as read, without ImageMakeBuildWildeUrl, and
                        // only the empty-string fallback below is applied.
                        itemInfo.couponImg = BravaLia.Pub.DbUtils.GetString(dbReader, 14, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);//优惠券图片
                        if (itemInfo.couponImg == "")
                        {
                            itemInfo.couponImg = "../image/logo/logo_06.png";
                        }
                        itemInfo.endDate =BravaLia.Pub.DbUtils.GetDateTime(dbReader, 15);
                        itemInfo.showName =BravaLia.Pub.DbUtils.GetString(dbReader, 16, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);// 券的名称
                    }
                    dbReader.Close();
                    // Detail rows are loaded exactly as in CreateRuleBill, one query per item
                    // filtered by rule, store and coupon.
                    for (int i = 0; i < returnRuleInfo.ruleItems.Count; i++)
                    {
                        if (returnRuleInfo.ruleItems[i].item == null)
                            returnRuleInfo.ruleItems[i].item = new List<WeChatCouponBillItemDetail>();
                        builder.Length = 0;
                        builder.Append(" select JE,HYKTYPE ");
                        builder.Append("  from MOBILE_YHQGZITEM_YHQ");
                        builder.Append(" where GZID = ").Append(returnRuleInfo.ruleId);
                        builder.Append(" and MDID=").Append(returnRuleInfo.ruleItems[i].storeId);
                        builder.Append(" and YHQID=").Append(returnRuleInfo.ruleItems[i].couponId);
                        dbCmd.CommandText = builder.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                        dbReader = dbCmd.ExecuteReader();
                        while (dbReader.Read())
                        {
                            WeChatCouponBillItemDetail itemDetailInfo = new WeChatCouponBillItemDetail();
                            returnRuleInfo.ruleItems[i].item.Add(itemDetailInfo);
                            itemDetailInfo.couponMoney = BravaLia.Pub.DbUtils.GetDouble(dbReader, 0);
                            itemDetailInfo.vipType = BravaLia.Pub.DbUtils.GetInt(dbReader, 1);
                        }
                        dbReader.Close();
                    }
                    // The bill is returned without the group query, so its vipGroupItems keeps
                    // whatever value a new WeChatCouponBill starts with.
                    return returnRuleInfo;
                }
                catch (Exception e)
                {
                    // Error wrapping matches CreateRuleBill: a MyDbException passes through, and
                    // other exceptions carry the failing SQL.
                    if (e is EVVONEX.Pub.MyDbException)
                        throw e;
                    throw new EVVONEX.Pub.MyDbException(e.Message, dbCmd.CommandText);
                }
            }
            finally
            {
                // Closes the connection on every exit path.
                dbConn.Close();
            }
            return null;
        }
    }
}
