/*
 * Handles daily member sign-in for the WeChat CRM. It reports a member's sign-in status and the
 * points the next sign-in would bring, and it records a sign-in with its points inside a database
 * transaction. Every public method opens its own CRMDB connection, validates the member through
 * PromProc.FindVipBaseInformation, takes "now" from the database server and looks up the active
 * sign-in rule with PromRuleSearcher.LookupPromSignRule. Sign-in state lives in MOBILE_SIGN (rows
 * per member and date), MOBILE_SIGNXX (totals per member) and MOBILE_SIGNXXITEM (streak, totals
 * and last date per member and rule). Replies and errors go back through the CrmAppInterface out
 * parameter, where apiStatus 1 marks a failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using EVVONEX.Pub;
using BravaLia.Crm.AppRule;
using BravaLia.Pub;
namespace BravaLia.Crm.AppServer
{
	/// <summary>
	/// 签到相关的处理.
	/// </summary>
	public class WeChatVipSignInfoProc
	{
		#region WeChatGetVipSignInfo
		/// <summary>
		/// 获得签到相关的信息
		/// </summary>
		/// <param name="AppInterfaceData"></param>
		/// <param name="AppHtml5InterfaceData"></param>
		public static void WeChatGetVipSignInfo(out CrmAppInterface AppInterfaceData
			, AppHtml5Interface AppHtml5InterfaceData)
		{
			// Builds the sign-in status for one member: rule texts, whether today is already
			// signed, the streak, every signed date and a preview of the points a sign-in now
			// would earn. Nothing is written to the database here.
			string Prompt = string.Empty;
			string sbErrorInfo = string.Empty;
			AppInterfaceData = new CrmAppInterface();
			AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
			// 定义返回数据
			AppVipSign sign = null;
			int vipId = 0;
			// The connection is opened inside the try so that the finally block closes it on every
			// path, including the early returns further down.
			DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
			DbCommand cmd = conn.CreateCommand();
			DbDataReader dataReader = null;
			StringBuilder strSql = new StringBuilder();
			try
			{
				conn.Open();
				WeChatMemberCardInfo cardInfo = null;
				//检测值的合法性
				PromProc.FindVipBaseInformation(
					out AppInterfaceData, out cardInfo
					, AppHtml5InterfaceData, cmd);
				// FindVipBaseInformation assigns AppInterfaceData through its out parameter,
				// replacing the object created above. A positive apiStatus from it means the
				// member lookup failed, and its reply is returned unchanged.
				if (AppInterfaceData.apiStatus > 0) return;
				vipId = cardInfo.vipId;
				int vipType = cardInfo.vipType;
				// 获得服务器当前时间
				DateTime serverTime = DbUtils.GetDbServerTime(cmd);
				// gainCent is only a preview of points for signing in now; it stays 0 unless a
				// rule is found and the member has a positive id.
				double gainCent = 0;
				// 读取签到规则
				AppSignRule signRule = null;
				// The rule is chosen for the database server time and the caller's m_authId. A
				// null result means no sign-in activity is running and leads to the else branch
				// further down.
				PromRuleSearcher.LookupPromSignRule(out signRule, cmd
					, serverTime, AppHtml5InterfaceData.m_authId);
				// sign is created before the rule check so that a reply object is attached both
				// with and without an active rule.
				sign = new AppVipSign();
				if (signRule != null)
				{
					sign.signPrompt = signRule.content;
					sign.ruleBrief = signRule.ruleBreif;
					sign.isRule = 1;
					// billId is matched against GZJLBH in MOBILE_SIGNXXITEM, so the streak and
					// totals shown belong to the current rule only.
					int gzjlbh = signRule.billId;
					// With a vipId of 0 or less only the rule texts and isRule are returned.
					if (vipId > 0)
					{
						int signDays = 0;
						int counts = 0;
						DateTime LST_SIGNTIME = DateTime.MinValue;
						// 获得签到汇总信息
						strSql.Length = 0;
						// Column order drives the reads below: index 0 is WCLJF, 1 COUNTS, 2
						// LJ_COUNTS, 3 LAST_SIGNTIME. In this method signDays takes COUNTS and
						// counts takes LJ_COUNTS.
						strSql.Append(" select WCLJF,COUNTS,LJ_COUNTS,LAST_SIGNTIME from MOBILE_SIGNXXITEM where ");
						// vipId and gzjlbh are ints, so appending them straight into the SQL text
						// yields only digits.
						strSql.Append(" HYID=").Append(vipId);
						strSql.Append(" and GZJLBH=").Append(gzjlbh);
						cmd.CommandText = strSql.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
						dataReader = cmd.ExecuteReader();
						// When the member has no row for this rule, totalGainCent and signDays are
						// left unset and isSign stays at its default.
						if (dataReader.Read())
						{
							sign.totalGainCent = DbUtils.GetDouble(dataReader, 0);
							signDays = DbUtils.GetInt(dataReader, 1);
							counts = DbUtils.GetInt(dataReader, 2);
							LST_SIGNTIME = DbUtils.GetDateTime(dataReader, 3);
							// 如果最后一次签到时间是昨天
							if (LST_SIGNTIME.Date == serverTime.Date.AddDays(-1))
							{
								// Last sign-in was yesterday, so the streak continues, except that
								// a value above 365 is shown as 0.
								if (signDays > 365)
								{
									signDays = 0;
								}
							}
							else if (LST_SIGNTIME != serverTime.Date)
							{
								// Last sign-in was neither today nor yesterday, so the streak is
								// broken and shown as 0. Example: with server date the 10th, a
								// last date of the 7th gives signDays 0.
								if (LST_SIGNTIME != serverTime.Date.AddDays(-1))
									signDays = 0;
							}
							else if (LST_SIGNTIME == serverTime.Date)
							{
								// LAST_SIGNTIME equal to today's date means the member already
								// signed today. The submit methods store only the date part in
								// this column, which is what lets this plain equality match.
								sign.isSign = 1;
							}
							sign.signDays = signDays;
						}
						// Each reader is closed before the next query because cmd and its
						// connection are reused for every statement.
						dataReader.Close();
						if (sign.strDayList == null) sign.strDayList = new List<string>();

						strSql.Length = 0;
						// Every MOBILE_SIGN row of the member is read, not just those under the
						// current rule, and each RQ is formatted with FormatUtils.DateToString.
						strSql.Append(" select RQ from MOBILE_SIGN ");
						strSql.Append(" where HYID = ").Append(vipId);
						cmd.CommandText = strSql.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
						dataReader = cmd.ExecuteReader();
						while (dataReader.Read())
						{
							sign.strDayList.Add(FormatUtils.DateToString(DbUtils.GetDateTime(dataReader, 0)));
						}
						dataReader.Close();

						// 本次获得的积分
						if (signRule != null)
						{
							// Preview is the base points for the card type from FindRulItem1 plus
							// the streak bonus for day signDays + 1 from FindRulItem2. Example:
							// base 5, signDays 2 and a bonus of 10 defined for day 3 give gainCent
							// 15. A missing item simply adds nothing.
							AppSinRuleItem1 signRuleItem1 = signRule.FindRulItem1(vipType);
							if (signRuleItem1 != null)
							{
								gainCent = signRuleItem1.Point;
							}
							AppSinRuleItem2 signRuleItem2 = signRule.FindRulItem2(vipType, signDays + 1);
							if (signRuleItem2 != null) gainCent += signRuleItem2.Point;
						}
						sign.gainCent = gainCent;
					}
				}
				else
				{
					// Without an active rule the reply carries the prompt in data and also
					// apiStatus 1 with the same text in info.
					string GetProm = "签到活动暂未开始";
					sign.signPrompt = GetProm;
					sign.isRule = 0;
					AppInterfaceData.info = GetProm;
					AppInterfaceData.apiStatus = 1;
				}
			}
			catch (Exception ex)
			{
				// A MyDbException logs only its message; any other exception also logs the SQL
				// last set on cmd, which points at the failing statement. Both return apiStatus 1
				// with the same generic prompt and no data.
				Prompt = "微信服务处理出错";
				if (ex is MyDbException)
				{
					AppInterfaceData.apiStatus = 1;
					AppInterfaceData.info = Prompt;
					sbErrorInfo = Prompt + " " + ex.Message;
				}
				else
				{
					AppInterfaceData.apiStatus = 1;
					AppInterfaceData.info = Prompt;
					sbErrorInfo = Prompt + " " + ex.Message + " " + cmd.CommandText;
				}
				CrmPubUtils.WriteErrorLog("WeChatGetVipSignInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sbErrorInfo + "\r\n");
				return;
			}
			finally
			{
				conn.Close();
			}
			// This runs only when the try block finished normally; data is attached even when the
			// no-rule branch has already set apiStatus 1.
			if (Prompt.Length > 0)
			{
				AppInterfaceData.apiStatus = 1;
				AppInterfaceData.info = Prompt;
			}
			AppInterfaceData.data = sign;
		}
		#endregion

		#region WeChatSubmitVipSign
		/// <summary>
		/// 签到
		/// </summary>
		/// <param name="AppInterfaceData"></param>
		/// <param name="AppHtml5InterfaceData"></param>
		public static void WeChatSubmitVipSign(out CrmAppInterface AppInterfaceData
			, AppHtml5Interface AppHtml5InterfaceData)
		{
			// Records today's sign-in. It rejects a second sign-in on the same date, works out the
			// streak and points from the active rule, then writes MOBILE_SIGN, MOBILE_SIGNXX and
			// MOBILE_SIGNXXITEM and grants the points in one transaction. All reads and the point
			// key are prepared before the transaction starts; only the writes run inside it.
			string Prompt = string.Empty;
			string strError = string.Empty;
			string sbErrorInfo = string.Empty;
			AppInterfaceData = new CrmAppInterface();
			AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
			// 定义返回数据
			AppSubmitStatus appSubmitStatus = new AppSubmitStatus();

			// 会员流水记录号
			int vipId = 0;
			DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
			DbCommand cmd = conn.CreateCommand();
			DbDataReader dataReader = null;
			StringBuilder strSql = new StringBuilder();
			try
			{
				conn.Open();

				WeChatMemberCardInfo cardInfo = null;
				// 检测会员的合法性，获得会员的相关信息
				PromProc.FindVipBaseInformation(
					out AppInterfaceData, out cardInfo
					, AppHtml5InterfaceData, cmd);
				// A positive apiStatus from the member lookup ends the call here, and the finally
				// block still closes the connection.
				if (AppInterfaceData.apiStatus > 0) return;
				vipId = cardInfo.vipId;
				int vipType = cardInfo.vipType;
				// 获得服务器当前时间
				DateTime serverTime = DbUtils.GetDbServerTime(cmd);
				DateTime LST_SIGNTIME = DateTime.MinValue;
				// 检测当前会员今天是否已经签到
				cmd.Parameters.Clear();
				int counts = 0;
				// RQ is bound to the date part of the server time, so any MOBILE_SIGN row of this
				// member dated today counts as already signed.
				strSql.Length = 0;
				strSql.Append(" select DJSJ from MOBILE_SIGN where RQ");
				// SpellSqlParameter appends the RQ placeholder to the text, and
				// AddDatetimeInputParameterAndValue binds a value under the same name before
				// execution. The two names must match.
				DbUtils.SpellSqlParameter(cmd.Connection, strSql, "=", "RQ", "");
				strSql.Append(" and HYID=").Append(vipId);
				cmd.CommandText = strSql.ToString();
				CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
				DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
				dataReader = cmd.ExecuteReader();
				// An existing row sets Prompt, which skips all rule work and returns apiStatus 1
				// with the time of the earlier sign-in.
				if (dataReader.Read())
				{
					Prompt = "亲。每天只能签到一次哦。您上次签到时间为："
						+ DbUtils.GetDateTime(dataReader, 0).ToString();
				}
				dataReader.Close();

				double gainCent = 0;
				int signDays = 0; // 总签到天数
				// ljcounts is read and incremented locally, while the writes below raise LJ_COUNTS
				// inside SQL instead of storing this value.
				int ljcounts = 0; // 累计签到次数
				// 签到规则
				AppSignRule signRule = null;
				int jflxid = 0;
				if (Prompt.Length == 0)
				{
					PromRuleSearcher.LookupPromSignRule(out signRule, cmd
					, serverTime, AppHtml5InterfaceData.m_authId);
					if (signRule != null)
					{
						AppSinRuleItem1 signRuleItem1 = signRule.FindRulItem1(vipType);
						// Base points are taken only when the item's jflxid is 0, 1 or 2, and the
						// three checks set the same fields. For any other jflxid gainCent stays 0
						// and only a streak bonus can add points.
						if (signRuleItem1 != null && (signRuleItem1.jflxid == 1))
						{
							gainCent = signRuleItem1.Point;
							jflxid = signRuleItem1.jflxid;
						}
						if (signRuleItem1 != null && (signRuleItem1.jflxid == 2))
						{
							gainCent = signRuleItem1.Point;
							jflxid = signRuleItem1.jflxid;
						}
						if (signRuleItem1 != null && (signRuleItem1.jflxid == 0))
						{
							gainCent = signRuleItem1.Point;
							jflxid = signRuleItem1.jflxid;
						}
						// 获得连续签到次数
						cmd.Parameters.Clear();
						strSql.Length = 0;
						// MOBILE_SIGNXX holds one row of totals per member, independent of the
						// rule.
						strSql.Append(" select LJ_COUNTS from MOBILE_SIGNXX where HYID=").Append(vipId);
						cmd.CommandText = strSql.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
						dataReader = cmd.ExecuteReader();
						if (dataReader.Read())
						{
							ljcounts = DbUtils.GetInt(dataReader, 0);
						}
						dataReader.Close();
						// 获得已经签到的信息
						strSql.Length = 0;
						// Here index 0 is COUNTS (the streak), 1 is LJ_COUNTS (taken as signDays)
						// and 2 is LAST_SIGNTIME. A missing row leaves counts 0 and LST_SIGNTIME
						// at DateTime.MinValue, which never equals yesterday and so starts a new
						// streak.
						strSql.Append(" select COUNTS,LJ_COUNTS,LAST_SIGNTIME from MOBILE_SIGNXXITEM where HYID = ").Append(vipId);
						strSql.Append(" and GZJLBH=").Append(signRule.billId);
						cmd.CommandText = strSql.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
						dataReader = cmd.ExecuteReader();
						if (dataReader.Read())
						{
							counts = DbUtils.GetInt(dataReader, 0);
							signDays = DbUtils.GetInt(dataReader, 1);
							LST_SIGNTIME = DbUtils.GetDateTime(dataReader, 2);
						}
						dataReader.Close();
						// 如果最后一次签到就是昨天则连续签到规则+1
						if (LST_SIGNTIME == serverTime.Date.AddDays(-1))
						{
							// The streak cycles within the rule's length. With signRule.counts 7,
							// a member who signed yesterday at streak 7 restarts at 1, while one
							// at streak 3 moves to 4.
							if (counts >= signRule.counts)
								counts = 1;
							else
								counts++;
						}
						else
						{
							// A gap of more than one day, or no earlier sign-in under this rule,
							// starts the streak at 1.
							counts = 1;
						}
						// 总签到天数
						signDays++;
						// 签到总次数
						ljcounts++;
						// 计算连续签到的积分
						AppSinRuleItem2 signRuleItem2 = signRule.FindRulItem2(vipType, counts);
						// The bonus is looked up for the new streak value. In the example above,
						// the member moving to day 4 gets the day-4 item added to the base points.
						if (signRuleItem2 != null) gainCent += signRuleItem2.Point;
					}
					else
					{
						// Without an active rule the reply is status 0 with a prompt in data.
						// apiStatus keeps the non-positive value left by the member lookup, unlike
						// the status method, which sets 1.
						appSubmitStatus.status = 0;
						appSubmitStatus.prompt = "签到活动暂未开始";
						AppInterfaceData.data = appSubmitStatus;
						return;
					}
				}
				else
				{
					// Already signed today, so no rule lookup and no writes happen.
					AppInterfaceData.apiStatus = 1;
					AppInterfaceData.info = Prompt;
					return;
				}
				string Storecode = string.Empty;

				// The store comes from CrmPubUtils.GetDefaultStore for this public account and
				// unionid. A result of 0 or less falls back to the configured store id.
				int storeId = CrmPubUtils.GetDefaultStore(cmd, AppHtml5InterfaceData.publicid
					, AppHtml5InterfaceData.unionid, conn);

				if (!(storeId > 0))
				{
					storeId = CrmAppServerPlatform.Config.storeId;
				}

				// Storecode is looked up for the chosen store and passed with the point grant.
				Storecode = CrmPubUtils.GetMDDM(cmd, storeId);
				String sysName = DbUtils.GetDbSystemName(cmd.Connection);
				// 获得服务器当前时间
				serverTime = DbUtils.GetDbServerTime(cmd);
				#region 签到送积分
				// ms and svip are prepared outside the transaction. A key is requested from
				// PromProc.GetPromPrimaryKey only for positive points, with couponMoney holding
				// the points, giftType 2 and jflxid 0. With gainCent 0 no key is made and
				// SetPromGift is not called.
				WeChatBillPrimaryKey ms = new WeChatBillPrimaryKey();
				WeiXinOpenCardRuleBillItem svip = new WeiXinOpenCardRuleBillItem();
				if (gainCent > 0) {
					svip.couponMoney = gainCent;
					svip.giftType = 2;
					svip.jflxid = 0;
					PromProc.GetPromPrimaryKey(svip, out ms);
                }
				#endregion

				// All statements below run on cmd under this transaction. A non-empty Prompt or
				// any exception rolls back every write made through cmd, so the day row, totals
				// and grant are stored together or not at all.
				DbTransaction trans = conn.BeginTransaction();
				try
				{
					string unionid = AppHtml5InterfaceData.unionid;
					string openid = AppHtml5InterfaceData.openid;
					int publicid = AppHtml5InterfaceData.publicid;
					cmd.Transaction = trans;
					cmd.Parameters.Clear();
					strSql.Length = 0;
					// This update changes nothing, since UNIONID is set to itself. It only tests,
					// inside the transaction, whether a row for the member and today exists; 0
					// affected rows means not yet signed. A row found here, such as one written by
					// another request after the first check, leads to the rejection in the else
					// branch.
					strSql.Append("update MOBILE_SIGN set UNIONID=UNIONID " + " where HYID = ").Append(vipId);
					DbUtils.SpellSqlParameter(cmd.Connection, strSql, " and ", "RQ", "=");
					cmd.CommandText = strSql.ToString();
					CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
					DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
					if (cmd.ExecuteNonQuery() == 0)
					{
						cmd.Parameters.Clear();
						strSql.Length = 0;
						// The day row stores day, month and year separately, RQ as the date, DJSJ
						// as the full time and ZSJF as gainCent with four decimals. For example,
						// 15 is written as 15.0000.
						strSql.Append(" insert into MOBILE_SIGN(HYID,DAY,MONTH,YEAR,RQ,DJSJ,ZSJF,UNIONID,OPENID,PUBLICID)");
						strSql.Append(" values( ");
						strSql.Append(" ").Append(vipId);
						strSql.Append(" ,").Append(serverTime.Day);
						strSql.Append(" ,").Append(serverTime.Month);
						strSql.Append(" ,").Append(serverTime.Year);
						DbUtils.SpellSqlParameter(cmd.Connection, strSql, ",", "RQ", "");
						DbUtils.SpellSqlParameter(cmd.Connection, strSql, ",", "DJSJ", "");
						strSql.Append(",").Append(gainCent.ToString("f4"));
						// 微信原始账号id
						DbUtils.SpellSqlParameter(cmd.Connection, strSql, " ,", "UNIONID", "");
						// 会员openid
						DbUtils.SpellSqlParameter(cmd.Connection, strSql, " ,", "OPENID", "");
						// 微信公众平台账号编号
						strSql.Append(" ," + publicid);
						strSql.Append(")");
						cmd.CommandText = strSql.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
						DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
						DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", serverTime);
						// AddStringInputParameter turns a null unionid or openid into an empty
						// string. publicid is an int and is appended to the text directly.
						AddStringInputParameter(cmd, "UNIONID", unionid);
						AddStringInputParameter(cmd, "OPENID", openid);
						cmd.ExecuteNonQuery();
						cmd.Parameters.Clear();

						// 增加或修改会员签到信息
						strSql.Length = 0;
						// Member totals: COUNTS takes the new streak, LJ_COUNTS grows by one and
						// WCLJF by the points. If no row exists yet, the insert below starts
						// LJ_COUNTS at 1.
						strSql.Append(" update MOBILE_SIGNXX  set COUNTS = ").Append(counts).Append(", LJ_COUNTS = LJ_COUNTS + 1");
						strSql.Append(",WCLJF = WCLJF + ").Append(gainCent.ToString("f4"));
						strSql.Append(" where HYID = ").Append(vipId);
						cmd.CommandText = strSql.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
						if (cmd.ExecuteNonQuery() == 0)
						{
							cmd.Parameters.Clear();
							strSql.Length = 0;
							strSql.Append(" insert into MOBILE_SIGNXX(HYID,COUNTS,LJ_COUNTS,WCLJF");
							strSql.Append(" ) values( ").Append(vipId);
							strSql.Append(" ,").Append(counts);
							strSql.Append(" ,").Append(1);
							strSql.Append(" ,").Append(gainCent.ToString("f4"));
							strSql.Append(")");
							cmd.CommandText = strSql.ToString();
							CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
							cmd.ExecuteNonQuery();
						}

						cmd.Parameters.Clear();
						strSql.Length = 0;
						// Per-rule totals, keyed by HYID and GZJLBH, also store today's date in
						// LAST_SIGNTIME. The streak logic and the status methods compare that date
						// with today and yesterday.
						strSql.Append(" update MOBILE_SIGNXXITEM  set COUNTS = ").Append(counts).Append(", LJ_COUNTS = LJ_COUNTS + 1");
						strSql.Append(",WCLJF = WCLJF + ").Append(gainCent.ToString("f4"));
						strSql.Append(",LAST_SIGNTIME");
						DbUtils.SpellSqlParameter(cmd.Connection, strSql, "=", "LAST_SIGNTIME", "");
						strSql.Append(" where HYID = ").Append(vipId);
						strSql.Append(" and GZJLBH = ").Append(signRule.billId);
						cmd.CommandText = strSql.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
						DbUtils.AddDatetimeInputParameterAndValue(cmd, "LAST_SIGNTIME", serverTime.Date);
						// Zero updated rows means this is the member's first sign-in under this
						// rule, so a row is inserted with LJ_COUNTS 1.
						if (cmd.ExecuteNonQuery() == 0)
						{
							cmd.Parameters.Clear();
							strSql.Length = 0;
							strSql.Append(" insert into MOBILE_SIGNXXITEM(GZJLBH,HYID,COUNTS,LJ_COUNTS,LAST_SIGNTIME,WCLJF");
							strSql.Append(" ) values( ").Append(signRule.billId);
							strSql.Append(" ,").Append(vipId);
							strSql.Append(" ,").Append(counts);
							strSql.Append(" ,1");
							DbUtils.SpellSqlParameter(cmd.Connection, strSql, ",", "LAST_SIGNTIME", "");
							strSql.Append(" ,").Append(gainCent.ToString("f4"));
							strSql.Append(")");
							cmd.CommandText = strSql.ToString();
							CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
							DbUtils.AddDatetimeInputParameterAndValue(cmd, "LAST_SIGNTIME", serverTime.Date);
							cmd.ExecuteNonQuery();
						}
						// Points are granted through PromProc.SetPromGift only when gainCent is
						// non-zero, using the key made before the transaction. A non-empty Prompt
						// returned by it rolls back the whole sign-in.
						if (gainCent != 0)
						{
							string cardCode = cardInfo.cardCode;
							WeChatChangeAccoutParameters pm = new WeChatChangeAccoutParameters();
							pm.billId = signRule.billId;
							pm.storeId = storeId;
							pm.serverTime = serverTime;
							pm.vipId = vipId;
							pm.vipType = vipType;
							pm.WeChatType = 1;
							pm.note = "微信签到送积分";
							pm.pointType = 0;
							pm.cardCode = cardCode;
							//签到送积分是活动
							pm.crmType = CrmPubUtils.crmType.JFBDD;
							// 门店编号
							pm.storeCode = Storecode;
							PromProc.SetPromGift(out Prompt, cmd, svip, ms, pm);
						}
					}
					else Prompt = "你有点小贪心喔。每天只能签到一次哦。您上次签到时间为："
							+ serverTime.ToString();
					// A non-empty Prompt here comes either from SetPromGift or from the
					// already-signed check inside the transaction.
					if (Prompt.Length > 0)
					{
						trans.Rollback();
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = Prompt;
						return;
					}
					// After the commit Prompt is still empty, so the success message carries the
					// points, for example 15.
					trans.Commit();
					if (Prompt.Length == 0)
					{
						appSubmitStatus.status = 1;
						appSubmitStatus.prompt = "恭喜您签到成功，获得积分：" + gainCent.ToString();
					}
				}
				catch (Exception ex)
				{
					// Rollback runs before logging. The inner return keeps the outer catch from
					// handling the same error again, while the outer finally still closes the
					// connection.
					trans.Rollback();
					Prompt = "微信服务处理出错";
					if (ex is MyDbException)
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = Prompt;
						sbErrorInfo = Prompt + " " + ex.Message;
					}
					else
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = Prompt;
						sbErrorInfo = Prompt + " " + ex.Message + " " + cmd.CommandText;
					}
					CrmPubUtils.WriteErrorLog("WeChatSubmitVipSign:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sbErrorInfo + "\r\n");
					return;
				}
			}
			catch (Exception ex)
			{
				// The outer catch covers failures before the transaction starts, such as in the
				// reads, the rule lookup or the store lookup.
				Prompt = "微信服务处理出错";
				if (ex is MyDbException)
				{
					AppInterfaceData.apiStatus = 1;
					AppInterfaceData.info = Prompt;
					sbErrorInfo = Prompt + " " + ex.Message;
				}
				else
				{
					AppInterfaceData.apiStatus = 1;
					AppInterfaceData.info = Prompt;
					sbErrorInfo = Prompt + " " + ex.Message + " " + cmd.CommandText;
				}
				CrmPubUtils.WriteErrorLog("WeChatSubmitVipSign:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sbErrorInfo + "\r\n");
				return;
			}
			finally
			{
				conn.Close();
			}

			// Reached only after a commit, so data carries the success status.
			if (Prompt.Length > 0)
			{
				AppInterfaceData.apiStatus = 1;
				AppInterfaceData.info = Prompt;
			}
			AppInterfaceData.data = appSubmitStatus;
		}
		#endregion

		#region 门迎小程序中签到部分
		/// <summary>
		/// 会员签到（微信自定义菜单）
		/// </summary>
		/// <param name="AppInterfaceData"></param>
		/// <param name="AppHtml5InterfaceData"></param>
		public static void WeChatSubmitVipSignMC(out CrmAppInterface AppInterfaceData
			, AppHtml5Interface AppHtml5InterfaceData)
		{
			// Follows the same sign-in flow as WeChatSubmitVipSign, with three differences. The
			// base points are taken from the rule item whatever its jflxid, the store comes from
			// OPEN_MDID of the WX_PUBLIC row for the public account, and svip.jflxid is left
			// unset.
			string Prompt = string.Empty;
			string strError = string.Empty;
			string sbErrorInfo = string.Empty;
			AppInterfaceData = new CrmAppInterface();
			AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
			// 定义返回数据
			AppSubmitStatus appSubmitStatus = new AppSubmitStatus();

			// 会员流水记录号
			int vipId = 0;
			DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
			DbCommand cmd = conn.CreateCommand();
			DbDataReader dataReader = null;
			StringBuilder strSql = new StringBuilder();
			try
			{
				conn.Open();

				WeChatMemberCardInfo cardInfo = null;
				// 检测会员的合法性，获得会员的相关信息
				PromProc.FindVipBaseInformation(
					out AppInterfaceData, out cardInfo
					, AppHtml5InterfaceData, cmd);
				if (AppInterfaceData.apiStatus > 0) return;
				vipId = cardInfo.vipId;
				int vipType = cardInfo.vipType;
				// 获得服务器当前时间
				DateTime serverTime = DbUtils.GetDbServerTime(cmd);
				DateTime LST_SIGNTIME = DateTime.MinValue;
				// 检测当前会员今天是否已经签到
				cmd.Parameters.Clear();
				int counts = 0;
				strSql.Length = 0;
				strSql.Append(" select DJSJ from MOBILE_SIGN where RQ");
				DbUtils.SpellSqlParameter(cmd.Connection, strSql, "=", "RQ", "");
				strSql.Append(" and HYID=").Append(vipId);
				cmd.CommandText = strSql.ToString();
				CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
				DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
				dataReader = cmd.ExecuteReader();
				if (dataReader.Read())
				{
					Prompt = "亲。每天只能签到一次哦。您上次签到时间为："
						+ DbUtils.GetDateTime(dataReader, 0).ToString();
				}
				dataReader.Close();

				double gainCent = 0;
				int signDays = 0; // 总签到天数
				int ljcounts = 0; // 累计签到次数
				// 签到规则
				AppSignRule signRule = null;

				if (Prompt.Length == 0)
				{
					PromRuleSearcher.LookupPromSignRule(out signRule, cmd
					, serverTime, AppHtml5InterfaceData.m_authId);
					if (signRule != null)
					{
						AppSinRuleItem1 signRuleItem1 = signRule.FindRulItem1(vipType);
						// Any matching base item counts here; there is no jflxid filter.
						if (signRuleItem1 != null)
						{
							gainCent = signRuleItem1.Point;
						}
						// 获得连续签到次数
						cmd.Parameters.Clear();
						strSql.Length = 0;
						strSql.Append(" select LJ_COUNTS from MOBILE_SIGNXX where HYID=").Append(vipId);
						cmd.CommandText = strSql.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
						dataReader = cmd.ExecuteReader();
						if (dataReader.Read())
						{
							ljcounts = DbUtils.GetInt(dataReader, 0);
						}
						dataReader.Close();
						// 获得已经签到的信息
						strSql.Length = 0;
						strSql.Append(" select COUNTS,LJ_COUNTS,LAST_SIGNTIME from MOBILE_SIGNXXITEM where HYID = ").Append(vipId);
						strSql.Append(" and GZJLBH=").Append(signRule.billId);
						cmd.CommandText = strSql.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
						dataReader = cmd.ExecuteReader();
						if (dataReader.Read())
						{
							counts = DbUtils.GetInt(dataReader, 0);
							signDays = DbUtils.GetInt(dataReader, 1);
							LST_SIGNTIME = DbUtils.GetDateTime(dataReader, 2);
						}
						dataReader.Close();
						// 如果最后一次签到就是昨天则连续签到规则+1
						if (LST_SIGNTIME == serverTime.Date.AddDays(-1))
						{
							if (counts >= signRule.counts)
								counts = 1;
							else
								counts++;
						}
						else
						{
							counts = 1;
						}
						// 总签到天数
						signDays++;
						// 签到总次数
						ljcounts++;
						// 计算连续签到的积分
						AppSinRuleItem2 signRuleItem2 = signRule.FindRulItem2(vipType, counts);
						if (signRuleItem2 != null) gainCent += signRuleItem2.Point;
					}
					else
					{
						appSubmitStatus.status = 0;
						appSubmitStatus.prompt = "签到活动暂未开始";
						AppInterfaceData.data = appSubmitStatus;
						return;
					}
				}
				else
				{
					AppInterfaceData.apiStatus = 1;
					AppInterfaceData.info = Prompt;
					return;
				}
				string Storecode = string.Empty;
				int storeId = 0;
				// cmd still holds parameters from earlier reads only if they were not cleared, so
				// they are cleared before each new statement.
				cmd.Parameters.Clear();
				strSql.Length = 0;
				// publicid is an int, so it is appended to the SQL text directly.
				strSql.Append(" select OPEN_MDID from WX_PUBLIC where PUBLICID=")
					.Append(AppHtml5InterfaceData.publicid);
				cmd.CommandText = strSql.ToString();
				CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
				dataReader = cmd.ExecuteReader();
				if (dataReader.Read())
				{
					storeId = DbUtils.GetInt(dataReader, 0);
				}
				// If no WX_PUBLIC row exists, storeId stays 0. Only a negative value falls back to
				// the configured store, so 0 is passed on as it is.
				if (storeId < 0)
				{
					storeId = CrmAppServerPlatform.Config.storeId;
				}
				dataReader.Close();

				Storecode = CrmPubUtils.GetMDDM(cmd, storeId);
				String sysName = DbUtils.GetDbSystemName(cmd.Connection);
				// 获得服务器当前时间
				serverTime = DbUtils.GetDbServerTime(cmd);
				#region 签到送积分
				WeChatBillPrimaryKey ms = new WeChatBillPrimaryKey();
				WeiXinOpenCardRuleBillItem svip = new WeiXinOpenCardRuleBillItem();
				if (gainCent > 0)
				{
					svip.couponMoney = gainCent;
					svip.giftType = 2;
					PromProc.GetPromPrimaryKey(svip, out ms);
				}
				#endregion

				// The transaction, write order and rollback rules match WeChatSubmitVipSign.
				DbTransaction trans = conn.BeginTransaction();
				try
				{
					string unionid = AppHtml5InterfaceData.unionid;
					string openid = AppHtml5InterfaceData.openid;
					int publicid = AppHtml5InterfaceData.publicid;
					cmd.Transaction = trans;
					cmd.Parameters.Clear();
					strSql.Length = 0;
					strSql.Append("update MOBILE_SIGN set UNIONID=UNIONID " + " where HYID = ").Append(vipId);
					DbUtils.SpellSqlParameter(cmd.Connection, strSql, " and ", "RQ", "=");
					cmd.CommandText = strSql.ToString();
					CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
					DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
					if (cmd.ExecuteNonQuery() == 0)
					{
						cmd.Parameters.Clear();
						strSql.Length = 0;
						strSql.Append(" insert into MOBILE_SIGN(HYID,DAY,MONTH,YEAR,RQ,DJSJ,ZSJF,UNIONID,OPENID,PUBLICID)");
						strSql.Append(" values( ");
						strSql.Append(" ").Append(vipId);
						strSql.Append(" ,").Append(serverTime.Day);
						strSql.Append(" ,").Append(serverTime.Month);
						strSql.Append(" ,").Append(serverTime.Year);
						DbUtils.SpellSqlParameter(cmd.Connection, strSql, ",", "RQ", "");
						DbUtils.SpellSqlParameter(cmd.Connection, strSql, ",", "DJSJ", "");
						strSql.Append(",").Append(gainCent.ToString("f4"));
						// 微信原始账号id
						DbUtils.SpellSqlParameter(cmd.Connection, strSql, " ,", "UNIONID", "");
						// 会员openid
						DbUtils.SpellSqlParameter(cmd.Connection, strSql, " ,", "OPENID", "");
						// 微信公众平台账号编号
						strSql.Append(" ," + publicid);
						strSql.Append(")");
						cmd.CommandText = strSql.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
						DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
						DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", serverTime);
						AddStringInputParameter(cmd, "UNIONID", unionid);
						AddStringInputParameter(cmd, "OPENID", openid);
						cmd.ExecuteNonQuery();
						cmd.Parameters.Clear();

						// 增加或修改会员签到信息
						strSql.Length = 0;
						strSql.Append(" update MOBILE_SIGNXX  set COUNTS = ").Append(counts).Append(", LJ_COUNTS = LJ_COUNTS + 1");
						strSql.Append(",WCLJF = WCLJF + ").Append(gainCent.ToString("f4"));
						strSql.Append(" where HYID = ").Append(vipId);
						cmd.CommandText = strSql.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
						if (cmd.ExecuteNonQuery() == 0)
						{
							cmd.Parameters.Clear();
							strSql.Length = 0;
							strSql.Append(" insert into MOBILE_SIGNXX(HYID,COUNTS,LJ_COUNTS,WCLJF");
							strSql.Append(" ) values( ").Append(vipId);
							strSql.Append(" ,").Append(counts);
							strSql.Append(" ,").Append(1);
							strSql.Append(" ,").Append(gainCent.ToString("f4"));
							strSql.Append(")");
							cmd.CommandText = strSql.ToString();
							CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
							cmd.ExecuteNonQuery();
						}

						cmd.Parameters.Clear();
						strSql.Length = 0;
						strSql.Append(" update MOBILE_SIGNXXITEM  set COUNTS = ").Append(counts).Append(", LJ_COUNTS = LJ_COUNTS + 1");
						strSql.Append(",WCLJF = WCLJF + ").Append(gainCent.ToString("f4"));
						strSql.Append(",LAST_SIGNTIME");
						DbUtils.SpellSqlParameter(cmd.Connection, strSql, "=", "LAST_SIGNTIME", "");
						strSql.Append(" where HYID = ").Append(vipId);
						strSql.Append(" and GZJLBH = ").Append(signRule.billId);
						cmd.CommandText = strSql.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
						DbUtils.AddDatetimeInputParameterAndValue(cmd, "LAST_SIGNTIME", serverTime.Date);
						if (cmd.ExecuteNonQuery() == 0)
						{
							cmd.Parameters.Clear();
							strSql.Length = 0;
							strSql.Append(" insert into MOBILE_SIGNXXITEM(GZJLBH,HYID,COUNTS,LJ_COUNTS,LAST_SIGNTIME,WCLJF");
							strSql.Append(" ) values( ").Append(signRule.billId);
							strSql.Append(" ,").Append(vipId);
							strSql.Append(" ,").Append(counts);
							strSql.Append(" ,1");
							DbUtils.SpellSqlParameter(cmd.Connection, strSql, ",", "LAST_SIGNTIME", "");
							strSql.Append(" ,").Append(gainCent.ToString("f4"));
							strSql.Append(")");
							cmd.CommandText = strSql.ToString();
							CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
							DbUtils.AddDatetimeInputParameterAndValue(cmd, "LAST_SIGNTIME", serverTime.Date);
							cmd.ExecuteNonQuery();
						}
						if (gainCent != 0)
						{
							string cardCode = cardInfo.cardCode;
							WeChatChangeAccoutParameters pm = new WeChatChangeAccoutParameters();
							pm.billId = signRule.billId;
							pm.storeId = storeId;
							pm.serverTime = serverTime;
							pm.vipId = vipId;
							pm.vipType = vipType;
							pm.WeChatType = 1;
							pm.note = "微信签到送积分";
							pm.pointType = 0;
							pm.cardCode = cardCode;
							//签到送积分是活动
							pm.crmType = CrmPubUtils.crmType.JFBDD;
							// 门店编号
							pm.storeCode = Storecode;
							PromProc.SetPromGift(out Prompt, cmd, svip, ms, pm);
						}
					}
					else Prompt = "你有点小贪心喔。每天只能签到一次哦。您上次签到时间为："
							+ serverTime.ToString();
					if (Prompt.Length > 0)
					{
						trans.Rollback();
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = Prompt;
						return;
					}
					trans.Commit();
					if (Prompt.Length == 0)
					{
						appSubmitStatus.status = 1;
						appSubmitStatus.prompt = "恭喜您签到成功，获得积分：" + gainCent.ToString();
					}
				}
				catch (Exception ex)
				{
					trans.Rollback();
					Prompt = "微信服务处理出错";
					if (ex is MyDbException)
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = Prompt;
						sbErrorInfo = Prompt + " " + ex.Message;
					}
					else
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = Prompt;
						sbErrorInfo = Prompt + " " + ex.Message + " " + cmd.CommandText;
					}
					// The log label is WeChatSubmitVipSign, so entries from both submit methods
					// share one prefix.
					CrmPubUtils.WriteErrorLog("WeChatSubmitVipSign:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sbErrorInfo + "\r\n");
					return;
				}
			}
			catch (Exception ex)
			{
				Prompt = "微信服务处理出错";
				if (ex is MyDbException)
				{
					AppInterfaceData.apiStatus = 1;
					AppInterfaceData.info = Prompt;
					sbErrorInfo = Prompt + " " + ex.Message;
				}
				else
				{
					AppInterfaceData.apiStatus = 1;
					AppInterfaceData.info = Prompt;
					sbErrorInfo = Prompt + " " + ex.Message + " " + cmd.CommandText;
				}
				CrmPubUtils.WriteErrorLog("WeChatSubmitVipSign:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sbErrorInfo + "\r\n");
				return;
			}
			finally
			{
				conn.Close();
			}

			if (Prompt.Length > 0)
			{
				AppInterfaceData.apiStatus = 1;
				AppInterfaceData.info = Prompt;
			}
			AppInterfaceData.data = appSubmitStatus;
		}
		#endregion
		#region 门迎APP签到
		/// <summary>
		/// 获取门迎APP签到信息
		/// </summary>
		/// <param name="AppInterfaceData"></param>
		/// <param name="AppHtml5InterfaceData"></param>
		public static void WeChatGetVipSignInfoAPP(out CrmAppInterface AppInterfaceData
			, AppHtml5Interface AppHtml5InterfaceData)
		{
			// Returns the same status data as WeChatGetVipSignInfo, plus the rule's prize days and
			// points for the card type, the base points alone, the current year and the member's
			// points summed over this year. Unlike that method, ruleBrief is not filled, and the
			// no-rule case returns sign with isRule 0 without setting apiStatus.
			string Prompt = string.Empty;
			string sbErrorInfo = string.Empty;
			AppInterfaceData = new CrmAppInterface();
			AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
			// 定义返回数据
			AppVipSign sign = null;
			int vipId = 0;
			DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
			DbCommand cmd = conn.CreateCommand();
			DbDataReader dataReader = null;
			StringBuilder strSql = new StringBuilder();
			try
			{
				conn.Open();
				WeChatMemberCardInfo cardInfo = null;
				//检测值的合法性
				PromProc.FindVipBaseInformation(
					out AppInterfaceData, out cardInfo
					, AppHtml5InterfaceData, cmd);
				if (AppInterfaceData.apiStatus > 0) return;
				vipId = cardInfo.vipId;
				int vipType = cardInfo.vipType;
				// 获得服务器当前时间
				DateTime serverTime = DbUtils.GetDbServerTime(cmd);
				double gainCent = 0;
				// 读取签到规则
				AppSignRule signRule = null;
				PromRuleSearcher.LookupPromSignRule(out signRule, cmd
					, serverTime, AppHtml5InterfaceData.m_authId);
				sign = new AppVipSign();
				if (signRule != null)
				{
					sign.signPrompt = signRule.content;
					sign.isRule = 1;
					int gzjlbh = signRule.billId;
					if (vipId > 0)
					{
						int signDays = 0;
						int counts = 0;
						DateTime LST_SIGNTIME = DateTime.MinValue;
						// 获得签到汇总信息
						strSql.Length = 0;
						strSql.Append(" select WCLJF,COUNTS,LJ_COUNTS,LAST_SIGNTIME from MOBILE_SIGNXXITEM where ");
						strSql.Append(" HYID=").Append(vipId);
						strSql.Append(" and GZJLBH=").Append(gzjlbh);
						cmd.CommandText = strSql.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
						dataReader = cmd.ExecuteReader();
						if (dataReader.Read())
						{
							sign.totalGainCent = DbUtils.GetDouble(dataReader, 0);
							signDays = DbUtils.GetInt(dataReader, 1);
							counts = DbUtils.GetInt(dataReader, 2);
							LST_SIGNTIME = DbUtils.GetDateTime(dataReader, 3);
							// 如果最后一次签到时间是昨天
							if (LST_SIGNTIME.Date == serverTime.Date.AddDays(-1))
							{
								// Streak display follows the same rules as in
								// WeChatGetVipSignInfo: yesterday keeps it unless above 365, a
								// longer gap shows 0, and today sets isSign.
								if (signDays > 365)
								{
									signDays = 0;
								}
							}
							else if (LST_SIGNTIME != serverTime.Date)
							{
								if (LST_SIGNTIME != serverTime.Date.AddDays(-1))
									signDays = 0;
							}
							else if (LST_SIGNTIME == serverTime.Date)
							{
								sign.isSign = 1;
							}
							sign.signDays = signDays;
						}
						dataReader.Close();
						//获得签到规则的天数
						strSql.Length = 0;
						// MOBILE_SIGN_GZITEM is read for this card type and rule. Only the first
						// row is used, with prizeday taken from COUNTS and prizepoint from ZSJF.
						strSql.Append(" select COUNTS,ZSJF from MOBILE_SIGN_GZITEM where ");
						strSql.Append(" HYKTYPE=").Append(vipType);
						strSql.Append(" and JLBH=").Append(gzjlbh);
						cmd.CommandText = strSql.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
						dataReader = cmd.ExecuteReader();
						if (dataReader.Read())
						{
							sign.prizeday = DbUtils.GetInt(dataReader, 0);
							sign.prizepoint = DbUtils.GetDouble(dataReader, 1);
						}
						dataReader.Close();
						if (sign.strDayList == null) sign.strDayList = new List<string>();
						strSql.Length = 0;
						// 门迎APP登录后首页签到返回信息的修改
						strSql.Append(" select RQ from MOBILE_SIGN ");
						strSql.Append(" where HYID = ").Append(vipId);
						cmd.CommandText = strSql.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
						dataReader = cmd.ExecuteReader();
						while (dataReader.Read())
						{
							sign.strDayList.Add(FormatUtils.DateToString(DbUtils.GetDateTime(dataReader, 0)));
						}
						dataReader.Close();

						// 本次获得的积分
						if (signRule != null)
						{
							AppSinRuleItem1 signRuleItem1 = signRule.FindRulItem1(vipType);
							if (signRuleItem1 != null)
							{
								gainCent = signRuleItem1.Point;
								// basepoint keeps the base part alone, while gainCent also adds
								// the streak bonus for day signDays + 1.
								sign.basepoint = signRuleItem1.Point;
							}
							AppSinRuleItem2 signRuleItem2 = signRule.FindRulItem2(vipType, signDays + 1);
							if (signRuleItem2 != null) gainCent += signRuleItem2.Point;
						}
						sign.gainCent = gainCent;
						sign.year = serverTime.Year;
						//获取每年的总积分
						strSql.Length = 0;
						// Sums ZSJF over this member's rows for the current year. Math.Round
						// rounds halves to even by default, so 12.5 becomes 12 and 13.5 becomes
						// 14. SUM yields NULL when the member has no rows this year.
						strSql.Append(" select SUM(ZSJF) from MOBILE_SIGN  ");
						strSql.Append(" where HYID = ").Append(vipId);
						strSql.Append(" and YEAR=").Append(serverTime.Year);
						cmd.CommandText = strSql.ToString();
						CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
						dataReader = cmd.ExecuteReader();
						if (dataReader.Read())
						{
							sign.allgainpoint = Math.Round(DbUtils.GetDouble(dataReader, 0));
						}
						dataReader.Close();
					}
				}
				else
				{
					// No apiStatus or info is set here, so the caller sees a normal reply with
					// isRule 0.
					string GetProm = "签到活动暂未开始";
					sign.signPrompt = GetProm;
					sign.isRule = 0;
				}
			}
			catch (Exception ex)
			{
				Prompt = "微信服务处理出错";
				if (ex is MyDbException)
				{
					AppInterfaceData.apiStatus = 1;
					AppInterfaceData.info = Prompt;
					sbErrorInfo = Prompt + " " + ex.Message;
				}
				else
				{
					AppInterfaceData.apiStatus = 1;
					AppInterfaceData.info = Prompt;
					sbErrorInfo = Prompt + " " + ex.Message + " " + cmd.CommandText;
				}
				// The log label is WeChatGetVipSignInfo, so entries from both status methods share
				// one prefix.
				CrmPubUtils.WriteErrorLog("WeChatGetVipSignInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + sbErrorInfo + "\r\n");
				return;
			}
			finally
			{
				conn.Close();
			}
			if (Prompt.Length > 0)
			{
				AppInterfaceData.apiStatus = 1;
				AppInterfaceData.info = Prompt;
			}
			AppInterfaceData.data = sign;
		}
		#endregion

		/// <summary>
		/// 添加字符串输入参数
		/// </summary>
		private static void AddStringInputParameter(DbCommand cmd, string name, string value)
		{
			// Adds a String parameter under the given name. A null value is stored as an empty
			// string, so a missing openid or unionid is written as '' rather than NULL.
			DbParameter parameter = cmd.CreateParameter();
			parameter.ParameterName = name;
			parameter.DbType = DbType.String;
			parameter.Value = value ?? string.Empty;
			cmd.Parameters.Add(parameter);
		}
	}

}
