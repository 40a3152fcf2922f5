/*
 * Handles a member's purchase of a code coupon from a prepaid-coupon activity. It either settles
 * the purchase entirely with points or creates a WeChat Pay JSAPI order and records a pending
 * payment. When the maxpool setting is positive, a shared static counter caps how many calls run
 * at once. After opening the CRMDB connection, the method resolves the member, checks the activity
 * and its daily time window, loads the coupon rule, and verifies quantity and price against it.
 * Points-only purchases issue the coupon at once through the CRM business layer. Other purchases
 * get a prepay order and then, in one transaction, save a pending payment, occupy coupon quantity
 * and insert a WX_PAYJL_BMQ row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BravaLia.Pub;
using PaymentLib.Wx;
using Newtonsoft.Json;
using PaymentLib;
using System.Data.Common;

namespace BravaLia.Crm.AppServer
{
    public partial class WeChatBuyCouponPayProc
    {
        /// <summary>
        /// Reports its result only through AppInterfaceData. apiStatus 0 means success, 1 means
        /// failure with the message in info, and 3 means the concurrency cap was reached. condition
        /// supplies billId, couponId, storeId, quantity, totalMoney and couponMoney.
        /// AppHtml5InterfaceData supplies the member's unionid, openid and publicid.
        /// </summary>
        public static void WeChatSubmitBuyCodeCouponUnifiedorder(out CrmAppInterface AppInterfaceData, WeChatPayUnifiedOrderCondition condition,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            string apiStatus = string.Empty;
            // Collects the payload returned to the client on a WeChat order: the stored entry
            // store, JS API parameters, prepay id, trade number and buy note.
            UnifiedOrderSucccess uSucccess = new UnifiedOrderSucccess();
            AppInterfaceData = new CrmAppInterface();
            int maxpool = 0;
            int connCount = 0;
            try
            {
                // Convert.ToInt32 turns a missing setting (null) into 0, and a non-numeric value
                // throws and is caught. Either way maxpool is 0, which turns the concurrency cap
                // off.
                maxpool = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["maxpool"]);
            }
            catch { maxpool = 0; }
            if (maxpool > 0)
            {
                // The counter is a static member reached through its type, so every call shares
                // it. For example, with maxpool 50 and 50 calls in flight, the value returned by
                // the 51st Inc is compared against 50 and that call is turned away.
                connCount = PromRuleSearcher.clientCount.Inc(1);
                if (connCount > maxpool)
                {
                    apiStatus = "系统繁忙，请稍后再试！";
                    AppInterfaceData.apiStatus = 3;
                    AppInterfaceData.info = apiStatus;
                    // A rejected call undoes its own increment here and returns before the try
                    // whose finally decrements. This keeps the count from being lowered twice.
                    PromRuleSearcher.clientCount.Dec(1);
                    return;
                }
            }

            try
            {
                AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(System.DateTime.Now);
                string errInfo = string.Empty;
                // The connection is opened only inside the try below, so the finally that closes
                // it covers every later exit, including the early returns.
                DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
                DbCommand cmd = conn.CreateCommand();
                DbDataReader rd = null;
                StringBuilder sql = new StringBuilder();
                try
                {
                    try
                    {
                        conn.Open();
                    }
                    catch (Exception ex)
                    {
                        apiStatus = "微信服务处理出错";
                        if (ex is EVVONEX.Pub.MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = apiStatus;
                            errInfo = apiStatus + " " + ex.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = apiStatus;
                            errInfo = apiStatus + " " + ex.Message + " " + cmd.CommandText;
                        }
                        //写入错误文件
                        CrmAppServerPlatform.WriteErrorLog("WeChatBuyCouponUnifiedorder 1:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" +
                             errInfo + "\r\n");

                    }
                    // apiStatus is above zero only when opening failed. Returning here still runs
                    // both finally blocks.
                    if (AppInterfaceData.apiStatus > 0)
                        return;
                    try
                    {
                        Int32 vipId = 0;
                        Int32 vipType = 0;
                        Int32 billId = 0;
                        System.DateTime serverTime = DbUtils.GetDbServerTime(cmd);
                        WeChatPayBuyCouponRule cr = new WeChatPayBuyCouponRule();
                        string unionid = AppHtml5InterfaceData.unionid;
                        Int32 gzhid = AppHtml5InterfaceData.publicid;
                        string openId = AppHtml5InterfaceData.openid;
                        string cardcode = string.Empty;

                        WeChatMemberCardInfo card = null;
                        // AppInterfaceData is an out argument, so the callee sets the response
                        // object. A status above zero means the member lookup failed and its
                        // message is already in place.
                        PromProc.FindVipBaseInformation(out AppInterfaceData, out card, AppHtml5InterfaceData, cmd);
                        if (AppInterfaceData.apiStatus > 0)
                            return;
                        vipId = card.vipId;
                        vipType = card.vipType;
                        cardcode = card.cardCode;
                        #region 会员办卡活动
                        sql.Length = 0;
                        sql.Append(" select JLBH,MDID,RZMDID,CXID,KQSJ,JSKQ  from BMQYCZZDYD");
                        sql.Append(" where STATUS=2 and JLBH=" + condition.billId);
                        // Only a publicid below 9000 restricts the activity to that PUBLICID; from
                        // 9000 up, activities for any PUBLICID match.
                        if (AppHtml5InterfaceData.publicid < 9000)
                            sql.Append(" and PUBLICID=" + AppHtml5InterfaceData.publicid);
                        sql.Append(" and KSSJ<= ");
                        // The same RQ name is spelled into both the KSSJ and the JSSJ bound. A
                        // single value, the database server's date with no time part, is attached
                        // once the SQL has been logged.
                        DbUtils.SpellSqlParameter(conn, sql, "", "RQ", "");
                        sql.Append(" and JSSJ>= ");
                        DbUtils.SpellSqlParameter(conn, sql, "", "RQ", "");
                        cmd.CommandText = sql.ToString();
                        //写SQL语句到文件中
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() +
                            "\r\n SQL=" + cmd.CommandText + "\r\n");
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                        rd = cmd.ExecuteReader();
                        Int32 mdid = 0; Int32 rzmdid = 0;
                        string mdbegintime = string.Empty; string mdendtime = string.Empty;
                        // Only the first matching row is used. If nothing matches, billId stays 0
                        // and the "not started" message below is returned.
                        if (rd.Read())
                        {
                            //活动存在
                            billId = DbUtils.GetInt(rd, 0);
                            mdid = DbUtils.GetInt(rd, 1);
                            rzmdid = DbUtils.GetInt(rd, 2);
                            mdbegintime = DbUtils.GetString(rd, 4);
                            mdendtime = DbUtils.GetString(rd, 5);

                        }
                        // The reader is closed and the RQ parameter cleared so that cmd can be
                        // reused for the next statement without a leftover parameter.
                        rd.Close();
                        cmd.Parameters.Clear();
                        TimeSpan currTime = serverTime.TimeOfDay;
                        if (billId <= 0)
                        {
                            apiStatus = "活动暂未开始！";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = apiStatus;
                            return;
                        }
                        if (mdbegintime.Length > 0)
                        {
                            // Only the time of day of the parsed value is compared, so the window
                            // repeats every day. For example, a start of 10:00 at a current time
                            // of 09:58:30 gives 1.5 minutes, reported as 2 after Math.Ceiling. An
                            // unparsable string throws and lands in the outer catch.
                            TimeSpan begetime = System.DateTime.Parse(mdbegintime).TimeOfDay;
                            if (begetime > currTime)
                            {
                                TimeSpan tt = begetime - currTime;
                                apiStatus = "今天距离开抢时间还有" + Math.Ceiling(tt.TotalMinutes).ToString() + "分钟哦！";
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = apiStatus;
                                return;
                            }
                        }
                        if (mdendtime.Length > 0)
                        {
                            // As with the start time, only the time of day is used. A current time
                            // past the daily end returns the "too late" message.
                            TimeSpan begetime = System.DateTime.Parse(mdendtime).TimeOfDay;
                            if (begetime < currTime)
                            {
                                apiStatus = "您来迟了今天活动结束了！";
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = apiStatus;
                                return;
                            }
                        }
                        // The entry store read from RZMDID is required later for the payment
                        // response and the WX_PAYJL_BMQ row, so a missing one stops the purchase.
                        if (rzmdid <= 0)
                        {
                            apiStatus = "无入账门店！";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = apiStatus;
                            return;
                        }
                        DateTime validDateTime = System.DateTime.MinValue;
                        sql.Length = 0;
                        sql.Append(" select A.PAYMONEY,A.BMQID,A.MZJE,A.ENDDATE,A.LIMIT,A.LIMITCONTENT,A.LIMIT_HY,A.LIMITCONTENT_HY");
                        sql.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY,A.JSMC ");
                        sql.Append(" ,A.KQSJ,A.BEGINDATE,A.PAYTYPE,A.JF");
                        sql.Append(" from BMQYCZZDYD_BMQ A,BMQYCZZDYD_KLX B");
                        // A non-negative storeId adds the BMQYCZZDYD_MD join, so the rule is found
                        // only if the activity lists that store. A negative storeId skips the
                        // store check.
                        if (condition.storeId >= 0)
                            sql.Append(" ,BMQYCZZDYD_MD E");
                        sql.Append(" where  A.JLBH=" + billId);
                        sql.Append(" and A.BMQID=" + condition.couponId);
                        sql.Append(" and A.JLBH=B.JLBH and A.BMQID=B.BMQID ");
                        if (condition.storeId >= 0)
                            sql.Append(" and A.JLBH=E.JLBH and E.MDID=" + condition.storeId);

                        cmd.CommandText = sql.ToString();
                        //写SQL语句到文件中
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() +
                            "\r\n SQL=" + cmd.CommandText + "\r\n");
                        rd = cmd.ExecuteReader();
                        // If no rule row matches, validDateTime stays DateTime.MinValue, so the
                        // start check below passes, and cr keeps whatever values it was
                        // constructed with.
                        if (rd.Read())
                        {
                            cr.cardType = vipType;
                            cr.billId = billId;
                            cr.payMoney = DbUtils.GetInt(rd, 0);
                            cr.couponId = DbUtils.GetInt(rd, 1);
                            cr.couponMoney = DbUtils.GetDouble(rd, 2);
                            cr.validDate = DbUtils.GetDateTime(rd, 3);
                            cr.limitNumber = DbUtils.GetInt(rd, 4);
                            cr.limitContent = DbUtils.GetString(rd, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            cr.limitNumberVip = DbUtils.GetInt(rd, 6);
                            cr.limitContentVip = DbUtils.GetString(rd, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                            cr.limitNumber_VipType = DbUtils.GetInt(rd, 8);
                            cr.limitContent_VipType = DbUtils.GetString(rd, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                            cr.limitNumber_Day = DbUtils.GetInt(rd, 10);
                            cr.limitContent_Day = DbUtils.GetString(rd, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                            cr.couponBrief = DbUtils.GetString(rd, 12, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);

                            validDateTime = DbUtils.GetDateTime(rd, 13);
                            cr.beginDate = DbUtils.GetDateTime(rd, 14);
                            cr.payType = DbUtils.GetInt(rd, 15);
                            cr.jf = DbUtils.GetDouble(rd, 16);
                        }

                        rd.Close();
                        cmd.Parameters.Clear();
                        // This compares the full date and time of the rule's own start. Unlike the
                        // daily check, the minutes are printed unrounded, so 90 seconds shows as
                        // 1.5.
                        if (validDateTime > serverTime)
                        {
                            TimeSpan tt = validDateTime - serverTime;
                            apiStatus = "距离开抢时间还有" + tt.TotalMinutes.ToString() + "哦！";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = apiStatus;
                            return;
                        }
                        // The limit compared here is the per-member value LIMIT_HY. The wider
                        // limits are checked later by checkBuyCodeCouponLimit.
                        if (condition.quantity > cr.limitNumberVip)
                        {
                            apiStatus = "购买数量超过限制！";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = apiStatus;
                            return;
                        }
                        // Both client totals must equal unit value times quantity. For example, a
                        // payMoney of 500 with quantity 2 requires a totalMoney of exactly 1000.
                        // couponMoney is compared the same way, as doubles with exact equality.
                        if (((cr.payMoney * condition.quantity) != condition.totalMoney) ||
                            ((cr.couponMoney * condition.quantity) != condition.couponMoney))
                        {
                            apiStatus = "数据错误，请从新进入页面！";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = apiStatus;
                            return;
                        }
                        #endregion
                        //获取门店的代码
                        string mdcode = CrmPubUtils.GetMDDM(cmd, mdid);
                        #region 扣积分
                        // In mixed payment, points are deducted through SetPromGift outside any
                        // transaction. The code then falls through to the limit check and the
                        // WeChat order for the cash part.
                        if (cr.payType == 1)
                        {
                            //混合支付--微信+积分
                            WeChatChangeAccoutParameters pros1 = new WeChatChangeAccoutParameters();
                            pros1.storeId = mdid;
                            pros1.storeCode = mdcode;
                            pros1.serverTime = serverTime;
                            pros1.vipId = vipId;
                            pros1.vipType = vipType;
                            pros1.WeChatType = WeChatPointType.OutWeChatJFBDD;
                            pros1.note = "微信预存编码券-混合支付";
                            pros1.pointType = WeChatPointDeRuleType.OutWeChatJFBDD;
                            pros1.cardCode = cardcode;
                            pros1.crmType = CrmPubUtils.crmType.JFBDD;

                            WeiXinOpenCardRuleBillItem item1 = new WeiXinOpenCardRuleBillItem();
                            // The points amount is passed negated, so a jf of 200 becomes -200,
                            // which gives the deduction this region performs.
                            item1.couponMoney = -cr.jf;
                            item1.giftType = 2;
                            item1.vipType = vipType;

                            WeChatBillPrimaryKey key1 = new WeChatBillPrimaryKey();
                            // key1 is filled here. In the points-only branch its seqCouponId
                            // becomes the coupon order number.
                            PromProc.GetPromPrimaryKey(item1, out key1);
                            PromProc.SetPromGift(out apiStatus, cmd, item1, key1, pros1);

                        }
                        else if (cr.payType == 2)
                        {
                            //积分支付
                            WeChatChangeAccoutParameters pros1 = new WeChatChangeAccoutParameters();
                            pros1.storeId = mdid;
                            pros1.storeCode = mdcode;
                            pros1.serverTime = serverTime;
                            pros1.vipId = vipId;
                            pros1.vipType = vipType;
                            pros1.WeChatType = WeChatPointType.OutWeChatJFBDD;
                            pros1.note = "微信预存编码券-积分支付";
                            pros1.pointType = WeChatPointDeRuleType.OutWeChatJFBDD;
                            pros1.cardCode = cardcode;
                            pros1.crmType = CrmPubUtils.crmType.JFBDD;

                            WeiXinOpenCardRuleBillItem item1 = new WeiXinOpenCardRuleBillItem();
                            item1.couponMoney = -cr.jf;
                            item1.giftType = 2;
                            item1.vipType = vipType;

                            WeChatBillPrimaryKey key1 = new WeChatBillPrimaryKey();
                            PromProc.GetPromPrimaryKey(item1, out key1);
                            PromProc.SetPromGift(out apiStatus, cmd, item1, key1, pros1);
                            // SetPromGift signals failure by leaving a non-empty message.
                            if (apiStatus.Length > 0)
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = apiStatus;
                                return;
                            }
                            if (apiStatus.Length == 0)
                            {
                                //预存卷冻结条件判断
                                bool blo1 = false;
                                // Points-only purchases book quantity as Used right away, passing
                                // cr.quantity. The WeChat path books condition.quantity as Occupy
                                // inside its pending-payment transaction.
                                blo1 = conformBuyCodeCouponLimit(out apiStatus, cmd, cr.quantity, serverTime, cr, WeChatPayCouponQuantityResouseType.Used, openId);
                                if (blo1 == false)
                                {
                                    if (string.IsNullOrEmpty(apiStatus))
                                    {
                                        apiStatus = "预存增值编码券，券数量冻结错误！";
                                    }
                                    AppInterfaceData.apiStatus = 1;
                                    AppInterfaceData.info = apiStatus;
                                    return;
                                }

                            }

                            //设置券
                            List<Crm_CouponCodeInfo> Crm_CouponCodeInfo = null;
                            Crm_SaveCouponCode_P crm = new Crm_SaveCouponCode_P();
                            crm.couponCodeList = new List<Crm_SaveCouponCodeItem_P>();
                            crm.vipId = vipId;
                            crm.orderNo = key1.seqCouponId.ToString();
                            crm.storeCode = mdcode;
                            // A single coupon line is sent. Its use window runs from the rule's
                            // BEGINDATE to its ENDDATE, formatted as yyyy-MM-dd.
                            crm.couponCodeList.Add(new Crm_SaveCouponCodeItem_P
                            {
                                codeCouponId = cr.couponId,
                                useBeginDate = (cr.beginDate).ToString("yyyy-MM-dd"),
                                useEndDate = (cr.validDate).ToString("yyyy-MM-dd"),
                                balance = cr.couponMoney,//抵扣多少钱
                                offerQuantity = cr.quantity,
                                promId = 0
                            });
                            ICrmBLL ifBll = new ICrmBLL();
                            // A false result with no message gets a default message. Any non-empty
                            // message counts as failure whatever the return value.
                            if (!ifBll.SaveVipCouponCode(
                                crm,
                                out Crm_CouponCodeInfo,
                                out apiStatus)
                            && string.IsNullOrEmpty(apiStatus))
                            {
                                apiStatus = "crm电子优惠券账户变更失败!";
                            }
                            if (!string.IsNullOrEmpty(apiStatus))
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = apiStatus;
                                return;
                            }
                            // A points-only purchase finishes here with no payload and no WeChat
                            // order or pending record.
                            AppInterfaceData.apiStatus = 0;
                            AppInterfaceData.data = null;

                            return;

                        }

                        #endregion

                        #region 限制判断
                        bool blo = false;
                        // Passing true and condition.quantity, this checks the remaining purchase
                        // limits for mixed and cash payments. On failure its message goes back to
                        // the client.
                        blo = checkBuyCodeCouponLimit(out apiStatus, cmd, condition.quantity, serverTime, cr, openId, true);
                        if (blo == false)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = apiStatus;
                            return;
                        }
                        #endregion
                        string code_time_start = string.Empty;
                        string code_time_stop = string.Empty;
                        string jsapi_ticket = string.Empty;
                        string APISignature = string.Empty;
                        // condition.totalMoney is in hundredths of a yuan, so 1990 becomes 19.9.
                        // The result is used only in the buy note; Total_fee sends the raw value.
                        double totalMoney = Math.Round(((double)condition.totalMoney) / 100, 2);

                        // This one trade number serves as the order-query key, the unified-order
                        // out_trade_no, the pending record code, the WX_PAYJL_BMQ CODE and the
                        // client's code.
                        string OUT_TRADE_NO = BravaLia.Crm.WeChatPay.WxPayApi.GenerateOutTradeNo(vipId);

                        uSucccess.rzstoreId = rzmdid;

                        #region 微信
                        WXZFConfig wXZFConfig = new WXZFConfig();
                        // The loop copies the first configured entry and breaks, so only index 0
                        // is ever used. With an empty list, wXZFConfig keeps its defaults.
                        for (int i = 0; i < CrmAppServerPlatform.WXZFConfigs.Count; i++)
                        {
                            wXZFConfig.appId = CrmAppServerPlatform.WXZFConfigs[i].appId;
                            wXZFConfig.KEY = CrmAppServerPlatform.WXZFConfigs[i].KEY;
                            wXZFConfig.MCHID = CrmAppServerPlatform.WXZFConfigs[i].MCHID;
                            wXZFConfig.SSLCERT_PASSWORD = CrmAppServerPlatform.WXZFConfigs[i].SSLCERT_PASSWORD;
                            wXZFConfig.SSLCERT_PATH = CrmAppServerPlatform.WXZFConfigs[i].SSLCERT_PATH;
                            wXZFConfig.WechatPayUrl = CrmAppServerPlatform.WXZFConfigs[i].WechatPayUrl;
                            wXZFConfig.WechatLimitPay = CrmAppServerPlatform.WXZFConfigs[i].WechatLimitPay;
                            wXZFConfig.publicid = CrmAppServerPlatform.WXZFConfigs[i].publicid;
                            wXZFConfig.BankType = CrmAppServerPlatform.WXZFConfigs[i].BankType;
                            break;
                        }

                        SchInfo schInfo = new SchInfo();
                        PayBaseInfo PayBaseInfo = new PayBaseInfo();
                        SortedDictionary<string, string> ssdc = new SortedDictionary<string, string>();
                        ssdc.Add("Appid", wXZFConfig.appId);
                        ssdc.Add("Sub_Appid", "");
                        ssdc.Add("sub_mch_id", "");
                        ssdc.Add("Trade_type", "JSAPI");
                        // The "MINIAPP" entry is passed to the payment library as UsedType
                        // alongside the JSAPI trade type.
                        ssdc.Add("UsedType", "MINIAPP");//小程序的标记

                        PayBaseInfo.AppPram = ssdc;
                        PayBaseInfo.MerId = wXZFConfig.MCHID;
                        PayBaseInfo.FrontPayUri = "https://api.mch.weixin.qq.com/pay/unifiedorder";
                        PayBaseInfo.SchUri = "https://api.mch.weixin.qq.com/pay/orderquery";
                        // Enum.Parse throws when the configured BankType is not a name in
                        // BankType. The outer catch then reports it as a service error.
                        PayBaseInfo.BankType = (BankType)Enum.Parse(typeof(BankType), wXZFConfig.BankType);
                        PayBaseInfo.FrontEndUrl = "https://www.weixin.qq.com/wxpay/pay.php";
                        PayBaseInfo.Sign = wXZFConfig.KEY;
                        PayLib pay = new PayLib(PayBaseInfo);
                        // This dictionary is built for the order query and then extended below
                        // with the order fields. The unified-order request therefore also carries
                        // transaction_id and out_trade_no.
                        ssdc = new SortedDictionary<string, string>();
                        ssdc.Add("transaction_id", "");
                        ssdc.Add("out_trade_no", OUT_TRADE_NO);
                        schInfo.AppPram = ssdc;
                        schInfo.OrderNumber = OUT_TRADE_NO;

                        // Queries the payment service by the newly generated trade number before
                        // the prepay order is requested.
                        CallBackInfo callBackInfo = pay.Sch(schInfo);
                        #endregion
                        if (jsapi_ticket.Length <= 0)
                        {
                            #region 获取签名等信息
                            EwmInfo Ewm = new EwmInfo();
                            //body String(32) 商品简单描述，该字段请按照规范传递，具体请见参数规定
                            ssdc.Add("Body", cr.couponBrief);
                            ssdc.Add("Nonce_str", CommonUtil.CreateNoncestr(32));
                            ssdc.Add("Out_trade_no", OUT_TRADE_NO);
                            ssdc.Add("Productid", "1");
                            ssdc.Add("Spbill_create_ip", "");
                            // Total_fee is sent in hundredths of a yuan, matching WeChat Pay's fen
                            // unit, which is why no conversion is done here.
                            ssdc.Add("Total_fee", condition.totalMoney.ToString());
                            ssdc.Add("Trade_type", "JSAPI");
                            ssdc.Add("Openid", AppHtml5InterfaceData.openid);
                            ssdc.Add("notify_url", wXZFConfig.WechatPayUrl + "/WeChatPayInformation.ashx");

                            Ewm.AppPram = ssdc;
                            CallBackInfo Calbk = new CallBackInfo();
                            Calbk = pay.GetEwm(Ewm);
                            // A non-null Msg means the order request failed. Returning here leaves
                            // nothing written, since the pending record is saved only after a
                            // successful order.
                            if (Calbk.Msg != null)
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = Calbk.Msg;
                                return;
                            }

                            APISignature = Calbk.CupReserved2;
                            uSucccess.buyNote = "您花费" + totalMoney.ToString() + "元购买" + cr.couponBrief + "，点击确认进行支付。";
                            // CupReserved2 holds the JS API parameter JSON. Its appId is then
                            // replaced with the configured one.
                            uSucccess.jsApi = JsonConvert.DeserializeObject<PayJsApiParameters>(APISignature);
                            uSucccess.jsApi.appId = wXZFConfig.appId;
                            // The prepay id is the rest of package after its "prepay_id=" prefix.
                            uSucccess.prepayId = uSucccess.jsApi.package.Substring(10);
                            uSucccess.code = OUT_TRADE_NO;

                            // The pending window is four minutes from the app server's clock, not
                            // the database time, so a start of 14:03:00 gives a stop of 14:07:00.
                            code_time_start = DateTime.Now.ToString("yyyyMMddHHmmss");
                            code_time_stop = DateTime.Now.AddMinutes(4).ToString("yyyyMMddHHmmss");

                            // This result is set early, but ProSetPayInformation below replaces
                            // AppInterfaceData through its out parameter. That is why the payload
                            // is set again after the commit.
                            AppInterfaceData.apiStatus = 0;
                            AppInterfaceData.data = uSucccess;

                        }

                        #endregion

                        #region 插入待确认单
                        // The record ties the trade number to the member, the activity, the amount
                        // and the prepay id, so the payment can be matched when it is confirmed.
                        ConformPay cpay = new ConformPay();
                        cpay.billId = condition.billId;
                        cpay.billType = 5;
                        cpay.code = OUT_TRADE_NO;
                        cpay.openId = openId;
                        cpay.unionId = unionid;
                        cpay.vipId = vipId;
                        cpay.publicId = gzhid;
                        cpay.serverTime = serverTime;
                        cpay.timeEnd = code_time_stop;
                        cpay.timeStart = code_time_start;
                        cpay.totalMoney = condition.totalMoney;
                        cpay.vipType = vipType;
                        cpay.cardCode = cardcode;
                        cpay.rePay = 1;
                        cpay.prepayId = uSucccess.prepayId;
                        // The pending record, the quantity occupation and the WX_PAYJL_BMQ row
                        // share this transaction and are committed or rolled back together.
                        DbTransaction tran = conn.BeginTransaction();
                        try
                        {
                            // Commands on a connection with an open transaction must be enlisted
                            // in it before they run.
                            cmd.Transaction = tran;
                            PromProc.ProSetPayInformation(out AppInterfaceData, cpay, cmd);
                            // The failure message is copied into apiStatus because apiStatus alone
                            // decides commit or rollback below.
                            if (AppInterfaceData.apiStatus > 0) apiStatus = AppInterfaceData.info;
                            if (apiStatus.Length <= 0)
                            {

                                //预存卷冻结条件判断
                                bool blo1 = false;
                                // Occupies condition.quantity of the coupon for this unpaid order
                                // inside the transaction, so a rollback releases it.
                                blo1 = conformBuyCodeCouponLimit(out apiStatus, cmd, condition.quantity, serverTime, cr, WeChatPayCouponQuantityResouseType.Occupy, openId);
                                if (blo1)
                                {
                                    cmd.Parameters.Clear();
                                    sql.Length = 0;
                                    // Fixed values are concatenated into the text, while CODE and
                                    // the two dates go in as parameters. MDID takes
                                    // condition.storeId, SETMONEY the client's coupon total,
                                    // BILLMDID the activity store and RZMDID the entry store.
                                    sql.Append(" insert into WX_PAYJL_BMQ(CODE,BMQID,MZJE,KSRQ,JSRQ,MDID,SL,SETMONEY,BILLMDID,RZMDID)");
                                    sql.Append(" values(");
                                    sql.Append(" " + DbUtils.SpellSqlParameter(conn, "CODE"));
                                    sql.Append("," + cr.couponId);
                                    sql.Append("," + cr.couponMoney);
                                    DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "KSRQ", "");
                                    DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "JSRQ", "");
                                    sql.Append("," + condition.storeId);
                                    sql.Append("," + condition.quantity);
                                    sql.Append("," + condition.couponMoney);
                                    sql.Append("," + mdid);
                                    sql.Append("," + rzmdid);
                                    sql.Append(")");
                                    cmd.CommandText = sql.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() +
                                            "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    // CODE is declared with size 32 and carries the trade number.
                                    DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", OUT_TRADE_NO);
                                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "KSRQ", cr.beginDate.Date);
                                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", cr.validDate.Date);
                                    cmd.ExecuteNonQuery();
                                    cmd.Parameters.Clear();
                                }
                                else if (string.IsNullOrEmpty(apiStatus))
                                    apiStatus = "预存增值编码券，券数量冻结错误！";
                            }

                            // The rollback branch doesn't set AppInterfaceData itself. The check
                            // after the connection closes turns the message into status 1.
                            if (apiStatus.Length > 0)
                                tran.Rollback();
                            else
                            {
                                tran.Commit();
                                AppInterfaceData.apiStatus = 0;
                                AppInterfaceData.data = uSucccess;
                            }

                        }
                        catch (Exception ex)
                        {
                            // Any exception inside the transaction rolls back all three writes.
                            // The log entry is tagged 2 to set it apart from the open failure (1)
                            // and the outer handler (3).
                            tran.Rollback();
                            apiStatus = "微信服务处理出错";
                            if (ex is EVVONEX.Pub.MyDbException)
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = apiStatus;
                                errInfo = apiStatus + " " + ex.Message;
                            }
                            else
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = apiStatus;
                                errInfo = apiStatus + " " + ex.Message + " " + cmd.CommandText;
                            }
                            //写入错误文件
                            CrmAppServerPlatform.WriteErrorLog("WeChatBuyCouponUnifiedorder 2:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" +
                                 errInfo + "\r\n");

                        }
                        #endregion

                    }
                    catch (Exception ex)
                    {
                        // This catches errors outside the transaction, such as the member and rule
                        // queries, time parsing, the payment-library calls and the points-only
                        // coupon save.
                        apiStatus = "微信服务处理出错";
                        if (ex is EVVONEX.Pub.MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = apiStatus;
                            errInfo = apiStatus + " " + ex.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = apiStatus;
                            errInfo = apiStatus + " " + ex.Message + " " + cmd.CommandText;
                        }
                        //写入错误文件
                        CrmAppServerPlatform.WriteErrorLog("WeChatBuyCouponUnifiedorder 3:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" +
                             errInfo + "\r\n");
                    }
                }
                finally
                {
                    conn.Close();
                }
                // This runs only when control falls through rather than returns. It covers the
                // rollback branch and anything the catch blocks left in apiStatus.
                if (apiStatus.Length > 0)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = apiStatus;
                }
            }
            finally
            {


                // Lowers the counter only when it was raised, that is, when maxpool was positive
                // and the call got past the cap check.
                if (maxpool > 0)
                {
                    PromRuleSearcher.clientCount.Dec(1);
                }
            }
        }


    }
}
