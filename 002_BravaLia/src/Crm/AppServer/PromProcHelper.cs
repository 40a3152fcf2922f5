/*
 * Writes gift-group issues and WeChat pay records to the CRM database through a caller-supplied
 * DbCommand, reusing its CommandText and Parameters for one statement after another.
 * WeChatSubmitGiftGroupNoLimit loads a gift group and its items, writes an issue header row and
 * one row per item under a new sequence number, then passes each coupon, point or code-coupon item
 * to GetPromPrimaryKey and SetPromGift to post it to the member's account. ProSetPayInformation
 * keeps WX_PAYJL and its companion WX_PAYJL_TM in step according to a rePay code: it inserts both,
 * marks a pending record and drops its companion row, or drops the companion row alone. Each
 * statement is built as SQL text with placeholders from DbUtils.SpellSqlParameter, logged, and
 * then given parameters of the same names before it runs; parameters are cleared before the next
 * statement. Neither method commits or rolls back, so that is left to whoever owns cmd.
 */
using BravaLia.Crm.AppRule;
using BravaLia.Crm.Lib;
using BravaLia.Pub;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace BravaLia.Crm.AppServer
{
    public partial class PromProc
    {
        /// <summary>
        /// 给会员发放礼品组
        /// </summary>
        /// <returns>true/false</returns>
        public static bool WeChatSubmitGiftGroupNoLimit(out string msg, AppPrize prize, int BillType, int storeId, DbCommand cmd,int billId,
            DateTime validDate, int WeChatType, string WeChatNote, int pointType, int crmTypeCoupon, int crmTypeCent, AppHtml5Interface AppHtml5InterfaceData, WeChatMemberCardInfo vipInfo)
        {
            // Returns true with msg empty when the header, every item row and every account
            // posting succeed. Returns false with msg set when the member id is not positive or
            // when SetPromGift reports a message. As a side effect, the caller's prize object gets
            // seq, GiftGroupName and a fresh items list from the database. Database exceptions are
            // not caught here and reach the caller.
            msg = string.Empty;
            StringBuilder sqlTxt = new StringBuilder();
            DbDataReader dbReader = null;
            // cmd is shared with the caller, so parameters left by its earlier statements are
            // dropped before the queries below are built.
            cmd.Parameters.Clear();
            // The database clock, not the local clock, gives DJSJ, LJSJ, the default coupon start date and
            // the account change time, so every row of one issue carries the same time. The local
            // time is used only in the SQL log text.
            DateTime dBServerTime = DbUtils.GetDbServerTime(cmd); //当前服务器时间

           

            // msg was set to empty just above, so this block always runs.
            if (msg.Length == 0)
            {
                int vipId = 0;//会员id
                int vipType = 0;//会员卡类型
                string cardCode = string.Empty;//会员卡号

                vipId = vipInfo.vipId;
                vipType = vipInfo.vipType;
                cardCode = vipInfo.cardCode;
                string unionId = AppHtml5InterfaceData.unionid;
                string openId = AppHtml5InterfaceData.openid;
                int publicId = AppHtml5InterfaceData.publicid;
                // Only a positive member id can receive items. Zero or a negative id ends the call
                // before any sequence number is taken or any row is written.
                if (vipId <= 0)
                {
                    msg = "您不是会员，无法参加活动！";
                    return false;
                }
                

                // One sequence number per call becomes JYBH on the header and on every item row,
                // and billId on every account posting, which ties them together. It is also stored
                // on prize.seq for the caller.
                int ticketSeq = SeqGenerator.GetSeq("CRMDB", "MOBILE_LPFFZX_HY_MX", 1);
                prize.seq = ticketSeq;
                
                //读取礼品组名
                sqlTxt.Length = 0;
                // The group id is concatenated into the SQL text as a number rather than bound as
                // a parameter. If no row matches, GiftGroupName keeps whatever value prize already
                // held.
                sqlTxt.Append("select LBMC from MOBILE_LPZDEF_YHQ where LBID = ").Append(prize.GiftGroupId);
                cmd.CommandText = sqlTxt.ToString();
                // The log line uses the local clock and holds the SQL text with its placeholders,
                // not the bound values.
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dbReader = cmd.ExecuteReader();
                if (dbReader.Read())
                {
                    prize.GiftGroupName = DbUtils.GetString(dbReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 300);
                }
                dbReader.Close();
                // Items are reloaded from the group definition, so any items the caller put on
                // prize are discarded. A group with no item rows still gets its header row, but no
                // item rows and no postings.
                prize.items.Clear();

                sqlTxt.Length = 0;
                sqlTxt.Append("select LPID,LPLX,JSRQ,JE,BMQID,BMQKSRQ from MOBILE_LPZDEF_YHQ_ITEM where LBID = ").Append(prize.GiftGroupId);
                cmd.CommandText = sqlTxt.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dbReader = cmd.ExecuteReader();
                while (dbReader.Read())
                {
                    // The item is added to prize.items before its fields are filled, so the list
                    // order follows the reader's row order.
                    AppPrizeItem item = new AppPrizeItem();
                    prize.items.Add(item);
                    item.GiftId = DbUtils.GetInt(dbReader, 0);
                    item.GiftType = DbUtils.GetInt(dbReader, 1);
                    item.CouponValidDate = DbUtils.GetDateTime(dbReader, 2);
                    item.CouponMoney = DbUtils.GetDouble(dbReader, 3);
                    // Every item takes the group-level count, not a count of its own.
                    item.GiftNumber = prize.GiftGroupNumber;
                    // Column 4 (BMQID) feeds both codeCouponId and bmqId, so the two always hold
                    // the same value.
                    item.codeCouponId = DbUtils.GetInt(dbReader, 4);
                    item.bmqId = DbUtils.GetInt(dbReader, 4);
                    // Code coupons take effect from their configured start date, or from the
                    // database time at the moment of issue when none is set.
                    item.CouponBeginDate = dbReader.IsDBNull(5) ? dBServerTime : DbUtils.GetDateTime(dbReader, 5);
                }
                dbReader.Close();

                sqlTxt.Length = 0;
                // Header row of the issue: JYBH is the sequence, JC is prize.Inx, DJLX is the bill
                // type, DJJLBH is the caller's bill id and MDID is the store. DJSJ, LJYXQ, UNIONID
                // and OPENID are placeholders that are bound further down.
                sqlTxt.Append("insert into MOBILE_LPFFZX_HY_MX(JYBH,JC,LBID,DJSJ,DJLX,LJYXQ,DJJLBH,MDID,UNIONID,OPENID,PUBLICID,HYID)");
                sqlTxt.Append("values(").Append(ticketSeq);
                sqlTxt.Append(",").Append(prize.Inx);
                sqlTxt.Append(",").Append(prize.GiftGroupId);
                // This overload appends the separator and placeholder to sqlTxt itself. The
                // two-argument form used for UNIONID and OPENID returns the placeholder text for
                // the caller to append.
                DbUtils.SpellSqlParameter(cmd.Connection, sqlTxt, ",", "DJSJ", "");
                sqlTxt.Append(",").Append(BillType);
                DbUtils.SpellSqlParameter(cmd.Connection, sqlTxt, ",", "LJYXQ", "");
                sqlTxt.Append(",").Append(billId);
                sqlTxt.Append(",").Append(storeId);
                sqlTxt.Append(",").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                sqlTxt.Append(",").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                sqlTxt.Append(",").Append(publicId);
                sqlTxt.Append(",").Append(vipId);
                sqlTxt.Append(")");

                cmd.CommandText = sqlTxt.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                // Parameters are added after CommandText is set, and their names must match the
                // placeholders spelled above, or a placeholder is left without a value when the
                // statement runs.
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dBServerTime);
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "LJYXQ", validDate);
                DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", unionId);
                DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", openId);
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                if (prize.items != null)
                {
                    // One MXITEM row is written per loaded item, and that item is then posted to
                    // the member before the next one is handled.
                    for (int itemInx = 0; itemInx < prize.items.Count; itemInx++)
                    {
                        sqlTxt.Length = 0;
                        sqlTxt.Append("insert into MOBILE_LPFFZX_HY_MXITEM(JYBH,LBID,LPID,LPLX,JSRQ,JE,STATUS");
                        // vipId is known to be positive at this point, so the choice depends only
                        // on the gift type. Types numbered at or above yhq get an LJSJ column and
                        // STATUS 1, and lower types get STATUS 0 and no LJSJ. The column list here
                        // and the values appended below must make the same choice.
                        if (vipId > 0 && prize.items[itemInx].GiftType >= (int)EnumGiftType.yhq)
                            sqlTxt.Append(",LJSJ");
                        sqlTxt.Append(")");
                        sqlTxt.Append("values(").Append(ticketSeq);
                        sqlTxt.Append(",").Append(prize.GiftGroupId);
                        sqlTxt.Append(",").Append(prize.items[itemInx].GiftId);
                        sqlTxt.Append(",").Append(prize.items[itemInx].GiftType);

                        DbUtils.SpellSqlParameter(cmd.Connection, sqlTxt, ",", "JSRQ", "");
                        // JE is written with two decimals, so 5 becomes 5.00 and 12.5 becomes
                        // 12.50.
                        sqlTxt.Append(",").Append(prize.items[itemInx].CouponMoney.ToString("f2"));

                        if (vipId > 0 && prize.items[itemInx].GiftType >= (int)EnumGiftType.yhq)
                        {
                            sqlTxt.Append(",1");
                            DbUtils.SpellSqlParameter(cmd.Connection, sqlTxt, ",", "LJSJ", "");
                        }
                        else
                            sqlTxt.Append(",0");
                        sqlTxt.Append(")");
                        cmd.CommandText = sqlTxt.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                        // Coupon-type items end on their own configured date. Other items take
                        // validDate, the same value stored as LJYXQ on the header.
                        if (prize.items[itemInx].GiftType >= (int)EnumGiftType.yhq)
                        {
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", prize.items[itemInx].CouponValidDate);
                        }
                        else
                        {
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", validDate);
                        }
                        // LJSJ gets the database time only when the column was listed above, so
                        // the bound parameters match this row's placeholders.
                        if (vipId > 0 && prize.items[itemInx].GiftType >= (int)EnumGiftType.yhq)
                        {
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "LJSJ", dBServerTime);
                        }
                        cmd.ExecuteNonQuery();


                        // Cleared before GetMDDM and SetPromGift, since both receive the same cmd.
                        cmd.Parameters.Clear();

                        if (vipId > 0)
                        {
                             string storeCode = CrmPubUtils.GetMDDM(cmd,storeId);
                            // Only yhq, point and bmq items are posted to the account. Any other
                            // gift type keeps its MXITEM row, and the loop moves on to the next
                            // item.
                            if (prize.items[itemInx].GiftType == (int)EnumGiftType.yhq)
                            {
                                // Coupon posting: billId ties the posting to the issue sequence,
                                // crmType takes crmTypeCoupon, and the note is the caller's
                                // WeChatNote with a fixed suffix.
                                WeChatChangeAccoutParameters tmpChangeAccout = new WeChatChangeAccoutParameters();
                                tmpChangeAccout.billId = ticketSeq;
                                tmpChangeAccout.storeId = storeId;
                                tmpChangeAccout.serverTime = dBServerTime;
                                tmpChangeAccout.vipId = vipId;
                                tmpChangeAccout.vipType = vipType;
                                tmpChangeAccout.WeChatType = WeChatType;
                                tmpChangeAccout.note = WeChatNote + "赠优惠券";
                                tmpChangeAccout.cardCode = cardCode;
                                tmpChangeAccout.crmType = crmTypeCoupon;
                                tmpChangeAccout.storeCode = storeCode;

                                WeiXinOpenCardRuleBillItem itemData = new WeiXinOpenCardRuleBillItem();
                                itemData.couponMoney = prize.items[itemInx].CouponMoney;
                                itemData.giftType = (int)EnumGiftType.yhq;
                                itemData.giftId = prize.items[itemInx].GiftId;
                                itemData.couponValidDate = prize.items[itemInx].CouponValidDate; ;
                                itemData.vipType = vipType;

                                WeChatBillPrimaryKey newData = new WeChatBillPrimaryKey();
                                // GetPromPrimaryKey fills newData from itemData before SetPromGift
                                // runs. The outcome of SetPromGift is read only through msg, which
                                // is checked after the branches.
                                GetPromPrimaryKey(itemData, out newData);
                                SetPromGift(out msg, cmd, itemData, newData, tmpChangeAccout);
                            }
                            else if (prize.items[itemInx].GiftType == (int)EnumGiftType.point)
                            {
                                // Point posting uses crmTypeCent and the caller's pointType. The
                                // configured JE travels as couponMoney, and jflxid is set to 0.
                                WeChatChangeAccoutParameters tmpChangeAccout = new WeChatChangeAccoutParameters();
                                tmpChangeAccout.billId = ticketSeq;
                                tmpChangeAccout.storeId = storeId;
                                tmpChangeAccout.serverTime = dBServerTime;
                                tmpChangeAccout.vipId = vipId;
                                tmpChangeAccout.vipType = vipType;
                                tmpChangeAccout.WeChatType = WeChatType;
                                tmpChangeAccout.note = WeChatNote + "赠积分";
                                tmpChangeAccout.pointType = pointType;
                                tmpChangeAccout.cardCode = cardCode;
                                tmpChangeAccout.crmType = crmTypeCent;
                                tmpChangeAccout.storeCode = storeCode;

                                WeiXinOpenCardRuleBillItem itemData = new WeiXinOpenCardRuleBillItem();
                                itemData.couponMoney = prize.items[itemInx].CouponMoney;
                                itemData.giftType = (int)EnumGiftType.point;
                                itemData.giftId = prize.items[itemInx].GiftId;
                                itemData.vipType = vipType;
                                itemData.jflxid = 0;
                                WeChatBillPrimaryKey newData = new WeChatBillPrimaryKey();
                                GetPromPrimaryKey(itemData, out newData);
                                SetPromGift(out msg, cmd, itemData, newData, tmpChangeAccout);
                            }
                            else if (prize.items[itemInx].GiftType == (int)EnumGiftType.bmq)
                            {
                                // Code-coupon posting also passes unionId, the code coupon id, its
                                // start date and the prize's bill and promotion ids. It hands
                                // SetPromGift a null primary key instead of calling
                                // GetPromPrimaryKey, and the quantity passed on is 1.
                                WeChatChangeAccoutParameters tmpChangeAccout = new WeChatChangeAccoutParameters();
                                tmpChangeAccout.billId = ticketSeq;
                                tmpChangeAccout.storeId = storeId;
                                tmpChangeAccout.serverTime = dBServerTime;
                                tmpChangeAccout.vipId = vipId;
                                tmpChangeAccout.vipType = vipType;
                                tmpChangeAccout.unionid = unionId;
                                tmpChangeAccout.WeChatType = WeChatType;
                                tmpChangeAccout.note = WeChatNote + "赠编码券";
                                tmpChangeAccout.cardCode = cardCode;
                                tmpChangeAccout.crmType = crmTypeCoupon;
                                tmpChangeAccout.storeCode = storeCode;
                                WeiXinOpenCardRuleBillItem itemData = new WeiXinOpenCardRuleBillItem();
                                itemData.giftType = prize.items[itemInx].GiftType;
                                itemData.giftId = prize.items[itemInx].GiftId;
                                itemData.couponMoney = prize.items[itemInx].CouponMoney;
                                itemData.couponValidDate = prize.items[itemInx].CouponValidDate;
                                itemData.vipType = vipType;
                                itemData.codeCouponId =  prize.items[itemInx].codeCouponId;
                                itemData.couponBeginDate = prize.items[itemInx].CouponBeginDate;
                                itemData.bmqId = prize.items[itemInx].bmqId;
                                itemData.giftQuantity = prize.items[itemInx].GiftNumber;
                                itemData.billId = prize.billId;
                                itemData.promId = prize.promId;
                                itemData.giftQuantity = 1;
                                WeChatBillPrimaryKey newData = null;
                                SetPromGift(out msg, cmd, itemData, newData, tmpChangeAccout);
                            }
                            // A non-empty msg ends the loop and returns false. The header, this
                            // item's MXITEM row and any postings for earlier items are not removed
                            // here, so the caller decides whether to keep them or roll them back.
                            if (!string.IsNullOrEmpty(msg))
                            {
                                //赠送失败
                                return false;
                            }
                        }

                    }
                }

            }

            // Every failing path returns early, so msg is empty here and true is returned.
            if (msg.Length == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Applies one step to a WeChat pay record according to conditon.rePay. A value of 1
        /// inserts the record and its companion row. A value of 2 records a refund amount and time
        /// with STATUS 2, and 3 sets STATUS 3; both then delete the companion row. A value of 4 or
        /// above only deletes the companion row. Zero or a negative value matches no branch, writes
        /// nothing and returns a fresh CrmAppInterface. A failure sets apiStatus to EC_LogicError
        /// and fills info, while success paths leave AppInterfaceData as newly constructed.
        /// </summary>
        public static void ProSetPayInformation(out CrmAppInterface AppInterfaceData,ConformPay conditon, DbCommand cmd)
        {
            AppInterfaceData = new CrmAppInterface();
            StringBuilder sqlTxt = new StringBuilder();
            // Refund path: because of the STATUS=0 filter, only a record still at status 0
            // changes. A second refund for the same CODE and OPENID matches no row,
            // ExecuteNonQuery returns 0, and the error below is returned.
            if (conditon.rePay == 2)
            {
                cmd.Parameters.Clear();
                sqlTxt.Length = 0;
                sqlTxt.Append(" update WX_PAYJL set");
                sqlTxt.Append(" STATUS=2,REFUND=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "REFUND"));
                sqlTxt.Append(" ,REFUNDTIME=");
                // The placeholder is named REFOUNDTIME while the column is REFUNDTIME. The
                // parameter added below uses the same REFOUNDTIME name, and that shared name is
                // what binds the value.
                DbUtils.SpellSqlParameter(cmd.Connection, sqlTxt, "", "REFOUNDTIME", "");

                sqlTxt.Append(" where CODE = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "CODE"));
                sqlTxt.Append(" and OPENID = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                sqlTxt.Append(" and STATUS=0");

                cmd.CommandText = sqlTxt.ToString();

                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                DbUtils.AddStrInputParameterAndValue(cmd, 200, "REFUND", Convert.ToString(conditon.reFund));
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "REFOUNDTIME", conditon.serverTime);

                DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", conditon.code);
                DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", conditon.openId);

                // Exactly one row must change. Zero rows means there is no pending record for this
                // CODE and OPENID, and more than one row also counts as a failure.
                if (cmd.ExecuteNonQuery() != 1)
                {
                    AppInterfaceData.apiStatus = (int)EnumErrorCode.EC_LogicError;
                    AppInterfaceData.info = "未存券情况退款失败";
                    return;
                }
                else
                {
                    cmd.Parameters.Clear();
                    sqlTxt.Length = 0;
                    // The companion row is deleted only after the main record has been updated. If
                    // this delete does not remove exactly one row, the update has already run and
                    // is not reversed here.
                    sqlTxt.Append("delete from WX_PAYJL_TM where CODE = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "CODE"));
                    sqlTxt.Append(" and OPENID = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                    cmd.CommandText = sqlTxt.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", conditon.code);
                    DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", conditon.openId);

                    if (cmd.ExecuteNonQuery() != 1)
                    {
                        cmd.Parameters.Clear();
                        AppInterfaceData.apiStatus = (int)EnumErrorCode.EC_LogicError;
                        AppInterfaceData.info = "未存券情况退款失败";
                        return;
                    }
                    cmd.Parameters.Clear();
                }
            }
            else if (conditon.rePay == 1)
            {
                // Insert path: WX_PAYJL starts at STATUS 0, which the refund and status-3 paths
                // require, and CLLX takes billType. Neither insert checks its row count.
                cmd.Parameters.Clear();
                sqlTxt.Length = 0;
                sqlTxt.Append(" insert into WX_PAYJL(CODE,HYID,HYKTYPE,HYK_NO,UNIONID,OPENID,PUBLICID,GZJLBH,DJSJ,JE,STATUS,CLLX,TIME_START,TIME_END,PREPAYID)");
                sqlTxt.Append(" values(");

                sqlTxt.Append(" ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "CODE"));
                sqlTxt.Append(",").Append(conditon.vipId);
                sqlTxt.Append(",").Append(conditon.vipType);
                sqlTxt.Append(",").Append(DbUtils.SpellSqlParameter(cmd.Connection, "HYK_NO"));
                sqlTxt.Append(",").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                sqlTxt.Append(",").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                sqlTxt.Append(",").Append(conditon.publicId);
                sqlTxt.Append(",").Append(conditon.billId);
                DbUtils.SpellSqlParameter(cmd.Connection, sqlTxt, ",", "DJSJ", "");

                // The money amount and the numeric ids go into the SQL text directly, while the
                // strings and the time are bound as parameters.
                sqlTxt.Append(",").Append(conditon.totalMoney);
                sqlTxt.Append(",0");
                sqlTxt.Append(",").Append(conditon.billType);
                sqlTxt.Append(",").Append(DbUtils.SpellSqlParameter(cmd.Connection, "TIME_START"));
                sqlTxt.Append(",").Append(DbUtils.SpellSqlParameter(cmd.Connection, "TIME_END"));
                sqlTxt.Append(",").Append(DbUtils.SpellSqlParameter(cmd.Connection, "PREPAYID"));

                sqlTxt.Append(")");

                cmd.CommandText = sqlTxt.ToString();

                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", conditon.code);
                DbUtils.AddStrInputParameterAndValue(cmd, 25, "HYK_NO", conditon.cardCode);
                DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", conditon.unionId);
                DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", conditon.openId);
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", conditon.serverTime);
                // TIME_START and TIME_END are bound as strings of up to 14 characters as the
                // caller gives them, not as datetimes.
                DbUtils.AddStrInputParameterAndValue(cmd, 14, "TIME_START", conditon.timeStart);
                DbUtils.AddStrInputParameterAndValue(cmd, 14, "TIME_END", conditon.timeEnd);
                DbUtils.AddStrInputParameterAndValue(cmd, 64, "PREPAYID", conditon.prepayId);

                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();


                // The companion WX_PAYJL_TM row repeats the keys, amount, bill type and prepay id,
                // but has no STATUS or time-window columns. It is the row that the other branches
                // delete by CODE and OPENID.
                sqlTxt.Length = 0;
                sqlTxt.Append(" insert into WX_PAYJL_TM(CODE,HYID,HYKTYPE,HYK_NO,UNIONID,OPENID,PUBLICID,GZJLBH,DJSJ,JE,CLLX,PREPAYID)");
                sqlTxt.Append(" values(");

                sqlTxt.Append(" ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "CODE"));
                sqlTxt.Append(",").Append(conditon.vipId);
                sqlTxt.Append(",").Append(conditon.vipType);
                sqlTxt.Append(",").Append(DbUtils.SpellSqlParameter(cmd.Connection, "HYK_NO"));
                sqlTxt.Append(",").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                sqlTxt.Append(",").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                sqlTxt.Append(",").Append(conditon.publicId);
                sqlTxt.Append(",").Append(conditon.billId);
               
                DbUtils.SpellSqlParameter(cmd.Connection, sqlTxt, ",", "DJSJ", "");

                sqlTxt.Append(",").Append(conditon.totalMoney);
                sqlTxt.Append(",").Append(conditon.billType);
                sqlTxt.Append(",").Append(DbUtils.SpellSqlParameter(cmd.Connection, "PREPAYID"));
                sqlTxt.Append(")");

                cmd.CommandText = sqlTxt.ToString();

                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", conditon.code);
                DbUtils.AddStrInputParameterAndValue(cmd, 25, "HYK_NO", conditon.cardCode);
                DbUtils.AddStrInputParameterAndValue(cmd, 60, "UNIONID", conditon.unionId);
                DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", conditon.openId);
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", conditon.serverTime);
                DbUtils.AddStrInputParameterAndValue(cmd, 64, "PREPAYID", conditon.prepayId);

                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
            }
            else if (conditon.rePay == 3)
            {
                // Uses the same status-0 guard as the refund path but sets STATUS 3 and records no
                // refund. It likewise needs exactly one matching row before it deletes the
                // companion row.
                cmd.Parameters.Clear();
                sqlTxt.Length = 0;
                sqlTxt.Append(" update WX_PAYJL set");
                sqlTxt.Append(" STATUS=3");

                sqlTxt.Append(" where CODE = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "CODE"));
                sqlTxt.Append(" and OPENID = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                sqlTxt.Append(" and STATUS=0");

                cmd.CommandText = sqlTxt.ToString();

                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", conditon.code);
                DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", conditon.openId);

                if (cmd.ExecuteNonQuery() != 1)
                {
                    cmd.Parameters.Clear();
                    AppInterfaceData.apiStatus = (int)EnumErrorCode.EC_LogicError;
                    AppInterfaceData.info = "未支付订单，修改状态异常";
                    return;
                }
                else
                {
                    cmd.Parameters.Clear();
                    sqlTxt.Length = 0;
                    sqlTxt.Append("delete from WX_PAYJL_TM where CODE = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "CODE"));
                    sqlTxt.Append(" and OPENID = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                    cmd.CommandText = sqlTxt.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", conditon.code);
                    DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", conditon.openId);

                    if (cmd.ExecuteNonQuery() != 1)
                    {
                        cmd.Parameters.Clear();
                        AppInterfaceData.apiStatus = (int)EnumErrorCode.EC_LogicError;
                        AppInterfaceData.info = "未支付订单，修改状态异常";
                        return;
                    }
                    cmd.Parameters.Clear();
                }
            }
            else if (conditon.rePay >= 4)
            {
                // WX_PAYJL is left unchanged, and only the companion row is removed. The call
                // fails when that row is already gone, for example on a repeated call for the same
                // CODE and OPENID.
                cmd.Parameters.Clear();
                sqlTxt.Length = 0;
                sqlTxt.Append("delete from WX_PAYJL_TM where CODE = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "CODE"));
                sqlTxt.Append(" and OPENID = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "OPENID"));
                cmd.CommandText = sqlTxt.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", conditon.code);
                DbUtils.AddStrInputParameterAndValue(cmd, 60, "OPENID", conditon.openId);

                if (cmd.ExecuteNonQuery() != 1)
                {
                    cmd.Parameters.Clear();
                    AppInterfaceData.apiStatus = (int)EnumErrorCode.EC_LogicError;
                    AppInterfaceData.info = "未支付订单，修改状态异常";
                    return;
                }
                cmd.Parameters.Clear();
            }
        }
    }
}
