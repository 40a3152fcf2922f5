/*
 * Works out how many lucky-draw chances a member's purchases earn under a sale-game rule. It fills
 * a count-detail object and writes the earned counts back onto the bill list. For each bill it
 * asks the CRM business layer for the member's sale record, reusing one query object whose order
 * id and date range are rewritten for every bill. Rule types 0 and 1 score each bill on its own
 * against the tier list. Types 2 and 3 first add up all bills, then split the earned count back
 * across them in proportion to each bill's amount.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Text;

using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using BravaLia.Crm.AppServer;
using BravaLia.Crm.AppRule;





namespace BravaLia.Crm.AppServer
{
    public partial class PromProc
    {

        /// <summary>
        /// 计算消费抽奖次数
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="cmd"></param>
        /// <param name="conn"></param>
        /// <param name="saleList"></param>
        /// <param name="ruleType"></param>
        /// <param name="ruleCalcType"></param>
        /// <param name="SaleDetailList"></param>
        /// <param name="billId"></param>
        /// <param name="unionId"></param>
        /// <param name="SellGameRule"></param>
        /// <param name="serverTime"></param>
        /// <param name="vipId"></param>
        /// <returns></returns>
        public static bool calcSaleGameValidCount3(out string msg, DbCommand cmd, DbConnection conn, List<WeChatSetSaleGameSaleList> saleList, int ruleType, int ruleCalcType, out WeChatSaleCountDetail SaleDetailList, int billId, string unionId, WeChatSellGameRule SellGameRule, DateTime serverTime, int vipId)
        {
            // msg starts empty and is set non-empty only just before an early return, which the
            // final return depends on.
            msg = string.Empty;
            StringBuilder ids = new StringBuilder();
            SaleDetailList = new WeChatSaleCountDetail();
            List<WeChatSellGameGZItem_CSXZ> sellGameGzList = new List<WeChatSellGameGZItem_CSXZ>();
            // The freshly allocated list is replaced at once by the rule's tier list, and a null
            // SellGameRule throws here.
            sellGameGzList = SellGameRule.countList;
            // Makes sure the detail list exists before the Add calls below, however the
            // constructor leaves it.
            if (SaleDetailList.detailItem == null)
                SaleDetailList.detailItem = new List<WeChatSaleCountDetailItem>();
            ICrmBLL crmBLL = new ICrmBLL();
            Crm_GetSale_P saleParam = new Crm_GetSale_P();
            List<Crm_SaleRecordInfo> ListSaleRecord = null;
            string errorMsg = String.Empty;
            string blueStoreCode = string.Empty;
            string time_begin = string.Empty;
            string time_end = string.Empty;
            // One query object serves every lookup: vipId stays fixed, orderId and dates are
            // overwritten per bill, and store, POS and bill id stay blank.
            saleParam.vipId = vipId;
            saleParam.time_Begin = time_begin;
            saleParam.time_End = time_end;
            saleParam.storeCode = blueStoreCode;
            saleParam.posId = string.Empty;
            saleParam.billId = 0;
            // A ruleType outside 0 to 3 runs neither block and returns true with an empty detail
            // list.
            if (ruleType == 0 || ruleType == 1)//当天或单笔
            {
                #region 当天或单笔
                for (int i = 0; i < saleList.Count; i++)
                {
                    int tem_serverBillId = saleList[i].serverBillId;
                    double tempMaxBaseCjje = 0;
                    double zxfje = 0;
                    // contractId stays empty, so in the filters below a tier qualifies only when
                    // its hth is also empty.
                    string contractId = "";
                    time_begin = string.Empty;
                    time_end = string.Empty;
                    saleParam.orderId = tem_serverBillId;
                    // Inside this block ruleType is only 0 or 1, so type 1 queries from the
                    // server's date with no end, while type 0 takes the rule's begin and end
                    // dates.
                    if (ruleType == 1 || ruleType == 3)//单笔或分段
                    {
                        time_begin = serverTime.ToString("yyyy-MM-dd");
                    }
                    else
                    {
                        time_begin = SellGameRule.beginDate.ToString("yyyy-MM-dd");
                        time_end = SellGameRule.endDate.ToString("yyyy-MM-dd");
                    }
                    saleParam.time_Begin = time_begin;
                    saleParam.time_End = time_end;
                    bool flag = crmBLL.GetVipSaleRecords(saleParam, out ListSaleRecord, out errorMsg);
                    // A failed lookup is logged with the rule, bill and member ids, and the whole
                    // calculation stops with a generic message.
                    if (!flag)
                    {
                        if (string.IsNullOrEmpty(errorMsg))
                        {
                            errorMsg = "消费信息无法获取";
                        }
                        Log_BllProc.Info("消费抽奖计算抽奖次数-单笔", "calcSaleGameValidCount3", SellGameRule.billId, ruleType, tem_serverBillId, vipId, errorMsg);
                        msg = "存在无效的消费信息！";
                        return false;
                    }
                    // A successful lookup with no rows leaves zxfje at 0, so that bill earns
                    // nothing instead of failing as in the cumulative block.
                    if (ListSaleRecord.Count > 0)
                    {
                        zxfje = ListSaleRecord[0].saleMoney;
                    }
                    if (zxfje > 0 && sellGameGzList != null && sellGameGzList.Count > 0 && sellGameGzList.Any(o => zxfje >= o.moneyBase && (o.hth.Length == 0 || contractId == o.hth)))
                    {
                        // Picks the highest tier the amount reaches. With tiers 100→2 and 200→5,
                        // an amount of 250 gets base 200, and the first tier with that base
                        // supplies counts and inx.
                        tempMaxBaseCjje = sellGameGzList.Where(o => zxfje >= o.moneyBase && (o.hth.Length == 0 || contractId == o.hth)).Max(o => o.moneyBase);
                        WeChatSellGameGZItem_CSXZ tempGzItem = sellGameGzList.First(o => tempMaxBaseCjje == o.moneyBase && (o.hth.Length == 0 || contractId == o.hth));
                        int tempCjcs = 0;
                        if (ruleCalcType == 1)//按笔
                        {
                            tempCjcs = tempGzItem.counts;
                        }
                        else
                        {
                            // The amount is counted in whole multiples of the base: 450 on base
                            // 200 gives floor(2.25)=2, times 5 is 10, while per-bill mode gives 5.
                            // A base of 0 makes the division infinite and Convert.ToInt32 throws
                            // OverflowException.
                            tempCjcs = Convert.ToInt32(Math.Floor(zxfje / tempMaxBaseCjje)) * tempGzItem.counts;
                        }
                        WeChatSaleCountDetailItem tempDetailItem = new WeChatSaleCountDetailItem();
                        tempDetailItem.billId = billId; tempDetailItem.unionId = unionId;
                        tempDetailItem.totalMoney = zxfje;
                        tempDetailItem.categoryId = -1;
                        tempDetailItem.serverBillId = tem_serverBillId;
                        tempDetailItem.validMoney = zxfje;
                        tempDetailItem.inx = tempGzItem.inx;
                        tempDetailItem.totalCount = tempCjcs; tempDetailItem.totalValidMoney = zxfje; tempDetailItem.count = tempCjcs;

                        SaleDetailList.detailItem.Add(tempDetailItem);
                        // If saleList repeats a serverBillId, earlier items for that bill with a
                        // different tier index are dropped, though totalCount keeps both
                        // additions.
                        SaleDetailList.detailItem.RemoveAll(o => o.serverBillId == tem_serverBillId && o.inx != tempGzItem.inx);
                        SaleDetailList.totalCount += tempCjcs;
                        // Adds to the bill's existing totalCount rather than replacing it.
                        saleList[i].totalCount = saleList[i].totalCount + tempCjcs;
                    }
                }
                #endregion
            }
            if (ruleType == 2 || ruleType == 3)//规定期间或分段
            {
                double kcjje = 0;
                double ms = 0;
                double tempMaxBaseCjje = 0;
                int zjcs = 0;
                int tem_serverBillId = 0;
                for (int j = 0; j < saleList.Count; j++)
                {
                    tem_serverBillId = saleList[j].serverBillId;
                    ms = 0;
                    // In cumulative mode each bill's count is reset first and later set only from
                    // its proportional share.
                    saleList[j].totalCount = 0;
                    time_begin = string.Empty;
                    time_end = string.Empty;
                    saleParam.orderId = tem_serverBillId;
                    // Here ruleType is 2 or 3, so segmented (3) queries from the server's date and
                    // period (2) uses the rule's date range.
                    if (ruleType == 1 || ruleType == 3)
                    {
                        time_begin = serverTime.ToString("yyyy-MM-dd");
                    }
                    else
                    {
                        time_begin = SellGameRule.beginDate.ToString("yyyy-MM-dd");
                        time_end = SellGameRule.endDate.ToString("yyyy-MM-dd");
                    }
                    saleParam.time_Begin = time_begin;
                    saleParam.time_End = time_end;
                    bool flag = crmBLL.GetVipSaleRecords(saleParam, out ListSaleRecord, out errorMsg);
                    // Unlike the single-bill block, an empty or null result also counts as a
                    // failure.
                    if (!flag || ListSaleRecord == null || ListSaleRecord.Count == 0)
                    {
                        if (string.IsNullOrEmpty(errorMsg))
                        {
                            errorMsg = "消费信息无法获取";
                        }
                        Log_BllProc.Error("消费抽奖计算抽奖次数-累计", "calcSaleGameValidCount3", SellGameRule.billId, ruleType, tem_serverBillId, vipId, errorMsg);
                        msg = "存在无效的消费信息！";
                        return false;
                    }
                    msg = string.Empty;
                    ms = ListSaleRecord[0].saleMoney;
                    if (ms > 0)
                    {
                        WeChatSaleCountDetailItem tempDetailItem = new WeChatSaleCountDetailItem();
                        // Only bills with a positive amount get a detail item, and inx -1 marks
                        // that no tier has been assigned yet.
                        SaleDetailList.detailItem.Add(tempDetailItem);
                        tempDetailItem.billId = billId; tempDetailItem.unionId = unionId;
                        tempDetailItem.totalMoney = ms;
                        tempDetailItem.categoryId = -1;
                        tempDetailItem.serverBillId = tem_serverBillId;
                        tempDetailItem.validMoney = ms;
                        tempDetailItem.totalValidMoney = ms;
                        tempDetailItem.inx = -1;
                        kcjje += ms;
                    }
                }
                // Tiers are matched on the summed amount with no hth filter. If none is reached,
                // the items stay with inx -1 and no count, and the method still returns true.
                if (SaleDetailList.detailItem != null && SaleDetailList.detailItem.Count > 0 && sellGameGzList != null && sellGameGzList.Count > 0 && sellGameGzList.Any(o => kcjje >= o.moneyBase))
                {
                    tempMaxBaseCjje = sellGameGzList.Where(o => kcjje >= o.moneyBase).Max(o => o.moneyBase);
                    WeChatSellGameGZItem_CSXZ tempGzItem = sellGameGzList.First(o => tempMaxBaseCjje == o.moneyBase);
                    if (ruleCalcType == 1)//按笔
                    {
                        zjcs = tempGzItem.counts;
                    }
                    else
                    {
                        // Example: bills of 300 and 100 sum to 400. Against a 200→2 tier, that
                        // gives floor(2)=2 times 2, which is 4.
                        zjcs = Convert.ToInt32(Math.Floor(kcjje / tempMaxBaseCjje)) * tempGzItem.counts;
                    }
                    int imax = tempGzItem.inx;
                    if (zjcs > 0)
                    {
                        #region
                        for (int j = 0; j < SaleDetailList.detailItem.Count; j++)
                        {
                            SaleDetailList.detailItem[j].inx = imax;
                            SaleDetailList.detailItem[j].totalCount = zjcs;
                            // Each bill receives its share of the total by amount, rounded to four
                            // places. In the example 300/400×4=3 and 100/400×4=1, so the shares
                            // may be fractional.
                            SaleDetailList.detailItem[j].count = Math.Round(SaleDetailList.detailItem[j].validMoney / kcjje * zjcs, 4);
                            tem_serverBillId = SaleDetailList.detailItem[j].serverBillId;
                            if (saleList.Any(o => o.serverBillId == tem_serverBillId))
                            {
                                // Only the first saleList entry with this serverBillId receives
                                // the share.
                                WeChatSetSaleGameSaleList tempBillInfo = saleList.First(o => o.serverBillId == tem_serverBillId);
                                tempBillInfo.totalCount = SaleDetailList.detailItem[j].count;
                            }
                        }
                        SaleDetailList.totalCount += zjcs;
                        #endregion
                    }
                    else
                    {
                        // A matched tier can still yield zero, for example when its counts is 0,
                        // and then no bill is kept.
                        SaleDetailList.detailItem.Clear();
                    }
                }
            }
            // Every path that sets msg non-empty has already returned, so reaching here always
            // yields true.
            return msg.Length == 0;
        }

    }
}
