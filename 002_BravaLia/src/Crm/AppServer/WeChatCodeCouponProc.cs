/*
 * Serves the member-facing coupon endpoints of the coupon center. They list the claimable coupon
 * and gift-package rules with their issued counts, claim state and eligibility, show one rule's
 * detail, and claim a coupon or gift package. They also list a member's coupon account split into
 * valid and expired entries, build QR payloads for a coupon, and rewrite an encrypted balance
 * record. Each public method creates a CrmAppInterface response and opens a "CRMDB" connection.
 * Most of them resolve the member through PromProc.FindVipBaseInformation before querying, fill
 * the response's data, and close the connection in a finally block. Failures set apiStatus to 1,
 * put a generic message in info and write an error log.
 */
#region

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using EVVONEX.Pub;
using BravaLia.Pub;

#endregion

namespace BravaLia.Crm.AppServer
{
    public class WeChatCodeCouponProc
    {
        /// <summary>
        /// Returns whole seconds elapsed between the Unix epoch, taken in local time, and the given
        /// time. Both sides of the subtraction share the same epoch value, so callers that subtract
        /// two results get a plain difference in seconds. For example, an end date two hours after
        /// the server time yields a difference of 7200.
        /// </summary>
        private static int ConvertDateTimeInt(DateTime time)
        {
            // new DateTime(1970, 1, 1) has an unspecified Kind, which TimeZone.ToLocalTime treats
            // as UTC and shifts into the server's local zone, so the epoch matches local DateTime
            // values.
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(
                new DateTime(1970, 1, 1));
            // The cast to int drops any fractional second, so a span of 59.9 seconds becomes 59.
            return (int) (time - startTime).TotalSeconds;
        }

        /// <summary>
        /// 领券中心规则
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="brandId"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetOfferCodeCouponRule(out CrmAppInterface AppInterfaceData, int brandId,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // strMsg carries both error text and messages returned by the limit checks, and
            // decides at the end whether sysStatus is set.
            string strMsg = string.Empty;
            string logMsg = string.Empty;

            AppInterfaceData = new CrmAppInterface();

            // Other timestamp helpers are used here rather than the private ConvertDateTimeInt
            // above, and the response is replaced later by FindVipBaseInformation's out argument.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatCodeCouponRuleList offerCodeCouponRuleListData = new WeChatCodeCouponRuleList();

            // The connection is opened in its own try so that an open failure returns before the
            // main try block, whose finally closes the connection.
            DbConnection con = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = con.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                con.Open();
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                // Database exceptions log only their message, while any other exception also logs
                // cmd.CommandText so the failing SQL can be found in the error log.
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }

                // The log line starts with the method name and the caller's unionid so entries can
                // be traced back to one request.
                CrmPubUtils.WriteErrorLog("WeChatGetOfferCodeCouponRule:unionid=" + AppHtml5InterfaceData.unionid +
                                          ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");
                return;
            }

