/*
 * Runs a member's promotion game: it finds the active rule, draws a gift group weighted by each
 * group's remaining quota, and records and pays out the prize. AppPromProc is the entry point. It
 * resolves the rule, checks the store and membership, lets checkLimit fill a won-prize list, draws
 * through CalcPrizeOfProm, and confirms the draw with conformLimit, retrying when that fails. It
 * then reloads the group's items from the database, inserts header and item rows, deducts the
 * entry points and grants each gift through SetPromGift. Every step reuses one DbCommand, so
 * parameters are cleared and readers closed before the next statement. GetPromBillList uses the
 * same checkLimit filter to list the promotions still open to a caller.
 */
using System;
using System.Collections.Generic;
using System.Web;
using BravaLia.Pub;
using System.Data.Common;
using System.Text;
using BravaLia.Crm.AppRule;
using System.Data;

namespace BravaLia.Crm.AppServer
{
    public partial class PromProc
    {
        /// <summary>
        /// 秒杀活动奖品
        /// </summary>
        /// <param name="wxRulePromBill"></param>
        /// <param name="GiftGroup"></param>
        /// <returns></returns>
        private static AppPrize SetSellGamePrizeValues(WeChatSellGamePoolRule wxRulePromBill, WeChatSellGameGiftGroup GiftGroup)
        {
            // Builds a prize from a flash-sale gift group, copying level, id, name, note and
            // quotas, and taking its valid date from the pool rule; SDpool is fixed at 0.
            AppPrize prize = new AppPrize();
            prize.Inx = GiftGroup.prizeLevel;
            prize.GiftGroupId = GiftGroup.giftGroupId;
            prize.GiftGroupName = GiftGroup.giftGoupName;
            prize.prizeValidDate = wxRulePromBill.prizeValidDate;
            prize.SDpool = 0;

            Random random = new Random();

            // Random.Next(0) returns 0 without throwing, so an empty ValList reaches this point;
            // the Count check below then skips the index access and Val keeps its default.
            int num = random.Next(GiftGroup.ValList.Count);
            if (GiftGroup.ValList.Count > 0)
            {
                prize.Val = GiftGroup.ValList[num].Val;
            }
            prize.Note = GiftGroup.prizeNote;
            prize.GiftGroupNumber = GiftGroup.giftGroupNumber;
            prize.LimitGiftGroupNumber = GiftGroup.limitNumberDay;

            // Items are rebuilt with one entry per gift group item, carrying gift id, type, valid
            // date and money; a null GiftGroupItems leaves the list empty.
            prize.items.Clear();

            if (GiftGroup.GiftGroupItems != null)
            {
                for (int x = 0; x < GiftGroup.GiftGroupItems.Count; x++)
                {
                    AppPrizeItem item = new AppPrizeItem();
                    item.GiftId = GiftGroup.GiftGroupItems[x].GiftId;
                    item.GiftType = GiftGroup.GiftGroupItems[x].GiftType;
                    item.CouponValidDate = GiftGroup.GiftGroupItems[x].ValidDate;
                    item.CouponMoney = GiftGroup.GiftGroupItems[x].WonMoney;
                    prize.items.Add(item);
                }
            }
            return prize;
        }
        /// <summary>
        /// 取得优惠方案里的奖品
        /// </summary>
        /// <param name="wxRulePromBill">优惠方案</param>
        /// <param name="GiftGroup">优惠方案的优惠券组</param>
        /// <returns></returns>
        private static AppPrize SetPrizeValues(AppPromBill wxRulePromBill, AppGiftGroup GiftGroup)
        {
            // Same mapping as SetSellGamePrizeValues but from a regular promotion rule, which also
            // stamps the rule's PromId on the prize and does not touch SDpool.
            AppPrize prize = new AppPrize();
            prize.Inx = GiftGroup.Inx;
            prize.GiftGroupId = GiftGroup.GiftGroupId;
            prize.GiftGroupName = GiftGroup.GiftGoupName;
            prize.prizeValidDate = wxRulePromBill.PrizeValidDate;
            Random random = new Random();

            // One value is picked at random from ValList; with an empty list Next(0) gives 0 and
            // the Count check keeps Val at its default.
            int num = random.Next(GiftGroup.ValList.Count);
            if (GiftGroup.ValList.Count > 0)
            {
                prize.Val = GiftGroup.ValList[num].Val;
            }
            prize.Note = GiftGroup.Note;
            prize.promId = wxRulePromBill.PromId;
            prize.LimitGiftGroupNumber = GiftGroup.LimitGiftGroupNumber;
            prize.GiftGroupNumber = GiftGroup.GiftGroupNumber;

            prize.items.Clear();

            if (GiftGroup.GiftGroupItems != null)
            {
                for (int x = 0; x < GiftGroup.GiftGroupItems.Count; x++)
                {
                    AppPrizeItem item = new AppPrizeItem();
                    item.GiftId = GiftGroup.GiftGroupItems[x].GiftId;
                    item.GiftType = GiftGroup.GiftGroupItems[x].GiftType;
                    item.CouponValidDate = GiftGroup.GiftGroupItems[x].ValidDate;
                    item.CouponMoney = GiftGroup.GiftGroupItems[x].WonMoney;
                    prize.items.Add(item);
                }
            }
            return prize;
        }
        /// <summary>
        ///计算奖品 
        /// <remarks>当已中奖品机率超过优惠方案里的奖品机率时，不再进入奖品池</remarks>
        /// </summary>
        /// <param name="prize"></param>
        /// <param name="wxRulePromBill"></param>
        /// <param name="wonPrizeList"></param>
        private static void CalcPrizeOfProm(out AppPrize prize, AppPromBill wxRulePromBill, List<AppPrize> wonPrizeList)
        {
            // prize stays null when the rule has no gift groups, when a single group's quota is
            // used up, or when an empty group list falls into the multi-group branch and builds no
            // candidates.
            prize = null;
            if (wxRulePromBill.GiftGroups == null) return;

            if (wxRulePromBill.GiftGroups.Count == 1)
            {
                // With one group, WonNum is summed over every entry of wonPrizeList regardless of
                // Inx, and that total is compared with the group's LimitGiftGroupNumber; for
                // example, won counts 2 and 1 against a limit of 3 give no prize.
                int wonNum = 0;
                for (int x = 0; x < wonPrizeList.Count; x++)
                {
                    wonNum += wonPrizeList[x].WonNum;
                }
                if (wonNum < wxRulePromBill.GiftGroups[0].LimitGiftGroupNumber)
                {
                    prize = SetPrizeValues(wxRulePromBill, wxRulePromBill.GiftGroups[0]);
                }
                else
                {
                    prize = null;
                }
            }
            else
            {

                List<AppPrize> prizeList = new List<AppPrize>();
                foreach (AppGiftGroup group in wxRulePromBill.GiftGroups)
                {
                    AppPrize p = SetPrizeValues(wxRulePromBill, group);
                    prizeList.Add(p);
                }

                // Each candidate takes the WonNum of the first won entry with the same Inx; groups
                // never won keep their default count.
                foreach (AppPrize p in prizeList)
                {
                    for (int x = 0; x < wonPrizeList.Count; x++)
                    {
                        if (p.Inx == wonPrizeList[x].Inx)
                        {
                            p.WonNum = wonPrizeList[x].WonNum;
                            break;
                        }
                    }
                }

                // restNum is the total quota still open across groups, so each group's chance
                // equals its remaining count over this total.
                int restNum = 0;
                foreach (AppPrize p in prizeList)
                {
                    restNum += (p.LimitGiftGroupNumber - p.WonNum);
                }
                int id = 0;

                // id is a 1-based ticket in 1..restNum. If restNum is zero, id stays 0, and the
                // walk below stops at the first group whose remaining count is zero or more.
                if (restNum > 1)
                {
                    Random random = new Random();
                    id = random.Next(restNum) + 1;
                }
                else if (restNum == 1)
                {
                    id = 1;
                }

                // Walks the groups, subtracting each remaining count until the ticket falls inside
                // one. Example: remaining counts 1, 3, 0 give restNum 4; ticket 3 passes the first
                // group (3 > 1, leaving 2) and lands in the second (2 <= 3).
                foreach (AppPrize p in prizeList)
                {
                    if (id > p.LimitGiftGroupNumber - p.WonNum)
                    {
                        id -= (p.LimitGiftGroupNumber - p.WonNum);
                    }
                    else
                    {
                        prize = p;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Loads the promotions of a type for a public account at database server time, then drops
        /// each one that fails checkLimit; returns true when msg is empty.
        /// </summary>
        public static bool GetPromBillList(out string msg, DbCommand cmd, string appId, int promType, int publicid, out List<AppPromBill> PromBillList, string m_authId)
        {
            msg = string.Empty;
            PromBillList = new List<AppPromBill>();

            DateTime currentTime;
            currentTime = DbUtils.GetDbServerTime(cmd);

            PromRuleSearcher.LookupPromRuleList(PromBillList, cmd, promType, publicid, currentTime, m_authId);

            if (PromBillList.Count > 0)
            {
                List<int> rmBillList = new List<int>();
                string errMsg = string.Empty;
                List<AppPrize> wonPrizeList = new List<AppPrize>();

                for (int x = 0; x < PromBillList.Count; x++)
                {

                    // The same wonPrizeList instance is passed to checkLimit for every bill.
                    if (!checkLimit(out msg, cmd, appId, currentTime, PromBillList[x], wonPrizeList))
                    {
                        rmBillList.Add(PromBillList[x].BillId);
                        errMsg = msg;
                        // A failing bill's message is parked in errMsg and msg is cleared, so one
                        // rejected bill does not fail the call while others remain.
                        msg = string.Empty;
                    }
                }

                if (rmBillList.Count > 0)
                {
                    // Bills are removed by BillId after the loop so the index-based iteration
                    // above is not disturbed.
                    PromBillList.RemoveAll(o => rmBillList.Contains(o.BillId));
                }

                if (PromBillList == null || PromBillList.Count == 0)
                {
                    // The last rejection message is reported only when every bill was removed.
                    msg = errMsg;
                }
            }
            else
            {
                // No matching rule at all is reported as a not-yet-started activity.
                msg = "活动暂未开始，敬请期待！";
            }

            return msg.Length == 0;
        }
        /// <summary>
        /// 营销活动处理
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="prize"></param>
        /// <param name="cmd"></param>
        /// <param name="publicId">公众号内码</param>
        /// <param name="unionId"></param>
        /// <param name="openId"></param>
        /// <param name="storeId"></param>
        /// <param name="vipInfo"></param>
        /// <returns></returns>
        public static bool AppPromProc(out string msg, out AppPrize prize, DbCommand cmd, int billId, string unionId, string openId, int publicId, int storeId, WeChatMemberCardInfo vipInfo, string m_authId)
        {
            // Returns true when no message was produced. prize is non-null only after a successful
            // draw, so true with a null prize means the draw yielded nothing.
            msg = string.Empty;
            prize = null;

            StringBuilder sb = new StringBuilder();
            DbDataReader reader = null;

            DateTime currentTime;
            currentTime = DbUtils.GetDbServerTime(cmd);

            AppPromBill wxRulePromBill = null;

            bool bReturn = true;
            // A billId of zero or less means "use the online activity": the newest STATUS=2 row of
            // MOBILE_LPFFGZDYD by JLBH decides which rule applies.
            if (billId <= 0) //查线上活动
            {
                cmd.Parameters.Clear();

                sb.Length = 0;
                sb.Append("select JLBH,GZID,KSRQ,JSRQ from MOBILE_LPFFGZDYD where STATUS=2 order by JLBH desc ");
                
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText +"\r\n");

                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    // JLBH and GZID become the first two keys of the rule pool lookup, with the
                    // sub-type fixed at 0.
                    int TypeId = DbUtils.GetInt(reader, 0);
                    int promType = DbUtils.GetInt(reader, 1);
                    int subpromType = 0;

                    DateTime beginTime = DbUtils.GetDateTime(reader, 2);
                    DateTime endTime = DbUtils.GetDateTime(reader, 3);

                    // Both dates are compared with the date part of the server time. The end check
                    // runs second, so an activity that is both unstarted and ended reports the
                    // ended message.
                    if (beginTime > currentTime.Date)
                    {
                        msg = "活动暂未开始，敬请期待！";
                    }

                    if (endTime < currentTime.Date)
                    {
                        msg = "活动已结束！敬请期待下次活动！";
                    }

                    // A pool miss leaves wxRulePromBill null, which is rejected further down as
                    // "no rule".
                    AppPromBill wxRulePromBill1 = PromRuleSearcher.WXPromRuleBillPool.GetRuleBill(TypeId, promType, subpromType, m_authId);
                    if (wxRulePromBill1 != null)
                    {
                        wxRulePromBill = wxRulePromBill1;  
                    }
                }
                else
                {
                    msg = "活动暂未开始，敬请期待！";
                }

                // The reader is closed before any return, because the shared command cannot run
                // another statement while a reader is open on it.
                reader.Close();

                if (msg.Length > 0)
                    return false;

            }
            else
            {
                // An explicit billId is resolved directly by LookupPromRule, which supplies both
                // the rule and any failure message.
                bReturn = PromRuleSearcher.LookupPromRule(out msg, out wxRulePromBill, cmd, billId, currentTime, m_authId);

                if (!bReturn)
                    return false;
            }
        
            if (wxRulePromBill == null)
            {
                msg = "没有活动规则！";
                return false;
            }

            // SDLowCost acts as an allow flag. The store qualifies when the rule lists no stores,
            // lists this storeId, or has an entry with storeId 0; for example, entries 12 and 0
            // admit store 7 through the 0 entry.
            int SDLowCost = 0;
            if (wxRulePromBill.StoreItem == null || wxRulePromBill.StoreItem.Count == 0)
            {
                SDLowCost = 1;
            }
            else
            {
                for (int x = 0; x < wxRulePromBill.StoreItem.Count; x++)
                {
                    if (storeId == wxRulePromBill.StoreItem[x].storeId)
                    {
                        SDLowCost = 1;
                        break;
                    }
                    if (wxRulePromBill.StoreItem[x].storeId == 0)
                    {
                        SDLowCost = 1;
                        break;
                    }
                }
            }

            if (SDLowCost == 0)
            {
                msg = "当前门店暂无活动！";
                return false;
            }

            // Drawing only proceeds when the lookup left no message behind.
            if (msg.Length == 0)
            {
                int vipId = 0;
                int vipType = 0;
                string cardCode = string.Empty;
                vipId = vipInfo.vipId;
                vipType = vipInfo.vipType;
                cardCode = vipInfo.cardCode;

                // Only callers with a positive vipId may play; later code still checks vipId > 0
                // before granting gifts.
                if (vipId <= 0)
                {
                    msg = "您不是会员，无法参加活动！";
                    return false;
                }
                List<AppPrize> wonPrizeList = new List<AppPrize>();
                // checkLimit receives the unionId here and fills wonPrizeList, which
                // CalcPrizeOfProm then reads for Inx and WonNum.
                if (!checkLimit(out msg, cmd, unionId, currentTime, wxRulePromBill, wonPrizeList))
                    return false;

                CalcPrizeOfProm(out prize, wxRulePromBill, wonPrizeList);
                if (prize != null)
                {
                    // The sequence number is taken once a prize is drawn. It becomes the JYBH key
                    // of the header and item rows and the billId of every account change below.
                    int seq = SeqGenerator.GetSeq(
                        "CRMDB",
                        "MOBILE_LPFFZX_HY_MX",
                        1);


                    string db = DbUtils.GetDbSystemName(cmd.Connection);
                    bReturn = false;
                    // conformLimit has the final say on the drawn prize. When it refuses and the
                    // rule has more than one entry in Items, the draw is repeated.
                    bReturn = conformLimit(out msg, cmd, unionId, currentTime, wxRulePromBill, prize);
                    if (!bReturn)
                    {
                        int x = 0;
                        if (wxRulePromBill.Items.Count > 1)
                        {
                            // Each retry re-runs checkLimit, redraws and re-confirms. The loop
                            // ends on a null prize, a confirmed prize, or after the third retry,
                            // since x counts 0, 1, 2 before the break.
                            while (!bReturn)
                            {
                                if (!checkLimit(out msg, cmd, unionId, currentTime, wxRulePromBill, wonPrizeList))
                                {
                                    // A checkLimit failure inside the retry loop always returns
                                    // false, with a generic message if none was given.
                                    if (msg.Length == 0) msg = "处理出错";
                                    return false;
                                }
                                CalcPrizeOfProm(out prize, wxRulePromBill, wonPrizeList);

                                if (prize == null)
                                {
                                    break;
                                }
                                bReturn = conformLimit(out msg, cmd, unionId, currentTime, wxRulePromBill, prize);
                                if (bReturn)
                                    break;

                                if (x >= 2)
                                    break;
                                x++;
                            }
                        }
                    }

                    // A null prize after retries clears bReturn, so nothing is written. The
                    // method's result then depends only on msg.
                    if (prize == null)
                        bReturn = false;
                    if (bReturn)
                    {
                        #region 计算活动奖品

                        prize.seq = seq;
                        

                        cmd.Parameters.Clear();

                        sb.Length = 0;
                        // The group name is reloaded from MOBILE_LPZDEF_YHQ by LBID; if no row
                        // matches, the name copied from the rule is kept.
                        sb.Append("select LBMC from MOBILE_LPZDEF_YHQ where LBID = ");
                        sb.Append(prize.GiftGroupId);

                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                        reader = cmd.ExecuteReader();
                        if (reader.Read())
                        {
                            prize.GiftGroupName = DbUtils.GetString(reader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 300);
                        }
                        reader.Close();


                        // The items built by SetPrizeValues are discarded and rebuilt from
                        // MOBILE_LPZDEF_YHQ_ITEM, so the database rows, not the cached rule,
                        // decide what is granted.
                        prize.items.Clear();

                        cmd.Parameters.Clear();

                        sb.Length = 0;
                        sb.Append("select LPID,LPLX,JSRQ,JE,BMQID,BMQKSRQ,CXID from MOBILE_LPZDEF_YHQ_ITEM where LBID=");
                        sb.Append(prize.GiftGroupId);
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                        reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            AppPrizeItem item = new AppPrizeItem();
                            prize.items.Add(item);

                            item.GiftId = DbUtils.GetInt(reader, 0);
                            item.GiftType = DbUtils.GetInt(reader, 1);
                            item.CouponValidDate = DbUtils.GetDateTime(reader, 2);
                            item.CouponMoney = DbUtils.GetDouble(reader, 3);
                            // Every item takes the group's GiftGroupNumber as its quantity; the
                            // code-coupon branch later turns 0 into 1.
                            item.GiftNumber = prize.GiftGroupNumber;
                            // Column 4 is stored both as codeCouponId and as bmqId, and column 5,
                            // cut to its date, gives the coupon start.
                            item.codeCouponId = DbUtils.GetInt(reader, 4); //赠送码包的码片
                            item.bmqId = item.codeCouponId;
                            
                            item.CouponBeginDate = DbUtils.GetDateTime(reader, 5).Date;

                        
                            // prize.promId is overwritten on each row, so the last row read
                            // decides the promId passed on with code-coupon gifts.
                            prize.promId = DbUtils.GetInt(reader, 6);
                            item.bmqId = DbUtils.GetInt(reader, 4);

                            item.CouponBeginDate = DbUtils.GetDateTime(reader, 5).Date;
                            item.jflxid = 0;
                        }
                        reader.Close();

                        sb.Length = 0;
                        // Header row for the win. DJSJ, LJYXQ, UNIONID and OPENID go in as
                        // placeholders, and their parameters are added after CommandText in the
                        // same order as the placeholders appear.
                        sb.Append("insert into MOBILE_LPFFZX_HY_MX(JYBH,JC,LBID,DJSJ,DJLX,LJYXQ,DJJLBH,MDID,UNIONID,OPENID,PUBLICID,HYID)");
                        sb.Append("values(").Append(seq);
                        sb.Append(",").Append(prize.Inx);
                        sb.Append(",").Append(prize.GiftGroupId);
                        DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "DJSJ", "");
                        sb.Append(",").Append(wxRulePromBill.BillType);
                        DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "LJYXQ", "");
                        sb.Append(",").Append(wxRulePromBill.BillId);
                        sb.Append(",").Append(wxRulePromBill.StoreId);
                        DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "UNIONID", "");
                        DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "OPENID", "");
                        sb.Append(",").Append(publicId);
                        sb.Append(",").Append(vipId);
                        sb.Append(")");
                        cmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", currentTime);
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "LJYXQ", wxRulePromBill.PrizeValidDate);
                        DbParameter unionIdPar = cmd.CreateParameter();
                        unionIdPar.ParameterName = "UNIONID";
                        unionIdPar.DbType = DbType.String;
                        // A null unionId or openId is stored as DBNull.
                        unionIdPar.Value = (object)unionId ?? DBNull.Value;
                        cmd.Parameters.Add(unionIdPar);
                        DbParameter openIdPar = cmd.CreateParameter();
                        openIdPar.ParameterName = "OPENID";
                        openIdPar.DbType = DbType.String;
                        openIdPar.Value = (object)openId ?? DBNull.Value;
                        cmd.Parameters.Add(openIdPar);
                        cmd.ExecuteNonQuery();
                        // Cleared so the point deduction and item inserts start without the
                        // header's parameters.
                        cmd.Parameters.Clear();



