/*
 * Runs the database work that follows a successful WeChat payment, for three kinds of order: a
 * gift-card purchase, a points-mall gift purchase and a stored-value top-up. Each handler first
 * reads the paid order by joining its own order table with WX_PAYJL on condition.code. It then
 * checks the order against a rule and writes its records through the caller's DbCommand,
 * rebuilding one StringBuilder and clearing cmd.Parameters before each statement. Errors travel
 * back through the out msg string, and later steps run only while msg is empty, so callers must
 * read msg. A nested helper builds coupon-rule SELECT text and validates a comma-separated
 * comparison string.
 */
using BravaLia.Pub;
using BravaLia.Crm.AppRule;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using CRMAppServerProc;
using CRMAppServerProc.src.Crm.Server;
using Newtonsoft.Json;
using System.Text;
using BravaLia.Crm.TelvoTix;

using System.Text.RegularExpressions;

namespace BravaLia.Crm.AppServer
{
    //微信购买类优惠券支付成功后的处理类
    public partial class WeChatBuyCouponPayProc
    {
        /// <summary>
        /// 4.微信购买赠送礼品卡支付成功触发动作
        /// </summary>
        /// <param name="msg">输出错误信息</param>
        /// <param name="cmd">数据库操作</param>
        /// <param name="condition">微信支付成功后的动作条件</param>
        private static void PayGiftCardSuccess(out string msg, DbCommand cmd, WeChatPaySuccessCondition condition)
        {
            msg = string.Empty;
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            //获取微信支付的门店id
            CrmConfig m_Bfconfig = CrmPubUtils.GetWechatBfconfig(cmd);
            int hyklx = 0;
            int vipid = 0;
            string hyk_no = string.Empty;
            int gmdjlbh = 0;
            int gzdjlbh = 0;
            double mzje = 0;
            int gmsl = 0;
            int kmid = 0;
            int lbid = 0;
            int zkType = 0;
            double gmzje = 0;
            double sfzje = 0;
            string unionId = string.Empty;
            int publicid = 0;
            int mzid = 0;
            double zsje = 0;
            string imgurl = string.Empty;
            int ztid = 0;
            WeChatBuyGiftCardProc.WeChatGitCardRule ruleitem = new WeChatBuyGiftCardProc.WeChatGitCardRule();
            // msg is still empty at this point, so this log line records only the time and the
            // order code.
            CrmPubUtils.WriteErrorLog("建卡订单:time=" + DateTime.Now.ToString() + "\r\n code=" + condition.code + "\r\n" + msg + "\r\n");//测试日志^_^
            sql.Length = 0;
            // The select list is read by position 0 to 16 below, so adding, removing or reordering
            // a column means shifting every DbUtils.GetX index that follows it.
            sql.Append(" select a.JLBH,a.GZBH,a.MZJE,a.GMSL,a.KMID,a.LBID,a.HYKTYPE as CARTYPE,a.GMZJE,a.SFZJE,b.HYID,b.HYK_NO,b.HYKTYPE,b.UNIONID,b.PUBLICID,a.MZID,a.ZSJE,a.ZTID from CARD_GMJL a,WX_PAYJL b ");
            sql.Append(" where a.CODE=b.CODE");
            sql.Append(" and b.CODE='" + SqlText(condition.code) + "'");
            cmd.CommandText = sql.ToString();
            dr = cmd.ExecuteReader();

            // Only the first row is read. If no row matches, every field keeps its zero default,
            // and the gmdjlbh check below turns that into a "not found" error.
            if (dr.Read())
            {
                gmdjlbh = DbUtils.GetInt(dr, 0);
                gzdjlbh = DbUtils.GetInt(dr, 1);
                mzje = DbUtils.GetDouble(dr, 2);
                gmsl = DbUtils.GetInt(dr, 3);
                kmid = DbUtils.GetInt(dr, 4);
                lbid = DbUtils.GetInt(dr, 5);
                zkType = DbUtils.GetInt(dr, 6);
                gmzje = DbUtils.GetDouble(dr, 7);
                sfzje = DbUtils.GetDouble(dr, 8);
                vipid = DbUtils.GetInt(dr, 9);
                hyk_no = DbUtils.GetString(dr, 10);
                hyklx = DbUtils.GetInt(dr, 11);
                unionId = DbUtils.GetString(dr, 12);
                publicid = DbUtils.GetInt(dr, 13);
                mzid = DbUtils.GetInt(dr, 14);
                zsje = DbUtils.GetDouble(dr, 15);
                ztid = DbUtils.GetInt(dr, 16);
            }
            dr.Close();
            // This is the only early exit before any rule work, so a missing order returns with
            // nothing written.
            if (gmdjlbh <= 0)
            {
                msg = "该单号不存在！";
                return;
            }
            string ztmc = "";
            // cmd is shared by every statement in this method, so named parameters left over from
            // an earlier statement would otherwise be bound to the next one.
            cmd.Parameters.Clear();//释放动态添加参数
            sql.Length = 0;
            // When ZTID has no definition row, ztmc stays empty. It is used only in the SMS text.
            sql.Append($" select ZTMC from CARD_KMZTDEF WHERE ZTID={ztid}");
            cmd.CommandText = sql.ToString();
            dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                ztmc = DbUtils.GetString(dr, 0);
            }
            dr.Close();
            // h5parm carries openid, publicid and unionid into the ledger rows written for each
            // card later in the method.
            AppHtml5Interface h5parm = new AppHtml5Interface();
            h5parm.openid = condition.openid;
            h5parm.publicid = publicid;
            h5parm.unionid = unionId;
            // The database server's clock, not the local clock, supplies accountDate. It drives
            // the purchase-limit check, the JKRQ, DJSJ and CLSJ timestamps, and the yyyy-MM-dd
            // accountDate sent to the card service.
            DateTime accountDate = DbUtils.GetDbServerTime(cmd);
            cmd.Parameters.Clear();//释放动态添加参数

