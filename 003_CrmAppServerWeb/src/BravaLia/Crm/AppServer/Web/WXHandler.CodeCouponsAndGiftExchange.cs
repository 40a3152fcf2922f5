/*
 * Turns signed JSON requests from the WeChat and app front ends into calls on the CRM processing
 * classes, and returns each reply as a JSON string. The areas covered are complaint returns, gift
 * exchange, code coupons, parking payment, bound cards, benefits, lotteries and member sales.
 * Every handler follows one path: reject a null or empty body, deserialize the outer
 * AppHtml5Interface envelope and, where the operation needs input, parse the envelope's data
 * member again into an operation-specific type. That inner object, together with the envelope's
 * timestamp and sign, goes to CrmPubUtils.CheckSign before any field rule runs. Rules write into
 * one message string, and the first failure wins because each later rule runs only while that
 * string is empty. On failure SpellFailJson builds the reply with the object-not-found code;
 * otherwise a Proc class fills an out CrmAppInterface that is serialized into respJsonStr.
 */
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using System.Web;

namespace BravaLia.Crm.AppServer.Web
{
    public partial class WXHandler : IHttpHandler
    {
        /// <summary>
        /// Handles a complaint-return submission: after the signature check it requires a positive
        /// billId and returnFlag, then passes the inner object and the envelope to
        /// WeChatComplaintsProc.WeChatSubmitComplaintReturn.
        /// </summary>
        private void WeChatServerSubmitComplaintReturn(String reqJsonStr,out string respJsonStr)
        {
            // respJsonStr is an out parameter, so it is set first; every return path, including
            // the early ones, then leaves it assigned.
            respJsonStr = string.Empty;
            // The Proc call takes retData as an out argument and must assign it there, so this
            // instance is never read by that call and is unused on the failure paths.
            CrmAppInterface retData = new CrmAppInterface();
            // treatStr holds the first validation failure; while it stays empty the request is
            // still acceptable and later rules keep running.
            string treatStr = string.Empty;
            // A null or zero-length body fails at once, before any JSON parsing is attempted.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                treatStr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                return;
            }
            else
            {
                AppHtml5Interface shuhe = new AppHtml5Interface();
				// The deserialized envelope replaces the instance created just above, so shuhe is
				// null when the text parses to a JSON null; malformed JSON raises a Newtonsoft
				// exception that this method does not catch.
				shuhe=JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatComplaintReturn jieCon = null;
                // Both the envelope and its data member must exist before data is turned back into
                // text with ToString and parsed a second time into the operation's own type;
                // otherwise jieCon stays null.
                if(shuhe!=null&&shuhe.data!=null){
                    jieCon = JsonConvert.DeserializeObject<WeChatComplaintReturn>(shuhe.data.ToString());
                }
                // Reporting the missing inner object here sets treatStr, so every later rule that
                // dereferences jieCon or shuhe is skipped.
                if (treatStr.Length == 0 && jieCon == null)
                    treatStr = "非法请求：缺少必要参数data";
                if (treatStr.Length == 0)
                {
                    // CheckSign takes the typed inner object plus the envelope's timestamp and
                    // sign, and may write treatStr through its out parameter. If it returns true
                    // but leaves a non-empty message, the field rules below are skipped and that
                    // message becomes the failure reply.
                    bool sign = CrmPubUtils.CheckSign(jieCon, shuhe.timestamp, shuhe.sign, out treatStr);
                    // On a false result the fixed signature-failure text replaces whatever
                    // CheckSign wrote.
                    if (!sign)
                        treatStr = "签名失败";
                }
                // The negated comparison rejects zero as well as negatives, so billId must be at
                // least 1 to get past this rule.
                if (treatStr.Length == 0 && !(jieCon.billId > 0))
                {
                    treatStr = "非法请求：缺少必要参数 记录编号";
                }
                // returnFlag follows the same rule; for example billId 12 with returnFlag 0 clears
                // the previous check and fails here with the follow-up-result message.
                if (treatStr.Length == 0 && !(jieCon.returnFlag > 0))
                {
                    treatStr = "非法请求：缺少必要参数 回访结果";
                }
               // Any message set above, whether for missing data, a bad signature or a field rule,
               // is returned with the same ERROR_OBJECT_NOT_FOUND code.
               if (treatStr.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                    return;
                }
                // The Proc method receives both the typed inner object and the whole envelope, so
                // the envelope's other members stay available to it.
                WeChatComplaintsProc.WeChatSubmitComplaintReturn(out retData, jieCon,shuhe);
                // Json_ToShortDateString serializes the result, and every CR-LF pair is then
                // removed from the text before it is returned.
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");
            }
        }
        /// <summary>
        /// Handles a gift exchange submission: after the signature check it needs positive billId,
        /// giftId and giftNumber, tested in that order, then calls
        /// WeChatCanExchangeGiftProc.WeChatSubmitNormalExchangeGift.
        /// </summary>
        private void WeChatServerSubmitNormalExchangeGift(String reqJsonStr,out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retData = new CrmAppInterface();
            string treatStr = string.Empty;
            // Same empty-body rule as the other handlers; no envelope is built on this path.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                treatStr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                return;
            }
            else
            {
                AppHtml5Interface shuhe = new AppHtml5Interface();
				shuhe=JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatNormalExchangeGift jieCon = null;
                if(shuhe!=null&&shuhe.data!=null){
                    // WeChatNormalExchangeGift is the inner type here, so the signature is
                    // computed over this type's fields rather than the complaint type's.
                    jieCon = JsonConvert.DeserializeObject<WeChatNormalExchangeGift>(shuhe.data.ToString());
                }
                if (treatStr.Length == 0 && jieCon == null)
                    treatStr = "非法请求：缺少必要参数data";
                if (treatStr.Length == 0)
                {
                    bool sign = CrmPubUtils.CheckSign(jieCon, shuhe.timestamp, shuhe.sign, out treatStr);
                    if (!sign)
                        treatStr = "签名失败";
                }
                // Each rule repeats the empty-message guard, which keeps jieCon from being
                // dereferenced once it is known to be null.
                if (treatStr.Length == 0 && !(jieCon.billId > 0))
                {
                    treatStr = "非法请求：缺少必要参数 记录编号";
                }
                if (treatStr.Length == 0 && !(jieCon.giftId > 0))
                {
                    treatStr = "非法请求：缺少必要参数 礼品ID";
                }
                // Example: billId 3, giftId 5, giftNumber 0 clears the first two rules and stops
                // here with the quantity message; a negative count is rejected the same way.
                if (treatStr.Length == 0 && !(jieCon.giftNumber > 0))
                {
                    treatStr = "非法请求：缺少必要参数 礼品数量";
                }
               if (treatStr.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                    return;
                }
                // Reached only while treatStr is empty, so jieCon is non-null and all three
                // identifiers are at least 1 when the exchange is submitted.
                WeChatCanExchangeGiftProc.WeChatSubmitNormalExchangeGift(out retData, jieCon,shuhe);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");
            }
        }
        /// <summary>
        /// Looks up gift details: after the signature check the only field rule is a positive
        /// giftId, and the result comes from WeChatGiftInfoProc.WeChatGetGiftInfoDetail.
        /// </summary>
        private void WeChatServerGetGiftInfoDetail(String reqJsonStr,out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retData = new CrmAppInterface();
            string treatStr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                treatStr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                return;
            }
            else
            {
                AppHtml5Interface shuhe = new AppHtml5Interface();
				shuhe=JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatGetGiftInfo jieCon = null;
                if(shuhe!=null&&shuhe.data!=null){
                    jieCon = JsonConvert.DeserializeObject<WeChatGetGiftInfo>(shuhe.data.ToString());
                }
                if (treatStr.Length == 0 && jieCon == null)
                    treatStr = "非法请求：缺少必要参数data";
                if (treatStr.Length == 0)
                {
                    // The signature covers the WeChatGetGiftInfo object as deserialized, before
                    // giftId is examined.
                    bool sign = CrmPubUtils.CheckSign(jieCon, shuhe.timestamp, shuhe.sign, out treatStr);
                    if (!sign)
                        treatStr = "签名失败";
                }
                // giftId 0 or below fails here; no other field of the inner object is checked
                // before the lookup.
                if (treatStr.Length == 0 && !(jieCon.giftId > 0))
                {
                    treatStr = "非法请求：缺少必要参数 礼品ID";
                }
               if (treatStr.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                    return;
                }
                // The inner object and the envelope are passed together, as in the submission
                // handlers.
                WeChatGiftInfoProc.WeChatGetGiftInfoDetail(out retData, jieCon,shuhe);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");
            }
        }
        /// <summary>
        /// Handles a parking payment submission, where rePay decides how much is validated: a
        /// negative value is rejected, zero requires five further fields, and a positive value
        /// skips them.
        /// </summary>
        private void WeChatServerSubmitParkingPayment(String reqJsonStr,out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retData = new CrmAppInterface();
            string treatStr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                treatStr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                return;
            }
            else
            {
                AppHtml5Interface shuhe = new AppHtml5Interface();
				shuhe=JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatPayConditionPark jieCon = null;
                if(shuhe!=null&&shuhe.data!=null){
                    // The data member is parsed into WeChatPayConditionPark, whose fields drive
                    // the rePay-dependent rules below.
                    jieCon = JsonConvert.DeserializeObject<WeChatPayConditionPark>(shuhe.data.ToString());//停车余额缴费
                }
								
                if (treatStr.Length == 0 && jieCon == null)
                    treatStr = "非法请求：缺少必要参数data";
                if (treatStr.Length == 0)
                {
                    bool sign = CrmPubUtils.CheckSign(jieCon, shuhe.timestamp, shuhe.sign, out treatStr);
                    if (!sign)
                        treatStr = "签名失败";
                }
                // Only a negative rePay is rejected here; zero and positive values move on to the
                // next rule.
                if (treatStr.Length == 0 && jieCon.rePay < 0)
                {
                    treatStr = "非法请求：缺少必要参数 rePay";
                }				
                // Only when rePay is exactly zero are the order number, code, amount and start and
                // end times required; with rePay 1 none of them is checked and the request goes
                // straight to the Proc call.
                if (treatStr.Length == 0 && jieCon.rePay == 0)
                {
					// The inner rules repeat the guard, so only the first missing field is
					// reported, and an empty string counts as missing just like null.
					if (treatStr.Length == 0 && (jieCon.orderNo == null || jieCon.orderNo.Length <= 0))
					{
						treatStr = "非法请求：缺少必要参数  停车场账单号";
					}
					if (treatStr.Length == 0 && (jieCon.code == null || jieCon.code.Length <= 0))
					{
						treatStr = "非法请求：缺少必要参数 编码";
					}
					// Money must be above zero; for example orderNo and code present with Money 0
					// stops here before the time fields are examined.
					if (treatStr.Length == 0 && !(jieCon.Money > 0))
					{
						treatStr = "非法请求：缺少必要参数 金额";
					}
					// timeStart and timeEnd are only required to be non-empty strings; this method
					// does not parse or compare them.
					if (treatStr.Length == 0 && (jieCon.timeStart == null || jieCon.timeStart.Length <= 0))
					{
						treatStr = "非法请求：缺少必要参数 开始时间";
					}
					if (treatStr.Length == 0 && (jieCon.timeEnd == null || jieCon.timeEnd.Length <= 0))
					{
						treatStr = "非法请求：缺少必要参数 结束时间";
					}
                }
               // Messages from the rePay rules and from the five field rules all leave through
               // this one failure reply.
               if (treatStr.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                    return;
                }
                // WeChatMyCarProc receives the inner object with rePay as it arrived, together
                // with the envelope.
                WeChatMyCarProc.WeChatSubmitParkingPayment(out retData, jieCon,shuhe);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");
            }
        }
        /// <summary>
        /// Fetches normal exchange gift details: requires positive billId and giftId after the
        /// signature check, then calls WeChatCanExchangeGiftProc.WeChatGetNormalExchangeGiftDetail.
        /// </summary>
        private void WeChatServerGetNormalExchangeGiftDetail(String reqJsonStr,out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retData = new CrmAppInterface();
            string treatStr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                treatStr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                return;
            }
            else
            {
                AppHtml5Interface shuhe = new AppHtml5Interface();
				shuhe=JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatGetNormalGiftDetail jieCon = null;
                // WeChatGetNormalGiftDetail is the inner type here and in the next handler, so
                // both sign and validate the same fields.
                if(shuhe!=null&&shuhe.data!=null){
                    jieCon = JsonConvert.DeserializeObject<WeChatGetNormalGiftDetail>(shuhe.data.ToString());
                }
                if (treatStr.Length == 0 && jieCon == null)
                    treatStr = "非法请求：缺少必要参数data";
                if (treatStr.Length == 0)
                {
                    bool sign = CrmPubUtils.CheckSign(jieCon, shuhe.timestamp, shuhe.sign, out treatStr);
                    if (!sign)
                        treatStr = "签名失败";
                }
                // billId must be at least 1; its message names a rule ID rather than a record
                // number, unlike the exchange submission handler.
                if (treatStr.Length == 0 && !(jieCon.billId > 0))
                {
                    treatStr = "非法请求：缺少必要参数 规则ID";
                }
                if (treatStr.Length == 0 && !(jieCon.giftId > 0))
                {
                    treatStr = "非法请求：缺少必要参数 礼品ID";
                }
               if (treatStr.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                    return;
                }
                // Reached with jieCon non-null and both identifiers at least 1.
                WeChatCanExchangeGiftProc.WeChatGetNormalExchangeGiftDetail(out retData, jieCon,shuhe);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");
            }
        }
        /// <summary>
        /// Uses the same inner type and rules as WeChatServerGetNormalExchangeGiftDetail; only the
        /// Proc method differs, WeChatGetExchangeGiftDetail.
        /// </summary>
        private void WeChatServerGetExchangeGiftDetail(String reqJsonStr,out string respJsonStr)
        {
			respJsonStr = string.Empty;
            CrmAppInterface retData = new CrmAppInterface();
            string treatStr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                treatStr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                return;
            }
            else
            {
                AppHtml5Interface shuhe = new AppHtml5Interface();
				shuhe=JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatGetNormalGiftDetail jieCon = null;
                if(shuhe!=null&&shuhe.data!=null){
                    jieCon = JsonConvert.DeserializeObject<WeChatGetNormalGiftDetail>(shuhe.data.ToString());
                }
                if (treatStr.Length == 0 && jieCon == null)
                    treatStr = "非法请求：缺少必要参数data";
                if (treatStr.Length == 0)
                {
                    bool sign = CrmPubUtils.CheckSign(jieCon, shuhe.timestamp, shuhe.sign, out treatStr);
                    if (!sign)
                        treatStr = "签名失败";
                }
				// billId is checked before giftId, so a request with both at zero reports only the
				// billId message.
				if (treatStr.Length == 0 && !(jieCon.billId > 0))
                {
                    treatStr = "非法请求：缺少必要参数 规则ID";
                }
                if (treatStr.Length == 0 && !(jieCon.giftId > 0))
                {
                    treatStr = "非法请求：缺少必要参数 礼品ID";
                }
               if (treatStr.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                    return;
                }
                // The result is serialized the same way as in the other handlers, with CR-LF pairs
                // removed.
                WeChatCanExchangeGiftProc.WeChatGetExchangeGiftDetail(out retData, jieCon,shuhe);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");
            }
        }
		/// <summary>
		/// Queries offer code-coupon rules: needs the inner object and a valid signature but
		/// applies no field rule, and passes only brandId to the Proc method, not the whole inner
		/// object.
		/// </summary>
		private void WeChatServerGetOfferCodeCouponRule(String reqJsonStr,out string respJsonStr)
        {
			respJsonStr = string.Empty;
            CrmAppInterface retData = new CrmAppInterface();
            string treatStr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                treatStr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                return;
            }
            else
            {
                AppHtml5Interface shuhe = new AppHtml5Interface();
				shuhe=JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatConditionOfRule jieCon = null;
                if(shuhe!=null&&shuhe.data!=null){
                    // WeChatConditionOfRule is parsed only so it can be signed and so brandId can
                    // be read from it.
                    jieCon = JsonConvert.DeserializeObject<WeChatConditionOfRule>(shuhe.data.ToString());
                }
                if (treatStr.Length == 0 && jieCon == null)
                    treatStr = "非法请求：缺少必要参数data";
                if (treatStr.Length == 0)
                {
                    // The signature covers the whole inner object even though only brandId is used
                    // afterwards.
                    bool sign = CrmPubUtils.CheckSign(jieCon, shuhe.timestamp, shuhe.sign, out treatStr);
                    if (!sign)
                        treatStr = "签名失败";
                }
               if (treatStr.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                    return;
                }
                // brandId is forwarded as it arrived, including zero or a negative value, since no
                // rule above constrains it.
                WeChatCodeCouponProc.WeChatGetOfferCodeCouponRule(out retData,jieCon.brandId,shuhe);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");
            }
        }
		/// <summary>
		/// App variant of the rule query: same flow, but the inner type also carries storeId, and
		/// both brandId and storeId go to WeChatGetOfferCodeCouponRuleAPP.
		/// </summary>
		private void WeChatServerGetOfferCodeCouponRuleAPP(String reqJsonStr,out string respJsonStr)
        {
			respJsonStr = string.Empty;
            CrmAppInterface retData = new CrmAppInterface();
            string treatStr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                treatStr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                return;
            }
            else
            {
                AppHtml5Interface shuhe = new AppHtml5Interface();
				shuhe=JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatConditionOfRuleAPP jieCon = null;
                if(shuhe!=null&&shuhe.data!=null){
                    // WeChatConditionOfRuleAPP replaces WeChatConditionOfRule here, so the
                    // signature is computed over the app type's fields.
                    jieCon = JsonConvert.DeserializeObject<WeChatConditionOfRuleAPP>(shuhe.data.ToString());
                }
                if (treatStr.Length == 0 && jieCon == null)
                    treatStr = "非法请求：缺少必要参数data";
                if (treatStr.Length == 0)
                {
                    bool sign = CrmPubUtils.CheckSign(jieCon, shuhe.timestamp, shuhe.sign, out treatStr);
                    if (!sign)
                        treatStr = "签名失败";
                }
               if (treatStr.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                    return;
                }
                // The argument order differs from the non-app call: the envelope sits between
                // brandId and storeId.
                WeChatCodeCouponProc.WeChatGetOfferCodeCouponRuleAPP(out retData,jieCon.brandId,shuhe,jieCon.storeId);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");
            }
        }
		/// <summary>
		/// Fetches code-coupon details: after the signature check it requires a positive id and a
		/// positive giftPackageFlag, then calls WeChatCodeCouponProc.WeChatGetCodeCouponDetail.
		/// </summary>
		private void WeChatServerGetCodeCouponDetail(String reqJsonStr,out string respJsonStr)
        {
			respJsonStr = string.Empty;
            CrmAppInterface retData = new CrmAppInterface();
            string treatStr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                treatStr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                return;
            }
            else
            {
                AppHtml5Interface shuhe = new AppHtml5Interface();
				shuhe=JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatConditionOfFaceValue jieCon = null;
                if(shuhe!=null&&shuhe.data!=null){
                    jieCon = JsonConvert.DeserializeObject<WeChatConditionOfFaceValue>(shuhe.data.ToString());
                }
                if (treatStr.Length == 0 && jieCon == null)
                    treatStr = "非法请求：缺少必要参数data";
                if (treatStr.Length == 0)
                {
                    bool sign = CrmPubUtils.CheckSign(jieCon, shuhe.timestamp, shuhe.sign, out treatStr);
                    if (!sign)
                        treatStr = "签名失败";
                }
			   	// id must be at least 1; zero and negatives get the id message.
			   	if (treatStr.Length == 0 && !(jieCon.id > 0))
                {
                    treatStr = "非法请求：缺少必要参数id";
                }
				// giftPackageFlag is held to the same rule as an identifier: 0 fails, so a request
				// must send a positive flag value.
				if (treatStr.Length == 0 && !(jieCon.giftPackageFlag > 0))
                {
                    treatStr = "非法请求：缺少必要参数礼包标记";
                }
               if (treatStr.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                    return;
                }
                WeChatCodeCouponProc.WeChatGetCodeCouponDetail(out retData,jieCon,shuhe);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");
            }
        }
		/// <summary>
		/// Handles receiving a code coupon: after the signature check it applies five rules in
		/// order, billId, codeCouponId, faceValue, quantity and giftPackageFlag, then calls
		/// WeChatCodeCouponProc.WeChatReceiveCodeCoupon.
		/// </summary>
		private void WeChatServerReceiveCodeCoupon(String reqJsonStr,out string respJsonStr)
        {
			respJsonStr = string.Empty;
            CrmAppInterface retData = new CrmAppInterface();
            string treatStr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                treatStr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                return;
            }
            else
            {
                AppHtml5Interface shuhe = new AppHtml5Interface();
				shuhe=JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatSubmitCodeCouponData jieCon = null;
                if(shuhe!=null&&shuhe.data!=null){
                    // WeChatSubmitCodeCouponData carries every field the five rules below examine.
                    jieCon = JsonConvert.DeserializeObject<WeChatSubmitCodeCouponData>(shuhe.data.ToString());
                }
                if (treatStr.Length == 0 && jieCon == null)
                    treatStr = "非法请求：缺少必要参数data";
                if (treatStr.Length == 0)
                {
                    bool sign = CrmPubUtils.CheckSign(jieCon, shuhe.timestamp, shuhe.sign, out treatStr);
                    if (!sign)
                        treatStr = "签名失败";
                }
				if (treatStr.Length == 0 && !(jieCon.billId > 0))
                {
                    // billId and codeCouponId must both be at least 1.
                    treatStr = "非法请求：缺少必要参数billId";
                }
				if (treatStr.Length == 0 && !(jieCon.codeCouponId > 0))
                {
                    treatStr = "非法请求：缺少必要参数codeCouponId";
                }
				// faceValue only has to be non-negative, so a face value of 0 passes while -1
				// fails; the message still speaks of a missing parameter.
				if (treatStr.Length == 0 && jieCon.faceValue < 0)
                {
                    treatStr = "非法请求：缺少必要参数faceValue";
                }
				// quantity 1 passes, and quantity 0 or less fails with a message stating that it
				// must be greater than zero.
				if (treatStr.Length == 0 && (jieCon.quantity <= 0))
                {
                    treatStr = "非法请求：参数quantity必须大于0";
                }
                // Example: billId 8, codeCouponId 2, faceValue 0, quantity 1 and giftPackageFlag 0
                // pass the first four rules and are rejected here.
                if (treatStr.Length == 0 && !(jieCon.giftPackageFlag > 0))
                {
                    treatStr = "非法请求：缺少必要参数礼包标记";
                }
               if (treatStr.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                    return;
                }
                // Reached only when all five rules hold, with the inner object and the envelope
                // passed together.
                WeChatCodeCouponProc.WeChatReceiveCodeCoupon(out retData,jieCon,shuhe);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");
            }
        }
		/// <summary>
		/// Fetches the code-coupon account: reads no inner data object, and after the empty-body
		/// rule passes the envelope unchanged to WeChatCodeCouponProc.WeChatGetCodeCouponAccount.
		/// </summary>
		private void WeChatServerGetCodeCouponAccount(String reqJsonStr,out string respJsonStr)
        {
			respJsonStr = string.Empty;
            CrmAppInterface retData = new CrmAppInterface();
            string treatStr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                treatStr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                return;
            }
            else
            {
                AppHtml5Interface shuhe = new AppHtml5Interface();
				// The envelope is the only parsed input here; it is null if the text parses to a
				// JSON null, and it is passed on as it is.
				shuhe=JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
			   if (treatStr.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                    return;
                }
                // Whatever this call puts in retData is serialized the same way as in the signed
                // handlers.
                WeChatCodeCouponProc.WeChatGetCodeCouponAccount(out retData,shuhe);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");
            }
        }
		/// <summary>
		/// Fetches parking payment records by deserializing the envelope and passing it to
		/// WeChatBuyCouponProc.WeChatGetParkingPaymentRecords; this request has no inner data type.
		/// </summary>
		private void WeChatServerGetParkingPaymentRecords(String reqJsonStr,out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retData = new CrmAppInterface();
            string treatStr = string.Empty;
            
                AppHtml5Interface shuhe = new AppHtml5Interface();
                // The envelope comes straight from the body text, and a JSON null makes shuhe null
                // before it is passed on.
                shuhe = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                if (treatStr.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                    return;
                }
                // Note that the Proc class is WeChatBuyCouponProc, not WeChatMyCarProc, which
                // handles the payment submission.
                WeChatBuyCouponProc.WeChatGetParkingPaymentRecords(out retData, shuhe);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");
            
        }
        /// <summary>
        /// Same flow as WeChatServerGetParkingPaymentRecords, differing only in calling
        /// WeChatGetParkingPaymentFailRecords.
        /// </summary>
        private void WeChatServerGetParkingPaymentFailRecords(String reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retData = new CrmAppInterface();
            string treatStr = string.Empty;

            AppHtml5Interface shuhe = new AppHtml5Interface();
            shuhe = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (treatStr.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                return;
            }
            // The failed-records result goes through the same serialization and CR-LF removal.
            WeChatBuyCouponProc.WeChatGetParkingPaymentFailRecords(out retData, shuhe);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");

        }
        /// <summary>
        /// Fetches bound cards: after the empty-body rule the envelope goes unchanged to
        /// WeChatBindCardProc.WeChatGetBoundCard.
        /// </summary>
        private void WeChatServerGetBoundCard(String reqJsonStr,out string respJsonStr)
        {
			respJsonStr = string.Empty;
            CrmAppInterface retData = new CrmAppInterface();
            string treatStr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                treatStr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                return;
            }
            else
            {
                AppHtml5Interface shuhe = new AppHtml5Interface();
				shuhe=JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
			   if (treatStr.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                    return;
                }
                // No inner object is parsed, so the Proc method works only from the envelope.
                WeChatBindCardProc.WeChatGetBoundCard(out retData,shuhe);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");
            }
        }
        /// <summary>
        /// Fetches a coupon list by calling WeChatVipInfoProc.WeChatGetVipCardInfo with the literal
        /// 4 as its third argument.
        /// </summary>
        private void WeChatServerGetCouponList(String reqJsonStr,out string respJsonStr)
        {
			respJsonStr = string.Empty;
            CrmAppInterface retData = new CrmAppInterface();
            string treatStr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                treatStr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                return;
            }
            else
            {
                AppHtml5Interface shuhe = new AppHtml5Interface();
				shuhe=JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
			   if (treatStr.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                    return;
                }
                // WeChatServerMemberCouponList makes this same call with 6 instead of 4, and that
                // literal is the only difference between the two handlers.
                WeChatVipInfoProc.WeChatGetVipCardInfo(out retData,shuhe,4);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");
            }
        }
        /// <summary>
        /// Same envelope-only flow as WeChatServerGetCouponList, passing 6 as the third argument of
        /// WeChatGetVipCardInfo.
        /// </summary>
        private void WeChatServerMemberCouponList(String reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retData = new CrmAppInterface();
            string treatStr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                treatStr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                return;
            }
            else
            {
                AppHtml5Interface shuhe = new AppHtml5Interface();
                shuhe = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                if (treatStr.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                    return;
                }
                WeChatVipInfoProc.WeChatGetVipCardInfo(out retData, shuhe, 6);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");
            }
        }
		/// <summary>
		/// Fetches member sales detail: after the signature check months must be zero or more, then
		/// WeChatVipSaleBillProc.WeChatGetSaleDetail is called.
		/// </summary>
		private void WeChatServerGetVipSaleDetail(String reqJsonStr,out string respJsonStr)
        {
			respJsonStr = string.Empty;
            CrmAppInterface retData = new CrmAppInterface();
            string treatStr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                treatStr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                return;
            }
            else
            {
                AppHtml5Interface shuhe = new AppHtml5Interface();
				shuhe=JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatConditionMonth jieCon = null;
                if(shuhe!=null&&shuhe.data!=null){
                    // WeChatConditionMonth supplies the months value checked below.
                    jieCon = JsonConvert.DeserializeObject<WeChatConditionMonth>(shuhe.data.ToString());
                }
                if (treatStr.Length == 0 && jieCon == null)
                    treatStr = "非法请求：缺少必要参数data";
                if (treatStr.Length == 0)
                {
                    bool sign = CrmPubUtils.CheckSign(jieCon, shuhe.timestamp, shuhe.sign, out treatStr);
                    if (!sign)
                        treatStr = "签名失败";
                }
				// Unlike most rules here this one uses >= 0, so months 0 passes and only a
				// negative value such as -1 fails.
				if(treatStr.Length==0&&!(jieCon.months>=0))
				{
					treatStr="非法请求：缺少必要参数月份";
				}
               if (treatStr.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                    return;
                }
                // The Proc call receives months as sent, with the envelope.
                WeChatVipSaleBillProc.WeChatGetSaleDetail(out retData, jieCon,shuhe);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");
            }
        }
		/// <summary>
		/// Submits the first bound card: after the signature check only a negative vipId is
		/// rejected, then WeChatVipInfoProc.WeChatSubmitFirstBoundCard is called.
		/// </summary>
		private void WeChatServerSubmitFirstBoundCard(String reqJsonStr,out string respJsonStr)
        {
			respJsonStr = string.Empty;
            CrmAppInterface retData = new CrmAppInterface();
            string treatStr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                treatStr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                return;
            }
            else
            {
                AppHtml5Interface shuhe = new AppHtml5Interface();
                shuhe = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatChangeFirstCardCon jieCon = null;
                if(shuhe!=null&&shuhe.data!=null){
                    // WeChatChangeFirstCardCon is the inner type signed and checked here.
                    jieCon = JsonConvert.DeserializeObject<WeChatChangeFirstCardCon>(shuhe.data.ToString());
                }
                if (treatStr.Length == 0 && jieCon == null)
                    treatStr = "非法请求：缺少必要参数data";
                if (treatStr.Length == 0)
                {
                    bool sign = CrmPubUtils.CheckSign(jieCon, shuhe.timestamp, shuhe.sign, out treatStr);
                    if (!sign)
                        treatStr = "签名失败";
                }
				// Only a negative vipId fails; vipId 0 passes this rule and reaches the Proc call.
				if (treatStr.Length == 0 && jieCon.vipId < 0)
                {
                    treatStr = "非法请求：缺少必要参数会员id";
                }
               if (treatStr.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                    return;
                }
                WeChatVipInfoProc.WeChatSubmitFirstBoundCard(out retData, jieCon,shuhe);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");
            }
        }
        /// <summary>
        /// Fetches benefit card types: after the empty-body rule the envelope goes unchanged to
        /// WeChatVipCardBenefitsProc.WeChatGetBenefitsVipType.
        /// </summary>
        private void WeChatServerGetBenefitsVipType(String reqJsonStr,out string respJsonStr)
        {
			respJsonStr = string.Empty;
            CrmAppInterface retData = new CrmAppInterface();
            string treatStr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                treatStr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                return;
            }
            else
            {
                AppHtml5Interface shuhe = new AppHtml5Interface();
				shuhe=JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
			   if (treatStr.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                    return;
                }
                // Both benefits handlers use WeChatVipCardBenefitsProc, but only the list handler
                // below parses and signs an inner object.
                WeChatVipCardBenefitsProc.WeChatGetBenefitsVipType(out retData, shuhe);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");
            }
        }
		/// <summary>
		/// Fetches the benefits list for a card type: after the signature check vipType must be -1
		/// or above, then WeChatVipCardBenefitsProc.WeChatGetBenefitsListByType is called.
		/// </summary>
		private void WeChatServerGetBenefitsListByType(String reqJsonStr,out string respJsonStr)
        {
			respJsonStr = string.Empty;
            CrmAppInterface retData = new CrmAppInterface();
            string treatStr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                treatStr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                return;
            }
            else
            {
                AppHtml5Interface shuhe = new AppHtml5Interface();
				shuhe=JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatBenefitsListCon jieCon = null;
                if(shuhe!=null&&shuhe.data!=null){
                    // WeChatBenefitsListCon carries the vipType checked below.
                    jieCon = JsonConvert.DeserializeObject<WeChatBenefitsListCon>(shuhe.data.ToString());//按会员卡类型获取会员权益列表
                }
                if (treatStr.Length == 0 && jieCon == null)
                    treatStr = "非法请求：缺少必要参数data";
                if (treatStr.Length == 0)
                {
                    bool sign = CrmPubUtils.CheckSign(jieCon, shuhe.timestamp, shuhe.sign, out treatStr);
                    if (!sign)
                        treatStr = "签名失败";
                }
				// The threshold is -1, not 0: vipType -1 and 0 both pass, and only values such as
				// -2 are rejected.
				if (treatStr.Length == 0 && jieCon.vipType < -1)
                {
                    treatStr = "非法请求：缺少必要参数卡类型";
                }
               if (treatStr.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                    return;
                }
                WeChatVipCardBenefitsProc.WeChatGetBenefitsListByType(out retData, jieCon,shuhe);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");
            }
        }
        /// <summary>
        /// Fetches lottery records: after the signature check vipId must be -1 or above, then
        /// WeChatLotteryProc.WeChatGetLotteryRecords is called.
        /// </summary>
        private void WeChatServerGetLotteryRecords(String reqJsonStr,out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retData = new CrmAppInterface();
            string treatStr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                treatStr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                return;
            }
            else
            {
                AppHtml5Interface shuhe = new AppHtml5Interface();
                shuhe = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatGetLotteryCon jieCon = null;
                if(shuhe!=null&&shuhe.data!=null){
                    // The data member is parsed into WeChatGetLotteryCon, the object that is
                    // signed and checked.
                    jieCon = JsonConvert.DeserializeObject<WeChatGetLotteryCon>(shuhe.data.ToString());//获取抽奖记录
                }
                if (treatStr.Length == 0 && jieCon == null)
                    treatStr = "非法请求：缺少必要参数data";
                if (treatStr.Length == 0)
                {
                    bool sign = CrmPubUtils.CheckSign(jieCon, shuhe.timestamp, shuhe.sign, out treatStr);
                    if (!sign)
                        treatStr = "签名失败";
                }
				// The same -1 threshold applies to vipId here: -1 passes and -2 fails with the
				// member ID message, unlike the first-bound-card rule, which also rejects -1.
				if (treatStr.Length == 0 && jieCon.vipId < -1)
                {
                    treatStr = "非法请求：缺少必要参数会员ID";
                }
               if (treatStr.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                    return;
                }
                // The inner object and the envelope are passed together, as in the other signed
                // handlers.
                WeChatLotteryProc.WeChatGetLotteryRecords(out retData, jieCon,shuhe);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");
            }
        }
        /// <summary>
        /// Fetches registration and binding background data: after the empty-body rule the envelope
        /// goes unchanged to WeChatOpenCardProc.WeChatGetRegisterBindBackGround.
        /// </summary>
        private void WeChatServerGetRegisterBindBackGround(String reqJsonStr,out string respJsonStr)
        {
			respJsonStr = string.Empty;
            CrmAppInterface retData = new CrmAppInterface();
            string treatStr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                treatStr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                return;
            }
            else
            {
                AppHtml5Interface shuhe = new AppHtml5Interface();
				shuhe=JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
			   if (treatStr.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                    return;
                }
                // No inner data object is parsed, so the reply depends only on what the Proc
                // method reads from the envelope.
                WeChatOpenCardProc.WeChatGetRegisterBindBackGround(out retData,shuhe);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");
            }
        }
		/// <summary>
		/// Fetches member information item definitions: after the empty-body rule the envelope goes
		/// unchanged to WeChatVipInfoProc.WeChatGetMemberInfoItemDefine.
		/// </summary>
		private void WeChatServerGetMemberInfoItemDefine(String reqJsonStr,out string respJsonStr)
        {
			respJsonStr = string.Empty;
            CrmAppInterface retData = new CrmAppInterface();
            string treatStr = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                treatStr = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                return;
            }
            else
            {
                AppHtml5Interface shuhe = new AppHtml5Interface();
				shuhe=JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
			   if (treatStr.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)CuxAppReturnCode.EnumErrorCode.ERROR_OBJECT_NOT_FOUND, treatStr);
                    return;
                }
                // This is the third handler here that calls WeChatVipInfoProc, along with the
                // card-info and first-bound-card calls above.
                WeChatVipInfoProc.WeChatGetMemberInfoItemDefine(out retData,shuhe);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retData).Replace("\r\n", "");
            }
        }
    }
}
