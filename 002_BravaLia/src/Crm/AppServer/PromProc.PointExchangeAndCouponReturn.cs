/*
 * Prices a WeChat points-for-coupon exchange against its rule and limits, posts a coupon refund
 * either by direct SQL on the coupon account or through the CRM gift routine, and checks the issue
 * limits for code coupons. Each method works on a command supplied by the caller. It clears the
 * command's parameters, builds SQL text in a StringBuilder, logs the text with
 * CrmPubUtils.WriteDataSQLLog, binds any date or string parameters by the names spelled into the
 * text, and then executes. Failure is reported by returning false with the out msg set, usually to
 * a prompt stored on the rule. Success leaves msg empty.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;

using static BravaLia.Crm.AppServer.CrmAppServerPlatform;

using BravaLia.Crm.AppRule;
using BravaLia.Pub;

namespace BravaLia.Crm.AppServer
{
    public partial class PromProc
    {
        /// <summary>
        /// Reads the active exchange rule and checks the overall and per-member totals of points
        /// already exchanged. It then turns Point into a coupon amount using the method chosen by
        /// rule.iJSFS, and rechecks both limits with this exchange included. Coupon is filled
        /// before that recheck, so it can be non-null even when the method returns false.
        /// </summary>
        public static bool WeChatGetPromPointExchangeBill(out string msg, out WeChatCouponByCent Coupon, DbCommand cmd, int vipType, double Point, DateTime serverTime, int billId, int vipId, string m_authId)
        {          
            DbConnection Conn;
            // This connection is used only so SpellSqlParameter can write placeholders in the
            // provider's syntax. All queries run on cmd.
            Conn = DbConnManager.GetDbConnection("CRMDB");
            msg = string.Empty;
            Coupon = null;
            WeChatGiftCouponRule rule = null;
            StringBuilder sbSql = new StringBuilder();
            DbDataReader r = null;
            double iJFXX = 0;      //单个会员限制的积分数
            string sPromptOfAllLimit = "";//所有会员限制促销结束提示信息
            double iLimitAll = 0;  //所有会员会员限制的促销次数
            string sPromptOfEveryDayLimit = "";//单个会员限制促销结束提示信息
    
            cmd.Parameters.Clear();
            sbSql.Length = 0;
            // The reads below take columns by ordinal, so this column order must stay in step with
            // them. Ordinals 14/15 give the per-member point limit and its prompt, and 16/17 give
            // the overall limit and its prompt.
            sbSql.Append(" select A.JLBH,A.CLFS,A.BJ_KCDYJF,A.HYKTYPE,A.YHQFS,A.YHQID,A.SYJSRQ,A.SYDAY,B.YHQMC,A.GXSHDM,A.JSFS,A.JSFZ,A.DHBL,A.FLFWFS,A.XZCS_HY_JF,A.XZCS_HY_TS,A.XZCS_JF,A.XZCS_TS,A.JFCLFS");
            sbSql.Append("  from  WX_JFFLGZ A,YHQDEF B");
            sbSql.Append(" where A.YHQID = B.YHQID ");
            sbSql.Append(" and A.KSRQ<=");
            DbUtils.SpellSqlParameter(Conn, sbSql, "", "KSRQ", "");
            sbSql.Append(" and A.JSRQ>=");
            DbUtils.SpellSqlParameter(Conn, sbSql, "", "JSRQ", "");
            sbSql.Append(" and  A.STATUS=2  and A.JLBH=").Append(billId);
            cmd.CommandText = sbSql.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            // The values are bound after CommandText is set. Their names must match the KSRQ/JSRQ
            // placeholders spelled above, and both take serverTime, so only rules whose date range
            // covers it are found.
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "KSRQ", serverTime);
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", serverTime);
            r = cmd.ExecuteReader();
            // Only the first row is read. The rule is selected by its JLBH together with STATUS=2.
            if (r.Read()) //rule found
            {
                rule = new WeChatGiftCouponRule();
                rule.billId = DbUtils.GetInt(r, 0);
                rule.iCLFS = DbUtils.GetInt(r, 1);
                rule.iKCSYJF = DbUtils.GetInt(r, 2);
                rule.vipType = DbUtils.GetInt(r, 3);
                rule.iYHQFS = DbUtils.GetInt(r, 4);
                rule.CouponId = DbUtils.GetInt(r, 5);
                rule.CouponVaildDate = DbUtils.GetDateTime(r, 6);
                rule.iYHQDAY = DbUtils.GetInt(r, 7);
                rule.CouponName = DbUtils.GetString(r, 8, Config.DbCharSetIsNotChinese, 60);
                rule.sGxshdm = DbUtils.GetString(r, 9, Config.DbCharSetIsNotChinese, 60);
                rule.iJSFS = DbUtils.GetInt(r, 10);
                rule.fJSFZ = DbUtils.GetDouble(r, 11);
                rule.fDHBL = DbUtils.GetDouble(r, 12);
                rule.iFLFWFS = DbUtils.GetInt(r, 13);
                // The limits are read with GetInt and stored in doubles, so any fractional part in
                // the column is not kept.
                iJFXX = DbUtils.GetInt(r, 14);
                sPromptOfEveryDayLimit = DbUtils.GetString(r, 15, Config.DbCharSetIsNotChinese, 60);
                iLimitAll = DbUtils.GetInt(r, 16);
                sPromptOfAllLimit = DbUtils.GetString(r, 17, Config.DbCharSetIsNotChinese, 60);
                rule.iJFCLFS = DbUtils.GetInt(r, 18);
            }
            r.Close();
            // A null rule means no approved rule with this bill number is in date at serverTime.
            if (rule == null)
            {
                msg = "没有可以参加的返利活动！";
                return false;
            }
            DateTime tDt1 = serverTime.Date;
            DateTime tDt2 = serverTime.Date.AddDays(1);
            double iLimitUse = 0;  //所有会员已兑换积分数
            cmd.Parameters.Clear();
            sbSql.Length = 0;
            // This sums all points exchanged under this rule, with no date or member filter, for
            // the overall-limit check.
            sbSql.Append(" select sum(DHJF)");
            sbSql.Append("  from  WX_JFFLJL ");
            sbSql.Append(" where  GZJLBH=").Append(billId);
            cmd.CommandText = sbSql.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            r = cmd.ExecuteReader();
            if (r.Read())
            {
                iLimitUse = DbUtils.GetDouble(r, 0);
            }
            r.Close();
            // Rejects once the total used has reached the limit. For example, a limit of 1000 with
            // 1000 already used fails here. A limit of 0 fails whenever the used total is 0 or
            // more.
            if (iLimitAll <= iLimitUse)
            { 
                msg = sPromptOfAllLimit;;
                return false;
            }
            double iUse = 0;  //该会员已兑换积分
            cmd.Parameters.Clear();
            sbSql.Length = 0;
            // This is the same sum, narrowed to this member by HYID, for the per-member limit.
            sbSql.Append(" select sum(DHJF)");
            sbSql.Append("  from  WX_JFFLJL ");
            sbSql.Append(" where  GZJLBH=").Append(billId);           
            sbSql.Append(" and   HYID=").Append(vipId);
                 
            cmd.CommandText = sbSql.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            r = cmd.ExecuteReader();
            if (r.Read())
            {
                iUse = DbUtils.GetDouble(r, 0);
            }
            r.Close();
            if (iJFXX <= iUse)
            {
                msg = sPromptOfEveryDayLimit;
                return false;
            }
            // Point2 holds the points not yet converted into coupon value. Coupon2 accumulates the
            // amount.
            double Point2 = Point;
            double JFXX = 0, JFSX = 0, FL = 0, JF = 0, Coupon2 = 0;
            // With iJSFS 0 the amount comes from the tier rows in WX_JFFLGZITEM, and iCLFS picks
            // how those tiers are applied.
            if (rule.iJSFS == 0)
            {
                switch (rule.iCLFS)
                {
                    case 1:  //分段
                        cmd.Parameters.Clear();
                        sbSql.Length = 0;
                        // Rows whose lower bound is at most Point, in ascending order. FLJE is the
                        // value of a full band, (JFSX-JFXX)*FLBL rounded to 2 places.
                        sbSql.Append(" select JFXX,JFSX,FLBL,ROUND((JFSX-JFXX)*FLBL,2) FLJE from WX_JFFLGZITEM");
                        sbSql.Append(" where JLBH=").Append(rule.billId).Append(" and JFXX<=").Append(Point).Append(" order by JFXX ASC ");
                        cmd.CommandText = sbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        r = cmd.ExecuteReader();
                        while (r.Read())
                        {
                            JFXX = DbUtils.GetDouble(r, 0);
                            JFSX = DbUtils.GetDouble(r, 1);
                            FL = DbUtils.GetDouble(r, 2);
                            JF = DbUtils.GetDouble(r, 3);
                            // Because of the break below, each row consumes at most one band while
                            // points remain. Trace with Point 250 and rows (0,100,0.1,FLJE 10) and
                            // (100,200,0.2,FLJE 20): the first row gives Coupon2 10 and Point2
                            // 150, and the second gives Coupon2 30 and Point2 50.
                            while (Point2 > 0 && Point2 >= (JFSX - JFXX))
                            {
                                if (Coupon2 == 0)
                                {
                                    Coupon2 = Coupon2 + JFXX * FL + JF;
                                    Point2 = Point2 - JFSX;
                                }
                                else
                                {
                                    Coupon2 = Coupon2 + JF;
                                    Point2 = Point2 - (JFSX - JFXX);

                                }
                                if (Point2 > 0)
                                {
                                    break;
                                }
                            }
                        }
                        // The points left after the last row are paid at that row's rate. In the
                        // trace, 50*0.2 brings the total to 40. With no rows, FL stays 0 and the
                        // amount stays 0.
                        Coupon2 = Coupon2 + Point2 * FL;
                        Point2 = 0;
                        r.Close();
                        break;
                    case 2://单段
                        cmd.Parameters.Clear();
                        sbSql.Length = 0;
                        // Single band. The highest tier whose lower bound is at most Point pays
                        // ROUND(Point*FLBL,2) on the whole Point. For example, 250 points at 0.2
                        // gives 50.
                        sbSql.Append(" select JFXX,JFSX,FLBL,ROUND(").Append(Point).Append("*FLBL,2) FLJE from WX_JFFLGZITEM");
                        sbSql.Append(" where JLBH=").Append(rule.billId).Append(" and JFXX<=").Append(Point).Append(" order by JFXX desc ");
                        cmd.CommandText = sbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        r = cmd.ExecuteReader();
                        if (r.Read())
                        {
                            JFXX = DbUtils.GetDouble(r, 0);
                            JFSX = DbUtils.GetDouble(r, 1);
                            FL = DbUtils.GetDouble(r, 2);
                            JF = DbUtils.GetDouble(r, 3);
                            Coupon2 = JF;
                            Point2 = 0;
                        }
                        r.Close();
                        break;
                    case 3://累加
                        cmd.Parameters.Clear();
                        sbSql.Length = 0;
                        // Rows are read in descending order. Each row takes away its lower bound
                        // JFXX as many times as it fits, paying JFXX*FL each time. A row with JFXX
                        // 0 converts all remaining points at its rate.
                        sbSql.Append(" select JFXX,JFSX,FLBL,ROUND((JFSX-JFXX)*FLBL,2) FLJE from WX_JFFLGZITEM");
                        sbSql.Append(" where JLBH=").Append(rule.billId).Append(" and JFXX<=").Append(Point).Append(" order by JFXX desc  ");
                        cmd.CommandText = sbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        r = cmd.ExecuteReader();
                        while (r.Read())
                        {
                            JFXX = DbUtils.GetDouble(r, 0);
                            JFSX = DbUtils.GetDouble(r, 1);
                            FL = DbUtils.GetDouble(r, 2);
                            JF = DbUtils.GetDouble(r, 3);
                            // Trace with Point 250 and rows JFXX 100 at 0.2, then JFXX 0 at 0.1.
                            // Two passes of the first row give 40 and leave 50. The zero row then
                            // adds 5, for a total of 45. Rows with a negative JFXX are skipped,
                            // and without a zero row any remainder stays in Point2.
                            while (Point2 >= JFXX && Point2 > 0 && JFXX >= 0)
                            {
                                if (JFXX <= 0)
                                {
                                    Coupon2 = Coupon2 + FL * Point2;
                                    Point2 = 0;
                                    break;
                                }
                                Coupon2 = Coupon2 + JFXX * FL;
                                Point2 = Point2 - JFXX;
                            }
                        }
                        r.Close();
                        break;
                    default:
                        // Coupon2 stays 0 here, so the method still ends in the zero-amount
                        // branch, and that branch replaces this msg.
                        msg = "没有有效的积分处理方法";
                        break;
                }
            }
            else if (rule.iJSFS == 1)
            {
                // Only whole multiples of fJSFZ are converted. For example, Point 250 with fJSFZ
                // 100 and fDHBL 0.05 leaves Point2 50 and gives Coupon2 200*0.05 = 10.
                Point2 = Point - Math.Floor(Point / rule.fJSFZ) * rule.fJSFZ;
                Coupon2 = Math.Floor(Point / rule.fJSFZ) * rule.fJSFZ * rule.fDHBL;
            }
            else if (rule.iJSFS == 2)
            {
                cmd.Parameters.Clear();
                sbSql.Length = 0;
                sbSql.Append(" select DHJF,DHJE from WX_JFFLGZITEM_FZ");
                // Picks the largest fixed exchange amount DHJF that is at most Point. With rows of
                // 100 and 200 and Point 250, the 200 row applies, its DHJE is the amount, and
                // Point2 is 50. With no row, the amount is 0.
                sbSql.Append(" where JLBH=").Append(rule.billId).Append(" and DHJF<=").Append(Point).Append(" order by DHJF desc ");
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                r = cmd.ExecuteReader();
                if (r.Read())
                {
                    Point2 = Point - DbUtils.GetDouble(r, 0);
                    Coupon2 = DbUtils.GetDouble(r, 1);
                }
                r.Close();
            }
            if (Coupon2 > 0)
            {
                // When iKCSYJF is 0 and iCLFS is not 2, only the points actually converted are
                // charged. Otherwise the full Point is charged. The iCLFS test applies whatever
                // iJSFS is.
                if (rule.iKCSYJF == 0 && rule.iCLFS != 2)
                    Point = Point - Point2;
                Coupon = new WeChatCouponByCent();
                Coupon.billId = rule.billId;
                Coupon.couponId = rule.CouponId;
                Coupon.couponMoney = Math.Round(Coupon2, 2);;
                Coupon.exchangePoint = Point;
                Coupon.couponName = rule.CouponName;
                Coupon.componyCode = rule.sGxshdm;
                Coupon.iCentRangeType = rule.iFLFWFS;
                Coupon.jflxid = 0;
                // iYHQFS 1 means the validity is relative: serverTime's date plus iYHQDAY days, so
                // 30 gives midnight 30 days later. Any other value uses the fixed date from the
                // rule.
                if (rule.iYHQFS == 1)
                {
                    Coupon.couponValidDate = serverTime.Date.AddDays(rule.iYHQDAY);
                }
                else
                {
                    Coupon.couponValidDate = rule.CouponVaildDate;
                }
                // iFLFWFS 0 forces method 3, and 1 takes the rule's JFCLFS. Other values leave
                // iCentFixMethod at whatever the class sets by default.
                if (rule.iFLFWFS == 0)
                {
                    Coupon.iCentFixMethod = 3;
                }
                else if (rule.iFLFWFS == 1)
                {
                    Coupon.iCentFixMethod = rule.iJFCLFS;
                }
                Coupon.componyCode = rule.sGxshdm;
                // The rechecks include this exchange. With a limit of 1000, 900 used and
                // exchangePoint 150, the total is 1050 and the request is rejected, even though
                // the earlier check passed.
                if (iLimitAll < iLimitUse + Coupon.exchangePoint)
                {
                    msg = sPromptOfAllLimit;
                    return false;
                }
                if (iJFXX < iUse + Coupon.exchangePoint)
                {
                    msg = sPromptOfEveryDayLimit;
                    return false;
                }
            }
            else
            {
                msg = "可兑换金额为0";
                return false;
            }
            // Every path that sets msg returns before this line, so reaching it returns true.
            return msg.Length == 0; 
        }


        //电子券退券流水(erp)
        public static bool ProcBackCoupon(out string msg, string sZY, int iWXType, int vipId, int couponType, int promId, int procSeq, int billId, int storeId, DateTime procTime, DateTime validDate, string payStoreScope, double procMoney, DbCommand cmd, string code)
        {
            // Deducts procMoney from one coupon-account row matched by coupon type, member,
            // validity date and store scope. It then reads the resulting balance and inserts a
            // coupon flow record carrying that balance. The three statements must use the same
            // scope convention.
            msg = string.Empty;
            StringBuilder sbSql = new StringBuilder();
            DbDataReader r = null;
            cmd.Parameters.Clear();
            sbSql.Length = 0;
            // The amount is written with two decimals and the result is rounded to 2 places. For
            // example, JE 50 minus 12.5 gives 37.50.
            sbSql.Append("update HYK_YHQZH set JE = round(JE - ").Append(procMoney.ToString("f2")).Append(",2)");
            sbSql.Append(" where YHQID = ").Append(couponType);
            sbSql.Append("   and HYID = ").Append(vipId);
            DbUtils.SpellSqlParameter(cmd.Connection, sbSql, " and ", "JSRQ", "=");
            // An empty scope is stored and matched as a single space. The select and the insert
            // below use the same convention, so a change here must be made in all three places.
            if (payStoreScope.Length == 0) sbSql.Append("   and MDFWDM = ' '"); else sbSql.Append("   and MDFWDM = '").Append(payStoreScope.Replace("'", "''")).Append("'");
            cmd.CommandText = sbSql.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", validDate);
            // Exactly one account row must change. With no matching row, or with several, the
            // method fails before any flow record is written.
            if (cmd.ExecuteNonQuery() != 1)
            {
                msg = "扣券失败";
                return false;
            }
            double Amount = 0;
            //取券余额
            cmd.Parameters.Clear();
            sbSql.Length = 0;
            // The reported balance is JE plus JYDJJE. If no row is read, Amount stays 0.
            sbSql.Append("select JE, JYDJJE from HYK_YHQZH ");
            sbSql.Append(" where YHQID = ").Append(couponType);
            sbSql.Append("  and HYID = ").Append(vipId);
            DbUtils.SpellSqlParameter(cmd.Connection, sbSql, " and ", "JSRQ", "=");
            if (payStoreScope.Length == 0) sbSql.Append("   and MDFWDM = ' '"); else sbSql.Append("   and MDFWDM = '").Append(payStoreScope.Replace("'", "''")).Append("'");
            cmd.CommandText = sbSql.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", validDate);
            r = cmd.ExecuteReader();
            if (r.Read()) Amount = DbUtils.GetDouble(r, 0) + DbUtils.GetDouble(r, 1);
            r.Close();

            //券流水
            cmd.Parameters.Clear();
            sbSql.Length = 0;
            // JYBH is listed only when procSeq is positive, and the values list adds procSeq under
            // the same test. CODE is handled the same way at the end, so each pair of conditional
            // appends must change together.
            if (procSeq > 0) sbSql.Append("insert into HYK_YHQCLJL(HYID,JYBH,CLSJ,JZRQ,CLLX,YHQID,JSRQ,MDFWDM,JLBH,MDID,SKTNO,ZY,JFJE,DFJE,YE,BJ_WX");
            else sbSql.Append("insert into HYK_YHQCLJL(HYID,CLSJ,JZRQ,CLLX,YHQID,JSRQ,MDFWDM,JLBH,MDID,SKTNO,ZY,JFJE,DFJE,YE,BJ_WX");
            if (code.Length > 0) sbSql.Append(",CODE");
            sbSql.Append(")");
            sbSql.Append("  values(").Append(vipId);
            if (procSeq > 0) sbSql.Append(" ,").Append(procSeq);
            DbUtils.SpellSqlParameter(cmd.Connection, sbSql, ",", "CLSJ", "");
            DbUtils.SpellSqlParameter(cmd.Connection, sbSql, ",", "JZRQ", "");
            sbSql.Append(",2");// 付款
            sbSql.Append(",").Append(couponType);
            DbUtils.SpellSqlParameter(cmd.Connection, sbSql, ",", "JSRQ", "");
            if (payStoreScope.Length == 0) sbSql.Append(",' '"); else sbSql.Append(",'").Append(payStoreScope.Replace("'", "''")).Append("'");
            sbSql.Append(",").Append(billId);
            sbSql.Append(",").Append(storeId);
            // SKTNO is fixed to 'WX'. The values that follow are JFJE 0, DFJE procMoney, YE the
            // balance just read, and BJ_WX iWXType.
            sbSql.Append(",'").Append("WX").Append("'");
            DbUtils.SpellSqlParameter(cmd.Connection, sbSql, ",", "ZY", "");
            sbSql.Append(",0");
            sbSql.Append(",").Append(procMoney);
            sbSql.Append(",").Append(Amount.ToString("f2"));
            sbSql.Append(",").Append(iWXType);
            if (code.Length > 0) sbSql.Append(",'").Append(code.Replace("'", "''")).Append("'");
            sbSql.Append(")");
            cmd.CommandText = sbSql.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
            // The parameters are cleared again before binding. The four names bound below must
            // match the placeholders spelled into the text, and ZY is bound as a string of length
            // 40.
            cmd.Parameters.Clear();
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "CLSJ", procTime);
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "JZRQ", procTime.Date);
            DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", validDate);
            DbUtils.AddStrInputParameterAndValue(cmd, 40, "ZY", sZY, Config.DbCharSetIsNotChinese);
            // The row count of the insert is not checked, so the method returns true once the
            // deduction succeeded.
            cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            return msg.Length == 0;
        }

        //电子券退券流水(crm)
        public static bool ProcBackCouponCrm(out string msg, string sZY, int iWXType, int vipId, int couponType, int promId, int procSeq, int billId, int storeId, DateTime procTime, DateTime validDate, string payStoreScope, double procMoney, DbCommand cmd, string code)
        {
            // Posts the same refund without direct SQL. The call data is packed into a parameters
            // object and a gift item, and both are handed to GetPromPrimaryKey and SetPromGift.
            // Success is judged only by msg staying empty after SetPromGift.
            msg = string.Empty;
            StringBuilder sbSql = new StringBuilder();
            cmd.Parameters.Clear();
            WeChatChangeAccoutParameters parameters = new WeChatChangeAccoutParameters();
            parameters.billId = billId;
            parameters.storeId = storeId;
            parameters.serverTime = procTime;
            parameters.vipId = vipId;
            parameters.WeChatType = iWXType;
            parameters.note = sZY;
            parameters.pointType = 0;
            parameters.crmType = 1;
            parameters.isNeedDepositRecord = 1;
            parameters.code = code;
            // The store scope is passed as storeCode, in place of the MDFWDM matching that
            // ProcBackCoupon does itself.
            parameters.storeCode = payStoreScope;

            //充值电子券过程
            WeiXinOpenCardRuleBillItem itemGift = new WeiXinOpenCardRuleBillItem();
            // The amount is passed negated, so a refund of 20 is given to the gift routine as -20.
            itemGift.couponMoney = -procMoney;
            itemGift.giftType = 1; //礼品类型
            itemGift.giftId = couponType;  //礼品ID
            itemGift.couponValidDate = validDate;  //有效期
            itemGift.isNeedDepositRecord = 1;  //是否需要充值记录
            WeChatBillPrimaryKey primaryKeyGift = new WeChatBillPrimaryKey();
            
            // The key is derived from the gift item before SetPromGift uses it. The out parameter
            // replaces the instance created above.
            GetPromPrimaryKey(itemGift, out primaryKeyGift);
            SetPromGift(out msg, cmd, itemGift, primaryKeyGift, parameters);
            if (!string.IsNullOrEmpty(msg))
            {
                // Any message from SetPromGift is logged with the parameters and the item before
                // the method reports failure.
                Log_BllProc.Error("钱买券电子券-退券", "ProcBackCouponCrm", msg, parameters, itemGift);
                return false;
            }

            return msg.Length == 0;
        }

        /// <summary>
        /// 领取码券条件限制
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="cmd"></param>
        /// <param name="appCodeCouponRuleInfo"></param>
        /// <param name="publicId"></param>
        /// <param name="vipId"></param>
        /// <param name="quantity"></param>
        /// <param name="serverTime"></param>
        /// <returns></returns>
        public static bool checkCodeCouponLimit(out string msg, DbCommand cmd, int vipId, int quantity, DateTime serverTime, WeChatReceiveCodeCouponInfo appCodeCouponRuleInfo, int publicId, string openId, string unionId, DbConnection conn, int storeId)
        {
            // This method checks the overall, daily, per-member and per-member-daily issue counts
            // for a code coupon. It returns true only when none of the positive limits would be
            // exceeded by issuing quantity more.
            msg = string.Empty;
            // Each check below runs only when its limit is positive. It reads a single running
            // count YFFSL and treats a missing row as 0 issued.
            StringBuilder sbSql = new StringBuilder();
            DbDataReader r = null;
            //限制N张：在活动阶段内所有时间，本次营销活动累计发放给用户数量达到上限后，购买用券策略失效；
            if (appCodeCouponRuleInfo.limitNumber > 0)
            {
                int iUseCountAll = 0;  //所有会员已领取数量
                sbSql.Length = 0;
                sbSql.Append("select YFFSL from WX_BMQFFXZ where CXID = ").Append(appCodeCouponRuleInfo.promId);
                sbSql.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                sbSql.Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                // Face value is matched by a 2-decimal rounded difference rather than strict
                // equality, so stored amounts that differ from faceValue by less than the rounding
                // still match.
                sbSql.Append(" and round(MZJE - ").Append(appCodeCouponRuleInfo.faceValue).Append(",2) = 0 ");
                sbSql.Append(" and PUBLICID=").Append(publicId);
                // The overall count is narrowed by public account and store, so each store keeps
                // its own total.
                sbSql.Append(" and MDID=").Append(storeId);
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                r = cmd.ExecuteReader();
                if (r.Read())
                {
                    iUseCountAll = DbUtils.GetInt(r, 0);
                }
                r.Close();
                // Parameters are cleared after each check so that RQ, bound in the daily checks,
                // does not carry into the next query.
                cmd.Parameters.Clear();
                // Rejects when issuing quantity more would exceed the limit. With a limit of 100
                // and 98 issued, a quantity of 2 passes and a quantity of 3 fails.
                if (appCodeCouponRuleInfo.limitNumber < iUseCountAll + quantity)
                {
                    msg = appCodeCouponRuleInfo.promptOfAllLimit;
                    return false;
                }
            }
            //每天最多限制N张：每个自然日内，本次营销活动累计发放给用户数量达到上限后，购买用券策略失效
            if (appCodeCouponRuleInfo.limitNumberOfEveryDay > 0)
            {
                int iUseCountTodayAll = 0;  //所有会员今日已领取数量
                sbSql.Length = 0;
                sbSql.Append("select YFFSL from WX_BMQFFXZ_DAY where CXID = ").Append(appCodeCouponRuleInfo.promId);
                sbSql.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                sbSql.Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                sbSql.Append(" and round(MZJE - ").Append(appCodeCouponRuleInfo.faceValue).Append(",2) = 0 ");
                sbSql.Append(" and MDID=").Append(storeId);
                // The daily count is matched to serverTime's date, bound through the RQ parameter
                // after CommandText is set.
                sbSql.Append(" and RQ = ");
                DbUtils.SpellSqlParameter(conn, sbSql, "", "RQ", "");
                sbSql.Append(" and PUBLICID=").Append(publicId);
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                r = cmd.ExecuteReader();
                if (r.Read())
                {
                    iUseCountTodayAll = DbUtils.GetInt(r, 0);
                }
                r.Close();
                cmd.Parameters.Clear();
                if (appCodeCouponRuleInfo.limitNumberOfEveryDay < iUseCountTodayAll + quantity)
                {
                    msg = appCodeCouponRuleInfo.promptOfEveryDayLimit;
                    return false;
                }
            }
            //单个会员限制N张：单个用户在活动阶段内，获取优惠券数量达到上限后，购买用券策略失效
            //每个会员最多可通过领码券优惠购买数 > 0
            if (appCodeCouponRuleInfo.limitNumberOfSingleMember > 0)
            {
                int iUseCount = 0;  //该会员已领取数量
                sbSql.Length = 0;
                sbSql.Append("select YFFSL from WX_BMQFFXZ_HY where CXID = ").Append(appCodeCouponRuleInfo.promId);
                sbSql.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                sbSql.Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                sbSql.Append(" and round(MZJE - ").Append(appCodeCouponRuleInfo.faceValue).Append(",2) = 0 ");
                sbSql.Append(" and PUBLICID=").Append(publicId);
                // Members are identified by UNIONID, not by vipId or openId. A null unionId is
                // matched as an empty string.
                sbSql.Append(" and UNIONID='").Append((unionId ?? "").Replace("'", "''")).Append("'");
                sbSql.Append(" and MDID=").Append(storeId);
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                r = cmd.ExecuteReader();
                if (r.Read())
                {
                    iUseCount = DbUtils.GetInt(r, 0);
                }
                r.Close();
                cmd.Parameters.Clear();
                if (appCodeCouponRuleInfo.limitNumberOfSingleMember < iUseCount + quantity)
                {
                    msg = appCodeCouponRuleInfo.promptOfSingleMemberLimit;
                    return false;
                }
            }
            //每个会员每天最多限制N张：单个用户在每天，获取优惠券数量达到上限后，购买用券策略失效
            //每个会员每天最多可通过领码券优惠购买数 > 0
            if (appCodeCouponRuleInfo.limitNumberOfSingleMemberEveryDay > 0)
            {
                int iUseCountToday = 0;  //该会员今日已领取数量
                sbSql.Length = 0;
                // This check combines the per-member UNIONID filter with the RQ date filter, so
                // the count is this member's issues for today only.
                sbSql.Append("select YFFSL from WX_BMQFFXZ_HY_DAY where CXID = ").Append(appCodeCouponRuleInfo.promId);
                sbSql.Append(" and BMQID = ").Append(appCodeCouponRuleInfo.codeCouponId);
                sbSql.Append(" and BMQFFGZID = ").Append(appCodeCouponRuleInfo.ruleId);
                sbSql.Append(" and round(MZJE - ").Append(appCodeCouponRuleInfo.faceValue).Append(",2) = 0 ");
                sbSql.Append(" and RQ = ");
                DbUtils.SpellSqlParameter(conn, sbSql, "", "RQ", "");
                sbSql.Append(" and PUBLICID=").Append(publicId);
                sbSql.Append(" and UNIONID='").Append((unionId ?? "").Replace("'", "''")).Append("'");
                sbSql.Append(" and MDID=").Append(storeId);
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                r = cmd.ExecuteReader();
                if (r.Read())
                {
                    iUseCountToday = DbUtils.GetInt(r, 0);
                }
                r.Close();
                cmd.Parameters.Clear();
                if (appCodeCouponRuleInfo.limitNumberOfSingleMemberEveryDay < iUseCountToday + quantity)
                {
                    msg = appCodeCouponRuleInfo.promptOfSingleMemberEveryDayLimit;
                    return false;
                }
            }
            // Every failing check returns early with msg set, so reaching this line returns true.
            return msg.Length == 0;
        }

   
    }
}
