/*
 * Handles members' receipt-photo points. A member uploads a receipt photo with its amount, which
 * is stored as a pending WX_PZJFJL header plus ordered WX_PZJFJL_IMG rows. The member can list
 * those records by month, delete a pending one, or claim it with a merchant electronic-stamp
 * token; claiming sends the stored amount to the CRM platform for scoring and then marks the
 * record as scored. OCR records are listed, confirmed and submitted through ICrmBLL instead of
 * local tables. Every public method answers through an out CrmAppInterface: apiStatus above 0 with
 * info on failure, data on success.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using BravaLia.Crm.Echoss;
using BravaLia.Pub;
using ICrmLib.Model.Cent;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 会员小票拍照积分：拍照上传（WX_PZJFJL / WX_PZJFJL_IMG 记录待认领），电子印章认领积分，
    /// 百度OCR识别积分及积分确认（交给CRM平台）
    /// </summary>
    public class WeChatVipCalcRSaleBillCent
    {
        //拍照积分记录状态：0-待认领 1-已积分
        private const int PictureStatusWait = 0;
        /// <summary>
        /// These are the values of WX_PZJFJL.STATUS. Uploads insert PictureStatusWait, claiming
        /// sets PictureStatusDone, and both delete and claim act only on rows still at
        /// PictureStatusWait.
        /// </summary>
        private const int PictureStatusDone = 1;

        #region 拍照上传小票
        /// <summary>
        /// 会员自助拍照积分：保存上传的小票图片和小票金额，生成待认领记录
        /// </summary>
        public static void WeChatPictureJifen(out CrmAppInterface AppInterfaceData, WeChatPictureJifen_P condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string strMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatPictureJifen_R data = new WeChatPictureJifen_R();
            // Checks run in the order img, imglist, saleAmount, and only the first failure is
            // reported. A zero or negative amount is refused, and nothing touches the database
            // until every check passes.
            if (string.IsNullOrEmpty(condition.img))
            {
                strMsg = "非法请求：缺少必要参数 img";
            }
            else if (condition.imglist == null || condition.imglist.Length == 0)
            {
                strMsg = "请上传小票图片！";
            }
            else if (condition.saleAmount <= 0)
            {
                strMsg = "请输入正确的小票金额！";
            }
            if (strMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = strMsg;
                return;
            }

            // The connection is opened inside try, so an open failure becomes the generic error
            // and finally still closes the connection.
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            StringBuilder sql = new StringBuilder();
            DbTransaction trans = null;
            try
            {
                conn.Open();
                // The submission time comes from the database server clock, not the web server.
                DateTime now = DbUtils.GetDbServerTime(cmd);
                // The record number is taken from the sequence before the transaction starts, and
                // the same number keys the header row and every image row.
                int billId = SeqGenerator.GetSeq("CRMDB", "WX_PZJFJL", 1);
                // The header and image rows are written in one transaction, so a failure on any
                // image leaves no partial record.
                trans = conn.BeginTransaction();
                cmd.Transaction = trans;
                cmd.Parameters.Clear();
                // Placeholders for the id, amount, time and image values are spelled into the SQL
                // by DbUtils.SpellSqlParameter, and their values are bound after CommandText is
                // set. The record number, member id, public id and status are appended as
                // literals.
                sql.Append("insert into WX_PZJFJL(JLBH,HYID,UNIONID,OPENID,PUBLICID,XSJE,TJSJ,STATUS,IMG) values(").Append(billId);
                sql.Append(",").Append(condition.hyid);
                DbUtils.SpellSqlParameter(conn, sql, ",", "UNIONID", "");
                DbUtils.SpellSqlParameter(conn, sql, ",", "OPENID", "");
                sql.Append(",").Append(AppHtml5InterfaceData.publicid);
                DbUtils.SpellSqlParameter(conn, sql, ",", "XSJE", "");
                DbUtils.SpellSqlParameter(conn, sql, ",", "TJSJ", "");
                // New records always start as pending.
                sql.Append(",").Append(PictureStatusWait);
                DbUtils.SpellSqlParameter(conn, sql, ",", "IMG", "");
                sql.Append(")");
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", AppHtml5InterfaceData.unionid);
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "OPENID", AppHtml5InterfaceData.openid);
                DbUtils.AddInputParameterAndValue(cmd, "XSJE", condition.saleAmount);
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "TJSJ", now);
                // IMG holds the single main image; the full list goes to WX_PZJFJL_IMG below.
                DbUtils.AddStrInputParameterAndValue(cmd, 500, "IMG", condition.img);
                cmd.ExecuteNonQuery();

                // INX is the array position, so an imglist of three URLs gives rows 0, 1 and 2,
                // which the history query reads back ordered by INX.
                for (int i = 0; i < condition.imglist.Length; i++)
                {
                    // Parameters and SQL text are reset for each row because the same command and
                    // builder are reused for every image.
                    cmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append("insert into WX_PZJFJL_IMG(JLBH,INX,IMGURL) values(").Append(billId).Append(",").Append(i);
                    DbUtils.SpellSqlParameter(conn, sql, ",", "IMGURL", "");
                    sql.Append(")");
                    cmd.CommandText = sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    DbUtils.AddInputParameterAndValue(cmd, "IMGURL", condition.imglist[i]);
                    cmd.ExecuteNonQuery();
                }
                // The returned billid is what the member later uses to claim this record in
                // WeChatVipConfirmJifen_DZYZ.
                trans.Commit();
                data.billid = billId;
                data.note = "小票已提交，请到商户处认领积分！";
            }
            catch (Exception ex)
            {
                // trans is still null when the failure happens before BeginTransaction (open,
                // server time or sequence), so there is nothing to roll back.
                if (trans != null) trans.Rollback();
                strMsg = "微信服务处理出错";
                CrmPubUtils.WriteErrorLog("WeChatPictureJifen:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strMsg + " " + ex.Message + " " + cmd.CommandText + "\r\n");
            }
            finally
            {
                conn.Close();
            }
            // Only the catch block can set strMsg at this point, because validation failures have
            // already returned.
            if (strMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = strMsg;
                return;
            }
            AppInterfaceData.data = data;
        }
        #endregion

        #region 拍照积分记录
        /// <summary>
        /// 会员某年月的拍照积分记录（本地上传记录）
        /// </summary>
        public static void WeChatGetPicturePointChange(out CrmAppInterface AppInterfaceData, WeChatConditionOfYearMonthCent condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string strMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            WeChatGetCentPictureChange data = new WeChatGetCentPictureChange();
            DateTime monthBegin;
            // yearmonth must parse to the first day of a month. The query then covers the
            // half-open range from that day up to the same day one month later, and AddMonths
            // carries December into the next year.
            if (!TryParseYearMonth(condition.yearmonth, out monthBegin))
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = "月份格式错误";
                return;
            }
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
                WeChatMemberCardInfo cardInfo = null;
                // The lookup reassigns AppInterfaceData. If it fails, the method returns at once,
                // and finally leaves that response as it is because strMsg is still empty.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out cardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;

                cmd.Parameters.Clear();
                // Only this member's records are selected, newest record number first.
                sql.Append("select JLBH,TJSJ,BZ,STATUS,IMG,JF,SHSJ,XSJE,SHDM,SHMC,MDID,MDMC from WX_PZJFJL where HYID=").Append(cardInfo.vipId);
                DbUtils.SpellSqlParameter(conn, sql, " and ", "TJSJ", ">=", "TJSJ1");
                DbUtils.SpellSqlParameter(conn, sql, " and ", "TJSJ", "<", "TJSJ2");
                sql.Append(" order by JLBH desc");
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "TJSJ1", monthBegin);
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "TJSJ2", monthBegin.AddMonths(1));
                data.CentPictureChangeList = new List<WeChatCentChangePictureList>();
                // All header rows are read into the list, and the reader is closed before any
                // image query runs, because the same command and connection serve both.
                DbDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    WeChatCentChangePictureList item = new WeChatCentChangePictureList();
                    item.jlbh = DbUtils.GetInt(dr, 0);
                    item.tjtime = DbUtils.GetDateTime(dr, 1).ToString("yyyy-MM-dd HH:mm:ss");
                    item.brief = DbUtils.GetString(dr, 2);
                    item.status = DbUtils.GetInt(dr, 3);
                    // Any status other than PictureStatusDone is labelled as pending.
                    item.sStatus = item.status == PictureStatusDone ? "已积分" : "待认领";
                    item.img = DbUtils.GetString(dr, 4);
                    item.point = DbUtils.GetDouble(dr, 5);
                    // The claim time SHSJ is read only for scored rows; pending rows leave shtime
                    // unset.
                    if (item.status == PictureStatusDone)
                        item.shtime = DbUtils.GetDateTime(dr, 6).ToString("yyyy-MM-dd HH:mm:ss");
                    item.salleAmount = DbUtils.GetDouble(dr, 7);
                    item.merchName = DbUtils.GetString(dr, 9);
                    item.storeId = DbUtils.GetInt(dr, 10);
                    item.storeName = DbUtils.GetString(dr, 11);
                    item.imglist = new List<string>();
                    data.CentPictureChangeList.Add(item);
                }
                dr.Close();

                // One extra query per record fills imglist in upload order. A record with no image
                // rows keeps an empty list.
                foreach (WeChatCentChangePictureList item in data.CentPictureChangeList)
                {
                    cmd.Parameters.Clear();
                    sql.Length = 0;
                    sql.Append("select IMGURL from WX_PZJFJL_IMG where JLBH=").Append(item.jlbh).Append(" order by INX");
                    cmd.CommandText = sql.ToString();
                    dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        item.imglist.Add(DbUtils.GetString(dr, 0));
                    }
                    dr.Close();
                }
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                CrmPubUtils.WriteErrorLog("WeChatGetPicturePointChange:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strMsg + " " + ex.Message + " " + cmd.CommandText + "\r\n");
            }
            finally
            {
                conn.Close();
                // The output is decided here so that early returns and exceptions are handled
                // alike. A message means failure; otherwise data is attached only when the member
                // lookup succeeded.
                if (strMsg.Length > 0)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                }
                else if (AppInterfaceData.apiStatus == 0)
                {
                    AppInterfaceData.data = data;
                }
            }
        }

        /// <summary>
        /// 会员某年月的百度OCR识别积分记录（CRM平台）
        /// </summary>
        public static void WeChatGetPicturebaiduPointChange(out CrmAppInterface AppInterfaceData, WeChatConditionOfYearMonthCent condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string strMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DateTime monthBegin;
            if (!TryParseYearMonth(condition.yearmonth, out monthBegin))
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = "月份格式错误";
                return;
            }
            WeChatMemberCardInfo cardInfo = null;
            // FindVip opens and closes its own connection just for the lookup, because the records
            // themselves come from the CRM platform through ICrmBLL.
            if (!FindVip(out AppInterfaceData, out cardInfo, AppHtml5InterfaceData, "WeChatGetPicturebaiduPointChange")) return;

            List<PictureRecordItem> records = null;
            // The platform returns all of the member's records, and the month filter is applied
            // locally below.
            if (!new ICrmBLL().Get_VipPictureRecord(cardInfo.vipId, out records, out strMsg))
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = strMsg;
                return;
            }
            PictureItem data = new PictureItem();
            data.pItem = new List<PictureRecordItem>();
            if (records != null)
            {
                foreach (PictureRecordItem item in records)
                {
                    DateTime uploadTime;
                    // A record is dropped only when its uploadTime parses and falls outside the
                    // month. A record whose time does not parse is kept.
                    if (DateTime.TryParse(item.uploadTime, out uploadTime) && (uploadTime < monthBegin || uploadTime >= monthBegin.AddMonths(1)))
                        continue;
                    data.pItem.Add(item);
                }
            }
            // Any message the platform returned alongside a successful result is passed on in
            // info.
            AppInterfaceData.info = strMsg;
            AppInterfaceData.data = data;
        }

        /// <summary>
        /// 删除会员未认领的拍照积分记录
        /// </summary>
        public static void WeChatDeletePicturePointChange(out CrmAppInterface AppInterfaceData, WeChatConditionOfYearMonthCentDelete condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string strMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            StringBuilder sql = new StringBuilder();
            DbTransaction trans = null;
            try
            {
                conn.Open();
                WeChatMemberCardInfo cardInfo = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out cardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;

                trans = conn.BeginTransaction();
                cmd.Transaction = trans;
                cmd.Parameters.Clear();
                // The delete matches the record number, the current member and pending status
                // together, so a member can remove only their own unclaimed records.
                sql.Append("delete from WX_PZJFJL where JLBH=").Append(condition.jlbh).Append(" and HYID=").Append(cardInfo.vipId).Append(" and STATUS=").Append(PictureStatusWait);
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                // Zero rows means the record is missing, belongs to another member or is already
                // scored. The return still passes through finally, which reports strMsg.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    trans.Rollback();
                    strMsg = "记录不存在或已积分，不能删除！";
                    return;
                }
                // Image rows are removed only after the header delete has succeeded, inside the
                // same transaction.
                sql.Length = 0;
                sql.Append("delete from WX_PZJFJL_IMG where JLBH=").Append(condition.jlbh);
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                cmd.ExecuteNonQuery();
                trans.Commit();
                AppInterfaceData.data = "删除成功！";
            }
            catch (Exception ex)
            {
                if (trans != null && trans.Connection != null) trans.Rollback();
                strMsg = "微信服务处理出错";
                CrmPubUtils.WriteErrorLog("WeChatDeletePicturePointChange:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strMsg + " " + ex.Message + " " + cmd.CommandText + "\r\n");
            }
            finally
            {
                conn.Close();
                if (strMsg.Length > 0)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                }
            }
        }
        #endregion

        #region 认领积分
        /// <summary>
        /// 电子印章认领积分：校验商户印章Token，按小票金额到CRM平台计算积分，记录置为已积分
        /// </summary>
        public static void WeChatVipConfirmJifen_DZYZ(out CrmAppInterface AppInterfaceData, WeChatConfirmJifenDzyz_P condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            string strMsg = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            VipCalcRSaleBillCentResp data = new VipCalcRSaleBillCentResp();
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            StringBuilder sql = new StringBuilder();
            try
            {
                conn.Open();
                WeChatMemberCardInfo cardInfo = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out cardInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0) return;

                double saleAmount = 0;
                // status starts at -1 so that "no row found" can be told apart from any status
                // value read from the table.
                int status = -1;
                cmd.Parameters.Clear();
                // The record must belong to the looked-up member. The stored amount, not anything
                // from the request, is what gets scored.
                sql.Append("select XSJE,STATUS from WX_PZJFJL where JLBH=").Append(condition.billid).Append(" and HYID=").Append(cardInfo.vipId);
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    saleAmount = DbUtils.GetDouble(dr, 0);
                    status = DbUtils.GetInt(dr, 1);
                }
                dr.Close();
                // A return inside try still runs finally, which turns strMsg into the failure
                // response.
                if (status < 0)
                {
                    strMsg = "拍照积分记录不存在！";
                    return;
                }
                if (status != PictureStatusWait)
                {
                    strMsg = "该小票已积分！";
                    return;
                }

                //电子印章Token验证，得到商户
                Echoss_GetTokenInfo_P tokenParam = new Echoss_GetTokenInfo_P();
                tokenParam.token = condition.yzToken;
                Echoss_TokenInfo_R tokenInfo = null;
                // The token is checked with Echoss. On success, tokenInfo.merchant and
                // tokenInfo.stamp give the merchant code and name that are used for scoring and
                // stored on the record.
                if (!EchossManager.GetEchossTokenInfo(tokenParam, out tokenInfo, out strMsg))
                {
                    // A blank message from a failed check is replaced with a default, so that
                    // finally still sees a failure.
                    if (strMsg.Length == 0) strMsg = "印章认证失败！";
                    return;
                }

                DateTime now = DbUtils.GetDbServerTime(cmd);
                Crm_CalcrsaleBillCent_Web_P centParam = new Crm_CalcrsaleBillCent_Web_P();
                centParam.vipId = cardInfo.vipId;
                centParam.merchantCode = tokenInfo.merchant;
                centParam.merchantName = tokenInfo.stamp;
                centParam.amount = saleAmount;
                // The bill serial is the record number prefixed with PZJF; for example, record 123
                // gives "PZJF123".
                centParam.billSerialNumber = "PZJF" + condition.billid;
                // The store code is that of the member's own store, and the account date is the
                // database server's date.
                centParam.storeCode = CrmPubUtils.GetMDDM(cmd, cardInfo.storeId);
                centParam.accountDate = now.ToString("yyyy-MM-dd");
                Crm_CalcrsaleBillCent_Web_R centInfo = null;
                // Scoring on the CRM platform happens before the local record is marked. The later
                // update is what makes the pending check above refuse a second claim.
                if (!new ICrmBLL().SumbitCalcrSaleBillCentWeb(centParam, out centInfo, out strMsg))
                {
                    if (strMsg.Length == 0) strMsg = "积分失败！";
                    return;
                }
                // The platform call may leave a message in strMsg even on success. It is cleared
                // here because finally treats any message as a failure.
                strMsg = string.Empty;

                cmd.Parameters.Clear();
                sql.Length = 0;
                // This marks the record as scored and stores the points, claim time, merchant code
                // and merchant name. The WHERE uses only the record number, since ownership was
                // checked above.
                sql.Append("update WX_PZJFJL set STATUS=").Append(PictureStatusDone);
                DbUtils.SpellSqlParameter(conn, sql, ",", "JF", "=");
                DbUtils.SpellSqlParameter(conn, sql, ",", "SHSJ", "=");
                DbUtils.SpellSqlParameter(conn, sql, ",", "SHDM", "=");
                DbUtils.SpellSqlParameter(conn, sql, ",", "SHMC", "=");
                sql.Append(" where JLBH=").Append(condition.billid);
                cmd.CommandText = sql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddInputParameterAndValue(cmd, "JF", centInfo.gainCent);
                DbUtils.AddDatetimeInputParameterAndValue(cmd, "SHSJ", now);
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "SHDM", tokenInfo.merchant);
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "SHMC", tokenInfo.stamp);
                cmd.ExecuteNonQuery();

                data.gainPoint = centInfo.gainCent;
                data.validPoint = centInfo.validCent;
                // totalPoint adds the gained points to the valid balance read at lookup, before
                // this scoring; for example, 500 valid plus 20 gained reports 520.
                data.totalPoint = cardInfo.validCent + centInfo.gainCent;
                data.vipName = cardInfo.name;
                data.note = "积分成功！";
            }
            catch (Exception ex)
            {
                strMsg = "微信服务处理出错";
                CrmPubUtils.WriteErrorLog("WeChatVipConfirmJifen_DZYZ:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strMsg + " " + ex.Message + " " + cmd.CommandText + "\r\n");
            }
            finally
            {
                conn.Close();
                if (strMsg.Length > 0)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = strMsg;
                }
                else if (AppInterfaceData.apiStatus == 0)
                {
                    AppInterfaceData.data = data;
                }
            }
        }

        /// <summary>
        /// 会员确认CRM平台上的拍照（OCR）积分记录
        /// </summary>
        public static void WeChatVipConfirmJifen(out CrmAppInterface AppInterfaceData, WeChatConfirmJifen condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            WeChatMemberCardInfo cardInfo = null;
            // FindVip supplies AppInterfaceData with its timestamp; if the lookup fails, that
            // response is returned as it is.
            if (!FindVip(out AppInterfaceData, out cardInfo, AppHtml5InterfaceData, "WeChatVipConfirmJifen")) return;
            // The vip id sent to the platform is replaced with the one found for this WeChat user,
            // whatever the request carried.
            condition.vipid = cardInfo.vipId;
            string strMsg;
            CrmReturnInfo returnInfo = null;
            // A true result with a null returnInfo is also treated as failure, with a default
            // message when the platform gave none.
            if (!new ICrmBLL().Submit_VIPCONFIRMCENT(condition, out returnInfo, out strMsg) || returnInfo == null)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = string.IsNullOrEmpty(strMsg) ? "积分确认失败！" : strMsg;
                return;
            }
            AppInterfaceData.data = returnInfo;
        }
        #endregion

        #region 百度OCR识别积分
        /// <summary>
        /// 百度OCR识别后的小票内容提交CRM平台计算积分
        /// </summary>
        public static void WeChatBaiduocrPicture(out CrmAppInterface AppInterfaceData, PictureInfo pictureInfo)
        {
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string strMsg;
            CRM_PICTURECENT_R resultInfo = null;
            // No member lookup happens here: pictureInfo goes to the platform unchanged, and a
            // null result counts as failure just like a false return.
            if (!new ICrmBLL().Submit_baiduOcrPicture(pictureInfo, out resultInfo, out strMsg) || resultInfo == null)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = string.IsNullOrEmpty(strMsg) ? "小票识别积分失败！" : strMsg;
                return;
            }
            AppInterfaceData.data = resultInfo;
        }
        #endregion

        //查找会员卡（只为取会员信息单独开连接）
        private static bool FindVip(out CrmAppInterface AppInterfaceData, out WeChatMemberCardInfo cardInfo, AppHtml5Interface AppHtml5InterfaceData, string logName)
        {
            // This builds a fresh response and opens a connection only for the member lookup;
            // finally always closes it.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            cardInfo = null;
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            try
            {
                conn.Open();
                // FindVipBaseInformation reassigns AppInterfaceData. On an exception, the catch
                // marks failure and logs under the method name passed in logName.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out cardInfo, AppHtml5InterfaceData, cmd);
            }
            catch (Exception ex)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = "微信服务处理出错";
                CrmPubUtils.WriteErrorLog(logName + ":unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + ex.Message + " " + cmd.CommandText + "\r\n");
            }
            finally
            {
                conn.Close();
            }
            // Success needs both a zero status and a card, so callers can use cardInfo without a
            // null check when this returns true.
            return AppInterfaceData.apiStatus == 0 && cardInfo != null;
        }

        //年月：yyyyMM 或 yyyy-MM
        private static bool TryParseYearMonth(string yearmonth, out DateTime monthBegin)
        {
            // Hyphens are removed before an exact yyyyMM parse, so both "yyyy-MM" and "yyyyMM"
            // work, and null becomes empty and fails. With a null format provider the current
            // culture is used, and the result is midnight on the first day of the month.
            return DateTime.TryParseExact((yearmonth ?? string.Empty).Replace("-", ""), "yyyyMM", null, System.Globalization.DateTimeStyles.None, out monthBegin);
        }
    }
}
