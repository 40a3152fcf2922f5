/*
 * Handles WeChat H5 requests for exchanging a member's points for electronic coupons against the
 * CRMDB database. Each public method opens its own connection and closes it in a finally block.
 * The first three methods resolve the member through PromProc.FindVipBaseInformation.
 * WeChatGetCouponByCentRule lists the exchange rules active now for the member's card type and
 * adds details from PromRuleSearcher.WeChatGiftCouponRulePool. WeChatSubmitCouponByCent either
 * previews an exchange or, when confirmed, records it and posts the point deduction and the coupon
 * issue in one transaction. WeChatGetCouponByCentVerifyCode throttles and sends an SMS
 * verification code, and WeChatGetCenChangeBrief returns the newest rule description for the
 * public account; the methods here mark their own failures with apiStatus 1 and a message in info.
 */
namespace BravaLia.Crm.AppServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Data;
    using System.Data.Common;
    using System.Security.Cryptography;
    using EVVONEX.Pub;
    using BravaLia.Pub;
    using LitJson;
    using static BravaLia.Crm.AppServer.CrmAppServerPlatform;

    /// <summary>
    /// Result of a submit call, used for both the preview and a committed exchange. billId and
    /// point echo the request's first item; couponMoney, exchangePoint and couponName come from the
    /// computed exchange; note carries the text shown to the user. The constructor starts every
    /// member at zero or empty.
    /// </summary>
    public class WeChatSubmitCouponByCent_R
    {
        public int billId { get; set; }
        public Double point { get; set; }
        public Double couponMoney { get; set; }
        public Double exchangePoint { get; set; }
        public string couponName { get; set; }
        public string note { get; set; }

        public WeChatSubmitCouponByCent_R()
        {
            billId = 0;
            point = 0;
            couponMoney = 0;
            exchangePoint = 0;
            couponName = string.Empty;
            note = string.Empty;
        }
    }
    /// <summary>
    /// Stateless static request handlers: each call builds its own connection, command and response
    /// object, and nothing is shared between calls.
    /// </summary>
    public class WeChatCouponByCentProc
    {
        /// <summary>
        /// Builds the list of point-to-coupon rules the member can use now. It queries the active
        /// rules for the member's card type, numbers them, then fills in coupon, tier and
        /// regular-item details from the gift rule pool. An empty rule list is reported as an error
        /// rather than returned empty.
        /// </summary>
        public static void WeChatGetCouponByCentRule(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string retmessage = string.Empty;
            string logstr = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatComponyCouponByCentRule outRuleParam = new WeChatComponyCouponByCentRule();

            int vipId = 0;
            int vipType = 0;

            string name = string.Empty;
            string unionid = string.Empty;

            // Connection and command are created before Open so the failure handler can still read
            // cmd.CommandText. The one command object is reused for every statement below, so its
            // parameters are cleared between statements.
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception error)
            {

                retmessage = "微信服务处理出错";
                // When Open fails the method returns at once. MyDbException messages are logged on
                // their own, while other exceptions also log the command text.
                if (error is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = retmessage;
                    logstr = retmessage + " " + error.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = retmessage;
                    logstr = retmessage + " " + error.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetCouponByCentRule:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logstr + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo OUT_MemCardPars = null;

                // AppInterfaceData is an out argument here, so the object built above is replaced
                // by the one the lookup creates; anything set on the earlier object is gone unless
                // the callee sets it again.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out OUT_MemCardPars, AppHtml5InterfaceData, cmd);
                // A positive apiStatus means the lookup already filled in the error. Returning
                // inside the try still runs the finally that closes the connection.
                if (AppInterfaceData.apiStatus > 0) return;
                vipId = OUT_MemCardPars.vipId;
                vipType = OUT_MemCardPars.vipType;
                name = OUT_MemCardPars.name;

                int publicid = AppHtml5InterfaceData.publicid;
                unionid = AppHtml5InterfaceData.unionid;

                // The date window is checked against the database server's clock, not the
                // application server's, so both bounds below use the same instant.
                DateTime dbServerTime = BravaLia.Pub.DbUtils.GetDbServerTime(cmd);

                if (outRuleParam.componyRules == null) outRuleParam.componyRules = new List<WeChatCouponByCentRule>();

                sql.Length = 0;
                sql.Clear();
                // The null-replacement function name is chosen for the connected database system
                // so the same SQL runs on each backend. Rules whose GXSHDM has no match in the
                // left-joined GXSHXXDY get the fixed fallback name instead of null. Only rules
                // with STATUS 2 are read.
                sql.Append(" select A.JLBH,A.GXSHDM," + BravaLia.Pub.DbUtils.GetIsNullFuncName(BravaLia.Pub.DbUtils.GetDbSystemName(conn)) + "(B.GXSHMC,'集团') GXSHMC,A.CLFS,A.FLFWFS,A.GZJS from WX_JFFLGZ A left join GXSHXXDY B on A.GXSHDM=B.GXSHDM where  A.STATUS=2");
                // The card type is an int and goes straight into the text; the two date bounds go
                // in as parameters.
                sql.Append(" and A.HYKTYPE=" + vipType);
                sql.Append(" and A.KSRQ <=");
                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sql, "", "KSRQ", "");
                sql.Append(" and A.JSRQ >=");
                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sql, "", "JSRQ", "");
                // Rows come back sorted by JSFS and then by newest JLBH first, and this order sets
                // the ids assigned below.
                sql.Append(" order by A.JSFS,A.JLBH DESC");
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                // Parameters are bound after CommandText is set, and their names must match the
                // placeholders SpellSqlParameter wrote. Both bounds get the same server time, so a
                // rule matches when KSRQ <= now <= JSRQ.
                BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "KSRQ", dbServerTime);
                BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", dbServerTime);
                dr = cmd.ExecuteReader();
                // Rules are numbered 1, 2, 3… in read order; id2 carries the same number as id.
                int id = 1;
                while (dr.Read())
                {
                    WeChatCouponByCentRule item = new WeChatCouponByCentRule();
                    outRuleParam.componyRules.Add(item);
                    item.id = id;
                    item.id2 = id;
                    item.billId = BravaLia.Pub.DbUtils.GetInt(dr, 0);
                    item.componyCode = BravaLia.Pub.DbUtils.GetString(dr, 1, Config.DbCharSetIsNotChinese, 200);
                    item.componyName = BravaLia.Pub.DbUtils.GetString(dr, 2, Config.DbCharSetIsNotChinese, 200);
                    item.fixMethod = BravaLia.Pub.DbUtils.GetInt(dr, 3);
                    // centFixmethod is set to 4 for every listed rule rather than read from the
                    // row.
                    item.centFixmethod = 4;
                    item.centRangeType = BravaLia.Pub.DbUtils.GetInt(dr, 4);
                    item.ruleBrief = BravaLia.Pub.DbUtils.GetString(dr, 5, Config.DbCharSetIsNotChinese, 10000);
                    id = id + 1;
                }
                dr.Close();
                // Clears the date parameters so they are not sent again with later statements on
                // this reused command.
                cmd.Parameters.Clear();
                // With no active rule for this card type, the method returns status 1 with the
                // not-started message and no data.
                if (outRuleParam.componyRules.Count == 0)
                {
                    retmessage = "活动暂未开始，敬请期待！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = retmessage;
                    return;
                }

                cmd.Parameters.Clear();

                for (int i = 0; i < outRuleParam.componyRules.Count; i++)
                {
                    double point = 0;

                    if (outRuleParam.componyRules[i].centRangeType == 0)
                    {
                        //集团(common)

                    }
                    else if (outRuleParam.componyRules[i].centRangeType == 1)
                    {
                        //公司(company)
                    }
                    else if (outRuleParam.componyRules[i].centRangeType == 2)
                    {
                        //门店(store)
                        int defaultStore = CrmPubUtils.GetDefaultStore(cmd, publicid, unionid,conn);
                    }

                    // Every rule gets the member's available points from the card lookup, whatever
                    // its range type.
                    outRuleParam.componyRules[i].point = OUT_MemCardPars.validCent;

                    //查找门店可使用的具体活动
                    BravaLia.Crm.AppRule.WeChatGiftCouponRule pGiftCouponRule = PromRuleSearcher.WeChatGiftCouponRulePool.GetGiftRule(outRuleParam.componyRules[i].billId, vipType, AppHtml5InterfaceData.m_authId);
                    // The pool lookup is keyed by the rule's billId, the card type and the
                    // request's m_authId. When it returns null the rule is still returned, but
                    // without coupon details, tiers or regular items.
                    if (pGiftCouponRule != null)
                    {
                        outRuleParam.componyRules[i].couponDays = pGiftCouponRule.iYHQDAY;
                        outRuleParam.componyRules[i].couponId = pGiftCouponRule.CouponId;
                        outRuleParam.componyRules[i].couponName = pGiftCouponRule.CouponName;
                        outRuleParam.componyRules[i].couponVaildDate = pGiftCouponRule.CouponVaildDate;
                        outRuleParam.componyRules[i].couponWay = pGiftCouponRule.iYHQFS;
                        outRuleParam.componyRules[i].isIncludeRestCent = pGiftCouponRule.iKCSYJF;
                        outRuleParam.componyRules[i].calcType = pGiftCouponRule.iJSFS;
                        outRuleParam.componyRules[i].baseCent = pGiftCouponRule.fJSFZ;
                        outRuleParam.componyRules[i].exchangeRate = pGiftCouponRule.fDHBL;

                        // Both lists are created for each rule that has a pool entry, so the
                        // client receives empty lists, not null, when the pool rule has no entries
                        // of that kind.
                        if (outRuleParam.componyRules[i].item == null) outRuleParam.componyRules[i].item = new List<WeChatCouponByCentRuleItem>();
                        if (outRuleParam.componyRules[i].itemRegular == null) outRuleParam.componyRules[i].itemRegular = new List<WeChatCouponByCentRuleItemRegular>();

                        if (pGiftCouponRule.item.Count > 0 && pGiftCouponRule.item != null)
                        {
                            // Copies the tiered items in pool order: each carries its index, a
                            // lower and upper point bound and a rate.
                            for (int j = 0; j < pGiftCouponRule.item.Count; j++)
                            {
                                WeChatCouponByCentRuleItem item = new WeChatCouponByCentRuleItem();
                                outRuleParam.componyRules[i].item.Add(item);
                                item.inx = pGiftCouponRule.item[j].iXH;
                                item.centMin = pGiftCouponRule.item[j].fJFXX;
                                item.centMax = pGiftCouponRule.item[j].fJFSX;
                                item.exchangeRate = pGiftCouponRule.item[j].fFLBL;
                            }
                        }
                        if (pGiftCouponRule.itemRegular.Count > 0 && pGiftCouponRule.itemRegular != null)
                        {
                            // Copies the regular items: each pairs a point amount (exchangeCent)
                            // with a money amount (exchangeMoney).
                            for (int k = 0; k < pGiftCouponRule.itemRegular.Count; k++)
                            {
                                WeChatCouponByCentRuleItemRegular item = new WeChatCouponByCentRuleItemRegular();
                                outRuleParam.componyRules[i].itemRegular.Add(item);
                                item.inx = pGiftCouponRule.itemRegular[k].iXH;
                                item.exchangeCent = pGiftCouponRule.itemRegular[k].fDHJF;
                                item.exchangeMoney = pGiftCouponRule.itemRegular[k].fDHJE;
                            }
                        }
                    }
                }


            }
            catch (Exception error)
            {
                retmessage = "微信服务处理出错";
                if (error is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = retmessage;
                    logstr = retmessage + " " + error.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = retmessage;
                    logstr = retmessage + " " + error.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog(cmd.CommandText);
                CrmPubUtils.WriteErrorLog("WeChatGetCouponByCentRule:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logstr + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }

            // Reached only when the try finished without returning. On that path retmessage is
            // still empty in this method, so the rule list becomes the response data.
            if (retmessage.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = retmessage;
            }
            else AppInterfaceData.data = outRuleParam;
        }
        /// <summary>
        /// Previews or carries out one point-to-coupon exchange.
        /// PromProc.WeChatGetPromPointExchangeBill works out the coupon for the requested rule and
        /// points. If condition.isSure is 0 the result is only described. If it is 1, an exchange
        /// record is inserted and two ledger postings (point deduction, then coupon issue) are made
        /// in one transaction that commits only when both succeed.
        /// </summary>
        public static void WeChatSubmitCouponByCent(out CrmAppInterface AppInterfaceData, WeChatSubmitCouponByCentCon condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string retmessage = string.Empty;
            string logstr = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            int vipId = 0;
            WeChatSubmitCouponByCent_R outRetParam = null;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception error)
            {
                retmessage = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = retmessage;
                // This method logs through Log_Error with a category, a location tag and an array
                // holding the unionid, message, full exception text and command text.
                Log_Error.Error("自定义积分兑换券", "WeChatSubmitCouponByCent-conn.Open", new object[] { AppHtml5InterfaceData.unionid,retmessage,error.ToString() ,cmd.CommandText});
                return;
            }
            try
            {
                WeChatMemberCardInfo OUT_MemCardPars = null;

                // As in the rule list, the out argument replaces the response object; a lookup
                // failure returns its own status and message.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out OUT_MemCardPars, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;
                int vipType = OUT_MemCardPars.vipType;
                vipId = OUT_MemCardPars.vipId;
                string cardCode = OUT_MemCardPars.cardCode;

                int storeid = condition.storeId;
                string unionid = AppHtml5InterfaceData.unionid;
                string openid = AppHtml5InterfaceData.openid;
                int publicid = AppHtml5InterfaceData.publicid;

                DateTime dbServerTime = BravaLia.Pub.DbUtils.GetDbServerTime(cmd);
                // Only the first entry of itemSub is used, so the request must carry at least one.
                // An empty list throws here and ends in the generic error from the outer catch.
                int billId = condition.itemSub[0].billId;
                double point = condition.itemSub[0].point;
                WeChatCouponByCent pWeChatCouponByCent = null;
                // The callee fills pWeChatCouponByCent with the computed exchange (points used,
                // coupon money, coupon id and name, validity, range type, company code) and may
                // put an error text in retmessage. It returns false when no exchange bill applies.
                bool hasWeChatGetPromPointExchangeBill = PromProc.WeChatGetPromPointExchangeBill(
                      out retmessage
                    , out pWeChatCouponByCent
                    , cmd
                    , vipType
                    , point
                    , dbServerTime
                    , billId
                    , vipId
                    , AppHtml5InterfaceData.m_authId);

                if (!hasWeChatGetPromPointExchangeBill)
                {
                    // A false result with no message from the callee falls back to the no-activity
                    // message.
                    if (string.IsNullOrEmpty(retmessage))
                    {
                        retmessage = "没有可以参加的活动！";
                    }
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = retmessage;
                    return;
                }

                // The exchange goes ahead only with a computed object, a positive coupon amount
                // and no message from the callee. Anything else, including a true result that
                // still left a message, lands in the zero-amount error below.
                if (pWeChatCouponByCent != null && pWeChatCouponByCent.couponMoney > 0 && string.IsNullOrEmpty(retmessage))
                {
                    // The points the rule actually consumes, not the points typed in, are checked
                    // against the member's available points. For example, with 150 available and
                    // exchangePoint 200 the request fails before anything is written.
                    if (pWeChatCouponByCent.exchangePoint > OUT_MemCardPars.validCent)
                    {
                        retmessage = "兑换积分超过可用积分！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = retmessage;
                        return;
                    }
                    // isSure selects the mode: 1 writes the exchange, 0 only previews it, and any
                    // other value is rejected.
                    if (condition.isSure == 1)
                    {
                        // Type 6 is set on the computed exchange and repeated as pars.WeChatType
                        // below, so the exchange and its ledger postings carry the same type.
                        pWeChatCouponByCent.iWeChatType = 6;

                        // billid (lower case) is a new number drawn from the WX_JFFLJL sequence;
                        // it becomes the record's JYBH and the ledger billId. billId (mixed case)
                        // is the rule number from the request, echoed back in the result.
                        int billid = SeqGenerator.GetSeq("CRMDB", "WX_JFFLJL", 1);

                        // The record insert and both ledger postings share this transaction
                        // through cmd.Transaction, so they commit or roll back together.
                        DbTransaction trans = conn.BeginTransaction();
                        try
                        {
                            cmd.Transaction = trans;

                            // Without a store from the request, a default is looked up. Range type
                            // 1 uses the company-specific lookup with the rule's company code;
                            // every other range type uses the general default for this public
                            // account and unionid.
                            if (storeid == 0)
                            {
                                if (pWeChatCouponByCent.iCentRangeType == 1)
                                {
                                    storeid = CrmPubUtils.GetDefaultStoreOneByCompony(cmd, publicid, unionid, pWeChatCouponByCent.componyCode,conn);
                                }
                                else
                                {
                                    storeid = CrmPubUtils.GetDefaultStore(cmd, publicid, unionid,conn);
                                }
                            }
                            // The store code for the resolved store id goes into the ledger
                            // parameters as storeCode.
                            string mddm = CrmPubUtils.GetMDDM(cmd, storeid);
                            cmd.Parameters.Clear();
                            sql.Length = 0;
                            // Values follow the column list in order. MDID is written as -1, LX
                            // and STATUS as 1, DHJF as the computed exchangePoint, YHQJE and YHQID
                            // as the coupon money and id. The string and date values are
                            // parameters.
                            sql.Append(" insert into WX_JFFLJL(JYBH,UNIONID,OPENID,PUBLICID,HYID,HYKTYPE,MDID,GZJLBH,DHJF,DJSJ,LX,YHQJE,YHQID,SYJSRQ,STATUS,GXSHDM)");
                            sql.Append(" values(" + billid);
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sql, ",", "UNIONID", "");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sql, ",", "OPENID", "");
                            sql.Append("," + publicid);
                            sql.Append("," + vipId);
                            sql.Append("," + vipType);
                            sql.Append("," + -1);
                            sql.Append("," + pWeChatCouponByCent.billId);
                            sql.Append("," + pWeChatCouponByCent.exchangePoint);
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sql, ",", "DJSJ", "");
                            sql.Append("," + 1);
                            sql.Append("," + pWeChatCouponByCent.couponMoney);
                            sql.Append("," + pWeChatCouponByCent.couponId);
                            BravaLia.Pub.DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "SYJSRQ", "");
                            sql.Append(",1");
                            BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sql, ",", "GXSHDM", "");
                            sql.Append(")");

                            cmd.CommandText = sql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            // A null unionid, openid or company code is bound as an empty string
                            // so every placeholder has a value.
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid ?? string.Empty);
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", openid ?? string.Empty);
                            BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbServerTime);
                            BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "SYJSRQ", pWeChatCouponByCent.couponValidDate);
                            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "GXSHDM", pWeChatCouponByCent.componyCode ?? string.Empty);
                            cmd.ExecuteNonQuery();

                            //插入积分消耗流水
                            WeChatChangeAccoutParameters pars = new WeChatChangeAccoutParameters();
                            // Settings shared by both ledger postings below: the new record
                            // number, resolved store and store code, server time, member, card,
                            // type 6, note, point type and CRM operation type.
                            pars.billId = billid;
                            pars.storeId = storeid;
                            pars.serverTime = dbServerTime;
                            pars.vipId = vipId;
                            pars.vipType = vipType;
                            pars.WeChatType = 6;
                            pars.note = "微信积分兑换电子券";
                            pars.pointType = pWeChatCouponByCent.iCentFixMethod;
                            pars.cardCode = cardCode;
                            pars.crmType = CrmPubUtils.crmType.JFFLZX_CZ;
                            pars.storeCode = mddm;

                            WeiXinOpenCardRuleBillItem itemCent = new WeiXinOpenCardRuleBillItem();
                            // The deduction is posted as a gift of type 2 with a negative amount.
                            // For example, an exchangePoint of 200 is posted as -200.
                            itemCent.couponMoney = (-pWeChatCouponByCent.exchangePoint);
                            itemCent.giftType = 2;
                            itemCent.vipType = vipType;
                            itemCent.jflxid = 0;

                            WeChatBillPrimaryKey primarykey = new WeChatBillPrimaryKey();
                            // Each posting gets its own primary key, derived from its own item
                            // before SetPromGift is called.
                            PromProc.GetPromPrimaryKey(itemCent, out primarykey);
                            PromProc.SetPromGift(out retmessage, cmd, itemCent, primarykey, pars);

                            // The coupon (gift type 1 with the coupon id, money and validity date)
                            // is issued only when the point deduction returned no message.
                            if (string.IsNullOrEmpty(retmessage))
                            {
                                WeiXinOpenCardRuleBillItem itemCoupon = new WeiXinOpenCardRuleBillItem();
                                itemCoupon.couponMoney = pWeChatCouponByCent.couponMoney;
                                itemCoupon.giftType = 1;
                                itemCoupon.giftId = pWeChatCouponByCent.couponId;
                                itemCoupon.vipType = vipType;
                                itemCoupon.couponValidDate = pWeChatCouponByCent.couponValidDate;
                                WeChatBillPrimaryKey primarykeyc = new WeChatBillPrimaryKey();
                                PromProc.GetPromPrimaryKey(itemCoupon, out primarykeyc);
                                PromProc.SetPromGift(out retmessage, cmd, itemCoupon, primarykeyc, pars);
                            }
                            // Any message from either posting rolls back the record and the
                            // deductions. The method then leaves the try without returning, and
                            // the check at the end reports the message with status 1.
                            if (retmessage.Length > 0)
                            {
                                trans.Rollback();
                            }
                            else
                            {
                                // The success response is built only after Commit, with the coupon
                                // name and amount in the note.
                                trans.Commit();
                                outRetParam = new WeChatSubmitCouponByCent_R();
                                outRetParam.billId = billId;
                                outRetParam.point = point;
                                outRetParam.couponMoney = pWeChatCouponByCent.couponMoney;
                                outRetParam.exchangePoint = pWeChatCouponByCent.exchangePoint;
                                outRetParam.couponName = pWeChatCouponByCent.couponName;
                                outRetParam.note = "恭喜您成功兑换：" + pWeChatCouponByCent.couponName + pWeChatCouponByCent.couponMoney.ToString() + "元";
                                AppInterfaceData.apiStatus = 0;
                                AppInterfaceData.data = outRetParam;
                                return;
                            }
                        }
                        catch (Exception error)
                        {
                            // An exception inside the transaction rolls back every write made so
                            // far and returns the generic error. The outer finally still closes
                            // the connection.
                            trans.Rollback();
                            retmessage = "微信服务处理出错";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = retmessage;
                            Log_Error.Error("自定义积分兑换券", "WeChatSubmitCouponByCent-DB", new object[] { AppHtml5InterfaceData.unionid,retmessage,error.ToString() , cmd.CommandText });
                            return;
                        }
                    }
                    else if (condition.isSure == 0)
                    {
                        // Preview path: no transaction is opened, no sequence number is drawn and
                        // nothing is written. The computed exchange is only described.
                        outRetParam = new WeChatSubmitCouponByCent_R();
                        outRetParam.billId = billId;
                        outRetParam.point = point;
                        outRetParam.couponMoney = pWeChatCouponByCent.couponMoney;
                        outRetParam.exchangePoint = pWeChatCouponByCent.exchangePoint;
                        outRetParam.couponName = pWeChatCouponByCent.couponName;
                        // The note shows the points entered next to the exchangePoint the callee
                        // computed, followed by the coupon name and amount.
                        outRetParam.note = "输入兑换积分：" + ((point).ToString()) + "分；实际使用积分：" + ((pWeChatCouponByCent.exchangePoint).ToString()) + "分；兑换券：" + pWeChatCouponByCent.couponName + "  " + ((pWeChatCouponByCent.couponMoney)).ToString() + "元";
                        AppInterfaceData.apiStatus = 0;
                        AppInterfaceData.data = outRetParam;
                        return;
                    }
                    else
                    {
                        // Any isSure value other than 0 or 1 is rejected with a parameter error.
                        retmessage = "确认兑换标致位,参数有误！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = retmessage;
                        return;
                    }
                }
                else
                {
                    retmessage = "可兑换金额为0元！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = retmessage;
                    return;
                }
            }
            catch (Exception error)
            {
                retmessage = "微信服务处理出错";
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = retmessage;
                Log_Error.Error("自定义积分兑换券", "WeChatSubmitCouponByCent-ALL", new object[] { AppHtml5InterfaceData.unionid,retmessage,error.ToString() ,cmd.CommandText});
                return;
            }
            finally
            {
                conn.Close();
            }

            // Reached after a rollback caused by a ledger message. Every successful path has
            // already returned.
            if (retmessage.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = retmessage;
            }
        }
        /// <summary>
        /// Sends the member a six-digit SMS verification code, limited to one code per phone number
        /// per configured lifetime. The code is stored in WX_SENDVERIGYCODE inside a transaction,
        /// and that row is kept only when the SMS service reports success. Within the lifetime, the
        /// previous code is returned instead of sending a new one.
        /// </summary>
        public static void WeChatGetCouponByCentVerifyCode(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string retmessage = string.Empty;
            string logstr = string.Empty;
            string verifyCode = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            WeChatCouponByCentVerifyCodeBack outRetParam = new WeChatCouponByCentVerifyCodeBack();

            int vipId = 0;
            string unionid = string.Empty;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception error)
            {
                retmessage = "微信服务处理出错";
                if (error is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = retmessage;
                    logstr = retmessage + " " + error.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = retmessage;
                    logstr = retmessage + " " + error.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetCouponByCentVerifyCode:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logstr + "\r\n");
                return;
            }
            try
            {
                WeChatMemberCardInfo OUT_MemCardPars = null;

                PromProc.FindVipBaseInformation(out AppInterfaceData, out OUT_MemCardPars, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;
                vipId = OUT_MemCardPars.vipId;
                unionid = AppHtml5InterfaceData.unionid;
                string mobilephone = string.Empty;

                sql.Length = 0;
                // vipId is an int, so it is joined into the text. Only the first row read supplies
                // the phone number, and with no row it stays empty.
                sql.Append(" select SJHM from HYK_GRXX where HYID=" + vipId);
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    mobilephone = BravaLia.Pub.DbUtils.GetString(dr, 0, Config.DbCharSetIsNotChinese, 200);
                }
                dr.Close();
                cmd.Parameters.Clear();

                if (mobilephone == "")
                {
                    retmessage = "该会员未设置手机号！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = retmessage;
                    return;
                }

                // Besides being non-empty, the number must pass CrmPubUtils.IsTelePhone before any
                // code is created or sent.
                if (!CrmPubUtils.IsTelePhone(mobilephone))
                {
                    retmessage = "该会员手机号格式有误！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = retmessage;
                    return;
                }

                // The server time and the last send time are both turned into ints so that their
                // difference can be compared with the lifetime.
                DateTime dbCurrentTime = BravaLia.Pub.DbUtils.GetDbServerTime(cmd);
                int currentTime = CrmPubUtils.ConvertDateTimeInt(dbCurrentTime);
                DateTime beforeTime = DateTime.MinValue;
                string beforeVerifyCode = string.Empty;
                // VerifyTime from the WeChat configuration is used both as the resend interval and
                // as the life value returned with a new code.
                CrmConfig crmConfigCode = CrmPubUtils.GetWechatBfconfig(cmd);
                int ilifeTime = crmConfigCode.VerifyTime; //验证码有效时间

                cmd.Parameters.Clear();
                sql.Length = 0;
                // Ordering by JYBH descending means the single row read is the newest code sent to
                // this phone number.
                sql.Append(" select DJSJ,YZM from WX_SENDVERIGYCODE where ");
                sql.Append(" SJHM=");
                BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sql, "", "SJHM", "");
                sql.Append(" order by JYBH desc");
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "SJHM", mobilephone);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    beforeTime = BravaLia.Pub.DbUtils.GetDateTime(dr, 0);
                    beforeVerifyCode = BravaLia.Pub.DbUtils.GetString(dr, 1);
                }
                dr.Close();

                int beforeTimeInt = CrmPubUtils.ConvertDateTimeInt(beforeTime);
                string return_VerifyCode = "";
                string rnd1;
                // The code comes from a cryptographic generator through SecureNext, giving 0 to
                // 999999. D6 pads it to six digits, so 4213 becomes 004213.
                using (RandomNumberGenerator ra = RandomNumberGenerator.Create())
                {
                    rnd1 = SecureNext(ra, 0, 1000000).ToString("D6");
                }
                return_VerifyCode += rnd1;

                // A negative converted time, which the note ties to SQL Server, is replaced with
                // 10000. This happens when no earlier row was found and beforeTime stayed
                // DateTime.MinValue.
                if (beforeTimeInt < 0) beforeTimeInt = 10000;//sqlserver有时间bug
                // A new code is sent only when more than the lifetime has passed. For example,
                // with a lifetime of 60, a send at 950 and a current time of 1000 gives 50, so no
                // new code is sent.
                if (currentTime - beforeTimeInt > ilifeTime)
                {
                    //新增流水
                    DbTransaction trans = conn.BeginTransaction();
                    try
                    {
                        cmd.Transaction = trans;
                        cmd.Parameters.Clear();
                        sql.Length = 0;
                        // The row is inserted before the SMS is sent, so a failed send can roll it
                        // back. No row then remains to block the next attempt within the interval.
                        sql.Append(" insert into WX_SENDVERIGYCODE");
                        sql.Append(" (UNIONID,SJHM,DJSJ,YZM,OPENID,PUBLICID)");
                        sql.Append(" values");
                        sql.Append(" (");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sql, "", "UNIONID", "");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sql, ",", "SJHM", "");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sql, ",", "DJSJ", "");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sql, ",", "YZM", "");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sql, ",", "OPENID", "");
                        BravaLia.Pub.DbUtils.SpellSqlParameter(conn, sql, ",", "PUBLICID", "");
                        sql.Append(" )");
                        cmd.CommandText = sql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "SJHM", mobilephone);
                        BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbCurrentTime);
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "YZM", return_VerifyCode);
                        BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                        BravaLia.Pub.DbUtils.AddIntInputParameterAndValue(cmd, "PUBLICID", AppHtml5InterfaceData.publicid.ToString());
                        cmd.ExecuteNonQuery();

                        //发送手机验证码
                        string platID = System.Configuration.ConfigurationManager.AppSettings["platID"].ToString();
                        string platPassword = System.Configuration.ConfigurationManager.AppSettings["platPassword"].ToString();
                        CRMAppServerProc.ServiceReference1.ServiceSmsSoapClient ws = new CRMAppServerProc.ServiceReference1.ServiceSmsSoapClient();
                        // The SMS service returns a text. Only the exact success text is cleared
                        // to empty, and any other reply is kept as the error message.
                        retmessage = ws.SendSMS_CY("", mobilephone, "您的积分兑券验证码为:" + return_VerifyCode + "。请注意保密，勿将验证码告知他人。祝您使用愉快！回复TD退订。", platID, platPassword);
                        if (retmessage == "短信发送成功")
                        {
                            retmessage = "";
                        }

                        // Any remaining reply rolls back the stored code. Only after a successful
                        // send is the code committed and placed, with its lifetime, in the
                        // response.
                        if (retmessage.Length > 0)
                        {
                            trans.Rollback();
                        }
                        else
                        {
                            verifyCode = return_VerifyCode;
                            outRetParam.verifyCode = verifyCode;
                            outRetParam.life = ilifeTime;
                            trans.Commit();
                        }

                    }
                    catch (Exception error)
                    {
                        // A failure during the insert or the send rolls back the row and sets the
                        // generic error. The method then continues to the final checks rather than
                        // returning.
                        retmessage = "微信服务处理出错";
                        //回滚事务
                        trans.Rollback();
                        if (error is MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = retmessage;
                            logstr = retmessage + " " + ((MyDbException)error).Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = retmessage;
                            logstr = retmessage + " " + error.Message + " " + cmd.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatSubmitCentPaySendVerifyCode:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logstr + "\r\n");
                    }
                }
                else
                {
                    // Within the interval nothing is written. The message reports the interval,
                    // and the previous code is placed in the response data.
                    retmessage = ilifeTime.ToString() + "秒内，您发过验证码了，请稍后再试！";
                    outRetParam.verifyCode = beforeVerifyCode;
                }
            }
            catch (Exception error)
            {
                retmessage = "微信服务处理出错";
                if (error is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = retmessage;
                    logstr = retmessage + " " + error.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = retmessage;
                    logstr = retmessage + " " + error.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetCouponByCentVerifyCode:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logstr + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }

            // Data is attached in both branches, so a status 1 response can still carry
            // outRetParam, which holds the earlier code in the cooldown case.
            if (retmessage.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = retmessage;
            }
            AppInterfaceData.data = outRetParam;
        }
        /// <summary>
        /// Returns a uniform integer in [minValue, maxValue) by rejection sampling over random
        /// 32-bit values. With minValue 0 and maxValue 1000000, 123456789 maps to 456789.
        /// </summary>
        private static int SecureNext(RandomNumberGenerator rng, int minValue, int maxValue)
        {
            // range must be positive; equal bounds give 0 and the modulo below would then divide
            // by zero.
            uint range = (uint)(maxValue - minValue);
            // limit is the largest multiple of range that fits in a uint. With range 1000000,
            // uint.MaxValue % range is 967295, so limit is 4294000000 and values at or above it
            // are drawn again. Every residue then appears equally often, 4294 times each.
            uint limit = uint.MaxValue - (uint.MaxValue % range);
            byte[] bytes = new byte[4];
            uint value;
            do
            {
                rng.GetBytes(bytes);
                value = BitConverter.ToUInt32(bytes, 0);
            } while (value >= limit);
            // The accepted value is reduced modulo range and shifted by minValue.
            return (int)(minValue + (value % range));
        }
        /// <summary>
        /// Returns the rule description text for the request's public account. The member is not
        /// looked up here, and if no row matches, the response data still goes out with brief left
        /// at its default.
        /// </summary>
        public static void WeChatGetCenChangeBrief(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string retmessage = string.Empty;
            string logstr = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            WeChatCentChangeBrief outRetParam = new WeChatCentChangeBrief();

            string unionid = string.Empty;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception error)
            {
                retmessage = "微信服务处理出错";
                if (error is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = retmessage;
                    logstr = retmessage + " " + error.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = retmessage;
                    logstr = retmessage + " " + error.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetCenChangeBrief:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logstr + "\r\n");
                return;
            }
            try
            {
                unionid = AppHtml5InterfaceData.unionid;

                int publicid = AppHtml5InterfaceData.publicid;

                //公司规则
                sql.Length = 0;
                // The inner query lists the account's rows with BJ_TY 0, newest ID first, and the
                // outer query keeps one row. publicid is an int and is joined into the text.
                sql.Append(" select ID,GZJS from (");
                sql.Append(" select ID,GZJS");
                sql.Append(" from WX_JFDHGZJS");
                sql.Append(" where PUBLICID=" + publicid);
                sql.Append(" and BJ_TY=0");
                sql.Append(" order by ID desc");
                sql.Append(") A");
                // MySQL takes the first row with LIMIT 1; other systems get a ROWNUM filter
                // applied to the ordered subquery.
                sql.Append(DbUtils.GetDbSystemName(conn) == "MYSQL" ? " order by ID desc limit 1" : " where rownum<="+1);
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    // Column 1 is GZJS, read with a length of up to 10000.
                    outRetParam.brief = BravaLia.Pub.DbUtils.GetString(dr, 1, Config.DbCharSetIsNotChinese, 10000);
                }
                dr.Close();
                cmd.Parameters.Clear();
            }
            catch (Exception error)
            {
                retmessage = "微信服务处理出错";
                if (error is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = retmessage;
                    logstr = retmessage + " " + error.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = retmessage;
                    logstr = retmessage + " " + error.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetCenChangeBrief:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + logstr + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }

            if (retmessage.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = retmessage;
            }
            // As in the verify-code method, data is attached even when an error status was set.
            AppInterfaceData.data = outRetParam;
        }
    }

    /// <summary>
    /// Three integer options, with storeId and sortField defaulting to 0 and sortType to 1.
    /// </summary>
    public class GetCouponByCentRuleList_Param
    {
        public int storeId { get; set; }
        public int sortField { get; set; }
        public int sortType { get; set; }
        public GetCouponByCentRuleList_Param()
        {
            storeId = 0;
            sortField = 0;
            sortType = 1;
        }
    }

}
