/*
 * Handler methods of the WeChatInterface HTTP handler cover complaint follow-ups, gift exchange,
 * parking payment, code coupons, card binding and member queries. Each one takes a request JSON
 * string and returns a response JSON string through an out parameter. Most of them run the same
 * pipeline: reject empty input, parse the outer AppHtml5Interface envelope, parse its data member
 * into a request-specific type, verify the signature with CrmPubUtils.CheckSign, then check
 * required fields. One crmInfo string carries the first error, and every later check is skipped
 * once it is non-empty; an error becomes a SpellFailJson reply built with 2. On success the
 * request and envelope go to a processing class whose CrmAppInterface result is serialized and
 * stripped of CRLF pairs.
 */
using BravaLia.Crm.AppServer;
using Newtonsoft.Json;
using System;
using System.Web;
using System.Web.SessionState;

namespace CrmAppServerWeb
{
    public partial class WeChatInterface : IHttpHandler
    {
        #region 微信端接口
        /// <summary>
        /// 投诉回访管理
        /// </summary>
        private void WeChatServerSubmitComplaintReturn(string reqJsonStr, out string respJsonStr)
        {
            // An out parameter must be assigned on every path, and setting it first covers the
            // early return below as well as the later branches.
            respJsonStr = string.Empty;
            // This instance is replaced on the success path, because the processor hands back its
            // own response through an out parameter.
            CrmAppInterface response = new CrmAppInterface();
            string crmInfo = string.Empty;
            // Only null or zero-length input is rejected here, before any JSON parsing.
            // Whitespace-only text passes this check and reaches the deserializer.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                crmInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, crmInfo);
                return;
            }
            //package Json object
            AppHtml5Interface jsData = new AppHtml5Interface();
            // Malformed JSON makes Newtonsoft throw a JsonReaderException, which this method does
            // not catch. The JSON text "null" yields a null envelope, which the next check
            // handles.
            jsData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatComplaintReturn reqJsData = null;
            // Both the envelope and its data member must be present. data is turned back into text
            // with ToString and parsed a second time into the typed request.
            if (jsData != null && jsData.data != null)
            {
                reqJsData = JsonConvert.DeserializeObject<WeChatComplaintReturn>(jsData.data.ToString());
            }
            // Each check below repeats the crmInfo.Length == 0 guard, so only the first failing
            // check writes the message and later ones cannot overwrite it. A missing envelope or
            // missing data both end up here.
            if (crmInfo.Length == 0 && reqJsData == null)
            {
                crmInfo = "非法请求：缺少必要参数data";
            }
            //check sign
            if (crmInfo.Length == 0)
            {
                // The signature is checked against the parsed data object together with the
                // envelope's timestamp and sign. CheckSign also writes crmInfo through its out
                // parameter, so a true result with a non-empty message would still stop the
                // request at the final branch.
                bool bRet = CrmPubUtils.CheckSign(reqJsData, jsData.timestamp, jsData.sign, out crmInfo);
                if (!bRet)
                {
                    // On failure, whatever message CheckSign produced is replaced by the fixed
                    // signature-failure text.
                    crmInfo = "签名失败";
                }
            }
            // Field checks run only after the signature passes. The form !(x > 0) rejects zero and
            // negatives alike; for example billId 0 fails here, and returnFlag is then never
            // looked at.
            if (crmInfo.Length == 0 && !(reqJsData.billId > 0))
            {
                crmInfo = "非法请求：缺少必要参数 记录编号";
            }
            // The follow-up result must also be positive: returnFlag 1 passes, while 0 or a
            // missing field (which deserializes to the default 0 for a numeric type) fails.
            if (crmInfo.Length == 0 && !(reqJsData.returnFlag > 0))
            {
                crmInfo = "非法请求：缺少必要参数 回访结果";
            }
            // This is the single decision point: any recorded error becomes a failure reply,
            // otherwise the processor runs.
            if (crmInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, crmInfo);
            }
            else
            {
                // The processor receives both the typed request and the whole envelope, so values
                // outside data, such as timestamp and sign, are still available to it.
                WeChatComplaintsProc.WeChatSubmitComplaintReturn(out response, reqJsData, jsData);
                // The response is serialized by the platform helper, and every CRLF pair is
                // removed so the reply is a single line; lone line feeds are left as they are.
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(response).Replace("\r\n", "");
            }
        }

        /// <summary>
        /// 提交普通兑换礼品
        /// </summary>
        private void WeChatServerSubmitNormalExchangeGift(string reqJsonStr, out string respJsonStr)
        {
            // Same envelope, data and signature pipeline as the complaint handler, with its own
            // request type and three required fields.
            respJsonStr = string.Empty;
            CrmAppInterface response = new CrmAppInterface();
            string crmInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                crmInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, crmInfo);
                return;
            }
            //package Json object
            AppHtml5Interface jsData = new AppHtml5Interface();
            jsData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatNormalExchangeGift reqJsData = null;
            if (jsData != null && jsData.data != null)
            {
                reqJsData = JsonConvert.DeserializeObject<WeChatNormalExchangeGift>(jsData.data.ToString());
            }
            if (crmInfo.Length == 0 && reqJsData == null)
            {
                crmInfo = "非法请求：缺少必要参数data";
            }
            //check sign
            if (crmInfo.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(reqJsData, jsData.timestamp, jsData.sign, out crmInfo);
                if (!bRet)
                {
                    crmInfo = "签名失败";
                }
            }
            // The checks run in order billId, giftId, giftNumber, each requiring a value above
            // zero. For example billId 5, giftId 0 and giftNumber 0 reports only the gift ID
            // message.
            if (crmInfo.Length == 0 && !(reqJsData.billId > 0))
            {
                crmInfo = "非法请求：缺少必要参数 记录编号";
            }
            if (crmInfo.Length == 0 && !(reqJsData.giftId > 0))
            {
                crmInfo = "非法请求：缺少必要参数 礼品ID";
            }
            // giftNumber 0 is rejected as missing rather than treated as an empty exchange, so at
            // least one gift must be requested.
            if (crmInfo.Length == 0 && !(reqJsData.giftNumber > 0))
            {
                crmInfo = "非法请求：缺少必要参数 礼品数量";
            }
            if (crmInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, crmInfo);
            }
            else
            {
                // WeChatCanExchangeGiftProc also serves the two exchange-detail handlers further
                // down.
                WeChatCanExchangeGiftProc.WeChatSubmitNormalExchangeGift(out response, reqJsData, jsData);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(response).Replace("\r\n", "");
            }
        }

        /// <summary>
        /// 获取礼品详情数据
        /// </summary>
        private void WeChatServerGetGiftInfoDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface response = new CrmAppInterface();
            string crmInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                crmInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, crmInfo);
                return;
            }
            //package Json object
            AppHtml5Interface jsData = new AppHtml5Interface();
            jsData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetGiftInfo reqJsData = null;
            if (jsData != null && jsData.data != null)
            {
                reqJsData = JsonConvert.DeserializeObject<WeChatGetGiftInfo>(jsData.data.ToString());
            }
            if (crmInfo.Length == 0 && reqJsData == null)
            {
                crmInfo = "非法请求：缺少必要参数data";
            }
            //check sign
            if (crmInfo.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(reqJsData, jsData.timestamp, jsData.sign, out crmInfo);
                if (!bRet)
                {
                    crmInfo = "签名失败";
                }
            }

            // giftId is the only field validated for the gift detail request; any other fields in
            // data go to the processor unchecked.
            if (crmInfo.Length == 0 && !(reqJsData.giftId > 0))
            {
                crmInfo = "非法请求：缺少必要参数 礼品ID";
            }

            if (crmInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, crmInfo);
            }
            else
            {
                // The typed request and the envelope are handed to WeChatGiftInfoProc.
                WeChatGiftInfoProc.WeChatGetGiftInfoDetail(out response, reqJsData, jsData);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(response).Replace("\r\n", "");
            }
        }


        /// <summary>
        /// 微信支付停车费
        /// </summary>
        private void WeChatServerSubmitParkingPayment(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface response = new CrmAppInterface();
            string crmInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                crmInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, crmInfo);
                return;
            }
            //package Json object
            AppHtml5Interface jsData = new AppHtml5Interface();
            jsData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatPayConditionPark reqJsData = null;
            if (jsData != null && jsData.data != null)
            {
                reqJsData = JsonConvert.DeserializeObject<WeChatPayConditionPark>(jsData.data.ToString());
            }
            if (crmInfo.Length == 0 && reqJsData == null)
            {
                crmInfo = "非法请求：缺少必要参数data";
            }
            //check sign
            if (crmInfo.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(reqJsData, jsData.timestamp, jsData.sign, out crmInfo);
                if (!bRet)
                {
                    crmInfo = "签名失败";
                }
            }
            // rePay only has to be non-negative: -1 fails here, while 0, 1 and larger values pass.
            if (crmInfo.Length == 0 && !(reqJsData.rePay >= 0))
            {
                crmInfo = "非法请求：缺少必要参数 rePay";
            }
            // Only rePay 0 requires order number, code, amount, start and end time. For example
            // rePay 1 skips all five checks and goes straight to the processor with whatever those
            // fields hold.
            if (crmInfo.Length == 0 && reqJsData.rePay == 0)
            {
                // The inner checks keep the same first-failure rule, so a request missing both
                // orderNo and code reports only the order number.
                if (crmInfo.Length == 0 && !(reqJsData.orderNo != null && reqJsData.orderNo.Length > 0))
                {
                    crmInfo = "非法请求：缺少必要参数  停车场账单号";
                }
                if (crmInfo.Length == 0 && !(reqJsData.code != null && reqJsData.code.Length > 0))
                {
                    crmInfo = "非法请求：缺少必要参数 编码";
                }
                // Money must be strictly positive, so an amount of 0 is reported as missing.
                if (crmInfo.Length == 0 && !(reqJsData.Money > 0))
                {
                    crmInfo = "非法请求：缺少必要参数 金额";
                }

                // timeStart and timeEnd only have to be non-empty strings; their format is not
                // checked here.
                if (crmInfo.Length == 0 && !(reqJsData.timeStart != null && reqJsData.timeStart.Length > 0))
                {
                    crmInfo = "非法请求：缺少必要参数 开始时间";
                }
                if (crmInfo.Length == 0 && !(reqJsData.timeEnd != null && reqJsData.timeEnd.Length > 0))
                {
                    crmInfo = "非法请求：缺少必要参数 结束时间";
                }
            }
            if (crmInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, crmInfo);
            }
            else
            {
                // Parking payment goes to WeChatMyCarProc, unlike the other handlers here.
                WeChatMyCarProc.WeChatSubmitParkingPayment(out response, reqJsData, jsData);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(response).Replace("\r\n", "");
            }
        }
        /// <summary>
        /// 获取普通兑换详情数据
        /// </summary>
        private void WeChatServerGetNormalExchangeGiftDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface response = new CrmAppInterface();
            string crmInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                crmInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, crmInfo);
                return;
            }
            //package Json object
            AppHtml5Interface jsData = new AppHtml5Interface();
            jsData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetNormalGiftDetail reqJsData = null;
            if (jsData != null && jsData.data != null)
            {
                reqJsData = JsonConvert.DeserializeObject<WeChatGetNormalGiftDetail>(jsData.data.ToString());
            }
            if (crmInfo.Length == 0 && reqJsData == null)
            {
                crmInfo = "非法请求：缺少必要参数data";
            }
            //check sign
            if (crmInfo.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(reqJsData, jsData.timestamp, jsData.sign, out crmInfo);
                if (!bRet)
                {
                    crmInfo = "签名失败";
                }
            }
            // billId is required to be positive here, though its message names a rule ID rather
            // than a record number.
            if (crmInfo.Length == 0 && !(reqJsData.billId > 0))
            {
                crmInfo = "非法请求：缺少必要参数 规则ID";
            }
            if (crmInfo.Length == 0 && !(reqJsData.giftId > 0))
            {
                crmInfo = "非法请求：缺少必要参数 礼品ID";
            }
            if (crmInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, crmInfo);
            }
            else
            {
                // Normal exchange detail goes to the same processor class as the exchange
                // submission.
                WeChatCanExchangeGiftProc.WeChatGetNormalExchangeGiftDetail(out response, reqJsData, jsData);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(response).Replace("\r\n", "");
            }
        }

        /// <summary>
        /// 获取积分兑换详情数据
        /// </summary>
        private void WeChatServerGetExchangeGiftDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface response = new CrmAppInterface();
            string crmInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                crmInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, crmInfo);
                return;
            }
            //package Json object
            AppHtml5Interface jsData = new AppHtml5Interface();
            jsData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // The points-exchange detail reuses the WeChatGetNormalGiftDetail request type and the
            // same billId and giftId checks as the previous handler.
            WeChatGetNormalGiftDetail reqJsData = null;
            if (jsData != null && jsData.data != null)
            {
                reqJsData = JsonConvert.DeserializeObject<WeChatGetNormalGiftDetail>(jsData.data.ToString());
            }
            if (crmInfo.Length == 0 && reqJsData == null)
            {
                crmInfo = "非法请求：缺少必要参数data";
            }
            //check sign
            if (crmInfo.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(reqJsData, jsData.timestamp, jsData.sign, out crmInfo);
                if (!bRet)
                {
                    crmInfo = "签名失败";
                }
            }
            if (crmInfo.Length == 0 && !(reqJsData.billId > 0))
            {
                crmInfo = "非法请求：缺少必要参数 规则ID";
            }
            if (crmInfo.Length == 0 && !(reqJsData.giftId > 0))
            {
                crmInfo = "非法请求：缺少必要参数 礼品ID";
            }
            if (crmInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, crmInfo);
            }
            else
            {
                // The only difference from the normal-exchange detail handler is the processor
                // method called here.
                WeChatCanExchangeGiftProc.WeChatGetExchangeGiftDetail(out response, reqJsData, jsData);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(response).Replace("\r\n", "");
            }
        }
        #endregion
        #region 卡券相关
        /// <summary>
        /// 获取券详情
        /// </summary>
        private void WeChatServerGetOfferCodeCouponRule(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface response = new CrmAppInterface();
            string crmInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                crmInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, crmInfo);
                return;
            }
            //package Json object
            AppHtml5Interface jsData = new AppHtml5Interface();
            jsData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatConditionOfRule reqJsData = null;
            if (jsData != null && jsData.data != null)
            {
                reqJsData = JsonConvert.DeserializeObject<WeChatConditionOfRule>(jsData.data.ToString());
            }
            if (crmInfo.Length == 0 && reqJsData == null)
            {
                crmInfo = "非法请求：缺少必要参数data";
            }
            //check sign
            if (crmInfo.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(reqJsData, jsData.timestamp, jsData.sign, out crmInfo);
                if (!bRet)
                {
                    crmInfo = "签名失败";
                }
            }
            // No field is checked after the signature, so a data object without brandId is still
            // processed with that member's default value.
            if (crmInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, crmInfo);
            }
            else
            {
                // Only brandId is taken from the typed request; the rest of data reaches the
                // processor only through the envelope.
                WeChatCodeCouponProc.WeChatGetOfferCodeCouponRule(out response, reqJsData.brandId, jsData);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(response).Replace("\r\n", "");
            }
        }


        /// <summary>
        /// 获取券详情
        /// </summary>
        private void WeChatServerGetOfferCodeCouponRuleAPP(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface response = new CrmAppInterface();
            string crmInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                crmInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, crmInfo);
                return;
            }
            //package Json object
            AppHtml5Interface jsData = new AppHtml5Interface();
            jsData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatConditionOfRuleAPP reqJsData = null;
            if (jsData != null && jsData.data != null)
            {
                reqJsData = JsonConvert.DeserializeObject<WeChatConditionOfRuleAPP>(jsData.data.ToString());
            }
            if (crmInfo.Length == 0 && reqJsData == null)
            {
                crmInfo = "非法请求：缺少必要参数data";
            }
            //check sign
            if (crmInfo.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(reqJsData, jsData.timestamp, jsData.sign, out crmInfo);
                if (!bRet)
                {
                    crmInfo = "签名失败";
                }
            }
            if (crmInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, crmInfo);
            }
            else
            {
                // The APP variant additionally passes storeId, after the envelope, so the argument
                // order differs from the data fields.
                WeChatCodeCouponProc.WeChatGetOfferCodeCouponRuleAPP(out response, reqJsData.brandId, jsData, reqJsData.storeId);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(response).Replace("\r\n", "");
            }
        }


        /// <summary>
        /// 获取券详情
        /// </summary>
        private void WeChatServerGetCodeCouponDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface response = new CrmAppInterface();
            string crmInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                crmInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, crmInfo);
                return;
            }
            //package Json object
            AppHtml5Interface jsData = new AppHtml5Interface();
            jsData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatConditionOfFaceValue reqJsData = null;
            if (jsData != null && jsData.data != null)
            {
                reqJsData = JsonConvert.DeserializeObject<WeChatConditionOfFaceValue>(jsData.data.ToString());
            }
            if (crmInfo.Length == 0 && reqJsData == null)
            {
                crmInfo = "非法请求：缺少必要参数data";
            }
            //check sign
            if (crmInfo.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(reqJsData, jsData.timestamp, jsData.sign, out crmInfo);
                if (!bRet)
                {
                    crmInfo = "签名失败";
                }
            }
            // Both id and giftPackageFlag must be positive; id 3 with giftPackageFlag 0 fails on
            // the flag.
            if (crmInfo.Length == 0 && !(reqJsData.id > 0))
            {
                crmInfo = "非法请求：缺少必要参数id";
            }
            if (crmInfo.Length == 0 && !(reqJsData.giftPackageFlag > 0))
            {
                crmInfo = "非法请求：缺少必要参数礼包标记";
            }
            if (crmInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, crmInfo);
            }
            else
            {
                // The typed request and the envelope go to WeChatCodeCouponProc.
                WeChatCodeCouponProc.WeChatGetCodeCouponDetail(out response, reqJsData, jsData);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(response).Replace("\r\n", "");
            }
        }

        /// <summary>
        /// 领取卡券奖励
        /// </summary>
        private void WeChatServerReceiveCodeCoupon(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface response = new CrmAppInterface();
            string crmInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                crmInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, crmInfo);
                return;
            }
            //package Json object
            AppHtml5Interface jsData = new AppHtml5Interface();
            jsData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatSubmitCodeCouponData reqJsData = null;
            if (jsData != null && jsData.data != null)
            {
                reqJsData = JsonConvert.DeserializeObject<WeChatSubmitCodeCouponData>(jsData.data.ToString());
            }
            if (crmInfo.Length == 0 && reqJsData == null)
            {
                crmInfo = "非法请求：缺少必要参数data";
            }
            //check sign
            if (crmInfo.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(reqJsData, jsData.timestamp, jsData.sign, out crmInfo);
                if (!bRet)
                {
                    crmInfo = "签名失败";
                }
            }
            // The checks run in order billId, codeCouponId, faceValue, quantity, giftPackageFlag,
            // and the first failure decides the message.
            if (crmInfo.Length == 0 && !(reqJsData.billId > 0))
            {
                crmInfo = "非法请求：缺少必要参数billId";
            }
            if (crmInfo.Length == 0 && !(reqJsData.codeCouponId > 0))
            {
                crmInfo = "非法请求：缺少必要参数codeCouponId";
            }
            // faceValue rejects only negatives, so 0 is accepted, whereas quantity must exceed
            // zero. For example faceValue 0 with quantity 1 passes, but faceValue 0 with quantity
            // 0 fails with the quantity message.
            if (crmInfo.Length == 0 && reqJsData.faceValue < 0)
            {
                crmInfo = "非法请求：缺少必要参数faceValue";
            }
            if (crmInfo.Length == 0 && !(reqJsData.quantity > 0))
            {
                crmInfo = "非法请求：参数quantity必须大于0";
            }
            // giftPackageFlag must be positive here too, matching the coupon detail handler.
            if (crmInfo.Length == 0 && !(reqJsData.giftPackageFlag > 0))
            {
                crmInfo = "非法请求：缺少必要参数礼包标记";
            }
            if (crmInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, crmInfo);
            }
            else
            {
                // Claiming a coupon is handled by WeChatCodeCouponProc, using the validated
                // request and the envelope.
                WeChatCodeCouponProc.WeChatReceiveCodeCoupon(out response, reqJsData, jsData);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(response).Replace("\r\n", "");
            }
        }
        /// <summary>
        /// 获取券账户动态
        /// </summary>
        private void WeChatServerGetCodeCouponAccount(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface response = new CrmAppInterface();
            string crmInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                crmInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, crmInfo);
                return;
            }

            //package Json object
            AppHtml5Interface jsData = new AppHtml5Interface();
            // Neither data nor the signature is checked in this handler, so the parsed envelope is
            // passed on as is, and it is null when the text is the JSON literal "null".
            jsData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            // Nothing sets crmInfo after the empty-input check, so any input that parses reaches
            // the processor.
            if (crmInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, crmInfo);
            }
            else
            {
                // The account query receives only the envelope.
                WeChatCodeCouponProc.WeChatGetCodeCouponAccount(out response, jsData);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(response).Replace("\r\n", "");
            }
        }
        #endregion
        #region 特殊模块
        /// <summary>
        /// 代驾停车缴费记录查询
        /// </summary>
        private void WeChatServerGetParkingPaymentRecords(string reqJsonStr, out string respJsonStr)
        {
            // Unlike most handlers, this one has no empty-input check, so reqJsonStr goes straight
            // to the deserializer.
            respJsonStr = string.Empty;
            CrmAppInterface response = new CrmAppInterface();
            string crmInfo = string.Empty;

            //package Json object
            AppHtml5Interface jsData = new AppHtml5Interface();
            jsData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (crmInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, crmInfo);
            }
            else
            {
                // Only the envelope is passed, with no data parsing or signature check in this
                // method.
                WeChatBuyCouponProc.WeChatGetParkingPaymentRecords(out response, jsData);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(response).Replace("\r\n", "");
            }
        }
        /// <summary>
        /// 微信获取代驾停车缴费失败记录
        /// </summary>
        private void WeChatServerGetParkingPaymentFailRecords(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface response = new CrmAppInterface();
            string crmInfo = string.Empty;

            //package Json object
            AppHtml5Interface jsData = new AppHtml5Interface();
            // As in the previous handler, there is no empty-input, data or signature check.
            jsData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (crmInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, crmInfo);
            }
            else
            {
                // The failed-payment records query uses the same processor class as the payment
                // records query.
                WeChatBuyCouponProc.WeChatGetParkingPaymentFailRecords(out response, jsData);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(response).Replace("\r\n", "");
            }
        }

        #endregion

        #region 绑卡模块
        /// <summary>
        /// 绑定卡
        /// </summary>
        private void WeChatServerGetBoundCard(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface response = new CrmAppInterface();
            string crmInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                crmInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, crmInfo);
                return;
            }

            //package Json object
            AppHtml5Interface jsData = new AppHtml5Interface();
            // Only the envelope is parsed; the bound card query validates nothing beyond non-empty
            // input.
            jsData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (crmInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, crmInfo);
            }
            else
            {
                // The envelope is handed to WeChatBindCardProc without a typed request.
                WeChatBindCardProc.WeChatGetBoundCard(out response, jsData);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(response).Replace("\r\n", "");
            }
        }


        /// <summary>
        /// 查询卡券
        /// </summary>
        private void WeChatServerGetCouponList(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface response = new CrmAppInterface();
            string crmInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                crmInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, crmInfo);
                return;
            }
            //package Json object
            AppHtml5Interface jsData = new AppHtml5Interface();
            // Only non-empty input is required; data and the signature are not examined here.
            jsData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (crmInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, crmInfo);
            }
            else
            {
                // Both list handlers in this file call WeChatGetVipCardInfo and differ only in the
                // value passed here: 4 in this one, 6 in the member list.
                WeChatVipInfoProc.WeChatGetVipCardInfo(out response, jsData, 4);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(response).Replace("\r\n", "");
            }
        }
        #endregion
        #region 会员模块

        /// <summary>
        /// 会员别人所发卡券列表
        /// </summary>
        private void WeChatServerMemberCouponList(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface response = new CrmAppInterface();
            string crmInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                crmInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, crmInfo);
                return;
            }
            //package Json object
            AppHtml5Interface jsData = new AppHtml5Interface();
            // The parsing and missing checks are the same as in the coupon list handler above.
            jsData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (crmInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, crmInfo);
            }
            else
            {
                // This passes 6 to the shared method, where the coupon list handler passes 4.
                WeChatVipInfoProc.WeChatGetVipCardInfo(out response, jsData, 6);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(response).Replace("\r\n", "");
            }
        }

        /// <summary>
        /// 查询交易明细
        /// </summary>
        private void WeChatServerGetVipSaleDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface response = new CrmAppInterface();
            string crmInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                crmInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, crmInfo);
                return;
            }
            //package Json object
            AppHtml5Interface jsData = new AppHtml5Interface();
            jsData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatConditionMonth reqJsData = null;
            if (jsData != null && jsData.data != null)
            {
                reqJsData = JsonConvert.DeserializeObject<WeChatConditionMonth>(jsData.data.ToString());
            }
            if (crmInfo.Length == 0 && reqJsData == null)
            {
                crmInfo = "非法请求：缺少必要参数data";
            }
            //check sign
            if (crmInfo.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(reqJsData, jsData.timestamp, jsData.sign, out crmInfo);
                if (!bRet)
                {
                    crmInfo = "签名失败";
                }
            }
            // months only has to be non-negative: 0 passes, -1 fails.
            if (crmInfo.Length == 0 && !(reqJsData.months >= 0))
            {
                crmInfo = "非法请求：缺少必要参数月份";
            }
            if (crmInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, crmInfo);
            }
            else
            {
                // The sale detail query gets the typed request with months and the envelope.
                WeChatVipSaleBillProc.WeChatGetSaleDetail(out response, reqJsData, jsData);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(response).Replace("\r\n", "");
            }
        }
        #endregion

        #region 一期重新绑卡
        /// <summary>
        /// 一期重新绑卡并发券
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitFirstBoundCard(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface response = new CrmAppInterface();
            string crmInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                crmInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, crmInfo);
                return;
            }
            //package Json object
            AppHtml5Interface jsData = new AppHtml5Interface();
            jsData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatChangeFirstCardCon reqJsData = null;
            if (jsData != null && jsData.data != null)
            {
                reqJsData = JsonConvert.DeserializeObject<WeChatChangeFirstCardCon>(jsData.data.ToString());
            }
            if (crmInfo.Length == 0 && reqJsData == null)
            {
                crmInfo = "非法请求：缺少必要参数data";
            }
            //check sign
            if (crmInfo.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(reqJsData, jsData.timestamp, jsData.sign, out crmInfo);
                if (!bRet)
                {
                    crmInfo = "签名失败";
                }
            }
            // vipId is accepted from 0 upward, so a request whose vipId is 0 or absent (and
            // deserialized to 0) still passes; only negative values fail.
            if (crmInfo.Length == 0 && !(reqJsData.vipId >= 0))
            {
                crmInfo = "非法请求：缺少必要参数会员id";
            }
            if (crmInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, crmInfo);
            }
            else
            {
                // Rebinding and coupon issuing are both done by WeChatVipInfoProc, which receives
                // the typed request and the envelope.
                WeChatVipInfoProc.WeChatSubmitFirstBoundCard(out response, reqJsData, jsData);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(response).Replace("\r\n", "");
            }
        }

        #endregion
    }
}
