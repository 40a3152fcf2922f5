/*
 * Serves the WeChat H5 points-exchange pages against the CRMDB database. It has a list, detail and
 * submit flow for gifts in HYK_JFFHLPXX, and another for items in WX_JFHLGZDYITEM joined with
 * BMQDEF. Every public method opens its own connection and resolves the member with
 * PromProc.FindVipBaseInformation. It then runs its queries through one reused DbCommand and
 * StringBuilder and reports through the CrmAppInterface out parameter, where apiStatus 1 plus info
 * marks a failure. Both submit methods insert a WX_JFFLJL record and call PromProc.SetPromGift
 * inside one transaction, committing only when the returned message is empty. The class holds no
 * fields, so calls share no state here.
 */
using EVVONEX.Pub;
using BravaLia.Crm.AppServer;
using BravaLia.Crm.AppRule;
using BravaLia.Pub;
using ICrmLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel.Channels;
using System.Text;
using System.Web;
using System.Runtime.CompilerServices;

namespace BravaLia.Crm.AppServer
{
	/// <summary>
	/// Static request handlers with no instance state; each one creates, opens and closes its own
	/// CRMDB connection and builds its response from scratch.
	/// </summary>
	public class WeChatCanExchangeGiftProc
	{
		/// <summary>
		/// Returns the active normal-exchange rule for the caller's public account, the member's
		/// point balance under that rule, and every normal gift whose DHJF does not exceed that
		/// balance, each with a count of past LX=2 records. The reads run in a fixed order because
		/// the rule's CLFS value feeds the balance lookup, and the balance feeds the gift filter.
		/// </summary>
		public static void WeChatGetCanExchangeGiftList(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
		{
			// Holds the user-facing error text; anything left here when control reaches the check
			// after the finally block turns the response into apiStatus 1.
			string message = string.Empty;
			string errorText = string.Empty;
			AppInterfaceData = new CrmAppInterface();
			AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
			AppGiftInfoList3 data = new AppGiftInfoList3();
			int vipId = 0;
			// The connection is closed in the outer finally, so every return inside the try blocks
			// still releases it.
			DbConnection dbConnection = DbConnManager.GetDbConnection("CRMDB");
			DbCommand dbCommand = dbConnection.CreateCommand();
			DbDataReader dbDataReader = null;
			StringBuilder sql = new StringBuilder();
			try
			{
				// Opening gets its own try so that a connection failure is logged and answered
				// before any member lookup is attempted.
				try
				{
					dbConnection.Open();
				}
				catch (Exception openException)
				{
					message = "微信服务处理出错";
					// A MyDbException is logged with its own message only; any other exception
					// also gets the current CommandText appended, so the SQL that was running ends
					// up in the log.
					if (openException as EVVONEX.Pub.MyDbException != null)
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(message, " ", openException.Message);
					}
					else
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(string.Concat(string.Concat(message, " ", openException.Message), " "), dbCommand.CommandText);
					}
					// The log entry reads "WeChatGetCanExchangeGiftList:unionid=" plus the
					// caller's unionid and the long time, then CRLF, the error text, and a final
					// CRLF.
					CrmPubUtils.WriteErrorLog(string.Concat(string.Concat(string.Concat("WeChatGetCanExchangeGiftList:unionid=", AppHtml5InterfaceData.unionid, ",time=", DateTime.Now.ToLongTimeString(), "\r\n"), errorText), "\r\n"));
					return;
				}
				try
				{
					WeChatMemberCardInfo weChatMemberCardInfo = null;
					// Because AppInterfaceData is an out argument here, it now refers to the
					// object this call produced, not the one created above.
					PromProc.FindVipBaseInformation(out AppInterfaceData, out weChatMemberCardInfo, AppHtml5InterfaceData, dbCommand);
					// A positive apiStatus means the member could not be resolved; that result,
					// with its own info, is returned as is.
					if (AppInterfaceData.apiStatus > 0)
					{
						return;
					}
					vipId = weChatMemberCardInfo.vipId;
					// Date checks use the database server's clock, truncated with .Date, so rule
					// windows are judged by calendar day on the server.
					DateTime serverTime = BravaLia.Pub.DbUtils.GetDbServerTime(dbCommand);
					int publicid = AppHtml5InterfaceData.publicid;
					sql.Length = 0;
					// Only rules with STATUS=2 and DJLX=1 for this public account qualify; the
					// date window is added below as parameters.
					sql.Append(" select JLBH,MDID,CLFS,LJYXQ from WX_JFFLLPDYD where  STATUS=2 and DJLX=1");
					sql.Append(" and PUBLICID=").Append(publicid);
					sql.Append(" and KSRQ<= ");
					// The KSRQ and JSRQ names written into the SQL here are bound to values after
					// CommandText is set, further down.
					BravaLia.Pub.DbUtils.SpellSqlParameter(dbConnection, sql, "", "KSRQ", "");
					sql.Append(" and JSRQ>= ");
					BravaLia.Pub.DbUtils.SpellSqlParameter(dbConnection, sql, "", "JSRQ", "");
					dbCommand.CommandText = sql.ToString();
					CrmPubUtils.WriteDataSQLLog(string.Concat("time=", DateTime.Now.ToLongTimeString(), "\r\n SQL=", dbCommand.CommandText, "\r\n"));
					// Both bounds get the same day value, so a rule whose KSRQ or JSRQ equals
					// today's date still matches.
					BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(dbCommand, "KSRQ", (object)serverTime.Date);
					BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(dbCommand, "JSRQ", (object)serverTime.Date);
					dbDataReader = dbCommand.ExecuteReader();
					// Only the first matching rule is used; any further active rules for the same
					// account are ignored.
					if (dbDataReader.Read())
					{
						data.billId = BravaLia.Pub.DbUtils.GetInt(dbDataReader, 0);
						data.storeId = BravaLia.Pub.DbUtils.GetInt(dbDataReader, 1);
						data.fixMethod = BravaLia.Pub.DbUtils.GetInt(dbDataReader, 2);
						data.priceValidDate = BravaLia.Pub.DbUtils.GetDateTime(dbDataReader, 3);
					}
					else
					{
						// No active rule for today means the "not started yet" message is returned
						// and no gift list is built.
						message = "活动暂未开始，敬请期待！";
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						return;
					}
					// The reader has to be closed and the date parameters cleared before the same
					// command runs the next statement.
					dbDataReader.Close();
					dbCommand.Parameters.Clear();
					double currentPoint = 0;
					int storeId = CrmAppServerPlatform.Config.storeId;
					// The balance is computed with the rule's CLFS value as the method and the
					// server's configured store; a message set here makes the response fail at the
					// end, yet the gift data is still attached.
					PromProc.GetMemberValidCent(out message, data.fixMethod, storeId, dbCommand, vipId, out currentPoint);
					data.currentPoint = currentPoint;
					sql.Length = 0;
					sql.Append("select a.LPID,a.LPMC,a.LPQC,a.PIC_URL,a.LPJF,a.LPDJ,a.DHJF from HYK_JFFHLPXX a where 1=1 ");
					// The balance is written with four decimals, so 1234.5 becomes "1234.5000" in
					// the filter, and only gifts the member can afford are listed.
					sql.Append(" and a.DHJF <= ").Append(data.currentPoint.ToString("f4"));
					sql.Append(" and a.BJ_NORMAL=1");
					// Ordering by LPID keeps the list stable between calls.
					sql.Append(" order by a.LPID ");
					dbCommand.CommandText = sql.ToString();
					CrmPubUtils.WriteDataSQLLog(string.Concat("time=", DateTime.Now.ToLongTimeString(), "\r\n SQL=", dbCommand.CommandText, "\r\n"));
					dbDataReader = dbCommand.ExecuteReader();
					// giftList is created on the first row only, so the client receives null
					// rather than an empty list when nothing is affordable.
					while (dbDataReader.Read())
					{
						if (data.giftList == null)
						{
							data.giftList = new List<AppGiftInfo2>();
						}
						AppGiftInfo2 appGiftInfo2 = new AppGiftInfo2();
						data.giftList.Add(appGiftInfo2);
						appGiftInfo2.giftId = BravaLia.Pub.DbUtils.GetInt(dbDataReader, 0);
						appGiftInfo2.giftShortName = BravaLia.Pub.DbUtils.GetString(dbDataReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
						appGiftInfo2.giftFullName = BravaLia.Pub.DbUtils.GetString(dbDataReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
						appGiftInfo2.imageUrl = BravaLia.Pub.DbUtils.GetString(dbDataReader, 3);
						appGiftInfo2.giftPoint = BravaLia.Pub.DbUtils.GetDouble(dbDataReader, 4);
						// giftPrice is sent as text with two decimals, for example 12.5 becomes
						// "12.50".
						appGiftInfo2.giftPrice = BravaLia.Pub.DbUtils.GetDouble(dbDataReader, 5).ToString("f2");
						appGiftInfo2.ExchangeCent = BravaLia.Pub.DbUtils.GetDouble(dbDataReader, 6);
					}
					dbDataReader.Close();
					dbCommand.Parameters.Clear();
					if (data.giftList != null)
					{
						// One count query runs per listed gift, so a list of 20 gifts costs 20
						// extra round trips.
						for (int index = 0; index < data.giftList.Count; index++)
						{
							sql.Length = 0;
							// LX=2 is the record type WeChatSubmitNormalExchangeGift writes, and
							// there is no member filter, so ChangedCount is the number of such
							// records for the gift across all members.
							sql.Append(" select count(*) from WX_JFFLJL where LX=2");
							sql.Append(" and LPID=").Append(data.giftList[index].giftId);
							dbCommand.CommandText = sql.ToString();
							CrmPubUtils.WriteDataSQLLog(string.Concat("time=", DateTime.Now.ToLongTimeString(), "\r\n SQL=", dbCommand.CommandText, "\r\n"));
							dbDataReader = dbCommand.ExecuteReader();
							// count(*) returns a single row, so this branch is taken whenever the
							// query succeeds.
							if (dbDataReader.Read())
							{
								data.giftList[index].ChangedCount = BravaLia.Pub.DbUtils.GetInt(dbDataReader, 0);
							}
							dbDataReader.Close();
						}
					}
				}
				catch (Exception processException)
				{
					// Any failure after the connection opened lands here, with the same logging
					// split as the open failure.
					message = "微信服务处理出错";
					if (processException as EVVONEX.Pub.MyDbException != null)
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(message, " ", processException.Message);
					}
					else
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(string.Concat(string.Concat(message, " ", processException.Message), " "), dbCommand.CommandText);
					}
					CrmPubUtils.WriteErrorLog(string.Concat(string.Concat(string.Concat("WeChatGetCanExchangeGiftList:unionid=", AppHtml5InterfaceData.unionid, ",time=", DateTime.Now.ToLongTimeString(), "\r\n"), errorText), "\r\n"));
					return;
				}
			}
			finally
			{
				// Runs on both normal completion and early return.
				dbConnection.Close();
			}
			// Reached only when no return fired, which covers the case where GetMemberValidCent
			// reported a message.
			if (message.Length > 0)
			{
				AppInterfaceData.apiStatus = 1;
				AppInterfaceData.info = message;
			}
			// The gift data is attached even if the check above marked the call as failed.
			AppInterfaceData.data = data;
		}

