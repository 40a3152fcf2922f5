/*
 * Places WeChat Pay orders for member-card top-ups, completes top-ups and paid-card purchases once
 * payment is confirmed, and forwards queued coupon updates to the CRM. WeChatHYKChargeUnifiedorder
 * finds the member and picks the payment settings whose storeId equals the public id. It then
 * requests a prepay id and, in one transaction, records the pending payment through
 * PromProc.ProSetPayInformation and writes a WX_PAYJL_HYK row keyed by the order code.
 * HykChargeSuccess and PayHYKSuccess work on a command they are given, read those order-time rows
 * back by the same code, and call ICrmBLL to post the charge or purchase; PayHYKSuccess then
 * grants the gift package linked to the purchase. WeChatGetUpdateCoupon sends up to 150
 * WX_ORDERTOCRM rows one by one and deletes each row only after the CRM accepts it. The public
 * methods report failure as apiStatus 1 with info on the returned CrmAppInterface, and the private
 * ones report it through their msg out parameter.
 */
namespace BravaLia.Crm.AppServer
{
    using EVVONEX.Pub;
    using System;
    using BravaLia.Pub;
    using System.Data.Common;
    using System.Text;
    using BravaLia.Crm.WeChatPay;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public partial class WeChatBuyCouponPayProc
    {

        /// <summary>
        /// 微信会员储值统一下单
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="condition"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatHYKChargeUnifiedorder(out CrmAppInterface AppInterfaceData, WeChatPayHYKUnifiedOrderCondition condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // msg stays empty while the flow succeeds; the gates at 80 and 171 and the check at
            // 242 read it, and any text left in it becomes an apiStatus 1 reply.
            string msg = string.Empty;
            UnifiedOrderSucccess result = new UnifiedOrderSucccess();
            // AppInterfaceData is an out parameter, so it is created before anything can fail. The
            // open-failure branch needs an object to fill in. The out calls at 70 and 166 later
            // replace it with whatever those methods assign.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            string row = string.Empty;
            // The connection is closed by the finally at 240 on every path, including each early
            // return inside the try blocks.
            DbConnection dbConnection = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = dbConnection.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sbSQLCmd = new StringBuilder();
            try
            {
                // Opening the connection in its own try lets an open failure be logged and
                // returned before any query or transaction starts.
                try
                {
                    dbConnection.Open();
                }
                catch (Exception exception)
                {
                    msg = "微信服务处理出错";
                    // A MyDbException is logged with its message only; other exceptions also get
                    // the current command text appended.
                    if (exception is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        row = msg + " " + exception.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        row = msg + " " + exception.Message + " " + cmd.CommandText;
                    }
                    // The log line carries the caller's unionid and the local time so the failing
                    // request can be found.
                    CrmPubUtils.WriteErrorLog("WeChatHYKChargeUnifiedorder:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + row + "\r\n");
                    return;
                }
                try
                {
                    int vipId = 0;
                    int vipType = 0;
                    int storeId = 0;
                    // Database time, not local time, is the base for the order's default expiry
                    // and the serverTime stored with the pending payment.
                    DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                    WeChatBuyCouponPayProc.WeChatPayBuyCouponRule buyCouponRule = new WeChatBuyCouponPayProc.WeChatPayBuyCouponRule();
                    WeChatBuyCouponPayProc.WeChatPayBuyCouponPackageRule buyCouponPackageRule = new WeChatBuyCouponPayProc.WeChatPayBuyCouponPackageRule();
                    string unionId = AppHtml5InterfaceData.unionid;
                    int publicId = AppHtml5InterfaceData.publicid;
                    string openId = AppHtml5InterfaceData.openid;
                    string vipCode = string.Empty;
                    WeChatMemberCardInfo memberInfo = null;
                    // The member is resolved from the H5 identity (unionid, openid, public id). A
                    // positive apiStatus means no usable member, and the method returns that reply
                    // as it stands; the finally still closes the connection.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out memberInfo, AppHtml5InterfaceData, cmd);
                    if (AppInterfaceData.apiStatus > 0)
                    {
                        return;
                    }
                    vipId = memberInfo.vipId;
                    vipType = memberInfo.vipType;
                    vipCode = memberInfo.cardCode;
                    // The request's storeId is overwritten with the member's own store. That value
                    // is written to both MDID and BILLMDID of WX_PAYJL_HYK at 179 and 181.
                    condition.storeId = memberInfo.storeId;

                    // Runs only if no earlier step has put text into msg.
                    if (msg.Length <= 0)
                    {
                        // condition.totalMoney is an amount in fen, and this turns it into yuan
                        // with two decimals. For example, 1999 becomes 19.99, and the step at 114
                        // turns it back into 1999.
                        double totalMoney = Math.Round(condition.totalMoney / 100d, 2);
                        double total_fee = Math.Round(totalMoney, 2);
                        UnifiedOrderSucccesss unifiedOrderSucccesss = new UnifiedOrderSucccesss();
                        WeChatPay.WxPayConfig.WXZFConfig wxZFConfig = new WeChatPay.WxPayConfig.WXZFConfig();
                        // The payment account is chosen by matching the request's public id
                        // against each configured entry's storeId.
                        int Tempstore = publicId;
                        // The first matching entry wins. If none matches, wxZFConfig stays as
                        // newly constructed and is still passed to the order and JS API calls.
                        for (int i = 0; i < CrmAppServerPlatform.WXZFConfigs.Count; i++)
                        {
                            if (Tempstore == CrmAppServerPlatform.WXZFConfigs[i].storeId)
                            {
                                wxZFConfig.appId = CrmAppServerPlatform.WXZFConfigs[i].appId;
                                wxZFConfig.KEY = CrmAppServerPlatform.WXZFConfigs[i].KEY;
                                wxZFConfig.MCHID = CrmAppServerPlatform.WXZFConfigs[i].MCHID;
                                wxZFConfig.SSLCERT_PASSWORD = CrmAppServerPlatform.WXZFConfigs[i].SSLCERT_PASSWORD;
                                wxZFConfig.SSLCERT_PATH = CrmAppServerPlatform.WXZFConfigs[i].SSLCERT_PATH;
                                wxZFConfig.WechatPayUrl = CrmAppServerPlatform.WXZFConfigs[i].WechatPayUrl;
                                wxZFConfig.publicid = CrmAppServerPlatform.WXZFConfigs[i].publicid;
                                wxZFConfig.WechatPayLimitPay = CrmAppServerPlatform.WXZFConfigs[i].WechatLimitPay;
                                break;
                            }
                        }
                        // The transaction starts before the WeChat call, but cmd only joins it at
                        // 165. Only the writes made after that point are covered by commit or
                        // rollback.
                        var transaction = dbConnection.BeginTransaction();
                        try
                        {
                            string prepayId = string.Empty;
                            string code = string.Empty;
                            string errMsg = string.Empty;

                            JsApiPay jsApiPay = new JsApiPay();
                            jsApiPay.openid = openId;
                            // The value is rounded before the cast, so a binary fraction such as
                            // 19.99 * 100 = 1998.9999... still gives the full fen amount. Keep the
                            // amount in integer fen if this step changes.
                            jsApiPay.total_fee = (int)Math.Round(total_fee * 100);
                            // payBody is the product description shown on the WeChat payment.
                            jsApiPay.payBody = "会员卡续费";
                            string time_start = string.Empty;
                            // The default expiry is 30 minutes after database time in
                            // yyyyMMddHHmmss form: 14:05:00 gives 14:35:00 on the same day. The
                            // out value from GetUnifiedOrderResult at 122 replaces it.
                            string time_expire = serverTime.AddMinutes(30).ToString("yyyyMMddHHmmss");
                            // With no prepay id yet, a new unified order is placed with WeChat.
                            if (prepayId.Length <= 0)
                            {
                                code = string.Empty;
                                //生成微信支付订单号和WEB格式的支付参数 
                                jsApiPay.unifiedOrderResult = jsApiPay.GetUnifiedOrderResult(out code, out time_start, out time_expire, wxZFConfig, vipId, Tempstore);
                                // GetUnifiedOrderResult returns the order code, time_start and
                                // time_expire as out values. GetPayResult checks the WeChat reply
                                // and puts any failure reason in msg. Nothing has been written
                                // yet, so the rollback undoes nothing, and msg goes back to the
                                // caller.
                                if (!WeChatPayApi.GetPayResult(out msg, jsApiPay.unifiedOrderResult, wxZFConfig, ref errMsg))
                                {
                                    transaction.Rollback();
                                    AppInterfaceData.apiStatus = 1;
                                    AppInterfaceData.info = msg;
                                    return;
                                }
                            }
                            // The JS API parameters come back as a JSON string. They are
                            // deserialized at 137 and 146 into PayJsApiParameters for the H5 page
                            // that starts the payment.
                            string wxJsApiParam = jsApiPay.GetJsApiParameters(wxZFConfig);//获取H5调起JS API参数    
                            double TempMoney = Math.Round((double)condition.totalMoney, 2);
                            if (prepayId.Length > 0)
                            {
                                result.prepayId = prepayId;
                                result.code = code;
                                result.jsApi = JsonConvert.DeserializeObject<WeChatBuyCouponPayProc.PayJsApiParameters>(wxJsApiParam);
                                transaction.Commit();
                                AppInterfaceData.apiStatus = 0;
                                AppInterfaceData.data = result;
                                return;
                            }

                            result.code = code;
                            // The prepay id is read from the WeChat unified-order reply. It is
                            // returned to the caller and also stored with the pending payment at
                            // 164.
                            result.prepayId = jsApiPay.unifiedOrderResult.GetValue("prepay_id").ToString();
                            result.jsApi = JsonConvert.DeserializeObject<WeChatBuyCouponPayProc.PayJsApiParameters>(wxJsApiParam);
                            // The reply is filled here, but ProSetPayInformation at 166 replaces
                            // AppInterfaceData through its out parameter. That is why 194 and 195
                            // set status and data again after a successful commit.
                            AppInterfaceData.apiStatus = 0;
                            AppInterfaceData.data = result;
                            // ConformPay describes the pending payment under the WeChat order
                            // code. billId 0, billType 8 and rePay 1 are passed to PromProc as
                            // written.
                            ConformPay conformPayInParam = new ConformPay();
                            conformPayInParam.billId = 0;
                            conformPayInParam.billType = 8;
                            conformPayInParam.code = code;
                            conformPayInParam.openId = openId;
                            conformPayInParam.unionId = unionId;
                            conformPayInParam.vipId = vipId;
                            conformPayInParam.publicId = publicId;
                            conformPayInParam.serverTime = serverTime;
                            // The start and end times stored are the ones WeChat returned for the
                            // order, not the 30-minute default.
                            conformPayInParam.timeEnd = time_expire;
                            conformPayInParam.timeStart = time_start;
                            conformPayInParam.totalMoney = condition.totalMoney;
                            conformPayInParam.vipType = vipType;
                            conformPayInParam.cardCode = vipCode;
                            conformPayInParam.rePay = 1;
                            conformPayInParam.prepayId = result.prepayId;
                            // Enlisting cmd makes the pending-payment write inside
                            // ProSetPayInformation and the WX_PAYJL_HYK insert commit or roll back
                            // together.
                            cmd.Transaction = transaction;
                            // If apiStatus comes back positive, its info is copied into msg. This
                            // skips the insert and leads to the rollback at 189.
                            PromProc.ProSetPayInformation(out AppInterfaceData, conformPayInParam, cmd);
                            if (AppInterfaceData.apiStatus > 0)
                            {
                                msg = AppInterfaceData.info;
                            }
                            if (msg.Length <= 0)
                            {
                                // Parameters left on cmd by ProSetPayInformation are cleared so
                                // the plain-text insert does not carry stale bindings.
                                cmd.Parameters.Clear();
                                sbSQLCmd.Length = 0;
                                // This row ties the top-up to the payment record by CODE;
                                // HykChargeSuccess joins WX_PAYJL to WX_PAYJL_HYK on that code to
                                // find the store. SETMONEY stores condition.totalMoney unchanged.
                                sbSQLCmd.Append(" insert into WX_PAYJL_HYK(CODE,HYID,MDID,SETMONEY,BILLMDID)");
                                sbSQLCmd.Append(" values(");
                                // The order code goes in as a quoted literal passed through
                                // EscapeSqlText; the numeric fields are appended directly as
                                // numbers.
                                sbSQLCmd.Append(" '").Append(EscapeSqlText(code)).Append("'");
                                sbSQLCmd.Append("," + vipId + "");
                                sbSQLCmd.Append("," + condition.storeId + "");
                                sbSQLCmd.Append("," + condition.totalMoney + "");
                                sbSQLCmd.Append("," + condition.storeId + "");
                                sbSQLCmd.Append(")");
                                cmd.CommandText = sbSQLCmd.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                cmd.ExecuteNonQuery();
                            }
                            // On failure the transaction is rolled back and msg is left set, so
                            // the block at 242 reports apiStatus 1 with that text.
                            if (msg.Length > 0)
                            {
                                transaction.Rollback();
                            }
                            else
                            {
                                transaction.Commit();
                                AppInterfaceData.apiStatus = 0;
                                AppInterfaceData.data = result;
                            }
                        }
                        catch (Exception exception11)
                        {
                            // Any exception after the transaction starts rolls it back, including
                            // exceptions from the WeChat calls, JSON parsing and SQL, then sets
                            // the fixed error reply and logs it.
                            transaction.Rollback();
                            msg = "微信服务处理出错";
                            if (exception11 is MyDbException)
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = msg;
                                row = msg + " " + exception11.Message;
                            }
                            else
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = msg;
                                row = msg + " " + exception11.Message + " " + cmd.CommandText;
                            }
                            CrmPubUtils.WriteErrorLog("WeChatSubmitBuyCouponPackageUnifiedorder:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + row + "\r\n");
                            return;
                        }
                    }
                }
                catch (Exception exception2)
                {
                    // This catch covers failures before the transaction exists, such as reading
                    // server time or looking up the member.
                    msg = "微信服务处理出错";
                    if (exception2 is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        row = msg + " " + exception2.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        row = msg + " " + exception2.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitBuyCouponPackageUnifiedorder:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + row + "\r\n");
                    return;
                }
            }
            finally
            {
                // Runs on every exit from the try, including the returns inside it, so the
                // connection is never left open by this method.
                dbConnection.Close();
            }
            // Reached only when no return was taken, and it turns a message left by
            // ProSetPayInformation into a failed reply.
            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
            }
        }

