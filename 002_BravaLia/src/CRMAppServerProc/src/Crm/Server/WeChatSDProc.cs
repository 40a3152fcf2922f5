/*
 * Server-side handlers for WeChat H5 member requests against the CRMDB database: paid member card
 * orders and the lookup of their rules, point exchange rates, exchanging gifts for points or cash,
 * delivery addresses, gift order details, a region tree, and store receipt QR codes that earn
 * points. Each public handler opens its own connection and resolves the caller through
 * PromProc.FindVipBaseInformation. It then does its reads and writes and replies through the out
 * CrmAppInterface, where apiStatus 1 with a message in info marks a failure and data carries the
 * payload. Writes that must land together run in one DbTransaction that the handler commits or
 * rolls back itself, and the connection is closed in a finally block. Gift exchanges are passed on
 * to an external gift service and signed with a token hash. Receipt points are computed by a
 * remote CRM server over a framed XML POST, and its answer is written back inside the same
 * transaction.
 */
using System;
using System.Data.Common;
using EVVONEX.Pub;
using System.Text;
using System.Collections.Generic;
using ICrmLib.Model.CashCard;
using System.Xml;
using BravaLia.Pub;
using Newtonsoft.Json;
using System.Linq;
using System.Configuration;
using System.Net;
using System.Security.Cryptography;
using BravaLia.Crm.AppServer;
using BravaLia.Crm.AppRule;
using System.IO;
using BravaLia.Crm.WeChatPay;
using Newtonsoft.Json.Linq;

namespace CRMAppServerProc.src.Crm.Server
{
    /// <summary>
    /// Every member is static and each call builds its own connection, command and string builders,
    /// so calls share nothing but configuration (CrmAppServerPlatform settings, app settings) and
    /// the database itself.
    /// </summary>
    public class WeChatSDProc
    {
        /// <summary>
        /// 根据得米等活动赠送会员礼品
        /// </summary>
        public static void WeChatGetGiftByDMW(out CrmAppInterface AppInterfaceData, 
             AppHtml5Interface AppHtml5InterfaceData)
        {
            // Only opens and closes a CRMDB connection and runs no query, so a reachable database
            // gives an empty PosParamInfo_R as data with the status left as constructed, and an
            // unreachable one gives apiStatus 1.
            string mErrInfo = string.Empty;

            string sErrInfo = string.Empty;

            AppInterfaceData = new CrmAppInterface();

            // The reply timestamp comes from the local server clock through
            // CrmEnCryptUtils.ConvertDateTimeInt, not from database time.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            // Every handler takes its connection from DbConnManager under the name CRMDB and
            // creates one command that all its statements reuse, clearing parameters and text
            // before each new statement.
            DbConnection mDbconn = DbConnManager.GetDbConnection("CRMDB");

            DbCommand mDbcmd = mDbconn.CreateCommand();

            // Nothing fills this object here; it becomes data unchanged once the connection has
            // closed.
            PosParamInfo_R info = new PosParamInfo_R();

            try
            {
                mDbconn.Open();
            }
            catch (Exception e)
            {
                mErrInfo = "微信服务处理出错";
                // Both branches give the client the same reply. They differ only in the log, where
                // errors other than MyDbException also get the command text appended.
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message + " " + mDbcmd.CommandText;
                }
                // Entries from this method are logged under the tag WeChatGetMessageInfo, so
                // search the error log by that tag rather than by the method name.
                CrmPubUtils.WriteErrorLog("WeChatGetMessageInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n"
                + sErrInfo + "\r\n");
                return;
            }
            finally
            {
                // The finally also runs on the early return from the catch, so the connection is
                // closed on every path.
                mDbconn.Close();
            }
            if (mErrInfo.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = mErrInfo;
            }
            AppInterfaceData.data = info;
        }

        /// <summary>
        /// 微信获得会员支付规则信息
        /// </summary>
        public static void WeChatGetMemberPayRuleInfo(out CrmAppInterface AppInterfaceData,
                                                      AppHtml5Interface AppHtml5InterfaceData,
                                                      WeChatGetMemberRuleInfo condition)
        {
            // Chooses which card type's payment rules to return. A type recorded for the member in
            // WX_PAYJL_FFHYK takes precedence over the type on the member's card, and the rule
            // list from ICrmBLL is then cut down to that one type.
            string mErrInfo = string.Empty;
            string sErrInfo = string.Empty;

            AppInterfaceData = new CrmAppInterface();

            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            DbConnection mDbconn = DbConnManager.GetDbConnection("CRMDB");

            DbCommand mDbcmd = mDbconn.CreateCommand();
            DbDataReader mDbReader = null;

            StringBuilder mCmdTxt = new StringBuilder();
            CRM_VIP_MEMBERPAYRETURN_R info = new CRM_VIP_MEMBERPAYRETURN_R();
            // A failed Open leaves nothing to close, so this try has no finally; the connection is
            // closed by the finally of the work block below.
            try
            {
                mDbconn.Open();
            }
            catch (Exception e)
            {
                mErrInfo = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message + " " + mDbcmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetMemberPayRuleInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n"
                + sErrInfo + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo memberCardInfo = null;

                // AppInterfaceData is an out argument here, so it is replaced by whatever the
                // callee assigns. Its status is tested next, and on failure the reply goes back
                // exactly as the callee left it.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberCardInfo, AppHtml5InterfaceData, mDbcmd);

                // Returning from inside the try still runs the finally below, so the connection
                // closes.
                if (AppInterfaceData.apiStatus > 0) return;

                int hyktype = 0;

                //Condition.VipType
                mDbcmd.Parameters.Clear();
                mCmdTxt.Length = 0;
                // vipId is appended as a number literal. Only the first row read is used, and if
                // there are several rows the database decides which one comes first.
                mCmdTxt.Append(" select HYKTYPE from WX_PAYJL_FFHYK where hyid=").Append(memberCardInfo.vipId);
                mDbcmd.CommandText = mCmdTxt.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + mDbcmd.CommandText + "\r\n");
                // The reader is closed before the next statement because the command and
                // connection are reused.
                mDbReader = mDbcmd.ExecuteReader();
                if (mDbReader.Read())
                {
                    hyktype = DbUtils.GetInt(mDbReader, 0);
                }
                mDbReader.Close();

                // Example: a member whose card type is 3 but who has a paid-card record with
                // HYKTYPE 5 gets the rules for 5. A missing row or HYKTYPE 0 keeps 3. The chosen
                // type is written into condition so that the filter below uses the same value.
                if (hyktype > 0)
                {
                    condition.vipType = hyktype;
                }
                else
                {
                    condition.vipType = memberCardInfo.vipType;
                }

                // A new ICrmBLL is created for each call and asked for the rules of the chosen
                // type and condition.type.
                ICrmBLL mBLL = new ICrmBLL();
                // On false the BLL message goes straight to the caller and data stays unset; on
                // true info is filled.
                bool bOK = mBLL.GetMemberPayRuleInfo(condition.vipType, condition.type, out info, out mErrInfo);

                if (!bOK)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    return;
                }