		/// <summary>
		/// Exchanges a number of normal gifts for points. It first checks that the rule in
		/// submitData.billId is active today and that giftNumber is positive. It then prices the
		/// exchange as giftNumber times the gift's DHJF. Inside one transaction it inserts an LX=2
		/// WX_JFFLJL record and posts the negative point change through PromProc.SetPromGift.
		/// </summary>
		public static void WeChatSubmitNormalExchangeGift(out CrmAppInterface AppInterfaceData, WeChatNormalExchangeGift submitData, AppHtml5Interface AppHtml5InterfaceData)
		{
			string message = string.Empty;
			string errorText = string.Empty;
			AppInterfaceData = new CrmAppInterface();
			AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
			int vipId = 0;
			DbConnection dbConnection = DbConnManager.GetDbConnection("CRMDB");
			DbCommand dbCommand = dbConnection.CreateCommand();
			DbDataReader dbDataReader = null;
			StringBuilder sql = new StringBuilder();
			try
			{
				try
				{
					dbConnection.Open();
				}
				catch (Exception openException)
				{
					message = "微信服务处理出错";
					if (openException as EVVONEX.Pub.MyDbException != null)
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(message, " ", openException.Message);
					}
					else
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(string.Concat(string.Concat(message, " ", openException.Message), " "), dbCommand.CommandText);
					}
					CrmPubUtils.WriteErrorLog(string.Concat(string.Concat(string.Concat("WeChatSubmitNormalExchangeGift:unionid=", AppHtml5InterfaceData.unionid, ",time=", DateTime.Now.ToLongTimeString(), "\r\n"), errorText), "\r\n"));
					return;
				}
				try
				{
					WeChatMemberCardInfo weChatMemberCardInfo = null;
					PromProc.FindVipBaseInformation(out AppInterfaceData, out weChatMemberCardInfo, AppHtml5InterfaceData, dbCommand);
					// Work continues only when the member lookup succeeded; otherwise the method
					// falls through with the lookup's own result.
					if (AppInterfaceData.apiStatus <= 0)
					{
						int vipType = weChatMemberCardInfo.vipType;
						vipId = weChatMemberCardInfo.vipId;
						string cardCode = weChatMemberCardInfo.cardCode;
						int storeId = CrmAppServerPlatform.Config.storeId;
						string unionid = AppHtml5InterfaceData.unionid;
						string openid = AppHtml5InterfaceData.openid;
						int publicid = AppHtml5InterfaceData.publicid;
						int billId = submitData.billId;
						int pointType = 0;
						DateTime serverTime = BravaLia.Pub.DbUtils.GetDbServerTime(dbCommand);
						// Stays at DateTime.MinValue unless the rule row supplies LJYXQ.
						DateTime prizeValidDate = DateTime.MinValue;
						sql.Length = 0;
						// The rule is fetched by its JLBH with STATUS=2; the date window is
						// checked in code below, so that "not started" and "ended" produce
						// different messages.
						sql.Append("select JLBH,KSRQ,JSRQ,LJYXQ,CLFS from WX_JFFLLPDYD where STATUS=2 and JLBH = ").Append(billId);
						dbCommand.CommandText = sql.ToString();
						CrmPubUtils.WriteDataSQLLog(string.Concat("time=", DateTime.Now.ToLongTimeString(), "\r\n SQL=", dbCommand.CommandText, "\r\n"));
						dbDataReader = dbCommand.ExecuteReader();
						if (dbDataReader.Read())
						{
							DateTime beginDate = BravaLia.Pub.DbUtils.GetDateTime(dbDataReader, 1);
							DateTime endDate = BravaLia.Pub.DbUtils.GetDateTime(dbDataReader, 2);
							prizeValidDate = BravaLia.Pub.DbUtils.GetDateTime(dbDataReader, 3);
							pointType = BravaLia.Pub.DbUtils.GetInt(dbDataReader, 4);
							// Both bounds are inclusive: a rule whose KSRQ is today passes the
							// first test, and one whose JSRQ is today passes the second.
							if (beginDate > serverTime.Date)
							{
								message = "活动暂未开始，敬请期待！";
								AppInterfaceData.apiStatus = 1;
								AppInterfaceData.info = message;
								return;
							}
							else if (endDate < serverTime.Date)
							{
								message = "活动已结束！敬请期待下次活动！";
								AppInterfaceData.apiStatus = 1;
								AppInterfaceData.info = message;
								return;
							}
						}
						else
						{
							// A missing rule, or one not in STATUS=2, gets the same "not started"
							// message as a future one.
							message = "活动暂未开始，敬请期待！";
							AppInterfaceData.apiStatus = 1;
							AppInterfaceData.info = message;
							return;
						}
						dbDataReader.Close();
						// Zero and negative quantities are rejected before any pricing or writing.
						if (submitData.giftNumber <= 0)
						{
							message = "兑换数量不正确！";
							AppInterfaceData.apiStatus = 1;
							AppInterfaceData.info = message;
							return;
						}
						int giftId = submitData.giftId;
						double giftExchangeCent = 0;
						dbCommand.Parameters.Clear();
						sql.Length = 0;
						// If the gift row is missing, giftExchangeCent stays 0 and the exchange is
						// priced at zero points.
						sql.Append(" select DHJF from HYK_JFFHLPXX where LPID=").Append(giftId);
						dbCommand.CommandText = sql.ToString();
						CrmPubUtils.WriteDataSQLLog(string.Concat("time=", DateTime.Now.ToLongTimeString(), "\r\n SQL=", dbCommand.CommandText, "\r\n"));
						dbDataReader = dbCommand.ExecuteReader();
						if (dbDataReader.Read())
						{
							giftExchangeCent = BravaLia.Pub.DbUtils.GetDouble(dbDataReader, 0);
						}
						dbDataReader.Close();
						// For example, 3 gifts at a DHJF of 200 give a total of 600 points.
						double totalExchangeCent = ((double)submitData.giftNumber) * giftExchangeCent;
						dbCommand.Parameters.Clear();
						// Every earlier path that set message also returned, so message is empty
						// whenever execution reaches this test.
						if (message.Length == 0)
						{
							// The JYBH sequence value is taken before the transaction starts. It
							// is used both as the record key and as the billId passed to
							// SetPromGift, which links the point change to this record.
							int seq = SeqGenerator.GetSeq("CRMDB", "WX_JFFLJL", 1);
							DbTransaction dbTransaction = dbConnection.BeginTransaction();
							try
							{
								// The command must be enlisted in the transaction before the
								// insert and before SetPromGift reuses it, so that all of their
								// writes commit or roll back together.
								dbCommand.Transaction = dbTransaction;
								dbCommand.Parameters.Clear();
								dbCommand.Parameters.Clear();
								sql.Length = 0;
								// The record is written with LX=2 and STATUS 0, and carries the
								// rule number, total points, quantity and the rule's LJYXQ.
								sql.Append(" insert into WX_JFFLJL(JYBH,UNIONID,OPENID,PUBLICID,HYID,HYKTYPE,MDID,GZJLBH,DHJF,DJSJ,LX,LPID,LPSL,LJYXQ,STATUS)");
								sql.Append(" values(").Append(seq);
								// unionid and openid are the only text values spliced into the
								// statement; a null becomes an empty string and single quotes are
								// doubled.
								sql.Append(",'").Append((unionid ?? string.Empty).Replace("'", "''")).Append("'");
								sql.Append(",'").Append((openid ?? string.Empty).Replace("'", "''")).Append("'");
								sql.Append(",").Append(publicid);
								sql.Append(",").Append(vipId);
								sql.Append(",").Append(vipType);
								// The record's MDID comes from the member card, while the point
								// change below uses the configured server store.
								sql.Append(",").Append(weChatMemberCardInfo.storeId);
								sql.Append(",").Append(submitData.billId);
								sql.Append(",").Append(totalExchangeCent);
								// DJSJ and LJYXQ are placeholders here; their values are bound
								// after CommandText is assigned.
								BravaLia.Pub.DbUtils.SpellSqlParameter(dbConnection, sql, ",", "DJSJ", "");
								sql.Append(",").Append(2);
								sql.Append(",").Append(submitData.giftId);
								sql.Append(",").Append(submitData.giftNumber);
								BravaLia.Pub.DbUtils.SpellSqlParameter(dbCommand.Connection, sql, ",", "LJYXQ", "");
								sql.Append(",").Append(0);
								sql.Append(")");
								dbCommand.CommandText = sql.ToString();
								CrmPubUtils.WriteDataSQLLog(string.Concat("time=", DateTime.Now.ToLongTimeString(), "\r\n SQL=", dbCommand.CommandText, "\r\n"));
								// DJSJ gets the full server timestamp, not just the date, while
								// LJYXQ carries the rule's validity date.
								BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(dbCommand, "DJSJ", (object)serverTime);
								BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(dbCommand, "LJYXQ", (object)prizeValidDate);
								dbCommand.ExecuteNonQuery();
								// These values describe the point movement: billId links it to the
								// WX_JFFLJL record, and pointType is the rule's CLFS value read
								// above.
								WeChatChangeAccoutParameters weChatChangeAccoutParameter = new WeChatChangeAccoutParameters()
								{
									billId = seq,
									storeId = storeId,
									serverTime = serverTime,
									vipId = vipId,
									vipType = vipType,
									WeChatType = 7,
									note = "微信积分兑换礼品",
									pointType = pointType,
									cardCode = cardCode,
									crmType = CrmPubUtils.crmType.JFBDD
								};
								// couponMoney is the negated total, so an exchange of 600 points
								// is posted as -600 on the member's points.
								WeiXinOpenCardRuleBillItem weiXinOpenCardRuleBillItem = new WeiXinOpenCardRuleBillItem()
								{
									couponMoney = -totalExchangeCent,
									giftType = 2,
									giftId = submitData.giftId,
									vipType = vipType
								};
								WeChatBillPrimaryKey weChatBillPrimaryKey = new WeChatBillPrimaryKey();
								// The primary key for the promotion bill is derived from the item
								// before SetPromGift uses it.
								PromProc.GetPromPrimaryKey(weiXinOpenCardRuleBillItem, out weChatBillPrimaryKey);
								// SetPromGift runs on the same enlisted command, so its writes
								// share the transaction; the message it returns decides the
								// commit.
								PromProc.SetPromGift(out message, dbCommand, weiXinOpenCardRuleBillItem, weChatBillPrimaryKey, weChatChangeAccoutParameter);
								// The success status and text are set before the commit decision.
								// If message is non-empty, the transaction is rolled back and the
								// check after finally flips apiStatus to 1, while data still holds
								// the success text.
								AppInterfaceData.apiStatus = 0;
								AppInterfaceData.data = "兑换礼品成功";
								if (message.Length <= 0)
								{
									dbTransaction.Commit();
								}
								else
								{
									dbTransaction.Rollback();
								}
							}
							catch (Exception transactionException)
							{
								// The rollback comes before logging, and the return keeps the
								// outer catch from handling the same exception twice.
								dbTransaction.Rollback();
								message = "微信服务处理出错";
								if (transactionException as EVVONEX.Pub.MyDbException != null)
								{
									AppInterfaceData.apiStatus = 1;
									AppInterfaceData.info = message;
									errorText = string.Concat(message, " ", transactionException.Message);
								}
								else
								{
									AppInterfaceData.apiStatus = 1;
									AppInterfaceData.info = message;
									errorText = string.Concat(string.Concat(string.Concat(message, " ", transactionException.Message), " "), dbCommand.CommandText);
								}
								CrmPubUtils.WriteErrorLog(string.Concat(string.Concat(string.Concat("WeChatSubmitNormalExchangeGift:unionid=", AppHtml5InterfaceData.unionid, ",time=", DateTime.Now.ToLongTimeString(), "\r\n"), errorText), "\r\n"));
								return;
							}
						}
					}
				}
				catch (Exception processException)
				{
					message = "微信服务处理出错";
					if (processException as EVVONEX.Pub.MyDbException != null)
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(message, " ", processException.Message);
					}
					else
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(string.Concat(string.Concat(message, " ", processException.Message), " "), dbCommand.CommandText);
					}
					CrmPubUtils.WriteErrorLog(string.Concat(string.Concat(string.Concat("WeChatSubmitNormalExchangeGift:unionid=", AppHtml5InterfaceData.unionid, ",time=", DateTime.Now.ToLongTimeString(), "\r\n"), errorText), "\r\n"));
					return;
				}
			}
			finally
			{
				dbConnection.Close();
			}
			// Only a message left by SetPromGift can reach this check with text, so this is where
			// a rolled-back exchange becomes a failure response.
			if (message.Length > 0)
			{
				AppInterfaceData.apiStatus = 1;
				AppInterfaceData.info = message;
			}
		}

		/// <summary>
		/// Returns one normal gift for a given rule and gift id. The rule must be active today, and
		/// its CLFS and LJYXQ values are copied into the result. The method also fills in the
		/// member's balance under that CLFS, the gift's descriptive fields, its summed stock and
		/// the caller's favourite count.
		/// </summary>
		public static void WeChatGetNormalExchangeGiftDetail(out CrmAppInterface AppInterfaceData, WeChatGetNormalGiftDetail condition, AppHtml5Interface AppHtml5InterfaceData)
		{
			string message = string.Empty;
			string errorText = string.Empty;
			AppInterfaceData = new CrmAppInterface();
			AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
			AppGiftInfo2 giftInfo = new AppGiftInfo2();
			int vipId = 0;
			DbConnection dbConnection = DbConnManager.GetDbConnection("CRMDB");
			DbCommand dbCommand = dbConnection.CreateCommand();
			DbDataReader dbDataReader = null;
			StringBuilder sql = new StringBuilder();
			try
			{
				try
				{
					dbConnection.Open();
				}
				catch (Exception openException)
				{
					message = "微信服务处理出错";
					if (openException as EVVONEX.Pub.MyDbException != null)
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(message, " ", openException.Message);
					}
					else
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(string.Concat(string.Concat(message, " ", openException.Message), " "), dbCommand.CommandText);
					}
					CrmPubUtils.WriteErrorLog(string.Concat(string.Concat(string.Concat("WeChatGetNormalExchangeGiftDetail:unionid=", AppHtml5InterfaceData.unionid, ",time=", DateTime.Now.ToLongTimeString(), "\r\n"), errorText), "\r\n"));
					return;
				}
				try
				{
					WeChatMemberCardInfo weChatMemberCardInfo = null;
					PromProc.FindVipBaseInformation(out AppInterfaceData, out weChatMemberCardInfo, AppHtml5InterfaceData, dbCommand);
					if (AppInterfaceData.apiStatus > 0)
					{
						return;
					}
					vipId = weChatMemberCardInfo.vipId;
					int billId = condition.billId;
					int giftId = condition.giftId;
					string unionid = AppHtml5InterfaceData.unionid;
					DateTime serverTime = BravaLia.Pub.DbUtils.GetDbServerTime(dbCommand);
					DateTime prizeValidDate = DateTime.MinValue;
					int fixMethod = 0;
					sql.Length = 0;
					// This is the same rule check as the normal submit, so the detail page and the
					// submit reject a rule in the same way.
					sql.Append("select JLBH,KSRQ,JSRQ,LJYXQ,CLFS from WX_JFFLLPDYD where STATUS=2 and JLBH = ").Append(billId);
					dbCommand.CommandText = sql.ToString();
					CrmPubUtils.WriteDataSQLLog(string.Concat("time=", DateTime.Now.ToLongTimeString(), "\r\n SQL=", dbCommand.CommandText, "\r\n"));
					dbDataReader = dbCommand.ExecuteReader();
					if (dbDataReader.Read())
					{
						DateTime beginDate = BravaLia.Pub.DbUtils.GetDateTime(dbDataReader, 1);
						DateTime endDate = BravaLia.Pub.DbUtils.GetDateTime(dbDataReader, 2);
						prizeValidDate = BravaLia.Pub.DbUtils.GetDateTime(dbDataReader, 3);
						fixMethod = BravaLia.Pub.DbUtils.GetInt(dbDataReader, 4);
						if (beginDate > serverTime.Date)
						{
							message = "活动暂未开始，敬请期待！";
							AppInterfaceData.apiStatus = 1;
							AppInterfaceData.info = message;
							return;
						}
						else if (endDate < serverTime.Date)
						{
							message = "活动已结束！敬请期待下次活动！";
							AppInterfaceData.apiStatus = 1;
							AppInterfaceData.info = message;
							return;
						}
					}
					else
					{
						message = "活动暂未开始，敬请期待！";
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						return;
					}
					dbDataReader.Close();
					dbCommand.Parameters.Clear();
					giftInfo.fixMethod = fixMethod;
					giftInfo.prizeValidDate = prizeValidDate;
					double currentPoint = 0;
					int storeId = CrmAppServerPlatform.Config.storeId;
					// A message from this call marks the response failed at the end, but the gift
					// details are still returned.
					PromProc.GetMemberValidCent(out message, giftInfo.fixMethod, storeId, dbCommand, vipId, out currentPoint);
					giftInfo.currentPoint = currentPoint;
					sql.Length = 0;
					// If no gift matches the LPID, the gift fields keep their defaults and the
					// stock and favourite lookups still run.
					sql.Append("select a.LPID,a.LPMC,a.LPQC,a.PIC_URL,a.LPJF,a.LPDJ,a.DHJF,a.LPJS from HYK_JFFHLPXX a where 1=1 ");
					sql.Append(" and a.LPID=").Append(giftId);
					dbCommand.CommandText = sql.ToString();
					CrmPubUtils.WriteDataSQLLog(string.Concat("time=", DateTime.Now.ToLongTimeString(), "\r\n SQL=", dbCommand.CommandText, "\r\n"));
					dbDataReader = dbCommand.ExecuteReader();
					if (dbDataReader.Read())
					{
						giftInfo.giftId = BravaLia.Pub.DbUtils.GetInt(dbDataReader, 0);
						giftInfo.giftShortName = BravaLia.Pub.DbUtils.GetString(dbDataReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
						giftInfo.giftFullName = BravaLia.Pub.DbUtils.GetString(dbDataReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
						giftInfo.imageUrl = BravaLia.Pub.DbUtils.GetString(dbDataReader, 3);
						giftInfo.giftPoint = BravaLia.Pub.DbUtils.GetDouble(dbDataReader, 4);
						giftInfo.giftPrice = BravaLia.Pub.DbUtils.GetDouble(dbDataReader, 5).ToString("f2");
						giftInfo.ExchangeCent = BravaLia.Pub.DbUtils.GetDouble(dbDataReader, 6);
						// LPJS is read into giftBrief, which only this detail query fills; the
						// list query does not select it.
						giftInfo.giftBrief = BravaLia.Pub.DbUtils.GetString(dbDataReader, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
					}
					dbDataReader.Close();
					dbCommand.Parameters.Clear();
					sql.Length = 0;
					// Stock is summed over every HYK_JFFHLPKC row for the gift. An aggregate
					// without GROUP BY returns one row even when no rows match, so the else branch
					// that sets 1 only runs if the reader yields no row at all.
					sql.Append(" select sum(KCSL) from HYK_JFFHLPKC where LPID=").Append(giftId);
					dbCommand.CommandText = sql.ToString();
					CrmPubUtils.WriteDataSQLLog(string.Concat("time=", DateTime.Now.ToLongTimeString(), "\r\n SQL=", dbCommand.CommandText, "\r\n"));
					dbDataReader = dbCommand.ExecuteReader();
					if (dbDataReader.Read())
					{
						giftInfo.giftCount = BravaLia.Pub.DbUtils.GetInt(dbDataReader, 0);
					}
					else
					{
						giftInfo.giftCount = 1;
					}
					dbDataReader.Close();
					dbCommand.Parameters.Clear();
					sql.Length = 0;
					// isLove is a count, not a flag: no matching STATUS=1 row gives 0, and two
					// such rows for the same unionid give 2.
					sql.Append(" select count(*) from WX_LP_LOVE where  LPID=").Append(giftId).Append(" and UNIONID='").Append((unionid ?? string.Empty).Replace("'", "''")).Append("'");
					sql.Append(" and STATUS=1");
					dbCommand.CommandText = sql.ToString();
					CrmPubUtils.WriteDataSQLLog(string.Concat("time=", DateTime.Now.ToLongTimeString(), "\r\n SQL=", dbCommand.CommandText, "\r\n"));
					dbDataReader = dbCommand.ExecuteReader();
					if (dbDataReader.Read())
					{
						giftInfo.isLove = BravaLia.Pub.DbUtils.GetInt(dbDataReader, 0);
					}
					dbDataReader.Close();
					dbCommand.Parameters.Clear();
				}
				catch (Exception processException)
				{
					message = "微信服务处理出错";
					if (processException as EVVONEX.Pub.MyDbException != null)
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(message, " ", processException.Message);
					}
					else
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(string.Concat(string.Concat(message, " ", processException.Message), " "), dbCommand.CommandText);
					}
					CrmPubUtils.WriteErrorLog(string.Concat(string.Concat(string.Concat("WeChatGetNormalExchangeGiftDetail:unionid=", AppHtml5InterfaceData.unionid, ",time=", DateTime.Now.ToLongTimeString(), "\r\n"), errorText), "\r\n"));
					return;
				}
			}
			finally
			{
				dbConnection.Close();
			}
			if (message.Length > 0)
			{
				AppInterfaceData.apiStatus = 1;
				AppInterfaceData.info = message;
			}
			// giftInfo is returned even when the balance lookup left a message.
			AppInterfaceData.data = giftInfo;
		}

		/// <summary>
		/// Lists the WX_JFHLGZDY rules active today for a store and public account, with each
		/// rule's items for the member's card type and a balance label and value. The card type's
		/// JFCLFWFS decides which balance is used and how it is named.
		/// </summary>
		public static void WeChatGetExchangeGiftList(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData, storedlist condition)
		{
			string message = string.Empty;
			string errorText = string.Empty;
			AppInterfaceData = new CrmAppInterface();
			AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
			ExchangeGiftList data = new ExchangeGiftList();
			int vipId = 0;
			DbConnection dbConnection = DbConnManager.GetDbConnection("CRMDB");
			DbCommand dbCommand = dbConnection.CreateCommand();
			DbDataReader dbDataReader = null;
			StringBuilder sql = new StringBuilder();
			try
			{
				try
				{
					dbConnection.Open();
				}
				catch (Exception openException)
				{
					message = "微信服务处理出错";
					if (openException as EVVONEX.Pub.MyDbException != null)
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(message, " ", openException.Message);
					}
					else
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(string.Concat(string.Concat(message, " ", openException.Message), " "), dbCommand.CommandText);
					}
					// Errors from this method are logged under the WeChatGetCanExchangeGiftList
					// label, so log searches need that name.
					CrmPubUtils.WriteErrorLog(string.Concat(string.Concat(string.Concat("WeChatGetCanExchangeGiftList:unionid=", AppHtml5InterfaceData.unionid, ",time=", DateTime.Now.ToLongTimeString(), "\r\n"), errorText), "\r\n"));
					return;
				}
				try
				{
					WeChatMemberCardInfo weChatMemberCardInfo = null;
					PromProc.FindVipBaseInformation(out AppInterfaceData, out weChatMemberCardInfo, AppHtml5InterfaceData, dbCommand);
					if (AppInterfaceData.apiStatus > 0)
					{
						return;
					}
					vipId = weChatMemberCardInfo.vipId;
					int vipType = weChatMemberCardInfo.vipType;
					DateTime serverTime = BravaLia.Pub.DbUtils.GetDbServerTime(dbCommand);
					int publicid = AppHtml5InterfaceData.publicid;
					sql.Length = 0;
					// Only rules with a non-null ZXR are listed. The MDID filter is added only for
					// a positive storeId, so 0 or a negative id lists every store.
					sql.Append(" select JLBH from WX_JFHLGZDY where  ZXR IS NOT NULL");
					if (condition.storeId > 0)
					{
						sql.Append(" and MDID =").Append(condition.storeId);
					}
					// Public ids of 9000 or above skip the PUBLICID filter; for example, 9001 sees
					// the rules of every account while 12 sees only its own.
					if (publicid < 9000)
					{
						sql.Append(" and PUBLICID =").Append(publicid);
					}
					sql.Append(" and KSRQ<= ");
					BravaLia.Pub.DbUtils.SpellSqlParameter(dbConnection, sql, "", "KSRQ", "");
					sql.Append(" and JSRQ>= ");
					BravaLia.Pub.DbUtils.SpellSqlParameter(dbConnection, sql, "", "JSRQ", "");
					// Newest rule numbers come first, and the per-rule item lists below keep that
					// order.
					sql.Append(" order by JLBH desc");
					dbCommand.CommandText = sql.ToString();
					CrmPubUtils.WriteDataSQLLog(string.Concat("time=", DateTime.Now.ToLongTimeString(), "\r\n SQL=", dbCommand.CommandText, "\r\n"));
					BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(dbCommand, "KSRQ", (object)serverTime.Date);
					BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(dbCommand, "JSRQ", (object)serverTime.Date);
					dbDataReader = dbCommand.ExecuteReader();
					// Each rule becomes an AppGiftInfoList3 that holds only its billId until the
					// item queries fill its giftList.
					while (dbDataReader.Read())
					{
						if (data.giftListMD == null)
						{
							data.giftListMD = new List<AppGiftInfoList3>();
						}
						AppGiftInfoList3 ruleGiftList = new AppGiftInfoList3();
						ruleGiftList.billId = BravaLia.Pub.DbUtils.GetInt(dbDataReader, 0);
						data.giftListMD.Add(ruleGiftList);
					}
					// A null list means no rule matched, and the caller gets the "not started"
					// message without any balance.
					if (data.giftListMD == null)
					{
						message = "活动暂未开始，敬请期待！";
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						return;
					}
					dbDataReader.Close();
					dbCommand.Parameters.Clear();
					int pointRange = 0;
					int pointType = -1;
					string companyCode = "";
					sql.Length = 0;
					// If the card type has no HYKDEF row, pointRange stays 0 and the group balance
					// branch is used.
					sql.Append("select JFCLFWFS from HYKDEF where HYKTYPE = ").Append(vipType);
					dbCommand.CommandText = sql.ToString();
					CrmPubUtils.WriteDataSQLLog(string.Concat("time=", DateTime.Now.ToLongTimeString(), "\r\n SQL=", dbCommand.CommandText, "\r\n"));
					dbDataReader = dbCommand.ExecuteReader();
					if (dbDataReader.Read())
					{
						pointRange = BravaLia.Pub.DbUtils.GetInt(dbDataReader, 0);
					}
					dbDataReader.Close();
					// JFCLFWFS 0, or a storeId of -1, selects pointType 3 and the group label. A
					// value of 1 selects pointType 4 with a company label, and 2 selects pointType
					// 0 with a store label. Any other value leaves pointType at -1 with no label
					// set here.
					if (pointRange == 0 || condition.storeId == -1)
					{
						data.pointName = "集团可用积分";
						pointType = 3;
					}
					else if (pointRange == 1)
					{
						dbCommand.Parameters.Clear();
						sql.Length = 0;
						// Only the first company mapped to the store and card type is used; its
						// code is needed for the company balance below.
						sql.Append("select A.GXSHMC,A.GXSHDM from GXSHXXDY A,MDDY_GXSH B where A.GXSHDM=B.GXSHDM and B.MDID=").Append(condition.storeId);
						sql.Append(" and B.HYKTYPE =").Append(vipType);
						dbCommand.CommandText = sql.ToString();
						CrmPubUtils.WriteDataSQLLog(string.Concat("time=", DateTime.Now.ToLongTimeString(), "\r\n SQL=", dbCommand.CommandText, "\r\n"));
						dbDataReader = dbCommand.ExecuteReader();
						if (dbDataReader.Read())
						{
							data.pointName = BravaLia.Pub.DbUtils.GetString(dbDataReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
							companyCode = BravaLia.Pub.DbUtils.GetString(dbDataReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
							data.pointName += "可用积分";
						}
						dbDataReader.Close();
						// pointType is 4 even when no mapping row exists, in which case
						// companyCode stays empty.
						pointType = 4;
					}
					else if (pointRange == 2)
					{
						dbCommand.Parameters.Clear();
						sql.Length = 0;
						sql.Append("select MDMC from MDDY where MDID=").Append(condition.storeId);
						dbCommand.CommandText = sql.ToString();
						CrmPubUtils.WriteDataSQLLog(string.Concat("time=", DateTime.Now.ToLongTimeString(), "\r\n SQL=", dbCommand.CommandText, "\r\n"));
						dbDataReader = dbCommand.ExecuteReader();
						if (dbDataReader.Read())
						{
							data.pointName = BravaLia.Pub.DbUtils.GetString(dbDataReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
							data.pointName += "可用积分";
						}
						dbDataReader.Close();
						pointType = 0;
					}
					double point = 0;
					int storeId = condition.storeId;
					// The company balance goes through a separate call keyed by companyCode. Every
					// other pointType, including -1, uses GetMemberValidCent with the requested
					// storeId rather than the configured one.
					if (pointType != 4)
					{
						PromProc.GetMemberValidCent(out message, pointType, storeId, dbCommand, vipId, out point);
					}
					else
					{
						point = PromProc.GetMemberComponyValidCent(out message, dbCommand, vipId, companyCode, vipType);
					}
					data.point = point;
					// One item query runs per listed rule, so N rules cost N extra round trips.
					for (int index = 0; index < data.giftListMD.Count; index++)
					{
						sql.Length = 0;
						sql.Append("select a.BMQID,b.BMQMC,b.PIC,a.JF from WX_JFHLGZDYITEM a,BMQDEF b where a.BMQID = b.BMQID ");
						// Items are limited to the member's card type, so a rule with no items for
						// that type keeps a null giftList.
						sql.Append(" and a.HYKTYPE = ").Append(vipType);
						sql.Append(" and a.JLBH=").Append(data.giftListMD[index].billId);
						sql.Append(" order by a.BMQID ");
						dbCommand.CommandText = sql.ToString();
						CrmPubUtils.WriteDataSQLLog(string.Concat("time=", DateTime.Now.ToLongTimeString(), "\r\n SQL=", dbCommand.CommandText, "\r\n"));
						dbDataReader = dbCommand.ExecuteReader();
						while (dbDataReader.Read())
						{
							if (data.giftListMD[index].giftList == null)
							{
								data.giftListMD[index].giftList = new List<AppGiftInfo2>();
							}
							AppGiftInfo2 appGiftInfo2 = new AppGiftInfo2();
							data.giftListMD[index].giftList.Add(appGiftInfo2);
							appGiftInfo2.giftId = BravaLia.Pub.DbUtils.GetInt(dbDataReader, 0);
							// BMQMC supplies the display name, PIC the image and JF the point
							// price of each item.
							appGiftInfo2.giftFullName = BravaLia.Pub.DbUtils.GetString(dbDataReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
							appGiftInfo2.imageUrl = BravaLia.Pub.DbUtils.GetString(dbDataReader, 2);
							appGiftInfo2.ExchangeCent = BravaLia.Pub.DbUtils.GetDouble(dbDataReader, 3);
						}
						dbDataReader.Close();
						dbCommand.Parameters.Clear();
					}
				}
				catch (Exception processException)
				{
					message = "微信服务处理出错";
					if (processException as EVVONEX.Pub.MyDbException != null)
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(message, " ", processException.Message);
					}
					else
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(string.Concat(string.Concat(message, " ", processException.Message), " "), dbCommand.CommandText);
					}
					CrmPubUtils.WriteErrorLog(string.Concat(string.Concat(string.Concat("WeChatGetCanExchangeGiftList:unionid=", AppHtml5InterfaceData.unionid, ",time=", DateTime.Now.ToLongTimeString(), "\r\n"), errorText), "\r\n"));
					return;
				}
			}
			finally
			{
				dbConnection.Close();
			}
			if (message.Length > 0)
			{
				AppInterfaceData.apiStatus = 1;
				AppInterfaceData.info = message;
			}
			AppInterfaceData.data = data;
		}

		/// <summary>
		/// Returns one BMQDEF item under a rule for the member's card type, after checking that the
		/// rule is active today. It also returns the member's balance, looked up with method 0 and
		/// the configured store.
		/// </summary>
		public static void WeChatGetExchangeGiftDetail(out CrmAppInterface AppInterfaceData, WeChatGetNormalGiftDetail condition, AppHtml5Interface AppHtml5InterfaceData)
		{
			string message = string.Empty;
			string errorText = string.Empty;
			AppInterfaceData = new CrmAppInterface();
			AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
			AppGiftInfo2 giftInfo = new AppGiftInfo2();
			int vipId = 0;
			DbConnection dbConnection = DbConnManager.GetDbConnection("CRMDB");
			DbCommand dbCommand = dbConnection.CreateCommand();
			DbDataReader dbDataReader = null;
			StringBuilder sql = new StringBuilder();
			try
			{
				try
				{
					dbConnection.Open();
				}
				catch (Exception openException)
				{
					message = "微信服务处理出错";
					if (openException as EVVONEX.Pub.MyDbException != null)
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(message, " ", openException.Message);
					}
					else
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(string.Concat(string.Concat(message, " ", openException.Message), " "), dbCommand.CommandText);
					}
					CrmPubUtils.WriteErrorLog(string.Concat(string.Concat(string.Concat("WeChatGetExchangeGiftDetail:unionid=", AppHtml5InterfaceData.unionid, ",time=", DateTime.Now.ToLongTimeString(), "\r\n"), errorText), "\r\n"));
					return;
				}
				try
				{
					WeChatMemberCardInfo weChatMemberCardInfo = null;
					PromProc.FindVipBaseInformation(out AppInterfaceData, out weChatMemberCardInfo, AppHtml5InterfaceData, dbCommand);
					if (AppInterfaceData.apiStatus > 0)
					{
						return;
					}
					vipId = weChatMemberCardInfo.vipId;
					int vipType = weChatMemberCardInfo.vipType;
					int billId = condition.billId;
					int giftId = condition.giftId;
					DateTime serverTime = BravaLia.Pub.DbUtils.GetDbServerTime(dbCommand);
					DateTime prizeValidDate = DateTime.MinValue;
					int fixMethod = 0;
					sql.Length = 0;
					// The rule is fetched by JLBH alone. Unlike the list query, no ZXR condition
					// applies here, so a rule missing from the list can still be shown by number.
					sql.Append("select JLBH,KSRQ,JSRQ from WX_JFHLGZDY where  JLBH = ").Append(billId);
					dbCommand.CommandText = sql.ToString();
					CrmPubUtils.WriteDataSQLLog(string.Concat("time=", DateTime.Now.ToLongTimeString(), "\r\n SQL=", dbCommand.CommandText, "\r\n"));
					dbDataReader = dbCommand.ExecuteReader();
					if (dbDataReader.Read())
					{
						DateTime beginDate = BravaLia.Pub.DbUtils.GetDateTime(dbDataReader, 1);
						DateTime endDate = BravaLia.Pub.DbUtils.GetDateTime(dbDataReader, 2);
						if (beginDate > serverTime.Date)
						{
							message = "活动暂未开始，敬请期待！";
							AppInterfaceData.apiStatus = 1;
							AppInterfaceData.info = message;
							return;
						}
						else if (endDate < serverTime.Date)
						{
							message = "活动已结束！敬请期待下次活动！";
							AppInterfaceData.apiStatus = 1;
							AppInterfaceData.info = message;
							return;
						}
					}
					else
					{
						message = "活动暂未开始，敬请期待！";
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						return;
					}
					dbDataReader.Close();
					dbCommand.Parameters.Clear();
					giftInfo.fixMethod = fixMethod;
					giftInfo.prizeValidDate = prizeValidDate;
					double currentPoint = 0;
					int storeId = CrmAppServerPlatform.Config.storeId;
					PromProc.GetMemberValidCent(out message, giftInfo.fixMethod, storeId, dbCommand, vipId, out currentPoint);
					giftInfo.currentPoint = currentPoint;
					sql.Length = 0;
					// The item must match the gift id, the rule and the card type together;
					// otherwise giftInfo keeps its defaults.
					sql.Append("select a.BMQID,b.BMQMC,b.LOGO,a.JF,b.PIC,b.SYSM from WX_JFHLGZDYITEM a,BMQDEF B where 1=1 ");
					sql.Append(" and a.BMQID=").Append(giftId);
					sql.Append(" and a.JLBH=").Append(billId);
					sql.Append(" and a.HYKTYPE=").Append(vipType);
					sql.Append(" and a.BMQID = b.BMQID");
					dbCommand.CommandText = sql.ToString();
					CrmPubUtils.WriteDataSQLLog(string.Concat("time=", DateTime.Now.ToLongTimeString(), "\r\n SQL=", dbCommand.CommandText, "\r\n"));
					dbDataReader = dbCommand.ExecuteReader();
					if (dbDataReader.Read())
					{
						giftInfo.giftId = BravaLia.Pub.DbUtils.GetInt(dbDataReader, 0);
						giftInfo.giftFullName = BravaLia.Pub.DbUtils.GetString(dbDataReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
						// Here the image comes from LOGO, while the list method uses PIC, and
						// giftBrief is read from SYSM in the sixth column.
						giftInfo.imageUrl = BravaLia.Pub.DbUtils.GetString(dbDataReader, 2);
						giftInfo.ExchangeCent = BravaLia.Pub.DbUtils.GetDouble(dbDataReader, 3);
						giftInfo.giftBrief = BravaLia.Pub.DbUtils.GetString(dbDataReader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
					}
					dbDataReader.Close();
					dbCommand.Parameters.Clear();
				}
				catch (Exception processException)
				{
					message = "微信服务处理出错";
					if (processException as EVVONEX.Pub.MyDbException != null)
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(message, " ", processException.Message);
					}
					else
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(string.Concat(string.Concat(message, " ", processException.Message), " "), dbCommand.CommandText);
					}
					CrmPubUtils.WriteErrorLog(string.Concat(string.Concat(string.Concat("WeChatGetExchangeGiftDetail:unionid=", AppHtml5InterfaceData.unionid, ",time=", DateTime.Now.ToLongTimeString(), "\r\n"), errorText), "\r\n"));
					return;
				}
			}
			finally
			{
				dbConnection.Close();
			}
			if (message.Length > 0)
			{
				AppInterfaceData.apiStatus = 1;
				AppInterfaceData.info = message;
			}
			AppInterfaceData.data = giftInfo;
		}

		/// <summary>
		/// Exchanges points for one BMQDEF item under a rule. The rule and limits are resolved
		/// through PromRuleSearcher and PromProc. Inside one transaction it then inserts an LX=3
		/// WX_JFFLJL record, posts the point change, and creates a single YHQCODE coupon whose code
		/// is returned as data.
		/// </summary>
		public static void WeChatSubmitExchangeGift(out CrmAppInterface AppInterfaceData, WeChatNormalExchangeGift submitData, AppHtml5Interface AppHtml5InterfaceData)
		{
			string message = string.Empty;
			string errorText = string.Empty;
			AppInterfaceData = new CrmAppInterface();
			AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
			int vipId = 0;
			DbConnection dbConnection = DbConnManager.GetDbConnection("CRMDB");
			DbCommand dbCommand = dbConnection.CreateCommand();
			DbDataReader dbDataReader = null;
			StringBuilder sql = new StringBuilder();
			try
			{
				try
				{
					dbConnection.Open();
				}
				catch (Exception openException)
				{
					message = "微信服务处理出错";
					if (openException as EVVONEX.Pub.MyDbException != null)
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(message, " ", openException.Message);
					}
					else
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(string.Concat(string.Concat(message, " ", openException.Message), " "), dbCommand.CommandText);
					}
					// Errors from this method are logged under the WeChatSubmitNormalExchangeGift
					// label.
					CrmPubUtils.WriteErrorLog(string.Concat(string.Concat(string.Concat("WeChatSubmitNormalExchangeGift:unionid=", AppHtml5InterfaceData.unionid, ",time=", DateTime.Now.ToLongTimeString(), "\r\n"), errorText), "\r\n"));
					return;
				}
				try
				{
					WeChatMemberCardInfo weChatMemberCardInfo = null;
					PromProc.FindVipBaseInformation(out AppInterfaceData, out weChatMemberCardInfo, AppHtml5InterfaceData, dbCommand);
					if (AppInterfaceData.apiStatus <= 0)
					{
						int vipType = weChatMemberCardInfo.vipType;
						vipId = weChatMemberCardInfo.vipId;
						string cardCode = weChatMemberCardInfo.cardCode;
						int storeId = CrmAppServerPlatform.Config.storeId;
						string unionid = AppHtml5InterfaceData.unionid;
						string openid = AppHtml5InterfaceData.openid;
						int publicid = AppHtml5InterfaceData.publicid;
						int billId = submitData.billId;
						int pointType = 0;
						dbCommand.Parameters.Clear();
						int pointRange = 0;
						sql.Length = 0;
						sql.Append("select JFCLFWFS from HYKDEF where HYKTYPE = ").Append(vipType);
						dbCommand.CommandText = sql.ToString();
						CrmPubUtils.WriteDataSQLLog(string.Concat("time=", DateTime.Now.ToLongTimeString(), "\r\n SQL=", dbCommand.CommandText, "\r\n"));
						dbDataReader = dbCommand.ExecuteReader();
						if (dbDataReader.Read())
						{
							pointRange = BravaLia.Pub.DbUtils.GetInt(dbDataReader, 0);
						}
						dbDataReader.Close();
						// The mapping is the same as in the list method: 0 gives pointType 3, 1
						// gives 4, and 2 gives 0. Other values leave pointType at 0, and no
						// storeId override exists here.
						if (pointRange == 0)
						{
							pointType = 3;
						}
						if (pointRange == 1)
						{
							pointType = 4;
						}
						if (pointRange == 2)
						{
							pointType = 0;
						}
						DateTime serverTime = BravaLia.Pub.DbUtils.GetDbServerTime(dbCommand);
						BravaLia.Crm.AppRule.WeChatGiftRuleItem weChatGiftRuleItem = new BravaLia.Crm.AppRule.WeChatGiftRuleItem();
						// A false result returns the searcher's own message. A true result without
						// a rule item gets the "no rule" message instead.
						bool ruleFound = PromRuleSearcher.LookupPromGiftRuleBMQ(out message, out weChatGiftRuleItem, dbCommand, submitData.billId, vipType, submitData.giftId, serverTime, AppHtml5InterfaceData.m_authId);
						if (!ruleFound)
						{
							AppInterfaceData.apiStatus = 1;
							AppInterfaceData.info = message;
							return;
						}
						else if (weChatGiftRuleItem == null)
						{
							message = "没有活动规则！";
							AppInterfaceData.apiStatus = 1;
							AppInterfaceData.info = message;
							return;
						}
						// From here on the rule's store replaces the configured one, in the
						// WX_JFFLJL record, the point change and the coupon's MDID_FQ.
						storeId = weChatGiftRuleItem.storId;
						// Each submit exchanges exactly one item, whatever the request contains.
						weChatGiftRuleItem.GiftNumber = 1;
						dbCommand.Parameters.Clear();
						// The limit is checked before the transaction and confirmed again inside
						// it through WeChatConformGiftLimit.
						bool withinLimit = PromProc.WeChatCheckGiftLimit(out message, dbCommand, vipId, vipType, submitData.billId, serverTime, weChatGiftRuleItem);
						if (!withinLimit)
						{
							AppInterfaceData.apiStatus = 1;
							AppInterfaceData.info = message;
							return;
						}
						int giftId = submitData.giftId;
						double exchangeCent = 0;
						// The price comes from the rule item, not from the request.
						exchangeCent = weChatGiftRuleItem.exchangeCent;
						dbCommand.Parameters.Clear();
						// If the limit check passed but still set a message, the transaction block
						// is skipped and the check after finally marks the call failed.
						if (message.Length == 0)
						{
							int recordSeq = SeqGenerator.GetSeq("CRMDB", "WX_JFFLJL", 1);
							DbTransaction dbTransaction = dbConnection.BeginTransaction();
							try
							{
								dbCommand.Transaction = dbTransaction;
								bool limitConfirmed = false;
								dbCommand.Parameters.Clear();
								// A false result skips the insert and the coupon. The
								// commit-or-rollback below then depends only on the message this
								// call set.
								limitConfirmed = PromProc.WeChatConformGiftLimit(out message, dbCommand, serverTime, weChatGiftRuleItem, vipId, vipType, submitData.billId);
								if (limitConfirmed)
								{
									dbCommand.Parameters.Clear();
									sql.Length = 0;
									// Unlike the normal submit, this record has LX=3, a fixed LPSL
									// of 1, and no LJYXQ column.
									sql.Append(" insert into WX_JFFLJL(JYBH,UNIONID,OPENID,PUBLICID,HYID,HYKTYPE,MDID,GZJLBH,DHJF,DJSJ,LX,LPID,LPSL,STATUS)");
									sql.Append(" values(").Append(recordSeq);
									sql.Append(",'").Append((unionid ?? string.Empty).Replace("'", "''")).Append("'");
									sql.Append(",'").Append((openid ?? string.Empty).Replace("'", "''")).Append("'");
									sql.Append(",").Append(publicid);
									sql.Append(",").Append(vipId);
									sql.Append(",").Append(vipType);
									sql.Append(",").Append(storeId);
									sql.Append(",").Append(submitData.billId);
									sql.Append(",").Append(exchangeCent);
									BravaLia.Pub.DbUtils.SpellSqlParameter(dbConnection, sql, ",", "DJSJ", "");
									sql.Append(",").Append(3);
									sql.Append(",").Append(submitData.giftId);
									sql.Append(",").Append(1);
									sql.Append(",").Append(0);
									sql.Append(")");
									dbCommand.CommandText = sql.ToString();
									CrmPubUtils.WriteDataSQLLog(string.Concat("time=", DateTime.Now.ToLongTimeString(), "\r\n SQL=", dbCommand.CommandText, "\r\n"));
									BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(dbCommand, "DJSJ", (object)serverTime);
									dbCommand.ExecuteNonQuery();

									WeChatChangeAccoutParameters weChatChangeAccoutParameter = new WeChatChangeAccoutParameters()
									{
										billId = recordSeq,
										storeId = storeId,
										serverTime = serverTime,
										vipId = vipId,
										vipType = vipType,
										WeChatType = 7,
										note = "微信积分兑换礼品券",
										pointType = pointType,
										cardCode = cardCode,
										crmType = CrmPubUtils.crmType.JFBDD
									};
									// couponMoney is the negated price, as in the normal submit,
									// with jflxid set explicitly to 0.
									WeiXinOpenCardRuleBillItem weiXinOpenCardRuleBillItem = new WeiXinOpenCardRuleBillItem()
									{
										couponMoney = -exchangeCent,
										giftType = 2,
										giftId = submitData.giftId,
										vipType = vipType,
										jflxid = 0
									};
									WeChatBillPrimaryKey weChatBillPrimaryKey = new WeChatBillPrimaryKey();
									PromProc.GetPromPrimaryKey(weiXinOpenCardRuleBillItem, out weChatBillPrimaryKey);
									PromProc.SetPromGift(out message, dbCommand, weiXinOpenCardRuleBillItem, weChatBillPrimaryKey, weChatChangeAccoutParameter);
									string couponCode = string.Empty;
									// The coupon is created only when SetPromGift reported no
									// problem, so a failed point posting leaves couponCode empty
									// and the transaction is rolled back.
									if (message.Length == 0)
									{
										int couponTypeId = 0;
										dbCommand.Parameters.Clear();
										sql.Length = 0;
										// The item's YHQID names the coupon type; if no row is
										// found, couponTypeId stays 0.
										sql.Append("select a.YHQID from BMQDEF a ");
										sql.Append(" where a.BMQID = ").Append(giftId);
										dbCommand.CommandText = sql.ToString();
										CrmPubUtils.WriteDataSQLLog(string.Concat("time=", DateTime.Now.ToLongTimeString(), "\r\n SQL=", dbCommand.CommandText, "\r\n"));
										dbDataReader = dbCommand.ExecuteReader();
										if (dbDataReader.Read())
										{
											couponTypeId = BravaLia.Pub.DbUtils.GetInt(dbDataReader, 0);
										}
										dbDataReader.Close();
										WeChatCodeCoupon weChatCodeCoupon = null;
										sql.Length = 0;
										// The coupon definition supplies the name, the total code
										// length and the prefix and suffix; weChatCodeCoupon is
										// only created when this row exists.
										sql.Append("select a.YHQMC,a.ISCODED,a.CODELEN,a.CODEPRE,a.CODESUF from YHQDEF a ");
										sql.Append(" where a.YHQID = ").Append(couponTypeId);
										dbCommand.CommandText = sql.ToString();
										CrmPubUtils.WriteDataSQLLog(string.Concat("time=", DateTime.Now.ToLongTimeString(), "\r\n SQL=", dbCommand.CommandText, "\r\n"));
										dbDataReader = dbCommand.ExecuteReader();
										if (dbDataReader.Read())
										{
											weChatCodeCoupon = new WeChatCodeCoupon();
											weChatCodeCoupon.CouponType = couponTypeId;
											weChatCodeCoupon.CouponTypeName = BravaLia.Pub.DbUtils.GetString(dbDataReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
											weChatCodeCoupon.CodeLength = BravaLia.Pub.DbUtils.GetInt(dbDataReader, 2);
											weChatCodeCoupon.CodePrefix = BravaLia.Pub.DbUtils.GetString(dbDataReader, 3);
											weChatCodeCoupon.CodeSuffix = BravaLia.Pub.DbUtils.GetString(dbDataReader, 4);
											// The coupon's face value is the item's point price,
											// stored as YHQMZ with two decimals.
											weChatCodeCoupon.Balance = exchangeCent;
										}
										dbDataReader.Close();
										int seq = SeqGenerator.GetSeqYHQCODE("CRMDB", 1);
										using (RandomNumberGenerator random = RandomNumberGenerator.Create())
										{
											// The loop runs once with i = 0, so the sequence part
											// is seq itself and codes[0] is the only code.
											for (int i = 0; i < 1; i++)
											{
												// The number of digits for the sequence is
												// CodeLength minus the prefix and suffix lengths
												// minus 2 for the random part, with a minimum of 6.
												// For example, a CodeLength of 16 with prefix "A"
												// and an empty suffix gives 13 digits.
												int codeLength = weChatCodeCoupon.CodeLength - weChatCodeCoupon.CodePrefix.Length - weChatCodeCoupon.CodeSuffix.Length - 2;
												if (codeLength < 6)
												{
													codeLength = 6;
												}
												byte[] randomBytes = new byte[4];
												random.GetBytes(randomBytes);
												// The four random bytes are reduced modulo 99, so
												// the random part is between 0 and 98.
												int randomPart = (int)(BitConverter.ToUInt32(randomBytes, 0) % 99);
												// The code is the prefix, then seq zero-padded to
												// codeLength digits, then the random part padded to
												// two digits, then the suffix. For example, prefix
												// "A", 13 digits, seq 42 and random 7 give
												// "A000000000004207".
												string code = string.Format(string.Concat("{0}{1:D", codeLength.ToString(), "}{2:D2}{3}"), new object[] { weChatCodeCoupon.CodePrefix, seq - i, randomPart, weChatCodeCoupon.CodeSuffix });
												weChatCodeCoupon.codes.Add(code);
											}
										}
										couponCode = weChatCodeCoupon.codes[0];
										sql.Length = 0;
										// The coupon row records the code, its type, face value,
										// issuing store, member, BMQID, rule number and unionid.
										sql.Append("insert into YHQCODE(YHQCODE,YHQID,YHQMZ,BEGINDATE,ENDDATE,CXID,MDID_FQ,FQSJ,STATUS,HYID,BMQID,BMQFFDH,BMQFFGZID,UNIONID) ");
										sql.Append("  values('").Append(weChatCodeCoupon.codes[0]);
										sql.Append("',").Append(weChatCodeCoupon.CouponType);
										sql.Append(",").Append(weChatCodeCoupon.Balance.ToString("f2"));
										// BEGINDATE, ENDDATE and FQSJ are placeholders, bound
										// below to DateTime.MinValue, DateTime.MaxValue and the
										// server time.
										BravaLia.Pub.DbUtils.SpellSqlParameter(dbConnection, sql, ",", "BEGINDATE", "");
										BravaLia.Pub.DbUtils.SpellSqlParameter(dbConnection, sql, ",", "ENDDATE", "");
										sql.Append(",").Append(0);
										sql.Append(",").Append(storeId);
										BravaLia.Pub.DbUtils.SpellSqlParameter(dbConnection, sql, ",", "FQSJ", "");
										// STATUS is written as 1, CXID as 0 and BMQFFGZID as 0.
										sql.Append(",1");
										sql.Append(",").Append(vipId);
										sql.Append(",").Append(giftId);
										sql.Append(",").Append(billId);
										sql.Append(",").Append(0);
										sql.Append(",'").Append((unionid ?? string.Empty).Replace("'", "''")).Append("'");
										sql.Append(")");
										dbCommand.CommandText = sql.ToString();
										CrmPubUtils.WriteDataSQLLog(string.Concat("time=", DateTime.Now.ToLongTimeString(), "\r\n SQL=", dbCommand.CommandText, "\r\n"));
										BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(dbCommand, "BEGINDATE", (object)DateTime.MinValue);
										BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(dbCommand, "ENDDATE", (object)DateTime.MaxValue);
										BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(dbCommand, "FQSJ", (object)serverTime);
										dbCommand.ExecuteNonQuery();
										// The coupon insert is the last statement in the
										// transaction.
										dbCommand.Parameters.Clear();
									}
									// On success the client receives the new coupon code. If the
									// coupon branch was skipped, the data is an empty string and
									// the check after finally supplies the failure status.
									AppInterfaceData.apiStatus = 0;
									AppInterfaceData.data = couponCode;
								}
								// An empty message commits the record, the point change and the
								// coupon together; any message rolls back all of them.
								if (message.Length <= 0)
								{
									dbTransaction.Commit();
								}
								else
								{
									dbTransaction.Rollback();
								}
							}
							catch (Exception transactionException)
							{
								dbTransaction.Rollback();
								message = "微信服务处理出错";
								if (transactionException as EVVONEX.Pub.MyDbException != null)
								{
									AppInterfaceData.apiStatus = 1;
									AppInterfaceData.info = message;
									errorText = string.Concat(message, " ", transactionException.Message);
								}
								else
								{
									AppInterfaceData.apiStatus = 1;
									AppInterfaceData.info = message;
									errorText = string.Concat(string.Concat(string.Concat(message, " ", transactionException.Message), " "), dbCommand.CommandText);
								}
								CrmPubUtils.WriteErrorLog(string.Concat(string.Concat(string.Concat("WeChatSubmitNormalExchangeGift:unionid=", AppHtml5InterfaceData.unionid, ",time=", DateTime.Now.ToLongTimeString(), "\r\n"), errorText), "\r\n"));
								return;
							}
						}
					}
				}
				catch (Exception processException)
				{
					message = "微信服务处理出错";
					if (processException as EVVONEX.Pub.MyDbException != null)
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(message, " ", processException.Message);
					}
					else
					{
						AppInterfaceData.apiStatus = 1;
						AppInterfaceData.info = message;
						errorText = string.Concat(string.Concat(string.Concat(message, " ", processException.Message), " "), dbCommand.CommandText);
					}
					CrmPubUtils.WriteErrorLog(string.Concat(string.Concat(string.Concat("WeChatSubmitNormalExchangeGift:unionid=", AppHtml5InterfaceData.unionid, ",time=", DateTime.Now.ToLongTimeString(), "\r\n"), errorText), "\r\n"));
					return;
				}
			}
			finally
			{
				dbConnection.Close();
			}
			// A message from the rule search, limit checks or SetPromGift that did not already
			// return is turned into apiStatus 1 here.
			if (message.Length > 0)
			{
				AppInterfaceData.apiStatus = 1;
				AppInterfaceData.info = message;
			}
		}
	}
}