            try
            {
                int vipId = 0;
                int vipType = 0;
                WeChatMemberCardInfo memberCardInfo = null;
                // FindVipBaseInformation assigns the out response itself, so whatever was set on
                // the earlier response object does not survive unless that call sets it again. A
                // positive apiStatus stops here, and the finally block still closes the
                // connection.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;
                vipId = memberCardInfo.vipId;
                vipType = memberCardInfo.vipType;

                // The database server's clock, not the application server's, is the reference for
                // the countdowns and limit checks below.
                DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                int publicId = AppHtml5InterfaceData.publicid;
                string unionId = AppHtml5InterfaceData.unionid;
                string openId = AppHtml5InterfaceData.openid;
                // The default store found for this public account and unionid scopes every
                // issued-count and claim-record query below through MDID.
                int mdid = CrmPubUtils.GetDefaultStore(cmd, publicId, unionId, con);
                // A single conditionData instance is reused for every item; each assignment below
                // overwrites the value left by the previous item.
                WeChatReceiveCodeCouponInfo conditionData = new WeChatReceiveCodeCouponInfo();
                offerCodeCouponRuleListData.offerCodeCouponList = new List<WeChatCodeCouponRule>();
                // Fills the list in place with the active rules for this brand, public account,
                // store and server time; every later query reuses the same command and connection.
                PromRuleSearcher.LookupCodeCouponRule(offerCodeCouponRuleListData.offerCodeCouponList, cmd, serverTime,
                    publicId, brandId, con, mdid, AppHtml5InterfaceData.m_authId);
                // An empty rule list is reported as an API error with the "no rules" message
                // rather than returned as an empty data list.
                if (offerCodeCouponRuleListData.offerCodeCouponList.Count > 0)
                {
                    foreach (var offerCodeCouponRule in offerCodeCouponRuleListData.offerCodeCouponList)
                    {
                        #region 优惠券券规则正向请求

                        // A rule with no coupon items skips this block and goes straight to its
                        // gift-package items.
                        if (offerCodeCouponRule.ruleItems != null)
                        {
                            for (int i = 0; i < offerCodeCouponRule.ruleItems.Count; i++)
                            {
                                // endTime is the number of seconds left until the item's end date.
                                // An end date one day after serverTime gives 86400, and a past end
                                // date gives a negative number.
                                offerCodeCouponRule.ruleItems[i].endTime =
                                    ConvertDateTimeInt(offerCodeCouponRule.ruleItems[i].endDate) -
                                    ConvertDateTimeInt(serverTime);
                                // The command and the string builder are shared by every query in
                                // the loop, so both are cleared before each new statement is
                                // built.
                                cmd.Parameters.Clear();
                                sql.Length = 0;
                                // Reads the issued quantity from WX_BMQFFXZ for this promotion,
                                // coupon, issuing rule, face value, public account and store.
                                sql.Append("select YFFSL from WX_BMQFFXZ where CXID = ").Append(offerCodeCouponRule.promId);
                                sql.Append(" and BMQID = ").Append(offerCodeCouponRule.ruleItems[i].codeCouponId);
                                sql.Append(" and BMQFFGZID = ").Append(offerCodeCouponRule.ruleItems[i].ruleId);
                                // round(MZJE - faceValue, 2) = 0 matches face values that agree to
                                // two decimals. For example, MZJE 50.00 against a faceValue of
                                // 49.999 leaves 0.001, which rounds to 0 and matches.
                                sql.Append(" and round(MZJE - ").Append(offerCodeCouponRule.ruleItems[i].faceValue)
                                    .Append(",2) = 0 ");
                                sql.Append(" and PUBLICID=").Append(publicId);
                                sql.Append(" and MDID=").Append(mdid);
                                cmd.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() +
                                                            "\r\n SQL=" + cmd.CommandText + "\r\n");
                                reader = cmd.ExecuteReader();
                                // usedNumber changes only when a row exists; with no row it keeps
                                // whatever value the rule lookup already gave it.
                                if (reader.Read())
                                {
                                    offerCodeCouponRule.ruleItems[i].usedNumber = DbUtils.GetInt(reader, 0);
                                }

                                // The reader has to be closed before the same command runs another
                                // statement on this connection.
                                reader.Close();
                                cmd.Parameters.Clear();

                                #region 查询优惠券领取状态

                                // status starts at 0 (not claimed) and becomes 1 only when this
                                // member has a claim record for this item at this store.
                                offerCodeCouponRule.ruleItems[i].status = 0;
                                sql.Length = 0;
                                sql.Append("select 1 from BMQ_LQJL a,BMQ_LQJLITEM b where a.JLBH = b.JLBH and a.CXID = ").Append(
                                    offerCodeCouponRule.promId);
                                sql.Append(" and a.BMQID = ").Append(offerCodeCouponRule.ruleItems[i].codeCouponId);
                                sql.Append(" and b.BMQFFGZID = ").Append(offerCodeCouponRule.ruleItems[i].ruleId);
                                sql.Append(" and b.HYID = ").Append(vipId);
                                sql.Append(" and b.PUBLICID=").Append(publicId);
                                // The unionid is the only value bound as a parameter;
                                // SpellSqlParameter returns the placeholder text in the syntax
                                // that the connection's database uses.
                                sql.Append(" and b.UNIONID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                                sql.Append(" and a.MDID=").Append(mdid);
                                cmd.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() +
                                                            "\r\n SQL=" + cmd.CommandText + "\r\n");
                                // The parameter is added after CommandText is set and before
                                // execution, and a null unionid is bound as an empty string.
                                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionId ?? string.Empty);
                                reader = cmd.ExecuteReader();
                                if (reader.Read())
                                {
                                    offerCodeCouponRule.ruleItems[i].status = 1;
                                }

                                reader.Close();
                                cmd.Parameters.Clear();

                                #endregion

                                #region 领取条件检验

                                // Copies the item's identifiers, face value, four claim limits and
                                // their prompt texts into conditionData, which is the input of the
                                // limit check.
                                conditionData.billId = offerCodeCouponRule.ruleItems[i].billId;
                                conditionData.ruleId = offerCodeCouponRule.ruleItems[i].ruleId;
                                conditionData.codeCouponId = offerCodeCouponRule.ruleItems[i].codeCouponId;
                                conditionData.promId = offerCodeCouponRule.promId;
                                conditionData.faceValue = offerCodeCouponRule.ruleItems[i].faceValue;
                                conditionData.limitNumber = offerCodeCouponRule.ruleItems[i].limitNumber;
                                conditionData.limitNumberOfEveryDay = offerCodeCouponRule.ruleItems[i].limitNumberOfEveryDay;
                                conditionData.limitNumberOfSingleMember =
                                    offerCodeCouponRule.ruleItems[i].limitNumberOfSingleMember;
                                conditionData.limitNumberOfSingleMemberEveryDay =
                                    offerCodeCouponRule.ruleItems[i].limitNumberOfSingleMemberEveryDay;
                                conditionData.promptOfAllLimit = offerCodeCouponRule.ruleItems[i].promptOfAllLimit;
                                conditionData.promptOfEveryDayLimit =
                                    offerCodeCouponRule.ruleItems[i].promptOfEveryDayLimit;
                                conditionData.promptOfSingleMemberLimit =
                                    offerCodeCouponRule.ruleItems[i].promptOfSingleMemberLimit;
                                conditionData.promptOfSingleMemberEveryDayLimit =
                                    offerCodeCouponRule.ruleItems[i].promptOfSingleMemberEveryDayLimit;
                                // Asks whether a quantity of 1 could still be claimed under the
                                // total, daily, per-member and per-member-daily limits; canReceive
                                // becomes 0 or 1 from the result. The call also overwrites strMsg
                                // with its message.
                                if (!PromProc.checkCodeCouponLimit(out strMsg, cmd, vipId, 1, serverTime, conditionData,
                                    publicId, openId, unionId, con, mdid))
                                {
                                    offerCodeCouponRule.ruleItems[i].canReceive = 0;
                                }
                                else
                                    offerCodeCouponRule.ruleItems[i].canReceive = 1;

                                #endregion
                            }
                        }

                        #endregion

                        #region 礼包券规则正向请求

                        // The gift-package block follows the coupon block step for step, but it
                        // queries the _LB tables keyed by LBID and calls the gift-package limit
                        // check.
                        if (offerCodeCouponRule.LBItems != null)
                        {
                            for (int i = 0; i < offerCodeCouponRule.LBItems.Count; i++)
                            {
                                offerCodeCouponRule.LBItems[i].endTime =
                                    ConvertDateTimeInt(offerCodeCouponRule.LBItems[i].endDate) -
                                    ConvertDateTimeInt(serverTime);
                                cmd.Parameters.Clear();
                                sql.Length = 0;
                                // The issued count for a gift package is keyed by promotion, gift
                                // package id, rule, public account and store, with no face-value
                                // condition.
                                sql.Append("select YFFSL from WX_BMQFFXZ_LB where CXID = ").Append(offerCodeCouponRule.promId);
                                sql.Append(" and LBID = ").Append(offerCodeCouponRule.LBItems[i].giftPackageId);
                                sql.Append(" and BMQFFGZID = ").Append(offerCodeCouponRule.LBItems[i].ruleId);
                                sql.Append(" and PUBLICID=").Append(publicId);
                                sql.Append(" and MDID=").Append(mdid);
                                cmd.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() +
                                                            "\r\n SQL=" + cmd.CommandText + "\r\n");
                                reader = cmd.ExecuteReader();
                                if (reader.Read())
                                {
                                    offerCodeCouponRule.LBItems[i].usedNumber = DbUtils.GetInt(reader, 0);
                                }

                                reader.Close();
                                cmd.Parameters.Clear();

                                #region 查询优惠券领取状态

                                offerCodeCouponRule.LBItems[i].status = 0;
                                sql.Length = 0;
                                // Claim records for gift packages live in BMQ_LQJL_LB and its item
                                // table, joined on JLBH in the same way as the coupon tables.
                                sql.Append("select 1 from BMQ_LQJL_LB a,BMQ_LQJLITEM_LB b where a.JLBH = b.JLBH and a.CXID = ")
                                    .Append(offerCodeCouponRule.promId);
                                sql.Append(" and a.LBID = ").Append(offerCodeCouponRule.LBItems[i].giftPackageId);
                                sql.Append(" and b.BMQFFGZID = ").Append(offerCodeCouponRule.LBItems[i].ruleId);
                                sql.Append(" and b.HYID = ").Append(vipId);
                                sql.Append(" and b.PUBLICID=").Append(publicId);
                                sql.Append(" and b.UNIONID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                                sql.Append(" and a.MDID=").Append(mdid);
                                cmd.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() +
                                                            "\r\n SQL=" + cmd.CommandText + "\r\n");
                                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionId ?? string.Empty);
                                reader = cmd.ExecuteReader();
                                if (reader.Read())
                                {
                                    offerCodeCouponRule.LBItems[i].status = 1;
                                }

                                reader.Close();
                                cmd.Parameters.Clear();

                                #endregion

                                #region 领取条件检验

                                // Copies the gift item's identifiers, limits and prompts into the
                                // shared conditionData before the gift-package limit check.
                                conditionData.billId = offerCodeCouponRule.LBItems[i].billId;
                                conditionData.ruleId = offerCodeCouponRule.LBItems[i].ruleId;
                                conditionData.codeCouponId = offerCodeCouponRule.LBItems[i].codeCouponId;
                                conditionData.promId = offerCodeCouponRule.promId;
                                conditionData.limitNumber = offerCodeCouponRule.LBItems[i].limitNumber;
                                conditionData.limitNumberOfEveryDay = offerCodeCouponRule.LBItems[i].limitNumberOfEveryDay;
                                conditionData.limitNumberOfSingleMember =
                                    offerCodeCouponRule.LBItems[i].limitNumberOfSingleMember;
                                conditionData.limitNumberOfSingleMemberEveryDay =
                                    offerCodeCouponRule.LBItems[i].limitNumberOfSingleMemberEveryDay;
                                conditionData.promptOfAllLimit = offerCodeCouponRule.LBItems[i].promptOfAllLimit;
                                conditionData.promptOfEveryDayLimit =
                                    offerCodeCouponRule.LBItems[i].promptOfEveryDayLimit;
                                conditionData.promptOfSingleMemberLimit =
                                    offerCodeCouponRule.LBItems[i].promptOfSingleMemberLimit;
                                conditionData.promptOfSingleMemberEveryDayLimit =
                                    offerCodeCouponRule.LBItems[i].promptOfSingleMemberEveryDayLimit;
                                // A quantity of 1 is checked with the gift-package rules, and the
                                // outcome is stored as canReceive 0 or 1 on the item.
                                if (!PromProc.checkCodeCouponLBLimit(out strMsg, cmd, vipId, 1, serverTime, conditionData,
                                    publicId, openId, unionId, con, mdid))
                                {
                                    offerCodeCouponRule.LBItems[i].canReceive = 0;
                                }
                                else
                                    offerCodeCouponRule.LBItems[i].canReceive = 1;

                                #endregion
                            }
                        }

