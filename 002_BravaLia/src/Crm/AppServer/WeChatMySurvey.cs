/*
 * Defines the payload shapes for a WeChat survey and two static handlers: one reads the currently
 * published survey, and one records a member's submitted answers. WeChatGetMySurvey opens the
 * CRMDB connection and finds a MOBILE_DCDYD bill with STATUS=2. It checks that bill's date window
 * against the database server's date, then loads its questions and their answer options into an
 * AppSurveyInfo tree returned as data. WeChatSubmitMySurvey finds the member, looks up the bill's
 * rule and checks its limits. Inside one transaction it records the submission and, when the rule
 * has a gift group, issues the gift. Both handlers report failure through apiStatus 1 and info,
 * and close the connection in a finally block.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Text;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Web;
using System.Web.Security;

using BravaLia.Pub;
using BravaLia.Crm.AppServer;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// One answer option of a question, filled from MOBILE_DCNRDEF_ITEM by WeChatGetMySurvey.
    /// </summary>
    public class AppQuestionContent
    {
        /// <summary>
        /// Taken from the NRID column, not from the ID column that links the option to its
        /// question.
        /// </summary>
        public int contentId { get; set; }
        public string contentName { get; set; }

        public AppQuestionContent()
        {
            this.contentId = 0;
            this.contentName = string.Empty;
        }
    }

    /// <summary>
    /// One survey question. WeChatGetMySurvey adds these in BH order, so list position follows
    /// questionSeq.
    /// </summary>
    public class AppSurveyQuestion
    {
        public int questionId { get; set; }
        public string questionName { get; set; }
        public int questionSeq { get; set; }   //问题的派序
        /// <summary>
        /// Read as a raw integer from BJ_TYPE; nothing here checks or maps its values.
        /// </summary>
        public int choiceMode { get; set; } //问题类型
        /// <summary>
        /// Stays null until at least one option row matches this question's id, so a question
        /// without options has null, not an empty list.
        /// </summary>
        public List<AppQuestionContent> contents { get; set; }

        public AppSurveyQuestion()
        {
            this.questionId = 0;
            this.questionName = string.Empty;
            this.questionSeq = 0;
            this.choiceMode = 0;
            this.contents = null;
        }
    }

    /// <summary>
    /// Reply payload of WeChatGetMySurvey, sent as data only when the bill's detail row was found
    /// and its date window passed.
    /// </summary>
    public class AppSurveyInfo
    {
        public int billId { get; set; }
        public string prizeBrief { get; set; }
        public string title { get; set; }
        public string notes { get; set; }
        /// <summary>
        /// Null when the bill has no question rows; otherwise holds at least one question.
        /// </summary>
        public List<AppSurveyQuestion> questions { get; set; }

        public AppSurveyInfo()
        {
            this.billId = 0;
            this.prizeBrief = string.Empty;
            this.title = string.Empty;
            this.notes = string.Empty;
            this.questions = null;
        }
    }

    /// <summary>
    /// Request payload for WeChatSubmitMySurvey; billId selects the rule and the whole object is
    /// handed to conformLimit.
    /// </summary>
    public class WeChatSubmitSurveyInfo
    {
        public int billId { get; set; }
        public List<AppSubmitQuestion> items { get; set; }

        public WeChatSubmitSurveyInfo()
        {
            this.billId = 0;
            // Starts as an empty list rather than null, so a request without items still reaches
            // the handler with a usable collection.
            this.items = new List<AppSubmitQuestion>();
        }
    }

    /// <summary>
    /// 微调查
    /// </summary>
    public class WeChatMySurveyProc
    {
        /// <summary>
        /// 微调查接口
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatGetMySurvey(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // errInfo carries the user-facing message and errMsg the longer text written to the
            // error log.
            string errInfo = string.Empty;
            string errMsg = string.Empty;

            AppInterfaceData = new CrmAppInterface();
            // The reply gets its timestamp before anything else, so even early error replies carry
            // one.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            // Stays null unless the bill's detail row is read, and is returned as data at the end.
            AppSurveyInfo Banners = null;
            int vipId = 0;


            // If opening fails, the handler logs the error and returns before any query runs.
            DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbCmd = dbConn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sb = new StringBuilder();

            try
            {
                dbConn.Open();
            }
            catch (Exception ex)
            {
                errInfo = "微信服务处理出错";
                // Database exceptions of this type are logged with their message only; any other
                // exception also logs the SQL text that was last set on the command.
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errInfo;
                    errMsg = errInfo + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errInfo;
                    errMsg = errInfo + " " + ex.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetMySurvey:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + errMsg + "\r\n");
                return;
            }

            // Every return inside this try, including the early date checks, still passes through
            // the finally block that closes the connection.
            try
            {
                #region 取值
                int billId = 0;
                sb.Length = 0;
                // Only the first row read is used, so if several bills have STATUS=2, the one
                // returned first by the database wins.
                sb.Append("select JLBH  from MOBILE_DCDYD where STATUS=2");
                dbCmd.CommandText = sb.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                dr = dbCmd.ExecuteReader();
                if (dr.Read())
                {
                    billId = DbUtils.GetInt(dr, 0);
                }
                dr.Close();

                // No STATUS=2 row, or an id that reads as 0, ends the call with a not-started
                // message and no data.
                if (billId == 0)
                {
                    errInfo = "微调查活动暂未开始";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errInfo;
                    return;
                }
               

                // 当前服务器时间
                DateTime dbtime = DbUtils.GetDbServerTime(dbCmd);

                // With billId 0 already rejected, this branch is skipped only for a negative id,
                // which leaves data null.
                if (billId > 0)
                {
                    sb.Length = 0;
                    // By position, DCZT goes to title, ZY to notes and JLMS to prizeBrief, with
                    // length limits of 60, 100 and 256 passed to GetString.
                    sb.Append("select DCZT,ZY,JLMS ,KSRQ,JSRQ from MOBILE_DCDYD where JLBH = ").Append(billId);
                    dbCmd.CommandText = sb.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    dr = dbCmd.ExecuteReader();
                    if (dr.Read())
                    {
                        Banners = new AppSurveyInfo();
                        Banners.billId = billId;
                        Banners.title = DbUtils.GetString(dr, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                        Banners.notes = DbUtils.GetString(dr, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        Banners.prizeBrief = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 256);

                        DateTime beginDate = DbUtils.GetDateTime(dr, 3);
                        DateTime endDate = DbUtils.GetDateTime(dr, 4);

                        // Both bounds are compared with the server date at midnight. A KSRQ of
                        // today with no time part counts as started, and a JSRQ of today still
                        // counts as open.
                        if(beginDate > dbtime.Date)
                        {
                            errInfo = "活动暂未开始，敬请期待！";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = errInfo;
                            return;
                        }

                        if(endDate < dbtime.Date)
                        {
                            errInfo = "活动已结束！敬请期待下次活动！";
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = errInfo;
                            return;
                        }
                    }
                    dr.Close();

                    // Questions are loaded only when the detail row was found; otherwise data is
                    // returned as null.
                    if (Banners != null)
                    {
                        sb.Length = 0;
                        // The join keeps only question rows that have a matching MOBILE_DCNRDEF
                        // entry, and ordering by BH gives the list its display order.
                        sb.Append("select a.ID,a.BH,a.BJ_TYPE,b.MC from MOBILE_DCDYDITEM_TM a,MOBILE_DCNRDEF b where a.ID = b.ID and a.JLBH = ").Append(billId);
                        sb.Append(" order by a.BH");
                        dbCmd.CommandText = sb.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                        dr = dbCmd.ExecuteReader();
                        while (dr.Read())
                        {
                            if (Banners.questions == null) Banners.questions = new List<AppSurveyQuestion>();
                            AppSurveyQuestion oneLine = new AppSurveyQuestion();
                            Banners.questions.Add(oneLine);
                            oneLine.questionId = DbUtils.GetInt(dr, 0);
                            oneLine.questionSeq = DbUtils.GetInt(dr, 1);
                            oneLine.choiceMode = DbUtils.GetInt(dr, 2);
                            oneLine.questionName = DbUtils.GetString(dr, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                        }
                        dr.Close();


                        // The list exists only if a row was read, so questions[0] below is always
                        // present.
                        if (Banners.questions != null)
                        {
                            sb.Length = 0;
                            // Builds an IN list from every question id. For example, questions 7,
                            // 3 and 9 give "in (7,3,9)".
                            sb.Append("select ID,NRID,NRMC from MOBILE_DCNRDEF_ITEM where ID " + " in (").Append(Banners.questions[0].questionId);
                            for (int zz = 1; zz < Banners.questions.Count; zz++)
                            {
                                sb.Append("," + Banners.questions[zz].questionId);
                            }
                            sb.Append(")");
                            dbCmd.CommandText = sb.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                            dr = dbCmd.ExecuteReader();
                            while (dr.Read())
                            {
                                // Each option row is attached to the first question in the list
                                // whose questionId matches. If two questions share an id, the
                                // later one gets no options.
                                int SelfQuestionID = DbUtils.GetInt(dr, 0);

                                for (int xx = 0; xx < Banners.questions.Count; xx++)
                                {
                                    if (SelfQuestionID == Banners.questions[xx].questionId)
                                    {
                                        if (Banners.questions[xx].contents == null) Banners.questions[xx].contents = new List<AppQuestionContent>();
                                        AppQuestionContent oneItem = new AppQuestionContent();
                                        Banners.questions[xx].contents.Add(oneItem);
                                        oneItem.contentId = DbUtils.GetInt(dr, 1);
                                        oneItem.contentName = DbUtils.GetString(dr, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 60);
                                        break; //找到后就退出
                                    }
                                }
                            }
                            dr.Close();
                        }
                    }
                }

                #endregion


            }
            catch (Exception ex)
            {
                errInfo = "微信服务处理出错";
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errInfo;
                    errMsg = errInfo + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errInfo;
                    errMsg = errInfo + " " + ex.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetMySurvey:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + errMsg + "\r\n");
                return;
            }
            finally
            {
                dbConn.Close();
            }

            // Restates the error status if a message is still set; otherwise apiStatus keeps its
            // existing value.
            if (errInfo.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errInfo;
            }
            AppInterfaceData.data = Banners;
        }

        /// <summary>
        /// 微信提交调查
        /// </summary>
        /// <param name="AppInterfaceData"></param>
        /// <param name="submitData"></param>
        /// <param name="AppHtml5InterfaceData"></param>
        public static void WeChatSubmitMySurvey(out CrmAppInterface AppInterfaceData, WeChatSubmitSurveyInfo submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string errInfo = string.Empty;
            string errMsg = string.Empty;

            // This reply object is replaced by the out argument of FindVipBaseInformation below,
            // so only the connection-open error path returns it.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            AppSuccessNote successNote = new AppSuccessNote();

            int vipId = 0;

            // Copied once because the limit checks and the transactional calls all take the same
            // unionid, openid and publicid.
            string m_unionid = AppHtml5InterfaceData.unionid;
            string m_openid = AppHtml5InterfaceData.openid;
            int m_publicid = AppHtml5InterfaceData.publicid;

            DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbCmd = dbConn.CreateCommand();
            DbDataReader dr = null;
            StringBuilder sb = new StringBuilder();


            try
            {
                dbConn.Open();
            }
            catch (Exception ex)
            {
                errInfo = "微信服务处理出错";
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errInfo;
                    errMsg = errInfo + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errInfo;
                    errMsg = errInfo + " " + ex.Message + " " + dbCmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatSubmitMySurvey:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + errMsg + "\r\n");
                return;
            }


            try
            {
                WeChatMemberCardInfo vipInfo = null; // 找到会员
                // The out argument overwrites AppInterfaceData, so any later status or data is set
                // on the object that call produced. A positive apiStatus from it ends the
                // submission.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipInfo, AppHtml5InterfaceData, dbCmd);
                if (AppInterfaceData.apiStatus > 0) return; // 出错返回
                vipId = vipInfo.vipId;
                string vipCard = vipInfo.cardCode;
                int vipType = vipInfo.vipType;

                string weSitePrompt = string.Empty;
                // 返回串

                DateTime now = DbUtils.GetDbServerTime(dbCmd);

                BravaLia.Crm.AppRule.WeiXinDCRuleBill dcStRule = null;
                // A false return sends its errInfo to the caller. A true return with a null rule
                // is handled separately just below.
                bool retVal = PromRuleSearcher.LookupPromDCRule(out errInfo, out dcStRule, dbCmd, submitData.billId, now, AppHtml5InterfaceData.m_authId);
                if (!retVal)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errInfo;
                    return;
                }

                //如果没有活动规则
                if (dcStRule == null)
                {
                    errInfo = "没有活动规则！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errInfo;
                    return;
                }

                //校验活动是否达到限量规则！
                if (!PromProc.WeChatPromDCProc.checkLimit(out errInfo,  dbCmd, m_openid, m_unionid, m_publicid, now, dcStRule))
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errInfo;
                    return;
                }

                // Continues only when the checks left no message in errInfo.
                if (errInfo.Length == 0)
                {
                    // The sequence number is obtained before the transaction begins and is passed
                    // to both conformLimit and the gift-group call.
                    int dcListSeq = SeqGenerator.GetSeq("CRMDB", "MOBILE_DCJL", 1);
                    // The store id from this config is what the gift-group call receives.
                    CrmConfig stConfig = CrmPubUtils.GetWechatBfconfig(dbCmd);
                    int storeId = stConfig.storeId;
                    DbTransaction tran = dbConn.BeginTransaction();
                    try
                    {
                        // The command must be enlisted before conformLimit runs so that its writes
                        // and the gift writes commit or roll back together.
                        dbCmd.Transaction = tran;
                        retVal = false;
                        retVal = PromProc.WeChatPromDCProc.conformLimit(out errInfo, dbCmd, m_openid, m_unionid, m_publicid, vipId, dcListSeq, now, dcStRule, submitData);

                        if (retVal)
                        {
                            // 奖券相关
                            BravaLia.Crm.AppRule.AppPrize giftPrize = new BravaLia.Crm.AppRule.AppPrize();
                            giftPrize.Inx = -1; // 领取 编号不需要 -1为不处理
                            giftPrize.GiftGroupId = dcStRule.iGiftGroupId;

                            // A rule without a gift group skips issuing, so retVal keeps
                            // conformLimit's result and the finish note is still returned.
                            if (giftPrize.GiftGroupId > 0)
                            {
                                // The literal arguments (4, 2, the survey label, 0, 1 and JFBDD)
                                // are passed through unchanged from this call site.
                                retVal = PromProc.WeChatSubmitGiftGroupNoLimit(out errInfo,giftPrize, 4, storeId, dbCmd, dcListSeq, dcStRule.PrizeValidDate, 2, "微调查", 0, 1, CrmPubUtils.crmType.JFBDD, AppHtml5InterfaceData, vipInfo);
                            }
                            if (retVal)
                            {
                                // On success, the rule's finishNote is sent as data with apiStatus
                                // 0.
                                weSitePrompt = dcStRule.finishNote;
                                AppInterfaceData.apiStatus = 0;
                                AppInterfaceData.data = weSitePrompt;
                            }
                            else
                            {
                                AppInterfaceData.apiStatus = 1;
                                AppInterfaceData.info = errInfo;
                                return;
                            }
                        }

                        // Commits only when no message was left in errInfo, so any message set
                        // during the transactional steps leads to a rollback.
                        if (errInfo.Length > 0) tran.Rollback();
                        else tran.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Rolled back before logging so that a partial submission is not left
                        // pending.
                        tran.Rollback();


                        errInfo = "微信服务处理出错";
                        if (ex is EVVONEX.Pub.MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = errInfo;
                            errMsg = errInfo + " " + ex.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = errInfo;
                            errMsg = errInfo + " " + ex.Message + " " + dbCmd.CommandText;
                        }
                        CrmPubUtils.WriteErrorLog("WeChatSubmitMySurvey:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + errMsg + "\r\n");
                        return;
                    }
                }

            }
            catch (Exception ex)
            {
                // Handles failures outside the transaction, such as member lookup, rule lookup or
                // limit checks. It uses the same two-way logging as the other handlers.
                errInfo = "微信服务处理出错";
                if (ex is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errInfo;
                    errMsg = errInfo + " " + ex.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errInfo;
                    errMsg = errInfo + " " + ex.Message + " " + dbCmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatSubmitMySurvey:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + errMsg + "\r\n");
                return;
            }
            finally
            {
                dbConn.Close();
            }

            // Any message still set after the connection closes marks the reply as failed.
            if (errInfo.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errInfo;
            }
        }
    }
}