                // The BLL list can hold rules for other types, so only entries whose vipType
                // equals the chosen type are kept. A null list would throw here and end in the
                // generic error below.
                info.MemberPayRuleInfoList = info.MemberPayRuleInfoList.Where(o => o.vipType == condition.vipType).ToList();
            }
            catch (Exception e)
            {
                // As in the Open catch, only the log text differs between the branches. For errors
                // other than MyDbException, the last command text shows which statement was
                // running.
                mErrInfo = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message + " " + mDbcmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetMemberPayRuleInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n"
                + sErrInfo + "\r\n");
                return;
            }
            finally
            {
                mDbconn.Close();
            }
            // A message left in mErrInfo still turns the reply into a failure, even though data is
            // filled on the next line.
            if (mErrInfo.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = mErrInfo;
            }
            AppInterfaceData.data = info;
        }

        /// <summary>
        /// Creates a WeChat Pay JSAPI order for buying a paid member card and records the pending
        /// payment through PromProc.ProSetPayInformation. It also stores the purchase in
        /// WX_PAYJL_FFHYK under the nonce string, all in one transaction, and gives the client the
        /// prepay id and the JSAPI parameters it needs to pay.
        /// </summary>
        public static void WeChatHYKChargeUnifiedorder(out CrmAppInterface AppInterfaceData,
                                                        WeChatPayHYKUnifiedOrderCondition2 condition,
                                                        AppHtml5Interface AppHtml5InterfaceData)
        {
            string mErrInfo = string.Empty;

            WeChatBuyCouponPayProc.UnifiedOrderSucccess result = new WeChatBuyCouponPayProc.UnifiedOrderSucccess();

            AppInterfaceData = new CrmAppInterface();

            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            string sErrInfo = string.Empty;

            DbConnection mDbconn = DbConnManager.GetDbConnection("CRMDB");

            DbCommand mDbcmd = mDbconn.CreateCommand();

            StringBuilder mCmdTxt = new StringBuilder();

            try
            {
                mDbconn.Open();
            }
            catch (Exception e)
            {
                mErrInfo = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message + " " + mDbcmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatHYKChargeUnifiedorder:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n"
                + sErrInfo + "\r\n");
                return;
            }
            try
            {
                int vipId = 0;
                int vipType = 0;

                // Database server time. It sets the default expiry 30 minutes ahead and is stored
                // as the serverTime of the pay record.
                DateTime dt = DbUtils.GetDbServerTime(mDbcmd);

                string unionid = AppHtml5InterfaceData.unionid;
                int publicId = AppHtml5InterfaceData.publicid;
                string openid = AppHtml5InterfaceData.openid;

                string cardcode = string.Empty;

                WeChatMemberCardInfo memberCardInfo = null;

                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberCardInfo, AppHtml5InterfaceData, mDbcmd);

                if (AppInterfaceData.apiStatus > 0) return;

                vipId = memberCardInfo.vipId;
                vipType = memberCardInfo.vipType;
                cardcode = memberCardInfo.cardCode;
                // The store of the member's card replaces any store the client sent. It is later
                // written as both MDID and BILLMDID.
                condition.storeId = memberCardInfo.storeId;

                if (mErrInfo.Length == 0)
                {
                    // Rounds the amount to cents before it is converted to fen below.
                    double total_money = Math.Round(condition.totalMoney, 2);

                    int publicid = publicId;

                    // ConfigInstance is a new object filled field by field from the matching
                    // platform entry, so this code never changes the shared entries.
                    WxPayConfig.WXZFConfig ConfigInstance = new WxPayConfig.WXZFConfig();

                    // Takes the first payment configuration whose storeId equals the account's
                    // publicid. With no match, ConfigInstance keeps its constructed values and the
                    // order call uses them as they are.
                    foreach (var config in CrmAppServerPlatform.WXZFConfigs)
                    {
                        if (config.storeId != publicid)
                            continue;
                        ConfigInstance.appId = config.appId;
                        ConfigInstance.KEY = config.KEY;
                        ConfigInstance.MCHID = config.MCHID;
                        ConfigInstance.SSLCERT_PASSWORD = config.SSLCERT_PASSWORD;
                        ConfigInstance.SSLCERT_PATH = config.SSLCERT_PATH;
                        ConfigInstance.WechatPayUrl = config.WechatPayUrl;
                        ConfigInstance.publicid = config.publicid;
                        break;
                    }

                    // The transaction is opened before the remote unified-order call so that every
                    // failure path below can roll it back. The command joins it only just before
                    // ProSetPayInformation.
                    DbTransaction wxdbtran = mDbconn.BeginTransaction();
                    try
                    {
                        string nonceStr = string.Empty;
                        string prepayId = string.Empty;

                        JsApiPay jsApiPay = new JsApiPay();
                        jsApiPay.openid = openid;
                        // Amount in fen. Math.Round before the cast matters: 19.9 * 100 is
                        // 1989.9999999999998 as a double, which a plain cast cuts to 1989, while
                        // rounding gives 1990.
                        jsApiPay.total_fee = (int)Math.Round(total_money * 100);
                        jsApiPay.payBody = "购买付费会员卡";
                        string timeStart = string.Empty;
                        // This is only a starting value. GetUnifiedOrderResult returns timeStart
                        // and timeEnd through out arguments and replaces it.
                        string timeEnd = dt.AddMinutes(30).ToString("yyyyMMddHHmmss");

                        // Builds and sends the unified order for this payer, amount and
                        // configuration, and hands back through nonceStr the nonce string that
                        // serves as the order code from here on.
                        jsApiPay.unifiedOrderResult = jsApiPay.GetUnifiedOrderResult(out nonceStr, out timeStart, out timeEnd, ConfigInstance, vipId, publicid);

                        // GetPayResult reports failure with a message in mErrInfo and fills
                        // prepayId on success. Nothing has been written yet at this point, so the
                        // rollback only ends the transaction.
                        if (!WeChatPayApi.GetPayResult(out mErrInfo, jsApiPay.unifiedOrderResult, ConfigInstance, ref prepayId))
                        {
                            // Closes the unused transaction before the early return; the outer
                            // finally then closes the connection.
                            wxdbtran.Rollback();

                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = mErrInfo;
                            return;
                        }

                        string wx_JsApiParameters = jsApiPay.GetJsApiParameters(ConfigInstance);

                        result.code = nonceStr;
                        // The prepay id sent to the client is read from the unified-order result
                        // itself.
                        result.prepayId = jsApiPay.unifiedOrderResult.GetValue("prepay_id").ToString();
                        // GetJsApiParameters returns JSON, which is parsed into the typed
                        // parameter object handed back to the client.
                        result.jsApi = JsonConvert.DeserializeObject<WeChatBuyCouponPayProc.PayJsApiParameters>(wx_JsApiParameters);

                        AppInterfaceData.apiStatus = 0;
                        AppInterfaceData.data = result;

                        // ConformPay describes the pending payment: the nonce string as its code,
                        // the payer identities, the amount in fen (rounded the same way as above),
                        // the card type and code, and the two unified-order times. rePay is 1.
                        ConformPay mConformPay = new ConformPay();
                        mConformPay.billId = 0;
                        // This pending payment uses billType 9, while the gift exchange further
                        // down uses 4, so the two kinds of payment record are told apart by this
                        // value.
                        mConformPay.billType = 9;
                        mConformPay.code = nonceStr;
                        mConformPay.openId = openid;
                        mConformPay.unionId = unionid;
                        mConformPay.vipId = vipId;
                        mConformPay.publicId = publicId;

                        mConformPay.serverTime = dt;

                        mConformPay.timeEnd = timeEnd;
                        mConformPay.timeStart = timeStart;
                        mConformPay.totalMoney = (int)Math.Round(total_money * 100);
                        mConformPay.vipType = vipType;
                        mConformPay.cardCode = cardcode;
                        mConformPay.rePay = 1;
                        mConformPay.prepayId = result.prepayId;

                        // From here on the command runs inside the transaction, so
                        // ProSetPayInformation and the insert below commit or roll back together.
                        mDbcmd.Transaction = wxdbtran;
                        PromProc.ProSetPayInformation(out AppInterfaceData, mConformPay, mDbcmd);
                        // ProSetPayInformation replaces AppInterfaceData. Its failure message is
                        // copied into mErrInfo so that the insert is skipped and the rollback
                        // below runs.
                        if (AppInterfaceData.apiStatus > 0) mErrInfo = AppInterfaceData.info;

                        if (mErrInfo.Length <= 0)
                        {
                            mDbcmd.Parameters.Clear();
                            mCmdTxt.Length = 0;
                            // WeChatGetMemberPayRuleInfo later reads HYKTYPE from this row, which
                            // is keyed by the nonce string. HYKTYPE gets the member's current card
                            // type and PAYHYKTYPE the type the client asked to pay for. Values are
                            // appended as literals, with nonceStr in quotes.
                            mCmdTxt.Append(" insert into WX_PAYJL_FFHYK(CODE,HYID,MDID,SETMONEY,BILLMDID,PAYHYKTYPE,HYKTYPE,LBID)");
                            mCmdTxt.Append(" values(");
                            mCmdTxt.Append(" '").Append(nonceStr).Append("'");
                            mCmdTxt.Append(",").Append(vipId);
                            mCmdTxt.Append(",").Append(condition.storeId);
                            // SETMONEY stores totalMoney as the client sent it, while the fee sent
                            // to WeChat used the amount rounded to cents.
                            mCmdTxt.Append(",").Append(condition.totalMoney);
                            mCmdTxt.Append(",").Append(condition.storeId);
                            mCmdTxt.Append(",").Append(condition.payType);
                            mCmdTxt.Append(",").Append(vipType);
                            mCmdTxt.Append(",").Append(condition.giftId);
                            mCmdTxt.Append(")");
                            mDbcmd.CommandText = mCmdTxt.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + mDbcmd.CommandText + "\r\n");
                            mDbcmd.ExecuteNonQuery();
                        }
                        // On success the status and data are set again, because the
                        // ProSetPayInformation call replaced AppInterfaceData after they were
                        // first set.
                        if (mErrInfo.Length > 0) wxdbtran.Rollback();
                        else
                        {
                            wxdbtran.Commit();

                            AppInterfaceData.apiStatus = 0;
                            AppInterfaceData.data = result;
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception after the transaction opened undoes both the pay record
                        // and the purchase row. Entries from this catch and the outer one are
                        // logged under the tag WeChatSubmitBuyCouponPackageUnifiedorder.
                        wxdbtran.Rollback();

                        mErrInfo = "微信服务处理出错";
                        if (e is MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = mErrInfo;
                            sErrInfo = mErrInfo + " " + e.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = mErrInfo;
                            sErrInfo = mErrInfo + " " + e.Message + " " + mDbcmd.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatSubmitBuyCouponPackageUnifiedorder:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n"
                        + sErrInfo + "\r\n");
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                mErrInfo = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message + " " + mDbcmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitBuyCouponPackageUnifiedorder:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n"
                + sErrInfo + "\r\n");
                return;
            }
            finally
            {
                mDbconn.Close();
            }
            // No data is assigned here; on success the order result was already placed in data
            // inside the transaction block.
            if (mErrInfo.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = mErrInfo;
            }
        }

        /// <summary>
        /// 得到积分兑换比例信息
        /// </summary>
        public static void WeChatGetPointExchangeMoney(out CrmAppInterface AppInterfaceData,
                                                       AppHtml5Interface AppHtml5InterfaceData,
                                                       WeChatPointRule condtion)
        {
            // Returns the point-to-money exchange settings for the member's card type at one
            // store. The store id from the request is turned into its store code through WX_MDDY,
            // and both the card type and the store code are passed to
            // ICrmBLL.GetPointExchangeMoeny.
            string mErrInfo = string.Empty;
            string sErrInfo = string.Empty;

            AppInterfaceData = new CrmAppInterface();

            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            DbConnection mDbconn = DbConnManager.GetDbConnection("CRMDB");

            DbCommand mDbcmd = mDbconn.CreateCommand();
            DbDataReader mDbReader = null;

            StringBuilder mCmdTxt = new StringBuilder();
            CRM_VIP_CentExchange_R info = new CRM_VIP_CentExchange_R();

            try
            {
                mDbconn.Open();
            }
            catch (Exception e)
            {
                mErrInfo = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message + " " + mDbcmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetPointExchangeMoney:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n"
                + sErrInfo + "\r\n");
                return;
            }
            try
            {
                int viptype;
                string mddm = string.Empty;

                WeChatMemberCardInfo memberCardInfo = null;

                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberCardInfo, AppHtml5InterfaceData, mDbcmd);

                if (AppInterfaceData.apiStatus > 0) return;

                viptype = memberCardInfo.vipType;

                mDbcmd.Parameters.Clear();
                mCmdTxt.Length = 0;
                // storeId is appended as a number. With no matching row, mddm stays empty and is
                // passed on as it is.
                mCmdTxt.Append("select MDDM from WX_MDDY WHERE MDID=").Append(condtion.storeId);
                mDbcmd.CommandText = mCmdTxt.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + mDbcmd.CommandText + "\r\n");
                mDbReader = mDbcmd.ExecuteReader();
                if (mDbReader.Read())
                {
                    mddm = DbUtils.GetString(mDbReader, 0);
                }
                mDbReader.Close();
                ICrmBLL mBLL = new ICrmBLL();
                // On false the BLL message goes to the caller; on true info becomes data once the
                // connection is closed.
                bool bOK = mBLL.GetPointExchangeMoeny(viptype, mddm, out info, out mErrInfo);
                if (!bOK)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    return;
                }
            }
            catch (Exception e)
            {
                mErrInfo = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message + " " + mDbcmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetPointExchangeMoney:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n"
                + sErrInfo + "\r\n");
                return;
            }
            finally
            {
                mDbconn.Close();
            }
            if (mErrInfo.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = mErrInfo;
            }
            AppInterfaceData.data = info;
        }

        /// <summary>
        /// 微信用积分在线兑换积分礼品
        /// </summary>
        public static void WeChatSubmitGiftByCent(out CrmAppInterface AppInterfaceData,
                                                  SubmitGiftByCent condition,
                                                  AppHtml5Interface AppHtml5InterfaceData)
        {
            // Exchanges a promotion gift for points, cash or both. The rule comes from
            // PromRuleSearcher, and the client's amounts must match the rule's prices times the
            // quantity. After the limit checks, one transaction either deducts points, records the
            // exchange in WX_JFFLJL and sends the order to the gift service, or, when cash is due,
            // creates a WeChat Pay order and records it in WX_PAYJL_JFSC.
            string mErrInfo = string.Empty;

            string sErrInfo = string.Empty;

            AppInterfaceData = new CrmAppInterface();

            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            int vipId = 0;

            DbConnection mDbconn = DbConnManager.GetDbConnection("CRMDB");

            DbCommand mDbcmd = mDbconn.CreateCommand();
            DbDataReader mDbReader = null;

            StringBuilder mCmdTxt = new StringBuilder();

            try
            {
                mDbconn.Open();
            }
            catch (Exception e)
            {
                mErrInfo = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message + " " + mDbcmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitGiftByCent:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n"
                + sErrInfo + "\r\n");
                return;
            }
            try
            {

                WeChatMemberCardInfo memberCardInfo = null;

                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberCardInfo, AppHtml5InterfaceData, mDbcmd);

                if (AppInterfaceData.apiStatus > 0) return;

                int viptype = memberCardInfo.vipType;

                vipId = memberCardInfo.vipId;

                int storeId = 0;
                int publicId = 0;

                string unionid = AppHtml5InterfaceData.unionid;
                string openid = AppHtml5InterfaceData.openid;

                publicId = AppHtml5InterfaceData.publicid;

                // Database time is used for rule validity, the limit checks and every date stored
                // by this exchange.
                DateTime serverTime = DbUtils.GetDbServerTime(mDbcmd);

                WeChatGiftRuleItem item = new WeChatGiftRuleItem();

                // Finds the gift rule for billId and giftId that is valid at serverTime for this
                // card type and account. It also returns through storeId the store the rule
                // belongs to, which is used for every store field below.
                bool bOK = PromRuleSearcher.LookupPromGiftRule(out mErrInfo, out item, mDbcmd, condition.billId, viptype, condition.giftId, serverTime, publicId, out storeId, AppHtml5InterfaceData.m_authId, true);

                if (!bOK)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    return;
                }

                if (item == null)
                {
                    mErrInfo = "没有活动规则！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    return;
                }
                // A quantity of zero or less is treated as one gift.
                if (condition.giftNumber <= 0)
                {
                    condition.giftNumber = 1;
                }
                // Example: two gifts under a rule with lpjfs 500 and lpjes 10 give totalJF 1000
                // and totalJe 20. The client must send exactly these values, compared as doubles.
                double totalJF = condition.giftNumber * item.lpjfs;
                double totalJe = condition.giftNumber * item.lpjes;
                // The quantity is stored on the rule item so that the inserts below read it from
                // there.
                item.GiftNumber = condition.giftNumber;

                if (item.bjpay == 2)//仅积分
                {
                    // For a points-only rule, payjf must equal totalJF and be positive; payje is
                    // not checked in this branch.
                    if (condition.payjf != totalJF || condition.payjf <= 0)
                    {
                        mErrInfo = "支付积分不正确！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = mErrInfo;
                        return;
                    }
                }
                else if (item.bjpay == 3)//仅现金
                {
                    if (condition.payje != totalJe || condition.payje <= 0)
                    {
                        mErrInfo = "支付金额不正确！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = mErrInfo;
                        return;
                    }
                }
                else
                {
                    // Any other bjpay value needs both parts: payje must equal totalJe, payjf must
                    // equal totalJF, and both must be positive.
                    if (!(condition.payje == totalJe && condition.payjf == totalJF && condition.payjf > 0 && condition.payje > 0))
                    {
                        mErrInfo = "支付数据不正确！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = mErrInfo;
                        return;
                    }
                }

                mDbcmd.Parameters.Clear();

                //先检查会员礼品级别限制
                bool flag = PromProc.WeChatCheckGiftLimit(out mErrInfo, mDbcmd, vipId, viptype, condition.billId, serverTime, item);

                // A false result from the limit check ends the call with its message before any
                // transaction starts.
                if (!flag)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    return;
                }

                if (mErrInfo.Length == 0)
                {
                    UnifiedOrderSucccesss result = new UnifiedOrderSucccesss();

                    // Both record numbers are drawn before the transaction. jybh keys the
                    // WX_JFFLJL row and is also the gift-service order number; flybh keys the
                    // WX_PAYJL_JFSC row.
                    int jybh = SeqGenerator.GetSeq("CRMDB", "WX_JFFLJL", 1);
                    int flybh = SeqGenerator.GetSeq("CRMDB", "WX_PAYJL_JFSC", 1);

                    DbTransaction wxdbtran = mDbconn.BeginTransaction();
                    try
                    {
                        mDbcmd.Transaction = wxdbtran;
                        flag = false;

                        mDbcmd.Parameters.Clear();
                        // Points-only exchange. A mixed payment, with both payje and payjf
                        // positive, skips this branch, so its points are stored only as DHJF in
                        // the WX_PAYJL_JFSC row below.
                        if (condition.payje == 0 && condition.payjf > 0)
                        {
                            // WeChatConformGiftLimit runs inside the transaction. When it refuses
                            // without a message, a default one is supplied, so a refusal always
                            // leaves mErrInfo set and leads to the rollback.
                            flag = PromProc.WeChatConformGiftLimit(out mErrInfo, mDbcmd, serverTime, item, vipId, viptype, condition.billId);

                            if (!flag && string.IsNullOrEmpty(mErrInfo))
                            {
                                mErrInfo = "礼品兑换数量已超限制!";
                            }
                            // giftbillid stays 0 unless the limit check passes; when it does, it
                            // later links the exchange row to the point-change record.
                            int giftbillid = 0;
                            //余额扣减
                            if (flag)
                            {
                                //给会员减去券或积分
                                string ddm = CrmPubUtils.GetMDDM(mDbcmd, storeId);

                                // The account change is tied to jybh and to the rule's store.
                                // WeChatType 7 and crmType JFFLZX_CZ are passed with it, and
                                // pointType comes from the rule's iCLFS.
                                WeChatChangeAccoutParameters mWXAccount = new WeChatChangeAccoutParameters();
                                mWXAccount.billId = jybh;
                                mWXAccount.storeId = storeId;
                                mWXAccount.serverTime = serverTime;
                                mWXAccount.vipId = vipId;
                                mWXAccount.vipType = viptype;
                                mWXAccount.WeChatType = 7;
                                mWXAccount.note = "微信积分兑换礼品";
                                mWXAccount.pointType = item.iCLFS;
                                mWXAccount.cardCode = memberCardInfo.cardCode;

                                mWXAccount.crmType = CrmPubUtils.crmType.JFFLZX_CZ;
                                mWXAccount.storeCode = ddm;
                                //先要给会员减去积分
                                WeiXinOpenCardRuleBillItem record = new WeiXinOpenCardRuleBillItem();
                                // The negative amount has SetPromGift take points off the account,
                                // so paying 1000 points records -1000. giftType 2 matches the LX
                                // value written below.
                                record.couponMoney = -condition.payjf;
                                record.giftType = 2;
                                record.giftId = condition.giftId;

                                record.vipType = viptype;

                                WeChatBillPrimaryKey mKey = new WeChatBillPrimaryKey();

                                // The keys come from GetPromPrimaryKey. seqPointId is kept so that
                                // the exchange row can point to the point-change record through
                                // JFBDJLBH.
                                PromProc.GetPromPrimaryKey(record, out mKey);

                                giftbillid = mKey.seqPointId;
                                PromProc.SetPromGift(out mErrInfo, mDbcmd, record, mKey, mWXAccount);

                                if (string.IsNullOrEmpty(mErrInfo))
                                {
                                    mDbcmd.Parameters.Clear();
                                    mCmdTxt.Length = 0;
                                    // Columns and values are appended in the same order. Numbers
                                    // go in as literals, while UNIONID, OPENID, DJSJ and LJYXQ are
                                    // placeholders whose values are added after the text is built.
                                    // STATUS starts at 0.
                                    mCmdTxt.Append(" insert into WX_JFFLJL(JYBH,UNIONID,OPENID,PUBLICID,HYID,HYKTYPE,MDID,GZJLBH,DHJF,DJSJ,LX,LPID,LPSL,LJYXQ,STATUS,THFS,JFBDJLBH)");
                                    mCmdTxt.Append(" values(").Append(jybh);
                                    // Because the placeholders are filled only after logging, the
                                    // SQL log shows the placeholder names, not the unionid, openid
                                    // or dates.
                                    DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "UNIONID", "");
                                    DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "OPENID", "");
                                    mCmdTxt.Append(",").Append(publicId);
                                    mCmdTxt.Append(",").Append(vipId);
                                    mCmdTxt.Append(",").Append(viptype);
                                    mCmdTxt.Append(",").Append(storeId);
                                    mCmdTxt.Append(",").Append(condition.billId);
                                    mCmdTxt.Append(",").Append(condition.payjf);
                                    DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "DJSJ", "");
                                    mCmdTxt.Append(",").Append(2);
                                    mCmdTxt.Append(",").Append(item.GiftId);
                                    mCmdTxt.Append(",").Append(item.GiftNumber);
                                    DbUtils.SpellSqlParameter(mDbcmd.Connection, mCmdTxt, ",", "LJYXQ", "");
                                    mCmdTxt.Append(",").Append(0);
                                    mCmdTxt.Append(",").Append(condition.fhfs);
                                    mCmdTxt.Append(",").Append(giftbillid);
                                    mCmdTxt.Append(")");
                                    mDbcmd.CommandText = mCmdTxt.ToString();

                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + mDbcmd.CommandText + "\r\n");
                                    AddStrParameter(mDbcmd, "UNIONID", unionid);
                                    AddStrParameter(mDbcmd, "OPENID", openid);
                                    DbUtils.AddDatetimeInputParameterAndValue(mDbcmd, "DJSJ", serverTime);
                                    DbUtils.AddDatetimeInputParameterAndValue(mDbcmd, "LJYXQ", item.prizeValidDate);
                                    int count = mDbcmd.ExecuteNonQuery();

                                    // On success the reply carries the rule's GiftNote as data.
                                    // Zero affected rows becomes an error and leads to the
                                    // rollback.
                                    if (count > 0)
                                    {
                                        AppInterfaceData.apiStatus = 0;
                                        AppInterfaceData.data = item.GiftNote;
                                    }
                                    else
                                    {
                                        mErrInfo = "兑换礼品失败，请稍后重试！";
                                    }
                                }
                                //调用得米接口

                                if (mErrInfo.Length == 0)
                                {
                                    GiftInfo info = new GiftInfo();

                                    mDbcmd.Parameters.Clear();
                                    mCmdTxt.Length = 0;
                                    // The delivery address is selected by the chosen address
                                    // record and the member's HYID together, so another member's
                                    // record does not match. With no row, the address fields of
                                    // info keep their constructed values.
                                    mCmdTxt.Append("select JLBH,SHENG,CITY,QU,ADDRESS,SJHM,ISMR,HYNAME,POSTNUM from WX_HY_ADDRESS");
                                    mCmdTxt.Append(" where JLBH=").Append(condition.addjlbh).Append(" and HYID=").Append(vipId);
                                    mDbcmd.CommandText = mCmdTxt.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + mDbcmd.CommandText + "\r\n");
                                    mDbReader = mDbcmd.ExecuteReader();
                                    if (mDbReader.Read())
                                    {
                                        info.mobile = DbUtils.GetString(mDbReader, 5);
                                        info.consignee = DbUtils.GetString(mDbReader, 7);
                                        info.province = DbUtils.GetString(mDbReader, 1);
                                        info.city = DbUtils.GetString(mDbReader, 2);
                                        info.district = DbUtils.GetString(mDbReader, 3);
                                        info.alladdress = DbUtils.GetString(mDbReader, 4);
                                        info.postscript = DbUtils.GetString(mDbReader, 8);
                                    }
                                    mDbReader.Close();
                                    // The gift-service order number is jybh, the same value stored
                                    // as JYBH in WX_JFFLJL, and the account sent is the member id.
                                    info.order_sn = jybh.ToString();
                                    info.useraccount = vipId.ToString();
                                    // Every order is sent with order_status 1 and an empty
                                    // goods_info.
                                    info.order_status = 1;

                                    GoodsInfos goodsInfos = new GoodsInfos();
                                    info.goods_info = "";
                                    string strGoods = "{\"" + goodsInfos.good_id.ToString() + "\":{\"" + goodsInfos.goods_name + "\":\"12\",\"" + goodsInfos.good_id.ToString() + "\":\"456\"}}";

                                    JObject jo = JObject.Parse(strGoods);

                                    // The external call happens while the transaction is still
                                    // open, so an empty answer still lets the point deduction and
                                    // the exchange row be rolled back.
                                    string result3 = SubmitExchangeGiftToDM(info);
                                    // An empty answer is a request that failed: the exchange fails with it.
                                    if (string.IsNullOrEmpty(result3))
                                    {
                                        mErrInfo = "兑换礼品失败，请稍后重试！";
                                    }
                                }
                            }
                        }

                        // Cash part, run for cash-only and mixed payments once nothing has failed.
                        // It creates the WeChat order through PaymentLib rather than JsApiPay.
                        if (string.IsNullOrEmpty(mErrInfo) && condition.payje > 0)
                        {
                            string timeStart = string.Empty;
                            string timeEnd = string.Empty;
                            string json = string.Empty;
                            // The WeChat order number is generated from the member id. It is also
                            // the code stored on the pay record and in WX_PAYJL_JFSC.
                            string out_trade_no = WxPayApi.GenerateOutTradeNo(vipId);
                            WXZFConfig wxConfig = new WXZFConfig();

                            // Unlike the card purchase, this takes the first configuration in the
                            // list whatever its store, because the loop breaks on its first pass.
                            // An empty list leaves wxConfig as constructed.
                            foreach (var config in CrmAppServerPlatform.WXZFConfigs)
                            {
                                wxConfig.appId = config.appId;
                                wxConfig.KEY = config.KEY;
                                wxConfig.MCHID = config.MCHID;
                                wxConfig.SSLCERT_PASSWORD = config.SSLCERT_PASSWORD;
                                wxConfig.SSLCERT_PATH = config.SSLCERT_PATH;
                                wxConfig.WechatPayUrl = config.WechatPayUrl;
                                wxConfig.WechatLimitPay = config.WechatLimitPay;
                                wxConfig.publicid = config.publicid;
                                wxConfig.BankType = config.BankType;
                                break;
                            }
                            PaymentLib.SchInfo BasePayInfo = new PaymentLib.SchInfo();//主动查询

                            PaymentLib.PayBaseInfo Payinfo = new PaymentLib.PayBaseInfo();


                            // Account-level parameters for PaymentLib: empty sub app and sub
                            // merchant ids, trade type JSAPI and usage MINIAPP. The merchant key
                            // goes in Sign below.
                            SortedDictionary<string, string> areq_test = new SortedDictionary<string, string>();
                            areq_test.Add("Appid", wxConfig.appId);
                            areq_test.Add("Sub_Appid", "");
                            areq_test.Add("sub_mch_id", "");
                            areq_test.Add("Trade_type", "JSAPI");
                            areq_test.Add("UsedType", "MINIAPP");
                            Payinfo.AppPram = areq_test;

                            Payinfo.MerId = wxConfig.MCHID;
                            Payinfo.FrontPayUri = "https://api.mch.weixin.qq.com/pay/unifiedorder";
                            Payinfo.SchUri = "https://api.mch.weixin.qq.com/pay/orderquery";
                            // The configured BankType must name a PaymentLib.BankType member;
                            // otherwise Enum.Parse throws and the catch rolls everything back.
                            Payinfo.BankType = (PaymentLib.BankType)System.Enum.Parse(typeof(PaymentLib.BankType), wxConfig.BankType);
                            Payinfo.FrontEndUrl = "https://www.weixin.qq.com/wxpay/pay.php";

                            Payinfo.Sign = wxConfig.KEY;

                            PaymentLib.PayLib payLib = new PaymentLib.PayLib(Payinfo);

                            SortedDictionary<string, string> ss_test = new SortedDictionary<string, string>();
                            ss_test.Add("transaction_id", "");
                            ss_test.Add("out_trade_no", out_trade_no);
                            BasePayInfo.AppPram = ss_test;
                            // The new order number is passed both among the parameters and as
                            // OrderNumber for the query that runs before the order.
                            BasePayInfo.OrderNumber = out_trade_no;

                            //主动查询
                            payLib.Sch(BasePayInfo);

                            //支付

                            PaymentLib.EwmInfo EwmInfo = new PaymentLib.EwmInfo();

                            // The same dictionary is reused, so the order request also carries
                            // transaction_id and out_trade_no from the query. Out_trade_no differs
                            // from out_trade_no only in case, and the default string comparer
                            // keeps both as separate keys, so Add does not throw.
                            ss_test.Add("Body", "积分商城支付");
                            ss_test.Add("Nonce_str", PaymentLib.Wx.CommonUtil.CreateNoncestr(32));
                            ss_test.Add("Out_trade_no", out_trade_no);
                            ss_test.Add("Productid", "1");
                            ss_test.Add("Spbill_create_ip", "");//用户端ip
                            // The amount is sent in fen as text, so payje 20 becomes 2000.
                            ss_test.Add("Total_fee", (condition.payje * 100).ToString());   //支付的 分
                            ss_test.Add("Trade_type", "JSAPI");
                            ss_test.Add("Openid", AppHtml5InterfaceData.openid);
                            ss_test.Add("notify_url", wxConfig.WechatPayUrl + "/WeChatPayInformation.ashx");
                            EwmInfo.AppPram = ss_test;


                            PaymentLib.CallBackInfo EwmInfo2 = new PaymentLib.CallBackInfo();

                            // GetEwm sends the order and returns callback info that holds the
                            // JSAPI parameters for the client.
                            EwmInfo2 = payLib.GetEwm(EwmInfo);


                            // CupReserved2 holds the JSAPI parameters as JSON. The appId is then
                            // overwritten with the configured one.
                            json = EwmInfo2.CupReserved2;//获取请求到的code
                            result.jsApi = JsonConvert.DeserializeObject<PayJsApiParameters>(json);

                            result.jsApi.appId = wxConfig.appId;
                             
                            // The package value has the form prepay_id=<id>, and Substring(10)
                            // drops that ten-character prefix: prepay_id=abc gives abc. A shorter
                            // package throws, and the catch rolls back.
                            result.prepayId = result.jsApi.package.Substring(10);
                            result.code = out_trade_no;
                            // These times come from the local clock and give the order a
                            // four-minute window, while serverTime below is database time.
                            timeStart = DateTime.Now.ToString("yyyyMMddHHmmss");
                            timeEnd = DateTime.Now.AddMinutes(4).ToString("yyyyMMddHHmmss");

                            AppInterfaceData.apiStatus = 0;
                            AppInterfaceData.data = result;

                            ConformPay mConformPay = new ConformPay();
                            mConformPay.billId = 0;
                            // This pending payment uses billType 4, where the card purchase uses
                            // 9.
                            mConformPay.billType = 4;
                            mConformPay.code = out_trade_no;
                            mConformPay.openId = openid;
                            mConformPay.unionId = unionid;
                            mConformPay.vipId = vipId;
                            mConformPay.publicId = publicId;

                            mConformPay.serverTime = serverTime;

                            mConformPay.timeEnd = timeEnd;
                            mConformPay.timeStart = timeStart;
                            // Convert.ToInt32 rounds to the nearest integer, so payje 20 gives
                            // 2000 fen, matching the Total_fee sent above.
                            mConformPay.totalMoney = Convert.ToInt32(condition.payje * 100);
                            mConformPay.vipType = viptype;
                            mConformPay.cardCode = memberCardInfo.cardCode;
                            mConformPay.rePay = 1;
                            mConformPay.prepayId = result.prepayId;

                            // The command already runs inside the transaction, so the pay record
                            // and the WX_PAYJL_JFSC row commit or roll back together.
                            PromProc.ProSetPayInformation(out AppInterfaceData, mConformPay, mDbcmd);
                            if (mErrInfo.Length <= 0 && AppInterfaceData.apiStatus == 0)
                            {
                                AppInterfaceData.apiStatus = 0;
                                AppInterfaceData.data = result;
                                mDbcmd.Parameters.Clear();
                                mCmdTxt.Length = 0;
                                // The row is keyed by out_trade_no in CODE, the same code as on
                                // the pay record. It keeps the points, cash, gift, quantity,
                                // delivery choice, the rule's iCLFS and the chosen address record;
                                // the text placeholders are filled after logging, as above.
                                mCmdTxt.Append(" insert into WX_PAYJL_JFSC(CODE,JYBH,UNIONID,OPENID,PUBLICID,HYID,HYKTYPE,MDID,GZJLBH,DHJF,DHJE,LPID,LPSL,LJYXQ,THFS,ICLFS,ADDRESSJLBH)");
                                mCmdTxt.Append(" values('").Append(out_trade_no).Append("'");
                                mCmdTxt.Append(",").Append(flybh);
                                DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "UNIONID", "");
                                DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "OPENID", "");
                                mCmdTxt.Append(",").Append(publicId);
                                mCmdTxt.Append(",").Append(vipId);
                                mCmdTxt.Append(",").Append(viptype);
                                mCmdTxt.Append(",").Append(storeId);
                                mCmdTxt.Append(",").Append(condition.billId);
                                mCmdTxt.Append(",").Append(condition.payjf);
                                mCmdTxt.Append(",").Append(condition.payje);
                                mCmdTxt.Append(",").Append(item.GiftId);
                                mCmdTxt.Append(",").Append(item.GiftNumber);
                                DbUtils.SpellSqlParameter(mDbcmd.Connection, mCmdTxt, ",", "LJYXQ", "");
                                mCmdTxt.Append(",").Append(condition.fhfs);
                                mCmdTxt.Append(",").Append(item.iCLFS);
                                mCmdTxt.Append(",").Append(condition.addjlbh);
                                mCmdTxt.Append(")");
                                mDbcmd.CommandText = mCmdTxt.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + mDbcmd.CommandText + "\r\n");
                                AddStrParameter(mDbcmd, "UNIONID", unionid);
                                AddStrParameter(mDbcmd, "OPENID", openid);
                                DbUtils.AddDatetimeInputParameterAndValue(mDbcmd, "LJYXQ", item.prizeValidDate);
                                mDbcmd.ExecuteNonQuery();
                            }
                            else
                            {
                                // Rolls back at once when the pay record could not be written and
                                // reports that the order failed.
                                wxdbtran.Rollback();

                                string strErrInfo = "下单失败";

                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = strErrInfo;
                            }
                        }

                        // mErrInfo alone decides between rolling back and committing everything
                        // written in this transaction.
                        if (!string.IsNullOrEmpty(mErrInfo))
                        {
                            wxdbtran.Rollback();
                        }
                        else
                        {
                            wxdbtran.Commit();
                        }
                    }
                    catch (Exception e)
                    {
                        // This catch only logs, with the full exception text. The message left in
                        // mErrInfo makes the block after the finally mark the reply as failed.
                        wxdbtran.Rollback();

                        mErrInfo = "微信服务处理出错";
                        if (e is MyDbException)
                        {
                            sErrInfo = mErrInfo + " " + e.ToString();
                        }
                        else
                        {
                            sErrInfo = mErrInfo + " " + e.ToString() + " \r\n" + mDbcmd.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatSubmitGiftByCent:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n"
                        + sErrInfo + "\r\n");

                    }
                }
            }
            catch (Exception e)
            {
                // As in the inner catch, the failure status is set after the finally by the
                // mErrInfo check, not here.
                mErrInfo = "微信服务处理出错";
                if (e is MyDbException)
                {
                    sErrInfo = mErrInfo + " " + e.ToString();
                }
                else
                {
                    sErrInfo = mErrInfo + " " + e.ToString() + " \r\n" + mDbcmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitGiftByCent:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n"
                + sErrInfo + "\r\n");
            }
            finally
            {
                mDbconn.Close();
            }
            if (mErrInfo.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = mErrInfo;
            }
        }

        /// <summary>
        /// Posts one gift order to the external gift service at the DM_URL setting and returns the
        /// response from BaseUtil.RequestPostData; WeChatSubmitGiftByCent treats an empty result as
        /// a failed exchange. Before sending, the request is signed with the DM_token setting.
        /// </summary>
        public static string SubmitExchangeGiftToDM(GiftInfo info)
        {
            string sContentType = "application/json";

            string receiveString = string.Empty;

            string a_wb_url = System.Configuration.ConfigurationManager.AppSettings["DM_URL"];

            // A missing DM_kehuid setting converts to 0, while a non-numeric one throws, which the
            // caller's catch turns into a rollback.
            int iNote_channel = System.Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["DM_kehuid"]);

            string a_note_token = System.Configuration.ConfigurationManager.AppSettings["DM_token"];

            Dictionary<string, object> dic = new Dictionary<string, object> { 
                { "kehuid", iNote_channel }, 
                { "order_sn", info.order_sn }, 
                { "useraccount", info.useraccount }, 
                { "order_status", info.order_status }, 
                { "consignee", info.consignee }, 
                { "province", info.province }, 
                { "city", info.city },
                { "district", info.district},
                { "alladdress", info.alladdress },
                { "mobile", info.mobile },
                { "postscript", info.postscript },
                { "goods_info", info.goods_info }
            };

            // The parameters are sorted by key before signing: alladdress, city, consignee,
            // district, goods_info, kehuid, mobile, order_sn, order_status, postscript, province,
            // useraccount.
            var arry = from d in dic orderby d.Key select d;
            var dicSort = arry.ToDictionary(k => k.Key, v => v.Value);

            StringBuilder sb = new StringBuilder();

            foreach (KeyValuePair<string, object> k in dicSort)
            {
                sb.Append(k.Key).Append("=").Append(k.Value).Append("&");
            }

            // The signed text is the token followed by key=value pairs joined with &, with the
            // trailing & removed, as in token + alladdress=...&city=...&...&useraccount=... A null
            // value leaves nothing after its =.
            string a_note_mobile_phone = a_note_token + sb.ToString().Substring(0, sb.Length - 1);

            // The uppercase hash of that text is stored in info.sign, so the body below carries
            // the signature.
            info.sign = BaseUtil.MD5Encrypt2(a_note_mobile_phone).ToUpper();

            // The body is the whole GiftInfo serialized as JSON, including sign; the sorted
            // dictionary is used only to build the signed text.
            string a_data = JsonConvert.SerializeObject(info);

            // The text returned through receiveString is not passed on; only the return value
            // reaches the caller.
            string result = BaseUtil.RequestPostData(a_wb_url, a_data, out receiveString, sContentType, null);

            return result;
        }

        /// <summary>
        /// 微信会员地址增删改查
        /// </summary>
        public static void WeChatAddressMaranger(out CrmAppInterface AppInterfaceData,
                                                 AppHtml5Interface AppHtml5InterfaceData,
                                                 WeChatAddressOperation condtion)
        {
            // Adds, lists, deletes or updates the member's delivery addresses in WX_HY_ADDRESS
            // according to opertaionid, always restricted to the member resolved from the request.
            // The writes run in a transaction. The reply data is a status message for ids 1, 2 and
            // 3 and the address list otherwise.
            string mErrInfo = string.Empty;
            string sErrInfo = string.Empty;

            AppInterfaceData = new CrmAppInterface();

            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            DbConnection mDbconn = DbConnManager.GetDbConnection("CRMDB");

            DbCommand mDbcmd = mDbconn.CreateCommand();
            DbDataReader mDbReader = null;

            StringBuilder mCmdTxt = new StringBuilder();

            AddressItem info = new AddressItem();

            string resultinfo = string.Empty;

            try
            {
                mDbconn.Open();
            }
            catch (Exception e)
            {
                mErrInfo = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message + " " + mDbcmd.CommandText;
                }
                // Failures to open the connection are logged under the tag
                // WeChatGetPointExchangeMoney; failures during the work are logged under
                // WeChatAddressMaranger.
                CrmPubUtils.WriteErrorLog("WeChatGetPointExchangeMoney:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n"
                + sErrInfo + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo memberCardInfo = null;

                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberCardInfo, AppHtml5InterfaceData, mDbcmd);

                if (AppInterfaceData.apiStatus > 0) return;

                DbTransaction wxdbtran = mDbconn.BeginTransaction();
                try
                {
                    mDbcmd.Transaction = wxdbtran;
                    // 1 adds, 4 lists and 2 deletes; any other value is treated as an update.
                    if (condtion.opertaionid == 1)//添加
                    {
                        // The new record number comes from SeqGenerator before the insert, not
                        // from the database.
                        int sjlbh = SeqGenerator.GetSeq("CRMDB", "WX_HY_ADDRESS", 1);
                        mDbcmd.Parameters.Clear();
                        mCmdTxt.Length = 0;
                        mCmdTxt.Append("insert into WX_HY_ADDRESS(JLBH,HYID,SHENG,CITY,QU,ADDRESS,SJHM,ISMR,HYNAME,POSTNUM)");
                        mCmdTxt.Append("values(").Append(sjlbh);
                        mCmdTxt.Append(",").Append(memberCardInfo.vipId);
                        DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "SHENG", "");
                        DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "CITY", "");
                        DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "QU", "");
                        DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "ADDRESS", "");
                        DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "SJHM", "");
                        // ISMR takes mradd as a number literal. The consignee name stored in
                        // HYNAME comes from the member record, not from condtion.consignee.
                        mCmdTxt.Append(",").Append(condtion.mradd);
                        DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "HYNAME", "");
                        DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "POSTNUM", "");
                        mCmdTxt.Append(")");

                        mDbcmd.CommandText = mCmdTxt.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + mDbcmd.CommandText + "\r\n");
                        AddStrParameter(mDbcmd, "SHENG", condtion.province);
                        AddStrParameter(mDbcmd, "CITY", condtion.city);
                        AddStrParameter(mDbcmd, "QU", condtion.district);
                        AddStrParameter(mDbcmd, "ADDRESS", condtion.alladdress);
                        AddStrParameter(mDbcmd, "SJHM", condtion.mobile);
                        AddStrParameter(mDbcmd, "HYNAME", memberCardInfo.name);
                        AddStrParameter(mDbcmd, "POSTNUM", condtion.postnum);
                        mDbcmd.ExecuteNonQuery();
                        resultinfo = "添加成功";
                    }
                    else if (condtion.opertaionid == 4)//查询
                    {
                        // Only this operation fills addlist; for the others the AddressItem keeps
                        // an unset list.
                        info.addlist = new List<AddressList>();
                        mCmdTxt.Length = 0;
                        // Lists every address of the member in the order the database returns. The
                        // column order matches the reads below, where ISMR comes back as mradd and
                        // HYNAME as consignee.
                        mCmdTxt.Append("select JLBH,SHENG,CITY,QU,ADDRESS,SJHM,ISMR,HYNAME,POSTNUM from WX_HY_ADDRESS where HYID=").Append(memberCardInfo.vipId);
                        mDbcmd.CommandText = mCmdTxt.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + mDbcmd.CommandText + "\r\n");
                        mDbReader = mDbcmd.ExecuteReader();
                        while (mDbReader.Read())
                        {
                            AddressList mAddress = new AddressList();
                            mAddress.jlbh = DbUtils.GetInt(mDbReader, 0);
                            mAddress.province = DbUtils.GetString(mDbReader, 1);
                            mAddress.city = DbUtils.GetString(mDbReader, 2);
                            mAddress.district = DbUtils.GetString(mDbReader, 3);
                            mAddress.alladdress = DbUtils.GetString(mDbReader, 4);
                            mAddress.mobile = DbUtils.GetString(mDbReader, 5);
                            mAddress.mradd = DbUtils.GetInt(mDbReader, 6);
                            mAddress.consignee = DbUtils.GetString(mDbReader, 7);
                            mAddress.postnum = DbUtils.GetString(mDbReader, 8);
                            info.addlist.Add(mAddress);
                        }
                        mDbReader.Close();
                    }
                    else if (condtion.opertaionid == 2)//删除
                    {
                        mDbcmd.Parameters.Clear();
                        mCmdTxt.Length = 0;
                        // Deletes only when both the record number and the member match, so
                        // another member's record is untouched. The reply says the delete
                        // succeeded whether or not a row matched.
                        mCmdTxt.Append(" delete from WX_HY_ADDRESS where jlbh=").Append(condtion.jlbh).Append(" and HYID=").Append(memberCardInfo.vipId);

                        mDbcmd.CommandText = mCmdTxt.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + mDbcmd.CommandText + "\r\n");
                        mDbcmd.ExecuteNonQuery();
                        resultinfo = "删除成功";
                    }
                    else//修改
                    {
                        mDbcmd.Parameters.Clear();
                        mCmdTxt.Length = 0;
                        // The no-op HYID=HYID opens the SET list so that each optional field can
                        // be appended with a leading comma, and the statement stays valid when no
                        // field is given.
                        mCmdTxt.Append(" update WX_HY_ADDRESS set HYID=HYID");
                        // A null field keeps its stored value, while an empty string overwrites
                        // it. Each placeholder is added together with its parameter value so the
                        // two stay paired.
                        if (condtion.province != null)
                        {
                            DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ", SHENG=", "SHENG", "");
                            AddStrParameter(mDbcmd, "SHENG", condtion.province);
                        }
                        if (condtion.city != null)
                        {
                            DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, " ,CITY=", "CITY", "");
                            AddStrParameter(mDbcmd, "CITY", condtion.city);
                        }
                        if (condtion.district != null)
                        {
                            DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ", QU=", "QU", "");
                            AddStrParameter(mDbcmd, "QU", condtion.district);
                        }
                        if (condtion.alladdress != null)
                        {
                            DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, " ,ADDRESS=", "ADDRESS", "");
                            AddStrParameter(mDbcmd, "ADDRESS", condtion.alladdress);
                        }
                        if (condtion.mobile != null)
                        {
                            DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, " ,SJHM=", "SJHM", "");
                            AddStrParameter(mDbcmd, "SJHM", condtion.mobile);
                        }
                        // A negative mradd leaves ISMR unchanged; zero or more overwrites it.
                        if (condtion.mradd >= 0)
                        {
                            mCmdTxt.Append(" ,ISMR=").Append(condtion.mradd);
                        }
                        if (condtion.consignee != null)
                        {
                            DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, " ,HYNAME=", "HYNAME", "");
                            AddStrParameter(mDbcmd, "HYNAME", condtion.consignee);
                        }
                        if (condtion.postnum != null)
                        {
                            DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, " ,POSTNUM=", "POSTNUM", "");
                            AddStrParameter(mDbcmd, "POSTNUM", condtion.postnum);
                        }
                        mCmdTxt.Append(" WHERE HYID=").Append(memberCardInfo.vipId).Append(" AND JLBH=").Append(condtion.jlbh);
                        mDbcmd.CommandText = mCmdTxt.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + mDbcmd.CommandText + "\r\n");
                        mDbcmd.ExecuteNonQuery();
                        resultinfo = "更新成功";
                    }
                    wxdbtran.Commit();
                }
                catch (Exception e)
                {
                    wxdbtran.Rollback();
                    if (e is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = mErrInfo;
                        sErrInfo = mErrInfo + " " + e.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = mErrInfo;
                        sErrInfo = mErrInfo + " " + e.Message + " " + mDbcmd.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatAddressMaranger:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n"
                    + sErrInfo + "\r\n");
                    return;
                }
            }
            catch (Exception e)
            {
                mErrInfo = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message + " " + mDbcmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatAddressMaranger:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n"
                + sErrInfo + "\r\n");
                return;
            }
            finally
            {
                mDbconn.Close();
            }
            if (mErrInfo.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = mErrInfo;
            }
            // Any id other than 1, 2 and 4 ran the update, but only 3 gets the message back. The
            // rest, like 4, return the AddressItem, whose addlist is set only when listing ran.
            if (condtion.opertaionid == 1 || condtion.opertaionid == 2 || condtion.opertaionid == 3)
            {
                AppInterfaceData.data = resultinfo;
            }
            else
            {
                AppInterfaceData.data = info;
            }

        }

        /// <summary>
        /// 获取订单详情
        /// </summary>
        public static void WeChatGetGiftOrderInfo(out CrmAppInterface AppInterfaceData,
                                                  AppHtml5Interface AppHtml5InterfaceData,
                                                  WeChatGetOrderInfo condition)
        {
            // Builds signed parameter text in the same way as SubmitExchangeGiftToDM, for fixed
            // order values. It then parses order details from response text read from a file and
            // returns them as OrderInfo; no statement runs on the opened connection.
            string mErrInfo = string.Empty;
            string sErrInfo = string.Empty;

            AppInterfaceData = new CrmAppInterface();

            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            DbConnection mDbconn = DbConnManager.GetDbConnection("CRMDB");

            DbCommand mDbcmd = mDbconn.CreateCommand();

            OrderInfo info = new OrderInfo();

            try
            {
                mDbconn.Open();
            }
            catch (Exception e)
            {
                mErrInfo = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message + " " + mDbcmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetMessageInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n"
                + sErrInfo + "\r\n");
                return;
            }
            try
            {
                int iNote_channel = Convert.ToInt32(ConfigurationManager.AppSettings["DM_kehuid"]);
                string a_note_token = ConfigurationManager.AppSettings["DM_token"];

                Dictionary<string, object> dic = new Dictionary<string, object> { 
                { "kehuid", iNote_channel }, 
                { "order_id", 1 }, 
                { "order_sn", 1 }
                };

                // After sorting, the signed text is the token followed by
                // kehuid=<id>&order_id=1&order_sn=1.
                var arry = from d in dic orderby d.Key select d;
                var dicSort = arry.ToDictionary(k => k.Key, v => v.Value);

                StringBuilder sb = new StringBuilder();

                foreach (KeyValuePair<string, object> k in dicSort)
                {
                    sb.Append(k.Key).Append("=").Append(k.Value).Append("&");
                }

                string a_note_mobile_phone = a_note_token + sb.ToString().Substring(0, sb.Length - 1);

                string sign = BaseUtil.MD5Encrypt2(a_note_mobile_phone);

                var mm = File.ReadAllText(@"C:\Users\user1\Desktop\user1.txt");



                // The text is JSON with &nbsp; removed first. Status 1 means info holds a further
                // JSON string whose orderinfo member is deserialized into OrderInfo; any other
                // status, or empty text, leaves an empty OrderInfo as data.
                if (mm.Length > 0)
                {
                    // A missing status member makes jToken2 null, and ToString then throws into
                    // the generic error below.
                    JToken jToken2 = JObject.Parse(mm.Replace("&nbsp;", ""))["status"];
                    var stau = jToken2.ToString();

                    if (stau == "1")
                    {
                        string ziers = JObject.Parse(mm.Replace("&nbsp;", ""))["info"].ToString();
                        string dddd = JObject.Parse(ziers.Replace("&nbsp;", ""))["orderinfo"].ToString();
                        info = JsonConvert.DeserializeObject<OrderInfo>(dddd.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                mErrInfo = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message + " " + mDbcmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetMessageInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n"
                + sErrInfo + "\r\n");
                return;
            }
            finally
            {
                mDbconn.Close();
            }
            if (mErrInfo.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = mErrInfo;
            }
            AppInterfaceData.data = info;
        }

        /// <summary>
        /// 微信获取地区
        /// </summary>
        public static void WeChatGetAddress(out CrmAppInterface AppInterfaceData,
                                            AppHtml5Interface AppHtml5InterfaceData)
        {
            // Reads every region code and name from WX_DISTRICT, normalizes the codes to six
            // characters and has arealist turn the flat list into a province, city and area tree
            // that is returned as data.
            string mErrInfo = string.Empty;
            string sErrInfo = string.Empty;

            AppInterfaceData = new CrmAppInterface();

            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            DbConnection mDbconn = DbConnManager.GetDbConnection("CRMDB");

            DbCommand mDbcmd = mDbconn.CreateCommand();
            DbDataReader mDbReader = null;

            StringBuilder mCmdTxt = new StringBuilder();

            ArealistQueryRes pInfo = new ArealistQueryRes();
            PlatformArealistQueryRes pResult = new PlatformArealistQueryRes();
            try
            {
                mDbconn.Open();
            }
            catch (Exception e)
            {
                mErrInfo = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message + " " + mDbcmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetMessageInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n"
                + sErrInfo + "\r\n");
                return;
            }
            try
            {
                pInfo.districtList = new List<listQueryRes>();
                mDbcmd.Parameters.Clear();
                mCmdTxt.Length = 0;
                // Ascending code order matters: arealist names each province and city after the
                // first row with its prefix, which is then the row ending in zeros.
                mCmdTxt.Append("select code,mc from WX_DISTRICT order by code asc");
                mDbcmd.CommandText = mCmdTxt.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + mDbcmd.CommandText + "\r\n");
                mDbReader = mDbcmd.ExecuteReader();
                while (mDbReader.Read())
                {
                    listQueryRes item = new listQueryRes();
                    item.CODE = DbUtils.GetString(mDbReader, 0);

                    // Codes shorter than six characters are padded with zeros on the right, so 11
                    // becomes 110000 and 1101 becomes 110100. This also keeps every substring
                    // taken in arealist in range.
                    int addStatus = 6 - item.CODE.Length;
                    if (addStatus > 0)
                    {
                        item.CODE = item.CODE.PadRight(6, '0');
                    }

                    item.NAME = DbUtils.GetString(mDbReader, 1);

                    pInfo.districtList.Add(item);
                }
                mDbReader.Close();

                arealist(pInfo,out  pResult);
            }
            catch (Exception e)
            {
                mErrInfo = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message + " " + mDbcmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetMessageInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n"
                + sErrInfo + "\r\n");
                return;
            }
            finally
            {
                mDbconn.Close();
            }
            if (mErrInfo.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = mErrInfo;
            }
            AppInterfaceData.data = pResult;
        }

        /// <summary>
        /// Groups six-digit region codes into three levels: the first two digits identify a
        /// province, the first four a city and all six an area. Each level is built in its own pass
        /// over the whole list, and children are linked to parents by code prefix, so the work
        /// grows with the square of the list size.
        /// </summary>
        public static void arealist(ArealistQueryRes queryRes,out  PlatformArealistQueryRes resultInfo)
        {
            resultInfo = null;

            List<listQueryRes> list = new List<listQueryRes>();
            list = queryRes.districtList;

            // Iterating resultInfo.districtList right after construction requires the constructor
            // to provide a non-null list.
            resultInfo = new PlatformArealistQueryRes();

            foreach (listQueryRes tmp in list)
            {
                // A province entry is created only for a two-digit prefix not seen yet. The prefix
                // 46 always counts as seen, so it never gets a province entry, nor any cities or
                // areas under it.
                string pCode = tmp.CODE.Substring(0, 2);
                bool isLast = false;
                foreach (PlatformlistQueryRes tmp2 in resultInfo.districtList)
                {
                    if (tmp2.CODE.Substring(0, 2) == pCode || pCode == "46")
                    {
                        isLast = true;
                        break;//break结束循环
                    }
                }
                if (isLast == false)//没有找到省级信息，生成一条
                {
                    PlatformlistQueryRes N_province = new PlatformlistQueryRes();
                    N_province.CODE = pCode;
                    // The name comes from the first row with the prefix, so with sorted input
                    // 110000, 110100 and 110101, province 11 is named after 110000.
                    N_province.NAME = tmp.NAME;
                    resultInfo.districtList.Add(N_province);
                }
            }

            foreach (PlatformlistQueryRes Eprovinc in resultInfo.districtList)
            {
                List<PlatformlistQueryCity> Nciry = new List<PlatformlistQueryCity>();
                string pcode = Eprovinc.CODE;

                foreach (listQueryRes tmp3 in list)
                {
                    if (tmp3.CODE.Substring(0, 2) == pcode)
                    {
                        // Rows whose third and fourth digits are 00 are the province row itself
                        // and are skipped. For 110100 and 110101 a single city 1101 is made, named
                        // after 110100, with parent 11.
                        if (tmp3.CODE.Substring(2, 2) == "00")
                        {
                            continue;
                        }
                        bool islast2 = false;
                        foreach (PlatformlistQueryCity Eciry in Nciry)
                        {
                            if (Eciry.CODE.Substring(0, 4) == tmp3.CODE.Substring(0, 4))
                            {
                                islast2 = true;
                                break;
                            }
                        }
                        if (islast2 == false)
                        {
                            PlatformlistQueryCity rrr = new PlatformlistQueryCity();
                            rrr.CODE = tmp3.CODE.Substring(0, 4);
                            rrr.NAME = tmp3.NAME;
                            rrr.parent = pcode;
                            Nciry.Add(rrr);
                        }
                    }
                }
                // Set for every province, possibly to an empty list, which the area pass relies on
                // when it walks citys.
                Eprovinc.citys = Nciry;
            }

            foreach (PlatformlistQueryRes Eprovinc in resultInfo.districtList)
            {
                foreach (PlatformlistQueryCity Neciry in Eprovinc.citys)
                {
                    List<PlatformlistQueryAreas> Nareas = new List<PlatformlistQueryAreas>();

                    string pcode = Neciry.CODE;

                    foreach (listQueryRes tmp3 in list)
                    {
                        if (tmp3.CODE.Substring(0, 4) == pcode)
                        {
                            // Rows ending in 00 are the city row and are skipped, so 110101
                            // becomes an area under 1101 while 110100 does not. Duplicate
                            // six-digit codes give one area.
                            if (tmp3.CODE.Substring(4, 2) == "00")
                            {
                                continue;
                            }
                            bool islast2 = false;
                            foreach (PlatformlistQueryAreas Eaea in Nareas)
                            {
                                if (Eaea.CODE.Substring(0, 6) == tmp3.CODE.Substring(0, 6))
                                {
                                    islast2 = true;
                                    break;
                                }
                            }
                            if (islast2 == false)
                            {
                                PlatformlistQueryAreas rrr = new PlatformlistQueryAreas();
                                rrr.CODE = tmp3.CODE.Substring(0, 6);
                                rrr.NAME = tmp3.NAME;
                                rrr.parent = pcode;
                                Nareas.Add(rrr);
                            }
                        }
                    }
                    Neciry.areas = Nareas;
                }
            }
        }

        //门店小票扫码录入会员积分
        public static void VipCalcRSaleBillCent(out CrmAppInterface AppInterfaceData,
                                                WeChatSaleBillQrCodeInfo reqData,
                                                AppHtml5Interface AppHtml5InterfaceData)
        {
            // Gives a member points for a store receipt through its QR code. The code is decrypted
            // and split; duplicates and receipts older than 15 days are refused; and the POS is
            // mapped to its store. A one-line sale bill then goes to the remote CRM server at the
            // bfcrm_url setting, and the local receipt records are written in one transaction
            // together with the points that server returns.
            string mErrInfo = string.Empty;
            string sErrInfo = string.Empty;

            AppInterfaceData = new CrmAppInterface();

            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            VipCalcRSaleBillCentResp resp = new VipCalcRSaleBillCentResp();

            DbConnection mDbconn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand mDbcmd = mDbconn.CreateCommand();
            DbDataReader mDbReader = null;
            StringBuilder mCmdTxt = new StringBuilder();

            try
            {
                mDbconn.Open();
            }
            catch (Exception e)
            {
                // Unlike the other handlers, this catch does not log or return. A non-empty
                // sErrInfo stops the work block below, which logs it there.
                mErrInfo = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message + " " + mDbcmd.CommandText;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message;
                }
            }
            try
            {
                // sErrInfo is non-empty here only when Open failed above.
                if (sErrInfo.Length > 0)
                {
                    CrmPubUtils.WriteErrorLog("VipCalcRSaleBillCent:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n"
                    + sErrInfo + "\r\n");
                    return;
                }
                CrmRSaleBillHead billHeader = new CrmRSaleBillHead();

                string companyCode = string.Empty;
                string timeInt = string.Empty;
                double smoney = 0;
                string o_datetime = string.Empty;
                string posid = string.Empty;
                string posCode = string.Empty;

                try
                {
                    // The QR text is decrypted with a fixed DES key and PKCS7 padding. The
                    // decrypted text is also what identifies the receipt in MOBILE_SELLCODE.
                    posCode = CrmEnCryptUtils.Des64Decrypt(reqData.qrCode, "YOUR_KEY", PaddingMode.PKCS7);

                    string[] words = posCode.Trim().Split(new char[] { ',' });
                    // Fields are comma-separated. Fewer than three fields is reported as a bad
                    // code, and any parsing error below ends in the catch with the same message.
                    if (words.Length < 3)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = "二维码有误";
                        return;
                    }

                    // The first field is padded on the left to six digits, so 123 becomes 000123.
                    companyCode = words[0].PadLeft(6, '0');//门店代码
                    // The amount arrives in fen, so 12550 becomes 125.5.
                    smoney = Convert.ToDouble(words[1]); //小票金额(分)
                    smoney = smoney / 100;
                    o_datetime = words[2];      //小票日期,时间
                    timeInt = words[3];
                    posid = words[4];   //收银机号

                    // The decoded code is written to the error log on every scan, not only when
                    // something fails.
                    CrmPubUtils.WriteErrorLog("VipCalcRSaleBillCent:qrCode=" + posCode + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n"
                    + sErrInfo + "\r\n");
                }
                catch (Exception e)
                {
                    mErrInfo = "二维码有误";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message;
                }
                if (sErrInfo.Length > 0)
                {
                    CrmPubUtils.WriteErrorLog("VipCalcRSaleBillCent:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n"
                    + sErrInfo + "\r\n");
                    return;
                }
                // Database time for the 15-day window; it is read again later for the registration
                // time.
                DateTime dt = DbUtils.GetDbServerTime(mDbcmd);

                WeChatMemberCardInfo memberCardInfo = null;

                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberCardInfo, AppHtml5InterfaceData, mDbcmd);

                if (AppInterfaceData.apiStatus > 0) return;

                //每小票只能录入一次
                mDbcmd.Parameters.Clear();
                mCmdTxt.Length = 0;
                // First duplicate check: any MOBILE_SELLCODE row with this exact decoded text
                // refuses the receipt.
                mCmdTxt.Append("select * from MOBILE_SELLCODE  ");
                DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, " where POSCODE=", "POSCODE", "");
                mDbcmd.CommandText = mCmdTxt.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + mDbcmd.CommandText + "\r\n");
                AddStrParameter(mDbcmd, "POSCODE", posCode);
                mDbReader = mDbcmd.ExecuteReader();
                if (mDbReader.Read())
                {
                    mErrInfo = "您的小票已使用过";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    return;
                }
                mDbReader.Close();

                string billtime = string.Empty;
                string date_account = string.Empty;
                // Text of 12 or 13 characters is read as yyyyMMddHHmm with the seconds set to 00;
                // 14 or more is read as yyyyMMddHHmmss, with extra characters ignored. Shorter
                // text leaves both strings empty, and the conversion below throws into the generic
                // error.
                if (o_datetime.Length >= 12 && o_datetime.Length < 14)
                {
                    billtime = o_datetime.Substring(0, 4) + "-" + o_datetime.Substring(4, 2) + "-" + o_datetime.Substring(6, 2) + " " + o_datetime.Substring(8, 2) + ":" + o_datetime.Substring(10, 2) + ":00";

                    date_account = o_datetime.Substring(0, 4) + "-" + o_datetime.Substring(4, 2) + "-" + o_datetime.Substring(6, 2);
                }
                else if (o_datetime.Length >= 14)
                {
                    billtime = o_datetime.Substring(0, 4) + "-" + o_datetime.Substring(4, 2) + "-" + o_datetime.Substring(6, 2) + " " + o_datetime.Substring(8, 2) + ":" + o_datetime.Substring(10, 2) + ":" + o_datetime.Substring(12, 2);

                    date_account = o_datetime.Substring(0, 4) + "-" + o_datetime.Substring(4, 2) + "-" + o_datetime.Substring(6, 2);
                }

                billHeader.dateAccount = Convert.ToDateTime(date_account);
                billHeader.Cashier = posid;
                billHeader.TimeShopping = Convert.ToDateTime(billtime);

                o_datetime = billtime;

                //只能补15天之内的小票
                DateTime minDateTime = dt.AddDays(-15);
                DateTime time = Convert.ToDateTime(billtime);
                // The receipt time is compared with database time minus 15 days, so a receipt
                // exactly 15 days old is still accepted.
                if (time < minDateTime)
                {
                    mErrInfo = "您的只能补15天之内的小票";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    return;
                }

                billHeader.posId = posid;
                // The bill number sent to the CRM server and stored as XPH comes from the
                // WX_BSKXPH sequence, not from the receipt.
                billHeader.BillId = SeqGenerator.GetSeq("CRMDB", "WX_BSKXPH", 1);

                //账号信息
                billHeader.vipId = memberCardInfo.vipId;
                billHeader.VipCode = memberCardInfo.cardCode;
                billHeader.VipType = memberCardInfo.vipType;

                resp.vipName = memberCardInfo.name;

                //门店代码转化为内码
                mDbcmd.Parameters.Clear();
                mCmdTxt.Length = 0;
                // The POS id from the code decides the store: its MDID and MDDM become the bill's
                // store id and store code. An unknown POS ends the call.
                mCmdTxt.Append("select a.MDID,b.MDDM from POS a,MDDY b where a.POS = ");
                DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, "", "POSID", "");
                mCmdTxt.Append(" and a.MDID=b.MDID");
                mDbcmd.CommandText = mCmdTxt.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + mDbcmd.CommandText + "\r\n");
                AddStrParameter(mDbcmd, "POSID", posid);
                mDbReader = mDbcmd.ExecuteReader();
                if (!mDbReader.Read())
                {
                    mDbReader.Close();
                    mErrInfo = "门店代码不存在";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    return;
                }
                billHeader.StoreId = DbUtils.GetInt(mDbReader, 0);
                billHeader.storeCode = DbUtils.GetString(mDbReader, 1);
                mDbReader.Close();

                //通过SPDM换成SHBM，在换成ID
                mDbcmd.Parameters.Clear();
                mCmdTxt.Length = 0;
                // The padded first field is looked up as an article code to find its department
                // code. With no match, CompanyCode keeps its constructed value and is still used
                // as the article's department and in the session id.
                mCmdTxt.Append("select a.BMDM  from SHBM a,BMSP b,SHSPXX C where C.SPDM = ");
                DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, "", "SPDM", "");
                mCmdTxt.Append(" and a.SHBMID=b.SHBMID and b.SHSPID = c.SHSPID");
                mDbcmd.CommandText = mCmdTxt.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + mDbcmd.CommandText + "\r\n");
                AddStrParameter(mDbcmd, "SPDM", companyCode);
                mDbReader = mDbcmd.ExecuteReader();
                if (mDbReader.Read())
                {
                    billHeader.CompanyCode = DbUtils.GetString(mDbReader, 0);
                }
                mDbReader.Close();

                // The bill carries one article for the whole receipt: quantity 1, the code from
                // the QR code, the department from the lookup above and the full amount.
                if (billHeader.articleList == null) billHeader.articleList = new List<ArticleItem>();

                ArticleItem article = new ArticleItem();
                article.ArticleInx = "0";
                article.DeptCode = billHeader.CompanyCode;
                article.Quantity = 1;
                article.ArticleCode = companyCode;
                article.SaleMoney = smoney;
                billHeader.articleList.Add(article);

                billHeader.TotalSaleMoney = smoney;
                billHeader.TotalSaleNum = 1;
                // A negative amount makes BillType 1, and SpellCrmServerXml writes the type
                // element only for 0.
                if (MathUtils.DoubleASmallerThanDoubleB(billHeader.TotalSaleMoney, 0d)) billHeader.BillType = 1; else billHeader.BillType = 0;

                if (billHeader.paymentList == null) billHeader.paymentList = new List<CrmPayment>();
                CrmPayment pay = new CrmPayment();
                // One payment of type 1 for the full amount.
                pay.PayMoney = smoney;
                pay.PayTypeCode = 1;
                billHeader.paymentList.Add(pay);

                //客户信息及相关cent变化必须在库事务里修改
                dt = DbUtils.GetDbServerTime(mDbcmd);

                // Database time is read again for the registration time, and both record numbers
                // are drawn before the transaction starts.
                int crmbskjl = SeqGenerator.GetSeq("CRMDB", "CRMBSKJL", 1);
                int jylog = SeqGenerator.GetSeq("CRMDB", "WX_SELLCODE", 1);

                DbTransaction wxdbtran = mDbconn.BeginTransaction();
                try
                {
                    mDbcmd.Transaction = wxdbtran;
                    mDbcmd.Parameters.Clear();
                    mCmdTxt.Length = 0;
                    // Inserts the receipt registration. JF takes TotalGainedCent as it stands
                    // before the remote call and is updated once the server answers.
                    mCmdTxt.Append("insert into CRMBSKJL(JLBH,MDID,SKTNO,XPH,HYID,XFJE,XFRQ,JF,DJR,DJRMC,DJSJ,CMPNAME)");
                    mCmdTxt.Append(" values(").Append(crmbskjl);
                    mCmdTxt.Append(",").Append(billHeader.StoreId);
                    DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "SKTNO", "");
                    mCmdTxt.Append(",").Append(billHeader.BillId);
                    mCmdTxt.Append(",").Append(billHeader.vipId);
                    // XFJE is written with two decimals and JF with four.
                    mCmdTxt.Append(",").Append(billHeader.TotalSaleMoney.ToString("f2"));
                    DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "XFRQ", "");
                    mCmdTxt.Append(",").Append(billHeader.TotalGainedCent.ToString("f4"));
                    mCmdTxt.Append(",1");
                    DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "DJRMC", "");
                    DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "DJSJ", "");
                    DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "CMPNAME", "");
                    mCmdTxt.Append(")");
                    mDbcmd.CommandText = mCmdTxt.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + mDbcmd.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(mDbcmd, 10, "SKTNO", billHeader.posId);
                    DbUtils.AddDatetimeInputParameterAndValue(mDbcmd, "XFRQ", Convert.ToDateTime(o_datetime));
                    // DJRMC and CMPNAME are fixed labels sized 16 and 20, passed with the
                    // DbCharSetIsNotChinese flag.
                    DbUtils.AddStrInputParameterAndValue(mDbcmd, 16, "DJRMC", "微信", CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    DbUtils.AddDatetimeInputParameterAndValue(mDbcmd, "DJSJ", dt);
                    DbUtils.AddStrInputParameterAndValue(mDbcmd, 20, "CMPNAME", "微信服务器", CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    mDbcmd.ExecuteNonQuery();

                    //检查一下未使用与消费
                    mDbcmd.Parameters.Clear();
                    mCmdTxt.Length = 0;
                    mDbcmd.Parameters.Clear();
                    // Second duplicate check, inside the transaction: the no-op update reports how
                    // many rows have this code, and only zero lets the insert run.
                    mCmdTxt.Append("update MOBILE_SELLCODE  set POSCODE=POSCODE");
                    DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, " where POSCODE=", "POSCODE", "");
                    mDbcmd.CommandText = mCmdTxt.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + mDbcmd.CommandText + "\r\n");
                    AddStrParameter(mDbcmd, "POSCODE", posCode);
                    if (mDbcmd.ExecuteNonQuery() == 0)//==0从未记录
                    {
                        mCmdTxt.Length = 0;
                        mDbcmd.Parameters.Clear();
                        mCmdTxt.Append(" insert into MOBILE_SELLCODE  (JLBH,POSCODE,POSMONEY,POSTIME,POSID,TIMEINT,UNIONID,OPENID,DJSJ,JF,ID,JYBH) values(").Append(jylog);
                        DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "POSCODE", "");
                        mCmdTxt.Append(",").Append(smoney);
                        DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "POSTIME", "");
                        DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "POSID", "");
                        DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "TIMEINT", "");
                        DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "UNIONID", "");
                        DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, ",", "OPENID", "");
                        DbUtils.SpellSqlParameter(mDbcmd.Connection, mCmdTxt, ",", "DJSJ", "");
                        // JF starts from resp.gainPoint, which has not been assigned yet, and ID
                        // is 0; the loop after the remote call writes the real points.
                        mCmdTxt.Append(",").Append(resp.gainPoint).Append(",").Append(0);
                        mCmdTxt.Append(",").Append(crmbskjl);
                        mCmdTxt.Append(")");
                        mDbcmd.CommandText = mCmdTxt.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + mDbcmd.CommandText + "\r\n");
                        AddStrParameter(mDbcmd, "POSCODE", posCode);
                        AddStrParameter(mDbcmd, "POSTIME", o_datetime);
                        AddStrParameter(mDbcmd, "POSID", posid);
                        AddStrParameter(mDbcmd, "TIMEINT", timeInt);
                        AddStrParameter(mDbcmd, "UNIONID", AppHtml5InterfaceData.unionid);
                        AddStrParameter(mDbcmd, "OPENID", AppHtml5InterfaceData.openid);
                        DbUtils.AddDatetimeInputParameterAndValue(mDbcmd, "DJSJ", dt);
                        mDbcmd.ExecuteNonQuery();
                    }
                    else
                    {
                        mErrInfo = "您的小票已经录过一次了，请使用新的小票";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = mErrInfo;
                        return;
                    }

                    //积分逻辑在远端CRM服务器上完成
                    string serviceUrl = System.Configuration.ConfigurationManager.AppSettings["bfcrm_url"]; ;
                    if (serviceUrl == null || serviceUrl.Length == 0)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = "服务未配置有误";
                        return;
                    }

                    bool result = false;
                    // App code 0110 goes both into the root app attribute and into the request
                    // frame.
                    string req = SpellCrmServerXml("0110", billHeader);
                    if (req.Length > 0)
                    {
                        // On success this fills the server bill id, the points gained and the
                        // valid points straight into billHeader; on failure it fills mErrInfo.
                        result = DoRequestToAnotherServer(out mErrInfo, out billHeader.ServerBillId, out billHeader.TotalGainedCent, out billHeader.validCent, serviceUrl, "0110", req);
                    }
                    else
                    {
                        mErrInfo = "微信服务处理出错";
                    }

                    // Any message from the request or the parse rolls back both inserts, so the
                    // same receipt can be scanned again.
                    if (mErrInfo.Length > 0)
                    {
                        wxdbtran.Rollback();
                    }
                    else
                    {
                        // The reply carries the points gained and the valid points, plus a note
                        // quoting the member name and the points gained.
                        resp.gainPoint = billHeader.TotalGainedCent;
                        resp.validPoint = billHeader.validCent;
                        resp.note = "尊敬的" + resp.vipName + "扫码积分成功，本次积分" + resp.gainPoint.ToString() + "分。如有疑问请联系客服：400-000-0000";

                        //两条记录写入时积分尚未算出，记下远端返回的积分
                        foreach (string jfTable in new string[] { "CRMBSKJL", "MOBILE_SELLCODE" })
                        {
                            // Each pass writes the returned points to JF, using crmbskjl for
                            // CRMBSKJL and jylog for MOBILE_SELLCODE.
                            mDbcmd.Parameters.Clear();
                            mCmdTxt.Length = 0;
                            mCmdTxt.Append("update ").Append(jfTable);
                            DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, " set JF=", "JF", "");
                            DbUtils.SpellSqlParameter(mDbconn, mCmdTxt, " where JLBH=", "JLBH", "");
                            mDbcmd.CommandText = mCmdTxt.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + mDbcmd.CommandText + "\r\n");
                            DbUtils.AddInputParameterAndValue(mDbcmd, "JF", billHeader.TotalGainedCent);
                            DbUtils.AddIntInputParameterAndValue(mDbcmd, "JLBH", jfTable == "CRMBSKJL" ? crmbskjl : jylog);
                            mDbcmd.ExecuteNonQuery();
                        }
                        wxdbtran.Commit();
                    }
                }
                catch (Exception e)
                {
                    wxdbtran.Rollback();
                    // The exception is thrown again for the outer catch to log, and a
                    // MyDbException is rebuilt with the current command text.
                    if (e is MyDbException) throw new MyDbException(e.Message, mDbcmd.CommandText);
                    else throw e;
                }
            }
            catch (Exception e)
            {
                mErrInfo = "微信服务处理出错";
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message + " " + mDbcmd.CommandText;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = mErrInfo;
                    sErrInfo = mErrInfo + " " + e.Message + " " + mDbcmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("VipCalcRSaleBillCent:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n"
                + sErrInfo + "\r\n");
                return;
            }
            finally
            {
                mDbconn.Close();
            }
            if (mErrInfo.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = mErrInfo;
            }
            AppInterfaceData.data = resp;
        }

        /// <summary>
        /// 拼接参数xml
        /// </summary>
        private static string SpellCrmServerXml(string appCode, CrmRSaleBillHead billHeand)
        {
            // Builds the bfcrm_req request for the remote CRM server from a bill header. The root
            // carries the app code and a session id, followed by member, store and POS fields and
            // a bill element with head, article_list and pay_list. A null header gives an empty
            // string, which the caller treats as an error.
            XmlDocument doc = new XmlDocument();

            if (billHeand != null)
            {
                XmlDeclaration xmlDeclaration = doc.CreateXmlDeclaration("1.0", "GBK", null);
                doc.AppendChild(xmlDeclaration);
                // 创建根节点
                XmlNode root = doc.CreateElement("bfcrm_req");
                doc.AppendChild(root);

                // The session id joins CompanyCode, storeCode, StoreId and posId with commas, so
                // values A1, S01, 7 and 05 give A1,S01,7,05.
                string session_id = string.Format("{0},{1},{2},{3}", billHeand.CompanyCode, billHeand.storeCode, billHeand.StoreId, billHeand.posId);

                XmlUtils.SetAttributeValue(doc, root, "app", appCode);
                XmlUtils.AppendChildTextNode(doc, root, "store_code", billHeand.storeCode);
                XmlUtils.AppendChildTextNode(doc, root, "pos_id", billHeand.posId);
                XmlUtils.AppendChildTextNode(doc, root, "member_id", billHeand.vipId.ToString());
                XmlUtils.AppendChildTextNode(doc, root, "member_code", billHeand.VipCode);

                XmlUtils.SetAttributeValue(doc, root, "session_id", session_id);
                XmlUtils.AppendChildTextNode(doc, root, "situational_mode", "1");

                XmlNode bill = XmlUtils.AppendChildNode(doc, root, "bill");
                XmlUtils.SetAttributeValue(doc, bill, "id", billHeand.BillId.ToString());

                XmlNode head = XmlUtils.AppendChildNode(doc, bill, "head");

                if (billHeand.BillType == 0) XmlUtils.AppendChildTextNode(doc, head, "type", "sale");
                // time_shopping carries only the date; the receipt's hour and minute are not sent.
                XmlUtils.AppendChildTextNode(doc, head, "time_shopping", billHeand.TimeShopping.ToString("yyyy-MM-dd"));
                XmlUtils.AppendChildTextNode(doc, head, "date_account", billHeand.dateAccount.ToString("yyyy-MM-dd"));
                XmlUtils.AppendChildTextNode(doc, head, "cashier", billHeand.Cashier);

                XmlNode newlist = XmlUtils.AppendChildNode(doc, bill, "article_list");
                int inx = 0;
                if (billHeand.articleList != null)
                {
                    foreach (ArticleItem info in billHeand.articleList)
                    {
                        XmlNode newRow = XmlUtils.AppendChildNode(doc, newlist, "article");
                        // inx numbers the articles from 0 in list order, and the payments start
                        // again at 0.
                        XmlUtils.SetAttributeValue(doc, newRow, "inx", inx.ToString());
                        XmlUtils.AppendChildTextNode(doc, newRow, "dept_sale", info.DeptCode);
                        XmlUtils.AppendChildTextNode(doc, newRow, "code", info.ArticleCode);
                        // Quantities are written with four decimals and amounts with two, as
                        // 1.0000 and 125.50.
                        XmlUtils.AppendChildTextNode(doc, newRow, "quantity", info.Quantity.ToString("f4"));
                        XmlUtils.AppendChildTextNode(doc, newRow, "amount", info.SaleMoney.ToString("f2"));
                        if (MathUtils.DoubleAEuqalToDoubleB(info.mDisc, 0)) XmlUtils.AppendChildTextNode(doc, newRow, "amount_discount", info.mDisc.ToString("f2"));
                        inx++;
                    }
                }
                XmlNode paylist = XmlUtils.AppendChildNode(doc, bill, "pay_list");
                if (billHeand.paymentList != null)
                {
                    inx = 0;
                    foreach (CrmPayment pinfo in billHeand.paymentList)
                    {
                        XmlNode newRow = XmlUtils.AppendChildNode(doc, paylist, "pay");
                        XmlUtils.SetAttributeValue(doc, newRow, "inx", inx.ToString());
                        XmlUtils.AppendChildTextNode(doc, newRow, "type", pinfo.PayTypeCode.ToString());
                        XmlUtils.AppendChildTextNode(doc, newRow, "amount", pinfo.PayMoney.ToString("f2"));
                        if (pinfo.IsCashCard) XmlUtils.AppendChildTextNode(doc, newRow, "is_cashcard", "Y");
                        inx++;
                    }
                }
            }

            return doc.OuterXml;
        }

        /// <summary>
        /// Posts the XML request to the remote CRM server and parses the reply into a bill id and
        /// point figures. Every failure, including a timeout or a malformed reply, comes back as
        /// false with a message in msg.
        /// </summary>
        private static bool DoRequestToAnotherServer(out string msg, out int serverBillId, out double gainedCent,
            out double validCent, string serviceUrl, string appCode, string reqXml)
        {
            msg = string.Empty;
            serverBillId = 0;
            gainedCent = 0;
            validCent = 0;
            string respXml = string.Empty;
            try
            {
                string url = serviceUrl;

                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "POST";
                // The request times out after six seconds.
                request.Timeout = 6000;
                StringBuilder sb = new StringBuilder();
                // The frame is BFCRMXML, the four-character app code, the request length as eight
                // digits, then the XML. A 345-character request with code 0110 starts
                // BFCRMXML011000000345<?xml. The length counts characters before encoding.
                sb.Append("BFCRMXML").Append(appCode).Append(reqXml.Length.ToString("d8")).Append(reqXml);
                byte[] data = System.Text.Encoding.Default.GetBytes(sb.ToString());
                Stream newStream = request.GetRequestStream();
                newStream.Write(data, 0, data.Length);
                newStream.Close();
                WebResponse response = request.GetResponse();
                Stream getStream = response.GetResponseStream();
                StreamReader objStreamReader = new StreamReader(getStream, System.Text.Encoding.Default);
                string sResult = objStreamReader.ReadToEnd();
                objStreamReader.Close();
                response.Close();
                int length = sResult.Length;
                //截取响应报文
                if (length > 16)
                {
                    // The first 16 characters of the reply are cut off before parsing, and a reply
                    // of 16 characters or fewer is reported as bad data.
                    respXml = sResult.Substring(16);
                    // ParseRespXML throws on text that is not XML, and the catch below turns that
                    // into an access-failure message naming the service address.
                    bool ret = ParseRespXML(out msg, out serverBillId, out gainedCent, out validCent, respXml);
                    return ret;
                }
                else
                {
                    msg = "服务返回数据错误";
                }
                return false;
            }
            catch (Exception ex)
            {
                msg = string.Format("访问服务失败 {0}。{1}", serviceUrl, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 解析返回值
        /// <bfcrm_resp success="Y"> 
        /// <server_bill_id>23</server_bill_id>
        /// <cent_gain>11.50</cent_gain>
        /// <total_cent_valid>1000</total_cent_valid>
        /// </bfcrm_resp>
        /// </summary>
        private static bool ParseRespXML(out string msg, out int serverBillId, out double gainedCent,
            out double validCent, string respXml)
        {
            // Reads the bfcrm_resp answer. Success Y or y returns true and fills server_bill_id,
            // cent_gain and total_cent_valid where present; any other value returns false with the
            // message child in msg.
            msg = string.Empty;
            serverBillId = 0;
            gainedCent = 0;
            validCent = 0;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(respXml);
            XmlNode root = doc.DocumentElement;
            bool ret = false;
            string result = string.Empty;
            // Without a success attribute the result is false and msg stays empty.
            if (XmlUtils.GetAttributeValue(root, "success", ref result))
            {
                ret = result.Equals("Y") || result.Equals("y");
                if (ret)
                {
                    // int.Parse and double.Parse use the current culture, and a non-numeric value
                    // throws into the caller's catch.
                    if (XmlUtils.GetChildTextNodeValue(root, "server_bill_id", ref result)) serverBillId = int.Parse(result);
                    if (XmlUtils.GetChildTextNodeValue(root, "cent_gain", ref result)) gainedCent = double.Parse(result);
                    if (XmlUtils.GetChildTextNodeValue(root, "total_cent_valid", ref result)) validCent = double.Parse(result);
                }
                else
                {
                    XmlUtils.GetChildTextNodeValue(root, "message", ref msg);
                }
            }
            return ret;
        }

        /// <summary>
        /// Adds a string parameter of size 200 and turns null into an empty string, so absent text
        /// is stored as empty rather than as a database null. The charset flag from the platform
        /// configuration is passed for every string.
        /// </summary>
        private static void AddStrParameter(DbCommand cmd, string name, string value)
        {
            DbUtils.AddStrInputParameterAndValue(cmd, 200, name, value ?? string.Empty, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
        }
    }
}