        private static void HykChargeSuccess(out string msg, DbCommand cmd, WeChatPaySuccessCondition condition, int vipId, DateTime serverTime, int seq)
        {
            // msg empty means the top-up was posted. cmd is used as given: this method never
            // opens, closes, commits or rolls back anything on it.
            msg = string.Empty;
            DbDataReader drCode = null;
            StringBuilder sbSQLCmd = new StringBuilder();
            int storeId = 0;
            int vipType = 0;
            string cardCode = string.Empty;
            double totalMoney = 0;
            int storesn = 0;
            List<qbqlist> qbqlist = new List<qbqlist>();
            WeChatBuyCouponPayProc.WeChatPayBuyCouponPackageRule buyCouponPackageRule = new WeChatBuyCouponPayProc.WeChatPayBuyCouponPackageRule();

            // Parameters left on the shared command are cleared before the query text is replaced.
            cmd.Parameters.Clear();
            sbSQLCmd.Length = 0;
            // WX_PAYJL holds the card type, card number, GZJLBH, member id and amount;
            // WX_PAYJL_HYK adds the store written at order time. The join needs both rows for the
            // same CODE.
            sbSQLCmd.Append(" select b.HYKTYPE,b.HYK_NO,b.GZJLBH,a.mdid,b.hyid,b.je from WX_PAYJL b,WX_PAYJL_HYK a");
            sbSQLCmd.Append(" where a.code=b.code and b.CODE='").Append(EscapeSqlText(condition.code)).Append("'");
            cmd.CommandText = sbSQLCmd.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            drCode = cmd.ExecuteReader();
            // Only the first row is read. If none is found, the store and amount stay 0 and vipId
            // keeps the caller's value, and these values still reach submitHykCharge. When a row
            // is found, the stored hyid replaces the vipId argument.
            if (drCode.Read())
            {
                vipType = DbUtils.GetInt(drCode, 0);
                cardCode = DbUtils.GetString(drCode, 1);
                storeId = DbUtils.GetInt(drCode, 3);
                // Column 2 is GZJLBH.
                storesn = DbUtils.GetInt(drCode, 2);
                vipId = DbUtils.GetInt(drCode, 4);
                totalMoney = DbUtils.GetDouble(drCode, 5);
            }
            drCode.Close();
            ICrmBLL crmBLL = new ICrmBLL();
            // The stored amount is in fen and is posted in yuan: 1999 becomes 19.99.
            double money = Math.Round(totalMoney / 100, 2);
            // submitHykCharge posts the top-up to the CRM. On false, any text it left in msg is
            // replaced by a fixed failure message.
            bool flag = crmBLL.submitHykCharge(money, vipId, storeId, out msg);
            if (!flag)
            {
                msg = "crm充值失败";
            }
        }

