/*
 * Handles gift-card, coupon, membership-card and receipt-points requests that arrive as JSON text,
 * with each private method turning one request string into one response string through its out
 * parameter. Most methods parse an outer AppHtml5Interface envelope, parse its data member again
 * into a request-specific condition type, verify a signature, and then check required fields in a
 * fixed order. The local errMsg carries state across those steps: the field checks run only while
 * it is still empty, so a failing request gets a single SpellFailJson reply built with
 * API_STATUS_FAIL, holding the message from the first check that failed. When every check passes,
 * the work goes to a static Proc method whose CrmAppInterface result is serialized and stripped of
 * CRLF pairs.
 */
using System;
using System.Web;
using System.Data.SqlClient;
namespace BravaLia.Crm.AppServer.Web
{
    public partial class WXHandler : IHttpHandler
    {
        //---------------------------礼品卡公众号-------------------------
        #region 获取赠送的优惠券二维码url
        //公众号获取赠送的优惠券二维码url
        private void WeChatServerGetCodeCouponGiftQrCode(string reqJsonStr, out string respJsonStr)
        {
            // An out parameter must be assigned on every path. It starts empty here, and each exit
            // below replaces it with either a fail reply or the serialized result.
            respJsonStr = string.Empty;
            // This instance only fills a local. The Proc call at the end takes respData as an out
            // argument, so the language makes that call assign it and the object created here is
            // replaced.
            CrmAppInterface respData = new CrmAppInterface();
            string errMsg = string.Empty;
            // A null or empty body fails at once, before any parsing, with the generic
            // missing-parameter message, because there is nothing to deserialize.
            if ((reqJsonStr == null) || (reqJsonStr.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            AppHtml5Interface reqProt = new AppHtml5Interface();
            // Newtonsoft returns null when the body is the JSON literal null, so reqProt can be
            // null from here on. The object created on the previous line is discarded in every
            // case.
            reqProt = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetCodeCouponQrCodeCon reqJsonData = null;
            if ((reqProt != null) && (reqProt.data != null))
            {
                // The envelope's data member is turned back into text and parsed a second time,
                // into this handler's own condition type. If reqProt or its data is null,
                // reqJsonData stays null and the next check turns that into the missing-data
                // message.
                reqJsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatGetCodeCouponQrCodeCon>(reqProt.data.ToString());
            }
            else
            {
            }
            // Like every later check, this one requires an empty errMsg. Once one condition fails,
            // the rest are skipped and the first message survives.
            if ((errMsg.Length == 0) && (reqJsonData == null))
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                // CheckSign receives the parsed data together with the envelope's timestamp and
                // sign. errMsg is its out argument, so after the call it holds whatever CheckSign
                // wrote. On a false result that text is replaced by a fixed signature-failure
                // message, so the client never sees CheckSign's own wording.
                bool result = CrmPubUtils.CheckSign(reqJsonData, reqProt.timestamp, reqProt.sign, out errMsg);
                if (!result)
                {
                    errMsg = "签名失败";
                }
            }
            // The coupon code is checked only after the signature. An unsigned request is
            // therefore reported as a signature failure even when its code is also missing. The
            // test !(Length > 0) means the same as Length == 0.
            if ((errMsg.Length == 0) && ((reqJsonData.code == null) || (!(reqJsonData.code.Length > 0))))
            {
                errMsg = "非法请求：缺少必要参数 券号";
            }
            // Every failure found since parsing leaves through this single exit, so the reply
            // carries exactly one message.
            if (errMsg.Length > 0)
            {
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            // Reached only by a signed request with a non-empty code. The Proc receives the
            // condition first and the envelope second, and it fills respData.
            WeChatCodeCouponProc.WeChatGetCodeCouponGiftQrCode(out respData, reqJsonData, reqProt);
            // Replace removes every CRLF pair from the serialized text, so "a\r\nb" becomes "ab".
            // A lone \n or \r is left in place.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respData).Replace("\r\n", "");
        }
        #endregion
        #region 礼品卡卡支付密码验表
        //礼品卡卡支付密码验表
        private void WeChatServerCentPayPswVerify(string reqJsonStr, out string respJsonStr)
        {
            // Same entry sequence as the coupon handler: the output starts empty, a null or empty
            // body gets an early exit, the envelope is parsed, and then the condition is parsed
            // from its data.
            respJsonStr = string.Empty;
            CrmAppInterface respData = new CrmAppInterface();
            string errMsg = string.Empty;
            if ((reqJsonStr == null) || (reqJsonStr.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            AppHtml5Interface reqProt = new AppHtml5Interface();
            reqProt = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGiftCardPayPswCon reqJsonData = null;
            if ((reqProt != null) && (reqProt.data != null))
            {
                reqJsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatGiftCardPayPswCon>(reqProt.data.ToString());
            }
            else
            {
            }
            // No field of reqJsonData is checked in this handler. A non-null condition with a
            // passing signature is all it needs before the Proc is called.
            if ((errMsg.Length == 0) && (reqJsonData == null))
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            
            if (errMsg.Length == 0)
            {
                // The same CheckSign pattern applies: any message CheckSign writes is replaced by
                // the fixed signature-failure text when the result is false.
                bool result = CrmPubUtils.CheckSign(reqJsonData, reqProt.timestamp, reqProt.sign, out errMsg);
                if (!result)
                {
                    errMsg = "签名失败";
                }
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            // WeChatBuyGiftCardProc gets the condition before the envelope, in the same order as
            // the coupon handler, and it does all the password work itself.
            WeChatBuyGiftCardProc.WeChatCentPayPswVerify(out respData, reqJsonData, reqProt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respData).Replace("\r\n", "");
        }
        #endregion
        #region 提交购卡失败更新状态
        //提交购卡失败更新状态
        private void WeChatServerSubmitBuyGiftCardFail(string reqJsonStr, out string respJsonStr)
        {
            // Same entry sequence as the two handlers above. Only the condition type and the
            // required field differ.
            respJsonStr = string.Empty;
            CrmAppInterface respData = new CrmAppInterface();
            string errMsg = string.Empty;
            if ((reqJsonStr == null) || (reqJsonStr.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            AppHtml5Interface reqProt = new AppHtml5Interface();
            reqProt = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatPayReturnConditon reqJsonData = null;
            if ((reqProt != null) && (reqProt.data != null))
            {
                // The data member is parsed as WeChatPayReturnConditon. The same type name appears
                // nowhere else in this class.
                reqJsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatPayReturnConditon>(reqProt.data.ToString());
            }
            else
            {
            }
            if ((errMsg.Length == 0) && (reqJsonData == null))
            {
                errMsg = "非法请求：缺少必要参数data";
            }

            if (errMsg.Length == 0)
            {
                // The signature is verified before the code check below, so a bad signature wins
                // over a missing code.
                bool result = CrmPubUtils.CheckSign(reqJsonData, reqProt.timestamp, reqProt.sign, out errMsg);
                if (!result)
                {
                    errMsg = "签名失败";
                }
            }


            // code must be non-empty. A value of "" and a missing property both fail, because
            // deserialization leaves an absent string property null.
            if ((errMsg.Length == 0) && ((reqJsonData.code == null) || (!(reqJsonData.code.Length > 0))))
            {
                errMsg = "非法请求：缺少必要参数 券编码";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            // The state update happens entirely in WeChatBuyGiftCardProc. This handler only
            // guarantees a signed request with a code.
            WeChatBuyGiftCardProc.WeChatSubmitBuyGiftCardFail(out respData, reqJsonData, reqProt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respData).Replace("\r\n", "");
        }
        #endregion
        #region 获取公众号礼品卡购买记录
        //公众号获取礼品卡购买记录
        private void WeChatServerGetBuyGiftCardRecords(string reqJsonStr, out string respJsonStr)
        {
            // Same empty-body exit as the other handlers, but after it only the envelope is
            // parsed.
            respJsonStr = string.Empty;
            CrmAppInterface respData = new CrmAppInterface();
            string errMsg = string.Empty;
            if ((reqJsonStr == null) || (reqJsonStr.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            AppHtml5Interface reqProt = new AppHtml5Interface();
            // No data object, signature or field is checked here. The records lookup receives the
            // envelope exactly as parsed, and anything further is left to WeChatBuyGiftCardProc.
            reqProt = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (errMsg.Length > 0)
            {
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            // Unlike the handlers that pass a condition, this Proc call takes only the envelope
            // besides respData.
            WeChatBuyGiftCardProc.WeChatGetBuyGiftCardRecords(out respData, reqProt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respData).Replace("\r\n", "");
        }
        #endregion
        #region 公众号获取礼品卡购买规则
        //公众号获取礼品卡购买规则
        private void WeChatServerGetActivityGiftCardRule(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respData = new CrmAppInterface();
            string errMsg = string.Empty;
            if ((reqJsonStr == null) || (reqJsonStr.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            // The envelope is parsed first, and then its data member as a
            // WeChatBillDetailCondition.
            AppHtml5Interface reqProt = new AppHtml5Interface();
            reqProt = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatBillDetailCondition reqJsonData = null;
            if ((reqProt != null) && (reqProt.data != null))
            {
                reqJsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatBillDetailCondition>(reqProt.data.ToString());
            }
            else
            {
            }
            // A missing data member stops the request here, before CheckSign would be given a null
            // condition.
            if ((errMsg.Length == 0) && (reqJsonData == null))
            {
                errMsg = "非法请求：缺少必要参数data";
            }

            if (errMsg.Length == 0)
            {
                bool result = CrmPubUtils.CheckSign(reqJsonData, reqProt.timestamp, reqProt.sign, out errMsg);
                if (!result)
                {
                    errMsg = "签名失败";
                }
            }
            // billId must be strictly positive, so 0 and -1 are both refused with the order-number
            // message. The test runs only after the signature has passed.
            if ((errMsg.Length == 0) && (!(reqJsonData.billId > 0)))
            {
                errMsg = "非法请求：缺少必要参数 订单号";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            // The argument order differs from the neighbouring gift-card calls: the envelope comes
            // before the condition.
            WeChatBuyGiftCardProc.WeChatGetActivityGiftCardRule(out respData, reqProt, reqJsonData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respData).Replace("\r\n", "");
        }
        #endregion
        #region 公众号提交购买礼品卡
        //公众号提交购买活动礼品卡
        private void WeChatServerSubmitBuyActivityGiftCard(string reqJsonStr, out string respJsonStr)
        {
            // This is the most heavily validated handler in the class. After the usual parse and
            // signature steps, the rePay value chooses which group of fields is required.
            respJsonStr = string.Empty;
            CrmAppInterface respData = new CrmAppInterface();
            string errMsg = string.Empty;
            if ((reqJsonStr == null) || (reqJsonStr.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            AppHtml5Interface reqProt = new AppHtml5Interface();
            reqProt = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatPayGiftCardCondition reqJsonData = null;
            if ((reqProt != null) && (reqProt.data != null))
            {
                // Parsed into WeChatPayGiftCardCondition, which carries both the purchase fields
                // and the rePay, code and reFound fields tested below.
                reqJsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatPayGiftCardCondition>(reqProt.data.ToString());
            }
            else
            {
            }
            if ((errMsg.Length == 0) && (reqJsonData == null))
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            
            if (errMsg.Length == 0)
            {
                // The signature is checked before rePay is read, so every mode needs a valid
                // signature.
                bool result = CrmPubUtils.CheckSign(reqJsonData, reqProt.timestamp, reqProt.sign, out errMsg);
                if (!result)
                {
                    errMsg = "签名失败";
                }
            }

            // Any negative rePay is refused first. The mode branches below are reached only for
            // rePay 0 or above.
            if ((errMsg.Length == 0) && (reqJsonData.rePay < 0))
            {
                errMsg = "非法请求：缺少必要参数 rePay";
            }
            // rePay 0 requires the full set of purchase fields. For example, with billId 5 and
            // payAmount 0 the check stops at payAmount, and quantity and the fields after it are
            // never examined, because each test needs an empty errMsg.
            if ((errMsg.Length == 0) && (reqJsonData.rePay == 0))
            {
                // Although the field is named billId, its message refers to a rule ID. Zero and
                // negative values fail.
                if ((errMsg.Length == 0) && (!(reqJsonData.billId > 0)))
                {
                    errMsg = "非法请求：缺少必要参数 规则ID";
                }
                // payAmount, quantity and cardImgId use !(x > 0), while faceAmount and totalMoney
                // use x <= 0. For ordinary numbers both forms reject zero and negatives.
                if ((errMsg.Length == 0) && (!(reqJsonData.payAmount > 0)))
                {
                    errMsg = "非法请求：缺少必要参数 实际支付金额";
                }
                if ((errMsg.Length == 0) && (!(reqJsonData.quantity > 0)))
                {
                    errMsg = "非法请求：缺少必要参数 购买数量";
                }
                if ((errMsg.Length == 0) && (reqJsonData.faceAmount <= 0))
                {
                    errMsg = "非法请求：缺少必要参数 面值金额";
                }
                // code is required in modes 0, 1 and 2 alike, so every accepted rePay from 0 to 2
                // carries one.
                if ((errMsg.Length == 0) && ((reqJsonData.code == null) || (!(reqJsonData.code.Length > 0))))
                {
                    errMsg = "非法请求：缺少必要参数 订单号";
                }
                if ((errMsg.Length == 0) && (reqJsonData.totalMoney <= 0))
                {
                    errMsg = "非法请求：缺少必要参数 总金额";
                }
                if ((errMsg.Length == 0) && (!(reqJsonData.cardImgId > 0)))
                {
                    errMsg = "非法请求：缺少必要参数 卡面选择";
                }
                // timeStart and timeEnd are only tested for presence. Their text is not parsed as
                // a time here, and their order relative to each other is not compared.
                if ((errMsg.Length == 0) && ((reqJsonData.timeStart == null) || (!(reqJsonData.timeStart.Length > 0))))
                {
                    errMsg = "非法请求：缺少必要参数 开始时间";
                }
                if ((errMsg.Length == 0) && ((reqJsonData.timeEnd == null) || (!(reqJsonData.timeEnd.Length > 0))))
                {
                    errMsg = "非法请求：缺少必要参数 结束时间";
                }
            }
            // rePay 1 needs code and also a non-empty reFound. None of the purchase fields from
            // mode 0 are checked in this mode.
            if ((errMsg.Length == 0) && (reqJsonData.rePay == 1))
            {
                if ((errMsg.Length == 0) && ((reqJsonData.code == null) || (!(reqJsonData.code.Length > 0))))
                {
                    errMsg = "非法请求：缺少必要参数 订单号";
                }
                if ((errMsg.Length == 0) && ((reqJsonData.reFound == null) || (!(reqJsonData.reFound.Length > 0))))
                {
                    errMsg = "非法请求：缺少必要参数 reFound";
                }
            }
            // rePay 2 needs only code.
            if ((errMsg.Length == 0) && (reqJsonData.rePay == 2))
            {
                if ((errMsg.Length == 0) && ((reqJsonData.code == null) || (!(reqJsonData.code.Length > 0))))
                {
                    errMsg = "非法请求：缺少必要参数 订单号";
                }
            }
            // A rePay above 2 arrives here with only the signature and the non-negative check
            // applied, since none of the three mode branches matches it.
            if (errMsg.Length > 0)
            {
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            // The Proc receives the condition whatever its rePay, so how each mode is carried out
            // is decided there.
            WeChatBuyGiftCardProc.WeChatSubmitBuyActivityGiftCard(out respData, reqJsonData, reqProt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respData).Replace("\r\n", "");
        }
        #endregion
        #region 公众号获取我的账户数据
        //公众号获取我的账户数据
        private void WeChatServerGetMyAccount(string reqJsonStr, out string respJsonStr)
        {
            // Same entry sequence, with WeChatConditionOfYearMonth as the condition type.
            respJsonStr = string.Empty;
            CrmAppInterface respData = new CrmAppInterface();
            string errMsg = string.Empty;
            if ((reqJsonStr == null) || (reqJsonStr.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            AppHtml5Interface reqProt = new AppHtml5Interface();
            reqProt = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatConditionOfYearMonth reqJsonData = null;
            if ((reqProt != null) && (reqProt.data != null))
            {
                reqJsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatConditionOfYearMonth>(reqProt.data.ToString());
            }
            else
            {
            }
            // No missing-data check comes before the signature check in this handler. reqJsonData
            // reaches CheckSign exactly as parsed, so how an absent data member is treated depends
            // on CheckSign.
            if (errMsg.Length == 0)
            {
                bool result = CrmPubUtils.CheckSign(reqJsonData, reqProt.timestamp, reqProt.sign, out errMsg);
                if (!result)
                {
                    errMsg = "签名失败";
                }
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            // After the signature check, no field of the condition, year or month included, is
            // validated here. The envelope is passed before the condition.
            WeChatVipSaleBillProc.WeChatGetMyAccountInfo(out respData, reqProt, reqJsonData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respData).Replace("\r\n", "");
        }
        #endregion
        #region 公众号获取单据详情数据
        //公众号获取单据详情数据
        private void WeChatServerGetVipSaleBillDetail(string reqJsonStr, out string respJsonStr)
        {
            // Same entry sequence, with WeChatSellBillDetail as the condition type.
            respJsonStr = string.Empty;
            CrmAppInterface respData = new CrmAppInterface();
            string errMsg = string.Empty;
            if ((reqJsonStr == null) || (reqJsonStr.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            AppHtml5Interface reqProt = new AppHtml5Interface();
            reqProt = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatSellBillDetail reqJsonData = null;
            if ((reqProt != null) && (reqProt.data != null))
            {
                reqJsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatSellBillDetail>(reqProt.data.ToString());
            }
            else
            {
            }
            // Here the null condition is caught before signing, unlike in the account handler
            // above.
            if ((errMsg.Length == 0) && (reqJsonData == null))
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                bool result = CrmPubUtils.CheckSign(reqJsonData, reqProt.timestamp, reqProt.sign, out errMsg);
                if (!result)
                {
                    errMsg = "签名失败";
                }
            }

            // The only requirements are a data member and a valid signature. Any bill identifier
            // inside the condition is checked, if at all, by the Proc.
            if (errMsg.Length > 0)
            {
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            // The condition comes before the envelope, the reverse of the account call in the
            // handler above.
            WeChatVipSaleBillProc.WeChatGetVipSaleBillDetail(out respData, reqJsonData, reqProt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respData).Replace("\r\n", "");
        }
        #endregion
        #region 公众号注册会员卡
        /// <summary>
        /// Validates a membership-card registration in two stages. Envelope-level and field checks
        /// come first, then Check_OpenCard_In runs on an OpenCard built from the request, and only
        /// then does WeChatOpenCardProc do the work.
        /// </summary>
        private void WeChatServerOpenCardAPP(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respData = new CrmAppInterface();
            string errMsg = string.Empty;
            if ((reqJsonStr == null) || (reqJsonStr.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            AppHtml5Interface reqProt = new AppHtml5Interface();
            reqProt = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatOpenCardAPP reqJsonData = null;
            if ((reqProt != null) && (reqProt.data != null))
            {
                reqJsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatOpenCardAPP>(reqProt.data.ToString());
            }
            else
            {
            }
            if ((errMsg.Length == 0) && (reqJsonData == null))
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                 // Here the expected signature is computed by GetSign from the condition and the
                 // whole envelope, then compared with reqProt.sign. string.Equals on strings is
                 // ordinal and case-sensitive, and a null sign fails. The message text differs
                 // from the CheckSign handlers.
                 string sign = CrmPubUtils.GetSign(reqJsonData, reqProt);
                if ((reqProt.sign == null) || (!reqProt.sign.Equals(sign)))
                {
                    errMsg = "数字签名失败";
                }

            }
            // vipName, mobile and IDNumber must each be non-empty, tested in that order, so only
            // the first missing one is reported.
            if ((errMsg.Length == 0) && ((reqJsonData.vipName == null) || (reqJsonData.vipName.Length == 0)))
            {
                errMsg = "非法请求：缺少必要参数 会员姓名";
            }
            if ((errMsg.Length == 0) && ((reqJsonData.mobile == null) || (reqJsonData.mobile.Length == 0)))
            {
                errMsg = "非法请求：缺少必要参数 手机号";
            }
            if ((errMsg.Length == 0) && ((reqJsonData.IDNumber == null) || (reqJsonData.IDNumber.Length == 0)))
            {
                errMsg = "非法请求：缺少必要参数 身份证号";
            }

            // The first exit must come before the OpenCard is built, because the code below reads
            // reqJsonData fields and reqProt.unionid.
            if (errMsg.Length > 0)
            {
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            // The OpenCard combines three fields from the condition with unionid from the
            // envelope, not from the data member.
            OpenCard openCard = new OpenCard();
            string message = string.Empty;
            openCard.name = reqJsonData.vipName;
            openCard.idno = reqJsonData.IDNumber;
            openCard.unionid = reqProt.unionid;
            openCard.phone = reqJsonData.mobile;

            // errMsg is empty when this runs, because of the exit above. If the check returns
            // false, its message replaces errMsg word for word.
            bool checkResult = Check_OpenCard_In(out message, openCard);
            if (!checkResult)
            {
                errMsg = message;
            }
            // verifyCode is tested only after Check_OpenCard_In. A request that fails that check
            // reports its message even when the verify code is also missing.
            if ((errMsg.Length == 0) && ((reqJsonData.verifyCode == null) || (reqJsonData.verifyCode.Length == 0)))
            {
                errMsg = "非法请求：缺少必要参数 验证码";
            }

            // This second exit covers both the Check_OpenCard_In result and the verify code.
            if (errMsg.Length > 0)
            {
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            // Reached only after signature, field, identity and verify-code checks have all
            // passed.
            WeChatOpenCardProc.WeChatOpenCardAPP(out respData, reqJsonData, reqProt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respData).Replace("\r\n", "");
        }
        #endregion 

        #region 公众号绑定会员卡
        /// <summary>
        /// Follows the same two-stage shape as card registration, with Check_BindCard_In as the
        /// second stage and WeChatBindCardProc doing the work.
        /// </summary>
        private void WeChatServerBindCardAPP(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respData = new CrmAppInterface();
            string errMsg = string.Empty;
            if ((reqJsonStr == null) || (reqJsonStr.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            AppHtml5Interface reqProt = new AppHtml5Interface();
            reqProt = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatBindCard reqJsonData = null;
            if ((reqProt != null) && (reqProt.data != null))
            {
                reqJsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatBindCard>(reqProt.data.ToString());
            }
            else
            {
            }
            if ((errMsg.Length == 0) && (reqJsonData == null))
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                 // Uses the GetSign-and-compare form, as card registration does, rather than
                 // CheckSign, so the failure message is the digital-signature text.
                 string sign = CrmPubUtils.GetSign(reqJsonData, reqProt);
                if ((reqProt.sign == null) || (!reqProt.sign.Equals(sign)))
                {
                    errMsg = "数字签名失败";
                }

            }
            // vipNo is checked before mobile. Both must be non-empty before a BindCard is built.
            if ((errMsg.Length == 0) && ((reqJsonData.vipNo == null) || (reqJsonData.vipNo.Length == 0)))
            {
                errMsg = "非法请求：缺少必要参数 会员卡号";
            }
            if ((errMsg.Length == 0) && ((reqJsonData.mobile == null) || (reqJsonData.mobile.Length == 0)))
            {
                errMsg = "非法请求：缺少必要参数 手机号";
            }

            if (errMsg.Length > 0)
            {
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            BindCard bindCard = new BindCard();
            string message = string.Empty;
            bindCard.cardno = reqJsonData.vipNo;
            // BindCard.openid receives the envelope's unionid value. Keep this mapping if either
            // field changes, since Check_BindCard_In sees only the BindCard.
            bindCard.openid = reqProt.unionid;
            bindCard.phone = reqJsonData.mobile;

            // Runs with an empty errMsg. A false result passes its message straight into the
            // reply.
            bool checkResult = Check_BindCard_In(out message, bindCard);
            if (!checkResult)
            {
                errMsg = message;
            }
            // As in registration, the verify code is tested only after the bind check has passed.
            if ((errMsg.Length == 0) && ((reqJsonData.verifyCode == null) || (reqJsonData.verifyCode.Length == 0)))
            {
                errMsg = "非法请求：缺少必要参数 验证码";
            }

            if (errMsg.Length > 0)
            {
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            // The Proc receives the original condition and envelope, not the BindCard used for
            // checking.
            WeChatBindCardProc.WeChatBindCardAPP(out respData, reqJsonData, reqProt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respData).Replace("\r\n", "");
        }
        #endregion 

        #region 提交绑定二维码卡号
        /// <summary>
        /// Parses the body itself as WechatActivateCode, with no AppHtml5Interface envelope. There
        /// is therefore no timestamp or sign to verify, and no field is tested. Only a null result,
        /// from the JSON literal null, is refused.
        /// </summary>
        private void WeChatServerSubmitWeChatBindCode(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respData = new CrmAppInterface();
            string errMsg = string.Empty;
            if ((reqJsonStr == null) || (reqJsonStr.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            WechatActivateCode reqJsonData = new WechatActivateCode();
            // The instance created on the previous line is discarded and replaced by the parse
            // result.
            reqJsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<WechatActivateCode>(reqJsonStr);
            if ((errMsg.Length == 0) && (reqJsonData == null))
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            // This Proc call takes only the condition besides respData, since no envelope exists
            // on this path.
            WeChatVipInfoProc.WeChatSubmitWeChatBindCode(out respData,  reqJsonData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respData).Replace("\r\n", "");
        }
        #endregion 

        #region 获取 activeFromId
        /// <summary>
        /// Parses the envelope and requires a WechatFormID data object. No signature or field check
        /// is made before WeChatVipInfoProc receives both.
        /// </summary>
        private void WeChatServerSubmitFormID(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respData = new CrmAppInterface();
            string errMsg = string.Empty;
            if ((reqJsonStr == null) || (reqJsonStr.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            AppHtml5Interface reqProt = new AppHtml5Interface();
            reqProt = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WechatFormID reqJsonData = null;
            if ((reqProt != null) && (reqProt.data != null))
            {
                reqJsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<WechatFormID>(reqProt.data.ToString());
            }
            else
            {
            }
            if ((errMsg.Length == 0) && (reqJsonData == null))
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            // Only the missing-data case can reach this exit, because no signature or field check
            // runs in this handler.
            if (errMsg.Length > 0)
            {
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            // The envelope goes along with the condition, so the Proc has both.
            WeChatVipInfoProc.WeChatSubmitFormID(out respData, reqJsonData, reqProt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respData).Replace("\r\n", "");
        }
        #endregion 

        #region 公众号获取积分2（可过期）>>>>图片>>>>>>
        //公众号获获取<<<<图片优化>>>>>
        private void WeChatServerPictureJifen(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respData = new CrmAppInterface();
            string errMsg = string.Empty;
            if ((reqJsonStr == null) || (reqJsonStr.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            AppHtml5Interface reqProt = new AppHtml5Interface();
            reqProt = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // The condition type is WeChatPictureJifen_P. This handler has no signature step.
            WeChatPictureJifen_P reqJsonData = null;
            if ((reqProt != null) && (reqProt.data != null))
            {
                reqJsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatPictureJifen_P>(reqProt.data.ToString());
            }
            else
            {
            }
            if ((errMsg.Length == 0) && (reqJsonData == null))
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            // Only a hyid equal to zero is refused here. This is an equality test, unlike the > 0
            // tests used for the identifiers in other handlers.
            if ((errMsg.Length == 0) && (reqJsonData.hyid == 0))
            {
                errMsg = "非法请求：缺少必要参数 会员ID";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            // The condition is passed before the envelope, matching the other
            // WeChatVipCalcRSaleBillCent calls in this class.
            WeChatVipCalcRSaleBillCent.WeChatPictureJifen(out respData, reqJsonData,reqProt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respData).Replace("\r\n", "");
        }
        #endregion


        #region 公众号获取所有地址
        //获取所有地址
        private void WeChatServerGetPath(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respData = new CrmAppInterface();
            string errMsg = string.Empty;
            if ((reqJsonStr == null) || (reqJsonStr.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            AppHtml5Interface reqProt = new AppHtml5Interface();
            // Only the envelope is parsed. There is no data object, signature or field requirement
            // on this path.
            reqProt = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (errMsg.Length > 0)
            {
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            // The envelope goes to WeChatVipInfoProc together with a constant third argument of 1
            // that is fixed for this entry point.
            WeChatVipInfoProc.WeChatGetPath(out respData, reqProt,1);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respData).Replace("\r\n", "");
        }
        #endregion


        #region 公众号获取百度OCR信息
        //公众号获取百度OCR信息
        private void WeChatGetBaiDuOcrServer(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respData = new CrmAppInterface();
            string errMsg = string.Empty;
            if ((reqJsonStr == null) || (reqJsonStr.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            AppHtml5Interface reqProt = new AppHtml5Interface();
            // Like the address handler, this one parses only the envelope and applies no further
            // checks.
            reqProt = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (errMsg.Length > 0)
            {
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            // Any OCR input travels inside reqProt, since this handler extracts nothing from it.
            WeChatVipInfoProc.WeChatGetBaiDuOcr(out respData, reqProt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respData).Replace("\r\n", "");
        }
        #endregion


        #region 扫码领券30
        //扫码领券
        private void VipCalcRSaleBillCent(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respData = new CrmAppInterface();
            string errMsg = string.Empty;
            if ((reqJsonStr == null) || (reqJsonStr.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            AppHtml5Interface reqProt = new AppHtml5Interface();
            reqProt = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatSaleBillQrCodeInfo reqJsonData = null;
            if ((reqProt != null) && (reqProt.data != null))
            {
                // The data member is parsed as WeChatSaleBillQrCodeInfo.
                reqJsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatSaleBillQrCodeInfo>(reqProt.data.ToString());
            }
            else
            {
            }
            if ((errMsg.Length == 0) && (reqJsonData == null))
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                // The signature must pass before the QR code is examined.
                bool result = CrmPubUtils.CheckSign(reqJsonData, reqProt.timestamp, reqProt.sign, out errMsg);
                if (!result)
                {
                    errMsg = "签名失败";
                }
            }

            // qrCode must be non-empty. A missing property leaves it null, and both null and ""
            // are refused.
            if ((errMsg.Length == 0) && (reqJsonData.qrCode == null || reqJsonData.qrCode.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数 二维码";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
      
            // Reached through its fully qualified name. The Proc gets the condition and the
            // envelope and fills respData.
            CRMAppServerProc.src.Crm.Server.WeChatSDProc.VipCalcRSaleBillCent(out respData, reqJsonData, reqProt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respData).Replace("\r\n", "");
        }
        #endregion
        #region 公众号获取图片积分调整
        //公众号获取图片积分调整
        private void WeChatServerGetPicturePointChange(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respData = new CrmAppInterface();
            string errMsg = string.Empty;
            if ((reqJsonStr == null) || (reqJsonStr.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            AppHtml5Interface reqProt = new AppHtml5Interface();
            reqProt = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatConditionOfYearMonthCent reqJsonData = null;
            if ((reqProt != null) && (reqProt.data != null))
            {
                // WeChatConditionOfYearMonthCent is parsed here and again in the Baidu
                // picture-point handler below.
                reqJsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatConditionOfYearMonthCent>(reqProt.data.ToString());
            }
            else
            {
            }
            if ((errMsg.Length == 0) && (reqJsonData == null))
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                bool result = CrmPubUtils.CheckSign(reqJsonData, reqProt.timestamp, reqProt.sign, out errMsg);
                if (!result)
                {
                    errMsg = "签名失败";
                }
            }
            // yearmonth is only checked for presence. Its format is not parsed here.
            if ((errMsg.Length == 0) && ((reqJsonData.yearmonth == null) || (reqJsonData.yearmonth.Length == 0)))
            {
                errMsg = "非法请求：缺少必要参数 月份";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            // Shares its validation with the Baidu handler below. Only the Proc method called
            // differs.
            WeChatVipCalcRSaleBillCent.WeChatGetPicturePointChange(out respData, reqJsonData, reqProt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respData).Replace("\r\n", "");
        }
        #endregion
        #region 公众号獲取电子印章积分
        //公众号获取电子印章积分
        private void WeChatServerVipConfirmPicturePointDZYZ(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respData = new CrmAppInterface();
            string errMsg = string.Empty;
            if ((reqJsonStr == null) || (reqJsonStr.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            AppHtml5Interface reqProt = new AppHtml5Interface();
            reqProt = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatConfirmJifenDzyz_P reqJsonData = null;
            if ((reqProt != null) && (reqProt.data != null))
            {
                // The data member is parsed as WeChatConfirmJifenDzyz_P.
                reqJsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatConfirmJifenDzyz_P>(reqProt.data.ToString());
            }
            else
            {
            }
            if ((errMsg.Length == 0) && (reqJsonData == null))
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                // The signature is checked before the three required fields below.
                bool result = CrmPubUtils.CheckSign(reqJsonData, reqProt.timestamp, reqProt.sign, out errMsg);
                if (!result)
                {
                    errMsg = "签名失败";
                }
            }

            // billid and clientType must both be strictly positive, and they are checked in that
            // order, so a request with both at zero reports only billid.
            if ((errMsg.Length == 0) && (!(reqJsonData.billid > 0)))
            {
                errMsg = "非法请求：缺少必要参数，积分上传数据编号";
            }
            if ((errMsg.Length == 0) && (!(reqJsonData.clientType > 0)))
            {
                errMsg = "非法请求：：缺少必要参数，户端类型";
            }
            // string.IsNullOrEmpty gives the same result as the null-or-zero-length tests in the
            // other handlers.
            if ((errMsg.Length == 0) && (string.IsNullOrEmpty(reqJsonData.yzToken)))
            {
                errMsg = "非法请求：缺少必要参数,印章认证Token";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            // Reached only with a positive billid, a positive clientType and a non-empty yzToken.
            WeChatVipCalcRSaleBillCent.WeChatVipConfirmJifen_DZYZ(out respData, reqJsonData, reqProt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respData).Replace("\r\n", "");
        }
        #endregion
        #region 公众号获取图片积分调整
        //公众号获取图片积分调整
        private void WeChatServerGetbaiduPicturePointChange(string reqJsonStr, out string respJsonStr)
        {
            // Same validation sequence as WeChatServerGetPicturePointChange, using the same
            // condition type.
            respJsonStr = string.Empty;
            CrmAppInterface respData = new CrmAppInterface();
            string errMsg = string.Empty;
            if ((reqJsonStr == null) || (reqJsonStr.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            AppHtml5Interface reqProt = new AppHtml5Interface();
            reqProt = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatConditionOfYearMonthCent reqJsonData = null;
            if ((reqProt != null) && (reqProt.data != null))
            {
                reqJsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatConditionOfYearMonthCent>(reqProt.data.ToString());
            }
            else
            {
            }
            if ((errMsg.Length == 0) && (reqJsonData == null))
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                bool result = CrmPubUtils.CheckSign(reqJsonData, reqProt.timestamp, reqProt.sign, out errMsg);
                if (!result)
                {
                    errMsg = "签名失败";
                }
            }
            // yearmonth must be non-empty. This is the only field checked after the signature.
            if ((errMsg.Length == 0) && ((reqJsonData.yearmonth == null) || (reqJsonData.yearmonth.Length == 0)))
            {
                errMsg = "非法请求：缺少必要参数 月份";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            // The only difference from the earlier picture-point handler is this Proc method.
            WeChatVipCalcRSaleBillCent.WeChatGetPicturebaiduPointChange(out respData, reqJsonData, reqProt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respData).Replace("\r\n", "");
        }
        #endregion
        #region 公众号删除图片积分调整
        //公众号删除图片积分调整
        private void WeChatServerDeletePicturePointChange(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respData = new CrmAppInterface();
            string errMsg = string.Empty;
            if ((reqJsonStr == null) || (reqJsonStr.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            AppHtml5Interface reqProt = new AppHtml5Interface();
            reqProt = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatConditionOfYearMonthCentDelete reqJsonData = null;
            if ((reqProt != null) && (reqProt.data != null))
            {
                // Parsed into WeChatConditionOfYearMonthCentDelete, a separate type from the one
                // the query handlers use.
                reqJsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatConditionOfYearMonthCentDelete>(reqProt.data.ToString());
            }
            else
            {
            }
            if ((errMsg.Length == 0) && (reqJsonData == null))
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                // The signature must pass before jlbh is read.
                bool result = CrmPubUtils.CheckSign(reqJsonData, reqProt.timestamp, reqProt.sign, out errMsg);
                if (!result)
                {
                    errMsg = "签名失败";
                }
            }
            // jlbh must be strictly positive, so 0 and any negative value are refused. The message
            // reused here refers to a month.
            if ((errMsg.Length == 0) && (!(reqJsonData.jlbh > 0)))
            {
                errMsg = "非法请求：缺少必要参数 月份";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = this.SpellFailJson(CrmIAppConstDef.API_STATUS.API_STATUS_FAIL, errMsg);
                return;
            }
            // The Proc receives only a signed condition with a positive jlbh, together with the
            // envelope.
            WeChatVipCalcRSaleBillCent.WeChatDeletePicturePointChange(out respData, reqJsonData, reqProt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respData).Replace("\r\n", "");
        }
        #endregion

    }
}
