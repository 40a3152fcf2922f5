/*
 * Serves the gift card endpoints of the WeChat interface. Each private method takes a raw JSON
 * request string and returns a JSON response string through an out parameter. Most methods follow
 * the same path: reject an empty body, deserialize the outer AppHtml5Interface envelope,
 * deserialize its data member again into a condition type for that endpoint, verify the signature
 * with CrmPubUtils.CheckSign, check required fields, and only then call the matching
 * WeChatBuyGiftCardProc method. Validation messages go into a local faildesc string, and each
 * later check runs only while it is still empty, so the first failure is the one SpellFailJson
 * reports. The rule and card-image lookups skip the signature and field checks.
 */
using BravaLia.Crm.AppServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Web;

namespace CrmAppServerWeb
{
    public partial class WeChatInterface : IHttpHandler
    {
        //获取赠送礼品卡规则
        private void WeChatServerGetGiftCardRule(string reqJsonStr, out string respJsonStr)
        {
            // The out parameter is assigned before anything else, so every return path below
            // leaves it with a value, as C# requires for out parameters.
            respJsonStr = string.Empty;
            CrmAppInterface crinf = new CrmAppInterface();
            string faildesc = string.Empty;
            // A null or zero-length body returns at once, before any JSON parsing, with the Failed
            // error code and the generic missing-parameter message.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                faildesc = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }

            AppHtml5Interface appReqObj = new AppHtml5Interface();
            // Malformed JSON makes JsonConvert throw, and nothing in this method catches it, so
            // the exception goes to the caller. A body that is the literal JSON null gives a null
            // envelope instead.
            appReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetgiftRule dataReq = null;
            // When the envelope or its data member is absent, dataReq stays null. Otherwise data
            // is turned back into text and parsed a second time into WeChatGetgiftRule.
            if (appReqObj != null && appReqObj.data != null)
            {
                dataReq = JsonConvert.DeserializeObject<WeChatGetgiftRule>(appReqObj.data.ToString());
            }

            if (faildesc.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            // No CheckSign call and no field checks come before this call, unlike the later
            // endpoints. The procedure receives the envelope and dataReq as parsed, and either may
            // be null.
            WeChatBuyGiftCardProc.WeChatGetGiftCardRule(out crinf, appReqObj, dataReq);
            // Json_ToShortDateString serializes the result. Replace removes only CRLF pairs, so a
            // lone LF in the serialized text would stay in the response.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crinf).Replace("\r\n", "");
        }

        /// <summary>
        /// Lists the card images available to choose from. It follows the same early steps as
        /// WeChatServerGetGiftCardRule but parses no data payload.
        /// </summary>
        private void WeChatServerGetCardImgList(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crinf = new CrmAppInterface();
            string faildesc = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                faildesc = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }

            AppHtml5Interface appReqObj = new AppHtml5Interface();
            // Only the envelope is parsed. No condition object is built, and the procedure below
            // receives appReqObj alone.
            appReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (faildesc.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            // No signature check comes first, so a null envelope from a literal null body is
            // passed straight through to WeChatGetCardImg.
            WeChatBuyGiftCardProc.WeChatGetCardImg(out crinf, appReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crinf).Replace("\r\n", "");
        }

        private void WeChatServerSubmitBuyGiftCard(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crinf = new CrmAppInterface();
            string faildesc = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                faildesc = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            AppHtml5Interface appReqObj = new AppHtml5Interface();
            appReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // Stays null when the envelope has no data. The check just below then reports it,
            // before any member of dataReq or appReqObj is read.
            WeChatPayGiftCardCondition dataReq = null;
            if (appReqObj != null && appReqObj.data != null)
            {
                dataReq = JsonConvert.DeserializeObject<WeChatPayGiftCardCondition>(appReqObj.data.ToString());
            }
            if (faildesc.Length == 0)
            {
                // This check must come before CheckSign. dataReq is null whenever appReqObj is
                // null, so catching it here keeps the signature step from reading
                // appReqObj.timestamp on a null envelope.
                if (dataReq == null)
                {
                    faildesc = "非法请求：缺少必要参数data";
                }
            }
            #region 非法验证

            //验签

            if (faildesc.Length == 0)
            {
                // CheckSign receives the parsed condition object plus the envelope's timestamp and
                // sign. faildesc is its out argument, so whatever CheckSign writes replaces the
                // empty string, and a false result overwrites that with the fixed signature
                // failure text. The field checks below run only if CheckSign left faildesc empty.
                bool verifydataReq = CrmPubUtils.CheckSign(dataReq, appReqObj.timestamp, appReqObj.sign, out faildesc);
                if (!verifydataReq)
                {
                    faildesc = "签名失败";
                }
            }
            if (faildesc.Length == 0)
            {
                // Each numeric field must be strictly positive; the form !(x > 0) rejects zero as
                // well as negatives. For example, billId 0 together with quantity 0 reports only
                // the rule ID message, because every later check requires faildesc to still be
                // empty.
                if (!(dataReq.billId > 0))
                {
                    faildesc = "非法请求：缺少必要参数 规则ID";
                }
            }
            if (faildesc.Length == 0)
            {
                if (!(dataReq.payAmount > 0))
                {
                    faildesc = "非法请求：缺少必要参数 实际支付金额";
                }
            }
            if (faildesc.Length == 0)
            {
                // quantity and faceAmount follow the same rule. A zero quantity or zero face value
                // stops the order here, and WeChatSubmitBuyGiftCard is never called.
                if (!(dataReq.quantity > 0))
                {
                    faildesc = "非法请求：缺少必要参数 购买数量";
                }
            }
            if (faildesc.Length == 0)
            {
                if (!(dataReq.faceAmount > 0))
                {
                    faildesc = "非法请求：缺少必要参数 面值金额";
                }
            }
            if (faildesc.Length == 0)
            {
                if (!(dataReq.payAmount > 0))
                {
                    faildesc = "非法请求：缺少必要参数 总金额";
                }
            }
            if (faildesc.Length == 0)
            {
                // The card face choice and the card type are the last gates. Both must also be
                // positive identifiers before the purchase is handed to the procedure.
                if (!(dataReq.cardImgId > 0))
                {
                    faildesc = "非法请求：缺少必要参数 卡面选择";
                }
            }
            if (faildesc.Length == 0)
            {
                if (!(dataReq.cardType > 0))
                {
                    faildesc = "非法请求：缺少必要参数 卡类型";
                }
            }
            #endregion

            // This single exit handles every validation failure collected above. SpellFailJson
            // pairs the first recorded message with ErrType.Failed.
            if (faildesc.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            // For the signed endpoints the procedure takes the condition object first and the
            // envelope second. That is the reverse of WeChatGetGiftCardRule, which takes the
            // envelope first.
            WeChatBuyGiftCardProc.WeChatSubmitBuyGiftCard(out crinf, dataReq, appReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crinf).Replace("\r\n", "");
        }

        //礼品卡订单支付成功，返回卡充值相关信息 WeChat.submitBuyGiftCardSucccess
        private void WeChatServerSubmitBuyGiftCardSucccess(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crinf = new CrmAppInterface();
            string faildesc = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                faildesc = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            AppHtml5Interface appReqObj = new AppHtml5Interface();
            appReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // WeChatPaySucCon carries the paid order's code, which is the only field checked after
            // the signature.
            WeChatPaySucCon dataReq = null;
            if (appReqObj != null && appReqObj.data != null)
            {
                dataReq = JsonConvert.DeserializeObject<WeChatPaySucCon>(appReqObj.data.ToString());
            }
            if (faildesc.Length == 0)
            {
                if (dataReq == null)
                {
                    faildesc = "非法请求：缺少必要参数data";
                }
            }
            #region 非法验证
            //验签

            if (faildesc.Length == 0)
            {
                bool verifydataReq = CrmPubUtils.CheckSign(dataReq, appReqObj.timestamp, appReqObj.sign, out faildesc);
                if (!verifydataReq)
                {
                    faildesc = "签名失败";
                }
            }
            if (faildesc.Length == 0)
            {
                // code is a string, so both a null and an empty value are rejected, under the
                // order number message. Any other content, including whitespace, passes to the
                // procedure.
                if (dataReq.code == null || !(dataReq.code.Length > 0))
                {
                    faildesc = "非法请求：缺少必要参数 订单号";
                }
            }

            #endregion

            if (faildesc.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            // Reached only with a verified signature and a non-empty code. Building the card
            // recharge information is left to WeChatSubmitBuyGiftCardPaySuccess.
            WeChatBuyGiftCardProc.WeChatSubmitBuyGiftCardPaySuccess(out crinf, dataReq, appReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crinf).Replace("\r\n", "");
        }

        //提交订单 WeChat.submitTransferGiftCard
        private void WeChatServerSubmitTransferGiftCard(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crinf = new CrmAppInterface();
            string faildesc = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                faildesc = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            AppHtml5Interface appReqObj = new AppHtml5Interface();
            appReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // Parsed into WeChatTransferGiftCardCondition, the same type the MC transfer endpoint
            // uses, though that endpoint runs fewer checks.
            WeChatTransferGiftCardCondition dataReq = null;
            if (appReqObj != null && appReqObj.data != null)
            {
                dataReq = JsonConvert.DeserializeObject<WeChatTransferGiftCardCondition>(appReqObj.data.ToString());
            }
            if (faildesc.Length == 0)
            {
                if (dataReq == null)
                {
                    faildesc = "非法请求：缺少必要参数data";
                }
            }
            #region 非法验证
            //验签

            if (faildesc.Length == 0)
            {
                bool verifydataReq = CrmPubUtils.CheckSign(dataReq, appReqObj.timestamp, appReqObj.sign, out faildesc);
                if (!verifydataReq)
                {
                    faildesc = "签名失败";
                }
            }
            if (faildesc.Length == 0)
            {
                // nickName and sendMessage are tested only by their Length, so an empty string
                // fails, while whitespace-only text counts as present.
                if (dataReq.nickName.Length <= 0)
                {
                    faildesc = "非法请求：缺少必要参数 赠送人昵称";
                }
            }
            if (faildesc.Length == 0)
            {
                if (dataReq.sendMessage.Length <= 0)
                {
                    faildesc = "非法请求：缺少必要参数 赠送人寄语";
                }
            }
            if (faildesc.Length == 0)
            {
                // The Count test runs only when cardList is present, so only a list that is
                // present but empty gets the gift card list message.
                if (dataReq.cardList != null)
                {
                    if (!(dataReq.cardList.Count > 0))
                    {
                        faildesc = "非法请求：缺少必要参数 赠送礼品卡列表";
                    }
                }
            }
            #endregion
            if (faildesc.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            // All checks here run in a fixed order: signature, nickname, message, then card list.
            // Only the first failure among them reaches the response.
            WeChatBuyGiftCardProc.WeChatSubmitTransferGiftCard(out crinf, dataReq, appReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crinf).Replace("\r\n", "");
        }

        //提交机场订单 WeChat.submitTransferGiftCardMC
        private void WeChatServerSubmitTransferGiftCardMC(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crinf = new CrmAppInterface();
            string faildesc = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                faildesc = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            AppHtml5Interface appReqObj = new AppHtml5Interface();
            appReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // Same condition type as WeChatServerSubmitTransferGiftCard, but after the signature
            // only nickName is checked. sendMessage and cardList are not examined here.
            WeChatTransferGiftCardCondition dataReq = null;
            if (appReqObj != null && appReqObj.data != null)
            {
                dataReq = JsonConvert.DeserializeObject<WeChatTransferGiftCardCondition>(appReqObj.data.ToString());
            }
            if (faildesc.Length == 0)
            {
                if (dataReq == null)
                {
                    faildesc = "非法请求：缺少必要参数data";
                }
            }
            #region 非法验证
            //验签

            if (faildesc.Length == 0)
            {
                bool verifydataReq = CrmPubUtils.CheckSign(dataReq, appReqObj.timestamp, appReqObj.sign, out faildesc);
                if (!verifydataReq)
                {
                    faildesc = "签名失败";
                }
            }
            if (faildesc.Length == 0)
            {
                // An empty nickName is the only field-level rejection on this path.
                if (dataReq.nickName.Length <= 0)
                {
                    faildesc = "非法请求：缺少必要参数 赠送人昵称";
                }
            }
            #endregion
            if (faildesc.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            // Everything beyond the signature and the nickname is handled by
            // WeChatSubmitTransferGiftCardMC.
            WeChatBuyGiftCardProc.WeChatSubmitTransferGiftCardMC(out crinf, dataReq, appReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crinf).Replace("\r\n", "");
        }

        //获取赠送人信息页面赠送卡列表 WeChat.submitChangeTransferGiftCard
        private void WeChatServerSubmitChangeTransferGiftCard(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crinf = new CrmAppInterface();
            string faildesc = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                faildesc = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            AppHtml5Interface appReqObj = new AppHtml5Interface();
            appReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // WeChatGetTransferGiftCardCondition supplies seq and type, and both are checked after
            // the signature.
            WeChatGetTransferGiftCardCondition dataReq = null;
            if (appReqObj != null && appReqObj.data != null)
            {
                dataReq = JsonConvert.DeserializeObject<WeChatGetTransferGiftCardCondition>(appReqObj.data.ToString());
            }
            if (faildesc.Length == 0)
            {
                if (dataReq == null)
                {
                    faildesc = "非法请求：缺少必要参数data";
                }
            }
            #region 非法验证
            //验签

            if (faildesc.Length == 0)
            {
                bool verifydataReq = CrmPubUtils.CheckSign(dataReq, appReqObj.timestamp, appReqObj.sign, out faildesc);
                if (!verifydataReq)
                {
                    faildesc = "签名失败";
                }
            }
            if (faildesc.Length == 0)
            {
                // seq must be positive and is reported as the order number. type, checked next,
                // must also be positive and is reported as the order type.
                if (!(dataReq.seq > 0))
                {
                    faildesc = "非法请求：缺少必要参数 订单号";
                }
            }
            if (faildesc.Length == 0)
            {
                if (!(dataReq.type > 0))
                {
                    faildesc = "非法请求：缺少必要参数 订单类型";
                }
            }
            #endregion
            if (faildesc.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            // Calls the Type-suffixed procedure, which receives the verified seq and type.
            WeChatBuyGiftCardProc.WeChatSubmitChangeTransferGiftCardType(out crinf, dataReq, appReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crinf).Replace("\r\n", "");
        }

        //销售业绩WeChat.getGiftCardSaleBill

        private void WeChatServergetGiftCardSaleBill(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crinf = new CrmAppInterface();
            string faildesc = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                faildesc = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            AppHtml5Interface appReqObj = new AppHtml5Interface();
            appReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // Shares WeChatGiftCardSallBillCondition with WeChatServergetGiftCardTradeBill. Apart
            // from the signature there are no field checks, so any range or filter rules apply
            // only inside the procedure.
            WeChatGiftCardSallBillCondition dataReq = null;
            if (appReqObj != null && appReqObj.data != null)
            {
                dataReq = JsonConvert.DeserializeObject<WeChatGiftCardSallBillCondition>(appReqObj.data.ToString());
            }
            if (faildesc.Length == 0)
            {
                if (dataReq == null)
                {
                    faildesc = "非法请求：缺少必要参数data";
                }
            }

            #region 非法验证
            //验签

            if (faildesc.Length == 0)
            {
                // Signature verification is the only gate on this query, so any signed payload,
                // even one with no filter fields set, reaches WeChatgetGiftCardSaleBill.
                bool verifydataReq = CrmPubUtils.CheckSign(dataReq, appReqObj.timestamp, appReqObj.sign, out faildesc);
                if (!verifydataReq)
                {
                    faildesc = "签名失败";
                }
            }
            #endregion
            if (faildesc.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            WeChatBuyGiftCardProc.WeChatgetGiftCardSaleBill(out crinf, dataReq, appReqObj);
            // Json_ToShortDateString2 is used here instead of Json_ToShortDateString. The sale,
            // trade and transfer bill lists use this variant; the single-bill detail endpoints use
            // the other one.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString2(crinf).Replace("\r\n", "");
        }

        //礼品卡交易单 WeChat.getGiftCardTradeBill
        private void WeChatServergetGiftCardTradeBill(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crinf = new CrmAppInterface();
            string faildesc = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                faildesc = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            AppHtml5Interface appReqObj = new AppHtml5Interface();
            appReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // Same condition type as the sale bill query above. The two differ only in which
            // procedure they call.
            WeChatGiftCardSallBillCondition dataReq = null;
            if (appReqObj != null && appReqObj.data != null)
            {
                dataReq = JsonConvert.DeserializeObject<WeChatGiftCardSallBillCondition>(appReqObj.data.ToString());
            }
            if (faildesc.Length == 0)
            {
                if (dataReq == null)
                {
                    faildesc = "非法请求：缺少必要参数data";
                }
            }

            #region 非法验证
            //验签

            if (faildesc.Length == 0)
            {
                // As with the sale bill query, the signature is the only validation before the
                // procedure runs.
                bool verifydataReq = CrmPubUtils.CheckSign(dataReq, appReqObj.timestamp, appReqObj.sign, out faildesc);
                if (!verifydataReq)
                {
                    faildesc = "签名失败";
                }
            }
            #endregion
            if (faildesc.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            WeChatBuyGiftCardProc.WeChatgetGiftCardTradeBill(out crinf, dataReq, appReqObj);
            // Serialized with the second date formatting variant, like the other bill lists.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString2(crinf).Replace("\r\n", "");
        }

        //转赠记录 WeChat.getGiftCardTransferBill
        private void WeChatServerGetGiftCardTransferBill(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crinf = new CrmAppInterface();
            string faildesc = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                faildesc = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            AppHtml5Interface appReqObj = new AppHtml5Interface();
            appReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // WeChatGiftCardTransferCondition gets no field checks here. A signed payload with no
            // fields set still reaches the procedure.
            WeChatGiftCardTransferCondition dataReq = null;
            if (appReqObj != null && appReqObj.data != null)
            {
                dataReq = JsonConvert.DeserializeObject<WeChatGiftCardTransferCondition>(appReqObj.data.ToString());
            }
            if (faildesc.Length == 0)
            {
                if (dataReq == null)
                {
                    faildesc = "非法请求：缺少必要参数data";
                }
            }

            #region 非法验证
            //验签

            if (faildesc.Length == 0)
            {
                // After this signature check nothing else is validated, so the listing rules
                // belong to WeChatgetGiftCardTransferBill.
                bool verifydataReq = CrmPubUtils.CheckSign(dataReq, appReqObj.timestamp, appReqObj.sign, out faildesc);
                if (!verifydataReq)
                {
                    faildesc = "签名失败";
                }
            }
            #endregion
            if (faildesc.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            WeChatBuyGiftCardProc.WeChatgetGiftCardTransferBill(out crinf, dataReq, appReqObj);
            // Uses Json_ToShortDateString2, matching the other bill list endpoints.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString2(crinf).Replace("\r\n", "");
        }

        //转赠记录 订单详情WeChat.getGiftCardTransferBillDetail
        private void WeChatServerGetGiftCardTransferBillDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crinf = new CrmAppInterface();
            string faildesc = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                faildesc = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            AppHtml5Interface appReqObj = new AppHtml5Interface();
            appReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // WeChatBillDetailCondition is shared by the three detail endpoints that follow. Each
            // one requires a positive billId after the signature.
            WeChatBillDetailCondition dataReq = null;
            if (appReqObj != null && appReqObj.data != null)
            {
                dataReq = JsonConvert.DeserializeObject<WeChatBillDetailCondition>(appReqObj.data.ToString());
            }
            if (faildesc.Length == 0)
            {
                if (dataReq == null)
                {
                    faildesc = "非法请求：缺少必要参数data";
                }
            }

            #region 非法验证
            //验签

            if (faildesc.Length == 0)
            {
                bool verifydataReq = CrmPubUtils.CheckSign(dataReq, appReqObj.timestamp, appReqObj.sign, out faildesc);
                if (!verifydataReq)
                {
                    faildesc = "签名失败";
                }
            }
            if (faildesc.Length == 0)
            {
                // billId must be strictly positive; zero or a negative value gets the order number
                // message.
                if (!(dataReq.billId > 0))
                {
                    faildesc = "非法请求：缺少必要参数 订单号";
                }
            }
            #endregion
            if (faildesc.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            WeChatBuyGiftCardProc.WeChatgetGiftCardTransferBillDetail(out crinf, dataReq, appReqObj);
            // Single-bill detail goes back to Json_ToShortDateString, unlike the list endpoints
            // above.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crinf).Replace("\r\n", "");
        }

        // 未领取转赠列表中的卡信息
        //公开的转赠订单详情 WeChat.getGiftCardNogetBillDetail
        private void WeChatServerGetGiftCardNogetBillDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crinf = new CrmAppInterface();
            string faildesc = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                faildesc = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            AppHtml5Interface appReqObj = new AppHtml5Interface();
            appReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // Same condition type and checks as WeChatServerGetGiftCardTransferBillDetail. Only
            // the procedure called differs.
            WeChatBillDetailCondition dataReq = null;
            if (appReqObj != null && appReqObj.data != null)
            {
                dataReq = JsonConvert.DeserializeObject<WeChatBillDetailCondition>(appReqObj.data.ToString());
            }
            if (faildesc.Length == 0)
            {
                if (dataReq == null)
                {
                    faildesc = "非法请求：缺少必要参数data";
                }
            }

            #region 非法验证
            //验签

            if (faildesc.Length == 0)
            {
                bool verifydataReq = CrmPubUtils.CheckSign(dataReq, appReqObj.timestamp, appReqObj.sign, out faildesc);
                if (!verifydataReq)
                {
                    faildesc = "签名失败";
                }
            }
            if (faildesc.Length == 0)
            {
                // A positive billId is required before the unclaimed transfer's card details are
                // looked up.
                if (!(dataReq.billId > 0))
                {
                    faildesc = "非法请求：缺少必要参数 订单号";
                }
            }
            #endregion
            if (faildesc.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            // WeChatgetGiftCardNogetBillDetail receives only a verified, positive billId.
            WeChatBuyGiftCardProc.WeChatgetGiftCardNogetBillDetail(out crinf, dataReq, appReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crinf).Replace("\r\n", "");
        }

        //公开的转赠订单详情（机场） WeChat.getGiftCardNogetBillDetailMC
        private void WeChatServerGetGiftCardNogetBillDetailMC(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crinf = new CrmAppInterface();
            string faildesc = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                faildesc = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            AppHtml5Interface appReqObj = new AppHtml5Interface();
            appReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // Follows the same checks as the non-MC detail endpoint and differs only in calling
            // the MC procedure.
            WeChatBillDetailCondition dataReq = null;
            if (appReqObj != null && appReqObj.data != null)
            {
                dataReq = JsonConvert.DeserializeObject<WeChatBillDetailCondition>(appReqObj.data.ToString());
            }
            if (faildesc.Length == 0)
            {
                if (dataReq == null)
                {
                    faildesc = "非法请求：缺少必要参数data";
                }
            }

            #region 非法验证
            //验签

            if (faildesc.Length == 0)
            {
                bool verifydataReq = CrmPubUtils.CheckSign(dataReq, appReqObj.timestamp, appReqObj.sign, out faildesc);
                if (!verifydataReq)
                {
                    faildesc = "签名失败";
                }
            }
            if (faildesc.Length == 0)
            {
                // billId must again be positive. Zero is rejected with the order number message.
                if (!(dataReq.billId > 0))
                {
                    faildesc = "非法请求：缺少必要参数 订单号";
                }
            }
            #endregion
            if (faildesc.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            // Result serialization is the same as for the other detail endpoints.
            WeChatBuyGiftCardProc.WeChatgetGiftCardNogetBillDetailMC(out crinf, dataReq, appReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crinf).Replace("\r\n", "");
        }

        //微信端提交手机绑定
        private void WeChatServerSubmitPhoneForWeChat(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crinf = new CrmAppInterface();
            string faildesc = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                faildesc = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }

            AppHtml5Interface appReqObj = new AppHtml5Interface();
            appReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // The phone number arrives in a WeChatSendVerifyCode payload.
            WeChatSendVerifyCode dataReq = null;
            if (appReqObj != null && appReqObj.data != null)
            {
                dataReq = JsonConvert.DeserializeObject<WeChatSendVerifyCode>(appReqObj.data.ToString());
            }
            if (faildesc.Length == 0)
            {
                if (dataReq == null)
                {
                    faildesc = "非法请求：缺少必要参数data";
                }
            }

            #region 非法验证
            //验签

            if (faildesc.Length == 0)
            {
                bool verifydataReq = CrmPubUtils.CheckSign(dataReq, appReqObj.timestamp, appReqObj.sign, out faildesc);
                if (!verifydataReq)
                {
                    faildesc = "签名失败";
                }
            }
            if (faildesc.Length == 0)
            {
                // string.IsNullOrEmpty rejects both a null and an empty mobile, unlike the
                // Length-only tests of the transfer endpoints. No format check of the number
                // happens here.
                if (string.IsNullOrEmpty(dataReq.mobile))
                {
                    faildesc = "非法请求：缺少必要参数 手机号";
                }
            }
            #endregion
            if (faildesc.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            // Only a signed request with a non-empty mobile reaches WeChatSubmitPhoneForWeChat.
            WeChatBuyGiftCardProc.WeChatSubmitPhoneForWeChat(out crinf, dataReq, appReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crinf).Replace("\r\n", "");
        }

        //礼品卡支付 密码校验并获取支付二维码

        private void WeChatServerGetPayQr(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crinf = new CrmAppInterface();
            string faildesc = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                faildesc = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            AppHtml5Interface appReqObj = new AppHtml5Interface();
            appReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // WeChatGiftCardPayPswCon is also used by the refund endpoint, but only this endpoint
            // requires the item list.
            WeChatGiftCardPayPswCon dataReq = null;
            if (appReqObj != null && appReqObj.data != null)
            {
                dataReq = JsonConvert.DeserializeObject<WeChatGiftCardPayPswCon>(appReqObj.data.ToString());
            }
            if (faildesc.Length == 0)
            {
                if (dataReq == null)
                {
                    faildesc = "非法请求：缺少必要参数data";
                }
            }
            #region 非法验证
            //验签

            if (faildesc.Length == 0)
            {
                bool verifydataReq = CrmPubUtils.CheckSign(dataReq, appReqObj.timestamp, appReqObj.sign, out faildesc);
                if (!verifydataReq)
                {
                    faildesc = "签名失败";
                }
            }
            if (faildesc.Length == 0)
            {
                // psw must be non-null and non-empty; the null test comes first so Length is never
                // read on null.
                if (dataReq.psw == null || !(dataReq.psw.Length > 0))
                {
                    faildesc = "非法请求：缺少必要参数 密码";
                }
            }
            // The short-circuiting || reads Count only on a non-null item list. A null list and an
            // empty list are both rejected, and only when no earlier check has failed.
            if (faildesc.Length == 0 && (dataReq.item == null || !(dataReq.item.Count > 0)))
            {
                faildesc = "非法请求：缺少必要参数 卡列表";
            }
            #endregion
            if (faildesc.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            // The password and card list are passed to WeChatCentPayPswVerify, which produces the
            // payment QR result.
            WeChatBuyGiftCardProc.WeChatCentPayPswVerify(out crinf, dataReq, appReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crinf).Replace("\r\n", "");
        }


        //WeChat.reFundGiftCardQr 申请退款
        //提交退款申请
        private void WeChatServerReFundGiftCardQr(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface crinf = new CrmAppInterface();
            string faildesc = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                faildesc = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            AppHtml5Interface appReqObj = new AppHtml5Interface();
            appReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // Same payload type as WeChatServerGetPayQr, but this path requires only the password.
            WeChatGiftCardPayPswCon dataReq = null;
            if (appReqObj != null && appReqObj.data != null)
            {
                dataReq = JsonConvert.DeserializeObject<WeChatGiftCardPayPswCon>(appReqObj.data.ToString());
            }
            if (faildesc.Length == 0)
            {
                if (dataReq == null)
                {
                    faildesc = "非法请求：缺少必要参数data";
                }
            }
            #region 非法验证
            //验签

            if (faildesc.Length == 0)
            {
                bool verifydataReq = CrmPubUtils.CheckSign(dataReq, appReqObj.timestamp, appReqObj.sign, out faildesc);
                if (!verifydataReq)
                {
                    faildesc = "签名失败";
                }
            }
            if (faildesc.Length == 0)
            {
                // An absent or empty password stops the refund request with the password message.
                // Unlike the pay QR endpoint, the item list is not checked here.
                if (dataReq.psw == null || !(dataReq.psw.Length > 0))
                {
                    faildesc = "非法请求：缺少必要参数 密码";
                }
            }
            #endregion
            if (faildesc.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmPubUtils.ErrType.Failed, faildesc);
                return;
            }
            // Only a signed request with a non-empty password reaches WeChatReFundGiftCardQr.
            WeChatBuyGiftCardProc.WeChatReFundGiftCardQr(out crinf, dataReq, appReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crinf).Replace("\r\n", "");
        }
    }
}
