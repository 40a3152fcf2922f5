/*
 * Runs a purchase-triggered WeChat prize draw and records its result, plus a helper that tells a
 * no-prize level apart and a check on recent WeChat Pay orders. saleGamePromProc first resolves an
 * active draw bill and its rule, either the newest bill for the store or the given bill id. It
 * checks dates and user limits and draws a prize. Then, inside one transaction on the passed
 * connection, it re-checks the prize, writes the win records, delivers each item and consumes one
 * draw from the user's counters. All SQL runs through the single passed DbCommand, whose text and
 * parameters are rebuilt and cleared before each statement.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using BravaLia.Pub;
using EVVONEX.Pub;
using System.Data.Common;
using System.Configuration;
using System.Web;
using System.ServiceModel;
using System.Web.Security;
using BravaLia.Crm.AppRule;


namespace BravaLia.Crm.AppServer
{
    public partial class PromProc
    {

        private static byte[] DesKey = { 0, 0, 0, 0, 0, 0, 0, 0 };

        /// <summary>
        /// Returns true only when msg ends empty; a non-empty msg means failure, and prize may then
        /// be null or a drawn prize whose writes were rolled back. billId &lt;= 0 means pick the
        /// newest active bill for publicId and storeId; a positive billId must name an active bill
        /// of publicId. With vipId &gt; 0 items go to the member account; otherwise coupon and
        /// point amounts are accumulated under fansCode.
        /// </summary>
        public static bool saleGamePromProc(out string msg, out BravaLia.Crm.AppRule.AppPrize prize, DbCommand cmd, DbConnection conn, int billId, string unionId,
            string openId, int publicId, int vipId, int vipType, string vipNumber, string fansCode, int storeId, string m_authId)
        {
            // Both outputs are set first so every early return leaves prize null and msg either
            // empty or holding the failure text.
            msg = string.Empty;
            prize = null;
            StringBuilder sqlBuilder = new StringBuilder();
            DbDataReader reader = null;
            string sys = string.Empty;
            // Database server time drives every date check and every timestamp written below, so
            // the activity window follows the database clock; only the log lines use the local
            // clock.
            DateTime serverTime = DbUtils.GetDbServerTime(cmd);
            WeChatSellGamePoolRule rule = null;
            bool bValidPrize = true;
            // Without a bill id, the newest active bill for this public account and store is
            // chosen and its dates are checked here.
            if (billId <= 0)
            {
                cmd.Parameters.Clear();
                sqlBuilder.Length = 0;
                sqlBuilder.Append("select GZID,JLBH,KSRQ,JSRQ from WX_XFLPFFDYD where STATUS=2 and PUBLICID=").Append(publicId);
                sqlBuilder.Append(" and MDID=").Append(storeId);
                // Descending JLBH means the single Read below takes the highest bill number; older
                // active bills for the same store are ignored.
                sqlBuilder.Append(" ORDER BY JLBH DESC ");
                cmd.CommandText = sqlBuilder.ToString();
                // Each statement's text is written to the SQL log before it runs; parameter
                // placeholders appear in the log, not their bound values.
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    var ruleId = DbUtils.GetInt(reader, 0);//抽奖规则单据号
                    var billId1 = DbUtils.GetInt(reader, 1); //流水号
                    // The chosen bill number replaces the argument, so the WX_XFZH and
                    // WX_XFCJ_XFJL updates later in the transaction target this bill.
                    billId = billId1;
                    var limitBeginDate = DbUtils.GetDateTime(reader, 2);//限制条件开始
                    var limitEndDate = DbUtils.GetDateTime(reader, 3); //限制条件结束日期
                    // Both sides compare against the server date with the time dropped, so the
                    // begin and end days are inclusive: a call at any hour of the end day still
                    // passes the end check.
                    if (limitBeginDate > serverTime.Date)
                    {
                        // Each early return closes the reader itself, since the shared Close
                        // further down is skipped on these paths.
                        reader.Close();
                        msg = "活动暂未开始，敬请期待！";
                        return false;
                    }
                    if (limitEndDate < serverTime.Date)
                    {
                        reader.Close();
                        msg = "活动已结束！敬请期待下次活动！";
                        return false;
                    }
                    //fill rule in cache
                    var cacheRule = PromRuleSearcher.WXPromGameRuleBillPool.GetRule(billId1, serverTime, m_authId);
                    if (cacheRule != null)
                        rule = cacheRule;
                }
                else
                {
                    // No active bill was found; the message is set here and the return happens
                    // after the reader is closed.
                    msg = "活动暂未开始，敬请期待！";
                }
                reader.Close();
                if (msg.Length > 0) return false;
            }
            else
            {
                // With an explicit bill id only existence and active status for this public
                // account are checked; the store and the date window are not tested in this
                // branch.
                int count = 0;
                cmd.Parameters.Clear();
                sqlBuilder.Length = 0;
                sqlBuilder.Append("select COUNT(1) from WX_XFLPFFDYD where STATUS=2 and PUBLICID=").Append(publicId);
                sqlBuilder.Append(" and JLBH=").Append(billId);
                cmd.CommandText = sqlBuilder.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    count = DbUtils.GetInt(reader, 0);
                }
                reader.Close();
                // A count of 0, or no row read, fails the call before any rule lookup.
                if (count < 1)
                {
                    msg = "活动已结束或无效！";
                    return false;
                }
                //fill rule in cache
                PromRuleSearcher.GetPromSellBillListPool(out msg, cmd, publicId, billId, out rule, conn, m_authId);
            }
            // Both branches meet here; a null rule ends the call before any limit check or
            // transaction.
            if (rule == null)
            {
                msg = "没有活动规则！";
                return false;
            }
            if (msg.Length == 0)
            {
                // The same list is handed first to checkSellGameLimit and then to
                // CalcPrizeOfSellGameProm.
                List<BravaLia.Crm.AppRule.AppPrize> listLimitLevel = new List<BravaLia.Crm.AppRule.AppPrize>();
                // The limit check and the draw run before the transaction opens; a false result
                // returns with the message the check set.
                if (!checkSellGameLimit(out msg, cmd, conn, unionId, serverTime, rule, listLimitLevel))
                {
                    return false;
                }
                CalcPrizeOfSellGameProm(out prize, rule, listLimitLevel, serverTime, cmd, conn);
                // A null prize is reported as outside the draw time; no transaction is opened and
                // nothing is written.
                if (prize == null)
                {
                    msg = "当前不属于抽奖时间,请稍后再试！";
                }
                else
                {
                    //生成企业奖品流水号
                    int serverBillId = SeqGenerator.GetSeq("CRMDB", "MOBILE_LPFFZX_HY_MX", 1);
                    string sddm = DbUtils.GetDbSystemName(cmd.Connection);
                    // The store code is looked up once, before the transaction, and copied into
                    // every member gift parameter set below.
                    string sStoreCode = CrmPubUtils.GetMDDM(cmd, storeId);
                    // Everything from the prize re-check to the draw-count updates commits or
                    // rolls back together.
                    DbTransaction tran = conn.BeginTransaction();
                    try
                    {
                        // Assigning the transaction to the shared command makes each later
                        // statement run inside it.
                        cmd.Transaction = tran;
                        
                        bValidPrize = false;
                        // Prize limits are confirmed again inside the transaction: a prize with
                        // SDpool 1 goes through conformSellGameSDLimit, any other through
                        // conformSellGameLimit keyed by unionId. A false result skips every write
                        // below.
                        if (prize.SDpool == 1) bValidPrize = conformSellGameSDLimit(out msg, cmd, conn, serverTime, rule, prize);
                        else bValidPrize = conformSellGameLimit(out msg, cmd, conn, unionId, serverTime, rule, prize);
                        if (prize==null)
                            bValidPrize = false;
                        // bPrize is false for the configured no-prize level; such a draw still
                        // loads its items and still consumes a draw below, but writes no win, item
                        // or delivery rows.
                        var bPrize = isPrize(prize.Inx, cmd);
                        if (bValidPrize)
                        {
                            prize.seq = serverBillId;
                            sqlBuilder.Length = 0;
                            // The group name is read by GiftGroupId; if no row matches,
                            // GiftGroupName keeps whatever value it already had.
                            sqlBuilder.Append("select LBMC from MOBILE_LPZDEF_YHQ where LBID = ").Append(prize.GiftGroupId);
                            cmd.CommandText = sqlBuilder.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            reader = cmd.ExecuteReader();
                            if (reader.Read())
                            {
                                prize.GiftGroupName = DbUtils.GetString(reader, 0,CrmAppServerPlatform.Config.DbCharSetIsNotChinese,300);
                            }
                            reader.Close();
                            // Items are cleared and reloaded from MOBILE_LPZDEF_YHQ_ITEM for the
                            // prize's group, so the returned prize carries the stored items of
                            // that group.
                            prize.items.Clear();
                            sqlBuilder.Length = 0;
                            sqlBuilder.Append("select LPID,LPLX,JSRQ,JE,BMQID,BMQKSRQ,BMQFFGZID from MOBILE_LPZDEF_YHQ_ITEM where LBID=").Append(prize.GiftGroupId);
                            cmd.CommandText = sqlBuilder.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            reader = cmd.ExecuteReader();
                            while (reader.Read())
                            {
                                var item = new BravaLia.Crm.AppRule.AppPrizeItem();
                                prize.items.Add(item);
                                item.GiftId = DbUtils.GetInt(reader, 0);
                                item.GiftType = DbUtils.GetInt(reader, 1);
                                item.CouponValidDate = DbUtils.GetDateTime(reader, 2);
                                item.CouponMoney = DbUtils.GetDouble(reader, 3);
                                // No quantity is read per item; every item takes the group's
                                // GiftGroupNumber.
                                item.GiftNumber = prize.GiftGroupNumber;
                                item.codeCouponId = DbUtils.GetInt(reader, 4);
                                item.bmqId = DbUtils.GetInt(reader, 4);
                                // The coupon begin date is truncated to midnight.
                                item.CouponBeginDate = DbUtils.GetDateTime(reader, 5).Date;
                                item.bmqffgzId = DbUtils.GetInt(reader, 6);
                                item.jflxid = 0;
                            }
                            reader.Close();
                            // The header row, the item rows and the item delivery happen only for
                            // a real prize.
                            if (bPrize)
                            {
                                sqlBuilder.Length = 0;
                                // One header row per win; DJSJ and LJYXQ are written as
                                // placeholders through SpellSqlParameter and bound after the text
                                // is set, then the parameters are cleared so later statements can
                                // reuse the names.
                                sqlBuilder.Append("insert into MOBILE_LPFFZX_HY_MX(JYBH,JC,LBID,DJSJ,DJLX,LJYXQ,DJJLBH,MDID,UNIONID,OPENID,PUBLICID,HYID)");
                                sqlBuilder.Append("values(").Append(serverBillId);
                                sqlBuilder.Append(",").Append(prize.Inx);
                                sqlBuilder.Append(",").Append(prize.GiftGroupId);
                                DbUtils.SpellSqlParameter(cmd.Connection, sqlBuilder, ",", "DJSJ", "");//@P_DJSJ
                                sqlBuilder.Append(",").Append(7);
                                DbUtils.SpellSqlParameter(cmd.Connection, sqlBuilder, ",", "LJYXQ", "");//@P_LJYXQ
                                sqlBuilder.Append(",").Append(rule.billId);
                                sqlBuilder.Append(",").Append(storeId);
                                sqlBuilder.Append(",'").Append(EscapeSqlText(unionId)).Append("'");
                                sqlBuilder.Append(",'").Append(EscapeSqlText(openId)).Append("'");
                                sqlBuilder.Append(",").Append(publicId);
                                sqlBuilder.Append(",").Append(vipId);
                                sqlBuilder.Append(")");
                                cmd.CommandText = sqlBuilder.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                // Parameters are added after CommandText is assigned, under the
                                // same names the placeholders used.
                                DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", serverTime);
                                DbUtils.AddDatetimeInputParameterAndValue(cmd, "LJYXQ", rule.prizeValidDate);
                                cmd.ExecuteNonQuery();
                                cmd.Parameters.Clear();

                                //保存奖品
                                if (prize.items != null)
                                {
                                    // Each item gets its detail row and then, for a member, is
                                    // delivered to the account; for a non-member its coupon or
                                    // point amount is accumulated under fansCode instead.
                                    for (int i = 0; i < prize.items.Count; i++)
                                    {
                                        // Parameters are cleared at the top of each pass so the
                                        // previous item's JSRQ and LJSJ cannot carry over.
                                        cmd.Parameters.Clear();
                                        sqlBuilder.Length = 0;
                                        sqlBuilder.Append("insert into MOBILE_LPFFZX_HY_MXITEM(JYBH,LBID,LPID,LPLX,JSRQ,JE,STATUS");
                                        // A member's item of type 1 or higher is written with
                                        // STATUS 1 and an LJSJ time; every other item gets STATUS
                                        // 0 and no LJSJ. Example: vipId 0 with GiftType 1 gives
                                        // STATUS 0 and no LJSJ column.
                                        if (vipId > 0 && prize.items[i].GiftType >= 1)
                                            sqlBuilder.Append(",LJSJ");
                                        sqlBuilder.Append(")");
                                        sqlBuilder.Append("values(").Append(serverBillId);
                                        sqlBuilder.Append(",").Append(prize.GiftGroupId);
                                        sqlBuilder.Append(",").Append(prize.items[i].GiftId);
                                        sqlBuilder.Append(",").Append(prize.items[i].GiftType);
                                        DbUtils.SpellSqlParameter(cmd.Connection, sqlBuilder, ",", "JSRQ", "");//@P_JSRQ
                                        // The amount is written with two decimals, so 5 becomes
                                        // 5.00.
                                        sqlBuilder.Append(",").Append(prize.items[i].CouponMoney.ToString("f2"));
                                        if (vipId > 0 && prize.items[i].GiftType >= 1)
                                        {
                                            sqlBuilder.Append(",1");
                                            DbUtils.SpellSqlParameter(cmd.Connection, sqlBuilder, ",", "LJSJ", "");//@P_LJSJ
                                        }
                                        else sqlBuilder.Append(",0");

                                        sqlBuilder.Append(")");
                                        cmd.CommandText = sqlBuilder.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                        // Items of type 1 or higher expire on their own coupon
                                        // date; type 0 items use the rule's prize validity date.
                                        if (prize.items[i].GiftType >= 1)
                                        {
                                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", prize.items[i].CouponValidDate);
                                        }
                                        else
                                        {
                                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", rule.prizeValidDate);
                                        }
                                        // LJSJ is bound under exactly the condition that added its
                                        // column and placeholder, keeping the text and the
                                        // parameter set in step.
                                        if (vipId > 0 && prize.items[i].GiftType >= 1)
                                        {
                                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "LJSJ", serverTime);
                                        }
                                        cmd.ExecuteNonQuery();
                                        cmd.Parameters.Clear();

                                        
                                        // Member delivery: types 1, 2 and 4 each build a parameter
                                        // set and a gift item for SetPromGift; any other type gets
                                        // only its detail row.
                                        if (vipId > 0)
                                        {
                                            if (prize.items[i].GiftType == 1)
                                            {
                                                // Coupon delivery: a primary key is derived from the
                                                // gift item by GetPromPrimaryKey before SetPromGift
                                                // is called.
                                                WeChatChangeAccoutParameters ps = new WeChatChangeAccoutParameters();
                                                ps.billId = serverBillId;
                                                ps.storeId = storeId;
                                                ps.serverTime = serverTime;
                                                ps.vipId = vipId;
                                                ps.vipType = vipType;

                                                //单据活动赠优惠券
                                                ps.WeChatType = 11;//单据类型
                                                ps.note = "微信消费抽奖赠优惠券";
                                                ps.cardCode = vipNumber;
                                                ps.crmType = 1;
                                                ps.storeCode = sStoreCode;


                                                WeiXinOpenCardRuleBillItem ct = new WeiXinOpenCardRuleBillItem();//聚合优惠券数据
                                                ct.couponMoney = prize.items[i].CouponMoney;
                                                ct.giftType = 1;
                                                ct.giftId = prize.items[i].GiftId;
                                                ct.couponValidDate = prize.items[i].CouponValidDate;
                                                ct.vipType = vipType;


                                                WeChatBillPrimaryKey pk = new WeChatBillPrimaryKey();
                                                GetPromPrimaryKey(ct, out pk);//获得实体关键字

                                                // SetPromGift overwrites msg; a non-empty value
                                                // stops the item loop at the check below and leads
                                                // to rollback.
                                                SetPromGift(out msg, cmd, ct, pk, ps);
                                            }
                                            else if (prize.items[i].GiftType == 2)
                                            {
                                                // Point delivery: CouponMoney carries the amount,
                                                // the change type comes from the item's PointType,
                                                // and a primary key is derived as for coupons.
                                                WeChatChangeAccoutParameters ps = new WeChatChangeAccoutParameters();
                                                ps.billId = serverBillId;
                                                ps.storeId = storeId;
                                                ps.serverTime = serverTime;
                                                ps.vipId = vipId;
                                                ps.vipType = vipType;

                                                ps.WeChatType = 11;//单据类型
                                                ps.note = "微信消费抽奖赠积分";
                                                ps.pointType = 0;
                                                ps.cardCode = vipNumber;
                                                ps.crmType = CrmPubUtils.crmType.JFBDD;
                                                ps.pointChangeType = prize.items[i].PointType;
                                                ps.storeCode = sStoreCode;

                                                WeiXinOpenCardRuleBillItem ct = new WeiXinOpenCardRuleBillItem();
                                                ct.couponMoney = prize.items[i].CouponMoney;
                                                ct.giftType = 2;
                                                ct.giftId = prize.items[i].GiftId;
                                                ct.vipType = vipType;
                                                ct.jflxid = 0;

                                                WeChatBillPrimaryKey pk = new WeChatBillPrimaryKey();
                                                GetPromPrimaryKey(ct, out pk);//获得实体关键字

                                                SetPromGift(out msg, cmd, ct, pk, ps);
                                            }
                                            else if (prize.items[i].GiftType == 4)
                                            {
                                                // Code-coupon delivery: GiftId serves as
                                                // codeCouponId and bmqId, the rule's bill and the
                                                // prize's promId are attached, quantity is one, and
                                                // no primary key is built, so SetPromGift receives a
                                                // null key.
                                                WeChatChangeAccoutParameters ps = new WeChatChangeAccoutParameters();
                                                ps.billId = serverBillId;
                                                ps.storeId = storeId;
                                                ps.serverTime = serverTime;
                                                ps.vipId = vipId;
                                                ps.vipType = vipType;

                                                //单据活动赠编码券
                                                ps.WeChatType = 11;//单据类型
                                                ps.note = "微信消费抽奖赠编码券";
                                                ps.cardCode = vipNumber;
                                                ps.crmType = 1;
                                                ps.storeCode = sStoreCode;


                                                WeiXinOpenCardRuleBillItem ct = new WeiXinOpenCardRuleBillItem();//聚合优惠券数据
                                                ct.giftType = 4;
                                                ct.giftId = prize.items[i].GiftId;
                                                ct.couponMoney = prize.items[i].CouponMoney;
                                                ct.couponValidDate = prize.items[i].CouponValidDate;
                                                ct.vipType = vipType;
                                                ct.codeCouponId = prize.items[i].GiftId;
                                                ct.couponBeginDate = prize.items[i].CouponBeginDate;
                                                ct.bmqId = prize.items[i].GiftId;
                                                ct.bmqffgzId = prize.items[i].bmqffgzId;
                                                ct.billId = rule.billId;
                                                ct.promId = prize.promId;
                                                ct.giftQuantity = 1;			//设置券数量

                                                WeChatBillPrimaryKey pk = null;

                                                SetPromGift(out msg, cmd, ct, pk, ps);
                                            }
                                            // Only the member branch can set msg inside this loop;
                                            // breaking leaves later items undelivered, and the
                                            // rollback below undoes the earlier ones.
                                            if (!string.IsNullOrEmpty(msg)) { break; }

                                        }
                                        else
                                        {
                                            // Non-member coupon: the amount is added to a row
                                            // keyed by fans code, coupon id, scope code and expiry
                                            // date, and the row is inserted when the update
                                            // touches none.
                                            if (prize.items[i].GiftType == 1)
                                            {
                                                string shdm = "";
                                                string shfwdm = "";
                                                cmd.Parameters.Clear();
                                                sqlBuilder.Length = 0;
                                                // The store's SHDM and MDDM feed the scope code
                                                // chosen below; if the store row is missing both
                                                // stay empty.
                                                sqlBuilder.Append(" select SHDM,MDDM from MDDY where MDID=").Append(storeId);
                                                cmd.CommandText = sqlBuilder.ToString();
                                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                                reader = cmd.ExecuteReader();
                                                if (reader.Read())
                                                {
                                                    shdm = DbUtils.GetString(reader, 0);
                                                    shfwdm = DbUtils.GetString(reader, 1);
                                                }
                                                reader.Close();
                                                string fownDm = string.Empty;
                                                sqlBuilder.Length = 0;
                                                sqlBuilder.Append("select FS_YQMDFW from YHQDEF");
                                                sqlBuilder.Append("  where YHQID = ").Append(prize.items[i].GiftId);
                                                cmd.CommandText = sqlBuilder.ToString();
                                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                                reader = cmd.ExecuteReader();
                                                if (reader.Read())
                                                {
                                                    // FS_YQMDFW picks the scope code: 1 gives a single
                                                    // space, 2 the store's SHDM, 3 its MDDM; any other
                                                    // value or a missing coupon row leaves an empty
                                                    // string, which then becomes part of the key.
                                                    switch (DbUtils.GetInt(reader, 0))
                                                    {
                                                        case 1://指定门店
                                                            fownDm = " ";//不指定门店发放
                                                            break;
                                                        case 2://门店范围
                                                            fownDm = shdm;
                                                            break;
                                                        case 3://商户范围
                                                            fownDm = shfwdm;
                                                            break;
                                                    }
                                                }
                                                reader.Close();
                                                cmd.Parameters.Clear();
                                                sqlBuilder.Length = 0;
                                                // Update-then-insert: ExecuteNonQuery returning 0
                                                // means no matching row, so the insert below creates
                                                // it with this amount. Example: two draws of a 10
                                                // coupon with the same key leave JE at 20.
                                                sqlBuilder.Append(" update HYK_XFCJ_YHQJL_FHY set JE = JE + ").Append(prize.items[i].CouponMoney);
                                                sqlBuilder.Append(" where FANSCODE='").Append(EscapeSqlText(fansCode)).Append("'");
                                                sqlBuilder.Append(" and YHQID=").Append(prize.items[i].GiftId);
                                                sqlBuilder.Append(" and MDFWDM='").Append(fownDm).Append("'");
                                                sqlBuilder.Append(" and JSRQ=");
                                                DbUtils.SpellSqlParameter(conn, sqlBuilder, "", "JSRQ", "");
                                                cmd.CommandText = sqlBuilder.ToString();
                                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                                DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", prize.items[i].CouponValidDate);
                                                if (cmd.ExecuteNonQuery() == 0)
                                                {
                                                    sqlBuilder.Length = 0;
                                                    sqlBuilder.Append(" insert into HYK_XFCJ_YHQJL_FHY(FANSCODE,YHQID,MDFWDM,JSRQ,JE)");
                                                    sqlBuilder.Append(" values('").Append(EscapeSqlText(fansCode)).Append("'");
                                                    sqlBuilder.Append(",").Append(prize.items[i].GiftId);
                                                    sqlBuilder.Append(",'").Append(fownDm).Append("'");
                                                    sqlBuilder.Append(",");
                                                    DbUtils.SpellSqlParameter(conn, sqlBuilder, "", "JSRQ", "");//@P_JSRQ
                                                    sqlBuilder.Append(",").Append(prize.items[i].CouponMoney);
                                                    sqlBuilder.Append(")");
                                                    cmd.CommandText = sqlBuilder.ToString();
                                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", prize.items[i].CouponValidDate);
                                                    cmd.ExecuteNonQuery();
                                                }
                                            }
                                            // Non-member points accumulate in WCLJF per fans code
                                            // and store by the same update-then-insert pattern.
                                            if (prize.items[i].GiftType == 2)
                                            {
                                                cmd.Parameters.Clear();
                                                sqlBuilder.Length = 0;
                                                sqlBuilder.Append(" update HYK_XFCJ_JFJL_FHY set WCLJF = WCLJF + ").Append(prize.items[i].CouponMoney);
                                                sqlBuilder.Append(" where FANSCODE='").Append(EscapeSqlText(fansCode)).Append("'");
                                                sqlBuilder.Append(" and MDID=").Append(storeId);
                                                cmd.CommandText = sqlBuilder.ToString();
                                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                                if (cmd.ExecuteNonQuery() == 0)
                                                {
                                                    sqlBuilder.Length = 0;
                                                    sqlBuilder.Append(" insert into HYK_XFCJ_JFJL_FHY(FANSCODE,MDID,WCLJF)");
                                                    sqlBuilder.Append(" values('").Append(EscapeSqlText(fansCode)).Append("'");
                                                    sqlBuilder.Append(",").Append(storeId);
                                                    sqlBuilder.Append(",").Append(prize.items[i].CouponMoney);
                                                    sqlBuilder.Append(")");
                                                    cmd.CommandText = sqlBuilder.ToString();
                                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                                    cmd.ExecuteNonQuery();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Reached only when every item was handled without a message: the win
                            // is recorded in WX_XFLPFFJL for real prizes, then one draw is
                            // consumed.
                            if (string.IsNullOrEmpty(msg))
                            {
                                if (bPrize)
                                {
                                    //保存WX_XFLPFFJL
                                    int iBillId = serverBillId;
                                    cmd.Parameters.Clear();
                                    sqlBuilder.Length = 0;
                                    // LJSJ is included and STATUS set to 1 only when no item has
                                    // GiftType 0; an empty item list also counts as having none.
                                    // Example: items of types 1 and 0 give STATUS 0 and no LJSJ
                                    // column.
                                    sqlBuilder.Append(" insert into WX_XFLPFFJL(JYBH,GZID,DJSJ,RQ,STATUS,UNIONID,PUBLICID,OPENID,HYID,JLBH,LBID,JC,LJYXQ,MDID");
                                    if (prize.items != null && !prize.items.Any(o => o.GiftType == 0))
                                    {
                                        sqlBuilder.Append(",LJSJ");
                                    }
                                    sqlBuilder.Append(")");

                                    sqlBuilder.Append(" values(");
                                    sqlBuilder.Append(iBillId);
                                    sqlBuilder.Append(",").Append(rule.ruleId);
                                    sqlBuilder.Append(",");
                                    DbUtils.SpellSqlParameter(conn, sqlBuilder, "", "DJSJ", "");//@P_DJSJ
                                    sqlBuilder.Append(",");
                                    DbUtils.SpellSqlParameter(conn, sqlBuilder, "", "RQ", "");//@P_RQ
                                    if (prize.items != null && prize.items.Any(o => o.GiftType == 0))
                                    {
                                        sqlBuilder.Append(",0");
                                    }
                                    else sqlBuilder.Append(",1");
                                    sqlBuilder.Append(",'").Append(EscapeSqlText(unionId)).Append("'");
                                    sqlBuilder.Append(",").Append(publicId);
                                    sqlBuilder.Append(",'").Append(EscapeSqlText(openId)).Append("'");
                                    sqlBuilder.Append(",").Append(vipId);
                                    sqlBuilder.Append(",").Append(rule.billId);
                                    sqlBuilder.Append(",").Append(prize.GiftGroupId);
                                    sqlBuilder.Append(",").Append(prize.Inx);
                                    sqlBuilder.Append(",");
                                    DbUtils.SpellSqlParameter(conn, sqlBuilder, "", "LJYXQ", "");//@P_LJYXQ
                                    sqlBuilder.Append(",").Append(storeId);
                                    if (prize.items != null && !prize.items.Any(o => o.GiftType == 0))
                                    {
                                        sqlBuilder.Append(",");
                                        DbUtils.SpellSqlParameter(conn, sqlBuilder, "", "LJSJ", "");//@P_LJSJ
                                    }
                                    sqlBuilder.Append(")");
                                    cmd.CommandText = sqlBuilder.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", serverTime);
                                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "LJYXQ", rule.prizeValidDate);
                                    // The same item test decides the LJSJ column, its placeholder
                                    // and its parameter, so all three appear together or not at
                                    // all.
                                    if (prize.items != null && !prize.items.Any(o => o.GiftType == 0))
                                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "LJSJ", serverTime);
                                    cmd.ExecuteNonQuery();
                                    cmd.Parameters.Clear();
                                }

                                sqlBuilder.Length = 0;
                                // One draw is taken from this user's account row for the bill:
                                // SYCS goes down by one and YCLCS up by one. This runs for
                                // no-prize draws too.
                                sqlBuilder.Append(" update WX_XFZH set SYCS = SYCS - 1,YCLCS = YCLCS + 1 ");
                                sqlBuilder.Append(" where UNIONID='").Append(EscapeSqlText(unionId)).Append("'");
                                sqlBuilder.Append(" and JLBH=").Append(billId);
                                cmd.CommandText = sqlBuilder.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                cmd.ExecuteNonQuery();
                                cmd.Parameters.Clear();

                                //获得当时现金消费金额户数据
                                WecChatCalcServerBills calcBills = new WecChatCalcServerBills();
                                // billCounts is created here if the new object left it null, so
                                // the loops below can index it.
                                if (calcBills.billCounts == null) calcBills.billCounts = new List<WecChatDoCalcServerBillCount>();
                                sqlBuilder.Length = 0;
                                // Loads this user's purchase records for the bill that still have
                                // SYCS above zero and BJ_SY 0, oldest DJSJ first, so the draw is
                                // charged to the oldest records.
                                sqlBuilder.Append(" select XFJLID,CJCS,SYCS from WX_XFCJ_XFJL");
                                sqlBuilder.Append(" where UNIONID='").Append(EscapeSqlText(unionId)).Append("'");
                                sqlBuilder.Append(" and JLBH=").Append(billId);
                                sqlBuilder.Append(" and SYCS>0 and BJ_SY=0");
                                sqlBuilder.Append(" order by DJSJ");
                                cmd.CommandText = sqlBuilder.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                reader = cmd.ExecuteReader();
                                while (reader.Read())
                                {
                                    WecChatDoCalcServerBillCount billCount = new WecChatDoCalcServerBillCount();
                                    calcBills.billCounts.Add(billCount);
                                    billCount.serverBillId = DbUtils.GetInt(reader, 0);
                                    billCount.totalCount = DbUtils.GetDouble(reader, 1);
                                    billCount.count = DbUtils.GetDouble(reader, 2);
                                }
                                reader.Close();
                                cmd.Parameters.Clear();
                                //确定
                                double useCount = 1;//抽奖次数
                                // Takes from each record until one draw is covered: a record
                                // holding at least the rest gives it and ends the loop; a smaller
                                // one gives all it has. Example: counts 0.5 and 3 give used
                                // amounts 0.5 and 0.5. With no records nothing is marked.
                                for (int i = 0; i < calcBills.billCounts.Count; i++)
                                {
                                    if (calcBills.billCounts[i].count >= useCount)
                                    {
                                        calcBills.billCounts[i].flagUsed = 1;
                                        calcBills.billCounts[i].usedCount = useCount;
                                        break;
                                    }
                                    if (calcBills.billCounts[i].count < useCount)
                                    {
                                        calcBills.billCounts[i].flagUsed = 1;
                                        calcBills.billCounts[i].usedCount = calcBills.billCounts[i].count;
                                        useCount = useCount - calcBills.billCounts[i].count;
                                    }
                                    if (useCount == 0)
                                    {
                                        break;
                                    }
                                }
                                if (calcBills != null)
                                {
                                    for (int i = 0; i < calcBills.billCounts.Count; i++)
                                    {
                                        // Each marked record has SYCS reduced by its charged
                                        // amount and BJ_SY set to 1, which keeps it out of the
                                        // query above on later draws even if SYCS stays positive.
                                        // Example: SYCS 3 charged 1 leaves 2 with BJ_SY 1.
                                        if (calcBills.billCounts[i].flagUsed == 1)
                                        {
                                            sqlBuilder.Length = 0;
                                            sqlBuilder.Append(" update WX_XFCJ_XFJL set BJ_SY=1,SYCS = SYCS - ").Append(calcBills.billCounts[i].usedCount);
                                            sqlBuilder.Append(" where UNIONID='").Append(EscapeSqlText(unionId)).Append("'");
                                            sqlBuilder.Append(" and JLBH=").Append(billId);
                                            sqlBuilder.Append(" and XFJLID=").Append(calcBills.billCounts[i].serverBillId);
                                            cmd.CommandText = sqlBuilder.ToString();
                                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                            cmd.ExecuteNonQuery();
                                            cmd.Parameters.Clear();
                                        }
                                    }
                                }
                            }

                        }
                        // Any message, from the prize re-check or from SetPromGift, rolls back all
                        // writes and is logged; an empty one commits and hands back the sequence
                        // number in prizeJybh.
                        if (msg.Length > 0)
                        {
                            tran.Rollback();
                            CrmPubUtils.WriteErrorLog("\r\n WeChatSubmitMySaleGame:time=" + DateTime.Now.ToString() + "\r\n" + msg + "\r\n");
                        }
                        else
                        {
                            tran.Commit();
                            prize.prizeJybh = serverBillId;
                        }
                    }
                    catch (Exception err)
                    {
                        // Any exception rolls back and replaces msg with a generic text, so the
                        // call returns false; the log keeps the exception and, except for
                        // MyDbException, the last command text.
                        tran.Rollback();
                        msg = "微信服务处理出错";
                        if (err is MyDbException)
                        {
                            sys = msg + " \r\n" + err;
                        }
                        else
                        {
                            sys = msg + " \r\n" + err + " \r\n" + cmd.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("\r\n WeChatSubmitMySaleGame:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sys + "\r\n");
                    }
                }
            }
            // Success is decided only by msg being empty.
            return (msg.Length == 0 ? true : false);
        }
        /// <summary>
        /// 是否中奖
        /// </summary>
        /// <param name="prizeLevel"></param>
        /// <returns>1-有奖品,0无奖品</returns>
        public static bool isPrize(int prizeLevel, DbCommand cmd)
        {
            var config = CrmPubUtils.GetWechatBfconfig(cmd);
            // True for every level except the configured NoPrizeLevelId.
            return prizeLevel == config.NoPrizeLevelId ? false : true;
        }
     
        /// <summary>
        /// Sets prepay_id to a recent prepay id for the order and openid that WeChat Pay does not
        /// confirm as paid, or to empty. It opens its own CRMDB connection, disposed in finally,
        /// and takes part in no caller transaction.
        /// </summary>
        public static void CheckWxPay(string order, string openid, int billType, out string prepay_id, string m_authId)
        {
            var conn = DbConnManager.GetDbConnection("CRMDB");
            var cmd = conn.CreateCommand();
            try
            {
            DbDataReader reader = null;
            StringBuilder sqlBuilder = new StringBuilder();
            conn.Open();
            prepay_id = string.Empty;
            string code = string.Empty;
            sqlBuilder.Length = 0;
            cmd.Parameters.Clear();
            sqlBuilder.Append(" select a.PREPAYID,a.CODE");
            sqlBuilder.Append(" from WX_PAYJL_TM a");
            sqlBuilder.Append(" where a.CODE='").Append(EscapeSqlText(order)).Append("'");
            sqlBuilder.Append(" and a.OPENID='").Append(EscapeSqlText(openid)).Append("'");
            // Only records with CLLX 2 newer than the cutoff are matched; the first row read wins,
            // and with none prepay_id stays empty.
            sqlBuilder.Append(" and a.CLLX=2");
            sqlBuilder.Append(" and a.DJSJ> ");
            DbUtils.SpellSqlParameter(conn, sqlBuilder, "", "DJSJ", "");
            cmd.CommandText = sqlBuilder.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            // The cutoff is local DateTime.Now minus ten minutes, not database time as in
            // saleGamePromProc.
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", DateTime.Now.AddMinutes(-10));
            reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                prepay_id = DbUtils.GetString(reader, 0);
                code = DbUtils.GetString(reader, 1);
            }
            reader.Close();
            // When a record exists, WeChat Pay is asked for the order, using the stored code as
            // out_trade_no.
            if (prepay_id.Length > 0)
            {
                WeChatPay.WxPayData query = new WeChatPay.WxPayData();
                WeChatPay.WxPayConfig.WXZFConfig zfConfig = new WeChatPay.WxPayConfig.WXZFConfig();
                query.SetValue("out_trade_no", code);

                WeChatPay.WxPayData sendResult = new WeChatPay.WxPayData();
                sendResult = WeChatPay.WxPayApi.OrderQuery(query, zfConfig, 6);

                WeChatBuyCouponPayProc.CheckOrder order1 = new WeChatBuyCouponPayProc.CheckOrder();
                // The query result is turned to JSON and read back as CheckOrder to get the fields
                // compared below.
                order1 = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatBuyCouponPayProc.CheckOrder>(sendResult.ToJson());

                // Every check must pass: return and result codes SUCCESS, JSAPI trade type, the
                // configured appId and trade_state SUCCESS; then the order counts as paid and
                // prepay_id is cleared. Any failed check keeps the stored prepay id.
                if (order1.return_code == "SUCCESS" && order1.result_code == "SUCCESS" && order1.trade_type == "JSAPI" && order1.appid == ConfigurationManager.AppSettings["appId"] && order1.trade_state == "SUCCESS")
                {
                    prepay_id = string.Empty;
                }
            }
            }
            finally
            {
                // Disposal runs even when the query or the pay call throws.
                cmd.Dispose();
                conn.Dispose();
            }
        }
    }
}