            string hykmobilenumber = string.Empty;//查找会员卡手机号码
            sql.Length = 0;
            // The stored mobile number is decoded by CrmEnCryptUtils.DecSJHM before the SMS is
            // sent. If no row is found it stays empty, and the SMS step is skipped.
            sql.Append(" SELECT B.SJHM FROM HYK_HYXX A,HYK_GKDA B WHERE A.GKID=B.GKID AND A.HYID=" + vipid);
            cmd.CommandText = sql.ToString();
            dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                hykmobilenumber = DbUtils.GetString(dr, 0);
            }
            dr.Close();

            double giftpoint = 0;
            // msg can only be non-empty here after an early return, so in practice this block runs
            // on every path that reaches it.
            if (msg.Length == 0)
            {
                bool isconform = false;
                cmd.Parameters.Clear();//释放动态添加参数
                sql.Length = 0;
                // Only columns 2 to 5 are read, giving the limit counts and texts for all buyers
                // and for members. If no row matches, ruleitem keeps its defaults, and billId and
                // faceId are left unset.
                sql.Append(" select a.jlbh,a.mzid,a.limit,a.limitcontent,a.limit_hy,a.limitcontent_hy,a.xzmz,a.xzje from CARD_GMGZDYDITEM a,CARD_GMGZDYD b where a.jlbh=b.jlbh ");
                sql.Append(" and a.mzid=" + mzid);
                sql.Append(" and b.jlbh=" + gzdjlbh);
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");//测试sql语句^_^
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    ruleitem.billId = gzdjlbh;
                    ruleitem.faceId = mzid;
                    ruleitem.limitNumber = DbUtils.GetInt(dr, 2);
                    ruleitem.limitContent = DbUtils.GetString(dr, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                    ruleitem.limitNumberVip = DbUtils.GetInt(dr, 4);
                    ruleitem.limitContentVip = DbUtils.GetString(dr, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 1000);
                }
                dr.Close();
                cmd.Parameters.Clear();//释放动态添加参数
                // The limit check weighs gmsl cards at accountDate against ruleitem for this
                // unionId. A false result returns with the checker's msg before any points or
                // cards are issued.
                isconform = WeChatBuyGiftCardProc.conformBuyCiftCardLimit(out msg, cmd, gmsl, accountDate, ruleitem, 1, unionId);
                if (!isconform)
                {
                    return;
                }
                cmd.Parameters.Clear();//释放动态添加参数
                sql.Length = 0;
                sql.Append(" select ZSJF,IMGURL from CARD_GMGZDYDITEM where   ");
                sql.Append("  JLBH=" + gzdjlbh);
                sql.Append(" AND MZID=" + mzid);
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");//测试sql语句^_^
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    // The points to grant scale with the quantity: for example, ZSJF 5 with gmsl 3
                    // gives 15 points. If no row matches, giftpoint stays 0, so the points step is
                    // skipped and imgurl stays empty.
                    giftpoint = DbUtils.GetDouble(dr, 0) * gmsl;
                    imgurl = DbUtils.GetString(dr, 1);
                }
                dr.Close();
            }

            // 2.发卡
            int MDID = m_Bfconfig.storeId;
            string MDDM = string.Empty;
            cmd.Parameters.Clear();//释放动态添加参数
            sql.Length = 0;
            sql.Append(" SELECT W.MDID,M.MDDM,M.SHDM FROM WX_MDDY W,MDDY M WHERE W.MDID=M.MDID");
            sql.Append(" AND W.MDID=" + MDID);
            cmd.CommandText = sql.ToString();
            dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                MDID = DbUtils.GetInt(dr, 0);
                MDDM = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
            }
            dr.Close();
            // An empty MDDM covers both a missing WX_MDDY mapping and a blank code. Either way the
            // method stops before points or cards are issued.
            if (string.IsNullOrEmpty(MDDM))
            {
                msg = "发卡门店不存在门店代码！";
                return;
            }

            //2.0新增赠送礼品包
            int billId = 0;
            cmd.Parameters.Clear();
            AppPrize giftPacketRuleItem = new AppPrize();
            // Gift-packet data is loaded only when the order carries an lbid. The name and item
            // list are filled into giftPacketRuleItem, and a sequence value is taken for billId.
            if (lbid > 0)
            {
                giftPacketRuleItem.Inx = -1;
                giftPacketRuleItem.GiftGroupId = lbid;

                sql.Length = 0;
                sql.Append("select LBMC from MOBILE_LPZDEF_YHQ where LBID = " + giftPacketRuleItem.GiftGroupId);
                cmd.CommandText = sql.ToString();
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    giftPacketRuleItem.GiftGroupName = DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 300);
                }
                dr.Close();

                //赠送礼品组礼品
                giftPacketRuleItem.items.Clear();
                sql.Length = 0;
                sql.Append("select LPID,LPLX,JSRQ,JE from MOBILE_LPZDEF_YHQ_ITEM where LBID = " + giftPacketRuleItem.GiftGroupId);
                cmd.CommandText = sql.ToString();
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    AppPrizeItem appPrizeChild = new AppPrizeItem();
                    giftPacketRuleItem.items.Add(appPrizeChild);
                    appPrizeChild.GiftId = DbUtils.GetInt(dr, 0);
                    appPrizeChild.GiftType = DbUtils.GetInt(dr, 1);
                    appPrizeChild.CouponValidDate = DbUtils.GetDateTime(dr, 2);
                    appPrizeChild.CouponMoney = DbUtils.GetDouble(dr, 3);
                    appPrizeChild.GiftNumber = giftPacketRuleItem.GiftGroupNumber;
                    appPrizeChild.jflxid = 0;
                }
                dr.Close();
                // billId becomes the points-change bill id below. When lbid is 0, no sequence is
                // taken and the points change is written with billId 0.
                billId = SeqGenerator.GetSeq("CRMDB", "MOBILE_LPFFZX_HY_MX", 1);
            }


            // WeChatType 12 and pointType 3 are passed to the points change exactly as written
            // here.
            if (giftpoint > 0)
            {
                //赠送积分
                WeChatChangeAccoutParameters param = new WeChatChangeAccoutParameters();
                param.billId = billId;
                param.storeId = MDID;
                param.serverTime = accountDate;
                param.note = "微信礼品卡赠积分";
                param.vipId = vipid;
                param.vipType = hyklx;
                param.WeChatType = 12;
                param.pointType = 3;
                param.cardCode = hyk_no;
                param.crmType = CrmPubUtils.crmType.JFBDD;
                param.storeCode = MDDM;

                WeiXinOpenCardRuleBillItem ruleItems = new WeiXinOpenCardRuleBillItem();
                ruleItems.couponMoney = giftpoint;
                ruleItems.giftType = (int)EnumGiftType.point;
                ruleItems.giftId = 0;
                ruleItems.vipType = hyklx;
                ruleItems.jflxid = 0;

                WeChatBillPrimaryKey BillPk = new WeChatBillPrimaryKey();
                // GetPromPrimaryKey derives the bill key from ruleItems first, and SetPromGift
                // then applies the change under that key. Any msg that SetPromGift sets blocks the
                // card build below.
                PromProc.GetPromPrimaryKey(ruleItems, out BillPk);

                PromProc.SetPromGift(out msg, cmd, ruleItems, BillPk, param);
            }

            double cardBalance = 0;
            int cardCount = 0;
            // The card build runs only when the points step either did not run or left msg empty.
            if (msg.Length == 0)
            {
                bool conform1 = false;

                CRM_VIP_PREPAREBUILDGIFTCASHCARD_P inParam = new CRM_VIP_PREPAREBUILDGIFTCASHCARD_P();
                inParam.storeCode = MDDM;
                inParam.orderBillId = condition.code;
                inParam.cashier = null;
                inParam.accountDate = accountDate.ToString("yyyy-MM-dd");

                inParam.billMoney = gmzje;
                // The discount is the list total minus the amount actually paid, rounded to cents:
                // for example, 200 minus 180.5 gives 19.5.
                inParam.discMoney = Math.Round(gmzje - sfzje, 2);

                inParam.Note = $"微信购买,生成礼品卡";
                inParam.cashCardSellItems = new List<CRM_VIP_PREPAREBUILDGIFTCASHCARD_P_item>();
                // A single sell line asks for gmsl cards of type zkType, each with face value
                // mzje. For example, mzje 100 and gmsl 2 request two cards of 100.
                inParam.cashCardSellItems.Add(new CRM_VIP_PREPAREBUILDGIFTCASHCARD_P_item() { CardTypeID = zkType, Amount = mzje, CardCount = gmsl });

                // If this call fails, the method returns with the service's msg, or a fixed
                // fallback, before any local WX_MZKXX row is written.
                conform1 = TELVOTIXProc.BuildGiftCashCardsell(inParam, out int returnCode, out CRM_VIP_CONFIRMBUILDGIFTCASHCARD_R outParam, out msg);

                if (!conform1)
                {
                    if (string.IsNullOrEmpty(msg))
                    {
                        msg = "存礼品卡失败，使用线程退款";
                    }
                    return;
                }
                // A reported success that returns no cards is also treated as a failure, because
                // the loop below would otherwise write nothing and still mark the order done.
                if (outParam.CashCards == null || outParam.CashCards.Count == 0)
                {
                    msg = "存礼品卡失败，无卡返回";
                    return;
                }

                Log_Error.Error("crm返回微信礼品卡建卡存款", "微信礼品卡建卡存款-conn.Open", returnCode, outParam.CashCards.Count);
                foreach (CRM_VIP_CASHCARDInfo item in outParam.CashCards)
                {
                    // Once the loop ends, cardCount holds the number of cards returned and
                    // cardBalance holds the balance of the last card. The SMS reports both values.
                    cardCount = outParam.CashCards.Count();
                    Log_Error.Error("crm返回微信礼品卡建卡存款22", "微信礼品卡建卡存款-conn.Open", item.CardId, item);

                    cardBalance = item.Balance;

                    cmd.Parameters.Clear();
                    sql.Length = 0;
                    // QCYE takes the requested face value mzje and YE takes the balance the
                    // service returned. JKRQ, YXQ, DJSJ and DJRMC are placeholders from
                    // SpellSqlParameter whose values are bound after CommandText is set.
                    sql.Append("insert into  WX_MZKXX(CARDID,CARDNO,CARDTYPE,CARDNAME,HYID,QCYE,YE,QCZKJE,ZKJE,JKRQ,YXQ,DJSJ,DJR,DJRMC,KMID,MDID,STATUS,CARDIMG,ZTID) ");
                    sql.Append(" values(" + item.CardId);
                    sql.Append(" ,'" + SqlText(item.CardCode) + "'");
                    sql.Append(" ," + item.CardTypeId);
                    sql.Append(" ,'" + SqlText(item.CardTypeName) + "'");
                    sql.Append(" ," + vipid);
                    sql.Append(" ," + mzje);
                    sql.Append(" ," + item.Balance);
                    sql.Append(" ,0");
                    sql.Append(" ,0");
                    DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "JKRQ", "");
                    DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "YXQ", "");
                    DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "DJSJ", "");
                    sql.Append(" ," + CrmAppServerPlatform.Config.userid);
                    DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "DJRMC", "");
                    sql.Append(" ," + kmid);
                    sql.Append(" ," + MDID);
                    sql.Append(" ,0");
                    sql.Append(",'" + SqlText(imgurl) + "'");
                    sql.Append(" ," + ztid);
                    sql.Append(" )");
                    cmd.CommandText = sql.ToString();
                    // The parameter names must match the placeholders spelled above.
                    // DateTime.Parse throws if item.validDate cannot be parsed, and that exception
                    // leaves this method after any rows for earlier cards have already run.
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "JKRQ", accountDate.Date);
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "YXQ", DateTime.Parse(item.validDate));
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", accountDate);
                    DbUtils.AddStrInputParameterAndValue(cmd, 40, "DJRMC", CrmAppServerPlatform.Config.username, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    cmd.ExecuteNonQuery();
                    //测试日志^_^
                    Log_Error.Error("写礼品卡绑定信息", "sql=", sql.ToString(), condition.code);

                    // Each card gets its own JYBH from the WX_MZK_JEZCLJL sequence.
                    int seqId = SeqGenerator.GetSeq("CRMDB", "WX_MZK_JEZCLJL", 1);

                    int mybia = 0;
                    string note = "微信礼品卡建卡存款";
                    #region 核心存款的代码
                    cmd.Parameters.Clear();
                    sql.Length = 0;
                    // The ledger row records the full returned balance as JFJE, rounded to two
                    // places, with DFJE 0 and YE equal to the balance. CLLX is 0 and JLBH is the
                    // rule bill gzdjlbh, and BILLID stores the service's SellBillId as text.
                    sql.Append("insert into WX_MZK_JEZCLJL(JYBH,CARDID,CLSJ,CLLX,JLBH,MDID,ZY,JFJE,DFJE,YE,HYK_NO,UNIONID,OPENID,PUBLICID,BILLID) ");//
                    sql.Append(" values(" + seqId);
                    sql.Append("," + item.CardId);
                    DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "CLSJ", "");
                    sql.Append(" ," + mybia);//cllx
                    sql.Append(" ," + gzdjlbh);
                    sql.Append(" ," + MDID);
                    DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "ZY", "");
                    sql.Append(" ,round(" + item.Balance + ",2)");
                    sql.Append(" ,0");//
                    sql.Append(" ," + item.Balance);
                    sql.Append(" ,'" + SqlText(item.CardCode) + "'");
                    sql.Append(" ,'" + SqlText(h5parm.unionid) + "'");
                    sql.Append(" ,'" + SqlText(h5parm.openid) + "'");
                    sql.Append(" ," + h5parm.publicid);
                    sql.Append(" ,'" + SqlText(Convert.ToString(outParam.SellBillId)) + "'");
                    sql.Append(" )");//UTF8
                    cmd.CommandText = sql.ToString();
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "CLSJ", accountDate);
                    DbUtils.AddStrInputParameterAndValue(cmd, 40, "ZY", note, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    cmd.ExecuteNonQuery();
                    #endregion 核心存款的代码



                    cmd.Parameters.Clear();//释放动态添加参数
                    sql.Length = 0;
                    // WX_CARDXX links the buyer's unionId and publicid to the new card id.
                    sql.Append("insert into  WX_CARDXX(UNIONID,CARDID,PUBLICID) ");
                    sql.Append(" values(");
                    sql.Append(" '" + SqlText(unionId) + "'");
                    sql.Append(" ," + item.CardId);
                    sql.Append(" ," + publicid);
                    sql.Append(" )");
                    cmd.CommandText = sql.ToString();
                    cmd.ExecuteNonQuery();
                    Log_Error.Error("crm返回微信礼品卡建卡存款333", "微信礼品卡建卡存款-conn.Open",
                        item.CardId, sql.ToString());


                    cmd.Parameters.Clear();//释放动态添加参数
                    sql.Length = 0;
                    // CARD_GMJL_KHXX links the purchase order gmdjlbh to each card it produced.
                    sql.Append("insert into  CARD_GMJL_KHXX(JLBH,CARDID) ");
                    sql.Append(" values(" + gmdjlbh);
                    sql.Append(" ," + item.CardId);
                    sql.Append(" )");
                    cmd.CommandText = sql.ToString();
                    cmd.ExecuteNonQuery();
                    Log_Error.Error("crm返回微信礼品卡建卡存款333", "微信礼品卡建卡存款-conn.Open",
                        item.CardId, sql.ToString());
                }
                cmd.Parameters.Clear();//释放动态添加参数
                sql.Length = 0;
                // The STATUS=0 guard moves the order to 2 only from 0, so running it again for an
                // already finished order updates no row.
                sql.Append("update  CARD_GMJL set STATUS=2 ");
                sql.Append(" where JLBH=" + gmdjlbh);
                sql.Append(" and CODE='" + SqlText(condition.code) + "'");
                sql.Append(" and STATUS=0");
                cmd.CommandText = sql.ToString();
                cmd.ExecuteNonQuery();
            }

            //短信通知

            SendShortCode code = new SendShortCode();

            // The SMS goes out only when a mobile number was found and no step reported an error.
            var flag = hykmobilenumber.Length > 0 && !(msg.Length > 0);
            if (flag)//不成功也不通知
            {
                try
                {
                    string message = string.Empty;
                    // Substring(7, 4) takes characters 8 to 11, which are the last four of an
                    // 11-character number. A shorter decoded value throws
                    // ArgumentOutOfRangeException, which the catch below logs.
                    code.Mobile = CrmEnCryptUtils.DecSJHM(hykmobilenumber, cmd);
                    code.mobile = code.Mobile;
                    // cardBalance is the last card's balance, not a total: two cards of 100 read
                    // as "100元2张".
                    string content = string.Format("您手机尾号为" + code.mobile.Substring(7, 4) + "的账户已成功购买" + ztmc + cardBalance.ToString() + "元" + cardCount.ToString() + "张，祝您生活愉快，客服电话：{0}。", m_Bfconfig.customPhone);
                    code.Content = content;
                    code.message = content;
                    code.messageType = (int)CrmSmsSendMessageType.WECHAT;//微信推广
                    ICrmBLL crmBLL = new ICrmBLL();
                    var isSucceed = false;
                    // A successful send clears msg. A failed send is only logged, and msg keeps
                    // its empty value, so the purchase still counts as done.
                    isSucceed = crmBLL.SendVerifycode(code, out message);
                    if (isSucceed)
                    {
                        msg = string.Empty;
                    }
                    else
                    {
                        Log_Error.Error("短信", "结束", content + "发送失败", message);
                    }
                }
                catch (Exception ex)
                {
                    Log_Error.Error("短信", "发送失败=" + code.mobile, ex.Message, condition.code);
                }
            }
            else if (msg.Length > 0)
            {
                // Any specific error text is replaced by this fixed message for the caller. When
                // no mobile was found and msg is empty, neither branch runs.
                msg = "存礼品卡失败，使用线程退款";
            }

        }

        /// <summary>
        /// 8.微信购买支付成功触发动作-积分商城购买礼品
        /// </summary>
        /// <param name="msg">输出错误信息</param>
        /// <param name="cmd">数据库操作</param>
        /// <param name="condition">微信支付成功后的动作条件</param>
        /// <param name="serverTime">服务器时间</param>
        private static void PayJFSCSuccess(out string msg, DbCommand cmd, WeChatPaySuccessCondition condition, DateTime serverTime, string m_authId)
        {
            msg = string.Empty;
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            string unionid = string.Empty;
            string openid = string.Empty;
            int publicid = 0;
            int id = 0;
            int vip_type = 0;
            int mdid = 0;
            int dhid = 0;
            double jfdh = 0;
            double dhje = 0;
            int lpid = 0;
            int lpsl = 0;
            DateTime lpyxq = DateTime.MinValue;
            int exchangeType = 0;
            int pointType = 0;
            BravaLia.Crm.AppRule.WeChatGiftRuleItem giftRuleItem = new BravaLia.Crm.AppRule.WeChatGiftRuleItem();
            cmd.Parameters.Clear();//释放动态添加参数
            sql.Length = 0;
            // The select list is read by position 0 to 13 below, so the indices must follow any
            // change to the columns.
            sql.Append(" select a.UNIONID,a.OPENID,a.PUBLICID,a.HYID,a.HYKTYPE,a.MDID,a.GZJLBH,a.DHJF,a.DHJE,a.LPID,a.LPSL,a.LJYXQ,a.THFS,a.ICLFS from WX_PAYJL_JFSC a,WX_PAYJL b");
            sql.Append(" where a.CODE=b.CODE and a.CODE='" + SqlText(condition.code) + "'");
            cmd.CommandText = sql.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");//测试sql语句^_^
            dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                unionid = DbUtils.GetString(dr, 0);
                openid = DbUtils.GetString(dr, 1);
                publicid = DbUtils.GetInt(dr, 2);
                id = DbUtils.GetInt(dr, 3);
                vip_type = DbUtils.GetInt(dr, 4);
                mdid = DbUtils.GetInt(dr, 5);
                dhid = DbUtils.GetInt(dr, 6);
                jfdh = DbUtils.GetDouble(dr, 7);
                dhje = DbUtils.GetDouble(dr, 8);
                lpid = DbUtils.GetInt(dr, 9);
                lpsl = DbUtils.GetInt(dr, 10);
                lpyxq = DbUtils.GetDateTime(dr, 11);
                exchangeType = DbUtils.GetInt(dr, 12);
                pointType = DbUtils.GetInt(dr, 13);
            }
            else
            {
                // This text does not survive: msg is an out argument of LookupPromGiftRule below,
                // which assigns it again.
                msg = "无此单据！";
            }
            dr.Close();
            cmd.Parameters.Clear();//释放动态添加参数
            // The rule lookup also overwrites mdid through its out parameter, so the store used
            // for the points change and the WX_JFFLJL row comes from the rule, not the order. A
            // false result returns with the lookup's msg.
            bool isConform = PromRuleSearcher.LookupPromGiftRule(
                out msg, out giftRuleItem, cmd, dhid, vip_type, lpid, serverTime, publicid, out mdid, m_authId, false);
            if (!isConform)
            {
                return;
            }

            if (null == giftRuleItem)
            {
                isConform = false;
                msg = "没有活动规则！";
                return;
            }
            

            // GiftNumber is set to the bought quantity before WeChatConformGiftLimit counts it
            // against the gift limit in step 3.
            giftRuleItem.GiftNumber = lpsl;
            //1.积分兑换-积分扣减
            int billId = SeqGenerator.GetSeq("CRMDB", "WX_JFFLJL", 1);
            cmd.Parameters.Clear();//释放动态添加参数
            sql.Length = 0;
            int jflxid = 0;
            // Points are deducted only when the order has a positive point price.
            if (string.IsNullOrEmpty(msg) && jfdh > 0)
            {
                string storeCode = CrmPubUtils.GetMDDM(cmd, mdid);

                //积分和余额扣除都是普通的放变动
                WeChatChangeAccoutParameters param = new WeChatChangeAccoutParameters();
                param.billId = billId;
                param.storeId = mdid;
                param.serverTime = serverTime;
                param.vipId = id;
                param.vipType = vip_type;
                param.WeChatType = (int)CrmAppServerPlatform.WeChatOpType.微信积分商城购买礼品;
                param.note = "微信积分商城购买礼品";
                param.pointType = pointType;
                param.cardCode = string.Empty;
                param.crmType = CrmPubUtils.crmType.JFFLZX_CZ;
                param.storeCode = storeCode;

                WeiXinOpenCardRuleBillItem ruleItems = new WeiXinOpenCardRuleBillItem();
                // The change is written as a negative amount, so a jfdh of 500 posts a change of
                // -500 points.
                ruleItems.couponMoney = (-jfdh);
                ruleItems.giftType = (int)EnumGiftType.point;//礼品类型是积分（积分抵用）
                ruleItems.giftId = dhid;
                ruleItems.vipType = vip_type;
                WeChatBillPrimaryKey BillPk = new WeChatBillPrimaryKey();
                PromProc.GetPromPrimaryKey(ruleItems, out BillPk);
                // jflxid records the points-change key in JFBDJLBH. It stays 0 when no points were
                // deducted.
                jflxid = BillPk.seqPointId;
                //26.微信积分商城积分扣减
                PromProc.SetPromGift(out msg, cmd, ruleItems, BillPk, param);
            }

            //2.积分兑换-领取礼品

            if (msg.Length == 0)
            {
                cmd.Parameters.Clear();//释放动态添加参数
                sql.Length = 0;
                // LX is written as 2 and STATUS as 0. DJSJ and LJYXQ are placeholders whose values
                // are bound after CommandText is set.
                sql.Append(" insert into WX_JFFLJL(JYBH,UNIONID,OPENID,PUBLICID,HYID,HYKTYPE,MDID,GZJLBH,DHJF,DHJE,DJSJ,LX,LPID,LPSL,LJYXQ,STATUS,THFS,JFBDJLBH)");
                sql.Append(" values(" + billId);
                sql.Append(",'" + SqlText(unionid) + "'");
                sql.Append(",'" + SqlText(openid) + "'");
                sql.Append("," + publicid);
                sql.Append("," + id);
                sql.Append("," + vip_type);
                sql.Append("," + mdid);
                sql.Append("," + dhid);
                sql.Append("," + jfdh);
                sql.Append("," + dhje);
                DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "DJSJ", "");
                sql.Append("," + 2);
                sql.Append("," + lpid);
                sql.Append("," + lpsl);
                DbUtils.SpellSqlParameter(cmd.Connection, sql, ",", "LJYXQ", "");
                sql.Append("," + 0);
                sql.Append("," + exchangeType);
                sql.Append("," + jflxid);
                sql.Append(")");//UTF8
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");//测试sql语句^_^
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", serverTime);
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "LJYXQ", lpyxq);
                cmd.ExecuteNonQuery();
            }

            //3.积分兑换-扣减礼品数量
            if (msg.Length == 0)
            {
                isConform = false;
                cmd.Parameters.Clear();//释放动态添加参数
                // The limit check runs after the exchange record is inserted. A false result with
                // no message from the checker gets a default "limit exceeded" text.
                isConform = PromProc.WeChatConformGiftLimit(out msg, cmd, serverTime, giftRuleItem, id, vip_type, dhid);
                if (!isConform && string.IsNullOrEmpty(msg))
                {
                    msg = "礼品兑换数量已超限制!";
                }
            }
        }

        /// <summary>
        /// 2.微信购买支付成功触发动作-优惠券充值
        /// </summary>
        /// <param name="msg">输出错误信息</param>
        /// <param name="cmd">数据库操作</param>
        /// <param name="condition">微信支付成功后的动作条件</param>
        public static void BuyCashCardSuccess(out string msg, DbCommand cmd, WeChatPaySuccessCondition condition, string m_authId)
        {
            DbDataReader dr = null;
            StringBuilder sql = new StringBuilder();
            msg = string.Empty;
            cmd.Parameters.Clear();//释放动态添加参数
            int jlbh = 0;
            int dydjlbh = 0;
            int gzdid = 0;
            int gzdinx = 0;
            double czje = 0;
            int lbid = 0;
            double zfje = 0;
            int publicid = 0;
            int vipid = 0;
            string unionid = string.Empty;
            int hyklx = 0;
            string hyk_no = string.Empty;

            sql.Length = 0;
            // The select list is read by position 0 to 11 below.
            sql.Append(" select a.JLBH,a.DYDJLBH,a.GZDID,a.GZDINX,a.CZJE,a.LBID, a.ZFJE,a.VIPID,a.UNIONID,a.PUBLICID,b.HYKTYPE,b.HYK_NO from WX_CZZHGMJL a,WX_PAYJL b ");
            sql.Append(" where a.CODE=b.CODE");
            sql.Append(" and b.CODE='" + SqlText(condition.code) + "'");
            cmd.CommandText = sql.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");//测试sql语句^_^
            dr = cmd.ExecuteReader();
            if (dr.Read())
            {
                jlbh = DbUtils.GetInt(dr, 0);
                dydjlbh = DbUtils.GetInt(dr, 1);
                gzdid = DbUtils.GetInt(dr, 2);
                gzdinx = DbUtils.GetInt(dr, 3);
                czje = DbUtils.GetDouble(dr, 4);
                lbid = DbUtils.GetInt(dr, 5);
                zfje = DbUtils.GetDouble(dr, 6);
                vipid = DbUtils.GetInt(dr, 7);
                unionid = DbUtils.GetString(dr, 8);
                publicid = DbUtils.GetInt(dr, 9);
                hyklx = DbUtils.GetInt(dr, 10);
                hyk_no = DbUtils.GetString(dr, 11);
            }
            dr.Close();
            // A missing order leaves jlbh at 0 and stops here, before any rule lookup or payment.
            if (jlbh <= 0)
            {
                msg = "该单号不存在";
                return;
            }



            AppHtml5Interface h5parm = new AppHtml5Interface();
            h5parm.openid = condition.openid;
            h5parm.publicid = publicid;
            h5parm.unionid = unionid;
            DateTime accountDate = DbUtils.GetDbServerTime(cmd);

            BravaLia.Crm.AppRule.WeChatCashCardRuleItem ruleitem = new BravaLia.Crm.AppRule.WeChatCashCardRuleItem();
            int bindCardExceType = 0;//0购买储值卡1.绑定储值卡
            //1.购买储值卡或者绑定储值卡规则获取
            bool conform = PromRuleSearcher.LookupPromCZKRule(out msg,
                out ruleitem,
                cmd,
                dydjlbh,
                lbid,
                accountDate,
                publicid,
                gzdinx,
                out bindCardExceType, m_authId, true);
            if (!conform)
            {
                return;
            }

            if (null == ruleitem)
            {
                msg = "没有活动规则！";
                return;
            }

            // The gift group is granted once, with GiftGroupNumber 1, before the top-up is
            // submitted. The msg from this call is assigned again by Submit_VIPPAYACCONT below.
            if (lbid > 0)
            {
                //2.赠送礼品组礼品
                WeChatMemberCardInfo memberCardInfo = new WeChatMemberCardInfo();
                memberCardInfo.vipId = vipid;
                memberCardInfo.vipType = hyklx;
                memberCardInfo.cardCode = hyk_no;

                BravaLia.Crm.AppRule.AppPrize giftPacketRuleItem = new BravaLia.Crm.AppRule.AppPrize();
                giftPacketRuleItem.Inx = -1;
                giftPacketRuleItem.GiftGroupId = lbid;
                giftPacketRuleItem.GiftGroupNumber = 1;

                int stayPointFlag = 0;
                bool issuccess = PromProc.WeChatSubmitGiftGroupNoLimit(
              out msg,
              giftPacketRuleItem,
              (int)CrmAppServerPlatform.WeChatOpType.购买储值卡,
              stayPointFlag,
              cmd,
              jlbh,
              accountDate,
              (int)CrmAppServerPlatform.WeChatOpType.赠优惠卷, "购买储值卡赠礼包", 0, 1, CrmPubUtils.crmType.JFBDD, h5parm, memberCardInfo);
            }

            //3.购买储值卡或者绑定储值卡提交

            //webservice提交

            string c_orderno = "wx" + 1.ToString().PadLeft(2, '0') + System.DateTime.Now.ToString("yyMMddHHmm") + jlbh.ToString().PadLeft(10, '0');
            // The order number sent below is "wx", then "01", then the local time as ten
            // yyMMddHHmm digits, then jlbh padded to ten digits. For example, jlbh 123 ends in
            // 0000000123.
            ICrmBLL crmBLL = new ICrmBLL();

            WeChatCZKPayInfo inParam = new WeChatCZKPayInfo();
            inParam.vipid = vipid;
            inParam.paymoney = czje;
            // cashierCode, posid and storeCode are fixed literals here. They do not come from the
            // order or from configuration.
            inParam.cashierCode = "000";
            inParam.posid = "888888";
            inParam.billId = jlbh;
            inParam.accountDate = accountDate.Date.ToString("yyyy-MM-dd");
            inParam.storeCode = "01";

            inParam.orderNo = c_orderno;


            WeChatCZKPayInfo vipPayInfo = inParam;


            CrmPayReturn outParam = new CrmPayReturn();

            // A false result replaces msg with a fixed top-up failure text. A true result that
            // still carries a msg returns without recording the limit usage.
            bool isSucceed = crmBLL.Submit_VIPPAYACCONT(vipPayInfo, out outParam, out msg);

            if (!isSucceed)
            {
                msg = "会员充值失败！";
            }
            else
            {
                if (msg.Length > 0)
                {
                    return;
                }

                // The purchase is counted against the rule's limit only after the payment has
                // succeeded. A false result replaces msg with a fixed over-limit text.
                bool isconform = PromProc.WeChatComitCZKLimit(out msg, cmd, ruleitem, vipid, dydjlbh, accountDate, h5parm);
                if (!isconform)
                {
                    msg = "提交-购买超过限制数量";
                    return;
                }
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' literal: for example, a'b
        /// becomes a''b. A null value passes through as null, and concatenating it gives an empty
        /// literal ''.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public  partial class WeChatPayBuyCouponRule
        {
            //文件头部
            private string GetCouponRuleSql = $@" select a.*,b.MDJH,c.XM as XDYJY from MYKRULE a 
              left join MDDY b on a.MDID=b.MDID 
               left join YYDY c on a.XDYJY=c.YYID
               where a.PROPERTY1=1 and a.FLAG=0
";
            //{0}:条件部分
            private string GetCouponRuleSqlCondition = @"{0}";

            //文件尾部
            private string GetCouponRuleSqlOrderByYXQ_Z = string.Concat(@"
              order by yxq_z desc
");


            public int day { get; set; }
            public string useRelationContent { get; set; }
            /// <summary>
            /// Accepts entries of the form N-opM or N-op-M, separated by commas, where op is one or
            /// more &gt; or &lt; characters, optionally followed by =. Examples are 1-&gt;3 and
            /// 2-&lt;=5. Null or empty input passes.
            /// </summary>
            public bool CheckUseRelationContent(string content, out string msg)
            {
                msg = string.Empty;
                // Because the pattern allows digit runs of any length, the int.Parse calls below
                // throw OverflowException for numbers beyond the int range, instead of returning
                // false.
                string patten = @"^((\d+)-((>)+=?|((<)+=?))-?)(\d+)(,(\d+)-((>)+=?|((<)+=?))-?(\d+))*$";
                if (string.IsNullOrEmpty(content))
                {
                    return true;
                }
                if (!Regex.IsMatch(content, patten))
                {
                    msg = "使用说明规则格式错误";
                    return false;
                }
                //1.验证数字的唯一性
                string[] items = content.ToString().Split(',');
                int[] nums = new int[items.Length];
                for (int i = 0; i < items.Length; i++)//1>3,2>=3,,3<5,4<=5
                {
                    string[] item = items[i].Split('-');
                    string v = item[0].ToString();//1
                    for (int j = i + 1; j < items.Length; j++)
                    {
                        string[] item2 = items[j].Split('-');
                        string v2 = item2[0].ToString();//1,2,3,4
                        if (v == v2)
                        {
                            msg = "使用说明重复,请修改";
                            return false;
                        }
                    }
                    nums[i] = int.Parse(v);
                }
                //2.验证>小的值比较<大的数大。支付宝和微信通用，这个算法好耗时
                for (int j = 0; j < items.Length; j++)
                {
                    string[] item = items[j].Split('-');
                    int num = int.Parse(item[0].ToString());
                    // Example: for 2->3,1-<5, j=0 gives num 2 against <5, which passes, but j=1
                    // gives num 1 against >3, and 1<3 fails. For 1->3,5-<4, both directions pass.
                    for (int i = 0; i < items.Length; i++)//j=2,i=3,j=3;i=4
                    {
                        if (i == j)
                        {
                            continue; ;
                        }
                        string[] item1 = items[i].Split('-');

                        string v = item1[1].ToString();
                        if (v.ToString().IndexOf('>') >= 0)
                        {
                            // With the N-op-M form, Split('-') yields three parts and M is
                            // item1[2]. With N-opM it yields two parts, and M is the trailing
                            // digits of the operator part: >=3 gives 3.
                            int num2 = int.Parse(item1.Length > 2 ? item1[2].ToString() : Regex.Match(v, @"\d+$").Value);//3,5

                            if (num < num2)//0,1--->0<1<1预料之中
                            {
                                msg = "使用说明验证发现 大于号-后面比较的数必须大于本身";
                                return false;
                            }
                        }
                        if (v.ToString().IndexOf('<') >= 0)
                        {
                            int num2 = int.Parse(item1.Length > 2 ? item1[2].ToString() : Regex.Match(v, @"\d+$").Value);//[0].[1]=3.5
                            if (num > num2)//1
                            {
                                msg = "使用说明验证发现 小于号-后面比较的数必须小于本身";
                                return false;
                            }
                        }
                    }
                }

                return true;
            }



            /// <summary>
            /// Builds the FLAG=2 coupon-rule query, joined with wxkqfa for a thumbnail. jciname is
            /// quoted into a LIKE '%...%' filter. long.Parse(kjid) throws for null or non-numeric
            /// text, and the parsed value limits MYKID to the KJID rows of WX_KJMDGX whose MDID
            /// equals it.
            /// </summary>
            public string GetCouponRuleSqlNew(string jciname,string kjid)
            {
                // This local variable hides the field of the same name, so the FLAG=0 query text
                // in the field is not used here.
                string GetCouponRuleSql = $@" select a.*,b.MDJH as MDJHN,c.XM as XDYJY,d.imgurl as thumbNmail from MYKRULE a 
                  left join MDDY b on a.MDID=b.MDID 
                   left join YYDY c on a.XDYJY=c.YYID
                   left join wxkqfa d on d.ruleno=a.MYKID
                   where a.PROPERTY1=1 and a.FLAG=2    and MYKNAME like '%{SqlText(jciname)}%' and a.MYKID in (select KJID from WX_KJMDGX where MDID = {long.Parse(kjid)}) ";
                return GetCouponRuleSql;
            }




            /// <summary>
            /// Appends the order by yxq_z desc tail to the query from GetCouponRuleSqlNew. The
            /// arguments are passed through unchanged.
            /// </summary>
            public string SetTwo(string item,string kjid)
            {
                var a=GetCouponRuleSqlNew(item,kjid);
                var sql = string.Concat(
                    a,
                   GetCouponRuleSqlOrderByYXQ_Z);
                return sql;
            }
            /// <summary>
            /// Joins the FLAG=0 head, the caller's condition text and the order-by tail.
            /// multiCondition is inserted verbatim through the {0} template, directly after
            /// a.FLAG=0 and before the ORDER BY, so it must be valid SQL in that position.
            /// </summary>
            public string SetOne(string multiCondition)
            {
                var sql = string.Concat(
                    GetCouponRuleSql,
                    string.Format(GetCouponRuleSqlCondition, multiCondition),
                    GetCouponRuleSqlOrderByYXQ_Z);
                return sql;
            }
        }


    }
}
