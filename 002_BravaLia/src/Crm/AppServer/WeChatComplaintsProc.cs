/*
 * Serves the WeChat complaint pages against the CRMDB database. It loads the complaint types and
 * stores for the form, saves a new complaint with its images, lists a member's complaints with
 * their images, and stores the member's rating of a handled complaint. Each public method opens
 * its own connection, reuses one DbCommand for every query, and closes the connection in a finally
 * block. Results go back through the out CrmAppInterface: apiStatus 1 with info on failure, data
 * on success. The WX_TSJL STATUS column links the flows: a submit writes 0, a pending row of the
 * same type blocks another submit, and a rating needs STATUS of at least 1 and then writes 2.
 */
using EVVONEX.Pub;
using BravaLia.Crm.AppServer;
using BravaLia.Pub;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// All members are static, so calls share no state apart from the regex below; each call has
    /// its own connection, command and SQL buffer.
    /// </summary>
    public class WeChatComplaintsProc
    {
        //匹配URL开头
        private static Regex regex_BaseUrl_Wide = new Regex(@"^" + CrmAppServerPlatform.ImageConfig.BaseUrl_Wide + @"/*", RegexOptions.IgnoreCase);

        /// <summary>
        /// Builds the data for the complaint form: the member's mobile number, every complaint type
        /// from WX_TSLXDEF ordered by LXID, and the store list that PromProc returns.
        /// </summary>
        public static void WeChatGetComplaints(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            //获取投诉类型
            //获取门店信息
            String Message = String.Empty;
            String SystemMessage = String.Empty;
            String ErrMessage = String.Empty;

            AppInterfaceData = new CrmAppInterface();
            // FindVipBaseInformation assigns a new object through its out parameter, so this
            // timestamp only survives on the paths that fail before that call.
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            //返回到客户端的记录集和
            AppComplaintInfo returnBody = null;

            // The connection belongs to this call alone; once it is open, the finally block below
            // closes it on every return path, including the early returns inside the try.
            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sbSql = new StringBuilder();

            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                // Message is still empty at this point, so the client gets apiStatus 1 with empty
                // info and the detail goes only to the error log. A MyDbException is logged with
                // its own message only; any other exception also logs cmd.CommandText, although no
                // query has been assigned yet.
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Message;
                    ErrMessage = Message + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Message;
                    ErrMessage = Message + " " + e.Message + " " + cmd.CommandText;
                }

                // Each error log entry carries the method name, the caller's unionid and the local
                // time, followed by the error text.
                CrmPubUtils.WriteErrorLog("WeChatGetComplaints:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + ErrMessage + "\r\n");
                return;
            }

            try
            {
                //查询会员标识
                WeChatMemberCardInfo vipInfo = null;
                // Looks up the member from the caller's identity using the shared command; a
                // positive apiStatus means the lookup already filled in the failure, so the method
                // returns with it and the finally block still closes the connection.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                    return;

                returnBody = new AppComplaintInfo();
                // vipInfo is used without a null check, so the lookup is expected to set it
                // whenever apiStatus is 0.
                returnBody.mobile = vipInfo.mobile;

                //获取投诉类别信息
                sbSql.Length = 0;
                // When WX_TSLXDEF has no rows the loop never runs and typeInfos stays null, so the
                // client then gets no list rather than an empty one.
                sbSql.Append("select LXID,LXMC from WX_TSLXDEF");
                sbSql.Append(" order by LXID ");
                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    if (returnBody.typeInfos == null)
                        returnBody.typeInfos = new List<AppComplaintType>();

                    AppComplaintType ADInfo = new AppComplaintType();
                    returnBody.typeInfos.Add(ADInfo);

                    //投诉类别ID
                    ADInfo.typeId = DbUtils.GetInt(reader, 0);
                    //投诉类别名称：
                    ADInfo.typeName = DbUtils.GetString(reader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 30);
                }
                // The reader is closed before the same command runs FindValidStoreList, since most
                // providers allow only one open reader per connection.
                reader.Close();

                //获取提交所在门店
                List<AppComplaintStore> storeInfos = new List<AppComplaintStore>();
                PromProc.FindValidStoreList(out storeInfos, AppHtml5InterfaceData, cmd);
                if (returnBody.storeInfos == null)
                    returnBody.storeInfos = new List<AppComplaintStore>();
                // storeInfos ends up as whatever FindValidStoreList assigned through its out
                // parameter.
                returnBody.storeInfos = storeInfos;

            }
            catch (Exception e)
            {
                Message = "微信服务处理出错";

                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Message;
                    ErrMessage = Message + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Message;
                    ErrMessage = Message + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetComplaints:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + ErrMessage + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }

            if (Message.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = Message;
            }

            // data is attached only when control reaches the end; every failure path returns
            // earlier and leaves data unset.
            AppInterfaceData.data = returnBody;
        }

        /// <summary>
        /// Saves one complaint for the current member. A pending complaint of the same type causes
        /// a refusal. Otherwise the method takes a new record number and inserts the WX_TSJL row
        /// plus one WX_TSJL_IMG row per non-empty image in a single transaction. On success data
        /// holds the thank-you text and the new billId.
        /// </summary>
        public static void WeChatSubmitComplaints(out CrmAppInterface AppInterfaceData, WeChatSubmitComplaint submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            //判断是否有过投诉记录
            String Message = String.Empty;
            String SystemMessage = String.Empty;
            String ErrMessage = String.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            //返回结果
            WeChatComplaintNote returnBody = new WeChatComplaintNote();

            int memberId = 0;
            String unionid = AppHtml5InterfaceData.unionid;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sbSql = new StringBuilder();

            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                // Here Message is set before the status fields, so the client gets a readable
                // error text even when the connection cannot open.
                Message = "微信服务处理出错";

                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Message;
                    ErrMessage = Message + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Message;
                    ErrMessage = Message + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatSubmitComplaints:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + ErrMessage + "\r\n");
                return;
            }

            try
            {
                //查询vip标识
                WeChatMemberCardInfo vipInfo = null;
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                    return;

                // HYID in the new row comes from the member lookup, while the unionid columns come
                // from the request identity.
                memberId = vipInfo.vipId;

                //投诉同一类型，处理之前是否提交过：如果是，则不允许提交
                sbSql.Length = 0;
                sbSql.Append(@"select 1 from WX_TSJL ");
                // A complaint counts as pending while STATUS is 0. Example: if member 12 has a
                // type 3 row with STATUS 0, a new type 3 submit is refused while a type 4 submit
                // goes ahead; once that row reaches STATUS 1 or 2, type 3 can be submitted again.
                // typeId and memberId are written into the SQL text as numbers.
                sbSql.Append(" where TSLX=").Append(submitData.typeId).Append(" and  HYID=" + memberId + " and STATUS=0");

                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                reader = cmd.ExecuteReader();
                // The refusal is reported through apiStatus 1 and info, and the early return below
                // still passes through the finally block.
                if (reader.Read())
                {
                    Message = "您已经提交过此类型投诉，请等待投诉记录处理完成后再次提交！";
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Message;
                }
                reader.Close();
                if (Message.Length > 0)
                    return;

                string dbServerProductName = DbUtils.GetDbSystemName(cmd.Connection);
                // The database server time is used for the registration time DJSJ and as the
                // fallback complaint time, so both follow the database clock rather than this
                // server's.
                DateTime dbServerTime = DbUtils.GetDbServerTime(cmd);

                //生成投诉记录编号
                int billId = SeqGenerator.GetSeq("CRMDB", "WX_TSJL", 1);

                //投诉时间
                DateTime happenTime = DateTime.MinValue;
                //判断投诉时间
                if (!string.IsNullOrEmpty(submitData.octime))
                {
                    // octime is optional: an empty value, or one that DateTime.TryParse rejects
                    // under the current culture, falls back to the database time, so TSRQ always
                    // gets a value.
                    if (!DateTime.TryParse(submitData.octime, out happenTime))
                    {
                        happenTime = dbServerTime;
                    }
                }
                else
                {
                    happenTime = dbServerTime;
                }

                //判断投诉人
                string complainer = string.Empty;
                // The submitted name wins; when it is null or empty the member's stored name is
                // used instead.
                if (string.IsNullOrEmpty(submitData.name))
                {
                    complainer = vipInfo.name;
                }
                else
                {
                    complainer = submitData.name;
                }

                // The complaint row and its image rows commit together; any exception inside rolls
                // all of them back, logs the error and returns without data.
                DbTransaction trans = conn.BeginTransaction();
                try
                {
                    // The command has to be enlisted in the transaction explicitly, because
                    // ADO.NET does not attach an existing command to a transaction begun on its
                    // connection.
                    cmd.Transaction = trans;

                    // Parameters from earlier queries are cleared so only this statement's named
                    // parameters are bound.
                    cmd.Parameters.Clear();
                    sbSql.Length = 0;
                    // Values follow this column list by position. Record number, member id and
                    // type id go in as literals, then WXUNIONID into UNIONID and publicid as a
                    // literal into PUBLICID. Next come TSRQ, LXDH, GKXM and MDID, then the
                    // parameter named UNIONID into OPENID, then TSNR. The literal 1 goes into DJR,
                    // then DJRMC and DJSJ, and the literal 0 into STATUS. UNIONID and OPENID
                    // therefore both receive the request's unionid.
                    sbSql.Append("insert into WX_TSJL(JLBH,HYID,TSLX,UNIONID,PUBLICID,TSRQ,LXDH,GKXM,MDID,OPENID,TSNR,DJR,DJRMC,DJSJ,STATUS)");
                    sbSql.Append(" values(" + billId);//投诉记录号
                    sbSql.Append(" ," + memberId);
                    sbSql.Append(" ," + submitData.typeId);

                    //unionid
                    DbUtils.SpellSqlParameter(conn, sbSql, ",", "WXUNIONID", "");
                    sbSql.Append(" ," + AppHtml5InterfaceData.publicid);//publicid
                    //投诉日期
                    DbUtils.SpellSqlParameter(conn, sbSql, ",", "TSRQ", "");
                    //投诉电话
                    DbUtils.SpellSqlParameter(conn, sbSql, ",", "LXDH", "");
                    //顾客姓名
                    DbUtils.SpellSqlParameter(conn, sbSql, ",", "GKXM", "");
                    //投诉门店编号
                    DbUtils.SpellSqlParameter(conn, sbSql, ",", "MDID", "");
                    //UNIONID
                    DbUtils.SpellSqlParameter(conn, sbSql, ",", "UNIONID", "");
                    //投诉内容
                    DbUtils.SpellSqlParameter(conn, sbSql, ",", "TSNR", "");

                    sbSql.Append(",1");

                    //登记人名称
                    DbUtils.SpellSqlParameter(conn, sbSql, ",", "DJRMC", "");
                    //登记时间
                    DbUtils.SpellSqlParameter(conn, sbSql, ",", "DJSJ", "");

                    // STATUS 0 marks the complaint as pending, which both the duplicate check
                    // above and the rating method below read.
                    sbSql.Append(",0");
                    sbSql.Append(")");
                    cmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                    // Parameters are added after the text is built, in the same order as they
                    // appear in it, so binding stays correct even for a provider that matches
                    // parameters by position.
                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "WXUNIONID", unionid);
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "TSRQ", happenTime);
                    DbUtils.AddStrInputParameterAndValue(cmd, 15, "LXDH", submitData.mobile);
                    // Text lengths are 100 for both unionid values, 15 for the phone, 16 for the
                    // name and registrar, and 1000 for the content; the charset flag is passed for
                    // the name, the OPENID value and the content.
                    DbUtils.AddStrInputParameterAndValue(cmd, 16, "GKXM", complainer, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    // The store id is handed over in its string form.
                    DbUtils.AddIntInputParameterAndValue(cmd, "MDID", submitData.storeId.ToString());
                    DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    DbUtils.AddStrInputParameterAndValue(cmd, 1000, "TSNR", submitData.content, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    // The registrar name is fixed to WeChat, and DJSJ takes the database time read
                    // before the transaction.
                    DbUtils.AddStrInputParameterAndValue(cmd, 16, "DJRMC", "WeChat");
                    DbUtils.AddDatetimeInputParameterAndValue(cmd, "DJSJ", dbServerTime);

                    //执行插入投诉信息
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();

                    //保存图片
                    if (submitData.imglist != null && submitData.imglist.Length > 0)
                    {
                        string tempUrl = string.Empty;
                        // INX is the image's position in the submitted array plus one, so skipped
                        // empty entries leave gaps: for ["a", "", "b"] the stored rows get INX 1
                        // and 3.
                        for (int i = 0; i < submitData.imglist.Length; i++)
                        {
                            if (string.IsNullOrEmpty(submitData.imglist[i]))
                                continue;

                            // Only the leading base URL is removed; the regex field shows an
                            // example.
                            tempUrl = regex_BaseUrl_Wide.Replace(submitData.imglist[i], string.Empty);

                            // Each image insert rebuilds the SQL and its single IMGURL parameter
                            // from scratch on the shared command, which is still inside the same
                            // transaction.
                            cmd.Parameters.Clear();
                            sbSql.Length = 0;
                            sbSql.Append("insert into WX_TSJL_IMG(JLBH,INX,IMGURL)");
                            sbSql.Append(" values(" + billId);//投诉记录编号
                            sbSql.Append(" ," + (i + 1));

                            //图片路径
                            DbUtils.SpellSqlParameter(conn, sbSql, ",", "IMGURL", "");

                            sbSql.Append(")");
                            cmd.CommandText = sbSql.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                            DbUtils.AddStrInputParameterAndValue(cmd, 128, "IMGURL", tempUrl, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);

                            //执行插入投诉图片信息
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();

                        }//for
                    }//图片

                    // The commit comes only after every insert succeeded, and the success text and
                    // billId are set after it, so they are returned only for a committed
                    // complaint.
                    trans.Commit();

                    returnBody.success = "提交成功，我们会尽快给您回复";
                    // The client can pass this billId to WeChatGetComplaintRecord to fetch just
                    // this complaint.
                    returnBody.billId = billId;

                }
                catch (Exception e)
                {
                    //批量回退事务
                    trans.Rollback();

                    Message = "微信服务处理出错";

                    if (e is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Message;
                        ErrMessage = Message + " " + e.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = Message;
                        ErrMessage = Message + " " + e.Message + " " + cmd.CommandText;
                    }

                    CrmPubUtils.WriteErrorLog("WeChatSubmitComplaints:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + ErrMessage + "\r\n");
                    return;
                }

            }
            catch (Exception e)
            {
                // This outer handler covers failures before the transaction, such as the member
                // lookup, the duplicate check, the server-time query or the sequence.
                Message = "微信服务处理出错";

                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Message;
                    ErrMessage = Message + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Message;
                    ErrMessage = Message + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatSubmitComplaints:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + ErrMessage + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }

            if (Message.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = Message;
            }

            AppInterfaceData.data = returnBody;
        }

        /// <summary>
        /// Lists the caller's complaints, highest record number first, optionally narrowed to one
        /// billId, and attaches each complaint's images in stored order. Records are matched by
        /// UNIONID, not by member id.
        /// </summary>
        public static void WeChatGetComplaintRecord(out CrmAppInterface AppInterfaceData, WeChatGetComplaintRecord_P condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            //投诉记录
            String SystemMessage = String.Empty;
            String ErrMessage = String.Empty;
            String Message = String.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            List<WeChatComplaintRecord> returnBody = new List<WeChatComplaintRecord>();

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sbSql = new StringBuilder();

            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Message;
                    ErrMessage = Message + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Message;
                    ErrMessage = Message + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetComplaintRecord:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + ErrMessage + "\r\n");
                return;
            }

            try
            {
                //查询vip标识
                WeChatMemberCardInfo vipInfo = null;
                // The member lookup only decides whether to continue; the query below filters on
                // the request's unionid.
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipInfo, AppHtml5InterfaceData, cmd);
                if (AppInterfaceData.apiStatus > 0)
                    return;

                String unionid = AppHtml5InterfaceData.unionid;

                //获取投诉记录信息
                cmd.Parameters.Clear();
                sbSql.Length = 0;
                sbSql.Append(" select A.JLBH,B.LXMC,A.TSRQ,A.LXDH,A.GKXM,A.TSNR,A.CLYJ,A.FKXX,A.DJSJ,A.STATUS,A.ZXRQ,A.HFJG,M.MDMC_SHOW ");
                sbSql.Append(" from WX_TSJL A,WX_TSLXDEF B,WX_MDDY M ");
                // These are inner joins, so a complaint whose type or store has no row in
                // WX_TSLXDEF or WX_MDDY is left out of the list.
                sbSql.Append(" where A.MDID=M.MDID AND A.TSLX=B.LXID");
                sbSql.Append(" and A.UNIONID=");
                DbUtils.SpellSqlParameter(conn, sbSql, "", "UNIONID", "");
                // A null condition or a billId of 0 or less lists every record for the caller.
                if (condition != null && condition.billId > 0)
                {
                    sbSql.Append(" AND A.JLBH=").Append(condition.billId);
                }
                sbSql.Append(" order by A.JLBH desc");

                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid);
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Each row becomes one record. The column indexes follow the select list, so
                    // any change to that list needs the reads below renumbered to match. status is
                    // the raw STATUS value, which this file writes as 0 on submit and 2 on rating.
                    WeChatComplaintRecord item = new WeChatComplaintRecord();
                    returnBody.Add(item);

                    //投诉编号
                    item.billId = DbUtils.GetInt(reader, 0);
                    //投诉类别 
                    item.complaintName = DbUtils.GetString(reader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                    //投诉日期 
                    item.complaintDate = EVVONEX.Pub.FormatUtils.DatetimeToString(DbUtils.GetDateTime(reader, 2));
                    //联系电话
                    item.phone = DbUtils.GetString(reader, 3);
                    //会员姓名
                    item.vipName = DbUtils.GetString(reader, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                    //投诉内容
                    item.complaintContent = DbUtils.GetString(reader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 2000);
                    //处理建议
                    item.handlingSuggestion = DbUtils.GetString(reader, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 2000);
                    //反馈意见
                    item.feedBack = DbUtils.GetString(reader, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 2000);
                    //投诉时间 
                    item.bookTime = EVVONEX.Pub.FormatUtils.DatetimeToString(DbUtils.GetDateTime(reader, 8));
                    //是否处理
                    item.status = DbUtils.GetInt(reader, 9);
                    //执行日期
                    item.execTime = EVVONEX.Pub.FormatUtils.DatetimeToString(DbUtils.GetDateTime(reader, 10));
                    //回访结果 
                    item.returnFlag = DbUtils.GetInt(reader, 11);
                    //门店名称
                    item.storeName = DbUtils.GetString(reader, 12, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                }
                reader.Close();

                //如果有数据，则查询所有图片
                if (returnBody != null && returnBody.Count > 0)
                {
                    int tempBillId = 0;
                    int curentBillId = 0;
                    WeChatComplaintRecord curentItem = null;

                    cmd.Parameters.Clear();

                    sbSql.Length = 0;
                    // The IN list is made from the integer record numbers just read; records 15
                    // and 12, for example, give IN (15,12).
                    sbSql.Append(@" SELECT JLBH,INX,IMGURL FROM WX_TSJL_IMG WHERE JLBH IN (" + string.Join(",", returnBody.Select(o => o.billId)) + ")");
                    // Sorting by JLBH then INX keeps each complaint's images together and in
                    // upload order, which the grouping loop below depends on.
                    sbSql.Append(@" ORDER  BY JLBH DESC,INX ASC");

                    cmd.CommandText = sbSql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        //投诉编号
                        tempBillId = DbUtils.GetInt(reader, 0);

                        // The matching record is looked up only when the record number changes.
                        // Example: rows (15,1), (15,2), (12,1) do one lookup for 15, reuse it for
                        // the second row, then look up 12. curentBillId starts at 0, so a nonzero
                        // record number on the first row triggers a lookup.
                        if (tempBillId != curentBillId)
                        {
                            curentItem = returnBody.First(o => o.billId == tempBillId);
                            curentBillId = tempBillId;
                        }

                        if (curentItem != null)
                        {
                            // imglist stays null for records that have no images.
                            if (curentItem.imglist == null)
                                curentItem.imglist = new List<string>();

                            //图片地址
                            curentItem.imglist.Add(CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(reader, 2)));
                        }

                    }
                    reader.Close();
                }



            }
            catch (Exception e)
            {
                Message = "微信服务处理出错";

                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Message;
                    ErrMessage = Message + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Message;
                    ErrMessage = Message + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatGetComplaintRecord:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + ErrMessage + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }

            if (Message.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = Message;
            }

            // On success data is the record list, which is empty when the caller has no
            // complaints.
            AppInterfaceData.data = returnBody;
        }

        /// <summary>
        /// Stores the caller's rating of one handled complaint. It first reads HFJG and STATUS for
        /// the given billId and unionid. If the complaint was already rated or is not handled yet,
        /// it puts a refusal text in data. Otherwise it sets STATUS to 2 and stores the feedback,
        /// the rating and the database time. A refusal comes back as data text while apiStatus and
        /// info are left untouched, and this method does no member lookup.
        /// </summary>
        public static void WeChatSubmitComplaintReturn(out CrmAppInterface AppInterfaceData, WeChatComplaintReturn condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            //投诉记录
            String SystemMessage = String.Empty;
            String ErrMessage = String.Empty;
            String Message = String.Empty;

            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            String returnBody = String.Empty;

            DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand cmd = conn.CreateCommand();
            DbDataReader reader = null;
            StringBuilder sbSql = new StringBuilder();

            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Message;
                    ErrMessage = Message + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Message;
                    ErrMessage = Message + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatSubmitComplaintReturn:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + ErrMessage + "\r\n");
                return;
            }

            try
            {
                string unionid = AppHtml5InterfaceData.unionid;
                int billId = condition.billId;
                int returnFlag = condition.returnFlag;
                // The database time becomes the rating date HFRQ.
                DateTime dbServerTime = DbUtils.GetDbServerTime(cmd);

                int status = 0;
                // Both stay 0 when no row matches the billId and unionid, so such a request
                // receives the not-yet-handled text and nothing is updated.
                int alreadyReturnFlag = 0;

                //获取投诉记录信息
                cmd.Parameters.Clear();
                sbSql.Length = 0;
                sbSql.Append(@" select HFJG,STATUS");
                sbSql.Append(" from WX_TSJL ");
                sbSql.Append(" where JLBH =").Append(billId);
                sbSql.Append(" and UNIONID=");
                DbUtils.SpellSqlParameter(conn, sbSql, "", "UNIONID", "");

                cmd.CommandText = sbSql.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid);
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    alreadyReturnFlag = DbUtils.GetInt(reader, 0);
                    status = DbUtils.GetInt(reader, 1);
                }
                reader.Close();

                // Checks run in this order: any positive HFJG counts as already rated, whatever
                // the status; otherwise STATUS below 1 counts as not handled. Example: HFJG 0 with
                // STATUS 1 passes and is updated, while HFJG 3 is refused.
                if (alreadyReturnFlag > 0)
                {
                    returnBody = "本次投诉处理结果您已经评价过了！";
                }
                else
                {
                    if (status < 1)
                    {
                        returnBody = "本次投诉还未进行处理，不可以评价！";
                    }
                }

                //判断是否满足可以评价情况
                if (returnBody.Length <= 0)
                {
                    DbTransaction trans = conn.BeginTransaction();
                    try
                    {
                        cmd.Transaction = trans;

                        cmd.Parameters.Clear();

                        sbSql.Length = 0;
                        // The update targets the same billId and unionid as the read above; STATUS
                        // 2 marks the complaint as rated.
                        sbSql.Append(" update WX_TSJL set STATUS=2");
                        sbSql.Append(",FKXX=");
                        //反馈意见
                        DbUtils.SpellSqlParameter(conn, sbSql, "", "FKXX", "");
                        sbSql.Append(",HFRQ=");
                        //回访日期
                        DbUtils.SpellSqlParameter(conn, sbSql, "", "HFRQ", "");
                        sbSql.Append(",HFJG=");
                        //回访结果
                        DbUtils.SpellSqlParameter(conn, sbSql, "", "HFJG", "");
                        sbSql.Append(" where JLBH=").Append(billId);
                        sbSql.Append(" and UNIONID=");
                        DbUtils.SpellSqlParameter(conn, sbSql, "", "UNIONID", "");

                        cmd.CommandText = sbSql.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");

                        DbUtils.AddStrInputParameterAndValue(cmd, 1000, "FKXX", condition.feedBack);
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "HFRQ", dbServerTime);
                        // The rating is stored as given; a returnFlag of 0 leaves HFJG at 0, so
                        // the already-rated check would not stop a later rating of the same
                        // complaint.
                        DbUtils.AddIntInputParameterAndValue(cmd, "HFJG", returnFlag.ToString());
                        DbUtils.AddStrInputParameterAndValue(cmd, 100, "UNIONID", unionid);
                        //执行更新投诉记录信息执行结果
                        cmd.ExecuteNonQuery();

                        cmd.Parameters.Clear();

                        // The success text is set only once the update has been committed.
                        trans.Commit();

                        returnBody = "回访成功";
                    }
                    catch (Exception e)
                    {
                        //批量回退事务
                        trans.Rollback();

                        Message = "微信服务处理出错";

                        if (e is MyDbException)
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = Message;
                            ErrMessage = Message + " " + e.Message;
                        }
                        else
                        {
                            AppInterfaceData.apiStatus = 1;
                            AppInterfaceData.info = Message;
                            ErrMessage = Message + " " + e.Message + " " + cmd.CommandText;
                        }

                        CrmPubUtils.WriteErrorLog("WeChatSubmitComplaintReturn:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + ErrMessage + "\r\n");
                        // After the rollback the method returns, and the outer finally block still
                        // closes the connection.
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // This outer handler covers failures in the server-time query or the read, before
                // any update began.
                Message = "微信服务处理出错";

                if (e is MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Message;
                    ErrMessage = Message + " " + e.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = Message;
                    ErrMessage = Message + " " + e.Message + " " + cmd.CommandText;
                }

                CrmPubUtils.WriteErrorLog("WeChatSubmitComplaintReturn:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + ErrMessage
                    + "\r\n");
                return;
            }
            finally
            {
                conn.Close();
            }

            if (Message.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = Message;
            }

            // data holds either a refusal text or the success text.
            AppInterfaceData.data = returnBody;
        }

    }
}
