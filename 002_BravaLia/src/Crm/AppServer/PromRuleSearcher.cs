/*
 * Resolves promotion, coupon, sign-in, open-card, gift-exchange, cash-card and game rules for a
 * member request by pairing a small database query with a static in-memory rule pool. Most methods
 * build SQL on the caller's DbCommand, log it through CrmPubUtils.WriteDataSQLLog, read only bill
 * ids, dates or store ids, and close the reader. They then ask a pool for the full rule and copy
 * or filter it into the output type. Date-checked lookups put a not-started or ended message in
 * msg and return true only when msg stays empty. The pools are static fields, so every caller in
 * the process shares them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;

using BravaLia.Pub;
using BravaLia.Crm.AppServer;

using System.Configuration;
using BravaLia.Crm.AppRule;

namespace BravaLia.Crm.AppServer
{
	/// <summary>
	/// 促销单查找器
	/// </summary>
	public class PromRuleSearcher
	{
        public static SynchronizedCounter clientCount = new SynchronizedCounter();

        /// <summary>
        /// Static rule pools shared by every caller. The lookups below let the database decide
        /// which bill applies, then fetch the rule content from one of these pools by bill id and
        /// m_authId. WeChatGiftPool serves LookupPromGiftRule, LookupPromGiftRuleMC and
        /// LookupPromGiftRuleBMQ through three different Get methods, each taking different keys.
        /// </summary>
        public static BravaLia.Crm.AppRule.WeChatGiftRulePool WeChatGiftPool = new BravaLia.Crm.AppRule.WeChatGiftRulePool();
        public static BravaLia.Crm.AppRule.WeChatGiftCouponRulePool WeChatGiftCouponRulePool = new BravaLia.Crm.AppRule.WeChatGiftCouponRulePool();
        /// <summary>
        /// 签到单缓冲池
        /// </summary>
        public static BravaLia.Crm.AppRule.AppSignRulePool SignRule = new BravaLia.Crm.AppRule.AppSignRulePool();
        /// <summary>
        /// Serves every code coupon lookup in this class: both LookupCodeCouponRule overloads,
        /// LookupCodeCouponRuleAPP, both LookupCodeCouponRuleDetail overloads and both
        /// GetCodeCouponRule overloads. Its GetRule takes serverTime as well as the bill id.
        /// </summary>
        public static BravaLia.Crm.AppRule.AppOfferCodeCouponRulePool offerCodeCouponRulePool = new BravaLia.Crm.AppRule.AppOfferCodeCouponRulePool();
        /// <summary>
        /// Supplies the raw coupon bill that LookupPromCouponRule then narrows to the member's
        /// type, and possibly store, with FindPromCouponViptypeRule.
        /// </summary>
        public static BravaLia.Crm.AppRule.WeChatCouponRulePool CouponList = new BravaLia.Crm.AppRule.WeChatCouponRulePool();
        /// <summary>
        /// Read only by LookupPromDCRule, which hands its bill back to the caller without
        /// filtering.
        /// </summary>
        public static BravaLia.Crm.AppRule.WeiXinDCRulePool DCRule = new BravaLia.Crm.AppRule.WeiXinDCRulePool();
        /// <summary>
        /// Backs LookupPromRuleList and LookupPromRule. Both call GetRuleBill with the bill id, the
        /// rule id from GZID and an itemId of 0.
        /// </summary>
        public static BravaLia.Crm.AppRule.AppPromRuleBillPool WXPromRuleBillPool = new BravaLia.Crm.AppRule.AppPromRuleBillPool();
        /// <summary>
        /// Queried by LookupPromOpenCardRule with the newest matching bill id, which is still 0
        /// when no row matched.
        /// </summary>
        public static BravaLia.Crm.AppRule.WeiXinOpenCardRulePool OpenCardPool = new BravaLia.Crm.AppRule.WeiXinOpenCardRulePool();
        /// <summary>
        /// Shared by LookupSellGameRule, GetPromSellBillList and GetPromSellBillListPool. GetRule
        /// receives serverTime, which the last two take from the database server rather than from
        /// their caller.
        /// </summary>
        public static BravaLia.Crm.AppRule.WeChatSellGameRuleBillPool WXPromGameRuleBillPool = new BravaLia.Crm.AppRule.WeChatSellGameRuleBillPool();
        /// <summary>
        /// LookupBuyCouponRule passes it the bill id, the source flag 1 or 2 from its union query,
        /// the member type and the store.
        /// </summary>
        public static BravaLia.Crm.AppRule.AppBuyCouponRulePool BuyCouponRulePool = new BravaLia.Crm.AppRule.AppBuyCouponRulePool();
        /// <summary>
        /// Used by LookupPromCentBuyCouponRule. The rule is fetched by bill id and member type, and
        /// the item by coupon id and coupon type.
        /// </summary>
        public static BravaLia.Crm.AppRule.WeChatQuotaCentBuyCouponPool WeChatCentBuyCouponPool = new BravaLia.Crm.AppRule.WeChatQuotaCentBuyCouponPool();
        public static BravaLia.Crm.AppRule.WeChatShareRulePool ShareRulePool = new BravaLia.Crm.AppRule.WeChatShareRulePool();
        /// <summary>
        /// Used by LookupPromCZKRule through CreateRule and by GetCashCardRule through GetRule,
        /// both keyed by a bill number.
        /// </summary>
        public static BravaLia.Crm.AppRule.WeChatCashCardRulePool CashCashCardrule = new BravaLia.Crm.AppRule.WeChatCashCardRulePool();
        /// <summary>
        /// 查找所有的促销单
        /// </summary>
        /// <param name="PromBillList"></param>
        /// <param name="cmd"></param>
        /// <param name="PromType"></param>
        /// <param name="publicid">商户编号</param>
        public static void LookupPromRuleList(List<AppPromBill> PromBillList, DbCommand cmd, int PromType, int publicid, DateTime serverTime, string m_authId)
        {
            // Appends at most one bill to PromBillList. The query lists active (STATUS=2) bills of
            // the given type and merchant, newest first, but only the first row is read. Unlike
            // LookupPromRule, no start or end date is compared here.
            StringBuilder sb = new StringBuilder();

            sb.Length = 0;
            // PromType and publicid are integers written straight into the SQL text, so this
            // statement carries no parameters. Ordering by JLBH descending makes the first row the
            // one with the highest record number.
            sb.Append(@"select JLBH,GZID from MOBILE_LPFFGZDYD where STATUS=2 and DJLX= ").Append(PromType);
            sb.Append(" and publicID = ").Append(publicid);
            sb.Append(" order by JLBH desc");

            cmd.CommandText = sb.ToString();
            // The statement is logged with local wall-clock time before it runs, so a statement
            // that fails on execution still shows up in the log.
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbDataReader Dr = cmd.ExecuteReader();
            if (Dr.Read())
            {
                // itemId is never read from the row. It stays 0 and is passed to the pool as such.
                int BillId, RuleId, itemId = 0;
                BillId = DbUtils.GetInt(Dr, 0);
                RuleId = DbUtils.GetInt(Dr, 1);

                // The pool turns the bill id and rule id into a full AppPromBill. A null result
                // adds nothing, so the caller gets an unchanged list when the pool does not know
                // the bill.
                AppPromBill PromBill = WXPromRuleBillPool.GetRuleBill(BillId, RuleId, itemId, m_authId);
                if (PromBill != null)
                {
                    PromBillList.Add(PromBill);
                }
            }
            // The reader is closed before the parameters are cleared, which leaves the caller's
            // command free for its next statement.
            Dr.Close();
            cmd.Parameters.Clear();

            return;
        }
        /// <summary>
        /// 查找一个促销单详细记录
        /// </summary>
        public static bool LookupPromRule(out string msg, out AppPromBill PromBill, DbCommand cmd, int billId, DateTime serverTime, string m_authId)
        {
            // msg starts empty and is the only success signal. The method returns true exactly
            // when nothing below assigns a message.
            msg = String.Empty;
            StringBuilder sb = new StringBuilder();

            PromBill = null;
            sb.Length = 0;
            // Unlike the list lookup, this selects a single bill by JLBH alone, with no type or
            // merchant filter. It also reads KSRQ and JSRQ for a day-level validity check.
            sb.Append(@"select JLBH,GZID,KSRQ,JSRQ from MOBILE_LPFFGZDYD where STATUS=2 and JLBH = ").Append(billId);
            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbDataReader Dr = cmd.ExecuteReader();
            if (Dr.Read())
            {
                int BillId, RuleId, itemId = 0;
                DateTime BeginDate, EndDate;
                BillId = DbUtils.GetInt(Dr, 0);
                RuleId = DbUtils.GetInt(Dr, 1);
                BeginDate = DbUtils.GetDateTime(Dr, 2);
                EndDate = DbUtils.GetDateTime(Dr, 3);

                // Both tests compare against serverTime.Date, so the time of day of the request is
                // dropped. Example: a KSRQ of day D at 09:00 counts as not started for all of day
                // D, while a JSRQ of day D at 00:00 still passes on day D. If both tests fire, the
                // ended message wins because it is assigned second.
                if (BeginDate > serverTime.Date)
                {
                    msg = "活动暂未开始，敬请期待！";
                }
                if (EndDate < serverTime.Date)
                {
                    msg = "活动已结束！敬请期待下次活动！";
                }

                // The pool is consulted even after a date message has been set. PromBill can
                // therefore be non-null while the method returns false, so callers must look at
                // the return value and not only at PromBill.
                AppPromBill PromBill1 = WXPromRuleBillPool.GetRuleBill(BillId, RuleId, itemId, m_authId);
                if (PromBill1 != null)
                {
                    PromBill = PromBill1;
                }
            }
            else
            {
                // A bill that is missing or not in STATUS 2 gets the same not-started text as one
                // whose start date lies in the future.
                msg = "活动暂未开始，敬请期待！";
            }
            Dr.Close();
            cmd.Parameters.Clear();

            return (msg.Length == 0);
        }
        public static WeChatCouponBill FindPromCouponViptypeRule(WeChatCouponBill wxPromBill, int vipType, int storeId)
        {
            // The setting is read on every call. Only the exact string "false" switches store
            // filtering off; any other value, including a missing key (null), takes the per-store
            // branch below.
            string MD_QFBJ = ConfigurationManager.AppSettings["MD_QFBJ"];
            // Builds a new bill instead of editing the pool's copy. The header fields are copied,
            // and ruleItems is rebuilt as a flat list holding one entry per pair of rule item and
            // matching member-type sub-entry.
            WeChatCouponBill bill = new WeChatCouponBill();
            bill.ruleId = wxPromBill.ruleId;
            bill.billId = wxPromBill.billId;
            bill.content = wxPromBill.content;
            // vipGroupItems is shared by reference and only when present. Otherwise the field is
            // left as the new bill's constructor set it.
            if (wxPromBill.vipGroupItems != null)
                bill.vipGroupItems = wxPromBill.vipGroupItems;
            bill.ruleItems = new List<WeChatCouponBillItems>();
            // wxPromBill.ruleItems and every item.item must be non-null, because foreach over a
            // null collection throws a NullReferenceException.
            foreach (var item in wxPromBill.ruleItems)
            {
                if (MD_QFBJ == "false")
                {
                    // Example: an item whose sub-entries have member types 1, 2 and 1, with
                    // vipType 1, yields two output entries. Each copies the item's shared fields
                    // and takes that sub-entry's couponMoney as its amount.
                    foreach (var item2 in item.item)
                    {
                        if (item2.vipType == vipType)
                        {
                            WeChatCouponBillItems billItems = new WeChatCouponBillItems();
                            billItems.limitNote = item.limitNote;
                            billItems.limitNoteOfSingleMember = item.limitNoteOfSingleMember;
                            billItems.limitNumber = item.limitNumber;
                            billItems.limitNumberOfSingleMember = item.limitNumberOfSingleMember;
                            billItems.dayOfLimitNumber = item.dayOfLimitNumber;
                            billItems.dayOfLimitNote = item.dayOfLimitNote;
                            billItems.dayOfLimitNumberOfSingleMember = item.dayOfLimitNumberOfSingleMember;
                            billItems.dayOfLimitNoteOfSingleMember = item.dayOfLimitNoteOfSingleMember;
                            // ruleId and billId come from the bill header rather than from the
                            // item, so every output entry points back to the source bill.
                            billItems.ruleId = wxPromBill.ruleId;
                            billItems.billId = wxPromBill.billId;
                            billItems.storeId = item.storeId;
                            billItems.storeName = item.storeName;
                            billItems.vipType = item2.vipType;
                            billItems.couponId = item.couponId;
                            // amount is the only value taken from the member-type sub-entry; every
                            // other field repeats the parent item.
                            billItems.amount = item2.couponMoney;
                            billItems.couponName = item.couponName;
                            billItems.validDate = item.validDate;
                            billItems.content = item.content;
                            billItems.couponImg = item.couponImg;
                            billItems.endDate = item.endDate;
                            billItems.showName = item.showName;
                            bill.ruleItems.Add(billItems);
                        }
                    }
                }
                else
                {//区分门店
                    // An item whose storeId differs from the caller's is dropped whole before its
                    // member types are examined. A storeId of 0 only matches items stored with 0.
                    if (item.storeId == storeId)
                    {
                        foreach (var item2 in item.item)
                        {
                            if (item2.vipType == vipType)
                            {
                                WeChatCouponBillItems billItems = new WeChatCouponBillItems();
                                billItems.limitNote = item.limitNote;
                                billItems.limitNoteOfSingleMember = item.limitNoteOfSingleMember;
                                billItems.limitNumber = item.limitNumber;
                                billItems.limitNumberOfSingleMember = item.limitNumberOfSingleMember;
                                billItems.dayOfLimitNumber = item.dayOfLimitNumber;
                                billItems.dayOfLimitNote = item.dayOfLimitNote;
                                billItems.dayOfLimitNumberOfSingleMember = item.dayOfLimitNumberOfSingleMember;
                                billItems.dayOfLimitNoteOfSingleMember = item.dayOfLimitNoteOfSingleMember;
                                billItems.ruleId = wxPromBill.ruleId;
                                billItems.billId = wxPromBill.billId;
                                billItems.storeId = item.storeId;
                                billItems.storeName = item.storeName;
                                billItems.vipType = item2.vipType;
                                billItems.couponId = item.couponId;
                                billItems.amount = item2.couponMoney;
                                billItems.couponName = item.couponName;
                                billItems.validDate = item.validDate;
                                billItems.content = item.content;
                                billItems.couponImg = item.couponImg;
                                billItems.endDate = item.endDate;
                                billItems.showName = item.showName;
                                bill.ruleItems.Add(billItems);
                            }
                        }
                    }
                }
            }

            return bill;
        }
        //APP WECHAT
        public static WeChatCouponBill FindPromCouponViptypeRuleAPP(WeChatCouponBill wxPromBill, int vipType)
        {
            // Performs the same flattening as the all-stores branch of FindPromCouponViptypeRule.
            // It reads no configuration and does not copy vipGroupItems, so the result spans every
            // store in the bill.
            WeChatCouponBill bill = new WeChatCouponBill();
            bill.ruleId = wxPromBill.ruleId;
            bill.billId = wxPromBill.billId;
            bill.content = wxPromBill.content;
            bill.ruleItems = new List<WeChatCouponBillItems>();
            foreach (var item in wxPromBill.ruleItems)
            {
                foreach (var item2 in item.item)
                {
                    // Only exact member-type matches are kept. A bill with no matching sub-entry
                    // comes back with an empty, non-null ruleItems list.
                    if (item2.vipType == vipType)
                    {
                        WeChatCouponBillItems billItems = new WeChatCouponBillItems();
                        billItems.limitNote = item.limitNote;
                        billItems.limitNoteOfSingleMember = item.limitNoteOfSingleMember;
                        billItems.limitNumber = item.limitNumber;
                        billItems.limitNumberOfSingleMember = item.limitNumberOfSingleMember;
                        billItems.dayOfLimitNumber = item.dayOfLimitNumber;
                        billItems.dayOfLimitNote = item.dayOfLimitNote;
                        billItems.dayOfLimitNumberOfSingleMember = item.dayOfLimitNumberOfSingleMember;
                        billItems.dayOfLimitNoteOfSingleMember = item.dayOfLimitNoteOfSingleMember;
                        billItems.ruleId = wxPromBill.ruleId;
                        billItems.billId = wxPromBill.billId;
                        billItems.storeId = item.storeId;
                        billItems.storeName = item.storeName;
                        billItems.vipType = item2.vipType;
                        billItems.couponId = item.couponId;
                        billItems.amount = item2.couponMoney;
                        billItems.couponName = item.couponName;
                        billItems.validDate = item.validDate;
                        billItems.content = item.content;
                        billItems.couponImg = item.couponImg;
                        billItems.endDate = item.endDate;
                        billItems.showName = item.showName;
                        bill.ruleItems.Add(billItems);
                    }
                }
            }


            return bill;
        }
        //微信接口 按门店查询
        public static WeChatCouponBill FindPromCouponViptypeRule2(WeChatCouponBill wxPromBill, int vipType, int storeId)
        {
            // Filters by member type only, exactly as FindPromCouponViptypeRuleAPP does, and
            // likewise leaves vipGroupItems unset on the new bill.
            WeChatCouponBill bill = new WeChatCouponBill();
            bill.ruleId = wxPromBill.ruleId;
            bill.billId = wxPromBill.billId;
            bill.content = wxPromBill.content;
            bill.ruleItems = new List<WeChatCouponBillItems>();
            foreach (var item in wxPromBill.ruleItems)
            {
                foreach (var item2 in item.item)
                {
                    if (item2.vipType == vipType)
                    {
                        WeChatCouponBillItems billItems = new WeChatCouponBillItems();
                        billItems.limitNote = item.limitNote;
                        billItems.limitNoteOfSingleMember = item.limitNoteOfSingleMember;
                        billItems.limitNumber = item.limitNumber;
                        billItems.limitNumberOfSingleMember = item.limitNumberOfSingleMember;
                        billItems.dayOfLimitNumber = item.dayOfLimitNumber;
                        billItems.dayOfLimitNote = item.dayOfLimitNote;
                        billItems.dayOfLimitNumberOfSingleMember = item.dayOfLimitNumberOfSingleMember;
                        billItems.dayOfLimitNoteOfSingleMember = item.dayOfLimitNoteOfSingleMember;
                        billItems.ruleId = wxPromBill.ruleId;
                        billItems.billId = wxPromBill.billId;
                        billItems.storeId = item.storeId;
                        billItems.storeName = item.storeName;
                        billItems.vipType = item2.vipType;
                        billItems.couponId = item.couponId;
                        billItems.amount = item2.couponMoney;
                        billItems.couponName = item.couponName;
                        billItems.validDate = item.validDate;
                        billItems.content = item.content;
                        billItems.couponImg = item.couponImg;
                        billItems.endDate = item.endDate;
                        billItems.showName = item.showName;
                        bill.ruleItems.Add(billItems);
                    }
                }
            }


            return bill;
        }
        /// <summary>
        /// 查找一个促销单详细记录
        /// </summary>
        /// <param name="msg"></param>       
        /// <param name="promBill"></param>
        /// <param name="cmd"></param>
        /// <param name="billId"></param>
        /// <param name="serverTime"></param>
        public static bool LookupPromCouponRule(out string msg, out WeChatCouponBill PromBill, DbCommand cmd, int vipType, int billId, DateTime serverTime, int storeId, string m_authId)
        {
            // Follows the shape of LookupPromRule against MOBILE_YHQDYD: it reads one active bill
            // by JLBH, runs a day-level date check, then takes the pool rule and narrows it to the
            // member's type and store.
            msg = String.Empty;
            StringBuilder sb = new StringBuilder();

            PromBill = null;
            // The parameters are cleared first so that nothing left on the shared command by an
            // earlier statement travels with this parameterless query.
            cmd.Parameters.Clear();
            sb.Length = 0;

            // billId is written into the SQL text as a number, and the selected JLBH is read but
            // not used to key the pool.
            sb.Append(@"select JLBH,KSRQ,JSRQ from MOBILE_YHQDYD where STATUS=2 and JLBH = ").Append(billId);
            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbDataReader Dr = cmd.ExecuteReader();
            if (Dr.Read())
            {
                int billId1;
                DateTime BeginDate, EndDate;
                billId1 = DbUtils.GetInt(Dr, 0);
                BeginDate = DbUtils.GetDateTime(Dr, 1);
                EndDate = DbUtils.GetDateTime(Dr, 2);
                if (BeginDate > serverTime.Date)
                {
                    msg = "活动暂未开始，敬请期待！";
                }
                if (EndDate < serverTime.Date)
                {
                    msg = "活动已结束！敬请期待下次活动！";
                }
                // The pool is keyed by the billId argument. The rule is fetched even after a date
                // message is set, so PromBill may be filled while the method returns false.
                WeChatCouponBill RuleBill = CouponList.GetRule(billId, m_authId);
                if (RuleBill != null)
                {
                    // The store filter inside FindPromCouponViptypeRule depends on the MD_QFBJ
                    // setting. When that setting is "false", storeId has no effect on the result.
                    PromBill = FindPromCouponViptypeRule(RuleBill, vipType, storeId);
                }
            }
            else
            {
                msg = "活动暂未开始，敬请期待！";
            }
            // Only the reader is closed here; the parameters were cleared before the query instead
            // of after it.
            Dr.Close();

            return msg.Length == 0;
        }

        public static void LookupPromSignRule(out BravaLia.Crm.AppRule.AppSignRule RuleBill, DbCommand cmd, DateTime serverTime, string m_authId)
        {
            // Finds the sign-in rule in force on the server's date. It takes the newest active
            // MOBILE_SIGN_GZ row whose KSRQ to JSRQ range contains that date, then loads the full
            // rule from SignRule.
            RuleBill = null;
            int ruleId = 0;//规则编号
            StringBuilder SQL = new StringBuilder();
            cmd.Parameters.Clear();
            SQL.Length = 0;
            SQL.Append(@"select JLBH from MOBILE_SIGN_GZ where STATUS=2");
            // SpellSqlParameter appends " and " followed by the SJ parameter marker, using the
            // command's connection. The text then continues with "between KSRQ and JSRQ", and the
            // marker's name must match the one bound below.
            DbUtils.SpellSqlParameter(cmd.Connection, SQL, " and ", "SJ", "");
            SQL.Append(" between KSRQ and JSRQ order by JLBH desc");
            cmd.CommandText = SQL.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            // The value is bound after the text has been set and logged, so the log shows the
            // marker rather than the date. Only the date part is bound, and BETWEEN is inclusive,
            // so a range ending at midnight of day D still includes day D.
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "SJ", serverTime.Date);
            DbDataReader reader = cmd.ExecuteReader();
            // Only the first row is read. Because the rows are ordered by JLBH descending, the
            // newest overlapping rule wins when several ranges contain the date.
            if (reader.Read())
            {
                ruleId = DbUtils.GetInt(reader, 0);
            }
            reader.Close();
            cmd.Parameters.Clear();

            // ruleId stays 0 when no row matched. In that case RuleBill is left null and the pool
            // is not touched, so a positive id is the only way to obtain a rule.
            if (ruleId > 0)
                RuleBill = SignRule.GetRule(ruleId, serverTime, m_authId);
        }
        /// <summary>
        /// 查找代金券发放规则列表
        /// </summary>
        /// <param name="codeCouponRuleList"></param>
        /// <param name="cmd"></param>
        /// <param name="serverTime"></param>
        /// <param name="m_authId"></param>
        public static void LookupCodeCouponRule(List<AppCodeCouponRule> codeCouponRuleList, DbCommand cmd, DateTime serverTime, string m_authId)
        {
            // Lists every code coupon activity named in BMQFFDYD_GZSJ, with no filter in the SQL.
            // Which bills are currently live is decided by the pool, whose GetRule also receives
            // serverTime.
            StringBuilder sb = new StringBuilder();
            cmd.Parameters.Clear();
            sb.Length = 0;
            sb.Append(@"select BMQID,CXID,ZXJLBH from BMQFFDYD_GZSJ");

            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbDataReader dr = cmd.ExecuteReader();

            while (dr.Read())
            {
                // Only column 2 (ZXJLBH) is used as the bill id. A bill id that appears on several
                // rows produces an entry for each of those rows.
                int rfbillId = DbUtils.GetInt(dr, 2);
                AppOfferCodeCouponRule offerCodeCouponRule = offerCodeCouponRulePool.GetRule(rfbillId, serverTime, m_authId);
                if (offerCodeCouponRule != null)
                {

                    // The entry is added to the list before it is filled. Since it is a reference,
                    // the assignments that follow still show up through the list.
                    AppCodeCouponRule codeCouponRule = new AppCodeCouponRule();
                    codeCouponRuleList.Add(codeCouponRule);

                    codeCouponRule.billId = rfbillId;
                    codeCouponRule.promId = offerCodeCouponRule.promId;
                    codeCouponRule.promName = offerCodeCouponRule.promName;

                    // ruleItems is only created when the pool rule has items, so an activity
                    // without items yields an entry whose ruleItems is whatever the constructor
                    // left.
                    if (offerCodeCouponRule.items != null)
                    {
                        if (codeCouponRule.ruleItems == null)
                            codeCouponRule.ruleItems = new List<AppCodeCouponRuleItem>();

                        foreach (AppOfferCodeCouponRuleItem item in offerCodeCouponRule.items)
                        {
                            AppCodeCouponRuleItem ruleInfo = new AppCodeCouponRuleItem();
                            codeCouponRule.ruleItems.Add(ruleInfo);

                            ruleInfo.codeCouponId = item.codeCouponId;
                            ruleInfo.codeCouponName = item.codeCouponName;
                            ruleInfo.ruleId = item.ruleId;
                            ruleInfo.ruleName = item.ruleName;
                            ruleInfo.faceValue = item.faceValue;
                            // In this overload the image comes from the item's logoUrl, and
                            // totalNumber comes from limitNumber. The WeChat overload fills
                            // imageUrl from the item's imageUrl instead.
                            ruleInfo.imageUrl = item.logoUrl;
                            ruleInfo.prompt = item.prompt;
                            ruleInfo.totalNumber = item.limitNumber;
                        }
                    }
                }
            }
            dr.Close();
            cmd.Parameters.Clear();
        }
        /// <summary>
        /// 查找一个代金券促销活动
        /// </summary>
        /// <param name="codeCouponDetail"></param>
        /// <param name="cmd"></param>
        /// <param name="serverTime"></param>
        /// <param name="codeCouponId"></param>
        /// <param name="faceValue"></param>
        /// <param name="m_authId"></param>
        public static void LookupCodeCouponRuleDetail(out AppCodeCouponDetail codeCouponDetail, DbCommand cmd, DateTime serverTime, int codeCouponId, double faceValue, string m_authId)
        {
            // Scans the same unfiltered table and fills one detail from the activities the pool
            // knows. A later row that also matches overwrites the fields, so the last matching row
            // wins.
            codeCouponDetail = null;

            StringBuilder sb = new StringBuilder();
            cmd.Parameters.Clear();
            sb.Length = 0;
            sb.Append(@"select BMQID,CXID,ZXJLBH from BMQFFDYD_GZSJ");
            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                int rfbillId = DbUtils.GetInt(dr, 2);
                AppOfferCodeCouponRule offerCodeCouponRule = offerCodeCouponRulePool.GetRule(rfbillId, serverTime, m_authId);
                if (offerCodeCouponRule != null)
                {
                    // The detail is created as soon as any pool rule exists, even if that rule has
                    // no item for codeCouponId and faceValue. The caller can then receive a
                    // non-null detail with unset fields.
                    if (codeCouponDetail == null)
                        codeCouponDetail = new AppCodeCouponDetail();

                    // The item is matched on both coupon id and face value, so the same coupon id
                    // at a different face value is not found.
                    AppOfferCodeCouponRuleItem rfRuleItem = offerCodeCouponRule.FindRulItem(codeCouponId, faceValue);
                    if (rfRuleItem != null)
                    {
                        codeCouponDetail.codeCouponId = codeCouponId;
                        codeCouponDetail.codeCouponName = rfRuleItem.codeCouponName;
                        codeCouponDetail.imageUrl = rfRuleItem.imageUrl;
                        // remainTime counts the whole days from serverTime to endDate and adds
                        // one. Example: an endDate 2 days 5 hours ahead gives Days 2 and shows 3
                        // days. An endDate 5 hours in the past gives Days 0, because TimeSpan.Days
                        // truncates toward zero, and shows 1 day.
                        codeCouponDetail.remainTime = "离活动结束还剩" + ((offerCodeCouponRule.endDate - serverTime).Days + 1).ToString() + "天";
                        codeCouponDetail.useRange = rfRuleItem.useRange;
                        codeCouponDetail.useDetail = rfRuleItem.useDetail;
                        codeCouponDetail.couponNotes = rfRuleItem.couponNotes;
                        codeCouponDetail.promId = offerCodeCouponRule.promId;
                        codeCouponDetail.ruleId = rfRuleItem.ruleId;
                    }
                }
            }
            dr.Close();
            cmd.Parameters.Clear();
        }

        /// <summary>
        /// 获取门户活动代金券规则
        /// </summary>
        /// <param name="receiveCodeCouponInfo"></param>
        /// <param name="billId"></param>
        /// <param name="codeCouponId"></param>
        /// <param name="faceValue"></param>
        /// <param name="serverTime"></param>
        public static void GetCodeCouponRule(out AppReceiveCodeCouponInfo receiveCodeCouponInfo, int billId, int codeCouponId, double faceValue, DateTime serverTime, string m_authId)
        {
            // Works from the pool alone, with no database access. It finds the activity by billId,
            // then the item by coupon id and face value, and the out value stays null unless both
            // are found.
            receiveCodeCouponInfo = null;
            AppOfferCodeCouponRule offerCodeCouponRule = offerCodeCouponRulePool.GetRule(billId, serverTime, m_authId);
            if (offerCodeCouponRule != null)
            {
                AppOfferCodeCouponRuleItem rfRuleItem = offerCodeCouponRule.FindRulItem(codeCouponId, faceValue);
                if (rfRuleItem != null)
                {
                    if (receiveCodeCouponInfo == null)
                        receiveCodeCouponInfo = new AppReceiveCodeCouponInfo();

                    receiveCodeCouponInfo.billId = billId;
                    receiveCodeCouponInfo.promId = offerCodeCouponRule.promId;
                    receiveCodeCouponInfo.promName = offerCodeCouponRule.promName;
                    receiveCodeCouponInfo.codeCouponId = codeCouponId;
                    receiveCodeCouponInfo.codeCouponName = rfRuleItem.codeCouponName;
                    receiveCodeCouponInfo.couponTypeId = offerCodeCouponRule.couponTypeId;
                    receiveCodeCouponInfo.useBeginDate = offerCodeCouponRule.useBeginDate;
                    receiveCodeCouponInfo.useEndDate = offerCodeCouponRule.useEndDate;
                    receiveCodeCouponInfo.useDays = offerCodeCouponRule.useDays;
                    receiveCodeCouponInfo.anotherCodeCouponName = rfRuleItem.anotherCodeCouponName;
                    // faceValue echoes the argument that FindRulItem matched on, rather than a
                    // value read back from the item.
                    receiveCodeCouponInfo.faceValue = faceValue;
                    receiveCodeCouponInfo.ruleId = rfRuleItem.ruleId;
                    receiveCodeCouponInfo.ruleName = rfRuleItem.ruleName;
                    receiveCodeCouponInfo.limitNumber = rfRuleItem.limitNumber;
                    receiveCodeCouponInfo.limitNumberOfEveryDay = rfRuleItem.limitNumberOfEveryDay;
                    receiveCodeCouponInfo.limitNumberOfSingleMember = rfRuleItem.limitNumberOfSingleMember;
                    receiveCodeCouponInfo.limitNumberOfSingleMemberEveryDay = rfRuleItem.limitNumberOfSingleMemberEveryDay;
                    receiveCodeCouponInfo.promptOfAllLimit = rfRuleItem.promptOfAllLimit;
                    receiveCodeCouponInfo.promptOfEveryDayLimit = rfRuleItem.promptOfEveryDayLimit;
                    receiveCodeCouponInfo.promptOfSingleMemberLimit = rfRuleItem.promptOfSingleMemberLimit;
                    receiveCodeCouponInfo.promptOfSingleMemberEveryDayLimit = rfRuleItem.promptOfSingleMemberEveryDayLimit;
                }
            }
        }
        public static bool LookupPromOpenCardRule(out WeiXinOpenCardRuleBill ruleBill, out WeiXinOpenCardRuleBillItem billGift, DbCommand cmd, int PromType, int vipType, DateTime serverTime, int publicId, int storeId, string m_authId)
        {
            // Picks the newest active open-card bill of the given type and merchant whose KSRQ to
            // JSRQ range holds today, optionally limited to one store. It then returns the first
            // gift item for the member's type.
            ruleBill = null;
            billGift = null;
            int ruleId = 0;//规则编号
            StringBuilder sb = new StringBuilder();
            cmd.Parameters.Clear();
            sb.Length = 0;

            sb.Append(@"select A.JLBH from MOBILE_CARD_LPFFGZ A");
            // When storeId is above 0, the store table is joined and filtered by MDID, so only
            // bills that list that store qualify. When storeId is 0 or less, no store restriction
            // applies.
            if (storeId > 0)
            {
                sb.Append(",MOBILE_CARD_LPFFGZ_MD B ");
            }
            sb.Append(@"  where A.STATUS =2 and A.LX= ").Append(PromType);
            sb.Append(" and A.PUBLICID=").Append(publicId);
            if (storeId > 0)
            {
                sb.Append(" and A.JLBH=B.JLBH and B.MDID = ").Append(storeId);
            }
            // The SJ marker is appended through the caller's cmd.Connection and is bound below to
            // serverTime.Date, so the time of day is ignored.
            BravaLia.Pub.DbUtils.SpellSqlParameter(cmd.Connection, sb, " and ", "SJ", "");
            sb.Append(" between A.KSRQ and A.JSRQ order by A.JLBH desc");
            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "SJ", serverTime.Date);
            DbDataReader reader = cmd.ExecuteReader();

            if (reader.Read())
            {
                ruleId = BravaLia.Pub.DbUtils.GetInt(reader, 0);
            }
            reader.Close();

            // When no row matched, ruleId is still 0 and is passed to the pool unchanged.
            ruleBill = OpenCardPool.GetRule(ruleId, m_authId);
            bool bjhasPrm = false;
            if (ruleBill != null)
            {
                // The first item whose member type equals vipType wins. ruleBill stays set even
                // when no item matches and the method returns false.
                foreach (WeiXinOpenCardRuleBillItem item in ruleBill.item)
                {
                    if (item.vipType == vipType)
                    {
                        billGift = item;
                        bjhasPrm = true;
                        break;
                    }
                }
            }
            // The return value reflects only whether a gift item was found for the member type.
            return bjhasPrm;
        }
        /// <summary>
        /// 查找一个促销单详细记录
        /// </summary>
        /// <param name="msg"></param>       
        /// <param name="promBill"></param>
        /// <param name="cmd"></param>
        /// <param name="billId"></param>
        /// <param name="serverTime"></param>
        public static bool LookupPromDCRule(out string msg, out BravaLia.Crm.AppRule.WeiXinDCRuleBill PromBill, DbCommand cmd, int billId, DateTime serverTime, string m_authId)
        {
            // Follows the same pattern as LookupPromCouponRule against MOBILE_DCDYD. The
            // difference is that the pool bill is returned as is, with no member-type or store
            // filtering.
            msg = String.Empty;
            StringBuilder sb = new StringBuilder();

            PromBill = null;
            cmd.Parameters.Clear();
            sb.Length = 0;

            // The bill is chosen by JLBH and STATUS=2 only; merchant and store play no part in
            // this query.
            sb.Append(@"select JLBH,KSRQ,JSRQ from MOBILE_DCDYD where STATUS=2 and JLBH = ").Append(billId);
            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbDataReader Dr = cmd.ExecuteReader();
            if (Dr.Read())
            {
                int billId1;
                DateTime BeginDate, EndDate;
                billId1 = DbUtils.GetInt(Dr, 0);
                BeginDate = DbUtils.GetDateTime(Dr, 1);
                EndDate = DbUtils.GetDateTime(Dr, 2);
                if (BeginDate > serverTime.Date)
                {
                    msg = "活动暂未开始，敬请期待！";
                }
                if (EndDate < serverTime.Date)
                {
                    msg = "活动已结束！敬请期待下次活动！";
                }
                // The rule is fetched even when a date message has been set, so PromBill may be
                // non-null on a false return.
                BravaLia.Crm.AppRule.WeiXinDCRuleBill RuleBill = DCRule.GetRule(billId, m_authId);
                if (RuleBill != null)
                {
                    PromBill = RuleBill;
                }
            }
            else
            {
                msg = "活动暂未开始，敬请期待！";
            }
            Dr.Close();

            return msg.Length == 0;
        }
        /// <summary>
        /// 积分抵现
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="PromBill"></param>
        /// <param name="cmd"></param>
        /// <param name="vipType"></param>
        /// <param name="billId"></param>
        /// <param name="serverTime"></param>
        /// <param name="publicId"></param>
        /// <param name="giftId"></param> 
        /// <returns></returns>
        public static bool LookupPromGiftRule(out string msg, out BravaLia.Crm.AppRule.WeChatGiftRuleItem PromBill, DbCommand cmd, int billId, int vipType, int GiftId, DateTime serverTime, int publicId, out int storeId, string m_authId, bool checkExpire = true)
        {
            // storeId and the pool's rule id both come from the bill row. With no row they stay 0
            // and msg carries the not-started text.
            msg = String.Empty;
            storeId = 0;
            StringBuilder sb = new StringBuilder();
            PromBill = null;
            int ruleId = 0;
            cmd.Parameters.Clear();
            sb.Length = 0;

            //只用去掉门店和去掉日期就像签到那样就行，把JLBH作为门店临时借过来
            sb.Append(@"select JLBH,KSRQ,JSRQ,MDID,JLBH_NEW from WX_JFFLLPDYD where JLBH = ").Append(billId);
            // When checkExpire is false, both the STATUS=2 filter and the date checks are dropped,
            // so any bill with this JLBH is accepted. When it is true, both apply.
            if (checkExpire)
            {
                sb.Append(" and STATUS=2");
            }
            // A publicId of 0 or less omits the merchant filter altogether.
            if (publicId > 0)
            {
                sb.Append(" and PUBLICID=").Append(publicId);
            }
            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbDataReader Dr = cmd.ExecuteReader();
            if (Dr.Read())
            {
                int billId1;
                DateTime BeginDate, EndDate;

                billId1 = DbUtils.GetInt(Dr, 0);
                BeginDate = DbUtils.GetDateTime(Dr, 1);
                EndDate = DbUtils.GetDateTime(Dr, 2);
                storeId = DbUtils.GetInt(Dr, 3);
                // JLBH_NEW is passed to the pool as ruleId, together with billId and the member
                // type.
                ruleId = DbUtils.GetInt(Dr, 4);

                if (checkExpire)
                {
                    if (BeginDate > serverTime.Date)
                    {
                        msg = "活动暂未开始，敬请期待！";
                    }
                    if (EndDate < serverTime.Date)
                    {
                        msg = "活动已结束！敬请期待下次活动！";
                    }
                }
                BravaLia.Crm.AppRule.WeChatGiftRule RuleBill = WeChatGiftPool.GetGiftRule(billId, vipType, ruleId, m_authId);
                if (RuleBill != null)
                {
                    // The item is chosen by GiftId. The rule's iCLFS is then written onto it, so a
                    // caller that holds only the item can read that value.
                    PromBill = RuleBill.FindRulItem(GiftId);
                    if (PromBill != null)
                        PromBill.iCLFS = RuleBill.iCLFS;
                }
            }
            else
            {
                msg = "活动暂未开始，敬请期待！";
            }
            Dr.Close();
            return msg.Length == 0;
        }
        /// <summary>
        /// 积分换取优惠券
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="PromBill"></param>
        /// <param name="cmd"></param>
        /// <param name="vipType"></param>
        /// <param name="billId"></param>
        /// <param name="serverTime"></param>
        /// <param name="publicId"></param>
        /// <param name="giftId"></param>
        /// <returns></returns>
        public static bool LookupPromGiftRuleMC(out string msg, out BravaLia.Crm.AppRule.WeChatGiftRuleItem PromBill, DbCommand cmd, int billId, int vipType, int GiftId, DateTime serverTime, int publicId, out int storeId, WeChatSeachGift cons, out DateTime ljyxq, string m_authId, bool checkExpire = true)
        {
            // Works like LookupPromGiftRule with two differences: it also returns the LJYXQ column
            // through ljyxq, and it asks the pool with GetGiftRule2, which takes the cons search
            // object.
            msg = String.Empty;
            storeId = 0;
            StringBuilder sb = new StringBuilder();
            PromBill = null;
            int ruleId = 0;
            // ljyxq stays DateTime.MinValue when no bill row is found.
            ljyxq = DateTime.MinValue;
            cmd.Parameters.Clear();
            sb.Length = 0;

            //只用去掉门店和去掉日期就像签到那样就行，把JLBH作为门店临时借过来
            sb.Append(@"select JLBH,KSRQ,JSRQ,MDID,JLBH_NEW,LJYXQ from WX_JFFLLPDYD where JLBH = ").Append(billId);
            if (checkExpire)
            {
                sb.Append(" and STATUS=2");
            }
            if (publicId > 0)
            {
                sb.Append(" and PUBLICID=").Append(publicId);
            }
            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbDataReader Dr = cmd.ExecuteReader();
            if (Dr.Read())
            {
                int billId1;
                DateTime BeginDate, EndDate;

                billId1 = DbUtils.GetInt(Dr, 0);
                BeginDate = DbUtils.GetDateTime(Dr, 1);
                EndDate = DbUtils.GetDateTime(Dr, 2);
                storeId = DbUtils.GetInt(Dr, 3);
                ruleId = DbUtils.GetInt(Dr, 4);
                // LJYXQ is read even when the date checks later set a message, so ljyxq is filled
                // for any row that is found.
                ljyxq = DbUtils.GetDateTime(Dr, 5);

                if (checkExpire)
                {
                    if (BeginDate > serverTime.Date)
                    {
                        msg = "活动暂未开始，敬请期待！";
                    }
                    if (EndDate < serverTime.Date)
                    {
                        msg = "活动已结束！敬请期待下次活动！";
                    }
                }
                // GetGiftRule2 receives the same billId, member type and JLBH_NEW rule id as the
                // plain gift lookup, plus cons.
                BravaLia.Crm.AppRule.WeChatGiftRule RuleBill = WeChatGiftPool.GetGiftRule2(billId, vipType, ruleId, cons, m_authId);
                if (RuleBill != null)
                {
                    PromBill = RuleBill.FindRulItem(GiftId);
                    if (PromBill != null)
                        PromBill.iCLFS = RuleBill.iCLFS;
                }
            }
            else
            {
                msg = "活动暂未开始，敬请期待！";
            }
            Dr.Close();
            return msg.Length == 0;
        }
        /// <summary>
        /// 积分兑换现金卡
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="PromBill"></param>
        /// <param name="cmd"></param>
        /// <param name="billId"></param>
        /// <param name="vipType"></param>
        /// <param name="serverTime"></param>
        /// <param name="publicId"></param>
        /// <param name="inx"></param>
        /// <param name="storeId"></param>
        /// <returns></returns>
        public static bool LookupPromCZKRule(out string msg, out BravaLia.Crm.AppRule.WeChatCashCardRuleItem PromBill, DbCommand cmd, int billId, int GiftId, DateTime serverTime, int publicId, int inx, out int storeId, string m_authId, bool checkExpire = true)
        {
            // Reads one cash-card exchange bill from WX_CZZHDYD by JLBH and checks its dates when
            // checkExpire is true. It then picks an item from the rule that
            // CashCashCardrule.CreateRule builds.
            msg = String.Empty;
            storeId = 0;
            StringBuilder sb = new StringBuilder();
            PromBill = null;
            int ruleId = 0;
            cmd.Parameters.Clear();
            sb.Length = 0;

            //只用去掉门店和去掉日期就像签到那样就行，把JLBH作为门店临时借过来
            sb.Append(@"select JLBH,GZID,KSRQ,JSRQ,MDID from WX_CZZHDYD where JLBH = ").Append(billId);
            if (checkExpire)
            {
                sb.Append(" and STATUS=2");
            }
            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbDataReader Dr = cmd.ExecuteReader();
            if (Dr.Read())
            {
                ruleId = DbUtils.GetInt(Dr, 1);
                DateTime BeginDate, EndDate;
                BeginDate = DbUtils.GetDateTime(Dr, 2);
                EndDate = DbUtils.GetDateTime(Dr, 3);
                // storeId comes from MDID and is returned even when a date message has been set.
                storeId = DbUtils.GetInt(Dr, 4);

                if (checkExpire)
                {
                    if (BeginDate > serverTime.Date)
                    {
                        msg = "活动暂未开始，敬请期待！";
                    }
                    if (EndDate < serverTime.Date)
                    {
                        msg = "活动已结束！敬请期待下次活动！";
                    }
                }
                // The rule is built with CreateRule from billId, and the item is selected by the
                // index inx.
                BravaLia.Crm.AppRule.WeChatCashCardRule RuleBill = CashCashCardrule.CreateRule(billId, m_authId);
                if (RuleBill != null)
                {
                    PromBill = RuleBill.FindRulItem(inx);
                }
            }
            else
            {
                msg = "活动暂未开始，敬请期待！";
            }
            Dr.Close();
            return msg.Length == 0;
        }
        /// <summary>
        /// 积分兑换摩卡币
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="PromBill"></param>
        /// <param name="cmd"></param>
        /// <param name="vipType"></param>
        /// <param name="couponId"></param>
        /// <param name="couponType"></param>
        /// <param name="serverTime"></param>
        /// <param name="publicId"></param>
        /// <returns></returns>
        public static bool LookupPromCentBuyCouponRule(out string msg, out BravaLia.Crm.AppRule.WeChatQuotaCentBuyCouponItem PromBill, DbCommand cmd, int billId, int vipType, int couponId, int couponType, DateTime serverTime, int publicId, out int storeId, string m_authId, bool checkExpire = true)
        {
            // Applies the same checks as LookupPromGiftRule against WX_JFHQGZDY, with the item
            // chosen by couponId together with couponType.
            msg = String.Empty;
            storeId = 0;
            PromBill = null;
            StringBuilder sb = new StringBuilder();

            cmd.Parameters.Clear();

            sb.Length = 0;

            //只用去掉门店和去掉日期就像签到那样就行，把JLBH作为门店临时借过来
            sb.Append(@"select JLBH,KSRQ,JSRQ,MDID from WX_JFHQGZDY where JLBH = ").Append(billId);
            if (checkExpire)
            {
                sb.Append(" and STATUS=2");
            }
            // Unlike the gift lookups, the PUBLICID filter is always appended here, so a publicId
            // of 0 only matches bills stored with 0.
            sb.Append(" and PUBLICID=").Append(publicId);
            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbDataReader Dr = cmd.ExecuteReader();
            if (Dr.Read())
            {
                int billId1;
                DateTime BeginDate, EndDate;

                billId1 = DbUtils.GetInt(Dr, 0);
                BeginDate = DbUtils.GetDateTime(Dr, 1);
                EndDate = DbUtils.GetDateTime(Dr, 2);
                storeId = DbUtils.GetInt(Dr, 3);

                if (checkExpire)
                {
                    if (BeginDate > serverTime.Date)
                    {
                        msg = "活动暂未开始，敬请期待！";
                    }
                    if (EndDate < serverTime.Date)
                    {
                        msg = "活动已结束！敬请期待下次活动！";
                    }
                }
                // The pool rule is fetched by billId and member type only. iCLFS is then copied
                // onto the found item, as in the gift lookup.
                BravaLia.Crm.AppRule.WeChatQuotaCentBuyCouponRule RuleBill = WeChatCentBuyCouponPool.GetGiftRule(billId, vipType, m_authId);
                if (RuleBill != null)
                {
                    PromBill = RuleBill.FindRulItem(couponId, couponType);
                    if (PromBill != null)
                        PromBill.iCLFS = RuleBill.iCLFS;
                }
            }
            else
            {
                msg = "活动暂未开始，敬请期待！";
            }
            Dr.Close();
            return msg.Length == 0;
        }

        /// <summary>
        /// 查找一个促销单详细记录,提供给微信报名豆换取活动礼品减库存方法使用
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="PromBill"></param>
        /// <param name="cmd"></param>
        /// <param name="billId"></param>
        /// <param name="vipType"></param>
        /// <param name="BMQID"></param>
        /// <param name="serverTime"></param>
        /// <returns></returns>
        public static bool LookupPromGiftRuleBMQ(out string msg, out BravaLia.Crm.AppRule.WeChatGiftRuleItem PromBill, DbCommand cmd, int billId, int vipType, int BMQID, DateTime serverTime, string m_authId)
        {
            // Reads WX_JFHLGZDY by JLBH without any STATUS filter and always applies the day-level
            // date checks. The item is then selected by BMQID from the rule that GetGiftRuleBMQ
            // returns.
            msg = String.Empty;
            StringBuilder sb = new StringBuilder();

            int ruleId = 0;
            PromBill = null;
            cmd.Parameters.Clear();
            sb.Length = 0;

            // Neither a merchant filter nor a checkExpire switch exists here, so the date checks
            // are the only validity test.
            sb.Append(@"select JLBH,KSRQ,JSRQ from WX_JFHLGZDY where  JLBH = ").Append(billId);
            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbDataReader Dr = cmd.ExecuteReader();
            if (Dr.Read())
            {
                int billId1;
                DateTime BeginDate, EndDate;

                billId1 = DbUtils.GetInt(Dr, 0);
                BeginDate = DbUtils.GetDateTime(Dr, 1);
                EndDate = DbUtils.GetDateTime(Dr, 2);
                if (BeginDate > serverTime.Date)
                {
                    msg = "活动暂未开始，敬请期待！";
                }
                if (EndDate < serverTime.Date)
                {
                    msg = "活动已结束！敬请期待下次活动！";
                }


                // No iCLFS is copied onto the item here, unlike in LookupPromGiftRule.
                BravaLia.Crm.AppRule.WeChatGiftRule RuleBill = WeChatGiftPool.GetGiftRuleBMQ(billId, vipType, m_authId);
                if (RuleBill != null)
                {
                    PromBill = RuleBill.FindRulItem(BMQID);
                }
            }
            else
            {
                msg = "活动暂未开始，敬请期待！";
            }
            Dr.Close();
            return msg.Length == 0;
        }

        public static void LookupCodeCouponRule(List<WeChatCodeCouponRule> codeCouponRuleList, DbCommand cmd, DateTime serverTime, int publicid, int brandId, DbConnection conn, int storeId, string m_authId)
        {

            // Collects the code coupon activities valid at serverTime for one merchant and one
            // store. Each becomes a WeChatCodeCouponRule holding its single coupons and, when no
            // brand filter applies, its gift-package items.
            StringBuilder sb = new StringBuilder();
            cmd.Parameters.Clear();
            sb.Length = 0;

            sb.Append(@"select BMQID,CXID,JLBH from BMQFFDYD where STATUS=2");
            sb.Append(" and PUBLICID=").Append(publicid);
            // The RQ marker appears twice in the text and is bound once below. Both KSRQ and JSRQ
            // are compared with the full serverTime, time of day included, whereas several other
            // lookups bind only the date.
            sb.Append(" and KSRQ<=");
            DbUtils.SpellSqlParameter(conn, sb, "", "RQ", "");
            sb.Append(" and JSRQ>=");
            DbUtils.SpellSqlParameter(conn, sb, "", "RQ", "");
            // MDID is always filtered, so a storeId of 0 only matches rows stored with 0.
            // LookupCodeCouponRuleAPP makes this filter optional.
            sb.Append(" and MDID=").Append(storeId);

            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime);
            DbDataReader dr = cmd.ExecuteReader();

            while (dr.Read())
            {
                int rfbillId = DbUtils.GetInt(dr, 2);
                AppOfferCodeCouponRule offerCodeCouponRule = offerCodeCouponRulePool.GetRule(rfbillId, serverTime, m_authId);
                if (offerCodeCouponRule != null)
                {

                    WeChatCodeCouponRule codeCouponRule = new WeChatCodeCouponRule();
                    codeCouponRuleList.Add(codeCouponRule);

                    codeCouponRule.billId = rfbillId;
                    codeCouponRule.promId = offerCodeCouponRule.promId;
                    codeCouponRule.promName = offerCodeCouponRule.promName;
                    codeCouponRule.giftPackageFlag = offerCodeCouponRule.LB_BJ;
                    codeCouponRule.isNeedBuy = offerCodeCouponRule.isNeedBuy;
                    if (offerCodeCouponRule.items != null)
                    {
                        if (codeCouponRule.ruleItems == null)
                            codeCouponRule.ruleItems = new List<WeChatCodeCouponRuleItem>();

                        {

                            foreach (AppOfferCodeCouponRuleItem item in offerCodeCouponRule.items)
                            {
                                // A brandId of -1 keeps every item, and any other value keeps only
                                // the items whose brandId equals it. Example: with items of brands
                                // 3, 5 and 3, brandId 3 gives two entries and -1 gives three.
                                if (brandId == -1)
                                {
                                    WeChatCodeCouponRuleItem ruleInfo = new WeChatCodeCouponRuleItem();
                                    codeCouponRule.ruleItems.Add(ruleInfo);

                                    ruleInfo.billId = rfbillId;
                                    ruleInfo.codeCouponId = item.codeCouponId;
                                    ruleInfo.codeCouponName = item.codeCouponName;
                                    ruleInfo.ruleId = item.ruleId;
                                    ruleInfo.ruleName = item.ruleName;
                                    ruleInfo.faceValue = item.faceValue;
                                    ruleInfo.imageUrl = item.imageUrl;
                                    ruleInfo.totalNumber = item.limitNumber;
                                    ruleInfo.giftPackageFlag = item.giftPackageFlag;
                                    ruleInfo.brief = item.anotherCodeCouponName;
                                    ruleInfo.endDate = item.endDate;
                                    ruleInfo.limitNumber = item.limitNumber;
                                    ruleInfo.limitNumberOfEveryDay = item.limitNumberOfEveryDay;
                                    ruleInfo.limitNumberOfSingleMember = item.limitNumberOfSingleMember;
                                    ruleInfo.limitNumberOfSingleMemberEveryDay = item.limitNumberOfSingleMemberEveryDay;
                                    ruleInfo.promptOfAllLimit = item.promptOfAllLimit;
                                    ruleInfo.promptOfEveryDayLimit = item.promptOfEveryDayLimit;
                                    ruleInfo.promptOfSingleMemberEveryDayLimit = item.promptOfSingleMemberEveryDayLimit;
                                    ruleInfo.promptOfSingleMemberLimit = item.promptOfSingleMemberLimit;
                                    ruleInfo.useRange = item.useRange;
                                    ruleInfo.useDetail = item.useDetail;
                                    ruleInfo.couponNotes = item.couponNotes;
                                }
                                else
                                {
                                    if (brandId == item.brandId)
                                    {
                                        WeChatCodeCouponRuleItem ruleInfo = new WeChatCodeCouponRuleItem();
                                        codeCouponRule.ruleItems.Add(ruleInfo);

                                        ruleInfo.billId = rfbillId;
                                        ruleInfo.codeCouponId = item.codeCouponId;
                                        ruleInfo.codeCouponName = item.codeCouponName;
                                        ruleInfo.ruleId = item.ruleId;
                                        ruleInfo.ruleName = item.ruleName;
                                        ruleInfo.faceValue = item.faceValue;
                                        ruleInfo.imageUrl = item.imageUrl;
                                        ruleInfo.totalNumber = item.limitNumber;
                                        ruleInfo.giftPackageFlag = item.giftPackageFlag;
                                        ruleInfo.brief = item.anotherCodeCouponName;
                                        ruleInfo.endDate = item.endDate;
                                        ruleInfo.limitNumber = item.limitNumber;
                                        ruleInfo.limitNumberOfEveryDay = item.limitNumberOfEveryDay;
                                        ruleInfo.limitNumberOfSingleMember = item.limitNumberOfSingleMember;
                                        ruleInfo.limitNumberOfSingleMemberEveryDay = item.limitNumberOfSingleMemberEveryDay;
                                        ruleInfo.promptOfAllLimit = item.promptOfAllLimit;
                                        ruleInfo.promptOfEveryDayLimit = item.promptOfEveryDayLimit;
                                        ruleInfo.promptOfSingleMemberEveryDayLimit = item.promptOfSingleMemberEveryDayLimit;
                                        ruleInfo.promptOfSingleMemberLimit = item.promptOfSingleMemberLimit;
                                        ruleInfo.useRange = item.useRange;
                                        ruleInfo.useDetail = item.useDetail;
                                        ruleInfo.couponNotes = item.couponNotes;
                                    }

                                }
                            }
                        }
                    }
                    // Gift-package items are copied only when brandId is -1, so a brand-filtered
                    // entry never carries LBItems.
                    if (offerCodeCouponRule.LBitems != null && brandId == -1)
                    {
                        if (codeCouponRule.LBItems == null)
                            codeCouponRule.LBItems = new List<WeChatCodeCouponRuleLBItem>();

                        foreach (AppOfferCodeCouponRuleLBItem item in offerCodeCouponRule.LBitems)
                        {

                            WeChatCodeCouponRuleLBItem LBRuleInfo = new WeChatCodeCouponRuleLBItem();
                            codeCouponRule.LBItems.Add(LBRuleInfo);

                            LBRuleInfo.billId = rfbillId;
                            LBRuleInfo.codeCouponId = item.codeCouponId;
                            LBRuleInfo.codeCouponName = item.codeCouponName;
                            LBRuleInfo.ruleId = item.ruleId;
                            LBRuleInfo.ruleName = item.ruleName;
                            LBRuleInfo.giftPackageId = item.giftPackageId;
                            LBRuleInfo.imageUrl = item.imageUrl;
                            LBRuleInfo.totalNumber = item.limitNumber;
                            LBRuleInfo.giftPackageFlag = item.giftPackageFlag;

                            LBRuleInfo.brief = item.anotherCodeCouponName;
                            LBRuleInfo.endDate = item.endDate;
                            LBRuleInfo.limitNumber = item.limitNumber;
                            LBRuleInfo.limitNumberOfEveryDay = item.limitNumberOfEveryDay;
                            LBRuleInfo.limitNumberOfSingleMember = item.limitNumberOfSingleMember;
                            LBRuleInfo.limitNumberOfSingleMemberEveryDay = item.limitNumberOfSingleMemberEveryDay;
                            LBRuleInfo.promptOfAllLimit = item.promptOfAllLimit;
                            LBRuleInfo.promptOfEveryDayLimit = item.promptOfEveryDayLimit;
                            LBRuleInfo.promptOfSingleMemberEveryDayLimit = item.promptOfSingleMemberEveryDayLimit;
                            LBRuleInfo.promptOfSingleMemberLimit = item.promptOfSingleMemberLimit;
                            LBRuleInfo.useRange = item.useRange;
                            LBRuleInfo.useDetail = item.useDetail;
                            LBRuleInfo.couponNotes = item.couponNotes;
                        }
                    }

                }
            }
            dr.Close();
            cmd.Parameters.Clear();
        }
        /// <summary>
        /// 查找卡券购买规则
        /// </summary>
        /// <param name="BuyCouponRuleList"></param>
        /// <param name="cmd"></param>
        /// <param name="serverTime"></param>
        /// <param name="publicid"></param>
        /// <param name="bj"></param>
        /// <param name="storeId"></param>
        /// <param name="conn"></param>
        /// <param name="vipType"></param>
        public static void LookupBuyCouponRule(List<WeChatBuyCouponPayProc.WeChatPayBuyCouponRule> BuyCouponRuleList, DbCommand cmd, DateTime serverTime, int publicid, int bj, int storeId, DbConnection conn, int vipType, string m_authId)
        {

            // Gathers purchasable coupon rules from two bill tables, tags each row with its
            // source, and sorts by newest start. It then flattens every rule item that
            // BuyCouponRulePool returns into BuyCouponRuleList.
            StringBuilder sb = new StringBuilder();

            sb.Length = 0;

            // The outer select wraps the union so that a single ORDER BY on KSSJ sorts the rows of
            // both tables together.
            sb.Append(@"select JLBH,LX,KSSJ from (");
            // The literal 1 in this branch and 2 in the second branch label each row's table. That
            // LX value reaches the pool as bj_lxqh, so the pool knows which table the bill id
            // belongs to.
            sb.Append(@" select JLBH,1 LX,KSSJ from WX_BUGCOUPONDYD");
            sb.Append(@" where STATUS=2");
            // Merchants numbered below 9000 are filtered by PUBLICID. At 9000 or above, both
            // branches drop the merchant filter.
            if (publicid < 9000)
                sb.Append(" and PUBLICID=").Append(publicid);
            // BJ_SP is filtered only in the first branch, so rows from the second table are
            // included whatever bj is.
            sb.Append(" and BJ_SP=").Append(bj);
            sb.Append(" and KSSJ<= ");
            DbUtils.SpellSqlParameter(conn, sb, "", "RQ1", "");
            sb.Append(" and JSSJ>= ");
            DbUtils.SpellSqlParameter(conn, sb, "", "RQ1", "");
            // UNION, not UNION ALL, removes identical rows. Because LX differs between the
            // branches, only duplicates from within one table can merge.
            sb.Append(@" union");
            sb.Append(" select JLBH,2,KSSJ from BMQYCZZDYD");
            sb.Append(@" where STATUS=2");
            if (publicid < 9000)
                sb.Append(" and PUBLICID=").Append(publicid);
            sb.Append(" and KSSJ<= ");
            DbUtils.SpellSqlParameter(conn, sb, "", "RQ2", "");
            sb.Append(" and JSSJ>= ");
            DbUtils.SpellSqlParameter(conn, sb, "", "RQ2", "");
            sb.Append(") T order by KSSJ desc");

            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            // RQ1 is bound to the full serverTime and RQ2 to its date part. The first table is
            // therefore compared with the current moment and the second with today's midnight.
            // Example: a second-table row with JSSJ earlier today still qualifies, but one whose
            // KSSJ is later today does not yet.
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ1", serverTime);
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ2", serverTime.Date);
            DbDataReader dr = cmd.ExecuteReader();

            while (dr.Read())
            {

                int rfbillId = DbUtils.GetInt(dr, 0);
                int bj_lxqh = DbUtils.GetInt(dr, 1);

                // The loop below reads buyCouponRule.ruleitem directly, so the pool has to return
                // a rule for each bill id and source pair that the query yields.
                WeChatPayBuyCouponRuleList buyCouponRule = BuyCouponRulePool.GetRule(rfbillId, bj_lxqh, vipType, storeId, m_authId);
                if (BuyCouponRuleList == null)
                    BuyCouponRuleList = new List<WeChatBuyCouponPayProc.WeChatPayBuyCouponRule>();
                foreach (var item in buyCouponRule.ruleitem)
                {

                    WeChatBuyCouponPayProc.WeChatPayBuyCouponRule RuleInfo = new WeChatBuyCouponPayProc.WeChatPayBuyCouponRule();

                    RuleInfo.code = item.code;
                    RuleInfo.billId = item.billId;
                    RuleInfo.couponBrief = item.couponBrief;
                    RuleInfo.payMoney = item.payMoney;
                    RuleInfo.couponMoney = item.couponMoney;
                    RuleInfo.validDate = item.validDate;
                    RuleInfo.couponName = item.couponName;
                    RuleInfo.limitNumber = item.limitNumber;
                    RuleInfo.limitContent = item.limitContent;
                    RuleInfo.limitNumber_Day = item.limitNumber_Day;
                    RuleInfo.limitContent_Day = item.limitContent_Day;
                    RuleInfo.cardType = item.cardType;
                    RuleInfo.canRecieve = item.canRecieve;
                    RuleInfo.couponImg = item.couponImg;
                    RuleInfo.limitNumberVip = item.limitNumberVip;
                    RuleInfo.limitContentVip = item.limitContentVip;
                    RuleInfo.brief = item.brief;
                    RuleInfo.ruleDetail = item.ruleDetail;
                    RuleInfo.showName = item.showName;
                    RuleInfo.beginDate = item.beginDate;
                    RuleInfo.endTime = item.endTime;
                    RuleInfo.endDate = item.endDate;
                    RuleInfo.BMQFFGZID = item.BMQFFGZID;//条件是必传
                    RuleInfo.quantity = item.quantity;
                    RuleInfo.limitNumber_VipType = item.limitNumber_VipType;
                    RuleInfo.limitContent_VipType = item.limitContent_VipType;
                    RuleInfo.storeId = item.storeId;
                    RuleInfo.BJ_ZS = item.BJ_ZS;//0 不赠送 1赠送
                    // Each pool item becomes its own entry, so a rule with three items adds three
                    // entries, in the pool's item order under the KSSJ ordering.
                    BuyCouponRuleList.Add(RuleInfo);


                }

            }
            dr.Close();
            cmd.Parameters.Clear();
        }

        public static void LookupCodeCouponRuleAPP(List<WeChatCodeCouponRule> codeCouponRuleList, DbCommand cmd, DateTime serverTime, int publicid, int brandId, DbConnection conn, int storeId, string m_authId)
        {

            // A variant of the WeChat code coupon listing. The store filter applies only when
            // storeId is above 0, rows come newest JLBH first, each entry records the row's MDID,
            // and items also carry validDate taken from the activity's useEndDate.
            StringBuilder sb = new StringBuilder();
            cmd.Parameters.Clear();
            sb.Length = 0;

            sb.Append(@"select BMQID,CXID,JLBH,MDID from BMQFFDYD where STATUS=2");
            sb.Append(" and PUBLICID=").Append(publicid);
            sb.Append(" and KSRQ<=");
            DbUtils.SpellSqlParameter(conn, sb, "", "RQ", "");
            sb.Append(" and JSRQ>=");
            DbUtils.SpellSqlParameter(conn, sb, "", "RQ", "");
            // With storeId 0 or less, activities of every store for the merchant are returned, and
            // the storeId field of each entry tells them apart.
            if (storeId > 0)
                sb.Append(" and MDID=").Append(storeId);
            sb.Append(" order by JLBH desc");
            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime);
            DbDataReader dr = cmd.ExecuteReader();

            while (dr.Read())
            {
                int rfbillId = DbUtils.GetInt(dr, 2);
                int rfstoreid = DbUtils.GetInt(dr, 3);
                AppOfferCodeCouponRule offerCodeCouponRule = offerCodeCouponRulePool.GetRule(rfbillId, serverTime, m_authId);
                if (offerCodeCouponRule != null)
                {
                    WeChatCodeCouponRule codeCouponRule = new WeChatCodeCouponRule();
                    codeCouponRuleList.Add(codeCouponRule);
                    codeCouponRule.billId = rfbillId;
                    codeCouponRule.promId = offerCodeCouponRule.promId;
                    codeCouponRule.promName = offerCodeCouponRule.promName;
                    codeCouponRule.giftPackageFlag = offerCodeCouponRule.LB_BJ;
                    codeCouponRule.isNeedBuy = offerCodeCouponRule.isNeedBuy;
                    // storeId here is the row's MDID, not the argument, which matters when the
                    // store filter was skipped.
                    codeCouponRule.storeId = rfstoreid;
                    if (offerCodeCouponRule.items != null)
                    {
                        if (codeCouponRule.ruleItems == null)
                            codeCouponRule.ruleItems = new List<WeChatCodeCouponRuleItem>();

                        {

                            foreach (AppOfferCodeCouponRuleItem item in offerCodeCouponRule.items)
                            {
                                if (brandId == -1)
                                {
                                    WeChatCodeCouponRuleItem ruleInfo = new WeChatCodeCouponRuleItem();
                                    codeCouponRule.ruleItems.Add(ruleInfo);
                                    ruleInfo.billId = rfbillId;
                                    ruleInfo.codeCouponId = item.codeCouponId;
                                    ruleInfo.codeCouponName = item.codeCouponName;
                                    ruleInfo.ruleId = item.ruleId;
                                    ruleInfo.ruleName = item.ruleName;
                                    ruleInfo.faceValue = item.faceValue;
                                    ruleInfo.imageUrl = item.imageUrl;
                                    ruleInfo.totalNumber = item.limitNumber;
                                    ruleInfo.giftPackageFlag = item.giftPackageFlag;
                                    ruleInfo.brief = item.anotherCodeCouponName;
                                    ruleInfo.endDate = item.endDate;
                                    // validDate is the activity-level useEndDate, so every item of
                                    // one activity shares it.
                                    ruleInfo.validDate = offerCodeCouponRule.useEndDate;
                                    ruleInfo.limitNumber = item.limitNumber;
                                    ruleInfo.limitNumberOfEveryDay = item.limitNumberOfEveryDay;
                                    ruleInfo.limitNumberOfSingleMember = item.limitNumberOfSingleMember;
                                    ruleInfo.limitNumberOfSingleMemberEveryDay = item.limitNumberOfSingleMemberEveryDay;
                                    ruleInfo.promptOfAllLimit = item.promptOfAllLimit;
                                    ruleInfo.promptOfEveryDayLimit = item.promptOfEveryDayLimit;
                                    ruleInfo.promptOfSingleMemberEveryDayLimit = item.promptOfSingleMemberEveryDayLimit;
                                    ruleInfo.promptOfSingleMemberLimit = item.promptOfSingleMemberLimit;
                                    ruleInfo.useRange = item.useRange;
                                    ruleInfo.useDetail = item.useDetail;
                                    ruleInfo.couponNotes = item.couponNotes;
                                }
                                else
                                {
                                    if (brandId == item.brandId)
                                    {
                                        WeChatCodeCouponRuleItem ruleInfo = new WeChatCodeCouponRuleItem();
                                        codeCouponRule.ruleItems.Add(ruleInfo);
                                        ruleInfo.billId = rfbillId;
                                        ruleInfo.codeCouponId = item.codeCouponId;
                                        ruleInfo.codeCouponName = item.codeCouponName;
                                        ruleInfo.ruleId = item.ruleId;
                                        ruleInfo.ruleName = item.ruleName;
                                        ruleInfo.faceValue = item.faceValue;
                                        ruleInfo.imageUrl = item.imageUrl;
                                        ruleInfo.totalNumber = item.limitNumber;
                                        ruleInfo.giftPackageFlag = item.giftPackageFlag;
                                        ruleInfo.brief = item.anotherCodeCouponName;
                                        ruleInfo.endDate = item.endDate;
                                        ruleInfo.validDate = offerCodeCouponRule.useEndDate;
                                        ruleInfo.limitNumber = item.limitNumber;
                                        ruleInfo.limitNumberOfEveryDay = item.limitNumberOfEveryDay;
                                        ruleInfo.limitNumberOfSingleMember = item.limitNumberOfSingleMember;
                                        ruleInfo.limitNumberOfSingleMemberEveryDay = item.limitNumberOfSingleMemberEveryDay;
                                        ruleInfo.promptOfAllLimit = item.promptOfAllLimit;
                                        ruleInfo.promptOfEveryDayLimit = item.promptOfEveryDayLimit;
                                        ruleInfo.promptOfSingleMemberEveryDayLimit = item.promptOfSingleMemberEveryDayLimit;
                                        ruleInfo.promptOfSingleMemberLimit = item.promptOfSingleMemberLimit;
                                        ruleInfo.useRange = item.useRange;
                                        ruleInfo.useDetail = item.useDetail;
                                        ruleInfo.couponNotes = item.couponNotes;
                                    }
                                }
                            }
                        }
                    }
                    if (offerCodeCouponRule.LBitems != null && brandId == -1)
                    {
                        if (codeCouponRule.LBItems == null)
                            codeCouponRule.LBItems = new List<WeChatCodeCouponRuleLBItem>();

                        foreach (AppOfferCodeCouponRuleLBItem item in offerCodeCouponRule.LBitems)
                        {

                            WeChatCodeCouponRuleLBItem LBRuleItem = new WeChatCodeCouponRuleLBItem();
                            codeCouponRule.LBItems.Add(LBRuleItem);
                            LBRuleItem.billId = rfbillId;
                            LBRuleItem.codeCouponId = item.codeCouponId;
                            LBRuleItem.codeCouponName = item.codeCouponName;
                            LBRuleItem.ruleId = item.ruleId;
                            LBRuleItem.ruleName = item.ruleName;
                            LBRuleItem.giftPackageId = item.giftPackageId;
                            LBRuleItem.imageUrl = item.imageUrl;
                            // Gift-package entries here also carry faceValue, which the WeChat
                            // listing leaves unset.
                            LBRuleItem.faceValue = item.faceValue;
                            LBRuleItem.totalNumber = item.limitNumber;
                            LBRuleItem.giftPackageFlag = item.giftPackageFlag;

                            LBRuleItem.brief = item.anotherCodeCouponName;
                            LBRuleItem.endDate = item.endDate;
                            LBRuleItem.validDate = offerCodeCouponRule.useEndDate;
                            LBRuleItem.limitNumber = item.limitNumber;
                            LBRuleItem.limitNumberOfEveryDay = item.limitNumberOfEveryDay;
                            LBRuleItem.limitNumberOfSingleMember = item.limitNumberOfSingleMember;
                            LBRuleItem.limitNumberOfSingleMemberEveryDay = item.limitNumberOfSingleMemberEveryDay;
                            LBRuleItem.promptOfAllLimit = item.promptOfAllLimit;
                            LBRuleItem.promptOfEveryDayLimit = item.promptOfEveryDayLimit;
                            LBRuleItem.promptOfSingleMemberEveryDayLimit = item.promptOfSingleMemberEveryDayLimit;
                            LBRuleItem.promptOfSingleMemberLimit = item.promptOfSingleMemberLimit;
                            LBRuleItem.useRange = item.useRange;
                            LBRuleItem.useDetail = item.useDetail;
                            LBRuleItem.couponNotes = item.couponNotes;
                        }
                    }

                }
            }
            dr.Close();
            cmd.Parameters.Clear();
        }

        public static void LookupCodeCouponRuleDetail(out WeChatCodeCouponDetail codeCouponDetail, DbCommand cmd, DateTime serverTime, int codeCouponId, double faceValue, int bj_lb, int publicid, int billId, DbConnection conn, string m_authId)
        {
            // Looks up one activity by billId and fills a detail either for a single coupon (bj_lb
            // 1) or for a gift package (bj_lb 2). Any other bj_lb returns a detail with no fields
            // set, provided the activity exists in the pool.
            codeCouponDetail = null;

            StringBuilder sb = new StringBuilder();
            cmd.Parameters.Clear();
            sb.Length = 0;

            sb.Append(@"select BMQID,CXID,JLBH from BMQFFDYD where STATUS=2");
            // Merchants numbered 9000 or above skip the PUBLICID filter, as in
            // LookupBuyCouponRule.
            if (publicid < 9000)
                sb.Append(" and PUBLICID=").Append(publicid);

            sb.Append(" and JLBH=").Append(billId);

            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                // billId is overwritten with the row's JLBH, which equals the argument because of
                // the WHERE clause.
                billId = DbUtils.GetInt(dr, 2);
                AppOfferCodeCouponRule offerCodeCouponRule = offerCodeCouponRulePool.GetRule(billId, serverTime, m_authId);
                if (offerCodeCouponRule != null)
                {
                    if (codeCouponDetail == null)
                        codeCouponDetail = new WeChatCodeCouponDetail();
                    // The detail is already created at this point, so a missing item in either
                    // branch still leaves a non-null, partly empty detail.
                    if (bj_lb == 1)
                    {
                        AppOfferCodeCouponRuleItem rfRuleItem = offerCodeCouponRule.FindRulItem(codeCouponId, faceValue);
                        if (rfRuleItem != null)
                        {
                            codeCouponDetail.codeCouponId = codeCouponId;
                            codeCouponDetail.codeCouponName = rfRuleItem.codeCouponName;
                            codeCouponDetail.imageUrl = rfRuleItem.imageUrl;
                            double dateInt = CrmPubUtils.ConvertDateTimeInt(serverTime);
                            double ruleDateInt = CrmPubUtils.ConvertDateTimeInt(offerCodeCouponRule.endDate);
                            // remainTime takes the difference of the two converted values, divides
                            // it by 86400, truncates, and adds one. Example: a difference of
                            // 200000 gives 2.31, truncated to 2, shown as 3 days. A difference of
                            // -50000 gives -0.58, truncated toward zero to 0, shown as 1 day.
                            codeCouponDetail.remainTime = "离活动结束还剩" + (Math.Truncate(Math.Ceiling(ruleDateInt - dateInt) / 86400) + 1).ToString() + "天";
                            codeCouponDetail.useRange = rfRuleItem.useRange;
                            codeCouponDetail.useDetail = rfRuleItem.useDetail;
                            codeCouponDetail.couponNotes = rfRuleItem.couponNotes;
                            codeCouponDetail.promId = offerCodeCouponRule.promId;
                            codeCouponDetail.ruleId = rfRuleItem.ruleId;
                            codeCouponDetail.brief = rfRuleItem.anotherCodeCouponName;
                            codeCouponDetail.giftPackageFlag = rfRuleItem.giftPackageFlag;
                            codeCouponDetail.logo = rfRuleItem.logoUrl;
                        }
                    }
                    else if (bj_lb == 2)
                    {
                        // Gift packages are matched by codeCouponId alone, with no face value
                        // involved.
                        AppOfferCodeCouponRuleLBItem rfRuleItem = offerCodeCouponRule.FindRulLBItem(codeCouponId);
                        if (rfRuleItem != null)
                        {
                            codeCouponDetail.codeCouponId = codeCouponId;
                            codeCouponDetail.codeCouponName = rfRuleItem.codeCouponName;
                            codeCouponDetail.imageUrl = rfRuleItem.imageUrl;
                            double dateInt = CrmPubUtils.ConvertDateTimeInt(serverTime);
                            double ruleDateInt = CrmPubUtils.ConvertDateTimeInt(offerCodeCouponRule.endDate);
                            codeCouponDetail.remainTime = "离活动结束还剩" + (Math.Truncate(Math.Ceiling(ruleDateInt - dateInt) / 86400) + 1).ToString() + "天";
                            codeCouponDetail.useRange = rfRuleItem.useRange;
                            codeCouponDetail.useDetail = rfRuleItem.useDetail;
                            codeCouponDetail.couponNotes = rfRuleItem.couponNotes;
                            codeCouponDetail.promId = offerCodeCouponRule.promId;
                            codeCouponDetail.ruleId = rfRuleItem.ruleId;
                            codeCouponDetail.brief = rfRuleItem.anotherCodeCouponName;
                            codeCouponDetail.giftPackageFlag = rfRuleItem.giftPackageFlag;
                            codeCouponDetail.logo = rfRuleItem.logoUrl;
                        }
                    }

                }
            }
            dr.Close();
            cmd.Parameters.Clear();
        }

        /// <summary>
        /// 获取微信卡券规则
        /// </summary>
        /// <param name="receiveCodeCouponInfo"></param>
        /// <param name="billId"></param>
        /// <param name="codeCouponId"></param>
        /// <param name="faceValue"></param>
        /// <param name="serverTime"></param>
        /// <param name="bj_lb"></param>
        /// <param name="cmd"></param>
        /// <param name="conn"></param>
        public static void GetCodeCouponRule(out WeChatReceiveCodeCouponInfo receiveCodeCouponInfo, int billId, int codeCouponId, double faceValue, DateTime serverTime, int bj_lb, DbCommand cmd, DbConnection conn, string m_authId)
        {
            // Starts from the pool: it finds the activity, then a single coupon item (bj_lb 1) or
            // a gift package (bj_lb 2). The out value stays null unless both the activity and the
            // item exist, and any other bj_lb also gives null.
            receiveCodeCouponInfo = null;
            AppOfferCodeCouponRule offerCodeCouponRule = offerCodeCouponRulePool.GetRule(billId, serverTime, m_authId);
            if (offerCodeCouponRule != null)
            {
                if (bj_lb == 1)
                {
                    AppOfferCodeCouponRuleItem rfRuleItem = offerCodeCouponRule.FindRulItem(codeCouponId, faceValue);
                    if (rfRuleItem != null)
                    {
                        receiveCodeCouponInfo = new WeChatReceiveCodeCouponInfo();

                        receiveCodeCouponInfo.billId = billId;
                        receiveCodeCouponInfo.promId = offerCodeCouponRule.promId;
                        receiveCodeCouponInfo.promName = offerCodeCouponRule.promName;
                        receiveCodeCouponInfo.codeCouponId = codeCouponId;
                        receiveCodeCouponInfo.codeCouponName = rfRuleItem.codeCouponName;
                        receiveCodeCouponInfo.couponTypeId = offerCodeCouponRule.couponTypeId;
                        receiveCodeCouponInfo.useBeginDate = offerCodeCouponRule.useBeginDate;
                        receiveCodeCouponInfo.useEndDate = offerCodeCouponRule.useEndDate;
                        receiveCodeCouponInfo.useDays = offerCodeCouponRule.useDays;
                        receiveCodeCouponInfo.anotherCodeCouponName = rfRuleItem.anotherCodeCouponName;
                        receiveCodeCouponInfo.faceValue = faceValue;
                        receiveCodeCouponInfo.ruleId = rfRuleItem.ruleId;
                        receiveCodeCouponInfo.ruleName = rfRuleItem.ruleName;
                        receiveCodeCouponInfo.limitNumber = rfRuleItem.limitNumber;
                        receiveCodeCouponInfo.limitNumberOfEveryDay = rfRuleItem.limitNumberOfEveryDay;
                        receiveCodeCouponInfo.limitNumberOfSingleMember = rfRuleItem.limitNumberOfSingleMember;
                        receiveCodeCouponInfo.limitNumberOfSingleMemberEveryDay = rfRuleItem.limitNumberOfSingleMemberEveryDay;
                        receiveCodeCouponInfo.promptOfAllLimit = rfRuleItem.promptOfAllLimit;
                        receiveCodeCouponInfo.promptOfEveryDayLimit = rfRuleItem.promptOfEveryDayLimit;
                        receiveCodeCouponInfo.promptOfSingleMemberLimit = rfRuleItem.promptOfSingleMemberLimit;
                        receiveCodeCouponInfo.promptOfSingleMemberEveryDayLimit = rfRuleItem.promptOfSingleMemberEveryDayLimit;
                        receiveCodeCouponInfo.giftPackageFlag = rfRuleItem.giftPackageFlag;
                        // money comes from the item's totalMoney, and bj_jezh from the item, for a
                        // single coupon.
                        receiveCodeCouponInfo.money = rfRuleItem.totalMoney;
                        receiveCodeCouponInfo.bj_jezh = rfRuleItem.bj_jezh;
                    }
                }
                else if (bj_lb == 2)
                {
                    AppOfferCodeCouponRuleLBItem rfRuleItem = offerCodeCouponRule.FindRulLBItem(codeCouponId);
                    if (rfRuleItem != null)
                    {
                        receiveCodeCouponInfo = new WeChatReceiveCodeCouponInfo();

                        receiveCodeCouponInfo.billId = billId;
                        receiveCodeCouponInfo.promId = offerCodeCouponRule.promId;
                        receiveCodeCouponInfo.promName = offerCodeCouponRule.promName;
                        receiveCodeCouponInfo.codeCouponId = codeCouponId;
                        receiveCodeCouponInfo.codeCouponName = rfRuleItem.codeCouponName;
                        // For a package, couponTypeId, faceValue and bj_jezh are left unset on the
                        // header; each component coupon listed below carries its own values.
                        receiveCodeCouponInfo.useBeginDate = offerCodeCouponRule.useBeginDate;
                        receiveCodeCouponInfo.useEndDate = offerCodeCouponRule.useEndDate;
                        receiveCodeCouponInfo.useDays = offerCodeCouponRule.useDays;
                        receiveCodeCouponInfo.anotherCodeCouponName = rfRuleItem.anotherCodeCouponName;
                        receiveCodeCouponInfo.ruleId = rfRuleItem.ruleId;
                        receiveCodeCouponInfo.ruleName = rfRuleItem.ruleName;
                        receiveCodeCouponInfo.limitNumber = rfRuleItem.limitNumber;
                        receiveCodeCouponInfo.limitNumberOfEveryDay = rfRuleItem.limitNumberOfEveryDay;
                        receiveCodeCouponInfo.limitNumberOfSingleMember = rfRuleItem.limitNumberOfSingleMember;
                        receiveCodeCouponInfo.limitNumberOfSingleMemberEveryDay = rfRuleItem.limitNumberOfSingleMemberEveryDay;
                        receiveCodeCouponInfo.promptOfAllLimit = rfRuleItem.promptOfAllLimit;
                        receiveCodeCouponInfo.promptOfEveryDayLimit = rfRuleItem.promptOfEveryDayLimit;
                        receiveCodeCouponInfo.promptOfSingleMemberLimit = rfRuleItem.promptOfSingleMemberLimit;
                        receiveCodeCouponInfo.promptOfSingleMemberEveryDayLimit = rfRuleItem.promptOfSingleMemberEveryDayLimit;
                        receiveCodeCouponInfo.giftPackageFlag = rfRuleItem.giftPackageFlag;
                        receiveCodeCouponInfo.money = rfRuleItem.totalMoney;
                        if (receiveCodeCouponInfo.CodeCoupons == null)
                            receiveCodeCouponInfo.CodeCoupons = new List<ReceiveCodeCoupons>();

                        // Only the package branch uses the database, through the caller's cmd, so
                        // the single-coupon branch works without a live command.
                        StringBuilder sb = new StringBuilder();
                        cmd.Parameters.Clear();
                        sb.Length = 0;

                        // Lists the coupons inside package codeCouponId by joining BMQLBDEF, its
                        // items and BMQDEF. Each row becomes one ReceiveCodeCoupons entry.
                        sb.Append(@"select B.BMQID,B.MZJE,C.BMQMC,C.YHQID,C.BJ_JEZH,B.BMQFFGZID");
                        sb.Append(@" from BMQLBDEF A,BMQLBDEFITEM B,BMQDEF C");
                        sb.Append(@" where A.LBID=B.LBID and B.BMQID=C.BMQID");
                        sb.Append(" and A.LBID=").Append(codeCouponId);

                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbDataReader dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            ReceiveCodeCoupons ReceiveItem = new ReceiveCodeCoupons();
                            receiveCodeCouponInfo.CodeCoupons.Add(ReceiveItem);

                            // The column indexes follow the select list: 0 is BMQID, 1 is MZJE, 2
                            // is BMQMC, 3 is YHQID, 4 is BJ_JEZH and 5 is BMQFFGZID.
                            ReceiveItem.codeCouponId = DbUtils.GetInt(dr, 0);
                            // The name is read using the platform's character-set setting and a
                            // length argument of 200.
                            ReceiveItem.codeCouponName = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            ReceiveItem.faceValue = DbUtils.GetDouble(dr, 1);
                            ReceiveItem.couponTypeId = DbUtils.GetInt(dr, 3);
                            // Component coupons take their use window and day count from the
                            // activity, not from their own rows.
                            ReceiveItem.useBeginDate = offerCodeCouponRule.useBeginDate;
                            ReceiveItem.useEndDate = offerCodeCouponRule.useEndDate;
                            ReceiveItem.useDays = offerCodeCouponRule.useDays;
                            ReceiveItem.bj_jezh = DbUtils.GetInt(dr, 4);
                            ReceiveItem.bmqffgzid = DbUtils.GetInt(dr, 5);
                        }
                        dr.Close();
                        cmd.Parameters.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// 查询微信游戏规则
        /// </summary>
        /// <param name="SellGameRuleList"></param>
        /// <param name="cmd"></param>
        /// <param name="serverTime"></param>
        /// <param name="publicid"></param>
        /// <param name="conn"></param>
        public static void LookupSellGameRule(List<WeChatSellGameRule> SellGameRuleList, DbCommand cmd, DateTime serverTime, int publicid, DbConnection conn, int storeId, string m_authId)
        {

            // Finds the newest active game bill for the merchant that lists the store and whose
            // KSRQ to JSRQ range holds today. It adds at most one WeChatSellGameRule, built from
            // the pool.
            StringBuilder sb = new StringBuilder();
            cmd.Parameters.Clear();
            sb.Length = 0;
            sb.Append(@"select A.GZID,A.JLBH,A.LJYXQ,A.BZ,B.MDID from WX_XFLPFFDYD A,WX_XFLPFFDYDITEM_MD B where A.JLBH = B.JLBH and A.STATUS=2 and A.PUBLICID=").Append(publicid);
            sb.Append(" and A.KSRQ<=");
            DbUtils.SpellSqlParameter(conn, sb, "", "RQ", "");
            sb.Append(" and A.JSRQ>=");
            DbUtils.SpellSqlParameter(conn, sb, "", "RQ", "");
            sb.Append(" and B.MDID=").Append(storeId);
            sb.Append(" order by JLBH desc");
            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            // RQ is bound to serverTime.Date, so a game whose JSRQ is midnight today still counts
            // for the whole day.
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
            DbDataReader dr = cmd.ExecuteReader();//查询微信游戏规则
            // Only the first row, the highest JLBH, is used, so the list grows by at most one
            // entry per call.
            if (dr.Read())
            {
                int rfbillId = DbUtils.GetInt(dr, 1);

                WeChatSellGamePoolRule Sellrule = WXPromGameRuleBillPool.GetRule(rfbillId, serverTime, m_authId);
                if (Sellrule != null)
                {
                    WeChatSellGameRule SellGameRuleInfo = new WeChatSellGameRule();
                    SellGameRuleList.Add(SellGameRuleInfo);
                    SellGameRuleInfo.billId = rfbillId;
                    SellGameRuleInfo.ruleId = Sellrule.ruleId;
                    SellGameRuleInfo.brief = Sellrule.brief;
                    SellGameRuleInfo.limitNote = Sellrule.limitNote;
                    SellGameRuleInfo.limitNumber = Sellrule.limitNumber;
                    SellGameRuleInfo.prizeValidDate = Sellrule.prizeValidDate;
                    SellGameRuleInfo.ruleBrief = Sellrule.ruleBrief;
                    SellGameRuleInfo.ruleName = Sellrule.ruleName;
                    SellGameRuleInfo.ruleType = Sellrule.ruleType;
                    SellGameRuleInfo.ruleCalcType = Sellrule.ruleCalcType;
                    // giftGroups and countList are assigned directly, while storeItem below is
                    // rebuilt entry by entry.
                    SellGameRuleInfo.giftGroups = Sellrule.giftGroups;
                    SellGameRuleInfo.countList = Sellrule.countList;
                    SellGameRuleInfo.beginDate = Sellrule.beginDate;
                    SellGameRuleInfo.endDate = Sellrule.endDate;
                    SellGameRuleInfo.status = Sellrule.status;
                    SellGameRuleInfo.storeId = Sellrule.storeId;
                    SellGameRuleInfo.gameImg = Sellrule.gameImg;
                    if (Sellrule.storeItem != null)
                    {
                        if (SellGameRuleInfo.storeItem == null)
                            SellGameRuleInfo.storeItem = new List<WeChatSellGameRuleStore>();

                        foreach (WeChatSellGamePoolRuleStore item in Sellrule.storeItem)
                        {
                            WeChatSellGameRuleStore ruleInfo = new WeChatSellGameRuleStore();
                            SellGameRuleInfo.storeItem.Add(ruleInfo);
                            // Each store entry is stamped with the bill id from the query row.
                            ruleInfo.billId = rfbillId;
                            ruleInfo.storeId = item.storeId;
                        }
                    }
                }
            }
            dr.Close();
            cmd.Parameters.Clear();
        }
        /// <summary>  
        /// 获取游戏  
        /// </summary>  
        /// <param name="msg"></param>
        /// <param name="cmd"></param>
        /// <param name="publicId"></param>
        /// <param name="billId"></param>
        /// <param name="SellGameRule"></param>
        public static void GetPromSellBillList(out string msg, DbCommand cmd, int publicId, int billId, out WeChatSellGameRule SellGameRule, DbConnection conn, string m_authId)
        {
            // Checks that an active game bill with this id exists for the merchant, then copies
            // the pool rule. The copy includes the daily and per-member limits that
            // LookupSellGameRule leaves out.
            msg = String.Empty;
            SellGameRule = null;
            StringBuilder sb = new StringBuilder();

            int Count = 0;
            //获取当前服务器时间
            DateTime serverTime = DbUtils.GetDbServerTime(cmd);

            cmd.Parameters.Clear();
            sb.Length = 0;

            // COUNT(1) always returns one row, so Count reflects whether the bill exists. No dates
            // are checked in this SQL.
            sb.Append(@"select COUNT(1)  from WX_XFLPFFDYD A where A.STATUS=2 and A.PUBLICID=").Append(publicId);
            sb.Append(" and A.JLBH=").Append(billId);

            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbDataReader Dr = cmd.ExecuteReader();
            if (Dr.Read())
            {
                Count = DbUtils.GetInt(Dr, 0);
            }
            Dr.Close();

            // A zero count sets the expired-or-invalid message and leaves SellGameRule null. A
            // bill that exists in the table but not in the pool leaves msg empty and SellGameRule
            // null.
            if (Count == 0)
            {
                msg = "活动已过期或者无效！";
            }
            else
            {
                // The pool receives the database server time, so any date screening for this bill
                // happens there.
                WeChatSellGamePoolRule Promrule = WXPromGameRuleBillPool.GetRule(billId, serverTime, m_authId);
                if (Promrule != null)
                {
                    SellGameRule = new WeChatSellGameRule();

                    SellGameRule.billId = billId;
                    SellGameRule.ruleId = Promrule.ruleId;
                    SellGameRule.brief = Promrule.brief;
                    SellGameRule.limitNote = Promrule.limitNote;
                    SellGameRule.limitNumber = Promrule.limitNumber;
                    SellGameRule.limitNumberDay = Promrule.limitNumberDay;
                    SellGameRule.limitNoteDay = Promrule.limitNoteDay;
                    SellGameRule.limitNumberHy = Promrule.limitNumberHy;
                    SellGameRule.limitNoteHy = Promrule.limitNoteHy;
                    SellGameRule.limitNumberHyDay = Promrule.limitNumberHyDay;
                    SellGameRule.limitNoteHyDay = Promrule.limitNoteHyDay;
                    SellGameRule.prizeValidDate = Promrule.prizeValidDate;
                    SellGameRule.ruleBrief = Promrule.ruleBrief;
                    SellGameRule.ruleName = Promrule.ruleName;
                    SellGameRule.ruleType = Promrule.ruleType;
                    SellGameRule.ruleCalcType = Promrule.ruleCalcType;
                    SellGameRule.giftGroups = Promrule.giftGroups;
                    SellGameRule.countList = Promrule.countList;
                    SellGameRule.beginDate = Promrule.beginDate;
                    SellGameRule.endDate = Promrule.endDate;
                    SellGameRule.status = Promrule.status;
                    SellGameRule.gameImg = Promrule.gameImg;
                    SellGameRule.storeId = Promrule.storeId;
                    if (Promrule.storeItem != null)
                    {
                        if (SellGameRule.storeItem == null)
                            SellGameRule.storeItem = new List<WeChatSellGameRuleStore>();

                        foreach (WeChatSellGamePoolRuleStore item in Promrule.storeItem)
                        {
                            WeChatSellGameRuleStore ruleInfo = new WeChatSellGameRuleStore();
                            SellGameRule.storeItem.Add(ruleInfo);
                            ruleInfo.billId = billId;
                            ruleInfo.storeId = item.storeId;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// 查询游戏规则,通过HTTP访问调用过来的  
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="cmd"></param>
        /// <param name="publicId"></param>
        /// <param name="billId"></param>
        /// <param name="SellGameRule"></param>
        public static void GetPromSellBillListPool(out string msg, DbCommand cmd, int publicId, int billId, out WeChatSellGamePoolRule SellGameRule, DbConnection conn, string m_authId)
        {
            msg = String.Empty;
            StringBuilder sb = new StringBuilder();

            //获取当前服务器时间
            DateTime serverTime = DbUtils.GetDbServerTime(cmd);

            // SellGameRule starts as a new empty rule, so the caller never receives null. It is
            // replaced only when the pool knows billId. msg is always empty, and no SQL runs apart
            // from reading the server time.
            SellGameRule = new WeChatSellGamePoolRule();

            // The pool object itself is returned, not a copy built field by field as in
            // GetPromSellBillList.
            WeChatSellGamePoolRule Promrule = WXPromGameRuleBillPool.GetRule(billId, serverTime, m_authId);
            if (Promrule != null)
            {
                SellGameRule = Promrule;
            }
        }

        /// <summary>
        /// 查询现金卡规则
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="cmd"></param>
        /// <param name="publicid"></param>
        /// <param name="storeid"></param>
        /// <param name="serverTime"></param>
        /// <param name="conn"></param>
        /// <param name="rules"></param>
        public static void GetCashCardRule(out string msg, DbCommand cmd, int publicid, int storeid, DateTime serverTime, DbConnection conn, out WeChatCashCardRule rules, string m_authId)
        {
            // Picks the newest active WX_CZZHDYD bill whose KSRQ to JSRQ range holds today and
            // returns the pool rule for it. The result is null when no row matches or the pool has
            // nothing for the id.
            msg = String.Empty;
            StringBuilder sb = new StringBuilder();
            rules = null;

            string jlbh = string.Empty;
            int ruleId = 0;
            cmd.Parameters.Clear();
            sb.Length = 0;
            sb.Append(@" select JLBH, GZID,TITLE from  WX_CZZHDYD where ");
            sb.Append(@"  STATUS=2");
            sb.Append(" and KSRQ<=");
            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sb, "", "RQ", "");
            sb.Append(" and JSRQ>=");
            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sb, "", "RQ", "");
            sb.Append(" order by JLBH desc");
            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            // RQ is bound to the date part of serverTime and is shared by both range comparisons.
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
            DbDataReader dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                // Column 0 (JLBH), the bill number, is the value that keys the pool.
                ruleId = DbUtils.GetInt(dr, 0);
            }
            dr.Close();

            // With no row, ruleId stays 0 and is still passed to GetRule, and rules is set only
            // for a non-null result.
            WeChatCashCardRule ruleBill = CashCashCardrule.GetRule(ruleId, m_authId);
            if (ruleBill != null)
            {
                rules = ruleBill;
            }

        }
    }
}
