/*
 * Turns simple inputs into the parameter objects that TELVOTIXManager expects, then forwards its
 * bool result, out values and messages. BuildGiftCashCardsell runs two platform calls in order,
 * prepare and then confirm, and carries the prepare step's transId into the confirm request. The
 * list and record queries convert plain card ids into item lists. When TELVOTIXManager reports a
 * failure, its message reaches the caller unchanged; only an exception thrown in these methods is
 * replaced by a per-operation message and logged with the inputs.
 */
using BravaLia.Crm.AppServer;
using BravaLia.Log.TelvoTix;
using System;
using System.Collections.Generic;

namespace BravaLia.Crm.TelvoTix
{
    /// <summary>
    /// Business-level entry points. They build platform parameters from simple inputs, chain
    /// TELVOTIXManager calls where an operation has several steps, and use an operation-specific
    /// message when something throws.
    /// </summary>
    public class TELVOTIXProc
    {
        #region TELVOTIX.业务接口函数调用
        /// <summary>
        /// 发卡
        /// </summary>
        /// <param name="paramInfo">发卡参数</param>
        /// <param name="transId">返回发卡交易ID</param>
        /// <param name="resultInfo">返回卡信息</param>
        /// <param name="rMsg">提示信息</param>
        /// <returns></returns>
        public static bool BuildGiftCashCardsell(CRM_VIP_PREPAREBUILDGIFTCASHCARD_P paramInfo, out int transId, out CRM_VIP_CONFIRMBUILDGIFTCASHCARD_R resultInfo, out string rMsg)
        {
            rMsg = string.Empty;
            transId = 0;
            resultInfo = null;
            bool getResultInfo = false;
            try
            {
                //获取发卡预操作结果【开卡和销售记录】
                CRM_VIP_PREPAREBUILDGIFTCASHCARD_R preCardValues = null;
                // If preparation fails, confirm is never called, rMsg holds TELVOTIXManager's
                // message and transId stays 0.
                getResultInfo = TELVOTIXManager.SubTELVOTIX_CRM_VIP_PREPAREBUILDGIFTCASHCARD
                    (paramInfo, out preCardValues, out rMsg);
                if (!getResultInfo)
                {
                    return getResultInfo;
                }
                // transId is set before confirming, so the caller sees it even when the confirm
                // step fails and resultInfo stays null.
                transId = preCardValues.transId;
                //确认发卡
                CRM_VIP_CONFIRMBUILDGIFTCASHCARD_R cardValues = null;
                // The confirm amounts come from the original request, not from the prepare result:
                // a billMoney of 100 with a discMoney of 10 is confirmed as transMoney 100 and
                // discMoney 10.
                CRM_VIP_CONFIRMBUILDGIFTCASHCARD_P confirmCardParam = new CRM_VIP_CONFIRMBUILDGIFTCASHCARD_P
                {
                    transId = transId,
                    transMoney = paramInfo.billMoney,
                    discMoney = paramInfo.discMoney
                };
                getResultInfo = TELVOTIXManager.SubTELVOTIX_CRM_VIP_CONFIRMBUILDGIFTCASHCARD
                    (confirmCardParam, out cardValues, out rMsg);
                // resultInfo is assigned only on success; on failure rMsg carries the confirm
                // step's message.
                if (getResultInfo)
                {
                    resultInfo = cardValues;
                }
            }
            catch (Exception ex)
            {
                getResultInfo = false;
                rMsg = "礼品卡发卡，服务器异常！";
                // The log entry includes transId, so a sale that failed after preparation can be
                // traced.
                Log.TelvoTix.PlatLog.Error("礼品卡发卡-BuildGiftCashCardsell-Exception", paramInfo, transId, resultInfo, ex.ToString());
            }
            return getResultInfo;
        }