        /// <summary>
        /// 付费会员卡支付完成
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="cmd"></param>
        /// <param name="condition"></param>
        /// <param name="vipId"></param>
        /// <param name="serverTime"></param>
        /// <param name="seq"></param>
        private static void PayHYKSuccess(out string msg, DbCommand cmd, WeChatPaySuccessCondition condition, int vipId, DateTime serverTime, int seq)
        {
            // Same shape as HykChargeSuccess, but for paid-card purchases. It posts the purchase
            // and, if that succeeds and a gift package id is stored, grants the package's coupons,
            // code coupons, physical gifts and points using the caller's cmd.
            msg = string.Empty;
            DbDataReader drCode = null;
            StringBuilder sbSQLCmd = new StringBuilder();
            ICrmLib.Model.CashCard.MemberPayRuleResponse FFHYKCZResult = new ICrmLib.Model.CashCard.MemberPayRuleResponse();
            int storeId = 0;
            int vipType = 0;
            string cardCode = string.Empty;
            double xfje = 0;
            int lbid = 0;
            // payType starts at -1. If no WX_PAYJL_FFHYK row matches the code, -1 is what
            // SubmitMemberPay receives.
            int payType = -1;
            cmd.Parameters.Clear();
            sbSQLCmd.Length = 0;
            // Column 3, PAYHYKTYPE, gives the paid-card type, and column 4, lbid, gives the gift
            // package to grant. A package id of 0 means nothing is granted after the purchase.
            sbSQLCmd.Append(" select b.HYKTYPE,b.HYK_NO,b.hyid,a.PAYHYKTYPE,a.lbid from WX_PAYJL b,WX_PAYJL_FFHYK a");
            sbSQLCmd.Append(" where a.code=b.code and b.CODE='").Append(EscapeSqlText(condition.code)).Append("'");
            cmd.CommandText = sbSQLCmd.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            drCode = cmd.ExecuteReader();
            if (drCode.Read())
            {
                vipType = DbUtils.GetInt(drCode, 0);
                cardCode = DbUtils.GetString(drCode, 1);
                payType = DbUtils.GetInt(drCode, 3);
                vipId = DbUtils.GetInt(drCode, 2);
                lbid = DbUtils.GetInt(drCode, 4);
            }
            drCode.Close();

            // This trace goes to the error log. Its time= field carries the query text, not a
            // time.
            CrmPubUtils.WriteErrorLog("支付完查询礼包:lbid=" + lbid.ToString() + ",time=" + sbSQLCmd.ToString() + "\r\n");

            ICrmBLL crmBLL = new ICrmBLL();

            // SubmitMemberPay posts the paid-card purchase. On false, msg is replaced with a fixed
            // text and the whole gift section is skipped.
            bool flag = crmBLL.SubmitMemberPay(vipId, payType, out FFHYKCZResult, out msg);
            if (!flag)
            {
                msg = "crm购买失败";
            }
            else
            {
                CrmPubUtils.WriteErrorLog("支付完判断前置机购买是否成功:lbid=" + lbid.ToString() + ",time=" + flag.ToString() + "\r\n");

                int yhqid = 0;
                double je = 0;
                // If no coupon row is found, the defaults stay: id 0, amount 0, end date
                // DateTime.MaxValue. The check at 380 then skips the coupon grant.
                DateTime day = DateTime.MaxValue;
                int mybcy = 0;
                string storeCode = string.Empty;
                string unionId = string.Empty;
                CrmPubUtils.WriteErrorLog("支付完判断前置机购买是否成功:lbid=" + lbid.ToString() + ",time=" + unionId + "\r\n");

                cmd.Parameters.Clear();
                sbSQLCmd.Length = 0;
                // This query reads the member's store id, its store code from wx_mddy and the
                // WeChat unionid. Because it is an inner join of three tables, a member missing
                // from any of them leaves storeId 0 and storeCode and unionId empty.
                sbSQLCmd.Append(" select a.mdid,b.mddm,c.unionid  from hyk_hyxx a ,wx_mddy b, wx_hykhyxx c where a.mdid=b.mdid and a.hyid=c.hyid and a.hyid=").Append(vipId);
                cmd.CommandText = sbSQLCmd.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                CrmPubUtils.WriteErrorLog("支付完查询会员信息:lbid=" + lbid.ToString() + ",time=" + sbSQLCmd.ToString() + "\r\n");
                drCode = cmd.ExecuteReader();
                if (drCode.Read())
                {
                    storeId = DbUtils.GetInt(drCode, 0);
                    storeCode = DbUtils.GetString(drCode, 1);
                    unionId = DbUtils.GetString(drCode, 2);
                }
                drCode.Close();
                CrmPubUtils.WriteErrorLog("支付完查询会员信息:storeCode=" + storeCode + ",time=" + unionId + "\r\n");

                // Gifts are granted only if SubmitMemberPay left msg empty and a package id was
                // stored. A successful call that still returns a message skips every grant.
                if (msg.Length <= 0 && lbid > 0)
                {
                    cmd.Parameters.Clear();
                    sbSQLCmd.Length = 0;
                    // Only the first coupon row of the package is read, so at most one coupon type
                    // is granted here.
                    sbSQLCmd.Append("select A.YHQID,A.JE,A.JSRQ,A.YXQTS,B.LBMC,B.LBID FROM MEZLLB_YHQ A,MEZLLB B WHERE A.LBID=B.LBID");
                    sbSQLCmd.Append(" AND B.LBID=").Append(lbid);
                    cmd.CommandText = sbSQLCmd.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    drCode = cmd.ExecuteReader();
                    if (drCode.Read())
                    {
                        yhqid = DbUtils.GetInt(drCode, 0);
                        je = DbUtils.GetDouble(drCode, 1);
                        day = DbUtils.GetDateTime(drCode, 2);
                        mybcy = DbUtils.GetInt(drCode, 3);
                    }
                    drCode.Close();
                    // The coupon is granted only when it has both an id and a positive amount.
                    if (yhqid > 0 && je > 0)
                    {
                        WeChatChangeAccoutParameters changeAccoutParameters = new WeChatChangeAccoutParameters();
                        // The caller's seq becomes the bill id of this account change, and
                        // condition.code links it to the payment.
                        changeAccoutParameters.billId = seq;
                        changeAccoutParameters.storeId = storeId;
                        changeAccoutParameters.serverTime = serverTime;
                        changeAccoutParameters.vipId = vipId;
                        changeAccoutParameters.vipType = vipType;
                        changeAccoutParameters.WeChatType = WeChatTypeEnum.受赠优惠券_付费卡;
                        changeAccoutParameters.note = "付费卡赠送电子券";
                        changeAccoutParameters.pointType = 0;
                        changeAccoutParameters.cardCode = cardCode;
                        changeAccoutParameters.crmType = 1;
                        changeAccoutParameters.isNeedDepositRecord = CrmPubUtils.IsNeedDepositRecord_1;
                        changeAccoutParameters.code = condition.code;
                        changeAccoutParameters.storeCode = storeCode;
                        WeiXinOpenCardRuleBillItem billItem = new WeiXinOpenCardRuleBillItem();
                        billItem.couponMoney = je;
                        billItem.giftType = 1;
                        billItem.giftId = yhqid;
                        billItem.vipType = vipType;
                        // A positive validity in days counts from local time now; for example, 30
                        // gives a coupon valid until 30 days from now. Otherwise the package's
                        // fixed end date JSRQ applies.
                        if (mybcy > 0)
                        {
                            billItem.couponValidDate = System.DateTime.Now.AddDays(mybcy);
                        }
                        else
                        {
                            billItem.couponValidDate = day;
                        }
                        billItem.isNeedDepositRecord = CrmPubUtils.IsNeedDepositRecord_1;
                        WeChatBillPrimaryKey billPrimaryKey = new WeChatBillPrimaryKey();
                        // GetPromPrimaryKey produces the keys for this gift bill, and SetPromGift
                        // writes it through cmd. The steps below run whatever msg this call
                        // leaves, and any later call that sets msg replaces it.
                        PromProc.GetPromPrimaryKey(billItem, out billPrimaryKey);
                        PromProc.SetPromGift(out msg, cmd, billItem, billPrimaryKey, changeAccoutParameters);
                    }
                    // Every code-coupon row of the package is collected, then all of them are sent
                    // to the CRM in one call.
                    List<BMQINFO> bMQINFOS = new List<BMQINFO>();
                    cmd.Parameters.Clear();
                    sbSQLCmd.Length = 0;
                    sbSQLCmd.Append("select A.BMQID,A.KSRQ,A.JSRQ,A.JE,A.SL,B.LBID,B.CXID FROM MEZLLB_BMQ A,MEZLLB B WHERE A.LBID=B.LBID");
                    sbSQLCmd.Append(" AND B.LBID=").Append(lbid);
                    cmd.CommandText = sbSQLCmd.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    drCode = cmd.ExecuteReader();
                    while (drCode.Read())
                    {
                        BMQINFO fFGZGiftInfo = new BMQINFO();
                        fFGZGiftInfo.bmqid = DbUtils.GetInt(drCode, 0);
                        fFGZGiftInfo.bmqksrq = DbUtils.GetDateTime(drCode, 1);
                        fFGZGiftInfo.bmqjsrq = DbUtils.GetDateTime(drCode, 2);
                        fFGZGiftInfo.bmqje = DbUtils.GetDouble(drCode, 3);
                        fFGZGiftInfo.bmqsl = DbUtils.GetInt(drCode, 4);
                        // cxid comes from column 6. Column 5, the package id, is selected but not
                        // read.
                        fFGZGiftInfo.cxid = DbUtils.GetInt(drCode, 6);
                        bMQINFOS.Add(fFGZGiftInfo);

                    }
                    drCode.Close();
                    if (bMQINFOS.Count > 0)
                    {
                        // 电子优惠券账户变更
                        List<Crm_CouponCodeInfo> couponCodeInfoList = null;
                        Crm_SaveCouponCode_P code_P = new Crm_SaveCouponCode_P();
                        code_P.couponCodeList = new List<Crm_SaveCouponCodeItem_P>();
                        code_P.vipId = vipId;
                        code_P.orderNo = condition.code;
                        code_P.storeCode = storeCode;
                        // Each item's validity dates are sent as yyyy-MM-dd strings, with the face
                        // value as balance and the quantity as offerQuantity.
                        for (int i = 0; i < bMQINFOS.Count; i++)
                        {
                            code_P.couponCodeList.Add(new Crm_SaveCouponCodeItem_P
                            {
                                codeCouponId = bMQINFOS[i].bmqid,
                                useBeginDate = bMQINFOS[i].bmqksrq.ToString("yyyy-MM-dd"),
                                useEndDate = bMQINFOS[i].bmqjsrq.ToString("yyyy-MM-dd"),
                                balance = bMQINFOS[i].bmqje,
                                offerQuantity = bMQINFOS[i].bmqsl,
                                promId = bMQINFOS[i].cxid,
                            });
                        }
                        // If the CRM call fails and gives no message, a fixed message is set. If
                        // it gives one, the CRM's own text is kept.
                        flag = crmBLL.SaveVipCouponCode(code_P, out couponCodeInfoList, out msg);

                        if (!flag && string.IsNullOrEmpty(msg))
                        {
                            msg = "crm电子优惠券账户变更失败!";
                        }
                    }

                    // Physical gifts come from the package's MEZLLB_LP rows joined to
                    // HYK_JFFHLPXX. Only the gift id, name, code and quantity are read, and every
                    // row is kept.
                    List<CRMAppServerProc.src.Crm.Server.GiftInfo2> GiftInfo2s = new List<CRMAppServerProc.src.Crm.Server.GiftInfo2>();
                    cmd.Parameters.Clear();
                    sbSQLCmd.Length = 0;
                    sbSQLCmd.Append("select A.LPID,C.LPMC,C.LPDM,B.LBMC,B.LBID,A.SL FROM MEZLLB_LP A,MEZLLB B,HYK_JFFHLPXX C WHERE A.LBID=B.LBID AND A.LPID=C.LPID");
                    sbSQLCmd.Append(" AND B.LBID=").Append(lbid);
                    cmd.CommandText = sbSQLCmd.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    drCode = cmd.ExecuteReader();
                    while (drCode.Read())
                    {
                        CRMAppServerProc.src.Crm.Server.GiftInfo2 giftInfo = new CRMAppServerProc.src.Crm.Server.GiftInfo2();
                        giftInfo.lpid = DbUtils.GetInt(drCode, 0);
                        giftInfo.lpmc = DbUtils.GetString(drCode, 1);
                        giftInfo.lpdm = DbUtils.GetString(drCode, 2);
                        giftInfo.lpsl = DbUtils.GetInt(drCode, 5);
                        GiftInfo2s.Add(giftInfo);

                    }
                    drCode.Close();
                    // Each physical gift gets its own WX_JFFLJL record, with a new JYBH from the
                    // WX_JFFLJL sequence and status 0.
                    for (int i = 0; i < GiftInfo2s.Count; i++)
                    {
                        cmd.Parameters.Clear();
                        int jyBh = SeqGenerator.GetSeq("CRMDB", "WX_JFFLJL", 1);
                        sbSQLCmd.Length = 0;
                        sbSQLCmd.Append(" insert into WX_JFFLJL(JYBH,UNIONID,OPENID,PUBLICID,HYID,HYKTYPE,MDID,GZJLBH,DHJF,DJSJ,LX,LPID,LPSL,STATUS)");
                        sbSQLCmd.Append(" values(" + jyBh + "");
                        // The unionid is written to both the UNIONID and the OPENID column, and
                        // PUBLICID is the fixed value 9001.
                        sbSQLCmd.Append(",'").Append(EscapeSqlText(unionId)).Append("'");
                        sbSQLCmd.Append(",'").Append(EscapeSqlText(unionId)).Append("'");
                        sbSQLCmd.Append("," + 9001 + "");
                        sbSQLCmd.Append("," + vipId + "");
                        sbSQLCmd.Append("," + vipType + "");
                        sbSQLCmd.Append("," + storeId + "");
                        sbSQLCmd.Append("," + 0 + "");
                        sbSQLCmd.Append("," + 0 + "");
                        // SpellSqlParameter appends a placeholder for DJSJ in the connection's
                        // parameter syntax, prefixed by a comma. The matching parameter is added
                        // at 506 once the text is complete, so both names must stay DJSJ.
                        DbUtils.SpellSqlParameter(cmd.Connection, sbSQLCmd, ",", "DJSJ", "");
                        sbSQLCmd.Append("," + (int)JFFLJLLXEnum.实物 + "");
                        sbSQLCmd.Append("," + GiftInfo2s[i].lpid + "");
                        sbSQLCmd.Append("," + GiftInfo2s[i].lpsl + "");
                        sbSQLCmd.Append("," + 0 + "");
                        sbSQLCmd.Append(")");
                        cmd.CommandText = sbSQLCmd.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        // DJSJ is bound to database time, so the record time matches the other
                        // writes in this completion.
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", serverTime);
                        cmd.ExecuteNonQuery();

                    }

                    // The package's point grant is read separately. When the row exists, lbid is
                    // re-read from it, which gives the same id used in the filter.
                    double jf = 0;
                    cmd.Parameters.Clear();
                    sbSQLCmd.Length = 0;
                    sbSQLCmd.Append("select " + " B.LBMC,B.LBID,B.JF from MEZLLB B where B.LBID=").Append(lbid);
                    cmd.CommandText = sbSQLCmd.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    drCode = cmd.ExecuteReader();
                    if (drCode.Read())
                    {
                        lbid = DbUtils.GetInt(drCode, 1);
                        jf = DbUtils.GetDouble(drCode, 2);
                    }
                    drCode.Close();
                    // Points are granted only when the package carries a positive JF. The points
                    // travel in couponMoney with giftType 2.
                    if (jf > 0)
                    {
                        int pointBillId = 0;
                        // One sequence value serves as both the account-change bill id and the
                        // JYBH of the WX_JFFLJL record, which ties the two together.
                        int JyBh = SeqGenerator.GetSeq("CRMDB", "WX_JFFLJL", 1);
                        // The store code is looked up again here from storeId rather than reusing
                        // the code read at 357.
                        string storecode = CrmPubUtils.GetMDDM(cmd, storeId);

                        WeChatChangeAccoutParameters changeAccoutParameters = new WeChatChangeAccoutParameters();
                        changeAccoutParameters.billId = JyBh;
                        changeAccoutParameters.storeId = storeId;
                        changeAccoutParameters.serverTime = serverTime;
                        changeAccoutParameters.vipId = vipId;
                        changeAccoutParameters.vipType = vipType;
                        changeAccoutParameters.WeChatType = WeChatTypeEnum.会员付费赠积分;
                        changeAccoutParameters.note = "付费会员赠积分";
                        changeAccoutParameters.pointType = 0;
                        changeAccoutParameters.cardCode = cardCode;
                        changeAccoutParameters.crmType = CrmPubUtils.crmType.JFFLZX_CZ;
                        changeAccoutParameters.storeCode = storecode;
                        WeiXinOpenCardRuleBillItem weiXinOpenCardRuleBillItem = new WeiXinOpenCardRuleBillItem();
                        weiXinOpenCardRuleBillItem.couponMoney = jf;
                        weiXinOpenCardRuleBillItem.giftType = 2;
                        weiXinOpenCardRuleBillItem.giftId = 0;
                        weiXinOpenCardRuleBillItem.vipType = vipType;
                        WeChatBillPrimaryKey billPrimaryKey = new WeChatBillPrimaryKey();
                        PromProc.GetPromPrimaryKey(weiXinOpenCardRuleBillItem, out billPrimaryKey);
                        // The point-bill id produced by GetPromPrimaryKey is stored in JFBDJLBH so
                        // the record points at the point change.
                        pointBillId = billPrimaryKey.seqPointId;
                        PromProc.SetPromGift(out msg, cmd, weiXinOpenCardRuleBillItem, billPrimaryKey, changeAccoutParameters);
                        // The WX_JFFLJL record is written only if SetPromGift left msg empty.
                        if (msg.Length == 0)
                        {
                            cmd.Parameters.Clear();
                            sbSQLCmd.Length = 0;
                            // In this record LPID holds the package id, and DHJF, DHJE and LPSL
                            // are 0, unlike the physical-gift record above.
                            sbSQLCmd.Append(" insert into WX_JFFLJL(JYBH,UNIONID,OPENID,PUBLICID,HYID,HYKTYPE,MDID,GZJLBH,DHJF,DHJE,DJSJ,LX,LPID,LPSL,STATUS,JFBDJLBH)");
                            sbSQLCmd.Append(" values(" + JyBh + "");
                            sbSQLCmd.Append(",'").Append(EscapeSqlText(unionId)).Append("'");
                            sbSQLCmd.Append(",'").Append(EscapeSqlText(unionId)).Append("'");
                            sbSQLCmd.Append("," + 9001 + "");
                            sbSQLCmd.Append("," + vipId + "");
                            sbSQLCmd.Append("," + vipType + "");
                            sbSQLCmd.Append("," + storeId + "");
                            sbSQLCmd.Append("," + 0 + "");
                            sbSQLCmd.Append("," + 0 + "");
                            sbSQLCmd.Append("," + 0 + "");
                            DbUtils.SpellSqlParameter(cmd.Connection, sbSQLCmd, ",", "DJSJ", "");
                            sbSQLCmd.Append("," + (int)JFFLJLLXEnum.积分 + "");
                            sbSQLCmd.Append("," + lbid + "");
                            sbSQLCmd.Append("," + 0 + "");
                            sbSQLCmd.Append("," + 0 + "");
                            sbSQLCmd.Append("," + pointBillId + "");
                            sbSQLCmd.Append(")");
                            cmd.CommandText = sbSQLCmd.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", serverTime);
                            int count = cmd.ExecuteNonQuery();

                        }

                    }
                }
            }
        }

