/*
 * Holds the request and response shapes for the WeChat coupon-purchase, payment and parking APIs,
 * plus WeChatBuyCouponProc with three static handlers. Each handler builds a new CrmAppInterface
 * stamped with the current time, opens a CRMDB connection and runs one read. Any exception sets
 * apiStatus 1 with a generic info message, writes an error log and returns early, leaving data
 * unset. WeChatGetPayNo returns the next WECHATPAYNO sequence value. The two parking handlers read
 * at most one row filtered by the caller's publicid, and write the SQL one way for MySQL and
 * another way for every other database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Web;
using EVVONEX.Pub;
using BravaLia.Pub;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 优惠券购买
    /// </summary>
    public class WeChatGetBuyCoupon
    {
        public int storeId { get; set; }//(int) - 商户编号
        public int sortField { get; set; }//(int) - 商户com排序字段（0-默认1-优惠券）
        public int sortType { get; set; }//(int) - 排序类型（0-升序 1-降序）

        /// <summary>
        /// Zero for both sort values selects the default field in ascending order, going by the
        /// field comments.
        /// </summary>
        public WeChatGetBuyCoupon()
        {
            storeId = 0;//(int) - 商户编码
            sortField = 0;//(int) - 商户排序字段（0-默认1-优惠券）
            sortType = 0;//(int) - 排序类型（0-升序 1-降序）
        }
    }

    /// <summary>
    /// Outer wrapper for a list of coupon rule bills. componyRules starts as null, not as an empty
    /// list, so a consumer has to check for null before iterating.
    /// </summary>
    public class WeChatBuyCouponRuleBill
    {        
        public List<WeChatBuyCouponRule> componyRules { get; set; }//(List<WeChatBuyCouponRule>) - 优惠券规则单

        public WeChatBuyCouponRuleBill()
        {
            componyRules = null;
        }
    }

    /// <summary>
    /// Groups the coupon items of one rule bill under its billId. item defaults to null, not to an
    /// empty list.
    /// </summary>
    public class WeChatBuyCouponRule
    {
        public int billId { get; set; }//(int) - 优惠券单据编号 
        public List<WeChatBuyCouponRuleItem> item { get; set; }//(List<WeChatBuyCouponRuleItem>) - 优惠券规则列表

        public WeChatBuyCouponRule()
        {
            billId = 0;//(int) - 优惠券单据编号 
            item = null;
        }
    }

    /// <summary>
    /// One purchasable coupon inside a rule bill. The money fields use different types: couponMoney
    /// is an int, exchangeMoney is a double, limitMoney is a long and limitMoneyVip is an int, so
    /// converting between them can round or narrow.
    /// </summary>
    public class WeChatBuyCouponRuleItem
    {
        public string code { get; set; }//(string) - 优惠券码 
        public int couponId { get; set; }//(int) - 优惠券号 
        public int billId { get; set; }//(int) - 优惠券单据编号 
        public string couponBrief { get; set; }//(string) - 优惠券简介 
        public int couponMoney { get; set; }//(int) - 优惠券价格
        public double exchangeMoney { get; set; }//(double) - 可兑换价格
        public DateTime validDate { get; set; }//(datetime) - 优惠券到期日 
        public string couponName { get; set; }//(string) - 优惠券名称 
        public int storeId { get; set; }//(int) - 优惠券所属商户编号 
        public int inx { get; set; }//(int) - 优惠券顺序号 
        public long limitMoney { get; set; }//(long) - 消费额门限 
        public string limitContent { get; set; }//(string) - 限制内容 
        public int cardType { get; set; }//(int) - 是否储值卡1是0否
        public int canRecieve { get; set; }//(int) - 是否允许领取 
        public string couponImg { get; set; }//(string) - 优惠券图片 
        public int limitMoneyVip { get; set; }//(int) - VIP状态专享消费额门限 
        public string limitContentVip { get; set; }//(string) - VIP状态专享条件内容 
        public string brief { get; set; }//(string) - 券规则简介 
        public string ruleDetail { get; set; }//(string) - 券规则详情
        public string showName { get; set; }//(string) - 优惠券显示名称 
        /// <summary>
        /// A day-offset code counted from the day the coupon is received, not a time of day. It is
        /// separate from endDate, which holds an absolute date.
        /// </summary>
        public int endTime { get; set; }//(int) - 过期时间(0:领取当天1:第二天2:第三天7:领取七天后15:领取15天后30:领取30天，后包括当天)
        public DateTime endDate { get; set; }//(datetime) - 有效期截至

        public WeChatBuyCouponRuleItem()
        {
            code = string.Empty;//(string) - 优惠券码 
            // couponId is the only numeric field here that starts at -1 instead of 0.
            couponId = -1;//(int) - 优惠券号 
            billId = 0;//(int) - 优惠券单据编号 
            couponBrief = string.Empty;//(string) - 优惠券简介 
            couponMoney = 0;//(int) - 优惠券价格
            exchangeMoney = 0;//(double) - 可兑换价格
            validDate = DateTime.MinValue;//(datetime) - 优惠券到期日 
            couponName = string.Empty;//(string) - 优惠券名称 
            storeId = 0;//(int) - 优惠券所属商户编号 
            inx = 0;//(int) - 优惠券顺序号 
            limitMoney = 0;//(long) - 消费额门限 
            limitContent = string.Empty;//(string) - 限制内容 
            cardType = 0;//(int) - 是否储值卡1是0否
            canRecieve = 0;//(int) - 是否允许领取 
            couponImg = string.Empty;//(string) - 优惠券图片 
            limitMoneyVip = 0;//(int) - VIP状态专享消费额门限 
            limitContentVip = string.Empty;//(string) - VIP状态专享条件内容 
            brief = string.Empty;//(string) - 券规则简介 
            ruleDetail = string.Empty;//(string) - 券规则详情
            showName = string.Empty;//(string) - 优惠券显示名称 
            endTime = 0;//(int) - 过期时间(0:领取当天1:第二天2:第三天7:领取七天后15:领取15天后30:领取30天，后包括当天)
            endDate = DateTime.MinValue;//(datetime) - 有效期截至
        }
    }

    /// <summary>
    /// Lookup keys for one coupon's detail. All three keys start at 0.
    /// </summary>
    public class WeChatGetBuyCouponDetail
    {
        public int storeId { get; set; }//(int) - 商户编号
        public int couponId { get; set; }//(int) - 优惠券号 
        public int billId { get; set; }//(int) - 优惠券单据编号 

        public WeChatGetBuyCouponDetail()
        {
            storeId = 0;//(int) - 商户编码
            couponId = 0;//(int) - 优惠券号 
            billId = 0;//(int) - 优惠券单据编号 
        }
    }

    /// <summary>
    /// Payment request for a coupon order. totalMoney is an integer count of fen, so 12.50 yuan
    /// travels as 1250. couponMoney is a double, and validDate, timeStart and timeEnd are strings
    /// rather than DateTime values, so the caller has to format them.
    /// </summary>
    public class WeChatPayCondition
    {
        public int billId { get; set; }//(int) - 单据编号
        public int storeId { get; set; }//(int) - 商户编号
        public string code { get; set; }//(string) - 优惠券码
        public int totalMoney { get; set; }//(int) - 交易金额（单位：分）
        public string timeStart { get; set; }//(string) - 交易开始时间
        public string timeEnd { get; set; }//(string) - 交易结束时间
        /// <summary>
        /// Per its own comment, expected to be REFUND or CONTINUE. It defaults to an empty string,
        /// which is neither.
        /// </summary>
        public string reFound { get; set; }//(string) - 异常处理方案 REFUND：撤单 CONTINUE：继续扣款
        /// <summary>
        /// 0 or 1 flag, per its comment, saying whether a further payment is needed.
        /// </summary>
        public int rePay { get; set; }//(int) - 还需支付 0不需要支付 1需要支付 
        public int couponId { get; set; }//(int) - 优惠券ID
        public double couponMoney { get; set; }//(double) - 优惠券价格
        public string validDate { get; set; }//(string) - 优惠券到期日 
        public string orderNo { get; set; }//(string) - 微信订单号
        public string vipNo { get; set; }//(string) - 会员卡号
        public int Money { get; set; }//(int) - 支付金额

        public WeChatPayCondition()
        {
            billId = 0;//(int) - 单据编号
            code = string.Empty;//(string) - 优惠券码
            totalMoney = 0;//(int) - 交易金额（单位分）
            timeStart = string.Empty;//(string) - 交易开始时间
            timeEnd = string.Empty;//(string) - 交易结束时间
            reFound = string.Empty;//(string) - 异常处理方案 REFUND：撤单 CONTINUE：继续扣款
            rePay = 0;//(int) - 还需支付 0不需要支付 1需要支付 
            storeId = 0;//(int) - 商户编号
            couponId = 0;//(int) - 优惠券ID
            couponMoney = 0;//(double) - 优惠券价格
            validDate = string.Empty;//(string) - 优惠券到期日 
            Money = 0;//(int) - 支付金额
            orderNo = string.Empty;//(string) - 微信订单号
            vipNo = string.Empty;//(string) - 会员卡号
        }
    }

    /// <summary>
    /// Parking variant of the payment request. It has no billId, storeId or coupon fields, so a
    /// payment is identified only by code and orderNo.
    /// </summary>
    public class WeChatPayConditionPark
    {
        public string code { get; set; }//(string) - 停车券码
        public string reFound { get; set; }//(string) - 异常处理方案 REFUND：撤单 CONTINUE：继续扣款
        public int rePay { get; set; }//(int) - 还需支付 0不需要支付 1需要支付 
        public string timeStart { get; set; }//(string) - 交易开始时间
        public string timeEnd { get; set; }//(string) - 交易结束时间
        public string orderNo { get; set; }//(string) - 微信订单号
        public int Money { get; set; }//(int) - 支付金额

        public WeChatPayConditionPark()
        {
            code = string.Empty;//(string) - 订单号
            timeStart = string.Empty;//(string) - 交易开始时间
            timeEnd = string.Empty;//(string) - 交易结束时间
            reFound = string.Empty;//(string) - 异常处理方案 REFUND：撤单 CONTINUE：继续扣款
            rePay = 0;//(int) - 还需支付 0不需要支付 1需要支付 
            Money = 0;//(int) - 支付金额
            orderNo = string.Empty;//(string) - 微信订单号
        }
    }

    public class WeChatPayReturnConditon
    {
        public string code { get; set; }//(string) - 优惠券码

        public WeChatPayReturnConditon()
        {
            code = string.Empty;//(string) - 优惠券码
        }
    }

    /// <summary>
    /// couponMoney here is an int, unlike the double couponMoney in WeChatPayCondition.
    /// </summary>
    public class WeChatPayReturn
    {
        public string code { get; set; }//(string) - 优惠券码
        public int couponMoney { get; set; }//(int) - 积分吸收数额

        public WeChatPayReturn()
        {
            code = string.Empty;//(string) - 优惠券码
            couponMoney = 0;//(int) - 积分吸收数额
        }
    }

    /// <summary>
    /// Carries the payment result strings return_code and trade_state together with the coupon
    /// identifiers, so one object holds both the outcome and the coupon it belongs to. count is the
    /// number of codes bought.
    /// </summary>
    public class WeChatBuyConponSucCon
    {
        public string return_code { get; set; }//(string) - 通信标识
        public string trade_state { get; set; }//(string) - 结果标识
        public string code { get; set; }//(string) - 券码
        public int billId { get; set; }//(int) - 单据号
        public int storeId { get; set; }//(int) - 商户编码
        public int count { get; set; }//(int) - 购票码数
        public int couponId { get; set; }//(int) - 优惠券号

        public WeChatBuyConponSucCon()
        {
            return_code = string.Empty;//(string) - 通信标识
            trade_state = string.Empty;//(string) - 结果标识
            code = string.Empty;//(string) - 券码
            billId = 0;//(int) - 单据号
            storeId = 0;//(int) - 商户编码
            count = 0;//(int) - 购票码数
            couponId = 0;//(int) - 优惠券号
        }
    }

    public class WeChatPaySucCon
    {
        public string code { get; set; }//(string) - 券基本码

        public WeChatPaySucCon()
        {
            code = string.Empty;//(string) - 券基本码
        }
    }

    /// <summary>
    /// Items defaults to null rather than an empty list.
    /// </summary>
    public class WeChatBuyCouponRecords
    {
        public List<BuyCouponItems> Items { get; set; }//(List<BuyCouponItems>) - 优惠券记录集

        public WeChatBuyCouponRecords()
        {
            Items = null;
        }
    }

    /// <summary>
    /// One purchase record that can carry three separate integer values: coupon, parking and gift
    /// card.
    /// </summary>
    public class BuyCouponItems
    {
        public string code { get; set; }//(string) - 优惠券码 
        public string openId { get; set; }//(string) - 微信账号
        public int couponMoney { get; set; }//(int) - 优惠券价值
        public int parkMoney { get; set; }//(int) - 停车券价值
        public int giftCardMoney { get; set; }//(int) - 礼金卡价值
        public DateTime bookTime { get; set; }//(DateTime) - 支付时间

        public BuyCouponItems()
        {
            code = string.Empty;//(string) - 优惠券码 
            openId = string.Empty;//(string) - 微信账号
            couponMoney = 0;//(int) - 优惠券价值
            parkMoney = 0;//(int) - 停车券价值
            giftCardMoney = 0;//(int) - 礼金卡价值
            bookTime = DateTime.MinValue;//(datetime) - 支付时间
        }
    }

    /// <summary>
    /// Filled by WeChatGetParkingPaymentRecords from the columns CODE, OPENID, JE and DJSJ, in that
    /// order. A default instance is returned when no row matches.
    /// </summary>
    public class BuyParkItems
    {
        public string code { get; set; }//(string) - 优惠券码 
        public string openId { get; set; }//(string) - 微信账号
        public int parkMoney { get; set; }//(int) - 停车券价值
        public DateTime bookTime { get; set; }//(DateTime) - 支付时间

        public BuyParkItems()
        {
            code = string.Empty;//(string) - 优惠券码 
            openId = string.Empty;//(string) - 微信账号
            parkMoney = 0;//(int) - 停车券价值
            bookTime = DateTime.MinValue;//(datetime) - 支付时间
        }
    }

    public class WeChatBuyCouponProc
    {
        /// <summary>
        /// Returns whole seconds since 1970-01-01 00:00 UTC, with the epoch converted to local time
        /// first so a local time can be subtracted from it. Example: in a UTC+8 zone startTime is
        /// 1970-01-01 08:00, so a local time of 08:01:30.9 that day returns 90, because the
        /// fraction is dropped by the int cast.
        /// </summary>
        private static int ConvertDateTimeInt(System.DateTime time)
        {
            System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            return (int)(time - startTime).TotalSeconds;
        }
        /// <summary>
        /// 获取流水号
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetPayNo(out CrmAppInterface AppInterfaceData,AppHtml5Interface AppHtml5InterfaceData)
        {
            // Holds the user-facing error text. It is set only inside catch blocks.
            string ActionResult = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            // The timestamp is set before any database work, so error responses carry it as well.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            string ErrorMessage = string.Empty;
            string paySeq = string.Empty;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            StringBuilder sb = new StringBuilder();
            try
            {
                // Opened in its own try block, so a failed open logs and returns without reaching
                // the finally that closes the connection.
                conn.Open();
            }
            catch (Exception ex)
            {
                ActionResult = "微信服务处理出错";
                // A MyDbException is logged with its message only. Any other exception also
                // appends cmd.CommandText, which is still empty in this method because no SQL is
                // set.
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = ActionResult;
                    ErrorMessage = ActionResult + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = ActionResult;
                    ErrorMessage = ActionResult + " " + ex.Message + " " + cmd.CommandText;
                }
                // The log line includes the caller's unionid and the server's local time of day.
                CrmPubUtils.WriteErrorLog("WeChatPayNo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + ErrorMessage + "\r\n");
                return;
            }
            try
            {
                // Takes the next value of the WECHATPAYNO sequence, passing 1 as the third
                // argument, and left-pads it with zeros to nine characters. Example: 4217 becomes
                // "000004217". A value longer than nine digits is kept whole, not cut.
                paySeq = SeqGenerator.GetSeq("CRMDB", "WECHATPAYNO", 1).ToString().PadLeft(9, '0');
            }
            catch (Exception ex)
            {
                ActionResult = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = ActionResult;
                    ErrorMessage = ActionResult + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = ActionResult;
                    ErrorMessage = ActionResult + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatPayNo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + ErrorMessage + "\r\n");
                return;
            }
            finally
            {
                // Runs on success and also after the catch's return, so the connection is closed
                // on both paths of this block.
                conn.Close();
            }

            if (ActionResult.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = ActionResult;
            }
            // On success data is the padded string and apiStatus keeps its default.
            AppInterfaceData.data = paySeq;
        }

        /// <summary>
        /// 获取停车缴费
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetParkingPaymentRecords(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string ActionResult = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            string ErrorMessage = string.Empty;
            // Returned as data even when no row matches, with its constructor defaults: empty code
            // and openId, 0 money and DateTime.MinValue.
            BuyParkItems bci = new BuyParkItems();
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sb = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                ActionResult = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = ActionResult;
                    ErrorMessage = ActionResult + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = ActionResult;
                    ErrorMessage = ActionResult + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetParkingPaymentRecords:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + ErrorMessage + "\r\n");
                return;
            }
            try
            {
                DateTime dtToday = BravaLia.Pub.DbUtils.GetDbServerTime(cmd);
                TimeSpan dtTimeSpanToday = new TimeSpan(dtToday.Ticks);
                // Clears the builder before the query is assembled.
                sb.Length = 0;
                // Selects records whose DJSJ is more than 10 minutes old, rounded to whole
                // minutes. MySQL counts the seconds and divides by 60; the other branch multiplies
                // the difference in days by 24*60. Example: 12 min 40 s gives 12.67, which rounds
                // to 13 and is selected; 10 min 20 s gives 10.33, which rounds to 10 and is
                // excluded.
                sb.Append(" select CODE,OPENID,JE,DJSJ from WECHAT_PARKPAY_CL where round(").Append(DbUtils.GetDbSystemName(conn) == "MYSQL" ? "timestampdiff(second,DJSJ,now())/60" : "to_number(sysdate-DJSJ)*24*60").Append(")>10 ");
                // SpellSqlParameter supplies the parameter placeholder for the connection's
                // dialect, so publicid is bound rather than pasted into the SQL text.
                sb.Append(" and PUBLICID=").Append(DbUtils.SpellSqlParameter(conn, "publicid"));
                // Limits the result to one row. There is no ORDER BY, so when several rows match,
                // the database decides which one comes back.
                sb.Append(DbUtils.GetDbSystemName(conn) == "MYSQL" ? " limit 1" : " and rownum<=1");
                cmd.CommandText = sb.ToString();
                DbParameter publicIdParam = cmd.CreateParameter();
                publicIdParam.ParameterName = "publicid";
                // A null publicid is bound as DBNull. Under standard SQL, PUBLICID = NULL matches
                // nothing, so the caller then gets the "无记录" response.
                publicIdParam.Value = (object)AppHtml5InterfaceData.publicid ?? DBNull.Value;
                cmd.Parameters.Add(publicIdParam);
                // The SQL log shows the placeholder, not the publicid value.
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    bci.code = BravaLia.Pub.DbUtils.GetString(dr, 0);
                    bci.openId = BravaLia.Pub.DbUtils.GetString(dr, 1);
                    // JE is read as an int into parkMoney.
                    bci.parkMoney = BravaLia.Pub.DbUtils.GetInt(dr, 2);
                    bci.bookTime = BravaLia.Pub.DbUtils.GetDateTime(dr, 3);
                }
                else
                {
                    // No matching row is reported as apiStatus 1 with "无记录", but the method still
                    // goes on to return the empty bci as data.
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = "无记录";
                }
                dr.Close();
                // Parameters are cleared so the command holds no leftover parameters once this
                // read is done.
                cmd.Parameters.Clear();
            }
            catch (Exception ex)
            {
                ActionResult = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = ActionResult;
                    ErrorMessage = ActionResult + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = ActionResult;
                    ErrorMessage = ActionResult + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetParkingPaymentRecords:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + ErrorMessage + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }

            // ActionResult is set only in catch blocks, and each of those returns, so on the
            // normal path this check finds it empty.
            if (ActionResult.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = ActionResult;
            }
            // Reached on both the found and not-found paths. Only an exception leaves data unset.
            AppInterfaceData.data = bci;
        }

        /// <summary>
        /// 获取停车缴费失败记录
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetParkingPaymentFailRecords(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string ActionResult = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
            string ErrorMessage = string.Empty;
            // Filled from a single WECHAT_PARKPAY_CLJL row. If no row matches, it is returned with
            // its initial values.
            WeChatPaySuccessCode wpsc = new WeChatPaySuccessCode();
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sb = new StringBuilder();
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                ActionResult = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = ActionResult;
                    ErrorMessage = ActionResult + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = ActionResult;
                    ErrorMessage = ActionResult + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetParkingPaymentFailRecords:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + ErrorMessage + "\r\n");
                return;
            }
            try
            {
                // Starts from an empty parameter list before the publicid parameter is added.
                cmd.Parameters.Clear();
                sb.Length = 0;
                // Reads only rows with status 4. Unlike the parking records query, there is no age
                // filter.
                sb.Append(" select CODE,PLATENO,FREEMONEY,FREETIME,ENTRYTIME,PARKING_HOUR,ORDERNO,FREEDETAIL from WECHAT_PARKPAY_CLJL where status=4 ");
                sb.Append(" and PUBLICID=").Append(DbUtils.SpellSqlParameter(conn, "publicid"));
                // Row limit written per dialect, as in the parking records query: LIMIT for MySQL,
                // rownum for the rest. With no ORDER BY, the row returned among several matches is
                // not fixed.
                sb.Append(DbUtils.GetDbSystemName(conn) == "MYSQL" ? " limit 1" : " and rownum<=1");
                cmd.CommandText = sb.ToString();
                DbParameter publicIdParam = cmd.CreateParameter();
                publicIdParam.ParameterName = "publicid";
                // A null publicid becomes DBNull, which matches no row, so the response is "无记录".
                publicIdParam.Value = (object)AppHtml5InterfaceData.publicid ?? DBNull.Value;
                cmd.Parameters.Add(publicIdParam);
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    wpsc.code = BravaLia.Pub.DbUtils.GetString(dr, 0);
                    wpsc.plateNo = BravaLia.Pub.DbUtils.GetString(dr, 1);
                    // FREEMONEY is read as a double. FREETIME, ENTRYTIME and PARKING_HOUR are read
                    // as strings, so their formatting comes straight from the database.
                    wpsc.freeMoney = BravaLia.Pub.DbUtils.GetDouble(dr, 2);
                    wpsc.freeTime = BravaLia.Pub.DbUtils.GetString(dr, 3);
                    wpsc.entryTime = BravaLia.Pub.DbUtils.GetString(dr, 4);
                    wpsc.parking_hour = BravaLia.Pub.DbUtils.GetString(dr, 5);
                    wpsc.orderNo = BravaLia.Pub.DbUtils.GetString(dr, 6);
                    wpsc.freeDetail = BravaLia.Pub.DbUtils.GetString(dr, 7);
                }
                else
                {
                    // Same not-found handling as the parking records handler: apiStatus 1 with
                    // "无记录", and the default wpsc is still returned as data.
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = "无记录";
                }
                dr.Close();
                cmd.Parameters.Clear();
            }
            catch (Exception ex)
            {
                ActionResult = "微信服务处理出错";
                if (ex is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = ActionResult;
                    ErrorMessage = ActionResult + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = ActionResult;
                    ErrorMessage = ActionResult + " " + ex.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetParkingPaymentFailRecords:time=" + DateTime.Now.ToLongTimeString() + "\r\n" + ErrorMessage + "\r\n");
                return;
            }
            finally
            {
                // Closes the connection after the query succeeds, fails or finds nothing.
                conn.Close();
            }

            if (ActionResult.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = ActionResult;
            }
            // On the normal path, data is the filled or default wpsc.
            AppInterfaceData.data = wpsc;
        }
    }   
}