                        //增加积分记录
                        if (prize.items != null)
                        {
                            //查门店代码
                            string storeCode = CrmPubUtils.GetMDDM(cmd, storeId);
                            // A positive payCent is charged by posting a negative point amount of
                            // type payCentType with giftId -1; for example, payCent 50 posts -50.
                            if (wxRulePromBill.payCent > 0) //扣除积分
                            {
                                WeChatChangeAccoutParameters pars = new WeChatChangeAccoutParameters();
                                pars.billId = seq;
                                pars.storeId = storeId;
                                pars.serverTime = currentTime;
                                pars.vipId = vipId;
                                pars.vipType = vipType;
                                pars.WeChatType = 3;
                                pars.note = "微信游戏消耗积分";
                                pars.pointType = wxRulePromBill.payCentType;
                                pars.cardCode = cardCode;
                                pars.crmType = CrmPubUtils.crmType.JFBDD;
                                pars.storeCode = storeCode;

                                WeiXinOpenCardRuleBillItem item = new WeiXinOpenCardRuleBillItem();
                                item.couponMoney = -wxRulePromBill.payCent;
                                item.giftType = 2;//积分
                                item.giftId = -1;
                                item.vipType = vipType;
                                item.jflxid = 0;
                                WeChatBillPrimaryKey priKey = new WeChatBillPrimaryKey();
                                GetPromPrimaryKey(item, out priKey);

                                SetPromGift(out msg, cmd, item, priKey, pars);
                            }
                            // A failed deduction stops the payout before any item rows are
                            // written.
                            if (!string.IsNullOrEmpty(msg))
                            {
                                return false;
                            }
                            for (int x = 0; x < prize.items.Count; x++)
                            {
                                sb.Length = 0;
                                // One item row per prize item. Members get STATUS 1 and an LJSJ
                                // time for gift types 1 and above; other items get STATUS 0 and no
                                // LJSJ column.
                                sb.Append("insert into MOBILE_LPFFZX_HY_MXITEM(JYBH,LBID,LPID,LPLX,JSRQ,JE,STATUS");
                                
                                if (vipId > 0 && prize.items[x].GiftType >= 1) sb.Append(",LJSJ");

                                sb.Append(")");
                                sb.Append("values(").Append(seq);
                                sb.Append(",").Append(prize.GiftGroupId);
                                sb.Append(",").Append(prize.items[x].GiftId);
                                sb.Append(",").Append(prize.items[x].GiftType);
                                DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "JSRQ", "");
                                // Money is written with two decimals, so 12.5 becomes 12.50.
                                sb.Append(",").Append(prize.items[x].CouponMoney.ToString("f2"));
                                
                                if (vipId > 0 && prize.items[x].GiftType >= 1)
                                {
                                    sb.Append(",1");
                                    DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "LJSJ", "");
                                }
                                else
                                {
                                    sb.Append(",0");
                                }
                                sb.Append(")");
                                cmd.CommandText = sb.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                                // Items of type 1 and above expire on their own coupon date; other
                                // items use the rule's PrizeValidDate.
                                if (prize.items[x].GiftType >= 1)
                                {
                                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", prize.items[x].CouponValidDate);
                                }
                                else
                                {
                                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", wxRulePromBill.PrizeValidDate);
                                }

