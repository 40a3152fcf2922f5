/*
 * Keeps running counters in database tables to enforce issue caps for code coupons and spending
 * caps for bought coupons, rewriting one caller-supplied DbCommand step by step. For each enabled
 * cap, a guarded UPDATE adds the amount only while the total stays within the cap. When no row
 * changes, an unguarded probe UPDATE on the same key tells an over-cap row apart from a missing
 * one, and a missing row is created by INSERT. An exceeded cap ends the method with a message in
 * msg and a false result. checkBuyCouponLimit only reads the stored totals, while
 * conformBuyCouponLimit writes them, reserving into DJJE for payType 0 and moving DJJE into
 * SENDMONEY for payType 1.
 */
using BFLogFactory;
using BravaLia.Pub;
using System;
using System.Data.Common;
using System.Text;
namespace BravaLia.Crm.AppServer
{
	public partial class PromProc
	{
		/// <summary>
		/// Doubles each single quote so the value can sit inside a '...'-quoted SQL literal, so a'b
		/// becomes a''b; null stays null, and StringBuilder.Append adds nothing for it, which
		/// leaves an empty literal ''.
		/// </summary>
		private static string SqlText(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}
		/// <summary>
		/// Counts one grant of quantity code coupons against up to four tiers in this order: total,
		/// per day, per UNIONID, and per UNIONID per day. A tier is enabled when its limit is above
		/// zero, and every tier is keyed by promId, ruleId, codeCouponId, publicId and storeId.
		/// When a later tier fails, the increments already made by earlier tiers in this call are
		/// not undone here.
		/// </summary>
		public static bool conformCodeCouponLBLimit(out string msg, DbCommand cmd, int vipId, int quantity, DateTime serverTime, WeChatReceiveCodeCouponInfo appCodeCouponRuleInfo, int publicId, string openId, string unionId, DbConnection conn, int storeId)
		{
			msg = string.Empty;
			StringBuilder stringBuilder = new StringBuilder();
			if (appCodeCouponRuleInfo.limitNumber > 0)
			{
				stringBuilder.Length = 0;
				// The cap test sits in the WHERE clause, so the check and the increment are one
				// statement. Example: limitNumber 10 and YFFSL 8; quantity 2 gives 10 <= 10 and
				// the row becomes 10, while quantity 3 gives 11 > 10 and no row changes.
				stringBuilder.Append("update WX_BMQFFXZ_LB set YFFSL = YFFSL + ").Append(quantity).Append(" where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
				stringBuilder.Append(" and LBID = ").Append(appCodeCouponRuleInfo.codeCouponId);
				stringBuilder.Append(" and PUBLICID=").Append(publicId);
				stringBuilder.Append(" and MDID=").Append(storeId);
				stringBuilder.Append(" and YFFSL + ").Append(quantity).Append(" <= ").Append(appCodeCouponRuleInfo.limitNumber);
				cmd.CommandText = stringBuilder.ToString();
				CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
				// Zero rows means either the cap would be passed or no counter row exists yet.
				if (cmd.ExecuteNonQuery() == 0)
				{
					stringBuilder.Length = 0;
					// This update changes no value but reports 1 row when the key exists, which
					// separates an over-cap row from a missing one.
					stringBuilder.Append("update WX_BMQFFXZ_LB set YFFSL = YFFSL where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
					stringBuilder.Append(" and LBID = ").Append(appCodeCouponRuleInfo.codeCouponId);
					stringBuilder.Append(" and PUBLICID=").Append(publicId);
					stringBuilder.Append(" and MDID=").Append(storeId);
					cmd.CommandText = stringBuilder.ToString();
					CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
					if (cmd.ExecuteNonQuery() == 0)
					{
						// Reached only when no row exists for this key: the first grant creates it
						// with YFFSL equal to quantity, and this insert does not compare quantity
						// with limitNumber.
						cmd.Parameters.Clear();
						stringBuilder.Length = 0;
						stringBuilder.Append("insert into WX_BMQFFXZ_LB(PUBLICID,MDID,CXID,BMQFFGZID,LBID,YFFSL)");
						stringBuilder.Append(" values(").Append(publicId);
						stringBuilder.Append(" ,").Append(storeId);
						stringBuilder.Append(" ,").Append(appCodeCouponRuleInfo.promId);
						stringBuilder.Append(" ,").Append(appCodeCouponRuleInfo.ruleId);
						stringBuilder.Append(" ,").Append(appCodeCouponRuleInfo.codeCouponId);
						stringBuilder.Append(" ,").Append(quantity);
						stringBuilder.Append(")");
						cmd.CommandText = stringBuilder.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
						cmd.ExecuteNonQuery();
					}
					else
					{
						// The row exists, so the guarded update above failed because of the cap.
						msg = appCodeCouponRuleInfo.promptOfAllLimit;
						return false;
					}
				}
			}
			if (appCodeCouponRuleInfo.limitNumberOfEveryDay > 0)
			{
				// Parameters are cleared before each statement that binds RQ, so RQ is added once
				// per execution. Its value is serverTime.Date, so every grant on the same calendar
				// day shares one row and a new day starts a new row.
				cmd.Parameters.Clear();
				stringBuilder.Length = 0;
				stringBuilder.Append("update WX_BMQFFXZ_DAY_LB set YFFSL = YFFSL + ").Append(quantity).Append(" where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
				stringBuilder.Append(" and LBID = ").Append(appCodeCouponRuleInfo.codeCouponId);
				stringBuilder.Append(" and RQ = ");
				// The RQ written here is bound to the value that AddDatetimeInputParameterAndValue
				// adds to cmd after the command text is set.
				DbUtils.SpellSqlParameter(conn, stringBuilder, "", "RQ", "");
				stringBuilder.Append(" and PUBLICID=").Append(publicId);
				stringBuilder.Append(" and MDID=").Append(storeId);
				// Same guarded pattern against limitNumberOfEveryDay. Example: a cap of 5, with 4
				// already issued today, accepts quantity 1 and rejects quantity 2.
				stringBuilder.Append(" and YFFSL + ").Append(quantity).Append(" <= ").Append(appCodeCouponRuleInfo.limitNumberOfEveryDay);
				cmd.CommandText = stringBuilder.ToString();
				CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
				DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
				if (cmd.ExecuteNonQuery() == 0)
				{
					cmd.Parameters.Clear();
					stringBuilder.Length = 0;
					stringBuilder.Append("update WX_BMQFFXZ_DAY_LB set YFFSL = YFFSL where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
					stringBuilder.Append(" and LBID = ").Append(appCodeCouponRuleInfo.codeCouponId);
					stringBuilder.Append(" and RQ = ");
					DbUtils.SpellSqlParameter(conn, stringBuilder, "", "RQ", "");
					stringBuilder.Append(" and PUBLICID=").Append(publicId);
					stringBuilder.Append(" and MDID=").Append(storeId);
					cmd.CommandText = stringBuilder.ToString();
					CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
					DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
					if (cmd.ExecuteNonQuery() == 0)
					{
						cmd.Parameters.Clear();
						stringBuilder.Length = 0;
						stringBuilder.Append("insert into WX_BMQFFXZ_DAY_LB(PUBLICID,MDID,CXID,BMQFFGZID,LBID,RQ,YFFSL)");
						stringBuilder.Append(" values(").Append(publicId);
						stringBuilder.Append(" ,").Append(storeId);
						stringBuilder.Append(" ,").Append(appCodeCouponRuleInfo.promId);
						stringBuilder.Append(" ,").Append(appCodeCouponRuleInfo.ruleId);
						stringBuilder.Append(" ,").Append(appCodeCouponRuleInfo.codeCouponId);
						// The "," passed here takes the place of the " ," used by the other
						// values, so the RQ value lands between codeCouponId and quantity,
						// matching the column list.
						DbUtils.SpellSqlParameter(conn, stringBuilder, ",", "RQ", "");
						stringBuilder.Append(" ,").Append(quantity);
						stringBuilder.Append(")");
						cmd.CommandText = stringBuilder.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
						DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
						cmd.ExecuteNonQuery();
					}
					else
					{
						// Today's row exists but adding quantity would pass the daily cap.
						msg = appCodeCouponRuleInfo.promptOfEveryDayLimit;
						return false;
					}
				}
			}
			// The per-member tier adds UNIONID to the key, so each member gets a separate counter
			// row under the same rule.
			if (appCodeCouponRuleInfo.limitNumberOfSingleMember > 0)
			{
				cmd.Parameters.Clear();
				stringBuilder.Length = 0;
				stringBuilder.Append("update WX_BMQFFXZ_HY_LB set YFFSL = YFFSL + ").Append(quantity).Append(" where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
				stringBuilder.Append(" and LBID = ").Append(appCodeCouponRuleInfo.codeCouponId);
				stringBuilder.Append(" and PUBLICID=").Append(publicId);
				// unionId is spliced in as a quoted literal, so it must pass through SqlText; a
				// null unionId gives UNIONID='' here.
				stringBuilder.Append(" and UNIONID='").Append(SqlText(unionId)).Append("'");
				stringBuilder.Append(" and MDID=").Append(storeId);
				stringBuilder.Append(" and YFFSL + ").Append(quantity).Append(" <= ").Append(appCodeCouponRuleInfo.limitNumberOfSingleMember);
				cmd.CommandText = stringBuilder.ToString();
				CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
				if (cmd.ExecuteNonQuery() == 0)
				{
					cmd.Parameters.Clear();
					stringBuilder.Length = 0;
					stringBuilder.Append("update WX_BMQFFXZ_HY_LB set YFFSL = YFFSL where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
					stringBuilder.Append(" and LBID = ").Append(appCodeCouponRuleInfo.codeCouponId);
					stringBuilder.Append(" and PUBLICID=").Append(publicId);
					stringBuilder.Append(" and UNIONID='").Append(SqlText(unionId)).Append("'");
					stringBuilder.Append(" and MDID=").Append(storeId);
					cmd.CommandText = stringBuilder.ToString();
					CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
					if (cmd.ExecuteNonQuery() == 0)
					{
						cmd.Parameters.Clear();
						stringBuilder.Length = 0;
						// UNIONID is the third column, so its quoted value follows storeId in the
						// VALUES list.
						stringBuilder.Append("insert into WX_BMQFFXZ_HY_LB(PUBLICID,MDID,UNIONID,CXID,BMQFFGZID,LBID,YFFSL)");
						stringBuilder.Append(" values(").Append(publicId);
						stringBuilder.Append(" ,").Append(storeId);
						stringBuilder.Append(" ,'").Append(SqlText(unionId)).Append("'");
						stringBuilder.Append(" ,").Append(appCodeCouponRuleInfo.promId);
						stringBuilder.Append(" ,").Append(appCodeCouponRuleInfo.ruleId);
						stringBuilder.Append(" ,").Append(appCodeCouponRuleInfo.codeCouponId);
						stringBuilder.Append(" ,").Append(quantity);
						stringBuilder.Append(")");
						cmd.CommandText = stringBuilder.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
						cmd.ExecuteNonQuery();
					}
					else
					{
						msg = appCodeCouponRuleInfo.promptOfSingleMemberLimit;
						return false;
					}
				}
			}
			// This tier combines both keys, the RQ date and UNIONID, so one member's count
			// restarts each calendar day.
			if (appCodeCouponRuleInfo.limitNumberOfSingleMemberEveryDay > 0)
			{
				cmd.Parameters.Clear();
				stringBuilder.Length = 0;
				stringBuilder.Append("update WX_BMQFFXZ_HY_DAY_LB set YFFSL = YFFSL + ").Append(quantity).Append(" where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
				stringBuilder.Append(" and LBID = ").Append(appCodeCouponRuleInfo.codeCouponId);
				stringBuilder.Append(" and RQ = ");
				DbUtils.SpellSqlParameter(conn, stringBuilder, "", "RQ", "");
				stringBuilder.Append(" and PUBLICID=").Append(publicId);
				stringBuilder.Append(" and UNIONID='").Append(SqlText(unionId)).Append("'");
				stringBuilder.Append(" and MDID=").Append(storeId);
				stringBuilder.Append(" and YFFSL + ").Append(quantity).Append(" <= ").Append(appCodeCouponRuleInfo.limitNumberOfSingleMemberEveryDay);
				cmd.CommandText = stringBuilder.ToString();
				CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
				DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
				if (cmd.ExecuteNonQuery() == 0)
				{
					cmd.Parameters.Clear();
					stringBuilder.Length = 0;
					stringBuilder.Append("update WX_BMQFFXZ_HY_DAY_LB set YFFSL = YFFSL where CXID=").Append(appCodeCouponRuleInfo.promId).Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
					stringBuilder.Append(" and LBID = ").Append(appCodeCouponRuleInfo.codeCouponId);
					stringBuilder.Append(" and RQ = ");
					DbUtils.SpellSqlParameter(conn, stringBuilder, "", "RQ", "");
					stringBuilder.Append(" and PUBLICID=").Append(publicId);
					stringBuilder.Append(" and UNIONID='").Append(SqlText(unionId)).Append("'");
					stringBuilder.Append(" and MDID=").Append(storeId);
					cmd.CommandText = stringBuilder.ToString();
					CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
					DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
					if (cmd.ExecuteNonQuery() == 0)
					{
						cmd.Parameters.Clear();
						stringBuilder.Length = 0;
						stringBuilder.Append("insert into WX_BMQFFXZ_HY_DAY_LB(PUBLICID,MDID,UNIONID,CXID,BMQFFGZID,LBID,RQ,YFFSL)");
						stringBuilder.Append(" values(").Append(publicId);
						stringBuilder.Append(" ,").Append(storeId);
						stringBuilder.Append(" ,'").Append(SqlText(unionId)).Append("'");
						stringBuilder.Append(" ,").Append(appCodeCouponRuleInfo.promId);
						stringBuilder.Append(" ,").Append(appCodeCouponRuleInfo.ruleId);
						stringBuilder.Append(" ,").Append(appCodeCouponRuleInfo.codeCouponId);
						// As in the daily insert, RQ goes between codeCouponId and quantity to
						// match the column order.
						DbUtils.SpellSqlParameter(conn, stringBuilder, ",", "RQ", "");
						stringBuilder.Append(" ,").Append(quantity);
						stringBuilder.Append(")");
						cmd.CommandText = stringBuilder.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
						DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
						cmd.ExecuteNonQuery();
					}
					else
					{
						msg = appCodeCouponRuleInfo.promptOfSingleMemberEveryDayLimit;
						return false;
					}
				}
			}
			// msg is set only on the paths that return early, so an empty msg here means every
			// enabled tier accepted the quantity.
			if (msg.Length != 0)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Read-only pre-check for buying a coupon worth couponMoney. It adds the amount to the
		/// stored SENDMONEY plus DJJE and compares the result with the cap for the billId,
		/// cardType, storeId and couponId row and with the per-openid cap. Nothing is written here.
		/// The totals can change before conformBuyCouponLimit runs, and that method tests the caps
		/// again inside its own updates.
		/// </summary>
		public static bool checkBuyCouponLimit(out string msg, DbCommand cmd, int couponMoney, DateTime serverTime, WeChatBuyCouponRuleItem BuyCouponRuleItem, string openid)
		{
			msg = string.Empty;
			StringBuilder stringBuilder = new StringBuilder();
			DbDataReader dbDataReader = null;
			// couponMoney (fen) is divided as a double, so the fraction is kept: 1999 becomes
			// 19.99 yuan, compared in yuan like the caps below.
			double num = couponMoney / 100.0;
			// limitMoney is a long and limitMoney / 100L is integer division, so 150050 gives a
			// cap of 1500 and the remainder is dropped.
			if (BuyCouponRuleItem.limitMoney > 0L)
			{
				int num2 = 0;
				stringBuilder.Length = 0;
				// The null-replacement function name is chosen from the connection's database
				// system. Without it, a NULL in either column would make the sum NULL.
				stringBuilder.Append("select " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(cmd.Connection)) + "(SENDMONEY,0) + " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(cmd.Connection)) + "(DJJE,0) from BUYCOUPONGZ_LIMIT where JLBH = "
					).Append(BuyCouponRuleItem.billId);
				stringBuilder.Append(" and HYKTYPE = ").Append(BuyCouponRuleItem.cardType);
				stringBuilder.Append(" and MDID = ").Append(BuyCouponRuleItem.storeId);
				stringBuilder.Append(" and YHQID=").Append(BuyCouponRuleItem.couponId);
				cmd.CommandText = stringBuilder.ToString();
				CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
				dbDataReader = cmd.ExecuteReader();
				// With no row yet, nothing has been counted under this key, so the stored total
				// stays 0.
				if (dbDataReader.Read())
				{
					num2 = DbUtils.GetInt(dbDataReader, 0);
				}
				// The reader must be closed before cmd is reused for the next query.
				dbDataReader.Close();
				// Fails when the cap is below the new amount plus the stored total. Example:
				// limitMoney 100000 gives a cap of 1000; a stored 995 with couponMoney 600 (6.0)
				// makes 1001 and fails, while couponMoney 500 makes exactly 1000 and passes.
				if (BuyCouponRuleItem.limitMoney / 100L < num + num2)
				{
					msg = BuyCouponRuleItem.limitContent;
					return false;
				}
			}
			// The per-member cap reads the BUYCOUPONGZ_LIMIT_HY row for this openid, store and
			// coupon under the same rule.
			if (BuyCouponRuleItem.limitMoneyVip > 0)
			{
				int num3 = 0;
				stringBuilder.Length = 0;
				stringBuilder.Append("select " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(cmd.Connection)) + "(SENDMONEY,0) + " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(cmd.Connection)) + "(DJJE,0) from BUYCOUPONGZ_LIMIT_HY where JLBH = "
					).Append(BuyCouponRuleItem.billId);
				// openid is quoted through SqlText because it is spliced in as a string literal.
				stringBuilder.Append(" and OPENID = '").Append(SqlText(openid)).Append("'");
				stringBuilder.Append(" and MDID = ").Append(BuyCouponRuleItem.storeId);
				stringBuilder.Append(" and YHQID=").Append(BuyCouponRuleItem.couponId);
				cmd.CommandText = stringBuilder.ToString();
				CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
				dbDataReader = cmd.ExecuteReader();
				if (dbDataReader.Read())
				{
					num3 = DbUtils.GetInt(dbDataReader, 0);
				}
				dbDataReader.Close();
				// On failure msg takes limitContentVip, which the caller can show.
				if (BuyCouponRuleItem.limitMoneyVip < num + num3)
				{
					msg = BuyCouponRuleItem.limitContentVip;
					return false;
				}
			}
			// True only when neither enabled cap was exceeded.
			return msg.Length == 0;
		}
		/// <summary>
		/// Writes the totals that checkBuyCouponLimit reads. payType 0 reserves num in DJJE under
		/// the cap, and payType 1 moves num from DJJE into SENDMONEY. For any other payType,
		/// neither table is touched and the result is true.
		/// </summary>
		public static bool conformBuyCouponLimit(out string msg, DbCommand cmd, int couponMoney, DateTime serverTime, WeChatBuyCouponRuleItem BuyCouponRuleItem, int payType, string openid)
		{
			msg = string.Empty;
			StringBuilder stringBuilder = new StringBuilder();
			double num = couponMoney / 100;
			if (BuyCouponRuleItem.limitMoney > 0L)
			{
				if (payType == 0)
				{
					stringBuilder.Length = 0;
					// The reservation lands only if SENDMONEY + DJJE + num stays within limitMoney
					// / 100L. Example: cap 1000, SENDMONEY 900 and DJJE 95; num 5 gives 1000 and
					// DJJE becomes 100, while num 6 matches no row.
					stringBuilder.Append("update BUYCOUPONGZ_LIMIT set DJJE = " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(cmd.Connection)) + "(DJJE,0) + ").Append(num).Append(" where JLBH=").Append(BuyCouponRuleItem.billId);
					stringBuilder.Append(" and HYKTYPE = ").Append(BuyCouponRuleItem.cardType);
					stringBuilder.Append(" and MDID = ").Append(BuyCouponRuleItem.storeId);
					stringBuilder.Append(" and YHQID=").Append(BuyCouponRuleItem.couponId);
					stringBuilder.Append(" and " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(cmd.Connection)) + "(SENDMONEY,0) + " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(cmd.Connection)) + "(DJJE,0) + ").Append(num).Append(" <= ").Append(BuyCouponRuleItem.limitMoney / 100L);
					cmd.CommandText = stringBuilder.ToString();
					CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
					if (cmd.ExecuteNonQuery() == 0)
					{
						stringBuilder.Length = 0;
						// This unguarded update on the same key reports 1 row when the row exists,
						// meaning the cap blocked the reservation; 0 rows means the row must be
						// created.
						stringBuilder.Append("update BUYCOUPONGZ_LIMIT set DJJE = DJJE where JLBH=").Append(BuyCouponRuleItem.billId);
						stringBuilder.Append(" and HYKTYPE = ").Append(BuyCouponRuleItem.cardType);
						stringBuilder.Append(" and MDID = ").Append(BuyCouponRuleItem.storeId);
						stringBuilder.Append(" and YHQID=").Append(BuyCouponRuleItem.couponId);
						cmd.CommandText = stringBuilder.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
						if (cmd.ExecuteNonQuery() == 0)
						{
							stringBuilder.Length = 0;
							// Only DJJE is set on insert, and SENDMONEY is left to the column
							// default. For that reason the guarded statements wrap both columns in
							// the null-replacement function, since a NULL would make the sum NULL
							// and match no row. The insert does not compare num with the cap.
							stringBuilder.Append("insert into BUYCOUPONGZ_LIMIT(JLBH,HYKTYPE,MDID,YHQID,DJJE)");
							stringBuilder.Append(" values(").Append(BuyCouponRuleItem.billId);
							stringBuilder.Append(" ,").Append(BuyCouponRuleItem.cardType);
							stringBuilder.Append(" ,").Append(BuyCouponRuleItem.storeId);
							stringBuilder.Append(" ,").Append(BuyCouponRuleItem.couponId);
							stringBuilder.Append(" ,").Append(num);
							stringBuilder.Append(")");
							cmd.CommandText = stringBuilder.ToString();
							CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
							cmd.ExecuteNonQuery();
						}
						else
						{
							// The row exists, so the guarded update failed because of the cap.
							msg = BuyCouponRuleItem.limitContent;
							return false;
						}
					}
				}
				else if (payType == 1)
				{
					stringBuilder.Length = 0;
					// Settles a reservation by moving num out of DJJE into SENDMONEY, so SENDMONEY
					// + DJJE stays the same and the cap test still holds afterwards.
					stringBuilder.Append(" update BUYCOUPONGZ_LIMIT set SENDMONEY  = " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(cmd.Connection)) + "(SENDMONEY,0)  + ").Append(num).Append(",DJJE = " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(cmd.Connection)) + "(DJJE,0) - ").Append(num);
					stringBuilder.Append(" where JLBH=").Append(BuyCouponRuleItem.billId);
					stringBuilder.Append(" and HYKTYPE = ").Append(BuyCouponRuleItem.cardType);
					stringBuilder.Append(" and MDID = ").Append(BuyCouponRuleItem.storeId);
					stringBuilder.Append(" and YHQID=").Append(BuyCouponRuleItem.couponId);
					// At least num must be reserved: with DJJE 3 and num 5, no row changes and the
					// call returns false with a fixed message before the per-member table is
					// reached.
					stringBuilder.Append(" and DJJE>=").Append(num);
					cmd.CommandText = stringBuilder.ToString();
					CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
					if (cmd.ExecuteNonQuery() == 0)
					{
						msg = "冻结金额有误！";
						return false;
					}
				}
			}
			// The per-member counterpart keys rows by OPENID instead of HYKTYPE and follows the
			// same two payType paths.
			if (BuyCouponRuleItem.limitMoneyVip > 0)
			{
				if (payType == 0)
				{
					stringBuilder.Length = 0;
					stringBuilder.Append("update BUYCOUPONGZ_LIMIT_HY set DJJE = " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(cmd.Connection)) + "(DJJE,0) + ").Append(num).Append(" where JLBH=").Append(BuyCouponRuleItem.billId);
					stringBuilder.Append(" and OPENID = '").Append(SqlText(openid)).Append("'");
					stringBuilder.Append(" and MDID = ").Append(BuyCouponRuleItem.storeId);
					stringBuilder.Append(" and YHQID=").Append(BuyCouponRuleItem.couponId);
					// The guarded reservation is compared against limitMoneyVip.
					stringBuilder.Append(" and " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(cmd.Connection)) + "(SENDMONEY,0) + " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(cmd.Connection)) + "(DJJE,0) + ").Append(num).Append(" <= ").Append(BuyCouponRuleItem.limitMoneyVip);
					cmd.CommandText = stringBuilder.ToString();
					CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
					if (cmd.ExecuteNonQuery() == 0)
					{
						stringBuilder.Length = 0;
						stringBuilder.Append(" update BUYCOUPONGZ_LIMIT_HY set DJJE = DJJE where JLBH=").Append(BuyCouponRuleItem.billId);
						stringBuilder.Append(" and OPENID = '").Append(SqlText(openid)).Append("'");
						stringBuilder.Append(" and MDID = ").Append(BuyCouponRuleItem.storeId);
						stringBuilder.Append(" and YHQID=").Append(BuyCouponRuleItem.couponId);
						cmd.CommandText = stringBuilder.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
						if (cmd.ExecuteNonQuery() == 0)
						{
							stringBuilder.Length = 0;
							// As in the store-wide insert, only DJJE is set, so SENDMONEY depends
							// on the column default.
							stringBuilder.Append("insert into BUYCOUPONGZ_LIMIT_HY(JLBH,OPENID,MDID,YHQID,DJJE)");
							stringBuilder.Append(" values(").Append(BuyCouponRuleItem.billId);
							stringBuilder.Append(" ,'").Append(SqlText(openid)).Append("'");
							stringBuilder.Append(" ,").Append(BuyCouponRuleItem.storeId);
							stringBuilder.Append(" ,").Append(BuyCouponRuleItem.couponId);
							stringBuilder.Append(" ,").Append(num);
							stringBuilder.Append(")");
							cmd.CommandText = stringBuilder.ToString();
							CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
							cmd.ExecuteNonQuery();
						}
						else
						{
							msg = BuyCouponRuleItem.limitContentVip;
							return false;
						}
					}
				}
				else if (payType == 1)
				{
					stringBuilder.Length = 0;
					// The same DJJE-to-SENDMONEY transfer, applied to this openid's row.
					stringBuilder.Append(" update BUYCOUPONGZ_LIMIT_HY set SENDMONEY  = " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(cmd.Connection)) + "(SENDMONEY,0)  + ").Append(num).Append(",DJJE = " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(cmd.Connection)) + "(DJJE,0) - ").Append(num);
					stringBuilder.Append(" where JLBH=").Append(BuyCouponRuleItem.billId);
					stringBuilder.Append(" and OPENID = '").Append(SqlText(openid)).Append("'");
					stringBuilder.Append(" and MDID = ").Append(BuyCouponRuleItem.storeId);
					stringBuilder.Append(" and YHQID=").Append(BuyCouponRuleItem.couponId);
					cmd.CommandText = stringBuilder.ToString();
					CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
					cmd.ExecuteNonQuery();
				}
			}
			if (msg.Length != 0)
			{
				return false;
			}
			return true;
		}
	}
}
