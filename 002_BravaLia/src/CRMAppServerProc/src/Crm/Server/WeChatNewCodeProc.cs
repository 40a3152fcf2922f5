/*
 * Serves the WeChat invite-reward (拉新) campaign: it reads a member's current standing, lists each
 * reward tier with its remaining stock, lists invited friends' nicknames, and claims a tier's
 * coupon gift. Each public method opens its own CRMDB connection and resolves the caller to a
 * member through PromProc.FindVipBaseInformation on one shared command. It then reads the bill's
 * tiers from PromRuleSearcher.ShareRulePool. The first three methods find the active bill by date,
 * while the claim takes the bill id from its input. Invite counts come from MOBLE_CARD_LXJL,
 * issued totals per tier from MOBILE_CARDLXZX and per-member claims from MOBILE_CARDLX_LQJL.
 * Failures come back in CrmAppInterface as apiStatus 1 with a message, and success puts the
 * payload in data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using ZXing.QrCode;
using System.Drawing.Imaging;
using EVVONEX.Pub;
using System.Security.Cryptography;
using System.Resources;
using BravaLia.Pub;
using BravaLia.Crm.AppServer;
using Newtonsoft.Json.Linq;
using BravaLia.Crm.AppRule;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;

namespace CRMAppServerProc.src.Crm.Server
{
    /// <summary>
    /// 拉新规则
    /// </summary>
    public class NewCodeRuleOut
    {
        /// <summary>
        /// Id of the active bill found by date; set only after a bill is found.
        /// </summary>
        public int billId = 0;
        public string peppleInfo = string.Empty;        // 拉新人员描述
        /// <summary>
        /// Receives the matched tier item, or null once the member has already claimed it; stays
        /// null when no tier is matched.
        /// </summary>
        public Object data = null;                      // 乐享赢礼规则      
        public string ruleDetail = string.Empty;        //活动说明
        /// <summary>
        /// Example: a tier with limitPeople 100 and 100 already issued in YFFSL sets this to true.
        /// </summary>
        public bool isLimit = false;                    // 发放数量是否已达到规则设置的上限
        /// <summary>
        /// Set at the same moment the matched tier is cleared, so isGet true always comes with data
        /// null.
        /// </summary>
        public bool isGet = false;                      //用户是否已经达到此条规则
        /// <summary>
        /// Written only when the invite count is above 0; otherwise it stays 0.
        /// </summary>
        public int getPeople = 0;                       //用户已经拉新人数
        /// <summary>
        /// Copied from the matched tier's couponMoney; stays 0 when no tier is matched.
        /// </summary>
        public double getMoney = 0;                     //可以领取的额度
        /// <summary>
        /// Holds the member id DES-encrypted by CrmEnCryptUtils.DESEncrypt with a fixed key string,
        /// not the raw id.
        /// </summary>
        public string qrCode = string.Empty;              //会员编码
    }


    /// <summary>
    /// 赠送券入参
    /// </summary>
    public class submitCouponNewCode
    {

        /// <summary>
        /// Used directly as the bill id for the rule lookup, the invite count and every claim
        /// write.
        /// </summary>
        public int billId { get; set; }

        /// <summary>
        /// Matched against the inx of the bill's tiers; no match gives the '规则有误！' reply.
        /// </summary>
        public int inx { get; set; }                    //送券规则定义的编号

        public submitCouponNewCode()
        {
            billId = 0;
            inx = 0;
        }
    }


    /// <summary>
    /// 奖品列表
    /// </summary>
    public class getGiftNumber
    {
        public List<WeChatCouponList> giftList { get; set; }

        public getGiftNumber()
        {
            // Starts null, not as an empty list.
            giftList = null;
        }
    }



    /// <summary>
    /// 微信乐享赢礼
    /// </summary>
    public class WeChatNewCodeProc
    {

        /// <summary>
        ///  获取乐享赢礼规则
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetNewCodeRuleList(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {

            // strMsg also acts as the failure flag: a non-empty value at the end forces apiStatus
            // 1.
            string strMsg = string.Empty;
            string exceptionInfo = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            NewCodeRuleOut returnInfo = new NewCodeRuleOut();

            int VipId = 0;
            int billId = 0;
            int vipType = 0;
            
            // The connection is only created here; Open runs in its own try so that an open
            // failure can be logged and returned before the main try, whose finally closes the
            // connection.
            DbConnection condb = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = condb.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sbSql = new StringBuilder();

            try
            {
                condb.Open();
            }
            catch (Exception er)
            {
                strMsg = "微信服务处理出错";
                // MyDbException messages are logged alone, while other exceptions also append
                // cmd.CommandText to the logged text.
                if (er is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    exceptionInfo = strMsg + " " + er.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    exceptionInfo = strMsg + " " + er.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetNewCodeRuleList:unionid=" + AppHtml5InterfaceData.unionid
                    + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + exceptionInfo + "\r\n");
                return;
            }

            try
            {

                #region 根据用户传递获取会员Id
                WeChatMemberCardInfo memberCardInfo = null;
                // The out parameter replaces AppInterfaceData with the lookup's response. An
                // apiStatus above 0 is returned to the caller unchanged, and memberCardInfo is
                // read only after that check.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberCardInfo, AppHtml5InterfaceData, cmd);

                if (AppInterfaceData.apiStatus > 0)
                {
                    return;
                }
                //会员Id
                VipId = memberCardInfo.vipId;
                vipType = memberCardInfo.vipType;

                returnInfo.qrCode = CrmEnCryptUtils.DESEncrypt(VipId.ToString(), "YOUR_KEY");
                #endregion

                // The database server's clock, not this process's, decides which campaign counts
                // as active.
                DateTime dtSJ = DbUtils.GetDbServerTime(cmd);

                sbSql.Length = 0;
                // Active campaigns are STATUS=2 rows whose KSRQ..JSRQ range contains today's date.
                // Ordering by JLBH descending and reading one row picks the highest bill number
                // when several campaigns overlap.
                sbSql.Append("select JLBH from MOBLIE_CARD_LXDYD where STATUS=2");
                // The helper gets the connection, the builder, the ' and ' connector and the name
                // SJ; the SJ value is bound after the text is set.
                DbUtils.SpellSqlParameter(cmd.Connection, sbSql, " and ", "SJ", "");
                sbSql.Append(" between KSRQ and JSRQ order by JLBH desc");
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                // Only the date part is bound, so a call at 15:30 is compared as midnight of that
                // day.
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "SJ", dtSJ.Date);
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    billId = DbUtils.GetInt(reader, 0);
                }
                reader.Close();
                // Clearing removes SJ so it is not sent with the later statements, which put their
                // values into the SQL text.
                cmd.Parameters.Clear();
                // billId stays 0 when no row matched, which means no campaign is running today.
                if (billId <= 0)
                {
                    strMsg = "活动暂未开始！敬请期待！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    return;
                }
                else
                {
                    int peopleNumber = 0;
                    returnInfo.billId = billId;

                    //查询活动规则池子
                    WeChatShareRuleBill shareRuleBill = BravaLia.Crm.AppServer.PromRuleSearcher.ShareRulePool.GetRule(billId, AppHtml5InterfaceData.m_authId);
                    // item starts as a fresh instance rather than null, so that instance is what
                    // gets tested below when the member has invites but reaches no tier.
                    WeChatShareRuleBillItem item = new WeChatShareRuleBillItem();
                    if (shareRuleBill != null && shareRuleBill.item.Count > 0)
                    {

                        returnInfo.ruleDetail = shareRuleBill.ruleDetail;
                        //查询会员所获取的人数
                        sbSql.Length = 0;
                        cmd.Parameters.Clear();
                        // Counts invitations recorded for this member (LXHYID) under this bill
                        // (GZJLBH); the ids are appended as text rather than bound.
                        sbSql.Append(" select count(*) from  MOBLE_CARD_LXJL where LXHYID=").Append(VipId);
                        sbSql.Append(" and GZJLBH=").Append(billId);
                        cmd.CommandText = sbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        reader = cmd.ExecuteReader();
                        if (reader.Read())
                        {
                            peopleNumber = DbUtils.GetInt(reader, 0);
                        }
                        reader.Close();

                        if (peopleNumber > 0)
                        {
                            returnInfo.getPeople = peopleNumber;
                            #region 获取所获取人数所在的规则

                            // Takes the first tier, in the pool's item order, whose standardNumber
                            // the count reaches. With tiers 10, 5, 3 and 6 invites it picks 5,
                            // while an ascending list 3, 5, 10 would pick 3.
                            for (int i = 0; i < shareRuleBill.item.Count; i++)
                            {
                                if (peopleNumber >= shareRuleBill.item[i].standardNumber)
                                {
                                    item = shareRuleBill.item[i];
                                    break;
                                }
                            }

                            #endregion
                        }
                        else
                        {
                            // With zero invites nothing is matched, so getMoney, data and isGet
                            // keep their defaults.
                            item = null; //会员缺人数不符合
                        }

                        //可以领取的额度
                        if (item != null && item.inx > 0)
                        {
                            // Reached only for a non-null item whose inx is above 0.
                            returnInfo.getMoney = item.couponMoney;

                            #region 判断会员是否已领取

                            bool isGet = false;   //判断会员是否领取

                            sbSql.Length = 0;
                            cmd.Parameters.Clear();
                            // Any MOBILE_CARDLX_LQJL row for this bill, tier (XH) and member
                            // counts as already claimed; the selected columns are not read.
                            sbSql.Append(" select * from MOBILE_CARDLX_LQJL where JLBH=").Append(shareRuleBill.billId);
                            sbSql.Append(" and XH=").Append(item.inx);
                            sbSql.Append(" and HYID=").Append(VipId);
                            cmd.CommandText = sbSql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            reader = cmd.ExecuteReader();
                            if (reader.Read())
                            {
                                isGet = true;
                                returnInfo.isGet = true;
                            }
                            reader.Close();
                            if (isGet)
                            {
                                // Clearing item makes data null below, so a member who has claimed
                                // sees isGet true and no tier.
                                item = null;//会员已经领取
                            }
                            else
                            {
                                #region   判断此规则总额是否领完

                                sbSql.Length = 0;
                                cmd.Parameters.Clear();
                                int givingFreqSum = 0;
                                // YFFSL is the tier's issued count; with no row it stays 0 and the
                                // tier counts as not exhausted.
                                sbSql.Append("select YFFSL from MOBILE_CARDLXZX  where JLBH=").Append(shareRuleBill.billId);
                                sbSql.Append(" and XH=").Append(item.inx);
                                cmd.CommandText = sbSql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                reader = cmd.ExecuteReader();
                                if (reader.Read())
                                {
                                    givingFreqSum = DbUtils.GetInt(reader, 0);
                                }
                                reader.Close();

                                //是否发放完
                                if (item.limitPeople <= givingFreqSum)
                                {
                                    returnInfo.isLimit = true;
                                }
                                else
                                    returnInfo.data = item;
                                #endregion

                            }

                            // This runs after both branches, so data ends as the tier, or null
                            // after a claim, whatever isLimit holds.
                            returnInfo.data = item;

                            #endregion
                        }
                    }
                    else
                    {
                        strMsg = "活动内容暂未定义，敬请期待！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = strMsg;
                        return;
                    }
                }

            }
            catch (Exception er)
            {
                strMsg = "微信服务处理出错";
                if (er is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    exceptionInfo = strMsg + " " + er.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    exceptionInfo = strMsg + " " + er.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetNewCodeRuleList:unionid=" + AppHtml5InterfaceData.unionid
                    + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + exceptionInfo + "\r\n");
                return;
            }
            finally
            {
                // Also runs for the early returns inside the try, so every path past a successful
                // Open closes the connection.
                condb.Close();
            }

            if (strMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = strMsg;
            }
            // data is set only on this path; the early returns leave it unset.
            AppInterfaceData.data = returnInfo;
        }



        /// <summary>
        /// 获取乐享赢礼奖品聚合
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetNewCodeGiftNumber(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {

            string strMsg = string.Empty;
            string exceptionInfo = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            // Replaced by the tier list from GetRule on success, so the caller receives tier
            // objects carrying their computed reMainGift.
            List<WeChatShareRuleBillItem> returnInfoList = new List<WeChatShareRuleBillItem>();

            int VipId = 0;
            int billId = 0;
            int vipType = 0;

            DbConnection condb = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = condb.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sbSql = new StringBuilder();

            try
            {
                condb.Open();
            }
            catch (Exception er)
            {
                strMsg = "微信服务处理出错";
                if (er is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    exceptionInfo = strMsg + " " + er.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    exceptionInfo = strMsg + " " + er.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetNewCodeRuleList:unionid=" + AppHtml5InterfaceData.unionid
                    + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + exceptionInfo + "\r\n");
                return;
            }

            try
            {

                #region 根据用户传递获取会员Id
                WeChatMemberCardInfo memberCardInfo = null;
                // Same member lookup and early return as in WeChatGetNewCodeRuleList.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberCardInfo, AppHtml5InterfaceData, cmd);

                if (AppInterfaceData.apiStatus > 0)
                {
                    return;
                }
                //会员Id
                VipId = memberCardInfo.vipId;
                vipType = memberCardInfo.vipType;
                #endregion


                DateTime dtSJ = DbUtils.GetDbServerTime(cmd);

                sbSql.Length = 0;
                // Same active-campaign query as the rule list: STATUS=2, today's date within
                // KSRQ..JSRQ, highest JLBH first.
                sbSql.Append("select JLBH from MOBLIE_CARD_LXDYD where STATUS=2");
                DbUtils.SpellSqlParameter(cmd.Connection, sbSql, " and ", "SJ", "");
                sbSql.Append(" between KSRQ and JSRQ order by JLBH desc");
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "SJ", dtSJ.Date);
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    billId = DbUtils.GetInt(reader, 0);
                }
                reader.Close();
                cmd.Parameters.Clear();
                if (billId <= 0)
                {
                    strMsg = "活动暂未开始！敬请期待！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    return;
                }
                else
                {
                    //查询规则池子
                    WeChatShareRuleBill shareRuleBill = BravaLia.Crm.AppServer.PromRuleSearcher.ShareRulePool.GetRule(billId, AppHtml5InterfaceData.m_authId);

                    #region 规则数据
                    if (shareRuleBill != null && shareRuleBill.item.Count > 0)
                    {

                        //并且根据规则发放状态取得已经发放的总数量
                        for (int j = 0; j < shareRuleBill.item.Count; j++)
                        {
                            sbSql.Length = 0;
                            cmd.Parameters.Clear();
                            int givingFreqSum = 0;
                            // Here JLBH is matched to the tier's own ruleId, whereas the rule
                            // query and the claim match it to the bill's billId.
                            sbSql.Append("select  YFFSL from MOBILE_CARDLXZX  where JLBH=").Append(shareRuleBill.item[j].ruleId);
                            sbSql.Append(" and XH =").Append(shareRuleBill.item[j].inx);
                            cmd.CommandText = sbSql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            reader = cmd.ExecuteReader();
                            if (reader.Read())
                            {
                                givingFreqSum = DbUtils.GetInt(reader, 0);
                            }
                            reader.Close();

                            // Remaining stock is limitPeople minus YFFSL, for example 50 - 12 =
                            // 38. With no counter row it equals limitPeople, and the value is
                            // written onto the items returned by GetRule.
                            shareRuleBill.item[j].reMainGift = shareRuleBill.item[j].limitPeople - givingFreqSum;

                        }

                        returnInfoList = shareRuleBill.item;

                    }
                    #endregion
                    else
                    {
                        strMsg = "活动内容暂未定义，敬请期待！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = strMsg;
                        return;
                    }


                }
            }
            catch (Exception er)
            {
                strMsg = "微信服务处理出错";
                if (er is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    exceptionInfo = strMsg + " " + er.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    exceptionInfo = strMsg + " " + er.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetNewCodeRuleList:unionid=" + AppHtml5InterfaceData.unionid
                    + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + exceptionInfo + "\r\n");
                return;
            }
            finally
            {
                condb.Close();
            }

            if (strMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = strMsg;
            }
            AppInterfaceData.data = returnInfoList;
        }




        /// <summary>
        /// 微信获取乐享赢礼好友
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatNewCodeFriend(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {

            string strMsg = string.Empty;
            string exceptionInfo = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            int VipId = 0;
            int vipType = 0;

            DbConnection condb = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = condb.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sbSql = new StringBuilder();


            // Stays empty when no invitations are found, so data is then an empty string rather
            // than null.
            string messag = string.Empty;

            try
            {
                condb.Open();
            }
            catch (Exception er)
            {
                strMsg = "微信服务处理出错";
                if (er is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    exceptionInfo = strMsg + " " + er.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    exceptionInfo = strMsg + " " + er.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetNewCodeRuleList:unionid=" + AppHtml5InterfaceData.unionid
                    + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + exceptionInfo + "\r\n");
                return;
            }

            try
            {

                #region 根据用户传递获取会员Id
                WeChatMemberCardInfo memberCardInfo = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberCardInfo, AppHtml5InterfaceData, cmd);

                if (AppInterfaceData.apiStatus > 0)
                {
                    return;
                }
                //会员Id
                VipId = memberCardInfo.vipId;
                vipType = memberCardInfo.vipType;
                #endregion

                // Holds the active bill id, the same value the other methods keep in billId.
                int ruleId = 0;


                DateTime dtSJ = DbUtils.GetDbServerTime(cmd);

                sbSql.Length = 0;
                sbSql.Append("select JLBH from MOBLIE_CARD_LXDYD where STATUS=2");
                DbUtils.SpellSqlParameter(cmd.Connection, sbSql, " and ", "SJ", "");
                sbSql.Append(" between KSRQ and JSRQ order by JLBH desc");
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "SJ", dtSJ.Date);
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    ruleId = DbUtils.GetInt(reader, 0);
                }
                reader.Close();
                cmd.Parameters.Clear();
                if (ruleId <= 0)
                {
                    strMsg = "活动暂未开始！敬请期待！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    return;
                }

                #region 查询好友昵称
                string nickName = string.Empty;
                sbSql.Length = 0;
                cmd.Parameters.Clear();
                // Reads invited friends' nicknames (BLXRNC) for this member and bill, newest DJSJ
                // first.
                sbSql.Append(" select BLXRNC from  MOBLE_CARD_LXJL where  LXHYID=").Append(VipId);
                sbSql.Append(" and GZJLBH=").Append(ruleId);
                sbSql.Append(" order by DJSJ desc");
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Each name is followed by a comma, so 'A' then 'B' gives 'A,B,' and the
                    // message becomes 'A,B,已扫码加入好友会员'.
                    nickName = nickName + DbUtils.GetString(reader, 0) + ",";
                }
                reader.Close();

                if (nickName.Length > 0)
                {
                    messag = nickName + "已扫码加入好友会员";
                }

                #endregion

            }
            catch (Exception er)
            {
                strMsg = "微信服务处理出错";
                if (er is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    exceptionInfo = strMsg + " " + er.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    exceptionInfo = strMsg + " " + er.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetNewCodeRuleList:unionid=" + AppHtml5InterfaceData.unionid
                    + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + exceptionInfo + "\r\n");
                return;
            }
            finally
            {
                condb.Close();
            }

            if (strMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = strMsg;
            }
            AppInterfaceData.data = messag;
        }



        /// <summary>
        /// 提交赠送优惠券
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatSubmitCouponNewCode(out CrmAppInterface AppInterfaceData, submitCouponNewCode condition, AppHtml5Interface AppHtml5InterfaceData)
        {

            string strMsg = string.Empty;
            string exceptionInfo = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            string unionid = string.Empty;
            string openid = string.Empty;
            int publicId = 0;


            DbConnection condb = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = condb.CreateCommand();
            StringBuilder sbSql = new StringBuilder();
            DbDataReader reader = null;


            #region  开启数据库连接池
            try
            {
                condb.Open();
            }
            catch (Exception er)
            {
                strMsg = "微信服务处理出错";
                if (er is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    exceptionInfo = strMsg + " " + er.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    exceptionInfo = strMsg + " " + er.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitNewCodeCoupon:unionid=" + AppHtml5InterfaceData.unionid
                    + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + exceptionInfo + "\r\n");
                return;
            }
            #endregion


            try
            {

                #region 根据用户传递获取会员Id
                WeChatMemberCardInfo memberCardInfo = null;
                // Besides supplying VipId, memberCardInfo is passed on to the gift-issuing call at
                // the end.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out memberCardInfo, AppHtml5InterfaceData, cmd);

                if (AppInterfaceData.apiStatus > 0)
                {
                    return;
                }
                //会员Id
                int VipId = memberCardInfo.vipId;
                int vipType = memberCardInfo.vipType;
                string toUserCardCode = memberCardInfo.cardCode;
                #endregion

                unionid = AppHtml5InterfaceData.unionid;
                openid = AppHtml5InterfaceData.openid;
                publicId = AppHtml5InterfaceData.publicid;
                // Server time is read once and stored as the claim record's DJSJ.
                DateTime dtSJ = DbUtils.GetDbServerTime(cmd);


                //查询活动规则池子
                WeChatShareRuleBill shareRuleBill = BravaLia.Crm.AppServer.PromRuleSearcher.ShareRulePool.GetRule(condition.billId, AppHtml5InterfaceData.m_authId);

                int peopleNumber = 0;
                WeChatShareRuleBillItem item = null;
                if (shareRuleBill != null && shareRuleBill.item.Count > 0)
                {
                    //查找会员拉新人数
                    sbSql.Length = 0;
                    cmd.Parameters.Clear();
                    // Invite count for the requested bill, using the same query as the rule list.
                    sbSql.Append(" select count(*) from  MOBLE_CARD_LXJL where LXHYID=").Append(VipId);
                    sbSql.Append(" and GZJLBH=").Append(condition.billId);
                    cmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        peopleNumber = DbUtils.GetInt(reader, 0);
                    }
                    reader.Close();

                    // Selects the tier whose inx exactly equals the request's; if none matches,
                    // item stays null and the reply is '规则有误！'.
                    for (int i = 0; i < shareRuleBill.item.Count; i++)
                    {
                        if (shareRuleBill.item[i].inx == condition.inx)
                        {
                            item = shareRuleBill.item[i];
                            break;
                        }
                    }
                    if (item != null)
                    {
                        //做规则判断人数
                        if (peopleNumber < item.standardNumber)
                        {
                            strMsg = "人数有误！";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = strMsg;
                            return;
                        }

                        #region 赠送礼券

                        // The counter update, the claim record and the gift issue share this
                        // transaction through cmd.Transaction, so a message at any step rolls all
                        // of them back.
                        DbTransaction trans = condb.BeginTransaction();


                        try
                        {
                            cmd.Transaction = trans;
                            
                            cmd.Parameters.Clear();
                            sbSql.Length = 0;
                            // Check and increment happen in one statement. With limitPeople 100,
                            // YFFSL 99 becomes 100, but at 100 the condition 101 <= 100 fails and
                            // no row changes.
                            sbSql.Append("update MOBILE_CARDLXZX  set YFFSL = YFFSL + 1 where JLBH=").Append(shareRuleBill.billId);
                            sbSql.Append(" and XH=").Append(item.inx);
                            sbSql.Append(" and YFFSL + 1 <= ").Append(item.limitPeople);
                            cmd.CommandText = sbSql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                            // Zero rows means either the tier is full or no counter row exists
                            // yet; the next statement tells the two apart.
                            if (cmd.ExecuteNonQuery() == 0)
                            {
                                cmd.Parameters.Clear();
                                sbSql.Length = 0;
                                // This update changes no value; its affected-row count only shows
                                // whether a counter row exists for this bill and tier.
                                sbSql.Append("update MOBILE_CARDLXZX set YFFSL = YFFSL where JLBH=").Append(shareRuleBill.billId);
                                sbSql.Append(" and XH=").Append(item.inx);
                                cmd.CommandText = sbSql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                if (cmd.ExecuteNonQuery() == 0)
                                {
                                    cmd.Parameters.Clear();
                                    sbSql.Length = 0;
                                    // No counter row exists yet, so the first grant creates one
                                    // with YFFSL 1 and stores the tier's standardNumber in GZRX.
                                    sbSql.Append("insert into MOBILE_CARDLXZX(JLBH,YFFSL,XH,GZRX)");
                                    sbSql.Append(" values(").Append(shareRuleBill.billId);
                                    sbSql.Append(" ,1");
                                    sbSql.Append(",");
                                    sbSql.Append(item.inx);
                                    sbSql.Append(",").Append(item.standardNumber);
                                    sbSql.Append(")");
                                    cmd.CommandText = sbSql.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    cmd.ExecuteNonQuery();
                                }
                                else
                                {
                                    // A row exists but the conditional update did not match, so
                                    // the tier has reached limitPeople.
                                    strMsg = "本次活动参与人数已达上限，敬请期待下次活动！";
                                }
                            }

                            // Claim recording runs only when the counter step left no message.
                            if (strMsg.Length == 0)
                            {

                                //乐享赢礼一旦领取就要插入一条
                                int id = SeqGenerator.GetSeq("CRMDB", "MOBILE_CARDLX_LQJL", 1);
                                cmd.Parameters.Clear();
                                sbSql.Length = 0;
                                // Another no-value-change update used as an existence test: one
                                // affected row means this member already holds a claim for this
                                // bill and tier.
                                sbSql.Append("update MOBILE_CARDLX_LQJL set JLBH = JLBH where JLBH=").Append(shareRuleBill.billId);
                                sbSql.Append(" and HYID=").Append(VipId);
                                sbSql.Append(" and XH=").Append(item.inx);
                                cmd.CommandText = sbSql.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                if (cmd.ExecuteNonQuery() == 0)
                                {
                                    cmd.Parameters.Clear();
                                    sbSql.Length = 0;
                                    sbSql.Append("insert into MOBILE_CARDLX_LQJL(JLBH,XH,HYID,LBID,LBMC,MDID,JYBH,DJSJ)");
                                    sbSql.Append(" values(").Append(shareRuleBill.billId);
                                    sbSql.Append(",").Append(item.inx);
                                    sbSql.Append(",").Append(VipId);
                                    sbSql.Append(",").Append(item.giftGroupId);
                                    // Single quotes in the gift name are doubled so the SQL string
                                    // literal stays well formed; a null name is written as an
                                    // empty literal.
                                    sbSql.Append(",'").Append((item.giftName ?? string.Empty).Replace("'", "''")).Append("'");
                                    sbSql.Append(",").Append(shareRuleBill.stroreId);
                                    sbSql.Append(",").Append(id);
                                    // DJSJ is added as a parameter, unlike the other values, and
                                    // is bound to the server time read earlier.
                                    DbUtils.SpellSqlParameter(cmd.Connection, sbSql, ",", "DJSJ", "");
                                    sbSql.Append(")");
                                    cmd.CommandText = sbSql.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dtSJ);
                                    cmd.ExecuteNonQuery();

                                    bool result = false;
                                    //保存会员赠送的礼品
                                    BravaLia.Crm.AppRule.AppPrize prize = new BravaLia.Crm.AppRule.AppPrize();
                                    // Inx -1 and the tier's gift group id make up the prize passed
                                    // to PromProc.WeChatSubmitGiftGroupNoLimit.
                                    prize.Inx = -1;
                                    prize.GiftGroupId = item.giftGroupId;

                                    // The gift call runs on the same cmd, so its writes belong to
                                    // the open transaction. It reports success through its return
                                    // value and writes its message into strMsg.
                                    result = PromProc.WeChatSubmitGiftGroupNoLimit(out strMsg, prize, 11, shareRuleBill.stroreId
                                        , cmd, id, shareRuleBill.prizeValidDate, 4, "微信拉新", 0, 1, CrmPubUtils.crmType.JFBDD, AppHtml5InterfaceData, memberCardInfo);
                                    // Success sets sysStatus 0 and '领取成功', but the commit below
                                    // still depends on strMsg being empty after this call.
                                    if (result)
                                    {
                                        AppInterfaceData.sysStatus = 0;
                                        AppInterfaceData.info = "领取成功";
                                    }
                                    else
                                    {
                                        AppInterfaceData.apiStatus = 1;
                                        AppInterfaceData.info = strMsg;
                                    }
                                }
                                else
                                {
                                    // Already claimed: this message makes the counter increment
                                    // above roll back.
                                    strMsg = "您已经参加过本次活动";
                                }
                            }

                            // Commits only with an empty strMsg; any message from the cap, a
                            // duplicate claim or the gift call rolls everything back.
                            if (strMsg.Length > 0)
                                trans.Rollback();
                            else
                                trans.Commit();
                        }
                        catch (Exception er)
                        {
                            // Rolls back before logging so a failed statement leaves no partial
                            // counter or claim change; the return still passes through the outer
                            // finally that closes the connection.
                            trans.Rollback();
                            strMsg = "微信服务处理出错";
                            if (er is MyDbException)
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = strMsg;
                                exceptionInfo = strMsg + " " + er.Message;
                            }
                            else
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = strMsg;
                                exceptionInfo = strMsg + " " + er.Message + " " + cmd.CommandText;
                            }
                            CrmPubUtils.WriteErrorLog("WeChatReceiveCoupon:unionid=" + AppHtml5InterfaceData.unionid
                                + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + exceptionInfo + "\r\n");
                            return;
                        }

                        #endregion
                    }
                    else
                    {
                        strMsg = "规则有误！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = strMsg;
                        return;
                    }

                }
                else
                {
                    strMsg = "活动内容暂未定义，敬请期待！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    return;
                }


            }
            catch (Exception er)
            {
                strMsg = "微信服务处理出错";
                if (er is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    exceptionInfo = strMsg + " " + er.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                    exceptionInfo = strMsg + " " + er.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatReceiveCoupon:unionid=" + AppHtml5InterfaceData.unionid
                    + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + exceptionInfo + "\r\n");
                return;
            }
            finally
            {
                condb.Close();
            }

            // Messages set inside the transaction block reach the caller here with apiStatus 1; a
            // successful claim returns no data.
            if (strMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = strMsg;
            }

        }

    }

}