        /// <summary>
        /// 礼品卡列表查询
        /// </summary>
        /// <param name="cardIdList">卡ID列表</param>
        /// <param name="resultInfo">返回卡列表</param>
        /// <param name="rMsg">提示信息</param>
        /// <returns></returns>
        public static bool GetGiftCashCardList(List<int> cardIdList, out List<CRM_VIP_CASHCARDInfo> resultInfo, out string rMsg)
        {
            rMsg = string.Empty;
            resultInfo = null;
            bool getResultInfo = false;
            try
            {
                // Checked here as well as in TELVOTIXManager, so an empty list gets this card-id
                // message rather than the manager's input message.
                if (cardIdList == null || cardIdList.Count == 0)
                {
                    rMsg = "无卡Id";
                    return getResultInfo;
                }
                CRM_VIP_GETCASHCARDLIST_P paramInfo = new CRM_VIP_GETCASHCARDLIST_P();
                paramInfo.vipIdList = new List<CRM_VIP_GETCASHCARDLIST_PItem>();
                // Each id becomes one item in the same order, and duplicates or non-positive ids
                // pass through unchanged: [5, 5] gives two items with vipID 5.
                for (int i = 0; i < cardIdList.Count; i++)
                {
                    paramInfo.vipIdList.Add(new CRM_VIP_GETCASHCARDLIST_PItem { vipID = cardIdList[i] });
                }
                // On success resultInfo is the platform's cardList as deserialized; on failure it
                // is null and rMsg is the manager's text.
                getResultInfo = TELVOTIXManager.GetTELVOTIX_CRM_VIP_GETCASHCARDLIST
                    (paramInfo, out resultInfo, out rMsg);
                if (!getResultInfo)
                {
                    return getResultInfo;
                }
            }
            catch (Exception ex)
            {
                getResultInfo = false;
                rMsg = "查询卡列表信息，服务器异常！";
                Log.TelvoTix.PlatLog.Error("查询卡列表信息-GetGiftCashCardList-Exception", cardIdList, resultInfo, ex.ToString());
            }
            return getResultInfo;
        }

        /// <summary>
        /// 礼品卡转增
        /// </summary>
        /// <param name="paramInfo">转增参数</param>
        /// <param name="resultInfo">返回ISAP26请求成功流水记录</param>
        /// <param name="rMsg">提示信息</param>
        /// <returns></returns>
        public static bool TransferCashCard(CRM_VIP_CASHCARDTRANSFER_P paramInfo, out string resultInfo, out string rMsg)
        {
            rMsg = string.Empty;
            resultInfo = string.Empty;
            bool getResultInfo = false;
            try
            {
                // No local checks here; TELVOTIXManager validates the fields. Because it sets
                // resultInfo to null first, a failure returns null rather than the empty string
                // assigned above.
                getResultInfo = TELVOTIXManager.SubTELVOTIX_CRM_VIP_CASHCARDTRANSFER(paramInfo, out resultInfo, out rMsg);
                if (!getResultInfo)
                {
                    return getResultInfo;
                }
            }
            catch (Exception ex)
            {
                getResultInfo = false;
                rMsg = "礼品卡转赠，服务器异常！";
                Log.TelvoTix.PlatLog.Error("礼品卡发卡-TransferCashCard-Exception", paramInfo, resultInfo, ex.ToString());
            }
            return getResultInfo;
        }

        /// <summary>
        /// 获取支付二维码
        /// </summary>
        /// <param name="paramInfo">卡ID信息</param>
        /// <param name="resultInfo">返回充值二维码信息</param>
        /// <param name="rMsg">提示信息</param>
        /// <returns></returns>
        public static bool GetCashCardPayQrCode(CRM_VIP_GETCASHCARDPAYQRCODE_P paramInfo, out CRM_VIP_GETCASHCARDPAYQRCODE_R resultInfo, out string rMsg)
        {
            rMsg = string.Empty;
            resultInfo = null;
            bool getResultInfo = false;
            try
            {
                // The card id is validated inside TELVOTIXManager.
                getResultInfo = TELVOTIXManager.SubTELVOTIX_CRM_GETCASHCARDPAYQRCODE(paramInfo, out resultInfo, out rMsg);
                if (!getResultInfo)
                {
                    return getResultInfo;
                }
            }
            catch (Exception ex)
            {
                getResultInfo = false;
                rMsg = "获取礼品卡支付二维码，服务器异常！";
                Log.TelvoTix.PlatLog.Error("获取礼品卡支付二维码-GetCashCardPayQrCode-Exception", paramInfo, resultInfo, ex.ToString());
            }
            return getResultInfo;
        }

