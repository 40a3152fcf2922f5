/*
 * Records, refunds or clears a WeChat payment order for buying a coupon, and reports the outcome
 * in a CrmAppInterface. The entry method opens a "CRMDB" connection and uses one shared command
 * inside one transaction. The transaction's path is chosen by conditon.rePay: 0 validates the
 * coupon rule through PromProc and inserts order rows, 1 marks the order refunded and removes its
 * pending row, and 2 only removes the pending row. The caller's result is apiStatus 0 with a
 * success message in data, or apiStatus 1 with a message in info plus a line in the error log.
 * SqlText escapes every string value that is concatenated into the SQL. The remaining classes are
 * plain containers for merchant and store lists.
 */
using System;
using System.Data.Common;

using System.Text;

using EVVONEX.Pub;
using System.Collections.Generic;
using BravaLia.Pub;
using BravaLia.Crm.AppServer;

namespace CRMAppServerProc.src.Crm.Server
{

    /// <summary>
    /// Stateless holder for the coupon-purchase payment handler and its SQL quoting helper.
    /// </summary>
    public class WeChatBuyCodeCouponProc
    { 
        
        /// <summary>
        /// AppInterfaceData is always assigned before any return. conditon supplies the order code,
        /// amounts, coupon, bill and store ids and the rePay mode. AppHtml5InterfaceData identifies
        /// the WeChat user by unionid, openid and publicid.
        /// </summary>
        public static void WeChatSubmitBuyCodeCoupon(out CrmAppInterface AppInterfaceData,
            WeChatPayCondition conditon,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // strResult is the only failure signal inside the transaction. The PromProc checks
            // fill it when they fail, and its length decides both rollback and the final error
            // status.
            string strResult = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            // The timestamp is set on the object created here. For rePay 0 the out parameter of
            // FindVipBaseInformation replaces this object.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);

            string strMes = string.Empty;
            string successMes = string.Empty;

            DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB");
            // This one command object is reused for every statement below, so each statement
            // clears its parameters and resets CommandText first.
            DbCommand dbCmd = dbConn.CreateCommand();

            DbDataReader dbReader = null;
            StringBuilder strBuilder = new StringBuilder();
            try
            {
                try
                {
                    dbConn.Open();
                }
                catch (Exception Err)
                {
                    // Open failures are reported to the client as a generic message, and the
                    // details go only to the error log.
                    strResult = "微信服务处理出错";
                    if (Err is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = strResult;
                        strMes = strResult + " " + Err.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = strResult;
                        // For errors other than MyDbException the current CommandText is appended
                        // for diagnosis. At this stage no SQL has been set yet.
                        strMes = strResult + " " + Err.Message + " " + dbCmd.CommandText;
                    }

                    CrmPubUtils.WriteErrorLog("WeChatSubmitBuyCoupon:unionid=" + AppHtml5InterfaceData.unionid +
                        ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" +
                        strMes + "\r\n");
                    // Returning here still runs the outer finally, so Close is called even though
                    // Open failed.
                    return;
                }

                try
                {
                    int vipId = 0, vipType = 0;

                    // Member data is loaded only when placing an order. For rePay 1 and 2, vipId
                    // and vipType stay 0 and are never read.
                    if (conditon.rePay==0)//下单
                    {
                        WeChatMemberCardInfo vipBaseItem = null;
                        PromProc.FindVipBaseInformation(out AppInterfaceData, out vipBaseItem, AppHtml5InterfaceData, dbCmd);
                        // A lookup failure is signalled through apiStatus on the replaced result
                        // object. The method returns with that result before any transaction is
                        // started.
                        if (AppInterfaceData.apiStatus > 0) return;

                        vipId = vipBaseItem.vipId;
                        vipType = vipBaseItem.vipType;
                    }


                    string unionid = AppHtml5InterfaceData.unionid;
                    int publicid = AppHtml5InterfaceData.publicid;
                    string openid = AppHtml5InterfaceData.openid;

                    // All DJSJ timestamps written below use this database server time, not the
                    // application server clock, so rows agree with the database's own time.
                    DateTime tYearDebug = DbUtils.GetDbServerTime(dbCmd);//取数据库服务器时间
                    DbTransaction dbTran = dbConn.BeginTransaction();
                    try
                    {
                        dbCmd.Transaction = dbTran;
                        // Refund path: the order log row is set to STATUS 3 with the refund value,
                        // and then the pending WECHAT_PAY_CL row is deleted. Both changes are in
                        // the same transaction.
                        if (conditon.rePay == 1)
                        {
                            dbCmd.Parameters.Clear();
                            strBuilder.Length = 0;
                            strBuilder.Append(" update WECHAT_PAY_CLJL set");
                            strBuilder.Append(" STATUS=3,REFOUND='" + SqlText(conditon.reFound) + "'");
                            strBuilder.Append(" ,DJSJ=");
                            // SpellSqlParameter writes a DJSJ parameter placeholder into the SQL
                            // text. The value is bound on the command just before execution.
                            DbUtils.SpellSqlParameter(dbConn, strBuilder, "", "DJSJ", "");
                            strBuilder.Append(" where CODE='" + SqlText(conditon.code) + "'");
                            dbCmd.CommandText = strBuilder.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");

                            DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "DJSJ", tYearDebug);
                            dbCmd.ExecuteNonQuery();
                            dbCmd.Parameters.Clear();
                            strBuilder.Length = 0;
                            strBuilder.Append("delete from WECHAT_PAY_CL where CODE='" + SqlText(conditon.code) + "'");
                            dbCmd.CommandText = strBuilder.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                            dbCmd.ExecuteNonQuery();
                        }
                        else if (conditon.rePay == 2)
                        {
                            dbCmd.Parameters.Clear();
                            strBuilder.Length = 0;
                            strBuilder.Append("delete from WECHAT_PAY_CL where CODE='" + SqlText(conditon.code) + "'");
                            dbCmd.CommandText = strBuilder.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                            dbCmd.ExecuteNonQuery();
                        }
                        else if (conditon.rePay == 0)
                        {
                            
                            //校验优惠券的可使用情况 
                            WeChatBuyCouponRuleItem ruleItem = new WeChatBuyCouponRuleItem();
                            strBuilder.Length = 0;
                            strBuilder.Append(" select A.YHQID,A.JE,A.DHJE,A.JSMC,A.JSRQ,A.LIMITMONEY,A.LIMITCONTENT from BUYCOUPONGZ_COUPON A,YHQDEF F");
                            // The rule row is matched by bill, card type, coupon and store. Only
                            // the first row returned is read.
                            strBuilder.Append(" where A.JLBH=" + conditon.billId);
                            strBuilder.Append(" and A.HYKTYPE=" + vipType);
                            strBuilder.Append(" and A.YHQID=" + conditon.couponId);
                            strBuilder.Append(" and A.MDID=" + conditon.storeId);
                            dbCmd.CommandText = strBuilder.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                            dbReader = dbCmd.ExecuteReader();
                            // If no rule row matches, ruleItem keeps its default field values and
                            // is still passed to the limit checks below.
                            if (dbReader.Read())
                            {
                                ruleItem.billId = conditon.billId;
                                ruleItem.cardType = vipType;
                                ruleItem.couponId = DbUtils.GetInt(dbReader, 0);
                                ruleItem.couponMoney = DbUtils.GetInt(dbReader, 1);
                                ruleItem.exchangeMoney = DbUtils.GetDouble(dbReader, 2);
                                ruleItem.couponBrief = DbUtils.GetString(dbReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 2000);
                                ruleItem.validDate = DbUtils.GetDateTime(dbReader, 4);
                                ruleItem.limitMoney = DbUtils.GetInt(dbReader, 5);
                                ruleItem.limitContent = DbUtils.GetString(dbReader, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 2000);
                                ruleItem.storeId = conditon.storeId;
                            }
                            // The reader must be closed before the shared command runs another
                            // statement.
                            dbReader.Close();
                            dbCmd.Parameters.Clear();

                            //先做有效性校验
                            bool jude = false;
                            // checkBuyCouponLimit validates the purchase against the rule, the
                            // order total, the server time and the openid. When it returns false,
                            // its message in strResult is returned to the caller with apiStatus 1.
                            jude = PromProc.checkBuyCouponLimit(out strResult, dbCmd,conditon.totalMoney, tYearDebug, ruleItem,openid);
                            if (jude==false)
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = strResult;
                                return;
                            }

                            //查询使用情况-检查是否符合使用

                            jude = PromProc.conformBuyCouponLimit(out strResult, dbCmd, conditon.totalMoney, tYearDebug, ruleItem, conditon.rePay,openid);
                            //下单记录
                            if (jude==true)
                            {
                                dbCmd.Parameters.Clear();
                                strBuilder.Length = 0;
                                // The order log row starts with STATUS 0. The refund path later
                                // changes it to 3. It also stores the coupon amount and the coupon
                                // end date from the rule row.
                                strBuilder.Append("insert into WECHAT_PAY_CLJL(CODE,UNIONID,PUBLICID,HYID,DJSJ,JE,TIME_START,TIME_END,MDID,STATUS,JLBH,YHQID,YHQJE,YHQJSRQ)");
                                strBuilder.Append("values(");
                                strBuilder.Append("'" + SqlText(conditon.code));
                                strBuilder.Append("','" + SqlText(unionid));
                                strBuilder.Append("'," + publicid);
                                strBuilder.Append("," + vipId);
                                DbUtils.SpellSqlParameter(dbConn, strBuilder, ",", "DJSJ", "");
                                strBuilder.Append("," + conditon.totalMoney);
                                strBuilder.Append(",'" + SqlText(conditon.timeStart));
                                strBuilder.Append("','" + SqlText(conditon.timeEnd));
                                strBuilder.Append("'," + conditon.storeId + "");
                                strBuilder.Append(",0," + conditon.billId);
                                strBuilder.Append("," + conditon.couponId);
                                strBuilder.Append("," + ruleItem.couponMoney);
                                // YHQSJ is bound to ruleItem.validDate, which is the JSRQ column
                                // read from the rule row.
                                DbUtils.SpellSqlParameter(dbConn, strBuilder, ",", "YHQSJ", "");
                                strBuilder.Append(")");
                                dbCmd.CommandText = strBuilder.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");

                                DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "DJSJ", tYearDebug);
                                DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "YHQSJ", ruleItem.validDate);
                                dbCmd.ExecuteNonQuery();
                                dbCmd.Parameters.Clear();
                                strBuilder.Length = 0;
                                // The pending row in WECHAT_PAY_CL shares its CODE with the log
                                // row. Modes 1 and 2 delete it by that CODE.
                                strBuilder.Append("insert into WECHAT_PAY_CL(CODE,OPENID,UNIONID,PUBLICID,JE,DJSJ)");
                                strBuilder.Append("values(");
                                strBuilder.Append("'" + SqlText(conditon.code));
                                strBuilder.Append("','" + SqlText(openid));
                                strBuilder.Append("','" + SqlText(unionid));
                                strBuilder.Append("'," + publicid);
                                strBuilder.Append("," + conditon.totalMoney);
                                DbUtils.SpellSqlParameter(dbConn, strBuilder, ",", "DJSJ", "");
                                strBuilder.Append(")");
                                dbCmd.CommandText = strBuilder.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");

                                DbUtils.AddDatetimeInputParameterAndValue(dbCmd, "DJSJ", tYearDebug);
                                dbCmd.ExecuteNonQuery();
                            }
                        }                    

