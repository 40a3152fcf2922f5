/*
 * Turns a member's receipts into counts earned under a sale-game rule, using a DbCommand and
 * connection supplied by the caller. Each receipt id in saleList is looked up first in HYK_XFJL
 * and then, if no row comes back, in HYXFJL. The table that answered also decides which line table
 * gets summed. With ruleType 0 or 1 each receipt is scored on its own; with 2 or 3 the amounts of
 * all receipts are pooled first. Results go into a new WeChatSaleCountDetail passed out to the
 * caller and into each saleList entry's totalCount. Every query closes its reader and clears the
 * command's parameters, so one command can run the statements in sequence.
 */
using BravaLia.Crm.AppRule;
using BravaLia.Pub;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace BravaLia.Crm.AppServer
{
    public partial class PromProc
    {
        /// <summary>
        /// 计算一笔有效完整计数数据
        /// </summary>
        public static bool calcSaleGameValidCount(out string msg, DbCommand cmd, DbConnection conn, ref List<WeChatSetSaleGameSaleList> saleList, int ruleType, out WeChatSaleCountDetail SaleDetailList, int billId, string unionId,
            WeChatSellGameRule SellGameRule)
        {
            // Scores receipts by their line amounts. For each rule item in SellGameRule.countList
            // it sums XSJE over the receipt's lines, either once per category limit or over all
            // lines, and turns that sum into counts. msg is only ever set to empty here, so the
            // method returns true unless a query throws. Callers read the outcome from
            // SaleDetailList and saleList.
            msg = string.Empty;
            StringBuilder sbSQL = new StringBuilder();
            DbDataReader reader = null;
            // SaleDetailList starts empty on each call, so its totals cover only this call's
            // receipts and rule items.
            SaleDetailList = new WeChatSaleCountDetail();
            int billFrom = 0;   //0初始，1第一张表，2第二张表，且后面还需要根据此值来分别进行第二步的执行
            List<BravaLia.Crm.AppRule.WeChatSellGameGZItem_CSXZ> tempGzItemList = new List<BravaLia.Crm.AppRule.WeChatSellGameGZItem_CSXZ>();
            // tempGzItemList ends up as the same list object as SellGameRule.countList. The pooled
            // branch below reads countList directly and sees the same items.
            tempGzItemList = SellGameRule.countList;
            // Every branch below adds to detailItem, so the list is created here if the new object
            // left it null.
            if (SaleDetailList.detailItem == null)
            {
                SaleDetailList.detailItem = new List<WeChatSaleCountDetailItem>();
            }

            #region 累计有效销售额
            // Per-receipt scoring. Each receipt is tested against every rule item separately.
            // Counts earned under each rule item add both to the overall total and to that
            // receipt's own total.
            if (ruleType == 0 || ruleType == 1)
            {
                for (int i = 0; i < saleList.Count; i++)
                {
                    int serverBillId = saleList[i].serverBillId;
                    int totalCount = 0; //保存得到的一笔单据所得到的标准张数
                    double validTotalMoney = 0; //保存符合限定的有效金额
                    double totalMoney = 0;//保存小票金额
                    // billFrom and the receipt's totalCount are reset for each receipt. A receipt
                    // missing from both header tables therefore stays at 0 and is skipped.
                    billFrom = 0;
                    saleList[i].totalCount = 0;
                    sbSQL.Length = 0;
                    // The header amount JE becomes totalMoney. It is copied onto each detail item
                    // but takes no part in the count. The id is appended as an integer, so this
                    // query binds no parameters.
                    sbSQL.Append(" select JE from HYK_XFJL where XFJLID=").Append(serverBillId);
                    cmd.CommandText = sbSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        billFrom = 1;
                        totalMoney = DbUtils.GetDouble(reader, 0);
                    }
                    // The reader is closed before the same command executes the next statement.
                    reader.Close();
                    // Clearing the parameters here keeps earlier bindings from reaching the next
                    // statement built on this command.
                    cmd.Parameters.Clear();

                    // HYXFJL is queried only when HYK_XFJL had no row for the id. A hit there sets
                    // billFrom to 2.
                    if (billFrom != 1)
                    {
                        sbSQL.Length = 0;
                        sbSQL.Append(" select JE from HYXFJL where XFJLID=").Append(serverBillId);
                        cmd.CommandText = sbSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        reader = cmd.ExecuteReader();
                        if (reader.Read())
                        {
                            billFrom = 2;
                            totalMoney = DbUtils.GetDouble(reader, 0);
                        }
                        reader.Close();
                        cmd.Parameters.Clear();
                    }

                    // A receipt found in neither table earns nothing and gets no detail items.
                    if (billFrom == 1 || billFrom == 2)
                    {
                        // validTotalMoney and totalCount restart for each rule item, so each rule
                        // item is judged only on its own sum for this receipt.
                        for (int j = 0; j < tempGzItemList.Count; j++)
                        {
                            validTotalMoney = 0;
                            totalCount = 0;
                            //SaleDetailList.detailItem内为对象集合，对象集合内可以有多个单据的销售记录信息，就是说一个人一次累计销售限额的相关信息可以在这里面添加多条
                            if (tempGzItemList[j].LimitItem != null)
                            {
                                // With category limits, one query runs per limit. The limit sums
                                // are added together into validTotalMoney, so the threshold is
                                // tested on their combined amount.
                                for (int k = 0; k < tempGzItemList[j].LimitItem.Count; k++)
                                {
                                    //计算符合限定的单品金额
                                    sbSQL.Length = 0;
                                    // The line table matches the header table that held the
                                    // receipt: HYK_XFJL_SP goes with HYK_XFJL, and HYXFJL_SP goes
                                    // with HYXFJL.
                                    if (billFrom == 1)
                                    {
                                        sbSQL.Append(" select sum(A.XSJE) from HYK_XFJL_SP A,SHSPXX B,SHSPFL C where A.SHSPID=B.SHSPID and B.SHSPFLID=C.SHSPFLID");
                                    }
                                    else if (billFrom == 2)
                                    {
                                        sbSQL.Append(" select sum(A.XSJE) from HYXFJL_SP A,SHSPXX B,SHSPFL C where A.SHSPID=B.SHSPID and B.SHSPFLID=C.SHSPFLID");
                                    }

                                    sbSQL.Append(" and A.XFJLID=").Append(serverBillId);
                                    // The parenthesised condition joins the category-code prefix
                                    // test with the SHDM equality. Its placeholders come from
                                    // DbUtils.SpellSqlParameter and are bound by the same names
                                    // further down.
                                    sbSQL.Append(" and (C.SPFLDM like ");
                                    DbUtils.SpellSqlParameter(conn, sbSQL, "", "SPFLDM", "");
                                    sbSQL.Append(" and C.SHDM=");
                                    DbUtils.SpellSqlParameter(conn, sbSQL, "", "SHDM", "");
                                    sbSQL.Append(")");
                                    cmd.CommandText = sbSQL.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    // Appending % turns the LIKE into a prefix match, so code 01
                                    // also matches 0101 and 0102. A null categoryCode yields just
                                    // %, which matches every code.
                                    AddStringParameter(cmd, "SPFLDM", tempGzItemList[j].LimitItem[k].categoryCode + "%");
                                    AddStringParameter(cmd, "SHDM", tempGzItemList[j].LimitItem[k].componyCode);
                                    reader = cmd.ExecuteReader();
                                    // sum() with no GROUP BY returns exactly one row even when no
                                    // line matches. So this loop adds one detail item per query.
                                    while (reader.Read())
                                    {
                                        //根据情况进行值添加，达到或超过一定值，则肯定完成一次任务，保存该笔信息到明细，用于后期一个人的参与活动总张数计算
                                        WeChatSaleCountDetailItem temp_SaleDetailItem = new WeChatSaleCountDetailItem();
                                        // The item joins the list before its fields are set. It is
                                        // the same object, so the list sees the values assigned
                                        // below.
                                        SaleDetailList.detailItem.Add(temp_SaleDetailItem);
                                        temp_SaleDetailItem.billId = billId;
                                        temp_SaleDetailItem.unionId = unionId;
                                        temp_SaleDetailItem.totalMoney = totalMoney;
                                        temp_SaleDetailItem.categoryId = tempGzItemList[j].LimitItem[k].categoryId;
                                        temp_SaleDetailItem.serverBillId = serverBillId;
                                        temp_SaleDetailItem.validMoney = DbUtils.GetDouble(reader, 0);
                                        // inx ties the item to its rule item. The share loop after
                                        // the threshold test finds items by serverBillId together
                                        // with inx.
                                        temp_SaleDetailItem.inx = tempGzItemList[j].inx;

                                        //添加总的
                                        validTotalMoney = validTotalMoney + DbUtils.GetDouble(reader, 0);
                                    }
                                    reader.Close();
                                    cmd.Parameters.Clear();
                                }
                            }
                            else
                            {
                                //计算符合限定的单品金额
                                sbSQL.Length = 0;
                                if (billFrom == 1)
                                {
                                    sbSQL.Append(" select sum(A.XSJE) from HYK_XFJL_SP A,SHSPXX B,SHSPFL C where A.SHSPID=B.SHSPID and B.SHSPFLID=C.SHSPFLID");
                                }
                                else if (billFrom == 2)
                                {
                                    sbSQL.Append(" select sum(A.XSJE) from HYXFJL_SP A,SHSPXX B,SHSPFL C where A.SHSPID=B.SHSPID and B.SHSPFLID=C.SHSPFLID");
                                }

                                // No category filter is appended here. XSJE is summed over every
                                // line of the receipt that joins to SHSPXX and SHSPFL.
                                sbSQL.Append(" and A.XFJLID=").Append(serverBillId);
                                cmd.CommandText = sbSQL.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                reader = cmd.ExecuteReader();
                                while (reader.Read())
                                {
                                    //根据情况进行值添加，达到或超过一定值，则肯定完成一次任务，保存该笔信息到明细，用于后期一个人的参与活动总张数计算
                                    WeChatSaleCountDetailItem temp_SaleDetailItem = new WeChatSaleCountDetailItem();
                                    SaleDetailList.detailItem.Add(temp_SaleDetailItem);
                                    temp_SaleDetailItem.billId = billId;
                                    temp_SaleDetailItem.unionId = unionId;
                                    temp_SaleDetailItem.totalMoney = totalMoney;
                                    // A categoryId of -1 marks an item that covers the whole
                                    // receipt rather than one category.
                                    temp_SaleDetailItem.categoryId = -1;
                                    temp_SaleDetailItem.serverBillId = serverBillId;
                                    temp_SaleDetailItem.validMoney = DbUtils.GetDouble(reader, 0);
                                    temp_SaleDetailItem.inx = tempGzItemList[j].inx;

                                    //添加总的
                                    validTotalMoney = validTotalMoney + DbUtils.GetDouble(reader, 0);
                                }
                                reader.Close();
                                cmd.Parameters.Clear();
                            }

                            // Below moneyBase the rule item earns nothing for this receipt. Its
                            // detail items still get totalCount 0 from the loop further down.
                            if (validTotalMoney >= tempGzItemList[j].moneyBase)
                            {
                                //判断标准并计算应得到的张数
                                totalCount = Convert.ToInt32(Math.Floor(validTotalMoney / tempGzItemList[j].moneyBase * tempGzItemList[j].counts));
                                //给总的赋值
                                SaleDetailList.totalCount = SaleDetailList.totalCount + totalCount;
                                // The receipt's entry was zeroed at the top of this iteration.
                                // Here it accumulates counts across all rule items.
                                saleList[i].totalCount = saleList[i].totalCount + totalCount;
                            }
                            if (SaleDetailList != null)
                            {
                                if (SaleDetailList.detailItem != null)
                                {
                                    // Spreads the rule item's counts over this receipt's items for
                                    // that rule item, in proportion to validMoney. Limit sums of
                                    // 120 and 80 with totalCount 4 give shares of 2.4 and 1.6.
                                    // Matching on serverBillId and inx leaves the items of earlier
                                    // receipts and other rule items unchanged.
                                    for (int inx = 0; inx < SaleDetailList.detailItem.Count; inx++)
                                    {
                                        if (SaleDetailList.detailItem[inx].serverBillId == saleList[i].serverBillId && SaleDetailList.detailItem[inx].inx == tempGzItemList[j].inx)
                                        {
                                            SaleDetailList.detailItem[inx].totalCount = totalCount;
                                            SaleDetailList.detailItem[inx].totalValidMoney = validTotalMoney;
                                            // A zero sum would mean dividing by zero, so those
                                            // items get count 0 instead.
                                            if (validTotalMoney != 0)
                                                SaleDetailList.detailItem[inx].count = Math.Round(SaleDetailList.detailItem[inx].validMoney / validTotalMoney * totalCount, 4);
                                            else
                                                SaleDetailList.detailItem[inx].count = 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            #region    //汇总消费有效销售额
            // Pooled scoring. Detail items are first collected for every receipt. Each rule item
            // is then scored on the sum of its items across all receipts.
            if (ruleType == 2 || ruleType == 3)
            {
                // Both values are declared once for the whole branch. totalMoney is overwritten
                // only when a header row is found, and it is used only in that case.
                int totalCount = 0; //保存得到的一笔单据所得到的标准张数
                double totalMoney = 0;//保存小票金额

                for (int i = 0; i < saleList.Count; i++)
                {
                    int serverBillId = saleList[i].serverBillId;
                    billFrom = 0;
                    // Each receipt's totalCount is zeroed here and rebuilt from its items' shares
                    // after all receipts have been read.
                    saleList[i].totalCount = 0;
                    sbSQL.Length = 0;
                    sbSQL.Append(" select JE from HYK_XFJL where XFJLID=").Append(serverBillId);
                    cmd.CommandText = sbSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        billFrom = 1;
                        totalMoney = DbUtils.GetDouble(reader, 0);
                    }
                    reader.Close();
                    cmd.Parameters.Clear();

                    if (billFrom != 1)
                    {
                        sbSQL.Length = 0;
                        sbSQL.Append(" select JE from HYXFJL where XFJLID=").Append(serverBillId);
                        cmd.CommandText = sbSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        reader = cmd.ExecuteReader();
                        if (reader.Read())
                        {
                            billFrom = 2;
                            totalMoney = DbUtils.GetDouble(reader, 0);
                        }
                        reader.Close();
                        cmd.Parameters.Clear();
                    }

                    if (billFrom == 1 || billFrom == 2)
                    {
                        for (int j = 0; j < tempGzItemList.Count; j++)
                        {
                            //保存累计限定值相关信息集合，当然此集合内的所有单品金额均是符合要求的（=such as 图书>100/1=）
                            if (tempGzItemList[j].LimitItem != null)
                            {
                                // These are the same per-limit queries as in the per-receipt
                                // branch. No running sum is kept here, because amounts are
                                // totalled later from the detail items.
                                for (int k = 0; k < tempGzItemList[j].LimitItem.Count; k++)
                                {
                                    sbSQL.Length = 0;
                                    if (billFrom == 1)
                                    {
                                        sbSQL.Append(" select sum(A.XSJE) from HYK_XFJL_SP A,SHSPXX B,SHSPFL C where A.SHSPID=B.SHSPID and B.SHSPFLID=C.SHSPFLID");
                                    }
                                    else if (billFrom == 2)
                                    {
                                        sbSQL.Append(" select sum(A.XSJE) from HYXFJL_SP A,SHSPXX B,SHSPFL C where A.SHSPID=B.SHSPID and B.SHSPFLID=C.SHSPFLID");
                                    }
                                    sbSQL.Append(" and A.XFJLID=").Append(serverBillId);
                                    sbSQL.Append(" and (C.SPFLDM like ");
                                    DbUtils.SpellSqlParameter(conn, sbSQL, "", "SPFLDM", "");
                                    sbSQL.Append(" and C.SHDM=");
                                    DbUtils.SpellSqlParameter(conn, sbSQL, "", "SHDM", "");
                                    sbSQL.Append(")");
                                    cmd.CommandText = sbSQL.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    AddStringParameter(cmd, "SPFLDM", tempGzItemList[j].LimitItem[k].categoryCode + "%");
                                    AddStringParameter(cmd, "SHDM", tempGzItemList[j].LimitItem[k].componyCode);
                                    reader = cmd.ExecuteReader();
                                    while (reader.Read())
                                    {
                                        //根据情况进行值添加，达到或超过一定值，则肯定完成一次任务，保存该笔信息到明细，用于后期一个人的参与活动总张数计算
                                        WeChatSaleCountDetailItem temp_SaleDetailItem = new WeChatSaleCountDetailItem();
                                        SaleDetailList.detailItem.Add(temp_SaleDetailItem);
                                        temp_SaleDetailItem.billId = billId;
                                        temp_SaleDetailItem.unionId = unionId;
                                        temp_SaleDetailItem.totalMoney = totalMoney;
                                        temp_SaleDetailItem.categoryId = tempGzItemList[j].LimitItem[k].categoryId;
                                        temp_SaleDetailItem.serverBillId = serverBillId;
                                        temp_SaleDetailItem.validMoney = DbUtils.GetDouble(reader, 0);
                                        temp_SaleDetailItem.inx = tempGzItemList[j].inx;
                                    }
                                    reader.Close();
                                    cmd.Parameters.Clear();
                                }
                            }
                            else //没有商品限定
                            {
                                //计算符合限定的单品金额
                                sbSQL.Length = 0;
                                if (billFrom == 1)
                                {
                                    // Without limits the item holds the sum over all joined lines
                                    // of the receipt, tagged with categoryId -1.
                                    sbSQL.Append(" select sum(A.XSJE) from HYK_XFJL_SP A,SHSPXX B,SHSPFL C where A.SHSPID=B.SHSPID and B.SHSPFLID=C.SHSPFLID");
                                }
                                else if (billFrom == 2)
                                {
                                    sbSQL.Append(" select sum(A.XSJE) from HYXFJL_SP A,SHSPXX B,SHSPFL C where A.SHSPID=B.SHSPID and B.SHSPFLID=C.SHSPFLID");
                                }

                                sbSQL.Append(" and A.XFJLID=").Append(serverBillId);
                                cmd.CommandText = sbSQL.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                reader = cmd.ExecuteReader();
                                while (reader.Read())
                                {
                                    //根据情况进行值添加，达到或超过一定值，则肯定完成一次任务，保存该笔信息到明细，用于后期一个人的参与活动总张数计算
                                    WeChatSaleCountDetailItem temp_SaleDetailItem = new WeChatSaleCountDetailItem();
                                    SaleDetailList.detailItem.Add(temp_SaleDetailItem);
                                    temp_SaleDetailItem.billId = billId;
                                    temp_SaleDetailItem.unionId = unionId;
                                    temp_SaleDetailItem.totalMoney = totalMoney;
                                    temp_SaleDetailItem.categoryId = -1;
                                    temp_SaleDetailItem.serverBillId = serverBillId;
                                    temp_SaleDetailItem.validMoney = DbUtils.GetDouble(reader, 0);
                                    temp_SaleDetailItem.inx = tempGzItemList[j].inx;
                                }
                                reader.Close();
                                cmd.Parameters.Clear();
                            }
                        }
                    }
                }

                // inxTotalMoney holds the pooled amount for one rule item at a time.
                double inxTotalMoney = 0;
                //为后面 按照消费销售值（热点）计算赋值
                if (SaleDetailList.detailItem != null)
                {
                    //消费销售值（根据配置文件中的条件序列来计算）
                    for (int i = 0; i < SellGameRule.countList.Count; i++)
                    {
                        // Rule items are handled in turn. A rule item's items are those whose inx
                        // equals its inx, whichever receipt they came from.
                        inxTotalMoney = 0;
                        totalCount = 0;
                        //根据规则列表计算规则范畴内的累计金额
                        for (int j = 0; j < SaleDetailList.detailItem.Count; j++)
                        {
                            //判断序列关系
                            if (SaleDetailList.detailItem[j].inx == SellGameRule.countList[i].inx)
                            {
                                // For example, items of 200 and 150 under one inx pool to 350.
                                inxTotalMoney = inxTotalMoney + SaleDetailList.detailItem[j].validMoney;
                            }
                        }
                        //判断标准并计算应得到的张数
                        if (inxTotalMoney >= SellGameRule.countList[i].moneyBase)
                        {
                            // The summed path multiplies the ratio by counts before flooring, as the
                            // per-receipt path does. With a total of 350, moneyBase 100 and counts 1 this gives 3.
                            totalCount = Convert.ToInt32(Math.Floor(inxTotalMoney / SellGameRule.countList[i].moneyBase * SellGameRule.countList[i].counts));
                            //给总的赋值
                            SaleDetailList.totalCount = SaleDetailList.totalCount + totalCount;
                        }
                        //为后面详细数据制造条件
                        for (int j = 0; j < SaleDetailList.detailItem.Count; j++)
                        {
                            //判断序列关系
                            if (SaleDetailList.detailItem[j].inx == SellGameRule.countList[i].inx)
                            {
                                // Every item under this inx gets the pooled totalCount and total,
                                // plus a share by its validMoney. With 200 and 150 of 350 and 3
                                // counts, the shares round to 1.7143 and 1.2857 at four places.
                                SaleDetailList.detailItem[j].totalCount = totalCount;
                                SaleDetailList.detailItem[j].totalValidMoney = inxTotalMoney;
                                // Below moneyBase totalCount stays 0, so the shares are 0 as well.
                                // Only a pool of exactly zero takes the explicit 0 branch.
                                if (inxTotalMoney != 0)
                                    SaleDetailList.detailItem[j].count = Math.Round(SaleDetailList.detailItem[j].validMoney / inxTotalMoney * totalCount, 4);
                                else
                                    SaleDetailList.detailItem[j].count = 0;

                            }
                        }
                    }

                    //给前台数据集合赋值
                    for (int i = 0; i < saleList.Count; i++)
                    {
                        // A receipt's totalCount becomes the sum of its items' rounded shares over
                        // all rule items. It can therefore hold fractions, while
                        // SaleDetailList.totalCount sums whole counts.
                        for (int j = 0; j < SaleDetailList.detailItem.Count; j++)
                        {
                            if (SaleDetailList.detailItem[j].serverBillId == saleList[i].serverBillId)
                            {
                                // Entries were zeroed while reading receipts, so this addition
                                // starts from 0 for each receipt.
                                saleList[i].totalCount = saleList[i].totalCount + SaleDetailList.detailItem[j].count;
                            }
                        }
                    }
                }
            }
            #endregion

            // Returns true whenever msg is still empty at the end.
            return msg.Length == 0;
        }
        /// <summary>
        /// 计算销售数量
        /// </summary>
        public static bool calcSaleGameValidCount2(out string msg, DbCommand cmd, DbConnection conn, ref List<WeChatSetSaleGameSaleList> saleList, int ruleType, out WeChatSaleCountDetail SaleDetailList, int billId, string unionId,
            WeChatSellGameRule SellGameRule, DateTime serverTime)
        {
            // Scores receipts by their header amount JE instead of by line sums. A receipt counts
            // only if its XFSJ falls within the rule's date window or on serverTime's day. Only
            // the first rule item of countList is applied. Per-receipt mode keeps one item per
            // qualifying receipt; pooled mode sums the receipts and spreads the counts over them.
            // msg is only set to empty here.
            msg = string.Empty;
            StringBuilder sbSQL = new StringBuilder();
            DbDataReader reader = null;
            SaleDetailList = new WeChatSaleCountDetail();
            int billFrom = 0;   //0初始，1第一张表，2第二张表,标识具体消费是来源于哪张表
            List<BravaLia.Crm.AppRule.WeChatSellGameGZItem_CSXZ> tempGzItemList = new List<BravaLia.Crm.AppRule.WeChatSellGameGZItem_CSXZ>();
            // As in the other method, tempGzItemList is SellGameRule.countList itself. Both
            // branches check it for null and emptiness before reading it.
            tempGzItemList = SellGameRule.countList;
            if (SaleDetailList.detailItem == null)
            {
                SaleDetailList.detailItem = new List<WeChatSaleCountDetailItem>();
            }

            #region 累计有效销售额
            // Per-receipt mode. Each receipt that passes the date test and reaches moneyBase earns
            // its counts alone.
            if (ruleType == 0 || ruleType == 1)
            {
                for (int i = 0; i < saleList.Count; i++)
                {
                    int serverBillId = saleList[i].serverBillId;

                    /*不管消费是否在规则范围都判断一次以确保“有销售记录“这一条件*/
                    int totalCount = 0; //保存得到的一笔单据所得到的标准张数
                    double moneyBase = 0;     //限定值
                    double totalMoney = 0;     //小票金额
                    billFrom = 0;

                    // Reset so that a receipt which fails any test below reports 0.
                    saleList[i].totalCount = 0;

                    //判断具体消费是来源于哪张表，并取得小票金额
                    {
                        sbSQL.Length = 0;
                        sbSQL.Append(" select JE from HYK_XFJL where XFJLID=").Append(serverBillId);
                        // Only ruleType 0 or 1 reach this branch. Type 0 gets the date-range test
                        // and type 1 the same-day test.
                        if (ruleType == 0 || ruleType == 2)
                        {
                            sbSQL.Append(" and XFSJ>=");
                            DbUtils.SpellSqlParameter(conn, sbSQL, "", "KSRQ", "");
                            sbSQL.Append(" and XFSJ<");
                            DbUtils.SpellSqlParameter(conn, sbSQL, "", "JSRQ", "");
                        }
                        else if (ruleType == 1 || ruleType == 3)
                        {
                            // trunc(XFSJ) is compared with the RQ value, which is bound as
                            // serverTime.Date below.
                            sbSQL.Append(" and trunc(XFSJ)=");
                            DbUtils.SpellSqlParameter(conn, sbSQL, "", "RQ", "");
                        }

                        // The parameters are bound after CommandText is set. Their names must
                        // match those passed to DbUtils.SpellSqlParameter.
                        cmd.CommandText = sbSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        if (ruleType == 0 || ruleType == 2)
                        {
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "KSRQ", SellGameRule.beginDate.Date);
                            // The range runs from the start of beginDate to the start of the day
                            // after endDate, so receipts late on the last day still match. With
                            // beginDate on the 1st and endDate on the 10th, XFSJ from the 1st
                            // 00:00 up to, but not including, the 11th 00:00 is accepted.
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", SellGameRule.endDate.Date.AddDays(1));
                        }
                        else if (ruleType == 1 || ruleType == 3)
                        {
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                        }

                        reader = cmd.ExecuteReader();
                        // A receipt outside the window returns no row and counts as not found, so
                        // HYXFJL is tried next with the same filter.
                        if (reader.Read())
                        {
                            billFrom = 1;
                            totalMoney = DbUtils.GetDouble(reader, 0);
                        }
                        reader.Close();
                        cmd.Parameters.Clear();

                        if (billFrom != 1)
                        {
                            sbSQL.Length = 0;
                            sbSQL.Append(" select JE from HYXFJL where XFJLID=").Append(serverBillId);
                            if (ruleType == 0 || ruleType == 2)
                            {
                                sbSQL.Append(" and XFSJ>=");
                                DbUtils.SpellSqlParameter(conn, sbSQL, "", "KSRQ", "");
                                sbSQL.Append(" and XFSJ<");
                                DbUtils.SpellSqlParameter(conn, sbSQL, "", "JSRQ", "");
                            }
                            else if (ruleType == 1 || ruleType == 3)
                            {
                                sbSQL.Append(" and trunc(XFSJ)=");
                                DbUtils.SpellSqlParameter(conn, sbSQL, "", "RQ", "");
                            }

                            cmd.CommandText = sbSQL.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            if (ruleType == 0 || ruleType == 2)
                            {
                                DbUtils.AddDatetimeInputParameterAndValue(cmd, "KSRQ", SellGameRule.beginDate.Date);
                                DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", SellGameRule.endDate.Date.AddDays(1));
                            }
                            else if (ruleType == 1 || ruleType == 3)
                            {
                                DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                            }
                            reader = cmd.ExecuteReader();
                            if (reader.Read())
                            {
                                billFrom = 2;
                                totalMoney = DbUtils.GetDouble(reader, 0);
                            }
                            reader.Close();
                            cmd.Parameters.Clear();
                        }
                    }


                    // A receipt is scored only if it was found, its JE is positive, and at least
                    // one rule item exists. A null or empty countList skips scoring without
                    // setting msg.
                    if ((billFrom == 1 || billFrom == 2) && totalMoney > 0 && tempGzItemList != null && tempGzItemList.Count > 0)
                    {
                        //获取限定值
                        moneyBase = tempGzItemList[0].moneyBase;
                        //判断标准并赋值，只取第一条规则计算应得到的张数
                        if (totalMoney >= moneyBase)
                        {
                            // Only the first rule item is used. Later items in countList play no
                            // part in this method.
                            WeChatSellGameGZItem_CSXZ tempGzItem = tempGzItemList[0];
                            // Flooring happens before multiplying by counts, unlike the line-based
                            // method. 350 with moneyBase 100 and counts 2 gives 3 * 2 = 6, where
                            // that method gives 7. A moneyBase of 0 with a positive amount makes
                            // the ratio infinite, and Convert.ToInt32 throws OverflowException.
                            totalCount = Convert.ToInt32(Math.Floor(totalMoney / moneyBase)) * tempGzItem.counts;

                            // The whole receipt amount serves as both validMoney and
                            // totalValidMoney. count equals totalCount because this item is the
                            // receipt's only share.
                            WeChatSaleCountDetailItem temp_SaleDetailItem = new WeChatSaleCountDetailItem();
                            temp_SaleDetailItem.billId = billId;
                            temp_SaleDetailItem.unionId = unionId;
                            temp_SaleDetailItem.totalMoney = totalMoney;
                            temp_SaleDetailItem.categoryId = -1;
                            temp_SaleDetailItem.serverBillId = serverBillId;
                            temp_SaleDetailItem.validMoney = totalMoney;
                            temp_SaleDetailItem.inx = tempGzItem.inx;
                            temp_SaleDetailItem.totalCount = totalCount;
                            temp_SaleDetailItem.totalValidMoney = totalMoney;
                            temp_SaleDetailItem.count = totalCount;

                            SaleDetailList.detailItem.Add(temp_SaleDetailItem);
                            // For this receipt, only items under the first rule item's inx are
                            // kept. Items of other receipts are not touched.
                            SaleDetailList.detailItem.RemoveAll(o => o.serverBillId == serverBillId && o.inx != tempGzItem.inx);

                            //给总的赋值
                            SaleDetailList.totalCount = SaleDetailList.totalCount + totalCount;
                            saleList[i].totalCount = saleList[i].totalCount + totalCount;
                        }
                    }
                }
            }
            #endregion

            #region    //汇总消费有效销售额
            // Pooled mode. Each qualifying receipt gets one item tagged inx -1, and the first rule
            // item is applied once to the sum of all their JE amounts.
            if (ruleType == 2 || ruleType == 3)
            {
                double inxTotalMoney = 0;  //所有小票累计金额
                double totalMoney = 0;     //小票金额
                double moneyBase = 0;      //限定值
                int totalCount = 0; //保存得到的一笔单据所得到的标准张数
                int serverBillId = 0;       //服务器当前处理的消费编号
                billFrom = 0;

                for (int i = 0; i < saleList.Count; i++)
                {
                    serverBillId = saleList[i].serverBillId;
                    // Reset for each receipt, so every receipt starts from 0 before its header
                    // lookup.
                    totalMoney = 0;
                    saleList[i].totalCount = 0;
                    billFrom = 0;

                    //判断具体消费是来源于哪张表
                    sbSQL.Length = 0;
                    sbSQL.Append(" select JE from HYK_XFJL where XFJLID=").Append(serverBillId);
                    // Only ruleType 2 or 3 reach this branch. Type 2 gets the date range and type
                    // 3 the serverTime day.
                    if (ruleType == 0 || ruleType == 2)
                    {
                        sbSQL.Append(" and XFSJ>=");
                        DbUtils.SpellSqlParameter(conn, sbSQL, "", "KSRQ", "");
                        sbSQL.Append(" and XFSJ<");
                        DbUtils.SpellSqlParameter(conn, sbSQL, "", "JSRQ", "");
                    }
                    else if (ruleType == 1 || ruleType == 3)
                    {
                        sbSQL.Append(" and trunc(XFSJ)=");
                        DbUtils.SpellSqlParameter(conn, sbSQL, "", "RQ", "");
                    }

                    cmd.CommandText = sbSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                    if (ruleType == 0 || ruleType == 2)
                    {
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "KSRQ", SellGameRule.beginDate.Date);
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", SellGameRule.endDate.Date.AddDays(1));
                    }
                    else if (ruleType == 1 || ruleType == 3)
                    {
                        DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                    }
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        billFrom = 1;
                        totalMoney = DbUtils.GetDouble(reader, 0);
                    }
                    reader.Close();
                    cmd.Parameters.Clear();

                    if (billFrom != 1)
                    {
                        sbSQL.Length = 0;
                        sbSQL.Append(" select JE from HYXFJL where XFJLID=").Append(serverBillId);
                        if (ruleType == 0 || ruleType == 2)
                        {
                            sbSQL.Append(" and XFSJ>=");
                            DbUtils.SpellSqlParameter(conn, sbSQL, "", "KSRQ", "");
                            sbSQL.Append(" and XFSJ<");
                            DbUtils.SpellSqlParameter(conn, sbSQL, "", "JSRQ", "");
                        }
                        else if (ruleType == 1 || ruleType == 3)
                        {
                            sbSQL.Append(" and trunc(XFSJ)=");
                            DbUtils.SpellSqlParameter(conn, sbSQL, "", "RQ", "");
                        }

                        cmd.CommandText = sbSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        if (ruleType == 0 || ruleType == 2)
                        {
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "KSRQ", SellGameRule.beginDate.Date);
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "JSRQ", SellGameRule.endDate.Date.AddDays(1));
                        }
                        else if (ruleType == 1 || ruleType == 3)
                        {
                            DbUtils.AddDatetimeInputParameterAndValue(cmd, "RQ", serverTime.Date);
                        }
                        reader = cmd.ExecuteReader();
                        if (reader.Read())
                        {
                            billFrom = 2;
                            totalMoney = DbUtils.GetDouble(reader, 0);
                        }
                        reader.Close();
                        cmd.Parameters.Clear();
                    }

                    // Receipts with a zero or negative JE get no item. This keeps inxTotalMoney
                    // positive whenever any item exists, which the share division below relies on.
                    if ((billFrom == 1 || billFrom == 2) && totalMoney > 0)
                    {
                        WeChatSaleCountDetailItem temp_SaleDetailItem = new WeChatSaleCountDetailItem();
                        SaleDetailList.detailItem.Add(temp_SaleDetailItem);
                        temp_SaleDetailItem.billId = billId;
                        temp_SaleDetailItem.unionId = unionId;
                        temp_SaleDetailItem.totalMoney = totalMoney;
                        temp_SaleDetailItem.categoryId = -1;
                        temp_SaleDetailItem.serverBillId = serverBillId;
                        temp_SaleDetailItem.validMoney = totalMoney;
                        temp_SaleDetailItem.totalValidMoney = totalMoney;
                        // inx -1 marks an item not yet tied to a rule item. It is replaced below
                        // only when the pool earns counts.
                        temp_SaleDetailItem.inx = -1;

                        //添加总的
                        inxTotalMoney = inxTotalMoney + totalMoney;
                    }
                }

                //为后面 按照消费销售值（热点）计算赋值
                if (SaleDetailList.detailItem != null && SaleDetailList.detailItem.Count > 0 && tempGzItemList != null && tempGzItemList.Count > 0)
                {
                    // As in per-receipt mode, only the first rule item supplies the threshold and
                    // the counts.
                    moneyBase = tempGzItemList[0].moneyBase;

                    //消费销售值（根据配置文件中的条件序列来计算）
                    if (inxTotalMoney >= moneyBase)
                    {
                        WeChatSellGameGZItem_CSXZ tempGzItem = tempGzItemList[0];
                        int inx = tempGzItem.inx;

                        // Receipts of 60 and 90 pool to 150. With moneyBase 100 and counts 1 this
                        // gives floor(1.5) * 1 = 1.
                        totalCount = Convert.ToInt32(Math.Floor(inxTotalMoney / moneyBase)) * tempGzItem.counts;
                        if (totalCount > 0)
                        {
                            for (int i = 0; i < SaleDetailList.detailItem.Count; i++)
                            {
                                SaleDetailList.detailItem[i].inx = inx;
                                SaleDetailList.detailItem[i].totalCount = totalCount;
                                // Shares follow each receipt's part of the pool: 60 and 90 of 150
                                // with 1 count give 0.4 and 0.6.
                                SaleDetailList.detailItem[i].count = Math.Round(SaleDetailList.detailItem[i].validMoney / inxTotalMoney * totalCount, 4);

                                serverBillId = SaleDetailList.detailItem[i].serverBillId;
                                // The share is assigned to the receipt's saleList entry, not added
                                // to it. If several entries share a serverBillId, only the first
                                // one found is set.
                                if (saleList.Any(o => o.serverBillId == serverBillId))
                                {
                                    WeChatSetSaleGameSaleList s = saleList.First(o => o.serverBillId == serverBillId);
                                    s.totalCount = SaleDetailList.detailItem[i].count;
                                }
                            }

                            //给总的赋值
                            SaleDetailList.totalCount = SaleDetailList.totalCount + totalCount;
                        }
                        else
                        {
                            // Items are cleared only when the threshold is met but counts yield 0.
                            // A pool below moneyBase keeps its items, still tagged inx -1.
                            SaleDetailList.detailItem.Clear();
                        }
                    }
                }
            }
            #endregion

            return msg.Length == 0;
        }

        /// <summary>
        /// Adds a named string parameter to cmd. A null value is bound as an empty string, so a
        /// null componyCode compares SHDM with an empty value.
        /// </summary>
        private static void AddStringParameter(DbCommand cmd, string name, string value)
        {
            DbParameter parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = DbType.String;
            parameter.Value = value ?? string.Empty;
            cmd.Parameters.Add(parameter);
        }
    }
}