        public static void WeChatGetUpdateCoupon(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Sends queued coupon changes from WX_ORDERTOCRM to the CRM one row at a time. Rows
            // the CRM rejects stay queued for a later run, and rows it accepts are deleted.
            string msg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            string row = string.Empty;
            DbConnection dbConnection = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = dbConnection.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sbSQLCmd = new StringBuilder();
            try
            {
                try
                {
                    dbConnection.Open();
                }
                catch (Exception exception)
                {
                    msg = "微信服务处理出错";
                    if (exception is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        row = msg + " " + exception.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = msg;
                        row = msg + " " + exception.Message + " " + cmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetUpdateCoupon:time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + row + "\r\n");
                    return;
                }

                // lists and billIds are parallel lists: index i in each comes from the same queue
                // row, and the delete at 673 relies on that.
                List<Crm_UpdateCoupon_P> lists = new List<Crm_UpdateCoupon_P>();
                List<int> billIds = new List<int>();
                sbSQLCmd.Length = 0;
                sbSQLCmd.Append(" SELECT BILLID,ORDERNO,VIPID,COUPONTYPE,PROMOTIONID,COUPONMONEY,COUPONENDTIME,  ");
                // WHERE 1=1 lets the Oracle-style ROWNUM condition be appended with AND, while
                // MySQL gets a LIMIT clause instead.
                sbSQLCmd.Append(" STORECODE,CASHIER,BRIEF  FROM WX_ORDERTOCRM  WHERE  1=1    ");
                // Either way a run handles at most 150 rows. With no ORDER BY, the database
                // decides which rows those are.
                if (DbUtils.GetDbSystemName(dbConnection) == "MYSQL")
                {
                    sbSQLCmd.Append("    LIMIT  150    ");
                }
                else
                {
                    sbSQLCmd.Append("  AND ROWNUM <= 150    ");
                }
                cmd.CommandText = sbSQLCmd.ToString();
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    Crm_UpdateCoupon_P updateCoupon = new Crm_UpdateCoupon_P();
                    updateCoupon.orderNo = DbUtils.GetString(dr, 1);
                    updateCoupon.vipId = DbUtils.GetInt(dr, 2);
                    updateCoupon.couponType = DbUtils.GetInt(dr, 3);
                    updateCoupon.promotionId = DbUtils.GetInt(dr, 4);
                    updateCoupon.couponMoney = DbUtils.GetDouble(dr, 5);
                    // The coupon end time is read and sent as a string, not parsed into a date.
                    updateCoupon.couponEndTime = DbUtils.GetString(dr, 6);
                    updateCoupon.storecode = DbUtils.GetString(dr, 7);
                    updateCoupon.cashier = DbUtils.GetString(dr, 8);
                    updateCoupon.brief = DbUtils.GetString(dr, 9);
                    lists.Add(updateCoupon);
                    billIds.Add(DbUtils.GetInt(dr, 0));
                }
                dr.Close();
                ICrmBLL crmBLL = new ICrmBLL();
                // A failed row is logged and the loop goes on, so one rejected order does not
                // block the rest of the batch.
                for (int i = 0; i < lists.Count; i++)
                {
                    bool flag = false;
                    // msg is overwritten on each call, so after the loop it holds only the message
                    // from the last row's update.
                    flag = crmBLL.UpdateVipCoupon(lists[i], out msg);
                    if (!flag)
                    {
                        CrmPubUtils.WriteErrorLog("WeChatGetUpdateCoupon:time=" + System.DateTime.Now.ToLongTimeString() + "单号：" + lists[i].orderNo + " 更新失败！\r\n " + msg + "\r\n");
                    }
                    else
                    {
                        cmd.Parameters.Clear();
                        sbSQLCmd.Length = 0;
                        sbSQLCmd.Append(" delete from WX_ORDERTOCRM ");
                        sbSQLCmd.Append(" where   ORDERNO = ");
                        // The delete matches the sent row's order number, bill id and coupon type,
                        // so pending rows that only share the order number or the bill id stay.
                        sbSQLCmd.Append("'").Append(EscapeSqlText(lists[i].orderNo));
                        sbSQLCmd.Append("'");
                        // BILLID and COUPONTYPE are bound as parameters, while the order number
                        // goes in as an escaped literal.
                        sbSQLCmd.Append(" and BILLID = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "BILLID"));
                        sbSQLCmd.Append(" and COUPONTYPE = ").Append(DbUtils.SpellSqlParameter(cmd.Connection, "COUPONTYPE"));
                        cmd.CommandText = sbSQLCmd.ToString();
                        DbUtils.AddIntInputParameterAndValue(cmd, "BILLID", billIds[i]);
                        DbUtils.AddIntInputParameterAndValue(cmd, "COUPONTYPE", lists[i].couponType);
                        cmd.ExecuteNonQuery();
                        // Parameters are cleared after each delete so the next row's parameters
                        // are added to an empty collection.
                        cmd.Parameters.Clear();
                    }
                }
            }
            finally
            {
                // The connection is closed whether the loop finishes or an exception leaves the
                // try.
                dbConnection.Close();
            }
            // A message left by the last UpdateVipCoupon call marks the whole reply failed, even
            // if earlier rows succeeded.
            if (msg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = msg;
            }
            // data is set to the same fixed text on every path that gets here, including when
            // apiStatus was just set to 1.
            AppInterfaceData.data = "处理成功！";
        }

        public partial class WeChatPayBuyCouponRule
        {
            public int BJ_ZS { get; set; }
        }

    }


}