                        // Commit or rollback is decided only by whether strResult is empty. The
                        // jude flags are not checked here. For rePay 1 and 2, strResult is never
                        // set, so those paths commit unless an exception is thrown.
                        if (strResult.Length > 0)
                            dbTran.Rollback();
                        else
                        {
                            dbTran.Commit();

                            // A rePay value other than 0, 1 or 2 runs no statement. It commits an
                            // empty transaction and returns apiStatus 0 with an empty data string.
                            if (conditon.rePay == 0)
                            {
                                successMes = "下单成功";
                            }
                            else if (conditon.rePay == 1)
                            {
                                successMes = "退款成功";
                            }
                            else if (conditon.rePay == 2)
                            {
                                successMes = "删表成功";
                            }

                            AppInterfaceData.apiStatus = 0;
                            AppInterfaceData.data = successMes;
                        }
                    }
                    catch (Exception Err)
                    {
                        // Any exception thrown by a statement or a PromProc call rolls back every
                        // change made in this transaction before the error is logged.
                        dbTran.Rollback();

                        strResult = "微信服务处理出错";
                        if (Err is MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = strResult;
                            strMes = strResult + " " + Err.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = strResult;
                            strMes = strResult + " " + Err.Message + " " + dbCmd.CommandText;
                        }

                        CrmPubUtils.WriteErrorLog("WeChatSubmitBuyCoupon:unionid=" + AppHtml5InterfaceData.unionid +
                            ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" +
                            strMes + "\r\n");
                        return;
                    }
                }
                catch (Exception Err)
                {
                    // The outer handler catches exceptions raised before the transaction exists,
                    // such as from the member lookup, the server time query or BeginTransaction.
                    strResult = "微信服务处理出错";
                    if (Err is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = strResult;
                        strMes = strResult + " " + Err.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = strResult;
                        strMes = strResult + " " + Err.Message + " " + dbCmd.CommandText;
                    }

                    CrmPubUtils.WriteErrorLog("WeChatSubmitBuyCoupon:unionid=" + AppHtml5InterfaceData.unionid +
                            ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" +
                            strMes + "\r\n");
                    return;
                }
            }
            finally
            {
                // Runs on every path, including the early returns, so the connection never stays
                // open after this method returns.
                dbConn.Close();
            }

            // This is reached only on paths without an early return. In practice it turns a
            // rolled-back strResult into apiStatus 1, with the message in info.
            if (strResult.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = strResult;
            }
        
        }

        /// <summary>
        /// Prepares a value for use inside a single-quoted SQL literal by doubling each quote, for
        /// example O'Neil becomes O''Neil. A null value becomes an empty string.
        /// </summary>
        private static string SqlText(object value)
        {
            if (value == null)
                return string.Empty;
            return value.ToString().Replace("'", "''");
        }

    }


    /// <summary>
    /// Container for a list of merchants. The list starts empty rather than null.
    /// </summary>
    public class MerchantList
    {
        public List<MerchantInfo> MerchantInfo = new List<MerchantInfo>();
    }

    /// <summary>
    /// One merchant as an ID and name pair, both kept as strings.
    /// </summary>
    public class MerchantInfo
    {
        public string MerchantID { get; set; }
        public string MerchantName { get; set; }
    }

    /// <summary>
    /// Container for a list of stores. The list starts empty rather than null.
    /// </summary>
    public class StoreInfo
    {
        public List<StoreList> storelist = new List<StoreList>();
    }

    /// <summary>
    /// One store with a numeric id plus a code and a display name.
    /// </summary>
    public class StoreList
    {
        public int storeId { get; set; }
        public string storeCode { get; set; }
        public string storeName { get; set; }
    }

}
