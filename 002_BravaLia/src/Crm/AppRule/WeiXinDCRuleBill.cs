/*
 * Models a survey rule: a header, a gift list, and pages of questions, each question with its
 * answer options. A pool caches rules loaded from the CRM database. GetRule searches the in-memory
 * RuleList under a lock by auth id and bill id. On a miss it calls CreateRule, which reads the
 * header from MOBILE_DCDYD, then the pages, then each page's questions, then each question's
 * options, filling the nested lists in that order. Loaded rules stay in the pool for its lifetime;
 * an id with no matching row yields null and is not cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization; 

namespace BravaLia.Crm.AppRule
{
    /// <summary>
    /// 微会员_调查表类。
    /// </summary>
    public class WeiXinDCRuleBill
    {
        /// <summary>
        /// 基本规则ID
        /// </summary>
        public int BillId = 0;
        /// <summary>
        /// 开发商编码
        /// </summary>
        public string m_authId = string.Empty;
        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime BeginTime = DateTime.MinValue;
        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime EndTime = DateTime.MinValue;
        /// <summary>
        /// 标题
        /// </summary>
        public string BillSubject = string.Empty;
        /// <summary>
        /// 备注
        /// </summary>
        public string BillNote = string.Empty;
        /// <summary>
        /// 限制次数
        /// </summary>
        public int LimitNumber = 0;
        /// <summary>
        /// 调查表门店
        /// </summary>
        public int StoreId = 0;
        public int isSendGift = 0;
        /// <summary>
        /// 奖励有效期
        /// </summary>
        public DateTime PrizeValidDate = DateTime.MaxValue;
        /// <summary>
        /// 礼品列表
        /// </summary>
        public List<WeiXinDCRuleBill_Gift> GiftItem = null;
        /// <summary>
        /// 调查表列表
        /// </summary>
        public List<WeiXinDCRuleBill_Page> AskItem = null;
        /// <summary>
        /// 调查表结束备注
        /// </summary>
        public string finishNote = string.Empty;
        /// <summary>
        /// 礼品组
        /// </summary>
        public int iGiftGroupId = 0;
        
    }

    public class WeiXinDCRuleBill_Gift
    {
        public int GiftType = 0;
        public int GiftId = 0;
        public DateTime CouponValidDate = DateTime.MinValue;
        public double CouponMoney = 0;
       
    }
    /// <summary>
    /// One survey page; CreateRule fills item with its questions ordered by ID.
    /// </summary>
    public class WeiXinDCRuleBill_Page
    {
        public int Pageid = 0;
        public string PageName = string.Empty;
        public List<WeiXinDCRuleBill_PageItem> item = null;
    }

    public class WeiXinDCRuleBill_PageItem
    {
        public int AskId = 0;
        public int IsSingle = 0;
        /// <summary>
        /// A 1-based sequence number that CreateRule assigns across all pages of a rule and does
        /// not reset per page. For example, two questions on page 1 and three on page 2 get Inx 1
        /// and 2, then 3 to 5.
        /// </summary>
        public int Inx = 0;
        public string AskName = string.Empty;
        public List<WeiXinDcRuleItemDeatil> detail = null;

    }
    /// <summary>
    /// One answer option of a question, read from MOBILE_DCNRDEF_ITEM.
    /// </summary>
    public class WeiXinDcRuleItemDeatil
    {
        public string ContentName = string.Empty;
        public int ContentId = 0;
    }

	/// <summary>
	/// RuleList is per instance and also serves as the lock object, so only callers that share the
	/// same pool instance are serialized and share cached rules.
	/// </summary>
	public class WeiXinDCRulePool
	{
		/// <summary>
		/// 根据调查表规则ID获取调查表规则
		/// </summary>
        public WeiXinDCRuleBill GetRule(int ruleID, string m_authId)
		{
			// The lock is held through CreateRule, so concurrent misses for the same id wait
			// rather than each adding a copy. It also means lookups of other rules block during
			// the database read.
			lock (RuleList)
			{
				// 在规则池中找规则
                foreach (WeiXinDCRuleBill rule in RuleList)
				{
                    // Both the auth id and the bill id must match, so the same BillId requested
                    // under two auth ids is loaded and cached as two separate entries.
                    if (rule.m_authId == m_authId) {
                        if (rule.BillId == ruleID)
                        {
                            return rule;
                        }
                    }
				}
                // 从数据库创建一个规则并加入规则池
                WeiXinDCRuleBill BillRule = CreateRule(ruleID, m_authId);
                // A null result, meaning no row with STATUS=2 for that JLBH, is not added, so
                // every later call for that id queries the database again.
                if (BillRule != null)
				{
                    // CreateRule does not set m_authId, so the caller's value is stamped here;
                    // later lookups match on it.
                    BillRule.m_authId = m_authId;
                    RuleList.Add(BillRule);
				}
                // 返回新建的规则
                return BillRule;
			}
		}

		/// <summary>
		///  创建调查表规则
		/// </summary>
		/// <param name="billId">规则ID</param>
        private WeiXinDCRuleBill CreateRule(int billId, string m_authId)
        {

            WeiXinDCRuleBill Rule = null;
			// The connection is obtained by name from DbConnManager and closed in the finally
			// block whether loading succeeds, finds nothing, or throws.
			System.Data.Common.DbConnection dbConn = BravaLia.Crm.AppServer.DbConnManager.GetDbConnection("CRMDB");
			System.Data.Common.DbCommand dbComm = dbConn.CreateCommand();
			System.Text.StringBuilder sbSql = new System.Text.StringBuilder();

			try
			{
				// An Open failure is wrapped in MyDbException here. The outer catch rethrows
				// MyDbException as is, so the error is not wrapped a second time.
				try
				{
					dbConn.Open();
				}
				catch (Exception ex)
				{
					throw new EVVONEX.Pub.MyDbException(ex.Message, true);
				}
                // Only header rows with STATUS=2 are read. billId is an int appended as text, and
                // the same builder is reused for every later query.
                sbSql.Append("select KSRQ,JSRQ,DCZT,ZY,XZSL,LJYXQ,FINISHNOTE,LBID from MOBILE_DCDYD where STATUS=2 and JLBH = ").Append(billId);
				dbComm.CommandText = sbSql.ToString();
				BravaLia.Crm.AppServer.CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + 
				"\r\n SQL=" + dbComm.CommandText + "\r\n");
				System.Data.Common.DbDataReader dbReader = dbComm.ExecuteReader();
                // Only the first row is used. If there is none, control skips to the reader close
                // below and the method returns null.
                if (dbReader.Read())
				{
                    Rule = new WeiXinDCRuleBill();
                    Rule.BillId = billId;
                    Rule.BeginTime = BravaLia.Pub.DbUtils.GetDateTime(dbReader, 0);
                    Rule.EndTime = BravaLia.Pub.DbUtils.GetDateTime(dbReader, 1);
                    // GetString takes the DbCharSetIsNotChinese flag from config plus a per-column
                    // length argument: 60, 100 and 200 in this method.
                    Rule.BillSubject = BravaLia.Pub.DbUtils.GetString(dbReader, 2, BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                    Rule.BillNote = BravaLia.Pub.DbUtils.GetString(dbReader, 3, BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                    Rule.LimitNumber = BravaLia.Pub.DbUtils.GetInt(dbReader, 4);
                    Rule.PrizeValidDate = BravaLia.Pub.DbUtils.GetDateTime(dbReader, 5);
                    Rule.finishNote = BravaLia.Pub.DbUtils.GetString(dbReader, 6, BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    Rule.iGiftGroupId = BravaLia.Pub.DbUtils.GetInt(dbReader, 7);

                    // The reader must be closed before dbComm runs its next query, because one
                    // command and connection execute all queries in sequence.
                    dbReader.Close();
                    if (Rule.AskItem == null)
                        Rule.AskItem = new List<WeiXinDCRuleBill_Page>();
                    // Setting Length to 0 clears the builder so the next query text starts empty.
                    sbSql.Length = 0;
                    sbSql.Append("select PAGE_ID,PAGE_NAME from MOBILE_DCDYDITEM where JLBH = ").Append(billId).Append(" order by PAGE_ID");

                    dbComm.CommandText = sbSql.ToString();
                    BravaLia.Crm.AppServer.CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() +
                    "\r\n SQL=" + dbComm.CommandText + "\r\n");
                    dbReader = dbComm.ExecuteReader();
                    while (dbReader.Read())
                    {
                        WeiXinDCRuleBill_Page ask = new WeiXinDCRuleBill_Page();
                        // The page is added before its fields are set; since it is the same
                        // object, the later assignments show in the list.
                        Rule.AskItem.Add(ask);
                        ask.Pageid = BravaLia.Pub.DbUtils.GetInt(dbReader, 0);
                        ask.PageName = BravaLia.Pub.DbUtils.GetString(dbReader, 1, BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60); 
                    }
                    dbReader.Close();
                    // A single counter shared by all pages, giving each question its rule-wide
                    // Inx.
                    int inx = 1;
                    // AskItem is non-null at this point; when no pages were read, Count is 0 and
                    // no question queries run.
                    if (Rule.AskItem != null && Rule.AskItem.Count>0)
                    {
                        for (int i = 0; i < Rule.AskItem.Count; i++)
                        {
                            if (Rule.AskItem[i].item == null)
                            Rule.AskItem[i].item = new List<WeiXinDCRuleBill_PageItem>();
                            sbSql.Length = 0;
                            // Questions are read by joining MOBILE_DCDYDITEM_TM to MOBILE_DCNRDEF
                            // on ID, filtered by page and bill id. This is one query per page.
                            sbSql.Append(" select a.ID,a.BJ_TYPE,b.MC from MOBILE_DCDYDITEM_TM a,MOBILE_DCNRDEF b where a.ID=b.ID");
                            sbSql.Append("  and a.PAGE_ID =").Append(Rule.AskItem[i].Pageid).Append(" and a.JLBH = ").Append(billId).Append(" order by ID");
                            dbComm.CommandText = sbSql.ToString();
                            BravaLia.Crm.AppServer.CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() +
                            "\r\n SQL=" + dbComm.CommandText + "\r\n");
                            dbReader = dbComm.ExecuteReader();
                            while (dbReader.Read())
                            {
                                WeiXinDCRuleBill_PageItem item = new WeiXinDCRuleBill_PageItem();
                                Rule.AskItem[i].item.Add(item);
                                item.AskId = BravaLia.Pub.DbUtils.GetInt(dbReader, 0);
                                // IsSingle is taken as the raw BJ_TYPE value.
                                item.IsSingle = BravaLia.Pub.DbUtils.GetInt(dbReader, 1);
                                item.AskName = BravaLia.Pub.DbUtils.GetString(dbReader, 2, BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                                item.Inx = inx++;


                            }
                            dbReader.Close();
                            // One option query runs per question, so a load costs 2 + pages +
                            // questions queries; for example, 2 pages holding 5 questions in total
                            // make 9 queries.
                            if (Rule.AskItem[i].item.Count > 0)
                            {
                                for (int j = 0; j < Rule.AskItem[i].item.Count; j++)
                                {
                                    if (Rule.AskItem[i].item[j].detail == null)
                                        Rule.AskItem[i].item[j].detail = new List<WeiXinDcRuleItemDeatil>();
                                    sbSql.Length = 0;
                                    sbSql.Append(" select NRID,NRMC from MOBILE_DCNRDEF_ITEM where ");
                                    // Options are filtered by question ID only, with no bill id,
                                    // so every rule that uses the same question ID gets the same
                                    // options.
                                    sbSql.Append(" ID =").Append(Rule.AskItem[i].item[j].AskId).Append(" order by NRID");
                                    dbComm.CommandText = sbSql.ToString();
                                    BravaLia.Crm.AppServer.CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() +
                                    "\r\n SQL=" + dbComm.CommandText + "\r\n");
                                    dbReader = dbComm.ExecuteReader();
                                    while (dbReader.Read())
                                    {
                                        WeiXinDcRuleItemDeatil item1 = new WeiXinDcRuleItemDeatil();
                                        Rule.AskItem[i].item[j].detail.Add(item1);
                                        item1.ContentId = BravaLia.Pub.DbUtils.GetInt(dbReader, 0);
                                        item1.ContentName = BravaLia.Pub.DbUtils.GetString(dbReader, 1, BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                                    }
                                    dbReader.Close();
                                }
                            }
                        }
                    }
                    dbReader.Close();
                    return Rule;
				}
				// Reached only when the header query returned no row; after the finally closes the
				// connection, the method returns null.
				dbReader.Close();
			}
			catch (Exception e)
			{
				// 如果错误,则抛出MyDbException
				if (e is EVVONEX.Pub.MyDbException) throw e;
				else
					throw new EVVONEX.Pub.MyDbException(e.Message, dbComm.CommandText);
			}
			finally
			{
				// Runs on success, on an empty header result, and on any exception, so the
				// connection is released in all three cases.
				dbConn.Close();
			}
			// 返回空
			return null;
		}

		/// <summary>
		/// 规则列表
		/// </summary>
        private List<WeiXinDCRuleBill> RuleList = new List<WeiXinDCRuleBill>();
	}
}
