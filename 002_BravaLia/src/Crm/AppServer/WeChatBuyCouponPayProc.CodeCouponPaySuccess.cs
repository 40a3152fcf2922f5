/*
 * Completes a coded-coupon purchase after WeChat reports a successful payment. It reads the
 * payment record by the payment code and loads the main coupon rule and any gift coupons from the
 * promotion tables. It then writes a purchase header and checks purchase limits. If the limit
 * check passes, it asks the CRM layer to issue the coupons and stores one detail row per issued
 * coupon. Every query reuses one DbCommand, whose parameters are cleared between statements, and
 * one StringBuilder that is reset before each statement. Every early return leaves a message in
 * msg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Common;
using BravaLia.Pub;

namespace BravaLia.Crm.AppServer
{
    public partial class WeChatBuyCouponPayProc
    {
        /// <summary>
        /// Runs each step in a fixed order and stops at the first failure. Later queries depend on
        /// promIdCrm, vipType and promId from the first read, and the item rows depend on billId
        /// and storeId.
        /// </summary>
        private static void BuyCouponSuccessBMQ(out string msg, DbCommand cmd, WeChatPaySuccessCondition condition,
             int vipId, DateTime serverTime, int seq)
        {
            msg = string.Empty;
            DbDataReader dr = null;
            StringBuilder sb = new StringBuilder();

            int storeId = 0;
            int vipType = 0;
            string cardCode = string.Empty;
            int promId = 0;
            double dMoney = 0;
            DateTime endDate = DateTime.MinValue;
            DateTime BEGINDATE = DateTime.MinValue;
            string unionid = string.Empty;

            // Starts at 1 but is replaced by the SL column when the payment row exists. It is
            // passed to the limit check below.
            int cxCount = 1;
            int promIdCrm = 0;
            // Holds the main coupon rule. If the main-rule query finds no row, the object keeps
            // its default field values, and the header insert and payType check still read them.
            WeChatBuyCouponPayProc.WeChatPayBuyCouponRule ccouRule = new WeChatBuyCouponPayProc.WeChatPayBuyCouponRule();

            cmd.Parameters.Clear();
            sb.Length = 0;
            sb.Append(" select a.BMQID,a.KSRQ,a.JSRQ,a.SETMONEY,a.SL,b.HYKTYPE,b.HYK_NO,a.BILLMDID,b.GZJLBH,b.UNIONID from WX_PAYJL_BMQ a,WX_PAYJL b");
            sb.Append(" where a.CODE=b.CODE and a.CODE = " + BravaLia.Pub.DbUtils.SpellSqlParameter(cmd.Connection, "CODE"));
            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            // The CODE parameter is added after CommandText is set and before execution, so the
            // placeholder built on the previous line is bound to condition.code.
            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", condition.code);
            dr = cmd.ExecuteReader();
            // Reads only the first matching row. When no row matches, every value keeps its
            // default, and promIdCrm staying 0 leads to the rule error below.
            if (dr.Read())
            {
                promId = BravaLia.Pub.DbUtils.GetInt(dr, 0);
                BEGINDATE = BravaLia.Pub.DbUtils.GetDateTime(dr, 1).Date;
                endDate = BravaLia.Pub.DbUtils.GetDateTime(dr, 2).Date;
                dMoney = BravaLia.Pub.DbUtils.GetDouble(dr, 3);
                cxCount = BravaLia.Pub.DbUtils.GetInt(dr, 4);
                vipType = BravaLia.Pub.DbUtils.GetInt(dr, 5);
                cardCode = BravaLia.Pub.DbUtils.GetString(dr, 6);
                storeId = BravaLia.Pub.DbUtils.GetInt(dr, 7); ;
                promIdCrm = BravaLia.Pub.DbUtils.GetInt(dr, 8);
                unionid = BravaLia.Pub.DbUtils.GetString(dr, 9); ;
            }
            dr.Close();
            cmd.Parameters.Clear();
            // A GZJLBH of zero or less means the payment is not linked to any promotion
            // definition, so nothing else can be loaded.
            if (promIdCrm <= 0)
            {
                msg = "规则错误！";
                return;
            }
            List<WeChatBuyCouponPayProc.WeChatPayBuyCouponRule> ruleList = new List<WeChatBuyCouponPayProc.WeChatPayBuyCouponRule>();
            //-主体
            sb.Length = 0;
            sb.Append(" select A.PAYMONEY,A.BMQID,A.MZJE,A.ENDDATE,A.LIMIT,A.LIMITCONTENT,A.LIMIT_HY,A.LIMITCONTENT_HY");
            sb.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY,A.BEGINDATE,A.BMQFFGZID,A.PAYTYPE,A.JF ");
            sb.Append(" from BMQYCZZDYD_BMQ A,BMQYCZZDYD_KLX B");
            // These values are integers read from the database, so they are appended as literals
            // instead of bound parameters.
            sb.Append(" where  A.JLBH=").Append(promIdCrm);
            sb.Append(" and B.HYKTYPE=").Append(vipType);
            sb.Append(" and A.BMQID=").Append(promId);
            sb.Append(" and A.JLBH=B.JLBH and A.BMQID=B.BMQID ");
            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            dr = cmd.ExecuteReader();
            // A main rule exists only when the promotion, the member's card type and the coupon id
            // all match. It is added to ruleList first, and its quantity is fixed at 1.
            if (dr.Read())
            {
                ruleList.Add(ccouRule);
                ccouRule.cardType = vipType;
                ccouRule.billId = promIdCrm;
                ccouRule.payMoney = BravaLia.Pub.DbUtils.GetInt(dr, 0);
                ccouRule.couponId = BravaLia.Pub.DbUtils.GetInt(dr, 1);
                ccouRule.couponMoney = BravaLia.Pub.DbUtils.GetDouble(dr, 2);
                ccouRule.validDate = BravaLia.Pub.DbUtils.GetDateTime(dr, 3);
                ccouRule.limitNumber = BravaLia.Pub.DbUtils.GetInt(dr, 4);
                ccouRule.limitContent = BravaLia.Pub.DbUtils.GetString(dr, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                ccouRule.limitNumberVip = BravaLia.Pub.DbUtils.GetInt(dr, 6);
                ccouRule.limitContentVip = BravaLia.Pub.DbUtils.GetString(dr, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                ccouRule.limitNumber_VipType = BravaLia.Pub.DbUtils.GetInt(dr, 8);
                ccouRule.limitContent_VipType = BravaLia.Pub.DbUtils.GetString(dr, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                ccouRule.limitNumber_Day = BravaLia.Pub.DbUtils.GetInt(dr, 10);
                ccouRule.limitContent_Day = BravaLia.Pub.DbUtils.GetString(dr, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                ccouRule.beginDate = BravaLia.Pub.DbUtils.GetDateTime(dr, 12);
                ccouRule.BMQFFGZID = BravaLia.Pub.DbUtils.GetInt(dr, 13);
                ccouRule.quantity = 1;
                ccouRule.payType = BravaLia.Pub.DbUtils.GetInt(dr, 14);
                ccouRule.jf = BravaLia.Pub.DbUtils.GetDouble(dr, 15);
            }
            dr.Close();
            cmd.Parameters.Clear();
            //-促销ID
            int cxId = 0;
            cmd.Parameters.Clear();
            sb.Length = 0;
            // cxId is taken from the second column. It stays 0 when the promotion header row is
            // missing.
            sb.Append(" select jlbh,cxid from BMQYCZZDYD where jlbh=").Append(promIdCrm);
            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                cxId = BravaLia.Pub.DbUtils.GetInt(dr, 1);
            }
            dr.Close();
            //-增送
            sb.Length = 0;
            // Loads gift coupons for the purchased coupon. Each row becomes its own rule, and its
            // quantity comes from ZSSL.
            sb.Append(" select A.BMQID,A.MZJE,A.BMQID_ZS,A.ZSSL,A.BEGINDATE,A.ENDDATE,A.BMQFFGZID");
            sb.Append(" from BMQYCZZDYD_ZSBMQ A");
            sb.Append(" where  A.JLBH=").Append(promIdCrm);
            sb.Append(" and A.BMQID=").Append(promId);
            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                WeChatBuyCouponPayProc.WeChatPayBuyCouponRule ccouZsRule = new WeChatBuyCouponPayProc.WeChatPayBuyCouponRule();
                ccouZsRule.couponMoney = BravaLia.Pub.DbUtils.GetDouble(dr, 1);
                ccouZsRule.couponId = BravaLia.Pub.DbUtils.GetInt(dr, 2);
                ccouZsRule.quantity = BravaLia.Pub.DbUtils.GetInt(dr, 3);
                ccouZsRule.validDate = BravaLia.Pub.DbUtils.GetDateTime(dr, 5);
                ccouZsRule.beginDate = BravaLia.Pub.DbUtils.GetDateTime(dr, 4);
                ccouZsRule.BMQFFGZID = BravaLia.Pub.DbUtils.GetInt(dr, 6);
                ccouZsRule.cardType = vipType;
                ccouZsRule.billId = promIdCrm;

                ruleList.Add(ccouZsRule);
            }
            dr.Close();

            // The list is created above, so it is never null. It is empty only when neither the
            // main rule nor any gift row matched.
            if (ruleList == null || ruleList.Count == 0)
            {
                msg = "购买编码券定义错误！";
                return;
            }

            // A new JLBH from the sequence links the header row to every BMQ_GMJLITEM row written
            // at the end.
            int billId = SeqGenerator.GetSeq("CRMDB", "BMQ_GMJL", 1);
            //-保存购买记录
            cmd.Parameters.Clear();
            sb.Length = 0;
            // GMJLBH receives ccouRule.billId, which equals promIdCrm only when the main rule was
            // found.
            sb.Append("insert into BMQ_GMJL(JLBH,GMJLBH,LQSJ,GMJE,MDID,CODE)");
            sb.Append(" values(").Append(billId);
            sb.Append("," + ccouRule.billId.ToString());
            // Adds the LQSJ placeholder to the statement. It is bound to serverTime before
            // execution.
            BravaLia.Pub.DbUtils.SpellSqlParameter(cmd.Connection, sb, ",", "LQSJ", "");
            sb.Append("," + dMoney);
            sb.Append("," + storeId);
            sb.Append("," + BravaLia.Pub.DbUtils.SpellSqlParameter(cmd.Connection, "CODE"));
            sb.Append(")");
            cmd.CommandText = sb.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            BravaLia.Pub.DbUtils.AddDatetimeInputParameterAndValue(cmd, "LQSJ", serverTime);
            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", condition.code);
            cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();

            // The store code is looked up once here because both the mixed-payment gift and the
            // CRM request use it.
            string storeCode = CrmPubUtils.GetMDDM(cmd, storeId);
            cmd.Parameters.Clear();

            if (msg.Length == 0)
            {
                //--编码券限制验证：冻结
                bool retValue = false;
                // Checks and freezes one unit of the purchase limit for this rule, using cxCount,
                // the server time and the buyer's openid.
                retValue = conformBuyCodeCouponLimit(out msg, cmd, cxCount, serverTime, ccouRule, 1, condition.openid);
                if (!retValue)//购买编码券限制
                {
                    // Keeps any message set by the limit check. The default text is used only when
                    // none was given.
                    if (string.IsNullOrEmpty(msg))
                        msg = "预存增值编码券，券数量冻结错误！";
                    // When payType is 1, the rule's jf value is issued to the member through
                    // PromProc as a points change with pointType 1 and crmType JFBDD.
                    if (ccouRule.payType == 1)
                    {
                        //--混合支付
                        WeChatChangeAccoutParameters changeParams = new WeChatChangeAccoutParameters();
                        changeParams.storeId = storeId;
                        changeParams.storeCode = storeCode;
                        changeParams.serverTime = serverTime;
                        changeParams.vipId = vipId;
                        changeParams.vipType = vipType;
                        changeParams.WeChatType = 7;
                        changeParams.note = "微信预存编码券-混合支付";
                        changeParams.pointType = 1;
                        changeParams.cardCode = cardCode;
                        changeParams.crmType = CrmPubUtils.crmType.JFBDD;

                        WeiXinOpenCardRuleBillItem ccz = new WeiXinOpenCardRuleBillItem();
                        ccz.couponMoney = ccouRule.jf;
                        ccz.giftType = 2;
                        ccz.vipType = vipType;
                        WeChatBillPrimaryKey key = new WeChatBillPrimaryKey();
                        // The primary key must be derived from ccz before SetPromGift, which takes
                        // both as input.
                        PromProc.GetPromPrimaryKey(ccz, out key);
                        string giftMsg;
                        PromProc.SetPromGift(out giftMsg, cmd, ccz, key, changeParams);
                        // A gift error replaces the limit message, so msg is never empty on this
                        // path.
                        if (!string.IsNullOrEmpty(giftMsg))
                            msg = giftMsg;
                    }
                    // Returns after a failed limit check whether or not the points change
                    // succeeded, so no coupons are issued to CRM.
                    return;
                }
            }
            List<Crm_CouponCodeInfo> crmCouponCodes = null;
            //--预存增值编码券到crm
            Crm_SaveCouponCode_P input = new Crm_SaveCouponCode_P();
            input.couponCodeList = new List<Crm_SaveCouponCodeItem_P>();
            input.vipId = vipId;
            // (9).ToString().PadLeft(2, '0') yields "09", so a payment code of "ABC" produces the
            // order number "wx09_ABC".
            input.orderNo = "wx" + (9).ToString().PadLeft(2, '0') + "_" + condition.code;
            input.storeCode = storeCode;
            // Sends one request item per rule. Dates are formatted as yyyy-MM-dd, and every item
            // carries the same cxId.
            for (int j = 0; j < ruleList.Count; j++)
            {
                input.couponCodeList.Add(new Crm_SaveCouponCodeItem_P
                {
                    codeCouponId = ruleList[j].couponId,
                    useBeginDate = ruleList[j].beginDate.ToString("yyyy-MM-dd"),
                    useEndDate = ruleList[j].validDate.ToString("yyyy-MM-dd"),
                    balance = ruleList[j].couponMoney,
                    offerQuantity = ruleList[j].quantity,
                    promId = cxId
                });
            }
            ICrmBLL crmBll = new ICrmBLL();
            // msg is overwritten by the CRM call's output, so it reflects only the CRM result from
            // this point on.
            bool ret = crmBll.SaveVipCouponCode(input, out crmCouponCodes, out msg);
            if (!ret && string.IsNullOrEmpty(msg))
                msg = "crm电子优惠券账户变更失败!";
            // Any message aborts the method before the detail rows are written, even if ret is
            // true.
            if (!string.IsNullOrEmpty(msg))
            {
                return;
            }
            //-保存购买记录明细
            int BMQFFGZID_CRM = 0;

            for (int i = 0; i < crmCouponCodes.Count; i++)
            {
                // Matches each issued coupon back to its rule by type id, amount, and begin and
                // end dates formatted the same way as in the request. First throws
                // InvalidOperationException if no rule matches. If two rules are identical in
                // these fields, both resolve to the first rule's BMQFFGZID.
                BMQFFGZID_CRM = ruleList.First(o => (o.couponId == crmCouponCodes[i].codeCouponTypeId
                    && o.couponMoney == crmCouponCodes[i].amount
                    && o.beginDate.ToString("yyyy-MM-dd").Equals(crmCouponCodes[i].beginDate)
                    && o.validDate.ToString("yyyy-MM-dd").Equals(crmCouponCodes[i].endDate))).BMQFFGZID;

                cmd.Parameters.Clear();
                sb.Length = 0;
                sb.Append("insert into BMQ_GMJLITEM(JLBH,HYID,YHQCODE,BMQFFGZID,MZJE,UNIONID)");
                sb.Append(" values(").Append(billId);
                sb.Append("," + vipId);
                sb.Append("," + BravaLia.Pub.DbUtils.SpellSqlParameter(cmd.Connection, "YHQCODE"));
                sb.Append("," + BMQFFGZID_CRM);
                // The amount is written with two decimals, for example 50 becomes "50.00".
                sb.Append("," + crmCouponCodes[i].amount.ToString("f2"));
                sb.Append("," + BravaLia.Pub.DbUtils.SpellSqlParameter(cmd.Connection, "UNIONID"));
                sb.Append(")");
                cmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "YHQCODE", crmCouponCodes[i].couponCode);
                // Every detail row gets the same unionid, which was read from the payment record
                // at the start.
                BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid);
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
            }
        }
    }
}