                                if (vipId > 0 && prize.items[x].GiftType >= 1)
                                {
                                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "LJSJ", currentTime);
                                }

                                cmd.ExecuteNonQuery();
                                cmd.Parameters.Clear();

                                // Gifts are paid out by type: 1 as a coupon, 2 as points of type
                                // 0, 4 as a code coupon. Other types are only recorded in the item
                                // rows.
                                if (vipId > 0)
                                {


                                    if (prize.items[x].GiftType == 1)
                                    {
                                        WeChatChangeAccoutParameters pars = new WeChatChangeAccoutParameters();
                                        pars.billId = seq;
                                        pars.storeId = storeId;
                                        pars.serverTime = currentTime;
                                        pars.vipId = vipId;
                                        pars.vipType = vipType;
                                        pars.WeChatType = 3;
                                        pars.note = "微信游戏赠优惠券";
                                        pars.cardCode = cardCode;
                                        // Coupon grants pass crmType 1, while the point and
                                        // code-coupon branches pass CrmPubUtils.crmType.JFBDD.
                                        pars.crmType = 1;
                                        pars.storeCode = storeCode;

                                        WeiXinOpenCardRuleBillItem item = new WeiXinOpenCardRuleBillItem();
                                        item.couponMoney = prize.items[x].CouponMoney;
                                        item.giftType = 1;
                                        item.giftId = prize.items[x].GiftId;
                                        item.couponValidDate = prize.items[x].CouponValidDate;
                                        item.vipType = vipType;
                                        WeChatBillPrimaryKey priKey = new WeChatBillPrimaryKey();
                                        GetPromPrimaryKey(item, out priKey);

                                        SetPromGift(out msg, cmd, item, priKey, pars);
                                    }
                                    else if (prize.items[x].GiftType == 2)
                                    {
                                        WeChatChangeAccoutParameters pars = new WeChatChangeAccoutParameters();
                                        pars.billId = seq;
                                        pars.storeId = storeId;
                                        pars.serverTime = currentTime;
                                        pars.vipId = vipId;
                                        pars.vipType = vipType;
                                        pars.WeChatType = 3;
                                        pars.note = "微信游戏赠积分";
                                        pars.pointType = 0;
                                        pars.cardCode = cardCode;
                                        pars.crmType = CrmPubUtils.crmType.JFBDD;
                                        pars.storeCode = storeCode;

                                        WeiXinOpenCardRuleBillItem item = new WeiXinOpenCardRuleBillItem();
                                        item.couponMoney = prize.items[x].CouponMoney;
                                        item.giftType = 2;//积分
                                        item.giftId = prize.items[x].GiftId;
                                        item.vipType = vipType;
                                        item.jflxid = 0;
                                        WeChatBillPrimaryKey priKey = new WeChatBillPrimaryKey();
                                        GetPromPrimaryKey(item, out priKey);

                                        SetPromGift(out msg, cmd, item, priKey, pars);
                                    }
                                    else if (prize.items[x].GiftType == 4) //活动送码包
                                    {
                                        WeChatChangeAccoutParameters pars = new WeChatChangeAccoutParameters();
                                        pars.billId = seq;
                                        pars.storeId = storeId;
                                        pars.serverTime = currentTime;
                                        pars.vipId = vipId;
                                        pars.vipType = vipType;
                                        // Only the code-coupon grant carries the unionId; it also
                                        // passes a null primary key, where the other branches
                                        // build one through GetPromPrimaryKey.
                                        pars.unionid = unionId;
                                        pars.WeChatType = 3;
                                        pars.note = "微信游戏赠编码券";
                                        pars.cardCode = cardCode;
                                        pars.crmType = CrmPubUtils.crmType.JFBDD;
                                        pars.storeCode = storeCode;

                                        WeiXinOpenCardRuleBillItem item = new WeiXinOpenCardRuleBillItem();

                                        item.giftType = 4; //码片赠送
                                        item.giftId = prize.items[x].GiftId;
                                        item.couponMoney = prize.items[x].CouponMoney;                                      
                                        item.couponValidDate = prize.items[x].CouponValidDate;
                                        item.vipType = vipType;
                                        item.codeCouponId = prize.items[x].codeCouponId;
                                        item.couponBeginDate = prize.items[x].CouponBeginDate;
                                        item.bmqId = prize.items[x].bmqId;
                                        item.billId = prize.billId;
                                        item.promId = prize.promId;
                                        // A quantity of 0 is sent as 1, so GiftNumber 0 grants one
                                        // code and GiftNumber 3 grants three.
                                        item.giftQuantity = prize.items[x].GiftNumber == 0 ? 1 : prize.items[x].GiftNumber;

                                        WeChatBillPrimaryKey priKey = null;

                                        SetPromGift(out msg, cmd, item, priKey, pars);
                                    }
                                }

                                // Any message from SetPromGift ends processing at that item and
                                // makes the method return false; later items are neither recorded
                                // nor granted.
                                if (!string.IsNullOrEmpty(msg))
                                {
                                    return false;
                                }
                            }
                        }

                        
                        #endregion
                    }
                }
            }
            // Success is an empty message.
            return msg.Length == 0;

        }

    
    }
}