                        #endregion
                    }
                }
                else
                {
                    // Returning inside the try block still runs the finally block, so the
                    // connection is closed on this path too.
                    strMsg = "没有规则";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any exception during lookups or checks discards the partly filled list; the
                // response carries only the error status and message.
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetOfferCodeCouponRule:unionid=" + AppHtml5InterfaceData.unionid +
                                          ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");
                return;
            }
            finally
            {
                // Runs on every exit from the try block, including the early returns for a missing
                // member and for no rules.
                con.Close();
            }

            // strMsg may still hold the message from the last limit check in the loop; when it is
            // non-empty, sysStatus and info are set while the rule list is still returned as data.
            if (strMsg.Length > 0)
            {
                AppInterfaceData.sysStatus = 1;
                AppInterfaceData.info = strMsg;
            }

            // The rule list itself becomes the payload, with each item's endTime, usedNumber,
            // status and canReceive filled in above.
            AppInterfaceData.data = offerCodeCouponRuleListData.offerCodeCouponList;
        }

        /// <summary>
        /// 领券中心规则app
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="brandId"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        /// <param name="mdid"></param>
        public static void WeChatGetOfferCodeCouponRuleAPP(out CrmAppInterface AppInterfaceData, int brandId,
            AppHtml5Interface AppHtml5InterfaceData, int mdid)
        {
            // Follows the same flow as WeChatGetOfferCodeCouponRule, except that the store comes
            // from the mdid argument instead of being looked up as the member's default store.
            string strMsg = string.Empty;
            string logMsg = string.Empty;

            AppInterfaceData = new CrmAppInterface();

            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatCodeCouponRuleList offerCodeCouponRuleListData = new WeChatCodeCouponRuleList();

            DbConnection con = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = con.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                con.Open();
            }
            catch (Exception ex)
            {
                // A failure to open the connection is logged under the same tag as the WeChat
                // version, so log entries from the two methods share that prefix.
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetOfferCodeCouponRule:unionid=" + AppHtml5InterfaceData.unionid +
                                          ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");
                return;
            }

            try
            {
                int vipId = 0;
                int vipType = 0;
                WeChatMemberCardInfo memberCardInfo = null;
                // The out response from the member lookup replaces the one created above; a
                // positive apiStatus ends the request before any rule is read.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;
                vipId = memberCardInfo.vipId;
                vipType = memberCardInfo.vipType;

                DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                int publicId = AppHtml5InterfaceData.publicid;
                string unionId = AppHtml5InterfaceData.unionid;
                string openId = AppHtml5InterfaceData.openid;
                // mdid0 holds the caller's store id and takes the place of the default-store
                // lookup in every query and limit check below.
                int mdid0 = mdid;
                WeChatReceiveCodeCouponInfo conditionData = new WeChatReceiveCodeCouponInfo();
                offerCodeCouponRuleListData.offerCodeCouponList = new List<WeChatCodeCouponRule>();
                // Rules are looked up for the caller's store, so different mdid values can return
                // different rule lists for the same member.
                PromRuleSearcher.LookupCodeCouponRule(offerCodeCouponRuleListData.offerCodeCouponList, cmd, serverTime,
                    publicId, brandId, con, mdid0, AppHtml5InterfaceData.m_authId);
                if (offerCodeCouponRuleListData.offerCodeCouponList.Count > 0)
                {
                    foreach (var offerCodeCouponRule in offerCodeCouponRuleListData.offerCodeCouponList)
                    {
                        #region 优惠券券规则正向请求

                        if (offerCodeCouponRule.ruleItems != null)
                        {
                            for (int i = 0; i < offerCodeCouponRule.ruleItems.Count; i++)
                            {
                                // Same remaining-seconds calculation as in the WeChat version: the
                                // end date minus the database server time, both in seconds.
                                offerCodeCouponRule.ruleItems[i].endTime =
                                    ConvertDateTimeInt(offerCodeCouponRule.ruleItems[i].endDate) -
                                    ConvertDateTimeInt(serverTime);
                                cmd.Parameters.Clear();
                                sql.Length = 0;
                                sql.Append("select YFFSL from WX_BMQFFXZ where CXID = ").Append(offerCodeCouponRule.promId);
                                sql.Append(" and BMQID = ").Append(offerCodeCouponRule.ruleItems[i].codeCouponId);
                                sql.Append(" and BMQFFGZID = ").Append(offerCodeCouponRule.ruleItems[i].ruleId);
                                // The face value is compared after rounding to two decimals, so
                                // small floating-point differences between the stored and the rule
                                // value still match.
                                sql.Append(" and round(MZJE - ").Append(offerCodeCouponRule.ruleItems[i].faceValue)
                                    .Append(",2) = 0 ");
                                sql.Append(" and PUBLICID=").Append(publicId);
                                sql.Append(" and MDID=").Append(mdid0);
                                cmd.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() +
                                                            "\r\n SQL=" + cmd.CommandText + "\r\n");
                                reader = cmd.ExecuteReader();
                                if (reader.Read())
                                {
                                    offerCodeCouponRule.ruleItems[i].usedNumber = DbUtils.GetInt(reader, 0);
                                }

                                reader.Close();
                                cmd.Parameters.Clear();

                                #region 查询优惠券领取状态

                                // Reset to 0 for each item so a claim found for an earlier item
                                // does not carry over.
                                offerCodeCouponRule.ruleItems[i].status = 0;
                                sql.Length = 0;
                                sql.Append("select 1 from BMQ_LQJL a,BMQ_LQJLITEM b where a.JLBH = b.JLBH and a.CXID = ").Append(
                                    offerCodeCouponRule.promId);
                                sql.Append(" and a.BMQID = ").Append(offerCodeCouponRule.ruleItems[i].codeCouponId);
                                sql.Append(" and b.BMQFFGZID = ").Append(offerCodeCouponRule.ruleItems[i].ruleId);
                                sql.Append(" and b.HYID = ").Append(vipId);
                                sql.Append(" and b.PUBLICID=").Append(publicId);
                                sql.Append(" and b.UNIONID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                                sql.Append(" and a.MDID=").Append(mdid0);
                                cmd.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() +
                                                            "\r\n SQL=" + cmd.CommandText + "\r\n");
                                // The unionid parameter is bound after the SQL text is set; a null
                                // unionid becomes an empty string and matches only rows stored
                                // with an empty UNIONID.
                                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionId ?? string.Empty);
                                reader = cmd.ExecuteReader();
                                if (reader.Read())
                                {
                                    offerCodeCouponRule.ruleItems[i].status = 1;
                                }

                                reader.Close();
                                cmd.Parameters.Clear();

                                #endregion

                                #region 领取条件检验

                                conditionData.billId = offerCodeCouponRule.ruleItems[i].billId;
                                conditionData.ruleId = offerCodeCouponRule.ruleItems[i].ruleId;
                                conditionData.codeCouponId = offerCodeCouponRule.ruleItems[i].codeCouponId;
                                conditionData.promId = offerCodeCouponRule.promId;
                                conditionData.faceValue = offerCodeCouponRule.ruleItems[i].faceValue;
                                conditionData.limitNumber = offerCodeCouponRule.ruleItems[i].limitNumber;
                                conditionData.limitNumberOfEveryDay = offerCodeCouponRule.ruleItems[i].limitNumberOfEveryDay;
                                conditionData.limitNumberOfSingleMember =
                                    offerCodeCouponRule.ruleItems[i].limitNumberOfSingleMember;
                                conditionData.limitNumberOfSingleMemberEveryDay =
                                    offerCodeCouponRule.ruleItems[i].limitNumberOfSingleMemberEveryDay;
                                conditionData.promptOfAllLimit = offerCodeCouponRule.ruleItems[i].promptOfAllLimit;
                                conditionData.promptOfEveryDayLimit =
                                    offerCodeCouponRule.ruleItems[i].promptOfEveryDayLimit;
                                conditionData.promptOfSingleMemberLimit =
                                    offerCodeCouponRule.ruleItems[i].promptOfSingleMemberLimit;
                                conditionData.promptOfSingleMemberEveryDayLimit =
                                    offerCodeCouponRule.ruleItems[i].promptOfSingleMemberEveryDayLimit;
                                // The limit check runs with a quantity of 1 and the caller's
                                // store; its message lands in strMsg and can surface as info at
                                // the end.
                                if (!PromProc.checkCodeCouponLimit(out strMsg, cmd, vipId, 1, serverTime, conditionData,
                                    publicId, openId, unionId, con, mdid0))
                                {
                                    offerCodeCouponRule.ruleItems[i].canReceive = 0;
                                }
                                else
                                    offerCodeCouponRule.ruleItems[i].canReceive = 1;

                                #endregion
                            }
                        }

                        #endregion

                        #region 礼包券规则正向请求

                        if (offerCodeCouponRule.LBItems != null)
                        {
                            for (int i = 0; i < offerCodeCouponRule.LBItems.Count; i++)
                            {
                                offerCodeCouponRule.LBItems[i].endTime =
                                    ConvertDateTimeInt(offerCodeCouponRule.LBItems[i].endDate) -
                                    ConvertDateTimeInt(serverTime);
                                cmd.Parameters.Clear();
                                sql.Length = 0;
                                // Gift-package issued counts are read from WX_BMQFFXZ_LB keyed by
                                // LBID and the caller's store.
                                sql.Append("select YFFSL from WX_BMQFFXZ_LB where CXID = ").Append(offerCodeCouponRule.promId);
                                sql.Append(" and LBID = ").Append(offerCodeCouponRule.LBItems[i].giftPackageId);
                                sql.Append(" and BMQFFGZID = ").Append(offerCodeCouponRule.LBItems[i].ruleId);
                                sql.Append(" and PUBLICID=").Append(publicId);
                                sql.Append(" and MDID=").Append(mdid0);
                                cmd.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() +
                                                            "\r\n SQL=" + cmd.CommandText + "\r\n");
                                reader = cmd.ExecuteReader();
                                if (reader.Read())
                                {
                                    offerCodeCouponRule.LBItems[i].usedNumber = DbUtils.GetInt(reader, 0);
                                }

                                reader.Close();
                                cmd.Parameters.Clear();

                                #region 查询优惠券领取状态

                                offerCodeCouponRule.LBItems[i].status = 0;
                                sql.Length = 0;
                                sql.Append("select 1 from BMQ_LQJL_LB a,BMQ_LQJLITEM_LB b where a.JLBH = b.JLBH and a.CXID = ")
                                    .Append(offerCodeCouponRule.promId);
                                sql.Append(" and a.LBID = ").Append(offerCodeCouponRule.LBItems[i].giftPackageId);
                                sql.Append(" and b.BMQFFGZID = ").Append(offerCodeCouponRule.LBItems[i].ruleId);
                                sql.Append(" and b.HYID = ").Append(vipId);
                                sql.Append(" and b.PUBLICID=").Append(publicId);
                                sql.Append(" and b.UNIONID=").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                                sql.Append(" and a.MDID=").Append(mdid0);
                                cmd.CommandText = sql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() +
                                                            "\r\n SQL=" + cmd.CommandText + "\r\n");
                                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionId ?? string.Empty);
                                reader = cmd.ExecuteReader();
                                if (reader.Read())
                                {
                                    offerCodeCouponRule.LBItems[i].status = 1;
                                }

                                reader.Close();
                                cmd.Parameters.Clear();

                                #endregion

                                #region 领取条件检验

                                conditionData.billId = offerCodeCouponRule.LBItems[i].billId;
                                conditionData.ruleId = offerCodeCouponRule.LBItems[i].ruleId;
                                conditionData.codeCouponId = offerCodeCouponRule.LBItems[i].codeCouponId;
                                conditionData.promId = offerCodeCouponRule.promId;
                                conditionData.limitNumber = offerCodeCouponRule.LBItems[i].limitNumber;
                                conditionData.limitNumberOfEveryDay = offerCodeCouponRule.LBItems[i].limitNumberOfEveryDay;
                                conditionData.limitNumberOfSingleMember =
                                    offerCodeCouponRule.LBItems[i].limitNumberOfSingleMember;
                                conditionData.limitNumberOfSingleMemberEveryDay =
                                    offerCodeCouponRule.LBItems[i].limitNumberOfSingleMemberEveryDay;
                                conditionData.promptOfAllLimit = offerCodeCouponRule.LBItems[i].promptOfAllLimit;
                                conditionData.promptOfEveryDayLimit =
                                    offerCodeCouponRule.LBItems[i].promptOfEveryDayLimit;
                                conditionData.promptOfSingleMemberLimit =
                                    offerCodeCouponRule.LBItems[i].promptOfSingleMemberLimit;
                                conditionData.promptOfSingleMemberEveryDayLimit =
                                    offerCodeCouponRule.LBItems[i].promptOfSingleMemberEveryDayLimit;
                                // Gift-package eligibility uses the gift-package limit check with
                                // a quantity of 1, scoped to the caller's store.
                                if (!PromProc.checkCodeCouponLBLimit(out strMsg, cmd, vipId, 1, serverTime, conditionData,
                                    publicId, openId, unionId, con, mdid0))
                                {
                                    offerCodeCouponRule.LBItems[i].canReceive = 0;
                                }
                                else
                                    offerCodeCouponRule.LBItems[i].canReceive = 1;

                                #endregion
                            }
                        }

                        #endregion
                    }
                }
                else
                {
                    // No matching rules for this store and brand ends the request with apiStatus
                    // 1.
                    strMsg = "没有规则";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    return;
                }
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetOfferCodeCouponRule:unionid=" + AppHtml5InterfaceData.unionid +
                                          ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");
                return;
            }
            finally
            {
                con.Close();
            }

            // A non-empty message left by the last limit check marks sysStatus even though the
            // list is still returned.
            if (strMsg.Length > 0)
            {
                AppInterfaceData.sysStatus = 1;
                AppInterfaceData.info = strMsg;
            }

            AppInterfaceData.data = offerCodeCouponRuleListData.offerCodeCouponList;
        }

        /// <summary>
        /// 查看优惠券规则详情
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetCodeCouponDetail(out CrmAppInterface AppInterfaceData,
            WeChatConditionOfFaceValue condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Loads one rule's detail for the given id, face value, flag and bill, then adds its
            // issued count from the coupon or gift-package table according to giftPackageFlag.
            string strMsg = string.Empty;
            string logMsg = string.Empty;


            AppInterfaceData = new CrmAppInterface();

            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatCodeCouponDetail codeCouponDetailData = new WeChatCodeCouponDetail();


            DbConnection con = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = con.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                con.Open();
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetCodeCouponDetail:unionid=" + AppHtml5InterfaceData.unionid +
                                          ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");
                return;
            }

            try
            {
                int vipId = 0;
                int vipType = 0;
                WeChatMemberCardInfo memberCardInfo = null;
                // The member must resolve before the detail is read; otherwise the lookup's
                // response, with its positive apiStatus, is returned as is.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;
                vipId = memberCardInfo.vipId;
                vipType = memberCardInfo.vipType;
                // giftPackageFlag selects the branch: 1 reads the coupon issued-count table, 2 the
                // gift-package table, and any other value leaves usedNumber as the lookup set it.
                int giftPackageFlag = condition.giftPackageFlag;
                DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                int publicId = AppHtml5InterfaceData.publicid;
                string unionId = AppHtml5InterfaceData.unionid;
                // The issued count is scoped to the member's default store, while the detail
                // lookup itself takes no store argument.
                int mdid = CrmPubUtils.GetDefaultStore(cmd, publicId, unionId, con);
                // codeCouponDetailData may come back null, in which case no count is read and the
                // response data is null.
                PromRuleSearcher.LookupCodeCouponRuleDetail(out codeCouponDetailData, cmd, serverTime, condition.id,
                    condition.faceValue, giftPackageFlag, publicId, condition.billId, con,
                    AppHtml5InterfaceData.m_authId);
                if (codeCouponDetailData != null)
                {
                    if (giftPackageFlag == 1)
                    {
                        sql.Length = 0;
                        sql.Append("select YFFSL from WX_BMQFFXZ where CXID = ").Append(codeCouponDetailData.promId);
                        sql.Append(" and BMQID = ").Append(codeCouponDetailData.codeCouponId);
                        sql.Append(" and BMQFFGZID = ").Append(codeCouponDetailData.ruleId);
                        // The face value comes from the request condition rather than from the
                        // loaded detail, and matches to two decimals through round(...) = 0.
                        sql.Append(" and round(MZJE - ").Append(condition.faceValue).Append(",2) = 0 ");
                        sql.Append(" and PUBLICID=").Append(publicId);
                        sql.Append(" and MDID=").Append(mdid);
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() +
                                                    "\r\n SQL=" + cmd.CommandText + "\r\n");
                        reader = cmd.ExecuteReader();
                        if (reader.Read())
                        {
                            codeCouponDetailData.usedNumber = DbUtils.GetInt(reader, 0);
                        }

                        reader.Close();
                        cmd.Parameters.Clear();
                    }
                    else if (giftPackageFlag == 2)
                    {
                        sql.Length = 0;
                        sql.Append("select YFFSL from WX_BMQFFXZ_LB where CXID = ").Append(codeCouponDetailData.promId);
                        // For gift packages the detail's codeCouponId is matched against LBID, the
                        // gift package id column.
                        sql.Append(" and LBID = ").Append(codeCouponDetailData.codeCouponId);
                        sql.Append(" and BMQFFGZID = ").Append(codeCouponDetailData.ruleId);
                        sql.Append(" and PUBLICID=").Append(publicId);
                        sql.Append(" and MDID=").Append(mdid);
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() +
                                                    "\r\n SQL=" + cmd.CommandText + "\r\n");
                        reader = cmd.ExecuteReader();
                        if (reader.Read())
                        {
                            codeCouponDetailData.usedNumber = DbUtils.GetInt(reader, 0);
                        }

                        reader.Close();
                        cmd.Parameters.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetCodeCouponDetail:unionid=" + AppHtml5InterfaceData.unionid +
                                          ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");
                return;
            }
            finally
            {
                con.Close();
            }

            if (strMsg.Length > 0)
            {
                AppInterfaceData.sysStatus = 1;
                AppInterfaceData.info = strMsg;
            }

            // The detail object is returned whether or not a count row was found.
            AppInterfaceData.data = codeCouponDetailData;
        }

        /// <summary>
        /// 领取优惠券
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="submitData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatReceiveCodeCoupon(out CrmAppInterface AppInterfaceData,
            WeChatSubmitCodeCouponData submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Claims a coupon (flag 1) or a gift package (flag 2). It first checks the issuing
            // bill's period and status, loads the rule and checks limits for the requested
            // quantity. It then confirms the limits inside a transaction and, after closing the
            // connection, credits the member's account.
            string strMsg = string.Empty;
            string logMsg = string.Empty;

            AppInterfaceData = new CrmAppInterface();

            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string successResult = string.Empty;


            DbConnection con = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = con.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sql = new StringBuilder();
            // isChange is set when a branch has prepared its account change; the crediting step
            // after the connection closes runs only when it is true.
            bool isChange = false;
            int giftPackageFlag = submitData.giftPackageFlag;
            // billItem, parameters and paraItem are filled inside the main try block but used
            // after the connection is closed, so they are declared out here.
            WeiXinOpenCardRuleBillItem billItem = new WeiXinOpenCardRuleBillItem();
            WeChatChangeAccoutParameters parameters = new WeChatChangeAccoutParameters();
            List<Crm_CouponCodeInfo> resultCouponCodeInfo = null;
            Crm_SaveCouponCode_P paraItem = new Crm_SaveCouponCode_P();
            try
            {
                con.Open();
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatReceiveCodeCoupon:unionid=" + AppHtml5InterfaceData.unionid + ",time=" +
                                          DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");
                return;
            }

            try
            {
                int vipId = 0;
                int vipType = 0;
                WeChatMemberCardInfo memberCardInfo = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;
                vipId = memberCardInfo.vipId;
                vipType = memberCardInfo.vipType;

                DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                string sysName = DbUtils.GetDbSystemName(cmd.Connection);
                int publicId = AppHtml5InterfaceData.publicid;
                string openId = AppHtml5InterfaceData.openid;
                string unionId = AppHtml5InterfaceData.unionid;
                int mdid = 0;
                int publicId3 = 0;

                cmd.Parameters.Clear();
                sql.Length = 0;
                sql.Append("select CXID,KSRQ,JSRQ,STATUS,MDID from BMQFFDYD ");
                // Appends " where JLBH = <placeholder>" in the connection's parameter syntax; the
                // bill id is then bound as an integer parameter.
                DbUtils.SpellSqlParameter(con, sql, " where ", "JLBH", "=");
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                                            cmd.CommandText + "\r\n");
                DbUtils.AddIntInputParameterAndValue(cmd, "JLBH", submitData.billId.ToString());
                reader = cmd.ExecuteReader();
                // Column 0 (CXID) is read into publicId3, columns 1 and 2 give the bill's start
                // and end, and column 3 its status.
                if (reader.Read())
                {
                    publicId3 = DbUtils.GetInt(reader, 0);
                    DateTime beginTime = DbUtils.GetDateTime(reader, 1);
                    DateTime endTime = DbUtils.GetDateTime(reader, 2);
                    int status = DbUtils.GetInt(reader, 3);
                    // Only status 2 within the bill's period passes. Status 1, or a start time
                    // after the server time, gives the "not started" message. Status 3, or an end
                    // time before the server time, gives the "ended" message. For example, status
                    // 2 with an end time one hour ago gives "ended".
                    if (beginTime.CompareTo(serverTime) > 0 || status < 2)
                    {
                        strMsg = "活动暂未开始，敬请期待！";
                    }
                    else if (endTime.CompareTo(serverTime) < 0 || status > 2)
                    {
                        strMsg = "活动已结束！敬请期待下次活动！";
                    }

                    // The bill's store id is read even when a message was set, and it scopes the
                    // limit checks and the account change below.
                    mdid = DbUtils.GetInt(reader, 4);
                }
                else
                {
                    // A bill id with no BMQFFDYD row is reported with the same "not started"
                    // message as a bill that has not begun.
                    strMsg = "活动暂未开始，敬请期待！";
                }

                reader.Close();
                cmd.Parameters.Clear();

                // Any period or status message ends the request as an API error before the rule is
                // loaded.
                if (strMsg.Length > 0)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    return;
                }

                WeChatReceiveCodeCouponInfo conditionData = new WeChatReceiveCodeCouponInfo();
                // Loads the claim rule for the submitted bill, coupon id, face value and flag; a
                // null result is reported as "no activity rule".
                PromRuleSearcher.GetCodeCouponRule(out conditionData, submitData.billId, submitData.codeCouponId,
                    submitData.faceValue, serverTime, giftPackageFlag, cmd, con, AppHtml5InterfaceData.m_authId);
                if (conditionData == null)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = "没有活动规则";
                    return;
                }

                if (giftPackageFlag == 1)
                {
                    // The check uses the requested quantity, so a request for 3 fails if fewer
                    // than 3 remain under any of the four limits.
                    if (!PromProc.checkCodeCouponLimit(out strMsg, cmd, vipId, submitData.quantity, serverTime,
                        conditionData, publicId, openId, unionId, con, mdid))
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = strMsg;
                        return;
                    }
                }
                else if (giftPackageFlag == 2)
                {
                    if (!PromProc.checkCodeCouponLBLimit(out strMsg, cmd, vipId, submitData.quantity, serverTime,
                        conditionData, publicId, openId, unionId, con, mdid))
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = strMsg;
                        return;
                    }
                }

                // The store code is needed by both branches: as storeCode on the coupon parameters
                // and on the gift-package save request.
                string mdCode = CrmPubUtils.GetMDDM(cmd, mdid);

                #region 优惠券

                if (giftPackageFlag == 1)
                {
                    // The sequence value becomes the bill id of the account change passed to
                    // SetPromGift after the connection is closed.
                    int seq = SeqGenerator.GetSeq("CRMDB", "BMQ_LQJL", 1);

                    parameters.billId = seq;
                    parameters.storeId = mdid;
                    parameters.serverTime = serverTime;
                    parameters.vipId = vipId;
                    parameters.vipType = vipType;
                    parameters.unionid = unionId;
                    // WeChatType 8 and crmType 1 tag this change as a coupon-center coupon issue,
                    // as the inline notes say.
                    parameters.WeChatType = 8; //领券中心
                    parameters.note = "领券中心，领取发券";
                    parameters.cardCode = memberCardInfo.cardCode;
                    parameters.crmType = 1; //优惠券
                    parameters.storeCode = mdCode;
                    // giftType 4 marks the bill item as a coupon; its validity dates, face value
                    // and quantity come from the loaded rule and the request.
                    billItem.giftType = 4; //优惠券
                    billItem.giftId = conditionData.codeCouponId;
                    billItem.couponMoney = conditionData.faceValue;
                    billItem.couponValidDate = conditionData.useEndDate;
                    billItem.vipType = vipType;
                    billItem.codeCouponId = conditionData.couponTypeId;
                    billItem.couponBeginDate = conditionData.useBeginDate;
                    billItem.bmqId = conditionData.codeCouponId;
                    billItem.giftQuantity = submitData.quantity;
                    billItem.billId = conditionData.billId;
                    billItem.promId = conditionData.promId;
                    // isChange is set before the transaction, so the crediting step later runs
                    // whenever this branch reaches the transaction without an exception, even if
                    // the confirmation below rolls back.
                    isChange = true;
                    //变更优惠券账户
                    if (strMsg.Length > 0)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = strMsg;
                        return;
                    }

                    // The limit confirmation runs in its own transaction, so the updates it makes
                    // are committed or rolled back together.
                    DbTransaction tran = con.BeginTransaction();
                    try
                    {
                        cmd.Transaction = tran;
                        cmd.Parameters.Clear();
                        // The outcome is judged by strMsg rather than by the returned bool: a
                        // non-empty message rolls back, an empty one commits and sets the success
                        // text.
                        bool isSuccessCrm =
                            PromProc.conformCodeCouponLimit(out strMsg, cmd, vipId, submitData.quantity, serverTime,
                                conditionData, publicId, openId, unionId, con, mdid);
                        if (strMsg.Length > 0)
                            tran.Rollback();
                        else
                            tran.Commit();
                        if (strMsg.Length == 0)
                        {
                            successResult = "领券成功";
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception during confirmation rolls back, logs and returns, so
                        // isChange never reaches the crediting step on this path.
                        tran.Rollback();
                        strMsg = "微信服务处理出错";
                        if (ex is MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = strMsg;
                            logMsg = strMsg + " " + ex.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = strMsg;
                            logMsg = strMsg + " " + ex.Message + " " + cmd.CommandText;
                        }

                        CrmPubUtils.WriteErrorLog("WeChatReceiveCodeCoupon:unionid=" + AppHtml5InterfaceData.unionid +
                                                  ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");
                        return;
                    }
                }

                #endregion

                #region 礼包

                else if (giftPackageFlag == 2)
                {
                    WeChatCodeCouponList codeCouponListData = new WeChatCodeCouponList();
                    if (codeCouponListData.itemCodeCoupons == null)
                        codeCouponListData.itemCodeCoupons = new List<WeChatCodeCoupon>();
                    // The sequence value becomes the last ten digits of the order number sent with
                    // the gift-package save request.
                    int clSeq = SeqGenerator.GetSeq("CRMDB", "YHQCODE_CLJL", 1);
                    paraItem.couponCodeList = new List<Crm_SaveCouponCodeItem_P>();
                    paraItem.vipId = vipId;
                    // The order number is "wx", then 8 padded to "08", then the current date as
                    // yyMMdd, then the sequence padded to ten digits. For example, sequence 123
                    // gives "wx08" plus the date plus "0000000123".
                    paraItem.orderNo = "wx" + 8.ToString().PadLeft(2, '0') + DateTime.Now.ToString("yyMMdd") +
                                       clSeq.ToString().PadLeft(10, '0');
                    paraItem.storeCode = mdCode;

                    // Each coupon in the gift package becomes one save item with yyyy-MM-dd
                    // validity dates, its face value as balance and the requested quantity as
                    // offerQuantity.
                    for (int k = 0; k < conditionData.CodeCoupons.Count; k++)
                    {
                        paraItem.couponCodeList.Add(
                            new Crm_SaveCouponCodeItem_P
                            {
                                codeCouponId = conditionData.CodeCoupons[k].codeCouponId,
                                useBeginDate = conditionData.CodeCoupons[k].useBeginDate.ToString("yyyy-MM-dd"),
                                useEndDate = conditionData.CodeCoupons[k].useEndDate.ToString("yyyy-MM-dd"),
                                balance = conditionData.CodeCoupons[k].faceValue,
                                offerQuantity = submitData.quantity
                            });
                    }

                    isChange = true;
                    if (strMsg.Length > 0)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = strMsg;
                        return;
                    }

                    // Confirms the gift-package limits in a transaction, rolling back when strMsg
                    // is non-empty and committing otherwise.
                    DbTransaction tran = con.BeginTransaction();
                    try
                    {
                        cmd.Transaction = tran;
                        cmd.Parameters.Clear();
                        bool isSuccessCrm = PromProc.conformCodeCouponLBLimit(out strMsg, cmd, vipId, submitData.quantity, serverTime,
                            conditionData, publicId, openId, unionId, con, mdid);
                        if (strMsg.Length > 0)
                            tran.Rollback();
                        else
                            tran.Commit();
                        if (strMsg.Length == 0)
                        {
                            successResult = "领券成功";
                        }
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        strMsg = "微信服务处理出错";
                        if (ex is MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = strMsg;
                            logMsg = strMsg + " " + ex.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = strMsg;
                            logMsg = strMsg + " " + ex.Message + " " + cmd.CommandText;
                        }

                        CrmPubUtils.WriteErrorLog("WeChatReceiveCodeCoupon:unionid=" + AppHtml5InterfaceData.unionid +
                                                  ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");
                        return;
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatReceiveCodeCoupon:unionid=" + AppHtml5InterfaceData.unionid + ",time=" +
                                          DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");
                return;
            }
            finally
            {
                // The connection closes before the account is credited, so the crediting calls
                // below do not run on this connection or inside the committed transaction.
                con.Close();
            }


            //变更优惠券账户
            try
            {
                // SetPromGift receives the prepared bill item and parameters; its out message
                // replaces strMsg, so the confirmation message does not survive past this call.
                if (isChange && giftPackageFlag == 1)
                {
                    WeChatBillPrimaryKey billKeys = null;
                    PromProc.SetPromGift(out strMsg, cmd, billItem, billKeys, parameters);
                }

                //礼包
                if (isChange && giftPackageFlag == 2)
                {
                    ICrmBLL item = new ICrmBLL();
                    // When the gift-package save fails without a message, a fixed "crm coupon
                    // account change failed" text is used so the failure still reaches info.
                    if (!item.SaveVipCouponCode(paraItem, out resultCouponCodeInfo, out strMsg))
                    {
                        if (string.IsNullOrEmpty(strMsg))
                        {
                            strMsg = "crm电子优惠券账户变更失败!";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions while crediting are logged with apiStatus 1, but there is no return,
                // so the final status block and data assignment still run.
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatReceiveCodeCoupon:unionid=" + AppHtml5InterfaceData.unionid + ",time=" +
                                          DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");
            }


            // Any message left at this point sets sysStatus; successResult keeps "领券成功" only when
            // the confirmation committed.
            if (strMsg.Length > 0)
            {
                AppInterfaceData.sysStatus = 1;
                AppInterfaceData.info = strMsg;
            }

            AppInterfaceData.data = successResult;
        }

        /// <summary>
        /// 查询优惠券账户
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetCodeCouponAccount(out CrmAppInterface AppInterfaceData,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // Lists every coupon held by the member (by HYID) or by the unionid, and splits the
            // result into still-valid and expired lists by end date.
            string strMsg = string.Empty;
            string logMsg = string.Empty;


            AppInterfaceData = new CrmAppInterface();

            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatCodeCouponAccountList codeCouponAccountListData = new WeChatCodeCouponAccountList();


            DbConnection con = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = con.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                con.Open();
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetCodeCouponAccount:unionid=" + AppHtml5InterfaceData.unionid +
                                          ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");
                return;
            }

            try
            {
                int vipId = 0;
                int vipType = 0;
                WeChatMemberCardInfo memberCardInfo = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberCardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;
                vipId = memberCardInfo.vipId;
                vipType = memberCardInfo.vipType;

                string unionId = AppHtml5InterfaceData.unionid;
                int publicId = AppHtml5InterfaceData.publicid;
                // Read once and copied onto every account entry.
                int isShowNum = CrmPubUtils.GetIsShowNumber(cmd, publicId);
                // The constructor result is reassigned, and both lists are created if the type
                // leaves them null, so the response always has two lists.
                codeCouponAccountListData = new WeChatCodeCouponAccountList();
                if (codeCouponAccountListData.accountList == null)
                    codeCouponAccountListData.accountList = new List<WeChatCodeCouponAccount>();
                if (codeCouponAccountListData.accountListUnValid == null)
                    codeCouponAccountListData.accountListUnValid = new List<WeChatCodeCouponAccount>();

                DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                // endTime is reused for each row as the row's ENDDATE.
                DateTime endTime = DateTime.MinValue;

                sql.Length = 0;
                // The first branch covers coupons from face-value rules (LBBJ=1) issued through
                // channel 0, joined through BMQFFDYD_MZ on face value. Column 10 of every branch
                // is the database's current-time expression.
                sql.Append(
                    " select a.BMQID,b.BMQMC,a.YHQMZ,b.SYSM,a.BEGINDATE,a.ENDDATE,a.YHQCODE,d.LOGO,a.STATUS,d.SYFW,")
                    .Append(EVVONEX.Pub.CyDbSystem.GetDbServerTimeFuncSql(cmd.Connection)).Append(",a.FQSJ");
                sql.Append(
                    " from YHQCODE a,BMQDEF b,BMQFFDYD c,BMQFFDYD_MZ d where a.BMQID = b.BMQID and a.BMQFFDH=c.JLBH and c.JLBH=d.JLBH and c.LBBJ=1 and a.YHQMZ=d.MZJE and a.STATUS<>-1 AND A.BJ_CHANNEL=0 and B.LX = 0");
                sql.Append(" and (a.HYID = ").Append(vipId).Append(" or a.UNIONID=")
                    .Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID1")).Append(")");

                sql.Append(" union all");

                sql.Append(" select a.BMQID,b.BMQMC,a.YHQMZ,b.SYSM,a.BEGINDATE,a.ENDDATE,a.YHQCODE,d.LOGO,a.STATUS,d.SYFW,")
                    .Append(EVVONEX.Pub.CyDbSystem.GetDbServerTimeFuncSql(cmd.Connection)).Append(",a.FQSJ");
                // The second branch covers gift-package coupons (LBBJ=2) from channel 0, matched
                // to BMQFFDYD_LB by LBID; its logo comes from the package row d.
                sql.Append(
                    " from YHQCODE a,BMQDEF b,BMQFFDYD c,BMQFFDYD_LB d where a.BMQID = b.BMQID and a.BMQFFDH=c.JLBH and c.JLBH=d.JLBH and c.LBBJ=2 and a.LBID=d.LBID and a.STATUS<>-1 AND A.BJ_CHANNEL=0 and B.LX = 0");
                sql.Append(" and (a.HYID = ").Append(vipId).Append(" or a.UNIONID=")
                    .Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID2")).Append(")");


                sql.Append(" union all");


                sql.Append(" select a.BMQID,b.BMQMC,a.YHQMZ,b.SYSM,a.BEGINDATE,a.ENDDATE,a.YHQCODE,b.LOGO,a.STATUS,d.SYFW,")
                    .Append(EVVONEX.Pub.CyDbSystem.GetDbServerTimeFuncSql(cmd.Connection)).Append(",a.FQSJ");
                // Branches three and four repeat the first two for channel 1 through the _CRM rule
                // tables keyed by BMQFFGZID, and they take the logo from BMQDEF.
                sql.Append(
                    " from YHQCODE a,BMQDEF b,BMQGZDEF_CRM c,BMQFFDYD_MZ_CRM d where a.BMQID = b.BMQID and a.BMQFFGZID=c.BMQFFGZID and c.BMQFFGZID=d.BMQFFGZID and c.LBBJ=1 and a.YHQMZ=d.MZJE and a.STATUS<>-1 AND A.BJ_CHANNEL=1 and B.LX = 0");
                sql.Append(" and (a.HYID = ").Append(vipId).Append(" or a.UNIONID=")
                    .Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID3")).Append(")");

                sql.Append(" union all");

                sql.Append(" select a.BMQID,b.BMQMC,a.YHQMZ,b.SYSM,a.BEGINDATE,a.ENDDATE,a.YHQCODE,b.LOGO,a.STATUS,d.SYFW,")
                    .Append(EVVONEX.Pub.CyDbSystem.GetDbServerTimeFuncSql(cmd.Connection)).Append(",a.FQSJ");
                sql.Append(
                    " from YHQCODE a,BMQDEF b,BMQGZDEF_CRM c,BMQFFDYD_LB_CRM d where a.BMQID = b.BMQID and a.BMQFFGZID=c.BMQFFGZID and c.BMQFFGZID=d.BMQFFGZID and c.LBBJ=2 and a.LBID=d.LBID and a.STATUS<>-1 AND A.BJ_CHANNEL=1 and B.LX = 0");
                sql.Append(" and (a.HYID = ").Append(vipId).Append(" or a.UNIONID=")
                    .Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID4")).Append(")");

                // The fifth branch reads coupons whose BMQFFDH points to a BMQYCZZDYD_BMQ bill,
                // with that bill's hdjs in the use-range column.
                sql.Append(
                    " union all select a.BMQID,b.BMQMC,a.YHQMZ,b.SYSM,a.BEGINDATE,a.ENDDATE,a.YHQCODE,b.LOGO,a.STATUS,c.hdjs, ");
                sql.Append("  ").Append(EVVONEX.Pub.CyDbSystem.GetDbServerTimeFuncSql(cmd.Connection)).Append(" ,a.FQSJ from YHQCODE a,BMQDEF b, BMQYCZZDYD_BMQ c");
                sql.Append("  where a.BMQID = b.BMQID  and a.STATUS<>-1 and c.JLBH = a.bmqffdh and B.LX = 0");
                sql.Append(" and (a.HYID = ").Append(vipId).Append(" or a.UNIONID=")
                    .Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID5")).Append(")");

                // ORDER BY FQSJ applies to the whole UNION ALL, so entries from all five branches
                // are sorted together by issue time.
                sql.Append(" order by FQSJ ");
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                                            cmd.CommandText + "\r\n");
                // Each branch has its own placeholder name, UNIONID1 to UNIONID5, and each is
                // bound here to the same unionid, or to an empty string when it is null.
                cmd.Parameters.Clear();
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID1", unionId ?? string.Empty);
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID2", unionId ?? string.Empty);
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID3", unionId ?? string.Empty);
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID4", unionId ?? string.Empty);
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID5", unionId ?? string.Empty);
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    endTime = DbUtils.GetDateTime(reader, 5);
                    WeChatCodeCouponAccount codeCouponAccount = new WeChatCodeCouponAccount();
                    codeCouponAccount.codeCouponId = DbUtils.GetInt(reader, 0);
                    // The number arguments are passed to DbUtils.GetString per column, along with
                    // the database charset setting.
                    codeCouponAccount.codeCouponName = DbUtils.GetString(reader, 1,
                        CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 20);
                    codeCouponAccount.faceValue = DbUtils.GetDouble(reader, 2);
                    codeCouponAccount.useDetail = DbUtils.GetString(reader, 3,
                        CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    codeCouponAccount.useBeginDate = EVVONEX.Pub.FormatUtils.DateToString(DbUtils.GetDateTime(reader, 4).Date);
                    codeCouponAccount.useEndDate = EVVONEX.Pub.FormatUtils.DateToString(DbUtils.GetDateTime(reader, 5).Date);
                    codeCouponAccount.code = DbUtils.GetString(reader, 6);
                    codeCouponAccount.img = DbUtils.GetString(reader, 7);
                    int isUsed = 0;
                    isUsed = DbUtils.GetInt(reader, 8);
                    // Maps the stored status to isUsed: 1 becomes 0, -1 becomes 1, and any other
                    // value becomes 2.
                    if (isUsed == 1)
                    {
                        codeCouponAccount.isUsed = 0;
                    }
                    else if (isUsed == -1)
                    {
                        codeCouponAccount.isUsed = 1;
                    }
                    else
                    {
                        codeCouponAccount.isUsed = 2;
                    }

                    codeCouponAccount.useRange = DbUtils.GetString(reader, 9,
                        CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    // The database's current time from column 10 is turned into a seconds value
                    // and embedded in the QR payload, so the payload changes as that time changes.
                    DateTime sDateTime = DbUtils.GetDateTime(reader, 10);
                    int Time = CrmPubUtils.ConvertDateTimeInt(sDateTime);
                    // The payload is the project code, the seconds value and the coupon code
                    // joined as text, encrypted with DesKey and prefixed with a fixed string.
                    codeCouponAccount.qrCode = "88888888" +
                                               CrmEnCryptUtils.DesEncryptCardTrack15(
                                                   CrmAppServerPlatform.Config.ProjectCode + Time +
                                                   codeCouponAccount.code, DesKey);
                    codeCouponAccount.isShowNumber = isShowNum;
                    // A coupon stays valid through its end date: ENDDATE is compared with the
                    // server date at midnight, so an end date equal to today lands in accountList
                    // and one that is a day earlier lands in accountListUnValid.
                    if (endTime >= serverTime.Date)
                    {
                        codeCouponAccountListData.accountList.Add(codeCouponAccount);
                    }
                    else
                    {
                        codeCouponAccountListData.accountListUnValid.Add(codeCouponAccount);
                    }
                }

                reader.Close();
                cmd.Parameters.Clear();
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetCodeCouponAccount:unionid=" + AppHtml5InterfaceData.unionid +
                                          ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");
                return;
            }
            finally
            {
                con.Close();
            }

            if (strMsg.Length > 0)
            {
                AppInterfaceData.sysStatus = 1;
                AppInterfaceData.info = strMsg;
            }

            // Both lists are returned together; an exception earlier in the method returns an
            // error response with no data instead.
            AppInterfaceData.data = codeCouponAccountListData;
        }

        /// <summary>
        /// 获取优惠券二维码
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetCodeCouponQrCode(out CrmAppInterface AppInterfaceData,
            WeChatGetCodeCouponQrCodeCon condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Checks that the unionid maps to a member, then asks the CRM service for that
            // member's coupon codes and returns a QR code only for a code whose status is 1.
            string strMsg = string.Empty;
            string logMsg = string.Empty;


            AppInterfaceData = new CrmAppInterface();

            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatGetCodeCouponQrCode result = new WeChatGetCodeCouponQrCode();

            DbConnection con = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = con.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sql = new StringBuilder();
            // vip is declared outside the try so the CRM calls after the connection closes can use
            // the member id.
            int vip = 0;
            try
            {
                con.Open();
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetCodeCouponQrCode:unionid=" + AppHtml5InterfaceData.unionid +
                                          ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");
                return;
            }

            try
            {
                int vipType = 0;
                cmd.Parameters.Clear();
                sql.Length = 0;
                // The member is found directly from WX_HYKHYXX joined to HYK_HYXX rather than
                // through FindVipBaseInformation; only the first matching row is read.
                sql.Append(" select A. HYID,B.HYKTYPE from WX_HYKHYXX A,HYK_HYXX B where A.HYID=B.HYID and A.UNIONID =").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid ?? string.Empty);
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    vip = DbUtils.GetInt(reader, 0);
                    vipType = DbUtils.GetInt(reader, 1);
                }

                reader.Close();
                // The command is disposed once the lookup is done, because the rest of the method
                // calls the CRM service without using the database.
                cmd.Dispose();
                //如果获取信息有误或者获取到的会员id小于等于0，提示微信没有绑定crm会员卡
                if (vip <= 0)
                {
                    AppInterfaceData.info = "您还不是会员!";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.isVip = 2;
                    return;
                }
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetCodeCouponQrCode:unionid=" + AppHtml5InterfaceData.unionid +
                                          ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");
                return;
            }
            finally
            {
                con.Close();
            }


            #region 同名另外检测仅对有crm会员的用户启用

            // From here on the work goes through ICrmBLL, after the database connection is closed.
            if (strMsg.Length == 0)
            {
                int state = -1;
                string memberCards = string.Empty;
                string msg = string.Empty;
                ICrmBLL bll = new ICrmBLL();
                List<Crm_CouponCodeInfo> couponCodeInfos = null;
                // An empty memberCards string is passed to fetch the member's coupon codes; the
                // message from this call is not used.
                bool flag = bll.GetVipCouponCodes(vip, memberCards, out couponCodeInfos, out msg);
                if (flag)
                {
                    if (couponCodeInfos != null && couponCodeInfos.Count != 0)
                    {
                        for (int i = 0; i < couponCodeInfos.Count; i++)
                        {
                            // When the code appears more than once, the status of the last match
                            // is kept; state stays -1 when the code is not found or the call
                            // fails.
                            if (couponCodeInfos[i].couponCode == condition.code)
                            {
                                state = couponCodeInfos[i].status;
                            }
                        }
                    }
                }

                // Only status 1 proceeds to the QR code. A missing code, a failed lookup or any
                // other status falls to the "already used" message.
                if (state == 1)
                {
                    List<Crm_CouponCodeInfo> resultItems = null;
                    string code = condition.code;
                    // Fetches the member's records for this exact code so its coupon type id can
                    // be passed to the QR call.
                    bool isGetCouponCode = bll.GetVipCouponCodes(vip, code, out resultItems, out strMsg);
                    if (isGetCouponCode == false)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = strMsg;
                        return;
                    }

                    if (resultItems == null || resultItems.Count == 0)
                    {
                        strMsg = "当前会员无此券号信息";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = strMsg;
                        return;
                    }


                    string resultQrCode = string.Empty;
                    // The first returned record's type id is used together with the requested
                    // code.
                    flag = bll.GetCouponCodeQrcode(resultItems[0].codeCouponTypeId, code, out resultQrCode, out strMsg);
                    if (flag == false)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = strMsg;
                        return;
                    }

                    result.qrCode = resultQrCode;
                }

                else
                {
                    strMsg = "当前券已使用";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                }
            }

            #endregion


            // Any message from the CRM calls sets sysStatus even when a QR code was produced.
            if (strMsg.Length > 0)
            {
                AppInterfaceData.sysStatus = 1;
                AppInterfaceData.info = strMsg;
            }

            AppInterfaceData.data = result;
        }

        /// <summary>
        /// 获取礼包中优惠券二维码
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetCodeCouponGiftQrCode(out CrmAppInterface AppInterfaceData,
            WeChatGetCodeCouponQrCodeCon condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Builds a QR payload for a single coupon code that belongs to the caller, either by
            // unionid or through a member linked to that unionid, and returns it with the coupon
            // name and picture.
            string strMsg = string.Empty;
            string logMsg = string.Empty;


            AppInterfaceData = new CrmAppInterface();

            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatCodeCouponAccount result = new WeChatCodeCouponAccount();

            DbConnection con = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = con.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sql = new StringBuilder();

            try
            {
                con.Open();
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetCodeCouponQrCode:unionid=" + AppHtml5InterfaceData.unionid +
                                          ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");
                return;
            }

            try
            {
                // The database time taken here is the seconds value embedded in the QR payload
                // below.
                DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                string code = condition.code;
                sql.Length = 0;
                sql.Append("select a.BMQMC,a.PIC from BMQDEF a,YHQCODE b where a.BMQID = b.BMQID  ");
                sql.Append(" and b.YHQCODE = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "YHQCODE"));
                // Ownership matches either the coupon's own UNIONID or any HYID that WX_HYKHYXX
                // links to the same unionid, so the unionid is bound twice under two names.
                sql.Append(" and (b.UNIONID = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID1"))
                    .Append(" or b.HYID in (select HYID from WX_HYKHYXX where UNIONID = ")
                    .Append(DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID2")).Append("))");
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                                            cmd.CommandText + "\r\n");
                cmd.Parameters.Clear();
                // The code and the unionid are bound as parameters; null values become empty
                // strings.
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "YHQCODE", code ?? string.Empty);
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID1", AppHtml5InterfaceData.unionid ?? string.Empty);
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID2", AppHtml5InterfaceData.unionid ?? string.Empty);
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    result = new WeChatCodeCouponAccount();
                    result.codeCouponName = DbUtils.GetString(reader, 0,
                        CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
                    result.img = DbUtils.GetString(reader, 1);
                    result.code = code;
                }

                reader.Close();
                cmd.Parameters.Clear();
                // result.code is set only when a row matched, so an empty code means the coupon
                // was not found for this caller; an empty submitted code also ends here.
                if (string.IsNullOrEmpty(result.code))
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = "当前会员无此券号信息";
                    return;
                }
                int Time = CrmPubUtils.ConvertDateTimeInt(serverTime);
                // The payload has the same shape as the one in WeChatGetCodeCouponAccount: the
                // project code, the seconds value and the coupon code encrypted with DesKey,
                // behind a fixed prefix.
                result.qrCode = "88888888" +
                                CrmEnCryptUtils.DesEncryptCardTrack15(
                                    CrmAppServerPlatform.Config.ProjectCode + Time + code, DesKey);
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    logMsg = strMsg + " " + ex.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetCodeCouponQrCode:unionid=" + AppHtml5InterfaceData.unionid +
                                          ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logMsg + "\r\n");
                return;
            }
            finally
            {
                con.Close();
            }


            if (strMsg.Length > 0)
            {
                AppInterfaceData.sysStatus = 1;
                AppInterfaceData.info = strMsg;
            }

            AppInterfaceData.data = result;
        }

        /// <summary>
        /// 优惠券余额检索
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="sql"></param>
        /// <param name="couponCode"></param>
        /// <param name="serverTime"></param>
        /// <param name="balance"></param>
        public static void EncryptBalanceOfCodeCoupon(DbCommand cmd, StringBuilder sql, string couponCode,
            DateTime serverTime, out double balance)
        {
            // Reads a coupon code's balance (YE), a second amount (JYDJJE) and an 8-byte TM value.
            // It writes an encrypted check value derived from TM and the balance into
            // YHQCODE_YEBD, and returns YE plus JYDJJE in balance. The command's parameters are
            // cleared before it returns.
            balance = 0;
            double dJyke = 0;
            // buf stays all zero when no row is found or TM is empty, and it is still encrypted
            // and written below.
            byte[] buf = new byte[8];
            sql.Length = 0;
            string dbSystemName = DbUtils.GetDbSystemName(cmd.Connection);
            // The select differs by database only in how TM is turned into something the reader
            // can return: binary(8) on Sybase, a string elsewhere.
            switch (dbSystemName)
            {
                case "SYBASE":
                    sql.Append("select YE,JYDJJE,convert(binary(8),TM) as TM from YHQCODE_JEZH where YHQCODE = ")
                        .Append(DbUtils.SpellSqlParameter(cmd.Connection, "YHQCODE"));
                    break;
                case "MYSQL":
                    sql.Append("select YE,JYDJJE,ifnull(TM,'') as TM from YHQCODE_JEZH where YHQCODE = ").Append(
                        DbUtils.SpellSqlParameter(cmd.Connection, "YHQCODE"));
                    break;
                case "ORACLE":
                    sql.Append("select YE,JYDJJE,to_char(TM) as TM from YHQCODE_JEZH where YHQCODE = ").Append(
                        DbUtils.SpellSqlParameter(cmd.Connection, "YHQCODE"));
                    break;
            }

            cmd.CommandText = sql.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                                        cmd.CommandText + "\r\n");
            // The coupon code is bound with a length of 20 in the select, the update and the
            // insert alike.
            DbUtils.AddStrInputParameterAndValue(cmd, 20, "YHQCODE", couponCode);
            DbDataReader reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                balance = DbUtils.GetDouble(reader, 0);
                dJyke = DbUtils.GetDouble(reader, 1);
                switch (dbSystemName)
                {
                    case "SYBASE":
                        // On Sybase the eight TM bytes are copied straight into buf.
                        reader.GetBytes(2, 0, buf, 0, 8);
                        break;
                    case "MYSQL":
                    case "ORACLE":
                        string s = reader.GetString(2);
                        if (s != null && s.Length > 0)
                        {
                            // On MySQL and Oracle, TM arrives as decimal text and is split into
                            // eight bytes, lowest byte first. For example, 258 gives buf[0] = 2,
                            // buf[1] = 1 and zeros after that. Text that is not a number makes
                            // long.Parse throw to the caller.
                            long i = long.Parse(s);
                            for (int j = 0; j < 8; j++)
                            {
                                buf[j] = (byte) (i >> j * 8);
                            }
                        }

                        break;
                }
            }

            reader.Close();
            cmd.Parameters.Clear();
            // The TM bytes encrypted with CrmPubUtils.DesKey become the key for encrypting the
            // balance bytes below.
            byte[] buf1 = EncryptUtils.DesEncrypt(CrmPubUtils.DesKey, buf);
            byte[] buf2 = new byte[8];
            // The balance is stored in cents, rounded by Convert.ToInt32. For example, 12.34 gives
            // 1234, whose bytes are 0xD2, 0x04, 0, 0.
            int i1 = Convert.ToInt32(balance * 100);
            for (int j = 0; j < 4; j++)
            {
                buf2[j] = (byte) (i1 >> j * 8);
            }

            // The upper four bytes are zeroed so the block is always a full 8 bytes.
            for (int j = 4; j < 8; j++)
            {
                buf2[j] = 0;
            }

            // DAC is the cents block encrypted under the key derived from TM, so it depends on
            // both the stored TM and the balance.
            byte[] buf3 = EncryptUtils.DesEncrypt(buf1, buf2);
            // Parameters are added in the order their placeholders appear in the update: BDSJ,
            // DAC, then YHQCODE. Keep the two orders the same if the SQL changes.
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "BDSJ", serverTime);
            DbUtils.AddBytesInputParameterAndValue(cmd, "DAC", buf3);
            sql.Length = 0;
            sql.Append("update YHQCODE_YEBD set ");
            DbUtils.SpellSqlParameter(cmd.Connection, sql, "", "BDSJ", "=");
            DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "DAC", "=");
            sql.Append(" where YHQCODE = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "YHQCODE"));
            cmd.CommandText = sql.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                                        cmd.CommandText + "\r\n");
            DbUtils.AddStrInputParameterAndValue(cmd, 20, "YHQCODE", couponCode);
            // Update first and insert only when no row was updated, so each coupon code keeps a
            // single YEBD row.
            if (cmd.ExecuteNonQuery() == 0)
            {
                cmd.Parameters.Clear();
                sql.Length = 0;
                // The insert rebinds all three values in its own placeholder order: YHQCODE, BDSJ,
                // DAC.
                sql.Append("insert into YHQCODE_YEBD (YHQCODE,BDSJ,DAC) values(")
                    .Append(DbUtils.SpellSqlParameter(cmd.Connection, "YHQCODE"));
                DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "BDSJ", "");
                DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "DAC", "");
                sql.Append(")");
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" +
                                            cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 20, "YHQCODE", couponCode);
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "BDSJ", serverTime);
                DbUtils.AddBytesInputParameterAndValue(cmd, "DAC", buf3);
                cmd.ExecuteNonQuery();
            }

            cmd.Parameters.Clear();
            // The returned balance is YE plus JYDJJE, while DAC was computed from YE alone. For
            // example, YE 10 and JYDJJE 2.5 return 12.5, with 1000 cents encoded in DAC.
            balance = balance + dJyke;
        }

        /// <summary>
        /// The key passed to DesEncryptCardTrack15 when building QR payloads in
        /// WeChatGetCodeCouponAccount and WeChatGetCodeCouponGiftQrCode.
        /// </summary>
        private static byte[] DesKey = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
    }
}
