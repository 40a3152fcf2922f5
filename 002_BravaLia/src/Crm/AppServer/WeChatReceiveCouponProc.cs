/*
 * Serves the member-facing coupon endpoints of the CRM app server. It lists the coupon-claim
 * activity open at a store, claims one coupon, shows one coupon's details, and builds a coupon
 * center that also covers code coupons and gift packages. Every public method follows the same
 * steps: create a fresh CrmAppInterface, open a "CRMDB" connection, resolve the member through
 * PromProc.FindVipBaseInformation, read the database server time, run SQL and rule lookups, and
 * close the connection in a finally block. Failures are reported by setting apiStatus to 1 with a
 * message in info rather than by throwing. The rule caches and limit checks live in
 * PromRuleSearcher and PromProc; these methods combine their results with per-member counts read
 * here.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Text;
using EVVONEX.Pub;
using BravaLia.Pub;


namespace BravaLia.Crm.AppServer {
    /// <summary>
    /// 微信优惠券接收服务
    /// </summary>
    public class WeChatReceiveCouponProc {

        /// <summary>
        /// Returns the number of whole seconds between the given time and the Unix epoch expressed
        /// in the machine's local time zone, so a local DateTime yields the usual Unix timestamp.
        /// Callers only subtract two results: an end date exactly two days after the server time
        /// gives 172800. The cast to int drops fractional seconds.
        /// </summary>
        private static int ConvertDateTimeInt(System.DateTime time) {
            // The epoch literal has an unspecified kind, which TimeZone.ToLocalTime treats as UTC,
            // so startTime is the epoch shifted into local wall-clock time.
            System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            // DateTime subtraction ignores Kind, so both operands are compared as plain wall-clock
            // values.
            return (int) (time - startTime).TotalSeconds;
        }
        #region 获取优惠券领用活动List
        /// <summary>
        /// 获取优惠券领用活动List
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        /// <param name="condition"></param>
        public static void WeChatGetCouponBill(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData
          , WeChatRecieveCon condition) {

            // str holds the user-facing message and errorStr the longer log text; after the
            // finally block a non-empty str is copied into info with apiStatus 1.
            string str = string.Empty;
            string errorStr = string.Empty;
            // FindVipBaseInformation assigns this out parameter again, so the instance and
            // timestamp created here only reach the caller when opening the connection fails.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            WeChatCouponBillList outInfo = new WeChatCouponBillList();
            int vipId = 0;
            int billId = 0;
            int vipType = 0;
            // The connection is closed in the outer finally, which runs on every return path,
            // including the early returns inside the inner try blocks.
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            // One command object serves every query in the method; CommandText and Parameters are
            // reset before each reuse, and the catch blocks log whatever CommandText was last
            // assigned.
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sqlStr = new StringBuilder();

            try {
            //打开数据库连接
            try {
                conn.Open();
            }
            catch(Exception ex) {
                str = "微信服务处理出错";
                // MyDbException messages are logged on their own; any other exception also logs
                // the SQL last set on cmd, which is still empty when opening the connection fails.
                if (ex is MyDbException) {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    errorStr = str + " " + ex.Message;
                }
                else {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    errorStr = str + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetCouponBill:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + errorStr + "\r\n");
                return;
            }
            #region 任务相关
            try {
                WeChatMemberCardInfo vipInfo = null;
                // Resolves the member from the H5 request data and replaces AppInterfaceData with
                // its own response; a positive apiStatus means the member could not be resolved
                // and that response is returned unchanged.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipInfo, AppHtml5InterfaceData,
                    cmd);
                if (AppInterfaceData.apiStatus > 0) {
                    return;
                }
                // vipInfo is read only after apiStatus was checked to be zero.
                vipId = vipInfo.vipId;
                vipType = vipInfo.vipType;
                int publicid = AppHtml5InterfaceData.publicid;
                string unionid = AppHtml5InterfaceData.unionid;
                int mdId = 0;
                // A positive storeId in the request wins; zero or a negative value falls back to
                // the store that CrmPubUtils.GetDefaultStore picks from the public account id and
                // unionid.
                if (condition.storeId > 0) {
                    mdId = condition.storeId;
                }
                else {
                    mdId = CrmPubUtils.GetDefaultStore(cmd, publicid, unionid, conn);
                }

                // 比对当前服务器时间查询当前领取的活动
                DateTime servertime = DbUtils.GetDbServerTime(cmd);

                #region 获取活动ID
                // Finds an activity row with STATUS=2 for this store whose KSRQ..JSRQ range
                // contains the database date. Only the first row read is used, and with no ORDER
                // BY the database decides which row that is when several activities overlap.
                sqlStr.Length = 0;
                sqlStr.Append("select JLBH from MOBILE_YHQDYD where STATUS=2");
                // The PUBLICID filter is added only for publicid values below 9000; for any larger
                // value, activities of every public account match.
                if (publicid < 9000) {
                    sqlStr.Append(" and PUBLICID=").Append(publicid);
                }
                sqlStr.Append(" and MDID=").Append(mdId);
                sqlStr.Append(" and KSRQ<= ");
                // SpellSqlParameter appends the provider-specific placeholder for RQ; both bounds
                // use the same name RQ, and one RQ parameter is added after the SQL has been
                // logged.
                DbUtils.SpellSqlParameter(conn, sqlStr, "", "RQ", "");
                sqlStr.Append(" and JSRQ>= ");
                DbUtils.SpellSqlParameter(conn, sqlStr, "", "RQ", "");

                cmd.CommandText = sqlStr.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                // servertime.Date drops the time of day, so both bounds are compared against
                // midnight of the database date.
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", servertime.Date);
                dr = cmd.ExecuteReader();
                if (dr.Read()) {
                    billId = DbUtils.GetInt(dr, 0);
                }
                // The reader must be closed before cmd runs another statement, and clearing the
                // parameters keeps RQ from being sent with the next query.
                dr.Close();
                cmd.Parameters.Clear();
                #endregion

                // billId stays 0 when no row matched, and the not-started message is returned;
                // this also covers an activity that has already ended.
                if (billId <= 0) {
                    str = "活动暂未开始";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    return;
                }

                // The activity's rules come from the in-memory PromRuleSearcher.CouponList cache,
                // keyed by the bill id and the request's m_authId, not from a fresh query.
                WeChatCouponBill item = PromRuleSearcher.CouponList.GetRule(billId, AppHtml5InterfaceData.m_authId);
                
                if (item != null && item.ruleItems.Count > 0) {
                    if (outInfo.CouponList == null)
                        outInfo.CouponList = new List<WeChatCouponBill>();
                    WeChatCouponBill resultBill = new WeChatCouponBill();
                    // FindPromCouponViptypeRule narrows the cached bill to the rule items for this
                    // member's card type and store; its return value replaces the empty instance
                    // made just above. A null or empty ruleItems list ends the call with the
                    // no-rule message.
                    resultBill = PromRuleSearcher.FindPromCouponViptypeRule(item, vipType, mdId);//获取当前优惠券活动规则
                    if (resultBill.ruleItems != null) {
                        if (resultBill.ruleItems.Count != 0) {
                            for (int i = 0 ; i < resultBill.ruleItems.Count ; i++) {
                                // endTime is a countdown in seconds from database time to the
                                // item's end date: an endDate one hour after servertime gives
                                // 3600, and a past endDate gives a negative value.
                                resultBill.ruleItems[i].endTime = ConvertDateTimeInt(resultBill.ruleItems[i].endDate) - ConvertDateTimeInt(servertime);
                                // A vipType of -1 skips the per-member limit check, and canReceive
                                // is set to 0 directly.
                                if (vipType != -1) {
                                    string prompt = string.Empty;
                                    // checkLimit evaluates the item's receive limits for this
                                    // member at servertime; the prompt it returns is stored only
                                    // in the branch where it returns false, while the other branch
                                    // only sets canReceive.
                                    if (!PromProc.WeChatPromCouponProc.checkLimit(out prompt, cmd, vipId, servertime, resultBill.ruleItems[i])) {
                                        resultBill.ruleItems[i].canReceive = 1;
                                        resultBill.ruleItems[i].prompt = prompt;
                                    }
                                    else
                                        resultBill.ruleItems[i].canReceive = 0;
                                }

                                else {
                                    resultBill.ruleItems[i].canReceive = 0;
                                }

                            }
                        }
                        else {
                            str = "没有规则";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = str;
                            return;
                        }
                    }
                    else {
                        str = "没有规则";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = str;
                        return;
                    }
                    // Only one bill is read above, so CouponList has at most one entry.
                    outInfo.CouponList.Add(resultBill);
                }
                else {
                    str = "没有规则";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    return;
                }
            }


            catch(Exception ex) {
                // Any exception from the member lookup, the SQL or rule processing lands here; the
                // response is marked failed and the method returns before data is set.
                str = "微信服务处理出错";
                if (ex is MyDbException) {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    errorStr = str + " " + ex.Message;
                }
                else {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    errorStr = str + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetCouponBill:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + errorStr + "\r\n");
                return;
            }
            #endregion
            }
            finally {
                // Closing here also covers the early returns above, because finally runs whenever
                // control leaves the try block.
                conn.Close();
            }

            // On the paths shown, every place that sets str also returns, so str is empty here and
            // only data is set.
            if (str.Length > 0) {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = str;
            }
            // outInfo is attached only on this path, so failed calls carry no data.
            AppInterfaceData.data = outInfo;
        }
        #endregion

        #region 获取APP优惠券领用活动List
        /// <summary>
        /// 获取优惠券领用活动List
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        /// <param name="mdid"></param>
        public static void WeChatGetCouponBillAPP(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData
          , int mdid)
        {

            // Follows the same steps as WeChatGetCouponBill, except the store comes straight from
            // the mdid argument with no default-store fallback.
            string str = string.Empty;
            string errorStr = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            // As in the other methods, this response object survives only if opening the
            // connection fails, because the member lookup assigns a new one.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            WeChatCouponBillList outInfo = new WeChatCouponBillList();
            int vipId = 0;
            int billId = 0;
            int vipType = 0;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sqlStr = new StringBuilder();

            try
            {
            //打开数据库连接
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                str = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    errorStr = str + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    errorStr = str + " " + ex.Message + " " + cmd.CommandText;
                }
                // The log label reads WeChatGetCouponBill, so error-log entries from both list
                // methods carry the same name and are told apart only by their context.
                CrmPubUtils.WriteErrorLog("WeChatGetCouponBill:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + errorStr + "\r\n");
                return;
            }
            #region 任务相关
            try
            {
                WeChatMemberCardInfo vipInfo = null;
                // This call replaces AppInterfaceData; a positive apiStatus returns its response
                // as is.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipInfo, AppHtml5InterfaceData,
                    cmd);
                if (AppInterfaceData.apiStatus > 0)
                {
                    return;
                }
                vipId = vipInfo.vipId;
                vipType = vipInfo.vipType;
                int publicid = AppHtml5InterfaceData.publicid;
                string unionid = AppHtml5InterfaceData.unionid;
                // mdid is used as given, so zero or a negative value queries activities with that
                // MDID.
                int mdId = mdid;

                // 比对当前服务器时间查询当前领取的活动
                DateTime servertime = DbUtils.GetDbServerTime(cmd);

                #region 获取活动ID
                sqlStr.Length = 0;
                sqlStr.Append("select JLBH from MOBILE_YHQDYD where STATUS=2");
                // Same rule as the other list: PUBLICID is filtered only when publicid is below
                // 9000.
                if (publicid < 9000)
                {
                    sqlStr.Append(" and PUBLICID=").Append(publicid);
                }
                sqlStr.Append(" and MDID=").Append(mdId);
                sqlStr.Append(" and KSRQ<= ");
                DbUtils.SpellSqlParameter(conn, sqlStr, "", "RQ", "");
                sqlStr.Append(" and JSRQ>= ");
                DbUtils.SpellSqlParameter(conn, sqlStr, "", "RQ", "");

                cmd.CommandText = sqlStr.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", servertime.Date);
                // Only the first row is read, so at most one activity is returned.
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    billId = DbUtils.GetInt(dr, 0);
                }
                dr.Close();
                cmd.Parameters.Clear();
                #endregion

                // With no matching activity, the not-started message is returned.
                if (billId <= 0)
                {
                    str = "活动暂未开始";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    return;
                }

                // The rules are read from the PromRuleSearcher.CouponList cache by bill id and
                // m_authId.
                WeChatCouponBill item = PromRuleSearcher.CouponList.GetRule(billId,AppHtml5InterfaceData.m_authId);

                if (item != null && item.ruleItems.Count > 0)
                {
                    if (outInfo.CouponList == null)
                        outInfo.CouponList = new List<WeChatCouponBill>();
                    WeChatCouponBill resultBill = new WeChatCouponBill();
                    resultBill = PromRuleSearcher.FindPromCouponViptypeRule(item, vipType, mdId);//获取当前优惠券活动规则
                    if (resultBill.ruleItems != null)
                    {
                        if (resultBill.ruleItems.Count != 0)
                        {
                            for (int i = 0; i < resultBill.ruleItems.Count; i++)
                            {
                                // The same seconds countdown as in WeChatGetCouponBill, measured
                                // from the database time.
                                resultBill.ruleItems[i].endTime = ConvertDateTimeInt(resultBill.ruleItems[i].endDate) - ConvertDateTimeInt(servertime);
                                if (vipType != -1)
                                {
                                    string prompt = string.Empty;
                                    // Mirrors WeChatGetCouponBill: the prompt is stored only when
                                    // checkLimit returns false, and vipType -1 skips the check
                                    // with canReceive 0.
                                    if (!PromProc.WeChatPromCouponProc.checkLimit(out prompt, cmd, vipId, servertime, resultBill.ruleItems[i]))
                                    {
                                        resultBill.ruleItems[i].canReceive = 1;
                                        resultBill.ruleItems[i].prompt = prompt;
                                    }
                                    else
                                        resultBill.ruleItems[i].canReceive = 0;
                                }

                                else
                                {
                                    resultBill.ruleItems[i].canReceive = 0;
                                }

                            }
                        }
                        else
                        {
                            str = "没有规则";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = str;
                            return;
                        }
                    }
                    else
                    {
                        str = "没有规则";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = str;
                        return;
                    }
                    // At most one bill is added, matching the single row read above.
                    outInfo.CouponList.Add(resultBill);
                }
                else
                {
                    str = "没有规则";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    return;
                }
            }


            catch (Exception ex)
            {
                // Exceptions mark the response failed and are logged together with the unionid.
                str = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    errorStr = str + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    errorStr = str + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetCouponBill:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + errorStr + "\r\n");
                return;
            }
            #endregion
            }
            finally
            {
                // Runs on every exit from the try block, including the early returns.
                conn.Close();
            }

            if (str.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = str;
            }
            AppInterfaceData.data = outInfo;
        }
        #endregion

        #region 领取优惠券
        /// <summary>
        /// 领取优惠券
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatReceiveCoupon(out CrmAppInterface AppInterfaceData, WeChatRecieveCoupon condition
          , AppHtml5Interface AppHtml5InterfaceData) {
            string str = string.Empty;
            string errorStr = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            string unionid = string.Empty;
            string openid = string.Empty;
            int publicid = 0;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            // resultInfo and account are filled only after conformLimit succeeds; they are then
            // handed to PromProc.SetPromGift, which issues the coupon.
            WeiXinOpenCardRuleBillItem resultInfo = new WeiXinOpenCardRuleBillItem();//优惠券信息
            WeChatCouponBillItems item = new WeChatCouponBillItems();
            WeChatChangeAccoutParameters account = new WeChatChangeAccoutParameters();//分配优惠券参数信息
            StringBuilder sqlStr = new StringBuilder();
            try {
            //打开数据库连接
            try {
                conn.Open();
            }
            catch(Exception ex) {
                str = "微信服务处理出错";
                if (ex is MyDbException) {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    errorStr = str + " " + ex.Message;
                }
                else {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    errorStr = str + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatReceiveCoupon:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + errorStr + "\r\n");
                return;
            }
            #region 事务
            try {
                WeChatMemberCardInfo vipInfo = null;
                // The member lookup replaces AppInterfaceData; a positive apiStatus means the
                // member was not found and the call ends with that response.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipInfo, AppHtml5InterfaceData,
                    cmd);
                if (AppInterfaceData.apiStatus > 0) {
                    return;
                }
                int vipId = vipInfo.vipId;
                int vipType = vipInfo.vipType;
                // cardCode is copied into the gift parameters once the claim record is written.
                string cardCode = vipInfo.cardCode;
                unionid = AppHtml5InterfaceData.unionid;
                openid = AppHtml5InterfaceData.openid;
                publicid = AppHtml5InterfaceData.publicid;
                string storeCode = string.Empty;

                // 比对当前服务器时间查询当前领取的活动
                DateTime servertime = DbUtils.GetDbServerTime(cmd);

                WeChatCouponBill rule = null;
                // LookupPromCouponRule checks the requested activity against this card type,
                // store, m_authId and the database time; a false result returns its message as the
                // response. A true result with a null rule still fails with a separate no-rule
                // message.
                bool restIs = PromRuleSearcher.LookupPromCouponRule(out str, out rule, cmd, vipType, condition.billId, servertime, condition.storeId,AppHtml5InterfaceData.m_authId);
                if (!restIs) {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    return;
                }
                if(rule==null)
                {
                  
                        str = "没有活动规则！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = str;
                        return;
                  
         
                }
                // The invitation check runs only when the rule lists member groups. count is the
                // number of (rule group, member group) pairs with equal ids: rule groups {3,5} and
                // member groups {5,8} give 1 and the member passes, while no shared id gives 0 and
                // the claim is refused.
                if (rule.vipGroupItems != null)
                {
                    List<VipCard_GroupInfo> vipGroupList = null;
               
                    bool flag = true;
                    ICrmBLL Crm = new ICrmBLL();
                    // When GetVipGroupById returns false, the group check is skipped and the claim
                    // goes on; the str it wrote is overwritten by checkLimit's out parameter
                    // below.
                    flag = Crm.GetVipGroupById(vipId, out vipGroupList, out str);
                    if (flag == true)
                    {
                        int count=0;
                        // A null group list leaves count at 0, which refuses the claim.
                        if (vipGroupList != null)
                        {
                            foreach(int i in rule.vipGroupItems)
                            {
                                for (int j = 0; j < vipGroupList.Count; j++)
                                {
                                    if (i == vipGroupList[j].GroupId)
                                    {
                                        count++;
                                    }
                                }
                            }
                        }
                        if(count<=0)
                         {
                                str = "您不是受邀会员,无法参加活动！";
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = str;
                                return;
                         }
                    }
                }
                // finditem picks the rule item for the requested store and coupon from the matched
                // rule.
                item = rule.finditem(condition.storeId, condition.couponId);
                // This writes the coupon and rule ids to the error log on every claim that gets
                // this far, not only on failures.
                CrmPubUtils.WriteErrorLog("WeChatReceiveCoupon:item=" + item.couponId.ToString() + ",time===="+item.ruleId.ToString());
                // checkLimit runs here outside any transaction; a false result returns its
                // message. The claim record itself is written by conformLimit inside the
                // transaction below.
                if (!PromProc.WeChatPromCouponProc.checkLimit(out str , cmd, vipId, servertime , item)){
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    return;
                }

                // Goes on only when checkLimit left no message; a true result with a non-empty str
                // issues nothing, and that str becomes the response after the finally block.
                if (str.Length == 0) {
                    storeCode = CrmPubUtils.GetMDDM(cmd, condition.storeId);
                    // The id of the new claim record is taken from the MOBILE_YHQSQJL sequence
                    // before the transaction begins.
                    int billItemId = SeqGenerator.GetSeq("CRMDB", "MOBILE_YHQSQJL", 1);

                    DbTransaction trans = conn.BeginTransaction();
                    try {
                        // cmd must be enlisted before conformLimit runs, so that its statements
                        // belong to this transaction.
                        cmd.Transaction = trans;
                        //记录领取优惠券记录到数据库
                        restIs = false;
                        // conformLimit writes the claim record keyed by billItemId at servertime;
                        // any message it returns in str makes the transaction roll back below.
                        restIs = PromProc.WeChatPromCouponProc.conformLimit(out str, cmd, openid, unionid, publicid, vipId, billItemId, servertime
                            , item);
                        cmd.Parameters.Clear();

                        if (restIs) {
                            // account describes the gift-issuing request for SetPromGift;
                            // WeChatType, pointType and crmType are fixed values passed through
                            // unchanged.
                            account.billId = billItemId;
                            account.storeId = condition.storeId;
                            account.serverTime = servertime;
                            account.vipId = vipId;
                            account.vipType = vipType;
                            account.WeChatType = 8;
                            account.note = "微信领取优惠券";
                            account.pointType = 0;
                            account.cardCode = cardCode;
                            account.crmType = 1;
                            account.storeCode = storeCode;

                            // resultInfo describes the coupon to issue: amount, coupon id and
                            // valid date come from the matched rule item, and giftType is fixed at
                            // 1.
                            resultInfo.couponMoney = item.amount;
                            resultInfo.giftType = 1;
                            resultInfo.giftId = item.couponId;
                            resultInfo.couponValidDate = item.validDate;
                            resultInfo.vipType = vipType;
                        }

                        // The choice rests on str, not restIs: if conformLimit returns false with
                        // an empty str, the transaction commits, and account and resultInfo keep
                        // their defaults.
                        if (str.Length > 0)
                            trans.Rollback();
                        else
                            trans.Commit();
                    }
                    catch (Exception ex) {
                        // Rolls back before reporting, so the claim record written by conformLimit
                        // is undone; the method then returns and the outer finally closes the
                        // connection.
                        trans.Rollback();

                        str = "微信服务处理出错";
                        if (ex is MyDbException) {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = str;
                            errorStr = str + " " + ex.Message;
                        }
                        else {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = str;
                            errorStr = str + " " + ex.Message + " " + cmd.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatReceiveCoupon:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + errorStr + "\r\n");
                        return;
                    }

                    // 给参与活动的用户领取优惠券
                    if (str.Length == 0) {
                        // Issuing runs after the commit; GetPromPrimaryKey derives the key from
                        // resultInfo, and SetPromGift reports any problem through str.
                        WeChatBillPrimaryKey key = new WeChatBillPrimaryKey();
                        PromProc.GetPromPrimaryKey(resultInfo, out key);
                        PromProc.SetPromGift(out str, cmd, resultInfo, key, account);
                    }

                    if (str.Length == 0) {
                        // The success text is built from the item's store name and coupon name.
                        // It is set only when SetPromGift reported no problem.
                        string prompt = "恭喜您领取到" + item.storeName + item.couponName + "一张！";
                        AppInterfaceData.sysStatus = 0;
                        AppInterfaceData.data = prompt;
                    }
                }
            }
            catch(Exception ex) {
                // Exceptions outside the transaction block, such as from the rule lookups or limit
                // checks, are reported here.
                str = "微信服务处理出错";
                if (ex is MyDbException) {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    errorStr = str + " " + ex.Message;
                }
                else {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    errorStr = str + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatReceiveCoupon:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + errorStr + "\r\n");
                return;
            }
            #endregion
            }
            finally {
                // Runs on every exit from the try block, including the early returns.
                conn.Close();
            }
            // Messages from checkLimit, conformLimit or SetPromGift that did not cause an early
            // return reach info here; on success info is left alone and data holds the prompt.
            if (str.Length > 0) {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = str;
            }
        }
        #endregion

        #region 获取优惠券详情
        /// <summary>
        /// 获取优惠券详情
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        public static void WeChatGetReceiveCouponDetail(out CrmAppInterface AppInterfaceData, WeChatCouponDetailCon condition
          , AppHtml5Interface AppHtml5InterfaceData) {
            string str = string.Empty;
            string errorStr = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            // Fields not found by the queries below keep their default values in the returned
            // detail.
            WeChatCouponDetail outInfo = new WeChatCouponDetail();

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sqlStr = new StringBuilder();

            try {
            //打开数据库连接
            try {
                conn.Open();
            }
            catch(Exception ex) {
                str = "微信服务处理出错";
                if (ex is MyDbException) {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    errorStr = str + " " + ex.Message;
                }
                else {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    errorStr = str + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetReceiveCouponDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + errorStr + "\r\n");
                return;
            }
            #region 获取优惠券详情
            try {
                int mdId = 0;
                int vipType = 0;
                WeChatMemberCardInfo vipInfo = null;
                // The member lookup replaces AppInterfaceData; a positive apiStatus ends the call
                // with that response.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipInfo, AppHtml5InterfaceData,
                    cmd);
                if (AppInterfaceData.apiStatus > 0) {
                    return;
                }
                mdId = vipInfo.vipId;
                // Only vipType from the member record filters the queries below; the store, bill,
                // rule and coupon ids all come from the request.
                vipType = vipInfo.vipType;

                int storeId = condition.storeId;
                int billId = condition.billId;
                int ruleId = condition.ruleId;
                int couponId = condition.couponId;

                // 比对当前服务器时间查询当前领取的活动
                DateTime servertime = DbUtils.GetDbServerTime(cmd);

                // 获取到期时间
                DateTime validDate = DateTime.MinValue;
                sqlStr.Length = 0;
                // The ids are appended as integers, so the SQL text needs no quoting.
                sqlStr.Append(" select JSRQ from MOBILE_YHQDYD where JLBH=").Append(billId);
                cmd.CommandText = sqlStr.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read()) {
                    validDate = DbUtils.GetDateTime(dr, 0);
                }
                dr.Close();
                cmd.Parameters.Clear();

                // 获取优惠券规则相关属性
                sqlStr.Length = 0;
                // Joins the rule's coupon row to YHQDEF to get the coupon name; the row must match
                // rule, store, coupon and card type, and when none does, the detail fields keep
                // their defaults.
                sqlStr.Append(" select A.YHQID,F.YHQMC,A.IMG,A.SYFW,A.YHXQ,A.LQXZ,A.SHOWNAME");
                sqlStr.Append(" from MOBILE_YHQGZITEM_YHQ A,YHQDEF F");
                sqlStr.Append(" where A.YHQID=F.YHQID");
                sqlStr.Append(" and A.GZID=").Append(ruleId);
                sqlStr.Append(" and A.MDID=").Append(storeId);
                sqlStr.Append(" and A.YHQID=").Append(couponId);
                sqlStr.Append(" and A.HYKTYPE=").Append(vipType);
                cmd.CommandText = sqlStr.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read()) {
                    outInfo.couponId = DbUtils.GetInt(dr, 0);
                    // Each text column is read with the configured DbCharSetIsNotChinese flag and
                    // a length cap of 200, 1000 or 10000.
                    outInfo.couponName = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    // The stored image value is passed through ImageMakeBuildWildeUrl before it
                    // reaches the client.
                    outInfo.image = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));//获取图片信息
                    outInfo.validMerchant = DbUtils.GetString(dr, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                    outInfo.discountDetail = DbUtils.GetString(dr, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    outInfo.couponNote = DbUtils.GetString(dr, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    outInfo.showName = DbUtils.GetString(dr, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                }
                dr.Close();
                cmd.Parameters.Clear();

                // 获取优惠券已经下载数
                sqlStr.Length = 0;
                // YFFSL for this rule, store and coupon fills recievedCount; with no row, the
                // count keeps its default.
                sqlStr.Append(" select YFFSL from MOBILE_YHQZX");
                sqlStr.Append(" where GZID=").Append(ruleId);
                sqlStr.Append(" and MDID=").Append(storeId);
                sqlStr.Append(" and YHQID=").Append(couponId);
                cmd.CommandText = sqlStr.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read()) {
                    outInfo.recievedCount = DbUtils.GetInt(dr, 0);//获取已领数量
                }
                dr.Close();
                cmd.Parameters.Clear();

                // 优惠券剩余天数
                TimeSpan spantime = validDate.Date - servertime.Date;
                outInfo.lastDate = "剩余" + spantime.Days.ToString() + "天";
            }
            catch(Exception ex) {
                str = "微信服务处理出错";
                if (ex is MyDbException) {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    errorStr = str + " " + ex.Message;
                }
                else {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    errorStr = str + " " + ex.Message + " " + cmd.CommandText;
                }
                // The failure is logged with the unionid, and the method returns before data is
                // set.
                CrmPubUtils.WriteErrorLog("WeChatGetReceiveCouponDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + errorStr + "\r\n");
                return;
            }
            #endregion
            }
            finally {
                // Closes the connection on every exit, including the early returns.
                conn.Close();
            }

            if (str.Length > 0) {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = str;
            }
            AppInterfaceData.data = outInfo;
        }
        #endregion

        #region 获取优惠券中心List
        /// <summary>
        /// 获取优惠券领用活动List
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        /// <param name="condition"></param>
        public static void WeChatGetCouponBillCenter(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData
          , WeChatRecieveCon condition) {

            string str = string.Empty;
            string errorStr = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            // Two lists are built: offerCodeCouponList with code coupons and gift packages, and
            // CouponList with claimable coupons from every open activity. The call fails only when
            // both are empty.
            WeChatCouponCenterList outInfo = new WeChatCouponCenterList();
            List<WeChatCouponCenterBillList> bills = new List<WeChatCouponCenterBillList>();
            int vipId = 0;
            int billId = 0;
            int vipType = 0;
            // beginTimeNum is passed unchanged to LookupCodeCouponRuleAPP.
            int beginTimeNum = -1;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sqlStr = new StringBuilder();

            try {
            //打开数据库连接
            try {
                conn.Open();
            }
            catch(Exception ex) {
                str = "微信服务处理出错";
                if (ex is MyDbException) {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    errorStr = str + " " + ex.Message;
                }
                else {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    errorStr = str + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetCouponBill:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + errorStr + "\r\n");
                return;
            }
            #region 任务相关
            try {
                WeChatMemberCardInfo vipInfo = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipInfo, AppHtml5InterfaceData,
                    cmd);
                // The member lookup replaces AppInterfaceData; a positive apiStatus returns that
                // response.
                if (AppInterfaceData.apiStatus > 0) {
                    return;
                }
                vipId = vipInfo.vipId;
                vipType = vipInfo.vipType;
                int publicid = AppHtml5InterfaceData.publicid;
                string unionid = AppHtml5InterfaceData.unionid;
                // The unionid is placed inside SQL text literals below, so single quotes are
                // doubled first: a'b becomes a''b, and a null unionid becomes an empty string.
                string unionidSql = (unionid ?? string.Empty).Replace("'", "''");
                // A storeId of 0 or less adds no store filter to the activity query further down.
                int storeId = condition.storeId;
                string openid = AppHtml5InterfaceData.openid;

                // 比对当前服务器时间查询当前领取的活动
                DateTime servertime = DbUtils.GetDbServerTime(cmd);


                WeChatReceiveCodeCouponInfo item = new WeChatReceiveCodeCouponInfo();
                outInfo.offerCodeCouponList = new List<WeChatCodeCouponRule>();
                // LookupCodeCouponRuleAPP fills the list passed in, so the list is created first;
                // each returned rule carries its own storeId, which the per-item queries use
                // instead of the request's store.
                PromRuleSearcher.LookupCodeCouponRuleAPP(outInfo.offerCodeCouponList, cmd, servertime, publicid, beginTimeNum, conn, storeId,AppHtml5InterfaceData.m_authId);
                if (outInfo.offerCodeCouponList.Count > 0) {
                    foreach (WeChatCodeCouponRule resultBill in outInfo.offerCodeCouponList) {
                        if (resultBill.ruleItems != null) {
                            for (int i = 0 ; i < resultBill.ruleItems.Count ; i++) {
                                // The same seconds countdown as in the other list methods,
                                // measured from database time.
                                resultBill.ruleItems[i].endTime = ConvertDateTimeInt(resultBill.ruleItems[i].endDate) - ConvertDateTimeInt(servertime);
                                cmd.Parameters.Clear();
                                sqlStr.Length = 0;
                                // YFFSL for this promotion, code coupon, rule, face value, account
                                // and store becomes usedNumber; with no row, usedNumber keeps the
                                // value the lookup gave it.
                                sqlStr.Append("select YFFSL from WX_BMQFFXZ where CXID = ").Append(resultBill.promId);
                                sqlStr.Append(" and BMQID = ").Append(resultBill.ruleItems[i].codeCouponId);
                                sqlStr.Append(" and BMQFFGZID = ").Append(resultBill.ruleItems[i].ruleId);
                                // The face value is matched by rounding the difference to two
                                // decimals: MZJE 10.004 against faceValue 10 gives
                                // round(0.004,2)=0 and matches, while 10.01 does not.
                                sqlStr.Append(" and round(MZJE - ").Append(resultBill.ruleItems[i].faceValue).Append(",2) = 0 ");
                                sqlStr.Append(" and PUBLICID=").Append(publicid);
                                sqlStr.Append(" and MDID=").Append(resultBill.storeId);
                                cmd.CommandText = sqlStr.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                dr = cmd.ExecuteReader();
                                if (dr.Read()) {
                                    resultBill.ruleItems[i].usedNumber = DbUtils.GetInt(dr, 0);
                                }
                                dr.Close();
                                cmd.Parameters.Clear();

                                // status starts at 0 and becomes 1 when the member already has a
                                // claim record for this promotion, coupon and rule under this
                                // account, unionid and store.
                                resultBill.ruleItems[i].status = 0;
                                sqlStr.Length = 0;
                                sqlStr.Append("select 1 from BMQ_LQJL a,BMQ_LQJLITEM b where a.JLBH = b.JLBH and a.CXID = ").Append(resultBill.promId);
                                sqlStr.Append(" and a.BMQID = ").Append(resultBill.ruleItems[i].codeCouponId);
                                sqlStr.Append(" and b.BMQFFGZID = ").Append(resultBill.ruleItems[i].ruleId);
                                sqlStr.Append(" and b.HYID = ").Append(vipId);
                                sqlStr.Append(" and b.PUBLICID=").Append(publicid);
                                sqlStr.Append(" and b.UNIONID='").Append(unionidSql).Append("'");
                                sqlStr.Append(" and a.MDID=").Append(resultBill.storeId);
                                cmd.CommandText = sqlStr.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                dr = cmd.ExecuteReader();
                                if (dr.Read()) {
                                    resultBill.ruleItems[i].status = 1;
                                }
                                dr.Close();
                                cmd.Parameters.Clear();

                                // item is a single instance reused for every row; each field set
                                // below is overwritten before the limit check, so it reflects the
                                // current rule item.
                                item.billId = resultBill.ruleItems[i].billId;
                                item.ruleId = resultBill.ruleItems[i].ruleId;
                                item.codeCouponId = resultBill.ruleItems[i].codeCouponId;
                                item.promId = resultBill.promId;
                                item.faceValue = resultBill.ruleItems[i].faceValue;
                                item.limitNumber = resultBill.ruleItems[i].limitNumber;
                                item.limitNumberOfEveryDay = resultBill.ruleItems[i].limitNumberOfEveryDay;
                                item.limitNumberOfSingleMember = resultBill.ruleItems[i].limitNumberOfSingleMember;
                                item.limitNumberOfSingleMemberEveryDay = resultBill.ruleItems[i].limitNumberOfSingleMemberEveryDay;
                                item.promptOfAllLimit = resultBill.ruleItems[i].promptOfAllLimit;
                                item.promptOfEveryDayLimit = resultBill.ruleItems[i].promptOfEveryDayLimit;
                                item.promptOfSingleMemberLimit = resultBill.ruleItems[i].promptOfSingleMemberLimit;
                                item.promptOfSingleMemberEveryDayLimit = resultBill.ruleItems[i].promptOfSingleMemberEveryDayLimit;

                                string prompt = string.Empty;
                                // Expiry is checked first: a server date later than validDate
                                // makes the item unclaimable with an expired prompt, and the limit
                                // check is skipped.
                                if (servertime.Date.CompareTo(resultBill.ruleItems[i].validDate) > 0) {
                                    resultBill.ruleItems[i].canReceive = 0;
                                    resultBill.ruleItems[i].prompt = "券已过期！";
                                }
                                else if (!PromProc.checkCodeCouponLimit(out prompt, cmd, vipId, 1, servertime, item, publicid, openid, unionid,conn,resultBill.storeId)) {

                                    // checkCodeCouponLimit returned false, so its prompt is shown
                                    // and the item cannot be claimed.
                                    resultBill.ruleItems[i].canReceive = 0;
                                    resultBill.ruleItems[i].prompt = prompt;
                                }
                                else {
                                    resultBill.ruleItems[i].canReceive = 1;
                                }

                                // percent is usedNumber as a share of totalNumber, rounded up: 3
                                // of 7 gives 42.86 and then 43. A totalNumber of 0 skips the
                                // division and leaves percent unset.
                                if (resultBill.ruleItems[i].totalNumber > 0) {
                                    resultBill.ruleItems[i].percent = Math.Ceiling(resultBill.ruleItems[i].usedNumber * 100d / resultBill.ruleItems[i].totalNumber);
                                }
                            }
                        }
                        // Gift packages go through the same steps as code coupons, using the _LB
                        // tables keyed by LBID and checkCodeCouponLBLimit; no face-value filter is
                        // applied.
                        if (resultBill.LBItems != null) {
                            for (int i = 0 ; i < resultBill.LBItems.Count ; i++) {
                                resultBill.LBItems[i].endTime = ConvertDateTimeInt(resultBill.LBItems[i].endDate) - ConvertDateTimeInt(servertime);
                                cmd.Parameters.Clear();
                                sqlStr.Length = 0;
                                sqlStr.Append("select YFFSL from WX_BMQFFXZ_LB where CXID = ").Append(resultBill.promId);
                                sqlStr.Append(" and LBID = ").Append(resultBill.LBItems[i].giftPackageId);
                                sqlStr.Append(" and BMQFFGZID = ").Append(resultBill.LBItems[i].ruleId);
                                sqlStr.Append(" and PUBLICID=").Append(publicid);
                                sqlStr.Append(" and MDID=").Append(resultBill.storeId);
                                cmd.CommandText = sqlStr.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                dr = cmd.ExecuteReader();
                                if (dr.Read()) {
                                    resultBill.LBItems[i].usedNumber = DbUtils.GetInt(dr, 0);
                                }
                                dr.Close();
                                cmd.Parameters.Clear();

                                resultBill.LBItems[i].status = 0;
                                sqlStr.Length = 0;
                                // status becomes 1 when this member already holds a claim record
                                // for the package under this account, unionid and store.
                                sqlStr.Append("select 1 from BMQ_LQJL_LB a,BMQ_LQJLITEM_LB b where a.JLBH = b.JLBH and a.CXID = ").Append(resultBill.promId);
                                sqlStr.Append(" and a.LBID = ").Append(resultBill.LBItems[i].giftPackageId);
                                sqlStr.Append(" and b.BMQFFGZID = ").Append(resultBill.LBItems[i].ruleId);
                                sqlStr.Append(" and b.HYID = ").Append(vipId);
                                sqlStr.Append(" and b.PUBLICID=").Append(publicid);
                                sqlStr.Append(" and b.UNIONID='").Append(unionidSql).Append("'");
                                sqlStr.Append(" and a.MDID=").Append(resultBill.storeId);
                                cmd.CommandText = sqlStr.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                dr = cmd.ExecuteReader();
                                if (dr.Read()) {
                                    resultBill.LBItems[i].status = 1;
                                }
                                dr.Close();
                                cmd.Parameters.Clear();

                                // The shared item is refilled from the package row before its
                                // limit check; fields not listed keep their last assigned values.
                                item.billId = resultBill.LBItems[i].billId;
                                item.ruleId = resultBill.LBItems[i].ruleId;
                                item.codeCouponId = resultBill.LBItems[i].codeCouponId;
                                item.promId = resultBill.promId;
                                item.limitNumber = resultBill.LBItems[i].limitNumber;
                                item.limitNumberOfEveryDay = resultBill.LBItems[i].limitNumberOfEveryDay;
                                item.limitNumberOfSingleMember = resultBill.LBItems[i].limitNumberOfSingleMember;
                                item.limitNumberOfSingleMemberEveryDay = resultBill.LBItems[i].limitNumberOfSingleMemberEveryDay;
                                item.promptOfAllLimit = resultBill.LBItems[i].promptOfAllLimit;
                                item.promptOfEveryDayLimit = resultBill.LBItems[i].promptOfEveryDayLimit;
                                item.promptOfSingleMemberLimit = resultBill.LBItems[i].promptOfSingleMemberLimit;
                                item.promptOfSingleMemberEveryDayLimit = resultBill.LBItems[i].promptOfSingleMemberEveryDayLimit;

                                string prompt = string.Empty;
                                // A server date past validDate marks the package expired, and its
                                // limit check is skipped.
                                if (servertime.Date.CompareTo(resultBill.LBItems[i].validDate) > 0) {
                                    resultBill.LBItems[i].canReceive = 0;
                                    resultBill.LBItems[i].prompt = "券包已过期！";
                                }
                                else if (!PromProc.checkCodeCouponLBLimit(out prompt, cmd, vipId, 1, servertime, item, publicid, openid, unionid, conn,resultBill.storeId)) {
                                    resultBill.LBItems[i].prompt = prompt;
                                    resultBill.LBItems[i].canReceive = 0;
                                }
                                else {
                                    resultBill.LBItems[i].canReceive = 1;
                                }

                                // Rounded-up share of packages handed out; a totalNumber of 0
                                // leaves percent unset.
                                if (resultBill.LBItems[i].totalNumber > 0) {
                                    resultBill.LBItems[i].percent = Math.Ceiling(resultBill.LBItems[i].usedNumber * 100d / resultBill.LBItems[i].totalNumber);
                                }
                            }
                        }
                    }
                }

                #region 获取活动ID
                //条件改为按门店查询,参数加入门店ID
                sqlStr.Length = 0;
                // Unlike the single-activity lists, this reads every open activity with its store
                // id, highest JLBH first.
                sqlStr.Append("select JLBH,MDID from MOBILE_YHQDYD where STATUS=2");
                if (publicid < 9000) {
                    sqlStr.Append(" and PUBLICID=").Append(publicid);
                }
                // The store filter is skipped only when the MD_QFBJ setting is exactly "false"; a
                // missing setting (null) or any other value keeps it, and it applies only for a
                // positive storeId.
                string param = ConfigurationManager.AppSettings["MD_QFBJ"];
                if (param != "false"){
                if (storeId > 0) sqlStr.Append(" and MDID=").Append(storeId);
                }
                sqlStr.Append(" and KSRQ<= ");
                DbUtils.SpellSqlParameter(conn, sqlStr, "", "RQ", "");
                sqlStr.Append(" and JSRQ>= ");
                DbUtils.SpellSqlParameter(conn, sqlStr, "", "RQ", "");
                sqlStr.Append(" order by JLBH desc");
                cmd.CommandText = sqlStr.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                // A single RQ value, the database date at midnight, serves both window bounds.
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", servertime.Date);
                dr = cmd.ExecuteReader();
                while (dr.Read()) {
                    WeChatCouponCenterBillList entity = new WeChatCouponCenterBillList();
                    entity.billId = DbUtils.GetInt(dr, 0);
                    entity.storeId = DbUtils.GetInt(dr, 1);
                    bills.Add(entity);
                }
                dr.Close();
                cmd.Parameters.Clear();
                #endregion

                if (bills.Count > 0) {
                    for (int i = 0 ; i < bills.Count ; i++) {
                        // Each activity's cached rule is narrowed to this member's card type and
                        // to the activity's own store from bills[i].storeId, not the request
                        // store.
                        WeChatCouponBill item1 = PromRuleSearcher.CouponList.GetRule(bills[i].billId, AppHtml5InterfaceData.m_authId);
                      
                        if (item1 != null && item1.ruleItems.Count > 0) {
                            if (outInfo.CouponList == null)
                                outInfo.CouponList = new List<WeChatCouponBill>();
                            WeChatCouponBill resultBill = new WeChatCouponBill();
                            resultBill = PromRuleSearcher.FindPromCouponViptypeRule(item1, vipType, bills[i].storeId);//获取当前优惠券活动规则
                            if (resultBill.ruleItems != null) {
                                if (resultBill.ruleItems.Count != 0) {
                                    for (int j = 0 ; j < resultBill.ruleItems.Count ; j++) {
                                        resultBill.ruleItems[j].endTime = ConvertDateTimeInt(resultBill.ruleItems[j].endDate) - ConvertDateTimeInt(servertime);
                                        // Here a failed checkLimit makes the item unclaimable with
                                        // its prompt, and a passing check is still refused once
                                        // the server date is past validDate. vipType -1 skips both
                                        // checks and marks the item claimable.
                                        if (vipType != -1) {
                                            string prompt = string.Empty;
                                            if (!PromProc.WeChatPromCouponProc.checkLimit(out prompt, cmd, vipId, servertime, resultBill.ruleItems[j])) {
                                                resultBill.ruleItems[j].canReceive = 0;
                                                resultBill.ruleItems[j].prompt = prompt;
                                            }
                                            else if (servertime.Date.CompareTo(resultBill.ruleItems[j].validDate) > 0) {
                                                resultBill.ruleItems[j].canReceive = 0;
                                                resultBill.ruleItems[j].prompt = "券已过期!";
                                            }
                                            else {
                                                resultBill.ruleItems[j].canReceive = 1;
                                            }
                                        }
                                        else {
                                            resultBill.ruleItems[j].canReceive = 1;
                                        }

                                        // percent is receiveCount*100/limitNumber rounded up: 5 of
                                        // 20 gives 25. A limitNumber of 0 leaves it unset.
                                        if (resultBill.ruleItems[j].limitNumber > 0) {
                                            resultBill.ruleItems[j].percent = Math.Ceiling(resultBill.ruleItems[j].receiveCount * 100d / resultBill.ruleItems[j].limitNumber);
                                        }
                                    }
                                }
                            }

                            // Activities whose narrowed ruleItems list is null or empty are still
                            // added with that list.
                            outInfo.CouponList.Add(resultBill);
                        }
                    }
                }

                // CouponList stays null when no activity yielded cached rules; together with an
                // empty code-coupon list, this is reported as no running activity.
                if (outInfo.CouponList == null && !(outInfo.offerCodeCouponList.Count > 0)) {
                    str = "活动未开始";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    return;
                }
            }


            catch(Exception ex) {
                str = "微信服务处理出错";
                if (ex is MyDbException) {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    errorStr = str + " " + ex.Message;
                }
                else {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = str;
                    errorStr = str + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetCouponBill:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + errorStr + "\r\n");
                return;
            }
            #endregion
            }
            finally {
                // Closes the connection on every exit from the try block.
                conn.Close();
            }

            if (str.Length > 0) {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = str;
            }
            // Both lists are returned together on success; either one may be empty or, for
            // CouponList, null.
            AppInterfaceData.data = outInfo;
        }
        #endregion
    }
}
