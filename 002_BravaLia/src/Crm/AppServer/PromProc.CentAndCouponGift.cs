/*
 * Applies one gift rule to a member through a shared DbCommand: a point change, a barcode coupon,
 * a credit to a coupon account, or a point-exchange bill. Each handler clears the command's
 * parameters and builds SQL text in a StringBuilder. Placeholder pieces appended by
 * DbUtils.SpellSqlParameter are filled by parameters of the same name, added after the text is
 * finished, and every statement is logged before it runs. Results come back through the out msg
 * string, where empty means success. ProcSetCoupon first resolves a store-scope code, then hands
 * it to CardProcCoupon. ProcPointExchangeBill writes its bill rows and then calls ProcAccount with
 * the same command.
 */
using System;
using System.Collections.Generic;//List<>
using System.Web;//Http
using System.Data;
using System.Data.Common;
using System.Text;//StringBuiider
using System.Net;//HttpWebRequest
using System.IO;//Stream
using System.Security.Cryptography;
using BravaLia.Pub;
using BravaLia.Crm.AppServer;
using Newtonsoft.Json;
using System.ServiceModel;

using System.Configuration;

namespace BravaLia.Crm.AppServer
{
    public partial class PromProc
    {
        #region 积分变动
        /// <summary>
        /// Builds a Crm_UpdateCent_P from the rule's couponMoney and the request, then passes it to
        /// ICrmBLL. msg keeps whatever text the business layer returns and gets a generic failure
        /// text only when the call fails without giving one.
        /// </summary>
        private static void ProcCrmUpdateCent(out string msg, WeiXinOpenCardRuleBillItem giftRule, WeChatChangeAccoutParameters parameter,
                                           DbCommand cmd)
        {
            
            msg = string.Empty;
            cmd.Parameters.Clear();
            Crm_UpdateCent_P param_Update = new Crm_UpdateCent_P();

            // A missing setting reaches Convert.ToInt32 as null and gives 0, so that case falls
            // back to the built-in type below. Text that is not a number throws FormatException
            // here.
            int vipSignType = Convert.ToInt32(ConfigurationManager.AppSettings["VipSignType"]);
            int SellGameByCent = Convert.ToInt32(ConfigurationManager.AppSettings["SellGameByCent"]);
            int GiftByCent = Convert.ToInt32(ConfigurationManager.AppSettings["GiftByCent"]);

            // The bill id is "wx", the two-digit WeChatType, the yyMMdd date and seqJLBH padded to
            // ten digits. For example, WeChatType 3 and seqJLBH 42 give "wx03", then the date,
            // then "0000000042".
            param_Update.billId = "wx" + parameter.WeChatType.ToString().PadLeft(2, '0') + DateTime.Now.ToString("yyMMdd") + parameter.seqJLBH.ToString().PadLeft(10, '0');
            param_Update.vipId = parameter.vipId;
            param_Update.protype = parameter.pointType;
            param_Update.updateCent = giftRule.couponMoney;
            param_Update.storecode = parameter.storeCode;

            // Each WeChatType check below is independent and sets updateType for matching types
            // only. Types 1, 3 and 7 use their configured value when it is positive and the fixed
            // value otherwise. Types 4, 5 and 77 share one value, as do 6 and 14, and 12 and 63.
            // Any other type leaves updateType unassigned here.
            if (parameter.WeChatType == 1)
            {
                if (vipSignType > 0)
                {
                    param_Update.updateType = vipSignType;
                }
                else
                {
                    param_Update.updateType = 72;
                }
            }
            if (parameter.WeChatType == 2)
            {
                param_Update.updateType = 78;
            }
            if (parameter.WeChatType == 3)
            {
                if (SellGameByCent>0)
                {
                    param_Update.updateType = SellGameByCent;
                }
                else
                {
                    param_Update.updateType = 74;
                }
               
            }
            if (parameter.WeChatType == 4 || parameter.WeChatType == 5)
            {
                param_Update.updateType = 77;
            }
            if (parameter.WeChatType == 6 || parameter.WeChatType == 14)
            {
                param_Update.updateType = 71;
            }
            if (parameter.WeChatType == 7)
            {
                if (GiftByCent>0)
                {
                    param_Update.updateType = GiftByCent;
                }
                else
                {
                    param_Update.updateType = 70;
                }
                
            }
            if (parameter.WeChatType == 10)
            {
                param_Update.updateType = 76;
            }
            if (parameter.WeChatType == 11)
            {
                param_Update.updateType = 75;
            }
            if (parameter.WeChatType == 12)
            {
                param_Update.updateType = 63;
            }
            //**积分兑换 积分兑换积分的交易方式为63**//
            if (parameter.WeChatType == 63)
            { 
                param_Update.updateType = 63;
            }
            //积分返利10级分佣 类型
            if (parameter.WeChatType == 77)
            {
                param_Update.updateType = 77;
            }
            
            param_Update.brief = parameter.note;


            // A positive jflxid routes the change to UpdateVipCentMSD. Otherwise UpdateVipCent is
            // used. Both fill msg through their out parameter.
            if (param_Update.jflxid > 0)
            {
                ICrmBLL iCrm = new ICrmBLL();
                if ((!iCrm.UpdateVipCentMSD(param_Update, out msg)) && string.IsNullOrEmpty(msg))
                {
                    msg = "crm积分增减变动失败!";
                }
            }
            else
            {
                ICrmBLL iCrm = new ICrmBLL();
                if ((!iCrm.UpdateVipCent(param_Update, out msg))&& string.IsNullOrEmpty(msg))
                {
                    msg = "crm积分增减变动失败!";
                }
            }
        }
        #endregion
        #region 条码优惠券
        /// <summary>
        /// Issues one barcode coupon for giftRule.giftId, looked up as a BMQID. It writes the
        /// YHQCODE row, an optional YHQCODE_JEZH balance row and a YHQCODE_CLJL issue record, in
        /// that order, all on the caller's command.
        /// </summary>
        public static void ProcSetCodeCoupon(out string msg, WeiXinOpenCardRuleBillItem giftRule, WeChatChangeAccoutParameters parameter,
                                           DbCommand cmd)
        {
            msg = string.Empty;
            StringBuilder builder = new StringBuilder();
            DbDataReader rdr = null;
            cmd.Parameters.Clear();
            WeChatCodeCoupon coupon = null;

            #region 优惠券定义
            builder.Length = 0;
            // Column order matters to the reads below: 2 is the code length, 3 and 4 are the
            // prefix and suffix, 5 is YHQID, 6 is the issue-rule id and 7 is the balance flag.
            // Column 1 is selected but not read.
            builder.Append("select a.YHQMC,a.ISCODED,a.CODELEN,a.CODEPRE,a.CODESUF,a.YHQID,B.BMQFFGZID,B.BJ_JEZH from YHQDEF a,BMQDEF b ");
            builder.Append(" where a.YHQID = b.YHQID and b.BMQID= ").Append(giftRule.giftId);
            cmd.CommandText = builder.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            rdr = cmd.ExecuteReader();
            // Only the first matching row is used. Amount and validity dates come from the gift
            // rule, not from the definition row.
            if (rdr.Read())
            {
                coupon = new WeChatCodeCoupon();
                coupon.CouponType = DbUtils.GetInt(rdr, 5);
                coupon.CouponTypeName = DbUtils.GetString(rdr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
                coupon.CodeLength = DbUtils.GetInt(rdr, 2);
                coupon.CodePrefix = DbUtils.GetString(rdr, 3);
                coupon.CodeSuffix = DbUtils.GetString(rdr, 4);
                coupon.Balance = giftRule.couponMoney;
                coupon.useBeginDate = giftRule.couponBeginDate.Date;
                coupon.useEndDate = giftRule.couponValidDate.Date;
                coupon.bmqffgzid = DbUtils.GetInt(rdr, 6);
                coupon.bj_jezh = DbUtils.GetInt(rdr, 7);
            }
            // The reader is closed before any other statement runs on the same command and
            // connection.
            rdr.Close();
            cmd.Parameters.Clear();
            // No definition row for this giftId ends the method here, before a sequence number is
            // taken or any row is written.
            if (coupon == null)
            {
                msg = "规则设置有误";
                return;
            }
            #endregion           
            //生成代金券
            int seqNum = SeqGenerator.GetSeqYHQCODE("CRMDB", 1);
            byte[] randomBytes = new byte[4];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(randomBytes);
            }
            // The four random bytes are reduced to a value from 0 to 98, which is printed as the
            // final two digits before the suffix.
            int randomPart = (int)(BitConverter.ToUInt32(randomBytes, 0) % 99);
            // The two characters reserved for the random part come off the configured length, with
            // a floor of six digits for the sequence. Example: CodeLength 16, prefix "AB" and an
            // empty suffix give padLen 16 - 2 - 0 - 2 = 12.
            int padLen = coupon.CodeLength - coupon.CodePrefix.Length - coupon.CodeSuffix.Length - 2;
            if (padLen < 6) padLen = 6;
            // Continuing the example, seqNum 345 and randomPart 7 give "AB" + "000000000345" +
            // "07" = 16 characters. A seqNum with more digits than padLen is printed in full, so
            // the code then comes out longer than CodeLength.
            string strCode = string.Format("{0}{1:D" + padLen.ToString() + "}{2:D2}{3}",
                    coupon.CodePrefix, seqNum, randomPart, coupon.CodeSuffix);
            coupon.codes.Add(strCode);

            #region 优惠券发放处理
            if (coupon.codes != null)
            {
                builder.Length = 0;

                // STATUS is written as the literal 1. BMQFFDH takes giftRule.billId, while the
                // issue record further down takes parameter.billId.
                builder.Append("insert into YHQCODE(YHQCODE,YHQID,YHQMZ,BEGINDATE,ENDDATE,CXID,MDID_FQ,FQSJ,STATUS,HYID,BMQID,BMQFFDH,BMQFFGZID,UNIONID) ");
                builder.Append("  values('").Append(coupon.codes[0]);
                builder.Append("',").Append(coupon.CouponType);
                builder.Append(",").Append(coupon.Balance.ToString("f2"));
                // The placeholders for BEGINDATE, ENDDATE, FQSJ and UNIONID are filled by the four
                // parameters added just before ExecuteNonQuery. Names and order have to stay in
                // step with those calls.
                DbUtils.SpellSqlParameter(cmd.Connection, builder, ",", "BEGINDATE", "");
                DbUtils.SpellSqlParameter(cmd.Connection, builder, ",", "ENDDATE", "");
                builder.Append(",").Append(giftRule.promId);
                builder.Append(",").Append(parameter.storeId);
                DbUtils.SpellSqlParameter(cmd.Connection, builder, ",", "FQSJ", "");
                builder.Append(",1");
                builder.Append(",").Append(parameter.vipId);
                builder.Append(",").Append(giftRule.giftId);
                builder.Append(",").Append(giftRule.billId);
                builder.Append(",").Append(coupon.bmqffgzid);
                DbUtils.SpellSqlParameter(cmd.Connection, builder, ",", "UNIONID", "");
                builder.Append(")");
                cmd.CommandText = builder.ToString();

                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "BEGINDATE", coupon.useBeginDate);
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "ENDDATE", coupon.useEndDate);
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "FQSJ", parameter.serverTime);
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", parameter.unionid);
                // When no row is inserted, msg records the SQL text, but the method still goes on
                // to write the balance and issue records.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    msg = cmd.CommandText + "失败";
                }
                cmd.Parameters.Clear();
                // When the definition's balance flag is 1, the code also gets a YHQCODE_JEZH row
                // with YE set to the full amount and JYDJJE set to 0. After that,
                // EncryptBalanceOfCodeCoupon is called for the same code.
                if (coupon.bj_jezh == 1)
                {
                    builder.Length = 0;
                    builder.Append("insert into YHQCODE_JEZH(YHQCODE,YE,JYDJJE) ");
                    builder.Append("  values('").Append(coupon.codes[0]);
                    builder.Append("',").Append(coupon.Balance.ToString("f2"));
                    builder.Append(",").Append(0);
                    builder.Append(")");
                    cmd.CommandText = builder.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();

                    // The out argument replaces this starting value with whatever
                    // EncryptBalanceOfCodeCoupon returns.
                    double initialBalanceOfCodeCoupon = coupon.Balance;
                    WeChatCodeCouponProc.EncryptBalanceOfCodeCoupon(cmd, builder, coupon.codes[0], parameter.serverTime, out initialBalanceOfCodeCoupon);
                }
            }
            #endregion

            #region 优惠券发放记录处理
            // The issue record takes its own JYBH from the YHQCODE_CLJL sequence, separate from
            // the coupon-code sequence used above.
            int jyid = SeqGenerator.GetSeq("CRMDB", "YHQCODE_CLJL", 1);

            builder.Length = 0;
            cmd.Parameters.Clear();
            // CLLX stores the WeChatType. The amount appears three times, as JFJE, YHQMZ and YE,
            // while DFJE, JYID and LMSHID are literal zeros. BJ_JEZH repeats the definition's
            // balance flag.
            builder.Append("insert into YHQCODE_CLJL(JYBH,CLLX,CLSJ,MDID,SKYDM,YHQCODE,JFJE,DFJE,ZY,YHQMZ,JZRQ,JYID,LMSHID,BMQID,JLBH,YE,BJ_JEZH)");
            builder.Append("values(").Append(jyid);
            builder.Append(",").Append(parameter.WeChatType);
            DbUtils.SpellSqlParameter(cmd.Connection, builder, ",", "CLSJ", "");
            builder.Append(",").Append(parameter.storeId);
            DbUtils.SpellSqlParameter(cmd.Connection, builder, ",", "SKYDM", "");
            builder.Append(",'").Append(coupon.codes[0]).Append("'");
            builder.Append(",").Append(coupon.Balance.ToString("f2"));
            builder.Append(",0");
            DbUtils.SpellSqlParameter(cmd.Connection, builder, ",", "ZY", "");
            builder.Append(",").Append(coupon.Balance.ToString("f2"));
            DbUtils.SpellSqlParameter(cmd.Connection, builder, ",", "JZRQ", "");
            builder.Append(",0");
            builder.Append(",0");
            builder.Append(",").Append(giftRule.giftId);
            builder.Append(",").Append(parameter.billId);
            builder.Append(",").Append(coupon.Balance.ToString("f2"));
            if (coupon.bj_jezh == 1) builder.Append(",1"); else builder.Append(",0");
            builder.Append(")");

            cmd.CommandText = builder.ToString();

            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            // SKYDM is always bound to an empty string, and JZRQ uses only the date part of the
            // server time.
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "CLSJ", parameter.serverTime);
            DbUtils.AddStrInputParameterAndValue(cmd, 10, "SKYDM", "");
            DbUtils.AddStrInputParameterAndValue(cmd, 40, "ZY", parameter.note, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "JZRQ", parameter.serverTime.Date);
            // A failed insert here replaces any earlier msg with this statement's text.
            if (cmd.ExecuteNonQuery() == 0)
            {
                msg = cmd.CommandText + "失败";
            }
            #endregion
        }
        #endregion

        #region 发放优惠券
        //发放优惠券 
        public static void ProcSetCoupon(out string msg, WeiXinOpenCardRuleBillItem giftRule, WeChatChangeAccoutParameters parameter,
                                          DbCommand cmd)
        {
            // The three store codes start empty so that a store with no MDDY or scope row still
            // reaches the switch below.
            msg = string.Empty;

            string thisStoreOrGroupBranch = "";
            string payStoreOrGroupBranch = "";
            string payStoreScope = "";
            StringBuilder builder = new StringBuilder();
            DbDataReader rdr = null;
            cmd.Parameters.Clear();
            #region 发放时，要知道各种代码
            builder.Length = 0;
            // SHDM and MDDM for the request's store are the candidates for the "current store" and
            // "issuing store" cases.
            builder.Append(" select SHDM,MDDM from MDDY where MDID=").Append(parameter.storeId);
            cmd.CommandText = builder.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            rdr = cmd.ExecuteReader();
            if (rdr.Read())
            {
                thisStoreOrGroupBranch = DbUtils.GetString(rdr, 0);
                payStoreOrGroupBranch = DbUtils.GetString(rdr, 1);
            }
            rdr.Close();
            cmd.Parameters.Clear();
            builder.Length = 0;
            // Only the first custom-scope code linked to the store is kept.
            builder.Append("select a.MDFWDM from MDFWDM_DEF a,MDFWDM_DEF_MD b where a.MDFWDM = b.MDFWDM and b.MDID = ").Append(parameter.storeId);
            cmd.CommandText = builder.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            rdr = cmd.ExecuteReader();
            if (rdr.Read())
            {
                payStoreScope = DbUtils.GetString(rdr, 0);
            }
            rdr.Close();
            string spellStoreScope = string.Empty;
            #endregion

            #region 从优惠券定义表获取相应的适用范围
            //先获取优惠券定义表相应的使用门店范围信息
            builder.Length = 0;
            // Here giftRule.giftId is matched against YHQID, unlike the BMQID lookup in
            // ProcSetCodeCoupon.
            builder.Append("select FS_YQMDFW from YHQDEF");
            builder.Append("  where YHQID = ").Append(giftRule.giftId);
            cmd.CommandText = builder.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            rdr = cmd.ExecuteReader();
            if (rdr.Read())
            {
                // The definition's scope mode picks which code, if any, keys the coupon account.
                // Mode 1, any other value, or no definition row all leave the scope empty.
                switch (DbUtils.GetInt(rdr, 0))
                {
                    case 1://1--所有分店及配送中心
                        spellStoreScope = string.Empty;
                        break;
                    case 2://2--当前门店
                        spellStoreScope = thisStoreOrGroupBranch;
                        break;
                    case 3://3--发卡门店
                        spellStoreScope = payStoreOrGroupBranch;
                        break;
                    case 4://4--自定义
                        // Mode 4 with no custom code for the store stops here with an error, so no
                        // account or history row is written.
                        if (payStoreScope == "")
                        {
                            msg = "自定义使用范围代码有误";
                            return;
                        }
                        spellStoreScope = payStoreScope;
                        break;

                }
            }
            rdr.Close();
            #endregion

            // CardProcCoupon sets msg anew, so this method's result is whatever that call returns.
            CardProcCoupon(out msg, spellStoreScope, giftRule, parameter, cmd);
        }
        /// <summary>
        /// Credits giftRule.couponMoney to the member's coupon account, keyed by member, coupon id,
        /// expiry date and scope code, then records the movement. An empty scope is stored and
        /// matched as a single space.
        /// </summary>
        private static void CardProcCoupon(out string msg, string payStoreScope, WeiXinOpenCardRuleBillItem giftRule, WeChatChangeAccoutParameters parameter,
                                           DbCommand cmd)
        {
            msg = string.Empty;
            StringBuilder builder = new StringBuilder();


            #region 优惠券账户处理  未处理优惠券范围，处理按优惠券范围区分优惠券
            cmd.Parameters.Clear();
            builder.Length = 0;
            // The update adds the amount rounded to two places. Example: an existing JE of 30.00
            // and couponMoney 20 give JE 50.00.
            builder.Append("update HYK_YHQZH set JE = round(JE + ").Append(giftRule.couponMoney.ToString("f2")).Append(",2)");
            builder.Append(" where HYID = ").Append(parameter.vipId);
            builder.Append("   and YHQID = ").Append(giftRule.giftId);
            DbUtils.SpellSqlParameter(cmd.Connection, builder, " and ", "JSRQ", "=");
            if (payStoreScope.Length == 0) builder.Append("   and MDFWDM = ' '"); else builder.Append("   and MDFWDM = '").Append(payStoreScope).Append("'");

            cmd.CommandText = builder.ToString();

            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", giftRule.couponValidDate.Date);
            // When no account row matches, a new one is inserted with JE set to the amount, JYDJJE
            // set to 0 and CXID set to 0. Together with the update, this gives one row per key.
            if (cmd.ExecuteNonQuery() == 0)
            {
                cmd.Parameters.Clear();
                builder.Length = 0;

                builder.Append("insert into HYK_YHQZH(HYID,YHQID,JSRQ,MDFWDM,JYDJJE,JE,CXID) ");
                builder.Append("  values(").Append(parameter.vipId);
                builder.Append(",").Append(giftRule.giftId);
                DbUtils.SpellSqlParameter(cmd.Connection, builder, ",", "JSRQ", "");
                if (payStoreScope.Length == 0) builder.Append(",' '"); else builder.Append(",'").Append(payStoreScope).Append("'");
                builder.Append(",0,").Append(giftRule.couponMoney.ToString("f2"));
                builder.Append(",0");
                builder.Append(")");

                cmd.CommandText = builder.ToString();

                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", giftRule.couponValidDate.Date);
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
            }

            // The balance used in the history row is JE plus JYDJJE of the CXID 0 account row. In
            // the example, JE 50.00 and JYDJJE 10.00 give 60.00. When no such row is read, it
            // stays 0.
            double sumCoupon = 0;
            cmd.Parameters.Clear();
            builder.Length = 0;
            builder.Append("select JE, JYDJJE from HYK_YHQZH ");
            builder.Append("where YHQID = ").Append(giftRule.giftId);
            builder.Append("  and HYID = ").Append(parameter.vipId);
            DbUtils.SpellSqlParameter(cmd.Connection, builder, " and ", "JSRQ", "=");
            if (payStoreScope.Length == 0) builder.Append("   and MDFWDM = ' '"); else builder.Append("   and MDFWDM = '").Append(payStoreScope).Append("'");
            builder.Append(" and CXID = 0 ");

            cmd.CommandText = builder.ToString();

            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", giftRule.couponValidDate.Date);
            DbDataReader rdr = cmd.ExecuteReader();
            if (rdr.Read()) sumCoupon = DbUtils.GetDouble(rdr, 0) + DbUtils.GetDouble(rdr, 1);
            rdr.Close();
            cmd.Parameters.Clear();
            #endregion

            #region 代金券收支明细
            builder.Length = 0;

            // JYBH and CODE are added to the column list under the same tests that add their
            // values further down, so columns and values stay aligned.
            builder.Append("insert into HYK_YHQCLJL(HYID,CLSJ,JZRQ,CLLX,YHQID,JSRQ,MDFWDM,JLBH,MDID,SKTNO,ZY,JFJE,DFJE,YE,BJ_WX");
            if (parameter.seq > 0) builder.Append(",JYBH");
            if (parameter.code.Length > 0) builder.Append(",CODE");
            builder.Append(",CXID");
            builder.Append(")");
            // CLSJ holds the full server time, and JZRQ and JSRQ hold dates only.
            builder.Append("  values(").Append(parameter.vipId);
            DbUtils.SpellSqlParameter(cmd.Connection, builder, ",", "CLSJ", "");
            DbUtils.SpellSqlParameter(cmd.Connection, builder, ",", "JZRQ", "");
            //***发微信优惠券的处理为6，其他为null，此API的处理为1***
            builder.Append(",1");
            builder.Append(",").Append(giftRule.giftId);
            DbUtils.SpellSqlParameter(cmd.Connection, builder, ",", "JSRQ", "");
            if (payStoreScope.Length == 0) builder.Append(",' '"); else builder.Append(",'").Append(payStoreScope).Append("'");
            //***发微信优惠券的处理单据号为9999999999，其他为null，此API的处理为parameter.billId***
            builder.Append(",").Append(parameter.billId);

            builder.Append(",").Append(parameter.storeId);
            builder.Append(",'").Append("WX").Append("'");
            DbUtils.SpellSqlParameter(cmd.Connection, builder, ",", "ZY", "");
            builder.Append(",").Append(giftRule.couponMoney);
            builder.Append(",0");
            builder.Append(",").Append(sumCoupon.ToString("f2"));
            // BJ_WX stores the request's WeChatType. JFJE takes the raw couponMoney, and DFJE is
            // 0.
            builder.Append(",").Append(parameter.WeChatType);
            //***无序列号、CODE时，此参数可不传***
            if (parameter.seq > 0) builder.Append(",").Append(parameter.seq);
            //***无序列号、卡号时，此参数可不传***
            if (parameter.code.Length > 0) DbUtils.SpellSqlParameter(cmd.Connection, builder, ",", "CODE", "");
            builder.Append(",0");
            builder.Append(")");

            cmd.CommandText = builder.ToString();

            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            // The parameters are cleared after the text is built and before they are added, so
            // each placeholder gets exactly one value.
            cmd.Parameters.Clear();
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "CLSJ", parameter.serverTime);
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "JZRQ", parameter.serverTime.Date);
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", giftRule.couponValidDate.Date);
            DbUtils.AddStrInputParameterAndValue(cmd, 40, "ZY", parameter.note, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
            if (parameter.code.Length > 0) DbUtils.AddStrInputParameterAndValue(cmd, 100, "CODE", parameter.code);
            cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            #endregion
        }


        //积分兑消费券
        private static void ProcPointExchangeBill(out string msg, WeiXinOpenCardRuleBillItem giftRule, WeChatChangeAccoutParameters parameter,
                                           DbCommand cmd)
        {
            // Writes a point-change bill numbered parameter.seqJLBH for couponMoney, then calls
            // ProcAccount with the same amount. msg is taken from that call.
            msg = string.Empty;
            StringBuilder builder = new StringBuilder();
            cmd.Parameters.Clear();
            #region 生成积分兑换流水单
            builder.Length = 0;
            // The column set depends on projectVersion. Positive versions store the change, the
            // member's previous WCLJF, HYID and XFJE on the header. Other versions store four flag
            // columns set to 1.
            builder.Append(" insert into HYK_JFBDD(JLBH,CZDD,ZY,DJR,DJRMC,DJSJ,ZXR,ZXRMC,ZXRQ");
            if (CrmAppServerPlatform.Config.projectVersion > 0) builder.Append(" ,TZJF,WCLJF_OLD,HYID,XFJE");
            else builder.Append(" ,BJ_CLWCLJF,BJ_CLBQJF,BJ_CLBNLJJF,BJ_CLLJJF");
            builder.Append(")");
            // With a positive projectVersion, the header is an INSERT ... SELECT from HYK_JFZH, so
            // a member without a HYK_JFZH row gets no header row. Otherwise the header uses a
            // VALUES list.
            if (CrmAppServerPlatform.Config.projectVersion > 0) builder.Append(" select ").Append(parameter.seqJLBH);
            else builder.Append(" values (").Append(parameter.seqJLBH);
            builder.Append(" ,'").Append(CrmAppServerPlatform.Config.location).Append("'");
            DbUtils.SpellSqlParameter(cmd.Connection, builder, ",", "ZY", "");
            builder.Append(" ,").Append(CrmAppServerPlatform.Config.userid);
            DbUtils.SpellSqlParameter(cmd.Connection, builder, ",", "DJRMC", "");
            DbUtils.SpellSqlParameter(cmd.Connection, builder, ",", "DJSJ", "");
            builder.Append(" ,").Append(CrmAppServerPlatform.Config.userid);
            DbUtils.SpellSqlParameter(cmd.Connection, builder, ",", "ZXRMC", "");
            DbUtils.SpellSqlParameter(cmd.Connection, builder, ",", "ZXRQ", "");
            // The amount goes to TZJF, and WCLJF is read from the member's point account as the
            // previous value.
            if (CrmAppServerPlatform.Config.projectVersion > 0)
            {
                builder.Append(" ,").Append(giftRule.couponMoney);
                builder.Append(" ,WCLJF");
                builder.Append(" ,").Append(parameter.vipId);
                builder.Append(" ,0");
                builder.Append(" from HYK_JFZH where HYID=").Append(parameter.vipId);
            }
            else builder.Append(" ,1,1,1,1)");

            cmd.CommandText = builder.ToString();

            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbUtils.AddStrInputParameterAndValue(cmd, 40, "ZY", parameter.note, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
            DbUtils.AddStrInputParameterAndValue(cmd, 40, "DJRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", parameter.serverTime);
            DbUtils.AddStrInputParameterAndValue(cmd, 40, "ZXRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "ZXRQ", parameter.serverTime.Date);
            // The header parameters ZY, DJRMC, DJSJ, ZXRMC and ZXRQ are bound just above. DJSJ
            // keeps the full server time, while ZXRQ keeps only the date.
            cmd.ExecuteNonQuery();

            // The item row is written only when projectVersion is exactly 0. It copies the current
            // WCLJF and the change amount from HYK_JFZH under the same JLBH as the header.
            if (CrmAppServerPlatform.Config.projectVersion == 0)
            {
                cmd.Parameters.Clear();
                builder.Length = 0;
                builder.Append(" insert into HYK_JFBDDITEM (JLBH,HYID,HYK_NO,HYKTYPE,WCLJF_OLD,TZJF)");
                builder.Append(" select ").Append(parameter.seqJLBH);
                builder.Append(" ,").Append(parameter.vipId);
                DbUtils.SpellSqlParameter(cmd.Connection, builder, " ,", "HYK_NO", "");
                builder.Append(" ,").Append(parameter.vipType);
                builder.Append(" ,WCLJF");
                builder.Append(" ,").Append(giftRule.couponMoney);
                builder.Append(" from HYK_JFZH where HYID=").Append(parameter.vipId);
                cmd.CommandText = builder.ToString();

                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "HYK_NO", parameter.cardCode);
                cmd.ExecuteNonQuery();
            }
            #endregion
            // The bill rows are already on the command's connection when ProcAccount runs, and its
            // msg becomes this method's result.
            ProcAccount(out msg, giftRule.couponMoney, parameter, cmd);
            return;
        }
        #endregion
    }
}
