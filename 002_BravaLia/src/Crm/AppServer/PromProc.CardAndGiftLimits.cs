/*
 * Enforces participation and quantity caps for WeChat card coupons, share activities, points gifts
 * and cash-card claims by reading and updating per-rule counter tables through a DbCommand the
 * caller supplies. The methods work in two phases. Check methods (CardcheckLimit,
 * WeChatCheckGiftLimit, WeChatCheckCZKLimit) only read counters and records, and refuse once a cap
 * is reached. Conform methods (CardconformLimit, CardconformLimitLX, WeChatConformGiftLimit) run
 * after a successful send: they raise counters with a guarded UPDATE, and the first time they
 * insert the counter row. Each statement is built as text in a StringBuilder and logged with
 * CrmPubUtils.WriteDataSQLLog before it runs, and the boolean methods report refusal as false with
 * the reason in msg. FindValidStoreList stands apart and only lists the stores marked for display.
 */
using System;
using System.Text;
using System.Data.Common;
using System.Collections.Generic;

using BravaLia.Pub;
using BravaLia.Crm.AppServer;

using BravaLia.Crm.AppRule;

namespace BravaLia.Crm.AppServer
{
    public partial class PromProc
    {
        /// <summary>
        /// 微信卡券，券发送限制
        /// </summary>
        public static bool CardcheckLimit(out string msg, DbCommand cmd, int vipId, string unionId, 
              DateTime serverTime, WeiXinOpenCardRuleBill CardBill)
        {
            // CardcheckLimit runs three read-only tests in order and stops at the first one that
            // fails. It tests the bill-wide issue counter in MOBILE_CARDZX against limitNumber,
            // then looks for an earlier issue record for this member or union id in
            // MOBILE_CARD_LPFFJL, then looks for a row for the union id in WX_CANCELHYXX. It
            // writes nothing. CardconformLimit later raises the same counter and inserts the
            // record that the second test looks for.
            msg = string.Empty;
            StringBuilder s = new StringBuilder();
            DbDataReader dr = null;
            // cmd is shared with the caller, so parameters left from earlier statements are
            // cleared before each statement built as plain text.
            cmd.Parameters.Clear();
            int totalNum = 0;

            s.Length = 0;
            s.Append("select YFFSL from MOBILE_CARDZX where JLBH = ")
              .Append(CardBill.billId);
            cmd.CommandText = s.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            dr = cmd.ExecuteReader();
            // Only the first row is read; YFFSL holds the number of cards already issued under
            // this bill.
            if (dr.Read())
            {
                totalNum = DbUtils.GetInt(dr, 0);
            }
            dr.Close();
            // No counter row leaves totalNum at 0. A limit of zero or below means no cap, as in
            // CardconformLimit, so it is not tested here.
            if (CardBill.limitNumber > 0 && CardBill.limitNumber <= totalNum)
            {
                // Example: with limitNumber 100 and YFFSL 100, the test 100 <= 100 holds and the
                // member is turned away; with YFFSL 99 the test fails and the next check runs.
                msg = "本次活动参与人数已达上限，敬请期待下次活动！";
                return false;
            }
          
            cmd.Parameters.Clear();
            s.Length = 0;
            // A match on either the member id or the union id counts as earlier participation, so
            // one WeChat user is caught across member records and one member across union ids. The
            // rows searched are the ones CardconformLimit writes with DJJLBH set to the bill id.
            s.Append("select jybh from MOBILE_CARD_LPFFJL where (HYID=")
                .Append(vipId).Append(" or UNIONID='").Append(EscapeSqlText(unionId)).Append("'").Append(")");
            s.Append(" and  DJJLBH=").Append(CardBill.billId);

            cmd.CommandText = s.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            dr = cmd.ExecuteReader();
            // Any returned row sets msg, whatever its column holds; with no row, msg stays empty.
            if (dr.Read())
            {
                var cont = DbUtils.GetInt(dr,0);
                msg = "已经参加过活动了！";
            }
            dr.Close();
            // msg serves as the failure flag between the steps, so the unbind test only runs when
            // no earlier issue record was found.
            if (msg.Length > 0)
            {
                return false;
            }
            cmd.Parameters.Clear();
            s.Length = 0;
            // A row for this union id is enough to refuse; the member id plays no part in this
            // test.
            s.Append("select 1 from WX_CANCELHYXX");
            s.Append(" where UNIONID='").Append(EscapeSqlText(unionId)).Append("'");
            cmd.CommandText = s.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                msg = "解绑过的会员不可以参加活动！";
            }
            dr.Close();
            if (msg.Length > 0)
            {
                return false;
            }
            // Every failing path has already returned, so msg is empty here and the method returns
            // true.
            if (msg.Length == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 微信卡券发送成功后的处理
        /// </summary>
        public static bool CardconformLimit(out string msg, DbCommand cmd, WeiXinOpenCardRuleBillItem giftRule, AppHtml5Interface AppHtml5InterfaceData, int vipId, int vipType,
         DateTime serverTime, WeiXinOpenCardRuleBill wxRulePromBill)
        {
            // CardconformLimit runs after a card has been sent. When the bill has a cap above
            // zero, it claims one slot in MOBILE_CARDZX. In every case it then writes the issue
            // record into MOBILE_CARD_LPFFJL. A bill with limitNumber of zero or below never gets
            // a counter row, which matches CardcheckLimit skipping the cap test for such bills.
            msg = string.Empty;
            StringBuilder s = new StringBuilder();
            if (wxRulePromBill.limitNumber > 0)
            {
                cmd.Parameters.Clear();
                s.Length = 0;
                // The cap is enforced inside the UPDATE itself: the row is only raised while YFFSL
                // + 1 stays within limitNumber. A request that passed CardcheckLimit can therefore
                // still be refused here if other sends took the last slots in between.
                s.Append("update MOBILE_CARDZX set YFFSL = YFFSL + 1 where JLBH=").Append(wxRulePromBill.billId);
                s.Append(" and YFFSL + 1 <= ").Append(wxRulePromBill.limitNumber);
                cmd.CommandText = s.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                // Zero affected rows means either that no counter row exists yet or that the cap
                // is already reached; the next statement tells the two apart.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    cmd.Parameters.Clear();
                    s.Length = 0;
                    // This update changes no value; its affected-row count only shows whether a
                    // counter row for the bill exists.
                    s.Append("update MOBILE_CARDZX set YFFSL = YFFSL where JLBH=").Append(wxRulePromBill.billId);
                    cmd.CommandText = s.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        // No row yet, so this is the first issue under the bill and the counter is
                        // created at 1. Example: with limitNumber 50 and a row at YFFSL 50, the
                        // guarded update matches nothing, this probe matches the row, and the else
                        // branch reports the cap.
                        cmd.Parameters.Clear();
                        s.Length = 0;
                        s.Append("insert into MOBILE_CARDZX(JLBH,YFFSL)");
                        s.Append(" values(").Append(wxRulePromBill.billId);
                        s.Append(" ,1");
                        s.Append(")");
                        cmd.CommandText = s.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        msg = "本次活动参与人数已达上限，敬请期待下次活动！";
                        return false;
                    }
                }
            }
            // A couponValidDate whose year is below 1000, such as the DateTime default, is
            // replaced with serverTime.
            if (giftRule.couponValidDate.Year < 1000)
                giftRule.couponValidDate = serverTime;
            int maxId = 0;
            // The record number JYBH is taken from SeqGenerator.GetSeq for MOBILE_CARD_LPFFJL
            // before the insert is built, and is not produced by the database.
            int jybh = SeqGenerator.GetSeq("CRMDB", "MOBILE_CARD_LPFFJL",1);
            cmd.Parameters.Clear();
            s.Length = 0;
            s.Append(" insert into MOBILE_CARD_LPFFJL");
            s.Append(" (JYBH,CHANNALID,UNIONID,OPENID,PUBLICID,HYID,DJSJ,DJJLBH");
            s.Append(" ,LBID,LJYXQ");
            s.Append(" ) values(");
            s.Append(jybh);
            // CHANNALID is always written as the constant 1, and PUBLICID and HYID follow as
            // unquoted numbers.
            s.Append(",1");
            s.Append(",'").Append(EscapeSqlText(AppHtml5InterfaceData.unionid)).Append("'");
            s.Append(",'").Append(EscapeSqlText(AppHtml5InterfaceData.openid)).Append("'");
            s.Append(",").Append(AppHtml5InterfaceData.publicid);
            s.Append(",").Append(vipId);
            // DbUtils.SpellSqlParameter splices DJSJ and LJYXQ into the text as named placeholders
            // for this connection. Their values are bound only after the command text is set, so
            // these names must match the ones passed to AddDatetimeInputParameterAndValue below.
            DbUtils.SpellSqlParameter(cmd.Connection, s, ",", "DJSJ", "");
            s.Append(",").Append(wxRulePromBill.billId);
            s.Append(",").Append(giftRule.giftGroupId);
            DbUtils.SpellSqlParameter(cmd.Connection, s, ",", "LJYXQ", "");
            s.Append(")");
            cmd.CommandText = s.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", serverTime);
            // LJYXQ takes prizeValidDate from the rule bill, not couponValidDate from giftRule.
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "LJYXQ", wxRulePromBill.prizeValidDate);
            cmd.ExecuteNonQuery();
            // msg is only set on the refused path, which returns early, so this point always
            // returns true.
            if (msg.Length == 0)
            {
                return true;
            }
            return false;
        }

        public static bool CardconformLimitLX(out string msg, DbCommand cmd, WeChatShareRuleBillItem detail, WeChatShareRuleBill wxPromBill)
        {
            // CardconformLimitLX keeps one counter per bill and rule line (JLBH plus XH) in
            // MOBILE_CARDLXZX, capped by detail.limitPeople. It follows the same steps as
            // CardconformLimit: guarded increment, then an existence probe, then an insert. Unlike
            // CardconformLimit, it has no test for a cap above zero, so the guarded update always
            // runs.
            msg = string.Empty;
            StringBuilder s = new StringBuilder();
            cmd.Parameters.Clear();
            s.Length = 0;
            s.Append("update MOBILE_CARDLXZX  set YFFSL = YFFSL + 1 where JLBH=").Append(wxPromBill.billId);
            s.Append(" and XH=").Append(detail.inx);
            // If limitPeople is 0, the guarded update never matches a counter at zero or above. An
            // existing row then yields the cap message, while a missing row is still inserted at
            // 1.
            s.Append(" and YFFSL + 1 <= ").Append(detail.limitPeople);
            cmd.CommandText = s.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            if (cmd.ExecuteNonQuery() == 0)
            {
                cmd.Parameters.Clear();
                s.Length = 0;
                // Same existence probe as in CardconformLimit, here narrowed to this rule line
                // through XH.
                s.Append("update MOBILE_CARDLXZX set YFFSL = YFFSL where JLBH=").Append(wxPromBill.billId);
                s.Append(" and XH=").Append(detail.inx);
                cmd.CommandText = s.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                if (cmd.ExecuteNonQuery() == 0)
                {
                    cmd.Parameters.Clear();
                    s.Length = 0;
                    // The new row also stores detail.standardNumber in GZRX, next to the starting
                    // count of 1 and the line index XH.
                    s.Append("insert into MOBILE_CARDLXZX(JLBH,YFFSL,XH,GZRX)");
                    s.Append(" values(").Append(wxPromBill.billId);
                    s.Append(" ,1");
                    s.Append(",");
                    s.Append(detail.inx);
                    s.Append(",").Append(detail.standardNumber);
                    s.Append(")");
                    cmd.CommandText = s.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    msg = "本次活动参与人数已达上限，敬请期待下次活动！";
                    return false;
                }
            }
            if (msg.Length == 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 查找门店
        /// </summary>
        public static void FindValidStoreList(out List<AppComplaintStore> StoreList,AppHtml5Interface AppHtml5InterfaceData, DbCommand cmd)
        {
            // Reads every WX_MDDY row with BJ_SHOW = 0 in MDID order and returns the rows as
            // AppComplaintStore entries. An empty result yields an empty list, not null.
            StringBuilder s = new StringBuilder();
            DbDataReader dr = null;
            var storeList = new List<AppComplaintStore>();
            s.Length = 0;
            s.Append(" select MDID,MDMC,MDMC_SHOW from WX_MDDY where BJ_SHOW=0");
            s.Append(" order by MDID ");
            cmd.CommandText = s.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                var store = new AppComplaintStore();
                storeList.Add(store);
                store.storeId         = DbUtils.GetInt(dr, 0);
                // Both names are read through DbUtils.GetString, using the DbCharSetIsNotChinese
                // flag from the platform configuration.
                store.storeName       = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                store.storeShowName   = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
            }
            dr.Close();
            StoreList = storeList;
        }
        /// <summary>
        /// 积分礼品发放做验证限制
        /// </summary>
        public static bool WeChatCheckGiftLimit(out string msg, DbCommand cmd, int vipId, int vipType,
         int billId, DateTime serverTime, WeChatGiftRuleItem wxRulePromBill)
        {
            // WeChatCheckGiftLimit tests four caps in a fixed order: whole promotion, promotion
            // per day, per member, and per member per day. Each cap has its own WX_JFLPFFZX table
            // keyed by GZID (billId) and LPID (GiftId); the daily tables add RQ and the member
            // tables add HYID. A cap of zero or below is skipped, and the first cap breached
            // returns its note in msg. Nothing is written; WeChatConformGiftLimit raises the same
            // counters afterwards.
            msg = string.Empty;
            StringBuilder s = new StringBuilder();
            DbDataReader dr = null;
            //----1--活动最多发送块数
            if (wxRulePromBill.LimitNumberOfOnePromotion > 0)
            {
                int totalNum = 0;
                s.Length = 0;
                s.Append("select YFFSL from WX_JFLPFFZX where GZID = ").Append(billId);
                s.Append(" and LPID=").Append(wxRulePromBill.GiftId);
                cmd.CommandText = s.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                // With no counter row, totalNum stays 0, so a first request only has to fit
                // GiftNumber within the cap.
                if (dr.Read())
                {
                    totalNum = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                // The request fails when the count already fills the cap, or when adding
                // GiftNumber would pass it. Example: cap 10, issued 8, GiftNumber 3 gives 10 < 11
                // and fails; issued 7 gives 10 < 10 false and passes, filling the cap exactly.
                if (wxRulePromBill.LimitNumberOfOnePromotion <= totalNum
                  || wxRulePromBill.LimitNumberOfOnePromotion < totalNum + wxRulePromBill.GiftNumber)
                {
                    msg = wxRulePromBill.LimitOnePromotionNote;
                    return false;
                }
            }
            //----2--活动每天最多发送块数
            if (wxRulePromBill.LimitNumberOfOnePromotionEveryDay > 0)
            {
                int totalNum = 0;
                s.Length = 0;
                s.Append("select YFFSL from WX_JFLPFFZX_DAY where GZID = ").Append(billId);
                // RQ is the server date in yyyyMMdd form, appended unquoted as an eight-digit
                // number, so each calendar day has its own counter row.
                s.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                s.Append(" and LPID=").Append(wxRulePromBill.GiftId);
                cmd.CommandText = s.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    totalNum = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                if (wxRulePromBill.LimitNumberOfOnePromotionEveryDay <= totalNum
                   || wxRulePromBill.LimitNumberOfOnePromotionEveryDay < totalNum + wxRulePromBill.GiftNumber)
                {
                    // The daily note comes from LimitOnePromotionEveryDayEveryDayNote on the rule
                    // item.
                    msg = wxRulePromBill.LimitOnePromotionEveryDayEveryDayNote;
                    return false;
                }
            }
            //----3--活动每个会员最多发送块数
            if (wxRulePromBill.LimitNumberOfSingleMember > 0)
            {
                int totalNum = 0;
                s.Length = 0;
                s.Append("select YFFSL from WX_JFLPFFZX_HY where GZID = ").Append(billId);
                // Per-member counting is keyed by vipId alone; vipType takes no part in any of the
                // four lookups.
                s.Append(" and HYID = ").Append(vipId);
                s.Append(" and LPID=").Append(wxRulePromBill.GiftId);
                cmd.CommandText = s.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    totalNum = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                if (wxRulePromBill.LimitNumberOfSingleMember <= totalNum ||
                   wxRulePromBill.LimitNumberOfSingleMember < totalNum + wxRulePromBill.GiftNumber)
                {
                    msg = wxRulePromBill.LimitSingleMemberNote;
                    return false;
                }
            }
            //----4--活动每个会员每天最多发送块数
            if (wxRulePromBill.LimitNumberOfSingleMemberEveryDay > 0)
            {
                int totalNum = 0;
                s.Length = 0;
                s.Append("select YFFSL from WX_JFLPFFZX_HY_DAY where GZID = ").Append(billId);
                s.Append(" and HYID = ").Append(vipId);
                s.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                s.Append(" and LPID=").Append(wxRulePromBill.GiftId);
                cmd.CommandText = s.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    totalNum = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                // Same rule as the whole-promotion cap, applied to the counter for this member on
                // this day.
                if (wxRulePromBill.LimitNumberOfSingleMemberEveryDay <= totalNum
                  || wxRulePromBill.LimitNumberOfSingleMemberEveryDay < totalNum + wxRulePromBill.GiftNumber)
                {
                    msg = wxRulePromBill.LimitSingleMemberEveryDayNote;
                    return false;
                }
            }
            // Every cap breach has already returned, so msg is empty here and the result is true.
            if (msg.Length == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 积分礼品发放成功后的验证限制
        /// </summary>
        public static bool WeChatConformGiftLimit(out string msg, DbCommand cmd,
            DateTime serverTime, WeChatGiftRuleItem wxRulePromBill, int vipId, int vipType,
         int billId)
        {
            // WeChatConformGiftLimit runs after a gift is issued. It adds GiftNumber to each of
            // the four counters whose cap is above zero, in the same order as
            // WeChatCheckGiftLimit. A step that fails returns at once, and counters already raised
            // by earlier steps in this call are not lowered again here.
            msg = string.Empty;
            StringBuilder s = new StringBuilder();
            //----1--活动最多发送块数
            if (wxRulePromBill.LimitNumberOfOnePromotion > 0)
            {
                // A single batch larger than the cap can never fit, so it is refused before the
                // table is touched.
                if (wxRulePromBill.GiftNumber > wxRulePromBill.LimitNumberOfOnePromotion)
                {
                    msg = wxRulePromBill.LimitOnePromotionNote;
                    return false;
                }
                s.Length = 0;
                // The increment only applies while YFFSL + GiftNumber stays within the cap, so the
                // check and the increment happen in one statement. Example: cap 10, YFFSL 8,
                // GiftNumber 2 gives 10 <= 10, which matches, and YFFSL becomes 10; GiftNumber 3
                // matches nothing.
                s.Append("update WX_JFLPFFZX set YFFSL = YFFSL + ").Append(wxRulePromBill.GiftNumber).Append(" where GZID = ").Append(billId);
                s.Append(" and YFFSL + ").Append(wxRulePromBill.GiftNumber).Append(" <= ").Append(wxRulePromBill.LimitNumberOfOnePromotion);
                s.Append(" and LPID=").Append(wxRulePromBill.GiftId);
                cmd.CommandText = s.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                if (cmd.ExecuteNonQuery() == 0)
                {
                    s.Length = 0;
                    // Existence probe: this update changes nothing and only tells a missing row
                    // apart from a full one.
                    s.Append("update WX_JFLPFFZX set YFFSL = YFFSL where GZID = ").Append(billId);
                    s.Append(" and LPID=").Append(wxRulePromBill.GiftId);
                    cmd.CommandText = s.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        s.Length = 0;
                        // This is the first issue for this rule and gift, so the counter starts at
                        // GiftNumber, which the earlier test has already held within the cap.
                        s.Append("insert into WX_JFLPFFZX(GZID,YFFSL,LPID)");
                        s.Append(" values(").Append(billId);
                        s.Append(" ,").Append(wxRulePromBill.GiftNumber);
                        s.Append(" ,").Append(wxRulePromBill.GiftId);
                        s.Append(")");
                        cmd.CommandText = s.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        msg = wxRulePromBill.LimitOnePromotionNote;
                        return false;
                    }
                }
            }

            //----2--活动每天最多发送块数
            if (wxRulePromBill.LimitNumberOfOnePromotionEveryDay > 0)
            {
                if (wxRulePromBill.GiftNumber > wxRulePromBill.LimitNumberOfOnePromotionEveryDay)
                {
                    msg = wxRulePromBill.LimitOnePromotionEveryDayEveryDayNote;
                    return false;
                }
                s.Length = 0;
                // Each new server date finds no row for its RQ, so the daily counter starts fresh
                // at GiftNumber through the insert below.
                s.Append("update WX_JFLPFFZX_DAY set YFFSL = YFFSL + ").Append(wxRulePromBill.GiftNumber).Append(" where  GZID = ").Append(billId);
                s.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                s.Append(" and YFFSL + ").Append(wxRulePromBill.GiftNumber).Append(" <= ").Append(wxRulePromBill.LimitNumberOfOnePromotionEveryDay);
                s.Append(" and LPID=").Append(wxRulePromBill.GiftId);
                cmd.CommandText = s.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                if (cmd.ExecuteNonQuery() == 0)
                {
                    s.Length = 0;
                    s.Append("update WX_JFLPFFZX_DAY set YFFSL = YFFSL where GZID = ").Append(billId);
                    s.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                    s.Append(" and LPID=").Append(wxRulePromBill.GiftId);
                    cmd.CommandText = s.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        s.Length = 0;
                        s.Append("insert into WX_JFLPFFZX_DAY(GZID,RQ,YFFSL,LPID)");
                        s.Append(" values(").Append(billId);
                        s.Append(",").Append(serverTime.ToString("yyyyMMdd"));
                        s.Append(" ,").Append(wxRulePromBill.GiftNumber);
                        s.Append(" ,").Append(wxRulePromBill.GiftId);
                        s.Append(")");
                        cmd.CommandText = s.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        // An existing row that cannot take GiftNumber more means today's cap is
                        // reached.
                        msg = wxRulePromBill.LimitOnePromotionEveryDayEveryDayNote;
                        return false;
                    }
                }
            }
            //----3--活动每个会员最多发送块数
            if (wxRulePromBill.LimitNumberOfSingleMember > 0)
            {
                if (wxRulePromBill.GiftNumber > wxRulePromBill.LimitNumberOfSingleMember)
                {
                    msg = wxRulePromBill.LimitSingleMemberNote;
                    return false;
                }
                s.Length = 0;
                // The per-member counter is keyed by HYID as well as GZID and LPID, so each member
                // fills a separate row.
                s.Append("update WX_JFLPFFZX_HY set YFFSL = YFFSL + ").Append(wxRulePromBill.GiftNumber).Append(" where GZID = ").Append(billId);
                s.Append(" and HYID = ").Append(vipId);
                s.Append(" and YFFSL + ").Append(wxRulePromBill.GiftNumber).Append(" <= ").Append(wxRulePromBill.LimitNumberOfSingleMember);
                s.Append(" and LPID=").Append(wxRulePromBill.GiftId);
                cmd.CommandText = s.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                if (cmd.ExecuteNonQuery() == 0)
                {
                    s.Length = 0;
                    s.Append("update WX_JFLPFFZX_HY set YFFSL = YFFSL where GZID = ").Append(billId);
                    s.Append(" and HYID = ").Append(vipId);
                    s.Append(" and LPID=").Append(wxRulePromBill.GiftId);
                    cmd.CommandText = s.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        s.Length = 0;
                        // The new member row starts at GiftNumber, the same way as the
                        // promotion-wide counter.
                        s.Append("insert into WX_JFLPFFZX_HY(HYID,GZID,YFFSL,LPID)");
                        s.Append(" values(").Append(vipId);
                        s.Append(" ,").Append(billId);
                        s.Append(" ,").Append(wxRulePromBill.GiftNumber);
                        s.Append(" ,").Append(wxRulePromBill.GiftId);
                        s.Append(")");
                        cmd.CommandText = s.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        msg = wxRulePromBill.LimitSingleMemberNote;
                        return false;
                    }
                }
            }
            //----4--活动每个会员每天最多发送块数
            if (wxRulePromBill.LimitNumberOfSingleMemberEveryDay > 0)
            {
                if (wxRulePromBill.GiftNumber > wxRulePromBill.LimitNumberOfSingleMemberEveryDay)
                {
                    msg = wxRulePromBill.LimitSingleMemberEveryDayNote;
                    return false;
                }
                s.Length = 0;
                // Per-member daily counter, keyed by HYID, RQ, GZID and LPID together.
                s.Append("update WX_JFLPFFZX_HY_DAY set YFFSL = YFFSL + ").Append(wxRulePromBill.GiftNumber).Append(" where  GZID = ").Append(billId);
                s.Append(" and HYID = ").Append(vipId);
                s.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                s.Append(" and YFFSL + ").Append(wxRulePromBill.GiftNumber).Append(" <= ").Append(wxRulePromBill.LimitNumberOfSingleMemberEveryDay);
                s.Append(" and LPID=").Append(wxRulePromBill.GiftId);
                cmd.CommandText = s.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                if (cmd.ExecuteNonQuery() == 0)
                {
                    s.Length = 0;
                    s.Append("update WX_JFLPFFZX_HY_DAY set YFFSL = YFFSL where  GZID = ").Append(billId);
                    s.Append(" and HYID = ").Append(vipId);
                    s.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                    s.Append(" and LPID=").Append(wxRulePromBill.GiftId);
                    cmd.CommandText = s.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        s.Length = 0;
                        s.Append("insert into WX_JFLPFFZX_HY_DAY(HYID,GZID,RQ,YFFSL,LPID)");
                        s.Append(" values(").Append(vipId);
                        s.Append(" ,").Append(billId);
                        s.Append(",").Append(serverTime.ToString("yyyyMMdd"));
                        s.Append(" ,").Append(wxRulePromBill.GiftNumber);
                        s.Append(" ,").Append(wxRulePromBill.GiftId);
                        s.Append(")");
                        cmd.CommandText = s.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        // A row exists but cannot take GiftNumber more, so this member's cap for
                        // today is reached.
                        msg = wxRulePromBill.LimitSingleMemberEveryDayNote;
                        return false;
                    }
                }
            }
            // Reaching this point means every enabled counter was raised, so msg is empty and the
            // result is true.
            if (msg.Length == 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 微信领取充值卡做验证限制
        /// </summary>
        public static bool WeChatCheckCZKLimit(out string msg, DbCommand cmd,
         BravaLia.Crm.AppRule.WeChatCashCardRuleItem rules, int vipId, int billId, DateTime serverTime)
        {
            // WeChatCheckCZKLimit reads four TOTAL counters from the WX_CZZHGM_LIMIT tables for
            // one rule line (GZINX equal to rules.Inx) and writes nothing. A cap of zero or below
            // is skipped. Each cap is compared only with the recorded total, with no requested
            // quantity added. Example: limitNum 5 with TOTAL 5 is refused, and TOTAL 4 passes.
            msg = string.Empty;
            StringBuilder s = new StringBuilder();
            DbDataReader dr = null;
            //----1--活动最多发送块数
            if (rules.limitNum > 0)
            {
                int totalNum = 0;
                s.Length = 0;
                s.Append("select TOTAL from WX_CZZHGM_LIMIT where GZID = ").Append(billId);
                s.Append(" and gzinx=").Append(rules.Inx);
                cmd.CommandText = s.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    totalNum = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                // No counter row leaves totalNum at 0, so with any cap above zero the first claim
                // passes.
                if (rules.limitNum <= totalNum)
                {
                    msg = rules.limitNumPorm;
                    return false;
                }
            }
            //----2--活动每天最多发送块数
            if (rules.limitNum_day > 0)
            {
                int totalNum = 0;
                s.Length = 0;
                s.Append("select TOTAL from WX_CZZHGM_LIMIT_DAY where GZID = ").Append(billId);
                // The daily row is picked by the server date in yyyyMMdd form, appended unquoted.
                s.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                s.Append(" and GZINX=").Append(rules.Inx);
                cmd.CommandText = s.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    totalNum = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                if (rules.limitNum_day <= totalNum)
                {
                    msg = rules.limitNum_dayPorm;
                    return false;
                }
            }
            //----3--活动每个会员最多发送块数
            if (rules.limitVipNum > 0)
            {
                int totalNum = 0;
                s.Length = 0;
                s.Append("select TOTAL from WX_CZZHGM_LIMIT_HY where GZID = ").Append(billId);
                // In these tables the member column is vipid rather than HYID.
                s.Append(" and vipid = ").Append(vipId);
                s.Append(" and GZINX =").Append(rules.Inx);
                cmd.CommandText = s.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    totalNum = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                if (rules.limitVipNum <= totalNum)
                {
                    msg = rules.limitVipNumPorm;
                    return false;
                }
            }
            //----4--活动每个会员每天最多发送块数
            if (rules.limitVipNum_day > 0)
            {
                int totalNum = 0;
                s.Length = 0;
                s.Append("select TOTAL from WX_CZZHGM_LIMIT_HY_DAY where GZID = ").Append(billId);
                s.Append(" and vipid = ").Append(vipId);
                s.Append(" and RQ = ").Append(serverTime.ToString("yyyyMMdd"));
                s.Append(" and GZINX=").Append(rules.Inx);
                cmd.CommandText = s.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    totalNum = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                // The per-member daily cap refuses once the recorded total for this member and day
                // reaches limitVipNum_day.
                if (rules.limitVipNum_day <= totalNum)
                {
                    msg = rules.limitVipNum_dayPorm;
                    return false;
                }
            }
            // Every refusal has already returned, so msg is empty and the method returns true.
            if (msg.Length == 0)
            {
                return true;
            }
            return false;
        }
    }
}
