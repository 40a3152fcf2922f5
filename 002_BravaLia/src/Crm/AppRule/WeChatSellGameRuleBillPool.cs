/*
 * Holds a WeChat sales-game rule in memory and caches each one after loading it from the CRM
 * database, along with the data shapes its pieces fill. GetRule is the entry point. Under a lock
 * on the shared list, it first drops every cached rule whose endDate is before the server's date.
 * It then returns the first entry that matches both the caller's authId and billId, or else calls
 * CreateRule and caches any non-null result stamped with that authId. CreateRule runs a fixed
 * chain of queries on one connection and one command, closing each reader before the next. The
 * second namespace holds serializable request and response envelopes and payloads for card-related
 * API calls.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using EVVONEX.Pub;

namespace BravaLia.Crm.AppRule
{
    /// <summary>
    /// 微信销售游戏池规则对象
    /// </summary>
    public class WeChatSellGamePoolRule
    {
        /// <summary>
        /// Key of the header row (matched against column JLBH) and, together with m_authId, the key
        /// GetRule uses to find a cached entry.
        /// </summary>
        public int billId { get; set; }
        /// <summary>
        /// Read from the header's GZID column. Every query after the header (time slots, prizes,
        /// values, limits) filters on this value rather than on billId, so bills that share a GZID
        /// load the same child rows.
        /// </summary>
        public int ruleId { get; set; }
        public string ruleName { get; set; }
        public string ruleBrief { get; set; }
        /// <summary>
        /// Read from column XFLX of the rule table.
        /// </summary>
        public int ruleType { get; set; }
        /// <summary>
        /// Read from column XFCLFS, the last column of the header query.
        /// </summary>
        public int ruleCalcType { get; set; }
        public DateTime prizeValidDate { get; set; }
        public string brief { get; set; }//brief
        /// <summary>
        /// CreateRule seeds this list with the header's own store and then appends one entry per
        /// row of the store table. A store listed in both places therefore appears twice.
        /// </summary>
        public List<WeChatSellGamePoolRuleStore> storeItem { get; set; }
        public DateTime beginDate { get; set; }
        /// <summary>
        /// GetRule purges an entry once serverTime.Date is later than this value. An endDate on the
        /// same calendar day as serverTime, at any time of day, keeps the entry; one from the day
        /// before removes it.
        /// </summary>
        public DateTime endDate { get; set; }
        public int status { get; set; }
        /// <summary>
        /// Total limit from XZSL, with its message in limitNote. The Day, Hy and HyDay pairs below
        /// come from the matching _D, _HY and _HY_D columns.
        /// </summary>
        public int limitNumber { get; set; }
        public string limitNote { get; set; }
        /// <summary>
        /// Stays null when the prize query returns no rows, so readers must null-check before
        /// iterating.
        /// </summary>
        public List<WeChatSellGameGiftGroup> giftGroups { get; set; }
        /// <summary>
        /// Filled from two tables in turn. Consumption rows set inx and leave hth empty. SHHT rows
        /// set hth and leave inx at 0.
        /// </summary>
        public List<WeChatSellGameGZItem_CSXZ> countList { get; set; }
        /// <summary>
        /// Not assigned in the constructor, so it is 0 and its note is null (not empty) until
        /// CreateRule reads them from the header row.
        /// </summary>
        public int limitNumberDay { get; set; }
        public string limitNoteDay { get; set; }
        public int limitNumberHy { get; set; }
        public string limitNoteHy { get; set; }
        public int limitNumberHyDay { get; set; }
        public string limitNoteHyDay { get; set; }
        /// <summary>
        /// Header MDID column. The same value becomes the first entry of storeItem.
        /// </summary>
        public int storeId { get; set; }//店面ID
        /// <summary>
        /// Stored after passing the raw IMG_GAME text through ImageMakeBuildWildeUrl.
        /// </summary>
        public string gameImg { get; set; }
        /// <summary>
        /// Null unless at least one time-slot row exists for ruleId.
        /// </summary>
        public List<WeChatSellGamePoolRuleSD> SDList { get; set; }

        /// <summary>
        /// Every list starts null here, and SDList and the Day/Hy limit fields are left at their
        /// type defaults. A rule that CreateRule does not fill keeps these values.
        /// </summary>
        public WeChatSellGamePoolRule()
        {
            billId = 0;
            ruleId = 0;
            ruleName = string.Empty;
            ruleBrief = string.Empty;
            ruleType = 0;
            ruleCalcType = 0;
            prizeValidDate = DateTime.MinValue;
            brief = string.Empty;
            storeItem = null;
            beginDate = DateTime.MinValue;
            endDate = DateTime.MinValue;
            status = 0;
            limitNumber = 0;
            limitNote = string.Empty;
            giftGroups = null;
            countList = null;
            storeId = 0;
            gameImg = string.Empty;
        }
        //12.19新增 是否指定机构
        public string m_authId = "0";
    }

    /// <summary>
    /// One time slot of a rule, read from WX_XFLPFFGZ_SD. RQ1/RQ2 are dates and SJ1/SJ2 are kept as
    /// unparsed strings.
    /// </summary>
    public class WeChatSellGamePoolRuleSD
    {
        /// <summary>
        /// Set from the parent rule's ruleId, not from the GZID column the query returns.
        /// </summary>
        public int GZID { get; set; }
        public int SDID { get; set; }//SDID
        public DateTime RQ1 { get; set; }//RQ1
        public DateTime RQ2 { get; set; }//RQ2
        public string SJ1 { get; set; }
        public string SJ2 { get; set; }
        /// <summary>
        /// Prize groups for this slot, in descending XH order. Null if the slot has none.
        /// </summary>
        public List<WeChatSellGameSDGiftGroup> SDgiftGroups { get; set; }

        public WeChatSellGamePoolRuleSD()
        {
            GZID = 0;
            SDID = 0;
            RQ1 = DateTime.MinValue;
            RQ2 = DateTime.MinValue;
            SJ1 = string.Empty;
            SJ2 = string.Empty;
            SDgiftGroups = null;
        }
    }

    /// <summary>
    /// One store the rule applies to, pairing the bill with a store id.
    /// </summary>
    public class WeChatSellGamePoolRuleStore
    {
        public int billId { get; set; }
        public int storeId { get; set; }

        public WeChatSellGamePoolRuleStore()
        {
            billId = 0;
            storeId = 0;
        }
    }

    /// <summary>
    /// 微信活动规则对象
    /// </summary>
    public class WeChatSellGameGZItem//活动规则列表
    {
        /// <summary>
        /// The fields default to zero, empty strings and null lists. Nothing in CreateRule fills
        /// this type.
        /// </summary>
        public int billId { get; set; }//活动单据id
        public int ruleId { get; set; } //规则ID---
        public string ruleName { get; set; } //规则名称---
        public string ruleBrief { get; set; } //规则说明brief---
        public int ruleType { get; set; } //规则类型 GZLX
        public int LimitNumberOfOnePromotion { get; set; }//一次促销获得的赠品数量上限
        public string LimitNoteOfOnePromotion { get; set; }//一次促销获得赠品数量上限提示信息
        public List<WeChatSellGameGiftGroup> GiftGroups { get; set; }
        public List<WeChatSellGameGZItem_CSXZ> CSXZ { get; set; }

        public WeChatSellGameGZItem()
        {
            billId = 0;
            ruleId = 0;
            ruleName = string.Empty;
            ruleBrief = string.Empty;
            ruleType = 0;
            LimitNumberOfOnePromotion = 0;
            LimitNoteOfOnePromotion = string.Empty;
            GiftGroups = null;
            CSXZ = null;
        }
    }

    /// <summary>
    /// One consumption limit: spending amount moneyBase (JE) and count (CJCS). CreateRule sets
    /// either inx (from XH) or hth (from SHHTID), depending on the source table.
    /// </summary>
    public class WeChatSellGameGZItem_CSXZ //参数限制
    {
        public int ruleId { get; set; }//GZID

        public int inx { get; set; }
        /// <summary>
        /// Holds the decimal text of the integer SHHTID, e.g. 42 becomes "42". It stays "" for rows
        /// from the consumption table.
        /// </summary>
        public string hth { get; set; }
        public double moneyBase { get; set; } //金额
        public int counts { get; set; }
        /// <summary>
        /// CreateRule does not fill this list, so it remains null on loaded rules.
        /// </summary>
        public List<WeChatSellGameGZItem_CSXZItem> LimitItem { get; set; }

        public WeChatSellGameGZItem_CSXZ()
        {
            ruleId = 0;
            inx = 0;
            hth = "";
            moneyBase = 0;
            counts = 0;
            LimitItem = null;
        }
    }

    /// <summary>
    /// Category and company codes carrying the same ruleId and inx keys as
    /// WeChatSellGameGZItem_CSXZ. All fields start at zero or empty.
    /// </summary>
    public class WeChatSellGameGZItem_CSXZItem//参数限制类型
    {
        public int ruleId { get; set; }//GZID
        public int inx { get; set; }//INX
        public int categoryId { get; set; }//分类ID
        public string categoryCode { get; set; }//分类
        public string componyCode { get; set; }

        public WeChatSellGameGZItem_CSXZItem()
        {
            ruleId = 0;
            inx = 0;
            categoryId = 0;
            categoryCode = string.Empty;
            componyCode = string.Empty;
        }
    }

    /// <summary>
    /// One prize row of a rule. It is joined with the coupon table for its name and with the level
    /// table for LevelName and display order.
    /// </summary>
    public class WeChatSellGameGiftGroup
    {
        /// <summary>
        /// Read from column JC. Also the filter CreateRule uses when loading ValList.
        /// </summary>
        public int prizeLevel = 0; //精彩Or谢谢惠顾
        public int giftGroupId = 0; //礼券ID
        public string giftGoupName = string.Empty; //礼券名称
        /// <summary>
        /// Read from column FFSL.
        /// </summary>
        public int giftGroupNumber = 0; //礼券数量
        public string prizeNote = string.Empty;//刷新规则提示
        public int limitNumberDay = 0; //一天获得的同精彩上限
        public string limitNumberDayNote = string.Empty;//一天获得的同精彩上限提示
        public string LevelName = string.Empty;//等级名称
        /// <summary>
        /// CreateRule never sets these flags, so loaded groups start with both false.
        /// </summary>
        public bool isOverLimitNumber = false;//是否超过总数限制
        public bool isOverLimitNumberDay = false;//是否超过日数限制

        public DateTime RQ1 = DateTime.MinValue;
        public DateTime RQ2 = DateTime.MinValue;
        public string SJ1 = string.Empty;
        public string SJ2 = string.Empty;
        /// <summary>
        /// Stored as the text of a double from column GL. Because double.ToString follows the
        /// current culture, 0.25 may become "0,25" in a culture that uses a decimal comma.
        /// </summary>
        public String GL = string.Empty;//中奖概率
        /// <summary>
        /// Created as an empty list, so CreateRule only appends to it. One entry is added per VAL
        /// row for this rule and level, in the order the reader returns them. Two groups with the
        /// same prizeLevel receive the same values.
        /// </summary>
        public List<AppGiftGroupVal> ValList = new List<AppGiftGroupVal>(); //奖品优先级
        /// <summary>
        /// Left null by CreateRule.
        /// </summary>
        public List<AppGiftGroupItem> GiftGroupItems = null;
    }
    //刷新专用：时段关联
    public class WeChatSellGameSDGiftGroup
    {
        /// <summary>
        /// Set from the parent rule's ruleId.
        /// </summary>
        public int GZID = 0;
        public int SDID = 0;//SDID
        public int prizeLevel = 0; //精彩Or谢谢惠顾
        public int giftGroupId = 0; //礼券ID
        public string giftGoupName = string.Empty; //礼券名称
        /// <summary>
        /// Read from WXTS. The limit note comes from XZTS and is replaced with a fixed
        /// slot-exhausted message when that column is empty.
        /// </summary>
        public string prizeNote = string.Empty;//刷新规则提示
        public int limitNumber = 0; //一天获得的同精彩上限
        public string limitNumberNote = string.Empty;//一天获得的同精彩上限提示
        /// <summary>
        /// Not assigned by CreateRule, so it stays 0.
        /// </summary>
        public int INX = 0;
        public List<AppGiftGroupVal> ValList = new List<AppGiftGroupVal>(); //奖品优先级
        public List<AppGiftGroupItem> GiftGroupItems = null;
        /// <summary>
        /// Per-slot schedule rows from WX_XFLPFFGZ_SD_LP_ITEM for this group's SDID and prizeLevel.
        /// Null when there are none.
        /// </summary>
        public List<WeChatSellGameSDGiftGroupItem> SDGiftGroupItem = null;
    }
    /// <summary>
    /// Schedule row under a slot prize group. GZID, SDID and prizeLevel are copied from the parent
    /// group, not read from the query.
    /// </summary>
    public class WeChatSellGameSDGiftGroupItem
    {
        public int GZID = 0;
        public int SDID = 0;//SDID
        public int prizeLevel = 0; //精彩Or谢谢惠顾
        public int INX = 0;
        public DateTime RQ1 = DateTime.MinValue;
        public DateTime RQ2 = DateTime.MinValue;
        public string SJ1 = string.Empty;
        public string SJ2 = string.Empty;
        public String GL = string.Empty;//中奖概率
    }

    //微信销售游戏池规则共享对象
    public class WeChatSellGameRuleBillPool
    {
        /// <summary>
        /// Instance-level cache, also used as the lock object. Only GetRule touches it, and always
        /// inside that lock, so each pool instance serializes its own lookups and loads.
        /// </summary>
        private List<WeChatSellGamePoolRule> SellGamePoolRuleList = new List<WeChatSellGamePoolRule>();

        /// <summary>
        /// 获取销售游戏池规则
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="serverTime"></param>
        /// <param name="m_authId"></param>
        /// <returns></returns>
        public WeChatSellGamePoolRule GetRule(int billId, DateTime serverTime, string m_authId)
        {
            WeChatSellGamePoolRule app = null;
            //12.19新增 不同机构使用同一ID活动
            lock (SellGamePoolRuleList)
            {
                //清理过期规则
                if (SellGamePoolRuleList != null && SellGamePoolRuleList.Count > 0)
                {
                    // Any runs first, so RemoveAll only runs when at least one rule has expired.
                    // Both checks compare the date part of serverTime with the full endDate.
                    if (SellGamePoolRuleList.Any(o => serverTime.Date.CompareTo(o.endDate) > 0))
                    {
                        SellGamePoolRuleList.RemoveAll(o => serverTime.Date.CompareTo(o.endDate) > 0);
                    }
                }

                // Linear scan. The first entry matching both authId and billId is returned.
                // Returning from inside the lock block still releases the lock.
                for (int i = 0; i < SellGamePoolRuleList.Count; i++)
                {
                    if (SellGamePoolRuleList[i].m_authId == m_authId) //证明是当前机构
                    {
                        if (SellGamePoolRuleList[i].billId == billId)
                        {
                            app = SellGamePoolRuleList[i];
                            return app;
                        }
                    }
                }
                //没有增加规则到集合
                var item = CreateRule(billId, m_authId);
                // CreateRule runs while the lock is held, so other callers wait for the database
                // load to finish. A null result (no header row) is not cached, so the next call
                // queries again.
                if (item != null)
                {
                    // Stamped before adding so that later lookups with the same authId hit this
                    // entry.
                    item.m_authId = m_authId; //加入机构
                    SellGamePoolRuleList.Add(item);
                }
                app = item;
            }
            // Null when CreateRule found no header row for billId.
            return app;
        }

        /// <summary>
        /// Builds one rule from a single connection. The steps are: header, extra stores, time
        /// slots, each slot's prize groups with their schedule and value rows, rule-wide prizes
        /// with their values, and finally both limit tables. When no header row exists, it skips
        /// everything else and returns null.
        /// </summary>
        private WeChatSellGamePoolRule CreateRule(int billId, string m_authId)
        {
            WeChatSellGamePoolRule item = null;
            DbConnection conn;
            // Connection obtained by the name "CRMDB". Every query below reuses it and the single
            // dCmd.
            conn = BravaLia.Crm.AppServer.DbConnManager.GetDbConnection("CRMDB");
            DbCommand dCmd = conn.CreateCommand();
            DbDataReader dr = null;
            // Reused for every query. Setting Length to 0 clears it before each new statement is
            // built.
            StringBuilder sqlstr = new StringBuilder();

            try
            {
                try
                {
                    conn.Open();
                }
                catch (Exception E)
                {
                    // An open failure is rethrown as MyDbException built from the message and
                    // true. The outer catch passes it through unchanged instead of wrapping it
                    // with command text.
                    throw new MyDbException(E.Message, true);
                }

                try
                {
                    string systemName = BravaLia.Pub.DbUtils.GetDbSystemName(conn);

                    sqlstr.Length = 0;
                    // Joins the bill table A to the rule table B on GZID for one JLBH. The column
                    // positions here are the indexes the reads below use, so adding or reordering
                    // columns means shifting those indexes.
                    sqlstr.Append("SELECT A.GZID,A.KSRQ,A.JSRQ,A.STATUS,A.LJYXQ,A.BZ,B.GZMC,B.GZJS,B.XFLX,B.XZSL,B.XZTS,A.MDID,A.IMG_GAME,B.XZSL_D,B.XZTS_D,B.XZSL_HY,B.XZTS_HY,B.XZSL_HY_D,B.XZTS_HY_D,B.XFCLFS ");
                    sqlstr.Append(" FROM WX_XFLPFFDYD A,WX_XFLPFFGZ B  ");
                    sqlstr.Append(" WHERE A.GZID = B.GZID ");
                    sqlstr.Append("AND A.JLBH = ").Append(billId);
                    dCmd.CommandText = sqlstr.ToString();
                    // Every statement is written to the SQL log with the current time before it
                    // executes.
                    BravaLia.Crm.AppServer.CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dCmd.CommandText + "\r\n");
                    dr = dCmd.ExecuteReader();
                    // Only the first row is read. Any further rows from the join are ignored.
                    if (dr.Read())
                    {
                        item = new WeChatSellGamePoolRule();
                        item.billId = billId;
                        item.ruleId = BravaLia.Pub.DbUtils.GetInt(dr, 0);
                        item.beginDate = BravaLia.Pub.DbUtils.GetDateTime(dr, 1);
                        item.endDate = BravaLia.Pub.DbUtils.GetDateTime(dr, 2);
                        item.status = BravaLia.Pub.DbUtils.GetInt(dr, 3);
                        item.prizeValidDate = BravaLia.Pub.DbUtils.GetDateTime(dr, 4);
                        item.brief = BravaLia.Pub.DbUtils.GetString(dr, 5, BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 2000);
                        item.ruleName = BravaLia.Pub.DbUtils.GetString(dr, 6, BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        item.ruleBrief = BravaLia.Pub.DbUtils.GetString(dr, 7, BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                        item.ruleType = BravaLia.Pub.DbUtils.GetInt(dr, 8);
                        item.limitNumber = BravaLia.Pub.DbUtils.GetInt(dr, 9);
                        item.limitNote = BravaLia.Pub.DbUtils.GetString(dr, 10, BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                        item.storeId = BravaLia.Pub.DbUtils.GetInt(dr, 11);
                        // The image column is read with a 200-character length and turned into a
                        // URL before it is stored.
                        item.gameImg = BravaLia.Crm.AppServer.CrmPubUtils.ImageMakeBuildWildeUrl(BravaLia.Pub.DbUtils.GetString(dr, 12, BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                        item.limitNumberDay = BravaLia.Pub.DbUtils.GetInt(dr, 13);
                        item.limitNoteDay = BravaLia.Pub.DbUtils.GetString(dr, 14, BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                        item.limitNumberHy = BravaLia.Pub.DbUtils.GetInt(dr, 15);
                        item.limitNoteHy = BravaLia.Pub.DbUtils.GetString(dr, 16, BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                        item.limitNumberHyDay = BravaLia.Pub.DbUtils.GetInt(dr, 17);
                        item.limitNoteHyDay = BravaLia.Pub.DbUtils.GetString(dr, 18, BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        item.ruleCalcType = BravaLia.Pub.DbUtils.GetInt(dr, 19);
                        item.storeItem = new List<WeChatSellGamePoolRuleStore>();
                        // Seeds the store list with the header's own store before the extra-store
                        // query appends more.
                        item.storeItem.Add(new WeChatSellGamePoolRuleStore() { billId = billId, storeId = item.storeId });
                    }
                    // Each reader is closed before the next ExecuteReader on the same command and
                    // connection. An open reader would otherwise block the next query.
                    dr.Close();
                    dCmd.Parameters.Clear();

                    // With no header row, item is null and every query below is skipped.
                    if (item != null)
                    {
                        sqlstr.Length = 0;
                        // Extra stores for this bill, keyed by JLBH like the header.
                        sqlstr.Append(" select MDID from WX_XFLPFFDYDITEM_MD where JLBH=").Append(billId);
                        dCmd.CommandText = sqlstr.ToString();
                        BravaLia.Crm.AppServer.CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dCmd.CommandText + "\r\n");
                        dr = dCmd.ExecuteReader();
                        while (dr.Read())
                        {
                            if (item.storeItem == null) item.storeItem = new List<WeChatSellGamePoolRuleStore>();
                            WeChatSellGamePoolRuleStore tempItem = new WeChatSellGamePoolRuleStore();
                            item.storeItem.Add(tempItem);
                            tempItem.billId = billId;
                            tempItem.storeId = BravaLia.Pub.DbUtils.GetInt(dr, 0);
                        }
                        dr.Close();
                        dCmd.Parameters.Clear();

                        //加载时段信息
                        sqlstr.Length = 0;
                        // Slots are keyed by ruleId, not billId, so bills sharing a rule share
                        // their slots.
                        sqlstr.Append(" select GZID,SDID,RQ1,RQ2,SJ1,SJ2 from WX_XFLPFFGZ_SD where GZID=").Append(item.ruleId);
                        dCmd.CommandText = sqlstr.ToString();
                        BravaLia.Crm.AppServer.CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dCmd.CommandText + "\r\n");
                        dr = dCmd.ExecuteReader();
                        while (dr.Read())
                        {
                            if (item.SDList == null) item.SDList = new List<WeChatSellGamePoolRuleSD>();
                            WeChatSellGamePoolRuleSD tempItem = new WeChatSellGamePoolRuleSD();
                            item.SDList.Add(tempItem);
                            tempItem.GZID = item.ruleId;
                            tempItem.SDID = BravaLia.Pub.DbUtils.GetInt(dr, 1);
                            tempItem.RQ1 = BravaLia.Pub.DbUtils.GetDateTime(dr, 2);
                            tempItem.RQ2 = BravaLia.Pub.DbUtils.GetDateTime(dr, 3);
                            tempItem.SJ1 = BravaLia.Pub.DbUtils.GetString(dr, 4);
                            tempItem.SJ2 = BravaLia.Pub.DbUtils.GetString(dr, 5);
                        }
                        dr.Close();
                        dCmd.Parameters.Clear();

                        //加载时段信息，SDList
                        if (item.SDList != null)
                        {
                            // Each slot issues 1 prize query plus 2 queries per prize group. For
                            // example, 2 slots with 3 groups each run 2 + 12 = 14 queries.
                            for (int i = 0; i < item.SDList.Count; i++)
                            {
                                //加载礼券
                                sqlstr.Length = 0;
                                dCmd.Parameters.Clear();
                                //12.10新增 加上SP_XFLPFFGZ_LP 表没有SD, 全部都是0，影响出奖
                                sqlstr.Append(" select A.LBID,B.LBMC,A.JC,A.XZSL,A.WXTS,A.SDID,A.XZTS");
                                sqlstr.Append(" from WX_XFLPFFGZ_SD_LP A,MOBILE_LPZDEF_YHQ B");
                                sqlstr.Append(" where A.LBID=B.LBID and A.GZID=").Append(item.ruleId);
                                sqlstr.Append(" and A.SDID =").Append(item.SDList[i].SDID);
                                // Groups are appended in descending XH order, which is the order
                                // consumers of SDgiftGroups see.
                                sqlstr.Append(" order by A.XH desc");
                                dCmd.CommandText = sqlstr.ToString();
                                BravaLia.Crm.AppServer.CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dCmd.CommandText + "\r\n");
                                dr = dCmd.ExecuteReader();
                                while (dr.Read())
                                {
                                    if (item.SDList[i].SDgiftGroups == null) item.SDList[i].SDgiftGroups = new List<WeChatSellGameSDGiftGroup>();
                                    WeChatSellGameSDGiftGroup tempGift = new WeChatSellGameSDGiftGroup();
                                    item.SDList[i].SDgiftGroups.Add(tempGift);
                                    tempGift.GZID = item.ruleId;
                                    tempGift.giftGroupId = BravaLia.Pub.DbUtils.GetInt(dr, 0);
                                    tempGift.giftGoupName = BravaLia.Pub.DbUtils.GetString(dr, 1, BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                    tempGift.prizeLevel = BravaLia.Pub.DbUtils.GetInt(dr, 2);
                                    tempGift.limitNumber = BravaLia.Pub.DbUtils.GetInt(dr, 3);
                                    tempGift.prizeNote = BravaLia.Pub.DbUtils.GetString(dr, 4, BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                                    // SDID comes from the prize row itself, and the per-group
                                    // queries below filter on it.
                                    tempGift.SDID = BravaLia.Pub.DbUtils.GetInt(dr, 5);
                                    tempGift.limitNumberNote = BravaLia.Pub.DbUtils.GetString(dr, 6, BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                                    if (string.IsNullOrEmpty(tempGift.limitNumberNote))
                                    {
                                        tempGift.limitNumberNote = "当前时段，奖品发放完毕！";
                                    }
                                }
                                dr.Close();
                                dCmd.Parameters.Clear();
                                //加载礼券优先级
                                if (item.SDList[i].SDgiftGroups != null)
                                {
                                    for (int j = 0; j < item.SDList[i].SDgiftGroups.Count; j++)
                                    {
                                        //加载SD
                                        sqlstr.Length = 0;
                                        // Schedule rows for one slot, prize level and rule. The
                                        // INX column is selected, but only the date, time and GL
                                        // columns are copied.
                                        sqlstr.Append(" select JC,INX,RQ1,RQ2,SJ1,SJ2,GL from WX_XFLPFFGZ_SD_LP_ITEM where GZID = ").Append(item.ruleId);
                                        sqlstr.Append(" and SDID = ").Append(item.SDList[i].SDgiftGroups[j].SDID);
                                        sqlstr.Append(" and JC = ").Append(item.SDList[i].SDgiftGroups[j].prizeLevel);
                                        dCmd.CommandText = sqlstr.ToString();
                                        BravaLia.Crm.AppServer.CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dCmd.CommandText + "\r\n");
                                        dr = dCmd.ExecuteReader();
                                        while (dr.Read())
                                        {
                                            if (item.SDList[i].SDgiftGroups[j].SDGiftGroupItem == null) item.SDList[i].SDgiftGroups[j].SDGiftGroupItem = new List<WeChatSellGameSDGiftGroupItem>();
                                            WeChatSellGameSDGiftGroupItem tempGift = new WeChatSellGameSDGiftGroupItem();
                                            item.SDList[i].SDgiftGroups[j].SDGiftGroupItem.Add(tempGift);
                                            tempGift.GZID = item.ruleId;
                                            tempGift.SDID = item.SDList[i].SDgiftGroups[j].SDID;
                                            tempGift.prizeLevel = item.SDList[i].SDgiftGroups[j].prizeLevel;
                                            tempGift.RQ1 = BravaLia.Pub.DbUtils.GetDateTime(dr, 2);
                                            tempGift.RQ2 = BravaLia.Pub.DbUtils.GetDateTime(dr, 3);
                                            tempGift.SJ1 = BravaLia.Pub.DbUtils.GetString(dr, 4);
                                            tempGift.SJ2 = BravaLia.Pub.DbUtils.GetString(dr, 5);
                                            tempGift.GL = BravaLia.Pub.DbUtils.GetString(dr, 6);
                                        }
                                        dr.Close();
                                        dCmd.Parameters.Clear();
                                        //加载Val
                                        sqlstr.Length = 0;
                                        // Values are read from WX_XFLPFFGZ_LP_ITEM by rule and
                                        // level only. A slot group therefore gets the same values
                                        // as the rule-wide group with that prizeLevel.
                                        sqlstr.Append(" select JC,VAL from WX_XFLPFFGZ_LP_ITEM where GZID = ").Append(item.ruleId);
                                        sqlstr.Append(" and JC = ").Append(item.SDList[i].SDgiftGroups[j].prizeLevel);
                                        dCmd.CommandText = sqlstr.ToString();
                                        BravaLia.Crm.AppServer.CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dCmd.CommandText + "\r\n");
                                        dr = dCmd.ExecuteReader();
                                        while (dr.Read())
                                        {
                                            int tjc = BravaLia.Pub.DbUtils.GetInt(dr, 0);
                                            int tVal = BravaLia.Pub.DbUtils.GetInt(dr, 1);
                                            if (item.SDList[i].SDgiftGroups[j].ValList == null) item.SDList[i].SDgiftGroups[j].ValList = new List<AppGiftGroupVal>();
                                            AppGiftGroupVal newVpl = new AppGiftGroupVal();
                                            item.SDList[i].SDgiftGroups[j].ValList.Add(newVpl);
                                            newVpl.Val = tVal;
                                        }
                                        dr.Close();
                                        dCmd.Parameters.Clear();
                                    }
                                }
                            }
                        }
                        //加载奖品
                        sqlstr.Length = 0;
                        // Rule-wide prizes. C supplies the level name MC and SHOWINDEX, and the
                        // inner join drops prizes whose JC has no level definition.
                        sqlstr.Append(" select A.LBID,B.LBMC,A.JC,A.FFSL,A.WXZY,A.XZSL_DAY,A.WXTS_DAY,A.RQ1,A.RQ2,A.SJ1,A.SJ2,A.GL,C.MC,C.SHOWINDEX");
                        sqlstr.Append(" from WX_XFLPFFGZ_LP A,MOBILE_LPZDEF_YHQ B,MOBILE_JCDEF C");
                        sqlstr.Append(" where A.LBID=B.LBID ");
                        sqlstr.Append(" and A.GZID=").Append(item.ruleId);
                        sqlstr.Append(" and A.JC=C.JC");
                        // Sorted by display index, then by level, so giftGroups follows display
                        // order.
                        sqlstr.Append(" order by C.SHOWINDEX ASC,A.JC ASC");
                        dCmd.CommandText = sqlstr.ToString();
                        BravaLia.Crm.AppServer.CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dCmd.CommandText + "\r\n");
                        dr = dCmd.ExecuteReader();
                        while (dr.Read())
                        {
                            if (item.giftGroups == null) item.giftGroups = new List<WeChatSellGameGiftGroup>();
                            WeChatSellGameGiftGroup tempGift = new WeChatSellGameGiftGroup();
                            item.giftGroups.Add(tempGift);
                            tempGift.giftGroupId = BravaLia.Pub.DbUtils.GetInt(dr, 0);
                            tempGift.giftGoupName = BravaLia.Pub.DbUtils.GetString(dr, 1, BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            tempGift.prizeLevel = BravaLia.Pub.DbUtils.GetInt(dr, 2);
                            tempGift.giftGroupNumber = BravaLia.Pub.DbUtils.GetInt(dr, 3);
                            tempGift.prizeNote = BravaLia.Pub.DbUtils.GetString(dr, 4, BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                            tempGift.limitNumberDay = BravaLia.Pub.DbUtils.GetInt(dr, 5);
                            tempGift.limitNumberDayNote = BravaLia.Pub.DbUtils.GetString(dr, 6, BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                            tempGift.RQ1 = BravaLia.Pub.DbUtils.GetDateTime(dr, 7);
                            tempGift.RQ2 = BravaLia.Pub.DbUtils.GetDateTime(dr, 8);
                            tempGift.SJ1 = BravaLia.Pub.DbUtils.GetString(dr, 9);
                            tempGift.SJ2 = BravaLia.Pub.DbUtils.GetString(dr, 10);
                            tempGift.GL = BravaLia.Pub.DbUtils.GetDouble(dr, 11).ToString();
                            tempGift.LevelName = BravaLia.Pub.DbUtils.GetString(dr, 12, BravaLia.Crm.AppServer.CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
                        }
                        dr.Close();
                        dCmd.Parameters.Clear();
                        //加载奖品优先级
                        if (item.giftGroups != null)
                        {
                            // One value query per prize group. N groups cost N extra round trips.
                            for (int j = 0; j < item.giftGroups.Count; j++)
                            {
                                sqlstr.Length = 0;
                                sqlstr.Append(" select JC,VAL from WX_XFLPFFGZ_LP_ITEM where GZID = ").Append(item.ruleId);
                                sqlstr.Append(" and JC = ").Append(item.giftGroups[j].prizeLevel);
                                dCmd.CommandText = sqlstr.ToString();
                                BravaLia.Crm.AppServer.CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dCmd.CommandText + "\r\n");
                                dr = dCmd.ExecuteReader();
                                while (dr.Read())
                                {
                                    int tjc = BravaLia.Pub.DbUtils.GetInt(dr, 0);
                                    int tVal = BravaLia.Pub.DbUtils.GetInt(dr, 1);
                                    if (item.giftGroups[j].ValList == null) item.giftGroups[j].ValList = new List<AppGiftGroupVal>();
                                    AppGiftGroupVal newVpl = new AppGiftGroupVal();
                                    item.giftGroups[j].ValList.Add(newVpl);
                                    newVpl.Val = tVal;
                                }
                                dr.Close();
                                dCmd.Parameters.Clear();
                            }
                        }
                        //获取消费限制
                        sqlstr.Length = 0;
                        // Consumption limits: XH goes into inx, JE into moneyBase and CJCS into
                        // counts.
                        sqlstr.Append(" select GZID,XH,JE,CJCS from WX_XFLPFFGZ_XF where GZID = ").Append(item.ruleId);
                        dCmd.CommandText = sqlstr.ToString();
                        BravaLia.Crm.AppServer.CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dCmd.CommandText + "\r\n");
                        dr = dCmd.ExecuteReader();
                        while (dr.Read())
                        {
                            if (item.countList == null) item.countList = new List<WeChatSellGameGZItem_CSXZ>();
                            WeChatSellGameGZItem_CSXZ tempItem = new WeChatSellGameGZItem_CSXZ();
                            item.countList.Add(tempItem);
                            tempItem.ruleId = BravaLia.Pub.DbUtils.GetInt(dr, 0);
                            tempItem.inx = BravaLia.Pub.DbUtils.GetInt(dr, 1);
                            tempItem.moneyBase = BravaLia.Pub.DbUtils.GetDouble(dr, 2);
                            tempItem.counts = BravaLia.Pub.DbUtils.GetInt(dr, 3);
                        }
                        dr.Close();
                        dCmd.Parameters.Clear();

                        sqlstr.Length = 0;
                        // Rows from the SHHT table go into the same countList, after the
                        // consumption rows.
                        sqlstr.Append(" select GZID,SHHTID,JE,CJCS from WX_XFLPFFGZ_SHHT where GZID = ").Append(item.ruleId);
                        dCmd.CommandText = sqlstr.ToString();
                        BravaLia.Crm.AppServer.CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dCmd.CommandText + "\r\n");
                        dr = dCmd.ExecuteReader();
                        while (dr.Read())
                        {
                            if (item.countList == null) item.countList = new List<WeChatSellGameGZItem_CSXZ>();
                            WeChatSellGameGZItem_CSXZ tempItem = new WeChatSellGameGZItem_CSXZ();
                            item.countList.Add(tempItem);
                            tempItem.ruleId = BravaLia.Pub.DbUtils.GetInt(dr, 0);
                            // The integer id is converted to its text form. The appended "" does
                            // not change the value.
                            tempItem.hth = BravaLia.Pub.DbUtils.GetInt(dr, 1).ToString() + "";
                            tempItem.moneyBase = BravaLia.Pub.DbUtils.GetDouble(dr, 2);
                            tempItem.counts = BravaLia.Pub.DbUtils.GetInt(dr, 3);
                        }
                        dr.Close();
                        dCmd.Parameters.Clear();
                    }
                }
                catch (Exception E)
                {
                    // MyDbException passes through as is. Any other error is wrapped with
                    // dCmd.CommandText, which still holds the statement that was running when it
                    // failed.
                    if (E is MyDbException) throw E;
                    else throw new MyDbException(E.Message, dCmd.CommandText);
                }
            }
            finally
            {
                // Runs whether the load succeeded, found nothing or threw, so the connection is
                // closed on every path.
                conn.Close();
            }

            // Either a fully loaded rule or null when no header row matched billId.
            return item;
        }
    }
}

namespace BravaLia.Crm.TelvoTix
{
    #region 新增微信端获取卡券相关对象
    /// <summary>
    /// Request envelope: format and timestamp strings wrap a payload of type P.
    /// </summary>
    [Serializable]
    public class TelvotixApiParam<P>
    {
        public string format;
        public string timestamp;
        public P data;
    }
    [Serializable]
    public class TelvotixApiResult<R>
    {
        public string RetCode;
        public string RetMsg;
        public string SubRetCode;
        public string SubRetMsg;
        public string timestamp;
        public string signature;
        public R data;
    }
    /// <summary>
    /// Request payload for looking up a cash card. It is a condition type and value pair plus
    /// check, verification, password and store fields, all sent as strings.
    /// </summary>
    public class CRM_VIP_GETCASHCARD2_P
    {
        public string condType;
        public string condValue;
        public string cardCodeToCheck;
        public string verifyCode;
        public string password;
        public string storeCode;
    }
    /// <summary>
    /// Card details returned to the caller. Balance is a double and validDate is kept as a string.
    /// </summary>
    public class CRM_VIP_CASHCARDInfo
    {
        public int CardId;
        public string CardCode;
        public int CardTypeId;
        public string CardTypeName;
        public Double Balance;
        public string validDate;
        public int Status;
    }
    /// <summary>
    /// Request payload for preparing a gift cash card sale: order and store details, money totals,
    /// and one item per card type.
    /// </summary>
    public class CRM_VIP_PREPAREBUILDGIFTCASHCARD_P
    {
        public string storeCode;
        public string orderBillId;
        public string cashier;
        public string accountDate;
        public Double billMoney;
        public Double discMoney;
        public string Note;
        public List<CRM_VIP_PREPAREBUILDGIFTCASHCARD_P_item> cashCardSellItems;
    }
    /// <summary>
    /// One line of the prepare request: card type, amount and number of cards.
    /// </summary>
    public class CRM_VIP_PREPAREBUILDGIFTCASHCARD_P_item
    {
        public int CardTypeID;
        public Double Amount;
        public int CardCount;
    }
    /// <summary>
    /// Prepare result: only a transaction id.
    /// </summary>
    public class CRM_VIP_PREPAREBUILDGIFTCASHCARD_R
    {
        public int transId;
    }
    /// <summary>
    /// Confirm request. It carries the same transId field as the prepare result, along with
    /// transaction and discount money.
    /// </summary>
    public class CRM_VIP_CONFIRMBUILDGIFTCASHCARD_P
    {
        public int transId;
        public Double transMoney;
        public Double discMoney;
    }
    /// <summary>
    /// Confirm result: the sale bill id and the list of issued cards.
    /// </summary>
    public class CRM_VIP_CONFIRMBUILDGIFTCASHCARD_R
    {
        public string SellBillId;
        public List<CRM_VIP_CASHCARDInfo> CashCards;
    }
    #endregion

    #region 储值卡转单使用
    /// <summary>
    /// Payload for a cash card transfer tied to a member, bill, store and transaction. Type and
    /// procType take the codes given in their comments.
    /// </summary>
    public class CRM_VIP_CASHCARDTRANSFER_P
    {
        public int vipId;
        public int Type;//0 赠送，2活动赠送
        public int procType;//0 新增，1删除
        public double balance;
        public int billId;
        public string Note;
        public int storeId;
        public int transId;
    }
    /// <summary>
    /// Request payload for listing cash cards, holding a list of member entries.
    /// </summary>
    public class CRM_VIP_GETCASHCARDLIST_P
    {
        public List<CRM_VIP_GETCASHCARDLIST_PItem> vipIdList;
    }
    #endregion
}