        /// <summary>
        /// 获取退款二维码
        /// </summary>
        /// <param name="paramInfo">获取退款二维码信息</param>
        /// <param name="resultInfo">返回退款二维码信息</param>
        /// <param name="rMsg">提示信息</param>
        /// <returns></returns>
        public static bool GetCashCardRefundPayQrCode(CRM_VIP_GETCASHCARDREFUNDQRCODE_P paramInfo, out CRM_VIP_GETCASHCARDREFUNDQRCODE_R resultInfo, out string rMsg)
        {
            rMsg = string.Empty;
            resultInfo = null;
            bool getResultInfo = false;
            try
            {
                // On failure resultInfo is null and rMsg holds TELVOTIXManager's message,
                // including the one from its positive vipID check.
                getResultInfo = TELVOTIXManager.SubTELVOTIX_CRM_GETCASHCARDREFUNDQRCODE(paramInfo, out resultInfo, out rMsg);
                if (!getResultInfo)
                {
                    return getResultInfo;
                }
            }
            catch (Exception ex)
            {
                getResultInfo = false;
                rMsg = "获取礼品卡退款二维码，服务器异常！";
                Log.TelvoTix.PlatLog.Error("获取礼品卡退款二维码-GetCashCardRefundQrCode-Exception", paramInfo, resultInfo, ex.ToString());
            }
            return getResultInfo;
        }
        
        /// <summary>
        /// 查询卡充值记录
        /// </summary>
        /// <param name="cardIdList">卡ID列表</param>
        /// <param name="beginDate">开始时间</param>
        /// <param name="endDate">结束时间</param>
        /// <param name="resultInfo">返回卡充值记录</param>
        /// <param name="rMsg">提示信息</param>
        /// <returns></returns>
        public static bool GetGiftCardSellRecords(List<int> cardIdList, string beginDate, string endDate, out List<CRM_VIP_GETCARDSELLInfo> resultInfo, out string rMsg)
        {
            rMsg = string.Empty;
            resultInfo = null;
            bool getResultInfo = false;
            try
            {
                // Same empty-list rule as GetGiftCashCardList, with the ids converted to items the
                // same way below.
                if (cardIdList == null || cardIdList.Count == 0)
                {
                    rMsg = "无卡Id";
                    return getResultInfo;
                }
                CRM_VIP_GETCARDSELLRECORD_P paramInfo = new CRM_VIP_GETCARDSELLRECORD_P();
                paramInfo.vipIdList = new List<CRM_VIP_GETCARDSELLRECORD_PItem>();
                for (int i = 0; i < cardIdList.Count; i++)
                {
                    paramInfo.vipIdList.Add(new CRM_VIP_GETCARDSELLRECORD_PItem { vipID = cardIdList[i] });
                }
                // Both dates are passed on as the given strings, with no parsing or order check
                // here.
                paramInfo.beginDate = beginDate;
                paramInfo.endDate = endDate;
                getResultInfo = TELVOTIXManager.GetTELVOTIX_CRM_VIP_GETCASHCARDBILLLIST
                    (paramInfo, out resultInfo, out rMsg);
                if (!getResultInfo)
                {
                    return getResultInfo;
                }
            }
            catch (Exception ex)
            {
                getResultInfo = false;
                rMsg = " 礼品卡交易查询，服务器异常！";
                Log.TelvoTix.PlatLog.Error(" 礼品卡交易查询-GetGiftCardSellRecords-Exception", cardIdList, resultInfo, ex.ToString());
            }
            return getResultInfo;
        }

        #endregion
    }
}
