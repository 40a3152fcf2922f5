/*
 * Serves the points-for-gifts pages of the WeChat front end and the points payment password. The
 * list and detail requests follow one pattern. Each opens a CRMDB connection and resolves the
 * member card through PromProc.FindVipBaseInformation. Each then finds the active rule bill or
 * gift rule by the database server date, counts exchanges already made with GetChangedCounts, and
 * shapes each gift with BuildGiftItem. Messages are collected into a result string and applied in
 * a finally block, so early returns that set a message still report status 1 and close the
 * connection. Submissions are copied into a SubmitGiftByCent and handed to WeChatSDProc. The
 * password methods share GetCentPayPsw and GetPswErrCount, which count wrong entries in WX_PSWJL
 * over a sliding 24-hour window against MaxPswErrCount.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using BravaLia.Crm.AppRule;
using BravaLia.Pub;
using CRMAppServerProc.src.Crm.Server;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 微信积分兑换礼品（积分兑礼）及积分支付密码
    /// </summary>
    public class WeChatGiftByCentProc
    {
        #region 积分兑礼规则列表
        /// <summary>
        /// 获取积分兑礼规则及礼品列表（当前有效的最近一期活动）
        /// </summary>
        public static void WeChatGetGiftByCentRule(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Passing a null condition makes the shared method use GetGiftRule instead of
            // GetGiftRule2.
            GetGiftByCentRule(out AppInterfaceData, null, AppHtml5InterfaceData);
        }

        /// <summary>
        /// 获取积分兑礼规则及礼品列表-多次兑换版本（按门店筛选、按积分排序）
        /// </summary>
        public static void WeChatGetGiftByCentRuleMC(out CrmAppInterface AppInterfaceData, WeChatSeachGift condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // A non-null condition routes the rule lookup through GetGiftRule2, which receives the
            // condition.
            GetGiftByCentRule(out AppInterfaceData, condition, AppHtml5InterfaceData);
        }

        /// <summary>
        /// Fills a WeChatGetGiftByCentRuleMyPoint for the current member and attaches it to the
        /// response even when a message is set, so card fields filled before a failure are still
        /// returned.
        /// </summary>
        private static void GetGiftByCentRule(out CrmAppInterface AppInterfaceData, WeChatSeachGift condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string result = string.Empty;
            string resultLog = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatGetGiftByCentRuleMyPoint data = new WeChatGetGiftByCentRuleMyPoint();

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dataReader = null;
            StringBuilder sqlCode = new StringBuilder();
            try
            {
                // If the connection cannot open, the method returns at once with status 1 and no
                // data; this return sits outside the later try, so that finally block does not
                // run.
                conn.Open();
            }
            catch (Exception err)
            {
                result = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = result;
                resultLog = result + " " + err.Message;
                CrmPubUtils.WriteErrorLog("WeChatGetGiftByCentRule:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + resultLog + "\r\n");
                return;
            }
            try
            {
                //获得会员卡信息
                WeChatMemberCardInfo cardInfo = null;
                // This call assigns a new response through its out parameter, replacing the one
                // built above. If it reports a status above 0, the method returns with that status
                // and info, because result stays empty and the finally block leaves them alone.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out cardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                    return;
                data.vipNo = cardInfo.cardCode;
                data.vipType = cardInfo.vipType;
                data.vipName = cardInfo.name;
                data.Point = cardInfo.validCent;

                // Activity dates are compared with the database server's date, not the web server
                // clock.
                DateTime serverTime = DbUtils.GetDbServerTime(cmd);

                //查询最近一期有效的积分兑礼活动
                WeChatGetGiftByCentRuleGiftBill findRuleBill = null;
                cmd.Parameters.Clear();
                sqlCode.Length = 0;
                // Only bills with STATUS 2 for this public account whose KSRQ to JSRQ range
                // contains today qualify; descending JLBH puts the newest bill first, and only
                // that row is read.
                sqlCode.Append(" SELECT JLBH,MDID,CLFS,JLBH_NEW,KSRQ,JSRQ FROM WX_JFFLLPDYD WHERE STATUS=2 ");
                sqlCode.Append(" and PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                sqlCode.Append(" and KSRQ<= ");
                DbUtils.SpellSqlParameter(conn, sqlCode, string.Empty, "KSRQ", string.Empty);
                sqlCode.Append(" and JSRQ>= ");
                DbUtils.SpellSqlParameter(conn, sqlCode, string.Empty, "JSRQ", string.Empty);
                sqlCode.Append(" ORDER BY JLBH DESC ");
                cmd.CommandText = sqlCode.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                // Both date parameters get the same server date, so a bill that starts or ends
                // today still matches.
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "KSRQ", serverTime.Date);
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", serverTime.Date);
                dataReader = cmd.ExecuteReader();
                if (dataReader.Read())
                {
                    findRuleBill = new WeChatGetGiftByCentRuleGiftBill();
                    findRuleBill.billId = DbUtils.GetInt(dataReader, 0);
                    findRuleBill.storeId = DbUtils.GetInt(dataReader, 1);
                    findRuleBill.fixMethod = DbUtils.GetInt(dataReader, 2);
                    findRuleBill.RefreshBillId = DbUtils.GetInt(dataReader, 3);
                    findRuleBill.KSRQ = DbUtils.GetDateTime(dataReader, 4);
                    findRuleBill.JSRQ = DbUtils.GetDateTime(dataReader, 5);
                }
                dataReader.Close();
                cmd.Parameters.Clear();
                // A missing bill, or one with a non-positive id, gives the not-started message
                // while the card fields set above are still returned.
                if (findRuleBill == null || findRuleBill.billId <= 0)
                {
                    result = "活动暂未开始，敬请期待！";
                    return;
                }
                data.billId = findRuleBill.billId;

                WeChatGiftRule oneRule = null;
                if (condition == null)
                    oneRule = PromRuleSearcher.WeChatGiftPool.GetGiftRule(findRuleBill.billId, cardInfo.vipType, findRuleBill.RefreshBillId, AppHtml5InterfaceData.m_authId);
                else
                    oneRule = PromRuleSearcher.WeChatGiftPool.GetGiftRule2(findRuleBill.billId, cardInfo.vipType, findRuleBill.RefreshBillId, condition, AppHtml5InterfaceData.m_authId);
                // A null rule is reported as no gifts for this card type.
                if (oneRule == null)
                {
                    result = "您的卡类型没有可兑换礼品！";
                    return;
                }
                data.vipTypeName = oneRule.vipTypeName;
                data.Note = oneRule.Note;
                data.StoreId = oneRule.StoreId;
                data.StoreName = oneRule.StoreName;

                if (oneRule.item == null || oneRule.item.Count == 0)
                {
                    result = "没有定义兑换礼品！";
                    return;
                }
                // A giftId of 0 fetches exchanged counts for every gift in the bill in one query;
                // gifts without rows fall back to 0 through TryGetValue.
                Dictionary<int, int> changedCounts = GetChangedCounts(cmd, data.billId, 0);
                data.item = new List<WeChatGetGiftByCentRuleGiftItem>();
                foreach (WeChatGiftRuleItem ruleItem in oneRule.item)
                {
                    int changed = 0;
                    changedCounts.TryGetValue(ruleItem.GiftId, out changed);
                    // Each item's availability is judged against the card's valid points read at
                    // the start.
                    data.item.Add(BuildGiftItem(ruleItem, oneRule.StoreId, changed, data.Point));
                }
            }
            catch (Exception err)
            {
                // On an exception, data keeps whatever was filled so far, and the log includes the
                // last SQL text to locate the failing step.
                result = "微信服务处理出错";
                resultLog = result + " " + err.ToString() + " " + cmd.CommandText;
                CrmPubUtils.WriteErrorLog("WeChatGetGiftByCentRule:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + resultLog + "\r\n");
            }
            finally
            {
                conn.Close();
                // Setting the status from result here covers both the messages set before early
                // returns and the exception path.
                if (result.Length > 0)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = result;
                }
                AppInterfaceData.data = data;
            }
        }
        #endregion

        #region 礼品详情
        /// <summary>
        /// 查看积分兑礼活动中某礼品的详情
        /// </summary>
        public static void WeChatGetGiftByCentDetail(out CrmAppInterface AppInterfaceData, WeChatGetGiftByCentDetail condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // The plain version passes no store condition, so the shared method uses
            // LookupPromGiftRule.
            GetGiftByCentDetail(out AppInterfaceData, condition.billId, condition.giftId, null, AppHtml5InterfaceData);
        }

        /// <summary>
        /// 查看积分兑礼活动中某礼品的详情-多次兑换版本（按门店）
        /// </summary>
        public static void WeChatGetGiftByCentDetailMC(out CrmAppInterface AppInterfaceData, WeChatGetGiftByCentDetailMC condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Only the store id from the request is carried into the search condition.
            WeChatSeachGift cons = new WeChatSeachGift();
            cons.storeid = condition.storeid;
            GetGiftByCentDetail(out AppInterfaceData, condition.billId, condition.giftId, cons, AppHtml5InterfaceData);
        }

        /// <summary>
        /// Resolves one gift's rule for the member's card type and returns it in the same shape as
        /// a list item; data stays null on any failure.
        /// </summary>
        private static void GetGiftByCentDetail(out CrmAppInterface AppInterfaceData, int billId, int giftId, WeChatSeachGift cons, AppHtml5Interface AppHtml5InterfaceData)
        {
            string result = string.Empty;
            string resultLog = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatGetGiftByCentRuleGiftItem data = null;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            try
            {
                conn.Open();
            }
            catch (Exception err)
            {
                result = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = result;
                CrmPubUtils.WriteErrorLog("WeChatGetGiftByCentDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + result + " " + err.Message + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo cardInfo = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out cardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                    return;
                DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                int storeId = 0;
                DateTime ljyxq;
                WeChatGiftRuleItem ruleItem = null;
                bool bOK;
                // Both lookups take the server time and public account and return the store id
                // through storeId, which is later stamped on the item.
                if (cons == null)
                    bOK = PromRuleSearcher.LookupPromGiftRule(out result, out ruleItem, cmd, billId, cardInfo.vipType, giftId, serverTime, AppHtml5InterfaceData.publicid, out storeId, AppHtml5InterfaceData.m_authId, true);
                else
                    bOK = PromRuleSearcher.LookupPromGiftRuleMC(out result, out ruleItem, cmd, billId, cardInfo.vipType, giftId, serverTime, AppHtml5InterfaceData.publicid, out storeId, cons, out ljyxq, AppHtml5InterfaceData.m_authId, true);
                // A failed lookup returns at once, and any message it wrote into result is turned
                // into status 1 by the finally block.
                if (!bOK)
                    return;
                if (ruleItem == null)
                {
                    result = "没有可兑换规则!";
                    return;
                }
                int changed = 0;
                // Passing giftId limits the count query to this gift, and the total (or 0) drives
                // the remaining quantity.
                GetChangedCounts(cmd, billId, giftId).TryGetValue(giftId, out changed);
                // validCent is compared with the gift's points requirement to set isok.
                data = BuildGiftItem(ruleItem, storeId, changed, cardInfo.validCent);
            }
            catch (Exception err)
            {
                result = "微信服务处理出错";
                resultLog = result + " " + err.ToString() + " " + cmd.CommandText;
                CrmPubUtils.WriteErrorLog("WeChatGetGiftByCentDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + resultLog + "\r\n");
            }
            finally
            {
                conn.Close();
                if (result.Length > 0)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = result;
                }
                AppInterfaceData.data = data;
            }
        }

        /// <summary>
        /// 本期活动已兑换（待领取和已领取）的礼品数量，按礼品ID；giftId大于0时只查该礼品
        /// </summary>
        private static Dictionary<int, int> GetChangedCounts(DbCommand cmd, int billId, int giftId)
        {
            // Sums LPSL per LPID over this bill's WX_JFFLJL rows with STATUS 0 or 1 and LX 2; for
            // example, two rows for gift 7 with quantities 1 and 2 give counts[7] = 3. The shared
            // command's parameters are cleared first because the ids are appended as literals.
            Dictionary<int, int> counts = new Dictionary<int, int>();
            StringBuilder sqlCode = new StringBuilder();
            cmd.Parameters.Clear();
            sqlCode.Append(" select LPID,SUM(LPSL) from WX_JFFLJL WHERE STATUS in (0,1) and LX=2");
            sqlCode.Append(" AND GZJLBH=").Append(billId);
            if (giftId > 0)
                sqlCode.Append(" AND LPID=").Append(giftId);
            sqlCode.Append(" GROUP BY LPID ");
            cmd.CommandText = sqlCode.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbDataReader dataReader = cmd.ExecuteReader();
            while (dataReader.Read())
            {
                // With GROUP BY each LPID appears once, so the indexer assignment stores one total
                // per gift.
                counts[DbUtils.GetInt(dataReader, 0)] = DbUtils.GetInt(dataReader, 1);
            }
            dataReader.Close();
            return counts;
        }

        /// <summary>
        /// Copies rule fields onto the response item and derives LimitNote, giftCount and isok;
        /// storeId and changedCount come from the caller.
        /// </summary>
        private static WeChatGetGiftByCentRuleGiftItem BuildGiftItem(WeChatGiftRuleItem ruleItem, int storeId, int changedCount, double vipPoint)
        {
            WeChatGetGiftByCentRuleGiftItem item = new WeChatGetGiftByCentRuleGiftItem();
            item.giftId = ruleItem.GiftId;
            item.giftShortName = ruleItem.GiftName;
            item.giftFullName = ruleItem.giftFullName;
            item.giftPoint = ruleItem.GiftPoint;
            item.ExchangeCent = ruleItem.exchangeCent;
            item.imageUrl = ruleItem.image;
            item.picture = ruleItem.Picture;
            item.GiftNote = ruleItem.GiftNote;
            item.giftPrice = ruleItem.lpje;
            item.lpjfs = ruleItem.lpjfs;
            item.lpjes = ruleItem.lpjes;
            item.zffs = ruleItem.bjpay;
            item.storeid = storeId;
            item.ChangedCount = changedCount;
            List<string> notes = new List<string>();
            // Only non-empty limit notes are kept and joined with semicolons, so two notes give
            // "A;B" and none gives an empty string.
            foreach (string note in new string[] { ruleItem.LimitSingleMemberNote, ruleItem.LimitSingleMemberEveryDayNote, ruleItem.LimitOnePromotionNote, ruleItem.LimitOnePromotionEveryDayEveryDayNote })
            {
                if (!string.IsNullOrEmpty(note)) notes.Add(note);
            }
            item.LimitNote = string.Join(";", notes);
            //礼品数量：本期活动限量减去已兑换数量，不限量时为-1
            if (ruleItem.LimitNumberOfOnePromotion > 0)
                item.giftCount = Math.Max(ruleItem.LimitNumberOfOnePromotion - changedCount, 0);
            else
                item.giftCount = -1;
            // With a limit of 10 and 3 exchanged, giftCount is 7; with 12 exchanged it clamps to 0
            // and isok is false. An unlimited gift (-1) depends only on points, so 500 points
            // against an lpjfs of 800 gives false.
            item.isok = item.giftCount != 0 && vipPoint >= ruleItem.lpjfs;
            return item;
        }
        #endregion

        #region 兑换礼品
        /// <summary>
        /// 积分兑换礼品，交给 WeChatSDProc.WeChatSubmitGiftByCent 处理
        /// </summary>
        public static void WeChatSubmitGiftByCent(out CrmAppInterface AppInterfaceData, WeChatSubmitGiftByCent condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // No validation happens here; the response comes entirely from
            // WeChatSDProc.WeChatSubmitGiftByCent.
            SubmitGiftByCent submit = new SubmitGiftByCent();
            submit.giftId = condition.giftId;
            submit.giftNumber = condition.giftNumber;
            submit.billId = condition.billId;
            submit.type = condition.type;
            submit.payjf = condition.payjf;
            submit.payje = condition.payje;
            submit.fhfs = condition.fhfs;
            WeChatSDProc.WeChatSubmitGiftByCent(out AppInterfaceData, submit, AppHtml5InterfaceData);
        }

        /// <summary>
        /// 积分兑换礼品-多次兑换版本，交给 WeChatSDProc.WeChatSubmitGiftByCent 处理
        /// </summary>
        public static void WeChatSubmitGiftByCentMC(out CrmAppInterface AppInterfaceData, WeChatSubmitGiftByCentMC condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // The MC request is copied with the same seven fields, so both endpoints reach the
            // same handler with the same input shape.
            SubmitGiftByCent submit = new SubmitGiftByCent();
            submit.giftId = condition.giftId;
            submit.giftNumber = condition.giftNumber;
            submit.billId = condition.billId;
            submit.type = condition.type;
            submit.payjf = condition.payjf;
            submit.payje = condition.payje;
            submit.fhfs = condition.fhfs;
            WeChatSDProc.WeChatSubmitGiftByCent(out AppInterfaceData, submit, AppHtml5InterfaceData);
        }
        #endregion

        #region 积分支付密码
        //24小时内允许输错支付密码的次数，与礼品卡支付密码（WeChatBuyGiftCardProc）相同
        private const int MaxPswErrCount = 5;

        /// <summary>
        /// 是否已经设置了积分支付密码
        /// </summary>
        public static void WeChatGetIsSetCentPayPsw(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // isSet is only raised to 1 when a non-empty stored password exists; a missing row and
            // an empty value both leave it as constructed.
            string strMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatGetIsSetCentPayPsw data = new WeChatGetIsSetCentPayPsw();
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            try
            {
                conn.Open();
                if (!string.IsNullOrEmpty(GetCentPayPsw(conn, cmd, AppHtml5InterfaceData.unionid)))
                {
                    data.isSet = 1;
                }
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                CrmPubUtils.WriteErrorLog("WeChatGetIsSetCentPayPsw:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strMsg + " " + ex.Message + " " + cmd.CommandText + "\r\n");
            }
            finally
            {
                conn.Close();
            }
            // The status is applied after the finally block, and data is attached even on error.
            if (strMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = strMsg;
            }
            AppInterfaceData.data = data;
        }

        /// <summary>
        /// 确认密码界面校验积分支付密码，输错时记录输入密码次数（WX_PSWJL），24小时内输错5次冻结
        /// </summary>
        public static void WeChatSubmitCentPayPswVerify(out CrmAppInterface AppInterfaceData, WeChatSubmitCentPayPswCon condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // The checks run in a fixed order: password set, then the error count, then the
            // comparison. A frozen account is therefore refused even when the entered password is
            // correct.
            string strMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            StringBuilder stbSql = new StringBuilder();
            try
            {
                conn.Open();
                string unionid = AppHtml5InterfaceData.unionid;
                string passwordDb = GetCentPayPsw(conn, cmd, unionid);
                if (string.IsNullOrEmpty(passwordDb))
                {
                    strMsg = "您还未设置支付密码！";
                    return;
                }

                // The same server time anchors the 24-hour window and the timestamps of any new
                // error row, so both use one clock.
                DateTime now = DbUtils.GetDbServerTime(cmd);
                // With four wrong entries in the window, a fifth attempt is still let through; if
                // it is wrong a fifth row is written, and the next attempt within 24 hours is
                // refused here.
                if (GetPswErrCount(conn, cmd, unionid, now) >= MaxPswErrCount)
                {
                    strMsg = "您的支付密码输错次数过多，请24小时后再试！";
                    return;
                }

                // The comparison is exact string equality with the stored value, so the stored
                // password must be in the same format MD5Encrypt produces.
                string pswMd5 = CrmEnCryptUtils.MD5Encrypt(condition.psw);
                if (pswMd5 != passwordDb)
                {
                    //记录输错密码
                    int newid = SeqGenerator.GetSeq("CRMDB", "WX_PSWJL", 1);
                    // The new row id comes from the WX_PSWJL sequence and is appended as a literal
                    // along with the public id, while the other values are bound as parameters.
                    cmd.Parameters.Clear();
                    stbSql.Length = 0;
                    stbSql.Append("insert into WX_PSWJL(JLBH,UNIONID,OPENID,PUBLICID,PASSWORD,DJSJ,RQ) values(").Append(newid);
                    DbUtils.SpellSqlParameter(conn, stbSql, ",", "UNIONID", "");
                    DbUtils.SpellSqlParameter(conn, stbSql, ",", "OPENID", "");
                    stbSql.Append(",").Append(AppHtml5InterfaceData.publicid);
                    DbUtils.SpellSqlParameter(conn, stbSql, ",", "PASSWORD", "");
                    DbUtils.SpellSqlParameter(conn, stbSql, ",", "DJSJ", "");
                    DbUtils.SpellSqlParameter(conn, stbSql, ",", "RQ", "");
                    stbSql.Append(")");
                    cmd.CommandText = stbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid);
                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                    DbUtils.AddStrInputParameterAndValue(cmd, 300, "PASSWORD", pswMd5);
                    // DJSJ carries the full time that the window query compares against, and RQ
                    // only the date.
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", now);
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", now.Date);
                    cmd.ExecuteNonQuery();
                    strMsg = "您的支付密码不正确！";
                    return;
                }
                // A correct password writes no row and leaves earlier error rows in place, so they
                // keep counting until they age out of the window.
                AppInterfaceData.apiStatus = 0;
                AppInterfaceData.data = "密码验证成功！";
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                CrmPubUtils.WriteErrorLog("WeChatSubmitCentPayPswVerify:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strMsg + " " + ex.Message + " " + cmd.CommandText + "\r\n");
            }
            finally
            {
                conn.Close();
                // On every failure path data is not set, and status 1 carries the message.
                if (strMsg.Length > 0)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                }
            }
        }

        /// <summary>
        /// 积分支付密码是否可用：已设置且24小时内输错次数未达上限
        /// </summary>
        public static void WeChatGetCentPayPswValid(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string strMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatCentPayPswValid data = new WeChatCentPayPswValid();
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            try
            {
                conn.Open();
                if (!string.IsNullOrEmpty(GetCentPayPsw(conn, cmd, AppHtml5InterfaceData.unionid)))
                {
                    data.isSet = 1;
                }
                // leftCount is max(5 - errors, 0), so three errors in the window leave 2 and seven
                // leave 0. Errors are counted even when no password is set, but isValid needs both
                // a set password and leftCount above 0.
                int errCount = GetPswErrCount(conn, cmd, AppHtml5InterfaceData.unionid, DbUtils.GetDbServerTime(cmd));
                data.leftCount = Math.Max(MaxPswErrCount - errCount, 0);
                data.isValid = (data.isSet == 1 && data.leftCount > 0) ? 1 : 0;
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                CrmPubUtils.WriteErrorLog("WeChatGetCentPayPswValid:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strMsg + " " + ex.Message + " " + cmd.CommandText + "\r\n");
            }
            finally
            {
                conn.Close();
            }
            if (strMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = strMsg;
            }
            AppInterfaceData.data = data;
        }

        //已设置的积分支付密码（MD5），未设置时为空
        private static string GetCentPayPsw(DbConnection conn, DbCommand cmd, string unionid)
        {
            // Reads the first WX_CENTPAYPSW row for the unionid and clears parameters before and
            // after, so the shared command is ready for the next query; with no row the result is
            // an empty string.
            string password = string.Empty;
            StringBuilder stbSql = new StringBuilder();
            cmd.Parameters.Clear();
            stbSql.Append(" select PASSWORD from WX_CENTPAYPSW where UNIONID=");
            DbUtils.SpellSqlParameter(conn, stbSql, "", "UNIONID", "");
            cmd.CommandText = stbSql.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid);
            DbDataReader dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                password = DbUtils.GetString(dr, 0);
            }
            dr.Close();
            cmd.Parameters.Clear();
            return password;
        }

        //24小时内输错支付密码的次数
        private static int GetPswErrCount(DbConnection conn, DbCommand cmd, string unionid, DateTime now)
        {
            // Counts rows at or after now minus 24 hours: with now at 15:00, an error at 15:00
            // yesterday still counts and one at 14:59 does not.
            int count = 0;
            StringBuilder stbSql = new StringBuilder();
            cmd.Parameters.Clear();
            stbSql.Append(" select count(1) from WX_PSWJL where UNIONID=");
            DbUtils.SpellSqlParameter(conn, stbSql, "", "UNIONID", "");
            stbSql.Append(" and DJSJ>=");
            DbUtils.SpellSqlParameter(conn, stbSql, "", "DJSJ", "");
            cmd.CommandText = stbSql.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid);
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", now.AddHours(-24));
            DbDataReader dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                count = DbUtils.GetInt(dr, 0);
            }
            dr.Close();
            cmd.Parameters.Clear();
            return count;
        }
        #endregion
    }

    /// <summary>
    /// 积分支付密码是否可用
    /// </summary>
    public class WeChatCentPayPswValid
    {
        public int isSet { get; set; }//0-未设置 1-已设置
        public int isValid { get; set; }//0-不可用（未设置或已冻结） 1-可用
        public int leftCount { get; set; }//24小时内还可输错的次数
    }
}
