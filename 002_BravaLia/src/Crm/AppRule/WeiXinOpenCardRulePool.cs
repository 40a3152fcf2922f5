/*
 * Loads a WeChat card-opening rule bill from the CRMDB database and caches it per authorization id
 * and bill id. GetRule searches the cache under a lock and, on a miss, calls CreateRule, which
 * reads the bill header and then its item rows on one connection. A bill with no matching header
 * is returned as null and is not cached.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;
using BravaLia.Crm.AppServer;

namespace BravaLia.Crm.AppRule
{
    public class WeiXinOpenCardRulePool
    {
        /// <summary>
        /// Cached bills, locked on the list itself. Entries are only added here and never removed.
        /// </summary>
        private List<WeiXinOpenCardRuleBill> ruleList = new List<WeiXinOpenCardRuleBill>();
        /// <summary>
        /// 获取确认发放的提交的discountBill券账单详情
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="m_authId"></param>
        /// <returns></returns>
        public WeiXinOpenCardRuleBill GetRule(int billId, string m_authId)
        {
            // The lock is held across CreateRule's database queries, so concurrent callers wait
            // for a load in progress.
            lock (ruleList)
            {
                foreach (WeiXinOpenCardRuleBill rule in ruleList)
                {
                    if (rule.m_authId == m_authId)
                    {
                        if (rule.billId == billId)
                        {
                            return rule;
                        }
                    }
                }

                // A bill is loaded on a miss and stamped with the authorization id afterwards,
                // because the cache lookup matches on that id.
                WeiXinOpenCardRuleBill info = CreateRule(billId, m_authId);
                if (info != null)
                {
                    info.m_authId = m_authId;
                    ruleList.Add(info);
                }

                return info;
            }
        }
        /// <summary>
        /// 获取微信开卡规则单

        /// </summary>
        /// <param name="billId">单据编号</param>
        private WeiXinOpenCardRuleBill CreateRule(int billId, string m_authId)
        {
            // Returns null when no header qualifies. Otherwise it returns the header fields plus
            // one item per item row, and the finally block closes the connection either way.
            WeiXinOpenCardRuleBill returnRuleInfo = null;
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
                {
                    //查询规则单主干
                    builder.Append("select KSRQ,JSRQ,ZY,XZSL,LJYXQ from MOBILE_CARD_LPFFGZ where STATUS=2 and JLBH = ")
                        .Append(billId);

                    // Only a header with STATUS=2 is read, so a bill with any other status yields
                    // null and stays out of the cache.
                    dbCmd.CommandText = builder.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    DbDataReader dbReader = dbCmd.ExecuteReader();
                    if (dbReader.Read())
                    {
                        returnRuleInfo = new WeiXinOpenCardRuleBill();
                        returnRuleInfo.billId = billId;
                        returnRuleInfo.beginTime = BravaLia.Pub.DbUtils.GetDateTime(dbReader, 0);
                        returnRuleInfo.endTime = BravaLia.Pub.DbUtils.GetDateTime(dbReader, 1);
                        returnRuleInfo.billNote = BravaLia.Pub.DbUtils.GetString(dbReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        returnRuleInfo.limitNumber = BravaLia.Pub.DbUtils.GetInt(dbReader, 3);
                        returnRuleInfo.prizeValidDate = BravaLia.Pub.DbUtils.GetDateTime(dbReader, 4);
                    }
                    dbReader.Close();
                    // Returning here still runs the finally block, which closes the connection.
                    if (returnRuleInfo == null)
                        return null;

                    //查询规则单明细
                    builder.Length = 0;
                    builder.Append("select LBID,HYKTYPE from MOBILE_CARD_LPFFGZITEM where JLBH = ")
                        .Append(billId);

                    dbCmd.CommandText = builder.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    dbReader = dbCmd.ExecuteReader();
                    // The item list is created on the first row, so item stays null for a bill
                    // with no item rows.
                    while (dbReader.Read())
                    {
                        if (returnRuleInfo.item == null) returnRuleInfo.item = new List<WeiXinOpenCardRuleBillItem>();

                        WeiXinOpenCardRuleBillItem itemInfo = new WeiXinOpenCardRuleBillItem();
                        returnRuleInfo.item.Add(itemInfo);
                        // vipType reads column 1, HYKTYPE, and giftGroupId reads column 0, LBID,
                        // regardless of the order the assignments appear in.
                        itemInfo.vipType = BravaLia.Pub.DbUtils.GetInt(dbReader, 1);
                        itemInfo.giftGroupId = BravaLia.Pub.DbUtils.GetInt(dbReader, 0);
                    }
                    dbReader.Close();

                    return returnRuleInfo;
                }
                catch (Exception e)
                {
                    // A MyDbException is thrown again unchanged, and other exceptions are wrapped
                    // with the command text that failed.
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
