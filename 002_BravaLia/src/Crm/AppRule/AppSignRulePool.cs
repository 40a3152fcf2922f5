/*
 * Keeps sign-in rules loaded from the CRMDB database in a list shared by the callers of one pool
 * instance. GetRule looks up an entry by m_authId and bill id under a lock, pruning that caller's
 * expired entries, and on a miss calls CreateRule and caches any non-null result. CreateRule reads
 * the header from MOBILE_SIGN_GZ and, only when a header row exists, fills item1 from
 * MOBILE_SIGN_GZMX and item2 from MOBILE_SIGN_GZITEM, reusing one CyQuery.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using BravaLia.Pub;
using EVVONEX.Pub;
using BravaLia.Crm.AppServer;

namespace BravaLia.Crm.AppRule
{
    public class AppSignRulePool
    {
        //Id规则集
        private List<AppSignRule> RuleList = new List<AppSignRule>();

        /// <summary>
        /// 获取Id规则
        /// </summary>
        /// <param name="ruleId">规则Id</param>
        /// <param name="serverTime">服务器日期</param>
        /// <returns>Id规则对象</returns>
        public AppSignRule GetRule(int ruleId, DateTime serverTime, string m_authId)
        {
            // The lock covers the scan, the database load and the insert, so two callers missing
            // the same rule at once cannot both add it; a slow load blocks every other lookup on
            // this pool.
            lock (RuleList)
            {
                for (int inx = 0; inx < RuleList.Count; inx++)
                {
                    if (RuleList[inx].m_authId == m_authId)
                    {
                        // Rules expire by date only. serverTime.Date is midnight of the current
                        // day, so a rule whose endDate is midnight of day D is still served all of
                        // day D and dropped on D+1. RemoveAt is followed by inx-- so the next
                        // element is not skipped.
                        if (serverTime.Date.CompareTo(RuleList[inx].endDate) > 0)
                        {
                            RuleList.RemoveAt(inx);
                            inx--;
                        }
                        else if (RuleList[inx].billId == ruleId)
                        {
                            return RuleList[inx];
                        }
                    }
                }
                // The new rule carries the caller's m_authId, so later lookups with the same
                // auth id find it in the cache.
                AppSignRule rule = CreateRule(ruleId, m_authId);
                if (rule != null)
                    RuleList.Add(rule);

                return rule;
            }
        }

        /// <summary>
        /// 通过数据库创建Id规则
        /// </summary>
        /// <param name="ruleId">规则Id</param>
        /// <returns>Id规则对象</returns>
        private AppSignRule CreateRule(int ruleId, string m_authId)
        {
            AppSignRule rule = null;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            try
            {
                // Open sits outside the try/finally, so when it fails no Close is attempted, and
                // the error is rethrown as a MyDbException with a second argument of true.
                conn.Open();
            }
            catch (Exception exc)
            {
                throw new MyDbException(exc.Message, true);
            }
            try
            {
                CyQuery query = new CyQuery(conn);
                try
                {
                    string systemName = DbUtils.GetDbSystemName(conn);
                    query.SQL.Clear();
                    query.Params.Clear();
                    // The bill id is bound as the :JLBH parameter. An empty result leaves rule
                    // null and skips both detail queries.
                    query.SQL.Add("select KSRQ,JSRQ,CONTENT,COUNTS,GZJS from MOBILE_SIGN_GZ  where JLBH=:JLBH ");
                    query.ParamByName("JLBH").AsInteger = ruleId;
                    query.Open();

                    if (!query.IsEmpty)
                    {
                        rule = new AppSignRule();
                        rule.billId = ruleId;
                        rule.m_authId = m_authId;
                        rule.beginDate = query.FieldByName("KSRQ").AsDateTime;
                        rule.endDate = query.FieldByName("JSRQ").AsDateTime;
                        rule.counts = query.FieldByName("COUNTS").AsInteger;

                        // Oracle and MySQL read the text fields with AsString; any other system
                        // name goes through GetChineseString, with an argument of 2000 for CONTENT
                        // and 4000 for GZJS.
                        if (systemName.Equals("ORACLE"))
                            rule.content = query.FieldByName("CONTENT").AsString;
                        else if (systemName.Equals("MYSQL"))
                            rule.content = query.FieldByName("CONTENT").AsString;
                        else
                            rule.content = query.FieldByName("CONTENT").GetChineseString(2000);

                        if (systemName.Equals("ORACLE"))
                            rule.ruleBreif = query.FieldByName("GZJS").AsString;
                        else if (systemName.Equals("MYSQL"))
                            rule.ruleBreif = query.FieldByName("GZJS").AsString;
                        else
                            rule.ruleBreif = query.FieldByName("GZJS").GetChineseString(4000);
                        
                    }

                    if (rule != null)
                    {
                        // The query is closed and its SQL and parameters are cleared before each
                        // reuse, so the parameter has to be bound again after Params.Clear.
                        query.Close();
                        query.SQL.Clear();
                        query.Params.Clear();
                        query.SQL.Add("select JLBH,HYKTYPE,ZSJF from MOBILE_SIGN_GZMX  where JLBH=:JLBH ");
                        query.ParamByName("JLBH").AsInteger = ruleId;
                        query.Open();
                        // Each detail row becomes one AppSinRuleItem1 holding its card type and
                        // points. jflxid is not read here, and item1 stays null when there are no
                        // rows.
                        while (!query.Eof)
                        {
                            if (rule.item1 == null)
                                rule.item1 = new List<AppSinRuleItem1>();

                            AppSinRuleItem1 item = new AppSinRuleItem1();

                            rule.item1.Add(item);
                            item.vipType = query.FieldByName("HYKTYPE").AsInteger;
                            item.Point = query.FieldByName("ZSJF").AsFloat;
                            query.Next();
                        }
                        query.Close();

                        query.SQL.Clear();
                        query.Params.Clear();
                        query.SQL.Add(" select HYKTYPE,COUNTS,ZSJF from MOBILE_SIGN_GZITEM where  JLBH=:JLBH ");
                        query.ParamByName("JLBH").AsInteger = ruleId;
                        query.Open();
                        // item2 rows add COUNTS, which FindRulItem2 matches together with vipType.
                        while (!query.Eof)
                        {
                            if (rule.item2 == null)
                                rule.item2 = new List<AppSinRuleItem2>();

                            AppSinRuleItem2 item = new AppSinRuleItem2();

                            rule.item2.Add(item);
                            item.vipType = query.FieldByName("HYKTYPE").AsInteger;
                            item.Count = query.FieldByName("COUNTS").AsInteger;
                            item.Point = query.FieldByName("ZSJF").AsFloat;
                            query.Next();
                        }
                        query.Close();
                    }
                }
                catch (Exception exc)
                {
                    // A MyDbException is rethrown as is; other errors are wrapped with
                    // query.SqlText so the message carries the failing statement.
                    if (exc is MyDbException)
                        throw exc;
                    else
                        throw new MyDbException(exc.Message, query.SqlText);
                }
            }
            finally
            {
                // Closes the connection after success or any failure, once Open has succeeded.
                conn.Close();
            }
            return rule;
        }

    }
    
}
