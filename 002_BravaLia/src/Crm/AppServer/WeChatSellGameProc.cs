/*
 * Serves the WeChat side of a purchase-linked lottery: reading campaign rules and a member's
 * eligible receipts, turning receipts into draw chances, running a draw, and listing winners,
 * prizes and display content. Every public static method follows one shape: it takes its own
 * connection from DbConnManager for CRMDB, resolves the member through
 * PromProc.FindVipBaseInformation where ownership matters, runs hand-built SQL through one reused
 * DbCommand and StringBuilder, and reports through the out CrmAppInterface, where apiStatus 1 plus
 * info marks failure. The tables WX_XFCJ_XFJL and WX_XFZH tie the steps together:
 * WeChatSubmitSellGame writes a row per consumed receipt and adds to the account's CJCS and SYCS,
 * the receipt queries drop anything already in WX_XFCJ_XFJL, and the count and draw methods read
 * SYCS for the same JLBH and UNIONID. A winning draw in WeChatSubmitMySaleGame yields a signStr
 * that WeChatSubmitPrizeOwner checks before it stores the winner's details.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using EVVONEX.Pub;
using BravaLia.Pub;
using BravaLia.Crm;
using BravaLia.Crm.AppRule;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 微信上购物抽奖过程处理对象
    /// </summary>
    public class WeChatSellGameProc
    {
        /// <summary>
        /// 微信获取消费抽奖的活动规则
        /// </summary>
        /// <param name="AppInterfaceData">接口参数 out</param>
        /// <param name="AppHtml5InterfaceData">传入参数</param>
        /// <param name="condition">前端查询条件 有billId返回具体的活动规则 没有则返回该门店最近的活动规则。</param>
        public static void WeChatGetSellGameRule(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData
           , WeChatSellGameStore condition)
        {
            //错误信息
            string errInfo = string.Empty;
            //错误日志
            string strErrLog = string.Empty;
            //App接口出参
            AppInterfaceData = new CrmAppInterface();
            //系统错误锁
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            //出参实体
            WeChatSellGameRule oSaleGameRule = new WeChatSellGameRule();

            // Resolves one rule for the caller, either the campaign named by condition.billId or
            // the first active rule for the chosen store. It then confirms that store is among the
            // rule's participating stores and, when condition.hasSell is 1, attaches the member's
            // receipts that have not yet been exchanged, together with their total. Early returns
            // inside the try leave AppInterfaceData.data unset; only paths that reach the end of
            // the method put oSaleGameRule into it.
            int iVipId = 0;
            string unionid = string.Empty;
            //DB连接组件 SQL命令对象
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            // The command is created before the connection is opened so the open-failure handler
            // below can still read command.CommandText for its log line, even though nothing has
            // been assigned to it yet.
            System.Data.Common.DbCommand command = conn.CreateCommand();
            System.Data.Common.DbDataReader oReader = null;
            StringBuilder strSQL = new StringBuilder();
            // This outer try exists for its finally, which closes the connection on every exit:
            // the early returns, the normal end and the inner catch.
            try
            {
                //数据库连接          
                try
                {
                    // An open failure is handled right here and ends the call with apiStatus 1, so
                    // none of the later queries ever runs on a closed connection.
                    conn.Open();

                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    // Both branches set the same status and message; they differ only in whether
                    // the command text is added to the logged error.
                    if (ex is MyDbException)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString();
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetSellGameRule:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                    // Returning here skips the common tail, so data is never assigned when the
                    // connection cannot be opened.
                    return;
                }
                try
                {

                    //获取会员信息
                    WeChatMemberCardInfo vipInfo = null;
                    // The out parameter replaces the AppInterfaceData object built above with the
                    // one this call produces, so the apiStatus tested next is the helper's; a
                    // positive value ends the call with that object returned as it is.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out vipInfo, AppHtml5InterfaceData, command);
                    if (AppInterfaceData.apiStatus > 0)
                    {
                        return;
                    }

                    // vipInfo is used without a null test, which relies on FindVipBaseInformation
                    // always supplying a member whenever its apiStatus is not positive.
                    iVipId = vipInfo.vipId;

                    int storeId = 0;
                    int publicId = AppHtml5InterfaceData.publicid;
                    unionid = AppHtml5InterfaceData.unionid;
                    // A positive store id from the caller wins; otherwise
                    // CrmPubUtils.GetDefaultStore picks one from publicId and unionid. The chosen
                    // id drives both the rule lookup and the participating-store test below.
                    if (condition.storeId > 0)
                        storeId = condition.storeId;
                    else
                        storeId = CrmPubUtils.GetDefaultStore(command, publicId, unionid, conn);

                    //活动时间判断 比较服务器时间 
                    var dtServerTime = DbUtils.GetDbServerTime(command);


                    // A positive billId asks for that specific campaign; zero or a negative value
                    // falls through to the search for rules active at the server time for the
                    // store.
                    if (condition.billId > 0)
                    {
                        //根据单据规则的ID查询对应规则
                        PromRuleSearcher.GetPromSellBillList(out errInfo, command, publicId, condition.billId, out oSaleGameRule, conn, AppHtml5InterfaceData.m_authId);
                        // Only a null rule counts as missing here. An errInfo text written by
                        // GetPromSellBillList is not tested until the tail, where a non-empty
                        // value turns the answer into apiStatus 1 while the rule is still placed
                        // in data.
                        if (oSaleGameRule == null)
                        {
                            errInfo = "活动已过期或者无效！";
                            //系统状态 1-错误
                            AppInterfaceData.apiStatus = 1;
                            //系统状态 1-错误
                            AppInterfaceData.info = errInfo;
                            //关闭连接
                            conn.Close();
                            // Closing here and again in the finally is harmless, because Close on
                            // an already closed DbConnection does nothing.
                            return;
                        }
                    }
                    else
                    {
                        // LookupSellGameRule fills this list from the database server's time,
                        // publicId, store and auth id. Only the first entry is used, so the order
                        // in which it returns matches decides which rule wins when several are
                        // active.
                        List<WeChatSellGameRule> lstSellGameRule = new List<WeChatSellGameRule>();

                        //目前显示规则根据查找符合活动时间内的消费抽奖规则
                        PromRuleSearcher.LookupSellGameRule(lstSellGameRule, command, dtServerTime, publicId, conn, storeId, AppHtml5InterfaceData.m_authId);

                        //查找到的规则是否为存在
                        if (!(lstSellGameRule.Count > 0))
                        {
                            errInfo = "活动暂未开始，敬请期待！";
                            //系统状态 1-错误
                            AppInterfaceData.apiStatus = 1;
                            //系统状态 1-错误
                            AppInterfaceData.info = errInfo;
                            //关闭连接
                            conn.Close();
                            return;
                        }
                        else
                        {
                            //规则赋值
                            oSaleGameRule = lstSellGameRule[0];
                        }
                    }

                    // A rule may arrive without a saleItem list; creating one here lets the
                    // receipt loop append without a null test and gives the front end an empty
                    // list instead of null.
                    if (null == oSaleGameRule.saleItem)
                        oSaleGameRule.saleItem = new List<WeChatSellGameSaleInfos>();

                    // A rule with no participating stores is refused before the membership test,
                    // which would otherwise throw on a null storeItem. Like the next test, this
                    // return skips the tail, so data stays unset.
                    if (null == oSaleGameRule.storeItem || oSaleGameRule.storeItem.Count == 0) //规则参与门店为空
                    {
                        errInfo = "活动暂无参与门店，敬请期待！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errInfo;
                        return;
                    }

                    // Any() matches on storeId alone. For example, a rule whose storeItem holds
                    // stores 3 and 7 accepts storeId 7 and refuses storeId 5 with the store
                    // message.
                    if ((oSaleGameRule.storeItem.Any(o => o.storeId == storeId)) == false)//规则参与门店未包含当前门店
                    {
                        errInfo = "当前门店暂无活动，敬请期待！";
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = errInfo;
                        return;
                    }

                    // Receipts are fetched only on request; any other hasSell value returns the
                    // rule with whatever saleItem content it already carried.
                    if (condition.hasSell == 1)//显示消费列表
                    {
                        // Sales for this path come from the ICrmBLL business object instead of the
                        // direct table queries used elsewhere in this file.
                        ICrmBLL mc = new ICrmBLL()
                        ;
                        Crm_GetSale_P cond = new Crm_GetSale_P();
                        List<Crm_SaleRecordInfo> oSaleRecordList = null;
                        errInfo = string.Empty;
                        // The sales request filters by store code, so the chosen store id is
                        // turned into its code first.
                        string strMDDM = CrmPubUtils.GetMDDM(command, storeId);
                        string strBeginDate = string.Empty, strEndDate = string.Empty;
                        // For ruleType 1 or 3 the window starts at the server's date and the end
                        // is left empty. Every other type uses the rule's beginDate and endDate,
                        // both formatted as yyyy-MM-dd.
                        if (oSaleGameRule.ruleType == 1 || oSaleGameRule.ruleType == 3)
                        {
                            strBeginDate = dtServerTime.ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            strBeginDate = oSaleGameRule.beginDate.ToString("yyyy-MM-dd");
                            strEndDate = oSaleGameRule.endDate.ToString("yyyy-MM-dd");
                        }
                        cond.vipId = iVipId;
                        cond.time_Begin = strBeginDate;
                        cond.time_End = strEndDate;
                        cond.storeCode = strMDDM;
                        // posId, billId and orderId go out empty or 0. Whether those values act as
                        // filters is decided inside GetVipSaleRecords; only member, dates and
                        // store code are given real values.
                        cond.posId = string.Empty;
                        cond.billId = 0; ;
                        cond.orderId = 0;
                        // GetVipSaleRecords writes its own message into errInfo. A non-empty
                        // message survives to the tail and marks the answer as failed while the
                        // rule is still returned.
                        bool bRet = mc.GetVipSaleRecords(cond, out oSaleRecordList, out errInfo);
                        if (bRet && oSaleRecordList != null && oSaleRecordList.Count > 0)
                        {
                            List<Int32> saleServerIdS = new List<int>();
                            command.Parameters.Clear();
                            strSQL.Length = 0;
                            // Finds which returned orderIds already have a WX_XFCJ_XFJL row, the
                            // table WeChatSubmitSellGame fills when receipts are exchanged for
                            // chances. The ids are joined straight into the IN list, which cannot
                            // be empty here because the enclosing test needs at least one record.
                            strSQL.Append("SELECT XFJLID FROM WX_XFCJ_XFJL WHERE XFJLID in (")
                                .Append(string.Join(",", oSaleRecordList.Select(o => o.orderId)))
                                .Append(")");
                            command.CommandText = strSQL.ToString();
                            // The statement is logged before it runs, so a failing query is
                            // already on record when the catch writes the error log.
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                            oReader = command.ExecuteReader();
                            while (oReader.Read())
                            {
                                saleServerIdS.Add(DbUtils.GetInt(oReader, 0));
                            }
                            oReader.Close();
                            //过滤已经使用过的消费记录
                            oSaleRecordList.RemoveAll(o => saleServerIdS.Contains(o.orderId));
                            saleServerIdS = null;
                            if (oSaleRecordList.Count > 0)
                            {
                                // Each remaining record becomes a saleItem stamped with the chosen
                                // storeId rather than a store id from the record. Its amount is
                                // added on top of whatever saleMoney the rule already held, so
                                // records of 100 and 30 raise it by 130.
                                for (Int32 i = 0; i < oSaleRecordList.Count; i++)
                                {
                                    WeChatSellGameSaleInfos saleItem = new WeChatSellGameSaleInfos();
                                    oSaleGameRule.saleItem.Add(saleItem);
                                    saleItem.serverBillId = oSaleRecordList[i].orderId;
                                    saleItem.storeId = storeId;//所在门店
                                    saleItem.storeName = oSaleRecordList[i].storeName;
                                    saleItem.cashier = oSaleRecordList[i].posId;//收银员
                                    saleItem.saleBillId = oSaleRecordList[i].billId;//单号
                                    saleItem.saleTime = oSaleRecordList[i].saleTime;//消费时间
                                    saleItem.saleMoney = oSaleRecordList[i].saleMoney;//消费金额
                                    oSaleGameRule.saleMoney += saleItem.saleMoney;//消费金额
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Any exception after the connection opened lands here. Only errInfo is set,
                    // and the tail then turns it into apiStatus 1 while still returning the partly
                    // built rule.
                    errInfo = "微信服务处理出错";
                    strErrLog = errInfo + " " + ex.ToString();
                    // For a MyDbException the exception text alone is logged; any other exception
                    // also gets the last command text so the running statement can be identified.
                    if (!(ex is MyDbException))
                    {
                        strErrLog += "\r\n" + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetSellGameRule:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + strErrLog + "\r\n");
                }

            }

            finally
            {
                conn.Close();
            }
            // Common failure check: any non-empty errInfo, whether from a catch or from a helper's
            // out message, is reported as apiStatus 1 with that text.
            if (errInfo.Length > 0)
            {
                //系统状态 1-错误
                AppInterfaceData.apiStatus = 1;
                //系统状态 1-错误
                AppInterfaceData.info = errInfo;
            }
            // Reached only by paths that did not return early, so data carries the rule even when
            // the check above flagged an error.
            AppInterfaceData.data = oSaleGameRule;
        }

        /// <summary>
        /// 根据抽奖规则id信息获取抽奖规则
        /// </summary>
        /// <param name="AppInterfaceData">接口参数 out</param>
        /// <param name="AppHtml5InterfaceData">传入参数</param>
        /// <param name="condition">前端查询条件 有billId返回具体的活动规则 没有则返回该门店最近的活动规则。</param>
        public static void WeChatGetSellGameRuleById(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData
            , GetSellGameBillRuleByIdParam condition)
        {
            //错误信息
            string errInfo = string.Empty;
            //错误日志
            string strErrLog = string.Empty;
            //App接口出参
            AppInterfaceData = new CrmAppInterface();
            //系统错误锁
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            //出参实体
            WeChatSellGameRule oSaleGameRule = new WeChatSellGameRule();

            // Starts from an encrypted receipt reference in condition.rpt, assigns the receipt to
            // the member when it has no owner yet, then loads the first active rule for that
            // receipt's store. Finally it lists every receipt of the member there that fits the
            // rule's window and categories. iVipId is the member from the session; iVipID further
            // down is the owner read from the receipt.
            Int32 iVipId = 0;
            String unionid = string.Empty;
            //DB连接组件 SQL命令对象
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand command = conn.CreateCommand();
            System.Data.Common.DbDataReader oReader = null;
            StringBuilder strSQL = new StringBuilder();
            // -1 stands for no usable receipt id; any value not above zero after decoding stops
            // the call with the invalid-receipt message.
            Int32 iSeqId = -1;
            try
            {
                //数据库连接          
                try
                {
                    conn.Open();

                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString();
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetSellGameRuleById:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                    return;
                }
                try
                {

                    //获取会员信息
                    WeChatMemberCardInfo vipInfo = null;
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out vipInfo, AppHtml5InterfaceData, command);
                    // A caller who is not a member gets apiStatus 0 and no data, so the page sees
                    // success with nothing to show. This test runs before the apiStatus check, so
                    // that case is never reported as an error.
                    if (AppInterfaceData.isVip == (Int32)MemberCreateEnum.nonVip)
                    {
                        AppInterfaceData.apiStatus = 0;
                        iVipId = -1; ;
                        conn.Close();
                        return;
                    }
                    else
                    {
                        if (AppInterfaceData.apiStatus > 0)
                        {
                            conn.Close();
                            return;
                        }
                        iVipId = vipInfo.vipId;
                    }




                    // The literal "-1" skips decryption altogether. A null rpt throws here and is
                    // reported through the catch as the generic error.
                    if (condition.rpt.Equals("-1"))
                    {
                        iSeqId = -1;
                    }
                    else
                    {
                        // The decrypted text must start with the numeric receipt id followed by
                        // "&"; a plaintext of 12345&... yields 12345. Without any "&", IndexOf
                        // returns -1, Substring throws and the catch reports the generic error.
                        String strSeqId = CrmEnCryptUtils.DESDecrypt(condition.rpt, "YOUR_KEY");
                        Int32 iPos = strSeqId.IndexOf("&");
                        // A non-numeric prefix sets iSeqId back to -1, so the validity check below
                        // refuses it instead of the parse throwing.
                        if (!Int32.TryParse(strSeqId.Substring(0, iPos), out iSeqId))
                        {
                            iSeqId = -1;
                        }
                    }

                    if (iSeqId <= 0)
                    {
                        errInfo = "消费信息无效！";
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        //关闭连接
                        conn.Close();
                        return;
                    }

                    // iExitBJ records where the receipt was found: 0 nowhere, 1 in HYK_XFJL, 2 in
                    // HYXFJL. The owner update further down writes to that same table.
                    Int32 iMDID = 0, iExitBJ = 0, iVipID = -1;
                    double dJE = 0;

                    command.Parameters.Clear();
                    strSQL.Length = 0;
                    // iSeqId is an int, so appending it puts a plain numeric literal into the
                    // statement.
                    strSQL.Append("select XFJLID,MDID,HYID,JE from HYK_XFJL where XFJLID=").Append(iSeqId);
                    command.CommandText = strSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                    oReader = command.ExecuteReader();
                    if (oReader.Read())
                    {
                        iExitBJ = 1;
                        iMDID = DbUtils.GetInt(oReader, 1);
                        iVipID = DbUtils.GetInt(oReader, 2);
                        // Values are read by column position: 1 store, 2 owner, 3 amount. Column 0
                        // is selected but not read.
                        dJE = DbUtils.GetDouble(oReader, 3);
                    }
                    oReader.Close();
                    // HYXFJL is queried only when HYK_XFJL had no row, so a receipt present in
                    // both tables is always taken from HYK_XFJL.
                    if (iExitBJ == 0)
                    {
                        strSQL.Length = 0;
                        strSQL.Append("select  XFJLID,MDID,HYID,JE from HYXFJL where XFJLID=").Append(iSeqId);
                        command.CommandText = strSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                        oReader = command.ExecuteReader();
                        if (oReader.Read())
                        {
                            iExitBJ = 2;
                            iMDID = DbUtils.GetInt(oReader, 1);
                            iVipID = DbUtils.GetInt(oReader, 2);
                            dJE = DbUtils.GetDouble(oReader, 3);
                        }
                        oReader.Close();
                    }
                    // A receipt found in neither table ends the call with an error before any rule
                    // lookup.
                    if (iExitBJ == 0)
                    {
                        errInfo = "消费信息查询失败！";
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        //关闭连接
                        conn.Close();
                        return;
                    }

                    // A zero or negative amount is refused even when the receipt belongs to the
                    // member.
                    if (dJE <= 0)
                    {
                        errInfo = "非法消费单号！";
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        //关闭连接
                        conn.Close();
                        return;
                    }
                    // A receipt owned by another member is answered with apiStatus 0, usedStatus 1
                    // on a fresh rule object and the message in info. The front end therefore gets
                    // a normal answer to inspect rather than an error.
                    if (iVipID != 0 && iVipID != iVipId)
                    {
                        oSaleGameRule.usedStatus = 1;
                        errInfo = "此消费信息不属于当前会员！";
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 0;
                        // data is set here because this return skips the tail that would otherwise
                        // assign it.
                        AppInterfaceData.data = oSaleGameRule;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        //关闭连接
                        conn.Close();
                        return;
                    }
                    // An owner of 0 means the receipt has none yet. It is given to the current
                    // member in whichever table it came from, outside any transaction and before
                    // the rule checks, so the assignment stays even if no rule is found
                    // afterwards.
                    if (iVipID == 0)
                    {
                        command.Parameters.Clear();
                        strSQL.Length = 0;
                        strSQL.Append(" update ");
                        if (iExitBJ == 1)
                        {
                            strSQL.Append(" HYK_XFJL ");
                        }
                        else
                        {
                            strSQL.Append(" HYXFJL ");
                        }
                        // Both ids are ints appended as literals; only the table name changes with
                        // iExitBJ.
                        strSQL.Append(" set HYID=").Append(iVipId).Append(" where XFJLID=").Append(iSeqId);
                        command.CommandText = strSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                        command.ExecuteNonQuery();

                    }

                    int publicId = AppHtml5InterfaceData.publicid;
                    unionid = AppHtml5InterfaceData.unionid;

                    //活动时间判断 比较服务器时间 
                    var dtServerTime = DbUtils.GetDbServerTime(command);

                    // The rule search uses the receipt's store (iMDID), not a store from the
                    // caller or a default store.
                    List<WeChatSellGameRule> lstSellGameRule = new List<WeChatSellGameRule>();

                    //目前显示规则根据查找符合活动时间内的消费抽奖规则
                    PromRuleSearcher.LookupSellGameRule(lstSellGameRule, command, dtServerTime, publicId, conn, iMDID, AppHtml5InterfaceData.m_authId);

                    //查找到的规则是否为存在
                    if (!(lstSellGameRule.Count > 0))
                    {
                        errInfo = "活动暂未开始，敬请期待！";
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        //关闭连接
                        conn.Close();
                        return;
                    }
                    else
                    {
                        //规则赋值
                        oSaleGameRule = lstSellGameRule[0];
                    }
                    if (null == oSaleGameRule.saleItem)
                        oSaleGameRule.saleItem = new List<WeChatSellGameSaleInfos>();

                    command.Parameters.Clear();
                    string strCategoryCode = string.Empty;
                    string strCompanyCode = string.Empty;
                    int iCategoryId = 0;
                    // Flattens every LimitItem across all countList entries into one list of
                    // category-code and company-code pairs. Each pair later becomes one OR branch
                    // of the receipt filter.
                    WeChatSaleSortConList oSortCon = new WeChatSaleSortConList();
                    for (Int32 i0 = 0; i0 < oSaleGameRule.countList.Count; i0++)
                    {

                        if (oSortCon.sortCon == null)
                            oSortCon.sortCon = new List<WeChatSaleSortCon>();

                        if (oSaleGameRule.countList[i0].LimitItem != null)
                        {
                            for (Int32 i = 0; i < oSaleGameRule.countList[i0].LimitItem.Count; i++)
                            {
                                iCategoryId = oSaleGameRule.countList[i0].LimitItem[i].categoryId;
                                strCategoryCode = oSaleGameRule.countList[i0].LimitItem[i].categoryCode;
                                strCompanyCode = oSaleGameRule.countList[i0].LimitItem[i].componyCode;
                                WeChatSaleSortCon oSort = new WeChatSaleSortCon();
                                oSortCon.sortCon.Add(oSort);
                                oSort.iFLID = iCategoryId;
                                oSort.sFLDM = strCategoryCode;
                                oSort.sSHDM = strCompanyCode;
                            }
                        }
                    }

                    #region 获取消费小票信息
                    strSQL.Length = 0;
                    // Two halves joined by UNION read the member's receipts from HYK_XFJL and
                    // HYXFJL with matching filters: the rule's store, the date window, no
                    // WX_XFCJ_XFJL row, no XFJLID_OLD link in either direction, a non-negative
                    // amount and at least one line item in a listed category. Only the HYK_XFJL
                    // half also requires STATUS 1.
                    strSQL.Append(" select Y.MDID,Y.MDMC,A.SKTNO,A.JLBH,A.XFSJ,A.JE,A.XFJLID");
                    strSQL.Append(" from HYK_XFJL A,MDDY Y");
                    strSQL.Append(" where A.MDID=Y.MDID ");
                    strSQL.Append(" AND NOT EXISTS(SELECT 1 FROM  WX_XFCJ_XFJL X3 WHERE X3.XFJLID = A.XFJLID)");
                    // GetIsNullFuncName picks the null-replacement function for the connected
                    // database type, so a null XFJLID_OLD compares as 0 in these tests.
                    strSQL.Append(" AND NOT EXISTS(SELECT 1 FROM HYK_XFJL X1 WHERE " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(conn)) + "(X1.XFJLID_OLD, 0) = A.XFJLID)");
                    strSQL.Append(" and A.STATUS=1 and " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(conn)) + "(A.XFJLID_OLD,0)=0 and A.JE>=0");
                    // The rule's own storeId, not iMDID, limits the listed receipts.
                    strSQL.Append(" and A.MDID=").Append(oSaleGameRule.storeId);
                    strSQL.Append(" and A.XFSJ>=");
                    // SpellSqlParameter writes the provider-specific placeholder for KSRQ into the
                    // text; the value is bound only after the whole statement is built.
                    DbUtils.SpellSqlParameter(conn, strSQL, "", "KSRQ", "");
                    strSQL.Append(" and A.XFSJ<");
                    DbUtils.SpellSqlParameter(conn, strSQL, "", "JSRQ", "");
                    // Types 0 and 2 add nothing here. Types 1 and 3 also restrict receipts to the
                    // single date bound to RQ, the server's date; MySQL strips the time from XFSJ
                    // with date() and other databases with trunc().
                    if (oSaleGameRule.ruleType == 0 || oSaleGameRule.ruleType == 2) { strSQL.Append(" "); }
                    else if (oSaleGameRule.ruleType == 1 || oSaleGameRule.ruleType == 3)
                    {
                        strSQL.Append(" and " + (DbUtils.GetDbSystemName(conn) == "MYSQL" ? "date" : "trunc") + "(A.XFSJ)=");

                        DbUtils.SpellSqlParameter(conn, strSQL, "", "RQ", "");
                    }
                    // With no category pairs, this exists clause only needs the receipt to have
                    // one line item that joins to a product and a category row.
                    strSQL.Append(" and exists(select 1 from HYK_XFJL_SP B,SHSPXX C,SHSPFL D where B.SHSPID=C.SHSPID and C.SHSPFLID=D.SHSPFLID and B.XFJLID=A.XFJLID");
                    if (oSortCon.sortCon.Count > 0)
                        strSQL.Append(" and (");
                    for (Int32 i = 0; i < oSortCon.sortCon.Count; i++)
                    {
                        // Example: the pairs (01, A) and (0203, B) produce " and ( (D.SPFLDM like
                        // '01%' and D.SHDM='A') or (D.SPFLDM like '0203%' and D.SHDM='B'))".
                        // Category codes therefore match by prefix and company codes exactly.
                        strSQL.Append((" (D.SPFLDM like ") + "'" + oSortCon.sortCon[i].sFLDM + "%'");
                        strSQL.Append(" and D.SHDM='" + oSortCon.sortCon[i].sSHDM + "')");
                        if (i < (oSortCon.sortCon.Count - 1))
                            strSQL.Append(" or");
                    }
                    if (oSortCon.sortCon.Count > 0)
                        strSQL.Append(")");
                    strSQL.Append(" )");
                    strSQL.Append(" and A.XFJLID not in(select XFJLID from WX_XFCJ_XFJL)");
                    // iVipId is the session member, so only that member's receipts are listed,
                    // including one just assigned by the update above.
                    strSQL.Append(" and A.HYID=" + iVipId);
                    strSQL.Append(" union");
                    strSQL.Append(" select Y.MDID,Y.MDMC,A.SKTNO,A.JLBH,A.XFSJ,A.JE,A.XFJLID");
                    strSQL.Append(" from HYXFJL A,MDDY Y");
                    strSQL.Append(" where A.MDID=Y.MDID ");
                    // The HYXFJL half checks XFJLID_OLD links from both tables, while the HYK_XFJL
                    // half checks links from HYK_XFJL only.
                    strSQL.Append(" AND NOT EXISTS(SELECT 1 FROM HYK_XFJL X1 WHERE " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(conn)) + "(X1.XFJLID_OLD, 0) = A.XFJLID)");
                    strSQL.Append(" AND NOT EXISTS(SELECT 1 FROM HYXFJL X2 WHERE X2.XFJLID_OLD = A.XFJLID)");
                    strSQL.Append(" AND NOT EXISTS(SELECT 1 FROM  WX_XFCJ_XFJL X3 WHERE X3.XFJLID = A.XFJLID)");
                    strSQL.Append(" and " + DbUtils.GetIsNullFuncName(DbUtils.GetDbSystemName(conn)) + "(A.XFJLID_OLD,0)=0 and A.JE>=0");
                    strSQL.Append(" and A.MDID=").Append(oSaleGameRule.storeId);
                    strSQL.Append(" and A.XFSJ>=");

                    DbUtils.SpellSqlParameter(conn, strSQL, "", "KSRQ", "");
                    strSQL.Append(" and A.XFSJ<");

                    DbUtils.SpellSqlParameter(conn, strSQL, "", "JSRQ", "");

                    if (oSaleGameRule.ruleType == 0 || oSaleGameRule.ruleType == 2) { strSQL.Append(" "); }
                    else if (oSaleGameRule.ruleType == 1 || oSaleGameRule.ruleType == 3)
                    {
                        strSQL.Append(" and " + (DbUtils.GetDbSystemName(conn) == "MYSQL" ? "date" : "trunc") + "(A.XFSJ)=");
                        DbUtils.SpellSqlParameter(conn, strSQL, "", "RQ", "");
                    }
                    strSQL.Append(" and exists(select 1 from HYXFJL_SP B,SHSPXX C,SHSPFL D where B.SHSPID=C.SHSPID and C.SHSPFLID=D.SHSPFLID and B.XFJLID=A.XFJLID");
                    if (oSortCon.sortCon.Count > 0)
                        strSQL.Append(" and (");
                    for (Int32 i = 0; i < oSortCon.sortCon.Count; i++)
                    {
                        strSQL.Append((" (D.SPFLDM like ") + "'" + oSortCon.sortCon[i].sFLDM + "%'");
                        strSQL.Append(" and D.SHDM='" + oSortCon.sortCon[i].sSHDM + "')");
                        if (i < (oSortCon.sortCon.Count - 1))
                            strSQL.Append(" or");
                    }
                    if (oSortCon.sortCon.Count > 0)
                        strSQL.Append(")");
                    strSQL.Append(" )");
                    strSQL.Append(" and A.HYID=" + iVipId);
                    // Newest first across both halves; the column has no table prefix so it
                    // resolves against the union's combined result.
                    strSQL.Append(" order by XFSJ desc");

                    command.CommandText = strSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                    //时间参数
                    DbUtils.AddDatetimeInputParameterAndValue(command, "KSRQ", oSaleGameRule.beginDate.Date);
                    DbUtils.AddDatetimeInputParameterAndValue(command, "JSRQ", oSaleGameRule.endDate.Date.AddDays(1));
                    // The RQ placeholder exists in the text only for types 1 and 3, so it is bound
                    // only then.
                    if (oSaleGameRule.ruleType == 1 || oSaleGameRule.ruleType == 3)
                    {
                        DbUtils.AddDatetimeInputParameterAndValue(command, "RQ", dtServerTime.Date);
                    }


                    //SQL解析
                    oReader = command.ExecuteReader();

                    // Each row becomes a saleItem and adds its amount to the rule's saleMoney.
                    // Reads go by column position, so the select lists above must keep this order.
                    while (oReader.Read())
                    {
                        WeChatSellGameSaleInfos saleItem = new WeChatSellGameSaleInfos();
                        oSaleGameRule.saleItem.Add(saleItem);
                        saleItem.storeId = DbUtils.GetInt(oReader, 0);//门店ID
                        saleItem.storeName = DbUtils.GetString(oReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200); //门店名称
                        saleItem.cashier = DbUtils.GetString(oReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);//收银员
                        saleItem.saleBillId = DbUtils.GetInt(oReader, 3);//小票号
                        saleItem.saleTime = FormatUtils.DatetimeToString(DbUtils.GetDateTime(oReader, 4));//消费时间
                        saleItem.saleMoney = DbUtils.GetDouble(oReader, 5);//消费金额
                        saleItem.serverBillId = DbUtils.GetInt(oReader, 6);//消费记录ID
                        oSaleGameRule.saleMoney += saleItem.saleMoney;
                    }
                    // Parameters are cleared once the reader is closed, so KSRQ, JSRQ and RQ do
                    // not stay on the command.
                    oReader.Close();
                    command.Parameters.Clear();
                    #endregion
                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        strErrLog = errInfo + " " + ex.ToString();
                    }
                    else
                    {
                        strErrLog = errInfo + " " + ex.ToString();
                        strErrLog = strErrLog + "\r\n " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("\r\n WeChatGetSellGameRuleById:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + strErrLog + "\r\n");
                }

            }
            finally
            {
                conn.Close();
            }
            // Any errInfo set in the catch becomes apiStatus 1 here, and the rule built so far is
            // still placed in data.
            if (errInfo.Length > 0)
            {
                //系统状态 1-错误
                AppInterfaceData.apiStatus = 1;
                //系统状态 1-错误
                AppInterfaceData.info = errInfo;
            }
            AppInterfaceData.data = oSaleGameRule;
        }

        /// <summary>
        /// 微信获取消费抽奖活动说明及活动图片
        /// </summary>
        /// <param name="AppInterfaceData">接口参数 out</param>
        /// <param name="AppHtml5InterfaceData">传入参数</param>
        /// <param name="condition">前端查询条件 无特殊条件</param>
        public static void WeChatGetSellGameBillInfo(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData,
           GetSellGameBillInfoParam condition)
        {
            //错误信息
            string errInfo = string.Empty;
            //错误日志
            string strErrLog = string.Empty;
            //App接口出参
            AppInterfaceData = new CrmAppInterface();
            //系统错误锁
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            //出参结果实体
            WeChatSellGameShowInfo weChatShow = new WeChatSellGameShowInfo();

            //DB连接组件 SQL命令对象
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            // Reads the display settings of one campaign: four images with their links, plus the
            // rule name and rule text, joined from WX_XFLPFFDYD and WX_XFLPFFGZ on GZID and
            // limited to the caller's publicid. Image paths pass through ImageMakeBuildWildeUrl
            // while the link columns are returned as stored. No member lookup is done.
            System.Data.Common.DbCommand command = conn.CreateCommand();
            System.Data.Common.DbDataReader oReader = null;
            StringBuilder strSQL = new StringBuilder();
            try
            {
                // A billId of zero or less returns success with null data before the connection is
                // opened; the finally still calls Close, which has nothing to close.
                if (condition.billId <= 0)
                {
                    AppInterfaceData.apiStatus = 0;
                    AppInterfaceData.data = null;
                    return;
                }
                //数据库连接          
                try
                {
                    // From here on the open-failure handling is the same as in the other methods,
                    // ending with apiStatus 1 and no data.
                    conn.Open();
                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString();
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetSellGameBillInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + strErrLog + "\r\n");
                    return;
                }

                try
                {
                    command.Parameters.Clear();
                    strSQL.Length = 0;
                    // Both appended values are ints from the session and the request, so they
                    // enter the statement as numeric literals.
                    strSQL.Append("select A.JLBH,A.PUBLICID,A.IMG_MAIN,A.URL_MAIN,A.IMG_GRB,A.URL_GRB,A.IMG_SHOW,A.URL_SHOW,A.IMG_GAME,B.GZMC,B.GZJS ")
                          .Append(" FROM WX_XFLPFFDYD A,WX_XFLPFFGZ B  WHERE A.GZID = B.GZID AND A.PUBLICID=").Append(AppHtml5InterfaceData.publicid)
                          .Append("  AND A.JLBH=").Append(condition.billId);
                    command.CommandText = strSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                    oReader = command.ExecuteReader();
                    // Only the first row is read. With no match, the empty WeChatSellGameShowInfo
                    // is still returned as success, with billId left at its default.
                    if (oReader.Read())
                    {
                        weChatShow.billId = condition.billId;
                        weChatShow.mainImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(oReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                        weChatShow.mainUrl = DbUtils.GetString(oReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        weChatShow.grbImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(oReader, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                        weChatShow.grbUrl = DbUtils.GetString(oReader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        weChatShow.showImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(oReader, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                        weChatShow.showUrl = DbUtils.GetString(oReader, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        weChatShow.gameImg = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(oReader, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                        weChatShow.ruleName = DbUtils.GetString(oReader, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        // The rule text may be up to 10000 characters, against 200 for the other
                        // text fields.
                        weChatShow.ruleBrief = DbUtils.GetString(oReader, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);
                    }
                    oReader.Close();
                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        // Here a MyDbException adds its Sql property to the log, while other
                        // exceptions add the command text.
                        strErrLog = errInfo + " " + ex.ToString() + "\r\n" + (ex as MyDbException).Sql;
                    }
                    else
                    {
                        strErrLog = errInfo + " " + ex.ToString();
                        strErrLog = strErrLog + "\r\n " + command.CommandText;
                    }

                    CrmPubUtils.WriteErrorLog("\r\n WeChatGetSellGameBillInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + strErrLog + "\r\n");
                }
            }
            finally
            {
                conn.Close();
            }
            // An exception in the query leaves errInfo set, so the object returned below carries
            // apiStatus 1 even if some fields were already filled.
            if (errInfo.Length > 0)
            {
                //系统状态 1-错误
                AppInterfaceData.apiStatus = 1;
                //系统状态 1-错误
                AppInterfaceData.info = errInfo;
            }
            AppInterfaceData.data = weChatShow;
        }

        /// <summary>
        /// 微信提交消费抽奖参与申请转生成对应的抽奖次数记录
        /// </summary>
        /// <param name="AppInterfaceData">接口参数 out</param>
        /// <param name="AppHtml5InterfaceData">传入参数</param>
        /// <param name="condition">提交数据</param>
        public static void WeChatSubmitSellGame(out CrmAppInterface AppInterfaceData, WeChatSetSaleGameNumSub condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            //错误信息
            string errInfo = string.Empty;
            //错误日志
            string strErrLog = string.Empty;
            //App接口出参
            AppInterfaceData = new CrmAppInterface();
            //系统错误锁
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            // Turns the receipts a member picked into draw chances. It refuses receipts already
            // used, has PromProc.calcSaleGameValidCount3 compute the chances, then in one
            // transaction records each receipt in WX_XFCJ_XFJL, adds the total to the member's
            // WX_XFZH account for the campaign and stores per-category detail in WX_XFZH_MX. The
            // success message goes into data; the tail assigns no data.
            int iVipId = 0;
            String sUnionid = string.Empty;
            String sOpenid = string.Empty;
            int iPublicid = 0;

            //DB连接组件 SQL命令对象
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand command = conn.CreateCommand();
            System.Data.Common.DbDataReader oReader = null;
            StringBuilder strSQL = new StringBuilder();
            try
            {
                // Checked before the connection opens: a null condition or a billId of zero or
                // less ends with apiStatus 1 and the no-campaign message.
                if (condition == null || condition.billId <= 0)
                {
                    errInfo = "暂无活动";
                    //系统状态 1-错误
                    AppInterfaceData.apiStatus = 1;
                    //系统状态 1-错误
                    AppInterfaceData.info = errInfo;
                    // Returning before Open leaves the finally closing a connection that was never
                    // opened, which Close accepts.
                    return;
                }

                //数据库连接          
                try
                {
                    conn.Open();

                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString();
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitSellGame:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                    return;
                }
                try
                {
                    //获取会员信息
                    WeChatMemberCardInfo vipInfo = null;
                    // As in the other member methods, this replaces AppInterfaceData through the
                    // out parameter; a positive apiStatus ends the call with the helper's object.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out vipInfo, AppHtml5InterfaceData, command);
                    if (AppInterfaceData.apiStatus > 0)
                    {
                        return;
                    }
                    iVipId = vipInfo.vipId;
                    sUnionid = AppHtml5InterfaceData.unionid;
                    sOpenid = AppHtml5InterfaceData.openid;
                    iPublicid = AppHtml5InterfaceData.publicid;
                    int billId = condition.billId;
                    int ruleId = condition.ruleId;
                    int ruleType = condition.ruleType;

                    int ruleCalcType = 0;
                    //提交的消费记录
                    List<WeChatSetSaleGameSaleList> saleItem = new List<WeChatSetSaleGameSaleList>();
                    // The submitted list replaces the empty one created just above; the counts
                    // written later come from its entries.
                    saleItem = condition.saleItem;
                    int iExitCount = 0;
                    strSQL.Length = 0;
                    command.Parameters.Clear();
                    // Counts how many submitted serverBillIds already have a WX_XFCJ_XFJL row; one
                    // is enough to refuse the whole submission. With an empty saleItem nothing is
                    // placed inside in(), and the outcome then rests on how the database treats
                    // that statement.
                    strSQL.Append(" select count(1) from WX_XFCJ_XFJL where XFJLID in (").Append(string.Join(",", saleItem.Select(o => o.serverBillId))).Append(")");
                    command.CommandText = strSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                    //SQL解析
                    oReader = command.ExecuteReader();
                    // count(1) returns exactly one row, so iExitCount always takes the count here.
                    if (oReader.Read())
                    {
                        iExitCount = DbUtils.GetInt(oReader, 0);
                    }
                    oReader.Close();
                    if (iExitCount > 0)
                    {
                        errInfo = "存在已经使用过的消费";
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        return;
                    }


                    //获取活动时间判断
                    WeChatSellGameRule ruleInfo = new WeChatSellGameRule();
                    // The rule is loaded from billId. Its ruleType and ruleCalcType then replace
                    // the ruleType sent by the client, so the client's value never reaches the
                    // calculation.
                    PromRuleSearcher.GetPromSellBillList(out errInfo, command, iPublicid, billId, out ruleInfo, conn, AppHtml5InterfaceData.m_authId);
                    if (ruleInfo == null)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = "暂无活动规则";
                        return;
                    }

                    // From here on the rule's own types drive the calculation.
                    ruleType = ruleInfo.ruleType;
                    ruleCalcType = ruleInfo.ruleCalcType;

                    //活动时间判断 比较服务器时间 
                    var dtServerTime = DbUtils.GetDbServerTime(command);
                    //保存计算结果
                    WeChatSaleCountDetail oSaleCount = new WeChatSaleCountDetail();
                    // calcSaleGameValidCount3 gets the submitted receipts, both rule types, the
                    // rule, the server time and the member. It returns false on failure and
                    // otherwise fills oSaleCount with totalCount and detailItem; its errInfo
                    // output later decides between commit and rollback.
                    if (PromProc.calcSaleGameValidCount3(out errInfo, command, conn, condition.saleItem, ruleType, ruleCalcType, out oSaleCount, billId, sUnionid, ruleInfo, dtServerTime, iVipId))
                    {
                        if (oSaleCount != null)
                        {
                            // A total of zero is reported with apiStatus 0 and the explanation in
                            // data, and nothing is written.
                            if (oSaleCount.totalCount == 0)
                            {
                                //系统状态 1-错误
                                AppInterfaceData.apiStatus = 0;
                                //系统状态 1-错误
                                AppInterfaceData.data = "消费金额未达到规则标准，可用抽奖次数为0";
                            }
                            else
                            {
                                //树立当前时间才登记消费抽奖记录表
                                dtServerTime = DbUtils.GetDbServerTime(command);
                                // The attempt is logged with the time and submitted list before
                                // any write, so it stays on record even if the transaction is
                                // rolled back.
                                Log_BllProc.Info("消费抽奖兑换次数", "WeChatSubmitSellGame-DB-Before", dtServerTime, saleItem);

                                // Every insert and update up to the commit runs in this
                                // transaction through command.Transaction; any exception rolls all
                                // of them back together.
                                System.Data.Common.DbTransaction tran = conn.BeginTransaction();
                                try
                                {
                                    command.Transaction = tran;
                                    for (int i = 0; i < saleItem.Count; i++)
                                    {
                                        command.Parameters.Clear();
                                        strSQL.Length = 0;
                                        // One row per submitted receipt: CJCS and SYCS both take
                                        // that receipt's totalCount as sent in the request, and
                                        // BJ_SY starts at 0. These rows are what the receipt lists
                                        // and the duplicate checks test against.
                                        strSQL.Append(" insert into WX_XFCJ_XFJL(JLBH,UNIONID,XFJLID,CJCS,DJSJ,BJ_SY,SYCS)");
                                        strSQL.Append(" values(");
                                        strSQL.Append(billId);
                                        strSQL.Append(",");
                                        DbUtils.SpellSqlParameter(conn, strSQL, "", "UNIONID", "");
                                        strSQL.Append("," + saleItem[i].serverBillId);
                                        strSQL.Append("," + saleItem[i].totalCount);
                                        strSQL.Append(",");
                                        DbUtils.SpellSqlParameter(conn, strSQL, "", "DJSJ", "");
                                        strSQL.Append(",0");
                                        strSQL.Append("," + saleItem[i].totalCount);
                                        strSQL.Append(")");
                                        command.CommandText = strSQL.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                                        // UNIONID is bound again on every pass because the
                                        // parameters are cleared at the start of each one; DJSJ
                                        // gets the server time read above.
                                        DbUtils.AddStrInputParameterAndValue(command, 100, "UNIONID", sUnionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                        DbUtils.AddDatetimeInputParameterAndValue(command, "DJSJ", dtServerTime);
                                        command.ExecuteNonQuery();
                                    }
                                    command.Parameters.Clear();
                                    strSQL.Length = 0;
                                    // Adds the computed oSaleCount.totalCount to both CJCS and
                                    // SYCS of the member's account for this campaign. Example: an
                                    // account at CJCS 5 and SYCS 2 with a new total of 3 becomes 8
                                    // and 5.
                                    strSQL.Append(" update WX_XFZH set CJCS = CJCS + " + oSaleCount.totalCount + ",");
                                    strSQL.Append(" SYCS = SYCS + " + oSaleCount.totalCount);
                                    strSQL.Append(" where JLBH=" + billId);
                                    strSQL.Append(" and UNIONID=");
                                    DbUtils.SpellSqlParameter(conn, strSQL, "", "UNIONID", "");
                                    command.CommandText = strSQL.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                                    DbUtils.AddStrInputParameterAndValue(command, 100, "UNIONID", sUnionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                    // When no account row exists the update changes nothing, and
                                    // the insert below creates the row with both counters at the
                                    // new total and YCLCS 0. Together they update or insert on
                                    // JLBH and UNIONID.
                                    if (command.ExecuteNonQuery() == 0)
                                    {
                                        command.Parameters.Clear();
                                        strSQL.Length = 0;
                                        strSQL.Append(" insert into WX_XFZH(JLBH,UNIONID,CJCS,SYCS,YCLCS)");
                                        strSQL.Append(" values(");
                                        strSQL.Append(billId);
                                        strSQL.Append(",");
                                        DbUtils.SpellSqlParameter(conn, strSQL, "", "UNIONID", "");
                                        strSQL.Append("," + oSaleCount.totalCount);
                                        strSQL.Append("," + oSaleCount.totalCount);
                                        strSQL.Append(",0)");
                                        command.CommandText = strSQL.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                                        DbUtils.AddStrInputParameterAndValue(command, 100, "UNIONID", sUnionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                        command.ExecuteNonQuery();
                                    }
                                    command.Parameters.Clear();
                                    // Parameters are cleared before each detail row, like in the
                                    // receipt loop, so the single UNIONID parameter never piles
                                    // up.
                                    for (int i = 0; i < oSaleCount.detailItem.Count; i++)
                                    {
                                        // Detail lines with zero validMoney are skipped, so only
                                        // categories that counted toward the chances are stored.
                                        if (oSaleCount.detailItem[i].validMoney == 0)
                                            continue;
                                        command.Parameters.Clear();
                                        strSQL.Length = 0;
                                        // Each detail row stores receipt id, category id, valid
                                        // amount (CJJE), total amount (XFJE) and count, all as
                                        // produced by the calculation.
                                        strSQL.Append(" insert into WX_XFZH_MX(JLBH,UNIONID,XFJLID,SHSPFLID,CJJE,XFJE,CJCS)");
                                        strSQL.Append(" values(");
                                        strSQL.Append(billId);
                                        strSQL.Append(",");
                                        DbUtils.SpellSqlParameter(conn, strSQL, "", "UNIONID", "");
                                        strSQL.Append("," + oSaleCount.detailItem[i].serverBillId);
                                        strSQL.Append("," + oSaleCount.detailItem[i].categoryId);
                                        strSQL.Append("," + oSaleCount.detailItem[i].validMoney);
                                        strSQL.Append("," + oSaleCount.detailItem[i].totalMoney);
                                        strSQL.Append("," + oSaleCount.detailItem[i].count);
                                        strSQL.Append(")");
                                        command.CommandText = strSQL.ToString();
                                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                                        DbUtils.AddStrInputParameterAndValue(command, 100, "UNIONID", sUnionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                                        command.ExecuteNonQuery();
                                    }
                                    // The message goes into data before the commit decision;
                                    // sysStatus, not apiStatus, is set here.
                                    string errMsg = "恭喜您获得抽奖次数" + oSaleCount.totalCount.ToString() + "次！";

                                    //系统状态 1-错误
                                    AppInterfaceData.sysStatus = 0;
                                    //系统状态 1-错误
                                    AppInterfaceData.data = errMsg;

                                    // errInfo here still holds calcSaleGameValidCount3's message.
                                    // If it is non-empty every write is rolled back, the success
                                    // message stays in data, and the tail then sets apiStatus 1
                                    // with that text.
                                    if (errInfo.Length > 0)
                                        tran.Rollback();
                                    else
                                        tran.Commit();
                                }
                                catch (Exception ex)
                                {
                                    //事务回滚
                                    tran.Rollback();
                                    // After the rollback this catch records a generic error
                                    // without rethrowing, so the outer catch is not reached.
                                    errInfo = "微信服务处理出错";
                                    if (ex is MyDbException)
                                    {
                                        strErrLog = errInfo + " \r\n" + ex.ToString() + "\r\n" + (ex as MyDbException).Sql;
                                    }
                                    else
                                    {
                                        strErrLog = errInfo + " \r\n" + ex.ToString();
                                        strErrLog = strErrLog + " " + command.CommandText;
                                    }
                                    CrmPubUtils.WriteErrorLog("WeChatSubmitSellGame:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + strErrLog + "\r\n");
                                }
                            }
                        }
                        else
                        {
                            //系统状态 1-错误
                            AppInterfaceData.apiStatus = 0;
                            //系统状态 1-错误
                            AppInterfaceData.data = "消费金额未达到规则标准，可用抽奖次数为0";
                        }
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = "生成抽奖次数有误！";
                        // A failed calculation gives a fixed message and returns, so any errInfo
                        // it produced is never shown.
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // The outer catch covers everything before the transaction, including the
                    // duplicate count, the rule lookup and the calculation.
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        strErrLog = errInfo + " " + ex.ToString() + "\r\n" + (ex as MyDbException).Sql;
                    }
                    else
                    {
                        strErrLog = errInfo + " " + ex.ToString();
                        strErrLog = strErrLog + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitSellGame:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                }

            }
            finally
            {
                conn.Close();
            }
            // After a success errInfo is empty and nothing more changes; data keeps the message
            // chosen above.
            if (errInfo.Length > 0)
            {
                //系统状态 1-错误
                AppInterfaceData.apiStatus = 1;
                //系统状态 1-错误
                AppInterfaceData.info = errInfo;
            }
        }

        /// <summary>
        /// 微信获取有效消费抽奖次数   
        /// </summary>
        /// <param name="AppInterfaceData">接口参数 out</param>
        /// <param name="AppHtml5InterfaceData">传入参数</param>
        /// <param name="condition">前端查询条件 storeId活动参与门店</param>
        public static void WeChatGetSaleGameValidCounts(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData,
           WeChatSellGameStore condition)
        {
            //错误信息
            string errInfo = string.Empty;
            //错误日志
            string strErrLog = string.Empty;
            //App接口出参
            AppInterfaceData = new CrmAppInterface();
            //系统错误锁
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            //出参结果实体
            WeChatSaleGameValidCounts oSaleGameValidCounts = new WeChatSaleGameValidCounts();

            // Returns the draw chances left (SYCS) for the member in one campaign. The campaign is
            // condition.billId when positive, otherwise the first active rule for
            // condition.storeId; a member with no account row gets 0.
            int iVipId = 0;
            String strUnionid = string.Empty;
            Int32 iPublicId = 0;

            //DB连接组件 SQL命令对象
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand command = conn.CreateCommand();
            System.Data.Common.DbDataReader oReader = null;
            StringBuilder strSQL = new StringBuilder();
            try
            {
                //数据库连接          
                try
                {
                    conn.Open();

                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString();
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + "\r\n " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetSaleGameValidCounts:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + strErrLog + "\r\n");
                    return;
                }
                try
                {
                    //获取会员信息
                    WeChatMemberCardInfo vipInfo = null;
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out vipInfo, AppHtml5InterfaceData, command);
                    if (AppInterfaceData.apiStatus > 0)
                    {
                        return;
                    }

                    iVipId = vipInfo.vipId;
                    strUnionid = AppHtml5InterfaceData.unionid;
                    iPublicId = AppHtml5InterfaceData.publicid;

                    // condition.storeId is used as given; unlike WeChatGetSellGameRule there is no
                    // fallback to a default store.
                    int storeId = condition.storeId;
                    int billId = 0;



                    command.Parameters.Clear();

                    //活动时间判断 比较服务器时间 
                    var dtServerTime = DbUtils.GetDbServerTime(command);
                    // Without an explicit campaign, the rule search at the server time picks it,
                    // and only that rule's billId is kept.
                    if (condition.billId <= 0)
                    {
                        //目前显示规则根据查找符合活动时间内的消费抽奖规则
                        List<WeChatSellGameRule> lstSellGameRule = new List<WeChatSellGameRule>();
                        PromRuleSearcher.LookupSellGameRule(lstSellGameRule, command, dtServerTime, iPublicId, conn, storeId, AppHtml5InterfaceData.m_authId);

                        //查找到的规则是否为存在
                        if (!(lstSellGameRule.Count > 0))
                        {
                            errInfo = "活动暂未开始，敬请期待！";
                            //系统状态 1-错误
                            AppInterfaceData.apiStatus = 1;
                            //系统状态 1-错误
                            AppInterfaceData.info = errInfo;
                            //关闭连接
                            conn.Close();
                            return;
                        }
                        else
                        {
                            //规则赋值
                            WeChatSellGameRule ruleInfo = new WeChatSellGameRule();
                            // The new rule object is replaced at once by the list's first entry.
                            ruleInfo = lstSellGameRule[0];
                            billId = ruleInfo.billId;
                        }
                    }
                    else
                    {
                        billId = condition.billId;
                    }

                    // Guards both paths: a campaign id that is not positive is handled like no
                    // active rule.
                    if (billId <= 0)
                    {
                        errInfo = "活动暂未开始，敬请期待！";
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        //关闭连接
                        conn.Close();
                        return;
                    }
                    command.Parameters.Clear();
                    strSQL.Length = 0;
                    // SYCS is read by UNIONID and JLBH, the same key WeChatSubmitSellGame credits;
                    // a missing row means 0 chances, not an error.
                    strSQL.Append(" select SYCS from WX_XFZH ");
                    strSQL.Append(" where UNIONID=");
                    DbUtils.SpellSqlParameter(conn, strSQL, "", "UNIONID", "");
                    strSQL.Append(" and JLBH=" + billId);
                    command.CommandText = strSQL.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(command, 100, "UNIONID", strUnionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    oReader = command.ExecuteReader();
                    // A read value is used as returned, even 0 or negative; only the draw method
                    // refuses counts of 0 or below.
                    if (oReader.Read())
                    {
                        oSaleGameValidCounts.validCounts = DbUtils.GetInt(oReader, 0);
                    }
                    else
                    {
                        oSaleGameValidCounts.validCounts = 0;
                    }
                    oReader.Close();
                    command.Parameters.Clear();
                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + "\r\n" + (ex as MyDbException).Sql;
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString();
                        strErrLog = strErrLog + " \r\n" + command.CommandText;
                    }

                    CrmPubUtils.WriteErrorLog("WeChatGetSaleGameValidCounts:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + strErrLog + "\r\n");
                    // Returning from the catch skips the tail, so data stays unset on an
                    // exception; apiStatus and info were already set in the catch itself.
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            if (errInfo.Length > 0)
            {
                //系统状态 1-错误
                AppInterfaceData.apiStatus = 1;
                //系统状态 1-错误
                AppInterfaceData.info = errInfo;
            }
            // On success data holds the count, including 0 for a member with no account row.
            AppInterfaceData.data = oSaleGameValidCounts;
        }

        /// <summary>
        /// 微信消费抽奖活动页面我要抽奖提交转写入抽奖记录明细及更新有效次数
        /// </summary>
        /// <param name="AppInterfaceData">接口参数 out</param>
        /// <param name="AppHtml5InterfaceData">传入参数</param>
        /// <param name="condition">前端查询条件 storeId活动参与门店</param>
        public static void WeChatSubmitMySaleGame(out CrmAppInterface AppInterfaceData, WeChatSubmitSaleGameInfo condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            //错误信息
            string errInfo = string.Empty;
            //错误日志
            string strErrLog = string.Empty;
            //App接口出参
            AppInterfaceData = new CrmAppInterface();
            //系统错误锁
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            //出参结果实体
            WeChatSubmitSaleGameMyLuckInfo oSaleGameMyLuckInfo = new WeChatSubmitSaleGameMyLuckInfo();

            // Runs one draw. It confirms the member still has SYCS left for the campaign, settles
            // the store, hands the draw to PromProc.saleGamePromProc, and when the result counts
            // as a prize returns the prize number with a signStr that WeChatSubmitPrizeOwner later
            // checks. This method only reads SYCS and never changes it itself.
            Int32 iVipID = 0, iVipType = 0;
            String strCardCode = string.Empty;

            String sUnionid = string.Empty;
            String sOpenid = string.Empty;
            Int32 iPublicid = 0;

            //DB连接组件 SQL命令对象
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand command = conn.CreateCommand();
            System.Data.Common.DbDataReader oReader = null;
            StringBuilder strSQL = new StringBuilder();
            try
            {
                //数据库连接          
                try
                {
                    conn.Open();

                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + "\r\n" + (ex as MyDbException).Sql;
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitMySaleGame:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                    return;
                }

                try
                {
                    // unionid is taken before the member lookup and assigned again afterwards from
                    // the same source.
                    sUnionid = AppHtml5InterfaceData.unionid;
                    //获取会员信息
                    WeChatMemberCardInfo vipInfo = null;
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out vipInfo, AppHtml5InterfaceData, command);

                    if (AppInterfaceData.apiStatus > 0)
                    {
                        return;
                    }

                    iVipID = vipInfo.vipId;
                    // Member type and card code are passed to saleGamePromProc together with the
                    // ids.
                    iVipType = vipInfo.vipType;
                    strCardCode = vipInfo.cardCode;
                    sUnionid = AppHtml5InterfaceData.unionid;
                    sOpenid = AppHtml5InterfaceData.openid;
                    iPublicid = AppHtml5InterfaceData.publicid;


                    BravaLia.Crm.AppRule.AppPrize prizeData = null;

                    //活动时间判断 比较服务器时间 
                    var dtServerTime = DbUtils.GetDbServerTime(command);

                    // iExitCount stays 0 when the member has no account row for the campaign.
                    int iExitCount = 0;
                    command.Parameters.Clear();
                    strSQL.Length = 0;
                    // Reads the account row that WeChatSubmitSellGame credits, keyed by
                    // condition.billId and the bound UNIONID.
                    strSQL.Append(" select SYCS from WX_XFZH");
                    strSQL.Append(" where JLBH=" + condition.billId);
                    strSQL.Append(" and UNIONID=");
                    DbUtils.SpellSqlParameter(conn, strSQL, "", "UNIONID", "");
                    command.CommandText = strSQL.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(command, 100, "UNIONID", sUnionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    oReader = command.ExecuteReader();
                    if (oReader.Read())
                    {
                        iExitCount = DbUtils.GetInt(oReader, 0);
                    }
                    oReader.Close();
                    command.Parameters.Clear();
                    // Zero or fewer chances ends the call before any draw is attempted.
                    if (iExitCount <= 0)
                    {
                        errInfo = "您的抽奖次数已经用完！";
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        return;
                    }

                    int storeId = 0;

                    // A positive condition.storeId wins; otherwise the member's default store from
                    // GetDefaultStore is used.
                    if (condition.storeId > 0)
                        storeId = condition.storeId;
                    if (storeId <= 0)
                        storeId = CrmPubUtils.GetDefaultStore(command, iPublicid, sUnionid, conn);

                    // saleGamePromProc returns true on a completed draw, with the result in
                    // prizeData. On false its errInfo becomes the message and the call returns
                    // without assigning data; a true result with null prizeData returns the empty
                    // result object.
                    if (PromProc.saleGamePromProc(out errInfo, out prizeData, command, conn, condition.billId, sUnionid, sOpenid, iPublicid, iVipID, iVipType, strCardCode, fansCode: string.Empty, storeId: storeId, m_authId: AppHtml5InterfaceData.m_authId))
                    {
                        if (prizeData != null)
                        {
                            oSaleGameMyLuckInfo.angleNumber = prizeData.Val;
                            // prompt joins Note and GiftGroupName in brackets; a Note of "Well
                            // done" and a GiftGroupName of "Voucher" give "Well done[Voucher]".
                            oSaleGameMyLuckInfo.prompt = prizeData.Note + "[" + prizeData.GiftGroupName + "]";
                            oSaleGameMyLuckInfo.prizeLevel = prizeData.Inx;
                            // isPrize judges from the level Inx whether the result is a real
                            // prize; only then are prizeBillId and signStr filled.
                            if (PromProc.isPrize(prizeData.Inx, command))//判断是否为奖项
                            {
                                oSaleGameMyLuckInfo.prizeFlag = 1;
                                oSaleGameMyLuckInfo.prizeBillId = prizeData.prizeJybh;
                                // A new Random is created for each draw; only a two-digit value is
                                // taken from it.
                                Random random = new Random();
                                // The plaintext behind signStr is the server time as
                                // yyyyMMddHHmmss (14 characters), two digits from random.Next(0,
                                // 99) padded with a leading zero (00 to 98), then prizeJybh. The
                                // prize number therefore starts at offset 16, which is where
                                // WeChatSubmitPrizeOwner reads it; a prize number of 5021 gives a
                                // 20-character plaintext ending in 5021.
                                oSaleGameMyLuckInfo.signStr = CrmEnCryptUtils.EncCDNR(dtServerTime.ToString("yyyyMMddHHmmss") + (random.Next(0, 99).ToString().PadLeft(2, '0')) + prizeData.prizeJybh.ToString());
                            }
                            else
                            {
                                oSaleGameMyLuckInfo.prizeFlag = 0;
                            }
                        }
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        // The result object is dropped; the early return then skips the tail, so
                        // data is left unassigned.
                        oSaleGameMyLuckInfo = null;
                        // 关闭连接
                        conn.Close();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        strErrLog = errInfo + " \r\n " + ex.ToString() + "\r\n" + (ex as MyDbException).Sql;
                    }
                    else
                    {
                        strErrLog = errInfo + " \r\n " + ex.ToString() + "  \r\n " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitMySaleGame:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                }

            }
            finally
            {
                conn.Close();
            }
            if (errInfo.Length > 0)
            {
                //系统状态 1-错误
                AppInterfaceData.apiStatus = 1;
                //系统状态 1-错误
                AppInterfaceData.info = errInfo;
            }
            // On success data is the filled result; a non-prize result has prizeFlag 0 and no
            // signStr.
            AppInterfaceData.data = oSaleGameMyLuckInfo;
        }

        /// <summary>
        /// 微信消费抽奖荣誉榜
        /// </summary>
        /// <param name="AppInterfaceData">接口参数 out</param>
        /// <param name="AppHtml5InterfaceData">传入参数</param>
        /// <param name="condition">前端查询条件 storeId活动参与门店</param>
        public static void WeChatGetHonorList(out CrmAppInterface AppInterfaceData
            , WeChatGetHonorListCon condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            //错误信息
            string errInfo = string.Empty;
            //错误日志
            string strErrLog = string.Empty;
            //App接口出参
            AppInterfaceData = new CrmAppInterface();
            //系统错误锁
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            //出参结果实体
            WeChatHonorList oHonorInfo = new WeChatHonorList();


            // Pages through the campaign's winners in WX_XFLPFFJL, newest first, 20 rows per call.
            // Each winner's name, card code and phone are masked before they are returned,
            // together with the total number of winners.
            string unionid = string.Empty;

            //DB连接组件 SQL命令对象
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand command = conn.CreateCommand();
            System.Data.Common.DbDataReader oReader = null;
            StringBuilder strSQL = new StringBuilder();
            try
            {
                // Checked before opening the connection: a null condition or a billId not above
                // zero ends with apiStatus 1.
                if (condition == null || condition.billId <= 0)
                {
                    errInfo = "暂无活动";
                    //系统状态 1-错误
                    AppInterfaceData.apiStatus = 1;
                    //系统状态 1-错误
                    AppInterfaceData.info = errInfo;
                    return;
                }
                //数据库连接          
                try
                {
                    conn.Open();

                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString();
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetHonorList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                    return;
                }
                try
                {
                    unionid = AppHtml5InterfaceData.unionid;
                    Int32 iPublicId = AppHtml5InterfaceData.publicid;
                    //活动时间判断 比较服务器时间 
                    var dtServerTime = DbUtils.GetDbServerTime(command);

                    // The list is created here so an empty page returns an empty list rather than
                    // null.
                    if (null == oHonorInfo.honorList)
                        oHonorInfo.honorList = new List<WeChatHonorListItem>();
                    // Both counts start at 0, so an exception before the queries leaves zeros in
                    // the returned object.
                    oHonorInfo.maxCount = 0;
                    oHonorInfo.count = 0;
                    int billId = condition.billId;
                    // condition.count is the number of rows the client already holds. For count 40
                    // the page covers rows 41 to 60 and count is returned as 60 for the next
                    // request.
                    int iStart = condition.count;
                    int iCount = condition.count + 20;
                    // errInfo is always empty at this point, because the only earlier assignment
                    // is in the open-failure handler, which returns.
                    if (errInfo.Length == 0)
                    {
                        strSQL.Length = 0;
                        // maxCount counts rows with a positive LBID for the campaign without the
                        // member joins of the page query, so it can differ from the number of rows
                        // paging can reach.
                        strSQL.Append(" select count(1) from(");
                        strSQL.Append(" select UNIONID,HYID,LBID,DJSJ");
                        strSQL.Append(" from WX_XFLPFFJL A");
                        strSQL.Append(" where JLBH=" + billId);
                        strSQL.Append(" and LBID>0");
                        strSQL.Append(") A");
                        command.CommandText = strSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                        oReader = command.ExecuteReader();
                        if (oReader.Read())
                        {
                            oHonorInfo.maxCount = DbUtils.GetInt(oReader, 0);
                        }
                        oReader.Close();
                        command.Parameters.Clear();
                        // The returned count is the end of the requested page, whether or not that
                        // many rows exist.
                        oHonorInfo.count = iCount;
                        // GetDbSystemName picks the paging syntax; any name other than MYSQL uses
                        // the rownum form.
                        if (DbUtils.GetDbSystemName(conn) == "MYSQL")
                        {
                            strSQL.Length = 0;
                            strSQL.Append(" select A.UNIONID,A.HYID,A.LBID,A.DJSJ,B.LBMC,C.HYK_NO CODE,C.HY_NAME VIPNAME,G.SJHM");
                            strSQL.Append(" from WX_XFLPFFJL A,MOBILE_LPZDEF_YHQ B,HYK_HYXX C,HYK_GKDA G");
                            // Only rows with a positive HYID that join to HYK_HYXX and HYK_GKDA
                            // appear, so winners without a member record are left out of the page.
                            strSQL.Append(" where C.GKID=G.GKID AND A.LBID=B.LBID and A.HYID=C.HYID and A.HYID>0 and A.JLBH=" + billId);
                            strSQL.Append(" and A.LBID>0");
                            // MySQL paging uses LIMIT offset, count, which here is LIMIT
                            // iStart,20.
                            strSQL.Append(" order by DJSJ desc LIMIT  " + iStart + "," + (iCount - iStart)); ;
                        }
                        else
                        {
                            strSQL.Length = 0;
                            // Other databases number the ordered rows with rownum in a wrapping
                            // query and keep XH in the range above iStart up to iCount. The
                            // ordering is applied in the innermost query, so the numbers follow
                            // DJSJ newest first.
                            strSQL.Append(" select UNIONID,HYID,LBID,DJSJ,LBMC,CODE,VIPNAME,SJHM from(");
                            strSQL.Append(" select rownum XH,UNIONID,HYID,LBID,DJSJ,LBMC,CODE,VIPNAME,SJHM from(");
                            strSQL.Append(" select A.UNIONID,A.HYID,A.LBID,A.DJSJ,B.LBMC,C.HYK_NO CODE,C.HY_NAME VIPNAME,G.SJHM");
                            strSQL.Append(" from WX_XFLPFFJL A,MOBILE_LPZDEF_YHQ B,HYK_HYXX C,HYK_GKDA G");
                            strSQL.Append(" where C.GKID=G.GKID AND A.LBID=B.LBID and A.HYID=C.HYID and A.HYID>0 and A.JLBH=" + billId);
                            strSQL.Append(" and A.LBID>0");
                            strSQL.Append(" order by DJSJ desc");
                            strSQL.Append(") D");
                            strSQL.Append(") F");
                            strSQL.Append(" where XH>" + iStart);
                            strSQL.Append(" and XH<=" + iCount);
                        }
                        command.CommandText = strSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                        oReader = command.ExecuteReader();
                        // Declared outside the loop and reused for every row.
                        Int32 iPos = 0;
                        String strCouponNo = string.Empty;
                        while (oReader.Read())
                        {
                            WeChatHonorListItem oCardInfo = new WeChatHonorListItem();
                            oHonorInfo.honorList.Add(oCardInfo);
                            // Column 5 is the HYK_NO alias CODE, read without the charset and
                            // length arguments used for the name columns.
                            oCardInfo.honorCode = DbUtils.GetString(oReader, 5);
                            oCardInfo.giftGroupId = DbUtils.GetInt(oReader, 2);
                            oCardInfo.giftGroupName = DbUtils.GetString(oReader, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            oCardInfo.prizeTime = FormatUtils.DatetimeToString(DbUtils.GetDateTime(oReader, 3));
                            oCardInfo.vipName = DbUtils.GetString(oReader, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 40);
                            oCardInfo.mobile = DbUtils.GetString(oReader, 7);
                            // A name longer than one character keeps only its first character
                            // followed by "**", whatever its length; a one-character name is shown
                            // unchanged.
                            if (!string.IsNullOrEmpty(oCardInfo.vipName) && oCardInfo.vipName.Length > 1)
                            {
                                oCardInfo.vipName = oCardInfo.vipName.Substring(0, 1) + "**";
                            }
                            if (!string.IsNullOrEmpty(oCardInfo.honorCode) && oCardInfo.honorCode.Length > 4)
                            {
                                // Codes longer than 4 characters lose 4 characters starting at
                                // iPos, near the middle. A 12-character code keeps 4, masks 4 and
                                // keeps the last 4; a 5-character code gives iPos 5/2-2 = 0,
                                // raised to 1, so it keeps 1 character and nothing follows the
                                // mask.
                                iPos = oCardInfo.honorCode.Length / 2 - 2;
                                if (iPos == 0)
                                {
                                    iPos = 1;
                                }
                                strCouponNo = oCardInfo.honorCode.Substring(0, iPos) + "****" + oCardInfo.honorCode.Substring(iPos + 4);
                                oCardInfo.honorCode = strCouponNo;
                            }
                            // Numbers of 11 or more characters keep characters 0 to 2 and 7 to 10
                            // around "****"; anything beyond the eleventh character is dropped.
                            if (!string.IsNullOrEmpty(oCardInfo.mobile) && oCardInfo.mobile.Length >= 11)
                            {
                                oCardInfo.mobile = oCardInfo.mobile.Substring(0, 3) + "****" + oCardInfo.mobile.Substring(7, 4);
                            }
                        }
                        oReader.Close();
                        command.Parameters.Clear();
                    }
                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        strErrLog = errInfo + " " + ex.ToString() + "\r\n" + (ex as MyDbException).Sql;
                    }
                    else
                    {
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetHonorList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                }
            }
            finally
            {
                conn.Close();
            }
            if (errInfo.Length > 0)
            {
                //系统状态 1-错误
                AppInterfaceData.apiStatus = 1;
                //系统状态 1-错误
                AppInterfaceData.info = errInfo;
            }
            AppInterfaceData.data = oHonorInfo;
        }

        /// <summary>
        /// 微信消费抽奖获取录入小票明细
        /// </summary>
        /// <param name="AppInterfaceData">接口参数 out</param>
        /// <param name="AppHtml5InterfaceData">传入参数</param>
        /// <param name="condition">前端查询条件 saleBillId小票号 cashier收银员 storeId门店ID saleMoney消费金额</param>
        public static void WeChatGetSaleDetail(out CrmAppInterface AppInterfaceData, WeChatGetSaleDetailCon condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            //错误信息
            string errInfo = string.Empty;
            //错误日志
            string strErrLog = string.Empty;
            //App接口出参
            AppInterfaceData = new CrmAppInterface();
            //系统错误锁
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            // Checks a receipt the member types in (cashier, receipt number, amount) against the
            // campaign and returns it as a one-item list when it qualifies. The store is always
            // the member's default store, never a value from condition; HYK_XFJL is searched first
            // and HYXFJL only when nothing was found there.
            List<WeChatSellGameSaleInfos> lstSaleRecordInfo = null;

            int iVipId = 0;
            string unionid = string.Empty;

            //DB连接组件 SQL命令对象
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand command = conn.CreateCommand();
            System.Data.Common.DbDataReader oReader = null;
            StringBuilder strSQL = new StringBuilder();
            try
            {
                //数据库连接          
                try
                {
                    conn.Open();

                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString();
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetSaleDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                    return;
                }
                try
                {
                    unionid = AppHtml5InterfaceData.unionid;
                    Int32 iPublicId = AppHtml5InterfaceData.publicid;
                    //活动时间判断 比较服务器时间 
                    var dtServerTime = DbUtils.GetDbServerTime(command);

                    // The typed receipt number, cashier and amount are the lookup keys; the amount
                    // is only used for the equality check.
                    int saleBillId = condition.saleBillId;
                    string cashier = condition.cashier;
                    double saleMoney = condition.saleMoney;
                    int billId = condition.billId;

                    // The default store decides both where the receipt is searched and which store
                    // name appears in the not-found message.
                    Int32 iStoreId = CrmPubUtils.GetDefaultStore(command, iPublicId, unionid, conn);
                    string storeName = CrmPubUtils.GetMDMC(command, iStoreId);

                    // bHyk turns true as soon as either table yields the receipt; by itself it
                    // does not mean the receipt qualified.
                    bool bHyk = false;

                    //获取活动时间判断
                    WeChatSellGameRule ruleInfo = new WeChatSellGameRule();
                    // The campaign's rule supplies the store, date window, type and categories
                    // used by every check below.
                    PromRuleSearcher.GetPromSellBillList(out errInfo, command, iPublicId, billId, out ruleInfo, conn, AppHtml5InterfaceData.m_authId);
                    if (ruleInfo == null)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = "暂无活动规则";
                        conn.Close();
                        return;
                    }

                    string strCategoryCode = string.Empty;
                    string strCompanyCode = string.Empty;
                    Int32 iCategoryId = 0;
                    // Flattens the rule's LimitItem entries into category-code and company-code
                    // pairs, the same way WeChatGetSellGameRuleById does, for the category test
                    // below.
                    WeChatSaleSortConList oSortCon = new WeChatSaleSortConList();
                    for (Int32 i = 0; i < ruleInfo.countList.Count; i++)
                    {

                        if (oSortCon.sortCon == null)
                            oSortCon.sortCon = new List<WeChatSaleSortCon>();

                        if (ruleInfo.countList[i].LimitItem != null)
                        {
                            for (Int32 j = 0; j < ruleInfo.countList[i].LimitItem.Count; j++)
                            {
                                iCategoryId = ruleInfo.countList[i].LimitItem[j].categoryId;
                                strCategoryCode = ruleInfo.countList[i].LimitItem[j].categoryCode;
                                strCompanyCode = ruleInfo.countList[i].LimitItem[j].componyCode;
                                WeChatSaleSortCon oSort = new WeChatSaleSortCon();
                                oSortCon.sortCon.Add(oSort);
                                oSort.iFLID = iCategoryId;
                                oSort.sFLDM = strCategoryCode;
                                oSort.sSHDM = strCompanyCode;
                            }
                        }
                    }

                    #region 获取消费信息

                    // These hold the receipt's XFJLID, STATUS and sale time between the first
                    // query and the checks that follow.
                    Int32 hykBillId = 0;
                    int ihykStatus = 0;
                    DateTime dtSaleStartTime = DateTime.MinValue;
                    strSQL.Length = 0;
                    // Matches the receipt by default store, cashier SKTNO bound as a parameter and
                    // receipt number JLBH.
                    strSQL.Append(" select A.MDID,Y.MDMC,A.SKTNO,A.JLBH,A.XFSJ,A.JE,A.XFJLID,A.STATUS");
                    strSQL.Append(" from HYK_XFJL A,MDDY Y");
                    strSQL.Append(" where A.MDID=Y.MDID");
                    strSQL.Append(" and A.MDID=" + iStoreId);
                    strSQL.Append(" and A.SKTNO=");
                    DbUtils.SpellSqlParameter(conn, strSQL, "", "SKTNO", "");
                    strSQL.Append(" and A.JLBH=" + saleBillId);
                    command.CommandText = strSQL.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                    // A null cashier is bound as an empty string, which simply matches no receipt
                    // with a real cashier value.
                    DbUtils.AddStrInputParameterAndValue(command, 100, "SKTNO", cashier ?? string.Empty, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    oReader = command.ExecuteReader();
                    // Parameters are cleared right after the query runs, so the next statement on
                    // this command starts without SKTNO.
                    command.Parameters.Clear();
                    if (oReader.Read())
                    {
                        // From here the receipt is known to exist in HYK_XFJL, so the HYXFJL
                        // branch further down is skipped.
                        bHyk = true;
                        hykBillId = DbUtils.GetInt(oReader, 6);
                        double dCheckSaleMoney = DbUtils.GetDouble(oReader, 5);
                        ihykStatus = DbUtils.GetInt(oReader, 7);
                        dtSaleStartTime = DbUtils.GetDateTime(oReader, 4);
                        // The reader is closed before the checks because each later query reuses
                        // the same command.
                        oReader.Close();
                        // The typed amount must equal the stored JE exactly as a double, and this
                        // runs before the refund test; a refund receipt therefore fails here
                        // unless the typed amount is the same negative value.
                        if (dCheckSaleMoney != saleMoney)
                        {
                            errInfo = "您录入的小票金额与实际金额不一致，请检查！";
                            //系统状态 1-错误
                            AppInterfaceData.apiStatus = 1;
                            //系统状态 1-错误
                            AppInterfaceData.info = errInfo;
                            return;
                        }

                        // Given the exact match above, this fires only when the typed amount is
                        // itself negative.
                        if (dCheckSaleMoney < 0)
                        {
                            errInfo = "您录入的小票为退货交易，请检查！";
                            //系统状态 1-错误
                            AppInterfaceData.apiStatus = 1;
                            //系统状态 1-错误
                            AppInterfaceData.info = errInfo;
                            return;
                        }
                        // STATUS 1 is required only here; the HYXFJL branch has no status test.
                        if (ihykStatus != 1)
                        {
                            errInfo = "您录入的小票交易状态无效，请检查！";
                            //系统状态 1-错误
                            AppInterfaceData.apiStatus = 1;
                            //系统状态 1-错误
                            AppInterfaceData.info = errInfo;
                            return;
                        }

                        // The query already limited the receipt to iStoreId, so this compares the
                        // member's default store with the rule's store.
                        if (iStoreId != ruleInfo.storeId)
                        {
                            errInfo = "您录入的小票所在门店不参加本次消费抽奖活动！";
                            //系统状态 1-错误
                            AppInterfaceData.apiStatus = 1;
                            //系统状态 1-错误
                            AppInterfaceData.info = errInfo;
                            return;
                        }

                        //判断小票是否参与过抽奖活动
                        strSQL.Length = 0;
                        // Any WX_XFCJ_XFJL row for this XFJLID means the receipt was already
                        // exchanged for chances.
                        strSQL.Append(" select 1 from WX_XFCJ_XFJL where XFJLID=" + hykBillId);
                        command.CommandText = strSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                        oReader = command.ExecuteReader();
                        if (oReader.Read())
                        {
                            errInfo = "您录入的交易已经参与过消费抽奖，不能再次使用！";
                            //系统状态 1-错误
                            AppInterfaceData.apiStatus = 1;
                            //系统状态 1-错误
                            AppInterfaceData.info = errInfo;
                            return;
                        }
                        oReader.Close();
                        // The next test compares dates only, both ends included: a sale at any
                        // hour on endDate passes, one on the day after fails.
                        command.Parameters.Clear();
                        //小票符合活动时间
                        if (dtSaleStartTime.Date < ruleInfo.beginDate.Date || dtSaleStartTime.Date > ruleInfo.endDate.Date)
                        {
                            errInfo = "您录入的小票消费时间不在本次活动规则范围内！";
                            //系统状态 1-错误
                            AppInterfaceData.apiStatus = 1;
                            //系统状态 1-错误
                            AppInterfaceData.info = errInfo;
                            return;
                        }
                        // For types 1 and 3 the sale must also fall on the server's current date,
                        // on top of the campaign window.
                        if (ruleInfo.ruleType == 1 || ruleInfo.ruleType == 3)
                        {
                            if (dtSaleStartTime.Date != dtServerTime.Date)
                            {
                                errInfo = "您录入的小票不是本日消费，不能参加活动！";
                                //系统状态 1-错误
                                AppInterfaceData.apiStatus = 1;
                                //系统状态 1-错误
                                AppInterfaceData.info = errInfo;
                                return;
                            }
                        }

                        command.Parameters.Clear();


                        //判断小票满足活动要求的类别消费明细
                        strSQL.Length = 0;
                        strSQL.Length = 0;
                        // Reads the receipt again by XFJLID, this time requiring a line item in
                        // one of the rule's categories; a row means it qualifies and becomes the
                        // single returned item.
                        strSQL.Append(" select A.MDID,Y.MDMC,A.SKTNO,A.JLBH,A.XFSJ,A.JE,A.XFJLID");
                        strSQL.Append(" from HYK_XFJL A,MDDY Y");
                        strSQL.Append(" where A.MDID=Y.MDID");
                        strSQL.Append(" and A.XFJLID=" + hykBillId);
                        strSQL.Append(" and exists(select 1 from HYK_XFJL_SP B,SHSPXX C,SHSPFL D where B.SHSPID=C.SHSPID and C.SHSPFLID=D.SHSPFLID and B.XFJLID=A.XFJLID");
                        if (oSortCon.sortCon.Count > 0)
                            strSQL.Append(" and (");
                        for (Int32 i = 0; i < oSortCon.sortCon.Count; i++)
                        {
                            strSQL.Append((" (D.SPFLDM like ") + "'" + oSortCon.sortCon[i].sFLDM + "%'");
                            strSQL.Append(" and D.SHDM='" + oSortCon.sortCon[i].sSHDM + "')");
                            if (i < (oSortCon.sortCon.Count - 1))
                                strSQL.Append(" or");
                        }
                        if (oSortCon.sortCon.Count > 0)
                            strSQL.Append(")");
                        strSQL.Append(" )");
                        command.CommandText = strSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                        oReader = command.ExecuteReader();
                        // Only the first row is used; the XFJLID key leaves at most one receipt to
                        // match.
                        if (oReader.Read())
                        {
                            lstSaleRecordInfo = new List<WeChatSellGameSaleInfos>();
                            WeChatSellGameSaleInfos saleItem = new WeChatSellGameSaleInfos();
                            lstSaleRecordInfo.Add(saleItem);
                            saleItem.storeId = DbUtils.GetInt(oReader, 0);//门店ID
                            saleItem.storeName = DbUtils.GetString(oReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200); //门店名称
                            saleItem.cashier = DbUtils.GetString(oReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);//收银员
                            saleItem.saleBillId = DbUtils.GetInt(oReader, 3);//小票号
                            saleItem.saleTime = FormatUtils.DatetimeToString(DbUtils.GetDateTime(oReader, 4));//消费时间
                            saleItem.saleMoney = DbUtils.GetDouble(oReader, 5);//消费金额
                            saleItem.serverBillId = DbUtils.GetInt(oReader, 6);//消费记录ID
                        }
                        oReader.Close();
                        command.Parameters.Clear();
                        // lstSaleRecordInfo is still null when the category query found no row,
                        // which is how a receipt outside the rule's categories is detected.
                        if (lstSaleRecordInfo == null)
                        {
                            errInfo = "您录入的小票不满足本次活动的可参与规则！";
                            //系统状态 1-错误
                            AppInterfaceData.apiStatus = 1;
                            //系统状态 1-错误
                            AppInterfaceData.info = errInfo;
                            return;
                        }
                    }
                    // Reached whether or not the first lookup found a row; this Close covers the
                    // case where that query's reader is still open.
                    oReader.Close();
                    command.Parameters.Clear();
                    #region 取不到当前小票再取历史小票
                    // HYXFJL is searched only when HYK_XFJL had no such receipt.
                    if (!bHyk)
                    {
                        // Reset so that only a match in this branch can produce a result.
                        lstSaleRecordInfo = null;
                        strSQL.Length = 0;
                        strSQL.Append(" select A.MDID,Y.MDMC,A.SKTNO,A.JLBH,A.XFSJ,A.JE,A.XFJLID");
                        strSQL.Append(" from HYXFJL A,MDDY Y");
                        strSQL.Append(" where A.MDID=Y.MDID");
                        strSQL.Append(" and A.MDID=" + iStoreId);
                        strSQL.Append(" and A.SKTNO=");
                        DbUtils.SpellSqlParameter(conn, strSQL, "", "SKTNO", "");
                        strSQL.Append(" and A.JLBH=" + saleBillId);
                        command.CommandText = strSQL.ToString();

                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                        DbUtils.AddStrInputParameterAndValue(command, 100, "SKTNO", cashier ?? string.Empty, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                        oReader = command.ExecuteReader();
                        command.Parameters.Clear();
                        // The checks in this branch follow the same order as above except that no
                        // STATUS test is made.
                        if (oReader.Read())
                        {
                            bHyk = true;
                            hykBillId = DbUtils.GetInt(oReader, 6);
                            double dCheckSaleMoney = DbUtils.GetDouble(oReader, 5);
                            dtSaleStartTime = DbUtils.GetDateTime(oReader, 4);
                            oReader.Close();
                            // Same exact double comparison with the typed amount as in the first
                            // branch.
                            if (dCheckSaleMoney != saleMoney)
                            {
                                errInfo = "您录入的小票金额与实际金额不一致，请检查！";
                                //系统状态 1-错误
                                AppInterfaceData.apiStatus = 1;
                                //系统状态 1-错误
                                AppInterfaceData.info = errInfo;
                                return;
                            }
                            if (dCheckSaleMoney < 0)
                            {
                                errInfo = "您录入的小票为退货交易，请检查！";
                                //系统状态 1-错误
                                AppInterfaceData.apiStatus = 1;
                                //系统状态 1-错误
                                AppInterfaceData.info = errInfo;
                                return;
                            }
                            // Again the default store against the rule's store, since the query
                            // was limited to iStoreId.
                            if (iStoreId != ruleInfo.storeId)
                            {
                                errInfo = "您录入的小票所在门店不参加本次消费抽奖活动！";
                                //系统状态 1-错误
                                AppInterfaceData.apiStatus = 1;
                                //系统状态 1-错误
                                AppInterfaceData.info = errInfo;
                                return;
                            }

                            //判断小票是否参与过抽奖活动
                            strSQL.Length = 0;
                            strSQL.Append(" select 1 from WX_XFCJ_XFJL where XFJLID=" + hykBillId);
                            command.CommandText = strSQL.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                            oReader = command.ExecuteReader();
                            if (oReader.Read())
                            {
                                errInfo = "您录入的交易已经参与过消费抽奖，不能再次使用！";
                                //系统状态 1-错误
                                AppInterfaceData.apiStatus = 1;
                                //系统状态 1-错误
                                AppInterfaceData.info = errInfo;
                                return;
                            }
                            oReader.Close();
                            command.Parameters.Clear();
                            //小票符合活动时间
                            if (dtSaleStartTime.Date < ruleInfo.beginDate.Date || dtSaleStartTime.Date > ruleInfo.endDate.Date)
                            {
                                errInfo = "您录入的小票消费时间不在本次活动规则范围内！";
                                //系统状态 1-错误
                                AppInterfaceData.apiStatus = 1;
                                //系统状态 1-错误
                                AppInterfaceData.info = errInfo;
                                return;
                            }
                            if (ruleInfo.ruleType == 1 || ruleInfo.ruleType == 3)
                            {
                                if (dtSaleStartTime.Date != dtServerTime.Date)
                                {
                                    errInfo = "您录入的小票不是本日消费，不能参加活动！";
                                    //系统状态 1-错误
                                    AppInterfaceData.apiStatus = 1;
                                    //系统状态 1-错误
                                    AppInterfaceData.info = errInfo;
                                    return;
                                }
                            }

                            command.Parameters.Clear();


                            //判断小票满足活动要求的类别消费明细
                            strSQL.Length = 0;
                            strSQL.Length = 0;
                            strSQL.Append(" select A.MDID,Y.MDMC,A.SKTNO,A.JLBH,A.XFSJ,A.JE,A.XFJLID");
                            strSQL.Append(" from HYXFJL A,MDDY Y");
                            strSQL.Append(" where A.MDID=Y.MDID");
                            strSQL.Append(" and A.XFJLID=" + hykBillId);
                            strSQL.Append(" and exists(select 1 from HYXFJL_SP B,SHSPXX C,SHSPFL D where B.SHSPID=C.SHSPID and C.SHSPFLID=D.SHSPFLID and B.XFJLID=A.XFJLID");
                            if (oSortCon.sortCon.Count > 0)
                                strSQL.Append(" and (");
                            for (Int32 i = 0; i < oSortCon.sortCon.Count; i++)
                            {
                                strSQL.Append((" (D.SPFLDM like ") + "'" + oSortCon.sortCon[i].sFLDM + "%'");
                                strSQL.Append(" and D.SHDM='" + oSortCon.sortCon[i].sSHDM + "')");
                                if (i < (oSortCon.sortCon.Count - 1))
                                    strSQL.Append(" or");
                            }
                            if (oSortCon.sortCon.Count > 0)
                                strSQL.Append(")");
                            strSQL.Append(" )");
                            command.CommandText = strSQL.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                            oReader = command.ExecuteReader();
                            if (oReader.Read())
                            {
                                lstSaleRecordInfo = new List<WeChatSellGameSaleInfos>();
                                WeChatSellGameSaleInfos saleItem = new WeChatSellGameSaleInfos();
                                lstSaleRecordInfo.Add(saleItem);
                                saleItem.storeId = DbUtils.GetInt(oReader, 0);//门店ID
                                saleItem.storeName = DbUtils.GetString(oReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200); //门店名称
                                saleItem.cashier = DbUtils.GetString(oReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);//收银员
                                saleItem.saleBillId = DbUtils.GetInt(oReader, 3);//小票号
                                saleItem.saleTime = FormatUtils.DatetimeToString(DbUtils.GetDateTime(oReader, 4));//消费时间
                                saleItem.saleMoney = DbUtils.GetDouble(oReader, 5);//消费金额
                                saleItem.serverBillId = DbUtils.GetInt(oReader, 6);//消费记录ID
                            }
                            oReader.Close();
                            command.Parameters.Clear();
                            if (lstSaleRecordInfo == null)
                            {
                                errInfo = "您录入的小票不满足本次活动的可参与规则！";
                                //系统状态 1-错误
                                AppInterfaceData.apiStatus = 1;
                                //系统状态 1-错误
                                AppInterfaceData.info = errInfo;
                                return;
                            }
                        }
                        oReader.Close();
                        command.Parameters.Clear();
                    }
                    #endregion
                    // bHyk is still false only when neither table had the receipt; the message
                    // names the default store found by GetMDMC.
                    if (bHyk == false)
                    {
                        errInfo = "您在" + storeName + "门店没有该笔消费！";
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        return;
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        strErrLog = errInfo + " " + ex.ToString() + "\r\n" + (ex as MyDbException).Sql;
                    }
                    else
                    {
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetSaleDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + strErrLog + "\r\n");
                }

            }
            finally
            {
                conn.Close();
            }
            if (errInfo.Length > 0)
            {
                //系统状态 1-错误
                AppInterfaceData.apiStatus = 1;
                //系统状态 1-错误
                AppInterfaceData.info = errInfo;
            }
            // On success data is the one-item list; after an exception it is whatever was built so
            // far, which may be null.
            AppInterfaceData.data = lstSaleRecordInfo;
        }

        /// <summary>
        /// 微信获取我的消费抽奖奖品列表
        /// </summary>
        /// <param name="AppInterfaceData">接口参数 out</param>
        /// <param name="AppHtml5InterfaceData">传入参数</param>
        public static void WeChatGetMySaleGamePrizeList(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            //错误信息
            string errInfo = string.Empty;
            //错误日志
            string strErrLog = string.Empty;
            //App接口出参
            AppInterfaceData = new CrmAppInterface();
            //系统错误锁
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            //返回结果实体
            WeChatGetMySaleGamePrizeList oPrizeList = new WeChatGetMySaleGamePrizeList();

            // Lists every prize record of the caller's UNIONID in WX_XFLPFFJL with STATUS 0, 1 or
            // 2 and a non-zero LBID, highest JYBH first. Records with STATUS 0 go into unprizeList
            // and all others into prizeList; no member lookup is made, so the unionid alone
            // selects rows.
            int iVipId = 0;
            string unionid = string.Empty;

            //DB连接组件 SQL命令对象
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand command = conn.CreateCommand();
            System.Data.Common.DbDataReader oReader = null;

            StringBuilder strSQL = new StringBuilder();
            try
            {
                //数据库连接          
                try
                {
                    conn.Open();

                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString();
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetMySaleGamePrizeList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                    return;
                }

                try
                {
                    // Only the session's unionid and publicid are used; the query itself filters
                    // by unionid alone.
                    unionid = AppHtml5InterfaceData.unionid;
                    int iPublicId = AppHtml5InterfaceData.publicid;
                    DateTime dtPrizeTime = DateTime.Now;
                    //活动时间判断 比较服务器时间 
                    var dtServerTime = DbUtils.GetDbServerTime(command);
                    // Both lists are created up front so a member with no prizes gets two empty
                    // lists rather than nulls.
                    if (null == oPrizeList.prizeList)
                        oPrizeList.prizeList = new List<WeChatMySalePrizeRecords>();
                    if (null == oPrizeList.unprizeList)
                        oPrizeList.unprizeList = new List<WeChatMySalePrizeRecords>();
                    strSQL.Length = 0;
                    // The HYK_BGDD join is outer, so records whose LJDD has no HYK_BGDD match
                    // still appear with an empty prizeLocation; MySQL writes it as LEFT JOIN and
                    // other databases with the (+) marker.
                    if (DbUtils.GetDbSystemName(conn) == "MYSQL")
                    {
                        strSQL.Append(" select A.JC,B.MC,A.LBID,C.LBMC,A.DJSJ,A.LJSJ,A.STATUS,D.BGDDMC,B.IMG,C.IMG,A.LJYXQ,A.JYBH,A.JLBH,A.MDID,Y.MDMC");
                        strSQL.Append(" from WX_XFLPFFJL A LEFT JOIN HYK_BGDD D ON A.LJDD=D.BGDDDM,MOBILE_JCDEF B,MOBILE_LPZDEF_YHQ C,MDDY Y");
                        strSQL.Append(" where A.JC=B.JC and A.LBID=C.LBID  and A.MDID=Y.MDID and A.LBID<>0 and A.STATUS in(0,1,2)");
                    }
                    else
                    {
                        strSQL.Append(" select A.JC,B.MC,A.LBID,C.LBMC,A.DJSJ,A.LJSJ,A.STATUS,D.BGDDMC,B.IMG,C.IMG,A.LJYXQ,A.JYBH,A.JLBH,A.MDID,Y.MDMC");
                        strSQL.Append(" from WX_XFLPFFJL A,MOBILE_JCDEF B,MOBILE_LPZDEF_YHQ C,HYK_BGDD D,MDDY Y");
                        strSQL.Append(" where A.JC=B.JC and A.LBID=C.LBID and A.LJDD=D.BGDDDM(+) and A.MDID=Y.MDID and A.LBID<>0 and A.STATUS in(0,1,2)");
                    }
                    // The UNIONID value is bound as a parameter after the text is built.
                    strSQL.Append(" and A.UNIONID=");
                    DbUtils.SpellSqlParameter(conn, strSQL, "", "UNIONID", "");
                    strSQL.Append(" order by A.JYBH DESC ");

                    command.CommandText = strSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(command, 100, "UNIONID", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    //SQL解析
                    oReader = command.ExecuteReader();          
                    while (oReader.Read())
                    {
                        // STATUS decides both which list the record joins and which time field is
                        // filled.
                        Int32 iStatus = DbUtils.GetInt(oReader, 6);
                        WeChatMySalePrizeRecords oCardInfo = new WeChatMySalePrizeRecords();
                        oCardInfo.prizeLevel = DbUtils.GetInt(oReader, 0);
                        oCardInfo.prizeLevelName = DbUtils.GetString(oReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        oCardInfo.giftGroupId = DbUtils.GetInt(oReader, 2);
                        oCardInfo.giftGroupName = DbUtils.GetString(oReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        dtPrizeTime = DbUtils.GetDateTime(oReader, 4);
                        // validTime is the DJSJ time, formatted by FormatUtils.DatetimeToString.
                        oCardInfo.validTime = FormatUtils.DatetimeToString(dtPrizeTime);
                        oCardInfo.prizeLocation = DbUtils.GetString(oReader, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        oCardInfo.image = DbUtils.GetString(oReader, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 300);
                        oCardInfo.giftGroupImage = DbUtils.GetString(oReader, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 300);
                        // prizeValidDate is kept as a DateTime because the expiry flag below
                        // compares it with the server date.
                        oCardInfo.prizeValidDate = DbUtils.GetDateTime(oReader, 10);
                        oCardInfo.seqId = DbUtils.GetInt(oReader, 11);
                        oCardInfo.billId = DbUtils.GetInt(oReader, 12);
                        oCardInfo.storeId = DbUtils.GetInt(oReader, 13);
                        oCardInfo.storeName = DbUtils.GetString(oReader, 14, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        // A non-zero status carries an LJSJ time, returned as prizeTime; status 0
                        // gets the expiry flag instead.
                        if (iStatus != 0)
                        {
                            oCardInfo.prizeTime = FormatUtils.DatetimeToString(DbUtils.GetDateTime(oReader, 5));
                        }
                        else
                        {
                            // expireBj is 1 when the server date is later than prizeValidDate.
                            // With server date D, a valid date of D-1 gives 1 and a valid date of
                            // D gives 0, since the comparison uses the server date at midnight.
                            oCardInfo.expireBj = (DateTime.Compare(dtServerTime.Date, oCardInfo.prizeValidDate) > 0 ? 1 : 0);
                        }
                        // Status 0 records go to unprizeList; statuses 1 and 2 go to prizeList.
                        if (iStatus == 0)
                        {
                            oPrizeList.unprizeList.Add(oCardInfo);
                        }
                        else
                        {
                            oPrizeList.prizeList.Add(oCardInfo);
                        }

                    }
                    oReader.Close();
                    command.Parameters.Clear();
                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + "\r\n" + (ex as MyDbException).Sql;
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetMySaleGamePrizeList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            if (errInfo.Length > 0)
            {
                //系统状态 1-错误
                AppInterfaceData.apiStatus = 1;
                //系统状态 1-错误
                AppInterfaceData.info = errInfo;
            }
            AppInterfaceData.data = oPrizeList;
        }

        /// <summary>
        /// 微信获取消费抽奖展示活动奖项清单
        /// </summary>
        /// <param name="AppInterfaceData">接口参数 out</param>
        /// <param name="AppHtml5InterfaceData">传入参数</param>
        /// <param name="condition">前端查询条件 无特殊条件</param>
        public static void WeChatGetSaleGamePrizeShowList(out CrmAppInterface AppInterfaceData, WeChatSaleGamePrizeShowParam
           condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            //错误信息
            string errInfo = string.Empty;
            //错误日志
            string strErrLog = string.Empty;
            //App接口出参
            AppInterfaceData = new CrmAppInterface();
            //系统错误锁
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            //出参结果实体
            WeChatSaleGamePrizeShow oWeChatSaleGamePrizeShow = new WeChatSaleGamePrizeShow();

            int iVipId = 0;
            string unionid = string.Empty;

            //DB连接组件 SQL命令对象
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand command = conn.CreateCommand();
            System.Data.Common.DbDataReader oReader = null;
            StringBuilder strSQL = new StringBuilder();
            try
            {
                //数据库连接          
                try
                {
                    conn.Open();

                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString();
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetSaleGamePrizeShowList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                    return;
                }

                try
                {
                    // gzId stays 0 unless the campaign check below finds an active row.
                    Int32 gzId = 0;
                    unionid = AppHtml5InterfaceData.unionid;
                    Int32 iPublicId = AppHtml5InterfaceData.publicid;
                    //活动时间判断 比较服务器时间 
                    var dtServerTime = DbUtils.GetDbServerTime(command);
                    if (null == oWeChatSaleGamePrizeShow.showList)
                        oWeChatSaleGamePrizeShow.showList = new List<SaleGamePrizeShowList>();
                    command.Parameters.Clear();
                    strSQL.Length = 0;
                    // Finds the campaign's GZID only if it belongs to this public account, has
                    // STATUS 2 and its KSRQ to JSRQ range contains the server date.
                    strSQL.Append("select A.JLBH,A.GZID from WX_XFLPFFDYD A  where A.STATUS=2 and A.PUBLICID=").Append(iPublicId);
                    strSQL.Append(" and A.KSRQ<=");
                    DbUtils.SpellSqlParameter(conn, strSQL, "", "RQ", "");
                    strSQL.Append(" and A.JSRQ>=");
                    DbUtils.SpellSqlParameter(conn, strSQL, "", "RQ", "");
                    strSQL.Append(" AND A.JLBH=").Append(condition.billId);
                    command.CommandText = strSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                    // The RQ placeholder appears twice, as lower and upper bound, and is bound
                    // once with the server date.
                    DbUtils.AddDatetimeInputParameterAndValue(command, "RQ", dtServerTime.Date);
                    oReader = command.ExecuteReader();
                    if (oReader.Read())
                    {
                        gzId = DbUtils.GetInt(oReader, 1);
                    }
                    oReader.Close();
                    command.Parameters.Clear();
                    // gzId is still 0 when no row matched, which is how an inactive, expired or
                    // other account's campaign is reported.
                    if (gzId <= 0)
                    {
                        errInfo = "暂无活动，敬请期待！";
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        // This return skips the tail, so data is not assigned when the campaign is
                        // not active.
                        conn.Close();
                        return;
                    }
                    // Lists the display rows of the campaign's GZID with their gift group names,
                    // ordered by INX.
                    strSQL.Length = 0;
                    strSQL.Append(" select A.LBID,C.LBMC,A.INX,A.JXJS,A.CONTENT,A.IMG,A.URL");
                    strSQL.Append(" from WX_XFLPFFGZ_JXZS A,MOBILE_LPZDEF_YHQ C");
                    strSQL.Append(" where A.LBID=C.LBID");
                    strSQL.Append(" and A.GZID=" + gzId);
                    strSQL.Append(" order by A.INX");
                    command.CommandText = strSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                    oReader = command.ExecuteReader();
                    while (oReader.Read())
                    {
                        SaleGamePrizeShowList oCardInfo = new SaleGamePrizeShowList();
                        oWeChatSaleGamePrizeShow.showList.Add(oCardInfo);
                        oCardInfo.giftGroupId = DbUtils.GetInt(oReader, 0);
                        oCardInfo.giftGroupName = DbUtils.GetString(oReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 500);
                        oCardInfo.inx = DbUtils.GetInt(oReader, 2);
                        oCardInfo.prizeBrief = DbUtils.GetString(oReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 500);
                        oCardInfo.prizeContent = DbUtils.GetString(oReader, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 500);
                        // The image path goes through ImageMakeBuildWildeUrl; the link is returned
                        // as stored.
                        oCardInfo.img = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(oReader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 500));
                        oCardInfo.url = DbUtils.GetString(oReader, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 500);
                    }
                    oReader.Close();
                    command.Parameters.Clear();
                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + "\r\n" + (ex as MyDbException).Sql;
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetSaleGamePrizeShowList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            if (errInfo.Length > 0)
            {
                //系统状态 1-错误
                AppInterfaceData.apiStatus = 1;
                //系统状态 1-错误
                AppInterfaceData.info = errInfo;
            }
            AppInterfaceData.data = oWeChatSaleGamePrizeShow;
        }

        /// <summary>
        /// 微信签到活动文图展示
        /// </summary>
        /// <param name="AppInterfaceData">接口参数 out</param>
        /// <param name="AppHtml5InterfaceData">传入参数</param>
        public static void WeChatGetSignList(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            //错误信息
            string errInfo = string.Empty;
            //错误日志
            string strErrLog = string.Empty;
            //App接口出参
            AppInterfaceData = new CrmAppInterface();
            //系统错误锁
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            //出参结果实体
            WeChatSignShow oWeChatSignShow = new WeChatSignShow();

            // Reads every image and link pair in MOBILE_SIGN_IMG for the caller's public account;
            // an empty list is a normal result.
            int iVipId = 0;
            string unionid = string.Empty;

            //DB连接组件 SQL命令对象
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand command = conn.CreateCommand();
            System.Data.Common.DbDataReader oReader = null;
            StringBuilder strSQL = new StringBuilder();
            try
            {
                //数据库连接          
                try
                {
                    conn.Open();

                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString();
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetSignShowList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                    return;
                }

                try
                {
                    unionid = AppHtml5InterfaceData.unionid;
                    Int32 iPublicId = AppHtml5InterfaceData.publicid;
                    // The list is created up front so an account with no images returns an empty
                    // list.
                    if (null == oWeChatSignShow.signshowList)
                        oWeChatSignShow.signshowList = new List<SignShowList>();
                    strSQL.Length = 0;
                    strSQL.Append(" select A.IMG,A.URL");
                    strSQL.Append(" from MOBILE_SIGN_IMG A");
                    // publicid is an int from the session, appended as a literal.
                    strSQL.Append(" where A.PUBLICID="+ iPublicId);
                    command.CommandText = strSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                    oReader = command.ExecuteReader();
                    while (oReader.Read())
                    {
                        SignShowList oCardInfo = new SignShowList();
                        oWeChatSignShow.signshowList.Add(oCardInfo);
                        // Paths are returned as stored, without ImageMakeBuildWildeUrl.
                        oCardInfo.img = DbUtils.GetString(oReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 500);
                        oCardInfo.url = DbUtils.GetString(oReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 500);
                    }
                    oReader.Close();
                    command.Parameters.Clear();
                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        strErrLog = errInfo + " " + ex.ToString() + "\r\n" + (ex as MyDbException).Sql;
                    }
                    else
                    {
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetSignShowList:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                }
            }
            finally
            {
                conn.Close();
            }
            if (errInfo.Length > 0)
            {
                //系统状态 1-错误
                AppInterfaceData.apiStatus = 1;
                //系统状态 1-错误
                AppInterfaceData.info = errInfo;
            }
            AppInterfaceData.data = oWeChatSignShow;
        }

        /// <summary>
        /// 微信获取我的奖品展示获取当前奖品的消费记录奖品状态等
        /// </summary>
        /// <param name="AppInterfaceData">接口参数 out</param>
        /// <param name="AppHtml5InterfaceData">传入参数</param>
        public static void WeChatGetMySaleGamePrizeDetail(out CrmAppInterface AppInterfaceData, WeChatGetMyPrizeDetailCon condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            //错误信息
            string errInfo = string.Empty;
            //错误日志
            string strErrLog = string.Empty;
            //App接口出参
            AppInterfaceData = new CrmAppInterface();
            //系统错误锁
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            //返回结果实体
            WeChatGetMySaleGamePrizDetail oPrizeDetail = new WeChatGetMySaleGamePrizDetail();

            // Returns one prize record of the caller, matched by JYBH equal to condition.seqId and
            // by UNIONID, plus the receipts recorded in WX_XFZH_MX for condition.billId. Each
            // receipt is fetched through ICrmBLL.GetVipSaleRecords with the session member's id.
            int iVipId = 0;
            string unionid = string.Empty;

            //DB连接组件 SQL命令对象
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand command = conn.CreateCommand();
            System.Data.Common.DbDataReader oReader = null;
            StringBuilder strSQL = new StringBuilder();
            try
            {
                //数据库连接          
                try
                {
                    conn.Open();

                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString();
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetMySaleGamePrizeDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                    return;
                }

                try
                {
                    unionid = AppHtml5InterfaceData.unionid;
                    //获取会员信息
                    WeChatMemberCardInfo vipInfo = null;
                    // The member id found here is what is sent to GetVipSaleRecords below.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out vipInfo, AppHtml5InterfaceData, command);

                    if (AppInterfaceData.apiStatus > 0)
                    {
                        return;
                    }
                    iVipId = vipInfo.vipId;
                    int iPublicId = AppHtml5InterfaceData.publicid;
                    //活动时间判断 比较服务器时间 
                    var dtServerTime = DbUtils.GetDbServerTime(command);
                    // seqId picks the prize record; billId picks the campaign whose detail rows
                    // give the receipts.
                    int seqId = condition.seqId;
                    int billId = condition.billId;
                    DateTime dtNow = DateTime.Now;
                    strSQL.Length = 0;
                    // Outer join on HYK_BGDD again, in MySQL and non-MySQL forms, so a prize
                    // without a location still matches.
                    if (DbUtils.GetDbSystemName(conn) == "MYSQL")
                    {
                        strSQL.Append(" select A.LBID,C.LBMC,A.DJSJ,A.LJSJ,A.STATUS,D.BGDDMC,C.IMG,A.LJYXQ,A.JYBH,A.MDID,Y.MDMC");
                        strSQL.Append(" from WX_XFLPFFJL A LEFT JOIN HYK_BGDD D ON A.LJDD=D.BGDDDM,MOBILE_LPZDEF_YHQ C,MDDY Y");
                        strSQL.Append(" where A.LBID=C.LBID  and A.MDID=Y.MDID");
                    }
                    else
                    {
                        strSQL.Append(" select A.LBID,C.LBMC,A.DJSJ,A.LJSJ,A.STATUS,D.BGDDMC,C.IMG,A.LJYXQ,A.JYBH,A.MDID,Y.MDMC");
                        strSQL.Append(" from WX_XFLPFFJL A,MOBILE_LPZDEF_YHQ C,HYK_BGDD D,MDDY Y");
                        strSQL.Append(" where A.LBID=C.LBID and A.LJDD=D.BGDDDM(+) and A.MDID=Y.MDID");
                    }
                    // seqId is appended as an int literal, while UNIONID is bound as a parameter.
                    strSQL.Append(" and A.JYBH=" + seqId);
                    strSQL.Append(" and A.UNIONID=");
                    DbUtils.SpellSqlParameter(conn, strSQL, "", "UNIONID", "");
                    command.Parameters.Clear();
                    command.CommandText = strSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                    DbUtils.AddStrInputParameterAndValue(command, 100, "UNIONID", unionid, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    oReader = command.ExecuteReader();
                    // With no row the result keeps its defaults, and the receipt part below still
                    // runs.
                    if (oReader.Read())
                    {
                        int iStatus = DbUtils.GetInt(oReader, 4);
                        oPrizeDetail.giftGroupId = DbUtils.GetInt(oReader, 0);
                        oPrizeDetail.giftGroupName = DbUtils.GetString(oReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        oPrizeDetail.validTime = FormatUtils.DatetimeToString(DbUtils.GetDateTime(oReader, 2));
                        oPrizeDetail.prizeLocation = DbUtils.GetString(oReader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        oPrizeDetail.giftGroupImage = DbUtils.GetString(oReader, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 300);
                        oPrizeDetail.prizeValidDate = DbUtils.GetDateTime(oReader, 7);
                        oPrizeDetail.seqId = DbUtils.GetInt(oReader, 8);
                        oPrizeDetail.storeId = DbUtils.GetInt(oReader, 9);
                        oPrizeDetail.storeName = DbUtils.GetString(oReader, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        if (iStatus != 0)
                        {
                            oPrizeDetail.prizeTime = FormatUtils.DatetimeToString(DbUtils.GetDateTime(oReader, 3));
                        }
                        else
                        {
                            // Same expiry rule as the prize list: 1 only when the server date is
                            // later than prizeValidDate.
                            if (dtServerTime.Date > oPrizeDetail.prizeValidDate)
                            {
                                oPrizeDetail.expireBj = 1;
                            }
                            else
                            {
                                oPrizeDetail.expireBj = 0;
                            }
                        }
                    }
                    oReader.Close();
                    command.Parameters.Clear();
                    // Created up front so a prize with no receipts returns an empty list.
                    if (null == oPrizeDetail.saleList)
                        oPrizeDetail.saleList = new List<WeChatSellGameSaleInfos>();

                    List<int> iArrBillId = new List<int>();

                    strSQL.Length = 0;
                    // JLBH is this query's only condition; each id found is then requested with
                    // the member's vipId.
                    strSQL.Append(" select XFJLID from WX_XFZH_MX where JLBH=").Append(billId);
                    command.CommandText = strSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                    oReader = command.ExecuteReader();
                    while (oReader.Read())
                    {
                        iArrBillId.Add(DbUtils.GetInt(oReader, 0));
                    }
                    oReader.Close();
                    command.Parameters.Clear();

                    // With no ids, GetVipSaleRecords is never called and saleList stays empty.
                    if (iArrBillId.Count > 0)
                    {
                        ICrmBLL oCrmBLL = new ICrmBLL();
                        Crm_GetSale_P cond = new Crm_GetSale_P();

                        List<Crm_SaleRecordInfo> oSaleRecordList = null;
                        // errInfo is overwritten by each GetVipSaleRecords call, so only the last
                        // call's message reaches the tail; a non-empty one marks the answer as
                        // failed while the list is still returned.
                        errInfo = string.Empty;

                        cond.vipId = iVipId;
                        // This orderId is replaced on the first loop pass, so the campaign id
                        // itself is never sent to GetVipSaleRecords.
                        cond.orderId = billId;
                        cond.time_Begin = string.Empty;
                        cond.time_End = string.Empty;
                        cond.storeCode = string.Empty;
                        cond.posId = string.Empty;
                        cond.billId = 0;
                        bool bRet = false;
                        string strMDDM = string.Empty;
                        for (Int32 i = 0; i < iArrBillId.Count; i++)
                        {
                            // Reset on each pass so a failed call cannot leave the previous pass's
                            // list in place.
                            oSaleRecordList = null;
                            cond.orderId = iArrBillId[i];
                            // One request per recorded XFJLID; every record it returns is added,
                            // so one id can add several items.
                            bRet = oCrmBLL.GetVipSaleRecords(cond, out oSaleRecordList, out errInfo);
                            if (bRet && oSaleRecordList != null && oSaleRecordList.Count > 0)
                            {
                                for (Int32 j = 0; j < oSaleRecordList.Count; j++)
                                {
                                    WeChatSellGameSaleInfos saleItem = new WeChatSellGameSaleInfos();
                                    oPrizeDetail.saleList.Add(saleItem);
                                    saleItem.serverBillId = oSaleRecordList[j].orderId;
                                    // The store here comes from each record, unlike
                                    // WeChatGetSellGameRule, which stamps the chosen store.
                                    saleItem.storeId = oSaleRecordList[j].storeId;//所在门店
                                    saleItem.storeName = oSaleRecordList[j].storeName;
                                    saleItem.cashier = oSaleRecordList[j].posId;//收银员
                                    saleItem.saleBillId = oSaleRecordList[j].billId;//单号
                                    saleItem.saleTime = oSaleRecordList[j].saleTime;//消费时间
                                    saleItem.saleMoney = oSaleRecordList[j].saleMoney;//消费金额
                                }
                            }
                        }

                    }

                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + "\r\n" + (ex as MyDbException).Sql;
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetMySaleGamePrizeDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                }

            }
            finally
            {
                conn.Close();
            }
            if (errInfo.Length > 0)
            {
                //系统状态 1-错误
                AppInterfaceData.apiStatus = 1;
                //系统状态 1-错误
                AppInterfaceData.info = errInfo;
            }
            AppInterfaceData.data = oPrizeDetail;
        }

        /// <summary>
        /// 微信获取消费抽奖背景版本
        /// </summary>
        /// <param name="AppInterfaceData">接口参数 out</param>
        /// <param name="AppHtml5InterfaceData">传入参数</param>
        public static void WeChatGetSaleGameImg(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            //错误信息
            string errInfo = string.Empty;
            //错误日志
            string strErrLog = string.Empty;
            //App接口出参
            AppInterfaceData = new CrmAppInterface();
            //系统错误锁
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            //返回结果实体
            WeChatGetSaleImg oSaleImg = new WeChatGetSaleImg();

            // Returns the banner images and links of the first active rule for the member's
            // default store. Finding no rule is not an error: the empty WeChatGetSaleImg is
            // returned with apiStatus left as it was.
            int iVipId = 0;
            string unionid = string.Empty;

            //DB连接组件 SQL命令对象
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand command = conn.CreateCommand();
            System.Data.Common.DbDataReader oReader = null;
            StringBuilder strSQL = new StringBuilder();
            try
            {
                //数据库连接          
                try
                {
                    conn.Open();

                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString();
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetSaleGameImg:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                    return;
                }
                try
                {
                    unionid = AppHtml5InterfaceData.unionid;
                    int iPublicId = AppHtml5InterfaceData.publicid;
                    // The default store decides which campaign's images are shown.
                    int iDefaultStore = CrmPubUtils.GetDefaultStore(command, iPublicId, unionid, conn);
                    //活动时间判断 比较服务器时间 
                    var dtServerTime = DbUtils.GetDbServerTime(command);

                    // Filled by LookupSellGameRule with rules active at the server time; only the
                    // first entry is used.
                    List<WeChatSellGameRule> lstSellGameRule = new List<WeChatSellGameRule>();

                    //目前显示规则根据查找符合活动时间内的消费抽奖规则
                    PromRuleSearcher.LookupSellGameRule(lstSellGameRule, command, dtServerTime, iPublicId, conn, iDefaultStore, AppHtml5InterfaceData.m_authId);

                    //查找到的规则是否为存在
                    if (lstSellGameRule.Count > 0)
                    {
                        //规则赋值
                        WeChatSellGameRule ruleInfo = new WeChatSellGameRule();
                        ruleInfo = lstSellGameRule[0];
                        // The rule's billId is the JLBH key of WX_XFLPFFDYD.
                        Int32 iGzId = ruleInfo.billId;


                        strSQL.Length = 0;
                        strSQL.Append(" select IMG_MAIN,URL_MAIN,IMG_GRB,URL_GRB,IMG_SHOW,URL_SHOW");
                        strSQL.Append(" from WX_XFLPFFDYD");
                        strSQL.Append(" where JLBH=" + iGzId);
                        command.CommandText = strSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                        oReader = command.ExecuteReader();
                        // With no row, all six fields stay at their defaults and the call still
                        // succeeds.
                        if (oReader.Read())
                        {
                            // Paths are returned as stored, not passed through
                            // ImageMakeBuildWildeUrl as in WeChatGetSellGameBillInfo.
                            oSaleImg.img_main = DbUtils.GetString(oReader, 0, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            oSaleImg.url_main = DbUtils.GetString(oReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            oSaleImg.img_hornor = DbUtils.GetString(oReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            oSaleImg.url_hornor = DbUtils.GetString(oReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            oSaleImg.img_show = DbUtils.GetString(oReader, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            oSaleImg.url_show = DbUtils.GetString(oReader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        }
                        // As in the other read methods, the reader is closed and the parameters
                        // cleared once the row is read.
                        oReader.Close();
                        command.Parameters.Clear();
                    }
                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + "\r\n" + (ex as MyDbException).Sql;
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetSaleGameImg:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                    return;
                }

            }
            finally
            {
                conn.Close();
            }
            if (errInfo.Length > 0)
            {
                //系统状态 1-错误
                AppInterfaceData.apiStatus = 1;
                //系统状态 1-错误
                AppInterfaceData.info = errInfo;
            }
            AppInterfaceData.data = oSaleImg;
        }

        /// <summary>
        /// 微信消费抽奖获取录入小票明细
        /// </summary>
        /// <param name="AppInterfaceData">接口参数 out</param>
        /// <param name="AppHtml5InterfaceData">传入参数</param>
        /// <param name="condition">前端查询条件 saleBillId小票号 cashier收银员 storeId门店ID saleMoney消费金额</param>
        public static void WeChatGetSaleDetailbyRPT(out CrmAppInterface AppInterfaceData, WeChatGetSaleDetailByRPT condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            //错误信息
            string errInfo = string.Empty;
            //错误日志
            string strErrLog = string.Empty;
            //App接口出参
            AppInterfaceData = new CrmAppInterface();
            //系统错误锁
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            // Checks a receipt identified by an encrypted reference instead of typed details:
            // condition.rpt carries the XFJLID and condition.mdid the store. The checks follow
            // WeChatGetSaleDetail without the amount comparison, add an owner check, and return
            // one WeChatSellGameSaleInfos instead of a list.
            WeChatSellGameSaleInfos oWeChatSellGameSaleInfos = new WeChatSellGameSaleInfos();

            int iVipId = 0;
            string unionid = string.Empty;

            //DB连接组件 SQL命令对象
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand command = conn.CreateCommand();
            System.Data.Common.DbDataReader oReader = null;
            StringBuilder strSQL = new StringBuilder();
            try
            {
                //数据库连接          
                try
                {
                    conn.Open();

                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + "\r\n" + (ex as MyDbException).Sql;
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetSaleDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                    return;
                }
                try
                {
                    //获取会员信息
                    WeChatMemberCardInfo vipInfo = null;
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out vipInfo, AppHtml5InterfaceData, command);
                    if (AppInterfaceData.apiStatus > 0)
                    {
                        return;
                    }
                    iVipId = vipInfo.vipId;
                    int iPublicId = AppHtml5InterfaceData.publicid;
                    //活动时间判断 比较服务器时间 
                    var dtServerTime = DbUtils.GetDbServerTime(command);


                    // billId selects the rule, mdid limits the receipt to a store and rpt carries
                    // the receipt id.
                    int billId = condition.billId;
                    int mdid = condition.mdid;
                    string rpt = condition.rpt;
                    // The plaintext must start with the numeric XFJLID followed by "&". A missing
                    // "&" or a non-numeric prefix throws, and the catch reports the generic error.
                    string strDecrypted = CrmEnCryptUtils.DESDecrypt(rpt, "YOUR_KEY");
                    int iPos = strDecrypted.IndexOf("&");
                    int iSaleID = Convert.ToInt32(strDecrypted.Substring(0, iPos));
                    // The store name is used only in the not-found message.
                    string storeName = CrmPubUtils.GetMDMC(command, mdid);


                    // bHyk turns true as soon as either table yields the receipt, before any check
                    // has passed.
                    bool bHyk = false;

                    //获取活动时间判断
                    WeChatSellGameRule ruleInfo = new WeChatSellGameRule();
                    // As in WeChatGetSaleDetail, only a null rule counts as missing here.
                    PromRuleSearcher.GetPromSellBillList(out errInfo, command, iPublicId, billId, out ruleInfo, conn, AppHtml5InterfaceData.m_authId);
                    if (ruleInfo == null)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = "没有活动规则";
                        return;
                    }

                    string strCategoryCode = string.Empty;
                    string strCompanyCode = string.Empty;
                    Int32 iCategoryId = 0;
                    // Same flattening of the rule's category pairs as in the other receipt
                    // methods.
                    WeChatSaleSortConList oSortCon = new WeChatSaleSortConList();
                    for (Int32 i = 0; i < ruleInfo.countList.Count; i++)
                    {

                        if (oSortCon.sortCon == null)
                            oSortCon.sortCon = new List<WeChatSaleSortCon>();

                        if (ruleInfo.countList[i].LimitItem != null)
                        {
                            for (Int32 j = 0; j < ruleInfo.countList[i].LimitItem.Count; j++)
                            {
                                iCategoryId = ruleInfo.countList[i].LimitItem[j].categoryId;
                                strCategoryCode = ruleInfo.countList[i].LimitItem[j].categoryCode;
                                strCompanyCode = ruleInfo.countList[i].LimitItem[j].componyCode;
                                WeChatSaleSortCon oSort = new WeChatSaleSortCon();
                                oSortCon.sortCon.Add(oSort);
                                oSort.iFLID = iCategoryId;
                                oSort.sFLDM = strCategoryCode;
                                oSort.sSHDM = strCompanyCode;
                            }
                        }
                    }

                    #region 获取消费信息

                    // vipId receives the receipt's owner so it can be compared with the session
                    // member.
                    Int32 hykBillId = 0;
                    Int32 ihykStatus = 0;
                    DateTime dtSaleStartTime = DateTime.MinValue;
                    Int32 vipId = 0;
                    strSQL.Length = 0;
                    // Selects by the given store and the decoded XFJLID, and also reads HYID for
                    // the owner check.
                    strSQL.Append(" select A.MDID,Y.MDMC,A.SKTNO,A.JLBH,A.XFSJ,A.JE,A.XFJLID,A.STATUS,A.HYID");
                    strSQL.Append(" from HYK_XFJL A,MDDY Y");
                    strSQL.Append(" where A.MDID=Y.MDID");
                    strSQL.Append(" and A.MDID=" + mdid);
                    strSQL.Append(" and A.XFJLID=" + iSaleID);
                    command.CommandText = strSQL.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                    oReader = command.ExecuteReader();
                    if (oReader.Read())
                    {
                        bHyk = true;
                        hykBillId = DbUtils.GetInt(oReader, 6);
                        double dCheckSaleMoney = DbUtils.GetDouble(oReader, 5);
                        ihykStatus = DbUtils.GetInt(oReader, 7);
                        dtSaleStartTime = DbUtils.GetDateTime(oReader, 4);
                        vipId = DbUtils.GetInt(oReader, 8);
                        oReader.Close();
                        // No entered amount exists on this path, so only a negative stored amount
                        // is refused.
                        if (dCheckSaleMoney < 0)
                        {
                            errInfo = "您录入的小票为退货交易，请检查！";
                            //系统状态 1-错误
                            AppInterfaceData.apiStatus = 1;
                            //系统状态 1-错误
                            AppInterfaceData.info = errInfo;
                            return;
                        }
                        // STATUS 1 is required only in this branch, as in WeChatGetSaleDetail.
                        if (ihykStatus != 1)
                        {
                            errInfo = "您录入的小票交易状态无效，请检查！";
                            //系统状态 1-错误
                            AppInterfaceData.apiStatus = 1;
                            //系统状态 1-错误
                            AppInterfaceData.info = errInfo;
                            return;
                        }
                        // Ownership is checked only when the session member id is positive; a
                        // receipt with HYID 0 then fails for any such member.
                        if (iVipId > 0)
                        {
                            if (iVipId != vipId)
                            {
                                errInfo = "非本会员消费小票，请检查！";
                                //系统状态 1-错误
                                AppInterfaceData.apiStatus = 1;
                                //系统状态 1-错误
                                AppInterfaceData.info = errInfo;
                                return;
                            }
                        }
                        // bXP records whether the request's store is the rule's store.
                        bool bXP = false;
                        // mdid comes from the request, so this compares it with the rule's
                        // storeId.
                        if (ruleInfo.storeId == mdid)
                        {
                            bXP = true;
                        }
                        if (!bXP)
                        {
                            errInfo = "您录入的小票所在门店不参加本次消费抽奖活动！";
                            //系统状态 1-错误
                            AppInterfaceData.apiStatus = 1;
                            //系统状态 1-错误
                            AppInterfaceData.info = errInfo;
                            return;
                        }

                        //判断小票是否参与过抽奖活动
                        strSQL.Length = 0;
                        // Any WX_XFCJ_XFJL row for this XFJLID means the receipt was already
                        // exchanged for chances.
                        strSQL.Append(" select 1 from WX_XFCJ_XFJL where XFJLID=" + hykBillId);
                        command.CommandText = strSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                        oReader = command.ExecuteReader();
                        if (oReader.Read())
                        {
                            errInfo = "您录入的交易已经参与过消费抽奖，不能再次使用！";
                            //系统状态 1-错误
                            AppInterfaceData.apiStatus = 1;
                            //系统状态 1-错误
                            AppInterfaceData.info = errInfo;
                            return;
                        }
                        oReader.Close();
                        // The following date test compares dates only, with both beginDate and
                        // endDate included.
                        command.Parameters.Clear();
                        //小票符合活动时间
                        if (dtSaleStartTime.Date < ruleInfo.beginDate.Date || dtSaleStartTime.Date > ruleInfo.endDate.Date)
                        {
                            errInfo = "您录入的小票消费时间不在本次活动规则范围内！";
                            //系统状态 1-错误
                            AppInterfaceData.apiStatus = 1;
                            //系统状态 1-错误
                            AppInterfaceData.info = errInfo;
                            return;
                        }
                        // For types 1 and 3 the sale must also fall on the server's current date.
                        if (ruleInfo.ruleType == 1 || ruleInfo.ruleType == 3)
                        {
                            if (dtSaleStartTime.Date != dtServerTime.Date)
                            {
                                errInfo = "您录入的小票不是本日消费，不能参加活动！";
                                //系统状态 1-错误
                                AppInterfaceData.apiStatus = 1;
                                //系统状态 1-错误
                                AppInterfaceData.info = errInfo;
                                return;
                            }
                        }

                        command.Parameters.Clear();


                        //判断小票满足活动要求的类别消费明细
                        strSQL.Length = 0;
                        strSQL.Length = 0;
                        // Reads the receipt again with the category filter; a row fills the result
                        // object created at the start.
                        strSQL.Append(" select A.MDID,Y.MDMC,A.SKTNO,A.JLBH,A.XFSJ,A.JE,A.XFJLID");
                        strSQL.Append(" from HYK_XFJL A,MDDY Y");
                        strSQL.Append(" where A.MDID=Y.MDID");
                        strSQL.Append(" and A.XFJLID=" + hykBillId);
                        strSQL.Append(" and exists(select 1 from HYK_XFJL_SP B,SHSPXX C,SHSPFL D where B.SHSPID=C.SHSPID and C.SHSPFLID=D.SHSPFLID and B.XFJLID=A.XFJLID");
                        if (oSortCon.sortCon.Count > 0)
                            strSQL.Append(" and (");
                        for (Int32 i = 0; i < oSortCon.sortCon.Count; i++)
                        {
                            strSQL.Append((" (D.SPFLDM like ") + "'" + oSortCon.sortCon[i].sFLDM + "%'");
                            strSQL.Append(" and D.SHDM='" + oSortCon.sortCon[i].sSHDM + "')");
                            if (i < (oSortCon.sortCon.Count - 1))
                                strSQL.Append(" or");
                        }
                        if (oSortCon.sortCon.Count > 0)
                            strSQL.Append(")");
                        strSQL.Append(" )");
                        command.CommandText = strSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                        oReader = command.ExecuteReader();
                        // Only the first row is used; the XFJLID key leaves at most one receipt to
                        // match.
                        if (oReader.Read())
                        {
                            oWeChatSellGameSaleInfos.storeId = DbUtils.GetInt(oReader, 0);//门店ID
                            oWeChatSellGameSaleInfos.storeName = DbUtils.GetString(oReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200); //门店名称
                            oWeChatSellGameSaleInfos.cashier = DbUtils.GetString(oReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);//收银员
                            oWeChatSellGameSaleInfos.saleBillId = DbUtils.GetInt(oReader, 3);//小票号
                            oWeChatSellGameSaleInfos.saleTime = FormatUtils.DatetimeToString(DbUtils.GetDateTime(oReader, 4));//消费时间
                            oWeChatSellGameSaleInfos.saleMoney = DbUtils.GetDouble(oReader, 5);//消费金额
                            oWeChatSellGameSaleInfos.serverBillId = DbUtils.GetInt(oReader, 6);//消费记录ID
                        }
                        oReader.Close();
                        command.Parameters.Clear();
                        // The result object existed from the start, so a saleBillId still at 0 or
                        // less is how this branch detects that the category query found nothing.
                        if (oWeChatSellGameSaleInfos.saleBillId <= 0)
                        {
                            errInfo = "本张小票不满足本次活动的可参与规则！";
                            //系统状态 1-错误
                            AppInterfaceData.apiStatus = 1;
                            //系统状态 1-错误
                            AppInterfaceData.info = errInfo;
                            return;
                        }
                    }
                    // Reached whether or not the first lookup found a row; this Close covers a
                    // reader still open from it.
                    oReader.Close();
                    command.Parameters.Clear();
                    if (!bHyk)
                    {
                        // Set to null so that, in this branch, only a category match recreates the
                        // object; a null object then signals that the receipt does not qualify.
                        oWeChatSellGameSaleInfos = null;
                        strSQL.Length = 0;
                        // Same lookup against HYXFJL, again reading HYID for the owner check.
                        strSQL.Append(" select A.MDID,Y.MDMC,A.SKTNO,A.JLBH,A.XFSJ,A.JE,A.XFJLID,A.HYID");
                        strSQL.Append(" from HYXFJL A,MDDY Y");
                        strSQL.Append(" where A.MDID=Y.MDID");
                        strSQL.Append(" and A.MDID=" + mdid);
                        strSQL.Append(" and A.XFJLID=" + iSaleID);
                        command.CommandText = strSQL.ToString();

                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                        oReader = command.ExecuteReader();
                        if (oReader.Read())
                        {
                            bHyk = true;
                            hykBillId = DbUtils.GetInt(oReader, 6);
                            double dCheckSaleMoney = DbUtils.GetDouble(oReader, 5);
                            dtSaleStartTime = DbUtils.GetDateTime(oReader, 4);
                            vipId = DbUtils.GetInt(oReader, 7);
                            oReader.Close();
                            // Here the owner check runs before the refund test, the reverse of the
                            // first branch, and no STATUS test is made.
                            if (iVipId > 0)
                            {
                                if (iVipId != vipId)
                                {
                                    errInfo = "非本会员消费小票，请检查！";
                                    //系统状态 1-错误
                                    AppInterfaceData.apiStatus = 1;
                                    //系统状态 1-错误
                                    AppInterfaceData.info = errInfo;
                                    return;
                                }
                            }
                            // Only a negative stored amount is refused; no amount was entered to
                            // compare with.
                            if (dCheckSaleMoney < 0)
                            {
                                errInfo = "您录入的小票为退货交易，请检查！";
                                //系统状态 1-错误
                                AppInterfaceData.apiStatus = 1;
                                //系统状态 1-错误
                                AppInterfaceData.info = errInfo;
                                return;
                            }
                            bool bXP = false;
                            // The same store test as above, written as a direct inequality.
                            if (ruleInfo.storeId != mdid)
                            {
                                errInfo = "您录入的小票所在门店不参加本次消费抽奖活动！";
                                //系统状态 1-错误
                                AppInterfaceData.apiStatus = 1;
                                //系统状态 1-错误
                                AppInterfaceData.info = errInfo;
                                return;
                            }

                            //判断小票是否参与过抽奖活动
                            strSQL.Length = 0;
                            // The used-receipt check is the same for both tables because
                            // WX_XFCJ_XFJL is keyed by XFJLID alone.
                            strSQL.Append(" select 1 from WX_XFCJ_XFJL where XFJLID=" + hykBillId);
                            command.CommandText = strSQL.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                            oReader = command.ExecuteReader();
                            if (oReader.Read())
                            {
                                errInfo = "您录入的交易已经参与过消费抽奖，不能再次使用！";
                                //系统状态 1-错误
                                AppInterfaceData.apiStatus = 1;
                                //系统状态 1-错误
                                AppInterfaceData.info = errInfo;
                                return;
                            }
                            oReader.Close();
                            command.Parameters.Clear();
                            //小票符合活动时间
                            if (dtSaleStartTime.Date < ruleInfo.beginDate.Date || dtSaleStartTime.Date > ruleInfo.endDate.Date)
                            {
                                errInfo = "您录入的小票消费时间不在本次活动规则范围内！";
                                //系统状态 1-错误
                                AppInterfaceData.apiStatus = 1;
                                //系统状态 1-错误
                                AppInterfaceData.info = errInfo;
                                return;
                            }
                            if (ruleInfo.ruleType == 1 || ruleInfo.ruleType == 3)
                            {
                                if (dtSaleStartTime.Date != dtServerTime.Date)
                                {
                                    errInfo = "您录入的小票不是本日消费，不能参加活动！";
                                    //系统状态 1-错误
                                    AppInterfaceData.apiStatus = 1;
                                    //系统状态 1-错误
                                    AppInterfaceData.info = errInfo;
                                    return;
                                }
                            }

                            command.Parameters.Clear();


                            //判断小票满足活动要求的类别消费明细
                            strSQL.Length = 0;
                            strSQL.Length = 0;
                            // The category filter here joins HYXFJL_SP instead of HYK_XFJL_SP.
                            strSQL.Append(" select A.MDID,Y.MDMC,A.SKTNO,A.JLBH,A.XFSJ,A.JE,A.XFJLID");
                            strSQL.Append(" from HYXFJL A,MDDY Y");
                            strSQL.Append(" where A.MDID=Y.MDID");
                            strSQL.Append(" and A.XFJLID=" + hykBillId);
                            strSQL.Append(" and exists(select 1 from HYXFJL_SP B,SHSPXX C,SHSPFL D where B.SHSPID=C.SHSPID and C.SHSPFLID=D.SHSPFLID and B.XFJLID=A.XFJLID");
                            if (oSortCon.sortCon.Count > 0)
                                strSQL.Append(" and (");
                            for (Int32 i = 0; i < oSortCon.sortCon.Count; i++)
                            {
                                strSQL.Append((" (D.SPFLDM like ") + "'" + oSortCon.sortCon[i].sFLDM + "%'");
                                strSQL.Append(" and D.SHDM='" + oSortCon.sortCon[i].sSHDM + "')");
                                if (i < (oSortCon.sortCon.Count - 1))
                                    strSQL.Append(" or");
                            }
                            if (oSortCon.sortCon.Count > 0)
                                strSQL.Append(")");
                            strSQL.Append(" )");
                            command.CommandText = strSQL.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                            oReader = command.ExecuteReader();
                            // A row recreates the result object, which was set to null on entry to
                            // this branch.
                            if (oReader.Read())
                            {
                                oWeChatSellGameSaleInfos = new WeChatSellGameSaleInfos();
                                oWeChatSellGameSaleInfos.storeId = DbUtils.GetInt(oReader, 0);//门店ID
                                oWeChatSellGameSaleInfos.storeName = DbUtils.GetString(oReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200); //门店名称
                                oWeChatSellGameSaleInfos.cashier = DbUtils.GetString(oReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);//收银员
                                oWeChatSellGameSaleInfos.saleBillId = DbUtils.GetInt(oReader, 3);//小票号
                                oWeChatSellGameSaleInfos.saleTime = FormatUtils.DatetimeToString(DbUtils.GetDateTime(oReader, 4));//消费时间
                                oWeChatSellGameSaleInfos.saleMoney = DbUtils.GetDouble(oReader, 5);//消费金额
                                oWeChatSellGameSaleInfos.serverBillId = DbUtils.GetInt(oReader, 6);//消费记录ID
                            }
                            oReader.Close();
                            command.Parameters.Clear();
                            // Null means the category query found no row for this receipt.
                            if (oWeChatSellGameSaleInfos == null)
                            {
                                errInfo = "您录入的小票不满足本次活动的可参与规则！";
                                //系统状态 1-错误
                                AppInterfaceData.apiStatus = 1;
                                //系统状态 1-错误
                                AppInterfaceData.info = errInfo;
                                return;
                            }
                        }
                        oReader.Close();
                        command.Parameters.Clear();
                    }
                    // bHyk is still false only when neither table has the decoded XFJLID at the
                    // given store.
                    if (!bHyk)
                    {
                        errInfo = "您在" + storeName + "门店没有该笔消费！";
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        return;
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + "\r\n" + (ex as MyDbException).Sql;
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetSaleDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                    return;
                }
            }

            finally
            {
                conn.Close();
            }
            if (errInfo.Length > 0)
            {
                //系统状态 1-错误
                AppInterfaceData.apiStatus = 1;
                //系统状态 1-错误
                AppInterfaceData.info = errInfo;
            }
            // On success data is the filled receipt; after an exception it can be partly filled or
            // null.
            AppInterfaceData.data = oWeChatSellGameSaleInfos;
        }

        /// <summary>
        /// 微信获取公众号基本信息
        /// </summary>
        /// <param name="AppInterfaceData">接口参数 out</param>
        /// <param name="AppHtml5InterfaceData">传入参数</param>
        public static void WeChatGetSubscribeInfo(out CrmAppInterface AppInterfaceData, AppHtml5Interface AppHtml5InterfaceData)
        {
            //错误信息
            string errInfo = string.Empty;
            //错误日志
            string strErrLog = string.Empty;
            //App接口出参
            AppInterfaceData = new CrmAppInterface();
            //系统错误锁
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            //出参结果实体
            WeChatPublicSubscribeInfo oSubInfo = null;

            //DB连接组件 SQL命令对象
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            // Returns the public account's PUBLICNAME and GZDZ for the session publicid; data
            // stays null when no row exists.
            System.Data.Common.DbCommand command = conn.CreateCommand();
            System.Data.Common.DbDataReader oReader = null;
            StringBuilder strSQL = new StringBuilder();
            try
            {
                //数据库连接          
                try
                {
                    conn.Open();

                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString();
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetSubscribeInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + strErrLog + "\r\n");
                    return;
                }

                try
                {
                    command.Parameters.Clear();
                    strSQL.Length = 0;
                    // publicid is an int from the session, appended as a literal.
                    strSQL.Append("SELECT PUBLICNAME,GZDZ FROM  WX_PUBLIC WHERE PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                    command.CommandText = strSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                    oReader = command.ExecuteReader();
                    if (oReader.Read())
                    {
                        // The object is created only when a row exists, which is why data can be
                        // null on success.
                        oSubInfo = new WeChatPublicSubscribeInfo();
                        oSubInfo.publicId = AppHtml5InterfaceData.publicid;
                        // The name is read without the charset and length arguments used for the
                        // link column.
                        oSubInfo.publicName = DbUtils.GetString(oReader, 0);
                        oSubInfo.subscribeHref = DbUtils.GetString(oReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 256);
                    }
                    oReader.Close();
                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        strErrLog = errInfo + " " + ex.ToString() + "\r\n" + (ex as MyDbException).Sql;
                    }
                    else
                    {
                        strErrLog = errInfo + " " + ex.ToString();
                        strErrLog = strErrLog + "\r\n " + command.CommandText;
                    }

                    CrmPubUtils.WriteErrorLog("\r\n WeChatGetSubscribeInfo:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + strErrLog + "\r\n");
                }
            }
            finally
            {
                conn.Close();
            }
            if (errInfo.Length > 0)
            {
                //系统状态 1-错误
                AppInterfaceData.apiStatus = 1;
                //系统状态 1-错误
                AppInterfaceData.info = errInfo;
            }
            // data is null both when the account has no row and after a query exception.
            AppInterfaceData.data = oSubInfo;
        }

        /// <summary>
        /// 微信获取指定城市下的消费抽奖活动门店
        /// </summary>
        /// <param name="AppInterfaceData">APP接口返回值：状态值，出错信息 成功：非空</param>
        /// <param name="submitData">所属城市</param>
        /// <param name="AppHtml5InterfaceData">接口基础参数</param>
        public static void WeChatGetSaleGameStores(out CrmAppInterface AppInterfaceData
            , WeChatGetStoreList submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            //操作信息
            string errInfo = string.Empty;
            //操作失败日志
            string strErrLog = string.Empty;
            //App接口出参
            AppInterfaceData = new CrmAppInterface();
            //系统错误锁
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            //返回总数及门店实体集合
            WeChatStoreList oStoreList = new WeChatStoreList();

            //DB连接组件 SQL命令对象
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            // Lists the distinct stores taking part in any campaign of the public account that is
            // active today, optionally limited to one city, ordered by MDID. Failures are logged
            // with ex.Message rather than the full exception text used in the other methods.
            System.Data.Common.DbCommand command = conn.CreateCommand();
            System.Data.Common.DbDataReader oReader = null;
            StringBuilder strSQL = new StringBuilder();
            try
            {
                //数据库连接          
                try
                {
                    conn.Open();

                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        strErrLog = errInfo + " " + ex.Message;
                    }
                    else
                    {
                        strErrLog = errInfo + " " + ex.Message + " " + command.CommandText;
                    }
                    //系统状态 1-错误
                    AppInterfaceData.apiStatus = 1;
                    //系统状态 1-错误
                    AppInterfaceData.info = errInfo;

                    CrmPubUtils.WriteErrorLog("WeChatGetSaleGameStores:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + strErrLog + "\r\n");

                    return;
                }

                try
                {
                    //获取活动参与门店
                    int cityId = submitData.cityId;
                    // Created up front so a city with no participating stores returns an empty
                    // list.
                    if (oStoreList.StoreList == null)
                        oStoreList.StoreList = new List<WeChatStoreLists>();
                    //获取公众号id
                    int iPublicid = AppHtml5InterfaceData.publicid;
                    // The server's date, not the web server clock, decides which campaigns count
                    // as running.
                    var dtServerTime = DbUtils.GetDbServerTime(command);
                    strSQL.Length = 0;
                    // distinct folds a store into one row even when several active campaigns
                    // include it.
                    strSQL.Append(" select distinct A.MDID,A.MDMC,A.IMG,A.ADDRESS,A.SUBWAY,A.DRIVE,A.BUS,A.TIME,A.PHONE,A.PARK,A.YHXX,A.PAY,A.IP,A.MDNR,A.LAT,A.LEN,A.TITLE,A.CONTENT,A.CITYID,A.MDMC_SHOW,B.NAME as CSMC");
                    strSQL.Append("  from  WX_XFLPFFDYD F,WX_XFLPFFDYDITEM_MD M,WX_MDDY A,CITY B ");
                    // STATUS 2 together with KSRQ <= server date <= JSRQ selects campaigns running
                    // today; a cityId of -1 skips the city filter.
                    strSQL.Append(" where A.CITYID=B.ID AND A.MDID=M.MDID AND F.JLBH=M.JLBH  AND BJ_SHOW=0 AND F.STATUS=2 and F.PUBLICID=").Append(iPublicid);
                    if (cityId != -1)
                    {
                        strSQL.Append(" and A.CITYID=").Append(cityId);
                    }
                    strSQL.Append(" and F.KSRQ<=");
                    DbUtils.SpellSqlParameter(conn, strSQL, "", "RQ", "");
                    strSQL.Append(" and F.JSRQ>=");
                    DbUtils.SpellSqlParameter(conn, strSQL, "", "RQ", "");
                    strSQL.Append(" order by A.MDID");

                    command.CommandText = strSQL.ToString();

                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                    // RQ appears twice, as lower and upper bound, and is bound once with the
                    // server date.
                    DbUtils.AddDatetimeInputParameterAndValue(command, "RQ", dtServerTime.Date);

                    oReader = command.ExecuteReader();
                    // Only columns 0 to 3, 7, 8 and 18 to 20 are copied into the result; the other
                    // selected columns are not read.
                    while (oReader.Read())
                    {
                        WeChatStoreLists oStoreInfo = new WeChatStoreLists();
                        oStoreList.StoreList.Add(oStoreInfo);
                        oStoreInfo.storeId = DbUtils.GetInt(oReader, 0);
                        oStoreInfo.storeName = DbUtils.GetString(oReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        oStoreInfo.icon = DbUtils.GetString(oReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        oStoreInfo.time = DbUtils.GetString(oReader, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        oStoreInfo.telephone = DbUtils.GetString(oReader, 8, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        oStoreInfo.addr = DbUtils.GetString(oReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        oStoreInfo.cityId = DbUtils.GetInt(oReader, 18);
                        oStoreInfo.storeShowName = DbUtils.GetString(oReader, 19, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        oStoreInfo.cityName = DbUtils.GetString(oReader, 20, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                    }
                    // An empty result is still success with an empty StoreList.
                    oReader.Close();
                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        strErrLog = errInfo + " " + ex.Message;
                    }
                    else
                    {
                        strErrLog = errInfo + " " + ex.Message + " " + command.CommandText;
                    }
                    //系统状态 1-错误
                    AppInterfaceData.apiStatus = 1;
                    //系统状态 1-错误
                    AppInterfaceData.info = errInfo;

                    CrmPubUtils.WriteErrorLog("WeChatGetSaleGameStores:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + strErrLog + "\r\n");

                    // Returning from the catch skips the tail, so data stays unset on an
                    // exception.
                    return;
                }
            }
            finally
            {
                conn.Close();
            }
            if (errInfo.Length > 0)
            {
                //系统状态 1-错误
                AppInterfaceData.apiStatus = 1;
                //系统状态 1-错误
                AppInterfaceData.info = errInfo;
            }
            AppInterfaceData.data = oStoreList;
        }

        /// <summary>
        /// 微信申领奖品
        /// </summary>
        /// <param name="AppInterfaceData">接口参数 out</param>
        /// <param name="AppHtml5InterfaceData">传入参数</param>
        /// <param name="condition">提交数据</param>
        public static void WeChatSubmitPrizeOwner(out CrmAppInterface AppInterfaceData, WeChatSubmitPrizeOwnerInfo condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            //错误信息
            string errInfo = string.Empty;
            //错误日志
            string strErrLog = string.Empty;
            //App接口出参
            AppInterfaceData = new CrmAppInterface();
            //系统错误锁
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            // Records the winner's name, identity card number and phone number against a prize. It
            // first proves the prize number matches the signStr issued with it and that the prize
            // belongs to the calling member.
            int iVipId = 0;
            string unionid = string.Empty;
            string openid = string.Empty;
            int publicid = 0;

            //DB连接组件 SQL命令对象
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand command = conn.CreateCommand();
            System.Data.Common.DbDataReader oReader = null;
            StringBuilder strSQL = new StringBuilder();
            try
            {
                // Checked before the database is opened. The decoded text must be longer than the
                // 16-character time and random prefix, and what follows it must equal
                // condition.prizeBillId as text; a decoded string ending in 5021 after offset 16
                // passes only for prizeBillId 5021.
                string strParams = CrmEnCryptUtils.DecCDNR(condition.signStr);
                if (strParams.Length < 17)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = "验签字符非法！";
                    return;
                }

                // The comparison is by text, so leading zeros or spaces after the prefix fail
                // against the int's ToString.
                if (condition.prizeBillId.ToString() != strParams.Substring(16))
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = "单据验签失败！";
                    return;
                }

                //数据库连接          
                try
                {
                    conn.Open();

                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString();
                    }
                    else
                    {
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitPrizeOwner:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErrLog + "\r\n");
                    return;
                }
                try
                {
                    //获取会员信息
                    WeChatMemberCardInfo vipInfo = null;
                    // The session member found here must match the prize owner below.
                    PromProc.FindVipBaseInformation(out AppInterfaceData, out vipInfo, AppHtml5InterfaceData, command);

                    if (AppInterfaceData.apiStatus > 0)
                    {
                        return;
                    }
                    // iVipId keeps the member id, although the owner comparison below reads
                    // vipInfo.vipId directly.
                    iVipId = vipInfo.vipId;

                    int vipID = 0;

                    strSQL.Length = 0;
                    command.Parameters.Clear();
                    // vipID stays 0 when the prize number has no row, so the check below refuses
                    // it unless the member's own id is also 0.
                    strSQL.Append(" select JYBH,JC,HYID from MOBILE_LPFFZX_HY_MX WHERE JYBH =").Append(condition.prizeBillId);
                    command.CommandText = strSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                    oReader = command.ExecuteReader();
                    if (oReader.Read())
                    {
                        vipID = DbUtils.GetInt(oReader, 2);
                    }
                    oReader.Close();

                    // Refuses a prize whose HYID is not the calling member's id.
                    if (vipID != vipInfo.vipId)
                    {
                        errInfo = "奖品不属于当前会员";
                        //系统状态 1-错误
                        AppInterfaceData.apiStatus = 1;
                        //系统状态 1-错误
                        AppInterfaceData.info = errInfo;
                        return;
                    }

                    // Parameters are cleared before the update so nothing from the owner query
                    // stays on the command.
                    command.Parameters.Clear();
                    strSQL.Length = 0;
                    strSQL.Append("update MOBILE_LPFFZX_HY_MXITEM set");
                    DbUtils.SpellSqlParameter(conn, strSQL, " ", "GK_NAME", "=");
                    strSQL.Append(",GK_SFZBH=");
                    DbUtils.SpellSqlParameter(conn, strSQL, "", "GK_SFZBH", "");
                    strSQL.Append(",GK_SJHM=");
                    DbUtils.SpellSqlParameter(conn, strSQL, "", "GK_SJHM", "");
                    strSQL.Append(" WHERE JYBH=").Append(condition.prizeBillId);
                    command.CommandText = strSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + command.CommandText + "\r\n");
                    // Name, identity card number and phone are bound as parameters with lengths
                    // 30, 50 and 50; the card number and phone become empty strings when null.
                    DbUtils.AddStrInputParameterAndValue(command, 30, "GK_NAME"
                        , condition.name, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    DbUtils.AddStrInputParameterAndValue(command, 50, "GK_SFZBH"
                        , condition.idCard ?? string.Empty, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);
                    DbUtils.AddStrInputParameterAndValue(command, 50, "GK_SJHM"
                        , condition.mphone ?? string.Empty, CrmAppServerPlatform.Config.DbCharSetIsNotChinese);

                    // The number of updated rows is not inspected; success is reported as long as
                    // no exception occurs.
                    command.ExecuteNonQuery();

                }
                catch (Exception ex)
                {
                    errInfo = "微信服务处理出错";
                    if (ex is MyDbException)
                    {
                        strErrLog = errInfo + " " + ex.ToString() + "\r\n" + (ex as MyDbException).Sql;
                    }
                    else
                    {
                        strErrLog = errInfo + " " + ex.ToString() + " " + command.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatSubmitPrizeOwner:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + DateTime.Now.ToString() + "\r\n" + strErrLog + "\r\n");
                }

            }
            finally
            {
                conn.Close();
            }
            // No data is assigned on this path; success is shown only by apiStatus staying at its
            // value from the member lookup.
            if (errInfo.Length > 0)
            {
                //系统状态 1-错误
                AppInterfaceData.apiStatus = 1;
                //系统状态 1-错误
                AppInterfaceData.info = errInfo;
            }
        }
    }
}
